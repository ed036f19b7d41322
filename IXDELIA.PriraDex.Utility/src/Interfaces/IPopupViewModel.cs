using System.Windows.Media;

namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// View model of a popup window; its title and icon are copied to the window.
    /// </summary>
    public interface IPopupViewModel
    {
        string Title { get; }

        ImageSource Icon { get; }
    }
}
