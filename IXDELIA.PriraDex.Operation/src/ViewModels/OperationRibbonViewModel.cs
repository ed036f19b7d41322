/*
 * Backs the operation ribbon tab. It opens the JOG popup for the current servo after reading two
 * device registers to decide whether a notice must be shown first. It also updates the visibility
 * of the gantry and PJog items when the selected servo changes. The JOG popup and the notice popup
 * use separate interaction requests, and one notice carries a callback wrapper that raises the JOG
 * request.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Utility.Interfaces;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using IXDELIA.PriraDex.Models.Events;

namespace IXDELIA.PriraDex.Operation.ViewModels
{
    public class OperationRibbonViewModel : RibbonTabItemViewModel
    {
        public IInteractionRequest InteractionRequestJOG
        {
            get { return _interactionRequestJOG; }
        }
        public IInteractionRequest InteractionRequestPopup
        {
            get { return _interactionRequestPopup; }
        }
        private readonly InteractionRequest<INotification> _interactionRequestJOG =
            new InteractionRequest<INotification>();

        private readonly InteractionRequest<INotification> _interactionRequestPopup =
            new InteractionRequest<INotification>();

        private Visibility _gantryVisibility = Visibility.Collapsed;

        public Visibility GantryVisibility
        {
            get { return _gantryVisibility; }
            set { SetProperty(ref _gantryVisibility, value); }
        }

        private Visibility _pJogVisibility;

        public Visibility PJogVisibility
        {
            get { return _pJogVisibility; }
            set { SetProperty(ref _pJogVisibility, value); }
        }

        public ICommand OpenJOGCommand { get; }

        public OperationRibbonViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            // Enabled only while HasServo is true. Bits 11 to 14 of register 0x0f01 are extracted:
            // a read of 0x1800 gives 0x1800 >> 11 = 3, and 3 & 0b1111 = 3, which takes the notice
            // path. There, a zero in register 0x1026 shows notice 2 without opening JOG, and any
            // other value shows notice 1 with the JOG callback. Any other bit value opens JOG
            // directly.
            OpenJOGCommand = new DelegateCommand(async () =>
            {
                var servo = containerProvider.Resolve<ServoProvider>().GetCurrentServo();
                if ((await servo.ReadAsync(0x0f01) >> 11 & 0b1111) == 0b0011)
                {
                    if ((await servo.ReadAsync(0x1026)) == 0x00)
                    {
                        _interactionRequestPopup.Raise(new Notification
                        {
                            Title = "JOG",
                            Content = containerProvider.Resolve<ILocalizationManager>().GetString("Run_JOG_Notice2")
                        });
                    }
                    else
                    {
                        _interactionRequestPopup.Raise(new Notification
                        {
                            Title = "JOG",
                            Content = containerProvider.Resolve<ILocalizationManager>().GetString("Run_JOG_Notice1")
                        },
                            new InteractionCallbackWrapper(() => _interactionRequestJOG.Raise(null), servo)
                                .Execute);
                    }
                }
                else
                {
                    _interactionRequestJOG.Raise(null);
                }
            }, () => HasServo).ObservesProperty(() => HasServo);

            _eventAggregator.GetEvent<SelectedServoChangedEvent>().Subscribe(OnServoChange);
        }

        /// <summary>
        /// Index -1 is ignored; otherwise the servo is taken by index from the container's
        /// List&lt;IServo&gt;. Gantry items show only for a multi-axis servo with SubSeries 3, and
        /// PJog items are hidden for linear motors. Exceptions, such as an index past the list, are
        /// swallowed and leave the previous visibility.
        /// </summary>
        private void OnServoChange(int index)
        {
            try
            {
                if (index == -1)
                {
                    return;
                }

                var currentServo = _containerProvider.Resolve<List<IServo>>()[index];
                if (currentServo == null)
                {
                    return;
                }

                if (currentServo.SupportMultiAxies && currentServo.ServoNumber.SubSeries == 3)
                {
                    GantryVisibility = Visibility.Visible;
                }
                else
                {
                    GantryVisibility = Visibility.Collapsed;
                }


                if (currentServo.IsLinearMotorType())
                {
                    PJogVisibility = Visibility.Collapsed;
                }
                else
                {
                    PJogVisibility = Visibility.Visible;
                }
            }
            catch
            {
                // ignored
            }
        }
    }
}
