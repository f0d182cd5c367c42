using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Abstract base class for consructing space partition octrees.
    /// </summary>
    public abstract class Octree
    {
        /// <summary>
        /// Maximum number of points per octant.
        /// </summary>
        public const int MaxItemsPerOctant = 32;

        /// <summary>
        /// Octree constructor.
        /// </summary>
        protected Octree()
        {

        }

        /// <summary>
        /// Given an index, find the point.
        /// </summary>
        /// <param name="x"></param>
        /// <returns> Vector3.</returns>
        public abstract Vector3 IndexToPoint(int x);

        /// <summary>
        /// Given an index, update the box.
        /// </summary>
        /// <param name="x"></param>
        /// <returns> BoundingBox.</returns>
        public abstract BoundingBox UpdateBox( BoundingBox box, int x);

        /// <summary>
        /// Root octant for an octree.
        /// </summary>
        /// <value> Octant. </value>
        public Octant Root { get;  protected set; }
    }
}
