/*
 * NUnit tests for the geometry library's math helpers: building a rotation matrix from a primary
 * and a bias axis, quaternion rotation between vectors, vector component helpers, seeded random
 * arrays and shuffles, and noise, fractal and cell functions. Each test builds its inputs directly
 * or from fixed seeds, calls the operation, and asserts ranges, identities or tolerances. The
 * tests share only the TOLERANCE constant and the ValidateMPB helper. No state passes between
 * tests, so they can run in any order.
 */
using System;
using System.Linq;
using NUnit.Framework;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using static Autodesk.Geometry3D.ViperGeometryOps;
using Autodesk.Sequences;
using Autodesk.Geometry3D.Util;
using Autodesk.Geometry3D;
using Random = Autodesk.Geometry3D.Util.Random;

namespace Autodesk.Geometry3D.Tests
{
    /// <summary>
    /// Each public method marked Test is a separate NUnit case; the class holds no mutable state.
    /// </summary>
    [TestFixture]
    public class MathTests
    {
        [Test]
        public void TestMatrix_from_Primary_and_Bias()
        {
            // The array is indexed 0..2, but MatrixOps takes 1-based row indices, so the loops
            // below add 1 before calling it.
            var axes = new Vector3[] { VectorOps.XAxis(), VectorOps.YAxis(), VectorOps.ZAxis() };

            var indicies = new List<int[]>();

            // Builds every ordered pair of distinct axes: 3 × 2 = 6 pairs, e.g. {0,1}, {0,2},
            // {1,0} and so on; equal pairs are skipped because primary and bias must differ.
            for (var axisIndex = 0; axisIndex < axes.Length; axisIndex++)
            {
                for (var biasIndex = 0; biasIndex < axes.Length; biasIndex++)
                {
                    if (axisIndex != biasIndex)
                    {
                        indicies.Add(new int[] { axisIndex, biasIndex });
                    }
                }
            }

            //Identity axis combination test
            Assert.That(indicies.Select(indexPair =>
            {
                var primaryIndex = indexPair[0];
                var biasIndex = indexPair[1];

                var primaryAxis = axes[primaryIndex];
                // A 0-based loop index of 0 becomes row 1 for MatrixOps.
                var oneBasedPrimaryIndex = primaryIndex + 1;
                var biasAxis = axes[biasIndex];
                var oneBasedBiasIndex = biasIndex + 1;

                // When each axis is placed in its own row, the result must be the identity, so row
                // i must equal axis i for all three rows.
                var matrix = MatrixOps.Matrix_from_Primary_and_Bias(oneBasedPrimaryIndex, primaryAxis, oneBasedBiasIndex, biasAxis);

                Assert.That(Enumerable.Range(0, axes.Length).All(i =>
                {
                    return axes[(int)i] == MatrixOps.MatrixRow(i + 1, matrix);
                }), "Identity axis combination did not yield the identity basis - " +
                    $"primary {oneBasedPrimaryIndex}:{primaryAxis}, " +
                    $"bias {oneBasedBiasIndex}:{biasAxis}");

                // The inner Assert throws on a mismatch, so the lambda only ever returns true; the
                // outer All(x => x) is what enumerates the lazy Select, and without it no pair
                // would be checked.
                return true;

            }).All(x => x));

            // For a determinant-1 basis, row1 × row2 = row3, so X × row2 = -Z gives row2 = -Y; det
            // of rows X, -Y, -Z is 1 · (-1) · (-1) = 1.
            ValidateMPB(1, VectorOps.XAxis(), 3, -VectorOps.ZAxis(), 2, -VectorOps.YAxis());

            // Row 2 = -X and row 3 = Z give row 1 = row2 × row3 = (-X) × Z = Y.
            ValidateMPB(3, VectorOps.ZAxis(), 2, -VectorOps.XAxis(), 1, VectorOps.YAxis());

            // Row 1 = -Y and row 2 = -Z give row 3 = (-Y) × (-Z) = Y × Z = X.
            ValidateMPB(2, -VectorOps.ZAxis(), 1, -VectorOps.YAxis(), 3, VectorOps.XAxis());

        }

