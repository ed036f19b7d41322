using System.ComponentModel;

namespace IXDELIA.PriraDex.Business.MechanicalFeatures.Models
{
    /// <summary>
    /// The ways the mechanical features are analysed; each description is the resource key of the
    /// mode's display name.
    /// </summary>
    public enum MechanicalFeaturesMode
    {
        [Description("VelocityClosedLoop")]
        VelocityClosedLoop = 0,

        [Description("HorizontalTorqueVelocity")]
        HorizontalTorqueVelocity = 1
    }
}
