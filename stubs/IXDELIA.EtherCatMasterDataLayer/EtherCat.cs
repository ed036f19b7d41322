// Stand-in for the maker's EtherCAT data layer IXDELIA.EtherCatMasterDataLayer, which cannot be
// had. A device stand-in: with no EtherCAT adapter driver here the scan finds no slave and no SDO
// transfer succeeds, so the project's no-slave path runs. Only the members the project calls are here.
using IXDELIA.EtherCatMasterDataLayer.ECDataStruct;

namespace IXDELIA.EtherCatMasterDataLayer.ECDataStruct
{
    /// <summary>Identifies one slave found by <see cref="EtherCat.EC_GetSlavesAtOnce"/>.</summary>
    public class SlaveInfo
    {
    }
}

namespace IXDELIA.EtherCatMasterDataLayer
{
    /// <summary>EtherCAT master: slave scan and expedited SDO transfers.</summary>
    public class EtherCat
    {
        /// <summary>Scans the bus for slaves; none here.</summary>
        public SlaveInfo[] EC_GetSlavesAtOnce()
        {
            return new SlaveInfo[0];
        }

        /// <summary>Reads <paramref name="byteCount"/> bytes of object index:subIndex; false, with an empty value, when the slave does not answer.</summary>
        public bool EC_SDO_ExpeditedUpload(SlaveInfo slave, string index, string subIndex, uint byteCount, out string value)
        {
            value = string.Empty;
            return false;
        }

        /// <summary>Writes <paramref name="value"/> to object index:subIndex; false when the slave does not answer.</summary>
        public bool EC_SDO_ExpeditedDownload(SlaveInfo slave, string index, string subIndex, uint byteCount, string value)
        {
            return false;
        }
    }
}
