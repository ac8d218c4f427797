/*
 * Callbacks an element gets before and after being shown or hidden.
 */
namespace GameCore
{
    public interface IGameElement
    {
        void OnWillShow();

        void OnShown();

        void OnHidden();

        void OnWillHide();
    }
}
