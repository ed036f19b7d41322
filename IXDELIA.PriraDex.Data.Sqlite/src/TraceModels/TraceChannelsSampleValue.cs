namespace IXDELIA.PriraDex.Data.Sqlite.TraceModels
{
    using System;

    /// <summary>
    /// One recorded trace point: the value of each of the four channels and when it was sampled
    /// (GenarateTime holds GenerateDateTime's ticks, the key the reads go by).
    /// </summary>
    public class TraceChannelsSampleValue
    {
        public double Channel1Data { get; set; }

        public double Channel2Data { get; set; }

        public double Channel3Data { get; set; }

        public double Channel4Data { get; set; }

        public DateTime GenerateDateTime { get; set; }

        public long GenarateTime { get; set; }
    }
}
