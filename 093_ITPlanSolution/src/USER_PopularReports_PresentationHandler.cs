/*
 * Builds a word cloud of the reports that the usage-reporting service's GetPopularReports returns,
 * colouring each report by how long ago it was last viewed. OnInitObject reads the usage
 * configuration once and fetches the raw usage rows. PreparePopularReportsDataSet gives each row a
 * name, a font size, a colour, a legend group and a description, then passes the rows to
 * PerformSorting, and the result is kept in _anPopularReport. OnGetData turns each row of that
 * data set into a cloud item. OnBeforeNavigate looks up the clicked row in the same data set, so
 * both handlers depend on OnInitObject having filled _anPopularReport and _objPrtUsageMgr first.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class USER_PopularReports_PresentationHandler : ObjectRelationDataSet
    {
        /// <summary>
        /// Recency buckets for the last view. Values start at 1 and do two jobs: they index the
        /// colour list split from the configuration, and their order sets the group order in
        /// PerformSorting.
        /// </summary>
        private enum eVisitBuckets
        {
            aDay = 1,
            aWeek,
            aMonth,
            aQuarter,
            beyond90
        }

        /// <summary>
        /// The name column and the visited-time column are named by translated text, so their real
        /// column names follow the user's language.
        /// </summary>
        private readonly string _sBaseObjectName = SolTr.Translate("Name");
        private readonly string _sVisitedTime = SolTr.Translate("Last Viewed");
        private readonly string _sLegendItemName = "NameLegend";
        private readonly string _sLegendItemGroup = "Group";
        private readonly string _sLastVisitedTime = "YourLastUse";
        /// <summary>
        /// REFSTR, Caption, Description, VisitCount, BASEObject and YourLastUse are the columns
        /// requested from GetPopularReports. Description, BASEObject and YourLastUse also name
        /// columns of the prepared data set.
        /// </summary>
        private readonly string _RefstrCol = "REFSTR";
        private readonly string _sRotation = "rotation";
        private readonly string _sFontSize = "fontSize";
        private readonly string _sColor = "color";
        private readonly string _sDescription = "Description";
        private readonly string _BaseObjRefstr = "BASEObject";
        private readonly string _sCaption = "Caption";
        private readonly string _sVisitCount = "VisitCount";
        private readonly string _sColorIndex = "ColorIndx";

        private CustomWordsCloudReportDef _reportDef;
        private bool _initialized;
        private AlfaDataSet _anPopularReport;
        private PresentationUsageReporting _objPrtUsageMgr;
        private PresentationUsageConfig _anDefaultPresUsageConfig;
        /// <summary>
        /// Both limits stay at -1 until OnInitObject reads them from the configuration and user
        /// settings.
        /// </summary>
        private int _iTopRows = -1;
        private int _iPeriodDays = -1;
        private List<string> _lstIgnoreClass = new List<string>();

        [AlfaMethod("PresentationObjectHandler", "OnInitObject")] // !!
        public override void OnInitObject(AlfaPresentationObject anObject)
        {
            try
            {
                // Starts with an error caption; OnGetData replaces it with an informational
                // caption when usage tracking is enabled.
                anObject.CaptionBarString = "Please enable tracking !";
                anObject.CaptionBarType = CaptionBarType.Error;

                _objPrtUsageMgr = new PresentationUsageReporting(Cntx.ModelSource);
                // The configuration is read only once per handler instance, and later
                // initialisations reuse it.
                if (_anDefaultPresUsageConfig == null)
                {
                    _anDefaultPresUsageConfig = new PresentationUsageConfig(Cntx);
                    _anDefaultPresUsageConfig.ReadConfig();
                }
                if (_anDefaultPresUsageConfig == null)
                    return;

                _iTopRows = _anDefaultPresUsageConfig.anWordsCloudReportConfig.MaxNumberofRecords;
                // A positive per-user setting takes precedence; zero or a negative value falls
                // back to the configured history period.
                _iPeriodDays = Cntx.ModelSource.User.UserSettings.MaxBackDatedVisitReports;
                if (_iPeriodDays <= 0)
                    _iPeriodDays = _anDefaultPresUsageConfig.anLastVisitedReportsConfig.MaxHistoryPeriodDays;

                AlfaStrArray colToFetch = new AlfaStrArray { _RefstrCol, _sCaption, _sDescription, _sVisitCount, _BaseObjRefstr, _sLastVisitedTime  };

                AlfaDataSet dsRecentObjects = _objPrtUsageMgr.GetPopularReports(_iTopRows, colToFetch, _iPeriodDays, Cntx.ModelSource.Alias.TrackPresentaitonUsageUserID);
                // If any step here throws, the exception is only logged. _anPopularReport may then
                // stay null, and OnGetData returns before assigning a graphic.
                _anPopularReport = PreparePopularReportsDataSet(dsRecentObjects);
                _lstIgnoreClass = _objPrtUsageMgr.SetIgnoreClasses(_anDefaultPresUsageConfig);
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Debug, $"Error in USER_PopularReports_PresentationHandler.OnInitObject {ex.Message}", ex);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")] // !!
        public virtual void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Clicking an item changes the view's base reference below, so the button's
                // default operation is suppressed.
                anInfo.NextOperation = ButtonOperation.None;
                // If the graphic object is not a WordsCloudGraphics, the cast throws and the catch
                // puts the object into an error state. A cloud without portfolio data leaves the
                // base reference unchanged.
                if (((WordsCloudGraphics)((AlfaPresentationBusinessGraphics)anObject).GraphicObject).PortfolioData == null)
                    return;

                // The clicked item's reference is the row reference set in
                // PreparePopularReportsDataSet, so it finds the row whose BASEObject column holds
                // the base-object reference fetched with the usage record.
                AlfaReference viewRef = new AlfaReference(_anPopularReport.GetValueByRowRef(anInfo.Reference, _BaseObjRefstr).Datum.ToString());
                // Without a stored base object the clicked report itself becomes the base.
                // Otherwise the stored reference goes through DeriveBaseReference along with the
                // ignored classes.
                if (AlfaReference.IsNullOrEmpty(viewRef))
                    anObject.View.SetBaseReference(anInfo.Reference);
                else
                    anObject.View.SetBaseReference(_objPrtUsageMgr.DeriveBaseReference(viewRef, _lstIgnoreClass));
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Debug, $"Error in USER_PopularReports_PresentationHandler.OnBeforeNavigate {ex.Message}", ex);
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetPresentationData")] // !!
        public void OnGetData(AlfaPresentationBusinessGraphics anObject)
        {
            try
            {
                // With tracking switched off, the handler shows an error caption and builds no
                // cloud.
                if (Cntx.ModelSource.Alias.TrackPresentationUsage == PresentationUsageManager.StorageTypes.None)
                {
                    anObject.CaptionBarString = SolTr.Translate("Enable usage tracking to show the report.");
                    anObject.CaptionBarType = PrideRen.CaptionBarType.Error;
                    return;
                }

                anObject.CaptionBarString = Tr.Translate("Popular Reports");
                anObject.CaptionBarType = PrideRen.CaptionBarType.Info;

                // Init must run before the size and colour lookups below, because they read
                // _reportDef.
                if (!_initialized)
                    Init(anObject);

                // A positive configured size overrides the report definition. For example, a
                // ReportWidth of 0 with a definition width of 600 gives a width of 600.
                int width = _anDefaultPresUsageConfig.anWordsCloudReportConfig.ReportWidth > 0 ? _anDefaultPresUsageConfig.anWordsCloudReportConfig.ReportWidth : _reportDef.Width;
                int height = _anDefaultPresUsageConfig.anWordsCloudReportConfig.ReportHeight > 0 ? _anDefaultPresUsageConfig.anWordsCloudReportConfig.ReportHeight : _reportDef.Height;

                //the following is not a place to customize the report behaviour, this method will need to be overridden by another customer !
                WordsCloudGraphics wordsCloudGraphics = new WordsCloudGraphics {
                    Width = width,
                    Height = height,
                    BackgroundColor = _reportDef.BackgroundColor,
                    BorderColor = _reportDef.BorderColor,
                    BorderThickness = _reportDef.BorderThickness
                };

                // With no prepared rows the method returns before assigning GraphicObject, so the
                // new cloud is never shown.
                if (AlfaDataSet.IsNullOrEmpty(_anPopularReport))
                    return;

                // Add legend
                anObject.CreateLegend();

                // The factory turns one data-set row at a time into a cloud item, using the report
                // definition and the presentation object whose legend was just created.
                CustomWordsCloudReportItemFactory itemFactory = new CustomWordsCloudReportItemFactory(_anPopularReport, _reportDef, anObject);
                AlfaPortfolioItemArray list = wordsCloudGraphics.PortfolioData;
                foreach (WordsCloudGraphics.WordsCloudItem item in _anPopularReport.Rows.Enumerate().Select(itemFactory.CreateItem))
                {
                    list.Add(item);
                }
                anObject.GraphicObject = wordsCloudGraphics;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.Debug, $"Error in USER_PopularReports_PresentationHandler.OnGetData {ex.Message}", ex);
            }
        }

        private void Init(AlfaPresentationObject anObject)
        {
            // A fresh definition is created on each call and then overwritten by the control's XML
            // only when that XML has content.
            _reportDef = new CustomWordsCloudReportDef();

            string reportXmlDef = anObject?.Control?.XmlDef;
            if (reportXmlDef.HasContent())
                _reportDef.ReadXml(reportXmlDef);
        }

        private AlfaDataSet PreparePopularReportsDataSet(AlfaDataSet dsRecentObjects)
        {
            AlfaDataSet anData = Cntx.CreateDataSet();
            // Eleven columns are added. Only ColorIndx is added with a different flag, and
            // PerformSorting later searches on that column.
            anData.AddColumn(_sBaseObjectName, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_sVisitedTime, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_sRotation, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_sFontSize, QuanoLix.AlfaValueType.Integer, false);
            anData.AddColumn(_sColor, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_sDescription, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_BaseObjRefstr, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_sLastVisitedTime, QuanoLix.AlfaValueType.Date, false);
            anData.AddColumn(_sLegendItemName, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_sLegendItemGroup, QuanoLix.AlfaValueType.Text, false);
            anData.AddColumn(_sColorIndex, QuanoLix.AlfaValueType.Integer, true);

            int iColIdxObjName = anData.GetColIndex(_sBaseObjectName);
            int iColIdxVisitedTime = anData.GetColIndex(_sVisitedTime);
            int iColIdxRotation = anData.GetColIndex(_sRotation);
            int iColIdxFontSize = anData.GetColIndex(_sFontSize);
            int iColIdxColor = anData.GetColIndex(_sColor);
            int iColIdxDescription = anData.GetColIndex(_sDescription);
            int iColIdxBaseObjRefstr = anData.GetColIndex(_BaseObjRefstr);
            int iColIdxLastVisitedTime = anData.GetColIndex(_sLastVisitedTime);
            int iColIdxLegendItemsName = anData.GetColIndex(_sLegendItemName);
            int iColIdxLegendItemsGroup = anData.GetColIndex(_sLegendItemGroup);
            int iColIdxColIdx = anData.GetColIndex(_sColorIndex);

            // Only the name and visited-time columns are made visible. The hidden columns carry
            // data for navigation, the legend and sorting.
            anData.Info = new AlfaDataSetInfo();
            anData.Info.CreateColInfo(_sBaseObjectName, iColIdxObjName, 50);
            anData.Info.CreateColInfo(_sVisitedTime, iColIdxVisitedTime, 100);
            anData.Info.CreateColInfo(_BaseObjRefstr, iColIdxBaseObjRefstr, 50).IsVisible = false;
            anData.Info.CreateColInfo(_sLastVisitedTime, iColIdxLastVisitedTime, 100).IsVisible = false;
            anData.Info.CreateColInfo(_sLegendItemGroup, iColIdxLegendItemsGroup, 100).IsVisible = false;
            anData.Info.CreateColInfo(_sLegendItemName, iColIdxLegendItemsName, 100).IsVisible = false;
            anData.Info.CreateColInfo(_sColorIndex, iColIdxColIdx, 20).IsVisible=false;

            // Splitting on '#' keeps an empty first entry when the string starts with '#'. For
            // example, "#A#B#C#D#E" gives six entries, so bucket indexes 1 to 5 pick A to E.
            var colors = _anDefaultPresUsageConfig.anWordsCloudReportConfig.Colors.Split('#').ToList();
            int fontSize = _anDefaultPresUsageConfig.anWordsCloudReportConfig.MaxFontSize;
            int fontSizedrop = _anDefaultPresUsageConfig.anWordsCloudReportConfig.FontStepValue;

            // Name and description are read from the ALFA_REPORT properties CAPTION and
            // DESCRIPTION, not from the fetched Caption and Description columns.
            AlfaClass anReportClass = Cntx.FindClassByName("ALFA_REPORT");
            AlfaProperty prCaption = anReportClass.GetProperty(_sCaption.ToUpper());
            AlfaProperty prDescription = anReportClass.GetProperty(_sDescription.ToUpper());
            for (int ii = 0; ii < dsRecentObjects.Rows.Count; ii++)
            {
                AlfaDataSetRow row = anData.AddEmptyRow();
                // The report's reference becomes the row reference, which OnBeforeNavigate later
                // receives as the clicked reference.
                row.Reference = dsRecentObjects.GetReference(ii, _RefstrCol);
                AlfaReference refBaseObject = dsRecentObjects.GetReference(ii, _BaseObjRefstr);
                row.Values[iColIdxBaseObjRefstr].Set(refBaseObject);
                string objectName = Cntx.GetStrValue(row.Reference, prCaption.TechName);
                row.Values[iColIdxObjName].Set(objectName);
                row.Values[iColIdxLegendItemsName].Set(objectName); // for representation in legend
                int visitCount = dsRecentObjects.GetInt(ii, _sVisitCount);
                // The visible second column receives the visit count.
                row.Values[iColIdxVisitedTime].Set(visitCount);
                row.Values[iColIdxRotation].Set(0);
                row.Values[iColIdxFontSize].Set(fontSize);

                string description = Cntx.GetStrValue(row.Reference, prDescription.TechName);
                DateTime dtLastVisited = dsRecentObjects.GetDate(ii, _sLastVisitedTime);
                // An empty or whitespace-only description falls back to the report name.
                description = string.IsNullOrWhiteSpace(description) ? objectName : description;
                // When usage is tracked per user ID, the description gains the visit count and,
                // unless the date is unset (MinValue or MaxValue), the last view date in the
                // culture's short date pattern.
                if (Cntx.ModelSource.Alias.TrackPresentaitonUsageUserID)
                {
                    description += " " + string.Format(SolTr.Translate("{0} times viewed."), visitCount);
                    if (dtLastVisited != DateTime.MinValue && dtLastVisited != DateTime.MaxValue)
                        description += " " + string.Format(SolTr.Translate("Your last view of this report was on {0}."), dtLastVisited.ToString(Cntx.ModelSource.CurrentCulture.DateTimeFormat.ShortDatePattern));
                }
                row.Values[iColIdxDescription].Set(description);
                (int colorIdx, string grpName) = GetColorIndex(dtLastVisited);
                row.Values[iColIdxLastVisitedTime].Set(dtLastVisited);
                // colorIdx is always between 1 and 5, so the split colour list needs at least six
                // entries.
                row.Values[iColIdxColor].Set(colors[colorIdx]);
                row.Values[iColIdxLegendItemsGroup].Set(grpName);
                row.Values[iColIdxColIdx].Set(colorIdx);

                // Each row's font shrinks by the step but never drops below the step. With a
                // maximum of 40 and a step of 4, the sizes run 40, 36, …, 8, then stay at 4.
                // Sorting later moves rows but keeps their sizes.
                fontSize = fontSize - fontSizedrop > fontSizedrop ? fontSize - fontSizedrop : fontSizedrop;
            }

            // Rows are reordered after all sizes and colours have been assigned.
            return PerformSorting(anData, iColIdxObjName);
        }

        /// <summary>
        /// sort first by Color Index group. for each such color group sort by Object Name
        /// </summary>
        private AlfaDataSet PerformSorting(AlfaDataSet anInputDs, int iColIdxObjName)
        {
            try
            {
                // The copy keeps the columns without rows, and the sorted rows are appended to it
                // group by group.
                AlfaDataSet outDsData = anInputDs.CreateEmptyCopy(false);
                // Enum order puts the most recent bucket (aDay) first and beyond90 last. Every
                // row's index comes from GetColorIndex, so each row falls into exactly one group.
                foreach (int colorIdx in Enum.GetValues(typeof(eVisitBuckets)))
                {
                    AlfaDataSetRowArray arSubset = anInputDs.FindRowsByValue(_sColorIndex, colorIdx);
                    arSubset.Sort(new AlfaIntArray { iColIdxObjName }, false);   // sorting on Object Name where color index is same
                    if (arSubset != null && arSubset.Count > 0)
                    {
                        foreach (AlfaDataSetRow row in arSubset)
                        {
                            outDsData.AddRow(row, false);
                        }
                    }
                }
                return outDsData;
            }
            catch (Exception ex)
            {
                LogHelper.WriteError(LogSubjects.General, "Error from USER_PopularReports_PresentationHandler", ex);
            }
            // If sorting fails, the error is logged and the unsorted input is returned.
            return anInputDs;
        }

        private (int, string) GetColorIndex(DateTime dtLastVisited)
        {
            int iDay = 0;
            int iWeek = 6;
            int iMonth = 30;
            int iQuarter = 89;
            int iBeyondQuarter = 90;
            string sLegendLast24Hours = SolTr.Translate("Last Visit Within Last 24 Hours");
            string sLegendLastWeek = SolTr.Translate("Last Visit Within Last Week");
            string sLegendLastMonth = SolTr.Translate("Last Visit Within Last Month");
            string sLegendLastQuarter = SolTr.Translate("Last Visit Within Last Quarter");
            string sLegendBeyondQuarter = SolTr.Translate("Last Visit Longer than 90 Days Ago");

            // A missing date, stored as MinValue or MaxValue, counts as older than 90 days.
            if (dtLastVisited == DateTime.MinValue || dtLastVisited == DateTime.MaxValue)
                return (((int)eVisitBuckets.beyond90), sLegendBeyondQuarter);
            // Today is midnight and Days truncates toward zero. A view at 15:00 yesterday gives 9
            // hours, which is span 0 and the day bucket. A view at exactly midnight yesterday
            // gives span 1, which is the week bucket.
            int iSpanInDays = DateTime.Today.Subtract(dtLastVisited).Days;
            if (iSpanInDays == iDay)
                return (((int)eVisitBuckets.aDay), sLegendLast24Hours);
            // Spans 1 to 6 land here, and so does a date two or more days ahead of today, since a
            // negative span is also at most 6.
            if (iSpanInDays <= iWeek)
                return (((int)eVisitBuckets.aWeek), sLegendLastWeek);
            if (iSpanInDays <= iMonth)
                return (((int)eVisitBuckets.aMonth), sLegendLastMonth);
            // Spans 7 to 30 were taken as a month above. Spans 31 to 89 are a quarter, and 90 or
            // more goes to beyond90.
            if (iSpanInDays <= iQuarter)
                return (((int)eVisitBuckets.aQuarter), sLegendLastQuarter);
            if (iSpanInDays >= iBeyondQuarter)
                return (((int)eVisitBuckets.beyond90), sLegendBeyondQuarter);
            return (((int)eVisitBuckets.aDay), sLegendLast24Hours);
        }
    }
}
