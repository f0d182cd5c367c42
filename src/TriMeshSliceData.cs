/*
 * Cuts a triangle mesh by a plane into two meshes: one holds the triangles on the plane's positive
 * side and the other holds those on its negative side. SliceMesh creates a fresh instance and runs
 * SliceMeshOperation. That method copies the input indices and positions, computes each vertex's
 * signed distance, and sorts every face into a positive list, a negative list or a list of faces
 * crossing the plane. Each crossing face is then cut: its own index slots are rewritten, new
 * vertices and triangles are appended to the shared working lists, and every piece is filed on one
 * side. Last, each side's face list is compacted into its own vertex and index arrays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Autodesk.Sequences;

namespace Autodesk.Geometry3D
{
    public class TriMeshSliceData
    {
        /// <summary>
        /// Per-face record for a triangle that crosses the plane: the side of each of its three
        /// corners in index order, plus flags set during classification. IntersectsWithPlane is
        /// true when one corner lies exactly on the plane, and that routes the face to
        /// SplitFaceInTwo; when false, the face is cut by SplitFaceOnTwoPointsIntersection.
        /// </summary>
        private class FacePlaneIntersectionState
        {
            /// <summary>
            /// Indexed by corner 0..2; entries never assigned stay None, the enum's zero value.
            /// </summary>
            private VertexPlaneRelativePosition[] vertexState = new VertexPlaneRelativePosition[3];

            public int FaceId { get; set; }

            /// <summary>
            /// Reads outside 0..2 return None and writes outside that range are ignored, so callers
            /// never get an index exception from this record.
            /// </summary>
            public VertexPlaneRelativePosition this[int vertexId]
            {
                get
                {
                    if(vertexId >= 0 && vertexId < this.vertexState.Length)
                    {
                        return this.vertexState[vertexId];
                    }

                    return VertexPlaneRelativePosition.None;
                }
                set
                {
                    if(vertexId >= 0 && vertexId < this.vertexState.Length)
                    {
                        this.vertexState[vertexId] = value;
                    }
                }
            }

            public bool OnPositiveSide { get; set; }
            public bool OnNegativeSide { get; set; }

            public bool IntersectsWithPlane { get; set; }
        }

        /// <summary>
        /// Side of a corner, decided by the sign of its distance: positive above zero, negative
        /// below, OnPlane at exactly zero.
        /// </summary>
        private enum VertexPlaneRelativePosition
        {
            None = 0,
            PositiveSide,
            OnPlane,
            NegativeSide
        }
        /// <summary>
        /// Working copies of the input indices (three per face) and positions. Cutting rewrites
        /// entries and appends new ones, so face ids at or past the input's face count refer to
        /// triangles created here.
        /// </summary>
        private List<int> indices = null;
        private List<Vector3> positions = null;
        private Plane plane;

        /// <summary>
        /// Face ids collected for each output. A cut face files its original id on one side and its
        /// new pieces on the side chosen by the split.
        /// </summary>
        private List<int> positivePart = new List<int>();
        private List<int> negativePart = new List<int>();
        private List<FacePlaneIntersectionState> intersectingPart = new List<FacePlaneIntersectionState>();

        /// <summary>
        /// Indexed by input vertex id only. Vertices added by cuts have no entry, and none is
        /// needed because each face is cut once, using its original corners.
        /// </summary>
        private IArray<float> verticesPlaneDistance = null;

        /// <summary>
        /// Returns true when both output meshes were built, which happens for every non-null input;
        /// either mesh may still hold no faces. A null input leaves both outputs null and returns
        /// false.
        /// </summary>
        public static bool SliceMesh(TriMesh inputMesh, Plane plane, out TriMesh positiveSideMesh, out TriMesh negativeSideMesh)
        {
            var sliceData = new TriMeshSliceData();
            sliceData.SliceMeshOperation(inputMesh, plane, out positiveSideMesh, out negativeSideMesh);

            return (positiveSideMesh != null && negativeSideMesh != null);
        }

        /// <summary>
        /// Signed distance of each vertex from the plane, computed as dot(v, n) + D, as MonoGame
        /// reads a plane (n.p + D = 0). With n = (0,0,1) and D = -2, the plane z = 2, the vertex
        /// (0,0,5) gives 3, which is the positive side. The normal must already be normalized for
        /// this to be a true distance.
        /// </summary>
        private IArray<float> CalculateVerticesToPlaneDistances(TriMesh mesh)
        {
            return mesh.Vertices.Select(x => Vector3.Dot(x, this.plane.Normal) + this.plane.D);
        }

        /// <summary>
        /// Sorts each input face by the signs of its three corner distances. A face with corners on
        /// one side only, with any others on the plane, goes straight to that side's list. A face
        /// with corners on both sides is recorded for cutting. A face with all three corners
        /// exactly on the plane goes into no list and so appears in neither output.
        /// </summary>
        private void OrderTriMeshFacesRelativeToPlane(TriMesh mesh)
        {
            int facesCount = mesh.NumFaces;
            for(int faceId = 0; faceId < facesCount;  faceId++)
            {
                var faceState = new FacePlaneIntersectionState();
                
                bool positivePredicate = false;
                bool planePredicate = false;
                bool negativePredicate = false;

                for(int vtxId = 0; vtxId < 3; ++vtxId)
                {
                    // Exact zero test: only a distance of exactly 0 counts as on the plane, so a
                    // corner 1e-7 above it is positive.
                    if(this.verticesPlaneDistance[this.indices[3 * faceId + vtxId]] > 0)
                    {
                        positivePredicate = true;
                        faceState[vtxId] = VertexPlaneRelativePosition.PositiveSide;
                    }
                    else if(this.verticesPlaneDistance[this.indices[3 * faceId + vtxId]] < 0)
                    {
                        negativePredicate = true;
                        faceState[vtxId] = VertexPlaneRelativePosition.NegativeSide;
                    }
                    else
                    {
                        planePredicate = true;
                        faceState[vtxId] = VertexPlaneRelativePosition.OnPlane;
                    }
                }

                // Example: distances (0, 2, -1) set both side flags, so the face is cut through
                // its on-plane corner; distances (0, 2, 0) only put the face in the positive list.
                if(planePredicate)
                {
                    if(positivePredicate && negativePredicate)
                    {
                        faceState.FaceId = faceId;
                        faceState.OnNegativeSide = negativePredicate;
                        faceState.OnPositiveSide = positivePredicate;
                        faceState.IntersectsWithPlane = planePredicate;

                        intersectingPart.Add(faceState);
                    }
                    else if(positivePredicate)
                    {
                        this.positivePart.Add(faceId);
                    }
                    else if(negativePredicate)
                    {
                        this.negativePart.Add(faceId);
                    }

                    continue;
                }

                // No corner is on the plane here. Mixed signs such as (1, -2, 3) are recorded with
                // IntersectsWithPlane false, so the face is cut along two edges.
                if(positivePredicate)
                {
                    if(negativePredicate)
                    {
                        faceState.FaceId = faceId;
                        faceState.OnNegativeSide = negativePredicate;
                        faceState.OnPositiveSide = positivePredicate;
                        faceState.IntersectsWithPlane = planePredicate;

                        intersectingPart.Add(faceState);
                    }
                    else
                    {
                        this.positivePart.Add(faceId);
                    }

                    continue;
                }

                if(negativePredicate)
                {
                    this.negativePart.Add(faceId);
                }
            }
        }

        /// <summary>
        /// Cuts a face whose one corner lies on the plane while its other two lie on opposite
        /// sides. The edge opposite the on-plane corner is intersected with the plane to give a new
        /// vertex. The face keeps its on-plane corner and the next corner and takes the new vertex
        /// in its third slot, while an appended face holds the new vertex, the third corner and the
        /// on-plane corner. If no intersection point comes back, the face is filed on neither side.
        /// </summary>
        private void SplitFaceInTwo(FacePlaneIntersectionState faceState, Face3 face)
        {
            // Id the appended face will get, taken before its three indices are added.
            int newFaceId = this.indices.Count/ 3;

            // Original corners are saved here because slot (k+2)%3 is overwritten below.
            int[] faceVertices = new int[3];
            faceVertices[0] = this.indices[3 * faceState.FaceId];
            faceVertices[1] = this.indices[3 * faceState.FaceId + 1];
            faceVertices[2] = this.indices[3 * faceState.FaceId + 2];

            int offsetToVertexOnPlane = -1;
            for(int vtxId = 0; vtxId < 3; ++vtxId)
            {
                if(faceState[vtxId] == VertexPlaneRelativePosition.OnPlane)
                {
                    offsetToVertexOnPlane = vtxId;
                    break;
                }
            }

            Line lineToIntersect = null;
            // Corner 0 pairs with edge BC, corner 1 with CA and corner 2 with AB, which is always
            // the edge opposite the on-plane corner.
            switch(offsetToVertexOnPlane)
            {
                case 0:
                    lineToIntersect = face.BC;
                    break;
                case 1:
                    lineToIntersect = face.CA;
                    break;
                case 2:
                    lineToIntersect = face.AB;
                    break;
                default:
                    return;
            }
            
            Nullable<Vector3> intersectionPoint = Utilities.LineIntersectsPlane(lineToIntersect, ref this.plane);
            if(faceState[offsetToVertexOnPlane] == VertexPlaneRelativePosition.OnPlane && intersectionPoint.HasValue)
            {
                this.positions.Add(intersectionPoint.Value);
                int newVertexId = this.positions.Count - 1;

                // Trace with corner 0 on the plane, corner 1 negative, corner 2 positive and
                // intersection point I: the face becomes (v0, v1, I) on the negative side, and the
                // new face (I, v2, v0) goes on the positive side.
                this.indices[3 * faceState.FaceId + (offsetToVertexOnPlane + 2) % 3] = newVertexId;
                this.indices.Add(newVertexId);
                this.indices.Add(faceVertices[(offsetToVertexOnPlane + 2) % 3]);
                this.indices.Add(faceVertices[offsetToVertexOnPlane]);

                // The side of corner (k+1)%3 decides which piece goes where: the original face
                // keeps that corner, and the new face keeps the other off-plane corner.
                if(faceState[(offsetToVertexOnPlane+1) % 3] == VertexPlaneRelativePosition.NegativeSide)
                {
                    this.negativePart.Add(faceState.FaceId);
                    this.positivePart.Add(newFaceId);
                }
                else
                {
                    this.positivePart.Add(faceState.FaceId);
                    this.negativePart.Add(newFaceId);
                }                
            }
        }

        /// <summary>
        /// Finds the point where the segment between two input vertices meets the plane, by linear
        /// interpolation of their signed distances. With distances -1 and 3, k = 1/4, so the point
        /// lies a quarter of the way from the first vertex to the second. Returns null when the two
        /// distances are equal within float.Epsilon, where the segment runs parallel to the plane
        /// and k would divide by zero.
        /// </summary>
        private Nullable<Vector3> CalculateIntersectionPoint(int v0Id, int v1Id)
        {
            Vector3 p0 = this.positions[v0Id];
            Vector3 p1 = this.positions[v1Id];

            if(Math.Abs(this.verticesPlaneDistance[v1Id] - this.verticesPlaneDistance[v0Id]) > float.Epsilon)
            {
                Vector3 result = new Vector3();
                float k = -1.0f * this.verticesPlaneDistance[v0Id] / (this.verticesPlaneDistance[v1Id] - this.verticesPlaneDistance[v0Id]);

                result.X = p0.X + k * (p1.X - p0.X);
                result.Y = p0.Y + k * (p1.Y - p0.Y);
                result.Z = p0.Z + k * (p1.Z - p0.Z);

                return result;
            }

            return null;
        }

        /// <summary>
        /// Cuts a face that has no corner on the plane and one corner alone on the given side. The
        /// two edges leaving that lone corner are intersected with the plane. The original face is
        /// reduced to the lone corner and the two new points, and the remaining quadrilateral is
        /// covered by two appended triangles that share the first neighbour corner. newFacesIds
        /// receives the two appended face ids; it stays null when no lone corner is found or either
        /// intersection fails, and then the face is left unchanged and unfiled.
        /// </summary>
        private void OnTwoPointsIntersectionPointOnSide(FacePlaneIntersectionState faceState, VertexPlaneRelativePosition vrtxRelativePosition, Face3 face, out List<int> newFacesIds)
        {
            newFacesIds = null;

            int offsetToVtx = -1;
            for(int vtxId = 0; vtxId < 3; ++vtxId)
            {
                if(faceState[vtxId] == vrtxRelativePosition)
                {
                    offsetToVtx = vtxId;
                    break;
                }
            }

            if(offsetToVtx < 0)
            {
                return;
            }

            int idToUpdateWithIntersection1 = 0;
            int idToUpdateWithIntersection2 = 0;
            int neighbourVertex1Id = 0;
            int neighbourVertex2Id = 0;
            Nullable<Vector3> intersectionPoint1 = null;
            Nullable<Vector3> intersectionPoint2 = null;

            // For lone corner c, intersection1 lies on edge c to c+1 and replaces slot c+1, and
            // intersection2 lies on edge c to c+2 and replaces slot c+2 (indices mod 3). The
            // argument order of each vertex pair does not change the point found.
            switch(offsetToVtx)
            {
                case 0:
                {
                    idToUpdateWithIntersection1 = 1;
                    idToUpdateWithIntersection2 = 2;
                    neighbourVertex1Id = this.indices[3 * faceState.FaceId + 1];
                    neighbourVertex2Id = this.indices[3 * faceState.FaceId + 2];
                    intersectionPoint1 = CalculateIntersectionPoint(this.indices[3 * faceState.FaceId], this.indices[3 * faceState.FaceId + 1]);
                    intersectionPoint2 = CalculateIntersectionPoint(this.indices[3 * faceState.FaceId], this.indices[3 * faceState.FaceId + 2]);
                    break;
                }
                case 1:
                {
                    idToUpdateWithIntersection1 = 2;
                    idToUpdateWithIntersection2 = 0;
                    neighbourVertex1Id = this.indices[3 * faceState.FaceId + 2];
                    neighbourVertex2Id = this.indices[3 * faceState.FaceId];
                    intersectionPoint1 = CalculateIntersectionPoint(this.indices[3 * faceState.FaceId + 1], this.indices[3 * faceState.FaceId + 2]);
                    intersectionPoint2 = CalculateIntersectionPoint(this.indices[3 * faceState.FaceId], this.indices[3 * faceState.FaceId + 1]);
                    break;
                }
                case 2:
                {
                    idToUpdateWithIntersection1 = 0;
                    idToUpdateWithIntersection2 = 1;
                    neighbourVertex1Id = this.indices[3 * faceState.FaceId];
                    neighbourVertex2Id = this.indices[3 * faceState.FaceId + 1];
                    intersectionPoint1 = CalculateIntersectionPoint(this.indices[3 * faceState.FaceId + 2], this.indices[3 * faceState.FaceId]);
                    intersectionPoint2 = CalculateIntersectionPoint(this.indices[3 * faceState.FaceId + 1], this.indices[3 * faceState.FaceId + 2]);
                    break;
                }
                default:
                    return;
            }
            if(intersectionPoint1.HasValue && intersectionPoint2.HasValue)
            {
                newFacesIds = new List<int>();

                this.positions.Add(intersectionPoint1.Value);
                int newVtxId1 = this.positions.Count - 1;
                this.positions.Add(intersectionPoint2.Value);
                int newVtxId2 = this.positions.Count - 1;

                // Example with lone corner 0, neighbours n1 and n2, and new points I1 on edge 0-1
                // and I2 on edge 0-2: the face becomes (v0, I1, I2), then (I1, n1, I2) and (I2,
                // n1, n2) are appended, keeping the corner order of the original triangle.
                this.indices[3*faceState.FaceId + idToUpdateWithIntersection1] = newVtxId1;
                this.indices[3*faceState.FaceId + idToUpdateWithIntersection2] = newVtxId2;


                this.indices.Add(newVtxId1);
                this.indices.Add(neighbourVertex1Id);
                this.indices.Add(newVtxId2);
                // Each id is computed right after its triple is appended, so it is the last face
                // index at that moment.
                newFacesIds.Add((this.indices.Count / 3) - 1);

                this.indices.Add(newVtxId2);
                this.indices.Add(neighbourVertex1Id);
                this.indices.Add(neighbourVertex2Id);
                newFacesIds.Add((this.indices.Count / 3) - 1);
            }
        }

        /// <summary>
        /// Picks the lone corner by counting positive corners; with no corner on the plane, the
        /// count is 1 or 2. The lone corner's side gets the reduced original face, and the other
        /// side gets both appended faces. Nothing is filed if the cut fails.
        /// </summary>
        private void SplitFaceOnTwoPointsIntersection(FacePlaneIntersectionState faceState, Face3 face)
        {
            int positiveVtxCount = 0;
            for(int vtxId=0; vtxId<3; ++vtxId)
            {
                if(faceState[vtxId] == VertexPlaneRelativePosition.PositiveSide)
                {
                    positiveVtxCount++;
                }
            }

            List<int> facesIds = null;
            switch(positiveVtxCount)
            {
                case 1:// only one vtx on positive side
                {
                    this.OnTwoPointsIntersectionPointOnSide(faceState, VertexPlaneRelativePosition.PositiveSide, face, out facesIds);
                    if(facesIds != null)
                    {
                        this.positivePart.Add(faceState.FaceId);
                        this.negativePart.AddRange(facesIds);
                    }
                    break;
                }
                case 2:// only 1 vtx on negative side
                {
                    this.OnTwoPointsIntersectionPointOnSide(faceState, VertexPlaneRelativePosition.NegativeSide, face, out facesIds);
                    if(facesIds != null)
                    {
                        this.negativePart.Add(faceState.FaceId);
                        this.positivePart.AddRange(facesIds);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Compacts one side. Each distinct vertex id used by the listed faces gets a new id in
        /// order of first appearance, and only those positions are kept. Faces (5,2,7) and (2,7,9)
        /// map 5 to 0, 2 to 1, 7 to 2 and 9 to 3, giving indices (0,1,2) and (1,2,3).
        /// </summary>
        private void UpdateIndicesAndPositions(List<int> faceList, out List<int> newIndices, out List<Vector3> newPositions)
        {
            var indicesList = new List<int>();

            foreach(var f in faceList)
            {
                indicesList.Add(this.indices[3 * f]);
                indicesList.Add(this.indices[3 * f + 1]);
                indicesList.Add(this.indices[3 * f + 2]);
            }

            Dictionary<int, int> mappingToNewIndices = indicesList.Distinct().Select((x, i) => new { Item = x, Index = i }).ToDictionary(x=>x.Item, x=>x.Index);

            newIndices = new List<int>();
            newPositions = mappingToNewIndices.Select(pair => this.positions[pair.Key]).ToList();

            foreach(var f in faceList)
            {
                newIndices.Add(mappingToNewIndices[indices[3*f]]);
                newIndices.Add(mappingToNewIndices[indices[3*f+1]]);
                newIndices.Add(mappingToNewIndices[indices[3*f+2]]);
            }
        }

        /// <summary>
        /// The steps must run in this order. Distances need the plane and the positions,
        /// classification needs the distances, and cutting appends to the lists that the compaction
        /// reads. Face geometry for cutting comes from the input mesh, which the working positions
        /// still match for original vertex ids.
        /// </summary>
        private bool SliceMeshOperation(TriMesh inputMesh, Plane plane, out TriMesh positiveSideMesh, out TriMesh negativeSideMesh)
        {
            positiveSideMesh = null;
            negativeSideMesh = null;
            if(inputMesh == null)
            {
                return false;
            }

            this.indices = inputMesh.Indices.ToList();
            this.positions = inputMesh.Vertices.ToList();
            
            this.plane = plane;
            this.plane.Normal = Vector3.Normalize(this.plane.Normal);
            this.verticesPlaneDistance = this.CalculateVerticesToPlaneDistances(inputMesh);

            this.OrderTriMeshFacesRelativeToPlane(inputMesh);

            if(this.intersectingPart != null && this.intersectingPart.Count > 0)
            {
                foreach(var faceState in this.intersectingPart)
                {
                    // Each crossing face appears once in this list, so it is cut exactly once.
                    var face = inputMesh.GetFace(faceState.FaceId);

                    if(faceState.IntersectsWithPlane)
                    {
                        this.SplitFaceInTwo(faceState, face);
                    }
                    else//faceState.IntersectsWithPlane is false: applicable only for the output of OrderTriMeshFacesRelativeToPlane function
                    {
                        this.SplitFaceOnTwoPointsIntersection(faceState, face);
                    }

                }
                
            }

            List<int> resultIndicesOnPositiveSide;
            List<Vector3> resultPositionsOnPositiveSide;

            List<int> resultIndicesOnNegativeSide;
            List<Vector3> resultPositionsOnNegativeSide;

            // Both sides draw on the same working positions, so a vertex on the cut appears in
            // each output under its own new id.
            this.UpdateIndicesAndPositions(positivePart, out resultIndicesOnPositiveSide, out resultPositionsOnPositiveSide);
            this.UpdateIndicesAndPositions(negativePart, out resultIndicesOnNegativeSide, out resultPositionsOnNegativeSide);
            
            positiveSideMesh = new TriMesh(ImmutableArray.ToIArray(resultPositionsOnPositiveSide), ImmutableArray.ToIArray(resultIndicesOnPositiveSide));
            negativeSideMesh = new TriMesh(ImmutableArray.ToIArray(resultPositionsOnNegativeSide), ImmutableArray.ToIArray(resultIndicesOnNegativeSide));

            return true;
        }
    }
}
