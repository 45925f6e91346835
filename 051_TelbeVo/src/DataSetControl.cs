/*
 * Renders a paged or tree-shaped dataset as a set of HTML tables and handles the client events
 * that change it. The layout splits the grid into four docked regions: a top-left corner over the
 * fixed columns, a header strip, a left strip of fixed cells per row, and a scrolling content
 * area, each built by its own Create method, and all of them share the header logic in
 * CreateHeaderRow. Column filters live in the sub-session: the constructor loads, merges and
 * applies them, the header and width code read them again, and the static filter handlers change
 * them and rebuild the whole control through UpdateControl. Column widths come from filter-saved
 * widths, saved user widths or longest-text measurement; they are collected in colWidths while
 * content rows are generated and written out only after every row exists. Static helpers such as
 * CreateValueCell, CreateExternalLinkCell and the event handlers can be called without an
 * instance.
 */
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Xml;
using static AlfaCore.AlfaDataSet;
using static AlfaCore.InplaceColumnFilter;
using static TelbeVo.DataSetControlBase;
using StringExtensions = QuanoLix.StringExtensions;

namespace TelbeVo
{
    /// <summary>
    /// Grid control for a presentation dataset. HandleSubmittedEvent and UpdateControl build a
    /// fresh control through CreateDataset and replace the old markup rather than updating an
    /// existing instance.
    /// </summary>
    public class DataSetControl : DataSetControlBase
    {
        /// <summary>
        /// Width trackers for the scrolling columns, one per visible non-fixed column with a real
        /// ColIndex, in the same order GenerateContentRow walks them; cleared and refilled by every
        /// CreateContentTable call.
        /// </summary>
        private ColWidthArray colWidths = new ColWidthArray();
        /// <summary>
        /// Set by CreateContentTable when any column got a filter-saved or user-saved width, and
        /// passed as the last argument of the client DataSet constructor; it stays false until
        /// CreateContentTable has run, so JSConstructor has to come after the layout for the flag
        /// to count.
        /// </summary>
        private bool useUserColumnsWidths = false;

        /// <summary>
        /// Prepares the dataset before rendering: restores the workbench page, then loads, applies
        /// and advertises inplace filters, or resets workbench filters when the view allows none.
        /// Filtering is applied here, before any layout method reads Ds.
        /// </summary>
        public DataSetControl(IContentProvider anOwner, AlfaPresentationDataSet anObj)
            : base(anOwner, anObj)
        {
            // For data workbench views with a pager, the page last shown is read back from the
            // sub-session so a rebuilt grid opens on the same page.
            if (Ds != null && poDataSet.Pager != null &&
                anObj.View != null && anObj.View.IsDataWorkbench)
            {
                int cuttIdPageNum = DatasetPagerSettings.GetDataSetPageFromSubSession(owner, poDataSet);
                poDataSet.Pager.CurrentPage = cuttIdPageNum;
            }

            // Inplace column filters are only offered for flat (non-tree) datasets that are
            // neither included nor secondary views, that are not inline-edited unless they belong
            // to a data workbench, and whose columns allow such filters.
            if (anObj.CanHaveFilter && Ds != null && Ds.Info != null && !Ds.IsTree &&
                (!anObj.InlineEdit || anObj.View.IsDataWorkbench) && !anObj.IsIncludedView && !anObj.IsSecondaryView &&
                AlfaCore.InplaceColumnFilterSet.CanHaveInplaceFilters(Ds))
            {
                // A missing filter set is created empty and stored at once, so the later reads
                // from the sub-session (header rendering, script output) find a set; an existing
                // set only has its preselection refreshed.
                InplaceColumnFilterSet cillie = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner, poDataSet);
                if (cillie == null)
                {
                    cillie = new InplaceColumnFilterSet();
                    DatasetInplaceFilterControl.SaveFiltersToSubSession(owner, poDataSet, cillie);
                }
                else DatasetInplaceFilterControl.UpdateFiltersPreselection(poDataSet, cillie);

                // Merging with the dataset's own filter definitions comes before applying, so the
                // rows are filtered by the combined set.
                InplaceColumnFilterSet.MergeInplaceFilters(Ds, cillie);

                poDataSet.ApplyInplaceColumnFilters(cillie);

                // The right-side toolbar is emptied each time, so the clear-all button below is
                // the only entry it gets from this constructor.
                poDataSet.ToolbarRightButtos.Clear();

                // The clear-all button appears only while at least one filter is applicable; its
                // script passes the presentation object id so the client knows which grid to
                // clear.
                if (cillie.HasApplicableFilters())
                {
                    AlfaButton ab = new AlfaButton();
                    ab.Picture = "FilterActive";
                    ab.JavaScript = "DatasetFilter.prototype.OnClearAllColFilterClick('" + presObj.Id + "');";
                    ab.Hint = Tr.Translate("Clear all filters");
                    poDataSet.ToolbarRightButtos.Add(ab);
                }
            }
            else if (!anObj.CanHaveFilter && anObj.View != null && anObj.View.IsDataWorkbench)
            {
                // A workbench view that cannot have filters drops the filters and filtered data
                // kept for it.
                ResetDataWorkbenchFilters();
            }

            // Grids with a configure button tell the client that columns may be reordered.
            if (HasConfigureButton)
                Attributes["reord_cols"] = "true";
        }

