/*
 * Holds the listeners for one event ID in the order they were added.
 */
using System;
using System.Collections.Generic;

namespace Welrovo.Util
{
    /// <summary>
    /// 一个事件的所有监听
    /// </summary>
    public class CocoEventListenerInfoManager
    {
        private List<Delegate> m_listenerList = new List<Delegate>();

        public void AddListener(Delegate listener)
        {
            // There is no duplicate check, so a listener added twice is called twice per trigger.
            m_listenerList.Add(listener);
        }

        /// <summary>
        /// 返回副本，监听在回调中增删不影响本次派发
        /// </summary>
        public List<Delegate> GetListeners()
        {
            // Dispatching works on this copy, so listeners added during a trigger do not run until
            // the next one.
            return new List<Delegate>(m_listenerList);
        }
    }
}
