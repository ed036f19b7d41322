namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    using System.Threading.Tasks;

    /// <summary>
    /// Adds only an asynchronous alarm check to IModule.
    /// </summary>
    public interface IAlarmModule : IModule
    {
        /// <summary>
        /// Check if the current device had any alarms.
        /// </summary>
        /// <returns>if had alarms returns true, other returns false</returns>
        Task<bool> CheckIfHasAlarmsAsync();
    }
}
