namespace IXDELIA.PriraDex.Utility.Interfaces
{
    /// <summary>
    /// Told when its popup window has loaded.
    /// </summary>
    public interface IPopupShowAware
    {
        void OnLoaded();
    }
}
