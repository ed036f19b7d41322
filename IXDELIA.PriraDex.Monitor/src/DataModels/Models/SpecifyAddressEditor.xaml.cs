/*
 * Property-grid editor that shows a uint property as at least four uppercase hex digits in a
 * TextBox. ResolveEditor binds Value to the property item, one way when read-only, and fills the
 * TextBox. On LostFocus the text is left-padded, parsed as hex into Value and reformatted. Parse
 * failures are logged and leave Value unchanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;
using System.Windows.Data;
using NLog;

namespace IXDELIA.PriraDex.Monitor.DataModels.Models
{
    /// <summary>
    /// 重写属性编辑器
    /// </summary>
    public partial class SpecifyAddressEditor : UserControl, ITypeEditor
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(uint), typeof(SpecifyAddressEditor), new PropertyMetadata((uint)0));

        public uint Value
        {
            get => (uint) GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public SpecifyAddressEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
            var binding = new Binding(nameof(propertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(this, ValueProperty, binding);
            try
            {
                // 255 becomes 00FF; values longer than four hex digits keep their full length. A
                // failure here is only logged and leaves the text as it was.
                TextBox.Text = Convert.ToString(Convert.ToUInt32(propertyItem.Value.ToString()), 16).PadLeft(4, '0').ToUpper();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return this;
        }


        private void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox.Text = TextBox.Text.PadLeft(4, '0');
                var val = Convert.ToUInt32(TextBox.Text, 16);
                Value = val;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            finally
            {
                // Runs after failures too, so invalid text such as xyz is replaced by the current
                // Value, for example 00FF.
                TextBox.Text = Convert.ToString(Value, 16).PadLeft(4, '0').ToUpper();
            }
        }
    }
}
