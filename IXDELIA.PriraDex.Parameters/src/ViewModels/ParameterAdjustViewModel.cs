/*
 * Drives a parameter-adjustment document for a set of servo models. On navigation it reads servo
 * descriptions from Servo.xml, creating that file with four default entries if it is missing.
 * Choosing a servo index reloads the parameter list from that servo's own database table, and the
 * rows are linked into parent and child groups. Deleting removes a whole group from the database
 * and from two language resource files, then reloads the list. Load must fill ServoDescs before
 * SelectedServoIndex is set, because the reload indexes into that collection.
 */
using IXDELIA.Controls;
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.DbEntities;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;
using IXDELIA.PriraDex.Parameters.DataModels;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Infrastructure.Upgrade;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Infrastructure.XmlHelper;
using Ixdelia.Db.Orm;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Parameters.ViewModels
{
    public class ParameterAdjustViewModel : DocumentViewModel, INavigationAware
    {
        public InteractionRequest<INotification> InteractionRequest { get; } = new InteractionRequest<INotification>();
        public InteractionRequest<IConfirmation> ConfirmationRequest { get; } = new InteractionRequest<IConfirmation>();

        public InteractionRequest<INotification> AddOrUpdateParameterRequest { get; } = new InteractionRequest<INotification>();
        public ObservableCollection<ServoDesc> ServoDescs { get; } = new ObservableCollection<ServoDesc>();

        /// <summary>
        /// Servo list as read from or written to Servo.xml; ServoDescs is the bound copy filled
        /// from it.
        /// </summary>
        private List<ServoDesc> _servoDescs;
        public ObservableCollection<Parameter> Parameters { get; } = new ObservableCollection<Parameter>();

        /// <summary>
        /// Raw rows from the latest query; DeleteParameter maps Parameter Ids back to these
        /// entities, so the list must match the parameters on screen.
        /// </summary>
        private List<Parameter_E> _queryEntites = new List<Parameter_E>();
        /// <summary>
        /// Keeps Load from appending the servo descriptions again on later navigations.
        /// </summary>
        private bool _isLoad = false;
        private int _selectedServoIndex;
        /// <summary>
        /// One helper per resource file (Chinese and English), loaded in the constructor and edited
        /// when parameters are deleted.
        /// </summary>
        private XamlHelper _zhHelper;
        private XamlHelper _enHelper;

        public ICommand AddParameterCommand { get; }
        public ICommand ModifyParameterCommand { get; }
        public ICommand DeleteParameterCommand { get; }

        public int SelectedServoIndex
        {
            get { return _selectedServoIndex; }
            set
            {
                SetProperty(ref _selectedServoIndex, value);
                // An index of -1 means nothing is selected; reloading then would index ServoDescs
                // with -1 and throw, so it is skipped.
                if (value != -1)
                    UpdateParameterSource();
            }
        }

        private void UpdateParameterSource()
        {
            Parameters.Clear();
            var servo = ServoDescs[_selectedServoIndex];
            // Maps Parameter_E to the table for the chosen servo, e.g. ServoSerisNo "10_2" gives
            // "Parameter_10_2"; this must run before FindAll so the query reads that servo's
            // table.
            TableMapper.AddOrUpdate(typeof(Parameter_E), "Parameter_" + servo.ServoSerisNo);
            using (var sql = SqlService.GetClient())
            {
                // Sorted by PrimaryNo so that groups come out in main-number order.
                var list = sql.FindAll<Parameter_E>().OrderBy(s => s.PrimaryNo).ToList();
                _queryEntites = list;
                ToParameter(list).ForEach(s => { Parameters.Add(s); });
            }
        }

        private List<Parameter> ToParameter(List<Parameter_E> dto)
        {
            // DataType and Authority are stored as strings and parsed with Enum.Parse, which
            // throws if the text names no member; a null SubNo stays null.
            var list = dto.Select(s => new Parameter
            {
                Id = (int)s.Id,
                DataType = (DataType)Enum.Parse(typeof(DataType), s.DataType),
                Address = (int)s.Address,
                DefaultValue = (int)s.DefaultValue,
                Description = s.Description,
                Authority = (Authority)Enum.Parse(typeof(Authority), s.Authority),
                MaxValue = s.MaxValue,
                MinValue = s.MinValue,
                Name = s.Name,
                SubNo = s.SubNo == null ? (int?)null : (int)s.SubNo,
                PrimaryNo = (int)s.PrimaryNo,
                Unit = s.Unit
            }).ToList();
            // Fills in the Parent and Children links that DeleteParameter follows to widen a
            // deletion to a whole group.
            list.LinkParentAndChildren();
            return list;
        }

        public ParameterAdjustViewModel(IContainerProvider provider) : base(provider)
        {
            TitleKey = "ParameterAdjust";
            Icon = XamlEnum.Parameter;

            AddParameterCommand = new DelegateCommand(AddParameter);
            ModifyParameterCommand = new DelegateCommand<object>(ModifyParameter);
            DeleteParameterCommand = new DelegateCommand<object>(DeleteParameter);

            _zhHelper = new XamlHelper()
            {
                FilePath = "Resources/Resource.zh-CN.xaml"
            };
            _enHelper = new XamlHelper()
            {
                FilePath = "Resources/Resource.en-US.xaml"
            };

            // Both resource files are loaded here, before any delete calls Remove and Save on
            // them.
            _zhHelper.StartLoad();
            _enHelper.StartLoad();
        }

        private void DeleteParameter(object obj)
        {
            if (obj == null)
            {
                InteractionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NoParameterSelect") });
                return;
            }
            // Nothing is deleted unless the user confirms in this callback.
            ConfirmationRequest.Raise(new Confirmation() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("ConfirmDeleteParameter") }, s =>
            {
                if (s.Confirmed)
                {
                    var deleteItems = new List<Parameter>();
                    var p = obj as Parameter;
                    // A selected child widens the deletion to its parent and every sibling. A
                    // selected parent takes all its children with it. For example, picking one
                    // child of a parent with three children deletes four rows.
                    if (p.Parent != null)
                    {
                        var parent = p.Parent as Parameter;
                        deleteItems.Add(parent);
                        foreach (Parameter pp in parent.Children)
                        {
                            deleteItems.Add(pp);
                        }
                    }
                    else if (p.Children.Any())
                    {
                        deleteItems.Add(p);
                        foreach (Parameter pp in p.Children)
                        {
                            deleteItems.Add(pp);
                        }
                    }
                    else
                    {
                        deleteItems.Add(p);
                    }
                    using (var sql = SqlService.GetClient())
                    {
                        deleteItems.ForEach(item =>
                        {
                            // Matches by Id against the last query; an item with no matching
                            // entity is skipped.
                            var dbItem = _queryEntites.FirstOrDefault(i => i.Id == item.Id);
                            if (dbItem != null)
                            {
                                sql.Delete(dbItem);
                                // Resource entries keyed by the parameter's name and description
                                // are dropped from both language files.
                                _zhHelper.Remove(dbItem.Name);
                                _zhHelper.Remove(dbItem.Description);
                                _enHelper.Remove(dbItem.Name);
                                _enHelper.Remove(dbItem.Description);
                            }
                        });
                        // Each file is written once, after all removals.
                        _zhHelper.Save();
                        _enHelper.Save();
                        InteractionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("DeleteParameterSuccess") });
                    }
                    // Re-queries the table so Parameters and _queryEntites both reflect the
                    // deletions.
                    UpdateParameterSource();
                }
            });
        }

        private void ModifyParameter(object obj)
        {
            if(obj == null)
            {
                InteractionRequest.Raise(new Notification() { Title = _localizationManager.GetString(TitleKey), Content = _localizationManager.GetString("NoParameterSelect") });
                return;
            }
            // The selected parameter goes to the dialog as OperateOne; the title literal means
            // "modify parameter".
            AddOrUpdateParameterRequest.Raise(new ParameterAddOrEditViewModel() { Title = "修改参数",OperateOne = obj as Parameter }, s =>
                {

                });
        }

        private void AddParameter()
        {
            // Raises the same dialog with no OperateOne; the title literal means "add parameter".
            AddOrUpdateParameterRequest.Raise(new ParameterAddOrEditViewModel() { Title = "增加参数" }, s =>
              {

              });
        }

        /// <summary>
        /// 是否处理本导航请求
        /// </summary>
        /// <param name="navigationContext"></param>
        /// <returns></returns>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets this existing instance handle every navigation request to the
            // view.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Runs on every navigation, but _isLoad makes only the first call read the servo list.
            Load();
        }

        private void Load()
        {
            string path = "Servo.xml";
            if (!_isLoad)
            {
                // If the file is missing, the defaults are written to it so later runs read them
                // back, and editing Servo.xml changes the servos offered.
                if (!File.Exists(path))
                {
                    _servoDescs = new List<ServoDesc>()
                    {
                        new ServoDesc(){ServoName = "ED3S通用版",ServoSerisNo = "2"},
                        new ServoDesc(){ServoName = "ED3L总线版",ServoSerisNo = "10"},
                        new ServoDesc(){ServoName = "ED3L脉冲版",ServoSerisNo = "10_2"},
                        new ServoDesc(){ServoName = "ED3S直线电机",ServoSerisNo = "2_4_1"},
                    };
                    XmlSerializeHelper.Serialize(_servoDescs, path);
                }
                else
                {
                    _servoDescs = XmlSerializeHelper.Deserialize<List<ServoDesc>>(path);
                }

                // The bound collection is filled once; _isLoad is set afterwards to mark it done.
                ServoDescs.AddRange(_servoDescs);
                _isLoad = true;
            }

        }
    }
}
