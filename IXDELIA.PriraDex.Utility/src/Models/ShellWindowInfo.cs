namespace IXDELIA.PriraDex.Utility.Models
{
    /// <summary>
    /// Size of the screen the main window fills; popups shown as major windows are sized from it.
    /// </summary>
    public class ShellWindowInfo
    {
        public double Height { get; set; }

        public double Width { get; set; }
    }
}
