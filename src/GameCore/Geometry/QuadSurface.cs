/*
 * Keeps a grid surface mesh, either a plane or staggered tiles, under one GameObject and lets
 * single cells be cut out into separate quad objects under a lazily made "quads" child. Each cut
 * appends its triangle index to data.removedTriangles. Create rebuilds the grid from that data and
 * then replays the cuts in their recorded order. The same data object is what serialization
 * returns, so the removal history travels with the size, cell size, position and rotation.
 */
namespace GameCore.Geometry
{
    using GameCore.Extensions;
    using GameCore.MeshTools;
    using GameCore.SerializationSpace;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Holds the whole rebuildable state: grid counts, cell size, pose, and the triangle indices
    /// cut out so far.
    /// </summary>
    [Serializable]
    public class QuadSurfaceData
    {
        public int xSize;
        public int zSize;
        public float cellSize;
        public Vector3 position;
        public Quaternion rotation;
        /// <summary>
        /// Kept in order of removal, and may hold duplicates if the same index is cut twice.
        /// </summary>
        public int[] removedTriangles;
    }

    public class QuadSurface : MonoBehaviour, ISerializeUnit
    {
        public GameObject surface;
        public GameObject quads;
        public QuadSurfaceData data;
        public SurfaceType surfaceType = SurfaceType.Tiles;

        /// <summary>
        /// Returns the live data object, so later cuts show up in it too.
        /// </summary>
        object ISerializeUnit.Serialize()
        {
            return this.data;
        }

        void ISerializeUnit.Deserialize(object data)
        {
        }

        public static QuadSurfaceData CreateSurfeaceData(int xSize_p, int zSize_p, float cellSize_p, Vector3 position_p, Quaternion rotation_p)
        {
            return new QuadSurfaceData()
            {
                xSize = xSize_p,
                zSize = zSize_p,
                cellSize = cellSize_p,
                position = position_p,
                rotation = rotation_p,
                removedTriangles = new int[0]
            };
        }

        /// <summary>
        /// Throws InvalidCastException if data is not a QuadSurfaceData.
        /// </summary>
        public static QuadSurface Create(object data, Transform targetParent)
        {
            return QuadSurface.Create((QuadSurfaceData)data, targetParent);
        }

        /// <summary>
        /// Because Generate runs right after AddComponent, a surface made here always uses the
        /// default Tiles type.
        /// </summary>
        public static QuadSurface Create(QuadSurfaceData data, Transform targetParent)
        {
            var qs_go = new GameObject("surface");
            qs_go.transform.parent = targetParent;
            var qs = qs_go.AddComponent<QuadSurface>();

            qs.Generate(data);

            if (data.removedTriangles.Length > 0)
            {
                int[] ri = data.removedTriangles;
                // ExtractQuad appends every index it processes, so the list is emptied first; for
                // example, [5, 9] becomes [] and is rebuilt as [5, 9] instead of doubling.
                data.removedTriangles = new int[0];
                qs.ExtractQuads(ri);
            }


            return qs;
        }

        /// <summary>
        /// Replaces any existing surface and quads; Unity's Destroy takes effect at the end of the
        /// frame.
        /// </summary>
        public void Generate(QuadSurfaceData data)
        {
            Destroy(surface);
            Destroy(quads);

            this.data = data;

            // surfaceType is read here and again in ExtractQuad to pick the matching centre
            // calculation.
            if (surfaceType == SurfaceType.Plane)
            {
                this.surface = PlaneUtility.CreatePlane(data.xSize, data.zSize, data.cellSize, data.position, data.rotation);
            }
            else
            {
                this.surface = TileUtility.CreateTile(data.xSize, data.zSize, data.cellSize, data.position, data.rotation);
            }

            this.surface.name = "surface";
            surface.AddComponent<MeshCollider>();
            surface.transform.parent = this.transform;
        }

        /// <summary>
        /// The extracted quads are merged, welded and simplified only once at least one quad
        /// exists.
        /// </summary>
        public void Simplify()
        {
            TransformMesh.Simplify(this.surface, true);
            if (this.quads != null)
            {
                TransformMesh.CombineMeshes(this.quads);
                TransformMesh.Weld(quads, 0.2f, 0.2f);
                TransformMesh.Simplify(this.quads, true);
            }
        }


