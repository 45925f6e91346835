/*
 * Lets a user edit one table usage entry in a property grid: which table it uses, whether it is
 * read or written, and whether indices are rebuilt afterwards. The constructor decides which rows
 * are enabled, builds the list of selectable table names from the model's classes, and shows the
 * rebuild option only for write usage. ChangeMember normalizes and checks a new table name. After
 * the base change it clears the rebuild flag for read usage, marks the entry as manual and locks
 * the table name. The collection overrides supply the drop-down values for the name and mode rows.
 */
using System;
using System.ComponentModel;
using System.Linq;
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using PrideRen;
#pragma warning disable CS8618
namespace ZendeLin
{
    [AlfaClass("AlfaDesignTemplate")]
    public class TableUsageDesignTemplate
    {
        [AlfaDMember("Table Name", nameof(DatabaseTableUsageEntry.TableName), EditInExpand = ExpandEditModes.All,
            HasConverter = true)]
        public string name;

        [AlfaDMember("Usage Mode", nameof(DatabaseTableUsageEntry.UsageModeDesignTime), EditInExpand = ExpandEditModes.All,
            HasConverter = true, Description = "")]
        public string mode;

        [AlfaDMember("Manual", nameof(DatabaseTableUsageEntry.IsManualEntry), IsReadOnly = true, Description = "")]
        public bool bManual;

        [AlfaDMember("Rebuild Indices on Completion", nameof(DatabaseTableUsageEntry.RebuildIndicesAfterUsage), EditInExpand = ExpandEditModes.All)]
        public bool rebuildIndices;
    }

    public class TableUsageDesignDescriptor : AlfaObjDescriptor
    {
        private readonly DatabaseTablesUsage _tableUsage;

        /// <summary>
        /// Fixed choice list for the usage mode, shared by all instances: only Read and Write.
        /// </summary>
        static readonly StandardValuesCollection _allowedUsageModes = new StandardValuesCollection(
            new[] { DatabaseTableUsageEntry.TableUsageMode.Read.ToString(),
                DatabaseTableUsageEntry.TableUsageMode.Write.ToString() });

        readonly StandardValuesCollection _tableNames;
        readonly DatabaseTableUsageOrderingProvider _orderingProvider;

        public TableUsageDesignDescriptor(IAlfaPropertyGrid aGrid,
            DatabaseTableUsageEntry aDef,
            DatabaseTablesUsage aTableUsage,
            bool bReadOnly,
            bool bOnlyPubliclyVisible,
            bool bSupportRebuildIndicies = true)
            : base(aGrid, aDef, "Table Usage Definition",
                  "ZendeLin.TableUsageDesignTemplate,ZendeLin")
        {
            this._tableUsage = aTableUsage;

            // The mode and rebuild rows stay editable unless the grid is read-only, and an entry
            // whose table name is still editable re-enables them even then; the rebuild row also
            // needs bSupportRebuildIndicies.
            this.SetMemberEnabled(nameof(DatabaseTableUsageEntry.UsageModeDesignTime), !bReadOnly || this.entry.TableNameEditable);
            this.SetMemberEnabled(nameof(DatabaseTableUsageEntry.RebuildIndicesAfterUsage), (!bReadOnly || this.entry.TableNameEditable)&& bSupportRebuildIndicies);
            this.SetMemberEnabled(nameof(DatabaseTableUsageEntry.TableName), this.entry.TableNameEditable);

            // Only classes with a table are offered, and hidden classes are dropped when
            // bOnlyPubliclyVisible is set; the names are sorted ignoring case, so "orders" comes
            // before "Products".
            var _tableNames = this.ms.Classes.Cast<AlfaClass>().Where(c => c.HasTable && (!bOnlyPubliclyVisible || c.Visibility != Visibility.Hidden)).Select(c => c.TechName)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            var _tableNameAlfaValues = _tableNames;

            this._tableNames = new StandardValuesCollection(_tableNameAlfaValues);

            _orderingProvider = new DatabaseTableUsageOrderingProvider(this.ms);

            SetVisibility();
            grid.Refresh();
        }

