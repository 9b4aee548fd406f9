// Stand-in for Unity's message dispatch (UnityEngine internals): Awake/OnEnable/OnDisable/OnDestroy and the others found by name through reflection.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        static readonly ConcurrentDictionary<(Type, string), MethodInfo> Methods = new ConcurrentDictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string message)
        {
            return Methods.GetOrAdd((type, message), key =>
            {
                for (Type t = key.Item1; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == key.Item2 && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
                        {
                            return m;
                        }
                    }
                }
                return null;
            });
        }

        /// <summary>Calls a message on a behaviour if it declares it; an exception is logged, as Unity does.</summary>
        internal static void Send(Component c, string message)
        {
            if (c is not MonoBehaviour mb)
            {
                return;
            }
            MethodInfo m = Find(c.GetType(), message);
            if (m is null)
            {
                return;
            }
            try
            {
                object result = m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (result is System.Collections.IEnumerator routine && message == "Start")
                {
                    mb.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static Component Create(Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                throw new ArgumentException("AddComponent: '" + type.Name + "' is not a concrete component type");
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour mb)
            {
                EngineLoop.Track(mb);
            }
            return c;
        }

        // The component's GameObject is (now) active in the hierarchy.
        internal static void Activate(Component c)
        {
            if (c is not MonoBehaviour mb || mb._destroyed)
            {
                return;
            }
            if (!mb._awoken)
            {
                mb._awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb._onEnableSent && !mb._destroyed && mb._gameObject.activeInHierarchy)
            {
                mb._onEnableSent = true;
                Send(mb, "OnEnable");
            }
        }

        internal static void Deactivate(Component c)
        {
            if (c is not MonoBehaviour mb)
            {
                return;
            }
            Coroutines.StopAll(mb);
            if (mb._onEnableSent)
            {
                mb._onEnableSent = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (go.activeInHierarchy != active || c._destroyed)
                {
                    continue;
                }
                if (active)
                {
                    Activate(c);
                }
                else
                {
                    Deactivate(c);
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                if (child._gameObject.activeSelf && !child._destroyed)
                {
                    ActivationChanged(child._gameObject, active);
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is not MonoBehaviour mb || !mb._awoken || mb._destroyed || !mb._gameObject.activeInHierarchy)
            {
                return;
            }
            if (mb.enabled && !mb._onEnableSent)
            {
                mb._onEnableSent = true;
                Send(mb, "OnEnable");
            }
            else if (!mb.enabled && mb._onEnableSent)
            {
                mb._onEnableSent = false;
                Send(mb, "OnDisable");
            }
        }
    }
}
