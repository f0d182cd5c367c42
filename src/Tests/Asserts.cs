using Microsoft.Xna.Framework;
using NUnit.Framework;

namespace Autodesk.Geometry3D.Tests
{
    internal static class Asserts
    {
        public static void AssertNear(Vector3 expected, Vector3 actual)
        {
            // Assert.Less would take a NaN distance as less.
            Assert.That(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }
    }
}
