/*
 * Builds and renders a flat box, or an open trough, between two points. CreateMesh places eight
 * corners, half height above and below the line, offset by width to each side, and Create3dRomb
 * wraps the mesh in a GameObject with a single-colour texture.
 */
namespace GameCore
{
    using Geometry;
    using UnityEngine;

    public class RombFigure : MonoBehaviour
    {
        private static Mesh CreateMesh(float width, Vector3 downSide, Vector3 upSide, bool pipe = false, bool solidEndRoad = false, float height = 0.3f)
        {
            Mesh m = new Mesh();
            m.name = "ScriptedMesh";

            Vector3 left = Vector3.left;
            Vector3 right = Vector3.right;
            // Turns one far corner toward +Z instead of sideways: the left corner when upSide is
            // not left of downSide, otherwise the right one.
            if (solidEndRoad)
            {
                if (upSide.x >= downSide.x)
                {
                    left = Vector3.forward;
                }
                else
                {
                    right = Vector3.forward;
                }
            }

            // Indices 0–3 are the top face and 4–7 the matching bottom corners, so i and i+4 form
            // each vertical edge. Example: width 1, height 0.3, downSide at the origin and upSide
            // (0,0,5) put the top corners at (-1,0.15,0), (-1,0.15,5), (1,0.15,5) and (1,0.15,0).
            m.vertices = new Vector3[] {
            downSide + Vector3.left * width + Vector3.up*height/2,
            upSide + left * width + Vector3.up*height/2,
            upSide + right * width + Vector3.up*height/2,
            downSide + Vector3.right * width + Vector3.up*height/2,

            downSide + Vector3.left * width + Vector3.down*height/2,
            upSide + left * width + Vector3.down*height/2,
            upSide + right * width + Vector3.down*height/2,
            downSide + Vector3.right * width + Vector3.down*height/2
        };

            // All UVs are zero, so the whole mesh samples one texel.
            m.uv = new Vector2[] {
            new Vector2 (0, 0),
            new Vector2 (0, 0),
            new Vector2 (0, 0),
            new Vector2 (0, 0),
            new Vector2 (0, 0),
            new Vector2 (0, 0),
            new Vector2 (0, 0),
            new Vector2 (0, 0),
        };

            // The pipe variant keeps only the top and the two long sides, with no bottom and no
            // end faces.
            if (pipe)
            {
                m.triangles = new int[] {
                0, 1, 2,
                0, 2, 3,

                0, 4, 5,
                0, 5, 1,

                2, 6, 7,
                2, 7, 3
            };
            }
            else
            {
                m.triangles = new int[] {
                0, 1, 2,
                0, 2, 3,

                4, 6, 5,
                4, 7, 6,

                0, 4, 5,
                0, 5, 1,

                1, 5, 6,
                1, 6, 2,

                2, 6, 7,
                2, 7, 3,

                0, 7, 4,
                0, 3, 7
            };
            }


            m.RecalculateNormals();
            m.RecalculateBounds();

            return m;
        }

        public static GameObject Create3dRomb(Vector3 position, float width, Vector3 downSide, Vector3 upSide, bool pipe = false, bool solidEndRoad = false, float height = 0.3f)
        {
            GameObject gameObject = new GameObject("Romb");
            gameObject.transform.position = position;

            MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
            // The endpoints are made relative to position, because the vertices are local to the
            // new object.
            meshFilter.mesh = CreateMesh(width, downSide - position, upSide - position, pipe, solidEndRoad, height);
            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();

            meshRenderer.material.shader = Shader.Find("Mobile/Diffuse(Color-mat)");

            // A 1×1 texture gives one flat texel; the material colour is set to blue afterwards.
            Texture2D texture = new Texture2D(1, 1);
            texture.SetPixel(0, 0, Color.red);
            texture.Apply();

            meshRenderer.material.mainTexture = texture;
            meshRenderer.material.color = Color.blue;

            return gameObject;
        }


    }
}
