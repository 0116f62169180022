/*
 * Holds the game configuration, server addresses and local paths shared by updating and loading.
 * LoadGameResData reads GameResData through Resources once and caches it. Init builds one address
 * per server from that data, and GetActiveRemoteUrl then walks those addresses in turn, so Init
 * must run before it. The remaining members build local file URLs and paths under
 * persistentDataPath, and apply a reversible XOR to the head of a byte array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Bundle
{
    /// <summary>
    /// 资源更新与加载共用的配置、地址和路径
    /// </summary>
    public static class BundleCommon
    {
        /// <summary>
        /// Cached by LoadGameResData; if Resources.Load gives null it stays null and the load is
        /// tried again on the next call.
        /// </summary>
        static GameResDataBase mGameResData;

        //所有服务器的资源地址
        public static List<string> BundleConfigPath = new List<string>();
        //当前使用的资源地址
        public static string RemoteUrl;
        /// <summary>
        /// Starts at -1 so that the first GetActiveRemoteUrl after Init picks index 0.
        /// </summary>
        static int mActiveUrlIndex = -1;

        public static GameResDataBase LoadGameResData()
        {
            if (mGameResData == null)
                mGameResData = Resources.Load<GameResDataBase>("GameResData");
            return mGameResData;
        }

        /// <summary>
        /// 根据资源ID生成每个服务器的资源地址，编辑器下使用内网地址
        /// </summary>
        public static void Init(List<string> assetIDGroup)
        {
            GameResDataBase data = LoadGameResData();
            List<string> serverGroup = data.OutServerUrl;
            // Editor platforms use the inner server list instead of the outer one.
            if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                serverGroup = data.InnerServerUrl;

            BundleConfigPath.Clear();
            mActiveUrlIndex = -1;
            for (int i = 0; i < serverGroup.Count; i++)
            {
                BundleConfigPath.Add(serverGroup[i] + "/" + data.AssetResParentPath + "/" + string.Join("/", assetIDGroup.ToArray()));
            }
        }

        /// <summary>
        /// 轮换到下一个资源地址
        /// </summary>
        public static string GetActiveRemoteUrl()
        {
            // The index wraps, so with three addresses successive calls give 0, 1, 2, 0.
            mActiveUrlIndex = (mActiveUrlIndex + 1) % BundleConfigPath.Count;
            RemoteUrl = BundleConfigPath[mActiveUrlIndex];
            return RemoteUrl;
        }

        //防止缓存的随机参数
        public static string GetRandomUrl(bool isRandom)
        {
            // Ticks changes on every call, so each URL differs and cached copies are not reused.
            return isRandom ? "?v=" + DateTime.Now.Ticks : "";
        }

        /// <summary>
        /// 本地文件的WWW地址，Android与iPhone直接使用路径
        /// </summary>
        public static string TranslationLocalWwwUrl(string path)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
                return path;
            return "file://" + path;
        }

        public static string UserVersionPath
        {
            get { return Application.persistentDataPath + "/UserVersion.cfg"; }
        }

        public static string UserVersionMd5FilePath
        {
            get { return Application.persistentDataPath + "/UserVersionMd5.txt"; }
        }

        public static RuntimePlatform CurrentPlantForm
        {
            get { return Application.platform; }
        }

        /// <summary>
        /// 对文件头1024字节进行异或，再调用一次即还原
        /// </summary>
        public static void BCutEncrypt(byte[] bytes)
        {
            byte[] key = Encoding.ASCII.GetBytes(AES_CBCEncodeForLua.mKey);
            int length = Math.Min(1024, bytes.Length);
            // The key repeats over the bytes: with an n-byte key, byte n is XORed with key byte 0
            // again.
            for (int i = 0; i < length; i++)
                bytes[i] ^= key[i % key.Length];
        }
    }
}
