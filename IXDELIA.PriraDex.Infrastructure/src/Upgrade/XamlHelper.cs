/*
 * Wraps one XAML resource dictionary file as a string table. StartLoad parses the file into
 * Resouce, the edit methods add, rename, remove or copy keys in memory, and Save or SaveOther
 * write the whole dictionary back as indented XAML. Nothing reaches disk until a save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Xml;

namespace IXDELIA.PriraDex.Infrastructure.Upgrade
{
    public class XamlHelper
    {
        public string FilePath { get; set; }

        /// <summary>
        /// Null until StartLoad succeeds, and every other member reads it.
        /// </summary>
        public ResourceDictionary Resouce { get; private set; }

        public void StartLoad()
        {
            if (!File.Exists(FilePath))
            {
                throw new ArgumentException("文件不存在或者为空!");
            }
            using (FileStream fs = File.Open(FilePath, FileMode.Open,FileAccess.Read))
            {
                Resouce = (ResourceDictionary)XamlReader.Load(fs);
            }
        }

        public string GetString(string key)
        {
            // A missing key yields an empty string rather than an exception.
            if (!Resouce.Contains(key))
                return "";
            return Resouce[key].ToString();
        }

        /// <summary>
        /// ResourceDictionary.Add throws on an existing key, so any old entry is removed first.
        /// </summary>
        public void AddOrUpdate(string key, string value)
        {
            if (Resouce.Contains(key))
            {
                Resouce.Remove(key);
            }
            Resouce.Add(key, value);
        }

        public void Remove(string key)
        {
            Resouce.Remove(key);
        }

        /// <summary>
        /// Moves the value, in its string form, to newKey, overwriting any entry already there. A
        /// missing oldKey changes nothing.
        /// </summary>
        public void UpdateKey(string oldKey,string newKey)
        {
            if (Resouce.Contains(oldKey))
            {
                var value = Resouce[oldKey];
                Remove(oldKey);
                AddOrUpdate(newKey, value.ToString());
            }
        }

        /// <summary>
        /// Any existing file is deleted, and an empty one is created and closed before
        /// XmlWriter.Create writes the indented XAML to the same path.
        /// </summary>
        public void SaveOther(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            FileStream f = File.Create(filePath);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            f.Flush();
            f.Close();
            //创建xml文件写入对象
            using (XmlWriter xw = XmlWriter.Create(filePath, settings))
            {
                XamlWriter.Save(Resouce, xw);
            }
        }

        public void Save()
        {
            SaveOther(FilePath);
        }

        public void AddFromBase(string baseKeyPattern, string targetKeyPattern)
        {
            // Keys are snapshotted with ToList because AddOrUpdate changes the dictionary during
            // the loop, and Cast<string> throws if any key isn't a string. Every occurrence is
            // replaced and the original stays: with Alarm_A_ and Alarm_B_, key Alarm_A_Text1 gains
            // a copy named Alarm_B_Text1.
            foreach(string key in Resouce.Keys.Cast<string>().ToList())
            {
                if (key.Contains(baseKeyPattern))
                {
                    var value = Resouce[key];
                    var newKey = key.Replace(baseKeyPattern, targetKeyPattern);
                    AddOrUpdate(newKey, value?.ToString() ?? "");
                }
            }
        }

        public void AddPnFromBase(string baseKeyPattern, string targetKeyPattern)
        {
            // Copies only the entry whose key equals baseKeyPattern exactly, stores it under
            // targetKeyPattern, and logs the pair to the console.
            foreach (string key in Resouce.Keys.Cast<string>().ToList())
            {
                if (key == baseKeyPattern)
                {
                    var value = Resouce[key];
                    var newKey = targetKeyPattern;
                    AddOrUpdate(newKey, value?.ToString() ?? "");
                    Console.WriteLine("Resource:"+baseKeyPattern+"------"+newKey);
                }
            }
        }
    }
}
