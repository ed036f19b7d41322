using System;
using System.Windows;
using System.Windows.Data;
using NLog;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors
{
    /// <summary>
    /// Edits a uint register address as hexadecimal text of at least four digits.
    /// </summary>
    public partial class SpecifyAddressEditor : ITypeEditor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(uint), typeof(SpecifyAddressEditor), new PropertyMetadata((uint)0));

        public SpecifyAddressEditor()
        {
            InitializeComponent();
        }

        public uint Value
        {
            get => (uint)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            BindingOperations.SetBinding(this, ValueProperty, new Binding(nameof(propertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            });
            TextBox.Text = ToHex(Value);
            return this;
        }

        private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                Value = Convert.ToUInt32(TextBox.Text, 16);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Not a hexadecimal address: {0}", TextBox.Text);
            }
            finally
            {
                // Bad input reverts to the last valid address.
                TextBox.Text = ToHex(Value);
            }
        }

        private static string ToHex(uint value)
        {
            return Convert.ToString(value, 16).PadLeft(4, '0').ToUpper();
        }
    }
}
