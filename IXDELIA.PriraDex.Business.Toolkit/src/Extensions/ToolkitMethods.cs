using System;
using System.Linq;
using IXDELIA.PriraDex.Business.Toolkit.UserControls.SavedLinesViewer;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Business.Toolkit.Extensions
{
    /// <summary>
    /// Extension forms of the shared <see cref="Methods"/>, plus the check of a saved lines file.
    /// </summary>
    public static class ToolkitMethods
    {
        /// <summary>
        /// A file is valid when it deserializes as <see cref="SavedLines"/> and no point's Y lies
        /// outside the long range.
        /// </summary>
        public static bool JudgeIfAvaliableSavedLinesData(this string filePath)
        {
            try
            {
                var savedLines = Methods.DeserializeXmlFileToObject<SavedLines>(filePath);
                return savedLines != null &&
                       !savedLines.EsLineSeries.Any(l => l.Points.Any(p => p.Y < long.MinValue || p.Y > long.MaxValue));
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static uint GetNumberBit(this uint value, int index, int toBase = 2)
        {
            return Methods.GetNumberBit(value, index, toBase);
        }

        public static ushort GetHigh16Bit(this uint number)
        {
            return Methods.GetHigh16Bit(number);
        }

        public static ushort GetLow16Bit(this uint number)
        {
            return Methods.GetLow16Bit(number);
        }

        public static ushort GetHigh32Bit2(this ulong number)
        {
            return Methods.GetHigh32Bit2(number);
        }

        public static ushort GetHigh32Bit1(this ulong number)
        {
            return Methods.GetHigh32Bit1(number);
        }

        public static ushort GetLow32Bit2(this ulong number)
        {
            return Methods.GetLow32Bit2(number);
        }

        public static ushort GetLow32Bit1(this ulong number)
        {
            return Methods.GetLow32Bit1(number);
        }

        public static string TrimMotorName(this string motorName)
        {
            return Methods.TrimMotorName(motorName);
        }

        public static void OpenContainingFolder(this string path)
        {
            Methods.OpenContainingFolder(path);
        }

        public static void SerializeObjectToXml(this object instance, string path)
        {
            Methods.SerializeObjectToXml(instance, path);
        }

        /// <summary>
        /// True for Advanced and the levels above it, Developer and Factory.
        /// </summary>
        public static bool IsBeyondAdvanced(this Authority authority)
        {
            return authority == Authority.Advanced || authority.IsBeyondDeveloper();
        }

        /// <summary>
        /// True for Developer and the level above it, Factory.
        /// </summary>
        public static bool IsBeyondDeveloper(this Authority authority)
        {
            return authority == Authority.Developer || authority == Authority.Factory;
        }
    }
}
