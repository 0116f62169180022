/*
 * Loads packed asset bundles from persistent storage along with the bundles they depend on, and
 * keeps each loaded bundle in a dictionary by key. The constructor reads the main manifest bundle,
 * records every bundle name it lists, unloads that manifest bundle and starts a coroutine that
 * preloads every listed bundle a few per frame. GetBundleAsset serves a bundle from the dictionary
 * or loads it on demand, then refreshes the last-used time of the bundle and of its dependencies.
 * The manifest, the name list and the dictionary are shared by the on-demand path and the
 * coroutine, and both load through LoadBundleData.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Bundle;
using UnityEngine;

namespace Bundle
{
    /// <summary>
    /// 包里面资源的依赖关系
    /// </summary>
    public class BundleDependsLoad
    {
        //所有包的资源清单
        private AssetBundleManifest MainBundleManifest;

        //所有包名
        private List<string> AllBundleGroup = new List<string>();

        //加载后的包
        private Dictionary<string, BundleDependsData> AllBundleDataDic = new Dictionary<string, BundleDependsData>();

        //释放资源的间隔(s)
        private int ReleaseAtIntervalTime = 5;

        //移除的keys
        private List<string> RemoveBundleKeys = new List<string>();

        public BundleDependsLoad()
        {
            //加载主包清单文件
            string mainFilePath = Application.persistentDataPath + "/Assetbundle_" + BundleCommon.CurrentPlantForm.ToString();

            // When the manifest file is absent the constructor returns here. MainBundleManifest
            // stays null, AllBundleGroup stays empty and no preload coroutine is started.
            if (!File.Exists(mainFilePath))
            {
                return;
            }

            AssetBundle mainAb = LoadBundleAssetForFile(mainFilePath);

            // The manifest asset is read out before the bundle is unloaded. Unload(false) frees
            // the bundle but keeps already loaded objects such as this manifest alive.
            MainBundleManifest = (AssetBundleManifest)mainAb.LoadAsset("AssetBundleManifest"); 
            //获取清单下的所有依赖清单
            string[] allBundleGroup = MainBundleManifest.GetAllAssetBundles();

            //因为这个mainAb用完之后得立刻卸载.否则容易有第二次重复创建报错的问题
            mainAb.Unload(false);


            for (int i = 0; i < allBundleGroup.Length; i++)
            {
                // Spaces are stripped from every name. LoadBundleData only accepts keys found in
                // this list, so a caller must pass the name in its stripped form.
                string bundleKey = allBundleGroup[i].Replace(" ", "");//Replace(" ","")之前在打包的时候出现了个问题，得到的是带空格的包名,后来莫名其妙就没问题了

                AllBundleGroup.Add(bundleKey);
            }

            // The coroutine runs on MonoInstance.Instance because this class is a plain object and
            // cannot start coroutines itself.
            MonoInstance.Instance.StartCoroutine(LoadBundleDataForTime());
        }

        //包名,带相对文件夹的小写包名
        public BundleDependsData GetBundleAsset(string BundleName, string type)
        {
            BundleDependsData bundle = null;
            // On a miss LoadBundleData returns null for names that are not in the manifest list or
            // that contain '#'. Only a non-null result gets its used time refreshed.
            if (!AllBundleDataDic.TryGetValue(BundleName, out bundle))
            {
                bundle = LoadBundleData(BundleName, type);
            }
            if (bundle != null)
            {
                UpDateBundleUsedTime(BundleName);
            }

            return bundle;
        }


        /// <summary>
        /// Dependencies are loaded first, skipping any already cached, and each is stored under its
        /// own key with no dependency list. Then the requested bundle is loaded and stored with the
        /// full list, which UpDateBundleUsedTime walks later. GetAllDependencies returns direct and
        /// indirect dependencies, so nested ones are loaded in the same pass.
        /// </summary>
        private BundleDependsData LoadBundleData(string assetBundleKey, string type)
        {
            BundleDependsData bundleData = null;
            AllBundleDataDic.TryGetValue(assetBundleKey, out bundleData);
            if (bundleData == null && AllBundleGroup.Contains(assetBundleKey) && !assetBundleKey.Contains("#"))
            {
                string[] depandAssets = MainBundleManifest.GetAllDependencies(assetBundleKey);

                foreach (var assetKey in depandAssets)
                {
                    if (AllBundleDataDic.ContainsKey(assetKey))
                    {
                        continue;
                    }
                    string bundlePath = Application.persistentDataPath + "/" + assetKey;
                    AssetBundle depandAb = LoadBundleAssetForFile(bundlePath);

                    BundleDependsData depandData = new BundleDependsData(assetKey);
                    depandData.SetAssetBundle(depandAb, type);

                    AllBundleDataDic[assetKey] = depandData;
                }
                //相对路径
                string assetBundlePath = Application.persistentDataPath + "/" + assetBundleKey;

                AssetBundle assetBundle = LoadBundleAssetForFile(assetBundlePath);

                bundleData = new BundleDependsData(assetBundlePath);
                bundleData.DependsAssetGroup = depandAssets;
                bundleData.SetAssetBundle(assetBundle, type);

                AllBundleDataDic[assetBundleKey] = bundleData;
            }

            return bundleData;
        }


        private AssetBundle LoadBundleAssetForFile(string assetBundlePath)
        {
            // On iPhone and in the Windows editor the whole file is read into memory and the array
            // is passed to BundleCommon.BCutEncrypt before LoadFromMemory. Other platforms load
            // straight from the path.
            if (Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.WindowsEditor)
            {
                byte[] stream = File.ReadAllBytes(assetBundlePath);
                BundleCommon.BCutEncrypt(stream);
                return AssetBundle.LoadFromMemory(stream);
            }
            else
            {
                return AssetBundle.LoadFromFile(assetBundlePath);
            }
        }

        //是否需要更新释放时间
        private void UpDateBundleUsedTime(string bundleKeyName)
        {
            BundleDependsData bundle = null;
            if(AllBundleDataDic.TryGetValue(bundleKeyName, out bundle))
            {
                bundle.UpdateBundleUsedTime();
                if (bundle.DependsAssetGroup != null)
                {
                    for (int i = 0; i < bundle.DependsAssetGroup.Length; i++)
                    {
                        string subkey = bundle.DependsAssetGroup[i];
                        // Every dependency key is expected to be in the dictionary, because
                        // LoadBundleData stores all dependencies before it stores their parent.
                        AllBundleDataDic[subkey].UpdateBundleUsedTime();
                    }
                }
            }
        }

        /// <summary>
        /// 分帧计算
        /// </summary>
        /// <returns></returns>
        IEnumerator LoadBundleDataForTime()
        {
            // The counter yields after every third actual load, so at most three bundles load per
            // frame: loads 1, 2 and 3, then yield and reset to 0. Keys already present, including
            // dependencies pulled in earlier in this loop, are skipped and do not count. The empty
            // type has no effect because SetAssetBundle ignores it.
            int loadBundleIndex = 0;
            for (int i = 0; i < AllBundleGroup.Count; i++)
            {
                string bundleKey = AllBundleGroup[i];

                if (!AllBundleDataDic.ContainsKey(bundleKey))
                {
                    LoadBundleData(bundleKey, "");
                    if (++loadBundleIndex > 2)
                    {
                        yield return null;
                        loadBundleIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// 释放所有资源
        /// </summary>
        public void ReleaseAllAssetBundle()
        {
            RemoveBundleKeys.AddRange(AllBundleDataDic.Keys);
            ReleaseRemoveBundleKeys();
        }

        /// <summary>
        /// 定时释放资源
        /// </summary>
        /// <param name="use"></param>
        void ReleaseAssetBundle(bool use)
        {
            Debug.Log("释放资源");
            // A bundle is due for release when more than ReleaseAtIntervalTime seconds have passed
            // since its last use. For example, last used at 100.0 and now 105.5 gives 5.5, which
            // is more than 5.
            foreach (var item in AllBundleDataDic)
            {
                var subtractTime = Time.realtimeSinceStartup - item.Value.PreUsedGameTime;
                if (subtractTime > ReleaseAtIntervalTime)
                {
                    RemoveBundleKeys.Add(item.Key);
                }
            }
            // Keys are gathered first and removed afterwards, because a Dictionary cannot be changed
            // while it is being enumerated.
            ReleaseRemoveBundleKeys();
        }

        /// <summary>
        /// 释放RemoveBundleKeys里的包
        /// </summary>
        private void ReleaseRemoveBundleKeys()
        {
            if (RemoveBundleKeys.Count > 0)
            {
                for (int i = 0; i < RemoveBundleKeys.Count; i++)
                {
                    string key = RemoveBundleKeys[i];
                    BundleDependsData bundleData = AllBundleDataDic[key];
                    AllBundleDataDic.Remove(key);
                    bundleData.ReleaseResource();
                }
                // Asks Unity to free assets that no longer have references once their bundles have
                // been unloaded with Unload(false).
                Resources.UnloadUnusedAssets();
                RemoveBundleKeys.Clear();
            }
        }

        public void ReleaseAssetBundle(string key)
        {
            if (AllBundleDataDic.ContainsKey(key))
            {
                RemoveBundleKeys.Add(key);
                ReleaseRemoveBundleKeys();
            }
        }
    }
}
