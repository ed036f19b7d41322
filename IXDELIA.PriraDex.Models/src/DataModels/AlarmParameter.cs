using IXDELIA.PriraDex.Models.Attributes;

namespace IXDELIA.PriraDex.Models.DataModels
{
    /// <summary>
    /// 报警参数. A row of the Alarm table; Id is the alarm number the drive reports and the texts
    /// are resource keys. Time is set when the alarm is shown.
    /// </summary>
    public class AlarmParameter
    {
        private string _alarmId;

        [DatabaseColumn]
        public int Id { get; set; }

        /// <summary>
        /// Display form of the alarm number, "A." and two hex digits as the alarm popup shows it
        /// (16 is A.10) unless set otherwise.
        /// </summary>
        public string AlarmId
        {
            get => _alarmId ?? $"A.{Id:X2}";
            set => _alarmId = value;
        }

        [DatabaseColumn]
        public string Name { get; set; }

        [DatabaseColumn]
        public string Description { get; set; }

        [DatabaseColumn]
        public string Correction_Measures { get; set; }

        [DatabaseColumn]
        public string Remark { get; set; }

        public string Time { get; set; }
    }
}
