using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Geometry3D.Resources;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// The MeshData class provides all functionality to create and modify triangular meshes.
    /// </summary>
    public class MeshData
    {
        public const string TopologyChannelName     = "Topology";
        public const string VertexNormalsChannelName = "Vertex normal";

        public MeshData(int subObjectLevel = 0)
        {
            this.SubObjectLevel = subObjectLevel;
        }

        public MeshData() : this(0)
        {
        }

        public MeshData(IEnumerable<BaseChannel> channels, int subObjectLevel = 0) : this(subObjectLevel)
        {
            if (channels == null) return;

            var cs = channels.ToList();

            IndirectChannel<Vector3> topologyChannel = null;
            // The topology is looked up by name and taken out of the list, so it can be passed
            // separately to SetupChannels.
            if (cs.Any(c => c.Name == TopologyChannelName))
            {
                BaseChannel maybeTopologyChannel = cs.First(c => c.Name == TopologyChannelName);
                if (maybeTopologyChannel != null)
                {
                    // A channel named Topology that is not an IndirectChannel of Vector3 stays in
                    // the list, and SetupChannels then throws for a missing topology.
                    topologyChannel = maybeTopologyChannel as IndirectChannel<Vector3>;
                }

                if (topologyChannel != null)
                {
                    cs.Remove(topologyChannel);
                }
            }

            SetupChannels(topologyChannel, cs.ToArray());
        }

        public MeshData(IndirectChannel<Vector3> topology, int subObjectLevel = 0, params BaseChannel[] channels) : this(subObjectLevel)
        {
            SetupChannels(topology, channels);
        }

        /// <summary>
        /// Creates a new MeshData object with vertex and index data and the specified sub-object level.
        /// </summary>
        public MeshData(IArray<Vector3> vertices, IArray<int> indices, int subObjectLevel = 0) : this(CreateIndirectChannel(TopologyChannelName, ChannelType.FaceVertex, vertices, indices), subObjectLevel)
        {
        }

        protected void SetupChannels(IndirectChannel<Vector3> topology, params BaseChannel[] channels)
        {
            if (topology == null)
            {
                throw new Exception(Resource.UnableToCreateMeshWithoutTopologyChannel);
            }

            // Each face takes exactly three indices, so any other count cannot describe triangles.
            if (topology.Indices.Count % 3 != 0)
            {
                throw new Exception(Resource.TriangleIndexListCountMustBeDivisibleByThree);
            }

            // The topology is rebuilt under the fixed name and as face-vertex type, whatever name
            // or type it had when passed in.
            var topologyChannel = CreateIndirectChannel(TopologyChannelName, ChannelType.FaceVertex, topology.Data, topology.Indices);
            // The topology must be added before any other channel, because validation sizes come
            // from NumFaces and NumVertices, which read it.
            Channels.Add(topologyChannel.Name, topologyChannel);

            foreach (var channel in channels)
            {
                // A second channel named Topology is silently skipped rather than rejected as a
                // duplicate.
                if (channel.Name != TopologyChannelName)
                {
                    AddChannel(channel);
                }
            }
        }

        /// <summary>
        /// Adds the given Channel to the set of Channels belonging to this MeshData object.
        /// </summary>
        /// <param name="channel">The Channel to be added.</param>
        protected void AddChannel(BaseChannel channel)
        {
            ValidateChannel(channel);

            // Channel names are unique within a mesh; a duplicate name throws instead of replacing
            // the existing channel.
            if (Channels.ContainsKey(channel.Name))
            {
                throw new Exception(string.Format(Resource.ChannelAlreadyExists, channel.Name));
            }

            Channels.Add(channel.Name, channel);
        }

        /// <summary>
        /// Checks that the size of the channel data is equal to the expected size. If not, throws an exception.
        /// </summary>
        /// <param name="channel">The Channel to be validated.</param>
        /// <param name="expected">The expected size of the Channel data.</param>
        private void ValidateChannel(BaseChannel channel, int expected)
        {
            var size = channel.ChannelDataSize;
            if (size == expected) return;
            throw new Exception(string.Format(Resource.ChannelOfTypeHasIncorrectSize, channel.Name, channel.ChannelTypeName, size, expected));
        }

        /// <summary>
        /// Validates the channel type (e.g., per-vertex or per-face) and data to ensure that it corresponds with the side of the mesh topology.
        /// </summary>
        /// <param name="channel">The Channel to be validated.</param>
        private void ValidateChannel(BaseChannel channel)
        {
            // Only the topology is required to be face-vertex; other channel names may use any
            // channel type.
            if (channel.Name == TopologyChannelName && channel.ChannelType != ChannelType.FaceVertex)
            {
                throw new Exception(string.Format(Resource.ChannelTypeMustBeFaceVertex, TopologyChannelName));
            }

            switch (channel.ChannelType)
            {
            case ChannelType.FaceEdge:
                ValidateChannel(channel, NumEdges);
                break;

            case ChannelType.Face:
                ValidateChannel(channel, NumFaces);
                break;

            case ChannelType.Vertex:
                ValidateChannel(channel, NumVertices);
                break;

            case ChannelType.FaceVertex:
                ValidateChannel(channel, NumFaceVertices);
                break;

            // Custom channels have no size rule.
            case ChannelType.Custom:
                break;
            }
        }

        /// <summary>
        /// Creates a non-indexed channel object with the given typed data and given channel type.
        /// </summary>
        /// <typeparam name="T">The data type of the channel.</typeparam>
        /// <param name="name">The name of the channel.</param>
        /// <param name="type">The channel type of the channel.</param>
        /// <param name="data">The data to append to the channel.</param>
        /// <returns>A non-indexed Channel with the given data type, channel type, and data.</returns>
        public static Channel<T> CreateChannel<T>(string name, ChannelType type, IArray<T> data)
        {
            return new Channel<T>(name, type , data);
        }

        /// <summary>
        /// Creates an indexed channel object with the given typed data, indices, and given channel type.
        /// </summary>
        /// <typeparam name="T">The data type of the channel.</typeparam>
        /// <param name="name">The name of the channel.</param>
        /// <param name="type">The channel type of the channel.</param>
        /// <param name="data">The data to append to the channel.</param>
        /// <param name="indices">The indices of the appended data.</param>
        /// <returns>An indexed Channel with the given data type, channel type, data, and indices.</returns>
        public static IndirectChannel<T> CreateIndirectChannel<T>(string name, ChannelType type, IArray<T> data, IArray<int> indices)
        {
            return new IndirectChannel<T>(name, type, data, indices);
        }

        /// <summary>
        /// Adds a non-indexed channel with the given typed data and given channel type to the set of channels.
        /// </summary>
        /// <typeparam name="T">The data type of the channel.</typeparam>
        /// <param name="name">The name of the channel.</param>
        /// <param name="type">The channel type of the channel.</param>
        /// <param name="data">The data to append to the channel.</param>
        protected void AddChannel<T>(string name, ChannelType type, IArray<T> data)
        {
            AddChannel(CreateChannel(name, type, data));
        }

        /// <summary>
        /// Adds an indexed channel with the given typed data, indices, and given channel type to the set of channels.
        /// </summary>
        /// <typeparam name="T">The data type of the channel.</typeparam>
        /// <param name="name">The name of the channel.</param>
        /// <param name="type">The channel type of the channel.</param>
        /// <param name="data">The data to append to the channel.</param>
        /// <param name="indices">The indices of the appended data.</param>
        protected void AddIndirectChannel<T>(string name, ChannelType type, IArray<T> data, IArray<int> indices)
        {
            AddChannel(CreateIndirectChannel(name, type, data, indices));
        }

        /// <summary>
        /// Creates a new MeshData instance with the specified channels and sub-object level.
        /// </summary>
        public virtual MeshData CreateMeshDataObject(IEnumerable<BaseChannel> channels, int subObjectLevel = 0)
        {
            return new MeshData(channels, subObjectLevel);
        }

        /// <summary>
        /// Appends the specified channels to this instance.
        /// </summary>
        public MeshData AppendChannels(params BaseChannel[] channels)
        {
            // A channel whose name already exists makes the new mesh throw a duplicate-name error;
            // use AssignChannel to replace it.
            return CreateMeshDataObject(Channels.Values.Concat(channels), SubObjectLevel);
        }

        /// <summary>
        /// Removes channels specified by name arguments.
        /// </summary>
        /// <returns>New MeshData instance of this one but with specified channels removed.</returns>
        public MeshData RemoveChannels(params string[] names)
        {
            // A name given twice throws here, because ToDictionary does not allow duplicate keys.
            var lookup = names.ToDictionary(k => k, k => k);
            // Removing the topology makes the new mesh throw, since a mesh cannot be built without
            // one.
            return CreateMeshDataObject(Channels.Values.Where(c => !lookup.ContainsKey(c.Name)), SubObjectLevel);
        }

        /// <summary>
        /// Adds the channel to the MeshData instance or replaces it if it already exists.
        /// </summary>
        public MeshData AssignChannel(BaseChannel channel)
        {
            var existingChannel = GetChannel(channel.Name);
            if (existingChannel == null)
            {
                return AppendChannels(channel);
            }
            return ReplaceChannel(existingChannel, channel);
        }

        /// <summary>
        /// Creates new channel of T and adds it to the MeshData instance. If channel by that name already exists it is replaced.
        /// </summary>
        public MeshData CreateAndAssignChannel<T>(string channelName, ChannelType type, IArray<T> data)
        {
            return AssignChannel(CreateChannel(channelName, type, data));
        }

        /// <summary>
        /// Replaces one channel with another, returning a new MeshData instance with the target channel.
        /// </summary>
        public MeshData ReplaceChannel(BaseChannel source, BaseChannel target)
        {
            if (target == null && source == null)
            {
                return this;
            }

            if (target == null)
            {
                return RemoveChannels(source.Name);
            }

            if (source == null)
            {
                return AppendChannels(target);
            }

            // A replacement must have the same concrete type, channel type and data size, so the
            // new mesh stays consistent with the topology.
            if (!source.CanReplaceChannel(target))
            {
                throw new Exception(string.Format(Resource.UnableToReplaceChannelName, source.Name, target.Name));
            }

            // The old channel is matched by name, so the target may carry a different name than
            // the source.
            var newChannels = Channels.Values.Where(c => c.Name != source.Name).ToList();
            newChannels.Add(target);

            return CreateMeshDataObject(newChannels, SubObjectLevel);
        }

        /// <summary>
        /// Concatenates a list of MeshData objects into a single MeshData object.
        /// <para/>
        /// If the passed MeshData objects have two channels with the same name and type (e.g., Channels["Mesh Color"]),
        /// the function will concatenate corresponding channels together from each mesh.
        /// If any of the MeshData objects lacks a given channel, the function will ignore that channel from all meshes.
        /// </summary>
        /// <param name="xs">An array of MeshData objects to concatenate.</param>
        public static MeshData Concatenate(MeshData[] xs)
        {
            var n = xs.Length;
            switch (n)
            {
            case 0:
                return new MeshData();

            case 1:
                // A single mesh is returned as is, not copied.
                return xs[0];

            default:
                var meshChannels = new List<BaseChannel>();

                // Channel names come from the first mesh only, so channels present only in later
                // meshes are left out.
                foreach (var name in xs[0].EnabledChannelNames)
                {
                    var channels = xs.Select(x => x.GetChannel(name)).ToIArray();
                    // A channel missing from any mesh is left out of the result entirely.
                    if (!channels.Any(x => x == null))
                    {
                        // Concatenation is dispatched on the first mesh's channel, so its concrete
                        // type decides how all the others are joined.
                        var concatenatedChannel = xs[0].GetChannel(name).Concatenate(channels);
                        if (concatenatedChannel != null)
                        {
                            meshChannels.Add(concatenatedChannel);
                        }
                    }
                }
                // The result is built with a sub-object level of zero, whatever the input meshes
                // had.
                return xs[0].CreateMeshDataObject(meshChannels);
            }
        }

        /// <summary>
        /// Creates a new mesh from this mesh and a key that maps new faces to old faces.
        /// <para/>
        /// Face ids outside the range of this mesh's faces are discarded.
        /// </summary>
        /// <param name="newFaceIds">An array of ids indicating the faces of this mesh.</param>
        public MeshData RemapFaces(IArray<int> newFaceIds)
        {
            // Face count comes from the topology index list, three indices per triangle; a
            // topology with 12 indices gives 4 faces.
            var currentFaceCount = Topology.Indices.Count / 3;
            // Ids below zero or at or past the face count are dropped here, so the new mesh can
            // have fewer faces than newFaceIds has entries. Duplicate ids are kept and yield
            // repeated faces.
            var newIds = newFaceIds.Where(faceId => 0 <= faceId && faceId < currentFaceCount);
            var n = newIds.Count;

            // Each kept face contributes three face-vertex slots, laid out in the same order as
            // the face ids.
            var newFaceVertexIds = new int[n * 3];

            for (var i = 0; i < n; ++i)
            {
                // Face f owns face-vertex slots 3f, 3f+1 and 3f+2; for face 5 these are 15, 16 and
                // 17.
                newFaceVertexIds[i * 3] = (newIds[i]) * 3;
                newFaceVertexIds[i * 3 + 1] = newIds[i] * 3 + 1;
                newFaceVertexIds[i * 3 + 2] = newIds[i] * 3 + 2;
            }

            // Vertex ids are taken in first-seen order with duplicates removed, so a vertex shared
            // by several kept faces appears once.
            var newVertexIds = newFaceVertexIds.Select(i => Topology.Indices[i]).Distinct().ToIArray();

            var newChannels = new List<BaseChannel>();

            foreach (var channel in Channels.Values)
            {
                if (channel.ChannelType == ChannelType.Vertex)
                {
                    // Per-vertex channels are reduced to the vertices used by the kept faces.
                    newChannels.Add(channel.Remap(newVertexIds));
                }
                else if (channel.ChannelType == ChannelType.Face)
                {
                    newChannels.Add(channel.Remap(newIds));
                }
                else if (channel.ChannelType == ChannelType.FaceEdge || channel.ChannelType == ChannelType.FaceVertex)
                {
                    // Face-edge and face-vertex channels share the same three-per-face layout, so
                    // both are remapped with the face-vertex slot list. The topology channel goes
                    // through this branch too and compacts its vertex data.
                    newChannels.Add(channel.Remap(newFaceVertexIds.ToIArray()));
                }
            }

            // Channels of type Custom match no branch above and are not carried into the new mesh.
            return CreateMeshDataObject(newChannels, SubObjectLevel);
        }

        /// <summary>
        /// Creates a new mesh from this mesh and a key that maps new vertices to old vertices.
        /// <para/>
        /// Only per-vertex channels are remapped; custom channels are dropped.
        /// </summary>
        /// <param name="vertexIds">An array of ids indicating the vertices of this mesh.</param>
        public MeshData RemapVertices(IArray<int> vertexIds)
        {
            var newChannels = new List<BaseChannel>();
            // The topology's indices name old vertices; this gives each its new id, or -1 when it
            // is not kept.
            var newVertexIds = Enumerable.Repeat(-1, Topology.Data.Count).ToArray();
            for (var i = 0; i < vertexIds.Count; ++i) newVertexIds[vertexIds[i]] = i;

            foreach (var channel in Channels.Values)
            {
                switch (channel.ChannelType)
                {
                case ChannelType.Vertex:
                    newChannels.Add(channel.Remap(vertexIds));
                    break;

                case ChannelType.Face:
                    // Face and face-based channels are kept unchanged, since only vertices are
                    // reordered.
                    newChannels.Add(channel);
                    break;

                case ChannelType.FaceEdge:
                case ChannelType.FaceVertex:
                    // The topology keeps only the chosen vertices, as the vertex channels do, and
                    // its indices are renumbered to them.
                    newChannels.Add(channel.Name == TopologyChannelName ? CreateIndirectChannel(TopologyChannelName, ChannelType.FaceVertex, Topology.Data.SelectByIndex(vertexIds), Topology.Indices.Select(i => newVertexIds[i])) : channel);
                    break;
                }
            }

            return CreateMeshDataObject(newChannels, SubObjectLevel);
        }

        public MeshData ClearVertexData()
        {
            // The topology is face-vertex type, so it survives this filter and the mesh can still
            // be built.
            return new MeshData(Channels.Values.Where(c => c.ChannelType != ChannelType.Vertex), SubObjectLevel);
        }

        /// <summary>
        /// Retrieves the topology channel defining the faces of this mesh, or an empty one if there is none.
        /// </summary>
        public IndirectChannel<Vector3> GetTopologyChannel()
        {
            var topologyChannel = GetChannel(TopologyChannelName) as IndirectChannel<Vector3>;
            if (topologyChannel == null)
            {
                // The fallback topology is empty, so NumFaces and NumVertices both read as zero.
                return new IndirectChannel<Vector3>(TopologyChannelName, ChannelType.FaceVertex, ImmutableArray.Create(new Vector3[0]), ImmutableArray.Create(new int[0]));
            }
            return topologyChannel;
        }

        /// <summary>
        /// Retrieves the channel with the given name.
        /// </summary>
        public BaseChannel GetChannel(string name)
        {
            if (Channels.ContainsKey(name))
            {
                return Channels[name];
            }

            return null;
        }

        /// <summary>
        /// Determines if the mesh supports the channel with the given name.
        /// </summary>
        public bool IsChannelSupported(string name)
        {
            return GetChannel(name) != null;
        }

        /// <summary>
        /// Levels of sub-object that a MeshData object's providers can be initialized for.
        /// </summary>
        public int SubObjectLevel
        {
            get;
            protected set;
        }

        /// <summary>
        /// The total number of unique faces (triangles).
        /// </summary>
        public int NumFaces
        {
            get
            {
                // Topology is never null, because a missing channel is replaced by an empty one.
                if (Topology == null)
                {
                    return 0;
                }
                return Topology.Indices.Count / 3;
            }
        }

        /// <summary>
        /// The total number of unique vertices.
        /// </summary>
        public int NumVertices => Topology.Data.Count;

        /// <summary>
        /// Number of face edges (three per face).
        /// </summary>
        public int NumEdges => NumFaces * 3;

        /// <summary>
        /// Number of face vertices (three per face).
        /// </summary>
        public int NumFaceVertices => NumFaces * 3;

        private IndirectChannel<Vector3> _topology;

        /// <summary>
        /// The topology channel holding vertices and indices.
        /// </summary>
        public IndirectChannel<Vector3> Topology => _topology ?? (_topology = GetTopologyChannel());

        public IArray<int> Indicies => Topology.Indices;

        public IArray<Vector3> Vertices => Topology.Data;

        /// <summary>
        /// Returns the names of the channels of this mesh.
        /// </summary>
        public IEnumerable<string> EnabledChannelNames => Channels.Keys;

        /// <summary>
        /// The mesh channels contained in a Mesh object, keyed by name.
        /// </summary>
        public readonly Dictionary<string, BaseChannel> Channels = new Dictionary<string, BaseChannel>();

        /// <summary>
        /// Describes the topological channels that user code can access.
        /// </summary>
        public enum ChannelType
        {
            FaceEdge = 0,
            Vertex,
            Face,
            FaceVertex,
            Custom,
            Unknown
        }

        /// <summary>
        /// Channel class for mesh.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class Channel<T> : BaseChannel
        {
            public Channel(string name, ChannelType channelType, IArray<T> data)
            {
                Name = name;
                ChannelType = channelType;
                Data = data;
            }

            public IArray<T> Data
            {
                get;
                protected set;
            }

            /// <summary>
            /// For plain channels the checked size is the number of data entries.
            /// </summary>
            public override int ChannelDataSize => Data.Count;

            public override BaseChannel Remap(IArray<int> newIndices)
            {
                return new Channel<T>(Name, ChannelType, Data.SelectByIndex(newIndices));
            }

            public override BaseChannel Concatenate(IArray<BaseChannel> channels)
            {
                // An empty input yields null, and Concatenate in MeshData then drops that channel.
                if (channels.Count == 0) return null;
                if (channels.Count == 1) return channels[0];

                for (var i = 0; i < channels.Count; ++i)
                {
                    var channel = channels[i];
                    // Any mismatch in type, name or channel type gives null rather than an
                    // exception, and the caller skips the channel.
                    if (!(channel is Channel<T>)) return null;
                    if (channel.Name != channels[0].Name) return null;
                    if (channel.ChannelType != channels[0].ChannelType) return null;
                }

                // Data is joined in input order, matching the order of the meshes passed in.
                var newData = channels.Select(c => ((Channel<T>) c).Data).Flatten();
                return new Channel<T>(channels[0].Name, channels[0].ChannelType, newData);
            }
        }

        /// <summary>
        /// Indirect channel class for triangular mesh.
        /// </summary>
        public abstract class IndirectBaseChannel : BaseChannel
        {
            protected IndirectBaseChannel(IArray<int> indices)
            {
                Indices = indices;
            }

            public IArray<int> Indices
            {
                get;
                protected set;
            }

            /// <summary>
            /// For indexed channels the size that is checked is the index count, not the data
            /// count, so the data can be shared and shorter.
            /// </summary>
            public override int ChannelDataSize => Indices.Count;
        }

        /// <summary>
        /// Indirect channel class for triangular mesh, keeps track of indices into the channel data.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class IndirectChannel<T> : IndirectBaseChannel
        {
            public IndirectChannel(string name, ChannelType channelType, IArray<T> data, IArray<int> indices) : base(indices)
            {
                Name = name;
                ChannelType = channelType;
                Data = data;
            }

            public IArray<T> Data
            {
                get;
                protected set;
            }

            public override BaseChannel Remap(IArray<int> newIndices)
            {
                var newChannelIndices = new List<int>();
                var newChannelData = new List<T>();
                var lookup = new Dictionary<int, int>();

                foreach (var ni in newIndices.ToArray())
                {
                    // ni indexes the index list, not the data. The data entry it points to is
                    // copied once and later references reuse the same new slot.
                    var index = Indices[ni];
                    if (!lookup.ContainsKey(index))
                    {
                        newChannelData.Add(Data[index]);
                        // The new slot is the position just appended, so new data is ordered by
                        // first reference. Old indices 7, 2, 7 become data [d7, d2] and indices 0,
                        // 1, 0.
                        lookup.Add(index, newChannelData.Count - 1);
                    }

                    newChannelIndices.Add(lookup[index]);
                }

                return new IndirectChannel<T>(Name, ChannelType, newChannelData.ToIArray(), newChannelIndices.ToIArray());
            }

            public override BaseChannel Concatenate(IArray<BaseChannel> channels)
            {
                if (channels.Count == 0) return null;
                if (channels.Count == 1) return channels[0];

                for (var i = 0; i < channels.Count; ++i)
                {
                    var channel = channels[i];
                    if (!(channel is IndirectChannel<T>)) return null;
                    if (channel.Name != channels[0].Name) return null;
                    if (channel.ChannelType != channels[0].ChannelType) return null;
                }

                var validChannels = channels.Select(c => (IndirectChannel<T>) c);
                var newData = validChannels.Select(c => c.Data).Flatten();

                // The result holds as many indices as all inputs together.
                var indices = new int[validChannels.Select(c => c.Indices.Count).Sum()];

                var offset = 0;
                var index = 0;
                for (var i = 0; i < validChannels.Count; ++i)
                {
                    var channel = validChannels[i].Indices;
                    for (var j = 0; j < channel.Count; ++j)
                    {
                        // Each channel's indices are shifted by the data count of the channels
                        // before it, so they point into the flattened data. With data counts 4 and
                        // 6, the second channel's index 0 becomes 4.
                        indices[index] = channel[j] + offset;
                        ++index;
                    }

                    // The offset grows by the data count, not by the index count, because indices
                    // address the data.
                    offset += validChannels[i].Data.Count;
                }

                return new IndirectChannel<T>(channels[0].Name, channels[0].ChannelType, newData, indices.ToIArray());
            }
        }

        /// <summary>
        /// Base class for all mesh channel classes.
        /// </summary>
        public abstract class BaseChannel
        {
            public string Name
            {
                get;
                protected set;
            }

            public ChannelType ChannelType
            {
                get;
                protected set;
            }

            public string ChannelTypeName => Enum.GetName(typeof(ChannelType), ChannelType);

            public abstract int ChannelDataSize { get; }

            public abstract BaseChannel Concatenate(IArray<BaseChannel> channels);

            public abstract BaseChannel Remap(IArray<int> sourceIndices);

            public bool CanReplaceChannel(BaseChannel target)
            {
                // Compares runtime types, so the generic argument must match too, for example
                // Channel<Vector3> against Channel<Vector2>.
                return GetType() == target.GetType() && ChannelDataSize == target.ChannelDataSize && ChannelType == target.ChannelType;
            }
        }
    }
}
