/************************************
/
////////////资源下载
/
/
/
*************************************/

using UnityEngine;
using System.Collections.Generic;
using System.IO;
using ZipTool;


namespace Bundle
{
    /// <summary>
    /// Downloads a list of bundle files with at most MaxLoadCount requests in flight. Each file is
    /// written under persistentDataPath, LZMA-decompressed, and its config buffered. Failed files
    /// are retried only when the UI runs the callback sent with DownLoadAssetFailed. When nothing
    /// is waiting or in flight and no file failed, the buffered configs and new version MD5 are
    /// saved and the completion callback receives IsNetLoad.
    /// </summary>
    public class AssetDownload
    {

        /// <summary>
        /// 同时下载最大文件数量
        /// </summary>
        int MaxLoadCount = 8;

        /// <summary>
        /// Files not yet started; each entry is removed as its request begins.
        /// </summary>
        List<BundleDataConfig> mWaitDownList = new List<BundleDataConfig>();

        /// <summary>
        /// Files whose download failed; they move back into the waiting list on retry.
        /// </summary>
        List<BundleDataConfig> mWaitDownAgainList = new List<BundleDataConfig>();

        /// <summary>
        /// 临时更新的bundle数据
        /// </summary>
        Dictionary<string, BundleDataConfig> mTempUpdateData = new Dictionary<string, BundleDataConfig>();

        ///当前已经加载的字节数
        long mHadLoadFileSize = 0;

        /// <summary>
        /// Requests in flight: raised when a request starts and lowered in its callback whether it
        /// succeeded or not.
        /// </summary>
        int mCurrentLoadCount = 0;

        bool IsNetLoad = false;

        private BoolParamActionCallBack mCallBack;
        public AssetUpdateMgr mParent;

        /// <summary>
        /// 当前下载的大小统计数据
        /// </summary>
        private DownloadAssetSizeCaculate mSizeCaculate;

        public delegate void FinishDelegate();

        /// <summary>
        /// 启动资源下载
        /// </summary>
        /// <param name="downListCaculate">下载详细列表</param>
        /// <param name="notifyCallBack">下载收尾函数</param>
        public void BeginDownLoadAsset(AssetUpdateMgr parent, DownloadAssetSizeCaculate downListCaculate, BoolParamActionCallBack notifyCallBack)
        {
            mParent = parent;
            IsNetLoad = downListCaculate.IsRemoteUrl;

            mSizeCaculate = downListCaculate;

            List<BundleDataConfig> downloadList = downListCaculate.mVersionDataConfig;

            mTempUpdateData.Clear();

            mCallBack = notifyCallBack;

            // This is the caller's list object itself, so removing started entries also empties
            // the size calculation's mVersionDataConfig.
            mWaitDownList = downloadList;

            if (mWaitDownList.Count == 0)
            {
                // An empty list still finishes normally: the cache is saved, the MD5 file is
                // written and the callback runs.
                DownLoadFinish();
            }
            else
            {
                BeginNextLoadFile();
            }
        }

        /// <summary>
        /// 启动下个文件进行检查
        /// </summary>
        private void BeginNextLoadFile()
        {
            //从最大到最小遍历列表
            for (int i = mWaitDownList.Count - 1; i >= 0; i--)
            {
                // nextFile is a new local on each pass, so each callback lambda keeps its own
                // config.
                BundleDataConfig nextFile = mWaitDownList[i];

                // The list is walked from the end so removing the current entry shifts no
                // unvisited one. With 20 waiting and none in flight, entries 19 down to 12 start
                // and 12 stay waiting.
                if (mCurrentLoadCount >= MaxLoadCount) return;

                //获取文件的Url地址
                string fileUrl = GetCheckBundleUrl(nextFile);

                //待处理的下载列表
                DownLoadBytesFileCallBack call = (isSucess, bytes) =>
                {
                    //回调处理对象
                    OnLoadFileCallBack(isSucess, bytes, nextFile);
                };

                //下载bundle资源执行
                new BundleDownLoadDate(fileUrl, call);

                mCurrentLoadCount++;

                mWaitDownList.Remove(nextFile);
            }
        }


        /// <summary>
        /// 获取检查assetBundle的策略，线网url或者本地streaming地址
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string GetCheckBundleUrl(BundleDataConfig data)
        {
            // Remote mode appends RelativePath and a random suffix to RemoteUrl. Local mode reads
            // the same relative path from StreamingAssets through a converted local URL.
            string filePathUrl = string.Empty;

            //从网络检查或者从android本地检查资源
            if (IsNetLoad)
                filePathUrl = BundleCommon.RemoteUrl + data.RelativePath + BundleCommon.GetRandomUrl(true);
            else
                filePathUrl = BundleCommon.TranslationLocalWwwUrl(Application.streamingAssetsPath + data.RelativePath);

            return filePathUrl;
        }


