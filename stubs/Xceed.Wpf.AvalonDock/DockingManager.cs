// Stand-in for Xceed AvalonDock (not the real library): DockingManager lays out its LayoutRoot with
// plain panels: a Grid for each panel or pane group, a TabControl for each pane, and a side button
// for each auto-hidden anchorable. It lays the tree out again whenever the layout changes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    public class DocumentClosingEventArgs : CancelEventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document) => Document = document;

        public LayoutDocument Document { get; }
    }

    [ContentProperty(nameof(Layout))]
    public class DockingManager : ContentControl
    {
        private readonly Dictionary<LayoutContent, TabItem> _tabs = new Dictionary<LayoutContent, TabItem>();
        private LayoutRoot _layout;
        private object _activeContent;
        private bool _building;

        public LayoutRoot Layout
        {
            get => _layout;
            set
            {
                if (_layout != null)
                {
                    _layout.Updated -= OnLayoutUpdated;
                    _layout.Manager = null;
                }
                _layout = value;
                if (value != null)
                {
                    value.Manager = this;
                    value.Updated += OnLayoutUpdated;
                }
                Rebuild();
            }
        }

        /// <summary>The Content of the active LayoutContent.</summary>
        public object ActiveContent
        {
            get => _activeContent;
            // Setting ActiveContent only stores the value and raises ActiveContentChanged, and it
            // is a plain property. AvalonDock makes ActiveContent a dependency property, so it can
            // be bound, and setting it activates the matching layout content. Here no content
            // becomes active and no tab is selected.
            set
            {
                if (Equals(_activeContent, value)) return;
                _activeContent = value;
                ActiveContentChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ActiveContentChanged;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        internal void Activate(LayoutContent content)
        {
            foreach (var other in _layout.Descendants().OfType<LayoutContent>().Where(c => c != content))
                other.IsActive = false;
            if (content.Parent is LayoutDocumentPane pane) pane.SelectedContent = content;
            if (_tabs.TryGetValue(content, out var tab)) tab.IsSelected = true;
            ActiveContent = content.Content;
        }

        private void OnLayoutUpdated(object sender, EventArgs e) => Rebuild();

        private void Rebuild()
        {
            // Each view may have one parent only: the old tabs let go of theirs first.
            foreach (var tab in _tabs.Values) tab.Content = null;
            _tabs.Clear();
            _building = true;
            try
            {
                Content = Build(_layout?.RootPanel);
            }
            finally
            {
                _building = false;
            }
        }

        private UIElement Build(ILayoutElement element)
        {
            switch (element)
            {
                case LayoutPanel panel: return BuildPanel(panel.Children, panel.Orientation);
                case LayoutDocumentPaneGroup group: return BuildPanel(group.Children, group.Orientation);
                case LayoutAnchorablePane pane: return BuildAnchorablePane(pane);
                case LayoutDocumentPane pane:
                    var tabs = BuildTabs(pane.Children.Where(c => !(c is LayoutAnchorable a && a.IsHidden)).ToList(), Dock.Top);
                    pane.SelectedContent = _tabs.FirstOrDefault(t => t.Value == tabs.SelectedItem).Key;
                    return tabs;
                default: return null;
            }
        }

        private UIElement BuildPanel(IEnumerable<ILayoutElement> children, Orientation orientation)
        {
            var grid = new Grid();
            foreach (var child in children)
            {
                var ui = Build(child);
                if (ui == null) continue;
                // Sizes here are fixed by kind: an anchorable pane takes the width its content
                // needs, and the other children share the rest equally. No splitter is added, so
                // the user cannot drag pane borders, unlike AvalonDock.
                var size = child is LayoutAnchorablePane ? GridLength.Auto : new GridLength(1, GridUnitType.Star);
                if (orientation == Orientation.Horizontal)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = size });
                    Grid.SetColumn(ui, grid.ColumnDefinitions.Count - 1);
                }
                else
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = size });
                    Grid.SetRow(ui, grid.RowDefinitions.Count - 1);
                }
                grid.Children.Add(ui);
            }
            return grid;
        }

        private UIElement BuildAnchorablePane(LayoutAnchorablePane pane)
        {
            var shown = pane.Children.Where(a => !a.IsHidden).ToList();
            if (shown.Count == 0) return null;
            var side = new StackPanel();
            foreach (var anchorable in shown.Where(a => a.IsAutoHidden))
            {
                var button = new Button { Padding = new Thickness(2, 6, 2, 6), LayoutTransform = new RotateTransform(90) };
                button.SetBinding(ContentProperty, new Binding(nameof(LayoutContent.Title)) { Source = anchorable });
                // Clicking the side button docks the anchorable again. AvalonDock instead slides
                // the auto-hidden anchorable out over the layout while it stays auto-hidden.
                button.Click += (s, e) => anchorable.ToggleAutoHide();
                side.Children.Add(button);
            }
            var docked = shown.Where(a => !a.IsAutoHidden).ToList<LayoutContent>();
            if (docked.Count == 0) return side;
            var tabs = BuildTabs(docked, Dock.Bottom);
            tabs.SetBinding(MinWidthProperty, new Binding(nameof(LayoutAnchorablePane.DockMinWidth)) { Source = pane });
            DockPanel.SetDock(side, Dock.Left);
            return new DockPanel { Children = { side, tabs } };
        }

        private TabControl BuildTabs(IList<LayoutContent> contents, Dock placement)
        {
            var tabs = new TabControl { TabStripPlacement = placement };
            foreach (var content in contents)
            {
                var tab = new TabItem { Header = Header(content), Content = content.Content };
                _tabs[content] = tab;
                tabs.Items.Add(tab);
            }
            var selected = contents.FirstOrDefault(c => c.IsActive)
                ?? contents.FirstOrDefault(c => c.Parent is LayoutDocumentPane p && p.SelectedContent == c)
                ?? contents.FirstOrDefault();
            if (selected != null) tabs.SelectedItem = _tabs[selected];
            tabs.SelectionChanged += (s, e) =>
            {
                if (_building || e.OriginalSource != tabs || !(tabs.SelectedItem is TabItem tab)) return;
                var content = _tabs.FirstOrDefault(t => t.Value == tab).Key;
                if (content != null) content.IsActive = true;
            };
            return tabs;
        }

        private FrameworkElement Header(LayoutContent content)
        {
            var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(LayoutContent.Title)) { Source = content });
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            if (content.IconSource != null)
                header.Children.Add(new Image { Source = content.IconSource, Width = 16, Height = 16, Margin = new Thickness(0, 0, 4, 0) });
            header.Children.Add(title);
            var anchorable = content as LayoutAnchorable;
            if (anchorable?.CanAutoHide == true) header.Children.Add(HeaderButton("⇤", anchorable.ToggleAutoHide));
            if (anchorable != null ? anchorable.CanHide || anchorable.CanClose : content.CanClose)
                header.Children.Add(HeaderButton("×", () => Close(content)));
            return header;
        }

        private static Button HeaderButton(string text, Action click)
        {
            var button = new Button { Content = text, Padding = new Thickness(3, 0, 3, 0), Margin = new Thickness(4, 0, 0, 0), BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            button.Click += (s, e) => click();
            return button;
        }

        /// <summary>The close button: an anchorable that can hide hides; a document closes unless a DocumentClosing handler cancels.</summary>
        private void Close(LayoutContent content)
        {
            if (content is LayoutAnchorable anchorable && anchorable.CanHide)
            {
                anchorable.Hide();
                return;
            }
            if (content is LayoutDocument document)
            {
                var args = new DocumentClosingEventArgs(document);
                DocumentClosing?.Invoke(this, args);
                if (args.Cancel) return;
            }
            content.Close();
        }
    }
}
