namespace GameCore.Geometry
{
    using UnityEngine;

    /// <summary>
    /// Builds flat grids of square cells.
    /// </summary>
    public static class PlaneUtility
    {
        /// <summary>
        /// Built like TileUtility.CreateTile, centred on the object. Each cell is two consecutive
        /// triangles in the corner order of Quad.BuildQuadMesh(width, height): corners 0 (x, z),
        /// 1 (x, z + 1), 2 (x + 1, z), 3 (x + 1, z + 1), triangles 0-1-2 and 2-1-3.
        /// </summary>
        public static GameObject CreatePlane(int xSize, int zSize, float cellSize, Vector3 position, Quaternion rotation)
        {
            Mesh mesh = new Mesh();
            mesh.name = "Procedural Plane Grid";
            Vector3[] vertices = new Vector3[(xSize + 1) * (zSize + 1)];
            Vector2[] uv = new Vector2[vertices.Length];
            for (int z = 0, i = 0; z <= zSize; z++)
            {
                for (int x = 0; x <= xSize; x++, i++)
                {
                    vertices[i] = new Vector3((x - xSize * 0.5f) * cellSize, 0, (z - zSize * 0.5f) * cellSize);
                    uv[i] = new Vector2((float)x / xSize, (float)z / zSize);
                }
            }

            int[] triangles = new int[xSize * zSize * 6];
            for (int z = 0, t = 0; z < zSize; z++)
            {
                for (int x = 0; x < xSize; x++, t += 6)
                {
                    int v = z * (xSize + 1) + x;
                    triangles[t] = v;
                    triangles[t + 1] = triangles[t + 4] = v + xSize + 1;
                    triangles[t + 2] = triangles[t + 3] = v + 1;
                    triangles[t + 5] = v + xSize + 2;
                }
            }

            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            // As in CreateTile, the primitive's own MeshCollider goes at the end of the frame.
            GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
            plane.GetComponent<MeshFilter>().mesh = mesh;
            Object.Destroy(plane.GetComponent<MeshCollider>());
            plane.transform.position = position;
            plane.transform.rotation = rotation;
            plane.name = "Plane";
            return plane;
        }
    }
}