        /// <summary>
        /// Clears the filter set stored in the sub-session and the workbench's filtered dataset. It
        /// repeats the constructor's guard, so it does nothing outside a filterless workbench view,
        /// and any exception is swallowed so a failed reset does not stop rendering.
        /// </summary>
        private void ResetDataWorkbenchFilters()
        {
            if (poDataSet != null && poDataSet.View != null && poDataSet.View.IsDataWorkbench && !poDataSet.CanHaveFilter)
            {
                try
                {
                    DatasetInplaceFilterControl.SaveFiltersToSubSession(owner, poDataSet, null);

                    // The workbench is looked up from the view; when none is found only the
                    // sub-session filters are cleared.
                    PrideRen.DataWorkbench.AlfaDataWorkbench wb = PrideRen.DataWorkbench.AlfaDataWorkbench.GetWorkbench(poDataSet.View);
                    if (wb != null)
                        poDataSet.ModelSource.RuntimeDataWorkbenchManager.ClearFilteredDataset(wb.Def.Name);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Emits the client-side setup: the DataSet constructor, keyboard paging and one client
        /// object per stored filter. Nothing is emitted when JSConstructor returns blank, which is
        /// the case for a no-data dataset, so filter objects are never created without their grid
        /// object.
        /// </summary>
        protected override void AddEmbededScripts()
        {
            string js = JSConstructor();
            if (!string.IsNullOrWhiteSpace(js))
            {
                // The paging script is appended to the same string, so it runs in the same content
                // object right after the DataSet variable is assigned.
                js += controlPager.AddKeyboardPagingSupportScript();
                owner.AddContentObject("", null, js);

                // Reads the filter set from the sub-session, where the constructor stored it; a
                // null set means no client filter objects are created.
                InplaceColumnFilterSet cillie = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner, poDataSet);
                if (cillie != null)
                {
                    for (int i = 0; i < cillie.Count; i++)
                    {
                        AlfaCore.InplaceColumnFilter f = cillie[i];
                        DatasetInplaceFilterControl.CreateClientFilterObject(owner, poDataSet, f, false);
                    }
                }
            }
        }

        /// <summary>
        /// True when the dataset exposes a configure button, false with no dataset. Used both for
        /// the reorder attribute and for marking sortable header captions.
        /// </summary>
        private bool HasConfigureButton
        {
            get
            {
                return poDataSet != null && poDataSet.HasConfigureButton();
            }
        }

        /// <summary>
        /// Builds the statement that creates the client DataSet object, e.g. with varName ds1, id
        /// P1, control ID C1, no commit selection, modal level 0, an active set, image path img/
        /// and no saved widths: ds1 = new DataSet("ds1", "P1", "C1", false, 0, true, "img/",
        /// false); A no-data dataset yields an empty string.
        /// </summary>
        public string JSConstructor()
        {
            string js = "";
            if (!(poDataSet).RenderNoData)
            {
                bool mobile = (owner).IsMobileBrowser;
                (this).curCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
                try
                {
                    // The thread culture is switched to a fixed culture so the formatting below
                    // does not depend on the user's culture; the culture cloned above is put back
                    // in the finally block even if formatting throws.
                    Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(0x7f);
                    // Booleans are lower-cased to be valid JavaScript literals; the last argument
                    // tells the client whether saved column widths were applied.
                    js = string.Format("{0} = new DataSet(\"{0}\", \"{1}\", \"{2}\", {3}, {4}, {5}, \"{6}\", {7});", new object[]{
                        varName, poDataSet.Id, ID, bCommitSelection.ToString().ToLower(), owner.PresentationManager.ModalLevel, bActiveDS.ToString().ToLower(), sysImgPath, useUserColumnsWidths ? "true" : "false"});
                }
                finally
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
                }
            }
            return js;
        }

        public void RestoreSettings()
        {
        }

        /// <summary>
        /// Builds the grid body. With data, two docking rows are made: the top one holds the
        /// fixed-cell corner docked left and the header strip as fill, the bottom one holds the
        /// row-header strip docked left and the scrolling content as fill. The left pieces exist
        /// only for trees, row numbers or fixed columns.
        /// </summary>
        protected override void CreateLayout(GenericControl aContainer)
        {
            // The container takes the next tab index first, so it comes before every header and
            // cell numbered later from the same counter.
            aContainer.SetTabIndexAttribute(tabIndex++);

            // Marks the control for client height adjustment; the header and content tables also
            // get AdjustHeightPresObjClassName.
            Attributes[AdjustHeightPresObjAttributeName] = "true";
            if ((poDataSet).RenderNoData)
            {
                CreateNoDataControl(aContainer);
            }
            else
            {
                DockedControlsArry arry1 = new DockedControlsArry(owner);
                DockedControlsArry arry2 = new DockedControlsArry(owner);

                // Saved user widths are optional: any failure while loading them leaves null, and
                // the width code then relies on filter-saved widths or measurement.
                UserColWidths userColWidths = null;
                try
                {
                    userColWidths = poDataSet.GetSavedUserColWidth();
                }
                catch { }

                // Tree level columns, row numbers and fixed columns all live in the left strips,
                // so those strips are made only when one of them is present.
                if (Ds.IsTree || Ds.Info.ShowRowNumbers || Ds.Info.FixedColCount != 0)
                {
                    GenericControl idFixedCellsDiv = aContainer.CreateControl("div");
                    idFixedCellsDiv.ClassName = "ds_fxcells";
                    idFixedCellsDiv.Style["position"] = "absolute";
                    arry1.AddDockedControl(idFixedCellsDiv, VSPanelDocking.Left, 100);
                    idFixedCellsDiv.Style["top"] = 0 + "px";
                    // Passing Ds.Count == 0 keeps the corner table visible and sizes its columns
                    // from filter-saved widths when there are no rows.
                    CreateFixedCellsTable(idFixedCellsDiv, Ds.Count == 0);

                    GenericControl idFullRowsDiv = aContainer.CreateControl("div");
                    idFullRowsDiv.ClassName = "ds_fxcols";
                    idFullRowsDiv.Style["position"] = "absolute";
                    arry2.AddDockedControl(idFullRowsDiv, VSPanelDocking.Left, 1);
                    idFullRowsDiv.Style["top"] = "100px";
                    idFullRowsDiv.Style["bottom"] = "0px";
                    idFullRowsDiv.Style["overflow"] = "hidden";
                    // Row headers are built only when there are rows; otherwise the left body
                    // strip stays empty.
                    if (Ds.Count > 0)
                        CreateRowHeaderTable(idFullRowsDiv, userColWidths);
                }

                GenericControl idFixedRowsDiv = aContainer.CreateControl("div");
                idFixedRowsDiv.ClassName = "ds_fxrows";
                idFixedRowsDiv.Style["position"] = "absolute";
                arry1.AddFillControl(idFixedRowsDiv, false, false);

                idFixedRowsDiv.Style["top"] = 0 + "px";
                idFixedRowsDiv.Style["overflow"] = "hidden";
                // With rows the header strip gets only col elements; with no rows a visible
                // header-only content table goes there instead, so column captions and filter
                // icons still show with zero rows.
                if (Ds.Count > 0)
                    CreateFixedRowsTable(idFixedRowsDiv);
                else
                    CreateContentTable(idFixedRowsDiv, userColWidths, true);

                GenericControl idFullCellsDiv = aContainer.CreateControl("div");
                idFullCellsDiv.ClassName = "ds_content";
                idFullCellsDiv.Style["position"] = "absolute";
                arry2.AddFillControl(idFullCellsDiv, false, false);

                idFullCellsDiv.Style["top"] = "100px";
                idFullCellsDiv.Style["bottom"] = "0px";
                idFullCellsDiv.Style["overflow"] = "auto";

                // Each docking row is laid out on its own, the header row before the body row.
                DockingSupport.DockControls(aContainer, arry1);
                DockingSupport.DockControls(aContainer, arry2);

                // The content table and the system tool are made only with rows; with none, the
                // content area stays empty.
                if (Ds.Count > 0)
                {
                    CreateContentTable(idFullCellsDiv, userColWidths);
                    CreateSystemTool(aContainer);
                }

            }
        }

        /// <summary>
        /// Fills the header strip for a grid with rows: a hidden header table holding one col
        /// element per visible non-fixed end column. No header row is written here.
        /// </summary>
        protected void CreateFixedRowsTable(GenericControl aParent)
        {
            GenericControl Tabel = aParent.CreateControl("table");
            Tabel.ClassName = "ds_header_table";
            Tabel.Style["visibility"] = "hidden";
            Tabel.AddClass(AdjustHeightPresObjClassName);

            //
            // Це то, що ми будемо малювати
            //
            AlfaDataSetColInfoArray lstCols = Ds.Info.GetEndColumns();

            AlfaDataSetColInfoArray topLvlCols = new AlfaDataSetColInfoArray();
            //
            // створюємо таблицю
            //

            //колонки (без заголовків)
            for (int i = Ds.Info.FixedColCount; i < lstCols.Count; i++)
            {
                AlfaDataSetColInfo col = lstCols[i];
                if (!col.IsVisible)
                    continue;

                AlfaDataSetColInfo topParent = col.GetTopParent();
                if (topLvlCols.IndexOfObject(topParent) == -1)
                    topLvlCols.Add(topParent);

                GenericControl colCtrl = Tabel.CreateControl("col");
            }
        }

        /// <summary>
        /// Writes one header row for the given columns and recurses for the next level, returning
        /// the first row it wrote. Visible children of visible columns form the next level;
        /// recursion also goes on with an empty list while aLevel is above zero, so a shallower
        /// header is padded with empty rows, e.g. called with no columns and aLevel 2 it writes
        /// rows for levels 2, 1 and 0.
        /// </summary>
        private GenericControl CreateHeaderRow(GenericControl table, AlfaDataSetColInfoArray cols, bool bShowNumbers, bool aTree, int aLevel)
        {
            GenericControl ret = null;
            AlfaDataSetColInfoArray nxtLvlCols = new AlfaDataSetColInfoArray();

            // ряд
            GenericControl tr = table.CreateControl("tr");
            tr.AddClass("hdrow");
            ret = tr;
            // The first pass only gathers the next level's columns; cells are written in a second
            // pass, after the number and tree cells.
            for (int i = 0; i < cols.Count; i++)
            {
                AlfaDataSetColInfo col = cols[i];
                if (!col.IsVisible)
                    continue;

                // якщо мається на увазі ділення на більш дрібніші стовбці - сплітуємо їх
                for (int j = 0; j < col.Columns.Count; j++)
                {
                    if (col.Columns[j].IsVisible)
                    {
                        nxtLvlCols.Add(col.Columns[j]);
                    }

                }
            }

            //номер
            if (bShowNumbers)
            {
                // The row-number column's header is a blank placeholder cell.
                GenericControl td = (GenericControl)tr.CreateControl("td");
                td.InnerHtml = "&nbsp;";
                td.AddClass("ds_num_cell");
                if (Ds.Info.ShowGrid)
                    td.AddClass("ds_grid");
            }
            if (aTree)
            {
                // One header cell per tree level. Only the row whose aLevel is 0, in a grid not in
                // inline edit, gets the numbered level buttons (shown 1 to TreeLevel, with a level
                // attribute counting from 0); every other header row gets blanks.
                for (int i = 0; i < Ds.Info.TreeLevel; i++)
                {
                    GenericControl td = (GenericControl)tr.CreateControl("td");
                    td.AddClass("ds_tree_head_cell");
                    if (i < Ds.Info.TreeLevel - 1)
                        td.Style["border-right"] = "1px solid transparent";
                    if (aLevel != 0 || bInlineEdit)
                    {
                        td.InnerHtml = "&nbsp;";
                    }
                    else
                    {
                        GenericControl div = td.CreateControl("div");
                        div.Attributes["level"] = i.ToString();
                        div.AddClass("ds_tree_level");
                        div.InnerHtml = (i + 1).ToString();
                    }
                }
            }


            //колонки
            InplaceColumnFilterSet ifltrs = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner, poDataSet);
            for (int i = 0; i < cols.Count; i++)
            {
                AlfaDataSetColInfo col = cols[i];
                if (!col.IsVisible)
                    continue;
                GenericControl th = tr.CreateControl("th");
                th.AddClass("ds_header_cell");
                if (!string.IsNullOrEmpty(col.Hint))
                {
                    th.Tooltip = StringExtensions.CleanInvalidXmlChars(col.Hint);
                }
                // Colspan is the number of visible end columns under this column, so a group
                // header spans exactly its visible leaves; e.g. a group with leaves A, B (hidden)
                // and C gets colspan 2.
                AlfaDataSetColInfoArray nlist = new AlfaDataSetColInfoArray();
                col.GetEndColumns(nlist);
                for (int j = nlist.Count - 1; j >= 0; j--)
                    if (!nlist[j].IsVisible)
                        nlist.RemoveAt(j);

                th.Attributes["colspan"] = nlist.Count.ToString();
                // Vertical captions go into a fixed 27px box with an absolutely positioned inner
                // div, and the whole row is flagged with rotate for the client. Such headers get
                // no sort, filter or id markup.
                if (col.CaptionOrientation == TextOrientation.TopToBottom || col.CaptionOrientation == TextOrientation.BottomToTop)
                {
                    GenericControl div = th.CreateControl("div");
                    div.Style["width"] = "27px";
                    div.Style["height"] = "27px";
                    div.Style["overflow"] = "hidden";
                    div.Style["position"] = "relative";
                    GenericControl span = div.CreateControl("div");
                    span.Style["overflow"] = "visible";
                    span.Style["position"] = "absolute";

                    if (!string.IsNullOrEmpty(col.ShowName))
                        span.InnerText = StringExtensions.CleanInvalidXmlChars(col.ShowName);
                    else
                        span.InnerHtml = "&nbsp;";
                    //Logic to manage rotation
                    tr.Attributes["rotate"] = "1";

                }
                else
                {
                    if (!string.IsNullOrEmpty(col.ShowName))
                    {
                        string name = StringExtensions.CleanInvalidXmlChars(col.ShowName);

                        // Only columns bound to a dataset column (ColIndex not -1) can sort,
                        // filter or carry an id; the others just show their caption.
                        if (col.ColIndex != -1)
                        {
                            string colName = Ds.Columns[col.ColIndex];
                            // A column sorts only when its dataset column name is listed in
                            // Ds.SortColumns; such headers become keyboard-focusable buttons with
                            // the next tab index and an aria label ending in the translated word
                            // for sortable.
                            bool isSortableColumn = Ds.SortColumns.IndexOf(colName) != -1;
                            if (isSortableColumn)
                            {
                                th.AddClass(FocusMarkerClass);
                                th.Attributes["role"] = "button";
                                th.Attributes["aria-label"] = name + ". " + Tr.Translate("Sortable");
                                th.TabIndex = tabIndex++;
                                th.SetTabIndexAttribute(th.TabIndex);
                            }

                            GenericControl span = th.CreateControl("span");
                            span.InnerText = name;
                            // Clicking the caption calls the client OnSort with the column index,
                            // e.g. ds1.OnSort('4');
                            if (isSortableColumn)
                                span.Attributes["onclick"] = string.Format("{0}.OnSort('{1}');",
                                    varName, col.ColIndex);
                            if (HasConfigureButton)
                                span.AddClass("_dshccs");

                            // The currently sorted column shows SortDown.gif for ascending order
                            // and SortUp.gif for any other order.
                            if (Ds.CurrentSortColumn.Equals(colName))
                            {
                                GenericControl img = th.CreateControl("img");
                                img.Style["margin-left"] = "6px";
                                if (Ds.SortOrder == SqlSortOrder.Ascending)
                                    img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("SortDown.gif");
                                else
                                    img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("SortUp.gif");
                            }

                            th.Attributes["colname"] = colName;

                            // Filters attach only to leaf columns (no sub-columns) and only when a
                            // filter set exists for this dataset.
                            AlfaCore.InplaceColumnFilter iflt = null;
                            if (col.Columns.Count == 0)
                                iflt = ifltrs?.GetByColIndex(col.ColIndex);
                            if (iflt != null)
                            {
                                th.AddClass("ds_header_has_filter");
                                GenericControl img = null;
                                // An active (non-empty) filter adds a clear icon carrying colnum
                                // so the client can tell which filter to drop, and the hidden
                                // filter sprite is marked _off in that case.
                                if (!iflt.IsEmpty)
                                {
                                    img = th.CreateControl("img");
                                    img.AddClass("ds_filter_clear");
                                    img.Style["margin-left"] = "6px";
                                    img.Attributes["colnum"] = col.ColIndex.ToString(CultureInfo.InvariantCulture);
                                    img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("FilterActive");
                                    img.Tooltip = Tr.Translate("Clear filter");
                                }

                                GenericControl div = th.CreateControl("div");
                                div.AddClass("ds_filter_sprite");
                                if (!iflt.IsEmpty)
                                    div.Attributes["_off"] = "";
                                div.Style["visibility"] = "hidden";
                                div.Attributes["colnum"] = col.ColIndex.ToString(CultureInfo.InvariantCulture);

                                img = div.CreateControl("img");
                                img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetGalleryIconFullPath("Filter");

                                span.AddClass("_dshf_as");
                            }

                            // The id comes from GetColHeaderCellId, which
                            // GetAfterHandleSortEventScript also uses to refocus the header after
                            // sorting.
                            if (isSortableColumn || iflt != null)
                                th.ID = GetColHeaderCellId(presObj.Id, col.ColIndex);
                        }
                        else
                            th.InnerText = name;

                    }
                    else
                        th.InnerHtml = "&nbsp;";
                }

            }
            if (nxtLvlCols.Count > 0 || (cols.Count == 0 && aLevel > 0))
            {
                CreateHeaderRow(table, nxtLvlCols, bShowNumbers, aTree, aLevel - 1);
            }

            return ret;
        }

