/*
 * Returns an assembly's file version attribute value, falling back to its assembly-name version
 * when that attribute is missing, duplicated or cannot be read.
 */
using System;
using System.Linq;
using System.Reflection;

namespace QuanoLix.Utilities
{
    public static class SystemExtensions
    {
        public static string GetProductVersion(this Assembly msAsm)
        {
            var version = msAsm.GetName().Version.ToString();
            try
            {
                version = ((AssemblyFileVersionAttribute)msAsm.GetCustomAttributes(
                    typeof(AssemblyFileVersionAttribute), true).Single()).Version;
            }
            catch
            { }
            return version;
        }
    }
}
