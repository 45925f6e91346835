#if !NETCOREAPP
namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no generic <c>Enum.Parse&lt;TEnum&gt;(string)</c>,
/// which the view configuration table calls; newer frameworks ship it. Parses like <c>Enum.Parse</c>
/// (member names, comma-separated flags, numbers, case-sensitive) and throws as it does.
/// </summary>
internal static class EnumParseGeneric
{
    extension(Enum)
    {
        public static TEnum Parse<TEnum>(string value) where TEnum : struct, Enum
        {
            return (TEnum)Enum.Parse(typeof(TEnum), value);
        }
    }
}
#endif
