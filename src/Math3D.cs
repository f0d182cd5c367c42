using Autodesk.Sequences;
using System;
using Microsoft.Xna.Framework;
using System.Linq;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Built for composability.
    /// </summary>
    public static class Math3D
    {
        /// <summary>
        /// Given two vectors, returns the area of the parallelogram they span in square units.
        /// </summary>
        public static float Area(Vector3 v1, Vector3 v2)
        {
            // This is the parallelogram area; half of it is the triangle area, as in Face3.Area.
            return Vector3.Cross(v1, v2).Length();
        }


        /// <summary>
        /// Given three vectors, finds the dot product of the cross product of vectors 1 and 2 with vector 3. 
        /// </summary>
        public static float TripleProduct(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            // Signed volume of the box spanned by the three vectors. (1,0,0), (0,1,0), (0,0,1)
            // gives 1, and swapping v1 and v2 gives -1.
            return Vector3.Dot(Vector3.Cross(v1, v2), v3);
        }

        /// <summary>
        /// Finds the angle between two vectors.
        /// </summary>
        public static float Angle(Vector3 v1, Vector3 v2)
        {
            float cosineA = Vector3.Dot(Vector3.Normalize(v1), Vector3.Normalize(v2));
            // Rounding can push the dot product of unit vectors just past 1 or -1, where Acos
            // returns NaN, so the angle is set to 0 or Pi instead.
            if (cosineA > 1.0f) return 0;
            if (cosineA < -1.0f) return MathHelper.Pi;
            return (float)Math.Acos(cosineA);
        }

        /// <summary>
        /// Finds an array of points between a start and end point.
        /// </summary>
        public static IArray<Vector3> InterpolateAsArray(Vector3 a, Vector3 b, int n)
        {
            // Gives n points starting at a and stopping short of b. With a=(0,0,0), b=(1,0,0) and
            // n=4, the X values are 0, 0.25, 0.5 and 0.75.
            return ImmutableArray.Range(n).Select(i => Vector3.Lerp(a,b, i / (float)n));
        }

        /// <summary>
        /// Finds the projection of the first vector onto the second.
        /// </summary>
        public static Vector3 Projection(Vector3 v1, Vector3 v2)
        {
            // v2 must be non-zero. v1=(2,3,0) and v2=(1,0,0) gives (2,0,0).
            return (v2 *  (Vector3.Dot(v1,v2) / v2.LengthSquared()));
        }

        /// <summary>
        /// Checks if two vectors are perpendicular by finding the dot product and seeing if it equal zero within a margin of error.
        /// </summary>
        public static bool IsPerpendicular(Vector3 v1, Vector3 v2)
        {
            // The margin is TOLERANCE, so rounding in the dot product does not fail the test.
            return Math.Abs(Vector3.Dot(v1, v2)) <= TOLERANCE;
        }

        /// <summary>
        /// Finds if two vectors are parallel.
        /// </summary>
        public static bool IsParallel(Vector3 v1, Vector3 v2)
        {
            // Exact equality of unit vectors, so opposite directions do not count as parallel.
            return (Vector3.Normalize(v1).Equals(Vector3.Normalize(v2)));
        }

        public static readonly float TOLERANCE = 0.00001f;
        public static readonly float VECTOR_LENGTH_TOLERANCE = 0.00001f;


        /// <summary>
        /// With loop set, values keep their fractional part: 2.25 becomes 0.25, -0.25 becomes 0.75,
        /// 2.0 becomes 1, and exactly 1 stays 1. Without loop, values are clamped to [0,1].
        /// </summary>
        public static float Loop_Float(float value, bool loop)
        {
            if (loop)
            {
                if (value > 1f)
                {
                    value -= (float)Math.Floor(value);
                    if (Math.Abs(value) < Math3D.TOLERANCE)
                    {
                        value = 1;
                    }
                }
                if (value < 0f)
                {
                    value -= (float)Math.Floor(value);
                    if (Math.Abs(value) < Math3D.TOLERANCE)
                    {
                        value = 0;
                    }
                }
            }
            else
            {
                if (value < 0.0f)
                {
                    value = 0.0f;
                }
                if (value > 1f)
                {
                    value = 1f;
                }
            }
            return value;
        }
        public static Matrix Matrix_from_Primary_and_Bias(int primaryAxisIndex, Vector3 primaryAxis, int biasAxisIndex, Vector3 biasAxis)
        {
            // Axis indices are matrix rows 1 to 3. Primary and bias must differ and both lie in 1
            // to 3, otherwise First throws because no third row is left.
            int secondaryAxisIndex = new[] { 1, 2, 3 }.Where(i => i != primaryAxisIndex && i != biasAxisIndex).First();
        
            Matrix m = Matrix.Identity;
        
            // set the primary axis in its position in the matrix
            primaryAxis.Normalize();
            // Vector3 is a struct, so normalizing the parameters in place leaves the caller's
            // vectors unchanged.
            biasAxis.Normalize();
            m = SetMatrixRow(m, primaryAxisIndex, primaryAxis);

            // create a cross product between the primary and bias axes
            Vector3 crossAxis = Vector3.Cross(primaryAxis, biasAxis);
            crossAxis.Normalize();
            // Primary and bias must not be parallel, or this cross product is zero and has no
            // direction.
            m = SetMatrixRow(m, secondaryAxisIndex, crossAxis);

            // use the cross with the primary to create a final bias axis that is orthogonal to the primary
            Vector3 realBiasAxis = Vector3.Cross(crossAxis, primaryAxis);
            realBiasAxis.Normalize();
            m = SetMatrixRow(m, biasAxisIndex, realBiasAxis);
        
            // ensure a right-handed coordinate system
            if (m.Determinant() < 0.0)
            {
                // Only the secondary row is flipped. This keeps the primary direction and the bias
                // plane and makes the determinant positive.
                m = SetMatrixRow(m, secondaryAxisIndex, -crossAxis);
            }
            return m;
        }

   
        /// <summary>
        /// Rows 1 to 4 get X, Y and Z; the fourth column is never touched. Any other row returns
        /// the matrix unchanged.
        /// </summary>
        public static Matrix SetMatrixRow(Matrix matrix, int row, Vector3 v)
        {
            switch (row)
            {
                case 1:
                    matrix.M11 = v.X;
                    matrix.M12 = v.Y;
                    matrix.M13 = v.Z;
                    break;
                case 2:
                    matrix.M21 = v.X;
                    matrix.M22 = v.Y;
                    matrix.M23 = v.Z;
                    break;
                case 3:
                    matrix.M31 = v.X;
                    matrix.M32 = v.Y;
                    matrix.M33 = v.Z;
                    break;
                case 4:
                    matrix.M41 = v.X;
                    matrix.M42 = v.Y;
                    matrix.M43 = v.Z;
                    break;
            }
            return matrix;
        }

        public static IArray<float> Array_from_Matrix(this Matrix matrix)
        {
            // Row-major order, M11 first through M44.
            return ImmutableArray.Create(new[]{
                matrix.M11, matrix.M12, matrix.M13, matrix.M14,
                matrix.M21, matrix.M22, matrix.M23, matrix.M24,
                matrix.M31, matrix.M32, matrix.M33, matrix.M34,
                matrix.M41, matrix.M42, matrix.M43, matrix.M44 
            });
        }
    }
}
