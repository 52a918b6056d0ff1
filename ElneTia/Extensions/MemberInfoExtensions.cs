/*
 * Reads and writes members through reflection whether they are fields or properties, and fetches
 * typed custom attributes.
 */
using System;
using System.Reflection;

namespace ElneTia.Extensions
{
    public static class MemberInfoExtensions
    {
        /// <summary>
        /// Returns null for any member that is neither a field nor a property, so a null result
        /// does not tell that case apart from a null value.
        /// </summary>
        public static object DoGetValue(this MemberInfo item, object @object, object[] index = null)
        {
            var field = item as FieldInfo;
            if (null != field) return field.GetValue(@object);

            var property = item as PropertyInfo;
            if (null != property) return property.GetValue(@object, index);

            return null;
        }

        public static void DoSetValue(this MemberInfo item, object @object, object value, object[] index = null)
        {
            var field = item as FieldInfo;
            if (null != field)
            {
                field.SetValue(@object, value);
            }
            else
            {
                var property = item as PropertyInfo;
                if (null != property)
                {
                    // For Nullable<U> properties, a non-null value is converted to U first, so an
                    // int 5 assigned to a decimal? property becomes 5m. A value for any other
                    // property type is passed through unchanged.
                    var type = Nullable.GetUnderlyingType(property.PropertyType);
                    if (value != null && type != null)
                    {
                        value = Convert.ChangeType(value, type);
                    }
                    property.SetValue(@object, value, index);
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// inherit controls whether ancestors of the member are searched as well.
        /// </summary>
        public static TAttribute[] GetCustomAttributes<TAttribute>(this MemberInfo item, bool inherit = false) where TAttribute : Attribute
        {
            return (TAttribute[]) item.GetCustomAttributes(typeof(TAttribute), inherit);
        }
    }
}