        /// <summary>
        /// Checks that the determinant is 1 and that each of rows 1..3 has unit length, both within
        /// TOLERANCE, then compares the one derived row to the expected axis with exact equality.
        /// </summary>
        private static void ValidateMPB(int primaryIndex, Vector3 primaryAxis, int biasIndex, Vector3 biasAxis, int expectedIndex, Vector3 expectedAxis)
        {
            var matrix = MatrixOps.Matrix_from_Primary_and_Bias(primaryIndex, primaryAxis, biasIndex, biasAxis);
            var expected = MatrixOps.MatrixRow(expectedIndex, matrix);

            string testName = $"for test primary {primaryIndex}:{primaryAxis}, bias {biasIndex}:{biasAxis}";

            Assert.That(Math.Abs(MatrixOps.Determinant(matrix) - 1) <= TOLERANCE, $"Validation failed, matrix does not have determinant 1 {testName}");

            Assert.That(Enumerable.Range(1, 3).All(i => Math.Abs(MatrixOps.MatrixRow(i, matrix).Length() - 1) <= TOLERANCE), $"Validation failed, matrix is not orthonormal {testName}");

            Assert.That(expected == expectedAxis, $"Validation failed, expected row({expectedIndex}) to be {expectedAxis}, but got {expected} {testName}");

        }

        /// <summary>
        /// Absolute float tolerance shared by ValidateMPB and the rotation test.
        /// </summary>
        static readonly float TOLERANCE = 0.00001f;

        [Test]
        public static void Test_Rotation_Between_Vectors()
        {
            // The rotation is computed from the raw, possibly non-unit vectors; only the
            // comparison uses unit vectors. Vector3 is a struct, so Normalize changes only the
            // lambda's copies, not the caller's v0 and v1.
            Func<Vector3, Vector3, bool> testRot = (v0, v1) =>
            {
                var rot = QuaternionOps.RotationBetweenVectors(v0, v1);
                v0.Normalize();
                v1.Normalize();
                // The lambda returns true only after this assertion, so any failure shows up as
                // this LessOrEqual and not as the outer Assert.That.
                Assert.LessOrEqual(Vector3.Distance(QuaternionOps.Rotate(v0, rot), v1), TOLERANCE);
                return true;
            };

            var v0 = new Vector3(0, 0, 1);
            var v1 = new Vector3(1, 0, 0);
            Assert.That(testRot(v0, v1));
            Assert.That(testRot(v1, v0));

            // These vectors are exactly opposite, so their cross product is zero and cannot give a
            // rotation axis; the rotation must still reach the target.
            v0 = new Vector3(1, 1, 1);
            v1 = new Vector3(-1, -1, -1);
            Assert.That(testRot(v0, v1));
            Assert.That(testRot(v1, v0));

            //hard flips
            var scale = 5;
            // Opposite vectors along each axis with length 5 check the 180° case on non-unit
            // input.
            v0 = new Vector3(scale, 0, 0);
            v1 = -v0;
            Assert.That(testRot(v0, v1));
            Assert.That(testRot(v1, v0));

            v0 = new Vector3(0, scale, 0);
            v1 = -v0;
            Assert.That(testRot(v0, v1));
            Assert.That(testRot(v1, v0));

            v0 = new Vector3(0, 0, scale);
            v1 = -v0;
            Assert.That(testRot(v0, v1));
            Assert.That(testRot(v1, v0));

            // The random vectors come from a cube of ±5000 per component, far from unit length.
            var min = new Vector3(-5000, -5000, -5000);
            var max = new Vector3(5000, 5000, 5000);

            var seed = 1234;
            var iterations = 1000;

            // Post-increment passes seed 1234 to the first array and 1235 to the second.
            var rs0 = RandomOps.Array_of_Random_Vectors_in_Range(seed++, iterations, min, max);
            var rs1 = RandomOps.Array_of_Random_Vectors_in_Range(seed++, iterations, min, max);

            // Each random pair is tested in both directions.
            for (var i = 0; i < rs0.Count; i++)
            {
                v0 = rs0[i];
                v1 = rs1[i];
                Assert.That(testRot(v0, v1));
                Assert.That(testRot(v1, v0));
            }
        }

