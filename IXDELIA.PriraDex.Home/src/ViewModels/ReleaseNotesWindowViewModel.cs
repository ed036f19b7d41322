/*
 * Shows release notes read from a JSON file. The loaded command fills SoftwareInfos with the
 * entries sorted newest version first and selects the first one. Selecting an index copies that
 * entry's version, sub-version, update time and content into the bound properties, using Chinese
 * content for "zh-CN" and English otherwise. A language change re-runs the same copy for the
 * current index, using the event's culture name.
 */
using IXDELIA.PriraDex.Home.Models;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Prism.Commands;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;

namespace IXDELIA.PriraDex.Home.ViewModels
{
    public class ReleaseNotesWindowViewModel : DocumentViewModel, INavigationAware, IInteractionRequestAware
    {
        #region Private Variable

        private readonly IContainerProvider _containerProvider;
        private readonly ILocalizationManager _localizationManager;
        private string _softwareVersion;
        private string _subVersion;
        private string _updateTime;
        private List<string> _updateContents;
        private int _selectedIndex;
        /// <summary>
        /// Being relative, this path resolves against the process's current working directory.
        /// </summary>
        private readonly string jsonFilePath = ".\\Modules\\DataJson\\PriraDexReleaseNotes.json";

        private DelegateCommand _releaseNoteLoadedCommand;
        private InteractionRequest<INotification> _interactionRequest = new InteractionRequest<INotification>();
        private InteractionRequest<INotification> _popupInteractionRequest = new InteractionRequest<INotification>();

        private List<SoftwareInfo> _softwareInfos = new List<SoftwareInfo>();

        #endregion Private Variable

        #region Property

        /// <summary>
        /// 软件信息
        /// </summary>
        public List<SoftwareInfo> SoftwareInfos
        {
            get { return _softwareInfos; }
            set
            {
                SetProperty(ref _softwareInfos, value);
            }
        }

        /// <summary>
        /// 软件版本
        /// </summary>
        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                SetProperty(ref _softwareVersion, value);
            }
        }

        /// <summary>
        /// 子版本
        /// </summary>
        public string SubVersion
        {
            get { return _subVersion; }
            set
            {
                SetProperty(ref _subVersion, value);
            }
        }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime
        {
            get { return _updateTime; }
            set
            {
                SetProperty(ref _updateTime, value);
            }
        }

        /// <summary>
        /// 更新内容
        /// </summary>
        public List<string> UpdateContents
        {
            get { return _updateContents; }
            set
            {
                SetProperty(ref _updateContents, value);
            }
        }

        /// <summary>
        /// 选中的索引
        /// </summary>
        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Update runs on every set, even when the value is unchanged, so setting the same
                // index again still refreshes the details in the current language.
                SetProperty(ref _selectedIndex, value);

                var curLanguage = _localizationManager.CurrentLanguage;
                Update(_selectedIndex, curLanguage);
            }
        }

        public DelegateCommand ReleaseNoteLoadedCommand
        {
            get
            {
                // Created on first access and reused afterwards.
                return _releaseNoteLoadedCommand ?? (_releaseNoteLoadedCommand = new DelegateCommand(ReleaseNote_OnExcute));
            }
        }

        public InteractionRequest<INotification> InteractionRequest
        {
            get { return _interactionRequest; }
        }

        public InteractionRequest<INotification> PopupInteractionRequest
        {
            get { return _popupInteractionRequest; }
        }

        public Action FinishInteraction { get; set; }

        public INotification Notification { get; set; }
        #endregion Property


        public ReleaseNotesWindowViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _containerProvider = containerProvider;
            _localizationManager = _containerProvider.Resolve<ILocalizationManager>();
            TitleKey = "Home_ReleaseNotes";
            Icon = IXDELIA.Controls.XamlIcon.XamlEnum.GuideCircle_620;
        }

        #region Protected Method

        protected override void OnLocalized(LocalizedEventArgs args)
        {
            UpdateLanguage(args);
        }

        /// <summary>
        /// Clears the current list, then replaces it with the file's entries. If the file is
        /// missing, the list stays empty, the detail properties keep their last values and a
        /// not-found message is shown.
        /// </summary>
        private void ReleaseNote_OnExcute()
        {
            SoftwareInfos.Clear();
            if (File.Exists(jsonFilePath))
            {
                List<SoftwareInfo> softwareInfos = JsonConvert.DeserializeObject<List<SoftwareInfo>>(File.ReadAllText(jsonFilePath));
                // Sorts by descending string comparison of Version, not numeric comparison; for
                // example, "2.1" ends up before "2.0".
                softwareInfos.Sort((x, y) =>
                {
                    return y.Version.CompareTo(x.Version);
                });
                SoftwareInfos = softwareInfos;
                // An empty list in the file leaves SelectedIndex untouched, so the detail
                // properties are not refreshed.
                if (SoftwareInfos.Count > 0)
                {
                    SelectedIndex = 0;
                }
            }
            else
            {
                _interactionRequest.Raise(new Prism.Interactivity.InteractionRequest.Notification
                {
                    Title = _localizationManager.GetString("Home_ReleaseNotes"),
                    Content = _localizationManager.GetString("NotFoundReleaseNotesFile")
                });
            }
        }
        #endregion Protected Method

        #region Private Method

        /// <summary>
        /// A null list or an out-of-range index leaves every detail property as it was. That
        /// includes -1, or any index when the list is empty.
        /// </summary>
        private void Update(int index, string curLang)
        {
            if (SoftwareInfos == null)
            {
                return;
            }
            if (index >= 0 && index < SoftwareInfos.Count)
            {
                SoftwareVersion = SoftwareInfos[index].Version;
                SubVersion = SoftwareInfos[index].SubVersion;
                UpdateTime = SoftwareInfos[index].UpdateTime;
                // Only an exact match counts, so "zh-TW" or "zh" gets the English list.
                if (curLang == "zh-CN")
                {
                    UpdateContents = SoftwareInfos[index].UpdateContentCN;
                }
                else
                {
                    UpdateContents = SoftwareInfos[index].UpdateContentEN;
                }
            }
        }

        private void UpdateLanguage(LocalizedEventArgs args)
        {
            // Uses the culture name carried by the event, whereas the SelectedIndex setter reads
            // CurrentLanguage.
            Update(SelectedIndex, args.CultureName);
        }
        #endregion Private Method
        /// <summary>
        /// Returns true for every region without checking any state.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            return true;
        }
    }
}
