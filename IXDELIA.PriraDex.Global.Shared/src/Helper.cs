using System.ComponentModel;

namespace IXDELIA.PriraDex.Global.Shared
{
    public static class Helper
    {
        /// <summary>
        /// Raises a PropertyChanged event through the handler its owner passes in; nothing happens
        /// while no one listens.
        /// </summary>
        public static void OnPropertyChanged(PropertyChangedEventHandler handler, object sender, PropertyChangedEventArgs e)
        {
            handler?.Invoke(sender, e);
        }
    }
}
