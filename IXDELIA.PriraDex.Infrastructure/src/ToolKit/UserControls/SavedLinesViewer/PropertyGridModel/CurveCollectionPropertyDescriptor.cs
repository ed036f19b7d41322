using System;
using System.ComponentModel;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer.PropertyGridModel
{
    /// <summary>
    /// One curve of a CurveCollection as a property-grid row: named after the curve, its value the
    /// curve at the given index. The row itself cannot be replaced, only the curve's own
    /// properties edited.
    /// </summary>
    public class CurveCollectionPropertyDescriptor : PropertyDescriptor
    {
        private readonly CurveCollection _collection;
        private readonly int _index;

        public CurveCollectionPropertyDescriptor(CurveCollection collection, string name, int index)
            : base(name ?? index.ToString(), null)
        {
            _collection = collection;
            _index = index;
        }

        public override Type ComponentType => _collection.GetType();

        public override bool IsReadOnly => true;

        public override Type PropertyType => typeof(Curve);

        public override bool CanResetValue(object component) => false;

        public override object GetValue(object component) => _collection[_index];

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        public override bool ShouldSerializeValue(object component) => false;
    }
}
