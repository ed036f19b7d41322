using System.Collections.Generic;

namespace IXDELIA.PriraDex.Models.OfflineServos
{
    /// <summary>
    /// The drive models an offline servo can be made of, by series, sub-series and STO variant.
    /// </summary>
    public interface IOfflineServoManager
    {
        List<OfflineServoConfig> Configs { get; }
    }
}
