/*
 * Builds, reads and combines 4×4 MonoGame matrices for the node graph. The matrices use MonoGame's
 * row-vector layout: a point is a row vector multiplied by the matrix, the translation sits in row
 * 4, and in a product A * B the transform A applies first. MatrixRow and SetMatrixRow number rows
 * from 1 to 4, and Matrix_from_Primary_and_Bias and FaceOps.Face_Orientation use them to place
 * basis vectors. MatrixElement takes MonoGame's zero-based indices instead. Matrix is a struct, so
 * the setters return a changed copy. The decomposition helpers report failure differently: a bool,
 * an exception, or NaN components.
 */
using System;
using System.Linq;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;
using Autodesk.Sequences;
using Autodesk.Geometry3D.Resources;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Matrix")]
        public class MatrixOps
        {
            [Description("Creates a 4x4 matrix of values in a row-vector layout.")]
            public static Matrix Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24, float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
            {
                // The arguments are in row order, m11 to m44, which is the same flattened order
                // used by Matrix_from_Array and Array_from_Matrix.
                return new Matrix(m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44);
            }

            [Description("Returns a 4x4 matrix from the given flattened array of elements. For example, given the array: \r\n{ m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44 },\r\nThe returned matrix will be:\r\n| m11 m12 m13 m14 |\r\n| m21 m22 m23 m24 |\r\n| m31 m32 m33 m34 |\r\n| m41 m42 m43 m44 |.\r\nIf the array contains less than sixteen elements, the remaining matrix elements will follow the structure of the matrix identity.")]
            public static Matrix Matrix_from_Array(IArray<float> array)
            {
                // These identity values fill any position that the input array does not reach.
                float[] identityValues =
                {
                    1, 0, 0, 0,
                    0, 1, 0, 0,
                    0, 0, 1, 0,
                    0, 0, 0, 1
                };

                // Range(16) fixes the output at sixteen entries, so input values past index 15 are
                // ignored. For a 5-element array, positions 0 to 4 come from the array and
                // positions 5 onward come from the identity, giving M22 = 1, M23 = 0 and so on.
                var fixedArray = ImmutableArray.Select(ImmutableArray.Range(16), f => {
                    return (f >= array.Count) ? identityValues[f] : array[f];
                });

                // The values fill the rows in order: indices 0 to 3 form row 1, 4 to 7 form row 2,
                // 8 to 11 form row 3, and 12 to 15 form row 4.
                return new Matrix(fixedArray[0], fixedArray[1], fixedArray[2], fixedArray[3],
                    fixedArray[4], fixedArray[5], fixedArray[6], fixedArray[7], fixedArray[8],
                    fixedArray[9], fixedArray[10], fixedArray[11], fixedArray[12], fixedArray[13],
                    fixedArray[14], fixedArray[15]);
            }

            [Description("Converts the elements of the matrix into the following array: { m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44 }.")]
            public static IArray<float> Array_from_Matrix(Matrix matrix)
            {
                // Passing this result to Matrix_from_Array gives back the same matrix.
                return ImmutableArray.Create(matrix.M11, matrix.M12, matrix.M13, matrix.M14,
                    matrix.M21, matrix.M22, matrix.M23, matrix.M24, matrix.M31, matrix.M32, matrix.M33,
                    matrix.M34, matrix.M41, matrix.M42, matrix.M43, matrix.M44);
            }

            /// <summary>
            /// Builds three unit rows: the primary axis exactly, the bias axis made perpendicular
            /// to it, and their cross product in the remaining row. It then negates that last row
            /// if the basis would otherwise be mirrored. Example: primaryAxisIndex 2 with (0,1,0)
            /// and biasAxisIndex 1 with (1,0,0) give row 3 = (0,0,−1) and row 1 = (1,0,0). The
            /// determinant is then −1, so row 3 becomes (0,0,1) and the result is the identity.
            /// </summary>
            [Description("Returns an orthonormal matrix whose axes are defined by the given primary and bias axes. " +
              "- primaryAxisIndex: A value of 1 forces the matrix's X axis to point along the primaryAxis. A value " +
              "of 2 applies this effect to the Y axis. A value of 3 applies this effect to the Z axis. - primaryAxis: " +
              "the axis along which the matrix is guaranteed to point. - biasAxisIndex: A value of 1 forces the " +
              "matrix's X axis to point in the general direction of the biasAxis. A value of 2 applies this effect to " +
              "the Y axis. A value of 3 applies this effect to the Z axis. - biasAxis: the axis the matrix will use to " +
              "orient its remaining axes.")]
            public static Matrix Matrix_from_Primary_and_Bias(int primaryAxisIndex, Vector3 primaryAxis, int biasAxisIndex, Vector3 biasAxis)
            {
                // Picks the row index from 1 to 3 that is neither the primary nor the bias index.
                // With distinct indices exactly one remains; if both indices are equal, the lower
                // of the other two is taken.
                var otherIndex = (new int[] { 1, 2, 3 }).Where(i => i != primaryAxisIndex && i != biasAxisIndex).First();
                // Starting from the identity leaves row 4 at zero translation and the fourth
                // column at 0, 0, 0, 1.
                var matrix = MatrixIdentity();

                // Normalizing both inputs makes the cross products below depend only on direction;
                // the parameters are copies, so the caller's vectors are unchanged.
                primaryAxis.Normalize();
                biasAxis.Normalize();

                // set primary
                matrix = MatrixOps.SetMatrixRow(matrix, primaryAxisIndex, primaryAxis);
                
                // set other
                var crossAxis = Vector3.Cross(primaryAxis, biasAxis);
                // The cross axis is perpendicular to both the primary and the bias; a bias
                // parallel to the primary gives a zero vector here, which has no direction to
                // normalize.
                crossAxis.Normalize();
                matrix = MatrixOps.SetMatrixRow(matrix, otherIndex, crossAxis);

                // set bias
                var realBiasAxis = Vector3.Cross(crossAxis, primaryAxis);
                // crossAxis × primary equals the bias with its component along the primary
                // removed, so only the bias row is adjusted, never the primary row.
                realBiasAxis.Normalize();

                matrix = MatrixOps.SetMatrixRow(matrix, biasAxisIndex, realBiasAxis);

                // Depending on which rows hold the three axes, they can form a mirrored basis with
                // determinant −1. Negating the cross row restores +1 without moving the primary or
                // bias rows.
                if (Determinant(matrix) < 0.0f)
                {
                    matrix = MatrixOps.SetMatrixRow(matrix, otherIndex, -crossAxis);
                }

                return matrix;
            }

            /// <summary>
            /// Only the six off-diagonal entries of the upper 3×3 are negated; the diagonal, the
            /// fourth column and the translation row keep their values. For a Z rotation by θ, M12
            /// = sin θ and M21 = −sin θ change sign, which gives the rotation by −θ. Applying the
            /// method twice returns the input.
            /// </summary>
            [Description("Converts the matrix basis from left handed coordinates (as used in MAXScript and the 3ds Max SDK) to right handed coordinates (as used in the 3ds Max user interface), or vice versa, by inverting the X, Y and Z axes.")]
            public static Matrix FlipMatrixBasis(Matrix matrix)
            {
                return new Matrix(matrix.M11, -matrix.M12, -matrix.M13, matrix.M14,
                    -matrix.M21, matrix.M22, -matrix.M23, matrix.M24,
                    -matrix.M31, -matrix.M32, matrix.M33, matrix.M34,
                    matrix.M41, matrix.M42, matrix.M43, matrix.M44);
            }

            [Description("Returns the identity matrix.")]
            public static Matrix MatrixIdentity()
            {
                return Microsoft.Xna.Framework.Matrix.Identity;
            }

            [Description("Returns the matrix element at the specified row and column.")]
            public static float MatrixElement(Matrix matrix, int row, int column)
            {
                // MonoGame's indexer is zero-based, taking rows and columns 0 to 3, unlike the
                // 1-to-4 row numbers used by MatrixRow and SetMatrixRow: MatrixElement(m, 3, 0) is
                // M41.
                return matrix[row, column];
            }

            [Description("Returns all matrix values as an array.")]
            public static IArray<float> MatrixElements(Matrix matrix)
            {
                // ToFloatArray lists the elements row by row, which is the same order that
                // Array_from_Matrix builds by hand.
                return ImmutableArray.Create(Microsoft.Xna.Framework.Matrix.ToFloatArray(matrix));
            }

            [Description("Creates a spherical billboard matrix that rotates around an object's position. Computes the facing direction of a billboard from the object position and camera position. If the object and camera positions are too close, uses the forward vector instead.")]
            public static Matrix BillboardMatrix(Vector3 objectPosition, Vector3 cameraPosition, Vector3 cameraUpVector, Vector3 cameraForwardVector)
            {
                return Microsoft.Xna.Framework.Matrix.CreateBillboard(objectPosition, cameraPosition, cameraUpVector, cameraForwardVector);
            }

            [Description("Creates a cylindrical billboard matrix that rotates around a specified axis. Computes the facing direction of a billboard from the object position and camera position. If the object and camera positions are too close, uses the forward vector instead.")]
            public static Matrix ConstrainedBillboardMatrix(Vector3 objectPosition, Vector3 cameraPosition, Vector3 rotateAxis, Vector3 cameraForwardVector, Vector3 objectForwardVector)
            {
                return Microsoft.Xna.Framework.Matrix.CreateConstrainedBillboard(objectPosition, cameraPosition, rotateAxis, cameraForwardVector, objectForwardVector);
            }

            [Description("Creates a rotation matrix that represents the given rotation in radians around the axis.")]
            public static Matrix MatrixFromAxisAngle(Vector3 axis, float angle)
            {
                // MonoGame uses the axis without normalizing it, so a unit axis is needed for a
                // pure rotation.
                return Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(axis, angle);
            }

            [Description("Converts a quaternion into a rotation matrix.")]
            public static Matrix MatrixFromQuaternion(Quaternion quaternion)
            {
                return Microsoft.Xna.Framework.Matrix.CreateFromQuaternion(quaternion);
            }

            [Description("Creates a rotation matrix from values representing the rotation in radians around the y, x, and z axes. These correspond to yaw, pitch and roll.")]
            public static Matrix MatrixFromYawPitchRoll(float yaw, float pitch, float roll)
            {
                return Microsoft.Xna.Framework.Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);
            }

            [Description("Creates a view (camera) matrix whose origin is the camera location.")]
            public static Matrix LookAtMatrix(Vector3 position, Vector3 target, Vector3 up)
            {
                // Builds a view matrix that moves the world so that position sits at the origin
                // looking toward target; up must not be parallel to the view direction, or the
                // cross product that sets the side axis is zero.
                return Microsoft.Xna.Framework.Matrix.CreateLookAt(position, target, up);
            }

            [Description("Creates an orthogonal projection matrix. The viewable area of this orthographic projection is centered on 0,0,0. The X axis of the area ranges from -width/2 to width/2. The Y axis of the area ranges from -height/2 to height/2. The Z axis of the area ranges from zNearPlane to zFarPlane. These values are relative to the position and X, Y, and Z axes of the view. Unlike perspective projection, in orthographic projection there is no foreshortening.")]
            public static Matrix OrthographicMatrix(float width, float height, float nearPlane, float farPlane)
            {
                return Microsoft.Xna.Framework.Matrix.CreateOrthographic(width, height, nearPlane, farPlane);
            }

            [Description("Creates a customized, orthogonal projection matrix. The viewable area of this orthographic projection is centered on 0,0,0. The X axis of the area ranges from -width/2 to width/2. The Y axis of the area ranges from -height/2 to height/2. The Z axis of the area ranges from zNearPlane to zFarPlane. These values are relative to the position and X, Y, and Z axes of the view. Unlike perspective projection, in orthographic projection there is no foreshortening.")]
            public static Matrix OrthographicOffCenterMatrix(float left, float right, float bottom, float top, float nearPlane, float farPlane)
            {
                return Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(left, right, bottom, top, nearPlane, farPlane);
            }

            [Description("Creates a perspective projection matrix. The fieldOfView value must be in radians between 0 and pi. Aspect ratio is view space width divided by height. Applying a projection transformation to view space yields projection space. After the projection transformation, visible content has X and Y coordinates ranging from −1 to 1, and a z coordinate ranging from 0 to 1. The nearPlane must be closer than farPlane, and both must be positive. Applying a projection transformation to view space yields projection space.")]
            public static Matrix PerspectiveMatrix(float width, float height, float nearPlane, float farPlane)
            {
                // width and height here give the size of the view volume at the near plane, in
                // view-space units.
                return Microsoft.Xna.Framework.Matrix.CreatePerspective(width, height, nearPlane, farPlane);
            }

            [Description("Creates a perspective projection matrix based on a field of view. The fieldOfView value must be in radians between 0 and pi. Aspect ratio is view space width divided by height. Applying a projection transformation to view space yields projection space. After the projection transformation, visible content has x- and y-coordinates ranging from −1 to 1, and a z-coordinate ranging from 0 to 1. The nearPlane must be closer than farPlane, and both must be positive.")]
            public static Matrix PerspectiveFieldOfViewMatrix(float fieldOfView, float aspectRatio, float nearPlane, float farPlane)
            {
                // fieldOfView is the vertical angle in radians, and the horizontal extent follows
                // from aspectRatio.
                return Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlane, farPlane);
            }

            [Description("Creates a customized, perspective projection matrix. Applying a projection transformation to view space yields projection space. After the projection transformation, visible content has x and y coordinates ranging from −1 to 1, and a z coordinate ranging from 0 to 1. Specify a positive value for nearPlane or farPlane and nearPlane must be less than farPlane")]
            public static Matrix PerspectiveOffCenter(float left, float right, float bottom, float top, float nearPlane, float farPlane)
            {
                return Microsoft.Xna.Framework.Matrix.CreatePerspectiveOffCenter(left, right, bottom, top, nearPlane, farPlane);
            }

            [Description("Creates a matrix that reflects the coordinate system about a specified plane.")]
            public static Matrix ReflectionMatrix(Plane plane)
            {
                return Microsoft.Xna.Framework.Matrix.CreateReflection(plane);
            }

            [Description("Creates a rotation matrix around the X axis.")]
            public static Matrix RotationXMatrix(float radians)
            {
                return Microsoft.Xna.Framework.Matrix.CreateRotationX(radians);
            }

            [Description("Creates a rotation matrix around the Y axis.")]
            public static Matrix RotationYMatrix(float radians)
            {
                return Microsoft.Xna.Framework.Matrix.CreateRotationY(radians);
            }

            [Description("Creates a rotation matrix around the Z axis.")]
            public static Matrix RotationZMatrix(float radians)
            {
                return Microsoft.Xna.Framework.Matrix.CreateRotationZ(radians);
            }

            [Description("Creates a scaling matrix that scales along X, Y, and Z evenly.")]
            public static Matrix ScaleMatrix(float scale)
            {
                return Microsoft.Xna.Framework.Matrix.CreateScale(scale);
            }

            [Description("Creates a scaling matrix that scales along X, Y, and Z.")]
            public static Matrix VectorScaleMatrix(Vector3 scales)
            {
                return Microsoft.Xna.Framework.Matrix.CreateScale(scales);
            }

            [Description("Creates a matrix that flattens geometry into a specified plane as if casting a shadow from a specified light source.")]
            public static Matrix ShadowMatrix(Vector3 lightDirection, Plane plane)
            {
                return Microsoft.Xna.Framework.Matrix.CreateShadow(lightDirection, plane);
            }

            [Description("Creates a translation matrix.")]
            public static Matrix TranslationMatrix(Vector3 position)
            {
                // The translation lands in row 4 (M41, M42, M43), which GetMatrixTranslation and
                // MatrixRow(4, …) read back.
                return Microsoft.Xna.Framework.Matrix.CreateTranslation(position);
            }

            [Description("Create a matrix that includes rotation and translation, but not scaling.")]
            public static Matrix WorldMatrix(Vector3 position, Vector3 forward, Vector3 up)
            {
                // forward and up must not be parallel, because their cross product sets the
                // matrix's right axis.
                return Microsoft.Xna.Framework.Matrix.CreateWorld(position, forward, up);
            }

            [Description("Returns true if the translation, rotation, and scale can be extracted from a matrix.")]
            public static bool CanDecompose(Matrix matrix)
            {
                // Only the bool from Decompose is returned, and the three parts it extracts are
                // discarded.
                Vector3 scale, translation;
                Quaternion rotation;
                return matrix.Decompose(out scale, out rotation, out translation);
            }

            [Description("Returns the translation component of a matrix.")]
            public static Vector3 GetMatrixTranslation(Matrix matrix)
            {
                // Reads M41, M42 and M43 directly, with no decomposition, so this works on any
                // matrix.
                return matrix.Translation;
            }

            [Description("Creates a matrix with a new translation component.")]
            public static Matrix SetMatrixTranslation(Matrix matrix, Vector3 v)
            {
                // matrix is a copy of the caller's struct, so assigning Translation changes only
                // the returned matrix.
                matrix.Translation = v;
                return matrix;
            }

            [Description("Returns the scaling component of a matrix, or throws an exception if the matrix cannot be decomposed.")]
            public static Vector3 GetMatrixScaling(Matrix matrix)
            {
                Vector3 scale, translation;
                Quaternion rotation;
                // A false result throws with the resource message; a matrix that scales any axis
                // to zero cannot be decomposed.
                if (!matrix.Decompose(out scale, out rotation, out translation))
                    throw new Exception(Resource.UnabletoDecomposeMatrix);

                return scale;
            }

            [Description("Returns the rotation component of a matrix, or throws an exception if the matrix cannot be decomposed.")]
            public static Quaternion GetMatrixRotation(Matrix matrix)
            {
                Vector3 scale, translation;
                Quaternion rotation;
                bool success = false;
                // Only an ArithmeticException from Decompose is caught, and it becomes an all-NaN
                // quaternion; any other exception propagates.
                try
                {
                    success = matrix.Decompose(out scale, out rotation, out translation);
                }
                catch (ArithmeticException)
                {
                    return new Quaternion(float.NaN, float.NaN, float.NaN, float.NaN);
                }

                // A false result still throws, so callers get NaN components for one kind of
                // failure and an exception for the other.
                if (!success)
                    throw new Exception(Resource.UnabletoDecomposeMatrix);

                return rotation;
            }

            [Description("Calculates the determinant of the matrix.")]
            public static float Determinant(Matrix matrix)
            {
                // Matrix_from_Primary_and_Bias reads the sign of this value to detect a mirrored
                // basis, and a value of 0 marks a singular matrix.
                return matrix.Determinant();
            }

            [Description("Returns the inverse of a matrix.")]
            public static Matrix InvertMatrix(Matrix matrix)
            {
                // For a pure rotation with no translation, the inverse equals the transpose.
                return Microsoft.Xna.Framework.Matrix.Invert(matrix);
            }

            [Description("Returns the transpose of a matrix.")]
            public static Matrix Transpose(Matrix matrix)
            {
                return Microsoft.Xna.Framework.Matrix.Transpose(matrix);
            }

            [Description("Returns the specified row of the matrix as a Vector3")]
            public static Vector3 MatrixRow(int row, Matrix matrix) 
            {
                // Rows are numbered 1 to 4 and only the first three columns are read, so M14, M24,
                // M34 and M44 are dropped, and row 4 gives the translation.
                switch (row)
                {
                    case 1:
                        return new Vector3(matrix.M11, matrix.M12, matrix.M13);
                    case 2:
                        return new Vector3(matrix.M21, matrix.M22, matrix.M23);
                    case 3:
                        return new Vector3(matrix.M31, matrix.M32, matrix.M33);
                    case 4:
                        return new Vector3(matrix.M41, matrix.M42, matrix.M43);
                    // Any other row number, including 0, gives the zero vector instead of an
                    // exception.
                    default:
                        return new Vector3();
                }
            }

            [Description("Sets the specified row of Matrix to a given vector.")]
            public static Matrix SetMatrixRow(Matrix matrix, int row, Vector3 v) 
            {
                // The fourth column of the row is left as it was, and a row number outside 1 to 4
                // matches no case, so the matrix comes back unchanged.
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
                // matrix is the caller's copy, so the returned value must be used;
                // Face_Orientation and Matrix_from_Primary_and_Bias chain their calls on it.
                return matrix;
            }

            [Description("Creates a matrix that performs scaling, rotation, and translation.")]
            public static Matrix ScalingRotationTranslationMatrix(Vector3 scales, Quaternion rotation, Vector3 translation) 
            {
                // With row vectors the left factor acts first: scale, then rotate, then translate.
                // For scale (2,2,2), the identity rotation and translation (1,0,0), the point
                // (1,0,0) becomes (2,0,0) and then (3,0,0); the reverse order would give (4,0,0).
                return VectorScaleMatrix(scales) * MatrixFromQuaternion(rotation) * TranslationMatrix(translation);
            }

            [Description("Creates a matrix that performs scaling and rotation.")]
            public static Matrix ScalingRotationMatrix(Vector3 scales, Quaternion rotation) 
            {
                // Scaling is applied before rotation, so the scale acts along the unrotated X, Y
                // and Z axes.
                return VectorScaleMatrix(scales) * MatrixFromQuaternion(rotation);
            }

            [Description("Creates a matrix that performs scaling and translation.")]
            public static Matrix ScalingTranslationMatrix(Vector3 scales, Vector3 translation) 
            {
                // Scaling is applied before translation, so the translation itself is not scaled.
                return VectorScaleMatrix(scales) * TranslationMatrix(translation);
            }

            [Description("Creates a matrix that performs rotation and translation.")]
            public static Matrix RotationTranslationMatrix(Quaternion rotation, Vector3 translation) 
            {
                // Rotation is applied before translation, so the translation itself is not
                // rotated.
                return MatrixFromQuaternion(rotation) * TranslationMatrix(translation);
            }
        }
    }
}
