using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Newtonsoft.Json.Linq;
using QuanoLix;

namespace AlfaCore
{
    /// <summary>
    /// Connector of hierarchical JSON import entries. The JSON document is staged as a node table:
    /// one row per JSON node with its id, the id of its parent, its name, its path from the root
    /// and, for a value node, its value. SQL commands of the entry then read the tree from there.
    /// </summary>
    public class ADIF_JsonConnector : IAdifConnector
    {
        public const string COL_NODE_ID = "NODE_ID";
        public const string COL_PARENT_ID = "PARENT_ID";
        public const string COL_NODE_NAME = "NODE_NAME";
        public const string COL_NODE_PATH = "NODE_PATH";
        public const string COL_NODE_VALUE = "NODE_VALUE";

        public ADIF_JsonConnector() { }

        /// <summary>
        /// Replaces the entry's attributes with the fixed columns of the node table.
        /// </summary>
        public void CreateEntryAttributes(ADIF_ImportEntry anEntry)
        {
            anEntry.Attributes.Clear();
            AddAttribute(anEntry, COL_NODE_ID, ADIF_DataType.Integer, 0);
            AddAttribute(anEntry, COL_PARENT_ID, ADIF_DataType.Integer, 0);
            AddAttribute(anEntry, COL_NODE_NAME, ADIF_DataType.String, 255);
            AddAttribute(anEntry, COL_NODE_PATH, ADIF_DataType.String, 2000);
            AddAttribute(anEntry, COL_NODE_VALUE, ADIF_DataType.Text, 0);
        }

        private static void AddAttribute(ADIF_ImportEntry anEntry, string aColumn, ADIF_DataType aType, int aSize)
        {
            ADIF_Attribute attr = (aSize > 0) ? new ADIF_Attribute(aColumn, aType, aSize) : new ADIF_Attribute(aColumn, aType);
            attr.Column = aColumn;
            anEntry.Attributes.Add(attr);
        }

        /// <summary>
        /// The columns do not depend on the file, so the stream is not read.
        /// </summary>
        public void CreateEntryAttributesFromFile(AlfaFileStream aStream, ADIF_ImportEntry anEntry)
        {
            CreateEntryAttributes(anEntry);
        }

        /// <summary>
        /// Stages the JSON file named aFileName in anImportDir into the entry's temp table and
        /// returns the number of nodes written; a missing file imports nothing.
        /// </summary>
        public int UploadFile(string anImportDir, ADIF_ImportEntry anEntry, string aFileName, NameValueCollection aParams)
        {
            string fileName = ADIF_Util.ReplaceParameters(aFileName, aParams);
            string fullName = Path.IsPathRooted(fileName) ? fileName : Path.Combine(anImportDir, fileName);
            if (!File.Exists(fullName))
            {
                return 0;
            }

            JToken root = JToken.Parse(File.ReadAllText(fullName, anEntry.GetRealEncoding()));
            List<object[]> rows = new List<object[]>();
            int nextId = 1;
            AddNode(root, "", "$", 0, rows, ref nextId);

            AlfaModelSource ms = ((ADIF_ImportScheme)anEntry.Scheme).Owner.Cntx.ModelSource;
            AlfaDbWriter wr = null;
            bool commit = false;
            ms.DB.StartTransaction();
            try
            {
                wr = ms.DB.CreateWriter(DbWriteOperation.Insert);
                wr.Open(anEntry.TempDBTable);
                for (int i = 0; i < anEntry.Attributes.Count; i++)
                {
                    ADIF_Attribute attr = (ADIF_Attribute)anEntry.Attributes[i];
                    attr.DBFieldIndex = wr.GetFieldIndex(attr.DBColumn);
                    if (attr.DBFieldIndex != -1)
                    {
                        attr.DBFieldType = wr.GetFieldType(attr.DBFieldIndex);
                    }
                }

                foreach (object[] row in rows)
                {
                    wr.AddRecord();
                    for (int i = 0; i < anEntry.Attributes.Count; i++)
                    {
                        ADIF_Attribute attr = (ADIF_Attribute)anEntry.Attributes[i];
                        if (attr.DBFieldIndex == -1)
                        {
                            continue;
                        }
                        object val = GetColumnValue(attr.DBColumn, row);
                        if (val == null)
                        {
                            wr.PutEmptyField(attr.DBFieldIndex);
                        }
                        else
                        {
                            anEntry.WriteDataField(attr, wr, val);
                        }
                    }
                    wr.ApplyChanges();
                }
                commit = true;
            }
            finally
            {
                if (wr != null)
                {
                    wr.Close();
                }
                ms.DB.EndTransaction(commit);
            }
            return rows.Count;
        }

        private static object GetColumnValue(string aColumn, object[] aRow)
        {
            switch (aColumn)
            {
                case COL_NODE_ID: return aRow[0];
                case COL_PARENT_ID: return aRow[1];
                case COL_NODE_NAME: return aRow[2];
                case COL_NODE_PATH: return aRow[3];
                case COL_NODE_VALUE: return aRow[4];
                default: return null;
            }
        }

        /// <summary>
        /// Depth first: a node gets its id before its children. Array items are named by their
        /// index; the value of objects and arrays is empty (null for JSON null).
        /// </summary>
        private static void AddNode(JToken aToken, string aName, string aPath, int aParentId, List<object[]> aRows, ref int aNextId)
        {
            int id = aNextId++;
            object value = null;
            if (aToken is JValue jv && jv.Value != null)
            {
                value = jv.Type == JTokenType.Date
                    ? ((DateTime)jv.Value).ToString("o", System.Globalization.CultureInfo.InvariantCulture)
                    : Convert.ToString(jv.Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            aRows.Add(new object[] { id, aParentId == 0 ? null : (object)aParentId, aName, aPath, value });

            if (aToken is JObject obj)
            {
                foreach (JProperty prop in obj.Properties())
                {
                    AddNode(prop.Value, prop.Name, aPath + "." + prop.Name, id, aRows, ref aNextId);
                }
            }
            else if (aToken is JArray arr)
            {
                for (int i = 0; i < arr.Count; i++)
                {
                    string idx = i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    AddNode(arr[i], idx, aPath + "[" + idx + "]", id, aRows, ref aNextId);
                }
            }
        }
    }
}