        /// <summary>
        /// Builds the top-left corner: col elements for row numbers, tree levels and the fixed
        /// columns, then the header rows over the fixed columns. The table is hidden unless the
        /// dataset is empty, in which case it is shown and its columns take filter-saved widths.
        /// </summary>
        protected void CreateFixedCellsTable(GenericControl aParent, bool bFilteredEmpty = false)
        {
            GenericControl Tabel = aParent.CreateControl("table");
            Tabel.ClassName = "ds_header_table";
            if (!bFilteredEmpty)
                Tabel.Style["visibility"] = "hidden";
            //
            // Це то, що ми будемо малювати
            //
            AlfaDataSetColInfoArray lstCols = Ds.Info.GetEndColumns();
            // Hidden end columns are removed first, so the fixed count and the starting level
            // below refer to visible columns only.
            for (int i = lstCols.Count - 1; i >= 0; i--)
                if (!lstCols[i].IsVisible)
                    lstCols.RemoveAt(i);

            // The level of the first visible end column is handed to CreateHeaderRow as the
            // starting level, which pads the corner with empty rows down to level 0.
            int prevLevel = 0;
            if (lstCols.Count != 0)
                prevLevel = lstCols[0].Level;
            //
            // створюємо таблицю
            //

            InplaceColumnFilterSet filters = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner, poDataSet);
            // Item1 of the saved widths is consumed in order: the row-number column first, then
            // each fixed column, while tree-level cols take none; e.g. Item1 = [30, 120, 80] with
            // row numbers and two fixed columns gives 30px, 120px and 80px.
            int independentColIndex = 0; // через те що заіморочка з приватними і суспільними даними, в результаті які мають поприти попадають не в ті колонки тому треба окрема логіка
            if (Ds.Info.ShowRowNumbers)
            {
                GenericControl colCtrl = Tabel.CreateControl("col");
                if (bFilteredEmpty && filters?.FilteredColWidths != null && filters.FilteredColWidths.Item1.Count > 0)
                {
                    colCtrl.Style["width"] = filters.FilteredColWidths.Item1[independentColIndex++].ToString(CultureInfo.InvariantCulture) + "px";
                }
            }
            if (Ds.IsTree)
            {
                for (int i = 0; i < Ds.Info.TreeLevel; i++)
                {
                    GenericControl colCtrl = Tabel.CreateControl("col");
                }
            }

            AlfaDataSetColInfoArray topParents = new AlfaDataSetColInfoArray();
            // Caps the fixed count at the number of visible columns, e.g. FixedColCount 3 with
            // only 2 visible columns uses 2.
            int fixCol = lstCols.Count >= Ds.Info.FixedColCount ? Ds.Info.FixedColCount : lstCols.Count;
            for (int i = 0; i < fixCol; i++)
            {
                AlfaDataSetColInfo col = lstCols[i];
                if (!col.IsVisible)
                    continue;
                // The distinct top-level parents of the fixed columns, in first-seen order, become
                // the roots of the corner header.
                AlfaDataSetColInfo topParent = col.GetTopParent();
                if (topParents.IndexOfObject(topParent) == -1)
                    topParents.Add(topParent);

                GenericControl colCtrl = Tabel.CreateControl("col");
                if (bFilteredEmpty && filters?.FilteredColWidths != null && filters.FilteredColWidths.Item1.Count > 0)
                {
                    colCtrl.Style["width"] = filters.FilteredColWidths.Item1[independentColIndex++].ToString(CultureInfo.InvariantCulture) + "px";
                }
            }

