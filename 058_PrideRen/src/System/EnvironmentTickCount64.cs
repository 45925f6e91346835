#if !NETCOREAPP
namespace System;

using System.Diagnostics;

/// <summary>
/// Declared locally because .NET Framework 4.8 has no <c>Environment.TickCount64</c>, which the
/// core reads; newer frameworks ship it. Milliseconds since the system started, from the
/// high-resolution timer, so it does not wrap after 24.9 days like TickCount.
/// </summary>
internal static class EnvironmentTickCount64
{
    extension(Environment)
    {
        public static long TickCount64 => Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
    }
}
#endif
