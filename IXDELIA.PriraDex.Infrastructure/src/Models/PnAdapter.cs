/*
 * Reads an EtherCATInfo device-description XML file and builds a lookup from Pn parameter numbers
 * to object-dictionary indices. Set XmlConfigPath first, then call LoadECObject before Adpate,
 * because Adpate only searches the PnECInfos list that loading fills. Each load clears both lists
 * before reading. Only devices whose name contains ServoType contribute entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Infrastructure.Models
{
    public class PnAdapter
    {
        private EtherCATInfo info;
        public List<EtherCATInfoDescriptionsDeviceProfileDictionaryObject> ECObjects { get; private set; } = new List<EtherCATInfoDescriptionsDeviceProfileDictionaryObject>();

        public string XmlConfigPath { get; set; }
        public string ServoType { get; set; } = "ED3L";

        public List<PnECInfo> PnECInfos = new List<PnECInfo>();

        /// <summary>
        /// Returns the first entry with the given Pn number, or null when no such entry was loaded.
        /// </summary>
        public PnECInfo Adpate(int PnNO)
        {
            return PnECInfos.FirstOrDefault(s => s.PnNo == PnNO);
        }
        /// <summary>
        /// 加载从站xml获取对象字典
        /// </summary>
        public void LoadECObject()
        {
            ECObjects.Clear();
            PnECInfos.Clear();
            // The lists are already cleared at this point, so a missing file leaves them empty.
            if (!File.Exists(XmlConfigPath))
            {
                throw new FileNotFoundException("伺服配置文件不存在");
            }

            //反序列化
            try
            {
                using (var Reader = new FileStream(XmlConfigPath, FileMode.Open, FileAccess.Read))
                {
                    var XmlFormat = new XmlSerializer(typeof(EtherCATInfo));
                    info = (EtherCATInfo)XmlFormat.Deserialize(Reader);
                }
            }
            catch (Exception e) { throw new Exception("在反序列化文件时发生了异常...", e); }

            //遍历过滤Pn参数
            foreach (var device in info.Descriptions.Devices)
            {
                if (device.Name.Value.Contains(ServoType))
                {
                    foreach (var item in device.Profile.Dictionary.Objects)
                    {
                        // Only names starting with Pn, PN or pn are kept, and spaces are removed
                        // before the number is read.
                        if (item.Name.StartsWith("Pn") || item.Name.StartsWith("PN") || item.Name.StartsWith("pn"))
                        {
                            //子索引 Pn给的子索引不对 0
                            item.Name = item.Name.Replace(" ", "");
                            // The index text has '#' replaced by '0' and is parsed as hex, so
                            // "#x6040" becomes "0x6040", which is 24640. The Pn number is the
                            // three characters after the prefix, so "Pn003Gain" gives 3, and
                            // non-digits there throw FormatException. The sub-index is always 0.
                            var info = new PnECInfo() {
                                ECMainIndex = Convert.ToInt32(item.Index.Replace('#', '0'), 16),
                                ECSubIndex = 0,
                                PnNo = Convert.ToInt32(new string(item.Name.ToArray().Skip(2).Take(3).ToArray()))
                            };
                            PnECInfos.Add(info);
                            ECObjects.Add(item);
                        }
                    }
                }

            }

        }

    }
    public class PnECInfo
    {
        public int ECMainIndex { get; set; }
        public int ECSubIndex { get; set; }
        public int PnNo { get; set; }
    }
}
