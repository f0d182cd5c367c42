using System;
using System.Runtime.InteropServices;
using Autodesk.Geometry3D.Resources;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// P/Invoke layer on Intel Embree 3 (libembree3.so.3). One device serves every scene; it is
    /// created when first needed and released by ReleaseDevice.
    /// </summary>
    internal static class EmbreeApi
    {
        private const string Library = "libembree3.so.3";

        public const uint InvalidGeometryId = 0xFFFFFFFF;

        private const int SceneFlagDynamic = 1 << 0;
        private const int SceneFlagCompact = 1 << 1;
        private const int SceneFlagRobust = 1 << 2;
        private const int BuildQualityHigh = 2;

        public const int GeometryTypeTriangle = 0;
        public const int BufferTypeIndex = 0;
        public const int BufferTypeVertex = 1;
        public const int FormatUInt3 = 0x5003;
        public const int FormatFloat3 = 0x9003;

        /// <summary>
        /// RTCRayHit: the ray (48 bytes) followed by the hit (32 bytes); Embree wants it 16-byte
        /// aligned.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RTCRayHit
        {
            public float org_x, org_y, org_z, tnear;
            public float dir_x, dir_y, dir_z, time;
            public float tfar;
            public uint mask, id, flags;
            public float Ng_x, Ng_y, Ng_z;
            public float u, v;
            public uint primID, geomID, instID;
        }

        /// <summary>
        /// RTCIntersectContext, as rtcInitIntersectContext (an inline in the header) fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RTCIntersectContext
        {
            public int flags;
            public IntPtr filter;
            public uint instID;
        }

        [DllImport(Library)] private static extern IntPtr rtcNewDevice(string config);
        [DllImport(Library)] private static extern void rtcReleaseDevice(IntPtr device);
        [DllImport(Library)] private static extern int rtcGetDeviceError(IntPtr device);
        [DllImport(Library)] private static extern IntPtr rtcNewScene(IntPtr device);
        [DllImport(Library)] private static extern void rtcSetSceneFlags(IntPtr scene, int flags);
        [DllImport(Library)] private static extern void rtcSetSceneBuildQuality(IntPtr scene, int quality);
        [DllImport(Library)] public static extern void rtcReleaseScene(IntPtr scene);
        [DllImport(Library)] public static extern void rtcCommitScene(IntPtr scene);
        [DllImport(Library)] public static extern uint rtcAttachGeometry(IntPtr scene, IntPtr geometry);
        [DllImport(Library)] public static extern void rtcDetachGeometry(IntPtr scene, uint geomID);
        [DllImport(Library)] public static extern IntPtr rtcGetGeometry(IntPtr scene, uint geomID);
        [DllImport(Library)] private static extern IntPtr rtcNewGeometry(IntPtr device, int type);
        [DllImport(Library)] public static extern void rtcReleaseGeometry(IntPtr geometry);
        [DllImport(Library)] public static extern void rtcCommitGeometry(IntPtr geometry);
        [DllImport(Library)] public static extern void rtcEnableGeometry(IntPtr geometry);
        [DllImport(Library)] public static extern void rtcDisableGeometry(IntPtr geometry);
        [DllImport(Library)] public static extern IntPtr rtcSetNewGeometryBuffer(IntPtr geometry, int type, uint slot, int format, UIntPtr byteStride, UIntPtr itemCount);
        [DllImport(Library)] public static extern unsafe void rtcIntersect1(IntPtr scene, ref RTCIntersectContext context, RTCRayHit* rayhit);
        [DllImport(Library)] public static extern unsafe void rtcOccluded1(IntPtr scene, ref RTCIntersectContext context, RTCRayHit* ray);

        private static readonly object deviceLock = new object();
        private static IntPtr device;

        /// <summary>
        /// The shared device, created on first use.
        /// </summary>
        public static IntPtr Device
        {
            get
            {
                lock (deviceLock)
                {
                    if (device == IntPtr.Zero)
                    {
                        device = rtcNewDevice(null);
                        if (device == IntPtr.Zero)
                            CheckLastError();
                    }
                    return device;
                }
            }
        }

        /// <summary>
        /// Releases the shared device; scenes still alive keep their own reference to it.
        /// </summary>
        public static void ReleaseDevice()
        {
            lock (deviceLock)
            {
                if (device != IntPtr.Zero)
                    rtcReleaseDevice(device);
                device = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Creates a scene. Dynamic, Compact and Robust become Embree 3 scene flags and HighQuality
        /// the high build quality; Embree 3 has no scene-wide traversal flags.
        /// </summary>
        public static IntPtr NewScene(SceneFlags sceneFlags, TraversalFlags traversalFlags)
        {
            var scene = rtcNewScene(Device);
            if (scene == IntPtr.Zero)
                return scene;

            var flags = 0;
            if (sceneFlags.HasFlag(SceneFlags.Dynamic)) flags |= SceneFlagDynamic;
            if (sceneFlags.HasFlag(SceneFlags.Compact)) flags |= SceneFlagCompact;
            if (sceneFlags.HasFlag(SceneFlags.Robust)) flags |= SceneFlagRobust;
            rtcSetSceneFlags(scene, flags);
            if (sceneFlags.HasFlag(SceneFlags.HighQuality))
                rtcSetSceneBuildQuality(scene, BuildQualityHigh);
            return scene;
        }

        /// <summary>
        /// Creates a triangle geometry on the shared device, or returns zero.
        /// </summary>
        public static IntPtr NewTriangleGeometry()
        {
            return rtcNewGeometry(Device, GeometryTypeTriangle);
        }

        /// <summary>
        /// Reads the device's last error once and throws with its message; no error does nothing.
        /// </summary>
        public static void CheckLastError()
        {
            switch (rtcGetDeviceError(device))
            {
                case 0:
                    return;
                case 2:
                    throw new Exception(Resource.EmbreeInvalidArgument);
                case 3:
                    throw new Exception(Resource.EmbreeInvalidOperation);
                case 4:
                    throw new Exception(Resource.EmbreeOutOfMemory);
                case 5:
                    throw new Exception(Resource.EmbreeUnsupportedCPU);
                default:
                    throw new Exception(Resource.EmbreeUnknownError);
            }
        }
    }
}
