// Stand-in for the Xceed Extended WPF Toolkit (not the real library): IntegerUpDown, its UpDownBase
// and WatermarkTextBox on WPF's own controls.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A WatermarkTextBox showing Value, with up and down buttons that step it.</summary>
    public abstract class UpDownBase<T> : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(T),
            typeof(UpDownBase<T>), new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public T Value { get => (T)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        protected UpDownBase()
        {
            var text = new WatermarkTextBox { MinWidth = 60 };
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            var up = new RepeatButton { Content = "▲", FontSize = 7 };
            var down = new RepeatButton { Content = "▼", FontSize = 7 };
            up.Click += (s, e) => Value = Step(Value, 1);
            down.Click += (s, e) => Value = Step(Value, -1);
            var buttons = new UniformGrid { Rows = 2, Children = { up, down } };
            DockPanel.SetDock(buttons, Dock.Right);
            Content = new DockPanel { Children = { buttons, text } };
        }

        protected abstract T Step(T value, int direction);
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int?>
    {
        /// <summary>
        /// Steps by exactly one with no bounds, whereas the toolkit's IntegerUpDown steps by its
        /// Increment and clamps to Minimum and Maximum, which this stub lacks.
        /// </summary>
        protected override int? Step(int? value, int direction) => (value ?? 0) + direction;
    }

    public class WatermarkTextBox : TextBox
    {
    }
}
