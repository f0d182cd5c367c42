/*
 * Reads the geometry of a single triangle (Face3) for the node graph: its corners, normal and
 * tangent frame, area, box, corner vectors and angles, ray hits and closest point. Most members
 * return a Face3 property directly. Face_Orientation combines the normal and binormal into an
 * orthonormal basis through VectorOps and MatrixOps, and TriMeshOps.Random_Transforms_on_Mesh uses
 * that basis to orient the matrices it scatters.
 */
using System;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Faces")]
        public class FaceOps
        {
            [Description("Gets the first vertex of a triangle face.")]
            public static Vector3 FaceVertexA(Face3 face)
            {
                return face.A;
            }

            [Description("Gets the second vertex of a triangle face.")]
            public static Vector3 FaceVertexB(Face3 face)
            {
                return face.B;
            }

            [Description("Gets the third vertex of a triangle face.")]
            public static Vector3 FaceVertexC(Face3 face)
            {
                return face.C;
            }

            [Description("Gets the vertices of a triangle face as an array.")]
            public static IArray<Vector3> FaceVertices(Face3 face)
            {
                return face.Points;
            }

            [Description("Gets the binormal vector of a triangle face.")]
            public static Vector3 FaceBinormal(Face3 face)
            {
                return face.Binormal;
            }

            [Description("Gets the midpoint of a triangle face")]
            public static Vector3 FaceMidpoint(Face3 face)
            {
                return face.Midpoint;
            }

            [Description("The normal vector of a triangle face (not normalized).")]
            public static Vector3 FaceNormal(Face3 face)
            {
                return face.Normal;
            }

            [Description("Gets the tangent vector of a triangle face")]
            public static Vector3 FaceTangent(Face3 face)
            {
                return face.Tangent;
            }

            [Description("Gets the area of a triangle face.")]
            public static float FaceArea(Face3 face)
            {
                return face.Area;
            }

            [Description("Returns a tuple containing true if if a ray intersects the face along with the intersection distance.")]
            public static Tuple<bool, float> FaceRayIntersection(Face3 face, Ray ray)
            {
                // Intersects gives a nullable distance. A miss maps to (false, 0), so read Item1
                // before trusting the distance.
                var f = face.Intersects(ray);
                return Tuple.Create<bool,float>(f.HasValue, f.GetValueOrDefault());
            }

            [Description("Returns the bounding box of a triangle face.")]
            public static BoundingBox FaceBoundingBox(Face3 face)
            {
                return face.Box;
            }

            [Description("Given a corner index of a face returns the two vectors at a corner.")]
            public static Tuple<Vector3, Vector3> FaceCornerVectors(Face3 face, int corner)
            {
                return face.VectorsFromCorner(corner);
            }

            [Description("Given a corner index of a face returns the angle of the vector.")]
            public static float FaceCornerAngle(Face3 face, int corner)
            {
                return face.AngleOfCorner(corner);
            }

            [Description("Finds the closest point on a face.")]
            public static Vector3 ClosestPointOnFace(Face3 face, Vector3 point)
            {
                // Utilities returns a pair, and only Item2, the point, is kept here;
                // OctreeOps.ClosestPointOnSurface also ranks faces by Item1.
                return Utilities.ClosestPointOnTriangle(face, point).Item2;
            }

            [Description("Returns the orientation matrix of the face. The returned matrix's axes are aligned as follows:\r\n"
            + "- X: oriented towards the binormal of the face.\r\n"
            + "- Y: oriented towards the tangent of the face.\r\n"
            + "- Z: oriented directly along the normal of the face.")]
            public static Matrix Face_Orientation(Face3 face)
            {
                var normal = face.Normal;
                // The face normal is not unit length, so it is normalized before it becomes the Z
                // row and enters the cross products.
                normal.Normalize();

                var binormal = face.Binormal;

                // normal × binormal gives a Y axis perpendicular to both, even when the binormal
                // is not exactly perpendicular to the normal; a binormal parallel to the normal
                // gives a zero vector here.
                var yAxis = VectorOps.Cross(normal, binormal);
                yAxis.Normalize();

                // Y × normal equals the binormal with its component along the normal removed, so X
                // follows the binormal, and X, Y and the normal form a right-handed orthonormal
                // set.
                var xAxis = VectorOps.Cross(yAxis, normal);
                xAxis.Normalize();

                // Rows 1 to 3 receive X, Y and the normal. Row 4 keeps the identity's zero
                // translation, which callers such as Random_Transforms_on_Mesh overwrite.
                return MatrixOps.SetMatrixRow(
                    MatrixOps.SetMatrixRow(
                        MatrixOps.SetMatrixRow(MatrixOps.MatrixIdentity(),
                        1, xAxis),
                    2, yAxis),
                3, normal);
            }
        }
    }
}
