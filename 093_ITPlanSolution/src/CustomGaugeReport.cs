/*
 * Renders a report as a gauge chart and supplies the report's strings and queries to translation
 * and query scanning. CreateView builds the report's view definition from an embedded XML
 * resource. The gauge settings live as XML on the view's business-graphics control, and
 * GetTranslatableStrings, ScanForQueries and Init each parse that XML into a GaugeReportDef. When
 * the view asks for presentation data, OnGetReportData initializes the handler once from that
 * control. CreateGauge then runs the primary query for the main value and the secondary query for
 * marker trend points, both through GetDataSet, and assigns the finished gauge to the presentation
 * object.
 */
using AlfaCore;
using PrideRen;
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using QuanoLix;
using QuanoLix.Utilities;
using System.Linq;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CustomGaugeReport : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
    {
        /// <summary>
        /// Set by Init, so the definition, column names and colors are read from the control only
        /// on the first OnGetReportData call of this instance; later calls reuse them.
        /// </summary>
        bool initialized = false;
        /// <summary>
        /// The initial instance keeps GetChartDef usable before Init; Init replaces it with one
        /// parsed from the control XML.
        /// </summary>
        GaugeReportDef reportDef = new GaugeReportDef();
        /// <summary>
        /// Names of the result columns read from each row; Init falls back to "Value" and "Caption"
        /// when the definition leaves them empty.
        /// </summary>
        string valueColumn = "";
        string captionColumn = "";
        /// <summary>
        /// Colors for the main point and for the secondary-query trend markers; they stay LightGray
        /// unless the definition sets a non-empty color.
        /// </summary>
        Color pValueColor = Color.LightGray;
        Color sValueColor = Color.LightGray;

        public CustomGaugeReport()
        {
        }

        /// <summary>
        /// Builds the view definition from the embedded resource, applies fixed settings to it and
        /// stores it on the report both as an object and as serialized XML. If the resource text is
        /// empty, it returns without changing the report.
        /// </summary>
        public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
        {
            var def = new AlfaViewDef();
            string xml = SolutionCommonUtil.ReadResourceAsString("ITPlan.CustomReportHandlers.Resources.CustomGaugeReport_View.xml");
            if (xml == "") return;

            XmlTextReader reader = null;
            StringReader stringReader = null;
            try
            {
                stringReader = new StringReader(xml);
                reader = new XmlTextReader(stringReader);
                // Every AlfaView element encountered is read into the same def.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaView")
                    {
                        def.ReadXml(reader);
                    }
                }
            }
            finally
            {
                if (stringReader != null) stringReader.Close();
                if (reader != null) reader.Close();
            }
            // These assignments come after reading, so they override whatever the resource XML set
            // for the same properties.
            def.CanCreateBookmark = true;
            // OwnerTag links the view back to the report; OnGetReportData casts it back to
            // AlfaReport.
            def.OwnerTag = aReport;
            def.Name = "Report_View";
            def.Caption = Tr.TranslateMM(aReport.Caption);
            def.SaveContext = true;
            def.Type = AlfaViewDef.Types.GraphicView;
            def.DesignType = AlfaViewDef.DesignTypes.Undefined;
            def.Accessibility = AlfaAccessibility.Public;

            // The XML form is written after all settings are applied, so it includes them.
            aReport.ViewDef = def;
            aReport.View = XmlSerializableUtils.WriteXml(def);
        }

        /// <summary>
        /// Finds the first control definition anywhere in the view whose Type is Presentation and
        /// whose SubType is BusinessGraphics; its XmlDef holds the gauge settings. Returns null for
        /// a null view or when no such control exists.
        /// </summary>
        private static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
        {
            if (aViewDef == null) return null;
            return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "BusinessGraphics");
        }

        /// <summary>
        /// Collects the user-visible texts of the gauge definition for translation: range captions,
        /// number suffix, color range labels, the captions of color bands and trend points, and
        /// whatever the scanner finds in both queries. Returns an empty list if the report has no
        /// graphics control or that control has no XML.
        /// </summary>
        public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
        {
            AlfaStrArray list = new AlfaStrArray();
            var ctrlDef = GetGraphicControlDef(aReport.ViewDef);
            if (ctrlDef == null || ctrlDef.XmlDef.IsEmptyOrNull()) return list;
            var reportDef = new GaugeReportDef();
            reportDef.ReadXml(ctrlDef.XmlDef);

            if (!string.IsNullOrEmpty(reportDef.MinValueCaption))
            {
                list.Adjoin(reportDef.MinValueCaption);
            }
            if (!string.IsNullOrEmpty(reportDef.MaxValueCaption))
            {
                list.Adjoin(reportDef.MaxValueCaption);
            }

            if (!string.IsNullOrEmpty(reportDef.NumberSuffix))
            {
                list.Adjoin(reportDef.NumberSuffix);
            }
            if (!string.IsNullOrEmpty(reportDef.ColorRange.StartLabel))
            {
                list.Adjoin(reportDef.ColorRange.StartLabel);
            }
            if (!string.IsNullOrEmpty(reportDef.ColorRange.EndLabel))
            {
                list.Adjoin(reportDef.ColorRange.EndLabel);
            }

            // Colors and TrendPoints are both cast to ChartDecorationBase to read their common
            // Caption; null or empty captions are skipped.
            var caption = reportDef.ColorRange.Colors.Cast<ChartDecorationBase>().Select(no => no.Caption).Where(n => !n.IsEmptyOrNull());
            foreach (var c in caption)
                list.Adjoin(c);

            var points = reportDef.TrendPoints.Cast<ChartDecorationBase>().Select(no => no.Caption).Where(n => !n.IsEmptyOrNull());
            foreach (var c in points)
                list.Adjoin(c);

            // A failure in a query scan is only logged, so the strings collected so far are still
            // returned; if the primary scan throws, the secondary query is not scanned.
            try
            {
                AlfaTranslationScanner.ScanReportQuery(reportDef.PrimaryQuery.Query.Trim(), list, Cntx.ModelSource);
                AlfaTranslationScanner.ScanReportQuery(reportDef.SecondaryQuery.Query.Trim(), list, Cntx.ModelSource);
            }
            catch (System.Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
            }

            return list;
        }

        /// <summary>
        /// Registers the gauge's primary and secondary queries with the query info, naming them
        /// after the definition's Name. It does nothing unless the owner is an AlfaReport whose
        /// graphics control has XML.
        /// </summary>
        public void ScanForQueries(QueryInfoObject aQueryInfoObj)
        {
            if (!(((QueryInfo)aQueryInfoObj).Owner is AlfaReport aReport))
                return;

            AlfaControlDef ctrlDef = GetGraphicControlDef(aReport.ViewDef);
            if (ctrlDef == null || ctrlDef.XmlDef.IsEmptyOrNull()) return;

            GaugeReportDef reportDef = new GaugeReportDef();
            reportDef.ReadXml(ctrlDef.XmlDef);

            // Errors while adding are logged rather than thrown; if the first AddQuery fails, the
            // second is skipped.
            try
            {
                aQueryInfoObj.AddQuery(reportDef.PrimaryQuery, string.Format(SolTr.Translate("'{0}' Primary Query"), reportDef.Name));
                aQueryInfoObj.AddQuery(reportDef.SecondaryQuery, string.Format(SolTr.Translate("'{0}' Secondary Query"), reportDef.Name));
            }
            catch (System.Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Application, e.Message, e);
            }
        }

        /// <summary>
        /// Loads the definition from the presentation object's control and derives the working
        /// column names and colors. With no object or no control, the defaults of a new
        /// GaugeReportDef are used. Example: CaptionColumn "" and ValueColumn "Amount" give
        /// captionColumn "Caption" and valueColumn "Amount".
        /// </summary>
        private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
        {
            reportDef = new GaugeReportDef();
            if (anObject?.Control != null)
                reportDef.ReadXml(anObject.Control.XmlDef);

            this.valueColumn = reportDef.ValueColumn;
            if (this.valueColumn == "")
                this.valueColumn = "Value";

            this.captionColumn = reportDef.CaptionColumn;
            if (this.captionColumn == "")
                this.captionColumn = "Caption";

            // Color.Empty means the color is not set in the definition, so the LightGray default
            // is kept.
            if (reportDef.PrimaryValueColor != Color.Empty)
                pValueColor = reportDef.PrimaryValueColor;

            if (reportDef.SecondaryValueColor != Color.Empty)
                sValueColor = reportDef.SecondaryValueColor;

            initialized = true;
        }

        /// <summary>
        /// Handles the view's request for presentation data. The chart is cleared first, so no
        /// earlier gauge remains if the method returns early or fails. Exceptions are recorded on
        /// the object's error state instead of propagating.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetReportData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                if (!bExecute) return;

                //Call this metohd to clear current chart
                anObject.GraphicObject = null;

                //Determine business and context references
                AlfaReference businessRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
                AlfaReference contextRef = anObject.ContextReference;
                AlfaReference masterRef = anObject.MasterReference;
                // A non-empty master reference takes precedence over the base artifact selector
                // value from the view context.
                if (!masterRef.IsEmpty) businessRef = masterRef;

                if (!initialized)
                    Init(anObject, businessRef);

                // Business (start-up) analysis object
                AlfaReport report = (AlfaReport)(anObject.View.ViewDef.OwnerTag);
                // A report bound to a class through ApplyToClass needs a business object; without
                // one, nothing is drawn and the cleared chart stays empty.
                if (report != null && !string.IsNullOrEmpty(report.ApplyToClass) && businessRef.IsEmpty) return;

                CreateGauge(anObject, businessRef, contextRef);
            }
            catch (System.Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// Builds the gauge from the first row of the primary query: that row's caption becomes the
        /// header and point label, and its value the single point. Each secondary row with a value
        /// adds a marker trend point. Nothing is assigned if the primary query is missing, returns
        /// no rows, or its first value is double.MinValue.
        /// </summary>
        private void CreateGauge(AlfaPresentationBusinessGraphics anObject, AlfaReference anArtefactRef,
            AlfaReference aContextRef)
        {
            if (reportDef.PrimaryQuery == null) return;

            //Get data from primary query
            AlfaDataSet ds = null;
            if (reportDef.PrimaryQuery != null)
                ds = GetDataSet(anObject, reportDef.PrimaryQuery, anArtefactRef, aContextRef);

            if (AlfaDataSet.IsNullOrEmpty(ds))
                return;

            string caption = ds.GetString(0, captionColumn);
            double val = ds.GetReal(0, valueColumn);
            var reference = ds[0].Reference;
            // A value of double.MinValue in the first row is treated as no value, and no gauge is
            // created.
            if (val == double.MinValue) return;

            //Create a gauge object
            GaugeChartGraphics gauge = new GaugeChartGraphics();
            gauge.SelectionEnabled = true;
            // Chart settings come from the report definition through GetChartDef; the secondary
            // markers below are added to this chart definition's trend points.
            gauge.ChartDef = GetChartDef();


            //Main (point) values
            var point = new ChartPoint();
            point.Value = val;
            point.Label = caption;
            point.Reference = reference;

            // An empty caption leaves the gauge's header unset.
            if (caption != "")
                gauge.Header = caption;

            point.Color = this.pValueColor;
            gauge.Points.Add(point);

            //Get data from secondary query (gets trend indicator values)
            if (reportDef.SecondaryQuery != null)
            {
                ds = GetDataSet(anObject, reportDef.SecondaryQuery, anArtefactRef, aContextRef);
                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    // Rows whose value is double.MinValue are skipped. Each other row becomes a
                    // marker whose MinValue is that row's value; for example, values 40 and 75
                    // give two markers at 40 and 75.
                    for (int i = 0; i < ds.Count; i++)
                    {
                        caption = ds.GetString(i, captionColumn);
                        val = ds.GetReal(i, valueColumn);
                        if (val != double.MinValue)
                        {
                            var trendPoint = new GaugeChartTrendPoint();
                            trendPoint.Type = GaugeChartTrendPointType.Marker;
                            trendPoint.MinValue = val;
                            trendPoint.Caption = caption;
                            trendPoint.Color = this.sValueColor;
                            gauge.ChartDef.TrendPoints.Add(trendPoint);
                        }
                    }
                }
            }
            anObject.GraphicObject = gauge; //Assign created gauge to AlfaPresentationBusinessGraphics view def
        }

        /// <summary>
        /// Runs one query definition and returns its rows with the LevelIDNum columns removed, or
        /// null when the query is empty after leading whitespace is stripped. With a presentation
        /// object, the executor runs the query against the object and the references, adding row
        /// stereotypes when the query needs them. Without one, the references are substituted into
        /// the SQL first and the query runs through GetDataSetByBriritorQuery.
        /// </summary>
        private AlfaDataSet GetDataSet(AlfaPresentationObject anObject, ReportQueryDef aSearchEntry,
            AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            //Get the query and replace string templates with their instance values
            string q = aSearchEntry.Query.TrimStart(new char[] { '\r', '\n', '\t', ' ' });
            if (q == "") return null;

            //CustomReportExecutor instance is used for IAlfaReport.GetDataSetByBriritorQuery() method
            //because it sets another datasource (query service)
            CustomReportExecutor qExe = new CustomReportExecutor(base.Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
            // Copies the model source's wildcard setting so these queries follow the search
            // manager's behaviour.
            qExe.AutoWildCard = base.Cntx.ModelSource.SearchManager.AutoWildCard;

            AlfaDataSet ds = null;
            if (anObject != null) //Analysis type object (site, user, role)
            {
                ds = qExe.ExecuteQuery(anObject, q, "", anArtefactRef, aContextRef);
                if (CommonUtil.RequireRowStereotypes(q))
                {
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
                }
            }
            else //General business object (Related reports and Startup use this)
            {
                q = AlfaSql.GetParametrizedSql(Cntx.ModelSource, q, anArtefactRef, aContextRef);
                ds = qExe.GetDataSetByBriritorQuery(q);
            }
            NormalizeDataSet(ds);
            return ds;
        }

        /// <summary>
        /// Removes every column whose name contains LevelIDNum, such as LevelIDNum1 or
        /// ParentLevelIDNum. It iterates from the last index down so that a removal does not shift
        /// columns still to be checked.
        /// </summary>
        private void NormalizeDataSet(AlfaDataSet ds)
        {
            for (int i = ds.Columns.Count - 1; i >= 0; i--)
            {
                if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
                {
                    ds.RemoveColumn(ds.Columns[i]);
                }
            }
        }

        /// <summary>
        /// Copies the display settings of reportDef into a new chart definition and runs
        /// TranslateMM on it; with a null reportDef, the default definition is returned.
        /// </summary>
        private GaugeChartDef GetChartDef()
        {
            var def = new GaugeChartDef();
            if (reportDef == null) return def;

            def.Type = reportDef.Type;
            def.MinValue = reportDef.MinValue;
            def.MinValueCaption = reportDef.MinValueCaption;
            def.MaxValue = reportDef.MaxValue;
            def.MaxValueCaption = reportDef.MaxValueCaption;
            def.MinorTMNumber = reportDef.MinorTMNumber;
            def.MajorTMNumber = reportDef.MajorTMNumber;
            def.ShowTickMarks = reportDef.ShowTickMarks;
            def.ShowChartCaption = reportDef.ShowChartCaption;
            def.AutoScaleTickMarks = reportDef.AutoScaleTickMarks;
            def.ShowPrimaryValueText = reportDef.ShowPrimaryValueText;
            def.NumberSuffix = reportDef.NumberSuffix;
            def.ColorRange.Colors.CopyFrom(reportDef.ColorRange.Colors);
            def.TrendPoints.CopyFrom(reportDef.TrendPoints);

            def.ShowChartBorder = reportDef.ShowChartBorder;
            def.ChartBorderThickness = reportDef.ChartBorderThickness;
            def.ChartBorderColor = reportDef.ChartBorderColor;
            def.ChartBackgroundColor = reportDef.ChartBackgroundColor;


            def.TranslateMM();

            return def;
        }
    }
}
