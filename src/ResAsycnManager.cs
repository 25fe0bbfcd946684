/*
 * Downloads the optional part of the game's asset bundles in the background, group by group, on
 * Android when bundle loading is on and the local config's assetType is not "BIG".
 * AsyncServerAssetRes first fills mLocalResSyncList from VersionManager's bundle table or the
 * local VerFile. It then reads the ResAsyncGround XML into groups of cases (scenes, UI) and
 * results (bundles still to fetch). StartResAsycnAtNow opens the run, and from then on Update
 * drives a flag-based loop: a network check gates SyncAssets, each download runs on its own
 * thread, and the download callback marks its result and re-arms the check. Progress, completion
 * and VerFile saves are reported through static and instance callbacks. The Check* methods let
 * callers ask whether a UI, scene or sound is ready and point downloading at the group they wait
 * for.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using Welrovo.Util;
using Welrovo.GameData;
using System.Security;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// Asycn resources of the small bag 
/// </summary>
public class ResAsycnManager : MonoBehaviour
{

    /// <summary>
    /// Global progress listener. Update calls it after the per-run progress callback with the same
    /// loaded size, total size and last finished bundle name; being static, it outlives any single
    /// run.
    /// </summary>
    private static System.Action<float, float, string> mListerAsycnSliderCallback = null; //监听 kProgressAsycnSlider

    /// <summary>
    /// Listers the asycn slider call back.
    /// </summary>
    /// <param name="listerCallback">Lister callback.</param>
    public static void ListerAsycnSliderCallBack(System.Action<float, float, string> listerCallback = null)
    {
        // Replaces any earlier listener; calling with no argument clears it, after which Update
        // skips this notification.
        mListerAsycnSliderCallback = listerCallback;
    }

    public static bool WillHideAsycnStateDialog = false;

    /// <summary>
    /// The callback of the slider of asynchronous game resource update of small bag.
    /// </summary>
    private static System.Action<bool, string> mOpenAsycnStateSliderViewCallback = null;//open the slider of the asycn loading bar
    /// <summary>
    /// The open switch to 3 G env view callback.
    /// </summary>
    private static System.Action<bool> mOpenSwitchTo3GEnvViewCallback = null;//switch to 3G
    /// <summary>
    /// The open switch to wiff env view callback.
    /// </summary>
    private static System.Action<bool> mOpenSwitchToWiffEnvViewCallback = null;//switch to wiff

    /// <summary>
    /// used to create a singleton
    /// </summary>
    private static ResAsycnManager _instance = null;

    /// <summary>
    /// Registers the handler that OpenAsycnLoadingStateView calls with a slider view key such as
    /// "INWIFI" or "IN3GSTOP"; a later call replaces it.
    /// </summary>
    static public void OpenAsycnStateSliderView(System.Action<bool, string> openSliderCallback = null)
    {
        mOpenAsycnStateSliderViewCallback = openSliderCallback;
    }

    /// <summary>
    /// Registers the handler opened when a running network check sees the type change away from
    /// WIFI; OpenAsycnLoadingStateView calls it with true.
    /// </summary>
    static public void OpenSwitchTo3GEnvView(System.Action<bool> openSliderCallback = null)
    {
        mOpenSwitchTo3GEnvViewCallback = openSliderCallback;
    }

    /// <summary>
    /// Registers the handler opened when a running network check sees the type return to WIFI from
    /// another type.
    /// </summary>
    static public void OpenSwitchToWiffEnvView(System.Action<bool> openSliderCallback = null)
    {
        mOpenSwitchToWiffEnvViewCallback = openSliderCallback;
    }

    /// <summary>
    /// Award listener: Update calls it with true once, after a run has finished and
    /// HaveSelectRoleAndEnterGame is true.
    /// </summary>
    static private System.Action<bool> mWillSendDownloadAwardCallback = null; //监听 kWillSendAsycnDownloadAward
    /// <summary>
    /// Replaces the award listener; passing nothing clears it, and a pending award flag is then
    /// consumed by Update without any call.
    /// </summary>
    static public void WillSendDownloadAward(System.Action<bool> sendDownloadAwardCallback = null)
    {
        mWillSendDownloadAwardCallback = sendDownloadAwardCallback;
    }

    //mAssetLoadOpenState:标记是否要进行中进行小包资源更新，
    //当此值为true时表示当前游戏需要进行小包资源更新，
    //当此值为false时不进行小包资源更新。
    public static bool mAssetLoadOpenState = false;

    //mAssetLoadCount:异步加载资源完成的数量
    public static int mAssetLoadCount = 0;

    //mAssetMaxCount:异步加载资源的总数
    public static int mAssetMaxCount = 0;

    //mAssetBundleLoadSize:异步加载资源完成的大小，单位是byte
    public static float mAssetBundleLoadSize = 0f;

    //mAssetBundleAllSize:异步加载资源总大小
    public static float mAssetBundleAllSize = 0f;


    /// <summary>
    /// Set outside this class; while false, a finished run keeps mWillSendDownloadAward pending and
    /// the award listener waits until it becomes true.
    /// </summary>
    public static bool HaveSelectRoleAndEnterGame = false;
    //mLocalResSyncList:存储从配置文件中解析出的资源同步config表信息
    public static Dictionary<string, ResSyncItem> mLocalResSyncList = new Dictionary<string, ResSyncItem>();

    //mUpdateResSyncDic:资源同步config表需要更更新存储
    public static Dictionary<string, List<ResSyncItem>> mUpdateResSyncDic = new Dictionary<string, List<ResSyncItem>>();

    //mAsycnGroundDataList:当前异步资源的资源组数据（每一组包含场景，UI，资源）
    public static List<AsycnGroundData> mAsycnGroundDataList = new List<AsycnGroundData>();

    /// <summary>
    /// Last network type reported by the network query, starting as "WIFI". The value "ALL" makes
    /// CheckEqumentInWiffEnv pass without querying, and OpenAsycnLoadingStateView picks its slider
    /// key from this value.
    /// </summary>
    public static string WifiEquipmenInfo = "WIFI";

    private uint ASYCN_THREAD_MAX = 3;//异步加载同时加载的资源数

    /// <summary>
    /// Kept as a field so the VerFile request survives the yield in OnLoadLocalVerFile.
    /// </summary>
    private WWW mLocalVerWWW = null;

    /// <summary>
    /// Config name handed to XmlAssetsManager.LoadSceneConfigXml; each child of its root element
    /// becomes one resource group.
    /// </summary>
    private string mResAsyncGround = "ResAsyncGround";//资源组xml
    /// <summary>
    /// Bundle name of the last finished download, passed to the progress callbacks;
    /// WWWAssetBundleCallBack sets it.
    /// </summary>
    private string mAssetLoadFile = string.Empty;//正在加载的资源名称

    /// <summary>
    /// Stored by whichever entry point ran last; it receives false on each setup failure, true when
    /// setup completes, and true again when all groups finish.
    /// </summary>
    private System.Action<bool> mFinishCallback = null;//异步资源加载结束事件回调
    private System.Action<bool> mRunCallback = null;//异步资源加载开启事件回调
    /// <summary>
    /// Called from Update whenever the loaded size changes, before the global listener.
    /// </summary>
    private System.Action<float, float, string> mProgressCallback = null;//异步资源加载进度回调
    /// <summary>
    /// Seconds since the last download start, finish or failure; Update forces a network check when
    /// it reaches 10000.
    /// </summary>
    private float mAssetLoadSpaceTime = 0.0f;//检索异步资源的时间

    /// <summary>
    /// The flags below form a small state machine run by Update, which handles at most one of them
    /// per frame in the order sync, slider, VerFile save, network check, finished download, and
    /// then returns.
    /// </summary>
    private bool mWillCallSyncAssetFunc = false;//触发函数SyncAssets（）的开关
    /// <summary>
    /// Update only clears this and ends that frame's work, so the next step is delayed by one
    /// frame.
    /// </summary>
    private bool mWillUpdateSlider = false;//触发修改slider值的开关
    /// <summary>
    /// Set after every third finished download or about a million downloaded bytes; Update then
    /// starts a background VerFile save.
    /// </summary>
    private bool mWillUpdateLocalVerFile = false;//触发修改和存储verfile的开关
    /// <summary>
    /// While true, Update counts mWillCheckEquipSpaceTime down and the finished-download step below
    /// it never runs; only a WIFI or "ALL" result clears it.
    /// </summary>
    private bool mWillCheckEquipmentEnv = false;//触发检测环境（WIFI or 3G）的开关
    /// <summary>
    /// Set when the network check passes; Update turns it into mWillCallSyncAssetFunc, so
    /// SyncAssets runs on the frame after Update picks this flag up.
    /// </summary>
    private bool mSomeoneAsycnFinish = false;//异步资源加载中一个资源加载结束的开关
    /// <summary>
    /// Set when a run finishes; Update fires the award listener once HaveSelectRoleAndEnterGame is
    /// true, independent of mAssetLoadOpenState.
    /// </summary>
    private bool mWillSendDownloadAward = false;//触发资源更新结束发送客户端可以领取资源的开关
    /// <summary>
    /// Last loaded size reported to the progress callbacks; Update compares it with
    /// mAssetBundleLoadSize so it notifies only on change.
    /// </summary>
    private float mCurrAssetBundleLoadSize = 0f;//当前正在加载的


    /// <summary>
    /// Countdown to the next network query while mWillCheckEquipmentEnv is set. Each trigger zeroes
    /// it, so the query runs on the next handled frame; after a query it restarts at 20 seconds.
    /// </summary>
    private float mWillCheckEquipSpaceTime = STANDER_SEND_UI_INFO_SPACE_TIME;//检测环境（WIFI or 3G）的时间开关
    /// <summary>
    /// Initial value of the countdown above; once running, the retry interval is the literal 20 in
    /// Update.
    /// </summary>
    private const float STANDER_SEND_UI_INFO_SPACE_TIME = 10.0f;//标准的检测环境（WIFI or 3G）的时间间隔

    /// <summary>
    /// Turned on by the Check* methods when they block on an unfinished group and off by
    /// StartResAsycnAtNow; only while it is on does a network change open the 3G or WIFI switch
    /// views.
    /// </summary>
    private bool mWillShowEveSwitchView = false;//（WIFI or 3G）切换的开关，当环境可变时，进行界面是否要显示WIFI和3G界面的提示

    /// <summary>
    /// Group whose results SyncAssets downloads; the Check* methods may point it at the group a
    /// caller is waiting for.
    /// </summary>
    private AsycnGroundData mCurrAsycnGroundData = null;//当前正在进行异步加载资源的组代理
    /// <summary>
    /// Example: three downloads of 100000 bytes each reach the count limit and trigger a save, even
    /// though the byte total is only 300000.
    /// </summary>
    private UInt32 mHaveFinishCount = 0;//当加载成功后，且本地的verfile未修改时，缓存的加载成功次数。当>=3时将缓存的成功次数归0，且修改并存储本地的verfile。
    /// <summary>
    /// Example: downloads of 400000 and then 700000 bytes reach 1100000, which passes the 1000*1000
    /// limit after only two completions; both counters then reset to 0.
    /// </summary>
    private ulong mTagLoadAssetAllSize = 0;//当加载成功后，且本地的verfile未修改是，缓存的加载成功的大小。当>=1000*1000byte时，将缓存的mTagLoadAssetAllSize归0。本地的verfile
    /// <summary>
    /// When true, the platform, bundle-loading and network gates are skipped, and each save also
    /// writes an unencrypted VerFile01.bytes copy.
    /// </summary>
    private bool mJustTestAtNow = false; //当是否测试小包资源加载流程的开关
    /// <summary>
    /// mLockSaveAsycn marks a save thread as running and mSaveAsycnAgain records requests that
    /// arrive meanwhile. Both are read and written under mSaveAsycnLock because the save thread and
    /// Update both touch them.
    /// </summary>
    private bool mLockSaveAsycn = false; //存储verfile的锁
    private bool mSaveAsycnAgain = false; //存储verfile时又来了存储请求，存完后接着再存一次
    private readonly object mSaveAsycnLock = new object();

    /// <summary>
    /// Set by a Check* method that returned false, cleared at the start of every Check* call, and
    /// called with true by AsyncServerAssetResFinish.
    /// </summary>
    private System.Action<bool> mResAsycnFinishCallback = null;//偷窥（在Check+类型的函数中进行赋值）小包资源加载结束事件

    /// <summary>
    /// Returns the component on the scene object named "ResAsycnManager" if one exists, otherwise
    /// the cached instance, otherwise a new object with that name; the name lookup runs on each
    /// call.
    /// </summary>
    public static ResAsycnManager Sington()
    {
        if (GameObject.Find("ResAsycnManager") != null)
        {
            _instance = GameObject.Find("ResAsycnManager").GetComponent<ResAsycnManager>();
        }
        if (_instance == null)
        {
            _instance = new GameObject("ResAsycnManager").AddComponent<ResAsycnManager>();
        }
        return _instance;
    }

    void Awake()
    {
        // Keeps the manager alive across scene loads so a run continues while scenes change.
        DontDestroyOnLoad(this.gameObject);
    }

    void Update()
    {
        // Example: if the loaded size reaches 1200 while the total is 1000, it is clamped to 1000
        // and both callbacks receive (1000, 1000, last bundle name). Equal float values skip the
        // notification.
        if (mCurrAssetBundleLoadSize != mAssetBundleLoadSize)
        {
            if (mAssetBundleLoadSize > mAssetBundleAllSize)
            {
                mAssetBundleLoadSize = mAssetBundleAllSize;
            }
            mCurrAssetBundleLoadSize = mAssetBundleLoadSize;
            if (mProgressCallback != null)
            {
                mProgressCallback(mAssetBundleLoadSize, mAssetBundleAllSize, mAssetLoadFile);
            }
            if (mListerAsycnSliderCallback != null)
            {
                mListerAsycnSliderCallback(mAssetBundleLoadSize, mAssetBundleAllSize, mAssetLoadFile);
            }
        }

        // Runs before the open-state check, so the award can still fire after a run has ended and
        // mAssetLoadOpenState is already false.
        if (HaveSelectRoleAndEnterGame && mWillSendDownloadAward)
        {
            mWillSendDownloadAward = false;
            mAssetLoadOpenState = false;
            if (mWillSendDownloadAwardCallback != null)
            {
                mWillSendDownloadAwardCallback(true);
            }
        }

        // Everything below is the download state machine. It stays idle until StartResAsycnAtNow
        // opens the state, and flags set earlier by Check* methods wait until then.
        if (!mAssetLoadOpenState)
        {
            return;
        }

        // Every download start, finish and failure resets this timer, so it reaches the limit only
        // after a long stretch with no download activity; it then forces a network check that can
        // restart the loop.
        this.mAssetLoadSpaceTime += Time.deltaTime; //当前小包资源加载进行中的时间
        if (this.mAssetLoadSpaceTime >= 10000.0f)
        {//进行中时间大于10000s，触发环境检索
            this.mWillCheckEquipmentEnv = true;
            this.mWillCheckEquipSpaceTime = 0f;
            this.mAssetLoadSpaceTime = 0f;
        }
        // Each branch below returns, so at most one step runs per frame, in this order of
        // priority.
        if (this.mWillCallSyncAssetFunc)
        {
            this.mWillCallSyncAssetFunc = false;
            this.SyncAssets();
            return;
        }

        if (this.mWillUpdateSlider)
        {
            this.mWillUpdateSlider = false;
            return;
        }

        // Save requests that arrive while a save thread is running are folded into one more pass
        // by SaveAsycnVersionThread.
        if (this.mWillUpdateLocalVerFile)
        {
            this.mWillUpdateLocalVerFile = false;
            this.SaveAsycnVersionThread();
            return;
        }

        // While this flag is set, the finished-download branch below never runs, so SyncAssets
        // waits until a check passes.
        if (this.mWillCheckEquipmentEnv)
        {
            this.mWillCheckEquipSpaceTime -= Time.deltaTime;
            if (this.mWillCheckEquipSpaceTime <= 0)
            {
                this.CheckEqumentInWiffEnv();
                // After a query, the next one is 20 seconds away. The answer comes back through a
                // callback, and a non-WIFI answer leaves the flag set, so the check repeats at
                // this interval.
                mWillCheckEquipSpaceTime = 20f;
            }
            return;
        }

        // Turning this into mWillCallSyncAssetFunc defers SyncAssets to the next frame instead of
        // calling it here.
        if (mSomeoneAsycnFinish == true)
        {
            mSomeoneAsycnFinish = false;
            mWillCallSyncAssetFunc = true;
            return;
        }
    }

    void CheckEqumentInWiffEnv()
    {
        // Test mode or a stored type of "ALL" passes at once without querying, so WifiEquipmenInfo
        // stays "ALL" and no switch view is opened from here.
        if (mJustTestAtNow || WifiEquipmenInfo == "ALL")
        {
            mWillCheckEquipmentEnv = false;
            mSomeoneAsycnFinish = true;
            LoggerHelper.Info("***ResAsycnManaager:CheckEqumentInWiffEnv() WIFF环境检测通过。");
            return;
        }
        // The answer arrives in a callback. Only the exact string "WIFI" lets downloading go on;
        // any other answer keeps the check armed and holds back SyncAssets.
        FNSdk.Instance().GetNetInfo((string msg) =>
        {
            if (msg != "WIFI")
            {
                mWillCheckEquipmentEnv = true;
                mSomeoneAsycnFinish = false;
            }
            else
            {
                mWillCheckEquipmentEnv = false;
                mSomeoneAsycnFinish = true;
                LoggerHelper.Info("***ResAsycnManaager:CheckEqumentInWiffEnv() WIFF环境检测通过。");
            }
            // Switch views open only after a Check* method has blocked a caller. Example: stored
            // "WIFI" with answer "3G" opens the 3G view, and stored "3G" with answer "WIFI" opens
            // the WIFI view; two differing non-WIFI answers open the 3G view again.
            if (WifiEquipmenInfo != msg && mWillShowEveSwitchView)
            {//环境发生了改变
                if (msg != "WIFI")
                {//其他 -> 3G
                    OpenAsycnLoadingStateView("OtheTo3G", false);
                }
                else if (msg == "WIFI" && WifiEquipmenInfo != "WIFI")
                {//3G -> WIFI
                    OpenAsycnLoadingStateView("OtheToWifi", false);
                }
            }
            // Stored after the comparison, so the next query compares against this answer.
            WifiEquipmenInfo = msg;
        });
    }

    public void StartResAsycnAtNow(System.Action<float, float, string> progress, System.Action<bool> finish, System.Action<bool> runcallback = null)
    {
        // Outside test mode, anything other than Android with bundle loading on reports success
        // and does nothing, so callers can always wait on finish.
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
        LoggerHelper.Info("--------------------------------------Asycn Game Resouces start At Now!-----------------------------------------");
        // A local config marked "BIG" also reports success without downloading.
        if (SystemConfig.localConfig != null && SystemConfig.localConfig.assetType == "BIG")
        {
            LoggerHelper.Info("***本地APK是整包，不进行小包资源更新,小包资源更新结束。");
            LoggerHelper.Info("--------------------------------------Asycn Game Resouces finish At Now!-----------------------------------------");
            if (finish != null)
            {
                finish(true);
            }
            return;
        }
        // No groups means AsyncServerAssetRes built nothing to download or has not run first; this
        // case reports false.
        if (ResAsycnManager.mAsycnGroundDataList.Count <= 0)
        {
            LoggerHelper.Info("***ResAsycnManaager:StartResAsycnAtNow() 处理的资源组个数为0,退出异步资源加载.");
            LoggerHelper.Info("--------------------------------------Asycn Game Resouces finish At Now!-----------------------------------------");
            if (finish != null)
            {
                finish(false);
            }
            return;
        }
        // These callbacks replace the ones stored by AsyncServerAssetRes, so its finish callback
        // no longer hears about the end of the run.
        mRunCallback = runcallback;
        mFinishCallback = finish;
        mProgressCallback = progress;
        // Resets state left by an earlier run: switch views stay off until a Check* call blocks,
        // and the current group is cleared so SyncAssets chooses one.
        this.mWillShowEveSwitchView = false;
        this.mCurrAsycnGroundData = null;
        // Opening the state lets Update run its state machine; the immediate check below starts
        // the loop without waiting for the countdown.
        ResAsycnManager.mAssetLoadOpenState = true;

        this.CheckEqumentInWiffEnv();
    }

    //异步资源加载（游戏资源全部已经加载完成）
    public void AsyncServerAssetRes(System.Action<float, float, string> progress, System.Action<bool> finish, System.Action<bool> runcallback = null)
    {

        // Same gate as StartResAsycnAtNow: on other platforms, or with bundle loading off,
        // finish(true) is called and nothing is prepared.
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

        // Clearing the local list makes StartAsyncServerAsset rebuild it each time from
        // VersionManager or from the VerFile. It also drops the groups from any earlier
        // preparation.
        ResAsycnManager.mLocalResSyncList.Clear();
        ResAsycnManager.mUpdateResSyncDic.Clear();
        ResAsycnManager.mAsycnGroundDataList.Clear();

        // Stored before setup because every failure path, including those inside
        // OnLoadLocalVerFile, reports through mFinishCallback.
        this.mRunCallback = runcallback;
        this.mFinishCallback = finish;
        this.mProgressCallback = progress;

        // Preparation only: setup ends with finish(true) once the groups are built, and
        // downloading needs a later call to StartResAsycnAtNow.
        this.StartAsyncServerAsset();
    }

    /// <summary>
    /// 1）如果有资源未下载
    /// 直接下载，下载结束后更新本地资源列表并回调OnComplete;
    /// 2）如果有更新
    /// 先更新资源列表，再下载所有需要更新文件，下载结束后更新本地资源列表并回调OnComplete；
    /// 3）如果都有
    /// 先更新资源列表，再下载资源。
    /// </summary>
    private void StartAsyncServerAsset()
    {
        // When VersionManager's table is empty, a coroutine loads the list from the VerFile and
        // calls this method again with the list filled, so the rest of the method is skipped for
        // now.
        if (ResAsycnManager.mLocalResSyncList.Count <= 0)
        {
            if (VersionManager.Instance.BundleInfoDic.Count > 0)
            {
                // Copies each bundle entry into a ResSyncItem under the same key; null entries are
                // skipped.
                foreach (KeyValuePair<string, BundleInfoData> item in VersionManager.Instance.BundleInfoDic)
                {
                    if (item.Value != null)
                    {
                        ResSyncItem temp = new ResSyncItem();
                        temp.mBundleName = item.Value.GetBundleName();
                        temp.mUpdate = item.Value.GetUpdate();
                        temp.mUseCache = item.Value.GetCache();
                        temp.mBundleId = item.Value.GetID();
                        temp.mAssetIds = item.Value.GetAssetIDs();
                        temp.mTimestamp = item.Value.GetTimeStamp();
                        temp.mBundleSize = item.Value.GetSize();
                        temp.mBundleVersion = item.Value.GetVersion();
                        temp.mRelativePath = item.Value.GetPath();
                        temp.mAsyncVersion = item.Value.GetAsycnVersion();
                        ResAsycnManager.mLocalResSyncList.Add(item.Key, temp);
                    }
                }
            }
            else
            {
				StartCoroutine(OnLoadLocalVerFile());
				return;
            }
        }

        // Still empty after copying means every VersionManager entry was null; setup then reports
        // false.
        if (ResAsycnManager.mLocalResSyncList.Count <= 0)
        {
            LoggerHelper.Info("***ResAsycnManager:StartAsyncServerAsset() mLocalResSyncList.count =0");
            if (this.mFinishCallback != null)
            {
                this.mFinishCallback(false);
            }
            return;
        }

        LoggerHelper.Info("***ResAsycnManager:StartAsyncServerAsset() mLocalResSyncList => Count:" + ResAsycnManager.mLocalResSyncList.Count);

        // Reads the group XML; an empty text or an unparsable root ends setup with false.
        string text = XmlAssetsManager.LoadSceneConfigXml(mResAsyncGround);
        if (string.IsNullOrEmpty(text))
        {
            LoggerHelper.Info("***ResAsycnManager: 加载本地 VerFile www.bytes 为 null.");
            if (this.mFinishCallback != null)
            {
                this.mFinishCallback(false);
            }
            return;
        }

        SecurityElement root = XMLParser.LoadXML(text);
        if (root == null)
        {
            LoggerHelper.Info("***ResAsycnManager: 加载本地 VerFile www.bytes 为 null.");
            if (this.mFinishCallback != null)
            {
                this.mFinishCallback(false);
            }
            return;
        }

        // Totals restart for each preparation; mAssetLoadCount is not reset here, so it keeps
        // counting across runs.
        ResAsycnManager.mAssetMaxCount = 0;
        ResAsycnManager.mAssetBundleLoadSize = 0.0f;
        ResAsycnManager.mAssetBundleAllSize = 0.0f;
        ResAsycnManager.mAsycnGroundDataList.Clear();
        // Each root child is one group. int.Parse throws if groundId is missing or not a whole
        // number, and the group name is derived from it: groundId 2 gives "ground_index2".
        foreach (SecurityElement groundNode in root.Children)
        {
            AsycnGroundData tagAsycnGround = new AsycnGroundData();
            tagAsycnGround.mAsycnCasesDataList.Clear();
            tagAsycnGround.mAsycnResultsDataList.Clear();
            int index = int.Parse(groundNode.Attribute("groundId"));
            tagAsycnGround.mIndex = index;
            tagAsycnGround.mGroundName = "ground_index" + index;

            // Cases say what a group unlocks: SCENE_CASES children give scene IDs from sceneId,
            // and UI_CASES children give UI names from uiName. Only these two case types are built
            // here.
            SecurityElement casesNodes = groundNode.SearchForChildByTag("CASES");
            if (casesNodes != null)
            {
                SecurityElement sceneCasesNode = casesNodes.SearchForChildByTag("SCENE_CASES");
                if (sceneCasesNode != null && sceneCasesNode.Children != null)
                {
                    foreach (SecurityElement childNode in sceneCasesNode.Children)
                    {
                        if (childNode != null && childNode.Attributes != null)
                        {
                            AsycnCasesData tagAsycnCases = new AsycnCasesData();
                            tagAsycnCases.mGroundName = tagAsycnGround.mGroundName;
                            tagAsycnCases.mAsycnCasesType = AsycnTypeConfig.ASYCN_CASES_SCENE;
                            // Attributes with empty values are skipped, so a case without a
                            // sceneId is still added, with no ID set by this loop.
                            foreach (DictionaryEntry item in childNode.Attributes)
                            {
                                string attribute = item.Key.ToString();
                                string strValue = item.Value.ToString();
                                if (string.IsNullOrEmpty(strValue))
                                {
                                    continue;
                                }
                                if (attribute == "sceneId")
                                {
                                    tagAsycnCases.mAsycnCasesID = strValue;
                                }
                            }
                            tagAsycnGround.mAsycnCasesDataList.Add(tagAsycnCases);
                        }
                    }
                }

                SecurityElement uiNode = casesNodes.SearchForChildByTag("UI_CASES");
                if (uiNode != null && uiNode.Children != null)
                {
                    foreach (SecurityElement childNode in uiNode.Children)
                    {
                        if (childNode != null && childNode.Attributes != null)
                        {
                            AsycnCasesData tagAsycnCases = new AsycnCasesData();
                            tagAsycnCases.mGroundName = tagAsycnGround.mGroundName;
                            tagAsycnCases.mAsycnCasesType = AsycnTypeConfig.ASYCN_CASES_UI;
                            foreach (DictionaryEntry item in childNode.Attributes)
                            {
                                string attribute = item.Key.ToString();
                                string strValue = item.Value.ToString();
                                if (string.IsNullOrEmpty(strValue))
                                {
                                    continue;
                                }
                                if (attribute == "uiName")
                                {
                                    tagAsycnCases.mAsycnCasesID = strValue;
                                }
                            }
                            tagAsycnGround.mAsycnCasesDataList.Add(tagAsycnCases);
                        }
                    }
                }
            }

            // Counts only the results that are kept, so result names stay consecutive within a
            // group.
            int tagAsycnResultsIndex = 0;
            string payloadPath = SystemConfig.GetGameAssetBundlePath();
            SecurityElement resultsNode = groundNode.SearchForChildByTag("RESULTS");
            if (resultsNode != null && resultsNode.Children != null)
            {
                foreach (SecurityElement childNode in resultsNode.Children)
                {
                    if (childNode != null && childNode.Attributes != null)
                    {
                        AsycnResultsData tagAsycnResult = new AsycnResultsData();
                        // Reads type and resName; an unrecognised type string leaves the result
                        // type at its default.
                        foreach (DictionaryEntry item in childNode.Attributes)
                        {
                            string attribute = item.Key.ToString();
                            string strValue = item.Value.ToString();
                            if (string.IsNullOrEmpty(strValue))
                            {
                                continue;
                            }
                            if (attribute == "type")
                            {
                                if (strValue == "SCENE")
                                {
                                    tagAsycnResult.mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_SCENE;
                                }
                                else if (strValue == "UI")
                                {
                                    tagAsycnResult.mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_UI;
                                }
                                else if (strValue == "EFFECT")
                                {
                                    tagAsycnResult.mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_EFFECT;
                                }
                                else if (strValue == "SOUND")
                                {
                                    tagAsycnResult.mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_SOUND;
                                }
                                else if (strValue == "MONSTER")
                                {
                                    tagAsycnResult.mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_MONSTER;
                                }
                                else if (strValue == "NPC")
                                {
                                    tagAsycnResult.mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_NPC;
                                }
                                else if (strValue == "MODEL")
                                {
                                    tagAsycnResult.mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_MODEL;
                                }
                            }
                            else if (attribute == "resName")
                            {
                                tagAsycnResult.mAsycnResName = strValue;
                            }
                        }
                        if (!string.IsNullOrEmpty(tagAsycnResult.mAsycnResName))
                        {
                            string assetName = string.Empty;
                            // Maps the resource name to its bundle file name. Example: an EFFECT,
                            // MONSTER, NPC or MODEL resource "hero" becomes "heroprefab.bundle",
                            // SOUND gives "heromp3.bundle", and UI gives "heroprefabPrefab.ab".
                            if (tagAsycnResult.mAsycnResultsType == AsycnTypeConfig.ASYCN_RESULTS_EFFECT)
                            {
                                assetName = tagAsycnResult.mAsycnResName + "prefab.bundle";
                            }
                            else if (tagAsycnResult.mAsycnResultsType == AsycnTypeConfig.ASYCN_RESULTS_MONSTER)
                            {
                                assetName = tagAsycnResult.mAsycnResName + "prefab.bundle";
                            }
                            else if (tagAsycnResult.mAsycnResultsType == AsycnTypeConfig.ASYCN_RESULTS_NPC)
                            {
                                assetName = tagAsycnResult.mAsycnResName + "prefab.bundle";
                            }
                            else if (tagAsycnResult.mAsycnResultsType == AsycnTypeConfig.ASYCN_RESULTS_MODEL)
                            {
                                assetName = tagAsycnResult.mAsycnResName + "prefab.bundle";
                            }
                            else if (tagAsycnResult.mAsycnResultsType == AsycnTypeConfig.ASYCN_RESULTS_SCENE)
                            {
                                // Scene names are matched by substring in the listed order, and
                                // the first match wins; a name containing none of them leaves
                                // assetName empty, and the result is dropped. Example:
                                // "map_6003_night" maps to "6003unity.unity3d".
                                if (tagAsycnResult.mAsycnResName.Contains("6001"))
                                {
                                    assetName = "6001unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6002"))
                                {
                                    assetName = "6002unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6003"))
                                {
                                    assetName = "6003unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6004"))
                                {
                                    assetName = "6004unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6005"))
                                {
                                    assetName = "6005unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6006"))
                                {
                                    assetName = "6006unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6007"))
                                {
                                    assetName = "6007unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6008"))
                                {
                                    assetName = "6008unity.unity3d";
                                }
                                else if (tagAsycnResult.mAsycnResName.Contains("6009"))
                                {
                                    assetName = "6009unity.unity3d";
                                }
                            }
                            else if (tagAsycnResult.mAsycnResultsType == AsycnTypeConfig.ASYCN_RESULTS_SOUND)
                            {
                                assetName = tagAsycnResult.mAsycnResName + "mp3.bundle";
                            }
                            else if (tagAsycnResult.mAsycnResultsType == AsycnTypeConfig.ASYCN_RESULTS_UI)
                            {
                                assetName = tagAsycnResult.mAsycnResName + "prefabPrefab.ab";
                            }
                            if (!string.IsNullOrEmpty(assetName))
                            {
                                // Only bundles present in the local list with mAsyncVersion 0
                                // belong to the downloadable part; any other bundle is logged and
                                // skipped, so it never counts toward the totals.
                                if (!ResAsycnManager.mLocalResSyncList.ContainsKey(assetName) || ResAsycnManager.mLocalResSyncList[assetName].mAsyncVersion != 0)
                                {
                                    LoggerHelper.Warning("文件不属于分包,name = " + assetName);
                                    continue;
                                }
                                tagAsycnResult.mAsycnResName = assetName;
                                tagAsycnResult.mGroundName = tagAsycnGround.mGroundName;
                                // Example: the third kept result of group 2 is named
                                // "ground_index2_2". Later completions and failures are matched by
                                // group name plus this name.
                                tagAsycnResult.mAsycnResultsName = tagAsycnGround.mGroundName + "_" + tagAsycnResultsIndex;
                                tagAsycnResultsIndex++;
                                tagAsycnResult.mResSyncItem = ResAsycnManager.mLocalResSyncList[assetName];
                                tagAsycnResult.mAsycnState = AsycnTypeConfig.ASYCN_STATE_NO_LOADING;
                                // mUpdate 0 marks a bundle still to fetch (a successful download
                                // sets it to 1): the result waits, and its size and count go into
                                // the totals. Example: pending bundles of 300 and 500 bytes give
                                // mAssetMaxCount 2 and mAssetBundleAllSize 800. Any other value
                                // marks the result finished at once.
                                if (tagAsycnResult.mResSyncItem.mUpdate == 0)
                                {
                                    tagAsycnResult.mAsycnState = AsycnTypeConfig.ASYCN_STATE_NO_LOADING;
                                    ResAsycnManager.mAssetBundleAllSize += ResAsycnManager.mLocalResSyncList[assetName].mBundleSize;
                                    ResAsycnManager.mAssetMaxCount += 1;
                                }
                                else
                                {
                                    tagAsycnResult.mAsycnState = AsycnTypeConfig.ASYCN_STATE_FINISH;
                                }
                                tagAsycnGround.mAsycnResultsDataList.Add(tagAsycnResult);
                            }
                        }
                    }
                }
            }
            // Groups are added even when they end up with no results.
            ResAsycnManager.mAsycnGroundDataList.Add(tagAsycnGround);
        }

        // Reached only when the XML has no group elements.
        if (ResAsycnManager.mAsycnGroundDataList.Count <= 0)
        {
            LoggerHelper.Info("***ResAsycnManager:The number of the ground is zero.");
            if (this.mFinishCallback != null)
            {
                this.mFinishCallback(false);
            }
            return;
        }

        // Clears download state so a later run starts with no current group or pending step; the
        // log below reports which groups are already complete.
        mCurrAsycnGroundData = null;
        mSomeoneAsycnFinish = false;
        LoggerHelper.Info("***ResAsycnManager: 分包资源资源组 Count：" + ResAsycnManager.mAsycnGroundDataList.Count);
        foreach (AsycnGroundData ground in ResAsycnManager.mAsycnGroundDataList)
        {
            if (ground != null)
            {
                if (ground.checkAsycnResultsState())
                {
                    LoggerHelper.Info("***ResAsycnManager: 分包资源资源组(" + ground.mGroundName + ") 所有资源都加载完成。");
                }
                else
                {
                    LoggerHelper.Info("***ResAsycnManager: 分包资源资源组(" + ground.mGroundName + ") 还有资源未加载完成。");
                }
            }
        }
        LoggerHelper.Info("***ResAsycnManager 分包资源数据初始化完成 *************************");
        // True here means the data is ready, not that anything has been downloaded.
        if (this.mFinishCallback != null)
        {
            this.mFinishCallback(true);
        }
    }

    private void SyncAssets()
    {
        //当前资源组同步完后，接着同步下一个资源组，如果没有同步完则继续同步
        if (mCurrAsycnGroundData != null)
        {
            // First stage: start the first result of the current group that is still waiting. At
            // most one download is started per call, and the next call comes after that download's
            // callback re-arms the network check.
            List<AsycnResultsData> resultsList = mCurrAsycnGroundData.GetNoLoadingAsycnList();
            if (resultsList.Count >= 1)
            {
                for (int i = 0; i < resultsList.Count; i++)
                {
                    AsycnResultsData resultItem = resultsList[i];
                    // The state is checked again because the list comes from
                    // GetNoLoadingAsycnList. It is set to LOADING before the thread starts, so a
                    // repeated call cannot start the same result twice.
                    if (resultItem.mAsycnState == AsycnTypeConfig.ASYCN_STATE_NO_LOADING)
                    {
                        this.mAssetLoadSpaceTime = 0f;
                        resultItem.mAsycnState = AsycnTypeConfig.ASYCN_STATE_LOADING;
                        mCurrAsycnGroundData.UpdateAsycnResultsData(resultItem);
                        this.WWWAssetBundle(
                            resultItem, (ResAsycnThread resAsycnThread, bool state) =>
							{
								// The download thread's callback is handed to DriverLib.Invoke
								// instead of calling WWWAssetBundleCallBack directly on that
								// thread.
								DriverLib.Invoke(() =>
								{
									this.WWWAssetBundleCallBack(resAsycnThread, state);
								});
							}
                        );
                        return;
                    }
                }
            }
        }

        //判断当前资源组是否同步完成
        if (mCurrAsycnGroundData != null)
        {
            // Second stage, reached when the current group has nothing left to start. If all its
            // results are finished, each bundle's mUpdate is copied back into VersionManager's
            // table; if some are still loading, the method waits for their callbacks.
            if (mCurrAsycnGroundData.checkAsycnResultsState())
            {
                foreach (AsycnResultsData tag in mCurrAsycnGroundData.mAsycnResultsDataList)
                {
                    if (tag != null && tag.mResSyncItem != null)
                    {
                        if (VersionManager.Instance.BundleInfoDic.ContainsKey(tag.mResSyncItem.mBundleName))
                        {
                            VersionManager.Instance.BundleInfoDic[tag.mResSyncItem.mBundleName].SetUpdate(tag.mResSyncItem.mUpdate);
                        }
                    }
                }
                LoggerHelper.Info("-----------------------------");
                LoggerHelper.Info("***********ResAsycnManaager:SyncAssets() =>已经加载完资源组：" + mCurrAsycnGroundData.mGroundName);
                LoggerHelper.Info("-----------------------------");
            }
            else
            {
                return;
            }
        }

        // Third stage: choose the unfinished group with the smallest mIndex, starting from 10000
        // and requiring mIndex of at least 0, so indices at or above 10000 or below 0 are never
        // chosen. Example: groups 3 (unfinished), 1 (finished) and 2 (unfinished) give group 2.
        int currIndex = 10000;
        bool searching = true;
        mCurrAsycnGroundData = null;
        while (searching)
        {
            bool tagFinishAllResource = true;
            AsycnGroundData tagGround = null;
            foreach (AsycnGroundData ground in ResAsycnManager.mAsycnGroundDataList)
            {
                if (ground == null)
                {
                    continue;
                }
                bool  overSomeRes = ground.checkAsycnResultsState();  //true表示所有的资源加载完成,false表示有资源没有加载完成
                if (overSomeRes == false)
                {
                    tagFinishAllResource = false;
                }
                else
                {
                    continue;
                }
                if (ground.mIndex >= 0 && ground.mIndex < currIndex)
                {
                    currIndex = ground.mIndex;
                    tagGround = ground;
                }
            }

            // When no group has unfinished results, the run ends through
            // AsyncServerAssetResFinish.
            if (tagFinishAllResource)
            {//已经全部资源加载完成
                searching = false;
                this.AsyncServerAssetResFinish();
                return;
            }
            else
            {
                if (tagGround != null)
                {
                    this.mCurrAsycnGroundData = tagGround;
                }
                else
                {
                    searching = false;
                }
            }
        }

        if (mCurrAsycnGroundData != null)
        {
            //开始加载刚刚找到的资源组
            mWillCheckEquipmentEnv = true;
            mWillCheckEquipSpaceTime = 0f;
            this.mAssetLoadSpaceTime = 0f;
        }
        else
        {
            AsyncServerAssetResFinish();
        }
    }

    private void WWWAssetBundle(AsycnResultsData asycnResults, System.Action<ResAsycnThread, bool> callback = null)
    {
        // An invalid result is reported back through the callback with a null thread and false,
        // without starting a download.
        if (asycnResults == null || asycnResults.mResSyncItem == null)
        {
            LoggerHelper.Info("***ResAsycnManaager:WWWAssetBundle() => resSyncItem or mResSyncItem is null.");
            if (callback != null)
            {
                callback(null, false);
            }
            return;
        }

        // Example: relative path "ui/" and bundle "a.bundle" give the server config URL plus the
        // game version, then "/ui/a.bundle", saved as "ui/a.bundle" under the local asset bundle
        // path.
        string gameVersion = ResSyncManager.ServerConfigUrl + SystemConfig.serverConfig.gameVersion;
        string urlFilePath = gameVersion + "/" + asycnResults.mResSyncItem.mRelativePath + asycnResults.mResSyncItem.mBundleName;

        string gameVersionPath = SystemConfig.GetGameAssetBundlePath();
        string path = gameVersionPath + asycnResults.mResSyncItem.mRelativePath;
        string saveFilePath = path + asycnResults.mResSyncItem.mBundleName;

        // The target folder is created first so the download has somewhere to write the file.
        SystemConfig.CreateDirectory(path);

        // ResAsycnThread carries the callback, the bundle item, and the group and result names,
        // which WWWAssetBundleCallBack uses to find the result again.
        ResAsycnThread tagThread = new ResAsycnThread();
        tagThread.mAsycnThreadCallback = callback;
        tagThread.mResSyncItem = asycnResults.mResSyncItem;
        tagThread.mGroundName = asycnResults.mGroundName;
        tagThread.mAsycnResultsName = asycnResults.mAsycnResultsName;

        LoggerHelper.Info("------------------------------------(Next One.)");
        LoggerHelper.Info("***创建一个线程(" + mAssetLoadCount + ") G:" + asycnResults.mGroundName + "  R:" + asycnResults.mResSyncItem.mBundleName + " urlFilePath:" + urlFilePath + " saveFilePath:" + saveFilePath);
        // Each bundle gets a new thread, and HttpHelper.AsyDownLoad is given the holder together
        // with the callback stored on it.
        tagThread.mAsycnThread = new Thread(
            () => 
            {
                HttpHelper helper = new HttpHelper();
                helper.AsyDownLoad(urlFilePath, saveFilePath, tagThread);
            }
        );
        tagThread.mAsycnThread.Start();
    }

    private void WWWAssetBundleCallBack(ResAsycnThread resAsycnThread, bool state)
    {
        // On failure the matching result goes back to waiting and the network check is re-armed at
        // once, so the next SyncAssets can start it again; nothing is counted.
        if (!state)
        {
            foreach (AsycnGroundData groundTemp in mAsycnGroundDataList)
            {
                if (groundTemp == null)
                {
                    continue;
                }
                if (groundTemp.mGroundName == resAsycnThread.mGroundName)
                {
                    for (int i = 0; i < groundTemp.mAsycnResultsDataList.Count; i++)
                    {
                        AsycnResultsData ardTemp = groundTemp.mAsycnResultsDataList[i];
                        if (ardTemp.mAsycnResultsName == resAsycnThread.mAsycnResultsName)
                        {
                            groundTemp.mAsycnResultsDataList[i].mAsycnState = AsycnTypeConfig.ASYCN_STATE_NO_LOADING;
                        }
                    }
                }
            }
            LoggerHelper.Info("***ResAsycnManager:WWWAssetBundleCallBack() 资源加载失败, The asset: " + resAsycnThread.mResSyncItem.mBundleName);
            //重新触发下载
            mWillCheckEquipmentEnv = true;
            mWillCheckEquipSpaceTime = 0f;
            this.mAssetLoadSpaceTime = 0f;
            return;
        }
        // Results are found by group name and then result name, and every match is marked
        // finished.
        foreach (AsycnGroundData groundTemp in mAsycnGroundDataList)
        {
            if (groundTemp == null)
            {
                continue;
            }
            if (groundTemp.mGroundName == resAsycnThread.mGroundName)
            {
                for (int i = 0; i < groundTemp.mAsycnResultsDataList.Count; i++)
                {
                    AsycnResultsData ardTemp = groundTemp.mAsycnResultsDataList[i];
                    if (ardTemp.mAsycnResultsName == resAsycnThread.mAsycnResultsName)
                    {
                        groundTemp.mAsycnResultsDataList[i].mAsycnState = AsycnTypeConfig.ASYCN_STATE_FINISH;
                    }
                }
            }
        }

        // Marks the bundle as downloaded in the local list, which is what the next VerFile save
        // writes, and adds its size toward the save threshold.
        if (resAsycnThread != null && resAsycnThread.mResSyncItem != null && mLocalResSyncList.ContainsKey(resAsycnThread.mResSyncItem.mBundleName))
        {
            mLocalResSyncList[resAsycnThread.mResSyncItem.mBundleName].mUpdate = 1;
            mTagLoadAssetAllSize += (ulong)mLocalResSyncList[resAsycnThread.mResSyncItem.mBundleName].mBundleSize;
        }

        mHaveFinishCount = mHaveFinishCount + 1;
        // Whichever limit is hit first schedules a save and resets both counters; the save itself
        // starts in Update on a later frame.
        if (mHaveFinishCount >= 3 || mTagLoadAssetAllSize >= 1000 * 1000)
        {
            mWillUpdateLocalVerFile = true;
            mHaveFinishCount = 0;
            mTagLoadAssetAllSize = 0;
        }

        // Raises the completed count used in the finish log, records the bundle name for the
        // progress callbacks, and re-arms the network check with a zero countdown so the next
        // bundle can start soon.
        ResAsycnManager.mAssetLoadCount += 1;
        mAssetLoadFile = resAsycnThread.mResSyncItem.mBundleName;
        mWillUpdateSlider = true;
        mWillCheckEquipmentEnv = true;
        mWillCheckEquipSpaceTime = 0f;
        this.mAssetLoadSpaceTime = 0f;
    }

    private void AsyncServerAssetResFinish()
    {
        // Ends a run: the award waits in Update for HaveSelectRoleAndEnterGame, the open state is
        // closed so Update stops the state machine, and the VerFile is saved with every completed
        // mUpdate.
        mWillSendDownloadAward = true;
        ResAsycnManager.mAssetLoadOpenState = false;
        //存储verfile
        this.SaveAsycnVersionThread();
        LoggerHelper.Info("*** 小包所有游戏资源加载完成(" + ResAsycnManager.mAssetLoadCount + "/" + ResAsycnManager.mAssetMaxCount + ").");
        // Both the run's finish callback and any callback left by a blocking Check* call receive
        // true.
        if (this.mFinishCallback != null)
        {
            this.mFinishCallback(true);
        }
        if (this.mResAsycnFinishCallback != null)
        {
            mResAsycnFinishCallback(true);
        }
    }

    private IEnumerator OnLoadLocalVerFile()
    {
        string mLocalVerUrl = SystemConfig.GetSyncResRlativePath() + "VerFile.bytes";  

        string tempPath = mLocalVerUrl.Replace("file:///",string.Empty);
        if (!File.Exists(tempPath))
        {
            mLocalVerUrl = SystemConfig.GetSyncResRlativePath(false) + "VerFile.bytes";
        }
        
        // The request keeps the URL form, and the coroutine resumes when the request completes.
        mLocalVerWWW = new WWW(mLocalVerUrl);
        yield return mLocalVerWWW;

        // A load error, missing bytes or a parse failure each ends setup with false.
        if (mLocalVerWWW == null || mLocalVerWWW.error != null)
        {
            LoggerHelper.Info("****Load local res VerFile www is null.");
            if (this.mFinishCallback != null)
            {
                this.mFinishCallback(false);
            }
            yield break;
        }

        if (mLocalVerWWW.bytes == null)
        {
            LoggerHelper.Info("****Load local res VerFile www.bytes is null.");
            if (this.mFinishCallback != null)
            {
                this.mFinishCallback(false);
            }
            yield break;
        }

        //解析本地VerFile文件
        if (!this.LocalResSynsConfigEx(mLocalVerWWW.text))
        {
            LoggerHelper.Info("****Load local res VerFile is wrong.");
            if (this.mFinishCallback != null)
            {
                this.mFinishCallback(false);
            }
            yield break;
        }
        // Re-enters setup with the list now filled from the VerFile, so StartAsyncServerAsset can
        // go on to build the groups.
        this.StartAsyncServerAsset();
    }

    private bool LocalResSynsConfigEx(string text)
    {
        string tagText = text;
        if (string.IsNullOrEmpty(tagText))
        {
            return false;
        }

        // With encryption on, the whole text is DES-decrypted with DESCrypto.keyss before parsing,
        // matching how SaveAsycnListToVerFile encrypts it.
        if (SystemConfig.openDataEncrypt)
        {
            tagText = DESCrypto.DecryptDES(tagText, DESCrypto.keyss);
        }

        // The list is cleared before parsing, so a failure part way through leaves only the rows
        // read so far.
        ResAsycnManager.mLocalResSyncList.Clear();

        TABFileLoad file = new TABFileLoad("VerFile.bytes");
        file.OpenFromText(tagText);
        for (int i = 0; i != file.RowsNum; ++i)
        {
            List<FIELD> row = file.GetFieldsByIndex(i);

            // Columns are read in the order SaveAsycnListToVerFile writes them: id, name, asset
            // IDs, relative path, version, size, cache flag, update, timestamp, async version.
            // Example: a cache field of "1" becomes true through Convert.ToBoolean(1), and "0"
            // becomes false.
            try
            {
                int index = 0;
                ResSyncItem item = new ResSyncItem();
                item.mBundleId = Convert.ToInt32(row[index++].FieldValueStr);
                item.mBundleName = row[index++].FieldValueStr;

                var assetIds = row[index++].FieldValueStr;
                // Quotes and backslashes at either end of the ID list are trimmed before splitting
                // on commas, so a quoted "1,2" becomes 1,2.
                assetIds = assetIds.Trim(new char[] { '\"', '\\' });
                List<ulong> idList = null;
                BundleID.ParserAssetIDList(assetIds, ",", ref idList);
                item.mAssetIds = idList;

                item.mRelativePath = row[index++].FieldValueStr;                
                item.mBundleVersion = row[index++].FieldValueStr;
                item.mBundleSize = Convert.ToInt32(row[index++].FieldValueStr);
                item.mUseCache = Convert.ToBoolean(Convert.ToInt32(row[index++].FieldValueStr));
                item.mUpdate = Convert.ToInt32(row[index++].FieldValueStr);
                item.mTimestamp = Convert.ToInt32(row[index++].FieldValueStr);
                item.mAsyncVersion = Convert.ToInt32(row[index++].FieldValueStr);
                // A repeated bundle name makes Dictionary.Add throw ArgumentException, which the
                // FormatException handler below does not catch.
                ResAsycnManager.mLocalResSyncList.Add(item.mBundleName, item);
            }
            catch (FormatException e)
            {
                // A malformed number in any row stops parsing and makes the whole load fail.
                LoggerHelper.Error(e);
                return false;
            }
        }

        return true;
    }

    private void SaveAsycnVersionThread()
    {
        // Only one save thread runs at a time: a request made during a running save just sets
        // mSaveAsycnAgain and returns, and the running thread then saves once more.
        lock (this.mSaveAsycnLock)
        {
            if (this.mLockSaveAsycn)
            {
                this.mSaveAsycnAgain = true;
                return;
            }
            this.mLockSaveAsycn = true;
        }
        // The path and the snapshot of items are taken on the calling thread. The snapshot holds
        // the same ResSyncItem objects, so a repeat pass writes their newest fields but not
        // dictionary entries added after this point.
        string path = SystemConfig.GetVerFilePath(true);
        List<ResSyncItem> mLocalResSyncListEx = new List<ResSyncItem>();
        foreach (var item in ResAsycnManager.mLocalResSyncList)
        {
            if (item.Value != null)
            {
                mLocalResSyncListEx.Add(item.Value);
            }
        }
        // The thread repeats the save for as long as SaveAsycnListToVerFile reports that another
        // request came in.
        Thread saveThread = new Thread(
            () => { while (SaveAsycnListToVerFile(mLocalResSyncListEx, path)) { } }
        );
        saveThread.Start();

    }

    //返回true：存储时又来了存储请求，要接着再存一次
    private bool SaveAsycnListToVerFile(List<ResSyncItem> localResSyncList, string filePath)
    {
        string text = string.Empty;
        // Two header rows give each column's type and name, in the order LocalResSynsConfigEx
        // reads them.
        string NUM_TYPE = "NUM\tTEXT\tTEXT\tTEXT\tTEXT\tNUM\tNUM\tNUM\tNUM\tNUM";
        string ATTR = "BundleId\tBundleName\tAssetIds\tRelativePath\tBundleVersion(MD5)\tBundleSize\tuseCache\tUpdate" +
            "\tTimeStamp\tAsycnVersion";
        text += NUM_TYPE + "\n";
        text += ATTR + "\n";
        foreach (ResSyncItem item in localResSyncList)
        {
            if (item == null)
                continue;
            // Example: id 5, name "a.bundle", asset IDs 1 and 2, path "ui/", version "v", size
            // 2048, cache on, update 1, timestamp 0 and async version 0 give the tab-separated row
            // 5 a.bundle 1,2 ui/ v 2048 1 1 0 0.
            string tempString = item.mBundleId + "\t";
            tempString += item.mBundleName + "\t";
            List<ulong> list = item.mAssetIds;

            // Asset IDs are joined with commas and no trailing comma; an empty list leaves an
            // empty field.
            for (int i = 0; i < list.Count - 1; i++)
            {
                tempString += list[i] + ",";
            }
            if (list.Count >= 1)
            {
                tempString += list[list.Count - 1] + "\t";
            }
            else
            {
                tempString += "\t";
            }

            tempString += item.mRelativePath + "\t";
            tempString += item.mBundleVersion + "\t";
            tempString += item.mBundleSize + "\t";
            tempString += item.mUseCache ? 1 : 0;
            tempString += "\t" + item.mUpdate;
            tempString += "\t" + item.mTimestamp;
            tempString += "\t" + item.mAsyncVersion;

            text += tempString + "\n";
        }

        // VerFile01.bytes is written only in test mode, as a plain-text copy.
        string filePathEx = filePath + "VerFile01.bytes";
        filePath = filePath + "VerFile.bytes";

        // The plain text is written to VerFile.bytes, read back, and the file removed. The final
        // content, encrypted when openDataEncrypt is on, is then saved under the same name through
        // XMLParser.SaveText.
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
        using (StreamWriter sw = File.CreateText(filePath))
        {
            sw.Write(text);
            sw.Flush();
            sw.Close();
        }

        string dataTemp = File.ReadAllText(filePath);
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }
        string saveBuffer = SystemConfig.openDataEncrypt ? DESCrypto.EncryptDES(dataTemp, DESCrypto.keyss) : dataTemp;
        XMLParser.SaveText(filePath, saveBuffer);

        if (mJustTestAtNow)
        {
            XMLParser.SaveText(filePathEx, dataTemp);
        }
        // Under the lock: if a request came in during this pass, the running flag stays set and
        // true is returned so the thread saves again; otherwise the flag is released and the
        // thread ends.
        lock (this.mSaveAsycnLock)
        {
            //列表里的资源项就是加载时改的那些，再存一次就存下最新的状态
            this.mLockSaveAsycn = this.mSaveAsycnAgain;
            this.mSaveAsycnAgain = false;
            return this.mLockSaveAsycn;
        }
    }

    public bool CheckUIAsycnAssetWithFile(string filename, System.Action<bool> finishCallback = null, bool fromLoginScene = false, bool hideDialog = false)
    {
        // Returns true when the UI can be used now. The Check* callback is cleared first, so only
        // the latest blocking call is notified at the end of a run.
        this.mResAsycnFinishCallback = null;
        if (!mJustTestAtNow)
        {
            if (!VersionManager.GlobleLoadResFromBundle || Application.platform != RuntimePlatform.Android)
            {
                return true;
            }
        }
        // The same gates as the run entry points, plus an empty group list, all answer true.
        if (SystemConfig.localConfig != null && SystemConfig.localConfig.assetType == "BIG")
        {
            return true;
        }
        if (ResAsycnManager.mAsycnGroundDataList.Count <= 0)
        {
            return true;
        }
        foreach (AsycnGroundData ground in ResAsycnManager.mAsycnGroundDataList)
        {
            if (ground == null)
            {
                continue;
            }
            if (ground.mAsycnCasesDataList.Count <= 0)
            {
                continue;
            }
            // The extension is dropped before comparing with UI case IDs. Example:
            // "MainPanel.prefab" becomes "MainPanel", and "a.b.c" becomes "a.b" because only the
            // last dot counts.
            string cacheFileName = filename;
            if (cacheFileName.Contains("."))
            {
                cacheFileName = cacheFileName.Substring(0, cacheFileName.LastIndexOf("."));
            }
            foreach (AsycnCasesData casesData in ground.mAsycnCasesDataList)
            {
                if (casesData != null && casesData.mAsycnCasesType == AsycnTypeConfig.ASYCN_CASES_UI && casesData.mAsycnCasesID == cacheFileName)
                {
                    // A finished group answers true at once; the first matching case decides the
                    // answer.
                    if (ground.checkAsycnResultsState())
                    {
                        return true;
                    }
                    else
                    {
                        // With hideDialog the caller only learns the UI is not ready: no group
                        // switch, view or callback is set up.
                        if (hideDialog)
                        {
                            return false;
                        }
                        // Pointing the current group at the one being waited for makes SyncAssets
                        // start its results next; the check is re-armed only when the group
                        // actually changes.
                        if (this.mCurrAsycnGroundData != ground)
                        {
                            this.mCurrAsycnGroundData = ground;
                            mWillCheckEquipmentEnv = true;
                            mWillCheckEquipSpaceTime = 0f;
                            this.mAssetLoadSpaceTime = 0f;
                        }
                        // Shows the loading state, allows switch views on a network change, and
                        // keeps finishCallback for AsyncServerAssetResFinish.
                        OpenAsycnLoadingStateView("NO", fromLoginScene);
                        this.mWillShowEveSwitchView = true;
                        this.mResAsycnFinishCallback = finishCallback;
                        LoggerHelper.Info("************ 小包资源 CheckUIAsycnAssetWithFile(" + filename + ") 不能启用。");
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public bool CheckSceneAsycnAssetWithFile(string sceneid, System.Action<bool> finishCallback = null, bool fromLoginScene = false)
    {
        this.mResAsycnFinishCallback = null;
        if (!mJustTestAtNow)
        {
            if (!VersionManager.GlobleLoadResFromBundle || Application.platform != RuntimePlatform.Android)
            {
                return true;
            }
        }
        if (SystemConfig.localConfig != null && SystemConfig.localConfig.assetType == "BIG")
        {
            return true;
        }
        if (ResAsycnManager.mAsycnGroundDataList.Count <= 0)
        {
            return true;
        }
        foreach (AsycnGroundData ground in ResAsycnManager.mAsycnGroundDataList)
        {
            if (ground == null)
            {
                continue;
            }
            if (ground.mAsycnCasesDataList.Count <= 0)
            {
                continue;
            }
            foreach (AsycnCasesData casesData in ground.mAsycnCasesDataList)
            {
                // Scene IDs are compared as given, without stripping an extension; otherwise this
                // follows CheckUIAsycnAssetWithFile, except that there is no hideDialog option.
                if (casesData != null && casesData.mAsycnCasesType == AsycnTypeConfig.ASYCN_CASES_SCENE && casesData.mAsycnCasesID == sceneid)
                {
                    if (ground.checkAsycnResultsState())
                    {
                        return true;
                    }
                    else
                    {
                        if (this.mCurrAsycnGroundData != ground)
                        {
                            this.mCurrAsycnGroundData = ground;
                            mWillCheckEquipmentEnv = true;
                            mWillCheckEquipSpaceTime = 0f;
                            this.mAssetLoadSpaceTime = 0f;
                        }
                        OpenAsycnLoadingStateView("NO", fromLoginScene);
                        this.mWillShowEveSwitchView = true;
                        this.mResAsycnFinishCallback = finishCallback;
                        LoggerHelper.Info("************ 小包资源 CheckSceneAsycnAssetWithFile(" + sceneid + ") 不能启用。");
                        return false;
                    }
                }
            }
        }

        return true;
    }

    public bool CheckSoundAsycnAssetWithFile(string filename, System.Action<bool> finishCallback = null, bool fromLoginScene = false)
    {
        this.mResAsycnFinishCallback = null;
        if (!mJustTestAtNow)
        {
            if (!VersionManager.GlobleLoadResFromBundle || Application.platform != RuntimePlatform.Android)
            {
                return true;
            }
        }

        if (SystemConfig.localConfig != null && SystemConfig.localConfig.assetType == "BIG")
        {
            return true;
        }
        if (ResAsycnManager.mAsycnGroundDataList.Count <= 0)
        {
            return true;
        }
        foreach (AsycnGroundData ground in ResAsycnManager.mAsycnGroundDataList)
        {
            if (ground == null)
            {
                continue;
            }
            if (ground.mAsycnCasesDataList.Count <= 0)
            {
                continue;
            }
            // Follows CheckUIAsycnAssetWithFile, matching sound cases by the file name without its
            // last extension.
            string cacheFileName = filename;
            if (cacheFileName.Contains("."))
            {
                cacheFileName = cacheFileName.Substring(0, cacheFileName.LastIndexOf("."));
            }
            foreach (AsycnCasesData casesData in ground.mAsycnCasesDataList)
            {
                if (casesData != null && casesData.mAsycnCasesType == AsycnTypeConfig.ASYCN_CASES_SOUND && casesData.mAsycnCasesID == cacheFileName)
                {
                    if (ground.checkAsycnResultsState())
                    {
                        return true;
                    }
                    else
                    {
                        if (this.mCurrAsycnGroundData != ground)
                        {
                            this.mCurrAsycnGroundData = ground;
                            mWillCheckEquipmentEnv = true;
                            mWillCheckEquipSpaceTime = 0f;
                            this.mAssetLoadSpaceTime = 0f;
                        }

                        OpenAsycnLoadingStateView("NO", fromLoginScene);
                        this.mWillShowEveSwitchView = true;
                        this.mResAsycnFinishCallback = finishCallback;
                        LoggerHelper.Info("************ 小包资源 CheckSoundAsycnAssetWithFile(" + filename + ") 不能启用。");
                        return false;
                    }
                }
            }
        }

        return true;
    }

    private static void OpenAsycnLoadingStateView(string view = "NO", bool fromLoginScene = false)
    {
        // The two switch keys come from CheckEqumentInWiffEnv; any other key opens the slider view
        // through mOpenAsycnStateSliderViewCallback.
        if (view == "OtheTo3G")
        {//切到3G了
            mOpenSwitchTo3GEnvViewCallback(true);
        }
        else if (view == "OtheToWifi")
        {//回到WIFI了
            mOpenSwitchToWiffEnvViewCallback(true);
        }
        else
        {
            // Example: stored type "WIFI" from the login scene gives "INWIFI_FROM_LOGIN_SCENE".
            // Stored "ALL" gives "IN3GLOADING" while a run is open and "IN3GSTOP" otherwise,
            // ignoring fromLoginScene. Any other type gives "IN3G" or "IN3G_FROM_LOGIN_SCENE".
            string sliderView = "IN3G";
            if (fromLoginScene)
            {
                sliderView = "IN3G_FROM_LOGIN_SCENE";
            }
            if (ResAsycnManager.WifiEquipmenInfo == "WIFI")
            {
                sliderView = "INWIFI";
                if (fromLoginScene)
                {
                    sliderView = "INWIFI_FROM_LOGIN_SCENE";
                }
            }
            else if (ResAsycnManager.WifiEquipmenInfo == "ALL")
            {
                if (ResAsycnManager.mAssetLoadOpenState)
                {
                    sliderView = "IN3GLOADING";
                }
                else
                {
                    sliderView = "IN3GSTOP";
                }
            }
            mOpenAsycnStateSliderViewCallback(true, sliderView);
        }
    }
}
