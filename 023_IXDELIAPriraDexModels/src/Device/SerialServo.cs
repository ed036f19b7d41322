using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Enums;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System;
using System.Xml.XPath;

namespace IXDELIA.PriraDex.Models.Device
{
    public class SerialServo : Servo
    {
        private ServoNumber _servoNumber;

        public override ServoNumber ServoNumber
        {
            get { return _servoNumber; }
            // Setting the series number recalculates AxisCount, and that step reads Name.
            // ExistAsync must run first so Name is set before ConnectAsync.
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

            // If CalculateAbsoluteAxisCount left 0, fall back to the configured motor count before
            // the motors are created.
            AxisCount = AxisCount == 0 ? (int)ServoConfig.MotorConfiguration.Count : AxisCount;
            Status = ServoStatus.Connected;
            await CreateMotors();
            await base.ConnectAsync();

            // Filtering happens after base.ConnectAsync, so the base step still sees the full
            // command list.
            ServoConfig.Commands = ServoConfig.Commands.Where(c => ServoCommand.IsGenericType(typeof(SerialCommand<>), c)).ToList();
        }

        /// <summary>
        /// A null or empty name is treated as no drive. The Name stored here is what ConnectAsync
        /// later relies on.
        /// </summary>
        public override async Task<bool> ExistAsync()
        {
            Name = await GetNameAsync();
            if (string.IsNullOrEmpty(Name))
                return false;

            return true;
        }

        /// <summary>
        /// This applies only to 8_1006 series numbers. It counts "10" in the second dash-separated
        /// part of Name when there are at least two dashes, so "A-1010-B" gives 2. If AxisCount is
        /// still 0, the whole name is searched instead.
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
            return await _communicateService.ReadStringAsync(57347u, 21u);
        }

        protected async Task<ServoNumber> GetServoSeriesNumberAsync()
        {
            // Series, sub-series and the third value come from consecutive registers 57344 to
            // 57346. The name starts right after them, at 57347.
            int series = await _communicateService.ReadAsync(57344u);
            int subSeries = await _communicateService.ReadAsync(57345u);
            int e = await _communicateService.ReadAsync(57346u);

            return new ServoNumber(series, subSeries, e);
        }

        public override async Task<string> GetDspVersionAsync()
        {
            int value = await _communicateService.ReadAsync(47u);

            return "v" + string.Format("{0:t}", value).PadLeft(4, '0').Insert(2, ".");
        }

        public override bool CanServoOn { get; }
    }
}
