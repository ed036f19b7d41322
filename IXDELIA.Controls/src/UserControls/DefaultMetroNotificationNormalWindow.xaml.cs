/*
 * Shows a Prism notification as a UserControl inside a host that works through
 * IInteractionRequestAware: the host supplies FinishInteraction and the INotification, which is
 * kept as DataContext, and the OK button ends the interaction through FinishInteraction instead of
 * closing a window itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ControlzEx;
using Prism.Interactivity.InteractionRequest;

namespace IXDELIA.Controls.UserControls
{
    /// <summary>
    /// DefaultMetroNotificationNormalWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DefaultMetroNotificationNormalWindow : UserControl, IInteractionRequestAware
    {
        public DefaultMetroNotificationNormalWindow()
        {
            InitializeComponent();
            KeyboardNavigationEx.Focus(positiveBtn);
        }

        public INotification Notification
        {
            get { return DataContext as INotification; }
            set { DataContext = value; }
        }

        public Action FinishInteraction { get; set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            FinishInteraction.Invoke();
        }
    }
}
