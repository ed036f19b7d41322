/*
 * Reads and writes XML files with XmlSerializer built for the compile-time type T, letting any
 * exception propagate unwrapped.
 */
using System.IO;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Infrastructure.XmlHelper
{
    /// <summary>
    /// XML 序列化帮助类
    /// </summary>
    public static class XmlSerializeHelper
    {
        /// <summary>
        /// 序列化对象到XML文件
        /// </summary>
        /// <param name="t">类型</param>
        /// <param name="filePath">文件路径</param>
        public static void Serialize<T>(T t, string filePath)
        {
            // Create truncates an existing file; the serializer uses typeof(T), not the runtime
            // type of t.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                xs.Serialize(fs, t);
            }
        }

        /// <summary>
        /// 从XML文件反序列号为对象
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="filePath">文件路径</param>
        /// <returns>对象</returns>
        public static T Deserialize<T>(string filePath)
        {
            // OpenOrCreate leaves an empty file behind when none exists, and deserializing an
            // empty file throws InvalidOperationException.
            using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate))
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                return (T)xs.Deserialize(fs);
            }
        }
    }
}
