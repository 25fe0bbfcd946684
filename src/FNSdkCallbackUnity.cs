/*
 * Receives native platform callbacks as named methods on a Unity component and turns each into a
 * game-side action. Update, login, share, device, network, time and photo results are mostly
 * logged and forwarded to FNSdk, while logout and user switch reboot through FNSdk. Share-URL and
 * battery results are raised through CocoEventDispatcher. Voice and keyboard input results go to
 * the public Action fields that other code subscribes to. A table of feature support flags is
 * seeded in Awake, updated from a delimited message and queried by IsSupportFunction.
 */
using UnityEngine;
using Welrovo.Util;
using System;
using System.Collections.Generic;
public class FNSdkCallbackUnity : MonoBehaviour {
    /// <summary>
    /// Maps function name to support flag; filled with false in Awake, overwritten or extended by
    /// SdkInitSupprotFunction.
    /// </summary>
    private Dictionary<string, bool> _supportFunction;
	/// <summary>
	/// Set in Awake, so the last instance to wake is the one exposed.
	/// </summary>
	public static FNSdkCallbackUnity Instance;

    /// <summary>
    /// 发送消息的回调
    /// </summary>
    public Action<string> SendMsg;

    /// <summary>
    /// 语音回调
    /// </summary>
    public Action<string> VoiceStr;

    /// <summary>
    /// 语音时间回调
    /// </summary>
    public Action<string> VoiceTime;

    /// <summary>
    /// 语音错误回调
    /// </summary>
    public Action<string> VoiceError;

    /// <summary>
    /// udif输入框获取文字信息
    /// </summary>
    public Action<string> UiInputMessage;

    /// <summary>
    /// udif输入框高度改变接口
    /// </summary>
    public Action<float> InputLayoutChange;
   
	public string CallbackMsg = string.Empty;

    /// <summary>
    /// Field separator used when splitting messages in SdkInitSupprotFunction and InvokeCallback.
    /// </summary>
    public static char SeparatorChar = Convert.ToChar(0x01);
	public void Awake()
	{
		Instance=this;
		InitSupportFunction();
	}

	public void SdkInitFailed(string msg)
	{
		LoggerHelper.Info ("[javaCallUnity] SdkInitFailed CallbackMsg="+msg);
	}

    private void InitSupportFunction()
    {
        _supportFunction = new Dictionary<string, bool>();
        _supportFunction.Add(FNSdkSupportFunction.FUNC_hideFloatBar, false);
        _supportFunction.Add(FNSdkSupportFunction.FUNC_logout, false);
        _supportFunction.Add(FNSdkSupportFunction.FUNC_showBBS, false);
        _supportFunction.Add(FNSdkSupportFunction.FUNC_showFloatBar, false);
        _supportFunction.Add(FNSdkSupportFunction.FUNC_showGameCenter, false);
        _supportFunction.Add(FNSdkSupportFunction.FUNC_showPlatformExitDialog, false);
        _supportFunction.Add(FNSdkSupportFunction.FUNC_showUserCenter, false);
        _supportFunction.Add(FNSdkSupportFunction.FUNC_switchUser, false);
    }

    public void CheckUpdateCallback(string msg)
    {
        LoggerHelper.Info("整包更新检测接口回调：" + msg);
        FNSdk.Instance().runCheckUpdateCallback(msg);
    }

	public void LoginComplete(string msg)
	{
		LoggerHelper.Info ("登录成功回调："+msg);
		FNSdk.Instance().runLoginCompleteCallback(msg);
	}

	public void LoginError(string msg)
	{
		LoggerHelper.Info ("登录失败回调："+msg);
		// Error and cancel share one failure callback; the error text is only logged.
		FNSdk.Instance().runLoginFailCallback ();
	}

	public void LoginCancel()
	{
		LoggerHelper.Info ("登录取消回调");
		FNSdk.Instance().runLoginFailCallback ();
	}

	public void LoginOutSuccess(string msg)
	{
		LoggerHelper.Info ("[javaCallUnity] LoginOutSuccess CallbackMsg="+msg);
		// Logout and user switch both end in a reboot.
		FNSdk.Instance().Reboot();
	}

	public void SwitchUserComplete(string msg)
	{
		LoggerHelper.Info ("[javaCallUnity] SwitchUserComplete CallbackMsg="+msg);
		FNSdk.Instance().Reboot();
	}

	public void SdkPaySuccess(string msg)
	{
		LoggerHelper.Info ("[javaCallUnity] SdkPaySuccess CallbackMsg="+msg);
	}

