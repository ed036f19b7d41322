using System.Collections.Generic;
using IXDELIA.PriraDex.Business.ParametersEditor.Models;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Interfaces
{
    /// <summary>
    /// The compare window's view model: compares the drive's parameters with saved values.
    /// </summary>
    public interface ICompareParametersViewModel
    {
        void OnLoaded(IEnumerable<Parameter> onlineParameters, IEnumerable<ParameterValue> localParameters);
    }
}
