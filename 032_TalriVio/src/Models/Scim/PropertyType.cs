using System.Text.Json.Serialization;

namespace TalriVio.Models.Scim;

/// <summary>
/// Order fixes the underlying values: String is 0 and Reference is 3.
/// </summary>
public enum PropertyType
{
    String,
    Boolean,
    DateTime,
    Reference,
    /// <summary>
    /// The SCIM service's value for a property whose type name it cannot read: not mapped.
    /// </summary>
    NoMapping
}
