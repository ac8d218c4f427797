using System;
using System.Collections;
using System.Collections.Generic;
using GameCore;
using GameCore.Geometry;
using GameCore.Layers;
using GameCore.Math.Interpolations;
using GameCore.SerializationSpace;
using UnityEngine;
using Xunit;

namespace CrossRoad.Tests
{
    // The GameCore library (JOBS.md L1-L7) through its public calls, on the engine stand-in.
    [Collection("Engine")]
    public class GameCoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from a reset engine.
        /// Without the reset, objects and time left by an earlier test would leak into the next
        /// one.
        /// </summary>
        public GameCoreTests() { Engine.Reset(); }

        /// <summary>
        /// Compares vectors by the length of their difference rather than exactly, so float
        /// rounding in mesh and transform math still passes. GameSideTests reuses it.
        /// </summary>
        internal static void Near(Vector3 expected, Vector3 actual, float eps = 1e-3f) =>
            Assert.True((expected - actual).magnitude < eps, $"expected {expected}, got {actual}");

        static Mesh MeshOf(GameObject go) => go.GetComponent<MeshFilter>().mesh;

        /// <summary>
        /// Casts a ray straight down from height 5 at (x, z) and fails the test if nothing is hit,
        /// so callers always get a real hit. The surface tests read the hit's triangleIndex.
        /// </summary>
        static RaycastHit Down(float x, float z)
        {
            Assert.True(Physics.Raycast(new Ray(new Vector3(x, 5, z), Vector3.down), out RaycastHit hit));
            return hit;
        }

        /// <summary>
        /// Returns the base Interpolation type, so the spline tests go only through its public
        /// members.
        /// </summary>
        static Interpolation Cubic(double[] x, double[] y) => new CubicSplineInterpolation(x, y);

        // A 4 by 4 tile grid: 25 tiles; tile k of the first row (k < 4) has its centre at (k - 1, 0, 0.5).
        static QuadSurfaceData Tiles(params int[] cuts)
        {
            QuadSurfaceData data = QuadSurface.CreateSurfeaceData(4, 4, 1, Vector3.zero, Quaternion.identity);
            // The cut list that QuadSurface.Create replays in order when it builds the surface.
            data.removedTriangles = cuts;
            return data;
        }

        [Fact]
        public void L1_QuadsAreCentredAndTurnedOntoTheirNormal()
        {
            // A 2 by 4 quad is two triangles sharing vertices 1 and 2. It is centred on the
            // origin, so its extents are half its size, (1, 0, 2), and every normal points up.
            Mesh mesh = Quad.BuildQuadMesh(2, 4);
            Assert.Equal(new[] { 0, 1, 2, 2, 1, 3 }, mesh.triangles);
            Near(new Vector3(1, 0, 2), mesh.bounds.extents);
            Assert.All(mesh.normals, n => Near(Vector3.up, n));

            // GenerateQuad places the object at the given position and turns its up axis onto the
            // given normal, here right.
            GameObject flat = Quad.GenerateQuad(2, new Vector3(1, 2, 3), Vector3.right);
            Near(new Vector3(1, 2, 3), flat.transform.position);
            Near(Vector3.right, flat.transform.up);

            // The vertical mesh faces forward; GenerateQuadVertical turns forward onto the normal
            // and keeps the mesh it is given as the shared mesh.
            Mesh vertical = Quad.CreateVerticalQuadMesh(1);
            Assert.All(vertical.normals, n => Near(Vector3.forward, n));
            GameObject standing = Quad.GenerateQuadVertical(3, Vector3.zero, Vector3.left, vertical);
            Near(Vector3.left, standing.transform.forward);
            Assert.Same(vertical, standing.GetComponent<MeshFilter>().sharedMesh);

            // The overload taking corner vertices keeps them as given and colours its material
            // red.
            Vector3[] corners = Quad.BuildQuadMesh(1, 1).vertices;
            GameObject cut = Quad.GenerateQuad(corners, Vector3.one, Quaternion.identity);
            Assert.Equal(corners, MeshOf(cut).vertices);
            Assert.Equal(Color.red, cut.GetComponent<Renderer>().material.color);
        }

