/*
 * Backs a view that manages the current servo's motor parameters. It shows a fixed set of
 * parameters from the parameter database and fills their values in one of two ways: by uploading
 * them from the servo, or by reading a selected .esmp XML file from Modules\Assets. The set values
 * can then be downloaded back to the servo. The constructor resolves the servo once and starts the
 * Pn895 setup and the table reset without awaiting either. MotorParameters is replaced as a whole
 * by ResetShowableParamters and DisplayParameters, and the read and write commands walk whatever
 * it holds at that moment.
 */
using System;
using IXDELIA.PriraDex.Data.Sqlite.Contexts;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Advance.DataModels.MotorParameter;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Xml.Serialization;
using IXDELIA.PriraDex.Utility.Localization;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    public class MotorParaManagerViewModel : DocumentViewModel, INavigationAware
    {
        /// <summary>
        /// Resolved once in the constructor; OnConnect only swaps it for a servo that Equals it, so
        /// this view stays bound to one servo.
        /// </summary>
        private IServo _servo;

        /// <summary>
        /// Always Collapsed, whatever the servo or file.
        /// </summary>
        public static Visibility PrimaryNoVisibility
        {
            get { return Visibility.Collapsed; }
        }

        /// <summary>
        /// Flashed to Visible for 250 ms by WriteToServo after a write attempt, then set back to
        /// Hidden.
        /// </summary>
        private Visibility _visibilityWrite = Visibility.Hidden;

        public Visibility VisibilityWrite
        {
            get { return _visibilityWrite; }
            set { SetProperty(ref _visibilityWrite, value); }
        }

        /// <summary>
        /// Flashed to Visible for 250 ms by ReadFromServo after uploading, then set back to Hidden.
        /// </summary>
        private Visibility _visibilityRead = Visibility.Hidden;

        public Visibility VisibilityRead
        {
            get { return _visibilityRead; }
            set { SetProperty(ref _visibilityRead, value); }
        }

        /// <summary>
        /// 向伺服写入
        /// </summary>
        public ICommand WriteToServoCommand { get; }

        /// <summary>
        /// 从伺服读取
        /// </summary>
        public ICommand ReadFromServoCommand { get; }

        /// <summary>
        /// Routes the command parameter to WritePn895Dot0Value, which parses it with ToString, so
        /// any object whose text is an unsigned integer works.
        /// </summary>
        public ICommand ToggleServoMotorParametersSourceCommand { get; }

        /// <summary>
        /// Names of the .esmp files without their extension, filled once by LoadParameterFiles.
        /// </summary>
        public ObservableCollection<string> MotorFileNames { get; }

        private Visibility
            _withoutMotorFileTipVisibility = Visibility.Collapsed;

        /// <summary>
        /// Visible only when LoadParameterFiles ran to the end and found no .esmp file.
        /// </summary>
        public Visibility WithoutMotorFileTipVisibility
        {
            get { return _withoutMotorFileTipVisibility; }
            private set
            {
                SetProperty(ref _withoutMotorFileTipVisibility, value);
            }
        }

        private string _selectedMotorFileName;

        public string SelectedMotorFileName
        {
            get { return _selectedMotorFileName; }
            // DisplayParameters runs on every assignment, even when the name is unchanged, so
            // reselecting a file reloads it from disk.
            set
            {
                SetProperty(ref _selectedMotorFileName, value);
                DisplayParameters(_selectedMotorFileName);
            }
        }

        /// <summary>
        /// 用于显示提示消息（弹框）的交互请求
        /// </summary>
        private readonly InteractionRequest<Notification> _interactionRequest =
            new InteractionRequest<Notification>();

        public IInteractionRequest InteractionRequest { get { return _interactionRequest; } }

        private ImageSource _motorImageSource;

        public ImageSource MotorImageSource
        {
            get { return _motorImageSource; }
            set
            {
                SetProperty(ref _motorImageSource, value);
            }
        }

        /// <summary>
        /// 表格选项
        /// </summary>

        private ObservableCollection<Parameter> _motorParameters;

        /// <summary>
        /// Replaced rather than cleared by ResetShowableParamters and DisplayParameters, so the
        /// binding sees a new collection each time.
        /// </summary>
        public ObservableCollection<Parameter> MotorParameters
        {
            get { return _motorParameters; }
            set
            {
                SetProperty(ref _motorParameters, value);
            }
        }

        private uint _pn895Dot0Value;

        /// <summary>
        /// Every assignment is written through to the servo, including the one
        /// InitialMotorParameterSource makes after reading Pn895.
        /// </summary>
        public uint Pn895Dot0Value
        {
            get { return _pn895Dot0Value; }
            set
            {
                SetProperty(ref _pn895Dot0Value, value);
                WritePn895Dot0Value(_pn895Dot0Value);
            }
        }

        /// <summary>
        /// Found in _servo.Parameters by InitialMotorParameterSource; if that lookup fails it stays
        /// null and later Pn895 reads and writes throw into their catch blocks.
        /// </summary>
        private Parameter _pn895;

        /// <summary>
        /// 可显示的参数原始数据
        /// </summary>
        private List<Parameter> _allParameters;

        /// <summary>
        /// 可显示的参数信息
        /// </summary>
        private readonly List<int> _showablePns = new List<int>
        {
            804, 805, 806, 807, 810, 812, 814,
            815, 831, 832, 877, 878, 880, 881,
        };

        /// <summary>
        /// Commands and collections are created before the asynchronous setup starts. Only
        /// LoadParameterFiles completes before the constructor returns.
        /// </summary>
        public MotorParaManagerViewModel(IContainerProvider containerProvider)
            : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;

            TitleKey = "Advance_MotorParaManager";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.MotorParameterManager;
            WriteToServoCommand = new DelegateCommand(WriteToServo);
            ReadFromServoCommand = new DelegateCommand(ReadFromServo);
            ToggleServoMotorParametersSourceCommand = new DelegateCommand<object>(ToggleServoMotorParametersSource);
            // 赋初值
            _motorParameters = new ObservableCollection<Parameter>();
            _motorImageSource = new BitmapImage(new Uri("pack://application:,,,/IXDELIA.PriraDex.Infrastructure;component/Images/MotorExample.png", UriKind.Absolute));
            InitialMotorParameterSource();
            MotorFileNames = new ObservableCollection<string>();
            LoadParameterFiles();

            // Not awaited; the returned Task is dropped, so the table may still be loading when
            // the view appears.
            ResetShowableParamters();

            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
        }

        /// <summary>
        /// 监听连接事件
        /// </summary>
        /// <param name="args"></param>
        private void OnConnect(ConnectEventArgs args)
        {
            // Equals may match a different instance, so the reference is replaced with the
            // connected one before it is used.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }
        }

        /// <summary>
        /// Reads the full Pn895 value, replaces bit field 0 with the new data and writes the result
        /// back. The value spans two consecutive 16-bit registers, low word at Address and high
        /// word at Address + 1. Any failure is only logged, including parsing, a null _pn895 or a
        /// failed upload.
        /// </summary>
        private async void WritePn895Dot0Value(object obj)
        {
            try
            {
                var data = Convert.ToUInt32(obj.ToString());
                var value = await ReadPn895Value();
                Methods.SetNumberBit(ref value, 0, data, 2);

                ushort low16Value = Methods.GetLow16Bit(value);
                ushort high16Value = Methods.GetHigh16Bit(value);

                await _servo.WriteAsync((uint)_pn895.Address, low16Value);
                await _servo.WriteAsync((uint)(_pn895.Address + 1), high16Value);
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Write pn895.0 value failed.");
            }
        }

        /// <summary>
        /// 重置可显示的参数项
        /// </summary>
        private async Task ResetShowableParamters()
        {
            try
            {
                // 初始化电机参数列表
                MotorParameters = new ObservableCollection<Parameter>();
                // 从数据库中读取所有参数
                _allParameters =
                  await _containerProvider.Resolve<IDataSource<Parameter>>().GetHelper(_servo.ServoNumber.ToString(), _servo);
                // Sorted before filtering, so the table follows the Parameter ordering.
                _allParameters.Sort();
                // Only primary numbers listed in _showablePns enter the table and are marked
                // visible; the others stay in _allParameters for file matching.
                _allParameters.ForEach((p) =>
                {
                    // 显示必须显示的参数
                    if (_showablePns.Any(n => n == p.PrimaryNo))
                    {
                        p.IsVisible = true;
                        MotorParameters.Add(p);
                    }
                });
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Initialize showable motor parameters failed.");
                // A database failure leaves MotorParameters as the empty collection created above.
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("DatabaseError"),
                });
            }
        }

        /// <summary>
        /// Started from the constructor without awaiting; a failure at any step is only logged and
        /// leaves Pn895Dot0Value at 0.
        /// </summary>
        private async void InitialMotorParameterSource()
        {
            try
            {
                // The same register write ReadFromServo performs before uploading.
                await _servo.WriteAsync(0x002e, 2008);
                _pn895 = _servo.Parameters.First(p => p.PrimaryNo == 895);
                var value = await ReadPn895Value();

                Pn895Dot0Value = Methods.GetNumberBit(value, 0, 2);
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Failed to get the value of Pn895.0");
            }
        }

        private async Task<uint> ReadPn895Value()
        {
            // Upload's result is cast to uint, so the 32-bit value is taken as unsigned for bit
            // manipulation.
            return (uint)await _servo.Upload(_pn895);
        }

        private void ToggleServoMotorParametersSource(object obj)
        {
            WritePn895Dot0Value(obj);
        }

        /// <summary>
        /// Rebuilds the default table first, so values or visibility from a loaded file are
        /// replaced by the database list before uploading.
        /// </summary>
        private async void ReadFromServo()
        {
            // 重置可显示的参数项
            await ResetShowableParamters();

            try
            {
                await _servo.WriteAsync(0x002e, 2008);
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Failed to prepare reading motor parameters.");
                // If the preparatory write fails, nothing is uploaded and the Read indicator is
                // not shown.
                return;
            }

            foreach (var parameter in MotorParameters)
            {
                // Each parameter has its own try, so one failed upload is logged and the rest are
                // still read.
                try
                {
                    parameter.Value = await _servo.Upload(parameter);
                }
                catch (Exception exp)
                {
                    _logger.Error(exp, $"Failed to read Pn{parameter.PrimaryNo} address {parameter.Address}");
                }
            }

            VisibilityRead = Visibility.Visible;
            await Task.Delay(250);
            VisibilityRead = Visibility.Hidden;
        }

        /// <summary>
        /// Downloads only parameters that have a value, in table order.
        /// </summary>
        private async void WriteToServo()
        {
            // 如果所有参数值都没有设定，直接返回
            if (MotorParameters.All(p => !p.Value.HasValue))
            {
                return;
            }

            // The try wraps the whole loop, so the first failed download stops the remaining ones.
            try
            {
                foreach (var parameter in MotorParameters)
                {
                    if (parameter.Value.HasValue)
                    {
                        await _servo.Download(parameter.PrimaryNo, (int)parameter.Value.Value);
                    }
                }
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Write motor parameters to servo failed.");
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("FailedToWriteParameters"),
                });
            }

            // Shown even after a failure, right after the error notification is raised.
            VisibilityWrite = Visibility.Visible;
            await Task.Delay(250);
            VisibilityWrite = Visibility.Hidden;
        }

        private List<FileInfo> _targetFiles;

        /// <summary>
        /// Extension matching is case-sensitive, so "MOTOR.ESMP" is not listed. If the directory is
        /// missing, the error is logged, _targetFiles stays null and the tip visibility is not
        /// updated.
        /// </summary>
        private void LoadParameterFiles()
        {
            try
            {
                DirectoryInfo directoryInfo =
                    new DirectoryInfo(Path.Combine(Environment.CurrentDirectory, "Modules\\Assets"));

                var files = directoryInfo.EnumerateFiles();

                // 获取目标文件列表
                _targetFiles = files.ToList()
                    .Where(f => f.Extension.Equals(".esmp")).ToList();
                // 添加到文件集合
                _targetFiles.ForEach(f =>
                {
                    MotorFileNames.Add(Path.GetFileNameWithoutExtension(f.Name));
                });

                WithoutMotorFileTipVisibility = MotorFileNames.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception exp)
            {
                _logger.Error(exp, "Load motor parameter file failed.");
            }
        }

        /// <summary>
        /// Loads the named file and rebuilds the table from it. If no listed file matches, the
        /// table is left empty.
        /// </summary>
        private void DisplayParameters(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }

            MotorParameters = new ObservableCollection<Parameter>();
            // Matching compares the file name without its extension to the selected name.
            var targetFile = _targetFiles.FirstOrDefault(t => Path.GetFileNameWithoutExtension(t.Name).Equals(fileName));

            if (targetFile != null)
            {
                try
                {
                    // Any failure in opening, deserializing or transforming the file is caught by
                    // the bare catch below and reported as an invalid data file.
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(DataModels.MotorParameter.MotorParameters));

                    using (var fStream = File.OpenRead(targetFile.FullName))
                    {
                        var motorConfig = (DataModels.MotorParameter.MotorParameters)xmlSerializer.Deserialize(fStream);
                        // Each tuple holds the primary number, the value, the rate and the
                        // visibility flag.
                        List<Tuple<int, float, int, bool>> rawData = new List<Tuple<int, float, int, bool>>();

                        motorConfig.Parameters.ForEach((p) =>
                        {
                            rawData.Add(new Tuple<int, float, int, bool>(p.PrimaryNo, p.Value, p.Rate, p.Visible));
                        });

                        // Tuples compare item by item, so the list is ordered by primary number
                        // first.
                        rawData.Sort();
                        TransformParameters(rawData);
                    }
                }
                catch
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidParametersDataFile"),
                    });
                }
            }

        }

        /// <summary>
        /// Entries whose primary number is not in _allParameters are skipped. The stored value is
        /// the file value times its rate, rounded with Math.Round's default to-even rule. For
        /// example, 0.125 × 20 = 2.5 gives 2, and 1.5 × 100 gives 150.
        /// </summary>
        private void TransformParameters(List<Tuple<int, float, int, bool>> rawData)
        {
            rawData.ForEach(r =>
            {
                var target = _allParameters.FirstOrDefault(p => p.PrimaryNo == r.Item1);

                // target is the shared object from _allParameters, so its value and visibility
                // carry over to later file selections unless a new file overrides them.
                if (target != null)
                {
                    try
                    {
                        target.Value = (long)Math.Round(r.Item2 * r.Item3);
                        target.IsVisible = r.Item4;
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        // Logs the unrounded product, which can differ by one from the rounded
                        // value that was rejected.
                        _logger.Error($"Pn{target.PrimaryNo}'s value {(long)(r.Item2 * r.Item3)} in motor parameter file out of range [{target.MinValue},{target.MaxValue}].");
                    }
                    catch (Exception e)
                    {
                        _logger.Error(e);
                    }

                    // Added even when setting the value failed, so the row appears with whatever
                    // value it held before.
                    MotorParameters.Add(target);
                }
            });
        }

        public override bool OnClosing(IRegion region)
        {
            // Both subscriptions are dropped here; returning true lets the region close the view.
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {

        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Reuses this view when the current servo equals the bound one, or when no current
            // servo is available.
            return _containerProvider.Resolve<ServoProvider>().GetCurrentServo()?.Equals(_servo) ?? true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {

        }
    }
}
