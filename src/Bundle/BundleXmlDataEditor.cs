/*
 * Keeps a list of asset-package records in an XML file. Each package is one child element of Root,
 * named after the package with special characters swapped for text tokens, and its attributes hold
 * the name, relative path, MD5, size and dependency string. Every public method creates the file
 * with an empty Root if it is missing, loads it, reads or changes it, and saves any change, so the
 * methods can be called in any order. Saving updates a matching element or adds a new one,
 * removing deletes elements by the same converted name, and loading turns every child back into a
 * BundleDataConfig.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace Bundle
{
    public class BundleXmlDataEditor
    {
        private static void CreateXMLFile(string path)
        {
            if (!File.Exists(path))
            {
                File.WriteAllLines(path, new string[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<Root>", "</Root>" });

            }
        }
        public static void RemoveDataGroupFromXml(List<string> bundleGroup,string path)
        {
            CreateXMLFile(path);

            XmlDocument xmlDoc = new XmlDocument();
            // With a null XmlResolver, external entities and DTD references in the file are not
            // fetched while it loads.
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(path);

            XmlNode root = xmlDoc.SelectSingleNode("Root");

            for (int i = 0; i < bundleGroup.Count; i++)
            {
                string nodeName = StringDataPathConvert(bundleGroup[i], true);
                // A name containing '#' becomes empty and is skipped, as on save.
                if (string.IsNullOrEmpty(nodeName))
                    continue;

                // The converted name is used as an XPath child step, so only a direct child of
                // Root with exactly that tag is found.
                XmlNode oldDataNode= root.SelectSingleNode(nodeName);

                if (oldDataNode != null)
                {
                    root.RemoveChild(oldDataNode);
                }
            }
            xmlDoc.Save(path);
        }
        public static void SaveDataGroupToXml(List<BundleDataConfig> datagroup, string path, SaveBundleVersionFileProgressCallBack Callback = null)
        {
            CreateXMLFile(path);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(path);

            XmlNode root = xmlDoc.SelectSingleNode("Root");

            for (int i = 0; i < datagroup.Count; ++i)
            {
                BundleDataConfig xmldata = datagroup[i];
                try
                {
                    if (Callback != null)
                    {
                        // Progress is reported before each item is saved as its index over the
                        // count. The 4th of 10 items reports 0.3, and the last report is (n-1)/n.
                        Callback("正在保存配置:" + xmldata.mDataName, (float)i / datagroup.Count);
                    }

                    string name = StringDataPathConvert(xmldata.mDataName, true);
                    // Names containing '#' convert to an empty string, so they get no element at
                    // all.
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    XmlNode oldDataNode = root.SelectSingleNode(name);

                    if (oldDataNode != null)
                    {
                        XmlElement oldEle = (XmlElement)oldDataNode;
                        oldEle.SetAttribute("mDataName", xmldata.mDataName);
                        oldEle.SetAttribute("RelativePath", xmldata.RelativePath);
                        oldEle.SetAttribute("mMD5", xmldata.mMD5);
                        oldEle.SetAttribute("mFileSize", xmldata.mFileSize.ToString());
                        oldEle.SetAttribute("DependDataStr", xmldata.DependDataStr);

                        // Appending a node that is already under Root moves it to the end. It is
                        // not duplicated.
                        root.AppendChild(oldEle);//添加一个节点
                    }
                    else
                    {
                        XmlElement ele = xmlDoc.CreateElement(name);
                        ele.SetAttribute("mDataName", xmldata.mDataName);
                        ele.SetAttribute("RelativePath", xmldata.RelativePath);
                        ele.SetAttribute("mMD5", xmldata.mMD5);
                        ele.SetAttribute("mFileSize", xmldata.mFileSize.ToString());
                        ele.SetAttribute("DependDataStr", xmldata.DependDataStr);

                        root.AppendChild(ele);//添加一个节点
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged per record and the loop goes on, and the file is still
                    // saved with the records that succeeded.
                    Debug.Log("保存文件错误：" + xmldata.mDataName + "\t" + ex.ToString());
                }
            }
            xmlDoc.Save(path);
        }

        public static List<BundleDataConfig> LoadAllDataGroup(string path)
        {
            CreateXMLFile(path);
            List<BundleDataConfig> configList = new List<BundleDataConfig>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            xmlDoc.Load(path);

            XmlNode root = xmlDoc.SelectSingleNode("Root");

            XmlNodeList nodes = root.ChildNodes;

            foreach (XmlNode item in nodes)
            {
                // Every child of Root is cast to an element. A missing or non-numeric mFileSize
                // attribute makes Int64.Parse throw, which ends the whole load.
                XmlElement ele = (XmlElement)item;

                BundleDataConfig configdata = new BundleDataConfig();

                configdata.mDataName = StringDataPathConvert(ele.GetAttribute("mDataName"), false);

                configdata.DependDataStr = ele.GetAttribute("DependDataStr");

                configdata.mFileSize = Int64.Parse(ele.GetAttribute("mFileSize"));

                configdata.mMD5 = ele.GetAttribute("mMD5");

                configdata.RelativePath = ele.GetAttribute("RelativePath");

                configList.Add(configdata);
            }
            return configList;
        }

        /// <summary>
        /// A path containing '#' returns empty before any replacement is done. Towards a node name,
        /// characters such as '@', '[' and ']' become tokens so the text can serve as an element
        /// name: "ui@2x" becomes "uiSpecialSymbol_OA2x". The other direction maps the tokens back.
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
