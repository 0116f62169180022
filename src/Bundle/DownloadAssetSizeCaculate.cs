/*
 * Sums the byte sizes of a download list once, at construction, and adds each file's size as it is
 * reported done, giving both totals as megabyte strings for display.
 */
using System.Collections.Generic;

namespace Bundle
{
    /// <summary>
    /// 下载列表的大小统计
    /// </summary>
    public class DownloadAssetSizeCaculate
    {
        //待下载的列表，下载过程中会被清空
        public List<BundleDataConfig> mVersionDataConfig;
        public bool IsRemoteUrl;
        public string NewVerionMD5;

        //总字节数
        public float MaxSize;
        //已下载字节数
        public float CurrentDownloadSize;

        public DownloadAssetSizeCaculate(List<BundleDataConfig> list, bool isRemote, string newVersionMD5)
        {
            mVersionDataConfig = list;
            IsRemoteUrl = isRemote;
            NewVerionMD5 = newVersionMD5;
            // MaxSize is fixed here, so it keeps the full total even after the list is emptied
            // during the download.
            for (int i = 0; i < list.Count; i++)
                MaxSize += list[i].mFileSize;
        }

        /// <summary>
        /// 单个文件下载完成
        /// </summary>
        public void OnAssetDownLoad(BundleDataConfig data)
        {
            CurrentDownloadSize += data.mFileSize;
        }

        //总大小(M)
        public string AllFileSize
        {
            // For example, 1572864 bytes gives "1.50".
            get { return (MaxSize / 1024f / 1024f).ToString("0.00"); }
        }

        //已下载大小(M)
        public string CurrentDownLoadFileSize
        {
            get { return (CurrentDownloadSize / 1024f / 1024f).ToString("0.00"); }
        }
    }
}