        /// <summary>
        /// 单个下载器完成回调函数
        /// </summary>
        /// <param name="isSucess"></param>
        /// <param name="bytes"></param>
        /// <param name="data"></param>
        private void OnLoadFileCallBack(bool isSucess, byte[] bytes, BundleDataConfig data)
        {
            if (isSucess)
            {
                //文件写本地
                string fileLoadPath = Application.persistentDataPath + data.RelativePath;

                // Both the downloaded path and its "_compress"-stripped output path must resolve
                // under persistentDataPath. Otherwise nothing is written, the file is not queued
                // again and its size is not counted, though the in-flight count is still lowered
                // below.
                if (IsUnderPersistentDataPath(fileLoadPath) && IsUnderPersistentDataPath(fileLoadPath.Replace("_compress", "")))
                {
                    //文件夹创建
                    string dir = fileLoadPath.Remove(fileLoadPath.LastIndexOf("/"));
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                    // Any older copy is deleted first, then the bytes are written whole.
                    if (File.Exists(fileLoadPath))
                    {
                        File.Delete(fileLoadPath);
                    }
                    File.WriteAllBytes(fileLoadPath, bytes);

                    //解压写入文件
                    DecompressFile(data, fileLoadPath);

                    // The file counts toward progress only after it has been written and
                    // decompressed.
                    mSizeCaculate.OnAssetDownLoad(data);
                }
                else
                {
                    Debug.LogError("资源路径无效: " + data.RelativePath);
                }
            }
            else
            {
                // Failed files wait here until every request has finished.
                mWaitDownAgainList.Add(data);
            }


            //下载成功--失败都进行锁关闭
            mCurrentLoadCount--;

            //计算当前下载进度请求
            float p = mSizeCaculate.CurrentDownloadSize / mSizeCaculate.MaxSize;
            //防止分子分母为0的情况，直接设置下载进度为1
            if (float.IsNaN(p)) p = 1f;
            // The template's {0} and {1} get the current and total file sizes and {2} the
            // percentage, so a ratio of 0.25 prints as "25.0%". Remote runs show the download
            // text; local runs show the decompression text.
            UpdateMsgData content = BundleCommon.LoadGameResData().mUpdateMsgData;
            mParent.UpdateProgress(UpdateAssetMsgType.DownLoadAsset, string.Format(IsNetLoad ? content.DownLoadFileTips : content.DeCompressTips, mSizeCaculate.CurrentDownLoadFileSize, mSizeCaculate.AllFileSize, p.ToString("0.0%")), p);

            //启动下个文件下载任务
            BeginNextLoadFile();

            //全部下载完毕
            if (mWaitDownList.Count == 0 && mCurrentLoadCount == 0)
            {
                //对文件传输失败进行处理
                DealWithDownLoadFail();
            }
        }


        /// <summary>
        /// 判断路径是否位于persistentDataPath目录之下
        /// </summary>
        private static bool IsUnderPersistentDataPath(string path)
        {
            // The root is normalised, its trailing separators are trimmed and one separator is
            // added back. This stops a sibling folder whose name merely begins with the root's
            // name from passing. The comparison is ordinal and case-sensitive.
            string root = Path.GetFullPath(Application.persistentDataPath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path);
            return full.StartsWith(root, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// 单个资源下载失败的情况进行处理。
        /// </summary>
        private void DealWithDownLoadFail()
        {
            //没有传输失败的数量
            if (mWaitDownAgainList.Count > 0)
            {
                // The retry moves all failed files back to the waiting list and restarts
                // downloads; it runs only when the UI calls it.
                VoidActionCallBack call = () =>
                {
                    //将资源全部加入到当前传输列表中
                    for (int i = 0; i < mWaitDownAgainList.Count; i++)
                        mWaitDownList.Add(mWaitDownAgainList[i]);

                    mWaitDownAgainList.Clear();

                    //开始下载
                    BeginNextLoadFile();
                };

                mParent.UpdateProgress(UpdateAssetMsgType.DownLoadAssetFailed, "", 0, call);
            }
            else
                DownLoadFinish();
        }

        /// <summary>
        /// 对相应的资源进行解压缩
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileLoadPath"></param>
        private void DecompressFile(BundleDataConfig data, string fileLoadPath)
        {
            // The output path is the download path with "_compress" removed. An existing output is
            // deleted before decompressing, and the compressed file is deleted afterwards.
            string unCompressFileName = fileLoadPath.Replace("_compress", "");
            if (File.Exists(unCompressFileName))
            {
                File.Delete(unCompressFileName);
            }
            ZipCompressTool.DecompressFileLZMA(fileLoadPath, unCompressFileName);
            if (File.Exists(fileLoadPath))
                File.Delete(fileLoadPath);
            // Keyed by mDataName, so a re-downloaded file replaces its earlier entry.
            if (mTempUpdateData.ContainsKey(data.mDataName))
                mTempUpdateData[data.mDataName] = data;
            else
                mTempUpdateData.Add(data.mDataName, data);
            mHadLoadFileSize += data.mFileSize;

            // Treating mFileSize as bytes, buffered configs are written out once more than 10 MB
            // has been decompressed since the last save. For example, 11,000,000 bytes is about
            // 10.49 and triggers a save.
            float nowFileSize = (mHadLoadFileSize / 1024.0f / 1024.0f);
            if (nowFileSize > 10)
            {
                SaveCacheUpdateData();
            }

        }

        /// <summary>
        /// 保存缓冲流中的更新文件列表
        /// </summary>
        public void SaveCacheUpdateData()
        {
            // Copies the buffered configs to a list, clears the buffer and size counter, then
            // saves them to the user version file. With nothing buffered it does nothing.
            if (mTempUpdateData.Count > 0)
            {
                List<BundleDataConfig> list = new List<BundleDataConfig>();
                foreach (BundleDataConfig config in mTempUpdateData.Values)
                {
                    list.Add(config);
                }
                mTempUpdateData.Clear();
                mHadLoadFileSize = 0;
                BundleXmlDataEditor.SaveDataGroupToXml(list, BundleCommon.UserVersionPath);
            }
        }

        /// <summary>
        /// 下载完毕
        /// </summary>
        private void DownLoadFinish()
        {

            // Flushes the remaining configs, then replaces the MD5 file with the new version's MD5
            // before calling back.
            SaveCacheUpdateData();

            if (File.Exists(BundleCommon.UserVersionMd5FilePath))
                File.Delete(BundleCommon.UserVersionMd5FilePath);

            File.WriteAllText(BundleCommon.UserVersionMd5FilePath, mSizeCaculate.NewVerionMD5);

            if (mCallBack != null)
                mCallBack(IsNetLoad);
        }
    }
}
