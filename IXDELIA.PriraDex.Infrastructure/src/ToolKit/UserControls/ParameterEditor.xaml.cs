using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls
{
    /// <summary>
    /// Property-grid editor of a Parameter property: edits the parameter's EditString, which the
    /// parameter reads in its own base and range.
    /// </summary>
    public partial class ParameterEditor : UserControl, ITypeEditor
    {
        public ParameterEditor()
        {
            InitializeComponent();
        }

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            DataContext = propertyItem.Value;
            IsEnabled = !propertyItem.IsReadOnly;
            return this;
        }
    }
}
