/*
 * Picks how imported instances are applied: Copy, New, Substitue or Merge, numbered 0 to 3.
 */
namespace AlfaCore
{
    using System.Diagnostics.CodeAnalysis;

    using QuanoLix;
    using AlfaCore.ModelSource.ModelSourceServices;

    public enum AlfaInstanceImportMode
    {
        Copy,
        New,
        Substitue,
        Merge
    };
}
