// Stand-in for Thread Ninja (CielaSpike): coroutines that run on a background thread and hop to the
// engine loop's thread with `yield return Ninja.JumpToUnity` and back with `Ninja.JumpBack`. The
// Task is itself the engine-loop coroutine (started on the calling MonoBehaviour) that runs the
// routine's steps while it is on the loop thread, and waits frame by frame while it is in the background.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace CielaSpike
{
    public enum TaskState
    {
        Init,
        Running,
        Done,
        Cancelled,
        Error
    }

    /// <summary>The markers a routine yields to change threads.</summary>
    public static class Ninja
    {
        public static readonly object JumpToUnity = new object();
        public static readonly object JumpBack = new object();
    }

    public static class ThreadNinjaMonoBehaviourExtensions
    {
        /// <summary>Starts the routine on a background thread; task follows and controls it.</summary>
        public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
        {
            task = new Task(routine);
            task.StartBackground();
            return behaviour.StartCoroutine(task);
        }
    }

    public class Task : IEnumerator
    {
        private readonly IEnumerator routine;
        private readonly object gate = new object();
        private volatile bool inBackground;
        private volatile TaskState state = TaskState.Init;
        private object current;

        public Task(IEnumerator routine)
        {
            this.routine = routine;
        }

        public TaskState State => state;
        public Exception Exception { get; private set; }

        object IEnumerator.Current => current;

        /// <summary>Stops the routine before its next step; a step already running finishes first.</summary>
        public void Cancel()
        {
            lock (gate)
            {
                if (state == TaskState.Init || state == TaskState.Running)
                {
                    state = TaskState.Cancelled;
                }
            }
        }

        internal void StartBackground()
        {
            lock (gate)
            {
                if (state == TaskState.Init)
                {
                    state = TaskState.Running;
                }
            }
            inBackground = true;
            Thread thread = new Thread(RunBackground);
            thread.IsBackground = true;
            thread.Name = "ThreadNinja";
            thread.Start();
        }

        private void RunBackground()
        {
            while (Step(out object yielded))
            {
                if (yielded == Ninja.JumpToUnity)
                {
                    inBackground = false;
                    return;
                }
            }
        }

        /// <summary>Called by the engine loop's coroutine runner once a frame (or per its yields).</summary>
        bool IEnumerator.MoveNext()
        {
            while (true)
            {
                if (state != TaskState.Running)
                {
                    return false;
                }
                if (inBackground)
                {
                    current = null;
                    return true;
                }
                if (!Step(out object yielded))
                {
                    return false;
                }
                if (yielded == Ninja.JumpToUnity)
                {
                    continue;
                }
                if (yielded == Ninja.JumpBack)
                {
                    StartBackground();
                    current = null;
                    return true;
                }
                current = yielded;
                return true;
            }
        }

        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        /// <summary>Runs one step of the routine; false once it has ended, failed or been cancelled.</summary>
        private bool Step(out object yielded)
        {
            yielded = null;
            if (state != TaskState.Running)
            {
                return false;
            }
            try
            {
                if (!routine.MoveNext())
                {
                    Finish(TaskState.Done, null);
                    return false;
                }
                yielded = routine.Current;
                return true;
            }
            catch (Exception e)
            {
                Finish(TaskState.Error, e);
                return false;
            }
        }

        private void Finish(TaskState endState, Exception exception)
        {
            lock (gate)
            {
                if (state == TaskState.Running)
                {
                    Exception = exception;
                    state = endState;
                }
            }
        }
    }
}
