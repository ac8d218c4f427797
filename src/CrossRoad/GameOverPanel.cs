/*
 * Runs the end-of-level panel: Show resets the buttons, starts ShowCoro and a countdown, and Hide
 * or HideInstant shrink everything and turn the object off. ShowCoro counts the score up and
 * records a new best if there is one. It then pops in the continue button and, after it, the reset
 * button. While the panel is shown, Update fills continueFill over four seconds and restarts the
 * level when the fill is full, unless a button restarts it first. The showed flag gates both the
 * countdown and the video callback, and video marks that the next watched-video event should
 * continue the game.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCore;
using System.Collections;
using DG.Tweening;

namespace CrossRoad
{
    public class GameOverPanel : Panel
    {
        public Transform continu;
        public GameObject background;
        public Text score;
        public Transform newbest;
        public Image continueFill;
        public Transform reset;
        /// <summary>
        /// True from Show until Hide, HideInstant or the end of the countdown; while it is false,
        /// Update and the video callback do nothing.
        /// </summary>
        bool showed;
        /// <summary>
        /// Set by WatchVideo and cleared when used, so a VideoWatched event continues the game only
        /// when this panel asked for the video.
        /// </summary>
        bool video;
        bool videoUsed;
        public Text levelText;

        /// <summary>
        /// Countdown progress from 0 to 1, advanced in Update and reset when the continue button
        /// starts to appear.
        /// </summary>
        float timer;

        void OnDestroy()
        {
            PM.VideoWatched -= PM_VideoWatched;
        }

        void Awake()
        {
            // Subscribes for the panel's whole lifetime, not just while it is shown; OnDestroy
            // removes the handler.
            PM.VideoWatched += PM_VideoWatched;
        }

        void PM_VideoWatched()
        {
            if (showed)
            {
                if (video)
                {
                    video = false;
                    GameManager.Ins.ContinueGame();
                    UI.Instance.SetState(UI.States.Game);
                }
            }
        }

        public override void Show()
        {
            showed = true;
            video = false;

            gameObject.SetActive(true);
            levelText.gameObject.SetActive(true);

            // Kill running tweens first so a half-finished grow from an earlier ShowCoro can't
            // fight this shrink; the buttons start hidden and ShowCoro grows them later.
            continu.DOKill();
            continu.DOScale(0, 0.2f).SetEase(Ease.OutQuart);
            reset.DOKill();
            reset.DOScale(0, 0.2f).SetEase(Ease.OutQuart);

            background.SetActive(true);

            score.transform.DOKill();
            score.transform.DOScale(1, 0.2f).SetEase(Ease.OutQuart);

            timer = 0;

            StartCoroutine(ShowCoro());

            // Shows Level plus one, so Level 0 reads LEVEL 1.
            levelText.text = "LEVEL " + (GameManager.Level + 1);

            base.Show();
        }

        public override void Hide()
        {
            levelText.gameObject.SetActive(false);

            showed = false;

            background.SetActive(false);

            continu.DOKill();
            continu.DOScale(0, 0.2f).SetEase(Ease.OutQuart);
            reset.DOKill();
            reset.DOScale(0, 0.2f).SetEase(Ease.OutQuart);

            score.transform.DOKill();
            score.transform.DOScale(0, 0.2f).SetEase(Ease.OutQuart);

            newbest.gameObject.SetActive(false);

            // Stops ShowCoro so it cannot scale the buttons back up after this shrink.
            StopAllCoroutines();

            // Turning the object off waits 0.2 s, the tween length, so the shrink animation plays
            // out first.
            Invoke("HideDelay", 0.2f);
            
            base.Hide();
        }

        void HideDelay()
        {
            gameObject.SetActive(false);
        }

        public override void HideInstant()
        {
            // Same teardown as Hide but with zero-length tweens, and the object turns off at once.
            levelText.gameObject.SetActive(false);

            showed = false;

            background.SetActive(false);

            continu.DOKill();
            continu.DOScale(0, 0f).SetEase(Ease.OutQuart);
            reset.DOKill();
            reset.DOScale(0, 0f).SetEase(Ease.OutQuart);

            score.transform.DOKill();
            score.transform.DOScale(0, 0f).SetEase(Ease.OutQuart);

            newbest.gameObject.SetActive(false);


            StopAllCoroutines();
            gameObject.SetActive(false);

            base.HideInstant();
        }

        public void ResetButton()
        {
            reset.DOKill();
            // Jumps to scale 5, then yoyos to 4 and back over two 0.1 s loops, so Restart fires
            // about 0.2 s after the press.
            reset.DOScale(5, 0f);
            // Rolls the total back to the level's starting score before the restart.
            GameManager.Ins.Score = GameManager.Ins.StartLevelScore;
            reset.DOScale(4, 0.1f).SetEase(Ease.OutQuart).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
            {
                GameManager.Ins.Restart();
            });
        }

        public void Continue()
        {
            continu.DOKill();
            continu.DOScale(5, 0f);
            continu.DOScale(4, 0.1f).SetEase(Ease.OutQuart).SetLoops(2, LoopType.Yoyo).OnComplete(() =>
            {
                GameManager.Ins.Restart();
            });
        }

        IEnumerator ShowCoro()
        {
            StartCoroutine(GameCore.Animator.IterateValue(score, GameManager.Ins.StartLevelScore + GameManager.Ins.LevelScore, 0.4f));

            newbest.gameObject.SetActive(false);

            // Ties count as a new best: with best 50, start 30 and level 20, the check passes and
            // Score and BestScore both become 50.
            if (GameManager.Ins.BestScore <= GameManager.Ins.StartLevelScore + GameManager.Ins.LevelScore)
            {
                GameManager.Ins.Score = GameManager.Ins.BestScore = GameManager.Ins.StartLevelScore + GameManager.Ins.LevelScore;
                yield return new WaitForSeconds(0.2f);
                newbest.gameObject.SetActive(true);
                newbest.DOKill();
                newbest.DOScale(1, 0);
                newbest.transform.DOPunchScale(Vector3.one * 0.8f, 0.4f, 5, 0.3f).SetEase(Ease.Linear);

                yield return new WaitForSeconds(0.4f);
            }

            yield return new WaitForSeconds(0.2f);

            // Resetting here restarts the four-second countdown when the continue button begins to
            // grow, so time spent on the score animation isn't counted.
            timer = 0;

            continu.DOKill();
            continu.DOScale(5, 0.2f).SetEase(Ease.OutQuart);

            yield return new WaitForSeconds(0.2f);

            reset.DOKill();
            reset.DOScale(5, 0.2f).SetEase(Ease.OutQuart);
        }

        void Update()
        {
            if (showed)
            {
                // Dividing by 4 makes a full fill take four seconds; Clamp01 pins the value at
                // exactly 1 so the Approximately check can fire.
                timer += Time.deltaTime / 4;
                timer = Mathf.Clamp01(timer);

                continueFill.fillAmount = timer;

                if (Mathf.Approximately(timer, 1))
                {
                    GameManager.Ins.Score = GameManager.Ins.StartLevelScore;
                    GameManager.Ins.Restart();
                    // Clearing showed stops Update from restarting again on the next frame.
                    showed = false;
                }
            }
        }

        void WatchVideo()
        {
            video = true;
            PM.Instance.TryShowVideo();
        }
    }
}
