namespace System.Runtime.CompilerServices;

/// <summary>
/// Declared locally because .NET Framework 4.8 does not ship this type; the compiler accepts a
/// matching internal definition to carry nullability metadata.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
internal sealed class NullableAttribute : Attribute
{
    /// <summary>
    /// The nullability annotation values.
    /// </summary>
    public readonly byte[] NullableFlags;

    /// <summary>
    /// Initializes the attribute with a single byte representing the nullability annotation for
    /// an uninstantiated generic or array type..
    /// </summary>
    /// <param name="flag">The flag representing nullability annotation if uninstantiated generic or array type.</param>
    public NullableAttribute(byte flag) => NullableFlags = new byte[] { flag };

    /// <summary>
    /// Initializes the attribute with the list of nullability annotation values corresponding to type metadata
    /// in pre-order fashion (the number of type metadata can be retrieved by invoking "GetTypeReferenceCount" method.)
    /// </summary>
    /// <param name="flags">The nullability annotation values.</param>
    public NullableAttribute(byte[] flags) => NullableFlags = flags;
}
