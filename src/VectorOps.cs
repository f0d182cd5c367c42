/*
 * Builds, reads and combines MonoGame Vector3 values for the node graph. Most members forward to
 * Vector3's static methods. The array conversions and component accessors work inline, wrapping
 * any component index into the range 0 to 2, and the angle helpers defer to Utilities. Vector3 is
 * a struct, so the arguments are never changed. FaceOps.Face_Orientation builds its axes with
 * Cross from here.
 */
using System;
using System.Linq;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;

using Autodesk.Sequences;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Vectors")]
        public class VectorOps
        {
            [Description("Creates a 3D vector from three floating-point values.")]
            public static Vector3 Vector3(float x, float y, float z)
            {
                return new Vector3(x, y, z);
            }

            [Description("Converts the first three items of a Float array into the [x,y,z] components of a vector. If the array contains less than three elements, the returned vector is zero-padded.")]
            public static Vector3 Vector_from_Array(IArray<float> array)
            {
                // These zeros fill any component that the array does not reach.
                float[] zeroValues = new float[] { 0, 0, 0 };

                // Range(3) fixes the output at three values, so items past the third are ignored:
                // {5} gives (5, 0, 0) and {1, 2, 3, 4} gives (1, 2, 3).
                var fixedArray = ImmutableArray.Select(ImmutableArray.Range(3), f => {
                    return (f >= array.Count) ? zeroValues[f] : array[f];
                });
                return new Vector3(fixedArray[0], fixedArray[1], fixedArray[2]);
            }

            [Description("Converts the [x,y,z] components of the vector into an array.")]
            public static IArray<float> Array_from_Vector(Vector3 vector)
            {
                // Passing this array to Vector_from_Array gives back the same vector.
                return Autodesk.Sequences.ImmutableArray.Create(vector.X, vector.Y, vector.Z);
            }

            [Description("Creates a 3D vector representing the X axis of the Cartesian coordinate system (1, 0, 0).")]
            public static Vector3 XAxis()
            {
                return Microsoft.Xna.Framework.Vector3.UnitX;
            }

            [Description("Creates a 3D vector representing the Y axis of the Cartesian coordinate system (0, 1, 0).")]
            public static Vector3 YAxis()
            {
                return Microsoft.Xna.Framework.Vector3.UnitY;
            }

            [Description("Creates a 3D vector representing the Z axis of the Cartesian coordinate system (0, 0, 1).")]
            public static Vector3 ZAxis()
            {
                return Microsoft.Xna.Framework.Vector3.UnitZ;
            }

            [Description("Returns the X component of a 3D vector.")]
            public static float X(Vector3 v)
            {
                return v.X;
            }

            [Description("Returns the Y component of a 3D vector.")]
            public static float Y(Vector3 v)
            {
                return v.Y;
            }

            [Description("Returns the Z component of a 3D vector.")]
            public static float Z(Vector3 v)
            {
                return v.Z;
            }

            [Description("Returns the vector's component based on the given index. This index is zero-based, meaning that index 0 corresponds to the X component, while index 2 corresponds to the Z component.")]
            public static float Vector_Component(Vector3 vector, int index)
            {
                // C#'s % keeps the sign of the dividend, so adding 3 and taking % 3 again wraps
                // any int into 0 to 2: −1 gives 2 (Z), 4 gives 1 (Y) and −4 gives 2 (Z).
                var i = (index % 3 + 3) % 3;
                if (i == 0) return vector.X;
                if (i == 1) return vector.Y;
                else return vector.Z;
            }

            [Description("Sets the vector's component at the given index to the specified value. This index is zero-based, meaning that index 0 corresponds to the X component, while index 2 corresponds to the Z component.")]public static Vector3 Vector_Set_Component(Vector3 vector, int index, float value)
            {
                // Uses the same wrapping as Vector_Component, so an out-of-range index sets a
                // component instead of throwing: index 3 sets X.
                var i = (index % 3 + 3) % 3;
                if (i == 0) return new Vector3(value, vector.Y, vector.Z);
                if (i == 1) return new Vector3(vector.X, value, vector.Z);
                else return new Vector3(vector.X, vector.Y, value);
            }

            [Description("Returns a 3D vector containing the 3D Cartesian coordinates of a point specified in Barycentric coordinates relative to a 3D triangle.")]
            public static Vector3 Barycentric(Vector3 v1, Vector3 v2, Vector3 v3, float b1, float b2)
            {
                // Returns v1 + b1(v2 − v1) + b2(v3 − v1): b1 = b2 = 0 gives v1 and b1 = 1 gives
                // v2, and non-negative weights with b1 + b2 ≤ 1 stay inside the triangle.
                return Microsoft.Xna.Framework.Vector3.Barycentric(v1, v2, v3, b1, b2);
            }

            [Description("Performs a Catmull-Rom interpolation using the specified positions. The input vectors represent the positions in the interpolation, while the float amount is the weighting factor.")]
            public static Vector3 CatmullRom(Vector3 value1, Vector3 value2, Vector3 value3, Vector3 value4, float amount)
            {
                // Passes through value2 at amount 0 and value3 at amount 1, while value1 and
                // value4 only shape the curve.
                return Microsoft.Xna.Framework.Vector3.CatmullRom(value1, value2, value3, value4, amount);
            }

            [Description("Performs a Hermite spline interpolation.")]
            public static Vector3 Hermite(Vector3 value1, Vector3 tangent1, Vector3 value2, Vector3 tangent2, float amount)
            {
                return Microsoft.Xna.Framework.Vector3.Hermite(value1, tangent1, value2, tangent2, amount);
            }

            [Description("Restricts a value to within a specified range.")]
            public static Vector3 Clamp(Vector3 v, Vector3 min, Vector3 max)
            {
                // Each component is clamped on its own against the matching components of min and
                // max.
                return Microsoft.Xna.Framework.Vector3.Clamp(v, min, max);
            }

            [Description("Calculates the cross product of two vectors.")]
            public static Vector3 Cross(Vector3 v1, Vector3 v2)
            {
                // Cross of the X axis and the Y axis gives the Z axis, and swapping the arguments
                // negates the result.
                return Microsoft.Xna.Framework.Vector3.Cross(v1, v2);
            }

            [Description("Calculates the distance between two vectors.")]
            public static float Distance(Vector3 v1, Vector3 v2)
            {
                return Microsoft.Xna.Framework.Vector3.Distance(v1, v2);
            }

            [Description("Calculates the distance between two vectors squared.")]
            public static float DistanceSquared(Vector3 v1, Vector3 v2)
            {
                // Skips the square root, which suits comparing distances, since non-negative
                // distances order the same way as their squares.
                return Microsoft.Xna.Framework.Vector3.DistanceSquared(v1, v2);
            }

            [Description("Divides a 3D vector by a scalar.")]
            public static Vector3 DivideByScalar(Vector3 v, float amount)
            {
                // Float division does not throw, so dividing by 0 gives infinite or NaN
                // components.
                return Microsoft.Xna.Framework.Vector3.Divide(v, amount);
            }

            [Description("Calculates the dot product of two 3D vectors.")]
            public static float Dot(Vector3 v1, Vector3 v2)
            {
                // Equals |v1|·|v2|·cos θ, so the result is 0 for perpendicular vectors.
                return Microsoft.Xna.Framework.Vector3.Dot(v1, v2);
            }

            [Description("Performs a linear interpolation between two 3D vectors (v1 + (v2 - v1)*amount).")]
            public static Vector3 Lerp(Vector3 v1, Vector3 v2, float amount)
            {
                // The amount is not clamped: Lerp(a, b, 2) lands past b by the full distance from
                // a to b.
                return Microsoft.Xna.Framework.Vector3.Lerp(v1, v2, amount);
            }

            [Description("Returns the magnitude (length) of a 3D vector.")]
            public static float Length(Vector3 v)
            {
                return v.Length();
            }

            [Description("Returns the square of the length of a 3D vector.")]
            public static float LengthSquared(Vector3 v)
            {
                return v.LengthSquared();
            }

            [Description("Returns a 3D vector that contains the highest value from each matching pair of components.")]
            public static Vector3 VectorMaximum(Vector3 v1, Vector3 v2)
            {
                // Max((1,5,2), (3,0,2)) gives (3,5,2).
                return Microsoft.Xna.Framework.Vector3.Max(v1, v2);
            }

            [Description("Returns a 3D vector that contains the lowest value from each matching pair of components.")]
            public static Vector3 VectorMinimum(Vector3 v1, Vector3 v2)
            {
                return Microsoft.Xna.Framework.Vector3.Min(v1, v2);
            }

            [Description("Multiplies a 3D vector by a scalar value.")]
            public static Vector3 MultiplyByScalar(Vector3 v, float amount)
            {
                return Microsoft.Xna.Framework.Vector3.Multiply(v, amount);
            }

            [Description("Returns a 3D vector pointing in the opposite direction.")]
            public static Vector3 Negate(Vector3 v)
            {
                return Microsoft.Xna.Framework.Vector3.Negate(v);
            }

            [Description("Creates a unit vector from the specified 3D vector.")]
            public static Vector3 Normalize(Vector3 v)
            {
                // A zero vector has no length to divide by, so the result is not a unit vector.
                return Microsoft.Xna.Framework.Vector3.Normalize(v);
            }

            [Description("Returns the reflection of a 3D vector off a surface that has the specified normal.")]
            public static Vector3 Reflect(Vector3 v, Vector3 normal)
            {
                // Computes v − 2(v·n)n, which assumes a unit normal: v = (1,−1,0) reflected off n
                // = (0,1,0) gives (1,1,0).
                return Microsoft.Xna.Framework.Vector3.Reflect(v, normal);
            }

            [Description("Transforms a 3D vector by the given matrix")]
            public static Vector3 Transform(Vector3 v, Matrix matrix)
            {
                // Treats v as a point, so the matrix's translation row is added and rotation,
                // scale and translation all apply.
                return Microsoft.Xna.Framework.Vector3.Transform(v, matrix);
            }

            [Description("Interpolates between two values using a cubic equation.")]
            public static Vector3 SmoothStep(Vector3 value1, Vector3 value2, float amount)
            {
                // The amount is clamped to [0, 1] and eased by 3t² − 2t³, so unlike Lerp the
                // result never passes value1 or value2.
                return Microsoft.Xna.Framework.Vector3.SmoothStep(value1, value2, amount);
            }

            [Description("Computes the angle between two vectors.")]
            public static float AngleOfVectors(Vector3 v1, Vector3 v2)
            {
                // Unlike AngleOfUnitVectors, this takes inputs that need not be normalized.
                return Utilities.AngleOfVectors(v1, v2);
            }

            [Description("Computes the angle of two unit vectors. Does not check to assure that the vectors are normalized.")]
            public static float AngleOfUnitVectors(Vector3 v1, Vector3 v2)
            {
                return Utilities.AngleOfUnitVectors(v1, v2);
            }
        }
    }
}
