using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using Xceed.Wpf.AvalonDock.Layout;

namespace IXDELIA.PriraDex.Business.MainWindow.Models
{
    /// <summary>
    /// The panels open in the main window's document area. A panel taken out of Panels leaves the
    /// docking layout; one closed by the user in the layout is closed through Events.ClosePanel.
    /// </summary>
    public class PanelsModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The views that work the servo on their own while open: the manual parameters tuning
        /// panel, and the jog, static inertia detection and phase origin search dialogs. Known by
        /// name, as their types need WPF.
        /// </summary>
        private static readonly string[] ManualTurningViews =
        {
            "IXDELIA.PriraDex.Business.ManualParametersTuning.Views.MainPanel",
            "IXDELIA.PriraDex.Business.Jog.Views.MainDialog",
            "IXDELIA.PriraDex.Business.AdvancedOperation.Views.StaticInertiaDetectionDialog",
            "IXDELIA.PriraDex.Business.AdvancedOperation.Views.SearchPhaseOriginDialog"
        };

        public PanelsModel()
        {
            Panels.CollectionChanged += Panels_CollectionChanged;
        }

        public ObservableCollection<PanelDocument> Panels { get; } = new ObservableCollection<PanelDocument>();

        /// <summary>
        /// The document area of the Panels view, set once the view is made.
        /// </summary>
        public LayoutDocumentPaneGroup LayoutDocumentPaneGroup { get; set; }

        /// <summary>
        /// Opens a panel of the view type as the active document. The view's IPanel view model gets
        /// the panel's hash code, may keep the panel open (PreviewClose) and hears when it is
        /// activated; a view that takes a motor gets it.
        /// </summary>
        public void AddPanel<TView>(string title, BitmapImage image = null, Motor motor = null, string savedLinesData = null)
            where TView : FrameworkElement
        {
            if (!CheckManualTurningPanel(typeof(TView)))
            {
                return;
            }

            try
            {
                var view = (TView)Activator.CreateInstance(typeof(TView));
                var viewModel = view.DataContext as IPanel;
                var panel = new PanelDocument { Content = view, Motor = motor, HashCode = view.GetHashCode() };
                if (viewModel != null)
                {
                    viewModel.HashCode = panel.HashCode;
                }
                (view as IMultiAxisPanelView)?.SetMotor(motor);

                var document = new LayoutDocument
                {
                    // A saved lines viewer names the file it shows.
                    Title = savedLinesData == null ? title : $"{title} - {Path.GetFileName(savedLinesData)}",
                    IconSource = image,
                    Content = view
                };
                document.IsActiveChanged += (sender, e) => viewModel?.OnIsActiveChanged(document.IsActive);
                document.Closing += (sender, e) => e.Cancel = viewModel != null && !viewModel.PreviewClose();
                document.Closed += (sender, e) => Global.Shared.Events.ClosePanel(this,
                    new PanelDescription { ViewType = typeof(TView), Motor = motor, HashCode = panel.HashCode });
                panel.Document = document;

                Panels.Add(panel);
                LayoutDocumentPaneGroup?.Children.OfType<LayoutDocumentPane>().FirstOrDefault()?.Children.Add(document);
                document.IsActive = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Open panel {typeof(TView)} failed.");
            }
        }

        /// <summary>
        /// Only one view that works the servo on its own may be open: while a panel of one is open,
        /// such a view of the given type is refused (false) and the open panel is brought to the
        /// front. Any other view may open.
        /// </summary>
        public bool CheckManualTurningPanel(Type type)
        {
            if (!ManualTurningViews.Contains(type?.FullName))
            {
                return true;
            }

            var open = Panels.FirstOrDefault(p => ManualTurningViews.Contains(p.Content?.GetType().FullName));
            if (open == null)
            {
                return true;
            }

            if (open.Document != null)
            {
                open.Document.IsActive = true;
            }
            return false;
        }

        private void Panels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems == null || LayoutDocumentPaneGroup == null)
            {
                return;
            }

            foreach (PanelDocument panel in e.OldItems)
            {
                foreach (var pane in LayoutDocumentPaneGroup.Children.OfType<LayoutDocumentPane>())
                {
                    pane.Children.Remove(panel.Document);
                }
            }
        }
    }
}