    /// <summary>
    /// 平台sdk是否支持一些功能的接口
    /// 注册
    /// 
    /// </summary>
    /// <param name="msg"></param>
    public void SdkInitSupprotFunction(string msg)
    {
        LoggerHelper.Info("[javaCallUnity] CallbackMsg CallbackMsg=" + msg);
        // Fields alternate name and flag: "logout", "true", "showBBS", "no" sets logout to true
        // and showBBS to false; a trailing name with no flag is skipped by the i+1 bound.
        string[] strArrISupportFunction = msg.Split(SeparatorChar);
        for(int i=0;i+1<strArrISupportFunction.Length;i+=2)
        {
            string funName=strArrISupportFunction[i];
            string strSupport=strArrISupportFunction[i+1];
            // Only the exact lowercase text "true" counts as supported.
            bool support=strSupport=="true";
            // Names outside the seeded eight are added instead of rejected.
            if(_supportFunction.ContainsKey(funName))
            {
                _supportFunction[funName]=support;
            }
            else
            {
                _supportFunction.Add(funName,support);
            }
        }
    }

    public bool IsSupportFunction(string functionName)
    {
        if(_supportFunction.ContainsKey(functionName))
        {
            return _supportFunction[functionName];
        }
        // Unknown names report unsupported.
        return false;
    }

    public void InvokeCallback(string msg)
    {
        string[] arrStrMsg = msg.Split(SeparatorChar);
        // Exactly two fields means success and both are passed on; any other count, including one,
        // raises the failure event.
        if(arrStrMsg.Length==2)
        {
            LoggerHelper.Info("获取推广分享链接回调成功_"+msg);
            CocoEventDispatcher.TriggerEvent<string, string>(CocoGlobalEvent.AndroidGetSignalShareUrlSuccess, arrStrMsg[0], arrStrMsg[1]);
        }
        else
        {
            LoggerHelper.Warning("获取推广分享链接回调失败_"+msg);
            CocoEventDispatcher.TriggerEvent(CocoGlobalEvent.AndroidGetSignalShareUrlFailed);
        }
    }


    public void ShareWebPageCallback(string msg)
    {
        FNSdk.Instance().runShareWebPageCallback(msg);
    }

    public void BatteryState(string batteryState)
    {
        LoggerHelper.Info("获取电池信息_"+batteryState);
        CocoEventDispatcher.TriggerEvent<string>(CocoGlobalEvent.AndroidBatteryState,batteryState);
    }

    public void DeviceInfo(string deviceInfo)
    {
        LoggerHelper.Info("获取设备信息_" + deviceInfo);
        FNSdk.Instance().runDeviceInfoCallback(deviceInfo);
    }

    public void NetInfo(string netInfo)
    {
        FNSdk.Instance().runNetInfoCallback(netInfo);
    }

    public void SystemTime(string msg)
    {
        FNSdk.Instance().runSystemTimeCallback(msg);
    }

    public void GetPhonePhotoCallback(string msg)
    {
        FNSdk.Instance().runGetPhonePhotoCallback(msg);
    }


    //回调方法
    public void VoiceMessage(string msg)
    {
        // Forwards to SendMsg subscribers before logging.
        SendMsg(msg);
        LoggerHelper.Debug(msg);
    }
    //回调 amr证书字符串
    public void VoiceFlieStr(string amrfileStr)
    {
        VoiceStr(amrfileStr);
    }
    //回调amr 时间
    public void amrFileTime(string amrfileTime)
    {
        VoiceTime(amrfileTime);
    }

    //错误回调
    public void VoiceTip(string errorcode)
    {
        VoiceError(errorcode);
    }

    //输入框输入信息
    void message(string str)
    {
        // Only stores the text; CommitInput and CanelInput later hand it to UiInputMessage.
        UIInputEx.imeText = str;
    }

    //提交输入框文本
    void CommitInput(string str)
    {
        // Commit and cancel behave the same: the stored text is sent and the inputting flag is
        // cleared.
        UiInputMessage(UIInputEx.imeText);
        UIInputEx.isIuputing = false;
    }
    //键盘中做点击点
    void OnInputClick(string xy)
    {
        // Expects "x_y" with integer parts; the click reaches the current input only when one is
        // set, but the inputting flag is cleared either way.
        string[] arrClick = xy.Split('_');
       
        if (UIInputEx.curIMEInput != null)
        {
            UIInputEx.curIMEInput.OnImeClick(int.Parse(arrClick[0]), int.Parse(arrClick[1]));
        }
        UIInputEx.isIuputing = false;
    }

    //取消输入
    void CanelInput ()
    {
        UiInputMessage(UIInputEx.imeText);
        UIInputEx.isIuputing = false;
    }

    //输入框高度方法
    void LayoutChange(string height)
    {
        // Expects "input_remaining_screen": "600_200_1600" gives (600-200)/1600 = 0.25. A part
        // that fails to parse stays 0.
        string[] arrStrInputChange = height.Split('_');
        float inputHeight = 0;
        float.TryParse(arrStrInputChange[0], out inputHeight);
        float remaining = 0;
        float.TryParse(arrStrInputChange[1], out remaining);
        float screenHeight = 0;
        float.TryParse(arrStrInputChange[2], out screenHeight);
        InputLayoutChange((inputHeight-remaining) / screenHeight);
    }
}
