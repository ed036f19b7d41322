/*
 * Fetches parameters 300 and 501 for the current device into notifying properties and registers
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
    public class SpeedControlStep1Model  : ModelBase
    {
        #region member
        private Parameter _pn300;
        public Parameter Pn300
        {
            get => _pn300;
            set
            {
                _pn300 = value;
                OnPropertyChanged(nameof(Pn300));
            }
        }

        private Parameter _pn501;
        public Parameter Pn501
        {
            get => _pn501;
            set
            {
                _pn501 = value;
                OnPropertyChanged(nameof(Pn501));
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
            Pn300 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 300);
            Pn501 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 501);
            if (Pn300 != null)
                AvailableParameters.Add(Pn300);
            if (Pn501 != null)
                AvailableParameters.Add(Pn501);
        }
        #endregion

        #region construct

        public SpeedControlStep1Model()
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
