/*
 * Loads drive parameters 201 and 202 for the current servo into two bindable properties, then
 * registers the non-null ones in the shared AvailableParameters collection.
 * InitializeParametersAsync awaits the two fetches one after the other, and each property setter
 * raises a change notification so bound views refresh as each value arrives.
 */
using System.Threading.Tasks;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    /// <summary>
    /// Position-control step 4. Exposes parameters 201 and 202.
    /// </summary>
    public class PositionControlStep4Model : ModelBase
    {
        #region member

        private Parameter _pn201;
        public Parameter Pn201
        {
            get => _pn201;
            set
            {
                _pn201 = value;
                // Raised on every assignment with no equality check, so assigning the same
                // Parameter again still notifies bindings.
                OnPropertyChanged(nameof(Pn201));
            }
        }

        private Parameter _pn202;
        public Parameter Pn202
        {
            get => _pn202;
            set
            {
                _pn202 = value;
                OnPropertyChanged(nameof(Pn202));
            }
        }

        #endregion

        #region method

        public sealed async override Task InitializeParametersAsync()
        {
            // With no device set, CurrentDevice?. passes a null servo number instead of throwing
            // here, and the provider call still runs.
            Pn201 = await ParametersProvider.GetParameterAsync(CurrentDevice?.ServoNumber, 201);
            Pn202 = await ParametersProvider.GetParameterAsync(CurrentDevice?.ServoNumber, 202);
            // Both fetches finish before either add. AvailableParameters receives 201 then 202,
            // and a null result for one skips only that one.
            if (Pn201 != null)
                AvailableParameters.Add(Pn201);
            if (Pn202 != null)
                AvailableParameters.Add(Pn202);
        }

        #endregion
    }

}
