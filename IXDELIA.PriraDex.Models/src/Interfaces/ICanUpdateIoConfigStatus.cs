using System;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Models.Interfaces
{
    /// <summary>
    /// Series-specific rules for editing the IO configuration table.
    /// </summary>
    public interface ICanUpdateIoConfigStatus
    {
        string ServoName { get; set; }
        string ServoNo { get; }
        IoConfigType IoType { get; set; }
        bool CanUpdate(string rowkey, int column, int row, int targetValue);
        Tuple<bool, string> IsValidateState(int[,] map);
    }
}
