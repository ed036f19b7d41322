using System.Collections.ObjectModel;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    /// <summary>
    /// The rows the double-cursor window shows; DoubleCursorState refills them on every move.
    /// </summary>
    public class DoubleCursorInfoWindowViewModel
    {
        public ObservableCollection<DoubleCursorInfoWindowModel> CursorInfo { get; } = new ObservableCollection<DoubleCursorInfoWindowModel>();
    }
}
