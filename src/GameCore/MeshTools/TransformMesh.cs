namespace GameCore.MeshTools
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    /// <summary>
    /// Mesh edits for surfaces whose quads are two consecutive triangles, 2k and 2k+1, sharing the
    /// diagonal between the first triangle's corners 1 and 2.
    /// </summary>
    public static class TransformMesh
    {
        /// <summary>
        /// Corners 0, 1, 2 are the first triangle's and 3 the second's corner off the diagonal, as
        /// Quad.BuildQuadMesh(Vector3[]) expects. Centred corners are offsets from the quad's
        /// centre in the transform's world scale; otherwise they are in the mesh's space.
        /// </summary>
        public static Vector3[] GetQuadVertices(Mesh mesh, Transform transform, int triangleIndex, bool centred)
        {
            int[] t = mesh.triangles;
            Vector3[] v = mesh.vertices;
            int i = triangleIndex / 2 * 6;
            int last = t.Skip(i + 3).Take(3).First(k => k != t[i + 1] && k != t[i + 2]);
            Vector3[] corners = { v[t[i]], v[t[i + 1]], v[t[i + 2]], v[last] };
            if (centred)
            {
                Vector3 centre = (corners[0] + corners[1] + corners[2] + corners[3]) / 4;
                for (int j = 0; j < 4; j++)
                    corners[j] = Vector3.Scale(corners[j] - centre, transform.lossyScale);
            }
            return corners;
        }

        public static Vector3 QuadCenter(Vector3[] corners, Transform transform)
        {
            return transform.TransformPoint((corners[0] + corners[1] + corners[2] + corners[3]) / 4);
        }

        /// <summary>
        /// Later triangles move down by two, so a saved index is only valid at the moment it was
        /// used.
        /// </summary>
        public static void RemoveQuad(Mesh mesh, int triangleIndex)
        {
            List<int> triangles = new List<int>(mesh.triangles);
            triangles.RemoveRange(triangleIndex / 2 * 6, 6);
            mesh.triangles = triangles.ToArray();
        }

        /// <summary>
        /// The object's own mesh, if any, is kept in the result: after a first QuadSurface.Simplify
        /// it holds the pieces merged then, and later cuts add new children beside it. A new
        /// MeshRenderer takes the children's material. Children leave the scene at once and are
        /// destroyed at the end of the frame.
        /// </summary>
        public static void CombineMeshes(GameObject go)
        {
            MeshFilter own = go.GetComponent<MeshFilter>();
            Material material = null;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uv = new List<Vector2>();
            List<int> triangles = new List<int>();
            foreach (MeshFilter filter in go.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = filter.sharedMesh;
                int offset = vertices.Count;
                vertices.AddRange(mesh.vertices.Select(p => go.transform.InverseTransformPoint(filter.transform.TransformPoint(p))));
                uv.AddRange(mesh.uv);
                triangles.AddRange(mesh.triangles.Select(k => k + offset));
                if (filter == own) continue;
                material = filter.GetComponent<Renderer>().sharedMaterial;
                filter.gameObject.SetActive(false);
                Object.Destroy(filter.gameObject);
            }
            if (own == null)
            {
                own = go.AddComponent<MeshFilter>();
                go.AddComponent<MeshRenderer>().sharedMaterial = material;
            }
            SetMesh(own, vertices, uv, triangles);
        }

        /// <summary>
        /// Each vertex joins the first earlier kept vertex within both thresholds.
        /// </summary>
        public static void Weld(GameObject go, float positionThreshold, float uvThreshold)
        {
            MeshFilter filter = go.GetComponent<MeshFilter>();
            Mesh mesh = filter.sharedMesh;
            Vector3[] v = mesh.vertices;
            Vector2[] uv = mesh.uv;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            int[] map = new int[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                int j = 0;
                while (j < vertices.Count && (Vector3.Distance(vertices[j], v[i]) > positionThreshold || Vector2.Distance(uvs[j], uv[i]) > uvThreshold))
                    j++;
                if (j == vertices.Count)
                {
                    vertices.Add(v[i]);
                    uvs.Add(uv[i]);
                }
                map[i] = j;
            }
            SetMesh(filter, vertices, uvs, mesh.triangles.Select(k => map[k]));
        }

        /// <summary>
        /// Keeps the triangle order, so triangle indices stay valid. With updateCollider the new
        /// mesh goes to the object's MeshCollider, added if missing: merged quads lose their
        /// pieces' colliders, and QuadSurface.GetQuad must still hit them.
        /// </summary>
        public static void Simplify(GameObject go, bool updateCollider)
        {
            MeshFilter filter = go.GetComponent<MeshFilter>();
            Mesh mesh = filter.sharedMesh;
            Vector3[] v = mesh.vertices;
            Vector2[] uv = mesh.uv;
            int[] triangles = mesh.triangles;
            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            int[] map = Enumerable.Repeat(-1, v.Length).ToArray();
            foreach (int k in triangles)
            {
                if (map[k] >= 0) continue;
                map[k] = vertices.Count;
                vertices.Add(v[k]);
                uvs.Add(uv[k]);
            }
            Mesh result = SetMesh(filter, vertices, uvs, triangles.Select(k => map[k]));
            if (updateCollider)
            {
                MeshCollider collider = go.GetComponent<MeshCollider>();
                if (collider == null) collider = go.AddComponent<MeshCollider>();
                collider.sharedMesh = result;
            }
        }

        private static Mesh SetMesh(MeshFilter filter, List<Vector3> vertices, List<Vector2> uv, IEnumerable<int> triangles)
        {
            Mesh mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return filter.mesh = mesh;
        }
    }
}
