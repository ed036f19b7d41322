using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// The features of the drive in use, which decide the tool bar buttons available.
    /// </summary>
    public class ToolBarModel
    {
        public ServoFeatures ServoFeatures { get; set; }
    }
}
