/*
 * Exposes checkbox-style state through dependency properties with an Ex suffix: a checked flag, an
 * enabled flag, content, a command and a command parameter. IsEnabledEx is registered with a
 * default of true, so the control starts enabled. IsCheckedEx has no metadata and falls back to
 * false, the Boolean default. The three object and ICommand properties default to null. Each CLR
 * property only wraps GetValue and SetValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// MetroCheckBoxEx.xaml 的交互逻辑
    /// </summary>
    public partial class MetroCheckBoxEx : UserControl
    {
        public MetroCheckBoxEx()
        {
            InitializeComponent();
        }
        /// ESCheckBox

        /// <summary>
        /// IsCheckdEx
        /// </summary>
        public static readonly DependencyProperty IsCheckedExProperty = DependencyProperty.Register(
            "IsCheckedEx",
            typeof(Boolean),
            typeof(MetroCheckBoxEx)
        );

        //IsChecked绑定属性
        public bool IsCheckedEx
        {
            // The cast never sees null: the property is registered as Boolean, and with no
            // metadata its default is false.
            get => (bool)GetValue(IsCheckedExProperty);
            set => SetValue(IsCheckedExProperty, value);
        }

        /// <summary>
        /// IsEnabledEX
        /// </summary>
        public static readonly DependencyProperty IsEnabledExProperty = DependencyProperty.Register(
            "IsEnabledEx",
            typeof(Boolean),
            typeof(MetroCheckBoxEx),
            new PropertyMetadata(true)
        );

        public bool IsEnabledEx
        {
            // Reads true until something assigns false, because of the registered default.
            get => (bool)GetValue(IsEnabledExProperty);
            set => SetValue(IsEnabledExProperty, value);
        }

        /// <summary>
        /// ContentEx
        /// </summary>
        public static readonly DependencyProperty ContentExProperty = DependencyProperty.Register(
            "ContentEx",
            typeof(Object),
            typeof(MetroCheckBoxEx)
        );

        public object ContentEx
        {
            // Typed as object, so either text or an element can be supplied; it defaults to null.
            get => GetValue(ContentExProperty);
            set => SetValue(ContentExProperty, value);
        }

        /// <summary>
        /// CommandEx
        /// </summary>
        public static readonly DependencyProperty CommandExProperty = DependencyProperty.Register(
            "CommandEx",
            typeof(ICommand),
            typeof(MetroCheckBoxEx)
        );

        public ICommand CommandEx
        {
            // Defaults to null, and this class never invokes the command.
            get => (ICommand)GetValue(CommandExProperty);
            set => SetValue(CommandExProperty, value);
        }

        /// <summary>
        /// CommandParameterEx
        /// </summary>
        public static readonly DependencyProperty CommandParameterExProperty = DependencyProperty.Register(
            "CommandParameterEx",
            typeof(Object),
            typeof(MetroCheckBoxEx)
        );

        public object CommandParameterEx
        {
            // Defaults to null and is stored separately from CommandEx.
            get => GetValue(CommandParameterExProperty);
            set => SetValue(CommandParameterExProperty, value);
        }
    }
}
