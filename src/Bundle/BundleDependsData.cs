/*
 * Holds one loaded asset bundle, the keys of the bundles it depends on and the time it was last
 * used. Assets loaded from the bundle are cached by name, so repeated requests return the same
 * object. The owning loader reads PreUsedGameTime to decide when to call ReleaseResource.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Bundle
{
    /// <summary>
    /// 包数据
    /// </summary>
    public class BundleDependsData
    {
        //包名
        public string mBundleKeyName;
        //包
        private AssetBundle _assetbundle;

        //上次使用的时间
        public float PreUsedGameTime;

        //依赖的asset包
        public string[] DependsAssetGroup;

        //这个包下面的所有资源
        public Dictionary<string, Object> mAllAssetsDic = new Dictionary<string, Object>();

        public BundleDependsData(string bundleKeyName)
        {
            mBundleKeyName = bundleKeyName;

            // A new entry starts with the current time, so it is not freed before a full release
            // interval has passed.
            UpdateBundleUsedTime();
        }

        //设置资源包
        public void SetAssetBundle(AssetBundle assetBundle, string type)
        {
            _assetbundle = assetBundle;
        }

        /// <summary>
        /// 加载单个对象
        /// </summary>
        public Object LoadBundleAsset(string assetName)
        {
            Object objAsset = null;
            if (!mAllAssetsDic.TryGetValue(assetName, out objAsset))
            {
                // When the bundle does not contain the name, null is returned and nothing is
                // cached. A LoadAsset that returns null is not cached either, so it is tried again
                // on the next call.
                if(_assetbundle.Contains(assetName))//有些prefab加载时会被删掉
                {
                    objAsset = _assetbundle.LoadAsset(assetName);
                    if (objAsset != null)
                    {
                        mAllAssetsDic[assetName] = objAsset;
                    }
                }
            }
            return objAsset;
        }

        /// <summary>
        /// 更新使用时间
        /// </summary>
        public void UpdateBundleUsedTime()
        {
            PreUsedGameTime = Time.realtimeSinceStartup;
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void ReleaseResource()
        {
            // After release the bundle reference is gone, so this object must not be used for
            // loading again. The loader removes it from its dictionary before calling this.
            mAllAssetsDic.Clear();
            _assetbundle.Unload(false);

            _assetbundle = null;

            DependsAssetGroup = null;
        }
    }
}
