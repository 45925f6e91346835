/*
 * A pageable card-view presentation over a dataset. Sort and panel-toggle events from the web
 * client re-sort the cards, keep the selected card on the current page and save the state under a
 * key built from this presentation, and RestoreRunTimeSettings reads it back. For export,
 * OnBeforeExport hides the filter/sort panel, puts every item on one page and sizes the image from
 * card dimensions sent by the client. It returns the previous values, which OnAfterExport needs to
 * restore them.
 */
using System.Collections.Generic;
using QuanoLix;
using QuanoLix.Utilities;
using StringExtensions = QuanoLix.Utilities.StringExtensions;
using AlfaCore;
using PrideRen.ChatBot;
using Newtonsoft.Json.Linq;
using Drawing = System.Drawing;

namespace PrideRen
{
    public class AlfaPresentationCardsView : PageableDataSetBasedPO, IWebExportAware
    {
        #region Private fields
        private CardsViewReportDef reportDef;
        // web-specific
        private bool bFilterSortPanelShown = false;
        /// <summary>
        /// Stays empty until OnBeforeExport sets it.
        /// </summary>
        private Drawing.Size _exportSize = Drawing.Size.Empty;
        #endregion

        #region Public
        public AlfaPresentationCardsView(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            // web-specific
            ClientEventOnExport = "alfacardview_export";
        }
        #endregion

        #region Public properties
        public CardsViewReportDef ReportDef
        {
            get { return reportDef; }
            set { reportDef = value; }
        }

        public enum Command
        {
            ToggleColumnsPanel,
        }

        public enum LayoutType
        {
            Stack,
            Flow,
        }
        #endregion

        #region Public properties
        public bool CanPrint
        {
            get { return false; }
        }
        #endregion

        #region Web-specific: public properties
        public bool FilterSortPanelShown
        {
            get { return bFilterSortPanelShown; }
            set { bFilterSortPanelShown = value; }
        }
        #endregion

        #region IWebExportAware
        System.Func<Drawing.Size> IWebExportAware.PreferredSize
        {
            // Returns a delegate that reads the field on every call, so a size set later by
            // OnBeforeExport is still picked up.
            get { return () => _exportSize; }
        }
        #endregion

        #region Public methods
        public override IWebExportAware GetWebExportSettings()
        {
            return this;
        }

        public override AlfaRefArray GetSelection()
        {
            // A null or empty dataset yields a new empty array, never null.
            if (!AlfaDataSet.IsNullOrEmpty(DataSet))
            {
                return DataSet.Selection;
            }
            return new AlfaRefArray();
        }
        #endregion

        #region Web-specific methods
        public void HandleSortEvent(PresentationEvent ev)
        {
            try
            {
                // The client sends the column index as text. Any exception, such as non-numeric
                // text or an out-of-range index, leaves the event without effect.
                int colIndex = int.Parse(ev.Result);
                // The first selected reference is captured before sorting, because the rows move.
                AlfaReference selectedReference = AlfaReference.Empty;
                if (DataSet.Selection.Count > 0)
                {
                    selectedReference = DataSet.Selection[0];
                }
                // Returns to the first page, then moves to the page that holds the selected card
                // if there is one.
                Pager.CurrentPage = 0;
                DataSet.SortByColumn(DataSet.Columns[colIndex]);
                DataSet.GenerateRowID();
                if (!selectedReference.IsEmpty)
                {
                    int selectedRowIndex = DataSet.Select(selectedReference, true);
                    SetCurrentPageByRowNuber(selectedRowIndex);
                }
                SaveRunTimeSettings();
            }
            catch
            {
            }
        }

        public void HandleFilterSortPanelToggleEvent(PresentationEvent ev)
        {
            try
            {
                // Saves whatever FilterSortPanelShown holds at this moment.
                SaveRunTimeSettings();
            }
            catch
            {
            }
        }

