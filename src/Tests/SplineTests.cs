/*
 * NUnit tests for the Spline type and the spline helpers in ViperGeometryOps. The first tests
 * build small squares and lines by hand and check segment counts, index buffers, segment types and
 * material IDs, along with combining splines into one and splitting them back into elements.
 * TestSplines builds seeded random splines and random combinations of them, and runs each through
 * ValidateSpline. ValidateSpline checks sampling, length, offset, transform and the interpolation
 * functions, and hands each interpolation function to ValidateInterpolation. ValidateInterpolation
 * checks that amounts outside 0..1 give the same results as the same amounts wrapped first by
 * Math3D.Loop_Float.
 */
using System;
using System.Linq;

using Autodesk.Geometry3D;
using Autodesk.Geometry3D.Util;
using Autodesk.Sequences;

using Microsoft.Xna.Framework;

using NUnit.Framework;


namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class SplineTests
    {
        /// <summary>
        /// Absolute tolerance shared by every approximate check here: a Vector3.Distance bound for
        /// points and tangents, and a per-element bound for matrices. It does not scale with the
        /// size of the spline.
        /// </summary>
        static readonly float FLOAT_TOLERANCE = 0.001f;


        /// <summary>
        /// Checks four ways of building a spline. They are the knot-and-control constructor
        /// (closed, then open), the five-buffer indexed constructor, a round trip of one spline's
        /// accessors back into that constructor, and combining loops into one spline and splitting
        /// them back into elements.
        /// </summary>
        [Test]
        public void BasicSplineTests()
        {
            // Corners of a unit square in the XY plane, visited counter-clockwise, used as the
            // vertices of a four-segment loop.
            IArray<Vector3> verts = ImmutableArray.Create(
                new Vector3(0,0,0),
                new Vector3(1,0,0),
                new Vector3(1,1,0),
                new Vector3(0,1,0)
            );
            // One control vector per vertex, each placed at the midpoint of an edge of the square.
            IArray<Vector3> ctrls = ImmutableArray.Create(
                new Vector3(0.5f, 0, 0),
                new Vector3(1, 0.5f, 0),
                new Vector3(0.5f, 1, 0),
                new Vector3(0, 0.5f, 0)
            );
            // The same array is passed as both control arguments of the four-argument constructor.
            IArray<Vector3> ctrlPts = ctrls;
            bool isClosed = true;
            // isClosed true asks for a closing segment from the last vertex back to the first.
            Spline spline = new Spline(verts, ctrlPts, ctrls, isClosed);


            // Four vertices in a closed loop give four segments: 0→1, 1→2, 2→3 and the closing
            // 3→0.
            Assert.AreEqual(4, spline.SegmentCount);

            // Segment vertex indices are stored as a pair per segment, so segment k owns entries
            // 2k and 2k+1.
            IArray<int> segVertIndices = spline.SegmentVertexIndices;
            // Entries 6 and 7 belong to segment 3. The expected 3 then 0 shows that the last
            // segment wraps from the last vertex back to vertex 0.
            Assert.AreEqual(3, segVertIndices[6]);
            Assert.AreEqual(0, segVertIndices[7]);
            IArray<int> segTypes = spline.SegmentTypes;


            // The knot-and-control constructor gives one type per segment, and every one of them
            // is Bezier.
            Assert.AreEqual(spline.SegmentCount, segTypes.Count);
            foreach (int segType in segTypes.ToList())
            {
                Assert.AreEqual( (int)SplineSegmentType.Bezier , segType );
            }

            // No materials are passed, yet MaterialIDs still holds one entry per segment, all 0.
            IArray<int> mats = spline.MaterialIDs;
            Assert.AreEqual(spline.SegmentCount, mats.Count);

            foreach( int mat in mats.ToList() )
                Assert.AreEqual(0, mat);

            IArray<Vector3> verts2 = ImmutableArray.Create(
                new Vector3(0,0,0),
                new Vector3(1,0,0),
                new Vector3(1,1,0),
                new Vector3(0,1,0)
            );
            IArray<Vector3> ctrls2 = ImmutableArray.Create(
                new Vector3(0.5f, 0, 0),
                new Vector3(1, 0.5f, 0),
                new Vector3(0.5f, 1, 0),
                new Vector3(0, 0.5f, 0)
            );
            IArray<Vector3> ctrlPts2 = ctrls2;
            // Same data as above, but open, so no closing segment is added.
            bool isClosed2 = false;
            Spline spline2 = new Spline(verts2, ctrlPts2, ctrls2, isClosed2);


            // An open run of four vertices has only three segments: 0→1, 1→2 and 2→3.
            Assert.AreEqual(3, spline2.SegmentCount);

            IArray<int> segVertIndices2 = spline2.SegmentVertexIndices;
            // Entries 4 and 5 are segment 2, the last one. It ends on vertex 3 instead of wrapping
            // to 0, which confirms the open case.
            Assert.AreEqual(2, segVertIndices2[4]);
            Assert.AreEqual(3, segVertIndices2[5]);
            IArray<int> segTypes2 = spline2.SegmentTypes;


            Assert.AreEqual(spline2.SegmentCount, segTypes2.Count);
            foreach (int segType in segTypes2.ToList())
            {
                Assert.AreEqual( (int)SplineSegmentType.Bezier , segType );
            }

            IArray<int> mats2 = spline2.MaterialIDs;
            Assert.AreEqual(spline2.SegmentCount, mats2.Count);

            foreach( int mat in mats2.ToList() )
                Assert.AreEqual(0, mat);


            IArray<Vector3> verts3 = ImmutableArray.Create(
                new Vector3(0,0,0),
                new Vector3(1,0,0),
                new Vector3(1,1,0),
                new Vector3(0,1,0)
            );
            IArray<Vector3> ctrls3 = ImmutableArray.Create(
                new Vector3(0.5f, 0, 0),
                new Vector3(1, 0.5f, 0),
                new Vector3(0.5f, 1, 0),
                new Vector3(0, 0.5f, 0)
            );
            // Explicit index pairs run around the square backwards (3→2, 2→1, 1→0, 0→3), so the
            // order of segments comes from this buffer and not from the order of the vertices.
            IArray<int> vertexIndices3 = ImmutableArray.Create(
                3, 2,   2, 1,   1, 0,   0, 3
            );
            // Each segment uses one tangent index at both ends, so segment k points to tangent 3-k
            // twice.
            IArray<int> tangentIndices3 = ImmutableArray.Create(
                3, 3,   2, 2,   1, 1,   0, 0
            );
            // One type per index pair; the four entries match the four segments.
            IArray<int> segmentTypes3 = ImmutableArray.Create(
                (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier
            );

            // Five-buffer constructor: the vertex buffer, a vertex index pair per segment, the
            // tangent buffer, a tangent index pair per segment, and the segment types.
            Spline spline3 = new Spline(verts3, vertexIndices3, ctrls3, tangentIndices3, segmentTypes3);


            // Four index pairs and four types give four segments.
            Assert.AreEqual(4, spline3.SegmentCount);

            // The assertions that follow expect every buffer to come back element for element as
            // it was passed in, with no reordering or merging of equal entries.
            IArray<Vector3> vertices = spline3.VerticesBuffer;
            Assert.AreEqual(verts3.Count, vertices.Count);
            for (int i = 0; i < verts3.Count; i++)
            {
                Assert.AreEqual(verts3[i], vertices[i]);
            }
            IArray<int> _segVertexIndices = spline3.SegmentVertexIndices;
            Assert.AreEqual(vertexIndices3.Count, _segVertexIndices.Count);
            for (int i = 0; i < vertexIndices3.Count; i++)
            {
                Assert.AreEqual(vertexIndices3[i], _segVertexIndices[i]);
            }

            IArray<Vector3> tangents = spline3.TangentsBuffer;
            Assert.AreEqual(ctrls3.Count, tangents.Count);
            for (int i = 0; i < ctrls3.Count; i++)
            {
                Assert.AreEqual(ctrls3[i], tangents[i]);
            }
            IArray<int> _segTangentIndices = spline3.SegmentTangentIndices;
            Assert.AreEqual(tangentIndices3.Count, _segTangentIndices.Count);
            for (int i = 0; i < tangentIndices3.Count; i++)
            {
                Assert.AreEqual(tangentIndices3[i], _segTangentIndices[i]);
            }

            IArray<int> _segTypes = spline3.SegmentTypes;
            Assert.AreEqual(segmentTypes3.Count, _segTypes.Count);
            for (int i = 0; i < segmentTypes3.Count; i++)
            {
                Assert.AreEqual(segmentTypes3[i], _segTypes[i]);
            }

            // Materials were not supplied to this constructor either, and they still default to
            // one 0 per segment.
            IArray<int> matIDs = spline3.MaterialIDs;
            Assert.AreEqual(spline3.SegmentCount, matIDs.Count);
            foreach (int m in matIDs.ToList())
                Assert.AreEqual(0, m);            


            // now verify the public constructor that uses compactly indexed arrays 
            // works as expected

            IArray<Vector3> vertBuf = ImmutableArray.Create(
                new Vector3(0,0,0),
                new Vector3(1,0,0),
                new Vector3(1,1,0),
                new Vector3(0,1,0)
            );
            IArray<int> vertIndices = ImmutableArray.Create(
                3, 2,   2, 1,   1, 0,   0, 3
            );
            IArray<Vector3> tangBuf = ImmutableArray.Create(
                new Vector3(0.5f, 0, 0),
                new Vector3(1, 0.5f, 0),
                new Vector3(0.5f, 1, 0),
                new Vector3(0, 0.5f, 0)
            );
            IArray<int> tangIndices = ImmutableArray.Create(
                3, 3,   2, 2,   1, 1,   0, 0
            );
            IArray<int> _segTyps = ImmutableArray.Create(
                (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier
            );


            // Built from the same data as spline3, so that its accessors can feed the constructor
            // below.
            Spline origSpline = new Spline(vertBuf, vertIndices, tangBuf, tangIndices, _segTyps);
            // Rebuilds a spline from another spline's accessors. Every buffer must come back
            // unchanged, which shows the accessors return data in exactly the form the five-buffer
            // constructor accepts.
            Spline copiedSpline = new Spline(
                origSpline.VerticesBuffer,
                origSpline.SegmentVertexIndices,
                origSpline.TangentsBuffer,
                origSpline.SegmentTangentIndices,
                origSpline.SegmentTypes
            );

            // The round trip keeps all four segments.
            Assert.AreEqual(4, copiedSpline.SegmentCount);

            IArray<Vector3> vertsBuf = copiedSpline.VerticesBuffer;
            Assert.AreEqual(vertBuf.Count, vertsBuf.Count);
            for (int i = 0; i < vertBuf.Count; i++)
            {
                Assert.AreEqual(vertBuf[i], vertsBuf[i]);
            }

            IArray<int> segVertIndis = copiedSpline.SegmentVertexIndices;
            Assert.AreEqual(vertIndices.Count, segVertIndis.Count);
            for (int i = 0; i < vertIndices.Count; i++)
            {
                Assert.AreEqual(vertIndices[i], segVertIndis[i]);
            }

            IArray<Vector3> tgtsBuf = copiedSpline.TangentsBuffer;
            Assert.AreEqual(tangBuf.Count, tgtsBuf.Count);
            for (int i = 0; i < tangBuf.Count; i++)
            {
                Assert.AreEqual(tangBuf[i], tgtsBuf[i]);
            }

            IArray<int> segTgtIndis = copiedSpline.SegmentTangentIndices;
            Assert.AreEqual(tangIndices.Count, segTgtIndis.Count);
            for (int i = 0; i < tangIndices.Count; i++)
            {
                Assert.AreEqual(tangIndices[i], segTgtIndis[i]);
            }

            IArray<int> segTyps = copiedSpline.SegmentTypes;
            Assert.AreEqual(_segTyps.Count, segTyps.Count);
            for (int i = 0; i < _segTyps.Count; i++)
            {
                Assert.AreEqual(_segTyps[i], segTyps[i]);
            }

            IArray<int> _matIDs = copiedSpline.MaterialIDs;
            Assert.AreEqual(copiedSpline.SegmentCount, _matIDs.Count);
            foreach (int m in _matIDs.ToList())
                Assert.AreEqual(0, m);


            // now verify that multiplines work as expected

            Spline lowerSquare = new Spline(ImmutableArray.Create(
                new Vector3(0,0,0),
                new Vector3(1,0,0),
                new Vector3(1,1,0),
                new Vector3(0,1,0)
            ), true);
            // The same unit square lifted to z = 10, built from knots alone with isClosed true.
            Spline upperSquare = new Spline(ImmutableArray.Create(
                new Vector3(0,0,10),
                new Vector3(1,0,10),
                new Vector3(1,1,10),
                new Vector3(0,1,10)
            ), true);
            // The two loops are joined into one spline that keeps both segment sets.
            Spline combined = Spline.CombineSplines(ImmutableArray.Create(lowerSquare, upperSquare));

            // Each closed square adds four segments, so the result has 4 + 4 = 8 segments and 8
            // vertices.
            Assert.AreEqual(8, combined.SegmentCount);

            IArray<Vector3> combinedVerts = combined.VerticesBuffer;
            Assert.AreEqual(8, combinedVerts.Count);
            // SegmentCount is used as the loop bound because it equals the vertex count (8) here.
            // Vertices 0..3 must have z = 0 and vertices 4..7 z = 10, so the inputs are
            // concatenated in order.
            for (int i = 0; i < combined.SegmentCount; i++)
            {
                if (i < combined.SegmentCount / 2)
                    Assert.AreEqual(0, combinedVerts[i].Z);
                else
                    Assert.AreEqual(10, combinedVerts[i].Z);
            }
            Assert.AreEqual(8, combined.SegmentTypes.Count);


            // Two loops around the same four vertices, using one shared vertex buffer and tangent
            // buffer.
            IArray<Vector3> twoLoopVerts = ImmutableArray.Create(
                new Vector3(0,0,0),
                new Vector3(1,0,0),
                new Vector3(1,1,0),
                new Vector3(0,1,0)
            );
            IArray<Vector3> twoLoopTangents = ImmutableArray.Create(
                new Vector3(0.5f, 0, 0),
                new Vector3(1, 0.5f, 0),
                new Vector3(0.5f, 1, 0),
                new Vector3(0, 0.5f, 0)
            );
            // Sixteen indices make eight segments. The first four go 3→2→1→0→3 and close on vertex
            // 3; the next four go round the same path again.
            IArray<int> twoLoopVertIndices = ImmutableArray.Create(
                3, 2,   2, 1,   1, 0,   0, 3,   3, 2,   2, 1,   1, 0,   0, 3
            );
            // The second loop reads the tangents in the opposite order (0, 1, 2, 3) from the first
            // loop.
            IArray<int> twoLoopTangIndices = ImmutableArray.Create(
                3, 3,   2, 2,   1, 1,   0, 0,   0, 0,   1, 1,   2, 2,   3, 3
            );
            IArray<int> twoLoopSegTypes = ImmutableArray.Create(
                (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier, (int)SplineSegmentType.Bezier
            );

            Spline twoLoopSpline = new Spline(twoLoopVerts, twoLoopVertIndices, twoLoopTangents, twoLoopTangIndices, twoLoopSegTypes);
            // Split by the segments that ShapeOperations.SubObjectSegments returns. Two elements
            // are expected, one for each trip around the square.
            IArray<Spline> twoLoopElements = twoLoopSpline.SplitIntoElements(ShapeOperations.SubObjectSegments(twoLoopSpline));
            Assert.AreEqual(2, twoLoopElements.Count);


            IArray<Vector3> lowerVerts = ImmutableArray.Create(
                new Vector3(0,0,0),
                new Vector3(1,0,0),
                new Vector3(1,1,0),
                new Vector3(0,1,0)
            );
            // Two-argument constructor: knots only, closed.
            Spline lowerLoop = new Spline(lowerVerts, true);
            IArray<Vector3> upperVerts = ImmutableArray.Create(
                new Vector3(0,0,10),
                new Vector3(1,0,10),
                new Vector3(1,1,10),
                new Vector3(0,1,10)
            );
            Spline upperLoop = new Spline(upperVerts, true);
            Spline loops = Spline.CombineSplines(ImmutableArray.Create(lowerLoop, upperLoop));

            // Splitting the combined spline must give back the two loops in the order they were
            // combined.
            IArray<Spline> loopElements = loops.SplitIntoElements(ShapeOperations.SubObjectSegments(loops));
            Assert.AreEqual(2, loopElements.Count);
            // CompareSplines compares resolved positions and tangents rather than raw indices, so
            // an element whose buffers are numbered differently still matches its source loop.
            CompareSplines(loopElements[0], lowerLoop);
            CompareSplines(loopElements[1], upperLoop);

            // vertices swapped between the halves of the buffer still split back into the original loops
            IArray<Vector3> shuffledVerts = ImmutableArray.Concat(
                ImmutableArray.Create(lowerVerts[0], lowerVerts[1], upperVerts[2], lowerVerts[3]),
                ImmutableArray.Create(upperVerts[0], upperVerts[1], lowerVerts[2], upperVerts[3])
            );
            // Vertex 6 holds lowerVerts[2] and vertex 2 holds upperVerts[2]. The lower loop is
            // therefore 0→1→6→3→0 and the upper loop 4→5→2→7→4, and each still visits only its own
            // square's corners.
            IArray<int> shuffledIndices = ImmutableArray.Create(
                0, 1,   1, 6,   6, 3,   3, 0,   4, 5,   5, 2,   2, 7,   7, 4
            );
            // Tangents, tangent indices and segment types are taken from the combined loops, so
            // only the vertex numbering differs.
            Spline shuffled = new Spline(shuffledVerts, shuffledIndices, loops.TangentsBuffer, loops.SegmentTangentIndices, loops.SegmentTypes);

            // The segment list comes from loops, which has the same eight segments as shuffled.
            IArray<Spline> shuffledElements = shuffled.SplitIntoElements(ShapeOperations.SubObjectSegments(loops));
            CompareSplines(shuffledElements[0], lowerLoop);
            CompareSplines(shuffledElements[1], upperLoop);
        }

        /// <summary>
        /// Asserts that two splines describe the same geometry. Each segment end is resolved
        /// through its own spline's buffer before comparing, so the buffers may differ in order or
        /// size as long as the segments reach the same points and tangents. Types and material IDs
        /// are compared element for element. Comparisons use exact Vector3 equality, with no
        /// tolerance.
        /// </summary>
        private void CompareSplines(Spline s1, Spline s2)
        {
            Assert.AreEqual(s1.SegmentCount, s2.SegmentCount);

            IArray<int> vertIndices1 = s1.SegmentVertexIndices;
            IArray<int> vertIndices2 = s2.SegmentVertexIndices;
            Assert.AreEqual(vertIndices1.Count, vertIndices2.Count);
            IArray<Vector3> verts1 = s1.VerticesBuffer;
            IArray<Vector3> verts2 = s2.VerticesBuffer;
            for (int i = 0; i < vertIndices1.Count; i++)
            {
                // Looks up each index in its own buffer, so s1's vertex at slot 2 may match s2's
                // vertex at slot 6.
                Assert.AreEqual(verts1[vertIndices1[i]], verts2[vertIndices2[i]]);
            }

            IArray<int> tangIndices1 = s1.SegmentTangentIndices;
            IArray<int> tangIndices2 = s2.SegmentTangentIndices;
            IArray<Vector3> tangents1 = s1.TangentsBuffer;
            IArray<Vector3> tangents2 = s2.TangentsBuffer;
            Assert.AreEqual(tangIndices1.Count, tangIndices2.Count);
            for (int i = 0; i < tangIndices1.Count; i++)
            {
                Assert.AreEqual(tangents1[tangIndices1[i]], tangents2[tangIndices2[i]]);
            }

            IArray<int> types1 = s1.SegmentTypes;
            IArray<int> types2 = s2.SegmentTypes;
            Assert.AreEqual(types1.Count, types2.Count);
            for (int i = 0; i < types1.Count; i++)
            {
                Assert.AreEqual(types1[i], types2[i]);
            }

            IArray<int> mats1 = s1.MaterialIDs;
            IArray<int> mats2 = s2.MaterialIDs;
            // Ties material count to segment count for s1; the next line carries the same count
            // over to s2.
            Assert.AreEqual(s1.SegmentCount, mats1.Count);
            Assert.AreEqual(mats1.Count, mats2.Count);
            for (int i = 0; i < mats1.Count; i++)
            {
                Assert.AreEqual(mats1[i], mats2[i]);
            }
        }

        /// <summary>
        /// A default-constructed spline must report IsEmpty, and an open spline with two points
        /// must not.
        /// </summary>
        [Test]
        public void TestSpline_Is_Empty()
        {
            // The list holds one point when the empty check runs. The second point is added
            // afterwards, so the non-empty spline is built from two points and has one segment.
            var ptsAsList = new System.Collections.Generic.List<Vector3>();
            ptsAsList.Add(new Vector3(0, 0, 0));

            Spline emptySpline = new Spline();
            Assert.That(emptySpline.IsEmpty, "Empty spline is not recognized as empty.");
            ptsAsList.Add(new Vector3(0, 0, 1));
            Spline nonEmptySpline = new Spline(ptsAsList.ToIArray(), false);
            Assert.That(!nonEmptySpline.IsEmpty, "Non-empty spline is recognized as empty.");
        }

        /// <summary>
        /// BezierSegmentsFromAnchors turns n anchors into a chain of 3(n-1)+1 points: each anchor
        /// sits at a multiple of 3, with two handles between neighbouring anchors.
        /// </summary>
        [Test]
        public void TestBezierSegmentsFromAnchors()
        {
            // Three anchors give 3·2+1 = 7 points, with the anchors at indices 0, 3 and 6.
            var three = ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 1, 0));
            var threeSegments = ViperGeometryOps.BezierOps.BezierSegmentsFromAnchors(three);
            Assert.AreEqual(7, threeSegments.Count);
            for (int i = 0; i < 3; i++)
                Assert.AreEqual(three[i], threeSegments[i * 3]);

            // Four anchors give 3·3+1 = 10 points. So no closing segment back to the first anchor
            // is produced, even though the anchors form a square.
            var square = ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0));
            var segments = ViperGeometryOps.BezierOps.BezierSegmentsFromAnchors(square);
            Assert.AreEqual(10, segments.Count);
            // P0 leaves towards P1, along the line from P3 to P1.
            Assert.Less(Vector3.Distance(new Vector3(0.25f, -0.25f, 0), segments[1]), FLOAT_TOLERANCE);
            // Only anchors 1 and 2 are checked, since they are the ones with both an incoming and
            // an outgoing handle.
            for (int i = 1; i < 3; i++)
            {
                // The incoming and outgoing handles of a corner lie on the line through it that
                // is parallel to the line joining its neighbours, on either side of it.
                var anchor = segments[i * 3];
                // Direction from the previous anchor to the next one; at anchor 1 it is (1,1,0) −
                // (0,0,0) = (1,1,0).
                var across = square[i + 1] - square[i - 1];
                Assert.AreEqual(square[i], anchor);
                // A near-zero cross product means the handle offset is parallel to across.
                Assert.Less(Vector3.Cross(segments[i * 3 - 1] - anchor, across).Length(), FLOAT_TOLERANCE);
                Assert.Less(Vector3.Cross(segments[i * 3 + 1] - anchor, across).Length(), FLOAT_TOLERANCE);
                // The sign of the dot product puts the incoming handle behind the anchor and the
                // outgoing handle ahead of it, measured along across.
                Assert.Less(Vector3.Dot(segments[i * 3 - 1] - anchor, across), 0);
                Assert.Greater(Vector3.Dot(segments[i * 3 + 1] - anchor, across), 0);
            }
            // Points 3..6 form the second cubic segment. At t = 0 and t = 1 it must return exactly
            // its end anchors, square[1] and square[2].
            Assert.AreEqual(square[1], ViperGeometryOps.BezierOps.BezierInterpolate(0, segments[3], segments[4], segments[5], segments[6]));
            Assert.AreEqual(square[2], ViperGeometryOps.BezierOps.BezierInterpolate(1, segments[3], segments[4], segments[5], segments[6]));
        }

        /// <summary>
        /// Edge cases: an amount of 2.0 with looping on, and a guide spline that lies on the base
        /// spline so the guide gives no direction.
        /// </summary>
        [Test]
        public void TestSplineFallbacks()
        {
            // Open straight line from (0,0,0) to (1,0,0), used for both checks.
            var line = ViperGeometryOps.SplineShapeOps.CreateSplineFromKnots(ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(1, 0, 0)), false);

            // A whole number above 1 wraps to the end, not the start.
            Assert.AreEqual(1.0f, ViperGeometryOps.SplineShapeOps.Loop_Float(2.0f, true));
            // Points_on_Spline applies the same wrap, so an amount of 2.0 lands on the line's end
            // point (1,0,0).
            Assert.AreEqual(new Vector3(1, 0, 0), ViperGeometryOps.SplineShapeOps.Points_on_Spline(line, ImmutableArray.Create(2.0f), true)[0]);

            // A guide point on its base point gives no direction, so Z is the Z axis.
            var m = ViperGeometryOps.SplineShapeOps.Transforms_on_Spline_with_Guide(line, line, ImmutableArray.Create(0.5f), false, 0.01f, 1, 1)[0];
            // Row-major matrix. Its third row (0,0,1) is the Z axis from the comment above, its
            // second row (1,0,0) is the line's direction, and its translation row (0.5,0,0) is the
            // point at amount 0.5.
            var expected = new Matrix(0, -1, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0.5f, 0, 0, 1);
            // The Matrix indexer reads the 16 elements in order; each one is compared within
            // tolerance.
            for (int i = 0; i < 16; i++)
                Assert.AreEqual(expected[i], m[i], FLOAT_TOLERANCE);
        }

        /// <summary>
        /// Checks splitting at a gap between segments, the compacted buffers of a split element,
        /// and the mapping from segments to elements after a closed loop.
        /// </summary>
        [Test]
        public void TestSplineElementsAndMapping()
        {
            var points = ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(5, 0, 0), new Vector3(6, 0, 0));
            // Tangent i is (0,i,0), so each tangent identifies its own slot and the assertions can
            // tell which slots a piece kept.
            var tangents = ImmutableArray.Range(6).Select(i => new Vector3(0, i, 0));
            // The pairs (0,1), (1,2), (3,4) break between point 2 and point 3, giving two separate
            // pieces.
            var indices = ImmutableArray.Create(0, 1, 1, 2, 3, 4);
            // Tangent indices 0..5 give one tangent per index entry. An empty segment types array
            // is passed.
            var twoPieces = ViperGeometryOps.SplineShapeOps.CreateSplineFromBuffers(points, indices, tangents, ImmutableArray.Range(6), ImmutableArray.Nil<int>());
            var elements = ViperGeometryOps.SplineShapeOps.SplineElements(twoPieces);
            Assert.AreEqual(2, elements.Count);
            // The second element holds only the points it uses (points 3 and 4), in a buffer of
            // its own rather than the full five-point buffer.
            CollectionAssert.AreEqual(new[] { points[3], points[4] }, ViperGeometryOps.SplineShapeOps.SplineVerticesBuffer(elements[1]).ToArray());
            // Its tangents are slots 4 and 5, the entries that belong to its index pair (3,4).
            CollectionAssert.AreEqual(new[] { tangents[4], tangents[5] }, ViperGeometryOps.SplineShapeOps.SplineTangentsBuffer(elements[1]).ToArray());

            // After a closed loop the next piece is numbered one on, so the mapping indexes the elements.
            var square = ViperGeometryOps.SplineShapeOps.CreateSplineFromKnots(ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0)), true);
            // Three points, open, so two segments.
            var line = ViperGeometryOps.SplineShapeOps.CreateSplineFromKnots(ImmutableArray.Create(new Vector3(5, 0, 0), new Vector3(6, 0, 0), new Vector3(7, 0, 0)), false);
            var combined = ViperGeometryOps.SplineShapeOps.CombineSplines(ImmutableArray.Create(square, line));
            // The square's four segments map to element 0 and the line's two segments to element
            // 1.
            CollectionAssert.AreEqual(new[] { 0, 0, 0, 0, 1, 1 }, ViperGeometryOps.SplineShapeOps.SplineSegmentsToElementsMapping(combined).ToArray());
        }

        /// <summary>
        /// Validates an empty spline, ten seeded random splines, and ten seeded random combinations
        /// of those splines.
        /// </summary>
        [Test]
        public void TestSplines()
        {
            Assert.That(ValidateSpline(new Spline(), true), "Empty spline validation failed.");

            // Ten splines of up to 99 segments each, with knot coordinates in [−5000, 5000] on
            // every axis.
            int NUM_SPLINES = 10;
            int MAX_SEGMENTS = 100;
            int MIN_COORD = -5000;
            int MAX_COORD = 5000;

            IArray<Spline> randomSplines = ArrayOfRandomSplines(NUM_SPLINES, MAX_SEGMENTS, MIN_COORD, MAX_COORD);

            // The lambda always returns true. A failure shows up as an NUnit assertion thrown
            // inside ValidateSpline, which ends the test.
            Assert.That(randomSplines.All<Spline>( s => {
                ValidateSpline(s);
                return true;
            }), "Regular spline validation failed.");

            int NUM_MULTIPLINES = 10;
            // A fixed seed makes the random subsets the same on every run.
            var rand = new System.Random(12345);
            Assert.That(Enumerable.Range(0, NUM_MULTIPLINES).All(i => {
                // Pick a random subset of the splines and combine it into a multipline
                Spline multiSplines = Spline.CombineSplines(
                    randomSplines
                        .Where( s => rand.Next() % 2 == 0 )
                );
                ValidateSpline(multiSplines);
                return true;
            }), "Multipline (spline containing multiple sub-splines) validation failed.");
        }

        /// <summary>
        /// True when any of the three components is NaN.
        /// </summary>
        private static bool VectorContainsNaN(Vector3 v)
            => float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z);

        /// <summary>
        /// Runs every spline check on one spline and returns true; failures throw through NUnit
        /// asserts. With recurse set, it also validates the first element of the spline once,
        /// passing recurse false so the recursion stops there.
        /// </summary>
        private static bool ValidateSpline(Spline spline, bool recurse = true)
        {
            //
            // Assert correctness of expected spline behavior
            //

            bool isEmpty = spline.IsEmpty;
           
            
            // One subarray of points per segment, in segment order.
            var controlsAndKnots = spline.KnotsAndControls();
            var segTypes = spline.SegmentTypes;
            
            // An empty spline has no types and no subarrays. Otherwise a Linear segment
            // contributes 2 points and any other type 4, so the types and subarrays must agree
            // position by position.
            Assert.That(isEmpty
                ? (segTypes.Count == 0 && controlsAndKnots.Count == 0)
                : segTypes.Select( (segmentType, i) => 
                      (((SplineSegmentType)segmentType).Equals(SplineSegmentType.Linear) ? 2 : 4) == controlsAndKnots[i].Count
                ).All(),
                $"Spline_Knots_and_Controls - subarray counts do not match the segment types."
            );

            
            // The first sample must equal the first point of the first segment, and the last
            // sample the last point of the last segment.
            var samples = spline.SampleSegments();


            int numSegs = spline.SegmentCount;
            // The two if blocks are complementary: an empty spline yields no samples, and a
            // non-empty one has its end samples checked.
            if (isEmpty) {
                Assert.AreEqual(0, samples.Count, $"Sample_Spline_Segments did not produce the correct number of samples.");
            }
            if (!isEmpty) {
                {
                    var a = controlsAndKnots.First().First();
                    var b = samples.First();
                    Assert.LessOrEqual(Vector3.Distance(a, b), FLOAT_TOLERANCE, "Sample_Spline_Segments - first sample is not equivalent to the spline's first knot.");
                }
                {
                    var a = controlsAndKnots.Last().Last();
                    var b = samples.Last();
                    Assert.LessOrEqual(Vector3.Distance(a, b), FLOAT_TOLERANCE, "Sample_Spline_Segments - last sample is not equivalent to the spline's last knot.");
                }
            }



            // The total length must equal the sum of the lengths of the spline's elements, within
            // the absolute tolerance.
            float len = spline.Length;
            if (isEmpty) {
                Assert.AreEqual(0f, len, $"Spline_Length did not return 0 for an empty spline.");
            } else {
                float subLen = spline.SplineElements().Select(s => s.Length).Sum();
                Assert.LessOrEqual(Math.Abs(len - subLen), FLOAT_TOLERANCE, "Spline_Length did not match the summed length of all the subsplines.");
            }

            // Test spline offset
            {
                // Offsetting by 50 along Z must move every vertex by exactly that vector.
                var offset = Vector3.UnitZ * 50;
                var o_spline = ShapeOperations.Offset_Spline(spline, offset);
                if (isEmpty) {
                    Assert.That(o_spline.IsEmpty, $"Offset_Spline did not return an empty spline.");
                } else {
                    var unoffsetKnots = spline.VerticesBuffer.Select(v => v + offset);
                    var offsetKnots   = o_spline.VerticesBuffer;
                    Assert.That(
                        unoffsetKnots.Zip(offsetKnots, (k1, k2) => Vector3.Distance(k1, k2) <= FLOAT_TOLERANCE)
                            .All(),
                     $"Offset_Spline did not produce expected knots.");
                }
            }


            // Test spline transform
            {
                // Rotation by 270° about X, then translation by (0,0,50). With row vectors,
                // rotation * translation applies the rotation first.
                var rotationTransform = Matrix.CreateRotationX(MathHelper.ToRadians(270.0f));
                var totalTransform    = rotationTransform * Matrix.CreateTranslation(new Vector3(0f, 0f, 50f));
                var t_spline = ShapeOperations.Transform_Spline(spline, totalTransform);
                if (isEmpty) {
                    Assert.That(t_spline.IsEmpty, $"Transform_Spline did not return an empty spline.");
                } else {
                    // Vertices get the full transform.
                    var untransformedKnots = spline.VerticesBuffer.Select(v => Vector3.Transform(v, totalTransform));
                    var transformedKnots   = t_spline.VerticesBuffer;
                    Assert.That(
                        untransformedKnots.Zip(transformedKnots, (k1, k2) => {
                            Assert.LessOrEqual(Vector3.Distance(k1, k2), FLOAT_TOLERANCE, "Transform_Spline knot does not match expected knot.");
                            return true;
                        }).All(),
                    $"Transform_Spline did not produce expected knots.");

                    // Tangents are directions, so only the rotation applies to them; translating
                    // them by 50 would change them.
                    var untransformedTangents = spline.TangentsBuffer.Select(v => Vector3.Transform(v, rotationTransform));
                    var transformedTangents   = t_spline.TangentsBuffer;
                    Assert.That(
                        untransformedTangents.Zip(transformedTangents, (t1, t2) => {
                            Assert.LessOrEqual(Vector3.Distance(t1, t2), FLOAT_TOLERANCE, "Transform_Spline tangent does not match expected tangent.");
                            return true;
                        }).All(),
                    $"Transform_Spline did not produce expected tangents.");
                }
            }

            //
            // Test spline interpolation functions
            //

            var interpFn = spline.InterpolationFunc;
            // An empty spline interpolates to the origin.
            if (isEmpty) {
                Assert.AreEqual(new Vector3(0f, 0f, 0f), interpFn(0.5f), $"Spline_Interpolation_Function failure on an empty spline - did not return [0,0,0].");
            }
            // The test expects the interpolation function to cover the first element: 0 at its
            // first knot and 1 at its last, with its length as the reference.
            if (!isEmpty) {
                var firstSpline    = spline.SplineElements()[0];
                var firstControlsAndKnots = firstSpline.KnotsAndControls();
                var beginning      = firstControlsAndKnots.First().First();
                var end            = firstControlsAndKnots.Last().Last();
                // The sample count scales with the whole spline's segment count.
                int NUM_INTERP_SEGMENTS = numSegs;
                float interpLen = firstSpline.Length;

                Assert.LessOrEqual(
                        Vector3.Distance(interpFn(0f), beginning), FLOAT_TOLERANCE,
                    "Spline_Interpolation_Function failure - point at 0.0 did not correspond to the first knot.");
                Assert.LessOrEqual(
                        Vector3.Distance(interpFn(1f), end), FLOAT_TOLERANCE,
                    "Spline_Interpolation_Function failure - point at 1.0 did not correspond to the last knot.");


                
                // 100 samples per segment, at t = i/(n−1). For 5 segments that is 500 samples, the
                // last at exactly t = 1.
                int numInterpSamples = NUM_INTERP_SEGMENTS * 100;
                var interpSamples = Enumerable.Range(0, numInterpSamples)
                    .ToIArray()
                    .ParallelSelect(i => interpFn((float)i/(float)(numInterpSamples-1)));
                // Equal steps mean the function is arc-length parameterised. Worked numbers: a
                // length of 1000 over 500 samples gives a step of 2, with a tolerance of 1.
                float EXPECTED_STEP_LENGTH = interpLen / numInterpSamples;

                // error tolerance is one tenth of a percent of the spline length.
                double DISTANCE_ERROR_TOLERANCE = 0.001 * interpLen;


                // Sliding_Window(2) gives consecutive pairs of samples; each pair's distance is
                // checked against the expected step.
                Assert.That(interpSamples.Sliding_Window(2).Select(pp => Vector3.Distance(pp[0], pp[1])).All(d => {
                    Assert.LessOrEqual(Math.Abs(d - EXPECTED_STEP_LENGTH), DISTANCE_ERROR_TOLERANCE, "Spline_Interpolation_Function failure - interpolated distance between points is not within acceptable error tolerance.");
                    return true;
                }), "Spline_Interpolation_Function failure - distances are not consistent.");
            }


            // 500 amounts from 0 to 1 inclusive, since amt/499 reaches 1 at amt = 499.
            int numSamples = 500;
            var amts = Enumerable.Range(0, numSamples).Select(amt => amt / ((float)numSamples - 1)).ToIArray();

            if (isEmpty) {
                // An empty spline gives no points.
                Assert.AreEqual(spline.Points_on_Spline(amts, true).Count, 0, "Points_on_Spline failure for empty spline.");
            }
            if (!isEmpty) {
                {
                    // With looping on, amounts 0 and 1 must land on the ends of the first element.
                    var firstControlsAndKnots = spline.SplineElements()[0].KnotsAndControls();
                    var beginning             = firstControlsAndKnots.First().First();
                    var end                   = firstControlsAndKnots.Last().Last();
                    var cpos = spline.Points_on_Spline(amts, true);
                    var cposFirst = cpos.First();
                    var cposLast  = cpos.Last();
                    Assert.LessOrEqual(Vector3.Distance(cposFirst, beginning), FLOAT_TOLERANCE, "Points_on_Spline failure - point at amt=0.0 is not equivalent to the spline's first knot.");
                    Assert.LessOrEqual(Vector3.Distance(cposLast, end), FLOAT_TOLERANCE, "Points_on_Spline failure - point at amt=1.0 is not equivalent to the spline's last knot.");
                }

                // Each function is wrapped as a Func over (amounts, loop) so that
                // ValidateInterpolation can call it with raw and pre-wrapped amounts.
                Func<IArray<float>, bool, IArray<Vector3>> cp = (sampleArray, loop) => spline.Points_on_Spline(sampleArray, loop);
                Func<Vector3, Vector3, bool> cpCompare = (a, b) => Vector3.Distance(a, b) <= FLOAT_TOLERANCE;
                ValidateInterpolation("Points_on_Spline", cp, cpCompare);

                // A pair matches only if neither point nor tangent holds NaN and both are within
                // tolerance.
                Func<Tuple<Vector3, Vector3>, Tuple<Vector3, Vector3>, bool> ptCompare = (a, b) => {
                    var a1 = a.Item1;
                    var b1 = b.Item1;
                    var a2 = a.Item2;
                    var b2 = b.Item2;
                    return !VectorContainsNaN(a1) && !VectorContainsNaN(b1) && !VectorContainsNaN(a2) && !VectorContainsNaN(b2)
                        && Vector3.Distance(a1, b1) <= FLOAT_TOLERANCE && Vector3.Distance(a2, b2) <= FLOAT_TOLERANCE;
                };

                // Compares matrices element by element. NaN in both elements counts as a match, so
                // matrices that are undefined at the same amount still agree.
                Func<Matrix, Matrix, bool> mCompare = (a, b) => {
                    var aArray = a.Array_from_Matrix();
                    var bArray = b.Array_from_Matrix();
                    return aArray.Zip(bArray, (x, y) => ((float.IsNaN(x) && float.IsNaN(y)) || Math.Abs(x-y) <= FLOAT_TOLERANCE)).All();
                };

                {
                    string name = "Points_and_Tangents_on_Spline";
                    Func<IArray<float>, bool, IArray<Tuple<Vector3, Vector3>>> ptFunc;
                    // Each call varies the last three arguments over several combinations,
                    // including all zeros, and each is checked for wrap consistency.
                    ptFunc = (sampleArray, loop) => spline.Points_and_Tangents_on_Spline(sampleArray, loop, 0.0001f, 0, 1);
                    ValidateInterpolation(name, ptFunc, ptCompare);
                    ptFunc = (sampleArray, loop) => spline.Points_and_Tangents_on_Spline(sampleArray, loop, 0.0001f, 1, 0);
                    ValidateInterpolation(name, ptFunc, ptCompare);
                    ptFunc = (sampleArray, loop) => spline.Points_and_Tangents_on_Spline(sampleArray, loop, 0.0001f, 5, 5);
                    ValidateInterpolation(name, ptFunc, ptCompare);

                    ptFunc = (sampleArray, loop) => spline.Points_and_Tangents_on_Spline(sampleArray, loop, 0f, 0, 0);
                    ValidateInterpolation(name, ptFunc, ptCompare);
                }


                {
                    string name = "Transforms_on_Spline";
                    Func<IArray<float>, bool, IArray<Matrix>> tFunc;
                    // Same argument combinations as above, with Vector3.UnitZ as the last
                    // argument.
                    tFunc = (sampleArray, loop) => spline.Transforms_on_Spline(sampleArray, loop, 0.0001f, 0, 1, Vector3.UnitZ);
                    ValidateInterpolation(name, tFunc, mCompare);
                    tFunc = (sampleArray, loop) => spline.Transforms_on_Spline(sampleArray, loop, 0.0001f, 1, 0, Vector3.UnitZ);
                    ValidateInterpolation(name, tFunc, mCompare);
                    tFunc = (sampleArray, loop) => spline.Transforms_on_Spline(sampleArray, loop, 0.0001f, 5, 5, Vector3.UnitZ);
                    ValidateInterpolation(name, tFunc, mCompare);

                    tFunc = (sampleArray, loop) => spline.Transforms_on_Spline(sampleArray, loop, 0f, 0, 0, Vector3.UnitZ);
                    ValidateInterpolation(name, tFunc, mCompare);
                }

                {
                    // Each component comes from a GetFloat call with the same first argument and a
                    // different second argument.
                    Vector3 rvec() => new Vector3(
                        Util.Random.GetFloat(1235ul, 1ul),
                        Util.Random.GetFloat(1235ul, 2ul),
                        Util.Random.GetFloat(1235ul, 3ul)
                    );
                    // The guide is the spline shifted by one constant vector, so the guide and
                    // base splines have the same shape.
                    var guideSpline = spline.Offset_Spline(rvec());
                    string name = "Transforms_on_Spline_with_Guide";
                    Func<IArray<float>, bool, IArray<Matrix>> tgFunc;
                    tgFunc = (sampleArray, loop) => spline.Transforms_on_Spline_with_Guide(guideSpline, sampleArray, loop, 0.0001f, 0, 1);
                    ValidateInterpolation(name, tgFunc, mCompare);
                    tgFunc = (sampleArray, loop) => spline.Transforms_on_Spline_with_Guide(guideSpline, sampleArray, loop, 0.0001f, 1, 0);
                    ValidateInterpolation(name, tgFunc, mCompare);
                    tgFunc = (sampleArray, loop) => spline.Transforms_on_Spline_with_Guide(guideSpline, sampleArray, loop, 0.0001f, 5, 5);
                    ValidateInterpolation(name, tgFunc, mCompare);
                    tgFunc = (sampleArray, loop) => spline.Transforms_on_Spline_with_Guide(guideSpline, sampleArray, loop, 0f, 0, 0);
                    ValidateInterpolation(name, tgFunc, mCompare);

                }
            }



            // SplitIntoElements receives every segment index; only the first element it returns is
            // validated.
            if (recurse)
            {
                var validSubSpline = spline.SplitIntoElements(Enumerable.Range(0, numSegs).ToIArray()).First();
                Assert.That(ValidateSpline(validSubSpline, false), "Single segment spline validation failed.");
            }

            return true;
        }

        /// <summary>
        /// Checks that interpFunc returns nothing for no amounts. For four sets of amounts it also
        /// checks that raw amounts and amounts wrapped first by Math3D.Loop_Float give matching
        /// results, with looping on and then off. This pins the function's handling of out-of-range
        /// amounts to Loop_Float.
        /// </summary>
        private static void ValidateInterpolation<T>(string funcName, Func<IArray<float>, bool, IArray<T>> interpFunc, Func<T,T,bool> compareFunc)
        {
            int numSamples = 500;

            IArray<float> emptyArray = new System.Collections.Generic.List<float>().ToIArray();
            // The keys appear only in failure messages.
            var sampleArrays = new System.Collections.Generic.Dictionary<string, IArray<float>>();
            
            // 0 to 1 inclusive in 500 steps.
            sampleArrays.Add("normal",
                Enumerable.Range(0, numSamples)
                    .Select(amt => amt / ((float)numSamples - 1))
                    .ToIArray()
            );

            // 0 down to −1.
            sampleArrays.Add("negative",
                sampleArrays["normal"]
                    .Select(amt => -amt)
            );
            // 1 up to 2.
            sampleArrays.Add("positive > 1",
                sampleArrays["normal"]
                    .Select(amt => 1f+amt)
            );
            // −1 up to 0.
            sampleArrays.Add("negative < -1",
                sampleArrays["normal"]
                    .Select(amt => amt-1f)
            );

            // Empty input must give empty output.
            var samples = interpFunc(emptyArray, true);
            Assert.AreEqual(samples.Count, 0, funcName + " failure - expected no samples to be returned when no samples are given.");

            // Select is lazy; All enumerates every entry, which runs the checks, and each entry
            // returns true unless an assertion throws.
            Assert.That(sampleArrays.Select(kv => {
                var samplesName = kv.Key;
                var sampleArray = kv.Value;

                samples = interpFunc(sampleArray, true);
                var loopedSamples = interpFunc(
                    sampleArray.Select(amt => Math3D.Loop_Float(amt, true)),
                    true
                );

                // The Zip is lazy; ToArray reads every pair, so the compare assertions inside
                // these lambdas run.
                samples.Zip(loopedSamples, (a, b) => {
                    Assert.That(compareFunc(a,b), funcName + " failure - " + samplesName + " looped points do not match.");
                    return true;
                }).ToArray();


                // Same comparison with looping off, wrapping with Loop_Float(amt, false).
                samples = interpFunc(sampleArray, false);
                loopedSamples = interpFunc(
                    sampleArray.Select(amt => Math3D.Loop_Float(amt, false)),
                    false
                );

                samples.Zip(loopedSamples, (a, b) => {
                    Assert.That(compareFunc(a,b), funcName + " failure - " + samplesName + " non-looped points do not match.");
                    return true;
                }).ToArray();

                return true;
            }).All(b => b));
        }

        /// <summary>
        /// Spline i draws its segment count from System.Random(i).Next(maxSegments), which lies in
        /// 0..maxSegments−1. Math.Max lifts 0 to 1, so with 100 the count lies in 1..99. The index
        /// i is also the spline's seed.
        /// </summary>
        private static IArray<Spline> ArrayOfRandomSplines(
            int n,
            int maxSegments,
            float minCoord,
            float maxCoord
        ) => Enumerable.Range(0, n).Select(
                i => RandomSpline(
                    Math.Max(1, new System.Random(i).Next(maxSegments)),
                    i,
                    minCoord,
                    maxCoord
                )
            ).ToIArray();

        /// <summary>
        /// Builds an open chain of random knots, each segment a pair of consecutive knots. Controls
        /// are random unit vectors indexed like the knots, and each segment type is 0 or 1 at
        /// random.
        /// </summary>
        private static Spline RandomSpline(
            int numSegments,
            int seed,
            float minCoord,
            float maxCoord
        )
        {
            // Each segment takes two knots, and segments share knots with neighbors i.e. a list
            // of knots forms segments by overlapping sliding windows of dimensions
            // [(SEGMENTS + 1), 1], so there is one segment type for each window.
            int nKnots = Math.Max(2, numSegments + 1);

            // The knots use the seed and the controls use seed + 1, so the two sets of vectors
            // differ.
            var knots = RandomOperations.Array_of_Random_Vectors_in_Range(
                seed,
                nKnots,
                new Vector3(minCoord, minCoord, minCoord), 
                new Vector3(maxCoord, maxCoord, maxCoord)
            );


            // Knot indexes form each segment as a sliding window of 2 (see comment above).
            // General knot pattern [pt0, pt1, pt1, pt2, pt2, ... , pt(n-1), pt(n-1), pt(n)] must
            // have 2(n-1) entries per n segments (where n >= 0)
            var knotIndexes = knots.Select((p, i) => i).Sliding_Window(2).Flatten();

            // One control per index entry, drawn in [−1,1] on each axis and scaled to unit length.
            var controlsPool = RandomOperations.Array_of_Random_Vectors_in_Range(
                    seed+1,
                    knotIndexes.Count,
                    new Vector3(-1, -1, -1),
                    new Vector3(1, 1, 1)
                )
                .Select(v => Vector3.Normalize(v)); // Normalize to avoid degenerate arcs

            // Match each knot index with its respective control (i.e. same value)
            var controlIndexes = knotIndexes;

            // Seeded with the spline's seed, so each spline's segment types are the same on every
            // run.
            var rand = new System.Random(seed);

            // Define each segment as a random arc or line
            var segmentTypes = Enumerable.Range(0, numSegments)
                .Select(i => rand.Next() % 2)
                .ToIArray();

            
            // The knot index buffer doubles as the control index buffer, so index entry k points
            // to knot k's window slot and to control k.
            return new Spline(knots, knotIndexes, controlsPool, controlIndexes, segmentTypes);
        }
    }
}
