/*
 * Builds and reads Line values, which are segments between two endpoints, for the node graph.
 */
using ViperEngine;
using Autodesk.Geometry3D;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {
        [Category("Geometry - Lines")]
        public class LineOps
        {
            [Description("Creates a line segment between two points.")]
            public static Line Line(Vector3 a, Vector3 b)
            {
                // The order of a and b is kept, so LineA returns a and LineB returns b.
                return new Line(a, b);
            }

            [Description("Returns the first point of a line.")]
            public static Vector3 LineA(Line line)
            {
                return line.A;
            }

            [Description("Returns the second point of a line.")]
            public static Vector3 LineB(Line line)
            {
                return line.B;
            }
        }
    }
}
