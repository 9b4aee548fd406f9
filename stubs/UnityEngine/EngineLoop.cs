// Stand-in for Unity's player loop (UnityEngine): runs frames (Start, Update, coroutines, LateUpdate, end-of-frame destroys) for the host and the tests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// The engine loop. The host calls <see cref="Run"/>; tests call <see cref="RunFrame()"/>
    /// and <see cref="Reset"/>. Other threads hand work to the loop thread with <see cref="Post"/>.
    /// </summary>
    public static class EngineLoop
    {
        static readonly List<GameObject> GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> PendingDestroys = new List<(Object, float)>();
        static readonly ConcurrentQueue<Action> Posted = new ConcurrentQueue<Action>();
        static readonly Stopwatch FrameClock = new Stopwatch();
        static int _loopThreadId = Environment.CurrentManagedThreadId;

        /// <summary>True on the thread that runs the frames (the last one that called RunFrame, or the first to touch the loop).</summary>
        public static bool IsLoopThread
        {
            get { return Environment.CurrentManagedThreadId == _loopThreadId; }
        }

        /// <summary>Set by Application.Quit (when no wantsToQuit handler refuses); Run returns when it is set.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Queues an action to run on the loop thread at the start of the next frame. Safe from any thread.</summary>
        public static void Post(Action action)
        {
            Posted.Enqueue(action);
        }

        /// <summary>Runs one frame, advancing Time by the real time elapsed since the previous frame (capped at Time.maximumDeltaTime).</summary>
        public static void RunFrame()
        {
            float dt = FrameClock.IsRunning ? (float)FrameClock.Elapsed.TotalSeconds : 0.02f;
            RunFrame(Math.Min(dt, Time.maximumDeltaTime));
        }

        /// <summary>Runs one frame, advancing Time by exactly deltaTime seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            _loopThreadId = Environment.CurrentManagedThreadId;
            FrameClock.Restart();
            Time.Advance(Math.Max(0f, deltaTime));
            for (int n = Posted.Count; n > 0 && Posted.TryDequeue(out Action action); n--)
            {
                Guard(action);
            }
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (!mb._started && mb._onEnableSent && !mb._destroyed)
                {
                    mb._started = true;
                    Lifecycle.Send(mb, "Start");
                }
            }
            // Only Update and LateUpdate are sent; unlike Unity's player loop, no FixedUpdate step
            // or physics runs in a frame here, so FixedUpdate handlers are never called.
            Call("Update");
            Coroutines.Tick(false);
            Call("LateUpdate");
            Coroutines.Tick(true);
            ProcessDestroys();
        }

        /// <summary>Runs frames at Application.targetFrameRate (60 if unset) until the token is cancelled or the app quits.</summary>
        public static void Run(CancellationToken token)
        {
            Stopwatch sw = new Stopwatch();
            while (!token.IsCancellationRequested && !QuitRequested)
            {
                sw.Restart();
                RunFrame();
                // A targetFrameRate of zero or less paces frames at 60 per second here, whereas
                // Unity treats its default of -1 as the platform's default rate.
                int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                double left = 1000.0 / fps - sw.Elapsed.TotalMilliseconds;
                if (left > 0)
                {
                    Thread.Sleep(TimeSpan.FromMilliseconds(left));
                }
            }
        }

        /// <summary>Destroys every object (with OnDisable/OnDestroy), stops coroutines, drops posted work and
        /// Application's event handlers, and sets Time back to zero.</summary>
        public static void Reset()
        {
            _loopThreadId = Environment.CurrentManagedThreadId;
            // OnDestroy handlers may create objects; those go too.
            for (int pass = 0; pass < 10 && GameObjects.Exists(g => !g._destroyed); pass++)
            {
                foreach (GameObject go in GameObjects.ToArray())
                {
                    if (!go._destroyed && go._transform._parent is null)
                    {
                        DestroyObjectNow(go);
                    }
                }
                foreach (GameObject go in GameObjects.ToArray())
                {
                    DestroyObjectNow(go);
                }
            }
            GameObjects.Clear();
            Behaviours.Clear();
            PendingDestroys.Clear();
            Coroutines.Clear();
            while (Posted.TryDequeue(out _))
            {
            }
            FrameClock.Reset();
            Time.Reset();
            QuitRequested = false;
            Application.ResetState();
            SceneManagement.SceneManager.ResetState();
            PlayerPrefs.Forget();
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static void Call(string message)
        {
            foreach (MonoBehaviour mb in Behaviours.ToArray())
            {
                if (mb._started && mb._onEnableSent && !mb._destroyed)
                {
                    Lifecycle.Send(mb, message);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            GameObjects.Add(go);
        }

        internal static void Track(MonoBehaviour mb)
        {
            Behaviours.Add(mb);
        }

        internal static IEnumerable<Component> LiveComponents(bool includeInactive)
        {
            foreach (GameObject go in GameObjects.ToArray())
            {
                if (go._destroyed || (!includeInactive && !go.activeInHierarchy))
                {
                    continue;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (!c._destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in GameObjects)
            {
                if (ReferenceEquals(go._transform, t))
                {
                    return i;
                }
                if (!go._destroyed && go._transform._parent is null)
                {
                    i++;
                }
            }
            return -1;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            PendingDestroys.Add((obj, Time.time + delay));
        }

        static void ProcessDestroys()
        {
            Compact();
            for (int guard = 0; guard < 100 && PendingDestroys.Count > 0; guard++)
            {
                List<(Object obj, float at)> due = PendingDestroys.FindAll(p => p.at <= Time.time);
                if (due.Count == 0)
                {
                    return;
                }
                PendingDestroys.RemoveAll(p => p.at <= Time.time);
                foreach ((Object obj, float _) in due)
                {
                    DestroyObjectNow(obj);
                }
                Compact();
            }
        }

        static void Compact()
        {
            GameObjects.RemoveAll(g => g._destroyed);
            Behaviours.RemoveAll(b => b._destroyed);
        }

        internal static void DestroyObjectNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                Collect(go, all);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components.ToArray())
                    {
                        if (!c._destroyed)
                        {
                            Lifecycle.Deactivate(c);
                        }
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed)
                        {
                            Lifecycle.Send(mb, "OnDestroy");
                        }
                    }
                }
                go._transform._parent?._children.Remove(go._transform);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g._components)
                    {
                        Forget(c);
                    }
                    g._destroyed = true;
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component comp)
            {
                Lifecycle.Deactivate(comp);
                if (comp is MonoBehaviour mb && mb._awoken)
                {
                    Lifecycle.Send(mb, "OnDestroy");
                }
                comp._gameObject?._components.Remove(comp);
                Forget(comp);
            }
            else
            {
                obj._destroyed = true;
            }
        }

        static void Forget(Component c)
        {
            c._destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
            }
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go._transform._children.ToArray())
            {
                Collect(child._gameObject, all);
            }
        }
    }
}
