using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Alarm.ViewModels
{
    /// <summary>
    /// The alarm panel's view model: the tabs' data context, handed to the clear commands.
    /// </summary>
    public class MainPanelViewModel : IViewModel
    {
        public void OnLoaded(Motor motor = null)
        {
        }

        public void Dispose()
        {
        }
    }
}
