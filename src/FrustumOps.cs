/*
 * Wraps MonoGame's BoundingFrustum for the node graph: building it from a view-projection matrix,
 * reading its six planes, its matrix and its eight corners, and testing boxes, spheres and points
 * against it. The Contains tests need ContainmentType.Contains, with the shape wholly inside all
 * six planes. The ContainsOrIntersects tests accept any result except Disjoint.
 * FrustumIntersectsBox and FrustumIntersectsSphere call Intersects instead of Contains.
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
        [Category("Geometry - Bounding frustum")]
        public class FrustumOps
        {
            [Description("Creates a Frustum from the product of a view matrix and a projection matrix.")]
            public static BoundingFrustum Frustum(Matrix matrix) 
            {
                // Pass view * projection in that order, since MonoGame's row-vector matrices apply
                // the left factor first; the planes and corners are derived from this combined
                // matrix.
                return new BoundingFrustum(matrix);
            }

            [Description("Returns the bottom bounding plane of a frustum.")]
            public static Plane FrustumBottomPlane(BoundingFrustum frustum) 
            {
                // Plane is a struct, so changing the returned value does not change the frustum;
                // the same holds for the other five plane getters.
                return frustum.Bottom;
            }

            [Description("Returns the left bounding plane of a frustum.")]
            public static Plane FrustumLeftPlane(BoundingFrustum frustum) 
            {
                return frustum.Left;
            }

            [Description("Returns the near bounding plane of a frustum.")]
            public static Plane FrustumNearPlane(BoundingFrustum frustum)
            {
                return frustum.Near;
            }

            [Description("Returns the right bounding plane of a frustum.")]
            public static Plane FrustumRightPlane(BoundingFrustum frustum) 
            {
                return frustum.Right;
            }

            [Description("Returns the top bounding plane of a frustum.")]
            public static Plane FrustumTopPlane(BoundingFrustum frustum) 
            {
                return frustum.Top;
            }

            [Description("Returns the far bounding plane of a frustum.")]
            public static Plane FrustumFarPlane(BoundingFrustum frustum)
            {
                return frustum.Far;
            }

            [Description("Returns a matrix that describes the frustum.")]
            public static Matrix FrustumMatrix(BoundingFrustum frustum) 
            {
                // Returns the matrix that the frustum was built from in Frustum.
                return frustum.Matrix;
            }

            [Description("Returns true if the frustum contains the bounding box.")]
            public static bool FrustumContainsBox(BoundingFrustum frustum, BoundingBox box) 
            {
                // A box that crosses any one of the six planes is classified as Intersects, not
                // Contains, so this test returns false for it.
                return frustum.Contains(box) == ContainmentType.Contains;
            }

            [Description("Returns true if the frustum contains the bounding sphere.")]
            public static bool FrustumContainsSphere(BoundingFrustum frustum, BoundingSphere sphere) 
            {
                // A sphere must lie inside all six planes to count here; overlapping one of them
                // is not enough.
                return frustum.Contains(sphere) == ContainmentType.Contains;
            }
            
            [Description("Returns true if the frustum contains the point.")]
            public static bool FrustumContainsPoint(BoundingFrustum frustum, Vector3 point) 
            {
                return frustum.Contains(point) == ContainmentType.Contains;
            }

            [Description("Returns true if the frustum and the bounding box are not disjoint.")]
            public static bool FrustumContainsOrIntersectsBox(BoundingFrustum frustum, BoundingBox box) 
            {
                // True for a box that lies wholly or partly inside the frustum; only a box
                // entirely outside gives false.
                return frustum.Contains(box) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the frustum and bounding sphere are not disjoint.")]
            public static bool FrustumContainsOrIntersectsSphere(BoundingFrustum frustum, BoundingSphere sphere) 
            {
                return frustum.Contains(sphere) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the frustum and point are not disjoint.")]
            public static bool FrustumContainsOrIntersectsPoint(BoundingFrustum frustum, Vector3 point) 
            {
                return frustum.Contains(point) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the frustum intersects the bounding box.")]
            public static bool FrustumIntersectsBox(BoundingFrustum frustum, BoundingBox box) 
            {
                return frustum.Intersects(box);
            }

            [Description("Returns true if the frustum intersects the sphere.")]
            public static bool FrustumIntersectsSphere(BoundingFrustum frustum, BoundingSphere sphere) 
            {
                return frustum.Intersects(sphere);
            }

            [Description("Returns the frustum corner points as an array.")]
            public static IArray<Vector3> FrustumCorners(BoundingFrustum frustum) 
            {
                // GetCorners yields the eight corners of the frustum, which are wrapped here as an
                // IArray.
                return ImmutableArray.ToIArray(frustum.GetCorners());
            }
        }
    }
}
