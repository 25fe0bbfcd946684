/*
 * Loads a URL with WWW in a coroutine run by GameCoroutiner and reports the outcome through
 * exactly one of three callbacks: error, loaded or timeout.
 */
using System;
using System.Collections;
using UnityEngine;
using LoaderLib.Utils;
using Welrovo.Util;

/// <summary>
/// 用WWW加载URL（协程运行在GameCoroutiner上）
/// </summary>
public class WWWManager
{
    /// <summary>
    /// 超时时间（秒）
    /// </summary>
    public const float TIME_OUT = 30f;

    private static WWWManager mInstance = new WWWManager();

    public static WWWManager Instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// 出错时onError(www.error)，否则onLoaded(www)；checkTimeout为true时超时放弃并调用onTimeout()
    /// </summary>
    public void load(string url, Action<WWW> onLoaded, Action<string> onError, Action onTimeout, bool checkTimeout = false)
    {
        // Because the coroutine runs on GameCoroutiner, the caller does not have to be a
        // MonoBehaviour.
        GameCoroutiner.Instance.StartCoroutine(LoadWWW(url, onLoaded, onError, onTimeout, checkTimeout));
    }

    private IEnumerator LoadWWW(string url, Action<WWW> onLoaded, Action<string> onError, Action onTimeout, bool checkTimeout)
    {
        WWW www = new WWW(url);
        // Real time is used, so the timeout is not affected by Time.timeScale.
        float startTime = Time.realtimeSinceStartup;
        while (!www.isDone)
        {
            // The timeout is checked once per frame; with TIME_OUT at 30, a request still
            // unfinished after more than 30 seconds is given up.
            if (checkTimeout && Time.realtimeSinceStartup - startTime > TIME_OUT)
            {
                LoggerHelper.Warning("WWWManager.load timeout:" + url);
                if (onTimeout != null) onTimeout();
                // After a timeout neither onError nor onLoaded is called.
                yield break;
            }
            yield return null;
        }
        if (www.error != null)
        {
            LoggerHelper.Warning("WWWManager.load error:" + url + " " + www.error);
            if (onError != null) onError(www.error);
        }
        else if (onLoaded != null)
        {
            onLoaded(www);
        }
    }
}
