using System.Diagnostics;
using System.Globalization;
using System.IO;
using IXDELIA.PriraDex.Business.Software.Properties;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.Software
{
    /// <summary>
    /// The software's own features: its help manual, about dialog and administrator sign-in.
    /// </summary>
    public class SoftwareModule : IModule
    {
        /// <summary>
        /// Opens help\zh\index.html beside the program in Chinese, help\en\index.html in any other
        /// language, through its shell association; says so when the file is missing.
        /// </summary>
        public static void OpenHelpManual()
        {
            var language = CultureInfo.CurrentUICulture.Name == "zh-CN" ? "zh" : "en";
            var manual = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "help", language, "index.html");
            if (!File.Exists(manual))
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Warning, Resources.CannotFindHelpFile, "PriraDex V3");
                return;
            }
            Process.Start(manual);
        }
    }
}
