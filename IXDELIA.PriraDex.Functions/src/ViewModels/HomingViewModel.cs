/*
 * Runs the homing page for the current servo axis. On navigation it picks a home provider, reads
 * parameters 720 to 724 from the drive, and then reads the servo-on state and the home state.
 * Commands send home operations (run, stop, servo on or off) through the provider. Starting a home
 * launches a background loop that reads the home state every 50 ms and shows it through brush and
 * text properties. The loop runs until the shared cancellation source is cancelled by stop, a
 * disconnect or closing. Picking a method updates the image and description keys and writes the
 * method number to parameter 720.
 */
using IXDELIA.PriraDex.Functions.Services;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Prism.Commands;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
	public class HomingViewModel : DocumentViewModel, INavigationAware
	{
		#region 字段
		private IHomeProvider _homeProvider;
		/// <summary>
		/// Shared by HomeStart, HomeStop, OnConnect, OnClosing and OnNavigatedTo; cancelling it
		/// ends the current monitor loop at its next token check.
		/// </summary>
		private CancellationTokenSource _cts;
		private IList<string> _homingMethods = new List<string>();
		/// <summary>
		/// Zero-based list index; the drive's method number is index + 1, so index 0 is written to
		/// 720 as 1.
		/// </summary>
		private int _selectedMethod = 0;
		private Parameter _pn721;
		private Parameter _pn722;
		private Parameter _pn723;
		private Parameter _pn724;
		private BitmapImage _imageSource;
		private string _description;
		private string _expandDescription;
		private bool _expanded = false;
		private bool _isHoming = false;
		private string _homeInfo;
		private Brush _homeBrush;
		private Visibility _gantryVisibility;
		private bool _servoOnOff = false;
		/// <summary>
		/// Raw value read from drive address 6145; ToggleOnOff waits for it to read 1.
		/// </summary>
		private int _isPhaseSearchOk = 0;
		#endregion 字段
		#region 属性

		public IList<string> HomingMethods
		{
			get => _homingMethods;
			set => SetProperty(ref _homingMethods, value);
		}

		public int SelectedMethod
		{
			get => _selectedMethod;
			set
			{
				// Runs only when the value changes; UploadMethodAsync sets the field directly so
				// that a value read from the drive is not written back.
				if (SetProperty(ref _selectedMethod, value))
				{
					ImageSource = new BitmapImage(new Uri($"/IXDELIA.PriraDex.Functions;component/Assets/Functions_Homing/EtherCat{_selectedMethod + 1}.png", UriKind.Relative));
					Description = $"Functions_Homing_Method{_selectedMethod + 1}_Description";
					ExpandDescription = $"Functions_Homing_Method{_selectedMethod + 1}_ExpandDescription";
					// Fire-and-forget: the setter returns before the write to 720 finishes.
					Task.Run(async () => await DownloadMethodAsync());
				}
			}
		}

		public Parameter Pn721
		{
			get => _pn721;
			set => SetProperty(ref _pn721, value);
		}

		public Parameter Pn722
		{
			get => _pn722;
			set => SetProperty(ref _pn722, value);
		}

		public Parameter Pn723
		{
			get => _pn723;
			set => SetProperty(ref _pn723, value);
		}

		public Parameter Pn724
		{
			get => _pn724;
			set => SetProperty(ref _pn724, value);
		}

		public Parameter Pn720 { get; set; }

		public BitmapImage ImageSource
		{
			get => _imageSource;
			set => SetProperty(ref _imageSource, value);
		}

		public string Description
		{
			get => _description;
			set => SetProperty(ref _description, value);
		}

		public string ExpandDescription
		{
			get => _expandDescription;
			set => SetProperty(ref _expandDescription, value);
		}

		public bool Expanded
		{
			get => _expanded;
			set => SetProperty(ref _expanded, value);
		}

		public bool IsHoming
		{
			get => _isHoming;
			set => SetProperty(ref _isHoming, value);
		}

		public string HomeInfo
		{
			get => _homeInfo;
			set => SetProperty(ref _homeInfo, value);
		}

		public Brush HomeBrush
		{
			get => _homeBrush;
			set => SetProperty(ref _homeBrush, value);
		}

		public Visibility GantryVisibility
		{
			get => _gantryVisibility;
			set => SetProperty(ref _gantryVisibility, value);
		}

		public bool ServoOnOff
		{
			get => _servoOnOff;
			set => SetProperty(ref _servoOnOff, value);
		}

		public int IsPhaseSearchOk
		{
			get => _isPhaseSearchOk;
			set => SetProperty(ref _isPhaseSearchOk, value);
		}

		public ICommand ApplyCommand { get; }

		public ICommand ChangeExpandCommand { get; }

		public ICommand HomeStartCommand { get; }

		public ICommand HomeStopCommand { get; }

		public ICommand OnOffCommand { get; }
		#endregion 属性

		#region 构造函数
		public HomingViewModel(IContainerProvider containerProvider) : base(containerProvider)
		{
			// The servo is taken once here; OnConnect later replaces it only with an instance
			// equal to it.
			_servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
			_servoName = _servo.Name;
			TitleKey = "Functions_Homing";
			Icon = IXDELIA.Controls.XamlIcon.XamlEnum.Setting;

			ApplyCommand = new DelegateCommand(Apply);
			ChangeExpandCommand = new DelegateCommand(ChangeExpand);
			HomeStartCommand = new DelegateCommand(HomeStart);
			HomeStopCommand = new DelegateCommand(HomeStop);
			OnOffCommand = new DelegateCommand<bool?>(ToggleOnOff);

			// Builds 35 keys, Method1 to Method35, matching the index + 1 naming used for images
			// and descriptions.
			for (int i = 0; i < 35; i++)
			{
				_homingMethods.Add($"Functions_Homing_Method{i + 1}");
			}
			// Removed again in OnClosing.
			_eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
		}
		#endregion 构造函数

		#region 私有方法
		/// <summary>
		/// True asks for servo on: it checks that the axis may be enabled, writes servo-on, then
		/// polls address 6145 until it reads 1 or 6 seconds pass. False writes servo-off.
		/// </summary>
		private async void ToggleOnOff(bool? param)
		{
			try
			{
				if (param.Value)
				{
					var canAxisServoOn = _servo.MultiAxisProvider.CanAxisServoOn(CurAxis);
					if (!canAxisServoOn)
					{
						// Resets the bound toggle so the view shows off again when the axis
						// refuses.
						ServoOnOff = false;
						return;
					}
					await _homeProvider?.WriteAddress(HomeOperation.Home_ServoOn);
					ServoOnOff = true;
					await Task.Run(async () =>
					{
						var watch = Stopwatch.StartNew();
						do
						{

							IsPhaseSearchOk = await _servo.MultiAxisProvider.ReadAsync(6145u, CurAxis);
						} while (IsPhaseSearchOk != 1 && watch.ElapsedMilliseconds < 6000);
						watch.Stop();

					});
					// One more read after the loop, so the shown value is current even after a
					// timeout.
					IsPhaseSearchOk = await _servo.MultiAxisProvider.ReadAsync(6145u, CurAxis);


				}
				else
				{
					await _homeProvider?.WriteAddress(HomeOperation.Home_ServoOff);
					ServoOnOff = false;
				}
			}
			catch (Exception e)
			{

			}
		}

		/// <summary>
		/// Clears IsHoming before writing stop and reads the state once to refresh the display. It
		/// then cancels the monitor and leaves a fresh source for the next start.
		/// </summary>
		private async void HomeStop()
		{
			if (_homeProvider == null)
			{
				return;
			}
			IsHoming = false;
			await _homeProvider?.WriteAddress(HomeOperation.Home_Stop);
			int tempState = await _homeProvider?.ReadAddress(HomeOperation.Home_State);
			HomeStateChanged(tempState);
			_cts?.Cancel();
			_cts = new CancellationTokenSource();
		}

		/// <summary>
		/// Reads the state once right after writing run, so the display updates before the first
		/// poll. It then replaces the source so that any earlier loop stops and one new loop
		/// starts.
		/// </summary>
		private async void HomeStart()
		{
			if (_homeProvider == null)
			{
				return;
			}
			IsHoming = true;
			await _homeProvider?.WriteAddress(HomeOperation.Home_Run);
			int tempState = await _homeProvider?.ReadAddress(HomeOperation.Home_State);
			HomeStateChanged(tempState);
			_cts?.Cancel();
			_cts = new CancellationTokenSource();
			StartMonitor(_cts.Token);
		}

		/// <summary>
		/// Polls the home state every 50 ms. Cancelling during the delay throws
		/// OperationCanceledException, which is caught here; the next pass then sees the token and
		/// breaks.
		/// </summary>
		private void StartMonitor(CancellationToken token)
		{
			Task.Run(async () =>
			 {
				 while (true)
				 {
					 try
					 {
						 // This check is the loop's only exit.
						 if (token.IsCancellationRequested)
						 {
							 //机械手回零完成以后，切换切换伺服，伺服取消通知，导致无限请求数据 导致关闭页面不成功
							 break;
						 }
						 var state = await _homeProvider?.ReadAddress(HomeOperation.Home_State);
						 HomeStateChanged(state);
						 await Task.Delay(TimeSpan.FromMilliseconds(50), token);
					 }
					 catch (OperationCanceledException e)
					 {

					 }
				 }

			 }, token);
		}

		//Bit0：尚未回零 Bit1：回零已完成 Bit2：回零失败 Bit3：回零中
		private void HomeStateChanged(int state)
		{
			// States are compared as whole values. For example, 3 gives OrangeRed, "IsHoming" and
			// IsHoming true. Any value outside 0 to 3, such as 8, gives gray, empty text and
			// IsHoming false.
			switch (state)
			{
				case 0:
					HomeBrush = Brushes.Red;
					HomeInfo = "Not Homed";
					break;
				case 1:
					HomeBrush = Brushes.Green;
					HomeInfo = "Homed";
					IsHoming = false;
					break;
				case 2:
					HomeBrush = Brushes.Orange;
					HomeInfo = "Home Failed";
					IsHoming = false;
					break;
				case 3:
					HomeBrush = Brushes.OrangeRed;
					HomeInfo = "IsHoming";
					IsHoming = true;
					break;

				default:
					HomeBrush = Brushes.Gray;
					HomeInfo = string.Empty;
					IsHoming = false;
					break;
			};
		}

		private void ChangeExpand()
		{
			Expanded = !Expanded;
		}

		private void OnConnect(ConnectEventArgs args)
		{
			// Reacts only when the event's servo equals the current one; the provider is then
			// re-initialized with that servo.
			if (args.ConnectedServo.Equals(_servo))
			{
				_servo = args.ConnectedServo;
				SetNoneSonEnabled(args);
				_homeProvider?.InitializeServo(_servo);
			}
			//选择别的伺服以后取消监控
			if (args.ConnectedServo.Status == ServoStatus.Disconnected)
			{
				// A disconnect of any servo stops monitoring; the new source lets a later
				// HomeStart begin again.
				_cts?.Cancel();
				_cts = new CancellationTokenSource();
			}
		}

		/// <summary>
		/// Finds parameters 720 to 724 for the current axis. It uploads the method from 720 first,
		/// then the values of 721 to 724. A missing parameter raises an exception that
		/// OnNavigatedTo's catch logs.
		/// </summary>
		private async Task InitRelateParamters()
		{
			Pn721 = _servo.Parameters.FirstOrDefault(s => s.PrimaryNo == 721 && s.AxisNo == CurAxis.AxisNumber);
			Pn722 = _servo.Parameters.FirstOrDefault(s => s.PrimaryNo == 722 && s.AxisNo == CurAxis.AxisNumber);
			Pn723 = _servo.Parameters.FirstOrDefault(s => s.PrimaryNo == 723 && s.AxisNo == CurAxis.AxisNumber);
			Pn724 = _servo.Parameters.FirstOrDefault(s => s.PrimaryNo == 724 && s.AxisNo == CurAxis.AxisNumber);
			Pn720 = _servo.Parameters.FirstOrDefault(s => s.PrimaryNo == 720 && s.AxisNo == CurAxis.AxisNumber); ;
			await UploadMethodAsync();
			Pn721.Value = await _servo.MultiAxisProvider.Upload(Pn721, CurAxis);
			Pn722.Value = await _servo.MultiAxisProvider.Upload(Pn722, CurAxis);
			Pn723.Value = await _servo.MultiAxisProvider.Upload(Pn723, CurAxis);
			Pn724.Value = await _servo.MultiAxisProvider.Upload(Pn724, CurAxis);
		}

		private async void Apply()
		{
			// Writes 721 to 724 back in this order, each value cast to int.
			await _servo.MultiAxisProvider.Download(Pn721.PrimaryNo, (int)Pn721.Value.Value, CurAxis);
			await _servo.MultiAxisProvider.Download(Pn722.PrimaryNo, (int)Pn722.Value.Value, CurAxis);
			await _servo.MultiAxisProvider.Download(Pn723.PrimaryNo, (int)Pn723.Value.Value, CurAxis);
			await _servo.MultiAxisProvider.Download(Pn724.PrimaryNo, (int)Pn724.Value.Value, CurAxis);
		}

		private async Task UploadMethodAsync()
		{
			// For example, a read of 5 gives index 4, EtherCat5.png and the Method5 description
			// keys.
			var method = await _servo.MultiAxisProvider.Upload(Pn720, CurAxis);
			_selectedMethod = method - 1;
			RaisePropertyChanged(nameof(SelectedMethod));
			ImageSource = new BitmapImage(new Uri($"/IXDELIA.PriraDex.Functions;component/Assets/Functions_Homing/EtherCat{_selectedMethod + 1}.png", UriKind.Relative));
			Description = $"Functions_Homing_Method{_selectedMethod + 1}_Description";
			ExpandDescription = $"Functions_Homing_Method{_selectedMethod + 1}_ExpandDescription";
		}

		private async Task DownloadMethodAsync()
		{
			// Turns the zero-based index back into the drive's method number.
			await _servo.MultiAxisProvider.Download(720, _selectedMethod + 1, CurAxis);
		}
		#endregion
		#region 事件处理

		public override bool OnClosing(IRegion region)
		{
			// The exit write is not awaited, so closing does not wait for the drive; returning
			// true lets the page close.
			_homeProvider?.WriteAddress(HomeOperation.Home_Exit);
			_cts?.Cancel();
			_eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
			_eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
			return true;
		}

		public override async void OnNavigatedTo(NavigationContext navigationContext)
		{
			if (!_loaded)
			{
				_loaded = true;
			}
			try
			{
				// The provider is created on the first navigation and reused after that.
				_homeProvider = _homeProvider ?? HomeProviderFactory.GetProvider(_servo, CurAxis);
				GantryVisibility = _servo.IsLinearMotorType() ? Visibility.Visible : Visibility.Collapsed;
				await InitRelateParamters();
				if (_homeProvider != null)
				{
					var loopState = await _servo.MultiAxisProvider.ReadAsync(4193u, CurAxis);
					// When bit 0 of the value read from 4193 is set, 3 and then 6 are written to
					// 4192, in that order.
					if ((loopState & 1) == 1)
					{
						await _servo.MultiAxisProvider.WriteAsync(4192u, 3, CurAxis);
						await _servo.MultiAxisProvider.WriteAsync(4192u, 6, CurAxis);
					}
					var servOperationStatus = await _homeProvider?.ReadAddress(HomeOperation.Home_OpStatus);
					// Only an operation status of 1 counts as servo on.
					ServoOnOff = servOperationStatus == 1;
					var tempState = await _homeProvider?.ReadAddress(HomeOperation.Home_State);
					// A source is created only if none exists; no monitor loop is started here,
					// only in HomeStart.
					_cts = _cts ?? new CancellationTokenSource();
					HomeStateChanged(tempState);
					var drvSt0 = await _servo.MultiAxisProvider.ReadAsync(6145u, CurAxis);
					IsPhaseSearchOk = drvSt0;
				}
			}
			catch (Exception e)
			{
				// Any failure stops the rest of this sequence and is logged.
				_logger.Error("Failed to initialize related paramters: " + e.Message);
			}
		}

		#endregion
	}
}
