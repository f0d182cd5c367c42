/*
 * Tests whether the wrap flags of MeshBuilder.CreateMesh close the seam of a cylinder built from a
 * row-major grid of points. Helpers lay out the grid, either rows around the axis with columns
 * along it, or the other way round. Each test triangulates the mesh and adds it to an Embree
 * scene. It then casts one ray from the axis toward the seam between the last and first ring of
 * points and checks the hit through FaceRayIntersectionsHelper and the face normal.
 * InitEmbreeUsage comes before scene creation, and DestroyScene comes before EndEmbreeUsage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Geometry3D;
using Autodesk.Sequences;
using Microsoft.Xna.Framework;
using NUnit.Framework;

using static Autodesk.Geometry3D.Utilities;

namespace Autodesk.Geometry3D.Tests
{
    [TestFixture]
    public class QuadMeshTests
    {
        /// <summary>
        /// Builds nrows square rings of four corners, each of side width and centred on the z axis,
        /// stacked along z.
        /// </summary>
        private IArray<Vector3> CreateVerticalBox(int nrows, float width, float height)
        {
            IArray<float> heights = ImmutableArray.RangeInclusiveFloat(nrows, 0.0f, height);
            var rows = new List<IArray<Vector3>>();
            // The heights are walked in reverse, so row 0 sits at the last value that
            // RangeInclusiveFloat yields.
            foreach (float h in ImmutableArray.ToEnumerable(heights).Reverse())
            {
                var row = new List<Vector3> {
                    new Vector3(width / 2.0f, width / 2.0f, h),
                    new Vector3(-width / 2.0f, width / 2.0f, h),
                    new Vector3(-width / 2.0f, -width / 2.0f, h),
                    new Vector3(width / 2.0f, -width / 2.0f, h)
                };
                rows.Add(ImmutableArray.ToIArray(row));
            }
            // Flatten joins the rows end to end, so point (r, c) ends up at index r * 4 + c.
            return ImmutableArray.Flatten(ImmutableArray.ToIArray(rows));
        }

        /// <summary>
        /// Lays out nrows rings of ncols points around the z axis, with each ring one row of the
        /// grid and the rows ordered by reversed height.
        /// </summary>
        private IArray<Vector3> CreateVerticalCylinder(int nrows, int ncols, float length, float radius)
        {
            IArray<float> heights = ImmutableArray.Reverse(ImmutableArray.RangeInclusiveFloat(nrows, 0.0f, length));
            // Angles come from the exclusive range over a full turn, while heights come from the
            // inclusive range; with ncols = 12 the tests rely on angle steps of 30 degrees, from 0
            // to 330.
            IArray<float> angles = ImmutableArray.RangeExclusiveFloat(ncols, 0.0f, MathHelper.Pi * 2.0f);
            var rows = new List<IArray<Vector3>>();
            foreach (float h in ImmutableArray.ToEnumerable(heights))
            {
                var row = new List<Vector3>();
                foreach (float ang in ImmutableArray.ToEnumerable(angles))
                {
                    row.Add(new Vector3(
                        radius * (float)Math.Cos(ang),
                        radius * (float)Math.Sin(ang),
                        h));
                }
                rows.Add(ImmutableArray.ToIArray(row));
            }
            return ImmutableArray.Flatten(ImmutableArray.ToIArray(rows));
        }

        /// <summary>
        /// Rows here are angles around the x axis and columns are positions along x, so the seam
        /// between rows is the one that wraps.
        /// </summary>
        private IArray<Vector3> CreateHorizontalCylinder(int nrows, int ncols, float length, float radius)
        {
            IArray<float> widths = ImmutableArray.RangeInclusiveFloat(ncols, 0.0f, length);
            IArray<float> angles = ImmutableArray.RangeExclusiveFloat(nrows, 0.0f, MathHelper.Pi * 2.0f);
            var rows = new List<IArray<Vector3>>();
            foreach (float ang in ImmutableArray.ToEnumerable(angles))
            {
                var row = ImmutableArray.ToEnumerable(widths).Select(w => new Vector3(w,
                    radius * (float)Math.Cos(ang),
                    radius * (float)Math.Sin(ang))).ToList();
                rows.Add(ImmutableArray.ToIArray(row));
            }
            return ImmutableArray.Flatten(ImmutableArray.ToIArray(rows));
        }

        [Test]
        public void TestQuadMeshWrapRowsOn()
        {
            // Grid of 12 rows by 20 columns with the first wrap flag set, which the test name
            // calls row wrapping; the rows sit 30 degrees apart, from 0 to 330.
            TriMesh shadeMesh = MeshBuilder.CreateMesh(CreateHorizontalCylinder(12, 20, 60.0f, 5.0f), 12, 20, true, false).Triangulate();

            // The origin is on the cylinder axis, and the target below has the same x, so the
            // direction is purely radial in y and z.
            Vector3 rayP = new Vector3(2.5f, 0.0f, 0.0f);
            Vector3 rayD = new Vector3(2.5f, 5.0f * (float)Math.Cos(Math.PI * 23.0 / 12.0), 5.0f * (float)Math.Sin(Math.PI * 23.0 / 12.0)); // on the wrap boundary, the left/right should be irrelevant, hit at wrap center
            // Subtracting gives (0, 5cos345°, 5sin345°); 23π/12 is 345 degrees, midway between the
            // last row at 330 and the first at 0.
            rayD = Vector3.Normalize(rayD - rayP);
            Ray ray = new Ray(rayP, rayD);

            EmbreeApiWrapper embreeApi = EmbreeApiWrapper.Instance;
            // Embree usage must be started before a scene is created and is ended only after the
            // scene is destroyed.
            embreeApi.InitEmbreeUsage();

            RayTraceScene scene = embreeApi.CreateRayTraceScene(true);

            var geometryInScene = embreeApi.AddGeometry(scene, shadeMesh);

            // The assertions run only when Item2 is non-negative; the scene is destroyed and usage
            // ended in either case.
            if (geometryInScene.Item2 >= 0)
            {
                // The helper returns one intersection per ray in the array, so [0] is the result
                // for the single ray.
                RayTraceIntersection h = FaceRayIntersectionsHelper(scene, ImmutableArray.Create(ray))[0];
                Assert.IsTrue(h.IsValidHit);

                var face = shadeMesh.GetFace(h.FaceId);
                Vector3 nrm = face.Normal;
                // A ray leaving from the axis must meet a face whose normal does not point back
                // against it.
                Assert.IsTrue(Vector3.Dot(ray.Direction, nrm) >= 0);
            }
            embreeApi.DestroyScene(scene);
            embreeApi.EndEmbreeUsage();
        }

        [Test]
        public void TestQuadMeshWrapRowsOff()
        {
            // Same grid and ray as above, but with row wrapping off, so no faces span the seam at
            // 345 degrees.
            TriMesh shadeMesh = MeshBuilder.CreateMesh(CreateHorizontalCylinder(12, 20, 60.0f, 5.0f), 12, 20, false, false).Triangulate();

            Vector3 rayP = new Vector3(2.5f, 0.0f, 0.0f);
            Vector3 rayD = new Vector3(2.5f, 5.0f * (float)Math.Cos(Math.PI * 23.0 / 12.0), 5.0f * (float)Math.Sin(Math.PI * 23.0 / 12.0)); // on the wrap boundary, the left/right should be irrelevant, hit at wrap center
            rayD = Vector3.Normalize(rayD - rayP);
            Ray ray = new Ray(rayP, rayD);

            EmbreeApiWrapper embreeApi = EmbreeApiWrapper.Instance;
            embreeApi.InitEmbreeUsage();

            RayTraceScene scene = embreeApi.CreateRayTraceScene(true);

            var geometryInScene = embreeApi.AddGeometry(scene, shadeMesh);

            if (geometryInScene.Item2 >= 0)
            {
                RayTraceIntersection h = FaceRayIntersectionsHelper(scene, ImmutableArray.Create(ray))[0];
                // Without faces across the seam, the ray toward 345 degrees is expected to escape.
                Assert.IsFalse(h.IsValidHit);

                // The reversed direction points at 165 degrees, between the rows at 150 and 180,
                // where faces exist.
                ray = new Ray(rayP, -rayD);  // reverse ray, see that it hits
                h = FaceRayIntersectionsHelper(scene, ImmutableArray.Create(ray))[0];
                var face = shadeMesh.GetFace(h.FaceId);
                Vector3 nrm = face.Normal;
                Assert.IsTrue(Vector3.Dot(ray.Direction, nrm) >= 0);
            }
            embreeApi.DestroyScene(scene);
            embreeApi.EndEmbreeUsage();
        }

        [Test]
        public void TestQuadMeshWrapColumnsOn()
        {
            // 20 height rows by 12 angle columns, with the second wrap flag set, so here the seam
            // lies between the last column at 330 degrees and the first at 0.
            TriMesh shadeMesh = MeshBuilder.CreateMesh(CreateVerticalCylinder(20, 12, 60.0f, 5.0f), 20, 12, false, true).Triangulate();
            // The origin is on the z axis and the target is at the same height, 2.5, so the ray
            // runs horizontally toward 345 degrees.
            Vector3 rayP = new Vector3(0.0f, 0.0f, 2.5f);
            Vector3 rayD = new Vector3(5.0f * (float)Math.Cos(Math.PI * 23.0 / 12.0), 5.0f * (float)Math.Sin(Math.PI * 23.0 / 12.0), 2.5f); // on the wrap boundary, the left/right should be irrelevant, hit at wrap center
            rayD = Vector3.Normalize(rayD - rayP);
            Ray ray = new Ray(rayP, rayD);

            EmbreeApiWrapper embreeApi = EmbreeApiWrapper.Instance;
            embreeApi.InitEmbreeUsage();

            RayTraceScene scene = embreeApi.CreateRayTraceScene(true);

            var geometryInScene = embreeApi.AddGeometry(scene, shadeMesh);

            if (geometryInScene.Item2 >= 0)
            {
                RayTraceIntersection h = FaceRayIntersectionsHelper(scene, ImmutableArray.Create(ray))[0];
                Assert.IsTrue(h.IsValidHit);

                var face = shadeMesh.GetFace(h.FaceId);
                Vector3 nrm = face.Normal;
                Assert.IsTrue(Vector3.Dot(ray.Direction, nrm) >= 0);
            }
            embreeApi.DestroyScene(scene);
            embreeApi.EndEmbreeUsage();
        }

        [Test]
        public void TestQuadMeshWrapColumnsOff()
        {
            // Column wrapping is off, so the forward ray toward 345 degrees is expected to miss,
            // and the reversed ray toward 165 degrees must hit.
            TriMesh shadeMesh = MeshBuilder.CreateMesh(CreateVerticalCylinder(20, 12, 60.0f, 5.0f), 20, 12, false, false).Triangulate();
            Vector3 rayP = new Vector3(0.0f, 0.0f, 2.5f);
            Vector3 rayD = new Vector3(5.0f * (float)Math.Cos(Math.PI * 23.0 / 12.0), 5.0f * (float)Math.Sin(Math.PI * 23.0 / 12.0), 2.5f); // on the wrap boundary, the left/right should be irrelevant, hit at wrap center
            rayD = Vector3.Normalize(rayD - rayP);
            Ray ray = new Ray(rayP, rayD);

            EmbreeApiWrapper embreeApi = EmbreeApiWrapper.Instance;
            embreeApi.InitEmbreeUsage();

            RayTraceScene scene = embreeApi.CreateRayTraceScene(true);

            var geometryInScene = embreeApi.AddGeometry(scene, shadeMesh);

            if (geometryInScene.Item2 >= 0)
            {
                RayTraceIntersection h = FaceRayIntersectionsHelper(scene, ImmutableArray.Create(ray))[0];
                Assert.IsFalse(h.IsValidHit);

                ray = new Ray(rayP, -rayD);  // reverse ray, see that it hits
                h = FaceRayIntersectionsHelper(scene, ImmutableArray.Create(ray))[0];
                var face = shadeMesh.GetFace(h.FaceId);
                Vector3 nrm = face.Normal;
                Assert.IsTrue(Vector3.Dot(ray.Direction, nrm) >= 0);
            }
            embreeApi.DestroyScene(scene);
            embreeApi.EndEmbreeUsage();
        }

    }
}
