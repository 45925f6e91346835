/*
 * Shows an Oracle database as a two-level tree, with the connection string as the root and table
 * names below, and lists a table's columns with their data types. BuildRootNodes stores the
 * connector's AlfaDatabase in db, which the column query depends on. BuildSubNodes reads each
 * table's column description while it adds the table node, so GetAttributeDataSet only reads what
 * is already in the node tag. Selected rows become external attributes named after columns.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace AlfaDesign.ExternalSource
{
    internal class OracleServerDesignHandler : ExternalSourceDesignHandler
    {
        /// <summary>
        /// Set by BuildRootNodes; IsConnected reports false while it is null.
        /// </summary>
        private AlfaDatabase db;

        public OracleServerDesignHandler(AlfaExternalSource extSrc)
        {
            this.extSrc = extSrc;
        }

        public override void BuildRootNodes(TreeView aTree)
        {
            AlfaDatabase? conn = (connector as AlfaExtDBConnector)!.DB;
            db = conn;
            aTree.Nodes.Clear();
            var node = (aTree.Nodes.Add(conn.Connection!.ConnectionString));
            node.Tag = conn;
            node.ExpandAll();
        }

        public override void BuildSubNodes(TreeNode aNode)
        {
            // Only the database node expands; table nodes carry column collections and are left
            // unchanged.
            if (aNode.Tag is AlfaDatabase)
            {
                aNode.Nodes.Clear();
                var list = ((AlfaDatabase)aNode.Tag).GetAllTableNames();
                for (int i = 0; i < list.GetCount(); i++)
                {
                    var node = aNode.Nodes.Add(list[i]);
                    // Runs one column query per table at expansion time, so a schema with N tables
                    // issues N queries.
                    node.Tag = GetOracleColumnDescriptionInternal(list[i]);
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
            ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex("Name"));
            ds.Info.CreateColInfo(Tr.Translate("Type"), ds.GetColIndex("Type"));

            // Any other tag, such as the database on the root node, yields a data set with headers
            // and no rows.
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

        internal ColumnDescriptionCollection GetOracleColumnDescriptionInternal(string TableName)
        {
            ColumnDescriptionCollection description = new ColumnDescriptionCollection();
            try
            {
                // Doubling quotes lets the name sit inside the SQL string literal, e.g. O'X
                // becomes O''X; a null name becomes empty.
                string escapedTableName = (TableName ?? string.Empty).Replace("'", "''");
                var ds = db.GetDataSet($"Select COLUMN_NAME,DATA_TYPE from user_tab_columns where table_name='{escapedTableName}'");
                for (int i = 0; i < ds.Rows.Count; i++)
                {
                    var row = ds.Rows[i];
                    // Values[0] and Values[1] follow the SELECT order: column name, then data
                    // type.
                    description.Add(row.Values[0].ToString()!, row.Values[1].ToString()!);
                }
            }
            catch (Exception e)
            {
                // On failure the error is logged at debug level and whatever was collected so far
                // is returned, possibly an empty collection.
                LogHelper.WriteDebug(LogSubjects.Core, e.Message, e);
            }

            return description;
        }

        /// <summary>
        /// Returns only the keys of the description, which are the column names.
        /// </summary>
        public AlfaStrArray GetColumnDescription(string TableName)
        {
            AlfaStrArray list = new AlfaStrArray();
            var desc = GetOracleColumnDescriptionInternal(TableName);
            foreach (DictionaryEntry item in desc)
            {
                list.Add(item.Key as string);
            }

            return list;
        }

        internal bool IsConnected()
        {
            return db != null && db.IsOpen();
        }
    }
}
