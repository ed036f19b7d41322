/*
 * Holds UI state for phase calibration: a busy flag and a tip message that both raise
 * PropertyChanged, plus a StartEnabled flag. StartEnabled defaults to true and is a plain
 * auto-property, so bindings are not told when it changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Advance.DataModels
{
    /// <summary>
    /// 相位校准数据
    /// </summary>
    internal class PhaseCalibrationModel:INotifyPropertyChanged
    {
        private bool _isBusy;
        private string _tip;

        /// <summary>
        /// 获取或设置一个值，该值指示是否正在执行数据处理
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取或设置一个值，该值指示能否执行相位校准计算
        /// </summary>
        public bool StartEnabled { get; set; } = true;

        /// <summary>
        /// 获取或设置提示信息
        /// </summary>
        public string Tip
        {
            get { return _tip; }
            set
            {
                _tip = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the property name, so the setters pass nothing.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
