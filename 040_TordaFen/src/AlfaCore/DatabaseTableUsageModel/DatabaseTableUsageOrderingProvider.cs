using System;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.DatabaseTableUsageModel
{
    /// <summary>
    /// Puts the table usage entries of a scheme, an event or a report in the order the designers
    /// show them, and gives table names in the spelling of the model: a name that names the
    /// table or the technical name of a class of the model source (case-insensitively) is given
    /// as that class's technical name, the name the table pickers offer.
    /// </summary>
    public class DatabaseTableUsageOrderingProvider
    {
        private readonly AlfaModelSource ms;

        public DatabaseTableUsageOrderingProvider(AlfaModelSource aMS)
        {
            ms = aMS;
        }

        /// <summary>
        /// The model's spelling of a table name; a name no class has is given back as it is.
        /// </summary>
        public string GetCanonicTableName(string aTableName)
        {
            if (string.IsNullOrWhiteSpace(aTableName) || ms == null)
            {
                return aTableName;
            }
            string name = aTableName.Trim();
            foreach (AlfaClass aClass in ms.Classes)
            {
                if (string.Equals(aClass.TechName, name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(aClass.DBTableName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return aClass.TechName;
                }
            }
            return name;
        }

        /// <summary>
        /// The entries with a table name, sorted by table name (case-insensitively), the written
        /// tables of one name before the read ones.
        /// </summary>
        public List<DatabaseTableUsageEntry> GetOrderedTableUsageEntries(DatabaseTablesUsage aUsage)
        {
            if (aUsage == null)
            {
                return new List<DatabaseTableUsageEntry>();
            }
            return aUsage.WriteOrReadEntries
                .OrderBy(e => e.TableName, StringComparer.OrdinalIgnoreCase)
                .ThenBy(e => e.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write ? 0 : 1)
                .ToList();
        }
    }
}
