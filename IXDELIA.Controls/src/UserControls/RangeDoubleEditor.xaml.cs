/*
 * Serves as a property grid editor for double properties. ResolveEditor reads the range and
 * default value attributes from the property's descriptor into Minimum, Maximum and DefaultValue,
 * then binds Value to the property item and returns this same control as the editor. Because the
 * instance itself is returned and reconfigured, each call overwrites the state left by the
 * previous one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// RangeDoubleEditor.xaml 的交互逻辑
    /// </summary>
    public partial class RangeDoubleEditor : UserControl, ITypeEditor
    {
        #region fields
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double),
            typeof(RangeDoubleEditor), new PropertyMetadata(default(double)));

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double),
            typeof(RangeDoubleEditor), new PropertyMetadata(default(double)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double),
            typeof(RangeDoubleEditor), new PropertyMetadata(default(double)));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double),
            typeof(RangeDoubleEditor), new PropertyMetadata(default(double)));
        #endregion

        #region Properties
        public double DefaultValue
        {
            get { return (double)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion

        #region Constructors
        public RangeDoubleEditor()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Looks up one attribute type on a descriptor. A null descriptor gives null through the ?.
        /// operator, and the as cast yields null if the lookup returns nothing of type T.
        /// </summary>
        static T GetAttribute<T>(MemberDescriptor property) where T : class
        {
            return property?.Attributes[typeof(T)] as T;
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var descriptor = propertyItem.PropertyDescriptor;
            var rangeAttribute = GetAttribute<DoubleRangeAttribute>(descriptor);
            // Without a DoubleRangeAttribute the editor accepts the full double range, from
            // double.MinValue to double.MaxValue.
            if (rangeAttribute == null)
            {
                Minimum = double.MinValue;
                Maximum = double.MaxValue;
            }
            else
            {
                Minimum = rangeAttribute.Minimum;
                Maximum = rangeAttribute.Maximum;
            }
            var defaultValueAttribute = GetAttribute<DefaultValueAttribute>(descriptor);
            if (defaultValueAttribute == null)
            {
                // A missing default falls back to Minimum, so an unannotated property defaults to
                // double.MinValue.
                DefaultValue = Minimum;
            }
            else
            {
                try
                {
                    DefaultValue = Convert.ToDouble(defaultValueAttribute.Value);
                }
                catch
                {
                    DefaultValue = Minimum;
                }
            }
            // Binds to the item's Value path. Read-only items get OneWay so edits in this control
            // never flow back to the property, while editable ones use TwoWay.
            var binding = new Binding("Value")
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, ValueProperty, binding);
            return this;
        }
        #endregion
    }
}
