/*
 * Checks the SDK bridge from both sides. FNSdk calls are expected to reach the Android activity as
 * recorded Java calls with their arguments. Messages sent to the Driver object are expected to
 * reach the callbacks, handlers and global events registered for them. Send delivers one message
 * and runs a frame, which is when queued messages are handled; tests that need several messages
 * handled together queue them with Player.UnitySendMessage and then run one frame. FNSdk.Instance
 * and FNSdkCallbackUnity.Instance are shared within a test, so a callback registered by one call
 * can be answered by a later message.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Welrovo.Util;
using Xunit;
using F = FNSdkAndroidFunction;

/// <summary>The SDK bridge: FNSdk's calls and the platform's answers to the Driver object.</summary>
public class SdkTests : HostTest
{
    /// <summary>
    /// Joins the parts of a multi-part answer; the SDK splits on this character alone, so commas
    /// inside a part stay intact.
    /// </summary>
    static readonly string S = FNSdkCallbackUnity.SeparatorChar.ToString();

    /// <summary>
    /// Delivers msg to the Driver's method and runs one frame, so the message is handled before the
    /// next assertion.
    /// </summary>
    static void Send(string method, string msg)
    {
        Player.UnitySendMessage("Driver", method, msg);
        Player.RunFrame();
    }

    [Fact]
    public void EachSdkCallReachesTheActivityAsItsJavaMethodWithItsArguments()
    {
        FNSdk sdk = FNSdk.Instance();
        // Clears calls left by setup so the expected list below starts from the first call made
        // here.
        Player.AndroidCalls.Clear();
        sdk.SetDebug("true"); sdk.SetAndroidCallbackUnityObjectName("Driver"); sdk.Login(null, null);
        // The role id 2^60+42 is expected back in full as 1152921504606847018, and the Java call
        // carries a twelfth argument, 42hp1, beyond the eleven passed here.
        sdk.Pay("G", "D", "6", "1", 10, "p1", "C", "s1", "R", (1UL << 60) + 42, "5");
        sdk.CheckUpdate(null);
        sdk.LogLoginFinish("u1"); sdk.LogSelectServer("5", "R", "s1"); sdk.LogCreateRole("r1", "R", "s1", "S1");
        sdk.LogEnterGame("r1", "R", "5", "s1", "S1"); sdk.LogRoleLevel("6", "s1");
        sdk.SwitchUser(); sdk.Logout(); sdk.ShowExitDialog(); sdk.ReleaseSDKAndExitApp();
        sdk.ShowUserCenter(); sdk.ShowGameCenter(); sdk.ShowBBS(); sdk.ShowFloatBar(); sdk.HideFloatBar();
        sdk.Invoke("u1", "r1", "R", "5", "s1", "S1", "cb"); sdk.ShareWebPage("T", "D", "http://x", 2, null);
        sdk.InitSupportFuncCallBackUnity(); sdk.SetNotify(3, true);
        // VoiceInit is expected to reach Java as Initfunc, not under its own name.
        sdk.VoiceInit(); sdk.StartListening("a.amr"); sdk.StopListening(); sdk.StartTalk("b.amr");
        sdk.PlayMusic("/p/a.amr"); sdk.StrToFile("QUJD", "c.amr");
        sdk.GetDeviceInfo(null); sdk.GetNetInfo(null); sdk.GetSystemTime(null); sdk.Reboot(); sdk.CopyText2Clipboard("hi");
        // With no size given the photo request uses 128 by 128, and false leaves the first
        // argument empty instead of takePhoto.
        sdk.GetPhonePhoto(true, null); sdk.GetPhonePhoto(false, null, 64, 32);
        // Null callbacks add no argument to the Java call, and the bool is written as True by its
        // ToString.
        Assert.Equal(new[] {
            F.SetDebug + "(true)", F.SetAndroidCallbackUnityObjectName + "(Driver)", F.Login + "()",
            F.Pay + "(G,D,6,1,10,p1,C,s1,R,1152921504606847018,5,42hp1)", F.CheckUpdate + "()",
            F.LogLoginFinish + "(u1)", F.LogSelectServer + "(5,R,s1)", F.LogCreateRole + "(r1,R,s1,S1)",
            F.LogEnterGame + "(r1,R,5,s1,S1)", F.LogRoleLevel + "(6,s1)",
            F.SwitchUser + "()", F.Logout + "()", F.ShowExitDialog + "()", F.ReleaseSDKAndExitApp + "()",
            F.ShowUserCenter + "()", F.ShowGameCenter + "()", F.ShowBBS + "()", F.ShowFloatBar + "()", F.HideFloatBar + "()",
            F.Invoke + "(u1,r1,R,5,s1,S1,cb)", F.ShareWebPage + "(T,D,http://x,2)",
            F.InitSupportFuncCallBackUnity + "()", F.SetNotify + "(3,True)",
            F.Initfunc + "()", F.StartListening + "(a.amr)", F.StopListening + "()", F.StartTalk + "(b.amr)",
            F.PlayMusic + "(/p/a.amr)", F.StrToFile + "(QUJD,c.amr)",
            F.GetDeviceInfo + "()", F.GetNetInfo + "()", F.GetSystemTime + "()", F.Reboot + "()", F.CopyText2Clipboard + "(hi)",
            F.GetPhonePhoto + "(takePhoto,128,128)", F.GetPhonePhoto + "(,64,32)" }, Player.AndroidCalls);
        // One of the calls above is expected to quit the application.
        Assert.True(Application.hasQuit);
    }

    [Fact]
    public void AnSdkBuiltOffAndroidCallsNothing()
    {
        // The platform is read when the FNSdk is built: although it is set back to Android before
        // the calls, this instance still records nothing.
        Application.platform = RuntimePlatform.IPhonePlayer;
        FNSdk sdk = new FNSdk();
        Application.platform = RuntimePlatform.Android;
        Player.AndroidCalls.Clear();
        sdk.Login(null, null); sdk.Pay("n", "d", "1", "1", 1, "p", "c", "s", "r", 1UL << 60, "1"); sdk.Reboot();
        Assert.Empty(Player.AndroidCalls);
    }

    [Fact]
    public void LoginAnswersRunOneCallbackOnceAndAHandlerMayLogInAgain()
    {
        var heard = new List<string>();
        void Login() => FNSdk.Instance().Login(m => heard.Add("ok:" + m), () => heard.Add("fail"));
        Login();
        // Trace: u1 runs the success callback and uses it up, so u2 and the error that follows
        // find nothing; after a second Login the error runs fail.
        Send("LoginComplete", "u1");
        Send("LoginComplete", "u2");
        Send("LoginError", "e");
        Login();
        Send("LoginError", "e");
        // A cancel runs the failure callback; the pair is cleared before the handler runs, so the
        // Login inside it registers a new pair that u3 then reaches.
        FNSdk.Instance().Login(null, () => { heard.Add("again"); Login(); });
        Send("LoginCancel", "");
        Send("LoginComplete", "u3");
        // The success handler logs in again, so u5 runs switch and u6 reaches the newly registered
        // pair.
        FNSdk.Instance().Login(m => { heard.Add("switch"); Login(); }, null);
        Send("LoginComplete", "u5");
        Send("LoginComplete", "u6");
        Assert.Equal(new[] { "ok:u1", "fail", "again", "ok:u3", "switch", "ok:u6" }, heard);

        // the answer reaches one receiver, so a handler that throws runs once, and not again later
        int runs = 0;
        FNSdk.Instance().Login(m => { runs++; throw new System.Exception("handler"); }, null);
        Send("LoginComplete", "u4");
        Send("LoginComplete", "u7");
        Assert.Equal(1, runs);
    }

    [Fact]
    public void CheckUpdateGoesOnOnceWhenThereIsNoNewVersion()
    {
        int goOn = 0;
        FNSdk.Instance().CheckUpdate(() => goOn++);
        Player.RunFrame(); // the activity answers NotNewVersion
        // This second answer finds the callback already used, so goOn stays 1.
        Send("CheckUpdateCallback", "NotNewVersion");
        Assert.Equal(1, goOn);
    }

    [Fact]
    public void NetworkErrorDuringACheckOpensARebootTipAndKeepsTheCheck()
    {
        FNSdk sdk = FNSdk.Instance();
        sdk.SetAndroidCallbackUnityObjectName("nobody"); // the activity's own answer goes nowhere
        int goOn = 0;
        sdk.CheckUpdate(() => goOn++);
        // With the activity's own answer lost, only this message answers the check.
        Send("CheckUpdateCallback", "NetWorkError");
        Assert.Equal(new[] { "Box:网络连接错误，请检查网络后重新启动游戏", "Button:重启游戏" }, Player.Drawn);
        Player.PressButton("重启游戏");
        // Two frames after the press the tip is gone and Reboot is the last call made to the
        // activity.
        Player.RunFrame();
        Player.RunFrame();
        Assert.Empty(Player.Drawn);
        Assert.Equal(F.Reboot + "()", Player.AndroidCalls.Last());
        // The tip does not end the check: the callback still waits and runs on the next
        // NotNewVersion.
        Assert.Equal(0, goOn);
        Send("CheckUpdateCallback", "NotNewVersion");
        Assert.Equal(1, goOn);
        Send("CheckUpdateCallback", "NetWorkError"); // no check waits: no tip
        Assert.Empty(Player.Drawn);
    }

    [Fact]
    public void LogoutAndSwitchUserAnswersReboot()
    {
        Player.AndroidCalls.Clear();
        // Each of these two answers makes one Reboot call to the activity.
        Send("LoginOutSuccess", "");
        Send("SwitchUserComplete", "");
        Assert.Equal(new[] { F.Reboot + "()", F.Reboot + "()" }, Player.AndroidCalls);
    }

    [Fact]
    public void InfoAnswersReachTheirCallbacksAndPhotoRequestsShareOneResult()
    {
        FNSdk sdk = FNSdk.Instance();
        var got = new List<string>();
        sdk.ShareWebPage("t", "d", "u", 1, m => got.Add("share:" + m));
        sdk.GetDeviceInfo(m => got.Add("device:" + m));
        // The activity answers GetNetInfo with this type as soon as it is called, so net:4G comes
        // first in the expected list, before the answers queued below.
        Player.NetworkType = "4G";
        sdk.GetNetInfo(m => got.Add("net:" + m)); // the activity answers NetInfo
        sdk.GetSystemTime(m => got.Add("time:" + m));
        sdk.GetPhonePhoto(true, m => got.Add("photo1:" + m));
        sdk.GetPhonePhoto(false, m => got.Add("photo2:" + m));
        // Queued without a frame; the single RunFrame below handles them in the order sent.
        Player.UnitySendMessage("Driver", "ShareWebPageCallback", "ok");
        Player.UnitySendMessage("Driver", "DeviceInfo", "dev");
        Player.UnitySendMessage("Driver", "SystemTime", "1700000000");
        // One answer reaches both waiting photo requests, each given the path under Persistent.
        Player.UnitySendMessage("Driver", "GetPhonePhotoCallback", "a.jpg");
        Player.UnitySendMessage("Driver", "GetPhonePhotoCallback", "b.jpg"); // none left
        Player.RunFrame();
        sdk.GetPhonePhoto(true, m => got.Add("photo3:" + m));
        // An empty answer gives an empty result, not a path under Persistent.
        Send("GetPhonePhotoCallback", "");
        string photo = Persistent + "/a.jpg";
        Assert.Equal(new[] { "net:4G", "share:ok", "device:dev", "time:1700000000", "photo1:" + photo, "photo2:" + photo, "photo3:" }, got);
    }

    [Fact]
    public void SupportedFunctionsAreTheNamesReportedExactlyTrue()
    {
        // Parts come in name, value pairs: only an exact lowercase true counts, so TRUE gives
        // false and the unpaired showUserCenter gives false.
        Send("SdkInitSupprotFunction", string.Join(S, "showBBS", "true", "logout", "TRUE", "custom", "true", "showUserCenter"));
        FNSdkCallbackUnity cb = FNSdkCallbackUnity.Instance;
        Assert.True(cb.IsSupportFunction("showBBS"));
        Assert.True(cb.IsSupportFunction("custom"));
        Assert.False(cb.IsSupportFunction("logout"));
        Assert.False(cb.IsSupportFunction("showUserCenter"));
        Assert.False(cb.IsSupportFunction("never"));
        // A later report replaces the earlier values for the names it lists.
        Send("SdkInitSupprotFunction", "showBBS" + S + "false" + S + "custom" + S + "false");
        Assert.False(cb.IsSupportFunction("showBBS"));
        Assert.False(cb.IsSupportFunction("custom"));
    }

    [Fact]
    public void ShareUrlAndBatteryAnswersTriggerTheirGlobalEvents()
    {
        var heard = new List<string>();
        CocoEventDispatcher.AddEventListener<string, string>(CocoGlobalEvent.AndroidGetSignalShareUrlSuccess, (a, b) => heard.Add(a + "|" + b));
        CocoEventDispatcher.AddEventListener(CocoGlobalEvent.AndroidGetSignalShareUrlFailed, () => heard.Add("failed"));
        CocoEventDispatcher.AddEventListener<string>(CocoGlobalEvent.AndroidBatteryState, b => heard.Add("battery:" + b));
        // Two parts raise the success event with both parts; the commas in the url do not split
        // it.
        Send("InvokeCallback", "code" + S + "http://s/u?a=1,b");
        // Three parts raise the failed event instead.
        Send("InvokeCallback", "a" + S + "b" + S + "c");
        Send("BatteryState", "80");
        CocoEventDispatcher.TriggerEvent(9004); // no listener: nothing runs
        Assert.Equal(new[] { "code|http://s/u?a=1,b", "failed", "battery:80" }, heard);
    }

    [Fact]
    public void VoiceAnswersReachTheirHandlers()
    {
        FNSdkCallbackUnity cb = FNSdkCallbackUnity.Instance;
        var got = new List<string>();
        // Each voice message name maps to one handler; names such as VoiceFlieStr are matched as
        // spelled.
        cb.SendMsg = m => got.Add("msg:" + m);
        cb.VoiceStr = m => got.Add("str:" + m);
        cb.VoiceTime = m => got.Add("time:" + m);
        cb.VoiceError = m => got.Add("error:" + m);
        Send("VoiceMessage", "hello");
        Send("VoiceFlieStr", "QUJD");
        Send("amrFileTime", "3");
        Send("VoiceTip", "10118");
        Assert.Equal(new[] { "msg:hello", "str:QUJD", "time:3", "error:10118" }, got);
    }

    [Fact]
    public void KeyboardAnswersDriveTheInputAndItsHandlers()
    {
        FNSdkCallbackUnity cb = FNSdkCallbackUnity.Instance;
        var sent = new List<string>();
        float ratio = 0;
        cb.UiInputMessage = sent.Add;
        cb.InputLayoutChange = r => ratio = r;
        UIInputEx input = new GameObject("Input").AddComponent<UIInputEx>();
        UIInputEx.curIMEInput = input;
        UIInputEx.isIuputing = true;
        // The typed text goes to UiInputMessage; CommitInput ends the typing without passing on
        // its own text.
        Send("message", "你好");
        Send("CommitInput", "ignored");
        Assert.Equal(new[] { "你好" }, sent);
        Assert.False(UIInputEx.isIuputing);
        UIInputEx.isIuputing = true;
        // A click writes the last message into the current input, then clears curIMEInput and the
        // typing flag.
        Send("OnInputClick", "10_20");
        Assert.Equal("你好", input.text);
        Assert.Null(UIInputEx.curIMEInput);
        Assert.False(UIInputEx.isIuputing);
        Send("message", "bye");
        UIInputEx.isIuputing = true;
        // A cancel also ends typing and sends nothing of its own.
        Send("CanelInput", "");
        Assert.Equal(new[] { "你好", "bye" }, sent);
        Assert.False(UIInputEx.isIuputing);
        // Expected ratio is (900 - 300) / 1920 = 600 / 1920 = 0.3125.
        Send("LayoutChange", "900_300_1920");
        Assert.Equal(0.3125f, ratio);
    }

    [Fact]
    public void IosResultsReachTheSdkAsTheAndroidAnswersDo()
    {
        // A new, disabled Driver replaces the one from setup and is created while the platform is
        // iOS.
        Object.Destroy(GameObject.Find("Driver"));
        Application.platform = RuntimePlatform.IPhonePlayer;
        new GameObject("Driver").AddComponent<Driver>().enabled = false;
        var heard = new List<string>();
        FNSdk.Instance().Login(m => heard.Add(m), () => heard.Add("fail"));
        // After the LoginComplete token the rest of the answer, commas kept, is the success
        // argument; on its own the token gives an empty string.
        Send("IAPCallback", "LoginComplete,u1,tok");
        FNSdk.Instance().Login(m => heard.Add(m), () => heard.Add("fail"));
        Send("IAPCallback", "LoginComplete");
        FNSdk.Instance().Login(m => heard.Add(m), () => heard.Add("fail"));
        Send("IAPCallback", "LoginFail");
        // Logout and SwitchUser answers on iOS are still expected to show up as Reboot calls among
        // the recorded activity calls.
        Player.AndroidCalls.Clear();
        Send("IAPCallback", "Logout");
        Send("IAPCallback", "SwitchUser");
        Assert.Equal(new[] { "u1,tok", "", "fail" }, heard);
        Assert.Equal(new[] { F.Reboot + "()", F.Reboot + "()" }, Player.AndroidCalls);
    }
}
