using System;
using System.Linq;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// classic Poly Mesh structure with flat face indices and points; support conversion to TriMesh structure 
    /// </summary>
    public sealed class QuadMesh : IGeometry
    {

        /// <summary>
        /// Gets the faces of this quad mesh.
        /// </summary>
        /// <value>
        /// The faces.
        /// </value>
        public IArray<Face4> Faces { get; private set; }

        /// <summary>
        /// Gets the indices of this instance.
        /// </summary>
        /// <value>
        /// The <see cref="IArray{Int32}"/>.
        /// </value>
        public IArray<int> Indices { get; private set; }


        /// <summary>
        /// Gets the points of this instance.
        /// </summary>
        /// <value>
        /// The <see cref="IArray{Vector3}"/>.
        /// </value>
        public IArray<Vector3> Points { get; private set; }

        /// <summary>
        /// Faces are built lazily on access. Indices are read in groups of four, and any leftover
        /// indices beyond a multiple of 4 form no face.
        /// </summary>
        public QuadMesh(IArray<Vector3> points, IArray<int> indices)
        {
            Points = points;
            Indices = indices;
            Faces = ImmutableArray.CreateDeferred(Indices.Count / 4, x => new Face4(Points[Indices[4 * x + 0]], Points[Indices[4 * x + 1]], Points[Indices[4 * x + 2]], Points[Indices[4 * x + 3]]));
        }

        /// <summary>
        /// Triangulate the <see cref="QuadMesh"/> and return a <see cref="TriMesh"/>.
        /// </summary>
        /// <returns>
        /// The triangulated <see cref="TriMesh"/>.
        /// </returns>
        public TriMesh Triangulate()
        {
            // Quad (a,b,c,d) becomes triangles (a,b,c) and (a,c,d), which share the diagonal a-c.
            return new TriMesh(Points, Indices.Group(4).Select(xs => ImmutableArray.Create(xs[0], xs[1], xs[2], xs[0], xs[2], xs[3])).Flatten());
        }

        /// <summary>
        /// Transform the QuadMesh using the provided points
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public IGeometry Transform(IArray<Vector3> points)
        {
            // Keeps the same indices, so points must have the same count and order as the
            // original.
            return new QuadMesh(points, Indices);
        }
    }
}
