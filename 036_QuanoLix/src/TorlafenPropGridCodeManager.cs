/*
 * Resolves a class by name through reflection. It lists the public methods and fields carrying
 * AlfaDMethodAttribute or AlfaDMemberAttribute and reads those attributes back. The lookups that
 * take a class name catch every exception, write it to the console, and return null or an empty
 * string instead.
 */
using System;
using System.Reflection;

namespace QuanoLix
{
    /// <summary>
    /// Summary description for TorlafenPropGridCodeManager.
    /// </summary>
    public class AlfaPropGridCodeManager
    {

        /// <summary>
        /// Returns only the public methods of the type that carry TorlafenDMethodAttribute, in
        /// reflection order, or null when none do or the type cannot be loaded.
        /// </summary>
        public static MethodInfo[] GetTemplateMethods(string aClassName)
        {
            try
            {
                // Setting throwOnError means an unknown name throws TypeLoadException into the
                // catch rather than returning null. Setting ignoreCase means the name's casing
                // does not matter. Types outside the calling assembly and the core library need an
                // assembly-qualified name.
                Type t = Type.GetType(aClassName, true, true);
                if (t == null) return null;

                // Returns public instance and static methods, including inherited ones. Attributes
                // are searched with inherit set to true.
                MethodInfo[] mi = t.GetMethods();
                if (mi == null) return null;

                int cnt = 0;
                for (int i = 0; i < mi.Length; i++)
                {
                    object[] inf = mi[i].GetCustomAttributes(typeof(AlfaDMethodAttribute), true);
                    if (inf != null && inf.Length > 0)
                        cnt++;
                }

                // Returns null rather than an empty array when no method is marked.
                if (cnt == 0) return null;

                MethodInfo[] ret = new MethodInfo[cnt];

                // The second pass repeats the same test, so j ends exactly at cnt and every slot
                // is filled.
                int j = 0;
                for (int i = 0; i < mi.Length; i++)
                {
                    MethodInfo m = mi[i];
                    object[] inf = m.GetCustomAttributes(typeof(AlfaDMethodAttribute), true);
                    if (inf != null && inf.Length > 0)
                        ret[j++] = m;
                }
                return ret;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        public static MethodInfo GetMethodInfo(string aClassName, string aMethodName)
        {
            try
            {
                Type t = Type.GetType(aClassName, true, true);
                if (t == null) return null;

                MethodInfo[] mi = t.GetMethods();
                if (mi == null) return null;

                for (int i = 0; i < mi.Length; i++)
                {
                    MethodInfo m = mi[i];
                    // Compares names by exact, case-sensitive match and returns the first method
                    // reflection lists under that name. With overloads, which one is returned
                    // depends on that order.
                    if (aMethodName == m.Name) return m;
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Same two-pass scheme as GetTemplateMethods, but over public fields marked with
        /// TorlafenDMemberAttribute; properties are not searched.
        /// </summary>
        public static FieldInfo[] GetTemplateMembers(string aClassName)
        {

            try
            {
                Type t = Type.GetType(aClassName, true, true);
                if (t == null) return null;

                // Only public fields are listed; properties and non-public fields are never
                // returned.
                FieldInfo[] mi = t.GetFields();
                if (mi == null) return null;

                int cnt = 0;
                for (int i = 0; i < mi.Length; i++)
                {
                    object[] inf = mi[i].GetCustomAttributes(typeof(AlfaDMemberAttribute), true);
                    if (inf != null && inf.Length > 0)
                        cnt++;
                }

                if (cnt == 0) return null;

                FieldInfo[] ret = new FieldInfo[cnt];

                int j = 0;
                for (int i = 0; i < mi.Length; i++)
                {
                    FieldInfo m = mi[i];
                    object[] inf = m.GetCustomAttributes(typeof(AlfaDMemberAttribute), true);
                    if (inf != null && inf.Length > 0)
                        ret[j++] = m;
                }
                return ret;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        public static string GetTemplateClassName(string aClassName)
        {
            try
            {
                Type t = Type.GetType(aClassName, true, true);
                if (t == null) return "";

                // Name drops the namespace: "QuanoLix.AlfaPropGridCodeManager" gives
                // "AlfaPropGridCodeManager".
                return t.Name;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return "";
            }
        }

        public static AlfaDMemberAttribute GetMemberAttribute(FieldInfo mi)
        {

            // AttributeUsage does not set AllowMultiple, so a member carries at most one instance,
            // and inf[0] is that instance. There is no try block here, so a null argument throws
            // to the caller.
            object[] inf = mi.GetCustomAttributes(typeof(AlfaDMemberAttribute), true);
            if (inf != null && inf.Length > 0)
                return (AlfaDMemberAttribute)inf[0];
            return null;
        }

        public static AlfaDMethodAttribute GetMethodAttribute(MethodInfo mi)
        {

            object[] inf = mi.GetCustomAttributes(typeof(AlfaDMethodAttribute), true);
            if (inf != null && inf.Length > 0)
                return (AlfaDMethodAttribute)inf[0];
            return null;
        }

    }
}
