/*
 * Lets a user enter values of one indicator type for an object across every time series. Entry
 * takes the indicator type from the view globals and runs SQL that left-joins each series with
 * this object's indicator rows for that type. Series without a value therefore appear as rows with
 * empty cells, ordered by series date. Each row gets the series reference, a translated semantic
 * value derived from its numeric value, and a pick range. The header builds encoded HTML, the
 * presentation callback hands over the cached set, and a confirmed exit deletes or updates one
 * indicator per row.
 */
using System;
using System.Drawing;
using System.Net;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class Object_TimeSeriesIndicator_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// Grid data built once in OnEnterView and returned as-is by OnGetDataSet. It stays null
        /// when no indicator type is given.
        /// </summary>
        private AlfaDataSet dataSet;
        private IndicatorType indType;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                aView.CheckUniqueKey = false;
                indType = (IndicatorType)aView.Globals["IndicatorType"];
                // Without an indicator type the handler stops here, leaving dataSet null.
                if (indType == null)
                    return;

                AlfaClass tsClass = Cntx.FindClassByName("IndicatorTimeSeries");
                AlfaClass indicatorClass = Cntx.FindClassByName("AspectIndicator");
                // The join condition restricts indicator rows to this object and indicator type,
                // so every series appears exactly once per matching indicator row or once with
                // null values.
                string sql = string.Format("SELECT {0}.REFSTR TS_REFSTR, {0}.NAME SERIES, {1}.VALUE VAL, {1}.SEMANTICVALUE SEMANTICVALUE, {1}.COMMENTS COMMENTS, {1}.UPDATETIME UPDATETIME " +
                                            "FROM {0} LEFT JOIN {1} ON ({1}.ASPECT = {0}.REFSTR AND {1}.OBJECT = '{2}' AND {1}.INDICATORTYPE = '{3}') ORDER BY {0}.A_DATE",
                                            tsClass.DBTableName, indicatorClass.DBTableName, aView.BaseReference, indType.Reference);
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sql);
                int colInd = ds.GetColIndex("COMMENTS");
                // COMMENTS is marked as memo, so it is edited as a multi-line text cell.
                ds.ValueTypes[colInd] = AlfaValueType.Memo;
                for (int i = 0; i < ds.Count; ++i)
                {
                    // The row reference becomes the series reference, which OnExitView later
                    // passes as tsRef.
                    ds[i].Reference = new AlfaReference(ds.GetString(i, "TS_REFSTR"));
                    double val = ds.GetReal(i, "VAL");
                    int semColInd = ds.GetColIndex("SEMANTICVALUE");
                    // The stored SEMANTICVALUE is replaced by the translated label computed from
                    // VAL, and the indicator's range data set becomes the cell's pick list.
                    ds[i][semColInd].Set(indType.GetSemanticValueTr(val));
                    ds.CreateCellInfo(i, semColInd, false).Range = indType.RangeDataSet;
                }

                ds.Info = new AlfaDataSetInfo();
                // The Series column is shown in the scheme's data set font in bold, and the other
                // visible columns get translated captions.
                ds.Info.CreateColInfo(SolTr.Translate("Series"), ds.GetColIndex("SERIES"), 30).TextFont =
                    ds.GetFont(Cntx.ModelSource.GuiScheme.DSFont.Name, Cntx.ModelSource.GuiScheme.DSFont.Size, FontStyle.Bold);
                ds.Info.CreateColInfo(SolTr.Translate("Value"), ds.GetColIndex("SEMANTICVALUE"), 30, false);
                ds.Info.CreateColInfo(SolTr.Translate("Comments"), ds.GetColIndex("COMMENTS"), 30, false);
                ds.Info.CreateColInfo(SolTr.Translate("Update Time"), ds.GetColIndex("UPDATETIME"), 10);
                dataSet = ds;               
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetHeader")]
        public string OnGetHeader(IAlfaView aView)
        {
            try
            {
                // Builds a caption like "Evaluation for <class>: <name>" and takes the subcaption
                // colour from the GUI scheme.
                string objClass = Cntx.GetClassName(aView.BaseReference.ClassId);
                string objName = Cntx.GetStrValue(aView.BaseReference, "Name");
                objName = string.Format(SolTr.Translate("Evaluation for {0}: {1}"), objClass, objName);
                string indName = indType.Name;
                string indComment = indType.Comments;
                TextAttributes ta = new TextAttributes(Cntx.ModelSource.GuiScheme.AppFont);
                ta.Color = Cntx.ModelSource.GuiScheme.ViewSubcaptionFontColor;

                // The object caption and indicator name are bold, and the indicator comment
                // follows after a blank line. Empty parts are omitted, and all texts are
                // HTML-encoded.
                string hdrStr = "<html>";
                hdrStr += "<body>\r\n";
                hdrStr += "<p style=\"" + ta.ToHtmlStyleString() + "\">";
                hdrStr += "<b>" + WebUtility.HtmlEncode(objName) + "</b><br/>\r\n";
                if (indName != "")
                    hdrStr += "<b>" + WebUtility.HtmlEncode(indName) + "</b>\r\n";
                if (indComment != "")
                    hdrStr += "<br/><br/>" + WebUtility.HtmlEncode(indComment) + "\r\n";
                hdrStr += "</p>\r\n";
                hdrStr += "</body></html>";

                return hdrStr;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
                // On error, the header text falls back to "None".
                return "None";
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.DataSet = dataSet;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            try
            {
                // Rows are read back from the dsIndicators control, and nothing is done when it is
                // empty.
                AlfaDataSet ds = aView.GetControlDataSet("dsIndicators");
                if (AlfaDataSet.IsNullOrEmpty(ds))
                    return;

                AlfaClass indicatorClass = Cntx.FindClassByName("AspectIndicator");

                for (int i = 0; i < ds.Count; ++i)
                {
                    AlfaReference tsRef = ds[i].Reference;
                    // Trimming makes a whitespace-only value count as blank, so the row's
                    // indicator is deleted.
                    string semStr = ds.GetString(i, "SEMANTICVALUE", false).Trim();
                    string comments = ds.GetString(i, "COMMENTS");
                    // The numeric value is derived from the semantic label through the indicator
                    // type, before deciding between delete and update.
                    double val = indType.GetNumericValue(semStr);

                    // If no semantic value provided, then remove indicator by executing delete command
                    // Otherwise, update the indicator using update command
                    if (semStr == "")
                        Cntx.ModelSource.DeleteIndicator(indicatorClass.Name, indType.Reference, tsRef, aView.BaseReference);
                    else
                        Cntx.ModelSource.UpdateIndicator(indicatorClass.Name, indType.EvTypeReference, indType.Reference, tsRef, aView.BaseReference, val, semStr, comments, DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
