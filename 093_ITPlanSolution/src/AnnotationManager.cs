/*
 * Builds the annotation thread shown for one object. It loads every Annotation whose Object
 * relation contains the given reference, together with the editor's name from Person, and turns
 * the flat result into a tree by the Parent relation. Rows are deduplicated by reference, moved
 * under their parent row and labelled with author and creation date. The result gets a two-column
 * layout in which the author is the first column and the annotation text is the tree column.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml.Serialization;

using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Utilities;

namespace ITPlanSolution
{
    public class AnnotationManager
    {
        private IAlfaContext cntx;

        public AnnotationManager(IAlfaContext aCntx)
        {
            this.cntx = aCntx;
        }

        private IAlfaContext Cntx
        {
            get
            {
                return cntx;
            }
        }

        public AlfaDataSet GetAnnotationTree(AlfaReference aSemObj)
        {
            AlfaDataSet ds = null;
            // Sorting by creation date, then RefStr, makes the flat list chronological before the
            // tree is built.
            AlfaSql aql = new AlfaSql("Annotation", "Annotation.Annotation,Annotation.RefStr,Annotation.Parent,Annotation.CREATION_DATE,Annotation.LAST_UPDATE,Annotation.LAST_UPDATE_USER,Person.Name,Person.FirstName", "Annotation.CREATION_DATE,Annotation.RefStr");
            aql.Join = "LeftJoin Person ON Annotation.LAST_UPDATE_USER = Person.USER_NAME";
            aql.Where = "Object Contains " + aSemObj.ToSqlString();
            ds = Cntx.GetDataSet(aql);
            ds.JoinColumns("Person.Name,Person.FirstName", "Person.Name");
            for (int i = 0; i < ds.Count; i++)
            {
                // When no Person matches LAST_UPDATE_USER the joined name is blank, so the raw
                // user name is shown instead.
                if (ds.GetString(i, "Person.Name").Trim() == "")
                    ds.SetValue(i, "Person.Name", ds.GetValue(i, "Annotation.LAST_UPDATE_USER"));
            }
            Hashtable table = new Hashtable();
            // Walking backwards keeps indexes valid while removing rows. For each reference only
            // the last row in sort order stays, and the table maps that reference to its row for
            // the parent lookup below.
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaDataSetRow row = ds[i];
                AlfaReference aRef = row.Reference;
                if (table[aRef] == null)
                    table.Add(aRef, row);
                else
                    ds.Rows.RemoveAt(i);
            }
            for (int i = ds.Count - 1; i >= 0; i--)
            {
                AlfaDataSetRow aSubRow = ds[i];
                AlfaReference aParentRef = ds.GetReference(i, "Annotation.Parent");
                if (!aParentRef.IsEmpty)
                {
                    AlfaDataSetRow aParRow = (AlfaDataSetRow)table[aParentRef];
                    if (aParRow != null)
                        aParRow.AddRow(aSubRow);
                    // A child row leaves the top level even when its parent is not in the table,
                    // so an annotation whose parent is not among this object's annotations is
                    // dropped from the result.
                    ds.Rows.RemoveAt(i);
                }
            }
            // After this join the author column also carries the creation date, separated by a
            // space.
            ds.JoinColumns("Person.Name,Annotation.CREATION_DATE", "Person.Name", " ");
            int treeLevel = ds.EnumerateLevels();
            ds.IsTree = true;
            ds.ExpandAllRows();
            ds.SortColumns.Clear();
            ds.Info = new AlfaDataSetInfo();
            ds.Info.VariableRowHeight = true;
            ds.Info.CreateColInfo(SolTr.Translate("Updated By"), ds.GetColIndex("Person.Name"), 10);
            ds.Info.CreateColInfo(SolTr.Translate("Annotation"), ds.GetColIndex("Annotation.Annotation"), 90);
            ds.Info.TreeLevel = treeLevel + 1;
            ds.SetTreeColumns("Annotation.Annotation");
            return ds;
        }
    }
}
