/*
 * Welds nearby vertices of a triangle mesh. WeldMesh copies the input indices and positions and
 * runs WeldMeshOperation, which first records, for each vertex, the face corners that use it. It
 * then walks the vertices in order and groups each vertex not yet visited with the nearby vertices
 * the octree reports, keeping only those that share no face with it and belong to no earlier
 * group. MergeVertices replaces each group with one appended averaged vertex and points all of the
 * group's corners to it. The final compaction drops positions that no face uses and renumbers the
 * rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Autodesk.Sequences;

namespace Autodesk.Geometry3D
{
    public class TriMeshWeldData
    {
        /// <summary>
        /// Per-vertex bookkeeping: the face corners that reference the vertex, the vertices grouped
        /// with it when it leads a group, and whether it has already been merged. Both lists are
        /// created on first access.
        /// </summary>
        private class VertexData
        {
            private List<FaceVertexId> mFacesList = null;
            private List<int> mVerticesToMergeWith = null;

            public VertexData(TriMeshWeldData parent, int vtxId)
            {
                this.VertexId = vtxId;
                this.Merged = false;
            }

            public List<FaceVertexId> FacesList => this.mFacesList ?? (this.mFacesList = new List<FaceVertexId>());
            public List<int> VerticesToMergeWith => this.mVerticesToMergeWith ?? (this.mVerticesToMergeWith = new List<int>());
            public int VertexId { get; private set; }
            public bool Merged { get; set; }
        }

        /// <summary>
        /// One corner of one face, given as a face id and a corner position 0..2; its index slot is
        /// 3 * FaceId + LocalVertexId.
        /// </summary>
        private struct FaceVertexId
        {
            public readonly int FaceId;
            public readonly int LocalVertexId;

            public FaceVertexId(int faceId, int localVtxId)
            {
                this.FaceId = faceId;
                this.LocalVertexId = localVtxId;
            }
        }

        private float mThresholdValue;

        private List<int> mIndices = null;
        private List<Vector3> mPositions = null;

        private List<VertexData> mVertexDataContainer;

        /// <summary>
        /// Returns true for every non-null input, because the operation then sets both outputs. The
        /// threshold is passed unchanged to the octree search.
        /// </summary>
        public static bool WeldMesh(float threshold, TriMesh inputMesh, out IArray<int> indicesArray , out IArray<Vector3> positionsArray)
        {
            indicesArray = null;
            positionsArray = null;
            if(inputMesh == null)
            {
                return false;
            }

            var weldMeshData = new TriMeshWeldData();
            weldMeshData.mThresholdValue = threshold;
            weldMeshData.mIndices = inputMesh.Indices.ToList();
            weldMeshData.mPositions = inputMesh.Vertices.ToList();

            weldMeshData.WeldMeshOperation(inputMesh, out indicesArray, out positionsArray);

            return (indicesArray != null && positionsArray != null);
        }

        private void WeldMeshOperation(TriMesh inputMesh, out IArray<int> indicesArray, out IArray<Vector3> positionsArray)
        {
            indicesArray = null;
            positionsArray = null;

            if(inputMesh == null)
            {
                return;
            }

            this.InitializeVertexData(inputMesh);

            VertexOctree octree = new VertexOctree(inputMesh.Vertices);

            // Set for a vertex once it has led a group or been taken into one, so no vertex lands
            // in two groups.
            System.Collections.BitArray positionsAnalysedFlags = new System.Collections.BitArray(inputMesh.Vertices.Count, false);

            foreach(var vtxData in this.mVertexDataContainer)
            {
                if(positionsAnalysedFlags[vtxData.VertexId])
                {
                    continue;
                }

                Vector3 vtxPosition = this.mPositions[vtxData.VertexId];

                IArray<int> verticesNearIdsList = octree.FindPointsNear(vtxPosition, this.mThresholdValue);
                if(verticesNearIdsList.Count == 0)
                {
                    continue;
                }
                
                List<int> verticesToWeldIdsList = new List<int>();

                for(int vertexIdNearId=0; vertexIdNearId<verticesNearIdsList.Count; ++vertexIdNearId)
                {
                    int vindex = verticesNearIdsList[vertexIdNearId];

                    // Vertices that share a face are never welded, so no triangle collapses into a
                    // degenerate one; nor is a vertex that an earlier group already took.
                    bool shareOneCommonFace = mVertexDataContainer[vtxData.VertexId].FacesList.Any(fvid => 
                        mVertexDataContainer[vindex].FacesList.Any(x => x.FaceId == fvid.FaceId));

                    // The vertex itself is excluded here, in case the search returns it.
                    if(mVertexDataContainer[vindex].VertexId != vtxData.VertexId && !shareOneCommonFace && !positionsAnalysedFlags[vindex])
                    {
                        verticesToWeldIdsList.Add(vindex);
                    }
                }

                // The vertex is marked even when it gets no partners, so later vertices cannot
                // take it into their own group.
                positionsAnalysedFlags[vtxData.VertexId] = true;
                if(verticesToWeldIdsList.Count == 0)
                {
                    continue;
                }

                foreach(var vtxId in verticesToWeldIdsList)
                {
                    positionsAnalysedFlags[vtxId] = true;
                    vtxData.VerticesToMergeWith.Add(vtxId);
                }
            }

            MergeVertices(out indicesArray, out positionsArray);
        }

        /// <summary>
        /// Builds one record per position, only if none exist yet, then lists each face's three
        /// corners under the vertex that each corner references.
        /// </summary>
        private void InitializeVertexData(TriMesh inputMesh)
        {
            if(this.mVertexDataContainer == null)
            {
                this.mVertexDataContainer = new List<VertexData>(this.mPositions.Count);
                for(int i=0; i<this.mPositions.Count; ++i)
                {
                    this.mVertexDataContainer.Add(new VertexData(this, i));
                }
            }

            int facesCount = inputMesh.NumFaces;
            for(int i=0; i< facesCount; ++i)
            {
                for(int localVtxId = 0; localVtxId < 3; ++localVtxId)
                {
                    this.mVertexDataContainer[this.mIndices[3 * i + localVtxId]].FacesList.Add(new FaceVertexId(i, localVtxId));
                }
            }
        }

        /// <summary>
        /// Only group leaders have partners, because partners are flagged before their own turn
        /// comes. Each group gets a new vertex appended after all existing ones, and every corner
        /// of the leader and its partners is redirected to it. The old positions stay in the list
        /// until compaction.
        /// </summary>
        private void MergeVertices(out IArray<int> newIndices, out IArray<Vector3> newPositions)
        {
            foreach(var vtxData in this.mVertexDataContainer)
            {
                if(!vtxData.Merged && vtxData.VerticesToMergeWith.Count > 0)
                {
                    Vector3 currentPosition =  this.mPositions[vtxData.VertexId];

                    // The average is a running midpoint, not an equal mean: for leader (0,0,0) and
                    // partners (4,0,0) then (8,0,0), it gives (2,0,0) and then (5,0,0).
                    Vector3 middlePosition = vtxData.VerticesToMergeWith.Aggregate(currentPosition, 
                        (current, elt) => MiddlePosition(current, this.mPositions[elt]));

                    this.mPositions.Add(middlePosition);

                    int newVtxId = this.mPositions.Count - 1;

                    foreach(var fvid in vtxData.FacesList)
                    {
                        this.mIndices[3 * fvid.FaceId + fvid.LocalVertexId] = newVtxId;
                    }

                    //update all face vertex ids to which current vertex should be merged with
                    foreach(var fvid in vtxData.VerticesToMergeWith.SelectMany(elt => this.mVertexDataContainer[elt].FacesList))
                    {
                        this.mIndices[3 * fvid.FaceId + fvid.LocalVertexId] = newVtxId;
                    }

                    //update flags to avoid the vertices that was merged with other
                    vtxData.Merged = true;
                    foreach(var vtxId in vtxData.VerticesToMergeWith)
                    {
                        this.mVertexDataContainer[vtxId].Merged = true;
                    }
                }
            }

            UpdateIndicesAndPositions(out newIndices, out newPositions);
        }

        /// <summary>
        /// New ids follow first appearance in the index list, so positions replaced by a weld or
        /// never referenced get no id and are dropped. Indices beginning (7,2,7,5) map 7 to 0, 2 to
        /// 1 and 5 to 2.
        /// </summary>
        private void UpdateIndicesAndPositions(out IArray<int> newIndices, out IArray<Vector3> newPositions)
        {
            //remove duplicates
            Dictionary<int, int> mappingToNewIndices = this.mIndices.Distinct().Select((x, i) => new { Item = x, Index = i }).ToDictionary(x=>x.Item, x=>x.Index);

            //remove unused vertices
            newPositions = ImmutableArray.ToIArray(mappingToNewIndices.Select(pair => this.mPositions[pair.Key]));

            //create a new indices array by mapping indices to new vertices positions
            List<int> newIndicesList = new List<int>();
            for(int i=0; i<this.mIndices.Count/3; ++i)
            {
                newIndicesList.Add(mappingToNewIndices[this.mIndices[3*i]]);
                newIndicesList.Add(mappingToNewIndices[this.mIndices[3*i+1]]);
                newIndicesList.Add(mappingToNewIndices[this.mIndices[3*i+2]]);
                
            }

            newIndices = ImmutableArray.ToIArray(newIndicesList);
        }
        
        private static Vector3 MiddlePosition(Vector3 position1, Vector3 position2)
        {
            Vector3 result = position1 + position2;
            result /= 2.0f;

            return result;
        }
    }
}
