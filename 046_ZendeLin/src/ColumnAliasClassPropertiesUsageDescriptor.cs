/*
 * Defines the property-grid template for a column alias usage entry and a descriptor that edits
 * it, keeping each alias unique within its collection. The template binds its rows to the entry's
 * ColumnAlias and IsManual members. The descriptor takes a snapshot of the other entries' aliases
 * when it is constructed and checks every new alias value against that snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using QuanoLix;
using AlfaCore;
using static AlfaCore.AlfaReportClassPropertiesUsageInfo;
using PrideRen;
namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class ColumnAliasClassPropertiesUsageDesignTemplate
    {
        [AlfaDMember("Column Alias", nameof(ColumnAlias), EditInExpand = ExpandEditModes.All,
            RescanAfterChange = true, Description = "")]
        public string ColumnAlias;

        [AlfaDMember("Is Manually Created", nameof(IsManual), EditInExpand = ExpandEditModes.ReadOnly,
            IsReadOnly = true, Description = "")]
        public bool IsManual;
    }

    #region Descriptors
    public class ColumnAliasClassPropertiesUsageDescriptor : AlfaObjDescriptor
    {
        /// <summary>
        /// Aliases of every other entry in the collection, compared case-insensitively; the set is
        /// filled once in the constructor and is not refreshed afterwards.
        /// </summary>
        readonly HashSet<string> _otherAliasesNames;

        public ColumnAliasClassPropertiesUsageDescriptor(IAlfaPropertyGrid aGrid,
            ColumnAliasPropertiesUsageInfo aDef,
            ColumnAliasPropertiesUsageCollection anAll)
            : base(aGrid, aDef, "Column Alias Properties Usage Definition",
                  "ZendeLin.ColumnAliasClassPropertiesUsageDesignTemplate,ZendeLin")
        {
            var theOtherAliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Skips the edited entry by reference, so keeping its current alias is not a
            // duplicate; with aliases A, b and C and entry b being edited, the set is {A, C}, and
            // entering "c" is then rejected.
            foreach(var pi in anAll.Where(p=>p!=aDef))
            {
                theOtherAliases.Add(pi.ColumnAlias);
            }

            _otherAliasesNames = theOtherAliases;

            // Only a manually created entry gets an editable alias.
            this.SetMemberEditable(nameof(ColumnAliasPropertiesUsageInfo.ColumnAlias), aDef.IsManual);
        }

        public override void ValidateMember(AlfaMemberDescriptor md, object aVal)
        {
            switch (md.Name)
            {
                case (nameof(ColumnAliasPropertiesUsageInfo.ColumnAlias)):
                    {
                        var theAliasName = ((string?)aVal)!;

                        // The check ignores case, so "Amount" collides with an existing "AMOUNT".
                        if (_otherAliasesNames.Contains(theAliasName))
                        {
                            // ReSharper disable once LocalizableElement
                            throw new AlfaSolutionException(Tr.Translate("Duplicate alias name."));
                        }
                    }
                    break;

                // Members other than the alias use the base validation.
                default:
                    base.ValidateMember(md, aVal);
                    break;
            }
        }
    }
    #endregion
}
