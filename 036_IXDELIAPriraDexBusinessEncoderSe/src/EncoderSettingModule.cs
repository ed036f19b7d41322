using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.EncoderSetting
{
    /// <summary>
    /// Marks this assembly as a module; it has no members of its own.
    /// </summary>
    public class EncoderSettingModule : IModule
    {
    }
}
