/*
 * Loads four drive parameters, at primary addresses 685, 686, 690 and 691, from the parameter
 * table of the current device's servo number. It then reads their live values from the motor's
 * axis, and writes them back to it, through the shared adapter. InitializeParametersAsync must run
 * first, because it fills the Pn properties that ReadParametersAsync and WriteParametersAsync take
 * addresses and values from. Each property setter raises PropertyChanged so bound views refresh.
 * Failures are logged and rethrown as a new DataException for table lookups or IOException for
 * device access, without the original exception attached.
 */
namespace IXDELIA.PriraDex.Business.Homing.Models
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    using NLog;

    using IXDELIA.PriraDex.Global.Shared;
    using IXDELIA.PriraDex.Global.Shared.Models;
    using IXDELIA.PriraDex.Logic.Database.Providers;

    using IXDELIA.PriraDex.Business.Homing.Properties;

    #endregion // Using Directives

    public sealed class HomingControlStep2Model : INotifyPropertyChanged
    {
        #region Static Data Members

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion // Static Data Members

        #region Instance Data Members

        /// <summary>
        /// Backing field for Motor; it stays null until a motor is assigned.
        /// </summary>
        private Motor _motor;

        #endregion // Instance Data Members

        #region Constructors

        public HomingControlStep2Model()
        {
            // This one provider serves both the table existence check and the per-address lookups
            // in GetParameterAsync.
            _provider = new ParametersProvider();
        }

        #endregion // Constructors

        #region Instance Properties

        public Parameter Pn690
        {
            get { return _pn690; }
            set
            {
                _pn690 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn691
        {
            get { return _pn691; }
            set
            {
                _pn691 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn685
        {
            get { return _pn685; }
            set
            {
                _pn685 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn686
        {
            get { return _pn686; }
            set
            {
                _pn686 = value;
                OnPropertyChanged();
            }
        }

        public Motor Motor
        {
            // When no motor is set, each read returns a new default Motor that is not stored, so
            // changes made to it are lost and AxisNumber comes from its defaults.
            get { return _motor ?? new Motor(); }
            set
            {
                _motor = value;
                OnPropertyChanged();
            }
        }

        #endregion // Instance Properties

        #region Instance Methods

        public async Task InitializeParametersAsync()
        {
            try
            {
                // Lookups run one after another in this order; if one throws, the properties
                // before it are already replaced while the later ones keep their previous values.
                Pn685 = await GetParameterAsync(685);
                Pn686 = await GetParameterAsync(686);
                Pn690 = await GetParameterAsync(690);
                Pn691 = await GetParameterAsync(691);
            }
            catch (DataException)
            {
                // Only DataException is caught here; any other exception from the provider
                // propagates unchanged, and the rethrown one carries no message or inner
                // exception.
                Logger.Error("Cannot initialize parameters.");
                throw new DataException();
            }
        }

        public async Task ReadParametersAsync()
        {
            try
            {
                // The address order fixes the order of the returned values: index 0 is Pn685, 1 is
                // Pn686, 2 is Pn690, 3 is Pn691. If initialization has not completed, a null Pn
                // property throws here and ends up as the IOException below.
                var addresses = new[] { (uint)Pn685.Address, (uint)Pn686.Address, (uint)Pn690.Address, (uint)Pn691.Address };
                int[] values = await Instances.Adapter.ReadAsync(addresses, axisNumber: Motor.AxisNumber);
                if (null == values)
                    throw new IOException();

                // A result with fewer than four entries throws on indexing and is likewise
                // converted to IOException.
                Pn685.Value = values[0];
                Pn686.Value = values[1];
                Pn690.Value = values[2];
                Pn691.Value = values[3];
            }
            catch (Exception x)
            {
                Logger.Error(x, "Failed to read parameters.");
                // Every failure in the block, including the IOException thrown above for a null
                // result, is replaced by a new IOException after logging.
                throw new IOException();
            }
        }


        public async Task WriteParametersAsync()
        {
            // If any of the four values is unset, nothing is written and the method returns
            // without error.
            if (!Pn685.Value.HasValue || !Pn686.Value.HasValue || !Pn690.Value.HasValue || !Pn691.Value.HasValue)
                return;

            try
            {
                var parameters = new List<Tuple<uint, int>>
                {
                    Tuple.Create((uint)Pn685.Address, Pn685.Value.Value),
                    Tuple.Create((uint)Pn686.Address, Pn686.Value.Value),
                    Tuple.Create((uint)Pn690.Address, Pn690.Value.Value),
                    Tuple.Create((uint)Pn691.Address, Pn691.Value.Value)
                };
                // All four address/value pairs go to the adapter in a single call for the motor's
                // axis.
                await Instances.Adapter.WriteAsync(parameters, axisNumber: Motor.AxisNumber);
            }
            catch (Exception x)
            {
                Logger.Error(x, "Failed to write parameters.");
                throw new IOException();
            }
        }

        private async Task<Parameter> GetParameterAsync(uint primaryAddress)
        {
            // servoNumber is null when there is no current device, and it is passed on unchanged
            // to select the table.
            var servoNumber = Instances.CurrentDevice?.ServoNumber;
            if (!_provider.CheckIfDataExist(servoNumber))
            {
                Logger.Error("Cannot found parameter table with servo number {0}.", servoNumber);
                throw new DataException();
            }

            // Selects rows whose Address column equals the requested address; for example, 690
            // selects the row used for Pn690.
            var predicate = new Dictionary<string, object>
            {
                {"Address", primaryAddress}
            };
            var parameters = await _provider.GetItemsAsync<Parameter>(servoNumber, predicate);
            if (null == parameters || parameters.Count == 0)
            {
                Logger.Error("Cannot found parameter with address {0} with servo number {1}.", primaryAddress, servoNumber);
                throw new DataException();
            }

            // When several rows share the address, the first one returned is used.
            return parameters.FirstOrDefault();
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters pass no argument.
        /// </summary>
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

        /// <summary>
        /// Created in the constructor and used only by GetParameterAsync.
        /// </summary>
        private readonly ProviderBase _provider;

        #endregion // Instance Data Members

        private Parameter _pn690;

        private Parameter _pn691;

        private Parameter _pn685;

        private Parameter _pn686;
    }
}
