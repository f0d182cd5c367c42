/*
 * Checks the plane operators against a plane facing +Z: signed distance, closest point, normal and
 * D, half-space tests against boxes and spheres, ray crossing, and how frustum planes built from
 * an orthographic matrix face. Each test builds its own inputs, so the tests share no state and
 * can run in any order.
 */
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using static Autodesk.Geometry3D.ViperGeometryOps;
using static Autodesk.Geometry3D.Tests.Asserts;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class PlaneTests
    {
        [Test]
        public void TestPlaneThroughPoint([Values(5f, -5f)] float z)
        {
            // The plane z = 5 (or z = -5) facing +Z, read by every operator as containing p.
            var p = new Vector3(0, 0, z);
            var plane = PlaneOps.PlaneFromPositionDirection(p, new Vector3(0, 0, 1));
            Assert.AreEqual(0, PlaneOps.DotCoordinate(plane, p), 1e-5f);
            Assert.AreEqual(0, PlaneOps.PointPlaneDistance(plane, p), 1e-5f);
            AssertNear(p, PlaneOps.PlaneClosestPoint(plane, p));
            // Projecting p + (1,2,3) keeps x and y and drops z, so subtracting (1,2,0) must give p
            // back.
            AssertNear(p, PlaneOps.PlaneClosestPoint(plane, p + new Vector3(1, 2, 3)) - new Vector3(1, 2, 0));
            AssertNear(Vector3.UnitZ, PlaneOps.PlaneNormal(plane));
            // DotCoordinate is n·p + D with n = (0,0,1), and it is zero at p, so z = 5 gives D =
            // -5.
            Assert.AreEqual(-z, PlaneOps.PlaneD(plane), 1e-5f);
            Assert.AreEqual(3, PlaneOps.PointPlaneDistance(plane, p + new Vector3(1, 2, 3)), 1e-5f);
            // The box spans z from p.z - 3 to p.z - 2, wholly below the plane, which these
            // operators call in front of the box.
            Assert.IsTrue(PlaneOps.PlaneInFrontOfBox(plane, BoundingBoxOps.Box(p - new Vector3(1, 1, 3), p - new Vector3(0, 0, 2))));

            // Normalize(p) points from the origin toward the plane, 5 units away for either sign
            // of z; the reversed ray points away from it and misses.
            var crossing = RayOps.RayIntersectsPlane(new Ray(Vector3.Zero, Vector3.Normalize(p)), plane);
            Assert.IsTrue(crossing.Item1);
            Assert.AreEqual(5, crossing.Item2, 1e-5f);
            Assert.IsFalse(RayOps.RayIntersectsPlane(new Ray(Vector3.Zero, -Vector3.Normalize(p)), plane).Item1);

            // Both volumes straddle the plane, so both intersection tests pass.
            Assert.IsTrue(PlaneOps.PlaneIntersectsBox(plane, BoundingBoxOps.Box(p - Vector3.One, p + Vector3.One)));
            Assert.IsTrue(PlaneOps.PlaneIntersectsSphere(plane, BoundingSphereOps.Sphere(p, 1)));
        }

        [Test]
        public void TestHalfSpaces()
        {
            var plane = PlaneOps.PlaneFromPositionDirection(new Vector3(0, 0, 5), new Vector3(0, 0, 1));
            var above = BoundingBoxOps.Box(new Vector3(-1, -1, 6), new Vector3(1, 1, 7));
            var below = BoundingBoxOps.Box(new Vector3(-1, -1, 3), new Vector3(1, 1, 4));

            // Above the plane is its positive half-space: the plane is behind what lies there.
            Assert.IsTrue(PlaneOps.PlaneBehindBox(plane, above));
            Assert.IsFalse(PlaneOps.PlaneInFrontOfBox(plane, above));
            Assert.IsTrue(PlaneOps.PlaneInFrontOfBox(plane, below));
            Assert.IsTrue(PlaneOps.PlaneBehindSphere(plane, BoundingSphereOps.Sphere(new Vector3(0, 0, 8), 1)));
            Assert.IsTrue(PlaneOps.PlaneInFrontOfSphere(plane, BoundingSphereOps.Sphere(new Vector3(0, 0, 2), 1)));

            // A frustum's planes face outward: the near plane of this view lies at z = -1.
            var frustum = FrustumOps.Frustum(MatrixOps.OrthographicMatrix(2, 2, 1, 10));
            var near = FrustumOps.FrustumNearPlane(frustum);
            Assert.AreEqual(0, PlaneOps.DotCoordinate(near, new Vector3(0.5f, 0.5f, -1)), 1e-5f);
            // The view looks down -Z between distances 1 and 10, so z = -5 is inside.
            Assert.IsTrue(FrustumOps.FrustumContainsPoint(frustum, new Vector3(0, 0, -5)));
            Assert.IsTrue(PlaneOps.PlaneInFrontOfBox(near, BoundingBoxOps.Box(new Vector3(-1, -1, -3), new Vector3(1, 1, -2))));
        }

        [Test]
        public void TestVolumesAgainstFrustum()
        {
            // x and y in [-1,1], z in [-10,-1].
            var ortho = MatrixOps.OrthographicMatrix(2, 2, 1, 10);
            var frustum = FrustumOps.Frustum(ortho);
            // The box from (50) to (60) lies wholly outside, while the next box overlaps the view
            // around z = -2.
            Assert.IsFalse(BoundingBoxOps.BoxContainsOrIntersectsFrustum(BoundingBoxOps.Box(new Vector3(50), new Vector3(60)), frustum));
            Assert.IsTrue(BoundingBoxOps.BoxContainsOrIntersectsFrustum(BoundingBoxOps.Box(new Vector3(0, 0, -2), new Vector3(0.5f)), frustum));
            Assert.IsFalse(BoundingSphereOps.SphereContainsOrIntersectsFrustum(BoundingSphereOps.Sphere(new Vector3(100, 0, 0), 1), frustum));
            Assert.IsTrue(BoundingSphereOps.SphereContainsOrIntersectsFrustum(BoundingSphereOps.Sphere(new Vector3(0, 0, -5), 1), frustum));

            // A turned frustum whose first corner lies outside the box of the other seven.
            var turned = FrustumOps.Frustum(MatrixOps.MatrixFromYawPitchRoll(0.3f, 0.4f, 0.5f) * ortho);
            var corners = FrustumOps.FrustumCorners(turned).ToArray();
            // BoxContainsFrustum needs every corner inside, so one outside corner is enough to
            // fail; the box of all eight corners passes.
            Assert.IsFalse(BoundingBoxOps.BoxContainsFrustum(BoundingBox.CreateFromPoints(corners[1..]), turned));
            Assert.IsTrue(BoundingBoxOps.BoxContainsFrustum(BoundingBox.CreateFromPoints(corners), turned));
        }
    }
}