        [Fact]
        public void L2_ASurfaceCutByARayIsSavedAndReplayed()
        {
            // The point (0.1, 0.5) lies on first-row tile k = 1, whose centre by the Tiles rule is
            // (1 - 1, 0, 0.5) = (0, 0, 0.5).
            QuadSurface qs = QuadSurface.Create(Tiles(), null);
            Engine.Step();

            RaycastHit hit = Down(0.1f, 0.5f);
            Assert.True(qs.IsSurface(hit));
            GameObject piece = qs.GetQuad(hit);
            Near(new Vector3(0, 0, 0.5f), piece.transform.position);
            Assert.Same(qs.quads.transform, piece.transform.parent);
            // The grid's 25 tiles hold 50 triangles, which is 150 indices; one cut tile leaves 48
            // triangles, or 144 indices.
            Assert.Equal(144, MeshOf(qs.surface).triangles.Length);

            // The hole now shows the piece, which GetQuad hands back as it is.
            hit = Down(0.1f, 0.5f);
            Assert.False(qs.IsSurface(hit));
            Assert.Same(piece, qs.GetQuad(hit));

            // The saved data carries the cut list, so a surface built from it replays the same
            // cut: identical triangles and a piece at the same position.
            string saved = BinarySerializer.SerializeToString(qs.data);
            QuadSurface copy = QuadSurface.Create(BinarySerializer.Deserialize<QuadSurfaceData>(saved), null);
            Assert.Equal(qs.data.removedTriangles, copy.data.removedTriangles);
            Assert.Equal(MeshOf(qs.surface).triangles, MeshOf(copy.surface).triangles);
            Near(piece.transform.position, copy.quads.transform.GetChild(0).position);
        }

