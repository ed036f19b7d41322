/*
 * View model for step 6 of the position-and-contact guide. Besides the load and confirm behaviour
 * of ViewModelBase, it exposes four commands that copy values from the view into Pn6810, Pn6811,
 * Pn6812 and Pn682 on its model. The constructor decides once, from the current device's servo
 * number, whether Pn682 is shown.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Global.Shared.Enumerations;
    using static Global.Shared.Instances;
    using Global.Shared.Interfaces;
    using Global.Shared.Models;
    using Models;

    /// <summary>
    /// 位置与接触控制指导界面步骤6
    /// </summary>
    internal class PositionControlContactInstructStep6ViewModel : ViewModelBase
    {
        public PositionControlContactInstructStep6ViewModel()
        {
            Model = new PositionControlContactInstructStep6Model();
            Pn6810ValueChangedCommand = new RelayCommand(Pn6810ValueChanged);
            Pn6811ValueChangedCommand = new RelayCommand(Pn6811ValueChanged);
            Pn6812ValueChangedCommand = new RelayCommand(Pn6812ValueChanged);
            Pn682ValueChangedCommand = new RelayCommand(Pn682ValueChanged);

            var servoNumber = CurrentDevice.ServoNumber;
            // Hidden only for the G7 series with sub-series 3; the check runs once, at
            // construction, so a later device change does not re-evaluate it.
            if (servoNumber.Series == ServoSeries.G7 && servoNumber.SubSeries == 3)
            {
                Pn682Visibility = Visibility.Collapsed;
            }
            else
            {
                Pn682Visibility = Visibility.Visible;
            }
        }

        public ICommand Pn682ValueChangedCommand { get; }

        public Visibility Pn682Visibility { get; }

        public PositionControlContactInstructStep6Model Model { get; }

        public ICommand Pn6810ValueChangedCommand { get; }

        public ICommand Pn6811ValueChangedCommand { get; }

        public ICommand Pn6812ValueChangedCommand { get; }

        protected override ModelBase ModelBase => Model;

        private void Pn682ValueChanged(object obj)
        {
            // Convert.ToInt32 takes the command parameter as a boxed number or a numeric string:
            // null gives 0, a double is rounded to the nearest even integer (2.5 becomes 2), and a
            // non-numeric string throws FormatException.
            var value = Convert.ToInt32(obj);
            Model.Pn682.Value = value;
        }

        private void Pn6812ValueChanged(object obj)
        {
            var value = Convert.ToInt32(obj);
            Model.Pn6812.Value = value;
        }

        private void Pn6811ValueChanged(object obj)
        {
            var value = Convert.ToInt32(obj);
            Model.Pn6811.Value = value;
        }

        private void Pn6810ValueChanged(object obj)
        {
            var value = Convert.ToInt32(obj);
            Model.Pn6810.Value = value;
        }
    }
}
