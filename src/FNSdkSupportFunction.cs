/// <summary>
/// Names of the eight platform functions whose support flags FNSdkCallbackUnity seeds as false and
/// that SdkInitSupprotFunction may switch on by name.
/// </summary>
public class FNSdkSupportFunction
{
    public static string FUNC_showUserCenter = "showUserCenter";
    public static string FUNC_showGameCenter = "showGameCenter";
    public static string FUNC_showFloatBar = "showFloatBar";
    public static string FUNC_hideFloatBar = "hideFloatBar";
    public static string FUNC_logout = "logout";
    public static string FUNC_switchUser = "switchUser";
    public static string FUNC_showBBS = "showBBS";
    public static string FUNC_showPlatformExitDialog = "showPlatformExitDialog";
}
