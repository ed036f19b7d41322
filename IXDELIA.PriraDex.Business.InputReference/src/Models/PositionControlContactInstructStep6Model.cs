/*
 * Loads a set of parameters for the current device: three entries sharing number 681 with third
 * arguments 0, 1 and 2, plus 682, and, only when the servo number text contains "1_1001_", also
 * 683 and 684. IsLinearDevice is set from that same check first, with a change notification, so
 * bindings see it before any parameter arrives. Each fetched parameter goes through its notifying
 * property setter and is then added to AvailableParameters.
 */
using System.Threading.Tasks;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;

namespace IXDELIA.PriraDex.Business.InputReference.Models
{
    internal class PositionControlContactInstructStep6Model : ModelBase
    {
        #region member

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
        private Parameter _pn6810;
        public Parameter Pn6810
        {
            get => _pn6810;
            set
            {
                _pn6810 = value;
                OnPropertyChanged(nameof(Pn6810));
            }
        }

        private Parameter _pn6811;
        public Parameter Pn6811
        {
            get => _pn6811;
            set
            {
                _pn6811 = value;
                OnPropertyChanged(nameof(Pn6811));
            }
        }

        private Parameter _pn6812;
        public Parameter Pn6812
        {
            get => _pn6812;
            set
            {
                _pn6812 = value;
                OnPropertyChanged(nameof(Pn6812));
            }
        }

        private Parameter _pn682;
        public Parameter Pn682
        {
            get => _pn682;
            set
            {
                _pn682 = value;
                OnPropertyChanged(nameof(Pn682));
            }
        }


        private Parameter _pn6813;
        public Parameter Pn6813
        {
            get => _pn6813;
            set
            {
                _pn6813 = value;
                OnPropertyChanged(nameof(Pn6813));
            }
        }

        private Parameter _pn683;
        public Parameter Pn683
        {
            get => _pn683;
            set
            {
                _pn683 = value;
                OnPropertyChanged(nameof(Pn683));
            }
        }


        private Parameter _pn684;
        public Parameter Pn684
        {
            get => _pn684;
            set
            {
                _pn684 = value;
                OnPropertyChanged(nameof(Pn684));
            }
        }
        #endregion

        #region method

        public sealed async override Task InitializeParametersAsync()
        {
            // Contains is an ordinal, case-sensitive substring test on the servo number's ToString
            // text; any text without the marker selects the non-linear path.
            if (CurrentDevice.ServoNumber.ToString().Contains("1_1001_"))//直线数字形状
            {
                IsLinearDevice = true;
            }
            else
            {
                IsLinearDevice = false;
            }
            // The reads run one after another, each awaited before the next starts; 681 is fetched
            // three times, differing only in the third argument.
            Pn6810 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 681, 0);
            Pn6811 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 681, 1);
            Pn6812 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 681, 2);
            Pn682 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 682);

            AvailableParameters.Add(Pn6810);
            AvailableParameters.Add(Pn6811);
            AvailableParameters.Add(Pn6812);
            AvailableParameters.Add(Pn682);

            // Non-linear devices skip these reads, so on a new instance Pn683 and Pn684 stay null
            // and AvailableParameters gains four entries instead of six.
            if (IsLinearDevice)
            {
                Pn683 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 683);
                Pn684 = await ParametersProvider.GetParameterAsync(CurrentDevice.ServoNumber, 684);
                AvailableParameters.Add(Pn683);
                AvailableParameters.Add(Pn684);
            }
        }
        #endregion
    }

}