        /// <summary>
        /// Returns true only when the surface object itself was hit; already extracted quads, and
        /// misses, give false.
        /// </summary>
        public bool IsSurface(RaycastHit hit)
        {
            if (hit.transform == null)
                return false;

            if (hit.transform == surface.transform)
                return true;
            else return false;
        }

        /// <summary>
        /// A surface hit cuts out a new quad, while a hit on any other object returns that object
        /// as it is.
        /// </summary>
        public GameObject GetQuad(RaycastHit hit)
        {
            GameObject go = null;
            if (IsSurface(hit))
            {
                go = ExtractQuad(hit);
            }
            else go = hit.transform.gameObject;

            return go;
        }



        /// <summary>
        /// Passes false so that the collider is not rebuilt once per cell, and instead refreshes it
        /// once at the end.
        /// </summary>
        public void ExtractQuads(int[] triangleIndex)
        {
            for (int i = 0; i < triangleIndex.Length; i++)
            {
                ExtractQuad(triangleIndex[i], false);
            }

            // Hands Host.Execute a delay of twice Time.deltaTime and an action that assigns the
            // surface's current mesh to its MeshCollider.
            Host.Execute(this.gameObject, Time.deltaTime * 2f, () => { surface.GetComponent<MeshCollider>().sharedMesh = surface.GetComponent<MeshFilter>().mesh; });
        }

        public GameObject ExtractQuad(RaycastHit hit, bool generateMeshCollider = true)
        {
            if ((hit.transform == null) || (!IsSurface(hit)))
            {
                return null;
            }

            return ExtractQuad(hit.triangleIndex, generateMeshCollider);
        }

        /// <summary>
        /// Records the cut, builds a matching quad at the cell's centre with the surface's rotation
        /// and material, then removes the cell from the surface mesh.
        /// </summary>
        public GameObject ExtractQuad(int triangleIndex, bool generateMeshCollider = true)
        {
            MeshFilter meshFilter = surface.GetComponent<MeshFilter>();
            Mesh mesh = surface.GetComponent<MeshFilter>().mesh;
            MeshRenderer meshRenderer = surface.GetComponent<MeshRenderer>();
            // A triangleIndex of -1 is what a RaycastHit reports when no mesh triangle was hit.
            if ((mesh != null) && (triangleIndex != -1))
            {
                // The index is recorded before the mesh changes, so the order of replay matches
                // the order of the cuts.
                List<int> removedTriangles = new List<int>(this.data.removedTriangles);
                removedTriangles.Add(triangleIndex);
                this.data.removedTriangles = removedTriangles.ToArray();

                Vector3[] vertices = TransformMesh.GetQuadVertices(mesh, this.surface.transform, triangleIndex, true);
                Vector3 position = Vector3.zero;

                if (surfaceType == SurfaceType.Plane)
                {
                    position = TransformMesh.QuadCenter(TransformMesh.GetQuadVertices(mesh, this.surface.transform, triangleIndex, false), this.surface.transform);
                }
                else
                {
                    position = TileUtility.TileCenter(TransformMesh.GetQuadVertices(mesh, this.surface.transform, triangleIndex, false), this.surface.transform);
                }

                GameObject quadTemp = Quad.GenerateQuad(vertices, position, surface.transform.rotation);
                

                // The container is made on the first cut and parented to this object, so that
                // Simplify and Generate can treat all quads as one object.
                if (quads == null)
                {
                    quads = new GameObject("quads");
                    quads.transform.parent = this.transform;
                }
                // meshRenderer.material returns the surface's material instance, so every quad
                // shares that tint and texture.
                quadTemp.GetComponent<MeshRenderer>().material = meshRenderer.material;
                quadTemp.transform.parent = quads.transform;
                quadTemp.AddComponent<MeshCollider>();

                TransformMesh.RemoveQuad(meshFilter.mesh, triangleIndex);



                // If this is skipped, raycasts still hit the removed cell until the collider mesh
                // is reassigned.
                if (generateMeshCollider)
                    meshFilter.GetComponent<MeshCollider>().sharedMesh = meshFilter.mesh;
                return quadTemp;
            }

            return null;
        }
    }
}
