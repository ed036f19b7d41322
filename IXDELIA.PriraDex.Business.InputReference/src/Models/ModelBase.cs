/*
 * Base for models that mirror a list of device parameters for one motor axis. Subclasses fill
 * AvailableParameters in InitializeParametersAsync. ReadParametersAsync then loads their values
 * from the adapter, and WriteParametersAsync sends them back. Parameters with a SubNo are handled
 * as parts of a parent register: a read extracts the part, and a write reads the parent, merges
 * the new value and writes it back. Plain parameters are written together in one batched call.
 * Failures are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.InputReference.Properties;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    public abstract class ModelBase: INotifyPropertyChanged
    {
        private Motor _motor;

        protected readonly List<Parameter> AvailableParameters;

        public event PropertyChangedEventHandler PropertyChanged;

        public Motor Motor
        {
            // With no motor assigned, each read returns a new Motor, so AxisNumber comes from a
            // default instance.
            get => _motor ?? new Motor();
            set
            {
                _motor = value;
                OnPropertyChanged(nameof(Motor));
            }
        }

        protected ModelBase()
        {
            AvailableParameters = new List<Parameter>();
        }

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public async Task ReadParametersAsync()
        {
            // Addresses are sent in list order, and the loop below maps each returned value back
            // by the same index. The order of AvailableParameters must therefore stay unchanged
            // between the read request and the assignment.
            var addresses = AvailableParameters.Select(p => (uint) p.Address).ToArray();
            int[] values;
            try
            {
                values = await Instances.Adapter.ReadAsync(addresses, Motor.AxisNumber);
            }
            catch (IOException e)
            {
                Logger.Error(e, "Failed to read parameters.");
                throw;
            }

            // A null result is treated as a failed read, the same as an IOException from the
            // adapter.
            if (values == null)
            {
                var exception = new IOException("Failed to read parameters.");
                Logger.Error(exception);
                throw exception;
            }

            for (int i = 0; i < values.Length; i++)
            {
                uint value = (uint) values[i];
                var parameter = AvailableParameters[i];
                if (parameter.SubNo.HasValue)
                {
                    // The raw register value, SubNo and the base of the data type are passed to
                    // Methods.GetNumberBit, and its result is stored as the parameter value.
                    parameter.Value = (int) Methods.GetNumberBit(value, parameter.SubNo.Value, parameter.DataType.ToBase());
                }
                else
                {
                    parameter.Value = (int) value;
                }

            }
        }

        public async Task WriteParametersAsync()
        {
            // Every parameter must have a value before anything is written. If one lacks a value,
            // nothing reaches the device.
            if (AvailableParameters.Any(p => !p.Value.HasValue))
            {
                Logger.Error("One of the Value in parameters is null.");
                throw new IOException();
            }
            try
            {
                var pairs = new List<Tuple<uint, int>>();
                foreach (var parameter in AvailableParameters)
                {
                    if (parameter.SubNo.HasValue)
                    {
                        // The parent register is looked up by the parameter's own address for the
                        // current device's servo number. If no parent is found, the parameter is
                        // not written.
                        var parentParameter = await ParametersProvider.GetParameterAsync(
                            Instances.CurrentDevice.ServoNumber, (uint) parameter.Address);
                        if (parentParameter != null)
                        {
                            try
                            {
                                // This is a read-modify-write: the other bits of the parent keep
                                // their current device values. Each part parameter issues its own
                                // read and write immediately, before the batched plain writes.
                                uint value = (uint) await Instances.Adapter.ReadAsync((uint) parentParameter.Address,
                                    Motor.AxisNumber);
                                Methods.SetNumberBit(ref value, parameter.SubNo.Value, (uint) parameter.Value.Value,
                                    parameter.DataType.ToBase());
                                await Instances.Adapter.WriteAsync((uint) parentParameter.Address, (int) value,
                                    Motor.AxisNumber);
                            }
                            catch (Exception e)
                            {
                                Logger.Error(e, "Failed to read parameter {0}.", parentParameter.PrimaryNo);
                                throw;
                            }
                        }
                    }
                    else
                    {
                        pairs.Add(Tuple.Create((uint) parameter.Address, parameter.Value.Value));
                    }
                }
                // If every parameter is a part parameter, the batch call is skipped.
                if (pairs.Count > 0)
                {
                    await Instances.Adapter.WriteAsync(pairs, Motor.AxisNumber);
                }
            }
            catch (IOException e)
            {
                // Only IOException is logged here. Other exception types propagate without this
                // message.
                Logger.Error(e, "Failed to write parameters.");
                throw;
            }
        }

        /// <summary>
        /// Implementations are expected to populate AvailableParameters. Reading and writing act
        /// only on what that list contains.
        /// </summary>
        public abstract Task InitializeParametersAsync();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    }
}
