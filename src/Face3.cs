using System;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Three points in 3D space. They can be referred to by individually, as well as treated as a collection.
    /// </summary>
    public class Face3
    {
        /// <summary>
        /// These fields are not readonly because Intersects passes them by ref, which C# does not
        /// allow for readonly fields outside a constructor.
        /// </summary>
        public Vector3 A;

        public Vector3 B;

        public Vector3 C;
        
        public Face3(Vector3 a, Vector3 b, Vector3 c)
        {
            A = a;
            B = b;
            C = c;
        }

        public Face3(IArray<Vector3> xs)
        {
            // Exactly three points are required; items 0 to 2 become A, B and C.
            if (xs.Count != 3) throw new ArgumentException();
            A = xs[0];
            B = xs[1];
            C = xs[2];
        }

        /// <summary>
        /// All vertices are left at Vector3.Zero, so the triangle is degenerate until they are set.
        /// </summary>
        public Face3()
        {
        }

        /// <summary>
        /// Used to help find the surface normal. It is found from vertices A and B.
        /// </summary>
        public Vector3 Binormal => B - A;

        /// <summary>
        /// Used to help find the surface normal. It is found from vertices A and C.
        /// </summary>
        public Vector3 Tangent => C - A;

        /// <summary>
        /// The central point, the average of A, B, and C
        /// </summary>
        public Vector3 Midpoint => (A + B + C) / 3;

        /// <summary>
        /// Creates 3 more Face3's from one Face3. No normals are retained between triangles.
        /// </summary>
        public IArray<Face3> Subdivide
        {
            get
            {
                // The centroid is computed once so all three triangles share the same inner vertex
                // and meet along common edges.
                Vector3 mid = Midpoint;
                return ImmutableArray.Create(new[] { new Face3(A, B, mid), new Face3(B, C, mid), new Face3(C, A, mid) });
            }
        }

        /// <summary>
        /// the area of the triangle formed by A, B, and C.
        /// </summary>
        public float Area => 0.5f * Vector3.Cross(Binormal, Tangent).Length();

        /// <summary>
        /// The normal of the triangle formed by A, B, and C.
        /// </summary>
        public Vector3 Normal => Vector3.Normalize(Vector3.Cross(Binormal, Tangent));

        #region Interface

        /// <summary>
        /// Always 3.
        /// </summary>
        public int Count => 3;

        /// <summary>
        /// Access the inner vertices as if they were an array 0..2
        /// </summary>
        public Vector3 this[int n]
        {
            get
            {
                switch (n)
                {
                    case 0: return A;
                    case 1: return B;
                    case 2: return C;
                    // Only 0 to 2 are valid, the same range as Count.
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        #endregion

        #region Alternate Properties

        /// <summary>
        /// A line defined by vertices A and B.
        /// </summary>
        public Line AB => new Line(A, B);

        /// <summary>
        /// A line defined by vertices B and C.
        /// </summary>
        public Line BC => new Line(B, C);

        /// <summary>
        /// A line defined by vertices C and A.
        /// </summary>
        public Line CA => new Line(C, A);
        
        /// <summary>
        /// Creates a bounding box using vertices A, B, and C.
        /// </summary>
        public BoundingBox Box => BoundingBox.CreateFromPoints(new[] { A, B, C });

        /// <summary>
        /// A collection of all three vertices.
        /// </summary>
        public IArray<Vector3> Points => ImmutableArray.Create(new[] { A, B, C });
        
        #endregion

        #region Intersections

        /// <summary>
        /// Takes in a ray and returns the distance from the ray to the face. 
        /// </summary>
        public float? Intersects(Ray ray)
        {
            Intersects(ray, out float? distance);
            return distance;
        }

        /// <summary>
        /// Takes in a ray returns out the distance from the ray to the face.
        /// </summary>
        public void Intersects(Ray ray, out float? distance)
        {
            // B is the base vertex. v0 = C - B and v1 = A - B are the two edges, and the hit is
            // written as B + u·v0 + w·v1.
            distance = null;
            Vector3.Subtract(ref C, ref B, out Vector3 v0);
            Vector3.Subtract(ref A, ref B, out Vector3 v1);
            Vector3.Cross(ref ray.Direction, ref v1, out Vector3 v2);
            Vector3.Dot(ref v0, ref v2, out float determinant);
            // A determinant of zero means the ray is parallel to the plane or the triangle is
            // degenerate. The band is tiny, so nearly parallel rays continue.
            if (determinant > -float.Epsilon && determinant < float.Epsilon)
            {
                return;
            }
            // The inverse determinant is computed once and scales both weights and the distance.
            float inverseDeterminant = 1f / determinant;
            Vector3.Subtract(ref ray.Position, ref B, out Vector3 v3);
            Vector3.Dot(ref v3, ref v2, out float u);
            u *= inverseDeterminant;
            // u is the weight toward C and must lie in [0,1]. The bounds are inclusive, so hits on
            // edges and corners count.
            if (u < 0.0f || u > 1f)
            {
                return;
            }
            Vector3.Cross(ref v3, ref v0, out Vector3 v4);
            Vector3.Dot(ref ray.Direction, ref v4, out float w);
            w *= inverseDeterminant;


            // w is the weight toward A. u + w ≤ 1 keeps the point on the triangle's side of edge
            // CA.
            if (w < 0.0f || u + w > 1f)
            {
                return;
            }
            Vector3.Dot(ref v1, ref v4, out float t);


            // The distance is t in Position + t·Direction, measured in multiples of Direction's
            // length. A negative t lies behind the ray's position, which is no hit.
            if (t * inverseDeterminant >= 0f)
                distance = t * inverseDeterminant;
        }

        /// <summary>
        /// returns the two non-normalized vectors starting at corner 0, 1 or 2
        /// </summary>
        public Tuple<Vector3,Vector3> VectorsFromCorner(int corner)
        {
            // Each pair starts at the given corner, with the edge to the next vertex in A→B→C
            // order first and the edge to the previous vertex second.
            switch(corner)
            {
                case 0: return Tuple.Create(B - A, C - A);
                case 1: return Tuple.Create(C - B, A - B);
                case 2: return Tuple.Create(A - C, B - C);
                default: throw new ArgumentOutOfRangeException(Autodesk.Geometry3D.Resources.Resource.CornerIndexNotInRange);

            }
        }

        /// <summary>
        /// Finds the angle between the two vectors starting at the given corner
        /// </summary>
        public float AngleOfCorner(int corner)
        {
            // Corner 0 is A, 1 is B and 2 is C. Other values throw in VectorsFromCorner.
            Tuple<Vector3, Vector3> v = VectorsFromCorner(corner);
            return Utilities.AngleOfVectors(v.Item1, v.Item2);
        }


        public float? IntersectsV2(Ray ray)
        {
            IntersectsV2(ray, out float? distance);
            return distance;
        }

        public void IntersectsV2(Ray ray, out float? distance)
        {
            distance = null;
            // The plane goes through A, B and C. The ray's plane test leaves t null when there
            // is no hit.
            Plane p = new Plane(A,B,C);
            float? t;
            ray.Intersects(ref p, out t);
            if(t != null)
            {
                // Hit point = Position + t·Direction, which is then tested against the triangle.
                Vector3 point = Vector3.Add(ray.Position, Vector3.Multiply(ray.Direction, t.Value));
                if (IsPointInsideTriangle(point)) distance = t;
            }
        }

        public bool IsPointInsideTriangle(Vector3 point)
        {
            // The weights of B and C are signed areas taken along the face normal, with twice the
            // area as divisor, so they hold in any plane and for either winding. The strict
            // comparisons below mean points exactly on an edge return false.
            float alpha = Vector3.Dot(Vector3.Cross(point - A, C - A), Normal) / (2 * Area);
            float beta = Vector3.Dot(Vector3.Cross(B - A, point - A), Normal) / (2 * Area);
            return (alpha > 0 && beta > 0 && 1 - alpha - beta > 0);
        }

        #endregion
    }
}
