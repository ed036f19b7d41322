/*
 * Event data that asks handlers whether two rows' cells in one template column of a DataGrid may
 * be merged. The grid, column and rows are fixed at construction. Handlers answer through
 * Mergable, which starts false.
 */
using System;
using System.Windows.Controls;

namespace IXDELIA.PriraDex.Alarms.Models
{
    public class MergeCellConfirmEventArgs : EventArgs
    {
        public DataGrid DataGridOwner { get; private set; }

        public DataGridTemplateColumn Column { get; private set; }

        public DataGridRow Row1 { get; private set; }

        public DataGridRow Row2 { get; private set; }

        public bool Mergable { get; set; }

        public MergeCellConfirmEventArgs(DataGrid dataGrid,
            DataGridTemplateColumn column, DataGridRow row1, DataGridRow row2)
        {
            DataGridOwner = dataGrid;
            Column = column;
            Row1 = row1;
            Row2 = row2;
            Mergable = false;
        }
    }
}
