// Stand-in for ViperEngine, the node-graph engine that loads the operator classes (a host program,
// not rebuilt here): the attributes it reads, its argument exception and the array operators that
// the geometry code calls.
using System;
using Autodesk.Sequences;

namespace ViperEngine
{
    /// <summary>
    /// The group an operator class is listed under.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>
    /// The text an operator shows.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class DescriptionAttribute : Attribute
    {
        public DescriptionAttribute(string text) { Text = text; }
        public string Text { get; }
    }

    /// <summary>
    /// Marks an operator with side effects, which the engine must not cache.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ImpureAttribute : Attribute
    {
    }

    public class ViperInvalidArgumentException : ArgumentException
    {
        public ViperInvalidArgumentException(string message) : base(message) { }
    }

    public static class ViperPrimitiveOps
    {
        public static class ArrayOps
        {
            public static IArray<int> Range(int count) => ImmutableArray.Range(count);
            public static IArray<float> Partial_Sums(IArray<float> xs) => xs.Partial_Sums();
            public static IArray<U> ParallelMap<T, U>(IArray<T> xs, Func<T, U> f) => xs.ParallelSelect(f);
            public static IArray<V> ParallelCombine<T, U, V>(IArray<T> xs, IArray<U> ys, Func<T, U, V> f) => xs.ParallelZip(ys, f);
        }
    }
}
