/*
 * Exposes spline operators: constructors that check their index buffers before handing them to
 * Spline, thin accessors over Spline properties, element splitting and combining, sampling, and
 * vertex offsets or matrix transforms. Sampling is layered. Loop_Float wraps or clamps each
 * parameter, Points_on_Spline evaluates the spline's interpolation function at each sample, and
 * Points_and_Tangents_on_Spline adds a tangent averaged from neighbouring samples. The two
 * transform operators build orientation matrices on top of those results. The only shared state is
 * the two tolerance fields, which no method in the class assigns, and the parallel lambdas change
 * no captured data.
 */
using System;
using System.Linq;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;
using ViperEngine;
using System.Collections.Generic;
using Autodesk.Geometry3D.Resources;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;
using Autodesk.Sequences;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        /// <summary>
        /// Operators for building, querying, sampling and transforming splines.
        /// </summary>
        [Category("Splines")]
        public class SplineShapeOps
        {
            /// <summary>
            /// Guide vectors shorter than this fall back to the Z axis, and wrapped values this
            /// close to a whole number snap to 1 (above 1) or 0 (below 0).
            /// </summary>
            private static float TOLERANCE = 0.00001f;
            /// <summary>
            /// Sampled offsets shorter than this are dropped, so near-duplicate points do not give
            /// a zero-length direction when normalized.
            /// </summary>
            private static float VECTOR_LENGTH_TOLERANCE = 0.00001f;

            [Description("Creates a Spline without any knots.")]
            public static Spline CreateEmptySpline()
            {
                return new Spline();
            }

            /// <summary>
            /// Only the vertex count is checked here; the vertices and the closed flag go to the
            /// Spline constructor unchanged, so three open vertices give the segments 0-1 and 1-2.
            /// </summary>
            [Description("Creates an open or closed Spline with linear segments based on the vertices. The first segment will use vertices 0 and 1, the second 1,2 and so on.")]
            public static Spline CreateSplineFromKnots(IArray<Vector3> vertices, bool closed)
            {
                // Fewer than two vertices cannot form a segment, so the call throws.
                if (vertices.Count < 2)
                {
                    throw new System.Exception("Invalid spline construction: must have at least 2 vertices.");
                }

                return new Spline(vertices, closed);
            }

            [Description("Creates a Spline or Splines from a vertices buffer and tangent buffer.\nThe segmentVertexIndices array and segmentTangentIndices array represents the indices of which vertices and tangents a segment will use. They are organized in groups of 2 indices per segment. The first two elements are for the first segment.\nThe elements of the segmentVertexIndices array represent indices that the segments will use to lookup their vertices in the verticesBuffer.\nThe elements of the segmentTangentIndices array represent indices that the segments will use to lookup their tangents in the tangentBuffer.\nThe segmentTypes array represent the segment types, can be either 0 for linear or 1 for bezier.Minimum information to provide is the verticesBuffer and segmentVertexIndices. If you wish to have tangents then tangentBuffer and segmentTangentIndices must both be provided allong with the segmentTypes (1 for bezier).")]
            public static Spline CreateSplineFromBuffers(IArray<Vector3> verticesBuffer, IArray<int> segmentVertexIndices, IArray<Vector3> tangentBuffer, IArray<int> segmentTangentIndices, IArray<int> segmentTypes)
            {
                // Index buffers hold pairs, one per segment. Tangent indices are optional, but
                // when given they must match the vertex indices one to one.
                if ((segmentVertexIndices.Count % 2 != 0) ||
                    (segmentTangentIndices.Count % 2 != 0) ||
                    (!ImmutableArray.IsEmpty(segmentTangentIndices) &&
                    (segmentVertexIndices.Count != segmentTangentIndices.Count)))
                {
                    // For example, vertex indices {0,1,1,2} with tangent indices {0,1} throw
                    // because the counts differ. The same vertex indices with an empty tangent
                    // array pass, since an empty array has an even count and skips the size match.
                    throw new System.Exception("Invalid spline construction: the segmentVertexIndices must have an even number of elements. If we are using tangents then segmentTangentIndices arrays must be an even number and the segmentVertexIndices and segmentTangentIndices arrays must also be the same size.");
                }

                // Only counts are checked above, so index values and segmentTypes reach the Spline
                // constructor as given.
                return new Spline(verticesBuffer, segmentVertexIndices, tangentBuffer, segmentTangentIndices, segmentTypes);
            }
            
            [Description("Returns the number of segments in the spline. If there are multiple splines in then then all segments are counted.")]
            public static int SplineSegmentCount(Spline s)
            {
                return s.SegmentCount;
            }

            [Description("Returns the array of spline vertices.")]
            public static IArray<Vector3> SplineVerticesBuffer(Spline s)
            {
                return s.VerticesBuffer;
            }

            [Description("Returns the array of indices that the spline segments use to lookup in the SplineVerticesBuffer array for which vertex to use. If you arent using these segment indices, you can assume that vertices 0 and 1 will be for the first segment, vertices 1 and 2 for the second.")]
            public static IArray<int> SplineSegmentIndices(Spline s)
            {
                return s.SegmentVertexIndices;
            }

            [Description("Returns the array of spline tangents, these are indexed using the SplineTangentIndices array.")]
            public static IArray<Vector3> SplineTangentsBuffer(Spline s)
            {
                return s.TangentsBuffer;
            }

            [Description("Returns the array of spline segment types; 0 is linear, 1 is bezier.")]
            public static IArray<int> SplineSegmentTypes(Spline s)
            {
                return s.SegmentTypes;
            }

            [Description("Returns the same spline with the new segment types. The types are 0 for linear, 1 for bezier.")]
            public static Spline SetSplineSegmentTypes(Spline s, IArray<int> segmentTypes)
            {
                return s.SetSegmentTypes(segmentTypes);
            }

            [Description("Returns the array of indices that the spline segments use to lookup in the SplineTangentsBuffer array for which tangent to use. The first segment will lookup the tangents for vertices 0 and 1 with: SplineTangentsBuffer[ SplineTangentIndices[0] ] and SplineTangentsBuffer[ SplineTangentIndices[1] ]. The second segment will lookup the tangents for vertices 0 and 1 with: SplineTangentsBuffer[ SplineTangentIndices[2] ] and SplineTangentsBuffer[ SplineTangentIndices[3] ]. If you aren't using these the tangent indices, you can assume that vertices 0 and 1 will use SplineTangentsBuffer elements 0 and 1. ")]
            public static IArray<int> SplineTangentIndices(Spline s)
            {
                return s.SegmentTangentIndices;
            }

            [Description("Gets the material ID for segment of the spline, or an array of zeros if this channel has not been computed.")]
            public static IArray<int> SplineMaterialIDs(Spline s)
            {
                return s.MaterialIDs;
            }

            [Description("Sets the material ID for each spline segment. The size of the array must correspond to the number of segments.")]
            public static Spline SetSplineMaterialIDs(Spline s, IArray<int> materialids)
            {
                return s.SetMaterialIDs(materialids);
            }

            [Description("Returns an array that represents the segment connectivity. If spline consists of two separate islands, the segments of island one might be '0' and island two '1'.")]
            public static IArray<int> SplineSegmentsToElementsMapping(Spline s)
            {
                // SplineElements passes this same map to the splitter, so both operators group
                // segments the same way.
                return s.SubObjectSegments();
            }

            [Description("Splits a spline into its individual elements. One spline per Spline object.")]
            public static IArray<Spline> SplineElements(Spline s)
            {
                // The splitter is the same one SplitSplineBySegment uses, here driven by the
                // spline's own connectivity map instead of a caller map.
                return s.SplitIntoElements(s.SubObjectSegments());
            }
            
            [Description("Splits a Spline into sub-objects by segment to sub-object array. For example, if you use the array {1,1,2} on a spline with three segments, you will get two sub-objects: One with 2 segments, the other with one.")]
            public static IArray<Spline> SplitSplineBySegment(Spline s, IArray<int>  segmentToSubObjectMap)
            {
                // The map must have exactly one entry per segment, otherwise the call throws.
                if(segmentToSubObjectMap.Count != s.SegmentCount)
                {
                    // For example, a two-entry map on a three-segment spline throws here; the
                    // map's values themselves are not range-checked.
                    throw new IndexOutOfRangeException();
                }

                return s.SplitIntoElements(segmentToSubObjectMap);
            }

            [Description("Combines an array of splines into one spline. Each individual spline is unmodified. To split them apart again, use the SplineElements operator.")]
            public static Spline CombineSplines(IArray<Spline> splines)
            {
                return Spline.CombineSplines(splines);
            }

            [Description("Attaches spline1 and spline2 into a single spline. This combination does not weld nearby vertices of the splines.")]
            public static Spline Attach_Splines(Spline spline1, Spline spline2)
            {
                // The two splines are put side by side as separate elements, and no vertices are
                // merged.
                return Spline.CombineSplines(ImmutableArray.Create(spline1, spline2));
            }

            [Description("Returns True if the given Spline contains no segments and less than two vertices.")]
            public static bool Spline_Is_Empty(Spline spline)
            {
                return spline.IsEmpty;
            }

            [Description("Returns True if the spline is closed. The spline is assumed to be closed if the first index (in the index buffer) is equal to the last index.")]
            public static bool Spline_Is_Closed(Spline spline)
            {
                return spline.IsClosed;
            }

            [Description("Returns the length of the spline, or 0 if the spline is empty.")]
            public static float Spline_Length(Spline spline)
            {
                return spline.Length;
            }

            [Description("Returns an array containing sub-arrays of vectors describing each segment of the spline. If a sub-array has a count of 2, it is a linear segment. If it has count of 4, it is a bezier segment.\r\n"
            + "- The first item (index: 0) of each sub-array corresponds to the start point of the segment.\r\n"
            + "- The last item (index: count-1) of each sub-array corresponds to the end point of the segment.\r\n"
            + "- If the sub-array has a count of 4, the second item (index: 1) is the first control point (defined as a point in space, and not as a relative vector to the start point).\r\n"
            + "- If the sub-array has a count of 4, the third item (index: 2) is the second control point (defined as a point in space, and not as a relative vector to the end point).")]
            public static IArray<IArray<Vector3>> Spline_Knots_and_Controls(Spline spline)
            {
                return spline.KnotsAndControls();
            }

            [Description("Given an array of sampling values between 0.0 (inclusive) and 1.0 (inclusive), returns the corresponding points along the given spline. If the spline contains sub-splines, the first sub-spline will be sampled. If loop is set to True, sampling values less than 0.0 and greater than 1.0 will loop around.")]
            public static IArray<Vector3> Points_on_Spline(Spline spline, IArray<float> samples, bool loop)
            {
                var empty = ImmutableArray.ToIArray(new List<Vector3>());
                // An empty spline or an empty sample list returns an empty array.
                if (Spline_Is_Empty(spline) || samples.Count == 0) return empty;

                // Samples are wrapped or clamped into [0,1] before evaluation.
                var validSamples = ImmutableArray.Select(samples, x => Loop_Float(x, loop));
                // The interpolation function is read once and shared by every parallel evaluation.
                var iFunc = spline.InterpolationFunc;
                
                // For example, samples {-0.25, 0.5} are evaluated at 0.75 and 0.5 with loop set,
                // and at 0 and 0.5 without it.
                return ViperPrimitiveOps.ArrayOps.ParallelMap(validSamples, iFunc);
            }

            [Description("Given an array of sampling values between 0.0 (inclusive) and 1.0 (inclusive), returns pairs corresponding to points and their tangents along the given spline. Item 1 of each pair represents the point on the spline. Item 2 of each pair represents the normalized tangent on the spline. If the spline contains sub-splines, the first sub-spline will be sampled. Setting loop to True will ensure the tangent at the end of the spline will point towards the start of the spline. Otherwise, setting loop to False will ensure the tangent at the end of the spline will point in the same direction as the tangent before it. For consistent results, ensure the spline contains either all bezier points, or all linear points. A mix of linear and bezier points may yield inaccurate results.")]
            public static IArray<Tuple<Vector3, Vector3>> Points_and_Tangents_on_Spline(Spline spline, IArray<float> samples, bool loop, float stepSize, int forwardSteps, int backwardSteps)
            {
                var empty = ImmutableArray.ToIArray(new List<Tuple<Vector3, Vector3>>());
                // Same early exit as Points_on_Spline: the step arguments are not looked at when
                // the spline or sample list is empty.
                if (Spline_Is_Empty(spline) || samples.Count == 0) return empty;

                // Negative step counts are read as their magnitude.
                forwardSteps = Math.Abs(forwardSteps);
                // Enumerable.Range below throws for a negative count, which these lines avoid, so
                // forwardSteps -2 means two steps; int.MinValue still makes Math.Abs throw
                // OverflowException.
                backwardSteps = Math.Abs(backwardSteps);

                // The sample itself is wrapped by loop, but its neighbours use isClosed. With loop
                // set on an open spline, 1.2 is evaluated at 0.2 while its neighbours still clamp.
                var validSamples = ImmutableArray.Select(samples, x => Loop_Float(x, loop));
                var iFunc = spline.InterpolationFunc;
                // Offsets wrap only when the first element is closed, so open splines clamp at
                // their ends. This is separate from the loop flag, which controls only the sample
                // wrap.
                var isClosed = Spline_Is_Closed(SplineElements(spline)[0]);

                return ViperPrimitiveOps.ArrayOps.ParallelMap(validSamples, amt =>
                {
                    var point = iFunc(amt);

                    // create a new points based on the step size and forwardSteps
                    var backwardOffsets = Enumerable.Range(1, backwardSteps)
                        .Select(i => iFunc(Loop_Float(amt - i * stepSize, isClosed)))
                        .Select(t => point - t);

                    // A negative stepSize swaps the side each set samples, so the averaged tangent
                    // reverses. The Range queries are lazy and are only evaluated by ToList below.
                    var forwardOffsets = Enumerable.Range(1, forwardSteps)
                        .Select(i => iFunc(Loop_Float(amt + i * stepSize, isClosed)))
                        .Select(t => t - point);

                    // Each offset is normalized so every neighbour counts equally, whatever its
                    // distance. The length filter drops neighbours that clamp onto the sample
                    // itself. At 1.0 on an open spline, the forward steps clamp to 1.0 and are
                    // dropped, leaving only backward directions.
                    var directions = backwardOffsets.Concat(forwardOffsets)
                                            .Where(t => t.Length() > VECTOR_LENGTH_TOLERANCE)
                                            .Select(Vector3.Normalize).ToList();

                    // If no offset is usable, for example with zero steps or a zero stepSize, the
                    // tangent is the zero vector.
                    var tan = (directions.Count == 0) ? new Vector3(0, 0, 0) :
                        Vector3.Normalize(directions.Aggregate((a, b) => a + b) / directions.Count);

                    return new Tuple<Vector3, Vector3>(point, tan);
                });
            }

            [Description("Given an array of values between 0.0 (inclusive) and 1.0 (inclusive), returns the interpolated transforms along the spline. If the spline contains sub-splines, the first sub-spline will be sampled. The Y axis of each transform will point along the tangent direction of the spline. The upVector denotes the direction towards which the returned transforms will point in Z. Setting loop to True will ensure the orientation at the end of the spline will point towards the start of the spline. Otherwise, setting loop to False will ensure the orientation at the end of the spline will point in the same direction as the tangent before it. For consistent results, ensure the spline contains either all bezier points, or all linear points. A mix of linear and bezier points may yield inaccurate results.")]
            public static IArray<Matrix> Transforms_on_Spline(Spline spline, IArray<float> samples, bool loop, float stepSize, int forwardSteps, int backwardSteps, Vector3 up)
            {
                var empty = ImmutableArray.ToIArray(new List<Matrix>());
                // Checked here as well, so an empty input never reaches the matrix code.
                if (Spline_Is_Empty(spline) || samples.Count == 0) return empty;
               
                // A sample with no usable offsets arrives here with the zero tangent, and that
                // vector goes unchanged into the matrix builder.
                var sampleInfos = Points_and_Tangents_on_Spline(spline, samples, loop, stepSize, forwardSteps, backwardSteps);

                return ViperPrimitiveOps.ArrayOps.ParallelMap(sampleInfos, t =>
                {
                    var point = t.Item1;
                    var tangent = t.Item2;

                    // Y (index 2) follows the tangent exactly, and Z (index 3) is bent toward up.
                    // If up is parallel to the tangent, the matrix rows become NaN.
                    var mat = MatrixOps.Matrix_from_Primary_and_Bias(2, tangent, 3, up);
                    // The basis is built first, then the sampled point becomes the translation,
                    // giving one world transform per sample.
                    mat = MatrixOps.SetMatrixTranslation(mat, point);
                    return mat;
                });
            }

            [Description("Given an array of values between 0.0 (inclusive) and 1.0 (inclusive), returns the interpolated transforms along the given baseSpline. If the spline contains sub-splines, the first sub-spline will be sampled. The Y axis of each transform will point along the tangent direction of the baseSpline. The guideSpline determines the direction of the Z axis of each sampled transform, relative to the sample's position on the baseSpline. Setting loop to True will ensure the orientation at the end of the spline will point towards the start of the spline. Otherwise, setting loop to False will ensure the orientation at the end of the spline will point in the same direction as the tangent before it. For consistent results, ensure the splines contain either all bezier points, or all linear points. A mix of linear and bezier points may yield inaccurate results.")]
            public static IArray<Matrix> Transforms_on_Spline_with_Guide(Spline baseSpline, Spline guideSpline, IArray<float> samples, bool loop, float stepSize, int forwardSteps, int backwardSteps)
            {
                var empty = ImmutableArray.ToIArray(new List<Matrix>());
                // Both splines must be non-empty, because the guide is evaluated at the same
                // parameters as the base.
                if (Spline_Is_Empty(baseSpline) || Spline_Is_Empty(guideSpline) || samples.Count == 0) return empty;

                // this ensures that the two arrays are precisely the same.
                var ptsTans = Points_and_Tangents_on_Spline(baseSpline, samples, loop, stepSize, forwardSteps, backwardSteps);
                // Using the same samples and loop flag lets ParallelCombine match each base point
                // with the guide point at the same parameter. The guide's own closure is never
                // consulted.
                var guidePoints = Points_on_Spline(guideSpline, samples, loop);

                return ViperPrimitiveOps.ArrayOps.ParallelCombine(ptsTans, guidePoints, (pt, g) => {
                    var point = pt.Item1;
                    var tangent = pt.Item2;

                    // The Z direction is set by the offset from the base point to the guide point
                    // at the same parameter.
                    var guideVector = g - point;
                    // The instance Normalize changes guideVector in place, unlike the static
                    // Vector3.Normalize used elsewhere in this class.
                    if (guideVector.Length() >= TOLERANCE) guideVector.Normalize();
                    else guideVector = VectorOps.ZAxis();

                    // This is the same basis as Transforms_on_Spline, with the per-sample guide
                    // direction in place of a fixed up vector. A guide spline offset by (0,0,1)
                    // from the base gives the same matrices as up (0,0,1).
                    var mat = MatrixOps.Matrix_from_Primary_and_Bias(2, tangent, 3, guideVector);
                    mat = MatrixOps.SetMatrixTranslation(mat, point);
                    return mat;
                });
            }

            /// <summary>
            /// Wraps values into [0,1] or clamps them. For example, -0.3 gives 0.7 and 1.4 gives
            /// 0.4.
            /// </summary>
            [Description("Converts the given float value into the interval 0.0 (inclusive) to 1.0 (inclusive). If loop is set to True, values less than 0.0 will loop around backwards, while values greater than 1.0 will loop around forwards. For example, -0.3 will return 0.7, while 1.4 will return 0.4. If loop is set to False, values less than 0.0 will return 0.0, while values greater than 1.0 will return 1.0.")]
            public static float Loop_Float(float value, bool loop)
            {
                if (loop)
                {
                    if (value > 1)
                    {
                        // Only values above 1 wrap, so 1.0 stays 1.0; a whole number such as
                        // 2.0 has fractional part 0 and becomes 1.
                        value = value - (float)Math.Floor(value);
                        // Values just above a whole number, such as 2.000001, leave a remainder
                        // under TOLERANCE and also snap to 1, so they sample the end rather than
                        // the start.
                        if (Math.Abs(value) < TOLERANCE) value = 1.0f;
                    }

                    // A value wrapped by the branch above is already in [0,1], so at most one of
                    // these branches changes it.
                    if (value < 0)
                    {
                        // Subtracting the floor gives a value in [0,1). For example, -1.0 gives 0
                        // and -0.3 gives 0.7.
                        value = value - (float)Math.Floor(value);
                        // Together with the branch above, this makes wrapping asymmetric: whole
                        // numbers below 0 land on 0, while whole numbers above 1 land on 1.
                        if (Math.Abs(value) < TOLERANCE) value = 0f;
                    }
                }
                else
                {
                    if (value < 0.0) value = 0.0f;
                    if (value > 1.0) value = 1f;
                }

                // NaN fails every comparison above, so it is returned unchanged whether loop is
                // set or not.
                return value;
            }

            [Description("Offsets the vertices (knots) of the spline by the given amount.")]
            public static Spline Offset_Spline(Spline spline, Vector3 vector)
            {
                // Index buffers and segment types are passed through, so segments keep the same
                // vertex pairs; offset (1,0,0) moves a knot at (2,3,4) to (3,3,4).
                var verts = spline.VerticesBuffer;
                var vIndices = spline.SegmentVertexIndices;
                var tans = spline.TangentsBuffer;
                var tIndices = spline.SegmentTangentIndices;
                var types = spline.SegmentTypes;
                // Only the vertices move. The tangent buffer is kept, which fits direction-style
                // tangents.
                return new Spline(ImmutableArray.Select(verts, v => v + vector), vIndices, tans, tIndices, types);
            }

            [Description("Transform the spline by the given matrix. The tangents of the spline are only affected by the rotation component of the matrix.")]
            public static Spline Transform_Spline(Spline spline, Matrix matrix)
            {
                var verts = spline.VerticesBuffer;
                var vIndices = spline.SegmentVertexIndices;
                var tans = spline.TangentsBuffer;
                var tIndices = spline.SegmentTangentIndices;
                var types = spline.SegmentTypes;

                // Vertices take the full matrix, including scale and translation.
                var newVerts = ImmutableArray.Select(verts, v => VectorOps.Transform(v, matrix));

                Vector3 scale, translation;
                Quaternion rotation;
                // Tangents take only the rotation part. If the matrix cannot be decomposed, the
                // tangents are left as they were.
                var success = matrix.Decompose(out scale, out rotation, out translation);

                var newTans = tans;
                if (success)
                {
                    // Scale and translation from Decompose are discarded. A uniform scale of 2
                    // therefore doubles the distance between knots but leaves tangent lengths as
                    // they were.
                    newTans = ImmutableArray.Select(tans, v => QuaternionOps.Rotate(v, rotation));
                }

                // Indices and types pass through unchanged, so the result has the same segment
                // layout as the input.
                return new Spline(newVerts, vIndices, newTans, tIndices, types);
            }
        }
    }
}
