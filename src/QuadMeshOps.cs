/*
 * Builds and reads quad meshes for the node graph: from vertex and index buffers, from grids of
 * points, and from boxes and sphere sections through MeshBuilder. It also exposes the faces,
 * vertices and indices of a quad mesh, and converts one into a TriMesh.
 */
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - QuadMesh")]
        public class QuadMeshOps
        {

            [Description("Creates a quadrilateral mesh given a vertex buffer and an index buffer. The index buffer length must be divisible by four and represents each face.")]
            public static QuadMesh QuadMesh(IArray<Vector3> vertices, IArray<int> indices)
            {
                // Four consecutive indices make one face: indices 0 to 3 form face 0 and indices 4
                // to 7 form face 1.
                return new QuadMesh(vertices, indices);
            }

            [Description("Creates a quad mesh from a number of points arranged in two or more rows of points the same size. ")]
            public static QuadMesh QuadMeshStrip(IArray<Vector3> points, int nRows, bool bWrapRows, bool bWrapCols)
            {
                // Integer division: 12 points in 3 rows give 4 columns, 10 points in 3 rows give 3
                // columns, and nRows = 0 throws DivideByZeroException.
                int nCols = points.Count / nRows;
                return MeshBuilder.CreateMesh(points, nRows, nCols, bWrapRows, bWrapCols);
            }

            [Description("Creates a triangle mesh from a quad mesh.")]
            public static TriMesh Triangulate(QuadMesh mesh)
            {
                // TriMeshOps.CreateBox also triangulates a MeshBuilder box before attaching its
                // edge data.
                return mesh.Triangulate();
            }

            [Description("Creates a quad mesh from a bounding box.")]
            public static QuadMesh BoxQuadMesh(BoundingBox box)
            {
                return MeshBuilder.CreateBox(box);
            }

            [Description("Creates a spherical quad mesh from a radius plus horizontal and vertical segments.")]
            public static QuadMesh SphereQuadMesh(float radius, int uSegments, int vSegments)
            {
                // A full sphere passes 0 and 1 as the start and range in both u and v, and the two
                // trailing flags are true here but false in SphereSectionQuadMesh.
                return MeshBuilder.CreateSphereSection(uSegments, vSegments, radius, 0, 1, 0, 1, true, true);
            }

            [Description("Creates a section of a spherical quad mesh. The umin, vmin, urange, and vrange values must be in the range [0,1].")]
            public static QuadMesh SphereSectionQuadMesh(float radius, int segments, float umin, float vmin, float urange, float vrange)
            {
                // MeshBuilder takes the u start and range before the v values, so this method's
                // parameters are reordered, and the same segment count is used in both directions.
                return MeshBuilder.CreateSphereSection(segments, segments, radius, umin, urange, vmin, vrange, false, false);
            }

            [Description("Creates a Face4 data structure.")]
            public static Face4 Face4(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                return new Face4(a, b, c, d);
            }

            [Description("Returns the corners of a face as an array.")]
            public static IArray<Vector3> Face4Points(Face4 face)
            {
                // The face itself is returned as the array of its four corners.
                return face;
            }

            [Description("Returns the faces of a quad mesh.")]
            public static IArray<Face4> QuadMeshFaces(QuadMesh mesh)
            {
                return mesh.Faces;
            }

            [Description("Returns the vertices of a quad mesh.")]
            public static IArray<Vector3> QuadMeshVertices(QuadMesh mesh)
            {
                return mesh.Points;
            }

            [Description("Returns the indices of a quad mesh.")]
            public static IArray<int> QuadMeshIndices(QuadMesh mesh)
            {
                return mesh.Indices;
            }
        }
    }
}
