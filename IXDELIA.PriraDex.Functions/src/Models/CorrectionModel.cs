/*
 * Holds two Parameter values for data binding and raises a change notice when either is replaced.
 */
using IXDELIA.PriraDex.Models.DataModels;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Functions.Models
{
    public class CorrectionModel : BindableBase
    {
        private Parameter _dPos;
        private Parameter _fe;

        public Parameter DPosParameter
        {
            get => _dPos;
            // SetProperty stores the value and notifies only when it differs from the current one.
            set => SetProperty(ref _dPos, value);
        }

        public Parameter FEParameter
        {
            get => _fe;
            set => SetProperty(ref _fe, value);
        }
    }
}
