/*
 * Maps asset paths to bundle paths and loads objects, either through an editor-supplied delegate
 * or through BundleDependsLoad. It also loads Lua source from plain files or from encrypted
 * bundled text. The public LoadResources takes the last path segment as the resource name,
 * resolves the bundle path through mBundleNameDic or a virtual "assets/" path, then dispatches.
 * The private overload redirects UI paths through mBundleDataConfigDic before fetching the bundle
 * and loading the lowercased name. ReLoadAssetBundle fills both dictionaries and creates
 * mRuntimeData, so it must run before bundle loads or ReleaseAllAssetBundle.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace Bundle
{
    public class AssetBundleLoad
    {
        #region 框架编辑器部分
        /// <summary>
        /// 是否使用AssetBundle方式加载
        /// </summary>
        public static bool IsActiveBundleLoad
        {
            get
            {
                // Only the Windows and OSX editors read the switch from the game resource data;
                // every other platform always loads from bundles.
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
                {
                    return BundleCommon.LoadGameResData().ActiveEditorBundleLoad;
                }
                else
                    return true;
            }
        }

        //反解析Lua时根据平台读取不同的文件路径
        public static RuntimePlatform UnLoadLuaFilePlantForm
        {
            get
            {
                // Only the OSX editor maps to itself; every other platform, players included,
                // yields WindowsEditor.
                switch (Application.platform)
                {
                    case RuntimePlatform.WindowsEditor:
                        return RuntimePlatform.WindowsEditor;
                    case RuntimePlatform.OSXEditor:
                        return RuntimePlatform.OSXEditor;
                    default:
                        return RuntimePlatform.WindowsEditor;
                }
            }
        }
        #endregion

        #region 单例模式
        static AssetBundleLoad mInstance;

        //运行时Bundle依赖加载数据
        BundleDependsLoad mRuntimeData;

        /// <summary>
        /// 热更新后,重新读取AssetBundle的数据
        /// </summary>
        public void ReLoadAssetBundle()
        {
            // mRuntimeData is assigned only here, so each reload replaces the runtime loader with
            // a new, empty one.
            mRuntimeData = new BundleDependsLoad();
            //卸载原有信息
            mBundleNameDic.Clear();
            //重新读取打包的数据信息
            this.mBundleNameDic = BundleXmlNameEditor.LoadAllDataGroup(UnityEngine.Application.persistentDataPath + "/BundlePathFile.cfg");

            // The name map above is replaced by the one read from BundlePathFile.cfg under
            // persistentDataPath. The config map is cleared and refilled in place from the user
            // version file.
            mBundleDataConfigDic.Clear();
            //重新读取初始化的所有Bundle文件
            List<BundleDataConfig> listConfig = BundleXmlDataEditor.LoadAllDataGroup(BundleCommon.UserVersionPath);
            for (int i = 0; i < listConfig.Count; i++)
            {

                BundleDataConfig config = listConfig[i];
                // The indexer is used, so a duplicate mDataName keeps the last config rather than
                // throwing.
                mBundleDataConfigDic[config.mDataName] = config;
            }

        }

        public void ReleaseAllAssetBundle()
        {
            mRuntimeData.ReleaseAllAssetBundle();
        }
        /// <summary>
        /// 获取实例
        /// 直接挂在AssetBundleLoad.Instance.LoadResources
        /// </summary>
        public static AssetBundleLoad Instance
        {
            get
            {
                // Created on first access and then shared, so both dictionaries and the runtime
                // loader live on this one object.
                if (mInstance == null)
                {
                    mInstance = new AssetBundleLoad();
                }
                return mInstance;
            }
        }

        #endregion

        /// <summary>
        /// 设置编辑器模式下使用的加载方案
        /// </summary>
        /// <param name="call"></param>
        public void SetEditorModelLoadResourcesDelegate(LoadResourcesDelegate call)
        {
            // Once a delegate is set, every call to the public LoadResources goes through it and
            // bundles are skipped. LoadLuaFile is not affected because it calls the private
            // overload.
            mEditorLoadDelegate = call;
        }

        /// <summary>
        /// 编辑器模式下使用代理调用
        /// </summary>
        public delegate Object LoadResourcesDelegate(string resPath);

        //编辑器模式下的调用函数-代码逻辑处理部分
        LoadResourcesDelegate mEditorLoadDelegate;
        //逻辑代码相关End-------------------------------------------------

        /// <summary>
        /// 加载执行流程
        /// </summary>
        /// <param name="assetRelativePath"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public Object LoadResources(string assetRelativePath, string type, ref string resName)
        {
            // The name is whatever follows the last '/', so "UI/Login/LoginPanel" gives
            // "LoginPanel". Without a '/', LastIndexOf returns -1 and the whole path is kept.
            resName = assetRelativePath.Substring(assetRelativePath.LastIndexOf("/") + 1);

            // For sound and texture the full path names the bundle. For other types the last
            // segment is the asset and its folder is the bundle.
            bool needRemoveLast = (type != "sound" && type != "texture");

            string assetFilePath = GetBundleAssetPath(assetRelativePath, ref resName, needRemoveLast);

            if (mEditorLoadDelegate != null)
            {
                //读取降低登录之后的读取占用内存问题
                //关闭后对相关的动态资源处理增加部分逻辑代码
                string lowKey = assetFilePath;
                // The delegate needs a path ending with the asset name, so a dropped segment is
                // put back. For example, an unmapped prefab "UI/Login/LoginPanel" resolves to
                // "assets/ui/login" and becomes "assets/ui/login/LoginPanel".
                if (needRemoveLast)
                    lowKey = lowKey + "/" + resName;

                return mEditorLoadDelegate(lowKey);
            }
            else
            {

                // With no ref argument, this resolves to the private three-string overload.
                return LoadResources(assetFilePath, resName, type);
            }

        }

        /// <summary>
        /// 读取bundle
        /// </summary>
        /// <param name="pathOfAssetFile"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private UnityEngine.Object LoadResources(string pathOfAssetFile, string name, string type)
        {

            UnityEngine.Object obj = null;
            BundleDependsData bundleData = null;

            //解决动态UI文件所属的Bundlede问题
            pathOfAssetFile = LoadUIWithDynamicLoad(pathOfAssetFile);

            bundleData = mRuntimeData.GetBundleAsset(pathOfAssetFile, type);

            // When the runtime loader finds no bundle, null is returned.
            if (bundleData == null)
                return obj;

            // A scene bundle is still fetched above, but null is returned instead of an object.
            if (type == "scene")
                return obj;

            // The asset is looked up by its lowercased name.
            string objName = name.ToLower();

            obj = bundleData.LoadBundleAsset(objName);

            return obj;
        }

        /// <summary>
        /// 解决UI文件资源Bundle问题
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        private string LoadUIWithDynamicLoad(string res)
        {
            //解决实际路径与相对路径问题
            string realRes = res;

            BundleDataConfig config = null;

            //编辑器下不需要进行data生成，保证编辑期间人员资源更新
            string key = "_" + res.Replace("/", "_") + ".package";
            // The key is built from the bundle path, so "assets/ui/login" becomes
            // "_assets_ui_login.package". On a match, the config's RelativePath replaces the path,
            // with "_compress" removed and its first character dropped. Without a match the path
            // is returned unchanged.
            if (mBundleDataConfigDic.TryGetValue(key, out config))
            {
                realRes = config.RelativePath.Replace("_compress", "").Substring(1);
            }
            return realRes;
        }

        /// <summary>
        /// //动态加载处理是一个处理方案，这里进行提取映射关系
        /// </summary>
        /// <param name="resName"></param>
        /// <returns></returns>
        public List<string> TranslateBundleAssetName(string resName)
        {
            // Collects newFileName from every entry whose key ends with resName, so a short name
            // can match several entries. With no match, the input name itself is the single
            // result.
            List<string> listName = new List<string>();
            foreach (var pair in this.mBundleNameDic)
            {
                if (pair.Key.EndsWith(resName))
                {
                    listName.Add(pair.Value.newFileName);
                }
            }

            //没有找到相关的动态加载资源
            if (listName.Count == 0)
            {
                listName.Add(resName);
            }

            return listName;
        }

        //根据打包工具提供的文件列表/*查找对应的虚拟Bundle地址*/-----------------------------
        Dictionary<string, BundleNameXMLData> mBundleNameDic = new Dictionary<string, BundleNameXMLData>();
        Dictionary<string, BundleDataConfig> mBundleDataConfigDic = new Dictionary<string, BundleDataConfig>();

        /// <summary>
        /// 资源bundle加载调用，使用编辑器数据
        /// </summary>
        private string GetBundleAssetPath(string orPath, ref string resName, bool needRemoveLast)
        {

            string bundlePath = orPath;

            // The lookup key is "assets_" plus the path with spaces removed, lowercased and with
            // '/' turned into '_'. For example, "UI/Login Panel/Btn" gives
            // "assets_ui_loginpanel_btn".
            string bundleName = "assets_" + orPath.Replace(" ", "").ToLower().Replace("/", "_");

            BundleNameXMLData data = null;

            //资源尽可能使用原始地址
            if (mBundleNameDic.Count > 0 && mBundleNameDic.TryGetValue(bundleName, out data))
            {
                // A mapped entry overrides both the resource name and the bundle path, and
                // needRemoveLast is not applied to it.
                resName = data.newFileName;
                bundlePath = data.BundleName;
            }
            else
            {
                bundlePath = GetVirtualBundlePath(orPath, needRemoveLast);
            }

            // Both branches are lowercased here, so bundle lookups always see lower case.
            return bundlePath.ToLower();
        }

        /// <summary>
        /// 获取虚拟Bundle路径
        /// </summary>
        /// <param name="res"></param>
        /// <returns></returns>
        private string GetVirtualBundlePath(string res, bool needRemoveLast)
        {
            string virtualAssetBundlePath = res.ToLower().Replace(" ", "");

            //去掉最后一级目录
            if (needRemoveLast)
            {
                // Only a '/' after the first character counts. "ui/login/panel" becomes "ui/login"
                // and then "assets/ui/login", while "panel" or "/panel" stay whole.
                if (virtualAssetBundlePath.LastIndexOf("/") > 0)
                    virtualAssetBundlePath = virtualAssetBundlePath.Remove(virtualAssetBundlePath.LastIndexOf("/"));
            }

            return "assets/" + virtualAssetBundlePath;
        }
        //根据打包工具提供的列表/*查找对应的虚拟Bundle地址-----------------------------结束*/

        #region 加载Lua代码

        private static AES_CBCEncodeForLua aes = new AES_CBCEncodeForLua();
        static string _LUA_FileADDLocalDir_ = Application.dataPath + "/";
        /// <summary>
        /// 加载lua代码,两种AssetBundle加载方式
        /// </summary>
        public static string LoadLuaFile(string path)
        {
            string content = string.Empty;

            if (!IsActiveBundleLoad)
            {
                // For example, "Lua/Main" becomes dataPath + "/Lua/Main.lua". A missing file
                // leaves content as the empty string.
                string fileName = TranslateRegularFileAbsolutePath(path);

                if (File.Exists(fileName))
                    content = File.ReadAllText(fileName);

            }
            else
            {
                string resName = path.Substring(path.LastIndexOf("/") + 1);
                // needRemoveLast is false, so an unmapped script path, lowercased and prefixed
                // with "assets/", names its own bundle.
                string bundleLowUrl = Instance.GetBundleAssetPath(path, ref resName, false);

                // Uses the private overload directly, so the editor delegate never serves Lua. The
                // text asset holds Base64 ciphertext; Decode throws on invalid Base64 and yields
                // an empty string when decryption fails.
                TextAsset luaCode = Instance.LoadResources(bundleLowUrl, resName, "textasset") as TextAsset;
                if (luaCode != null)
                    content = aes.Decode(luaCode.text);
            }
            return content;
        }

        //Lua文件操作根据版本读取不同的路径、
        static int _gameID = -1;
        //应用程序跟地址
        static int _appID = -1;
        public static void SetGameID(int value)
        {
            _gameID = value;
        }

        public static void SetAppID(int value)
        {
            _appID = value;
        }


        private static string TranslateRegularFileAbsolutePath(string oriFilePath)
        {
            return _LUA_FileADDLocalDir_ + oriFilePath + ".lua";
        }
        #endregion


    }

}
