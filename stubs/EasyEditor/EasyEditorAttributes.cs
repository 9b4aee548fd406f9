// Stand-in for EasyEditor's inspector-layout attributes: compile-only markers, nothing reads them.
using System;

namespace EasyEditor
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class InspectorAttribute : Attribute
    {
        public string group;
        public int order;
        public bool foldable;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class VisibilityAttribute : Attribute
    {
        public string id;
        public object value;

        public VisibilityAttribute(string id, object value)
        {
            this.id = id;
            this.value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class BeginHorizontalAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public class EndHorizontalAttribute : Attribute
    {
    }
}
