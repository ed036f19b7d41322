using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using IXDELIA.PriraDex.Advance.ViewModels;
using Xunit;

namespace PriraDex.Tests.Advance
{
    /// <summary>
    /// The FFT page's transform on a sine made here. The page's view model cannot be built under
    /// Mono (its model keeps a WPF colour), so its transform runs on an instance without state: it
    /// uses none.
    /// </summary>
    public class FftTests
    {
        [Fact]
        public void ASineGivesItsPeakAtItsFrequencyBinWithItsAmplitude()
        {
            // 1024 samples at 1000 Hz of a 1000-count sine completing 50 periods: bin 50 (48.8 Hz).
            var samples = Enumerable.Range(0, 1024).Select(i => (long)Math.Round(1000 * Math.Sin(2 * Math.PI * 50 * i / 1024))).ToArray();
            var page = FormatterServices.GetUninitializedObject(typeof(FFTViewModel));
            var fft = typeof(FFTViewModel).GetMethod("fft_1d", BindingFlags.Instance | BindingFlags.NonPublic);

            var bins = (Array)fft.Invoke(page, new object[] { samples, 1024 });

            var magnitudes = Enumerable.Range(0, 512).Select(k => Magnitude(bins.GetValue(k))).ToList();
            Assert.Equal(50, magnitudes.IndexOf(magnitudes.Max()));
            // Scaled by N/2 as the page does, the peak is the sine's amplitude.
            Assert.InRange(magnitudes[50] / 512, 990, 1010);
            Assert.True(magnitudes.Where((m, k) => Math.Abs(k - 50) > 1).All(m => m / 512 < 5));
        }

        private static double Magnitude(object complex)
        {
            var type = complex.GetType();
            var re = (double)type.GetField("Real").GetValue(complex);
            var im = (double)type.GetField("Image").GetValue(complex);
            return Math.Sqrt(re * re + im * im);
        }
    }
}
