/*
 * Tests mesh welding, which merges vertices lying within a tolerance and rewrites face indices to
 * match. The first test welds a square made of four triangles that share no vertices. The second
 * checks that a chain of nearby vertices is not merged all the way along.
 */
using NUnit.Framework;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class WeldProcessTests
    {
        [Test]
        public void TestWeldMeshWithVertexOctree()
        {
            // Four triangles fan around the origin, each with its own copies of the centre and
            // square corners, so 12 vertices hold only 5 distinct positions.
            List<Vector3> inVertices = new List<Vector3>();
            inVertices.Add(new Vector3(0, 0, 0));
            inVertices.Add(new Vector3(1, -1, 0));
            inVertices.Add(new Vector3(1, 1, 0));

            inVertices.Add(new Vector3(0, 0, 0));
            inVertices.Add(new Vector3(1, 1, 0));
            inVertices.Add(new Vector3(-1, 1, 0));

            inVertices.Add(new Vector3(0, 0, 0));
            inVertices.Add(new Vector3(-1, 1, 0));
            inVertices.Add(new Vector3(-1, -1, 0));

            inVertices.Add(new Vector3(0, 0, 0));
            inVertices.Add(new Vector3(-1, -1, 0));
            inVertices.Add(new Vector3(1, -1, 0));

            // Index i refers to vertex i, so no vertex is shared before welding.
            List<int> inTriangles = new List<int>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 };
            IArray<Vector3> iVertices = Autodesk.Sequences.ImmutableArray.ToIArray(inVertices);
            IArray<int> iTriangles = Autodesk.Sequences.ImmutableArray.ToIArray(inTriangles);
            TriMesh triMesh = new TriMesh(iVertices, iTriangles);

            Console.WriteLine("Before welding:");
            Console.WriteLine("Number of Vertices: {0}", triMesh.NumVertices);
            Console.WriteLine("Number of Faces: {0}", triMesh.NumFaces);
            float tolerance = 0.001f;
            IArray<int> weldedFaces;
            IArray<Vector3> weldedVertices;
            TriMesh testWeld = null;
            // testWeld stays null unless WeldMesh returns true and sets both outputs.
            if(TriMeshWeldData.WeldMesh(tolerance, triMesh, out weldedFaces, out weldedVertices))
            {
                if(weldedFaces != null && weldedVertices != null)
                {
                    testWeld = new TriMesh(weldedVertices, weldedFaces);
                }
            }

            Console.WriteLine();
            Console.WriteLine("After welding:");

            // Duplicates collapse to the centre plus four corners, 12 to 5, while every triangle
            // survives, so 4 faces remain.
            Assert.AreEqual(5, testWeld.NumVertices);
            Assert.AreEqual(4, testWeld.NumFaces);
            Console.WriteLine("Number of Vertices: {0}", testWeld.NumVertices);
            Console.WriteLine("Number of Faces: {0}", testWeld.NumFaces);

            foreach(Vector3 vertex in testWeld.Vertices.ToEnumerable())
            {
                Console.WriteLine(vertex);
            }
        }

        [Test]
        public void TestWeldGroupsTakeEachVertexOnce()
        {
            // The first corners a, b and c lie in a chain: a-b and b-c are within 0.1, a-c is not.
            var vertices = ImmutableArray.Create(
                new Vector3(0, 0, 0), new Vector3(0, 10, 0), new Vector3(0, 0, 10),
                new Vector3(0.08f, 0, 0), new Vector3(0.08f, 20, 0), new Vector3(0.08f, 0, 20),
                new Vector3(0.16f, 0, 0), new Vector3(0.16f, 30, 0), new Vector3(0.16f, 0, 30));
            // Range(9) gives indices 0 to 8, making three triangles with unshared corners.
            var welded = ViperGeometryOps.TriMeshOps.WeldMesh(0.1f, ViperGeometryOps.TriMeshOps.CreateMesh(vertices, ImmutableArray.Range(9)));
            // Only a and b merge, so 9 vertices become 8; c, though 0.08 from b, stays apart once
            // b is taken.
            Assert.AreEqual(8, welded.NumVertices);
            Assert.AreEqual(welded.Indices[0], welded.Indices[3]);
            // The merged vertex sits midway between a at x 0 and b at x 0.08, so x is 0.04.
            Assert.Less(Vector3.Distance(new Vector3(0.04f, 0, 0), welded.GetFace(0).A), 1e-5f);
            // c keeps its original position at x 0.16.
            Assert.Less(Vector3.Distance(new Vector3(0.16f, 0, 0), welded.GetFace(2).A), 1e-5f);
        }
    }
}
