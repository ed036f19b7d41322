/*
 * Imports a saved parameter file into the editor's parameter list. The constructor subscribes to
 * connection and authentication events; OnClosing and UnSubscribeEventHandler both remove them
 * along with the localization subscription. ImportDataFile asks for a path, starts a database load
 * for the connected servo's number and passes the path to ActualImportDataFile, which branches on
 * servo status. When connected, it checks the file's servo number, keeps only parameters whose
 * address the file lists and range-checks each value; when idle or offline, it writes values into
 * the existing list. Afterwards ServoName comes from the file and every entry is made visible.
 */
using IXDELIA.PriraDex.Models.Enums;
using Prism.Ioc;
using IXDELIA.PriraDex.Models.DataModels;
using Newtonsoft.Json;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Parameters.DataModels;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IXDELIA.PriraDex.Models;
using Ixdelia.EcMasterSharp;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Events;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Infrastructure.Extensions;
using Prism.Interactivity.InteractionRequest;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class ParameterImportViewModel : ParameterViewModel
    {
        private Authority _authority;

        public ICommand OnLoadedCommand { get; }

        public Authority Authority
        {
            get { return _authority; }
            set { _authority = value; }
        }

        public ParameterImportViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            TitleKey = "Parameters_ImportPara";
            Icon = Controls.XamlIcon.XamlEnum.Import;
            OnLoadedCommand = new DelegateCommand(OnLoadedCommand_OnExecute);
            _eventAggregator.GetEvent<ConnectEvent>().Subscribe(OnConnected);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Subscribe(AuthorityChanged);
        }

        public override void ImportDataFile()
        {
            var filePath = "";
            bool ans = AskForOpenFile(ref filePath);
            if (!ans)
                return;                // 取消了

            LoadParametersFromDatabaseAsync(_connectedServo.ServoNumber);
            ActualImportDataFile(filePath);
        }

        protected override void ActualImportDataFile(string filePath)
        {
            try
            {
                // If reading the file throws InvalidOperationException or JsonReaderException, the
                // user gets a not-valid-file notification; other exceptions are only logged.
                var savedParameters = GetSaveParameters(filePath);

                switch (_connectedServo.Status)
                {
                    case ServoStatus.Connected:
                        // 如果连接已经建立，进行匹配检测
                        var servoNumber = this._connectedServo.ServoNumber;
                        var savedServoNumber = savedParameters.ServoNumber;

                        // A failed check returns before Model is touched, so the list, ServoName
                        // and visibility stay as they were.
                        if (!CheckIfCanImport(servoNumber, savedServoNumber))
                            return;

                        var parmeters = new List<Parameter>();

                        foreach (var parameterValue in savedParameters.ParameterValues)
                        {
                            // toRestore is a lazy query over Model.Parameters, enumerated again by
                            // Any, AddRange, First and ForEach; this works only because the list
                            // is cleared after the loop ends.
                            var toRestore = Model.Parameters.Where(pa => pa.Address == parameterValue.Address);
                            if (toRestore.Any())
                            {
                                // All entries at the address, main and sub, are kept together;
                                // entries whose address the file does not list are dropped when
                                // the list is rebuilt.
                                parmeters.AddRange(toRestore);
                                // If every entry at the address has a SubNo, First throws
                                // InvalidOperationException, which the handler below reports as an
                                // invalid file.
                                var first = toRestore.First(x => !x.SubNo.HasValue);

                                //check range
                                if (parameterValue.Value > first.MaxValue || parameterValue.Value < first.MinValue)
                                {
                                    toRestore.ForEach(a => a.HasError = true);
                                }
                                else
                                {
                                    // Only the main entry receives the value; sub entries are not
                                    // written here.
                                    first.Value = parameterValue.Value;
                                }
                            }
                        }
                        Model.Parameters.Clear();
                        parmeters.ForEach(Model.Parameters.Add);
                        UpdataParametersCache();
                        break;

                    case ServoStatus.Idle:
                    case ServoStatus.Offline:
                        // 连接并未建立，不做检测直接写入本地缓存
                        foreach (var parameter in Model.Parameters)
                        {
                            // Sub entries are skipped; entries the file does not list keep their
                            // value, and the list is not shrunk as in the connected branch.
                            if (parameter.SubNo.HasValue)
                                continue;

                            var parameterValue = savedParameters.ParameterValues.Find(x => x.Address == parameter.Address);
                            if (parameterValue == null)
                                continue;

                            // The saved number goes through EditString and back through EditValue;
                            // an ArgumentOutOfRangeException on that assignment marks the entry
                            // with HasError instead of ending the import.
                            parameter.EditString = Methods.ConvertNumberToReadableString(parameterValue.Value, parameter.DataType.ToBase(), parameter.Children.Count);

                            try
                            {
                                parameter.Value = parameter.EditValue;
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                parameter.HasError = true;
                            }
                        }
                        UpdataParametersCache();
                        break;

                    default:
                        // Any other status throws here and is only logged by the last handler
                        // below.
                        throw new ArgumentOutOfRangeException();
                }

                Model.ServoName = savedParameters.ServoName;
                Model.Parameters.ForEach(p => p.IsVisible = true);
            }
            catch (InvalidOperationException ex)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NotAValidParametersDataFile")
                });
                _logger.Error(ex, "Failed to deserialize xml file to object.");
            }
            catch (JsonReaderException ex)
            {
                _interactionRequest.Raise(new Notification
                {
                    Title = _localizationManager.GetString(TitleKey),
                    Content = _localizationManager.GetString("NotAValidParametersDataFile")
                });
                _logger.Error(ex, "Failed to deserialize xml file to object.");
            }
            catch (TaskCanceledException ex)
            {
                _logger.Error(ex, ex.Message);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to load parameters from xml file.");
            }
        }

        private void OnConnected(ConnectEventArgs args)
        {
            // Reacts only to the servo this view already holds, as Equals decides; the event's
            // instance then replaces the stored one.
            if (args.ConnectedServo.Equals(_connectedServo))
            {
                _connectedServo = args.ConnectedServo;
                SetNoneSonEnabled(args);
            }
        }

        private void AuthorityChanged(int obj)
        {
            Authority = (Authority)obj;
        }

        private void OnLoadedCommand_OnExecute()
        {
            // _loaded makes ImportDataFile2 run at most once, however often the load command
            // executes.
            if (_loaded)
                return;
            else
                _loaded = true;

            ImportDataFile2();
        }

        public override bool OnClosing(Prism.Regions.IRegion region)
        {
            // Removes the same three subscriptions as UnSubscribeEventHandler; with Prism's event
            // aggregator, removing a handler that is no longer subscribed does nothing.
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Unsubscribe(AuthorityChanged);
            _eventAggregator.GetEvent<Utility.Localization.LocalizedEvent>().Unsubscribe(OnLocalized);

            return true;
        }

        protected override void UnSubscribeEventHandler()
        {
            _eventAggregator.GetEvent<ConnectEvent>().Unsubscribe(OnConnected);
            _eventAggregator.GetEvent<AuthenticatedEvent>().Unsubscribe(AuthorityChanged);
            _eventAggregator.GetEvent<Utility.Localization.LocalizedEvent>().Unsubscribe(OnLocalized);
        }
    }
}
