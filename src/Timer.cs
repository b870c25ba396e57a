using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One-shot delayed calls on the main loop. Delays run on unscaled time, so calls still fire while
/// Time.timeScale is zero (pause menu, adverts, wall-clock deadlines such as CalendarReward's).
/// </summary>
public static class Timer
{
    /// <summary>
    /// Cancel drops every call scheduled with this handle so far; the handle can be reused after.
    /// </summary>
    public class Handle
    {
        internal int cancels;

        public void Cancel()
        {
            cancels++;
        }
    }

    private struct Call
    {
        public float due;
        public Action action;
        public Handle handle;
        public int cancels;
    }

    /// <summary>
    /// Hidden runner created on first use; it survives scene loads, and pending calls go with it
    /// when it is destroyed.
    /// </summary>
    private class Runner : MonoBehaviour
    {
        public readonly List<Call> calls = new List<Call>();
        public float now;

        private void Update()
        {
            now += Time.unscaledDeltaTime;
            for (int i = 0; i < calls.Count;)
            {
                Call call = calls[i];
                if (call.due > now)
                {
                    i++;
                    continue;
                }
                // Removed before running, so a callback may schedule again.
                calls.RemoveAt(i);
                if (call.handle == null || call.handle.cancels == call.cancels)
                    call.action();
            }
        }
    }

    private static Runner runner;

    public static void In(float seconds, Action action)
    {
        In(seconds, action, null);
    }

    public static void In(float seconds, Action action, Handle handle)
    {
        if (runner == null)
        {
            runner = new GameObject("Timer").AddComponent<Runner>();
            GameObject.DontDestroyOnLoad(runner.gameObject);
        }

        runner.calls.Add(new Call
        {
            due = runner.now + seconds,
            action = action,
            handle = handle,
            cancels = handle != null ? handle.cancels : 0
        });
    }
}