        [Test]
        public static void TestVectorAndRotationOps()
        {
            // A quarter turn about Z stores W = cos(pi/4); the angle read back is the whole turn.
            var q = QuaternionOps.QuaternionFromDirectionAngle(new Vector3(0, 0, 1), 1.5708f);
            Assert.AreEqual(1.5708f, QuaternionOps.QuaternionAngle(q), 1e-4f);
            // A quarter turn about +Z carries +X to +Y.
            Assert.LessOrEqual(Vector3.Distance(new Vector3(0, 1, 0), QuaternionOps.Rotate(new Vector3(1, 0, 0), q)), 1e-5f);
            // Lengths 2 and 3 are ignored; only direction matters, giving π/2.
            Assert.AreEqual(MathHelper.PiOver2, VectorOps.AngleOfVectors(new Vector3(2, 0, 0), new Vector3(0, 3, 0)), 1e-5f);
            // Parallel and opposite vectors, whose unit dot product rounds past 1 and -1.
            Assert.AreEqual(0, VectorOps.AngleOfVectors(new Vector3(0, 3, 3), new Vector3(0, 6, 6)), 1e-3f);
            // The 1e-3 tolerance leaves room for acos near ±1: a float rounding error of about
            // 1e-7 in the dot product shifts the angle by about sqrt(2e-7) ≈ 4.5e-4.
            Assert.AreEqual(MathHelper.Pi, VectorOps.AngleOfVectors(new Vector3(0, 3, 3), new Vector3(0, -3, -3)), 1e-3f);
            // Math3D.Angle gets the same opposite-vector check, on components that are not axis
            // aligned.
            Assert.AreEqual(MathHelper.Pi, Math3D.Angle(new Vector3(0.3f, 0.7f, 0.1f), new Vector3(-0.3f, -0.7f, -0.1f)), 1e-3f);

            // Short arrays are zero-padded, and component indices wrap around 0..2.
            var v = VectorOps.Vector_from_Array(ImmutableArray.Create(5f));
            // A one-element array {5} becomes (5, 0, 0).
            Assert.AreEqual(new Vector3(5, 0, 0), v);
            // Index -1 wraps to 2, giving the Z component, 7.
            Assert.AreEqual(7f, VectorOps.Vector_Component(new Vector3(1, 4, 7), -1));
            // Index 3 wraps to 0, so X is set to 9 and the result is (9, 0, 0).
            Assert.AreEqual(new Vector3(9, 0, 0), VectorOps.Vector_Set_Component(v, 3, 9));
        }

        [Test]
        public static void TestArray_of_Random_Ops()
        {

            // 100,000 samples per operation make out-of-range values and skewed ratios likely to
            // show up.
            int N = 100000;
            int seed = 12345;

            var validationPrefix = "Validation failed for";

            //Arbitrarily selected to validate RandomOps.Array_of_Random_Floats
            var opName = "Array_of_Random_Floats";
            float expectedMin = 0;
            float expectedMax = 1;

            var message = $"{validationPrefix} {opName} - values are not between {expectedMin} and {expectedMax}";
            // The range check is closed: both 0 and 1 are accepted.
            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Floats(seed, N), x => x >= expectedMin && x <= expectedMax), message);

            opName = "Array_of_Random_Floats_in_Range";
            expectedMin = -5000;
            expectedMax = 5000;

