/*
 * Builds a color analysis over a diagram. The user picks saved queries from two lists and joins
 * them with AND or OR into a statement. On update, every diagram object whose reference is in the
 * combined query result gets a solid red background. The list handlers fill filter1 and filter2
 * lazily with fixed search entries, the select and operator buttons append to the shared statement
 * list, and the statement string control shows that list back. Clicking update only sets a flag;
 * the next OnGetPresentationData call loads the diagram and, when the flag is set, runs
 * UpdateDiagram, which resolves the statement through GetStatementRefs, GetEntryRefs and
 * GetDataSet.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class BAMP_ColorAnalysisViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Diagram reference read from the presentation object in OnGetPresentationData;
        /// UpdateDiagram reloads the diagram from it.
        /// </summary>
        private AlfaReference currDiagramRef = AlfaReference.Empty;
        /// <summary>
        /// Set by the update button and cleared by the next OnGetPresentationData call, so each
        /// click colors the diagram once.
        /// </summary>
        private bool bExecuteUpdate = false;
        /// <summary>
        /// Diagram handed to the presentation object; UpdateDiagram replaces it with a freshly
        /// loaded copy before coloring it.
        /// </summary>
        private AlfaDiagram currDiagram = null;
        /// <summary>
        /// Created anew on every OnGetPresentationData call and used to load diagrams by reference.
        /// </summary>
        protected BAMPresentation bamp;
        /// <summary>
        /// Search entries for the left list, filled on the first GetFilter1 call and searched by
        /// name when a selection arrives.
        /// </summary>
        private ArrayList filter1 = new ArrayList();
        /// <summary>
        /// Search entries for the right list, filled on the first GetFilter2 call and searched by
        /// OnSelectFilter2.
        /// </summary>
        private ArrayList filter2 = new ArrayList();
        /// <summary>
        /// The statement being built, holding AlfaSearchEntry items and "AND"/"OR" strings. The
        /// guards in the select and operator handlers keep it alternating entry, operator, entry,
        /// starting with an entry, e.g. [Cost &gt; 100, "AND", Size Huge].
        /// </summary>
        private ArrayList statement = new ArrayList();

        public BAMP_ColorAnalysisViewHandler() { }

        #region View events
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetFilter1(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Returns a data set with a leading empty row followed by one row per entry name.
                AlfaDataSet ds = GetFilter1();
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                // Errors are put on the view's error state instead of being rethrown; every
                // handler here does the same.
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetFilter2(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = GetFilter2();
                aCtrl.DataSet = ds;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatementString(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Rebuilt from statement each time the control asks for data, so it reflects every
                // button press made so far.
                aCtrl.Data = GetStatementString();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnPutControlData")]
        public void OnSelectFilter1(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sName = aCtrl.Data; //get the name of selected filter
                // Picking the empty first row of the list yields "", which adds nothing.
                if (sName != "")
                {
                    if ((statement.Count > 0) && (statement[statement.Count - 1] is AlfaCore.AlfaSearchEntry))
                    {
                        //not allow to add a AlfaSearchEntry after another one
                        return;
                    }
                    // Adds the first entry whose name matches; a name not in filter1 leaves
                    // statement unchanged.
                    for (int i = 0; i < filter1.Count; i++)
                    {
                        AlfaSearchEntry f = (AlfaSearchEntry)filter1[i];
                        if (f.Name == sName)
                        {
                            statement.Add(f);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnPutControlData")]
        public void OnSelectFilter2(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                string sName = aCtrl.Data; //get the name of selected filter
                if (sName != "")
                {
                    if ((statement.Count > 0) && (statement[statement.Count - 1] is AlfaCore.AlfaSearchEntry))
                    {
                        //not allow to add a AlfaSearchEntry after another one
                        return;
                    }
                    // Same lookup as OnSelectFilter1 but against the right list, so entries from
                    // both lists can be combined in one statement.
                    for (int i = 0; i < filter2.Count; i++)
                    {
                        AlfaSearchEntry f = (AlfaSearchEntry)filter2[i];
                        if (f.Name == sName)
                        {
                            statement.Add(f);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnClickUpdate(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                // Only flags the update; the coloring itself happens in the next
                // OnGetPresentationData call.
                bExecuteUpdate = true;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnClickAND(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                if ((statement.Count == 0) || (statement[statement.Count - 1] is string))
                {
                    //not allow to start with AND && not allow to add two operator one after another
                    return;
                }
                // Operators are stored as plain strings; GetStatementRefs reads the one at index 1
                // and GetStatementString prints them without brackets.
                statement.Add("AND");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnClickOR(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                if ((statement.Count == 0) || (statement[statement.Count - 1] is string))
                {
                    //not allow to start with OR && not allow to add two operator one after another
                    return;
                }
                statement.Add("OR");
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnButtonClick")]
        public void OnClickCLEAR(IAlfaView aView, IAlfaControl aBtn)
        {
            try
            {
                // After clearing, the next update colors nothing, because GetStatementRefs returns
                // an empty set for an empty statement.
                statement.Clear();
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetPresentationData(AlfaPresentationDiagram anObject)
        {
            try
            {
                bamp = new BAMPresentation(Cntx);
                // The presentation object's base reference holds a "Diagram" reference; it is kept
                // in currDiagramRef so UpdateDiagram can reload the same diagram.
                currDiagramRef = Cntx.GetRefValue(anObject.BaseReference, "Diagram");

                currDiagram = bamp.LoadDiagram(currDiagramRef);

                anObject.Diagram = currDiagram;

                if (bExecuteUpdate)
                {
                    // The flag is cleared before the update so that an update that throws is not
                    // repeated on the next call.
                    bExecuteUpdate = false;
                    UpdateDiagram();
                }

                // Assigned again because UpdateDiagram replaces currDiagram with a newly loaded
                // diagram that carries the colors.
                anObject.Diagram = currDiagram;
            }
            catch (Exception ex)
            {
                // Errors go to the presentation object's error state.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion

        /// <summary>
        /// Joins the statement items with single spaces, wrapping entry names in brackets and
        /// leaving operators bare. For example, [entry "Cost &gt; 100", "OR", entry "Size Huge"]
        /// gives "[Cost &gt; 100] OR [Size Huge]", and an empty statement gives "".
        /// </summary>
        private string GetStatementString()
        {
            string ret = "";
            for (int i = 0; i < statement.Count; i++)
            {
                object item = statement[i];
                if (item is AlfaSearchEntry)
                {
                    AlfaSearchEntry se = (AlfaSearchEntry)item;
                    if (ret != "")
                    {
                        ret += " ";
                    }
                    ret += "[" + se.Name + "]";
                }
                if (item is string)
                {
                    string s = (string)item;
                    if (ret != "")
                    {
                        ret += " ";
                    }
                    ret += s;
                }
            }
            return ret;
        }

        /// <summary>
        /// Creates the content of the left list from items in arraylist filter1
        /// </summary>
        /// <returns></returns>
        private AlfaDataSet GetFilter1()
        {
            // Filled only while empty, so the entries are created once per handler instance and
            // later calls just list them.
            if (filter1.Count == 0)
            {


                //Add filters as needed
                AlfaSearchEntry f = new AlfaSearchEntry();
                f.Name = "Cost > 100";
                // Finds business modules of the current model whose 'Costs' attribute value
                // exceeds 100; :Model is replaced with the model reference in GetStatementRefs.
                string sQuery = "BRIRITOR_QUERY_500" +
                    " FIND BusinessModule " +
                    " InnerJoin AttributeValue" +
                    " ON AttributeValue.Object = BusinessModule.RefStr" +
                    " InnerJoin AttributeDef" +
                    " ON AttributeValue.AttrDef = AttributeDef.RefStr" +
                    " WHERE " +
                    " (AND " +
                    " BusinessModule.Model Contains :Model " +
                    " AttributeDef.Name = 'Costs'" +
                    " AttributeValue.NumValue > '100'" +
                    ")" +
                    " SHOW Name" +
                    " SORT Name";

                f.Query = sQuery;
                filter1.Add(f);

                f = new AlfaCore.AlfaSearchEntry();
                f.Name = "Cost > 1000";
                sQuery = "BRIRITOR_QUERY_500" +
                    " FIND BusinessModule " +
                    " InnerJoin AttributeValue" +
                    " ON AttributeValue.Object = BusinessModule.RefStr" +
                    " InnerJoin AttributeDef" +
                    " ON AttributeValue.AttrDef = AttributeDef.RefStr" +
                    " WHERE " +
                    " (AND " +
                    " BusinessModule.Model Contains :Model " +
                    " AttributeDef.Name = 'Costs'" +
                    " AttributeValue.NumValue > '1000'" +
                    ")" +
                    " SHOW Name" +
                    " SORT Name";

                f.Query = sQuery;
                filter1.Add(f);
            }
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Name", AlfaValueType.String, false);
            // The empty first row gives the list a blank choice; picking it sends "" to
            // OnSelectFilter1, which ignores it.
            ds.AddEmptyRow();
            for (int i = 0; i < filter1.Count; i++)
            {
                AlfaSearchEntry f = (AlfaSearchEntry)filter1[i];
                ds.AddRow(f.Name);
            }
            return ds;
        }

        /// <summary>
        /// Creates the content of the right list from items in arraylist filter2
        /// </summary>
        /// <returns></returns>
        private AlfaDataSet GetFilter2()
        {
            // Same lazy filling as GetFilter1, here with entries matching the text value of the
            // 'Size' attribute.
            if (filter2.Count == 0)
            {
                AlfaSearchEntry f = new AlfaSearchEntry();
                f.Name = "Size Middle";
                string sQuery = "BRIRITOR_QUERY_500" +
                    " FIND BusinessModule " +
                    " InnerJoin AttributeValue" +
                    " ON AttributeValue.Object = BusinessModule.RefStr" +
                    " InnerJoin AttributeDef" +
                    " ON AttributeValue.AttrDef = AttributeDef.RefStr" +
                    " WHERE " +
                    " (AND " +
                    " BusinessModule.Model Contains :Model " +
                    " AttributeDef.Name = 'Size'" +
                    " AttributeValue.TextValue = 'Middle'" +
                    ")" +
                    " SHOW Name" +
                    " SORT Name";

                f.Query = sQuery;
                filter2.Add(f);

                f = new AlfaCore.AlfaSearchEntry();
                f.Name = "Size Huge";
                sQuery = "BRIRITOR_QUERY_500" +
                     " FIND BusinessModule " +
                    " InnerJoin AttributeValue" +
                    " ON AttributeValue.Object = BusinessModule.RefStr" +
                    " InnerJoin AttributeDef" +
                    " ON AttributeValue.AttrDef = AttributeDef.RefStr" +
                    " WHERE " +
                    " (AND " +
                    " BusinessModule.Model Contains :Model " +
                    " AttributeDef.Name = 'Size'" +
                    " AttributeValue.TextValue = 'Huge'" +
                    ")" +
                    " SHOW Name" +
                    " SORT Name";

                f.Query = sQuery;
                filter2.Add(f);
            }
            AlfaDataSet ds = Cntx.CreateDataSet("", "");
            ds.AddColumn("Name", AlfaValueType.String, false);
            ds.AddEmptyRow();
            for (int i = 0; i < filter2.Count; i++)
            {
                AlfaSearchEntry f = (AlfaSearchEntry)filter2[i];
                ds.AddRow(f.Name);
            }
            return ds;
        }

        /// <summary>
        /// Reloads the diagram, evaluates the statement and gives every object whose reference is
        /// in the result a solid red background; user items also get their background shape made
        /// visible. Objects with an empty reference are skipped, and an empty or null result leaves
        /// the diagram uncolored.
        /// </summary>
        private void UpdateDiagram()
        {
            currDiagram = bamp.LoadDiagram(currDiagramRef);
            if (currDiagram == null)
            {
                return;
            }
            RefHashArray refs = GetStatementRefs(currDiagram.BaseReference);
            if ((refs == null) || (refs.Count == 0))
            {
                return;
            }
            for (int i = 0; i < currDiagram.Objects.Count; i++)
            {
                AlfaDiagramObject curr = currDiagram.Objects[i];
                if (!curr.ObjRef.IsEmpty)
                {
                    if (refs.Contains(curr.ObjRef))
                    {
                        if (curr is AlfaDiagramUserItem)
                        {
                            ((AlfaDiagramUserItem)curr).VisibleBackgroundShape = true;
                        }
                        curr.Shape.BackBrushType = DiagramShapeBackBrushType.Solid;
                        curr.BackColor = System.Drawing.Color.Red;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Evaluates the statement against the model of the given presentation. Only the first
        /// three items are used: the entry at index 0, the operator at 1 and the entry at 2. So
        /// with [A, "AND", B, "OR", C] the result is A AND B, and C is not applied.
        /// </summary>
        private AlfaCore.RefHashArray GetStatementRefs(AlfaReference aPresentationRef)
        {
            if (statement.Count == 0)
            {
                return new RefHashArray();
            }
            AlfaReference modelRef = Cntx.GetRefValue(aPresentationRef, "Model");
            System.Collections.Specialized.NameValueCollection sqlParams = new System.Collections.Specialized.NameValueCollection();
            // All entries share this single parameter, the model reference as an SQL string, which
            // fills :Model in each query.
            sqlParams.Add(":Model", modelRef.ToSqlString());
            // Index 0 always holds an entry, because operators cannot be added to an empty
            // statement.
            AlfaSearchEntry f1 = (AlfaSearchEntry)statement[0];
            AlfaSearchEntry f2 = null;
            string sOperator = "";
            // With exactly two items, an entry and a trailing operator, this branch is skipped and
            // the result is that of the first entry alone.
            if (statement.Count > 2)
            {
                sOperator = (string)statement[1];
                f2 = (AlfaSearchEntry)statement[2];
            }
            // GetEntryRefs returns null for a query with no rows. Substituting an empty set lets
            // the AND/OR step treat that as no matches, e.g. AND with an empty side gives an empty
            // result.
            RefHashArray list1 = GetEntryRefs(f1, sqlParams) ?? new RefHashArray();
            RefHashArray list2 = null;
            if (f2 != null)
            {
                list2 = GetEntryRefs(f2, sqlParams) ?? new RefHashArray();
            }
            // Reached only when the statement holds a single entry.
            if (list2 == null)
            {
                // Empty when the first query returns no rows; UpdateDiagram treats that as
                // no matches.
                return list1;
            }
            // AND keeps the references found by both queries, OR those found by either.
            if (sOperator == "AND")
            {
                return list1.Intersection(list2);
            }
            if (sOperator == "OR")
            {
                return list1.Union(list2);
            }
            return list1;
        }

        /// <summary>
        /// Runs one entry's query and collects the Reference of each row; returns null, not an
        /// empty set, when the data set is null or empty.
        /// </summary>
        private RefHashArray GetEntryRefs(AlfaSearchEntry aSearchEntry, NameValueCollection sqlParams)
        {
            AlfaDataSet ds = GetDataSet(aSearchEntry, sqlParams);
            RefHashArray ret = null;
            if (!AlfaDataSet.IsNullOrEmpty(ds))
            {
                ret = new AlfaCore.RefHashArray();
                for (int i = 0; i < ds.Count; i++)
                {
                    ret.Adjoin(ds[i].Reference);
                }
            }
            return ret;
        }

        private AlfaDataSet GetDataSet(AlfaSearchEntry aSearchEntry, NameValueCollection sqlParams)
        {
            // A blank query returns null without reaching the model source.
            string sQuery = aSearchEntry.Query.Trim();
            if (sQuery == "")
            {
                return null;
            }
            // Substitutes the parameters in sqlParams (here :Model) into the query text before
            // running it on the model source.
            sQuery = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sQuery, new AlfaRefArray() { AlfaReference.Empty }, AlfaReference.Empty, sqlParams, false);
            return Cntx.ModelSource.GetDataSet(sQuery);
        }

    }
}
