/*
 * Event arguments carrying the row and column index of a clicked grid cell.
 */
using System;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls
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
