using System;
using System.Linq;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using static Autodesk.Geometry3D.ViperGeometryOps;

// Does the node-graph engine's part: calls the operators in turn and prints what they return.

// A 2x2x2 box cut by the plane z = 0.5; the upper part is welded back into one piece.
var box = TriMeshOps.CreateBox(2, 2, 2);
var plane = PlaneOps.PlaneFromPositionDirection(new Vector3(0, 0, 0.5f), Vector3.UnitZ);
var halves = TriMeshOps.SliceMesh(box, plane);
var top = halves[0];
var welded = TriMeshOps.WeldMesh(0.001f, top);
Console.WriteLine($"box: {box.NumVertices} vertices, {box.NumFaces} faces");
Console.WriteLine($"upper part: {top.NumVertices} vertices, {top.NumFaces} faces, welded to {welded.NumVertices} vertices");
Console.WriteLine($"lowest z of the upper part: {welded.Vertices.ToEnumerable().Min(v => v.Z)}");

// Rays at the welded part: down onto its top, up through its open cut, and past it.
var scene = FaceRayIntersectionOps.RayTraceScene(true);
FaceRayIntersectionOps.RayTraceAddGeometry(scene, welded);
foreach (var ray in new[] {
    new Ray(new Vector3(0.2f, 0.3f, 5), -Vector3.UnitZ),
    new Ray(new Vector3(0.2f, 0.3f, -5), Vector3.UnitZ),
    new Ray(new Vector3(3, 3, 5), -Vector3.UnitZ) })
{
    var hit = FaceRayIntersectionOps.RayTraceFaceIntersection(scene, ray);
    Console.WriteLine(FaceRayIntersectionOps.RayTraceHit(hit)
        ? $"ray from {ray.Position}: hit at {FaceRayIntersectionOps.RayTraceCoordinates(hit)}, distance {FaceRayIntersectionOps.RayTraceDistance(hit)}, normal {FaceRayIntersectionOps.RayTraceNormal(hit)}"
        : $"ray from {ray.Position}: no hit");
}
EmbreeApiWrapper.Instance.DestroyScene(scene);
Utilities.EndEmbreeUsage();

// Points along an L-shaped line of length 4.
var spline = SplineShapeOps.CreateSplineFromKnots(ImmutableArray.Create(new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 2, 0)), false);
var samples = ImmutableArray.Create(0f, 0.25f, 0.5f, 0.75f, 1f);
var points = SplineShapeOps.Points_on_Spline(spline, samples, false);
Console.WriteLine($"spline of length {SplineShapeOps.Spline_Length(spline)}: {string.Join(" ", points.ToEnumerable())}");

// Noise scaled into [0, 10]: raw 1D noise lies within [-1, 1], which maps onto the bounds.
foreach (var x in new[] { 1.5f, 176.442f })
    Console.WriteLine($"noise at {x} between 0 and 10: {NoiseOps.Noise1(x, 0, 10)}");
