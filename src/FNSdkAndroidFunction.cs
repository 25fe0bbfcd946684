/*
 * Holds the Java method names that FNSdk sends to the Android activity, one constant per request,
 * so each value must match its Java method name exactly, case included. Because they are const,
 * the values are copied into the calling code at compile time.
 */
using UnityEngine;

public class FNSdkAndroidFunction
{
    public const string SetDebug = "setDebug";
    public const string SetAndroidCallbackUnityObjectName = "setAndroidCallbackUnityObjectName";
    public const string Login = "login";
    public const string Pay = "pay";
    public const string ShowUserCenter = "showUserCenter";
    public const string ShowBBS = "showBBS";
    public const string ShowGameCenter = "showGameCenter";
    public const string ShowFloatBar = "showFloatBar";
    public const string HideFloatBar = "hideFloatBar";
    public const string Logout = "logout";
    public const string SwitchUser = "switchUser";
    public const string ReleaseSDKAndExitApp = "releaseSDKAndExitApp";
    public const string ShowExitDialog = "showExitDialog";
    public const string CheckUpdate = "checkUpdate";
    public const string InitSupportFuncCallBackUnity = "initSupportFuncCallBackUnity";
    public const string Invoke = "invoke";
    public const string ShareWebPage = "shareWebPage";


    /// <summary>
    /// These five are sent by the matching FNSdk Log methods, which forward role and server details
    /// in the order each method lists them.
    /// </summary>
    public const string LogLoginFinish = "logLoginFinish";
    public const string LogSelectServer = "logSelectServer";
    public const string LogCreateRole = "logCreateRole";
    public const string LogEnterGame = "logEnterGame";
    public const string LogRoleLevel = "logRoleLevel";


    //------------------------------------
    public const string SetNotify = "setNotify";
    /// <summary>
    /// Sent by FNSdk.VoiceInit, so the C# method name and the constant name do not line up here.
    /// </summary>
    public const string Initfunc = "initfunc";
    /// <summary>
    /// The C# name and the Java name differ here, for StopListening and for StrToFile, so search by
    /// value when tracing a call into Java.
    /// </summary>
    public const string StartListening = "startRecognizerfunc";
    public const string StopListening = "stopRecord";
    public const string StartTalk = "startTalk";
    public const string PlayMusic = "playMusic";
    public const string StrToFile = "strToPlay";

    /***********************************FNGameSDK2.0新增*******************************************/
    public const string GetDeviceInfo = "getDeviceInfo";//从Android层获取设备信息
    public const string GetNetInfo = "getNetInfo";//从Android层获取网络信息
    public const string GetSystemTime = "getSystemTime";//从Android层获取系统时间--东八区
    public const string Reboot = "reboot";//重启
    public const string CopyText2Clipboard = "copyText2Clipboard";//复制内容到剪切板
    public const string GetPhonePhoto = "getPhonePhoto";//从Android层获取系统照片
	
}
