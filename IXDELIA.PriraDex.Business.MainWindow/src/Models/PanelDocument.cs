using IXDELIA.PriraDex.Global.Shared.Models;
using Xceed.Wpf.AvalonDock.Layout;

namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// One open panel: its view, the motor it was opened for and the hash code that tells it from
    /// another panel of the same view and motor (a close request names the panel by these three).
    /// </summary>
    public class PanelDocument
    {
        public object Content { get; set; }

        public Motor Motor { get; set; }

        public int HashCode { get; set; }

        /// <summary>
        /// The document that shows the view in the docking layout.
        /// </summary>
        public LayoutDocument Document { get; set; }
    }
}
