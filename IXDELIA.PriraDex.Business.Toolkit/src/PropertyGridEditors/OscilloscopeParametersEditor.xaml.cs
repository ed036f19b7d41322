using System.Windows;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors
{
    /// <summary>
    /// Chooses the sample parameter of a channel: Value is the channel's parameter list (Items, SelectedItem).
    /// </summary>
    public partial class OscilloscopeParametersEditor : ITypeEditor
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(OscilloscopeParametersEditor), new PropertyMetadata(null));

        public OscilloscopeParametersEditor()
        {
            InitializeComponent();
        }

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            BindingOperations.SetBinding(this, ValueProperty, new Binding(nameof(propertyItem.Value))
            {
                Source = propertyItem,
                Mode = BindingMode.OneWay
            });
            IsEnabled = !propertyItem.IsReadOnly;
            return this;
        }
    }
}
