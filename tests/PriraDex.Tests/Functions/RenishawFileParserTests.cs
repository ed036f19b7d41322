/*
 * Writes laser calibration text to a temporary file, runs RenishawFileParser.ReadFile on it and
 * checks its four outputs. These are the target count, the first target and the spacing in
 * ten-thousandths, and the first run's deviations with their signs flipped. One sample is reused
 * with small edits to cover a missing section, an unreadable count, a comma-decimal culture and a
 * single target.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using IXDELIA.PriraDex.Functions.Common;
using Xunit;

namespace PriraDex.Tests.Functions
{
    /// <summary>
    /// The laser calibration files the compensation pages load, written here.
    /// </summary>
    public class RenishawFileParserTests
    {
        /// <summary>
        /// Three targets are declared but four are listed, and run 2 repeats target 1, so both
        /// extras check what the parser drops. Targets 0.5 and 1.0 give a start of 0.5 × 10000 =
        /// 5000 and a spacing of (1.0 − 0.5) × 10000 = 5000.
        /// </summary>
        private const string Measured =
            "HEADER::\r\nTarget-count: 3\r\n" +
            "TARGET DATA::\r\nTargets :\r\n0.5 1.0\r\n1.5\r\n2.0\r\n" +
            "RUNS::\r\nRun Target Data:\r\n1 1 0.5 0.0012\r\n2 1 0.5 0.0500\r\n1 2 1.0 -0.0021\r\n1 3 1.5 0.01234\r\n1 4 2.0 0.9\r\n" +
            "DEVIATIONS::\r\nEOF::\r\n";

        /// <summary>
        /// Each call gets its own temp file and deletes it in finally, so a throwing parser leaves
        /// no file behind.
        /// </summary>
        private static (int, double, double, List<double>) Read(string text)
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, text);
                new RenishawFileParser().ReadFile(file, out var targets, out var interval, out var start, out var runs);
                return (targets, interval, start, runs);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReadsTheTargetsInTenThousandthsAndTheFirstRunsDeviationsReversed()
        {
            // Run 1's deviations 0.0012, −0.0021 and 0.01234 come back negated at three decimals:
            // −0.001, 0.002, −0.012.
            var (targets, interval, start, runs) = Read(Measured);

            Assert.Equal(3, targets);
            Assert.Equal(5000, interval, 6);
            Assert.Equal(5000, start, 6);
            // Run 2 and the targets past the count are left out.
            Assert.Equal(new[] { -0.001, 0.002, -0.012 }, runs);
        }

        [Theory]
        [InlineData("EOF::\r\n", "", 0)]                                // a section missing
        [InlineData("Target-count: 3\r\n", "Target-count: x\r\n", -1)]  // a count that is no number
        public void AFileItCannotReadGivesNoRuns(string replaced, string by, int expectedTargets)
        {
            var (targets, interval, start, runs) = Read(Measured.Replace(replaced, by));

            Assert.Equal(expectedTargets, targets);
            // Either failure leaves the spacing and start at zero and the runs null; only the
            // count differs, 0 for a missing section and −1 for an unreadable count.
            Assert.Equal((0.0, 0.0), (interval, start));
            Assert.Null(runs);
        }

        [Fact]
        public void ReadsDotDecimalsUnderACommaDecimalCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE a comma is the decimal separator, so matching results show the parser
            // reads the file's dots whatever the thread culture; finally restores the caller's
            // culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var (targets, interval, start, runs) = Read(Measured);

                Assert.Equal(3, targets);
                Assert.Equal((5000.0, 5000.0), (interval, start));
                Assert.Equal(new[] { -0.001, 0.002, -0.012 }, runs);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AFileOfOneTargetGivesNoSpacingAndNoRuns()
        {
            // With one target there is no second position to take a spacing from, and the parser
            // gives zeros and no runs while still reporting the count.
            var (targets, interval, start, runs) = Read(Measured.Replace("Target-count: 3", "Target-count: 1"));

            Assert.Equal(1, targets);
            Assert.Equal((0.0, 0.0), (interval, start));
            Assert.Null(runs);
        }
    }
}
