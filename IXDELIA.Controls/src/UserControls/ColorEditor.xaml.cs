/*
 * Serves as an Xceed PropertyGrid editor for Color properties: the grid calls ResolveEditor with
 * the property's item, which binds this control's Value to that item's Value and hands back the
 * control itself as the editing element.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// Interaction logic for ColorEditor.xaml
    /// </summary>
    public partial class ColorEditor : ITypeEditor
    {
        // Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(Color), typeof(ColorEditor),
            new PropertyMetadata(default(Color)));

        public Color Value
        {
            get { return (Color)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        public ColorEditor()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Read-only items get a OneWay binding, so edits in this control never write back;
        /// otherwise TwoWay pushes changes to the property. Calling it again replaces the earlier
        /// binding on Value.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            Binding valueBinding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, ValueProperty, valueBinding);
            return this;
        }

    }
}
