/*
 * Decides which version entries need downloading by checking a version fingerprint first and the
 * full version list only if it changed. BeginCompare stores the update manager, remote flag and
 * result callback, then downloads VersionMd5File.txt. If that text differs from the saved local
 * copy, GetRemoteVersion fetches and decompresses the version config into a temp file, and
 * CompareRemoteVersionFile diffs it against the user version list. Stale cached files are deleted
 * and removed from the user version XML before the callback receives the new entries and the
 * remote MD5 text. Failed downloads report DownLoadAssetFailed with a retry that restarts from the
 * MD5 download.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using ZipTool;

namespace Bundle
{
    public class AssetVersionCompare : BaseBundleCompare
    {
        /// <summary>
        /// Receives one result per comparison: a success flag, the remote flag, the entries to
        /// download and the remote MD5 text. It may be null, in which case no result is reported.
        /// </summary>
        private CompareBundleVersionCallBack mCallBack;

        /// <summary>
        /// 是否获取远程数据
        /// </summary>
        private bool mIsRemote = false;

        /// <summary>
        /// 远程资源更新管理器
        /// </summary>
        private AssetUpdateMgr mUpdateMgr;

        /// <summary>
        /// 远程的版本读取
        /// </summary>
        private string mRemoteMd5Str = "";

        /// <summary>
        /// 开始检查更新
        /// </summary>
        public void BeginCompare(AssetUpdateMgr updateMgr, bool isRemote, CompareBundleVersionCallBack callBack)
        {
            mUpdateMgr = updateMgr;
            mIsRemote = isRemote;
            mCallBack = callBack;
            GetRemoteVersionMd5File();
        }

        /// <summary>
        /// 获取版本Md5文件
        /// </summary>
        private void GetRemoteVersionMd5File()
        {
            //这里可以从本地服务器获取
            string baseUrl = mIsRemote ? BundleCommon.RemoteUrl : BundleCommon.TranslationLocalWwwUrl(Application.streamingAssetsPath);
            // The suffix from BundleCommon.GetRandomUrl goes after the file name and depends on
            // the remote flag; the same base URL is reused later for the version config.
            string checkMd5InfoUrl = baseUrl + "/VersionMd5File.txt" + BundleCommon.GetRandomUrl(mIsRemote);

            DownLoadTxtFileCallBack downLoadTxtCallBack = delegate (bool isSucess, string callBackStr)
            {
                //如果是正确情况，判断是否符合MD5格式
                if (isSucess)
                {
                    // An empty body still counts as success here; only non-empty text without the
                    // "MD5:" prefix is rejected.
                    if (!string.IsNullOrEmpty(callBackStr))
                    {
                        if (!callBackStr.StartsWith("MD5:"))
                        {
                            isSucess = false;
                        }
                    }
                }

                if (!isSucess)
                {
                    Debug.Log("GetRemoteVersionMd5FileError:" + checkMd5InfoUrl);
                    // The manager gets this method as the retry action, so a retry starts a new
                    // download of the MD5 file rather than reusing the old request.
                    VoidActionCallBack voidCallBack = GetRemoteVersionMd5File;
                    mUpdateMgr.UpdateProgress(UpdateAssetMsgType.DownLoadAssetFailed, "", 0, voidCallBack);
                }
                else
                {
                    //开始从本地读取
                    bool isNeedDownLoad = true;
                    // Kept even when nothing is downloaded, because both result paths hand it back
                    // to the caller.
                    mRemoteMd5Str = callBackStr;

                    //如果获取的远程Md5配置就是空的类型
                    if (string.IsNullOrEmpty(callBackStr) || callBackStr.Equals("MD5:Empty"))
                    {
                        // An empty body or the literal "MD5:Empty" means there is no list to
                        // compare, so the callback gets an empty list.
                        isNeedDownLoad = false;
                    }
                    else
                    {
                        //从本地获取版本Md5为空的时候，需要下载
                        if (File.Exists(BundleCommon.UserVersionMd5FilePath))
                        {
                            // If no local MD5 file exists, isNeedDownLoad stays true, so the
                            // version config is fetched. The check that follows is an exact
                            // ordinal match of the whole text, prefix included, so any extra
                            // whitespace counts as a change.
                            string localMd5 = File.ReadAllText(BundleCommon.UserVersionMd5FilePath);
                            //判断和目标是否一致
                            isNeedDownLoad = callBackStr != localMd5;
                            Debug.Log("GetLocalMd5File:" + localMd5);
                        }
                    }

                    //需要更新时下载版本配置，否则直接返回
                    if (isNeedDownLoad)
                    {
                        // After decompression the config is written to TempRemoteVersion.Cfg, and
                        // that path is passed on to CompareRemoteVersionFile.
                        string versionConfigUrl = baseUrl + "/VersionConfig.Cfg_Compress" + BundleCommon.GetRandomUrl(mIsRemote);
                        string versionTempPath = Application.persistentDataPath + "/TempRemoteVersion.Cfg";

                        //获取配置文件说明
                        GetRemoteVersion(versionConfigUrl, versionTempPath, true,
                            BundleCommon.LoadGameResData().mUpdateMsgData.Verification,
                            delegate ()
                            {
                                //检查版本
                                CompareRemoteVersionFile(versionTempPath);
                            });
                    }
                    else
                    {
                        if (mCallBack != null)
                        {
                            mCallBack(true, mIsRemote, new List<BundleDataConfig>(), mRemoteMd5Str);
                        }
                    }

                }
            };

            //开始更新
            new DownLoadTextWWWFile(checkMd5InfoUrl, downLoadTxtCallBack,
                delegate (float progress)
                {
                    mUpdateMgr.UpdateProgress(UpdateAssetMsgType.DownLoadAsset, BundleCommon.LoadGameResData().mUpdateMsgData.Verification, progress);
                });
        }

        /// <summary>
        /// Downloads and decompresses the file at url, replaces fileToSave with the result, then
        /// calls callBack. On failure with isLogUrl set, it logs and offers a retry that restarts
        /// the whole check from the MD5 file. With isLogUrl false, a failure falls through instead:
        /// the old file is still deleted, nothing is written, and callBack runs.
        /// </summary>
        public void GetRemoteVersion(string url, string fileToSave, bool isLogUrl, string tipStr, VoidActionCallBack callBack)
        {
            GetCompressConfigCallBack downLoadFinish = (sucess, bytes) =>
            {
                if (!sucess && isLogUrl)
                {
                    Debug.Log("GetVersionFileError" + url);

                    //重试
                    VoidActionCallBack voidCallBack = GetRemoteVersionMd5File;
                    mUpdateMgr.UpdateProgress(UpdateAssetMsgType.DownLoadAssetFailed, "", 0, voidCallBack);
                }
                else
                {
                    //生成配置文件到缓存目录去
                    if (File.Exists(fileToSave))
                        File.Delete(fileToSave);
                    if (bytes != null)
                        File.WriteAllBytes(fileToSave, bytes);

                    //返回
                    callBack();
                }
            };

            DownLoadCompressServerConfig(url, tipStr, downLoadFinish);
        }

        /// <summary>
        /// 获取压缩的服务器配置文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="tipStr"></param>
        /// <param name="finishCallBack"></param>
        private void DownLoadCompressServerConfig(string url, string tipStr, GetCompressConfigCallBack finishCallBack)
        {
            // Stages the download through two files in persistentDataPath. The raw bytes go to
            // TempConfigData_Compress, DecompressFileLZMA writes TempConfigData, and that file is
            // read back before both are removed. The success flag is forwarded unchanged, and
            // tempBytes stays null when no bytes arrived.
            DownLoadBytesFileCallBack versionCallBack = delegate (bool sucess, byte[] callbackbytes)
             {
                 string decompressFilePath = Application.persistentDataPath + "/TempConfigData";
                 string compressFilePath = decompressFilePath + "_Compress";
                 byte[] tempBytes = null;
                 if (callbackbytes != null)
                 {
                     File.WriteAllBytes(compressFilePath, callbackbytes);
                     //解压缩文件
                     ZipCompressTool.DecompressFileLZMA(compressFilePath, decompressFilePath, null);
                     tempBytes = File.ReadAllBytes(decompressFilePath);
                     if (File.Exists(decompressFilePath))
                         File.Delete(decompressFilePath);

                     if (File.Exists(compressFilePath))
                         File.Delete(compressFilePath);
                 }
                 finishCallBack(sucess, tempBytes);
             };

            new BundleDownLoadDate(url, versionCallBack,
                       delegate (float progress)
                       {
                           mUpdateMgr.UpdateProgress(UpdateAssetMsgType.DownLoadAsset, tipStr, progress);
                       });
        }

        private delegate void GetCompressConfigCallBack(bool sucess, byte[] bytes);

        /// <summary>
        /// 判断路径是否位于指定目录之内
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // The trailing separator stops a sibling such as /data/app2 from matching the base
            // /data/app. GetFullPath resolves any .. segments before the ordinal, case-sensitive
            // prefix test.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullBase, System.StringComparison.Ordinal);
        }

        /// <summary>
        /// 比较远程的版本数据
        /// </summary>
        private void CompareRemoteVersionFile(string remoteBytesFileString)
        {

            mUpdateMgr.UpdateProgress(UpdateAssetMsgType.DownLoadAsset, BundleCommon.LoadGameResData().mUpdateMsgData.CompareFile, 0);

            List<BundleDataConfig> localFileData = BundleXmlDataEditor.LoadAllDataGroup(BundleCommon.UserVersionPath);
            List<BundleDataConfig> remoteFileData = BundleXmlDataEditor.LoadAllDataGroup(remoteBytesFileString);

            List<BundleDataConfig> newFileData = new List<BundleDataConfig>();
            // CompareVersionData fills both lists through its ref parameters; newFileData is what
            // the caller finally receives.
            List<BundleDataConfig> deleteFileData = new List<BundleDataConfig>();
            //比较远程和本地的差异
            CompareVersionData(localFileData, remoteFileData, ref newFileData, ref deleteFileData);

            //删除需要更新的数据
            //删除缓存目录和 Xml文件
            float deleteCount = deleteFileData.Count;
            List<string> deleteFileNameGroup = new List<string>();
            for (int i = 0; i < deleteFileData.Count; i++)
            {
                BundleDataConfig delConfig = deleteFileData[i];
                // Every "_compress" in the relative path is removed before it is appended to
                // persistentDataPath. The file is deleted only if the result resolves inside that
                // folder and exists.
                string filePath = Application.persistentDataPath + delConfig.RelativePath.Replace("_compress", "");
                //删除缓存目录下的文件
                if (IsInsideFolder(Application.persistentDataPath, filePath) && File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
				// Progress is i / deleteCount, read before the increment, so 4 deletions report 0,
				// 0.25, 0.5 and 0.75. With no deletions the loop is skipped, so the division never
				// runs with a zero divisor.
				mUpdateMgr.UpdateProgress (UpdateAssetMsgType.DownLoadAsset, BundleCommon.LoadGameResData ().mUpdateMsgData.CompareFile, i / deleteCount);
                deleteFileNameGroup.Add(delConfig.mDataName);
            }

            //移除UserVersion的数据
            BundleXmlDataEditor.RemoveDataGroupFromXml(deleteFileNameGroup, BundleCommon.UserVersionPath);

            if (mCallBack != null)
            {
                mCallBack(true, mIsRemote, newFileData, mRemoteMd5Str);
            }
        }
    }
}
