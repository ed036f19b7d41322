namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.OsilloscopeSampleEditor
{
    /// <summary>
    /// The data type of a sampled channel. Its number is the code written to the drive's sample
    /// data type register: 1 signed and 2 unsigned 16-bit, 3 and 4 for 32 bits, 5 and 6 for 64
    /// bits, 7 a 32-bit float. The pages name the same types differently, so each type carries
    /// every name they use; names of one type are equal, and ToString gives one of them.
    /// </summary>
    public enum SpecifyDataType
    {
        Int16 = 1,
        INTEGER16Bit = Int16,
        ShortInt = Int16,
        int16 = Int16,
        ValueInt16 = Int16,
        十六位有符号整型数_32768_32767 = Int16,

        Int16U = 2,
        UInt16 = Int16U,
        Uint16 = Int16U,
        uInt16 = Int16U,
        UNIGER16Bit = Int16U,
        UnsignedShortInt = Int16U,
        ValueUint16 = Int16U,
        十六位无符号整型数_0_65535 = Int16U,
        /// <summary>
        /// Parameters shown in hex, booleans and bytes are sampled as one unsigned 16-bit word.
        /// </summary>
        uInt16Hex = Int16U,
        boolean = Int16U,
        Uint8 = Int16U,

        Int32 = 3,
        INTEGER32Bit = Int32,
        Int = Int32,
        int32 = Int32,
        三十二位有符号整型数_2147483648_2147483647 = Int32,

        Int32U = 4,
        UInt32 = Int32U,
        Uint32 = Int32U,
        uInt32 = Int32U,
        UNIGER32Bit = Int32U,
        UnsignedInt = Int32U,
        三十二位无符号整型数 = Int32U,

        Int64 = 5,
        INTEGER64Bit = Int64,
        LongInt = Int64,
        六十四位有符号整型数 = Int64,

        Int64U = 6,
        UInt64 = Int64U,
        Uint64 = Int64U,
        uInt64 = Int64U,
        UNIGER64Bit = Int64U,
        UnsignedLongInt = Int64U,
        六十四位无符号整型数 = Int64U,

        Float = 7,
        FLOAT32Bit = Float,
        IEEE754 = Float,
        单精度浮点型数 = Float
    }
}
