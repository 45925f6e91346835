#if !NETCOREAPP
namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no non-generic <c>Enum.TryParse(Type, string, bool, out object)</c>,
/// which the enum helpers call; newer frameworks ship it. Parses like <c>Enum.Parse</c> (member names,
/// comma-separated flags, numbers) and reports failure instead of throwing.
/// </summary>
internal static class EnumTryParseType
{
    extension(Enum)
    {
        /// <summary>Case-sensitive form of the overload below, as <c>Enum.TryParse(Type, string, out object)</c> on newer frameworks.</summary>
        public static bool TryParse(Type enumType, string? value, out object? result)
            => Enum.TryParse(enumType, value, false, out result);

        public static bool TryParse(Type enumType, string? value, bool ignoreCase, out object? result)
        {
            if (enumType == null)
                throw new ArgumentNullException(nameof(enumType));
            if (!enumType.IsEnum)
                throw new ArgumentException("Type provided must be an Enum.", nameof(enumType));

            result = null;
            if (value == null || value.Trim().Length == 0)
                return false;
            try
            {
                result = Enum.Parse(enumType, value, ignoreCase);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
#endif
