/*
 * Converts alarm rows read from the SQLite layer into the application's AlarmParameter model.
 * ToBase and ToBaseAsync run the same loop and keep the input order, and ToBaseAsync runs that
 * loop on the thread pool. EachParaConvert copies the key fields and builds the displayed alarm
 * code from the row's AId.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Models.Extensions
{
    public static class AlarmParameterExtension
    {       /// <summary>
            /// 批量数据的转换
            /// </summary>
            /// <param name="newAlarmParameter"></param>
            /// <returns></returns>
        public static async Task<List<AlarmParameter>> ToBaseAsync(
              this List<IXDELIA.PriraDex.Data.Sqlite.Models.AlarmParameter> newAlarmParameter)
        {
            // The conversion runs inside Task.Run, so a conversion error such as a bad AId
            // surfaces when the returned task is awaited.
            return await Task.Run(() =>
            {
                var alarmList = new List<IXDELIA.PriraDex.Models.DataModels.AlarmParameter>();
                var newBaseAlarmParameter = new AlarmParameter();
                // A null list throws NullReferenceException when Count is read; an empty list
                // yields an empty result.
                for (int i = 0; i < newAlarmParameter.Count; i++)
                {
                    newBaseAlarmParameter = EachParaConvert(newAlarmParameter[i]);
                    alarmList.Add(newBaseAlarmParameter);
                }
                return alarmList;
            });

        }

        /// <summary>
        /// 批量数据的转换
        /// </summary>
        /// <param name="newAlarmParameter"></param>
        /// <returns></returns>
        public static  List<IXDELIA.PriraDex.Models.DataModels.AlarmParameter> ToBase(
        this List<IXDELIA.PriraDex.Data.Sqlite.Models.AlarmParameter> newAlarmParameter)
        {
             
                var alarmList = new List<IXDELIA.PriraDex.Models.DataModels.AlarmParameter>();
                var newBaseAlarmParameter = new AlarmParameter();
                for (int i = 0; i < newAlarmParameter.Count; i++)
                {
                     newBaseAlarmParameter = EachParaConvert(newAlarmParameter[i]);
                     alarmList.Add(newBaseAlarmParameter);
                }
                return alarmList;
              
        }


        /// <summary>
        /// 每行数据的转换
        /// </summary>
        /// <param name="newAlarmParameter"></param>
        /// <returns></returns>
        private static IXDELIA.PriraDex.Models.DataModels.AlarmParameter EachParaConvert(IXDELIA.PriraDex.Data.Sqlite.Models.AlarmParameter newAlarmParameter)
        {
            // AlarmId treats the text of AId as hexadecimal and prints it in decimal, padded to
            // two digits: AId 16 gives "16", which parses as 0x16 = 22, so the code is "A.22"; AId
            // 5 gives "A.05". Text with non-hex characters throws FormatException.
            var AlarmPara = new IXDELIA.PriraDex.Models.DataModels.AlarmParameter()
            {
                Id = newAlarmParameter.AId,
                AlarmId = "A." + Convert.ToInt16(newAlarmParameter.AId.ToString(), 16).ToString().PadLeft(2, '0'),
                Name = newAlarmParameter.NameKey,
                Description = newAlarmParameter.DescriptionKey,
                Correction_Measures = newAlarmParameter.MeasureKey,
                Remark = newAlarmParameter.RemarkKey
            };
            return AlarmPara;
                
        }

    }
}
