/*
 * Keeps a static map from event ID to its listeners. AddEventListener stores delegates of any
 * arity under an ID. TriggerEvent calls each stored listener whose delegate type can be cast to
 * the trigger's Action type, in the order they were added, and skips the rest.
 */
using System;
using System.Collections.Generic;

namespace Welrovo.Util
{
    /// <summary>
    /// 全局事件派发：触发一个事件时按添加顺序调用它的每个监听
    /// </summary>
    public class CocoEventDispatcher
    {
        private static Dictionary<int, CocoEventListenerInfoManager> m_eventDic = new Dictionary<int, CocoEventListenerInfoManager>();

        /// <summary>
        /// The per-ID listener holder is created the first time that ID gets a listener.
        /// </summary>
        private static void AddListener(int eventId, Delegate listener)
        {
            if (!m_eventDic.ContainsKey(eventId))
            {
                m_eventDic[eventId] = new CocoEventListenerInfoManager();
            }
            m_eventDic[eventId].AddListener(listener);
        }

        /// <summary>
        /// An ID with no listeners gives an empty list, so triggering it does nothing.
        /// </summary>
        private static List<Delegate> GetListeners(int eventId)
        {
            if (!m_eventDic.ContainsKey(eventId))
            {
                return new List<Delegate>();
            }
            return m_eventDic[eventId].GetListeners();
        }

        /// <summary>
        /// The overloads store listeners only as Delegate, so listeners with different signatures
        /// can share one ID.
        /// </summary>
        public static void AddEventListener(int eventId, Action listener)
        {
            AddListener(eventId, listener);
        }

        public static void AddEventListener<T>(int eventId, Action<T> listener)
        {
            AddListener(eventId, listener);
        }

        public static void AddEventListener<T1, T2>(int eventId, Action<T1, T2> listener)
        {
            AddListener(eventId, listener);
        }

        public static void TriggerEvent(int eventId)
        {
            foreach (Delegate listener in GetListeners(eventId))
            {
                // A listener that does not fit the trigger is skipped silently; for example an
                // Action<int> is not called by TriggerEvent<long>.
                Action action = listener as Action;
                if (action != null) action();
            }
        }

        public static void TriggerEvent<T>(int eventId, T arg)
        {
            foreach (Delegate listener in GetListeners(eventId))
            {
                Action<T> action = listener as Action<T>;
                if (action != null) action(arg);
            }
        }

        public static void TriggerEvent<T1, T2>(int eventId, T1 arg1, T2 arg2)
        {
            foreach (Delegate listener in GetListeners(eventId))
            {
                Action<T1, T2> action = listener as Action<T1, T2>;
                if (action != null) action(arg1, arg2);
            }
        }
    }
}
