/*
 * Connects Unity's scene system to the SDK layer once per process. On the first Awake it installs
 * the Android binding and subscribes to three SceneManager events. Their handlers turn each Unity
 * Scene into a SceneCompat and pass it on to UnityDependency. It also gives UnityDependency
 * getters for scene count, active scene and scene by index, plus a JSON serializer. Each delegate
 * is created once and kept in a static field, so every registration uses the same instance.
 */
using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        /// <summary>
        /// Static, so it lasts across scene loads and later instances. Once true, any further Awake
        /// does nothing, which keeps the scene events from being subscribed twice.
        /// </summary>
        static bool initialized;
        private static TapjoyFunc<object, string> jsonSerializer;
        private static UnityEngine.Events.UnityAction<Scene, Scene> activeSceneChangedHandler;
        private static UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoadedHandler;
        private static UnityEngine.Events.UnityAction<Scene> sceneUnloadedHandler;
        private static TapjoyFunc<int> sceneCountGetter;
        private static TapjoyFunc<SceneCompat> activeSceneGetter;
        private static TapjoyFunc<int, SceneCompat> sceneAtGetter;
        void Awake()
        {
            if (!initialized)
            {
                initialized = true;
                ApiBindingAndroid.Install();
                if (activeSceneChangedHandler == null)
                {
                    // Converts both scenes before passing them on, so UnityDependency only sees
                    // SceneCompat values.
                    activeSceneChangedHandler = delegate(Scene oldScene, Scene newScene)
                    {
                        UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));
                    };
                }
                SceneManager.activeSceneChanged += activeSceneChangedHandler;
                if (sceneLoadedHandler == null)
                {
                    sceneLoadedHandler = delegate(Scene scene, LoadSceneMode mode)
                    {
                        // LoadSceneMode is passed as its integer value, so each mode arrives as
                        // its enum number.
                        UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);
                    };
                }
                SceneManager.sceneLoaded += sceneLoadedHandler;
                if (sceneUnloadedHandler == null)
                {
                    sceneUnloadedHandler = delegate(Scene scene)
                    {
                        UnityDependency.OnSceneUnloaded(Wrap(scene));
                    };
                }
                SceneManager.sceneUnloaded += sceneUnloadedHandler;
                if (sceneCountGetter == null)
                {
                    sceneCountGetter = delegate()
                    { return SceneManager.sceneCount; };
                }
                UnityDependency.sceneCount = sceneCountGetter;
                if (activeSceneGetter == null)
                {
                    activeSceneGetter = delegate()
                    { return Wrap(SceneManager.GetActiveScene()); };
                }
                UnityDependency.GetActiveScene = activeSceneGetter;
                if (sceneAtGetter == null)
                {
                    // index goes straight to SceneManager.GetSceneAt, which accepts 0 up to
                    // sceneCount minus one.
                    sceneAtGetter = delegate(int index)
                    { return Wrap(SceneManager.GetSceneAt(index)); };
                }
                UnityDependency.GetSceneAt = sceneAtGetter;
                if (jsonSerializer == null)
                    jsonSerializer = JsonUtility.ToJson;
                UnityDependency.ToJson = jsonSerializer;
            }
        }
        /// <summary>
        /// Reads validity, build index, name and path from the Scene when called and builds a new
        /// SceneCompat from them.
        /// </summary>
        private static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
