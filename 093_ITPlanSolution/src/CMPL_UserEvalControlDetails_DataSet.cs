/*
 * Lists the indicators held in the global "CMPL_Indicators" array, each joined to the object it
 * evaluates and filtered by an object-name pattern and an optional pending-only flag taken from
 * the context record. The object class for the join is taken from the first indicator's object.
 * When the user runs UpdateControls, OnBeforeEdit turns the selected rows (or all rows if none are
 * selected) into an indicator block, and stores the matching object references as the global
 * "CMPL_Steps". OnBeforeEdit works on the data set that OnGetData produced.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class CMPL_UserEvalControlDetails_DataSet : AlfaSolutionPresentationObject
    {
        public CMPL_UserEvalControlDetails_DataSet() : base() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Cleared first, so an early return or an exception leaves no earlier rows in
                // place.
                anObject.DataSet = null;
                ReadDefinition(anObject);
                // Show and sort columns are built the same way: configured properties plus
                // SemanticValue (and Comments for show, with duplicates removed), each prefixed
                // with the class name.
                AlfaStrArray showPropsArr = new AlfaStrArray(vx.GetClassShowProps("ComplianceIndicator"), ',');
                showPropsArr.Add("SemanticValue");
                showPropsArr.Add("Comments");
                showPropsArr.RemoveDuplications();
                for (int i = 0; i < showPropsArr.Count; i++)
                    showPropsArr[i] = "ComplianceIndicator." + showPropsArr[i];
                AlfaStrArray sortPropsArr = new AlfaStrArray(vx.GetClassSortProps("ComplianceIndicator"), ',');
                sortPropsArr.Add("SemanticValue");
                for (int i = 0; i < sortPropsArr.Count; i++)
                    sortPropsArr[i] = "ComplianceIndicator." + sortPropsArr[i];
                AlfaRefImageArray indicators = (AlfaRefImageArray)ComplianceManager.GetGlobalVar(Cntx, "CMPL_Indicators");
                string objPattern = Cntx.GetStrValue(anObject.ContextReference, "ObjectPattern");
                // The pattern gets automatic wildcards and then passes through
                // AlfaSql.GetSqlString, because it is placed inside quotes in the LIKE clause
                // below.
                objPattern = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(objPattern);
                objPattern = AlfaSql.GetSqlString(objPattern);
                bool showOnlyPending = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyPending");
                AlfaRefArray refList = new AlfaRefArray();
                for (int i = 0; i < indicators.Count; i++)
                    refList.Add(indicators[i].Reference);
                // With no indicators the handler returns here, leaving DataSet null and the
                // caption and buttons unchanged.
                if (refList.Count == 0)
                    return;
                AlfaReference firstObjRef = Cntx.GetRefValue(refList[0], "Object");
                // Only the first indicator's object decides the joined class; because the join is
                // inner, indicators whose objects belong to another class produce no rows.
                string objClass = Cntx.GetClassName(firstObjRef);

                // The object's ID and Name and the indicator's Object reference are selected too;
                // OnBeforeEdit reads the Object column.
                AlfaSelectSql sql = new AlfaSelectSql("ComplianceIndicator", refList, showPropsArr.ToCommaString() + "," + objClass + ".ID," + objClass + ".Name,ComplianceIndicator.Object",
                    sortPropsArr.ToCommaString() + "," + objClass + ".ID," + objClass + ".Name");
                sql.Join = "INNERJOIN " + objClass + " ON ComplianceIndicator.Object = " + objClass + ".RefStr";
                if (objPattern != "")
                    sql.Where = objClass + ".Name LIKE '" + objPattern + "'";
                // The pending filter is combined in prefix form; for example, Where "Server.Name
                // LIKE 'web%'" becomes "(AND Server.Name LIKE 'web%' ComplianceIndicator.Value IS
                // NULL)".
                if (showOnlyPending)
                    sql.Where = "(AND " + sql.Where + " ComplianceIndicator.Value IS NULL)";
                AlfaDataSet ds = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
                // The object's ID and Name columns come first, followed by the indicator columns
                // captioned with their translated aliases.
                ds.Info.CreateColInfo(Tr.Translate("ID"), ds.GetColIndex(objClass + ".ID"));
                ds.Info.CreateColInfo(Tr.Translate("Name"), ds.GetColIndex(objClass + ".Name"));
                for (int i = 0; i < showPropsArr.Count; i++)
                {
                    string prop = showPropsArr[i].Replace("ComplianceIndicator.", "");
                    string alias = vx.GetClassPropertyAlias("ComplianceIndicator", prop);
                    ds.Info.CreateColInfo(Tr.Translate(alias), ds.GetColIndex(showPropsArr[i]));
                }
                anObject.DataSet = ds;
                // With no rows, UpdateControls is disabled and the caption reports that nothing
                // was found; otherwise it shows the row count.
                if (ds == null || ds.Count == 0)
                    anObject.EnableButton("UpdateControls", false);
                if (anObject.DataSet != null && anObject.DataSet.Count > 0)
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
                // Only UpdateControls is prepared here; other actions pass through untouched.
                if (anInfo.Name == "UpdateControls")
                {
                    AlfaDataSet ds = anObject.DataSet;
                    AlfaRefArray selRefs = ds.Selection;
                    // An empty selection means the action applies to every row.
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
                        // The object reference is read from the ComplianceIndicator.Object column,
                        // so CMPL_Steps lines up one-for-one with the block entries.
                        AlfaReference objRef = row.GetReference(ds.GetColIndex("ComplianceIndicator.Object"));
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
