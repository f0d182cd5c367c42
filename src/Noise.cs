/*
 * Generates repeatable noise fields from fixed-seed lookup tables: gradient noise in one or three
 * dimensions, an fBm sum of gradient octaves, and cellular noise that finds the nearest feature
 * points scattered in unit cells. NoiseStruct holds a shuffled permutation and random unit
 * gradients, and CellStruct holds a cumulative point-count table and a table of random floats.
 * GetNoiseSetup and GetCellSetup each build one shared instance on first use, under a common lock.
 * Noise1 and Noise3 hash lattice corners through the permutation to pick gradients. SeedCell
 * reuses that permutation to seed each cell before CellDistance places its points, and
 * CellFunction gathers squared distances from the home cell and its neighbours, which
 * FractalCellFunction sums over scaled octaves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public static class Noise
    {
        /// PERLIN NOISE
        public static readonly int    B  = 0x100;
        /// <summary>
        /// Table length 514 is 256 entries plus a copy of the first 258, so an index formed by
        /// adding two values below 256 (at most 510) still lands inside the table without a further
        /// mask.
        /// </summary>
        public static readonly int    BB2 = 0x100 + 0x100 + 2;
        public static readonly int    BM = 0xff;
        /// <summary>
        /// Offset added to each coordinate in Setup so that inputs above -4096 become positive and
        /// the int cast truncates toward the floor.
        /// </summary>
        public static readonly int    N  = 0x1000;
        public static readonly int    NP = 12;
        public static readonly int    NM = 0xfff;

        /// <summary>
        /// Quintic fade 6t^5 - 15t^4 + 10t^3 maps 0 to 0 and 1 to 1 with zero slope and curvature
        /// at both ends, so neighbouring cells meet smoothly.
        /// </summary>
        private static float s_curve( float t ) { return t * t * t * (t * (t * 6f - 15f) + 10f); }
        private static float lerp(float t, float a, float b) { return a + t * (b - a); }
        /// <summary>
        /// Divides each component by the vector's Euclidean length, leaving a unit gradient.
        /// </summary>
        private static void Normalize2( ref float v0, ref float v1 )
        {
            float s = (float)Math.Sqrt( v0 * v0 + v1 * v1 );
            v0 = v0 / s;
            v1 = v1 / s;
        }
        private static void Normalize3(ref float v0, ref float v1, ref float v2)
        {
            float s = (float)Math.Sqrt(v0 * v0 + v1 * v1 + v2 * v2);
            v0 = v0 / s;
            v1 = v1 / s;
            v2 = v2 / s;
        }

        /// <summary>
        /// Built lazily by GetNoiseSetup and then shared by every caller, fBm1 included.
        /// </summary>
        private static NoiseStruct _noiseSetup = null;

        /// <summary>
        /// One lock for every caller, so the shared setups are built once.
        /// </summary>
        private static readonly object s_lock = new object();

        /// <summary>
        /// Perlin tables for one seed: p is a permutation of 0..255, and g1, g2 and g3 hold one
        /// random gradient per entry, each table extended past 256 by a copy of its start.
        /// </summary>
        public class NoiseStruct
        {
            public int[]    p;
            public float[,] g3;
            public float[,] g2;
            public float[]  g1;
            public ulong    Seed;

            public NoiseStruct( ulong seed )
            {
                Seed = seed;
                p    = new int[Noise.BB2];
                g3   = new float[Noise.BB2, 3];
                g2   = new float[Noise.BB2, 2];
                g1   = new float[Noise.BB2];
                
                int i, j, k;

                // Draw counter: each of the 256 entries consumes six draws (one for g1, two for
                // g2, three for g3), so the shuffle below starts at draw 1536 and the same seed
                // always yields the same tables.
                ulong kd = 0;
                for (i = 0; i < Noise.B; i++)
                {
                    p[i] = i;
                    // The double modulo takes any draw v, negative too, to (v mod 512 - 256) / 256, a
                    // value in [-1, 1), as in the shuffle of p below.
                    g1[i] = (float)(((Autodesk.Geometry3D.Util.Random.GetInt(kd++, seed) % (Noise.B + Noise.B)) + Noise.B + Noise.B) % (Noise.B + Noise.B) - Noise.B) / Noise.B;
                    for (j = 0; j < 2; j++)
                    {
                        int v = Autodesk.Geometry3D.Util.Random.GetInt(kd++, seed);
                        g2[i, j] = (float)(((v % (Noise.B + Noise.B)) + Noise.B + Noise.B) % (Noise.B + Noise.B) - Noise.B) / Noise.B;
                    }
                    Noise.Normalize2(ref g2[i, 0], ref g2[i, 1]);
                    for (j = 0; j < 3; j++)
                    {
                        int v = Autodesk.Geometry3D.Util.Random.GetInt(kd++, seed);
                        g3[i, j] = (float)(((v % (Noise.B + Noise.B)) + Noise.B + Noise.B) % (Noise.B + Noise.B) - Noise.B) / Noise.B;
                    }
                    Noise.Normalize3(ref g3[i, 0], ref g3[i, 1], ref g3[i, 2]);
                }

                // i is 256 on entry, so this swaps p[255] down to p[1] each with a drawn slot j in
                // 0..255, leaving p a permutation of 0..255.
                while (--i > 0)
                {
                    k = p[i];
                    // The same double modulo as above folds a possibly negative draw into 0..255.
                    j = ((Autodesk.Geometry3D.Util.Random.GetInt(kd, seed) % Noise.B) + Noise.B) % Noise.B;
                    p[i] = p[j];
                    p[j] = k;
                    kd++;
                }

                // Copies entries 0..257 to 256..513, so lookups such as p[i + by] and g3[b00 + bz]
                // can use summed indices directly.
                for (i = 0; i < Noise.B + 2; i++)
                {
                    p[Noise.B + i] = p[i];
                    g1[Noise.B + i] = g1[i];
                    for (j = 0; j < 2; j++)
                        g2[Noise.B + i, j] = g2[i, j];
                    for (j = 0; j < 3; j++)
                        g3[Noise.B + i, j] = g3[i, j];
                }
            }
        }

        /// <summary>
        /// Double-checked lock: the first caller builds the seed-1234 tables, and later callers get
        /// the same instance without taking the lock.
        /// </summary>
        public static NoiseStruct GetNoiseSetup()
        {
            if (_noiseSetup == null)
            {
                lock(s_lock)
                {
                    if (_noiseSetup == null)
                    {
                        _noiseSetup = new NoiseStruct(1234);
                    }
                }
            }
            return _noiseSetup;
        }

        /// <summary>
        /// Splits one coordinate into its two lattice cells and the offsets from them. Example:
        /// -0.25 gives t = 4095.75, b0 = 4095 &amp; 255 = 255, b1 = 0 by wrapping, r0 = 0.75 and r1
        /// = -0.25.
        /// </summary>
        private static void Setup( out float t, float[] vec, int axis, out int b0, out int b1, out float r0, out float r1 )
        {
            t  = vec[axis] + Noise.N;
            b0 = ((int)t) & Noise.BM;
            b1 = (b0 + 1) & Noise.BM;
            // r0 in [0, 1) is the distance past the lower lattice point, and r1 = r0 - 1 is the
            // signed distance to the upper one.
            r0 = t - (int)t;
            r1 = r0 - 1;
        }

        /// <summary>
        /// Each lattice end contributes its gradient times the offset to it, and the fade blends
        /// the two; at a whole-number input r0 is 0, so the result is 0.
        /// </summary>
        public static float Noise1(NoiseStruct initialSetup, float arg )
        {
            int bx1, bx0;
            float rx1, rx0, t;
            float[] vec = new float[1] { arg };
            
            Setup(out t, vec, 0, out bx0, out bx1, out rx0, out rx1 );
            float sx = s_curve(rx0);
            // Passing the cell index through the permutation before the gradient lookup scrambles
            // which gradient each lattice point gets.
            float u  =  rx0 * initialSetup.g1[initialSetup.p[bx0]];
            float v  =  rx1 * initialSetup.g1[initialSetup.p[bx1]];
            return lerp( sx, u, v );
        }
        /// <summary>
        /// Trilinear blend of gradient dot products at the 8 cell corners. bx, by and bz hold the
        /// cells along x, y and z, and sx, sy and sz the fade weights.
        /// </summary>
        public static float Noise3( NoiseStruct initialSetup, Vector3 vector )
        {
            float[] vec = new float[3] { vector.X, vector.Y, vector.Z };
            int[] bx = new int[2];
            int[] by = new int[2];
            int[] bz = new int[2];
            float[] rx = new float[2];
            float[] ry = new float[2];
            float[] rz = new float[2];
            float t, sx, sy, sz;

            Setup( out t, vec, 0, out bx[0], out bx[1], out rx[0], out rx[1] );
            Setup( out t, vec, 1, out by[0], out by[1], out ry[0], out ry[1] );
            Setup( out t, vec, 2, out bz[0], out bz[1], out rz[0], out rz[1] );

            // Hashing chains the permutation: x picks i or j, adding the y cell gives the four b
            // values, and adding the z cell then indexes the gradient, all within the 514-entry
            // tables.
            int i = initialSetup.p[bx[0]];
            int j = initialSetup.p[bx[1]];
            int b00 = initialSetup.p[i + by[0]];
            int b10 = initialSetup.p[j + by[0]];
            int b01 = initialSetup.p[i + by[1]];
            int b11 = initialSetup.p[j + by[1]];

            sx = s_curve(rx[0]);
            sy = s_curve(ry[0]);
            sz = s_curve(rz[0]);

            float q0, q1, q2;
            q0 = initialSetup.g3[b00 + bz[0], 0];
            q1 = initialSetup.g3[b00 + bz[0], 1];
            q2 = initialSetup.g3[b00 + bz[0], 2];

            // Each corner's dot product pairs its gradient with the offset to that corner: index 0
            // offsets belong to the low corner on an axis, index 1 offsets to the high one.
            float u = rx[0] * q0 + ry[0] * q1 + rz[0] * q2;
            q0 = initialSetup.g3[b10 + bz[0], 0];
            q1 = initialSetup.g3[b10 + bz[0], 1];
            q2 = initialSetup.g3[b10 + bz[0], 2];
            float v = rx[1] * q0 + ry[0] * q1 + rz[0] * q2;
            // Blending runs along x first, then along y across the two x results; this block
            // handles the low-z face.
            float a = lerp(sx, u, v);

            q0 = initialSetup.g3[b01 + bz[0], 0];
            q1 = initialSetup.g3[b01 + bz[0], 1];
            q2 = initialSetup.g3[b01 + bz[0], 2];
            u = rx[0] * q0 + ry[1] * q1 + rz[0] * q2;
            q0 = initialSetup.g3[b11 + bz[0], 0];
            q1 = initialSetup.g3[b11 + bz[0], 1];
            q2 = initialSetup.g3[b11 + bz[0], 2];
            v = rx[1] * q0 + ry[1] * q1 + rz[0] * q2;
            float c = lerp(sx, u, v);
            float b2 = lerp(sy, a, c);

            // The same four corners are repeated on the high-z face, using rz[1] and bz[1].
            q0 = initialSetup.g3[b00 + bz[1], 0];
            q1 = initialSetup.g3[b00 + bz[1], 1];
            q2 = initialSetup.g3[b00 + bz[1], 2];
            u = rx[0] * q0 + ry[0] * q1 + rz[1] * q2;
            q0 = initialSetup.g3[b10 + bz[1], 0];
            q1 = initialSetup.g3[b10 + bz[1], 1];
            q2 = initialSetup.g3[b10 + bz[1], 2];
            v = rx[1] * q0 + ry[0] * q1 + rz[1] * q2;
            a = lerp(sx, u, v);

            q0 = initialSetup.g3[b01 + bz[1], 0];
            q1 = initialSetup.g3[b01 + bz[1], 1];
            q2 = initialSetup.g3[b01 + bz[1], 2];
            u = rx[0] * q0 + ry[1] * q1 + rz[1] * q2;
            q0 = initialSetup.g3[b11 + bz[1], 0];
            q1 = initialSetup.g3[b11 + bz[1], 1];
            q2 = initialSetup.g3[b11 + bz[1], 2];
            v = rx[1] * q0 + ry[1] * q1 + rz[1] * q2;
            c = lerp(sx, u, v);
            float b3 = lerp(sy, a, c);

            // Blends the low-z and high-z faces along z to give the final value.
            return lerp(sz, b2, b3);
        }

        /// <summary>
        /// Holds per-octave weights for fBm1; Setup fills them and fBm1 reads them by octave index.
        /// </summary>
        public class fBm1Setup
        {
            public List<double> Exponent_array;

            public fBm1Setup()
            {
                Exponent_array = new List<double>(51);
            }
            public void Setup( double H, double lacunarity, double octaves )
            {
                // 0 <= H <= 2
                double octaves_clamp = Microsoft.Xna.Framework.MathHelper.Clamp((float)octaves, 1.0F, 50.0F);
                H = Microsoft.Xna.Framework.MathHelper.Clamp((float)H, 0.0F, 2.0F);
                double frequency = 1.0;
                // Writes floor(octaves) + 1 weights, each frequency^-H, with frequency multiplied
                // by lacunarity after each step. Example: H = 1, lacunarity 2 and octaves 3.5 give
                // 1, 0.5, 0.25 and 0.125.
                for ( int i = 0; i <= octaves_clamp; i++ )
                {
                    // Insert at i appends on a fresh instance, so entry i is the weight of octave
                    // i.
                    Exponent_array.Insert( i, Math.Pow( frequency, -H ) );
                    frequency *= lacunarity;
                }
            }
        }

        /// <summary>
        /// Sums Noise3 octaves, scaling the point by lacunarity after each one. The loop runs once
        /// for each whole octave, and a fraction adds that part of the next, so 3.5 runs i = 0..2
        /// and adds half of octave 3, the last entry that Setup wrote.
        /// </summary>
        public static double fBm1(fBm1Setup setupData, Vector3 point, double lacunarity, double octaves)
        {
            int i;
            double value = 0.0;
            // Uses the shared seed-1234 tables, not a NoiseStruct supplied by the caller.
            NoiseStruct initialSetup = Noise.GetNoiseSetup();
            for (i = 0; i < (int)octaves; i++)
            {
                // setupData must have been built with the same lacunarity and enough octaves,
                // since entry i weights octave i.
                value += Noise3(initialSetup, point) * setupData.Exponent_array[i];
                // point is a Vector3 parameter, a struct, so scaling it changes only the local
                // copy.
                point *= (float)lacunarity;
            }
            double rem = octaves - (int)octaves;
            // A remainder at or below 1e-7 counts as none, which skips the extra Noise3 call.
            if (Math.Abs(rem) > 0.0000001)
            {
                value += rem * Noise3(initialSetup, point) * setupData.Exponent_array[i];
            }
            return value;
        }

        /// CELLULAR NOISE

        public class CellStruct
        {
            public const int RAND_TABLE_SIZE = 10000;
            /// <summary>
            /// Caps the iterations that FractalCellFunction accepts.
            /// </summary>
            public const int MAX_CELL_LEVELS = 20;
            /// <summary>
            /// Once any coordinate's magnitude exceeds this, FractalCellFunction stops its octaves,
            /// keeping floored cell indices within int range.
            /// </summary>
            public static readonly double MAX_CELLULAR_INPUT = 2000000000.0;

            public ulong                  Seed;

            /// <summary>
            /// pointProbs[c] is the cumulative probability of at most c points in a cell; randTable
            /// holds the per-seed floats that pick point counts and positions.
            /// </summary>
            public List<float> pointProbs;
            public List<float> randTable;

            public CellStruct(ulong seed)
            {
                Seed = seed;

                pointProbs = new List<float>(9);
                randTable  = new List<float>(RAND_TABLE_SIZE);

                float probSum = 0f;

                for (int i = 0; i < 9; i++)
                {  // point count distribution CDF
                    // Term i is 3^i / (i! * 20.08553629); summing the terms makes pointProbs
                    // increasing, from about 0.05 at 0 to close to 1 at 8.
                    double d = 1.0 / (Math.Pow(3, -i) * 20.08553629 * Noise.Factorial(i));
                    probSum += (float)d;
                    pointProbs.Insert(i, probSum);
                }

                // Entry i comes from draw i of the seed, so a given seed always gives the same
                // table.
                for (int i = 0; i < RAND_TABLE_SIZE; i++)
                {
                    randTable.Insert(i, Autodesk.Geometry3D.Util.Random.GetFloat((ulong)i, seed));
                }
            }

            /// <summary>
            /// Folds any int, negative values included, into the table by absolute value modulo
            /// 10000.
            /// </summary>
            public float Rand01(int s) { return randTable[Math.Abs(s) % RAND_TABLE_SIZE]; }
            /// <summary>
            /// Indexes directly, so s must already lie in 0..9999; CellDistance keeps its reads in
            /// that range.
            /// </summary>
            public float Rand02(int s) { return randTable[s]; }

            /// <summary>
            /// Returns the first count c whose cumulative probability exceeds u, so a u below about
            /// 0.05 gives 0 points and a u past the last entry gives 8.
            /// </summary>
            public int CellPointCount(float u)
            {
                for ( int c = 0; c < 9; c++ )
                {
                    if ( u < pointProbs[c]) return c;
                }
                return 8;
            }
        }

        /// <summary>
        /// Recursive m!, where 0 and 1 both give 1; CellStruct calls it for m up to 8.
        /// </summary>
        public static int Factorial( int m )
        {
            if ( m==0 || m == 1 )
                return 1;
            else return ( m * Factorial( m-1 ) );
        }

        private static CellStruct _cellSetup = null;

        /// <summary>
        /// Same double-checked pattern and shared lock as GetNoiseSetup, here with seed 12345.
        /// </summary>
        public static CellStruct GetCellSetup()
        {
            if ( _cellSetup == null )
            {
                lock(s_lock)
                {
                    if ( _cellSetup == null )
                    {
                        _cellSetup = new CellStruct( 12345 );
                    }
                }
            }
            return _cellSetup;
        }

       /// <summary>
       /// Packs permuted low bytes of the three cell coordinates into bits 0-7, 9-16 and 18-25,
       /// giving a nonnegative int below 2^26. Cells whose coordinates differ by multiples of 256
       /// on every axis get the same seed.
       /// </summary>
       public static int SeedCell(NoiseStruct noiseStruct, Tuple<int, int, int> ip)
        {
            return ((noiseStruct.p[ip.Item1 & Noise.BM] | (noiseStruct.p[ip.Item2 & Noise.BM] << 9) | (noiseStruct.p[ip.Item3 & Noise.BM] << 18)));
        }

        /// <summary>
        /// Makes room at slot i by moving entries i..n-2 down one place, dropping the last, then
        /// writes the new squared distance, id and gradient there. It is only called on an occupied
        /// slot, and the shifted found flags keep that slot marked.
        /// </summary>
        private static void InsertDist(float d, Vector3 g, int id, int i, int n, List<float> dist, List<bool> found, List<int> cellIDs = null, List<Vector3> grads = null)
        {
            int j = n - 1;
            while (j > i)
            {
                dist[j] = dist[j - 1];
                found[j] = found[j - 1];
                if (cellIDs != null)
                    cellIDs[j] = cellIDs[j - 1];
                if (grads != null)
                    grads[j] = grads[j - 1];
                j--;
            }
            dist[i] = d;
            if (cellIDs != null)
                cellIDs[i] = id;
            if ( grads != null )
                grads[j] = g;
        }

        /// <summary>
        /// Places this cell's feature points and merges their squared distances into the n-slot
        /// sorted list that CellFunction shares across calls.
        /// </summary>
        public static void CellDistance(NoiseStruct noiseStruct, CellStruct cellStruct, Vector3 v, Tuple<int, int, int> ip, int n, List<float> dist, List<bool> found, List<int> cellIDs = null, List<Vector3> grads = null)
        {
            float distSquared;
            int seed = SeedCell(noiseStruct, ip);
            // The seed picks a start index in the random table; the float there picks the point
            // count, and the floats after it give the coordinates.
            int index = Math.Abs(seed) % CellStruct.RAND_TABLE_SIZE;
            int point_count = cellStruct.CellPointCount(cellStruct.Rand02(index));
            int offset = 1;

            for (int i = 0; i < point_count; i++)
            {  // Compute point positions
                float x, y, z;
                // Each point reads three coordinates at index + offset; when those would run past
                // the table end, index restarts at 0 while offset keeps counting.
                if (index + offset + 3 > CellStruct.RAND_TABLE_SIZE)
                    index = 0;
                // Each coordinate is a table float plus the cell corner, minus v, which gives the
                // point's offset from v.
                z = cellStruct.Rand02(index + offset++) + (ip.Item3 - v.Z);
                y = cellStruct.Rand02(index + offset++) + (ip.Item2 - v.Y);
                x = cellStruct.Rand02(index + offset++) + (ip.Item1 - v.X);

                Vector3 point = new Vector3(x, y, z);
                // Squared distances are used throughout, and callers compare them with squared
                // bounds, so no square root is taken.
                distSquared = point.X * point.X + point.Y * point.Y + point.Z * point.Z;
                // Walks the sorted slots: the first empty slot takes the point, and a filled slot
                // holding a larger distance makes InsertDist shift the rest down. A point farther
                // than all n filled slots is dropped.
                for (int j = 0; j < n; j++)
                {  // Insert distance into list sorted in increasing order
                    if (found[j])
                    {
                        if (distSquared < dist[j])
                        {
                            // -point runs from the feature point to v, and seed + i labels the
                            // point.
                            InsertDist(distSquared, -point, seed + i, j, n, dist, found, cellIDs, grads);
                            break;
                        }
                        continue;
                    }
                    else
                    {
                        found[j] = true;
                        dist[j] = distSquared;
                        if (cellIDs != null)
                            cellIDs[j] = seed + i;
                        if (grads == null)
                            break;
                        grads[j] = -point;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Finds the n nearest feature points to v as squared distances in increasing order,
        /// together with their ids and gradients when those lists are given. A non-positive n is
        /// treated as 1.
        /// </summary>
        public static void CellFunction(NoiseStruct noiseStruct, CellStruct cellStruct, Vector3 v, int n, float gradSmooth, List<float> dist, List<int> cellIDs = null, List<Vector3> grads = null)
        {
            if (n <= 0)
                n = 1;

            // The n-th nearest distance found so far bounds which neighbour cells could still hold
            // a closer point.
            int n_index = n - 1;

            Tuple<int, int, int> cell = new Tuple<int, int, int>((int)Math.Floor(v.X), (int)Math.Floor(v.Y), (int)Math.Floor(v.Z));

            // Initialize n closest points
            List<bool> found = new List<bool>(20);
            // Inserts n entries at the front of dist, cellIDs and grads, so the results occupy
            // indices 0..n-1; the value 1e30 marks slots not yet found.
            for (int index = 0; index < n; ++index)
            {
                found.Insert(index, false);
                dist.Insert(index, 1e+30f);
                if (cellIDs != null)
                    cellIDs.Insert(index, 0);
                if (grads != null)
                    grads.Insert(index, new Vector3(0f, 0f, 0f));
            }

            float u = v.X - cell.Item1;
            float v1 = v.Y - cell.Item2;
            float w = v.Z - cell.Item3;

            // Squared distances from v to the low and high faces of its cell on each axis, with
            // the middle 0 standing for the home cell. Example: u = 0.3 gives 0.09 toward cell - 1
            // and 0.49 toward cell + 1.
            var fuTerms = new List<float> { u, 0.0F, 1.0F - u };
            var fvTerms = new List<float> { v1, 0.0F, 1.0F - v1 };
            var fwTerms = new List<float> { w, 0.0F, 1.0F - w };

            fuTerms[0] = fuTerms[0] * fuTerms[0];
            fuTerms[2] = fuTerms[2] * fuTerms[2];

            fvTerms[0] = fvTerms[0] * fvTerms[0];
            fvTerms[2] = fvTerms[2] * fvTerms[2];

            fwTerms[0] = fwTerms[0] * fwTerms[0];
            fwTerms[2] = fwTerms[2] * fwTerms[2];

            // first cell
            Noise.CellDistance(noiseStruct, cellStruct, v, cell, n, dist, found, cellIDs, grads);

            // Neighbour coordinates start at cell - 1 on each axis and step with the level loops;
            // z and y are rewound by 3 after each inner pass.
            int x = cell.Item1 - 1;
            int y = cell.Item2 - 1;
            int z = cell.Item3 - 1;

            for (int level_x = 0; level_x < 3; level_x++)
            {
                // Skips a whole slab of neighbours when its nearest possible squared distance
                // along this axis already exceeds the current n-th distance.
                if (dist[n_index] > fuTerms[level_x])
                {
                    for (int level_y = 0; level_y < 3; level_y++)
                    {
                        if (dist[n_index] > fvTerms[level_y])
                        {
                            for (int level_z = 0; level_z < 3; level_z++)
                            {
                                // The home cell was searched above, so the centre of the 3x3x3
                                // block is skipped.
                                if (level_x != 1 || level_y != 1 || level_z != 1)
                                {
                                    // Visits a neighbour only when the squared distance to its
                                    // nearest face, edge or corner is below the n-th distance,
                                    // since otherwise no point inside it could be closer.
                                    if (dist[n_index] > fuTerms[level_x] + fvTerms[level_y] + fwTerms[level_z])
                                    {
                                        Tuple<int, int, int> ip = new Tuple<int, int, int>(x, y, z);
                                        // next cell distance
                                        Noise.CellDistance(noiseStruct, cellStruct, v, ip, n, dist, found, cellIDs, grads);
                                        x = ip.Item1;
                                        y = ip.Item2;
                                        z = ip.Item3;
                                    }
                                }
                                z++;
                            }
                            z = z - 3;
                        }
                        y++;
                    }
                    y = y - 3;
                }
                x++;
            }
            // Scales each gradient by how far the next distance lies above it, fading the gradient
            // where two features nearly tie. Example: distances 0.20 and 0.25 with gradSmooth 0.1
            // give g = 0.5, halving grads[i]; gaps of at least gradSmooth leave it unchanged.
            if (grads != null && gradSmooth > 0f)
            {
                for (int i = 0; i < n - 1; i++)
                {
                    float g = (dist[i + 1] - dist[i]) / gradSmooth;
                    if (g < 1.0f && g >= 0.0f)
                        grads[i] *= g;
                }
            }
        }

        /// <summary>
        /// Sums CellFunction over octaves of v scaled by powers of lacunarity, dividing each
        /// octave's results by its scale so that finer octaves add less.
        /// </summary>
        public static void FractalCellFunction(NoiseStruct noiseStruct, CellStruct cellStruct, Vector3 v, float iterations, float lacunarity, int n, float gradSmooth, List<float> dist, List<int> cellIDs = null, List<Vector3> grads = null)
        {
            if (n <= 0)
                n = 1;
            // Iterations are capped at MAX_CELL_LEVELS, which is 20.
            if (iterations > CellStruct.MAX_CELL_LEVELS)
                iterations = CellStruct.MAX_CELL_LEVELS;
            if (iterations > 25.0)
                iterations = 25f;
            List<float> distList = new List<float>(20);
            List<Vector3> gradList = new List<Vector3>(20);
            // The integer part counts the whole octaves, and the fraction weights one more.
            int wholeIterations = (int)iterations;
            float scale = lacunarity;
            float fraction = iterations - wholeIterations;
            // The first octave, at scale 1, writes straight into the caller's lists.
            CellFunction(noiseStruct, cellStruct, v, n, gradSmooth, dist, cellIDs, grads);
            for (int octave = 1; octave < wholeIterations; ++octave)
            {
                Vector3 scaledV = v * scale;
                // The loop stops early once any scaled coordinate exceeds MAX_CELLULAR_INPUT.
                if (Math.Abs(scaledV.X) > CellStruct.MAX_CELLULAR_INPUT || Math.Abs(scaledV.Y) > CellStruct.MAX_CELLULAR_INPUT || Math.Abs(scaledV.Z) > CellStruct.MAX_CELLULAR_INPUT)
                    break;
                // Later octaves fill scratch lists; CellFunction inserts its n results at their
                // front, so indices 0..n-1 hold the latest octave, while cellIDs passes through to
                // every call.
                CellFunction(noiseStruct, cellStruct, scaledV, n, gradSmooth, distList, cellIDs, grads != null ? gradList : null);
                for (int i = 0; i < n; ++i)
                {
                    // Example: with lacunarity 2 and iterations 2.5, octave 1 is taken at 2v and
                    // divided by 2, after which scale becomes 4.
                    dist[i] += distList[i] / scale;
                    if (grads != null)
                        grads[i] += gradList[i] / scale;
                }
                scale *= lacunarity;
            }
            if ( fraction <= 0.0 )
                return;
            // The partial octave is sampled at the next scale; in the example above it adds 0.5
            // times the distances at 4v, divided by 4.
            CellFunction(noiseStruct, cellStruct, v * scale, n, gradSmooth, distList, cellIDs, grads != null ? gradList : null);
            for (int index = 0; index < n; ++index)
            {
                dist[index] += fraction * distList[index] / scale;
                if (grads != null)
                    grads[index] += fraction * gradList[index] / scale;
            }
        }
    }
}
