/*
 * Deserializes the XML file at path into T with XmlSerializer, opening it read-only. Unlike
 * Methods.DeserializeXmlFileToObject, it neither rewrites the file nor wraps exceptions, so I/O
 * and parse errors reach the caller unchanged.
 */
using System.IO;
using System.Xml.Serialization;


namespace IXDELIA.PriraDex.Models
{
    public class XMLConvert
    {
        public static T DeserializeObject<T>(string path) where T : class
        {
            T instance;//反序列化文件

            instance = default(T);
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var xmlSerializer = new XmlSerializer(typeof(T));
                 instance=xmlSerializer.Deserialize(fs) as T;
            }
            return instance;
        }
    }
}
