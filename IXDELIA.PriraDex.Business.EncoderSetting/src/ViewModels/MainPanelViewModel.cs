/*
 * Panel view model that stores the motor on its model when loaded and has the model read the
 * encoder model, turning the two handled exceptions into error message boxes; the other panel
 * hooks do nothing and closing is never refused.
 */
using System;
using System.IO;
using IXDELIA.PriraDex.Business.EncoderSetting.Models;
using IXDELIA.PriraDex.Business.EncoderSetting.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.EncoderSetting.ViewModels
{
    /// <summary>
    /// Encoder setting panel: reads the motor's encoder type when loaded.
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        public MainPanelModel Model { get; } = new MainPanelModel();

        public int HashCode { get; set; }

        /// <summary>
        /// Async void, so the caller gets control back at the first await and does not wait for the
        /// read to finish.
        /// </summary>
        public async void OnLoaded(Motor motor = null)
        {
            // Stored before the read starts, since the read works from the model; a null motor is
            // stored as given.
            Model.Motor = motor;
            try
            {
                await Model.ReadEncoderModelAsync();
            }
            catch (IOException)
            {
                // Each handled exception shows its own message under the encoder setting title.
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.FailedToReadEncoderModel, Resources.EncoderSetting);
            }
            catch (NotSupportedException)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, Resources.NotSupportedEncoderModel, Resources.EncoderSetting);
            }
        }

        public void OnRender()
        {
        }

        public bool PreviewClose()
        {
            return true;
        }

        public void OnIsActiveChanged(bool isActive)
        {
        }

        public void Dispose()
        {
        }
    }
}