            //заголовок
            CreateHeaderRow(Tabel, topParents, Ds.Info.ShowRowNumbers, Ds.IsTree, prevLevel);
        }

        /// <summary>
        /// Builds the left body strip: one row per displayed dataset row holding the row number,
        /// tree cells and fixed-column cells, through GenerateHeaderRow. Fixed columns get a
        /// userwidth attribute when the saved user width is positive.
        /// </summary>
        private void CreateRowHeaderTable(GenericControl aParent, UserColWidths aUserColWidths)
        {
            GenericControl Tabel = aParent.CreateControl("table");
            Tabel.ClassName = "ds_rowheader_table";
            Tabel.Style["visibility"] = "hidden";

            if (Ds.Info.ShowRowNumbers)
            {
                GenericControl colCtrl = Tabel.CreateControl("col");
            }

            if (Ds.IsTree)
            {
                for (int i = 0; i < Ds.Info.TreeLevel; i++)
                {
                    GenericControl colCtrl = Tabel.CreateControl("col");
                    colCtrl.Attributes["width"] = treeWidth.ToString() + "px";
                }
            }

            AlfaDataSetColInfoArray lstCols = Ds.Info.GetEndColumns();

            int independentColIndex = 0;
            // The unfiltered end-column list is indexed directly up to FixedColCount, so
            // FixedColCount must not exceed the number of end columns.
            for (int i = 0; i < Ds.Info.FixedColCount; i++)
            {
                AlfaDataSetColInfo col = lstCols[i];
                if (!col.IsVisible)
                    continue;

                GenericControl colCtrl = Tabel.CreateControl("col");
                if (aUserColWidths != null)
                {
                    int w = aUserColWidths.GetWidth(Ds.Columns[col.ColIndex]);
                    if (w > 0)
                        colCtrl.Attributes["userwidth"] = w.ToString(CultureInfo.InvariantCulture);
                }
                independentColIndex++;
            }

            // A non-big tree renders every root row and GenerateHeaderRow descends into the
            // children itself; big trees and flat sets render only the current page.
            if (Ds.IsTree && !bBigTree)
            {
                for (int i = 0; i < Ds.Count; i++)
                {
                    if (Ds[i].Level == 0)
                        GenerateHeaderRow(Tabel, Ds[i], i, lstCols);
                }
            }
            else
            {
                // Page window: from CurrentPage * PageSize for up to PageSize rows, cut at the row
                // count, while a single-page pager shows everything; e.g. page 2, size 50 and 120
                // rows give rows 100 to 119, passed as on-page indexes 0 to 19.
                int pageNo = poDataSet.Pager.CurrentPage;
                int fromP = pageNo * poDataSet.Pager.PageSize;
                int toP = Math.Min(Ds.Count, fromP + poDataSet.Pager.PageSize);
                if (poDataSet.Pager.PageCount == 1)
                {
                    fromP = 0;
                    toP = Ds.Count;
                }
                for (int i = fromP; i < toP; i++)
                    GenerateHeaderRow(Tabel, Ds[i], i - fromP, lstCols);
            }

            GenericControl spacer = aParent.CreateControl("div");
            spacer.Style["height"] = "24px";
            spacer.Style["width"] = "1px";
        }

        /// <summary>
        /// Writes one row of the left strip and, for non-big trees, its descendants. The row
        /// attributes carry row identity and state to the client and mostly match those written by
        /// GenerateContentRow, with level and expanded added for trees.
        /// </summary>
        private void GenerateHeaderRow(GenericControl table, AlfaDataSetRow aRow, int aRowIndex, AlfaDataSetColInfoArray cols)
        {
            // The sum-row test needs the dataset index, so it adds the page offset to aRowIndex
            // before that index is replaced by the RowID for trees; e.g. on-page row 3 of page 1
            // with size 50 tests row 53.
            bool asRow = Ds.Info.SumRow >= 0 && Ds.IsSumRow(aRowIndex +
                poDataSet.Pager.CurrentPage * poDataSet.Pager.PageSize);

            GenericControl tr = table.CreateControl("tr");
            // In a non-big tree the ir attribute carries the RowID, so the child index passed in
            // the recursion is overwritten here.
            if (Ds.IsTree && !bBigTree)
                aRowIndex = aRow.RowID;

            if (bBigTree)
                tr.Style["height"] = defRowHeight.ToString() + "px";

            tr.Attributes["ir"] = (aRowIndex).ToString();
            tr.Attributes["rid"] = (aRow.RowID).ToString();
            tr.ClassName = "ds_row";
            if (!aRow.IsEnabled)
                tr.Style["opacity"] = "0.5";

            if (aRow.IsSelected)
            {
                tr.Attributes["selected"] = "true";
                tr.ClassName = "ds_row_sel";
            }

            if (!aRow.IsSelectable)
                tr.Attributes["nonsel"] = "true";

            if (Ds.IsTree)
            {
                tr.Attributes["level"] = (aRow.Level).ToString();
                // Leaves count as expanded, so only collapsible rows report expanded 0.
                if (aRow.IsExpanded || !aRow.HasChildren)
                    tr.Attributes["expanded"] = "1";
                else
                    tr.Attributes["expanded"] = "0";
            }
            if (!aRow.Reference.IsEmpty)
            {
                tr.Attributes["alfaref"] = aRow.Reference.ToString();
                tr.Attributes["clsid"] = (aRow.Reference.ClassId).ToString();
                if (aRow.Stereotype != -1)
                    tr.Attributes["strpid"] = (aRow.Stereotype).ToString();
            }

            if (Ds.Info.ShowRowNumbers)
            {
                GenericControl td4 = (GenericControl)tr.CreateControl("th");
                td4.ClassName = "ds_num_cell";
                if (Ds.Info.ShowGrid)
                    td4.AddClass("ds_grid");
                if (asRow)
                    td4.AddClass("ds_sum_cell");
                // Row numbers are RowID + 1, so they follow the row's RowID rather than its
                // position on the page.
                td4.InnerText = (aRow.RowID + 1).ToString();
            }

            if (Ds.IsTree)
            {
                for (int i = 0; i < Ds.Info.TreeLevel; i++)
                {
                    GenericControl td4 = tr.CreateControl("td");
                    td4.ClassName = "ds_tree_cell";
                    if (i < Ds.Info.TreeLevel - 1)
                        td4.Style["border-right"] = "1px solid transparent";
                    // The open or closed sign goes in the tree cell matching the row's level, and
                    // only for rows with children.
                    if (aRow.Level == i)
                    {
                        if (aRow.HasChildren)
                        {
                            GenericControl sign = td4.CreateControl("span");
                            sign.ClassName = "tree_sign";
                            sign.AddClass(aRow.IsExpanded ? "open" : "closed");
                        }
                    }
                }
            }


            for (int i = 0; i < Ds.Info.FixedColCount; i++)
            {
                AlfaDataSetColInfo col = cols[i];
                if (!col.IsVisible)
                    continue;

                AlfaValue val = null;
                // A value that cannot be read does not stop rendering; the cell shows !error!
                // instead.
                try { val = aRow[col.ColIndex]; }
                catch { val = new AlfaStrValue("!error!"); }
                AlfaDataSetCellInfo cellData = AlfaPresentationDataSet.GetWebCellInfo
                    (Ds.Info, aRow, col);

                GenericControl td;
                // Read-only cells are rendered as values with sum and font styling; editable cells
                // take the next tab index and an id from GetEditableCellId, the same id
                // HandleSubmittedEvent uses to refocus a cell after an error.
                if (IsCellReadOnly(cellData))
                {
                    td = CreateValueCell(owner.App, tr, cellData, val, bInlineEdit);
                    bool isSumColumn = Ds.Info.SumCol >= 0 && col.ColIndex == Ds.Info.SumCol;
                    if (asRow || isSumColumn)
                        td.AddClass("ds_sum_cell");
                    SetCellFontStyle(td, cellData.FontStyle);
                }
                else
                {
                    cellData.TabIndex = tabIndex++;
                    cellData.ID = GetEditableCellId(PO, aRow.RowID, cellData.Col);
                    td = CreateEditableCell(tr, cellData, val, aRowIndex);
                }
                if (col.IsTreeColumn && !bInlineEdit)
                {
                    // The tree column indent is 4px plus 12px per level, on the right in
                    // right-to-left pages; e.g. level 2 gives 28px.
                    int padding = 4 + aRow.Level * 12;
                    td.Style["padding-" + (owner.IsRTL ? "right" : "left")] = padding.ToString() + "px";
                }
                td.AddClass("ds_fixedcol_cell");
                if (Ds.Info.ShowGrid)
                    td.AddClass("ds_grid");

                // The last fixed column becomes a th cell.
                if (i == Ds.Info.FixedColCount - 1)
                    td.TagName = "th";
            }

            if (aRow.HasChildren && !bBigTree)
            {
                // Children are written right after their parent, depth first.
                for (int i = 0; i < aRow.Rows.Count; i++)
                {
                    GenerateHeaderRow(table, aRow.Rows[i], i, cols);
                }
            }
        }

        /// <summary>
        /// Builds the scrolling content table, or with bFilteredEmpty a visible header-only table
        /// for the header strip. It creates one col and ColWidth per visible non-fixed column,
        /// decides saved widths, writes the header rows and the page's rows, then has each ColWidth
        /// emit its width or measurement marker.
        /// </summary>
        private void CreateContentTable(GenericControl aParent, UserColWidths aUserColWidths, bool bFilteredEmpty = false)
        {
            // colWidths is shared with GenerateContentRow, which indexes it by position; clearing
            // it here ties those positions to this table's columns.
            colWidths.Clear();
            GenericControl Tabel = aParent.CreateControl("table");
            if (bFilteredEmpty)
            {
                Tabel.ClassName = "ds_header_table";
            }
            else
            {
                Tabel.ClassName = "ds_content_table";
                Tabel.Style["visibility"] = "hidden";
            }
            Tabel.AddClass(AdjustHeightPresObjClassName);
            AlfaDataSetColInfoArray lstCols = Ds.Info.GetEndColumns();

            AlfaDataSetColInfoArray topLvlCols = new AlfaDataSetColInfoArray();
            int sumWidth = 0;

            if (bInlineEdit)
            {
                for (int i = Ds.Info.FixedColCount; i < lstCols.Count; i++)
                {
                    AlfaDataSetColInfo col = lstCols[i];
                    if (!col.IsVisible)
                        continue;
                    //сумарна ширина таблиці
                    sumWidth += col.Width;
                }
            }

            // Reset before the width decisions, so the flag reflects only the table built by this
            // call.
            useUserColumnsWidths = false;
            InplaceColumnFilterSet filters = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner, poDataSet);
            int independentColIndex = 0; // через те що заіморочка з приватними і суспільними даними, в результаті які мають поприти попадають не в ті колонки тому треба окрема логіка
            // This loop and GenerateContentRow skip exactly the same columns (hidden or without
            // ColIndex), which keeps colWidths positions and independentColIndex in step.
            for (int i = Ds.Info.FixedColCount; i < lstCols.Count; i++)
            {
                AlfaDataSetColInfo col = lstCols[i];
                if (!col.IsVisible || col.ColIndex == -1)
                    continue;

                GenericControl colCtrl = Tabel.CreateControl("col");
                ColWidth cw = new ColWidth(colCtrl, col);
                colWidths.Add(cw);

                string colName = Ds.Columns[col.ColIndex];

                int width = -1;
                // Filter-saved widths (Item2, consumed in column order) take precedence over saved
                // user widths; they are written as a style only on the header-only table, while
                // the content table gets them through ColWidth. Any width other than -1 turns off
                // measurement for that column.
                if (filters?.FilteredColWidths != null && filters.FilteredColWidths.Item2.Count > 0)
                {
                    width = filters.FilteredColWidths.Item2[independentColIndex++];
                    if (bFilteredEmpty)
                        colCtrl.Style["width"] = width.ToString(CultureInfo.InvariantCulture) + "px";
                }
                else if (aUserColWidths != null)
                    width = aUserColWidths.GetWidth(colName);
                if (width != -1)
                {
                    useUserColumnsWidths = true;
                    cw.DontMeasure = true;
                    cw.DataWidth = width;
                }
            }

            for (int i = Ds.Info.FixedColCount; i < lstCols.Count; i++)
            {
                if (!lstCols[i].IsVisible || lstCols[i].ColIndex == -1)
                    continue;

                // The top-level parents of the scrolling columns, in first-seen order, are the
                // roots passed to CreateHeaderRow, which here starts at level 0 with no number or
                // tree cells.
                AlfaDataSetColInfo topParent = lstCols[i].GetTopParent();
                if (topLvlCols.IndexOfObject(topParent) == -1)
                    topLvlCols.Add(topParent);
            }

            GenericControl tr = CreateHeaderRow(Tabel, topLvlCols, false, false, 0);

            // A header-only table gets no data rows and no width pass.
            if (!bFilteredEmpty)
            {
                if (Ds.IsTree && !bBigTree)
                {
                    for (int i = 0; i < Ds.Count; i++)
                        if (Ds[i].Level == 0)
                            GenerateContentRow(Tabel, Ds[i], i, lstCols);
                }
                else
                {
                    int pageNo = poDataSet.Pager.CurrentPage;
                    int fromP = pageNo * poDataSet.Pager.PageSize;
                    int toP = Math.Min(Ds.Count, fromP + poDataSet.Pager.PageSize);
                    if (poDataSet.Pager.PageCount == 1)
                    {
                        fromP = 0;
                        toP = Ds.Count;
                    }
                    for (int i = fromP; i < toP; i++)
                        GenerateContentRow(Tabel, Ds[i], i - fromP, lstCols);
                }

                //takiy logichnyi spsosib vsetanovlyuvat zasdtosuvannya maliuvnku zaderzhuietqsa do 
                //pereglyadu vsih strok i vyznachennya maksymalnoi dovzhyny
                if (colWidths.Count > 0)
                {
                    // The recalcwidths attribute is set on the control whenever at least one
                    // column is tracked.
                    Attributes["recalcwidths"] = "true";
                    for (int i = 0; i < colWidths.Count; i++)
                    {
                        ColWidth wd = colWidths[i];
                        wd.SetAttribute();
                    }
                }
            }
        }

        /// <summary>
        /// Writes one content row over the non-fixed columns (and, for non-big trees, its
        /// descendants) and, while doing so, records the longest text cell of each measured column
        /// in colWidths.
        /// </summary>
        private void GenerateContentRow(GenericControl table, AlfaDataSetRow aRow, int aRowIndex, AlfaDataSetColInfoArray cols)
        {
            GenericControl tr = table.CreateControl("tr");
            if (Ds.IsTree && !bBigTree)
                aRowIndex = aRow.RowID;

            if (bBigTree)
                tr.Style["height"] = defRowHeight.ToString() + "px";

            tr.Attributes["ir"] = aRowIndex.ToString(CultureInfo.InvariantCulture);
            tr.Attributes["rid"] = aRow.RowID.ToString(CultureInfo.InvariantCulture);
            GenericControl ParentDSDiv = table.Parent as GenericControl;
            tr.ClassName = "ds_row";
            if (!aRow.IsEnabled)
                tr.Style["opacity"] = "0.5";
            if (!aRow.Reference.IsEmpty)
            {
                tr.Attributes["alfaref"] = aRow.Reference.ToString();
                tr.Attributes["clsid"] = aRow.Reference.ClassId.ToString();
                if (aRow.Stereotype != -1)
                    tr.Attributes["strpid"] = aRow.Stereotype.ToString();
            }

            if (aRow.IsSelected)
            {
                tr.Attributes["selected"] = "true";
                tr.ClassName = "ds_row_sel";
            }

            if (!aRow.IsSelectable)
                tr.Attributes["nonsel"] = "true";

            // The sum-row check adds the page offset to aRowIndex to get the dataset index.
            bool asRow = Ds.Info.SumRow >= 0 && Ds.IsSumRow(aRowIndex +
                poDataSet.Pager.CurrentPage * poDataSet.Pager.PageSize);


            int independentColIndex = 0; // через те що заіморочка з приватними і суспільними даними, в результаті які мають поприти попадають не в ті колонки тому треба окрема логіка
            for (int i = Ds.Info.FixedColCount; i < cols.Count; i++)
            {
                AlfaDataSetColInfo col = cols[i];
                if (!col.IsVisible)
                    continue;

                int colIdx = col.ColIndex;
                if (colIdx == -1)
                    continue;

                AlfaDataSetCellInfo cellData = AlfaPresentationDataSet.GetWebCellInfo
                    (Ds.Info, aRow, col);
                AlfaValue val = null;
                try { val = aRow[colIdx]; }
                catch { val = new AlfaStrValue("!error!"); }
                GenericControl td;
                if (IsCellReadOnly(cellData))
                {
                    td = CreateValueCell(owner.App, tr, cellData, val, bInlineEdit);
                    bool isSumColumn = Ds.Info.SumCol >= 0 && col.ColIndex == Ds.Info.SumCol;
                    if (asRow || isSumColumn)
                        td.AddClass("ds_sum_cell");
                    SetCellFontStyle(td, cellData.FontStyle);
                    // Applied after the value cell is built, because it may remove the check-mark
                    // span from a true boolean cell.
                    SetBoolAsColor(td, Ds.Info, val);
                    // Measurement keeps, per column, the cell with the longest defined text or
                    // string value, counted in characters; e.g. values ab then abcde leave the
                    // second cell with DataWidth 5. DataWidth starts at -1, so the first non-empty
                    // value is taken first.
                    if ((val is AlfaTextValue || val is AlfaStrCValue) && val.Defined())
                    {
                        ColWidth cw = colWidths[independentColIndex];
                        if (!cw.DontMeasure)
                        {
                            string strVal = val.ToString();
                            if (!string.IsNullOrEmpty(strVal))
                            {
                                if (cw.DataWidth < strVal.Length)
                                {
                                    cw.Cell = td;
                                    cw.DataWidth = strVal.Length;
                                }
                            }
                        }
                    }
                }
                else
                {
                    cellData.TabIndex = tabIndex++;
                    // Editable cell ids come from MakeCellId here, the same helper
                    // HandleMasterPropertyValueChangedEvent uses for the combobox it refreshes.
                    cellData.ID = MakeCellId(PO, aRow, cellData);
                    td = CreateEditableCell(tr, cellData, val, aRowIndex);
                }

                if (Ds.Info.ShowGrid)
                    td.AddClass("ds_grid");

                if (Ds.IsTree && col.IsTreeColumn && !bInlineEdit)
                {
                    // The content indent is 4px plus 8px per level; e.g. level 2 gives 20px.
                    int padding = 4 + aRow.Level * 8;
                    td.Style["padding-" + (owner.IsRTL ? "right" : "left")] = padding.ToString() + "px";
                }

                // In inline edit each cell carries its dataset column index in icol.
                if (bInlineEdit)
                    td.Attributes["icol"] = col.ColIndex.ToString();
                independentColIndex++;
            }

            if (aRow.HasChildren && !bBigTree)
            {
                for (int i = 0; i < aRow.Rows.Count; i++)
                {
                    GenerateContentRow(table, aRow.Rows[i], i, cols);
                }
            }
        }

        /// <summary>
        /// Replaces the content of a true boolean cell with the configured colour when the dataset
        /// draws booleans as colours; false, undefined and non-boolean values are left as they are.
        /// </summary>
        public void SetBoolAsColor(GenericControl td, AlfaDataSetInfo anInfo, AlfaValue aVal)
        {
            if (anInfo.DrawBooleanAsColor)
            {
                if (aVal.Type == AlfaValueType.Boolean && aVal.Defined())
                {
                    if (((AlfaBoolValue)aVal).Datum)
                    {
                        td.Controls.Clear();
                        td.Style["background-color"] = ColorTranslator.ToHtml(anInfo.BooleanColor);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a read-only cell: turns the value into text by type, applies colours, alignment,
        /// truncation and the column subtype (icons, colour swatch, link or plain text) and returns
        /// the cell. Every return passes the finally block, so link-filter cells get their link
        /// markup whichever branch returned.
        /// </summary>
        public static GenericControl CreateValueCell(AlfaPresentationApp anApp, GenericControl tr, AlfaDataSetCellInfo aCellInfo, AlfaValue aVal, bool bEditDS, bool bAddTitleAttribute = false)
        {
            AlfaDataSetColSubType type = aCellInfo.SubType;
            GenericControl td = tr.CreateControl("td");
            td.AddClass("ds_td");
            bool customClient = false;
            try
            {
                // Empty colours add no inline style.
                if (!IsColorEmpty(aCellInfo.BgColor))
                    td.Style["background-color"] = ColorTranslator.ToHtml(aCellInfo.BgColor);
                if (!IsColorEmpty(aCellInfo.FgColor))
                    td.Style["color"] = ColorTranslator.ToHtml(aCellInfo.FgColor);

                string jmn = "";
                int restrict = -1;

                // An undefined value leaves the text empty, which the default subtype later
                // renders as a non-breaking space.
                if (aVal.Defined())
                {
                    switch (aVal.Type)
                    {
                        // Reals use ValueFormat when set, and a format that throws leaves the text
                        // empty; otherwise the value is rounded to two places and shown with N2 in
                        // the current culture, e.g. 1234.5 becomes 1,234.50 under en-US.
                        case AlfaValueType.Real:
                            // Use ValueFormat-information
                            if (aCellInfo.ValueFormat != "")
                            {
                                try
                                {
                                    jmn = ((AlfaRealValue)aVal).Datum.ToString(aCellInfo.ValueFormat);
                                }
                                catch { }
                            }
                            else
                            {
                                var roundedVal = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(((AlfaRealValue)aVal).Datum, 2);
                                jmn = roundedVal.ToString("N2");
                            }
                            // Reals and references are right-aligned through this class and skip
                            // the alignment switch below.
                            customClient = true;
                            td.AddClass("torlafen_tar");
                            break;
                        case AlfaValueType.Date:
                        case AlfaValueType.DateTime:
                        case AlfaValueType.Time:
                            // Dates, date-times and times use ValueFormat when given; otherwise
                            // the short date, the short date plus long time, or the short time of
                            // the current culture.
                            if (!string.IsNullOrEmpty(aCellInfo.ValueFormat))
                            {
                                var x =((AlfaDateTimeValue)aVal).Datum;
                                try
                                {
                                    jmn = x.ToString(aCellInfo.ValueFormat);
                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                if (aVal.Type == AlfaValueType.Date)
                                    jmn = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString();
                                if (aVal.Type == AlfaValueType.DateTime)
                                    jmn = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString()
                                            + " " + ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString();
                                if (aVal.Type == AlfaValueType.Time)
                                    jmn = ((AlfaDateTimeValue)aVal).Datum.ToShortTimeString();
                            }
                            break;
                        case AlfaValueType.Text:
                            td.Style["white-space"] = "nowrap";
                            jmn = aVal.ToTranslatedString();
                            // Text stays on one line; a column restricted in both width and height
                            // with EditColExclusive starts with a three-character limit, which a
                            // user setting may replace below.
                            if (aCellInfo.WidthRestriction > 0 && aCellInfo.HeightRestriction > 0 && aCellInfo.EditColExclusive)
                                restrict = 3;
                            break;
                        case AlfaValueType.Boolean:
                            bool bl = ((AlfaBoolValue)aVal).Datum;
                            // With no subtype, only true values get a check-mark span and false
                            // leaves the cell empty; when the model uses ARIA, the aria label
                            // states the value either way.
                            if (type == AlfaDataSetColSubType.None)
                            {
                                if (bl)
                                {
                                    GenericControl spanCtrl = td.CreateControl("span");
                                    spanCtrl.AddClass("ds_picwrap");
                                    spanCtrl.AddClass("ds_chbx");
                                }
                                if (anApp.ModelSource.UseAria)
                                {
                                    td.Attributes["aria-label"] = bl ? "True" : "False";
                                }
                            }
                            break;
                        case AlfaValueType.Reference:
                            jmn = aVal.ToString();
                            customClient = true;
                            td.AddClass("torlafen_tar");
                            break;
                        default:
                            jmn = aVal.ToTranslatedString();
                            break;
                    }
                }

                if (!customClient)
                {
                    switch (aCellInfo.Alignment)
                    {
                        case HorizontalAlignment.Left:
                            td.AddClass("torlafen_tal");
                            break;
                        case HorizontalAlignment.Center:
                            td.Style["text-align"] = "center";
                            break;
                        case HorizontalAlignment.Right:
                            td.AddClass("torlafen_tar");
                            // Right-aligned cells get 2px padding on the trailing side, which is
                            // the left side in right-to-left pages.
                            if (tr.Owner.IsRTL)
                                td.Style["padding-left"] = 2 + "px";
                            else
                                td.Style["padding-right"] = 2 + "px";
                            break;
                    }
                }
                // Cleaning comes before the title and length checks, so both work on the cleaned
                // text.
                jmn = StringExtensions.CleanInvalidXmlChars(jmn);
                if (bAddTitleAttribute)
                    td.Attributes["title"] = jmn;
                // A positive MaxTextLenDsCells in the user's settings replaces any limit set
                // above.
                AlfaUserSettings aus = anApp.ModelSource.User?.UserSettings;
                if (aus != null)
                {
                    if (aus.MaxTextLenDsCells > 0)
                        restrict = aus.MaxTextLenDsCells;
                }
                // Truncation only happens when it shortens the text: with limit 10, a 14-character
                // value becomes its first 10 characters plus ..., while a 13-character value is
                // kept whole. The full text then goes into the title.
                if (restrict > 0 && restrict + 3 < jmn.Length)
                {
                    td.Attributes["title"] = jmn;
                    jmn = jmn.Substring(0, restrict) + "...";
                }

                switch (type)
                {
                    case AlfaDataSetColSubType.Icon:
                    case AlfaDataSetColSubType.SysIcon:
                        {
                            // Existing children are removed before icon content is added.
                            td.Controls.Clear();
                            // Icon subtypes look the icon up by the cell text, and with no icon
                            // the text is shown plainly. The drawn height is capped by a positive
                            // HeightRestriction, e.g. a 32px icon with restriction 20 is drawn
                            // 20px high with its width unchanged.
                            DSIconInfo iconInfo1 = GetIconName(anApp.ModelSource, aCellInfo, jmn);
                            if (iconInfo1 == null || string.IsNullOrEmpty(iconInfo1.picName))
                            {
                                td.InnerText = jmn;
                                return td;
                            }
                            int height = (aCellInfo.HeightRestriction > 0 && iconInfo1.height > aCellInfo.HeightRestriction) ? aCellInfo.HeightRestriction : iconInfo1.height;
                            td.AddClass("ds_icon");
                            // Alignment defaults to center; left and right come from the
                            // PageDirectionSupport helpers for the row's owner, and !important is
                            // appended to the value.
                            string alg = System.Web.UI.WebControls.HorizontalAlign.Center.ToString().ToLower();
                            switch (aCellInfo.Alignment)
                            {
                                case HorizontalAlignment.Left:
                                    alg = PageDirectionSupport.LeftStyleProperty(tr.Owner);
                                    break;
                                case HorizontalAlignment.Center:
                                    alg = System.Web.UI.WebControls.HorizontalAlign.Center.ToString().ToLower();
                                    break;
                                case HorizontalAlignment.Right:
                                    alg = PageDirectionSupport.RightStyleProperty(tr.Owner);
                                    break;
                            }
                            td.Style["text-align"] = alg + " !important";
                            GenericControl imgCtrl1 = td.CreateControl("img");
                            imgCtrl1.ClassName = "ds_img";
                            imgCtrl1.Attributes["src"] = iconInfo1.picPath;
                            imgCtrl1.Style["width"] = iconInfo1.width.ToString() + "px";
                            imgCtrl1.Style["height"] = height.ToString() + "px";
                            if (iconInfo1.altText != "")
                                imgCtrl1.Attributes["alt"] = iconInfo1.altText;
                            return td;
                        }
                    // Icon first, then the text in a span when there is any.
                    case AlfaDataSetColSubType.IconText:
                    case AlfaDataSetColSubType.SysIconText:
                        {
                            td.Controls.Clear();

                            DSIconInfo iconInfo2 = GetIconName(anApp.ModelSource, aCellInfo, jmn);
                            if (iconInfo2 == null || string.IsNullOrEmpty(iconInfo2.picName))
                            {
                                td.InnerText = jmn;
                                return td;
                            }
                            td.AddClass("ds_icon");

                            int height = (aCellInfo.HeightRestriction > 0 && iconInfo2.height > aCellInfo.HeightRestriction) ? aCellInfo.HeightRestriction : iconInfo2.height;
                            GenericControl imgCtrl2 = td.CreateControl("img");
                            imgCtrl2.ClassName = "ds_img";
                            imgCtrl2.Attributes["src"] = iconInfo2.picPath;
                            imgCtrl2.Style["width"] = iconInfo2.width.ToString() + "px";
                            imgCtrl2.Style["height"] = height.ToString() + "px";
                            if (iconInfo2.altText != "")
                                imgCtrl2.Attributes["alt"] = iconInfo2.altText;
                            if (!string.IsNullOrEmpty(jmn))
                            {
                                GenericControl spanCtrl = td.CreateControl("span");
                                spanCtrl.ClassName = "ds_img_txt_r";
                                spanCtrl.InnerText = jmn;
                            }
                            return td;
                        }
                    // Text span first, then the icon.
                    case AlfaDataSetColSubType.TextIcon:
                    case AlfaDataSetColSubType.TextSysIcon:
                        {
                            td.Controls.Clear();

                            DSIconInfo iconInfo3 = GetIconName(anApp.ModelSource, aCellInfo, jmn);
                            if (iconInfo3 == null || string.IsNullOrEmpty(iconInfo3.picName))
                            {
                                td.InnerText = jmn;
                                return td;
                            }

                            td.AddClass("ds_icon");
                            if (!string.IsNullOrEmpty(jmn))
                            {
                                GenericControl spanCtrl = td.CreateControl("span");
                                spanCtrl.ClassName = "ds_img_txt_l";
                                spanCtrl.InnerText = jmn;
                            }
                            int height = (aCellInfo.HeightRestriction > 0 && iconInfo3.height > aCellInfo.HeightRestriction) ? aCellInfo.HeightRestriction : iconInfo3.height;
                            GenericControl imgCtrl3 = td.CreateControl("img");
                            imgCtrl3.ClassName = "ds_img";
                            imgCtrl3.Attributes["src"] = iconInfo3.picPath;
                            imgCtrl3.Style["width"] = iconInfo3.width.ToString() + "px";
                            imgCtrl3.Style["height"] = height.ToString() + "px";
                            if (iconInfo3.altText != "")
                                imgCtrl3.Attributes["alt"] = iconInfo3.altText;
                            return td;
                        }
                    case AlfaDataSetColSubType.Color:
                        // The text is parsed as an HTML colour and a parse error is ignored; only
                        // a result other than Color.Empty sets the background, and the text itself
                        // is not shown.
                        Color color = Color.Empty;
                        try
                        {
                            color = ColorTranslator.FromHtml(jmn);
                        }
                        catch { }
                        if (color != Color.Empty)
                            td.Style["background-color"] = jmn;
                        return td;
                    default:
                        // Boolean cells are finished here, keeping any check-mark span added
                        // earlier.
                        if (aVal.Type == AlfaValueType.Boolean)
                            return td;
                        if (string.IsNullOrEmpty(jmn))
                        {
                            td.InnerHtml = "&nbsp;";
                            return td;
                        }
                        if (type == AlfaDataSetColSubType.WriteOnlySmall && aVal.Type == AlfaValueType.RefImage)
                        {
                            AlfaReference aRef = ((AlfaRefImageValue)aVal).Datum.Reference;
                        }
                        if (type == AlfaDataSetColSubType.Url)
                        {
                            return td;
                        }
                        // With a height limit the text is cut to what fits: the box is
                        // WidthRestriction wide (or the text's own single-line width when none is
                        // set) and HeightRestriction high, and the first chFrom characters are
                        // kept when chFrom is shorter than the text. A font created here from the
                        // scheme is disposed afterwards; a cell's own font is not.
                        if (aCellInfo.HeightRestriction > 0)
                        {
                            Font fontToUse = aCellInfo.Font;
                            bool disposeFont = false;
                            if (fontToUse == null)
                            {
                                fontToUse = anApp.ModelSource.GuiScheme.DSFont.CreateFont(GraphicsUnit.Pixel);
                                disposeFont = true;
                            }

                            try
                            {
                                using (TextMeasuring tm = new TextMeasuring())
                                {
                                    float wid = aCellInfo.WidthRestriction;
                                    if (wid <= 0)
                                    {
                                        wid = tm.MeasureStringSize(jmn, fontToUse).Width;
                                    }
                                    SizeF size = new SizeF(wid, aCellInfo.HeightRestriction);
                                    tm.MeasureStringWithGraphics(jmn, fontToUse, size,
                                        new System.Drawing.StringFormat()
                                        {
                                            FormatFlags = System.Drawing.StringFormatFlags.LineLimit
                                        }, out var chFrom, out var chTo);
                                    if (chFrom < jmn.Length)
                                    {
                                        jmn = jmn.Substring(0, chFrom);
                                    }
                                }
                            }
                            finally
                            {
                                if (disposeFont)
                                    fontToUse.Dispose();
                            }
                        }

                        // Encoded first, so the line breaks inserted next are the only markup in
                        // the cell text.
                        jmn = WebUtility.HtmlEncode(jmn);

                        jmn = Utils.ReplaceNewLinesWithHtmlBreaks(jmn);
                        // String, URL and text values without a link filter become an external
                        // link when they hold an absolute http or https address; otherwise
                        // rendering goes on below.
                        if (aVal.Defined() && aCellInfo.LinkFilter == null &&
                            (aVal.Type == AlfaValueType.String || aVal.Type == AlfaValueType.Url ||
                              aVal.Type == AlfaValueType.Text)) // StyledText is also allowed
                        {
                            if (CreateExternalLinkCell(td, aVal))
                            {
                                return td;
                            }
                        }

                        // Render StyledText-style with different stylings
                        if (aVal.Type == AlfaValueType.Text)
                        {
                            // Text values go into a ds_txt div, capped at 700px wide outside edit
                            // mode.
                            GenericControl div = td.CreateControl("div");
                            div.ClassName = "ds_txt";
                            if (!bEditDS)
                                div.Style["max-width"] = "700px";
                            div.InnerHtml = jmn;
                        }
                        else
                        {
                            td.InnerHtml = jmn;
                        }
                        return td;
                }
            }
            finally
            {
                // Runs on every exit, including the early icon, colour and boolean returns.
                if (aCellInfo.LinkFilter != null || aCellInfo.MakeRefValueFilter != null)
                    CreateLinkCell(td, aCellInfo);
            }
        }

        /// <summary>
        /// Appends an anchor to td and returns true only when the value yields an absolute http or
        /// https address; every other case returns false, and an exception is logged and also
        /// returns false.
        /// </summary>
        public static bool CreateExternalLinkCell(GenericControl td, AlfaValue aVal)
        {
            bool ret = false;
            try
            {
                string text = "";
                string link = "";
                if (aVal == null || !aVal.Defined())
                    return ret;
                // Strings and text use the value as both link and text; URL values take the name
                // as text and fall back to the link when the name is empty.
                if (aVal.Type == AlfaValueType.String)
                {
                    AlfaStrValue v = (AlfaStrValue)aVal;
                    text = v.Datum;
                    link = v.Datum;
                }
                else if (aVal.Type == AlfaValueType.Text)
                {
                    AlfaTextValue v = (AlfaTextValue)aVal;
                    text = v.Datum;
                    link = v.Datum;
                    if (string.IsNullOrEmpty(text))
                        text = link;
                }
                else if (aVal.Type == AlfaValueType.Url)
                {
                    AlfaUrlValue v = (AlfaUrlValue)aVal;
                    AlfaUri uri = v.Datum;
                    text = uri.Name;
                    link = uri.Link;
                    // The query after ? is path-encoded, e.g. a link ending p?q r ends p?q%20r.
                    if (link.Contains('?'))
                    {
                        var splitted = link.Split('?');
                        link = splitted[0] + "?" + HttpUtility.UrlPathEncode(splitted[1]);
                    }
                    if (string.IsNullOrEmpty(text))
                        text = link;
                }
                else
                    return ret;

                link = link.Trim();

                if (link.IndexOf("www.") == 0)
                {
                    link = "http://" + link;
                }

                if (link.IndexOf("http://") != 0 && link.IndexOf("https://") != 0)
                {
                    return ret;
                }

                if (!Uri.IsWellFormedUriString(link, UriKind.Absolute))
                    return ret;

                GenericControl a = td.CreateControl("a");
                // The anchor takes td's current TabIndex and bumps it, and opens in a new tab
                // without opener or referrer.
                a.Attributes["tabindex"] = (td.TabIndex++).ToString();
                a.Attributes["href"] = link;
                a.Attributes["target"] = "_blank";
                a.Attributes["rel"] = "noopener noreferrer";
                a.ClassName = "ext_link_ds";
                a.InnerText = StringExtensions.CleanInvalidXmlChars(text);
                ret = true;
            }
            catch (Exception e)
            {
                LogHelper.WriteDebug(LogSubjects.Presentation, e.Message, e, false);
            }
            return ret;
        }

        /// <summary>
        /// Marks a cell as a navigation link and sets its tooltip: the translated legend text if
        /// given, else a translated hint chosen by target view type, with other types leaving an
        /// empty title; a reference-value filter gets the object-view hint. Nothing happens without
        /// either filter.
        /// </summary>
        public static void CreateLinkCell(GenericControl td, AlfaDataSetCellInfo aCellInfo)
        {
            if (aCellInfo.LinkFilter != null || aCellInfo.MakeRefValueFilter != null)
            {
                td.AddClass("ds_cell_link");
                td.Attributes["col"] = aCellInfo.Col.ToString();
                string title = "";
                if (aCellInfo.LinkFilter != null)
                {
                    if (!string.IsNullOrEmpty(aCellInfo.LinkFilter.LegendText))
                        title = Tr.TranslateMM(aCellInfo.LinkFilter.LegendText);
                    else
                    {
                        switch (aCellInfo.LinkFilter.LinkType)
                        {
                            case AlfaViewType.ObjectView:
                                title = Tr.Translate("Single-click to navigate to object view...");
                                break;
                            case AlfaViewType.avtDataSet:
                                title = Tr.Translate("Single-click to navigate to view...");
                                break;
                            case AlfaViewType.Report:
                                title = Tr.Translate("Single-click to navigate to report...");
                                break;
                            case AlfaViewType.ObjectCard:
                                title = Tr.Translate("Single-click to show editor...");
                                break;
                            case AlfaViewType.Wizard:
                                title = Tr.Translate("Single-click to show wizard...");
                                break;
                        }
                    }
                }
                else if (aCellInfo.MakeRefValueFilter != null)
                {
                    title = Tr.Translate("Single-click to navigate to object view...");
                }
                td.Attributes["title"] = title;
            }
        }

        /// <summary>
        /// Maps the bold, italic and underline flags to CSS classes; several may apply together.
        /// </summary>
        public static void SetCellFontStyle(GenericControl aCell, DsInfoBase.FontStyleInfo fontStyle)
        {
            if (fontStyle.Bold)
                aCell.AddClass("ds_cell_bold");
            if (fontStyle.Italic)
                aCell.AddClass("ds_cell_italic");
            if (fontStyle.Underline)
                aCell.AddClass("ds_cell_underline");
        }

        /// <summary>
        /// Id of an editable cell, e.g. presentation object P1, row 3 and column 5 give
        /// P1_Cell_3_5; invariant digits keep it the same in every culture.
        /// </summary>
        public static string GetEditableCellId(AlfaPresentationObject aPo, int iRow, int iCol)
        {
            return aPo.Id + "_Cell_" + iRow.ToString(CultureInfo.InvariantCulture) + "_" + iCol.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Handles expand, collapse and expand-to-level from the client. The argument is a number:
        /// an on-page row index for flat sets and big trees, a RowID for other trees, or the target
        /// level. Big trees are re-rendered here and scrolled back to the row that was on top. The
        /// event type is set to None once handled; any exception, such as a non-numeric argument,
        /// is swallowed and leaves the event unchanged.
        /// </summary>
        public void HandleTreeEvent(PresentationEvent ev)
        {
            int el = -1;
            try
            {
                el = int.Parse((string)ev.Arg);
                int topRow = 0;
                switch (ev.Type)
                {
                    case PresentationEventType.DS_ExpandRow:
                    case PresentationEventType.DS_CollapseRow:
                        {
                            int row = -1;
                            // Flat sets and big trees turn the on-page index into a dataset index,
                            // e.g. on-page 7 of page 2 with size 50 is row 107; other trees search
                            // the rows for the matching RowID.
                            if (!Ds.IsTree || bBigTree)
                                row = poDataSet.Pager.CurrentPage * poDataSet.Pager.PageSize + el;
                            else
                            {
                                for (int i = 0; i < Ds.Count; i++)
                                {
                                    if (Ds.Rows[i].RowID == el)
                                    {
                                        row = i;
                                        break;
                                    }
                                }
                            }

                            // An unknown row ends handling without marking the event as handled.
                            if (row < 0)
                                return;

                            if (ev.Type == PresentationEventType.DS_ExpandRow)
                                Ds.ExpandRow(row);
                            else
                                Ds.CollapseRow(row);
                            if (bBigTree)
                            {
                                // Big trees read the client's top_row and recompute the page
                                // count, since the number of rows changed; e.g. 101 rows at 50 per
                                // page give 3 pages.
                                string s = ev.XmlAttributes["top_row"];
                                topRow = int.Parse(s);
                                poDataSet.Pager.PageCount = (int)Math.Ceiling(Ds.Count * 1f /
                                    poDataSet.Pager.PageSize * 1f);
                            }

                            break;
                        }

                    case PresentationEventType.DS_ExpandRowsToLevel:
                        {
                            if (bBigTree)
                            {
                                // Here top_row is on-page, so it is made absolute and its row
                                // remembered before the tree level changes the row list; setting
                                // the level also clears the selection and saves the runtime
                                // settings.
                                string s = ev.XmlAttributes["top_row"];
                                topRow = poDataSet.Pager.CurrentPage * poDataSet.Pager.PageSize +
                                    int.Parse(s);
                                var curr = Ds[topRow];
                                poDataSet.SetDataSetTreeLevel(el);
                                poDataSet.ClearSelect();
                                poDataSet.SaveRunTimeSettings();
                                poDataSet.Pager.PageCount = (int)Math.Ceiling(Ds.Count * 1f /
                                    poDataSet.Pager.PageSize * 1f);
                                // After the change the remembered row, or its nearest ancestor
                                // still in the list, is looked up; the pager moves to its page and
                                // topRow becomes its on-page index again. If none is found, topRow
                                // keeps the earlier absolute index.
                                while (curr != null)
                                {
                                    topRow = Ds.Rows.IndexOf(curr);
                                    if (topRow >= 0)
                                    {
                                        poDataSet.SetCurrentPageByRowNuber(topRow);
                                        topRow -= poDataSet.Pager.CurrentPage * poDataSet.Pager.PageSize;
                                        break;
                                    }

                                    curr = curr.Parent as AlfaDataSetRow;
                                }
                            }
                            else
                            {
                                poDataSet.SetDataSetTreeLevel(el);
                            }
                            break;
                        }
                }
                // Big trees are re-rendered in place: content rebuilt, reload flagged, the
                // element's inner HTML replaced, then a script scrolls the client grid to topRow.
                if (bBigTree)
                {
                    bPOTool = true;
                    CreateContent();

                    Attributes["reload"] = "1";
                    ContentObject JSobj = Owner.AddContentObject(ID, this, "", HtmlInsertType.InnerHtml);
                    JSobj.HtmlSourceType = HtmlSourceType.InnerHtml;

                    string scrcode = (poDataSet).Id;
                    string jScript = string.Format("{0}.ScrollToRow('{1}');", scrcode, topRow);
                    owner.AddContentObject("", null, jScript);
                }
                // Marks the event as handled.
                ev.Type = PresentationEventType.None;

                // The cockpit container height is adjusted after every handled event, big tree or
                // not.
                POControl.AddAdjustCockpitContainerHeightToContentScript(owner, this.poDataSet);
            }
            catch
            {
            }
        }

        /// <summary>
        /// After a sort, ev.Result holds the sorted column index and the script refocuses its
        /// header cell, whose id CreateHeaderRow set for sortable columns; a non-numeric result
        /// throws.
        /// </summary>
        public override string GetAfterHandleSortEventScript(PresentationEvent ev)
        {
            int col = int.Parse(ev.Result);
            string s = "ViewUtil.SetFocusControlById('" + GetColHeaderCellId(poDataSet.Id, col) + "');";
            return s;
        }

        /// <summary>
        /// Handles a submit of edited cells. The presentation object receives the visual state and
        /// a Submit action; if it refuses, an error message is shown and, when cell updates exist,
        /// focus returns to the first updated cell on close. On success the grid is rebuilt,
        /// replacing the sender's outer HTML, and its visual state restored.
        /// </summary>
        public static void HandleSubmittedEvent(IContentProvider anOwner, AlfaPresentationDataSet aPO, PresentationEvent anEvent)
        {
            AlfaActionInfo ai = new AlfaActionInfo("Submit", ButtonOperation.Submit);
            aPO.PreprocessVisualState(anEvent, ai);
            if (!aPO.OnMasterPropertyValueChanged(ai))
            {
                if (aPO.ErrorState != null && aPO.ErrorState.IsError)
                {
                    anEvent.Type = PresentationEventType.Message_Show;
                    anEvent.EventMessage = new EventMessage(aPO.ErrorState.Message, MessageType.Error, MessageBoxButtons.OK);
                    if (aPO.LatestUpdateInfo != null && aPO.LatestUpdateInfo.Count > 0)
                    {
                        CellUpdateInfo updateInfo = aPO.LatestUpdateInfo.ElementAt(0);
                        // Both attributes address the editable cell id built by GetEditableCellId
                        // from the update's RowID and column, matching the id the cell got when
                        // rendered.
                        anEvent.XmlAttributes["msg_form_close_focus"] = GetEditableCellId(aPO, updateInfo.Row.RowID, updateInfo.CellInfo.Col);
                        anEvent.XmlAttributes["msg_form_close_script"] = Edit.GetDefaultVarName(GetEditableCellId(aPO, updateInfo.Row.RowID, updateInfo.CellInfo.Col)) + ".SetForLostFocusChange()";
                    }
                }
                return;
            }
            // Rescanning comes before the rebuild, so the new control is built from the rescanned
            // object.
            if (ai.RescanAfterExecution)
                aPO.RescanObject();
            DataSetControlBase ctrl = CreateDataset(anOwner, aPO);
            ctrl.CreateContent();
            ContentObject insObj = anOwner.AddContentObject(anEvent.SenderId, ctrl, null);
            insObj.HtmlInsertType = HtmlInsertType.OuterHtml;
            ctrl.RestoreVisualState(ai);
            // A message returned with an enabled action is still shown in an error message box.
            if (ai.EnableAction && QuanoLix.Utilities.StringExtensions.HasContent(ai.Message))
            {
                anEvent.Type = PresentationEventType.Message_Show;
                anEvent.EventMessage = new EventMessage(ai.Message, MessageType.Error, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Applies one changed cell value sent from the client, notifies the presentation object
        /// and, for each returned range update, rebuilds the choice list of the affected combobox.
        /// Each early return leaves the page unchanged: no XML, no data, no CtrlVal element, no
        /// change, a refused notification or no update info.
        /// </summary>
        public static void HandleMasterPropertyValueChangedEvent(IContentProvider anOwner, AlfaPresentationDataSet aPO, PresentationEvent anEvent)
        {
            XmlDocument data = anEvent.XmlDocument;
            if (data == null)
                return;
            AlfaDataSet ds = (aPO).DataSet;
            if (AlfaDataSet.IsNullOrEmpty(ds) || ds.Info == null)
                return;
            XmlNodeList vals = data.GetElementsByTagName("CtrlVal");
            if (vals.Count == 0)
                return;
            // Only the first CtrlVal element is used.
            XmlElement cellNode = vals[0] as XmlElement;
            if (cellNode == null)
                return;
            CellUpdateInfo cui = aPO.GetCellUpdateInfo(cellNode);
            if (cui == null || !cui.IsChanged)
                return;
            cui.Apply();
            AlfaActionInfo ai = new AlfaActionInfo(string.Empty, ButtonOperation.DataGridMasterPropertyValueChanged);
            ai.Row = cui.Row.RowID;
            ai.Column = cui.CellInfo.Col;
            ai.Argument = cui.NewValue;
            if (!aPO.OnMasterPropertyValueChanged(ai))
                return;
            AlfaDataSetUpdateInfo dsui = ai.Tag as AlfaDataSetUpdateInfo;
            if (dsui == null)
                return;
            // Only cell range updates for existing rows that have a dataset range are turned into
            // combobox refreshes. Radio-button choices are skipped.
            AlfaDataSetUpdateInfo.UpdateElement[] lst = dsui.Updates.Where(u => u.Operation == AlfaDataSetUpdateInfo.UpdateOperation.UpdateCellValuesRange).ToArray();
            foreach (AlfaDataSetUpdateInfo.UpdateElement u in lst)
            {
                // Each update is checked on its own: an out-of-range column, a row not found by
                // RowID, or update data that is not a dataset skips just that update.
                if (u.ColIndex >= ds.Columns.Count)
                    continue;
                AlfaDataSetRow row = ds.FindRowByRowID(u.RowId);
                if (row == null)
                {
                    continue;
                }
                AlfaDataSet cmbRange = u.UpdateData as AlfaDataSet;
                if (cmbRange == null)
                {
                    continue;
                }
                AlfaDataSetCellInfo cinf = row.GetCellInfo(u.ColIndex);
                if (cinf == null || cinf.ChoicePresentationStyle == InplaceEditChoicePresentationStyle.RadioButtons)
                {
                    continue;
                }
                // The new range is stored on the cell info before the combobox items are built.
                cinf.Range = cmbRange;

                ValuePairArray range = new ValuePairArray();
                List<int> selected = new List<int>();
                for (int i = 0; i < cmbRange.Count; i++)
                {
                    AlfaDataSetRow r = cmbRange[i];
                    bool csel = r.IsSelected;
                    // Choices come from the range's first column: an image-reference value shows
                    // its image text and uses the reference's SQL string as value, anything else
                    // shows its translated text and uses its plain text. Selected range rows set
                    // both the item flag and the index list.
                    AlfaValue av = r[0];
                    string text;
                    string value;
                    if (av.Type == AlfaValueType.RefImage && av.Defined())
                    {
                        AlfaRefImage img = ((AlfaRefImageValue)av).Datum;
                        text = img.Image;
                        value = img.Reference.ToSqlString();
                    }
                    else
                    {
                        text = av.ToTranslatedString();
                        value = av.ToString();
                    }
                    range.Add(new ValuePair(text, value) { Selected = csel });
                    if (csel)
                        selected.Add(i);
                }

                AlfaValue curVal = row[u.ColIndex];
                // The cell's current value is set from the selected indexes, as several values
                // when the style is a fixed multiselect list.
                AlfaPresentationDataSet.SetValueFromRange(curVal, cmbRange, selected,
                    cinf.ChoicePresentationStyle == InplaceEditChoicePresentationStyle.MultiselectFixedList);

                // The combobox id is the editable cell id from MakeCellId, the same id
                // GenerateContentRow gave that cell.
                Combobox csm = new Combobox(anOwner);
                csm.ID = DataSetControlBase.MakeCellId(aPO, row, cinf);
                csm.Items = range;
                csm.AddUpdateScript();
            }
        }

        /// <summary>
        /// Header cell id, e.g. P1 and column 4 give P1_td_4.
        /// </summary>
        public static string GetColHeaderCellId(string presId, int aColIndex)
        {
            return presId + "_td_" + aColIndex.ToString();
        }

        /// <summary>
        /// No script follows a page change for this control.
        /// </summary>
        public override string GetAfterPageChangedScript(PresentationEvent ev, bool bPageChanged)
        {
            return "";
        }

        /// <summary>
        /// Restores client state after the base class does; it needs both an action info and an
        /// owner, and uses this control's JS variable name.
        /// </summary>
        public override void RestoreVisualState(AlfaActionInfo anActionInfo)
        {
            base.RestoreVisualState(anActionInfo);
            if (anActionInfo == null || owner == null)
                return;
            RestoreVisualState(owner, anActionInfo, varName);
        }

        public static void RestoreVisualState(IContentProvider anOwner, AlfaActionInfo anActionInfo, string aDsJsVarName)
        {
            // The saved state is the VisualState local variable of the action.
            string rawState = anActionInfo.LocalVars["VisualState"];
            RestoreVisualState(anOwner, rawState, aDsJsVarName);
        }

        public static void RestoreVisualState(IContentProvider anOwner, string aSavedState, string aDsJsVarName)
        {
            // Emits a RestoreVisualState call on the grid variable with the state
            // JavaScript-string-encoded, so quotes or line breaks in it cannot end the string
            // literal; an empty or null state emits nothing.
            if (!QuanoLix.Utilities.StringExtensions.IsEmptyOrNull(aSavedState))
            {
                string sc = aDsJsVarName + ".RestoreVisualState(\"" + HttpUtility.JavaScriptStringEncode(aSavedState) + "\");" + Environment.NewLine;
                anOwner.AddContentObject(string.Empty, null, sc);
            }
        }

        /// <summary>
        /// Dispatches column-header filter commands from pageable dataset-based senders; other
        /// senders are ignored. The cmd attribute must name a ClienCommand value, since Enum.Parse
        /// throws otherwise; ShowFilter and ClearAll are handled directly and every other command
        /// counts as a filter change.
        /// </summary>
        public static void ColHeaderInplaceFilterCommand(IContentProvider anOwner, PresentationEvent ev)
        {
            if (ev.Sender != null && ev.Sender is PageableDataSetBasedPO)
            {
                ClienCommand cmd = (ClienCommand)Enum.Parse(typeof(ClienCommand), ev.XmlAttributes["cmd"]);
                switch (cmd)
                {
                    case ClienCommand.ShowFilter:
                        ShowColHeadInplaceFilter(anOwner, ev);
                        break;
                    case ClienCommand.ClearAll:
                        ColHeadInplaceFilterClearAll(anOwner, ev);
                        break;
                    default:
                        ColHeadInplaceFilterChanged(anOwner, ev);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the filter popup for the column named in the event and appends it to the mainbody
        /// element as a new item.
        /// </summary>
        public static void ShowColHeadInplaceFilter(IContentProvider anOwner, PresentationEvent ev)
        {
            PageableDataSetBasedPO pdsb = ev.Sender as PageableDataSetBasedPO;
            InplaceColumnFilter filter = DatasetInplaceFilterControl.GetColFilterFromColHeadInplaceFilterEvent(anOwner, pdsb, ev);
            DatasetInplaceFilterControl content = new DatasetInplaceFilterControl(anOwner, pdsb, filter);
            content.CreateContent();
            ContentObject o = anOwner.AddContentObject("mainbody", content, "");
            o.HtmlInsertType = HtmlInsertType.AddItem;
            o.HtmlSourceType = HtmlSourceType.OuterHtml;
        }

        /// <summary>
        /// Updates the column's filter from the event, clears the selection because the filtered
        /// rows change, and rebuilds the control.
        /// </summary>
        public static void ColHeadInplaceFilterChanged(IContentProvider anOwner, PresentationEvent ev)
        {
            PageableDataSetBasedPO pdsb = ev.Sender as PageableDataSetBasedPO;
            InplaceColumnFilter filter = DatasetInplaceFilterControl.GetColFilterFromColHeadInplaceFilterEvent(anOwner, pdsb, ev);

            DatasetInplaceFilterControl.UpdateFromEvent(anOwner, filter, ev);

            pdsb.ClearSelect();

            UpdateControl(anOwner, pdsb, ev);
        }

        /// <summary>
        /// Clears every filter, then rebuilds the control; UpdateControl still reads the col
        /// attribute, so a clear-all event needs one too.
        /// </summary>
        public static void ColHeadInplaceFilterClearAll(IContentProvider anOwner, PresentationEvent ev)
        {
            PageableDataSetBasedPO pdsb = ev.Sender as PageableDataSetBasedPO;
            DatasetInplaceFilterControl.ClearAllFilters(anOwner, ev);
            UpdateControl(anOwner, pdsb, ev);
        }

        /// <summary>
        /// Rebuilds a dataset grid or a cards view and replaces the inner HTML of its element,
        /// disposing the old root; then refreshes the toolbar enablers and, for datasets, calls
        /// AdjustDsLeftScroll on the client object named for the event column's filter.
        /// </summary>
        public static void UpdateControl(IContentProvider anOwner, PageableDataSetBasedPO presDsBased, PresentationEvent ev)
        {
            POControl posp = null;
            switch (presDsBased)
            {
                case AlfaPresentationDataSet aps:
                    posp = CreateDataset(anOwner, aps);
                    break;
                case AlfaPresentationCardsView ps:
                    posp = new CardsViewControl(anOwner, ps);
                    break;
            }

            posp.CreateContent();
            ContentObject o = anOwner.AddContentObject(posp.ID, posp, "", HtmlInsertType.InnerHtml);
            o.HtmlSourceType = HtmlSourceType.InnerHtml;
            o.DisposeRoot = true;

            if (presDsBased.HasToolBar)
            {
                string script = POToolBar.GetEnablerScript(anOwner, presDsBased);
                anOwner.AddContentObject("", null, script);
            }

            // The col attribute must be a number, since int.Parse throws otherwise.
            int col = int.Parse(ev.XmlAttributes["col"]);
            string jsVarname = DatasetInplaceFilterControl.GetJSVarName(presDsBased, col);

            if (presDsBased is AlfaPresentationDataSet)
            {
                string script = jsVarname + ".AdjustDsLeftScroll()";
                anOwner.AddContentObject("", null, script);
            }
        }

        /// <summary>
        /// Ties one col element to its column and decides how its width reaches the client: a fixed
        /// width when a saved width exists (DontMeasure), otherwise a class on the widest text cell
        /// that the col points to.
        /// </summary>
        internal class ColWidth
        {
            private GenericControl col = null;
            private AlfaDataSetColInfo colInfo = null;
            private GenericControl cell = null;
            private bool bDontMeasure = false;
            /// <summary>
            /// Width in pixels when a saved width was given, otherwise the longest measured text
            /// length in characters; -1 means nothing is known yet.
            /// </summary>
            private int dataWidth = -1;

            internal ColWidth(GenericControl aCol, AlfaDataSetColInfo aColInfo)
            {
                col = aCol;
                colInfo = aColInfo;
            }

            public AlfaDataSetColInfo ColInfo
            {
                get
                {
                    return colInfo;
                }
            }

            public GenericControl Cell
            {
                get { return cell; }
                set
                {
                    cell = value;
                }
            }

            public bool DontMeasure
            {
                get { return bDontMeasure; }
                set
                {
                    bDontMeasure = value;
                }
            }

            internal int DataWidth
            {
                get { return dataWidth; }
                set { dataWidth = value; }
            }

            /// <summary>
            /// Measured columns mark their widest cell with dscfrule_ plus the column index and
            /// store the same class in the col's lc attribute, e.g. dscfrule_7; a measured column
            /// with no recorded cell gets nothing. Saved-width columns get a width attribute in
            /// pixels.
            /// </summary>
            internal void SetAttribute()
            {
                if (!bDontMeasure)
                {
                    if (cell != null)
                    {
                        string clas = "dscfrule_" + colInfo.ColIndex.ToString(CultureInfo.InvariantCulture);
                        cell.AddClass(clas);
                        col.Attributes["lc"] = clas;
                    }
                }
                else
                {
                    col.Attributes["width"] = dataWidth.ToString(CultureInfo.InvariantCulture) + "px";
                }
            }
        }

        /// <summary>
        /// List of ColWidth entries kept in column order.
        /// </summary>
        internal class ColWidthArray : List<ColWidth>
        {
            internal ColWidthArray(int aCapacity = 0)
                : base(aCapacity)
            { }

            /// <summary>
            /// Finds the entry for a column info by reference with a linear scan, first match wins;
            /// returns null when absent.
            /// </summary>
            internal ColWidth GetByColInfo(AlfaDataSetColInfo aColInfo)
            {
                ColWidth ret = null;
                for (int i = 0; i < this.Count; i++)
                {
                    ColWidth csw = this[i];
                    if (csw.ColInfo == aColInfo)
                    {
                        ret = csw;
                        break;
                    }
                }
                return ret;
            }
        }
    }
}
