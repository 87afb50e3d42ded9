// Stand-in for PropertyTools.DataAnnotations: the property-grid attributes on the connection configs.
using System;

namespace PropertyTools.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CategoryAttribute : Attribute
    {
        public string Category { get; }

        public CategoryAttribute(string category) { Category = category; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayNameAttribute : Attribute
    {
        public string DisplayName { get; }

        public DisplayNameAttribute(string displayName) { DisplayName = displayName; }
    }
}
