/*
 * Publishes StartupEvent through OpenWindowCommand the first time the command runs; later
 * executions do nothing because _startUp stays set.
 */
using IXDELIA.PriraDex.Utility.Events;
using Prism.Commands;
using Prism.Events;
using System.Windows.Input;

namespace PriraDex.ViewModels
{
    public class ShellViewModel
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Set once after the first publish and never cleared.
        /// </summary>
        private bool _startUp;

        public ICommand OpenWindowCommand { get; }

        public string Title { get; set; } = "PriraDex V4";

        public ShellViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            OpenWindowCommand = new DelegateCommand(OpenConnectWindow);
        }

        private void OpenConnectWindow()
        {
            if (!_startUp)
            {
                _eventAggregator.GetEvent<StartupEvent>().Publish();
                _startUp = true;
            }
        }
    }
}
