/*
 * Lets any thread queue actions under a lock; RunInvokes, called by Driver each frame, runs them
 * in the order they were added.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 把任意线程的操作交给主线程：Driver每帧执行
/// </summary>
public class DriverLib
{
    private static List<Action> mActions = new List<Action>();

    public static void Invoke(Action action)
    {
        lock (mActions)
        {
            mActions.Add(action);
        }
    }

    public static void RunInvokes()
    {
        List<Action> actions;
        lock (mActions)
        {
            // The queue is copied and cleared inside the lock and run outside it, so an action may
            // call Invoke without blocking; that new action runs on the next call.
            actions = new List<Action>(mActions);
            mActions.Clear();
        }
        foreach (Action action in actions)
        {
            action();
        }
    }
}
