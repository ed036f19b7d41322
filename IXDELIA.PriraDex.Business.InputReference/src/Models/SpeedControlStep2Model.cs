/*
 * Loads drive parameters 306 through 309 for the current servo into four bindable properties, then
 * registers the non-null ones in the shared AvailableParameters collection.
 * InitializeParametersAsync awaits the four fetches one at a time and only then adds. Bound views
 * see each property change as its value arrives, while AvailableParameters fills in one burst at
 * the end.
 */
using System.Threading.Tasks;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    /// <summary>
    /// Speed-control step 2. Exposes parameters 306 to 309.
    /// </summary>
    public class SpeedControlStep2Model : ModelBase
    {
        #region member
        private Parameter _pn306;
        public Parameter Pn306
        {
            get => _pn306;
            set
            {
                _pn306 = value;
                // Raised on every assignment with no equality check, so reassigning the same
                // Parameter still notifies bindings.
                OnPropertyChanged(nameof(Pn306));
            }
        }

        private Parameter _pn307;
        public Parameter Pn307
        {
            get => _pn307;
            set
            {
                _pn307 = value;
                OnPropertyChanged(nameof(Pn307));
            }
        }

        private Parameter _pn308;
        public Parameter Pn308
        {
            get => _pn308;
            set
            {
                _pn308 = value;
                OnPropertyChanged(nameof(Pn308));
            }
        }

        private Parameter _pn309;
        public Parameter Pn309
        {
            get => _pn309;
            set
            {
                _pn309 = value;
                OnPropertyChanged(nameof(Pn309));
            }
        }
        #endregion

        #region method
        /// <summary>
        /// CurrentDevice is dereferenced directly here, not through ?. as in
        /// PositionControlStep4Model, so a null CurrentDevice throws before any fetch.
        /// </summary>
        public sealed async override Task InitializeParametersAsync()
        {
            // 306 and 307 are also loaded by SpeedControlParameterInstructStep1Model. Each model
            // makes its own provider call for them.
            Pn306 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 306);
            Pn307 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 307);
            // If any fetch throws, the properties already assigned keep their values, but the
            // method exits before the adds below, so AvailableParameters gets none of this model's
            // entries.
            Pn308 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 308);
            Pn309 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 309);
            // AvailableParameters receives 306, 307, 308, 309 in that order, each skipped only
            // when its own fetch returned null.
            if (Pn306 != null)
                AvailableParameters.Add(Pn306);
            if (Pn307 != null)
                AvailableParameters.Add(Pn307);
            if (Pn308 != null)
                AvailableParameters.Add(Pn308);
            if (Pn309 != null)
                AvailableParameters.Add(Pn309);
        }
        #endregion

    }
}
