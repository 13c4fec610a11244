using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ZViewer.ui
{
    /// <summary>
    /// Tagging an object's property with this will treat that
    /// property like a content from the perspective of the
    /// UI.
    /// </summary>
    public class UIPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Tagging a class as being UIContent means it will be visible
    /// as content on the UI.  In addition, it will cause all of its
    /// UIProperties to be visible as well.
    /// </summary>
    public class UIContentAttribute : Attribute
    {
    }

    /// <summary>
    /// Tagging a class as being a UIContentList means that all of its
    /// items will be displayed as content on the UI.
    /// </summary>

    public class UIContentListAttribute : Attribute
    {
    }

    /// <summary>
    /// Tagging an object's property or field with this will treat the
    /// object's content as child content on the UI.
    /// </summary>
    public class UIChildContentAttribute : Attribute
    {
        public UIChildContentAttribute(string name)
        {
            _name = name;
        }

        public string name
        {
            get { return _name; }
        }

        private string _name;
    }

    /// <summary>
    /// Reflection helpers for the UI attributes; inherited attributes are included.
    /// </summary>
    public static class AttributeHelpers
    {
        public static IEnumerable<PropertyInfo> getPropertiesWithAttribute<A>(this Type type)
            where A : Attribute
        {
            // Properties with the attribute applied more than once are yielded once per instance.
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
            {
                foreach (A attr in prop.getAttributes<A>())
                {
                    yield return prop;
                }
            }
        }

        public static IEnumerable<A> getAttributes<A>(this PropertyInfo prop)
            where A : Attribute
        {
            foreach (object attr in Attribute.GetCustomAttributes(prop, typeof(A), true))
            {
                yield return (A)attr;
            }
        }

        /// <summary>
        /// Returns the first matching attribute, or null if none.
        /// </summary>
        public static A getAttribute<A>(this PropertyInfo prop)
            where A : Attribute
        {
            foreach (A attr in prop.getAttributes<A>())
            {
                return attr;
            }
            return null;
        }
    }
}
