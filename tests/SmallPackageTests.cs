/*
 * Checks the background small-package download after the same preparation the Driver makes once
 * the hot update is done: configs are loaded, the config bundles are read, and the resources are
 * split into download groups. Tests then start the download with StartResAsycnAtNow and run frames
 * until its callback sets done, while Download records the order in which the three listed files
 * appear under Persistent. Other tests check the per-file checks that decide whether a UI, scene
 * or sound can load now or must wait for its group.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using Welrovo.Util;
using Welrovo.GameData;
using Xunit;

/// <summary>The background small-package download: ResAsycnManager.</summary>
public class SmallPackageTests : HostTest
{
    /// <summary>
    /// Listed in the order the groups are expected to fetch them; group 0 holds the first two
    /// files, group 1 the third.
    /// </summary>
    static readonly string[] Files = { "res/Scene/6001unity.unity3d", "res/UIPrefabs/BagprefabPrefab.ab", "res/Sounds/battlemp3.bundle" };
    List<string> appeared = new List<string>();
    /// <summary>
    /// Null until the download's callback reports its result.
    /// </summary>
    bool? done;

    /// <summary>As the Driver does after the hot update: configs, config bundles, then the groups.</summary>
    void Prepare()
    {
        LoadConfig();
        VersionManager.Instance.setConfigEx(File.ReadAllText(Cdn + "/Android/Config.bytes"), 2);
        bool? loaded = null, grouped = null;
        XmlAssetsManager.Instance.LoadXmlAssetsData(null, s => loaded = s);
        // The groups are built from the config bundles, so those must finish loading first.
        Assert.True(RunUntil(() => loaded != null));
        ResAsycnManager.Sington().AsyncServerAssetRes(null, s => grouped = s);
        Assert.True(grouped);
    }

    bool Download(int frames = 5000)
    {
        return RunUntil(() =>
        {
            foreach (string file in Files)
            {
                // Each file is recorded once, when it is first seen on disk, which gives the order
                // of arrival.
                if (File.Exists(Persistent + "/" + file) && !appeared.Contains(file)) appeared.Add(file);
            }
            // Returns false if the frames run out before the callback sets done.
            return done != null;
        }, frames);
    }

    /// <summary>The VerFile.bytes that the download thread saves, or "" while it is being written.</summary>
    string SavedVerFile()
    {
        try
        {
            return ReadVerFile(Persistent + "/VerFile.bytes");
        }
        catch (Exception)
        {
            // A read that fails while the file is half written counts as not yet saved, so callers
            // keep polling.
            return "";
        }
    }

    AsycnGroundData Ground(int index)
    {
        return ResAsycnManager.mAsycnGroundDataList[index];
    }

    [Fact]
    public void TheGroupsDownloadInOrderAndAreSaved()
    {
        Prepare();
        Assert.Equal(new[] { 2, 1 }, new[] { Ground(0).mAsycnResultsDataList.Count, Ground(1).mAsycnResultsDataList.Count });
        Assert.Equal("6001unity.unity3d", Ground(0).mAsycnResultsDataList[0].mAsycnResName);
        List<float> progress = new List<float>();
        // The last progress value, loaded over all, is expected to be exactly 1.
        ResAsycnManager.ListerAsycnSliderCallBack((loaded, all, file) => progress.Add(loaded / all));
        ResAsycnManager.Sington().StartResAsycnAtNow(null, s => done = s);
        Assert.True(Download());
        Assert.True(done);
        Assert.Equal(Files, appeared);
        Assert.Equal(1f, progress[progress.Count - 1]);
        foreach (string file in Files)
        {
            Assert.Equal(File.ReadAllBytes(Cdn + "/Android/101/" + file), File.ReadAllBytes(Persistent + "/" + file));
        }
        string verFile = "";
        // The download thread writes the version file after the files, so this polls until the
        // battlemp3 entry appears.
        Assert.True(RunUntil(() => (verFile = SavedVerFile()).Contains("\tbattlemp3.bundle\t2201\tres/Sounds/\t")));
        Assert.DoesNotContain("\t0\t1700000000\t0\n", verFile);
        Assert.Contains("\tDataBytes.bundle\t\tres/data/\t", verFile);

        int awards = 0;
        // The award callback waits until a role is chosen and the game entered, so three frames
        // pass without it.
        ResAsycnManager.WillSendDownloadAward(s => awards++);
        RunFrames(3);
        Assert.Equal(0, awards);
        ResAsycnManager.HaveSelectRoleAndEnterGame = true;
        RunFrames(3);
        Assert.Equal(1, awards);
    }

    [Fact]
    public void WithEncryptionOffTheSavedVerFileReadsBack()
    {
        Prepare();
        SystemConfig.openDataEncrypt = false;
        ResAsycnManager.Sington().StartResAsycnAtNow(null, s => done = s);
        Assert.True(Download());
        // read back as the next start does, once the download thread has written it
        Assert.True(RunUntil(() =>
        {
            // Reloads the config on each try; the entry reads back only once the thread has
            // written the plain file.
            LoadConfig();
            BundleInfoData info;
            return VersionManager.Instance.BundleInfoDic.TryGetValue("battlemp3.bundle", out info) && info.GetUpdate() == 1;
        }));
    }

    [Fact]
    public void AFailedDownloadIsTriedAgain()
    {
        // Hiding the third file on the copied server makes group 1 fail while group 0 still
        // succeeds.
        string server = CopyCdn() + "/101/res/Sounds/battlemp3.bundle";
        File.Move(server, server + ".away");
        Prepare();
        ResAsycnManager.Sington().StartResAsycnAtNow(null, s => done = s);
        Assert.True(RunUntil(() => Ground(0).checkAsycnResultsState()));
        // 100 frames without done show that the failure does not end the download.
        Assert.False(Download(100));
        Assert.NotEqual(AsycnTypeConfig.ASYCN_STATE_FINISH, Ground(1).mAsycnResultsDataList[0].mAsycnState);
        Assert.False(File.Exists(Persistent + "/res/Sounds/battlemp3.bundle"));
        File.Move(server + ".away", server);
        // Once the file is back, a later retry fetches it and the download ends successfully.
        Assert.True(Download());
        Assert.True(done);
        Assert.True(File.Exists(Persistent + "/res/Sounds/battlemp3.bundle"));
    }

    [Fact]
    public void ABigPackageFinishesAtOnce()
    {
        Prepare();
        SystemConfig.localConfig.assetType = "BIG";
        ResAsycnManager.Sington().StartResAsycnAtNow(null, s => done = s);
        // A BIG package reports done during the call itself, without asking the activity for the
        // network type.
        Assert.True(done);
        Assert.DoesNotContain("getNetInfo()", Player.AndroidCalls);
    }

    [Fact]
    public void AFileWhoseGroupIsNotLoadedLoadsThatGroupFirst()
    {
        Prepare();
        string view = null;
        ResAsycnManager.OpenAsycnStateSliderView((show, v) => view = v);
        ResAsycnManager.Sington().StartResAsycnAtNow(null, s => done = s);
        Assert.True(ResAsycnManager.Sington().CheckUIAsycnAssetWithFile("LoginUI.prefab"));
        bool? finished = null;
        // ShopUI is in a group not yet loaded, so the check answers false, opens the Wi-Fi slider
        // view and gets that group finished before group 0.
        Assert.False(ResAsycnManager.Sington().CheckUIAsycnAssetWithFile("ShopUI.prefab", s => finished = s));
        Assert.Equal("INWIFI", view);
        Assert.True(RunUntil(() => Ground(1).checkAsycnResultsState()));
        Assert.False(Ground(0).checkAsycnResultsState());
        Assert.True(RunUntil(() => finished != null));
        Assert.True(finished);
        Assert.True(ResAsycnManager.Sington().CheckUIAsycnAssetWithFile("ShopUI.prefab"));
        Assert.True(ResAsycnManager.Sington().CheckSceneAsycnAssetWithFile("6001"));
    }

    [Fact]
    public void SceneAndSoundChecksFollowTheirGroups()
    {
        Prepare();
        string view = null;
        ResAsycnManager.OpenAsycnStateSliderView((show, v) => view = v);
        Assert.True(ResAsycnManager.Sington().CheckSceneAsycnAssetWithFile("6002"));
        // With the third argument set, the view shown is the from-login-scene variant.
        Assert.False(ResAsycnManager.Sington().CheckSceneAsycnAssetWithFile("6001", null, true));
        Assert.Equal("INWIFI_FROM_LOGIN_SCENE", view);
        // Adds a sound case so battle.mp3 belongs to group 1, which is not loaded.
        Ground(1).mAsycnCasesDataList.Add(new AsycnCasesData { mAsycnCasesType = AsycnTypeConfig.ASYCN_CASES_SOUND, mAsycnCasesID = "battle" });
        Assert.True(ResAsycnManager.Sington().CheckSoundAsycnAssetWithFile("login.mp3"));
        // On 4G the same check shows IN3G instead of the Wi-Fi view.
        ResAsycnManager.WifiEquipmenInfo = "4G";
        Assert.False(ResAsycnManager.Sington().CheckSoundAsycnAssetWithFile("battle.mp3"));
        Assert.Equal("IN3G", view);
    }
}
