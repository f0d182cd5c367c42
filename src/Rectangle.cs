using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// A rectangle in 3d space defined by the coordinates of its top left and bottom right corners.
    /// </summary>
    public class Rectangle{
        /// <summary>
        /// The coordinates of the top left corner of the rectangle
        /// </summary>
        public readonly Vector3 TopLeft;
        /// <summary>
        /// The coordinates of the bottom right corner of the rectangle
        /// </summary>
        public readonly Vector3 BottomRight;

        /// <summary>
        /// Stores the two corners exactly as given; nothing checks or reorders them, so TopLeft is
        /// not guaranteed to hold the smaller coordinates.
        /// </summary>
        public Rectangle(Vector3 topLeft, Vector3 bottomRight){
            this.TopLeft = topLeft;
            this.BottomRight = bottomRight;
        } 
    }
}
