namespace Autodesk.Geometry3D
{
    /// <summary>
    /// An edge of a triangle in a TriMesh. Edge index = face index * 3 + corner, and the edge runs
    /// from that corner's vertex to the next corner's vertex of the same face.
    /// </summary>
    public class Edge
    {
        /// <summary>
        /// The mesh the edge belongs to.
        /// </summary>
        public TriMesh Mesh { get; private set; }

        /// <summary>
        /// The edge's identity in the mesh.
        /// </summary>
        public int Index { get; private set; }

        public Edge(TriMesh mesh, int index)
        {
            Mesh = mesh;
            Index = index;
        }

        /// <summary>
        /// The vertex index at the start of the edge.
        /// </summary>
        public int A => Mesh.Indices[Index];

        /// <summary>
        /// The vertex index at the end of the edge: the next corner of the same face.
        /// </summary>
        public int B => Mesh.Indices[Index - Index % 3 + (Index + 1) % 3];

        /// <summary>
        /// True if both edges join the same two vertices, in either order.
        /// </summary>
        public bool DoesShareVertices(Edge other)
        {
            return (A == other.A && B == other.B) || (A == other.B && B == other.A);
        }
    }
}
