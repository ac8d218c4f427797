namespace GameCore
{
    using UnityEngine;

    /// <summary>
    /// Base of the UI panels; subclasses do the showing and hiding.
    /// </summary>
    public class Panel : MonoBehaviour
    {
        public virtual void Show() { }

        public virtual void Hide() { }

        public virtual void HideInstant() { }
    }
}
