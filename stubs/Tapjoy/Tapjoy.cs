// Stand-in for the Tapjoy SDK (an ad SDK), the parts that TapjoyUnityInit calls: the Android
// binding's Install, the delegates the init hands its getters in, UnityDependency that receives the
// scene events and getters, and SceneCompat, the SDK's copy of a scene. Nothing is sent anywhere;
// the scene events are logged.
using UnityEngine;

namespace TapjoyUnity.Internal
{
    public delegate TResult TapjoyFunc<TResult>();

    public delegate TResult TapjoyFunc<T, TResult>(T arg);

    public static class ApiBindingAndroid
    {
        public static void Install()
        {
            Debug.Log("Tapjoy: ApiBindingAndroid.Install");
        }
    }

    public static class UnityDependency
    {
        public static TapjoyFunc<int> sceneCount;
        public static TapjoyFunc<UnityCompat.SceneCompat> GetActiveScene;
        public static TapjoyFunc<int, UnityCompat.SceneCompat> GetSceneAt;
        public static TapjoyFunc<object, string> ToJson;

        public static void OnActiveSceneChanged(UnityCompat.SceneCompat oldScene, UnityCompat.SceneCompat newScene)
        {
            Debug.Log("Tapjoy: active scene changed from " + oldScene + " to " + newScene);
        }

        public static void OnSceneLoaded(UnityCompat.SceneCompat scene, int mode)
        {
            Debug.Log("Tapjoy: scene loaded " + scene + ", mode " + mode);
        }

        public static void OnSceneUnloaded(UnityCompat.SceneCompat scene)
        {
            Debug.Log("Tapjoy: scene unloaded " + scene);
        }
    }
}

namespace TapjoyUnity.Internal.UnityCompat
{
    public sealed class SceneCompat
    {
        public readonly bool valid;
        public readonly int buildIndex;
        public readonly string name;
        public readonly string path;

        public SceneCompat(object scene, bool valid, int buildIndex, string name, string path)
        {
            this.valid = valid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }

        public override string ToString()
        {
            return "'" + name + "' (index " + buildIndex + ", path '" + path + "', " + (valid ? "valid" : "invalid") + ")";
        }
    }
}
