/*
 * Builds and checks Modbus ASCII frames, where every field travels as uppercase hex characters and
 * a frame is a ':' start byte, the content, a two-character LRC and CR LF. CmdJointByAddr
 * assembles the content for a single read or write command. GetMessages turns a data buffer into
 * one write frame per byte, then adds a frame carrying a CRC-16 of the data. JoinBytes
 * concatenates loose bytes and byte arrays into the final frame. The conversion helpers move
 * between numbers, hex text and raw bytes, and both checksums expect their input already in
 * hex-character form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace IXDELIA.PriraDex.Data.Usb
{
    public static class ModBus
    {
        public const byte Stx = 0x3A;
        public static readonly byte[] Crlf = {0x0D, 0x0A};
        /// <summary>
        /// Field values are kept as ASCII digits, so Adr is the text "01", Cmd is "06" and
        /// WriteDataCmd is "10".
        /// </summary>
        private static readonly byte[] Adr = {0x30, 0x31};
        private static readonly byte[] Cmd = {0x30, 0x36};
        private static readonly byte[] WriteDataCmd = {0x31, 0x30};

        /// <summary>
        /// With a content length of 1, GetMessages builds one frame per data byte, and any length
        /// modulo 1 leaves no remainder.
        /// </summary>
        private const uint ContentLength = 1;
        /// <summary>
        /// These addresses are written as hex text by ConvertNumberToByteArray: 5056 becomes "13C0"
        /// and 12289 becomes "3001".
        /// </summary>
        private const int StartAddress = 5056;
        private const int CrcAddress = 12289;
        //NC地址简易访问

        public static byte[] CmdJointByAddr(byte[] writeOrRead, byte[] addr,uint count,byte[] data)
        {
            //输入:前两个代表寄存器的符号 写还有读
            //  :后两个代表具体的地址
            try
            {
                // The second character of the function code chooses the layout. '6' (0x36, as in
                // "06") appends the data text left-padded with '0' to four characters. Any other
                // code, such as "03", appends the count in hex, padded the same way. For example,
                // "03" with "1000" and count 2 gives "010310000002".
                byte[] allJoint;
                if (writeOrRead[1]==0x36)
                {
                    allJoint = JoinBytes(
                    Adr,
                    writeOrRead,
                    addr, 
                    AddZeroAheadToBytes(data, 4));
                }
                else
                { 
                    allJoint = JoinBytes(
                        Adr,
                        writeOrRead,
                        addr,
                        AddZeroAheadToBytes(ConvertNumberToByteArray(count), 4));
                }
                     
                return allJoint;
            }
            catch (Exception ex)
            {
                // Any failure, such as null data for a "06" command, is printed and becomes a null
                // result, which callers must handle.
                Console.WriteLine(ex.Message);
                return null;
            }

        }
        /// <summary>
        /// 10进制转换为字符串 指定16进制
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private static string Dec2HexString(uint number)
        {
            // Splits the value into two hex digits and maps 10..15 to 'A'..'F' through character
            // code 65. For 171, t is 10 and r is 11, giving "AB". Only values below 256 fit in two
            // digits.
            string outPut;
            uint t = number / 16;
            uint r = number % 16;
            if (t <= 9)
            {
                outPut = t.ToString();
            }
            else
            {
                outPut = Convert.ToChar(t - 10 + 65).ToString();
            }
            if (r <= 9)
            {
                outPut += r.ToString();
            }
            else
            {
                outPut += Convert.ToChar(r - 10 + 65).ToString();
            }
            return outPut;
        }

        /// <summary>
        /// This is a lazy iterator, so frames are built only as the caller enumerates. A failure in
        /// the final CRC step therefore surfaces after the earlier frames have already been
        /// yielded.
        /// </summary>
        public static IEnumerable<byte[]> GetMessages(byte[] data)
        {
            //地址从5056开始进行写操作
            var messagesCount = (uint)data.Length / ContentLength;
            var leftDataLength = (uint)data.Length % ContentLength;
            uint address = StartAddress;
            for (var i = 0; i < messagesCount; i++)
            {
                var messageData = new byte[ContentLength];
                Array.Copy(data, i, messageData, 0, ContentLength);
                // input:<ADR>41020001<Content>2f<LRC>
                // Content:WriteDataCmd[0x31,0x30]<ADDR>41022f7f<Length>0001<Word Length>0100<Content Data>2c
                var content = JoinBytes(
                    Adr,
                    WriteDataCmd,
                    ConvertNumberToByteArray(address),
                    AddZeroAheadToBytes(ConvertNumberToByteArray(0), 4),
                    AddZeroAheadToBytes(ConvertNumberToByteArray(0), 2),
                    messageData
                );
                // The address is left unchanged, so every data frame targets the same register
                // text "13C0".
                address += 0;
                // Each frame is ':' followed by "01" "10" "13C0" "0000" "00", the single data
                // byte, the LRC of that content, and CR LF. The data byte enters the LRC as a hex
                // character, so it must be one of 0-9, A-F or a-f, or GetLrc throws.
                yield return JoinBytes(Stx, content, GetLrc(content), Crlf);
            }

            // This branch is not reached while ContentLength is 1, because any length modulo 1 is
            // zero.
            if (leftDataLength > 0)
            {
                var messageData = new byte[leftDataLength];
                Array.Copy(data, messagesCount, messageData, 0, leftDataLength);
                var content = JoinBytes(
                    Adr,
                    WriteDataCmd,
                    ConvertNumberToByteArray(address),
                    AddZeroAheadToBytes(ConvertNumberToByteArray(leftDataLength / 4), 4),
                    AddZeroAheadToBytes(ConvertNumberToByteArray(leftDataLength / 2), 2),
                    messageData
                );
                yield return JoinBytes(Stx, content, GetLrc(content), Crlf);
            }

            // read CRC
            var confirmCrc = GetCrc(data);
            // The CRC frame uses the "06" command at "3001", with the four CRC characters as its
            // value. GetCrc throws ArgumentException unless the data has even, nonzero length and
            // contains only hex characters.
            var confirmCmd = JoinBytes(Adr, Cmd, ConvertNumberToByteArray(CrcAddress), confirmCrc);
            yield return JoinBytes(Stx, confirmCmd, GetLrc(confirmCmd), Crlf);
        }

        /// <summary>
        /// Works in two passes. The first pass sums the sizes and rejects anything that is not a
        /// byte or a byte array, null included, before allocating. The second pass copies the parts
        /// in order. A boxed byte such as ModBus.Stx matches 'is byte?', so (Stx, {0x30,0x31},
        /// Crlf) yields 5 bytes.
        /// </summary>
        public static byte[] JoinBytes(params object[] parts)
        {
            var bytes = new byte[parts.Sum(part => {
                if (part is byte?)
                {
                return 1;
                }

                var byteArray = part as byte[];
                if (byteArray != null)
                {
                    return byteArray.Length;
                }

                throw new ArgumentException("请输入字符或字符数组");
            })];
            var offset = 0;
            foreach (var part in parts)
            {
                if (part is byte?)
                {
                    bytes[offset] = (byte) part;
                    offset++;
                    continue;
                }

                var byteArray = part as byte[];
                if (byteArray != null)
                {
                    Array.Copy(byteArray, 0, bytes, offset, byteArray.Length);
                    offset += byteArray.Length;
                    continue;
                }
            }

            return bytes;
        }

        /// <summary>
        /// Reads the message as hex characters, weighting even positions by 16 and odd ones by 1,
        /// which sums the byte pairs. The sum modulo 256 is negated in two's complement and
        /// returned as two hex characters. For "010310000002" the pairs add to 0x16, and -0x16
        /// truncates to 0xEA, giving "EA". A non-hex character throws FormatException.
        /// </summary>
        public static byte[] GetLrc(byte[] message)
        {

            int lrcCheckSum = 0;

            for (var i = 0; i < message.Length; i++)
            {
                int value = Convert.ToInt32(((char)message[i]).ToString(), 16);

                if (i % 2 == 0)
                {
                    lrcCheckSum += value * 16;
                }
                else
                {
                    lrcCheckSum += value;
                }
            }

            lrcCheckSum = lrcCheckSum % 256;
            lrcCheckSum = ~lrcCheckSum + 1;
            return ConvertBytesToAscii(new List<byte> { (byte)lrcCheckSum });
        }
        /// <summary>
        /// Computes a CRC-16 with initial value 0xFFFF and reflected polynomial 0xA001 over the
        /// bytes decoded from the hex text. The low byte is placed first, so the result is four hex
        /// characters: low byte, then high byte.
        /// </summary>
        private static byte[] GetCrc(byte[] message)
        {
            var value = ConvertAsciiToBytes(message);
            var crc = new byte[2];
            ushort crctemp = 0xFFFF;
            foreach (var c in value)
            {
                crctemp ^= c;
                for (var i = 0; i < 8; ++i)
                {
                    if ((crctemp & 0x1) != 0)
                    {
                        crctemp = (ushort) ((crctemp >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crctemp = (ushort) (crctemp >> 1);
                    }
                }
            }
            crc[1] = (byte) ((crctemp >> 8) & 0xFF);
            crc[0] = (byte) (crctemp & 0xFF);
            return ConvertBytesToAscii(crc);
        }

        /// <summary>
        /// Each byte becomes two uppercase hex characters, high nibble first, so the output is
        /// twice the input length; 0xEA gives 'E','A'. Nibbles of a byte are always 0..15, so the
        /// lambda's exception is not reached from here.
        /// </summary>
        public static byte[] ConvertBytesToAscii(IList<byte> bytes)
        {
            Func<int, byte> convertToAscil = (b) => {
                if (b >= 0 && b <= 9)
                {
                    return (byte) (b + 0x30);
                }
                if (b >= 10 && b <= 15)
                {
                    return (byte) (b + 0x41 - 10);
                }

                throw new ArgumentException("输入参数值必须在0到15之间!");
            };

            var ascii = new byte[bytes.Count * 2];
            for (var i = 0; i < bytes.Count; i++)
            {
                var value = bytes[i];
                var a = value >> 4; // 高4位
                var b = value & 0x0F; // 低4位
                ascii[i * 2] = convertToAscil(a);
                ascii[i * 2 + 1] = convertToAscil(b);
            }

            return ascii;
        }

        /// <summary>
        /// Produces uppercase hex with no padding, so the width varies: 5 gives "5" and 5056 gives
        /// "13C0". Callers pad with AddZeroAheadToBytes where they need a fixed width.
        /// </summary>
        public static byte[] ConvertNumberToByteArray(uint number)
        {
            return ConvertStringToAsciiByteArray(number.ToString("X"));
        }

        /// <summary>
        /// Produces one byte per character, keeping the low 8 bits of each UTF-16 code unit; no
        /// text encoding is applied.
        /// </summary>
        public static byte[] ConvertStringToAsciiByteArray(string message)
        {
            var words = new byte[message.Length];
            for (var i = 0; i < message.Length; ++i)
            {
                words[i] = (byte)message[i];
            }
            return words;
        }

        /// <summary>
        /// Parses each character as its own decimal number, so "305" gives {3,0,5}. Any non-digit
        /// throws FormatException.
        /// </summary>
        public static byte[] ConvertStringToByteArray(string message)
        {
            var bytes = new byte[message.Length];
            for (var i = 0; i < message.Length; ++i)
            {
                bytes[i] = Convert.ToByte(message.Substring(i, 1));
            }
            return bytes;
        }

        /// <summary>
        /// Left-pads with ASCII '0' to the requested length, so "3F" padded to 4 gives "003F". An
        /// input already that long or longer is returned as the same array, not truncated.
        /// </summary>
        private static byte[] AddZeroAheadToBytes(byte[] bytes, uint supposedLength)
        {
            if (bytes.Length >= supposedLength)
            {
                return bytes;
            }
            var addedZeroHeadBytes = new byte[supposedLength];
            for (var i = 0; i < supposedLength - bytes.Length; ++i)
            {
                addedZeroHeadBytes[i] = 0x30;
            }
            Array.Copy(bytes, 0, addedZeroHeadBytes, supposedLength - bytes.Length, bytes.Length);
            return addedZeroHeadBytes;
        }

        /// <summary>
        /// Reverses ConvertBytesToAscii and accepts either letter case: each character pair becomes
        /// one byte, so "EA" gives 0xEA. Empty input fails the regex, which needs at least one
        /// character, and throws just like odd-length or non-hex input.
        /// </summary>
        public static byte[] ConvertAsciiToBytes(byte[] ascii)
        {
            if (ascii.Length % 2 == 1)
            {
                throw new ArgumentException("输入数组长度必须是偶数!");
            }

            var builder = new StringBuilder();
            foreach (var b in ascii)
            {
                builder.Append((char)b);
            }

            var hex = builder.ToString();
            var regex = new Regex(@"\A\b[0-9a-fA-F]+\b\Z");
            if (!regex.IsMatch(hex))
            {
                throw new ArgumentException("输入数组的每个元素必须是十六进制字符!");
            }

            var bytes = new byte[ascii.Length / 2];
            for (var i = 0; i < ascii.Length; i += 2)
            {
                var value = (byte)(Convert.ToInt32(((char)ascii[i]).ToString(), 16) * 16
                    + Convert.ToInt32(((char)ascii[i + 1]).ToString(), 16));
                bytes[i / 2] = value;
            }

            return bytes;
        }
    }
}
