// Stand-in for Unity's coroutines (UnityEngine): YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, AsyncOperation and the scheduler the engine loop ticks.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds)
        {
            _seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A yield whose coroutine resumes once keepWaiting turns false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>A background operation a coroutine can yield; it resumes once isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// isDone is fixed at false in this base class, so a coroutine that yields a plain
        /// AsyncOperation never resumes; Unity's AsyncOperation reports when the real operation has
        /// finished.
        /// </summary>
        public virtual bool isDone
        {
            get { return false; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal int _yieldFrame;
        internal float _resumeAt;
        internal bool _done;

        internal Coroutine()
        {
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { _owner = owner };
            c._stack.Push(routine);
            Running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            c._done = true;
            Running.Remove(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in Running.ToArray())
            {
                if (ReferenceEquals(c._owner, owner))
                {
                    Stop(c);
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in Running)
            {
                c._done = true;
            }
            Running.Clear();
        }

        // Runs the coroutine until its next yield (nested enumerators run inline, as Unity does).
        static void Step(Coroutine c)
        {
            while (!c._done)
            {
                IEnumerator top = c._stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    return;
                }
                if (c._done)
                {
                    return;
                }
                if (!moved)
                {
                    c._stack.Pop();
                    if (c._stack.Count == 0)
                    {
                        Stop(c);
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested && y is not CustomYieldInstruction)
                {
                    c._stack.Push(nested);
                    continue;
                }
                c._wait = y;
                c._yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w)
                {
                    c._resumeAt = Time.time + w._seconds;
                }
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object w = c._wait;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            switch (w)
            {
                case WaitForSeconds _:
                    return Time.time >= c._resumeAt;
                case Coroutine other:
                    return other._done;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                case AsyncOperation op:
                    return op.isDone;
                default:
                    return Time.frameCount > c._yieldFrame;
            }
        }

        /// <summary>Resumes every coroutine whose wait is over (endOfFrame: those waiting for WaitForEndOfFrame).</summary>
        internal static void Tick(bool endOfFrame)
        {
            foreach (Coroutine c in Running.ToArray())
            {
                if (c._done)
                {
                    continue;
                }
                if (c._owner._destroyed || !c._owner._gameObject.activeInHierarchy)
                {
                    Stop(c);
                    continue;
                }
                bool ready;
                try
                {
                    ready = Ready(c, endOfFrame);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(c);
                    continue;
                }
                if (ready)
                {
                    Step(c);
                }
            }
        }
    }
}
