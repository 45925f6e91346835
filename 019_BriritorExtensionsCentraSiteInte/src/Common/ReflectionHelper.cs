/*
 * Looks up a value by property name anywhere in an object graph through reflection. The public
 * entry point starts a depth-first search with an empty visited list. The private overload checks
 * the object's own properties first, then recurses into reference-typed property values and into
 * the first element of List properties. The visited list is shared by the whole search, so cycles
 * end and an object reachable by two paths is searched once.
 */
using Briritor.Extensions.CentraSiteInterface.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Briritor.Extensions.CentraSiteInterface.Common
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// A null instance throws, because the overload calls GetType on it.
        /// </summary>
        public static object GetPropValue(this object instance, string propname)
        {
            return GetPropValue(instance, propname, new List<object>());
        }

        private static object GetPropValue(object instance, string propname, List<object> visited)
        {
            // Uses reference equality, so distinct but equal objects are still searched; a repeat
            // visit returns null, and the caller moves on to its next property.
            if (visited.Any(v => ReferenceEquals(v, instance)))
                return null;
            visited.Add(instance);

            var type = instance.GetType();
            var prop = type.GetProperties().
                Where(p => p.Name.Equals(propname, StringComparison.OrdinalIgnoreCase)).
                Select(p => p).FirstOrDefault();

            
            // A direct match returns even when its value is null. The caller treats that null as
            // no match and keeps looking, so a null Name on one child does not stop a later
            // child's Name from being found.
            if (prop != null)
                return prop.GetValue(instance, null);


            foreach (var p in type.GetProperties())
            {

                if (p.GetIndexParameters().Length > 0)
                    continue;

                var value = p.GetValue(instance, null);

                // Strings, primitives, other value types (a DateTime's Date is a DateTime again)
                // and null values are skipped; indexers need arguments and are skipped too.
                if (p.PropertyType.FullName == "System.String" || p.PropertyType.IsPrimitive || p.PropertyType.IsValueType || value == null)
                    continue;
                else
                {
                    if (p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>)) )
                    {
                        var list = value as System.Collections.IList;

                        // Only the first element is searched; later items are never inspected.
                        if (list != null && list.Count > 0 && list[0] != null && list[0].GetType().FullName != "System.String" && !list[0].GetType().IsPrimitive)
                        {

                            var result = GetPropValue(list[0], propname, visited);
                            if (result != null)
                                return result;

                        }
                    }
                    else
                    {
                        var result = GetPropValue(value, propname, visited);
                        if (result != null)
                            return result;
                    }
                }
            }

            // An exact type check, so subclasses are not covered; any name with no match yields
            // the Attribute's first non-blank value entry.
            if(type == typeof(Data.Attribute))
            {
                var attr = (Data.Attribute)instance;
                if(attr.value.Count > 0 && !string.IsNullOrWhiteSpace(attr.value[0]))
                    return attr.value[0];
            }
            
                
            return null;
        }
    }
}