            message = $"{validationPrefix} {opName} - values are not between {expectedMin} and {expectedMax}";
            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Floats_in_Range(seed, N, expectedMin, expectedMax), x => x >= expectedMin && x <= expectedMax), message);

            opName = "Array_of_Random_Booleans";
            var bools = RandomOps.Array_of_Random_Booleans(seed, N);

            // This and the next assertion only require both values to occur at least once; the
            // proportion is tested separately with a bias.
            Assert.That(ImmutableArray.Any(bools, b => { return !b; }), $"{validationPrefix} {opName} - did not find a false value in an expected even distribution of booleans.");

            Assert.That(ImmutableArray.Any(bools, (b) => { return b; }), $"{validationPrefix} {opName} - did not find a truevalue in an expected even distribution of booleans.");

            opName = "Array_of_Random_Booleans_with_Bias";

            const double BIAS_TOLERANCE = 0.05;
            // The fraction of true values must be within 0.05 of the bias; e.g. with bias 0.25,
            // 30,000 trues out of 100,000 give an error of exactly 0.05 and pass, while 30,001
            // fail.
            var validateBias = new Func<float, bool>((bias) =>
            {
                var actualBias = RandomOps.Array_of_Random_Booleans_with_Bias(seed, N, bias);
                var trueAmount = ImmutableArray.Count(actualBias, b => b);

                var biasError = Math.Abs(((float)trueAmount / N) - bias);

                Assert.LessOrEqual(biasError, BIAS_TOLERANCE, $"{validationPrefix} {opName} - True amount did not fit in expected bias tolerance.");
                return biasError <= BIAS_TOLERANCE;
            });

            // All stops at the first false, but validateBias asserts before returning, so a
            // failing bias throws with its own message first.
            Assert.That(new[] { 0.05f, 0.25f, 0.5f, 0.75f, 0.95f }.All(bias =>
            {
                return validateBias(bias);
            }));

            // At the endpoints the split must be exact: bias 1 gives all true and bias 0 all
            // false.
            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Booleans_with_Bias(seed, N, 1), b => { return b; }), $"{validationPrefix} {opName} - Not all items are true when bias is set to 100%.");

            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Booleans_with_Bias(seed, N, 0), b => { return !b; }), $"{validationPrefix} {opName} - Not all items are false when bias is set to 0%.");

            opName = "Array_of_Random_Integers";
            int expectedMinInt = Int32.MinValue;
            int expectedMaxInt = Int32.MaxValue;

            message = $"{validationPrefix} {opName} - values are not between {expectedMinInt} and {expectedMaxInt}";
            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Integers(seed, N), x => x >= expectedMinInt && x <= expectedMaxInt), message);

            opName = "Array_of_Random_Integers_in_Range";
            expectedMinInt = -5000;
            expectedMaxInt = 5000;

            message = $"{validationPrefix} {opName} - values are not between {expectedMinInt} and {expectedMaxInt}";
            // Here the upper bound is exclusive, so values must lie in [-5000, 5000).
            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Integers_in_Range(seed, N, expectedMinInt, expectedMaxInt), x => x >= expectedMinInt && x < expectedMaxInt), message);

            opName = "Array_of_Random_Vectors";

            var expectedMinVector = new Vector3(0, 0, 0);
            var expectedMaxVector = new Vector3(1, 1, 1);

            message = $"{validationPrefix} {opName} - values are not between {expectedMinVector} and {expectedMaxVector}";
            // Every component must lie in the closed unit interval.
            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Vectors(seed, N), v =>
            {
                return v.X >= expectedMinVector.X && v.X <= expectedMaxVector.X &&
                       v.Y >= expectedMinVector.Y && v.Y <= expectedMaxVector.Y &&
                       v.Z >= expectedMinVector.Z && v.Z <= expectedMaxVector.Z;
            }), message);

            opName = "Array_of_Random_Vectors_in_Range";

            expectedMinVector = new Vector3(-6000, -3000, -2000);
            expectedMaxVector = new Vector3(6000, 3000, 2000);

            message = $"{validationPrefix} {opName} - values are not between {expectedMinVector} and {expectedMaxVector}";
            // Each component is checked against its own bounds, a box 12,000 × 6,000 × 4,000 wide.
            Assert.That(ImmutableArray.All(RandomOps.Array_of_Random_Vectors_in_Range(seed, N, expectedMinVector, expectedMaxVector), v =>
           {
               return v.X >= expectedMinVector.X && v.X <= expectedMaxVector.X &&
                      v.Y >= expectedMinVector.Y && v.Y <= expectedMaxVector.Y &&
                      v.Z >= expectedMinVector.Z && v.Z <= expectedMaxVector.Z;
           }), message);

            opName = "Shuffle_Array";
            message = $"{validationPrefix} {opName} - the array was not entirely permuted.";

            // The input holds 0..N-1, so value != ordered[index] means the element at that
            // position moved.
            var ordered = Enumerable.Range(0, N).ToIArray();
            var shuffled = RandomOps.Shuffle_Array(1234, ordered);

            // Select with index flags the positions whose value changed, and Count totals the
            // flags.
            var actual = ImmutableArray.Count(ImmutableArray.Select(shuffled, (value, index) =>
            {
                return value != ordered[index];
            }), b => b);

            // Requires all N positions to change, so no element may stay where it started.
            Assert.AreEqual(N, actual, message);
        }

        [Test]
        public void TestShuffleGivesEveryOrder()
        {
            // A Fisher-Yates shuffle may leave an item in place, so all six orders of three appear.
            var items = ImmutableArray.Create('a', 'b', 'c');
            // Over 300 seeds, the distinct output strings must cover all 3! = 6 orders of three
            // items.
            var seeds = Enumerable.Range(0, 300);
            Assert.AreEqual(6, seeds.Select(seed => new string(RandomOps.Shuffle_Array(seed, items).ToArray())).Distinct().Count());
            // RandomOperations.Shuffle_Array gets the same check.
            Assert.AreEqual(6, seeds.Select(seed => new string(RandomOperations.Shuffle_Array(seed, items).ToArray())).Distinct().Count());
        }

        [Test]
        public static void TestNoiseAlgorithms()
        {
            // Different second arguments to GetFloat give separate values for the same seed, so
            // either bound may be the larger; the check uses min and max so it holds whichever
            // order they come in.
            for (var seed = 0; seed < 239487; seed++)
            {
                var f0 = Random.GetFloat((ulong)seed, 0) / 0.986f;
                var f1 = Random.GetFloat((ulong)seed, 1) / 0.954f;

                // Noise1 gets a point and the two bounds and must return a value between them,
                // inclusive.
                var r = NoiseOps.Noise1(Random.GetFloat((ulong)seed, 2) / 0.936f, f0, f1);
                var lowest = Math.Min(f0, f1);
                var highest = Math.Max(f0, f1);

                Assert.IsTrue(r >= lowest && r <= highest);
            }

            for (var seed = 0; seed < 46573; seed++)
            {
                var f0 = (float)Random.GetFloat((ulong)seed, 0) / 0.456f;
                var f1 = (float)Random.GetFloat((ulong)seed, 1) / 0.654f;
                // Noise3 is checked the same way, with each coordinate drawn from its own key, 2
                // to 4.
                var r = NoiseOps.Noise3(new Vector3(Random.GetFloat((ulong)seed, 2) / 0.936f, Random.GetFloat((ulong)seed, 3) / 0.937f, Random.GetFloat((ulong)seed, 4) / 0.983f), f0, f1);
                var lowest = Math.Min(f0, f1);
                var highest = Math.Max(f0, f1);

                Assert.IsTrue(r >= lowest && r <= highest);
            }

            // Fractional Brownian motion runs over six fixed points, including the origin, mixed
            // signs and very large coordinates, plus 1000 seeded points; no result may reach -1 or
            // 1.
            Assert.IsTrue(!ImmutableArray.Any(NoiseOps.Fractional_Brownian_Motion(
                ImmutableArray.Concat(
                        ImmutableArray.Create(new Vector3(), new Vector3(1, 0.55f, 0), new Vector3(1, 1, 1.0f), new Vector3(-99, 100, 392854.88f), new Vector3(-1, -1, -1), new Vector3(-1e8f, -1e8f, -1e8f)),
                        ImmutableArray.Select(ImmutableArray.Range(1000),
                        i =>
                        {
                            // Each component uses its own key (567, 765, 936) and is scaled by
                            // 999.
                            return new Vector3(Random.GetFloat((ulong)i, 567) * 999, Random.GetFloat((ulong)i, 765) * 999, Random.GetFloat((ulong)i, 936) * 999.0f);
                        })), 0.2f, 2.2f, 1), x => { return x <= -1f || x >= 1f; }));

            for (var seed = 0; seed < 46573; seed++)
            {
                // Same point construction as the Noise3 loop; key 5 supplies the separate
                // turbulence argument.
                var p0 = new Vector3(Random.GetFloat((ulong)seed, 2) / 0.936f, Random.GetFloat((ulong)seed, 3) / 0.937f, Random.GetFloat((ulong)seed, 4) / 0.983f);
                var ts = Random.GetFloat((ulong)seed, 5);
                var r = NoiseOps.Turbulence(p0, ts);

                // Turbulence must stay in the closed range [0, 1].
                Assert.IsTrue(r >= 0f && r <= 1.0f);
            }
        }

        [Test]
        public static void TestRawNoiseWithinUnitRange()
        {
            // With gradients in [-1, 1), 1D gradient noise stays inside [-1, 1].
            var setup = Noise.GetNoiseSetup();
            for (var i = 0; i < 100000; i++)
            {
                // x runs from -500 to 499.99 in steps of 0.01, covering 100,000 samples.
                var x = i * 0.01f - 500;
                var n = Noise.Noise1(setup, x);
                // The message reports the x that failed and the value it gave.
                Assert.That(n >= -1 && n <= 1, $"Noise1({x}) gave {n}");
            }
        }

        [Test]
        public static void TestNoiseZeroAndFractionalOctaves()
        {
            // Gradient noise is zero at lattice points, the middle of a range around zero.
            Assert.AreEqual(0, NoiseOps.Noise1(2, -1, 1), 1e-6f);
            // (1, 2, 3) is an integer lattice point in 3D, so with range -1..1 the result is the
            // midpoint, 0.
            Assert.AreEqual(0, NoiseOps.Noise3(new Vector3(1, 2, 3), -1, 1), 1e-6f);

            // Half an octave past two adds half of the third octave.
            var p = new Vector3(0.3f, 0.4f, 0.5f);
            // Each call builds a fresh fBm1Setup, so the setup and the fBm1 call always use the
            // same octave count.
            double FBm(double octaves)
            {
                var setup = new Noise.fBm1Setup();
                setup.Setup(1, 2, octaves);
                return Noise.fBm1(setup, p, 2, octaves);
            }
            // Averaging works because the third octave adds a term t: with FBm(2) = a and FBm(3) =
            // a + t, FBm(2.5) = a + t/2, which is their average. The 1e-9 tolerance fits the
            // double results.
            Assert.AreEqual((FBm(2) + FBm(3)) / 2, FBm(2.5), 1e-9);
        }

        [Test]
        public static void TestCellAlgorithms()
        {
            {
                // This block has no assertions: the test passes if FractalCellFunction returns
                // without throwing. The list arguments are given capacity c but start empty.
                var p0 = new Vector3(1, 1, 1);
                var iX = 43;
                var ws = 2.2f;
                var c = 1;
                var st = 0.5f;
                var Fs = new List<float>(c);
                var ids = new List<int>(c);
                var vs = new List<Vector3>(c);
                Noise.FractalCellFunction(Noise.GetNoiseSetup(), Noise.GetCellSetup(), p0, iX, ws, c, st, Fs, ids, vs);
            }

            {
                var p0 = new Vector3(1, 1, 1);
                // A count of 0 with zero-capacity lists checks that CellFunction returns without
                // throwing when no results are requested.
                var c = 0;
                var ts = 0.5f;
                var Fs = new List<float>(c);
                var ids = new List<int>(c);
                var vs = new List<Vector3>(c);
                Noise.CellFunction(Noise.GetNoiseSetup(), Noise.GetCellSetup(), p0, c, ts, Fs, ids, vs);
            }
        }
    }
}
