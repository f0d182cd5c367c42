using System;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Four points in 3D space. They can be referred to individually, as well as treated as a collection.
    /// </summary>
    public class Face4 : IArray<Vector3>
    {
        /// <summary>
        /// first point
        /// </summary>
        public readonly Vector3 A;

        /// <summary>
        /// second point
        /// </summary>
        public readonly Vector3 B;

        /// <summary>
        /// third point
        /// </summary>
        public readonly Vector3 C;

        /// <summary>
        /// fourth point
        /// </summary>
        public readonly Vector3 D;

        /// <summary>
        /// create a quad from 4 points
        /// </summary>
        public Face4(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }
        
        /// <summary>
        /// create a quad from a collection of points
        /// </summary>
        public Face4(IArray<Vector3> xs)
        {
            // Exactly four points are required; items 0 to 3 become A, B, C and D in that order.
            if (xs.Count != 4) throw new ArgumentException();
            A = xs[0];
            B = xs[1];
            C = xs[2];
            D = xs[3];
        }

        /// <summary>
        /// the central point, the average of all four points
        /// </summary>
        public Vector3 Mid => (A + B + C + D) / 4;

        /// <summary>
        /// The four edges run A→B→C→D and DA closes the loop, so the edge midpoints used by the
        /// subdivision quads sit on the real sides of the quad.
        /// </summary>
        public Line AB => new Line(A, B);

        public Line BC => new Line(B, C);

        public Line CD => new Line(C, D);

        public Line DA => new Line(D, A);

        /// <summary>
        /// One of the newly constructed quad from a subdivision op.
        /// </summary>
        public Face4 QuadA => new Face4(A, AB.Mid, Mid, DA.Mid);

        /// <summary>
        /// One of the newly constructed quad from a subdivision op.
        /// </summary>
        public Face4 QuadB => new Face4(AB.Mid, B, BC.Mid, Mid);

        /// <summary>
        /// One of the newly constructed quad from a subdivision op.
        /// </summary>
        public Face4 QuadC => new Face4(Mid, BC.Mid, C, CD.Mid);

        /// <summary>
        /// One of the newly constructed quad from a subdivision op.
        /// </summary>
        public Face4 QuadD => new Face4(DA.Mid, Mid, CD.Mid, D);

        /// <summary>
        /// Creates 4 more Face4's from one Face4. 
        /// </summary>
        public IArray<Face4> SubdivideFaces()
        {
            // Each child keeps one original corner, the two edge midpoints next to it and the
            // centre, in the parent's winding order. QuadA to QuadD follow corners A to D.
            return ImmutableArray.Create(new[] { QuadA, QuadB, QuadC, QuadD });
        }

        /// <summary>
        /// Operates the same way as SubdivideFaces, however, it outputs 4 Face3's that are each one of the triangulated faces.
        /// Note that the output does not retain normals per triangle.
        /// </summary>
        public IArray<Face3> Triangulate()
        {
            // A fan around Mid with one triangle per edge, each wound in the parent's A→B→C→D
            // order. It works the same when the four points are not coplanar.
            return ImmutableArray.Create(new[]
                {new Face3(A, B, Mid), new Face3(B, C, Mid), new Face3(C, D, Mid), new Face3(D, A, Mid)});
        }
        
        /// <summary>
        /// scale the points up or down by an amount.
        /// </summary>
        public Face4 Scale(float f)
        {
            // Scaling is about the origin, not about Mid: Unit scaled by 2 has corners at ±1.
            // Select always yields four points, so the constructor's count check passes.
            return new Face4(this.Select(x => x * f));
        }

        #region Interface

        /// <summary>
        /// These members are explicit, so they are reachable only through an IArray reference.
        /// </summary>
        int IArray<Vector3>.Count => 4;

        Vector3 IArray<Vector3>.this[int n]
        {
            get
            {
                switch (n)
                {
                    case 0: return A;
                    case 1: return B;
                    case 2: return C;
                    case 3: return D;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Copying goes through the indexer above, so indices outside 0 to 3 throw.
        /// </summary>
        Vector3[] IArray<Vector3>.CopyTo(int srcIndex, Vector3[] dest, int destIndex, int len) => ImmutableArray.DefaultCopyTo(this, srcIndex, dest, destIndex, len);
        #endregion


        /// <summary>
        /// converts a 4 sided face to a quad mesh
        /// </summary>
        public QuadMesh ToMesh()
        {
            // The four points are indexed in stored order, which makes a single quad.
            return new QuadMesh(this, ImmutableArray.Range(4));
        }

        /// <summary>
        /// A unit quad facing in the direction of the +Z axis.
        /// </summary>
        public static readonly Face4 Unit = new Face4(
            new Vector3(-0.5f, -0.5f, 0),
            new Vector3(0.5f, -0.5f, 0),
            new Vector3(0.5f, 0.5f, 0),
            new Vector3(-0.5f, 0.5f, 0)
        );
    }
}
