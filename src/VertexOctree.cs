/*
 * Indexes a fixed list of points in an octree so that nearest-point, radius, box and sphere
 * queries can skip whole octants. The constructor puts every point index into the root and then
 * splits it. The two overrides map an index to its point and grow a bounding box to include it.
 * Each query asks Root.YieldLeaves for leaves whose box passes a distance or overlap predicate,
 * then checks the points in those leaves exactly. All results are indices into the points list
 * given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Autodesk.Sequences;

namespace Autodesk.Geometry3D
{
    public class VertexOctree : Octree
    {
        /// <summary>
        /// The octants store indices into this list, not points.
        /// </summary>
        IArray<Vector3> points;

        /// <summary>
        /// The root is created before indices are added to it, and points is assigned before Split
        /// and before any IndexToPoint lookup.
        /// </summary>
        public VertexOctree(IArray<Vector3> points)
        {
            Root = new Octant(this, null);

            this.points = points;

            for (int i = 0; i < points.Count; i++)
                Root.AddItem(i);

            Root.Split();
        }

        public override Vector3 IndexToPoint(int x)
        {
            return points[x];
        }

        public override BoundingBox UpdateBox(BoundingBox box, int x)
        {
            var pt = points[x];

            // A box with both Min and Max at zero is treated as empty, so the first point starts a
            // zero-size box at itself instead of stretching from the origin.
            if (box.Min == Vector3.Zero && box.Max == Vector3.Zero)
                return new BoundingBox(pt, pt);

            return BoundingBox.CreateFromPoints(new [] {
                pt, 
                box.Min, 
                box.Max
            });
        }

        public IEnumerable<Vector3> PointsFromOctant(Octant o)
        {
            return o.Indices.Select(IndexToPoint);
        }

        /// <summary>
        /// Returns the index at the smallest squared distance, or -1 when no leaf is visited. The
        /// pruning predicate reads distance[0], so each octant is tested against the best distance
        /// found by the time it is evaluated.
        /// </summary>
        public int FindClosestPoint(Vector3 v)
        {
            float[] distance = new[] { float.MaxValue };

            int index = -1;
            // first find overlapping octants.
            // find closest point.
            var leaves = Root.YieldLeaves(octant => octant.Box.DistanceSquaredFrom(v) < distance[0]);

            foreach (var oct in leaves)
            {
                foreach (var pointIndex in oct.Indices)
                {
                    float distNew = Vector3.DistanceSquared(points[pointIndex], v);
                    if (distNew < distance[0])
                    {
                        distance[0] = distNew;
                        index = pointIndex;
                    }
                }
            }

            return index;
        }

        // https://stackoverflow.com/questions/30663327/how-to-get-n-closest-values-from-an-unsorted-list-using-linq
        public int[] FindNClosestPoints(Vector3 v, int n)
        {
            float[] distance = new float[n];
            int[] index = new int[n];

            int lastIndex = n - 1;

            for (int i = 0; i < n; i++)
            {
                // init to big big value.
                distance[i] = float.MaxValue;
                index[i] = -1;
            }
            
            // first find overlapping octants.
            // find closest point.
            var leaves = Root.YieldLeaves(octant => octant.Box.DistanceSquaredFrom(v) < distance[lastIndex]);

            foreach (var oct in leaves)
            {
                foreach (var pointIndex in oct.Indices)
                {
                    float distNew = Vector3.DistanceSquared(points[pointIndex], v);

                    // Uses <=, so a point tied with the current worst replaces it.
                    if (distNew <= distance[lastIndex])
                    {
                        distance[lastIndex] = distNew;
                        index[lastIndex] = pointIndex;

                        for (int j = lastIndex; j >= 1; j--)
                        {
                            if (distance[j] >= distance[j - 1])
                                break;

                            float tempD = distance[j];
                            distance[j] = distance[j - 1];
                            distance[j - 1] = tempD;

                            int tempI = index[j];
                            index[j] = index[j - 1];
                            index[j - 1] = tempI;
                        }
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// The radius test and the box pruning are both inclusive.
        /// </summary>
        public IArray<int> FindPointsNear(Vector3 v, float dist)
        {
            var retVal = new List<int>();

            var distSq = dist * dist;

            var leaves = Root.YieldLeaves(octant => octant.Box.DistanceSquaredFrom(v) <= distSq);

            foreach (var oct in leaves)
            {
                foreach (var pointIndex in oct.Indices)
                {
                    float distNew = Vector3.DistanceSquared(points[pointIndex], v);
                    if (distNew <= distSq)
                    {
                        retVal.Add(pointIndex);
                    }
                }
            }

            return ImmutableArray.Create(retVal);
        }

        /// <summary>
        /// Box pruning uses overlap, and the final test keeps any point not disjoint from the box,
        /// so points on its faces are included.
        /// </summary>
        public IArray<int> PointsInBox(BoundingBox box)
        {
            return Root.YieldLeaves(octant => octant.Box.Intersects(box))
                       .SelectMany(o => o.Indices, (o, x) => new { o = o, x = x })
                       .Where(a => box.Contains(points[a.x]) != ContainmentType.Disjoint)
                       .Select(a => a.x)
                       .ToIArray();
        }    

        /// <summary>
        /// The sphere version of PointsInBox, inclusive of the sphere's surface in the same way.
        /// </summary>
        public IArray<int> PointsInSphere(BoundingSphere sphere)
        {
            return Root.YieldLeaves(octant => octant.Box.Intersects(sphere))
                       .SelectMany(o => o.Indices, (o, x) => new { o = o, x = x })
                       .Where(a => sphere.Contains(points[a.x]) != ContainmentType.Disjoint)
                       .Select(a => a.x)
                       .ToIArray();
        }
    }
}
