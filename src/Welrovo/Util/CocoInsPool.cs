/*
 * Reuse pool for Unity objects tied to one template. GetObj hands back the last pushed object, or
 * else clones the template with Instantiate. Release destroys every pooled object and forgets the
 * template.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Welrovo.Util
{
    public class CocoInsPool
    {
        private List<UnityEngine.Object> m_objList = new List<UnityEngine.Object>();
        private UnityEngine.Object m_tpl;
        public void SetTpl(UnityEngine.Object tpl)
        {
            m_tpl = tpl;
        }
        public UnityEngine.Object GetObj()
        {
            if (m_objList.Count > 0)
            {
                // Taking from the end avoids shifting the list, so objects come back last-in,
                // first-out.
                int i = m_objList.Count - 1;
                UnityEngine.Object tmp = m_objList[i];
                m_objList.RemoveAt(i);
                return tmp;
            }
            if (m_tpl == null)
                return new UnityEngine.Object();
            return UnityEngine.Object.Instantiate(m_tpl);
        }
        public void Push(UnityEngine.Object obj)
        {
            // There is no duplicate check, so an object pushed twice can be handed out twice.
            m_objList.Add(obj);
        }

        public void Release()
        {
            if (m_objList == null)
                return;
            foreach (UnityEngine.Object obj in m_objList)
            {
                UnityEngine.Object.Destroy(obj);
            }
            m_objList.Clear();
            m_objList = null;
            m_tpl = null;
        }
    }
}
