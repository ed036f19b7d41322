/*
 * Series kinds numbered from 0: gain, phase, cutoff-frequency point.
 */
namespace IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures
{
    public enum SeriesDataType
    {
        Gain=0,
        Phase=1,
        CutoffFrequencyPoint=2
    }
}
