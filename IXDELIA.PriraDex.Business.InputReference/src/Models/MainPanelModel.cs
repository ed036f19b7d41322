/*
 * Holds the wizard page types and the motor shown by the main panel, and raises PropertyChanged
 * whenever either property is assigned so that bound views can refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.InputReference.Properties;
using IXDELIA.PriraDex.Business.Toolkit.UserControls.Wizard;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    public sealed class MainPanelModel: INotifyPropertyChanged
    {
        private List<WizardPageType> _wizardPageTypes;
        private Motor _motor;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<WizardPageType> WizardPageTypes
        {
            get => _wizardPageTypes;
            set
            {
                _wizardPageTypes = value;
                OnPropertyChanged(nameof(WizardPageTypes));
            }
        }

        public Motor Motor
        {
            // With no motor assigned, each read returns a new, unstored Motor, so changes made to
            // that instance are not kept.
            get => _motor ?? new Motor();
            set
            {
                _motor = value;
                OnPropertyChanged(nameof(Motor));
            }
        }

        public MainPanelModel()
        {
            // Assigning through the property raises PropertyChanged, but nothing can be subscribed
            // yet during construction.
            WizardPageTypes = new List<WizardPageType>();
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
