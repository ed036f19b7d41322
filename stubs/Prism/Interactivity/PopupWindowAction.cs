// Stand-in for Prism 7 (not the real library): Prism.Interactivity.PopupWindowAction.
using System;
using System.Windows;
using System.Windows.Interactivity;
using CommonServiceLocator;
using Prism.Common;
using Prism.Interactivity.InteractionRequest;

namespace Prism.Interactivity
{
    /// <summary>
    /// Shows the raised notification in a window: <see cref="WindowContent"/> or a new
    /// <see cref="WindowContentType"/> (made by the container) in a window of <see cref="CreateWindow"/>,
    /// else the default window for the notification. The raiser's callback runs when it closes.
    /// </summary>
    public class PopupWindowAction : TriggerAction<FrameworkElement>
    {
        public static readonly DependencyProperty WindowContentProperty = DependencyProperty.Register(
            nameof(WindowContent), typeof(FrameworkElement), typeof(PopupWindowAction), new PropertyMetadata(null));

        public static readonly DependencyProperty WindowContentTypeProperty = DependencyProperty.Register(
            nameof(WindowContentType), typeof(Type), typeof(PopupWindowAction), new PropertyMetadata(null));

        public static readonly DependencyProperty IsModalProperty = DependencyProperty.Register(
            nameof(IsModal), typeof(bool), typeof(PopupWindowAction), new PropertyMetadata(false));

        public static readonly DependencyProperty WindowStyleProperty = DependencyProperty.Register(
            nameof(WindowStyle), typeof(Style), typeof(PopupWindowAction), new PropertyMetadata(null));

        public static readonly DependencyProperty WindowStartupLocationProperty = DependencyProperty.Register(
            nameof(WindowStartupLocation), typeof(WindowStartupLocation?), typeof(PopupWindowAction), new PropertyMetadata(null));

        public FrameworkElement WindowContent
        {
            get => (FrameworkElement)GetValue(WindowContentProperty);
            set => SetValue(WindowContentProperty, value);
        }

        public Type WindowContentType
        {
            get => (Type)GetValue(WindowContentTypeProperty);
            set => SetValue(WindowContentTypeProperty, value);
        }

        public bool IsModal
        {
            get => (bool)GetValue(IsModalProperty);
            set => SetValue(IsModalProperty, value);
        }

        public Style WindowStyle
        {
            get => (Style)GetValue(WindowStyleProperty);
            set => SetValue(WindowStyleProperty, value);
        }

        public WindowStartupLocation? WindowStartupLocation
        {
            get => (WindowStartupLocation?)GetValue(WindowStartupLocationProperty);
            set => SetValue(WindowStartupLocationProperty, value);
        }

        protected override void Invoke(object parameter)
        {
            if (!(parameter is InteractionRequestedEventArgs args)) return;
            var window = GetWindow(args.Context);
            var callback = args.Callback;
            EventHandler onClosed = null;
            onClosed = (s, e) =>
            {
                window.Closed -= onClosed;
                // Frees WindowContent for the next popup.
                window.Content = null;
                callback?.Invoke();
            };
            window.Closed += onClosed;
            // Prism 7 can also centre the window over the associated element through
            // CenterOverAssociatedObject, an option this stub does not offer.
            if (IsModal) window.ShowDialog();
            else window.Show();
        }

        protected virtual Window GetWindow(INotification notification)
        {
            Window window;
            if (WindowContent != null || WindowContentType != null)
            {
                window = CreateWindow() ?? throw new NullReferenceException("CreateWindow cannot return null");
                window.Title = notification?.Title;
                PrepareContentForWindow(notification, window);
            }
            else
            {
                window = CreateDefaultWindow(notification);
            }
            // This stub sets neither DataContext nor Owner. Prism 7 gives a content window the
            // notification as its DataContext and, when attached, makes the associated element's
            // window the Owner.
            if (WindowStyle != null) window.Style = WindowStyle;
            if (WindowStartupLocation != null) window.WindowStartupLocation = WindowStartupLocation.Value;
            return window;
        }

        /// <summary>Puts the content in the window and hands the notification and a close action to content that is IInteractionRequestAware.</summary>
        protected virtual void PrepareContentForWindow(INotification notification, Window wrapperWindow)
        {
            if (WindowContent != null) wrapperWindow.Content = WindowContent;
            else if (WindowContentType != null) wrapperWindow.Content = ServiceLocator.Current.GetInstance(WindowContentType);
            else return;

            MvvmHelpers.ViewAndViewModelAction<IInteractionRequestAware>(wrapperWindow.Content, aware =>
            {
                aware.Notification = notification;
                aware.FinishInteraction = () => wrapperWindow.Close();
            });
        }

        protected virtual Window CreateWindow() => new Window();

        /// <summary>A plain window showing the notification's content.</summary>
        protected virtual Window CreateDefaultWindow(INotification notification)
        {
            // This stub shows a plain window for every notification, whereas Prism 7 shows its own
            // default confirmation window for an IConfirmation and its default notification window
            // otherwise.
            return new Window
            {
                Title = notification?.Title,
                Content = notification?.Content,
                SizeToContent = SizeToContent.WidthAndHeight,
            };
        }
    }
}
