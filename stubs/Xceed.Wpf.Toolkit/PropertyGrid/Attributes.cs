// Stand-in for the Xceed Extended WPF Toolkit (not the real library): the property-grid attributes,
// items sources and editor interface the program names.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    /// <summary>Orders properties within their category, lowest first.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order) => Order = order;
        public int Order { get; set; }
    }

    /// <summary>Names the IItemsSource whose values the grid offers for the property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ItemsSourceAttribute : Attribute
    {
        public ItemsSourceAttribute(Type type) => Type = type;
        public Type Type { get; set; }
    }

    public interface IItemsSource
    {
        ItemCollection GetValues();
    }

    public class Item
    {
        public object Value { get; set; }
        public string DisplayName { get; set; }
    }

    public class ItemCollection : List<Item>
    {
        public void Add(object value) => Add(value, value?.ToString());
        public void Add(object value, string displayName) => Add(new Item { Value = value, DisplayName = displayName });
    }

    /// <summary>Orders the categories of a class, lowest first; categories without one follow.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        public CategoryOrderAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public string Name { get; }
        public int Order { get; }
        public override object TypeId => this;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Constructor)]
    public class ExpandableObjectAttribute : Attribute
    {
        public ExpandableObjectAttribute(bool isExpandable)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HideTypePropertyValueAttribute : Attribute
    {
    }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    /// <summary>An editor named by [Editor(typeof(X), typeof(X))] on a property or its type.</summary>
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }
}
