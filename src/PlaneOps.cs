using System;
using Autodesk.Geometry3D;
using Autodesk.Geometry3D.Resources;
using Microsoft.Xna.Framework;
using ViperEngine;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Plane")]
        public class PlaneOps
        {
            /// <summary>
            /// Builds a plane that passes through the ray position with the normalized ray
            /// direction as its normal.
            /// </summary>
            [Description("Creates a plane based on a Ray's position and direction (as the plane's normal).")]
            public static Plane Plane(Ray ray) 
            {
                // Normalizing first makes the plane's D the true signed distance.
                Vector3 normalized = Vector3.Normalize(ray.Direction);

                // Casts back along the normal to the plane through the origin; the hit distance
                // is the plane's distance from the origin.
                float? intersects = new Ray(ray.Position, normalized * -1.0f).Intersects(new Plane(normalized, 0.0f));
                // The cast only hits when the origin lies on the far side, so a miss casts along
                // the normal instead; the normal is kept and the distance is negative.
                if (!intersects.HasValue)
                {
                    intersects = -new Ray(ray.Position, normalized).Intersects(new Plane(normalized, 0.0f));
                    // A position on the origin plane already hits at 0 above, so D is 0; only
                    // when neither direction hits does it throw instead of returning a plane.
                    if (!intersects.HasValue)
                        throw new ViperInvalidArgumentException(string.Format(Resource.UnableToConstructPlane, ray));
                }

                // MonoGame reads a plane as n.p + D = 0, so D is minus that distance.
                return new Plane(normalized, -intersects.Value);
            }

            [Description("Creates a plane based on a position and direction (as the plane's normal).")]
            public static Plane PlaneFromPositionDirection(Vector3 position, Vector3 direction) 
            {
                return Plane(new Ray(position, direction));
            }

            /// <summary>
            /// Returns the normal as stored, so it may not be unit length.
            /// </summary>
            [Description("Returns the normal vector of a plane, which is not necessarily a unit vector.")]
            public static Vector3 PlaneNormal(Plane plane) 
            {
                return plane.Normal;
            }

            /// <summary>
            /// Returned as stored; it is only a true distance when the normal has unit length.
            /// </summary>
            [Description("The negative distance of a plane to the origin along the normal.")]
            public static float PlaneD(Plane plane) 
            {
                return plane.D;
            }

            /// <summary>
            /// This value is a signed distance only when the normal has unit length.
            /// </summary>
            [Description("The dot product of a specified Vector3 and the normal vector of this Plane plus the D constant value of the plane.")]
            public static float DotCoordinate(Plane plane, Vector3 vector)
            {
                return plane.DotCoordinate(vector);
            }

            [Description("Returns a copy of the plane with the normal of unit length.")]
            public static Plane NormalizePlane(Plane plane)
            {
                return Microsoft.Xna.Framework.Plane.Normalize(plane);
            }

            [Description("Returns true if the plane intersects the box.")]
            public static bool PlaneIntersectsBox(Plane plane, BoundingBox box) 
            {
                return plane.Intersects(box) == PlaneIntersectionType.Intersecting;
            }

            [Description("Returns true if the plane does not intersect the box and the box is in the negative half-space of the plane.")]
            public static bool PlaneInFrontOfBox(Plane plane, BoundingBox box) 
            {
                // MonoGame's Back is a box wholly on the negative side of the plane.
                return plane.Intersects(box) == PlaneIntersectionType.Back;
            }

            [Description("Returns true if the plane does not intersect the box and the box is in the positive half-space of the plane.")]
            public static bool PlaneBehindBox(Plane plane, BoundingBox box) 
            {
                return plane.Intersects(box) == PlaneIntersectionType.Front;
            }

            [Description("Returns true if the plane intersects the sphere.")]
            public static bool PlaneIntersectsSphere(Plane plane, BoundingSphere sphere) 
            {
                return plane.Intersects(sphere) == PlaneIntersectionType.Intersecting;
            }

            [Description("Returns true if the plane does not intersect the sphere and the sphere is in the negative half-space of the plane.")]
            public static bool PlaneInFrontOfSphere(Plane plane, BoundingSphere sphere) 
            {
                return plane.Intersects(sphere) == PlaneIntersectionType.Back;
            }

            [Description("Returns true if the plane does not intersect the sphere and the sphere is in the positive half-space of the plane.")]
            public static bool PlaneBehindSphere(Plane plane, BoundingSphere sphere) 
            {
                return plane.Intersects(sphere) == PlaneIntersectionType.Front;
            }

            [Description("Given a plane and a point, returns the closest point on the plane.")]
            public static Vector3 PlaneClosestPoint(Plane plane, Vector3 point) 
            {
                return Utilities.ClosestPointOnPlane(ref plane, ref point);
            }

            [Description("Returns the distance between a plane and a point")]
            public static float PointPlaneDistance(Plane plane, Vector3 point) 
            {
                return Utilities.DistanceFromPointToPlane(ref plane, ref point);
            }
        }
    }
}
