/*
 * Lists the bus options, with display names looked up in Resources by key. NoBus is 0 and CanOpen
 * is 3, which MainPanelModel tests on selection.
 */
using IXDELIA.PriraDex.Business.ControlMode.Properties;
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.ControlMode.Enumerations
{
    public enum BusType
    {
        [LocalizableEnumName(typeof(Resources), "NoBus")] NoBus,

        [LocalizableEnumName(typeof(Resources), "ProfiBusDpV0V1")]
        ProfiBusDpV0V1,

        [LocalizableEnumName(typeof(Resources), "ProfiBusDpV2")] ProfiBusDpV2,

        [LocalizableEnumName(typeof(Resources), "CanOpen")] CanOpen,

        [LocalizableEnumName(typeof(Resources), "EtherCat")] EtherCat
    }
}
