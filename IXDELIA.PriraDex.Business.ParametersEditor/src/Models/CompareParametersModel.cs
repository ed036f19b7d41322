using System.Collections.ObjectModel;

namespace IXDELIA.PriraDex.Business.ParametersEditor.Models
{
    /// <summary>
    /// The parameters whose drive value differs from the saved one.
    /// </summary>
    public class CompareParametersModel
    {
        public ObservableCollection<ConflictValueParameterDescription> ConflictParameters { get; } = new ObservableCollection<ConflictValueParameterDescription>();
    }
}
