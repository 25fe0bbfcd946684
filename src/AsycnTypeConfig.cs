/// <summary>
/// 异步配置类
/// </summary>
public class AsycnTypeConfig
{
    /// <summary>
    /// 资源异步类型：场景
    /// </summary>
    public const string ASYCN_CASES_SCENE = "cases_scene";
    /// <summary>
    /// 资源异步类型：UI
    /// </summary>
    public const string ASYCN_CASES_UI = "cases_ui";
    /// <summary>
    /// 资源异步类型：音效
    /// </summary>
    public const string ASYCN_CASES_SOUND = "cases_sound";
    /// <summary>
    /// 资源异步类型：场景资源
    /// </summary>
    public const string ASYCN_RESULTS_SCENE = "results_scene";
    /// <summary>
    /// 资源异步类型：UI资源
    /// </summary>
    public const string ASYCN_RESULTS_UI = "results_ui";
    /// <summary>
    /// 资源异步类型：UI_Effect资源
    /// </summary>
    public const string ASYCN_RESULTS_EFFECT = "results_effect";
    /// <summary>
    /// 资源异步类型：音效资源
    /// </summary>
    public const string ASYCN_RESULTS_SOUND = "results_sound";
    /// <summary>
    /// 资源异步类型：怪物资源
    /// </summary>
    public const string ASYCN_RESULTS_MONSTER = "results_monster";
    /// <summary>
    /// 资源异步类型：NPC资源
    /// </summary>
    public const string ASYCN_RESULTS_NPC = "results_npc";
    /// <summary>
    /// 资源异步类型：Model资源
    /// </summary>
    public const string ASYCN_RESULTS_MODEL = "results_model";
    /// <summary>
    /// 资源异步类型：依赖资源
    /// </summary>
    public const string ASYCN_RESULTS_DEPENDENCY = "results_dependency";
    /// <summary>
    /// 资源异步状态：无加载
    /// </summary>
    public const string ASYCN_STATE_NO_LOADING = "asycn_state_no_loading";
    /// <summary>
    /// 资源异步状态：在加载
    /// </summary>
    public const string ASYCN_STATE_LOADING = "asycn_state_loading";
    /// <summary>
    /// 资源异步状态：加载完成
    /// </summary>
    public const string ASYCN_STATE_FINISH = "asycn_state_finish";

    /// <summary>
    /// States and types are compared as strings with ==, which compares their text, so a new value
    /// must have its own distinct text. CASES values tag items waiting to load, RESULTS values tag
    /// resources being loaded, and STATE values track one resource from no loading to loading to
    /// finish.
    /// </summary>
    public AsycnTypeConfig()
    {
    }
}
