/*
 * Integer event IDs for CocoEventDispatcher; the dispatcher keys listeners by this number, so each
 * ID needs a distinct value.
 */
namespace Welrovo.Util
{
    /// <summary>
    /// 全局事件ID
    /// </summary>
    public class CocoGlobalEvent
    {
        public const int AndroidGetSignalShareUrlSuccess = 1001;
        public const int AndroidGetSignalShareUrlFailed = 1002;
        public const int AndroidBatteryState = 1003;
        public const int UPDATE_SHOW_PLAYER_COUNT = 1004;
    }
}
