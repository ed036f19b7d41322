/*
 * Carries a row index and a column index as event data; both stay settable after construction and
 * are stored without any range check.
 */
using System;

namespace IXDELIA.Controls.UserControls
{
    public class CellPosition : EventArgs
    {
        public CellPosition(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; set; }

        public int ColumnIndex { get; set; }
    }
}
