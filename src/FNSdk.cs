/*
 * Bridges Unity game code to Java methods on the current Android activity. Each public request
 * method forwards a method name from FNSdkAndroidFunction, plus its arguments, through one shared
 * delegate. Replies come back as strings through the public run...Callback methods. A request that
 * expects a reply first stores the caller's delegate in a field, and the matching run method later
 * reads that field, so the request must come before its reply. Login and the update check clear
 * their callbacks once used, while the share, device, network and time callbacks stay until the
 * next request replaces them. Off Android the delegate is never set, so every forwarding call does
 * nothing.
 */
using Welrovo.Util;
using System;
using UnityEngine;

public class FNSdk
{
    public const int PLATFORM_ID_4399 = 1;
    public const int PLATFORM_ID_4399HEZI = 176;
    public const int PLATFORM_ID_YYB3 = 202;

    delegate void CallAndroid(string funname, params object[] args);

    #region Property
    /// <summary>
    /// Filled on the first Instance call; the callback fields belong to each instance, so a reply
    /// only reaches a callback stored on the same object that made the request.
    /// </summary>
    protected static FNSdk _instance;

    #endregion

    /// <summary>
    /// Set only on Android by InitJavaFunction; it stays null elsewhere, which turns every
    /// forwarding call into a no-op.
    /// </summary>
    FNSdk.CallAndroid _callAndroid;


    //---------AndroidCallbackUnity-----------
    System.Action _notNewVersionCallBack;
    System.Action<string> _loginCompleteCallBack;
    System.Action _loginFailCallBack;
    System.Action<string> _shareWebPageCallback;

    System.Action<string> _deviceInfoCallback;
    System.Action<string> _netInfoCallback;
    System.Action<string> _systemTimeCallback;
    /// <summary>
    /// Used as a multicast delegate: GetPhonePhoto adds to it with +=, so requests made before a
    /// result arrives all receive that one result.
    /// </summary>
    System.Action<string> _takePhotoCallback;


    public FNSdk()
    {
        InitJavaFunction();
    }

    /// <summary>
    /// Creates the shared instance on the first call and returns that same object afterwards;
    /// construction runs InitJavaFunction, so the activity lookup happens at this first call.
    /// </summary>
    public static FNSdk Instance()
    {
        if (_instance == null)
        {
            _instance = new FNSdk();
        }

        return _instance;
    }

    void InitJavaFunction()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            // The activity is read once here and captured by the delegate below, so all later
            // calls go to the activity that was current when the instance was built.
            AndroidJavaObject jo = javaClass.GetStatic<AndroidJavaObject>("currentActivity");

