/*
 * Checks MathOps scalar helpers, the Utilities point-in-triangle and plane-transform helpers, and
 * FaceOps and Face3 triangle queries against values worked out by hand. Each test builds tiny
 * inputs with known geometry and compares floats within 1e-5 or vectors with AssertNear.
 */
using System;
using Microsoft.Xna.Framework;
using NUnit.Framework;
using static Autodesk.Geometry3D.ViperGeometryOps;
using static Autodesk.Geometry3D.Tests.Asserts;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class FaceAndMathOpsTests
    {
        [Test]
        public void TestMathOps()
        {
            // (5 - 0) / (10 - 0) = 0.5.
            Assert.AreEqual(0.5f, MathOps.Rescale_Float(5, 0, 10));
            // Values past the range are not clamped: 15 maps to 1.5.
            Assert.AreEqual(1.5f, MathOps.Rescale_Float(15, 0, 10));
            // A range of zero width is expected to give NaN, not an exception.
            Assert.IsNaN(MathOps.Rescale_Float(2, 2, 2));
            // 2 + (4 - 2) * 0.25 = 2.5.
            Assert.AreEqual(2.5f, MathOps.FloatLerp(2, 4, 0.25f));
            // 3π/2 lies past π, so it wraps by one full turn to -π/2.
            Assert.AreEqual(-MathHelper.PiOver2, MathOps.WrapAngle(3 * MathHelper.PiOver2), 1e-5f);
            Assert.AreEqual(7, MathOps.GreaterInt(3, 7));
            Assert.AreEqual(7, MathOps.GreaterInt(7, 3));
            Assert.AreEqual(3, MathOps.LesserInt(7, 3));
            // The sum rounds to a float other than 3.3f.
            Assert.IsTrue(MathOps.FloatEquals(1.1f + 2.2f, 3.3f));
            // Values 0.01 apart must fall outside the tolerance FloatEquals allows.
            Assert.IsFalse(MathOps.FloatEquals(3.3f, 3.31f));
        }

        [Test]
        public void TestPlaneAndTriangleUtilities()
        {
            // A point inside the triangle, wound either way, and one outside it.
            Vector3 a = Vector3.Zero, b = new Vector3(2, 0, 0), c = new Vector3(0, 2, 0);
            var inside = new Vector3(0.5f, 0.5f, 0);
            var outside = new Vector3(3, 3, 0);
            Assert.IsTrue(Utilities.PointInsidePoly(ref a, ref b, ref c, ref inside));
            // The swapped corner order checks that the result does not depend on winding.
            Assert.IsTrue(Utilities.PointInsidePoly(ref a, ref c, ref b, ref inside));
            Assert.IsFalse(Utilities.PointInsidePoly(ref a, ref b, ref c, ref outside));

            // The plane z = 5 facing +Z, turned upside down and moved by (1,1,1): z = -4 facing -Z.
            var plane = new Plane(Vector3.UnitZ, -5);
            // The rotation is applied before the translation: z = 5 turns to z = -5 with normal
            // -Z, then moves up by 1 to z = -4.
            var m = Matrix.CreateRotationX(MathHelper.Pi) * Matrix.CreateTranslation(1, 1, 1);
            var moved = Utilities.TransformPlane(ref plane, ref m);
            AssertNear(-Vector3.UnitZ, moved.Normal);
            // With normal -Z, the point (x, y, -4) satisfies -z + D = 0 only for D = -4.
            Assert.AreEqual(-4, moved.D, 1e-5f);
        }

        [Test]
        public void TestFaceOps()
        {
            // A right triangle in the plane x = 0, with its right angle at A.
            var face = new Face3(new Vector3(0, 0, 0), new Vector3(0, 2, 0), new Vector3(0, 0, 2));

            // X along the binormal B - A, Z along the normal (B-A)x(C-A), Y completes the frame.
            var m = FaceOps.Face_Orientation(face);
            // Rows count from 1: B - A = (0,2,0) gives row 1 = UnitY, and the cross product
            // (0,2,0)x(0,0,2) = (4,0,0) gives row 3 = UnitX. Row 2 is then UnitX x UnitY = UnitZ.
            AssertNear(Vector3.UnitY, MatrixOps.MatrixRow(1, m));
            AssertNear(Vector3.UnitZ, MatrixOps.MatrixRow(2, m));
            AssertNear(Vector3.UnitX, MatrixOps.MatrixRow(3, m));

            // Both legs are 2 long, so the area is 2 * 2 / 2 = 2.
            Assert.AreEqual(2, FaceOps.FaceArea(face), 1e-5f);
            Assert.AreEqual(MathHelper.PiOver2, FaceOps.FaceCornerAngle(face, 0), 1e-5f);
            // Corner 1 is B of an isosceles right triangle, so its angle is π/4.
            Assert.AreEqual(MathHelper.PiOver4, FaceOps.FaceCornerAngle(face, 1), 1e-5f);
            // Corners are numbered 0 to 2.
            Assert.Throws<ArgumentOutOfRangeException>(() => FaceOps.FaceCornerAngle(face, 3));

            // The point sits over the face's interior, so it drops straight along X onto the plane
            // x = 0.
            AssertNear(new Vector3(0, 0.5f, 0.5f), FaceOps.ClosestPointOnFace(face, new Vector3(3, 0.5f, 0.5f)));
            // (0,3,3) lies past the hypotenuse BC and clamps to its midpoint (0,1,1).
            AssertNear(new Vector3(0, 1, 1), FaceOps.ClosestPointOnFace(face, new Vector3(0, 3, 3)));
            // A point behind corner A clamps to A itself.
            AssertNear(Vector3.Zero, FaceOps.ClosestPointOnFace(face, new Vector3(-1, -1, -1)));

            var hit = FaceOps.FaceRayIntersection(face, new Ray(new Vector3(5, 0.5f, 0.5f), -Vector3.UnitX));
            Assert.IsTrue(hit.Item1);
            // Item1 is the hit flag and Item2 the distance: 5 units from x = 5 to x = 0.
            Assert.AreEqual(5, hit.Item2, 1e-5f);
            Assert.IsFalse(FaceOps.FaceRayIntersection(face, new Ray(new Vector3(5, 3, 3), -Vector3.UnitX)).Item1);
            // This ray points away from the face, so nothing lies ahead of it.
            Assert.IsFalse(FaceOps.FaceRayIntersection(face, new Ray(new Vector3(5, 0.5f, 0.5f), Vector3.UnitX)).Item1);

            // The plane-and-point test, on the same face and on a clockwise face in XY.
            Assert.AreEqual(5, face.IntersectsV2(new Ray(new Vector3(5, 0.5f, 0.5f), -Vector3.UnitX)).Value, 1e-5f);
            // A miss gives null rather than a distance.
            Assert.IsNull(face.IntersectsV2(new Ray(new Vector3(5, 3, 3), -Vector3.UnitX)));
            var clockwise = new Face3(Vector3.Zero, new Vector3(0, 2, 0), new Vector3(2, 0, 0));
            // This face's normal (B-A)x(C-A) is (0,0,-4), so the ray travels with the normal
            // rather than against it and still hits at distance 3.
            Assert.AreEqual(3, clockwise.IntersectsV2(new Ray(new Vector3(0.5f, 0.5f, 3), -Vector3.UnitZ)).Value, 1e-5f);
        }
    }
}
