// Stands in for Unity: a plain stand-in of the engine, not the engine. The frame loop, Time, Input,
// Screen, scenes and Application. The host (example/, the tests) drives it through Engine:
//   Reset()                 destroys every object, forgets the scenes, resets time, input and Errors
//   AddLayer(index, name)   names one of the project's layers; SetLayers(names) names them from 8 up
//   RegisterScene(name, b)  registers the builder of a scene; LoadScene(name) loads it now
//   MakePrefab(root)        keeps an object tree out of play, as a prefab asset is; its clones play
//   Step(), Run(seconds)    runs one frame, or the frames of that much game time, FixedStep (1/30 s) each
//   SetMouse(down, pos, ui) the button and the pointer from the next frame on; ui: the pointer is
//                           over UI (EventSystem.IsPointerOverGameObject), false by default
//   PressKey(key)           a key press in the next frame
//   SendPause(p)            OnApplicationPause to every script
//   SendFocus(f)            OnApplicationFocus to every script
//   Errors                  the exceptions the scripts threw (logged and swallowed, as in Unity)
//   LogToConsole            whether Debug writes to the console (logMessageReceived gets all)
// A frame: pending Awake/OnEnable, Start, mouse messages, Update, Invoke and coroutines, trigger
// and collision messages, LateUpdate, the frame's Destroy calls; then time moves on, and a scene
// load asked for in the frame happens. Loading a scene destroys every object not kept by
// DontDestroyOnLoad, runs the builder (Awake waits for its end), and raises the scene events.
// Destroy waits for the end of the frame or load; called by the host outside both, it is at once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static float FixedStep = 1f / 30f;
        public static bool LogToConsole = true;
        public static readonly List<Exception> Errors = new List<Exception>();

        internal sealed class Timer
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
        }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Scripts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<Timer> s_Timers = new List<Timer>();
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly Dictionary<string, (int index, Action build)> s_Scenes = new Dictionary<string, (int, Action)>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static double s_Time, s_LevelTime;
        internal static int s_Frame, s_Hold, s_Depth;
        internal static bool s_Stepping;
        internal static Scene s_Scene;
        static string s_PendingLoad;
        static bool s_Building;

        public static void Reset()
        {
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Transform.m_Parent == null)
                {
                    DestroyNow(go);
                }
            }
            s_Objects.Clear();
            s_Scripts.Clear();
            s_Coroutines.Clear();
            s_Timers.Clear();
            s_DestroyQueue.Clear();
            s_Scenes.Clear();
            Errors.Clear();
            s_Scene = default;
            s_PendingLoad = null;
            s_Time = s_LevelTime = 0;
            s_Frame = s_Hold = s_Depth = 0;
            s_Building = s_Stepping = false;
            Input.Reset();
            Physics.Reset();
            QualitySettings.s_Level = 0;
            Application.targetFrameRate = -1;
            AudioListener.pause = false;
        }

        public static void AddLayer(int index, string name) => LayerMask.s_Names[index] = name;

        public static void SetLayers(params string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                AddLayer(8 + i, names[i]);
            }
        }

        public static void RegisterScene(string name, Action build) => s_Scenes[name] = (s_Scenes.Count, build);

        public static void LoadScene(string name)
        {
            s_Depth++;
            try
            {
                for (s_PendingLoad = name; s_PendingLoad != null;)
                {
                    Load(s_PendingLoad);
                    FlushDestroys();
                }
            }
            finally
            {
                s_Depth--;
            }
        }

        public static void MakePrefab(GameObject root)
        {
            root.m_Prefab = true;
            SyncTree(root);
        }

        public static void SetMouse(bool down, Vector3 position, bool overUI = false)
        {
            Input.s_Held = down;
            Input.s_Position = position;
            Input.s_OverUI = overUI;
        }

        public static void PressKey(KeyCode key) => Input.s_Pressed.Add(key);
        public static void SendPause(bool paused) => SendAll("OnApplicationPause", false, paused);
        public static void SendFocus(bool focused) => SendAll("OnApplicationFocus", false, focused);

        public static void Run(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FixedStep); i > 0; i--)
            {
                Step();
            }
        }

        public static void Step()
        {
            s_Depth++;
            s_Stepping = true;
            try
            {
                SyncAll();
                Input.BeginFrame();
                for (bool started = true; started;)
                {
                    started = false;
                    foreach (MonoBehaviour b in s_Scripts.ToArray())
                    {
                        if (b.m_OnEnabled && !b.m_Started && !b.m_Destroyed)
                        {
                            b.m_Started = started = true;
                            Send(b, "Start");
                        }
                    }
                }
                Input.SendMouseMessages();
                // No FixedUpdate is sent, and the physics step with its trigger and collision
                // messages runs after Update and the coroutines. Unity runs FixedUpdate, physics
                // and its trigger and collision messages before the mouse messages and Update.
                SendAll("Update", true);
                RunTimers();
                foreach (Coroutine c in s_Coroutines.ToArray())
                {
                    if (!c.m_Done && (!Object.Alive(c.m_Owner) || !c.m_Owner.gameObject.activeInHierarchy))
                    {
                        c.m_Done = true;
                    }
                    else if (!c.m_Done && c.Ready)
                    {
                        c.Advance();
                    }
                }
                s_Coroutines.RemoveAll(c => c.m_Done);
                Physics.Simulate();
                SendAll("LateUpdate", true);
                FlushDestroys();
                Input.EndFrame();
            }
            finally
            {
                s_Stepping = false;
                s_Time += FixedStep;
                s_LevelTime += FixedStep;
                s_Frame++;
                s_Depth--;
            }
            if (s_PendingLoad != null)
            {
                LoadScene(s_PendingLoad);
            }
        }

        internal static void RequestLoad(string name)
        {
            if (s_Depth > 0)
            {
                s_PendingLoad = name;
            }
            else
            {
                LoadScene(name);
            }
        }

        static void Load(string name)
        {
            s_PendingLoad = null;
            Scene old = s_Scene;
            foreach (GameObject go in s_Objects.ToArray())
            {
                if (go.m_Transform.m_Parent == null && !go.m_Keep)
                {
                    DestroyNow(go);
                }
            }
            if (old.IsValid())
            {
                SceneManager.RaiseUnloaded(old);
            }
            s_Scene = new Scene(name, s_Scenes[name].index);
            s_LevelTime = 0;
            s_Building = true;
            try
            {
                s_Scenes[name].build();
            }
            finally
            {
                s_Building = false;
            }
            SyncAll();
            SceneManager.RaiseLoaded(old, s_Scene);
        }

        internal static void Destroy(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed)
            {
                return;
            }
            if (s_Depth > 0)
            {
                s_DestroyQueue.Add(obj);
            }
            else
            {
                DestroyNow(obj);
            }
        }

        static void FlushDestroys()
        {
            while (s_DestroyQueue.Count > 0)
            {
                Object[] queue = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object obj in queue)
                {
                    DestroyNow(obj);
                }
            }
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Scripts.RemoveAll(b => b.m_Destroyed);
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.m_Dying)
                {
                    return;
                }
                GameObject[] tree = go.m_Transform.Subtree().ToArray();
                foreach (GameObject g in tree)
                {
                    g.m_Dying = true;
                }
                foreach (GameObject g in tree)
                {
                    foreach (MonoBehaviour b in g.m_Components.OfType<MonoBehaviour>().ToArray())
                    {
                        Retire(b);
                    }
                }
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
                foreach (GameObject g in tree)
                {
                    g.m_Destroyed = true;
                    g.m_Components.ForEach(c => c.m_Destroyed = true);
                }
            }
            else
            {
                var c = (Component)obj;
                if (c is MonoBehaviour b)
                {
                    Retire(b);
                }
                c.m_Destroyed = true;
                c.m_GameObject.m_Components.Remove(c);
            }
        }

        static void Retire(MonoBehaviour b)
        {
            b.StopAllCoroutines();
            if (b.m_OnEnabled)
            {
                b.m_OnEnabled = false;
                Send(b, "OnDisable");
            }
            if (b.m_Awoken)
            {
                b.m_Awoken = false;
                Send(b, "OnDestroy");
            }
        }

        static void RunTimers()
        {
            foreach (Timer t in s_Timers.Where(t => s_Time + 1e-6 >= t.at).ToArray())
            {
                s_Timers.Remove(t);
                if (t.owner != null)
                {
                    Send(t.owner, t.method);
                }
            }
        }

        // Brings a script's Awake / OnEnable / OnDisable up to date with its object's state.
        internal static void Sync(MonoBehaviour b)
        {
            if (s_Building || s_Hold > 0 || b.m_Destroyed || b.m_GameObject.m_Dying)
            {
                return;
            }
            bool active = b.m_GameObject.activeInHierarchy;
            if (active && !b.m_Awoken)
            {
                b.m_Awoken = true;
                Send(b, "Awake");
            }
            bool on = active && b.enabled && !b.m_Destroyed;
            if (on && !b.m_OnEnabled)
            {
                b.m_OnEnabled = true;
                Send(b, "OnEnable");
            }
            else if (!on && b.m_OnEnabled)
            {
                b.m_OnEnabled = false;
                Send(b, "OnDisable");
                if (!active)
                {
                    b.StopAllCoroutines();
                }
            }
        }

        internal static void SyncTree(GameObject root)
        {
            if (s_Building || s_Hold > 0)
            {
                return;
            }
            foreach (GameObject go in root.m_Transform.Subtree())
            {
                foreach (MonoBehaviour b in go.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    Sync(b);
                }
            }
        }

        static void SyncAll()
        {
            foreach (MonoBehaviour b in s_Scripts.ToArray())
            {
                Sync(b);
            }
        }

        static void SendAll(string message, bool startedOnly, object arg = null)
        {
            foreach (MonoBehaviour b in s_Scripts.ToArray())
            {
                if (b.m_OnEnabled && (b.m_Started || !startedOnly) && !b.m_Destroyed)
                {
                    Send(b, message, arg);
                }
            }
        }

        internal static void SendTo(GameObject go, string message, object arg = null)
        {
            foreach (MonoBehaviour b in go.m_Components.OfType<MonoBehaviour>().ToArray())
            {
                if (b.m_OnEnabled && !b.m_Destroyed)
                {
                    Send(b, message, arg);
                }
            }
        }

        // Calls a message by name, private ones too; an exception is logged and kept in Errors.
        internal static void Send(MonoBehaviour b, string message, object arg = null)
        {
            Type type = b.GetType();
            if (!s_Methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length <= 1);
                }
                s_Methods[(type, message)] = m;
            }
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (Exception e)
            {
                Fail(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e);
            }
        }

        internal static void Fail(Exception e)
        {
            Errors.Add(e);
            Debug.LogException(e);
        }
    }

    public static class Time
    {
        public static float time => (float)Engine.s_Time;
        /// <summary>
        /// This is always FixedStep, and so is smoothDeltaTime, while in Unity both follow the real
        /// length of each frame.
        /// </summary>
        public static float deltaTime => Engine.FixedStep;
        public static float smoothDeltaTime => Engine.FixedStep;
        public static float timeSinceLevelLoad => (float)Engine.s_LevelTime;
    }

    public enum KeyCode
    {
        Escape = 27,
        DownArrow = 274
    }

    public enum TouchPhase
    {
        Began,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; }
        public TouchPhase phase { get; }
    }

    // The mouse only: there are no touches here, as in Unity on a desktop.
    public static class Input
    {
        internal static bool s_Held, s_WasHeld, s_Down, s_OverUI;
        internal static Vector3 s_Position;
        internal static readonly HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static GameObject s_MouseTarget;

        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition => s_Position;
        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        /// <summary>
        /// The button argument is ignored here and in GetMouseButtonDown: every button reads the
        /// one button that SetMouse sets, while Unity tells the left, right and middle buttons
        /// apart.
        /// </summary>
        public static bool GetMouseButton(int button) => s_Held;
        public static bool GetMouseButtonDown(int button) => s_Down;
        public static bool GetKeyDown(KeyCode key) => s_KeysDown.Contains(key);

        internal static void BeginFrame()
        {
            s_Down = s_Held && !s_WasHeld;
            s_KeysDown.Clear();
            s_KeysDown.UnionWith(s_Pressed);
            s_Pressed.Clear();
        }

        internal static void EndFrame()
        {
            s_WasHeld = s_Held;
        }

        /// <summary>
        /// Only OnMouseDown, OnMouseDrag and OnMouseUp are sent; Unity also sends OnMouseEnter,
        /// OnMouseOver, OnMouseExit and OnMouseUpAsButton.
        /// </summary>
        internal static void SendMouseMessages()
        {
            if (s_Down)
            {
                Camera cam = Camera.main;
                if (cam != null && Physics.Raycast(cam.ScreenPointToRay(s_Position), out RaycastHit hit))
                {
                    s_MouseTarget = hit.transform.gameObject;
                    Engine.SendTo(s_MouseTarget, "OnMouseDown");
                }
            }
            else if (s_Held && s_MouseTarget != null)
            {
                Engine.SendTo(s_MouseTarget, "OnMouseDrag");
            }
            else if (!s_Held)
            {
                if (s_MouseTarget != null)
                {
                    Engine.SendTo(s_MouseTarget, "OnMouseUp");
                }
                s_MouseTarget = null;
            }
        }

        internal static void Reset()
        {
            s_Held = s_WasHeld = s_Down = s_OverUI = false;
            s_Position = Vector3.zero;
            s_Pressed.Clear();
            s_KeysDown.Clear();
            s_MouseTarget = null;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1080 by 1920 pixels, while Unity reports the size of the actual
        /// screen or window.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName => Engine.s_Scene.name;

        public static event LogCallback logMessageReceived;

        public static void LoadLevel(string name) => Engine.RequestLoad(name);

        /// <summary>
        /// The stack trace is always empty here, while Unity passes the trace it captured when
        /// stack trace logging is on for that log type.
        /// </summary>
        internal static void Log(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0
    }

    public struct Scene
    {
        internal Scene(string name, int buildIndex)
        {
            this.name = name;
            this.buildIndex = buildIndex;
        }

        public string name { get; }
        /// <summary>
        /// This comes from the order in which the host registered the scene with
        /// Engine.RegisterScene, not from Unity's build settings.
        /// </summary>
        public int buildIndex { get; }
        /// <summary>
        /// The path is built from the name under Assets/Scenes, while Unity gives the real path of
        /// the scene asset, wherever it lies.
        /// </summary>
        public string path => name == null ? "" : "Assets/Scenes/" + name + ".unity";
        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => Engine.s_Scene.IsValid() ? 1 : 0;
        public static Scene GetActiveScene() => Engine.s_Scene;

        /// <summary>
        /// The index is ignored, and every index gives the active scene, while Unity looks the
        /// index up among the loaded scenes.
        /// </summary>
        public static Scene GetSceneAt(int index) => Engine.s_Scene;

        internal static void RaiseUnloaded(Scene scene) => sceneUnloaded?.Invoke(scene);

        internal static void RaiseLoaded(Scene old, Scene scene)
        {
            activeSceneChanged?.Invoke(old, scene);
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }
    }
}
