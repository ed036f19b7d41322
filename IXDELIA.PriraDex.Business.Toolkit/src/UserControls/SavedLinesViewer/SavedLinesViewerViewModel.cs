/*
 * View model for a panel that shows saved plot lines. The open command picks a file, checks it and
 * raises an open-panel request with its name. The handler subscribed in the constructor reads the
 * XML into Model.SavedLines, then centres the view. Each instance loads at most one file. A failed
 * load is logged and reported, and the instance stays free to load again. Erase and Center pass
 * straight to the model. Dispose must run to remove the event subscription.
 */
using System;
using System.Windows.Input;

using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using static IXDELIA.PriraDex.Global.Shared.Events;
using Microsoft.Win32;
using NLog;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Business.Toolkit.Properties;
namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer
{
    public class SavedLinesViewerViewModel : IPanel
    {
        public SavedLinesViewerViewModel()
        {
            Model = new SavedLinesViewerModel();
            OpenDataCommand = new RelayCommand(OpenDataCommand_OnExecute);
            EraseCommand = new RelayCommand(EraseCommand_OnExecute);
            CenterCommand = new RelayCommand(CenterCommand_OnExecute);
            Events.OpenSavedLinesDataEvent += Ui_OpenSavedLinesDataEvent;
        }
        /// <summary>
        /// Set only after a load succeeds. Once it is non-empty, this instance ignores any further
        /// open events.
        /// </summary>
        private string _currentopenFileName;
        private void Ui_OpenSavedLinesDataEvent(object sender, string e)
        {
            try
            {
                // Every subscribed panel receives each open event. Panels that already show a file
                // return here, so only one that has not loaded yet takes the new file.
                if (!String.IsNullOrEmpty(_currentopenFileName))
                {
                    return;
                }
                Model.SavedLines = Methods.DeserializeXmlFileToObject<SavedLines>(e);
                Model.Center();
                // The name is stored last. If reading or centring throws, it stays empty and a
                // later event can still load a file.
                _currentopenFileName = e;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to open saved lines data file.");
                MessageBoxHelper.ShowMessageBox(
                   WarningLevel.Error,
                   Resources.NotAValidSavedLinesDataFile,
                   Resources.OfflineData
                   );
            }

        }
        public int HashCode { get; set; }
        public SavedLinesViewerModel Model { get; }
        public ICommand CenterCommand { get; }
        public ICommand EraseCommand { get; }
        public ICommand OpenDataCommand { get; }

        public void Dispose()
        {
            // Without this, the event keeps a reference to this instance, and the handler keeps
            // running after the panel is closed.
            Events.OpenSavedLinesDataEvent -= Ui_OpenSavedLinesDataEvent;
        }

        public void OnRender()
        {
            //Do Nothing
        }

        public void OnLoaded(Motor motor = null)
        {
            //Do Nothing
        }
        public bool PreviewClose()
        {
            return true;
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private void OpenDataCommand_OnExecute()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "Data Files|*.esv3os;*.esv3mp|All Files|*.*",
            };
            var result = openFileDialog.ShowDialog();
            if (result.HasValue && result == true)
            {
                // Files that fail this check are rejected before any panel is asked to open them.
                // They get the same message as a file that fails to read.
                if (ToolkitMethods.JudgeIfAvaliableSavedLinesData(openFileDialog.FileName) == false)
                {
                    MessageBoxHelper.ShowMessageBox(
                       WarningLevel.Error,
                       Resources.NotAValidSavedLinesDataFile,
                       Resources.OfflineData
                       );
                    return;
                }
                // The file is not read here. Only its name is passed on as a request to open a
                // saved-lines panel.
                Events.OpenSavedLinesPanel(this, openFileDialog.FileName);
            }
        }

        private void EraseCommand_OnExecute()
        {
            Model.Erase();
        }

        private void CenterCommand_OnExecute()
        {
            Model.Center();
        }

        public void OnIsActiveChanged(bool isActive)
        {
            //Do Nothing
        }
    }
}
