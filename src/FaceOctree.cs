/*
 * Builds a spatial index over a list of triangles, storing each face by its index and placing it
 * by its midpoint. The bounding boxes are widened to cover whole triangles. Ray queries first keep
 * only leaves whose box the ray hits, then test each face in them exactly.
 */
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Given that octrees store point data, a FaceOctree allows a collection of Face3 to function.
    /// </summary>
    public class FaceOctree : Octree
    {
        IArray<Face3> faces;

        public FaceOctree(IArray<Face3> faces)
        {
            Root = new Octant(this, null);
            this.faces = faces;
            for (int f = 0; f < faces.Count; f++)
            {
                Root.AddItem(f);
            }

            // Split runs only after every face index has been added to the root.
            Root.Split();
        }

        public override Vector3 IndexToPoint(int x) => faces[x].Midpoint;

        public override BoundingBox UpdateBox(BoundingBox box, int x)
        {
            Face3 f = faces[x];
            // An all-zero box counts as empty, so the first face sets the box from its own
            // corners.
            if (box.Min == Vector3.Zero && box.Max == Vector3.Zero) return BoundingBox.CreateFromPoints(new[] { f.A, f.B, f.C });
            else return BoundingBox.CreateFromPoints(new[] { f.A, f.B, f.C, box.Min, box.Max });
        }

        public IArray<int> FindIntersectingFaces(Ray ray)
        {
            List<int> result = new List<int>();
            foreach (Octant octant in Root.YieldLeaves(octant => octant.Box.Intersects(ray).HasValue))
            {
                foreach (int ix in octant.Indices)
                {
                    // The leaf box test only narrows the candidates. A face is kept only when its
                    // own ray test returns a distance.
                    if (faces[ix].Intersects(ray).HasValue) result.Add(ix);
                }
            }
            return ImmutableArray.Create(result);
        }
    }
}
