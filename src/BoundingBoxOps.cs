/*
 * Wraps MonoGame's axis-aligned BoundingBox for the node graph: construction, reading the extents
 * and corners, merging, and bool tests against boxes, spheres, frustums and points. The Contains
 * tests need ContainmentType.Contains, meaning the other shape lies wholly inside, while the
 * ContainsOrIntersects tests accept any result except Disjoint, so partial overlap also counts.
 * The frustum containment test works differently, checking the frustum's corners one by one. Boxes
 * are passed by value, so no method changes its inputs.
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
        [Category("Geometry - Bounding box")]
        public class BoundingBoxOps
        {
            /// <summary>
            /// min and max are stored as given and are not reordered, so callers pass the smaller
            /// coordinate on each axis as min.
            /// </summary>
            [Description("Creates a bounding box given the extents as vectors.")]
            public static BoundingBox Box(Vector3 min, Vector3 max) 
            {
                return new BoundingBox(min, max);
            }

            [Description("The minimum point contained by the bounding box.")]
            public static Vector3 BoxMin(BoundingBox box) 
            {
                return box.Min;
            }

            [Description("The maximum point contained by the bounding box.")]
            public static Vector3 BoxMax(BoundingBox box) 
            {
                return box.Max;
            }

            /// <summary>
            /// GetCorners yields the eight corners of the box, which are wrapped here as an IArray.
            /// </summary>
            [Description("An array containing the eight corners of a bounding box.")]
            public static IArray<Vector3> BoxCorners(BoundingBox box) 
            {
                return ImmutableArray.ToIArray<Vector3>(box.GetCorners());
            }

            /// <summary>
            /// The merged box takes the per-axis minimum of the two Min values and the maximum of
            /// the two Max values: (0,0,0)-(1,1,1) and (2,0,0)-(3,1,1) merge to (0,0,0)-(3,1,1),
            /// which also covers the gap between them.
            /// </summary>
            [Description("Creates a bounding box that minimally contains the two bounding boxes.")]
            public static BoundingBox MergeBoxes(BoundingBox box1, BoundingBox box2) 
            {
                return BoundingBox.CreateMerged(box1, box2);
            }

            /// <summary>
            /// The result spans center ± radius on each axis: a sphere at (1,2,3) with radius 2
            /// gives the box (-1,0,1)-(3,4,5).
            /// </summary>
            [Description("Creates a bounding box that minimally contains the bounding sphere.")]
            public static BoundingBox BoxFromSphere(BoundingSphere sphere) 
            {
                return BoundingBox.CreateFromSphere(sphere);
            }

            /// <summary>
            /// The IArray is adapted to an IEnumerable for MonoGame's CreateFromPoints, which takes
            /// the per-axis minimum and maximum over all the points.
            /// </summary>
            [Description("Creates a bounding box that contains all of the specified points.")]
            public static BoundingBox BoxFromPoints(IArray<Vector3> points) 
            {
                return BoundingBox.CreateFromPoints(ImmutableArray.ToEnumerable(points));
            }

            [Description("Returns true if the first box completely contains the second.")]
            public static bool BoxContainsBox(BoundingBox box1, BoundingBox box2) 
            {
                return box1.Contains(box2) == ContainmentType.Contains;
            }

            [Description("Returns true if the bounding box completely contains the bounding sphere.")]
            public static bool BoxContainsSphere(BoundingBox box, BoundingSphere sphere) 
            {
                return box.Contains(sphere) == ContainmentType.Contains;
            }

            [Description("Returns true if the bounding box completely contains the bounding frustum.")]
            public static bool BoxContainsFrustum(BoundingBox box, BoundingFrustum frustum) 
            {
                // All eight corners inside or on the box, as BoxContainsBox counts a shared face.
                return Array.TrueForAll(frustum.GetCorners(), corner => box.Contains(corner) != ContainmentType.Disjoint);
            }

            /// <summary>
            /// Differs from BoxContainsOrIntersectsPoint only when MonoGame classifies the point as
            /// Intersects rather than Contains or Disjoint.
            /// </summary>
            [Description("Returns true if the bounding box completely contains the point.")]
            public static bool BoxContainsPoint(BoundingBox box, Vector3 point) 
            {
                return box.Contains(point) == ContainmentType.Contains;
            }

            /// <summary>
            /// True when one box lies inside the other or when they overlap; only a pair that is
            /// fully separate gives false.
            /// </summary>
            [Description("Returns true if the two bounding boxes are not disjoint.")]
            public static bool BoxContainsOrIntersectsBox(BoundingBox box1, BoundingBox box2) 
            {
                return box1.Contains(box2) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the bounding box and bounding sphere are not disjoint.")]
            public static bool BoxContainsOrIntersectsSphere(BoundingBox box, BoundingSphere sphere) 
            {
                return box.Contains(sphere) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the bounding box and bounding frustum are not disjoint.")]
            public static bool BoxContainsOrIntersectsFrustum(BoundingBox box, BoundingFrustum frustum) 
            {
                // This test and BoxIntersectsFrustum both call box.Intersects(frustum), so the two
                // always return the same value.
                return box.Intersects(frustum);
            }

            [Description("Returns true if the bounding box and point are not disjoint.")]
            public static bool BoxContainsOrIntersectsPoint(BoundingBox box, Vector3 point) 
            {
                return box.Contains(point) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the bounding boxes intersect.")]
            public static bool BoxIntersectsBox(BoundingBox box1, BoundingBox box2) 
            {
                return box1.Intersects(box2);
            }

            [Description("Returns true if the bounding box and bounding sphere intersect.")]
            public static bool BoxIntersectsSphere(BoundingBox box, BoundingSphere sphere) 
            {
                return box.Intersects(sphere);
            }

            [Description("Returns true if the bounding box and bounding frustum intersect.")]
            public static bool BoxIntersectsFrustum(BoundingBox box, BoundingFrustum frustum) 
            {
                return box.Intersects(frustum);
            }
        }
    }
}
