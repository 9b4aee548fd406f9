// Stand-in for Unity's Instantiate (UnityEngine internals): deep clone of a GameObject hierarchy, copying serialized component fields and remapping references into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly StubAssembly = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is null || original._destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?._gameObject;
            if (source is null)
            {
                // Copies field references as they are, so arrays and objects are shared with the
                // original; Unity's Instantiate gives an asset copy its own serialized data.
                Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                copy.Renew();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<(Component from, Component to)> pairs = new List<(Component, Component)>();
            GameObject root = CopyTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach ((Component from, Component to) in pairs)
            {
                CopyFields(from, to, from.GetType(), map, 0);
            }
            Transform t = root._transform;
            Transform s = source._transform;
            if (parent is not null)
            {
                t._parent = parent;
                parent._children.Add(t);
            }
            if (parent is null || worldPositionStays)
            {
                t.position = s.position;
                t.rotation = s.rotation;
                if (parent is not null)
                {
                    Vector3 ls = s.lossyScale;
                    Vector3 ps = parent.lossyScale;
                    t._localScale = new Vector3(ps.x == 0f ? 0f : ls.x / ps.x, ps.y == 0f ? 0f : ls.y / ps.y, ps.z == 0f ? 0f : ls.z / ps.z);
                }
            }
            if (root.activeInHierarchy)
            {
                Lifecycle.ActivationChanged(root, true);
            }
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(src.name, src._transform is RectTransform, src.activeSelf);
            go.tag = src.tag;
            go.layer = src.layer;
            map[src] = go;
            map[src._transform] = go._transform;
            src._transform.CopyLocalTo(go._transform);
            foreach (Component c in src._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component n = Lifecycle.Create(c.GetType());
                n._gameObject = go;
                go._components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (Transform child in src._transform._children)
            {
                GameObject cg = CopyTree(child._gameObject, map, pairs);
                cg._transform._parent = go._transform;
                go._transform._children.Add(cg._transform);
            }
            return go;
        }

        // Copies what Unity would serialize: for project types public or [SerializeField] fields of serializable types;
        // for the stand-ins' own types every field not marked [NonSerialized].
        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t is not null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool stub = t.Assembly == StubAssembly;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsLiteral || (!stub && !IsUnitySerialized(f)))
                    {
                        continue;
                    }
                    object value = f.GetValue(from);
                    if (f.IsInitOnly)
                    {
                        if (value is IList src && f.GetValue(to) is IList dst && !dst.IsFixedSize && !ReferenceEquals(src, dst))
                        {
                            dst.Clear();
                            foreach (object item in src)
                            {
                                dst.Add(CloneValue(item, map, depth));
                            }
                        }
                        continue;
                    }
                    f.SetValue(to, CloneValue(value, map, depth));
                }
            }
        }

        static bool IsUnitySerialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                // Accepts lists of lists and arrays of lists too; Unity's serializer skips fields
                // of such nested collection types.
                return IsSerializableType(t.GetGenericArguments()[0]);
            }
            if (t.IsValueType && t.Namespace == "UnityEngine")
            {
                return true;
            }
            return IsUserSerializable(t);
        }

        static bool IsUserSerializable(Type t)
        {
            return t.IsSerializable && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && !t.Assembly.GetName().Name.StartsWith("System", StringComparison.Ordinal);
        }

        static object CloneValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _:
                    return value;
                case Delegate d:
                    return RemapDelegate(d, map);
                case Array a:
                {
                    Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        copy.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                    }
                    return copy;
                }
            }
            Type t = value.GetType();
            if (t.IsValueType)
            {
                return value;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    copy.Add(CloneValue(item, map, depth));
                }
                return copy;
            }
            if (IsUserSerializable(t) && depth < 10)
            {
                if (map.TryGetValue(value, out object done))
                {
                    return done;
                }
                object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is not null
                    ? Activator.CreateInstance(t, true)
                    : RuntimeHelpers.GetUninitializedObject(t);
                map[value] = copy;
                CopyFields(value, copy, t, map, depth + 1);
                return copy;
            }
            return value;
        }

        static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (Delegate part in d.GetInvocationList())
            {
                Delegate p = part;
                if (part.Target is not null && map.TryGetValue(part.Target, out object target))
                {
                    p = Delegate.CreateDelegate(part.GetType(), target, part.Method, false) ?? part;
                }
                result = Delegate.Combine(result, p);
            }
            return result;
        }
    }
}
