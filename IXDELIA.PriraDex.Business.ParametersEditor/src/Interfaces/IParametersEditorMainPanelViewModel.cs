using System.Collections.Generic;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Interfaces
{
    /// <summary>
    /// The parameters editor panel's view model, as its view calls it from the grid's context menu.
    /// </summary>
    public interface IParametersEditorMainPanelViewModel : IPanel
    {
        Task ReadSelectedParametersAsync(IEnumerable<Parameter> items);

        Task WriteSelectedParametersAsync(IEnumerable<Parameter> parameters, bool needWriteParametersToAllAxes = false);
    }
}
