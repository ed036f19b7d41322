using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Jog.Annotations;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using NLog;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Jog.Models
{
    /// <summary>
    /// The jog settings (Pn305 jog speed, Pn306/Pn307 acceleration and deceleration times), the
    /// servo state of the dialog and the speed feedback of the monitored axis.
    /// </summary>
    public class JogModel : INotifyPropertyChanged
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Milliseconds between two speed feedback reads.
        /// </summary>
        private const int MonitoringInterval = 200;

        private Parameter _pn305;
        private Parameter _pn306;
        private Parameter _pn307;
        private bool _isServoOn;
        private bool _servoEnabled = true;
        private MotorExtend _selectedMotor;
        private int? _speedFeedback;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the monitored axis can no longer be read, so a running jog animation stops.
        /// </summary>
        public event EventHandler AnimationHandler;

        public Parameter Pn305
        {
            get => _pn305;
            set
            {
                _pn305 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn306
        {
            get => _pn306;
            set
            {
                _pn306 = value;
                OnPropertyChanged();
            }
        }

        public Parameter Pn307
        {
            get => _pn307;
            set
            {
                _pn307 = value;
                OnPropertyChanged();
            }
        }

        public bool IsServoOn
        {
            get => _isServoOn;
            set
            {
                _isServoOn = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// False once the drive is disconnected: the servo can no longer be switched.
        /// </summary>
        public bool ServoEnabled
        {
            get => _servoEnabled;
            set
            {
                _servoEnabled = value;
                OnPropertyChanged();
            }
        }

        public MotorExtend SelectedMotor
        {
            get => _selectedMotor;
            set
            {
                _selectedMotor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The monitored axis's speed feedback (Jog_SpeedFeedbackCommand), signed.
        /// </summary>
        public int? SpeedFeedback
        {
            get => _speedFeedback;
            set
            {
                _speedFeedback = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loads Pn305, Pn306 and Pn307 of the current drive from the database.
        /// </summary>
        public async Task InitializeParametersAsync()
        {
            Pn305 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 305) ?? throw new DataException("Pn305");
            Pn306 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 306) ?? throw new DataException("Pn306");
            Pn307 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 307) ?? throw new DataException("Pn307");
        }

        /// <summary>
        /// Reads the three settings of an axis from the drive; a failed read is an IOException.
        /// </summary>
        public async Task ReadParametersAsync(uint axisNumber)
        {
            int[] values;
            try
            {
                values = await Adapter.ReadAsync(new[] { (uint)Pn305.Address, (uint)Pn306.Address, (uint)Pn307.Address }, axisNumber);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to read jog parameters of axis {0}.", axisNumber);
                throw new IOException();
            }

            if (values == null)
            {
                throw new IOException();
            }

            Pn305.Value = values[0];
            Pn306.Value = values[1];
            Pn307.Value = values[2];
        }

        /// <summary>
        /// Reads the axis's speed feedback until the token is cancelled. A failed read ends the
        /// monitoring and raises AnimationHandler.
        /// </summary>
        public void StartMonitoring(CancellationToken token, uint axisNumber)
        {
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var value = await Adapter.ReadAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Jog_SpeedFeedbackCommand, axisNumber);
                        SpeedFeedback = (short)value;
                        await Task.Delay(MonitoringInterval, token);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e, "Failed to read speed feedback of axis {0}.", axisNumber);
                        SpeedFeedback = null;
                        AnimationHandler?.Invoke(this, EventArgs.Empty);
                        return;
                    }
                }
            }, token);
        }

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
