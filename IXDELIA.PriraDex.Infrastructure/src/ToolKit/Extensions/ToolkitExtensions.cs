/*
 * Checks whether a file path holds a saved-lines XML file that deserializes and whose line points
 * all pass the Y range test.
 */
using IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer;
using System.Linq;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.Extensions
{
    public static class ToolkitExtensions
    {
        /// <summary>
        ///  判断是否是可用的数据
        /// </summary>
        public static bool JudgeIfAvaliableSavedLinesData(this string filePath)
        {
            try
            {
                var savedLines = MethodsToolkit.DeserializeXmlFileToObject<SavedLines>(filePath);
                if (savedLines.EsLineSeries.Any(l => l.Points.Any(p => p.Y < long.MinValue || p.Y > long.MaxValue)))
                    return false;
                return true;
            }
            catch
            {
                // Any exception while loading or checking the file, including a null result being
                // dereferenced, yields false.
                return false;
            }
        }
    }
}
