/*
 * Sends one AT command over a BLE serial link: the bound command opens a fresh stream on the
 * inherited port and baud rate, runs the command built from OpText and ParaText, and publishes the
 * reply or error through ATResponse.
 */
using Prism.Commands;
using Prism.Mvvm;
using IXDELIA.PriraDex.Modbus.BLESerial;
using IXDELIA.PriraDex.Modbus.Rtu;
using IXDELIA.PriraDex.Modbus.COM;
using System.IO.Ports;
using System;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Home.ConnectConfig
{
    public class BLESerialConnectConfig : SerialConnectConfig
    {
        public SerialPort Port { get; set; }
        public bool IsOpen { get; set; }
        public ICommand ATCommand { get; set; }

        private ATResponse _response;

        public ATResponse ATResponse
        {
            get { return _response; }
            set
            {
                // SetProperty raises change notification so a bound view shows each new reply.
                this.SetProperty(ref _response, value);
            }
        }
        public string OpText { get; set; }
        public string ParaText { get; set; }

        public BLESerialConnectConfig()
        {
            ATCommand = new DelegateCommand(OnATCommand);
        }


        private void OnATCommand()
        {
            // Clearing first hides the previous reply while this command runs.
            ATResponse = null;
            try
            {
                using (var stream = new BLESerialStream(SelectedCOM, SelectedBaudRate, Parity.None, 8, StopBits.One))
                {
                    // Short timeouts bound how long a silent device blocks the call.
                    stream.ReadTimeout = 200;
                    stream.WriteTimeout = 200;
                    stream.Open();
                    var response = stream.ExecuteATCommand(new ATCommand(OpText, ParaText));
                    ATResponse = response;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including opening the port, becomes a failed response carrying the
                // exception message instead of propagating.
                ATResponse = new ATResponse { Success = false, Value = ex.Message };
            }
        }
    }
}
