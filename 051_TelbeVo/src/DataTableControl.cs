/*
 * Renders a pivot-style data table as nested HTML controls and answers the browser events that
 * page, scroll, resize, sort, expand or reconfigure it. The constructor and InitializeDs capture
 * the presentation object and its table; CreateContainer then builds the filter strip, row-header
 * tables, column-header table, tree buttons, tool bar and hidden forms, and AddEmbededScripts
 * emits the client objects for them. The static HandleEvent builds a fresh control for each event,
 * changes the stored settings (expanded cells, column widths, field definitions) and saves them
 * through SaveRunTimeSettings. It then hands replacement fragments or script calls to the content
 * provider's AddContentObject. Shared state is the endCols list of leaf column headers, whose
 * Display flags InitializeColHeaders must set before any column paging or width sum reads them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;
using System.Drawing;
using System.Web.UI;
using System.Xml;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
    /// <summary>
    /// One instance serves one request: it is built from a presentation object, renders or handles
    /// a single event, and is then dropped. Leaf column index i in endCols lines up with pivot
    /// column i plus the number of row fields, because the row-field values fill the first columns
    /// of each pivot row.
    /// </summary>
    public class DataTableControl : DataSetControl
    {
        /// <summary>
        /// The presentation object cast from the dataset passed to the base constructor; it stays
        /// null when InitializeDs receives anything other than an AlfaPresentationDataTable.
        /// </summary>
        private AlfaPresentationDataTable dataTablePO = null;
        /// <summary>
        /// Table behind dataTablePO. Only the constructor, Ds, AddEmbededScripts and
        /// CreateContainer test it for null; every other rendering and event method dereferences it
        /// directly and so needs a data table.
        /// </summary>
        private AlfaDataTable dataTable = null;
        
        /// <summary>
        /// Fallback width in pixels for a leaf column that has no stored width. The constructor
        /// overwrites it from Config.ColHeaderCellWidth whenever a data table exists.
        /// </summary>
        private float colHeaderCellWidth = 120;
        /// <summary>
        /// Leaf column headers in display order, filled once by the constructor. Their Display and
        /// Hidden flags are set later by InitializeColHeaders and FillColHeaderTable, and paging,
        /// width sums and content rendering all index into this list.
        /// </summary>
        private List<DTHeader> endCols = new List<DTHeader>();

        /// <summary>
        /// Element id of the outer container. The emitted DataTable script receives it as an
        /// argument, so it must equal the ID that CreateContainer assigns.
        /// </summary>
        private string containerId = "";
        /// <summary>
        /// Id of the field dialog. It is also emitted as a global script variable name, and the
        /// placeholder tables inside the dialog derive their ids from it with "_Items" and
        /// "_UserFilters".
        /// </summary>
        private string fieldFormId = "";
        /// <summary>
        /// Id of the configuration dialog, also used as the script variable that ShowConfigForm
        /// calls Show on.
        /// </summary>
        private string configFormId = "";

        /// <summary>
        /// Fixed storage culture for filter data. SaveFieldSettings and ConvertArgumentToEnGB write
        /// values with it, and CreateFieldContentTable and ConvertArgumentToUserCulture read them
        /// back with it, so stored filters do not depend on each user's culture.
        /// </summary>
        private CultureInfo enGB = new CultureInfo("en-GB");
        /// <summary>
        /// Relative folder for small icons; an icon name plus ".png" gives its image path, both in
        /// the picture rule form and in the picture selector.
        /// </summary>
        private string iconPath = "Runtime/images/SmallIcons/";
        /// <summary>
        /// The base constructor runs first and dataTable is read afterwards, so when it is still
        /// null the default width stays and endCols stays empty. The ids are built in every case,
        /// because the container shell and scripts use them even without a table.
        /// </summary>
        public DataTableControl(IContentProvider anOwner, AlfaPresentationDataTable anObject) : base(anOwner, anObject)
        {
            if(dataTable != null)
            {
                colHeaderCellWidth = dataTablePO.Config.ColHeaderCellWidth;
                // GetEndChildren on each top-level column header appends its leaves in order; the
                // resulting order defines every leaf index used in paging and widths.
                for (int i = 0; i < dataTable.Columns.Count; i++)
                    dataTable.Columns[i].GetEndChildren(endCols);
            }

            // The suffix is part of the id as it stands; any script or style that looks up the
            // container must use exactly this string.
            containerId = PO.Id + "_Conatiner";
            fieldFormId = PO.Id + "_FieldForm";
            configFormId = PO.Id + "_ConfigForm";
        }
        /// <summary>
        /// Wrapper around StringExtensions.CleanInvalidXmlChars, applied to every caption and value
        /// before it goes into markup.
        /// </summary>
        private string CleanInvalidXmlChars(string aStr)
        {
            return StringExtensions.CleanInvalidXmlChars(aStr);
        }
        /// <summary>
        /// Row and column indexes across this class refer to the pivot dataset, not the raw
        /// DataSet; only the field dialog and config code read dataTable.DataSet directly.
        /// </summary>
        public override AlfaCore.AlfaDataSet Ds
        {
            get { return (dataTable == null ? null : dataTable.DsPivot); }
        }
        /// <summary>
        /// Called with the base class's dataset object. A dataset of another type is ignored
        /// without error, leaving both fields null so that CreateContainer renders only the empty
        /// shell.
        /// </summary>
        protected override void InitializeDs(AlfaPresentationDataSet aPoDataSet)
        {
            AlfaPresentationDataTable poDataTable = aPoDataSet as AlfaPresentationDataTable;
            if (poDataTable == null) return;
            
            dataTablePO = poDataTable;
            dataTable = dataTablePO.DataTable;
        }
        /// <summary>
        /// Emits the client-side constructor calls that pair with the markup from CreateContainer.
        /// isMobile is read but does not affect the output.
        /// </summary>
        protected override void AddEmbededScripts()
        {
            bool isMobile = owner.IsMobileBrowser;

            // The current culture is cloned into curCulture so that the finally block can restore
            // it even if formatting throws.
            curCulture = (CultureInfo)System.Threading.Thread.CurrentThread.CurrentCulture.Clone();
            try
            {
                // The thread runs under culture 127 only while the scripts are formatted, so the
                // numeric ModalLevel argument is not written with the user's culture; the finally
                // block puts the saved culture back.
                System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(127);

                string str = "";
                string rtlString = "ltr";
                if (owner.IsRTL)
                    rtlString = "rtl";

                // Creates the client variable named varName. Argument order: the PO id, the
                // control ID, the container id, the modal level (unquoted number) and the text
                // direction.
                str = String.Format(
                    "{0} = new DataTable(\"{0}\", \"{1}\", \"{2}\", \"{3}\", {4}, \"{5}\");",
                    varName,
                    PO.Id,
                    ID,
                    containerId,
                    owner.PresentationManager.ModalLevel,
                    rtlString
                    );
                 owner.AddContentObject("", null, str);
                // The two form objects are created only when there is a table, matching
                // CreateContainer, which adds the form markup only in that case.
                if (dataTable != null)
                {
                    // The id is both the script variable and the element id passed to the form
                    // object, so it must form a valid script identifier.
                    str = String.Format("{0} = new DTConfigForm('{0}', '{1}', '{2}');", configFormId, configFormId, PO.Id);
                    owner.AddContentObject("", null, str);

                    str = String.Format("{0} = new DTFieldForm('{0}', '{1}', '{2}');", fieldFormId, fieldFormId, PO.Id);
                    owner.AddContentObject("", null, str);
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
            }
        }
        /// <summary>
        /// Markup is built before the scripts, so the elements exist by the time the emitted
        /// constructors look them up by id.
        /// </summary>
        public override void CreateContent(bool bInsertScript)
        {
            CreateContainer();
            if(bInsertScript) AddEmbededScripts();
        }
        /// <summary>
        /// Assembles the whole widget. The order matters: InitializeColHeaders must run before the
        /// width total and the first header page, and the filter area must come before the content
        /// and header divs in the container. Returns early with only the shell when there is no
        /// table.
        /// </summary>
        private GenericControl CreateContainer()
        {
            // CreateToolBars comes from the base class; the control it returns becomes the
            // container that all further parts are appended to.
            GenericControl container = CreateToolBars();
            container.AddClass(FocusableClass);
            container.AddClass(FocusMarkerClass);

            container.ID = containerId;
            container.Style["color"] = "black";
            
            GenericControl shape = container.CreateControl("div");
            shape.Style["display"] = "none";
            shape.ClassName = "dtColHC";  // needed to get style width 
            shape.ID = "dt_style_div";
            // tabIndex is post-incremented, so every control that takes a tab stop receives the
            // next free number.
            container.SetTabIndexAttribute(tabIndex++);
            // Without a table the shell has no header, content, forms or tool; AddEmbededScripts
            // likewise skips the form scripts in this case.
            if (dataTable == null)
                return container;

            // Scroll offsets stored by CommitDTSelection are handed to the client as attributes;
            // formatting with the invariant culture keeps a '.' decimal separator whatever the
            // user's culture.
            base.Attributes["xscroll"] = dataTablePO.Settings.ScrollX.ToString(CultureInfo.InvariantCulture);
            base.Attributes["yscroll"] = dataTablePO.Settings.ScrollY.ToString(CultureInfo.InvariantCulture);

            int colCount = dataTable.DTDef.RowFields.Count;

            // The filter strip reads only field definitions, so it does not depend on the column
            // flags set in the next step.
            CreateFilterArea(container);

            // Must come before CalculateColHeaderTotalWidth and CalculateColHeaderPage below,
            // which skip leaves whose Display is false.
            InitializeColHeaders();

            // Content area. Its inner page div, id PO.Id + "_cntPage", is the target that the
            // DT_GetContentPage and DT_GetColHeaderPage cases replace with freshly built content
            // tables.
            GenericControl cntDiv = container.CreateControl("div");
            cntDiv.ClassName = "dtContentDiv";
            AddDirectionClass(cntDiv, true);
            GenericControl cntPageDiv = cntDiv.CreateControl("div");
            cntPageDiv.ID = PO.Id + "_cntPage";
            cntPageDiv.ClassName = "dtContentPage";

            GenericControl vertScroll = cntDiv.CreateControl("div"); // Vertical scroll bar
            vertScroll.ClassName = "dtVerScroll";
            vertScroll.Style["width"] = "1px";
            vertScroll = cntDiv.CreateControl("div"); // Horizontal scroll bar
            vertScroll.ClassName = "dtHorScroll";
            vertScroll.Style["height"] = "1px";
            // The horizontal bar is anchored on the start side of the text direction; the same
            // right-or-left pattern repeats for every positioned div below.
            if (owner.IsRTL)
                vertScroll.Style["right"] = "0px";
            else
                vertScroll.Style["left"] = "0px";

            // Its ID "RowHeader_" + Id is the key under which RecreateRowHeaders later registers
            // the rebuilt row-header table.
            GenericControl rowHeaderDiv = container.CreateControl("div");
            rowHeaderDiv.ID = "RowHeader_" + dataTablePO.Id;
            rowHeaderDiv.ClassName = "dtRowHeaderDiv";
            AddDirectionClass(rowHeaderDiv, true);
            if (owner.IsRTL)
                rowHeaderDiv.Style["right"] = "0px";
            else
                rowHeaderDiv.Style["left"] = "0px";

            GenericControl headerTable = rowHeaderDiv.CreateControl("table");
            headerTable.ClassName = "dtHeaderTable";
            if (owner.IsRTL)
                headerTable.Style["right"] = "0px";
            else
                headerTable.Style["left"] = "0px";
            // Scrolling row-header table: column group, caption row, then one row per pivot row of
            // the current page.
            CreateRowHeaderColGroup(headerTable);
            FillFixedRowHeaderTable(headerTable);
            FillRowHeadersTable(headerTable);

            GenericControl fixHdrDiv = container.CreateControl("div"); // Fixed Row Header Encapulation
            fixHdrDiv.ClassName = "dtFixHeaderDiv";
            AddDirectionClass(fixHdrDiv, true);
            if (owner.IsRTL)
                fixHdrDiv.Style["right"] = "0px";
            else
                fixHdrDiv.Style["left"] = "0px";
            // The copy in the fixed div gets the caption row only, with no data rows.
            headerTable = fixHdrDiv.CreateControl("table");
            headerTable.ClassName = "dtHeaderTable";
            CreateRowHeaderColGroup(headerTable);
            FillFixedRowHeaderTable(headerTable);

            GenericControl colHeaderDiv = container.CreateControl("div");
            colHeaderDiv.ClassName = "dtColHeaderDiv";
            AddDirectionClass(colHeaderDiv, true);
            colHeaderDiv.ID = "ColHeader_" + dataTablePO.Id;
            if (owner.IsRTL)
                colHeaderDiv.Style["right"] = "0px";
            else
                colHeaderDiv.Style["left"] = "0px";

            // The bar width is the sum over all displayed leaves, not just the rendered slice; for
            // example 50 displayed leaves of 120px give 6000.00px even though the first page
            // covers only about 3000px.
            float width = CalculateColHeaderTotalWidth();
            GenericControl horBar = colHeaderDiv.CreateControl("div");
            horBar.ClassName = "dtHorScroll";   
            horBar.Style["width"] = width.ToString("F2", CultureInfo.InvariantCulture) + "px";  
            horBar.Style["height"] = "1px";  
            if (owner.IsRTL)
                horBar.Style["right"] = "0px";
            else
                horBar.Style["left"] = "0px";

            headerTable = colHeaderDiv.CreateControl("table");

            // The first slice covers pixels 0 to 3000; later slices arrive through
            // DT_GetColHeaderPage with scroll or tree operations.
            DTPage page = CalculateColHeaderPage(0f, 3000f);
            FillColHeaderTable(headerTable, page, null);

            CreateAdminArea(container);

            // Flags go out as lower-case "true" or "false". fixRows counts one header row per
            // column field plus the leaf row, e.g. two column fields give "3".
            base.Attributes["hasColFields"] = dataTable.HasColFields.ToString().ToLower();
            base.Attributes["hasRowFields"] = dataTable.HasRowFields.ToString().ToLower();
            base.Attributes["fixCols"] = dataTable.DTDef.RowFields.Count.ToString();
            base.Attributes["fixRows"] = (dataTable.DTDef.ColFields.Count + 1).ToString();

            // Values passed straight from Config for the client to use.
            base.Attributes["previousPage"] = dataTablePO.Config.PreviousPage;
            base.Attributes["lastPage"] = dataTablePO.Config.LastPage;

            // CreatePOTool returns null when there is no pivot data or nothing to show, in which
            // case no tool is added.
            GenericControl toolBar = CreatePOTool();
            if (toolBar != null)
                container.Controls.Add(toolBar);

            // Shield with a vertical line, rendered for the client's column resizing.
            GenericControl resizeShield = container.CreateControl("div");
            resizeShield.ClassName = "dtResizeShield";
            GenericControl vertLine = resizeShield.CreateControl("div");
            vertLine.ClassName = "dtResizeLine";

            // Both dialogs are built now and kept hidden; the ShowConfigForm and ShowFieldForm
            // events only emit Show calls and replace inner tables.
            CreateConfigForm(container);
            CreateFieldForm(container);

            return container;
        }
        /// <summary>
        /// Builds the paging tool. It returns null when the pivot dataset is empty, or when nothing
        /// is worth showing and the object renders for web export.
        /// </summary>
        private GenericControl CreatePOTool()
        {
            if (dataTablePO.DataTable == null || AlfaDataSet.IsNullOrEmpty(dataTablePO.DataTable.DsPivot))
                return null;

            // Always false here, so HasPrint is never turned on and only the legend or the page
            // count can make showTool true.
            bool isDefault = false;

            // The cast to PageableDataSetBasedPO is repeated below and assumes dataTablePO derives
            // from it.
            bool showTool = dataTablePO.HasLegend || isDefault || (dataTablePO as PageableDataSetBasedPO).Pager.PageCount >= 1 ;
            if (!showTool && dataTablePO.RenderForWebExport != WebExportRenderingOptions.None)
                return null;
            POTool tool = new POTool(owner, this.PO, this.ID);
            tool.HasLegend = dataTablePO.HasLegend;
            tool.HasPrint = isDefault;
            tool.HasZoom = false;
            // CurrentPage is zero-based, hence the +1: CurrentPage 0 with PageCount 3 and 250
            // pivot rows gives "Page 1 of 3. Count: 250" (format text after Tr.Translate).
            tool.PageInfo = String.Format(Tr.Translate("Page {0} of {1}. Count: {2}"), (dataTablePO as PageableDataSetBasedPO).Pager.CurrentPage + 1, (dataTablePO as PageableDataSetBasedPO).Pager.PageCount, dataTablePO.DataTable.DsPivot.Count);
            // Only one page: all four buttons off. First page: top and previous off. Last page:
            // next and bottom off. Any middle page keeps all four.
            if ((dataTablePO as PageableDataSetBasedPO).Pager.PageCount == 1)
            {
                tool.PageTop = false;
                tool.PagePrevious = false;
                tool.PageNext = false;
                tool.PageBottom = false;
            }
            else if ((dataTablePO as PageableDataSetBasedPO).Pager.CurrentPage == 0)
            {
                tool.PageTop = false;
                tool.PagePrevious = false;
            }
            else if ((dataTablePO as PageableDataSetBasedPO).Pager.CurrentPage == (dataTablePO as PageableDataSetBasedPO).Pager.PageCount - 1)
            {
                tool.PageNext = false;
                tool.PageBottom = false;
            }
            tool.CreateContent(true);
            // With bPOTool false the tool is still built but hidden, so RecreateRowHeaders can
            // still replace it by ID after paging.
            if (!bPOTool)
                tool.Style["display"] = "none";

            return tool;
        }
        /// <summary>
        /// Builds the collapse-all and expand-all buttons per tree level. Row levels sit in a
        /// single row of one table and column levels in rows of a second table; the fun and level
        /// attributes are what HandleAdminTreeEvent dispatches on.
        /// </summary>
        private void CreateAdminArea(GenericControl aContainer)
        {
            int rowCount = dataTable.DTDef.RowFields.Count;
            int colCount = dataTable.DTDef.ColFields.Count;
            // When column fields exist the last row field gets no buttons, so two row fields give
            // buttons for level 0 only.
            if (dataTable.HasColFields)
                rowCount--;

            GenericControl adminDiv = aContainer.CreateControl("div");
            adminDiv.ClassName = "dtAdminDiv";
            if (owner.IsRTL)
                adminDiv.Style["right"] = "0px";
            else
                adminDiv.Style["left"] = "0px";
            // The empty admin div is left in place even when there is no pivot data; only the
            // buttons are skipped.
            if (dataTable.DsPivot.Count == 0)
                return;

            // Create Row Headers admin functions...
            //
            if (rowCount > 0)
            {
                GenericControl table = adminDiv.CreateControl("table");
                table.Style["border-spacing"] = "0px";
                table.ClassName = "dtRowTreeFuns";
                GenericControl colGroup = table.CreateControl("colgroup");
                GenericControl tr = table.CreateControl("tr");
                for (int i = 0; i < rowCount; i++)
                {
                    DTField field = dataTable.DTDef.RowFields[i];
                    GenericControl col = colGroup.CreateControl("col");
                    GenericControl td = tr.CreateControl("td");
                    GenericControl t = td.CreateControl("table");
                    t.Style["border-spacing"] = "0px";
                    GenericControl t_tr = t.CreateControl("tr");
                    GenericControl t_td = t_tr.CreateControl("td");

                    // Caption comes from GetFieldTranslatedCaption and is then stripped of
                    // characters invalid in XML before it goes into the title.
                    string capt = GetFieldTranslatedCaption(field);
                    capt = CleanInvalidXmlChars(capt);

                    t_td.Attributes["title"] = String.Format(Tr.Translate("Collapse All '{0}'"), capt);

                    GenericControl img = t_td.CreateControl("img");
                    img.ClassName = "dtTreeFun";
                    img.Attributes["src"] = "img/minimize.gif";
                    // fun names rCollapse and rExpand must match the cases in
                    // HandleAdminTreeEvent; level is the row field index that
                    // ExpandCollapseAllRowHeaders receives.
                    img.Attributes["fun"] = "rCollapse";
                    img.Attributes["level"] = i.ToString();
                    t_td = t_tr.CreateControl("td");
                    t_td.Attributes["title"] = String.Format(Tr.Translate("Expand All '{0}'"), capt);
                    img = t_td.CreateControl("img");
                    img.ClassName = "dtTreeFun";
                    img.Attributes["src"] = "img/maximize.gif";
                    img.Attributes["fun"] = "rExpand";
                    img.Attributes["level"] = i.ToString();
                }
            }

            // Column buttons are created for every column field, without the reduction applied to
            // row fields.
            if (dataTable.HasColFields)
            {
                // Create Column Headers admin functions...
                //
                GenericControl table = adminDiv.CreateControl("table");
                table.ClassName = "dtColTreeFuns";
                table.Style["border-spacing"] = "0px";
                // Column buttons sit on the side opposite the row buttons: right in left-to-right
                // layout, left in right-to-left.
                if (owner.IsRTL)
                    table.Style["left"] = "0px";
                else
                    table.Style["right"] = "0px";
                // rowContCount is assigned but the loop below uses colCount.
                int rowContCount = dataTable.DTDef.ColFields.Count;
                for (int i = 0; i < colCount; i++)
                {
                    DTField field = dataTable.DTDef.ColFields[i];
                    GenericControl tr = table.CreateControl("tr");
                    GenericControl td = tr.CreateControl("td");
                    td.Style["text-align"] = "left";
                    GenericControl t = td.CreateControl("table");
                    t.Style["border-spacing"] = "0px";
                    GenericControl t_tr = t.CreateControl("tr");
                    td = t_tr.CreateControl("td");
                    td.Style["padding"] = "0px";
                    td.Style["text-align"] = "left";

                    string capt = GetFieldTranslatedCaption(field);
                    capt = CleanInvalidXmlChars(capt);

                    td.Attributes["title"] = String.Format(Tr.Translate("Collapse All '{0}'"), capt);
                    GenericControl img = td.CreateControl("img");
                    img.ClassName = "dtTreeFun";
                    img.Attributes["src"] = "img/minimize.gif";
                    // cCollapse and cExpand with the column level are handled by
                    // ExpandCollapseAllColHeaders.
                    img.Attributes["fun"] = "cCollapse";
                    img.Attributes["level"] = i.ToString();
                    td = t_tr.CreateControl("td");
                    td.Style["padding"] = "0px";
                    td.Style["text-align"] = "left";
                    td.Attributes["title"] = String.Format(Tr.Translate("Expand All '{0}'"), capt);
                    img = td.CreateControl("img");
                    img.ClassName = "dtTreeFun";
                    img.Attributes["src"] = "img/maximize.gif";
                    img.Attributes["fun"] = "cExpand";
                    img.Attributes["level"] = i.ToString();
                }
            }
        }
        /// <summary>
        /// Hidden strip of field chips: a "Data Source" chip first, then one chip per filterable
        /// column field and data field. Row fields are left out here because their chips are the
        /// caption cells of FillFixedRowHeaderTable.
        /// </summary>
        private void CreateFilterArea(GenericControl aContainer)
        {
            GenericControl filterDiv = aContainer.CreateControl("div");
            filterDiv.Style["visibility"] = "hidden";
            filterDiv.ClassName = "dtFilterFrame";

            
            List<DTField> dstFields = new List<DTField>();
            for (int i = 0; i < dataTable.DTDef.ColFields.Count; i++)
            {
                DTField field = dataTable.DTDef.ColFields[i];
                // Dummy column fields have no data of their own and get no chip; data fields are
                // not checked for IsDummy.
                if (field.IsDummy)
                    continue;
                AlfaValueType vType = field.ValueType;
                // Only these eight value types get a chip; any other type is skipped.
                if (!(vType == AlfaValueType.Boolean ||
                    vType == AlfaValueType.TimeSpan ||
                    vType == AlfaValueType.DateTime ||
                    vType == AlfaValueType.Integer ||
                    vType == AlfaValueType.Real ||
                    vType == AlfaValueType.Text ||
                    vType == AlfaValueType.RefImage ||
                    vType == AlfaValueType.String)
                )
                    continue;
                dstFields.Add(field);
            }
            for (int i = 0; i < dataTable.DTDef.DataFields.Count; i++)
            {
                DTField field = dataTable.DTDef.DataFields[i];
                AlfaValueType vType = field.ValueType;
                if (!(vType == AlfaValueType.Boolean ||
                    vType == AlfaValueType.TimeSpan ||
                    vType == AlfaValueType.DateTime ||
                    vType == AlfaValueType.Integer ||
                    vType == AlfaValueType.Real ||
                    vType == AlfaValueType.Text ||
                    vType == AlfaValueType.RefImage ||
                    vType == AlfaValueType.String))
                    continue;
                dstFields.Add(field); 
            }

            // The table is skipped only when there are no chips and the dataset has no columns;
            // with columns but no filterable fields the Data Source chip still appears so the
            // config dialog stays reachable.
            if (dstFields.Count == 0 && dataTable.DataSet.Columns.Count == 0)
                return;

            GenericControl table = filterDiv.CreateControl("table");
            table.ClassName = "dtFilterTable";
            GenericControl tr = table.CreateControl("tr");

            // Data Source
            GenericControl td = tr.CreateControl("td");
            td.ClassName = "dtFilterCell";
            if (owner.IsRTL)
                td.AddClass("dtFilterCellRTL");
            else
                td.AddClass("dtFilterCellLTR");
            // The dtConfig class marks the chip that opens the configuration dialog.
            GenericControl divItemTable = td.CreateControl("table");
            divItemTable.ClassName = "dtFilterItem dtConfig";

            GenericControl itemTR = divItemTable.CreateControl("tr");
            GenericControl itemTD = itemTR.CreateControl("td");
            GenericControl img = itemTD.CreateControl("img");
            img.Attributes["src"] = "img/data_table.png";
            GenericControl span = itemTD.CreateControl("span");
            span.Style["padding"] = "0px 4px 0px 4px";
            span.InnerText = Tr.Translate("Data Source");

            for (int i = 0; i < dstFields.Count; i++)
            {
                DTField field = dstFields[i];
                td = tr.CreateControl("td");
                td.ClassName = "dtFilterCell";
                if (owner.IsRTL)
                    td.AddClass("dtFilterCellRTL");
                else
                    td.AddClass("dtFilterCellLTR");
                divItemTable = td.CreateControl("table");
                divItemTable.ClassName = "dtFilterItem";
                // field-type and field (the guid) are the attribute names that ShowFieldForm,
                // ExecuteSort, SaveFieldSettings and the rule forms read from incoming events to
                // find the field.
                divItemTable.Attributes["field-type"] = dstFields[i].FieldType.ToString();
                divItemTable.Attributes["field"] = dstFields[i].Guid;

                itemTR = divItemTable.CreateControl("tr");
                itemTD = itemTR.CreateControl("td");
                GenericControl sortDiv = itemTD.CreateControl("img");
                sortDiv.ClassName = "dtSortImg";
                // Any sort order other than Ascending shows the down arrow.
                if (field.SortOrder == SqlSortOrder.Ascending)
                    sortDiv.Attributes["src"] = "img/arrow_up.png";
                else
                    sortDiv.Attributes["src"] = "img/arrow_down.png";
                itemTD = itemTR.CreateControl("td");
                string capt = GetFieldTranslatedCaption(dstFields[i]);
                itemTD.InnerText = CleanInvalidXmlChars(capt);

                itemTD = itemTR.CreateControl("td");
                GenericControl fieldFilterDiv = itemTD.CreateControl("div");
                fieldFilterDiv.ClassName = "dtFilterDiv";

                img = fieldFilterDiv.CreateControl("img");
                img.Attributes["src"] = "img/filter.png";
                // A field that has a content filter or any prefilter or rule gets a wider icon box
                // and a dtDefinedFilter marker; FillFixedRowHeaderTable applies the same test.
                if (field.ContentFilter.Items.Count > 0 ||
                    field.FilterItems.Count > 0)
                {
                    fieldFilterDiv.Style["width"] = "28px";
                    img.Style["display"] = "inline-block";
                    img.Style["float"] = "left";
                    GenericControl prefilteredDiv = fieldFilterDiv.CreateControl("div");
                    prefilteredDiv.ClassName = "dtDefinedFilter";
                }
            }
        }
        /// <summary>
        /// Static frame of the field dialog. Its item list and rule list are empty placeholders
        /// whose ids match the tables built by CreateFieldContentTable and CreateFieldItemsTable,
        /// which ShowFieldForm registers under those same ids.
        /// </summary>
        private void CreateFieldForm(GenericControl aContainer)
        {
            GenericControl form = aContainer.CreateControl("div");
            form.ID = fieldFormId;
            form.ClassName = "dtFieldForm";
            
            GenericControl frame = form.CreateControl("div");
            frame.ClassName = "dtFieldFormFrame";
            GenericControl table = frame.CreateControl("table");
            table.ClassName = "dtTable";
            GenericControl row = table.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            cell.Style["padding"] = "4px 0px 4px 0px";
            cell.Style["text-align"] = "center";
            cell.Style["border-bottom"] = "1px solid lightgray";
            GenericControl innerTbl = cell.CreateControl("table");
            innerTbl.ClassName = "dtTable";
            innerTbl.Style["width"] = "100%";
            row = innerTbl.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.ClassName = "dtFieldName";
            cell.InnerText = Tr.Translate("Field");
            cell = row.CreateControl("td");
            cell.Style["text-align"] = "right";
            GenericControl img = cell.CreateControl("a");
            // The result attribute values "Cancel" and "OK" are what the form's client code
            // reports back; DT_CloseConfigForm in HandleEvent compares its result with "OK".
            img.Attributes["result"] = "Cancel";
            img.Attributes["title"] = Tr.Translate("Click here to exit without saving data");
            img.ClassName = "close_cross";
            GenericControl span = img.CreateControl("span");
            span.ClassName = "ico18 ico18-delete";   

            row = table.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            cell.Style["border-bottom"] = "1px solid lightgray";
            cell.Style["padding"] = "10px 4px 10px 4px";
            innerTbl = cell.CreateControl("table");
            innerTbl.ClassName = "dtTable";
            innerTbl.Style["width"] = "100%";
            row = innerTbl.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.InnerText = Tr.Translate("Field Caption:");
            cell = row.CreateControl("td");
            cell.Style["padding"] = "0px 4px 0px 4px";
            GenericControl capDiv = cell.CreateControl("input");
            capDiv.ClassName = "dtFieldCap";
            capDiv.Attributes["type"] = "text";
            capDiv.Style["width"] = "500px";

            row = table.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Style["vertical-align"] = "top";
            if (owner.IsRTL)
                cell.Style["border-left"] = "1px solid lightgray";
            else
                cell.Style["border-right"] = "1px solid lightgray";
            GenericControl tblDiv = cell.CreateControl("div");
            tblDiv.ClassName = "dtFieldTableWrap";
            tblDiv.Style["height"] = "200px";
            GenericControl itemTable = tblDiv.CreateControl("table");
            itemTable.ClassName = "dtTable";
            // Placeholder for the distinct-value checkbox list of the selected field.
            itemTable.ID = fieldFormId + "_Items";

            cell = row.CreateControl("td");
            cell.Style["vertical-align"] = "top";
            innerTbl = cell.CreateControl("table");
            innerTbl.ClassName = "dtTable";
            row = innerTbl.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Style["border-bottom"] = "1px solid lightgray";

            GenericControl buttonDiv = cell.CreateControl("div");
            buttonDiv.ClassName = "dtFieldButton";
            if (owner.IsRTL)
                buttonDiv.Style["float"] = "right";
            // Each button's event attribute names a PresentationEventType that HandleEvent
            // handles: DT_ShowPreFilterForm, DT_ShowColorRuleForm and DT_ShowPictureRuleForm.
            buttonDiv.Attributes["event"] = "DT_ShowPreFilterForm";
            buttonDiv.InnerText = Tr.Translate("Prefilter");
            buttonDiv.Attributes["operation"] = "filter";
            buttonDiv = cell.CreateControl("div");
            buttonDiv.ClassName = "dtFieldButton";
            if (owner.IsRTL)
                buttonDiv.Style["float"] = "right";
            buttonDiv.InnerText = Tr.Translate("Color Rule");
            buttonDiv.Attributes["event"] = "DT_ShowColorRuleForm";
            buttonDiv = cell.CreateControl("div");
            buttonDiv.ClassName = "dtFieldButton";
            if (owner.IsRTL)
                buttonDiv.Style["float"] = "right";
            buttonDiv.Attributes["operation"] = "picture_rule";
            buttonDiv.InnerText = Tr.Translate("Picture Rule");
            buttonDiv.Attributes["event"] = "DT_ShowPictureRuleForm";

            row = innerTbl.CreateControl("tr");
            cell = row.CreateControl("td");
            tblDiv = cell.CreateControl("div");
            tblDiv.ClassName = "dtFieldTableWrap";
            tblDiv.Style["width"] = "300px";
            tblDiv.Style["height"] = "166px";
            innerTbl = tblDiv.CreateControl("table");
            // Placeholder for the list of prefilters and rules, filled by CreateFieldItemsTable.
            innerTbl.ID = fieldFormId + "_UserFilters";
            innerTbl.ClassName = "dtTable";
            innerTbl.Style["width"] = "100%";

            row = table.CreateControl("tr");
            row.ClassName = "dtFieldAlignmentRow";
            cell = row.CreateControl("td");
            cell.Style["border-top"] = "1px solid lightgray";
            cell.Style["padding"] = "10px";
            GenericControl alignDiv = cell.CreateControl("div");
            GenericControl alignSpan = alignDiv.CreateControl("span");
            alignSpan.Style["display"] = "inline-block";
            alignSpan.InnerText = Tr.Translate("Text Horizontal Alignment");
            GenericControl alignClear = alignDiv.CreateControl("div");
            alignClear.ClassName = "clear";
            // Option values must stay valid HorizontalAlignment names, because SaveFieldSettings
            // turns the chosen value back with Enum.Parse (case-insensitive).
            GenericControl alignCombo = alignDiv.CreateControl("select");
            alignCombo.ClassName = "dtFieldAlignment";
            alignCombo.Style["display"] = "inline-block";
            alignCombo.Style["width"] = "100px";
            alignCombo.Style["border"] = "1px solid lightgray";
            GenericControl alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Left";
            alignOption.InnerText = Tr.Translate("Left");
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Center";
            alignOption.InnerText = Tr.Translate("Center");
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Right";
            alignOption.InnerText = Tr.Translate("Right");

            cell = row.CreateControl("td");
            cell.Style["padding"] = "10px";
            cell.Style["border-top"] = "1px solid lightgray";
            alignDiv = cell.CreateControl("div");
            alignSpan = alignDiv.CreateControl("span");
            alignSpan.Style["display"] = "inline-block";
            alignSpan.InnerText = Tr.Translate("Data Aggregation Function (if applicable)");
            alignClear = alignDiv.CreateControl("div");
            alignClear.ClassName = "clear";
            // Option values are parsed as DTAggregationFun by SaveFieldSettings and must stay
            // valid names of that enum.
            alignCombo = alignDiv.CreateControl("select");
            alignCombo.ClassName = "dtFieldAggregation";
            alignCombo.Style["display"] = "inline-block";
            alignCombo.Style["width"] = "100px";
            alignCombo.Style["border"] = "1px solid lightgray";
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "None";
            alignOption.InnerText = Tr.Translate("None");
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Count";
            alignOption.InnerText = Tr.Translate("Count");
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Min";
            alignOption.InnerText = Tr.Translate("Min");
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Max";
            alignOption.InnerText = Tr.Translate("Max");
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Average";
            alignOption.InnerText = Tr.Translate("Average");
            alignOption = alignCombo.CreateControl("option");
            alignOption.Attributes["value"] = "Sum";
            alignOption.InnerText = Tr.Translate("Sum");
          
            row = table.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            GenericControl footerDiv = cell.CreateControl("div");
            footerDiv.ClassName = "dtFieldFooter";

            innerTbl = footerDiv.CreateControl("table");
            innerTbl.ClassName = "dtTable";
            innerTbl.Style["width"] = "100%";
            row = innerTbl.CreateControl("tr");
            cell = row.CreateControl("td");
            img = cell.CreateControl("button");
            img.ClassName = "edt_btn fcs"; 
            img.Attributes["result"] = "OK";
            img.InnerText = Tr.Translate("OK");
            img = cell.CreateControl("button");
            img.ClassName = "edt_btn fcs"; 
            img.Attributes["result"] = "Cancel";
            img.InnerText = Tr.Translate("Cancel");
        }
        /// <summary>
        /// Writes one tr per pivot row of the current page (StartRow to EndRow inclusive), walking
        /// the row-field columns left to right. A non-null value opens a header cell that may span
        /// downward with rowSpan or sideways when collapsed; a null value means the cell is covered
        /// by a span from above. The table gets no data rows when the pivot is empty.
        /// </summary>
        private void FillRowHeadersTable(GenericControl aTable)
        {
            int rowCnt = dataTable.DTDef.RowFields.Count;
            if (dataTable.DsPivot.Count == 0)
                return;

            // Thread culture, used to format header values for display.
            var site_cult = System.Threading.Thread.CurrentThread.CurrentCulture;

            // Pages were built earlier by CreatePages; Pager.CurrentPage selects the row range.
            DTPage page = dataTablePO.Pages[dataTablePO.Pager.CurrentPage];
            for (int itRow = page.StartRow; itRow <= page.EndRow; itRow++)
            {
                AlfaDataSetRow row = Ds[itRow];
                GenericControl tRow = aTable.CreateControl("tr");
                tRow.ClassName = "dtHeaderRow";
                // ir carries the pivot row index for the client.
                tRow.Attributes["ir"] = itRow.ToString();
                tRow.Style["height"] = "27px";

                GenericControl td = null;
                if (!dataTable.HasRowFields)
                {
                    td = tRow.CreateControl("td");
                    td.ClassName = "dtRowNum";
                    // Without row fields the row shows a 1-based number: pivot row 0 displays "1".
                    td.InnerText = (itRow + 1).ToString();
                }

                int cntAreas = 0;
                int jCol = 0;
                while (jCol < rowCnt)
                {
                    AlfaValue val = Ds[itRow][jCol];
                    AlfaDataSetCellInfo cInfo = Ds[itRow].GetCellInfo(jCol);
                    // Null marks a cell covered by a group that began on an earlier row.
                    if (val == null)
                    {
                        // Only on the page's first row is a covered cell turned into a spanning
                        // cell, so a group that started on an earlier page still gets a header on
                        // this one; on later rows the span from above already covers it.
                        if (jCol < rowCnt && itRow == page.StartRow)
                        {
                            DTArea parArea = GetRowParentArea(itRow, jCol);
                            if (parArea != null)
                            {
                                if (parArea.Expanded)
                                {
                                    td = tRow.CreateControl("td");
                                    td.ClassName = "dtRowHC";
                                    AddDirectionClass(td, false);
                                    td.Attributes["irow"] = itRow.ToString();
                                    td.Attributes["ilr"] = itRow.ToString();
                                    td.Attributes["icol"] = jCol.ToString();
                                    // Span runs from this row to the parent area's end, shrunk by
                                    // rows hidden inside collapsed sub-groups (see
                                    // GetRowHeaderRowSpan).
                                    td.Attributes["rowSpan"] = GetRowHeaderRowSpan(itRow, parArea.End, jCol + 1).ToString();
                                    // Title is the nearest non-null value above in this column,
                                    // i.e. the caption of the group that began earlier.
                                    td.Attributes["title"] = GetRowTitle(itRow, jCol);
                                    ApplyColorRule(cInfo, td);
                                    cntAreas++;
                                }
                            }
                        }
                    }
                    else
                    {
                        string str = "";
                        // Undefined values stay as an empty string.
                        if (val.Defined())
                            str = AlfaDataTable.GetValueAsString(val, site_cult);

                        td = tRow.CreateControl("td");
                        td.ClassName = "dtRowHC";
                        AddDirectionClass(td, false);
                        // Reference values get the dtObj class and alfaref attribute so the client
                        // can tell row-header objects apart.
                        SetCellObjectRef(td, val, "Row");
                        // GetRowArea also sets area.Expanded from the stored tree state.
                        DTArea area = GetRowArea(itRow, jCol);
                        if (area != null)
                        {
                            int AreaEnd = area.End;
                            td.Attributes["irow"] = itRow.ToString();
                            // ilr is the last pivot row of the group; irow and ilr are equal for
                            // single-row cells.
                            td.Attributes["ilr"] = AreaEnd.ToString();
                            // A group covering more than one row gets the toggle image and a
                            // caption div; a single-row area falls to the plain text branch.
                            if(AreaEnd > itRow)
                            {
                                // The span is clamped to the page end: an area of rows 10 to 40 on
                                // a page ending at 24 spans only up to row 24.
                                int itRow2 = Math.Min(area.End, page.EndRow);
                                td.Attributes["icol"] = jCol.ToString();
                                td.Style["vertical-align"] = "top";
                                GenericControl img = td.CreateControl("img");
                                img.ClassName = "dtRTS";
                                GenericControl div = td.CreateControl("div");
                                div.ClassName = "dtCapTxt";
                                ApplyPictureRule(cInfo, div, str);
                                
                                ApplyColorRule(cInfo, td);
                                // Collapsed: the cell spans all remaining row-field columns, e.g.
                                // 3 row fields at jCol 1 give colspan 2. itRow jumps to area.End
                                // and break leaves the column loop, so the for loop's increment
                                // resumes at the first row after the group.
                                if (!area.Expanded)
                                {
                                    td.Attributes["exp"] = "0";
                                    img.Attributes["src"] = "img/maximize.gif";
                                    td.Attributes["colspan"] = (rowCnt - jCol).ToString();
                                    itRow = area.End;
                                    break;
                                }
                                else
                                {
                                    // Expanded: the span counts rows from here to the clamped end,
                                    // minus those folded away by collapsed inner groups.
                                    int rSpan = GetRowHeaderRowSpan(itRow, itRow2, jCol + 1);
                                    td.Attributes["rowSpan"] = rSpan.ToString();
                                    img.Attributes["src"] = "img/minimize.gif";

                                }
                            }
                            else
                            {
                                ApplyPictureRule(cInfo, td, str);
                                ApplyColorRule(cInfo, td);
                            }
                        }
                        else
                        {
                            // Cells with no area record span only their own row.
                            td.Attributes["irow"] = itRow.ToString();
                            td.Attributes["ilr"] = itRow.ToString();
                            ApplyPictureRule(cInfo, td, str);
                            ApplyColorRule(cInfo, td);
                        }
                        cntAreas++;
                    }
                    jCol++;
                }
            }
        }
        /// <summary>
        /// Walks upward from iRow to row 0 in one column and returns the first non-null value as
        /// text, or "" when every cell above is null.
        /// </summary>
        private string GetRowTitle(int iRow, int jCol)
        {
            for (int i = iRow; i >= 0; i--)
            {
                AlfaValue val = Ds[i][jCol];
                if(val != null)
                    return val.ToString();
            }
            return "";
        }
        /// <summary>
        /// Areas are keyed "row_column"; row 12, column 1 looks up "12_1". A found area is marked
        /// expanded by default and then, only if it spans more than one row, given the stored state
        /// from CheckAreaExpand. The area object is changed in place.
        /// </summary>
        private DTArea GetRowArea(int iRow, int iCol)
        {
            string key = iRow.ToString() + "_" + iCol.ToString();
            DTArea area = dataTable.Areas[key] as DTArea;
            if (area != null)
            {
                area.Expanded = true;
                if(area.End > area.Start)
                    CheckAreaExpand(area, iCol);
            }
            return area;
        }
        /// <summary>
        /// Scans upward from iRow for the nearest key "i_iCol" that has an area record and applies
        /// the stored expand state to it; null when no row at or above has one.
        /// </summary>
        private DTArea GetRowParentArea(int iRow, int iCol)
        {
            DTArea area = null;

            for(int i = iRow; i >= 0; i--)
            {
                area = dataTable.Areas[(i.ToString() + "_" + iCol.ToString())] as DTArea;
                if (area != null)
                {
                    break;
                }
            }
            if(area != null)
                CheckAreaExpand(area, iCol);

            return area;
        }
        /// <summary>
        /// A temporary DTCell is built only for its HashKey, which is the key of Settings.Cells.
        /// When no stored cell exists the area keeps its current Expanded value.
        /// </summary>
        private void CheckAreaExpand(DTArea anArea, int iCol)
        {
            DTCell cell = new DTCell(DTFieldType.Row, anArea.Start, iCol);
            cell = dataTablePO.Settings.Cells[cell.HashKey] as DTCell;
            if (cell != null)
                anArea.Expanded = cell.Expanded;

        }
        /// <summary>
        /// Counts the rows a header spanning aStartRow to anEndRow must cover once collapsed inner
        /// groups in columns aCol and beyond fold away. Example: rows 10 to 20 with a collapsed
        /// group at rows 12 to 15: 10 - (15 - 12) = 7, plus 1 gives 8 visible rows (10, 11, 12, 16
        /// to 20).
        /// </summary>
        private int GetRowHeaderRowSpan(int aStartRow, int anEndRow, int aCol)
        {
            int rowCnt = dataTable.DTDef.RowFields.Count;
            // Starts as the row distance; the +1 at the end turns it into a row count.
            int rowSpan = anEndRow - aStartRow;
            for (int i = aStartRow; i <= anEndRow; i++) // walk thru rows
            {
                for (int j = aCol; j < rowCnt; j++) // walk thru cols
                {
                    // Only groups with a stored cell marked not expanded reduce the span; groups
                    // with no stored cell count as expanded.
                    DTArea area = dataTable.Areas[(i.ToString() + "_" + j.ToString())] as DTArea;
                    if (area != null)
                    {
                        DTCell cell = FindCell(DTFieldType.Row, i, j);
                        if (cell != null && !cell.Expanded)
                        {
                            // minus collapsed rows
                            int r1 = Math.Max(aStartRow, area.Start);
                            // The collapsed range is clipped to the span window, so a group
                            // straddling aStartRow or anEndRow only removes its overlap.
                            int r2 = Math.Min(area.End, anEndRow);
                            rowSpan -= r2 - r1;
                            // Setting i to r2 makes the outer loop resume after the collapsed
                            // group, so its inner rows are not counted twice; break stops checking
                            // deeper columns for this row.
                            i = r2;
                            break;

                        }
                    }

                }

            }
            return rowSpan + 1;
        }
        /// <summary>
        /// Adds dt_rtl or dt_ltr from owner.IsRTL; with bInverse the class is swapped. Containers
        /// in CreateContainer pass true, single cells pass false.
        /// </summary>
        private void AddDirectionClass(GenericControl td, bool bInverse)
        {
            if (!bInverse)
            {
                if (owner.IsRTL)
                    td.AddClass("dt_rtl");
                else
                    td.AddClass("dt_ltr");
            }
            else
            {
                if (owner.IsRTL)
                    td.AddClass("dt_ltr");
                else
                    td.AddClass("dt_rtl");
            }
        }
        /// <summary>
        /// Writes the caption row shared by the scrolling and the fixed row-header tables. With no
        /// row fields it is a single "Number" cell; otherwise one cell per row field with sort
        /// arrow, caption and filter icon. It is called on every render, including
        /// RecreateRowHeaders.
        /// </summary>
        private void FillFixedRowHeaderTable(GenericControl aTable)
        {
            GenericControl tRow = aTable.CreateControl("tr");
            tRow.ClassName = "dtHeaderRow";
            if (dataTable.DTDef.RowFields.Count == 0)
            {
                GenericControl td = tRow.CreateControl("td");
                td.ClassName = "dtRowNum";
                td.Style["border-bottom-style"] = "none";
                td.Style["text-align"] = "center";
                td.InnerText = Tr.Translate("Number");
            }
            else
            {
                for (int i = 0; i < dataTable.DTDef.RowFields.Count; i++)
                {
                    DTField field = dataTable.DTDef.RowFields[i];

                    GenericControl td = tRow.CreateControl("td");
                    td.ClassName = "dtRowHC";
                    AddDirectionClass(td, false);
                    td.Style["text-align"] = "center";
                    td.Style["border-bottom-style"] = "none";
                    GenericControl div = td.CreateControl("table");
                    div.ClassName = "dtFixCellTable";
                    // field-type and field guid let the client identify which field was clicked,
                    // as on the filter strip chips.
                    div.Attributes["field-type"] = field.FieldType.ToString();
                    div.Attributes["field"] = field.Guid;
                    
                    GenericControl divTr = div.CreateControl("tr");
                    GenericControl divTd = divTr.CreateControl("td");
                    GenericControl sortDiv = divTd.CreateControl("img");
                    sortDiv.ClassName = "dtSortImg";
                    if (field.SortOrder == SqlSortOrder.Ascending)
                        sortDiv.Attributes["src"] = "img/arrow_up.png";
                    else
                        sortDiv.Attributes["src"] = "img/arrow_down.png";
                    divTd = divTr.CreateControl("td");
                    string capt = GetFieldTranslatedCaption(field);
                    capt = CleanInvalidXmlChars(capt);
                    divTd.InnerText = capt;
                    divTd = divTr.CreateControl("td");
                    divTd.Style["text-align"] = "right";
                    GenericControl filterDiv = divTd.CreateControl("div");
                    filterDiv.ClassName = "dtFilterDiv";

                    GenericControl img = filterDiv.CreateControl("img");
                    img.Attributes["src"] = "img/filter.png";
                    // Same prefilter marker test as in CreateFilterArea, read here through the
                    // RowFields list.
                    if (dataTable.DTDef.RowFields[i].ContentFilter.Items.Count > 0 ||
                        dataTable.DTDef.RowFields[i].FilterItems.Count > 0)
                    {
                        filterDiv.Style["width"] = "28px";
                        img.Style["display"] = "inline-block";
                        img.Style["float"] = "left";
                        GenericControl prefilteredDiv = filterDiv.CreateControl("div");
                        prefilteredDiv.ClassName = "dtDefinedFilter";
                    }
                }
            }
        }
        /// <summary>
        /// Clears the flags on every top-level header first and then applies the stored expand
        /// state recursively. Both must run before any code reads Display or Expanded, which is why
        /// DT_GetColHeaderPage and CreateContainer call it before paging.
        /// </summary>
        private void InitializeColHeaders()
        {
            for (int i = 0; i < dataTable.Columns.Count; i++)
                dataTable.Columns[i].ClearFlags();
            for (int i = 0; i < dataTable.Columns.Count; i++)
                InitializeColHeader(dataTable.Columns[i], true);
        }
        /// <summary>
        /// Leaves return at once. For a parent, j is the leaf index of its first column: Area.Start
        /// 5 with 2 row fields gives j = 3. A stored collapsed cell at (Level, j) marks the header
        /// collapsed and hides its children. After recursing, a displayed header turns
        /// endCols[j].Display on, so even a collapsed group keeps its first leaf as a visible
        /// column.
        /// </summary>
        private void InitializeColHeader(DTHeader aHeader, bool bVisible)
        {
            if (aHeader.Children.Count == 0)
                return;

            int rowCount = dataTable.DTDef.RowFields.Count;
            int j = aHeader.Area.Start - rowCount;
            DTCell cell = FindCell(DTFieldType.Column, aHeader.Level, j);
            if (cell != null && !cell.Expanded)
            {
                aHeader.Expanded = false;
                for (int i = 0; i < aHeader.Children.Count; i++)
                    aHeader.Children[i].SetDisplayFlag(false);
            }

            // bVisible is cleared below a collapsed header and passed down the recursion.
            if (bVisible)
                bVisible = aHeader.Expanded;

            for (int i = 0; i < aHeader.Children.Count; i++)
                InitializeColHeader(aHeader.Children[i], bVisible);
            if (aHeader.Display)
                endCols[j].Display = true;
        }
        /// <summary>
        /// Builds the column-header table for the leaves aPage.StartCol to EndCol. Each displayed
        /// leaf adds a col of its width and a leaf cell in the row for its level, then climbs its
        /// ancestors adding one spanning cell per ancestor per page. Row heights come from the
        /// client (heights) or default to 32px.
        /// </summary>
        private void FillColHeaderTable(GenericControl aTable, DTPage aPage, float[] heights)
        {
            aTable.ClassName = "dtHeaderTable";
            aTable.ID = "ColHeaderPage_" + dataTablePO.Id;
            if (owner.IsRTL)
                aTable.Style["right"] = "0px";
            else
                aTable.Style["left"] = "0px";

            // Supplied heights come from a client request; those tables also get nowrap and
            // ellipsis styling.
            if (heights != null)
            {
                aTable.Style["white-space"] = "nowrap";
                aTable.Style["overflow"] = "hidden";
                aTable.Style["text-overflow"] = "ellipsis";
            }

            // The styled but empty table is returned when there are no leaf columns.
            if (endCols.Count == 0)
                return;
            GenericControl colGroup = aTable.CreateControl("colgroup");
            int rowCount = dataTable.DTDef.RowFields.Count;
            // One row per column field plus the leaf row; without column fields the extra row is
            // dropped, which is why j is decremented below in the same case.
            int colCount = dataTable.DTDef.ColFields.Count + 1;
            if (!dataTable.HasColFields)
                colCount--;

            if (heights == null)
            {
                heights = new float[colCount];
                for (int rowIt = 0; rowIt < colCount; rowIt++)
                    heights[rowIt] = 32f;
            }

            List<GenericControl> tRows = new List<GenericControl>();
            float sumHeight = 0;
            for (int rowIt = 0; rowIt < colCount; rowIt++)
            {
                GenericControl tRow = aTable.CreateControl("tr");
                tRow.ClassName = "dtHeaderRow";
                tRow.Attributes["ir"] = rowIt.ToString();

                tRows.Add(tRow);
                // heights has always been assigned by this point, so every row gets an explicit
                // height and adds to sumHeight.
                if (heights != null)
                {
                    tRow.Style["height"] = heights[rowIt].ToString("F2", CultureInfo.InvariantCulture) + "px";
                    sumHeight += heights[rowIt];
                }
            }

            Hashtable rowSpanned = new Hashtable();
            float sumWidth = 0;
            for (int itCol = aPage.StartCol; itCol <= aPage.EndCol; itCol++)
            {
                DTHeader theEndCol = endCols[itCol];
                int j = theEndCol.Level;
                if (!dataTable.HasColFields)
                    j--;
                // Leaves hidden by a collapsed parent are skipped, except the page's first column,
                // which is always rendered so a page that starts inside a collapsed group still
                // has a column to anchor.
                if (!theEndCol.Display && itCol != aPage.StartCol)
                    continue;
                GenericControl colC = colGroup.CreateControl("col");
                // Width is looked up by leaf index; in Complex mode it repeats per data field (see
                // GetColHeaderCellWidth).
                float colWidth = GetColHeaderCellWidth(itCol);

                sumWidth += colWidth;
                colC.Style["width"] = colWidth.ToString("F2", CultureInfo.InvariantCulture) + "px";

                GenericControl td = tRows[j].CreateControl("td");
                td.ClassName = "dtColLHC";
                AddDirectionClass(td, false);
                
                td.Attributes["ipos"] = itCol.ToString();
                td.Attributes["lpos"] = itCol.ToString();

                // A leaf under a collapsed parent is still emitted, but hidden; setting Hidden
                // makes CreateContentPage1 render blank data cells for it.
                if (theEndCol.HasCollapsedParent())
                {
                    td.Style["display"] = "none";
                    theEndCol.Hidden = true;
                }
                else
                {
                    string capt = theEndCol.Name;
                    // Leaves with a field show the field caption; other leaves show the header
                    // name.
                    if (theEndCol.Children.Count == 0 && theEndCol.Field != null)
                        capt = GetFieldTranslatedCaption(theEndCol.Field);
                    td.InnerText = CleanInvalidXmlChars(capt);
                }

                DTHeader anHeader = theEndCol.Parent;
                // A leaf directly under nothing or under a dummy header needs no ancestor cells.
                if (anHeader == null || anHeader.IsDummy)
                    continue;
                while (anHeader != null)
                {
                    // rowSpanned holds header Ids already emitted on this page, so an ancestor
                    // shared by many leaves gets one cell, and the climb stops at the first one
                    // already done.
                    if (rowSpanned.Contains(anHeader.Id))
                        break;
                    rowSpanned[anHeader.Id] = anHeader;
                    // j is decremented before the Display test, so the row index keeps tracking
                    // the level even when a hidden ancestor emits no cell.
                    j--;
                    if (!anHeader.Display)
                    {
                        anHeader = anHeader.Parent;
                        continue;
                    }
                    td = tRows[j].CreateControl("td");
                    td.ClassName = "dtColHC";
                    AddDirectionClass(td, false);

                    // Collapsed headers stretch to the bottom row: 3 header rows and Level 1 give
                    // rowspan 2. Expanded headers stay one row high.
                    int rowSpan = GetColHeaderRowSpan(anHeader, colCount);
                    if (rowSpan > 1)
                        td.Attributes["rowspan"] = rowSpan.ToString();
                    // Colspan counts displayed leaves of this header inside the page; a value of 1
                    // is left out.
                    int colSpan = GetHeaderColSpan(anHeader, aPage.StartCol, aPage.EndCol);
                    if(colSpan != 1)
                        td.Attributes["colspan"] = colSpan.ToString(CultureInfo.InvariantCulture);

                    // ipos and lpos give the header's first and last leaf indexes, derived by
                    // removing the row-field offset from its area.
                    int itPos = anHeader.Area.Start - rowCount;
                    int jPos = anHeader.Area.End - rowCount;
                    td.Attributes["ipos"] = itPos.ToString();
                    td.Attributes["lpos"] = jPos.ToString();
                    string capt = anHeader.Name;
                    // The "(blank)" placeholder name is shown as empty text.
                    if (capt == "(blank)")
                        capt = "";
                    if(anHeader.Children.Count == 0)
                        capt = GetFieldTranslatedCaption(anHeader.Field);
                    if (!anHeader.IsDummy)
                        td.Attributes["title"] = CleanInvalidXmlChars(capt);
                    // An ancestor whose first leaf lies before this page (or a dummy one) gets
                    // only a non-breaking space: for a header over leaves 3 to 8 on a page
                    // starting at 5, the cell spans the visible leaves without a toggle. The
                    // toggle image appears only on the page that holds the header's first leaf.
                    if (anHeader.IsDummy || anHeader.Area.Start - rowCount != itCol)
                    {
                        anHeader = anHeader.Parent;
                        td.InnerHtml = "&nbsp;";
                        continue;
                    }
                    {
                        GenericControl img = td.CreateControl("img");
                        // exp "0" or "1" with the matching image tells the client which way the
                        // toggle goes.
                        if (!anHeader.Expanded)
                        {
                            img.Attributes["src"] = "img/maximize.gif";
                            td.Attributes["exp"] = "0";
                        }
                        else
                        {
                            img.Attributes["src"] = "img/minimize.gif";
                            td.Attributes["exp"] = "1";
                        }
                        img.ClassName = "dtCTS";
                        GenericControl div = td.CreateControl("div");
                        div.ClassName = "dtCapTxt";
                        SetCellObjectRef(td, anHeader.Value, "Column");
                        ApplyPictureRule(anHeader.CellInfo, div, capt);
                        ApplyColorRule(anHeader.CellInfo, td);
                    }

                    anHeader = anHeader.Parent;
                }
            }
            // The rendered leaf range is recorded on the table so the client knows which slice it
            // holds.
            aTable.Attributes["startCol"] = aPage.StartCol.ToString();
            aTable.Attributes["endCol"] = aPage.EndCol.ToString();
            aTable.Style["table-layout"] = "fixed";
            aTable.Style["width"] = sumWidth.ToString("F2", CultureInfo.InvariantCulture) + "px";
            // sumHeight is zero only when there are no header rows; the height style is then left
            // out.
            if(sumHeight != 0)
                aTable.Style["height"] = sumHeight.ToString("F2", CultureInfo.InvariantCulture) + "px";
        }
       
        private void ApplyColorRule(AlfaDataSetCellInfo aCellInfo, GenericControl aCtrl)
        {
            // A null cell info leaves the control's colors untouched. IsColorEmpty comes from the
            // base class.
            if (aCellInfo != null)
            {
                // If color was assigned to cell aCtrl's style is applied, othercase aStyle background and 
                // text color remains the same as inherited from aCtrl container
                if (!IsColorEmpty(aCellInfo.BgColor))
                    aCtrl.Style["background-color"] = ColorTranslator.ToHtml(aCellInfo.BgColor);
                if (!IsColorEmpty(aCellInfo.FgColor))
                    aCtrl.Style["color"] = ColorTranslator.ToHtml(aCellInfo.FgColor);
            }
        }
        /// <summary>
        /// Renders a header value as text, icon, icon followed by text, or text followed by icon,
        /// according to the cell's subtype. Without cell info or with a non-icon subtype it writes
        /// plain text.
        /// </summary>
        private void ApplyPictureRule(AlfaDataSetCellInfo aCellInfo, GenericControl aCtrl, string aStr)
        {
            if (aCellInfo != null && AlfaDataSetColInfo.IsIconSubtype(aCellInfo.SubType))
            {
                switch (aCellInfo.SubType)
                {
                    case AlfaDataSetColSubType.Icon:
                        {
                            DSIconInfo info = AlfaDataSet.GetIconName(ms, aCellInfo, aStr); // Lookup icon by name with given cell color
                            // When no icon name is found, the Icon subtype shows the value as text
                            // instead.
                            if (info == null || String.IsNullOrEmpty(info.picName))
                            {
                                aCtrl.InnerText = CleanInvalidXmlChars(aStr);
                            }
                            else
                            {
                                aCtrl.Controls.Clear();
                                aCtrl.Style["text-align"] = "center";
                                GenericControl img = aCtrl.CreateControl("img");
                                img.ClassName = "ds_img";
                                img.Attributes["src"] = info.picPath;
                                img.Style["width"] = info.width.ToString() + "px";
                                img.Style["height"] = info.height.ToString() + "px";
                                if (info.altText != "")
                                    img.Attributes["alt"] = info.altText;      
                            }
                        } 
                        break;
                    case AlfaDataSetColSubType.IconText:
                        {
                            DSIconInfo info = AlfaDataSet.GetIconName(ms, aCellInfo, aStr); // Lookup icon by name with given cell color
                            // For IconText and TextIcon, a failed lookup breaks out and writes
                            // nothing, so aCtrl keeps whatever it already contained.
                            if (info == null || String.IsNullOrEmpty(info.picName))
                            {
                                break;
                            }
                            // Existing children are removed before the image goes in, so only the
                            // icon and optional text remain.
                            aCtrl.Controls.Clear();
                            GenericControl img = aCtrl.CreateControl("img");
                            img.ClassName = "ds_img";
                            img.Attributes["src"] = info.picPath;
                            img.Style["width"] = info.width.ToString() + "px";
                            img.Style["height"] = info.height.ToString() + "px";
                            if (info.altText != "")
                                img.Attributes["alt"] = info.altText;
                            if (!String.IsNullOrEmpty(aStr))
                            {

                                // The text span comes after the image; ds_img_txt_r and
                                // ds_img_txt_l tell the two layouts apart.
                                GenericControl span = aCtrl.CreateControl("span");
                                span.ClassName = "ds_img_txt_r";
                                span.InnerText = CleanInvalidXmlChars(aStr);
                            }

                        }
                        break;
                    case AlfaDataSetColSubType.TextIcon:
                        {
                            aCtrl.Controls.Clear();

                            DSIconInfo info = AlfaDataSet.GetIconName(ms, aCellInfo, aStr); // Lookup icon by name with given cell color
                            if (info == null || String.IsNullOrEmpty(info.picName))
                            {
                                break;
                            }
                            aCtrl.Controls.Clear();

                            if (!String.IsNullOrEmpty(aStr))
                            {

                                GenericControl span = aCtrl.CreateControl("span");
                                span.ClassName = "ds_img_txt_l";
                                span.InnerText = CleanInvalidXmlChars(aStr);
                            }

                            GenericControl img = aCtrl.CreateControl("img");
                            img.ClassName = "ds_img";
                            img.Attributes["src"] = info.picPath;
                            img.Style["width"] = info.width.ToString() + "px";
                            img.Style["height"] = info.height.ToString() + "px";
                            if (info.altText != "")
                                img.Attributes["alt"] = info.altText;
                        }
                        break;
                    default:
                        aCtrl.InnerText = CleanInvalidXmlChars(aStr);
                        break;
                }
            }
            else
                aCtrl.InnerText = CleanInvalidXmlChars(aStr);
        }
        /// <summary>
        /// Returns the stored tree state for a row or column position, or null when nothing was
        /// stored there; callers treat null as expanded.
        /// </summary>
        private DTCell FindCell(DTFieldType aPosType, int aRow, int aCol)
        {
            DTCell cell = 
                new DTCell(aPosType, aRow, aCol);

            cell = dataTablePO.Settings.Cells[cell.HashKey] as DTCell;
            return cell;
        }
        /// <summary>
        /// Collapsed headers fill every row from their level down: 3 rows and Level 1 give 2.
        /// </summary>
        private int GetColHeaderRowSpan(DTHeader aHeader, int aRowCount)
        {
            if (aHeader.Expanded)
                return 1;
            return aRowCount - aHeader.Level;
        }
        /// <summary>
        /// Counts the page columns a header must span. Its leaf range is clipped to the page,
        /// displayed leaves are counted, and the first clipped leaf always counts. Example: area 7
        /// to 12 with 2 row fields is leaves 5 to 10; clipped to a page 0 to 8 gives 5 to 8, and
        /// with leaf 6 hidden the span is 3. At least 1 is returned.
        /// </summary>
        private int GetHeaderColSpan(DTHeader aHeader, int aStartCol, int anEndCol)
        {
            int span = 0;
            int rowCount = dataTable.DTDef.RowFields.Count;
            int r1 = aHeader.Area.Start - rowCount;
            r1 = Math.Max(aStartCol, r1);
            int r2 = aHeader.Area.End - rowCount;
            r2 = Math.Min(anEndCol, r2);

            for (int i = r1; i <= r2; i++)
            {
                if (endCols[i].Display)
                    span++;
                else
                {
                    // The first leaf counts even when hidden, matching FillColHeaderTable, which
                    // always renders the page's first column.
                    if (i == r1)
                        span++;
                }
            }
            if (span == 0)
                span = 1;
            return span;
        }
        /// <summary>
        /// Parses row heights sent by the client, e.g. "32;40.5" gives {32, 40.5}. Null or empty
        /// input returns null so FillColHeaderTable falls back to 32px rows; a value that is not an
        /// invariant-culture number throws.
        /// </summary>
        private float[] ParseRowHeights(string aStr)
        {
            if (String.IsNullOrEmpty(aStr))
                return null;

            AlfaStrArray heights = new AlfaStrArray(aStr, ";");
            float[] result = new float[heights.Count];
            for (int i = 0; i < heights.Count; i++)
                result[i] = float.Parse(heights[i], CultureInfo.InvariantCulture);

            return result;
        }
        /// <summary>
        /// Chooses a leaf range from the event's operation and builds the header table for it.
        /// "scroll" uses a pixel window x1 to x2; "tree" starts at a given column, fills a width
        /// and keeps the client's offset; "tree_all_col" starts at column 0. The chosen range is
        /// copied into aPage for the caller.
        /// </summary>
        private GenericControl CreateColHeaderPage(PresentationEvent ev, DTPage aPage)
        {
            string op = ev.XmlAttributes["operation"];
            DTPage page = null;
            if(op == "scroll")
            {
                float x1 = float.Parse(ev.XmlAttributes["x1"], CultureInfo.InvariantCulture);
                float x2 = float.Parse(ev.XmlAttributes["x2"], CultureInfo.InvariantCulture);
                page = CalculateColHeaderPage(x1, x2);
            }
            else if (op == "tree")
            {
                int startCol = int.Parse(ev.XmlAttributes["startCol"], CultureInfo.InvariantCulture);
                float width = float.Parse(ev.XmlAttributes["width"], CultureInfo.InvariantCulture);
                page = CalculateColHeaderPage(startCol, width);
                float offset = float.Parse(ev.XmlAttributes["offset"], CultureInfo.InvariantCulture);
                page.Offset = offset;
            }
            else if (op == "tree_all_col")
            {
                float width = float.Parse(ev.XmlAttributes["width"], CultureInfo.InvariantCulture);
                page = CalculateColHeaderPage(0f, width);
                page.Offset = 0;
            }

            string rowHeigts = ev.XmlAttributes["colheader_rows"];
            float[] heigths = ParseRowHeights(rowHeigts);
            // Copying into aPage lets the DT_GetColHeaderPage case render the content table for
            // exactly the same leaves. The start is clamped to 0 because the pixel-window search
            // returns -1 when no column reaches the window start.
            aPage.StartCol = Math.Max(0, page.StartCol);
            aPage.EndCol = page.EndCol;
            
            GenericControl tHeader = new GenericControl(owner, "table");
            FillColHeaderTable(tHeader, aPage, heigths);
            
            // Offset is the pixel position of the first rendered leaf, so the client can place the
            // slice.
            tHeader.Attributes["offset"] = page.Offset.ToString("F2", CultureInfo.InvariantCulture);
            // After tree operations the set of displayed leaves changes, so the new total width is
            // sent for resizing the scroll bar.
            if (op == "tree" || op == "tree_all_col")
            {
                float totWidth = CalculateColHeaderTotalWidth();
                tHeader.Attributes["total_width"] = totWidth.ToString("F2", CultureInfo.InvariantCulture);
            }
            return tHeader;
        }
        /// <summary>
        /// Returns a leaf's pixel width. In Complex mode the index is folded onto a data field, so
        /// all repetitions of one data field share its width. A stored width keyed by the data
        /// field's ColName wins; leaves with no matching data field use colHeaderCellWidth.
        /// </summary>
        private float GetColHeaderCellWidth(int iCol)
        {
            int rowsCount = dataTable.DTDef.ColFields.Count;
            if (dataTablePO.Config.ColResizeMode == "Complex")
                iCol = GetColVirtualIndex(iCol);
            if (dataTable.DTDef.DataFields.Count == 0 || iCol >= dataTable.DTDef.DataFields.Count)
                return colHeaderCellWidth;
            DTField dataField = dataTable.DTDef.DataFields[iCol];
            object o = dataTable.DTDef.ColWidths[dataField.ColName];
            // ColWidths holds boxed floats written by the DT_ResizeCol case.
            if (o != null)
                return (float)o;
            
            return colHeaderCellWidth;
        }

        /// <summary>
        /// Folds a leaf index onto the data field list, i.e. iCol modulo the data field count: iCol
        /// 7 with 3 data fields gives floor(7 / 3) = 2 and 7 - 6 = 1. Indexes below the count come
        /// back unchanged.
        /// </summary>
        private int GetColVirtualIndex(int iCol)
        {
            int dsCols = dataTable.DTDef.DataFields.Count;
            if (iCol >= dsCols)
            {
                double nPages = Math.Floor(iCol * 1f / (dsCols * 1f));
                iCol -= (int)(nPages * dsCols);
                return iCol;
            }
            return iCol;
        }

        /// <summary>
        /// Builds the data-cell table for aPage's leaves and for the pivot rows named in the
        /// event's "rows" attribute. Each entry reads "row:height", or has a third part to mark the
        /// row hidden; "4:27;5:27:x" renders row 4 normally and row 5 as blanks. Column widths
        /// follow the same lookup as the header so the two tables line up.
        /// </summary>
        private GenericControl CreateContentPage1(PresentationEvent ev, DTPage aPage)
        {
            int rowCount = dataTable.DTDef.RowFields.Count;
            GenericControl table = new GenericControl("table");
            table.ClassName = "dtContentTable";
            table.Style["table-layout"] = "fixed";
            GenericControl colGroup = table.CreateControl("colgroup");
            float sumWidth = 0;
            for (int jCol = aPage.StartCol; jCol <= aPage.EndCol; jCol++)
            {
                DTHeader theEndCol = endCols[jCol];
                // Unlike the header, content skips every non-displayed leaf, including a page's
                // first one.
                if (!theEndCol.Display)
                    continue;
                float colWidth = GetColHeaderCellWidth(jCol);
                sumWidth += colWidth;
                GenericControl col = colGroup.CreateControl("col");
                col.Style["width"] = colWidth.ToString(CultureInfo.InvariantCulture) + "px";
            }
            string rows = ev.XmlAttributes["rows"];
            AlfaStrArray rowsArr = new AlfaStrArray(rows, ";");
            float sumHeight = 0;
            for (int i = 0; i < rowsArr.Count; ++i)
            {
                AlfaStrArray rowAttr = new AlfaStrArray(rowsArr[i], ":");
                // rowAttr[0] is the pivot row index and rowAttr[1] the row height in pixels.
                int irow = int.Parse(rowAttr[0]);
                GenericControl tRow = table.CreateControl("tr");
                tRow.Style["height"] = rowAttr[1] + "px";
                sumHeight += float.Parse(rowAttr[1], CultureInfo.InvariantCulture);
                if(rowAttr.Count == 3)
                    tRow.ClassName = "dtHidden";
                for (int jCol = aPage.StartCol; jCol <= aPage.EndCol; jCol++)
                {
                    DTHeader theEndCol = endCols[jCol];
                    if (!theEndCol.Display)
                        continue;
                    // Adds the row-field offset to reach the pivot column: leaf 0 with 2 row
                    // fields is pivot column 2.
                    int jcCol = jCol + rowCount;
                    // Leaves under a collapsed header and rows flagged hidden get a blank dtHidden
                    // cell, so the grid keeps its shape.
                    if (theEndCol.Hidden || rowAttr.Count == 3)
                    {
                        GenericControl td = tRow.CreateControl("td");
                        td.ClassName = "dtdc dtHidden";
                        AddDirectionClass(td, false);
                        td.InnerHtml = "&nbsp;";
                        continue;
                    }
                    AlfaValue val = dataTablePO.DataTable.DsPivot[irow][jcCol];
                    if (val == null)
                    {
                        GenericControl td = tRow.CreateControl("td");
                        td.ClassName = "dtdc";
                        AddDirectionClass(td, false);
                        td.InnerHtml = "&nbsp;";
                        continue;
                    }

                    // Cell info carries the value format and, for data columns, the field's
                    // alignment used by CreateCell.
                    AlfaDataSetCellInfo 
                    cInfo = GetCellInfo(irow, jcCol);
                    GenericControl td2 = CreateCell(owner.App, tRow, cInfo, val, false);
                    SetCellObjectRef(td2, val, "Data");
                }

            }
           
            table.Style["table-layout"] = "fixed";
            table.Style["width"] = sumWidth.ToString(CultureInfo.InvariantCulture) + "px";
            table.Style["height"] = sumHeight.ToString(CultureInfo.InvariantCulture) + "px";
            return table;
        }
        /// <summary>
        /// Returns the pivot cell's info, or a new one for the column, completed with the source
        /// column's value format. For data columns the pivot index is folded back onto its data
        /// field, which also supplies the alignment. Example: 2 row fields, 3 data fields, aCol 9:
        /// ea 7, cnt 2, ea 1, so DataFields[1].
        /// </summary>
        private AlfaDataSetCellInfo GetCellInfo(int aRow, int aCol)
        {
            int colCount = dataTable.DTDef.RowFields.Count;
            AlfaDataSetCellInfo cInfo = Ds[aRow].GetCellInfo(aCol);
            if (cInfo == null)
                 cInfo = new AlfaDataSetCellInfo(aCol);

            if (aCol < colCount)
            {
                // get from dataset column
                DTField fld = dataTable.DTDef.RowFields[aCol];
                AlfaDataSetColInfo colInfo = dataTable.DataSet.Info.FindColumnByIndex(fld.DSColIndex);
                if (colInfo != null)
                {
                    cInfo.ValueFormat = colInfo.ValueFormat;
                }
                return cInfo;
            }
            else
            {
                // With no data fields there is nothing to fold onto, so the info is returned as
                // found.
                if (dataTable.DTDef.DataFields.Count == 0)
                    return cInfo;
                int ea = aCol - colCount;
                int cnt = (int)Math.Floor((double)ea / (double)dataTable.DTDef.DataFields.Count);
                // Calc Virtual
                ea = ea - (cnt * dataTable.DTDef.DataFields.Count);

                DTField fld = dataTable.DTDef.DataFields[ea];
                AlfaDataSetColInfo colInfo = dataTable.DataSet.Info.FindColumnByIndex(fld.DSColIndex);
                if (colInfo != null)
                    cInfo.ValueFormat = colInfo.ValueFormat;
                cInfo.Alignment = fld.Alignment;
                return cInfo;
            }
        }

        /// <summary>
        /// Reads startCol and endCol from the event and builds the content table for that leaf
        /// range; the row list itself comes from the event's "rows" attribute inside
        /// CreateContentPage1.
        /// </summary>
        private GenericControl CreateContentPage(PresentationEvent ev)
        {
            string startCol = ev.XmlAttributes["startCol"];

            int strCol = int.Parse(startCol, CultureInfo.InvariantCulture);

            string endCol= ev.XmlAttributes["endCol"];
            int endcCol = int.Parse(endCol, CultureInfo.InvariantCulture);

            DTPage page = new DTPage(0, strCol, 0, endcCol);

            GenericControl contentT = CreateContentPage1(ev, page);
            return contentT;
        }
        /// <summary>
        /// Static entry point for this control's events. Each case builds a new instance from the
        /// event's sender, because instances hold per-request state (dataTable, endCols). Most
        /// cases clear the scroll settings first. Every path returns true, including event types
        /// not listed.
        /// </summary>
        public static bool HandleEvent(IContentProvider cp, PresentationEvent ev)
        {
            AlfaPresentationDataTable dataTablePO = ev.Sender as AlfaPresentationDataTable;
            switch (ev.Type)
            {
                case PresentationEventType.SystemAction_PageNext:
                case PresentationEventType.SystemAction_PagePrevious:
                case PresentationEventType.SystemAction_PageBottom:
                case PresentationEventType.SystemAction_PageTop:
                    {
                        dataTablePO.ClearScrollSettings();
                        // Paging moves Pager.CurrentPage and re-renders only the row headers and
                        // tool.
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.HandlePageOperation(ev);
                        return true;
                    }

                case PresentationEventType.DT_ResizeCol:
                    {
                        dataTablePO.ClearScrollSettings();
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        int irow = int.Parse(ev.XmlAttributes["row"], CultureInfo.InvariantCulture);
                        int jCol = int.Parse(ev.XmlAttributes["col"], CultureInfo.InvariantCulture);
                        float width = float.Parse(ev.XmlAttributes["width"], CultureInfo.InvariantCulture);
                        // Widths under 10px are ignored without any change.
                        if (width < 10)
                            return true;
                        // In Complex mode the column index is folded so the width applies to one
                        // data field in every repetition.
                        if (dataTableControl.dataTablePO.Config.ColResizeMode == "Complex")
                            jCol = dataTableControl.GetColVirtualIndex(jCol);
                        // Leaves beyond the data field list have no stored width and cannot be
                        // resized.
                        if (jCol >= dataTableControl.dataTable.DTDef.DataFields.Count)
                            return true;
                        DTField col = dataTableControl.dataTable.DTDef.DataFields[jCol];
                        // Keyed by ColName, the same key GetColHeaderCellWidth reads.
                        dataTableControl.dataTable.DTDef.ColWidths[col.ColName] = width;
                        // In CustomizeReport mode the changed definition is also written into the
                        // report.
                        if (cp.App.TestMode == AlfaViewTestMode.CustomizeReport)
                            dataTableControl.SaveReportConfiguration();
                        dataTableControl.dataTablePO.SaveRunTimeSettings();

                        // No header is rendered here; the emitted call asks the client for a
                        // 'tree' header page, which the DT_GetColHeaderPage case builds with the
                        // new widths.
                        string str = String.Format(
    @"{0}.GetColHeaderPage('tree');",
    dataTableControl.varName
    );
                        cp.AddContentObject("", null, str);


                        return true;
                    }
                case PresentationEventType.DT_ShowFieldForm:
                    {
                        dataTablePO.ClearScrollSettings();
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.ShowFieldForm(ev);
                        return true;
                    }
                case PresentationEventType.DT_CloseFieldForm:
                    {
                        // Settings are saved with the current instance, then the table is
                        // recreated and a new instance reads it, since the old one captured
                        // dataTable and endCols in its constructor.
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.SaveFieldSettings(ev);
                        dataTablePO.RecreateDataTable();
                        dataTableControl = new DataTableControl(cp, dataTablePO);
                        GenericControl cont = dataTableControl.CreateContainer();
                        // The new container is registered under its own ID with OuterHtml source
                        // and insert types, and AddEmbededScripts then re-creates the client
                        // objects for it.
                        ContentObject cObj = cp.AddContentObject(cont.ID, cont, "");
                        cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
                        cObj.HtmlInsertType = HtmlInsertType.OuterHtml;

                        dataTableControl.AddEmbededScripts();
                        return true;
                    }
                case PresentationEventType.DT_ShowPreFilterForm:
                    {
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.CreatePreFilterForm(ev);
                        return true;
                    }
                case PresentationEventType.DT_ShowColorRuleForm:
                    {
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.CreateColorRuleForm(ev);
                        return true;
                    }
                case PresentationEventType.DT_ShowPictureRuleForm:
                    {
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.CreatePictureRuleForm(ev);
                        return true;
                    }
                case PresentationEventType.DT_ShowConfigForm:
                    {
                        dataTablePO.ClearScrollSettings();
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.ShowConfigForm(ev);
                        return true;
                    }
                case PresentationEventType.DT_CloseConfigForm:
                    {
                        // Any result other than "OK" reloads without saving.
                        string r = ev.XmlAttributes["result"];
                        if (r != "OK")
                        { // Nothing to save
                            cp.Reload();
                            return true;
                        }
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.SaveConfig(ev);

                        // Without a query the table is rebuilt and re-rendered in place; with a
                        // query the content provider is reloaded instead.
                        if (dataTablePO.AlfaQuery == null)
                        {
                            dataTablePO.RecreateDataTable();
                            dataTableControl = new DataTableControl(cp, dataTablePO);
                            GenericControl cont = dataTableControl.CreateContainer();
                            ContentObject cObj = cp.AddContentObject(cont.ID, cont, "");
                            cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
                            cObj.HtmlInsertType = HtmlInsertType.OuterHtml;

                            dataTableControl.AddEmbededScripts();
                        }
                        else
                        {
                            cp.Reload();
                        }
                        return true;
                    }
                case PresentationEventType.DT_Sort:
                    {
                        dataTablePO.ClearScrollSettings();
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        // ExecuteSort only flips the sort order and saves it; the rebuild and
                        // re-render that follow mirror DT_CloseFieldForm.
                        dataTableControl.ExecuteSort(ev);
                        dataTablePO.RecreateDataTable();
                        dataTableControl = new DataTableControl(cp, dataTablePO);
                        GenericControl cont = dataTableControl.CreateContainer();
                        ContentObject cObj = cp.AddContentObject(cont.ID, cont, "");
                        cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
                        cObj.HtmlInsertType = HtmlInsertType.OuterHtml;

                        dataTableControl.AddEmbededScripts();
                        return true;
                    }

                case PresentationEventType.DT_GetContentPage:
                    {
                        dataTablePO.ClearScrollSettings();
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        // Only the content page is rebuilt and registered under PO.Id +
                        // "_cntPage"; the headers stay as they are.
                        GenericControl cont = dataTableControl.CreateContentPage(ev);

                        string targetId = dataTablePO.Id + "_cntPage";
                        ContentObject cObj = cp.AddContentObject(targetId, cont, "");
                        cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
                        string offX = ev.XmlAttributes["offset_x"];
                        string offY = ev.XmlAttributes["offset_y"];

                        string clrS = ev.XmlAttributes["header_bg"];
                        string clrF = ev.XmlAttributes["header_fg"];
                        // When the client sends a header background color, SetHeaderColors stores
                        // the background and foreground colors.
                        if (!String.IsNullOrEmpty(clrS))
                        {
                            dataTablePO.SetHeaderColors(clrS, clrF);
                        }
                        
                        // The offsets go through FormatScriptNumber, so only finite numbers, or
                        // null, are written into the script.
                        string str = String.Format(
    @"{0}.AfterLoadContentPage({1}, {2});",
    dataTableControl.VarName,
    FormatScriptNumber(offX),
    FormatScriptNumber(offY)
    );


                        cp.AddContentObject("", null, str);

                        return true;
                    }
                case PresentationEventType.DT_GetColHeaderPage:
                    {
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        // Column flags must be initialized before CreateColHeaderPage, since
                        // paging and spans read Display and Expanded.
                        dataTableControl.InitializeColHeaders();

                        // An empty page object that CreateColHeaderPage fills with the chosen
                        // range, reused below for the content table.
                        DTPage page = new DTPage(0, 0, 0, 0);
                        GenericControl colHeader = dataTableControl.CreateColHeaderPage(ev, page);

                        // Column Header Page
                        //
                        ContentObject cObj = cp.AddContentObject(colHeader.ID, colHeader, "");
                       // The header table is registered under its ID "ColHeaderPage_" + Id with
                       // OuterHtml source and insert types.
                       cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
                        cObj.HtmlInsertType = HtmlInsertType.OuterHtml;

                        string str = String.Format(
    @"{0}.AfterLoadColHeaderPage();",
    dataTableControl.VarName
    );


                        cp.AddContentObject("", null, str);


                        // Content Page
                        //
                        GenericControl contentT = dataTableControl.CreateContentPage1(ev, page);

                        // The content table covers the same leaves as the header page just built,
                        // so both stay aligned.
                        string targetId = dataTablePO.Id + "_cntPage";
                        cObj = cp.AddContentObject(targetId, contentT, "");
                        cObj.HtmlSourceType = HtmlSourceType.OuterHtml;

                        string offX = ev.XmlAttributes["cnt_offset_x"];
                        string offY = ev.XmlAttributes["cnt_offset_y"];
                        // The horizontal content offset is passed as -1 and only the vertical
                        // offset comes from the event; cnt_offset_x is read but not used.
                        str = String.Format(
    @"{0}.AfterLoadContentPage({1}, {2});",
    dataTableControl.VarName,
    -1,
    FormatScriptNumber(offY)
    );

                        cp.AddContentObject("", null, str);
                        return true;
                    }
                case PresentationEventType.DT_TreeEvent:
                    {
                        dataTablePO.ClearScrollSettings();
                        DataTableControl dataTableControl = new DataTableControl(cp, dataTablePO);
                        dataTableControl.HandleTreeOperation(ev);
                        return true;
                    }
                default:
                    break;
            }
            return true;
        }
        /// <summary>
        /// Turns client-supplied text into a number literal for a script, or "null". Only strings
        /// that parse as finite invariant-culture doubles pass, written with round-trip "R" format:
        /// "12.50" gives "12.5", while "abc", "NaN" or "Infinity" give "null". The raw attribute
        /// text is never written into the script.
        /// </summary>
        private static string FormatScriptNumber(string aStr)
        {
            double d;
            if (double.TryParse(aStr, NumberStyles.Float, CultureInfo.InvariantCulture, out d) &&
                !Double.IsNaN(d) && !Double.IsInfinity(d))
                return d.ToString("R", CultureInfo.InvariantCulture);
            return "null";
        }
        /// <summary>
        /// "admin" routes to the bulk expand or collapse handlers. Otherwise one cell toggle is
        /// stored at the event's row and column: "row" (any case) marks a row position and any
        /// other value a column position. Row toggles rebuild pages from that row and re-render row
        /// headers; column toggles ask the client for a 'tree' header page.
        /// </summary>
        public void HandleTreeOperation(PresentationEvent ev)
        {
            string what = ev.XmlAttributes["what"];

            if (what == "admin")
            {
                HandleAdminTreeEvent(ev);
            }
            else
            {

                // XmlConvert accepts "true", "false", "1" or "0" and throws on other text.
                bool expanded = XmlConvert.ToBoolean(ev.XmlAttributes["expand"]);
                int irow = XmlConvert.ToInt32(ev.XmlAttributes["row"]);
                int jCol = XmlConvert.ToInt32(ev.XmlAttributes["col"]);
                DTCell cell = new DTCell();
                cell.Row = irow;
                cell.Column = jCol;
                cell.Expanded = expanded;
                if (what.Equals("row", StringComparison.InvariantCultureIgnoreCase))
                    cell.Position = DTFieldType.Row;
                else
                    cell.Position = DTFieldType.Column;

                // AddCell stores the new state; SaveRunTimeSettings persists it before any
                // rendering reads it back.
                dataTablePO.Settings.AddCell(cell);
                dataTablePO.SaveRunTimeSettings();
                if (cell.Position == DTFieldType.Row)
                {
                    // Pages are rebuilt because collapsing or expanding changes how many rows each
                    // page holds.
                    dataTablePO.CreatePages(irow);
                    RecreateRowHeaders(varName, "tree");
                }
                else
                {
                    string str = String.Format(
    @"{0}.GetColHeaderPage('tree');",
    varName
    );


                    owner.AddContentObject("", null, str);
                }
            }
        }
        /// <summary>
        /// fun must be one of the four names written by CreateAdminArea; unknown names change
        /// nothing, but settings are still saved.
        /// </summary>
        private void HandleAdminTreeEvent(PresentationEvent ev)
        {
            string fun = ev.XmlAttributes["fun"];
            int level = int.Parse(ev.XmlAttributes["level"], CultureInfo.InvariantCulture);
            switch (fun)
            {
                case "rExpand":
                    ExpandCollapseAllRowHeaders(level, true);
                    break;
                case "rCollapse":
                    ExpandCollapseAllRowHeaders(level, false);
                    break;
                case "cExpand":
                    ExpandCollapseAllColHeaders(level, true);
                    break;
                case "cCollapse":
                    ExpandCollapseAllColHeaders(level, false);
                    break;
                default:
                    break;
            }
            dataTablePO.SaveRunTimeSettings();
        }
        /// <summary>
        /// Stores the same expand state for every group at one row level. After a group, i jumps
        /// past its end so each group is visited once: groups at rows 0 to 4 and 5 to 9 are visited
        /// at i = 0 and i = 5, then i = 10. Paging restarts at page 0 before the row headers are
        /// rebuilt.
        /// </summary>
        private void ExpandCollapseAllRowHeaders(int level, bool aFlag)
        {
            int count = Ds.Count;
            for (int i = 0; i < count;)
            {
                // GetRowArea also returns null for positions that have no area record; those rows
                // are stepped over one at a time.
                DTArea area = GetRowArea(i, level);
                if (area == null)
                {
                    i++;
                    continue;
                }

                DTCell cell = FindCell(DTFieldType.Row, i, level);
                // An existing stored cell is reused so AddCell receives the same key; otherwise a
                // new one is made.
                if(cell == null)
                    cell = new DTCell(DTFieldType.Row, i, level);
                cell.Expanded = aFlag;

                dataTablePO.Settings.AddCell(cell);
                i = area.End + 1;
            }
            dataTablePO.Pager.CurrentPage = 0;
            dataTablePO.CreatePages(-1);
            RecreateRowHeaders(varName, "tree_all_row");
        }
        /// <summary>
        /// Sets the state on every header at one column level, then asks the client for a
        /// 'tree_all_col' header page, which restarts the header at column 0.
        /// </summary>
        private void ExpandCollapseAllColHeaders(int level, bool aFlag)
        {
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
                ExpandCollapseColumnByLevel(dataTable.Columns[i], level, aFlag);
            }
            string str = String.Format(
                @"{0}.GetColHeaderPage('tree_all_col');",
                varName
                );


            owner.AddContentObject("", null, str);
        }
        /// <summary>
        /// Descends only while the header's level is above the target. The key (level, first leaf
        /// index) matches the lookup in InitializeColHeader, so the stored state is found on the
        /// next render.
        /// </summary>
        private void ExpandCollapseColumnByLevel(DTHeader aHeader, int level, bool aFlag)
        {
            if (aHeader.Level == level && aHeader.Area != null)
            {
                int j = aHeader.Area.Start - dataTable.DTDef.RowFields.Count;
                DTCell cell = FindCell(DTFieldType.Column, level, j);
                if(cell == null)
                    cell = new DTCell(DTFieldType.Column, level, j);
                cell.Expanded = aFlag;
                dataTablePO.Settings.AddCell(cell);
            }
            else if (aHeader.Level < level)
            {
                for (int i = 0; i < aHeader.Children.Count; i++)
                    ExpandCollapseColumnByLevel(aHeader.Children[i], level, aFlag);
            }
        }
        /// <summary>
        /// Moves Pager.CurrentPage and re-renders the row headers. Requests that cannot move (next
        /// or bottom on the last page, previous or top on the first) return without rendering: with
        /// 5 pages on page 4, Next does nothing. Other event types re-render at the same page.
        /// </summary>
        public void HandlePageOperation(PresentationEvent ev)
        {
            int page = dataTablePO.Pager.CurrentPage;
            switch (ev.Type)
            { 
                case PresentationEventType.SystemAction_PageNext:
                    if (dataTablePO.Pager.CurrentPage == dataTablePO.Pager.PageCount - 1)
                        return;
                    page++;
                    break;
                case PresentationEventType.SystemAction_PagePrevious:
                    if (dataTablePO.Pager.CurrentPage == 0)
                        return;
                    page--;
                    break;
                case PresentationEventType.SystemAction_PageTop:
                    if (page == 0)
                        return;
                    page = 0;
                    break;
                case PresentationEventType.SystemAction_PageBottom:
                    if (dataTablePO.Pager.CurrentPage == dataTablePO.Pager.PageCount - 1)
                        return;
                    page = dataTablePO.Pager.PageCount - 1;
                    break;
                default:
                    break;
            }
            dataTablePO.Pager.CurrentPage = page;
            // The event type name is passed to the client as the operation, e.g.
            // "SystemAction_PageNext".
            RecreateRowHeaders(varName, ev.Type.ToString());
        }
        /// <summary>
        /// One col per row field, or a single col for the row number cell when there are none.
        /// </summary>
        private void CreateRowHeaderColGroup(GenericControl aTable)
        {
            GenericControl colGroup = aTable.CreateControl("colgroup");
            if (dataTable.DTDef.RowFields.Count == 0)
            {
                GenericControl col = colGroup.CreateControl("col");
            }
            else
            {
                for (int i = 0; i < dataTable.DTDef.RowFields.Count; i++)
                    colGroup.CreateControl("col");
            }
        }
        /// <summary>
        /// Rebuilds the row-header table (column group, caption row, current page rows) and
        /// registers it under "RowHeader_" + Id with OuterHtml source type, then calls
        /// UpdateRowHeaders with the operation name. The tool is rebuilt as well, so page numbers
        /// and button states follow the new page.
        /// </summary>
        private void RecreateRowHeaders(string aVar, string operation)
        {
            int rowCount = dataTable.DTDef.RowFields.Count;
            GenericControl headerTable = new GenericControl(owner, "table");
            headerTable.ClassName = "dtHeaderTable";

            CreateRowHeaderColGroup(headerTable);
            FillFixedRowHeaderTable(headerTable);
            FillRowHeadersTable(headerTable);

            string cname = "RowHeader_" + dataTablePO.Id;
            ContentObject rowHeaderDiv = owner.AddContentObject(cname, headerTable, "");
            rowHeaderDiv.HtmlSourceType = HtmlSourceType.OuterHtml;

            string str = String.Format(
            @"{0}.UpdateRowHeaders('{1}');",
            aVar,
            operation);


            owner.AddContentObject("", null, str);

            GenericControl toolBar = CreatePOTool();
            if (toolBar != null)
            {
                rowHeaderDiv = owner.AddContentObject(toolBar.ID, toolBar, "");
                // The tool is registered by its ID with InnerHtml source and insert types.
                rowHeaderDiv.HtmlSourceType = HtmlSourceType.InnerHtml;
                rowHeaderDiv.HtmlInsertType = HtmlInsertType.InnerHtml;
            }

        }

        /// <summary>
        /// Finds the leaves covering a pixel window. The start is the first displayed leaf whose
        /// right edge reaches aViewStart, and its left edge becomes the offset; the end is the leaf
        /// where the running width reaches aViewEnd, or the last leaf. With 120px leaves and a
        /// window of 250 to 500: start 2 at offset 240, end 4 (sum 600). When there are no leaf
        /// columns it returns 0 to 0; when no leaf reaches the start, StartCol is -1.
        /// </summary>
        private DTPage CalculateColHeaderPage(float aViewStart, float aViewEnd)
        {
            DTPage page = new DTPage(0, 0, 0, 0);
            int colCount = Ds.Columns.Count - dataTable.DTDef.RowFields.Count;
            if (colCount == 0)
                return page;
            int itStartPos = -1;
            int itEndPos = -1;
            float sumWidth = 0;
            for (int i = 0; i < colCount; i++)
            {
                // itEndPos advances on hidden leaves too, so the end can fall on a hidden leaf.
                itEndPos = i;
                DTHeader theEndCol = endCols[i];
                if (!theEndCol.Display)
                    continue;
                float colWidth = GetColHeaderCellWidth(i);
                if (itStartPos == -1 && sumWidth + colWidth >= aViewStart)
                {
                    itStartPos = i;
                    page.Offset = sumWidth;
                }
                sumWidth += colWidth;
                if (sumWidth >= aViewEnd)
                {
                    break;
                }
            }
            page.StartCol = itStartPos;
            page.EndCol = itEndPos;
            return page;
        }
        /// <summary>
        /// Starts at aStartCol and takes leaves until their total width reaches width: starting at
        /// 3 with 120px leaves and width 300 gives leaves 3 to 5. Hidden leaves extend the range
        /// without using width, and the range stops at the last leaf when the budget is never met.
        /// </summary>
        private DTPage CalculateColHeaderPage(int aStartCol, float width)
        {
            DTPage page = new DTPage(0, aStartCol, 0, aStartCol);
            int colCount = Ds.Columns.Count - dataTable.DTDef.RowFields.Count;
            float budget = 0;
            for (int i = aStartCol; i < colCount; i++)
            {
                page.EndCol = i;
                DTHeader theEndCol = endCols[i];
                if (!theEndCol.Display)
                    continue;
                float colWidth = GetColHeaderCellWidth(i);

                budget += colWidth;
                if(budget >= width)
                {
                    break;
                }
            }
            return page;
        }
        /// <summary>
        /// Sums the widths of displayed leaves only, so collapsing a group shrinks the total.
        /// </summary>
        private float CalculateColHeaderTotalWidth()
        {

            int colCount = Ds.Columns.Count - dataTable.DTDef.RowFields.Count;
            float sumWidth = 0;
            for (int i = 0; i < colCount; i++)
            {
                DTHeader theEndCol = endCols[i];
                if (!theEndCol.Display)
                    continue;
                float colWidth = GetColHeaderCellWidth(i);

                sumWidth += colWidth;
                
            }
            return sumWidth;
        }

        /// <summary>
        /// Marks a cell as an object link only for reference-image values with a non-empty
        /// reference; aFieldType ("Row", "Column" or "Data") tells the client which area the cell
        /// belongs to. Other values leave the cell unchanged.
        /// </summary>
        private void SetCellObjectRef(GenericControl aCell, AlfaValue aVal, string aFieldType)
        {
            if (AlfaValue.IsNullOrEmpty(aVal))
                return;
            if (aVal.Type == AlfaValueType.RefImage)
            {
                AlfaReference r = ((AlfaRefImageValue)aVal).Datum.Reference;
                if (!r.IsEmpty)
                {
                    aCell.AddClass("dtObj");
                    aCell.Attributes["alfaref"] = r.ToString();
                    aCell.Attributes["field-type"] = aFieldType;
                }
            }


        }
        /// <summary>
        /// Creates one data cell in tr and fills it from the value: type-specific text formatting,
        /// then alignment, then length truncation, then subtype rendering (icon, icon with text,
        /// text with icon, color). The finally block adds a link through CreateLinkCell on every
        /// return path whenever the cell info has a link filter.
        /// </summary>
        private GenericControl CreateCell(AlfaPresentationApp anApp, GenericControl tr, AlfaDataSetCellInfo aCellInfo, 
            AlfaValue aVal, bool bEditDS)
        {
            AlfaDataSetColSubType subType = aCellInfo.SubType;
            GenericControl aCtrl = tr.CreateControl("td");
            aCtrl.AddClass("dtdc");
            AddDirectionClass(aCtrl, false);

            try
            {
                if (!IsColorEmpty(aCellInfo.BgColor))
                    aCtrl.Style["background-color"] = ColorTranslator.ToHtml(aCellInfo.BgColor);
                if (!IsColorEmpty(aCellInfo.FgColor))
                    aCtrl.Style["color"] = ColorTranslator.ToHtml(aCellInfo.FgColor);

                string str = "";

                if (aVal.Defined())
                {
                    switch (aVal.Type)
                    {
                        case AlfaValueType.Real:
                            {
                                if (aCellInfo.ValueFormat != "")
                                {
                                    try
                                    {
                                        // A format string that double.ToString rejects is
                                        // swallowed, leaving the text empty.
                                        str = ((AlfaRealValue)aVal).Datum.ToString(aCellInfo.ValueFormat);
                                    }
                                    catch { }
                                }
                                else
                                {
                                    double r = ((AlfaRealValue)aVal).Datum;
                                    // Without a format the value is rounded to 2 places by the
                                    // runtime's rounding method and shown with "N2" in the current
                                    // culture, e.g. 1234.5 becomes "1,234.50" where ',' groups
                                    // thousands.
                                    str = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod.Invoke(r, 2).ToString("N2");    
                                }
                                break;
                            }

                        case AlfaValueType.DateTime:
                        case AlfaValueType.Time:
                        case AlfaValueType.TimeSpan:
                            {
                                if (!String.IsNullOrEmpty(aCellInfo.ValueFormat))
                                {
                                    // Time and TimeSpan values are read through AlfaDateTimeValue
                                    // too; a format failure leaves the text empty.
                                    DateTime dt = ((AlfaDateTimeValue)aVal).Datum;
                                    try
                                    {
                                        str = dt.ToString(aCellInfo.ValueFormat);
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // Defaults: DateTime shows the short date, TimeSpan the short
                                    // date and long time, Time the long time.
                                    if (aVal.Type == AlfaValueType.DateTime)
                                        str = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString();
                                    if (aVal.Type == AlfaValueType.TimeSpan)
                                        str = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString() + " " + ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString();
                                    if (aVal.Type == AlfaValueType.Time)
                                        str = ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString();                            
                                }
                                break;
                            }
                        case AlfaValueType.String:
                            {
                                aCtrl.Style["white-space"] = "nowrap";
                                str = aVal.ToTranslatedString();
                                break;
                            }
                        case AlfaValueType.Boolean:
                            {
                                // Only true values with the CheckMarks subtype get a check icon;
                                // the text stays empty for every Boolean.
                                if (((AlfaBoolValue)aVal).Datum &&
                                    subType == AlfaDataSetColSubType.CheckMarks)
                                {
                                    string imgName = "ico18 ico18-check";
                                    GenericControl imgOrWrap = aCtrl.CreateControl("span");
                                    imgOrWrap.ClassName = String.Format("ds_picwrap {0}", imgName);
                                }
                                break;
                            }
                        case AlfaValueType.Integer:
                            {
                                str = aVal.ToString();
                                break;
                            }
                        default:
                            {
                                str = aVal.ToTranslatedString();
                                break;
                            }
                    }
                }

                // Alignment is applied only when no text-align was set; right-aligned cells also
                // get 4px right padding.
                if (aCtrl.Style["text-align"] == null)
                {
                    switch (aCellInfo.Alignment)
                    {
                        case HorizontalAlignment.Left:
                            aCtrl.Style["text-align"] = "left";
                            break;
                        case HorizontalAlignment.Center:
                            aCtrl.Style["text-align"] = "center";
                            break;
                        case HorizontalAlignment.Right:
                            aCtrl.Style["text-align"] = "right";
                            aCtrl.Style["padding-right"] = "4px";
                            break;
                        default:
                            break;
                    }
                }
                str = CleanInvalidXmlChars(str);

                // Truncation applies only when a positive limit exists and the text exceeds it by
                // more than three characters. With limit 10 a 13-character string is kept whole,
                // while a 14-character one becomes its first 10 characters plus "..." with the
                // full text in the title.
                if (anApp.ModelSource.User != null && anApp.ModelSource.User.UserSettings != null)
                    if (anApp.ModelSource.User.UserSettings.MaxTextLenDsCells > 0 &&
                        anApp.ModelSource.User.UserSettings.MaxTextLenDsCells + 3 < str.Length)
                    {
                        aCtrl.Attributes["title"] = str;
                        str = str.Substring(0, anApp.ModelSource.User.UserSettings.MaxTextLenDsCells) + "...";
                    }

                switch (subType)
                {
                    case AlfaDataSetColSubType.Icon:
                    case AlfaDataSetColSubType.Picture:
                        {
                            aCtrl.Controls.Clear();
                            // The icon is looked up by the formatted text; when none is found the
                            // cell shows the text instead.
                            DSIconInfo info = AlfaDataSet.GetIconName(anApp.ModelSource, aCellInfo, str); // Lookup icon by name with given cell color
                            if (info == null || String.IsNullOrEmpty(info.picName))
                            {
                                aCtrl.InnerText = str;
                                return aCtrl;
                            }

                            // Replacing ClassName drops the dtdc and direction classes added at
                            // the top.
                            aCtrl.ClassName = "dtdc_icon";
                            GenericControl img = aCtrl.CreateControl("img");
                            img.ClassName = "ds_img";
                            img.Attributes["src"] = info.picPath;
                            img.Style["width"] = info.width.ToString() + "px";
                            img.Style["height"] = info.height.ToString() + "px";
                            if (info.altText != "")
                                img.Attributes["alt"] = info.altText;
                            return aCtrl;
                        }
                    case AlfaDataSetColSubType.IconText:
                        {
                            aCtrl.Controls.Clear();
                            DSIconInfo info = AlfaDataSet.GetIconName(anApp.ModelSource, aCellInfo, str); // Lookup icon by name with given cell color
                            if (info == null || String.IsNullOrEmpty(info.picName))
                            {
                                aCtrl.InnerText = str;
                                return aCtrl;
                            }

                            aCtrl.ClassName = "dtdc_icon";
                            GenericControl img = aCtrl.CreateControl("img");
                            img.ClassName = "ds_img";
                            img.Attributes["src"] = info.picPath;
                            img.Style["width"] = info.width.ToString() + "px";
                            img.Style["height"] = info.height.ToString() + "px";
                            if(info.altText != "")
                                img.Attributes["alt"] = info.altText;
                            if (!String.IsNullOrEmpty(str))
                            {

                                GenericControl span = aCtrl.CreateControl("span");
                                span.ClassName = "ds_img_txt_r";
                                span.InnerText = str;
                            }

                            return aCtrl;
                        }
                    case AlfaDataSetColSubType.TextIcon:
                        {
                            aCtrl.Controls.Clear();

                            DSIconInfo info = AlfaDataSet.GetIconName(anApp.ModelSource, aCellInfo, str); // Lookup icon by name with given cell color
                            if (info == null || String.IsNullOrEmpty(info.picName))
                            {
                                aCtrl.InnerText = str;
                                return aCtrl;
                            }

                            aCtrl.ClassName = "dtdc_icon";
                            if (!String.IsNullOrEmpty(str))
                            {

                                GenericControl span = aCtrl.CreateControl("span");
                                span.ClassName = "ds_img_txt_l";
                                span.InnerText = str;
                            }

                            GenericControl img = aCtrl.CreateControl("img");
                            img.ClassName = "ds_img";
                            img.Attributes["src"] = info.picPath;
                            img.Style["width"] = info.width.ToString() + "px";
                            img.Style["height"] = info.height.ToString() + "px";
                            if (info.altText != "")
                                img.Attributes["alt"] = info.altText;
                            return aCtrl;
                        }
                    case AlfaDataSetColSubType.Color:
                        {
                            Color clr = Color.Empty;
                            try
                            {
                                // Text that does not parse as an HTML color leaves clr empty, so
                                // no background is set; a valid one sets the background to the
                                // text as written.
                                clr = ColorTranslator.FromHtml(str);
                            }
                            catch { }

                            if (clr != Color.Empty)
                                aCtrl.Style["background-color"] = str;
                        }
                        return aCtrl;
                    default:
                        {
                            // Booleans were fully rendered in the type switch (check icon or
                            // nothing).
                            if (aVal.Type == AlfaValueType.Boolean)
                                return aCtrl; // Icon or color is rendered

                            // Empty text renders as a non-breaking space so the cell keeps its
                            // height.
                            if (String.IsNullOrEmpty(str))
                            {
                                aCtrl.InnerHtml = "&nbsp;";
                                return aCtrl;
                            }
                            if (subType == AlfaDataSetColSubType.None)
                            {
                                AlfaReference refer = ((AlfaRefImageValue)aVal).Datum.Reference;
                            }
                            if (subType == AlfaDataSetColSubType.None)
                                return aCtrl;

                            // The remaining text is HTML-encoded before it is assigned to
                            // InnerHtml.
                            str = System.Net.WebUtility.HtmlEncode(str);
                            aCtrl.InnerHtml = str;
                            return aCtrl;
                        }
                }
            }
            finally
            {
                // Runs after every return above, so links are added to icon, color and text cells
                // alike.
                if (aCellInfo.LinkFilter != null)
                    CreateLinkCell(aCtrl, aCellInfo);
            }
        }
        /// <summary>
        /// Finds the field by type and guid, replaces the dialog's value list and rule list by id,
        /// then calls the dialog's Show with the field's names, alignment and aggregation.
        /// </summary>
        private void ShowFieldForm(PresentationEvent ev)
        {
            string type = ev.XmlAttributes["field-type"];
            string guid = ev.XmlAttributes["field"];

            DTField srcField = null;
            switch (type)
            {
                case "Column":
                    srcField = DTField.FindFieldByGuid(dataTable.DTDef.ColFields, guid);
                    break;
                case "Data":
                    srcField = DTField.FindFieldByGuid(dataTable.DTDef.DataFields, guid);
                    break;
                case "Row":
                    srcField = DTField.FindFieldByGuid(dataTable.DTDef.RowFields, guid);
                    break;
                default:
                    break;
            }
            GenericControl tControl = CreateFieldContentTable(srcField);
            GenericControl userFiltersTable = CreateFieldItemsTable(srcField);

            ContentObject cCtrl = owner.AddContentObject(tControl.ID, tControl, "");
            cCtrl.HtmlSourceType = HtmlSourceType.OuterHtml;
            cCtrl.HtmlInsertType = HtmlInsertType.OuterHtml;

            cCtrl = owner.AddContentObject(userFiltersTable.ID, userFiltersTable, "");
            cCtrl.HtmlSourceType = HtmlSourceType.OuterHtml;
            cCtrl.HtmlInsertType = HtmlInsertType.OuterHtml;

            // JavaScriptStringEncode escapes quotes and backslashes, so names cannot break out of
            // the single-quoted script arguments.
            string capt = HttpUtility.JavaScriptStringEncode(CleanInvalidXmlChars(srcField.ColName));
            string caption = HttpUtility.JavaScriptStringEncode(CleanInvalidXmlChars(srcField.Caption));
            string str = String.Format(
                @"{0}.Show('{1}', '{2}', '{3}', '{4}', '{5}', '{6}');",
                fieldFormId,
                type,
                guid,
                capt,
                caption,
                srcField.Alignment.ToString(),
                srcField.AggregationFun.ToString()
                );


            owner.AddContentObject("", null, str);
        }
        /// <summary>
        /// Builds the checkbox list of distinct values of the field's column in the raw DataSet.
        /// Each distinct display string maps to the first row index where it appears, and that
        /// index is what the checkbox carries and SaveFieldSettings reads back. Dates and numbers
        /// are sorted by value, others as strings; the String type gets no items and a hidden
        /// select-all row. Returns null when the field has no dataset column.
        /// </summary>
        private GenericControl CreateFieldContentTable(DTField aField)
        {
            if (aField.DSColIndex == -1)
                return null;
            GenericControl table = new GenericControl("table");
            table.ID = fieldFormId + "_Items";
            table.ClassName = "dtFieldContentTable";
            Hashtable hTable = new Hashtable();
            AlfaStrArray sTable = new AlfaStrArray(Ds.Count);
            AlfaValueType type = aField.ValueType;
            var site_cult = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Dates, integers and reals are collected as typed values so sorting follows value
            // order rather than text order, e.g. 9 before 10.
            if (type == AlfaValueType.DateTime || type == AlfaValueType.TimeSpan)
            {
                List<DateTime> strDates = new List<DateTime>(Ds.Count);
                for (int i = 0; i < dataTable.DataSet.Count; i++)
                {
                    AlfaValue val = dataTable.DataSet[i][aField.DSColIndex];
                    if (val == null)
                        continue;
                    string str = AlfaDataTable.GetValueAsString(val, site_cult);
                    if (hTable.ContainsKey(str))
                        continue;
                    // The first occurrence wins: a value in rows 2 and 9 maps to "2".
                    hTable[str] = i.ToString();
                    strDates.Add(((AlfaDateTimeValue)val).Datum);
                }
                strDates.Sort();
                for (int i = 0; i < strDates.Count; i++)
                {
                    // Sorted values are formatted again to find their keys in hTable, which relies
                    // on the same value giving the same string.
                    string str = AlfaDataTable.GetValueAsString(new AlfaDateTimeValue(strDates[i]), site_cult);
                    sTable.Add(str);
                }
            }
            else if (type == AlfaValueType.Integer)
            {
                List<int> strDates = new List<int>(Ds.Count);
                for (int i = 0; i < dataTable.DataSet.Count; i++)
                {
                    AlfaValue val = dataTable.DataSet[i][aField.DSColIndex];
                    if (val == null)
                        continue;
                    string str = AlfaDataTable.GetValueAsString(val, site_cult);
                    if (hTable.ContainsKey(str))
                        continue;
                    hTable[str] = i.ToString();
                    strDates.Add(((AlfaIntValue)val).Datum);
                }
                strDates.Sort();
                for (int i = 0; i < strDates.Count; i++)
                {
                    string str = AlfaDataTable.GetValueAsString(new AlfaIntValue(strDates[i]), site_cult);
                    sTable.Add(str);
                }
            }
            else if (type == AlfaValueType.Real)
            {
                List<double> strDates = new List<double>(Ds.Count);
                for (int i = 0; i < dataTable.DataSet.Count; i++)
                {
                    AlfaValue val = dataTable.DataSet[i][aField.DSColIndex];
                    if (val == null)
                        continue;
                    string str = AlfaDataTable.GetValueAsString(val, site_cult);
                    if (hTable.ContainsKey(str))
                        continue;
                    hTable[str] = i.ToString();
                    strDates.Add(((AlfaRealValue)val).Datum);
                }
                strDates.Sort();
                for (int i = 0; i < strDates.Count; i++)
                {
                    string str = AlfaDataTable.GetValueAsString(new AlfaRealValue(strDates[i]), site_cult);
                    sTable.Add(str);
                }
            }
            else if (type == AlfaValueType.String)
            {

            }
            else
            {
                for (int i = 0; i < dataTable.DataSet.Count; i++)
                {
                    AlfaValue val = dataTable.DataSet[i][aField.DSColIndex];
                    if (val == null)
                        continue;
                    string str =  AlfaDataTable.GetValueAsString(val, site_cult);
                    // Text is cleaned before de-duplication, so keys and labels match.
                    str = CleanInvalidXmlChars(str);
                    if (hTable.ContainsKey(str))
                        continue;
                    hTable[str] = i.ToString();
                    sTable.Add(str);
                }
                // Other types are sorted as plain strings.
                sTable.Sort();
            }

            GenericControl row = table.CreateControl("tr");
            if (type == AlfaValueType.String)
                row.Style["visibility"] = "hidden";
            GenericControl cell = row.CreateControl("td");
            cell.Style["vertical-align"] = "middle";
            GenericControl ch = cell.CreateControl("input");
            // Item 0 is the select-all checkbox; value items take ids 1 and up in list order.
            ch.ID = fieldFormId + "_itm_" + 0.ToString();
            ch.ClassName = "dtFilterCHBX";
            ch.Name = "ITM_ALL";
            ch.Attributes["type"] = "checkbox";
            ch.Attributes["checked"] = "checked";
            cell = row.CreateControl("td");
            cell.Style["vertical-align"] = "middle";
            GenericControl label = cell.CreateControl("label");
            label.Attributes["for"] = ch.ID;
            label.InnerText = Tr.Translate("(Select All)");

            // "(blank)" is moved to the top of the list whatever its sort position.
            int index = sTable.IndexOf("(blank)");
            if (index != -1)
            {
                sTable.RemoveAt(index);
                sTable.Insert(0, "(blank)");
            }

            for (int i = 0; i < sTable.Count; i++)
            {
                string id = fieldFormId + "_itm_" + (i + 1).ToString();
                row = table.CreateControl("tr");
                row.Attributes["item"] = hTable[sTable[i]] as string;
                cell = row.CreateControl("td");
                cell.Style["vertical-align"] = "middle";
                GenericControl itmCheck = cell.CreateControl("input");
                string dtIndexStr = hTable[sTable[i]] as string;
                int dtIndex = int.Parse(dtIndexStr, CultureInfo.InvariantCulture);
                // Name and row attribute carry the dataset row index, the same number
                // SaveFieldSettings receives in "content".
                itmCheck.Name = "ITM_" + dtIndexStr;
                itmCheck.Attributes["row"] = dtIndexStr;
                
                itmCheck.ClassName = "dtFilterCHBX";
                itmCheck.ID = fieldFormId + "_itm_" + (i + 1).ToString();
                itmCheck.Attributes["type"] = "checkbox";
                // With a content filter, In checks the listed values and NotIn checks the rest.
                // Any unchecked item removes the check from select-all; with no content filter
                // every item starts checked.
                if (aField.ContentFilter.Items.Count != 0)
                {
                    // Values are compared in enGB, the culture SaveFieldSettings used to store
                    // them.
                    string srcStr = AlfaDataTable.GetValueAsString(dataTable.DataSet[dtIndex][aField.DSColIndex], enGB);
                    if(aField.ContentFilter.Operation == AlfaDsFilterOperation.In)
                    {
                        if (aField.ContentFilter.Items.Contains(srcStr))
                            itmCheck.Attributes["checked"] = "checked";
                        else
                        {// Mass All CheckBox
                            ch.Attributes.Remove("checked");
                        }
                    }
                    else
                    {
                        if (aField.ContentFilter.Items.Contains(srcStr))
                        {
                            ch.Attributes.Remove("checked");
                        }
                        else
                            itmCheck.Attributes["checked"] = "checked";
                    }
                }
                else
                    itmCheck.Attributes["checked"] = "checked";
                cell = row.CreateControl("td");
                cell.Style["vertical-align"] = "middle";
                label = cell.CreateControl("label");
                label.Attributes["for"] = itmCheck.ID;
                if (sTable[i] == "(blank)")
                    label.InnerText = Tr.Translate(" (blank)");
                else
                    label.InnerText = sTable[i];
            }
            return table;
        }

        /// <summary>
        /// Builds the list of the field's prefilters and rules, one row each with its description,
        /// edit, remove and move buttons. The same data goes into an itemsxml attribute as item
        /// elements whose attribute names match what SaveFieldSettings parses. Arguments are shown
        /// in the user's culture. With no items an empty table is still returned so the placeholder
        /// is replaced.
        /// </summary>
        private GenericControl CreateFieldItemsTable(DTField aField)
        {
            GenericControl table = new GenericControl("table");
            table.ID = fieldFormId + "_UserFilters";

            table.ClassName = "dtFieldItemsTable";
            table.Style["width"] = "100%";
            if (aField.FilterItems.Count == 0)
                return table;
            XmlDocument doc = new XmlDocument();
            XmlElement items = doc.CreateElement("items");
            for(int i = 0; i < aField.FilterItems.Count; i++)
            {
                DTFilterItem fIt = aField.FilterItems[i];
                XmlElement item = doc.CreateElement("item");
                items.AppendChild(item);
                item.SetAttribute("item-type", fIt.ItemType.ToString());
                item.SetAttribute("operation", fIt.Operation.ToString());
                item.SetAttribute("arg1", ConvertArgumentToUserCulture(aField, fIt.Arg1));
                item.SetAttribute("arg2", ConvertArgumentToUserCulture(aField, fIt.Arg2));
                item.SetAttribute("bg-color", fIt.BgColor);
                item.SetAttribute("fg-color", fIt.FgColor);
                item.SetAttribute("icon", fIt.Icon);
                item.SetAttribute("render-style", fIt.RenderStyle.ToString());
                item.SetAttribute("legend", fIt.Legend);

                GenericControl tr = table.CreateControl("tr");
                tr.Attributes["item-type"] = fIt.ItemType.ToString();
                GenericControl td = tr.CreateControl("td");
                td.Style["padding"] = "0px 10px 0px 4px";
                // Empty arguments are passed through unchanged; others are converted from enGB for
                // display.
                string arg1 = fIt.Arg1;
                if (!String.IsNullOrEmpty(arg1))
                    arg1 = ConvertArgumentToUserCulture(aField, arg1);
                string arg2 = fIt.Arg2;
                if (!String.IsNullOrEmpty(arg2))
                    arg2 = ConvertArgumentToUserCulture(aField, arg2);
                // Description reads "<ItemType>: <operation> <arg1>", with the icon name before
                // the operation for picture rules and " and <arg2>" appended when a second
                // argument exists.
                string op = DTFilterItem.OperationPrintName(fIt.Operation);
                if(fIt.ItemType == DTFilterItemType.PictureRule)
                    td.InnerText = fIt.ItemType.ToString() + ": " + fIt.Icon + " " + op + " " + arg1;
                else
                    td.InnerText = fIt.ItemType.ToString() + ": " + op + " " + arg1;
                if (!String.IsNullOrEmpty(arg2))
                    td.InnerText = td.InnerText + " and " + arg2;
                // The row shows the rule's colors so the list previews its effect.
                if (fIt.BgColor != "")
                    td.Style["background-color"] = fIt.BgColor;
                if (fIt.FgColor != "")
                    td.Style["color"] = fIt.FgColor;
                td = tr.CreateControl("td");
                td.Style["text-align"] = "right";
                GenericControl itBtn = td.CreateControl("img");
                itBtn.ClassName = "dtEditBtn";
                itBtn.Attributes["src"] = "img/edit.png";
                itBtn.Attributes["title"] = Tr.Translate("Edit Prefilter/Rule");
                // Buttons carry the item's Guid so the client can tell which entry to edit or
                // remove.
                itBtn.Attributes["item"] = fIt.Guid;
                td = tr.CreateControl("td");
                td.Style["padding"] = "0px 10px 0px 0px";
                td.Style["text-align"] = "right";
                itBtn = td.CreateControl("img");
                itBtn.ClassName = "dtRemoveBtn";
                itBtn.Attributes["src"] = "img/delete.gif";
                itBtn.Attributes["title"] = Tr.Translate("Remove Prefilter/Rule");
                itBtn.Attributes["item"] = fIt.Guid;

                td = tr.CreateControl("td");

                td.Style["text-align"] = "center";
                itBtn = td.CreateControl("img");
                itBtn.ClassName = "dtConfigArrow";
                itBtn.Attributes["move"] = "up";
                itBtn.Attributes["src"] = "img/arrow_up.png";
                itBtn.Attributes["title"] = Tr.Translate("Move item up");

                td = tr.CreateControl("td");

                td.Style["text-align"] = "center";
                itBtn = td.CreateControl("img");
                itBtn.ClassName = "dtConfigArrow";
                itBtn.Attributes["move"] = "down";
                itBtn.Attributes["src"] = "img/arrow_down.png";
                itBtn.Attributes["title"] = Tr.Translate("Move item down");


            }
            table.Attributes["itemsxml"] = items.OuterXml;

            return table;
        }
        /// <summary>
        /// Builds the prefilter popup for the field named in the event. The first item element in
        /// the event's XML, when present, fills the form for editing an existing entry; otherwise
        /// the form starts empty. The form is added to the field dialog and shown.
        /// </summary>
        private void CreatePreFilterForm(PresentationEvent ev)
        {
            string type = ev.XmlAttributes["field-type"];
            string guid = ev.XmlAttributes["field"];
            DTField fld = dataTable.FindField(type, guid);
            if (fld == null)
                return;
            XmlNodeList itemNodes = ev.XmlDocument.GetElementsByTagName("item");
            XmlNode item = null;
            if (itemNodes.Count != 0)
                item = itemNodes[0];

            GenericControl form = CreateFieldPopupForm("Prefilter", fld, item);
            GenericControl frmTable = form.CreateControl("table");
            frmTable.ClassName = "dtTable";
            string cap = String.Format(Tr.Translate("Prefilter for '{0}'"), fld.Caption);
            CreateFieldFormHeader(frmTable, cap);
            GenericControl row = frmTable.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            cell.Style["padding"] = "10px";
            cell.InnerText = Tr.Translate("Show items for which the value");
            cell = row.CreateControl("td");
            cell.InnerHtml = "&nbsp;";
            cell.Attributes["colspan"] = "2";
            CreateFieldFormOperationRow(frmTable, fld, item);
            CreateFieldFormFooter(frmTable);
            RegisterFieldForm(form);               


        }
        /// <summary>
        /// Builds the color rule popup: operation row, background and foreground color boxes with
        /// their current values, legend row and footer, followed by a color list added to the field
        /// dialog. Item values come from the event's first item element.
        /// </summary>
        private void CreateColorRuleForm(PresentationEvent ev)
        {
            string type = ev.XmlAttributes["field-type"];
            string guid = ev.XmlAttributes["field"];
            DTField fld = dataTable.FindField(type, guid); 
                if (fld == null)
                    return;
                XmlNodeList itemNodes = ev.XmlDocument.GetElementsByTagName("item");
                XmlNode item = null;
                if (itemNodes.Count != 0)
                    item = itemNodes[0];

            GenericControl form = CreateFieldPopupForm("ColorRule", fld, item);
            GenericControl frmTable = form.CreateControl("table");
            frmTable.ClassName = "dtTable";
            string cap = String.Format(Tr.Translate("Color Rule for '{0}'"), fld.Caption);
            CreateFieldFormHeader(frmTable, cap);
                GenericControl row = frmTable.CreateControl("tr");
                GenericControl cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                cell.InnerText = Tr.Translate("Set cell background color and cell text color if the cell value");
                cell = row.CreateControl("td");
                cell.InnerHtml = "&nbsp;";
                cell.Attributes["colspan"] = "2";
                CreateFieldFormOperationRow(frmTable, fld, item);
                row = frmTable.CreateControl("tr");
                cell = row.CreateControl("td");
                cell.Attributes["colspan"] = "3";
                cell.Style["border-top"] = "1px solid lightgray";

                GenericControl cTable = cell.CreateControl("table");
                row = cTable.CreateControl("tr");
                cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                cell.InnerText = Tr.Translate("Cell Background Color");
                cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                GenericControl color = cell.CreateControl("div");
                color.ClassName = "dtColorBox";
                color.Attributes["color-type"] = "bg-color";
                if (item != null)
                {
                    // When an item is present it must carry bg-color and fg-color attributes,
                    // since .Value is read without a null check.
                    string val = item.Attributes["bg-color"].Value;
                    if (!String.IsNullOrEmpty(val))
                    {
                        color.Style["background-color"] = val;
                        color.Attributes["selected-color"] = val;
                    }
                }
                cell = row.CreateControl("td");
                if (owner.IsRTL)
                    cell.Style["padding-left"] = "60px";
                else
                    cell.Style["padding-right"] = "60px";
            // An empty value or the text "null" shows as "Undefined".
            if (item == null || String.IsNullOrEmpty(item.Attributes["bg-color"].Value) || item.Attributes["bg-color"].Value == "null")
                cell.InnerText = Tr.Translate("Undefined");
            else
                cell.InnerText = item.Attributes["bg-color"].Value;

            cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                cell.InnerText = Tr.Translate("Cell Text Color");
                cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                color = cell.CreateControl("div");
                color.ClassName = "dtColorBox";
                color.Attributes["color-type"] = "fg-color";
                if (item != null)
                {
                    string val = item.Attributes["fg-color"].Value;
                    if (!String.IsNullOrEmpty(val))
                    {
                        color.Style["background-color"] = val;
                        color.Attributes["selected-color"] = val;
                    }
                }

                cell = row.CreateControl("td");
            if (item == null || String.IsNullOrEmpty(item.Attributes["fg-color"].Value) || item.Attributes["fg-color"].Value == "null")
                cell.InnerText = Tr.Translate("Undefined");
            else
                cell.InnerText = item.Attributes["fg-color"].Value;

                CreateFieldFormLegendRow(frmTable, item);
                CreateFieldFormFooter(frmTable);

                RegisterFieldForm(form);
            // The color list is added as an extra item of the field dialog, next to the popup.
            GenericControl ccList = CreateColorSelector();
            ContentObject cObj = owner.AddContentObject(fieldFormId, ccList, "");
            cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
            cObj.HtmlInsertType = HtmlInsertType.AddItem;
            }
        /// <summary>
        /// Builds the picture rule popup: operation row, icon box showing the current icon,
        /// render-style selector, legend and footer, followed by the icon list added to the field
        /// dialog.
        /// </summary>
        private void CreatePictureRuleForm(PresentationEvent ev)
        {
            string type = ev.XmlAttributes["field-type"];
            string guid = ev.XmlAttributes["field"];
            DTField fld = dataTable.FindField(type, guid);
            if (fld == null)
                return;

            XmlNodeList itemNodes = ev.XmlDocument.GetElementsByTagName("item");
            XmlNode item = null;
            if (itemNodes.Count != 0)
                item = itemNodes[0];

            GenericControl form = CreateFieldPopupForm("PictureRule", fld, item);
                GenericControl frmTable = form.CreateControl("table");
                frmTable.ClassName = "dtTable";
                string cap = String.Format(Tr.Translate("Picture Rule for '{0}'"), fld.Caption);
                CreateFieldFormHeader(frmTable, cap);

                GenericControl row = frmTable.CreateControl("tr");
                GenericControl cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                cell.InnerText = Tr.Translate("Set cell picture if the cell value");
            cell = row.CreateControl("td");
                cell.InnerHtml = "&nbsp;";
                cell.Attributes["colspan"] = "2";
                CreateFieldFormOperationRow(frmTable, fld, item);
                row = frmTable.CreateControl("tr");
                cell = row.CreateControl("td");
                cell.Style["border-top"] = "1px solid lightgray";
                cell.Attributes["colspan"] = "3";

                GenericControl cTable = cell.CreateControl("table");
                row = cTable.CreateControl("tr");
                cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                cell.InnerText = Tr.Translate("Cell Picture");
                cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                cell.Style["vertical-align"] = "middle";
                GenericControl button = cell.CreateControl("div");
                button.ClassName = "dtPictureBox";
                GenericControl image = button.CreateControl("img");
                image.Style["margin"] = "4px";

                cell = row.CreateControl("td");
                string renderMode = "Icon";
            // render-style is read only when the item also has a non-empty icon; otherwise the
            // selector defaults to "Icon".
            if (item != null)
                {
                    string val = item.Attributes["icon"].Value;
                if (!String.IsNullOrEmpty(val))
                    {
                        button.Attributes["icon"] = val;
                        image.Attributes["src"] = iconPath + val + ".png";
                        cell.InnerText = val;
                    if(item.Attributes["render-style"] != null)
                            renderMode = item.Attributes["render-style"].Value;
                    }
                }
                else
                {
                    // With no item the icon box gets an inline image and a fixed 22px size, so the
                    // box keeps its dimensions until an icon is picked.
                    cell.InnerHtml = "&nbsp;";
                    button.Attributes["icon"] = "";
                    image.Attributes["src"] = "data:image/gif;base64,R0lGODlhAQABAAD/ACwAAAAAAQABAAACADs=";
                    image.Style["width"] = "22px";
                    image.Style["height"] = "22px";
                }

                if (owner.IsRTL)
                    cell.Style["padding-left"] = "60px";
                else
                    cell.Style["padding-right"] = "60px";

            cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                cell.InnerText = Tr.Translate("Cell Render Style");
                cell = row.CreateControl("td");
                cell.Style["padding"] = "10px";
                GenericControl combo = cell.CreateControl("select");
                combo.ClassName = "dtIconTextMode";
                combo.Style["width"] = "200px";
                combo.Style["border"] = "1px solid lightgray";
                // Option values are parsed as AlfaDataSetColSubType when the rule is saved, so
                // they must stay valid names of that enum.
                GenericControl opt = combo.CreateControl("option");
                opt.Attributes["value"] = "Icon";
                opt.InnerText = Tr.Translate("Icon Only");
                if(renderMode == "Icon")
                    opt.Attributes["selected"] = "";
                opt = combo.CreateControl("option");
                opt.Attributes["value"] = "IconText";
                opt.InnerText = Tr.Translate("Icon Followed by Text");
                if (renderMode == "IconText")
                    opt.Attributes["selected"] = "";
                opt = combo.CreateControl("option");
                opt.Attributes["value"] = "TextIcon";
                opt.InnerText = Tr.Translate("Text Followed by Icon");
                if (renderMode == "TextIcon")
                    opt.Attributes["selected"] = "";

                CreateFieldFormLegendRow(frmTable, item);
                CreateFieldFormFooter(frmTable);

                RegisterFieldForm(form);
                GenericControl ccList = CreatePictureSelector();
                ContentObject cObj = owner.AddContentObject(fieldFormId, ccList, "");
                cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
                cObj.HtmlInsertType = HtmlInsertType.AddItem;
        }
        /// <summary>
        /// Hidden wrapper shared by the three popups. It records the rule type and the field, plus
        /// the item-index of the edited item when there is one; the index attribute must then exist
        /// on the node.
        /// </summary>
        private GenericControl CreateFieldPopupForm(string anItemType, DTField aField, XmlNode aNode)
        {
            GenericControl form = new GenericControl("div");
            form.ClassName = "dtPopupForm";
            form.Attributes["item-type"] = anItemType;
            form.Style["visibility"] = "hidden";
            form.Attributes["field-type"] = aField.FieldType.ToString();
            form.Attributes["field"] = aField.Guid;
            if (aNode != null)
                form.Attributes["item-index"] = aNode.Attributes["index"].Value;

            return form;
        }
        /// <summary>
        /// Title row with a cancel cross, spanning the three columns used by the popup tables.
        /// </summary>
        private void CreateFieldFormHeader(GenericControl aTable, string aCap)
        {
            GenericControl row = aTable.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            cell.Style["text-align"] = "center";
            cell.Style["border-bottom"] = "1px solid lightgray";
            cell.Style["padding"] = "10px";
            cell.InnerText = aCap;
            cell.Attributes["colspan"] = "2";

            cell = row.CreateControl("td");
            cell.Style["border-bottom"] = "1px solid lightgray";

            cell.Style["text-align"] = "right";
            GenericControl button = cell.CreateControl("a");
            button.Attributes["result"] = "Cancel";
            button.Attributes["title"] = Tr.Translate("Click here to exit without saving data");
            button.ClassName = "close_cross";
            GenericControl span = button.CreateControl("span");
            span.ClassName = "ico18 ico18-delete";  

        }
        /// <summary>
        /// Row with the operation selector and two argument boxes. Each operation string is split
        /// on '/' into option value and label. selected-index stores the position of the item's
        /// operation, or 0 when there is no item or no match. The second argument box starts
        /// hidden.
        /// </summary>
        private void CreateFieldFormOperationRow(GenericControl aTable, DTField aField, XmlNode aNode)
        {
            GenericControl row = aTable.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            cell.Style["padding"] = "10px";
            GenericControl combo = cell.CreateControl("select");
            combo.Style["width"] = "200px";
            combo.Style["border"] = "1px solid lightgray";

            int selectedIndex = 0;
            AlfaStrArray filterOps = aField.GetFieldFilterOperations();
            for(int i = 0; i < filterOps.Count; i++)
            {
                AlfaStrArray aItem = new AlfaStrArray(filterOps[i], '/');
                GenericControl opt = combo.CreateControl("option");
                opt.Attributes["value"] = aItem[0];
                opt.InnerText = aItem[1];
                if(aNode != null)
                {
                    string attr = aNode.Attributes["operation"].Value;
                    if (attr == aItem[0])
                    {
                        selectedIndex = i;
                        opt.Attributes["selected"] = "";
                    }
                }
            }
            combo.Attributes["selected-index"] = selectedIndex.ToString();
            cell = row.CreateControl("td");
            cell.Style["padding"] = "10px 10px 10px 10px";
            GenericControl tb = cell.CreateControl("input");
            tb.Attributes["type"] = "text";
            // Fixed ids oper_arg1 and oper_arg2 are used for both boxes in every popup.
            tb.ID = "oper_arg1";
            tb.Name = tb.ID;
            tb.Style["width"] = "100px";
            if(aNode != null)
                tb.Attributes["value"] = aNode.Attributes["arg1"].Value;

            cell = row.CreateControl("td");
            cell.Style["padding"] = "10px 10px 10px 10px";
            tb = cell.CreateControl("input");
            tb.Attributes["type"] = "text";
            tb.ID = "oper_arg2";
            tb.Name = tb.ID;
            tb.Style["width"] = "100px";
            tb.Style["visibility"] = "hidden";
            if (aNode != null)
                tb.Attributes["value"] = aNode.Attributes["arg2"].Value;
        }
        /// <summary>
        /// Legend input row; the legend attribute is optional here, unlike the other item
        /// attributes.
        /// </summary>
        private void CreateFieldFormLegendRow(GenericControl aTable, XmlNode aNode)
        {
            GenericControl row = aTable.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            cell.Style["padding"] = "10px";
            cell.Style["border-top"] = "1px solid lightgray";
            if (owner.IsRTL)
                cell.Style["text-align"] = "left";
            else
                cell.Style["text-align"] = "right";
            cell.InnerText = Tr.Translate("Rule Legend Text:");
            cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            cell.Style["padding"] = "10px";
            cell.Style["width"] = "200px";
            cell.Style["border-top"] = "1px solid lightgray";
            GenericControl tb = cell.CreateControl("input");
            tb.Attributes["type"] = "text";
            tb.ClassName = "dtRuleLegend";
            tb.Name = tb.ID;
            tb.Style["width"] = "200px";
            if(aNode != null)
            {
                XmlAttribute legend = aNode.Attributes["legend"];
                if (legend != null)
                    tb.Attributes["value"] = legend.Value;
            }
        }
        /// <summary>
        /// OK and Cancel buttons, spanning all three columns.
        /// </summary>
        private void CreateFieldFormFooter(GenericControl aTable)
        {
            GenericControl row = aTable.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            cell.Style["border-top"] = "1px solid lightgray";
            cell.Attributes["colspan"] = "3";
            cell.Style["min-width"] = "400px";
            GenericControl innerTable = cell.CreateControl("table");
            innerTable.ClassName = "dtTable";
            innerTable.Style["width"] = "100%";
            row = innerTable.CreateControl("tr");
            cell = row.CreateControl("td");
            GenericControl button = cell.CreateControl("button");
            button.ClassName = "edt_btn fcs";
            button.Attributes["result"] = "OK";
            button.InnerText = Tr.Translate("OK");
            button = cell.CreateControl("button");
            button.ClassName = "edt_btn fcs";
            button.Attributes["result"] = "Cancel";
            button.InnerText = Tr.Translate("Cancel"); 
        }
        /// <summary>
        /// Adds the popup to the field dialog as an extra item and calls ShowPopupForm on it.
        /// </summary>
        private void RegisterFieldForm(GenericControl aForm)
        {
            ContentObject cObj = owner.AddContentObject(fieldFormId, aForm, "");
            cObj.HtmlSourceType = HtmlSourceType.OuterHtml;
            cObj.HtmlInsertType = HtmlInsertType.AddItem;

            string str = String.Format(
                @"{0}.ShowPopupForm();",
                fieldFormId
                );


            owner.AddContentObject("", null, str);

        }
        /// <summary>
        /// Applies the field dialog's result to the field found by type and guid. The caption is
        /// set, the content filter is cleared and rebuilt from the checked rows, and data fields
        /// take alignment and aggregation. Prefilters and rules are rebuilt from the event's item
        /// elements in document order. Settings are then saved, and the report too in
        /// CustomizeReport mode.
        /// </summary>
        private void SaveFieldSettings(PresentationEvent ev)
        {
            string type = ev.XmlAttributes["field-type"];
            string guid = ev.XmlAttributes["field"];
            string capt = ev.XmlAttributes["field-caption"];

            DTField fldTag = null;
            switch(type)
            {
                case "Column":
                    fldTag = DTField.FindFieldByGuid(dataTable.DTDef.ColFields, guid);
                    break;
                case "Data":
                    fldTag = DTField.FindFieldByGuid(dataTable.DTDef.DataFields, guid);
                    break;
                case "Row":
                    fldTag = DTField.FindFieldByGuid(dataTable.DTDef.RowFields, guid);
                    break;
                default:
                    break;
            }

            if (fldTag == null)
                return;

            fldTag.Caption = capt;
            // The content filter is cleared even when no content is sent, so an empty "content"
            // leaves the field unfiltered.
            fldTag.ContentFilter.Clear();
            if(fldTag.FieldType == DTFieldType.Data)
            { 
                string str = ev.XmlAttributes["alignment"];
                if(!String.IsNullOrEmpty(str))
                    fldTag.Alignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), str, true);
                str = ev.XmlAttributes["aggregation"];
                if (!String.IsNullOrEmpty(str))
                    fldTag.AggregationFun = (DTAggregationFun)Enum.Parse(typeof(DTAggregationFun), str, true);
            }
            string contentType = ev.XmlAttributes["content-type"];
            string content = ev.XmlAttributes["content"];
            if (!String.IsNullOrEmpty(contentType) && !String.IsNullOrEmpty(content))
            {
                // Content lists dataset row indexes separated by spaces, e.g. "3 7 12"; each row's
                // value in the field's column becomes a filter entry.
                AlfaStrArray rows = new AlfaStrArray(content.Trim(), ' ');
                for (int i = 0; i < rows.Count; i++)
                {
                    int indx = int.Parse(rows[i], CultureInfo.InvariantCulture);
                    AlfaValue val = dataTable.DataSet[indx][fldTag.DSColIndex];
                    if(val != null)
                    {
                        // Values are stored formatted in enGB; undefined values are stored as
                        // "(blank)", the same text the checkbox list uses.
                        if (val.Defined())
                        {
                            string str1 = AlfaDataTable.GetValueAsString(val, enGB);
                            fldTag.ContentFilter.Items.Add(str1);
                        }
                        else
                            fldTag.ContentFilter.Items.Add("(blank)");
                    }
                }
                // "black" makes the entries an exclusion list (NotIn); any other content type
                // makes them an inclusion list (In).
                if (contentType == "black")
                    fldTag.ContentFilter.Operation = AlfaDsFilterOperation.NotIn;
                else
                    fldTag.ContentFilter.Operation = AlfaDsFilterOperation.In;
            }

            XmlNodeList items = ev.XmlDocument.GetElementsByTagName("item");
            // Items are rebuilt from scratch, so their order in the event becomes the rule order.
            fldTag.FilterItems.Clear();
            for(int i = 0; i < items.Count; i++)
            {
                XmlNode itNode = items[i];
                DTFilterItem fIt = new DTFilterItem();
                // Unknown item-type or operation names make Enum.Parse throw.
                fIt.ItemType = (DTFilterItemType)Enum.Parse(typeof(DTFilterItemType), itNode.Attributes["item-type"].Value, true);
                fIt.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), itNode.Attributes["operation"].Value, true);
                fIt.Arg1 = itNode.Attributes["arg1"].Value;
                if (fIt.Arg1 == null)
                    fIt.Arg1 = "";
                else
                    fIt.Arg1 = ConvertArgumentToEnGB(fldTag, fIt.Arg1.Trim());
                fIt.Arg2 = itNode.Attributes["arg2"].Value;
                if (fIt.Arg2 == null)
                    fIt.Arg2 = "";
                else
                    fIt.Arg2 = ConvertArgumentToEnGB(fldTag, fIt.Arg2.Trim());

                XmlAttribute attr = itNode.Attributes["bg-color"];
                if (attr != null)
                    fIt.BgColor = attr.Value;
                attr = itNode.Attributes["fg-color"];
                if (attr != null)
                    fIt.FgColor = attr.Value;
                attr = itNode.Attributes["icon"];
                if (attr != null)
                {
                    fIt.Icon = attr.Value;
                    // An item with an icon attribute must also carry render-style; an empty mode
                    // keeps the default RenderStyle.
                    string mode = itNode.Attributes["render-style"].Value;
                    if (!String.IsNullOrEmpty(mode))
                        fIt.RenderStyle = (AlfaDataSetColSubType)Enum.Parse(typeof(AlfaDataSetColSubType), mode, true);
                }
                attr = itNode.Attributes["legend"];
                if (attr != null)
                    fIt.Legend = attr.Value;

                fldTag.FilterItems.Add(fIt);
            }
            dataTablePO.SaveRunTimeSettings();
            
            if( owner.App.TestMode == AlfaViewTestMode.CustomizeReport)
                SaveReportConfiguration();
        }
        /// <summary>
        /// Convert the aStr string from user UI to en-GB culture
        /// </summary>
        private string ConvertArgumentToEnGB(DTField aField, string aStr)
        {
            // Parses with the thread culture and writes in enGB. For example, under a culture
            // using ',' for decimals, "1,5" becomes "1.5". Text that does not parse returns "", so
            // invalid numbers or dates are stored empty; other value types pass through unchanged.
            switch (aField.ValueType)
            {
                case AlfaValueType.DateTime:
                case AlfaValueType.TimeSpan:
                    {
                        DateTime date;
                        if (DateTime.TryParse(aStr, out date))
                        {
                            // Dates use enGB's short "d" pattern and NormalizeDateString cuts
                            // anything after a space.
                            return NormalizeDateString(date.ToString("d", enGB));
                        }
                        return "";
                    }
                case AlfaValueType.Integer:
                    {
                        int val;
                        if(int.TryParse(aStr, out val))
                            return val.ToString(enGB);
                        return "";
                    }
                case AlfaValueType.Real:
                    {
                        double val;
                        if(double.TryParse(aStr, out val))
                            return val.ToString(enGB);
                        return "";
                    }
                default:
                    return aStr;
            }
        }
        /// <summary>
        /// Reverse of ConvertArgumentToEnGB: parses the enGB form and writes with the thread
        /// culture, returning "" for text that does not parse.
        /// </summary>
        private string ConvertArgumentToUserCulture(DTField aField, string aStr)
        {
            switch (aField.ValueType)
            {
                case AlfaValueType.DateTime:
                case AlfaValueType.TimeSpan:
                    {
                        DateTime date; 
                        if (DateTime.TryParse(aStr, enGB, DateTimeStyles.None, out date))
                        {
                            // The date is written with its time part and NormalizeDateString then
                            // keeps only the text before the first space.
                            aStr = date.ToString();
                            return NormalizeDateString(aStr);
                        }
                        return "";
                    }
                case AlfaValueType.Integer:
                    {
                        int val;
                        if (int.TryParse(aStr, System.Globalization.NumberStyles.Integer, enGB, out val))
                            return val.ToString();
                        return "";
                    }
                case AlfaValueType.Real:
                    {
                        double val;
                        if (double.TryParse(aStr, System.Globalization.NumberStyles.Float, enGB, out val))
                            return val.ToString();
                        return "";
                    }
                default:
                    return aStr;
            }
        }
        /// <summary>
        /// Keeps the text up to the first space, e.g. "a b c" becomes "a"; text without a space is
        /// returned unchanged.
        /// </summary>
        private string NormalizeDateString(string aStr)
        {
            int i = aStr.IndexOf(' ');
            if (i != -1)
                aStr = aStr.Substring(0, i);
            return aStr;
        }
        /// <summary>
        /// Lists the KnownColor names that are not system colors, sorted alphabetically, each with
        /// a swatch. color-name carries the name the client uses.
        /// </summary>
        private GenericControl CreateColorSelector()
        {
            GenericControl div = new GenericControl("div");
            div.ClassName = "dtColorSelector";
            GenericControl table = div.CreateControl("table");
            table.ClassName = "dtTable";
            table.Style["cursor"] = "pointer";
            List<string> clrList = new List<string>();
            string[] names = Enum.GetNames(typeof(KnownColor));
            for (int i = 0; i < names.Length;i++)
            {
                string name = names[i];
                if(!Color.FromName(name).IsSystemColor)
                {
                    clrList.Add(name);
                }
            }
            clrList.Sort();
            for (int i = 0; i < clrList.Count; i++)
            {
                GenericControl row = table.CreateControl("tr");
                GenericControl cell = row.CreateControl("td");
                cell.Style["padding"] = "0px 8px 0px 8px";
                GenericControl color = cell.CreateControl("div");
                color.Style["background-color"] = clrList[i];
                color.Style["width"] = "48px";
                color.Style["height"] = "16px";
                color.Attributes["color-name"] = clrList[i];
                cell = row.CreateControl("td");
                cell.Style["padding"] = "0px 8px 0px 8px";
                cell.InnerText = clrList[i];
                cell.Attributes["color-name"] = clrList[i];
            }
            return div;
        } 
        /// <summary>
        /// Lists all small icon names sorted, each with its image from iconPath. The icon-path
        /// attribute gives the client the same prefix for building image paths.
        /// </summary>
        private GenericControl CreatePictureSelector()
        {
            AlfaIconArray icons = ms.IconManager.GetAllSmallIcons();
            AlfaStrArray names = new AlfaStrArray();
            for (int i = 0; i < icons.Count; i++)
            {
                names.Add(icons[i].Name);
            }
            names.Sort();



            GenericControl div = new GenericControl("div");
            div.ClassName = "dtPictureSelector";
            div.Attributes["icon-path"] = iconPath;
            GenericControl table = div.CreateControl("table");
            table.ClassName = "dtTable";
            table.Style["cursor"] = "pointer";
            for (int i = 0; i < names.Count; i++)
            {
                GenericControl row = table.CreateControl("tr");
                row.Attributes["icon"] = names[i];
                GenericControl cell = row.CreateControl("td");
                cell.Style["padding"] = "0px 8px 0px 8px";
                GenericControl color = cell.CreateControl("div");
                color.Style["width"] = "22px";
                color.Style["height"] = "22px";
                GenericControl img = color.CreateControl("img");
               img.Attributes["src"] = iconPath + names[i] + ".png";
                cell = row.CreateControl("td");
                cell.Style["padding"] = "0px 8px 0px 8px";
                cell.InnerText = names[i];
            }
            return div;
        }
        /// <summary>
        /// Builds the hidden configuration dialog. A header table is followed by a scrolling table
        /// listing, in order, the current row, column and data fields (checked in their area), then
        /// dataset columns not yet used, then, when a query exists, class properties not yet shown.
        /// Each row carries a col-index that SaveConfig receives back in comma-separated lists per
        /// area.
        /// </summary>
        private void CreateConfigForm(GenericControl aContainer)
        {
            GenericControl frm = aContainer.CreateControl("div");
            frm.ID = configFormId;
            frm.ClassName = "dtConfigForm";
            GenericControl frame = frm.CreateControl("div");
            frame.ClassName = "dtConfigFormFrame";
            GenericControl table = frame.CreateControl("table");
            table.ClassName = "dtTable";

            GenericControl row = table.CreateControl("tr");
            GenericControl cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            cell.Style["padding"] = "10px";
            cell.Style["border-bottom"] = "1px solid lightgray";
            cell.Style["text-align"] = "center";
            cell.Style["font-weight"] = "bold";
            cell.InnerText = Tr.Translate("Data Source");
            cell = row.CreateControl("td");
            cell.Style["border-bottom"] = "1px solid lightgray";
            cell.Style["text-align"] = "right";
            GenericControl button = cell.CreateControl("a");
            button.Attributes["result"] = "Cancel";
            button.Attributes["title"] = Tr.Translate("Click here to exit without saving data");
            button.ClassName = "close_cross";
            GenericControl span = button.CreateControl("span");
            span.ClassName = "ico18 ico18-delete";   
            span.Attributes["result"] = "Cancel";


                row = table.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            cell.Style["padding"] = "4px";
            cell.InnerText = Tr.Translate("Choose fields to add to report:");
            row = table.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            cell.Style["vertical-align"] = "top";
            cell.ClassName = "dtConfigCap1";
            GenericControl table2 = cell.CreateControl("table");
            table2.ClassName = "dtConfigTable1";
            GenericControl grp1 = table2.CreateControl("colgroup");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            GenericControl row2 = table2.CreateControl("tr");
            cell = row2.CreateControl("td");
            cell.ClassName = "dtConfigCap2";
            cell.InnerText = Tr.Translate("Field");
            cell = row2.CreateControl("td");
            cell.ClassName = "dtConfigCap2";
            cell.InnerText = Tr.Translate("Row");
            cell = row2.CreateControl("td");
            cell.ClassName = "dtConfigCap2";
            cell.InnerText = Tr.Translate("Column");
            cell = row2.CreateControl("td");
            cell.ClassName = "dtConfigCap2";
            cell.InnerText = Tr.Translate("Data");
            cell = row2.CreateControl("td");
            cell.ClassName = "dtConfigCap2";
            cell = row2.CreateControl("td");
            cell.ClassName = "dtConfigCap2";


            row = table.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            GenericControl sTable = cell.CreateControl("div");
            if (owner.IsMobileBrowser)
                sTable.ClassName = "dtConfigDivMob";
            else 
                sTable.ClassName = "dtConfigDiv";
            table2 = sTable.CreateControl("table");
            table2.ClassName = "dtConfigTable2";
            table2.Style["width"] = "100%";
            grp1 = table2.CreateControl("colgroup");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");
            grp1.CreateControl("col");

            // Current fields are listed first, grouped row, column, data, each in its definition
            // order.
            CreateConfigSection(table2, DTFieldType.Row);
            CreateConfigSection(table2, DTFieldType.Column);
            CreateConfigSection(table2, DTFieldType.Data);

            // Add unused columns
            //
            for(int i =  0; i < dataTable.DataSet.Columns.Count; i++)
            {
                string propName = dataTable.DataSet.Columns[i];
                string capt = propName;
                // Columns already used by any field are skipped so they are not listed twice.
                DTField fld = dataTable.DTDef.FindField(propName);
                
                if (fld != null)
                    continue;
                // The caption falls back to the column name when there is no info or no column
                // info for this index.
                if (dataTable.DataSet.Info != null)
                {
                    AlfaDataSetColInfo col = dataTable.DataSet.Info.FindColumnByIndex(i);
                    if (col != null)
                        capt = col.ShowName;
                }

                capt = CleanInvalidXmlChars(capt);

                row2 = table2.CreateControl("tr");
                row2.Attributes["col-index"] = i.ToString();

                GenericControl nameCell = row2.CreateControl("td");
                nameCell.ClassName = "dtConfigPropName1";
                nameCell.InnerText = capt;
                nameCell.Attributes["title"] = capt;

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                GenericControl chkBox = cell.CreateControl("input");
                chkBox.ClassName = "dtConfigCheckbox";
                chkBox.Attributes["type"] = "checkbox";
                chkBox.Attributes["field-type"] = "Row";

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                chkBox = cell.CreateControl("input");
                chkBox.ClassName = "dtConfigCheckbox";
                chkBox.Attributes["type"] = "checkbox";
                chkBox.Attributes["field-type"] = "Column";

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                chkBox = cell.CreateControl("input");
                chkBox.ClassName = "dtConfigCheckbox";
                chkBox.Attributes["type"] = "checkbox";
                chkBox.Attributes["field-type"] = "Data";

                cell = row2.CreateControl("td");

                cell.Style["text-align"] = "center";
                GenericControl img = cell.CreateControl("img");
                img.ClassName = "dtConfigArrow";
                img.Attributes["move"] = "up";
                img.Attributes["src"] = "img/arrow_up.png";
                img.Attributes["title"] = Tr.Translate("Move field up");
                // Unused columns show hidden move arrows and a gray name.
                img.Style["visibility"] = "hidden";

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                img = cell.CreateControl("img");
                img.ClassName = "dtConfigArrow";
                img.Attributes["move"] = "down";
                img.Attributes["src"] = "img/arrow_down.png";
                img.Attributes["title"] = Tr.Translate("Move field down");
                img.Style["visibility"] = "hidden";
                nameCell.Style["color"] = "gray";

            }

                // Check Query Groups
                //
                if (dataTablePO.AlfaQuery != null)
                {
                    // Only query properties that are not references, are sortable or text, are not
                    // excluded for the class, and are not already shown are offered.
                    AlfaSqlQuery query = dataTablePO.AlfaQuery;
                    for (int i = 0; i < query.ClassAliasList.Count; i++)
                    {
                        string alias = query.ClassAliasList.GetKey(i) as string;
                        string className = query.ClassAliasList[alias] as string;
                        AlfaClass cl = dataTablePO.ModelSource.FindClassByName(className);
                        if (cl == null)
                            continue;
                        AlfaStrArray excProps = ms.Solution.GetClassExcludedProperties(cl.Name);

                        for (int j = 0; j < cl.GlobalProperties.Count; j++)
                        {
                            var p = cl.GlobalProperties[j];
                            if (p.IsReference() || (!p.IsSortable && !p.IsText()))
                                continue;
                            if (excProps.Contains(p.Name))
                                continue;
                            AlfaQueryProperty queryProp =
                                query.ShowProperties.FindByClassAliasAndName(alias, p.Name);
                            if (queryProp != null)
                                continue;

                            row2 = table2.CreateControl("tr");
                            // col-index "alias.Prop" is the form CreateNewFields resolves as a
                            // query property.
                            row2.Attributes["col-index"] = alias + "." + p.Name;

                            string capt = alias + "." + ms.Context.GetPropertyCaption(cl, p, true);
                            // When the alias equals the class name, the caption uses the class
                            // caption instead of the alias.
                            if (alias == cl.Name)
                                capt = Tr.TranslateMM(cl.Caption) + "." + ms.Context.GetPropertyCaption(cl, p, true);

                            capt = CleanInvalidXmlChars(capt);

                            GenericControl cell2 = row2.CreateControl("td");
                            cell2.ClassName = "dtConfigPropName1";
                            cell2.Style["color"] = "gray";
                            cell2.InnerText = capt;
                            cell2.Attributes["title"] = capt;

                            cell2 = row2.CreateControl("td");
                            cell2.Style["text-align"] = "center";
                            GenericControl chkBox2 = cell2.CreateControl("input");
                            chkBox2.Attributes["type"] = "checkbox";
                            chkBox2.ClassName = "dtConfigCheckbox";
                            chkBox2.Attributes["field-type"] = "Row";

                            cell2 = row2.CreateControl("td");
                            cell2.Style["text-align"] = "center";
                            chkBox2 = cell2.CreateControl("input");
                            chkBox2.Attributes["type"] = "checkbox";
                            chkBox2.ClassName = "dtConfigCheckbox";
                            chkBox2.Attributes["type"] = "checkbox";
                            chkBox2.Attributes["field-type"] = "Column";
                            
                            cell2 = row2.CreateControl("td");
                            cell2.Style["text-align"] = "center";
                            chkBox2 = cell2.CreateControl("input");
                            chkBox2.Attributes["type"] = "checkbox";
                            chkBox2.ClassName = "dtConfigCheckbox";
                            chkBox2.Attributes["field-type"] = "Data";

                            cell2 = row2.CreateControl("td");
                           
                            cell2.Style["text-align"] = "center";
                            GenericControl img2 = cell2.CreateControl("img");
                            img2.ClassName = "dtConfigArrow";
                            img2.Attributes["move"] = "up";
                            img2.Attributes["src"] = "img/arrow_up.png";
                            img2.Attributes["title"] = Tr.Translate("Move field up");
                            img2.Style["visibility"] = "hidden";

                            cell2 = row2.CreateControl("td");
                            cell2.Style["text-align"] = "center";
                            img2 = cell2.CreateControl("img");
                            img2.ClassName = "dtConfigArrow";
                            img2.Attributes["move"] = "down";
                            img2.Attributes["src"] = "img/arrow_down.png";
                            img2.Attributes["title"] = Tr.Translate("Move field down");
                            img2.Style["visibility"] = "hidden";

                        }
                    }
                }

            row = table.CreateControl("tr");
            cell = row.CreateControl("td");
            cell.Attributes["colspan"] = "2";
            GenericControl footerDiv = cell.CreateControl("div");
            footerDiv.ClassName = "dtFieldFooter";
            table2 = footerDiv.CreateControl("table");
            table2.ClassName = "dtTable";
            table2.Style["width"] = "100%";
            row = table2.CreateControl("tr");
            cell = row.CreateControl("td");
            GenericControl img11 = cell.CreateControl("button");
            img11.ClassName = "edt_btn fcs";
            
            img11.Attributes["result"] = "OK";
            img11.InnerText = Tr.Translate("OK");
            img11 = cell.CreateControl("button");
            img11.ClassName = "edt_btn fcs";
            img11.Attributes["result"] = "Cancel";
            img11.InnerText = Tr.Translate("Cancel");
        }
        /// <summary>
        /// Writes one config row per non-dummy field of the given area, with the matching checkbox
        /// checked. col-index is the field's dataset column index, or its ColName when the column
        /// is not in the dataset, as with query-property fields.
        /// </summary>
        void CreateConfigSection(GenericControl t2, DTFieldType aFieldType)
        {
            List<DTField> flds = dataTable.DTDef.RowFields;
            if (aFieldType == DTFieldType.Column)
                flds = dataTable.DTDef.ColFields;
            else if (aFieldType == DTFieldType.Data)
                flds = dataTable.DTDef.DataFields;
            for (int i = 0; i < flds.Count; i++)
            {
                DTField fld = flds[i];
                if (fld.IsDummy)
                    continue;
                string capt = GetFieldTranslatedCaption(fld);
                capt = CleanInvalidXmlChars(capt);

                GenericControl row2 = t2.CreateControl("tr");
                int index = dataTable.DataSet.GetColIndex(fld.ColName);
                if (index == -1)
                    row2.Attributes["col-index"] = fld.ColName;
                else
                    row2.Attributes["col-index"] = index.ToString();
                if (aFieldType == DTFieldType.Row)
                    row2.ClassName = "dtRowField";
                else if (aFieldType == DTFieldType.Column)
                    row2.ClassName = "dtColumnField";
                else if (aFieldType == DTFieldType.Data)
                    row2.ClassName = "dtDataField";
                else
                    row2.ClassName = "dtNoField";

                GenericControl cell = row2.CreateControl("td");
                cell.InnerText = capt;
                cell.Attributes["title"] = capt;
                cell.ClassName = "dtConfigPropName1";

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                GenericControl chkBox = cell.CreateControl("input");
                chkBox.ClassName = "dtConfigCheckbox";
                chkBox.Attributes["type"] = "checkbox";
                chkBox.Attributes["field-type"] = "Row";
                if (aFieldType == DTFieldType.Row)
                    chkBox.Attributes["checked"] = "checked";

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                chkBox = cell.CreateControl("input");
                chkBox.ClassName = "dtConfigCheckbox";
                chkBox.Attributes["type"] = "checkbox";
                chkBox.Attributes["field-type"] = "Column";
                if (aFieldType == DTFieldType.Column)
                    chkBox.Attributes["checked"] = "checked";

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                chkBox = cell.CreateControl("input");
                chkBox.ClassName = "dtConfigCheckbox";
                chkBox.Attributes["type"] = "checkbox";
                chkBox.Attributes["field-type"] = "Data";
                if (aFieldType == DTFieldType.Data)
                    chkBox.Attributes["checked"] = "checked";

                cell = row2.CreateControl("td");

                cell.Style["text-align"] = "center";
                GenericControl img = cell.CreateControl("img");
                img.ClassName = "dtConfigArrow";
                img.Attributes["move"] = "up";
                img.Attributes["src"] = "img/arrow_up.png";
                img.Attributes["title"] = Tr.Translate("Move field up");

                cell = row2.CreateControl("td");
                cell.Style["text-align"] = "center";
                img = cell.CreateControl("img");
                img.ClassName = "dtConfigArrow";
                img.Attributes["move"] = "down";
                img.Attributes["src"] = "img/arrow_down.png";
                img.Attributes["title"] = Tr.Translate("Move field down");

            }
        }
        /// <summary>
        /// Only emits the Show call; the dialog markup was built by CreateContainer.
        /// </summary>
        private void ShowConfigForm(PresentationEvent ev)
        {
            string str = String.Format(
                @"{0}.Show();",
                configFormId
                );


            owner.AddContentObject("", null, str);
        }
        /// <summary>
        /// Rebuilds the three field lists from the comma-separated col-index lists in the event's
        /// Row, Column and Data attributes and replaces them wholesale. A missing list leaves that
        /// area empty.
        /// </summary>
        private void SaveConfig(PresentationEvent ev)
        {
            string rows = ev.XmlAttributes["Row"];
            string cols = ev.XmlAttributes["Column"];
            string data = ev.XmlAttributes["Data"];
            List<DTField> rowFields = CreateNewFields(rows, dataTable.DTDef.RowFields, DTFieldType.Row);
            List<DTField> colFields = CreateNewFields(cols, dataTable.DTDef.ColFields, DTFieldType.Column);
            List<DTField> dataFields = CreateNewFields(data, dataTable.DTDef.DataFields, DTFieldType.Data);
            dataTable.DTDef.RowFields = rowFields;
            dataTable.DTDef.ColFields = colFields;
            dataTable.DTDef.DataFields = dataFields;
            dataTablePO.SaveRunTimeSettings();

            if( owner.App.TestMode == AlfaViewTestMode.CustomizeReport)
                SaveReportConfiguration();

        }
        /// <summary>
        /// Turns col-index entries into fields, in list order. A numeric entry names a dataset
        /// column: the field of the same name in this area is reused, one from another area is
        /// moved here, or a new one is made with the column's ShowName as caption. A non-numeric
        /// entry "alias.Prop" becomes a query-property field only when the alias, class and
        /// property all resolve; otherwise it is dropped.
        /// </summary>
        private List<DTField> CreateNewFields(string aColIndexesStr, List<DTField> dtFields, DTFieldType aFieldType)
        {
            List<DTField> result = new List<DTField>();
            if (String.IsNullOrEmpty(aColIndexesStr))
                return result;
            AlfaStrArray colDef = new AlfaStrArray(aColIndexesStr, ',');
            for (int i = 0; i < colDef.Count; i++)
            {
                if(IsStringInteger(colDef[i]))
                { 
                    int colIndex = int.Parse(colDef[i]);
                    string propName = dataTable.DataSet.Columns[colIndex];
                    DTField fld = DTField.FindFieldByName(dtFields, propName);
                    if (fld == null)
                    { // check if propName exists in the existing field definitions
                        DTField existing = dataTable.DTDef.FindField(propName);
                        if (existing != null)
                        {
                            fld = existing;
                            // Changing FieldType moves the existing field object, with its
                            // settings, into the new area.
                            fld.FieldType = aFieldType;
                        }
                        else
                        {
                            fld = new DTField(propName, aFieldType);
                            if (dataTable.DataSet.Info != null)
                            {
                                AlfaDataSetColInfo col = dataTable.DataSet.Info.FindColumnByIndex(colIndex);
                                if (col != null)
                                    fld.Caption = col.ShowName;
                            }
                        }
                        result.Add(fld);
                        continue;
                    }
                    result.Add(fld);
                    continue;
                }

                if (dataTablePO.AlfaQuery != null)
                {
                    AlfaStrArray prop = new AlfaStrArray(colDef[i], '.');
                    if(prop.Count == 2)
                    {
                        string classAlias = prop[0];
                        string propName = prop[1];
                        string className = dataTablePO.AlfaQuery.ClassAliasList[classAlias] as string;
                        if(!String.IsNullOrEmpty(className))
                        {
                            AlfaClass cl = dataTablePO.ModelSource.FindClassByName(className);
                            if(cl != null)
                            {
                                AlfaProperty prop2 = cl.GetProperty(propName);
                                if (prop2 != null) 
                                { 
                                    DTField fld = new DTField(colDef[i], aFieldType);
                                    fld.FieldSubType = DTFieldSubType.AQLProperty;
                                    // Caption is the class caption, a dot, and the property
                                    // caption.
                                    fld.Caption = cl.Caption + "." + ms.Context.GetPropertyCaption(cl, prop2, true);
                                    result.Add(fld);
                                }
                            }
                            
                        }
                    }
                }
            }
            return result;

        }
        /// <summary>
        /// True only when every character is a digit, so "12" qualifies and "-1" or "a.b" do not.
        /// </summary>
        private bool IsStringInteger(string aStr)
        {
            for (int i = 0; i < aStr.Length; i++ )
                if (!Char.IsDigit(aStr[i]))
	               return false;
           return true;
        }
        /// <summary>
        /// Stores the user's cell selection. A non-empty result sets the selection reference, cell
        /// position and scroll offsets, which CreateContainer later hands back to the client as
        /// xscroll and yscroll. An empty result clears the selection and cell position but keeps
        /// the scroll values. After saving, the tool bar's enabler script is emitted when the
        /// object has a tool bar.
        /// </summary>
        public static void CommitDTSelection(IContentProvider cp, PresentationEvent ev)
        {
            AlfaPresentationDataTable dt = (AlfaPresentationDataTable)ev.Sender;
            if (dt == null)
                return;
            if (!String.IsNullOrEmpty(ev.Result))
            {
                AlfaReference r = new AlfaReference(ev.Result);
               
                dt.SetSelection(r);
                string pos = ev.XmlAttributes["cell-pos"];
                dt.Settings.CellPos = pos;
                // Scroll values must be invariant-culture numbers; anything else throws.
                double xscroll = double.Parse(ev.XmlAttributes["xscroll"], CultureInfo.InvariantCulture);
                double yscroll = double.Parse(ev.XmlAttributes["yscroll"], CultureInfo.InvariantCulture);
                dt.Settings.ScrollX = xscroll;
                dt.Settings.ScrollY = yscroll;
            }
            else
            {
                dt.SetSelection(AlfaReference.Empty);
                dt.Settings.CellPos = "";
            }
            dt.SaveRunTimeSettings();

            if (dt.HasToolBar)
            {
                string str = POToolBar.GetEnablerScript(cp, dt);
                cp.AddContentObject("", null, str);
            }
        }
        /// <summary>
        /// Flips the sort order of the field named in the event (anything not Ascending becomes
        /// Ascending) and saves it. HandleEvent rebuilds the table after this returns.
        /// </summary>
        private void ExecuteSort(PresentationEvent ev)
        {
            string type = ev.XmlAttributes["field-type"];
            string guid = ev.XmlAttributes["field"];
            DTField fldTag = null;
            switch (type)
            {
                case "Column":
                    fldTag = DTField.FindFieldByGuid(dataTable.DTDef.ColFields, guid);
                    break;
                case "Data":
                    fldTag = DTField.FindFieldByGuid(dataTable.DTDef.DataFields, guid);
                    break;
                case "Row":
                    fldTag = DTField.FindFieldByGuid(dataTable.DTDef.RowFields, guid);
                    break;
                default:
                    break;
            }
            if (fldTag == null)
                return;
            if (fldTag.SortOrder == SqlSortOrder.Ascending)
                fldTag.SortOrder = SqlSortOrder.Descending;
            else fldTag.SortOrder = SqlSortOrder.Ascending;

            if (owner.App.TestMode == AlfaViewTestMode.CustomizeReport)
                SaveReportConfiguration();
            dataTablePO.SaveRunTimeSettings();
        }
        /// <summary>
        /// Writes the current field definition XML into the first Presentation/DataTable control of
        /// the report that owns this view, then stores the report inside an in-memory transaction.
        /// success tells EndInMemoryTransaction whether the update completed. Changed is reset in
        /// finally either way. Nothing happens when the view's owner is not a report.
        /// </summary>
        private void SaveReportConfiguration()
        {
            AlfaView view = dataTablePO.View;
            AlfaReport report = view.ViewDef.OwnerTag as AlfaReport;
            if (report != null)
            {
                AlfaControlDefArray ctrls = report.ViewDef.GetAllControls();
                for (int i = 0; i < ctrls.Count; i++)
                {
                    AlfaControlDef ctrl = ctrls[i];
                    if (ctrl.Type == "Presentation" &&
                        ctrl.SubType == "DataTable")
                    {
                        string s = dataTable.DTDef.GetXml();
                        ctrl.XmlDef = s;
                        break;
                    }
                }
                report.Changed = true;
                ms.StartInMemoryTransaction(true);
                bool success = false;

                try
                {
                    AlfaInstance ins = ms.GetInstanceForUpdate(report.Reference);
                    report.PutIntoInstance(ins);
                    success = true;
                }
                finally
                {
                    report.Changed = false;
                    ms.EndInMemoryTransaction(success);
                }
            }
        }
        /// <summary>
        /// Splits a caption on '.'. With exactly two parts, each part goes through Tr.TranslateMM
        /// and the parts are joined again, so "Order.Amount" is handled as "Order" and "Amount".
        /// Any other caption, with no dot or with several, goes through Tr.TranslateMM whole.
        /// </summary>
        private string GetFieldTranslatedCaption(DTField aField)
        {
            string capt = aField.Caption;
            if(capt.IndexOf('.') != -1)
            {
                AlfaStrArray strs = 
                    new AlfaStrArray(capt, '.');
                if (strs.Count == 2)
                    capt = Tr.TranslateMM(strs[0]) +"."+Tr.TranslateMM(strs[1]);
                else 
                    capt = Tr.TranslateMM(capt);
            }
            else
                capt = Tr.TranslateMM(capt);

            return capt;
        }
    }
}
