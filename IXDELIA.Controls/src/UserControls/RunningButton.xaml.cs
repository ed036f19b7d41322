/*
 * Exposes three bindable settings as dependency properties: extra content, a command and a running
 * flag. The code-behind does nothing else besides loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// RunningButton.xaml 的交互逻辑
    /// </summary>
    public partial class RunningButton : UserControl
    {
        #region Properties
        /// <summary>
        /// Registered without metadata, so ContentEx and ExecuteCommand default to null until set
        /// or bound.
        /// </summary>
        public static readonly DependencyProperty ContentExProperty= DependencyProperty.Register("ContentEx", typeof(object),
            typeof(RunningButton));

        public static readonly DependencyProperty ExecuteCommandProperty= DependencyProperty.Register("ExecuteCommand", typeof(ICommand),
            typeof(RunningButton));

        /// <summary>
        /// IsRuning starts as false unless it is set or bound.
        /// </summary>
        public static readonly DependencyProperty IsRuningProperty= DependencyProperty.Register("IsRuning", typeof(bool),
            typeof(RunningButton), new PropertyMetadata(default(bool)));

        public object ContentEx
        {
            get { return GetValue(ContentExProperty); }
            set { SetValue(ContentExProperty, value); }
        }

        public ICommand ExecuteCommand
        {
            get { return (ICommand)GetValue(ExecuteCommandProperty); }
            set { SetValue(ExecuteCommandProperty, value); }
        }

        public bool IsRuning
        {
            get { return (bool)GetValue(IsRuningProperty); }
            set { SetValue(IsRuningProperty, value); }
        }
        #endregion

        #region Constructors
        public RunningButton()
        {
            InitializeComponent();
        }
        #endregion
    }
}
