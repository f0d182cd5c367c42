/*
 * Builds meshes from explicit vertices and indices or from the primitive generators. It checks
 * edge numbering, vertex-to-edge lookup, face adjacency and grouping of faces into regions by edge
 * visibility. It also checks point and face counts, radii, edge lengths and outward winding.
 * SplitQuad gives a two-face mesh whose six edges can be listed by hand, and AssertOutward and
 * AllAtRadius share the checks across primitives.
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
    public class MeshTests
    {
        /// <summary>
        /// The unit square split along its diagonal 0-2 into the faces (0,1,2) and (0,2,3).
        /// </summary>
        private static TriMesh SplitQuad()
        {
            // Edge k is corner k % 3 of face k / 3, running from that corner to the next one in
            // the face. Edge 2 wraps from vertex 2 back to vertex 0.
            return TriMeshOps.CreateMesh(
                ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0)),
                ImmutableArray.Create(0, 1, 2, 0, 2, 3));
        }

        /// <summary>
        /// Every face of some area has its normal pointing away from the centre.
        /// </summary>
        private static void AssertOutward(TriMesh mesh, Vector3 centre)
        {
            // Faces with almost no area are skipped because their normal carries no usable
            // direction.
            var faces = mesh.Faces.ToEnumerable().Where(f => f.Area > 1e-5f).ToList();
            // Keeps the All check below from passing on an empty list.
            Assert.IsNotEmpty(faces);
            // A positive dot product of the normal with the vector from the centre to the face
            // centroid means the face points outward. This only holds for shapes that are convex
            // around the centre.
            Assert.IsTrue(faces.All(f => Vector3.Dot(f.Normal, (f.A + f.B + f.C) / 3 - centre) > 0));
        }

        private static bool AllAtRadius(IArray<Vector3> points, float radius)
        {
            // Radius is measured from the origin, so this only suits shapes centred there.
            return points.All(p => Math.Abs(p.Length() - radius) < 1e-4f);
        }

        [Test]
        public void TestEdges()
        {
            var mesh = SplitQuad();

            // Edge 4 is corner 1 of face 1: from vertex 2 to vertex 3.
            var edge = EdgeOps.GetEdge(mesh, 4);
            Assert.AreEqual(2, edge.A);
            Assert.AreEqual(3, edge.B);
            // The edge keeps a reference to the mesh it came from.
            Assert.AreSame(mesh, EdgeOps.EdgeMesh(edge));

            // Vertex 0 starts or ends edges 0 (0-1), 2 (2-0), 3 (0-2) and 5 (3-0).
            CollectionAssert.AreEqual(new[] { 0, 2, 3, 5 }, EdgeOps.VertexEdgeLookup(mesh, 0).ToArray());

            // The diagonal is edge 2 of face 0 and edge 3 of face 1.
            Assert.AreEqual(2, mesh.GetSharedEdge(0, 1).Index);
            // Edge 2 (2→0) and edge 3 (0→2) join the same vertices in opposite directions.
            Assert.IsTrue(mesh.GetEdge(2).DoesShareVertices(mesh.GetEdge(3)));

            // A hidden diagonal joins both faces in one region; a visible one parts them.
            var hiddenDiagonal = ImmutableArray.Create(true, true, false, false, true, true);
            // The flags follow edge order, so indices 2 and 3 mark the diagonal as hidden.
            CollectionAssert.AreEqual(new[] { 0, 0 }, mesh.SubObjectFacesByRegion(hiddenDiagonal).ToArray());
            CollectionAssert.AreEqual(new[] { 0, 1 }, mesh.SubObjectFacesByRegion(ImmutableArray.Repeat(true, 6)).ToArray());
            CollectionAssert.AreEqual(new[] { 0, 0 }, mesh.GetFacePolygonIds(hiddenDiagonal).ToArray());
            CollectionAssert.AreEqual(new[] { 0, 1 }, mesh.GetFacePolygonIds(ImmutableArray.Repeat(true, 6)).ToArray());
        }

        [Test]
        public void TestPrimitives()
        {
            var sphere = QuadMeshOps.SphereQuadMesh(2, 8, 4);
            // Radius 2 with 8 and 4 gives 8 × (4 + 1) = 40 points, so each of the 5 rows, poles
            // included, holds 8 points. It also gives 8 × 4 = 32 quads.
            Assert.AreEqual(8 * 5, sphere.Points.Count);
            Assert.AreEqual(8 * 4, sphere.Faces.Count);
            Assert.IsTrue(AllAtRadius(sphere.Points, 2));
            AssertOutward(sphere.Triangulate(), Vector3.Zero);

            var triSphere = TriMeshOps.SphereTriMesh(2, 8, 4);
            // Each of the 32 quads becomes two triangles: 64 faces.
            Assert.AreEqual(8 * 4 * 2, triSphere.NumFaces);
            AssertOutward(triSphere, Vector3.Zero);
            // The pole rows give faces without area, which add nothing to the vertex normals.
            var normals = TriMeshOps.VertexNormals(triSphere);
            for (int i = 0; i < triSphere.NumVertices; i++)
                Assert.Greater(Vector3.Dot(normals[i], Vector3.Normalize(triSphere.Vertices[i])), Math.Cos(MathHelper.ToRadians(30)), $"vertex {i}: {normals[i]}");

            // A quarter turn by a half of the way from pole to pole, open on all sides.
            var section = QuadMeshOps.SphereSectionQuadMesh(2, 4, 0, 0.25f, 0.25f, 0.5f);
            // Four divisions each way on an open patch give 5 × 5 points and 4 × 4 faces.
            Assert.AreEqual(5 * 5, section.Points.Count);
            Assert.AreEqual(4 * 4, section.Faces.Count);
            Assert.IsTrue(AllAtRadius(section.Points, 2));
            // The small negative tolerance allows rounding at the x = 0 and y = 0 boundaries.
            Assert.IsTrue(section.Points.All(p => p.X >= -1e-5f && p.Y >= -1e-5f));

            var tetrahedron = TriMeshOps.Tetrahedron(3);
            Assert.AreEqual(4, tetrahedron.NumVertices);
            Assert.AreEqual(4, tetrahedron.NumFaces);
            // Every edge is 3 long, so the tetrahedron's argument is its edge length.
            Assert.IsTrue(tetrahedron.Edges.All(e => Math.Abs(Vector3.Distance(tetrahedron.Vertices[e.A], tetrahedron.Vertices[e.B]) - 3) < 1e-4f));
            AssertOutward(tetrahedron, Vector3.Zero);

            var icosahedron = TriMeshOps.Icosahedron(3);
            Assert.AreEqual(12, icosahedron.NumVertices);
            Assert.AreEqual(20, icosahedron.NumFaces);
            // Here 3 is the distance of every vertex from the origin, not an edge length.
            Assert.IsTrue(AllAtRadius(icosahedron.Vertices, 3));
            AssertOutward(icosahedron, Vector3.Zero);

            var box = new BoundingBox(new Vector3(1, 2, 3), new Vector3(2, 4, 6));
            var quadBox = QuadMeshOps.BoxQuadMesh(box);
            Assert.AreEqual(8, quadBox.Points.Count);
            Assert.AreEqual(6, quadBox.Faces.Count);
            // Order is ignored; only the set of corners must match.
            CollectionAssert.AreEquivalent(box.GetCorners(), quadBox.Points.ToArray());
            // The box is not at the origin, so its centre (1.5, 3, 4.5) is passed.
            AssertOutward(QuadMeshOps.Triangulate(quadBox), (box.Min + box.Max) / 2);

            var triBox = TriMeshOps.CreateBox(2, 4, 6);
            Assert.AreEqual(12, triBox.NumFaces);
            // The arguments are full widths centred on the origin, giving corners at ±1, ±2, ±3.
            // These halves are exact in float, so == is used.
            Assert.IsTrue(triBox.Vertices.All(v => Math.Abs(v.X) == 1 && Math.Abs(v.Y) == 2 && Math.Abs(v.Z) == 3));
            AssertOutward(triBox, Vector3.Zero);
        }
    }
}
