/*
 * Wraps one LibUsbDotNet device as an ICommunication channel over bulk endpoint 1. Setting
 * AccessMode opens the reader, the writer or both on that endpoint. Before each transfer, Read and
 * Write check the mode, a 1024-byte limit and the endpoint, then use a 2000 ms timeout and return
 * -1 on any USB error code. Close releases the device and drops its references, after which Open,
 * IsOpen and Close throw IOException.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace IXDELIA.PriraDex.Data.Usb
{
    /// <summary>
    /// 该类定义了一个Devcie
    /// </summary>
    public class UsbDeviceInstance:ICommunication, IDisposable
    {
        public const int TimeOut = 2000; //USB连接异常的 响应时间

        public  UsbDevice MDevice;

        private FileAccess _mAccessMode;

        public UsbEndpointWriter MWriter;

        public UsbEndpointReader MReader;

        public const int Retries = 3;//Write and Read 每次尝试次数

        /// <summary>
        /// The constructor runs the AccessMode setter, so endpoints are opened immediately. A null
        /// device leaves both endpoints null instead of throwing.
        /// </summary>
        public UsbDeviceInstance(UsbDevice device, FileAccess accessMode = FileAccess.ReadWrite)
        {
            MDevice = device;
            AccessMode = accessMode;
        }

        public FileAccess AccessMode
        {
            get => _mAccessMode;
            //判断accessMode是否是定义在System.IO中的FileAccess中
            set
            {
                // An undefined enum value throws InvalidEnumArgumentException out of the setter. A
                // missing device raises TargetException, which is caught; both endpoints become
                // null and the stored mode keeps its previous value.
                try
                {
                if (!Enum.IsDefined(typeof(FileAccess), value))
                {
                    throw new InvalidEnumArgumentException(
                        "AccessMode", (int)value, typeof(FileAccess));
                }

                if (MDevice == null)
                {
                    throw new TargetException("设备未初始化");
                }
                _mAccessMode = value;
                // Endpoints the mode does not need are set to null, so switching from ReadWrite to
                // Read drops the writer reference.
                switch (_mAccessMode)
                {
                    case FileAccess.Read:
                        MReader = MDevice.OpenEndpointReader(ReadEndpointID.Ep01);
                        MWriter = null;
                        break;
                    case FileAccess.Write:
                        MReader = null;
                        MWriter = MDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
                        break;
                    case FileAccess.ReadWrite:
                        MReader = MDevice.OpenEndpointReader(ReadEndpointID.Ep01);
                        MWriter = MDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                }
            catch(TargetException)
                {
                MReader = null;
                MWriter = null;
            }
            }
        }

        /// <summary>
        /// This is the largest count Read and Write accept; a larger count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static int MaxBufferLength { get; } =1024;

        /// <summary>
        /// Description and Id read the device info, so they throw NullReferenceException once Close
        /// has cleared MDevice.
        /// </summary>
        public string Description => MDevice.Info.ProductString;

        public string Id => MDevice.Info.SerialString;

        public void Close()
        {
            if (MDevice == null)
            {
                throw new IOException("设备未初始化");
            }
            // MDevice is null after this, so a second Close, Open or IsOpen throws IOException.
            MDevice.Close();
            MDevice = null;
            MWriter = null;
            MReader = null;

        }

        public void Dispose()
        {
            // Unlike Close, Dispose keeps the references and does not throw when no device is set.
            MDevice?.Close();
        }

        public bool IsOpen()
        {
            if (MDevice == null)
            {
                throw new IOException("设备未初始化");
            }
            return MDevice.IsOpen;
        }


        public void Open()
        {
            if (MDevice == null)
            {
                throw new IOException("设备未初始化");
            }
            MDevice.Open();
        }
        /// <summary>
        /// 读写错误返回-1
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public int Read(byte[] buffer, int count)
        {
            // Only the Write-only mode is refused here; the byte limit and the reader are checked
            // next, before any transfer.
            if (_mAccessMode == FileAccess.Write)
            {
                throw new UnauthorizedAccessException("没有读取权限");
            }
            if (count > MaxBufferLength)
            {
                throw new ArgumentOutOfRangeException(
                    $"要读取的字节数超过最大长度{MaxBufferLength}");
            }
            if (MReader == null)
            {
                throw new IOException("读取端口未初始化");
            }
            // count is reused as the out parameter, so on success it holds the bytes actually
            // read, which can be fewer than requested.
            ErrorCode result = MReader.Read(buffer, 0, count, TimeOut, out count);
            if (result != ErrorCode.None)
            {
                return -1;
            }
            return count;
        }

    public int Write(byte[] buffer, int count)
        {
            if (_mAccessMode == FileAccess.Read)
            {
                throw new UnauthorizedAccessException("没有写入权限");
            }
            if (count > MaxBufferLength)
            {
                throw new ArgumentOutOfRangeException(
                    $"要写入的字节数超过最大长度{MaxBufferLength}");
            }
            if (MWriter == null)
            {
                throw new IOException("写入端口未初始化");
            }
            // As in Read, the returned count is the number of bytes actually sent, and any error
            // code other than None becomes -1.
            ErrorCode result = MWriter.Write(buffer, 0, count, TimeOut, out count);
            if (result != ErrorCode.None)
            {
                return -1;
            }
            return count;
        }

    }
}
