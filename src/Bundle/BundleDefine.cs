/*
 * Declares the callback signatures and message kinds shared by the update and loading code, plus a
 * global enum of loadable asset kinds. UpdateAssetMsgType values tell the update UI what to show.
 * The version check, for example, sends DownLoadAssetFailed for the retry prompt and UpdateMsgBox
 * for the app-update dialog.
 */
using System.Collections.Generic;

public enum LoadBundleType
{
    texture = 0,
    gameobject = 1,
    sound = 2,
    textasset = 3,
    asset = 4,
    scene = 5,
}

namespace Bundle
{
    public delegate void CompareBundleVersionCallBack(bool sucess, bool isRemote, List<BundleDataConfig> newVersion, string newVersionMD5);
    public delegate void DownLoadBundleFileProgressCallBack(float progress);
    public delegate void DownLoadBytesFileCallBack(bool sucess, byte[] callbackObj);
    public delegate void DownLoadTxtFileCallBack(bool sucess, string callbackObj);
    public delegate void LoadBundleObjectFileCallBack(bool sucess, UnityEngine.Object callbackObj);
    /// <summary>
    /// The XML savers pass a status text and the item index divided by the item count, which stays
    /// below 1.
    /// </summary>
    public delegate void SaveBundleVersionFileProgressCallBack(string tips, float progress);
    public delegate void VoidActionCallBack();

    public enum UpdateAssetMsgType
    {
        /// <summary>
        /// DownLoadAsset carries a download fraction, as sent by the version check's progress
        /// handler.
        /// </summary>
        DownLoadAsset = 0,
        DownLoadAssetSizeShow = 1,
        DownLoadAssetFailed = 2,
        UpdateMsgBox = 3,
        UpdateValue = 4,
    }
}
