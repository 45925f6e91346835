/*
 * Bit flags for diagram objects that combine with bitwise OR. For example, Selectable | Link gives
 * 3, and a mask tests one bit.
 */
#region Using directives

using System;

#endregion Using directives

namespace MibeNor.Model.Response.AlfaControlModels.Diagram
{
    /// <summary>
    /// None is 0, so a value with no bits set has no flags.
    /// </summary>
    [Flags]
    public enum DObjectFlags
    {
        None = 0,
        Selectable = 1,
        Link = 2,
        Semantic = 8,
        Aggregate = 16,
        CanBeGroup = 256,
        Decoration = 512,
        EditableContent = 1024,
        CanSubstitute = 8192,
        CanSemanticDelete = 16384,
        CanSemanticEdit = 32768,
        CanAddSubordinates = 65536,
        Excluded = 131072,
        NonEmptySource = 262144,
        HasNavigationElement = 524288,
        BindingErr = 1048576,
    }
}
