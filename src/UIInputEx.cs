using UnityEngine;

/// <summary>
/// 文本输入框：平台键盘输入的文字通过imeText传给当前输入框curIMEInput
/// </summary>
public class UIInputEx : MonoBehaviour
{
    /// <summary>
    /// 键盘已输入的文字
    /// </summary>
    public static string imeText = string.Empty;

    /// <summary>
    /// 键盘是否弹出
    /// </summary>
    public static bool isIuputing = false;

    /// <summary>
    /// 键盘正在输入的输入框
    /// </summary>
    public static UIInputEx curIMEInput = null;

    public string text = string.Empty;

    /// <summary>
    /// 键盘传来的在屏幕(x, y)处的点击：输入框保留imeText并结束编辑
    /// </summary>
    public void OnImeClick(int x, int y)
    {
        text = imeText;
        if (curIMEInput == this)
        {
            curIMEInput = null;
        }
    }
}
