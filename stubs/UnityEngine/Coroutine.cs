/*
 * Stand-in for the Unity engine (not the engine itself): coroutines and the yield instructions the
 * scripts use. A coroutine runs to its first yield at once and resumes each frame its wait is over.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object wait;
        int waitFrame;
        float waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
            Engine.AddRunning(this);
        }

        internal void Stop()
        {
            done = true;
            owner.coroutines.Remove(this);
            Engine.RemoveRunning(this);
        }

        internal void Resume(bool endOfFrame)
        {
            if (done) return;
            bool ready;
            switch (wait)
            {
                case null: ready = !endOfFrame && Time.frameCount > waitFrame; break;
                case WaitForEndOfFrame _: ready = endOfFrame; break;
                case WaitForSeconds _: ready = !endOfFrame && Time.time >= waitUntil; break;
                case Coroutine other: ready = other.done; break;
                case CustomYieldInstruction custom: ready = !custom.keepWaiting; break;
                case AsyncOperation op: ready = op.isDone; break;
                default: ready = !endOfFrame && Time.frameCount > waitFrame; break;
            }
            if (ready) Step();
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = current;
                waitFrame = Time.frameCount;
                if (current is WaitForSeconds seconds) waitUntil = Time.time + seconds.seconds;
                return;
            }
        }
    }

    /// <summary>
    /// RunFrame resumes this wait right after LateUpdate. Unity resumes it only after the frame has
    /// been rendered, just before the frame is displayed.
    /// </summary>
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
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

    /// <summary>
    /// Only isDone exists here. Unity's AsyncOperation also has progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}
