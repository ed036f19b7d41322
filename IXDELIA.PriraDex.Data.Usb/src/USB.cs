/*
 * Finds the first WinUSB device whose name contains "Generic Bulk Device", claims it and exchanges
 * Modbus ASCII frames with it. The constructor calls FindAll, which fills the device list and sets
 * SelectedUsbDevice. ReadExecuteByUsb and WriteExecuteByUsb build a frame through ModBus and pass
 * it to SyncTaskReadWriteByUsb, which serialises all transfers on one lock, writes the frame and
 * reads one reply. Close coordinates with an in-flight transfer through the Closing and CanClose
 * flags before releasing the device.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.Main;
using NLog;
using Prism.Events;

namespace IXDELIA.PriraDex.Data.Usb
{
    public class Usb
    {
        private readonly IEventAggregator _eventAggregator;

        private bool _closing;

        public UsbDeviceInstance SelectedUsbDevice;//所选定的usb设备

        public ObservableCollection<UsbRegistry> UsbDevicesList ;


        public static Dispatcher Dispatcher;

        private bool _canClose = true;

        private Logger _logger = LogManager.GetCurrentClassLogger();
        #region PrivateObject
        private object _closeLock = new object();
        /// <summary>
        /// _object is the lock that allows only one write-and-read exchange with the device at a
        /// time.
        /// </summary>
        private object _object = new object();
        #endregion
        #region Property

        /// <summary>
        /// Closing asks transfers that have not started to return null. CanClose is false while a
        /// transfer is using the device. The setters take _closeLock, but the getters read the
        /// fields without it.
        /// </summary>
        private bool Closing
        {
            get { return _closing; }
            set
            {
                lock (_closeLock)
                {
                    _closing = value;
                }
            }
        }
        private bool CanClose
        {
            get { return _canClose; }
            set
            {
                lock (_closeLock)
                {
                    _canClose = value;
                }
            }
        }
        #endregion

        #region ctor

        /// <summary>
        /// Field initialisers run before the constructor body, so the notifier is opened whenever a
        /// Usb is created.
        /// </summary>
        public IDeviceNotifier DeviceNotifier = LibUsbDotNet.DeviceNotify.DeviceNotifier.OpenDeviceNotifier();


        public Usb(IEventAggregator eventAggregator)
        {
            // Get the Event Aggregrator for publish-subscribe
            _eventAggregator = eventAggregator;
            // Device discovery and claiming happen here, so constructing a Usb opens the device as
            // a side effect.
            UsbDevicesList = FindAll();

        }
        #endregion

        /// <summary>
        /// If no matching device was found, SelectedUsbDevice wraps a null device, and its IsOpen
        /// throws IOException.
        /// </summary>
        public bool IsOpen => SelectedUsbDevice != null && SelectedUsbDevice.IsOpen();

        public static int MaxBufferLength { get; } = 1024;

        #region Public methods

        public void Close()
        {
            // Raising Closing first makes any transfer that takes the lock afterwards return null.
            // The loop then polls every 5 ms until the running transfer resets CanClose in its
            // finally block.
            Closing = true;
            while (!CanClose)
            {
                Thread.Sleep(5);
            }

            try
            {

                if (SelectedUsbDevice?.IsOpen() ?? false)
                {
                    SelectedUsbDevice?.Close();
                }
                // After this, later transfers fail inside SyncTaskReadWriteByUsb and return null
                // until FindAll runs again.
                SelectedUsbDevice = null;
                UsbDevicesList.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Closing is reset even when closing fails, so later transfers are not all turned
                // into null results.
                Closing = false;
            }
        }

        public void Dispose()
        {
            Close();
        }
        public void Open()
        {
            try
            {
                // Only reopens the already selected device. Errors, including the IOException
                // raised for a missing device, are printed and swallowed.
                SelectedUsbDevice?.Open();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }
        public async Task<string> ReadExecuteByUsb(string inputCmdAddr, int nCount = 1)
        {
            string sRValue = null;
            try
            {
                if (inputCmdAddr == null) throw new ArgumentNullException("inputCmdAddr");
                // Builds the read frame from "01", "03", the address text and the register count
                // as four hex characters, wrapped in ':', the LRC and CR LF. Address "1000" with
                // count 2 becomes ":010310000002EA" followed by CR LF.
                byte[] command = ModBus.CmdJointByAddr(Encoding.Default.GetBytes("03"), Encoding.Default.GetBytes(inputCmdAddr), (uint)nCount, null);
                byte[] writePart = ModBus.ConvertStringToAsciiByteArray(Encoding.Default.GetString(command));
                var lrc = ModBus.GetLrc(writePart);
                var tempData = ModBus.JoinBytes(ModBus.Stx, writePart, lrc, ModBus.Crlf);

                // The method contains no await, so it runs synchronously on the caller's thread
                // and returns an already completed task.
                sRValue = SyncTaskReadWriteByUsb(tempData, nCount);
            }
            catch (Exception e)
            {
                _logger.Error("Exception occur in ReadExecuteByUsb:" + e.Message);              
            }
            finally
            {
                // A null result covers every failure: a null address, a failed transfer, or a
                // close in progress. A successful reply is returned as raw text without parsing.
                if (sRValue == null)
                    _logger.Error("Fail to Read Data:" + inputCmdAddr);

            }

            return sRValue;
        }

        //单线程工作
        public string SyncTaskReadWriteByUsb(byte[] cmdArray, int nCount)
        {
           string outPut = null;
            bool isGetLock = false;
            // Waits for the transfer lock in 500 ms slices, logging each miss and retrying without
            // limit, so the call returns only after it gets the lock.
            while (true)
            {
                Monitor.TryEnter(_object, 500, ref isGetLock);
                if (isGetLock)
                {
                    Stopwatch sw;
                    sw = Stopwatch.StartNew();
                    sw.Start();
                    try
                    {
                        // Returning here still runs the finally block, which resets CanClose and
                        // releases the lock.
                        if (_closing) return null;
                        // From here until the finally block, Close waits instead of closing the
                        // device under this transfer.
                        CanClose = false;
                        var rResult = SelectedUsbDevice.Write(cmdArray, cmdArray.Length);
                        // A short write is retried up to three more times. Only a negative final
                        // result aborts, so a short positive count still goes on to the read.
                        if (rResult != cmdArray.Length)
                        {
                            var count = 0;
                            do
                            {
                                rResult = SelectedUsbDevice.Write(cmdArray, cmdArray.Length);
                                ++count;

                            } while (count < 3 && rResult != cmdArray.Length);

                            if (rResult < 0) throw new Exception("Write zero byte");
                        }
                        // The 528-byte reply buffer stays within the 1024-byte limit of
                        // UsbDeviceInstance.Read. One read is taken as the whole reply, and a -1
                        // result is retried up to three more times.
                        var dataResult = new byte[528];
                        rResult = SelectedUsbDevice.Read(dataResult, 528);
                        if (rResult < 0)
                        {
                            var count = 0;
                            do
                            {
                                rResult = SelectedUsbDevice.Read(dataResult, 528);
                                ++count;

                            } while (count < 3 && rResult < 0);

                            if (rResult < 0) throw new Exception("Read  zero byte!");

                        }
                        // Only the bytes actually received are decoded, using the system default
                        // code page.
                        outPut = Encoding.Default.GetString(dataResult, 0, rResult);
                    }
                    catch (Exception e)
                    {
                        // Any exception, such as missing endpoints when no device was found, is
                        // logged and turns the result into null.
                        _logger.Info("Excption Occur when read write IO ,Exception Message:" + e.Message);
                        outPut = null;
                    }
                    finally
                    {
                        CanClose = true;
                        Monitor.Exit(_object);//释放同步锁
                        sw.Stop();
                        // Exchanges slower than 100 ms are logged with the frame text and the
                        // paged memory in MB.
                        if (sw.ElapsedMilliseconds > 100)
                        {
                            _logger.Info($"{Encoding.ASCII.GetString(cmdArray)},cost:{sw.ElapsedMilliseconds} ms,Memory:{Process.GetCurrentProcess().PagedMemorySize64 / 1024 / 1024} MB!");
                        }
                        
                    }
                    break;
                }
                else
                {
                    _logger.Info( $"{Thread.CurrentThread.ManagedThreadId}没有拿到同步锁!{Encoding.Default.GetString(cmdArray)}");
                }
            }

            return outPut;
        }
        public async Task<string> WriteExecuteByUsb(string inputCmdAddr, int nCount, string data)
        {
            string sRValue = null;

            try
            {
                // The "06" code makes CmdJointByAddr use the data text, left-padded to four
                // characters, as the value, and nCount does not enter the frame. For address
                // "2000" and data "1", the content is "010620000001".
                byte[] command = ModBus.CmdJointByAddr(Encoding.Default.GetBytes("06"), Encoding.Default.GetBytes(inputCmdAddr), (uint)nCount, Encoding.Default.GetBytes(data));
                byte[] writePart = ModBus.ConvertStringToAsciiByteArray(Encoding.Default.GetString(command));
                var lrc = ModBus.GetLrc(writePart);
                var tempData = ModBus.JoinBytes(ModBus.Stx, writePart, lrc, ModBus.Crlf);
                sRValue = SyncTaskReadWriteByUsb(tempData, nCount);
            }
            catch { }
            finally { }
            // Exceptions are swallowed without logging, so a null result carries no detail about
            // the failure.
            return sRValue;
        }
        public ObservableCollection<UsbRegistry> FindAll()
        {
            ObservableCollection<UsbRegistry> usbDevicesList = new ObservableCollection<UsbRegistry>();

            // Collects all WinUSB registrations, skipping null entries.
            foreach (UsbRegistry usbRegistry in UsbDevice.AllWinUsbDevices)
            {

                if (usbRegistry != null)
                {
                    usbDevicesList.Add(usbRegistry);
                }

            }
            UsbDevice device = null;
            //USB WinUSB
            foreach (UsbRegistry usbRegistry in usbDevicesList)
            {
                // Only the first registration whose full name contains "Generic Bulk Device" is
                // opened. If none matches, device stays null.
                if (usbRegistry.FullName.Contains("Generic Bulk Device"))
                {
                    var result = usbRegistry.Open(out device);
                    break;
                }
            }
            var usbInterface = device as IUsbDevice;
            // SelectedUsbDevice is replaced even when no device was found; in that case it wraps
            // null and its endpoints stay unset.
            SelectedUsbDevice = new UsbDeviceInstance(device);
            if (usbInterface != null)
            {
                // Selecting configuration 1 and claiming interface 0 happen only for devices
                // exposing IUsbDevice.
                usbInterface.SetConfiguration(1);
                usbInterface.ClaimInterface(0);
            }
            return usbDevicesList;
        }

        #endregion








    }
}
