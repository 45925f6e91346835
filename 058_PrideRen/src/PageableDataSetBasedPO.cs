/*
 * Abstract presentation object backed by an AlfaDataSet, which pages its own rows through a
 * POPager that reads ItemsCount back from this object. Inplace column filtering keeps the original
 * dataset in unfilteredDs while dataSet may hold a filtered copy. EnsureUnfilteredDs saves the
 * original. UpdateDsFromColHeaderFilters swaps in the filtered or original rows, recalculates
 * pages, clamps the current page and reapplies the selection. ResetFilteredDs restores the
 * original. Every assignment of the dataset also replaces a lazily built traits collector. For
 * export, OnBeforeExport swaps in rows ordered as the client sent them, and OnAfterExport must
 * then be called with its result to put the previous dataset back.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using AlfaCore;
using QuanoLix;
using PrideRen.PresentationDataSet;
using PrideRen.DataWorkbench;

namespace PrideRen
{
    public abstract class PageableDataSetBasedPO : AlfaPresentationObject, IPageable
    {
        protected AlfaDataSet filteredDataSet = null;

        protected POPager pager;
        /// <summary>
        /// While this is non-null, it holds the original rows, and filtering always starts from it
        /// rather than from an already filtered set.
        /// </summary>
        protected AlfaDataSet unfilteredDs = null; // if it is not the same as dataSet, it contains unfiltered dataset

        private Lazy<DataSetIntegralTraitsCollector> _dsIntegralTraitsCollector;

        public PageableDataSetBasedPO()
            : base()
        {
            this.pager = new POPager(this);
        }

        public PageableDataSetBasedPO(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
            this.pager = new POPager(this);
        }

        public POPager Pager
        {
            get
            {
                return this.pager;
            }
        }

        /// <summary>
        /// Counts the current dataset, which is the filtered one when a filter is active, and
        /// returns 0 when none is set.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                if (this.dataSet != null)
                    return this.dataSet.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// The first access after a dataset is set runs ScanDataSet once, and the result is reused
        /// until the dataset is replaced. When the dataset is null, the backing Lazy is null too.
        /// </summary>
        internal DataSetIntegralTraitsCollector DsIntegralTraitsCollector
        {
            get
            {
                return _dsIntegralTraitsCollector.Value;
            }
        }

        protected AlfaDataSet dataSet
        {
            get
            {
                return shadowDataSet;
            }
            set
            {
                shadowDataSet = value;
                if (value != null)
                {
                    // A new Lazy is created on each assignment, so the scan cost is paid only if
                    // the traits are actually requested for this dataset.
                    _dsIntegralTraitsCollector = new Lazy<DataSetIntegralTraitsCollector>(() =>
                    {
                        DataSetIntegralTraitsCollector dsTraitsCollector = new DataSetIntegralTraitsCollector(this.DataSet);
                        dsTraitsCollector.ScanDataSet(null);
                        return dsTraitsCollector;
                    });
                }
                else
                {
                    _dsIntegralTraitsCollector = null;
                }
            }
        }

        public AlfaDataSet DataSet
        {
            get
            {
                return this.dataSet;
            }
            set
            {
                this.dataSet = value;
            }
        }

        public AlfaDataSet FilterDataSet
        {
            get
            {
                return this.filteredDataSet;
            }
        }

        public bool RenderNoData
        {
            get
            {
                // No-data is rendered only when there is no dataset, or when both the current and
                // unfiltered datasets are empty. A filter that hides every row still renders the
                // view.
                return (this.dataSet == null || (this.dataSet.Count == 0 && (this.unfilteredDs == null || this.unfilteredDs.Count == 0)));
            }
        }

        private bool bCanHaveFilter = true;
        public bool CanHaveFilter
        {
            get
            {
                return this.bCanHaveFilter;
            }
            set
            {
                this.bCanHaveFilter = value;
            }
        }

        AlfaDataSet shadowDataSet;

        public override void Clear()
        {
            base.Clear();
            // Disposes exactly one dataset: the saved original if there is one, otherwise the
            // current dataset. Clearing both references afterwards also drops the traits
            // collector.
            if (this.unfilteredDs != null)
                this.unfilteredDs.Dispose();
            else if (this.dataSet != null)
                this.dataSet.Dispose();
            this.unfilteredDs = null;
            this.dataSet = null;
        }


        public virtual int SetCurrentPageByRowNuber(int iRow)
        {
            return pager.SetCurrentPageByItemNumber(iRow);
        }

        public void ApplyInplaceColumnFilters(InplaceColumnFilterSet fSet)
        {
            // Nothing happens without a dataset carrying Info.
            if (this.DataSet != null && this.DataSet.Info != null)
            {
                // The original must be saved before UpdateDsFromColHeaderFilters reads
                // unfilteredDs.
                this.EnsureUnfilteredDs();
                UpdateDsFromColHeaderFilters(fSet);
                var wb = AlfaDataWorkbench.GetWorkbench(View);
                if (wb != null)
                {
                    // The workbench runtime manager keeps the filtered dataset under the workbench
                    // name while filters apply, and drops it when none do.
                    if (fSet.HasApplicableFilters())
                    {
                        ModelSource.RuntimeDataWorkbenchManager.SaveFilteredDataset(wb.Def.Name, DataSet);
                    }
                    else
                    {
                        ModelSource.RuntimeDataWorkbenchManager.ClearFilteredDataset(wb.Def.Name);
                    }
                }
            }
        }

        public void ResetFilteredDs()
        {
            if (this.unfilteredDs != null)
            {
                // Restores the original rows. The filtered dataset is only dereferenced here, not
                // disposed.
                this.dataSet = this.unfilteredDs;
                this.unfilteredDs = null;
            }
        }

        public void EnsureUnfilteredDs()
        {
            // The original is saved only once, so repeated filter changes keep filtering from the
            // full rows.
            if ((this.dataSet != null) && (this.dataSet.Info != null) && (InplaceColumnFilterSet.CanHaveInplaceFilters(this.dataSet)))
                if (this.unfilteredDs == null)
                    this.unfilteredDs = this.dataSet;
        }

        public void UpdateDsFromColHeaderFilters(InplaceColumnFilterSet fSet)
        {
            if (!fSet.HasApplicableFilters())
            {
                this.dataSet = this.unfilteredDs;
            }
            else
            {
                this.dataSet = this.unfilteredDs.CreateFilteredCopy(fSet);
            }
            // Example: on page 4 at 100 per page, a filter leaving 150 rows gives a PageCount of
            // 2, so the page becomes 1. With 0 rows, Math.Min gives -1 and the setter clamps it to
            // 0.
            this.RecalculatePages();
            // "reset" page if current one exceeds new page count
            this.Pager.CurrentPage = Math.Min(this.Pager.CurrentPage, this.Pager.PageCount - 1);
            this.EnsureSelectionOnFiltered();
        }

        public void EnsureSelectionOnFiltered()
        {
            if (this.unfilteredDs != null)
            {
                // The selection is read from the unfiltered rows, so selected rows that survive
                // the filter stay selected in the filtered view.
                AlfaRefArray selArr = this.unfilteredDs.GetSelection();
                if (selArr.Count > 0)
                {
                    this.SetSelectionAndAdjustPage(selArr);
                }
            }
        }

        protected void SetSelectionAndAdjustPage(AlfaRefArray aSel)
        {
            int firstSelectedIndex = -1;
            // The pager then moves to the page of the first selected index in the current dataset.
            // If no selected row survives, the page is unchanged.
            this.SetSelection(aSel);
            if (this.dataSet.SelectedIndexes.Count > 0)
                firstSelectedIndex = this.dataSet.SelectedIndexes[0];
            if (firstSelectedIndex != -1)
                this.SetCurrentPageByRowNuber(firstSelectedIndex);
        }

        public void RecalculatePages()
        {
            this.pager.RecalculatePagesCount();
        }

        public virtual void ClearSelect()
        {
            if (this.dataSet != null)
                this.dataSet.ClearSelect();
        }
        
        public override object OnBeforeExport(PresentationEvent anExportEvent)
        {
            // Returns the previous dataset so that OnAfterExport can restore it.
            AlfaDataSet result = this.DataSet;
            this.DataSet = this.FilterAndOrderRowsAsOnClient(anExportEvent);
            return result;
        }

        public override void OnAfterExport(PresentationEvent anExportEvent, object anOnBeforeExportResult)
        {
            this.DataSet = (AlfaDataSet)anOnBeforeExportResult;
        }
        
        protected AlfaDataSet FilterAndOrderRowsAsOnClient(PresentationEvent anExportEvent)
        {
            // A missing or string-valued "keys" entry means the dataset is exported as it stands.
            // Otherwise, the entry is read as an array of integer row IDs.
            var jKeysToken = anExportEvent.EventPayload["keys"];

            if (jKeysToken == null || jKeysToken.Type == JTokenType.String)
            {
                return this.DataSet;
            }

            var rowIds = jKeysToken.ToObject<int[]>();
            if (rowIds == null || rowIds.Length == 0)
            {
                return this.DataSet;
            }

            // Rows are copied in the order of the client's IDs. IDs that match no row are skipped,
            // and a repeated ID adds its row again.
            AlfaDataSet orderedDS = this.DataSet.CreateEmptyCopy(true);
            
            foreach (var row in rowIds.Select(rowId => this.DataSet.FindRowByRowID(rowId)).WhereNotNull())
            {
                orderedDS.AddRow(row, false);
            }

            return this.ApplyDataWorkbenchBeforeExportChanges(orderedDS);
        }

        /// <summary>
        /// Applies the data workbench internal columns to the dataset when exporting in a data workbench
        /// </summary>
        /// <returns>The dataset to export</returns>
        protected AlfaDataSet ApplyDataWorkbenchBeforeExportChanges(AlfaDataSet ds)
        {
            // Only data workbench views whose definition is owned by a workbench get the internal
            // columns added. All other views export the dataset unchanged.
            if (this.view.IsDataWorkbench)
            {
                var def = (AlfaPresentationDef)this.view.ViewDef;
                if (def?.OwnerTag is AlfaDataWorkbench wb)
                {
                    return wb.AddInternalColumnToDataSet(ds, ms);
                }
            }
            return ds;
        }
    }
}
