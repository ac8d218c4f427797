// Stands in for Unity: a plain stand-in of the engine, not the engine. PlayerPrefs (kept in a JSON
// file: PlayerPrefs.FilePath, written at each change), Debug, JsonUtility, QualitySettings,
// SystemInfo, silent audio, UnityEvents, and the few UI parts the scripts touch. There is no UI ray
// caster, so the pointer is never over a UI object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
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
            if (!Data.TryGetValue(key, out int old) || old != value)
            {
                Data[key] = value;
                Write();
            }
        }

        static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(s_Path)));
            File.WriteAllText(s_Path, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }
    }

    public enum LogType
    {
        Error,
        Assert,
        Warning,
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

    // Unity's JsonUtility writes the serialized fields: public or [SerializeField], not properties.
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, s_Settings);

        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type) => type
                .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)))
                .Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                return p;
            }
        }
    }

    public static class QualitySettings
    {
        internal static int s_Level;

        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => s_Level = Mathf.Clamp(index, 0, 5);
    }

    public static class SystemInfo
    {
        public static string deviceName => Environment.MachineName;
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
        public static EventSystem current { get; } = new EventSystem();

        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        [field: SerializeField]
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        [SerializeField]
        float m_FillAmount = 1;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }

    // The value stays within minValue..maxValue; onValueChanged is raised only when it changes.
    public class Slider : MonoBehaviour
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField]
        float m_MinValue, m_MaxValue = 1, m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value { get => m_Value; set => Set(value); }

        public float minValue
        {
            get => m_MinValue;
            set
            {
                m_MinValue = value;
                Set(m_Value);
            }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set
            {
                m_MaxValue = value;
                Set(m_Value);
            }
        }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify = true)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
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
