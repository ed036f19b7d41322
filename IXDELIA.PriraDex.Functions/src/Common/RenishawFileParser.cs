/*
 * Parses a text measurement file in a fixed order. The whole file is read and checked for five
 * section markers. The target count is parsed next, because it caps how many target positions and
 * run values are collected afterwards. The first two target positions give the start position and
 * the interval. Run values are read after that. If any step fails, parsing stops early and the
 * remaining outputs keep their defaults: zero interval and start, and a null runData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;
using IXDELIA.Controls;

namespace IXDELIA.PriraDex.Functions.Common
{
    public class RenishawFileParser : IFileParser
    {
        public void ReadFile(string fileName, out int targetNum, out double interval, out double startPosition, out List<double> runData)
        {
            // Outputs are preset so every early return leaves defined values. On a failed count
            // parse, targetNum stays as whatever was parsed, which may be -1.
            targetNum = 0;
            interval = 0;
            startPosition = 0;
            runData = null;
            StreamReader sr = new StreamReader(fileName);
            String inputData = sr.ReadToEnd();
            sr.Close();
            // Each marker only has to appear somewhere in the text. Their order and position are
            // not checked.
            if (!inputData.Contains("HEADER::") || !inputData.Contains("TARGET DATA::") ||
                    !inputData.Contains("RUNS::") || !inputData.Contains("DEVIATIONS::")
                    || !inputData.Contains("EOF::"))
            {
                //File type error!!!
                return;
            }

            targetNum = GetNumOfTargets(inputData, fileName);
            if (targetNum <= 0)
            {
                //File content error!!!
                return;
            }
            List<double> targetData = GetTargets(inputData, fileName, targetNum);
            // At least two targets are required because only the first pair sets the spacing. For
            // example, targets 0.5 and 1.0 scale to 5000 and 10000, which gives interval 5000 and
            // start 5000.
            if (targetData != null && targetData.Count >= 2)
            {
                interval = targetData[1] - targetData[0];
                startPosition = targetData[0];

                runData = GetRunData(inputData, fileName, targetNum);
                // GetRunData stops at targetNum values, so this discard only triggers when the
                // target count exceeds 1000.
                if (runData != null && runData.Count > 1000)
                    runData = null;
            }
        }

        /// <summary>
        /// Returns the integer between "Target-count: " and the next CRLF. Returns -1 if the
        /// marker, the CRLF or a valid integer is missing. A file with LF-only line endings fails
        /// here.
        /// </summary>
        private int GetNumOfTargets(string fileData, string fileName)
        {
            string PatternNumOfTargets = "Target-count: ";
            int SpecialDataIndex = fileData.IndexOf(PatternNumOfTargets);

            if (SpecialDataIndex < 0)
            {
                return -1;
            }

            int endIndex = fileData.IndexOf("\r\n", SpecialDataIndex);
            if (endIndex < 0)
            {
                return -1;
            }
            string tmpStr = fileData.Substring(SpecialDataIndex, endIndex - SpecialDataIndex);
            tmpStr = tmpStr.Substring(PatternNumOfTargets.Length);
            int result;
            if (!int.TryParse(tmpStr, out result))
            {
                return -1;
            }

            return result;
        }

        /// <summary>
        /// Accepts either header spelling. Tokens are split on CR, LF and space, and non-numeric
        /// tokens are skipped. Collection can therefore run past the target block into later text
        /// until targetNum numbers are found. Fewer than targetNum values may be returned.
        /// </summary>
        private List<double> GetTargets(string fileData, string fileName, int targetNum)
        {
            string PatternTargets = "Targets :\r\n";
            int SpecialDataIndex = fileData.IndexOf(PatternTargets);
            if (SpecialDataIndex < 0)
            {
                PatternTargets = "Targets: \r\n";
                SpecialDataIndex = fileData.IndexOf(PatternTargets);
                if (SpecialDataIndex < 0)
                {
                    return null;
                }
            }

            string tmpData = fileData.Substring(SpecialDataIndex + PatternTargets.Length);
            string[] strDatas = tmpData.Split(new char[] { '\r', '\n', ' ' });
            List<double> data = new List<double>();
            double temdata;
            foreach (string d in strDatas)
            {
                if (string.IsNullOrEmpty(d))
                {
                    continue;
                }
                if (!double.TryParse(d, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temdata))
                {
                    //File content error!!!
                    continue;
                }

                // Scales each position, for example 0.25 becomes 2500.
                temdata = temdata * 10000;
                data.Add(temdata);
                if (data.Count == targetNum)
                {
                    break;
                }
            }

            return data;
        }

        /// <summary>
        /// Scans the lines after the "Run Target Data:" header. A line is used only if it has at
        /// least three space-separated fields and its first field is exactly "1". Repeated spaces
        /// create empty fields, and these still count toward the three. The last field is parsed in
        /// invariant culture, then negated and rounded to three decimals. For example, "1 3 0.0042"
        /// yields -0.004.
        /// </summary>
        private List<double> GetRunData(string fileData, string fileName, int targetNum)
        {
            string PatternRunsData = "Run Target Data:\r\n";
            int SpecialDataIndex = fileData.IndexOf(PatternRunsData);
            if (SpecialDataIndex < 0)
            {
                return null;
            }

            string tmpData = fileData.Substring(SpecialDataIndex + PatternRunsData.Length);
            string[] strDatas = tmpData.Split(new char[] { '\r', '\n' });

            List<double> data =  new List<double>();
            foreach(string runInfo in strDatas)
            {
                if (string.IsNullOrEmpty(runInfo))
                {
                    continue;
                }

                string[] datas = runInfo.Split(new char[] { ' ' });

                double temdata;
                if (datas.Length >= 3 && datas[0] == "1" && double.TryParse(datas[datas.Length - 1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temdata))
                {
                    //坐标反转,取反
                    temdata = Math.Round(temdata * -1, 3);
                    data.Add(temdata);
                    if (data.Count == targetNum)
                    {
                        break;
                    }
                }
            }

            return data;
        }
    }
}
