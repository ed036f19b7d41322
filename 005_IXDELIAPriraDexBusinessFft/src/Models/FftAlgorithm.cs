using System;
using System.Collections.Generic;
using System.Numerics;

namespace IXDELIA.PriraDex.Business.Fft.Models
{
    /// <summary>
    /// The 1024-point spectrum of the sampled data and its two highest peaks, the values behind
    /// MainPanelModel's MFft, MaxArray and IndexMax.
    /// </summary>
    public static class FftAlgorithm
    {
        public const int PointsCount = 1024;
        private const int Order = 10;
        private const int HalfCount = PointsCount / 2;

        /// <summary>
        /// Radix-2 transform of the first 1024 samples; missing samples count as 0.
        /// </summary>
        public static Complex[] Transform(IList<long> samples)
        {
            var x = new Complex[PointsCount];
            for (var i = 0; i < PointsCount && i < samples.Count; i++)
            {
                x[BitReverse(i)] = samples[i];
            }

            for (var span = 1; span < PointsCount; span *= 2)
            {
                for (var start = 0; start < PointsCount; start += 2 * span)
                {
                    for (var k = 0; k < span; k++)
                    {
                        var t = Complex.FromPolarCoordinates(1, -Math.PI * k / span) * x[start + k + span];
                        x[start + k + span] = x[start + k] - t;
                        x[start + k] += t;
                    }
                }
            }

            return x;
        }

        /// <summary>
        /// The amplitude of bins 0..511 (magnitude / 512); the upper half of a real signal's
        /// spectrum mirrors them and stays 0.
        /// </summary>
        public static long[] Amplitudes(Complex[] spectrum)
        {
            var amplitudes = new long[PointsCount];
            for (var i = 0; i < HalfCount; i++)
            {
                amplitudes[i] = (long) (spectrum[i].Magnitude / HalfCount);
            }

            return amplitudes;
        }

        /// <summary>
        /// Finds the two highest bins of 1..511 in turn and corrects each from its larger neighbour
        /// for a peak falling between bins: maxArray[n, 0] = frequency (Hz), maxArray[n, 1] =
        /// amplitude, indexMax[n] = bin. A found peak and its neighbours are left out of the next
        /// search.
        /// </summary>
        public static void FindPeaks(Complex[] spectrum, int sampleFrequency, long[,] maxArray, int[] indexMax)
        {
            var magnitudes = new double[HalfCount + 1];
            for (var i = 0; i <= HalfCount; i++)
            {
                magnitudes[i] = spectrum[i].Magnitude;
            }

            for (var n = 0; n < 2; n++)
            {
                var index = 1;
                for (var i = 2; i < HalfCount; i++)
                {
                    if (magnitudes[i] > magnitudes[index])
                    {
                        index = i;
                    }
                }

                var peak = magnitudes[index];
                // The DC bin is no neighbour of bin 1.
                var left = index > 1 ? magnitudes[index - 1] : 0;
                var right = magnitudes[index + 1];
                double offset = 0;
                if (peak > 0)
                {
                    offset = left > right ? left / (peak + left) : -right / (peak + right);
                }

                indexMax[n] = index;
                maxArray[n, 0] = (long) Math.Round((index - offset) * sampleFrequency / PointsCount);
                maxArray[n, 1] = (long) (peak / Sinc(offset) / HalfCount);
                magnitudes[index - 1] = magnitudes[index] = magnitudes[index + 1] = 0;
            }
        }

        private static double Sinc(double x)
        {
            return Math.Abs(x) < 1E-12 ? 1 : Math.Sin(Math.PI * x) / (Math.PI * x);
        }

        private static int BitReverse(int value)
        {
            var result = 0;
            for (var bit = 0; bit < Order; bit++)
            {
                result = (result << 1) | ((value >> bit) & 1);
            }

            return result;
        }
    }
}
