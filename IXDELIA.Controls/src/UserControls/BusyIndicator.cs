/*
 * Provides two ways to show a busy state over other content. The static BusyIndicator adds two
 * attached properties: when IsBusy changes, the element's direct visual children are disabled or
 * re-enabled, and if the element is a Panel, the element held in BusyControl is added to or
 * removed from its Children. BusyControl is read only inside that change callback, so it has to be
 * set before IsBusy turns true. AutoFocusedBusyIndicator extends the Xceed BusyIndicator with "Ex"
 * properties that copy their values into ProgressBarStyle, BusyContent and IsBusy. It takes
 * keyboard focus when it becomes busy, and its key handler swallows input while busy.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace IXDELIA.Controls.UserControls
{
    public static class BusyIndicator
    {
        /// <summary>
        /// Attached, with a default of false; the callback runs only when the value actually
        /// changes, so setting false on an element that was never busy does nothing.
        /// </summary>
        public static DependencyProperty IsBusyProperty
            = DependencyProperty.RegisterAttached("IsBusy", typeof(bool), typeof(BusyIndicator),
            new PropertyMetadata(false, OnIsBusyChnaged));

        public static bool GetIsBusy(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsBusyProperty);
        }
        public static void SetIsBusy(DependencyObject obj, bool value)
        {
            obj.SetValue(IsBusyProperty, value);
        }

        /// <summary>
        /// 当IsBusy改变事件并创建"显示层"
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnIsBusyChnaged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Children are disabled before the overlay is added, so the overlay itself stays
            // enabled. This step runs for any element, while adding and removing the overlay
            // happen only for a Panel.
            EnableChildren(obj, !(bool)e.NewValue);
            //只支持panel
            if (obj is Panel)
            {
                if ((bool)e.NewValue)
                {
                    //添加显示层
                    if (GetBusyControl(obj) != null)
                        (obj as Panel).Children.Add(GetBusyControl(obj));
                }
                else
                {
                    //删除
                    (obj as Panel).Children.Remove(GetBusyControl(obj));
                }
            }

        }
        /// <summary>
        /// Only the first level of the visual tree is touched, and deeper descendants follow
        /// through WPF's IsEnabled inheritance. Children that are not UIElements are skipped.
        /// Re-enabling sets every child to true, whatever its state was before the busy period.
        /// </summary>
        private static void EnableChildren(DependencyObject uiElement, bool isEnabled)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(uiElement);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(uiElement, i);
                if (child is UIElement)
                {
                    (child as UIElement).IsEnabled = isEnabled;
                }
            }
        }

        public static DependencyProperty BusyControlProperty
            = DependencyProperty.RegisterAttached("BusyControl", typeof(FrameworkElement), typeof(BusyIndicator));
        public static FrameworkElement GetBusyControl(DependencyObject obj)
        {
            return (FrameworkElement)obj.GetValue(BusyControlProperty);
        }
        public static void SetBusyControl(DependencyObject obj, FrameworkElement value)
        {
            obj.SetValue(BusyControlProperty, value);
        }
    }

    public partial class AutoFocusedBusyIndicator : Xceed.Wpf.Toolkit.BusyIndicator
    {
        public static readonly DependencyProperty ProgressBarStyleExProperty =
            DependencyProperty.Register(nameof(ProgressBarStyleEx), typeof(Style),
                typeof(AutoFocusedBusyIndicator), new PropertyMetadata(null, ProgressBarStyleExChangedCallback));

        private static void ProgressBarStyleExChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // Only a Style is forwarded, so setting ProgressBarStyleEx to null leaves the current
            // ProgressBarStyle in place; BusyContentEx, by contrast, forwards null as well.
            if (dependencyPropertyChangedEventArgs.NewValue is Style)
            {
                (dependencyObject as AutoFocusedBusyIndicator)?
                    .OnProgressBarStyleExChanged((Style)dependencyPropertyChangedEventArgs.NewValue);
            }
        }

        private void OnProgressBarStyleExChanged(Style progressBarStyleEx)
        {
            ProgressBarStyle = progressBarStyleEx;
        }


        public Style ProgressBarStyleEx
        {
            get { return (Style)GetValue(ProgressBarStyleExProperty); }
            set
            {
                SetValue(ProgressBarStyleExProperty, value);
            }
        }

        public static readonly DependencyProperty BusyContentExProperty =
            DependencyProperty.Register(nameof(BusyContentEx), typeof(object),
                typeof(AutoFocusedBusyIndicator), new PropertyMetadata(null, BusyContentExChangedCallback));

        private static void BusyContentExChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as AutoFocusedBusyIndicator)?.OnBusyContentExChanged(dependencyPropertyChangedEventArgs.NewValue);
        }

        private void OnBusyContentExChanged(object busyContentEx)
        {
            BusyContent = busyContentEx;
        }

        public object BusyContentEx
        {
            get { return GetValue(BusyContentExProperty); }
            set
            {
                SetValue(BusyContentExProperty, value);
            }
        }

        /// <summary>
        /// This is the property to set or bind; its callback copies the value into the base IsBusy
        /// and then handles focus.
        /// </summary>
        public static readonly DependencyProperty IsBusyExProperty =
            DependencyProperty.Register(nameof(IsBusyEx), typeof(bool), typeof(AutoFocusedBusyIndicator),
                new PropertyMetadata(false, IsBusyExChangedCallback));

        private static void IsBusyExChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyPropertyChangedEventArgs.NewValue is bool)
            {
                (dependencyObject as AutoFocusedBusyIndicator)?
                    .OnIsBusyExChanged((bool)dependencyPropertyChangedEventArgs.NewValue);
            }
        }

        public bool IsBusyEx
        {
            get { return (bool)GetValue(IsBusyExProperty); }
            set { SetValue(IsBusyExProperty, value); }
        }

        public AutoFocusedBusyIndicator()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Focus is taken only on becoming busy, so that tunnelling key events pass through this
        /// control and reach its PreviewKeyDown handler; becoming idle leaves focus where it is.
        /// </summary>
        private void OnIsBusyExChanged(bool isBusyEx)
        {
            IsBusy = isBusyEx;
            if (IsBusy)
            {
                Focus();
            }
        }

        /// <summary>
        /// Every key is swallowed while busy; while idle, keys reach the content.
        /// </summary>
        private void AutoFocusedBusyIndicator_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (IsBusy)
            {
                e.Handled = true;
            }
        }
    }
}
