/*
 * Builds the HTML parts of the goal and indicator detail reports: a per-period grid of traffic
 * lights for a goal, a grid of indicator values with their lights, and the text comment of a goal
 * evaluation. Each handler takes its reference date from FilterBegin in the view context, which
 * GetFilters in the common view handler stores. The grid builders derive the period columns from
 * the goal's evaluation periodicity for that date's year. Each grid builder writes
 * CreateDocumentHead and then its table into a memory stream, reads the stream back as UTF-8 into
 * HtmlText, and records any failure on the object's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using ZendeLin;
using System.IO;
using System.Text;
using System.Drawing;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class VM_DetailReport_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Default empty color for public report full evaluation
        /// </summary>
        private Color emptyColor = Color.White;

        public VM_DetailReport_ViewHandler() : base()
        {
        }

        /// <summary>
        /// Get evaluation comment for goaleval based on goal period currently selected. aView.BaseReference is goal.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetEvaluationComment(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Data is cleared first so the control shows nothing when no evaluation matches. The
            // date of FilterBegin is passed as both ends of the range used for the lookup.
            aCtrl.Data = "";
            DateTime dt = Cntx.GetDateTimeValue(aView.ContextReference, "FilterBegin").Date;
            AlfaReference goalEvalRef = ValueManager30.GetGoalEvalution(Cntx, aView.BaseReference, dt, dt);
            if (goalEvalRef.IsEmpty) 
                return;
            // Only the first row's Description is shown; an evaluation with no readable row leaves
            // the control empty.
            AlfaDataSet ds = Cntx.GetDataSet(goalEvalRef, "Description", "");
            if (ds.Count > 0)
                aCtrl.Data = ds.GetString(0, "Description");
        }

        /// <summary>
        /// Method for graphic drawing all goaleval values in goal detail report
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetGoalAllEvals(AlfaPresentationHtml anObject)
        {
            // HtmlText is cleared up front so that an early return or a caught error leaves the
            // report empty.
            anObject.HtmlText = "";
            MemoryStream stream = new MemoryStream(1024);
            try
            {
                // FilterBegin is truncated to midnight. Its year is passed as both the first and
                // the last year of the period set, and the date itself picks the highlighted
                // column.
                DateTime dt = Cntx.GetDateTimeValue(anObject.ContextReference, "FilterBegin").Date;
                int yr = dt.Year;
                AlfaDataSet goalds = Cntx.GetDataSet(anObject.BaseReference, "EvaluationPeriodicity", "");
                // A goal record that cannot be read returns with empty HtmlText; the finally block
                // still closes the stream.
                if (goalds.Count == 0) return;
                TimePeriodicity periodicity = ValueManager30.ParsePeriodicity(goalds.GetString(0, "EvaluationPeriodicity"));
                AlfaDataSet dsPrds = ValueManager30.CreatePeriodDataSet(Cntx, periodicity, dt, yr, yr, false);
                DateTime foundStartDate = System.DateTime.MinValue, foundEndDate = System.DateTime.MinValue;
                // selPosition is the index of the period that contains dt, and it is used only to
                // give that header cell a white background.
                int selPosition = ValueManager30.FindPeriodOfDatum(dsPrds, ref foundStartDate, ref foundEndDate, dt); 

                //Initialize html text
                TextWriter sw = AlfaHtmlUtility.CreateHtmlWriter(stream);
                    // The head with its stylesheet must be written before the body; this method
                    // closes the body and html elements itself at the end.
                    this.CreateDocumentHead(sw);
                    sw.WriteLine("<body>");
                    sw.WriteLine("<div>");
                    sw.WriteLine("<table cellpadding=\"2px\" style=\"table-layout:fixed;width:100%;\">");                
                        // Each period column gets 100/n + 1 percent, using integer division; for 12
                        // monthly periods that is 9% each. The widths are emitted as <col>
                        // elements, after one for the 15% label column.
                        int wdt = (100/dsPrds.Count) + 1;
                        // A period set with no rows makes the width division above throw a
                        // divide-by-zero, which the catch records as error state.
                        sw.WriteLine("<col width=\"15%\"/>");
                        for (int k = 0; k < dsPrds.Count; k++)
                            sw.WriteLine("<col width=\"" + wdt.ToString() + "%\"/>");
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td class=\"label\" width=\"15%\"></td>");
                        for (int i = 0; i < dsPrds.Count; i++)
                        {
                            // Column 0 of each period row holds its display label, and the row's
                            // Tag holds an array whose first element is the period's begin date,
                            // used below for matching.
                            string prd = dsPrds[i].GetString(0, true);
                            if (i != selPosition)
                                sw.WriteLine("<td class=\"label\" >" + prd + "</td>");
                            else
                                sw.WriteLine("<td class=\"label\" style=\"background-color:#FFFFFF\">" + prd + "</td>");
                        }
                        sw.WriteLine("</tr>");
                        //Get goaleval data, current goal's evaluation period of year filter must exists and filter must exist
                        AlfaDataSet dsEvals = ValueManager30.GetGoalsPublicEvaluations(Cntx, new AlfaRefArray(anObject.BaseReference), "Goal,CurrentLight,ForecastLight,TimePeriodBegin,TimePeriodEnd", "TimePeriodBegin");
                        //Create a value array of previous,current,forecast traffic lights for all date time rows of dsPrds in goal evaluation calendar ordering
                        Color prevLight = this.emptyColor;
                        // Three parallel arrays hold one slot per period column, and every slot
                        // starts as emptyColor. Only periods with an evaluation starting on the
                        // same date receive colors.
                        Color[] prevVals = new Color[dsPrds.Count], currVals = new Color[dsPrds.Count], forVals = new Color[dsPrds.Count];
                        for (int i = 0; i < dsPrds.Count; i++)
                        {
                            prevVals[i] = this.emptyColor;
                            currVals[i] = this.emptyColor;
                            forVals[i] = this.emptyColor;

                            //Use date time rows
                            DateTime dPos = ((DateTime[])dsPrds.Rows[i].Tag)[0];
                            // Matching uses the exact TimePeriodBegin, so an evaluation that
                            // starts on any other date than the calendar row is not shown.
                            AlfaDataSetRow evalRow = dsEvals.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(dPos, AlfaValueType.DateTime));
                            if (evalRow != null)
                            {
                                // Previous carries the last light forward. A period with an
                                // evaluation shows the Current light of the most recent earlier
                                // period that had one, skipping periods without one. With
                                // evaluations only in periods 0 and 3, period 3's Previous equals
                                // period 0's Current, and period 0 has none.
                                if (prevLight != this.emptyColor)
                                    prevVals[i] = prevLight;

                                // Indexes 1 and 2 follow the requested field list, where index 0
                                // is Goal, so they read CurrentLight and ForecastLight.
                                currVals[i] = ValueManager30.GetColor(evalRow.GetString(1, true));
                                prevLight = currVals[i];
                                forVals[i] = ValueManager30.GetColor(evalRow.GetString(2, true));
                            }
                        }
                        sw.WriteLine("<tr>");
                            sw.WriteLine("<td class=\"label\" width=\"15%\">" + SolTr.Translate("Previous") + "</td>");
                            for (int i = 0; i < prevVals.Length; i++)
                            {
                                Color c = prevVals[i];
                                if (c != this.emptyColor)
                                    sw.WriteLine("<td width=\"15%\" bgcolor=\"" + System.Drawing.ColorTranslator.ToHtml(c) + "\"></td>");
                                else
                                    sw.WriteLine("<td width=\"15%\" style=\"border:solid 1 lightgray;\">&#160;</td>");
                            }
                        sw.WriteLine("</tr>");
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td class=\"label\" width=\"15%\">" + SolTr.Translate("Current") + "</td>");
                        for (int i = 0; i < currVals.Length; i++)
                        {
                            Color c = currVals[i];
                            if (c != this.emptyColor)
                                sw.WriteLine("<td width=\"15%\" bgcolor=\"" + System.Drawing.ColorTranslator.ToHtml(c) + "\"></td>");
                            else
                                sw.WriteLine("<td width=\"15%\" style=\"border:solid 1 lightgray;\">&#160;</td>");
                        }
                        sw.WriteLine("</tr>");
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td class=\"label\" width=\"15%\">" + SolTr.Translate("Forecast") + "</td>");
                        for (int i = 0; i < forVals.Length; i++)
                        {
                            Color c = forVals[i];
                            if (c != this.emptyColor)
                                sw.WriteLine("<td width=\"15%\" bgcolor=\"" + System.Drawing.ColorTranslator.ToHtml(c) + "\"></td>");
                            else
                                sw.WriteLine("<td width=\"15%\" style=\"border:solid 1 lightgray;\">&#160;</td>");
                        }
                        sw.WriteLine("</tr>");
                    sw.WriteLine("</div>");
                    sw.WriteLine("</table>");
                    sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                // Flush pushes the writer's buffered text into the memory stream before the stream
                // is rewound and read back from its start.
                sw.Flush();
                stream.Position = 0;
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                anObject.HtmlText = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Errors from data lookups, casts of the period Tags or the width division all end
                // here, and the report stays empty.
                anObject.ErrorState.Set(ex, AppError.Cancelled);
            }
            finally
            {
                // Closing the stream in finally releases it after success, an early return or an
                // error alike.
                stream.Close();
            }
        }

        /// <summary>
        /// Method for all indicator values and symbols in idc detail report
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public virtual void OnGetIDCAllValues(AlfaPresentationHtml anObject)
        {
            // Same layout as the goal grid, but the rows show indicator values with their lights.
            // The periodicity comes from the goal the indicator belongs to.
            anObject.HtmlText = "";
            MemoryStream stream = new MemoryStream(1024);
            try
            {
                DateTime dt = Cntx.GetDateTimeValue(anObject.ContextReference, "FilterBegin").Date;
                int yr = dt.Year;
                AlfaDataSet inds = Cntx.GetDataSet(anObject.BaseReference, "Goal,Template", "");
                // An indicator record that cannot be read returns with empty HtmlText. The goal's
                // periodicity is read from row 0 without a count check, so a missing goal record
                // ends in the catch.
                if (inds.Count == 0) return;
                AlfaReference goalRef = inds.GetReference(0, "Goal");
                AlfaReference templateRef = inds.GetReference(0, "Template");
                TimePeriodicity periodicity = ValueManager30.ParsePeriodicity(Cntx.GetDataSet(goalRef, "EvaluationPeriodicity", "").GetString(0, "EvaluationPeriodicity"));
                AlfaDataSet dsPrds = ValueManager30.CreatePeriodDataSet(Cntx, periodicity, dt, yr, yr, false);
                DateTime foundStartDate = System.DateTime.MinValue, foundEndDate = System.DateTime.MinValue;
                int selPosition = ValueManager30.FindPeriodOfDatum(dsPrds, ref foundStartDate, ref foundEndDate, dt); 
                
                //Initialize html text
                TextWriter sw = AlfaHtmlUtility.CreateHtmlWriter(stream);
                    this.CreateDocumentHead(sw);
                    // This body disables the context menu and scrolling through its attributes.
                    sw.WriteLine("<body leftmargin=0 topmargin=0 rightmargin=0 bottommargin=0 scroll=no style=\"border:none;overflow:auto;\"  oncontextmenu='return false;'>");
                    sw.WriteLine("<div>");
                    sw.WriteLine("<table cellpadding='2px' width='100%' style='table-layout:fixed;'>");
                        int wdt = (100/dsPrds.Count) + 1;
                        sw.WriteLine("<col width='15%'/>");
                        for (int k = 0; k < dsPrds.Count; k++)
                            sw.WriteLine("<col width='"+ wdt.ToString() +"%'/>");
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td class='label' width='15%'></td>");
                        for (int i = 0; i < dsPrds.Count; i++)
                        {
                            string prd = dsPrds[i].GetString(0, true);
                            // Header labels longer than three characters are cut to their first
                            // three and upper-cased, so a label such as "March" becomes "MAR".
                            // Shorter labels keep their case.
                            if (prd.Length > 3)
                                prd = prd.Substring(0,3).ToUpperInvariant();
                            if (i != selPosition)
                                sw.WriteLine("<td class='label' >" + prd + "</td>");
                            else
                                sw.WriteLine("<td class='label' style='background-color:#FFFFFF'>" + prd + "</td>");
                        }
                        sw.WriteLine("</tr>");
                        //Get idc data, current goal's evaluation period of year filter must exists and filter must exist
                        string fields = "Value,ForecastValue,TargetValue,TrafficLight,TrafficLightForecast,TimePeriodBegin,TimePeriodEnd";
                        // The column indexes used below follow the field list: 0 Value, 1
                        // ForecastValue, 2 TargetValue, 3 TrafficLight, 4 TrafficLightForecast.
                        AlfaDataSet dsInds = ValueManager30.GetGoalPublicIndicators(Cntx, goalRef, templateRef, fields, "TimePeriodBegin");
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td class='label' width='15%'>" + SolTr.Translate("Previous") + "</td>");
                        for (int i = 0; i < dsPrds.Count; i++)
                        {
                            // The first period has no predecessor, so its Previous cell is always
                            // empty.
                            if (i == 0)
                            {
                                sw.WriteLine("<td width='15%' style='border:solid 1 lightgray;'>&#160;</td>");
                            }
                            else
                            {
                                DateTime dPos = ((DateTime[])dsPrds.Rows[i].Tag)[0];
                                AlfaDataSetRow row = dsInds.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(dPos, AlfaValueType.DateTime));
                                // A Previous cell is filled only when the current period has an
                                // indicator row. It then shows the value and light of the period
                                // directly before, and stays empty if that period has none. Unlike
                                // the goal grid, nothing is carried forward across a gap.
                                if (row == null)
                                {
                                    sw.WriteLine("<td width='15%' style='border:solid 1 lightgray;'>&#160;</td>");
                                }
                                else
                                {
                                    dPos = ((DateTime[])dsPrds.Rows[i-1].Tag)[0];
                                    row = dsInds.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(dPos, AlfaValueType.DateTime));
                                    string prd = "";
                                    Color cPrd = this.emptyColor;
                                    if (row != null)
                                    {
                                        prd = row.GetString(0, true);
                                        cPrd = ValueManager30.GetColor(row.GetString(3, true));
                                    }
                                    // The value text is shown only together with a non-white
                                    // light. A row whose light maps to emptyColor gets an empty
                                    // cell even when it has a value.
                                    if (cPrd != this.emptyColor)
                                        sw.WriteLine("<td width='15%' bgcolor='" + System.Drawing.ColorTranslator.ToHtml(cPrd) + "'>" +prd+ "</td>");
                                    else
                                        sw.WriteLine("<td width='15%' style='border:solid 1 lightgray;'>&#160;</td>");
                                 }
                            }
                        }
                        sw.WriteLine("</tr>");
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td class='label' width='15%'>" + SolTr.Translate("Current") + "</td>");
                        for (int i = 0; i < dsPrds.Count; i++)
                        {
                            DateTime dPos = ((DateTime[])dsPrds.Rows[i].Tag)[0];
                            // Current cells show Value from column 0, colored by TrafficLight from
                            // column 3, for the indicator row starting on the period's begin date.
                            AlfaDataSetRow evalRow = dsInds.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(dPos, AlfaValueType.DateTime));
                            string prd = "";
                            Color cPrd = this.emptyColor;
                            if (evalRow != null)
                            {
                                prd = evalRow.GetString(0, true);
                                cPrd = ValueManager30.GetColor(evalRow.GetString(3, true));
                            }
                            if (cPrd != this.emptyColor)
                                sw.WriteLine("<td width='15%' bgcolor='" + System.Drawing.ColorTranslator.ToHtml(cPrd) + "'>" +prd+ "</td>");
                            else
                                sw.WriteLine("<td width='15%' style='border:solid 1 lightgray;'>&#160;</td>");
                        }
                        sw.WriteLine("</tr>");
                        sw.WriteLine("<tr>");
                        sw.WriteLine("<td class='label' width='15%'>" + SolTr.Translate("Forecast") + "</td>");
                        for (int i = 0; i < dsPrds.Count; i++)
                        {
                            DateTime dPos = ((DateTime[])dsPrds.Rows[i].Tag)[0];
                            // Forecast cells use ForecastValue from column 1 and
                            // TrafficLightForecast from column 4, with the same rule that text
                            // appears only beside a light.
                            AlfaDataSetRow evalRow = dsInds.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(dPos, AlfaValueType.DateTime));
                            string prd = "";
                            Color cPrd = this.emptyColor;
                            if (evalRow != null)
                            {
                                prd = evalRow.GetString(1, true);
                                cPrd = ValueManager30.GetColor(evalRow.GetString(4, true));
                            }
                            if (cPrd != this.emptyColor)
                                sw.WriteLine("<td width='15%' bgcolor='" + System.Drawing.ColorTranslator.ToHtml(cPrd) + "'>" +prd+ "</td>");
                            else
                                sw.WriteLine("<td width='15%' style='border:solid 1 lightgray;'>&#160;</td>");
                        }
                        sw.WriteLine("</tr>");
                        sw.WriteLine("<tr>");
                        // This row label is a fixed string and is not passed through
                        // SolTr.Translate like the other row labels.
                        sw.WriteLine("<td class='label' width='15%'>Target</td>");
                        for (int i = 0; i < dsPrds.Count; i++)
                        {
                            DateTime dPos = ((DateTime[])dsPrds.Rows[i].Tag)[0];
                            AlfaDataSetRow rowEvl = dsInds.FindRowByValue("TimePeriodBegin", new AlfaDateTimeValue(dPos, AlfaValueType.DateTime));
                            Color c = this.emptyColor;
                            string prd = "";
                            if (rowEvl != null)
                            {
                                prd = rowEvl.GetString(2, true);
                                // Target cells have no light: c stays emptyColor, so each filled
                                // target cell has a white background and a border, with
                                // TargetValue from column 2 as text.
                                sw.WriteLine("<td width='15%' style='border:solid 1 lightgray;' bgcolor='" + System.Drawing.ColorTranslator.ToHtml(c) + "'>" +prd+ "</td>");
                            }
                            else
                                sw.WriteLine("<td width='15%' style='border:solid 1 lightgray;'>&#160;</td>");
                        }
                        sw.WriteLine("</tr>");
                    sw.WriteLine("</div>");
                    sw.WriteLine("</table>");
                    sw.WriteLine("</body>");
                sw.WriteLine("</html>");
                sw.Flush();
                stream.Position = 0;
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                anObject.HtmlText = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Cancelled);
            }
            finally
            {
                stream.Close();
            }
        }

        /// <summary>
        /// Writes the opening html and head elements with the stylesheet and leaves the body to the
        /// caller. Both grid builders use the label class for their header and row-label cells.
        /// </summary>
        public void CreateDocumentHead(TextWriter wr)
        {
            wr.WriteLine("<html>");
            wr.WriteLine("<head>");
            wr.WriteLine("<style>");
                wr.WriteLine(".cell");
                wr.WriteLine("{");
                    wr.WriteLine("   font-family:'Tahoma';");
                    wr.WriteLine("   font-size:8pt;");
                    wr.WriteLine("   margin: 16px;");
                    wr.WriteLine("   padding-bottom: 6px;");
                    wr.WriteLine("   border: solid 1px #E1E1E1;");
                wr.WriteLine("}");
                wr.WriteLine(".header");
                wr.WriteLine("{");
                    wr.WriteLine("   font-family:'Tahoma';");
                    wr.WriteLine("   font-size:9pt;");
                    wr.WriteLine("   font-weight:bolder;");
                    wr.WriteLine("   padding: 3px;");
                    wr.WriteLine("   color: #555;");
                    wr.WriteLine("   background-color: #E1E1E1;");
                wr.WriteLine("}");
                wr.WriteLine(".contenttable");
                wr.WriteLine("{");
                    wr.WriteLine("   font-family:'Tahoma';");
                    wr.WriteLine("   margin: 6px;");
                    wr.WriteLine("   font-size:8pt;");
                    wr.WriteLine("   background-color: #FFF;");
                wr.WriteLine("}");
                wr.WriteLine(".textcontent");
                wr.WriteLine("{");
                    wr.WriteLine("   margin: 6px;");
                    wr.WriteLine("   font-family:'Tahoma';");
                    wr.WriteLine("   font-size: 8pt;");
                    wr.WriteLine("   background-color: #FFF;");
                    wr.WriteLine("   overflow: auto;");
                    wr.WriteLine("   height: 8em;");
                wr.WriteLine("}");
                wr.WriteLine(".label");
                wr.WriteLine("{");
                    wr.WriteLine("   font-family:'Tahoma';");
                    wr.WriteLine("   font-size: 8pt;");
                    wr.WriteLine("   background-color: #E1E1E1;");
                wr.WriteLine("}");
                wr.WriteLine(".link");
                wr.WriteLine("{");
                    wr.WriteLine("   font-family:'Tahoma';");
                    wr.WriteLine("   font-size:8pt;");
                wr.WriteLine("}");
            wr.WriteLine("</style>");
            wr.WriteLine("</head>");
        }
    }
}