        DatabaseTableUsageEntry entry => (DatabaseTableUsageEntry)baseObject;

        /// <summary>
        /// Rebuild Indices is visible only while the entry is used for writing.
        /// </summary>
        private void SetVisibility()
        {
            this.SetMemberVisible(nameof(DatabaseTableUsageEntry.RebuildIndicesAfterUsage),
                 this.entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write);
        }
        
        public override bool ChangeMember(AlfaMemberDescriptor md, object aVal)
        {
            if (md.Name == nameof(DatabaseTableUsageEntry.TableName))
            {
                // The name is trimmed first, so "  Orders " is checked and stored as "Orders"; a
                // blank value is rejected.
                string _tmp = ((string)aVal).Trim();
                if (string.IsNullOrWhiteSpace(_tmp))
                {
                    // ReSharper disable once LocalizableElement
                    throw new AlfaSolutionException(Tr.Translate("Table Name cannot be empty or blank"));
                }
                // Duplicate detection uses the canonic name from the ordering provider and ignores
                // case, but the error message quotes the value as typed.
                _tmp = _orderingProvider.GetCanonicTableName(_tmp);
                if (this._tableUsage.Any(e => string.Equals(e.TableName, _tmp, StringComparison.OrdinalIgnoreCase)))
                {
                    // ReSharper disable once LocalizableElement
                    throw new AlfaSolutionException(string.Format(Tr.Translate(@"Usage entry for table '{0}' already exists."), aVal));
                }

                aVal = _tmp;
            }

            var _changed = base.ChangeMember(md, aVal);

            if (_changed)
            {
                if (md.Name == nameof(DatabaseTableUsageEntry.UsageModeDesignTime))
                {
                    // Switching to Read clears the rebuild flag, so the flag is not left set while
                    // its row is hidden.
                    if (this.entry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Read)
                    {
                        this.entry.RebuildIndicesAfterUsage = false;
                    }

                    SetVisibility();
                }

                // Any change other than to the rebuild flag marks the entry as manually created.
                if (md.Name != nameof(DatabaseTableUsageEntry.RebuildIndicesAfterUsage) && !this.entry.IsManualEntry)
                {
                    this.entry.IsManualEntry = true;
                }

                if (md.Name == nameof(DatabaseTableUsageEntry.TableName))
                {
                    // Once a name has been accepted, it can no longer be edited in this entry.
                    this.entry.TableNameEditable = false;
                }

                this.grid.Refresh();
            }

            return _changed;
        }

        public override bool HasMemberCollection(AlfaMemberDescriptor md)
        {
            return (md.Name == nameof(DatabaseTableUsageEntry.TableName)) ||
                (md.Name == nameof(DatabaseTableUsageEntry.UsageModeDesignTime))
                || base.HasMemberCollection(md);
        }

        public override bool IsMemberCollectionExclusive(AlfaMemberDescriptor md)
        {
            // Parsed as mode || (not name && base): the mode must come from its list, the table
            // name list still allows free text, and all other rows follow the base class.
            return (md.Name == nameof(DatabaseTableUsageEntry.UsageModeDesignTime)) ||
                ((md.Name != nameof(DatabaseTableUsageEntry.TableName)))
                && base.IsMemberCollectionExclusive(md);
        }

        public override StandardValuesCollection? GetMemberCollection(AlfaMemberDescriptor md)
        {
            if (md.Name == nameof(DatabaseTableUsageEntry.UsageModeDesignTime))
            {
                return _allowedUsageModes;
            }

            if (md.Name == nameof(DatabaseTableUsageEntry.TableName))
            {
                return this._tableNames;
            }
            return base.GetMemberCollection(md);
        }
    }
}
