/*
 * Tests for the asset update, run end to end against folders on disk. Each test prepares the
 * persistent and streaming folders and a file-based remote through TestData, runs the update
 * manager frame by frame, and then checks the callbacks it raised and the files it left behind.
 * FirstRun builds the starting state that both update tests share. UpdateScreen answers the size
 * prompt by confirming it, so a run can finish without input. The Application paths and the loaded
 * game data are shared static state, which is why the assembly runs tests one at a time.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Bundle;
using UnityEngine;
using Xunit;

public class UpdateTests
{
    static readonly string Server = Path.Combine(TestData.Root, "server");
    /// <summary>
    /// The bundles are published under res/1 inside the server folder, while the configured address
    /// points at the server folder itself.
    /// </summary>
    static readonly string Remote = Path.Combine(Server, "res", "1");

    /// <summary>The game's update screen, as the example plays it: confirms the size, records the rest.</summary>
    class UpdateScreen
    {
        public AssetUpdateMgr Mgr = new AssetUpdateMgr();
        public List<UpdateAssetMsgType> Messages = new List<UpdateAssetMsgType>();
        public string LastTips;
        public object LastParam;
        public string RemoteUrlAtFailure;
        public bool Compelete;

        public UpdateScreen Run()
        {
            // Run resets the flag and the message list so that a reused screen, as in the last
            // part of the second test, starts fresh.
            Compelete = false;
            Messages.Clear();
            Mgr.SetDownLoadCallBack(OnProgress, delegate () { Compelete = true; });
            Mgr.BeginUpdate(new List<string> { BundleCommon.LoadGameResData().AppGameID.ToString() });
            return Frames();
        }

        public UpdateScreen Frames()
        {
            // RunFrames also stops when no frame work is left, so a run that is waiting on a
            // message box comes back with Compelete still false.
            TestData.RunFrames(() => Compelete);
            return this;
        }

        void OnProgress(UpdateAssetMsgType type, string des, float progress, object param)
        {
            // Per-file progress is dropped so that Messages holds only prompts and outcomes, and
            // the tests can compare exact sequences.
            if (type == UpdateAssetMsgType.DownLoadAsset)
                return;
            Messages.Add(type);
            LastTips = des;
            LastParam = param;
            if (type == UpdateAssetMsgType.DownLoadAssetFailed)
                RemoteUrlAtFailure = BundleCommon.RemoteUrl;
            if (type == UpdateAssetMsgType.DownLoadAssetSizeShow)
                Mgr.ConfirmUpdate((DownloadAssetSizeCaculate)param);
        }
    }

    static string AssetText(string file)
    {
        // Only the first entry is read, since each bundle from TestData.Bundle here holds a single
        // entry.
        using (ZipArchive zip = ZipFile.OpenRead(file))
        using (StreamReader reader = new StreamReader(zip.Entries[0].Open()))
            return reader.ReadToEnd();
    }

    /// <summary>
    /// streamingAssets holds login, common and old; the remote changes login, keeps common, drops
    /// old and adds new, and serves only the two bundles that changed.
    /// </summary>
    static List<BundleDataConfig> FirstRun(out UpdateScreen screen)
    {
        TestData.Reset();
        // The server folder is deleted as well, because the second test moves it away and back.
        if (Directory.Exists(Server))
            Directory.Delete(Server, true);
        BundleCommon.LoadGameResData().OutServerUrl = new List<string> { "file://" + Server };
        byte[] common = TestData.Bundle("Common.txt", "common v1");
        TestData.Publish(TestData.Streaming, "local", "assets/ui/login", TestData.Bundle("LoginPanel.prefab", "login v1"), "assets/ui/common", common, "assets/ui/old", TestData.Bundle("Old.txt", "old"));
        List<BundleDataConfig> remote = TestData.Publish(Remote, "remote", "assets/ui/login", TestData.Bundle("LoginPanel.prefab", "login v2"), "assets/ui/new", TestData.Bundle("New.txt", "new"), "assets/ui/common", common);
        // Common's packed file is removed from the remote, so the run can end with "common v1"
        // only if common comes from streamingAssets, where its MD5 matches.
        File.Delete(Remote + "/assets/ui/common_compress");
        // An empty Url means no new-app prompt. The second test shows that a non-empty Url raises
        // UpdateMsgBox.
        File.WriteAllText(Path.Combine(Remote, "NewVersionFile.txt"), "{\"Url\":\"\",\"Tips\":\"\"}");
        screen = new UpdateScreen().Run();
        return remote;
    }

    [Fact]
    public void FirstRun_ExtractsStreamingAssetsThenDownloadsOnlyWhatChanged()
    {
        UpdateScreen screen;
        List<BundleDataConfig> remote = FirstRun(out screen);

        Assert.True(screen.Compelete);
        Assert.Equal(new[] { UpdateAssetMsgType.DownLoadAssetSizeShow }, screen.Messages);
        string ui = Path.Combine(TestData.Persistent, "assets", "ui");
        Assert.Equal("login v2", AssetText(Path.Combine(ui, "login")));
        Assert.Equal("common v1", AssetText(Path.Combine(ui, "common")));
        Assert.Equal("new", AssetText(Path.Combine(ui, "new")));
        // old is missing from the list, so a bundle that the remote dropped is not left in
        // persistent.
        Assert.Equal(new[] { "common", "login", "new" }, Directory.GetFiles(ui).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(remote.Select(c => c.mDataName + c.mMD5).OrderBy(n => n), BundleXmlDataEditor.LoadAllDataGroup(BundleCommon.UserVersionPath).Select(c => c.mDataName + c.mMD5).OrderBy(n => n));
        Assert.Equal("MD5:remote", File.ReadAllText(BundleCommon.UserVersionMd5FilePath));
    }

    [Fact]
    public void LaterRuns_NothingNewNoticeUrlAndMissingRemote()
    {
        UpdateScreen screen;
        FirstRun(out screen);
        // With every remote bundle gone, any download would fail, so a clean completion shows that
        // nothing was fetched.
        foreach (string bundle in Directory.GetFiles(Remote, "*_compress", SearchOption.AllDirectories))
            File.Delete(bundle);

        //nothing new: completes without asking or downloading
        screen = new UpdateScreen().Run();
        Assert.True(screen.Compelete);
        Assert.Empty(screen.Messages);

        //a notice with a Url asks for the new app
        File.WriteAllText(Path.Combine(Remote, "NewVersionFile.txt"), "{\"Url\":\"http://app/new\",\"Tips\":\"new app\"}");
        screen = new UpdateScreen().Run();
        Assert.False(screen.Compelete);
        Assert.Equal(new[] { UpdateAssetMsgType.UpdateMsgBox }, screen.Messages);
        Assert.Equal("new app", screen.LastTips);
        // The message box carries two callbacks.
        Assert.Equal(2, ((VoidActionCallBack[])screen.LastParam).Length);
        File.WriteAllText(Path.Combine(Remote, "NewVersionFile.txt"), "{\"Url\":\"\",\"Tips\":\"\"}");

        //no remote: fails once every address was tried, the retry goes on once the files are there
        //(here on its last try, at the second address)
        string second = Path.Combine(TestData.Root, "second");
        // Neither folder exists yet; the second address gets files only when the server folder is
        // moved there.
        BundleCommon.LoadGameResData().OutServerUrl = new List<string> { "file://" + Path.Combine(TestData.Root, "first"), "file://" + second };
        screen = new UpdateScreen().Run();
        Assert.Equal(new[] { UpdateAssetMsgType.DownLoadAssetFailed }, screen.Messages);
        Assert.Equal(BundleCommon.BundleConfigPath[1], screen.RemoteUrlAtFailure);
        Directory.Move(Server, second);
        ((VoidActionCallBack)screen.LastParam)();
        Assert.True(screen.Frames().Compelete);

        //the same screen later, with no remote again, fails after the same tries
        Directory.Move(second, Server);
        screen.Run();
        Assert.Equal(new[] { UpdateAssetMsgType.DownLoadAssetFailed }, screen.Messages);
        Assert.Equal(BundleCommon.BundleConfigPath[1], screen.RemoteUrlAtFailure);
    }

    [Fact]
    public void Download_FailsOnceTheTimeOutPasses()
    {
        TestData.Reset();
        //a server that takes the connection and never answers
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        GameResDataBase data = BundleCommon.LoadGameResData();
        float timeOut = data.DownLoadDataTimeOut;
        // The shorter timeout keeps the test quick. It is restored in finally because the game
        // data is shared with the other tests.
        data.DownLoadDataTimeOut = 0.5f;
        try
        {
            bool? result = null;
            new BundleDownLoadDate("http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/x", (isSucess, bytes) => result = isSucess);
            // The 20 s limit in RunFrames bounds this wait if the timeout never fires.
            TestData.RunFrames(() => result != null);
            Assert.False(result);
        }
        finally
        {
            data.DownLoadDataTimeOut = timeOut;
            server.Stop();
        }
    }
}
