/*
 * Reads and rewrites per-drive parameter lists kept as JSON files under Modules\DataJson\. A drive
 * number resolves to "<number>_Pn.json", dropping trailing "_"-separated parts until a file
 * exists. GetItemsAsync loads the list and runs ParameterDataProcess on it with the servo before
 * returning it. UpdateSavedInRecipeAsync reloads the file, copies each given IsInRecipe onto the
 * entry with the same PrimaryNo and SubNo, and writes the whole list back. Both run synchronously
 * and wrap any failure in a plain Exception.
 */
using IXDELIA.PriraDex.DataSource.DataProcess;
using IXDELIA.PriraDex.DataSource.Enums;
using IXDELIA.PriraDex.DataSource.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.DataSource.Helper
{
    public static class DataBinHelper
    {
        /// <summary>
        /// The path is relative, so files are looked up against the process's current directory.
        /// </summary>
        const string BinFilePre = @"Modules\DataJson\";
        public static List<Parameter> GetItemsAsync<T>(string servoNumber, IServo servo)
        {
            try
            {
                string binFullName = DriverNameToPath(servoNumber);
                List<Parameter> parameters = JsonConvert.DeserializeObject<List<Parameter>>(File.ReadAllText(binFullName));
                new ParameterDataProcess().ProcessData(parameters, servo);
                return parameters;
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("读取Json文件失败：{0}", ex));
            }
        }

        public static void UpdateSavedInRecipeAsync<T>(string servoNumber, List<Parameter> parameters)
        {
            try
            {
                string binFullName = DriverNameToPath(servoNumber);
                List<Parameter> saved = JsonConvert.DeserializeObject<List<Parameter>>(File.ReadAllText(binFullName));
                foreach(var para in parameters)
                {
                    // If a given parameter has no saved match, FirstOrDefault yields null and the
                    // assignment throws before anything is written.
                    saved.Where(
                        p => p.PrimaryNo == para.PrimaryNo &&
                        p.SubNo == para.SubNo
                    ).FirstOrDefault().IsInRecipe = para.IsInRecipe;
                }
                //写入文件
                using (StreamWriter sw=new StreamWriter(new FileStream(binFullName, FileMode.Truncate, FileAccess.Write)))
                {
                    // The stream was opened with Truncate, which empties the existing file first;
                    // the file must already exist.
                    string s = JsonConvert.SerializeObject(saved, Newtonsoft.Json.Formatting.Indented);
                    sw.Write(s);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("保存Json文件失败: {0}", ex));
            }
        }

        /// <summary>
        /// 驱动器型号转换为对应参数文件
        /// </summary>
        static string DriverNameToPath(string servoNumber)
        {
            // Example: "A_B" tries A_B_Pn.json, then A_Pn.json, and once the number is empty it
            // returns "_Pn.json" in that folder whether or not that file exists.
            string pwrNumber = servoNumber;
            string path = BinFilePre + pwrNumber +"_Pn.json";
            if (File.Exists(path) || string.IsNullOrEmpty(pwrNumber))            
                return path;            
            else return DriverNameToPath(GetParentPath(pwrNumber));
        }
        /// <summary>
        /// 获取PwrNumber的父目录驱动器型号（通过‘_’分割）
        /// </summary>        

        static string GetParentPath(string servoNumber)
        {
            if (servoNumber.Contains(@"_"))
                return servoNumber.Substring(0, servoNumber.LastIndexOf('_'));
            else return string.Empty;
        }
    }
}
