/*
 * Builds a one-line text dump of any object's public properties and skips those marked with
 * NotPrintAttribute. The parameter row type marks its row number, English name, descriptions and
 * data type that way. A printed row therefore shows its primary and sub numbers, Chinese name,
 * range, default value and unit.
 */
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Interfaces;
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Text;

namespace IXDELIA.PriraDex.Infrastructure.Upgrade
{
    public class ExcelParameterEntity
    {
        [NotPrint]
        public int RowNo { get; set; }
        public string PrimaryNo { get; set; }
        public string SubNo { get; set; }
        public string Name_ZH { get; set; }
        [NotPrint]
        public string Name_EN { get; set; }
        public string Range { get; set; }
        public string DefaultValue { get; set; }
        public string Unit { get; set; }
        [NotPrint]
        public string Desc_EN { get; set; }
        [NotPrint]
        public string Desc_ZH { get; set; }
        [NotPrint]
        public string DataType { get; set; }
    }

    public static class Ex
    {
        public static string GetLinePrint<T>(this T t)
        {
            StringBuilder pt = new StringBuilder();
            foreach (var p in t.GetType().GetProperties())
            {
                var pa = p.GetCustomAttribute<NotPrintAttribute>();
                // A property prints if it has no attribute, or if its attribute sets NotPrint to
                // false. Each piece is padded to at least 20 characters but never cut: "
                // SubNo:1" is 10 characters, so it gets 10 spaces. A null value prints as an empty
                // string after the colon.
                if (pa == null || !pa.NotPrint)
                    pt.Append(("   " + p.Name + ":" + p.GetValue(t)?.ToString()).PadRight(20, ' '));
            }
            return pt.ToString();
        }
    }

    public class NotPrintAttribute : Attribute
    {
        public bool NotPrint { get; set; } = true;
    }
}
