// Stand-in for Autodesk.Sequences, the immutable-array library the geometry code is written on,
// which can't be had here. Only the members that the project calls, each doing its real work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Autodesk.Sequences
{
    /// <summary>
    /// A read-only array: a count and an indexer.
    /// </summary>
    public interface IArray<T>
    {
        int Count { get; }
        T this[int n] { get; }
        T[] CopyTo(int srcIndex, T[] dest, int destIndex, int len);
    }

    /// <summary>
    /// Computes each item from its index when it is read.
    /// </summary>
    internal sealed class FunctionalArray<T> : IArray<T>
    {
        private readonly Func<int, T> func;
        public FunctionalArray(int count, Func<int, T> func) { Count = count; this.func = func; }
        public int Count { get; }
        public T this[int n] => func(n);
        public T[] CopyTo(int srcIndex, T[] dest, int destIndex, int len) => ImmutableArray.DefaultCopyTo(this, srcIndex, dest, destIndex, len);
    }

    /// <summary>
    /// Holds its items in an array of its own.
    /// </summary>
    internal sealed class ArrayAdapter<T> : IArray<T>
    {
        private readonly T[] items;
        public ArrayAdapter(T[] items) { this.items = items; }
        public int Count => items.Length;
        public T this[int n] => items[n];
        public T[] CopyTo(int srcIndex, T[] dest, int destIndex, int len) { Array.Copy(items, srcIndex, dest, destIndex, len); return dest; }
    }

    public static class ImmutableArray
    {
        public static IArray<T> Create<T>(params T[] xs) => new ArrayAdapter<T>((T[])xs.Clone());
        public static IArray<T> Create<T>(List<T> xs) => new ArrayAdapter<T>(xs.ToArray());
        public static IArray<T> Create<T>(IEnumerable<T> xs) => new ArrayAdapter<T>(xs.ToArray());
        public static IArray<T> CreateDeferred<T>(int count, Func<int, T> func) => new FunctionalArray<T>(count, func);
        public static IArray<T> Nil<T>() => new ArrayAdapter<T>(new T[0]);
        public static IArray<T> Repeat<T>(T x, int count) => new FunctionalArray<T>(count, i => x);
        public static IArray<int> Range(int count) => new FunctionalArray<int>(count, i => i);

        /// <summary>
        /// count values from min to max, both included.
        /// </summary>
        public static IArray<float> RangeInclusiveFloat(int count, float min, float max) =>
            Generate(count, i => count == 1 ? min : min + (max - min) * i / (count - 1));

        /// <summary>
        /// count values from min up to max, max left out.
        /// </summary>
        public static IArray<float> RangeExclusiveFloat(int count, float min, float max) =>
            Generate(count, i => min + (max - min) * i / count);

        public static T[] DefaultCopyTo<T>(IArray<T> xs, int srcIndex, T[] dest, int destIndex, int len)
        {
            for (var i = 0; i < len; ++i)
                dest[destIndex + i] = xs[srcIndex + i];
            return dest;
        }

        private static IArray<T> Generate<T>(int count, Func<int, T> func)
        {
            var r = new T[count];
            for (var i = 0; i < count; ++i)
                r[i] = func(i);
            return new ArrayAdapter<T>(r);
        }

        public static IArray<T> ToIArray<T>(this IEnumerable<T> xs) => new ArrayAdapter<T>(xs.ToArray());

        public static IEnumerable<T> ToEnumerable<T>(this IArray<T> xs)
        {
            for (var i = 0; i < xs.Count; ++i)
                yield return xs[i];
        }

        public static T[] ToArray<T>(this IArray<T> xs) => xs.CopyTo(0, new T[xs.Count], 0, xs.Count);
        public static List<T> ToList<T>(this IArray<T> xs) => new List<T>(xs.ToArray());
        public static IArray<U> Select<T, U>(this IArray<T> xs, Func<T, U> f) => Generate(xs.Count, i => f(xs[i]));
        public static IArray<U> Select<T, U>(this IArray<T> xs, Func<T, int, U> f) => Generate(xs.Count, i => f(xs[i], i));
        public static IArray<T> Where<T>(this IArray<T> xs, Func<T, bool> f) => xs.ToEnumerable().Where(f).ToIArray();
        public static IArray<T> Where<T>(this IArray<T> xs, Func<T, int, bool> f) => xs.ToEnumerable().Where(f).ToIArray();
        public static IArray<T> Flatten<T>(this IArray<IArray<T>> xss) => xss.ToEnumerable().SelectMany(ToEnumerable).ToIArray();
        public static IArray<T> SelectByIndex<T>(this IArray<T> xs, IArray<int> indices) => indices.Select(i => xs[i]);
        public static IArray<int> Indices<T>(this IArray<T> xs) => Range(xs.Count);
        public static IArray<T> Concat<T>(this IArray<T> xs, IArray<T> ys) => Generate(xs.Count + ys.Count, i => i < xs.Count ? xs[i] : ys[i - xs.Count]);

        /// <summary>
        /// Cuts the array into consecutive groups of n items; a last group may be shorter.
        /// </summary>
        public static IArray<IArray<T>> Group<T>(this IArray<T> xs, int n) =>
            Generate((xs.Count + n - 1) / n, g => Generate(Math.Min(n, xs.Count - g * n), i => xs[g * n + i]));

        /// <summary>
        /// Every run of n consecutive items, one starting at each index.
        /// </summary>
        public static IArray<IArray<T>> Sliding_Window<T>(this IArray<T> xs, int n) =>
            Generate(Math.Max(0, xs.Count - n + 1), w => Generate(n, i => xs[w + i]));

        public static IArray<U> ParallelSelect<T, U>(this IArray<T> xs, Func<T, U> f)
        {
            var r = new U[xs.Count];
            Parallel.For(0, xs.Count, i => r[i] = f(xs[i]));
            return new ArrayAdapter<U>(r);
        }

        public static IArray<V> ParallelZip<T, U, V>(this IArray<T> xs, IArray<U> ys, Func<T, U, V> f)
        {
            var r = new V[Math.Min(xs.Count, ys.Count)];
            Parallel.For(0, r.Length, i => r[i] = f(xs[i], ys[i]));
            return new ArrayAdapter<V>(r);
        }

        /// <summary>
        /// The running total, each item included: [2,6] gives [2,8].
        /// </summary>
        public static IArray<float> Partial_Sums(this IArray<float> xs)
        {
            var r = new float[xs.Count];
            var total = 0.0f;
            for (var i = 0; i < r.Length; ++i)
                r[i] = total += xs[i];
            return new ArrayAdapter<float>(r);
        }

        public static int IndexOf<T>(this IArray<T> xs, Func<T, bool> f)
        {
            for (var i = 0; i < xs.Count; ++i)
                if (f(xs[i])) return i;
            return -1;
        }

        public static T First<T>(this IArray<T> xs) => xs[0];
        public static T Last<T>(this IArray<T> xs) => xs[xs.Count - 1];
        public static bool IsEmpty<T>(this IArray<T> xs) => xs.Count == 0;
        public static bool Any<T>(this IArray<T> xs, Func<T, bool> f) => xs.ToEnumerable().Any(f);
        public static bool All<T>(this IArray<T> xs, Func<T, bool> f) => xs.ToEnumerable().All(f);
        public static bool All(this IArray<bool> xs) => xs.All(x => x);
        public static int Count<T>(this IArray<T> xs, Func<T, bool> f) => xs.ToEnumerable().Count(f);
        public static int Sum(this IArray<int> xs) => xs.ToEnumerable().Sum();
        public static float Sum(this IArray<float> xs) => xs.ToEnumerable().Sum();
        public static IArray<V> Zip<T, U, V>(this IArray<T> xs, IArray<U> ys, Func<T, U, V> f) => Generate(Math.Min(xs.Count, ys.Count), i => f(xs[i], ys[i]));
        public static IArray<T> Reverse<T>(this IArray<T> xs) => Generate(xs.Count, i => xs[xs.Count - 1 - i]);
    }
}
