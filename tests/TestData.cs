using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Bundle;
using SharpCompress.Compressors.LZMA;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Sets the Application paths once for the whole run and makes the data the update and the loader read.
/// </summary>
public static class TestData
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "bundle-tests-" + Guid.NewGuid().ToString("N"));
    public static readonly string Persistent = Path.Combine(Root, "persistent");
    public static readonly string Streaming = Path.Combine(Root, "streaming");

    static TestData()
    {
        Application.dataPath = AppContext.BaseDirectory;
        Application.persistentDataPath = Persistent;
        Application.streamingAssetsPath = Streaming;
    }

    /// <summary>Empties persistentDataPath and streamingAssetsPath.</summary>
    public static void Reset()
    {
        foreach (string folder in new[] { Persistent, Streaming })
        {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
        }
    }

    /// <summary>A stand-in bundle: a zip with one entry per name/text pair.</summary>
    public static byte[] Bundle(params string[] nameAndText)
    {
        MemoryStream stream = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
        {
            for (int i = 0; i < nameAndText.Length; i += 2)
            {
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(nameAndText[i]).Open()))
                    writer.Write(nameAndText[i + 1]);
            }
        }
        return stream.ToArray();
    }

    /// <summary>LZMA-alone: properties, the size (all ones with an end marker), the packed data.</summary>
    public static void WriteLzma(string file, byte[] data, bool endMarker)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        MemoryStream packed = new MemoryStream();
        LzmaStream encoder = new LzmaStream(new LzmaEncoderProperties(endMarker), false, packed);
        encoder.Write(data, 0, data.Length);
        encoder.Dispose();
        using (FileStream output = File.Create(file))
        {
            output.Write(encoder.Properties, 0, encoder.Properties.Length);
            output.Write(BitConverter.GetBytes(endMarker ? -1L : data.Length), 0, 8);
            packed.WriteTo(output);
        }
    }

    /// <summary>
    /// Writes the bundles (key, bundle bytes) LZMA-packed at their RelativePath (the first with an end
    /// marker, the rest with their size), the version list and VersionMd5File.txt into folder, and
    /// returns the list.
    /// </summary>
    public static List<BundleDataConfig> Publish(string folder, string md5, params object[] keyAndBundle)
    {
        List<BundleDataConfig> list = new List<BundleDataConfig>();
        for (int i = 0; i < keyAndBundle.Length; i += 2)
        {
            string key = (string)keyAndBundle[i];
            byte[] bundle = (byte[])keyAndBundle[i + 1];
            BundleDataConfig config = new BundleDataConfig { mDataName = "_" + key.Replace("/", "_") + ".package", RelativePath = "/" + key + "_compress", mMD5 = Md5Help.Md5Buffer(bundle), mFileSize = bundle.Length };
            WriteLzma(folder + config.RelativePath, bundle, i == 0);
            list.Add(config);
        }
        string xml = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        BundleXmlDataEditor.SaveDataGroupToXml(list, xml);
        WriteLzma(Path.Combine(folder, "VersionConfig.Cfg_Compress"), File.ReadAllBytes(xml), true);
        File.WriteAllText(Path.Combine(folder, "VersionMd5File.txt"), "MD5:" + md5);
        return list;
    }

    /// <summary>Runs frames until the update completes or nothing is left to run (20 s at most).</summary>
    public static void RunFrames(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && MonoBehaviour.RunFrame() && clock.Elapsed.TotalSeconds < 20)
        {
        }
    }
}
