/*
 * Fetches parameters 400 and 406 for the current device into notifying properties and registers
 * the ones found in AvailableParameters. The constructor sets IsLinearDevice once from the device
 * present at construction, by testing whether the servo number's text contains "1_1001_"; the
 * loader does not consult the flag, so it only informs whatever binds to it.
 */
using System.Threading.Tasks;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    public class TorqueControlStep1Model : ModelBase
    {
        #region member
        private Parameter _pn400;
        public Parameter Pn400
        {
            get => _pn400;
            set
            {
                _pn400 = value;
                OnPropertyChanged(nameof(Pn400));
            }
        }

        private Parameter _pn406;
        public Parameter Pn406
        {
            get => _pn406;
            set
            {
                _pn406 = value;
                OnPropertyChanged(nameof(Pn406));
            }
        }
        /// <summary>
        /// 判断是否为直线产品
        /// </summary>
        bool _isLinearDevice;
        public bool IsLinearDevice
        {
            get => _isLinearDevice;
            set
            {
                _isLinearDevice = value;
                OnPropertyChanged(nameof(IsLinearDevice));
            }
        }


        #endregion

        #region method
        /// <summary>
        /// Reads are sequential; if the first throws, the second is not attempted and nothing is
        /// registered.
        /// </summary>
        public sealed async override Task InitializeParametersAsync()
        {
            Pn400 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 400);
            Pn406 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 406);
            if (Pn400 != null)
                AvailableParameters.Add(Pn400);
            if (Pn406 != null)
                AvailableParameters.Add(Pn406);
        }
        #endregion

        #region construct

        public TorqueControlStep1Model()
        {
            // The flag is not recomputed if CurrentDevice changes later, so a new instance is
            // needed to reflect a different device.
            if (CurrentDevice.ServoNumber.ToString().Contains("1_1001_"))//直线数字形状
            {
                IsLinearDevice = true;
            }
            else
            {
                IsLinearDevice = false;
            }
        }



        #endregion
    }
}
