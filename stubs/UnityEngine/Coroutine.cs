// Stand-in for UnityEngine's coroutines and yield instructions (Unity engine), resumed by EngineLoop.Step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int stamp;
        internal float until;
        internal bool done;

        internal Coroutine() { }

        // Runs until the next yield; a yielded IEnumerator (a nested routine or a CustomYieldInstruction) runs inside this one.
        internal void Advance()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count > 0) continue;
                    // Routines that yielded this one go on at once, as in Unity.
                    done = true;
                    foreach (var waiting in EngineLoop.coroutines.ToArray()) if (waiting.wait == this && !waiting.done) waiting.Advance();
                    return;
                }
                wait = top.Current;
                if (wait is IEnumerator nested) { stack.Push(nested); continue; }
                stamp = EngineLoop.stamp;
                if (wait is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
        }

        internal bool Ready(bool endOfFrame) => wait switch
        {
            WaitForEndOfFrame _ => endOfFrame && stamp < EngineLoop.stamp,
            Coroutine other => !endOfFrame && other.done,
            WaitForSeconds _ => !endOfFrame && stamp < EngineLoop.stamp && Time.time >= until,
            _ => !endOfFrame && stamp < EngineLoop.stamp,
        };
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    // Counts unscaled time from the first check, and starts over once it has finished, so one instance can be yielded again.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime { get; set; }
        float end = -1f;
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (end < 0f) end = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < end) return true;
                end = -1f;
                return false;
            }
        }
    }
}
