/*
 * Stores a spline as a set of line segments inside a TriMesh, so that segments index into one
 * shared vertex pool. Each segment is a degenerate triangle (a, b, a) in the topology channel.
 * Optional tangent, segment type and material ID data ride along as mesh channels. The
 * constructors build flat pair lists and hand them to SetUpSplineData, which packs them into
 * triples; the index accessors unpack them by dropping every third entry. The setters return a new
 * Spline instead of changing this one, while Length and InterpolationFunc are computed on first
 * use and cached.
 */
using Microsoft.Xna.Framework;
using Autodesk.Sequences;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Geometry3D {
	/// <summary>
	/// Catenation of polyline segments, where the endpoints of the segments can be shared among multiple
	/// polylines without having to be duplicated in vertex buffers.
	/// 
	/// For 3D splines (3 dimensional vertex locations), TangentsChannelName stores tangents, 
	/// and SegmentTypesChannelName stores what kind of segments they are (0 == linear).
	/// 
	/// For 2D splines  (2 dimensional vertex locations), MaterialIDsChannelName stores the ID of the line type used to 
	/// draw this spline segment, and VertexColorsChannelName stores colors for the segment endpoints.
	/// </summary>
	public class Spline {
		/// <summary>
		/// A value of -1 marks the length as not yet computed; Length fills it in on first read,
		/// and a computed length of 0 stays cached.
		/// </summary>
		private float _length = -1.0f;
		/// <summary>
		/// Starts as the default origin-returning function; InterpolationFunc replaces it once, and
		/// only for a non-empty spline.
		/// </summary>
		private Func<float, Vector3> _interpolationFunc = DEFAULT_INTERPOLATION_FUNC;

		public const string TangentsChannelName = "Tangents";
		public const string SegmentTypesChannelName = "Segment Types";
		public const string MaterialIDsChannelName = "Material IDs";
		public const string VertexColorsChannelName = "Vertex Colors";

		/// <summary>
		/// These caches of the unpacked pair lists are built on first access and shared by the copy
		/// constructor.
		/// </summary>
		private IArray<int> _segmentVertexIndices;
		private IArray<int> _segmentTangentIndices;
		private TriMesh splineData;
		public IArray<Vector3> VerticesBuffer {
			get {
				return splineData.Vertices;
			}
		}

		/// <summary>
		/// For example, topology indices [0,1,0, 1,2,1] drop positions 2 and 5, giving [0,1, 1,2].
		/// </summary>
		public IArray<int> SegmentVertexIndices {
			get {
				if (_segmentVertexIndices == null) {
					// Each segment is stored as a triangle (a, b, a). Dropping every third index
					// leaves the flat pair list a0, b0, a1, b1, ...
					_segmentVertexIndices = splineData.Indices.Where (
						                        (x, i) => {
							return (i + 1) % 3 != 0;
						});
				}
				return _segmentVertexIndices;                        
			}
		}

		public int SegmentCount {
			get {
				// Every segment takes exactly three topology indices, so 6 indices give 2
				// segments.
				return splineData.Indices.Count / 3;
			}
		}

		public MeshData.IndirectChannel<Vector3> TangentsChannel {
			get {
				// This returns null when the spline was built without tangents, or when the
				// channel is not an indirect Vector3 channel.
				return splineData.MeshData.GetChannel (TangentsChannelName) as MeshData.IndirectChannel<Vector3>;
			}
		}

		public IArray<Vector3> TangentsBuffer {
			get {
				if (TangentsChannel != null) {
					return TangentsChannel.Data;
				} else {
					return ImmutableArray.Nil<Vector3> ();
				}
			}
		}

		public IArray<int> SegmentTangentIndices {
			get {
				// When there is no tangent channel, an empty array is cached, so later calls do
				// not look for the channel again.
				if (_segmentTangentIndices == null) {
					if (TangentsChannel == null) {
						_segmentTangentIndices = ImmutableArray.Nil<int> ();
					} else {
						// The tangent indices use the same (a, b, a) packing as the topology, so
						// the same filter recovers the pairs.
						_segmentTangentIndices = TangentsChannel.Indices.Where (
						                             (x, i) => {
								return (i + 1) % 3 != 0;
							});
					}
				}
				return _segmentTangentIndices;
			}
		}

		public float Length {
			get {
				if (_length == -1.0f) {
					// ShapeOperations.Length receives the whole spline. The result is kept for the
					// lifetime of this instance.
					_length = ShapeOperations.Length (this);

				}
				return _length;
			}
		}


		public MeshData.Channel<int> SegmentTypesChannel {
			get {
				return splineData.MeshData.GetChannel (SegmentTypesChannelName) as MeshData.Channel<int>;
			}
		}

		public IArray<int> SegmentTypes {
			get {
				if (SegmentTypesChannel == null) {
					// With no stored channel, every segment reports type 0, which is Linear.
					return ImmutableArray.Repeat (0, SegmentCount);
				} else {
					return SegmentTypesChannel.Data;
				}
			}
		}

		public Spline SetSegmentTypes (IArray<int> segmentTypes) {
			// There must be exactly one type per segment, otherwise construction fails.
			if (segmentTypes.Count != SegmentCount) {
				throw new Exception (string.Format (Resources.Resource.InvalidSplineConstruction, "Wrong number of segment types."));
			}
			// This wraps the channel-assigned mesh data in a new Spline. The cached length and
			// interpolation function of this instance are not carried over.
			return new Spline(new TriMesh(splineData.MeshData.CreateAndAssignChannel(SegmentTypesChannelName, MeshData.ChannelType.Face, segmentTypes)));
		}


		public MeshData.Channel<int> MaterialIDsChannel {
			get {
				return splineData.MeshData.GetChannel (MaterialIDsChannelName) as MeshData.Channel<int>;
			}
		}

		public IArray<int> MaterialIDs {
			get {
				if (MaterialIDsChannel != null) {
					return MaterialIDsChannel.Data;
				} else {
					// With no channel, every segment reports material ID 0.
					return ImmutableArray.Repeat (0, SegmentCount);
				}
			}
		}

		public Spline SetMaterialIDs (IArray<int> materialIds) {
			if (materialIds.Count != SegmentCount) {
				throw new Exception (string.Format (Resources.Resource.InvalidSplineConstruction, "Wrong number of material ID's."));
			}
			return new Spline(new TriMesh(splineData.MeshData.CreateAndAssignChannel(MaterialIDsChannelName, MeshData.ChannelType.Face, materialIds)));
		}

		/// <summary>
		/// This wraps an existing TriMesh directly. The setters, CombineSplines and
		/// SplitIntoElements all use it.
		/// </summary>
		private Spline(TriMesh sd) {
			this.splineData = sd;
		}

		public Spline() {
			this.splineData = TriMesh.EmptyMesh;
		}

		/// <summary>
		/// Both tangent arrays are empty, so the main constructor zero-fills them and marks every
		/// segment Linear.
		/// </summary>
		public Spline(IArray<Vector3> vertices, bool closed) : this (vertices, ImmutableArray.Nil<Vector3>(), ImmutableArray.Nil<Vector3>(), closed) {
		}

		/// <summary>
		/// An open polyline of 4 vertices gives 3 segments; a closed one gives 4, and the last
		/// segment runs from vertex 3 back to vertex 0.
		/// </summary>
		public Spline(IArray<Vector3> vertices, IArray<Vector3> tangentAArray, IArray<Vector3> tangentBArray, bool closed) {
			int tangentMode = 1;
			int segCount;
			if (closed) {
				segCount = vertices.Count;
			} else {
				segCount = vertices.Count - 1;
			}


			// Segments are Bezier (1) only when both tangent arrays are supplied; if either is
			// missing, the whole spline becomes Linear (0).
			if (tangentAArray.Count == 0 || tangentBArray.Count == 0) {
				tangentMode = 0;
			}

			if (tangentAArray.Count == 0) {
				tangentAArray = ImmutableArray.Repeat (new Vector3 (0.0f, 0.0f, 0.0f), segCount);
				tangentMode = 0;
			}
			if (tangentBArray.Count == 0) {
				tangentBArray = ImmutableArray.Repeat (new Vector3 (0.0f, 0.0f, 0.0f), segCount);
				tangentMode = 0;
			}
			// Only closed splines check the tangent count against segCount. Open splines are only
			// checked for equal array lengths.
			if (closed) {
				if (tangentAArray.Count != segCount || tangentBArray.Count != segCount) {
					throw new Exception (string.Format (Resources.Resource.InvalidSplineConstruction, "Segments are missing tangent information. Tangent arrays must be equal to vertices - 1 for open ended splines, equal to vertices for closed."));
				}
			}
			if (tangentAArray.Count != tangentBArray.Count) {
				throw new Exception (string.Format (Resources.Resource.InvalidSplineConstruction, "tangentAArray and tangentBArray must be the same length."));
			}

			// For 3 closed vertices the pairs are 0,1, 1,2, 2,0.
			var pointPairs = new List<int> ();
			for (int i = 0; i < vertices.Count - 1; i++) {
				pointPairs.Add (i);
				pointPairs.Add (i + 1);
			}
			if (closed) {
				pointPairs.Add (vertices.Count - 1);
				pointPairs.Add (0);
			}

			// A tangents come first and B tangents follow. Segment i therefore uses A[i] and B[i],
			// found at i and i + A.Count; with A.Count 3, segment 1 uses indices 1 and 4.
			var concatedTangents = ImmutableArray.Concat (tangentAArray, tangentBArray);

			var tangentIndexPairs = new List<int> ();
			for (int i = 0; i < pointPairs.Count / 2; i++) {
				tangentIndexPairs.Add (i);
				tangentIndexPairs.Add (i + tangentAArray.Count);
			}

			// Every segment gets the same type, so a spline built this way is wholly Linear or
			// wholly Bezier.
			var allTangentMode = ImmutableArray.Repeat (tangentMode, pointPairs.Count / 2);
			SetUpSplineData (vertices, pointPairs.ToIArray (), concatedTangents, tangentIndexPairs.ToIArray (), allTangentMode);
		}


		public Spline(IArray<Vector3> verticesBuffer, IArray<int> segmentVertexIndices, IArray<Vector3> tangentBuffer, IArray<int> segmentTangentIndices, IArray<int> segmentTypes) {
			// Indices come in start/end pairs, so an odd count cannot describe whole segments.
			if (segmentVertexIndices.Count % 2 != 0) {
				throw new Exception (string.Format (Resources.Resource.InvalidSplineConstruction, "The segmentVertexIndices arrays must be an even number. The segmentTangentIndices array must either be empty or the same size as segmentVertexIndices."));
			}
			if ((segmentTangentIndices.Count % 2 != 0) || ((!segmentTangentIndices.IsEmpty ()) && (segmentVertexIndices.Count != segmentTangentIndices.Count))) {
				throw new Exception(string.Format (Resources.Resource.InvalidSplineConstruction, "The segmentTangentIndices array must either be empty or the same size as segmentVertexIndices."));
			}
			var segTypes = segmentTypes;
			if (segmentTypes.Count == 0) {
				// When no types are given, each segment defaults to Linear.
				segTypes = ImmutableArray.Repeat (0, segmentVertexIndices.Count / 2);
			}
			SetUpSplineData (verticesBuffer, segmentVertexIndices, tangentBuffer, segmentTangentIndices, segTypes);
		}

		/// <summary>
		/// Each pair (a, b) is expanded into the triple (a, b, a), so pairs [0,1, 1,2] become
		/// [0,1,0, 1,2,1].
		/// </summary>
		private void SetUpSplineData (IArray<Vector3> verticesBuffer, IArray<int> segmentVertexIndices, IArray<Vector3> tangentBuffer, IArray<int> segmentTangentIndices, IArray<int> segmentTypes) {
			int numSegs = segmentVertexIndices.Count / 2;

			var topologyIndices = new List<int> (numSegs * 3);
			for (int i = 0; i < numSegs; i++) {
				topologyIndices.Add (segmentVertexIndices [i * 2]);
				topologyIndices.Add (segmentVertexIndices [i * 2 + 1]);
				topologyIndices.Add (segmentVertexIndices [i * 2]);
			}

			var channels = new List<MeshData.BaseChannel> ();

			// The tangent channel is added only when there is one tangent pair per segment and the
			// buffer holds data. Otherwise tangents are dropped, and TangentsBuffer later reads as
			// empty.
			if (segmentTangentIndices.Count == numSegs * 2 && !segmentTangentIndices.IsEmpty () && !tangentBuffer.IsEmpty ()) {
				var tanIdxs = new List<int> (numSegs * 3);
				for (int i = 0; i < numSegs; i++) {
					tanIdxs.Add (segmentTangentIndices [i * 2]);
					tanIdxs.Add (segmentTangentIndices [i * 2 + 1]);
					tanIdxs.Add (segmentTangentIndices [i * 2]);
				}
				MeshData.IndirectChannel<Vector3> tangents = new MeshData.IndirectChannel<Vector3> (TangentsChannelName, MeshData.ChannelType.FaceVertex, tangentBuffer, tanIdxs.ToIArray ());
				channels.Add (tangents);
			}
			// A type list of the wrong length is left out rather than rejected, so SegmentTypes
			// then reports all zeros.
			if (segmentTypes.Count == numSegs) {
				var types = new MeshData.Channel<int> (SegmentTypesChannelName, MeshData.ChannelType.Face, segmentTypes);
				channels.Add (types);
			}
			// Segments are kept in a triangle mesh: "Topology" holds a triple (a, b, a) per
			// segment; the third slot repeats the segment's own start as padding.
			var triMeshData = new MeshData (MeshData.CreateIndirectChannel (MeshData.TopologyChannelName, MeshData.ChannelType.FaceVertex, verticesBuffer, topologyIndices.ToIArray ()), 0, channels.ToArray ());
			this.splineData = new TriMesh (triMeshData);
		}

		public Spline (Spline s) {
			// The new instance shares the mesh and index caches. Length and the interpolation
			// function are not copied, so they are recomputed.
			this.splineData = s.splineData;
			_segmentVertexIndices = s._segmentVertexIndices;
			_segmentTangentIndices = s._segmentTangentIndices;
		}

		public bool IsEmpty {
			get {
				// The spline is empty when it has no segments, or fewer than two vertices in the
				// buffer.
				return SegmentCount == 0 || VerticesBuffer.Count < 2;
			}
		}

		public bool IsClosed {
			get {
				// This compares the first segment's start with the last segment's end. For pairs
				// 0,1, 1,2, 2,0 both are 0, so the spline counts as closed.
				return !IsEmpty && SegmentVertexIndices.First() == SegmentVertexIndices.Last();
			}
		}

		public static Spline CombineSplines(IArray<Spline> splines) {
			// No inputs yield an empty spline. A single input returns that same instance, not a
			// copy.
			if (splines.Count == 0) {
				return new Spline();
			}
            if (splines.Count == 1) {
                return splines[0];
            }
            return new Spline(TriMesh.Combine(splines.Select(s => s.splineData)));
        }

        public IArray<Spline> SplitIntoElements(IArray<int> subObjectMapping) {
            // The mapping is handed to MeshElements, and each resulting mesh element becomes its
            // own Spline.
            var triMeshElements = splineData.MeshElements(subObjectMapping);
            return triMeshElements.Select(m => new Spline(m));
        }

        public Func<float, Vector3> InterpolationFunc {
            get {
                // The check compares against the default delegate, so the function is built at
                // most once per non-empty instance.
                if (_interpolationFunc == DEFAULT_INTERPOLATION_FUNC && !IsEmpty) {
                    _interpolationFunc = CreateInterpolationFunc();
                }
                return _interpolationFunc;
            }
        }

        private Func<float, Vector3> CreateInterpolationFunc() {
            if (IsEmpty) {
                return DEFAULT_INTERPOLATION_FUNC;
            }
            // Only the first sub-object is sampled, so for a spline with several elements,
            // positions cover just that element.
            var splits = SplitIntoElements(ShapeOperations.SubObjectSegments(this));
            
            var shape = splits[0];


            var pointPairs = ShapeOperations.PointPairs(shape);
            // Distances are straight-line lengths between pair endpoints; tangents and segment
            // types are not consulted here.
            var distances = pointPairs.Select(pp => Vector3.Distance(pp[0], pp[1]));
            var ps = distances.Partial_Sums();
            var totalLength = ps.Last();
            // The amount is a fraction of total arc length. With segment lengths 2 and 3 (sums 2,
            // 5), amount 0.6 targets length 3. The first sum at or above 3 is 5 at index 1, so l =
            // (3-2)/(5-2) = 1/3, a third of the way along the second segment.
            return amt => {
                var targetLength = totalLength * amt;
                int idx = ps.IndexOf(p => p >= targetLength);
                var ppair = pointPairs[idx];
                var dist = distances[idx];
                var curLength = ps[idx];
                var prevLength = curLength - dist;
                var l = (targetLength - prevLength) / (curLength - prevLength);
                return Vector3.Lerp(ppair[0], ppair[1], l);
            };
        }
        /// <summary>
        /// This returns the origin for any input. It is used while a spline is empty.
        /// </summary>
        private static readonly Func<float, Vector3> DEFAULT_INTERPOLATION_FUNC = f => new Vector3(0.0f, 0.0f, 0.0f);
        private static readonly int SAMPLES_PER_SEGMENT = 512;
        /// <summary>
        /// The samples are 512 evenly spaced parameters from 0 to 1 inclusive: x/511, so the first
        /// is 0 and the last is exactly 1.
        /// </summary>
        public static readonly List<float> BEZIER_SAMPLES_PER_SEGMENT = Enumerable.Range(0, SAMPLES_PER_SEGMENT).Select(x => (float)x / (float)(SAMPLES_PER_SEGMENT - 1)).ToList();
	}

	/// <summary>
	/// The kind of a spline segment, as stored in the segment types channel.
	/// </summary>
	public enum SplineSegmentType {
		/// <summary>
		/// These values match the integers stored in the segment types channel. The point
		/// constructor writes 1 when both tangent arrays are present.
		/// </summary>
		Linear = 0,
		Bezier = 1,
	}
}
