/*
 * Scalar math nodes for the graph. Most of them forward to MonoGame's MathHelper, and a few
 * compute inline. NoiseOps chains Rescale_Float, ClampFloat and FloatLerp to map raw noise into a
 * caller's range, so changes to those three also change every noise result.
 */
using System;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Math")]
        public class MathOps
        {
            [Description("Returns the Cartesian coordinate for one axis of a point that is defined by a given triangle (a,b,c) and two normalized barycentric coordinates (u,v).")]
            public static float BarycentricFloat(float a, float b, float c, float u, float v)
            {
                // The result is a + u(b − a) + v(c − a): with a = 0, b = 10, c = 20, u = 0.5 and v
                // = 0.25 it is 0 + 5 + 5 = 10.
                return MathHelper.Barycentric(a, b, c, u, v);
            }

            [Description("Performs a Catmull-Rom interpolation using the specified positions.")]
            public static float CatmullRomFloat(float value1, float value2, float value3, float value4, float weight)
            {
                // At weight 0 the result is value2 and at weight 1 it is value3; value1 and value4
                // only shape the curve between them.
                return MathHelper.CatmullRom(value1, value2, value3, value4, weight);
            }

            [Description("Performs a Hermite spline interpolation.")]
            public static float HermiteFloat(float value1, float tangent1, float value2, float tangent2, float amount)
            {
                // At amount 0 the result is value1 and at amount 1 it is value2, with the tangents
                // setting the slope at each end.
                return MathHelper.Hermite(value1, tangent1, value2, tangent2, amount);
            }

            [Description("Restricts a value to be within a specified range.")]
            public static float ClampFloat(float value, float min, float max)
            {
                return MathHelper.Clamp(value, min, max);
            }

            [Description("Restricts a value to be within a specified range.")]
            public static int ClampInt(int value, int min, int max)
            {
                return MathHelper.Clamp(value, min, max);
            }

            [Description("Calculates the absolute value of the difference of two values.")]
            public static float FloatDistance(float value1, float value2)
            {
                return MathHelper.Distance(value1, value2);
            }

            [Description("Returns true if the given value is a power of two.")]
            public static bool IsPowerOfTwo(int value)
            {
                // A value counts as a power of two when it is positive and value & (value − 1) is
                // 0: 8 & 7 = 0 gives true, 6 & 5 = 4 gives false, and 0 or any negative value
                // gives false.
                return MathHelper.IsPowerOfTwo(value);
            }

            [Description("Performs a linear interpolation of two values.")]
            public static float FloatLerp(float value1, float value2, float amount)
            {
                // The amount is not clamped: FloatLerp(0, 10, 1.5) returns 15.
                return MathHelper.Lerp(value1, value2, amount);
            }

            [Description("Returns a float between 0.0 and 1.0 which represents " +
                     "the proportion of the given value in the interval" +
                        "[min, max]. Note that the result is not clamped to 0.0 " +
                        "or 1.0 if the input value is outside the bounds of" +
                        "[min, max]. Returns NaN if min is equal to max. " +
                        "The rescaling is performed using the following equation: " +
                        "result = (value - min) / (max - min).")]
            public static float Rescale_Float(float value, float min, float max)
            {
                // Value 15 in [10, 20] gives 5 / 10 = 0.5, and value 25 gives 1.5. When min equals
                // max the divisor is zero; float division throws no exception, and the result
                // follows IEEE rules.
                return (value - min) / (max - min);
            }

            [Description("Returns the greater of two values.")]
            public static float GreaterFloat(float value1, float value2)
            {
                return MathHelper.Max(value1, value2);
            }

            [Description("Returns the lesser of two values.")]
            public static float LesserFloat(float value1, float value2)
            {
                return MathHelper.Min(value1, value2);
            }

            [Description("Returns the greater of two values.")]
            public static int GreaterInt(int value1, int value2)
            {
                // Ties return value1, because only a value1 strictly smaller than value2 switches
                // the result to value2.
                if (value1 < value2)
                    return value2;
                return value1;
            }

            [Description("Returns the lesser of two values.")]
            public static int LesserInt(int value1, int value2)
            {
                // Ties return value1, because only a value1 strictly greater than value2 switches
                // the result to value2.
                if (value1 > value2)
                    return value2;
                return value1;
            }

            [Description("Interpolates between two values using a cubic equation.")]
            public static float SmoothStepFloat(float value1, float value2, float amount)
            {
                // The amount is clamped to [0, 1] and eased by 3t² − 2t³ before interpolating, so
                // amount 0.25 becomes a weight of 0.15625.
                return MathHelper.SmoothStep(value1, value2, amount);
            }

            [Description("Converts radians to degrees.")]
            public static float ToDegrees(float radians)
            {
                // Multiplies by 180/π, so π radians gives 180.
                return MathHelper.ToDegrees(radians);
            }

            [Description("Converts degrees to radians.")]
            public static float ToRadians(float degrees)
            {
                return MathHelper.ToRadians(degrees);
            }

            [Description("Reduces a given angle to a value between Pi and -Pi.")]
            public static float WrapAngle(float angle)
            {
                // The result lies in (−π, π]: for example, 3π/2 wraps to −π/2.
                return MathHelper.WrapAngle(angle);
            }

            /// <summary>
            /// Values within Math3D.TOLERANCE of each other count as equal, so ordinary rounding
            /// error does not tell them apart.
            /// </summary>
            [Description("Returns to true if two floating points values are approximately the same.")]
            public static bool FloatEquals(float x, float y)
            {
                return Math.Abs(x - y) <= Math3D.TOLERANCE;
            }
        }
    }
}
