/*
 * Holds static geometry helpers built on MonoGame vector types. They cover point-to-segment,
 * point-to-plane and point-to-triangle queries, segment and plane intersections, and plane
 * transforms. They also include naive nearest-point and ray-face searches, quaternion and angle
 * helpers, ray queries that go through an Embree wrapper scene, and cubic Bezier construction.
 * Most methods are independent, but several plane helpers build on one another:
 * LineIntersectsPlane uses PlaneIntersectRay and the Ray.Project extension, FacePlaneIntersection
 * uses LineIntersectsPlane, and ClosestPointOnPlane uses DistanceFromPointToPlane.
 * ComputeBezierSegmentsFromCurve produces the anchor and control layout that CalculateBezierPoint
 * evaluates one segment at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Autodesk.Sequences;

namespace Autodesk.Geometry3D
{
    public static class Utilities
    {
        /// <summary>
        /// float.Epsilon is the smallest positive float, so the comparisons against it in
        /// PointInsideEdge and PointInsidePoly act almost as exact sign tests rather than as a
        /// tolerance.
        /// </summary>
        public static float Epsilon = float.Epsilon;

        public static bool NearlyEquals(float x, float y)
        {
            // Compares against Math3D.TOLERANCE, not against Epsilon above.
            return Math.Abs(x - y) <= Math3D.TOLERANCE;
        }

        /// <summary>
        /// The dot product of the vectors from the point to each end is at most zero when the edge
        /// is seen from the point at 90 degrees or wider, so a point on the line passes only
        /// between the ends. Example: A=(0,0,0), B=(2,0,0), P=(1,0,0) gives (-1,0,0)·(1,0,0) = -1,
        /// which is inside.
        /// </summary>
        public static bool PointInsideEdge(ref Vector3 edgeA, ref Vector3 edgeB, ref Vector3 point)
        {
            // equals for floating point sanity.
            return Vector3.Dot(edgeA - point, edgeB - point) <= Epsilon;
        }


        /// <summary>
        /// Projects the point onto the unit direction of the segment and clamps that length to [0,
        /// segment length]. Example: A=(0,0,0), B=(4,0,0), P=(1,3,0) gives distance 1 and the
        /// result (1,0,0).
        /// </summary>
        public static Vector3 ClosestPointOnLineSegment(ref Vector3 lineA, ref Vector3 lineB, ref Vector3 point)
        {
            Vector3 lineSegment = lineB - lineA;
            lineSegment.Normalize();

            var distance = Vector3.Dot(lineSegment, point - lineA);

            // point is on the line slightly before edge a, thus closest point is itself.
            if (distance < 0)
            {
                return lineA;
            }

            // The plain segment length, which matches the units of distance.
            var fullLength = (lineB - lineA).Length();

            // point is slightly past edge b? if so closest to b.
            if (distance > fullLength)
            {
                return lineB;
            }

            // otherwise its in the line.
            return lineA + lineSegment * distance;
        }

        
        /// <summary>
        /// Tests each edge in turn, starting with C to A, and counts on which side of it the point
        /// lies. Points within Epsilon of an edge's line count for neither side, so points on the
        /// boundary are inside.
        /// </summary>
        public static bool PointInsidePoly(ref Vector3 vA, ref Vector3 vB, ref Vector3 vC, ref Vector3 p)
        {
            int npos = 0, nneg = 0;

            var vertices = new Vector3[] { vA, vB, vC };

            var plane = new Plane(vA, vB, vC);

            uint verta = 2;
            for (uint vertb = 0; vertb < 3; vertb++)// next vertex
            {
                var va = vertices[verta];

                // The edge crossed with the plane normal gives an in-plane normal to the edge.
                // That vector is perpendicular to the plane normal, so any offset of p off the
                // plane does not change c, and the test works on p's projection.
                var n = Vector3.Cross(vertices[vertb] - va, plane.Normal);

                float c = Vector3.Dot(p, n) - Vector3.Dot(va, n);

                if (c > Epsilon)
                {
                    npos++;
                }
                else if (c < -Epsilon)
                {
                    nneg++;
                }

                // Returns as soon as two edges disagree, since a point inside sees every edge from
                // the same side.
                if (npos != 0 && nneg != 0)// on both sides of the edges
                {
                    return false;/// point outside         
                }

                verta = vertb;
            }

            // No edge saw the point on the other side from another.
            if (npos == 0 || nneg == 0)
            {
                return true;// coincident / inside        
            }

            // outside.
            return false;
        }

        /// <summary>
        /// Works only in the XY plane, treating AB and CD as 2D segments, and writes only result.X
        /// and result.Y, leaving Z as passed in.
        /// </summary>
        public static bool IntersectionOfTwoLines(Vector3 a, Vector3 b, Vector3 c, Vector3 d, ref Vector3 result)
        {
            // The 2D cross product of the two directions is zero when the segments are parallel or
            // one has zero length, and then there is no single crossing.
            double denom = ((b.X - a.X) * (d.Y - c.Y)) - ((b.Y - a.Y) * (d.X - c.X));

            if (denom == 0.0)
                return false;


            // ub is the parameter along AB and vb the parameter along CD. Example: a=(0,0),
            // b=(2,2), c=(0,2), d=(2,0) gives denom -8, ub = -4/-8 = 0.5 and vb = 0.5, so the
            // result is (1,1).
            double ub = (((a.Y - c.Y) * (d.X - c.X)) - ((a.X - c.X) * (d.Y - c.Y))) / denom;
            double vb = (((a.Y - c.Y) * (b.X - a.X)) - ((a.X - c.X) * (b.Y - a.Y))) / denom;

            // Both parameters must lie in [0,1] for the crossing to be on both segments, ends
            // included.
            if (ub < 0.0 || ub > 1.0 || vb < 0.0 || vb > 1.0)
                return false;

            result.X = (float)(a.X + ub * (b.X - a.X));
            result.Y = (float)(a.Y + ub * (b.Y - a.Y));

            return true;
        }

        /// <summary>
        /// Signed value n·v + D. It is zero on the plane, and its sign tells the side.
        /// </summary>
        public static float PlaneDotCoord(ref Plane p, ref Vector3 vec)
        {
            return Vector3.Dot(p.Normal, vec) + p.D;
        }

        /// <summary>
        /// Leaves out D, as is right for a direction vector.
        /// </summary>
        public static float PlaneDotNormal(ref Plane p, ref Vector3 vec)
        {
            return Vector3.Dot(p.Normal, vec);
        }

        /// <summary>
        /// Solves n·(P + t·dir) + D = 0 for t. Returns null only when the direction is exactly
        /// parallel to the plane. The result can be negative, meaning behind the ray's position,
        /// and it is in units of the direction's length.
        /// </summary>
        public static float? PlaneIntersectRay(ref Plane p, ref Ray r)
        {
            var vdot = Vector3.Dot(p.Normal, r.Direction);
            if (vdot == 0.0f) return null;

            var ndot = Vector3.Dot(p.Normal, r.Position) + p.D;

            return (-ndot) / vdot;
        }

        public static Vector3 ClosestPointOnPlane(ref Plane plane, ref Vector3 point)
        {
            // Moves the point back along the normal by its signed distance. The foot lies on the
            // plane only when the stored normal has unit length.
            return point - plane.Normal * DistanceFromPointToPlane(ref plane, ref point);
        }

        public static float DistanceFromPointToPlane(ref Plane plane, ref Vector3 point)
        {
            // The normal is normalized but D is not rescaled, so this is a true distance only for
            // a plane whose normal already has unit length.
            return Vector3.Dot(Vector3.Normalize(plane.Normal), point) + plane.D;
        }

        #region

        /// <summary>
        /// The length of the direction vector, which is the span when the direction holds the end
        /// minus the start.
        /// </summary>
        public static float Length(this Ray ray)
        {
            return ray.Direction.Length();
        }

        public static float LengthSquared(this Ray ray)
        {
            return ray.Direction.LengthSquared();
        }

        /// <summary>
        /// Normalizes the direction, so distance is in world units regardless of the direction's
        /// length.
        /// </summary>
        public static Vector3 Project(this Ray ray, float distance)
        {
            return ray.Position + Vector3.Normalize(ray.Direction) * distance;
        }

        public static Vector3? LineIntersectsPlane(Line line, ref Plane plane)
        {
            // The direction is normalized, so the hit is a distance in world units along the
            // line, comparable with its length and what Project expects.
            Ray ray = new Ray(line.A, Vector3.Normalize(line.B - line.A));

            var hit = PlaneIntersectRay(ref plane, ref ray);

            // The bounds are strict, so a plane passing exactly through either end of the line
            // does not count as a hit.
            if (hit != null && hit > 0f && hit < line.Length)
            {
                return ray.Project((float)hit);
            }

            return null;
        }

        /// <summary>
        /// Returns the segment between the two edge crossings. It returns null when fewer than two
        /// edges cross, which includes a plane meeting the face only at a vertex, and also when all
        /// three edges report a crossing.
        /// </summary>
        public static Line FacePlaneIntersection(ref Face3 face, ref Plane plane)
        {
            var AB = LineIntersectsPlane(face.AB, ref plane);
            var BC = LineIntersectsPlane(face.BC, ref plane);
            var CA = LineIntersectsPlane(face.CA, ref plane);

            if (AB != null && BC != null)
            {
                if (CA != null)// all three lines hit -> none trivial face?
                {
                    return null; // face is coincident with lines of the edge?
                }

                return new Line((Vector3)AB, (Vector3)BC);
            }

            if (AB != null && CA != null)
                return new Line((Vector3)AB, (Vector3)CA);

            if (BC != null && CA != null)
                return new Line((Vector3)BC, (Vector3)CA);

            return null;
        }

        /// <summary>
        /// Carries one point of the plane and its normal through the matrix, then rebuilds D from
        /// them. Example: for the plane y=2 (normal (0,1,0), D=-2) and a translation by (0,3,0),
        /// the point (0,2,0) moves to (0,5,0) and D becomes -5, which gives y=5.
        /// </summary>
        public static Plane TransformPlane(ref Plane p, ref Matrix m)
        {
            var normal = p.Normal;
            normal.Normalize();

            // For a unit normal, -D·n is the point of the plane closest to the origin.
            // Vector3.Transform applies the translation to it.
            var planePoint = Vector3.Transform(-p.D * normal, m);

            // TransformNormal ignores translation, which is correct for a direction.
            var newNormal = Vector3.TransformNormal(normal, m);

            newNormal.Normalize();

            // MonoGame reads a plane as n.p + D = 0, so D is minus the moved point's distance
            // along the new normal, with its sign.
            var newDistance = -Vector3.Dot(newNormal, planePoint);

            return new Plane(newNormal, newDistance);
        }
        #endregion

        #region Search

        /// <summary>
        /// A linear scan by true distance. Ties keep the first index. An empty array returns -1
        /// with distance still float.MaxValue.
        /// </summary>
        public static int ClosestPointNaive(IArray<Vector3> pts, Vector3 pt, out float distance)
        {
            distance = float.MaxValue;

            int index = -1;

            for (int i = 0; i < pts.Count; i++)
            {
                var distNew = Vector3.Distance(pts[i], pt);

                if (distNew < distance)
                {
                    distance = distNew;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// The sorted dictionary orders indices by squared distance. Equal squared distances share
        /// one key, so the later index replaces the earlier one, and fewer than n indices come back
        /// when there are fewer distinct distances.
        /// </summary>
        public static int[] NClosestPointsNaive(IArray<Vector3> pts, Vector3 pt, int n)
        {
            var dictionary = new SortedDictionary<float, int>();

            for (int i = 0; i < pts.Count; i++)
                dictionary[Vector3.DistanceSquared(pts[i], pt)] = i;

            return dictionary.Values.Take(n).ToArray();
        }


        #endregion

        /// <summary>
        /// Tests every face of the mesh against the ray and keeps the indices of faces whose
        /// Intersects result has a value, in face order.
        /// </summary>
        public static IArray<int> IntersectingFacesNaive(TriMesh mesh, Ray ray)
        {
            var retVal = new List<int>();

            for (int i = 0; i < mesh.NumFaces; i++)
            {

                var face = mesh.GetFace(i);

                if (face.Intersects(ray).HasValue )
                    retVal.Add(i);
            }

            return ImmutableArray.Create(retVal);
        }

        /// <summary>
        /// Same scan as above, but it keeps each hit face together with the value IntersectsV2
        /// returned for it.
        /// </summary>
        public static IArray<Tuple<Face3, float>> IntersectingFacesNaiveV2(TriMesh mesh, Ray ray)
        {
            var faces = mesh.Faces.ToEnumerable();

            var retVal = new List<Tuple<Face3, float>>();

            foreach (var face in faces)
            {
                var f = face.IntersectsV2(ray);

                if (f != null)
                    retVal.Add(Tuple.Create(face,f.Value));
            }

            return ImmutableArray.Create(retVal);
        }
        
        public static float DistanceSquaredFrom(this BoundingBox box, Vector3 point)
        {
            // Clamping the point into the box gives the nearest point of the box, so the result is
            // zero for points inside. Example: box (0,0,0)-(1,1,1) and point (3,0.5,0.5) clamp to
            // (1,0.5,0.5), giving 4.
            return Vector3.DistanceSquared(Vector3.Clamp(point, box.Min, box.Max), point);
        }

        public static float DistanceFrom(this BoundingBox box, Vector3 point)
        {
            return (float)Math.Sqrt(DistanceSquaredFrom(box, point));
        }
        #region helpers

        public static float AngleOfVectors(Vector3 v1, Vector3 v2)
        {
            // Normalizes both inputs so that AngleOfUnitVectors gets the unit vectors it requires.
            return AngleOfUnitVectors(Vector3.Normalize(v1), Vector3.Normalize(v2));
        }

        /// <summary>
        /// The inputs must be unit vectors. The dot product is kept within [-1, 1], since rounding
        /// can push it past either end for parallel vectors. The result is in radians.
        /// </summary>
        public static float AngleOfUnitVectors(Vector3 v1, Vector3 v2)
        {
            return (float)Math.Acos(MathHelper.Clamp(Vector3.Dot(v1, v2), -1, 1));
        }

        /// <summary>
        /// Builds the rotation taking u's direction onto v's using the half-angle form. The cross
        /// product has length sin θ and the w part is 1 + cos θ, so after normalizing the
        /// quaternion holds cos(θ/2) and an axis scaled by sin(θ/2).
        /// </summary>
        public static Quaternion ShortestArcQuaternion(Vector3 u, Vector3 v)
        {
            float epsilon = 0.00001f;

            // Copy, since cannot modify local
            u.Normalize();
            v.Normalize();
            float d = Vector3.Dot(u, v);
            // Nearly parallel vectors need no rotation.
            if (Math.Abs(d - 1.0f) < epsilon)
                return Quaternion.Identity;

            Vector3 vect;
            // For nearly opposite vectors the cross product vanishes, so any axis perpendicular to
            // u is chosen. Picking on the larger of |X| and |Z| keeps that axis from being zero
            // for a unit u. With s near zero, the result is a half turn about it.
            if (Math.Abs(d - -1.0f) < epsilon)
            {
                // Generate an axis
                if (Math.Abs(u.X) > Math.Abs(u.Z))
                    vect = new Vector3(-u.Y, u.X, 0.0f);
                else
                    vect = new Vector3(0.0f, -u.Z, u.Y);
            }
            else
            {
                vect = Vector3.Cross(u, v);
            }

            var s = (1.0f + d);

            return Quaternion.Normalize(new Quaternion(vect, s));
        }

        /// <summary>
        /// Runs one Embree query per ray and returns one entry per ray in the same order, hit or
        /// not, each after UpdateData has been called on it.
        /// </summary>
        public static IArray<RayTraceIntersection> FaceRayIntersectionsHelper(RayTraceScene scene, IArray<Ray> rays)
        {
            var intersections = new List<RayTraceIntersection>();
            
            for (int i = 0; i < rays.Count; i++)
            {
                var intersection = EmbreeApiWrapper.Intersects(scene.SceneIntPtr, rays[i]);

                intersection.UpdateData();

                intersections.Add(intersection);
            }

            return intersections.ToIArray();
        }
        /// <summary>
        /// Collects every face along the ray by restarting the query just past each hit, with the
        /// ray as given, so each distance is from its position. The loop ends on the first miss.
        /// </summary>
        public static IArray<RayTraceIntersection> RayAllIntersectingFacesHelper(RayTraceScene scene, Ray ray)
        {
            var intersections = new List<RayTraceIntersection>();

            var continueRay = true;
            var tnear = 0f;


            while(continueRay)
            {
                // tnear is the start distance along the ray for this query. It begins at zero.
                var intersection = EmbreeApiWrapper.Intersects(scene.SceneIntPtr, ray, tnear);

                
                if (intersection.IsValidHit)
                {
                    intersection.UpdateData();
                    intersections.Add(intersection);
                }
                else
                {
                    continueRay = false;
                }

                // The next query starts slightly beyond raySegmentFar so it does not report the
                // same face again.
                tnear += 1.001f * (intersection.raySegmentFar - tnear);
                
            }
            

            return intersections.ToIArray();
        }

        /// <summary>
        /// Returns one flag per ray, in ray order, set to true where the occlusion query reports
        /// geometry id zero.
        /// </summary>
        public static IArray<bool> RayFacesOccludedHelper(RayTraceScene scene, IArray<Ray> rays)
        {
            var occluded = new List<bool>();

            for (int i = 0; i < rays.Count; i++)
            {
                var occlusion = EmbreeApiWrapper.Occludes(scene.SceneIntPtr, rays[i]);

                
                occluded.Add(occlusion.GeometryId == 0);
            }

            return occluded.ToIArray();
        }
        public static void EndEmbreeUsage()
        {
            // Forwards to the wrapper's shared instance.
            EmbreeApiWrapper.Instance.EndEmbreeUsage();
        }

        /// <summary> Distance from a point to a triangle, and the closest point on the triangle. </summary>
        public static Tuple<float, Vector3> ClosestPointOnTriangle(Face3 triangle, Vector3 point)
        {
            // Writes the closest point as A + s·edge0 + t·edge1, with the Binormal and Tangent
            // vectors as the two edge vectors from A. It minimizes the squared distance Q(s,t) =
            // a00·s² + 2·a01·s·t + a11·t² + 2·b0·s + 2·b1·t + c over s ≥ 0, t ≥ 0 and s + t ≤ 1.
            Vector3 kDiff = triangle.A - point;
            Vector3 edge0 = triangle.Binormal;
            Vector3 edge1 = triangle.Tangent;
            float fA00 = Vector3.Dot(edge0, edge0);
            float fA01 = Vector3.Dot(edge0, edge1);
            float fA11 = Vector3.Dot(edge1, edge1);
            float fB0 = Vector3.Dot(kDiff, edge0);
            float fB1 = Vector3.Dot(kDiff, edge1);
            float fC = Vector3.Dot(kDiff, kDiff);
            // fS and fT are the unconstrained minimizer scaled by fDet, which avoids a division
            // until the region is known. The sign tests and fS + fT <= fDet sort the minimizer
            // into one of seven regions around the triangle.
            float fDet = Math.Abs(fA00 * fA11 - fA01 * fA01);
            float fS = fA01 * fB1 - fA11 * fB0;
            float fT = fA01 * fB0 - fA00 * fB1;
            float fSqrDistance = float.PositiveInfinity;

            if (fS + fT <= fDet)
            {
                if (fS < 0.0f)
                {
                    if (fT < 0.0f)  // region 4
                    {
                        // Both parameters are negative here. The sign of b0 chooses whether the
                        // minimum lies on the t=0 edge or on the s=0 edge.
                        if (fB0 < 0.0f)
                        {
                            fT = 0.0f;
                            if (-fB0 >= fA00)
                            {
                                fS = 1.0f;
                                fSqrDistance = fA00 + 2.0f * fB0 + fC;
                            }
                            else
                            {
                                // Minimizing a00·s² + 2·b0·s + c along t=0 gives s = -b0/a00, and
                                // at that s the value reduces to b0·s + c. The other branch clamps
                                // s to 1, giving a00 + 2·b0 + c.
                                fS = -fB0/fA00;
                                fSqrDistance = fB0*fS + fC;
                            }
                        }
                        else
                        {
                            fS = 0.0f;
                            if (fB1 >= 0.0f)
                            {
                                fT = 0.0f;
                                fSqrDistance = fC;
                            }
                            else if (-fB1 >= fA11)
                            {
                                fT = 1.0f;
                                fSqrDistance = fA11 + 2.0f * fB1 + fC;
                            }
                            else
                            {
                                fT = -fB1/fA11;
                                fSqrDistance = fB1*fT + fC;
                            }
                        }
                    }
                    else  // region 3
                    {
                        // With s clamped to 0, the minimum along the t edge is -b1/a11, kept
                        // within [0, 1].
                        fS = 0.0f;
                        if (fB1 >= 0.0f)
                        {
                            fT = 0.0f;
                            fSqrDistance = fC;
                        }
                        else if (-fB1 >= fA11)
                        {
                            fT = 1.0f;
                            fSqrDistance = fA11 + 2.0f * fB1 + fC;
                        }
                        else
                        {
                            fT = -fB1/fA11;
                            fSqrDistance = fB1*fT + fC;
                        }
                    }
                }
                else if (fT < 0.0f)  // region 5
                {
                    fT = 0.0f;
                    if (fB0 >= 0.0f)
                    {
                        fS = 0.0f;
                        fSqrDistance = fC;
                    }
                    else if (-fB0 >= fA00)
                    {
                        fS = 1.0f;
                        fSqrDistance = fA00 + 2.0f * fB0 + fC;
                    }
                    else
                    {
                        fS = -fB0/fA00;
                        fSqrDistance = fB0*fS + fC;
                    }
                }
                else  // region 0
                {
                    // minimum at interior point
                    float fInvDet = 1.0f/fDet;
                    // Worked example: with A at the origin, edges (1,0,0) and (0,1,0), and the
                    // point (0.25,0.25,1), this gives s = t = 0.25 and a squared distance of 1, so
                    // the method returns (1, (0.25,0.25,0)).
                    fS *= fInvDet;
                    fT *= fInvDet;
                    fSqrDistance = fS*(fA00*fS + fA01*fT + 2.0f*fB0) +
                        fT*(fA01*fS + fA11*fT + 2.0f*fB1) + fC;
                }
            }
            else
            {

                float fTmp0, fTmp1, fNumer, fDenom;

                if (fS < 0.0f)  // region 2
                {
                    // Compares the slope of Q along the hypotenuse with the slope along the s=0
                    // edge, to choose which of the two edges holds the minimum.
                    fTmp0 = fA01 + fB0;
                    fTmp1 = fA11 + fB1;
                    if (fTmp1 > fTmp0)
                    {
                        fNumer = fTmp1 - fTmp0;
                        // fDenom is |edge0 - edge1|², the squared length of the hypotenuse, so
                        // fNumer/fDenom is the parameter along it.
                        fDenom = fA00 - 2.0f * fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fS = 1.0f;
                            fT = 0.0f;
                            fSqrDistance = fA00 + 2.0f * fB0 + fC;
                        }
                        else
                        {
                            fS = fNumer / fDenom;
                            fT = 1.0f - fS;
                            fSqrDistance = fS*(fA00*fS + fA01*fT + 2.0f*fB0) +
                                fT *(fA01*fS + fA11*fT + 2.0f*fB1) + fC;
                        }
                    }
                    else
                    {
                        fS = 0.0f;
                        if (fTmp1 <= 0.0f)
                        {
                            fT = 1.0f;
                            fSqrDistance = fA11 + 2.0f * fB1 + fC;
                        }
                        else if (fB1 >= 0.0f)
                        {
                            fT = 0.0f;
                            fSqrDistance = fC;
                        }
                        else
                        {
                            fT = -fB1/fA11;
                            fSqrDistance = fB1*fT + fC;
                        }
                    }
                }
                else if (fT < 0.0f)  // region 6
                {
                    // The mirror of region 2, with the roles of s and t swapped.
                    fTmp0 = fA01 + fB1;
                    fTmp1 = fA00 + fB0;
                    if (fTmp1 > fTmp0)
                    {
                        fNumer = fTmp1 - fTmp0;
                        fDenom = fA00 - 2.0f * fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fT = 1.0f;
                            fS = 0.0f;
                            fSqrDistance = fA11 + 2.0f * fB1 + fC;
                        }
                        else
                        {
                            fT = fNumer / fDenom;
                            fS = 1.0f - fT;
                            fSqrDistance = fS * (fA00*fS + fA01*fT + 2.0f*fB0) +
                                fT * (fA01*fS + fA11*fT + 2.0f*fB1) + fC;
                        }
                    }
                    else
                    {
                        fT = 0.0f;
                        if (fTmp1 <= 0.0f)
                        {
                            fS = 1.0f;
                            fSqrDistance = fA00 + 2.0f * fB0 + fC;
                        }
                        else if (fB0 >= 0.0f)
                        {
                            fS = 0.0f;
                            fSqrDistance = fC;
                        }
                        else
                        {
                            fS = -fB0 / fA00;
                            fSqrDistance = fB0 * fS + fC;
                        }
                    }
                }
                else  // region 1
                {
                    // Along s + t = 1 with t = 1 - s, the derivative gives s = fNumer/fDenom,
                    // clamped to [0,1]. When fNumer <= 0 the minimum sits at the vertex A + edge1.
                    fNumer = fA11 + fB1 - fA01 - fB0;
                    if (fNumer <= 0.0f)
                    {
                        fS = 0.0f;
                        fT = 1.0f;
                        fSqrDistance = fA11 + 2.0f * fB1 + fC;
                    }
                    else
                    {
                        fDenom = fA00 - 2.0f * fA01 + fA11;
                        if (fNumer >= fDenom)
                        {
                            fS = 1.0f;
                            fT = 0.0f;
                            fSqrDistance = fA00 + 2.0f * fB0 + fC;
                        }
                        else
                        {
                            fS = fNumer / fDenom;
                            fT = 1.0f - fS;
                            fSqrDistance = fS * (fA00*fS + fA01*fT + 2.0f*fB0) +
                                fT*(fA01*fS + fA11*fT + 2.0f*fB1) + fC;
                        }
                    }
                }
            }

            // account for numerical round-off error
            if (fSqrDistance < 0.0f)
            {
               fSqrDistance = 0.0f;
            }

            Vector3 closestLocal = triangle.A + fS * edge0 + fT * edge1;

            return Tuple.Create((float)Math.Sqrt(fSqrDistance), closestLocal);
        }

        /// <summary>
        /// Evaluates a cubic Bezier in Bernstein form. t=0 gives anchor1 and t=1 gives anchor2. At
        /// t=0.5 the weights are 1/8, 3/8, 3/8 and 1/8.
        /// </summary>
        public static Vector3 CalculateBezierPoint(float t, Vector3 anchor1, Vector3 control1, Vector3 control2, Vector3 anchor2)
        {
            var u = 1 - t;
            var tt = t * t;
            var uu = u * u;
            var uuu = uu * u;
            var ttt = tt * t;

            Vector3 p = uuu * anchor1; //first term 
            p += 3 * uu * t * control1; //second term
            p += 3 * u* tt * control2; //third term
            p += ttt * anchor2; //fourth term

            return p;
        }

        /// <summary>
        /// Builds smooth cubic segments that pass through every input point. Around each point, the
        /// midpoints of its incoming and outgoing edges form a line. That line is offset so that a
        /// point on it, split by the ratio of the two edge lengths, lands on the input point, and
        /// the line's ends become the control points. The index wrapping makes the first and last
        /// points use the closing edge from last to first, even though the output is an open chain.
        /// </summary>
        public static IArray<Vector3> ComputeBezierSegmentsFromCurve(IArray<Vector3> points)
        {
            // points shared between bezier control points
            Vector3[] sharedPoints = new Vector3[points.Count];
            float[] distToNext = new float[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                // The next point, wrapping to the first for the last point, so entry i describes
                // the edge leaving P(i).
                var nextPoint = points[(i + 1) % points.Count];
                var point = points[i];
                sharedPoints[i] = (nextPoint + point) / 2;

                distToNext[i] = Vector3.Distance(point, nextPoint);
            }

            var midpointLines = new Line[points.Count];
            for (int i = 0; i < points.Count; i++)
            {
                // take central point and connect them
                var previousMidpoint = sharedPoints[i == 0 ? sharedPoints.Length - 1 : i - 1];

                var midpoint = sharedPoints[i];

                midpointLines[i] = new Line(previousMidpoint, midpoint);
            }

            var centralPoints = new Vector3[points.Count];
            // place the central point on each midpoint line
            for (int i = 0; i < points.Count; i++)
            {
                var prevDist = distToNext[i == 0 ? distToNext.Length - 1 : i - 1];
                var curDist = distToNext[i];

                // Example: edges of length 1 before and 3 after give 0.25, so the central point
                // sits a quarter of the way from the previous midpoint.
                var scaleFactor = prevDist / (prevDist + curDist);

                var midpointLine = midpointLines[i];

                centralPoints[i] = Vector3.Lerp(midpointLine.A, midpointLine.B, scaleFactor);
            }

            // transform midpoint lines, so they are centered at bezier controlpoints
            for (int i = 0; i < points.Count; i++)
                midpointLines[i] = midpointLines[i] + (points[i] - centralPoints[i]);


            // The layout is anchor, control, control for each of the Count - 1 segments, plus the
            // last anchor, so 3 * (Count - 1) + 1 entries.
            var segmentPts = new Vector3[(points.Count - 1) * 3 + 1];
            // Example: 3 points give 7 entries, P0 c c P1 c c P2, which CalculateBezierPoint reads
            // four at a time.
            for (int i = 0; i < points.Count - 1; i++)
            {
                segmentPts[i * 3] = points[i];

                // The end of line i nearer the outgoing edge leaves P(i), and the start of line i
                // + 1 arrives at P(i + 1).
                var control1 = midpointLines[i].B;//starting point of the control
                var control2 = midpointLines[i + 1].A; //ending point of control

                segmentPts[i * 3 + 1] = control1;
                segmentPts[i * 3 + 2] = control2;
            }

            segmentPts[segmentPts.Length - 1] = points[points.Count - 1];
            return segmentPts.ToIArray();
        }
        #endregion
    }

}
