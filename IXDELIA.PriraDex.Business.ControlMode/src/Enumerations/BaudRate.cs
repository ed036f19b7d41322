/*
 * Lists the selectable communication rates. Members take values 0 to 5 in order, and each label
 * shows that index and the speed.
 */
using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.ControlMode.Enumerations
{
    public enum BaudRate
    {
        [LocalizableEnumName("[0] 50Kbps")] Zero,

        [LocalizableEnumName("[1] 100Kbps")] First,

        [LocalizableEnumName("[2] 125Kbps")] Second,

        [LocalizableEnumName("[3] 250Kbps")] Third,

        [LocalizableEnumName("[4] 500Kbps")] Fourth,

        [LocalizableEnumName("[5] 1Mbps")] Fifth
    }
}
