/*
 * Loads seven servo parameters, numbers 316 through 322, for the current device and exposes each
 * one as a bindable property. InitializeParametersAsync fetches them from ParametersProvider using
 * CurrentDevice.ServoNumber and assigns each through its property setter, so every assignment
 * raises a change notification. After all seven fetches finish, the non-null results are appended
 * to AvailableParameters.
 */
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    public class InternSpeedControlModel : ModelBase
    {
        private Parameter _pn316;

        /// <summary>
        /// The setter stores the new reference and raises a change notification under the property
        /// name, so bound views refresh. Pn317 to Pn322 follow the same pattern.
        /// </summary>
        public Parameter Pn316
        {
            get { return _pn316; }
            set
            {
                _pn316 = value;
                OnPropertyChanged(nameof(Pn316));
            }
        }
       
        private Parameter _pn317;

        public Parameter Pn317
        {
            get { return _pn317; }
            set
            {
                _pn317 = value;
                OnPropertyChanged(nameof(Pn317));
            }
        }

        private Parameter _pn318;

        public Parameter Pn318
        {
            get { return _pn318; }
            set
            {
                _pn318 = value;
                OnPropertyChanged(nameof(Pn318));
            }
        }

        private Parameter _pn319;

        public Parameter Pn319
        {
            get { return _pn319; }
            set
            {
                _pn319 = value;
                OnPropertyChanged(nameof(Pn319));
            }
        }

        private Parameter _pn320;

        public Parameter Pn320
        {
            get { return _pn320; }
            set
            {
                _pn320 = value;
                OnPropertyChanged(nameof(Pn320));
            }
        }

        private Parameter _pn321;

        public Parameter Pn321
        {
            get { return _pn321; }
            set
            {
                _pn321 = value;
                OnPropertyChanged(nameof(Pn321));
            }
        }

        private Parameter _pn322;

        public Parameter Pn322
        {
            get { return _pn322; }
            set
            {
                _pn322 = value;
                OnPropertyChanged(nameof(Pn322));
            }
        }

        /// <summary>
        /// Fetches the parameters in number order, then registers the ones that were found.
        /// </summary>
        public override async Task InitializeParametersAsync()
        {
            // Each fetch is awaited before the next one starts, so requests run one at a time from
            // 316 to 322. A null result leaves that property null.
            Pn316 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 316);
            Pn317 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 317);
            Pn318 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 318);
            Pn319 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 319);
            Pn320 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 320);
            Pn321 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 321);
            Pn322 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 322);

            // Only non-null results are appended. Each call therefore adds between zero and seven
            // entries to AvailableParameters, in the order 316 to 322.
            if (Pn316 != null) AvailableParameters.Add(Pn316);
            if (Pn317 != null) AvailableParameters.Add(Pn317);
            if (Pn318 != null) AvailableParameters.Add(Pn318);
            if (Pn319 != null) AvailableParameters.Add(Pn319);
            if (Pn320 != null) AvailableParameters.Add(Pn320);
            if (Pn321 != null) AvailableParameters.Add(Pn321);
            if (Pn322 != null) AvailableParameters.Add(Pn322);
        }
    }
}
