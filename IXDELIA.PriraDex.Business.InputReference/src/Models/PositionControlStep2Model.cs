/*
 * Fetches one parameter, number 1 with third argument 0, for the current device, exposes it
 * through a notifying property and registers it in AvailableParameters when found.
 */
using System.Threading.Tasks;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    public class PositionControlStep2Model : ModelBase
    {
        #region member

        private Parameter _pn001S0;
        public Parameter Pn001S0 
        {
            get=>_pn001S0;
            set
            {
                _pn001S0=value;
                OnPropertyChanged(nameof(Pn001S0));
            }
        }

        #endregion

        #region method

        public sealed async override Task InitializeParametersAsync()
        {
            // With no current device the null-conditional passes a null servo number to the
            // provider; a null result leaves AvailableParameters unchanged.
            Pn001S0 = await ParametersProvider.GetParameterAsync(CurrentDevice?.ServoNumber, 1, 0);
            if (Pn001S0 != null)
                AvailableParameters.Add(Pn001S0);
        }

        #endregion
    }

}
