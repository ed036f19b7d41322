/*
 * Lets servos named ED3L edit only some cells of an IO configuration map and treats every map as
 * valid. The constructor fixes the configuration type to SeriesConfig.
 */
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Interfaces;
using System;

namespace IXDELIA.PriraDex.InjectionModels
{
    public class ED3LCanUpdateIoConfig : ICanUpdateIoConfigStatus
    {
        public string ServoName { get; set; } = "ED3L";

        public string ServoNo { get; } = "10_1_1";

        public ED3LCanUpdateIoConfig()
        {
            this.IoType = IoConfigType.SeriesConfig;
        }

        /// <summary>
        /// 允许更改IO配置 
        /// </summary>
        public bool CanUpdate(string rowkey, int column, int row, int targetValue)
        {
            // Rows 0 to 7 are editable in any column. From row 8 on, only columns 0, 4 and 5 are;
            // for example, row 9 column 3 gives false.
            return row < 8 || column == 4 || column == 5 || column == 0;
        }

        public Tuple<bool, string> IsValidateState(int[,] map)
        {
            return Tuple.Create(true, "");
        }

        public IoConfigType IoType { get; set; }
    }
}
