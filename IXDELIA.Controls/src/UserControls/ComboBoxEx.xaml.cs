/*
 * Wraps a combo box in a user control, exposing its items source, selected index, item template
 * and item container style as dependency properties of the wrapper, and animates the opacity of
 * DownloadTip when the user changes the selection.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// ComboBoxEx.xaml 的交互逻辑
    /// </summary>
    public partial class ComboBoxEx
    {
        public static readonly DependencyProperty ItemsSourceExProperty =
            DependencyProperty.Register("ItemsSourceEx", typeof(IEnumerable), typeof(ComboBoxEx));

        /// <summary>
        /// Defaults to 0, the first item, rather than -1 for no selection.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexExProperty =
            DependencyProperty.Register("SelectedIndexEx", typeof(int), typeof(ComboBoxEx),
            new PropertyMetadata(0));

        public static readonly DependencyProperty ComboBoxItemTemplateExProperty =
            DependencyProperty.Register("ComboBoxItemTemplateEx", typeof(DataTemplate), typeof(ComboBoxEx));

        /// <summary>
        /// Typed as object rather than Style, so any value is accepted here.
        /// </summary>
        public static readonly DependencyProperty ItemContainerStyleExProperty =
         DependencyProperty.Register("ItemContainerStyleEx", typeof(object), typeof(ComboBoxEx));

        public ComboBoxEx()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSourceEx
        {
            get { return (IEnumerable)GetValue(ItemsSourceExProperty); }
            set { SetValue(ItemsSourceExProperty, value); }
        }

        public int SelectedIndexEx
        {
            get { return (int)GetValue(SelectedIndexExProperty); }
            set { SetValue(SelectedIndexExProperty, value); }
        }

        public DataTemplate ComboBoxItemTemplateEx
        {
            get { return (DataTemplate)GetValue(ComboBoxItemTemplateExProperty); }
            set { SetValue(ComboBoxItemTemplateExProperty, value); }
        }

        public object ItemContainerStyleEx
        {
            get { return GetValue(ItemContainerStyleExProperty); }
            set { SetValue(ItemContainerStyleExProperty, value); }
        }

        /// <summary>
        /// Animates only when the change comes from the user, with ActualComboBox's drop-down open
        /// or the sender holding keyboard focus; selection changes made by code or bindings while
        /// it is closed and unfocused pass without animation.
        /// </summary>
        void Cbb_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ActualComboBox.IsDropDownOpen || (sender as ComboBox).IsKeyboardFocused)
            {
                DoubleAnimation lb_animation = new DoubleAnimation
                {
                    Duration = new System.Windows.Duration(System.TimeSpan.FromSeconds(0.5)),
                    By = 1,
                    From = 0,
                    To = 1,
                };
                DoubleAnimation down_animation = new DoubleAnimation
                {
                    Duration = new System.Windows.Duration(System.TimeSpan.FromSeconds(0.5)),
                    By = 1,
                    From = 1,
                    To = 0,
                };
                // Both calls target Opacity with the default SnapshotAndReplace handoff, so the
                // second replaces the first and DownloadTip is left fading from 1 to 0 over 0.5
                // seconds; in each animation To takes precedence over By.
                DownloadTip.BeginAnimation(System.Windows.UIElement.OpacityProperty, lb_animation);
                DownloadTip.BeginAnimation(System.Windows.UIElement.OpacityProperty, down_animation);
            }
        }
    }
}
