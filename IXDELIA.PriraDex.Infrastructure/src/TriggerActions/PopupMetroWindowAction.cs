/*
 * Shows Prism interaction-request popups as MahApps MetroWindows with fixed chrome: no taskbar
 * entry, no minimize or maximize button, no resizing. GetWindow builds either a wrapper around
 * configured content (CreateWindow plus content preparation) or a default confirmation or
 * notification window, then applies style and sets the owner. A static linked list shared by all
 * instances records open windows, seeded with the application's main window; each new popup is
 * owned by the last entry and appended, and its Closed handler removes it, so nested popups stack
 * over the one that opened them. View models opt into lifecycle hooks through IPopupShowAware,
 * IPopupCloseAware, IPopupCloseRequest and IInteractionRequestAware.
 */
using System.Collections.Generic;
using System.Windows;
using MahApps.Metro.Controls;
using Prism.Interactivity;
using Prism.Common;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Models;
using System.Windows.Controls;
using IXDELIA.Controls.UserControls;
using Prism.Interactivity.InteractionRequest;
using System;
using NLog;

namespace IXDELIA.PriraDex.Infrastructure.TriggerActions
{
    public class PopupMetroWindowAction : PopupWindowAction
    {
        /// <summary>
        /// Supplies the shell size used to fit content whose type implements IShowMajorWindow.
        /// </summary>
        private readonly ShellWindowInfo _shellWindowInfo;
        //记录打开的窗口，用于窗口owner绑定
        private static LinkedList<Window> OpenedWindows = new LinkedList<Window>();

        public PopupMetroWindowAction()
        {
            // Resolved once per action instance, so ShellWindowInfo must be registered before the
            // action is created.
            _shellWindowInfo = CommonServiceLocator.ServiceLocator.Current.GetInstance(typeof(ShellWindowInfo)) as ShellWindowInfo;
        }

        static PopupMetroWindowAction()
        {
            // Runs once before the type is first used, so Application.Current.MainWindow must
            // already be set by then, or the first popup gets a null owner.
            OpenedWindows.AddLast(Application.Current.MainWindow);
        }

        /// <summary>
        /// Applied to custom-content windows and to the default notification window.
        /// </summary>
        public bool TopMost { get; set; }

        protected override Window CreateWindow()
        {
            MetroWindow window = new MetroWindow
            {
                SizeToContent = SizeToContent.WidthAndHeight,
                Topmost=TopMost,
            };

            // Checked on Loaded rather than at creation because GetWindow assigns the content only
            // after CreateWindow returns.
            window.Loaded+=(o, e) =>
            {
                if((window.Content as FrameworkElement)?.DataContext is IPopupShowAware aware)
                {
                    aware.OnLoaded();
                }
            };

            return window;
        }

        protected override Window CreateDefaultWindow(INotification notification)
        {
            if (notification is IConfirmation)
            {
                return new DefaultMetroConfirmationWindow
                {
                    Confirmation = (IConfirmation)notification,
                    ShowCloseButton = false,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    MinWidth = 300,
                    MaxWidth = 800,
                };
            }
            else
            {
                return new DefaultMetroNotificationWindow()
                {
                    Notification = notification,
                    ShowCloseButton = false,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    MinWidth = 300,
                    MaxWidth = 800,
                    Topmost = TopMost,
                };
            }
        }

