// Stand-in for the Xceed Extended WPF Toolkit (not the real library): PropertyGrid lists the browsable
// properties of SelectedObject (or the items of PropertiesSource) by category, each with an editor:
// the ITypeEditor named by [Editor], a drop-down for [ItemsSource], enums and bools, else a text box.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>One row of the grid; Value follows the property it shows, both ways unless read-only.</summary>
    public class PropertyItem : DependencyObject
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object),
            typeof(PropertyItem), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public object Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public PropertyDescriptor PropertyDescriptor { get; internal set; }
        public bool IsReadOnly { get; internal set; }
        internal object Instance { get; set; }
    }

    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(nameof(SelectedObject), typeof(object),
            typeof(PropertyGrid), new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).UpdateProperties()));
        public static readonly DependencyProperty PropertiesSourceProperty = DependencyProperty.Register(nameof(PropertiesSource), typeof(IEnumerable),
            typeof(PropertyGrid), new PropertyMetadata(null, OnPropertiesSourceChanged));

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }
        public IEnumerable PropertiesSource { get => (IEnumerable)GetValue(PropertiesSourceProperty); set => SetValue(PropertiesSourceProperty, value); }

        private static void OnPropertiesSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (PropertyGrid)d;
            if (e.OldValue is INotifyCollectionChanged oldItems) oldItems.CollectionChanged -= grid.OnSourceItemsChanged;
            if (e.NewValue is INotifyCollectionChanged newItems) newItems.CollectionChanged += grid.OnSourceItemsChanged;
            grid.UpdateProperties();
        }

        private void OnSourceItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateProperties();

        /// <summary>Builds the rows again from the current object, its attributes and property values.</summary>
        public void UpdateProperties()
        {
            var rows = new Grid();
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            string category = null;
            foreach (var item in PropertiesSource != null ? PropertiesSource.Cast<object>().Select(o => new PropertyItem { Value = o }) : ObjectProperties())
            {
                var descriptor = item.PropertyDescriptor;
                if (descriptor != null && descriptor.Category != category)
                {
                    category = descriptor.Category;
                    AddRow(rows, new TextBlock { Text = category, FontWeight = FontWeights.Bold, Background = Brushes.Gainsboro, Padding = new Thickness(2) }, null);
                }
                AddRow(rows, new TextBlock { Text = descriptor?.DisplayName, Margin = new Thickness(4, 2, 8, 2) }, CreateEditor(item));
            }
            // Unlike the toolkit's grid, which also shows a search box, sort buttons and a
            // description panel, this stub shows only the category and property rows.
            Content = new ScrollViewer { Content = rows, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        private IEnumerable<PropertyItem> ObjectProperties()
        {
            var instance = SelectedObject;
            if (instance == null) return Enumerable.Empty<PropertyItem>();
            var categoryOrders = instance.GetType().GetCustomAttributes(typeof(CategoryOrderAttribute), true).Cast<CategoryOrderAttribute>().ToList();
            return TypeDescriptor.GetProperties(instance).Cast<PropertyDescriptor>()
                .Where(p => p.IsBrowsable)
                .OrderBy(p => categoryOrders.FirstOrDefault(o => o.Name == p.Category)?.Order ?? int.MaxValue)
                .ThenBy(p => p.Category)
                .ThenBy(p => (p.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order ?? int.MaxValue)
                .Select(p =>
                {
                    var item = new PropertyItem { PropertyDescriptor = p, IsReadOnly = p.IsReadOnly, Instance = instance };
                    BindingOperations.SetBinding(item, PropertyItem.ValueProperty, ValueBinding(item));
                    return item;
                })
                .ToList();
        }

        private static Binding ValueBinding(PropertyItem item) => new Binding(item.PropertyDescriptor.Name)
        {
            Source = item.Instance,
            Mode = item.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
        };

        private static FrameworkElement CreateEditor(PropertyItem item)
        {
            var descriptor = item.PropertyDescriptor;
            var attributes = descriptor?.Attributes ?? (item.Value != null ? TypeDescriptor.GetAttributes(item.Value) : AttributeCollection.Empty);
            foreach (var editorAttribute in attributes.OfType<EditorAttribute>())
            {
                var editorType = Type.GetType(editorAttribute.EditorTypeName);
                if (editorType != null && typeof(ITypeEditor).IsAssignableFrom(editorType))
                    return ((ITypeEditor)Activator.CreateInstance(editorType)).ResolveEditor(item);
            }
            if (descriptor == null) return new TextBlock { Text = item.Value?.ToString() };

            var type = Nullable.GetUnderlyingType(descriptor.PropertyType) ?? descriptor.PropertyType;
            FrameworkElement editor;
            DependencyProperty target;
            if (attributes[typeof(ItemsSourceAttribute)] is ItemsSourceAttribute itemsSource)
            {
                editor = new ComboBox
                {
                    ItemsSource = (Activator.CreateInstance(itemsSource.Type) as IItemsSource)?.GetValues(),
                    DisplayMemberPath = nameof(Item.DisplayName),
                    SelectedValuePath = nameof(Item.Value),
                };
                target = Selector.SelectedValueProperty;
            }
            else if (type.IsEnum)
            {
                editor = new ComboBox { ItemsSource = Enum.GetValues(type) };
                target = Selector.SelectedItemProperty;
            }
            else if (type == typeof(bool))
            {
                editor = new CheckBox { VerticalAlignment = VerticalAlignment.Center };
                target = ToggleButton.IsCheckedProperty;
            }
            else
            {
                // Numbers, colours and dates also get this plain text box here, where the toolkit
                // gives them up-down, colour and date editors; [ExpandableObject] properties are
                // not opened into their sub-properties either.
                editor = new TextBox { IsReadOnly = item.IsReadOnly };
                target = TextBox.TextProperty;
            }
            editor.IsEnabled = !item.IsReadOnly || editor is TextBox;
            editor.Margin = new Thickness(0, 1, 2, 1);
            editor.SetBinding(target, ValueBinding(item));
            return editor;
        }

        private static void AddRow(Grid rows, FrameworkElement name, FrameworkElement editor)
        {
            rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var row = rows.RowDefinitions.Count - 1;
            Grid.SetRow(name, row);
            rows.Children.Add(name);
            if (editor == null)
            {
                Grid.SetColumnSpan(name, 2);
                return;
            }
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            rows.Children.Add(editor);
        }
    }
}
