/*
 * View model for a servo page that shows and writes a set of drive parameters (Pn201, Pn202,
 * Pn324, Pn305–Pn307, a sub-field of Pn014) and 32 join-point records. On each navigation it picks
 * the matching Parameter objects from the servo's list, filtered to CurAxis when the servo reports
 * multi-axis support, then uploads their values from the drive. The apply commands find the
 * Parameter properties tagged with a given Group name by reflection and write each one as two
 * 16-bit words, or download every join point's fields in turn. Every read and write branches on
 * SupportMultiAxies, sending multi-axis traffic through MultiAxisProvider with CurAxis. The
 * ConnectEvent subscription made in the constructor is removed in OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IXDELIA.Controls;
using IXDELIA.PriraDex.Advance.Attbuites;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.DataModels;
using NLog;
using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using System.Windows.Input;
using IXDELIA.PriraDex.Models.Device;
using Prism.Interactivity;
using IXDELIA.PriraDex.Models;

namespace IXDELIA.PriraDex.Advance.ViewModels
{
    public class PcpViewModel : DocumentViewModel, INavigationAware
    {
        private Logger _logger;

        private InteractionRequest<Notification> _interactionRequest = new InteractionRequest<Notification>();
        private InteractionRequest<Notification> _interactionNormalRequest = new InteractionRequest<Notification>();

        /// <summary>
        /// Backing fields for the bound parameter properties; each holds an entry taken from the
        /// servo's parameter list in OnNavigatedTo, not a copy made here.
        /// </summary>
        private Parameter _pn201;
        private Parameter _pn202;
        private Parameter _pn324;
        private Parameter _pn014s1;
        private Parameter _pn305;
        private Parameter _pn306;

        private Parameter _pn307;

        public ICommand NavigateToSelectCommand { get; }
        public ICommand ApplyGeneralParameterCommand { get; }

        public ICommand ApplyPJogCommand { get; }

        public ICommand ApplyTotalJoinCommand { get; }
        private int _selectedIndex;
        private JoinPointModel _selectedJoinPointModel;

        public PcpViewModel(IContainerProvider provider)
            : base(provider)
        {
            // Fixed option lists exposed read-only through SupportTrggerMode and
            // SupportControlMode for the view to bind.
            SupportTrggerMode = new List<string>() { "Advance_EdgeTrigger", "Advance_LevelTrigger" };
            SupportControlMode = new List<string>() { "Advace_CMD_ControlMode_0", "Advace_CMD_ControlMode_1", "Advace_CMD_ControlMode_2" };
            // The servo is resolved once here, and every later upload and download targets this
            // instance unless OnConnect replaces it.
            _servo = provider.Resolve<ServoProvider>().GetCurrentServo();
            _logger = provider.Resolve<Logger>();
            _servoName = _servo.Name;
            TitleKey = "Advance_Pcp";
            Icon = Controls.XamlIcon.XamlEnum.Advance;
            NavigateToSelectCommand = new DelegateCommand<object>(NavigateToSelectPage);
            // Paired with the Unsubscribe in OnClosing, so the event no longer calls OnConnect
            // after the page closes.
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnect);
            ApplyGeneralParameterCommand = new DelegateCommand(ApplyGeneralParameter);
            ApplyPJogCommand = new DelegateCommand(ApplyPJog);
            ApplyTotalJoinCommand = new DelegateCommand(ApplyTotalJoin);
        }

        /// <summary>
        /// Writes every join point in list order, one awaited download at a time. It sends the five
        /// numeric fields first and then the packed property word, and each value is cast to int
        /// before it is sent.
        /// </summary>
        private async void ApplyTotalJoin()
        {
            foreach (var joinPoint in JoinPointModels)
            {
                if (!_servo.SupportMultiAxies)
                {
                    await _servo.Download(joinPoint.PositionCommand.PrimaryNo, (int)joinPoint.PositionCommand.Value);
                    await _servo.Download(joinPoint.Speed.PrimaryNo, (int)joinPoint.Speed.Value);
                    await _servo.Download(joinPoint.AccTime.PrimaryNo, (int)joinPoint.AccTime.Value);
                    await _servo.Download(joinPoint.DecTime.PrimaryNo, (int)joinPoint.DecTime.Value);
                    await _servo.Download(joinPoint.Delay.PrimaryNo, (int)joinPoint.Delay.Value);
                    // Packs the flags into nibbles: Auto at bit 12, Flow at bit 8, INS at bit 4,
                    // ControlMode in the low nibble. For example Auto and INS true, Flow false and
                    // ControlMode 2 give 0x1012. ControlMode is not masked, so a value above 15
                    // would overlap the INS nibble. InitJoinPoints reverses this layout.
                    joinPoint.PropertyParameter.Value = ((joinPoint.Auto ? 1 : 0) << 12) | ((joinPoint.Flow ? 1 : 0) << 8) | ((joinPoint.INS ? 1 : 0) << 4) | joinPoint.ControlMode;
                    await _servo.Download(joinPoint.PropertyParameter.PrimaryNo, (int)joinPoint.PropertyParameter.Value);
                }
                else
                {
                    // Same sequence and packing as the single-axis branch, addressed to CurAxis.
                    await _servo.MultiAxisProvider.Download(joinPoint.PositionCommand.PrimaryNo, (int)joinPoint.PositionCommand.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(joinPoint.Speed.PrimaryNo, (int)joinPoint.Speed.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(joinPoint.AccTime.PrimaryNo, (int)joinPoint.AccTime.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(joinPoint.DecTime.PrimaryNo, (int)joinPoint.DecTime.Value, CurAxis);
                    await _servo.MultiAxisProvider.Download(joinPoint.Delay.PrimaryNo, (int)joinPoint.Delay.Value, CurAxis);
                    joinPoint.PropertyParameter.Value = ((joinPoint.Auto ? 1 : 0) << 12) | ((joinPoint.Flow ? 1 : 0) << 8) | ((joinPoint.INS ? 1 : 0) << 4) | joinPoint.ControlMode;
                    await _servo.MultiAxisProvider.Download(joinPoint.PropertyParameter.PrimaryNo, (int)joinPoint.PropertyParameter.Value, CurAxis);
                }

            }
        }

        /// <summary>
        /// Read-modify-write of Pn014: it uploads the whole word, clears bits 4–7 and inserts
        /// Pn014S1.Value there. For example a stored 0x0153 with Pn014S1 = 2 gives (0x0153 &amp;
        /// 0xFF0F) | 0x20 = 0x0123. Bits above 15 are dropped by the mask, and the new value is not
        /// limited to four bits.
        /// </summary>
        private async Task DownloadPn014S1ValueAsync()
        {
            if (!_servo.SupportMultiAxies)
            {
                // First takes the first entry with PrimaryNo 14 whatever its SubNo, and throws if
                // the list has none.
                Parameter param = _servo.Parameters.First(s => s.PrimaryNo == 14);

                var pn = await this._servo.Upload(param);
                var nValue = (int)Pn014S1.Value << 4;
                var downValue = ((pn & 0xFF0F) | nValue);
                await this._servo.Download(this.Pn014S1.PrimaryNo, downValue);
            }
            else
            {
                // The loop only checks that CurAxis matches one of the servo's motors; the body
                // runs once for each motor with that axis number.
                foreach (var per in _servo.Motors)
                {
                    if (per.AxisNumber == CurAxis.AxisNumber)
                    {
                        // Looks the word up in MultiAxisProvider.Parameters, while InitPn reads it
                        // from _servo.Parameters.
                        Parameter param = _servo.MultiAxisProvider.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 14);
                        int pn = await this._servo.MultiAxisProvider.Upload(param, CurAxis);
                        var nValue = (int)Pn014S1.Value << 4;
                        var downValue = ((pn & 0xFF0F) | nValue);
                        await this._servo.MultiAxisProvider.Download(this.Pn014S1.PrimaryNo, downValue, CurAxis);
                    }
                }

            }

        }

        /// <summary>
        /// Set to the first join point once InitJoinPoints has filled the list.
        /// </summary>
        public JoinPointModel SelectedJoinPointModel
        {
            get { return _selectedJoinPointModel; }
            set { SetProperty(ref _selectedJoinPointModel, value); }
        }

        /// <summary>
        /// Updated by NavigateToSelectPage from the command argument.
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set { SetProperty(ref _selectedIndex, value); }
        }

        /// <summary>
        /// The Group name is what ApplyGeneral matches on, so Pn201, Pn202 and Pn324 are written by
        /// ApplyGeneralParameter.
        /// </summary>
        [Group("GeneralParameter")]
        public Parameter Pn201
        {
            get { return _pn201; }
            set { SetProperty(ref _pn201, value); }
        }


        [Group("GeneralParameter")]
        public Parameter Pn202
        {
            get { return _pn202; }
            set { SetProperty(ref _pn202, value); }
        }


        [Group("GeneralParameter")]
        public Parameter Pn324
        {
            get { return _pn324; }
            set { SetProperty(ref _pn324, value); }
        }

        /// <summary>
        /// Has no Group attribute, so ApplyGeneral skips it. Its value is bits 4–7 of Pn014, filled
        /// by InitPn and written back by DownloadPn014S1ValueAsync.
        /// </summary>
        public Parameter Pn014S1
        {
            get { return _pn014s1; }
            set { SetProperty(ref _pn014s1, value); }
        }


        /// <summary>
        /// Pn305–Pn307 form the group written by ApplyPJog.
        /// </summary>
        [Group("PJogParameter")]
        public Parameter Pn305
        {
            get { return _pn305; }
            set { SetProperty(ref _pn305, value); }
        }


        [Group("PJogParameter")]
        public Parameter Pn306
        {
            get { return _pn306; }
            set { SetProperty(ref _pn306, value); }
        }


        [Group("PJogParameter")]
        public Parameter Pn307
        {
            get { return _pn307; }
            set { SetProperty(ref _pn307, value); }
        }


        /// <summary>
        /// Filled once with 32 entries by InitJoinPoints; later navigations reuse the same items.
        /// </summary>
        public ObservableCollection<JoinPointModel> JoinPointModels { get; set; } = new ObservableCollection<JoinPointModel>();
        public List<string> SupportTrggerMode { get; }
        public List<string> SupportControlMode { get; }

        private async void ApplyPJog()
        {
            await ApplyGeneral("PJogParameter");
        }

        /// <summary>
        /// The group write finishes before the Pn014 read-modify-write starts, because each step is
        /// awaited in sequence.
        /// </summary>
        private async void ApplyGeneralParameter()
        {
            await ApplyGeneral("GeneralParameter");
            await DownloadPn014S1ValueAsync();
        }

        /// <summary>
        /// Looks at the public properties of the runtime type whose declared type is exactly
        /// Parameter and whose Group name matches exactly, then writes them one after another. The
        /// write order follows GetProperties, which .NET does not guarantee. Each matched property
        /// must already be set by OnNavigatedTo, because the write reads its Value.
        /// </summary>
        private async Task ApplyGeneral(string groupName)
        {
            var properties = GetType().GetProperties();
            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.PropertyType != typeof(Parameter))
                {
                    continue;
                }
                GroupAttribute groupName1 = propertyInfo.GetCustomAttribute<GroupAttribute>();
                if (groupName1 == null || groupName1.GroupName != groupName)
                {
                    continue;
                }
                Parameter param = propertyInfo.GetValue(this) as Parameter;
                await WriteParamterValueAsync(param);
            }
        }


        private void NavigateToSelectPage(object obj)
        {
            // The argument's string form must parse as an integer; Convert.ToInt32 throws on
            // non-numeric text.
            var index = Convert.ToInt32(obj.ToString());
            SelectedIndex = index;
            switch (index)
            {
                case 0:

                    break;
                case 1:

                    break;
                case 2:

                    break;
            }
        }

        public override bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnect);
            return base.OnClosing(region);
        }

        /// <summary>
        /// Runs on every navigation to the page. It reassigns all parameter properties and
        /// re-uploads them through InitPn, while InitJoinPoints rebuilds nothing once the list is
        /// filled. Any missing PrimaryNo makes First throw.
        /// </summary>
        public override async void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (!_servo.SupportMultiAxies)
            {
                Pn201 = _servo.Parameters.First(s => s.PrimaryNo == 201);
                Pn202 = _servo.Parameters.First(s => s.PrimaryNo == 202);
                Pn324 = _servo.Parameters.First(s => s.PrimaryNo == 324);
                Pn014S1 = _servo.Parameters.First(s => s.PrimaryNo == 14 && s.SubNo == 1);
                Pn305 = _servo.Parameters.First(s => s.PrimaryNo == 305);
                Pn306 = _servo.Parameters.First(s => s.PrimaryNo == 306);
                Pn307 = _servo.Parameters.First(s => s.PrimaryNo == 307);
            }
            else
            {
                // Restricts lookups to CurAxis so each property points at that axis's parameter
                // entry.
                var parameters = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber);
                Pn201 = parameters.First(s => s.PrimaryNo == 201);
                Pn202 = parameters.First(s => s.PrimaryNo == 202);
                Pn324 = parameters.First(s => s.PrimaryNo == 324);
                Pn014S1 = parameters.First(s => s.PrimaryNo == 14 && s.SubNo == 1);
                // Only the multi-axis branch limits Pn014S1 to a maximum of 2.
                Pn014S1.MaxValue = 2;
                Pn305 = parameters.First(s => s.PrimaryNo == 305);
                Pn306 = parameters.First(s => s.PrimaryNo == 306);
                Pn307 = parameters.First(s => s.PrimaryNo == 307);
            }

            // InitPn runs before InitJoinPoints, so the general parameters load before the 32 join
            // points are read.
            await InitPn();
            await InitJoinPoints();

        }

        /// <summary>
        /// Reacts only when the connected servo Equals the current one, then keeps the reference
        /// from the event and updates the enabled state through SetSonEnabled.
        /// </summary>
        private void OnConnect(ConnectEventArgs args)
        {
            if (args.ConnectedServo.Equals(_servo))
            {
                _servo = args.ConnectedServo;

                SetSonEnabled(args);
            }
        }

        /// <summary>
        /// Uploads each Parameter-typed property whose SubNo is null, whatever its group. Pn014S1
        /// was picked with SubNo 1, so it is skipped here and filled afterwards from the whole
        /// Pn014 word.
        /// </summary>
        private async Task InitPn()
        {
            var properties = GetType().GetProperties();

            foreach (var propertyInfo in properties)
            {
                if (propertyInfo.PropertyType != typeof(Parameter))
                {
                    continue;
                }

                Parameter param = propertyInfo.GetValue(this) as Parameter;
                if (param.SubNo != null)
                {
                    continue;
                }
                if (!_servo.SupportMultiAxies)
                {
                    param.Value = await this._servo.Upload(param);
                }
                else
                {
                    param.Value = await this._servo.MultiAxisProvider.Upload(param, CurAxis);
                }

            }
            if (!_servo.SupportMultiAxies)
            {
                Parameter param = _servo.Parameters.First(s => s.PrimaryNo == 14);

                var pn = await this._servo.Upload(param);
                // Keeps bits 4–7 only; for example 0x0123 gives 0x20 >> 4 = 2.
                Pn014S1.Value = (pn & 0xF0) >> 4;
            }
            else
            {
                Parameter param = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 14);
                int pn = await this._servo.MultiAxisProvider.Upload(param, CurAxis);
                Pn014S1.Value = (pn & 0xF0) >> 4;
            }
        }


        private async Task InitJoinPoints()
        {
            // Builds the list only while it is empty, so the join points are read from the drive
            // once per view model.
            if (JoinPointModels.Count > 0)
            {
                return;
            }
            try
            {
                // Each join point i uses six parameter numbers offset by i from fixed bases. For i
                // = 5: property 0x42D (1069), position 0x3ED (1005), speed 0x40D (1037),
                // acceleration 0x451 (1105), deceleration 0x471 (1137), delay 0x491 (1169).
                for (int i = 0; i < 32; i++)
                {
                    JoinPointModel model = new JoinPointModel() { JoinPointIndex = i };

                    model.PropertyParameter = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 0x428 + i);
                    model.PositionCommand = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 0x3E8 + i);
                    model.Speed = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 0x408 + i);
                    model.AccTime = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 0x44C + i);
                    model.DecTime = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 0x46C + i);
                    model.Delay = _servo.Parameters.Where(s => s.AxisNo == CurAxis.AxisNumber).ToList().First(s => s.PrimaryNo == 0x48C + i);

                    // Reflection finds every Parameter-typed property of the model, including the
                    // six set above, and uploads each one in turn.
                    foreach (var propertyInfo in model.GetType().GetProperties())
                    {
                        if (propertyInfo.PropertyType == typeof(Parameter))
                        {
                            Parameter pn = (Parameter)propertyInfo.GetValue(model);

                            int readValue;
                            if (!_servo.SupportMultiAxies)
                            {
                                readValue = await this._servo.Upload(pn);
                            }
                            else
                            {
                                readValue = await this._servo.MultiAxisProvider.Upload(pn, CurAxis);
                            }

                            pn.Value = readValue;
                        }
                    }
                    // Reverses the packing from ApplyTotalJoin. Each flag is true only when its
                    // nibble equals exactly 1, so a nibble of 2 reads as false. For example 0x1012
                    // gives ControlMode 2, INS true, Flow false and Auto true.
                    model.ControlMode = (byte)(model.PropertyParameter.Value & 0xf);
                    model.INS = (model.PropertyParameter.Value & 0xF0) >> 4 == 1;
                    model.Flow = (model.PropertyParameter.Value & 0xF00) >> 8 == 1;
                    model.Auto = (model.PropertyParameter.Value & 0xF000) >> 12 == 1;
                    JoinPointModels.Add(model);
                }
                SelectedJoinPointModel = JoinPointModels[0];
            }
            catch (Exception e)
            {
                _logger.Error($"初始化接点发生错误!" + e.Message);
                throw;
            }
        }

        /// <summary>
        /// Skips a parameter with no value after logging a warning. Otherwise it splits the 32-bit
        /// value and writes both halves in one range write.
        /// </summary>
        private async Task WriteParamterValueAsync(Parameter parameter)
        {
            if (parameter.Value == null)
            {
                _logger.Warn($"Pn{parameter.PrimaryNo}.{parameter.SubNo} value is null.");
                return;
            }


            // The result of GetLow16Bit goes to Address and the result of GetHigh16Bit goes to
            // Address + 1, in that order in the list.
            var lowValue = parameter.Value.Value.GetLow16Bit();
            var highValue = parameter.Value.Value.GetHigh16Bit();

            List<Tuple<UInt32, int>> list = new List<Tuple<UInt32, int>>()
                {
                    new Tuple<uint, int>((uint)parameter.Address,  lowValue),
                    new Tuple<uint, int>((uint)(parameter.Address +1), highValue)
                };

            // The CancellationTokenSource created for each call is never cancelled from this
            // method.
            if (!_servo.SupportMultiAxies)
            {
                await _servo.WriteRangeAsync(list, new System.Threading.CancellationTokenSource());
            }
            else
            {
                await _servo.MultiAxisProvider.WriteRangeAsync(list, new System.Threading.CancellationTokenSource(), CurAxis);
            }


        }


    }


}
