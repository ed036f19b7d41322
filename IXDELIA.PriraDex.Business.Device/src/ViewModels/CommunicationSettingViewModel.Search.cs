/*
 * Searches the computer's serial ports for drives on behalf of the communication setting dialog.
 * Search walks the ports in turn. For each one, FindDeviceAsync opens the shared Adapter with the
 * dialog's line settings, reads the drive's servo number and name, and closes the port again, so
 * only one port is open at a time. Each drive found goes into the model together with its port,
 * and the IsSearching flag keeps a second search from starting while one is running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Device.Enumerations;
using IXDELIA.PriraDex.Business.Device.Properties;
using IXDELIA.PriraDex.Global.Shared.Models;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Device.ViewModels
{
    public partial class CommunicationSettingViewModel
    {
        /// <summary>
        /// Serial only: asks each serial port of the computer, with the configured line settings
        /// and slave address, for the drive's number and name, and lists every drive that answers.
        /// StopSearching ends the search after the port being asked.
        /// </summary>
        private async void Search()
        {
            // Search is async void, so callers cannot await it; IsSearching is the only guard
            // against overlapping runs, and a search also does nothing while a connection is in
            // progress.
            if (Model.CommunicationType != CommunicationType.Serial || Model.IsSearching || Model.IsConnecting)
            {
                return;
            }

            Model.IsSearching = true;
            Model.IsStoppingSearch = false;
            Model.SearchTip = string.Empty;
            Model.ClearDevices();
            // Any earlier token source is cancelled before the new one is made, so a loop still
            // holding the old token stops at its next port.
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            try
            {
                foreach (var portName in new Data.Modbus.Modbus().ComputerPorts)
                {
                    // Cancellation is checked only between ports; a port already being asked
                    // finishes its reads first.
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }

                    var device = await FindDeviceAsync(portName);
                    if (device != null)
                    {
                        Model.AddDevice(device, portName);
                    }
                }
            }
            catch (Exception exception)
            {
                // FindDeviceAsync catches its own failures, so an exception here ends the loop,
                // and the drives already added stay listed.
                Logger.Error(exception, "Failed to search drives.");
            }
            finally
            {
                // When exactly one drive is found it is selected, which also sets
                // Configuration.PortName to its port; when two or more are found the user chooses.
                if (Model.Devices.Count == 1)
                {
                    Model.SelectedDevice = Model.Devices[0];
                }

                // An empty result, including a search stopped before any drive answered, shows
                // CannotFindDrivers.
                Model.SearchTip = Model.Devices.Count == 0 ? Resources.CannotFindDrivers : string.Empty;
                Model.IsStoppingSearch = false;
                Model.IsSearching = false;
            }
        }

        /// <returns>The drive answering on the port, or null when none does.</returns>
        private async Task<Global.Shared.Models.Device> FindDeviceAsync(string portName)
        {
            // Each port gets a fresh configuration that copies the dialog's line settings, so
            // Model.Configuration stays untouched until a drive is selected.
            var configuration = new Configuration
            {
                PortName = portName,
                BaudRate = Model.Configuration.BaudRate,
                Parity = Model.Configuration.Parity,
                DataBits = Model.Configuration.DataBits,
                StopBits = Model.Configuration.StopBits,
                SlaveAddress = Model.Configuration.SlaveAddress
            };
            try
            {
                Adapter.SetConfiguration(configuration);
                Adapter.Open();
                // The number is read before the name, each awaited; if Open or either read fails,
                // the port counts as having no drive.
                var device = new Global.Shared.Models.Device
                {
                    ServoNumber = await GetServoNumber(),
                    SlaveAddress = configuration.SlaveAddress
                };
                device.ServoName = await GetServoName();
                return device;
            }
            catch (Exception exception)
            {
                Logger.Info(exception, $"No drive answers on {configuration}.");
                return null;
            }
            finally
            {
                // Close runs even when Open failed, and any failure of Close is only logged, so it
                // does not replace the returned result.
                try
                {
                    Adapter.Close();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, $"Failed to close {portName}.");
                }
            }
        }
    }
}
