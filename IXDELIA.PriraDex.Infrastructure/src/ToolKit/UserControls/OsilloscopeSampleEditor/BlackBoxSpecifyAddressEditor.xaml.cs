/*
 * A property-grid editor control that shows and edits a uint value. When the grid resolves it, the
 * grid row's value is bound to this control's Value dependency property, and the control's XAML
 * reads and writes that property; SelectedItem is a separate, untyped property the XAML can bind
 * to.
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
    /// BlackBoxSpecifyAddressEditor.xaml 的交互逻辑
    /// </summary>
    public partial class BlackBoxSpecifyAddressEditor : UserControl, ITypeEditor
    {
        public BlackBoxSpecifyAddressEditor()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(BlackBoxSpecifyAddressEditor), new PropertyMetadata(null));
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// The default is cast to uint because a dependency property's default value must be of the
        /// registered type; a plain 0 would be an int and registration would throw.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(uint), typeof(BlackBoxSpecifyAddressEditor), new PropertyMetadata((uint)0));
        public uint Value
        {
            get { return (uint)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// The binding path is the text "Value" on the property item. Read-only items get a one-way
        /// binding, so edits in this control never write back to the grid; otherwise changes flow
        /// both ways. Calling this again replaces the earlier binding on ValueProperty.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var _binding = new Binding(nameof(propertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, BlackBoxSpecifyAddressEditor.ValueProperty, _binding);
            return this;
        }
    }
}
