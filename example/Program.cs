// The host: plays the Unity player on an Android device for the game's scripts, on the stand-in engine.
// Usage: Example <streaming-assets folder> <persistent folder> <resource server URL> [network type] [seconds]
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Welrovo.Util;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.Error.WriteLine("usage: Example <streaming-assets folder> <persistent folder> <resource server URL> [network type] [seconds]");
            return 2;
        }
        Application.platform = RuntimePlatform.Android;
        Application.streamingAssetsPath = "file://" + Path.GetFullPath(args[0]).TrimEnd('/');
        Application.persistentDataPath = Path.GetFullPath(args[1]).TrimEnd('/');
        Directory.CreateDirectory(Application.persistentDataPath);
        SystemConfig.RES_SYNC_STABLE_URL = args[2].EndsWith("/") ? args[2] : args[2] + "/";
        if (args.Length > 3 && args[3] != "") Player.NetworkType = args[3];
        double seconds = args.Length > 4 ? double.Parse(args[4]) : 30;

        // each line typed on standard input presses the on-screen button with that text
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) Player.PressButton(line.Trim());
        }) { IsBackground = true }.Start();

        new GameObject("Driver").AddComponent<Driver>();
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!Application.hasQuit && DateTime.UtcNow < end)
        {
            Player.RunFrame(1f / 30f);
            Thread.Sleep(33);
        }
        return 0;
    }
}
