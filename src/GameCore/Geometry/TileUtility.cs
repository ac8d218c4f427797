/*
 * Builds the staggered "tiles" grid used by QuadSurface, in which every other vertex row is
 * shifted half a cell so that neighbouring rows form diamonds. TileCenter maps a cell's vertices
 * to its centre in world space.
 */
namespace GameCore.Geometry
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    


    public static class TileUtility
    {
        public static GameObject CreateTile(int xSize, int ySize, float cellSize, Vector3 position, Quaternion rotation)
        {
            // The primitive supplies a MeshFilter, a MeshRenderer and a default material; its own
            // MeshCollider is removed, leaving the caller to add one.
            GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Quad);
            plane.GetComponent<MeshFilter>().mesh = GeneratePlaneMesh(xSize, ySize, cellSize);
            GameObject.Destroy(plane.GetComponent<MeshCollider>());
            plane.transform.position = position;

            plane.transform.rotation = rotation;
            plane.name = "Plane";
            return plane;
        }

        public static Mesh GeneratePlaneMesh(int xVerNumber, int zVerNumber, float width)
        {
            // Rows lie half a cell apart, so doubling the count keeps the same depth, and the next
            // step then makes it odd.
            zVerNumber *= 2;

            List<List<Vector3>> polygons = new List<List<Vector3>>();

            List<List<int>> indexTable = new List<List<int>>();

            Mesh mesh = new Mesh();
            mesh.name = "Procedural Tiles Grid";
            List<Vector2> uvs = new List<Vector2>();
            List<Vector4> tangents = new List<Vector4>();
            Vector4 direction = new Vector4(1, 0, 0, -1);

            // 2 × zVerNumber is always even, so one row is always added; for example, 3 becomes 6
            // and then 7 rows, at z = 0 to 3 when width is 1.
            zVerNumber += ((zVerNumber % 2 != 0) ? 0 : 1);

            // Example: xVerNumber 4 and width 1 give an origin x of -1, so even rows span -1 to 2
            // and odd rows span -1.5 to 2.5.
            Vector3 origin = new Vector3(-width * xVerNumber / 2 + width, 0, 0);

            int iterator = 0;
            int index = 0;
            for (int z = 0; z < zVerNumber; z++)
            {
                polygons.Add(new List<Vector3>());
                indexTable.Add(new List<int>());
                // Odd rows get one extra vertex and start half a cell to the left, so that they
                // straddle the even rows.
                int xModifier = xVerNumber + (z % 2);
                for (int x = 0; x < xModifier; x++)
                {

                    if (z % 2 != 0)
                    {
                        polygons[z].Add(new Vector3(width * x - width / 2, 0, z * width / 2));
                    }
                    else
                    {
                        polygons[z].Add(new Vector3(width * x, 0, z * width / 2));
                    }
                    polygons[z][x] += origin;

                    indexTable[z].Add(index);
                    uvs.Add(new Vector2((float)x / xVerNumber, (float)z / zVerNumber));
                    tangents.Add(direction);
                    iterator++;
                    index++;


                }
            }

            List<Vector3> vert = new List<Vector3>();
            foreach (List<Vector3> row in polygons)
            {
                foreach (Vector3 elem in row)
                {
                    vert.Add(elem);
                }
            }

            mesh.vertices = vert.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.tangents = tangents.ToArray();

            List<int> indexes = new List<int>();

            // Each diamond joins vertex j in row i, the same column two rows up (one cell further
            // in z), and the two middle-row vertices on either side of them. Odd rows skip their
            // end vertices, so 4 columns give 4 diamonds on even rows and 3 on odd rows. Each
            // diamond is two consecutive triangles.
            for (int i = 0; i < indexTable.Count - 2; i++)
            {
                for (int j = i % 2; j < indexTable[i].Count - i % 2; j++)
                {
                    // When row i is even, the flanking middle-row vertices are j and j+1; when it
                    // is odd, they are j-1 and j, because of the half-cell shift.
                    indexes.Add(indexTable[i + 1][j - ((i + 1) % 2 != 0 ? 0 : 1)]);
                    indexes.Add(indexTable[i + 2][j]);
                    indexes.Add(indexTable[i][j]);
                    indexes.Add(indexTable[i][j]);
                    indexes.Add(indexTable[i + 2][j]);
                    indexes.Add(indexTable[i + 1][j + 1 - ((i + 1) % 2 != 0 ? 0 : 1)]);
                }
            }

            mesh.triangles = indexes.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary>
        /// Takes the midpoint of the first and fourth vertex, in mesh-local space, and converts it
        /// to world space.
        /// </summary>
        public static Vector3 TileCenter(Vector3[] vertices, Transform verticesParent)
        {
            return verticesParent.TransformPoint((vertices[0] + vertices[3]) / 2);
        }
    }
}
