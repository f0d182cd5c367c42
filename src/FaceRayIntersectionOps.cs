/*
 * Runs ray casting against meshes through the static EmbreeApiWrapper.Instance, a wrapper around
 * the Embree ray-tracing library. A scene is created first. Meshes are then added to it, and each
 * addition returns an int id that the enable, disable, update and delete calls take. The scene is
 * then queried with one ray or many, and each RayTraceIntersection result is read through the
 * plain accessors. The methods marked Impure call into the wrapper, while the accessors only
 * return fields of the result.
 */
using System;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;
using Autodesk.Geometry3D.Resources;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;
using Autodesk.Sequences;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Ray")]
        public class FaceRayIntersectionOps
        {
            [Impure]
            [Description("Creates an Embree scene object. ")]
            public static RayTraceScene RayTraceScene(bool staticOrDynamic)
            {
                // The flag is passed to the wrapper unchanged.
                return EmbreeApiWrapper.Instance.CreateRayTraceScene(staticOrDynamic);
            }

            [Impure]
            [Description("Creates and adds a geometry to an Embree scene for the provided TriMesh instance. ")]
            public static Tuple<RayTraceScene, int> RayTraceAddGeometry(RayTraceScene scene, TriMesh mesh)
            {
                // Keep the returned int: it is the geometryId that the enable, disable, update and
                // delete calls take, and it matches what RayTraceGeometryId reports for a hit on
                // this mesh.
                return EmbreeApiWrapper.Instance.AddGeometry(scene, mesh);
            }

            [Impure]
            [Description("Enables  an existing and enabled geometry inside a dynamic scene. ")]
            public static Tuple<RayTraceScene, int> RayTraceEnableGeometry(RayTraceScene scene, int geometryId)
            {
                return EmbreeApiWrapper.Instance.EnableGeometry(scene, geometryId);
            }

            [Impure]
            [Description("Disables an existing and enabled geometry inside a dynamic scene. ")]
            public static Tuple<RayTraceScene, int> RayTraceDisableGeometry(RayTraceScene scene, int geometryId)
            {
                return EmbreeApiWrapper.Instance.DisableGeometry(scene, geometryId);
            }

            [Impure]
            [Description("Updates an existing and enabled geometry inside a dynamic scene. ")]
            public static Tuple<RayTraceScene, int> RayTraceUpdateGeometry(RayTraceScene scene, int geometryId, TriMesh mesh)
            {
                // Returns the same scene and id pair shape as RayTraceAddGeometry, so the result
                // can feed further geometry calls.
                return EmbreeApiWrapper.Instance.UpdateGeometry(scene, geometryId, mesh);
            }

            [Impure]
            [Description("Deletes an existing geometry from a dynamic scene. ")]
            public static RayTraceScene RayTraceDeleteGeometry(RayTraceScene scene, int geometryId)
            {
                return EmbreeApiWrapper.Instance.DeleteGeometry(scene, geometryId);
            }

            [Description("Gets the distance from the ray position to the Ray/TriMesh intersection. ")]
            public static float RayTraceDistance(RayTraceIntersection data)
            {
                return data.Distance;
            }

            [Description("Gets the barycentric UV at the Ray/TriMesh intersection. This could be used to calculate a precise position/UV/color of the hit point: (1.0f - RayTraceUV.X - RayTraceUV.Y)*Vertex0 + RayTraceUV.X*Vertex1 + RayTraceUV.Y*Vertex2")]
            public static Vector3 RayTraceUV(RayTraceIntersection data)
            {
                // Worked example for the weights in the Description: UV = (0.2, 0.3) gives 0.5 on
                // Vertex0, 0.2 on Vertex1 and 0.3 on Vertex2.
                return data.UV;
            }

            [Description("Checks if there is an Ray/TriMesh intersection. ")]
            public static bool RayTraceHit(RayTraceIntersection data)
            {
                // IsValidHit separates a real hit from a miss. The other accessors return their
                // fields either way.
                return data.IsValidHit;
            }

            [Description("Gets the normal at the point of Ray/TriMesh intersection. ")]
            public static Vector3 RayTraceNormal(RayTraceIntersection data)
            {
                return data.Normal;
            }

            [Description("Gets the face id with which the ray might have intersected. ")]
            public static int RayTraceFaceId(RayTraceIntersection data)
            {
                return data.FaceId;
            }

            [Description("Gets the index of the ray trace scene geometry with which the ray might have intersected.")]
            public static int RayTraceGeometryId(RayTraceIntersection data)
            {
                return data.GeometryId;
            }

            [Description("Gets the position of the Ray/TriMesh intersection. ")]
            public static Vector3 RayTraceCoordinates(RayTraceIntersection data)
            {
                return data.HitCoordinates;
            }

            [Impure]
            [Description("Finds the closest face in the mesh intersecting with the given ray. ")]
            public static RayTraceIntersection RayTraceFaceIntersection(RayTraceScene scene, Ray ray)
            {
                // The single ray is wrapped in a one-element array so that the batch helper can be
                // reused, and entry 0 of the helper's result is the answer for that ray.
                IArray<Ray> inputRays = ImmutableArray.Create<Ray>(ray);
                return Utilities.FaceRayIntersectionsHelper(scene, inputRays)[0];
            }

            [Impure]
            [Description("For each ray, finds the closest face in the mesh intersecting with it.")]
            public static IArray<RayTraceIntersection> RayTraceFaceIntersections(RayTraceScene scene, IArray<Ray> rays)
            {
                // RayTraceFaceIntersection reads entry 0 for its single ray, so each entry answers
                // the ray at the same position in rays.
                return Utilities.FaceRayIntersectionsHelper(scene, rays);
            }

            [Impure]
            [Description("Tests if any of the mesh's faces intersects with the given ray.")]
            public static bool RayTraceGeometryOccluded(RayTraceScene scene, Ray ray)
            {
                // Uses the same one-element wrapping as RayTraceFaceIntersection, with the
                // occlusion helper giving one bool per ray.
                IArray<Ray> inputRays = ImmutableArray.Create<Ray>(ray);
                return Utilities.RayFacesOccludedHelper(scene, inputRays)[0];
            }

            [Impure]
            [Description("Finds all the mesh's faces intersecting with the given ray. ")]
            public static IArray<RayTraceIntersection> RayTraceAllIntersectingFaces(RayTraceScene scene, Ray ray)
            {
                // Unlike the other queries, this one takes a single ray directly and returns an
                // array of hits, which may be of any length, including empty.
                return Utilities.RayAllIntersectingFacesHelper(scene, ray);
            }
        }
    }
}
