/*
 * Creates, combines and reads MonoGame quaternions for the node graph, where a unit quaternion (X,
 * Y, Z, W) stands for a rotation. Most members forward to MonoGame's Quaternion and Vector3
 * methods, while the component accessors and QuaternionAngle read fields directly and
 * RotationBetweenVectors defers to Utilities. Quaternions are structs, so every result is a new
 * value.
 */
using System;
using ViperEngine;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Rotation")]
        public class QuaternionOps
        {
            [Description("Creates a Quaternion from an axis vector and a rotation in radians around it.")]
            public static Quaternion QuaternionFromDirectionAngle(Vector3 axis, float angle)
            {
                // MonoGame uses the axis without normalizing it, so only a unit axis gives a unit
                // quaternion: axis (0,0,1) with angle π/2 gives about (0, 0, 0.707, 0.707).
                return Quaternion.CreateFromAxisAngle(axis, angle);
            }

            [Description("Creates a quaternion from yaw, pitch, and roll angles in radians. This is rotation around Y axis, X axis, and Z axis, respectively.")]
            public static Quaternion QuaternionFromYawPitchRoll(float yaw, float pitch, float roll)
            {
                return Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll);
            }

            [Description("Creates a quaternion from a rotation matrix.")]
            public static Quaternion QuaternionFromRotationMatrix(Matrix matrix)
            {
                // Only the upper 3×3 part of the matrix is read, and a pure rotation is expected
                // there.
                return Quaternion.CreateFromRotationMatrix(matrix);
            }

            [Description("Returns the identity Quaternion (0,0,0,1).")]
            public static Quaternion QuaternionIdentity()
            {
                // Rotating any vector by the identity leaves that vector unchanged.
                return Quaternion.Identity;
            }

            [Description("Creates a quaternion that represents a rotation around a vector. The w component equals cos(theta) /2 where theta is the angle in radians of rotation.")]
            public static Quaternion QuaternionFromVectorAndTheta( Vector3 v, float w )
            {
                // The four values are stored as given, with no trigonometry applied. A rotation by
                // θ about a unit axis a needs v = a·sin(θ/2) and w = cos(θ/2), so θ = π about Z is
                // v = (0,0,1) with w = 0.
                return new Quaternion(v, w);
            }

            [Description("Returns the conjugate of a quaternion, which is an involution.")]
            public static Quaternion ConjugateQuaternion(Quaternion quaternion)
            {
                // Negates X, Y and Z and keeps W, which for a unit quaternion gives the inverse
                // rotation.
                return Quaternion.Conjugate(quaternion);
            }

            [Description("Returns the length of a quaternion.")]
            public static float QuaternionLength(Quaternion quaternion)
            {
                // A quaternion that stands for a rotation has length 1, and any other length means
                // it needs normalizing before use as a rotation.
                return quaternion.Length();
            }

            [Description("Returns the square of the length of a quaternion.")]
            public static float QuaternionLengthSquared(Quaternion quaternion)
            {
                // Skips the square root and is 1 exactly when the length is 1.
                return quaternion.LengthSquared();
            }

            [Description("Returns the inverse of a quaternion.")]
            public static Quaternion QuaternionInverse(Quaternion quaternion)
            {
                // Equals the conjugate divided by the squared length, so for a unit quaternion it
                // matches ConjugateQuaternion.
                return Quaternion.Inverse(quaternion);
            }

            [Description("Divides each component of a quaternion by the length of the quaternion.")]
            public static Quaternion QuaternionNormalize(Quaternion quaternion)
            {
                // Float division does not throw, so a zero quaternion gives non-finite components
                // instead of an exception.
                return Quaternion.Normalize(quaternion);
            }

            [Description("Represents the result of rotating by one quaternion followed by another.")]
            public static Quaternion ConcatenateQuaternions(Quaternion quaternion1, Quaternion quaternion2)
            {
                return Quaternion.Concatenate(quaternion1, quaternion2);
            }

            [Description("Perofrms a linear interpolation of two quaternions.")]
            public static Quaternion QuaternionLerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
            {
                return Quaternion.Lerp(quaternion1, quaternion2, amount);
            }

            [Description("Performs a spherical linear interpolation of two quaternions giving constant motion along an arc.")]
            public static Quaternion SphericalLerp(Quaternion quaternion1, Quaternion quaternion2, float amount)
            {
                return Quaternion.Slerp(quaternion1, quaternion2, amount);
            }

            [Description("Returns the dot product of two quaternions.")]
            public static float DotQuaternions(Quaternion quaternion1, Quaternion quaternion2)
            {
                // For unit quaternions the absolute value is the cosine of half the angle between
                // the two rotations; q and −q give opposite signs yet describe the same rotation.
                return Quaternion.Dot(quaternion1, quaternion2);
            }

            [Description("Returns the vector component of a quaternion.")]
            public static Vector3 QuaternionVector(Quaternion q)
            {
                // Drops W; for a unit rotation quaternion this vector is the axis scaled by
                // sin(θ/2), not the unit axis.
                return new Vector3(q.X, q.Y, q.Z);
            }

            /// <summary>
            /// Returns 2 * acos(W), the rotation angle of a unit quaternion; a W outside [-1,1]
            /// produces NaN.
            /// </summary>
            [Description("Returns the angle of the quaternion around the axis.")]
            public static float QuaternionAngle(Quaternion q)
            {
                // Math.Acos returns values in [0, π], so the angle is in [0, 2π].
                return 2 * (float)Math.Acos(q.W);
            }

            [Description("Returns the X component of a quaternion (X, Y, Z, W)")]
            public static float QuaternionX(Quaternion q)
            {
                return q.X;
            }

            [Description("Returns the Y component of a quaternion (X, Y, Z, W)")]
            public static float QuaternionY(Quaternion q)
            {
                return q.Y;
            }

            [Description("Returns the Z component of a quaternion (X, Y, Z, W)")]
            public static float QuaternionZ(Quaternion q)
            {
                return q.Z;
            }

            /// <summary>
            /// For a unit rotation quaternion W is cos(θ/2), which QuaternionAngle turns back into
            /// θ.
            /// </summary>
            [Description("Returns the W component of a quaternion (X, Y, Z, W)")]
            public static float QuaternionW(Quaternion q)
            {
                return q.W;
            }

            [Description("Rotates a 3D vector by a quaternion.")]
            public static Vector3 Rotate(Vector3 v, Quaternion q)
            {
                // A unit quaternion is expected for a pure rotation of v.
                return Vector3.Transform(v, q);
            }

            [Description("Computes a shortest arc rotation between two vectors as a quaternion.")]
            public static Quaternion RotationBetweenVectors(Vector3 v1, Vector3 v2)
            {
                // For the perpendicular unit vectors X and Y, the shortest arc is a quarter turn
                // about Z.
                return Utilities.ShortestArcQuaternion(v1, v2);
            }
        }
    }
}
