/*
 * Property-grid editor for an OscilloscopeParameters value: the grid calls ResolveEditor, which
 * binds this control's Value to the property item's Value and returns the control itself.
 * SelectedItem is a separate dependency property with a null default and no change handler.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System.Windows.Data;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Monitor.DataModels.Models
{
    /// <summary>
    /// 重写属性编辑器
    /// </summary>
    public partial class OscilloscopeParametersEditor : UserControl, ITypeEditor
    {
        protected IServo _servo;

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(OscilloscopeParametersEditor),
                new PropertyMetadata(null));

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(OscilloscopeParametersEditor),
                new PropertyMetadata(null));

        public OscilloscopeParameters Value
        {
            // Value is registered as object, so this cast requires whatever is bound to be an
            // OscilloscopeParameters or null.
            get => (OscilloscopeParameters)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public OscilloscopeParametersEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            // Read-only items bind one way so edits never flow back to the property; others bind
            // two way.
            var binding = new Binding(nameof(propertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, ValueProperty, binding);

            return this;
        }
    }
}
