// Stand-in for the Xceed Extended WPF Toolkit (not the real library): ColorPicker shows SelectedColor
// as a swatch and edits it as text (#AARRGGBB or a colour name).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : ContentControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(Color?),
            typeof(ColorPicker), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Color? SelectedColor { get => (Color?)GetValue(SelectedColorProperty); set => SetValue(SelectedColorProperty, value); }

        public ColorPicker()
        {
            var brush = new SolidColorBrush(Colors.Transparent);
            BindingOperations.SetBinding(brush, SolidColorBrush.ColorProperty, new Binding(nameof(SelectedColor)) { Source = this });
            var swatch = new Border { Width = 16, Height = 16, Margin = new Thickness(2), Background = brush, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) };
            var text = new TextBox { MinWidth = 80 };
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(SelectedColor)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            DockPanel.SetDock(swatch, Dock.Left);
            // Unlike the toolkit's ColorPicker, which opens a drop-down of colour palettes, this
            // stub offers only the swatch and a text box.
            Content = new DockPanel { Children = { swatch, text } };
        }
    }
}
