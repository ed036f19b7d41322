/*
 * Drives a servo reached over a serial link. ExistAsync reads the drive name, and ConnectAsync
 * then reads the DSP and CPLD versions and the series number, loads the configuration for that
 * number, sets the axis count, creates motors, and finally keeps only the serial commands. For
 * series containing 8_1006, setting ServoNumber takes the axis count from Name, so ExistAsync must
 * already have run.
 */
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.XPath;

namespace IXDELIA.PriraDex.Models.Device
{
    public class SerialServo : Servo
    {
        private ServoNumber _servoNumber;

        public override ServoNumber ServoNumber
        {
            get { return _servoNumber; }
            protected set
            {
                _servoNumber = value;
                CalculateAbsoluteAxisCount();
            }
        }

        public SerialServo(ServoConfigProvider servoConfigProvider) : base(servoConfigProvider) { }

        public override async Task ConnectAsync()
        {
            DspVersion = await GetDspVersionAsync();
            CpldVersion = await GetCpldVersionAsync();
            ServoNumber = await GetServoSeriesNumberAsync();
            ServoConfig = _servoConfigProvider.GetServoConfiguration(ServoNumber.ToString());

            // A nonzero AxisCount here comes from the name-based count in the ServoNumber setter;
            // otherwise the number of motor configurations is used.
            AxisCount = AxisCount == 0 ? (int)ServoConfig.MotorConfiguration.Count : AxisCount;
            Status = ServoStatus.Connected;
            await CreateMotors();
            await base.ConnectAsync();

            // The filter runs after CreateMotors and base.ConnectAsync, so both still see the full
            // command list. Afterwards only commands that ServoCommand.IsGenericType matches
            // against SerialCommand<> remain.
            ServoConfig.Commands = ServoConfig.Commands.Where(c => ServoCommand.IsGenericType(typeof(SerialCommand<>), c)).ToList();
        }

        public override async Task<bool> ExistAsync()
        {
            Name = await GetNameAsync();
            if (string.IsNullOrEmpty(Name))
                return false;

            return true;
        }

        /// <summary>
        /// Example: Name "AB-1010-X" splits into three parts, and "1010" holds two non-overlapping
        /// "10" matches, so AxisCount becomes 2. With two or fewer parts, or no match in the middle
        /// part, the whole name is searched instead. Any other series sets 0, which makes
        /// ConnectAsync fall back to the configuration. A null Name throws at Split.
        /// </summary>
        private void CalculateAbsoluteAxisCount()
        {
            if (_servoNumber.ToString().Contains("8_1006"))
            {
                string[] output = Name.Split('-');
                if (output.Length > 2)
                {
                    AxisCount = Regex.Matches(output[1], "(10)").Count;
                }
                if (AxisCount == 0)
                {
                    AxisCount = Regex.Matches(Name, "(10)").Count;
                }
            }
            else
                AxisCount = 0;
        }

        protected async Task<string> GetNameAsync()
        {
            return await _communicateService.ReadStringAsync(ConstantValues.Device_ServoNameStartAddress, 21u);
        }

        protected async Task<ServoNumber> GetServoSeriesNumberAsync()
        {
            // Series, sub-series and the third value come from consecutive registers
            // Device_ServoNumberSeriesAddress to Device_ServoNumberVersionAddress. The name starts
            // right after them, at Device_ServoNameStartAddress.
            int series = await _communicateService.ReadAsync(ConstantValues.Device_ServoNumberSeriesAddress);
            int subSeries = await _communicateService.ReadAsync(ConstantValues.Device_ServoNumberSubSeriesAddress);
            int e = await _communicateService.ReadAsync(ConstantValues.Device_ServoNumberVersionAddress);

            return new ServoNumber(series, subSeries, e);
        }

        public override async Task<string> GetDspVersionAsync()
        {
            int value = await _communicateService.ReadAsync(47u);

            // Formats the register as hex padded to four digits, with a dot after the second:
            // 0x0123 becomes "0123", then "v01.23". Values above 0xFFFF are not padded and still
            // get the dot after two characters.
            return "v" + string.Format("{0:x}", value).PadLeft(4, '0').Insert(2, ".");
        }

        public override bool CanServoOn { get; }

        /// <summary>
        /// A parameter is one register at its Address; Download writes the register Upload reads.
        /// </summary>
        public override async Task Download(int pnNumber, int value)
        {
            await WriteAsync(GetParameterAddress(pnNumber), value);
        }

        public override async Task Download(int pnNumber, int value, IAxis axis)
        {
            await WriteAsync(GetParameterAddress(pnNumber), value, axis);
        }

        public override async Task<int> Upload(Parameter parameter)
        {
            return await ReadAsync((uint)parameter.Address);
        }

        public override async Task<int> Upload(Parameter parameter, IAxis axis)
        {
            return await ReadAsync((uint)parameter.Address, axis);
        }

        /// <summary>
        /// Reads the sampled data section by section through the configured sampling commands:
        /// sets the section length, then for each section the buffer offset, waits up to 4 s for
        /// the drive to report enough data and reads it.
        /// </summary>
        public override async Task<IList<int>> GetSamplingData(int totalLength, int sectionLength, IProgress<double> progress)
        {
            var data = new List<int>();
            await WriteAsync(CommandKey.Sampling_SectionLength, sectionLength);
            // sectionLength must be positive, since at 0 the offset never advances; the 4 s limit
            // restarts for each section.
            for (int i = 0; i < totalLength; i += sectionLength)
            {
                await WriteAsync(CommandKey.Sampling_BufferOffset, i);
                // The wait is capped at what remains of totalLength. With totalLength 1000 and
                // sectionLength 96, if each earlier read returned 96 values, the eleventh section
                // at offset 960 waits for only 40.
                var length = Math.Min(sectionLength, totalLength - data.Count);
                var stopwatch = Stopwatch.StartNew();
                while (await ReadAsync(CommandKey.Sampling_ReturnDataCount) < length)
                {
                    if (stopwatch.ElapsedMilliseconds > 4000)
                        throw new TimeoutException("Reading sampling buffer timed out!");
                }
                data.AddRange(await ReadRangeAsync(CommandKey.Sampling_ReadBuffer, (uint)sectionLength));
                // progress must not be null; it receives the fraction of totalLength collected so
                // far.
                progress.Report((double)1 * data.Count / totalLength);
            }
            return data;
        }

        public override bool Reconnect()
        {
            _communicateService.Reconnect();
            return true;
        }

        private uint GetParameterAddress(int pnNumber)
        {
            // Matches only the parameter without a SubNo, so a sub-numbered entry is never chosen
            // by number. First throws InvalidOperationException when no parameter has that
            // PrimaryNo.
            return (uint)Parameters.First(p => p.PrimaryNo == pnNumber && !p.SubNo.HasValue).Address;
        }
    }
}
