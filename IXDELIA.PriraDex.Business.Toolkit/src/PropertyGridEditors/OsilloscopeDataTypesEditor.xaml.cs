using System.Windows;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors
{
    /// <summary>
    /// Chooses the data type of a channel's specified address: Value is the channel's data type list (Items, SelectedItem).
    /// </summary>
    public partial class OsilloscopeDataTypesEditor : ITypeEditor
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(object), typeof(OsilloscopeDataTypesEditor), new PropertyMetadata(null));

        public OsilloscopeDataTypesEditor()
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
