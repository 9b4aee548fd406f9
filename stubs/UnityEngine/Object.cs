// Stand-in for Unity's Object (UnityEngine): names, fake-null after destruction, Instantiate as a deep clone, deferred Destroy, FindObjectOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;

        [NonSerialized] internal bool _destroyed;
        [NonSerialized] int _instanceId = System.Threading.Interlocked.Increment(ref _nextId);
        string _name = "";

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override int GetHashCode()
        {
            return _instanceId;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o is null && other != null)
            {
                return false;
            }
            return Compare(this, o);
        }

        public override string ToString()
        {
            return _destroyed ? "null" : name + " (" + GetType().FullName + ")";
        }

        static bool Compare(Object a, Object b)
        {
            bool aNull = a is null;
            bool bNull = b is null;
            if (aNull && bNull)
            {
                return true;
            }
            if (bNull)
            {
                return a._destroyed;
            }
            if (aNull)
            {
                return b._destroyed;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            return Compare(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !Compare(a, b);
        }

        internal void Renew()
        {
            _instanceId = System.Threading.Interlocked.Increment(ref _nextId);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays);
        }

        /// <summary>Destroys the object at the end of the current frame (after t seconds if given).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored in this stub, which destroys any object;
        /// Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (obj is null || obj._destroyed)
            {
                return;
            }
            EngineLoop.DestroyObjectNow(obj);
        }

        /// <summary>
        /// Empty in this stub, so nothing is kept alive across a scene load, unlike Unity, which
        /// moves the target's root GameObject into a scene that survives loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>(bool includeInactive = false)
        {
            foreach (Component c in EngineLoop.LiveComponents(includeInactive))
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            foreach (Component c in EngineLoop.LiveComponents(includeInactive))
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            return found.ToArray();
        }
    }
}
