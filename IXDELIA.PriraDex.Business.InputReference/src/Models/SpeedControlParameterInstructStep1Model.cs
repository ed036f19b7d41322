/*
 * Fetches parameters 304, 306 and 307 for the current device into notifying properties, then adds
 * each one that was found to AvailableParameters.
 */
using System.Threading.Tasks;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    internal class SpeedControlParameterInstructStep1Model : ModelBase
    {
        #region member

        private Parameter _pn306;
        public Parameter Pn306
        {
            get => _pn306;
            set
            {
                _pn306 = value;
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

        private Parameter _pn304;
        public Parameter Pn304
        {
            get => _pn304;
            set
            {
                _pn304 = value;
                OnPropertyChanged(nameof(Pn304));
            }
        }
        #endregion

        #region method

        public sealed async override Task InitializeParametersAsync()
        {
            // All three reads finish before any is registered, so if one of them throws, this
            // method adds nothing to AvailableParameters.
            Pn304 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 304);
            Pn306 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 306);
            Pn307 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 307);
            // Registration order is 304, 306, 307, following the reads rather than the property
            // declaration order; a parameter the provider did not return is skipped without
            // affecting the others.
            if (Pn304 != null)
                AvailableParameters.Add(Pn304);
            if (Pn306 != null)
                AvailableParameters.Add(Pn306);
            if (Pn307 != null)
                AvailableParameters.Add(Pn307);
        }
        #endregion
    }

}
