/*
 * Loads a saved-lines data file into a document view. The open command lets the user pick a file
 * and checks it, then asks the region manager to navigate to a new SavedLinesViewerPanel in the
 * content region, passing the file path as a parameter. Prism calls OnNavigatedTo on the new view
 * model, which reads that path, shows it as the tooltip and deserializes the file into the model.
 * The model is then centered, localized and its property grid refreshed, and it is localized again
 * on each language change until the document closes.
 */
using Microsoft.Win32;
using NLog;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Regions;
using IXDELIA.Controls.XamlIcon;
using IXDELIA.PriraDex.Infrastructure.Models;
using IXDELIA.PriraDex.Infrastructure.ToolKit.Extensions;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using System;
using System.Windows.Input;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer
{
    public class SavedLinesViewerViewModel : DocumentViewModel, INavigationAware, IDocumentViewModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The view binds to this request through InteractionRequest, so raising it shows a
        /// notification when a chosen file fails the check.
        /// </summary>
        private readonly InteractionRequest<Notification> _interactionRequest = new InteractionRequest<Notification>();
        private ILocalizationManager _localizationManager;
        private IRegionManager _regionManager;
        /// <summary>
        /// Set only after a successful load, so a non-empty value means this instance already holds
        /// a file.
        /// </summary>
        private string _currentopenFileName;
        private string _tooltip;

        public SavedLinesViewerViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _localizationManager = containerProvider.Resolve<ILocalizationManager>();
            _regionManager = _containerProvider.Resolve<IRegionManager>();

            TitleKey = "SavedCurveFile";
            Icon = XamlEnum.ClosedCaption;
            Model = new SavedLinesViewerModel();
            OpenDataCommand = new RelayCommand(OpenDataCommand_OnExecute);
            EraseCommand = new RelayCommand(EraseCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);
        }

        private void OpenSavedLinesData(string fileName)
        {
            try
            {
                // Once a file is loaded, later calls are ignored, so one view model never swaps
                // its data.
                if (!string.IsNullOrEmpty(_currentopenFileName))
                {
                    return;
                }
                // Centering, localizing and the property grid update run only after
                // deserialization succeeds. On any exception the name stays unset, so this
                // instance can still load a file later.
                Model.SavedLines = fileName.DeserializeXmlFileToObject<SavedLines>();
                Model.Center();
                Model.OnLocalize();
                Model.UpdatePropertyGridProperties();
                _currentopenFileName = fileName;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to open saved lines data file.");
            }
        }

        /// <summary>
        /// Keeps model text and property grid labels in step with the current language.
        /// </summary>
        protected override void OnLocalized(LocalizedEventArgs args)
        {
            base.OnLocalized(args);
            Model.OnLocalize();
            Model.UpdatePropertyGridProperties();
        }

        public SavedLinesViewerModel Model { get; }

        public ICommand CenterCommand { get; }

        public ICommand EraseCommand { get; }

        public ICommand OpenDataCommand { get; }

        public string TitleKey { get; set; }

        public string Tooltip
        {
            get => _tooltip;
            set => SetProperty(ref _tooltip, value);
        }

        public XamlEnum Icon { get; set; }

        public InteractionRequest<Notification> InteractionRequest => _interactionRequest;

        private void OpenDataCommand_OnExecute()
        {
            OpenFileDialog openFileDialogw = new OpenFileDialog
            {
                Filter = "Data Files|*.esvos;*.esvmp|All Files|*.*"
            };

            if (openFileDialogw.ShowDialog() == true)
            {
                // A file that fails the check stops here with a localized message and no
                // navigation.
                if (!openFileDialogw.FileName.JudgeIfAvaliableSavedLinesData())
                {
                    _interactionRequest.Raise(new Notification
                    {
                        Title = _localizationManager.GetString(TitleKey),
                        Content = _localizationManager.GetString("NotAValidSavedLinesDataFile")
                    });
                    return;
                }

                NavigationParameter parameter = new NavigationParameter
                {
                    RegionName = "ContentRegion",
                    TargetType = typeof(SavedLinesViewerPanel),
                    Parameters = new NavigationParameters
                    {
                        {"SavedCurveFilePath", openFileDialogw.FileName}
                    }
                };

                // The view is addressed by the panel type's name, so the region must know it under
                // that name.
                _regionManager.RequestNavigate(parameter.RegionName, parameter.TargetType.Name, parameter.Parameters);
            }
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Navigation without the path parameter, or with a null context, leaves the document
            // empty.
            if (navigationContext?.Parameters["SavedCurveFilePath"] == null)
            {
                return;
            }

            string curveSavedDataFile = navigationContext.Parameters["SavedCurveFilePath"].ToString();
            Tooltip = curveSavedDataFile;
            OpenSavedLinesData(curveSavedDataFile);
        }

        /// <summary>
        /// Returning false makes Prism create a new view for every navigation instead of reusing
        /// this one, so each opened file gets its own document.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => false;

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Stops localization updates and turns off the model's cursor; returning true lets the
        /// region close the document.
        /// </summary>
        public override bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            Model.UseCursor = false;

            return true;
        }

        private void EraseCommand_OnExecute()
        {
            Model.Erase();
        }

        private void CenterCommand_OnExecute(object e)
        {
            Model.Center();
        }
    }
}
