using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Homing.Models;
using IXDELIA.PriraDex.Business.Homing.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.Toolkit.UserControls.Wizard;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Homing.ViewModels
{
    /// <summary>
    /// Homing speeds and error pulses (Pn685, Pn686, Pn690, Pn691): read from the motor's axis when
    /// the page loads, written when the wizard confirms.
    /// </summary>
    public class HomingControlStep2ViewModel : IViewModel, IWizardPageViewModel
    {
        public HomingControlStep2Model Model { get; } = new HomingControlStep2Model();

        public async void OnLoaded(Motor motor = null)
        {
            Model.Motor = motor;
            try
            {
                await Model.InitializeParametersAsync();
                await Model.ReadParametersAsync();
            }
            catch (DataException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Critical, Resources.DatabaseError, Resources.Homing);
            }
            catch (IOException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Critical, Resources.FailedToReadParameters, Resources.Homing);
            }
        }

        public Task PreviewCancelAsync()
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// A failed write is shown and rethrown, so the wizard stays open.
        /// </summary>
        public async Task PreviewConfirmAsync()
        {
            try
            {
                await Model.WriteParametersAsync();
            }
            catch (Exception)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Critical, Resources.FailedToWriteParameters, Resources.Homing);
                throw;
            }
        }

        public void Dispose()
        {
        }
    }
}
