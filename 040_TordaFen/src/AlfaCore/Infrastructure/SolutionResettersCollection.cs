/*
 * Turns configured "type,assembly" strings into resetter instances. Each string is split, its type
 * is loaded through the assembly manager, checked against IMetaModelDependentServiceResetter and
 * created through its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuanoLix;

namespace AlfaCore.Infrastructure;
internal class SolutionResettersCollection
{
    /// <summary>
    /// Copies the array so later changes to the caller's array are not seen; null becomes an empty
    /// list, which gives no resetters.
    /// </summary>
    internal SolutionResettersCollection(string[]? configuredResetters) =>
        this._configuredResetters = configuredResetters?.ToArray() ?? Array.Empty<string>();

    /// <summary>
    /// This is an iterator: nothing is parsed, loaded or created until enumeration, so errors
    /// surface then, and each enumeration creates new instances.
    /// </summary>
    internal IEnumerable<IMetaModelDependentServiceResetter> GetResetters(AlfaAssemblyManager asmManager)
    {
        foreach (var item in this._configuredResetters)
        {
            ResetterType resetterType = this.ParseResetterType(item);
            var type = asmManager.GetClass(resetterType.AssemblyName, resetterType.TypeName) ?? throw new AlfaSolutionException(
                Tr.Translate("Type was not found: ") + string.Join(", ", resetterType.TypeName, resetterType.AssemblyName));
            if (!typeof(IMetaModelDependentServiceResetter).IsAssignableFrom(type))
            {
                throw new AlfaSolutionException(string.Format(
                    Tr.Translate("Type {0}, {1} does not implement interface {2}."),
                    resetterType.TypeName,
                    resetterType.AssemblyName,
                    typeof(IMetaModelDependentServiceResetter).FullName));
            }

            var resetter = (IMetaModelDependentServiceResetter?)Activator.CreateInstance(type);
            yield return resetter!;
        }
    }

    /// <summary>
    /// Splits at the last comma, so "A.B.Reset, A.Asm" gives type "A.B.Reset" and assembly "A.Asm";
    /// a missing comma or a blank side throws.
    /// </summary>
    private ResetterType ParseResetterType(string aValue)
    {
        int snIndex = aValue.LastIndexOf(',');
        if (snIndex == -1)
        {
            throw new AlfaSolutionException(Tr.Translate("Invalid resetter description format. Expected 'type-full-name,assembly-name': " + aValue));
        }
        string tStr = aValue.Substring(0, snIndex).Trim();
        if (tStr == string.Empty)
        {
            throw new AlfaSolutionException(Tr.Translate("Type name is absent:" + aValue));
        }
        string sStr = aValue.Substring(snIndex + 1).Trim();
        if (sStr == string.Empty)
        {
            throw new AlfaSolutionException(Tr.Translate("Assembly name is absent:" + aValue));
        }
        return new ResetterType(tStr, sStr);
    }

    private record ResetterType(string TypeName, string AssemblyName);
    private readonly string[] _configuredResetters;
}
