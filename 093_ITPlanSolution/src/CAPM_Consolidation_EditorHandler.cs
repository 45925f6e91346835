/*
 * Builds a grid that sets each evaluator's Current and Plan indicator values for one object side
 * by side, per aspect of a capability map, and then saves the values of its last row as indicator
 * instances owned by the evaluation owner. OnEnterView takes the map from the view globals and
 * reads the map's summary evaluation type and the object's owner. OnGetEvaluationData then builds
 * the grid into the dsRes field. OnExitView validates and writes only that last row, inside a
 * transaction. Row and column positions are computed in OnGetEvaluationData and computed again in
 * OnExitView, so the two methods must change together.
 */
using System;
using System.Net;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using FlexCel.Core;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class CAPM_Consolidation_EditorHandler : AlfaExecutable
    {
        private CapabilityEvaluationManager evMngr;
        /// <summary>
        /// Grid built by OnGetEvaluationData and read back by OnExitView; it stays null if no grid
        /// was ever built, and then nothing is saved.
        /// </summary>
        private AlfaDataSet dsRes;

        /// <summary>
        /// Map, summary evaluation type and owner are filled by OnEnterView and used by every later
        /// handler; they start as Empty so the IsEmpty checks work before that.
        /// </summary>
        AlfaReference mapRef = AlfaReference.Empty;
        AlfaReference evTypeRef = AlfaReference.Empty;
        AlfaReference evaluatorRef = AlfaReference.Empty;
        AlfaReference ownerRef = AlfaReference.Empty;

        public CAPM_Consolidation_EditorHandler()
        {
        }

        private CapabilityEvaluationManager CreateEvaluationManager()
        {
            CapabilityEvaluationManager evMngr = new CapabilityEvaluationManager(Cntx, mapRef);
            evMngr.Evaluator = evaluatorRef;
            return evMngr;
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The map must come in through the view globals; a null value aborts entry with an
                // error and leaves the other references Empty.
                mapRef = (AlfaReference)aView.Globals["CapabilityMap"];
                if (mapRef == null)
                {
                    throw new AlfaSolutionException(SolTr.Translate("CapabilityMap is not in the global variables."));
                }
                // The evaluation type comes from the map and the owner from the edited object;
                // either may be Empty, and then OnGetEvaluationData shows no grid.
                evTypeRef = Cntx.GetRefValue(mapRef, "SummaryEvaluationType");
                ownerRef = Cntx.GetRefValue(aView.BaseReference, "EvaluationOwner");
                aView.Caption = SolTr.Translate("Consolidate Aspect Evaluations");
                aView.CheckUniqueKey = false;
                evMngr = CreateEvaluationManager();
            }
            catch (Exception e)
            {
                // Failures are recorded in the view's error state instead of being thrown to the
                // caller.
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Builds the HTML header: a line for the consolidated object, plus an owner line only when
        /// the owner has a non-empty name; all text is HTML-encoded, and on any error the view
        /// error state is set and the string "None" is returned.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public string OnGetHeader(IAlfaView aView)
        {
            try
            {
                string classStr = Cntx.GetClassName(aView.BaseReference.ClassId);
                string nameStr = Cntx.GetStrValue(aView.BaseReference, "Name");
                nameStr = string.Format(SolTr.Translate("The evaluation for {0}: {1} has been consolidated."), classStr, nameStr);
                string ownerStr = Cntx.GetStrValue(ownerRef, "Name");
                if (ownerStr != "")
                {
                    ownerStr = string.Format(SolTr.Translate("Evaluation Owner: {0}"), ownerStr);
                }
                TextAttributes attributes = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
                attributes.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;
                string headerHtml = "<html>";
                headerHtml += "<body>\r\n";
                headerHtml += "<p style=\"" + attributes.ToHtmlStyleString() +
                    "\">";
                headerHtml += WebUtility.HtmlEncode(nameStr) + "\r\n";
                if (ownerStr != "")
                {
                    headerHtml += "<br/>" + WebUtility.HtmlEncode(ownerStr) + "\r\n";
                }
                headerHtml += "</p>\r\n";
                headerHtml += "</body></html>";
                return headerHtml;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
                return "None";
            }
        }

        /// <summary>
        /// With aspects, each aspect gets one header row followed by one row per evaluator (owner
        /// first), and a Consolidated row closes the grid; without aspects the rows are just the
        /// evaluators. Example with 2 aspects and 3 evaluators: rows 0 and 4 are aspect headers,
        /// rows 1-3 and 5-7 are evaluators, and row 8 is Consolidated.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetEvaluationData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The map's evaluation groups become the evaluator list; the first column is
                // renamed Evaluator and sorting is dropped, so the row order set below is kept.
                AlfaRefArray evArr = Cntx.GetRefArrayValue(mapRef, "EvaluationGroups");
                AlfaDataSet dsEv = Cntx.GetDataSet(evArr, "Name", "Name");
                dsEv.Columns[0] = "Evaluator";
                dsEv.SortColumns.Clear();
                dsEv.CurrentSortColumn = "";
                // Aspects are the CapabilityAspect instances linked to this map, sorted by name.
                AlfaSql sql = new AlfaSql("CapabilityAspect", "Name", "Name");
                sql.Where = "CapabilityMap Contains '" + mapRef + "'";
                AlfaDataSet dsAsp = Cntx.GetDataSet(sql);
                // Each missing piece (owner, evaluation type, evaluators, resolved type, owner not
                // among the groups) returns without an error, before anObject.DataSet is set, and
                // dsRes keeps whatever it held before.
                if (ownerRef.IsEmpty)
                {
                    return;
                }

                if (evTypeRef.IsEmpty)
                {
                    return;
                }

                if (dsEv.Count == 0)
                {
                    return;
                }

                EvaluationType evType = new EvaluationManager(Cntx).GetEvaluationType(evTypeRef);
                if (evType == null)
                {
                    return;
                }
                int iOwner = dsEv.Rows.IndexOf(ownerRef);
                if (iOwner == -1)
                {
                    return;
                }

                // Moving the owner to index 0 makes it the first evaluator under each aspect, the
                // row painted dark blue. It also shifts every evaluator index used to place values
                // below.
                if (iOwner > 0)
                {
                    AlfaDataSetRow row = dsEv[iOwner];
                    dsEv.Rows.RemoveAt(iOwner);
                    dsEv.Rows.Insert(0, row);
                }
                // Without aspects the grid is a copy of the evaluator list with a single Evaluator
                // header and no Consolidated row, so the last evaluator row is the row that
                // receives values without aspect and that OnExitView saves.
                if (dsAsp.Count == 0)
                {
                    dsRes = Cntx.CreateDataSet("", "");
                    dsRes.CopyFrom(dsEv);
                    dsRes.Info = new AlfaDataSetInfo();
                    dsRes.Info.CreateColInfo("", -1).CreateColInfo(SolTr.Translate("Evaluator"), dsRes.GetColIndex("Evaluator"), 40);
                }
                else
                {
                    // Each aspect row carries the aspect reference and name; each evaluator row
                    // beneath it carries the evaluator reference.
                    dsRes = Cntx.CreateDataSet("", "");
                    dsRes.AddColumn("Aspect", AlfaValueType.String, false);
                    dsRes.AddColumn("Evaluator", AlfaValueType.String, false);
                    for (int i = 0; i < dsAsp.Count; i++)
                    {
                        dsRes.AddEmptyRow(dsAsp[i].Reference);
                        dsRes.PutValue(dsRes.Count - 1, "Aspect", dsAsp.GetString(i, "Name"));
                        for (int j = 0; j < dsEv.Count; j++)
                        {
                            dsRes.AddEmptyRow(dsEv[j].Reference);
                            dsRes.PutValue(dsRes.Count - 1, "Evaluator", dsEv.GetString(j, "Evaluator"));
                            if (j == 0)
                            {
                                dsRes[dsRes.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.DarkBlue);
                            }
                        }
                    }
                    dsRes.Info = new AlfaDataSetInfo();
                    AlfaDataSetColInfo dsInfo = dsRes.Info.CreateColInfo("", -1);
                    dsInfo.CreateColInfo(SolTr.Translate("Aspect"), dsRes.GetColIndex("Aspect"), 30);
                    dsInfo.CreateColInfo(SolTr.Translate("Evaluator"), dsRes.GetColIndex("Evaluator"), 30);
                }
                // The Consolidated row is appended last and has no reference; OnExitView finds it
                // at Count - 1.
                if (dsAsp.Count > 0)
                {

                    dsRes.AddEmptyRow();
                    dsRes[dsRes.Count - 1].RowInfo = new AlfaDataSetRowInfo(Color.Black, Color.BlanchedAlmond);
                    dsRes.PutValue(dsRes.Count - 1, "Aspect", "Consolidated:");
                }
                string sCurrent = SolTr.Translate("Current");
                string sPlan = SolTr.Translate("Plan");
                // colCount is the number of fixed columns. Indicator type i uses column colCount +
                // 2i for Current and colCount + 2i + 1 for Plan; for example, with 2 fixed columns
                // the third type uses columns 6 and 7.
                int colCount = dsRes.Columns.Count;
                for (int i = 0; i < evType.IndicatorTypes.Count; i++)
                {
                    // Only the text after the last dot of the visualization name is used, for both
                    // the column names and the group header.
                    AlfaStrArray arr = new AlfaStrArray(((IndicatorVisualization)evType.IndicatorTypes[i]).Name, '.');
                    string name = arr[arr.Count - 1];
                    dsRes.AddColumn(name + "Current", AlfaValueType.Real, false);
                    dsRes.AddColumn(name + "Plan", AlfaValueType.Real, false);

                    AlfaDataSetColInfo dsInfo = dsRes.Info.CreateColInfo(name, -1);
                    dsInfo.CreateColInfo(sCurrent, colCount + i * 2, 10).Alignment = HorizontalAlignment.Center;
                    dsInfo.CreateColInfo(sPlan, colCount + i * 2 + 1, 10).Alignment = HorizontalAlignment.Center;
                }
                // Every indicator cell of the last row gets a cell info up front, so SaveValue
                // always finds one; when no stored indicator set its tag, a new instance is
                // created.
                for (int iCol = colCount; iCol < dsRes.Columns.Count; iCol++)
                {
                    dsRes.CreateCellInfo(dsRes.Count - 1, iCol, false);
                }

                // Loads stored indicators for this map, edited object and evaluation type that
                // have the Current or the Plan flag; their Aspect and Evaluator columns decide the
                // target cell.
                sql = new AlfaSql("CapabilityIndicator", "Name,Value,SemanticValue,IndicatorType,Flag,Aspect,Evaluator", "Name");
                sql.Where = "(AND Map CONTAINS '" + mapRef + "'" +
                    " Object CONTAINS '" + anObject.BaseReference + "'" +
                    " EvaluationType CONTAINS '" + evTypeRef + "'" +
                    " (OR Flag = " + (int)IndicatorTypeFlag.Current + " Flag = " + (int)IndicatorTypeFlag.Plan + ") ";
                sql.Where += ")";

                AlfaDataSet dsIndicators = Cntx.GetDataSet(sql);
                AlfaRefArray indTypeRefs = evType.GetIndicatorTypeReferences();
                for (int i = 0; i < dsIndicators.Count; i++)
                {

                    double val = dsIndicators.GetReal(i, "Value");
                    // double.MinValue is treated as unset and is not shown. Zero is treated the same
                    // way for evaluator rows.
                    if (val == double.MinValue || (val == 0 && !dsIndicators.GetReference(i, "Aspect").IsEmpty))
                    {
                        continue;
                    }
                    // Indicators are dropped when their evaluator is outside the map's groups,
                    // their type is outside the evaluation type, or their aspect is outside the
                    // map.
                    AlfaReference aRef = dsIndicators.GetReference(i, "Evaluator");
                    int iEv = dsEv.Rows.IndexOf(aRef);
                    if (iEv == -1)
                    {
                        continue;
                    }
                    IndicatorTypeFlag flag = (IndicatorTypeFlag)dsIndicators.GetInt(i, "Flag");
                    aRef = dsIndicators.GetReference(i, "IndicatorType");
                    int iInd = indTypeRefs.IndexOf(aRef);
                    if (iInd == -1)
                    {
                        continue;
                    }
                    // A Plan value sits one column to the right of the Current value of the same
                    // type.
                    int iCol = colCount + iInd * 2;
                    if (flag == IndicatorTypeFlag.Plan)
                    {
                        iCol++;
                    }
                    int iRow = iEv;
                    AlfaReference aspRef = dsIndicators.GetReference(i, "Aspect");
                    if (!aspRef.IsEmpty)
                    {
                        int iAsp = dsAsp.Rows.IndexOf(aspRef);
                        if (iAsp == -1)
                        {
                            continue;
                        }
                        // Each aspect block is 1 header row plus dsEv.Count evaluator rows.
                        // Example with 3 evaluators: iAsp 1 and iEv 2 give 1 + 1 + 3 + 2 = 7, the
                        // third evaluator under the second aspect.
                        iRow = iAsp + 1 + iAsp * dsEv.Count + iEv;
                    }
                    else
                    {
                        // An indicator without aspect goes to the last row whatever its evaluator,
                        // and its instance reference goes into the cell tag so that saving updates
                        // it. If several land in one cell, the one read last sets both the value
                        // and the tag.
                        iRow = dsRes.Count - 1;
                        AlfaDataSetCellInfo cellInfo = dsRes.GetCellInfo(iRow, iCol);
                        if (cellInfo == null)
                        {
                            cellInfo = dsRes.CreateCellInfo(iRow, iCol, false);
                        }
                        cellInfo.Tag = dsIndicators[i].Reference;
                    }
                    dsRes[iRow][iCol].Set(val);
                }
                // The grid is shown with no row numbers and no row can be selected.
                dsRes.Info.ShowRowNumbers = false;
                dsRes.ClearSelect();
                for (int i = 0; i < dsRes.Count; i++)
                {
                    dsRes[i].IsSelectable = false;
                }
                anObject.DataSet = dsRes;
            }
            catch (Exception e)
            {
                // Errors are reported on the presentation object, and its DataSet is not replaced.
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Runs only when the view is closed with OK. bRes is reset to false so the finally block
        /// ends the transaction with false on every path that does not reach the end, including the
        /// early returns when no grid was built or the type cannot be resolved.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }
            Cntx.StartTransaction();
            bRes = false;
            try
            {
                if (dsRes == null)
                {
                    return;
                }
                int iRow = dsRes.Count - 1;
                EvaluationType evType = new EvaluationManager(Cntx).GetEvaluationType(evTypeRef);
                if (evType == null)
                {
                    return;
                }
                // The indicator columns are the last ones, after the fixed columns.
                int iCol = dsRes.Columns.Count - evType.IndicatorTypes.Count * 2;
                // All values are checked before any is saved, so an out-of-range value aborts with
                // no instance written or deleted. Example: 8 columns and 3 indicator types give
                // iCol 2.
                for (int i = 0; i < evType.IndicatorTypes.Count; i++)
                {
                    IndicatorType indType = evType.IndicatorTypes[i];
                    int j = iCol + i * 2;
                    CheckValue(indType, dsRes, iRow, j);
                    j++;
                    CheckValue(indType, dsRes, iRow, j);
                }
                for (int i = 0; i < evType.IndicatorTypes.Count; i++)
                {
                    IndicatorType indType = evType.IndicatorTypes[i];
                    int j = iCol + i * 2;
                    SaveValue(indType, aView.BaseReference, dsRes, iRow, j, IndicatorTypeFlag.Current);
                    j++;
                    SaveValue(indType, aView.BaseReference, dsRes, iRow, j, IndicatorTypeFlag.Plan);
                }
                bRes = true;
            }
            catch (AlfaLockException)
            {
                Exception e = new AlfaSolutionException(SolTr.Translate("Another user is currently changing the same data. Try to save again later, or close the dialog box by clicking the Cancel button."));
                aView.ErrorState.Set(e, AppError.Error);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
            finally
            {
                Cntx.EndTransaction(bRes);
            }
        }

        /// <summary>
        /// double.MinValue marks an empty cell and passes the check; any other value must lie
        /// within the type's MinValue and MaxValue, inclusive, or an error naming both bounds is
        /// thrown.
        /// </summary>
        private void CheckValue(IndicatorType indType, AlfaDataSet dsRes, int iRow, int iCol)
        {
            double val = dsRes[iRow].GetReal(iCol);
            if (val != double.MinValue)
            {
                if (val < indType.MinValue || val > indType.MaxValue)
                {
                    throw new AlfaSolutionException(string.Format(SolTr.Translate("The indicator value must be between {0} and {1}."),
                        indType.MinValue, indType.MaxValue));
                }
            }
        }

        /// <summary>
        /// Writes one cell of the last row to a CapabilityIndicator instance. A cell with no cell
        /// info is skipped; the tag, when set, is the reference of the stored indicator that was
        /// read into that cell. An emptied cell (double.MinValue) deletes that instance if there is
        /// one; otherwise the instance is created or fetched for update.
        /// </summary>
        private void SaveValue(IndicatorType indType, AlfaReference aSemRef, AlfaDataSet dsRes, int iRow, int iCol, IndicatorTypeFlag aFlag)
        {
            AlfaDataSetCellInfo cellInfo = dsRes.GetCellInfo(iRow, iCol);
            if (cellInfo == null)
            {
                return;
            }
            AlfaReference aRef = (AlfaReference)cellInfo.Tag;
            double val = dsRes[iRow].GetReal(iCol);
            if (val == double.MinValue)
            {
                if (aRef != null && !aRef.IsEmpty)
                {
                    Cntx.DeleteInstance(aRef);
                }
                return;
            }
            AlfaInstance aInst = null;
            if (aRef == null || aRef.IsEmpty)
            {
                aInst = Cntx.CreateInstance("CapabilityIndicator");
            }
            else
            {
                aInst = Cntx.GetInstanceForUpdate(aRef);
            }
            if (aInst == null)
            {
                throw new AlfaSolutionException(SolTr.Translate("Cannot create/update an instance of the class CapabilityIndicator."));
            }
            // All fields are rewritten on every save: the full indicator type name, the current
            // time, the owner as evaluator, and Main set to true.
            aInst.PutValue("Name", indType.Name);
            aInst.PutValue("UpdateTime", DateTime.Now);
            aInst.PutValue("EvaluationType", evTypeRef);
            aInst.PutValue("IndicatorType", indType.Reference);
            aInst.PutValue("Object", aSemRef);
            aInst.PutValue("Flag", (int)aFlag);
            aInst.PutValue("Map", mapRef);
            aInst.PutValue("Evaluator", ownerRef);
            aInst.PutValue("Value", val);
            string strVal = indType.GetSemanticValue(val);
            aInst.PutValue("SemanticValue", strVal);
            aInst.PutValue("Main", true);
        }
    }
}
