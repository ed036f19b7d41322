// Stand-in for the Xceed Extended WPF Toolkit (not the real library): BusyIndicator shows its content
// and, while IsBusy, covers it with BusyContent over an indeterminate progress bar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(nameof(IsBusy), typeof(bool),
            typeof(BusyIndicator), new PropertyMetadata(false));
        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(nameof(BusyContent), typeof(object),
            typeof(BusyIndicator), new PropertyMetadata("Please wait..."));
        public static readonly DependencyProperty ProgressBarStyleProperty = DependencyProperty.Register(nameof(ProgressBarStyle), typeof(Style),
            typeof(BusyIndicator), new PropertyMetadata(null));

        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public object BusyContent { get => GetValue(BusyContentProperty); set => SetValue(BusyContentProperty, value); }
        public Style ProgressBarStyle { get => (Style)GetValue(ProgressBarStyleProperty); set => SetValue(ProgressBarStyleProperty, value); }

        public BusyIndicator()
        {
            var parent = new RelativeSource(RelativeSourceMode.TemplatedParent);
            var busyText = new FrameworkElementFactory(typeof(ContentPresenter));
            busyText.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(BusyContent)) { RelativeSource = parent });
            var bar = new FrameworkElementFactory(typeof(ProgressBar));
            bar.SetValue(ProgressBar.IsIndeterminateProperty, true);
            bar.SetValue(HeightProperty, 15d);
            bar.SetValue(MinWidthProperty, 150d);
            bar.SetBinding(StyleProperty, new Binding(nameof(ProgressBarStyle)) { RelativeSource = parent });
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            panel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(busyText);
            panel.AppendChild(bar);
            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0xA0, 0xFF, 0xFF, 0xFF)));
            // The overlay shows as soon as IsBusy turns true, whereas the toolkit's control first
            // waits its DisplayAfter delay (0.1 s by default).
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsBusy)) { RelativeSource = parent, Converter = new BooleanToVisibilityConverter() });
            overlay.AppendChild(panel);
            var root = new FrameworkElementFactory(typeof(Grid));
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            root.AppendChild(overlay);
            // Set as a local value, this template outranks any Style setter for Template, so
            // unlike the toolkit's themed control a style cannot retemplate it.
            Template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = root };
        }
    }

    /// <summary>The toolkit's message box: here WPF's own.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText) => System.Windows.MessageBox.Show(messageText);
    }
}
