using IXDELIA.PriraDex.Global.Shared.Models;
using System;
using System.ComponentModel;

namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    /// <summary>
    /// The base interface of all view models.
    /// <para>Note: Please do not overriding the <see cref="INotifyPropertyChanging"/> event.</para>
    /// </summary>
    public interface IViewModel : IDisposable
    {
        /// <summary>
        /// A callback method to be called when the scroll viewer is loaded.
        /// This is like a Loaded event callback.
        /// </summary>
        /// <param name="motor">value to pass when call this method</param>
        void OnLoaded(Motor motor = null);
    }
}
