/*
 * Runs the game's resource startup on an object that survives scene loads. Awake picks the SDK
 * callback receiver for the platform and prepares the copy helper. Start chains the steps through
 * completion callbacks, so each step begins only after the previous one reports back: copy
 * packaged resources, full-package check, hot update, config load, XML bundle load, then grouping
 * and download of small-package resources. Update drains DriverLib's queue every frame, which is
 * how work posted from other threads reaches the main thread.
 */
using UnityEngine;
using Welrovo.Util;

/// <summary>
/// 游戏启动：创建各管理器并依次执行资源流程（拷贝安装包资源、整包检测、热更新、配置bundle、小包下载）
/// </summary>
public class Driver : MonoBehaviour
{
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // iPhone gets CoSdkReceiver and every other platform gets FNSdkCallbackUnity, so exactly
        // one receiver sits on this object.
        if (Application.platform == RuntimePlatform.IPhonePlayer) gameObject.AddComponent<CoSdkReceiver>();
        else gameObject.AddComponent<FNSdkCallbackUnity>();
        // SDK callbacks are addressed by this object's name, which is "Driver" when the host
        // creates it.
        FNSdk.Instance().SetAndroidCallbackUnityObjectName(gameObject.name);
        FNSdk.Instance().InitSupportFuncCallBackUnity();
        CopyFile2Persistent.createInstance(gameObject);
    }

    void Start()
    {
        CopyFile2Persistent.instance.startCopyBeforeUpdate(() =>
        {
            LoggerHelper.Info("Driver: 安装包资源拷贝完成");
            FNSdk.Instance().CheckUpdate(() =>
            {
                LoggerHelper.Info("Driver: 整包检测完成，开始热更新");
                ResSyncManager.Sington().SyncServerAssetRes((progress, msg) =>
                {
                    LoggerHelper.Info("Driver: 热更新进度 " + progress + " " + msg);
                }, (syncState) =>
                {
                    LoggerHelper.Info("Driver: 热更新结束 " + syncState);
                    // The bool passed to this callback is never checked, so XML loading starts
                    // whether or not config loading succeeded.
                    StartCoroutine(VersionManager.Instance.loadConfig((configState) =>
                    {
                        XmlAssetsManager.Instance.LoadXmlAssetsData((count, all) =>
                        {
                            LoggerHelper.Info("Driver: 配置bundle加载 " + count + "/" + all);
                        }, (xmlState) =>
                        {
                            LoggerHelper.Info("Driver: 配置bundle加载结束 " + xmlState);
                            ResAsycnManager.Sington().AsyncServerAssetRes(null, (asyncState) =>
                            {
                                LoggerHelper.Info("Driver: 小包资源分组 " + asyncState);
                                // Downloading starts only when grouping reports true; on false the
                                // chain ends with just this log line.
                                if (asyncState)
                                {
                                    ResAsycnManager.Sington().StartResAsycnAtNow((loadSize, allSize, file) =>
                                    {
                                        LoggerHelper.Info("Driver: 小包下载 " + loadSize + "/" + allSize + " " + file);
                                    }, (finishState) =>
                                    {
                                        LoggerHelper.Info("Driver: 小包下载结束 " + finishState);
                                    });
                                }
                            });
                        });
                    }));
                }, null);
            });
        }, (count, all) =>
        {
            LoggerHelper.Info("Driver: 拷贝安装包资源 " + count + "/" + all);
        });
    }

    void Update()
    {
        DriverLib.RunInvokes();
    }
}
