/*
 * Builds single-quad meshes and wraps them in new GameObjects that carry a MeshFilter and a
 * MeshRenderer. The BuildQuadMesh overloads and CreateVerticalQuadMesh only make Mesh objects, and
 * the GenerateQuad overloads call them and then place, rotate or color the result. BuildQuadMesh
 * lays the quad in the local XZ plane. CreateVerticalQuadMesh lays it in the local XY plane, and
 * GenerateQuadVertical expects a mesh already built that way.
 */
namespace GameCore.Geometry
{
    using GameCore.MeshTools;
    using UnityEngine;
    public class Quad
    {
        /// <summary>
        /// Shares the passed mesh through sharedMesh instead of copying it, and scales uniformly by
        /// size, so the mesh should be built at unit size.
        /// </summary>
        public static GameObject GenerateQuadVertical(float size, Vector3 position, Vector3 normal, Mesh mesh)
        {
            GameObject go = new GameObject("quad");
            MeshFilter meshFilter = go.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            // LookRotation turns local +Z toward normal, so a mesh lying in the local XY plane,
            // such as CreateVerticalQuadMesh's, ends up perpendicular to normal.
            go.transform.rotation = Quaternion.LookRotation(normal);
            go.transform.position = position;
            go.transform.localScale = Vector3.one * size;
            return go;
        }

        /// <summary>
        /// Builds a square in the XZ plane whose visible side faces local +Y, then tilts that up
        /// axis onto normal.
        /// </summary>
        public static GameObject GenerateQuad(float size, Vector3 position, Vector3 normal)
        {
            GameObject go = GenerateQuad(size, size, position, Quaternion.identity);
            // The left-hand multiply applies the tilt after the existing rotation, which is
            // identity here.
            go.transform.rotation = Quaternion.FromToRotation(Vector3.up, normal) * go.transform.rotation;
            return go;
        }

        public static GameObject GenerateQuad(float width, float height, Vector3 position, Quaternion rotation)
        {
            Mesh mesh = BuildQuadMesh(width, height);
            GameObject surface = new GameObject("quad");
            MeshFilter meshFilter = surface.AddComponent<MeshFilter>();
            surface.AddComponent<MeshRenderer>();
            meshFilter.mesh = mesh;
            surface.transform.position = position;
            surface.transform.rotation = rotation;
            return surface;
        }

        /// <summary>
        /// Takes caller-given corner positions instead of a width and height, and always tints the
        /// renderer's material red.
        /// </summary>
        public static GameObject GenerateQuad(Vector3[] vertices, Vector3 position, Quaternion rotation)
        {
            Mesh mesh = BuildQuadMesh(vertices);
            GameObject surface = new GameObject("quad");
            MeshFilter meshFilter = surface.AddComponent<MeshFilter>();
            surface.AddComponent<MeshRenderer>();
            meshFilter.mesh = mesh;
            surface.transform.rotation = rotation;
            surface.transform.position = position;
            surface.GetComponent<Renderer>().material.color = Color.red;
            return surface;
        }


        /// <summary>
        /// Centres the rectangle on the local origin in the XZ plane, so position later marks its
        /// middle.
        /// </summary>
        public static Mesh BuildQuadMesh(float width, float height)
        {
            Mesh m = new Mesh();
            m.name = "Procedural quad";

            Vector3[] vertices = new Vector3[4];

            float hh = height * 0.5f;
            float wh = width * 0.5f;

            // Example: width 2, height 4 gives x of ±1 and z of ±2, in the order near-left,
            // far-left, near-right, far-right.
            vertices[0] = new Vector3(-wh, 0, -hh);
            vertices[1] = new Vector3(-wh, 0, hh);
            vertices[2] = new Vector3(wh, 0, -hh);
            vertices[3] = new Vector3(wh, 0, hh);

            Vector2[] uv = new Vector2[vertices.Length];

            uv[0] = new Vector2(0, 0);
            uv[1] = new Vector2(0, 1);
            uv[2] = new Vector2(1, 0);
            uv[3] = new Vector2(1, 1);

            // The two triangles share the 1–2 diagonal, and with this winding the normals
            // recalculated below point along +Y.
            int[] triangles = new int[] {
            0, 1, 2,
            2, 1, 3
        };

            Vector3[] normals = new Vector3[vertices.Length];
            for (int i = 0; i < normals.Length; i++)
                normals[i] = Vector3.forward;


            m.vertices = vertices;
            m.uv = uv;
            m.triangles = triangles;
            m.normals = normals;

            // RecalculateNormals derives the normals from the triangle winding, so the result does
            // not depend on the values assigned to normals above.
            m.RecalculateBounds();
            m.RecalculateNormals();

            return m;
        }

        /// <summary>
        /// vertices must hold at least four points, because UVs are written to indices 0 to 3. They
        /// should follow the same corner order as the other overload so that the UVs line up.
        /// </summary>
        public static Mesh BuildQuadMesh(Vector3[] vertices)
        {
            Mesh m = new Mesh();
            m.name = "Procedural quad";

            Vector2[] uv = new Vector2[vertices.Length];

            uv[0] = new Vector2(0, 0);
            uv[1] = new Vector2(0, 1);
            uv[2] = new Vector2(1, 0);
            uv[3] = new Vector2(1, 1);

            // Splits the quad along the 1–2 diagonal, with triangle 3,2,1 completing the far half.
            int[] triangles = new int[] { 0, 1, 2, 3, 2, 1 };

            Vector3[] normals = new Vector3[vertices.Length];
            for (int i = 0; i < normals.Length; i++)
                normals[i] = Vector3.forward;


            m.vertices = vertices;
            m.uv = uv;
            m.triangles = triangles;
            m.normals = normals;

            m.RecalculateBounds();
            m.RecalculateNormals();

            return m;
        }

        /// <summary>
        /// Lays a size × size square in the local XY plane at z = 0, centred on the origin.
        /// </summary>
        public static Mesh CreateVerticalQuadMesh(float size)
        {
            Mesh m = new Mesh();
            m.name = "Procedural quad";

            Vector3[] vertices = new Vector3[4];

            vertices[0] = new Vector3(-size / 2, -size / 2, 0);
            vertices[1] = new Vector3(-size / 2, size / 2, 0);
            vertices[2] = new Vector3(size / 2, -size / 2, 0);
            vertices[3] = new Vector3(size / 2, size / 2, 0);

            Vector2[] uv = new Vector2[vertices.Length];

            uv[0] = new Vector2(0, 0);
            uv[1] = new Vector2(0, 1);
            uv[2] = new Vector2(1, 0);
            uv[3] = new Vector2(1, 1);

            // This winding makes the recalculated normals point along +Z, the axis that
            // GenerateQuadVertical aims at its normal.
            int[] triangles = new int[] {
            2, 1, 0,
            3, 1, 2
        };

            Vector3[] normals = new Vector3[vertices.Length];
            for (int i = 0; i < normals.Length; i++)
                normals[i] = Vector3.forward;


            m.vertices = vertices;
            m.uv = uv;
            m.triangles = triangles;
            m.normals = normals;

            m.RecalculateBounds();
            m.RecalculateNormals();

            return m;
        }
    }
}
