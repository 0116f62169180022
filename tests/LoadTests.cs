/*
 * Tests bundle loading against files written into persistentDataPath. Setup writes small bundles,
 * a manifest, a version record and a rename record for the chosen platform, then reloads. Each
 * test then asks LoadResources, LoadLuaFile or a BundleDependsLoad for assets and compares names
 * and texts. The platform is a static field, so the Windows editor test puts it back to
 * LinuxPlayer in finally.
 */
using System.Collections.Generic;
using System.IO;
using Bundle;
using UnityEngine;
using Xunit;

public class LoadTests
{
    /// <summary>
    /// Used to store the Lua entry encoded, so a LoadLuaFile test that gets plain text back shows
    /// the loader decodes it.
    /// </summary>
    static readonly AES_CBCEncodeForLua Aes = new AES_CBCEncodeForLua();

    /// <summary>
    /// Writes the bundles, the platform's manifest (the first three listed are preloaded at once),
    /// UserVersion.cfg and BundlePathFile.cfg into persistentDataPath, then reloads.
    /// </summary>
    static void Setup(RuntimePlatform platform)
    {
        TestData.Reset();
        Application.platform = platform;
        // The manifest file name carries the platform name, e.g. "Assetbundle_LinuxPlayer"; login
        // is the only bundle with a dependency, common.
        Write("Assetbundle_" + platform, "AssetBundleManifest", "assets/lua/main:\nassets/ui/sound/click:\nassets/ui/renamed:\nassets/ui/login: assets/ui/common\nassets/ui/common:\n");
        Write("assets/lua/main", "main.txt", Aes.Encode("print('main')"));
        Write("assets/ui/sound/click", "Click.wav", "click");
        Write("assets/ui/renamed", "Panel.prefab", "panel");
        Write("assets/ui/login", "LoginPanel.prefab", "login panel");
        Write("assets/ui/common", "Common.txt", "common");
        // A version record whose RelativePath points at the login bundle; the Moved path check
        // relies on it.
        BundleXmlDataEditor.SaveDataGroupToXml(new List<BundleDataConfig> { new BundleDataConfig { mDataName = "_assets_ui_moved.package", RelativePath = "/assets/ui/login_compress", mMD5 = "1" } }, BundleCommon.UserVersionPath);
        // A rename record: the resource name for UI/Other/Thing maps to the renamed bundle and the
        // asset name Panel.
        BundleXmlNameEditor.SaveDataGroupToXml(new List<BundleNameXMLData> { new BundleNameXMLData { ResName = "assets_ui_other_thing", BundleName = "assets/ui/renamed", newFileName = "Panel" } }, Path.Combine(TestData.Persistent, "BundlePathFile.cfg"), null);
        // Runs after all files are written, so the loader starts from them.
        AssetBundleLoad.Instance.ReLoadAssetBundle();
    }

