/*
 * Static registry of object pools: one CocoNewPool per type T for plain objects, and one
 * CocoInsPool per template for Unity objects cloned from it. Get and Push create a pool on first
 * use. Release empties a pool and removes it from its dictionary, so the next Get or Push starts
 * with a fresh empty pool. Pools are shared process-wide and keyed by exact type or template
 * reference.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Welrovo.Util
{
    public class CocoPoolMgr
    {
        private static Dictionary<Type, object> m_newPoolDic = new Dictionary<Type, object>();
        private static CocoNewPool<T> GetNewPool<T>(bool isCreate = false) where T : new()
        {
            Type tp = typeof(T);
            CocoNewPool<T> pool = null;
            if (m_newPoolDic.ContainsKey(tp))
            {
                pool = m_newPoolDic[tp] as CocoNewPool<T>;
            }
            else
            {
                if (isCreate)
                {
                    pool = new CocoNewPool<T>();
                    m_newPoolDic[tp] = pool;
                }
            }
            return pool;
        }

        public static T GetNewObj<T>() where T:new()
        {
            // The pool is created on the first request, so it is never null here.
            CocoNewPool<T> pool = GetNewPool<T>(true);
            return pool.GetObj();
        }

        public static void PushNewObj<T>(T obj) where T : new()
        {
            CocoNewPool<T> pool = GetNewPool<T>(true);
            pool.Push(obj);
        }

        public static void ReleaseNewPool<T>() where T : new()
        {
            CocoNewPool<T> pool = GetNewPool<T>(false);
            if (pool != null)
            {
                pool.Release();
                Type tp = typeof(T);
                if (m_newPoolDic.ContainsKey(tp))
                {
                    m_newPoolDic.Remove(tp);
                }
            }
        }
        /// <summary>
        /// Keyed by the template object, so instances pushed under one template are only handed out
        /// again for that same template.
        /// </summary>
        private static Dictionary<UnityEngine.Object, object> m_insPoolDic = new Dictionary<UnityEngine.Object, object>();
        private static CocoInsPool GetInsPool(UnityEngine.Object tpl, bool isCreate = false)
        {
            CocoInsPool pool = null;
            if (m_insPoolDic.ContainsKey(tpl))
            {
                pool = m_insPoolDic[tpl] as CocoInsPool;
            }
            else
            {
                if (isCreate)
                {
                    pool = new CocoInsPool();
                    pool.SetTpl(tpl);
                    m_insPoolDic[tpl] = pool;
                }
            }
            return pool;
        }

        public static UnityEngine.Object GetInsObj(UnityEngine.Object tpl)
        {
            // A null template yields null and creates no pool. PushInsObj likewise ignores a null
            // template.
            if (tpl == null)
                return null;
            CocoInsPool pool = GetInsPool(tpl, true);
            return pool.GetObj();
        }

        public static void PushInsObj(UnityEngine.Object tpl, UnityEngine.Object obj)
        {
            if (tpl == null)
                return;
            CocoInsPool pool = GetInsPool(tpl, true);
            pool.Push(obj);
        }

        public static void ReleaseInsPool(UnityEngine.Object tpl)
        {
            // isCreate is false, so releasing an unknown template does nothing rather than
            // registering an empty pool.
            CocoInsPool pool = GetInsPool(tpl, false);
            if (pool != null)
            {
                pool.Release();
                if (m_insPoolDic.ContainsKey(tpl))
                {
                    m_insPoolDic.Remove(tpl);
                }
            }
        }
    }
}
