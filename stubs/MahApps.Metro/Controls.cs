// Stand-in for MahApps.Metro 1.x (not the real library): NumericUpDown and ToggleSwitch on WPF's own
// controls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    /// <summary>A text box for a number with up and down buttons; Value stays within Minimum and Maximum.</summary>
    public class NumericUpDown : ContentControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(double?),
            typeof(NumericUpDown), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double),
            typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(nameof(IsReadOnly), typeof(bool),
            typeof(NumericUpDown), new PropertyMetadata(false));

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }

        public NumericUpDown()
        {
            var text = new TextBox { MinWidth = 60 };
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            text.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding(nameof(IsReadOnly)) { Source = this });
            var up = new RepeatButton { Content = "▲", FontSize = 7 };
            var down = new RepeatButton { Content = "▼", FontSize = 7 };
            up.Click += (s, e) => Step(1);
            down.Click += (s, e) => Step(-1);
            var buttons = new UniformGrid { Rows = 2, Children = { up, down } };
            DockPanel.SetDock(buttons, Dock.Right);
            Content = new DockPanel { Children = { buttons, text } };
        }

        /// <summary>
        /// Always steps by 1; MahApps' NumericUpDown steps by its Interval property, which this
        /// stub lacks.
        /// </summary>
        private void Step(int direction)
        {
            if (!IsReadOnly) Value = (Value ?? 0) + direction;
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var box = (NumericUpDown)d;
            return value is double v ? (object)Math.Max(box.Minimum, Math.Min(box.Maximum, v)) : value;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => d.CoerceValue(ValueProperty);
    }

    /// <summary>An on/off switch: a check box.</summary>
    public class ToggleSwitch : CheckBox
    {
    }
}
