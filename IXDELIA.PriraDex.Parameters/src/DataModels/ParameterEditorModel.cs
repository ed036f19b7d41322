/*
 * Holds the bindable state of the parameter editor: the displayed parameter list, a cache list of
 * int-keyed value dictionaries, busy and progress indicators, and the view filters. Every scalar
 * setter stores its value and raises PropertyChanged with its own name through OnPropertyChanged.
 * AllInRecipe is not stored: it is recomputed on each read from the visible entries of Parameters,
 * and writing it pushes the value into those same entries, giving a three-way select-all over what
 * is shown.
 */
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    public class ParameterEditorModel : INotifyPropertyChanged
    {
        private Motor _motor;
        private string _busyIndicatorHeader;
        private bool _isBusy;
        private bool _showDifferenceOnly;
        private bool _showSecondaryParameters;
        private string _searchKeyword;

        /// <summary>
        /// The filter defaults go through their setters, but no handler can be attached during
        /// construction, so only the stored values matter here.
        /// </summary>
        public ParameterEditorModel()
        {
            Parameters = new ObservableCollection<Parameter>();
            ParametersCache = new List<Dictionary<int, long?>>();
            ShowDifferenceOnly = false;
            ShowSecondaryParameters = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 驱动器的名字
        /// </summary>
        public string ServoName { get; set; }

        /// <summary>
        /// 电机的名字
        /// </summary>
        public string MotorName { get; set; }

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

        /// <summary>
        /// 参数列表
        /// </summary>
        public ObservableCollection<Parameter> Parameters { get; }

        /// <summary>
        /// 缓存的参数，没有分组，没有字模块的参数
        /// </summary>
        public List<Dictionary<int, long?>> ParametersCache { get; private set; }
        /// <summary>
        /// 已经读取，写入的参数的数量
        /// </summary>
        private double _progressValue;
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
        /// <summary>
        /// 只显示差异
        /// </summary>
        public bool ShowDifferenceOnly
        {
            get
            {
                return _showDifferenceOnly;
            }
            set
            {
                _showDifferenceOnly = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 显示从参数
        /// </summary>
        public bool ShowSecondaryParameters
        {
            get
            {
                return _showSecondaryParameters;
            }
            set
            {
                _showSecondaryParameters = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 搜索关键字
        /// </summary>
        public string SearchKeyword
        {
            get
            {
                return _searchKeyword;
            }
            set
            {
                _searchKeyword = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 表示是否都在选择恢复列表中
        /// true 全部选中，false 全部没有选中 null 部分选中
        /// </summary>
        public bool? AllInRecipe
        {
            get
            {
                // Both counts cover only visible entries. Example: with 5 visible and 2 in the
                // recipe the result is null, and with 0 in the recipe it is false. With no visible
                // entries both counts are 0, and the first test returns true.
                int total = Parameters.Where(x => x.IsVisible).Count();
                int selected = Parameters.Where(x => x.IsVisible && x.IsInRecipe == true).Count();
                if (selected == total)
                {
                    return true;
                }
                if (selected == 0)
                {
                    return false;
                }
                return null;
            }
            set
            {
                // Hidden entries keep their own flag; a null written here is copied into each
                // visible entry as is.
                foreach (var parameter in Parameters)
                {
                    if (parameter.IsVisible)
                    {
                        parameter.IsInRecipe = value;
                    }
                }
                // This setter is the only place the class raises this change; since the getter is
                // computed, later changes to an entry's IsVisible or IsInRecipe reach bindings
                // only when OnPropertyChanged is called with this name.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name when none is passed; with no
        /// handler attached nothing is raised.
        /// </summary>
        public virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
