#if !NETCOREAPP
namespace System.Reflection;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Type.GetMethod(string, BindingFlags, Type[])</c>,
/// which the core calls; newer frameworks ship it. Hands on to the overload with the default binder.
/// </summary>
internal static class TypeGetMethodBindingFlagsTypes
{
    public static MethodInfo GetMethod(this Type type, string name, BindingFlags bindingAttr, Type[] types)
    {
        return type.GetMethod(name, bindingAttr, null, types, null);
    }
}
#endif
