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
            return mesh.Faces.ToEnumerable().Sum(FaceOps.FaceArea);
        }

        /// <summary>
        /// Each half lies on its own side of the plane or on it, and together they cover the input.
        /// </summary>
        private static IArray<TriMesh> AssertSlice(TriMesh mesh, Plane plane)
        {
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
            var halves = AssertSlice(Triangle(new Vector3(0, 1, 0), new Vector3(-1, -1, 0), new Vector3(3, -1, 0)), plane);
            Assert.AreEqual(3, Area(halves[0]), 1e-4f);
            AssertSlice(Triangle(new Vector3(0, 1, 0), new Vector3(-0.3f, -1, 0), new Vector3(0.1f, -1, 0)), plane);

            // A box cut at a point off the origin, on either side.
            var box = TriMeshOps.CreateBox(2, 2, 2);
            foreach (var z in new[] { 0.5f, -0.5f })
            {
                halves = AssertSlice(box, PlaneOps.PlaneFromPositionDirection(new Vector3(0, 0, z), Vector3.UnitZ));
                Assert.IsTrue(halves[0].Vertices.Any(v => Math.Abs(v.Z - z) < 1e-5f));
            }

            // A frustum's near plane, z = -1 facing +Z.
            var near = FrustumOps.FrustumNearPlane(FrustumOps.Frustum(MatrixOps.OrthographicMatrix(2, 2, 1, 10)));
            halves = AssertSlice(TriMeshOps.CreateBox(2, 2, 4), near);
            Assert.AreEqual(-1, halves[0].Vertices.ToEnumerable().Min(v => v.Z), 1e-5f);
        }
    }
}
