/*
 * Sends each log level to UnityEngine.Debug. Debug and Info both use Debug.Log, so the two cannot
 * be told apart in the output.
 */
using System;
using UnityEngine;

namespace Welrovo.Util
{
    /// <summary>
    /// 日志输出，统一走UnityEngine.Debug
    /// </summary>
    public class LoggerHelper
    {
        public static void Debug(object message)
        {
            // The full name is needed because this class's own Debug method would otherwise hide
            // UnityEngine.Debug.
            UnityEngine.Debug.Log(message);
        }

        public static void Info(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void Warning(object message)
        {
            UnityEngine.Debug.LogWarning(message);
        }

        public static void Error(object message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
