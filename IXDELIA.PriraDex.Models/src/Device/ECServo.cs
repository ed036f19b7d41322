/*
 * Servo model for an EtherCAT drive. ConnectAsync marks the device connected with common authority
 * and a fixed servo number, then runs the base connect. After that it keeps only EtherCAT command
 * types in the configured command list and takes the axis count from the motor configuration.
 * ExistAsync always reports the device as present, after setting its display name and the fixed
 * text that GetDspVersionAsync returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Device
{
    public class ECServo : Servo
    {
        public ECServo(ServoConfigProvider servoConfigProvider) : base(servoConfigProvider)
        {
        }
        #region Tmp

        public override Task Download(int pnNumber, int value)
        {
            return Task.FromResult(0);
        }

        public override async Task<bool> ExistAsync()
        {
            Name = "EC Servo";

            DspVersion = await GetDspVersionAsync();
            return true;
        }

        public override Task<string> GetDspVersionAsync()
        {
            return Task.FromResult("DSP Version");
        }

        public override Task<int> Upload(Parameter parameter)
        {
            return Task.FromResult(0);
        }

        public override Task Download(int pnNumber, int value, IAxis axis)
        {
            return Task.FromResult(0);
        }

        public override Task<int> Upload(Parameter parameter, IAxis axis)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Range reads, and so the sampling buffer, are not offered over EtherCAT.
        /// </summary>
        public override Task<IList<int>> GetSamplingData(int totalLength, int sectionLength, IProgress<double> progress)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// The inherited communication service is reconnected, and the method returns true without
        /// checking whether that reconnect worked.
        /// </summary>
        public override bool Reconnect()
        {
            _communicateService.Reconnect();
            return true;
        }

        public override bool CanServoOn
        {
            get
            {
                // Servo-on is allowed only when there is no alarm (ID 0), main power is connected,
                // and the state machine is in Ready_And_Switch_On or Switch_On_Disable.
                return CurrentAlarmID == 0 && ConnectedMainPower && StatusMachine != ServoStatusMachine.STO_Active_Deal && (StatusMachine == ServoStatusMachine.Ready_And_Switch_On || StatusMachine == ServoStatusMachine.Switch_On_Disable);
            }
        }

        public override async Task ConnectAsync()
        {
            Status = ServoStatus.Connected;
            CurrentAuthority = Authority.Common;
            // Status, authority and servo number are set before awaiting the base connect, so
            // anything the base reads from them already holds these values.
            ServoNumber = new ServoNumber(2, 0, 0);
            await base.ConnectAsync();
            // This runs after the base connect and builds a new list that keeps only the commands
            // ServoCommand.IsGenericType matches against the open ECCommand<> type.
            ServoConfig.Commands = ServoConfig.Commands.Where(c => ServoCommand.IsGenericType(typeof(ECCommand<>), c)).ToList();
            // The count is cast to int, so there is one axis per motor configuration entry.
            AxisCount = (int)ServoConfig.MotorConfiguration.Count;
        }
    }
}
