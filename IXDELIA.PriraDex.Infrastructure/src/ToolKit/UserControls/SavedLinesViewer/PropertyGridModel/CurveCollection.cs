/*
 * Stores Curve objects in a CollectionBase and describes the collection to the property grid
 * through ICustomTypeDescriptor. Each curve appears as its own property, named after the curve and
 * addressed by its position in the list. All descriptor queries except the property list are
 * passed on to TypeDescriptor's default lookup for this instance.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer.PropertyGridModel
{
    public class CurveCollection : CollectionBase, ICustomTypeDescriptor
    {
        /// <summary>
        /// The cast assumes every stored entry is a Curve; Add accepts only Curve.
        /// </summary>
        public Curve this[int index] => (Curve)List[index];

        public void Add(Curve curve)
        {
            List.Add(curve);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// The filter attributes are ignored, so the grid gets the same per-curve list whatever
        /// filter it asks for.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return GetProperties();
        }

        public PropertyDescriptorCollection GetProperties()
        {
            PropertyDescriptorCollection pds = new PropertyDescriptorCollection(null);
            for (int i = 0; i < List.Count; i++)
            {
                // A descriptor is built for each index in turn; the name comes from the curve and
                // is null if the entry is not a Curve.
                var pd = new CurveCollectionPropertyDescriptor(this, (List[i] as Curve)?.Name, i);
                pds.Add(pd);
            }
            return pds;
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor is owned by the collection itself, which the per-curve descriptors
            // are constructed with.
            return this;
        }

        public void ForEach(Action<Curve> action)
        {
            // A null action is tolerated and simply does nothing for each curve.
            foreach (Curve curve in this)
            {
                action?.Invoke(curve);
            }
        }
    }
}
