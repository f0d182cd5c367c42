using Autodesk.Geometry3D.Util;
using Autodesk.Sequences;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public static class RandomOperations
    {
        /// <summary>
        /// Returns a random float value between 0 and 1.
        /// </summary>
        /// <returns> A random float value between 0 and 1. </returns>
        public static float RandFloat(int seed, int index)
        {
            // Same seed and index always give the same value, so arrays with the same seed share a
            // common prefix.
            return Random.GetFloat((ulong)index, (ulong)seed);
        }

        /// <summary>
        /// Returns a number that specifies the next random integer value  that is between 0 and 2147483647.
        /// </summary>
        /// <returns> A random integer between 0 and 2147483647. </returns>
        public static int RandInt(int seed, int index)
        {
            return Random.GetInt((ulong)index, (ulong)seed);
        }

        /// <summary>
        /// Returns a random float value between min and max.
        /// </summary>
        /// <returns> A random float value between min and max. </returns>
        public static float Random_Float_in_Range(int seed, int index, float min, float max)
        {
            return Microsoft.Xna.Framework.MathHelper.Lerp(min, max, RandomOperations.RandFloat(seed, index));
        }

        /// <summary>
        /// Returns a random Integer value between min and max.
        /// </summary>
        /// <returns> A random integer value between min and max. </returns>
        public static int Random_Integer_in_Range(int seed, int index, int min, int max)
        {
            // Floor of a lerp, so max is produced only when the float is exactly 1.
            return (int)System.Math.Floor(Random_Float_in_Range(seed, index, min, max));
        }

        /// <summary>
        /// Generates a Boolean with a specified bias.
        /// </summary>
        /// <returns> A random Boolean true or false</returns>
        public static bool Random_Boolean_with_Bias(int seed, int index, float bias)
        {
            return RandFloat(seed, index) <= bias;
        }

        /// <summary>
        /// Generates a Boolean with default bias of 0.5.
        /// </summary>
        /// <returns> A random Boolean true or false</returns>
        public static bool Random_Boolean(int seed, int index)
        {
            return Random_Boolean_with_Bias(seed, index, 0.5f);
        }

        /// <summary>
        /// Returns a sequence of random float values between 0 and 1.
        /// </summary>
        /// <returns> A IArray&lt;float> of random floats. </returns>
        public static IArray<float> Array_of_Random_Floats(int seed, int n)
        {
            return ImmutableArray.ToIArray(Enumerable.Range(0, n).Select((i) =>RandFloat(seed, i)));
        }

        /// <summary>
        /// Returns a sequence of random float values between min and max.
        /// </summary>
        /// <returns> A IArray&lt;float> of random floats. </returns>
        public static IArray<float> Array_of_Random_Floats_in_Range(int seed, int n, float min, float max)
        {
            return ImmutableArray.ToIArray(Enumerable.Range(0, n).Select((i) => Random_Float_in_Range(seed, i, min, max)));
        }

        /// <summary>
        /// Returns a sequence of random Vectors with components between 0 and 1.
        /// </summary>
        /// <returns> A IArray&lt;Vector3> of random floats. </returns>
        public static IArray<Vector3> Array_of_Random_Vectors(int seed, int n)
        {
            // Vector i uses draw indices 3i, 3i+1 and 3i+2.
            var values = Array_of_Random_Floats(seed, n*3);
            var vectors = new List<Vector3>();

            for (var i = 0; i < values.Count; i += 3)
            {
                var x = values[i];
                var y = values[i+1];
                var z = values[i+2];

                vectors.Add(new Vector3(x, y, z));
            }

            return ImmutableArray.ToIArray(vectors);
        }

        /// <summary>
        /// Returns a sequence of random Vectors with component values between min and max.
        /// </summary>
        /// <returns> A IArray&lt;Vector3> of random floats. </returns>
        public static IArray<Vector3> Array_of_Random_Vectors_in_Range(int seed, int n, Vector3 min, Vector3 max)
        {
            return Array_of_Random_Vectors(seed, n).Select((v) => new Vector3(MathHelper.Lerp(min.X, max.X, v.X),
                MathHelper.Lerp(min.Y, max.Y, v.Y),
                MathHelper.Lerp(min.Z, max.Z, v.Z)));
        }

        /// <summary>
        /// Returns a sequence of random integer values between 0 and 2147483647.
        /// </summary>
        /// <returns> A IArray&lt;int> of random integers. </returns>
        public static IArray<int> Array_of_Random_Integers(int seed, int n)
        {

            return ImmutableArray.ToIArray(Enumerable.Range(0, n).Select((i) => RandInt(seed, i)));
        }

        /// <summary>
        /// Returns a sequence of random integer values between min and max.
        /// </summary>
        /// <returns> A IArray&lt;int> of random integers. </returns>
        public static IArray<int> Array_of_Random_Integers_in_Range(int seed, int n, int min, int max)
        {
            return ImmutableArray.ToIArray(Enumerable.Range(0, n).Select((i) => Random_Integer_in_Range(seed, i, min, max)));
        }

        /// <summary>
        /// Returns a sequence of random Booleans with a specified bias.
        /// </summary>
        /// <returns> A IArray&lt;bool> of random Booleans. </returns>
        public static IArray<bool> Array_of_Random_Booleans_with_Bias(int seed, int n, float bias)
        {
            return ImmutableArray.ToIArray(Enumerable.Range(0, n).Select((i) => Random_Boolean_with_Bias(seed, i, bias)));
        }

        /// <summary>
        /// Returns a sequence of random Booleans.
        /// </summary>
        /// <returns> A IArray&lt;bool> of random Booleans. </returns>
        public static IArray<bool> Array_of_Random_Booleans(int seed, int n)
        {
            return ImmutableArray.ToIArray(Enumerable.Range(0, n).Select((i) => Random_Boolean(seed, i)));
        }

        /// <summary>
        /// Shuffles an array randomly
        /// https://stackoverflow.com/questions/273313/randomize-a-listt-in-c-sharp/1262619#1262619
        /// </summary>
        /// <returns> The shuffled array. </returns>
        public static IArray<T> Shuffle_Array<T>(int seed, IArray<T> array)
        {
            var arr = array.ToArray();
            int n = arr.Length;
            // Fisher-Yates shuffle from the end. The draw index equals n, so the same seed always
            // gives the same permutation.
            while (n > 1)
            {
                n--;
                // Picks k from 0..n; n + 1 comes only of a float of exactly 1, and is kept at n.
                int k = System.Math.Min(RandomOperations.Random_Integer_in_Range(seed, n, 0, n + 1), n);
                T value = arr[k];
                arr[k] = arr[n];
                arr[n] = value;
            }
            return ImmutableArray.ToIArray(arr);
        }
    }
}
