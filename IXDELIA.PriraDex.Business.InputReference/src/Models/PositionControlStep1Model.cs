/*
 * Fetches one parameter, number 4 with third argument 2, for the current device, exposes it
 * through a notifying property and registers it in AvailableParameters when found.
 */
using System.Threading.Tasks;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    public class PositionControlStep1Model : ModelBase
    {
        #region member

        private Parameter _pn004S2;
        public Parameter Pn004S2
        {
            get => _pn004S2;
            set
            {
                _pn004S2 = value;
                OnPropertyChanged(nameof(Pn004S2));
            }
        }

        #endregion

        #region method

        public sealed async override Task InitializeParametersAsync()
        {
            // With no current device the null-conditional passes a null servo number to the
            // provider; a null result leaves AvailableParameters unchanged.
            Pn004S2 = await ParametersProvider.GetParameterAsync(CurrentDevice?.ServoNumber, 4, 2);
            if (Pn004S2 != null)
                AvailableParameters.Add(Pn004S2);
        }

        #endregion
    }

}
