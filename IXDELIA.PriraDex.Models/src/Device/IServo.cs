/*
 * Gathers what the pages use of a drive: its identity and versions, link and drive status, user
 * authority, the loaded parameter, alarm, monitor, oscilloscope, IO and pin lists, sampling, and
 * read and write overloads that take no axis argument. Because it extends IMultiAxisesServo, each
 * of those calls also exists in an axis form, and MultiAxisProvider exposes that form as an object
 * of its own. Implementations must also be disposable and raise property change notifications.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models.Address;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// A drive as the pages see it: Servo (and its Serial, USB and EC links) and OfflineServo.
    /// MultiAxisProvider gives the per-axis form of the same calls.
    /// </summary>
    public interface IServo : IMultiAxisesServo, IDisposable, INotifyPropertyChanged
    {
        ModbusAddress Address { get; set; }
        DateTime AlarmDateTime { get; }
        List<AlarmParameter> AlarmParameters { get; }
        int AxisCount { get; }
        bool CanServoOn { get; }
        bool ConnectedMainPower { get; }
        string CpldVersion { get; set; }
        int CurrentAlarmID { get; set; }
        Authority CurrentAuthority { get; set; }
        string DspVersion { get; set; }
        List<IOParameter> IOParameters { get; }
        bool IsDetectingLoadInertia { get; set; }
        bool IsSampling { get; }
        List<MonitorParameter> MonitorParameters { get; }
        IEnumerable<IMotor> Motors { get; }
        IMultiAxisesServo MultiAxisProvider { get; }
        string Name { get; set; }
        List<OscilloscopeParameter> OscilloscopeParameters { get; }
        OverrunSignal OverrunSignal { get; }
        List<PinParameter> PinParameters { get; }
        ServoConfig ServoConfig { get; }
        ServoNumber ServoNumber { get; }
        int SlaveAddress { get; set; }
        ServoStatus Status { get; set; }
        ServoStatusMachine StatusMachine { get; }
        bool SupportMultiAxies { get; }

        Task ConnectAsync();
        /// <summary>
        /// Takes a Pn parameter number where WriteAsync takes a register address.
        /// </summary>
        Task Download(int pnNumber, int value);
        Task<bool> ExecuteSampling(Func<Task> func);
        Task<bool> ExistAsync();
        Task<string> GetCpldVersionAsync();
        Task<string> GetDspVersionAsync();
        Task<IList<int>> GetSamplingData(int totalLength, int sectionLength, IProgress<double> progress);
        Task<int> ReadAsync(uint address);
        Task<int> ReadAsync(OldServoCommand servoCommand);
        Task<int> ReadAsync(CommandKey commandKey);
        Task<int> ReadNoErrorAsync(uint address);
        Task<IEnumerable<int>> ReadRangeAsync(uint address, uint length);
        Task<IEnumerable<int>> ReadRangeAsync(IEnumerable<uint> addresses);
        Task<IEnumerable<int>> ReadRangeAsync(OldServoCommand servoCommand, uint length);
        Task<IEnumerable<int>> ReadRangeAsync(CommandKey commandKey, uint length);
        /// <summary>
        /// It is synchronous and returns a bool, unlike ConnectAsync, so it blocks its caller until
        /// the attempt ends.
        /// </summary>
        bool Reconnect();
        /// <summary>
        /// axisNumber is a plain uint that defaults to 0, so a call that omits it targets axis 0.
        /// The inherited overload takes an IAxis instead, and the two differ only in that argument.
        /// </summary>
        Task StartCheckStopReturnAsync(IServo currentServo, Tuple<uint, int> startCommand, uint checkCommand, Predicate<int> match, Tuple<uint, int> stopCommand, uint axisNumber = 0, CancellationToken token = default(CancellationToken));
        Task<int> Upload(Parameter parameter);
        Task WriteAsync(uint address, int value);
        /// <summary>
        /// A short argument binds to this overload rather than to the int one by C# overload
        /// resolution, so the caller's choice of type selects the call.
        /// </summary>
        Task WriteAsync(uint address, short value);
        Task WriteAsync(OldServoCommand servoCommand, int value);
        Task WriteAsync(CommandKey commandKey, int value);
        /// <summary>
        /// Like the axis form, it takes a CancellationTokenSource rather than a token.
        /// </summary>
        Task WriteRangeAsync(IEnumerable<Tuple<uint, int>> pairs, CancellationTokenSource token);
    }
}
