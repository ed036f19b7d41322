/*
 * Shows modal message dialogs in four styles, each opened through a static method. Every call
 * builds a fresh window, sets its message, title, background brush and icon through dependency
 * properties, chooses which buttons are visible, and then blocks in ShowDialog. A button handler
 * writes the choice into the static MessageBoxResult and closes the window, and the calling method
 * reads that static once ShowDialog returns. The order matters: the constructor resets the result,
 * the buttons are chosen before the window is shown, and the result is read only after the window
 * has closed.
 */
using System.Windows;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace IXDELIA.Controls.UserControls {
    /// <summary>
    /// EsMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class EsMessageBox : MetroWindow {
        /// <summary>
        /// Defaults to Info, so a window that never sets MessageIcon still shows an icon.
        /// </summary>
        public static readonly DependencyProperty MessageIconProperty =
            DependencyProperty.Register(
                nameof(MessageIcon),
                typeof(IXDELIA.Controls.Primitives.SvgEnum),
                typeof(EsMessageBox),
                new PropertyMetadata(IXDELIA.Controls.Primitives.SvgEnum.Info)
            );

        /// <summary>
        /// The default here is the same literal as the title parameter default of the static
        /// methods, so the title is the same whether or not a caller passes one.
        /// </summary>
        public static readonly DependencyProperty MessageBoxTitleProperty =
            DependencyProperty.Register(
                nameof(MessageBoxTitle),
                typeof(string),
                typeof(EsMessageBox),
                new PropertyMetadata("PriraDex V4")
            );

        /// <summary>
        /// With no default value, the brush is null until it is set, and each static method sets
        /// its own colour.
        /// </summary>
        public static readonly DependencyProperty MessageBackgroundColorProperty =
            DependencyProperty.Register(
                nameof(MessageBackgroundColor),
                typeof(SolidColorBrush),
                typeof(EsMessageBox),
                new PropertyMetadata()
            );

        public static readonly DependencyProperty MessageTitleProperty =
            DependencyProperty.Register(
                nameof(MessageTitle),
                typeof(string),
                typeof(EsMessageBox),
                new PropertyMetadata()
            );

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(
                nameof(Message),
                typeof(string),
                typeof(EsMessageBox),
                new PropertyMetadata()
            );

        /// <summary>
        /// The result is static and shared by all instances, and it is reset to Cancel whenever a box
        /// is created. Closing with the window button therefore returns Cancel.
        /// </summary>
        internal static MessageBoxResult MessageBoxResult { get; set; } = MessageBoxResult.Cancel;

        /// <summary>
        /// The constructor is internal, so code outside this assembly can only open a box through
        /// the static methods.
        /// </summary>
        internal EsMessageBox() {
            MessageBoxResult = MessageBoxResult.Cancel;
            InitializeComponent();
            // The owner comes from Application.Current, so an application object with a main
            // window must exist for the box to center on it.
            Owner = Application.Current.MainWindow;
        }

        /// <summary>
        /// Info shows only the Ok button and returns nothing.
        /// </summary>
        public static void Info(string message, string title = "PriraDex V4") {
            // The object initializer runs after the constructor, so these values are set after
            // InitializeComponent and after Owner has been assigned.
            var esMessageBox = new EsMessageBox {
                Message = message,
                MessageBackgroundColor = new SolidColorBrush(Colors.LightBlue),
                MessageBoxTitle = title,
                MessageIcon = IXDELIA.Controls.Primitives.SvgEnum.Info
            };
            // The buttons must be chosen before ShowDialog, because ShowDialog does not return
            // until the window is closed.
            esMessageBox.SwitchMessageButtonVisibility(MessageButtonType.Ok);
            // The result written by the button handler is ignored here, since Info returns
            // nothing.
            esMessageBox.ShowDialog();
        }

        public static MessageBoxResult Warning(string message, MessageButtonType buttonType = MessageButtonType.Ok, string title = "PriraDex V4") {
            var esMessageBox = new EsMessageBox {
                Message = message,
                MessageBackgroundColor = new SolidColorBrush(Color.FromRgb(255, 232, 142)),
                MessageBoxTitle = title,
                MessageIcon = IXDELIA.Controls.Primitives.SvgEnum.Warning
            };
            // buttonType goes straight through to the visibility switch, so the caller's choice
            // decides which handlers can set the result.
            esMessageBox.SwitchMessageButtonVisibility(buttonType);
            esMessageBox.ShowDialog();
            // ShowDialog blocks until a button handler closes the window, so the static result has
            // been set by the time it is read here.
            return MessageBoxResult;
        }

        /// <summary>
        /// Error works like Warning and differs only in its background brush and icon.
        /// </summary>
        public static MessageBoxResult Error(string message, MessageButtonType buttonType = MessageButtonType.Ok, string title = "PriraDex V4") {
            var esMessageBox = new EsMessageBox {
                Message = message,
                MessageBackgroundColor = new SolidColorBrush(Color.FromRgb(254, 150, 149)),
                MessageBoxTitle = title,
                MessageIcon = IXDELIA.Controls.Primitives.SvgEnum.Error
            };
            esMessageBox.SwitchMessageButtonVisibility(buttonType);
            esMessageBox.ShowDialog();
            // With YesNoCancel the result can be Yes, No or Cancel, and with Ok alone it is OK or
            // the Cancel left by the constructor.
            return MessageBoxResult;
        }

        /// <summary>
        /// Unlike Warning and Error, this defaults to OkCancel so the caller has to confirm.
        /// </summary>
        public static MessageBoxResult Dangerous(string message, MessageButtonType buttonType = MessageButtonType.OkCancel, string title = "PriraDex V4") {
            var esMessageBox = new EsMessageBox {
                Message = message,
                MessageBackgroundColor = new SolidColorBrush(Colors.Pink),
                MessageBoxTitle = title,
                MessageIcon = IXDELIA.Controls.Primitives.SvgEnum.Dangerous
            };
            esMessageBox.SwitchMessageButtonVisibility(buttonType);
            esMessageBox.ShowDialog();
            // The value returned is whatever the last handler wrote before ShowDialog returned.
            return MessageBoxResult;
        }

        /// <summary>
        /// The wrapper only calls GetValue and SetValue, because WPF can set dependency properties
        /// without going through the wrapper, so extra logic here would not always run.
        /// </summary>
        public IXDELIA.Controls.Primitives.SvgEnum MessageIcon {
            get {
                return (IXDELIA.Controls.Primitives.SvgEnum)GetValue(MessageIconProperty);
            }
            set {
                SetValue(MessageIconProperty, value);
            }
        }

        public string MessageBoxTitle {
            get {
                return (string)GetValue(MessageBoxTitleProperty);
            }
            set {
                SetValue(MessageBoxTitleProperty, value);
            }
        }

        public SolidColorBrush MessageBackgroundColor {
            get {
                return (SolidColorBrush)GetValue(MessageBackgroundColorProperty);
            }
            set {
                SetValue(MessageBackgroundColorProperty, value);
            }
        }

        public string MessageTitle {
            get {
                return (string)GetValue(MessageTitleProperty);
            }
            set {
                SetValue(MessageTitleProperty, value);
            }
        }

        public string Message {
            get {
                return (string)GetValue(MessageProperty);
            }
            set {
                SetValue(MessageProperty, value);
            }
        }



        /// <summary>
        /// Any button type other than the three listed leaves all four buttons visible as the XAML
        /// declares them.
        /// </summary>
        private void SwitchMessageButtonVisibility(MessageButtonType buttonType) {
            // Each case sets all four buttons, so the result never depends on their earlier
            // visibility.
            switch (buttonType) {
                case MessageButtonType.Ok:
                    Ok.Visibility = Visibility.Visible;
                    Cancel.Visibility = Visibility.Collapsed;
                    Yes.Visibility = Visibility.Collapsed;
                    No.Visibility = Visibility.Collapsed;
                    break;
                case MessageButtonType.OkCancel:
                    Ok.Visibility = Visibility.Visible;
                    Cancel.Visibility = Visibility.Visible;
                    Yes.Visibility = Visibility.Collapsed;
                    No.Visibility = Visibility.Collapsed;
                    break;
                // For YesNoCancel the Ok button is hidden, so OK cannot be returned.
                case MessageButtonType.YesNoCancel:
                    Ok.Visibility = Visibility.Collapsed;
                    Cancel.Visibility = Visibility.Visible;
                    Yes.Visibility = Visibility.Visible;
                    No.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// The result is stored before Close so that ShowDialog in the calling method returns with
        /// the value already set.
        /// </summary>
        private void Ok_OnClick(object sender, RoutedEventArgs e) {
            MessageBoxResult = MessageBoxResult.OK;
            Close();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e) {
            // Cancel writes the same value the constructor sets, so a caller cannot tell pressing
            // Cancel from closing the window.
            MessageBoxResult = MessageBoxResult.Cancel;
            Close();
        }

        private void Yes_OnClick(object sender, RoutedEventArgs e) {
            MessageBoxResult = MessageBoxResult.Yes;
            Close();
        }

        private void No_OnClick(object sender, RoutedEventArgs e) {
            MessageBoxResult = MessageBoxResult.No;
            Close();
        }
    }
}