    static void Write(string key, string entry, string text)
    {
        byte[] bundle = TestData.Bundle(entry, text);
        // On the Windows editor the bundle bytes are XORed before writing, as the editor test then
        // checks.
        if (Application.platform == RuntimePlatform.WindowsEditor)
            BundleCommon.BCutEncrypt(bundle);
        string file = Path.Combine(TestData.Persistent, key);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bundle);
    }

    static string Load(string path, string type)
    {
        string resName = null;
        TextAsset asset = AssetBundleLoad.Instance.LoadResources(path, type, ref resName) as TextAsset;
        // Gives "name:text", or "name:null" when nothing was found.
        return resName + ":" + (asset == null ? "null" : asset.text);
    }

    [Fact]
    public void LoadResources_LoadsTheAssetOfItsBundleWithTheDependency()
    {
        Setup(RuntimePlatform.LinuxPlayer);

        Assert.Equal("LoginPanel:login panel", Load("UI/Login/LoginPanel", "gameobject"));
        // Common is deleted after login was loaded and still loads afterwards; it is not among the
        // three bundles preloaded at once, so login's load must have brought it in as a
        // dependency.
        File.Delete(Path.Combine(TestData.Persistent, "assets/ui/common"));
        Assert.Equal("Common:common", Load("UI/Common/Common", "gameobject"));
    }

    [Fact]
    public void LoadResources_FindsTheBundleOfEachPath()
    {
        Setup(RuntimePlatform.LinuxPlayer);

        //sound and texture keep the last path part in the bundle name
        Assert.Equal("Click:click", Load("UI/Sound/Click", "sound"));
        Assert.Equal("Click:click", Load("UI/Sound/Click", "texture"));
        // Without the sound or texture rule the last path part is dropped, so the lookup misses
        // the click bundle and gives null, while the name is still Click.
        Assert.Equal("Click:null", Load("UI/Sound/Click", "gameobject"));
        //BundlePathFile.cfg gives the bundle and the new name
        Assert.Equal("Panel:panel", Load("UI/Other/Thing", "gameobject"));
        Assert.Equal(new[] { "Panel" }, AssetBundleLoad.Instance.TranslateBundleAssetName("thing"));
        // A name with no rename record comes back unchanged as a one-element array.
        Assert.Equal(new[] { "nothing" }, AssetBundleLoad.Instance.TranslateBundleAssetName("nothing"));
        //a UserVersion.cfg record gives the bundle of its RelativePath
        Assert.Equal("LoginPanel:login panel", Load("UI/Moved/LoginPanel", "gameobject"));
        Assert.Equal("print('main')", AssetBundleLoad.LoadLuaFile("lua/main"));
    }

    [Fact]
    public void WindowsEditor_LoadsEncryptedBundlesAndLuaFromDataPath()
    {
        try
        {
            Setup(RuntimePlatform.WindowsEditor);
            // Zip data starts with "PK", so a first byte other than 'P' shows the file was XORed;
            // the next load shows it is still read.
            Assert.NotEqual((byte)'P', File.ReadAllBytes(Path.Combine(TestData.Persistent, "assets/ui/login"))[0]);
            Assert.Equal("LoginPanel:login panel", Load("UI/Login/LoginPanel", "gameobject"));

            // On the editor platform Lua comes from a .lua file under dataPath, not from a bundle.
            string lua = Path.Combine(Application.dataPath, "LuaTest", "main.lua");
            Directory.CreateDirectory(Path.GetDirectoryName(lua));
            File.WriteAllText(lua, "print('editor')");
            Assert.Equal("print('editor')", AssetBundleLoad.LoadLuaFile("LuaTest/main"));
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
    }

    [Fact]
    public void EditorDelegate_GetsThePathAndGivesTheResult()
    {
        Setup(RuntimePlatform.LinuxPlayer);
        TextAsset editorAsset = new TextAsset("editor");
        string asked = null;
        AssetBundleLoad.Instance.SetEditorModelLoadResourcesDelegate(delegate (string path) { asked = path; return editorAsset; });
        try
        {
            string resName = null;
            Assert.Same(editorAsset, AssetBundleLoad.Instance.LoadResources("UI/Login/LoginPanel", "gameobject", ref resName));
            // The delegate gets the lowercased asset folder under "assets/" with the file name in
            // its own case, and its result is returned as is.
            Assert.Equal("assets/ui/login/LoginPanel", asked);
        }
        finally
        {
            // Cleared in finally because Instance is shared by all tests.
            AssetBundleLoad.Instance.SetEditorModelLoadResourcesDelegate(null);
        }
    }

    [Fact]
    public void Release_LoadsTheBundleAgainFromDisk()
    {
        Setup(RuntimePlatform.LinuxPlayer);
        Assert.Equal("LoginPanel:login panel", Load("UI/Login/LoginPanel", "gameobject"));
        Write("assets/ui/login", "LoginPanel.prefab", "login panel v2");
        // Rewriting the file does not change the result while the bundle stays loaded.
        Assert.Equal("LoginPanel:login panel", Load("UI/Login/LoginPanel", "gameobject"));

        AssetBundleLoad.Instance.ReleaseAllAssetBundle();
        // After ReleaseAllAssetBundle the bundle is read from disk again and gives the new text.
        Assert.Equal("LoginPanel:login panel v2", Load("UI/Login/LoginPanel", "gameobject"));

        BundleDependsLoad depends = new BundleDependsLoad();
        depends.GetBundleAsset("assets/ui/common", "").LoadBundleAsset("common");
        Write("assets/ui/common", "Common.txt", "common v2");
        // Releasing one bundle by name on a separate BundleDependsLoad makes its next
        // GetBundleAsset read the rewritten file.
        depends.ReleaseAssetBundle("assets/ui/common");
        Assert.Equal("common v2", ((TextAsset)depends.GetBundleAsset("assets/ui/common", "").LoadBundleAsset("common")).text);
    }
}