        public override void SaveRunTimeSettings()
        {
            if (dataSet != null)
            {
                AlfaRefArray selection = dataSet.Selection;
                // Only the first selected reference is kept, or the empty reference when nothing
                // is selected.
                AlfaReference alfaRef = selection.Count > 0 ? selection[0] : AlfaReference.Empty;

                string key = DSBasedWebSettings.CreateHashKey(this);
                // Existing settings are updated rather than replaced, so stored fields not set
                // here are kept.
                var webSettings = (CVWebSettings)ms.Solution.GetSettings(key) ?? new CVWebSettings();
                webSettings.SelectedItem = alfaRef.ToString();
                webSettings.FilterSortPanelShown = FilterSortPanelShown;
                // Without a current sort column, the previously stored sort is left as it was.
                if (!string.IsNullOrEmpty(dataSet.CurrentSortColumn))
                {
                    webSettings.SortColumn = dataSet.CurrentSortColumn;
                    webSettings.SortOrder = dataSet.SortOrder;
                }
                ms.Solution.SetSettings(key, webSettings);
            }
        }

        public override void RestoreRunTimeSettings()
        {
            if (dataSet != null)
            {
                string key = DSBasedWebSettings.CreateHashKey(this);
                var webSettings = (CVWebSettings)ms.Solution.GetSettings(key);
                if (webSettings != null)
                {
                    // A stored sort is applied only when that column still exists, and only when
                    // the column or the order differs from the current sort.
                    if (!string.IsNullOrEmpty(webSettings.SortColumn) && dataSet.Columns.IndexOf(webSettings.SortColumn) != -1)
                    {
                        if (!webSettings.SortColumn.Equals(dataSet.CurrentSortColumn) || webSettings.SortOrder != dataSet.SortOrder)
                        {
                            if (!webSettings.SortColumn.Equals(dataSet.CurrentSortColumn))
                            {
                                dataSet.CurrentSortColumn = webSettings.SortColumn;
                            }
                            // The order set here is the opposite of the stored one. For example,
                            // stored Ascending sets Descending before SortByColumn runs.
                            if (webSettings.SortOrder == SqlSortOrder.Ascending)
                            {
                                dataSet.SortOrder = SqlSortOrder.Descending;
                            }
                            else
                            {
                                dataSet.SortOrder = SqlSortOrder.Ascending;
                            }
                            dataSet.SortByColumn(webSettings.SortColumn);
                        }
                    }
                    if (!string.IsNullOrEmpty(webSettings.SelectedItem))
                    {
                        AlfaReference aRef = new AlfaReference(webSettings.SelectedItem);
                        // The stored reference is selected and the pager moved so that its card is
                        // visible.
                        SetSelectionAndAdjustPage(new AlfaRefArray(aRef));
                    }
                    FilterSortPanelShown = webSettings.FilterSortPanelShown;
                }
            }
        }

        public override void SetSelection(AlfaRefArray aSel)
        {
            if (dataSet != null)
            {
                // Clears the selection first, so the result is exactly aSel, then commits the
                // selection once after all references are selected.
                dataSet.ClearSelect();
                for (int i = 0; i < aSel.Count; i++)
                {
                    dataSet.Select(aSel[i], true);
                }
                OnSelectionCommited();
            }
        }

        public override void PreprocessEvent(PresentationEvent e)
        {
            // For faceted-search navigation, a missing action reference is filled from the first
            // operation object. If that reference is a report, the event is set up as report
            // navigation.
            if (FacetedSearch.IsFacetedSearchNavigation(e))
            {
                var refs = GetOperationObjects(e.ActionInfo);
                if (0 < refs.Count && e.ActionInfo.Reference.IsEmpty)
                {
                    e.ActionInfo.Reference = refs[0];
                }
                if (AlfaReportBase.IsReportReference(ModelSource, e.ActionInfo.Reference))
                {
                    DefaultPresentationObject.Create(ModelSource, "");
                    CustomReportExecutor.SetupNavigateReportEvent(e, this, "facet_search", e.ActionInfo.Reference, AlfaReference.Empty);
                }
            }

            // Base processing runs in every case, after any changes above.
            base.PreprocessEvent(e);
        }

