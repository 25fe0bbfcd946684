/*
 * Downloads changed resource bundles from a per-version folder on a CDN and records what it
 * downloaded in a local VerFile. SyncServerRes fetches the remote Config.bytes and compares app
 * and server versions, then either finishes at once or fetches the server VerFile. OnSyncServerRes
 * then loads the local VerFile, and StartSyncRes diffs the two lists into mUpdateResSyncList. Sync
 * and SyncAssets download that list one entry at a time through DownLoadConfig, with OnAssetLoaded
 * advancing _syncCounter and saving progress. AssetsID.bytes, UIData.config and the server
 * Config.bytes are saved last. The caller's three callbacks are held in fields and used by every
 * asynchronous step.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;
using Welrovo.Util;
using Welrovo.GameData;

public class ResSyncManager : MonoBehaviour
{
    /// <summary>
    /// When true, SyncServerAssetRes skips its platform check and Sync skips the mobile-network
    /// size prompt.
    /// </summary>
    private bool mJustTestAtNow = false;

    /// <summary>
    /// Response for the server VerFile; its text is parsed into mServerResSyncDict.
    /// </summary>
    private WWW mWWW;
    /// <summary>
    /// Response for the local VerFile read inside the OnSyncServerRes coroutine.
    /// </summary>
    private WWW mLocalVerWWW;

    /// <summary>
    /// Server bundle list keyed by bundle name, rebuilt by SeverResSynsConfigEx on each sync.
    /// </summary>
    private Dictionary<string, ResSyncItem> mServerResSyncDict = new Dictionary<string, ResSyncItem>();
    /// <summary>
    /// Local bundle list keyed by bundle name. This is what gets written back to disk as
    /// VerFile.bytes, and OnAssetLoaded updates it per downloaded entry with mUpdate = 1.
    /// </summary>
    private Dictionary<string, ResSyncItem> mLocalResSyncDict = new Dictionary<string, ResSyncItem>();
    /// <summary>
    /// Entries chosen for download by StartSyncRes, walked in order by SyncAssets using
    /// _syncCounter as the index.
    /// </summary>
    private List<ResSyncItem> mUpdateResSyncList = new List<ResSyncItem>();

    static string mServerConfigUrl = "http://res-cdn.example/stable/Android/"; 
    /// <summary>
    /// The getter rewrites the static field on every read for the four listed platforms. On any
    /// other platform it returns whatever the field already holds, which is the initializer value
    /// unless an earlier read changed it.
    /// </summary>
    public static string ServerConfigUrl
    {
        get
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                mServerConfigUrl = SystemConfig.RES_SYNC_STABLE_URL + "IOS/";
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                mServerConfigUrl = SystemConfig.RES_SYNC_STABLE_URL + "Android/";
            }
            else if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                mServerConfigUrl = "http://127.0.0.1:8080/WelrovoResources/Windows/";
            }
            else if (Application.platform == RuntimePlatform.OSXEditor)
            {
                mServerConfigUrl = "http://127.0.0.1:8080/WelrovoResources/Mac/";
            }

            return mServerConfigUrl;
        }
    }

    private WWW mServerConfigWWW;

    private static ResSyncManager _instance;
    /// <summary>
    /// Reuses the component on a scene object named "ResSyncManager" when one exists, otherwise
    /// creates that object. Because lookup is by name, the object name and the one created here
    /// must stay identical.
    /// </summary>
    public static ResSyncManager Sington()
    {
        if (GameObject.Find("ResSyncManager") != null)
        {
            _instance = GameObject.Find("ResSyncManager").GetComponent<ResSyncManager>();
            return _instance;
        }

        _instance = new GameObject("ResSyncManager").AddComponent<ResSyncManager>();

        return _instance;
    }

    void Awake()
    {
        // Keeps the manager alive across scene loads so download callbacks still reach it
        // mid-sync.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Sum of bytes already downloaded, shown in the progress text as megabytes (divided by
    /// 1048576).
    /// </summary>
    private float mLoadCompleteAssetSize = 0;
    /// <summary>
    /// Total bytes queued by StartSyncRes, used as the denominator shown in the progress text.
    /// </summary>
    private float mLoadAllAssetSize = 0;
    public void SyncServerAssetRes(Action<float, string> progress, Action<bool> finish, Action<bool> runcallback)
    {
        // Unless test mode is on, syncing only runs on Android with bundle loading enabled;
        // everywhere else the caller is told finish(true) with nothing downloaded.
        if (!mJustTestAtNow)
        {
            if (!VersionManager.GlobleLoadResFromBundle || Application.platform != RuntimePlatform.Android)
            {
                if (finish != null)
                {
                    finish(true);
                }

                return;
            }
        }

        // Wraps each caller callback in a null check, so SyncServerRes always receives non-null
        // delegates even when the caller passed null.
        SyncServerRes((float syncProgress, string syncMsg) =>
        {
            if (progress != null)
            {
                progress(syncProgress, syncMsg);
            }
        },
        (bool finishState) =>
        {
            if (finish != null)
            {
                finish(finishState);
            }
        },
        (bool runState) =>
        {
            if (runcallback != null)
            {
                runcallback(runState);
            }
        });
    }

    private Action<bool> mFinishCallback;
    private Action<bool> mRunCallback;
    private Action<float, string> mProgressCallback;
    /// <summary>
    /// Entry point of the chain. If the URL is empty it reports finish(true) immediately. Otherwise
    /// the callbacks are stored in fields, because every later step runs from asynchronous
    /// completions and reads them from there.
    /// </summary>
    public void SyncServerRes(Action<float, string> progress, Action<bool> finish, Action<bool> runcallback)
    {
        if (string.IsNullOrEmpty(ServerConfigUrl))
        {
            if (finish != null)
            {
                finish(true);
            }

            return;
        }

        // These fields are overwritten on each call, so a second sync started before the first
        // ends redirects the first one's results to the new callbacks.
        mRunCallback = runcallback;
        mFinishCallback = finish;
        mProgressCallback = progress;

        LoggerHelper.Info("******************* 资源热更下载开始 *******************");

        // Appending seconds since the Unix epoch gives each request a distinct URL, such as
        // Config.bytes?12345, so a previously fetched copy is not reused.
        long timeStamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        string tempTimeStamp = timeStamp.ToString();
        string mConfigUrl = ServerConfigUrl + "Config.bytes" + "?" + tempTimeStamp;
        WWWManager.Instance.load(mConfigUrl, 
            (WWW www) => 
            {
                mServerConfigWWW = www;
                // The downloaded text is handed to VersionManager, after which
                // SystemConfig.serverConfig is read. The response object is kept because
                // OnSyncServerResFinish later writes its text to disk.
                VersionManager.Instance.setConfigEx(mServerConfigWWW.text, 2);
                string[] gameVersionArray = SystemConfig.gameConfig.gameVersionMsg.Split('.');
                string[] serverVersionArray = SystemConfig.serverConfig.gameVersionMsg.Split('.');
                // Both version strings must have exactly four dot-separated parts. Otherwise the
                // sync reports finish(false) without downloading.
                if(gameVersionArray.Length != 4 || serverVersionArray.Length !=4)
                {
                    LoggerHelper.Warning("gameVersion:" + SystemConfig.gameConfig.gameVersionMsg + " serverVersion:"+SystemConfig.serverConfig.gameVersionMsg);
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(false);
                    }
                    return;
                }
                bool isNewVersion = false;
                if (int.Parse(gameVersionArray[0]) < int.Parse(serverVersionArray[0]))
                {
                    isNewVersion = true;
                }
                else if (int.Parse(gameVersionArray[0]) == int.Parse(serverVersionArray[0]))
                {
                    if (int.Parse(gameVersionArray[1]) < int.Parse(serverVersionArray[1]))
                    {
                        isNewVersion = true;
                    }
                    else if (int.Parse(gameVersionArray[1]) == int.Parse(serverVersionArray[1]) && int.Parse(gameVersionArray[2]) < int.Parse(serverVersionArray[2]))
                    {
                        isNewVersion = true;
                    }
                }
                //提示新版本未更新
                if(isNewVersion)
                {
                    // A newer app build on the server blocks the resource sync. The only button
                    // exits the app, and neither the finish nor the run callback is called on this
                    // path.
                    WelrovoForwardLoadingUIManager.Instance.OpenTipsView(1, "新版本正在上架，请稍后再试", "退出游戏", () =>
                        {
                            FNSdk.Instance().ReleaseSDKAndExitApp();
                        },string.Empty, null);
                    return;
                }
                // Skips the download when the server resource version is more than one below the
                // app's, or equal to it or exactly one below it while nothing is marked lost. With
                // app version 10: server 8 skips, server 9 skips unless assets are lost, and
                // server 11 downloads.
                if (SystemConfig.serverConfig.gameVersion < SystemConfig.gameConfig.gameVersion - 1
                || ((SystemConfig.serverConfig.gameVersion == SystemConfig.gameConfig.gameVersion || SystemConfig.serverConfig.gameVersion == SystemConfig.gameConfig.gameVersion - 1) && !VersionManager.SyncAssetSomeoneLost))
                {
                    LoggerHelper.Info("Game AssetType => " + SystemConfig.gameConfig.assetType);
                    LoggerHelper.Info("Server AssetType => " + SystemConfig.serverConfig.assetType);
                    LoggerHelper.Info("Server Version => " + SystemConfig.serverConfig.gameVersion.ToString());
                    LoggerHelper.Info("Game Version => " + SystemConfig.gameConfig.gameVersion.ToString());

                    LoggerHelper.Info("cdn上的资源版本号比本地APK里资源版本号小（等于），不会触发资源热更新。");
                    LoggerHelper.Info("******************* 资源热更下载完成 *******************");
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(true);
                    }
                }
                else
                {
                    LoggerHelper.Info("Game AssetType => " + SystemConfig.gameConfig.assetType);
                    LoggerHelper.Info("Server AssetType => " + SystemConfig.serverConfig.assetType);
                    LoggerHelper.Info("Server Version => " + SystemConfig.serverConfig.gameVersion.ToString());
                    LoggerHelper.Info("Game Version => " + SystemConfig.gameConfig.gameVersion.ToString());

                    LoggerHelper.Info("加载cdn上的资源版本号数据Config成功. ConfigUrl => " + mConfigUrl);
                    if (VersionManager.SyncAssetSomeoneLost)
                    {
                        LoggerHelper.Info("有热更新资源丢失，再次进行热更下载处理.");
                    }
                    // Reached when the server version is newer, or when it equals the app version
                    // or is one below it while VersionManager reports lost assets.
                    OnWillLoadVerFile();
                }
            },
            (string error) =>
            {
                if (mFinishCallback != null)
                {
                    mFinishCallback(false);
                }
            },
            () =>
            {
                if (mFinishCallback != null)
                {
                    mFinishCallback(false);
                }
            },
            true);
    }

    private void OnWillLoadVerFile()
    {
        // Each resource version has its own folder under the base URL, and VerFile.bytes inside it
        // lists that version's bundles.
        string mVerFileUrl = ServerConfigUrl + SystemConfig.serverConfig.gameVersion + "/VerFile.bytes";
        LoggerHelper.Info("*******************Server VerFile.bytes path =>" + mVerFileUrl);

        WWWManager.Instance.load(mVerFileUrl, 
            (WWW www) => 
            {
                mWWW = www;
                // The same failure tests are repeated here even though WWWManager also has error
                // and timeout callbacks, so a response with an error or no bytes still ends in
                // finish(false).
                if (mWWW == null || mWWW.error != null || mWWW.bytes == null)
                {
                    LoggerHelper.Info("*******************加载cdn上的资源数据版本号数据VerFile失败. VerFileUrl => " + mVerFileUrl);
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(false);
                    }
                }
                else
                {
                    SeverResSynsConfigEx(mWWW.text);
                    LoggerHelper.Info("*******************加载cdn上的资源文件版本号数据VerFile成功. VerFileUrl => " + mVerFileUrl);

                    // Loading the local list needs a coroutine because it is read with a WWW that
                    // the coroutine yields on.
                    StartCoroutine(OnSyncServerRes());
                }
            },
            (string error) =>
            {
                if (mFinishCallback != null)
                {
                    mFinishCallback(false);
                }
            },
            () =>
            {
                if (mFinishCallback != null)
                {
                    mFinishCallback(false);
                }
            },
            true);
    }

    public IEnumerator OnSyncServerRes()
    {
        string mLocalVerUrl = SystemConfig.GetSyncResRlativePath(true) + "VerFile.bytes";
        string tempPath = mLocalVerUrl.Replace("file:///", string.Empty);
        if (!File.Exists(tempPath)) {
            mLocalVerUrl = SystemConfig.GetSyncResRlativePath(false) + "VerFile.bytes";
        }

        LoggerHelper.Info("*******************Local VerFile.bytes path =>" + mLocalVerUrl);
        mLocalVerWWW = new WWW(mLocalVerUrl);
        mLocalVerWWW.threadPriority = ThreadPriority.High;
        yield return mLocalVerWWW;

        // If the local VerFile cannot be read, nothing is downloaded and finish(false) is
        // reported.
        if (mLocalVerWWW == null || mLocalVerWWW.error != null || mLocalVerWWW.bytes == null)
        {
            LoggerHelper.Info("*******************加载本地的资源文件版本号数据VerFile失败. LocalVerUrl => " + mLocalVerUrl);
            if (mFinishCallback != null)
            {
                mFinishCallback(false);
            }
        }
        else
        {
            LocalResSynsConfigEx(mLocalVerWWW.text);
            LoggerHelper.Info("*******************加载本地的资源文件版本号数据VerFile成功. LocalVerUrl => " + mLocalVerUrl);

            LoggerHelper.Info("******************* 资源热更下载处理开始 *******************");

            // From here on the server config is treated as the local one, before any bundle has
            // actually been downloaded.
            SystemConfig.gameConfig = SystemConfig.serverConfig;
            StartSyncRes();
        }
    }

    private void StartSyncRes()
    {
        LoggerHelper.Info("******************01 mLocalResSyncDict.Count => " + mLocalResSyncDict.Count.ToString());

        // An empty local list, for example when every VerFile row failed to parse, is filled from
        // VersionManager's bundle table so the diff below still has a baseline.
        if (mLocalResSyncDict.Count <= 0)
        {
            Dictionary<string, BundleInfoData> mBundleInfoDic = VersionManager.Instance.BundleInfoDic;
            foreach(KeyValuePair<string, BundleInfoData> item in mBundleInfoDic)
            {
                if(item.Value != null)
                {
                    ResSyncItem resSyncItem = new ResSyncItem();

                    resSyncItem.mBundleName = item.Value.GetBundleName();
                    resSyncItem.mUpdate = item.Value.GetUpdate();
                    resSyncItem.mUseCache = item.Value.GetCache();
                    resSyncItem.mBundleId = item.Value.GetID();
                    resSyncItem.mAssetIds = item.Value.GetAssetIDs();
                    resSyncItem.mTimestamp = item.Value.GetTimeStamp();
                    resSyncItem.mBundleSize = item.Value.GetSize();
                    resSyncItem.mBundleVersion = item.Value.GetVersion();
                    resSyncItem.mRelativePath = item.Value.GetPath();
                    resSyncItem.mAsyncVersion = item.Value.GetAsycnVersion();

                    mLocalResSyncDict.Add(item.Key, resSyncItem);
                }
            }
        }

        LoggerHelper.Info("******************02 mLocalResSyncDict.Count => " + mLocalResSyncDict.Count.ToString());

        // The queue and byte totals are reset so a repeated sync does not count the previous run's
        // entries.
        mUpdateResSyncList.Clear();
        mLoadAllAssetSize = 0;
        mLoadCompleteAssetSize = 0;

        #region 处理文件的预下载，热更新处理

        // Only entries with a nonzero mAsyncVersion on the server are ever queued. Entries where
        // it is zero are only brought in line with the server, and any downloaded copy is deleted
        // when its version differs.
        foreach (KeyValuePair<string, ResSyncItem> serverResSyncItem in mServerResSyncDict)
        {
            if (serverResSyncItem.Key == string.Empty || serverResSyncItem.Value == null)
            {
                continue;
            }

            //服务端文件配置信息
            ResSyncItem serverResSyncData = serverResSyncItem.Value;
            if (mLocalResSyncDict.ContainsKey(serverResSyncItem.Key) && mLocalResSyncDict[serverResSyncItem.Key] != null)//客户端也同样存在的自定义同步资源文件
            {
                ResSyncItem localResSyncData = mLocalResSyncDict[serverResSyncItem.Key];

                // Not a download entry on the server. If the local copy came with the package
                // (mUpdate 0), only its recorded size and version are brought in line.
                if (serverResSyncData.mAsyncVersion == 0)
                {
                    if (localResSyncData.mUpdate == 0)
                    {
                        localResSyncData.mBundleSize = serverResSyncData.mBundleSize;
                        localResSyncData.mBundleVersion = serverResSyncData.mBundleVersion;
                    }
                    else
                    {
                        // A previously downloaded file with a matching version is kept as is. A
                        // mismatching one is deleted and the entry is set back to mUpdate 0, so
                        // the bundle is used from the package instead.
                        if (File.Exists(serverResSyncData.mBundleFilePath))
                        {
                            if (localResSyncData.mBundleVersion == serverResSyncData.mBundleVersion)
                            {
                                continue;
                            }

                            File.Delete(serverResSyncData.mBundleFilePath);
                        }

                        localResSyncData.mUpdate = 0;
                        localResSyncData.mBundleSize = serverResSyncData.mBundleSize;
                        localResSyncData.mBundleVersion = serverResSyncData.mBundleVersion;
                    }
                }
                else if (localResSyncData.mAsyncVersion == 0)//本地不是预下载资源，而服务端是预下载资源
                {
                    mUpdateResSyncList.Add(serverResSyncData);
                    mLoadAllAssetSize += serverResSyncData.mBundleSize;
                }
                else//本地和服务端都是预下载资源
                {
                    // Both sides are download entries. The entry is fetched again when the version
                    // string differs, or when it is marked downloaded (mUpdate nonzero) but its
                    // file is no longer on disk.
                    if (localResSyncData.mBundleVersion != serverResSyncData.mBundleVersion || (localResSyncData.mUpdate != 0 && !File.Exists(serverResSyncData.mBundleFilePath)))
                    {
                        mUpdateResSyncList.Add(serverResSyncData);
                        mLoadAllAssetSize += serverResSyncData.mBundleSize;
                    }
                }
            }
            else//客户端不存在的自定义同步资源文件
            {
                // A bundle unknown locally is downloaded only if the server marks it as a download
                // entry; otherwise it is ignored.
                if (serverResSyncData.mAsyncVersion != 0)//服务端如果是预下载资源
                {
                    mUpdateResSyncList.Add(serverResSyncData);
                    mLoadAllAssetSize += serverResSyncData.mBundleSize;
                }
            }

        }

        LoggerHelper.Info("**************** ResSyn File Count => " + mUpdateResSyncList.Count.ToString());

        // Removals are collected first and applied afterwards, because a Dictionary cannot be
        // modified while a foreach over it is running.
        List<ResSyncItem> deleteBundleSyncItem = new List<ResSyncItem>();
        //删除服务端配置不存在的，而客户端存在的自定义文件
        foreach (KeyValuePair<string, ResSyncItem> localResSyncItem in mLocalResSyncDict)
        {
            if (localResSyncItem.Key == string.Empty || localResSyncItem.Value == null)
            {
                continue;
            }

            if (!mServerResSyncDict.ContainsKey(localResSyncItem.Key))//服务端配置不存在的
            {
                deleteBundleSyncItem.Add(localResSyncItem.Value);
            }
        }

        for (int i = 0; i < deleteBundleSyncItem.Count; i++)
        {
            ResSyncItem item = deleteBundleSyncItem[i];
            if(item != null)
            {
                // Only files this manager downloaded (mUpdate nonzero) are deleted from disk.
                // Packaged entries are just dropped from the list.
                if (item.mUpdate != 0 && File.Exists(item.mBundleFilePath))
                {
                    File.Delete(item.mBundleFilePath);
                }

                mLocalResSyncDict.Remove(item.mBundleName);
            }
        }

        #endregion

        // Persists the deletions and the reset mUpdate flags before any download starts, so an
        // interrupted run still leaves a consistent VerFile.
        SaveServerSycnToVerFile();

        LoggerHelper.Info("**************** Sync(count => " + mUpdateResSyncList.Count.ToString() + ") ");

        //开始下载
        _isDoingConnecting = false;
        // _isDoingConnecting is cleared first because DownLoadConfig returns without doing
        // anything while it is set.
        Sync();
    }
    
    private void Sync()
    {
        // An empty queue still goes through SyncAssets, which then goes straight to the AssetsID
        // and UIData stage.
        if (mUpdateResSyncList.Count > 0)
        {
            if (mJustTestAtNow)
            {
                _syncCounter = 0;
                SyncAssets();
                return;
            }

            FNSdk.Instance().GetNetInfo((string msg) =>
            {
                // On any network other than the reported "WIFI" string, the user is asked to
                // confirm a large download. Below the threshold the download starts without
                // asking.
                if (msg != "WIFI")
                {
                    int bundleSize = 0;

                    int count = mUpdateResSyncList.Count;
                    for (int i = 0; i < count; i++)
                    {
                        bundleSize += mUpdateResSyncList[i].mBundleSize;
                    }

                    // The threshold is 2 * 1024 * 1024 = 2097152 bytes. For example, 3145728
                    // queued bytes is shown as "3.00M", and choosing the other button exits the
                    // app.
                    if (bundleSize >= 2 * 1024 * 1024)
                    {

                        string sizeStr = (bundleSize / (1024f * 1024f)).ToString("0.00") + "M";

                        WelrovoForwardLoadingUIManager.Instance.OpenTipsView(2, "需要更新 " + sizeStr + " 的更新包，是否更新？", "立即更新", () =>
                        {
                            _syncCounter = 0;
                            SyncAssets();
                        }, "退出游戏", () =>
                        {
                            FNSdk.Instance().ReleaseSDKAndExitApp();
                        });

                        return;
                    }
                }

                _syncCounter = 0;
                SyncAssets();
            });
        }
        else
        {
            _syncCounter = 0;
            SyncAssets();
        }
    }
    
    /// <summary>
    /// Index into mUpdateResSyncList of the entry currently being downloaded, reset to 0 before
    /// each run.
    /// </summary>
    private int _syncCounter = 0;
    /// <summary>
    /// Files downloaded since the last periodic VerFile save.
    /// </summary>
    private int haveSycnResCount = 0;
    /// <summary>
    /// Bytes downloaded since the last periodic VerFile save.
    /// </summary>
    private ulong tagLoadAssetAllSize = 0;
    /// <summary>
    /// Downloads one entry per call. OnAssetLoaded calls back into this method after bumping
    /// _syncCounter, which forms a sequential loop that ends in the else branch once every entry is
    /// done.
    /// </summary>
    private void SyncAssets()
    {
        if (_syncCounter < mUpdateResSyncList.Count)
        {
            if (mProgressCallback != null)
            {
                // The fraction counts the file about to start. With 4 queued entries the first
                // call reports 0.25, while the text shows completed and total megabytes.
                mProgressCallback((float)(_syncCounter + 1) / mUpdateResSyncList.Count, "(" + (mLoadCompleteAssetSize / (1024f * 1024f)).ToString("0.00") + "M" + " / " + (mLoadAllAssetSize / (1024f * 1024f)).ToString("0.00") + "M" + ") ");
            }

            // Bundle URL is base URL + server version + "/" + relative path + bundle name, so
            // mRelativePath is expected to end with a separator.
            DownLoadConfig(ServerConfigUrl + SystemConfig.serverConfig.gameVersion + "/" + mUpdateResSyncList[_syncCounter].mRelativePath + mUpdateResSyncList[_syncCounter].mBundleName, OnAssetLoaded, OnAssetLoadFail, _syncCounter, true);
        }
        else
        {
            LoggerHelper.Info("****************热更资源已经加载完 SyncAssets(count => " + mUpdateResSyncList.Count.ToString() + ").");

            try
            {
                // The final save records every completed download. If it throws, only the run
                // callback hears of it and the finish callback is not called.
                SaveServerSycnToVerFile();
            }
            catch (Exception)
            {
                if (mRunCallback != null)
                {
                    mRunCallback(false);
                }
                return;
            }
			LoggerHelper.Info("*******************热更新完成后资源数据VerFile保存成功.");

            // AssetsID.bytes is fetched only after every bundle is on disk, and saving it leads to
            // the UIData step.
            string mAssetsIDUrl = ServerConfigUrl + SystemConfig.serverConfig.gameVersion + "/" + "AssetsID.bytes";

            WWWManager.Instance.load(mAssetsIDUrl, 
                (WWW www) => 
            {
                if (www == null || www.error != null || www.bytes == null)
                {
                    LoggerHelper.Info("*******************加载cdn上的资源数据AssetsID失败. AssetsIDUrl => " + mAssetsIDUrl);
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(false);
                    }

                    return;
                }
                else
                {
                    try
                    {
                        // Any old copy is deleted before writing, and a failure to write ends the
                        // sync through the run callback with false.
                        string mAssetsIDPath = SystemConfig.GetAssetsIDFilePath(true, true);
                        mAssetsIDPath = mAssetsIDPath + "AssetsID.bytes";
                        if (File.Exists(mAssetsIDPath))
                        {
                            File.Delete(mAssetsIDPath);
                        }

                        XMLParser.SaveText(mAssetsIDPath, www.text);
                    }
                    catch (Exception)
                    {
                        if (mRunCallback != null)
                        {
                            mRunCallback(false);
                        }

                        return;
                    }
                    LoggerHelper.Info("*******************加载cdn上的资源数据AssetsID保存成功. AssetsIDUrl => " + mAssetsIDUrl);

                    OnSyncServerResFinish();
                }
            }, 
                (string error) =>
                {
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(false);
                    }
                    return;
                },
                () =>
                {
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(false);
                    }
                    return;
                },
                true);
        }
    }

    /// <summary>
    /// Final stage: saves UIData.config and then the Config.bytes text kept from SyncServerRes. The
    /// server Config is only written after bundles, AssetsID and UIData have all been saved.
    /// </summary>
    private void OnSyncServerResFinish()
    {
        string mUIDataUrl = ServerConfigUrl + SystemConfig.serverConfig.gameVersion + "/res/UIPrefabs/UIData.config";

        //同步UIData数据文件
        WWWManager.Instance.load(mUIDataUrl, 
            (WWW www) =>
            {
                if (www == null || www.error != null || www.bytes == null)
                {
                    LoggerHelper.Info("*******************加载cdn上的资源数据UIData失败. UIDataUrl => " + mUIDataUrl);
                    if (mFinishCallback != null)
                    {
                        mFinishCallback(false);
                    }

                    return;
                }

                //SAVE UIData资源文件
                try
                {
                    string mUIDataPath = SystemConfig.GetUIDataFilePath(true, true);
                    // The res/UIPrefabs/ folder is created before the file inside it is written.
                    SystemConfig.CreateDirectory(mUIDataPath + "res/UIPrefabs/");
                    mUIDataPath = mUIDataPath + "res/UIPrefabs/UIData.config";
                    if (File.Exists(mUIDataPath))
                    {
                        File.Delete(mUIDataPath);
                    }

                    XMLParser.SaveText(mUIDataPath, www.text);
                }
                catch (Exception)
                {
                    if (mRunCallback != null)
                    {
                        mRunCallback(false);
                    }

                    return;
                }

                LoggerHelper.Info("*******************加载cdn上的资源数据UIData保存成功. UIDataUrl => " + mUIDataUrl);

                //SAVE Config资源文件
                try
                {
                    string mConfigPath = SystemConfig.GetConfigFilePath(true, true);
                    mConfigPath = mConfigPath + "Config.bytes";
                    if (File.Exists(mConfigPath))
                    {
                        File.Delete(mConfigPath);
                    }

                    // Writes the text of the Config response fetched at the start of
                    // SyncServerRes, not a new download.
                    XMLParser.SaveText(mConfigPath, mServerConfigWWW.text);
                }
                catch (Exception)
                {
                    if (mRunCallback != null)
                    {
                        mRunCallback(false);
                    }

                    return;
                }

                LoggerHelper.Info("*******************加载cdn上的资源数据Config保存成功.");


                LoggerHelper.Info("******************* 资源热更下载完成. *******************");
                LoggerHelper.Info("-----------------------------------------------------------------------------");

                // A fixed marker value stored in PlayerPrefs when the whole sync has finished.
                PlayerPrefs.SetInt("HaveResSync", 999999);
                if (mFinishCallback != null)
                {
                    mFinishCallback(true);
                }
            },
            (string error) =>
            {
                if (mFinishCallback != null)
                {
                    mFinishCallback(false);
                }
                return;
            },
            () =>
            {
                if (mFinishCallback != null)
                {
                    mFinishCallback(false);
                }
                return;
            },
            true);
    }
    
    /// <summary>
    /// A failed bundle stops the run: progress so far is saved so completed files stay recorded,
    /// and finish(false) is reported without trying the rest of the queue.
    /// </summary>
    private void OnAssetLoadFail(WWW data, int index)
    {
        if (mUpdateResSyncList[_syncCounter] != null)
        {
            LoggerHelper.Info("******* OnAssetLoadFail() => " + mUpdateResSyncList[_syncCounter].mBundleFilePath);
        }
        // Cleared so that a later sync can use DownLoadConfig again.
        _isDoingConnecting = false;

        SaveServerSycnToVerFile();

        if (mFinishCallback != null)
        {
            mFinishCallback(false);
        }
    }

    /// <summary>
    /// Writes the downloaded bytes to the entry's local path, then marks the entry as downloaded in
    /// the local list. The local entry is replaced by a clone of the server entry with mUpdate set
    /// to 1.
    /// </summary>
    private void OnAssetLoaded(WWW data, int index)
    {
        string bundleFilePath = mUpdateResSyncList[_syncCounter].mBundleFilePath;

        // XML, JSON and bytes resources are saved through XMLParser.SaveBytes, and an empty
        // response writes nothing. Asset bundles are written directly with a FileStream.
        if (mUpdateResSyncList[_syncCounter].mResourceType == ResType.XML_JSON_BYTES)
        {
            byte[] bytes = data.bytes;
            try
            {
                if (bytes != null && bytes.Length > 0)
                {
                    SystemConfig.CreateDirectory(mUpdateResSyncList[_syncCounter].mBundleDirectoryPath);
                    if (File.Exists(bundleFilePath))
                    {
                        File.Delete(bundleFilePath);
                    }
                    XMLParser.SaveBytes(bundleFilePath, bytes);
                    bytes = null;

                    // The clone keeps the local list independent of the server item object.
                    mLocalResSyncDict[mUpdateResSyncList[_syncCounter].mBundleName] = mUpdateResSyncList[_syncCounter].Clone();
                    mLocalResSyncDict[mUpdateResSyncList[_syncCounter].mBundleName].mUpdate = 1;

                    LoggerHelper.Info("------- Sync Success(" + _syncCounter.ToString() + "), Resource Sync ( " + bundleFilePath + " ) ----------");
                }
            }
            catch (Exception)
            {
                // An exception here is reported through the run callback, but execution continues
                // below, so the counters still advance and the next file is requested.
                if (mRunCallback != null)
                {
                    mRunCallback(false);
                }
            }
        }
        else if (mUpdateResSyncList[_syncCounter].mResourceType == ResType.ASSETBUNDLE)
        {
            try
            {
                if (data != null && data.bytes != null)
                {
                    SystemConfig.CreateDirectory(mUpdateResSyncList[_syncCounter].mBundleDirectoryPath);
                    if (File.Exists(bundleFilePath))
                    {
                        File.Delete(bundleFilePath);
                    }

                    using (FileStream fs = new FileStream(bundleFilePath, FileMode.Create))
                    {
                        if (fs != null)
                        {
                            fs.Write(data.bytes, 0, data.bytes.Length);
                        }
                    }

                    mLocalResSyncDict[mUpdateResSyncList[_syncCounter].mBundleName] = mUpdateResSyncList[_syncCounter].Clone();
                    mLocalResSyncDict[mUpdateResSyncList[_syncCounter].mBundleName].mUpdate = 1;

                    LoggerHelper.Info("------- Sync Success(" + _syncCounter.ToString() + "), Resource Sync ( Local=>" + bundleFilePath + ", url=> " + data.url + ") ----------");
                }
            }
            catch (Exception)
            {
                if (mRunCallback != null)
                {
                    mRunCallback(false);
                }
            }
        }

        // These totals are updated for every entry, whatever its type and whether or not a file
        // was written.
        mLoadCompleteAssetSize += mUpdateResSyncList[_syncCounter].mBundleSize;
        tagLoadAssetAllSize += (ulong)mUpdateResSyncList[_syncCounter].mBundleSize;

        haveSycnResCount++;
        // Saves every 5 files or once 1,000,000 bytes have accumulated. For example, three files
        // of 400000 bytes reach 1200000 on the third, which triggers a save and resets both
        // counters.
        if (haveSycnResCount >= 5 || tagLoadAssetAllSize >= 1 * 1000 * 1000)//一次5个 or 约1M时做一次保存
        {
            SaveServerSycnToVerFile();
            haveSycnResCount = 0;
            tagLoadAssetAllSize = 0;
        }

        _syncCounter++;

        // Must be cleared before calling SyncAssets, or DownLoadConfig would ignore the next
        // request.
        _isDoingConnecting = false;
        SyncAssets();
    }

    /// <summary>
    /// Starts one request at a time, and a call made while another is in flight returns without
    /// calling either callback. The URL and callbacks are kept in shared fields and the index is
    /// captured per call, so error and timeout paths call failFunc with a null WWW and that index.
    /// </summary>
    public void DownLoadConfig(string url,
        NetCallback sucessFunc = null,
        NetCallback failFunc = null,
        int currIndex = 0, bool lockScreen = true)
    {
        if (_isDoingConnecting)
        {
            return;
        }

        _absUrl = url;
        _isDoingConnecting = true;

        _sucessFunc = sucessFunc;
        _failFunc = failFunc;

        WWWManager.Instance.load(_absUrl, 
            (WWW www) =>
            {
                if (www == null || www.error != null || www.bytes == null)
                {
                    LoggerHelper.Info("++++WWW error, code is "+ www.error + "+++" + www.url);

                    if (_failFunc != null)
                    {
                        _failFunc(www, currIndex);
                    }
                }
                else
                {
                    if (_sucessFunc != null)
                    {
                        _sucessFunc(www, currIndex);
                    }
                }
            }, 
            (string error) =>
                {
                    LoggerHelper.Info("++++WWW error, code is +++" + _absUrl);

                    if (_failFunc != null)
                    {
                        _failFunc(null, currIndex);
                    }
                },
                () =>
                {
                    LoggerHelper.Info("++++WWW timeout, code is +++" + _absUrl);

                    if (_failFunc != null)
                    {
                        _failFunc(null, currIndex);
                    }
                },
                true);
    }

    /// <summary>
    /// Same request flow as DownLoadConfig, and shares its in-flight flag and callback fields.
    /// </summary>
    public void DownLoadAssets(string url,
        NetCallback sucessFunc = null,
        NetCallback failFunc = null,
        int currIndex = 0, bool lockScreen = true)
    {
        if (_isDoingConnecting)
        {
            return;
        }

        _absUrl = url;
        _isDoingConnecting = true;

        _sucessFunc = sucessFunc;
        _failFunc = failFunc;

        WWWManager.Instance.load(_absUrl,
            (WWW www) =>
            {
                if (www == null || www.error != null || www.bytes == null)
                {
                    LoggerHelper.Info("++++WWW error, code is " + www.error + "+++" + www.url);

                    if (_failFunc != null)
                    {
                        _failFunc(www, currIndex);
                    }
                }
                else
                {
                    if (_sucessFunc != null)
                    {
                        _sucessFunc(www, currIndex);
                    }
                }
            },
            (string error) =>
            {
                LoggerHelper.Info("++++WWW error, code is +++" + _absUrl);

                if (_failFunc != null)
                {
                    _failFunc(null, currIndex);
                }
            },
            () =>
            {
                LoggerHelper.Info("++++WWW timeout, code is +++" + _absUrl);

                if (_failFunc != null)
                {
                    _failFunc(null, currIndex);
                }
            },
            true);
    }

    /// <summary>
    /// Parses the local VerFile text into mLocalResSyncDict. Empty text returns before the
    /// dictionary is cleared, so earlier contents stay.
    /// </summary>
    private void LocalResSynsConfigEx(string text)
    {
        string tempText = text;
        if (string.IsNullOrEmpty(tempText))
        {
            return;
        }

        if (SystemConfig.openDataEncrypt)
        {

            // Encrypted VerFiles are DES-decrypted before parsing when
            // SystemConfig.openDataEncrypt is on, matching how saveVerFile writes them.
            tempText = DESCrypto.DecryptDES(tempText, DESCrypto.keyss);
        }

        mLocalResSyncDict.Clear();
        TABFileLoad load = new TABFileLoad("VerFile.bytes");
        load.OpenFromText(tempText);
        for (int i = 0; i < load.RowsNum; i++)
        {
            List<FIELD> fields = load.GetFieldsByIndex(i);
            try
            {
                // Columns are read by position in the same order saveVerFile writes them, so both
                // must change together.
                int preIndex = 0;

                ResSyncItem resItem = new ResSyncItem();

                resItem.mBundleId = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                resItem.mBundleName = fields[preIndex++].FieldValueStr;

                string assetIDs = fields[preIndex++].FieldValueStr;
                // Surrounding quote and backslash characters are stripped before the
                // comma-separated IDs are parsed.
                assetIDs = assetIDs.Trim(new char[] { '"', '\\' });
                List<ulong> resultList = null;
                BundleID.ParserAssetIDList(assetIDs, ",", ref resultList);
                resItem.mAssetIds = resultList;

                resItem.mRelativePath = fields[preIndex++].FieldValueStr;

                resItem.mBundleVersion = fields[preIndex++].FieldValueStr;

                resItem.mBundleSize = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                // The cache column is stored as an integer, and any nonzero value becomes true.
                resItem.mUseCache = Convert.ToBoolean(Convert.ToInt32(fields[preIndex++].FieldValueStr));

                resItem.mUpdate = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                resItem.mTimestamp = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                resItem.mAsyncVersion = Convert.ToInt32(fields[preIndex++].FieldValueStr);

                // Keyed by bundle name, so a duplicate name throws an ArgumentException, which the
                // FormatException handler below does not catch.
                mLocalResSyncDict.Add(resItem.mBundleName, resItem);
            }
            catch (FormatException e)
            {
                LoggerHelper.Error(e);
            }
        }
    }

    /// <summary>
    /// Same column layout and parsing as LocalResSynsConfigEx, but for the server list. It also has
    /// no empty-text check, so the server dictionary is always cleared.
    /// </summary>
    private void SeverResSynsConfigEx(string text)
    {
        string tempText = text;
        if (SystemConfig.openDataEncrypt)
        {

            tempText = DESCrypto.DecryptDES(tempText, DESCrypto.keyss);
        }
        mServerResSyncDict.Clear();
        TABFileLoad load = new TABFileLoad("VerFile.bytes");
        load.OpenFromText(tempText);
        for (int i = 0; i < load.RowsNum; i++)
        {
            List<FIELD> fields = load.GetFieldsByIndex(i);
            try
            {
                int preIndex = 0;

                ResSyncItem resItem = new ResSyncItem();

                resItem.mBundleId = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                resItem.mBundleName = fields[preIndex++].FieldValueStr;

                string assetIDs = fields[preIndex++].FieldValueStr;
                assetIDs = assetIDs.Trim(new char[] { '"', '\\' });
                List<ulong> resultList = null;
                BundleID.ParserAssetIDList(assetIDs, ",", ref resultList);
                resItem.mAssetIds = resultList;

                resItem.mRelativePath = fields[preIndex++].FieldValueStr;

                resItem.mBundleVersion = fields[preIndex++].FieldValueStr;

                resItem.mBundleSize = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                resItem.mUseCache = Convert.ToBoolean(Convert.ToInt32(fields[preIndex++].FieldValueStr));

                resItem.mUpdate = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                resItem.mTimestamp = Convert.ToInt32(fields[preIndex++].FieldValueStr);
                resItem.mAsyncVersion = Convert.ToInt32(fields[preIndex++].FieldValueStr);

                mServerResSyncDict.Add(resItem.mBundleName, resItem);
            }
            catch (FormatException e)
            {
                LoggerHelper.Error(e);
            }
        }
    }

    /// <summary>
    /// Despite the name, it saves the local list, which holds downloaded entries with mUpdate 1 and
    /// the values the diff adjusted.
    /// </summary>
    private void SaveServerSycnToVerFile()
    {
        saveVerFile(mLocalResSyncDict);

        LoggerHelper.Info("------- 热更新保存配置文件成功(" + _syncCounter.ToString() + ") ----------");
    }

    /// <summary>
    /// 把资源列表写成VerFile.bytes（openDataEncrypt时DES加密）保存到更新目录
    /// </summary>
    public static void saveVerFile(Dictionary<string, ResSyncItem> resSyncDict)
    {
        string content = string.Empty;

        // Two header rows: column types first, then column names. The reader is expected to skip
        // them before the data rows.
        string firstLineContent = "NUM\tTEXT\tTEXT\tTEXT\tTEXT\tNUM\tNUM\tNUM\tNUM\tNUM";
        string secondLineContent = "BundleId\tBundleName\tAssetIds\tRelativePath\tBundleVersion(MD5)\tBundleSize\tuseCache\tUpdate\tTimeStamp\tAsycnVersion";
        content = content + firstLineContent + "\n";
        content = content + secondLineContent + "\n";

        foreach (KeyValuePair<string, ResSyncItem> serverResSyncItem in resSyncDict)
        {
            ResSyncItem resSyncItem = serverResSyncItem.Value;

            if (resSyncItem == null)
            {
                continue;
            }

            string resSyncContent = resSyncItem.mBundleId.ToString() + "\t";
            resSyncContent = resSyncContent + resSyncItem.mBundleName + "\t";

            List<ulong> assetIds = resSyncItem.mAssetIds;
            // Asset IDs are joined with commas and then a tab. For example, [5, 7] becomes
            // "5,7\t", and an empty list still writes the tab so later columns keep their
            // position.
            for (int i = 0; i < assetIds.Count - 1; i++)
            {
                resSyncContent = resSyncContent + assetIds[i].ToString() + ",";
            }

            if (assetIds.Count >= 1)
            {
                resSyncContent = resSyncContent + assetIds[assetIds.Count - 1].ToString() + "\t";
            }
            else
            {
                resSyncContent = resSyncContent + "\t";
            }

            resSyncContent = resSyncContent + resSyncItem.mRelativePath + "\t";
            resSyncContent = resSyncContent + resSyncItem.mBundleVersion + "\t";

            resSyncContent = resSyncContent + resSyncItem.mBundleSize.ToString() + "\t"; 
            // Booleans are written as 1 or 0, which is the integer form the parser reads back.
            resSyncContent = resSyncContent + (resSyncItem.mUseCache ? 1 : 0);
            resSyncContent = resSyncContent + "\t" + resSyncItem.mUpdate.ToString();
            resSyncContent = resSyncContent + "\t" + resSyncItem.mTimestamp.ToString();
            resSyncContent = resSyncContent + "\t" + resSyncItem.mAsyncVersion.ToString();

            content = content + resSyncContent + "\n";
        }

        string path = SystemConfig.GetVerFilePath(true, true);
        path += "VerFile.bytes";
        //先删除掉再保存
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        // The plain text is written first, then read back and deleted, so the final file can be
        // written in a single step as either plain or encrypted text.
        using (StreamWriter sw = File.CreateText(path))
        {
            sw.Write(content);
            sw.Flush();
            sw.Close();
        }

        //先读取，将文件删除掉，再保存
        String fileContent = File.ReadAllText(path);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        if (SystemConfig.openDataEncrypt)
        {
            fileContent = DESCrypto.EncryptDES(fileContent, DESCrypto.keyss);
        }
        XMLParser.SaveText(path, fileContent);
    }

    /// <summary>
    /// Only checks whether the server resource version is greater than the app's and downloads
    /// nothing. With a null callback no request is made. It also replaces mServerConfigWWW and
    /// updates serverConfig through VersionManager.
    /// </summary>
    public void checkHotUpdate(Action<bool> callback)
    {
        if (callback == null) return;
        long timeStamp = Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds);
        string tempTimeStamp = timeStamp.ToString();
        string mConfigUrl = ServerConfigUrl + "Config.bytes" + "?" + tempTimeStamp;
        WWWManager.Instance.load(mConfigUrl,
            (WWW www) =>
            {
                mServerConfigWWW = www;
                VersionManager.Instance.setConfigEx(mServerConfigWWW.text, 2);
                callback(SystemConfig.serverConfig.gameVersion > SystemConfig.gameConfig.gameVersion);
            },
            (string error) =>
            {
                callback(false);
            },
            () =>
            {
                callback(false);
            },
            true);
    }

    /// <summary>
    /// Set while a DownLoadConfig or DownLoadAssets request is in flight. Other calls to either
    /// method do nothing until it is cleared.
    /// </summary>
    bool _isDoingConnecting = false;

    /// <summary>
    /// URL of the current request, used in the error and timeout log lines.
    /// </summary>
    string _absUrl = "";

    /// <summary>
    /// Success and failure callbacks of the current request, overwritten on each accepted
    /// DownLoadConfig or DownLoadAssets call.
    /// </summary>
    private NetCallback _sucessFunc;
    private NetCallback _failFunc;
}
