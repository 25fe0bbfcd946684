/*
 * Stack-style reuse pool for a type with a parameterless constructor. GetObj returns the most
 * recently pushed object, or a new one when the pool is empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Welrovo.Util
{
    public class CocoNewPool<T> where T:new()
    {
        private List<T> m_objList = new List<T>();

        public T GetObj()
        {
            // After Release the list is null, so GetObj returns default(T) and Push drops the
            // object.
            if (m_objList == null)
                return default(T);
            if (m_objList.Count > 0)
            {
                int i = m_objList.Count - 1;
                T tmp = m_objList[i];
                m_objList.RemoveAt(i);
                return tmp;
            }
            return new T();
        }

        public void Push(T obj)
        {
            if (m_objList != null)
                m_objList.Add(obj);
        }

        public void Release()
        {
            if (m_objList != null)
            {
                m_objList.Clear();
                m_objList = null;
            }
        }
    }
}
