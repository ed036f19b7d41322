/*
 * Drives a servo over a USB link: connecting reads the DSP and CPLD versions and the series
 * number, keeps only USB-typed commands, builds the motors and, when multi-axis support is on,
 * loads a parameter list for each axis. 32-bit parameters are stored as two 16-bit registers from
 * 496 + 2 × Pn. Status reads decode power, state-machine and overrun bits for each axis. Polling
 * starts only after newMMTimerAndConfig, which reads the status register every 50 ms. Dispose
 * stops that timer and disposes the communication service.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Communicate;
using NLog;
using System.Timers;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Data.Usb;
using Prism.Ioc;
using CommonServiceLocator;

namespace IXDELIA.PriraDex.Models.Device
{
    public class USBServo : Servo
    {
        /// <summary>
        /// Null until newMMTimerAndConfig runs, and reset to null by Dispose.
        /// </summary>
        private MillisecondTimer _mmTimer;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public USBServo(ServoConfigProvider servoConfigProvider) : base(servoConfigProvider)
        {
        }

        /// <summary>
        /// Runs as async void from the timer; QueryServoRunStatus2 swallows its own exceptions, so
        /// none escape this handler.
        /// </summary>
        private async void mmTimer_Tick(object sender, EventArgs e)
        {
            await QueryServoRunStatus2();
        }

        public override async Task ConnectAsync()
        {
            DspVersion = await GetDspVersionAsync();
            CpldVersion = await GetCpldVersionAsync();
            Status = ServoStatus.Connected;
            CurrentAuthority = Authority.Common;
            CurrentAlarmID = -1;
            ServoNumber = await GetServoSeriesNumberAsync();
            await base.ConnectAsync();
            // Runs after base.ConnectAsync and keeps only commands whose type is built on the open
            // generic USBCommand<>.
            this.ServoConfig.Commands = this.ServoConfig.Commands.Where(
                    c => ServoCommand.IsGenericType(typeof(USBCommand<>), c)).ToList();
            // AxisCount has to be set from the motor configuration before CreateMotors builds the
            // motors.
            AxisCount = (int)ServoConfig.MotorConfiguration.Count;

            await CreateMotors();
            await ReadAxisState();
            
            if (SupportMultiAxies)
            {
                var parameterList = new List<Parameter>();
                // The helper is resolved again for each motor, and each copy is tagged with that
                // motor's AxisNumber. For example, motors with axes 1 and 2 give the same
                // parameters twice, once with AxisNo 1 and once with AxisNo 2. Motors must be
                // castable to IList<IMotor>.
                for (int i = 0; i < this.Motors.Count(); i++)
                {
                    var paramers = await ServiceLocator.Current.GetInstance<IContainerProvider>()
                       .Resolve<IDataSource<Parameter>>().GetHelper(this.ServoNumber.ToString(), this);
                    paramers.ForEach(s => s.AxisNo = (int)(this.Motors as IList<IMotor>)[i].AxisNumber);
                    parameterList.AddRange(paramers);
                }
                this.Parameters = parameterList;
            }
        }

        private async Task ReadAxisState()
        {
            // Sets Status to Connected again without reading anything from the device.
            await Task.Run(() => { return Status = ServoStatus.Connected; });
        }

        public override async Task Download(int pnNumber, int value)
        {
            // The low 16 bits go to register 496 + 2·Pn and the high 16 bits go to the next one.
            // For Pn 3 and value 0x12345, register 502 gets 0x2345 and 503 gets 0x0001. For -1,
            // both get 0xFFFF because the shift is done on an unsigned value.
            await WriteAsync((uint)(496 + pnNumber * 2), value & 0xFFFF);
            await WriteAsync((uint)(496 + pnNumber * 2 + 1), (int)((uint)(value & -65536) >> 16));
        }

        /// <summary>
        /// Returns true only when a non-empty Name is known. Name and DSP version are read only
        /// while Name is blank. The inner handlers log and rethrow, and the outer catch turns any
        /// failure into false.
        /// </summary>
        public override async Task<bool> ExistAsync()
        {
            try
            {
                await QueryServoRunStatusAsync();
                if (string.IsNullOrWhiteSpace(Name))
                {
                    try
                    {
                        // The device string can carry NUL padding, which is removed so that the
                        // emptiness checks below work.
                        Name = (await GetNameAsync()).Replace("\0", "");
                    }
                    catch
                    {
                        _logger.Error("GetNameAsync occurs an exception!");
                        throw;
                    }

                    try
                    {
                        DspVersion = await GetDspVersionAsync();
                    }
                    catch
                    {
                        _logger.Error("GetDspVersionAsync occurs an exception!");
                        throw;
                    }
                    
                }

                if (String.IsNullOrEmpty(Name))
                {
                    _logger.Error("ExistAsync String.IsNullOrEmpty(Name)!");
                }
                return !String.IsNullOrEmpty(Name);
            }
            catch (Exception )
            {
                _logger.Error("ExistAsync occurs an exception!");
                return false;
            }
        }

        /// <summary>
        /// Writes the section length once, then sets the buffer offset for each section and waits
        /// for the data. sectionLength must be positive, or the loop never advances. For total 1000
        /// and section 400, offsets 0, 400 and 800 are read.
        /// </summary>
        public override async Task<IList<int>> GetSamplingData(int totalLength, int sectionLength, IProgress<double> progress)
        {
            int loadedLength = 0;
            List<int> data = new List<int>();
            await WriteAsync(CommandKey.Sampling_SectionLength, sectionLength);
            await Task.Run(async () =>
            {
                for (int i = 0; i < totalLength; i += sectionLength)
                {
                    await WriteAsync(CommandKey.Sampling_BufferOffset, i);
                    // Each section gets its own 4-second window. The Elapsed handler only sets a
                    // flag, and the polling loop below turns it into a TimeoutException.
                    using (var timer = new Timer(4000))
                    {
                        bool timedOut = false;
                        timer.Start();
                        timer.Elapsed += (o, e) => { timer.Close(); timedOut = true; };
                        int avaiableLength = 0;
                        // Keeps polling until the data count reaches at least sectionLength.
                        while (avaiableLength < sectionLength || ((totalLength - loadedLength) < sectionLength && avaiableLength < totalLength - loadedLength))
                        {
                            if (timedOut)
                            {
                                throw new TimeoutException("Reading sampling buffer timed out!");
                            }
                            avaiableLength = await ReadAsync(CommandKey.Sampling_ReturnDataCount);
                        }
                    }
                    data.AddRange(await ReadRangeAsync(CommandKey.Sampling_ReadBuffer, (uint)sectionLength));
                    loadedLength = data.Count;
                    // Reports a fraction of loaded words to totalLength, for example 400/1000 =
                    // 0.4 after the first section.
                    progress.Report((double)1 * loadedLength / totalLength);
                }
            });
            return data;
        }

        public override async Task<int> Upload(Parameter paramter)
        {
            var data = new int[2];
            data = (await ReadRangeAsync((uint)paramter.Address, 2)).ToArray();

            // Uses the same layout as Download, with data[1] as the high word. [0x2345, 0x0001]
            // gives 0x12345.
            return (int)((data[1] << 16) + data[0]);
        }

        protected async Task<string> GetNameAsync()
        {
            // Reads 20 units starting at the name address; ExistAsync strips trailing NULs.
            return await _communicateService.ReadStringAsync(USBConstantValues.Device_ServoNameStartAddress, 20);
        }

        protected async Task QueryServoRunStatusAsync()
        {
            try
            {
                // Bit 5 gives main power, bits 11–14 give the state machine and bits 0–1 give
                // overrun. For 0x1823, power is on, the state is 3 and overrun is 3. The
                // servo-level fields are overwritten on each pass, so they end up holding the last
                // axis's values.
                foreach (var axis in this.Motors)
                {
                    int value = await this.MultiAxisProvider.ReadAsync(USBConstantValues.Device_ServoStatusAddress, axis.AxisInfo);

                    this.ConnectedMainPower = ((value >> 5) & 1) == 1;
                    int ST_MainState = value >> 11 & 15;
                    this.StatusMachine = (ServoStatusMachine)ST_MainState;
                    axis.AxisInfo.StatusMachine = (ServoStatusMachine)ST_MainState;
                    int num = value & 3;
                    this.OverrunSignal = (OverrunSignal)num;
                    axis.AxisInfo.OverrunSignal = (OverrunSignal)num;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("QueryServoRunStatusAsync occurs an exception!" + ex.Message);
                // Stops the periodic poll before rethrowing, so a broken link is not polled again.
                this._mmTimer.Stop();
                throw;
            }
        }

        /// <summary>
        /// Reads the status register and discards the value. All errors are swallowed, so the timer
        /// tick can never fault.
        /// </summary>
        protected async Task QueryServoRunStatus2()
        {
            try
            {
                await _communicateService.ReadAsync(USBConstantValues.Device_ServoStatusAddress);
            }
            catch (Exception )
            {
            }
        }

        protected async Task<ServoNumber> GetServoSeriesNumberAsync()
        {
            int series = await _communicateService.ReadAsync(USBConstantValues.Device_DriveSeriesAddress);
            int subSeries = await _communicateService.ReadAsync(USBConstantValues.Device_DriveSubSeriesAddress);
            int detail = await _communicateService.ReadAsync(USBConstantValues.Device_TableVersionAddress);
            // ConnectAsync uses the ToString of this ServoNumber as the key for the parameter
            // helper.
            return new ServoNumber(series, subSeries, detail);
        }

        public override async Task<string> GetDspVersionAsync()
        {
            int version = await _communicateService.ReadAsync(47);
            // Formats register 47 as hex, pads it to four digits and inserts "B" at index 3. For
            // example, 0x1234 becomes "V123B4".
            return "V" + String.Format("{0:x}", version).PadLeft(4, '0').Insert(3, "B");
        }

        public override bool Reconnect()
        {
            _communicateService.Reconnect();
            // Reports success no matter what the communication service did.
            return true;
        }

        public override bool CanServoOn
        {
            get
            {
                // Stays false while CurrentAlarmID holds the -1 set by ConnectAsync. It also needs
                // main power and one of the two listed switch-on states.
                return CurrentAlarmID == 0
                    && ConnectedMainPower
                    && StatusMachine != ServoStatusMachine.STO_Active_Deal
                    && (StatusMachine == ServoStatusMachine.Ready_And_Switch_On || StatusMachine == ServoStatusMachine.Switch_On_Disable);
            }
        }

        public override void Dispose()
        {
            // The null check lets Dispose run even if polling was never started. The Tick handler
            // is removed before Stop, so no further poll is queued.
            if (_mmTimer != null)
            {
                this._mmTimer.Tick -= new EventHandler(this.mmTimer_Tick);
                this._mmTimer.Stop();
                this._mmTimer.Dispose();
                this._mmTimer = null;
            }
            this.Status = ServoStatus.None;
            _communicateService.Dispose();
        }

        public void newMMTimerAndConfig()
        {
            // This call is required for periodic polling to start, because ConnectAsync does not
            // create the timer.
            this._mmTimer = new MillisecondTimer();
            // A 50 ms interval polls register Device_ServoStatusAddress about 20 times a second.
            this._mmTimer.Interval = 50;
            this._mmTimer.Tick += new EventHandler(this.mmTimer_Tick);
            this._mmTimer.Start();
        }

        public override async Task Download(int pnNumber, int value, IAxis axis)
        {
            // Same register split as the single-axis Download, but addressed to the given axis.
            await WriteAsync((uint)(496 + pnNumber * 2), value & 0xFFFF, axis);
            await WriteAsync((uint)(496 + pnNumber * 2 + 1), (int)((uint)(value & -65536) >> 16), axis);
        }

        public override async Task<int> Upload(Parameter parameter, IAxis axis)
        {
            var data = new int[2];
            // Reads the two words from the given axis; the combination is the same as in the other
            // Upload.
            data = (await ReadRangeAsync((uint)parameter.Address, 2, axis)).ToArray();

            return (int)((data[1] << 16) + data[0]);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            USBServo otherServo = obj as USBServo;
            if (otherServo == null) return false;
            
            // Two servos are equal only when their Name strings are equal, so any two USBServo
            // objects with the same name compare equal.
            return otherServo.Name.ToString() == this.Name.ToString();
        }
    }
}
