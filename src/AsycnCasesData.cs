/// <summary>
/// 待异步资源数据
/// </summary>
public class AsycnCasesData
{
    public string mGroundName = string.Empty;
    /// <summary>
    /// Defaults to the scene case type; the config also defines UI and sound case types.
    /// </summary>
    public string mAsycnCasesType = AsycnTypeConfig.ASYCN_CASES_SCENE;
    public string mAsycnCasesID = string.Empty;

    public AsycnCasesData()
    {
    }
}
