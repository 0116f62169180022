/*
 * Checks the bundle rules that need no bundle files: version comparison, the two XML record files,
 * MD5 text and the Lua AES wrapper. Config builds a record with size 10, dependency string "x#y#"
 * and RelativePath "/name_compress" unless a path is given.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Bundle;
using Xunit;

public class RuleTests
{
    static BundleDataConfig Config(string name, string md5, string path = null)
    {
        return new BundleDataConfig { mDataName = name, mMD5 = md5, RelativePath = path ?? "/" + name + "_compress", mFileSize = 10, DependDataStr = "x#y#" };
    }

    [Fact]
    public void CompareVersionData_ListsNewChangedMovedAndDropped()
    {
        // Five cases: same is unchanged, md5 has a new hash, moved has a new RelativePath, dropped
        // exists only locally and new only remotely.
        List<BundleDataConfig> local = new List<BundleDataConfig> { Config("same", "1"), Config("md5", "1"), Config("moved", "1"), Config("dropped", "1") };
        List<BundleDataConfig> remote = new List<BundleDataConfig> { Config("same", "1"), Config("md5", "2"), Config("moved", "1", "/other_compress"), Config("new", "1") };
        List<BundleDataConfig> download = new List<BundleDataConfig>();
        List<BundleDataConfig> remove = new List<BundleDataConfig>();

        new BaseBundleCompare().CompareVersionData(local, remote, ref download, ref remove);

        // Download gets the changed, moved and new remote records in remote order; remove gets the
        // changed, moved and dropped local ones.
        Assert.Equal(new[] { remote[1], remote[2], remote[3] }, download);
        Assert.Equal(new[] { local[1], local[2], local[3] }, remove);

        // A null remote list leaves both lists at the three entries each from the first call.
        new BaseBundleCompare().CompareVersionData(local, null, ref download, ref remove);
        Assert.Equal(3, download.Count);
        Assert.Equal(3, remove.Count);
    }

    [Fact]
    public void BundleXmlDataEditor_SavesUpdatesRemovesAndLoads()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Names with @, brackets and # check that such characters survive saving and removal.
        BundleXmlDataEditor.SaveDataGroupToXml(new List<BundleDataConfig> { Config("ui@2x[1]", "1"), Config("gone", "1"), Config("bad#name", "1") }, path);
        // Saving a record with a name already in the file replaces it, so the hash becomes "2".
        BundleXmlDataEditor.SaveDataGroupToXml(new List<BundleDataConfig> { Config("ui@2x[1]", "2") }, path);
        BundleXmlDataEditor.RemoveDataGroupFromXml(new List<string> { "bad#name", "gone" }, path);

        BundleDataConfig loaded = Assert.Single(BundleXmlDataEditor.LoadAllDataGroup(path));
        Assert.Equal("ui@2x[1]", loaded.mDataName);
        Assert.Equal("2", loaded.mMD5);
        Assert.Equal("/ui@2x[1]_compress", loaded.RelativePath);
        Assert.Equal(10, loaded.mFileSize);
        // The trailing # leaves no empty entry, so "x#y#" loads as two dependencies.
        Assert.Equal(new[] { "x", "y" }, loaded.mDependDataGroup);
    }

    [Fact]
    public void BundleXmlNameEditor_SavesUpdatesRemovesAndLoads()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        BundleXmlNameEditor.SaveDataGroupToXml(new List<BundleNameXMLData>
        {
            new BundleNameXMLData { ResName = "a@b[1]", BundleName = "assets/old", newFileName = "old" },
            new BundleNameXMLData { ResName = "gone", BundleName = "assets/gone", newFileName = "gone" },
            new BundleNameXMLData { ResName = "bad#name", BundleName = "assets/bad", newFileName = "bad" },
        }, path, null);
        // Records here are keyed by ResName, so this replaces the bundle and file name of
        // "a@b[1]".
        BundleXmlNameEditor.SaveDataGroupToXml(new List<BundleNameXMLData> { new BundleNameXMLData { ResName = "a@b[1]", BundleName = "assets/new", newFileName = "new" } }, path, null);
        BundleXmlNameEditor.RemoveDataGroupFromXml(new List<string> { "bad#name", "gone" }, path);

        KeyValuePair<string, BundleNameXMLData> loaded = Assert.Single(BundleXmlNameEditor.LoadAllDataGroup(path));
        Assert.Equal("a@b[1]", loaded.Key);
        Assert.Equal("assets/new", loaded.Value.BundleName);
        Assert.Equal("new", loaded.Value.newFileName);
    }

    [Fact]
    public void Md5Help_GivesLowerAndUpperCaseDigestsOfTheSameBytes()
    {
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Md5Help.Md5Sum("abc"));
        // Both digest the same three ASCII bytes and differ only in letter case.
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Md5Help.Md5Buffer(Encoding.ASCII.GetBytes("abc")));
    }

    [Fact]
    public void AesForLua_DecodesWhatItEncodesAndGivesEmptyForOtherBytes()
    {
        AES_CBCEncodeForLua aes = new AES_CBCEncodeForLua();
        string text = "local a = 1 -- 中文";
        Assert.NotEqual(text, aes.Encode(text));
        // The round trip keeps non-ASCII text.
        Assert.Equal(text, aes.Decode(aes.Encode(text)));
        // Bytes that are not valid ciphertext give an empty string instead of an exception.
        Assert.Equal("", aes.Decript(new byte[] { 1, 2, 3 }));
    }
}
