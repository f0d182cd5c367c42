/*
 * Wraps MonoGame's BoundingSphere for the node graph: construction from a center and radius or
 * around points, boxes and frustums, merging, and bool tests against boxes, spheres, frustums and
 * points. Each Contains test needs ContainmentType.Contains, the shape wholly inside, and each
 * ContainsOrIntersects test accepts any result except Disjoint. Spheres are passed by value, so no
 * method changes an input.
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
        [Category("Geometry - Bounding sphere")]
        public class BoundingSphereOps
        {
            /// <summary>
            /// The center and radius are stored exactly as given.
            /// </summary>
            [Description("Creates a bounding sphere.")]
            public static BoundingSphere Sphere(Vector3 center, float radius) 
            {
                return new BoundingSphere(center, radius);
            }

            [Description("Returns the center of a bounding sphere.")]
            public static Vector3 SphereCenter(BoundingSphere sphere) 
            {
                return sphere.Center;
            }

            [Description("Returns the radius of a bounding sphere.")]
            public static float SphereRadius(BoundingSphere sphere) 
            {
                return sphere.Radius;
            }

            [Description("Creates a bounding sphere from the given points.")]
            public static BoundingSphere SphereFromPoints(IArray<Vector3> points) 
            {
                // The IArray is adapted to an IEnumerable so that MonoGame's CreateFromPoints can
                // scan the points.
                return BoundingSphere.CreateFromPoints(ImmutableArray.ToEnumerable(points));
            }

            [Description("Creates a bounding sphere that contains the given box.")]
            public static BoundingSphere SphereFromBox(BoundingBox box)
            {
                // The center is the midpoint of the box and the radius is the distance from it to
                // Max: the box (0,0,0)-(2,2,2) gives center (1,1,1) and radius √3 ≈ 1.732, so
                // every corner lies on the sphere.
                return BoundingSphere.CreateFromBoundingBox(box);
            }

            [Description("Creates a bounding sphere the contains the given frustum.")]
            public static BoundingSphere SphereFromFrustum(BoundingFrustum frustum)
            {
                return BoundingSphere.CreateFromFrustum(frustum);
            }

            [Description("Creates a new bounding sphere by merging two bounding spheres.")]
            public static BoundingSphere MergeSpheres(BoundingSphere sphere1, BoundingSphere sphere2) 
            {
                // The result encloses both input spheres.
                return BoundingSphere.CreateMerged(sphere1, sphere2);
            }

            [Description("Returns true if the bounding sphere and bounding box intersect.")]
            public static bool SphereIntersectsBox(BoundingSphere sphere, BoundingBox box) 
            {
                return sphere.Intersects(box);
            }

            [Description("Returns true if the two bounding spheres intersect.")]
            public static bool SphereIntersectsSphere(BoundingSphere sphere, BoundingSphere sphere2) 
            {
                // Two spheres intersect when the distance between their centers is at most the sum
                // of their radii, so touching spheres count: centers 3 apart with radii 1 and 2
                // give true.
                return sphere.Intersects(sphere2);
            }

            [Description("Returns true if the first bounding sphere contains the second.")]
            public static bool SphereContainsSphere(BoundingSphere sphere1, BoundingSphere sphere2) 
            {
                return sphere1.Contains(sphere2) == ContainmentType.Contains;
            }

            [Description("Returns true if the bounding sphere contains the bounding box.")]
            public static bool SphereContainsBox(BoundingSphere sphere, BoundingBox box) 
            {
                return sphere.Contains(box) == ContainmentType.Contains;
            }

            [Description("Returns true if the bounding sphere contains the frustum.")]
            public static bool SphereContainsFrustum(BoundingSphere sphere, BoundingFrustum frustum) 
            {
                return sphere.Contains(frustum) == ContainmentType.Contains;
            }

            [Description("Returns true if the bounding sphere contains the point.")]
            public static bool SphereContainsPoint(BoundingSphere sphere, Vector3 point) 
            {
                // MonoGame reports a point exactly on the surface as Intersects rather than
                // Contains, so such a point fails this test but passes
                // SphereContainsOrIntersectsPoint.
                return sphere.Contains(point) == ContainmentType.Contains;
            }

            [Description("Returns true if the two bounding spheres are not disjoint.")]
            public static bool SphereContainsOrIntersectsSphere(BoundingSphere sphere1, BoundingSphere sphere2) 
            {
                // True both when the spheres overlap and when one lies wholly inside the other;
                // only separate spheres give false.
                return sphere1.Contains(sphere2) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the bounding sphere and bounding box are not disjoint.")]
            public static bool SphereContainsOrIntersectsBox(BoundingSphere sphere, BoundingBox box) 
            {
                return sphere.Contains(box) != ContainmentType.Disjoint;
            }

            [Description("Returns true if the bounding sphere and bounding frustrum are not disjoint.")]
            public static bool SphereContainsOrIntersectsFrustum(BoundingSphere sphere, BoundingFrustum frustum) 
            {
                // Unlike the other ContainsOrIntersects tests, this one asks the frustum through
                // Intersects instead of calling sphere.Contains.
                return frustum.Intersects(sphere);
            }

            [Description("Returns true if the point is inside or on the bounding sphere.")]
            public static bool SphereContainsOrIntersectsPoint(BoundingSphere sphere, Vector3 point) 
            {
                return sphere.Contains(point) != ContainmentType.Disjoint;
            }
        }
    }
}
