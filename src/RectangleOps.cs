/*
 * Builds and reads a Rectangle value defined by two 3D corner points.
 */
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;
using ViperEngine;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Rectangle")]
        public class RectangleOps
        {
            [Description("Returns a 3D rectangle structure defined by top-left and bottom-right coordinates.")]
            public static Rectangle Rectangle(Vector3 topLeft, Vector3 bottomRight)
            {
                // TopLeft and BottomRight give back the two corners passed here, in the same
                // roles.
                return new Rectangle(topLeft, bottomRight);
            }

            [Description("Returns the coordinates defining the top-left of a rectangle.")]
            public static Vector3 TopLeft(Rectangle rect)
            {
                return rect.TopLeft;
            }

            [Description("Returns the coordinates defining the bottom-right of a rectangle.")]
            public static Vector3 BottomRight(Rectangle rect)
            {
                return rect.BottomRight;
            }
        }
    }
}
