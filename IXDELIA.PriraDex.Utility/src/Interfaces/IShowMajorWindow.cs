namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Marks popup content that is sized to the main window.
    /// </summary>
    public interface IShowMajorWindow
    {
    }
}
