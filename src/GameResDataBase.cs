/*
 * Serializable configuration for resource loading and updates: a ScriptableObject holding server
 * addresses, the asset folder, the editor bundle switch, a download timeout, sub-game entries and
 * the texts shown during an update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable]
public class SubGameData
{
    public string subGameRes;
    public int Version;
}
[Serializable]
public class UpdateMsgData
{
    /// <summary>
    /// 资源下载大小提示 {0}表示字符串替代
    /// </summary>
    public string SizeTips = "需要更新{0}M资源，是否更新？";
    //继续查询
    public string NetErrorTips = "网络不通畅，更新文件失败，是否继续？";
    //资源已经加载完毕
    public string AssetLoadComplete = "资源加载完毕";
    public string CompareFile = "比对更新文件中";
    public string Verification = "正在验证资源";
    public string GetAssetUrl = "正在获取更新资源地址";
    /// <summary>
    /// 解压提示
    /// </summary>
    public string DeCompressTips = "正在解压资源，解压过程不消耗流量({2})";
    /// <summary>
    ///  //下载文件提示
    /// </summary>
    public string DownLoadFileTips = "正在下载补丁:{0}/{1}M";
}
public class GameResDataBase : ScriptableObject
{
    public int AppGameID;
    public List<string> OutServerUrl;          //外网地址
    public List<string> InnerServerUrl;        //内网地址
    public string AssetResParentPath;          // 资源相对目录
    public bool ActiveEditorBundleLoad;        //编辑器环境是否采用AssetBundle方式加载,  
    public float DownLoadDataTimeOut = 30f; //下载时间超时

    public UpdateMsgData mUpdateMsgData;
    public int[] IncludeGameID;
    public SubGameData[] SubGameGroup;
}
