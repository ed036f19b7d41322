using System;
using IXDELIA.PriraDex.Business.Fft.Models;
using Xunit;

namespace PriraDex.Tests.V3Screens
{
    public class FftAlgorithmTests
    {
        /// <summary>
        /// 1000 samples and 24 zeros, as the FFT panel reads them: 1000 sin(100 Hz) + 400 sin(300 Hz)
        /// at 1000 Hz. Neither tone falls on a bin (bins are 1000/1024 Hz apart).
        /// </summary>
        [Fact]
        public void FindsTheFrequencyAndAmplitudeOfBothTonesOfAKnownSignal()
        {
            const int sampleFrequency = 1000;
            var samples = new long[FftAlgorithm.PointsCount];
            for (var i = 0; i < 1000; i++)
            {
                samples[i] = (long) Math.Round(1000 * Math.Sin(2 * Math.PI * 100 * i / sampleFrequency) +
                                               400 * Math.Sin(2 * Math.PI * 300 * i / sampleFrequency));
            }

            var spectrum = FftAlgorithm.Transform(samples);
            var amplitudes = FftAlgorithm.Amplitudes(spectrum);
            var maxArray = new long[2, 2];
            var indexMax = new int[2];
            FftAlgorithm.FindPeaks(spectrum, sampleFrequency, maxArray, indexMax);

            Assert.Equal(new[] { 102, 307 }, indexMax);
            Assert.Equal(100, maxArray[0, 0]);
            Assert.Equal(300, maxArray[1, 0]);
            Assert.InRange(maxArray[0, 1], 970, 1010);
            Assert.InRange(maxArray[1, 1], 385, 405);
            // The raw bin lies below the corrected peak; the upper half of the spectrum is not kept.
            Assert.InRange(amplitudes[102], 600, 969);
            Assert.Equal(0, amplitudes[FftAlgorithm.PointsCount / 2 + 100]);
        }
    }
}
