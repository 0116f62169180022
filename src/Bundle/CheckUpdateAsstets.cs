/*
 * Downloads a small notice text from the active remote address and decides whether the player must
 * install a new app version before asset updating goes on. A failed reply, or one that does not
 * look like the expected JSON, is retried by running the whole check again. Once the try count
 * equals the number of BundleConfigPath entries, the UI is asked to show a retry button instead. A
 * valid notice with a Url shows a message box whose actions open that Url or quit the app. An
 * empty Url hands control back through the stored callback with the restart flag.
 */
using System;
using UnityEngine;

namespace Bundle
{
    public delegate void BoolParamActionCallBack(bool flag);
    [Serializable]
    public class AssetUrlData
    {
        public string Tips = string.Empty;
        public string Url = string.Empty;
    }
    public class GetBundleUrl
    {
        private AssetUpdateMgr AssetUpdateScript;
        private BoolParamActionCallBack GetNewVersionUrlSuccessCallBack;
        private bool ReStartUpdateing;
        /// <summary>
        /// The counter lives on the instance across recursive calls and is reset when the retry
        /// prompt is shown or a check succeeds.
        /// </summary>
        private int TryCounter = 0;
        //是否提示更新
        public void CompareNewVersion(BoolParamActionCallBack CallBack, AssetUpdateMgr script, bool reStart)
        {
            GetNewVersionUrlSuccessCallBack = CallBack;
            AssetUpdateScript = script;
            ReStartUpdateing = reStart;

            string url = BundleCommon.GetActiveRemoteUrl() + "/NewVersionFile.txt" + BundleCommon.GetRandomUrl(reStart);
            TryCounter++;
            new DownLoadTextWWWFile(url, new DownLoadTxtFileCallBack((isSucess, str) =>
            {
                if (isSucess == false || IsJsonOrDefault(str) == false)
                {
                    Debug.Log("GetNewVersionFileError:" + url);
                    VoidActionCallBack VoidAction = delegate()
                    {
                        CompareNewVersion(GetNewVersionUrlSuccessCallBack, AssetUpdateScript, ReStartUpdateing);
                    };
                    // The counter is raised before each download. With 3 entries, the first and
                    // second failures retry at once, and the third shows the retry button.
                    if (TryCounter == BundleCommon.BundleConfigPath.Count)
                    {
                        //按钮提示重试
                        AssetUpdateScript.UpdateProgress(UpdateAssetMsgType.DownLoadAssetFailed, "", 0, VoidAction);
                        // The reset lets the retry button start a fresh round with the full number
                        // of tries.
                        TryCounter = 0;
                    }
                    else
                    {
                        VoidAction();
                    }
                }
                else
                {  //判断是否需要更新
                    TryCounter = 0;
                    // JsonUtility fills only the fields named Url and Tips. A field that is absent
                    // from the text keeps its default empty string.
                    AssetUrlData jsonData = JsonUtility.FromJson<AssetUrlData>(str);
                    if (string.IsNullOrEmpty(jsonData.Url) == false)
                    {
                        VoidActionCallBack exitDLg = delegate()
                        {
                            Application.OpenURL(jsonData.Url);
                        };
                        VoidActionCallBack exitApp = delegate()
                        {
                            Application.Quit();
                        };
                        AssetUpdateScript.UpdateProgress(UpdateAssetMsgType.UpdateMsgBox, jsonData.Tips, 0, exitDLg, exitApp);
                    }
                    else
                    {
                        GetNewVersionUrlSuccessCallBack(ReStartUpdateing);
                    }
                }
            }), new DownLoadBundleFileProgressCallBack(DownLoadProgressCallBack));
        }
        private void DownLoadProgressCallBack(float progress)
        {
            AssetUpdateScript.UpdateProgress(UpdateAssetMsgType.DownLoadAsset, BundleCommon.LoadGameResData().mUpdateMsgData.GetAssetUrl, progress);
        }
        private bool AllowUpdate(string str)
        {
            return true;
        }

        private bool IsJsonOrDefault(string str)
        {
            // The whole reply must start with '{' directly followed by "Url" or "Tips" (case
            // ignored) and end with '}'. {"Tips":"x","Url":""} matches, while leading whitespace
            // or a reply spread over several lines does not, since '.' stops at line breaks.
            string pattern = "^{(\"Url\"|\"Tips\").+}$";
            var regex = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            return regex.IsMatch(str);
        }
    }
}
