/*
 * Wraps one servo drive behind IServo and turns its reads and writes into calls on a communication
 * service. ServoFactory hands that service in through InitialCommunicate, and ConnectAsync then
 * loads the configuration and the parameter tables keyed by ServoNumber. The CommandKey overloads
 * look their command up in ServoConfig.Commands, so ConnectAsync must run before them, and every
 * read and write needs the service set. The per-axis overloads shift each address through
 * AxisOffsetProvider. The Status and ConnectedMainPower setters raise PropertyChanged and copy
 * their value into the AxisInfo of each motor in Motors, which CreateMotors builds from names read
 * off the device.
 */
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models.Address;

using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;

using CommonServiceLocator;
using Prism.Ioc;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Communicate;
using System.Reflection;
using System.Xml.Serialization;
using NLog;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Address-based command taken by the obsolete overloads; the methods here read only its
    /// Address, and the per-axis overloads pass that address through the axis offset before use.
    /// </summary>
    public class OldServoCommand
    {
        public UInt32 Address { get; set; }
        public UInt32? BitNumber { get; set; }
        public Boolean NeedOffset { get; set; }
        public DataType DataType { get; set; }
    }

    public abstract class Servo : IServo
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        protected readonly ServoConfigProvider _servoConfigProvider;
        protected readonly IContainerProvider _containerProvider;

        /// <summary>
        /// Null until InitialCommunicate assigns it, which ServoFactory.Create does for Servo
        /// instances; each read, write and Dispose goes through this service.
        /// </summary>
        protected ICommunicateService _communicateService=null;

        private int _axisCount;
        private bool _connectedMainPower;
        private int _currentAlarmID;
        private string _dspVersion;
        private bool _isServoOn;
        private ServoStatus _status;
        /// <summary>
        /// Starts as Idle; both StartCheckStopReturnAsync overloads treat STO_Active_Deal as a
        /// reason to send the stop command and throw.
        /// </summary>
        private ServoStatusMachine statusMachine=ServoStatusMachine.Idle;
        private OverrunSignal overrunSignal;

        public ModbusAddress Address { get; set; }
        /// <summary>
        /// Stamped with the local clock each time CurrentAlarmID is assigned, including when the
        /// same ID or 0 is assigned again.
        /// </summary>
        public DateTime AlarmDateTime { get; private set; }
        /// <summary>
        /// AlarmParameters, IOParameters, MonitorParameters, OscilloscopeParameters, Parameters and
        /// PinParameters stay null until ConnectAsync loads them.
        /// </summary>
        public List<AlarmParameter> AlarmParameters { get; private set; }
        public int AxisCount { get => _axisCount; protected set => _axisCount = value; }
        public bool ConnectedMainPower
        {
            get => _connectedMainPower;
            protected set
            {
                _connectedMainPower = value;
                OnPropertyChanged();

                // Copies the flag into the AxisInfo of each motor present now, so motors that
                // CreateMotors adds later are not set by this setter until the next assignment.
                foreach (var c in Motors)
                {
                    c.AxisInfo.ConnectedMainPower= value;
                }
            }
        }
        public string CpldVersion { get; set; }
        public int CurrentAlarmID
        {
            get => _currentAlarmID;
            set
            {
                _currentAlarmID = value;
                OnPropertyChanged();
                AlarmDateTime = DateTime.Now;
            }
        }
        public Authority CurrentAuthority { get; set; }
        public string DspVersion
        {
            get => _dspVersion;
            set
            {
                _dspVersion = value;
                OnPropertyChanged();
            }
        }
        public List<IOParameter> IOParameters { get; private set; }
        /// <summary>
        /// Changed only by ExecuteSampling, which holds it true while its callback runs.
        /// </summary>
        public Boolean IsSampling { get; private set; }
        public List<MonitorParameter> MonitorParameters { get; private set; }
        public string Name { get; set; }
        public List<OscilloscopeParameter> OscilloscopeParameters { get; private set; }
        public List<Parameter> Parameters { get; protected set; }
        public List<PinParameter> PinParameters { get; protected set; }
        public ServoConfig ServoConfig { get; protected set; }
        public virtual ServoNumber ServoNumber { get; protected set; }
        public int SlaveAddress { get; set; }
        public ServoStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                OnPropertyChanged();

                // Notifies listeners on the servo first, then pushes the same status into the
                // AxisInfo of each motor.
                foreach (var c in Motors)
                {
                    c.AxisInfo.Status = value;
                }
            }
        }
        public ServoStatusMachine StatusMachine
        {
            get => statusMachine;
            protected set
            {
                statusMachine = value;
                OnPropertyChanged();
            }
        }
        // motor information of the servo
        public IEnumerable<IMotor> Motors { get; } = new ObservableCollection<IMotor>();

        /// <summary>
        /// Offset strategy used by the per-axis reads and writes; subclasses override this property
        /// to change how an axis shifts an address.
        /// </summary>
        public virtual IAxisOffsetProvider AxisOffsetProvider { get; protected set; } = new DefaultAxisOffsetProvider();

        /// <summary>
        /// The container comes from the global ServiceLocator, so one must be configured before any
        /// Servo is constructed; CurrentAuthority takes the page authority as it is at
        /// construction.
        /// </summary>
        public Servo(ServoConfigProvider servoConfigProvider)
        {
            _containerProvider = ServiceLocator.Current.GetInstance<IContainerProvider>();
            _servoConfigProvider = servoConfigProvider;
            IsSampling = false;

            CurrentAuthority = GlobalVariables.CurrentPageAuthority;
        }
        /// <summary>
        /// Loads the configuration first and then each table in turn, all keyed by the text of
        /// ServoNumber; Parameters comes from the container's IDataSource, which is also given this
        /// servo. An exception at any step propagates and leaves the later tables unset.
        /// </summary>
        public virtual async Task ConnectAsync()
        {
            ServoConfig = _servoConfigProvider.GetServoConfiguration(ServoNumber.ToString());
            AlarmParameters = await DataService.GetItemsAsync<AlarmParameter>(ServoNumber.ToString());
            IOParameters = await DataService.GetItemsAsync<IOParameter>(ServoNumber.ToString());
            MonitorParameters = await DataService.GetItemsAsync<MonitorParameter>(ServoNumber.ToString());
            OscilloscopeParameters = await DataService.GetItemsAsync<OscilloscopeParameter>(ServoNumber.ToString());

            Parameters = await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(ServoNumber.ToString(), this);

            PinParameters = await DataService.GetItemsAsync<PinParameter>(ServoNumber.ToString());
        }

        /// <summary>
        /// Sets Status to None first, which also reaches each motor's AxisInfo, then disposes the
        /// communication service.
        /// </summary>
        public virtual void Dispose()
        {
            Status = ServoStatus.None;
            _communicateService.Dispose();
        }
        /// <summary>
        /// Reads register 0x30, writes it in hex padded to four digits and inserts a B after the
        /// third digit: 0x1234 gives "1234", then "123B4", then "V123B4", and 0x12 gives "V001B2".
        /// Any exception during the read gives "??".
        /// </summary>
        public async Task<string> GetCpldVersionAsync()
        {
            try
            {
                int valueContainer = await this._communicateService.ReadAsync(0x30u);
                string sp = string.Format("{0:X}", valueContainer);
                return "V" + sp.PadLeft(4, '0').Insert(3, "B");
            }
            catch
            {
                return "??";
            }

        }

        /// <summary>
        /// Uses the raw address with no axis offset and no ServoConfig lookup.
        /// </summary>
        [Obsolete("Use ReadAsync(CommandKey commandKey) instead")]
        public virtual async Task<int> ReadAsync(UInt32 address)
        {
            return await this._communicateService.ReadAsync(address);
        }
        [Obsolete("Use ReadAsync(CommandKey commandKey) instead")]
        public virtual async Task<int> ReadAsync(OldServoCommand servoCommand)
        {
            var outValue = await this._communicateService.ReadAsync(servoCommand.Address);
            return outValue;
        }
        /// <summary>
        /// Single throws when ServoConfig.Commands has no entry or more than one entry for the key.
        /// </summary>
        public async Task<int> ReadAsync(CommandKey commandKey)
        {
            return await _communicateService.ReadAsync(ServoConfig.Commands.Single(c => c.Key == commandKey));
        }

        /// <summary>
        /// Returns int.MaxValue when the read throws, so callers must test for that value; the
        /// per-axis overload returns 0 instead.
        /// </summary>
        [Obsolete("Use ReadAsync(CommandKey commandKey) instead")]
        public async Task<int> ReadNoErrorAsync(uint address)
        {
            var result = int.MaxValue;

            try
            {
                result = await this.ReadAsync(address);
            }
            catch { }

            return result;
        }

        [Obsolete("Use ReadRangeAsync(CommandKey commandKey, UInt32 length) instead")]
        public virtual async Task<IEnumerable<Int32>> ReadRangeAsync(OldServoCommand servoCommand, UInt32 length)
        {
            return await this.ReadRangeAsync(servoCommand.Address, length);
        }
        [Obsolete("Use ReadRangeAsync(CommandKey commandKey, UInt32 length) instead")]
        public virtual async Task<IEnumerable<Int32>> ReadRangeAsync(UInt32 address, UInt32 length)
        {
            return await this._communicateService.ReadRangeAsync(address, length);
        }
        [Obsolete("Use ReadRangeAsync(CommandKey commandKey, UInt32 length) instead")]
        public async Task<IEnumerable<Int32>> ReadRangeAsync(IEnumerable<UInt32> addresses)
        {
            // Reads one register per address in sequence and keeps the results in address order;
            // ToArray fixes the set of addresses before the first await.
            var valueContainer = new List<int>();

            foreach (var a in addresses.ToArray())
            {
                var v = await this.ReadAsync(a);
                valueContainer.Add(v);
            }

            return valueContainer;
        }

        public async Task<IEnumerable<int>> ReadRangeAsync(CommandKey commandKey, UInt32 length)
        {
            return await _communicateService.ReadRangeAsync(ServoConfig.Commands.Single(c => c.Key == commandKey), length);
        }

        // check and stop if return function 
        public async Task StartCheckStopReturnAsync(IServo currentServo, Tuple<uint, int> startCommand, uint checkCommand, Predicate<int> match, Tuple<uint, int> stopCommand, UInt32 axisNumber = 0, CancellationToken token = default(CancellationToken))
        {
            if (currentServo == null)
                throw new ArgumentNullException(nameof(currentServo));
            if (startCommand == null)
                throw new ArgumentNullException(nameof(startCommand));
            if (match == null)
                throw new ArgumentNullException(nameof(match));
            if (stopCommand == null)
                throw new ArgumentNullException(nameof(stopCommand));

            // The start command, the check register and the stop command are each shifted by
            // AddressOffset times axisNumber: with Item1 0x100, an offset of 0x40 and axis 2, the
            // start command goes to 0x180.
            await currentServo.WriteAsync((uint)(startCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), startCommand.Item2);
            await Task.Run(async () =>
           {
               while (true)
               {
                   // These conditions come from this servo's own state even when currentServo is a
                   // different object; when one fails, the stop command is written before the
                   // exception is thrown.
                   if (CurrentAlarmID != 0 || !ConnectedMainPower || StatusMachine == ServoStatusMachine.STO_Active_Deal)
                   {
                       await currentServo.WriteAsync((uint)(stopCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), stopCommand.Item2);
                       throw new Exception("Servo status not satisfy run conditions.");
                   }
                   // A cancel seen here ends the loop without an exception, so the method returns
                   // normally after the final stop write.
                   if (token.IsCancellationRequested) break;

                   var statusValue = await currentServo.ReadAsync((uint)(checkCommand + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber));

                   // match gets the raw register value, and true ends polling: a predicate such as
                   // v => v == 0 ends the loop once the register reads 0.
                   if (match(statusValue))
                       break;

                   // The register is polled every 100 ms until match accepts the value. A cancel
                   // during the wait writes the stop command before it is passed on.
                   try
                   {
                       await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                   }
                   catch (OperationCanceledException)
                   {
                       await currentServo.WriteAsync((uint)(stopCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), stopCommand.Item2);
                       throw;
                   }
               }
           }, token);

            // Sends the stop command after a match or after a cancel seen at the top of the loop.
            await currentServo.WriteAsync((uint)(stopCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), stopCommand.Item2);
        }

        [Obsolete("Use WriteAsync(CommandKey commandKey, Int16 value) instead")]
        public virtual async Task WriteAsync(OldServoCommand servoCommand, Int32 value)
        {
            await this.WriteAsync(servoCommand.Address, value);
        }
        [Obsolete("Use WriteAsync(CommandKey commandKey, Int16 value) instead")]
        public virtual async Task WriteAsync(UInt32 address, Int32 value)
        {
            await this._communicateService.WriteAsync(address, value);
        }
        [Obsolete("Use WriteAsync(CommandKey commandKey, Int16 value) instead")]
        public async Task WriteAsync(UInt32 address, Int16 value)
        {
            await this._communicateService.WriteAsync(address, value);
        }
        public async Task WriteAsync(CommandKey commandKey, Int32 value)
        {
            await _communicateService.WriteAsync(ServoConfig.Commands.Single(c => c.Key == commandKey), value);
        }
        [Obsolete("Use WriteAsync(CommandKey commandKey, Int16 value) instead")]
        public async Task WriteNoErrorAsync(uint address, int value)
        {
            try
            {
                await this.WriteAsync(address, value);
            }
            catch { }
        }
        /// <summary>
        /// Passes the whole set of pairs and the token source to the communication service in one
        /// call.
        /// </summary>
        [Obsolete("Use xxx instead")]
        public virtual async Task WriteRangeAsync(IEnumerable<Tuple<UInt32, Int32>> pairs, CancellationTokenSource token)
        {
            await this._communicateService.WriteRangeAsync(pairs, token);
        }

        /// <summary>
        /// Must be called before any read or write; ServoFactory.Create calls it right after
        /// resolving the servo.
        /// </summary>
        internal void InitialCommunicate(ICommunicateService communicateService)
        {
            _communicateService = communicateService;
        }

        protected virtual async Task CreateMotors()
        {
            // Motors is created as an ObservableCollection, so this cast gives a list, and Clear
            // raises a reset for observers.
            var motors = Motors as IList<IMotor>;
            motors.Clear();

            try
            {
                // The first axis name spans registers 0x18 to 0x21, which is ten registers or up
                // to twenty characters; this motor gets index 0 and is the only one created
                // selected.
                if (_axisCount > 0)
                {
                    var name = await GetStringFromTo(0x18, 0x21);
                    motors.Add(CreateMotor(name, 0, true));
                }

                // Axes from 2 onward find their name range through USBConstantValues fields looked
                // up by name: i = 2 reads Device_Axis1MotorNameStartAddress and
                // Device_Axis1MotorNameEndAddress and gives motor index 1, so a field pair must
                // exist for each axis up to AxisCount.
                for (var i = 2; i <= _axisCount; i++)
                {
                    var startAddress = (UInt32)typeof(USBConstantValues).GetField(string.Format("Device_Axis{0}MotorNameStartAddress", i - 1)).GetValue(null);
                    var endAddress = (UInt32)typeof(USBConstantValues).GetField(string.Format("Device_Axis{0}MotorNameEndAddress", i - 1)).GetValue(null);
                    var name = await GetStringFromTo(startAddress, endAddress);
                    motors.Add(CreateMotor(name, (UInt32)(i - 1)));
                }
            }
            catch { }
        }
        /// <summary>
        /// CallerMemberName supplies the calling property's name, so the setters call this with no
        /// argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With one axis or none the name stays as read; otherwise index 0 becomes "# 1 name" and
        /// index 1 becomes "# 2 name".
        /// </summary>
        private string AttachMotorNamePrefix(string name, uint index)
        {
            if (_axisCount <= 1) return name;

            return $"# {index + 1} " + name;
        }
        /// <summary>
        /// Each register holds two characters, high byte first: 0x4142 gives "AB", and 0x4300 gives
        /// "C" once the trailing NULs are trimmed. Only NULs at the end are removed.
        /// </summary>
        private string ConvertAsciiArrayToString(IEnumerable<Int32> array)
        {
            var valueContainer = new StringBuilder();

            foreach (var v in array)
            {
                var h = (v & 0xFF00) >> 8;
                var l = v & 0xFF;
                valueContainer.Append(Convert.ToChar(h));
                valueContainer.Append(Convert.ToChar(l));
            }

            return valueContainer.ToString().TrimEnd('\0');
        }
        private Motor CreateMotor(string name, UInt32 index, bool selected = false)
        {

            name = AttachMotorNamePrefix(name, index);
            return new Motor(name, index) { Selected = selected };

        }
        /// <summary>
        /// The length counts both ends, so 0x18 to 0x21 reads 10 registers; endAddress must not be
        /// below startAddress, because the uint subtraction would wrap.
        /// </summary>
        private async Task<string> GetStringFromTo(UInt32 startAddress, UInt32 endAddress)
        {
            return this.ConvertAsciiArrayToString(await this._communicateService.ReadRangeAsync(startAddress, (endAddress - startAddress + 1)));
        }
        #region compatible with multi axis
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// True only when there are two or more motors.
        /// </summary>
        public bool SupportMultiAxies { get { return Motors != null && Motors.Count() > 1; } }
        public virtual IMultiAxisesServo MultiAxisProvider { get { return this; } }
        public bool IsDetectingLoadInertia { get; set; }
        public OverrunSignal OverrunSignal
        {
            get => overrunSignal;
            set
            {
                overrunSignal = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// The as cast gives null when the motor collection is not an IEnumerable&lt;IAxis&gt;.
        /// </summary>
        public IEnumerable<IAxis> Axises { get { return this.Motors as IEnumerable<IAxis>; } }


        // 执行采样数据指令，必须添加到需要判断的功能的方法中。
        public async Task<bool> ExecuteSampling(Func<Task> func)
        {
            // A second call made while one is running gets false at once and does not wait; the
            // finally clears the flag even when func throws, and that exception still reaches the
            // caller.
            if (IsSampling)
                return false;

            IsSampling = true;

            try
            {
                await func();
            }
            finally
            {
                IsSampling = false;
            }
            return true;
        }

        /// <summary>
        /// Resolves every registered IParameterProcess&lt;T&gt; and has DataService run each of
        /// them, in list order, on the loaded items with this servo; any exception that reaches
        /// this method gives null, not an empty list.
        /// </summary>
        protected async Task<List<T>> GetItemAsync<T>()
        {
            try
            {
                var processers = _containerProvider.Resolve<List<IParameterProcess<T>>>();
                Action<List<T>> process = parameter =>
                {
                    foreach (var c in processers)
                    {
                        c.Process(parameter, this);
                    }
                };

                return await DataService.GetItemsAsync<T>(ServoNumber.ToString(), process);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        #region write/read data according to axis
        /// <summary>
        /// Reads the command's Address by reflection and shifts it through AxisOffsetProvider
        /// directly, so an override of GetOffsetAddress does not affect this write.
        /// </summary>
        public virtual async Task WriteAsync(CommandKey commandKey, Int32 value, IAxis axis)
        {
            var command = ServoConfig.Commands.Single(c => c.Key == commandKey);
            var outValue = GetPropertyValue(command, "Address");
            await _communicateService.WriteAsync(AxisOffsetProvider.OffsetAddress(this, (UInt32)outValue, axis), value);
        }

        public virtual async Task<IEnumerable<int>> ReadRangeAsync(CommandKey commandKey, UInt32 length, IAxis axis)
        {
            var command = ServoConfig.Commands.Single(c => c.Key == commandKey);
            var outValue = GetPropertyValue(command, "Address");
            return await _communicateService.ReadRangeAsync(AxisOffsetProvider.OffsetAddress(this, (UInt32)outValue, axis), length);
        }

        public virtual async Task<int> ReadAsync(uint address, IAxis axis)
        {
            var addr = AxisOffsetProvider.OffsetAddress(this, address, axis);
            var outValue = await this._communicateService.ReadAsync(addr);
            return outValue;
        }

        /// <summary>
        /// Returns 0 on any failure, unlike the overload without an axis, which returns
        /// int.MaxValue.
        /// </summary>
        public virtual async Task<int> ReadNoErrorAsync(uint address, IAxis axis)
        {
            try
            {
                return await this.ReadAsync(address, axis);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public virtual async Task<int> ReadAsync(OldServoCommand servoCommand, IAxis axis)
        {
            uint address = servoCommand.Address;

            address = AxisOffsetProvider.OffsetAddress(this, address, axis);
            var outValue = await this._communicateService.ReadAsync(address);
            return outValue;
        }
        public virtual async Task<IEnumerable<Int32>> ReadRangeAsync(UInt32 address, UInt32 length, IAxis axis)
        {
            var addr = AxisOffsetProvider.OffsetAddress(this, address, axis);
            return await this._communicateService.ReadRangeAsync(addr, length);
        }

        public virtual async Task<IEnumerable<Int32>> ReadRangeAsync(OldServoCommand servoCommand, UInt32 length, IAxis axis)
        {

            uint address = servoCommand.Address;

            address = AxisOffsetProvider.OffsetAddress(this, address, axis);
            return await this._communicateService.ReadRangeAsync(address, length);
        }

        /// <summary>
        /// Reads one register per address in order, each offset for the axis; unlike the overload
        /// without an axis, the sequence is enumerated while the reads run.
        /// </summary>
        public virtual async Task<IEnumerable<Int32>> ReadRangeAsync(IEnumerable<UInt32> addresses, IAxis axis)
        {
            var valueContainer = new List<int>();

            foreach (var a in addresses)
            {
                var v = await this._communicateService.ReadAsync(AxisOffsetProvider.OffsetAddress(this, a, axis));
                valueContainer.Add(v);
            }

            return valueContainer;
        }
        /// <summary>
        /// The address-based writes go through GetOffsetAddress, so a subclass that overrides it
        /// changes these writes and WriteRangeAsync but not the reads, which call
        /// AxisOffsetProvider directly.
        /// </summary>
        public virtual async Task WriteAsync(UInt32 address, Int32 value, IAxis axis)
        {
            address = this.GetOffsetAddress(address, axis);

            await this._communicateService.WriteAsync(address, value);
        }
        public virtual async Task WriteAsync(UInt32 address, Int16 value, IAxis axis)
        {
            address = this.GetOffsetAddress(address, axis);

            await this._communicateService.WriteAsync(address, value);
        }

        public virtual async Task WriteAsync(OldServoCommand servoCommand, Int32 value, IAxis axis)
        {
            await this._communicateService.WriteAsync(this.GetOffsetAddress(servoCommand.Address, axis), value);
        }

        /// <summary>
        /// Writes each pair in a separate call, in order, with each address offset for the axis.
        /// </summary>
        public virtual async Task WriteRangeAsync(IEnumerable<Tuple<UInt32, Int32>> pairs, CancellationTokenSource token, IAxis axis)
        {
            foreach (var c in pairs)
            {
                await this._communicateService.WriteAsync(GetOffsetAddress(c.Item1, axis), c.Item2);
            }
        }
        /// <summary>
        /// Finds the property by name and parses its ToString text as an int: a non-numeric value
        /// throws FormatException, a value above int.MaxValue throws OverflowException, and a
        /// missing property or a null value throws NullReferenceException.
        /// </summary>
        private int GetPropertyValue(object obj, string propertyName)
        {
            var type = obj.GetType();
            var pInfo = type.GetProperty(propertyName);
            return int.Parse(pInfo?.GetValue(obj).ToString());
        }

        /// <summary>
        /// Extension point for subclasses; by default it gives the same address as
        /// AxisOffsetProvider.
        /// </summary>
        protected virtual uint GetOffsetAddress(uint address, IAxis axis)
        {
            return AxisOffsetProvider.OffsetAddress(this, address, axis);
        }
        /// <summary>
        /// First throws InvalidOperationException when no motor has the axis's number.
        /// </summary>
        public bool CanAxisServoOn(IAxis axis) { return Motors.First(s => s.AxisNumber == axis.AxisNumber).AxisInfo.CanServoOn; }
        public abstract bool CanServoOn { get; }

        public virtual async Task<int> ReadAsync(CommandKey commandKey, IAxis axis)
        {
            var command = ServoConfig.Commands.Single(c => c.Key == commandKey);
            var outValue = GetPropertyValue(command, "Address");
            return await _communicateService.ReadAsync(AxisOffsetProvider.OffsetAddress(this, (UInt32)outValue, axis));
        }

        // check and stop if return function 
        public async Task StartCheckStopReturnAsync(IServo currentServo, Tuple<uint, int> startCommand, uint checkCommand, Predicate<int> match, Tuple<uint, int> stopCommand, IAxis axis, CancellationToken token = default(CancellationToken))
        {
            // Polls the same way as the overload that takes axisNumber, but the number comes from
            // axis, and the alarm check uses that axis's CurrentAlarmID instead of the servo's.
            var axisNumber = axis.AxisNumber;
            if (currentServo == null)
                throw new ArgumentNullException(nameof(currentServo));
            if (startCommand == null)
                throw new ArgumentNullException(nameof(startCommand));
            if (match == null)
                throw new ArgumentNullException(nameof(match));
            if (stopCommand == null)
                throw new ArgumentNullException(nameof(stopCommand));

            await currentServo.WriteAsync((uint)(startCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), startCommand.Item2);
            await Task.Run(async () =>
            {
                while (true)
                {
                    if (axis.CurrentAlarmID != 0 || !ConnectedMainPower || StatusMachine == ServoStatusMachine.STO_Active_Deal)
                    {
                        await currentServo.WriteAsync((uint)(stopCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), stopCommand.Item2);
                        throw new Exception("Servo status not satisfy run conditions.");
                    }
                    if (token.IsCancellationRequested) break;

                    var statusValue = await currentServo.ReadAsync((uint)(checkCommand + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber));

                    if (match(statusValue))
                        break;

                    try
                    {
                        await Task.Delay(TimeSpan.FromMilliseconds(100), token);
                    }
                    catch (OperationCanceledException)
                    {
                        await currentServo.WriteAsync((uint)(stopCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), stopCommand.Item2);
                        throw;
                    }
                }
            }, token);

            await currentServo.WriteAsync((uint)(stopCommand.Item1 + currentServo.ServoConfig.MotorConfiguration.AddressOffset * axisNumber), stopCommand.Item2);
        }
        #endregion

        /// <summary>
        /// Device-specific work left to subclasses; Download and Upload each pair an axis overload
        /// with the overload without one, as the read and write methods do.
        /// </summary>
        public abstract Task Download(int pnNumber, int value);
        public abstract Task Download(int pnNumber, int value, IAxis axis);

        public abstract Task<bool> ExistAsync();
        public abstract Task<string> GetDspVersionAsync();
        public abstract Task<IList<int>> GetSamplingData(int totalLength, int sectionLength, IProgress<double> progress);
        public abstract Task<int> Upload(Parameter parameter);
        public abstract Task<int> Upload(Parameter parameter, IAxis axis);
        public abstract bool Reconnect();
    }
}
