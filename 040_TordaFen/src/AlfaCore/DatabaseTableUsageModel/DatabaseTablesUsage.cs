using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QuanoLix;

namespace AlfaCore.DatabaseTableUsageModel
{
    /// <summary>
    /// The database tables used by a scheme, an event or a report. A table is listed once (names
    /// compare case-insensitively); adding it again merges the usage: writing wins over reading,
    /// an index rebuild request and the manual flag are kept.
    /// </summary>
    public class DatabaseTablesUsage : IAlfaXmlSerializable, IEnumerable<DatabaseTableUsageEntry>
    {
        public const string XMLTAG = "DatabaseTablesUsage";

        public string XmlElementTag => XMLTAG;

        private static readonly char[] TableListSeparators = new[] { ',', ';', '\r', '\n' };

        private readonly List<DatabaseTableUsageEntry> entries = new List<DatabaseTableUsageEntry>();

        public bool IsEmpty => entries.Count == 0;

        /// <summary>
        /// The entries with a table name.
        /// </summary>
        public IEnumerable<DatabaseTableUsageEntry> WriteOrReadEntries => entries.Where(e => !string.IsNullOrWhiteSpace(e.TableName));

        public void Clear()
        {
            entries.Clear();
        }

        public void Add(DatabaseTableUsageEntry anEntry)
        {
            if (anEntry == null || string.IsNullOrWhiteSpace(anEntry.TableName))
            {
                return;
            }
            DatabaseTableUsageEntry existing = entries.Find(e => string.Equals(e.TableName, anEntry.TableName, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
            {
                entries.Add(new DatabaseTableUsageEntry
                {
                    TableName = anEntry.TableName.Trim(),
                    UsageMode = anEntry.UsageMode,
                    IsManualEntry = anEntry.IsManualEntry,
                    RebuildIndicesAfterUsage = anEntry.RebuildIndicesAfterUsage
                });
                return;
            }
            if (anEntry.UsageMode == DatabaseTableUsageEntry.TableUsageMode.Write)
            {
                existing.UsageMode = DatabaseTableUsageEntry.TableUsageMode.Write;
            }
            existing.RebuildIndicesAfterUsage |= anEntry.RebuildIndicesAfterUsage;
            existing.IsManualEntry |= anEntry.IsManualEntry;
        }

        /// <summary>
        /// Merges the entries of another usage. Generic so that a target-typed new() passed to
        /// Add stays an entry.
        /// </summary>
        public void Add<TUsage>(TUsage anUsage) where TUsage : IEnumerable<DatabaseTableUsageEntry>
        {
            if (anUsage == null || ReferenceEquals(anUsage, this))
            {
                return;
            }
            foreach (DatabaseTableUsageEntry entry in anUsage)
            {
                Add(entry);
            }
        }

        /// <summary>
        /// Adds the tables of comma or semicolon separated lists as manual entries: the read
        /// tables, the written tables, and the index tables, which are written and get their
        /// indices rebuilt.
        /// </summary>
        public void Add(string aReadTables, string aWriteTables, string anIndexTables)
        {
            AddTables(aReadTables, DatabaseTableUsageEntry.TableUsageMode.Read, false);
            AddTables(aWriteTables, DatabaseTableUsageEntry.TableUsageMode.Write, false);
            AddTables(anIndexTables, DatabaseTableUsageEntry.TableUsageMode.Write, true);
        }

        private void AddTables(string aTableList, DatabaseTableUsageEntry.TableUsageMode aMode, bool bRebuildIndices)
        {
            if (string.IsNullOrWhiteSpace(aTableList))
            {
                return;
            }
            foreach (string table in aTableList.Split(TableListSeparators, StringSplitOptions.RemoveEmptyEntries))
            {
                Add(new DatabaseTableUsageEntry
                {
                    TableName = table.Trim(),
                    UsageMode = aMode,
                    IsManualEntry = true,
                    RebuildIndicesAfterUsage = bRebuildIndices
                });
            }
        }

        /// <summary>
        /// Removes one entry; false when it is not in the list.
        /// </summary>
        public bool RemoveEntry(DatabaseTableUsageEntry anEntry)
        {
            return entries.Remove(anEntry);
        }

        /// <summary>
        /// Removes the entries found by the analysis; the manual entries stay.
        /// </summary>
        public void RemoveAutomaticEntries()
        {
            entries.RemoveAll(e => !e.IsManualEntry);
        }

        /// <summary>
        /// Adds the data tables of the classes that a report's queries use, as automatic read
        /// entries. Classes unknown to the model source are skipped.
        /// </summary>
        public static void FillDatabaseTablesUsage(AlfaReportClassPropertiesUsageInfo aUsageInfo, AlfaModelSource aMS, DatabaseTablesUsage anAccumulator)
        {
            if (aUsageInfo == null || aMS == null || anAccumulator == null)
            {
                return;
            }
            foreach (string className in aUsageInfo.UsageData.Keys)
            {
                AlfaClass aClass = aMS.FindClassByName(className);
                if (aClass == null || string.IsNullOrWhiteSpace(aClass.DBTableName))
                {
                    continue;
                }
                anAccumulator.Add(new DatabaseTableUsageEntry
                {
                    TableName = aClass.DBTableName,
                    UsageMode = DatabaseTableUsageEntry.TableUsageMode.Read,
                    IsManualEntry = false
                });
            }
        }

        /// <summary>
        /// Returns the entry's table name with the argument values put in for the variables it
        /// contains: a key is replaced as written when it has a prefix, otherwise as @key and
        /// :key. Longer keys are replaced first, so that a key does not break a longer one.
        /// @ALIASNAME stands for the name of the model source's alias.
        /// </summary>
        public static string ApplyVariablesToTableName(AlfaModelSource aMS, DatabaseTableUsageEntry anEntry, Dictionary<string, string> argValues)
        {
            string tableName = anEntry?.TableName ?? "";
            if (argValues != null)
            {
                foreach (KeyValuePair<string, string> arg in argValues.Where(a => !string.IsNullOrEmpty(a.Key)).OrderByDescending(a => a.Key.Length))
                {
                    string value = arg.Value ?? "";
                    if (arg.Key.StartsWith("@") || arg.Key.StartsWith(":"))
                    {
                        tableName = tableName.Replace(arg.Key, value);
                    }
                    else
                    {
                        tableName = tableName.Replace("@" + arg.Key, value).Replace(":" + arg.Key, value);
                    }
                }
            }
            if (aMS?.Alias != null)
            {
                tableName = tableName.Replace("@ALIASNAME", aMS.Alias.Name).Replace(":ALIASNAME", aMS.Alias.Name);
            }
            return tableName.Trim();
        }

        public IEnumerator<DatabaseTableUsageEntry> GetEnumerator()
        {
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void ReadXml(XmlReader xmlReader)
        {
            entries.Clear();
            xmlReader.MoveToElement();
            if (xmlReader.IsEmptyElement)
            {
                return;
            }
            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (xmlReader.Name == DatabaseTableUsageEntry.XMLTAG)
                        {
                            var entry = new DatabaseTableUsageEntry();
                            entry.ReadXml(xmlReader);
                            Add(entry);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (xmlReader.Name == XMLTAG)
                        {
                            return;
                        }
                        break;
                }
            }
        }

        public void WriteXml(AlfaXmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement(XMLTAG);
            foreach (DatabaseTableUsageEntry entry in entries)
            {
                entry.WriteXml(xmlWriter);
            }
            xmlWriter.WriteEndElement();
        }
    }
}
