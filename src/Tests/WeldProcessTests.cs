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
            // Four triangles fan around the origin, each listing its own copies of shared corners,
            // so 12 input vertices hold only 5 distinct positions.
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

            // Indices 0..11 give every face-vertex its own slot, so nothing is shared before
            // welding.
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
            // Positions closer than the tolerance merge; exact duplicates here collapse regardless
            // of its small value.
            if(TriMeshWeldData.WeldMesh(tolerance, triMesh, out weldedFaces, out weldedVertices))
            {
                if(weldedFaces != null && weldedVertices != null)
                {
                    testWeld = new TriMesh(weldedVertices, weldedFaces);
                }
            }

            Console.WriteLine();
            Console.WriteLine("After welding:");

            // Expect 5 vertices: the origin plus the four corners at (±1, ±1); faces stay 4
            // because welding removes no triangles.
            Assert.AreEqual(5, testWeld.NumVertices);
            Assert.AreEqual(4, testWeld.NumFaces);
            Console.WriteLine("Number of Vertices: {0}", testWeld.NumVertices);
            Console.WriteLine("Number of Faces: {0}", testWeld.NumFaces);

            foreach(Vector3 vertex in testWeld.Vertices.ToEnumerable())
            {
                Console.WriteLine(vertex);
            }
        }
    }
}