            _callAndroid = delegate(string funname, object[] args)
            {
                // AndroidJavaObject.Call looks up a Java method by this name and the argument
                // types on the activity, and the args array is passed on as its parameter list.
                jo.Call(funname, args);
            };
        }
    }

    /// <summary>
    /// Central dispatch for every request method; the params array lets each wrapper pass any
    /// number of arguments, which reach Java in the order given.
    /// </summary>
    void CallFnSdkAndroidFunction(string funname, params object[] args)
    {
        if (_callAndroid != null)
            _callAndroid(funname, args);
    }

    public void SetDebug(string isDebug)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.SetDebug, isDebug);
    }

    /// <summary>
    /// 设置SDK回调到Unity的哪一个GameObject上
    /// </summary>
    public void SetAndroidCallbackUnityObjectName(string gameObjectName)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.SetAndroidCallbackUnityObjectName, gameObjectName);
    }

    public void CheckUpdate(System.Action notNewVersionCallBack)
    {
        LoggerHelper.Info("整包更新检测");

        // The continuation is kept until a "NotNewVersion" reply; calling CheckUpdate again before
        // then replaces it.
        _notNewVersionCallBack = notNewVersionCallBack;

        CallFnSdkAndroidFunction(FNSdkAndroidFunction.CheckUpdate);
    }

    public void runCheckUpdateCallback(string msg)
    {
        LoggerHelper.Info("runCheckUpdateCallback：" + msg);

        // A message not listed below matches no case and is ignored.
        switch (msg)
        {
            // This reply and the two loading states below do nothing here and leave the
            // continuation stored.
            case "NotSDCard":
                break;
            case "NotNewVersion":
                // Clears the continuation and runs it once, so a repeated report does not continue
                // twice and a new CheckUpdate from inside it keeps its callback.
                if (_notNewVersionCallBack != null)
                {
                    System.Action tempFun = _notNewVersionCallBack;
                    _notNewVersionCallBack = null;
                    tempFun();
                }
                break;
            // Error replies show a prompt whose button calls Reboot; the continuation is not
            // cleared, so a later "NotNewVersion" would still run it.
            case "NetWorkError":
            case "Exception":
            case "CheckVersionFailure":
                // A null continuation means it already ran or CheckUpdate was never called, so
                // errors arriving after the game moved on show no prompt.
                if (_notNewVersionCallBack == null)
                    return;
                WelrovoForwardLoadingUIManager.Instance.OpenTipsView(1, "网络连接错误，请检查网络后重新启动游戏",
                        "重启游戏", () =>
                        {
                            FNSdk.Instance().Reboot();
                        }, string.Empty, null);
                break;
            case "NormalUpdateLoading":
            case "ForceUpdateLoading":
                break;
        }
    }

    /// <summary>
    /// 登录成功
    /// </summary>
    public void LogLoginFinish(string userId)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.LogLoginFinish, userId);
    }

    /// <summary>
    /// 区服选择
    /// </summary>
    public void LogSelectServer(string roleLevel, string userName, string serverId)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.LogSelectServer, roleLevel, userName, serverId);
    }

    /// <summary>
    /// 创建角色
    /// </summary>
    public void LogCreateRole(string roleId, string roleName, string serverId, string serverName)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.LogCreateRole, roleId, roleName, serverId, serverName);
    }

    /// <summary>
    /// 进入游戏
    /// </summary>
    public void LogEnterGame(string roleId, string roleName, string roleLevel, string serverId, string serverName)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.LogEnterGame, roleId, roleName, roleLevel, serverId, serverName);
    }

    /// <summary>
    /// 角色等级变化
    /// </summary>
    public void LogRoleLevel(string roleLevel, string serverId)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.LogRoleLevel, roleLevel, serverId);
    }

    /// <summary>
    /// 账户登陆
    /// </summary>
    public void Login(System.Action<string> loginCompleteCallBack, System.Action loginFailCallBack)
    {
        // Each call replaces both callbacks, so a Login made while another is pending drops the
        // earlier caller's callbacks.
        _loginCompleteCallBack = loginCompleteCallBack;
        _loginFailCallBack = loginFailCallBack;

        CallFnSdkAndroidFunction(FNSdkAndroidFunction.Login);
    }

    public void runLoginCompleteCallback(string msg)
    {
        // Both callbacks are cleared before invoking, so that only one outcome fires per Login and
        // the handler can call Login again without its new callbacks being wiped.
        System.Action<string> tempFun = _loginCompleteCallBack;

        _loginCompleteCallBack = null;
        _loginFailCallBack = null;

        if (tempFun != null)
            tempFun(msg);
    }

    /// <summary>
    /// Mirror of runLoginCompleteCallback for the failure outcome: it reads the fail callback,
    /// clears both fields, then invokes it with no arguments.
    /// </summary>
    public void runLoginFailCallback()
    {
        System.Action tempFun = _loginFailCallBack;

        _loginCompleteCallBack = null;
        _loginFailCallBack = null;

        if (tempFun != null)
            tempFun();
    }

    /// <summary>
    /// 切换账户（同一应用注销登陆后重新登陆时调用）
    /// </summary>
    public void SwitchUser()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.SwitchUser);
    }

    /// <summary>
    /// 账户注销
    /// </summary>
    public void Logout()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.Logout);
    }

    /// <summary>
    /// 充值
    /// 严禁传空字符串和空对象，可以避免空指针异常
    /// </summary>
    public void Pay(string productName, string productDesc, string price, string productCount, int rate, string productId, string coinName, string serverId,
        string roleName, ulong roleId, string level)
    {
        // Every argument is sent as a string except rate, which stays an int. roleId is sent
        // twice: once in decimal, and once as roleId minus 2^60 joined to productId with "h".
        // Example: roleId 1152921504606846981 (2^60 + 5) and productId "p1" give
        // "1152921504606846981" and "5hp1".
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.Pay, productName, productDesc, price, productCount, rate, productId,
            coinName, serverId, roleName, roleId.ToString(), level, (roleId - (1UL << 60)).ToString() + "h" + productId);
    }

    /// <summary>
    /// 显示退出视图
    /// </summary>
    public void ShowExitDialog()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.ShowExitDialog);
    }

    /// <summary>
    /// 退出应用
    /// </summary>
    public void ReleaseSDKAndExitApp()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.ReleaseSDKAndExitApp);
    }

    /// <summary>
    /// 个人中心
    /// </summary>
    public void ShowUserCenter()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.ShowUserCenter);
    }

    /// <summary>
    /// 游戏中心
    /// </summary>
    public void ShowGameCenter()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.ShowGameCenter);
    }

    /// <summary>
    /// 用户反馈
    /// </summary>
    public void ShowBBS()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.ShowBBS);
    }

    /// <summary>
    /// 显示浮标
    /// </summary>
    public void ShowFloatBar()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.ShowFloatBar);
    }

    /// <summary>
    /// 关闭浮标
    /// </summary>
    public void HideFloatBar()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.HideFloatBar);
    }

    /// <summary>
    /// 调用Android SDK Code
    /// </summary>
    public void Invoke(string uid, string roleId, string roleName, string roleLevel, string serverId, string serverName, string callbackInfo)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.Invoke, uid, roleId, roleName, roleLevel, serverId, serverName, callbackInfo);
    }

    /// <summary>
    /// 分享网页
    /// </summary>
    public void ShareWebPage(string title, string desc, string url, int shareType, System.Action<string> callback)
    {
        // Stored without ever being cleared, so runShareWebPageCallback invokes it on every reply
        // until another ShareWebPage replaces it.
        _shareWebPageCallback = callback;

        CallFnSdkAndroidFunction(FNSdkAndroidFunction.ShareWebPage, title, desc, url, shareType);
    }

    public void runShareWebPageCallback(string msg)
    {
        if (_shareWebPageCallback != null)
            _shareWebPageCallback(msg);
    }

    /// <summary>
    /// 监听平台支持的功能回调
    /// </summary>
    public void InitSupportFuncCallBackUnity()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.InitSupportFuncCallBackUnity);
    }

    /// <summary>
    /// 设置通知栏window
    /// </summary>
    public void SetNotify(int id, bool isClose)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.SetNotify, id, isClose);
    }

    #region Voice

    /// <summary>
    /// Voice calls are plain forwards; StartListening, StopListening and StrToFile reach Java
    /// methods whose names differ from theirs, as mapped in FNSdkAndroidFunction.
    /// </summary>
    public void VoiceInit()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.Initfunc);
    }

    public void StartListening(string filename)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.StartListening, filename);
    }

    public void StopListening()
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.StopListening);
    }

    public void StartTalk(string filename)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.StartTalk, filename);
    }

    public void PlayMusic(string filenamePath)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.PlayMusic, filenamePath);
    }

    public void StrToFile(string amrFileStr, string amrname)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.StrToFile, amrFileStr, amrname);
    }

    #endregion


    #region 多平台
    /// <summary>
    /// 向Android获取设备信息
    /// </summary>
    public void GetDeviceInfo(System.Action<string> callback)
    {
        LoggerHelper.Info("向Android获取设备信息");
        // Overwritten on each call: if two requests overlap, the second callback receives both
        // replies and the first receives none.
        _deviceInfoCallback = callback;
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.GetDeviceInfo);
    }

    /// <summary>
    /// Android获取设备信息回调
    /// </summary>
    public void runDeviceInfoCallback(string msg)
    {
        LoggerHelper.Info("向Android获取设备信息返回：" + msg);
        // The callback is left in place after running, so a repeated reply invokes it again.
        if (_deviceInfoCallback != null)
            _deviceInfoCallback(msg);
    }

    /// <summary>
    /// 向Android获取网络信息
    /// </summary>
    public void GetNetInfo(System.Action<string> callback)
    {
        // Same overwrite rule as GetDeviceInfo; runNetInfoCallback does not clear it either.
        _netInfoCallback = callback;
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.GetNetInfo);
    }

    /// <summary>
    /// Android获取网络信息回调
    /// </summary>
    public void runNetInfoCallback(string msg)
    {
        if (_netInfoCallback != null)
            _netInfoCallback(msg);
    }

    /// <summary>
    /// 向Android获取系统时间--东八区
    /// </summary>
    public void GetSystemTime(System.Action<string> callback)
    {
        // Same overwrite rule as GetDeviceInfo; runSystemTimeCallback leaves it stored after each
        // reply.
        _systemTimeCallback = callback;
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.GetSystemTime);
    }

    /// <summary>
    /// Android获取系统时间回调
    /// </summary>
    public void runSystemTimeCallback(string msg)
    {
        if (_systemTimeCallback != null)
            _systemTimeCallback(msg);
    }

  
    /// <summary>
    /// 重启游戏
    /// </summary>
    public void Reboot()
    {
        // This is also what the error prompt in runCheckUpdateCallback calls.
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.Reboot);
    }

    /// <summary>
    /// 复制内容到剪切板
    /// </summary>
    public void CopyText2Clipboard(string text)
    {
        CallFnSdkAndroidFunction(FNSdkAndroidFunction.CopyText2Clipboard, text);
    }

    /// <summary>
    /// 向Android获取相册照片
    /// </summary>
    public void GetPhonePhoto(bool isFromCamera, System.Action<string> callback, int x = 128, int y = 128)
    {
        LoggerHelper.Info("向Android获取相册照片");
        // Added with += rather than assigned, so each pending request's callback is chained and
        // all of them receive the next result.
        _takePhotoCallback += callback;
        // The camera path sends "takePhoto" as the first argument and the other path an empty
        // string; x and y default to 128 each and are forwarded unchanged.
        if (isFromCamera)
            CallFnSdkAndroidFunction(FNSdkAndroidFunction.GetPhonePhoto, "takePhoto", x, y);
        else
            CallFnSdkAndroidFunction(FNSdkAndroidFunction.GetPhonePhoto, "", x, y);
    }

    /// <summary>
    /// 向Android获取相册照片回调
    /// </summary>
    public void runGetPhonePhotoCallback(string msg)
    {
        LoggerHelper.Info("向Android获取相册照片返回：" + msg);
        if (_takePhotoCallback != null)
        {
            // The list is cleared before the result is handed on, so the next request, even one
            // made from inside a callback, starts a fresh one.
            System.Action<string> tempFun = _takePhotoCallback;
            _takePhotoCallback = null;

            // A null or empty reply becomes string.Empty. Any other reply is treated as a path
            // relative to persistentDataPath, so "p.png" becomes persistentDataPath + "/p.png".
            if(string.IsNullOrEmpty(msg))
                tempFun(string.Empty);
            else
               tempFun(Application.persistentDataPath + "/" + msg);
        }
    }
    #endregion


}
