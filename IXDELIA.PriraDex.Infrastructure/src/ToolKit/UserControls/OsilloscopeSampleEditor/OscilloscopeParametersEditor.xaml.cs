/*
 * A property-grid editor for an OscilloscopeParameters value. ResolveEditor binds the grid row's
 * value to the Value dependency property, and the control's XAML works from Value and from the
 * untyped SelectedItem property.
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
    /// OscilloscopeParametersEditor.xaml 的交互逻辑
    /// </summary>
    public partial class OscilloscopeParametersEditor : UserControl, ITypeEditor
    {

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(OscilloscopeParametersEditor), new PropertyMetadata(null));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The property is registered with type object and a null default, while the wrapper below
        /// exposes it as OscilloscopeParameters.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(OscilloscopeParametersEditor), new PropertyMetadata(null));

        public OscilloscopeParameters Value
        {
            // The cast means whatever the grid binds into Value must be an OscilloscopeParameters
            // or null.
            get { return (OscilloscopeParameters)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public OscilloscopeParametersEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The binding targets the property item's Value. It is one-way when the item is read-only,
        /// so nothing the control does is written back, and two-way otherwise. Each call replaces
        /// any earlier binding on ValueProperty and returns this same instance.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var _binding = new Binding(nameof(propertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, OscilloscopeParametersEditor.ValueProperty, _binding);
            return this;
        }
    }
}
