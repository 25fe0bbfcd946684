// Part of a stand-in for the Unity engine: the Java bridge, answering as the device's Android activity.
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        private static readonly AndroidJavaObject activity = new AndroidJavaObject(null);
        internal static string callbackObjectName;
        internal readonly string className;

        internal AndroidJavaObject(string className) { this.className = className; }

        /// <summary>On the activity: records the call in Player.AndroidCalls and answers as the platform does.</summary>
        public void Call(string methodName, params object[] args)
        {
            if (this != activity) return;
            if (args == null) args = new object[0];
            string entry = methodName + "(" + string.Join(",", args) + ")";
            lock (Player.AndroidCalls) Player.AndroidCalls.Add(entry);
            Debug.Log("[Android] " + entry);
            switch (methodName)
            {
                case "setAndroidCallbackUnityObjectName":
                    callbackObjectName = args.Length > 0 && args[0] != null ? args[0].ToString() : null;
                    break;
                case "getNetInfo":
                    Answer("NetInfo", Player.NetworkType);
                    break;
                case "checkUpdate":
                    Answer("CheckUpdateCallback", "NotNewVersion");
                    break;
                case "releaseSDKAndExitApp":
                    Application.Quit();
                    break;
            }
        }

        /// <summary>UnityPlayer.currentActivity is the stand-in activity; anything else is default(T).</summary>
        public T GetStatic<T>(string fieldName)
        {
            if (className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity" && activity is T)
                return (T)(object)activity;
            // Any other static field gives default(T) here, unlike Unity, which reads the Java
            // field.
            return default(T);
        }

        private static void Answer(string method, string message)
        {
            string target = callbackObjectName;
            if (!string.IsNullOrEmpty(target)) Player.UnitySendMessage(target, method, message);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
