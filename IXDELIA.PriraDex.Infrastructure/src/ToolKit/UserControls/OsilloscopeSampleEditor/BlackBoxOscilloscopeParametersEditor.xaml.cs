/*
 * A WPF user control that the Xceed property grid uses as the type editor for a property; whenever
 * the grid asks for an editor, it hands back this same control instance.
 */
using IXDELIA.PriraDex.Models.DataModels;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    /// <summary>
    /// BlackBoxOscilloscopeParametersEditor.xaml 的交互逻辑
    /// </summary>
    public partial class BlackBoxOscilloscopeParametersEditor : UserControl, ITypeEditor
    {
        public BlackBoxOscilloscopeParametersEditor()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The property item is not read here, so this control is returned the same way for any
        /// property it edits.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            return this;
        }
    }
}
