// Stand-in for ControlzEx (not the real library): KeyboardNavigationEx.Focus gives an element keyboard
// focus, once it is loaded when it is not yet.
using System.Windows;
using System.Windows.Input;

namespace ControlzEx
{
    public static class KeyboardNavigationEx
    {
        public static void Focus(UIElement element)
        {
            if (element == null) return;
            if (!(element is FrameworkElement fe) || fe.IsLoaded)
            {
                Keyboard.Focus(element);
                return;
            }
            RoutedEventHandler onLoaded = null;
            onLoaded = (s, e) =>
            {
                fe.Loaded -= onLoaded;
                Keyboard.Focus(fe);
            };
            fe.Loaded += onLoaded;
        }
    }
}
