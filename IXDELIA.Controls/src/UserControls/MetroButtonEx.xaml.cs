/*
 * Declares dependency properties for a button-style control: confirm content, confirm command, a
 * success message, a button width that defaults to 85 and a text left position that defaults to
 * 90. The class holds no logic of its own. Each CLR property only wraps GetValue and SetValue, so
 * values can come from bindings, styles or code alike, and a binding target sees changes through
 * the property system.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// MetroButtonEx.xaml 的交互逻辑
    /// </summary>
    public partial class MetroButtonEx : UserControl
    {
        public MetroButtonEx()
        {
            InitializeComponent();
        }
        /// ESMetroButton

        /// <summary>
        /// 按钮确认文字
        /// </summary>
        public static readonly DependencyProperty SureContentProperty = DependencyProperty.Register(
            "SureContent",
            typeof(Object),
            typeof(MetroButtonEx)
        );

        /// <summary>
        /// Typed as object, so text or any element can be supplied; it defaults to null.
        /// </summary>
        public object SureContent
        {
            get => GetValue(SureContentProperty);
            set => SetValue(SureContentProperty, value);
        }
        /// ESMetroButton end

        public static readonly DependencyProperty SureCommandProperty = DependencyProperty.Register(
            "SureCommand",
            typeof(ICommand),
            typeof(MetroButtonEx)
        );
        /// <summary>
        /// Holds the command with no default value; this class never executes it.
        /// </summary>
        public ICommand SureCommand
        {
            get { return (ICommand)GetValue(SureCommandProperty); }
            set { SetValue(SureCommandProperty, value); }
        }

        public static readonly DependencyProperty TextSuccessMessageProperty = DependencyProperty.Register(
            "TextSuccessMessage",
            typeof(string),
            typeof(MetroButtonEx)
        );

        /// <summary>
        /// Defaults to null, because no metadata is registered for the property.
        /// </summary>
        public string TextSuccessMessage
        {
            get => (string)GetValue(TextSuccessMessageProperty);
            set => SetValue(TextSuccessMessageProperty, value);
        }

        public static readonly DependencyProperty ButtonWidthProperty = DependencyProperty.Register(
            "ButtonWidth",
            typeof(int),
            typeof(MetroButtonEx),
            new PropertyMetadata(85)); //使用默认值

        /// <summary>
        /// Typed as int, not double; unless changed, the width is 85.
        /// </summary>
        public int ButtonWidth
        {
            get => (int)GetValue(ButtonWidthProperty);
            set => SetValue(ButtonWidthProperty, value);
        }

        public static readonly DependencyProperty TextLeftPositionProperty = DependencyProperty.Register(
            "TextLeftPosition",
            typeof(int),
            typeof(MetroButtonEx),
            new PropertyMetadata(90));

        /// <summary>
        /// Defaults to 90 and is stored as an int like ButtonWidth.
        /// </summary>
        public int TextLeftPosition
        {
            get => (int)GetValue(TextLeftPositionProperty);
            set => SetValue(TextLeftPositionProperty, value);
        }
    }
}
