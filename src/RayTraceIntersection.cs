using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// The result of one ray query on a RayTraceScene. The ray's direction is normalized, so
    /// raySegmentFar is a distance in world units.
    /// </summary>
    public class RayTraceIntersection
    {
        /// <summary>
        /// The ray that was traced, with its direction normalized.
        /// </summary>
        public readonly Ray Ray;

        /// <summary>
        /// The end of the ray segment: the hit's distance along the ray, or infinity on a miss.
        /// </summary>
        public readonly float raySegmentFar;

        /// <summary>
        /// The id of the geometry hit, -1 on a miss.
        /// </summary>
        public readonly int GeometryId;

        /// <summary>
        /// The index of the triangle hit in its mesh.
        /// </summary>
        public readonly int FaceId;

        private readonly Vector3 geometryNormal;
        private readonly float u, v;

        public RayTraceIntersection(Ray ray, float segmentFar, int geometryId, int faceId, Vector3 geometryNormal, float u, float v)
        {
            Ray = ray;
            raySegmentFar = segmentFar;
            GeometryId = geometryId;
            FaceId = faceId;
            this.geometryNormal = geometryNormal;
            this.u = u;
            this.v = v;
        }

        public bool IsValidHit => GeometryId != -1;

        public float Distance { get; private set; }

        /// <summary>
        /// Barycentric u and v as X and Y.
        /// </summary>
        public Vector3 UV { get; private set; }

        public Vector3 Normal { get; private set; }

        public Vector3 HitCoordinates { get; private set; }

        /// <summary>
        /// Fills the members derived from the hit: distance, UV, unit normal and hit position.
        /// </summary>
        public void UpdateData()
        {
            if (!IsValidHit) return;
            Distance = raySegmentFar;
            UV = new Vector3(u, v, 0);
            Normal = Vector3.Normalize(geometryNormal);
            HitCoordinates = Ray.Position + Ray.Direction * raySegmentFar;
        }
    }
}
