/*
 * Gives the node graph access to a TriMesh's edges: looking an edge up by its index, reading back
 * its mesh and index, and finding the edges that use a vertex.
 */
using System;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Edges")]
        public class EdgeOps
        {
            /// <summary>
            /// With three edges per face, face 4 owns the edge indices 12, 13 and 14, and edge 13
            /// maps back to face 13 / 3 = 4 by integer division.
            /// </summary>
            [Description("Returns an Edge from the edge index. A faces edge indices are face index * 3 plus 0,1,2.")]
            public static Edge GetEdge(TriMesh mesh, int index)
            {
                return mesh.GetEdge(index);
            }

            [Description("Returns the Trimesh that the edge belongs to.")]
            public static TriMesh EdgeMesh(Edge edge)
            {
                return edge.Mesh;
            }

            [Description("Returns the Edge index. This is the edges identity in the Trimesh.")]
            public static int EdgeIndex(Edge e)
            {
                return e.Index;
            }

            [Description("Given an index of a vertex returns an array of edge indices where the vertex is used.")]
            public static IArray<int> VertexEdgeLookup(TriMesh mesh, int index)
            {
                return mesh.GetEdgesFromVertexIndex(index);
            }
        }
    }
}
