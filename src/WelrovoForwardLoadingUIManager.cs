/*
 * Draws a centred dialog with OnGUI on a lazily created object that persists across scene loads.
 * OpenTipsView stores the message, button labels and actions, and the dialog is drawn every GUI
 * pass while the stored type is nonzero. Type 2 shows two buttons, and any other nonzero type
 * shows one. Pressing a button closes the dialog first and then runs that button's action.
 */
using System;
using UnityEngine;

/// <summary>
/// 加载界面的提示框（即时GUI绘制）：type 1一个按钮，type 2两个按钮
/// </summary>
public class WelrovoForwardLoadingUIManager : MonoBehaviour
{
    /// <summary>
    /// Created on first access through Instance.
    /// </summary>
    private static WelrovoForwardLoadingUIManager mInstance;

    public static WelrovoForwardLoadingUIManager Instance
    {
        get
        {
            if (!mInstance)
            {
                GameObject go = new GameObject("WelrovoForwardLoadingUIManager");
                DontDestroyOnLoad(go);
                mInstance = go.AddComponent<WelrovoForwardLoadingUIManager>();
            }
            return mInstance;
        }
    }

    private int mTipsType = 0;//0表示没有提示框
    private string mTipsMsg;
    private string mButton1;
    private Action mOnButton1;
    private string mButton2;
    private Action mOnButton2;

    /// <summary>
    /// Calling this again replaces any dialog already showing.
    /// </summary>
    public void OpenTipsView(int type, string msg, string button1, Action onButton1, string button2, Action onButton2)
    {
        mTipsType = type;
        mTipsMsg = msg;
        mButton1 = button1;
        mOnButton1 = onButton1;
        mButton2 = button2;
        mOnButton2 = onButton2;
    }

    void OnGUI()
    {
        if (mTipsType == 0)
        {
            return;
        }
        float width = Screen.width * 0.5f;
        float height = Screen.height * 0.4f;
        // The box is half the screen wide and 40% high; on an 800x600 screen that is 400x240 at
        // (200, 180).
        Rect rect = new Rect((Screen.width - width) * 0.5f, (Screen.height - height) * 0.5f, width, height);
        GUI.Box(rect, mTipsMsg);
        // Two buttons are each 40% of the box width, at 5% and 55% from its left edge; a single
        // button is 60% wide at 20%, which centres it.
        float buttonWidth = mTipsType == 2 ? width * 0.4f : width * 0.6f;
        // The buttons sit 65% of the way down the box and are 25% of its height.
        float buttonY = rect.y + height * 0.65f;
        if (GUI.Button(new Rect(rect.x + (mTipsType == 2 ? width * 0.05f : width * 0.2f), buttonY, buttonWidth, height * 0.25f), mButton1))
        {
            OnButton(mOnButton1);
        }
        else if (mTipsType == 2 && GUI.Button(new Rect(rect.x + width * 0.55f, buttonY, buttonWidth, height * 0.25f), mButton2))
        {
            OnButton(mOnButton2);
        }
    }

    /// <summary>
    /// 先关闭提示框，再执行按钮的操作
    /// </summary>
    private void OnButton(Action action)
    {
        // The dialog is closed before the action runs, so an action that opens a new dialog leaves
        // that new one showing.
        mTipsType = 0;
        if (action != null)
        {
            action();
        }
    }
}
