/*
 * Panel view model contract adding render, close-preview and activation callbacks and a settable
 * HashCode to IViewModel.
 */
using System;

namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    public interface IPanel : IViewModel,IDisposable
    {
        int HashCode { get; set; }
        void OnRender();
        bool PreviewClose();
        void OnIsActiveChanged(bool isActive);
    }
}
