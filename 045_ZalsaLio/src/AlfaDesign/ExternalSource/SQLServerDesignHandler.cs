/*
 * Shows a SQL Server database as a two-level tree, with the current database as the root and its
 * tables below, and lists each table's column names and data types. The SqlClient schema
 * collections supply the data: "Tables" for the table list, sorted, and "Columns" for each table's
 * columns. BuildRootNodes caches the underlying SqlConnection in conn; the table and column reads
 * depend on it being open and otherwise return empty results. Selected rows become external
 * attributes by column name.
 */
using QuanoLix;
using AlfaCore;
using Microsoft.Data.SqlClient;
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace AlfaDesign.ExternalSource
{
    internal class SQLServerDesignHandler : ExternalSourceDesignHandler
    {
        /// <summary>
        /// Cached from the connector's database connection in BuildRootNodes, cast directly to
        /// SqlConnection.
        /// </summary>
        private SqlConnection conn;

        public SQLServerDesignHandler(AlfaExternalSource extSrc)
        {
            this.extSrc = extSrc;
        }

        public override void BuildRootNodes(TreeView aTree)
        {
            var db = (connector as AlfaExtDBConnector)!.DB;
            conn = (SqlConnection)(connector as AlfaExtDBConnector)!.DB.Connection;
            aTree.Nodes.Clear();
            // The root is labelled with the connection's current database name and tagged with the
            // database object that BuildSubNodes checks for.
            var node = (aTree.Nodes.Add(db.Connection.Database));
            node.Tag = db;
            node.ExpandAll();
        }

        public override void BuildSubNodes(TreeNode aNode)
        {
            if (aNode.Tag is AlfaDatabase)
            {
                aNode.Nodes.Clear();
                var list = ReadAllDatabaseTables();
                for (int i = 0; i < list.GetCount(); i++)
                {
                    var node = aNode.Nodes.Add(list[i]);
                    // Column schemas are fetched eagerly, one GetSchema call per table, while the
                    // table nodes are added.
                    node.Tag = GetColumnDescriptionInternal(list[i]);
                    aNode.ExpandAll();
                }
            }
        }

        public override AlfaDataSet GetAttributeDataSet(TreeNode aNode)
        {
            AlfaDataSet ds = new AlfaDataSet(string.Empty, string.Empty);
            ds.AddColumn("Name", AlfaValueType.String);
            ds.AddColumn("Type", AlfaValueType.String);

            ds.Info = new AlfaDataSetInfo();
            // Column headers here are the literal names and are not passed through Tr.Translate.
            ds.Info.CreateColInfo("Name", ds.GetColIndex("Name"));
            ds.Info.CreateColInfo("Type", ds.GetColIndex("Type"));

            if (aNode.Tag is ColumnDescriptionCollection)
            {
                foreach (DictionaryEntry item in (ColumnDescriptionCollection)aNode.Tag)
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Values[ds.GetColIndex("Name")].Set(item.Key);
                    row.Values[ds.GetColIndex("Type")].Set(item.Value);
                }
            }

            return ds;
        }

        public override AlfaExternalAttributeArray CreateExternalAttributes(AlfaDataSet ds, QuanoLix.AlfaIntArray selected)
        {
            AlfaExternalAttributeArray attrs = new AlfaExternalAttributeArray();
            for (int i = 0; i < selected.Count; i++)
            {
                // data set contains attributes
                AlfaExternalAttribute att = new AlfaExternalAttribute(ds[selected[i]].GetString(ds.GetColIndex("Name"), true));
                attrs.Add(att);
            }

            return attrs;
        }

        public bool IsConnected()
        {
            return conn != null && conn.State == System.Data.ConnectionState.Open;
        }

        internal ColumnDescriptionCollection GetColumnDescriptionInternal(string TableName)
        {
            ColumnDescriptionCollection description = new ColumnDescriptionCollection();
            // A connection that is not open yields an empty collection without querying.
            if (conn.State == ConnectionState.Open)
            {
                try
                {
                    // The restriction order for "Columns" is catalog, schema, table, column; only
                    // the table is restricted, so same-named tables in different schemas all
                    // contribute rows.
                    string[] restrictions = new string[] { null, null, TableName, null };
                    DataTable columns = conn.GetSchema("Columns", restrictions);
                    if (columns.Rows.Count > 0)
                    {
                        foreach (DataRow col in columns.Rows)
                        {
                            description.Add(col["COLUMN_NAME"].ToString()!, col["DATA_TYPE"].ToString()!);
                        }
                    }
                }
                catch (Exception e)
                {
                    LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
                }
            }

            return description;
        }

        public AlfaStrArray GetColumnDescription(string TableName)
        {
            AlfaStrArray list = new AlfaStrArray();
            var desc = GetColumnDescriptionInternal(TableName);
            foreach (DictionaryEntry item in desc)
            {
                list.Add(item.Key as string);
            }

            return list;
        }

        public AlfaStrArray ReadAllDatabaseTables()
        {
            AlfaStrArray list = new AlfaStrArray();
            if (conn!=null && conn.State == ConnectionState.Open)
            {
                // Only TABLE_NAME is read and no TABLE_TYPE filter is applied, so schema names are
                // dropped and a name present in two schemas appears twice.
                DataTable dataTable = conn.GetSchema("Tables");

                if (dataTable.Rows.Count > 0)
                {
                    foreach (DataRow tableRow in dataTable.Rows)
                    {
                        var tableName = tableRow["TABLE_NAME"];
                        list.Add(tableName as string);
                    }
                }
            }

            // Sorting runs even on the empty list that is returned when the connection is not
            // open.
            list.Sort();
            return list;
        }
    }
}
