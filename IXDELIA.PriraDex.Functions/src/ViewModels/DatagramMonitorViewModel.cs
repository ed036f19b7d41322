/*
 * Shows live values of a servo's datagram parameters, sorted into receive and send lists for the
 * current telegram group, and splits each value into bit-level decoder rows. OnNavigatedTo loads
 * parameters and decoders from the data service and builds an address-to-word-count table. It then
 * reads the telegram number from the servo and assigns CurrentPoster, which fills both lists and
 * starts polling. Each read replaces _cts and cancels the previous token, so starting a read stops
 * the loop started before it. A background loop reads the servo every 500 ms and writes into the
 * shared parameter and decoder objects.
 */
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Utility.Localization;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Functions.ViewModels
{
    public class DatagramMonitorViewModel : DocumentViewModel
    {
        //用于当前读取取消
        private CancellationTokenSource _cts;
        private List<DatagramParameter> _parameters;
        private List<DatagramDecoder> _decoders;

        /// <summary>
        /// One pair per top-level address: the address and how many words to read there. That is
        /// the child count, or 1 when the parameter has no children; a parameter with 3 children
        /// gives (address, 3).
        /// </summary>
        private List<Tuple<int,int>> _compressedAdds=new List<Tuple<int, int>>();
        public ObservableCollection<Group> PosterCollection { get; } = new ObservableCollection<Group>()
        {
            Group.G111, Group.G1, Group.G3, Group.G102, Group.G105, Group.G750
        };

        public ObservableCollection<DatagramParameter> ReceviceCollection { get; } =
            new ObservableCollection<DatagramParameter>();

        public ObservableCollection<DatagramParameter> SendCollection { get; } =
            new ObservableCollection<DatagramParameter>();

        private Group _currentPoster;
        public Group CurrentPoster
        {
            get => _currentPoster;
            set
            {
                // Only top-level parameters, those without SubNo, are listed. Their decoder lists
                // are rebuilt from the decoders whose Address and Group both match.
                SetProperty(ref _currentPoster, value);
                var currentAdds = _parameters.Where(s => !s.SubNo.HasValue).ToList();
                ReceviceCollection.Clear();
                SendCollection.Clear();
                foreach (var item in currentAdds)
                {
                    item.Decoders.Clear();
                    _decoders.Where(s => s.Address == item.Address&& s.Group==(int)_currentPoster).ToList().ForEach(item.Decoders.Add);
                }
                // Groups is a bit mask, so a parameter shows under every group whose bits it
                // shares.
                currentAdds.Where(s => s.DatagramType == DatagramType.Receive && (s.Groups & (int)_currentPoster) != 0).ToList().ForEach(ReceviceCollection.Add);
                currentAdds.Where(s => s.DatagramType == DatagramType.Send && (s.Groups & (int)_currentPoster) != 0).ToList().ForEach(SendCollection.Add);
                ReadValue(ReceviceCollection[0]);
                ReadValue(SendCollection[0]);
            }
        }

        private bool _isOffline;

        public bool IsOffline
        {
            get => _isOffline;
            set => SetProperty(ref _isOffline, value);
        }

        public ICommand ReadValueCommand { get; }

        public DatagramMonitorViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _servo = _containerProvider.Resolve<ServoProvider>().GetCurrentServo();
            _servoName = _servo.Name;
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            TitleKey = "Functions_DatagramMonitor";
            Icon = XamlEnum.Text_8;
            // Created up front so the first Cancel in ReadValue has a source to cancel.
            _cts = new CancellationTokenSource();
            ReadValueCommand= new DelegateCommand<DatagramParameter>(ReadValue);
        }

        private void ReadValue(DatagramParameter parameter)
        {
            try
            {
                if (parameter == null||IsOffline)
                {
                    return;
                }
                //取消上次的读取
                _cts.Cancel();
                // A cancelled source cannot be reset, so each loop gets a fresh one.
                _cts = new CancellationTokenSource();
                StartMonitor(parameter,_cts.Token);
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void StartMonitor(DatagramParameter parameter, CancellationToken token)
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    // Needs the table built in OnNavigatedTo; First throws if the address has no
                    // entry.
                    var item = _compressedAdds.Where(s => s.Item1 == parameter.Address).First();
                    var datas = await _servo.ReadRangeAsync((uint)item.Item1, (uint)item.Item2);
                    switch (parameter.CalculateMethod)
                    {
                        // U16 uses the first word as is. U32 combines two words, with the first as
                        // the low half and the second as the high half. Other methods leave
                        // Int64Value as it was.
                        case RawValueCalculateMethod.U16_8Bit:
                            parameter.Int64Value = datas.ElementAt(0);
                            break;
                        case RawValueCalculateMethod.U32_16Bit:
                            ushort low = (ushort)datas.ElementAt(0),high = (ushort)datas.ElementAt(1);
                            parameter.Int64Value = Methods.CombineTwo16Bits(high,low);
                            break;
                        default:
                            break;
                    }
                  
                    // Decoder 0 shows the whole value, and decoder i shows bit i-1. For a value of
                    // 5 (binary 101), decoders 1, 2 and 3 show 1, 0 and 1.
                    parameter.Decoders[0].Value = (int)parameter.Int64Value.Value;
                    for (int i=1;i<parameter.Decoders.Count;i++)
                    {
                        parameter.Decoders[i].Value = (int)(parameter.Int64Value >> (i - 1)&1);
                    }
                    // Passing the token lets cancellation end the wait at once instead of after a
                    // full 500 ms.
                    await Task.Delay(TimeSpan.FromMilliseconds(500), token);
                }
            }, token);
        }

        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                // Both tables are keyed by the servo number.
                _parameters = await DataService.GetItemsAsync<DatagramParameter>(_servo.ServoNumber.ToString());
                _decoders = await DataService.GetItemsAsync<DatagramDecoder>(_servo.ServoNumber.ToString());
                _parameters.LinkParentAndChildren();
                foreach (var item in _parameters)
                {
                    // The Exists check keeps one entry per address, even when several top-level
                    // parameters share it.
                    if (!item.SubNo.HasValue&&!_compressedAdds.Exists(s=>s.Item1==item.Address))
                    {
                        int count = item.Children.Count == 0 ? 1 : item.Children.Count;
                        _compressedAdds.Add(Tuple.Create(item.Address, count));
                    }
                }
                // CurrentPoster is never set in offline mode, so both lists stay empty, and
                // IsOffline also blocks ReadValue.
                if (_servo is OfflineServo)
                {
                    //离线模式
                    IsOffline = true;
                    return;
                }

                // The telegram number is read from 0x1700 and mapped by name, so 102 becomes
                // Group.G102. A number with no matching member makes Enum.Parse throw, and the
                // catch below logs it.
                var poster = await _servo.ReadAsync(0x1700);
                CurrentPoster = (Group)Enum.Parse(typeof(Group), $"G{poster}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to initialize datagram monitor.");
            }
        }

        private void OnConnect(ConnectEventArgs args)
        {
            // Swaps in the connected instance only when it equals the servo this view was opened
            // for.
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;
                SetSonEnabled(args);
            }
        }

        public override bool OnClosing(IRegion region)
        {
            // Cancelling the token ends the polling loop. The event handlers are also dropped, so
            // a closed view no longer reacts to connect or language events.
            _cts.Cancel();
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }
    }
}
