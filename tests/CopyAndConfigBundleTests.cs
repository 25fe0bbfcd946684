/*
 * Tests the copy of install-package files into the persistent folder and the loading of config
 * bundles from which scene, dungeon, data and music assets are read. Copies and loads run as
 * frame-driven jobs, so each helper starts one with callbacks and pumps frames with RunUntil until
 * the result callback fires, then checks the files, the rewritten VerFile or the progress reports.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Copying the install package's files (CopyFile2Persistent) and the config bundles (XmlAssetsManager).</summary>
public class CopyAndConfigBundleTests : HostTest
{
    /// <summary>
    /// These are the eight package files expected in the persistent folder after a copy; other
    /// package rows, such as res/Scene/6001unity.unity3d, are not copied.
    /// </summary>
    static readonly string[] Copied = { "res/sceneConfig/SceneConfig.bundle", "res/Scene/grid/SceneGrid.bundle", "res/dungeonData/DungeonData.bundle",
        "res/data/DataBytes.bundle", "res/Sounds/Music/MusicSet.bundle", "res/UIPrefabs/UIRes/Common_AtlasprefabAtlas.ab",
        "res/UIPrefabs/Loginprefab.bundle", "res/UIPrefabs/Oldprefab.bundle" };

    /// <summary>
    /// Progress reports are kept as "index/total" and are cleared by each Copy, so a test sees only
    /// the latest run.
    /// </summary>
    List<string> progress = new List<string>();

    bool Copy()
    {
        bool? done = null;
        progress.Clear();
        // startCopy takes the result callback first and the progress callback second, and RunUntil
        // keeps running frames until the result arrives.
        CopyFile2Persistent.instance.startCopy(s => done = s, (i, n) => progress.Add(i + "/" + n));
        Assert.True(RunUntil(() => done != null));
        return done.Value;
    }

    [Fact]
    public void CopyTakesThePackageRowsThatAreNotFirstPackageOnce()
    {
        LoadConfig();
        Assert.True(Copy());
        // There is one report for each copied file, counting up to the total of 8.
        Assert.Equal(new[] { "1/8", "2/8", "3/8", "4/8", "5/8", "6/8", "7/8", "8/8" }, progress);
        foreach (string file in Copied)
        {
            Assert.Equal(File.ReadAllBytes(Package + "/" + file), File.ReadAllBytes(Persistent + "/" + file));
        }
        Assert.False(File.Exists(Persistent + "/res/Scene/6001unity.unity3d"));
        string verFile = ReadVerFile(Persistent + "/VerFile.bytes");
        // The written VerFile keeps each row's version, 701 for Loginprefab.bundle, and ends the
        // eight copied rows with 1, 1700000000, 1, while the one uncopied row keeps zeros around
        // the same time value.
        Assert.Contains("\tLoginprefab.bundle\t701\tres/UIPrefabs/\t", verFile);
        Assert.Equal(8, Regex.Matches(verFile, "\t1\t1700000000\t1\n").Count);
        Assert.Contains("\t0\t0\t1700000000\t0\n", verFile);
        Assert.Equal(File.ReadAllText(Package + "/Config.bytes"), File.ReadAllText(Persistent + "/Config.bytes"));

        // A second copy into the same folder reports no progress, so the copy happens only once.
        Assert.True(Copy());
        Assert.Empty(progress);
    }

    [Fact]
    public void CopyBeforeUpdateCopiesOnlyForAServerWithAHigherMainVersion()
    {
        // With the server's stock config, the pre-update copy finishes without copying anything or
        // writing a VerFile.
        string config = CopyCdn() + "/Config.bytes";
        bool copyDone = false;
        CopyFile2Persistent.instance.startCopyBeforeUpdate(() => copyDone = true, (i, n) => progress.Add(i + "/" + n));
        Assert.True(RunUntil(() => copyDone));
        Assert.Empty(progress);
        Assert.False(File.Exists(Persistent + "/VerFile.bytes"));

        WriteConfig(config, 101, "1.1.0.101");
        copyDone = false;
        CopyFile2Persistent.instance.startCopyBeforeUpdate(() => copyDone = true, (i, n) => progress.Add(i + "/" + n));
        Assert.True(RunUntil(() => copyDone));
        Assert.Equal("8/8", progress[progress.Count - 1]);
        Assert.True(File.Exists(Persistent + "/res/UIPrefabs/Oldprefab.bundle"));
    }

    /// <summary>Loads the config bundles, or the font's, and gives what the loader's own listener heard.</summary>
    static List<string> LoadBundles(bool fonts = false)
    {
        bool? done = null;
        var heard = new List<string>();
        // Both loaders take the progress callback first and the result second, the reverse of
        // startCopy's order.
        if (fonts) XmlAssetsManager.Instance.LoadFontAssetsData((i, n) => heard.Add(i + "/" + n), s => done = s);
        else XmlAssetsManager.Instance.LoadXmlAssetsData((i, n) => heard.Add(i + "/" + n), s => done = s);
        Assert.True(RunUntil(() => done != null));
        Assert.True(done);
        return heard;
    }

    [Fact]
    public void ConfigBundlesGiveWhatTheyHoldAndNothingForOtherNames()
    {
        LoadBundles();
        // Lookups accept the name with its extension, as "6001.xml" here, or without it, as "6001"
        // in the next test.
        Assert.Contains("<GRID", XmlAssetsManager.LoadSceneGridXml("6001.xml"));
        Assert.Equal("<DUNGEON id=\"1\"/>", XmlAssetsManager.LoadDungeoDataXml("dungeon_1"));
        Assert.Contains("groundId=\"2\"", XmlAssetsManager.LoadSceneConfigXml("ResAsyncGround"));
        Assert.Equal("skill data", Encoding.UTF8.GetString(XmlAssetsManager.LoadDataBytesData("skill.bytes")));
        Assert.NotNull(XmlAssetsManager.LoadMusicAssetBundle("bgm.mp3"));
        // Unknown names give an empty string from the XML lookups and null from the bytes and
        // music lookups.
        Assert.Equal("", XmlAssetsManager.LoadSceneGridXml("6002"));
        Assert.Equal("", XmlAssetsManager.LoadDungeoDataXml("dungeon_2"));
        Assert.Equal("", XmlAssetsManager.LoadSceneConfigXml("None"));
        Assert.Null(XmlAssetsManager.LoadDataBytesData("none"));
        Assert.Null(XmlAssetsManager.LoadMusicAssetBundle("none"));
    }

    [Fact]
    public void ThePersistentCopyOfAConfigBundleIsPreferred()
    {
        // Bundles are written as one-entry zip archives at the persistent path, so they are found
        // there before the package copy.
        WriteBundle(Persistent + "/res/Scene/grid/SceneGrid.bundle", "6001.xml", "<GRID persistent=\"1\"/>");
        WriteBundle(Persistent + "/res/UIPrefabs/UIRes/msyhttfFont.ab", "msyh.ttf", "font");
        // Clearing the cached font asset makes the font load fetch it again.
        XmlAssetsManager.mMsyhFontAsset = null;
        List<string> configHeard = LoadBundles();
        // The grid comes from the persistent bundle, while the scene config, which has no
        // persistent copy, still comes from the package.
        Assert.Equal("<GRID persistent=\"1\"/>", XmlAssetsManager.LoadSceneGridXml("6001"));
        Assert.Contains("groundId", XmlAssetsManager.LoadSceneConfigXml("ResAsyncGround"));
        int configReports = configHeard.Count;
        // The font loader reports to its own listener, starting at 0/4, and the config loader's
        // listener hears nothing more after its own load finished.
        Assert.Equal("0/4", LoadBundles(true)[0]); // the font loader's own listener hears its start
        Assert.Equal(configReports, configHeard.Count);
        Assert.NotNull(XmlAssetsManager.mMsyhFontAsset);
    }

    static void WriteBundle(string path, string asset, string text)
    {
        // The folders are created first, since ZipFile.Open in Create mode does not make missing
        // directories.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
        using (StreamWriter writer = new StreamWriter(zip.CreateEntry(asset).Open()))
        {
            writer.Write(text);
        }
    }
}
