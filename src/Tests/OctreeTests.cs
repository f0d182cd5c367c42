using System.Linq;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using static Autodesk.Geometry3D.ViperGeometryOps;
using static Autodesk.Geometry3D.Tests.Asserts;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class OctreeTests
    {
        [Test]
        public void TestFaceOctree()
        {
            // One face off the origin: the tree must still find it.
            var single = new FaceOctree(ImmutableArray.Create(new Face3(new Vector3(0, 0, 5), new Vector3(1, 0, 5), new Vector3(0, 1, 5))));
            CollectionAssert.AreEqual(new[] { 0 }, single.FindIntersectingFaces(new Ray(new Vector3(0.1f, 0.1f, 0), Vector3.UnitZ)).ToArray());

            // 40 faces split the tree; each ray crosses its face near a corner, far from the
            // centroid that places the face, and nothing else.
            var corners = Enumerable.Range(0, 40).Select(i => new Vector3(2 * (i % 8), 2 * (i / 8), 5)).ToList();
            var tree = new FaceOctree(corners.Select(c => new Face3(c, c + Vector3.UnitX, c + Vector3.UnitY)).ToIArray());
            Assert.IsFalse(tree.Root.IsLeaf);
            for (int i = 0; i < corners.Count; i++)
            {
                var ray = new Ray(corners[i] + new Vector3(0.9f, 0.05f, -5), Vector3.UnitZ);
                CollectionAssert.AreEqual(new[] { i }, tree.FindIntersectingFaces(ray).ToArray());
            }
            Assert.IsEmpty(tree.FindIntersectingFaces(new Ray(new Vector3(1.5f, 1.5f, 0), Vector3.UnitZ)).ToArray());
        }

        [Test]
        public void TestOctreeOps()
        {
            // The 4x4x4 grid of whole points from the origin; point (x,y,z) has index 16x + 4y + z.
            var points = Enumerable.Range(0, 64).Select(i => new Vector3(i / 16, i / 4 % 4, i % 4)).ToIArray();
            var octree = OctreeOps.PointOctree(points);
            Assert.IsFalse(octree.Root.IsLeaf);

            Assert.AreEqual(0, OctreeOps.ClosestVertex(octree, new Vector3(0.1f, 0.2f, -0.3f)));
            Assert.AreEqual(63, OctreeOps.ClosestVertex(octree, new Vector3(5, 5, 5)));
            var nearest = OctreeOps.ClosestVertices(octree, Vector3.Zero, 4).ToArray();
            Assert.AreEqual(0, nearest[0]);
            CollectionAssert.AreEquivalent(new[] { 1, 4, 16 }, nearest.Skip(1));
            CollectionAssert.AreEquivalent(new[] { 0, 1, 4, 16 }, OctreeOps.OctreeNearPoints(octree, Vector3.Zero, 1).ToArray());
            // Points at exactly the distance count in every octant, as they do for a sphere.
            var sphere = new BoundingSphere(Vector3.One, 1);
            CollectionAssert.AreEquivalent(OctreeOps.OctreePointsInSphere(octree, sphere).ToArray(), OctreeOps.OctreeNearPoints(octree, Vector3.One, 1).ToArray());
            Assert.AreEqual(7, OctreeOps.OctreeNearPoints(octree, Vector3.One, 1).Count);
            CollectionAssert.AreEquivalent(new[] { 0 }, OctreeOps.OctreePointsInBox(octree, new BoundingBox(new Vector3(-0.5f), new Vector3(0.5f))).ToArray());
            CollectionAssert.AreEquivalent(new[] { 47, 59, 62, 63 }, OctreeOps.OctreePointsInSphere(octree, new BoundingSphere(new Vector3(3), 1)).ToArray());

            // Above the box's top face, whose nearest corner (1,1,1) it shares.
            var box = TriMeshOps.CreateBox(2, 2, 2);
            Assert.Less(Vector3.Distance(new Vector3(0.2f, 0.3f, 1), OctreeOps.ClosestPointOnSurface(box, new Vector3(0.2f, 0.3f, 5))), 1e-5f);
            // A vertex used by no face lies nearer than the box; the box's top is still found.
            var withLoose = new TriMesh(box.Vertices.ToEnumerable().Append(new Vector3(0, 0, 4)).ToIArray(), box.Indices);
            AssertNear(new Vector3(0.2f, 0.3f, 1), OctreeOps.ClosestPointOnSurface(withLoose, new Vector3(0.2f, 0.3f, 5)));
            Assert.AreEqual(float.PositiveInfinity, OctreeOps.ClosestPointOnSurface(new TriMesh(box.Vertices, ImmutableArray.Create<int>()), Vector3.Zero).X);

            // The sphere's pole faces without area give NaN distances, which are passed over.
            var closest = OctreeOps.ClosestPointOnSurface(TriMeshOps.SphereTriMesh(5, 16, 8), new Vector3(0.3f, 0.2f, 8));
            Assert.That(Vector3.Distance(new Vector3(0, 0, 5), closest) < 0.5f, closest.ToString());
        }
    }
}
