/*
 * Holds the bindable state of a parameter comparison: two parameter lists to set side by side,
 * plus a busy flag, a progress value and a busy header text. Both collections are created once in
 * the constructor and have no setter, so callers fill and clear them in place and bindings to them
 * stay valid. Each scalar setter stores the value and raises PropertyChanged with its own name,
 * even when the value did not change.
 */
using IXDELIA.PriraDex.Models.DataModels;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    public class ParameterCompareModel : INotifyPropertyChanged
    {
        /// <summary>
        /// 从驱动器或Excel读取参数
        /// </summary>
        public ObservableCollection<Parameter> ParametersFromServo { get; }

        /// <summary>
        /// 从数据库读取参数
        /// </summary>
        public ObservableCollection<Parameter> ParametersFromEsv { get; }

        public ParameterCompareModel()
        {
            ParametersFromServo = new ObservableCollection<Parameter>();
            ParametersFromEsv = new ObservableCollection<Parameter>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isBusy;
        /// <summary>
        /// IsBusy
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                _isBusy = value;
                OnPropertyChanged();
            }
        }

        private double _progressValue;
        /// <summary>
        /// 已经读取，写入的参数的数量
        /// </summary>
        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                _progressValue = value;
                OnPropertyChanged();
            }
        }

        private string _busyIndicatorHeader;
        /// <summary>
        /// BusyIndicatorHeader
        /// </summary>
        public string BusyIndicatorHeader
        {
            get
            {
                return _busyIndicatorHeader;
            }
            set
            {
                _busyIndicatorHeader = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling setter's name, so setters pass
        /// nothing; when no handler is attached the null-conditional call raises nothing.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
} 
