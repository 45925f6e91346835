/*
 * Reads, writes and reshapes ALFA_TABLE_USAGE rows that pair an owner with a table name, a usage
 * mode and an index-rebuild flag. GetTableUsage turns stored rows into TableUsage objects.
 * GetAlfaTableUsage converts those objects into a DatabaseTablesUsage collection.
 * GetTableUsageDataSet fills the three-column data set from CreateTableUsageDataSet, either from
 * stored rows plus extra references or from a DatabaseTablesUsage. Deletes run as native SQL
 * against the owner, optionally narrowed by table name.
 */
using QuanoLix;
using AlfaCore;
using AlfaCore.DatabaseTableUsageModel;
using System;
using System.Collections.Generic;
using static AlfaCore.DatabaseTableUsageModel.DatabaseTableUsageEntry;

namespace Briritor.Extensions.Helpers
{
    public class AlfaTableUsageManager
    {
        /// <summary>
        /// Creates an instance through the context and fills OWNER, TABLE_NAME and USAGE_MODE;
        /// INDEX_REBUILD is written only when true, so otherwise it keeps its default.
        /// </summary>
        public static void InsertTableUsage(IAlfaContext aCntx, AlfaReference owner, string tableName, int usageMode, bool rebuildIndex)
        {
            AlfaInstance tableUsage = aCntx.CreateInstance("ALFA_TABLE_USAGE");
            tableUsage.PutValue("OWNER", owner);
            tableUsage.PutValue("TABLE_NAME", tableName);
            tableUsage.PutValue("USAGE_MODE", usageMode);
            if (rebuildIndex)
            {
                tableUsage.PutValue("INDEX_REBUILD", rebuildIndex);
            }
        }

        public static void DeleteTableUsage(IAlfaContext aCntx, AlfaReference owner)
        {
            // Removes every usage row of the owner in one statement, with the reference written in
            // its string form.
            string sql = $"DELETE FROM ALFA_TABLE_USAGE WHERE OWNER='{owner}'";
            aCntx.ModelSource.ExecuteNativeSqlDirect(sql);
        }

        public static void DeleteTableUsage(IAlfaContext aCntx, AlfaReference owner, string tableName)
        {
            // Quotes in the table name are doubled, so a name like O'X stays a single SQL literal.
            string sql = $"DELETE FROM ALFA_TABLE_USAGE WHERE OWNER='{owner}' AND TABLE_NAME='{tableName?.Replace("'", "''")}'";
            aCntx.ModelSource.ExecuteNativeSqlDirect(sql);
        }

        public static List<TableUsage> GetTableUsage(IAlfaContext aCntx, AlfaReference owner)
        {
            List<TableUsage> tableUsage = new List<TableUsage>();
            // A null or empty owner gives an empty list without querying.
            if (AlfaReference.IsNullOrEmpty(owner))
            {
                return tableUsage;
            }
            AlfaClass alfaClass = aCntx.FindClassByName("ALFA_TABLE_USAGE");
            // Selects every global property of the class, so the columns read below must be among
            // them.
            AlfaSql sql = new AlfaSql("ALFA_TABLE_USAGE", alfaClass.GetGlobalPropertiesNames().ToCommaString());
            sql.Where = $"OWNER='{owner}'";
            AlfaDataSet ds = aCntx.GetDataSet(sql);
            for (int i = 0; i < ds.Count; i++)
            {
                TableUsage tbUsage = new TableUsage();
                tbUsage.REFSTR = ds.Rows[i].Reference;
                tbUsage.Owner = ds.GetReference(i, "OWNER");
                int usageMode = ds.GetInt(i, "USAGE_MODE");
                // USAGE_MODE is stored as an integer and mapped back to TableUsageMode here.
                tbUsage.UsageMode = EnumExtensions.ParseEnum<TableUsageMode>(usageMode);
                tbUsage.TableName = ds.GetString(i, "TABLE_NAME");
                tbUsage.RebuildIndex = ds.GetBool(i, "INDEX_REBUILD");
                tableUsage.Add(tbUsage);
            }
            return tableUsage;
        }

        public static DatabaseTablesUsage GetAlfaTableUsage(List<TableUsage> tableUsages)
        {
            DatabaseTablesUsage usage = new DatabaseTablesUsage();
            foreach (var item in tableUsages)
            {
                DatabaseTableUsageEntry tableUsage = new DatabaseTableUsageEntry();
                tableUsage.TableName = item.TableName;
                tableUsage.UsageMode = item.UsageMode;
                tableUsage.RebuildIndicesAfterUsage = item.RebuildIndex;
                usage.Add(tableUsage);
            }
            return usage;
        }

