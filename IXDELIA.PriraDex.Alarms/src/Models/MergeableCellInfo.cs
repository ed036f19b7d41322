/*
 * Value struct that groups a DataGrid cell with its grid, template column and row.
 */
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Alarms.Models
{
    public struct MergeableCellInfo
    {
        public DataGrid DataGridOwner;
        public DataGridTemplateColumn Column;
        public DataGridRow Row;
        public DataGridCell Cell;
    }
}
