/*
 * Holds UI state for adjusting torque-reference and velocity-reference zero offsets: a busy flag,
 * a tip text and an integer offset for each of the two channels, plus fixed lower and upper bounds
 * for the offsets. Every settable property raises PropertyChanged so bindings update.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IXDELIA.PriraDex.Advance.DataModels
{
    /// <summary>
    /// 零偏调整数据
    /// </summary>
    internal sealed class OffsetAdjustmentModel:INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields are paired per channel: one tip string and one offset count for torque,
        /// and the same for velocity.
        /// </summary>
        private bool _isBusy;
        private string _torqueReferenceOffsetAdjustmentTip;

        private int _torqueReferenceZeroOffset;
        private string _velocityReferenceOffsetAdjustmentTip;

        private int _velocityReferenceZeroOffset;

        /// <summary>
        /// 获取或设置一个值，该值指示是否正在进行数据处理
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                // No equality check before notifying, so setting the same value again still raises
                // PropertyChanged.
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取数量上限
        /// </summary>
        public int MaxValue => 2048;

        /// <summary>
        /// 获取数量下限
        /// </summary>
        public int MinValue => -2048;

        /// <summary>
        /// 获取或设置偏置调整提示
        /// </summary>
        public string TorqueReferenceOffsetAdjustmentTip
        {
            get { return _torqueReferenceOffsetAdjustmentTip; }
            set
            {
                _torqueReferenceOffsetAdjustmentTip = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取或设置偏置调整数量
        /// </summary>
        public int TorqueReferenceZeroOffset
        {
            get { return _torqueReferenceZeroOffset; }
            set
            {
                // The value is stored as given. The MinValue and MaxValue bounds of -2048 and 2048
                // are only exposed as properties, so a value like 3000 is kept unchanged here.
                _torqueReferenceZeroOffset = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取或设置偏置调整提示
        /// </summary>
        public string VelocityReferenceOffsetAdjustmentTip
        {
            get { return _velocityReferenceOffsetAdjustmentTip; }
            set
            {
                _velocityReferenceOffsetAdjustmentTip = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 获取或设置偏置调整数量
        /// </summary>
        public int VelocityReferenceZeroOffset
        {
            get { return _velocityReferenceZeroOffset; }
            set
            {
                _velocityReferenceZeroOffset = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private rather than protected because the class is sealed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