        public override object OnBeforeExport(PresentationEvent anExportEvent)
        {
            // The panel state and page size are captured here, and OnAfterExport restores them
            // from this object.
            var props = new PropsModifiedForExport
            {
                FilterSortPanelShown = this.FilterSortPanelShown,
                PagerPageSize = this.pager.PageSize
            };

            this.FilterSortPanelShown = false;

            // Page size becomes item count plus one, so every card fits on one page. For example,
            // 37 items gives a page size of 38.
            this.Pager.PageSize = this.Pager.ItemsCount + 1;

            this._exportSize = new Drawing.Size(1024, 768); // default export size if no data is being rendered

            if (!RenderNoData)
            {
                // The client result is JSON keyed by this presentation's Id, holding cardWidth,
                // cardHeight and cardsInFirstRow.
                string bsResult = anExportEvent.XmlAttributes["button_event_result"];
                if (StringExtensions.HasContent(bsResult))
                {
                    try
                    {
                        JObject jObject = JObject.Parse(bsResult);
                        if (jObject.ContainsKey(this.Id))
                        {
                            JObject webSettings = (JObject)jObject[this.Id];
                            int cardWidth = (int)webSettings["cardWidth"];
                            int cardHeight = (int)webSettings["cardHeight"];
                            int cardsInFirstRow = (int)webSettings["cardsInFirstRow"];

                            // Each card takes 10 pixels of spacing. For example, width 200 with 4
                            // cards per row gives 840, and 850 after the outer margin.
                            int exportWidth = (cardWidth + 10) * cardsInFirstRow;

                            // A zero count skips the division and keeps the 1024x768 default.
                            if (cardsInFirstRow > 0)
                            {
                                // Rounds up. For example, 10 cards at 4 per row gives 2 rows with
                                // remainder 2, so 3 rows; at height 150 that is 3*160=480, plus 10
                                // gives 490.
                                int rows = System.Math.DivRem(this.dataSet.Count, cardsInFirstRow, out int reminder);
                                if (reminder > 0)
                                {
                                    rows++;
                                }
                                int exportHeight = rows * (cardHeight + 10);
                                this._exportSize = new Drawing.Size(exportWidth + 10, exportHeight + 10);
                            }
                        }
                    }
                    catch (System.Exception exc)
                    {
                        // Malformed JSON or missing keys only log a warning. The export then goes
                        // ahead with the size already set.
                        LogHelper.WriteWarning(LogSubjects.Presentation, "Invalid export event client result for Card View: " + exc.Message);
                    }
                }
            }

            return props;
        }

        public override void OnAfterExport(PresentationEvent anExportEvent, object anOnBeforeExportResult)
        {
            // Expects exactly the object returned by OnBeforeExport. Any other argument fails the
            // cast.
            var props = (PropsModifiedForExport)anOnBeforeExportResult;
            this.FilterSortPanelShown = props.FilterSortPanelShown;
            this.pager.PageSize = props.PagerPageSize;
        }
        #endregion

        protected override AlfaStrArray GetExportFormatTypes()
        {
            // Offers the image export types plus PDF, in the same "caption|.extension" form.
            AlfaStrArray exportTypes = AlfaImage.GetExportImageTypes();
            exportTypes.Add(Tr.Translate("Adobe PDF") + "|.pdf");
            return exportTypes;
        }

        /// <summary>
        /// Carries the values that export changes, from OnBeforeExport to OnAfterExport.
        /// </summary>
        private class PropsModifiedForExport
        {
            internal bool FilterSortPanelShown { get; set; }
            internal int PagerPageSize { get; set; }
        }
    }
}
