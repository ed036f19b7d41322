/*
 * Simulates a servo drive with no hardware behind it. ConnectAsync resets the state to offline
 * with one axis and common authority. It then settles ServoNumber, either from a value set
 * beforehand or by matching Name against model patterns built with the static SelectedPowerName.
 * With that number's text as the key, it loads the servo configuration and each parameter table
 * from local data. After that, reads of any kind return zeros, writes and downloads finish without
 * effect, and uploads return a parameter's default value; per-axis overloads ignore the axis and
 * forward to the single-drive methods, and Dispose makes ExistAsync report false.
 */
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models.Address;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using System.Threading;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// Offline IServo: reads return zeros, writes are ignored, and parameter tables come from the
    /// local database for its ServoNumber, or, when none is set, the series worked out from Name
    /// and SelectedPowerName.
    /// </summary>
    public class OfflineServo : IServo
    {
        /// <summary>
        /// Only stores the provider; nothing is loaded until ConnectAsync asks it for the
        /// configuration once ServoNumber is known.
        /// </summary>
        public OfflineServo(ServoConfigProvider servoConfigProvider) : base()
        {
            _servoConfigProvider = servoConfigProvider;
        }

        /// <summary>
        /// Visible to derived classes; read only in ConnectAsync to get ServoConfig for the
        /// resolved servo number.
        /// </summary>
        protected readonly ServoConfigProvider _servoConfigProvider;

        #region Implementation of IServo
        #region Property
        public DateTime AlarmDateTime { get; set; }
        public int AxisCount { get; set; }
        public string CpldVersion { get; set; }
        public int CurrentAlarmID { get; set; }
        public Authority CurrentAuthority { get; set; }
        public string DspVersion { get; set; }
        /// <summary>
        /// Only ExecuteSampling changes it, so it is true just while a sampling callback is
        /// running.
        /// </summary>
        public bool IsSampling { get; private set; }
        public bool IsServoOn { get; set; }
        public string Name { get; set; }
        public string SeName { get; set; }
        /// <summary>
        /// Static, so one value serves every OfflineServo, and it must be set before ConnectAsync
        /// for the name patterns in GetServoSeriesNumberAsync to match. If it is null, string
        /// concatenation treats it as empty, so the first pattern would then match only the Name
        /// "ED3SAEA".
        /// </summary>
        public static string SelectedPowerName { get; set; }
        public ServoConfig ServoConfig { get; set; }
        public ServoNumber ServoNumber { get; set; }
        public ServoStatus Status { get; set; }

        /// <summary>
        /// Backed by a List so ConnectAsync can cast it and replace its contents; it stays empty
        /// until then, which also leaves Axises empty.
        /// </summary>
        public IEnumerable<IMotor> Motors { get; } = new List<IMotor>();
        #endregion
        #region Event

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
        #region Function
        public async Task ConnectAsync()
        {
            // Reset on each connect, so calling ConnectAsync again returns to the same offline
            // baseline instead of keeping an earlier alarm or authority.
            CurrentAlarmID = 0;
            AxisCount = 1;
            Status = ServoStatus.Offline;
            CurrentAuthority = Authority.Common;
            // A servo number chosen before connecting (the connect dialog sets it from the offline
            // configurations) is kept; otherwise it is worked out from Name, which can rewrite
            // Name for ED3LM models.
            ServoNumber = ServoNumber ?? await GetServoSeriesNumberAsync();
            // ServoNumber has to be settled before this line and the table loads below, because
            // every lookup is keyed by its ToString text. An unmatched Name gives the number (0,
            // 0, 0), and that number is then used as a key like any other.
            ServoConfig = _servoConfigProvider.GetServoConfiguration(ServoNumber.ToString());
            // The cast depends on Motors being the List created in its initializer; clearing first
            // keeps repeated connects at exactly one motor.
            IList<IMotor> motors = (IList<IMotor>)Motors;
            motors.Clear();
            var name = $"OfflineMotor";
            // Only this one motor exists offline, so Axises yields a single entry after
            // connecting.
            motors.Add(new Motor(name, 0));

            // Each table load is awaited in turn, and each result replaces the list from any
            // earlier connect.
            this.AlarmParameters = await DataService.GetItemsAsync<AlarmParameter>(this.ServoNumber.ToString());
            this.IOParameters = await DataService.GetItemsAsync<IOParameter>(this.ServoNumber.ToString());
            this.MonitorParameters = await DataService.GetItemsAsync<MonitorParameter>(this.ServoNumber.ToString());
            this.OscilloscopeParameters = await DataService.GetItemsAsync<OscilloscopeParameter>(this.ServoNumber.ToString());
            // Unlike the other tables, Parameters come from the IDataSource<Parameter> resolved
            // through the global service locator, and GetHelper is given this servo as well as the
            // key.
            this.Parameters = await ServiceLocator.Current.GetInstance<IContainerProvider>().Resolve<IDataSource<Parameter>>().GetHelper(this.ServoNumber.ToString(), this);
            this.PinParameters = await DataService.GetItemsAsync<PinParameter>(this.ServoNumber.ToString());
        }

        /// <summary>
        /// Only changes Status to None; the loaded tables and the motor remain, and ExistAsync
        /// reports false from then on.
        /// </summary>
        public void Dispose()
        {
            Status = ServoStatus.None;
        }

        /// <summary>
        /// Finishes immediately without storing the value, so a later Upload of the same parameter
        /// still returns its default.
        /// </summary>
        public Task Download(int pnNumber, int value)
        {
            return Task.FromResult(0);
        }

        public Task<bool> ExistAsync()
        {
            // True once ConnectAsync has set Status to Offline, false after Dispose.
            return Task.FromResult(Status != ServoStatus.None);
        }

        public Task<IList<int>> GetSamplingData(int totalLength, int sectionLength, IProgress<double> progress)
        {
            throw new NotImplementedException();
        }

        public Task<int> ReadAsync(OldServoCommand servoCommand)
        {
            return Task.FromResult(0);
        }

        public Task<int> ReadAsync(uint address)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Returns one zero per address; ToArray is used only to count them, so a lazy source is
        /// enumerated once.
        /// </summary>
        public Task<IEnumerable<int>> ReadRangeAsync(IEnumerable<uint> addresses)
        {
            int[] ints = new int[addresses.ToArray().Length];
            for (int i = 0; i < ints.Length; i++)
            {
                ints[i] = 0;
            }
            return Task.FromResult(ints.AsEnumerable());
        }

        public Task<IEnumerable<int>> ReadRangeAsync(OldServoCommand servoCommand, uint length)
        {
            // The uint length sizes the array directly: length 3 yields {0, 0, 0} and length 0 an
            // empty sequence.
            int[] ints = new int[length];
            for (int i = 0; i < length; i++)
            {
                ints[i] = 0;
            }
            return Task.FromResult(ints.AsEnumerable());
        }

        public Task<IEnumerable<int>> ReadRangeAsync(uint address, uint length)
        {
            // The address is ignored and the result depends on length alone, as in the command
            // overload above.
            int[] ints = new int[length];
            for (int i = 0; i < length; i++)
            {
                ints[i] = 0;
            }
            return Task.FromResult(ints.AsEnumerable());

        }

        public Task StartCheckStopReturnAsync(IServo currentServo, Tuple<uint, int> startCommand, uint checkCommand, Predicate<int> match, Tuple<uint, int> stopCommand, uint axisNumber = 0, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        public Task<int> Upload(Parameter parameter)
        {
            // Offline, a parameter's value is its DefaultValue converted to int; a null parameter
            // throws NullReferenceException before any task is returned.
            return Task.FromResult((int)(parameter.DefaultValue));
        }

        /// <summary>
        /// Writes of every overload complete at once and store nothing, so reads afterwards still
        /// return zero.
        /// </summary>
        public Task WriteAsync(OldServoCommand servoCommand, int value)
        {
            return Task.FromResult(0);
        }
        public Task WriteAsync(uint address, short value)
        {
            return Task.FromResult(0);
        }
        public Task WriteAsync(uint address, int value)
        {
            return Task.FromResult(0);
        }
        /// <summary>
        /// Neither the pairs nor the token source are looked at; the whole batch is dropped.
        /// </summary>
        public Task WriteRangeAsync(IEnumerable<Tuple<uint, int>> pairs, CancellationTokenSource token)
        {
            return Task.FromResult(0);
        }
        #endregion
        #endregion
        #region Series number and offline stubs
        /// <summary>
        /// 获取系列编号
        /// </summary>
        /// <returns></returns>
        protected Task<ServoNumber> GetServoSeriesNumberAsync()
        {
            // Compares Name with model strings built as prefix + SelectedPowerName + suffix and
            // picks a (series, type, power) triple. The first matching branch wins, any other Name
            // gives (0, 0, 0), and the result is wrapped in an already completed task. For
            // example, with SelectedPowerName "-04" and Name "ED3L-04DMA", the fourth branch
            // matches and the result is ServoNumber(10, 2, 1).
            int seriesID = 0;
            int typeID = 0;
            int powerID = 0;



            if (this.Name == "ED3S" + SelectedPowerName + "AEA")
            {
                seriesID = 2;
                typeID = 1;
                powerID = 1;
            }
            else if (this.Name == "ED3S" + SelectedPowerName + "AMA")
            {
                seriesID = 2;
                typeID = 4;
                powerID = 1;
            }
            else if (this.Name == "ED3L" + SelectedPowerName + "AEA" || this.Name == "ED3L" + SelectedPowerName + "DEA" || this.Name == "ED3E" + SelectedPowerName + "AEA" || this.Name == "ED3E" + SelectedPowerName + "DEA")
            {
                // ED3L and ED3E names share series 10 here, and the A and D variants of each
                // suffix are treated alike.
                seriesID = 10;
                typeID = 1;
                powerID = 1;
            }
            else if (this.Name == "ED3L" + SelectedPowerName + "AMA" || this.Name == "ED3L" + SelectedPowerName + "DMA" || this.Name == "ED3E" + SelectedPowerName + "AMA" || this.Name == "ED3E" + SelectedPowerName + "DMA")
            {
                seriesID = 10;
                typeID = 2;
                powerID = 1;
            }
            else if (this.Name == "ED3LM" + SelectedPowerName + "AEA")
            {
                // ED3LM names are the only ones that rewrite Name, to a fixed ED3L name picked by
                // SelectedPowerName, with "-02" and "-04" sharing one. If ServoNumber were null
                // again, a later connect would no longer match this branch with the rewritten
                // Name.
                if (SelectedPowerName == "-02" || SelectedPowerName == "-04")
                {
                    Name = "ED3L-0404AEA";
                }
                else if (SelectedPowerName == "-xx")
                {
                    Name = "ED3L-xxxxAEA";
                }
                else
                {
                    Name = "ED3L-1010AEA";
                }
                seriesID = 11;
                typeID = 1;
                powerID = 1;
            }
            else if (this.Name == "ED3LM" + SelectedPowerName + "AMA")
            {
                if (SelectedPowerName == "-02" || SelectedPowerName == "-04")
                {
                    Name = "ED3L-0404AMA";
                }
                else if (SelectedPowerName == "-xx")
                {
                    Name = "ED3L-xxxxAMA";
                }
                else
                {
                    Name = "ED3L-1010AMA";
                }
                seriesID = 11;
                typeID = 2;
                powerID = 1;
            }
            else if (this.Name == "ED3LM" + SelectedPowerName + "AEC")
            {
                if (SelectedPowerName == "-02" || SelectedPowerName == "-04")
                {
                    Name = "ED3L-0404AEC";
                }
                else if (SelectedPowerName == "-xx")
                {
                    Name = "ED3L-xxxxAEC";
                }
                else
                {
                    Name = "ED3L-1010AEC";
                }
                seriesID = 11;
                typeID = 3;
                powerID = 1;

            }
            else if (this.Name == "ED3LM" + SelectedPowerName + "AED")
            {
                if (SelectedPowerName == "-02" || SelectedPowerName == "-04")
                {
                    Name = "ED3L-0404AED";
                }
                else if (SelectedPowerName == "-xx")
                {
                    Name = "ED3L-xxxxAED";
                }
                else
                {
                    Name = "ED3L-1010AED";
                }
                seriesID = 11;
                // Same type as the AEC branch above, so AEC and AED names end with identical
                // numbers and differ only in the rewritten Name.
                typeID = 3;
                powerID = 1;
            }
            else if (this.Name == "ED3LM" + SelectedPowerName + "AMC")
            {
                if (SelectedPowerName == "-02" || SelectedPowerName == "-04")
                {
                    Name = "ED3L-0404AMC";
                }
                else if (SelectedPowerName == "-xx")
                {
                    Name = "ED3L-xxxxAMC";
                }
                else
                {
                    Name = "ED3L-1010AMC";
                }
                seriesID = 11;
                typeID = 4;
                powerID = 1;
            }
            else if (this.Name == "ED3L" + SelectedPowerName + "AEC" || this.Name == "ED3L" + SelectedPowerName + "AED" || this.Name == "ED3L" + SelectedPowerName + "DEC" || this.Name == "ED3L" + SelectedPowerName + "DED")
            {
                // The ED3L patterns checked here can never equal an ED3LM pattern for the same
                // SelectedPowerName, because the two strings differ in length by one character, so
                // placing these after the ED3LM branches does not change any result.
                seriesID = 10;
                typeID = 3;
                powerID = 1;
            }
            else if (this.Name == "ED3L" + SelectedPowerName + "AMC" || this.Name == "ED3L" + SelectedPowerName + "DMC")
            {
                seriesID = 10;
                typeID = 5;
                powerID = 1;
            }
            else if (this.Name == "ED3L" + SelectedPowerName + "APA" || this.Name == "ED3L" + SelectedPowerName + "DPA")
            {
                seriesID = 10;
                typeID = 4;
                powerID = 1;
            }
            else if (this.Name == "ED5E" + SelectedPowerName + "AEA" || this.Name == "ED5E" + SelectedPowerName + "DEA")
            {
                seriesID = 5;
                typeID = 1;
                // The ED5E branch is the only one with a power value other than 1.
                powerID = 256;
            }
            else
            {
                // Any other Name, including null, ends here; the values repeat the initial zeros.
                seriesID = 0;
                typeID = 0;
                powerID = 0;
            }

            return Task.FromResult(new ServoNumber(seriesID, typeID, powerID));
        }

        public Task<string> GetDspVersionAsync()
        {
            // There is no drive to query, so both version reads return fixed text.
            return Task.FromResult("??");
        }

        public Task<string> GetCpldVersionAsync()
        {
            return Task.FromResult("??");
        }

        public Task<int> ReadNoErrorAsync(uint address)
        {
            // Same result as ReadAsync(address): always zero.
            return Task.FromResult(0);
    }

        public Task<int> ReadAsync(CommandKey commandKey)
        {
            return Task.FromResult(0);
        }

        public Task WriteAsync(CommandKey commandKey, int value)
        {
            return Task.FromResult(0);
        }

        public Task<IEnumerable<int>> ReadRangeAsync(CommandKey commandKey, uint length)
        {
            // Sized by length alone, like the other range reads.
            int[] ints = new int[length];
            for (int i = 0; i < length; i++)
            {
                ints[i] = 0;
            }
            return Task.FromResult(ints.AsEnumerable());
        }
        #endregion
        #region Obsolete method
        public ServoStatusMachine StatusMachine { get; }

        public bool ConnectedMainPower { get; }

        public int SlaveAddress { get; set; }

        public List<AlarmParameter> AlarmParameters { get; private set; }
        public List<IOParameter> IOParameters { get; private set; }
        public List<MonitorParameter> MonitorParameters { get; private set; }
        public List<OscilloscopeParameter> OscilloscopeParameters { get; private set; }
        public List<Parameter> Parameters { get; private set; }
        public List<PinParameter> PinParameters { get; private set; }

        public bool Reconnect()
        {
            return true;
        }


        /// <summary>
        /// Always true, and CanAxisServoOn reuses it for every axis.
        /// </summary>
        public bool CanServoOn => true;
        public bool IsDetectingLoadInertia { get; set; }
        public OverrunSignal OverrunSignal { get; }
        public IMultiAxisesServo MultiAxisProvider => throw new NotImplementedException();

        public bool SupportMultiAxies => false;

        public ModbusAddress Address { get; set; }

        /// <summary>
        /// Runs func only when no sampling is in progress; an overlapping call returns false
        /// without running it. The finally block clears IsSampling even when func throws, and in
        /// that case the exception propagates and true is not returned.
        /// </summary>
        public async Task<bool> ExecuteSampling(Func<Task> func)
        {
            if (IsSampling) return false;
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


        #endregion
        #region Multi axis
        // Offline there is one axis and no drive: per-axis reads give zeros and writes are ignored,
        // as on the servo itself.
        public IEnumerable<IAxis> Axises => Motors.Select(m => m.AxisInfo);

        /// <summary>
        /// Delegates to CanServoOn, so the axis argument has no effect.
        /// </summary>
        public bool CanAxisServoOn(IAxis axis) => CanServoOn;

        /// <summary>
        /// Each per-axis overload below drops the axis and calls its single-drive counterpart, so
        /// its result is the same as the overload above.
        /// </summary>
        public Task Download(int pnNumber, int value, IAxis axis) => Download(pnNumber, value);

        public Task<int> ReadAsync(uint address, IAxis axis) => ReadAsync(address);

        public Task<int> ReadAsync(OldServoCommand servoCommand, IAxis axis) => ReadAsync(servoCommand);

        public Task<int> ReadAsync(CommandKey commandKey, IAxis axis) => ReadAsync(commandKey);

        public Task<int> ReadNoErrorAsync(uint address, IAxis axis) => ReadNoErrorAsync(address);

        public Task<IEnumerable<int>> ReadRangeAsync(uint address, uint length, IAxis axis) => ReadRangeAsync(address, length);

        public Task<IEnumerable<int>> ReadRangeAsync(OldServoCommand servoCommand, uint length, IAxis axis) => ReadRangeAsync(servoCommand, length);

        public Task<IEnumerable<int>> ReadRangeAsync(CommandKey commandKey, uint length, IAxis axis) => ReadRangeAsync(commandKey, length);

        public Task<IEnumerable<int>> ReadRangeAsync(IEnumerable<uint> addresses, IAxis axis) => ReadRangeAsync(addresses);

        public Task StartCheckStopReturnAsync(IServo currentServo, Tuple<uint, int> startCommand, uint checkCommand, Predicate<int> match, Tuple<uint, int> stopCommand, IAxis axis, CancellationToken token = default)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Any axis gets the same DefaultValue-based result.
        /// </summary>
        public Task<int> Upload(Parameter parameter, IAxis axis) => Upload(parameter);

        public Task WriteAsync(uint address, int value, IAxis axis) => WriteAsync(address, value);

        public Task WriteAsync(uint address, short value, IAxis axis) => WriteAsync(address, value);

        public Task WriteAsync(OldServoCommand servoCommand, int value, IAxis axis) => WriteAsync(servoCommand, value);

        public Task WriteAsync(CommandKey commandKey, int value, IAxis axis) => WriteAsync(commandKey, value);

        /// <summary>
        /// The token source is forwarded as well, and the target method does not look at it.
        /// </summary>
        public Task WriteRangeAsync(IEnumerable<Tuple<uint, int>> pairs, CancellationTokenSource token, IAxis axis) => WriteRangeAsync(pairs, token);
        #endregion
    }


}
