/*
 * Level progress bar: SetFill stores a clamped target and Update eases the fill image's X scale
 * toward it, while the level-transition event relabels the two level numbers.
 */
namespace CrossRoad
{
    using UnityEngine;
    using UnityEngine.UI;

    public class ProgressBar : MonoBehaviour
    {
        public Image bar;
        public Image fillBar;
        public Image fill2;
        private float fillTarget;
        public Text lvl1;
        public Text lvl2;

        public void SetFill(float fill)
        {
            fillTarget = Mathf.Clamp01(fill);
        }

        private void OnDestroy()
        {
            GameManager.OnNextLevelTransition -= GameManager_OnNextLevelTransition;
        }

        private void Awake()
        {
            GameManager.OnNextLevelTransition += GameManager_OnNextLevelTransition;
        }

        private void GameManager_OnNextLevelTransition(int lvl)
        {
            // Integer addition runs before string concatenation, so level 0 shows 1 here and 2 in
            // the next label.
            lvl1.text = lvl + 1 + "";
            lvl2.text = (lvl + 2) + "";
        }

        private void Update()
        {
            // Eases at 3 per second, or 15 when the target is exactly full, so completion lands
            // quickly.
            fillBar.transform.localScale = new Vector3(Mathf.Lerp(fillBar.transform.localScale.x, fillTarget, (fillTarget != 1 ? 3 : 15) * Time.deltaTime), fillBar.transform.localScale.y, fillBar.transform.localScale.z);
            // The second fill appears once the scale is within 0.05 of full.
            fill2.gameObject.SetActive(Mathf.Abs(fillBar.transform.localScale.x - 1) < 0.05f);
        }
    }
}
