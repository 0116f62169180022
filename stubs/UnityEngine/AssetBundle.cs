// Unity 引擎的替身（stand-in for the Unity engine）：AssetBundle以zip格式保存，每个资源一个条目
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        //条目全名 -> 内容
        Dictionary<string, byte[]> mEntries = new Dictionary<string, byte[]>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return LoadFromMemory(File.ReadAllBytes(path));
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                AssetBundle bundle = new AssetBundle();
                using (ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        MemoryStream content = new MemoryStream();
                        using (Stream stream = entry.Open())
                            stream.CopyTo(content);
                        bundle.mEntries[entry.FullName] = content.ToArray();
                    }
                }
                return bundle;
            }
            catch (InvalidDataException e)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle: " + e.Message);
                return null;
            }
        }

        //按文件名查找，可带或不带扩展名，忽略大小写
        string Find(string name)
        {
            foreach (string key in mEntries.Keys)
            {
                if (string.Equals(Path.GetFileName(key), name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(Path.GetFileNameWithoutExtension(key), name, StringComparison.OrdinalIgnoreCase))
                    return key;
            }
            return null;
        }

        public bool Contains(string name)
        {
            return Find(name) != null;
        }

        public Object LoadAsset(string name)
        {
            string key = Find(name);
            if (key == null)
                return null;
            string text = Encoding.UTF8.GetString(mEntries[key]);
            // Only an entry named exactly AssetBundleManifest becomes a manifest; every other
            // entry comes back as a TextAsset of its UTF-8 text, whatever its type would be in
            // Unity.
            if (Path.GetFileName(key) == "AssetBundleManifest")
                return new AssetBundleManifest(text);
            return new TextAsset(text);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // The argument is ignored; in Unity, Unload(true) also destroys objects already loaded
            // from the bundle.
            mEntries.Clear();
        }
    }

    /// <summary>
    /// 每行一个包：“包名: 依赖 依赖”（直接依赖）
    /// </summary>
    public class AssetBundleManifest : Object
    {
        Dictionary<string, string[]> mDepends = new Dictionary<string, string[]>();
        List<string> mBundles = new List<string>();

        internal AssetBundleManifest(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                string name = line.Substring(0, colon).Trim();
                mBundles.Add(name);
                mDepends[name] = line.Substring(colon + 1).Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public string[] GetAllAssetBundles()
        {
            return mBundles.ToArray();
        }

        //直接与间接的依赖，间接的在前
        public string[] GetAllDependencies(string assetBundleName)
        {
            List<string> result = new List<string>();
            AddDependencies(assetBundleName, result);
            return result.ToArray();
        }

        void AddDependencies(string name, List<string> result)
        {
            string[] depends;
            if (!mDepends.TryGetValue(name, out depends))
                return;
            foreach (string depend in depends)
            {
                if (result.Contains(depend) || depend == name)
                    continue;
                AddDependencies(depend, result);
                if (!result.Contains(depend))
                    result.Add(depend);
            }
        }
    }
}
