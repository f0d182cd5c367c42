using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// A pair of Vector3's representing a 3D line segment.
    /// </summary>
    public class Line
    {
        /// <summary>
        /// A singular Vector3, the first point of the line.
        /// </summary>
        public readonly Vector3 A;

        /// <summary>
        /// A singular Vector3, the second point of the line.
        /// </summary>
        public readonly Vector3 B;

        /// <summary>
        /// Equal points are accepted, which gives a zero-length line.
        /// </summary>
        public Line(Vector3 a, Vector3 b)
        {
            A = a;
            B = b;
        }
        
        /// <summary>
        /// The distance between A and B.
        /// </summary>
        public float Length => (B - A).Length();
        
        /// <summary>
        /// The squared distance between A and B.
        /// </summary>
        public float LengthSquared => (B - A).LengthSquared();

        /// <summary>
        /// The halfway point between A and B.
        /// </summary>
        public Vector3 Mid => (B + A) / 2f;

        /// <summary>
        /// Moves both A and B by x.
        /// </summary>
        public static Line operator+(Line a, Vector3 x)
        {
            // Returns a new line and leaves the operand as it was. For example, (0,0,0)-(1,0,0) +
            // (0,2,0) gives (0,2,0)-(1,2,0).
            return new Line(a.A + x, a.B + x);
        }
    }
}
