/*
 * Extension methods that measure, sample, transform and orient along a Spline, which is stored as
 * per-segment vertex index pairs, tangent index pairs and segment types. SubObjectSegments labels
 * each segment with a piece number, and SplineElements and Length use those labels to split the
 * spline. KnotsAndControls turns each segment into two knots or four Bezier points, SampleSegments
 * turns those into points, and Length sums distances over them. The sampling methods evaluate the
 * spline's InterpolationFunc at given parameters, and both Transforms methods use
 * Points_and_Tangents_on_Spline to place a matrix at each sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;


using Autodesk.Sequences;

using static Autodesk.Sequences.ImmutableArray;

namespace Autodesk.Geometry3D
{
    public static class ShapeOperations
    {
        /// <summary>
        /// Assigns each segment a piece number by following its index pairs. A segment that ends on
        /// its piece's first vertex closes a loop, and the counter advances after it. For pairs
        /// (0,1),(1,2),(2,0),(3,4) the result is 0,0,0,1.
        /// </summary>
        public static IArray<int> SubObjectSegments(this Spline spline)
        {
            var subobject = 0;
            var result = new List<int>();
            var indices = spline.SegmentVertexIndices;
            // First vertex of the current piece; -1 means the next segment starts a new piece.
            var shared_start = -1;
            for (int i = 0; i < spline.SegmentCount; i++)
            {
                if (shared_start == -1) shared_start = indices[i * 2];

                // A break in chaining means a new piece starts at this segment, so the counter
                // advances before this segment is recorded, unless a closed loop just advanced it.
                if (i > 0 && result[i - 1] == subobject && indices[(i - 1) * 2 + 1] != indices[i * 2])
                {
                    shared_start = indices[i * 2];
                    subobject++;
                    result.Add(subobject);
                }
                else
                {
                    // The closing segment still belongs to the current piece, so the counter moves
                    // only after it is added. The reset lets the next segment record a fresh
                    // start.
                    if (indices[i * 2 + 1] == shared_start)
                    {
                        result.Add(subobject);
                        subobject++;
                        shared_start = -1;
                    }
                    else result.Add(subobject);
                }
            }
            return result.ToIArray();
        }

        public static IArray<Spline> SplineElements(this Spline spline)
        {
            return spline.SplitIntoElements(SubObjectSegments(spline));
        }

        public static IArray<IArray<Vector3>> PointPairs(this Spline spline)
        {
            return SampleSegments(spline).Sliding_Window(2);
        }

        public static float Length(this Spline spline)
        {
            // Each element is measured on its own, so no distance is counted across the gap
            // between two pieces. Within an element, the straight-line distances of the PointPairs
            // windows are summed.
            return spline.IsEmpty ? 0.0f : spline.SplitIntoElements(SubObjectSegments(spline)).Select(s => PointPairs(s).Select(pp => Vector3.Distance(pp[0], pp[1])).Sum()).Sum();
        }

        /// <summary>
        /// Four-point segments are sampled as cubic Bezier curves at each parameter in
        /// BEZIER_SAMPLES_PER_SEGMENT; other segments give just their two knots. Results are
        /// flattened in segment order, so a knot shared by two linear segments appears twice.
        /// </summary>
        public static IArray<Vector3> SampleSegments(this Spline spline)
        {
            var verts = new List<Vector3>();
            if (spline.IsEmpty) return verts.ToIArray();

            return KnotsAndControls(spline)
                .ParallelSelect((arr) =>
                {
                    var knotA = arr[0];
                    var knotB = arr[arr.Count - 1];

                    if (arr.Count == 4)
                    {
                        var controlA = arr[1];
                        var controlB = arr[2];

                        return Spline.BEZIER_SAMPLES_PER_SEGMENT.Select(t => Utilities.CalculateBezierPoint(t, knotA, controlA, controlB, knotB)).ToIArray();
                    }
                    else return new[] { knotA, knotB }.ToIArray();
                })
                .Flatten();
        }

        /// <summary>
        /// Linear segments yield their two knots. Every other type yields knot, control, control,
        /// knot, where each control is its knot plus the tangent found through the same start or
        /// end slot of SegmentTangentIndices. For example, knotA (0,0,0) with tangent (1,0,0) gives
        /// controlA (1,0,0). If either tangent array is empty, the controls equal their knots.
        /// </summary>
        public static IArray<IArray<Vector3>> KnotsAndControls(this Spline spline)
        {
            var knotsAndControls = new List<IArray<Vector3>>();
            if (spline.IsEmpty) return knotsAndControls.ToIArray();

            var types = spline.SegmentTypes;
            var indices = spline.SegmentVertexIndices;

            var verts = spline.VerticesBuffer;
            var tangents = spline.TangentsBuffer;
            var tangent_indices = spline.SegmentTangentIndices;
            return Enumerable.Range(0, spline.SegmentCount).Select(i =>
            {
                var start_index = i * 2;
                var end_index = i * 2 + 1;
                var knotA = verts[indices[start_index]];
                var knotB = verts[indices[end_index]];
                var type = (SplineSegmentType)types[i];
                switch (type)
                {
                    case SplineSegmentType.Linear:
                        var result = new[] { knotA, knotB };
                        return result.ToIArray();

                    default:
                        var controlA = knotA + (tangents.IsEmpty() || tangent_indices.IsEmpty() ? new Vector3(0, 0, 0) : tangents[tangent_indices[start_index]]);
                        var controlB = knotB + (tangents.IsEmpty() || tangent_indices.IsEmpty() ? new Vector3(0, 0, 0) : tangents[tangent_indices[end_index]]);
                        var resultBezier = new[] { knotA, controlA, controlB, knotB };
                        return resultBezier.ToIArray();
                }
            })
            .ToIArray();
        }

        public static Spline Offset_Spline(this Spline spline, Vector3 vector)
        {
            // Tangents are offsets from their knots, so only the vertices move.
            return new Spline(spline.VerticesBuffer.Select(v => v + vector), spline.SegmentVertexIndices, spline.TangentsBuffer, spline.SegmentTangentIndices, spline.SegmentTypes);
        }

        public static Spline Transform_Spline(this Spline spline, Matrix matrix)
        {
            var verts = spline.VerticesBuffer;
            var verts_indices = spline.SegmentVertexIndices;
            var tangents = spline.TangentsBuffer;
            var tangents_indices = spline.SegmentTangentIndices;
            var types = spline.SegmentTypes;

            var newVerts = verts.Select(v => Vector3.Transform(v, matrix));

            var newTangents = tangents;
            // If the matrix cannot be decomposed, the tangents are kept unchanged. Otherwise they
            // get scale and rotation but no translation, because they are offsets.
            if (matrix.Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 translation))
            {
                rotation.Normalize();

                newTangents = tangents.Select(v =>
                {
                    // Scale the tangents using the scale matrix so we can get accurate results that reflect non-uniform scaling
                    // Doing Vector3.Transform(v, matrix) would cause tangents to skew strangely.
                    return Vector3.Transform(v * scale, rotation);
                });
            }

            return new Spline(newVerts, verts_indices, newTangents, tangents_indices, types);
        }

        public static IArray<Vector3> Points_on_Spline(this Spline spline, IArray<float> samples, bool loop)
        {
            var points = new List<Vector3>().ToIArray();
            if (spline.IsEmpty || samples.Count == 0) return points;

            // Each sample goes through Math3D.Loop_Float with the loop flag and is then evaluated
            // by InterpolationFunc in parallel.
            var s_samples = samples.Select(x => Math3D.Loop_Float(x, loop));
            var pointFunc = spline.InterpolationFunc;
            return s_samples.ParallelSelect(pointFunc);
        }

        /// <summary>
        /// Estimates each tangent by finite differences. With stepSize 0.01, forwardSteps 2 and
        /// backwardSteps 1 at parameter 0.5, the spline is also evaluated at 0.51, 0.52 and 0.49.
        /// </summary>
        public static IArray<Tuple<Vector3, Vector3>> Points_and_Tangents_on_Spline(this Spline spline, IArray<float> samples, bool loop, float stepSize, int forwardSteps, int backwardSteps)
        {
            var result = new List<Tuple<Vector3, Vector3>>().ToIArray();
            if (spline.IsEmpty || samples.Count == 0) return result;

            // Negative counts act as positive ones; int.MinValue makes Math.Abs throw
            // OverflowException.
            forwardSteps = Math.Abs(forwardSteps);
            backwardSteps = Math.Abs(backwardSteps);

            var s_samples = samples.Select(x => Math3D.Loop_Float(x, loop));
            var pointFunc = spline.InterpolationFunc;

            var spline_element = SplineElements(spline);
            // Neighbour parameters use the first element's IsClosed, not the loop flag.
            var is_closed = spline_element[0].IsClosed;

            return s_samples.ParallelSelect(amt =>
            {
                var point = pointFunc(amt);

                var sample_forwards = Enumerable.Range(1, forwardSteps).Select(i => pointFunc(Math3D.Loop_Float(amt + (i * stepSize), is_closed))).Select(t => t - point);
                // Backward differences are taken as point minus neighbour, so they point the same
                // way as the forward ones.
                var sample_backwards = Enumerable.Range(1, backwardSteps).Select(i => pointFunc(Math3D.Loop_Float(amt - (i * stepSize), is_closed))).Select(t => point - t);

                // Differences shorter than VECTOR_LENGTH_TOLERANCE are dropped first, so a
                // zero-length difference is never normalized.
                var normalized_vectors = sample_backwards.Concat(sample_forwards).Where(t => t.Length() > Math3D.VECTOR_LENGTH_TOLERANCE).Select(Vector3.Normalize).ToList();

                // Averaging unit vectors gives each neighbour equal weight. If every difference
                // was dropped, the tangent is the zero vector.
                var ave_of_samples = normalized_vectors.Count == 0 ? new Vector3(0, 0, 0) : Vector3.Normalize(normalized_vectors.Aggregate((a, b) => a + b) / normalized_vectors.Count);
                return new Tuple<Vector3, Vector3>(point, ave_of_samples);
            });
        }

        /// <summary>
        /// Both splines are sampled at the same parameters and paired by index. At each sample, the
        /// guide supplies a bias pointing from the base point toward the guide point.
        /// </summary>
        public static IArray<Matrix> Transforms_on_Spline_with_Guide(this Spline baseSpline, Spline guideSpline, IArray<float> samples, bool loop, float stepSize, int forwardSteps, int backwardSteps)
        {
            var result = new List<Matrix>().ToIArray();
            if (baseSpline.IsEmpty || guideSpline.IsEmpty || samples.Count == 0) return result;

            var pointsAndTangents = Points_and_Tangents_on_Spline(baseSpline, samples, loop, stepSize, forwardSteps, backwardSteps);
            var guidePoints = Points_on_Spline(guideSpline, samples, loop);

            return pointsAndTangents.ParallelZip(guidePoints, (pt, g) =>
            {
                var point = pt.Item1;
                var tangent = pt.Item2;

                var bias = g - point;
                // A guide point within TOLERANCE of the base point gives no usable direction, so
                // UnitZ is used instead.
                if (bias.Length() >= Math3D.TOLERANCE) bias.Normalize();
                else bias = Vector3.UnitZ;

                var matrix = Math3D.Matrix_from_Primary_and_Bias(2, tangent, 3, bias);
                matrix.Translation = point;

                return matrix;
            });
        }

        /// <summary>
        /// Works like the guided version, but uses one fixed up vector as the bias for every
        /// sample; up is passed as given and is not normalized here.
        /// </summary>
        public static IArray<Matrix> Transforms_on_Spline(this Spline spline, IArray<float> samples, bool loop, float stepSize, int forwardSteps, int backwardSteps, Vector3 up)
        {
            var result = new List<Matrix>().ToIArray();
            if (spline.IsEmpty || samples.Count == 0) return result;

            return Points_and_Tangents_on_Spline(spline, samples, loop, stepSize, forwardSteps, backwardSteps).ParallelSelect(t =>
            {
                var center_point = t.Item1;
                var tangent = t.Item2;

                var matrix = Math3D.Matrix_from_Primary_and_Bias(2, tangent, 3, up);
                matrix.Translation = center_point;

                return matrix;
            });
        }
    }
}
