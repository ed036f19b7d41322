/*
 * Wraps a radio button in a user control, exposing command, command parameter, content, group name
 * and checked state as dependency properties of the wrapper so they can be set or bound on it.
 */
using System.Windows;
using System.Windows.Input;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// RadioButtonEx.xaml 的交互逻辑
    /// </summary>
    public partial class RadioButtonEx
    {
        public static readonly DependencyProperty CommandExProperty =
            DependencyProperty.Register("CommandEx", typeof (ICommand), typeof (RadioButtonEx));

        public static readonly DependencyProperty CommandParameterExProperty =
            DependencyProperty.Register("CommandParameterEx", typeof (object), typeof (RadioButtonEx));

        /// <summary>
        /// Typed as object, so text or any element is accepted as content.
        /// </summary>
        public static readonly DependencyProperty ContentExProperty =
            DependencyProperty.Register("ContentEx", typeof (object), typeof (RadioButtonEx));

        /// <summary>
        /// Defaults to "Group1", so every instance that leaves GroupNameEx unset holds the same
        /// group name.
        /// </summary>
        public static readonly DependencyProperty GroupNameExProperty =
            DependencyProperty.Register("GroupNameEx", typeof (string), typeof (RadioButtonEx),
                new PropertyMetadata("Group1"));

        /// <summary>
        /// Binds two-way by default, so a binding on IsCheckedEx writes the checked state back to
        /// its source without Mode=TwoWay; the other properties here bind one-way unless told
        /// otherwise.
        /// </summary>
        public static readonly DependencyProperty IsCheckedExProperty =
            DependencyProperty.Register("IsCheckedEx", typeof (bool), typeof (RadioButtonEx),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public RadioButtonEx()
        {
            InitializeComponent();
        }

        public ICommand CommandEx
        {
            get { return (ICommand) GetValue(CommandExProperty); }
            set { SetValue(CommandExProperty, value); }
        }

        public object CommandParameterEx
        {
            get { return GetValue(CommandParameterExProperty); }
            set { SetValue(CommandParameterExProperty, value); }
        }

        public object ContentEx
        {
            get { return GetValue(ContentExProperty); }
            set { SetValue(ContentExProperty, value); }
        }

        public string GroupNameEx
        {
            get { return (string) GetValue(GroupNameExProperty); }
            set { SetValue(GroupNameExProperty, value); }
        }

        public bool IsCheckedEx
        {
            get { return (bool) GetValue(IsCheckedExProperty); }
            set { SetValue(IsCheckedExProperty, value); }
        }
    }
}
