/*
 * Runs USBCommunicateService over a Usb whose selected device is a RecordingDevice, which hands
 * back queued reply text and records each frame written. The tests check Modbus ASCII framing: the
 * request frames, signed and unsigned reply decoding, LRC and echo checks, and IOException on bad
 * replies. A last test writes a servo configuration XML into the Configurations folder and reads
 * it through ServoConfigProvider.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Usb;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Communicate;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using PriraDex.Tests.DataUsb;
using Prism.Events;
using Xunit;

namespace PriraDex.Tests.Models
{
    public class CommunicateTests
    {
        private static (USBCommunicateService, RecordingDevice, EventAggregator) UsbLink()
        {
            // The device reaches Usb only through SelectedUsbDevice; the constructor gets null.
            var usb = new Usb(null);
            var device = new RecordingDevice();
            usb.SelectedUsbDevice = new UsbDeviceInstance(device);
            var events = new EventAggregator();
            return (new USBCommunicateService(usb, events), device, events);
        }

        [Fact]
        public async Task UsbCommandsSendModbusAsciiFramesAndReadSignedReplies()
        {
            var (service, device, events) = UsbLink();
            USBCommunicateEventArgs published = null;
            events.GetEvent<USBCommunicateEvent>().Subscribe(a => published = a);
            var command = new USBInt16Command { Address = 0x0F01 };

            // The reply bytes 01 03 02 FF FF sum to 516, whose low byte 4 negates to the LRC FC;
            // FFFF read through an Int16 command is −1.
            device.Replies.Enqueue(":010302FFFFFC\r\n");
            Assert.Equal(-1, await service.ReadAsync(command));
            // The published event carries the reply without its colon and line end as To, and the
            // request without its LRC as From.
            Assert.Equal(("010302FFFFFC", "01030F010001"), (published.To, published.From));

            // A write with function 06 is accepted when the reply repeats address 0F01 and value
            // 0020.
            device.Replies.Enqueue(":01060F010020C9\r\n");
            Assert.True(await service.WriteAsync(command, 0x20));

            device.Replies.Enqueue(":010304E001414294\r\n");
            // Range reads give each register unsigned, so E001 stays 57345 and does not go
            // negative.
            Assert.Equal(new[] { 0xE001, 0x4142 }, await service.ReadRangeAsync(0x0004, 2));

            // The first request's bytes sum to 0x15, giving LRC EB; the range read asks for two
            // registers from 0004.
            Assert.Equal(new[] { ":01030F010001EB\r\n", ":01060F010020C9\r\n", ":010300040002F6\r\n" }, device.Written);
        }

        [Theory]
        [InlineData(":010302FFFFFD\r\n")]        // LRC off by one
        [InlineData(":01030400010002F5\r\n")]    // two registers for a read of one
        [InlineData(":0183027A\r\n")]            // exception reply
        [InlineData(":010302FFF\r\n")]           // odd number of characters
        [InlineData(null)]                       // no reply
        public async Task UsbReadRefusesABrokenReply(string reply)
        {
            var (service, device, _) = UsbLink();
            if (reply == null) device.Fails = true; else device.Replies.Enqueue(reply);

            await Assert.ThrowsAsync<IOException>(() => service.ReadAsync(new USBInt32Command { Address = 1 }));
        }

        [Fact]
        public async Task UsbWriteRefusesAReplyThatIsNoEcho()
        {
            var (service, device, _) = UsbLink();
            device.Replies.Enqueue(":01060F010021C8\r\n");

            // The echo carries 0x21 against a written 0x20, and its LRC C8 is valid, so the value
            // mismatch alone makes the write fail.
            await Assert.ThrowsAsync<IOException>(() => service.WriteAsync(0x0F01u, 0x20));
        }

        [Fact]
        public void ServoConfigurationFileKeepsTheCommandsOfEveryLinkAndTheBuiltInAddresses()
        {
            // The file goes into Configurations under Methods.GetCurrentDirectory(), where the
            // provider is expected to find ED5E.xml.
            var directory = Path.Combine(Methods.GetCurrentDirectory(), "Configurations");
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "ED5E.xml"),
                "<ServoConfig xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><ServoSeries>ED5E</ServoSeries>" +
                "<MotorConfiguration><AddressOffset>256</AddressOffset><Count>2</Count></MotorConfiguration><Commands>" +
                "<ServoCommand xsi:type=\"SerialInt16Command\"><Key>Sampling_ReturnDataCount</Key><Address>4096</Address></ServoCommand>" +
                "<ServoCommand xsi:type=\"USBInt32Command\"><Key>Sampling_ReturnDataCount</Key><Address>20</Address></ServoCommand>" +
                "</Commands></ServoConfig>");

            // Key 5_1_256 resolves to the ED5E file written here; 104_1_1 has no file and gives no
            // commands and a motor count of 1.
            var config = new ServoConfigProvider().GetServoConfiguration("5_1_256");
            var none = new ServoConfigProvider().GetServoConfiguration("104_1_1");

            Assert.Equal(ServoSeries.ED5E, config.ServoSeries);
            Assert.Equal((256u, 2u), (config.MotorConfiguration.AddressOffset, config.MotorConfiguration.Count));
            // Commands keep their xsi:type, so the serial and USB entries sharing one key are both
            // kept in file order, and the OldServoCommands address 2071 does not come from the
            // file.
            Assert.Equal(4096, ((SerialInt16Command)config.Commands[0]).Address);
            Assert.IsType<USBInt32Command>(config.Commands[1]);
            Assert.Equal(2071u, config.OldServoCommands.Alarm_CurrentAlarmCommand.Address);
            Assert.Empty(none.Commands);
            Assert.Equal(1u, none.MotorConfiguration.Count);
        }
    }
}
