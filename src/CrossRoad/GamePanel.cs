/*
 * Drives the in-game HUD: each frame it sets the progress bar from the level score. It owns a
 * sound toggle whose on and off icons mirror AudioManager.SoundsOn. The sound container pops in on
 * Show and shrinks away when UI raises OnGameStarded.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCore;
using DG.Tweening;

namespace CrossRoad
{
    public class GamePanel : Panel
    {
        public static GamePanel Instance;
        public Text score;
        public ProgressBar progressBar;

        public GameObject soundOn;
        public GameObject soundOff;

        public GameObject soundContainer;

        public void ActivateNitro()
        {
            PlayerTraffic.Ins.ActivateNitro(4);
        }

        void Update()
        {
            // The bar is full at a level score of 20, so a score of 10 gives 0.5; the 20f keeps
            // the division in floating point.
            progressBar.SetFill(GameManager.Ins.LevelScore / 20f);
        }

        void OnDestroy()
        {
            UI.OnGameStarded -= UI_OnGameStarded;
        }

        void Awake()
        {
            UI.OnGameStarded += UI_OnGameStarded;
        }

        void UI_OnGameStarded()
        {
            soundContainer.transform.DOScale(0, 0.2f).SetEase(Ease.OutBack);
        }

        public void Restart()
        {
            GameManager.Ins.Restart();
        }

        public override void Show()
        {
            gameObject.SetActive(true);
            soundOn.SetActive(AudioManager.SoundsOn);
            soundOff.SetActive(!AudioManager.SoundsOn);

            soundContainer.transform.DOKill();
            // Snaps to zero first so the OutBack pop always starts from nothing.
            soundContainer.transform.DOScale(0, 0f);
            soundContainer.transform.DOScale(1, 0.2f).SetEase(Ease.OutBack);
            base.Show();
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
            base.Hide();
        }

        public override void HideInstant()
        {
            gameObject.SetActive(false);
            base.HideInstant();
        }

        public void Sound()
        {
            // Flips the global setting, then syncs both icons so exactly one of them shows.
            AudioManager.SoundsOn = !AudioManager.SoundsOn;
            soundOn.SetActive(AudioManager.SoundsOn);
            soundOff.SetActive(!AudioManager.SoundsOn);
        }
    }
}
