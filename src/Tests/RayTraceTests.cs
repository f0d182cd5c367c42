/*
 * Exercises the ray-trace scene operators on box and icosahedron meshes. It covers the nearest hit
 * with its distance, face, coordinates, UV and normal; occlusion; every hit along a ray; and
 * enabling, disabling, updating and deleting geometry in a scene built with false. Each test
 * creates its own scene and destroys it at the end, and the TearDown ends Embree usage after every
 * test. Distances are world lengths that do not depend on the length of the ray direction.
 */
using System.Linq;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using static Autodesk.Geometry3D.ViperGeometryOps;
using static Autodesk.Geometry3D.Tests.Asserts;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class RayTraceTests
    {
        // Up through the box (-1,-1,-1)-(1,1,1), with a direction of length 2: the bottom is 4
        // units away, in the -Z quad's first triangle (-1,-1,-1), (-1,1,-1), (1,1,-1).
        private static readonly Ray Through = new Ray(new Vector3(0.25f, 0.5f, -5), new Vector3(0, 0, 2));
        /// <summary>
        /// Past runs parallel to Z at x = y = 5, outside the box, so it hits nothing.
        /// </summary>
        private static readonly Ray Past = new Ray(new Vector3(5, 5, -5), new Vector3(0, 0, 1));

        [TearDown]
        public void EndEmbree()
        {
            // TearDown runs after every test, including failing ones, so Embree usage ends even
            // when an assertion throws before DestroyScene.
            Utilities.EndEmbreeUsage();
        }

        [Test]
        public void TestStaticScene()
        {
            // true selects a static scene, and editing calls on it throw, as the end of this test
            // checks.
            var scene = FaceRayIntersectionOps.RayTraceScene(true);
            var id = FaceRayIntersectionOps.RayTraceAddGeometry(scene, TriMeshOps.CreateBox(2, 2, 2)).Item2;

            var hit = FaceRayIntersectionOps.RayTraceFaceIntersection(scene, Through);
            Assert.IsTrue(FaceRayIntersectionOps.RayTraceHit(hit));
            Assert.AreEqual(id, FaceRayIntersectionOps.RayTraceGeometryId(hit));
            Assert.AreEqual(0, FaceRayIntersectionOps.RayTraceFaceId(hit));
            Assert.AreEqual(4, FaceRayIntersectionOps.RayTraceDistance(hit), 1e-4f);
            AssertNear(new Vector3(0.25f, 0.5f, -1), FaceRayIntersectionOps.RayTraceCoordinates(hit));
            // The UV holds the weights of the triangle's second and third vertices: 2v = 1.25 and
            // 2u + 2v = 1.5 give u = 0.125 and v = 0.625.
            AssertNear(new Vector3(0.125f, 0.625f, 0), FaceRayIntersectionOps.RayTraceUV(hit));
            AssertNear(new Vector3(0, 0, -1), FaceRayIntersectionOps.RayTraceNormal(hit));

            // The batch call returns one hit per ray, and the entry for Past reports no hit.
            Assert.IsFalse(FaceRayIntersectionOps.RayTraceHit(FaceRayIntersectionOps.RayTraceFaceIntersections(scene, ImmutableArray.Create(Past))[0]));
            Assert.IsTrue(FaceRayIntersectionOps.RayTraceGeometryOccluded(scene, Through));
            Assert.IsFalse(FaceRayIntersectionOps.RayTraceGeometryOccluded(scene, Past));

            // In at the bottom (face 0), out at the top, in the +Z quad's second triangle (face 3).
            var all = FaceRayIntersectionOps.RayTraceAllIntersectingFaces(scene, Through);
            // The hits come back nearest first: entry, then exit.
            CollectionAssert.AreEqual(new[] { 0, 3 }, all.Select(FaceRayIntersectionOps.RayTraceFaceId).ToArray());
            AssertNear(new Vector3(0.25f, 0.5f, 1), FaceRayIntersectionOps.RayTraceCoordinates(all[1]));

            Assert.Throws<NotDynamicEmbreeSceneException>(() => FaceRayIntersectionOps.RayTraceDisableGeometry(scene, id));
            EmbreeApiWrapper.Instance.DestroyScene(scene);
        }

        [Test]
        public void TestAllHitsMeasuredFromRayPosition()
        {
            var scene = FaceRayIntersectionOps.RayTraceScene(true);
            FaceRayIntersectionOps.RayTraceAddGeometry(scene, TriMeshOps.CreateBox(2, 2, 2));
            FaceRayIntersectionOps.RayTraceAddGeometry(scene, TriMeshOps.Offset_Mesh(TriMeshOps.Icosahedron(1.5f), new Vector3(5, 0, 0)));
            var ray = new Ray(new Vector3(-5, 0.3f, 0.2f), Vector3.UnitX);

            // Through the box at x = -1 and 1, then through the icosahedron.
            var all = FaceRayIntersectionOps.RayTraceAllIntersectingFaces(scene, ray);
            // There are four hits: into and out of the box at x = -1 and x = 1, then two
            // icosahedron faces.
            Assert.AreEqual(4, all.Count);
            // From x = -5 along unit X, the box faces are 4 and 6 away, so every distance is the
            // hit's x plus 5.
            Assert.AreEqual(4, FaceRayIntersectionOps.RayTraceDistance(all[0]), 1e-4f);
            Assert.AreEqual(6, FaceRayIntersectionOps.RayTraceDistance(all[1]), 1e-4f);
            foreach (var hit in all.ToEnumerable())
                Assert.AreEqual(FaceRayIntersectionOps.RayTraceCoordinates(hit).X + 5, FaceRayIntersectionOps.RayTraceDistance(hit), 1e-4f);
            EmbreeApiWrapper.Instance.DestroyScene(scene);
        }

        [Test]
        public void TestDynamicScene()
        {
            // false gives a dynamic scene, which allows disabling, updating and deleting geometry.
            var scene = FaceRayIntersectionOps.RayTraceScene(false);
            var id = FaceRayIntersectionOps.RayTraceAddGeometry(scene, TriMeshOps.CreateBox(2, 2, 2)).Item2;
            // The lambda traces again on each call, so each check sees the scene's current state.
            var hits = new System.Func<bool>(() => FaceRayIntersectionOps.RayTraceFaceIntersection(scene, Through).IsValidHit);

            FaceRayIntersectionOps.RayTraceDisableGeometry(scene, id);
            Assert.IsFalse(hits());
            Assert.IsFalse(scene.IsGeometryEnabled(id));
            FaceRayIntersectionOps.RayTraceEnableGeometry(scene, id);
            Assert.IsTrue(hits());

            // A box twice as deep reaches down to z = -2.
            FaceRayIntersectionOps.RayTraceUpdateGeometry(scene, id, TriMeshOps.CreateBox(2, 2, 4));
            // The deeper box's bottom at z = -2 is 3 units from the ray origin at z = -5.
            Assert.AreEqual(3, FaceRayIntersectionOps.RayTraceDistance(FaceRayIntersectionOps.RayTraceFaceIntersection(scene, Through)), 1e-4f);

            FaceRayIntersectionOps.RayTraceDeleteGeometry(scene, id);
            Assert.IsFalse(hits());
            Assert.IsEmpty(scene.GeometryIdList);
            // Once deleted, the id is unknown to the scene, so enabling it throws.
            Assert.Throws<InvalidEmbreeGeometryException>(() => FaceRayIntersectionOps.RayTraceEnableGeometry(scene, id));
            EmbreeApiWrapper.Instance.DestroyScene(scene);
        }
    }
}
