using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.PriraDex.Business.Toolkit.PropertyGridEditors
{
    /// <summary>
    /// Property grid editor of a <see cref="Global.Shared.Models.Parameter"/> property: edits the
    /// parameter's EditString, which the parameter parses in its base and checks against its range.
    /// </summary>
    public partial class ParameterEditor : ITypeEditor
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
