/*
 * Keeps the encoder setting screen's state and moves the encoder model between that state and the
 * device. The constructor fills the choices from the EncoderModel enum. ReadEncoderModelAsync
 * reads the device value and selects the matching choice. WriteEncoderModelAsync rewrites that
 * value from the current selection. Both use the axis number of Motor and raise PropertyChanged so
 * a bound view refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.EncoderSetting.Enumerations;
using IXDELIA.PriraDex.Business.EncoderSetting.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using NLog;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.EncoderSetting.Models
{
    public sealed class MainPanelModel : INotifyPropertyChanged
    {
        private Global.Shared.Models.Motor _motor;
        /// <summary>
        /// The device address that both reads and writes use for the encoder model.
        /// </summary>
        private const uint EncoderModeAddress = 0x348;
        private const int EncoderModeBitNo = 0;
        private IList<EnumItem> _encoderModes;
        private EnumItem _selectedEncoderMode;

        public MainPanelModel()
        {
            // The list is built once here; the read and write methods look up choices in it by
            // their Value.
            EncoderModes = Global.Shared.Models.EnumItem.CreateEnumItems(typeof (EncoderModel));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IList<EnumItem> EncoderModes
        {
            get { return _encoderModes; }
            set
            {
                _encoderModes = value;
                OnPropertyChanged("EncoderModes");
            }
        }

        public EnumItem SelectedEncoderMode
        {
            get { return _selectedEncoderMode; }
            set
            {
                _selectedEncoderMode = value;
                OnPropertyChanged("SelectedEncoderMode");
            }
        }

        public Global.Shared.Models.Motor Motor
        {
            // While no motor is set, the getter returns a new Motor on each call without storing
            // it, so reads and writes use that object's default axis number.
            get { return _motor ?? new Global.Shared.Models.Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged("Motor");
            }
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public async Task ReadEncoderModelAsync()
        {
            int rawValue;
            try
            {
                rawValue = await Instances.Adapter.ReadAsync(EncoderModeAddress, Motor.AxisNumber);
            }
            catch (Exception e)
            {
                // The logged exception keeps the failure details, because the IOException thrown
                // next carries no inner exception.
                Logger.Error(e, $"Failed to read encoder model.");
                throw new IOException();
            }

            // Pulls the encoder model out of the raw register value, with bit 0 as the start and
            // 16 as the width argument.
            var encoderModel = Methods.GetNumberBit((uint) rawValue, EncoderModeBitNo, 16);
            // For example, a raw value of 5 selects the item whose Value is 5. A value that no
            // item carries, such as 4, leaves the selection null.
            SelectedEncoderMode = EncoderModes.FirstOrDefault(x => x.Value == encoderModel);
            // The property has already been set to null at this point, so bindings see no
            // selection even though an exception follows.
            if (SelectedEncoderMode == null)
            {
                Logger.Error($"Servo's bus type {encoderModel} is not supported.");
                throw new NotSupportedException();
            }
        }

        public async Task WriteEncoderModelAsync()
        {
            // With nothing selected, the user is warned and the device is neither read nor
            // written.
            if(SelectedEncoderMode == null)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.NoEncoderTypeSelected, Resources.EncoderSetting);
                return;
            }
            var encoderMode = SelectedEncoderMode.Value;
            try
            {
                // The register is read first so that bits outside the encoder field keep their
                // current values when the field is rewritten.
                var rawValue = (uint) await Instances.Adapter.ReadAsync(EncoderModeAddress, Motor.AxisNumber);
                Methods.SetNumberBit(ref rawValue, EncoderModeBitNo, (uint) encoderMode, 16);
                await Instances.Adapter.WriteAsync(EncoderModeAddress, (int) rawValue, Motor.AxisNumber);
                MessageBoxHelper.ShowMessageBox(WarningLevel.Info, Resources.DownloadDone, Resources.EncoderSetting);
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Failed to write encoder model {encoderMode}.");
                throw new IOException();
            }
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // If there are no subscribers, the handler is null and no event is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
