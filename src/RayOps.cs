/*
 * Builds and edits MonoGame rays for the node graph and tests them against boxes, planes and
 * spheres. Each test turns MonoGame's nullable hit value into a (hit, distance) tuple, which holds
 * (false, 0) on a miss.
 */
using System;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;
using ViperEngine;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Ray")]
        public class RayOps
        {
            [Description("Creates a ray from a position and direction vector.")]
            public static Ray Ray(Vector3 position, Vector3 direction)
            {
                // The direction is stored as given and is not normalized.
                return new Ray(position, direction);
            }

            [Description("Returns the position of the ray.")]
            public static Vector3 RayPosition(Ray ray) 
            {
                return ray.Position;
            }

            [Description("Returns the direction of a ray.")]
            public static Vector3 RayDirection(Ray ray) 
            {
                return ray.Direction;
            }

            [Description("Creates a copy of a ray with a new position.")]
            public static Ray SetRayPosition(Ray ray, Vector3 position)
            {
                // Ray is a struct, so this returns a new ray with the original direction and
                // leaves the input unchanged.
                return new Ray(position, ray.Direction);
            }

            [Description("Creates a copy of a ray with a new direction.")]
            public static Ray SetRayDirection(Ray ray, Vector3 direction) 
            {
                return new Ray(ray.Position, direction);
            }

            [Description("Returns a true/false value and the intersection length betwen a ray and a bounding box.")]
            public static Tuple<bool, float> RayIntersectsBox(Ray ray, BoundingBox box) 
            {
                // A null from Intersects means no hit, and checking HasValue first keeps Value
                // from throwing.
                float? intersects = ray.Intersects(box);
                if (intersects.HasValue)
                    return Tuple.Create(true, intersects.Value);
                return Tuple.Create(false, 0.0f);
            }

            [Description("Returns a true/false value and the intersection length betwen a ray and a plane.")]
            public static Tuple<bool, float> RayIntersectsPlane(Ray ray, Plane plane) 
            {
                // The value is the t of the hit point position + t·direction, so it equals the
                // distance only for a unit direction; a ray parallel to the plane or pointing away
                // from it gets null.
                float? intersects = ray.Intersects(plane);
                if (intersects.HasValue)
                    return Tuple.Create(true, intersects.Value);
                return Tuple.Create(false, 0.0f);
            }

            [Description("Returns a true/false value and the intersection length betwen a ray and a bounding sphere.")]
            public static Tuple<bool, float> RayIntersectsSphere(Ray ray, BoundingSphere sphere) 
            {
                // Uses the same mapping as the box test, so a true hit at distance 0 is told apart
                // from a miss only by Item1.
                float? intersects = ray.Intersects(sphere);
                if (intersects.HasValue)
                    return Tuple.Create(true, intersects.Value);
                return Tuple.Create(false, 0.0f);
            }
        }
    }
}
