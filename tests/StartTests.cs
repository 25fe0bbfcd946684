/*
 * Runs the whole start with a fresh Driver alone and expects it to log the end of the
 * small-package download with True, leaving every resource file and VerFile.bytes under
 * Persistent.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The start: the Driver runs the resource jobs' chain on its own.</summary>
public class StartTests : HostTest
{
    [Fact]
    public void TheDriverRunsTheChainToTheEndOfTheSmallPackageDownload()
    {
        UnityEngine.Object.Destroy(GameObject.Find("Driver"));
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured to watch the Driver's log; Synchronized because the download
        // thread may write to it at the same time.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            new GameObject("Driver").AddComponent<Driver>();
            Assert.True(RunUntil(() => log.ToString().Contains("Driver: 小包下载结束")));
        }
        finally
        {
            // Restored in finally so that a timeout does not leave later tests writing into this
            // log.
            Console.SetOut(console);
        }
        Assert.Contains("Driver: 小包下载结束 True", log.ToString());
        foreach (string file in new[] { "res/UIPrefabs/Loginprefab.bundle", "res/UIPrefabs/Shopprefab.bundle",
            "res/Scene/6001unity.unity3d", "res/UIPrefabs/BagprefabPrefab.ab", "res/Sounds/battlemp3.bundle", "VerFile.bytes" })
        {
            // the download thread rewrites VerFile.bytes as it ends
            Assert.True(RunUntil(() => File.Exists(Path.Combine(Persistent, file))), file);
        }
    }
}
