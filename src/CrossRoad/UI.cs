/*
 * Game-flow UI controller: Start shows the game panel through SetState and starts the plugin
 * manager. From then on, SetState swaps between the game and game-over panels and passes the state
 * to the plugin manager and ad cache. While the game panel is armed, the first click or tap that
 * is not over a UI element raises OnGameStarded once. Escape restarts the level at any time. The
 * current state is static, and the last instance to run Awake is published in Instance.
 */
namespace CrossRoad
{
    using System;
    using UnityEngine;
    using GameCore;
    using UnityEngine.EventSystems;

    public class UI : MonoBehaviour
    {
        public Panel gamePanel;
        public Panel gameoverPanel;
        public static event Action OnGameStarded;
        private static States currentState;
        public static UI Instance;

        private bool touchesBlocked;
        private bool readyToStart;
        private float escDelay;

        private void OnDestroy()
        {
            GameManager.OnContinue -= GameManager_Continue;
            PluginManager.DisableAllTouchesEvent -= PluginManager_DisableAllTouchesEvent;
            PluginManager.EnableAllTouchesEvent -= PluginManager_EnableAllTouchesEvent;
        }

        private void Awake()
        {
            Instance = this;
            GameManager.OnContinue += GameManager_Continue;
            PluginManager.DisableAllTouchesEvent += PluginManager_DisableAllTouchesEvent;
            PluginManager.EnableAllTouchesEvent += PluginManager_EnableAllTouchesEvent;
        }

        private void PluginManager_EnableAllTouchesEvent()
        {
        }

        private void PluginManager_DisableAllTouchesEvent()
        {
        }

        private void GameManager_Continue()
        {
        }

        private void Start()
        {
            gameoverPanel.gameObject.SetActive(false);
            SetState(States.Game);
            gameoverPanel.HideInstant();
            PluginManager.SetGameState(PMGameState.GameBeforeLevelStart);
            PluginManager.StartPluginManager();
        }

        public void SetState(States state)
        {
            currentState = state;

            if (state == States.Game)
            {
                gamePanel.Show();
                gameoverPanel.Hide();
                PluginManager.SetGameState(PMGameState.GameBeforeLevelStart);
                PM.Instance.CacheAds();
                // Arms the tap-to-start check in Update.
                readyToStart = true;
            }

            if (state == States.GameOver)
            {
                gamePanel.Hide();
                gameoverPanel.Show();
                PluginManager.SetGameState(PMGameState.GameBeforeLevelStart);
                PM.Instance.CacheAds();
                PM.Instance.TryShowDeadAds();
                // Game over disarms tap-to-start, so only a return to States.Game lets a tap start
                // play again.
                readyToStart = false;
            }
        }

        public void Restart()
        {
        }

        private void Update()
        {
            // Both the default pointer and touch 0 must be off the UI, so taps on buttons do not
            // also start the game.
            if (readyToStart && !EventSystem.current.IsPointerOverGameObject())
            {
                if (!EventSystem.current.IsPointerOverGameObject(0))
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        // Cleared first so the start event fires once per arming.
                        readyToStart = false;
                        PluginManager.SetGameState(PMGameState.GameStarted);
                        if (OnGameStarded != null)
                        {
                            OnGameStarded();
                        }
                    }
                }
            }

            if (Input.GetKeyDown(KeyCode.Escape) && escDelay < Time.timeSinceLevelLoad)
            {
                // Escape is ignored for 0.3 s after each restart, timed from level load.
                escDelay = Time.timeSinceLevelLoad + 0.3f;
                GameManager.Ins.Restart();
            }
        }

        public enum States
        {
            Game,
            GameOver,
            
        }
    }
}
