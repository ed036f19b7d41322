/*
 * A property-grid editor whose Value holds a SpecifyDataTypes. When the grid resolves the editor,
 * Value is bound to the row's value, and the XAML binds to Value and to the separate SelectedItem
 * property.
 */
using IXDELIA.PriraDex.Models.DataModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    /// <summary>
    /// OsilloscopeDataTypesEditor.xaml 的交互逻辑
    /// </summary>
    public partial class OsilloscopeDataTypesEditor : UserControl, ITypeEditor
    {
        public OsilloscopeDataTypesEditor()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(OsilloscopeDataTypesEditor), new PropertyMetadata(null));
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The property is registered as object with a null default, while the CLR wrapper below is
        /// typed as SpecifyDataTypes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(OsilloscopeDataTypesEditor), new PropertyMetadata(null));
        public SpecifyDataTypes Value
        {
            // The getter casts the stored object, so the value bound in from the grid must be of
            // type SpecifyDataTypes.
            get { return (SpecifyDataTypes)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The binding path is the item's Value. Read-only rows get OneWay so the control cannot
        /// write back; editable rows get TwoWay. A later call replaces the earlier binding on
        /// ValueProperty.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var _binding = new Binding(nameof(propertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, OsilloscopeDataTypesEditor.ValueProperty, _binding);
            return this;
        }
    }
}
