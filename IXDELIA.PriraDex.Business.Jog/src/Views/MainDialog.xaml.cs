/*
 * A WPF dialog for jogging the selected axis forward or in reverse while the left mouse button is
 * held on a run button. The constructor first asks for confirmation with an OK/Cancel warning: OK
 * subscribes to global events, Cancel closes the window at once. Pressing a run button spins its
 * rotate transform and starts the matching run in the view model, and releasing stops both. The
 * spin animations are also stopped by view-model and model events, servo disconnect, or an alarm
 * on the selected axis. Closing disposes the view model and removes the global handlers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using IXDELIA.PriraDex.Business.Jog.Models;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Business.Jog.ViewModels;
using IXDELIA.PriraDex.Business.Toolkit.UserControls;
using Xceed.Wpf.AvalonDock.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using System.Linq;

namespace IXDELIA.PriraDex.Business.Jog.Views
{
    /// <summary>
    /// Interaction logic for MainDialog.xaml
    /// </summary>
    public partial class MainDialog : Window
    {
        private readonly MainDialogViewModel _viewModel;
        /// <summary>
        /// Each flag is true only while the left button is held on that run button, and the alarm
        /// handler reads it.
        /// </summary>
        private bool _forwardRunning;
        private bool _reverseRunning;
        /// <summary>
        /// Set when the warning is declined, so the queued loading step does nothing.
        /// </summary>
        private bool _closedOnCancel;

        public MainDialog()
        {
            InitializeComponent();

            // Read after InitializeComponent so the markup has been applied; all handlers below
            // use this instance.
            _viewModel = DataContext as MainDialogViewModel;

            // The view model is loaded and its events are hooked later, at Input priority, rather
            // than here.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (_closedOnCancel)
                {
                    return;
                }
                _viewModel.OnLoaded(null);
                _viewModel.IoExceptionComeUpEvent += StopAnimation;
                _viewModel.Model.AnimationHandler += StopAnimation;
            }));

            // Global handlers are attached only after OK, so a declined dialog never receives
            // these events.
            if (MessageBoxHelper.ShowMessageBoxWithOkCancelButton(Toolkit.Extensions.WarningLevel.Warning,
                Properties.Resources.JogWarningDetail, "PriraDex V3"))
            {
                this.Visibility = Visibility.Visible;
                Events.CloseAllModalWindowEvent += Events_CloseAllModalWindowEvent;
                Events.ServoDisConnectedEvent += StopAnimation;
                Events.AlarmStatusChangedEvent += Events_AlarmStatusChangedEvent;
            }
            else
            {
                _closedOnCancel = true;
                this.Close();
            }
        }

        private void Events_AlarmStatusChangedEvent(object sender, bool e)
        {
            // The alarm state is read again here and the bool argument is ignored; keys and the
            // first selected motor are matched by their ToString text.
            if (Instances.CurrentDevice.AxisesAlarmStatus.Where(a => a.Value).Any(a => a.Key.ToString() == _viewModel.MultiAxisModel.MotorExtends.First(m => m.IsSelected).ToString()))
            {
                // This acts only while a button is held. It resets the spin animations and flags,
                // but does not call the view model.
                if (_forwardRunning || _reverseRunning)
                {
                    StopAnimation(null, null);
                    _forwardRunning = false;
                    _reverseRunning = false;
                }
            }
        }

        private void NotifyIfShouldMonitorCurrentDeviceAlarm(bool monitoring)
        {
            // This is raised with true on press and false on release.
            Events.JogRunButtonClickStatusChangedEventHandler(this, monitoring);
        }

        private void Events_CloseAllModalWindowEvent(object sender, EventArgs e)
        {
            this.Hide();
            this.Close();
        }

        /// <summary>
        /// Any subscribed event may call this; posting to the dispatcher keeps the animation calls
        /// on the window's thread. Passing null removes both animations.
        /// </summary>
        private void StopAnimation(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                ForwardRunTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
                ReverseRunTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
            }));
        }

        private void ForwardRunButton_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            _forwardRunning = true;

            // 0 to 360 in one second, repeated forever, gives one full turn per second.
            DoubleAnimation doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)));
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            ForwardRunTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, doubleAnimation);
            NotifyIfShouldMonitorCurrentDeviceAlarm(true);
            _viewModel.StartForwardRun();
        }

        /// <summary>
        /// Release undoes the press in the same order: flag, animation, notification, then the
        /// view-model stop.
        /// </summary>
        private void ForwardRunButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            _forwardRunning = false;

            ForwardRunTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
            NotifyIfShouldMonitorCurrentDeviceAlarm(false);
            _viewModel.StopForwardRun();
        }

        private void ReverseRunButton_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            _reverseRunning = true;

            // 360 to 0 turns the reverse icon the other way at the same speed.
            DoubleAnimation doubleAnimation = new DoubleAnimation(360, 0, new Duration(TimeSpan.FromSeconds(1)));
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            ReverseRunTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, doubleAnimation);
            NotifyIfShouldMonitorCurrentDeviceAlarm(true);
            _viewModel.StartReverseRun();
        }

        private void ReverseRunButton_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left)
            {
                return;
            }

            _reverseRunning = false;

            ReverseRunTransform.BeginAnimation(System.Windows.Media.RotateTransform.AngleProperty, null);
            NotifyIfShouldMonitorCurrentDeviceAlarm(false);
            _viewModel.StopReverseRun();
        }

        /// <summary>
        /// On each key release, the raw text of the inner text box is committed only if it parses
        /// and lies within Minimum..Maximum. For example, with 1..100, "50" sets Value to 50, while
        /// "250" or "abc" leave Value unchanged.
        /// </summary>
        private void ParameterEditBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            ParameterEditBox editBox = sender as ParameterEditBox;
            if (editBox != null)
            {
                int number;
                if (int.TryParse(editBox.FindLogicalChildren<Xceed.Wpf.Toolkit.IntegerUpDown>().First().FindVisualChildren<Xceed.Wpf.Toolkit.WatermarkTextBox>().First().Text, out number)
                    && number >= editBox.Minimum
                    && number <= editBox.Maximum)
                {
                    editBox.Value = number;
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // This also runs when the warning was declined.
            _viewModel.Dispose();

            base.OnClosing(e);

            // These removals also run when the handlers were never added; removing a handler that
            // is not attached has no effect.
            Events.CloseAllModalWindowEvent -= Events_CloseAllModalWindowEvent;
            Events.ServoDisConnectedEvent -= StopAnimation;
            Events.AlarmStatusChangedEvent -= Events_AlarmStatusChangedEvent;
        }
    }
}
