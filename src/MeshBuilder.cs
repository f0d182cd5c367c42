using System;
using System.Collections.Generic;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    /// <summary>
    /// Builds the primitive meshes. Faces run counter-clockwise seen from outside, so that
    /// Face3.Normal, (B-A)x(C-A), points outward.
    /// </summary>
    public static class MeshBuilder
    {
        /// <summary>
        /// Quads over a row-major grid of points. Quad (r,c) is (r,c), (r+1,c), (r+1,c+1), (r,c+1);
        /// wrapping rows or columns adds the quads joining the last row or column to the first.
        /// </summary>
        public static QuadMesh CreateMesh(IArray<Vector3> points, int nRows, int nCols, bool wrapRows, bool wrapCols)
        {
            var indices = new List<int>();
            var rowQuads = wrapRows ? nRows : nRows - 1;
            var colQuads = wrapCols ? nCols : nCols - 1;
            for (var r = 0; r < rowQuads; r++)
            {
                var r1 = (r + 1) % nRows;
                for (var c = 0; c < colQuads; c++)
                {
                    var c1 = (c + 1) % nCols;
                    indices.AddRange(new[] { r * nCols + c, r1 * nCols + c, r1 * nCols + c1, r * nCols + c1 });
                }
            }
            return new QuadMesh(points, indices.ToIArray());
        }

        /// <summary>
        /// A box of the given size centred on the origin: width along X, height along Y, depth
        /// along Z.
        /// </summary>
        public static QuadMesh CreateBox(float width, float height, float depth)
        {
            var half = new Vector3(width, height, depth) / 2;
            return CreateBox(new BoundingBox(-half, half));
        }

        /// <summary>
        /// The 8 corners of the box and its 6 faces. Corner i takes the maximum X if bit 0 is set,
        /// the maximum Y for bit 1 and the maximum Z for bit 2.
        /// </summary>
        public static QuadMesh CreateBox(BoundingBox box)
        {
            var corners = new Vector3[8];
            for (var i = 0; i < 8; i++)
            {
                corners[i] = new Vector3(
                    (i & 1) == 0 ? box.Min.X : box.Max.X,
                    (i & 2) == 0 ? box.Min.Y : box.Max.Y,
                    (i & 4) == 0 ? box.Min.Z : box.Max.Z);
            }
            var indices = ImmutableArray.Create(
                0, 2, 3, 1,   // -Z
                4, 5, 7, 6,   // +Z
                0, 1, 5, 4,   // -Y
                2, 6, 7, 3,   // +Y
                0, 4, 6, 2,   // -X
                1, 3, 7, 5);  // +X
            return new QuadMesh(corners.ToIArray(), indices);
        }

        /// <summary>
        /// Quads on a sphere about the Z axis. u in [0,1] goes once around, v in [0,1] from the +Z
        /// pole to the -Z pole; the section covers [uMin, uMin + uRange] by [vMin, vMin + vRange].
        /// Wrapping u closes the seam with quads; v runs between the poles, so a whole v range
        /// closes at them and has no seam to wrap.
        /// </summary>
        public static QuadMesh CreateSphereSection(int uSegments, int vSegments, float radius, float uMin, float uRange, float vMin, float vRange, bool wrapU, bool wrapV)
        {
            var nCols = wrapU ? uSegments : uSegments + 1;
            var nRows = vSegments + 1;
            var points = new List<Vector3>();
            for (var r = 0; r < nRows; r++)
            {
                var theta = Math.PI * (vMin + vRange * r / vSegments);
                for (var c = 0; c < nCols; c++)
                {
                    var phi = 2 * Math.PI * (uMin + uRange * c / uSegments);
                    points.Add(radius * new Vector3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)(Math.Sin(theta) * Math.Sin(phi)), (float)Math.Cos(theta)));
                }
            }
            return CreateMesh(points.ToIArray(), nRows, nCols, false, wrapU);
        }

        /// <summary>
        /// The whole sphere as triangles.
        /// </summary>
        public static TriMesh CreateTriSphere(int uSegments, int vSegments, float radius)
        {
            return CreateSphereSection(uSegments, vSegments, radius, 0, 1, 0, 1, true, true).Triangulate();
        }

        /// <summary>
        /// A regular tetrahedron with the given edge length, centred on the origin.
        /// </summary>
        public static TriMesh Tetrahedron(float edgeLength)
        {
            // These corners are 2 * sqrt(2) apart.
            var scale = edgeLength / (2 * (float)Math.Sqrt(2));
            var vertices = ImmutableArray.Create(new Vector3(1, 1, 1), new Vector3(1, -1, -1), new Vector3(-1, 1, -1), new Vector3(-1, -1, 1)).Select(v => v * scale);
            return new TriMesh(vertices, ImmutableArray.Create(0, 1, 2, 0, 3, 1, 0, 2, 3, 1, 3, 2));
        }

        /// <summary>
        /// A regular icosahedron with its 12 vertices on a sphere of the given radius.
        /// </summary>
        public static TriMesh Icosahedron(float radius)
        {
            var g = (1 + (float)Math.Sqrt(5)) / 2;
            var corners = new List<Vector3>();
            foreach (var a in new[] { -1f, 1f })
                foreach (var b in new[] { -g, g })
                    corners.AddRange(new[] { new Vector3(0, a, b), new Vector3(a, b, 0), new Vector3(b, 0, a) });

            // The corners are 2 apart along each edge; every three mutual neighbours make a face,
            // turned to face outward.
            Func<int, int, bool> isEdge = (i, j) => Math.Abs(Vector3.Distance(corners[i], corners[j]) - 2) < 0.001f;
            var indices = new List<int>();
            for (var i = 0; i < 12; i++)
                for (var j = i + 1; j < 12; j++)
                    for (var k = j + 1; k < 12; k++)
                        if (isEdge(i, j) && isEdge(j, k) && isEdge(i, k))
                        {
                            var outward = Vector3.Dot(Vector3.Cross(corners[j] - corners[i], corners[k] - corners[i]), corners[i]) > 0;
                            indices.AddRange(outward ? new[] { i, j, k } : new[] { i, k, j });
                        }

            return new TriMesh(corners.ToIArray().Select(v => Vector3.Normalize(v) * radius), indices.ToIArray());
        }
    }
}
