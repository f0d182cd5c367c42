/*
 * Tests for mesh construction, channel merging and remapping, and box meshes, using NUnit. Each
 * test builds its inputs inline and checks counts or values on the result, so the expected numbers
 * also document what TriMesh, MeshData and MeshBuilder return. The channel tests call Concatenate
 * and Remap on MeshData channels and trace where each value ends up. No state is shared between
 * tests, so they can run in any order.
 */
using System;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using NUnit.Framework;

using static Autodesk.Geometry3D.Utilities;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class GeometryTests
    {
        [Test]
        public void TestEmptyMesh()
        {
            Assert.IsNotNull(new MeshData());
            var mesh = new TriMesh();
            Assert.IsNotNull(mesh);
            // A default-constructed mesh is expected to report zero for every count, and IsEmpty
            // must agree with those counts.
            Assert.AreEqual(0, mesh.NumEdges);
            Assert.AreEqual(0, mesh.NumFaces);
            Assert.AreEqual(0, mesh.NumVertices);
            Assert.AreEqual(0, mesh.NumFaceVertices);
            Assert.IsTrue(mesh.IsEmpty);

            // Triangulate turns the box from MeshBuilder into a TriMesh; any non-empty result
            // passes here, and the exact counts are checked in TestBoxes.
            Assert.IsTrue(!MeshBuilder.CreateBox(10, 10, 10).Triangulate().IsEmpty);

            Assert.IsTrue(!MeshBuilder.Icosahedron(10).IsEmpty);

            Assert.IsTrue(TriMesh.EmptyMesh.IsEmpty);
            // One vertex with no indices is expected not to be empty, so IsEmpty looks at vertices
            // as well as faces.
            Assert.IsTrue(!new TriMesh(ImmutableArray.Create(new Vector3(1, 2, 3)), ImmutableArray.Create<int>()).IsEmpty);
        }

        [Test]
        public void TestSmallMesh()
        {
            // One default Vector3 and three default zero indices give a single triangle whose
            // three corners are all vertex 0.
            var vertices = ImmutableArray.ToIArray(new Vector3[1]);
            IArray<int> indices = ImmutableArray.ToIArray(new int[3]);
            var mesh = new TriMesh(vertices, indices);
            // Edges are expected to be counted per face corner: three edges, even though every
            // corner is the same vertex.
            Assert.AreEqual(3, mesh.NumEdges);
            Assert.AreEqual(1, mesh.NumFaces);
            Assert.AreEqual(1, mesh.NumVertices);
            Assert.AreEqual(3, mesh.NumFaceVertices);
        }

        [Test]
        public void TestMeshFailure2()
        {
            // Two indices do not make a whole triangle, and no vertex exists for them to refer to;
            // the test only requires that construction throws, not which check fires.
            var vertices = new Vector3[0];
            var indices = new int[2];
            Assert.Catch(() => new TriMesh(ImmutableArray.ToIArray(vertices), ImmutableArray.ToIArray(indices)));
        }

        [Test]
        public void TestDirectChannelMerging()
        {
            int[] intData1 = { 0, 1 };
            int[] intData2 = { 2, 3 };
            var channel1 = MeshData.CreateChannel("channel", MeshData.ChannelType.Custom, ImmutableArray.ToIArray(intData1));
            var channel2 = MeshData.CreateChannel("channel", MeshData.ChannelType.Custom, ImmutableArray.ToIArray(intData2));
            // channel1 is both the receiver and the first list item, yet the expected count is 4,
            // not 6, so the result is built from the list alone, in list order.
            var mergedResult = channel1.Concatenate(ImmutableArray.ToIArray(new MeshData.BaseChannel[] { channel1, channel2 })) as MeshData.Channel<int>;
            Assert.IsNotNull(mergedResult);
            Assert.AreEqual(4, mergedResult.Data.Count);
            Assert.AreEqual(0, mergedResult.Data[0]);
            Assert.AreEqual(1, mergedResult.Data[1]);
            Assert.AreEqual(2, mergedResult.Data[2]);
            Assert.AreEqual(3, mergedResult.Data[3]);
        }

        [Test]
        public void TestIndirectChannelMerging()
        {
            var indices = new[] { 0, 1 };
            IArray<float> float1 = ImmutableArray.ToIArray(new[] { 3.0f, 4.0f });
            IArray<float> float2 = ImmutableArray.ToIArray(new[] { 5.0f, 6.0f });
            // Both channels share the index array 0,1, each pointing into its own two-value data.
            var channel1 = MeshData.CreateIndirectChannel("channel", MeshData.ChannelType.Custom, float1, ImmutableArray.ToIArray(indices));
            var channel2 = MeshData.CreateIndirectChannel("channel", MeshData.ChannelType.Custom, float2, ImmutableArray.ToIArray(indices));
            var mergedResult = channel1.Concatenate(ImmutableArray.ToIArray(new MeshData.BaseChannel[] { channel1, channel2 })) as MeshData.IndirectChannel<float>;
            Assert.IsNotNull(mergedResult);
            // The second channel's indices are expected to be shifted by the first channel's data
            // count of 2, so its 0,1 become 2,3 and still point at 5 and 6.
            Assert.AreEqual(4, mergedResult.Indices.Count);
            Assert.AreEqual(0, mergedResult.Indices[0]);
            Assert.AreEqual(1, mergedResult.Indices[1]);
            Assert.AreEqual(2, mergedResult.Indices[2]);
            Assert.AreEqual(3, mergedResult.Indices[3]);
            Assert.AreEqual(4, mergedResult.Data.Count);
            // 3, 4, 5 and 6 are exact in float, so comparing them against double literals raises
            // no rounding question.
            Assert.AreEqual(3.0d, mergedResult.Data[0]);
            Assert.AreEqual(4.0d, mergedResult.Data[1]);
            Assert.AreEqual(5.0d, mergedResult.Data[2]);
            Assert.AreEqual(6.0d, mergedResult.Data[3]);
        }

        [Test]
        public void TestIndirectChannelRemap()
        {
            IArray<float> data = ImmutableArray.Create(1.0f, 2.0f, 3.0f, 4.0f, 5.0f, 6.0f);
            IArray<int> indices = ImmutableArray.Create(0, 1, 2, 3, 4, 5);
            var channel = new MeshData.IndirectChannel<float>("myChan", MeshData.ChannelType.FaceVertex, data, indices);

            // New entry i is expected to take old entry remap[i]: with data 1..6 and identity
            // indices, position 0 takes old entry 3, giving data 4,5,6,1,2,3.
            IArray<int> remap = ImmutableArray.Create(3, 4, 5, 0, 1, 2);

            var remappedChannel = (MeshData.IndirectChannel<float>)channel.Remap(remap);

            // The expected indices stay 0..5, so the reordering shows up in Data rather than in
            // Indices.
            Assert.AreEqual(remappedChannel.Indices.Count, 6);
            Assert.AreEqual(remappedChannel.Indices[0], 0);
            Assert.AreEqual(remappedChannel.Indices[1], 1);
            Assert.AreEqual(remappedChannel.Indices[2], 2);
            Assert.AreEqual(remappedChannel.Indices[3], 3);
            Assert.AreEqual(remappedChannel.Indices[4], 4);
            Assert.AreEqual(remappedChannel.Indices[5], 5);

            Assert.AreEqual(remappedChannel.Data.Count, 6);
            Assert.AreEqual(remappedChannel.Data[0], 4.0, 0.001);
            Assert.AreEqual(remappedChannel.Data[1], 5.0, 0.001);
            Assert.AreEqual(remappedChannel.Data[2], 6.0, 0.001);
            Assert.AreEqual(remappedChannel.Data[3], 1.0, 0.001);
            Assert.AreEqual(remappedChannel.Data[4], 2.0, 0.001);
            Assert.AreEqual(remappedChannel.Data[5], 3.0, 0.001);
        }

        [Test]
        public void TestBoxes()
        {
            TriMesh mesh1 = MeshBuilder.CreateBox(1.0f, 1.0f, 1.0f).Triangulate();
            TriMesh mesh2 = MeshBuilder.CreateBox(2.0f, 2.0f, 2.0f).Triangulate();
            // test validity of each mesh
            Assert.IsNotNull(mesh1.Topology);
            Assert.IsNotNull(mesh1.MeshData);
            // A box is expected to triangulate to 8 shared corner vertices and 12 triangles, two
            // per side, which is 36 face-vertices.
            Assert.AreEqual(8, mesh1.NumVertices);
            Assert.AreEqual(12, mesh1.NumFaces);
            Assert.AreEqual(12 * 3, mesh1.NumFaceVertices);

            Assert.IsNotNull(mesh2.Topology);
            Assert.AreEqual(8, mesh2.NumVertices);
            Assert.AreEqual(12, mesh2.NumFaces);
            Assert.AreEqual(12 * 3, mesh2.NumFaceVertices);

            // combine the meshes and test validity
            TriMesh mesh3 = TriMesh.Combine(ImmutableArray.ToIArray(new[] { mesh1, mesh2 }));
            Assert.IsNotNull(mesh3.Topology);
            // Combine is expected to add the counts, 8+8 vertices, 12+12 faces and 36+36
            // face-vertices, with no vertices merged between the two boxes.
            Assert.AreEqual(16, mesh3.NumVertices);
            Assert.AreEqual(24, mesh3.NumFaces);
            Assert.AreEqual(24 * 3, mesh3.NumFaceVertices);
        }
    }
}
