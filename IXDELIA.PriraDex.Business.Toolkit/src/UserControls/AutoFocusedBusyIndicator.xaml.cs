/*
 * Wraps the toolkit BusyIndicator so that three mirror properties, ProgressBarStyleEx,
 * BusyContentEx and IsBusyEx, feed the base ProgressBarStyle, BusyContent and IsBusy through their
 * change callbacks. The callbacks copy only from the Ex properties into the base properties, never
 * back. Turning IsBusyEx on also focuses the indicator, and the preview key handler then swallows
 * keys for as long as the base IsBusy stays true.
 */
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls
{
    /// <summary>
    /// AutoFocusedBusyIndicator.xaml 的交互逻辑
    /// </summary>
    public partial class AutoFocusedBusyIndicator : Xceed.Wpf.Toolkit.BusyIndicator
    {
        #region ProgressBarStyleEx

        /// <summary>
        /// The default is null, and the callback runs only on a change, so ProgressBarStyle keeps
        /// the base control's own style until this property is first set to a Style.
        /// </summary>
        public static readonly DependencyProperty ProgressBarStyleExProperty =
    DependencyProperty.Register(
        "ProgressBarStyleEx",
        typeof(Style),
        typeof(AutoFocusedBusyIndicator),
        new PropertyMetadata(null, ProgressBarStyleExChangedCallback));

        private static void ProgressBarStyleExChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Only a Style is forwarded, so setting ProgressBarStyleEx back to null leaves
            // ProgressBarStyle at the last style it was given.
            if (dependencyPropertyChangedEventArgs.NewValue is Style)
            {
                (dependencyObject as AutoFocusedBusyIndicator)?.OnProgressBarStyleExChanged((Style)dependencyPropertyChangedEventArgs.NewValue);
            }
        }

        private void OnProgressBarStyleExChanged(Style progressBarStyleEx)
        {
            ProgressBarStyle = progressBarStyleEx;
        }

        public Style ProgressBarStyleEx
        {
            get => (Style)GetValue(ProgressBarStyleExProperty);
            set => SetValue(ProgressBarStyleExProperty, value);
        }
        #endregion

        #region BusyContentEx

        public static readonly DependencyProperty BusyContentExProperty =
    DependencyProperty.Register(
        "BusyContentEx",
        typeof(object),
        typeof(AutoFocusedBusyIndicator),
        new PropertyMetadata(null, BusyContentExChangedCallback));

        /// <summary>
        /// Unlike the style callback, this forwards any new value, including null, so clearing
        /// BusyContentEx also clears BusyContent.
        /// </summary>
        private static void BusyContentExChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as AutoFocusedBusyIndicator)?.OnBusyContentExChanged(dependencyPropertyChangedEventArgs.NewValue);
        }

        private void OnBusyContentExChanged(object busyContentEx)
        {
            BusyContent = busyContentEx;
        }

        public object BusyContentEx
        {
            get => GetValue(BusyContentExProperty);
            set => SetValue(BusyContentExProperty, value);
        }
        #endregion

        #region IsBusyEx

        /// <summary>
        /// The default is false, and callbacks fire only on a change, so the base IsBusy is left
        /// alone until IsBusyEx is first set to true.
        /// </summary>
        public static readonly DependencyProperty IsBusyExProperty =
            DependencyProperty.Register(
                "IsBusyEx",
                typeof(bool),
                typeof(AutoFocusedBusyIndicator),
                new PropertyMetadata(false, IsBusyExChangedCallback));

        private static void IsBusyExChangedCallback(
            DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyPropertyChangedEventArgs.NewValue is bool)
            {
                (dependencyObject as AutoFocusedBusyIndicator)?.OnIsBusyExChanged((bool)dependencyPropertyChangedEventArgs.NewValue);
            }
        }

        public bool IsBusyEx
        {
            get => (bool)GetValue(IsBusyExProperty);
            set => SetValue(IsBusyExProperty, value);
        }
        #endregion
        public AutoFocusedBusyIndicator()
        {
            InitializeComponent();
        }

        private void OnIsBusyExChanged(bool isBusyEx)
        {
            // IsBusy is assigned first so that the check below reads the new value.
            IsBusy = isBusyEx;

            if (IsBusy)
            {
                // Moving keyboard focus onto the indicator takes it off the content behind it, and
                // the preview key handler then stops keys from moving it back while busy.
                Focus();
            }
        }

        /// <summary>
        /// Every key is swallowed on the tunnelling pass while busy. So content inside the
        /// indicator gets no keyboard input while busy, and once Focus() has run, keys such as Tab
        /// cannot move focus elsewhere until it turns idle.
        /// </summary>
        private void AutoFocusedBusyIndicator_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // This tests the base IsBusy rather than IsBusyEx, so keys are also blocked when
            // IsBusy is set directly on the base control.
            if (IsBusy)
            {
                e.Handled = true;
            }
        }
    }
}
