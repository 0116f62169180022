/*
 * Compares the local package list with the remote one by package name and fills two lists owned by
 * the caller: packages to download and local packages to delete. A package is downloaded when it
 * is missing locally or when its MD5 or relative path differs, and in that case the old local
 * record also goes to the removal list. Local packages absent from the remote list are removed as
 * well. Results are appended without clearing, and a null remote list leaves both lists untouched.
 */
using System;
using System.Collections.Generic;

namespace Bundle
{
    public class BaseBundleCompare
    {
        public void CompareVersionData(List<BundleDataConfig> localVersion, List<BundleDataConfig> remoteVersion, ref List<BundleDataConfig> newBundleData,ref List<BundleDataConfig> removeDataGroup)
        {
            if (remoteVersion != null)
            {
                //用字典来遍历
                Dictionary<string, BundleDataConfig> localDic = new Dictionary<string, BundleDataConfig>();
                for(int i =0;i< localVersion.Count;i++)
                {
                    // If the local list holds the same name twice, the later record wins, and both
                    // are still checked in the final removal pass.
                    localDic[localVersion[i].mDataName] = localVersion[i];
                }
                Dictionary<string, BundleDataConfig> remoteDic = new Dictionary<string, BundleDataConfig>();

                for (int i = 0; i < remoteVersion.Count; i++)
                {
                    BundleDataConfig remoteItem = remoteVersion[i];
                    BundleDataConfig localItem;
                    if (localDic.TryGetValue(remoteItem.mDataName, out localItem))//在本地目录找到了对应的md5文件名
                    {
                        if (IsNewBundleData(remoteItem, localItem))
                        {
                            newBundleData.Add(remoteItem);
                            removeDataGroup.Add(localItem);
                        }
                    }
                    else
                    {
                        //加入下载队列
                        newBundleData.Add(remoteItem);
                    }

                    remoteDic[remoteItem.mDataName] = remoteVersion[i];
                }

                //这里考虑本地的资源不要
                for (int i = 0; i < localVersion.Count; i++)
                {
                    BundleDataConfig item;
                    if (!remoteDic.TryGetValue(localVersion[i].mDataName, out item))
                    {
                        // Local names the remote list no longer has are marked for removal only,
                        // never for download.
                        removeDataGroup.Add(localVersion[i]);
                    }
                }
            }
            else
                UnityEngine.Debug.Log("后台无任何配置表信息");
        }

        private bool IsNewBundleData(BundleDataConfig newXmlData, BundleDataConfig oldXmlData)
        {
            // Either difference counts. A package with the same MD5 that moved to another folder
            // is still treated as new.
            var isMd5Changed = !newXmlData.mMD5.Equals(oldXmlData.mMD5);
            var isPathChanged = !newXmlData.RelativePath.Equals(oldXmlData.RelativePath);

            return isMd5Changed || isPathChanged;
        }
    }
}
