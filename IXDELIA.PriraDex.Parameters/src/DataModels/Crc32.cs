/*
 * Computes the standard reflected CRC-32 of a byte array: GetCrc32 rebuilds the shared 256-entry
 * lookup table on each call, starts the register at all ones and inverts it at the end.
 */
using System;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// CRC32.
    /// </summary>
    public class Crc32
    {
        /// <summary>
        /// The static table.
        /// </summary>
        protected static uint[] Crc32Table ;
        private static void GetCRC32Table()//构建初始化表  

        {

            Crc32Table = new uint[256];
            uint Crc;

            for (int i = 0; i < 256; i++)
            {
                Crc = (uint)i;

                for (int j = 8; j > 0; j--)
                {
                    if ((Crc & 1) == 1)

                        Crc = (Crc >> 1) ^ 0xEDB88320;//CRC32多项式

                    else

                        Crc >>= 1;
                }

                // Each entry is its index byte after eight shift-and-XOR steps.
                Crc32Table[i] = Crc;
            }
        }

       

        /// <summary>
        /// Gets the crc32.
        /// </summary>
        /// <returns>The crc32.</returns>
        /// <param name="data">Data.</param>
        public static UInt32 GetCrc32(byte[] data)//计算字节数组的CRC32校验
        {
            GetCRC32Table();
            uint value = 0xffffffff;

            int len = data.Length;

            for (int i = 0; i < len; i++)
            {
                // The register's low byte XOR the data byte picks the table entry, and the upper
                // 24 bits shift down to combine with it.
                value = (value >> 8) ^ Crc32Table[(value & 0xFF) ^ data[i]];
            }
            return value ^ 0xffffffff;

        }

    }
}
