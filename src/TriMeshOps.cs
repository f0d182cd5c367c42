/*
 * Creates, edits, splits and queries TriMesh triangle meshes for the node graph. SetMeshVertices,
 * Mesh_Set_Index_Buffer, SetMeshData and WeldMesh build a new TriMesh rather than assigning to the
 * input. SetMeshVertices, which Offset_Mesh and Transform_Mesh go through, checks that the vertex
 * count stays the same. CreateBox attaches a per-face-edge visibility channel built from static
 * fields. Random_Transforms_on_Mesh combines face areas, FaceOps.Face_Orientation and a seeded
 * Random to scatter oriented matrices over the surface.
 */
using System;
using Autodesk.Geometry3D;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;
using Autodesk.Sequences;
using Autodesk.Geometry3D.Resources;
using Microsoft.Xna.Framework;
using System.Linq;
using System.Collections.Generic;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - TriMesh")]
        public class TriMeshOps
        {
            [Description("Creates a mesh from a list of vertices. The vertices must be arranged by face-vertex.")]
            public static TriMesh CreateMeshFromVertices(IArray<Vector3> vertices)
            {
                // The index buffer is derived from the vertex array itself, so the vertices are
                // read in order and each run of three forms one face.
                return new TriMesh(vertices, ImmutableArray.Indices(vertices));
            }

            [Description("Creates a mesh from a vertex buffer and an index buffer.")]
            public static TriMesh CreateMesh(IArray<Vector3> vertices, IArray<int> indices)
            {
                return new TriMesh(vertices, indices);
            }

            [Description("Creates a mesh from a vertex buffer, index buffer, and mesh data.")]
            public static TriMesh CreateMeshWithMeshData(IArray<Vector3> vertices, IArray<int> indices, MeshData meshData)
            {
                return new TriMesh(vertices, indices, meshData);
            }

            [Description("Creates a tetrahedron mesh with the given edge length.")]
            public static TriMesh Tetrahedron(float radius)
            {
                return MeshBuilder.Tetrahedron(radius);
            }

            [Description("Creates a regular icosahedron a 20-sided triangular mesh with each vertex lying on a sphere.")]
            public static TriMesh Icosahedron(float radius)
            {
                return MeshBuilder.Icosahedron(radius);
            }

            [Description("Creates a spherical mesh from a radius plus horizontal and vertical segments.")]
            public static TriMesh SphereTriMesh(float radius, int uSegments, int vSegments)
            {
                return MeshBuilder.CreateTriSphere(uSegments, vSegments, radius);
            }

            [Description("Creates a mesh by copying the indices and other mesh data and updating only the vertices.")]
            public static TriMesh SetMeshVertices(TriMesh mesh, IArray<Vector3> vertices)
            {
                // The indices and MeshData refer to vertices by position, so a different count
                // would leave them pointing past the new array or short of it; a mismatch throws
                // before any mesh is built.
                if (vertices.Count != mesh.NumVertices)
                    throw new System.Exception(string.Format(Resource.WrongNumberOfVerticesInArray, vertices.Count, mesh.NumVertices));

                // The indices and MeshData are reused from the input mesh, and only the vertices
                // change.
                return new TriMesh(vertices, mesh.Indices, mesh.MeshData);
            }

            [Description("Set the index buffer of the mesh to the given indexBuffer array.")]
            public static TriMesh Mesh_Set_Index_Buffer(TriMesh mesh, IArray<int> indexBuffer)
            {
                // The vertices and MeshData are carried over, and only the index buffer is
                // replaced.
                return new TriMesh(mesh.Vertices, indexBuffer, mesh.MeshData);
            }

            [Description("Gets a class wrapping the data channels of a mesh.")]
            public static MeshData MeshData(TriMesh mesh)
            {
                return mesh.MeshData;
            }

            [Description("Creates a mesh by copying the indices and other mesh data and updating the points.")]
            public static TriMesh SetMeshData(TriMesh mesh, MeshData data)
            {
                return new TriMesh(mesh, data);
            }

            [Description("Creates an empty mesh.")]
            public static TriMesh EmptyMesh()
            {
                return TriMesh.EmptyMesh;
            }

            [Description("Returns the vertices of a mesh.")]
            public static IArray<Vector3> MeshVertices(TriMesh mesh)
            {
                // A null mesh reads as empty instead of throwing, and MeshIndices handles null the
                // same way.
                if (mesh != null)
                    return mesh.Vertices;

                return ImmutableArray.Nil<Vector3>();
            }

            [Description("Returns the index buffer of a mesh.")]
            public static IArray<int> MeshIndices(TriMesh mesh)
            {
                if (mesh != null)
                    return mesh.Indices;

                return ImmutableArray.Nil<int>();
            }

            [Description("Given an index of a vertex, returns the indices indicating where the vertex is used in the index buffer.")]
            public static IArray<int> VertexIndexLookup(TriMesh mesh, int index)
            {
                // ReverseVertexFaceLookup is indexed by vertex, so index must be a vertex index of
                // this mesh.
                return mesh.ReverseVertexFaceLookup[index];
            }

            [Description("Given an index of a vertex returns an array of faces where the vertex is used.")]
            public static IArray<int> VertexFaceLookup(TriMesh mesh, int index)
            {
                return mesh.GetFacesFromVertexIndex(index);
            }

            [Description("Returns an array of vertex normals. Each index corresponds to the MeshVertices array.")]
            public static IArray<Vector3> VertexNormals(TriMesh mesh)
            {
                return mesh.VertexNormals;
            }

            [Description("Returns the number of vertices in the given mesh.")]
            public static int Mesh_Vertex_Count(TriMesh mesh)
            {
                return mesh.Vertices.Count;
            }

            [Description("Returns the vertex in the mesh based on the given index.")]
            public static Vector3 Mesh_Vertex(TriMesh mesh, int vertexIndex)
            {
                // The bounds check throws ArgumentOutOfRangeException before the array is read;
                // valid indices run from 0 to Vertices.Count − 1.
                if (vertexIndex < 0 || vertexIndex >= mesh.Vertices.Count)
                    throw new System.ArgumentOutOfRangeException();

                return mesh.Vertices[vertexIndex];
            }

            [Description("Returns the faces of a mesh.")]
            public static IArray<Face3> MeshFaces(TriMesh mesh)
            {
                return mesh.Faces;
            }

            [Description("Returns the specified mesh face.")]
            public static Face3 MeshFace(TriMesh mesh, int index)
            {
                return mesh.GetFace(index);
            }

            [Description("Returns the number of faces in the mesh.")]
            public static int FaceCount(TriMesh mesh)
            {
                return mesh.NumFaces;
            }

            /// <summary>
            /// One flag per face edge for the two triangles that a box quad becomes, three edges
            /// each; false marks the third edge of the first triangle and the first edge of the
            /// second as hidden.
            /// </summary>
            private static readonly bool[] TRIANGULATED_QUAD_VISIBILITY_PATTERN = { true, true, false, false, true, true };
            /// <summary>
            /// Six quads with six flags each give 36 entries, matching 12 triangles of 3 edges
            /// each.
            /// </summary>
            private static readonly int QUADS_PER_BOX = 6;
            /// <summary>
            /// Static fields initialize in textual order, so this field must stay below the pattern
            /// and the count it reads. Moved above them, it would see a null pattern and a count of
            /// 0.
            /// </summary>
            private static readonly IArray<bool> BOX_EDGE_VISIBILITY =
                ImmutableArray.ToIArray(Enumerable.Repeat(TRIANGULATED_QUAD_VISIBILITY_PATTERN, QUADS_PER_BOX).SelectMany(b => b));

            /// <summary>
            /// CreateBox stores the flags under this channel name, so code that reads the
            /// visibility back must use the same string.
            /// </summary>
            private static readonly string EDGE_VISIBILITY_CHANNEL_NAME = "Visible edge";

            [Description("Creates a box from a triangular mesh with the given width, height, and depth.")]
            public static TriMesh CreateBox(float width, float height, float depth)
            {
                // The box is built as quads and then triangulated, and the flags are applied per
                // face edge in order, so they line up with this triangulated box.
                var box = MeshBuilder.CreateBox(width, height, depth).Triangulate();
                // CreateAndAssignChannel gives mesh data carrying the new FaceEdge channel, and
                // the returned mesh is built from that data.
                return new TriMesh(box.MeshData.CreateAndAssignChannel(EDGE_VISIBILITY_CHANNEL_NAME, Autodesk.Geometry3D.MeshData.ChannelType.FaceEdge, BOX_EDGE_VISIBILITY));
            }

            [Description("Slices a mesh into two parts based on an intersecting plane.")]
            public static IArray<TriMesh> SliceMesh(TriMesh inputMesh, Plane plane)
            {
                TriMesh mesh1, mesh2;

                // SliceMesh fills both meshes through out parameters.
                TriMeshSliceData.SliceMesh(inputMesh, plane, out mesh1, out mesh2);
                // Callers get either exactly two meshes or an empty array, never just one.
                return (mesh1 != null && mesh2 != null) ? ImmutableArray.ToIArray(new List<TriMesh> { mesh1, mesh2 }) : ImmutableArray.Nil<TriMesh>();
            }

            [Description("Welds every pair of close vertices into a new one based on a threshold distance.")]
            public static TriMesh WeldMesh(float threshold, TriMesh mesh)
            {
                IArray<int> newIndices;
                IArray<Vector3> newVertices;

                // WeldMesh reports success as a bool and fills the new buffers through out
                // parameters.
                var weldSuccess = Autodesk.Geometry3D.TriMeshWeldData.WeldMesh(threshold, mesh, out newIndices, out newVertices);
                // On failure or a null buffer, a default TriMesh is returned instead of an
                // exception; the result is built from the welded vertices and indices alone,
                // without the input's MeshData.
                return (weldSuccess && newIndices != null && newVertices != null)
                    ? new TriMesh(newVertices, newIndices) : new TriMesh();
            }

            [Description("Creates a mesh with a new topology using the existing vertex buffer. The length of the array determines the number of faces and consequently edges and face-vertices in the new mesh. Each ID in the new array refers to the face in the old array from which to copy channel data, or is -1 if the new face has no additional data.")]
            public static TriMesh RemapFaces(TriMesh mesh, IArray<int> newFaceIds)
            {
                return mesh.RemapFaces(newFaceIds);
            }

            [Description("Create a new mesh data structure that has all vertex data channels removed. This is useful if a new vertex buffer is to be used with the same topology information.")]
            public static MeshData ClearVertexData(MeshData mesh)
            {
                return mesh.ClearVertexData();
            }

            [Description("Given a predicate function that takes a vertex index and returns true or false and a TriMesh returns a new TriMesh that has only the vertices that satisfy the predicate.")]
            public static TriMesh FilterVertices(TriMesh mesh, System.Func<int, bool> filter)
            {
                return mesh.FilterVertices(filter);
            }

            [Description("Splits a Trimesh into sub-objects based on face connectivity. Will have no effect on meshes without faces.")]
            public static IArray<TriMesh> MeshElements(TriMesh mesh)
            {
                // SubObjectFaces gives a map from faces to elements, which MeshElements uses to
                // split the mesh; FaceToElementsMapping returns the same map.
                return mesh.MeshElements(mesh.SubObjectFaces());
            }

            [Description("Returns an array that represents the meshes face connectivity. If 'mesh' consists of two separate islands, the faces of island one might be '0' and island two '1'.")]
            public static IArray<int> FaceToElementsMapping(TriMesh mesh)
            {
                return mesh.SubObjectFaces();
            }

            [Description("Splits a Trimesh into sub-objects by faces to sub-object array. Will have no effect on meshes without faces. For example, if you use the array {1,1,2} on a mesh with three faces, you will get two sub-objects: One with 2 faces, the other with one.")]
            public static IArray<TriMesh> SplitMeshByFace(TriMesh mesh, IArray<int> faceToSubObjectMap)
            {
                // The map needs exactly one entry per face, and a mismatch throws
                // IndexOutOfRangeException before any splitting.
                if(faceToSubObjectMap.Count != mesh.NumFaces)
                {
                    throw new IndexOutOfRangeException();
                }

                return mesh.MeshElements(faceToSubObjectMap);
            }

            [Description("Returns True if the given mesh contains no vertices.")]
            public static bool Mesh_Is_Empty(TriMesh mesh)
            {
                return mesh.IsEmpty;
            }

            [Description("Offsets the vertices of the mesh by the given vector.")]
            public static TriMesh Offset_Mesh(TriMesh mesh, Vector3 vector)
            {
                // Goes through SetMeshVertices, whose count check passes because Select yields one
                // vertex for each input vertex.
                return SetMeshVertices(mesh, ImmutableArray.Select(mesh.Vertices, v => v + vector));
            }

            [Description("Transforms the vertices of the mesh by the given matrix.")]
            public static TriMesh Transform_Mesh(TriMesh mesh, Matrix matrix)
            {
                // Vector3.Transform treats each vertex as a point, so the matrix's translation row
                // moves it as well as any rotation and scale.
                return SetMeshVertices(mesh, ImmutableArray.Select(mesh.Vertices, v => Vector3.Transform(v, matrix)));
            }

            [Description("Returns an array of randomly scattered matrices on the given mesh. The Z axis of each matrix is aligned to its nearest face's normal vector. These matrices are created using a dart-throwing approach; on each iteration, a new random matrix is only accepted if its position lies outside the radius of all the other accepted matrices.")]           
            public static IArray<Matrix> Random_Transforms_on_Mesh(int seed, int iterations, TriMesh mesh, float radius)
            {
                // An empty mesh or a non-positive iteration count returns an empty array before
                // any random numbers are drawn.
                if (Mesh_Is_Empty(mesh) || iterations <= 0)
                {
                    return ImmutableArray.ToIArray(new List<Matrix>());
                }

                // The seed makes the output repeatable: the same seed, iterations, mesh and radius
                // give the same matrices.
                Random r = new Random(seed);
 
                int nFaces = FaceCount(mesh);
 
                List<Tuple<Matrix,BoundingSphere>> samples = new List<Tuple<Matrix, BoundingSphere>>();
                
                // Running totals of the face areas: areas {1, 3, 2} give {1, 4, 6}, so each face
                // owns an interval as wide as its area.
                IArray<float> faceAreaPartialSums = ViperPrimitiveOps.ArrayOps.Partial_Sums(
                    ViperPrimitiveOps.ArrayOps.ParallelMap(
                        ViperPrimitiveOps.ArrayOps.Range(nFaces),
                        i => MeshFace(mesh, i).Area)
                    );
               
                // The last running total is the whole surface area and the upper end of the
                // sampling range.
                float maxWeightedValue = ImmutableArray.Last(faceAreaPartialSums);
 
                for (int i = 0; i < iterations; i++)
                {
                    // NextDouble lies in [0, 1), so the weight lies in [0, total]; if the float
                    // cast rounds the weight up to the total, the last entry still matches it.
                    var weightInterval = (float)r.NextDouble() * maxWeightedValue;
                    // The first total at or above the weight picks the face: with totals {1, 4, 6}
                    // and weight 3, index 1 is chosen, so larger faces are picked more often.
                    var faceIndex = ImmutableArray.IndexOf(faceAreaPartialSums, value => value >= weightInterval);
                    var face = MeshFace(mesh, faceIndex);
 
                    // The face orientation supplies the matrix axes, with the unit face normal as
                    // its Z row.
                    var m = FaceOps.Face_Orientation(face);
 
                    // b1 lies in [0, 1) and b2 in [0, 1 − b1), so b1 + b2 < 1 and the sampled
                    // point stays inside the triangle.
                    float b1 = (float)r.NextDouble();
                    float b2 = (float)(r.NextDouble() * (1.0 - b1));
                    // Vector3.Barycentric returns A + b1(B − A) + b2(C − A): b1 = 0.5 and b2 =
                    // 0.25 give 0.25A + 0.5B + 0.25C.
                    var bary = Vector3.Barycentric(face.A, face.B, face.C, b1, b2);

                    // The sample point becomes the matrix translation, replacing the zero row left
                    // by Face_Orientation.
                    m.Translation = bary;
 
                    BoundingSphere sphere = BoundingSphereOps.Sphere(bary,radius);
                    // Two spheres of this radius intersect when their centers are at most 2 ×
                    // radius apart, so each kept point is more than 2 × radius from every earlier
                    // kept point. A rejected sample is dropped, so fewer than iterations matrices
                    // can come back.
                    if (!samples.Any(mb => sphere.Intersects(mb.Item2)))
                        samples.Add(new Tuple<Matrix, BoundingSphere>(m, sphere));
                }
               
                // Only the matrices are returned, in the order they were accepted; the spheres
                // served only the spacing test.
                return ImmutableArray.ToIArray(samples.Select(mb => mb.Item1));
            }
        }
    }
}
