/*
 * Renders a dataset as an HTML table with ARIA grid roles, plus the client script that drives it.
 * The constructor records whether the dataset is a tree in bTree. CreateLayout builds a header row
 * and then data rows: in tree mode it renders root rows, and GenerateDataRow recurses into their
 * children; otherwise it renders the current page's slice. AddEmbededScripts emits the script that
 * constructs the client-side object under varName. GetAfterPageChangedScript and
 * GetAfterHandleSortEventScript return script to run after paging and sort events. The tabIndex
 * counter is advanced as the layout is built, so later focusable elements get later indices.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Globalization;
using System.Threading;
using System.Web;

namespace TelbeVo
{
    public class   AriaDataset : DataSetControlBase
    {
        /// <summary>
        /// Set only in the constructor. It switches on tree markup in the layout and makes
        /// GenerateDataRow use RowID as the row index.
        /// </summary>
        bool bTree=false;
        public AriaDataset(IContentProvider anOwner,AlfaPresentationDataSet anObj) : base(anOwner,anObj)
        {
            if (Ds != null && Ds.IsTree)
            {
                bTree = true;
                // For IE the is_tree attribute is dropped. CreateLayout, the header row and
                // GenerateDataRow also skip level cells and level, expanded and aria position
                // attributes when IsIE is true.
                if (owner.IsIE)
                    Attributes.Remove("is_tree");
            }
        }
        protected override void  AddEmbededScripts()
        {
 	        // A null or empty dataset emits no script, which matches CreateLayout rendering only
 	        // the no-data control in that case.
 	        if (!(AlfaDataSet.IsNullOrEmpty(Ds)))
            {
                // The thread culture is switched to invariant while the script is formatted, so
                // numbers render the same in every locale. The finally block restores the saved
                // culture even if formatting or translation throws.
                curCulture = Thread.CurrentThread.CurrentCulture.Clone() as CultureInfo;
                try
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    // {0} appears twice, once as the variable being assigned and once as its
                    // quoted name. Booleans go through ToString().ToLower() to become the JS
                    // literals true and false, for example "ds1 = new AriaDataset("ds1", ...,
                    // true, 0, false);".
                    string s1 = String.Format("{0} = new AriaDataset(\"{0}\", \"{1}\", \"{2}\", {3}, {4}, {5});",
                          varName, poDataSet.Id, ID, bCommitSelection.ToString().ToLower(), owner.PresentationManager.ModalLevel, bActiveDS.ToString().ToLower());
                    // Translated labels land inside single-quoted JS strings, so each is passed
                    // through JavaScriptStringEncode.
                    s1 = s1 + varName + ".colHeaderName = '" + HttpUtility.JavaScriptStringEncode(Tr.Translate("Column header text:")) + "';";
                    s1 = s1 + varName + ".rowHeaderName = '" + HttpUtility.JavaScriptStringEncode(Tr.Translate("Row header text:")) + "';";
                    s1 = s1 + varName + ".checkboxCtrlName = '" + HttpUtility.JavaScriptStringEncode(Tr.Translate("Checkbox")) + "';";
                    s1 += controlPager.AddKeyboardPagingSupportScript();
                    owner.AddContentObject("", null, s1);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = curCulture;
                }
            }
        }
        /// <summary>
        /// When the page did not change, only ignoreKey is reset. When it did change, one of four
        /// event types yields an AfterNextPage or AfterPrevPage call with the position arguments;
        /// any other event type returns an empty string.
        /// </summary>
        public override String GetAfterPageChangedScript(PresentationEvent ev, bool bPageChanged)
        {
            String s = "";

            if (bPageChanged)
            {
                String st1 = ev.XmlAttributes["cellindex"];
                String st = "";
                // Passing an empty default means a cellindex that does not parse is treated as
                // absent.
                if (!String.IsNullOrEmpty(st1)) st = ToJsNumber(st1, "");

                bool bfRow = false;
                st1 = ev.XmlAttributes["rowoffset"];
                String st151 = "0";
                if (!String.IsNullOrEmpty(st1))
                {
                    // bfRow is set whenever rowoffset is present, even when it does not parse, in
                    // which case the offset becomes "0".
                    st151 = ToJsNumber(st1, "0");
                    bfRow = true;
                }

                st1 = ev.XmlAttributes["scrolltop"];
                String stSCROLL = "0";
                if (!String.IsNullOrEmpty(st1))
                    stSCROLL = ToJsNumber(st1, "0");
                
                // Row offset and scroll top are passed only when rowoffset was present. For
                // example, cellindex 3, rowoffset 2 and scrolltop 150 give "3,2,150"; cellindex 3
                // alone gives "3"; rowoffset 2 and scrolltop 150 without a cellindex give
                // "undefined,2,150".
                String stNum = (bfRow && st == "" ? "undefined" : st) + (bfRow ? "," + st151 + "," + stSCROLL: "");

                // The page-level and in-block events share targets: both "next" events call
                // AfterNextPage and both "previous" events call AfterPrevPage.
                switch (ev.Type)
                {
                    case PresentationEventType.SystemAction_PageNext:
                        s = VarName + ".AfterNextPage(" + stNum + ");";
                        break;
                    case PresentationEventType.SystemAction_PagePrevious:
                        s = VarName + ".AfterPrevPage(" + stNum + ");";
                        break;
                    case PresentationEventType.dsrvAfterNextInBlock:
                        s = VarName + ".AfterNextPage(" + stNum + ");";
                        break;
                    case PresentationEventType.dsrvAfterPrevInBlock:
                        s = VarName + ".AfterPrevPage(" + stNum + ");";
                        break;
                }
            }
            else
                s = varName + ".ignoreKey = false;";
            
            return s;
        }

        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Float, then re-renders with the
        /// round-trip "R" format, so only a numeric literal reaches the script. For example, "1e2"
        /// becomes "100"; "3,5" fails to parse (Float has no thousands separator) and returns
        /// aDefault.
        /// </summary>
        private static string ToJsNumber(string aValue, string aDefault)
        {
            double d;
            if (!String.IsNullOrEmpty(aValue) && Double.TryParse(aValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d.ToString("R", CultureInfo.InvariantCulture);
            return aDefault;
        }
         
        /// <summary>
        /// A null or empty dataset gets only the no-data control. Otherwise the table gets a header
        /// row, then data rows, then the system tool appended to the container.
        /// </summary>
        protected override void CreateLayout(GenericControl aContainer)
        {
            if (AlfaDataSet.IsNullOrEmpty(Ds))
            {
                CreateNoDataControl(aContainer);
                return;
            }
            // The texts for the expanded and collapsed states are passed to the client as
            // attributes, only for tree layouts outside IE.
            if (bTree && !owner.IsIE)
            {
                Attributes["exptxt"] = Tr.Translate("Expanded");
                Attributes["colltxt"] = Tr.Translate("Collapsed");
                
            }
            aContainer.Attributes["aria-roledescription"] = Tr.Translate("Dataset Presentation");
                aContainer.Style["overflow"] = "hidden";
            GenericControl table = aContainer.CreateControl("table");
            table.AddClass("ads_main_table");
            table.AddClass("ds_content_table");
            aContainer.Attributes["role"] = "grid";
            // The container takes the current tab index and ctix records the next one, so the
            // counter advances by two. For example, with tabIndex 5 the container gets 5, ctix is
            // "6" and tabIndex ends at 7.
            containerDiv.SetTabIndexAttribute(tabIndex); tabIndex++;
            Attributes["ctix"] = tabIndex.ToString(CultureInfo.InvariantCulture); tabIndex++;
            // Invisible columns are removed by walking backward, so each RemoveAt shifts only
            // entries that were already visited.
            AlfaDataSetColInfoArray cols = Ds.Info.GetEndColumns();
            for (int i = cols.Count - 1; i >= 0; i--)
            {
                AlfaDataSetColInfo coli = cols[i];
                if (!coli.IsVisible)
                    cols.RemoveAt(i);
            }


            
            CreateColumnHeadersRow(table, cols, 0);
            // Only level-0 rows are generated here, because GenerateDataRow appends each row's
            // children after it when bBigTree is false.
            if (bTree && !bBigTree) //Iterate only through root rows
            { for (int i = 0; i < Ds.Count; i++ )
                if (Ds[i].Level == 0){
                    GenericControl d = GenerateDataRow(table, Ds[i], i, cols);
                    if (!owner.IsIE)
                     {   d.Attributes["aria-setsize"] = Ds.Count.ToString(CultureInfo.InvariantCulture);
                        d.Attributes["aria-posinset"] = (i + 1).ToString(CultureInfo.InvariantCulture);
                    }
                } // if
            }
            else {
                // Page bounds, for example CurrentPage 2, PageSize 20 and 55 rows: start 40,
                // finish min(55, 60) = 55. With a single page, every row is shown regardless of
                // PageSize. The index passed to GenerateDataRow is relative to the page.
                int nPageStart = poDataSet.Pager.CurrentPage * poDataSet.Pager.PageSize;
                int nPageFinish =Math.Min(Ds.Count, nPageStart + poDataSet.Pager.PageSize);
                if (poDataSet.Pager.PageCount == 1) { nPageStart = 0; nPageFinish = Ds.Count; }
                for (int i = nPageStart; i < nPageFinish; i++)
                    GenerateDataRow(table, Ds[i], i- nPageStart,cols);
            }
            
            CreateSystemTool(aContainer);
        }
        /// <summary>
        /// Builds a thead with one tr: an empty th for the row-number column when row numbers are
        /// shown, one cell per tree level for non-IE trees, and then one th per column. Returns the
        /// tr.
        /// </summary>
        GenericControl CreateColumnHeadersRow(GenericControl table,AlfaDataSetColInfoArray cols,int aLevel)
        {
            GenericControl d = null;
            GenericControl th = table.CreateControl("thead");
            GenericControl row = th.CreateControl("tr");
            d = row;
            
            if (Ds.Info.ShowRowNumbers)
            {
                GenericControl cell = row.CreateControl("th");
                cell.Attributes["role"] = "columnheader";
            }

            if (bTree && !owner.IsIE)
            {
                // At level 0 without inline edit, the tree-level cells are numbered 1..TreeLevel,
                // and their level attribute is 0-based; otherwise they hold a non-breaking space.
                for (int i = 0; i < Ds.Info.TreeLevel; i++)
                {
                    GenericControl cell = row.CreateControl("td");
                    if (aLevel != 0 || bInlineEdit)
                    {
                        cell.InnerHtml = "&nbsp;";
                    }
                    else
                    {
                        cell.Attributes["level"] = i.ToString();
                        cell.InnerHtml = (i + 1).ToString();
                    }
                }
            }
            for (int i = 0; i < cols.Count;i++ )
            {
                AlfaDataSetColInfo coli = cols[i];
                GenericControl cell = row.CreateControl("th");
                cell.Attributes["role"] = "columnheader";
                cell.Attributes["ci"] = coli.ColIndex.ToString(CultureInfo.InvariantCulture);
                if (!String.IsNullOrEmpty(coli.ShowName))
                {
                    
                    // The visible text is the parent captions followed by the column caption. The
                    // aria-label adds sort hints to it: for example, parent "Address" and column
                    // "City", when it is the current ascending sort column, give text
                    // "Address:City" and a label ending ". Sorted ascending based on this
                    // column.".
                    string spak= GetColInfoParentsShowNames(coli).CleanInvalidXmlChars();
                    string sp1 = spak + coli.ShowName.CleanInvalidXmlChars();
                    string s = sp1;
                    // A ColIndex of -1 has no dataset column to look up, so no sort hints are
                    // added.
                    if (coli.ColIndex !=-1)
                    {
                        string colName = ((AlfaStrArray)Ds.Columns)[coli.ColIndex];
                        if (Ds.SortColumns.IndexOf(colName) != -1)
                            s = s
                                 + ". " + Tr.Translate("Sortable. Press Ctrl+S key to sort.");
                        if (Ds.CurrentSortColumn.Equals(colName))
                            if (Ds.SortOrder == SqlSortOrder.Ascending)
                                s = s + ". " + Tr.Translate("Sorted ascending based on this column.");
                            else
                                s = s + ". " + Tr.Translate("Sorted descending based on this column.");
                    }
                    cell.InnerText = sp1;
                    cell.Attributes["aria-label"] = s;
                }
                else
                    cell.InnerHtml = "&nbsp;";
            }
            return d;
             }
        /// <summary>
        /// Walks from the immediate parent up to the root, prepending each non-empty caption
        /// followed by ":", so the outermost caption comes first. For example, grandparent "A" and
        /// parent "B" give "A:B:".
        /// </summary>
        string GetColInfoParentsShowNames(AlfaDataSetColInfo aColInfo)
        {
            string s = "";
            aColInfo = aColInfo.Parent;
            while (aColInfo != null)
            {
                if (aColInfo.ShowName != "")
                    s = aColInfo.ShowName + ":" + s;
                aColInfo = aColInfo.Parent;
            }
            return s;
        }
        /// <summary>
        /// Adds a tr for one row to the table: attributes, an optional row-number header,
        /// tree-level cells, and one cell per column. When bBigTree is false, child rows are
        /// appended recursively after it in the same flat table. Returns the row's tr.
        /// </summary>
        GenericControl GenerateDataRow(GenericControl table, AlfaDataSetRow aRow, int aRowIndex, AlfaDataSetColInfoArray cols)
        {
            GenericControl d = null;
            GenericControl row = table.CreateControl("tr");
            row.AddClass("ads_dr");
            row.AddClass("ds_row");
            row.Attributes["role"] = "row";
            d = row;
            // In tree mode the caller's index is replaced by RowID, so the ir attribute, the
            // sum-row test and editable cells all see RowID.
            if (bTree)
                aRowIndex = aRow.RowID;

            row.ID = AlfaGuid.New();
            // The sum-row test uses the possibly replaced index, so in tree mode it checks the
            // RowID; otherwise the page-relative index is turned back into the dataset index.
            bool bSum = Ds.Info.SumRow >= 0 && Ds.IsSumRow(bTree ? aRowIndex : aRowIndex + (poDataSet.Pager.PageCount == 1 ? 0 : poDataSet.Pager.CurrentPage * poDataSet.Pager.PageSize));
            // ir holds the page-relative index (or RowID in tree mode), while rid is always RowID.
            row.Attributes["ir"] = aRowIndex.ToString();
            row.Attributes["rid"] = aRow.RowID.ToString();
            row.Attributes["aria-hidden"]="false";
            if (!aRow.IsEnabled)
            {
                row.Style["opacity"] = "0.5"; row.Attributes["disabled"] = "true";
                
            }
            if (aRow.IsSelected)
            {
                row.Attributes["aria-selected"] = "true";
                row.AddClass("ads_sel_row");
            }
                
            if (!aRow.IsSelectable) 
                row.Attributes["nonsel"] = "true";
            if (bTree && !owner.IsIE) // aria row attributes are in table row
            {
                row.Attributes["level"] = aRow.Level.ToString();
                // Leaf rows are also marked expanded "1", so "0" marks only collapsed rows that
                // have children.
                if (aRow.IsExpanded || !aRow.HasChildren)
                {
                    row.Attributes["expanded"] = "1"; 
                }
                else
                {
                    row.Attributes["expanded"] = "0"; 
                }
            }

            if (!aRow.Reference.IsEmpty)
            {
                // The reference and class id are written only for rows with a reference, and
                // strpid only when Stereotype is not -1.
                row.Attributes["alfaref"] = aRow.Reference.ToString(); row.Attributes["clsid"] = aRow.Reference.ClassId.ToString();
                if (aRow.Stereotype != -1) row.Attributes["strpid"] = aRow.Stereotype.ToString();
            }

            if (Ds.Info.ShowRowNumbers)
            {
                GenericControl cell = row.CreateControl("th");

                // The shown number is RowID + 1, not the position on the page. For example, RowID
                // 0 shows "1", with aria-label "1 level 2" for a non-IE tree row at level 2, or "1
                // " otherwise.
                string rd = (aRow.RowID + 1).ToString();
                cell.InnerText = rd;
                cell.Attributes["role"] = "rowheader";
                string ls = bTree && !owner.IsIE ? Tr.Translate("level") +" " + aRow.Level.ToString(CultureInfo.InvariantCulture): "";
                if (bTree && !owner.IsIE) cell.Attributes["ls"] = ls;
                string laria = rd + " " + ls;
                cell.Attributes["aria-label"] = laria;

            }

            if (bTree && !owner.IsIE)
            {
                for (int i = 0; i < Ds.Info.TreeLevel; i++)
                {
                    GenericControl cell = row.CreateControl("td");
                    cell.ClassName = "ds_tree_cell";
                    cell.Attributes["role"] = "gridcell";
                    cell.Attributes["title"] = Tr.Translate("Empty"); 
                    cell.ID = AlfaGuid.New();
                    // Of the tree-level cells, only the one at the row's own level can hold the
                    // expand sign, and only when the row has children; its class is open or closed
                    // to match IsExpanded.
                    if (aRow.Level == i)
                    {
                        if (aRow.HasChildren)
                        {
                            GenericControl div = cell.CreateControl("span");
                            div.ClassName = "tree_sign";
                            div.AddClass(aRow.IsExpanded ? "open" : "closed");
                        }
                    }

                }
            }
            for (int i = 0; i < cols.Count;i++ )
            {
                AlfaDataSetColInfo coli = cols[i];
                if (!coli.IsVisible) continue;
                AlfaValue val = null; 
                // If reading the value throws, the cell shows an "!error!" string instead, so one
                // bad column does not stop the row from rendering.
                try
                {
                    val = aRow[coli.ColIndex]; }
                catch { val = new AlfaStrValue("!error!"); }
                AlfaDataSetCellInfo cellInfo = AlfaPresentationDataSet.GetWebCellInfo(Ds.Info, aRow, coli); 

                GenericControl cell;
                // Read-only cells come from CreateValueCell. They get the sum style when the row
                // is a sum row or the column is SumCol, and an "Empty" title when the value is
                // undefined.
                if (IsCellReadOnly(cellInfo))
                {
                    cell = DataSetControl.CreateValueCell(owner.App,row, cellInfo, val, bInlineEdit,false);
                    bool bSumCell = Ds.Info.SumCol >= 0 && coli.ColIndex == Ds.Info.SumCol;
                    if (bSum || bSumCell)
                       cell.AddClass("ds_sum_cell");
                    if (!val.Defined())
                    {
                        string lv = Tr.Translate("Empty");
                        cell.Attributes["title"] = lv;
                    }
                }
                else
                {
                    // Editable cells get an id built from the object id, RowID and column, for
                    // example "po1_Cell_4_2".
                    cellInfo.ID = PO.Id + "_Cell_" + aRow.RowID + "_" + cellInfo.Col;
                    cell = CreateEditableCell(row, cellInfo, val, aRowIndex, false);                    
                }
                cell.Attributes["role"] = "gridcell";
                cell.ID = AlfaGuid.New();
            }
            
            if (aRow.HasChildren)
            {
                d.AddClass("ad_dr_hc");
                if (!bBigTree)
                {
                    for (int i = 0;  i < aRow.Rows.Count; i++ )
                    {
                        // Each child's index is i, but that is replaced by its RowID in tree mode.
                        // Outside IE, each child's aria-setsize is its sibling count and
                        // aria-posinset is i + 1.
                        GenericControl ll = GenerateDataRow(table, aRow.Rows[i], i, cols);
                        if (!owner.IsIE)
                        {
                            ll.Attributes["aria-setsize"] = aRow.Rows.Count.ToString(CultureInfo.InvariantCulture);
                            ll.Attributes["aria-posinset"] = (i + 1).ToString(CultureInfo.InvariantCulture);
                        }
                    } 
                }
            }
            return d;

        }
        /// <summary>
        /// Reads the cellid attribute, encodes it into a single-quoted JS string, and asks the
        /// control's client object to refocus that cell after sorting.
        /// </summary>
        public override string GetAfterHandleSortEventScript(PresentationEvent ev)
        {
            String st1 = ev.XmlAttributes["cellid"];
            return POControl.GetControlJsVarName(PO) + ".SetCellFocusById('" + HttpUtility.JavaScriptStringEncode(st1) + "');";
         }

        private void AddAdditionlAriaLevelAttributes(int aSize, int aPos)
        {
        }
    }
}
