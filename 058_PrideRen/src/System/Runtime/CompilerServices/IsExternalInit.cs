#if !NET5_0_OR_GREATER
namespace System.Runtime.CompilerServices;

/// <summary>
/// Declared locally because .NET Framework 4.8 does not ship this type; the compiler needs it to
/// emit init-only setters (<c>{ get; init; }</c>) and record types. Newer frameworks ship it
/// themselves, so it is only declared for the older one.
/// </summary>
internal static class IsExternalInit
{
}
#endif
