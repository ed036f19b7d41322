/*
 * Delegate signature for events that carry a merge-cell confirmation request.
 */
namespace IXDELIA.PriraDex.Alarms.Models
{
    public delegate void MergeCellConfirmEventHandler(object sender, MergeCellConfirmEventArgs e);
}
