/*
 * Builds a tree of root domains, their sub-domains and business functions for display, optionally
 * adding one indicator column per indicator type of a chosen evaluation type, and handles the
 * actions that link, unlink and recompute objects in that tree. OnGetData reads the context into
 * fields, loads the matching indicator rows once into dsIndicators and an index by object, then
 * builds the root rows and fills children recursively through CreateSubRows, which reuses the same
 * column and indicator helpers. The fields set in OnGetData are shared state read by the helpers,
 * by OnBeforeEdit and by OnExecuteAction, so those rely on OnGetData having run first; evMngr
 * stays null until then. Each handler catches exceptions and reports them through ErrorState.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DOM_CapabilityMap : ObjectRelationDataSet
    {
        /// <summary>
        /// Aspect from the display context; when empty, only indicators with no aspect are loaded.
        /// </summary>
        private AlfaReference aspectRef = AlfaReference.Empty;
        /// <summary>
        /// When empty, no indicator columns or values are built anywhere in the tree.
        /// </summary>
        private AlfaReference evalTypeRef = AlfaReference.Empty;
        /// <summary>
        /// Chooses icon cells over semantic text cells for indicator values.
        /// </summary>
        private bool bShowIndiactorAsPicture = false;
        /// <summary>
        /// Recreated on each OnGetData; OnExecuteAction calls it, so it is null if an action runs
        /// before data has been loaded.
        /// </summary>
        private EvaluationManager evMngr;
        /// <summary>
        /// Indicator rows for the chosen aspect and evaluation type, with SemanticValue rewritten
        /// to translated text in CreateIndicatorDataSet.
        /// </summary>
        private AlfaDataSet dsIndicators;
        /// <summary>
        /// Keyed by object reference; each entry is an AlfaIntArray of row indices into
        /// dsIndicators.
        /// </summary>
        private Hashtable dsHash;

        public DOM_CapabilityMap():base()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Always create a new DataSet with entities to display
                anObject.DataSet = null;
                ReadDefinition(anObject);

                aspectRef = Cntx.GetRefValue(anObject.ContextReference, "Aspect");
                evalTypeRef = Cntx.GetRefValue(anObject.ContextReference, "EvaluationType");
                bShowIndiactorAsPicture = Cntx.GetBoolValue(anObject.ContextReference, "ShowIndicatorAsPicture");

                evMngr = new EvaluationManager(Cntx);
                evMngr.Aspect = aspectRef;

                // Indicator data must be loaded before AddIndicatorColumns and
                // FillDataSetWithIndicatorValues run, and both are skipped under the same
                // condition, so dsHash is never read unset.
                if (!evalTypeRef.IsEmpty)
                {
                    CreateIndicatorDataSet();
                }

                // Root domains are those with no BelongsTo; LevelIDNum serves as the sort key and
                // is dropped right after the query.
                AlfaSql refSql = new AlfaSql("Domain", "LevelIDNum,LevelID,Name", "LevelIDNum");
                refSql.Where = "BelongsTo IS NULL";
                AlfaDataSet dsRoot = Cntx.GetDataSet(refSql);

                dsRoot.RemoveColumn("LevelIDNum");
                // LevelID and Name are combined into the single Name column shown in the tree.
                dsRoot.JoinColumns("LevelID,Name", "Name");

                if (!evalTypeRef.IsEmpty)
                {
                    AddIndicatorColumns(dsRoot);
                    FillDataSetWithIndicatorValues(dsRoot);
                }

                for (int i=0;i<dsRoot.Count; i++)
                {
                    CreateSubRows(dsRoot[i]);
                }
                
                dsRoot.ExpandAllRows();
                dsRoot.SortColumns.Clear();
                dsRoot.IsTree = true;
                dsRoot.Info = new AlfaDataSetInfo();
                dsRoot.Info.ShowRowNumbers = false;
                // The name column takes what the 8-wide indicator columns leave; with
                // Columns.Count of 4 it gets width 96.
                int nWidth = 100 - dsRoot.Columns.Count;
                dsRoot.Info.CreateColInfo(SolTr.Translate("Business Capability"), dsRoot.GetColIndex("Name"), nWidth);

                // Starting at 1 matches FillDataSetWithIndicatorValues, which writes indicator
                // type k into column k+1, keeping column 0 for the name.
                for (int i = 1; i < dsRoot.Columns.Count; i++)
                {
                    AlfaDataSetColInfo ci = dsRoot.Info.CreateColInfo(dsRoot.Columns[i], i, 8);
                    ci.IsTreeColumn = false;

                    if (bShowIndiactorAsPicture)
                    {
                        ci.SubType = AlfaDataSetColSubType.Icon;
                    }

                }

                // Assigned only after the tree is complete, so on an exception the DataSet cleared
                // above stays null.
                anObject.DataSet = dsRoot;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Each action links the new object to the first selected row; with nothing
                // selected the method returns without adding a relation.
                switch(anInfo.Name)
                {
                    case "CreateSubDomain":
                        {
                            AlfaRefArray refs = anObject.GetSelection();
                            if (refs.Count == 0) return;
                            AlfaReference refParent = refs[0];
                            // Sub-domains are linked from the parent's ConsistsOf side, while
                            // business functions below are linked through their own Domain
                            // reference.
                            Cntx.AddRelation(refParent, "ConsistsOf", anInfo.Reference);
                            break;
                        }
                    case "CreateBusinessFunction":
                        {
                            AlfaRefArray refs = anObject.GetSelection();
                            if (refs.Count == 0) return;
                            AlfaReference refParent = refs[0];
                            Cntx.AddRelation(anInfo.Reference, "Domain", refParent);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                switch (anInfo.Name)
                {
                    case "AddSubDomain":
                        {
                            AlfaRefArray refs = anObject.GetSelection();
                            if (refs.Count == 0) return;
                            AlfaReference refParent = refs[0];
                            // Objects reached by following BelongsTo from the selected parent; a
                            // chosen child among them would close a cycle. A match partway through
                            // stops the loop, and relations already added for earlier children in
                            // the block are not undone here.
                            AlfaRefArray allRefs = Cntx.GetAllObjectsRecursive(refParent, "BelongsTo");
                            for (int i = 0; i < anInfo.RefBlock.Count; i++)
                            {
                                AlfaReference refChild = anInfo.RefBlock[i];
                                if (allRefs.Contains(refChild))
                                    throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy.") +
                                        SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
                                        SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
                                Cntx.AddRelation(refParent, "ConsistsOf", refChild);
                            }
                            break;
                        }
                    case "AddBusinessFunction":
                        {
                            AlfaRefArray refs = anObject.GetSelection();
                            if (refs.Count == 0) return;
                            AlfaReference refParent = refs[0];
                            // Unlike sub-domains, business functions get no cycle check.
                            for (int i = 0; i < anInfo.RefBlock.Count; i++)
                            {
                                AlfaReference refChild = anInfo.RefBlock[i];
                                Cntx.AddRelation(refChild, "Domain", refParent);
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The class of the detached object decides which relation is removed.
                string className = Cntx.GetClassName(anInfo.Reference);
                switch (className)
                {
                    case "Domain":
                        AlfaReference refConsistsOf = Cntx.GetRefValue(anInfo.Reference, "BelongsTo");
                        // A domain with no BelongsTo is left unchanged.
                        if (refConsistsOf.IsEmpty) //The root of the hierarchy.
                            break;
                        Cntx.RemoveRelation(anInfo.Reference,"BelongsTo",refConsistsOf);
                        break;
                    case "BusinessFunction":
                        AlfaReference refDomain = Cntx.GetRefValue(anInfo.Reference, "Domain");
                        // A business function without a Domain is left unchanged.
                        if (refDomain.IsEmpty) break;
                        Cntx.RemoveRelation(anInfo.Reference, "Domain", refDomain);
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }


        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                string strActionName = anInfo.Name;
                switch (strActionName)
                {
                    // Clears indicators on every BusinessFunction and then every Domain object,
                    // not only those shown in the tree.
                    case "ClearAllIndicators":
                        {
                            AlfaSql sql = new AlfaSql("BusinessFunction", "");
                            AlfaDataSet ds = Cntx.GetDataSet(sql);

                            for (int i = 0; i < ds.Count; i++)
                            {
                                evMngr.ClearAllIndicators(ds[i].Reference);
                            }

                            sql = new AlfaSql("Domain", "");
                            ds = Cntx.GetDataSet(sql);

                            for (int i = 0; i < ds.Count; i++)
                            {
                                evMngr.ClearAllIndicators(ds[i].Reference);
                            }

                            anInfo.NextOperation = ButtonOperation.Action;
                            anInfo.Message = SolTr.Translate("The indicators have been cleared.");
                            break;
                        }
                    case "CalculateIndicators":
                        {
                            // Recomputes every business function first and then every domain, each
                            // list ordered by LevelIDNum.
                            AlfaSql sql = new AlfaSql("BusinessFunction", "LevelIDNum");
                            AlfaDataSet ds = Cntx.GetDataSet(sql);

                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaDataSet dsInd = evMngr.GetObjectIndicatorsDataSet(ds[i].Reference);
                                evMngr.DataSetForCalculate = dsInd;
                                // ComputeIndicators is switched on only around
                                // CreateIndicatorDataSet, so the shared manager is left with it
                                // off after each object.
                                evMngr.ComputeIndicators = true;
                                AlfaDataSet dsRes = evMngr.CreateIndicatorDataSet(ds[i].Reference, dsInd, false, null);
                                evMngr.ComputeIndicators = false;
                                // Each object is saved in its own transaction, so one failed save
                                // does not stop the loop or undo earlier objects.
                                SaveDataSetIfNeeded(evMngr, ds[i].Reference, dsRes);
                            }

                            sql = new AlfaSql("Domain", "LevelIDNum");
                            ds = Cntx.GetDataSet(sql);

                            for (int i = 0; i < ds.Count; i++)
                            {
                                AlfaDataSet dsInd = evMngr.GetObjectIndicatorsDataSet(ds[i].Reference);
                                evMngr.DataSetForCalculate = dsInd;
                                evMngr.ComputeIndicators = true;
                                AlfaDataSet dsRes = evMngr.CreateIndicatorDataSet(ds[i].Reference, dsInd, false, null);
                                evMngr.ComputeIndicators = false;
                                SaveDataSetIfNeeded(evMngr, ds[i].Reference, dsRes);
                            }

                            anInfo.NextOperation = ButtonOperation.Action;
                            anInfo.Message = SolTr.Translate("The indicators have been successfully computed.");
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // A null DataSet means OnGetData did not finish, so there is nothing to edit.
                if (anObject.DataSet == null)
                    return;

                switch (anInfo.Name)
                {
                    case "GroupEdit":
                        {
                            // Hands the current aspect to the group edit through the
                            // presentation's globals.
                            anObject.Globals["Aspect"] = aspectRef;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Queries child domains (BelongsTo contains the row) and business functions (Domain
        /// contains the row), merges them, attaches them under the row and recurses into domain
        /// children only.
        /// </summary>
        private void CreateSubRows(AlfaDataSetRow aRow)
        {
            AlfaSql refSql = new AlfaSql("Domain", "LevelIDNum,LevelID,Name", "LevelIDNum");
            refSql.Where = "BelongsTo Contains '" + aRow.Reference?.ToString() + "'";
            AlfaDataSet dsSub1 = Cntx.GetDataSet(refSql);

            refSql = new AlfaSql("BusinessFunction", "LevelIDNum,LevelID,Name", "LevelIDNum");
            refSql.Where = "Domain Contains '" + aRow.Reference?.ToString() + "'";
            AlfaDataSet dsSub2 = Cntx.GetDataSet(refSql);

            AlfaDataSet ds = null;
            // Either set alone or both merged; when neither has rows the method returns, leaving
            // the row childless and its IsExpanded unchanged.
            if (dsSub1.Count != 0)
                ds = dsSub1;

            if (dsSub2.Count != 0)
            {
                if (ds != null)
                    ds.AddDataSet(dsSub2, false);
                else
                    ds = dsSub2;
            }

            if (ds == null) return;

            // Sorting runs on the merged set before LevelIDNum is removed.
            ds.Sort();

            // Rows with children are collapsed here; OnGetData later calls ExpandAllRows on the
            // whole tree.
            aRow.IsExpanded = false;

            ds.RemoveColumn("LevelIDNum");
            ds.JoinColumns("LevelID,Name", "Name");

            // Child rows get the same indicator columns as the roots, so column positions match
            // across levels.
            if (!evalTypeRef.IsEmpty)
            { 
                AddIndicatorColumns(ds);
                FillDataSetWithIndicatorValues(ds);
            }

            aRow.AddRows(ds.Rows);

            // Business functions are leaves; only domain children can have further rows.
            int nDomainClassID = Cntx.GetClassId("Domain");

            for (int i=0;i< ds.Count; i++)
            {
                if (ds[i].Reference.ClassId == nDomainClassID)
                    CreateSubRows(ds[i]);
            }
        }

        /// <summary>
        /// The filter is built in prefix form; with an empty aspect it reads "(AND Aspect IS NULL
        /// (OR Object TypeOf '&lt;business function id&gt;' Object TypeOf '&lt;domain id&gt;')
        /// IndicatorType ContainsOr '&lt;type refs&gt;')".
        /// </summary>
        private void CreateIndicatorDataSet()
        {
            int nBusFuncClassID = Cntx.GetClassId("BusinessFunction");
            int nDomainClassID = Cntx.GetClassId("Domain");

            AlfaSql refSql = new AlfaSql("Indicator", "Value,SemanticValue,Object,IndicatorType");
            refSql.Where = "(AND ";
            if (aspectRef.IsEmpty)
                refSql.Where += "Aspect IS NULL ";
            else
                refSql.Where += "Aspect Contains '" + aspectRef?.ToString() + "' ";
            refSql.Where += "(OR Object TypeOf '" + nBusFuncClassID + "' Object TypeOf '" + nDomainClassID + "') ";

            EvaluationType evType = evMngr.GetEvaluationType(evalTypeRef);
            AlfaRefArray refIndTypes = evType.GetIndicatorTypeReferences();
            refSql.Where += "IndicatorType ContainsOr '" + refIndTypes.ToCommaString() + "'";
            refSql.Where += ")";

            dsIndicators = Cntx.GetDataSet(refSql);

            // A separate manager is used here, and it has no Aspect assigned.
            EvaluationManager evMngr1 = new EvaluationManager(Cntx);
            for (int i=0;i<dsIndicators.Count;i++)
            {
                IndicatorType indType = evMngr1.GetIndicatorType(dsIndicators.GetReference(i, "IndicatorType"));
                // Rows whose indicator type cannot be resolved keep their stored SemanticValue.
                if (indType == null) continue;
                double dValue = dsIndicators.GetReal(i, "Value");
                dsIndicators.PutValue(i, "SemanticValue", indType.GetSemanticValueTr(dValue));
            }

            // The per-object index is built once and reused for every level of the tree.
            dsHash = dsIndicators.CreateHashTableForColumn("Object");
        }

        private void AddIndicatorColumns(AlfaDataSet ds)
        {
            EvaluationType evType = evMngr.GetEvaluationType(evalTypeRef);

            // One Picture column per indicator type, in evaluation type order, headed by ShortName
            // or by Name when ShortName is empty.
            for(int i=0;i<evType.IndicatorTypes.Count;i++)
            {
                IndicatorType indType = evType.IndicatorTypes[i];
                string strName = indType.ShortName;
                if (strName == "")
                    strName = indType.Name;
                ds.AddColumn(strName, AlfaValueType.Picture, false);
            }
        }

        private void FillDataSetWithIndicatorValues(AlfaDataSet ds)
        {
            EvaluationType evType = evMngr.GetEvaluationType(evalTypeRef);
            for(int i=0;i<ds.Count;i++)
            {
                // Rows for objects with no indicators stay blank.
                AlfaIntArray refBlock = (AlfaIntArray)dsHash[ds[i].Reference];
                if (refBlock == null) continue;

                for(int j=0;j<refBlock.Count;j++)
                {
                    AlfaReference refIndType = dsIndicators.GetReference(refBlock[j], "IndicatorType");
                    AlfaStrValue strVal = (AlfaStrValue)dsIndicators.GetValue(refBlock[j], "SemanticValue");
                    double dVal = dsIndicators.GetReal(refBlock[j], "Value");
                    // double.MinValue is treated as no value, and the cell is left empty.
                    if (dVal == double.MinValue) continue;

                    int nIndTypeIndex = evType.GetIndicatorTypeIndex(refIndType);
                    IndicatorType indType = evType.IndicatorTypes[nIndTypeIndex];
                    // Column 0 holds the name, so indicator type index 2 lands in column 3.
                    int nCol = nIndTypeIndex + 1;

                    if (bShowIndiactorAsPicture)
                    {
                        string strIcon = indType.GetIndicatorPicture(dVal);
                        // An empty picture name leaves the cell blank; otherwise the "Icon:"
                        // prefix marks the value as an icon.
                        if (strIcon != "")
                        {
                            strIcon = "Icon:" + strIcon;
                            ds[i][nCol].Set(strIcon);
                        }
                    }
                    else
                    {
                        ds[i][nCol].Set(strVal);
                    }
                }
            }
        }

        /// <summary>
        /// Takes a lock built from EvaluationManager.LockString and the object reference, then
        /// commits only if UpdateEvaluation returns normally; any exception is swallowed and the
        /// transaction is ended without success.
        /// </summary>
        private void SaveDataSetIfNeeded(EvaluationManager evMngr, AlfaReference aSemRef, AlfaDataSet ds)
        {
            Cntx.StartTransaction();
            bool bSuccess = false;
            try
            {
                Cntx.SetTrLock(EvaluationManager.LockString + aSemRef);
                evMngr.UpdateEvaluation(aSemRef, ds, true);
                bSuccess = true;
            }
            catch
            {
            }
            finally
            {
                Cntx.EndTransaction(bSuccess);
            }
        }

    }
}
