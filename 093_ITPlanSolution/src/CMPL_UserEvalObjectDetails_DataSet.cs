/*
 * Lists the indicators held in the global "CMPL_Indicators" array, each joined to its
 * ComplianceControl through the indicator's Aspect, and filtered by a control-name pattern and an
 * optional pending-only flag taken from the context record. Columns and captions come from the
 * configured show and sort properties of both classes. When the user runs UpdateControls,
 * OnBeforeEdit turns the selected rows (or all rows if none are selected) into an indicator block,
 * and stores each row's Aspect control reference as the global "CMPL_Steps". OnBeforeEdit relies
 * on the Aspect column that OnGetData adds.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class CMPL_UserEvalObjectDetails_DataSet : AlfaSolutionPresentationObject
    {
        public CMPL_UserEvalObjectDetails_DataSet() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = null;
                // Both classes are named as configurable before ReadDefinition runs.
                this.configurableClasses = "ComplianceControl,ComplianceIndicator";
                ReadDefinition(anObject);
                AlfaStrArray indShowProps = new AlfaStrArray(vx.GetClassShowProps("ComplianceIndicator"), ',');
                    // Aspect is included because OnBeforeEdit reads the ComplianceIndicator.Aspect
                    // column from each row.
                    indShowProps.Adjoin("SemanticValue");
                    indShowProps.Adjoin("Comments");
                    indShowProps.Adjoin("Aspect");
                AlfaStrArray indSortProps = new AlfaStrArray(vx.GetClassSortProps("ComplianceIndicator"), ',');
                    indSortProps.Adjoin("SemanticValue");
                // Control properties are kept without a prefix; the prefix is added only when the
                // query text is built.
                AlfaStrArray ctrlShowProps = new AlfaStrArray(vx.GetClassShowProps("ComplianceControl"), ',');
                AlfaStrArray ctrlSortProps = new AlfaStrArray(vx.GetClassSortProps("ComplianceControl"), ',');
                AlfaRefImageArray indicators = (AlfaRefImageArray)ComplianceManager.GetGlobalVar(Cntx, "CMPL_Indicators");
                string ctrlPattern = Cntx.GetStrValue(anObject.ContextReference, "ControlPattern");
                ctrlPattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(ctrlPattern);
                // The pattern gets automatic wildcards and then passes through
                // AlfaSql.GetSqlString, because it is placed inside quotes in the LIKE clause
                // below.
                ctrlPattern = AlfaSql.GetSqlString(ctrlPattern);
                bool showOnlyPending = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyPending");
                AlfaRefArray refList = new AlfaRefArray();
                for (int i = 0; i < indicators.Count; i++)
                    refList.Add(indicators[i].Reference);
                // Unlike the object-details handler, there is no early return here, so the query
                // runs even when refList is empty.
                AlfaSelectSql sql = new AlfaSelectSql("ComplianceIndicator", refList, 
                    indShowProps.ToCommaString("ComplianceIndicator.") + ", " + ctrlShowProps.ToCommaString("ComplianceControl."),
                    indSortProps.ToCommaString("ComplianceIndicator.") + "," + ctrlSortProps.ToCommaString("ComplianceControl."));
                // The inner join drops any indicator whose Aspect does not match a control's
                // RefStr.
                sql.Join = "INNERJOIN ComplianceControl ON ComplianceIndicator.Aspect = ComplianceControl.RefStr";
                if (ctrlPattern != "")
                    sql.Where = "ComplianceControl.Name LIKE '" + ctrlPattern + "'";
                // The pending filter is combined in prefix form; for example, Where
                // "ComplianceControl.Name LIKE 'AC%'" becomes "(AND ComplianceControl.Name LIKE
                // 'AC%' ComplianceIndicator.Value IS NULL)".
                if (showOnlyPending)
                    sql.Where = "(AND " + sql.Where + " ComplianceIndicator.Value IS NULL)";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // Captions use each property's caption for its class, and the unprefixed names are
                // used to locate the prefixed result columns.
                for (int i = 0; i < indShowProps.Count; i++)
                    ds.Info.CreateColInfo(Cntx.GetPropertyCaption("ComplianceIndicator", indShowProps[i], true), 
                        ds.GetColIndex("ComplianceIndicator." + indShowProps[i]));
                for (int i = 0; i < ctrlShowProps.Count; i++)
                    ds.Info.CreateColInfo(Cntx.GetPropertyCaption("ComplianceControl", ctrlShowProps[i], true), 
                        ds.GetColIndex("ComplianceControl." + ctrlShowProps[i]));
                anObject.DataSet = ds;
                // With no rows, UpdateControls is disabled and the caption reports that nothing
                // was found; otherwise it shows the row count.
                if (ds == null || ds.Count == 0)
                    anObject.EnableButton("UpdateControls", false);
                if (!AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
                    anObject.CaptionBarString = string.Format(SolTr.Translate("{0} object(s) have been found."), anObject.DataSet.Count.ToString());
                else
                    anObject.CaptionBarString = SolTr.Translate("No objects have been found.");
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
        public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Name == "UpdateControls")
                {
                    AlfaDataSet ds = anObject.DataSet;
                    // An empty selection means the action applies to every row.
                    AlfaRefArray selRefs = ds.Selection;
                    if (selRefs.Count == 0)
                        selRefs = ds.GetRowsReferences();
                    AlfaRefImageArray refs = new AlfaRefImageArray();
                    AlfaRefArray objRefs = new AlfaRefArray();
                    for (int i = 0; i < selRefs.Count; i++)
                    {
                        AlfaDataSetRow row = ds.Rows.FindRowByReference(selRefs[i]);
                        // Each indicator reference is wrapped with the image "Indicator" for the
                        // block handed to the edit.
                        AlfaRefImage refImg = new AlfaRefImage(selRefs[i], "Indicator");
                        refs.Add(refImg);
                        // The Aspect column holds the control reference, so CMPL_Steps here lists
                        // controls, one for each block entry, in the same order.
                        AlfaReference objRef = row.GetReference(ds.GetColIndex("ComplianceIndicator.Aspect"));
                        objRefs.Add(objRef);
                    }
                    if (refs.Count == 0)
                    {
                        // With no rows, the user gets a message and the dialog closes instead of
                        // editing.
                        anInfo.Message = SolTr.Translate("No objects have been found for the selected compliance control.");
                        anInfo.NextOperation = ButtonOperation.Close;
                    }
                    else
                    {
                        anInfo.RefImageBlock = refs;
                        ComplianceManager.AddGlobalVar(Cntx, "CMPL_Steps", objRefs);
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
