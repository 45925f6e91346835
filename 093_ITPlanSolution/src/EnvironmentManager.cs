/*
 * Builds and saves an object's environment sheet: a tree of item definitions from one environment
 * definition, each with a chosen value and comments. GetEnvironmentDataSet nests the definitions
 * by Parent, fills in the stored EnvironmentItem values and gives each item that has a Query a
 * list of choices. It keeps each stored item's reference in the row's Tag. UpdateChanges reads the
 * Tags and row references back, deletes items whose value was cleared and creates or updates the
 * others. MakeDataSetReadOnly clears cell info and locks the columns.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class EnvironmentManager
	{
		private IAlfaContext cntx = null;

		public EnvironmentManager(IAlfaContext aCntx)
		{
			cntx = aCntx;
		}

        /// <summary>
        /// Returns the definitions of anEnvDef ordered by Position, with Value and Comments filled
        /// for aSemRef. In read-only mode, a value that matches a choice shows that choice's text;
        /// otherwise the cell keeps the reference and gets the choice list.
        /// </summary>
        public AlfaDataSet GetEnvironmentDataSet(AlfaReference aSemRef, AlfaReference anEnvDef, bool bReadOnly)
        {
            AlfaSql sql = new AlfaSql("EnvironmentItemDef", "Name,Position,Query,Parent", "Position");
            sql.Where = "Owner CONTAINS '" + anEnvDef + "'";
            AlfaDataSet itemDefSet = cntx.GetDataSet(sql);

            // Maps each definition's reference to its row index, so that a child can find its
            // parent row and the level removal can tell whether a parent is in the set.
            Hashtable bookmarks = new Hashtable();
            for (int i = 0; i < itemDefSet.Count; i++)
            {
                bookmarks[itemDefSet[i].Reference] = i;
            }
            for (int i = 0; i < itemDefSet.Count; i++)
            {
                AlfaReference r = itemDefSet.GetReference(i, "Parent");
                if (!r.IsEmpty)
                {
                    object j = bookmarks[r];
                    if (j != null)
                    {
                        int k = (int)j;
                        // The child is added under its parent but also stays in the flat row list
                        // until the level removal further down.
                        itemDefSet[k].AddRow(itemDefSet.Rows[i]);
                    }
                }
            }

            // add value columns
            if (bReadOnly)
            {
                // Value is inserted right after Name, and Comments right after Value.
                itemDefSet.InsertColumn(itemDefSet.GetColIndex("Name") + 1, "Value", AlfaValueType.String, false);
            }
            else
                itemDefSet.InsertColumn(itemDefSet.GetColIndex("Name") + 1, "Value", AlfaValueType.String, false);

            itemDefSet.InsertColumn(itemDefSet.GetColIndex("Name") + 2, "Comments", AlfaValueType.Text, false);

            // read the environment instances
            sql = new AlfaSql("EnvironmentItem", "ItemDef,Value,Comments");
            sql.Where = "(AND Object CONTAINS '" + aSemRef + "' EnvironmentDef CONTAINS '" + anEnvDef + "')";
            AlfaDataSet itemSet = cntx.GetDataSet(sql);
            // Maps each stored item's ItemDef to its row; if two items share a definition, the
            // later row wins.
            Hashtable itemTable = new Hashtable();
            for (int i = 0; i < itemSet.Count; i++)
            {
                AlfaReference r = itemSet.GetReference(i, "ItemDef");
                if (!r.IsEmpty)
                    itemTable[r] = i;
            }

            // put the values into the itemDefSet
            Hashtable formulaCache = new Hashtable();
            for (int i = 0; i < itemDefSet.Count; i++)
            {
                String query = itemDefSet.GetString(i, "Query").Trim();
                // Definitions without a query get neither a stored value nor a choice list.
                if (query == "")
                    continue;

                object k = itemTable[itemDefSet[i].Reference];
                if (k != null)
                {
                    int refIndex = -1;
                    refIndex = (int)k;
                    itemDefSet.PutValue(i, "Value", itemSet.GetReference(refIndex, "Value"));
                    itemDefSet.PutValue(i, "Comments", itemSet.GetString(refIndex, "Comments"));
                    // UpdateChanges deletes the item whose reference is kept in this Tag when the
                    // row's value is cleared.
                    itemDefSet[i].Tag = itemSet[refIndex].Reference;
                }

                AlfaDataSet formulaSet = null;
                // Query results are cached by query text. A query that threw or returned nothing
                // is cached as null and skipped without running again.
                if (formulaCache.ContainsKey(query))
                {
                    formulaSet = (AlfaDataSet)formulaCache[query];
                    if (formulaSet == null)
                        continue;
                }
                else
                {
                    try
                    {
                        formulaSet = cntx.ModelSource.GetDataSet(query);
                        if (AlfaDataSet.IsNullOrEmpty(formulaSet))
                            formulaCache.Add(query, null);
                        else
                        {
                            // Before caching, a row is inserted at position 0 and all columns are
                            // joined into the first one.
                            formulaSet.InsertRow(0);
                            formulaSet.JoinColumns(formulaSet.Columns.ToCommaString(), formulaSet.Columns[0]);
                            formulaCache.Add(query, formulaSet);
                        }
                    }
                    catch
                    {
                        formulaCache.Add(query, null);
                    }
                }

                if (formulaSet != null)
                {
                    AlfaDataSet dsc = cntx.CreateDataSet();
                    // Each definition works on its own copy, so selecting a row does not change
                    // the cached set.
                    dsc.CopyFrom(formulaSet);
                    AlfaReference r = itemDefSet.GetReference(i, "Value");
                    if (!r.IsEmpty)
                    {
                        int ir = dsc.Rows.IndexOf(r);
                        if (ir != -1)
                        {
                            dsc.Select(ir, true);
                            if (bReadOnly)
                                itemDefSet[i][itemDefSet.GetColIndex("Value")].Set("" + dsc[ir][0]);
                        }
                        else
                        {
                            // A stored value that is not among the choices is cleared from the
                            // cell.
                            itemDefSet[i][itemDefSet.GetColIndex("Value")].Clear();
                        }
                    }

                    if (!bReadOnly)
                        itemDefSet[i].CreateCellInfo(itemDefSet.GetColIndex("Value"), dsc);
                }
                
            }

            // remove levels
            for (int i = itemDefSet.Count - 1; i >= 0; i--)
            {
                // Going backwards, rows whose parent is in the set leave the top-level list
                // without shifting rows not yet visited; they stay reachable as children. A row
                // whose Parent points outside the set stays at the top.
                AlfaReference parRef=itemDefSet.GetReference(i,"Parent");
                if (!parRef.IsEmpty)         
                    if (bookmarks[parRef] != null)
                        itemDefSet.Rows.RemoveAt(i);
            }

            // create dataset info
            itemDefSet.Info = new AlfaDataSetInfo();
            itemDefSet.Info.CreateColInfo(SolTr.Translate("Name"), itemDefSet.GetColIndex("Name"), 20).IsTreeColumn = true;
            itemDefSet.Info.CreateColInfo(SolTr.Translate("Value"), itemDefSet.GetColIndex("Value"), 20).IsTreeColumn = false;
            // Only the Comments column gets bReadOnly.
            itemDefSet.Info.CreateColInfo(SolTr.Translate("Comments"), itemDefSet.GetColIndex("Comments"), 20, bReadOnly).IsTreeColumn = false;

            itemDefSet.ExpandAllRows();

            int maxLevel = 0;
            for(int i=0;i<itemDefSet.Count;i++)
            {
                maxLevel = Math.Max(maxLevel, itemDefSet[i].Level);
            }
            // The set becomes a tree only if some row is nested: with rows at levels 0, 1 and 2,
            // TreeLevel becomes 3.
            if (maxLevel > 0)
            {
                itemDefSet.IsTree = true;
                itemDefSet.Info.TreeLevel = maxLevel + 1;
            }

            // remove columns
            itemDefSet.RemoveColumns("Position,Query,Parent");
            itemDefSet.SortColumns.Clear();

            return itemDefSet;
        }

        // make data set column read-only
        public void MakeDataSetReadOnly(AlfaDataSet ds)
        {
            // Clears each row's cell info, then marks every column info read-only; a set without
            // Info only has its cells cleared.
            for (int i = 0; i < ds.Count; i++)
            {
                ds[i].Cells.Clear();
            }
            if (ds.Info != null)
            {
                for (int i = 0; i < ds.Info.Columns.Count; i++)
                {
                    ds.Info.Columns[i].ReadOnly = true;
                }
            }
        }

        // save the data
        public void UpdateChanges(AlfaReference aSemRef, AlfaReference anEnvDef, AlfaDataSet ds)
        {
            // Nothing is saved if the EnvironmentItem class is missing. Only changed rows reached
            // from level-0 rows through GetAllChildRows are considered.
            AlfaClass itemCl = cntx.FindClassByName("EnvironmentItem");
            if (itemCl == null)
                return;

            AlfaRefArray deleteInstances = new AlfaRefArray();
            AlfaInstArray createInstances = new AlfaInstArray();

            for (int g = 0; g < ds.Count; g++)
            {
                if (ds[g].Level == 0)
                {
                    AlfaDataSetRowArray rows = new AlfaDataSetRowArray();
                    ds[g].GetAllChildRows(rows);
                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (rows[i].Changed)
                        {
                            AlfaReference valRef = rows[i].GetReference(ds.GetColIndex("Value"));
                            // A cleared value deletes the stored item kept in the row's Tag, if
                            // there is one, and empties the comment.
                            if (valRef.IsEmpty)
                            {
                                if (rows[i].Tag!=null)
                                    deleteInstances.Add((AlfaReference)rows[i].Tag);
                                rows[i][ds.GetColIndex("Comments")].Clear();
                            }
                            else
                            {
                                AlfaInstance item = cntx.ModelSource.CreateTmpInstance(itemCl);
                                item.PutValue("EnvironmentDef", anEnvDef);
                                // The row's reference is the item definition, as loaded by
                                // GetEnvironmentDataSet.
                                item.PutValue("ItemDef", rows[i].Reference);
                                item.PutValue("Object", aSemRef);
                                item.PutValue("Value", valRef);
                                string comment = rows[i].GetString(ds.GetColIndex("Comments"), true);
                                item.PutValue("Comments", comment);
                                createInstances.Add(item);
                            }
                        }
                    }
                }
            }
            if (deleteInstances.Count > 0)
            {
                // All deletions run in one transaction, ended in the finally block, before any
                // item is created or updated.
                cntx.StartTransaction();
                bool aborted = false;
                try
                {
                    for (int i = 0; i < deleteInstances.Count; i++)
                        cntx.DeleteInstance(deleteInstances[i]);
                    aborted = true;
                }
                finally
                {
                    cntx.EndTransaction(aborted);
                }
            }

            // Items that have a value go to CreateOrUpdateInstances as temporary instances in a
            // single call.
            if (createInstances.Count > 0)
                cntx.ModelSource.CreateOrUpdateInstances(createInstances);
        }
	}
}
