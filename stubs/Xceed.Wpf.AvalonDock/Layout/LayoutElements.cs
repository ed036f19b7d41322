// Stand-in for Xceed AvalonDock (not the real library): the layout tree. Each change in it raises
// LayoutRoot.Updated, on which the DockingManager lays the tree out again; a pane's DockMinWidth
// raises PropertyChanged only, which the DockingManager's binding takes to its own dispatcher.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public interface ILayoutElement
    {
    }

    public interface ILayoutDocumentPane : ILayoutElement
    {
        IEnumerable<ILayoutElement> Children { get; }
    }

    public abstract class LayoutElement : System.Windows.DependencyObject, ILayoutElement, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        internal LayoutElement Parent { get; set; }

        internal LayoutRoot Root
        {
            get
            {
                var element = this;
                while (element.Parent != null) element = element.Parent;
                return element as LayoutRoot;
            }
        }

        /// <summary>The child list of a container, null for a content.</summary>
        internal virtual IList Items => null;

        internal IEnumerable<LayoutElement> Descendants() =>
            (Items?.OfType<LayoutElement>() ?? Enumerable.Empty<LayoutElement>()).SelectMany(c => new[] { c }.Concat(c.Descendants()));

        internal void RaiseUpdated() => Root?.OnUpdated();

        /// <summary>A child list whose items take this element as parent, leaving any other parent first.</summary>
        internal ObservableCollection<T> ChildList<T>()
        {
            var list = new ObservableCollection<T>();
            list.CollectionChanged += (s, e) =>
            {
                foreach (var old in e.OldItems?.OfType<LayoutElement>() ?? Enumerable.Empty<LayoutElement>())
                    if (old.Parent == this) old.Parent = null;
                foreach (var item in e.NewItems?.OfType<LayoutElement>() ?? Enumerable.Empty<LayoutElement>())
                {
                    if (item.Parent != null && item.Parent != this) item.Parent.Items?.Remove(item);
                    item.Parent = this;
                }
                RaiseUpdated();
            };
            return list;
        }
    }

    [ContentProperty(nameof(RootPanel))]
    public class LayoutRoot : LayoutElement
    {
        private LayoutPanel _rootPanel;

        public LayoutPanel RootPanel
        {
            get => _rootPanel;
            set
            {
                if (_rootPanel != null) _rootPanel.Parent = null;
                _rootPanel = value;
                if (value != null) value.Parent = this;
                OnUpdated();
            }
        }

        internal override IList Items => new[] { _rootPanel }.Where(p => p != null).ToList();

        internal DockingManager Manager { get; set; }

        public event EventHandler Updated;

        internal void OnUpdated() => Updated?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty(nameof(Children))]
    public class LayoutPanel : LayoutElement
    {
        public LayoutPanel() => Children = ChildList<ILayoutElement>();

        public ObservableCollection<ILayoutElement> Children { get; }
        /// <summary>
        /// Setting Orientation raises no update here, so a grid that is already built keeps its old
        /// direction until another change lays the tree out again. AvalonDock re-arranges the panel
        /// when its orientation changes.
        /// </summary>
        public Orientation Orientation { get; set; }
        internal override IList Items => Children;
    }

    [ContentProperty(nameof(Children))]
    public class LayoutAnchorablePane : LayoutElement
    {
        private double _dockMinWidth = 25;

        public LayoutAnchorablePane() => Children = ChildList<LayoutAnchorable>();

        public ObservableCollection<LayoutAnchorable> Children { get; }
        internal override IList Items => Children;

        public double DockMinWidth
        {
            get => _dockMinWidth;
            set
            {
                if (_dockMinWidth == value) return;
                _dockMinWidth = value;
                RaisePropertyChanged(nameof(DockMinWidth));
            }
        }
    }

    [ContentProperty(nameof(Children))]
    public class LayoutDocumentPaneGroup : LayoutElement
    {
        public LayoutDocumentPaneGroup() => Children = ChildList<ILayoutDocumentPane>();

        public ObservableCollection<ILayoutDocumentPane> Children { get; }
        public int ChildrenCount => Children.Count;
        public Orientation Orientation { get; set; }
        internal override IList Items => Children;
    }

    [ContentProperty(nameof(Children))]
    public class LayoutDocumentPane : LayoutElement, ILayoutDocumentPane
    {
        public LayoutDocumentPane() => Children = ChildList<LayoutContent>();

        public ObservableCollection<LayoutContent> Children { get; }
        IEnumerable<ILayoutElement> ILayoutDocumentPane.Children => Children;
        internal override IList Items => Children;

        /// <summary>The content whose tab is selected in this pane.</summary>
        public LayoutContent SelectedContent { get; internal set; }

        public void InsertChildAt(int index, LayoutContent element) => Children.Insert(index, element);
    }
}
