/*
 * Drives ResSyncManager's hot update against the file-based resource server, then checks which
 * bundles and side files end up in the persistent folder and what the rewritten VerFile holds.
 * Sync loads the config, starts the sync and runs frames until a result arrives or a dialog is
 * drawn, so tests that expect a prompt can read it and press its buttons. Tests that change the
 * server work on a copy made by CopyCdn.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Welrovo.Util;
using Xunit;

/// <summary>Hot update from the resource server: ResSyncManager.</summary>
public class HotUpdateTests : HostTest
{
    /// <summary>
    /// Holds the latest sync result; null means the sync has not finished or is waiting on a
    /// dialog.
    /// </summary>
    bool? done;

    bool Sync()
    {
        LoadConfig();
        ResSyncManager.Sington().SyncServerAssetRes(null, s => done = s, null);
        // It also stops when a box is drawn, since a prompt holds the sync until a button is
        // pressed.
        return RunUntil(() => done != null || Player.Drawn.Count > 0);
    }

    [Fact]
    public void ANewerServerUpdatesWhatTheCopyFromThePackageLeft()
    {
        bool? copied = null;
        LoadConfig();
        // The package copy runs first, so the sync works on top of its files and its VerFile.
        CopyFile2Persistent.instance.startCopy(s => copied = s);
        Assert.True(RunUntil(() => copied != null));
        Assert.True(File.Exists(Persistent + "/res/UIPrefabs/Oldprefab.bundle"));

        Assert.True(Sync());
        Assert.True(done);
        string server = Cdn + "/Android/101/";
        // The server's build 101 replaces Loginprefab, adds Shopprefab and removes Oldprefab from
        // disk and from the VerFile, while the 6001 scene file stays absent.
        Assert.Equal(File.ReadAllBytes(server + "res/UIPrefabs/Loginprefab.bundle"), File.ReadAllBytes(Persistent + "/res/UIPrefabs/Loginprefab.bundle"));
        Assert.True(File.Exists(Persistent + "/res/UIPrefabs/Shopprefab.bundle"));
        Assert.False(File.Exists(Persistent + "/res/UIPrefabs/Oldprefab.bundle"));
        Assert.False(File.Exists(Persistent + "/res/Scene/6001unity.unity3d"));
        string verFile = ReadVerFile(Persistent + "/VerFile.bytes");
        Assert.DoesNotContain("Oldprefab.bundle", verFile);
        // Shopprefab gets its server row, with id 9 and an empty asset-ID field, ending in the 1,
        // 1700000000, 1 of a fetched bundle.
        Assert.Contains("9\tShopprefab.bundle\t\tres/UIPrefabs/\t", verFile);
        Assert.Contains("\t1\t1700000000\t1\n", verFile.Substring(verFile.IndexOf("Shopprefab")));
        foreach (string name in new[] { "AssetsID.bytes", "res/UIPrefabs/UIData.config" })
        {
            Assert.Equal(File.ReadAllText(server + name), File.ReadAllText(Persistent + "/" + name));
        }
        // The server Config is saved locally, and gameConfig moves to 101.
        Assert.Equal(File.ReadAllText(Cdn + "/Android/Config.bytes"), File.ReadAllText(Persistent + "/Config.bytes"));
        Assert.Equal(101, SystemConfig.gameConfig.gameVersion);
    }

    [Fact]
    public void WithEncryptionOffTheSavedVerFileReadsBack()
    {
        SystemConfig.openDataEncrypt = false;
        // With openDataEncrypt off, saveVerFile writes plain text, and LoadConfig still reads it
        // back with the update flag 1.
        ResSyncItem item = new ResSyncItem { mBundleId = 9, mBundleName = "Shopprefab.bundle", mAssetIds = new List<ulong>(), mRelativePath = "res/UIPrefabs/", mUpdate = 1 };
        ResSyncManager.saveVerFile(new Dictionary<string, ResSyncItem> { { item.mBundleName, item } });
        LoadConfig();
        Assert.Equal(1, VersionManager.Instance.BundleInfoDic["Shopprefab.bundle"].GetUpdate());
    }

    [Fact]
    public void AServerThatIsNotNewerFetchesNothing()
    {
        // A server at 100, the same as the package, reports success and leaves the persistent
        // folder empty.
        WriteConfig(CopyCdn() + "/Config.bytes", 100, "1.0.0.100");
        Assert.True(Sync());
        Assert.True(done);
        Assert.Empty(Directory.GetFileSystemEntries(Persistent));
    }

    [Fact]
    public void AServerWithAHigherMainVersionAsksToExit()
    {
        // A higher main version in the server's version string shows a box with only an exit
        // button, and the sync never reports a result.
        WriteConfig(CopyCdn() + "/Config.bytes", 101, "1.0.1.101");
        Assert.True(Sync());
        Assert.Equal(new[] { "Box:新版本正在上架，请稍后再试", "Button:退出游戏" }, Player.Drawn);
        Player.PressButton("退出游戏");
        RunFrames(2);
        // The exit button calls the Android method releaseSDKAndExitApp and then quits.
        Assert.Contains("releaseSDKAndExitApp()", Player.AndroidCalls);
        Assert.True(Application.hasQuit);
        Assert.Null(done);
    }

    [Fact]
    public void OffWifiALargeUpdateWaitsForTheUserToAgree()
    {
        string server = CopyCdn() + "/101/VerFile.bytes";
        string[] lines = ReadVerFile(server).Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (!lines[i].Contains("\tShopprefab.bundle\t")) continue;
            string[] fields = lines[i].Split('\t');
            // Field 5 of a VerFile row is the bundle size in bytes, and 3000000 / 1024 / 1024 ≈
            // 2.86 is the figure shown in the prompt.
            fields[5] = "3000000";
            lines[i] = string.Join("\t", fields);
        }
        File.WriteAllText(server, DESCrypto.EncryptDES(string.Join("\n", lines), DESCrypto.keyss));
        // Off Wi-Fi, this large update prompts and downloads nothing until the user agrees.
        Player.NetworkType = "4G";
        Assert.True(Sync());
        Assert.Equal(new[] { "Box:需要更新 2.86M 的更新包，是否更新？", "Button:立即更新", "Button:退出游戏" }, Player.Drawn);
        Assert.False(File.Exists(Persistent + "/res/UIPrefabs/Shopprefab.bundle"));
        Player.PressButton("立即更新");
        Assert.True(RunUntil(() => done != null));
        Assert.True(done);
        Assert.True(File.Exists(Persistent + "/res/UIPrefabs/Shopprefab.bundle"));
    }

    [Fact]
    public void AFileMissingOnTheServerFailsTheUpdate()
    {
        // Deleting one listed file on the server makes the sync report false.
        File.Delete(CopyCdn() + "/101/res/UIPrefabs/Shopprefab.bundle");
        Assert.True(Sync());
        Assert.False(done);
    }

    [Fact]
    public void AnEmptyLocalVerFileIsRebuiltFromTheBundleInfo()
    {
        LoadConfig();
        // An empty VerFile is rebuilt from the bundle info that LoadConfig read, so it keeps
        // SceneConfig's asset IDs 101,102 and leaves out Oldprefab.
        File.WriteAllText(Persistent + "/VerFile.bytes", "");
        ResSyncManager.Sington().SyncServerAssetRes(null, s => done = s, null);
        Assert.True(RunUntil(() => done != null));
        Assert.True(done);
        string verFile = ReadVerFile(Persistent + "/VerFile.bytes");
        Assert.Contains("\tSceneConfig.bundle\t101,102\t", verFile);
        Assert.DoesNotContain("Oldprefab.bundle", verFile);
    }

    [Fact]
    public void CheckHotUpdateIsTrueOnlyForAHigherGameVersion()
    {
        LoadConfig();
        bool? newer = null;
        // The stock server's version 101 is above the package's 100, so the check gives true, and
        // at 100 it gives false.
        ResSyncManager.Sington().checkHotUpdate(s => newer = s);
        Assert.True(RunUntil(() => newer != null));
        Assert.True(newer);
        WriteConfig(CopyCdn() + "/Config.bytes", 100, "1.0.0.100");
        newer = null;
        ResSyncManager.Sington().checkHotUpdate(s => newer = s);
        Assert.True(RunUntil(() => newer != null));
        Assert.False(newer);
    }

    [Fact]
    public void DownloadsCallTheirCallbackWithTheCallersIndex()
    {
        string result = null;
        // The trailing number is passed back to whichever callback runs, here 4 on success.
        ResSyncManager.Sington().DownLoadConfig("file://" + Cdn + "/Android/Config.bytes", (w, i) => result = "ok" + i + w.text.Length, (w, i) => result = "fail" + i, 4);
        Assert.True(RunUntil(() => result != null));
        Assert.StartsWith("ok4", result);
        Player.Reset();
        result = null;
        // A missing file reaches the failure callback with index 5 and a null first argument.
        ResSyncManager.Sington().DownLoadAssets("file://" + Cdn + "/none.bundle", (w, i) => result = "ok" + i, (w, i) => result = "fail" + i + (w == null), 5);
        Assert.True(RunUntil(() => result != null));
        Assert.Equal("fail5True", result);
    }
}
