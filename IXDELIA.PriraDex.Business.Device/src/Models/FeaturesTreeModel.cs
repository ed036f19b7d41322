using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Device.Models
{
    /// <summary>
    /// The features of the drive in use.
    /// </summary>
    public class FeaturesTreeModel
    {
        public ServoFeatures ServoFeatures { get; set; }
    }
}
