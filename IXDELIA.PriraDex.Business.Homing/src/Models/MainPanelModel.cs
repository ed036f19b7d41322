/*
 * Holds state for a wizard panel: the list of page types to show, a flag that enables
 * confirmation, and the motor being worked on. Each setter stores the value and raises
 * PropertyChanged with its property name, so bindings update whenever a property is replaced.
 */
namespace IXDELIA.PriraDex.Business.Homing.Models
{
    #region Using Directives

    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using IXDELIA.PriraDex.Global.Shared.Models;

    using IXDELIA.PriraDex.Business.Toolkit.UserControls.Wizard;

    using IXDELIA.PriraDex.Business.Homing.Properties;

    #endregion // Using Directives

    public sealed class MainPanelModel : INotifyPropertyChanged
    {
        #region Constructors

        public MainPanelModel()
        {
            // PageTypes starts as an empty list rather than null. Adding or removing items later
            // raises no change notification; only assigning a new list does.
            PageTypes = new List<WizardPageType>();
        }

        #endregion // Constructors

        #region Instance Properties

        public bool ConfimEnabled
        {
            get { return _confimEnabled; }
            set
            {
                _confimEnabled = value;
                OnPropertyChanged();
            }
        }

        public List<WizardPageType> PageTypes
        {
            get { return _pageTypes; }
            set
            {
                _pageTypes = value;
                OnPropertyChanged();
            }
        }

        public Motor Motor
        {
            // Without an assigned motor, each read yields a new default Motor that is not stored.
            get { return _motor ?? new Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged();
            }
        }

        #endregion // Instance Properties

        #region Instance Methods

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion // Instance Methods

        #region Instance Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion // Instance Events

        #region Instance Data Members

        private List<WizardPageType> _pageTypes;

        private Motor _motor;

        /// <summary>
        /// Confirmation starts enabled until a caller sets it otherwise.
        /// </summary>
        private bool _confimEnabled = true;

        #endregion // Instance Data Members
    }
}
