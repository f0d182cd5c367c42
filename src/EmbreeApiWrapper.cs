/*
 * Wraps Embree scenes for the ray-tracing operators, with the device shared through EmbreeApi.
 * AddGeometry builds a triangle geometry from a mesh, copies its buffers in, attaches it, commits
 * the scene and records the Embree id in the RayTraceScene. Enable, Disable, Update and Delete go
 * through GetDynamicGeometry, so they need a dynamic scene and a recorded id, and each commits the
 * scene so later queries see the change. Intersects and Occludes share Query, which fills one
 * aligned ray-hit record per call.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// The shared entry point of the ray-tracing operators: scenes, their geometries and ray
    /// queries, on Embree 3.
    /// </summary>
    public sealed class EmbreeApiWrapper
    {
        /// <summary>
        /// The only instance; the private constructor keeps any other from being made.
        /// </summary>
        public static EmbreeApiWrapper Instance { get; } = new EmbreeApiWrapper();

        private EmbreeApiWrapper()
        {
        }

        /// <summary>
        /// Creates the Embree device, if there is none.
        /// </summary>
        public void InitEmbreeUsage()
        {
            // Reading the property is what creates the device; the value itself is discarded.
            _ = EmbreeApi.Device;
        }

        /// <summary>
        /// Releases the Embree device; the next scene creates a new one.
        /// </summary>
        public void EndEmbreeUsage()
        {
            EmbreeApi.ReleaseDevice();
        }

        /// <summary>
        /// true creates a static scene, false a dynamic one.
        /// </summary>
        public RayTraceScene CreateRayTraceScene(bool isStatic)
        {
            return new RayTraceScene(isStatic);
        }

        /// <summary>
        /// Attaches the mesh's vertices and triangles to the scene and commits it.
        /// </summary>
        public Tuple<RayTraceScene, int> AddGeometry(RayTraceScene scene, TriMesh mesh)
        {
            CheckScene(scene);
            // This goes through EmbreeApi.Device, so after EndEmbreeUsage it creates a new device.
            var geometry = EmbreeApi.NewTriangleGeometry();
            if (geometry == IntPtr.Zero)
                throw new InvalidEmbreeGeometryException();
            SetBuffers(geometry, mesh);
            var id = EmbreeApi.rtcAttachGeometry(scene.SceneIntPtr, geometry);
            // Embree's attach gives the scene its own reference, so this handle is released at
            // once; it is also released before the id check, so a failed attach does not keep it.
            EmbreeApi.rtcReleaseGeometry(geometry);
            if (id == EmbreeApi.InvalidGeometryId)
                throw new InvalidEmbreeGeometryException();
            // The commit rebuilds the scene so rays can hit the new geometry, and CheckLastError
            // turns any build error into an exception.
            EmbreeApi.rtcCommitScene(scene.SceneIntPtr);
            EmbreeApi.CheckLastError();
            return Tuple.Create(scene, scene.AddGeometry((int)id));
        }

        public Tuple<RayTraceScene, int> EnableGeometry(RayTraceScene scene, int geometryId)
        {
            // The geometry lookup throws for a static scene or an unknown id before Embree is
            // called, and the commit makes the change visible to queries.
            EmbreeApi.rtcEnableGeometry(GetDynamicGeometry(scene, geometryId));
            EmbreeApi.rtcCommitScene(scene.SceneIntPtr);
            scene.UpdateGeometryState(geometryId, true);
            return Tuple.Create(scene, geometryId);
        }

        public Tuple<RayTraceScene, int> DisableGeometry(RayTraceScene scene, int geometryId)
        {
            EmbreeApi.rtcDisableGeometry(GetDynamicGeometry(scene, geometryId));
            EmbreeApi.rtcCommitScene(scene.SceneIntPtr);
            scene.UpdateGeometryState(geometryId, false);
            return Tuple.Create(scene, geometryId);
        }

        /// <summary>
        /// Replaces the geometry's vertices and triangles with the mesh's.
        /// </summary>
        public Tuple<RayTraceScene, int> UpdateGeometry(RayTraceScene scene, int geometryId, TriMesh mesh)
        {
            // New buffers are made with the mesh's own counts, so the new mesh may differ in size
            // from the old one.
            SetBuffers(GetDynamicGeometry(scene, geometryId), mesh);
            EmbreeApi.rtcCommitScene(scene.SceneIntPtr);
            EmbreeApi.CheckLastError();
            return Tuple.Create(scene, geometryId);
        }

        public RayTraceScene DeleteGeometry(RayTraceScene scene, int geometryId)
        {
            // Called only for its checks; the geometry pointer it returns is not needed for a
            // detach.
            GetDynamicGeometry(scene, geometryId);
            EmbreeApi.rtcDetachGeometry(scene.SceneIntPtr, (uint)geometryId);
            EmbreeApi.rtcCommitScene(scene.SceneIntPtr);
            scene.DeleteGeometry(geometryId);
            return scene;
        }

        public void DestroyScene(RayTraceScene scene)
        {
            CheckScene(scene);
            EmbreeApi.rtcReleaseScene(scene.SceneIntPtr);
        }

        /// <summary>
        /// The nearest hit along the ray at a distance of at least tnear.
        /// </summary>
        public static RayTraceIntersection Intersects(IntPtr scene, Ray ray, float tnear = 0)
        {
            return Query(scene, ray, false, tnear);
        }

        /// <summary>
        /// Whether anything blocks the ray: GeometryId 0 if so, -1 if not.
        /// </summary>
        public static RayTraceIntersection Occludes(IntPtr scene, Ray ray)
        {
            return Query(scene, ray, true);
        }

        private static unsafe RayTraceIntersection Query(IntPtr scene, Ray ray, bool occlusion, float tnear = 0)
        {
            // Ray is a struct, so only this copy is changed. A normalised direction makes tfar a
            // distance in world units: (0,0,-10) becomes (0,0,-1), and a hit 4.5 units away gives
            // tfar 4.5.
            ray.Direction = Vector3.Normalize(ray.Direction);
            var context = new EmbreeApi.RTCIntersectContext { flags = 0, filter = IntPtr.Zero, instID = EmbreeApi.InvalidGeometryId };
            var rayHit = (EmbreeApi.RTCRayHit*)NativeMemory.AlignedAlloc((nuint)sizeof(EmbreeApi.RTCRayHit), 16);
            // tfar at infinity leaves the range open, the full mask tests every geometry, and the
            // invalid geomID stands for a miss until Embree writes a hit. The memory is freed in
            // finally on every return.
            try
            {
                *rayHit = new EmbreeApi.RTCRayHit
                {
                    org_x = ray.Position.X, org_y = ray.Position.Y, org_z = ray.Position.Z,
                    dir_x = ray.Direction.X, dir_y = ray.Direction.Y, dir_z = ray.Direction.Z,
                    tnear = tnear, tfar = float.PositiveInfinity, mask = 0xFFFFFFFF,
                    geomID = EmbreeApi.InvalidGeometryId, instID = EmbreeApi.InvalidGeometryId,
                };
                if (occlusion)
                {
                    EmbreeApi.rtcOccluded1(scene, ref context, rayHit);
                    // Embree reports occlusion by setting tfar to negative infinity; otherwise
                    // tfar stays at positive infinity.
                    return new RayTraceIntersection(ray, rayHit->tfar, float.IsNegativeInfinity(rayHit->tfar) ? 0 : -1, -1, Vector3.Zero, 0, 0);
                }
                EmbreeApi.rtcIntersect1(scene, ref context, rayHit);
                // On a miss geomID keeps the invalid value, so both ids become -1, and the
                // distance is positive infinity. The normal is Embree's geometric normal, which is
                // not normalised.
                var hit = rayHit->geomID != EmbreeApi.InvalidGeometryId;
                return new RayTraceIntersection(ray, rayHit->tfar, hit ? (int)rayHit->geomID : -1, hit ? (int)rayHit->primID : -1,
                    new Vector3(rayHit->Ng_x, rayHit->Ng_y, rayHit->Ng_z), rayHit->u, rayHit->v);
            }
            finally
            {
                NativeMemory.AlignedFree(rayHit);
            }
        }

        private static void CheckScene(RayTraceScene scene)
        {
            if (scene == null || scene.SceneIntPtr == IntPtr.Zero)
                throw new InvalidEmbreeSceneException();
        }

        /// <summary>
        /// The geometry with that id in a dynamic scene; a static scene cannot be changed.
        /// </summary>
        private static IntPtr GetDynamicGeometry(RayTraceScene scene, int geometryId)
        {
            CheckScene(scene);
            if (scene.IsStatic)
                throw new NotDynamicEmbreeSceneException();
            // Only ids recorded in the scene's list reach Embree.
            if (!scene.GeometryIdList.Contains(geometryId))
                throw new InvalidEmbreeGeometryException();
            return EmbreeApi.rtcGetGeometry(scene.SceneIntPtr, (uint)geometryId);
        }

        /// <summary>
        /// Copies the mesh's vertices and triangle indices into new buffers of the geometry and
        /// commits it.
        /// </summary>
        private static unsafe void SetBuffers(IntPtr geometry, TriMesh mesh)
        {
            // Each vertex item is three 4-byte floats (12 bytes) and each index item three 4-byte
            // uints, one per triangle.
            var vertices = (float*)EmbreeApi.rtcSetNewGeometryBuffer(geometry, EmbreeApi.BufferTypeVertex, 0, EmbreeApi.FormatFloat3, 12, (nuint)mesh.NumVertices);
            var indices = (uint*)EmbreeApi.rtcSetNewGeometryBuffer(geometry, EmbreeApi.BufferTypeIndex, 0, EmbreeApi.FormatUInt3, 12, (nuint)mesh.NumFaces);
            if (vertices == null || indices == null)
                throw new InvalidEmbreeGeometryException();
            for (var i = 0; i < mesh.NumVertices; i++)
            {
                var v = mesh.Vertices[i];
                vertices[i * 3] = v.X;
                vertices[i * 3 + 1] = v.Y;
                vertices[i * 3 + 2] = v.Z;
            }
            // The flat index list maps straight onto the triangle items: face 1's three corners
            // land in indices[3] to indices[5].
            for (var i = 0; i < mesh.Indices.Count; i++)
                indices[i] = (uint)mesh.Indices[i];
            // The geometry is committed here, but the scene still needs its own commit afterwards.
            EmbreeApi.rtcCommitGeometry(geometry);
        }
    }
}
