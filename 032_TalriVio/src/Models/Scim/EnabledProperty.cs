/*
 * Holds one property setting as plain settable values: the two strings start empty, Type starts as
 * STANDARD, and both optional values start null.
 */
using System;

namespace TalriVio.Models.Scim
{
    public class EnabledProperty
    {
        public string Property { get; set; } = "";
        public string BriritorColumn { get; set; } = "";
        public PropertyType Type { get; set; } = PropertyType.STANDARD;
        public string? CompareTo { get; set; } = null;
        public string? ReplaceWithValue { get; set; } = null;
    }
}
