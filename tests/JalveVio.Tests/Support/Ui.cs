/*
 * Make creates the object inactive, adds T, fills its references with Fill, and only then
 * activates it, so the component wakes with its references set. Fill walks the declared fields of
 * each type below MonoBehaviour: it makes a child for a GameObject field, an empty list for a null
 * List<GameObject>, reuses the nearest enclosing component of a matching type, and otherwise adds
 * the field's concrete type on a new child and fills that child in turn. The depth starts at six
 * and goes down by one with each nested child.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace JalveVio.Tests
{
    /// <summary>
    /// A menu piece as a layout would hold it: each unset serialized scene reference points at the
    /// enclosing piece of that type, or else at a plain child holding that component (a few levels
    /// deep), and an unset object list is empty; then the piece is activated.
    /// </summary>
    static class Ui
    {
        public static T Make<T>(Transform parent = null) where T : Component
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.SetActive(false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            T made = go.AddComponent<T>();
            Fill(made, 6);
            go.SetActive(true);
            return made;
        }

        static void Fill(Component c, int depth)
        {
            if (depth == 0)
            {
                return;
            }
            // The walk stops at MonoBehaviour, so the engine's own base class fields are never
            // touched.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields without SerializeField are skipped, and so are references
                    // already set; the Unity Object comparison also treats a destroyed object as
                    // unset.
                    if ((!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) || f.GetValue(c) as UnityEngine.Object != null)
                    {
                        continue;
                    }
                    if (f.FieldType == typeof(GameObject))
                    {
                        f.SetValue(c, Fields.Child(c.gameObject, f.Name));
                    }
                    else if (f.FieldType == typeof(List<GameObject>) && f.GetValue(c) == null)
                    {
                        f.SetValue(c, new List<GameObject>());
                    }
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && Enclosing(c, f.FieldType) is Component enclosing)
                    {
                        // An enclosing component is preferred over a new child, so a nested piece
                        // points back to the piece that holds it.
                        f.SetValue(c, enclosing);
                    }
                    else if (typeof(Component).IsAssignableFrom(f.FieldType) && Concrete(f.FieldType) is Type type)
                    {
                        GameObject child = Fields.Child(c.gameObject, f.Name);
                        // A Transform cannot be added as a component, so the child's own transform
                        // is used instead.
                        Component added = type == typeof(Transform) ? child.transform : child.AddComponent(type);
                        f.SetValue(c, added);
                        // Each nested child is filled with one less depth; a component made at
                        // depth 1 gets Fill with 0 and is left unfilled.
                        Fill(added, depth - 1);
                    }
                }
            }
        }

        static Component Enclosing(Component c, Type type)
        {
            for (Transform t = c.transform.parent; t != null; t = t.parent)
            {
                // The second null check uses Unity equality, so a destroyed component found on a
                // parent is not returned.
                if (t.gameObject.GetComponent(type) is Component found && found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static Type Concrete(Type type)
        {
            // An abstract type is replaced by the first non-abstract subtype that GetTypes lists
            // in the same assembly; when none exists the result is null and the field stays unset.
            return type.IsAbstract ? Array.Find(type.Assembly.GetTypes(), t => !t.IsAbstract && type.IsAssignableFrom(t)) : type;
        }
    }
}
