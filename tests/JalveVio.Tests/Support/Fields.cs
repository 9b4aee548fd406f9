/*
 * Reflection helpers that reach fields by name whatever their access, plus a helper that makes a
 * parented GameObject. Set and Get walk from the runtime type up through its base types, because
 * GetField with these flags does not return private fields declared on a base type.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace JalveVio.Tests
{
    /// <summary>Scene references set and read as a layout holds them, and plain child objects.</summary>
    static class Fields
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Sets the field (or, failing that, the property declared) of that name on the type or a base type.</summary>
        public static void Set(object target, string name, object value)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, All);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
                // At each level the field is tried first; DeclaredOnly then matches a property
                // only on the type that declares it.
                PropertyInfo property = t.GetProperty(name, All | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    property.SetValue(target, value);
                    return;
                }
            }
            // The walk ends at a null base type with nothing found, so the name is missing
            // anywhere in the hierarchy.
            throw new MissingMemberException(target.GetType().Name, name);
        }

        /// <summary>
        /// Only fields are read here; a property with that name is not found and ends in
        /// MissingMemberException.
        /// </summary>
        public static T Get<T>(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, All);
                if (field != null)
                {
                    return (T)field.GetValue(target);
                }
            }
            throw new MissingMemberException(target.GetType().Name, name);
        }

        public static GameObject Child(GameObject parent, string name, bool rect = false)
        {
            GameObject child = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            // SetParent with false keeps the child's local position, rotation and scale as
            // created.
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
