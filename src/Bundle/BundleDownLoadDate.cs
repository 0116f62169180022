/*
 * Downloads a file's bytes on a coroutine and reports them once through a callback. The
 * constructor picks the route: on iPhone, a URL without an http or https scheme is read straight
 * from disk. Otherwise a WWW request runs until it is done or until DownLoadDataTimeOut seconds of
 * frame time have passed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Bundle
{
    public class BundleDownLoadDate
    {
        private DownLoadBundleFileProgressCallBack mFileProgress;

        private DownLoadBytesFileCallBack mFinishCallBack;

        private string mUrl;

        public BundleDownLoadDate(string url, DownLoadBytesFileCallBack finishCallBack, DownLoadBundleFileProgressCallBack progress = null)
        {
            mUrl = url;
            mFinishCallBack = finishCallBack;
            mFileProgress = progress;
            // The coroutine starts on MonoInstance.Instance during construction, so callers need
            // not keep a reference to this object.
            if (IsLoadResourceFromLocalAssetBundle(url))
                MonoInstance.Instance.StartCoroutine(_DownLoadDateFromResources());
            else
                MonoInstance.Instance.StartCoroutine(_DownLoadDate());
        }

        private IEnumerator _DownLoadDate()
        {
            using (WWW www = new WWW(mUrl))
            {
                //下载时间最长
                float timeOut = BundleCommon.LoadGameResData().DownLoadDataTimeOut;
                // Time.deltaTime is subtracted each frame, so a timeout of 10 allows about 600
                // frames at 60 frames per second. A request still pending after that counts as
                // failed.
                while (!www.isDone && timeOut > 0)
                {
                    timeOut -= Time.deltaTime;
                    if (mFileProgress != null)
                        mFileProgress(www.progress);
                    yield return null;
                }

                //超时后不再等待，按下载失败处理
                if (www.isDone)
                    yield return www;

                bool isSucess = www.isDone && string.IsNullOrEmpty(www.error);

                if (!isSucess)
                    Debug.Log("下载文件失败：" + www.error + ",URL:" + mUrl);
                if (mFinishCallBack != null)
                {
                    DownLoadBytesFileCallBack tempCallBack = mFinishCallBack;
                    // Clearing the field before the call makes the callback fire at most once; it
                    // gets the bytes only on success and null otherwise.
                    mFinishCallBack = null;
                    tempCallBack(isSucess, isSucess ? www.bytes : null);
                }
            }
        }

        private IEnumerator _DownLoadDateFromResources()
        {
            // Waiting one frame means the local route reports after the constructor returns, as
            // the WWW route does.
            yield return null;
            bool hasFile = false;
            byte[] bytes = null;
            if (File.Exists(mUrl))
            {
                bytes = File.ReadAllBytes(mUrl);
                hasFile = true;
            }

            if (mFinishCallBack != null)
            {
                var tempCallBack = mFinishCallBack;
                mFinishCallBack = null;
                tempCallBack(hasFile, bytes);
            }
        }

        private bool IsLoadResourceFromLocalAssetBundle(string url)
        {
            return Application.platform == RuntimePlatform.IPhonePlayer && (!url.StartsWith("http://") && !url.StartsWith("https://"));
        }
    }
}
