/*
 * Mutable value structs with public fields. Maxmin keeps maximum and minimum amplitude and phase,
 * and any field left unset stays 0.
 */
namespace IXDELIA.PriraDex.Advance.DataModels.MechanicalFeatures
{
    /// <summary>
    /// 机械特性截止频率点(增益，相位，截止频率)
    /// </summary>
    public struct CutoffPoint
    {
        public double CutFres;
        public double CutMag;
        public double CutPha;
    }

    public struct Maxmin
    {
        public double MaxAmp;
        public double MaxPha;
        public double MinAmp;
        public double MinPha;
    }
}
