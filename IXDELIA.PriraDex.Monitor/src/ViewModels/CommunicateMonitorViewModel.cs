/*
 * Collects USB communication events into a bindable list for a monitor document, filtered by the
 * selected command kind. The event handler does not touch the list directly. It wraps each
 * accepted event in an unstarted task and queues it under a lock. A background loop started in the
 * constructor starts the queued tasks, and each task posts its Add to the WPF dispatcher. Closing
 * the document unsubscribes the handler and cancels the loop.
 */
using IXDELIA.PriraDex.Data.Usb;
using IXDELIA.PriraDex.Infrastructure.ViewModels;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Prism.Mvvm;

namespace IXDELIA.PriraDex.Monitor.ViewModels
{
    public class CommunicateMonitorViewModel : DocumentViewModel, IDocumentCloseAware
    {
        /// <summary>
        /// Rows shown by the monitor; it is changed only through dispatcher callbacks and Clear.
        /// </summary>
        public ObservableCollection<USBCommunicateEventArgs> CommArgs { get => _commArgs; set => SetProperty(ref _commArgs, value); }

        /// <summary>
        /// When false, the handler drops events outright; nothing is buffered while monitoring is
        /// off.
        /// </summary>
        public bool MonitorOn { get => _monitorOn; set => SetProperty(ref _monitorOn, value); }
        /// <summary>
        /// Compared by exact string against "Read", "Write" and "All"; any other value makes the
        /// handler drop every event.
        /// </summary>
        public string SelectedCmd { get => _selectedCmd; set => SetProperty(ref _selectedCmd, value); }

        public ICommand ClearCommand { get; }

        private ObservableCollection<USBCommunicateEventArgs> _commArgs = new ObservableCollection<USBCommunicateEventArgs>();
        private bool _monitorOn;
        private string _selectedCmd = "All";
        /// <summary>
        /// Created but not yet started tasks, waiting for the next loop pass; always accessed under
        /// _tasksLock.
        /// </summary>
        private List<Task> _tasks = new List<Task>();
        private readonly object _tasksLock = new object();
        /// <summary>
        /// Cancelled only in OnClosing; the loop checks it before each pass, so it can still run
        /// one more pass after the current delay.
        /// </summary>
        private readonly CancellationTokenSource _loopCts = new CancellationTokenSource();
        public CommunicateMonitorViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            TitleKey = "Monitor_Communicate";
            // Paired with the Unsubscribe in OnClosing; without that the aggregator would keep
            // calling this instance after close.
            _eventAggregator.GetEvent<USBCommunicateEvent>().Subscribe(CommunicateHandler);
            ClearCommand = new DelegateCommand(Clear);

            // Runs until the document closes and starts queued tasks every 100 ms. Rows
            // therefore reach the list in batches instead of one UI call per packet.
            _ = Task.Run(async () =>
            {
                //循环执行task
                while (!_loopCts.IsCancellationRequested)
                {
                    lock (_tasksLock)
                    {
                        // Starting and clearing inside the same lock means a task is never started
                        // twice, and a task added concurrently waits for the next pass rather than
                        // being lost.
                        _tasks.ForEach(d => d.Start());
                        _tasks.Clear();
                    }
                    await Task.Delay(100);
                }
            });
        }
        private void AddTask(Task task)
        {
            lock (_tasksLock)
            {
                _tasks.Add(task);
            }
        }
        /// <summary>
        /// Filters by the prefix of args.To: "0103" passes only in Read mode, "0106" only in Write
        /// mode, and everything passes in All. For example, To "0106..." with SelectedCmd "Read" is
        /// dropped.
        /// </summary>
        private void CommunicateHandler(USBCommunicateEventArgs args)
        {
            if (MonitorOn)
            {
                if (SelectedCmd == "Read") //Acknowledgement of read
                {
                    if (args.To.StartsWith("0103"))
                    {
                        AddTask(new Task(() =>
                        {
                            // InvokeAsync is not awaited, so the task ends once the add is posted;
                            // if there is no current Application the row is silently discarded.
                            Application.Current?.Dispatcher.InvokeAsync(() =>
                            {
                                CommArgs.Add(args);
                            });
                        }));
                    }
                }
                else if (SelectedCmd == "Write" && args.To.StartsWith("0106"))//Write or command response
                {
                    AddTask(new Task(() =>
                    {
                        Application.Current?.Dispatcher.InvokeAsync(() =>
                        {
                            CommArgs.Add(args);
                        });
                    }));
                }
                else if (SelectedCmd == "All")
                {
                    AddTask(new Task(() =>
                    {
                        Application.Current?.Dispatcher.InvokeAsync(() =>
                        {
                            CommArgs.Add(args);
                        });
                    }));
                }
            }
        }
        /// <summary>
        /// Rows already posted to the dispatcher but not yet run will still appear after the list
        /// is cleared.
        /// </summary>
        private void Clear()
        {
            CommArgs.Clear();
        }

        /// <summary>
        /// Returns true so the close always proceeds. Tasks still queued when the loop stops are
        /// never started.
        /// </summary>
        public bool OnClosing(IRegion region)
        {
            _eventAggregator.GetEvent<USBCommunicateEvent>().Unsubscribe(CommunicateHandler);
            _loopCts.Cancel();

            _eventAggregator.GetEvent<LocalizedEvent>().Unsubscribe(OnLocalized);
            return true;
        }
    }
}
