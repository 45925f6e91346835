/*
 * Maps database table and column names back to metamodel classes and properties during query
 * analysis. Create scans the model source once and keeps only classes that have a table. It builds
 * one lookup from table name to class, ignoring case, and one from class id to class.
 * FindTableName works in the reverse direction by scanning for a class name. FindProperty resolves
 * columns, and the column map for each class is built on first use and then kept, so the helper
 * accumulates state across calls.
 */
using QuanoLix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlfaCore.QuerySemanticAnalysis
{
    internal class TableNamesToClassMappingHelper
    {
        private readonly Dictionary<string, AlfaClass> _tableNamesToClassesMapping;
        private readonly Dictionary<int, AlfaClass> _classIdsToClassesMapping;

        /// <summary>
        /// Cache keyed by class Name with the default case-sensitive comparer. Each entry maps
        /// column TechName to a persistent property and is filled by FindProperty.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, AlfaProperty>> _columnNamesToPropNamesMappingsHash = new Dictionary<string, Dictionary<string, AlfaProperty>>();

        private TableNamesToClassMappingHelper(Dictionary<string, AlfaClass> aTableNamesToClassNamesMapping, Dictionary<int, AlfaClass> classIdsToClassesMapping)
        {
            _tableNamesToClassesMapping = aTableNamesToClassNamesMapping;
            _classIdsToClassesMapping = classIdsToClassesMapping;
        }

        internal static TableNamesToClassMappingHelper Create(AlfaModelSource ms)
        {
            Dictionary<string, AlfaClass> tableNamesToClassesMapping = new Dictionary<string, AlfaClass>(StringComparer.OrdinalIgnoreCase);
            Dictionary<int, AlfaClass> classIdsToClassesMapping = new Dictionary<int, AlfaClass>();
            foreach (AlfaClass alfaClass in ms.Classes.Cast<AlfaClass>().Where(c => c.HasTable))
            {
                // The table key is TechName when it has content, otherwise Name. A later class
                // whose key matches ignoring case, or whose Id repeats, overwrites the earlier
                // entry.
                tableNamesToClassesMapping[(alfaClass.TechName.HasContent() ? alfaClass.TechName : alfaClass.Name)] = alfaClass;
                classIdsToClassesMapping[alfaClass.Id] = alfaClass;
            }
            return new TableNamesToClassMappingHelper(tableNamesToClassesMapping, classIdsToClassesMapping);
        }

        internal AlfaClass FindClass(string tableName)
        {
            if (!this._tableNamesToClassesMapping.TryGetValue(tableName, out var value))
            {
                return null;
            }
            return value;
        }

        internal AlfaClass FindClass(int classId)
        {
            if (!_classIdsToClassesMapping.TryGetValue(classId, out AlfaClass value))
            {
                return null;
            }
            return value;
        }

        internal string FindTableName(string aClassName)
        {
            // Linear scan comparing class Name ignoring case. It returns the table key of the
            // first match, or null when no class matches.
            return (from kvp in (IEnumerable<KeyValuePair<string, AlfaClass>>)this._tableNamesToClassesMapping
                    where aClassName.Equals(kvp.Value.Name, StringComparison.OrdinalIgnoreCase)
                    select kvp.Key).FirstOrDefault();
        }

        internal AlfaProperty FindProperty(AlfaClass aClass, string aTableColumnName)
        {
            // Intrinsic properties are checked first and win over any same-named column of the
            // class.
            AlfaProperty aProp = AlfaClass.GetClassIntrinsicProperty(aTableColumnName);
            if (aProp != null)
            {
                return aProp;
            }
            if (!this._columnNamesToPropNamesMappingsHash.TryGetValue(aClass.Name, out var value))
            {
                // Only persistent properties are indexed. ToDictionary throws if two of them share
                // a TechName ignoring case.
                value = ((System.Collections.IEnumerable)aClass.GlobalProperties).Cast<AlfaProperty>().Where(p => p.IsPersistent).ToDictionary((AlfaProperty p) => p.TechName, StringComparer.OrdinalIgnoreCase);
                this._columnNamesToPropNamesMappingsHash.Add(aClass.Name, value);
            }
            // An unknown column leaves aProp null, so the caller receives null.
            value.TryGetValue(aTableColumnName, out aProp);
            return aProp;
        }
    }
}
