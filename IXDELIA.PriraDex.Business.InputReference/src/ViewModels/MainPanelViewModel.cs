/*
 * Builds the input-reference panel's wizard by reading the active control mode of the current
 * servo and choosing an ordered list of guide pages for it. OnLoaded and OnIsActiveChanged both
 * lead to OnRender. OnRender reloads the control-mode items from the parameter database only when
 * the device's servo number changes. It then asks Methods for the mode of the motor's axis and
 * calls SetSteps only when that mode differs from the last one seen. SetSteps replaces
 * Model.WizardPageTypes with a fresh list whose pages carry Model.Motor, and Dispose clears the
 * cached mode and the page list.
 */
namespace IXDELIA.PriraDex.Business.InputReference.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using Global.Shared;
    using Global.Shared.Enumerations;
    using static Global.Shared.Instances;
    using Global.Shared.Interfaces;
    using Global.Shared.Models;
    using Properties;
    using Logic.Database.Providers;
    using Models;
    using NLog;
    using NotSupportedException = System.NotSupportedException;
    using Toolkit.Extensions;
    using Views;

    /// <summary>
    /// 输入参考面板的视图模型。
    /// </summary>
    public class MainPanelViewModel : IPanel
    {
        /// <summary>
        /// Logger for the read and mode errors caught in OnRender.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Items describing the control modes, filled by ExtractControlModeItems and handed to
        /// Methods.GetControlModeAsync; null until the first extraction completes.
        /// </summary>
        private ObservableCollection<EnumItem> _controlModeItems;
        /// <summary>
        /// Mode the current page list was built for; null means no list has been built yet or
        /// Dispose reset it, which forces SetSteps on the next render.
        /// </summary>
        private ControlMode? _lastControlMode;
        /// <summary>
        /// Servo number, as a string, that _controlModeItems were loaded for; it starts null, so
        /// the first render loads the items.
        /// </summary>
        private string _servoNumber;
        /// <summary>
        /// Database provider used to look up the parameter record from which the control-mode items
        /// are built.
        /// </summary>
        private readonly ProviderBase _parametersProvider = new ParametersProvider();

        public MainPanelViewModel()
        {
            Model = new MainPanelModel();
        }

        public int HashCode { get; set; }

        /// <summary>
        /// 输入参考面板的数据模型
        /// </summary>
        public MainPanelModel Model { get; set; }

        /// <summary>
        /// Resets the cached mode and empties the page list rather than releasing resources; the
        /// cached servo number and mode items are kept, so a later render rebuilds the pages
        /// without reloading the items unless the servo changed.
        /// </summary>
        public void Dispose()
        {
            _lastControlMode = null;
            Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>();
        }

        /// <summary>
        /// Re-renders only on activation, so a mode changed on the device while the panel was
        /// hidden is picked up when it is shown again; deactivation does nothing.
        /// </summary>
        public void OnIsActiveChanged(bool isActive)
        {
            if (isActive)
            {
                OnRender();
            }
        }

        public void OnLoaded(Motor motor = null)
        {
            // The motor must be set before OnRender runs, because OnRender reads its AxisNumber
            // and places it in the pages it builds.
            Model.Motor = motor;

            OnRender();
        }

        /// <summary>
        /// Async void, so callers do not wait for it: OnLoaded returns before the mode is known,
        /// and the page list changes later. Only IOException, NotSupportedException and
        /// ArgumentOutOfRangeException are caught here.
        /// </summary>
        public async void OnRender()
        {
            try
            {
                // Compares the string forms of the servo number to detect a device change; on the
                // first call null differs from the current value, so the items are loaded.
                if (CurrentDevice.ServoNumber.ToString() != _servoNumber)
                {
                    await ExtractControlModeItems();
                    // Updated only after the extraction has finished, so if it throws IOException
                    // the old value stays and the next render tries again.
                    _servoNumber = CurrentDevice.ServoNumber.ToString();
                }

                var controlMode = await Methods.GetControlModeAsync(_controlModeItems, Model.Motor.AxisNumber);
                // Rebuilds only on a change, so repeated activations with the same mode keep the
                // existing pages.
                if (_lastControlMode == null || controlMode != _lastControlMode.Value)
                {
                    // Stored before SetSteps runs, so if SetSteps throws for an unmapped mode,
                    // that mode still counts as seen and is not retried until the mode changes or
                    // Dispose runs.
                    _lastControlMode = controlMode;
                    SetSteps(_lastControlMode);
                }
            }
            catch (IOException ex)
            {
                // A read failure is only logged; the pages and the cached mode stay as they were.
                Logger.Error(ex, "Failed to read control mode.");
            }
            catch (NotSupportedException ex)
            {
                // Caught as System.NotSupportedException, as fixed by the using alias, then logged
                // and shown to the user as a critical message.
                Logger.Error(ex, "Not support control mode.");
                MessageBoxHelper.ShowMessageBox(Toolkit.Extensions.WarningLevel.Critical,
                    string.Format(Resources.NotSupportedControlMode), Resources.InputReference);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Raised by the default branch of SetSteps for a mode with no page list; it is
                // logged without a message box, and the previous pages stay in place.
                Logger.Error(ex, "Not support control mode.");
            }
        }

        /// <summary>
        /// Closing the panel is never blocked.
        /// </summary>
        public bool PreviewClose()
        {
            return true;
        }

        /// <summary>
        /// Reads the parameter record with primary number 5 and sub number 1 for the current servo
        /// and turns its Description into the control-mode items.
        /// </summary>
        private async System.Threading.Tasks.Task ExtractControlModeItems()
        {
            // Field names and values passed to GetItemsAsync along with the servo number to select
            // the record.
            Dictionary<string, object> fields = new Dictionary<string, object>
            {
                {"PrimaryNo", 5},
                {"SubNo", 1}
            };
            var items = await _parametersProvider.GetItemsAsync<Parameter>(CurrentDevice.ServoNumber,fields);
            // If no record comes back, primaryModeParameter is null and a null description is
            // passed on; what the item list then holds is decided by Methods.GetPn005S1ValueItems.
            var primaryModeParameter = items.FirstOrDefault();
            _controlModeItems = Methods.GetPn005S1ValueItems(primaryModeParameter?.Description);
        }

        /// <summary>
        /// Maps a control mode to its ordered wizard pages. Combined modes join the lists of their
        /// parts in the order named; for example, TORQUE_CONTROL_SPEED_CONTROL gives
        /// TorqueControlStep1, SpeedControlStep1, SpeedControlStep2. Each call assigns a new list,
        /// and each page holds the Model.Motor reference current at that moment, so a motor set
        /// later does not reach pages already built.
        /// </summary>
        private void SetSteps(ControlMode? controlMode)
        {
            switch (controlMode)
            {
                // No mode, or NONE, yields an empty wizard.
                case null:
                case ControlMode.NONE:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>();
                    break;

                // Both speed modes share the same two pages.
                case ControlMode.SPEED_CONTROL:
                case ControlMode.SPEED_COMMAND:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep2),
                            Motor = Model.Motor
                        }
                    };
                    break;

                // Both position modes show Step1, Step2 and Step4, in that order.
                case ControlMode.POSITION_CONTROL:
                case ControlMode.POSITION_PULSE:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep2),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep4),
                            Motor = Model.Motor
                        }
                    };
                    break;

                case ControlMode.TORQUE_CONTROL:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(TorqueControlStep1),
                            Motor = Model.Motor
                        }
                    };
                    break;

                case ControlMode.INTERN_SPEED_CONTROL:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(InternSpeedControl),
                            Motor = Model.Motor
                        }
                    };
                    break;

                // The internal speed page comes first, then the two speed pages, three pages in
                // all.
                case ControlMode.INTERN_SPEED_CONTROL_SPEED_COMMAND:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(InternSpeedControl),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep2),
                            Motor = Model.Motor
                        }
                    };
                    break;

                // Four pages: InternSpeedControl, then PositionControlStep1, Step2 and Step4.
                case ControlMode.INTERN_SPEED_CONTROL_POSITION_CONTROL:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(InternSpeedControl),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep2),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep4),
                            Motor = Model.Motor
                        }
                    };
                    break;

                case ControlMode.INTERN_SPEED_CONTROL_TORQUE_CONTROL:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(InternSpeedControl),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(TorqueControlStep1),
                            Motor = Model.Motor
                        }
                    };
                    break;

                // Five pages: the three position pages followed by the two speed pages.
                case ControlMode.POSITION_CONTROL_SPEED_CONTROL:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep2),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep4),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep2),
                            Motor = Model.Motor
                        }
                    };
                    break;

                case ControlMode.POSITION_CONTROL_TORQUE_CONTROL:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep2),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlStep4),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(TorqueControlStep1),
                            Motor = Model.Motor
                        }
                    };
                    break;

                case ControlMode.TORQUE_CONTROL_SPEED_CONTROL:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(TorqueControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlStep2),
                            Motor = Model.Motor
                        }
                    };
                    break;

                // Contact mode uses its own five guide pages instead of the plain position pages.
                case ControlMode.POSITION_CONTROL_CONTACT:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlContactInstructStep1),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlContactInstructStep2),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlContactInstructStep3),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlContactInstructStep4),
                            Motor = Model.Motor
                        },
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(PositionControlContactInstructStep6),
                            Motor = Model.Motor
                        }
                    };
                    break;

                // A single guide page.
                case ControlMode.SPEED_CONTROL_PARAMETER:
                    Model.WizardPageTypes = new List<Toolkit.UserControls.Wizard.WizardPageType>
                    {
                        new Toolkit.UserControls.Wizard.WizardPageType
                        {
                            Type = typeof(SpeedControlParameterInstructStep1),
                            Motor = Model.Motor
                        }
                    };
                    break;

                // Any mode not listed throws here; OnRender catches it and keeps the previous
                // pages.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
