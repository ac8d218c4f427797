// Stands in for Unity: a plain stand-in of the engine, not the engine. Object (with Unity's null
// rule: a destroyed object equals null), GameObject, Component, Behaviour, MonoBehaviour with its
// coroutines, Transform and RectTransform, and the copy of an object tree that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The required type is dropped and nothing adds it, unlike Unity, which adds the required
        /// components when the script is added to a GameObject.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    public class Object
    {
        static int s_NextId;
        readonly int m_Id = ++s_NextId;
        internal bool m_Destroyed;

        public virtual string name { get; set; } = "";
        public int GetInstanceID() => m_Id;
        public override int GetHashCode() => m_Id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(b, null))
            {
                return !Alive(a);
            }
            return ReferenceEquals(a, null) ? !Alive(b) : ReferenceEquals(a, b);
        }

        public static T FindObjectOfType<T>() where T : Component => Engine.s_Objects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<T>()).FirstOrDefault(c => c != null);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, position, rotation);

        public static void Destroy(Object obj) => Engine.Destroy(obj);

        // Keeps the object's root through scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // Marks the root even for a child object, unlike Unity, which for a non-root
                // object only logs a warning and keeps nothing.
                go.transform.Root.gameObject.m_Keep = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_Active = true, m_Prefab, m_Keep, m_Dying;

        public GameObject(string name)
        {
            this.name = name;
            Attach(m_Transform = new Transform());
            Engine.s_Objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && !m_Prefab && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);

        // Active for the component queries: a prefab counts, as a prefab asset does in Unity.
        internal bool ActiveForQuery => m_Active && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.ActiveForQuery);

        public void SetActive(bool value)
        {
            if (m_Active != value)
            {
                m_Active = value;
                Engine.SyncTree(this);
            }
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour b)
            {
                Engine.s_Scripts.Add(b);
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                return ReplaceTransform(new RectTransform());
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            c.OnAdded();
            if (c is MonoBehaviour b)
            {
                Engine.Sync(b);
            }
            return c;
        }

        // A UI object's RectTransform takes the place of its Transform.
        internal Transform ReplaceTransform(Transform t)
        {
            Transform old = m_Transform;
            (t.m_LocalPosition, t.m_LocalRotation, t.m_LocalScale, t.m_Parent) = (old.m_LocalPosition, old.m_LocalRotation, old.m_LocalScale, old.m_Parent);
            if (old.m_Parent != null)
            {
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            }
            t.m_GameObject = this;
            m_Components[0] = t;
            old.m_Destroyed = true;
            return m_Transform = t;
        }

        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            m_Transform.Subtree().Where(go => includeInactive || go.ActiveForQuery).SelectMany(go => go.m_Components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (t.gameObject.ActiveForQuery && t.gameObject.m_Components.OfType<T>().Any())
                {
                    return t.gameObject.GetComponent<T>();
                }
            }
            return default;
        }

        // Quad: MeshFilter, MeshRenderer and MeshCollider; every other type is a cube with a BoxCollider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type == PrimitiveType.Quad);
            go.AddComponent<MeshRenderer>();
            // In Unity, a Sphere gets a SphereCollider, a Capsule or Cylinder a CapsuleCollider,
            // and a Plane a MeshCollider with a plane mesh; here all of them get a cube mesh and a
            // BoxCollider.
            go.AddComponent(type == PrimitiveType.Quad ? typeof(MeshCollider) : typeof(BoxCollider));
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public override string name { get => m_GameObject?.name; set => m_GameObject.name = value; }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        // Runs when AddComponent adds the component (not when Instantiate copies it).
        internal virtual void OnAdded()
        {
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                m_Enabled = value;
                if (this is MonoBehaviour b)
                {
                    Engine.Sync(b);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_OnEnabled, m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Engine.s_Coroutines.Add(c);
            c.Advance();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => Stop(c => c == routine);
        public void StopCoroutine(IEnumerator routine) => Stop(c => c.m_Routine == routine);
        public void StopAllCoroutines() => Stop(c => true);
        public void Invoke(string methodName, float time) => Engine.s_Timers.Add(new Engine.Timer { owner = this, method = methodName, at = Engine.s_Time + time });

        void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in Engine.s_Coroutines)
            {
                if (ReferenceEquals(c.m_Owner, this) && which(c))
                {
                    c.m_Done = true;
                }
            }
        }
    }

    public class Transform : Component
    {
        [SerializeField]
        internal Vector3 m_LocalPosition, m_LocalScale = Vector3.one;
        [SerializeField]
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }
        /// <summary>
        /// Multiplies the local scales axis by axis and ignores parent rotations, which Unity's
        /// lossyScale takes into account.
        /// </summary>
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        internal Transform Root => m_Parent == null ? this : m_Parent.Root;

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        // Setting the parent keeps the world pose.
        public Transform parent
        {
            get => m_Parent;
            set
            {
                if (ReferenceEquals(value, m_Parent))
                {
                    return;
                }
                (Vector3 p, Quaternion r, Vector3 s) = (position, rotation, lossyScale);
                m_Parent?.m_Children.Remove(this);
                m_Parent = value;
                value?.m_Children.Add(this);
                (position, rotation) = (p, r);
                m_LocalScale = value == null ? s : Divide(s, value.lossyScale);
                Engine.SyncTree(gameObject);
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition), m_LocalScale);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            if (worldPosition != position)
            {
                rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
            }
        }

        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);

        // The object and its descendants, parents first.
        internal IEnumerable<GameObject> Subtree() => m_Children.ToArray().SelectMany(c => c.Subtree()).Prepend(gameObject);
    }

    public sealed class RectTransform : Transform
    {
        [field: SerializeField]
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
    }

    public sealed class WaitForSeconds
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    // A running coroutine: WaitForSeconds waits game time, anything else waits for the next frame.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        double m_WaitUntil;
        int m_Frame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        internal bool Ready => m_Frame != Engine.s_Frame && Engine.s_Time + 1e-6 >= m_WaitUntil;

        internal void Advance()
        {
            m_Frame = Engine.s_Stepping ? Engine.s_Frame : -1;
            m_WaitUntil = 0;
            bool more;
            try
            {
                more = m_Routine.MoveNext();
            }
            catch (Exception ex)
            {
                Engine.Fail(ex);
                more = false;
            }
            if (!more)
            {
                m_Done = true;
            }
            else if (m_Routine.Current is WaitForSeconds w)
            {
                // A yielded Coroutine, or any yield other than WaitForSeconds, waits only one
                // frame here, unlike Unity, which waits until a yielded Coroutine has finished.
                m_WaitUntil = Engine.s_Time + w.m_Seconds;
            }
        }
    }

    // The copy that Instantiate makes, placed at the original's world pose or at the one given: the
    // whole object tree with its components; their serialized fields (public or [SerializeField]) are
    // copied, [Serializable] class values by value, and a reference into the tree points at its copy.
    // Other fields keep what the constructor gave them. Awake and OnEnable follow if it is active.
    static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone;
            Engine.s_Hold++;
            try
            {
                var pairs = new List<(Component, Component)>();
                clone = CopyTree(source, map, pairs);
                pairs.ForEach(p => CopyFields(p.Item1, p.Item2, map));
                clone.name = source.name + "(Clone)";
                if (parent != null)
                {
                    clone.m_Transform.m_Parent = parent;
                    parent.m_Children.Add(clone.m_Transform);
                }
                clone.m_Transform.position = position ?? source.m_Transform.position;
                clone.m_Transform.rotation = rotation ?? source.m_Transform.rotation;
            }
            finally
            {
                Engine.s_Hold--;
            }
            Engine.SyncTree(clone);
            return original is Component ? (Object)map[original] : clone;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name) { m_Active = source.m_Active, layer = source.layer, tag = source.tag };
            if (source.m_Transform is RectTransform)
            {
                go.ReplaceTransform(new RectTransform());
            }
            map[source] = go;
            foreach (Component c in source.m_Components)
            {
                Component copy = c is Transform ? go.m_Transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (copy != go.m_Transform)
                {
                    go.Attach(copy);
                }
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in source.m_Transform.m_Children)
            {
                Transform t = CopyTree(child.gameObject, map, pairs).m_Transform;
                t.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(t);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, Copy(f.GetValue(from), map));
            }
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A null array, list or [Serializable] class value stays null on the copy, unlike
                // Unity, whose serializer gives the clone an empty array or list or a new
                // instance.
                case null:
                case string _:
                case ValueType _:
                    return value;
                case Object o:
                    return map.TryGetValue(o, out object copy) ? copy : o;
                case Array a:
                    Array array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        array.SetValue(Copy(a.GetValue(i), map), i);
                    }
                    return array;
                case IList list:
                    var l = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        l.Add(Copy(item, map));
                    }
                    return l;
            }
            object data = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, data, map);
            return data;
        }

        static FieldInfo[] Fields(Type type)
        {
            if (!s_Fields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && Serializable(f.FieldType)));
                }
                s_Fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        static bool Serializable(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.GetGenericArguments()[0]);
            }
            // Every struct counts as serializable here, so its fields are copied to the clone;
            // Unity serializes only structs marked [Serializable] and its own built-in types, so
            // other struct fields keep their defaults there.
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly);
        }
    }
}
