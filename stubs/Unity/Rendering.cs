// Stands in for Unity: a plain stand-in of the engine, not the engine. Meshes, materials, renderers
// and cameras hold their data and answer questions about it; textures hold no pixels; nothing is
// drawn. The camera is one plain perspective projection onto the Screen's pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Cube,
        Quad
    }

    public sealed class Mesh : Object
    {
        [SerializeField]
        internal Vector3[] m_Vertices = new Vector3[0];
        [SerializeField]
        Vector2[] m_Uv = new Vector2[0];
        [SerializeField]
        Vector3[] m_Normals = new Vector3[0];
        [SerializeField]
        Vector4[] m_Tangents = new Vector4[0];
        [SerializeField]
        internal int[] m_Triangles = new int[0];

        public Vector3[] vertices { get => Copy(m_Vertices); set => m_Vertices = Copy(value); }
        public Vector2[] uv { get => Copy(m_Uv); set => m_Uv = Copy(value); }
        public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => Copy(m_Tangents); set => m_Tangents = Copy(value); }
        public int vertexCount => m_Vertices.Length;
        [field: SerializeField]
        public Bounds bounds { get; set; }

        // Setting the triangles recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get => Copy(m_Triangles);
            set
            {
                m_Triangles = Copy(value);
                RecalculateBounds();
            }
        }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public void RecalculateBounds()
        {
            var b = new Bounds(m_Vertices.Length > 0 ? m_Vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in m_Vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            m_Normals = n;
        }

        // The meshes of CreatePrimitive, one unit across: a quad facing -z, or a cube. A face
        // is two triangles wound clockwise as seen from outside.
        internal static Mesh Primitive(bool quad)
        {
            Vector3[] faces = quad
                ? new[] { Vector3.zero, Vector3.up, Vector3.right }
                : new[]
                {
                    Vector3.right, Vector3.up, Vector3.forward, Vector3.left, Vector3.forward, Vector3.up,
                    Vector3.up, Vector3.forward, Vector3.right, Vector3.down, Vector3.right, Vector3.forward,
                    Vector3.forward, Vector3.right, Vector3.up, Vector3.back, Vector3.up, Vector3.right
                };
            var v = new List<Vector3>();
            var t = new List<int>();
            for (int f = 0; f < faces.Length; f += 3)
            {
                Vector3 n = faces[f] * 0.5f, u = faces[f + 1] * 0.5f, w = faces[f + 2] * 0.5f;
                t.AddRange(new[] { v.Count, v.Count + 1, v.Count + 2, v.Count + 3, v.Count + 2, v.Count + 1 });
                v.AddRange(new[] { n - u - w, n + u - w, n - u + w, n + u + w });
            }
            return new Mesh { vertices = v.ToArray(), triangles = t.ToArray() };
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField]
        Mesh m_Mesh;
        bool m_Own;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set
            {
                m_Mesh = value;
                m_Own = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!m_Own)
                {
                    m_Mesh = m_Mesh == null ? new Mesh() : Instantiate(m_Mesh);
                    m_Own = true;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_Own = true;
            }
        }
    }

    public class Renderer : Component
    {
        static Material s_Default;

        [SerializeField]
        Material m_Material = s_Default ??= new Material(Shader.Find("Standard"));
        bool m_Own;

        public Material sharedMaterial
        {
            get => m_Material;
            set
            {
                m_Material = value;
                m_Own = false;
            }
        }

        public Material material
        {
            get
            {
                if (!m_Own)
                {
                    m_Material = m_Material == null ? new Material((Shader)null) : new Material(m_Material);
                    m_Own = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_Own = true;
            }
        }

        public Bounds bounds
        {
            get
            {
                Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : Collider.WorldBounds(transform, mesh.bounds);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a new Shader here, even one that names no shader, unlike Unity, which
        /// returns null when it finds none.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            (shader, color, mainTexture) = (source.shader, source.color, source.mainTexture);
        }

        [field: SerializeField]
        public Shader shader { get; set; }
        [field: SerializeField]
        public Color color { get; set; } = Color.white;
        [field: SerializeField]
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored here, unlike Unity's texture, which takes them as its size.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }

        public void SetPixel(int x, int y, Color color)
        {
        }

        public void Apply()
        {
        }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.s_Objects)
                {
                    if (!go.m_Destroyed && go.tag == "MainCamera" && go.activeInHierarchy)
                    {
                        foreach (Component c in go.m_Components)
                        {
                            if (c is Camera cam && cam.enabled)
                            {
                                return cam;
                            }
                        }
                    }
                }
                return null;
            }
        }

        // Half of the 60° field of view: tan(30°).
        const float Tan = 0.57735027f;
        float Aspect => (float)Screen.width / Screen.height;

        // The direction, in the camera's space, through a screen point, scaled to depth 1.
        Vector3 ViewDirection(Vector3 screen) => new Vector3((2 * screen.x / Screen.width - 1) * Tan * Aspect, (2 * screen.y / Screen.height - 1) * Tan, 1);

        /// <summary>
        /// The ray starts at the camera's position here, while Unity's starts on the camera's near
        /// clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.rotation * ViewDirection(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * (ViewDirection(position) * position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = v.z == 0 ? 1e-6f : v.z;
            return new Vector3((v.x / (z * Tan * Aspect) + 1) / 2 * Screen.width, (v.y / (z * Tan) + 1) / 2 * Screen.height, v.z);
        }
    }

    public sealed class TextMesh : Component
    {
        [field: SerializeField]
        public string text { get; set; } = "";
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Does nothing here; in Unity it starts the system emitting.
        /// </summary>
        public void Play()
        {
        }
    }
}
