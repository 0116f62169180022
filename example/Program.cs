// 示例：代替引擎运行帧循环，扮演游戏的更新界面，更新完成后加载资源
// dotnet run --project example -- [--platform NAME] <persistentDataPath> <streamingAssetsPath> [<asset path> <type>]...
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Bundle;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Shared by Main, which starts the update, and the progress callback, which confirms it once
    /// the user accepts the download size.
    /// </summary>
    static AssetUpdateMgr mUpdateMgr = new AssetUpdateMgr();
    /// <summary>
    /// Set only by the completion callback; it ends the frame loop and lets assets be loaded.
    /// </summary>
    static bool mCompelete;
    /// <summary>
    /// Set when the user answers no to a prompt; the loop then stops with the update unfinished.
    /// </summary>
    static bool mStop;
    /// <summary>
    /// The last progress line printed, so that an unchanged line is not written again.
    /// </summary>
    static string mLastLine;

    public static int Main(string[] args)
    {
        int index = 0;
        // --platform is recognised only as the first argument; an unknown name makes Enum.Parse
        // throw.
        if (args.Length > 1 && args[0] == "--platform")
        {
            Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[1]);
            index = 2;
        }
        // The two required paths follow the optional platform pair, so at least 2 arguments are
        // needed, or 4 with the platform.
        if (args.Length < index + 2)
        {
            Console.Error.WriteLine("usage: [--platform NAME] <persistentDataPath> <streamingAssetsPath> [<asset path> <type>]...");
            return 2;
        }
        // CallerFilePath gives this source file's folder at build time, so dataPath is the src
        // folder beside example, where Resources.Load looks for its Resources folder.
        Application.dataPath = Path.GetFullPath(Path.Combine(SourceFolder(), "../src"));
        Application.persistentDataPath = Path.GetFullPath(args[index]);
        Application.streamingAssetsPath = Path.GetFullPath(args[index + 1]);
        Directory.CreateDirectory(Application.persistentDataPath);

        mUpdateMgr.SetDownLoadCallBack(OnUpdateProgress, delegate () { mCompelete = true; });
        // The asset ID list has one entry, the game ID from GameResData.
        mUpdateMgr.BeginUpdate(new List<string> { BundleCommon.LoadGameResData().AppGameID.ToString() });
        // The body is empty: the flags set in the callbacks end the loop, as does RunFrame
        // returning false once no coroutine is left.
        while (!mCompelete && !mStop && MonoBehaviour.RunFrame())
        {
        }
        // Reached after a no answer, or when coroutines ran out before completion; the exit code
        // is 1.
        if (!mCompelete)
        {
            Console.WriteLine("更新未完成");
            return 1;
        }

        AssetBundleLoad.Instance.ReLoadAssetBundle();
        // The remaining arguments are read as path and type pairs and an odd last one is skipped,
        // e.g. 5 arguments after the two paths give two pairs.
        for (int i = index + 2; i + 1 < args.Length; i += 2)
        {
            if (args[i + 1] == "lua")
            {
                Console.WriteLine(AssetBundleLoad.LoadLuaFile(args[i]));
                continue;
            }
            string resName = null;
            // A result that is not a TextAsset becomes null and prints the not-found text.
            TextAsset asset = AssetBundleLoad.Instance.LoadResources(args[i], args[i + 1], ref resName) as TextAsset;
            Console.WriteLine(resName + ": " + (asset != null ? asset.text : "没有找到资源"));
        }
        return 0;
    }

    /// <summary>
    /// Message types not listed here are ignored.
    /// </summary>
    static void OnUpdateProgress(UpdateAssetMsgType msgType, string des, float progress, object param)
    {
        UpdateMsgData msg = BundleCommon.LoadGameResData().mUpdateMsgData;
        switch (msgType)
        {
            case UpdateAssetMsgType.DownLoadAsset:
                string line = des + " " + progress.ToString("0%");
                // Progress is rounded to whole percent, so 0.121 and 0.124 both give 12% and print
                // only once.
                if (line != mLastLine)
                    Console.WriteLine(line);
                mLastLine = line;
                break;
            case UpdateAssetMsgType.DownLoadAssetSizeShow:
                DownloadAssetSizeCaculate caculate = (DownloadAssetSizeCaculate)param;
                // SizeTips gets the total in megabytes with two decimals; yes hands the same size
                // record back to ConfirmUpdate.
                if (Ask(string.Format(msg.SizeTips, caculate.AllFileSize)))
                    mUpdateMgr.ConfirmUpdate(caculate);
                else
                    mStop = true;
                break;
            case UpdateAssetMsgType.DownLoadAssetFailed:
                // For a failed download, param is the retry action, run on yes.
                if (Ask(msg.NetErrorTips))
                    ((VoidActionCallBack)param)();
                else
                    mStop = true;
                break;
            case UpdateAssetMsgType.UpdateMsgBox:
                // param holds two actions: the first runs on yes, the second on no.
                VoidActionCallBack[] calls = (VoidActionCallBack[])param;
                if (Ask(des))
                    calls[0]();
                else
                    calls[1]();
                break;
        }
    }

    static bool Ask(string question)
    {
        Console.Write(question + " (y/n) ");
        string answer = Console.ReadLine();
        // Only "y", after trimming and in either case, counts as yes; end of input reads as no.
        return answer != null && answer.Trim().ToLower() == "y";
    }

    static string SourceFolder([CallerFilePath] string file = "")
    {
        return Path.GetDirectoryName(file);
    }
}
