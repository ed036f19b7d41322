/*
 * Holds the mechanical features panel's grid settings: the analysis mode, whose choices come from
 * an items source type, and the motor, which is hidden from the grid. Each setter stores the value
 * and then raises PropertyChanged with the caller's property name, so bound views refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using IXDELIA.PriraDex.Business.MechanicalFeatures.DataServices;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.MechanicalFeatures.Models
{
    /// <summary>
    /// Settings of the mechanical features panel shown in its property grid.
    /// </summary>
    public sealed class MainPanelModel : INotifyPropertyChanged
    {
        private MechanicalFeaturesMode _mechanicalFeaturesMode;
        private Motor _motor;

        public event PropertyChangedEventHandler PropertyChanged;

        [ItemsSource(typeof(MechanicalFeaturesModeItemsSourceItemsSource))]
        public MechanicalFeaturesMode MechanicalFeaturesMode
        {
            get { return _mechanicalFeaturesMode; }
            set
            {
                // No equality check is made, so assigning the same mode again still raises a
                // change notification.
                _mechanicalFeaturesMode = value;
                OnPropertyChanged();
            }
        }

        [Browsable(false)]
        public Motor Motor
        {
            // While nothing or null is stored, each read returns a new default Motor, so two reads
            // give different objects and changes made to one are not kept.
            get { return _motor ?? new Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
