/*
 * Runs the overload protection page. It reads servo parameters into its Parameter properties,
 * plots either the internal overload curve or a custom curve fitted to user-entered (current,
 * overload time) points, writes fitted coefficients to Pn841–Pn843, downloads the parameters back,
 * and exports the plotted points to an xlsx file. Parameter properties are matched to servo
 * parameters by reflection on their names. On first navigation, InitParametersAsync must run
 * before UploadParametersAsync and UploadMethodAsync, because those read from the objects it
 * assigns. Fitting runs and method-switch redraws both rebuild Model and OverloadParametersFitting
 * on the thread pool under _lockobj.
 */
using IXDELIA.Controls;
using IXDELIA.PriraDex.Functions.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Events;
using static IXDELIA.PriraDex.Models.Methods;
using IXDELIA.PriraDex.Utility.Localization;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using NPOI.XSSF.UserModel;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Ioc;
using Prism.Interactivity.InteractionRequest;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    /// <summary>
    /// 过载保护
    /// </summary>
    public class OverloadProtectionViewModel : DocumentViewModel, INavigationAware
    {
        /// <summary>
        /// Start of the custom curve's current range, used when Pn843 is missing or not positive.
        /// </summary>
        private readonly double defaultStartX = 1.25;
        /// <summary>
        /// End of the custom curve's current range, used when no user point beyond the seed exists
        /// or the last point is not past the start. It is also passed as the range end when the
        /// internal curve is generated.
        /// </summary>
        private readonly double defaultEndX = 3.5;
        /// <summary>
        /// C is reset to this value at the start of every fitting run, so each run fits A and B
        /// with C held fixed.
        /// </summary>
        private readonly double defaultCoefficientC = 1.15;
        /// <summary>
        /// Seeded into ScaleRatio by the constructor and passed to
        /// FittingHelper.CompareFittingCurve on every fitting pass.
        /// </summary>
        private readonly double defaultScaleRatio = 0.6;
        /// <summary>
        /// Upper bound on fitting passes in GenerateFittedCurve, counted by its times variable.
        /// </summary>
        private readonly int limitFitTimes = 1000;

        /// <summary>
        /// InteractionRequest
        /// </summary>
        protected InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();

        public InteractionRequest<INotification> InteractionRequest => _interactionRequest;
        /// <summary>
        /// Serializes the two thread-pool paths that clear and rebuild Model.Series:
        /// FittingAndGenerateCurve and DownloadMethodAsync.
        /// </summary>
        private readonly object _lockobj = new object();

        /// <summary>
        /// A new source is created for each fitting run. GenerateFittedCurve checks it once per
        /// pass, after the coefficients of that pass are stored.
        /// </summary>
        private CancellationTokenSource _ctsFittingCurve;  // 取消任务的标志

        private PlotModel _model;

        /// <summary>
        /// overload parameters
        /// </summary>
        public ObservableCollection<OverloadParameter> OverloadParameters { get; set; } = new ObservableCollection<OverloadParameter>();
        /// <summary>
        /// 拟合曲线参数
        /// </summary>
        public ObservableCollection<OverloadParameter> OverloadParametersFitting { get; set; } = new ObservableCollection<OverloadParameter>();


        private double _coefficientA;
        private double _coefficientB;
        /// <summary>
        /// Starts at the same 1.15 as defaultCoefficientC.
        /// </summary>
        private double _coefficientC = 1.15;
        private int _selectedMethod;
        private bool _isInternalCurve;
        private double _scaleRatio;
        private bool _isGenerating;
        private Parameter _pn526;
        private Parameter _pn527;       
        private Parameter _pn812;
        private Parameter _pn813;
        private Parameter _pn841;
        private Parameter _pn842;
        private Parameter _pn843;
        private Authority _authority;
        /// <summary>
        /// The order matters: index 0 is the internal curve, matching every SelectedMethod == 0
        /// check in this class.
        /// </summary>
        public List<string> OverloadProtectionMethods { get; set; } = new List<string>();

        public PlotModel Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public double CoefficientA
        {
            get => _coefficientA;
            set => SetProperty(ref _coefficientA, value);
        }

        public double CoefficientB
        {
            get => _coefficientB;
            set => SetProperty(ref _coefficientB, value);
        }
        public double CoefficientC
        {
            get => _coefficientC;
            set => SetProperty(ref _coefficientC, value);
        }

        public int SelectedMethod
        {
            get => _selectedMethod;
            // IsInternalCurve is set before the equality check, so it follows the value even when
            // SelectedMethod does not change.
            set
            {
                IsInternalCurve = value == 0;
                if (SetProperty(ref _selectedMethod, value))
                {
                    // Only a real change starts the redraw and the write of parameter 522. The
                    // returned task is not awaited.
                    Task.Run(async () => await DownloadMethodAsync());
                }
            }
        }
        public bool IsInternalCurve
        {
            get => _isInternalCurve;
            set => SetProperty(ref _isInternalCurve, value);
        }

        public double ScaleRatio
        {
            get => _scaleRatio;
            set => SetProperty(ref _scaleRatio, value);
        }

        public bool IsGenerating
        {
            get => _isGenerating;
            set => SetProperty(ref _isGenerating, value);
        }



        /// <summary>
        /// Like every public Parameter-typed property, its name minus the first two characters is
        /// parsed as the servo parameter number, so Pn522 maps to 522. Renaming one rebinds it or
        /// makes int.Parse fail for that property. This one raises no change notification.
        /// </summary>
        public Parameter Pn522 { get; set; }

        public Parameter Pn526
        {
            get => _pn526;
            set => SetProperty(ref _pn526, value);
        }

        public Parameter Pn527
        {
            get => _pn527;
            set => SetProperty(ref _pn527, value);
        }

        public Parameter Pn812
        {
            get => _pn812;
            set => SetProperty(ref _pn812, value);
        }

        public Parameter Pn813
        {
            get => _pn813;
            set => SetProperty(ref _pn813, value);
        }

        public Parameter Pn841
        {
            get => _pn841;
            set => SetProperty(ref _pn841, value);
        }
        public Parameter Pn842
        {
            get => _pn842;
            set => SetProperty(ref _pn842, value);
        }
        public Parameter Pn843
        {
            get => _pn843;
            set => SetProperty(ref _pn843, value);
        }


        public Visibility DrawCurveVisibility
        {
            get
            {
                // The curve-drawing control is shown only to Manufacturer and Administrator
                // authorities. Every other value collapses it.
                if (Authority != Authority.Manufacturer && Authority != Authority.Administrator)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        

        public Authority Authority
        {
            get => _authority;
            set
            {
                _authority = value;
                // Only the derived DrawCurveVisibility is announced. No notification is raised for
                // Authority itself, and there is no equality check.
                RaisePropertyChanged("DrawCurveVisibility");
            }

        }

        /// <summary>
        /// 导出文件
        /// </summary>
        public ICommand ExportFileCommand { get; set; }
        /// <summary>
        /// 拟合
        /// </summary>
        public ICommand FittingCommand { get; set; }
        /// <summary>
        /// 停止拟合
        /// </summary>
        public ICommand StopFittingCommand { get; set; }

        /// <summary>
        /// 绘制曲线的命令
        /// </summary>
        public ICommand DrawCurveCommand { get; set; }
        /// <summary>
        /// 应用命令
        /// </summary>
        public ICommand ApplyCommand { get; }
        /// <summary>
        /// 应用命令
        /// </summary>
        public ICommand ApplyInternalCommand { get; }
        /// <summary>
        /// 添加项命令
        /// </summary>
        public ICommand AddItemCommand { get; }
        /// <summary>
        /// 删除项命令
        /// </summary>
        public ICommand DeleteItemCommand { get; }

        /// <summary>
        /// ioc 构造
        /// </summary>
        /// <param name="containerProvider"></param>
        public OverloadProtectionViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            TitleKey = "OverloadProtection";
            Icon = Controls.XamlIcon.XamlEnum.Element32_Fault32;

            ExportFileCommand = new DelegateCommand(ExportDataFileCommand_OnExecute);
            DrawCurveCommand = new DelegateCommand(DrawCurveCommand_OnExcute);
            FittingCommand = new DelegateCommand(FittingCommand_OnExcute);
            StopFittingCommand = new DelegateCommand(StopFittingCommand_OnExcute);
            // Both apply commands run the same Apply method.
            ApplyCommand = new DelegateCommand(Apply);
            ApplyInternalCommand = new DelegateCommand(Apply);
            AddItemCommand = new DelegateCommand(AddItemCommand_OnExcute);
            DeleteItemCommand = new DelegateCommand(DeleteItemCommand_OnExcute);

            //首次加载、切换语言，绘制
            OnLocalizeChangeHelper.OnLocalizeChanged += OnPlotModelLocalized;
            // The model must exist before OnLocalized publishes it. OnPlotModelLocalized then
            // retitles its series and axes.
            Model = new PlotModel();

            // _scaleRatio still holds its default 0 here, so the constructor always sets 0.6.
            if (ScaleRatio <= 0)
            {
                ScaleRatio = defaultScaleRatio;
            }

            // The event payload is cast to Authority. Setting it refreshes DrawCurveVisibility.
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe((param) =>
            {
                Authority = (Authority)param;
            });
            // Seed point kept at index 0. Plotting of actual points and fitting both skip index 0,
            // and DeleteItemCommand never removes the last remaining item, so this row stays
            // first.
            var op = new OverloadParameter()
            {
                Current = 1.15,
                OverloadTime = double.PositiveInfinity,
            };
            OverloadParameters.Add(op);


            OverloadProtectionMethods.Add("InternalOverloadCurve");
            OverloadProtectionMethods.Add("CustomOverloadCurve");
            // Sets IsInternalCurve directly, because SelectedMethod is still 0 and its setter has
            // not run.
            IsInternalCurve = SelectedMethod == 0;
        }

        protected override void OnLocalized(LocalizedEventArgs args)
        {
            // Publishing Model through the helper reaches OnPlotModelLocalized, which applies the
            // new language to the existing plot without rebuilding it.
            base.OnLocalized(args);
            //首次加载、切换语言，绘制
            if(Model != null)
            {
                OnLocalizeChangeHelper.Publish(Model);
            }
        }

        /// <summary>
        /// Titles depend on which curve is plotted. The internal curve has one series, while a
        /// custom curve has actual points at index 0 and the fitted curve at index 1. Axis index 0
        /// is the current axis and index 1 the time axis, as AddxyAxis adds them.
        /// </summary>
        private void OnPlotModelLocalized(PlotModel model)
        {
            if(model == null)
            {
                return;
            }

            if(SelectedMethod == 0)
            {
                // The count checks skip retitling when the plot has not been drawn yet, or the
                // series are in the other method's layout.
                if(model.Series.Count >= 1)
                {
                    model.Series[0].Title = _localizationManager.GetString("InternalOverloadCurve");
                    model.InvalidatePlot(true);
                }
            }
            else
            {
                if(model.Series.Count >= 2)
                {
                    model.Series[0].Title = _localizationManager.GetString("ActualCurve");
                    model.Series[1].Title = _localizationManager.GetString("FittingCurve"); ;
                    model.InvalidatePlot(true);
                }
            }

            if(model.Axes.Count >= 2)
            {
                model.Axes[0].Title = _localizationManager.GetString("Current");
                model.Axes[1].Title = _localizationManager.GetString("OverloadTime");
                model.InvalidatePlot(true);
            }
        }
        /// <summary>
        /// 导出文件命令
        /// </summary>
        private void ExportDataFileCommand_OnExecute()
        {
            // Exports whatever OverloadParametersFitting holds, whether a fitted or an internal
            // curve.
            SaveHistoryData();
        }

        /// <summary>
        /// 拟合命令
        /// </summary>
        private async void FittingCommand_OnExcute()
        {
            // Prevents a second run from starting while one is in progress.
            if (IsGenerating)
            {
                return;
            }
            //如果过载参数为0
            if (OverloadParameters.Count <= 1)
            {
                return;
            }
            IsGenerating = true;
            CoefficientC = defaultCoefficientC;
            //拟合并生成曲线
            _ctsFittingCurve = new CancellationTokenSource();
            // Exceptions are swallowed so IsGenerating is always cleared and the fitting command
            // becomes usable again.
            try
            {
                await FittingAndGenerateCurve(_ctsFittingCurve);
            }
            catch (Exception)
            {
            }


            IsGenerating = false;
        }
        /// <summary>
        /// 停止拟合
        /// </summary>
        private void StopFittingCommand_OnExcute()
        {
            if (IsGenerating)
            {
                // Cancellation ends the loop after the current pass. The final curve generation
                // and the Pn841–Pn843 writes still run with the last coefficients.
                _ctsFittingCurve?.Cancel();
            }
        }

        /// <summary>
        /// 绘制曲线命令
        /// </summary>
        private void DrawCurveCommand_OnExcute()
        {
            // All three coefficient parameters must hold values before anything is drawn.
            if (_pn841?.Value == null || _pn842?.Value == null || _pn843?.Value == null)
            {
                return;
            }
            double a = _pn841.Value.Value;
            double b = _pn842.Value.Value;
            double c = _pn843.Value.Value;

            // Device values are scaled by 10000. For example, Pn841 = 12500 gives A = 1.25, and
            // Pn843 = 11500 gives C = 1.15.
            CoefficientA = a / 10000.0;
            CoefficientB = b / 10000.0;
            CoefficientC = c / 10000.0;
            //绘制曲线
            DrawCurveWithABC(CoefficientA, CoefficientB, CoefficientC);
        }

        /// <summary>
        /// This is async void. The catch keeps a failed write from escaping to the dispatcher and
        /// tells the user.
        /// </summary>
        private async void Apply()
        {
            try
            {
                await ApplyParametersAsync();
            }
            catch (Exception)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("FailedToApply")
                });
            }
        }

        private void AddItemCommand_OnExcute()
        {
            // The Id is the count before adding, so with only the seed present the new item gets
            // Id 1.
            OverloadParameter op = new OverloadParameter() { Id = OverloadParameters.Count, };
            OverloadParameters.Add(op);
        }

        private void DeleteItemCommand_OnExcute()
        {
            // Keeps at least one item, so the seed at index 0 is never removed.
            if (OverloadParameters.Count > 1)
            {
                OverloadParameters.RemoveAt(OverloadParameters.Count - 1);
            }
        }

        /// <inheritdoc cref="INavigationAware"/>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // While the servo is in panel operation, only a notice is shown. _loaded stays
                // false, so loading is retried on the next navigation.
                if (_servo.Status == ServoStatus.Panel_Operation)
                {
                    //弹出提示消息框，参数设置中无法使用功能
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("CannotUseTheFunctionAsPanelOp")
                    });
                }
                else
                {
                    // Loading happens once per instance. _loaded is set only after every step
                    // succeeds, so a failed load is retried on the next visit.
                    if (_loaded)
                    {
                        return;
                    }

                    if (_servo != null && _servo.Status != ServoStatus.Disconnected)
                    {
                        // The order matters: Init assigns the servo's Parameter objects to the
                        // properties, Upload fills their values from the device, and UploadMethod
                        // reads Pn522, which Init assigned.
                        await InitParametersAsync();
                        await UploadParametersAsync();
                        await UploadMethodAsync();
                        
                        // Draws from the uploaded values. It draws the internal curve only when
                        // the uploaded method is 0, and otherwise clears the plot.
                        DrawInternalCurve();
                        _loaded = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Builds one circle-marked line series from overloadParameters[startIndex..end] and adds
        /// it to Model. For example, with four items and startIndex 1, items 1 to 3 are plotted.
        /// </summary>
        private void AddSeries(int startIndex, ObservableCollection<OverloadParameter> overloadParameters, string titleKey)
        {
            LineSeries overCurve = new LineSeries
            {
                Title = _localizationManager.GetString(titleKey),
                MarkerType = MarkerType.Circle,
                MarkerSize = 3,
            };

            // An out-of-range start falls back to 0. Asking for index 1 when only the seed exists
            // therefore plots the seed.
            if (startIndex > overloadParameters.Count - 1 || startIndex < 0)
            {
                startIndex = 0;
            }
            for (int i = startIndex; i <= overloadParameters.Count - 1; i++)
            {
                overCurve.Points.Add(new DataPoint(overloadParameters[i].Current, overloadParameters[i].OverloadTime));
            }
            Model.Series.Add(overCurve);
        }

        /// <summary>
        /// Rebuilds the axes: a linear current axis at the bottom and a base-10 logarithmic time
        /// axis on the left with minimum 1. Existing axes are cleared first, so repeated redraws do
        /// not stack axes.
        /// </summary>
        private void AddxyAxis()
        {
            //设置x轴
            LinearAxis xaxisL = new LinearAxis
            {
                Title = _localizationManager.GetString("Current") ?? "",
                Position = AxisPosition.Bottom,
                TitleFont = "MicroSoft YaHei",//文字格式
            };
            //设置y轴
            LogarithmicAxis yaxisB = new LogarithmicAxis()
            {
                Title = _localizationManager.GetString("OverloadTime") ?? "",
                Position = AxisPosition.Left,
                TitleFont = "MicroSoft YaHei",//文字格式
                Base = 10,
                Minimum = 1,
            };

            Model.Axes.Clear();

            //添加图部
            Model.Axes.Add(xaxisL);
            Model.Axes.Add(yaxisB);
        }


        /// <summary>
        /// Runs on the thread pool under _lockobj. It first draws the actual points, then fits,
        /// then adds the fitted curve and fresh axes, so the user sees the input while fitting
        /// runs.
        /// </summary>
        private async Task FittingAndGenerateCurve(CancellationTokenSource _cts)
        {
            await Task.Run(() =>
            {
                lock (_lockobj)
                {
                    if (OverloadParameters.Count <= 0)
                    {
                        return;
                    }
                    // 添加第一个线条
                    Model.Series.Clear();
                    // Index 1 skips the seed point.
                    AddSeries(1, OverloadParameters, "ActualCurve");
                    Model.ResetAllAxes();
                    Model.InvalidatePlot(true);

                    GenerateFittedCurve(OverloadParameters, _ctsFittingCurve);
                    //绘制型线
                    AddSeries(0, OverloadParametersFitting, "FittingCurve");
                    AddxyAxis();

                    Model.ResetAllAxes();
                    Model.InvalidatePlot(true);
                }
            });

        }

        /// <summary>
        /// 根据设定的过载点1的点生成曲线
        /// <param name="overloadParameters"></param>
        /// <param name="_cts"></param>
        /// </summary>
        private void GenerateFittedCurve(ObservableCollection<OverloadParameter> overloadParameters, CancellationTokenSource _cts)
        {
            bool flag = true;
            int times = 0;

            List<double> currentList = new List<double>();
            List<double> overloadTimeList = new List<double>();
            List<double> currentOriginal = new List<double>();
            List<double> overloadTimeOriginal = new List<double>();


            var start = 0;
            foreach (var item in overloadParameters)
            {//最开始一点不读进来
                // Skips the seed point at index 0, matching AddSeries(1, ...).
                if (start == 0)
                {
                    start = 1;
                    continue;
                }
                currentList.Add(item.Current);
                overloadTimeList.Add(item.OverloadTime);
            }

            // Copies of the user's points stay fixed for every comparison, while currentList and
            // overloadTimeList are replaced each pass.
            currentOriginal = new List<double>(currentList);
            overloadTimeOriginal = new List<double>(overloadTimeList);

            List<double> currentLast = new List<double>();
            List<double> overloadTimeLast = new List<double>();
            // abLast holds the previous pass's A and valueALast the previous B. Both start at 0,
            // so the first pass stops early only if A and B are both within 0.001 of zero.
            double abLast = 0;
            double valueALast = 0;

            Stopwatch stopwatch = new Stopwatch();
            while (flag && times < limitFitTimes)
            {
                try
                {
                    //设置A初始值；设置B初始值

                    double valueA;
                    double valueB = 0;
                    FittingHelper.EstimateInitialParameters(currentList, overloadTimeList,
                        CoefficientC, out valueA, out valueB);

                    PiecewiseFitter pwFitter = new PiecewiseFitter();
                    FittingResult fittingResult = pwFitter.Fit(currentList, overloadTimeList, valueA, valueB, CoefficientC);
                    //添加A和B的值
                    CoefficientA = fittingResult.A;
                    CoefficientB = fittingResult.B;

                    // Generates the candidate curve over the current pass's first-to-last current
                    // range, and overwrites currentLast and overloadTimeLast.
                    FittingHelper.GenerateFittingCurve(CoefficientA, CoefficientB, CoefficientC,
                    currentList[0], currentList[currentList.Count - 1], out currentLast, out overloadTimeLast);

                    List<double> yValueAverage = new List<double>();
                    flag = FittingHelper.CompareFittingCurve(currentOriginal, overloadTimeOriginal, CoefficientA, CoefficientB, CoefficientC, currentLast, overloadTimeLast,
                        ScaleRatio, out yValueAverage);
                    times += 1;

                    //记录上次值，并将本次拟合得到的值更新
                    currentList = new List<double>(currentLast);
                    overloadTimeList = new List<double>(yValueAverage);
                    //当上一次拟合值与这次拟合值相差很小的时候，退出拟合
                    if (Math.Abs(abLast - CoefficientA) < 0.001 && Math.Abs(valueALast - CoefficientB) < 0.001)
                    {
                        break;
                    }

                    abLast = CoefficientA;
                    valueALast = CoefficientB;
                    if (_cts.IsCancellationRequested)//监控是否接收到“取消”指令
                    {
                        break;
                    }

                }
                catch (Exception)
                {
                    // Any exception in a pass ends the loop and keeps the coefficients from the
                    // last successful pass.
                    break;
                }

            }

            //使用微调次数最少的，生成平滑的曲线
            try
            {
                // Regenerates the final curve from the kept coefficients over currentLast's range.
                // If no pass produced a curve, currentLast is empty, indexing throws, and the
                // catch leaves OverloadParametersFitting unchanged.
                FittingHelper.GenerateFittingCurve(CoefficientA, CoefficientB, CoefficientC,
                    currentLast[0], currentLast[currentLast.Count - 1], out currentLast, out overloadTimeLast);
                OverloadParametersFitting.Clear();
                for (int index = 0; index <= currentLast.Count - 1; index++)
                {
                    OverloadParameter op = new OverloadParameter()
                    {
                        Id = index,
                        Current = currentLast[index],
                        OverloadTime = overloadTimeLast[index],
                    };
                    OverloadParametersFitting.Add(op);
                }
            }
            catch (Exception)
            {

            }


            long toLong = 0;
            // The cast truncates toward zero, so A = 0.12345 gives 1234. That value is then
            // clamped to the parameter's MinValue and MaxValue before it is stored.
            toLong = (long)(CoefficientA * 10000);
            if (toLong < Pn841.MinValue)
            {
                Pn841.Value = Pn841.MinValue;
            }
            else if (toLong > Pn841.MaxValue)
            {
                Pn841.Value = Pn841.MaxValue;
            }
            else
            {
                Pn841.Value = toLong;
            }

            toLong = (long)(CoefficientB * 10000);
            if (toLong < Pn842.MinValue)
            {
                Pn842.Value = Pn842.MinValue;
            }
            else if (toLong > Pn842.MaxValue)
            {
                Pn842.Value = Pn842.MaxValue;
            }
            else
            {
                Pn842.Value = toLong;
            }

            toLong = (long)(CoefficientC * 10000);
            if (toLong < Pn843.MinValue)
            {
                Pn843.Value = Pn843.MinValue;
            }
            else if (toLong > Pn843.MaxValue)
            {
                Pn843.Value = Pn843.MaxValue;
            }
            else
            {
                Pn843.Value = toLong;
            }
        }



        /// <summary>
        /// 使用确定的ABC值绘制曲线
        /// </summary>
        /// <param name="coefficientA"></param>
        /// <param name="coefficientB"></param>
        /// <param name="coefficientC"></param>
        private void DrawCurveWithABC(double coefficientA, double coefficientB, double coefficientC)
        {
            // Any non-positive coefficient leaves the plot and OverloadParametersFitting
            // unchanged.
            if (coefficientA <= 0 || coefficientB <= 0 || coefficientC <= 0)
            {
                return;
            }
            double startX = 0;
            // The curve starts at Pn843 / 10000, which is C as stored on the device. For example,
            // 11500 starts it at 1.15, and a missing or non-positive Pn843 falls back to 1.25.
            if (Pn843 == null)
            {
                startX = defaultStartX;
            }
            else
            {
                if (Pn843.Value <= 0)
                {
                    startX = defaultStartX;
                }
                else
                {
                    startX = (double)(Pn843.Value / 10000.0);
                }
            }

            double endX = 0;
            // The curve ends at the last user point's current. For example, points up to 3.0 with
            // a start of 1.15 span 1.15 to 3.0, and only the seed or an end not past the start
            // gives 3.5.
            if (OverloadParameters.Count <= 1)
            {
                endX = defaultEndX;
            }
            else
            {
                endX = OverloadParameters[OverloadParameters.Count - 1].Current;
                if (endX <= startX || endX <= 0)
                {
                    endX = defaultEndX;
                }
            }

            List<double> currentLast = new List<double>();
            List<double> overloadTimeLast = new List<double>();

            FittingHelper.GenerateFittingCurve(coefficientA, coefficientB, coefficientC,
                        startX, endX, out currentLast, out overloadTimeLast);

            OverloadParametersFitting.Clear();
            for (int index = 0; index <= currentLast.Count - 1; index++)
            {
                OverloadParameter op = new OverloadParameter()
                {
                    Id = index,
                    Current = currentLast[index],
                    OverloadTime = overloadTimeLast[index],
                };
                OverloadParametersFitting.Add(op);
            }

            //重新制图
            Model.Series.Clear();
            AddSeries(1, OverloadParameters, "ActualCurve");
            Model.ResetAllAxes();
            Model.InvalidatePlot(true);
            //绘制曲线
            AddSeries(0, OverloadParametersFitting, "FittingCurve");
            AddxyAxis();
            Model.ResetAllAxes();
            Model.InvalidatePlot(true);
        }
        /// <summary>
        /// Draws the device's internal curve as a single series. It passes pn526, defaultEndX,
        /// pn527, imax and imin to FittingHelper in that order, and callers supply Pn813 as imax
        /// and Pn812 as imin. A non-positive argument leaves everything unchanged.
        /// </summary>
        private void DrawInternalCurve(int pn526, int pn527, int imax, int imin)
        {
            if (pn526 <= 0 || pn527 <= 0 || imax <= 0 || imin <= 0)
            {
                return;
            }

            List<double> currents = new List<double>();
            List<double> times = new List<double>();
            FittingHelper.GenerateInternalOverloadCurve(
                pn526, defaultEndX, pn527, imax, imin, out currents, out times);

            OverloadParametersFitting.Clear();
            for (int index = 0; index <= currents.Count - 1; index++)
            {
                OverloadParameter op = new OverloadParameter()
                {
                    Id = index,
                    Current = currents[index],
                    OverloadTime = times[index],
                };
                OverloadParametersFitting.Add(op);
            }

            //重新制图
            Model.Series.Clear();
            // One series at index 0 titled InternalOverloadCurve, as OnPlotModelLocalized expects
            // when SelectedMethod is 0.
            AddSeries(0, OverloadParametersFitting, "InternalOverloadCurve");
            AddxyAxis();
            Model.ResetAllAxes();
            Model.InvalidatePlot(true);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        protected virtual async Task InitParametersAsync()
        {
            // Binds each Parameter property to the servo's Parameter object with the same number
            // on the current axis. The number comes from the property name, for example Pn813 →
            // 813. A property with no match keeps its previous object.
            await DoProperties(async (info) =>
            {
                await Task.Yield();
                // Task.Yield makes the lambda asynchronous, which DoProperties requires because it
                // awaits a Task.
                string name = new string(info.Name.Skip(2).ToArray());
                int pn = int.Parse(name);
                Parameter parameter =
                    _servo.Parameters.FirstOrDefault(s => s.PrimaryNo == pn && s.AxisNo == CurAxis.AxisNumber);
                if (parameter != null)
                {
                    info.SetValue(this, parameter);
                }
            });
        }

        /// <summary>
        /// 从伺服上读取参数
        /// </summary>
        /// <returns></returns>
        protected virtual async Task UploadParametersAsync()
        {
            // Reads each bound parameter's value from the device on the current axis, and stores
            // it in the object the property currently holds. If the property is still null, the
            // assignment throws and DoProperties skips that property.
            await DoProperties(async (info) =>
            {
                //获取属性名，转成参数编号
                string name = new string(info.Name.Skip(2).ToArray());
                int pn = int.Parse(name);
                Parameter parameter =
                    _servo.Parameters.FirstOrDefault(s => s.PrimaryNo == pn && s.AxisNo == CurAxis.AxisNumber);
                if (parameter != null)
                {
                    Parameter currParameter = info.GetValue(this) as Parameter;
                    long value = await _servo.MultiAxisProvider.Upload(parameter, CurAxis);
                    currParameter.Value = value;
                }
            });
        }

        /// <summary>
        /// 应用参数
        /// </summary>
        protected virtual async Task ApplyParametersAsync()
        {
            // Inside DoProperties a failure would be swallowed, so failures are caught inside the
            // lambda and kept to be rethrown here.
            Exception failure = null;
            await DoProperties(async (info) =>
            {
                if (info.GetValue(this) is Parameter parameter)
                {
                    // This writes every Parameter property, Pn522 included, using the current
                    // model values. The long value is cast to int, and a property whose Value is
                    // null throws; the next property is still written and the first failure is
                    // thrown once all have been tried.
                    try
                    {
                        await _servo.MultiAxisProvider.Download(parameter.PrimaryNo, (int)parameter.Value.Value, CurAxis);
                    }
                    catch (Exception ex)
                    {
                        failure = failure ?? ex;
                    }
                }
            });
            if (failure != null)
            {
                // Rethrows the first failure so Apply can show the "FailedToApply" notice. The
                // redraw below is skipped in that case.
                throw failure;
            }
            // After a successful write, the internal curve is redrawn from the written values when
            // method 0 is selected. A custom curve is left as drawn.
            if (_selectedMethod == 0)
            {
                if (Pn526 == null ||
                    Pn527 == null ||
                    Pn812 == null ||
                    Pn813 == null)
                {
                    return;
                }
                DrawInternalCurve((int)Pn526.Value.Value, (int)Pn527.Value.Value, (int)Pn813.Value.Value, (int)Pn812.Value.Value);
            }
        }
        /// <summary>
        /// 遍历类属性，并执行传入的函数
        /// </summary>
        /// <param name="action">传入一个属性，返回Task，可以执行异步和同步操作</param>
        /// <returns></returns>
        protected async Task DoProperties(Func<PropertyInfo, Task> action)
        {
            // Reflection on the runtime type also picks up Parameter properties a subclass adds.
            // Only properties whose declared type is exactly Parameter are kept, and reflection
            // does not guarantee their order.
            PropertyInfo[] infos = this.GetType().GetProperties();

            List<PropertyInfo> parameterInfoList =
                infos.Where(s => s.PropertyType == typeof(Parameter)).ToList();

            foreach (PropertyInfo info in parameterInfoList)
            {
                try
                {
                    // Each property's exception is swallowed on its own, so one bad property never
                    // stops the rest.
                    await action?.Invoke(info);
                }
                catch
                {
                }
            }
        }

        private async Task UploadMethodAsync()
        {
            if (Pn522 != null)
            {
                // Assigns the backing field instead of the setter, so reading the method from the
                // device neither redraws on the thread pool nor writes 522 back.
                _selectedMethod = await _servo.MultiAxisProvider.Upload(Pn522, CurAxis);
                RaisePropertyChanged("SelectedMethod");
                IsInternalCurve = _selectedMethod == 0;
            }
        }
        
        /// <summary>
        /// The plot is updated before the method is written to parameter 522. This runs on the
        /// thread pool, as started from the SelectedMethod setter, so the redraw takes the lock a
        /// fitting run holds.
        /// </summary>
        private async Task DownloadMethodAsync()
        {
            // The redraw waits for any running fitting pass to release the lock before it clears
            // the plot.
            lock (_lockobj)
            {
                DrawInternalCurve();
            }
            // Writes the new method to parameter 522 on the current axis only after the redraw has
            // finished.
            await _servo.MultiAxisProvider.Download(522, _selectedMethod, CurAxis);
        }

        private void DrawInternalCurve()
        {
            // Method 0 draws the internal curve from Pn526, Pn527, Pn813 and Pn812. Any other
            // method clears the plot until a fit or the draw-curve command fills it.
            if (_selectedMethod == 0)
            {
                if (Pn526 == null ||
                    Pn527 == null ||
                    Pn812 == null ||
                    Pn813 == null)
                {
                    return;
                }
                DrawInternalCurve((int)Pn526.Value.Value, (int)Pn527.Value.Value, (int)Pn813.Value.Value, (int)Pn812.Value.Value);
            }
            else
            {
                Model.Series.Clear();
                Model.ResetAllAxes();
                Model.InvalidatePlot(true);
            }
        }
        /// <summary>
        /// 保存数据
        /// </summary>

        private void SaveHistoryData()
        {
            // With no computed points there is nothing to export, so a notice is shown instead of
            // the save dialog.
            if (OverloadParametersFitting.Count <= 0)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("FailedToSaveData")
                });

                return;
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = "Excel Files|*.xlsx",
                FileName = GenerateDefaultDataFileName(_localizationManager.GetString("Function_OverloadProtection_TraceData"), "", _servo.Name)
            };
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    XSSFWorkbook workbook = new XSSFWorkbook();

                    var cellStyle = workbook.CreateCellStyle();
                    cellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
                    cellStyle.VerticalAlignment = NPOI.SS.UserModel.VerticalAlignment.Center;
                    cellStyle.WrapText = true;

                    var sheet = workbook.CreateSheet(_localizationManager.GetString("Function_OverloadProtection_TraceData"));

                    var filePath = saveFileDialog.FileName;
                    // Appends the extension when the user typed a name without it, so the file
                    // opens as xlsx.
                    if (!filePath.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        filePath += ".xlsx";
                    }
                    // Deletes any existing file first, so File.Create below writes a fresh file.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    // Column widths are in 1/256ths of a character.
                    sheet.SetColumnWidth(0, 1000);
                    sheet.SetColumnWidth(1, 2000);
                    sheet.SetColumnWidth(2, 3000);

                    using (FileStream fileStream = File.Create(filePath))
                    {
                        var row = sheet.CreateRow(0);
                        row.CreateCell(0).SetCellValue("Id");
                        row.CreateCell(1).SetCellValue(_localizationManager.GetString("Current"));
                        row.CreateCell(2).SetCellValue(_localizationManager.GetString("OverloadTime"));
                        int index = 1;
                        foreach (var data in OverloadParametersFitting)
                        {
                            row = sheet.CreateRow(index);
                            // Every value is written as text, not as a number. Times are rounded
                            // to two decimals, so 12.3456 becomes "12.35".
                            row.CreateCell(0).SetCellValue($"{data.Id}");
                            row.CreateCell(1).SetCellValue($"{data.Current}");
                            row.CreateCell(2).SetCellValue($"{Math.Round(data.OverloadTime, 2)}");
                            index++;
                        }

                        // The whole workbook is written to the stream only after all rows have
                        // been built.
                        workbook.Write(fileStream);
                    }
                }
                catch (Exception)
                {
                    // Any failure while writing, including during the delete or create steps, is
                    // reported as a notice rather than thrown.
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("FailedToSaveFile")
                    });
                }
            }
        }


    }
}
