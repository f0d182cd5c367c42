/*
 * Geometry contract: expose points, triangulate into a TriMesh, and build an IGeometry from
 * supplied points.
 */
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public interface IGeometry
    {
        TriMesh Triangulate();

        IArray<Vector3> Points { get; }

        IGeometry Transform(IArray<Vector3> points);
    }
}
