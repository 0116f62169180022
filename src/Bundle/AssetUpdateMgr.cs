/*
 * Runs the asset update flow and relays every status message to the UI delegate. BeginUpdate
 * initialises BundleCommon, then either compares local versions at once or first fetches the
 * remote version through GetBundleUrl. The comparison hands its list to GetDownLoadSizeInfo. A
 * non-empty remote list goes to the UI with its size calculation so ConfirmUpdate can start that
 * download; other successful results download straight away. ConfirmDownLoad receives the flag
 * from AssetDownload: after a local pass it stores the game code and checks the remote version,
 * and after a remote pass it reports completion.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;


namespace Bundle
{
    //资源更新--入口管理----上一个版本接口确保不变-对算法进行重新设计
    public class AssetUpdateMgr
    {
        /// <summary>
        /// 进度信息代理
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="des"></param>
        /// <param name="progress"></param>
        /// <param name="param"></param>
        public delegate void DownLoadProgressDelegate(UpdateAssetMsgType MsgType, string des, float progress, object param);


        /// <summary>
        /// 用于更新界面
        /// </summary>
        DownLoadProgressDelegate mDownLoadProgressDelegate = null;


        /// <summary>
        /// 设置界面更新的函数回调，这里根据Bundle版本进行更新
        /// </summary>
        /// <param name="call"></param>
        public void SetDownLoadCallBack(DownLoadProgressDelegate call, VoidActionCallBack LoadCompelete)
        {
            this.mDownLoadProgressDelegate = call;
            mCompeleteCallBack = LoadCompelete;
        }

        VoidActionCallBack mCompeleteCallBack;
        GetBundleUrl mCheckAssetUrl = new GetBundleUrl();
        AssetVersionCompare mLocalVersionCompare = new AssetVersionCompare();
        AssetDownload mDownLoadAssetObj = new AssetDownload();
        string assetDataCompareKey = "AssetDataCompareVersion";
        public void BeginUpdate(List<string> assetIDGroup)
        {
            BundleCommon.Init(assetIDGroup);

            // When the stored game code differs, the local comparison runs without contacting the
            // remote server first.
            if (CheckIfAnotherGame())
            {
                BeginCheckNewVersion(false);
            }
            else
            {
                mCheckAssetUrl.CompareNewVersion(BeginCheckNewVersion, this, true);
            }
        }

        bool CheckIfAnotherGame()
        {
            if (AssetBundleLoad.IsActiveBundleLoad)
            {
                string gameCode = PlayerPrefs.GetString(assetDataCompareKey, "empty");
                // "empty" is the default when the key was never saved, so a first run counts as
                // another game unless the resource text equals it. With bundle loading off in the
                // editor this returns false.
                return gameCode != Resources.Load<TextAsset>("BundleVersionCode").text;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 启动获取新版本数据处理逻辑   
        /// </summary>
        void BeginCheckNewVersion(bool isCompelete)
        {
            mLocalVersionCompare.BeginCompare(this, isCompelete, GetDownLoadSizeInfo);
        }

        /// <summary>
        /// 获取下载文件的大小
        /// </summary>
        /// <param name="isSucess"></param>
        /// <param name="isRemote"></param>
        /// <param name="list"></param>
        void GetDownLoadSizeInfo(bool isSucess, bool isRemote, List<BundleDataConfig> list, string newVersionMD5)
        {
            DownloadAssetSizeCaculate caculate = new DownloadAssetSizeCaculate(list, isRemote, newVersionMD5);
            if (isSucess)
            {
                // Only remote updates with files to fetch wait for the user, and the size
                // calculation goes to the UI as its parameter. A failed comparison leads to no
                // further step here.
                if (list.Count > 0 && isRemote)
                {
                    UpdateProgress(UpdateAssetMsgType.DownLoadAssetSizeShow, "", 0, caculate);
                }
                else
                    mDownLoadAssetObj.BeginDownLoadAsset(this, caculate, ConfirmDownLoad);
            }
        }

        public void ConfirmUpdate(DownloadAssetSizeCaculate caculate)
        {
            mDownLoadAssetObj.BeginDownLoadAsset(this, caculate, ConfirmDownLoad);
        }


        /// <summary>
        /// 启动资源下载
        /// </summary>
        /// <param name="isCancel"></param>
        void ConfirmDownLoad(bool isCancel)
        {
            // The flag is AssetDownload's IsNetLoad. False means a local pass just ended, so the
            // current code is saved and the remote version checked. True means the remote pass
            // ended and the update is complete.
            if (!isCancel)
            {
                PlayerPrefs.SetString(assetDataCompareKey, Resources.Load<TextAsset>("BundleVersionCode").text);
                mCheckAssetUrl.CompareNewVersion(BeginCheckNewVersion, this, true);
            }
            else
            {
                //完成界面更新信息
                UpdateProgress(UpdateAssetMsgType.DownLoadAsset, BundleCommon.LoadGameResData().mUpdateMsgData.AssetLoadComplete, 1);

                // SetDownLoadCallBack has to have set this before an update reaches this point.
                mCompeleteCallBack();
            }
        }

        public void UpdateProgress(UpdateAssetMsgType MsgType, string des, float progress)
        {
            UpdateProgress(MsgType, des, progress, null);
        }

        public void UpdateProgress(UpdateAssetMsgType MsgType, string des, float progress, object param)
        {
            // Without a UI delegate, progress messages are dropped.
            if (mDownLoadProgressDelegate != null)
                mDownLoadProgressDelegate(MsgType, des, progress, param);
        }

        /// <summary>
        /// 两个按钮的提示：确定与取消的回调一起作为参数传给界面
        /// </summary>
        public void UpdateProgress(UpdateAssetMsgType MsgType, string des, float progress, VoidActionCallBack sureCall, VoidActionCallBack cancelCall)
        {
            // The UI gets both callbacks as a two-element array in the object parameter, confirm
            // first.
            UpdateProgress(MsgType, des, progress, new VoidActionCallBack[] { sureCall, cancelCall });
        }



    }
}
