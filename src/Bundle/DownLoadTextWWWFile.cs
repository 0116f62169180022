/*
 * Fetches a text file on a coroutine and hands the text to a callback that fires once; the version
 * check uses it for the MD5 file. It uses the same routing and timeout as the byte downloader, but
 * reports progress after each frame's wait. A WWW failure passes an empty string, while a missing
 * local file gives false with null text.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace Bundle
{
    public class DownLoadTextWWWFile
    {
        private string mUrl;

        private DownLoadTxtFileCallBack mFinishCallBack;

        private DownLoadBundleFileProgressCallBack mFileProgress;

        /// <summary>
        /// Exposes the running request; it is disposed when the using block in the download
        /// coroutine ends, after the callback has returned.
        /// </summary>
        public WWW mWWW;

        public DownLoadTextWWWFile(string url, DownLoadTxtFileCallBack callBack, DownLoadBundleFileProgressCallBack progressCallBack)
        {
            mUrl = url;
            mFinishCallBack = callBack;
            mFileProgress = progressCallBack;

            if (IsLoadResourceFromLocalAssetBundle(url))
                MonoInstance.Instance.StartCoroutine(_DownLoadDateFromResources());
            else
                MonoInstance.Instance.StartCoroutine(_DownLoadDate());
        }

        private IEnumerator _DownLoadDate()
        {
            using (mWWW = new WWW(mUrl))
            {
                //下载时间最长
                float timeOut = BundleCommon.LoadGameResData().DownLoadDataTimeOut;
                // Uses the same per-frame countdown as the byte downloader; a request still
                // pending when it reaches zero is reported as failed.
                while (!mWWW.isDone && timeOut > 0)
                {
                    timeOut -= Time.deltaTime;
                    yield return null;
                    if (mFileProgress != null)
                        mFileProgress(mWWW.progress);
                }
                bool isSucess = mWWW.isDone && string.IsNullOrEmpty(mWWW.error);
                if (!isSucess)
                    Debug.LogWarning(mWWW.error);

                if (mFinishCallBack != null)
                {
                    DownLoadTxtFileCallBack tempCallBack = mFinishCallBack;
                    mFinishCallBack = null;
                    tempCallBack(isSucess, isSucess ? mWWW.text : "");
                }
            }
        }

        private IEnumerator _DownLoadDateFromResources()
        {
            yield return null;

            bool hasFile = false;
            string fileStr = null;
            if (File.Exists(mUrl))
            {
                fileStr = File.ReadAllText(mUrl);
                hasFile = true;
            }

            // Unlike the WWW route, this route calls the callback without a null check, so a
            // non-null callback must be supplied.
            DownLoadTxtFileCallBack tempCallBack = mFinishCallBack;
            mFinishCallBack = null;
            tempCallBack(hasFile, fileStr);
        }

        private bool IsLoadResourceFromLocalAssetBundle(string url)
        {
            return Application.platform == RuntimePlatform.IPhonePlayer && (!url.StartsWith("http://") && !url.StartsWith("https://"));
        }
    }
}