        /// <summary>
        /// Gets the window based on the the notification.
        /// </summary>
        /// <param name="notification">The notification.</param>
        /// <returns>
        /// The window to be shown.
        /// </returns>
        /// <exception cref="System.NullReferenceException">CreateWindow returned a null reference.</exception>
        protected override Window GetWindow(INotification notification)
        {
            Window wrapperWindow;
            // Custom-content path when a content instance or type is configured; otherwise a
            // default window bound to the notification.
            if (WindowContent != null || WindowContentType != null)
            {
                wrapperWindow = CreateWindow();

                if (wrapperWindow == null)
                {
                    throw new NullReferenceException("CreateWindow cannot return null");
                }

                if (notification != null)
                {
                    // With a notification, it becomes the window's DataContext and title, and the
                    // base class places the content.
                    wrapperWindow.DataContext = notification;
                    wrapperWindow.Title = notification.Title;
                    (wrapperWindow as MetroWindow).ShowCloseButton = false;
                    PrepareContentForWindow(notification, wrapperWindow);
                }
                else
                {
                    // Without a notification, title and icon come from an IPopupViewModel on the
                    // content's DataContext, and an IPopupCloseAware view model receives the
                    // Closing event args, which let it cancel.
                    PrepareContentForWindow(wrapperWindow);
                    var popupViewModel = ((wrapperWindow.Content as FrameworkElement).DataContext as IPopupViewModel);

                    if (popupViewModel != null)
                    {
                        wrapperWindow.Title = popupViewModel.Title;
                        wrapperWindow.Icon = popupViewModel.Icon;
                    }
                    IPopupCloseAware closeAware = (wrapperWindow.Content as FrameworkElement).DataContext as IPopupCloseAware;
                    if (closeAware != null)
                    {
                        wrapperWindow.Closing += (o, e) =>
                        {
                            closeAware.OnClosing(e);
                        };
                    }
                }

                var vm = (wrapperWindow.Content as FrameworkElement)?.DataContext as IPopupCloseRequest;
                if (vm != null)
                {
                    // whithout this event handler ,when call vm.close 
                    // close window just fire the wrapperWindow's CloseEvent
                    vm.CloseRequested += (o, e) =>
                    {
                        // Marshalled to the UI dispatcher so a request raised off the UI thread
                        // can still close the window; Invoke blocks the caller until the close has
                        // run.
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {
                            wrapperWindow.Close();
                        });
                    };
                }
            }
            else
            {
                wrapperWindow = CreateDefaultWindow(notification);
            }

            if (WindowStyle != null)
            {
                wrapperWindow.Style = WindowStyle;
            }

            if (WindowStartupLocation != null)
            {
                wrapperWindow.WindowStartupLocation = WindowStartupLocation.Value;
            }

            (wrapperWindow as MetroWindow).ShowInTaskbar = false;
            (wrapperWindow as MetroWindow).ShowSystemMenuOnRightClick = false;
            (wrapperWindow as MetroWindow).ShowMinButton = false;
            (wrapperWindow as MetroWindow).ShowMaxRestoreButton = false;
            (wrapperWindow as MetroWindow).ResizeMode = ResizeMode.NoResize;
            (wrapperWindow as MetroWindow).TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal;
            (wrapperWindow as MetroWindow).BorderThickness = new Thickness(0);
            (wrapperWindow as MetroWindow).GlowBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            //弹窗的owner  设置为上一个打开的窗口
            wrapperWindow.Owner = OpenedWindows.Last.Value;
            // Appended after the owner is read, so a popup opened while this one is still open
            // will be owned by it.
            OpenedWindows.AddLast(wrapperWindow);
            wrapperWindow.Closed += WrapperWindow_Closed;
            return wrapperWindow;
        }

        private void WrapperWindow_Closed(object sender, EventArgs e)
        {
            var wrapperWindow = sender as Window;
            // Unsubscribing and removing from the shared list lets the owner chain fall back to
            // the previous still-open window.
            wrapperWindow.Closed -= WrapperWindow_Closed;
            OpenedWindows.Remove(wrapperWindow);
        }

        private void PrepareContentForWindow(Window wrapperWindow)
        {
            if (WindowContent != null)
            {
                wrapperWindow.Content = WindowContent;
            }
            else if (WindowContentType != null)
            {
                // The content type is resolved from the container, so it must be registered there.
                wrapperWindow.Content = CommonServiceLocator.ServiceLocator.Current.GetInstance(WindowContentType);
                // The interface is matched by name only; such content is sized to the shell height
                // minus 100 and width minus 75.
                if (WindowContentType?.GetInterface("IShowMajorWindow") != null)
                {
                    //作用于特殊窗口：根据主窗口大小设置弹窗内容的尺寸
                    var unitDataOpen = wrapperWindow.Content as UserControl;
                    if (unitDataOpen != null)
                    {
                        unitDataOpen.Height = _shellWindowInfo.Height - 100;
                        unitDataOpen.Width = _shellWindowInfo.Width -75;
                    }
                }
            }
            else
            {
                return;
            }

            // Any IInteractionRequestAware view or view model gets FinishInteraction wired to
            // close this window.
            Action<IInteractionRequestAware> action2 = iira =>
            {
                iira.FinishInteraction = delegate
                {
                    wrapperWindow.Close();
                };
            };
            MvvmHelpers.ViewAndViewModelAction(wrapperWindow.Content, action2);
        }
    }
}
