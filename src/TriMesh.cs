using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Geometry3D.Resources;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using static Autodesk.Geometry3D.MeshData;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Class representing a triangle mesh.
    /// </summary>
    public class TriMesh
    {
        /// <summary>
        /// Static singleton instance of the empty triangle mesh.
        /// </summary>
        public static readonly TriMesh EmptyMesh = new TriMesh();

        /// <summary>
        /// Mesh data supporting this tri mesh.
        /// </summary>
        public MeshData MeshData { get; private set; }
        
        /// <summary>
        /// The triangle indices (indices into the vertex array.)
        /// </summary>
        public IArray<int> Indices => Topology.Indices;

        /// <summary>
        /// The vertex array.
        /// </summary>
        public IArray<Vector3> Vertices => Topology.Data;

        /// <summary>
        /// Topology per the MeshData abstraction.
        /// </summary>
        public IndirectChannel<Vector3> Topology => MeshData.Topology;

        /// <summary>
        /// Number of faces (triangles).
        /// </summary>
        public int NumFaces => Indices.Count / 3;

        /// <summary>
        /// Number of edges.
        /// </summary>
        public int NumEdges => Indices.Count;

        /// <summary>
        /// Number of vertices.
        /// </summary>
        public int NumVertices => Vertices.Count;

        /// <summary>
        /// Number of face vertices.
        /// </summary>
        public int NumFaceVertices => Indices.Count;

        /// <summary>
        /// An array of the vertices of the triangle corners (ignoring sharing of indexed vertices), length = NumFaces * 3
        /// </summary>
        public IArray<Vector3> FaceVertices => ImmutableArray.CreateDeferred(NumFaceVertices, GetFaceVertex);

        /// <summary>
        /// Array of triangles (eg faces).
        /// </summary>
        public IArray<Face3> Faces => ImmutableArray.CreateDeferred(NumFaces, GetFace);

        /// <summary>
        /// Array of edges.
        /// </summary>
        public IArray<Edge> Edges => ImmutableArray.CreateDeferred(NumEdges, GetEdge);

        /// <summary>
        /// Reverse lookup of vertices to faces.
        /// @NOTE : The only problem with this is it assumes the vertices count will remain fixed!
        /// </summary>
        public IArray<IArray<int>> ReverseVertexFaceLookup
        {
            // Computed on first use and then cached; the cache is never rebuilt, so it goes stale
            // if Vertices or Indices change after the first call.
            get { return _reverseVertexFaceLookup ?? (_reverseVertexFaceLookup = ComputeVertexReverseLookup()); }
        }

        private IArray<IArray<int>> _reverseVertexFaceLookup;
        /// <summary>
        /// Cached by GetFacePolygonIds for the visibleEdges array it was computed from; another
        /// array computes it again.
        /// </summary>
        private IArray<int> _facePolygonIds;
        private IArray<bool> _facePolygonIdsVisibleEdges;

        /// <summary>
        /// True if the mesh represents an empty mesh. Empty meshes are graphic-wise equal.
        /// </summary>
        public bool IsEmpty => NumVertices == 0;

        /// <summary>
        /// Constructor for the triangle mesh.
        /// </summary>
        /// <param name="meshData">MeshData object containing mesh topology and data.</param>
        public TriMesh(MeshData meshData)
        {
            // A mesh with no topology channel cannot be built; every other member reads Indices
            // and Vertices through Topology.
            if (meshData.Topology == null)
            {
                throw new Exception(Resource.UnableToCreateMeshWithoutTopologyChannel);
            }
            MeshData = meshData;
        }

        /// <summary>
        /// Create an empty TriMesh.
        /// </summary>
        public TriMesh() : this(ImmutableArray.Nil<Vector3>(), ImmutableArray.Nil<int>())
        {
        }

        /// <summary>
        /// Create a trimesh from a topology channel, without extra channels.
        /// </summary>
        /// <param name="topology">Topology array.</param>
        public TriMesh(IndirectChannel<Vector3> topology)
            : this(new MeshData(topology))
        {
        }

        /// <summary>
        /// Constructor for trimesh
        /// </summary>
        /// <param name="vertexBuffer"></param>
        /// <param name="indexBuffer"></param>
        public TriMesh(IArray<Vector3> vertexBuffer, IArray<int> indexBuffer) : this(new MeshData(vertexBuffer, indexBuffer))
        {
        }

        /// <summary>
        /// Constructor for trimesh
        /// The data which contains the extra channels will overwrite and be overwritten 
        /// by the topology passed in. The extra channels will remain the same, since they are not referenced
        /// by topology.
        /// </summary>
        /// <param name="vertexBuffer"></param>
        /// <param name="indexBuffer"></param>
        /// <param name="data"></param>
        public TriMesh(IArray<Vector3> vertexBuffer, IArray<int> indexBuffer, MeshData data)
            : this(vertexBuffer, indexBuffer)
        {
            // Concatenate extra channels in data with channels contained in mesh
            MeshData = new MeshData(CreateIndirectChannel(TopologyChannelName, ChannelType.FaceVertex, vertexBuffer, indexBuffer), data.SubObjectLevel, data.Channels.Values.ToArray());
        }

        /// <summary>
        /// Creates a triangle mesh from a vertex buffer, where each vertex is used once in order.
        /// </summary>
        /// <param name="vertexBuffer">The vertex array.</param>
        public TriMesh(IArray<Vector3> vertexBuffer)
            : this(vertexBuffer, vertexBuffer.Indices())
        {
        }

        /// <summary>
        /// Constructs a new triangle mesh with given mesh data.
        /// </summary>
        /// <param name="mesh">Mesh data for triangle mesh.</param>
        /// <param name="data">MeshData object containing mesh topology and data.</param>
        public TriMesh(TriMesh mesh, MeshData data)
            : this(mesh.Vertices, mesh.Indices, data)
        {
        }


        /// <summary>
        /// Returns the nth triangle corner vertex (ignoring sharing of indexed vertices)
        /// </summary>
        /// <param name="n">index of face array of triangle corners</param>
        /// <returns>the nth vertex in the index array of vertices</returns>
        public Vector3 GetFaceVertex(int n)
        {
            return Vertices[Indices[n]];
        }

        /// <summary>
        /// Returns the nth triangle corner vertex (ignoring sharing of indexed vertices)
        /// </summary>
        /// <param name="face">triangle number</param>
        /// <param name="pt">corner number</param>
        /// <returns>the nth vertex in the index array of vertices</returns>
        public Vector3 GetFaceVertex(int face, int pt)
        {
            return GetFaceVertex(face*3 + pt);
        }

        /// <summary>
        /// Returns the nth face geometry.
        /// </summary>
        /// <param name="n">The nth face to get.</param>
        public Face3 GetFace(int n)
        {
            return new Face3(GetFaceVertex(n, 0), GetFaceVertex(n, 1), GetFaceVertex(n, 2));
        }

        public Edge GetEdge(int n)
        {
            return new Edge(this, n);
        }

        public IArray<Edge> GetFaceEdges(int f)
        {
            return ImmutableArray.Create(GetEdge(f*3), GetEdge(f*3 + 1), GetEdge(f*3 + 2));
        }

        public IArray<int> GetFacesFromVertexIndex(int vi)
        {
            // The lookup stores corner positions in Indices, so dividing by 3 gives the face; e.g.
            // corner 7 belongs to face 2. A face appears twice if it uses the vertex at two
            // corners.
            return ReverseVertexFaceLookup[vi].Select(fv => fv/3);
        }

        public IArray<int> GetEdgesFromVertexIndex(int vi)
        {
            // The three edges of every face touching the vertex are kept only if one end is the
            // vertex, leaving the two edges per face that meet there.
            return GetFacesFromVertexIndex(vi).Select(GetFaceEdges).Flatten().Where(e => e.A == vi || e.B == vi).Select(e => e.Index);
        }

        public IArray<Vector3> VertexNormals
        {
            get
            {
                // A stored "Vertex normal" channel always takes priority over the computed
                // normals, even when it is out of date.
                IndirectChannel<Vector3> vertexNormalChannel = MeshData.GetChannel(VertexNormalsChannelName) as IndirectChannel<Vector3>;
                if (vertexNormalChannel != null)
                {
                    return vertexNormalChannel.Data;
                }
                Vector3[] normals = new Vector3[NumVertices];
                for (int f = 0;f<NumFaces;f++)
                {
                    int a = Indices[f * 3];
                    int b = Indices[f * 3 + 1];
                    int c = Indices[f * 3 + 2];
                    Face3 face = GetFace(f);
                    // A face without area has no normal, so it adds nothing.
                    if (face.Area == 0) continue;
                    Vector3 faceNormal = face.Normal;
                    // Each face normal is weighted by the angle at that corner, so a vertex's
                    // normal is not skewed by how many thin triangles surround it.
                    normals[a] += faceNormal * face.AngleOfCorner(0);
                    normals[b] += faceNormal * face.AngleOfCorner(1);
                    normals[c] += faceNormal * face.AngleOfCorner(2);
                }

                for (int vi=0;vi< NumVertices;vi++)
                {
                    // A vertex used by no face keeps a zero sum, which stays zero: normalizing a
                    // zero vector would give NaN components.
                    if (normals[vi] != Vector3.Zero) normals[vi] = Vector3.Normalize(normals[vi]);
                }
                vertexNormalChannel = CreateIndirectChannel(VertexNormalsChannelName, ChannelType.FaceVertex, normals.ToIArray(), Indices);
                // The computed normals are appended as a channel so the next call returns them
                // through the branch above without recomputing.
                MeshData = MeshData.AppendChannels(vertexNormalChannel);
                return vertexNormalChannel.Data;
            }
        }

        /// <summary>
        /// Returns the face indices that are in each sub object (tri mesh element).
        /// </summary>
        /// <returns>A list where each index corresponds to the face index and has a value that describes which sub object the face is apart of.</returns>
        public IArray<int> SubObjectFaces()
        {
            Stack<int> facesToExplore = new Stack<int>();
            int currentSubObject = 0;
            // -1 marks a face not yet assigned; every face ends with an id from 0 up to the number
            // of groups minus 1.
            var faceSubObject = Enumerable.Repeat(-1, NumFaces).ToList();
            for (int i = 0; i < NumFaces; i++)
            {
                if (faceSubObject[i] == -1)
                {
                    facesToExplore.Push(i);
                    while (facesToExplore.Any())
                    {
                        int currentFace = facesToExplore.Pop();
                        // A face can be pushed more than once before it is popped; relabelling it
                        // with the same id does no harm.
                        faceSubObject[currentFace] = currentSubObject;
                        // Faces sharing even one vertex are joined, so two triangles touching at a
                        // single corner fall into the same group.
                        foreach (var face in AdjacentFaceIndices(currentFace).ToList())
                        {
                            if (faceSubObject[face] == -1)
                            {
                                facesToExplore.Push(face);
                            }
                        }
                    }
                    currentSubObject++;
                }
            }
            return faceSubObject.ToIArray();
        }

        public IArray<int> GetFacePolygonIds(IArray<bool> visibleEdges)
        {
            if (_facePolygonIdsVisibleEdges != visibleEdges)
            {
                _facePolygonIds = null;
                _facePolygonIdsVisibleEdges = visibleEdges;
            }
            // An empty mesh gets an empty array without exploring any faces.
            return _facePolygonIds ?? (_facePolygonIds = IsEmpty ? ImmutableArray.Create<int>() : SubObjectFacesByRegion(visibleEdges));
        }

        /// <summary>
        /// Returns, for each face, the region it belongs to.
        /// Regions are groups of faces connected across edges that are not visible.
        /// </summary>
        /// <param name="visibleEdges"></param>
        /// <returns></returns>
        public IArray<int> SubObjectFacesByRegion(IArray<bool> visibleEdges)
        {
            Stack<int> facesToExplore = new Stack<int>();
            int currentSubObject = 0;
            var faceSubObject = Enumerable.Repeat(-1, NumFaces).ToList();
            for (int i = 0; i < NumFaces; i++)
            {
                if (faceSubObject[i] == -1)
                {
                    facesToExplore.Push(i);
                    while (facesToExplore.Any())
                    {
                        int currentFace = facesToExplore.Pop();
                        faceSubObject[currentFace] = currentSubObject;
                        int index = currentFace * 3;
                        // Faces listed under at least two of this face's three vertices share two
                        // vertices with it, which for triangles means they share an edge; faces
                        // touching at one corner are left out.
                        var neighborFaces = Enumerable.Concat(Enumerable.Concat(GetFacesFromVertexIndex(Indices[index]).ToList(), GetFacesFromVertexIndex(Indices[index + 1]).ToList()).ToList(), GetFacesFromVertexIndex(Indices[index + 2]).ToList()).ToList()
                            .GroupBy(x => x).Where(group => group.Count() > 1).Select(group => group.Key).ToList();

                        // The face itself shows up under all three of its vertices, so it is
                        // removed from its own neighbour list.
                        neighborFaces.Remove(currentFace);
                        foreach (var neighborFace in neighborFaces)
                        {
                            if (faceSubObject[neighborFace] == -1)
                            {
                                Edge commonEdge = GetSharedEdge(currentFace, neighborFace);
                                //Check if edge is visible. If so the neighboring face should be placed in a different subObject region.
                                if (commonEdge != null && !(visibleEdges[commonEdge.Index]))
                                {
                                    facesToExplore.Push(neighborFace);
                                }
                            }
                        }
                    }
                    currentSubObject++;
                }
            }
            return faceSubObject.ToIArray();
        }

        public Edge GetSharedEdge(int face1, int face2)
        {
            List<Edge> edges1 = GetFaceEdges(face1).ToList();
            List<Edge> edges2 = GetFaceEdges(face2).ToList();
            // Returns the first edge of face1 that matches an edge of face2 by its vertices, or
            // null when the faces share no edge.
            return edges1.FirstOrDefault(e1 => edges2.Any(e2 => e1.DoesShareVertices(e2)));
        }

        /// <summary>
        /// Given a face index, determine which faces share a vertex with the given faces.
        /// </summary>
        /// <param name="faceIndex">face index array</param>
        /// <returns>indices of the faces that share a vertex with this face</returns>
        public IArray<int> AdjacentFaceIndices(int faceIndex)
        {
            int index = faceIndex*3;
            // The result includes faceIndex itself, since it is listed under each of its own
            // vertices.
            return GetFacesFromVertexIndex(Indices[index]).Concat(GetFacesFromVertexIndex(Indices[index + 1])).Concat(GetFacesFromVertexIndex(Indices[index + 2])).ToList().Distinct().ToIArray();
        }

        public IArray<TriMesh> MeshElements(IArray<int> subObjectFaceIndices)
        {
            return TriMeshOperations.MeshElements(this, subObjectFaceIndices);
        }

        /// <summary>
        /// Remaps the faces based on the new indices that are passed in.
        /// For example if the original vertex face topology is [1,2,0,0,2,2,1,2,2,3,0,0] is remapped with [2,2,1,1] the result will be [4,4,4,4,8,8,8,8,8,8,10,10].
        /// This is used in some of the operations in which new MeshData needs to be created such as ShrinkMeshByRegion, Bake, and MeshElements.
        /// </summary>
        /// <param name="newFaceIds"></param>
        /// <returns></returns>
        public TriMesh RemapFaces(IArray<int> newFaceIds)
        {
            return new TriMesh(MeshData.RemapFaces(newFaceIds));
        }

        /// <summary>
        /// Keeps the vertices whose index passes the filter.
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public TriMesh FilterVertices(Func<int, bool> filter)
        {
            var oldVertIds = ImmutableArray.Indices(Vertices).Where(filter);
            // Only when there are no faces are the indices and vertex-based channels kept. A mesh
            // with faces gets the kept vertices and no faces, since the old indices would point at
            // the old numbering.
            if (MeshData.NumFaces == 0)
                return new TriMesh(Vertices.SelectByIndex(oldVertIds), Indices, MeshData.RemapVertices(oldVertIds));
            else
                return new TriMesh(Vertices.SelectByIndex(oldVertIds), ImmutableArray.Nil<int>());
        }

        /// <summary>
        /// Computes a map between the vertices of this mesh and the faces that it is attached to.
        /// This map can be looked up such that one finds all the faces (via the face indices given by the indices array) attached to a 
        /// particular vertex.
        /// </summary>
        /// <returns>A map between the vertices and the faces.</returns>
        private IArray<IArray<int>> ComputeVertexReverseLookup()
        {
            //Create an array of lists, where each list corresponds to a vertex
            List<int>[] indicesFromVertexIndex = new List<int>[NumVertices];
            for (int i = 0; i < NumVertices; i++)
                indicesFromVertexIndex[i] = new List<int>();

            //Loop through the vertex-face topology, saving the face index in the array corresponding to the vertex we're encountering
            for (int i = 0; i < Indices.Count; i++)
                indicesFromVertexIndex[Indices[i]].Add(i);

            return ImmutableArray.Create<IArray<int>>(Enumerable.Select(indicesFromVertexIndex, xs => xs.ToIArray()));
        }

        /// <summary>
        /// Combine a sequence of tri meshes into one tri mesh.
        /// </summary>
        /// <param name="meshes">The ordered sequence of meshes to combine into one</param>
        public static TriMesh Combine(IArray<TriMesh> meshes)
        {
            switch (meshes.Count)
            {
                case 0:
                    // No meshes gives the shared empty mesh, and one mesh is returned as is rather
                    // than copied.
                    return EmptyMesh;
                case 1:
                    return meshes[0];
                default:
                    return new TriMesh(Concatenate(meshes.Select(m => m.MeshData).ToArray()));
            }
        }
    }

    internal static class TriMeshOperations
    {
        /// <summary>
        /// Finds the closest point on the triangle mesh that is to the specified point.
        /// </summary>
        /// <param name="point">Point to find closest point to on triangle mesh.</param>
        public static Vector3 ClosestPointOnSurface(TriMesh mesh, Vector3 point)
        {
            VertexOctree vertexTree = new VertexOctree(mesh.Vertices);
            int closestVertex = vertexTree.FindClosestPoint(point);
            // A negative result means no vertex was found, for example in an empty mesh; a point
            // at positive infinity is returned in place of a surface point.
            if (closestVertex < 0)
            {
                return new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            }
            // Only faces touching the closest vertex are tested, so the answer can miss a nearer
            // point inside a larger face that does not use that vertex.
            var faceIds = mesh.GetFacesFromVertexIndex(closestVertex);
            // A vertex used by no face leaves nothing to test, so every face is tested instead.
            if (faceIds.Count == 0) faceIds = ImmutableArray.Range(mesh.NumFaces);
            var closestPoints = faceIds.ToEnumerable()
                .Select(faceId => Utilities.ClosestPointOnTriangle(mesh.GetFace(faceId), point)).ToList();
            float currentDistance = float.PositiveInfinity;
            int minIndex = -1;
            for (int i = 0; i < closestPoints.Count; i++)
            {
                // Only a strictly closer face is taken, so a NaN distance is passed over.
                if (closestPoints[i].Item1 < currentDistance)
                {
                    currentDistance = closestPoints[i].Item1;
                    minIndex = i;
                }
            }

            // A mesh without faces has no surface point either.
            if (minIndex < 0)
            {
                return new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            }
            return closestPoints[minIndex].Item2;
        }

        /// <summary>
        /// Splits a mesh based upon the provided sub object face indices.
        /// All verts in an sub object will be attached instead of cloned.
        /// </summary>
        /// <param name="subObjectFaceIndices"></param>
        /// <returns></returns>
        public static IArray<TriMesh> MeshElements(TriMesh mesh, IArray<int> subObjectFaceIndices)
        {
            // An empty-faced mesh comes back whole as a single element, so callers always get at
            // least one mesh, even when subObjectFaceIndices is empty.
            if (mesh.NumFaces == 0)
            {
                return ImmutableArray.Create(mesh);
            }
            var indexBuffers = new Dictionary<int, List<int>>();
            var vertBuffers = new Dictionary<int, List<Vector3>>();
            var oldVertIdsToNew = new Dictionary<int, Dictionary<int, int>>();
            var oldFaceIdsToNew = new Dictionary<int, List<int>>();
            var oldIndIdsToNew = new Dictionary<int, List<int>>();
            var idOrdering = new List<int>();
            // subObjectFaceIndices holds one entry per face: entry i is the element of face i, and
            // its corners are read at Indices[i*3..i*3+2]. It must hold no more entries than
            // NumFaces.
            for (int i = 0; i < subObjectFaceIndices.Count; i++)
            {
                int subObject = subObjectFaceIndices[i];
                // idOrdering fixes the output order by first appearance of each element id, not by
                // id value; e.g. ids [2,0,2,1] yield meshes for 2, 0, 1 in that order.
                if (!idOrdering.Contains(subObject)) idOrdering.Add(subObject);
                if (!indexBuffers.ContainsKey(subObject)) indexBuffers.Add(subObject, new List<int>());
                if (!vertBuffers.ContainsKey(subObject)) vertBuffers.Add(subObject, new List<Vector3>());
                if (!oldVertIdsToNew.ContainsKey(subObject)) oldVertIdsToNew.Add(subObject, new Dictionary<int, int>());
                if (!oldFaceIdsToNew.ContainsKey(subObject)) oldFaceIdsToNew.Add(subObject, new List<int>());
                if (!oldIndIdsToNew.ContainsKey(subObject)) oldIndIdsToNew.Add(subObject, new List<int>());
                var faceIndices = indexBuffers[subObject];
                var vertBuffer = vertBuffers[subObject];
                var oldVertIdToNew = oldVertIdsToNew[subObject];
                var oldFaceIdToNew = oldFaceIdsToNew[subObject];
                var oldIndIdToNew = oldIndIdsToNew[subObject];
                var indices = mesh.Indices;
                var vertices = mesh.Vertices;
                for (int j = i * 3; j <= i * 3 + 2; j++)
                {
                    // A vertex is copied into an element only the first time one of its faces is
                    // seen, so faces of one element share vertices instead of cloning them. A
                    // vertex used by faces of two elements is copied once into each.
                    if (!oldVertIdToNew.ContainsKey(indices[j]))
                    {
                        vertBuffer.Add(vertices[indices[j]]);
                        oldVertIdToNew.Add(indices[j], vertBuffer.Count - 1);
                    }
                }
                //Add Face
                oldFaceIdToNew.Add(i);

                //Add Fidx
                faceIndices.Add(oldVertIdToNew[indices[i * 3]]);
                faceIndices.Add(oldVertIdToNew[indices[i * 3 + 1]]);
                faceIndices.Add(oldVertIdToNew[indices[i * 3 + 2]]);

                oldIndIdToNew.Add(i * 3);
                oldIndIdToNew.Add(i * 3 + 1);
                oldIndIdToNew.Add(i * 3 + 2);
            }

            List<TriMesh> meshes = new List<TriMesh>();
            foreach (int subObject in idOrdering)
            {
                List<BaseChannel> newChannels = new List<BaseChannel>();
                foreach (KeyValuePair<string, BaseChannel> kvp in mesh.MeshData.Channels)
                {
                    // Face channels are remapped by the original face ids, vertex channels by the
                    // original vertex ids, and face-vertex, face-edge or unknown channels by the
                    // original corner positions. Any other channel type is carried over unchanged.
                    if (oldFaceIdsToNew.ContainsKey(subObject) && kvp.Value.ChannelType == ChannelType.Face)
                    {
                        BaseChannel remappedChannel = kvp.Value.Remap(oldFaceIdsToNew[subObject].ToIArray());
                        newChannels.Add(remappedChannel);
                    }
                    else if (oldVertIdsToNew.ContainsKey(subObject) && kvp.Value.ChannelType == ChannelType.Vertex)
                    {
                        // The order of Keys must match the new vertex numbering, which is the
                        // order vertices were added to vertBuffer; the remap depends on the
                        // dictionary listing keys in insertion order, which holds here because
                        // entries are only added.
                        BaseChannel remappedChannel = kvp.Value.Remap(oldVertIdsToNew[subObject].Keys.ToIArray());
                        newChannels.Add(remappedChannel);
                    }
                    else if (oldIndIdsToNew.ContainsKey(subObject) && (kvp.Value.ChannelType == ChannelType.FaceVertex || kvp.Value.ChannelType == ChannelType.FaceEdge || kvp.Value.ChannelType == ChannelType.Unknown))
                    {
                        BaseChannel remappedChannel = kvp.Value.Remap(oldIndIdsToNew[subObject].ToIArray());
                        newChannels.Add(remappedChannel);
                    }
                    else
                    {
                        newChannels.Add(kvp.Value);
                    }
                }
                MeshData meshData = new MeshData(newChannels, mesh.MeshData.SubObjectLevel);
                // This constructor replaces the topology channel of meshData with one built from
                // the element's own vertex and index buffers, keeping the remapped extra channels.
                TriMesh toAdd = new TriMesh(vertBuffers[subObject].ToIArray(), indexBuffers[subObject].ToIArray(), meshData);
                meshes.Add(toAdd);
            }
            return meshes.ToIArray();
        }
    }
}
