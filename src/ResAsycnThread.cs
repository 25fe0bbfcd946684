using UnityEngine;
using System;
using System.Threading;


/// <summary>
/// 资源异步控制
/// </summary>
public class ResAsycnThread
{
    /// <summary>
    /// 线程开关
    /// </summary>
    internal bool mCancel;
    /// <summary>
    /// 线程对象
    /// </summary>
    internal Thread mAsycnThread;
    /// <summary>
    /// 资源数据
    /// </summary>
    public ResSyncItem mResSyncItem;
    /// <summary>
    /// 线程结束回调
    /// </summary>
    public Action<ResAsycnThread,bool> mAsycnThreadCallback;
    /// <summary>
    /// 异步资源组名称
    /// </summary>
    public string mGroundName = string.Empty;
    /// <summary>
    /// 线程标记字段
    /// </summary>
    public string mAsycnResultsName = string.Empty;

    /// <summary>
    /// Holds what one background load needs: its thread, the cancel flag, the resource, and a
    /// callback passed this object and a bool.
    /// </summary>
    public ResAsycnThread()
    {
    }
}
