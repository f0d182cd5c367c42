using System;

namespace Autodesk.Geometry3D.Util
{
    /// <summary>
    /// Yields a random number at index "i" given a seed value.
    /// It does not use a local state.
    /// </summary>
    public static class Random
    {
        public static ulong GetUInt64(ulong i, ulong seed)
        {
            // Rotating the seed before mixing keeps nearby indices and seeds from producing
            // correlated inputs; the result depends only on i and seed.
            i ^= seed << 43 | seed >> 21;
            i *= 13019161506315154093UL;
            i ^= i >> 28;
            i = i << 12 | i >> 52;
            i ^= i >> 32;
            i ^= seed;
            i *= 13019161506315154093UL;
            i ^= i >> 28;
            i ^= i >> 23;
            return i;
        }

        /// <summary>
        /// Keeps only the low 32 bits, which may be negative.
        /// </summary>
        public static int GetInt(ulong i, ulong seed)
        {
            return (int)GetUInt64(i, seed);
        }

        public static void GetInt(ulong i, ulong seed, out int r1, out int r2)
        {
            ulong ui = GetUInt64(i, seed);
            r1 = (int)ui;
            // Low and high halves give two ints from one hash.
            r2 = (int)(ui >> 32);
        }

        public static float GetFloat(ulong i, ulong seed)
        {
            // Divides by ulong.MaxValue, so the result lies in 0..1 inclusive.
            return (float)((double)GetUInt64(i, seed) / ulong.MaxValue);
        }
    }
}
