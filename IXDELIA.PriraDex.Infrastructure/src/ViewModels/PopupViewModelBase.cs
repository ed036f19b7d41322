/*
 * Base for popup view models: a title and icon set only by derived classes, plus an Enabled flag
 * that starts false and notifies bindings on change.
 */
using System.Windows.Media;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Infrastructure.ViewModels
{
    public abstract class PopupViewModelBase : BindableBase, IPopupViewModel
    {
        private bool _enabled;
        public string Title { get; protected set; }
        public ImageSource Icon { get; protected set; }

        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }
    }
}
