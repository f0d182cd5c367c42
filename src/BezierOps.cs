/*
 * Exposes two cubic Bezier helpers to the node graph, both forwarding to Utilities: one expands a
 * run of anchor points into an anchor and control point sequence, and the other evaluates one
 * point on a segment of that sequence.
 */
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Splines")]
        public class BezierOps
        {
            [Description("Given a series of anchor points returns a series of bezier segments. There are N*3 + 1 points in the resulting array. Every 3rd point (including the last) is an anchor, the other points are control points.")]
            public static IArray<Vector3> BezierSegmentsFromAnchors(IArray<Vector3> points)
            {
                // Segment k starts at index 3k of the result, as anchor, control, control, anchor,
                // so those four points are the a, b, c and d that BezierInterpolate takes; the
                // next segment reuses that last anchor as its first point.
                return Utilities.ComputeBezierSegmentsFromCurve(points);
            }

            [Description("Interpolates a bezier curve given a value of t from 0.0 to 1.0, two anchors (a and d) and two control points (b and c).")]
            public static Vector3 BezierInterpolate(float t, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                return Utilities.CalculateBezierPoint(t, a, b, c, d);
            }
        }
    }
}
