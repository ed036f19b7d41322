/*
 * Holds a servo's homing setup for a bindable panel: the homing method selection stored under
 * Pn680 and four numeric parameters (Pn685, Pn686, Pn690, Pn691). Every property setter raises
 * PropertyChanged so a bound view follows changes. InitializeParametersAsync has to run before any
 * read or write, because those methods take the register addresses from the Parameter properties
 * it fills. The read methods fetch values from the device through Adapter on the motor's axis and
 * map the method id onto HomingMethodEnumItems. The write methods send the selection and values
 * back. Device failures are logged and surfaced as IOException, and an unknown method id as
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.LinearHoming.Enumerations;
using IXDELIA.PriraDex.Business.Toolkit.Properties;
using IXDELIA.PriraDex.Global.Shared;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;

namespace IXDELIA.PriraDex.Business.LinearHoming.Models
{
    /// <summary>
    /// Represents the main panel's model
    /// </summary>
    public sealed class MainPanelModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// A NLog logger
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A backing motor field
        /// </summary>
        private Motor _motor;

        /// <summary>
        /// A backing Pn680 field
        /// </summary>
        private Parameter _pn680;

        /// <summary>
        /// A backing Pn690 field
        /// </summary>
        private Parameter _pn690;

        /// <summary>
        /// A backing Pn691 field
        /// </summary>
        private Parameter _pn691;

        /// <summary>
        /// A backing Pn685 field
        /// </summary>
        private Parameter _pn685;

        /// <summary>
        /// A backing Pn686 field
        /// </summary>
        private Parameter _pn686;

        /// <summary>
        /// A backing homingMethodEnumItems field
        /// </summary>
        private IList<EnumItem> _homingMethodEnumItems;

        /// <summary>
        /// A backing selectedHomingMethodEnumItem field
        /// </summary>
        private EnumItem _selectedHomingMethodEnumItem;

        /// <summary>
        /// A backing expanded field
        /// </summary>
        private bool _expanded;

        public Motor Motor
        {
            // Until a Motor is assigned, each get returns a new default Motor, so reading
            // AxisNumber doesn't fail on null, but nothing set on that temporary instance is kept.
            get { return _motor ?? new Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged("Motor");
            }
        }

        public IList<EnumItem> HomingMethodEnumItems
        {
            get { return _homingMethodEnumItems; }
            set
            {
                _homingMethodEnumItems = value;
                OnPropertyChanged("HomingMethodEnumItems");
            }
        }

        public EnumItem SelectedHomingMethodEnumItem
        {
            get { return _selectedHomingMethodEnumItem; }
            set
            {
                _selectedHomingMethodEnumItem = value;
                OnPropertyChanged("SelectedHomingMethodEnumItem");
            }
        }

        public Parameter Pn680
        {
            get { return _pn680; }
            set
            {
                _pn680 = value;
                OnPropertyChanged("Pn680");
            }
        }

        public Parameter Pn690
        {
            get { return _pn690; }
            set
            {
                _pn690 = value;
                OnPropertyChanged("Pn690");
            }
        }

        public Parameter Pn691
        {
            get { return _pn691; }
            set
            {
                _pn691 = value;
                OnPropertyChanged("Pn691");
            }
        }

        public Parameter Pn685
        {
            get { return _pn685; }
            set
            {
                _pn685 = value;
                OnPropertyChanged("Pn685");
            }
        }

        public Parameter Pn686
        {
            get { return _pn686; }
            set
            {
                _pn686 = value;
                OnPropertyChanged("Pn686");
            }
        }

        public bool Expanded
        {
            get { return _expanded; }
            set
            {
                _expanded = value;
                OnPropertyChanged("Expanded");
            }
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MainPanelModel"/> class
        /// </summary>
        public MainPanelModel()
        {
            // Built once from HomingMethodMode; ReadHomingMethodAsync matches device values
            // against each item's Value, so only ids defined in that enum can be selected.
            HomingMethodEnumItems = EnumItem.CreateEnumItems(typeof (HomingMethodMode));
        }

        #endregion


        #region Methods

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes raising the event a no-op when nothing is
            // subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async Task InitializeParametersAsync()
        {
            // The lookups run one after another for the current device's servo number; the rest of
            // the class uses only each result's Address and Value.
            Pn680 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 680);
            Pn685 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 685);
            Pn686 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 686);
            Pn690 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 690);
            Pn691 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 691);
        }

        public async Task ReadHomingMethodAsync()
        {
            int methodId;
            try
            {
                // The single value at Pn680's address on the motor's axis is the homing method id.
                methodId = await Adapter.ReadAsync((uint)Pn680.Address, Motor.AxisNumber);
            }

            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to read homing method.");
                // The cause is only logged, so callers receive a bare IOException with no inner
                // exception.
                throw new IOException();
            }


            // The first item whose Value equals the id is selected; an id not in the list sets the
            // selection to null before the check below throws, so a bound view is cleared as well.
            SelectedHomingMethodEnumItem = HomingMethodEnumItems.FirstOrDefault(x => x.Value == methodId);

            if (SelectedHomingMethodEnumItem == null)
            {
                Logger.Error("Servo's homing method {0} is not supported.", methodId);
                throw new NotSupportedException();
            }
        }

        public async Task ReadParametersAsync()
        {
            try
            {
                // The order of addresses fixes the order of results: index 0 is Pn685, 1 Pn686, 2
                // Pn690, 3 Pn691, and the assignments below depend on it.
                var addresses = new uint[] { (uint)Pn685.Address, (uint)Pn686.Address, (uint)Pn690.Address, (uint)Pn691.Address };
                var values = await Adapter.ReadAsync(addresses, Motor.AxisNumber);

                // A null result is thrown as IOException here, then caught below, logged and
                // thrown again as a new IOException.
                if (values != null)
                {
                    Pn685.Value = values[0];
                    Pn686.Value = values[1];
                    Pn690.Value = values[2];
                    Pn691.Value = values[3];
                }

                else
                    throw new IOException();
            }

            catch (Exception ex)
            {
                // Any failure in the block, including a missing Parameter, ends up as this log
                // entry and an IOException.
                Logger.Error(ex, "Failed to read parameters.");
                throw new IOException();
            }
        }

        public async Task WriteHomingModeAsync()
        {
            // With no selection the method returns without writing and without signalling an
            // error.
            if (SelectedHomingMethodEnumItem != null)
            {
                var methodId = SelectedHomingMethodEnumItem.Value;
                try
                {
                    // The selected item's Value is written back to the same Pn680 address that
                    // ReadHomingMethodAsync reads.
                    await Adapter.WriteAsync((uint)Pn680.Address, methodId, Motor.AxisNumber);
                }

                catch (Exception ex)
                {
                    // The id is included in the log entry, while the thrown IOException carries
                    // neither the id nor the cause.
                    Logger.Error(ex, "Failed to write homing method {0}.", methodId);
                    throw new IOException();
                }
            }
        }

        public async Task WriteParametersAsync()
        {
            // All four values must be present; if any is null nothing is written and the method
            // returns quietly, so a partial set never reaches the device.
            if (Pn685.Value.HasValue && Pn686.Value.HasValue && Pn690.Value.HasValue && Pn691.Value.HasValue)
            {
                try
                {
                    // Address and value pairs are sent together in a single call for the motor's
                    // axis, in the same order that ReadParametersAsync uses.
                    var values = new List<Tuple<uint, int>>
                    {
                        Tuple.Create((uint)Pn685.Address, Pn685.Value.Value),
                        Tuple.Create((uint)Pn686.Address, Pn686.Value.Value),
                        Tuple.Create((uint)Pn690.Address, Pn690.Value.Value),
                        Tuple.Create((uint)Pn691.Address, Pn691.Value.Value)
                    };

                    await Adapter.WriteAsync(values, Motor.AxisNumber);
                }

                catch (Exception ex)
                {
                    // As in the other methods, the cause is only logged and the caller sees a new
                    // IOException.
                    Logger.Error(ex, "Failed to write parameters.");
                    throw new IOException();
                }
            }
        }

        #endregion
    }
}
