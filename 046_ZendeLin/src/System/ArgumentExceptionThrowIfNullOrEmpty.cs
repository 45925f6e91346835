#if !NETCOREAPP
namespace System;

/// <summary>
/// Declared locally because .NET Framework 4.8 lacks <c>ArgumentException.ThrowIfNullOrEmpty</c>,
/// which the calculated-property SQL validator calls; newer frameworks ship it. It throws the same
/// exceptions (without the argument name, which net48 cannot supply by itself).
/// </summary>
internal static class ArgumentExceptionThrowIfNullOrEmpty
{
    extension(ArgumentException)
    {
        public static void ThrowIfNullOrEmpty(string argument, string paramName = null)
        {
            if (argument is null)
                throw new ArgumentNullException(paramName);
            if (argument.Length == 0)
                throw new ArgumentException("The value cannot be an empty string.", paramName);
        }
    }
}
#endif
