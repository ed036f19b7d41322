// Stand-in for Xceed AvalonDock (not the real library): documents and anchorables, the contents of
// the layout tree.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace Xceed.Wpf.AvalonDock.Layout
{
    [ContentProperty(nameof(Content))]
    public abstract class LayoutContent : LayoutElement
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string),
            typeof(LayoutContent), new PropertyMetadata(null));

        private object _content;
        private bool _isActive;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public object Content
        {
            get => _content;
            set
            {
                _content = value;
                RaiseUpdated();
            }
        }

        public ImageSource IconSource { get; set; }
        public bool CanClose { get; set; } = true;
        public bool CanFloat { get; set; } = true;

        /// <summary>Setting it true selects this content's tab, makes it the manager's active content and deactivates the others.</summary>
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value) return;
                _isActive = value;
                if (value) Root?.Manager?.Activate(this);
                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsActiveChanged;
        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        /// <summary>Takes the content out of the layout unless a Closing handler cancels.</summary>
        public void Close()
        {
            var args = new CancelEventArgs();
            Closing?.Invoke(this, args);
            if (args.Cancel) return;
            Parent?.Items?.Remove(this);
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutAnchorable : LayoutContent
    {
        public bool CanHide { get; set; } = true;
        public bool CanAutoHide { get; set; } = true;
        public double AutoHideMinWidth { get; set; } = 100;

        /// <summary>Hidden: kept in its pane but not shown; Show brings it back.</summary>
        internal bool IsHidden { get; private set; }

        /// <summary>Auto-hidden: shown only as a button with its title at the side of its pane.</summary>
        internal bool IsAutoHidden { get; private set; }

        public event EventHandler<CancelEventArgs> Hiding;

        /// <summary>Raised with whether the content can now be seen.</summary>
        public event EventHandler<bool> VisibilityChangedEvent;

        public void Hide()
        {
            if (IsHidden) return;
            var args = new CancelEventArgs();
            Hiding?.Invoke(this, args);
            if (args.Cancel) return;
            IsHidden = true;
            RaiseUpdated();
            VisibilityChangedEvent?.Invoke(this, false);
        }

        /// <summary>Throws when the anchorable was closed, so that it is in no layout.</summary>
        public void Show()
        {
            if (Parent == null) throw new InvalidOperationException("The anchorable is in no layout: it was closed.");
            if (!IsHidden) return;
            IsHidden = false;
            RaiseUpdated();
            VisibilityChangedEvent?.Invoke(this, !IsAutoHidden);
        }

        public void ToggleAutoHide()
        {
            IsAutoHidden = !IsAutoHidden;
            RaiseUpdated();
            VisibilityChangedEvent?.Invoke(this, !IsAutoHidden && !IsHidden);
        }
    }
}
