/// <summary>
/// 已异步资源数据
/// </summary>
public class AsycnResultsData
{
    public ResSyncItem mResSyncItem;
    public string mGroundName = string.Empty;
    public string mAsycnResultsName = string.Empty;
    /// <summary>
    /// UpdateAsycnResultsData matches records by this name.
    /// </summary>
    public string mAsycnResName = string.Empty;
    /// <summary>
    /// New records start as not loading, so GetNoLoadingAsycnList returns them until their state
    /// changes.
    /// </summary>
    public string mAsycnState = AsycnTypeConfig.ASYCN_STATE_NO_LOADING;
    public string mAsycnResultsType = AsycnTypeConfig.ASYCN_RESULTS_UI;


    public AsycnResultsData()
    {
    }
}
