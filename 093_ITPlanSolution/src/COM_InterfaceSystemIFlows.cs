/*
 * Builds a display table of the information flows around a base system and copies selected flows
 * on request. OnGetData calls GetDataSet, which first reads the flows linked to the base system
 * through an InterfaceSystem row with no interface type. It collects their distinct source/target
 * owner pairs and re-reads, in batches, every flow between those pairs. PrepareAllDataSet merges
 * the joined rows per flow and gathers all referenced objects, whose names are loaded once for
 * CreateResultRow to build "source >> target" rows. Other flows of the same pair become child
 * rows, making a tree that OnGetData then expands and sorts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COM_InterfaceSystemIFlows : ObjectRelationDataSet
    {
        public COM_InterfaceSystemIFlows()
        {}

        /// <summary>
        /// Fills anObject.DataSet from GetDataSet; nothing is assigned when no flows exist, and any
        /// exception is recorded in the object's error state instead of propagating.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ReadDefinition(anObject);
                AlfaReference aBaseRef = anObject.BaseReference;
                Cntx.GetClassName(aBaseRef);
                AlfaDataSet dataSet = GetDataSet(aBaseRef);

                // The category is set before the null check, so it is only applied when a data set
                // was built.
                if (dataSet != null)
                    dataSet.SetRowsCategory("Level1");

                if (dataSet == null)
                    return;

                // IsTree is true only when GetDataSet added child rows for other flows of the same
                // owner pair; the first column then carries the tree and every row is shown
                // expanded.
                if (dataSet.IsTree)
                {
                    dataSet.Info.TreeLevel = 2;
                    dataSet.SetTreeColumns(dataSet.Columns[0]);
                    dataSet.ExpandAllRows();
                }

                // Sorting uses every column in column order, so rows order by the Inputs text
                // first.
                dataSet.SortColumns.Set(dataSet.Columns);
                dataSet.TreeInfoType = DSTreeInfoType.RowId;

                anObject.DataSet = dataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Reads all flows for a batch of (FromOwner, ToOwner) pairs, one row per linked
        /// InterfaceSystem entry; returns null for an empty batch.
        /// </summary>
        private AlfaDataSet GetAllDataSet(List<Tuple<AlfaReference, AlfaReference>> aList, AlfaStrArray showProps)
        {
            if (aList.Count == 0)
                return null;

            // The filter uses prefix operators: one pair gives " (AND InformationFlow.FromOwner =
            // A InformationFlow.ToOwner = B)", and two pairs give "(OR  (AND …) (AND …))".
            string where = "";
            foreach (Tuple<AlfaReference, AlfaReference> pair in aList)
            {
                string boolWhere = " (AND InformationFlow.FromOwner = " + pair.Item1.ToSqlString() +
                                   " InformationFlow.ToOwner = " + pair.Item2.ToSqlString() + ")";
                where += boolWhere;
            }
            // A lone AND group needs no OR wrapper, so wrapping happens only from two pairs on.
            if (aList.Count > 1)
                where = "(OR " + where + ")";
            AlfaSql sql = new AlfaSql("InformationFlow", showProps.ToCommaString());
            sql.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
            sql.Where = where;

            return Cntx.GetDataSet(sql);
        }

        /// <summary>
        /// Adds an ISys reference-array column to the batch rows, merges each flow's several joined
        /// rows into its first row, and returns, per owner pair, the row indexes of its distinct
        /// flows; also adds every owner, item and system reference to objs for name lookup.
        /// </summary>
        private Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaIntArray> PrepareAllDataSet(AlfaDataSet ds, RefHashArray objs)
        {
            ds.AddColumn("ISys", AlfaValueType.ReferenceArray, false);
            // Only the "InformationFlow." prefix is stripped, so the system column keeps its
            // "InterfaceSystem.System" name.
            ds.Columns.RemovePrefix("InformationFlow.");
            int colISys = ds.GetColIndex("ISys");
            var res = new Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaIntArray>();
            // Keys a flow by (from, to, flow reference) and maps it to the first row index where
            // it appeared.
            var resAux = new Dictionary<Tuple<AlfaReference, AlfaReference, AlfaReference>, int>();
            for (int i = 0; i < ds.Count; i++)
            {
                AlfaReference iRef = ds[i].Reference;
                AlfaReference from = ds.GetReference(i, "FromOwner");
                AlfaReference to = ds.GetReference(i, "ToOwner");
                AlfaReference factorRef = ds.GetReference(i, "InterfaceSystem.System");
                AlfaReference fromItem = ds.GetReference(i, "From");
                AlfaReference toItem = ds.GetReference(i, "To");
                objs.Adjoin(from);
                objs.Adjoin(to);
                if (!fromItem.IsEmpty)
                    objs.Adjoin(fromItem);
                if (!toItem.IsEmpty)
                    objs.Adjoin(toItem);
                int rowIndex;
                Tuple<AlfaReference, AlfaReference, AlfaReference> aux = new Tuple<AlfaReference, AlfaReference, AlfaReference>(from, to, iRef);
                // On the first sighting of a flow, its row becomes the merge target and is listed
                // under its owner pair; later rows of the same flow reuse that index and are not
                // listed again.
                if (!resAux.TryGetValue(aux, out rowIndex))
                {
                    rowIndex = i;                    
                    resAux.Add(aux, i);
                    AlfaIntArray list;
                    Tuple<AlfaReference, AlfaReference> pair = new Tuple<AlfaReference, AlfaReference>(from, to);
                    if (!res.TryGetValue(pair, out list))
                    {
                        list = new AlfaIntArray();
                        res.Add(pair, list);
                    }
                    list.Add(rowIndex);
                }
                // Each non-empty system of any joined row is added to the ISys array of the flow's
                // first row, so a flow linked to systems S1 and S2 ends with both on one row.
                if (!factorRef.IsEmpty)
                {
                    objs.Adjoin(factorRef);
                    (ds[rowIndex][colISys] as AlfaRefCValue).Adjoin(factorRef);
                }
            }
            return res;
        }

        /// <summary>
        /// Builds one result row for row iRow of ds, as a top-level row of dsTmp when aParent is
        /// null or as a sub-row of aParent otherwise; returns null when either owner has no name in
        /// objDict, and callers skip that flow.
        /// </summary>
        private AlfaDataSetRow CreateResultRow(AlfaDataSet dsTmp, AlfaDataSetRow aParent, AlfaDataSet ds, int iRow, Dictionary<AlfaReference, string> objDict,
            AlfaStrArray ifProps)
        {
            AlfaReference fromOwner = ds.GetReference(iRow, "FromOwner");
            AlfaReference fromItem = ds.GetReference(iRow, "From");
            AlfaReference toOwner = ds.GetReference(iRow, "ToOwner");
            AlfaReference toItem = ds.GetReference(iRow, "To");
            if (!objDict.TryGetValue(fromOwner, out string inputs))
                return null;
            if (!objDict.TryGetValue(toOwner, out string outputs))
                return null;
            // An item that differs from its owner is shown in parentheses after the owner name,
            // e.g. "CRM v.2 (Orders)"; if the item has no known name, only the owner name is
            // shown.
            if (!fromItem.Equals(fromOwner) && objDict.TryGetValue(fromItem, out string fromName))
                inputs = inputs + " (" + fromName + ")";

            if (!toItem.Equals(toOwner) && objDict.TryGetValue(toItem, out string toName))
                outputs += " (" + toName + ")";

            AlfaDataSetRow newRow;
            if (aParent == null)
                newRow = dsTmp.AddEmptyRow(ds[iRow].Reference);
            else
            {
                newRow = aParent.CreateSubRow();
                newRow.Reference = ds[iRow].Reference;
            }
            dsTmp.SetValue(newRow, "Inputs", inputs);
            dsTmp.SetValue(newRow, "I", ">>");
            dsTmp.SetValue(newRow, "Outputs", outputs);
            // Values are copied by property name, so ifProps must name columns that exist in both
            // ds (prefix already removed) and dsTmp.
            for (int i = 0; i < ifProps.Count; i++)
            {
                object val = ds.GetValue(iRow, ifProps[i]);
                dsTmp.SetValue(newRow, ifProps[i], val);
            }
            return newRow;
        }

        /// <summary>
        /// Produces the full tree-shaped result for the base system, or null when no flow is linked
        /// to it.
        /// </summary>
        private AlfaDataSet GetDataSet(AlfaReference aBaseRef)
        {
            AlfaClass cls = Cntx.FindClassByName("InformationFlow");
            // Display properties come from the class settings, with "ID" as the fallback;
            // StartDate, EndDate and ObjectState are always added once.
            AlfaStrArray attrs = new AlfaStrArray(vx.GetClassShowProps("InformationFlow"), ',');
            if (attrs.Count == 0)
                attrs = new AlfaStrArray("ID", ',');
            if (attrs.IndexOf("StartDate") == -1)
                attrs.Add("StartDate");
            if (attrs.IndexOf("EndDate") == -1)
                attrs.Add("EndDate");
            if (attrs.IndexOf("ObjectState") == -1)
                attrs.Add("ObjectState");

            // Query columns are From, To, FromOwner and ToOwner, then the display properties, all
            // prefixed with "InformationFlow.", and finally the joined system reference, added
            // after prefixing so it keeps its own table name.
            AlfaStrArray specAttrs = new AlfaStrArray(attrs);
            specAttrs.Insert(0, "From");
            specAttrs.Insert(1, "To");
            specAttrs.Insert(2, "FromOwner");
            specAttrs.Insert(3, "ToOwner");
            specAttrs.AddPrefix("InformationFlow.");
            specAttrs.Add("InterfaceSystem.System");

            AlfaSql sql = new AlfaSql("InformationFlow", specAttrs.ToCommaString());
            sql.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
            // Selects only flows whose InterfaceSystem link has no interface type and points to
            // the base system.
            sql.Where = "(AND InterfaceSystem.InterfaceType IS NULL InterfaceSystem.System = " + aBaseRef.ToSqlString() + " )";
            AlfaDataSet dsFlows = Cntx.GetDataSet(sql);
            if (AlfaDataSet.IsNullOrEmpty(dsFlows))
                return null;
            dsFlows.Columns.RemovePrefix("InformationFlow.");

            Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaReference> pairs = new Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaReference>();
            RefHashArray objsArr = new RefHashArray();
            objsArr.Adjoin(aBaseRef);
            // Each owner pair is kept once; scanning backwards means the stored flow is the one
            // from the highest row index with that pair.
            for (int indx = dsFlows.Count - 1; indx >= 0; indx--)
            {
                AlfaReference iRef = dsFlows[indx].Reference;
                AlfaReference from = dsFlows.GetReference(indx, "FromOwner");
                AlfaReference to = dsFlows.GetReference(indx, "ToOwner");
                Tuple<AlfaReference, AlfaReference> pair= new Tuple<AlfaReference, AlfaReference>(from, to);
                AlfaReference iRefPair;
                if (!pairs.TryGetValue(pair, out iRefPair))
                {
                    pairs.Add(new Tuple<AlfaReference, AlfaReference>(from, to), iRef);
                    objsArr.Adjoin(from);
                    objsArr.Adjoin(to);
                }
            }

            AlfaDataSet d = null;
            // The flush test runs before adding, so each full batch holds 101 pairs: the batch is
            // sent when counter reaches 101 and the next pair arrives.
            int maxSet = 100;

            IEnumerator<KeyValuePair<Tuple<AlfaReference, AlfaReference>, AlfaReference>> enumerator = pairs.GetEnumerator();
            List<Tuple<AlfaReference, AlfaReference>> aList = new List<Tuple<AlfaReference, AlfaReference>>();
            int counter = 0;
            while (enumerator.MoveNext())
            {
                if (counter > maxSet)
                {
                    AlfaDataSet m = GetAllDataSet(aList, specAttrs);
                    if (d == null)
                        d = m;
                    else
                        d.AddDataSet(m, false);
                    counter = 0;
                    aList.Clear();
                }
                Tuple<AlfaReference, AlfaReference> aPair = new Tuple<AlfaReference, AlfaReference>(enumerator.Current.Key.Item1, enumerator.Current.Key.Item2);
                aList.Add(aPair);
                counter++;
            }

            // Sends the remaining pairs; since at least one pair exists whenever dsFlows has rows,
            // this branch runs at least once.
            if (aList.Count > 0)
            {
                AlfaDataSet m = GetAllDataSet(aList, specAttrs);
                if (d == null)
                    d = m;
                else
                    d.AddDataSet(m, false);
            }

            Dictionary<Tuple<AlfaReference, AlfaReference>, AlfaIntArray> pairRef2Index = PrepareAllDataSet(d, objsArr);

            // Names for every collected reference are loaded in one call; a non-empty version is
            // appended, e.g. Name "CRM", Version "2" gives "CRM v.2".
            AlfaDataSet objDs = Cntx.GetDataSetEx(objsArr.RefArray, "Name,Version", "");
            Dictionary<AlfaReference, string> objDict = new Dictionary<AlfaReference, string>();
            for (int i = 0; i < objDs.Count; i++)
            {
                AlfaReference iRef = objDs[i].Reference;
                string name = objDs.GetString(i, "Name");
                string version = objDs.GetString(i, "Version");
                if (!string.IsNullOrEmpty(version))
                    name = name + " v." + version;
                objDict.Add(iRef, name);
            }
            AlfaDataSet ret = Cntx.CreateDataSet("", "");
            ret.AddColumn("Inputs", AlfaValueType.String, false);
            ret.AddColumn("I", AlfaValueType.String, false);
            ret.AddColumn("Outputs", AlfaValueType.String, false);
            for (int i = 0; i < attrs.Count; i++)
            {
                AlfaProperty prop = cls.GetProperty(attrs[i]);
                ret.AddColumn(prop.Name, prop.Type, false);
            }
            ret.AddColumn("FromOwner", AlfaValueType.Reference, false);
            ret.AddColumn("ToOwner", AlfaValueType.Reference, false);
            ret.AddColumn("ISysName", AlfaValueType.String, false);

            ret.Info = new AlfaDataSetInfo { FixedColCount = vx.NumberOfFixedColumns };
            ret.Info.ShowRowNumbers = true;
            bool addTree = false;
            // Each base-system flow row becomes a top-level row; every other flow of the same
            // owner pair is added under it as a child, and each row's ISysName lists the names of
            // its merged systems.
            for (int i = 0; i < dsFlows.Count; i++)
            {
                AlfaReference iRef = dsFlows[i].Reference;
                AlfaDataSetRow newRow = CreateResultRow(ret, null, dsFlows, i, objDict, attrs);
                if (newRow == null)
                    continue;
                AlfaReference fromOwner = dsFlows.GetReference(i, "FromOwner");
                AlfaReference toOwner = dsFlows.GetReference(i, "ToOwner");
                Tuple<AlfaReference, AlfaReference> pair= new Tuple<AlfaReference, AlfaReference>(fromOwner, toOwner);
                if (pairRef2Index.TryGetValue(pair, out AlfaIntArray indicies))
                {
                    for (int j = 0; j < indicies.Count; j++)
                    {
                        int index = indicies[j];
                        AlfaReference ifRef = d[index].Reference;
                        AlfaDataSetRow parentRow;
                        // The flow that matches the top-level row gets its system names on that
                        // row itself instead of a child.
                        if (ifRef.Equals(iRef))
                            parentRow = newRow;
                        else
                        {
                            parentRow = CreateResultRow(ret, newRow, d, index, objDict, attrs);
                            if (parentRow == null)
                                continue;
                            addTree = true;
                        }
                        // Systems without a loaded name are left out, and the separator is only
                        // inserted between found names, e.g. "Sys A, Sys B".
                        AlfaRefArray factors= d.GetRefArray(index, "ISys");
                        if (factors.Count > 0)
                        {
                            string factorsStr = "";
                            foreach (AlfaReference factor in factors)
                            {
                                if (objDict.TryGetValue(factor, out string factorStr))
                                {
                                    if (factorsStr != "")
                                        factorsStr += ", ";
                                    factorsStr += factorStr;
                                }
                            }
                            ret.SetValue(parentRow, "ISysName", factorsStr);
                        }
                    }
                }
            }
            // Column captions and widths: translated headers of width 21 for source, target and
            // systems, and a narrow centered column for the ">>" marker.
            ret.Info.CreateColInfo(SolTr.Translate("From (Source)"), ret.GetColIndex("Inputs"), 21).Alignment = HorizontalAlignment.Left;
            ret.Info.CreateColInfo("", ret.GetColIndex("I"), 3).Alignment = HorizontalAlignment.Center;
            ret.Info.CreateColInfo(SolTr.Translate("To (Target)"), ret.GetColIndex("Outputs"), 21);
            ret.Info.CreateColInfo(SolTr.Translate("Interface Systems"), ret.GetColIndex("ISysName"), 21);
            for (int i = 0; i < attrs.Count; i++)
            {
                AlfaProperty prop = cls.GetProperty(attrs[i]);
                string cap = Cntx.GetPropertyCaption(cls, prop, true);
                int width = AlfaDataSet.GetDataSetColDefaultWidth(prop);
                ret.Info.CreateColInfo(cap, ret.Columns.IndexOf(attrs[i]), width);
            }
            // Marks the result as a tree only when at least one child row was created, which
            // OnGetData checks before setting up tree display.
            ret.IsTree = addTree;
            return ret;
        }

        /// <summary>
        /// Handles the "MigrateToSystem" and "CopyIF" actions with the same steps on the current
        /// selection; other action names do nothing, and exceptions go to the error state.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public virtual void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string name = anInfo.Name;
                switch (name)
                {
                    case "MigrateToSystem":
                        {
                            AlfaRefArray ifRefs = anObject.GetSelection();
                            Hashtable ht = new Hashtable();
                            // The map holds one entry, the current base reference keyed to the
                            // action's reference, and is handed to FullCopy for every copied flow.
                            ht.Add(anObject.BaseReference, anInfo.Reference);
                            for (int i = 0; i < ifRefs.Count; i++)
                            {
                                AlfaInstance oldIf = Cntx.GetInstance(ifRefs[i]);
                                // Selected references that do not resolve to an instance are
                                // skipped; each one that does gets a newly created InformationFlow
                                // filled by FullCopy.
                                if (oldIf != null)
                                {
                                    AlfaInstance ifCopy = Cntx.CreateInstance("InformationFlow");
                                    InformationFlowManager.FullCopy(Cntx, oldIf, ifCopy, ht);
                                }
                            }
                            break;
                        }
                    case "CopyIF":
                        {
                            AlfaRefArray ifRefs = anObject.GetSelection();
                            Hashtable ht = new Hashtable();
                            ht.Add(anObject.BaseReference, anInfo.Reference);
                            for (int i = 0; i < ifRefs.Count; i++)
                            {
                                AlfaInstance oldIf = Cntx.GetInstance(ifRefs[i]);
                                if (oldIf != null)
                                {
                                    AlfaInstance ifCopy = Cntx.CreateInstance("InformationFlow");
                                    InformationFlowManager.FullCopy(Cntx, oldIf, ifCopy, ht);
                                }
                            }
                            break;
                        }

                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
