/*
 * A node of a point octree: it keeps item indices, computes its centroid and bounding box from the
 * owning Octree's points, and once it holds MaxItemsPerOctant or more items it splits into eight
 * children chosen by comparing each item's point with the centroid. Octree subclasses supply
 * IndexToPoint and UpdateBox, which the node uses for point lookup and box widening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public class Octant
    {
        public Octant Parent;
        public Octree Octree;
        public Octant[] Children;

        /// <summary>
        /// Item indices into the owning Octree; they stay here after Split hands copies of them to
        /// the children.
        /// </summary>
        public List<int> Indices = new List<int>();

        public Octant(Octree octree, Octant parent)
        {
            Octree = octree;
            Parent = parent;
        }
        /// <summary>
        /// A node counts as empty only when it is a leaf with no items.
        /// </summary>
        public bool IsEmpty { get { return (Children == null) && (Indices == null || Indices.Count == 0); } }

        public IEnumerable<Vector3> Points
        {
            get
            {
                return Indices.Select(x => Octree.IndexToPoint(x));
            }
        }

        public Vector3 Center { get; private set; }

        public BoundingBox Box { get; private set; }

        public bool IsLeaf { get { return Children == null; } }

        public static System.Random rng = new System.Random();

        /// <summary>
        /// Returns a pseudorandom Boolean value.
        /// </summary>
        /// <returns>True or False</returns>
        public static bool RandomToggle()
        {
            // Next(0, 100) returns 0..99, and only 51..99 pass, so the result is true 49 times in
            // 100.
            return rng.Next(0, 100) > 50;
        }

        /// <summary>
        /// activates RandomToggle for exact equality check
        /// </summary>
        public static bool FuzzyLtEq(float x, float y)
        {
            if (x < y)
                return true;
            // Single.Epsilon is the smallest positive float, so only an exact tie reaches the coin
            // toss, and tied points scatter between both sides.
            if (Math.Abs(x - y) < Single.Epsilon)
                return RandomToggle();
            return false;
        }

        /// <summary>
        /// The child index is 4 when x is past the centre, plus 2 for y, plus 1 for z; for example,
        /// a point past the centre on x and z only goes to child 5.
        /// </summary>
        public int ChooseOctant(Vector3 point)
        {
            if (FuzzyLtEq(point.X, Center.X))
            {
                if (FuzzyLtEq(point.Y, Center.Y))
                {
                    return FuzzyLtEq(point.Z, Center.Z) ? 0 : 1;
                }
                else
                {
                    return FuzzyLtEq(point.Z, Center.Z) ? 2 : 3;
                }
            }
            else if (FuzzyLtEq(point.Y, Center.Y))
            {
                return FuzzyLtEq(point.Z, Center.Z) ? 4 : 5;
            }
            else
            {
                return FuzzyLtEq(point.Z, Center.Z) ? 6 : 7;
            }

        }

        public int ChooseOctant(int x)
        {
            return ChooseOctant(Octree.IndexToPoint(x));
        }

        /// <summary>
        /// A node that fails the predicate cuts off its whole subtree; leaves come out depth first
        /// in child order.
        /// </summary>
        public IEnumerable<Octant> YieldLeaves(Func<Octant, bool> predicate)
        {
            if (!predicate(this)) yield break;

            if (IsLeaf) yield return this;
            else
            {
                foreach (var child in Children)
                    foreach (var leaf in child.YieldLeaves(predicate))
                        yield return leaf;
            }
        }

        private void ComputeCentroidAndBox()
        {
            var points = Points.ToList();

            // With no items, Center and Box keep their default values.
            if (points.Count == 0) return;

            if (points.Count == 1)
            {
                Center = points[0];
                Box = new BoundingBox(points[0], points[0]);
            }
            else
            {
                Box = BoundingBox.CreateFromPoints(Points);
                Vector3 sum = Points.Aggregate(new Vector3(), (x, y) => x + y);
                Center = sum / Indices.Count;
            }

            // The octree widens the box to cover each item whole, such as a face's triangle.
            Box = Indices.Aggregate(Box, Octree.UpdateBox);
        }

        public void AddItem(int x)
        {
            Indices.Add(x);
        }

        /// <summary>
        /// Run after items are added: it recomputes the centre and box, splits only a leaf holding
        /// at least 32 items, and then recurses into each child.
        /// </summary>
        public void Split()
        {
            ComputeCentroidAndBox();

            if (!IsLeaf || Indices.Count < Octree.MaxItemsPerOctant) return;            

            Children = new Octant[8];
            for (var i = 0; i < 8; i++)
                Children[i] = new Octant(Octree, this);

            foreach (var x in Indices)
            {
                var childIndex = ChooseOctant(x);
                Children[childIndex].AddItem(x);
            }

            foreach (var child in Children)
                child.Split();
        }

    }
}
