using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Welrovo.Util;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host for each test: a fresh stand-in engine on Android, stubs/package as the install
/// package, a new persistent folder, and stubs/cdn (or a copy of it) as the resource server.
/// </summary>
public abstract class HostTest
{
    public static readonly string Root = FindRoot();
    public static readonly string Package = Path.Combine(Root, "stubs", "package");
    protected readonly string Persistent = NewFolder();
    protected string Cdn = Path.Combine(Root, "stubs", "cdn");

    protected HostTest()
    {
        Player.Reset();
        Application.platform = RuntimePlatform.Android;
        Application.streamingAssetsPath = "file://" + Package;
        Application.persistentDataPath = Persistent;
        SystemConfig.RES_SYNC_STABLE_URL = "file://" + Cdn + "/";
        SystemConfig.gameConfig = new GameConfig();
        SystemConfig.serverConfig = new GameConfig();
        SystemConfig.openDataEncrypt = true;
        VersionManager.Instance.BundleInfoDic.Clear();
        VersionManager.SyncAssetSomeoneLost = false;
        ResAsycnManager.WifiEquipmenInfo = "WIFI";
        ResAsycnManager.HaveSelectRoleAndEnterGame = false;
        // the Driver's object carries the platform receivers; disabled, it doesn't start the jobs itself
        new GameObject("Driver").AddComponent<Driver>().enabled = false;
    }

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs", "package"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    protected static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "welrovo-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>Serves a copy of stubs/cdn, for tests that change the server.</summary>
    protected string CopyCdn()
    {
        string copy = NewFolder();
        foreach (string file in Directory.GetFiles(Cdn, "*", SearchOption.AllDirectories))
        {
            string target = copy + file.Substring(Cdn.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        Cdn = copy;
        SystemConfig.RES_SYNC_STABLE_URL = "file://" + Cdn + "/";
        return Path.Combine(copy, "Android");
    }

    protected static void WriteConfig(string path, int gameVersion, string gameVersionMsg)
    {
        File.WriteAllText(path, "TEXT\tTEXT\nKey\tValue\ngameVersion\t" + gameVersion + "\ngameVersionMsg\t" + gameVersionMsg + "\nassetType\tSMALL\n");
    }

    protected static string ReadVerFile(string path)
    {
        return DESCrypto.DecryptDES(File.ReadAllText(path), DESCrypto.keyss);
    }

    /// <summary>Runs frames, as the player does, until done(), the frame budget or 20 seconds run out.</summary>
    protected static bool RunUntil(Func<bool> done, int frames = 5000)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(20);
        for (int i = 0; i < frames && !done() && DateTime.UtcNow < end; i++)
        {
            Player.RunFrame();
            DriverLib.RunInvokes();
            Thread.Sleep(2);
        }
        return done();
    }

    protected static void RunFrames(int frames)
    {
        RunUntil(() => false, frames);
    }

    protected static void LoadConfig()
    {
        bool? state = null;
        LoaderLib.Utils.GameCoroutiner.Instance.StartCoroutine(VersionManager.Instance.loadConfig(s => state = s));
        Assert.True(RunUntil(() => state != null));
        Assert.True(state);
    }
}
