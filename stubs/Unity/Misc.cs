// Stands in for Unity: a plain stand-in of the engine, not the engine. PlayerPrefs (kept in a JSON
// file: PlayerPrefs.FilePath, written at each SetInt), Debug, JsonUtility, QualitySettings,
// SystemInfo, silent audio, UnityEvents, and the few UI parts the scripts touch. There is no UI ray
// caster: the pointer is over a UI object when the host says so (Engine.SetMouse).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string s_Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) is string d && d != "" ? d : Path.GetTempPath(), "UnityStandIn", "PlayerPrefs.json");
        static Dictionary<string, int> s_Data;

        public static string FilePath
        {
            get => s_Path;
            set
            {
                s_Path = value;
                s_Data = null;
            }
        }

        static Dictionary<string, int> Data => s_Data ??= File.Exists(s_Path)
            ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(s_Path)) ?? new Dictionary<string, int>()
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => Data.TryGetValue(key, out int value) ? value : defaultValue;
        public static bool HasKey(string key) => Data.ContainsKey(key);

        public static void SetInt(string key, int value)
        {
            Data[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(s_Path)));
            File.WriteAllText(s_Path, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }
    }

    /// <summary>
    /// The members run Error, Log, Exception, so Log is 1 and Exception is 2 here; in Unity, Assert
    /// and Warning sit between them, making Log 3 and Exception 4.
    /// </summary>
    public enum LogType
    {
        Error,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            if (Engine.LogToConsole)
            {
                Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            }
            Application.Log(text, type);
        }
    }

    // Newtonsoft.Json writes a class of public fields as Unity does, and such is all it is handed here.
    public static class JsonUtility
    {
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
    }

    public static class QualitySettings
    {
        internal static int s_Level;

        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => s_Level = index;
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
        /// <summary>
        /// Gives the memory the .NET garbage collector may use, in megabytes; this can be less than
        /// the physical memory Unity reports, for example under a container limit.
        /// </summary>
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20);
    }

    // Silent: a source plays from Play until Stop.
    public sealed class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public sealed class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => m_Listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in m_Listeners.ToArray())
            {
                call(arg0);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        /// <summary>
        /// An instance always exists here, unlike Unity, where current is null while no EventSystem
        /// is active in the scene.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();

        public bool IsPointerOverGameObject() => Input.s_OverUI;
        public bool IsPointerOverGameObject(int pointerId) => Input.s_OverUI;
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        [field: SerializeField]
        public string text { get; set; } = "";
    }

    public class Image : MonoBehaviour
    {
        [field: SerializeField]
        public float fillAmount { get; set; } = 1;
    }

    // The value stays within 0..maxValue; onValueChanged is raised only when it changes.
    public class Slider : MonoBehaviour
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        float m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value { get => m_Value; set => Set(value); }

        [field: SerializeField]
        public float maxValue { get; set; } = 1;

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify = true)
        {
            float v = Mathf.Clamp(input, 0, maxValue);
            if (m_Value != v)
            {
                m_Value = v;
                if (notify)
                {
                    onValueChanged.Invoke(v);
                }
            }
        }
    }
}
