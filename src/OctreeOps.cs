/*
 * Builds VertexOctree indexes over point sets and answers nearest-point and range queries with
 * indices into the points the octree was built from. ClosestPointOnSurface combines a temporary
 * octree with TriMesh face lookups and Utilities.ClosestPointOnTriangle to reach a point on the
 * mesh surface. It returns a point at +infinity when there is nothing to test.
 */
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using System.Linq;
using Microsoft.Xna.Framework;
using Autodesk.Geometry3D.Resources;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Octree")]
        public class OctreeOps
        {
            [Impure]
            [Description("Creates an octree of points.")]
            public static VertexOctree PointOctree(IArray<Vector3> points)
            {
                // The indices returned by the queries refer to positions in points.
                return new VertexOctree(points);
            }

            [Description("Use closest vertex instead.")]
            public static int ClosestPoint(VertexOctree octree, Vector3 point)
            {
                // Makes the same call as ClosestVertex, so the two always return the same index.
                return octree.FindClosestPoint(point);
            }

            [Description("Returns the index of the closest point in the octree or -1 if none is found.")]
            public static int ClosestVertex(VertexOctree octree, Vector3 point)
            {
                // A result of -1 means that no point was found.
                return octree.FindClosestPoint(point);
            }

            [Description("Returns an array of points in the octree within the given distance of another point.")]
            public static IArray<int> OctreeNearPoints(VertexOctree octree, Vector3 point, float distance)
            {
                return octree.FindPointsNear(point, distance);
            }

            [Description("Returns an array of point indices within or intersecting the given bounding box.")]
            public static IArray<int> OctreePointsInBox(VertexOctree octree, BoundingBox box)
            {
                return octree.PointsInBox(box);
            }

            [Description("Returns an array of point indices within or intersecting the given bounding sphere.")]
            public static IArray<int> OctreePointsInSphere(VertexOctree octree, BoundingSphere sphere)
            {
                return octree.PointsInSphere(sphere);
            }

            [Description("Finds the closest point on the surface.")]
            public static Vector3 ClosestPointOnSurface(TriMesh mesh, Vector3 point)
            {
                // A new octree is built from the mesh vertices on every call, so repeated queries
                // on the same mesh rebuild it each time.
                var octree = new VertexOctree(mesh.Vertices);
                var index = octree.FindClosestPoint(point);
                // With no nearest vertex there is no face to start from.
                if (index < 0) return new Vector3(float.PositiveInfinity,float.PositiveInfinity,float.PositiveInfinity);

                // Only the faces that use the nearest vertex are tested.
                var faceIds = mesh.GetFacesFromVertexIndex(index);
                // A vertex used by no face leaves nothing to test, so every face is tested instead.
                if (faceIds.Count == 0) faceIds = ImmutableArray.Range(mesh.NumFaces);
                // Each entry pairs Item1, the distance the loop ranks by, with Item2, the closest
                // point on that face; the list order follows faceIds.
                var closestPoints = (from faceId in faceIds.ToEnumerable()
                                        let face = mesh.GetFace(faceId)
                                        select Utilities.ClosestPointOnTriangle(face, point)).ToList();

                // Starting at +infinity lets the first finite distance win, and closest stays -1
                // if no distance beats it.
                var dist = float.PositiveInfinity;
                int closest = -1;
                for (int i = 0; i < closestPoints.Count; i++)
                {
                    // Takes a face only when it is strictly closer, so a NaN distance from a face
                    // without area is passed over.
                    if (closestPoints[i].Item1 < dist)
                    {
                        dist = closestPoints[i].Item1;
                        closest = i;
                    }
                }
                // A mesh without faces has no surface, and returns a point at +infinity as an
                // empty mesh does.
                if (closest < 0) return new Vector3(float.PositiveInfinity,float.PositiveInfinity,float.PositiveInfinity);
                // Item2 of the winning face is the surface point, and its distance is not
                // returned.
                return closestPoints[closest].Item2;
            }

            [Description("Return an array containing the indexes of the n closest points in the octree sorted by distance")]
            public static IArray<int> ClosestVertices(VertexOctree octree, Vector3 point, int n)
            {
                // The indices come back in the order that FindNClosestPoints gives them, wrapped
                // as an IArray.
                return ImmutableArray.ToIArray(octree.FindNClosestPoints(point, n));
            }
        }
    }
}
