// Stand-in for Unity's coroutine types (YieldInstruction, Coroutine, WaitForSeconds, WaitForSecondsRealtime,
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, WaitUntil, WaitWhile, AsyncOperation,
// ResourceRequest) and the scheduler that runs coroutines as the engine does: StartCoroutine runs to the first
// yield at once; `yield return null` resumes next frame after Update; WaitForSeconds on game time;
// WaitForEndOfFrame after LateUpdate; a nested IEnumerator or Coroutine runs to its end first; an AsyncOperation
// resumes after Update on the first later frame that finds it done.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator rootRoutine;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal CoroutineRunner.Wait wait;
        internal int waitFrame;
        internal float waitUntil;
        internal AsyncOperation waitOperation;
        internal Coroutine waitCoroutine;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float waitUntil = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f) waitUntil = Time.realtimeSinceStartup + waitTime;
                bool waiting = Time.realtimeSinceStartup < waitUntil;
                if (!waiting) waitUntil = -1f;
                return waiting;
            }
        }

        public override void Reset() { waitUntil = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    /// <summary>A piece of work that ends later (a scene load, a web request...). The stand-in completes it on the
    /// PlayerLoop's frames: `completed` runs on the frame thread. One made with the public constructor has nothing
    /// to wait for and is done at once (the asset requests); the stand-in's own pending ones use the internal one.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private bool done;
        private float currentProgress;
        private Action<AsyncOperation> completedHandlers;

        public AsyncOperation()
        {
            done = true;
            currentProgress = 1f;
        }

        /// <summary>An operation that stays pending until Complete is called.</summary>
        internal AsyncOperation(bool pending)
        {
            done = !pending;
            currentProgress = pending ? 0f : 1f;
        }

        public bool isDone { get { if (!done) Poll(); return done; } }
        public float progress { get { if (!done) Poll(); return done ? 1f : currentProgress; } }
        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (done) { try { value?.Invoke(this); } catch (Exception e) { Debug.LogException(e); } }
                else completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        /// <summary>Checks whether the work has ended (subclasses over outside work end it here).</summary>
        internal virtual void Poll() { }

        internal void SetProgress(float value) { currentProgress = value; }

        /// <summary>Marks the operation done and runs its completed handlers.</summary>
        internal void Complete()
        {
            if (done) return;
            done = true;
            currentProgress = 1f;
            Action<AsyncOperation> handlers = completedHandlers;
            completedHandlers = null;
            if (handlers != null)
                foreach (Action<AsyncOperation> h in handlers.GetInvocationList())
                {
                    try { h(this); } catch (Exception e) { Debug.LogException(e); }
                }
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public ResourceRequest() { }

        public Object asset => loaded;
    }

    /// <summary>The stand-in's coroutine scheduler (driven by PlayerLoop.Step).</summary>
    internal static class CoroutineRunner
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Operation, Coroutine }

        private static readonly List<Coroutine> active = new List<Coroutine>();

        internal static int Count => active.Count;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine { owner = owner, rootRoutine = routine, methodName = methodName };
            c.stack.Push(routine);
            owner.runningCoroutines.Add(c);
            active.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c.finished) return;
            Finish(c);
        }

        private static void Finish(Coroutine c)
        {
            c.finished = true;
            c.stack.Clear();
            active.Remove(c);
            c.owner?.runningCoroutines.Remove(c);
            foreach (Coroutine waiter in active.ToArray())
                if (!waiter.finished && waiter.wait == Wait.Coroutine && waiter.waitCoroutine == c)
                    Advance(waiter);
        }

        private static void Advance(Coroutine c)
        {
            while (!c.finished)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.finished) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                if (SetWait(c, top.Current)) return;
            }
        }

        /// <summary>Sets what the coroutine waits for; false when it goes on at once (a nested routine was pushed).</summary>
        private static bool SetWait(Coroutine c, object yielded)
        {
            c.waitFrame = Time.frameCount;
            c.waitOperation = null;
            c.waitCoroutine = null;
            switch (yielded)
            {
                case null:
                    c.wait = Wait.NextFrame;
                    return true;
                case WaitForSeconds w:
                    c.wait = Wait.Seconds;
                    c.waitUntil = Time.time + w.seconds;
                    return true;
                case WaitForEndOfFrame _:
                    c.wait = Wait.EndOfFrame;
                    return true;
                case Coroutine other:
                    if (other.finished) { c.wait = Wait.NextFrame; return true; }
                    c.wait = Wait.Coroutine;
                    c.waitCoroutine = other;
                    return true;
                case AsyncOperation op:
                    c.wait = Wait.Operation;
                    c.waitOperation = op;
                    return true;
                case IEnumerator nested:
                    c.stack.Push(nested);
                    return false;
                default:
                    c.wait = Wait.NextFrame;
                    return true;
            }
        }

        private static bool Ready(Coroutine c)
        {
            int frame = Time.frameCount;
            switch (c.wait)
            {
                case Wait.NextFrame: return frame > c.waitFrame;
                case Wait.Seconds: return frame > c.waitFrame && Time.time >= c.waitUntil;
                case Wait.Operation: return frame > c.waitFrame && c.waitOperation.isDone;
                case Wait.Coroutine: return c.waitCoroutine.finished;
                default: return false;
            }
        }

        /// <summary>Resumes the coroutines whose wait is over (after Update).</summary>
        internal static void Pump()
        {
            foreach (Coroutine c in active.ToArray())
            {
                if (c.finished || c.wait == Wait.EndOfFrame) continue;
                if (c.owner == null || c.owner.isDestroyed) { Finish(c); continue; }
                if (Ready(c)) Advance(c);
            }
        }

        /// <summary>Resumes the coroutines waiting for the end of the frame.</summary>
        internal static void PumpEndOfFrame()
        {
            foreach (Coroutine c in active.ToArray())
                if (!c.finished && c.wait == Wait.EndOfFrame) Advance(c);
        }
    }
}
