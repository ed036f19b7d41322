/*
 * Builds page views from the PageTypes list whenever it is set, moves an index through them with
 * Previous and Next, and recomputes the buttons from that index on every move. Confirm and Cancel
 * first run each page view model's preview step, then raise the control's own event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using NLog;

namespace IXDELIA.PriraDex.Business.Toolkit.UserControls.Wizard
{
    /// <summary>
    /// Shows one page at a time out of <see cref="PageTypes"/>. Each page is created once, gets its
    /// motor through <see cref="IMultiAxisPanelView"/>, and is disposed when the pages are replaced
    /// or the wizard is cancelled. Confirm awaits every page's view model in order.
    /// </summary>
    public partial class WizardControl : UserControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The default is null. Any new value, including null, goes through OnPageTypesChanged to
        /// rebuild the pages.
        /// </summary>
        public static readonly DependencyProperty PageTypesProperty =
            DependencyProperty.Register(nameof(PageTypes), typeof(List<WizardPageType>), typeof(WizardControl),
                new PropertyMetadata(null, OnPageTypesChanged));

        private readonly List<FrameworkElement> _pages = new List<FrameworkElement>();
        /// <summary>
        /// Index of the shown page. Only ShowPage writes it, and the button states keep clicks from
        /// moving it past the pages.
        /// </summary>
        private int _index;

        public WizardControl()
        {
            InitializeComponent();
            // With no pages yet, this shows nothing and disables every button.
            ShowPage(0);
        }

        public event EventHandler OnCancel;

        public event EventHandler OnConfirm;

        public List<WizardPageType> PageTypes
        {
            get => (List<WizardPageType>)GetValue(PageTypesProperty);
            set => SetValue(PageTypesProperty, value);
        }

        private static void OnPageTypesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WizardControl)d).CreatePages(e.NewValue as List<WizardPageType>);
        }

        private void CreatePages(IEnumerable<WizardPageType> pageTypes)
        {
            // Old pages are disposed before new ones are made, so a second assignment does not
            // leave the first set undisposed.
            DisposePages();
            foreach (var pageType in pageTypes ?? Enumerable.Empty<WizardPageType>())
            {
                // The type needs a public parameterless constructor and must derive from
                // FrameworkElement, or this throws.
                var page = (FrameworkElement)Activator.CreateInstance(pageType.Type);
                (page as IMultiAxisPanelView)?.SetMotor(pageType.Motor);
                _pages.Add(page);
            }

            ShowPage(0);
        }

        private void DisposePages()
        {
            foreach (var page in _pages)
            {
                (page as IDisposable)?.Dispose();
            }

            _pages.Clear();
            PageContainer.Content = null;
        }

        private void ShowPage(int index)
        {
            _index = index;
            PageContainer.Content = index < _pages.Count ? _pages[index] : null;
            PreviousButton.IsEnabled = index > 0;
            // With three pages, index 0 enables only Next, and index 2 enables Previous and
            // Confirm.
            NextButton.IsEnabled = index < _pages.Count - 1;
            // Confirm is offered on the last page only, so every page has been seen.
            ConfirmButton.IsEnabled = _pages.Count > 0 && index == _pages.Count - 1;
        }

        private IEnumerable<IWizardPageViewModel> PageViewModels =>
            _pages.Select(p => p.DataContext).OfType<IWizardPageViewModel>();

        private void PreviousButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowPage(_index - 1);
        }

        private void NextButton_OnClick(object sender, RoutedEventArgs e)
        {
            ShowPage(_index + 1);
        }

        private async void ConfirmButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Disabling the whole control blocks further clicks and page moves while the view
            // models are awaited.
            IsEnabled = false;
            try
            {
                // ToList snapshots the view models, so a page change during an await cannot break
                // the loop. The first one that throws stops the rest from running.
                foreach (var viewModel in PageViewModels.ToList())
                {
                    await viewModel.PreviewConfirmAsync();
                }
            }
            catch (Exception ex)
            {
                // The page has already told the user; the wizard stays open.
                Logger.Error(ex, "A wizard page failed to confirm.");
                return;
            }
            finally
            {
                IsEnabled = true;
            }

            // Reached only when every view model confirmed without throwing.
            OnConfirm?.Invoke(this, EventArgs.Empty);
        }

        private async void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var viewModel in PageViewModels.ToList())
                {
                    await viewModel.PreviewCancelAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "A wizard page failed to cancel.");
            }

            // Raised before the pages are disposed, so handlers can still read them. A failed
            // cancel does not stop it.
            OnCancel?.Invoke(this, EventArgs.Empty);
            // Leaves the wizard empty until PageTypes gets a new value; ShowPage then resets the
            // buttons.
            DisposePages();
            ShowPage(0);
        }
    }
}
