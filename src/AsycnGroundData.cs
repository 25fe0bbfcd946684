/*
 * Groups a named set of pending cases with the result records loaded for them, and works out the
 * group's load state from those records. checkAsycnResultsState marks the group finished once no
 * record is in any other state. GetNoLoadingAsycnList picks out the records not yet started.
 * UpdateAsycnResultsData copies a fresh record onto the stored record with the same resource name.
 */
using System.Collections.Generic;

/// <summary>
/// 异步加载分组
/// </summary>
public class AsycnGroundData
{
    /// <summary>
    /// 组名
    /// </summary>
    public string mGroundName = string.Empty;
    /// <summary>
    /// 加载索引
    /// </summary>
    public int mIndex;
    /// <summary>
    /// 加载状态
    /// </summary>
    public bool mAsycnState;
    /// <summary>
    /// 待加载集合
    /// </summary>
    public List<AsycnCasesData> mAsycnCasesDataList = new List<AsycnCasesData>();
    /// <summary>
    /// 已加载集合
    /// </summary>
    public List<AsycnResultsData> mAsycnResultsDataList = new List<AsycnResultsData>();

    public AsycnGroundData()
    {
    }

    public bool checkAsycnResultsState()
    {
        // If the result list is empty or holds only nulls, this stays false, so the group counts
        // as finished.
        bool unfinished = false;
        if (mAsycnResultsDataList.Count > 0)
        {
            foreach (AsycnResultsData item in mAsycnResultsDataList)
            {
                if (item == null) continue;
                // Any state other than finish, including loading, marks the group unfinished, and
                // no later item can clear the flag.
                if (item.mAsycnState != AsycnTypeConfig.ASYCN_STATE_FINISH)
                {
                    unfinished = true;
                }
            }
        }
        mAsycnState = !unfinished;
        return mAsycnState;
    }

    public List<AsycnResultsData> GetNoLoadingAsycnList()
    {
        // A new list is built on each call and is empty when nothing waits; its items are the same
        // objects held in the group list.
        List<AsycnResultsData> noLoadingList = new List<AsycnResultsData>();
        if (mAsycnResultsDataList.Count > 0)
        {
            foreach (AsycnResultsData item in mAsycnResultsDataList)
            {
                if (item == null) continue;
                if (item.mAsycnState == AsycnTypeConfig.ASYCN_STATE_NO_LOADING)
                {
                    noLoadingList.Add(item);
                }
            }
        }
        return noLoadingList;
    }

    /// <summary>
    /// 刷新已加载资源
    /// </summary>
    /// <param name="asycnResults"></param>
    public bool UpdateAsycnResultsData(AsycnResultsData asycnResults)
    {
        for (int i = 0; i < mAsycnResultsDataList.Count; i++)
        {
            AsycnResultsData asycnResultsData = mAsycnResultsDataList[i];
            if (asycnResultsData == null) continue;
            // Only the first record with a matching name is overwritten, and any later duplicates
            // are left as they were.
            if (asycnResultsData.mAsycnResName == asycnResults.mAsycnResName)
            {
                mAsycnResultsDataList[i].mResSyncItem = asycnResults.mResSyncItem;
                mAsycnResultsDataList[i].mAsycnResName = asycnResults.mAsycnResName;
                mAsycnResultsDataList[i].mAsycnState = asycnResults.mAsycnState;
                mAsycnResultsDataList[i].mAsycnResultsType = asycnResults.mAsycnResultsType;
                return true;
            }
        }
        // False means no stored record has this name, and nothing is added.
        return false;
    }
}
