/*
 * Keeps a table that maps resource names to package names and new file names in an XML file, one
 * element under Root per resource. The element's tag is the resource name with special characters
 * replaced by tokens. Each method makes sure the file exists with an empty Root, loads it and
 * works on it. Save and remove write the file back, while load returns a dictionary keyed by
 * resource name. The name encoding mirrors the one used for the package list, so both files treat
 * the same characters alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Bundle
{
    /// <summary>
    /// One row of the table. ResName is both the element's tag source and the dictionary key on
    /// load, and BundleName and newFileName are stored beside it as attributes.
    /// </summary>
    public class BundleNameXMLData
    {
        public string ResName;
        public string BundleName;
        public string newFileName;
    }
    public class BundleXmlNameEditor 
    {
        private static void CreateXMLFile(string path)
        {
            if (!File.Exists(path))
            {
                File.WriteAllLines(path, new string[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<Root>", "</Root>" });

            }
        }
        public static void RemoveDataGroupFromXml(List<string> bundleGroup, string path)
        {
            CreateXMLFile(path);

            XmlDocument xmlDoc = new XmlDocument();
            // A null resolver keeps the XML loader from fetching any external entity or DTD named
            // in the file.
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(path);

            XmlNode root = xmlDoc.SelectSingleNode("Root");

            for (int i = 0; i < bundleGroup.Count; i++)
            {
                string nodeName = StringDataPathConvert(bundleGroup[i], true);
                // A name containing '#' becomes empty and is skipped, as on save.
                if (string.IsNullOrEmpty(nodeName))
                    continue;

                // The tag is looked up as an XPath step relative to Root, so only direct children
                // with that exact tag are removed. A name that was never saved is simply ignored.
                XmlNode oldDataNode = root.SelectSingleNode(nodeName);

                if (oldDataNode != null)
                {
                    root.RemoveChild(oldDataNode);
                }
            }
            xmlDoc.Save(path);
        }
        public static void SaveDataGroupToXml(List<BundleNameXMLData> datagroup, string path, SaveBundleVersionFileProgressCallBack Callback)
        {
            CreateXMLFile(path);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(path);

            XmlNode root = xmlDoc.SelectSingleNode("Root");

            for (int i = 0; i < datagroup.Count; ++i)
            {
                BundleNameXMLData xmldata = datagroup[i];
                try
                {
                    if (Callback != null)
                    {
                        // The progress fraction is index over count, taken before the item is
                        // written. The 2nd of 4 items reports 0.25.
                        Callback("正在保存配置:" + xmldata.ResName, (float)i / datagroup.Count);
                    }

                    string name = StringDataPathConvert(xmldata.ResName, true);
                    // A resource name containing '#' becomes empty and is skipped, so it is never
                    // written.
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    XmlNode oldDataNode = root.SelectSingleNode(name);

                    if (oldDataNode != null)
                    {
                        XmlElement oldEle = (XmlElement)oldDataNode;
                        oldEle.SetAttribute("mResName", xmldata.ResName);
                        oldEle.SetAttribute("BundleName", xmldata.BundleName);
                        oldEle.SetAttribute("NewFileName", xmldata.newFileName);
                        // Existing elements get their attributes overwritten and are moved to the
                        // end of Root rather than copied.
                        root.AppendChild(oldEle);//添加一个节点
                    }
                    else
                    {
                        XmlElement ele = xmlDoc.CreateElement(name);
                        ele.SetAttribute("mResName", xmldata.ResName);
                        ele.SetAttribute("BundleName", xmldata.BundleName);
                        ele.SetAttribute("NewFileName", xmldata.newFileName);
                        root.AppendChild(ele);//添加一个节点
                    }
                }
                catch (Exception ex)
                {
                    // One failing record is logged and the loop continues. The rest are still
                    // written and saved.
                    Debug.Log("保存文件错误：" + xmldata.ResName + "\t" + ex.ToString());
                }
            }
            xmlDoc.Save(path);
        }

        public static Dictionary<string, BundleNameXMLData> LoadAllDataGroup(string path)
        {
            CreateXMLFile(path);
            Dictionary<string, BundleNameXMLData> configList = new Dictionary<string, BundleNameXMLData>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(path);

            XmlNode root = xmlDoc.SelectSingleNode("Root");

            XmlNodeList nodes = root.ChildNodes;

            foreach (XmlNode item in nodes)
            {
                XmlElement ele = (XmlElement)item;

                BundleNameXMLData configdata = new BundleNameXMLData();
                configdata.ResName = StringDataPathConvert(ele.GetAttribute("mResName"), false);
                configdata.BundleName = ele.GetAttribute("BundleName");
                configdata.newFileName = ele.GetAttribute("NewFileName");

                // Using the indexer means that if two elements decode to the same resource name,
                // the later one replaces the earlier without an error.
                configList[configdata.ResName] = configdata;
            }
            return configList;
        }

        /// <summary>
        /// Returns empty for any path with '#'. Otherwise the node direction swaps '@', '[' and ']'
        /// for tokens ("a[1]" becomes "aSpecialSymbol_type21SpecialSymbol_type3"), and the reverse
        /// direction swaps them back.
        /// </summary>
        private static string StringDataPathConvert(string path, bool isParseToNode)
        {
            if (path.Contains("#"))
            {
                Debug.LogWarning("路径带特殊符号：" + path);
                return string.Empty;
            }
            string pathres = string.Empty;
            if (isParseToNode)
            {
                pathres = path.Replace("@", "SpecialSymbol_OA")
                    .Replace("(ProOnly)", "SSSProOnlyReplaceSSS#")
                    .Replace("#", "SpecialSymbol_type1")
                    .Replace("[", "SpecialSymbol_type2")
                    .Replace("]", "SpecialSymbol_type3");
            }
            else
            {
                pathres = path.Replace("SpecialSymbol_OA", "@")
                    .Replace("SSSProOnlyReplaceSSS", "(ProOnly)")
                    .Replace("SpecialSymbol_type1", "#")
                    .Replace("SpecialSymbol_type2", "[")
                    .Replace("SpecialSymbol_type3", "]");
            }

            return pathres;
        }
    }
}
