using System;
using Autodesk.Geometry3D;
using ViperEngine;
using ImmutableArray = Autodesk.Sequences.ImmutableArray;
using Autodesk.Sequences;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Autodesk.Geometry3D
{
    public partial class ViperGeometryOps
    {

        /// <summary>
        /// This dispatcher structure allows us to consolidate all
        /// functions which use a noise setup structure from the
        /// graph, thereby allowing us to avoid issues when running
        /// both native and interpreted code against the same
        /// generator.
        /// </summary>
        [Category("Noise")]
        public static class NoiseOps
        {
            /// <summary>
            /// Returns a noise-deformed float value between
            /// min and max based on the given sampling 
            /// value. The underlying noise function is an 
            /// approximation of blurred white noise along a
            /// pseudo-random spline. Consider adding an offset
            /// to the input value to permute the resulting values.
            /// </summary>
            /// <param name="value">The sampling value to be given to the noise function.</param>
            /// <param name="min">The minimum value to be returned.</param>
            /// <param name="max">The maximum value to be returned.</param>
            /// <returns>A noise-deformed float value in the range min to max.</returns>
            [Description("Returns a noise-deformed float value between min and max based on the given sampling value. The underlying noise function is an approximation of blurred white noise along a pseudo-random spline. Consider adding an offset to the input value to permute the resulting values.")]
            public static float Noise1(float value, float min, float max)
            {
                // When min and max are nearly equal, the range collapses and min is returned
                // without sampling.
                if (Math.Abs(min - max) < 1e-6) return min;
                float vt =
                Autodesk.Geometry3D.Noise.Noise1(Autodesk.Geometry3D.Noise.GetNoiseSetup(), value);

                // The bounds are put in order, so a reversed min and max still work.
                var lowVal = Math.Min(min, max);
                var highVal = Math.Max(min, max);

                // Rescale maps [-1,1] to [0,1], and the clamp keeps a raw value beyond [-1,1]
                // inside [0,1], so the lerp stays between lowVal and highVal.
                var v = ViperGeometryOps.MathOps.ClampFloat(ViperGeometryOps.MathOps.Rescale_Float(vt, -1.0f, 1.0f), 0, 1);
                var result = ViperGeometryOps.MathOps.FloatLerp(lowVal, highVal, v);
                // Results near zero are zero when the range holds zero. Otherwise they, and
                // infinite results, fall back to a bound: highVal when the range is wholly
                // negative, otherwise lowVal.
                if (Math.Abs(result) < 1e-6 && lowVal < 0 && highVal > 0) return 0;
                if (Math.Abs(result) < 1e-6 || float.IsPositiveInfinity(result) || float.IsNegativeInfinity(result))
                {
                    return highVal < 0 ? highVal : lowVal;
                }

                return result;
            }

            /// <summary>
            /// Returns a noise-deformed float value between
            /// min and max based on the given sampling 
            /// vector. The underlying noise function is an 
            /// approximation of blurred white noise in a 
            /// pseudo-random volume. Consider adding an offset
            /// to the input vector to permute the resulting values.
            /// Although the returned value is a float, it can be
            /// added to one of the X, Y, or Z components of the
            /// input vector, or used as a multiplier to add noise
            /// along a vertex normal.
            /// </summary>
            /// <param name="point">The sample vector that is used to sample the noise function.</param>
            /// <param name="min">The min value to be returned.</param>
            /// <param name="max">The max value to be returned.</param>
            /// <returns>A noise-deformed float value between min and max.</returns>
            [Description("Returns a noise-deformed float value between min and max based on the given sampling vector. The underlying noise function is an approximation of blurred white noise in a pseudo-random volume. Consider adding an offset to the input vector to permute the resulting values. Although the returned value is a float, it can be added to one of the X, Y, or Z components of the input vector, or used as a multiplier to add noise along a vertex normal.")]
            public static float Noise3(Vector3 point, float min, float max)
            {
                // Same collapse, ordering, mapping and fallback steps as Noise1, but sampled in
                // 3D.
                if (Math.Abs(min - max) < 1e-6) return min;
                float vt = Autodesk.Geometry3D.Noise.Noise3(Autodesk.Geometry3D.Noise.GetNoiseSetup(), point);

                var lowVal = Math.Min(min, max);
                var highVal = Math.Max(min, max);

                // The same clamp to [0,1] as Noise1 keeps the result between the bounds.
                var v = ViperGeometryOps.MathOps.ClampFloat(ViperGeometryOps.MathOps.Rescale_Float(vt, -1.0f, 1.0f), 0, 1);
                var result = ViperGeometryOps.MathOps.FloatLerp(lowVal, highVal, v);
                // The same zero and fallback to a bound as Noise1 for results near zero or
                // infinite.
                if (Math.Abs(result) < 1e-6 && lowVal < 0 && highVal > 0) return 0;
                if (Math.Abs(result) < 1e-6 || float.IsPositiveInfinity(result) || float.IsNegativeInfinity(result))
                {
                    return highVal < 0? highVal : lowVal;
                }

                return result;
            }

            /// <summary>
            /// Returns an array of float values based on the given sampling
            /// points. The underlying noise function
            /// is controlled by 
            /// the following parameters: 
            /// - H: a value between 0.0 and 1.0 
            /// (typically 0.5) which describes the 
            /// roughness of the output. This is also
            /// referred to as the Hurst exponent. 
            /// - lacunarity: a positive value which
            /// inversely affects the scale of the
            /// effect. Lowering this value closer to
            /// 0.0 increases the overall size of the
            /// sampled noise function.
            /// - octaves: a value between 1 and 25 
            /// which represents the number of noise
            /// layers in the sampled space. Higher
            /// octave values represent finer noise
            /// grain.
            /// </summary>
            /// <param name="points">The array of sampling points.</param>
            /// <param name="H">The roughness of the function.</param>
            /// <param name="lacunarity">The scale by which higher-frequency noise are multiplied.</param>
            /// <param name="octaves">The number of readings across the series. Higher octaves represent rougher, more detailed noise.</param>
            /// <returns>A collection of float values, one for each point from the base set. Each value is ideally in the range -1 to +1.</returns>
            [Description("Returns an array of float values based on the given sampling points. The underlying noise function is controlled by the following parameters: \r\n" +
                "- H: a value between 0.0 and 1.0(typically 0.5) which describes the roughness of the output.This is also referred to as the Hurst exponent.\r\n" +
                "- lacunarity: a positive value which inversely affects the scale of the effect. Lowering this value closer to 0.0 increases the overall size of the sampled noise function.\r\n" +
                "- octaves: a value between 1 and 25 which represents the number of noise layers in the sampled space.Higher octave values represent finer noise grain.")]
            public static IArray<float> Fractional_Brownian_Motion(IArray<Vector3> points, float H, float lacunarity, int octaves)
            {
                var setupData = new Autodesk.Geometry3D.Noise.fBm1Setup();
                // Octaves are clamped to [1,50], which is wider than the 1 to 25 range in the
                // description.
                double octavesDouble = MathHelper.Clamp(octaves, 1, 50);
                // The setup depends only on H, lacunarity and octaves, so it is built once and
                // reused for every point.
                setupData.Setup(H, lacunarity, octavesDouble);
                return ImmutableArray.Select<Vector3, float>(points, p => (float)Autodesk.Geometry3D.Noise.fBm1(setupData, p, lacunarity, octavesDouble));
            }

            /// <summary>
            /// Returns a float value based on the given sampling point. The 
            /// underlying noise function produces Voronoi cells controlled by
            /// the following parameters:
            /// - iterations: a value between 1 and 20 which represents the
            /// number of noise layers in the sampled space.
            /// - lacunarity: a positive value which inversely affects the scale
            /// of the effect. Lowering this value closer to 0.0 increases the overall
            /// size of the sampled noise function.
            /// </summary>
            /// <param name="point">The 3D sampling point.</param>
            /// <param name="iterations">The number of noise layers in the sampled space.</param>
            /// <param name="lacunarity">Controls the overall size of the cells.</param>
            /// <returns>A noise-deformed float value between 0.0 and 1.0.</returns>
            [Description("Returns a float value based on the given sampling point." +
                "The underlying noise function produces Voronoi cells controlled by the following parameters:\r\n" +
                "- iterations: a value between 1 and 20 which represents the number of noise layers in the sampled space.\r\n" +
                "- lacunarity: a positive value which inversely affects the scale of the effect. Lowering this value closer to 0.0 increases the overall size of the sampled noise function.")]
            public static float Fractal_Cell_Noise(Vector3 point, int iterations, float lacunarity)
            {
                // The cell function writes into a list of this size, and the result is the average
                // of those values.
                int resultStackSize = 2;
                var results = new List<float>(resultStackSize);
                Autodesk.Geometry3D.Noise.FractalCellFunction(Autodesk.Geometry3D.Noise.GetNoiseSetup(), Autodesk.Geometry3D.Noise.GetCellSetup(), point, iterations, lacunarity, resultStackSize, 0f, results);
                return results.Sum() / resultStackSize;
            }

            /// <summary>
            /// Returns a float value in the range 0 to 1.0 based on the given 
            /// sampling point. The underlying noise function is a turbulence field
            /// controlled by the given frequency. The frequency should be above 1.0.
            /// </summary>
            /// <param name="point">Sampling point for the noise function.</param>
            /// <param name="frequency">Controls the roughness of the turbulence function.</param>
            /// <returns>A float value between 0.0 and 1.0.</returns>
            [Description("Returns a float value in the range 0 to 1.0 based on the given sampling point. " +
                "The underlying noise function is a turbulence field " +
                "controlled by the given frequency. The frequency should be above 1.0.")]
            public static float Turbulence(Vector3 point, float frequency)
            {
                float ret = 0f;

                // The frequency halves each pass until it drops below 1, and each pass's
                // contribution is divided by its frequency. For example, 8 runs at 8, 4, 2 and 1.
                // A frequency below 1 returns 0.
                for (; frequency >= 1f; frequency /= 2f)
                {
                    Vector3 scaledPoint;
                    scaledPoint.X = frequency * point.X;
                    scaledPoint.Y = frequency * point.Y;
                    scaledPoint.Z = frequency * point.Z;
                    ret += Math.Abs(Autodesk.Geometry3D.Noise.Noise3(Autodesk.Geometry3D.Noise.GetNoiseSetup(), scaledPoint)) / frequency;
                }

                return ret;
            }
        }
    }
}