        /// <summary>
        /// The column names here are the keys the fill methods look up with GetColIndex; headers
        /// are translated with Tr, and only one row can be selected at a time.
        /// </summary>
        public static AlfaCore.AlfaDataSet CreateTableUsageDataSet()
        {
            AlfaDataSet tableUsage = new AlfaDataSet();
            tableUsage.AddColumn("TableName", AlfaValueType.String, false);
            tableUsage.AddColumn("UsageMode", AlfaValueType.String, false);
            tableUsage.AddColumn("IndexRebuild", AlfaValueType.Boolean, false);
            tableUsage.Info = new AlfaDataSetInfo();
            tableUsage.Info.CreateColInfo(TableUsageColumn.TableName.Header.Tr(), tableUsage.GetColIndex("TableName"));
            tableUsage.Info.CreateColInfo(TableUsageColumn.UsageMode.Header.Tr(), tableUsage.GetColIndex("UsageMode"));
            tableUsage.Info.CreateColInfo(TableUsageColumn.IndexRebuild.Header.Tr(), tableUsage.GetColIndex("IndexRebuild"));
            tableUsage.SelectionMode = DataSetSelMode.Single;            
            return tableUsage;
        }

        /// <summary>
        /// Stored rows for the owner come first, then each extra reference in alfaReferences. Both
        /// sources skip references whose instance lookup returns null, and a reference present in
        /// both lists appears twice.
        /// </summary>
        public static AlfaCore.AlfaDataSet GetTableUsageDataSet(IAlfaContext aCntx, AlfaReference owner, AlfaRefArray alfaReferences = null)
        {
            List<TableUsage> tableUsages = GetTableUsage(aCntx, owner);
            AlfaDataSet tableUsageDs = CreateTableUsageDataSet();
            int tableNameIndex = tableUsageDs.GetColIndex("TableName");
            int usageModeIndex = tableUsageDs.GetColIndex("UsageMode");
            int rebuildIndex = tableUsageDs.GetColIndex("IndexRebuild");

            foreach (var tb in tableUsages)
            {
                if (aCntx.GetInstance(tb.REFSTR) == null)
                {
                    continue;
                }
                var row = tableUsageDs.AddEmptyRow();
                row.Reference = tb.REFSTR;
                row.Values[tableNameIndex].Set(tb.TableName);
                row.Values[usageModeIndex].Set(tb.UsageMode);
                row.Values[rebuildIndex].Set(tb.RebuildIndex);
            }
            
            if (alfaReferences != null)
            {
                foreach (AlfaReference tbUsageRef in alfaReferences)
                {
                    if (aCntx.GetInstance(tbUsageRef) == null)
                    {
                        continue;
                    }
                    var row = tableUsageDs.AddEmptyRow();
                    row.Reference = tbUsageRef;
                    row.Values[tableNameIndex].Set(aCntx.GetStrValue(tbUsageRef, "TABLE_NAME"));
                    // Values for extra references come from per-property reads on each instance
                    // rather than from one query.
                    var usageMode = EnumExtensions.ParseEnum<TableUsageMode>(aCntx.GetIntValue(tbUsageRef, "USAGE_MODE"));
                    row.Values[usageModeIndex].Set(usageMode);
                    row.Values[rebuildIndex].Set(aCntx.GetBoolValue(tbUsageRef, "INDEX_REBUILD"));
                }
            }
                        
            return tableUsageDs;
        }

        /// <summary>
        /// Rows come from an in-memory collection and get no Reference, so they are not tied to
        /// stored instances; null usage gives null rather than an empty set.
        /// </summary>
        public static AlfaCore.AlfaDataSet GetTableUsageDataSet(IAlfaContext aCntx, DatabaseTablesUsage usage)
        {
            if (usage == null)
            {
                return null;
            }
            AlfaDataSet tableUsageDs = CreateTableUsageDataSet();
            int tableNameIndex = tableUsageDs.GetColIndex("TableName");
            int usageModeIndex = tableUsageDs.GetColIndex("UsageMode");
            int rebuildIndex = tableUsageDs.GetColIndex("IndexRebuild");

            foreach (var tb in usage)
            {
                var row = tableUsageDs.AddEmptyRow();
                row.Values[tableNameIndex].Set(tb.TableName);
                row.Values[usageModeIndex].Set(tb.UsageMode);
                row.Values[rebuildIndex].Set(tb.RebuildIndicesAfterUsage);
            }

            return tableUsageDs;
        }
    }
}
