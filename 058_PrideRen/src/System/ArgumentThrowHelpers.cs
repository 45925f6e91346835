#if !NETCOREAPP
namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 lacks the static argument checks of the exception
/// types (ArgumentNullException.ThrowIfNull ...), which newer frameworks ship; they throw the same
/// exceptions (without the argument name, which net48 cannot supply by itself).
/// </summary>
internal static class ArgumentThrowHelpers
{
    extension(ArgumentNullException)
    {
        public static void ThrowIfNull(object argument, string paramName = null)
        {
            if (argument is null)
                throw new ArgumentNullException(paramName);
        }
    }

    extension(ArgumentException)
    {
        public static void ThrowIfNullOrEmpty(string argument, string paramName = null)
        {
            ArgumentNullException.ThrowIfNull(argument, paramName);
            if (argument.Length == 0)
                throw new ArgumentException("The value cannot be an empty string.", paramName);
        }

        public static void ThrowIfNullOrWhiteSpace(string argument, string paramName = null)
        {
            ArgumentNullException.ThrowIfNull(argument, paramName);
            if (string.IsNullOrWhiteSpace(argument))
                throw new ArgumentException("The value cannot be an empty string or composed entirely of whitespace.", paramName);
        }
    }

    extension(ArgumentOutOfRangeException)
    {
        public static void ThrowIfLessThanOrEqual<T>(T value, T other, string paramName = null) where T : IComparable<T>
        {
            if (value.CompareTo(other) <= 0)
                throw new ArgumentOutOfRangeException(paramName, value, $"The value must be greater than {other}.");
        }
    }
}
#endif