        [Fact]
        public void ReplayedCutsKeepTheirOrderAndTheColliderFollowsOnce()
        {
            // Index 2 is read after the first cut, when the old tile 2 has moved down to quad 1.
            QuadSurface qs = QuadSurface.Create(Tiles(0, 2), null);
            Assert.Equal(new[] { 0, 2 }, qs.data.removedTriangles);
            Near(new Vector3(-1, 0, 0.5f), qs.quads.transform.GetChild(0).position);
            // The second piece sits at (1, 0, 0.5), the centre of first-row tile k = 2 by the
            // Tiles rule.
            Near(new Vector3(1, 0, 0.5f), qs.quads.transform.GetChild(1).position);

            // A replay hands the cut mesh to the collider once, two frame times later.
            MeshCollider collider = qs.surface.GetComponent<MeshCollider>();
            collider.sharedMesh = null;
            Engine.Step();
            Assert.Null(collider.sharedMesh);
            Engine.Run(0.1f);
            Assert.Same(MeshOf(qs.surface), collider.sharedMesh);
            // The delayed hand-over logs no errors.
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void APlaneCellIsCutAroundItsCentreInTheSurfaceScale()
        {
            // Built by hand with Generate instead of Create, so surfaceType can be set to Plane
            // first.
            QuadSurface qs = new GameObject("qs").AddComponent<QuadSurface>();
            qs.surfaceType = SurfaceType.Plane;
            qs.Generate(QuadSurface.CreateSurfeaceData(2, 2, 1, new Vector3(10, 0, 0), Quaternion.identity));
            qs.surface.transform.localScale = new Vector3(2, 1, 2);
            Engine.Step();
            // A 2 by 2 cell plane shares its vertices in a 3 by 3 grid, which gives 9.
            Assert.Equal(9, MeshOf(qs.surface).vertexCount);

            // The far corner cell is quad 3; this ray meets its second triangle.
            RaycastHit hit = Down(11.6f, 1.6f);
            // Quad 3 owns triangles 6 and 7.
            Assert.Equal(7, hit.triangleIndex);
            GameObject piece = qs.GetQuad(hit);
            // The expected centre (11, 0, 1) is the cell's local centre (0.5, 0, 0.5) scaled by 2
            // and moved by (10, 0, 0). The corners span ±1 for the same scale.
            Near(new Vector3(11, 0, 1), piece.transform.position);
            Vector3[] corners = MeshOf(piece).vertices;
            Near(new Vector3(-1, 0, -1), corners[0]);
            Near(new Vector3(-1, 0, 1), corners[1]);
            Near(new Vector3(1, 0, -1), corners[2]);
            Near(new Vector3(1, 0, 1), corners[3]);
            // 4 cells hold 8 triangles, which is 24 indices; one cut leaves 6 triangles, or 18
            // indices.
            Assert.Equal(18, MeshOf(qs.surface).triangles.Length);

            // An out-of-range index and a default hit both give null and add no cut, so
            // removedTriangles keeps its single entry.
            Assert.Null(qs.ExtractQuad(-1));
            Assert.Null(qs.ExtractQuad(new RaycastHit()));
            Assert.Single(qs.data.removedTriangles);
        }

        [Fact]
        public void SimplifyDropsUnusedVerticesAndMergesThePiecesAgainAfterMoreCuts()
        {
            QuadSurface qs = QuadSurface.Create(Tiles(0, 1), null);
            Material material = qs.quads.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial;
            // Two Simplify calls in one frame merge the pieces once.
            IEnumerator SimplifyTwice()
            {
                yield return null;
                qs.Simplify();
                qs.Simplify();
            }
            qs.StartCoroutine(SimplifyTwice());
            Engine.Step();

            // Three first-row vertices served only the two cut tiles.
            Assert.Equal(37, MeshOf(qs.surface).vertexCount);
            // Two cut tiles leave 46 of the 50 triangles, which is 138 indices.
            Assert.Equal(138, MeshOf(qs.surface).triangles.Length);
            RaycastHit hit = Down(1.1f, 0.5f);
            Assert.True(qs.IsSurface(hit));
            // With tiles 0 and 1 gone, first-row tile 2 under (1.1, 0.5) now holds the surface's
            // first two triangles, so the hit reports triangle 1.
            Assert.Equal(1, hit.triangleIndex);

            // The pieces touch at one corner, which stays two vertices: their uvs differ.
            Assert.Equal(0, qs.quads.transform.childCount);
            Mesh merged = MeshOf(qs.quads);
            // Two pieces of four corners each give 8 vertices and 4 triangles (12 indices). The
            // tiles centred at x = -1 and x = 0 span x from -1.5 to 0.5, so the centre is -0.5 and
            // the half width is 1.
            Assert.Equal(8, merged.vertexCount);
            Assert.Equal(12, merged.triangles.Length);
            Near(new Vector3(-0.5f, 0, 0.5f), merged.bounds.center);
            Near(new Vector3(1, 0, 0.5f), merged.bounds.extents);
            Assert.Same(material, qs.quads.GetComponent<Renderer>().sharedMaterial);
            // GetQuad on a merged area returns the merged object itself.
            Assert.Same(qs.quads, qs.GetQuad(Down(0.1f, 0.5f)));

            // A later cut joins the pieces merged before.
            qs.ExtractQuad(hit);
            // The third piece joins the merged mesh: three quads give 12 vertices.
            qs.Simplify();
            Engine.Step();
            Assert.Equal(12, MeshOf(qs.quads).vertexCount);
            Assert.Same(qs.quads, qs.GetQuad(Down(1.1f, 0.5f)));
        }

        [Fact]
        public void L3_RombFigureIsAPipeABoxOrARoadEnd()
        {
            GameObject box = RombFigure.Create3dRomb(new Vector3(0, 0, 5), 1, Vector3.zero, new Vector3(0, 0, 10));
            // A box has 12 triangles, which is 36 indices. Its vertices are local to the given
            // centre, so ends at z 0 and 10 become z -5 and 5.
            Assert.Equal(36, MeshOf(box).triangles.Length);
            Near(new Vector3(-1, 0.15f, -5), MeshOf(box).vertices[0]);
            Near(new Vector3(1, -0.15f, 5), MeshOf(box).vertices[6]);
            Assert.Equal(Color.blue, box.GetComponent<Renderer>().material.color);

            // As a pipe it keeps half of the box's triangles.
            Assert.Equal(18, MeshOf(RombFigure.Create3dRomb(Vector3.zero, 1, Vector3.zero, Vector3.forward, pipe: true)).triangles.Length);

            // The upper end leans right, so its left corner swings forward.
            Vector3[] end = MeshOf(RombFigure.Create3dRomb(Vector3.zero, 1, Vector3.zero, new Vector3(1, 0, 10), solidEndRoad: true)).vertices;
            Near(new Vector3(1, 0.15f, 11), end[1]);
            Near(new Vector3(2, 0.15f, 10), end[2]);
        }

        [Fact]
        public void L4_LayersCountOnlyWhenAllAreInTheMask()
        {
            // SetLayers names layers 8 and 9 in order, so Lane is 8 and Vehicle is 9, while
            // Default is layer 0; the numeric checks below rely on this.
            Engine.SetLayers("Lane", "Vehicle");
            LayerMask mask = LayerMask.GetMask("Default", "Lane");
            Assert.True(LayersUtility.Include(mask, "Lane", "Default"));
            Assert.False(LayersUtility.Include(mask, "Lane", "Vehicle"));
            Assert.True(LayersUtility.Include(mask, 0, 8));
            Assert.False(mask.IncludeLayers("Vehicle"));
            Assert.True(mask.IncludeLayers(8));
            Assert.False(mask.IncludeLayers(0, 9));
            // An empty list of layers counts as included.
            Assert.True(mask.IncludeLayers(new string[0]));
        }

        [Fact]
        public void L5_CubicSplinePassesItsSamplesAndBendsNaturallyBetween()
        {
            Interpolation s = Cubic(new double[] { 0, 1, 3, 4 }, new double[] { 0, 2, 1, 3 });
            Assert.Equal(1.234375, s.Interpolate(0.5).Value, 9);
            Assert.Equal(1.5, s.Interpolate(2).Value, 9);
            Assert.Equal(1.765625, s.Interpolate(3.5).Value, 9);
            Assert.Equal(2, s.Interpolate(1).Value, 9);
            Assert.Equal(3, s.Interpolate(4).Value, 9);
        }

        [Fact]
        public void SplineIsStraightForTwoSamplesClampedBelowAndEmptyAbove()
        {
            // With two samples the spline is the straight line y = 2x, so x = 1 gives 2. Below the
            // first sample it returns 0, and past the last it returns null.
            Interpolation s = Cubic(new double[] { 0, 2 }, new double[] { 0, 4 });
            Assert.Equal(2, s.Interpolate(1).Value, 9);
            Assert.Equal(0, s.Interpolate(-1));
            Assert.Null(s.Interpolate(2.5));
        }

        [Fact]
        public void InvalidNodesGiveNoNodesAndNoValues()
        {
            // Unsorted, repeated, too few, and of unequal lengths.
            foreach (var (x, y) in new[] { (new double[] { 1, 0 }, new double[] { 0, 1 }), (new double[] { 0, 0 }, new double[] { 0, 1 }),
                (new double[] { 0 }, new double[] { 0 }), (new double[] { 0, 1 }, new double[] { 0 }) })
            {
                // Each invalid set leaves X null, and every Interpolate call returns null.
                Interpolation s = Cubic(x, y);
                Assert.Null(s.X);
                Assert.Null(s.Interpolate(0));
            }
        }

        [Fact]
        public void NodeAndArrayHelpersFollowTheirRules()
        {
            Interpolation s = Cubic(new double[] { 0, 1, 2 }, new double[] { 5, 6, 7 });
            // Node indexes are clamped: -3 reads node 0, and 9 reads the last node. The YX forms
            // swap the coordinates into (y, x, 0).
            Assert.Equal(new Vector3(0, 5, 0), s.GetNodeXY(-3));
            Assert.Equal(new Vector3(7, 2, 0), s.GetNodeYX(9));
            Assert.Equal(new Vector3(2, 7, 0), s.GetLastNodeXY());
            Assert.Equal(new Vector3(7, 2, 0), s.GetLastNodeYX());

            // Diff returns the gaps between neighbours, one element fewer than its input. Scale
            // multiplies element by element; with false it divides, and dividing by 0 gives 200000
            // instead of infinity.
            Assert.Equal(new double[] { 3, 5 }, new double[] { 1, 4, 9 }.Diff());
            Assert.Equal(new double[] { 8, 0 }, new double[] { 4, 2 }.Scale(new double[] { 2, 0 }));
            double[] quotient = new double[] { 4, 2 }.Scale(new double[] { 2, 0 }, false);
            Assert.Equal(2, quotient[0]);
            Assert.Equal(200000, quotient[1], 6);

            // Diag places the vector on the diagonal of a square matrix and returns null for a
            // non-square one.
            double[,] diag = new double[2, 2].Diag(new double[] { 1, 2 });
            Assert.Equal(new double[,] { { 1, 0 }, { 0, 2 } }, diag);
            Assert.Null(new double[2, 3].Diag(new double[] { 1, 2 }));

            int[] source = { 3, 1, 2 };
            // SortedList returns a sorted copy and leaves the source array in its own order.
            Assert.Equal(new List<int> { 1, 2, 3 }, source.SortedList());
            Assert.Equal(new[] { 3, 1, 2 }, source);
        }

        [Fact]
        public void L6_HermitSplineRunsAlongItsPointsWithUnityAxes()
        {
            HermitSpline s = new HermitSpline(new List<Vector3> { Vector3.zero, new Vector3(0, 0, 5), new Vector3(0, 0, 10) });
            // Three points along z make a 10-unit spline. GetPoint takes progress, and 1.2 reaches
            // past the end to z = 12; GetPointBy takes a distance, here 2.5 units.
            Assert.Equal(10, s.length, 1);
            Near(new Vector3(0, 0, 5), s.GetPoint(0.5f), 0.05f);
            Near(new Vector3(0, 0, 12), s.GetPoint(1.2f), 0.05f);
            Near(Vector3.zero, s.GetPoint(-0.0001f), 0.5f);
            Near(new Vector3(0, 0, 2.5f), s.GetPointBy(2.5f), 0.05f);

            // The axes follow Unity: along +z, right is +x and up is +y, and this holds at
            // progress 0 as well.
            Near(Vector3.forward, s.GetForward(0.5f));
            Near(Vector3.back, s.GetBackward(0.5f));
            Near(Vector3.right, s.GetRight(0.5f));
            Near(Vector3.left, s.GetLeft(0.5f));
            Near(Vector3.up, s.GetUp(0.5f));
            Near(Vector3.down, s.GetDown(0.5f));
            Near(Vector3.right, s.GetRight(0));
            Near(Vector3.left, s.GetLeft(0));
            Near(Vector3.up, s.GetUp(0));

            // The closest point to (3, 0, 7.5) is (0, 0, 7.5), 7.5 of the 10 units, so progress is
            // 0.75; FindProgress returns the same value.
            Point p = s.FindClosest(new Vector3(3, 0, 7.5f));
            Assert.Equal(0.75f, p.progress, 2);
            Near(new Vector3(0, 0, 7.5f), p.point, 0.05f);
            Assert.Equal(p.progress, s.FindProgress(new Vector3(3, 0, 7.5f)));

            // Over 4 segments, 0.6 × 4 = 2.4 gives index 2 and 0.4 into it. The value 0.5 × 4 =
            // 2.0 falls on a boundary and returns 1 rather than 0.
            Assert.Equal(2, SplineUtility.Cast01Index(0.6f, 4));
            Assert.Equal(0.4f, SplineUtility.ProportionalCast(0.6f, 4), 4);
            Assert.Equal(1f, SplineUtility.ProportionalCast(0.5f, 4), 4);
        }

        [Fact]
        public void L7_BinarySerializerRoundTripsBytesStringsAndAsync()
        {
            // A 3 by 2 grid of 0.5 cells at (1, 2, 3), turned 90 degrees, with cuts 4 then 1. The
            // round trip keeps the sizes, the pose and the order of the cuts.
            QuadSurfaceData data = QuadSurface.CreateSurfeaceData(3, 2, 0.5f, new Vector3(1, 2, 3), Quaternion.Euler(0, 90, 0));
            data.removedTriangles = new[] { 4, 1 };
            byte[] bytes = BinarySerializer.Serialize(data);
            QuadSurfaceData back = BinarySerializer.Deserialize<QuadSurfaceData>(bytes);
            Assert.Equal((3, 2, 0.5f, data.position, data.rotation), (back.xSize, back.zSize, back.cellSize, back.position, back.rotation));
            Assert.Equal(new[] { 4, 1 }, back.removedTriangles);

            string text = BinarySerializer.SerializeToString(data);
            // The string form is Base64 of the same bytes.
            Assert.Equal(bytes, Convert.FromBase64String(text));
            Assert.Equal(data.position, BinarySerializer.Deserialize<QuadSurfaceData>(text).position);

            QuadSurfaceData later = null;
            BinarySerializer.AsyncDeserialize<QuadSurfaceData>(text, d => later = d);
            // The callback comes in a later frame, not during the call; 0.1 s of game time is
            // enough for it.
            Assert.Null(later);
            Engine.Run(0.1f);
            Assert.Equal(new[] { 4, 1 }, later.removedTriangles);

            // A scene load destroys the coroutine host; the next call makes a new one.
            Engine.RegisterScene("Empty", () => { });
            Engine.LoadScene("Empty");
            later = null;
            BinarySerializer.AsyncDeserialize<QuadSurfaceData>(text, d => later = d);
            Engine.Run(0.1f);
            Assert.NotNull(later);
        }

        [Fact]
        public void SerializerAnswersDefaultOnBadInputAndFailsAsyncAfterHalfASecond()
        {
            // Null and empty input give null. Deserializing a string as int gives default 0 rather
            // than throwing.
            Assert.Null(BinarySerializer.Serialize(null));
            Assert.Null(BinarySerializer.SerializeToString(null));
            Assert.Null(BinarySerializer.Deserialize<QuadSurfaceData>((byte[])null));
            Assert.Null(BinarySerializer.Deserialize<QuadSurfaceData>(""));
            string text = BinarySerializer.SerializeToString("text");
            Assert.Equal(0, BinarySerializer.Deserialize<int>(text));

            var failures = new List<string>();
            // Failures arrive through the second callback after 0.4 s and before 0.6 s of game
            // time. A wrong type reports InvalidCastException text, bad Base64 reports
            // FormatException text, and null reports "input == null".
            BinarySerializer.AsyncDeserialize<int>(text, d => failures.Add("done"), failures.Add);
            BinarySerializer.AsyncDeserialize<int>(null, d => failures.Add("done"), failures.Add);
            BinarySerializer.AsyncDeserialize<int>("not base64", d => failures.Add("done"), failures.Add);
            Engine.Run(0.4f);
            Assert.Empty(failures);
            Engine.Run(0.2f);
            Assert.Equal(3, failures.Count);
            Assert.Contains(failures, f => f.Contains("InvalidCastException"));
            Assert.Contains(failures, f => f.Contains("FormatException"));
            Assert.Contains("input == null", failures);
        }
    }
}
