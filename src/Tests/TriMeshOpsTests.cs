/*
 * NUnit tests that check TriMeshOps against small hand-built meshes whose results can be worked
 * out by hand. The slicing test sends every cut through AssertSlice, which checks which side of
 * the plane each half lies on and that no area is lost, using Area to sum face areas. The other
 * tests check moving, rotating, splitting, filtering and remapping of meshes, how mesh channels
 * follow those edits, and seeded sampling of transforms on a box surface. The boxes from
 * CreateBox(2, 2, 2) are treated as having corners at ±1 on each axis.
 */
using System;
using System.Linq;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using static Autodesk.Geometry3D.ViperGeometryOps;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class TriMeshOpsTests
    {
        private static float Area(TriMesh mesh)
        {
            // Sums FaceOps.FaceArea over all faces, so a cut that drops or duplicates a piece
            // shows up as a change in total area.
            return mesh.Faces.ToEnumerable().Sum(FaceOps.FaceArea);
        }

        /// <summary>
        /// Each half lies on its own side of the plane or on it, and together they cover the input.
        /// </summary>
        private static IArray<TriMesh> AssertSlice(TriMesh mesh, Plane plane)
        {
            // halves[0] is expected on the side the plane normal points to, and halves[1] on the
            // other side; the 1e-5 margin lets vertices that were made on the plane pass in both
            // halves.
            var halves = TriMeshOps.SliceMesh(mesh, plane);
            Assert.AreEqual(2, halves.Count);
            Assert.IsTrue(halves[0].Vertices.All(v => PlaneOps.DotCoordinate(plane, v) >= -1e-5f));
            Assert.IsTrue(halves[1].Vertices.All(v => PlaneOps.DotCoordinate(plane, v) <= 1e-5f));
            Assert.AreEqual(Area(mesh), Area(halves[0]) + Area(halves[1]), 1e-4f);
            return halves;
        }

        private static TriMesh Triangle(Vector3 a, Vector3 b, Vector3 c)
        {
            return TriMeshOps.CreateMeshFromVertices(ImmutableArray.Create(a, b, c));
        }

        [Test]
        public void TestSliceMesh()
        {
            // A vertex on the plane x = 0: the opposite edge is cut where it crosses x = 0.
            var plane = PlaneOps.PlaneFromPositionDirection(Vector3.Zero, Vector3.UnitX);
            // The edge from (-1,-1) to (3,-1) is cut at (0,-1), so the +X half is a right triangle
            // with legs 2 and 3, giving area 3. The whole triangle has area 4, which leaves 1 for
            // the other half.
            var halves = AssertSlice(Triangle(new Vector3(0, 1, 0), new Vector3(-1, -1, 0), new Vector3(3, -1, 0)), plane);
            Assert.AreEqual(3, Area(halves[0]), 1e-4f);
            // A thin triangle whose cut point (0,-1) falls close to its two bottom corners, at x =
            // -0.3 and x = 0.1.
            AssertSlice(Triangle(new Vector3(0, 1, 0), new Vector3(-0.3f, -1, 0), new Vector3(0.1f, -1, 0)), plane);

            // A box cut at a point off the origin, on either side.
            var box = TriMeshOps.CreateBox(2, 2, 2);
            foreach (var z in new[] { 0.5f, -0.5f })
            {
                halves = AssertSlice(box, PlaneOps.PlaneFromPositionDirection(new Vector3(0, 0, z), Vector3.UnitZ));
                // Both halves hold corners on each side of the cut, so the +Z half must contain
                // new vertices at the cut height z.
                Assert.IsTrue(halves[0].Vertices.Any(v => Math.Abs(v.Z - z) < 1e-5f));
            }

            // A frustum's near plane, z = -1 facing +Z.
            var near = FrustumOps.FrustumNearPlane(FrustumOps.Frustum(MatrixOps.OrthographicMatrix(2, 2, 1, 10)));
            halves = AssertSlice(TriMeshOps.CreateBox(2, 2, 4), near);
            // The 2x2x4 box spans z from -2 to 2, so the half in front of the near plane starts
            // exactly at z = -1.
            Assert.AreEqual(-1, halves[0].Vertices.ToEnumerable().Min(v => v.Z), 1e-5f);
        }

        [Test]
        public void TestMeshEditing()
        {
            // Two triangles that share no vertex.
            var two = TriMeshOps.CreateMesh(
                ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(5, 0, 0), new Vector3(6, 0, 0), new Vector3(5, 1, 0)),
                ImmutableArray.Create(0, 1, 2, 3, 4, 5));

            var moved = TriMeshOps.Offset_Mesh(two, new Vector3(0, 0, 2));
            // Vertex 5 is (5,1,0), so moving it by (0,0,2) gives (5,1,2). The index list must be
            // unchanged because only positions move.
            Assert.AreEqual(new Vector3(5, 1, 2), moved.Vertices[5]);
            CollectionAssert.AreEqual(two.Indices.ToArray(), moved.Indices.ToArray());
            var turned = TriMeshOps.Transform_Mesh(two, Matrix.CreateRotationZ(MathHelper.PiOver2));
            // A quarter turn about Z takes vertex 1, (1,0,0), to (0,1,0). Distance is used instead
            // of equality because sine and cosine in floats are not exact.
            Assert.Less(Vector3.Distance(new Vector3(0, 1, 0), turned.Vertices[1]), 1e-5f);
            // Giving one vertex to a six-vertex mesh must throw. The message must state the
            // expected count 6 and contain no brace.
            var error = Assert.Throws<Exception>(() => TriMeshOps.SetMeshVertices(two, ImmutableArray.Create(Vector3.Zero)));
            StringAssert.Contains("6", error.Message);
            StringAssert.DoesNotContain("{", error.Message);

            // The two faces share no vertex, so each face is its own connected element, numbered
            // in face order.
            CollectionAssert.AreEqual(new[] { 0, 1 }, TriMeshOps.FaceToElementsMapping(two).ToArray());
            var elements = TriMeshOps.MeshElements(two);
            Assert.AreEqual(2, elements.Count);
            CollectionAssert.AreEqual(new[] { new Vector3(5, 0, 0), new Vector3(6, 0, 0), new Vector3(5, 1, 0) }, elements[1].Vertices.ToArray());
            // Element 1 gets only its own three vertices, so its indices are renumbered from 3,4,5
            // to 0,1,2.
            CollectionAssert.AreEqual(new[] { 0, 1, 2 }, elements[1].Indices.ToArray());
            var joined = TriMeshOps.SplitMeshByFace(two, ImmutableArray.Create(7, 7));
            Assert.AreEqual(1, joined.Count);
            Assert.AreEqual(2, joined[0].NumFaces);
            // A face-group array shorter than the face count must throw IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => TriMeshOps.SplitMeshByFace(two, ImmutableArray.Create(0)));

            // The predicate is given vertex indices, not positions, so it keeps vertices 3, 4 and
            // 5 in their old order. The test expects the result to have no faces.
            var kept = TriMeshOps.FilterVertices(two, i => i >= 3);
            CollectionAssert.AreEqual(elements[1].Vertices.ToArray(), kept.Vertices.ToArray());
            Assert.AreEqual(0, kept.NumFaces);

            // Faces 1, 1 and 0 of the old mesh, in that order.
            var remapped = TriMeshOps.RemapFaces(two, ImmutableArray.Create(1, 1, 0));
            // A remap list may repeat faces and reorder them: new face i copies old face list[i].
            Assert.AreEqual(3, remapped.NumFaces);
            Assert.AreEqual(two.GetFace(1).Points.ToArray(), remapped.GetFace(0).Points.ToArray());
            Assert.AreEqual(two.GetFace(0).Points.ToArray(), remapped.GetFace(2).Points.ToArray());

            // Each corner of the box gets the mean of its three side normals.
            var box = TriMeshOps.CreateBox(2, 2, 2);
            var normals = TriMeshOps.VertexNormals(box);
            for (int i = 0; i < box.NumVertices; i++)
                Assert.Less(Vector3.Distance(box.Vertices[i] / (float)Math.Sqrt(3), normals[i]), 1e-5f);
        }

        [Test]
        public void TestSplitsAndFiltersCarryChannels()
        {
            // A box has a face-edge channel, "Visible edge", with one entry per corner.
            var box = TriMeshOps.CreateBox(2, 2, 2);
            var halves = TriMeshOps.SplitMeshByFace(box, ImmutableArray.Create(0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1));
            Assert.AreEqual(2, halves.Count);
            // The box has 12 faces. Putting the first six in group 0 and the rest in group 1 gives
            // six faces per half, and the face-corner channel keeps 6 × 3 = 18 entries.
            Assert.IsTrue(halves.All(h => h.NumFaces == 6 && h.MeshData.GetChannel("Visible edge").ChannelDataSize == 18));
            var boxes = TriMeshOps.MeshElements(TriMesh.Combine(ImmutableArray.Create(box, TriMeshOps.Offset_Mesh(box, new Vector3(5, 0, 0)))));
            // The copy is moved 5 along X and shares no vertex with the original, so the combined
            // mesh splits back into two boxes of 8 vertices and 12 faces each.
            Assert.IsTrue(boxes.Count == 2 && boxes.All(b => b.NumVertices == 8 && b.NumFaces == 12));

            // Points without faces keep their vertex channel for the chosen vertices.
            var points = ImmutableArray.Range(5).Select(i => new Vector3(i, 0, 0));
            var data = new MeshData(points, ImmutableArray.Nil<int>()).CreateAndAssignChannel("Weight", MeshData.ChannelType.Vertex, ImmutableArray.Range(5));
            // The "Weight" channel holds 0..4 for the five points. Keeping even indices must keep
            // weights 0, 2 and 4, in step with the points.
            var kept = TriMeshOps.FilterVertices(TriMeshOps.CreateMeshWithMeshData(points, ImmutableArray.Nil<int>(), data), i => i % 2 == 0);
            Assert.AreEqual(3, kept.NumVertices);
            CollectionAssert.AreEqual(new[] { 0, 2, 4 }, ((MeshData.Channel<int>)kept.MeshData.GetChannel("Weight")).Data.ToArray());

            // Vertices in reverse order: every face keeps its corners.
            var reversed = new TriMesh(box.MeshData.RemapVertices(ImmutableArray.Range(8).Select(i => 7 - i)));
            // Old vertex i becomes vertex 7 - i. Faces must be renumbered with the vertices, so
            // every face corner still has the same position.
            CollectionAssert.AreEqual(box.FaceVertices.ToArray(), reversed.FaceVertices.ToArray());
        }

        [Test]
        public void TestRandomTransformsOnMesh()
        {
            var box = TriMeshOps.CreateBox(2, 2, 2);
            var samples = TriMeshOps.Random_Transforms_on_Mesh(7, 200, box, 0.3f).ToArray();
            // The same seed and arguments must give the same samples in the same order.
            CollectionAssert.AreEqual(samples, TriMeshOps.Random_Transforms_on_Mesh(7, 200, box, 0.3f).ToArray());
            Assert.Greater(samples.Length, 10);
            foreach (var m in samples)
            {
                // On a side of the box, with Z along that side's outward normal.
                var p = m.Translation;
                // A point on the surface of the ±1 box has 1 as its largest absolute coordinate.
                Assert.AreEqual(1, Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z))), 1e-5f);
                // Every point p on a box side with outward unit normal n has p·n = 1, so this dot
                // product checks that row 3 of the matrix is that side's normal.
                Assert.AreEqual(1, Vector3.Dot(MatrixOps.MatrixRow(3, m), p), 1e-5f);
                // Every two samples must be more than 0.6 apart, which is twice the 0.3 argument.
                // Matrix equality skips the sample itself.
                Assert.IsTrue(samples.All(o => o == m || Vector3.Distance(o.Translation, p) > 0.6f));
            }
        }
    }
}
