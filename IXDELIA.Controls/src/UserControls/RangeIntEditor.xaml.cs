/*
 * Works as a property grid editor for int properties in the same way as the double editor. It
 * reads RangeAttribute for its bounds and also disables itself when a ReadOnlyAttribute says the
 * property is read-only. ResolveEditor fills Minimum, Maximum and DefaultValue, binds Value to the
 * property item and returns this instance.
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
    /// RangeIntEditor.xaml 的交互逻辑
    /// </summary>
    public partial class RangeIntEditor : UserControl, ITypeEditor
    {
        #region Properties
        public static readonly DependencyProperty MinimumProperty= DependencyProperty.Register("Minimum", typeof(int),
            typeof(RangeIntEditor), new PropertyMetadata(default(int)));

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(int),
            typeof(RangeIntEditor), new PropertyMetadata(default(int)));

        public static readonly DependencyProperty MaximumProperty= DependencyProperty.Register("Maximum", typeof(int),
            typeof(RangeIntEditor), new PropertyMetadata(default(int)));

        public static readonly DependencyProperty ValueProperty= DependencyProperty.Register("Value", typeof(int),
            typeof(RangeIntEditor), new PropertyMetadata(default(int)));

        public int DefaultValue
        {
            get { return (int) GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion
        #region Constructors
        public RangeIntEditor()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns null for a null descriptor or when the lookup gives nothing castable to T.
        /// </summary>
        static T GetAttribute<T>(MemberDescriptor property) where T : class
        {
            return property?.Attributes[typeof(T)] as T;
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var descriptor = propertyItem.PropertyDescriptor;
            var readOnlyAttribute = GetAttribute<ReadOnlyAttribute>(descriptor);
            // IsEnabled changes only when the attribute is present. Otherwise it keeps the value
            // it already had, including one set by an earlier ResolveEditor call on this instance.
            if (readOnlyAttribute != null)
                IsEnabled = !readOnlyAttribute.IsReadOnly;
            var rangeAttribute = GetAttribute<RangeAttribute>(descriptor);
            // No RangeAttribute means the full int range, int.MinValue to int.MaxValue.
            if (rangeAttribute == null)
            {
                Minimum = int.MinValue;
                Maximum = int.MaxValue;
            }
            else
            {
                Minimum = rangeAttribute.Minimum;
                Maximum = rangeAttribute.Maximum;
            }
            var defaultValueAttribute = GetAttribute<DefaultValueAttribute>(descriptor);
            if (defaultValueAttribute == null)
            {
                // Without a default attribute DefaultValue equals Minimum, which is int.MinValue
                // when no range is given either.
                DefaultValue = Minimum;
            }
            else
            {
                // Convert.ToInt32 rounds fractional doubles to the nearest even integer (2.5 gives
                // 2, 3.5 gives 4). It throws for non-numeric strings or for values outside the int
                // range such as 1e10, and any such failure makes DefaultValue fall back to
                // Minimum.
                try
                {
                    DefaultValue = Convert.ToInt32(defaultValueAttribute.Value);
                }
                catch
                {
                    DefaultValue = Minimum;
                }
            }
            // Read-only items bind OneWay so the editor cannot write back. This is separate from
            // the IsEnabled change above, which follows only the attribute.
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
