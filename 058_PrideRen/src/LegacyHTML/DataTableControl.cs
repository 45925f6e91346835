/*
 * Renders a pivot-style data table presentation object as legacy HTML and handles the client
 * events that page, scroll, resize, sort, filter, expand and reconfigure it. CreateContent builds
 * the whole widget on this control: a filter strip, scrolling and fixed row header tables, a paged
 * column header table, the content area, level expand/collapse controls, a page tool, hidden
 * config and field popups, and the registered client scripts. The static HandleEvent builds a new
 * control for each event, because the constructor rebuilds the leaf-header list endCols. It then
 * either returns rebuilt fragments through AddHTMLBlock and AddScript, or saves settings and
 * reloads the whole control. Expanded and collapsed state is kept in the presentation object's
 * Settings.Cells, looked up by DTCell hash key, and row group extents come from dataTable.Areas
 * keyed "row_col". InitializeColHeaders sets the Display flags that the column width and page
 * calculations read, so it runs before them.
 */
namespace PrideRen.LegacyHTML;
using QuanoLix;
using AlfaCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using System.Xml;
using MibeNor.Model.Common;
using System.Collections;
using System.Drawing;

/// <summary>
/// The control itself is the outer div. CreateContainer gives it its ID, classes, styles and
/// attributes, and adds every child element to it.
/// </summary>
public class DataTableControl : GenericControl
   {
     /// <summary>
     /// Presentation object being rendered. Its Id prefixes every element id and script name built
     /// here, and its Settings, Config and Pager hold the state that survives between events.
     /// </summary>
     private AlfaPresentationDataTable dataTablePO;
     /// <summary>
     /// Fallback width in pixels for a column header cell. The constructor replaces it from Config
     /// when a data table exists, and GetColHeaderCellWidth returns it when no stored width
     /// applies.
     /// </summary>
     private float colHeaderCellWidth = 120;
     /// <summary>
     /// Leaf headers of every top-level column, appended in column order by the constructor. An
     /// index into this list is a column position counted after the row fields, the same number
     /// Area.Start minus the row field count gives elsewhere.
     /// </summary>
     private List<DTHeader> endCols = new List<DTHeader>();
     /// <summary>
     /// May be null. When it is, the constructor collects no headers and CreateContainer renders
     /// only a no-data message.
     /// </summary>
     private AlfaDataTable dataTable;
     protected System.Globalization.CultureInfo curCulture ;
     /// <summary>
     /// Id of the field popup div. It is also the script name under which AddEmbededScripts
     /// registers the field form, and later AddScript and AddHTMLBlock calls target it.
     /// </summary>
     private string   fieldFormId = "";
     /// <summary>
     /// Id of the config popup div and the script name of its client form object.
     /// </summary>
     private string   configFormId = "";
     /// <summary>
     /// Fixed culture used to store content filter values and rule arguments, so saved settings
     /// read the same whatever the user's culture. ConvertArgumentToUserCulture turns them back for
     /// display.
     /// </summary>
     private CultureInfo enGB = new CultureInfo("en-GB");
     /// <summary>
     /// When false, CreatePOTool still builds the page tool but hides it with display none.
     /// </summary>
     private bool bPOTool = true;
     /// <summary>
     /// Model source of the presentation object, used for icon lookup, user settings, captions and
     /// the report transaction.
     /// </summary>
     private readonly AlfaModelSource ms;
     
     /// <summary>
     /// Each event handler builds a new instance, so endCols starts empty here and holds only the
     /// leaves of the current column tree.
     /// </summary>
     public DataTableControl(ContentProvider anOwner, AlfaPresentationDataTable anObject)
      : base(anOwner, "div")
     { 
       ms = anObject.ModelSource;
       dataTablePO = anObject;
       dataTable = dataTablePO.DataTable;
       if(dataTable != null)
        {
          colHeaderCellWidth = dataTablePO.Config.ColHeaderCellWidth;
          for(int i=0; i < dataTable.Columns.Count; i++)
           {
             // GetEndChildren appends into the shared list, so after the loop endCols holds the
             // leaves of all columns one after another.
             dataTable.Columns[i].GetEndChildren(endCols);
           }
        }
       // Both popup ids are derived even when there is no data table, so every id-based call finds
       // the same names.
       fieldFormId = dataTablePO.Id + "_FieldForm";
       configFormId = dataTablePO.Id + "_ConfigForm";
     }

     /// <summary>
     /// Client JavaScript variable name of the main table object. AddEmbededScripts registers it,
     /// and later calls invoke its GetColHeaderPage, UpdateRowHeaders, AfterLoadContentPage and
     /// AfterLoadColHeaderPage methods.
     /// </summary>
     public string VarName 
     {
       get 
        { 
          return dataTablePO.Id + "_js_var"; 
        }
     }

     private string CleanInvalidXmlChars(string aStr)
     {
       return  aStr.CleanInvalidXmlChars();
     }

     /// <summary>
     /// Pivoted rows that row headers, content cells and paging read; null when there is no data
     /// table.
     /// </summary>
     public AlfaDataSet Ds
     {
       get { return (dataTable != null)? dataTable.DsPivot : null;  }
     }

     /// <summary>
     /// Decides which edge elements are anchored to and which direction class AddDirectionClass
     /// adds.
     /// </summary>
     private bool IsRTL
     {
       get { return dataTablePO.ModelSource.IsRightToLeftCulture; }
     }

     /// <summary>
     /// Id of the outer container. ReloadControl inserts a rebuilt container after the element with
     /// this id.
     /// </summary>
     private static string GetContainerDivId(AlfaPresentationObject po)
      {
        return po.Id + "_dtcont";
      }
    
     /// <summary>
     /// Id of the div that holds the content table. DT_GetContentPage and DT_GetColHeaderPage
     /// replace it whole with OuterHtml.
     /// </summary>
     private static string GetContentPageDivId(AlfaPresentationObject po)
      {
        return po.Id + "_cntPage";
      }

     /// <summary>
     /// Registers the client objects for the table, the config form and the field form.
     /// CreateContent and ReloadControl call it only after the container markup is built. It adds
     /// nothing when there is no data table.
     /// </summary>
     private void AddEmbededScripts()
      {
        if(dataTable == null)
         {
           return;
         }

        // The main object gets the container id to bind to, the modal level it lives in, and the
        // text direction.
        Dictionary<string, object> attrs = new Dictionary<string, object>
        {
          { "poID", dataTablePO.Id },
          { "contDiv", GetContainerDivId(dataTablePO)},
          { "modalLevel", owner.PresentationManager.ModalLevel},
          { "dir", IsRTL?"rtl":"ltr" }
        };
        owner.AddScript(VarName, "DataTable" ,true, attrs);

        attrs = new Dictionary<string, object>
        {
            { "poID", dataTablePO.Id },
            { "divId", configFormId}
        };
        owner.AddScript(configFormId, "DTConfigForm", true, attrs);

        // The field form receives the same SVG paths that CreateFieldItemsTable uses for the edit,
        // delete and move icons of its item rows.
        attrs = new Dictionary<string, object>
        {
            { "poID", dataTablePO.Id },
            { "divId", fieldFormId},
            { "editIcon", GenerateSVGIconPath("DTC_edit") },
            { "deleteIcon", GenerateSVGIconPath("DTC_delete") },
            { "upIcon", GenerateSVGIconPath("DTC_arrow_up") },
            { "downIcon", GenerateSVGIconPath("DTC_arrow_down") }
        };
        owner.AddScript(fieldFormId, "DTFieldForm", true, attrs);

      }

     /// <summary>
     /// Public entry point: builds the markup on this control first, then registers the scripts
     /// that attach to it.
     /// </summary>
     public void CreateContent()
      {
        CreateContainer();
        AddEmbededScripts();
      }

     /// <summary>
     /// Builds the whole widget on this control and returns it. The order of steps matters:
     /// InitializeColHeaders sets the Display flags before CalculateColHeaderTotalWidth and
     /// CalculateColHeaderPage read them, and the row header tables are filled before the page tool
     /// reads the pager.
     /// </summary>
     private GenericControl CreateContainer()
     {
       this.ID = GetContainerDivId(dataTablePO);
       this.AddClass(FocusableClass);
       this.AddClass(FocusMarkerClass);

       this.AddClass("dtc_common");
       this.Style["color"] = "black";
       this.Style["width"] = "100%";
       this.Style["height"] = "100%";

       // Hidden div carrying the column header class under a fixed id. It takes no visible space
       // because display is none.
       GenericControl divstyle = CreateControl("div");
       divstyle.Style["display"] = "none";
       divstyle.ClassName = "dtColHC";
       divstyle.ID = "dt_style_div";

       // The shared counter is advanced first and this control takes the earlier value. For
       // example, a counter of 5 becomes 6 and the container gets tab index 5.
       this.tabIndex += 1;
       this.SetTabIndexAttribute(this.tabIndex-1);

       // With no data table only a message div is added. The method returns before any code that
       // reads dataTable or Ds.
       if(dataTable == null)
        {
          GenericControl cont = CreateControl("div");
          cont.InnerText = AlfaView.GetNoDataToDisplayText(dataTablePO.View);
          return this;
        }

       // Scroll positions stored by CommitDTSelection are written in invariant culture, so the
       // client always sees a dot as the decimal separator.
       this.Attributes["xscroll"] = dataTablePO.Settings.ScrollX.ToString(System.Globalization.CultureInfo.InvariantCulture);
       this.Attributes["yscroll"] = dataTablePO.Settings.ScrollY.ToString(System.Globalization.CultureInfo.InvariantCulture);

       //Creates data source button, prefilter and color rule buttons for each data field
       CreateFilterArea(this);

       //Creates columns headers, calculates column tree levels and merged cells
       this.InitializeColHeaders();

       //Creates content window and the content page container
       GenericControl scrContDiv = this.CreateControl("div");
       scrContDiv.ClassName = "dtContentDiv";
       // Containers get the inverse direction class and cells get the normal one; see
       // AddDirectionClass.
       this.AddDirectionClass(scrContDiv, true);

       GenericControl pageDiv = scrContDiv.CreateControl("div");
       pageDiv.ID = GetContentPageDivId(dataTablePO);
       pageDiv.ClassName = "dtContentPage";

       //Creates vertical scrollbar 
       GenericControl scrBar = scrContDiv.CreateControl("div");
       scrBar.ClassName = "dtVerScroll";
       // The vertical scrollbar div is 1px wide, and the horizontal one below is 1px high.
       scrBar.Style["width"] = "1px";

       //Createt horisontal scrollbar
       scrBar = scrContDiv.CreateControl("div");
       scrBar.ClassName = "dtHorScroll";
       scrBar.Style["height"] = "1px";
       if(IsRTL)
        { scrBar.Style["right"] = "0px"; }
       else
        { scrBar.Style["left"] = "0px"; }

       //Creates rows headers div. Row headers header row is in the content div.
       GenericControl rowHdrDiv = this.CreateControl("div");
       // RecreateRowHeaders sends its rebuilt table to the element with this id.
       rowHdrDiv.ID = "RowHeader_" + dataTablePO.Id;
       rowHdrDiv.ClassName = "dtRowHeaderDiv";
       this.AddDirectionClass(rowHdrDiv, true);

       if(IsRTL)
        { rowHdrDiv.Style["right"] = "0px"; }
       else
        { rowHdrDiv.Style["left"] = "0px"; }

       GenericControl rowsTb = rowHdrDiv.CreateControl("table");
       rowsTb.ClassName = "dtHeaderTable";
       if(IsRTL)
        { rowsTb.Style["right"] ="0px"; }
       else
        { rowsTb.Style["left"] ="0px"; }

       // The same three steps, colgroup, fixed header row and data rows, are repeated by
       // RecreateRowHeaders. The table must be built in that order to keep columns aligned.
       this.CreateRowHeaderColGroup(rowsTb);
       this.FillFixedRowHeaderTable(rowsTb);
       this.FillRowHeadersTable(rowsTb);

       //Creates Fixed rows headers div. Row header cells foe the header also in Unfixed rows headers table, but hidden there.
       GenericControl fixedRowHdrDiv = this.CreateControl("div");  
       fixedRowHdrDiv.ClassName = "dtFixHeaderDiv";
       this.AddDirectionClass(fixedRowHdrDiv, true);
       if(IsRTL)
        { fixedRowHdrDiv.Style["right"] = "0px"; }
       else
        { fixedRowHdrDiv.Style["left"] = "0px"; }

       // This copy receives only the colgroup and the field header row, with no data rows.
       GenericControl rowsTb1 = fixedRowHdrDiv.CreateControl("table");
       rowsTb1.ClassName = "dtHeaderTable";

       this.CreateRowHeaderColGroup(rowsTb1);
       this.FillFixedRowHeaderTable(rowsTb1);

       //Creates the columns headers data container.
       GenericControl colHdrDiv = this.CreateControl("div");
       colHdrDiv.ClassName = "dtColHeaderDiv";
       this.AddDirectionClass(colHdrDiv, true);
       colHdrDiv.ID = "ColHeader_" + dataTablePO.Id;

       if(IsRTL)
        { colHdrDiv.Style["right"] = "0px"; }
       else
        { colHdrDiv.Style["left"] = "0px"; }

       // The horizontal scroll div is sized to the full width of all displayed leaf columns,
       // although only the first page of headers is rendered. For example, 40 displayed columns of
       // 120px give 4800.00px.
       float tblWidth = this.CalculateColHeaderTotalWidth();
       GenericControl scrTb = colHdrDiv.CreateControl("div");
       scrTb.ClassName = "dtHorScroll";
       scrTb.Style["width"] = tblWidth.ToString("F2", CultureInfo.InvariantCulture) +"px";
       scrTb.Style["height"] = "1px";
       if(IsRTL)
        { scrTb.Style["right"] = "0px"; }
       else
        { scrTb.Style["left"] = "0px"; }

       GenericControl tb = colHdrDiv.CreateControl("table");
       
       //Creates initial piece of the columns headers
       DTPage page = this.CalculateColHeaderPage(0f, 3000);
       // Passing null heights makes FillColHeaderTable use its default of 32px per header row.
       this.FillColHeaderTable(tb, page , null);

       //Creates area for filters, headers levels expanders and center collapsers
       this.CreateAdminArea(this);

       // Booleans are lowercased to "true" or "false" for the client script.
       this.Attributes["hasColFields"] = this.dataTable.HasColFields.ToString().ToLower();
       this.Attributes["hasRowFields"] = this.dataTable.HasRowFields.ToString().ToLower();
       this.Attributes["fixCols"] = this.dataTable.DTDef.RowFields.Count.ToString();
       // Fixed header rows are the column fields plus one, for the row of leaf captions.
       this.Attributes["fixRows"] = (this.dataTable.DTDef.ColFields.Count +1).ToString();
       this.Attributes["previousPage"] = this.dataTablePO.Config.PreviousPage;
       this.Attributes["lastPage"] = this.dataTablePO.Config.LastPage;

       // CreatePOTool returns null when there are no pivot rows or no reason to show the tool, and
       // then nothing is added.
       GenericControl poTool = this.CreatePOTool();
       if(poTool != null)
       {
          this.Controls.Add(poTool);
       }

       GenericControl shield = this.CreateControl("div");
       shield.ClassName = "dtResizeShield";
       GenericControl resizer = shield.CreateControl("div");
       resizer.ClassName = "dtResizeLine";

       // Both popups are built hidden inside the container. AddEmbededScripts later binds client
       // objects to their ids.
       CreateConfigForm(this);
       CreateFieldForm(this);

       return this;
     }

     /// <summary>
     /// Builds the paging and legend tool, or returns null. PageInfo shows 1-based page numbers and
     /// the pivot row count. The navigation buttons are turned off at the ends of the page range.
     /// </summary>
     private GenericControl CreatePOTool()
     {
       
      if (dataTablePO.DataTable == null || AlfaDataSet.IsNullOrEmpty(dataTablePO.DataTable.DsPivot))
       return null;

      bool hasPrint = false;
      // The tool is skipped only when there is no legend, no printing, the page count is below 1
      // and web export rendering is not None. The single "|" gives the same truth value as "||"
      // here.
      if( !(dataTablePO.HasLegend | hasPrint || dataTablePO.Pager.PageCount >= 1 || dataTablePO.RenderForWebExport == WebExportRenderingOptions.None))
       {
          return null;
       }

      POTool tool = new POTool(owner, this.dataTablePO, GetContainerDivId(dataTablePO));
      tool.HasLegend = dataTablePO.HasLegend;
      tool.HasPrint = hasPrint;
      tool.HasZoom = false;
      // CurrentPage is zero-based, so 1 is added. For example, CurrentPage 0 with PageCount 4
      // shows "Page 1 of 4".
      tool.PageInfo = String.Format(Tr.Translate("Page {0} of {1}. Count: {2}"),
         dataTablePO.Pager.CurrentPage + 1, dataTablePO.Pager.PageCount, dataTablePO.DataTable.DsPivot.Count);

      // With a single page all four navigation buttons are off. Otherwise the first page loses top
      // and previous, and the last page loses next and bottom.
      if (dataTablePO.Pager.PageCount == 1)
       {
         tool.PageTop  = false;
         tool.PagePrevious = false;
         tool.PageNext = false;
         tool.PageBottom = false;
       }
      else
       {
         if (dataTablePO.Pager.CurrentPage == 0)
          {
            tool.PageTop  = false;
            tool.PagePrevious = false;
          }
         if (dataTablePO.Pager.CurrentPage == dataTablePO.Pager.PageCount - 1)
          {
            tool.PageNext = false;
            tool.PageBottom = false;
          }
       }
            
      // Content is built before the hidden style is applied, so the markup exists either way.
      tool.CreateContent(true);
      
      if(!this.bPOTool)
       {
          tool.Style["display"] = "none";
       }

      return tool;
     }
     
     /// <summary>
     /// Builds the per-level "collapse all" and "expand all" icon pairs for row and column headers.
     /// Each icon carries fun and level attributes, which HandleAdminTreeEvent reads back from the
     /// event payload.
     /// </summary>
     private void CreateAdminArea(GenericControl aContainer)
     {
       int rowFCount =  this.dataTable.DTDef.RowFields.Count;
       int colFCount =  this.dataTable.DTDef.ColFields.Count;

       // When the table has column fields, one fewer row level gets controls. For example, 3 row
       // fields give controls for levels 0 and 1.
       if(this.dataTable.HasColFields)
        { rowFCount--; }

       GenericControl adminDiv = aContainer.CreateControl("div");
       adminDiv.ClassName = "dtAdminDiv";
       if(IsRTL)
        { adminDiv.Style["right"] = "0px"; }
       else
        { adminDiv.Style["left"] = "0px"; }

       // The admin div is still added when there are no pivot rows. It just stays empty.
       if(this.dataTable.DsPivot.Count == 0 )
        {
          return;
        }

       //Creates row headers levels expanders and collapsers
       if(rowFCount > 0)
        {
          // One cell per row level is laid out across a single row, each holding a minus and a
          // plus icon.
          GenericControl tb;
          tb = adminDiv.CreateControl("table");
          tb.Style["border-spacing"] = "0px";
          tb.ClassName = "dtRowTreeFuns";
          GenericControl cg = tb.CreateControl("colgroup");
          GenericControl tr = tb.CreateControl("tr");
          for(int i=0; i < rowFCount; i++)
           {
             DTField f = this.dataTable.DTDef.RowFields[i];
             GenericControl col = cg.CreateControl("col");
             GenericControl td = tr.CreateControl("td");
             GenericControl t = td.CreateControl("table");
             t.Style["border-spacing"] = "0px";

             GenericControl tr1 = t.CreateControl("tr");

             //Creating row headers collapse images
             GenericControl td1 = tr1.CreateControl("td");
             string s = this.GetFieldTranslatedCaption(f);
             s = this.CleanInvalidXmlChars(s);
             // The caption is cleaned before it is placed into the translated tooltip template.
             td1.Attributes["title"] = String.Format(Tr.Translate("Collapse All '{0}'"), s);
             GenericControl img = td1.CreateControl("img");
             img.ClassName = "dtTreeFun";
             img.Attributes["src"] = GenerateSVGIconPath("DTC_minus");
             // "rCollapse" and "rExpand" are the values HandleAdminTreeEvent switches on. "level"
             // is parsed back as an integer in invariant culture.
             img.Attributes["fun"] = "rCollapse";
             img.Attributes["level"] = i.ToString();

             //Creating row headers expand images
             GenericControl td2 = tr1.CreateControl("td");
             td2.Attributes["title"] = String.Format(Tr.Translate("Expand All '{0}'"), s);
             img = td2.CreateControl("img");
             img.ClassName = "dtTreeFun";
             img.Attributes["src"] = GenerateSVGIconPath("DTC_plus");
             img.Attributes["fun"] = "rExpand";
             img.Attributes["level"] = i.ToString();
           }
        }

       //Creates columns headers levels expanders and collapsers
       if(this.dataTable.HasColFields)
        {
          // Column level controls are stacked one row per column field and anchored to the far
          // edge: right in left-to-right layouts, left in right-to-left ones.
          GenericControl tb = adminDiv.CreateControl("table");
          tb.ClassName = "dtColTreeFuns";
          tb.Style["border-spacing"] = "0px";
          if(IsRTL)
           { tb.Style["left"] = "0px"; }
          else
           { tb.Style["right"] = "0px"; }

          GenericControl tr;
          GenericControl td;
          GenericControl t;

          // Every column field gets a level, including the last one, unlike the row loop above.
          for(int i=0; i < colFCount; i++)
           {
             DTField f = this.dataTable.DTDef.ColFields[i];

             tr = tb.CreateControl("tr");
             td = tr.CreateControl("td");
             td.Style["text-align"] = "left";

             t = td.CreateControl("table");
             t.Style["border-spacing"] = "0px";

             GenericControl tr1 = t.CreateControl("tr");

             GenericControl td1 = tr1.CreateControl("td");
             td1.Style["padding"] = "0px";
             td1.Style["text-align"] = "left";
             string s = this.GetFieldTranslatedCaption(f);
             s = this.CleanInvalidXmlChars(s);
             td1.Attributes["title"] = String.Format(Tr.Translate("Collapse All '{0}'"), s);
             GenericControl img = td1.CreateControl("img");
             img.ClassName = "dtTreeFun";
             img.Attributes["src"] = GenerateSVGIconPath("DTC_minus");
             img.Attributes["fun"] = "cCollapse";
             img.Attributes["level"] = i.ToString();

             GenericControl td2 = tr1.CreateControl("td");
             td2.Style["padding"] = "0px";
             td2.Style["text-align"] = "left";
             td2.Attributes["title"] = String.Format(Tr.Translate("Expand All '{0}'"), s);
             img = td2.CreateControl("img");
             img.ClassName = "dtTreeFun";
             img.Attributes["src"] = GenerateSVGIconPath("DTC_plus");
             img.Attributes["fun"] = "cExpand";
             img.Attributes["level"] = i.ToString();
           }
        }

     }

     /// <summary>
     /// Builds the hidden filter strip: a data source button, then one item per non-dummy column
     /// field and per data field of a supported value type. Row fields get their filter items in
     /// FillFixedRowHeaderTable instead.
     /// </summary>
     private void CreateFilterArea(GenericControl aContainer)
     {
       GenericControl dFitersDiv = aContainer.CreateControl("div");
       dFitersDiv.Style["visibility"] = "hidden";
       dFitersDiv.ClassName = "dtFilterFrame";

       List<DTField> filters = new List<DTField>();
       for (int i = 0; i < this.dataTable.DTDef.ColFields.Count; i++)
        {
          DTField f = this.dataTable.DTDef.ColFields[i];
          if (f.IsDummy)
           { continue; }

          AlfaValueType fType = f.ValueType;
          // Only these value types get a filter item. Fields of any other value type, such as
          // Time, are left out.
          if (fType == AlfaValueType.Text || fType == AlfaValueType.Classification ||
              fType == AlfaValueType.DateTime || fType == AlfaValueType.Date ||
              fType == AlfaValueType.Integer || fType == AlfaValueType.Real ||
              fType == AlfaValueType.Picture || fType == AlfaValueType.Boolean)
           { filters.Add(f); }
        }

       for (int i = 0; i < this.dataTable.DTDef.DataFields.Count; i++)
        {
          DTField f = this.dataTable.DTDef.DataFields[i];
          AlfaValueType fType = f.ValueType;
          if (fType == AlfaValueType.Text || fType == AlfaValueType.Classification ||
              fType == AlfaValueType.DateTime || fType == AlfaValueType.Date ||
              fType == AlfaValueType.Integer || fType == AlfaValueType.Real ||
              fType == AlfaValueType.Picture || fType == AlfaValueType.Boolean)
           { filters.Add(f); }
        }
        
       // The method returns without a table only when no field qualified and the data set has no
       // columns. Otherwise the data source button is always drawn.
       if (filters.Count == 0 && this.dataTable.DataSet.Columns.Count == 0)
        { return; }

       GenericControl tb = dFitersDiv.CreateControl("table");
       tb.ClassName = "dtFilterTable";
       GenericControl tr;
       GenericControl td;
       
       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.ClassName = "dtFilterCell";
       if(IsRTL)
        { td.AddClass("dtFilterCellRTL"); }
       else
        { td.AddClass("dtFilterCellLTR"); }

       GenericControl tbdsFilter = td.CreateControl("table");
       // The dtConfig class marks the data source button apart from the field items.
       tbdsFilter.ClassName = "dtFilterItem dtConfig";
       GenericControl tr1 = tbdsFilter.CreateControl("tr");
       GenericControl td1 = tr1.CreateControl("td");
       GenericControl img = td1.CreateControl("img");
       img.Attributes["src"] = GenerateSVGIconPath("DTC_table");
       GenericControl dsFilterSpan = td1.CreateControl("span");
       dsFilterSpan.Style["padding"] = "0px 4px 0px 4px";
       dsFilterSpan.InnerText = Tr.Translate("Data Source");
       
       for(int i=0; i < filters.Count; i++)
        {
          DTField f = filters[i];
          td = tr.CreateControl("td");
          td.ClassName = "dtFilterCell";
          if(IsRTL)
           { td.AddClass("dtFilterCellRTL"); }
          else
           { td.AddClass("dtFilterCellLTR"); }

          GenericControl tb1 = td.CreateControl("table");
          tb1.ClassName = "dtFilterItem";
          // field-type holds the DTFieldType name ("Row", "Column" or "Data") and field holds the
          // Guid. ShowFieldForm, SaveFieldSettings and ExecuteSort switch on those names and find
          // the field by Guid.
          tb1.Attributes["field-type"] = filters[i].FieldType.ToString();
          tb1.Attributes["field"] = filters[i].Guid;

          tr1 = tb1.CreateControl("tr");

          td1 = tr1.CreateControl("td");
          GenericControl img1 = td1.CreateControl("img");
          img1.ClassName = "dtSortImg";
          // Up arrow for ascending; any other sort order shows the down arrow.
          if (f.SortOrder == SqlSortOrder.Ascending)
           { img1.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_up"); }
          else
           { img1.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_down"); }

          GenericControl td2 =tr1.CreateControl("td");
          string s = this.GetFieldTranslatedCaption(filters[i]);
          td2.InnerText = this.CleanInvalidXmlChars(s);

          GenericControl td3 = tr1.CreateControl("td");
          GenericControl div = td3.CreateControl("div");
          div.ClassName = "dtFilterDiv";
          img = div.CreateControl("img");
          img.Attributes["src"] =  GenerateSVGIconPath("DTC_filter");

          // A field counts as filtered when it has content filter values or extended filter items.
          // The div widens to 28px so the icon and the marker fit side by side.
          if (f.ContentFilter.Items.Count > 0 || f.FilterItems.Count > 0)
           {
             //Show that filter is defined
             div.Style["width"] = "28px";
             img.Style["display"] = "inline-block";
             img.Style["float"] = "left";
             GenericControl defFilterDiv = div.CreateControl("div");
             defFilterDiv.ClassName = "dtDefinedFilter";
           }
         }
     }

     /// <summary>
     /// Builds the empty skeleton of the field popup. It holds a caption input, placeholder tables
     /// with ids fieldFormId_Items and fieldFormId_UserFilters, rule buttons, alignment and
     /// aggregation selects, and OK/Cancel buttons. ShowFieldForm later inserts its tables after
     /// the elements with those ids.
     /// </summary>
     private void CreateFieldForm(GenericControl aContainer)
     {
       GenericControl fieldFormDiv = aContainer.CreateControl("div");
       fieldFormDiv.ID = fieldFormId;
 
       fieldFormDiv.ClassName = "dtFieldForm";

       GenericControl frame = fieldFormDiv.CreateControl("div");
       frame.ClassName = "dtFieldFormFrame";

       GenericControl tb = frame.CreateControl("table");
       tb.ClassName = "dtTable";

       GenericControl tr = tb.CreateControl("tr");
       GenericControl td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       td.Style["padding"] = "4px 0px 4px 0px";
       td.Style["text-align"] = "center";
       td.Style["border-bottom"] = "1px solid lightgray";

       GenericControl tb1 = td.CreateControl("table");
       tb1.ClassName = "dtTable";
       tb1.Style["width"] = "100%";

       GenericControl tr1 = tb1.CreateControl("tr");
       td = tr1.CreateControl("td");
       td.ClassName = "dtFieldName";
       td.InnerText = Tr.Translate("Field");

       td = tr1.CreateControl("td");
       td.Style["text-align"] = "right";

       GenericControl a;
       a = td.CreateControl("a");
       // The close cross carries the same "Cancel" result as the footer Cancel button.
       a.Attributes["result"] = "Cancel";
       a.Attributes["title"] = Tr.Translate("Click here to exit without saving data");
       a.ClassName = "close_cross";
       GenericControl span = a.CreateControl("span");
       span.ClassName = "ico18 ico18-delete";

       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       td.Style["border-bottom"] = "1px solid lightgray";
       td.Style["padding"] = "10px 4px 10px 4px";

       GenericControl tb2 = td.CreateControl("table");
       tb2.ClassName = "dtTable";
       tb2.Style["width"] = "100%";  

       GenericControl tr2 = tb2.CreateControl("tr");
       td = tr2.CreateControl("td");
       td.InnerText = Tr.Translate("Field Caption:");

       td = tr2.CreateControl("td");
       td.Style["padding"] = "0px 4px 0px 4px";
       GenericControl input = td.CreateControl("input");
       input.ClassName = "dtFieldCap";
       input.Attributes["type"] = "text";
       input.Style["width"] = "500px";

       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Style["vertical-align"] = "top";
       
       if(IsRTL)
        { td.Style["border-left"] = "1px solid lightgray"; }
       else
        { td.Style["border-right"] = "1px solid lightgray"; }

       GenericControl itemsDiv = td.CreateControl("div");
       itemsDiv.ClassName= "dtFieldTableWrap";
       itemsDiv.Style["height"] = "200px";

       GenericControl itemsTbl = itemsDiv.CreateControl("table");
       itemsTbl.ClassName = "dtTable";
       // This id matches the table CreateFieldContentTable builds, which ShowFieldForm inserts
       // after it.
       itemsTbl.ID = fieldFormId + "_Items";

       td = tr.CreateControl("td");
       td.Style["vertical-align"] = "top";

       GenericControl tb3 = td.CreateControl("table");
       tb3.ClassName = "dtTable";

       tr = tb3.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Style["border-bottom"] = "1px solid lightgray";

       GenericControl div;
       div = td.CreateControl("div");
       div.ClassName = "dtFieldButton";
       if(IsRTL)
        { div.Style["float"] = "right"; }
       // Each button's event attribute names a PresentationEventType that HandleEvent dispatches
       // to the matching form builder.
       div.Attributes["event"] = "DT_ShowPreFilterForm";
       div.InnerText = Tr.Translate("Prefilter");
       div.Attributes["operation"] = "filter";

       div = td.CreateControl("div");
       div.ClassName = "dtFieldButton";
       if(IsRTL)
        { div.Style["float"] = "right"; }
       div.InnerText = Tr.Translate("Color Rule");
       div.Attributes["event"] = "DT_ShowColorRuleForm";

       div = td.CreateControl("div");
       div.ClassName = "dtFieldButton";
       if(IsRTL)
        { div.Style["float"] = "right"; }
       div.Attributes["operation"] = "picture_rule";
       div.InnerText = Tr.Translate("Picture Rule");
       div.Attributes["event"] = "DT_ShowPictureRuleForm";

       tr = tb3.CreateControl("tr");
       td = tr.CreateControl("td");
       GenericControl wrapDiv = td.CreateControl("div");
       wrapDiv.ClassName = "dtFieldTableWrap";
       wrapDiv.Style["width"] = "300px";
       wrapDiv.Style["height"] = "166px";
       
       GenericControl tb4 = wrapDiv.CreateControl("table");
       // This id matches the table CreateFieldItemsTable builds.
       tb4.ID = fieldFormId + "_UserFilters";
       tb4.ClassName = "dtTable";
       tb4.Style["width"] = "100%";

       //TextContent Alignment 
       tr = tb.CreateControl("tr");
       tr.ClassName = "dtFieldAlignmentRow";
       td = tr.CreateControl("td");
       td.Style["border-top"] = "1px solid lightgray";
       td.Style["padding"] = "10px";
       div = td.CreateControl("div");
       span = div.CreateControl("span");
       span.Style["display"] = "inline-block";
       span.InnerText = Tr.Translate("Text Horizontal Alignment");
       GenericControl clear = div.CreateControl("div");
       clear.ClassName = "clear";
       GenericControl select = div.CreateControl("select");
       select.ClassName = "dtFieldAlignment";
       select.Style["display"] = "inline-block";
       select.Style["width"] = "100px";
       select.Style["border"] = "1px solid lightgray";
       GenericControl option = select.CreateControl("option");
       // SaveFieldSettings parses these option values into HorizontalAlignment with Enum.Parse,
       // ignoring case, so they must stay valid enum names.
       option.Attributes["value"] = "Left";
       option.InnerText = Tr.Translate("Left");
       option = select.CreateControl("option");
       option.Attributes["value"] = "Center";
       option.InnerText = Tr.Translate("Center");
       option = select.CreateControl("option");
       option.Attributes["value"] = "Right";
       option.InnerText = Tr.Translate("Right");

       //Aggregation Function
       td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       td.Style["border-top"] = "1px solid lightgray";
       div = td.CreateControl("div");
       span = div.CreateControl("span");
       span.Style["display"] = "inline-block";
       span.InnerText = Tr.Translate("Data Aggregation Function (if applicable)");
       clear = div.CreateControl("div");
       clear.ClassName = "clear";
       select = div.CreateControl("select");
       select.ClassName = "dtFieldAggregation";
       select.Style["display"] = "inline-block";
       select.Style["width"] = "100px";
       select.Style["border"] = "1px solid lightgray";
       option = select.CreateControl("option");
       // These values are parsed into DTAggregationFun the same way, so each must name a member of
       // that enum.
       option.Attributes["value"] = "None";
       option.InnerText = Tr.Translate("None");
       option = select.CreateControl("option");
       option.Attributes["value"] = "Count";
       option.InnerText = Tr.Translate("Count");
       option = select.CreateControl("option");
       option.Attributes["value"] = "Min";
       option.InnerText = Tr.Translate("Min");
       option = select.CreateControl("option");
       option.Attributes["value"] = "Max";
       option.InnerText = Tr.Translate("Max"); 
       option = select.CreateControl("option");
       option.Attributes["value"] = "Average";
       option.InnerText = Tr.Translate("Average");
       option = select.CreateControl("option");
       option.Attributes["value"] = "Sum";
       option.InnerText =  Tr.Translate("Sum");

       //Poppup form footer
       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       div = td.CreateControl("div");
       div.ClassName = "dtFieldFooter";

       GenericControl tb5=div.CreateControl("table");
       tb5.ClassName = "dtTable";
       tb5.Style["width"] = "100%";

       tr = tb5.CreateControl("tr");
       td = tr.CreateControl("td");
       GenericControl btn = td.CreateControl("button");
       btn.ClassName = "edt_btn fcs";
       btn.Attributes["result"]  = "OK";
       btn.InnerText = Tr.Translate("OK");

       btn = td.CreateControl("button");
       btn.ClassName = "edt_btn fcs";
       btn.Attributes["result"]  = "Cancel";
       btn.InnerText = Tr.Translate("Cancel");
     }

     /// <summary>
     /// Adds one table row per pivot row of the current page, from StartRow to EndRow inclusive.
     /// Row header cells get rowspans for expanded groups and colspans for collapsed ones, and the
     /// rows of a collapsed group are skipped. A null value marks a row covered by a group cell
     /// drawn higher up.
     /// </summary>
     private void FillRowHeadersTable(GenericControl aTable)
     {
       int rowFCount = this.dataTable.DTDef.RowFields.Count;

       // With no pivot rows only the header row built earlier remains.
       if(this.dataTable.DsPivot.Count == 0 )
        {
          return;
        }

       // Header values are formatted with the current thread culture.
       CultureInfo ci = Thread.CurrentThread.CurrentCulture;

       // Pages are indexed by the pager's current page; CreatePages builds this list.
       DTPage page = this.dataTablePO.Pages[this.dataTablePO.Pager.CurrentPage];

       for(int i=page.StartRow; i <= page.EndRow; i++)
       { 
         AlfaDataSetRow row = this.Ds[i];

         GenericControl tr =  aTable.CreateControl("tr");
         tr.ClassName = "dtHeaderRow";
         tr.Attributes["ir"] = i.ToString();
         tr.Style["height"] = "27px";


         GenericControl td = null;

         //Enumerating row numbers 
         if (!this.dataTable.HasRowFields)
          {
            // Without row fields each row shows a 1-based number, so pivot row 0 shows "1".
            td = tr.CreateControl("td");
            td.ClassName = "dtRowNum";
            td.InnerText = (i+1).ToString();
          }

         int lastEmptyCells = 0;
         for(int j = 0; j < rowFCount; ++j)
          {
            AlfaValue val = row[j];
            AlfaDataSetCellInfo cellInfo = row.GetCellInfo(j);
            
            //Empty cells
            if (val == null)
             {  
               // A null on the first row of a page means the group started on an earlier page. A
               // placeholder cell is drawn so the group still has a cell on this page. On later
               // rows the cell above already spans the row, so nothing is added.
               if( j < rowFCount && i == page.StartRow) 
                {
                  var area = this.GetRowParentArea(i, j);
                  // No enclosing group, or a collapsed one, means no placeholder.
                  if(area == null || !area.Expanded)
                   {continue;}

                  td = tr.CreateControl("td");
                  td.ClassName = "dtRowHC";
                  AddDirectionClass(td, false);
                  td.Attributes["irow"] = i.ToString();
                  td.Attributes["ilr"] = i.ToString();
                  td.Attributes["icol"] = j.ToString();

                  // The span runs to the group's end or the page's end, whichever is first. For
                  // example, a page of rows 50 to 99 and a group of rows 40 to 60 span from 50 to
                  // 60, less rows hidden by collapsed sub-groups.
                  td.Attributes["rowSpan"] = GetRowHeaderRowSpan(i, Math.Min(area.End, page.EndRow), j+1).ToString();
                  // The title is the nearest value above in this column, which is the group's
                  // caption.
                  td.Attributes["title"] = GetRowTitle(i,j);
                  ApplyColorRule(cellInfo, td);
                  lastEmptyCells++;
                }
               continue;
             }

            //Filled cells
            string s = "";
            // Undefined values show as an empty string.
            if (val.Defined())
             {
               s = AlfaDataTable.GetValueAsString(val, ci);
             } 

            td = tr.CreateControl("td");
            td.ClassName = "dtRowHC";
            AddDirectionClass(td, false);

            // Only picture values with a reference become clickable object cells.
            SetCellObjectRef(td, val, "Row");

            // GetRowArea also marks the area expanded, then applies the saved state.
            var area1 = GetRowArea(i,j);
            if(area1 != null)
             {
               int nRowEnd = area1.End;
               td.Attributes["irow"] = i.ToString();
               // ilr holds the last row of the group, so the client knows how far the cell
               // reaches.
               td.Attributes["ilr"] = nRowEnd.ToString();
               // Only groups longer than one row get a tree toggle icon.
               if(nRowEnd > i)
                {
                 td.Attributes["icol"] = j.ToString();
                 td.Style["vertical-align"] = "top";
                 int nEnd = Math.Min(area1.End, page.EndRow);
                 GenericControl img = td.CreateControl("img");
                 img.ClassName = "dtRTS";
                 GenericControl div = td.CreateControl("div");
 
         
                 div.ClassName = "dtCapTxt";
                 this.ApplyPictureRule(cellInfo, div, s);

                 this.ApplyColorRule(cellInfo, td);
                 // Collapsed: the cell spans the remaining row-field columns, for example colspan
                 // 3 for 4 row fields at j=1. i jumps to area.End and the loop breaks, so the
                 // outer i++ resumes after the group and its other rows are not drawn.
                 if(!area1.Expanded)
                  {
                    td.Attributes["exp"] = "0"; 
                    img.Attributes["src"] = GenerateSVGIconPath("DTC_plus");
                    td.Attributes["colspan"] = (rowFCount-j).ToString();
                    i = area1.End;
                    break;
                  }
                else
                 {
                    // Expanded: the cell spans down through the visible rows of the group on this
                    // page.
                    int nRowSpan = GetRowHeaderRowSpan(i, nEnd, j+1);
                    td.Attributes["rowSpan"] = nRowSpan.ToString();
                    img.Attributes["src"] = GenerateSVGIconPath("DTC_minus");
                 }
                }
               else
                {
                  // A one-row group renders like a plain value cell.
                  this.ApplyPictureRule(cellInfo, td, s);
                  this.ApplyColorRule(cellInfo, td);
                }
              }
            else
             {
               // A value with no area is a single-row cell that starts and ends at this row.
               td.Attributes["irow"] = i.ToString();
               td.Attributes["ilr"] = i.ToString();
               this.ApplyPictureRule(cellInfo, td, s);
               this.ApplyColorRule(cellInfo, td);
             }
             lastEmptyCells++;
          } //end for cells
       }
     }

     /// <summary>
     /// Walks up from iRow in column jCol and returns the first non-null value as text, or "" if
     /// none. For example, with rows 3 and 4 null and row 2 holding "North", row 4 gets "North".
     /// </summary>
     private String GetRowTitle(int iRow, int jCol)
     {
       for(int i=iRow; i >= 0; i--)
        {
          AlfaValue val = this.Ds[i][jCol];
          if (val != null)
           { return val.ToString(); }
        }

       return "";
     }

     /// <summary>
     /// Areas are keyed by start row and column, so row 12 in column 1 is "12_1". A found area is
     /// first reset to expanded. Areas longer than one row then take any saved state, so the shared
     /// area object changes as a side effect.
     /// </summary>
     private DTArea GetRowArea(int iRow,int iCol)
     {
       String s = iRow.ToString() +"_"+ iCol.ToString();
       var area =  this.dataTable.Areas[s] as DTArea;
       if(area != null)
        {
          area.Expanded = true;
          if (area.End > area.Start)
           {
             this.CheckAreaExpand(area, iCol);
           }
        }

       return area;
     }

     /// <summary>
     /// Walks upward to the nearest row that starts an area in this column, for example from row 50
     /// to the area keyed "40_0" for column 0. Unlike GetRowArea it does not reset Expanded first,
     /// so without a saved cell the area keeps its current flag.
     /// </summary>
     private DTArea GetRowParentArea(int iRow,int iCol)
     {
       DTArea area = null;
       for(int i=iRow; i >= 0; i--)
        {
          area = this.dataTable.Areas[i.ToString() +"_"+ iCol.ToString()] as DTArea;
          if(area != null)
            break;
        }

       if(area != null)
        {
          this.CheckAreaExpand(area, iCol);
        }

       return area;
     }

     /// <summary>
     /// Saved cells are keyed by row position type, the area's start row and the column. When
     /// nothing is saved the area's flag stays as it is.
     /// </summary>
     private void CheckAreaExpand(DTArea anArea, int iCol)
     {
       DTCell c =  new DTCell(DTFieldType.Row, anArea.Start, iCol);
       c = this.dataTablePO.Settings.Cells[c.HashKey] as DTCell;
       if(c != null)
        {
          anArea.Expanded = c.Expanded;
        }
     }

     /// <summary>
     /// Counts the rows a group cell must span between aStartRow and anEndRow, less rows folded
     /// away by collapsed sub-groups to its right. For example, from 10 to 19 the base is 9. A
     /// collapsed group on rows 12 to 15 removes 3, giving 6 plus 1 = 7 visible rows: 10, 11, 12,
     /// 16, 17, 18, 19.
     /// </summary>
     private int GetRowHeaderRowSpan(int aStartRow, int anEndRow, int aCol)
     {
       int rowFCount = this.dataTable.DTDef.RowFields.Count;

       int nRowSpan = anEndRow - aStartRow;

       for(int i=aStartRow; i <= anEndRow; i++)
        {
          for(int j=aCol; j < rowFCount; j++)
           {
             DTArea area = this.dataTable.Areas[i.ToString() +"_"+ j.ToString()] as DTArea;
             if(area != null)
              {
                // Only sub-groups whose saved cell says collapsed reduce the span. The collapsed
                // group keeps its own first row.
                DTCell cell = FindCell(DTFieldType.Row, i, j);
                if(cell != null && !cell.Expanded)
                 {
                   int nStart = Math.Max(aStartRow, area.Start);
                   int nEnd = Math.Min(area.End, anEndRow);
                   nRowSpan = nRowSpan - (nEnd - nStart);
                   // i jumps to the collapsed group's last row and the outer i++ moves past it, so
                   // its inner rows are not counted twice.
                   i = nEnd;
                   break;
                 }
              }
           }
        }

       return nRowSpan+1;
     }

     /// <summary>
     /// With bInverse false the class follows the layout direction (dt_rtl or dt_ltr). With true it
     /// is the opposite, which the containers use.
     /// </summary>
     private void AddDirectionClass(GenericControl td, bool bInverse)
     {
       if(!bInverse)
        {
          if (IsRTL)
           { td.AddClass("dt_rtl"); }
          else
           { td.AddClass("dt_ltr"); }
          return;
        }
       
       if(IsRTL)
        { td.AddClass("dt_ltr"); }
       else
        { td.AddClass("dt_rtl"); }
     }

     /// <summary>
     /// Builds the header row of the row header table: one cell per row field with a sort icon,
     /// caption and filter icon. With no row fields a single "Number" cell is drawn over the row
     /// number column.
     /// </summary>
     private void FillFixedRowHeaderTable(GenericControl aTable)
     {
       GenericControl tr = aTable.CreateControl("tr");
       tr.ClassName = "dtHeaderRow";

       //Creates white top left cell over headers of empty row fields
       if (this.dataTable.DTDef.RowFields.Count == 0)
       {
         GenericControl td = tr.CreateControl("td");
         td.ClassName = "dtRowNum";
         td.Style["border-bottom-style"] = "none";
         td.Style["text-align"] = "center";
         td.InnerText = Tr.Translate("Number");
         return;
       } 

       //Fills fixed row fields headers.
       for(int i=0; i < dataTable.DTDef.RowFields.Count; i++)
        {
          DTField f = dataTable.DTDef.RowFields[i];

          GenericControl td = tr.CreateControl("td");
          td.ClassName = "dtRowHC";
          this.AddDirectionClass(td, false);
          td.Style["text-align"] = "center";
          td.Style["border-bottom-style"] = "none";

          GenericControl tb = td.CreateControl("table");
          tb.ClassName = "dtFixCellTable";

          // The same field-type and field attributes as the filter strip items, so clicks here
          // resolve to the same field.
          tb.Attributes["field-type"] = f.FieldType.ToString();
          tb.Attributes["field"] = f.Guid;

          GenericControl tr1 = tb.CreateControl("tr");
          GenericControl td1 = tr1.CreateControl("td");
          GenericControl img = td1.CreateControl("img");
          img.ClassName = "dtSortImg";
          if (f.SortOrder == SqlSortOrder.Ascending)
           { img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_up"); }
          else
           { img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_down"); }

          GenericControl td2 = tr1.CreateControl("td");
          string s = this.GetFieldTranslatedCaption(f);
          td2.InnerText = this.CleanInvalidXmlChars(s);

          GenericControl td3 = tr1.CreateControl("td");
          td3.Style["text-align"] = "right";
          GenericControl div = td3.CreateControl("div");
          div.ClassName = "dtFilterDiv";
          img = div.CreateControl("img");
          img.Attributes["src"] = GenerateSVGIconPath("DTC_filter");

          if (f.ContentFilter.Items.Count > 0 || f.FilterItems.Count > 0)
           {
             //Show that filter is defined
             div.Style["width"] = "28px";
             img.Style["display"] = "inline-block";
             img.Style["float"] = "left";
             GenericControl defFilterDiv = div.CreateControl("div");
             defFilterDiv.ClassName = "dtDefinedFilter";
           }
        }
     }

     /// <summary>
     /// Two passes are needed: all flags are cleared first so the recursive pass starts clean on
     /// every header.
     /// </summary>
     private void InitializeColHeaders()
     {
       for (int i = 0; i < this.dataTable.Columns.Count; i++)
        {
          this.dataTable.Columns[i].ClearFlags();
        }

       for (int i = 0; i < this.dataTable.Columns.Count; i++)
        {
          this.InitializeColHeader(this.dataTable.Columns[i], true);
        }
     }

     /// <summary>
     /// Sets Expanded and Display from saved collapsed cells, top down. Leaf headers return at
     /// once. nPos is the header's first column position; for example, 2 row fields and Area.Start
     /// 5 give position 3.
     /// </summary>
     private void InitializeColHeader(DTHeader aHeader, bool bVisible)
     {
       if (aHeader.Children.Count == 0) 
        { return; }

       int rowFCount = this.dataTable.DTDef.RowFields.Count;
       int nPos = aHeader.Area.Start - rowFCount;
       DTCell cell = (DTCell)this.FindCell(DTFieldType.Column, aHeader.Level, nPos);
       if (cell != null && !cell.Expanded)
        {
           // A saved collapsed cell at this level and position collapses the header and hides its
           // direct children.
           aHeader.Expanded = false;
           for (int i = 0; i < aHeader.Children.Count; ++i)
            { aHeader.Children[i].SetDisplayFlag(false); } 
        }
       if (bVisible)
        { bVisible = aHeader.Expanded; }
       for(int i = 0; i < aHeader.Children.Count; i++)
        { InitializeColHeader(aHeader.Children[i], bVisible); }

       // A displayed header always shows its first leaf column, so a collapsed group still takes
       // one column.
       if (aHeader.Display) 
        { endCols[nPos].Display = true; }
     }

     /// <summary>
     /// Builds one row per header level and walks the page's columns. Each column gets its leaf
     /// cell at its level row, then the walk climbs its ancestors and adds each merged header cell
     /// once. Heights sent by the client also turn on clipping with an ellipsis.
     /// </summary>
     private void FillColHeaderTable(GenericControl aTable, DTPage aPage, float[] heights)
     {
       aTable.ClassName = "dtHeaderTable";
       aTable.ID = "ColHeaderPage_" + dataTablePO.Id;
       if(IsRTL)
        { aTable.Style["right"] = "0px"; }
       else
        { aTable.Style["left"] = "0px"; }

       if (heights != null)
        {
          aTable.Style["white-space"] = "nowrap";
          aTable.Style["overflow"] = "hidden";
          aTable.Style["text-overflow"] = "ellipsis"; 
        }
     
       if(this.endCols.Count == 0)
        { return; }
       int rowFCount = this.dataTable.DTDef.RowFields.Count;
       // One row per column field plus the leaf row; without column fields only the leaf row
       // remains. For example, 2 column fields give 3 rows.
       int colFCount = this.dataTable.DTDef.ColFields.Count + 1;
       if(!this.dataTable.HasColFields)
        { colFCount--; }

       GenericControl cg = aTable.CreateControl("colgroup");

       //Uses default row heights if they are not passed
       if (heights == null)
        {
          // Default is 32px per row, so 3 rows make a 96px table. Heights passed in must have at
          // least one entry per row.
          heights = new float[colFCount];
          for(int i=0; i < colFCount; i++)
           { heights[i] = 32f; }
        }

       List<GenericControl> tableRows = new List<GenericControl>();
       float tblTotalHeight = 0;

       //Creates empty rows and sets all rows heights
       for(int i=0; i < colFCount; i++)
        {
           GenericControl tr = aTable.CreateControl("tr");
           tr.ClassName = "dtHeaderRow";
           tr.Attributes["ir"] = i.ToString();
           tableRows.Add(tr);
           tr.Style["height"] = heights[i].ToString("F2", System.Globalization.CultureInfo.InvariantCulture) +"px";
           tblTotalHeight = tblTotalHeight + heights[i];
        }

       // Ids of headers already drawn on this page. Climbing stops at the first one found, because
       // its ancestors were drawn with it.
       var headerCells = new Hashtable();
       float tblTotalWidth = 0;
       for (int i = aPage.StartCol; i <= aPage.EndCol; i++)
        {
          DTHeader endCell = this.endCols[i];
          // The leaf's level is its row index, one lower when there are no column fields.
          int nRow = endCell.Level;
          if (!this.dataTable.HasColFields)
           { nRow--; }

          // Hidden leaf columns are skipped, except that the first column of a page is always
          // drawn so the page starts with a cell.
          if (!endCell.Display && i != aPage.StartCol)
           { continue; }

          GenericControl col = cg.CreateControl("col");
          // Each drawn column adds its width to the table width set at the end.
          float cellWidth = GetColHeaderCellWidth(i);
          tblTotalWidth = tblTotalWidth + cellWidth;
          col.Style["width"] = cellWidth.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) +"px";

          //Creates empty cell for the end child header.
          GenericControl td = tableRows[nRow].CreateControl("td");
          td.ClassName = "dtColLHC";
          this.AddDirectionClass(td, false);
          td.Attributes["ipos"] = i.ToString();
          td.Attributes["lpos"] = i.ToString();

          // A leaf under a collapsed ancestor stays in the table but hidden. Its Hidden flag tells
          // CreateContentPage1 on the same instance to draw placeholder data cells.
          if(endCell.HasCollapsedParent())
           {
             td.Style["display"] = "none";
             endCell.Hidden = true;
           }
          else 
           {
             string s = endCell.Name;
             // A leaf bound to a field shows the translated field caption instead of its name.
             if (endCell.Children.Count == 0 && endCell.Field != null)
              { s = GetFieldTranslatedCaption(endCell.Field); }
             td.InnerText = CleanInvalidXmlChars(s);
           }

          //Fills cells from bottom to top with column headers
          DTHeader header = endCell.Parent;
          // A dummy parent means this column gets no merged header cells.
          if (header != null && header.IsDummy)
           { continue; }

          while (header != null)
           {
             var key = header.Id;
             if (headerCells.Contains(key))
             { break; }

             headerCells[key] = header;

             // Each ancestor sits one row above the header below it.
             nRow--;

             // A header that is not displayed takes its row but draws no cell.
             if(!header.Display)
              {
                header = header.Parent; 
                continue;
              }
             //Creates header cell
             td = tableRows[nRow].CreateControl("td");
             td.ClassName = "dtColHC";
             this.AddDirectionClass(td, false);

             //Sets rowspan only if it is not 1 which is default
             int nRowSpan = this.GetColHeaderRowSpan(header, colFCount);
             // Only collapsed headers span more than one row; see GetColHeaderRowSpan.
             if (nRowSpan > 1)
              {
                td.Attributes["rowspan"] = nRowSpan.ToString();
              }

             //Sets colspan only if it is not 1 which is default
             int nColSpan = this.GetHeaderColSpan(header, aPage.StartCol, aPage.EndCol);
             // Colspan counts only displayed leaf columns inside the page.
             if(nColSpan != 1)
              {
                td.Attributes["colspan"] = nColSpan.ToString(System.Globalization.CultureInfo.InvariantCulture);
              }

             //Saves start and end position of merged cell in the sorce table 
             int nStart = header.Area.Start - rowFCount;
             // ipos and lpos hold the header's full column range, not the page-clipped one.
             int nEnd   = header.Area.End - rowFCount;
             td.Attributes["ipos"] = nStart.ToString();
             td.Attributes["lpos"] = nEnd.ToString();

             //Sets header caption
             String s = header.Name;
             // The "(blank)" placeholder name is shown as empty text.
             if (s == "(blank)")
              {
                s = "";
              }

             if(header.Children.Count == 0)
              { s = GetFieldTranslatedCaption(header.Field ); }
             if (!header.IsDummy)
              {
                td.Attributes["title"] = this.CleanInvalidXmlChars(s);
              }

             // Content and a toggle icon go only where the header begins. When the page starts
             // inside a header, for example a header on positions 8 to 12 and a page from 10, its
             // cell shows a blank. Dummy headers are always blank.
             if (header.IsDummy || header.Area.Start - rowFCount != i)
              {
                header = header.Parent;
                td.InnerHtml = "&nbsp;";
                continue;
              }

             GenericControl img = td.CreateControl("img");
             // "exp" 0 or 1 and the plus or minus icon tell the client which way a click toggles.
             if (!header.Expanded)
              {
                img.Attributes["src"] = GenerateSVGIconPath("DTC_plus");
                td.Attributes["exp"] = "0";    
              }
             else
              {
                img.Attributes["src"] = GenerateSVGIconPath("DTC_minus");
                td.Attributes["exp"] = "1";    
              }

             img.ClassName = "dtCTS";
             GenericControl div = td.CreateControl("div");
             div.ClassName = "dtCapTxt";
             this.SetCellObjectRef(td, header.Value, "Column");
             this.ApplyPictureRule(header.CellInfo, div, s);
             this.ApplyColorRule(header.CellInfo, td);
             header = header.Parent;
            }
         }

       // The page's column range is recorded on the table for the client.
       aTable.Attributes["startCol"] = aPage.StartCol.ToString();
       aTable.Attributes["endCol"] = aPage.EndCol.ToString();
       aTable.Style["table-layout"] = "fixed";
       aTable.Style["width"] = tblTotalWidth.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "px";
       // Height is set only when at least one row was added.
       if(tblTotalHeight != 0)
        {
          aTable.Style["height"] = tblTotalHeight.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) +"px";
        }
     }

     /// <summary>
     /// Applies a cell's background and text colors. A null info, a transparent color or an empty
     /// color leaves the style untouched.
     /// </summary>
     private  void ApplyColorRule(AlfaDataSetCellInfo aCellInfo, GenericControl aCtrl)
     {
       if(aCellInfo != null )
        {
          if (!IsColorEmpty(aCellInfo.BgColor))
            { aCtrl.Style["background-color"] = ColorTranslator.ToHtml(aCellInfo.BgColor); }

          if (!IsColorEmpty(aCellInfo.FgColor))
            { aCtrl.Style["color"] = ColorTranslator.ToHtml(aCellInfo.FgColor); }
        }
     }

     /// <summary>
     /// Renders the text, or an icon for icon subtypes. Icon shows the image alone, IconText shows
     /// the image then the text, and TextIcon shows the text then the image. When no icon is found,
     /// Icon returns plain text at once and the other two break out to the plain-text line at the
     /// end.
     /// </summary>
     private void ApplyPictureRule(AlfaDataSetCellInfo aCellInfo, GenericControl aCtrl, string aStr)
     {
       if(aCellInfo == null || !AlfaDataSetColInfo.IsIconSubtype(aCellInfo.SubType) )
        {
          aCtrl.InnerText = CleanInvalidXmlChars(aStr);
          return;
        }
     
       switch(aCellInfo.SubType)
        {
          case AlfaDataSetColSubType.Icon:
            {
              DSIconInfo ico = AlfaDataSet.GetIconName(ms, aCellInfo, aStr);
              if( ico == null || string.IsNullOrEmpty(ico.picName))
               {
                 aCtrl.InnerText = CleanInvalidXmlChars(aStr);
                 return;
               }

              // Existing children are removed so the icon replaces any earlier content.
              aCtrl.Controls.Clear();
              aCtrl.Style["text-align"] = "center";
              GenericControl img = aCtrl.CreateControl("img");
              img.ClassName = "ds_img";
              img.Attributes["src"] = GenerateUrlTemplate(ico.picPath);
              img.Style["width"] = ico.width.ToString() +"px";
              img.Style["height"] = ico.height.ToString() +"px";
              if(ico.altText != "")
               { img.Attributes["alt"] = ico.altText; }
              return;
            }
          case AlfaDataSetColSubType.IconText:
            {
              DSIconInfo ico = AlfaDataSet.GetIconName(ms, aCellInfo, aStr);
              if( ico == null || string.IsNullOrEmpty(ico.picName))
               {  break; }

              aCtrl.Controls.Clear(); 
              GenericControl img = aCtrl.CreateControl("img");
              img.ClassName = "ds_img";
              img.Attributes["src"] = GenerateUrlTemplate(ico.picPath);
              img.Style["width"] = ico.width.ToString() +"px";
              img.Style["height"] = ico.height.ToString() +"px";
              if(ico.altText != "")
               {
                 img.Attributes["alt"] = ico.altText;
               }

              if(!String.IsNullOrEmpty(aStr))
               {
                 GenericControl span = aCtrl.CreateControl("span");
                 span.ClassName = "ds_img_txt_r";
                 span.InnerText = CleanInvalidXmlChars(aStr);
               }
              return;
            }
          case AlfaDataSetColSubType.TextIcon:
            {
              aCtrl.Controls.Clear(); 
             
              DSIconInfo ico = AlfaDataSet.GetIconName(ms, aCellInfo, aStr);
              if( ico == null || string.IsNullOrEmpty(ico.picName))
               {
                  break;
               }

              aCtrl.Controls.Clear(); 
              if(!String.IsNullOrEmpty(aStr))
               {
                 GenericControl span = aCtrl.CreateControl("span");
                 span.ClassName = "ds_img_txt_l";
                 span.InnerText = CleanInvalidXmlChars(aStr);
               }

              GenericControl img = aCtrl.CreateControl("img");
              img.ClassName = "ds_img";
              img.Attributes["src"] = GenerateUrlTemplate(ico.picPath);
              img.Style["width"] = ico.width.ToString() +"px";
              img.Style["height"] = ico.height.ToString() +"px";
              if(ico.altText != "")
               {
                 img.Attributes["alt"] = ico.altText;
               }
              return;
            }
         }
        aCtrl.InnerText = CleanInvalidXmlChars(aStr);
     }

     /// <summary>
     /// Builds a probe cell only to compute its HashKey. Returns null when no state was saved for
     /// that position.
     /// </summary>
     private DTCell FindCell(DTFieldType aPosType, int aRow, int aCol)
     {
       var pos = new DTCell(aPosType, aRow, aCol);
       return this.dataTablePO.Settings.Cells[pos.HashKey] as DTCell;
     }

     /// <summary>
     /// An expanded header spans one row. A collapsed one spans from its level to the bottom; for
     /// example, level 1 of 3 rows spans 2.
     /// </summary>
     private int GetColHeaderRowSpan(DTHeader aHeader, int aRowCount)
     {   
       if (aHeader.Expanded)
         return 1;

       return aRowCount - aHeader.Level;
     }

     /// <summary>
     /// Clips the header's range to the page and counts displayed leaf columns. The first column in
     /// that range counts even when hidden, and the result is at least 1. For example, range 4 to 9
     /// on page 6 to 20 with only leaf 8 displayed gives 2, for columns 6 and 8.
     /// </summary>
     private int GetHeaderColSpan(DTHeader aHeader, int aStartCol, int anEndCol)
     {
       int nColSpan = 0;

       int rowFCount = this.dataTable.DTDef.RowFields.Count;
       int nStart = aHeader.Area.Start - rowFCount;
       nStart = Math.Max(aStartCol, nStart);
       int nEnd   = aHeader.Area.End - rowFCount;
       nEnd = Math.Min(anEndCol, nEnd);

       for(int i= nStart; i <= nEnd; i++)
        {
          if (this.endCols[i].Display) 
           {
             nColSpan++; 
           }
          else if(i == nStart)
           {
             nColSpan++; 
           }
        }

       if(nColSpan == 0)
        { nColSpan = 1; }
       return nColSpan;
     }

     /// <summary>
     /// Parses semicolon-separated pixel heights in invariant culture; for example "32;28.5;40"
     /// gives [32, 28.5, 40]. Null or empty gives null, which selects the default heights. A
     /// malformed number throws.
     /// </summary>
     private float[] ParseRowHeights(string aStr)
     {
       if(string.IsNullOrEmpty(aStr))  
        { return null; }

       var astrSteps = new AlfaStrArray(aStr, ";");
       float[] steps = new float[astrSteps.Count];
       for(var i = 0; i < astrSteps.Count; i++)
        { steps[i] = Single.Parse(astrSteps[i], System.Globalization.CultureInfo.InvariantCulture); }

       return steps;
     }

     /// <summary>
     /// Chooses the header page from the operation. "scroll" takes a pixel window from x1 to x2.
     /// "tree" takes columns from startCol filling width, and keeps the client's offset.
     /// "tree_all_col" fills width from pixel 0. The chosen range is copied into aPage, so the
     /// caller can build matching content from it.
     /// </summary>
     private GenericControl CreateColHeaderPage(PresentationEvent ev, DTPage aPage)
     {
       string operation = (string)ev.EventPayload["operation"];
       
       DTPage page =  null;
       if (operation == "scroll")
        {
          float x1 = (float)ev.EventPayload["x1"];
          float x2 = (float)ev.EventPayload["x2"];
          // x1 and x2 are floats, so the pixel-window overload of CalculateColHeaderPage runs.
          page = this.CalculateColHeaderPage(x1,x2);
        }
       else if(operation == "tree")
        {
          int startCol = (int)ev.EventPayload["startCol"];
          float nWidth = (float)ev.EventPayload["width"];
          // startCol is an int, so the start-column overload runs here.
          page = this.CalculateColHeaderPage(startCol, nWidth);
          float offset = (float)ev.EventPayload["offset"];
          page.Offset = offset;
        }
       else if(operation == "tree_all_col")
        {
          float nWidth = (float)ev.EventPayload["width"];
          page = this.CalculateColHeaderPage(0f, nWidth);
          page.Offset = 0;
        }

       string newheights = (string)ev.EventPayload["colheader_rows"];
       float[] heights = this.ParseRowHeights(newheights);

       // The pixel-window overload returns -1 when no displayed column reaches the view start, so
       // the start is clamped to 0.
       aPage.StartCol = Math.Max(0, page.StartCol);
       aPage.EndCol = page.EndCol;

       // FillColHeaderTable gives this table the id ColHeaderPage_ plus the object id, which
       // HandleEvent uses as the insert anchor.
       GenericControl aTbl= new GenericControl(owner, "table");
       this.FillColHeaderTable(aTbl, aPage, heights);

       // The offset is the pixel position of the page's first column within the full header.
       aTbl.Attributes["offset"] = page.Offset.ToString("F2", System.Globalization.CultureInfo.InvariantCulture);
       // Tree operations change which columns show, so the client also gets the new total width.
       if(operation == "tree" || operation == "tree_all_col")
        {
          float nTableWidth = this.CalculateColHeaderTotalWidth();
          aTbl.Attributes["total_width"] = nTableWidth.ToString("F2", System.Globalization.CultureInfo.InvariantCulture); 
        }

       return aTbl;
     }

     /// <summary>
     /// Column widths are stored per data field under its column name. In "Complex" mode the
     /// position is folded onto the data field list, so data fields repeated under each column
     /// group share one width. Otherwise only the first DataFields.Count positions have stored
     /// widths and the rest use the default.
     /// </summary>
     private float GetColHeaderCellWidth(int iCol)
     {
       if(this.dataTablePO.Config.ColResizeMode == "Complex")
        { iCol = GetColVirtualIndex(iCol); }

       if (dataTable.DTDef.DataFields.Count == 0 || iCol >= dataTable.DTDef.DataFields.Count)
        {
          return this.colHeaderCellWidth;
        }

       DTField f = dataTable.DTDef.DataFields[iCol];
       // A data field with no stored width falls back to the default.
       object obj = dataTable.DTDef.ColWidths[f.ColName];
       if( obj != null )
        { return (float)obj; }
        
       return this.colHeaderCellWidth;
     }

     /// <summary>
     /// Maps a column position onto the data field list by remainder. For example, 3 data fields
     /// and position 7 give 7 - 2*3 = 1, the second data field.
     /// </summary>
     private int GetColVirtualIndex(int iCol)
     {
       int nDataColumnsCount = this.dataTable.DTDef.DataFields.Count;
       if (iCol >= nDataColumnsCount)
        {
           int nFactor = (int)Math.Floor(iCol * 1.0f / (nDataColumnsCount * 1.0f));
           iCol = iCol - (nFactor * nDataColumnsCount);
           return iCol;
         }
       return iCol;
     }

     /// <summary>
     /// Builds the data cells for the page's columns and for the rows listed in the "rows" payload.
     /// Entries are separated by ";" and each is "row:height", or "row:height:" plus a third part,
     /// which marks a hidden row. The colgroup and cells skip the same non-displayed columns, so
     /// they stay aligned.
     /// </summary>
     private GenericControl CreateContentPage1(PresentationEvent ev, DTPage aPage)
     {
       int rowFCount = this.dataTable.DTDef.RowFields.Count;

       GenericControl tb = new GenericControl("table");
       tb.ClassName = "dtContentTable";
       tb.Style["table-layout"] = "fixed";

       GenericControl cg = tb.CreateControl("colgroup");
       float nTableWidth = 0;
       for (int i = aPage.StartCol; i <= aPage.EndCol; i++)
        {
          if (this.endCols[i].Display)
           {
             float cellWidth = GetColHeaderCellWidth(i);
             nTableWidth = nTableWidth + cellWidth;
             GenericControl col = cg.CreateControl("col");
             col.Style["width"] = cellWidth.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) +"px";
           }
        }

       //Gets rows from the event
       AlfaStrArray rows = new AlfaStrArray((string)ev.EventPayload["rows"], ";");
       // Row heights are summed so the table height matches the rows drawn.
       float tblTotalHeignt = 0;

       //Creates table rows
       for (int i = 0; i < rows.Count; ++i)
        {
          //Parses row offset and height of the single row
          AlfaStrArray rowinfos = new AlfaStrArray(rows[i], ":");
          // The first part is the pivot row index. The height string goes straight into the style
          // and is parsed in invariant culture for the total.
          int nRow = int.Parse(rowinfos[0]);
          GenericControl tr = tb.CreateControl("tr");
          tr.Style["height"] = rowinfos[1] +"px";
          tblTotalHeignt = tblTotalHeignt + float.Parse(rowinfos[1], System.Globalization.CultureInfo.InvariantCulture);
          if (rowinfos.Count == 3)
           {
             tr.ClassName = "dtHidden";
           }

          //Creates cells in the current row
          for(int j=aPage.StartCol; j <= aPage.EndCol; ++j )
           {
             DTHeader endCell = this.endCols[j];
             if (!endCell.Display)
              { continue; }
             // The pivot column index is the position plus the row field count.
             int nCol = j + rowFCount;
             // Columns under a collapsed header and hidden rows get empty placeholder cells
             // instead of values.
             if (endCell.Hidden || rowinfos.Count == 3)
              {
                GenericControl  td = tr.CreateControl("td");
                td.ClassName = "dtdc dtHidden";
                AddDirectionClass(td, false);
                td.InnerHtml = "&nbsp;";
                continue;
              }
             // A null value gives an empty cell with no formatting.
             AlfaValue val = dataTablePO.DataTable.DsPivot[nRow][nCol];
             if (val != null )
              {
                // GetCellInfo supplies the value format and alignment that CreateCell applies.
                AlfaDataSetCellInfo cellInfo = this.GetCellInfo(nRow, nCol);
                GenericControl td = this.CreateCell(tr, cellInfo, val, false);
                this.SetCellObjectRef(td, val, "Data");
             }
             else
             {
               GenericControl td1 = tr.CreateControl("td");
               td1.ClassName = "dtdc";
               AddDirectionClass(td1, false);
               td1.InnerHtml = "&nbsp;";
             }
          } //End of cells creation
       } //End rows pages

       tb.Style["table-layout"] = "fixed";
       tb.Style["width"] = nTableWidth.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "px";
       tb.Style["height"] = tblTotalHeignt.ToString("F2", System.Globalization.CultureInfo.InvariantCulture) + "px";
       return tb;
     }

     /// <summary>
     /// Starts from the stored cell info, or a new one for the column, and adds a value format. Row
     /// header columns take the format of their row field's data set column. Data columns are
     /// folded onto the data fields; for example, 2 row fields, 3 data fields and column 9 give
     /// position 7, factor 2 and the second data field, whose format and alignment are used.
     /// </summary>
     private AlfaDataSetCellInfo GetCellInfo(int aRow, int aCol)
     {
       int rowFCount = this.dataTable.DTDef.RowFields.Count;
       AlfaDataSetCellInfo cellInfo = (AlfaDataSetCellInfo)this.Ds[aRow].GetCellInfo(aCol);

       if(cellInfo == null)
        {
          // The new info is used only for this call and is not stored back.
          cellInfo =  new AlfaDataSetCellInfo(aCol);
        }

       if(aCol < rowFCount)  //set row cell value format
        {
          DTField f = this.dataTable.DTDef.RowFields[aCol];
          AlfaDataSetColInfo colInfo = this.dataTable.DataSet.Info.FindColumnByIndex(f.DSColIndex);
          if(colInfo != null)
           {
             cellInfo.ValueFormat = colInfo.ValueFormat;
           }
          return cellInfo;
        }

       int dataFCount =  this.dataTable.DTDef.DataFields.Count;
       if (dataFCount == 0) 
        { return cellInfo; }

       int pos = aCol - rowFCount;
       int factor = (int) Math.Floor(pos *1.0/ this.dataTable.DTDef.DataFields.Count);
       pos -= factor * this.dataTable.DTDef.DataFields.Count;

       DTField f1 = this.dataTable.DTDef.DataFields[pos];

       AlfaDataSetColInfo colInfo1 = this.dataTable.DataSet.Info.FindColumnByIndex(f1.DSColIndex);
       if(colInfo1 != null)
        {
           cellInfo.ValueFormat = colInfo1.ValueFormat;
        }

      //Converts horizontal alignment from DataField to cellInfo
      cellInfo.Alignment = f1.Alignment;

      return cellInfo;
     }

     /// <summary>
     /// Reads startCol and endCol as strings in invariant culture. Only the column bounds of the
     /// page matter to CreateContentPage1.
     /// </summary>
     private GenericControl CreateContentPage(PresentationEvent ev)
     {
       var startCol = int.Parse((string)ev.EventPayload["startCol"], System.Globalization.CultureInfo.InvariantCulture);
       var endCol = int.Parse((string)ev.EventPayload["endCol"], System.Globalization.CultureInfo.InvariantCulture);
       DTPage page = new DTPage(0,startCol, 0,endCol);

       return this.CreateContentPage1(ev, page);
     }

     /// <summary>
     /// Static dispatcher for the table's client events. Each case builds a new control from the
     /// sender, which is read as the data table presentation object. Event types not listed do
     /// nothing, and the method always returns true.
     /// </summary>
     public static bool HandleEvent(ContentProvider cp, PresentationEvent ev)
     {
       var dtPO = ev.Sender as AlfaPresentationDataTable;

       switch(ev.Type)
        {
          //Events that change content of the table
          case PresentationEventType.SystemAction_PageBottom :           
          // All four paging actions share one handler. Like the resize, show-field-form,
          // config-form, content-page, sort and tree cases, they clear the stored scroll settings
          // first.
          case PresentationEventType.SystemAction_PageNext :
          case PresentationEventType.SystemAction_PagePrevious :
          case PresentationEventType.SystemAction_PageTop :
            {
                dtPO.ClearScrollSettings();
                DataTableControl dt=new DataTableControl(cp, dtPO);
                dt.HandlePageOperation(ev);
                break;
            }

            case PresentationEventType.DT_ResizeCol :
            {
                dtPO.ClearScrollSettings();
                DataTableControl dt = new DataTableControl(cp, dtPO);
                // row, col and width must arrive as a boxed int and float; the casts do not
                // convert strings.
                int nRow = (int)ev.EventPayload["row"];
                int nCol = (int)ev.EventPayload["col"];
                float width = (float)ev.EventPayload["width"];
                // Widths below 10px are ignored.
                if(width < 10 )
                 { return true;}
                if(dt.dataTablePO.Config.ColResizeMode == "Complex")
                  nCol = dt.GetColVirtualIndex(nCol);
                // Only columns that map to a data field can keep a width.
                if(nCol >= dt.dataTable.DTDef.DataFields.Count)
                 { return true;}
                DTField f = dt.dataTable.DTDef.DataFields[nCol];
                // The width is stored under the field's column name, where GetColHeaderCellWidth
                // looks it up.
                dt.dataTable.DTDef.ColWidths[f.ColName] = width;
                // In report customization mode the new width is also written into the report
                // definition.
                if(cp.App.TestMode == AlfaViewTestMode.CustomizeReport)
                {
                  dt.SaveReportConfiguration();
                }
                dt.dataTablePO.SaveRunTimeSettings();
                    Dictionary<string, object> attrs = new Dictionary<string, object>
                    {
                        { "operation", "tree" }
                    };
                    // Asks the client object for a new header page with operation "tree".
                    // CreateColHeaderPage answers that operation with the new total width.
                    cp.AddScript(dt.VarName, "GetColHeaderPage", false, attrs);

                break;
            }

            case PresentationEventType.DT_ShowFieldForm :  //Shows poppup form for data source setting
            {
                dtPO.ClearScrollSettings();
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.ShowFieldForm(ev);
                break;
            }

            case PresentationEventType.DT_CloseFieldForm :  //Saves poppup form data to the table state and updates the table 
            {
                // Saves the field form, rebuilds the table from the changed definition and
                // re-renders the whole control.
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.SaveFieldSettings(ev);
                dtPO.RecreateDataTable();
                ReloadControl(cp, dtPO);
                break;
            }

            case PresentationEventType.DT_ShowPreFilterForm :  //Shows prefilter poppup form for data source setting
            {
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.CreatePreFilterForm(ev);
                break;
            } 

            case PresentationEventType.DT_ShowColorRuleForm :  //Shows color rule poppup form
            {
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.CreateColorRuleForm(ev);
                break;
            } 
            
            case PresentationEventType.DT_ShowPictureRuleForm :  //Shows picture rule poppup form
            {
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.CreatePictureRuleForm(ev);
                break;
            } 
            
              
            case PresentationEventType.DT_ShowConfigForm :  //Shows config poppup form for data source setting
            {
                dtPO.ClearScrollSettings();
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.ShowConfigForm(ev);
                break;
            } 

            case PresentationEventType.DT_CloseConfigForm :  //Saves poppup form data to the table state and updates the table 
            {
               string result = (string)ev.EventPayload["result"];
               // Any result other than "OK" reloads the control without saving.
               if(result != "OK")
                {
                  ReloadControl(cp, dtPO);
                  break;
                }

               DataTableControl dt = new DataTableControl(cp, dtPO);
               dt.SaveConfig(ev);
               // Without a query the table is rebuilt from the current data. With a query the
               // object is rescanned, since the new config may use query properties not yet
               // loaded.
               if(dtPO.AlfaQuery == null)
                {
                  dtPO.RecreateDataTable();
                  ReloadControl(cp, dtPO);
                  break;
                }

               dtPO.RescanObject();
               ReloadControl(cp, dtPO);
               break;
            } 

            case PresentationEventType.DT_GetContentPage :  //event that called after content repaint 
            {
                dtPO.ClearScrollSettings();
                DataTableControl dt = new DataTableControl(cp, dtPO);
                // The new content page replaces the page div whole.
                GenericControl cntPage = dt.CreateContentPage(ev);

                string id = GetContentPageDivId(dtPO);
                cp.AddHTMLBlock(id, cntPage, LegacyHtmlInsertType.OuterHtml);
                int nX = (int)ev.EventPayload["offset_x"];
                int nY = (int)ev.EventPayload["offset_y"];

                string headerBg = (string)ev.EventPayload["header_bg"];
                string headerFg = (string)ev.EventPayload["header_fg"];
                // Header colors are stored only when a background color is sent.
                if (!string.IsNullOrEmpty(headerBg))
                    dtPO.SetHeaderColors(headerBg, headerFg );

                Dictionary<string, object> attrs = new Dictionary<string, object>
                {
                    { "x", nX},
                    { "y", nY}
                };
                cp.AddScript(dt.VarName, "AfterLoadContentPage", false, attrs);
                break;
            }
           
            case PresentationEventType.DT_Sort :  //Change column sort order
            {
                dtPO.ClearScrollSettings();
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.ExecuteSort(ev);
                dtPO.RecreateDataTable();
                ReloadControl(cp, dtPO);
                break;
            }

            case PresentationEventType.DT_GetColHeaderPage :  //event that called after header repaint 
            {
                DataTableControl dt = new DataTableControl(cp, dtPO);
                // Display flags must be set before the header page is sized and filled. The same
                // page object then drives the content page, so header and data columns match.
                dt.InitializeColHeaders();
                DTPage page = new DTPage(0, 0, 0, 0);
                GenericControl cntPage = dt.CreateColHeaderPage(ev, page);

                string id = cntPage.ID;
                // The new header table is inserted after the element with its own id, the existing
                // header page.
                cp.AddHTMLBlock(id, cntPage, LegacyHtmlInsertType.AfterEnd);

                Dictionary<string, object> attrs = new Dictionary<string, object>();
                cp.AddScript(dt.VarName, "AfterLoadColHeaderPage", false, attrs);

                cntPage = dt.CreateContentPage1(ev, page);
                id = GetContentPageDivId(dtPO);
                cp.AddHTMLBlock(id, cntPage, LegacyHtmlInsertType.OuterHtml);
                string cnt_x = (string)ev.EventPayload["cnt_offset_x"];
                string cnt_y = (string)ev.EventPayload["cnt_offset_y"];

                // The horizontal offset is sent as -1 and the vertical offset is passed on as
                // received.
                attrs = new Dictionary<string, object>
                {
                    { "x", -1},
                    { "y", cnt_y}
                };
                cp.AddScript(dt.VarName, "AfterLoadContentPage", false, attrs);
                break;
            }

            case PresentationEventType.DT_TreeEvent :  //Expands or collapses row or column headers
            {
                dtPO.ClearScrollSettings();
                DataTableControl dt = new DataTableControl(cp, dtPO);
                dt.HandleTreeOperation(ev);
                break;
            }
        }

       return true;
     }

     /// <summary>
     /// "admin" requests go to the level-wide handler. Otherwise one saved cell records the clicked
     /// header's new state, and the settings are saved before any rebuilding. A row change rebuilds
     /// pages and row headers; a column change asks the client for a new header page.
     /// </summary>
     public void HandleTreeOperation(PresentationEvent ev)
     {
       string what = (string)ev.EventPayload["what"];

       if(what == "admin")
        {
          this.HandleAdminTreeEvent(ev);
          return;
        }

       // "expand" arrives as a string, while "row" and "col" arrive as boxed ints.
       bool anExpand = Boolean.Parse((string)ev.EventPayload["expand"]);
       int nRow = (int)ev.EventPayload["row"];
       int nCol = (int)ev.EventPayload["col"];
       
       DTCell cell = new DTCell();
       cell.Row = nRow;
       cell.Column = nCol;
       cell.Expanded = anExpand;
       // The match ignores case, and any value other than "row" is treated as a column.
       if (what.Equals("row", System.StringComparison.InvariantCultureIgnoreCase))
        { cell.Position = DTFieldType.Row; }
       else
        { cell.Position = DTFieldType.Column; }

       this.dataTablePO.Settings.AddCell(cell);
       this.dataTablePO.SaveRunTimeSettings();
        
       //Row header was expanded
       if(cell.Position == DTFieldType.Row)
        {
          // Pages are recomputed with the clicked row passed in, because expanding or collapsing
          // changes how many rows each page holds.
          dataTablePO.CreatePages(nRow);
          this.RecreateRowHeaders(VarName, "tree");
          return;
        }

        //Column was expanded
        Dictionary<string, object> attrs = new Dictionary<string, object>
        {
            { "operation", "tree" }
        };
        owner.AddScript(VarName, "GetColHeaderPage", false, attrs);
     }

     /// <summary>
     /// Runs one level-wide expand or collapse from the fun and level attributes set in
     /// CreateAdminArea. An unknown fun changes nothing, but the settings are saved in every case.
     /// </summary>
     private void HandleAdminTreeEvent(PresentationEvent ev)
     {
       string what = (string)ev.EventPayload["fun"];
       int nLevel = int.Parse((string)ev.EventPayload["level"], System.Globalization.CultureInfo.InvariantCulture);

        switch(what)
        {
          case "rExpand":
            this.ExpandCollapseAllRowHeaders(nLevel, true);
            break;

          case "rCollapse":
            this.ExpandCollapseAllRowHeaders(nLevel, false);
            break;

          case "cExpand":
            this.ExpandCollapseAllColHeaders(nLevel, true);
            break;

          case "cCollapse":
            this.ExpandCollapseAllColHeaders(nLevel, false);
            break;
        }

       this.dataTablePO.SaveRunTimeSettings();
     }

     /// <summary>
     /// Walks the rows group by group at one level: a row with no area moves on by one, and a group
     /// sets its saved cell and jumps past its end. For example, groups at rows 0 to 4 and 5 to 9
     /// are visited at rows 0, 5 and 10. Afterwards the view returns to the first page and the
     /// pages are rebuilt.
     /// </summary>
     private void ExpandCollapseAllRowHeaders(int aLevel, bool aFlag)
     {
       int nRow = 0;
       while (nRow < this.Ds.Count)
        {
          DTArea area = this.GetRowArea(nRow, aLevel);
          if(area == null)
           {
             nRow++;
             continue;
           }
          DTCell cell = FindCell(DTFieldType.Row, nRow, aLevel);
          if(cell == null)
           { cell = new DTCell(DTFieldType.Row, nRow, aLevel); }

          // An existing saved cell is updated, otherwise a new one is added.
          cell.Expanded = aFlag;
          dataTablePO.Settings.AddCell(cell);
          nRow = area.End+1;
        }

       this.dataTablePO.Pager.CurrentPage = 0;
       this.dataTablePO.CreatePages(-1);
       RecreateRowHeaders(VarName, "tree_all_row");
    }

     private void ExpandCollapseAllColHeaders(int aLevel, bool aFlag)
     {
       for (int i = 0; i < this.dataTable.Columns.Count; i++)
        {
          this.ExpandCollapseColumnByLevel(this.dataTable.Columns[i], aLevel, aFlag);
        }

        // The operation "tree_all_col" makes CreateColHeaderPage rebuild from column 0 and return
        // the new total width.
        this.owner.AddScript(VarName, "GetColHeaderPage", false, new Dictionary<string, object>{ { "operation", "tree_all_col" } });
     }

     /// <summary>
     /// Finds every header at aLevel by walking down the tree, and saves its state at its first
     /// column position. That is the key InitializeColHeader reads. For example, with 2 row fields
     /// a level-1 header starting at 6 is saved at position 4. The walk stops at the target level.
     /// </summary>
     private void ExpandCollapseColumnByLevel(DTHeader aHeader, int aLevel, bool aFlag)
     {
       if(aHeader.Level == aLevel && aHeader.Area != null)
        {
          int col = aHeader.Area.Start - this.dataTable.DTDef.RowFields.Count;
          DTCell cell = this.FindCell(DTFieldType.Column, aLevel, col);
          if(cell == null)
           { cell = new DTCell(DTFieldType.Column, aLevel, col); }

          cell.Expanded = aFlag;
          dataTablePO.Settings.AddCell(cell);
          return;
        }

       if(aHeader.Level < aLevel)
        {
          for(int i=0; i < aHeader.Children.Count; i++)
           {
             ExpandCollapseColumnByLevel(aHeader.Children[i], aLevel, aFlag);
           }
        }
     }

     /// <summary>
     /// Moves the pager by one page, or to the first or last page. When already at the matching end
     /// it returns without rebuilding. The event type name is passed on as the client operation.
     /// </summary>
     public void HandlePageOperation(PresentationEvent ev)
     {
       int nPage = this.dataTablePO.Pager.CurrentPage;
      switch(ev.Type)
       {
             //button next to get next page
             case PresentationEventType.SystemAction_PageNext:
               {
                 // Already on the last page: nothing to do.
                 if(this.dataTablePO.Pager.CurrentPage == this.dataTablePO.Pager.PageCount -1)
                  { return; }
                 nPage++;
                 break;
               }

             //Button previous to get the previous page
             case PresentationEventType.SystemAction_PagePrevious:
               {
                 // Already on the first page: nothing to do.
                 if(this.dataTablePO.Pager.CurrentPage == 0)
                  { return; }
                 nPage--;
                 break;
               }

             //Button to jump to the first page
             case PresentationEventType.SystemAction_PageTop:
               {
                 // Already on the first page: nothing to do.
                 if(nPage == 0)
                  { return; }
                 nPage = 0;
                 break;
               }

             //Button to jump to the last page
             case PresentationEventType.SystemAction_PageBottom:
               {
                 // Already on the last page: nothing to do.
                 if(this.dataTablePO.Pager.CurrentPage == this.dataTablePO.Pager.PageCount -1)
                  { return; }
                 nPage = this.dataTablePO.Pager.PageCount -1;
                 break;
               }
        }
       this.dataTablePO.Pager.CurrentPage = nPage;
       
       RecreateRowHeaders(VarName, ev.Type.ToString());
     }

     /// <summary>
     /// One col per row field, or a single col for the row number column when there are none,
     /// matching the cells FillFixedRowHeaderTable adds.
     /// </summary>
     private void CreateRowHeaderColGroup(GenericControl aTable)
     {
       GenericControl cg = aTable.CreateControl("colgroup");
 
       //Creates white top left cell over headers of empty row fields
       if (this.dataTable.DTDef.RowFields.Count == 0)
        {
          GenericControl col = cg.CreateControl("col");
          return;
        }

       //Fills fixed row fields headers.
       for(int i=0; i < dataTable.DTDef.RowFields.Count; i++)
        {
          GenericControl col = cg.CreateControl("col");
        }
     }

     /// <summary>
     /// Rebuilds the row header table in the same order as CreateContainer and replaces the element
     /// with id RowHeader_ plus the object id. It then tells the client which operation caused the
     /// rebuild, and re-sends the page tool, since its page info and buttons depend on the current
     /// page.
     /// </summary>
     private void RecreateRowHeaders(string aVar, string operation)
     {
       GenericControl tb = new GenericControl(owner, "table");
       tb.ClassName = "dtHeaderTable";

       string id;
       //Creates row headers colgroup 
       CreateRowHeaderColGroup(tb);
       FillFixedRowHeaderTable(tb);
       FillRowHeadersTable(tb);

       id = "RowHeader_" + dataTablePO.Id;
       owner.AddHTMLBlock(id, tb, LegacyHtmlInsertType.OuterHtml);

       Dictionary<string, object> attrs = new Dictionary<string, object>
        {
          { "operation", operation }
        };
       owner.AddScript(aVar, "UpdateRowHeaders" ,false, attrs);

       GenericControl poTool = this.CreatePOTool();
       if(poTool != null)
        {
          this.owner.AddHTMLBlock(poTool.ID, poTool, LegacyHtmlInsertType.AfterEnd);
        }
     }

     /// <summary>
     /// Finds the columns covering pixels aViewStart to aViewEnd by summing displayed widths. The
     /// start is the first displayed column whose right edge reaches aViewStart, and the offset is
     /// its left edge. The loop stops after the column whose right edge reaches aViewEnd. For
     /// example, 100px columns and view 250 to 500 give start 2, offset 200 and end 4. The start
     /// stays -1 when the view begins past the last column.
     /// </summary>
     private DTPage CalculateColHeaderPage(float aViewStart, float aViewEnd)
     {
       DTPage page = new DTPage(0,0, 0,0);

       // Data column count is the pivot column count minus the row fields.
       int nColCount = ((List<string>) Ds.Columns).Count - this.dataTable.DTDef.RowFields.Count;
        
       // With no data columns the page is 0 to 0 with no offset.
       if(nColCount == 0)
        { return page; }

       int startCol = -1;
       int endCol = -1;
       float tblwidth = 0;
       for(int i=0; i < nColCount; i++)
        {
          endCol = i;
          if(this.endCols[i].Display)
           {
             float cellWidth = GetColHeaderCellWidth(i);
             if(startCol == -1 && (tblwidth + cellWidth >= aViewStart))
              {
                startCol = i;
                page.Offset = tblwidth;
              }
             tblwidth = tblwidth + cellWidth; 
             if(tblwidth >= aViewEnd)
              { break; }
           }
        }

       page.StartCol = startCol;
       page.EndCol = endCol;

       return page;
     }

     /// <summary>
     /// Fills columns from aStartCol until displayed widths reach the given width. For example,
     /// start 5, width 250 and 100px columns end at 7, since 300 &gt;= 250. A start at or past the
     /// last column leaves the page at that single column.
     /// </summary>
     private DTPage CalculateColHeaderPage(int aStartCol, float width)
     {
       DTPage page = new DTPage(0, aStartCol, 0, aStartCol);

       int nColCount = ((List<string>) Ds.Columns).Count - this.dataTable.DTDef.RowFields.Count;
        
       float tblwidth = 0;
       for(int i=aStartCol; i < nColCount; i++)
        {
          page.EndCol = i;
          if(this.endCols[i].Display)
           {
             float cellWidth = GetColHeaderCellWidth(i);
             tblwidth = tblwidth + cellWidth; 
             if(tblwidth >= width)
              { break; }
           }
        }

       return page;
     }

     /// <summary>
     /// Sums the widths of all displayed leaf columns, the full scrollable header width.
     /// </summary>
     private float CalculateColHeaderTotalWidth()
     {
       int nColCount = ((List<string>) Ds.Columns).Count - this.dataTable.DTDef.RowFields.Count;
        
       float tblwidth = 0;
       for(int i=0; i < nColCount; i++)
        {
          if(this.endCols[i].Display)
           {
             float cellWidth = GetColHeaderCellWidth(i);
             tblwidth = tblwidth + cellWidth; 
           }
        }

       return tblwidth;
     }

     /// <summary>
     /// Marks cells holding a picture value with a non-empty reference as object cells, storing the
     /// reference string and whether the cell is a Row, Column or Data cell. Other values leave the
     /// cell unchanged.
     /// </summary>
     private void SetCellObjectRef(GenericControl aCell, AlfaValue aVal, string aFieldType)
     {
       if (AlfaValue.IsNullOrEmpty(aVal))
        { return; }

       if(aVal.Type == AlfaValueType.Picture)
        {
          var img = (AlfaRefImageValue)aVal;
          var r = img.Datum.Reference;
          if(r.IsEmpty) 
           { return; }

          aCell.AddClass("dtObj");
          aCell.Attributes["alfaref"] = r.ToString();
          aCell.Attributes["field-type"] = aFieldType;
        }
     }

     /// <summary>
     /// Creates a content td and fills it. Colors come first, then the value formatted by type,
     /// then the field alignment, truncation to the user's maximum length, and finally subtype
     /// rendering: icons, color swatches or HTML-encoded text. The finally block adds link
     /// attributes on every return path whenever the cell info has a link filter.
     /// </summary>
     private GenericControl CreateCell(GenericControl tr, AlfaDataSetCellInfo aCellInfo, AlfaValue aVal, bool bEditDS)
     {
       AlfaDataSetColSubType cType =  aCellInfo.SubType;

       //Creates cell 
       GenericControl td = tr.CreateControl("td");
       td.AddClass("dtdc");
       this.AddDirectionClass(td,false);

       try
       {
       //Applies bg and fg color rules
       if (!IsColorEmpty(aCellInfo.BgColor ))
        {
          // Background and text colors from color rules are applied before the content is known.
          td.Style["background-color"] = ColorTranslator.ToHtml(aCellInfo.BgColor);
        }
       if (!IsColorEmpty(aCellInfo.FgColor ))
        {
          td.Style["color"] = ColorTranslator.ToHtml(aCellInfo.FgColor);
        }

       //Translates cell content to the string
       string s = "";
       // Undefined values leave the text empty and fall through to the empty-cell handling below.
       if (aVal.Defined())
        {
          switch (aVal.Type)
           {
             case AlfaValueType.Real:
               {
                 // A custom number format is tried, and a format error leaves the text empty.
                 if (aCellInfo.ValueFormat != "")
                  {
                    try
                     {
                       s = ((AlfaRealValue)aVal).Datum.ToString(aCellInfo.ValueFormat); 
                     }
                    catch
                     { }
                  } 
                 else
                  {
                    double v = ((AlfaRealValue)aVal).Datum;
                    // Without a format, reals are rounded to 2 places by the runtime's method and
                    // shown with group separators in the current culture; for example, 1234.5
                    // becomes "1,234.50" in an English culture.
                    v = AlfaRunTimeEnv.CustomerFacedNumberRoundingMethod(v, 2);
                    s = v.ToString("N2");
                  }
                 break;
               }
             case AlfaValueType.Date:
             case AlfaValueType.DateTime:
             case AlfaValueType.Time:
               {
                 // Dates and times use the column's format when set. A format error leaves the
                 // text empty.
                 if (!string.IsNullOrEmpty(aCellInfo.ValueFormat))
                  {
                    DateTime d = ((AlfaDateTimeValue)aVal).Datum;
                    try
                     {
                       s = d.ToString(aCellInfo.ValueFormat);
                     }
                    catch
                     { }
                  } 
                 else
                  {
                    // Without a format, Date shows the short date, DateTime the short date plus
                    // the long time, and Time the long time only.
                    if(aVal.Type == AlfaValueType.Date)
                     {
                       s = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString();
                     } 
                    if(aVal.Type == AlfaValueType.DateTime)
                     {
                       s = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString() 
                        + " " + ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString(); 
                     } 
                    if(aVal.Type == AlfaValueType.Time)
                     {
                       s = ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString();
                     }
                  }
                 break;
               }
            case AlfaValueType.Classification:
            {
                 s = aVal.ToTranslatedString();
                 // Classification text is kept on one line.
                 td.Style["white-space"] = "nowrap";

                 break;
            }
            case AlfaValueType.Boolean:
              {
                // A true boolean with no subtype shows a check mark and no text. A false boolean
                // shows nothing.
                if(((AlfaBoolValue)aVal).Datum && cType == AlfaDataSetColSubType.None)
                 {
                     string imageName = "ico18 ico18-check";
                     GenericControl img = td.CreateControl("span");
                     img.ClassName = $"ds_picwrap {imageName}";
                 }
                break;
              }

             case AlfaValueType.Integer:
                s = aVal.ToString();
                break;

             default:
                s = aVal.ToTranslatedString();
                break;
           }//End switch
        }

       //Sets cell alignment if it is not set by the value type
       if(td.Style["text-align"] == null)
        {
          // Alignment from the data field is applied when the cell has no text-align yet; Right
          // also adds 4px of padding.
          switch(aCellInfo.Alignment)
           {
             case HorizontalAlignment.Left:
               td.Style["text-align"] = "left";
             break;
             case HorizontalAlignment.Center :
               td.Style["text-align"] = "center";
             break;
             case HorizontalAlignment.Right :
               {
                 td.Style["text-align"] = "right";
                 td.Style["padding-right"] = "4px";
               }
             break;
           }
        } 

       //Cuts too long string and sets 'title' attribute with the complete text
       s = CleanInvalidXmlChars(s);
       // Text is cut only when it exceeds the maximum by more than 3. For example, with a maximum
       // of 20, a 23-character text is kept and a 24-character one becomes 20 characters plus
       // "...", with the full text in the title.
       AlfaUserSettings userSettings =  ms.User?.UserSettings;
       if(userSettings != null && userSettings.MaxTextLenDsCells > 0 && 
          userSettings.MaxTextLenDsCells+3 < s.Length)
        {
          td.Attributes["title"] = s;
          s = s.Substring(0, userSettings.MaxTextLenDsCells) + "...";
        }

       switch (cType)
        {
           case AlfaDataSetColSubType.Icon:
             {
               // Icon subtype: the icon alone replaces the text. When no icon is found the cell
               // falls back to the text.
               td.Controls.Clear();
               DSIconInfo ico = AlfaDataSet.GetIconName(ms, aCellInfo, s);
               if (ico == null || string.IsNullOrEmpty(ico.picName))
                
                {
                  td.InnerText = s;
                  return td;
                }

               // AdjustIconType may switch the icon to a gallery small icon and update its path
               // and size before they are used.
               AdjustIconType(ico);

               td.ClassName = "dtdc_icon";
               GenericControl img = td.CreateControl("img");
               img.ClassName = "ds_img";
               img.Attributes["src"] = GenerateUrlTemplate(ico.picPath);
               img.Style["width"] = ico.width.ToString() + "px";
               img.Style["height"] = ico.height.ToString() + "px";
               if (ico.altText != "") { img.Attributes["alt"] = ico.altText; }
               return td;
             }

            case AlfaDataSetColSubType.IconText:
             {
               // IconText: the image, then the text to its right when there is any.
               td.Controls.Clear(); 

               DSIconInfo ico = AlfaDataSet.GetIconName(ms, aCellInfo, s);
               if (ico == null || string.IsNullOrEmpty(ico.picName))
                {
                  td.InnerText = s;
                  return td;
                } 

               AdjustIconType(ico);
               td.ClassName = "dtdc_icon";
               GenericControl img = td.CreateControl("img");
               img.ClassName = "ds_img";
               img.Attributes["src"] = GenerateUrlTemplate(ico.picPath);
               img.Style["width"] = ico.width.ToString() + "px";
               img.Style["height"] = ico.height.ToString() + "px";
               if (ico.altText != "") { img.Attributes["alt"] = ico.altText; }

               if (!String.IsNullOrEmpty(s))
               {
                 GenericControl span = td.CreateControl("span");
                 span.ClassName = "ds_img_txt_r";
                 span.InnerText = s;
               }
               return td;
            }
            case AlfaDataSetColSubType.TextIcon:
             {
                // TextIcon: the text, then the image.
                td.Controls.Clear(); 
                DSIconInfo ico = AlfaDataSet.GetIconName(ms, aCellInfo, s);
                if (ico == null || string.IsNullOrEmpty(ico.picName))
                 {
                   td.InnerText = s;
                   return td;
                 } 

               AdjustIconType(ico);
               td.ClassName = "dtdc_icon";
               if (!String.IsNullOrEmpty(s))
               {
                 GenericControl span = td.CreateControl("span");
                 span.ClassName = "ds_img_txt_l";
                 span.InnerText = s;
               }

               GenericControl img = td.CreateControl("img");
               img.ClassName = "ds_img";
               img.Attributes["src"] = GenerateUrlTemplate(ico.picPath);
               img.Style["width"] = ico.width.ToString() + "px";
               img.Style["height"] = ico.height.ToString() + "px";
               if (ico.altText != "") { img.Attributes["alt"] = ico.altText; }
               return td;
            }
            // Color subtype: the text is read as an HTML color. When it parses, it becomes the
            // background and no text is shown; otherwise the cell stays empty.
            case AlfaDataSetColSubType.Color:
               {
                 System.Drawing.Color c = System.Drawing.Color.Empty; 
                 try
                  { c = System.Drawing.ColorTranslator.FromHtml(s); }
                 catch { }
                 if (c != System.Drawing.Color.Empty)
                   {
                     td.Style["background-color"] = s;
                   }

                 return td;
               }
            default:
               {
                  // Booleans return here with only the check mark, if any.
                  if(aVal.Type == AlfaValueType.Boolean)
                   {
                     return td;
                   }
                  // Empty text gets a non-breaking space so the cell keeps its height.
                  if (string.IsNullOrEmpty(s))
                  { 
                    td.InnerHtml = "&nbsp;";
                    return td;
                  }
  
                  if(cType == AlfaDataSetColSubType.DbFileLink)
                   {
                     AlfaReference r = ((AlfaRefImageValue)aVal).Datum.Reference; 
                   }
                  // FileLink cells get no text from this method.
                  if(cType == AlfaDataSetColSubType.FileLink)
                   {
                     break;
                   }

                  // The text is HTML-encoded before it is set as inner HTML.
                  s = System.Net.WebUtility.HtmlEncode(s);
                  td.InnerHtml = s;
                  break;
               }
        }
       return td;
       }
       finally
        {
            // Runs on every return path, so early icon returns still get link attributes.
            if(aCellInfo.LinkFilter != null)
             { CreateLinkCell(td, aCellInfo); }
        }
     }

     /// <summary>
     /// Opens the field popup for one field, found by Guid in the list chosen by field_type. It
     /// inserts the value list and the user filter table after their placeholders, then calls the
     /// form's Show with the field's name, caption, alignment and aggregation.
     /// </summary>
     private void ShowFieldForm(PresentationEvent ev)
     {
       string fieldType = (string)ev.EventPayload["field_type"];
       string field = (string)ev.EventPayload["field"];

       DTField f = null;
       switch(fieldType)
        {
           case "Column":
             f = DTField.FindFieldByGuid(dataTable.DTDef.ColFields, field);
             break;

           case "Data":
             f = DTField.FindFieldByGuid(dataTable.DTDef.DataFields, field);
             break;

           case "Row":
             f = DTField.FindFieldByGuid(dataTable.DTDef.RowFields, field);
             break;
       }

      //Creates items HTML table
      GenericControl itemsTbl = this.CreateFieldContentTable(f); 
      // The user filter table always exists, but the value list is null for fields not bound to a
      // data set column.
      GenericControl userFiltersTbl = this.CreateFieldItemsTable(f);

      if (itemsTbl != null)
       {
         owner.AddHTMLBlock(itemsTbl.ID, itemsTbl, LegacyHtmlInsertType.AfterEnd);
       }
      owner.AddHTMLBlock(userFiltersTbl.ID, userFiltersTbl, LegacyHtmlInsertType.AfterEnd);

      string colName = CleanInvalidXmlChars(f.ColName);
      string colCap  = CleanInvalidXmlChars(f.Caption);
      Dictionary<string, object> attrs = new Dictionary<string, object>
      {
          { "fieldType", fieldType },
          { "field", field},
          { "fieldName", colName },
          { "fieldCap", colCap },
          { "alignment", f.Alignment.ToString()},
          { "aggregation", f.AggregationFun.ToString()}
      };
      this.owner.AddScript(fieldFormId, "Show", false, attrs);
     }

     /// <summary>
     /// Builds the checkbox list of the field's distinct values from the raw data set, not the
     /// pivot. Values are deduplicated by display string, with each string mapped to the first row
     /// that holds it. That row index becomes the checkbox's row attribute, which SaveFieldSettings
     /// reads back to recover the value. Returns null when the field has no data set column.
     /// </summary>
     private GenericControl CreateFieldContentTable(DTField aField)
     {
       if(aField.DSColIndex == -1)
        {
          return null;
        }

      GenericControl tb = new GenericControl("table");
      tb.ID = fieldFormId + "_Items";
      tb.ClassName = "dtFieldContentTable";
       
      Hashtable htbl = new Hashtable();
      AlfaStrArray keyArray = new AlfaStrArray(Ds.Count);
      var valueType = aField.ValueType;
      System.Globalization.CultureInfo ci = Thread.CurrentThread.CurrentCulture;
      // Dates, integers and reals are sorted by value and then formatted again, so 9 sorts before
      // 10. The new strings match the dedup keys because both use GetValueAsString with the same
      // culture.
      if(valueType == AlfaValueType.Date || valueType == AlfaValueType.DateTime)
       {
         List<DateTime> dates = new List<DateTime>(Ds.Count);
         for (int i = 0; i < this.dataTable.DataSet.Count; i++)
          {
            AlfaValue val = this.dataTable.DataSet[i][aField.DSColIndex];
            if (val == null) continue;

            string s = AlfaDataTable.GetValueAsString(val, ci);
            if (htbl.ContainsKey(s))
             { continue; }

            // The first row holding each value is kept as its representative.
            htbl[s] = i.ToString();
            dates.Add(((AlfaDateTimeValue)val).Datum);
          }
         dates.Sort();

         for (int i = 0; i < dates.Count; i++)
          {
            string colKey = AlfaDataTable.GetValueAsString( new AlfaDateTimeValue(dates[i]), ci);
            keyArray.Add(colKey);
          }
       }

      else if(valueType == AlfaValueType.Integer)
       {
         List<int> intVals = new List<int>(Ds.Count);
         for (int i = 0; i < this.dataTable.DataSet.Count; i++)
          {
            AlfaValue val = this.dataTable.DataSet[i][aField.DSColIndex];
            if (val == null) continue;

            string s = AlfaDataTable.GetValueAsString(val, ci);
            if (htbl.ContainsKey(s))
             { continue; }

            htbl[s] = i.ToString();
            intVals.Add(((AlfaIntValue)val).Datum);
          }
         intVals.Sort();

         for (int i = 0; i < intVals.Count; i++)
          {
            string colKey = AlfaDataTable.GetValueAsString( new AlfaIntValue(intVals[i]), ci);
            keyArray.Add(colKey);
          }
       }
      else if(valueType == AlfaValueType.Real)
       {
         List<double> realVals = new List<double>(Ds.Count);
         for (int i = 0; i < this.dataTable.DataSet.Count; i++)
          {
            AlfaValue val = this.dataTable.DataSet[i][aField.DSColIndex];
            if (val == null) continue;

            string s = AlfaDataTable.GetValueAsString(val, ci);
            if (htbl.ContainsKey(s) )
             { continue; }

            htbl[s] = i.ToString();
            realVals.Add(((AlfaRealValue)val).Datum);
          }
         realVals.Sort();

         for (int i = 0; i < realVals.Count; i++)
          {
            string colKey = AlfaDataTable.GetValueAsString( new AlfaRealValue(realVals[i]), ci);
            keyArray.Add(colKey);
          }
       }
      else if(valueType != AlfaValueType.Classification)
       {
         // Other types, except Classification, are sorted as strings after cleaning.
         // Classification fields get no value rows.
         for (int i = 0; i < this.dataTable.DataSet.Count; i++)
          {
            AlfaValue val = this.dataTable.DataSet[i][aField.DSColIndex];
            if (val == null) 
             { continue; }

            string s = AlfaDataTable.GetValueAsString(val,ci);
            s = this.CleanInvalidXmlChars(s);
            if (htbl.ContainsKey(s))
             { continue; }

            htbl[s] = i.ToString();
            keyArray.Add(s);
          }
         keyArray.Sort();
       }

      //Creates first 'all items' row
      GenericControl tr = tb.CreateControl("tr");
      // For Classification fields the Select All row stays in the markup but hidden.
      if(valueType == AlfaValueType.Classification)
       { tr.Style["visibility"] = "hidden"; }
      GenericControl td = tr.CreateControl("td");
      td.Style["vertical-align"] = "middle";
      GenericControl input = td.CreateControl("input");
      input.ID = fieldFormId + "_itm_" + 0.ToString();
      input.ClassName = "dtFilterCHBX";
      input.Name = "ITM_ALL";
      input.Attributes["type"] = "checkbox";
      input.Attributes["checked"] = "checked";
      // Select All starts checked and is unchecked below as soon as any value is left unchecked.
      GenericControl allInput = input;
      td = tr.CreateControl("td");
      td.Style["vertical-align"] = "middle";
      GenericControl label = td.CreateControl("label");
      label.Attributes["for"] = input.ID;
      label.InnerText = Tr.Translate("(Select All)");
      //Move (blank) to the beginning of the list
      int nIndex = keyArray.IndexOf("(blank)");
      // The "(blank)" entry moves to the top; for example ["A","(blank)","B"] becomes
      // ["(blank)","A","B"].
      if(nIndex != -1)
       {
         keyArray.RemoveAt(nIndex);
         keyArray.Insert(0, "(blank)");
       }

      for(int i=0; i < keyArray.Count; i++)
       {
        // Value checkboxes are numbered from 1, since number 0 is Select All.
        string itmId = fieldFormId + "_itm_" + (i+1).ToString();
        tr = tb.CreateControl("tr");
        tr.Attributes["item"] = htbl[keyArray[i]]  as string;
        td = tr.CreateControl("td");
        td.Style["vertical-align"] = "middle";
        input = td.CreateControl("input");
        string s2 = htbl[keyArray[i]] as string;
        int itmIndex = int.Parse(s2, System.Globalization.CultureInfo.InvariantCulture);
        input.Name = "ITM_" + s2;
        input.Attributes["row"] = s2;
        input.ClassName = "dtFilterCHBX";
        input.ID = itmId;
        input.Attributes["type"] = "checkbox";
        // With no content filter every value starts checked.
        if(aField.ContentFilter.Items.Count == 0)
         {
           input.Attributes["checked"] = "checked";
         }
        else
         {
           // The value is formatted in en-GB to compare with the filter values, which
           // SaveFieldSettings stores in that culture.
           String  vals =  AlfaDataTable.GetValueAsString(this.dataTable.DataSet[itmIndex][aField.DSColIndex], this.enGB); 
           // In: a value is checked when it is listed. NotIn: it is checked when it is not listed.
           // For example, NotIn with "B" stored leaves B and Select All unchecked.
           if(aField.ContentFilter.Operation == AlfaDsFilterOperation.In)
            {
              if (aField.ContentFilter.Items.Contains(vals))
               { input.Attributes["checked"] = "checked"; }
              else
               { allInput.Attributes.Remove ("checked"); }
            }
           else if(aField.ContentFilter.Items.Contains(vals))
            {
              allInput.Attributes.Remove ("checked");
            }
           else
            { input.Attributes["checked"] = "checked"; }
         }

        td = tr.CreateControl("td");
        td.Style["vertical-align"] = "middle";
        label = td.CreateControl("label");
        label.Attributes["for"] = input.ID;
        if (keyArray[i] == "(blank)")

         {
           label.InnerText = Tr.Translate(" (blank)");
         }
        else
         {
           label.InnerText = keyArray[i];
         }
       }

      return tb;
     }

     /// <summary>
     /// Builds the user filter table. It always has the _UserFilters id and is empty when the field
     /// has no items. Each filter item gets a row with a text summary and edit, remove and move
     /// buttons. All items also go into an itemsxml attribute with arguments in the user's culture.
     /// The client sends that XML back as itemsXml, and SaveFieldSettings converts the arguments to
     /// en-GB again.
     /// </summary>
     private GenericControl CreateFieldItemsTable(DTField aField)
     {
       GenericControl tb = new GenericControl("table");
       tb.ID = fieldFormId + "_UserFilters";
       tb.ClassName = "dtFieldItemsTable";
       tb.Style["width"] = "100%";

       if(aField.FilterItems.Count == 0) 
        { return tb; }

       //Creates XmlElement list that will be used by client to display, edit and delete filter items
       XmlDocument doc = new XmlDocument();
       // Attribute names written here are the ones GetItemsFromXML callers read: item-type,
       // operation, arg1, arg2, bg-color, fg-color, icon, render-style and legend.
       XmlElement items =  doc.CreateElement("items");
       for(int i=0; i < aField.FilterItems.Count; i++)
        {
         DTFilterItem item = aField.FilterItems[i];

         //Creates current xml element
         XmlElement itm =  doc.CreateElement("item");
         items.AppendChild(itm);
         itm.SetAttribute("item-type", item.ItemType.ToString());
         itm.SetAttribute("operation", item.Operation.ToString());
         
         string s = item.Arg1;
         // Typed fields get "" when the stored argument does not parse; text arguments pass
         // through unchanged.
         itm.SetAttribute("arg1", ConvertArgumentToUserCulture(aField, s));
         s = item.Arg2;
         itm.SetAttribute("arg2", ConvertArgumentToUserCulture(aField, s));
         itm.SetAttribute("bg-color", item.BgColor);
         itm.SetAttribute("fg-color", item.FgColor);
         itm.SetAttribute("icon", item.Icon);
         itm.SetAttribute("render-style", item.RenderStyle.ToString());
         itm.SetAttribute("legend", item.Legend);

         //Creates representation of the item in the item table
         GenericControl tr = tb.CreateControl("tr");
         // Summary text follows "Type: operation arg1", with the icon name before the operation
         // for picture rules and " and arg2" when a second argument exists.
         tr.Attributes["item-type"] = item.ItemType.ToString();
         GenericControl td = tr.CreateControl("td");
         td.Style["padding"] = "0px 10px 0px 4px";
         
         s = item.Arg1;
         if(!string.IsNullOrEmpty(s))
          { s = ConvertArgumentToUserCulture(aField, s); }
         string s1 = item.Arg2;
         if(!string.IsNullOrEmpty(s1))
          { s1 = ConvertArgumentToUserCulture(aField, s1); }

         string op = DTFilterItem.OperationPrintName(item.Operation);
         if(item.ItemType == DTFilterItemType.PictureRule)
          {
            td.InnerText = item.ItemType.ToString()+ ": " + item.Icon + " " + op  + " " + s;
          }
         else
          {
            td.InnerText = item.ItemType.ToString()+ ": " + op  + " " + s;
          }

         if (!string.IsNullOrEmpty(s1))
          {
            td.InnerText = td.InnerText + " and " + s1;
          }
         // The item's own colors preview the rule on its summary cell.
         if(item.BgColor != "")
          {
            td.Style["background-color"] = item.BgColor; 
          }
         if (item.FgColor != "")
          {
            td.Style["color"] = item.FgColor;
          }
         
         td = tr.CreateControl("td");
         td.Style["text-align"] = "right";
         GenericControl img = td.CreateControl("img");
         img.ClassName = "dtEditBtn";
         img.Attributes["src"] = GenerateSVGIconPath("DTC_edit");
         img.Attributes["title"] = Tr.Translate("Edit Prefilter/Rule");
         // Edit and remove buttons carry the item's Guid.
         img.Attributes["item"] = item.Guid;

         td = tr.CreateControl("td");
         td.Style["padding"] = "0px 10px 0px 0px";
         td.Style["text-align"] = "right";
         img = td.CreateControl("img");
         img.ClassName = "dtRemoveBtn";
         img.Attributes["src"] = GenerateSVGIconPath("DTC_delete");
          img.Attributes["title"] = Tr.Translate("Remove Prefilter/Rule");
         img.Attributes["item"] = item.Guid;

         td = tr.CreateControl("td");
         td.Style["text-align"] = "center";
         img = td.CreateControl("img");
         img.ClassName = "dtConfigArrow";
         img.Attributes["move"] = "up";
         img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_up");
        img.Attributes["title"] = Tr.Translate("Move item up");

         td = tr.CreateControl("td");
         td.Style["text-align"] = "center";
         img = td.CreateControl("img");
         img.ClassName = "dtConfigArrow";
         img.Attributes["move"] = "down";
         img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_down");
         img.Attributes["title"] = Tr.Translate("Move item down");
        }

       tb.Attributes["itemsxml"] = items.OuterXml;
       return tb;
     }

     /// <summary>
     /// Shows the prefilter popup for one field. When the payload carries items, the first one
     /// fills the form for editing. An unknown field shows nothing.
     /// </summary>
     private void CreatePreFilterForm(PresentationEvent ev)
      {
       string fieldType = (string)ev.EventPayload["field_type"];
       string field = (string)ev.EventPayload["field"];

       DTField f = dataTable.FindField(fieldType, field);
        if(f == null)
         { return; }

       List<XmlNode> items = GetItemsFromXML(ev);
       XmlNode item = null;
       if (items.Count != 0)
        { item = items[0]; }

       //Creates op form
       GenericControl poppup = CreateFieldPopupForm("Prefilter", f, item);

       // Form rows: the header with a close cross, an explanation row, the operation row with its
       // arguments, and the OK/Cancel footer.
       GenericControl tb = poppup.CreateControl("table");
       tb.ClassName = "dtTable";

       string s = String.Format(Tr.Translate("Prefilter for '{0}'"), f.Caption);
       CreateFieldFormHeader(tb, s);

       GenericControl tr = tb.CreateControl("tr");
       GenericControl td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       td.InnerText = Tr.Translate("Show items for which the value");

       //Creates empty cells in the second row
       td = tr.CreateControl("td");
       td.InnerHtml = "&nbsp;";
       td.Attributes["colspan"] = "2";

       CreateFieldFormOperationRow(tb, f, item);
       CreateFieldFormFooter(tb);
       RegisterFieldForm(poppup);
      }

      /// <summary>
      /// Shows the color rule popup: the prefilter rows plus background and text color boxes, each
      /// with the current color name or "Undefined", and a legend row. The shared color selector
      /// list is added to the field form as well.
      /// </summary>
      private void CreateColorRuleForm(PresentationEvent ev)
      {
       string fieldType = (string)ev.EventPayload["field_type"];
       string field = (string)ev.EventPayload["field"];

       DTField f = dataTable.FindField(fieldType, field);
        if(f == null)
         { return; }

       List<XmlNode> items = GetItemsFromXML(ev);
       XmlNode item = null;
       if (items.Count != 0)
        { item = items[0]; }

       GenericControl poppup = CreateFieldPopupForm("ColorRule", f, item);
       GenericControl tb = poppup.CreateControl("table");
       tb.ClassName = "dtTable";
       string s = String.Format(Tr.Translate("Color Rule for '{0}'"), f.Caption);
       CreateFieldFormHeader(tb, s);

       GenericControl tr = tb.CreateControl("tr");
       GenericControl td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       td.InnerText = Tr.Translate("Set cell background color and cell text color if the cell value");

       //Create empty cells in the second row
       td = tr.CreateControl("td");
       td.InnerHtml = "&nbsp;";
       td.Attributes["colspan"] = "2";

       CreateFieldFormOperationRow(tb, f, item);

       GenericControl tr1 = tb.CreateControl("tr");
       td = tr1.CreateControl("td");
       td.Attributes["colspan"] = "3";
       td.Style["border-top"] = "1px solid lightgray";
       GenericControl tb1 = td.CreateControl("table");
       tr = tb1.CreateControl("tr");

       td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       td.InnerText = Tr.Translate("Cell Background Color");

       td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       GenericControl colorSelBoxDiv = td.CreateControl("div");
       colorSelBoxDiv.ClassName = "dtColorBox";
       colorSelBoxDiv.Attributes["color-type"] = "bg-color";
       if(item != null)
        {
          // An edited item must carry bg-color and fg-color attributes; items built by
          // CreateFieldItemsTable always do.
          string s1 = item.Attributes["bg-color"].Value;
          if(!string.IsNullOrEmpty(s1))
           {
             colorSelBoxDiv.Style["background-color"] = s1;
             colorSelBoxDiv.Attributes["selected-color"] = s1;
           }
        } 

       td = tr.CreateControl("td");
       if(IsRTL)
        { td.Style["padding-left"] = "60px"; }
       else
        { td.Style["padding-right"] = "60px"; }
       // An empty color, or the literal string "null", shows as "Undefined".
       if (item == null || string.IsNullOrEmpty(item.Attributes["bg-color"].Value) ||
           item.Attributes["bg-color"].Value == "null" )
        {td.InnerText = Tr.Translate("Undefined"); }
       else 
        {td.InnerText = item.Attributes["bg-color"].Value; }

       td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       td.InnerText = Tr.Translate("Cell Text Color");
       
       td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       colorSelBoxDiv = td.CreateControl("div");
       colorSelBoxDiv.ClassName = "dtColorBox";
       colorSelBoxDiv.Attributes["color-type"] = "fg-color";
       if(item != null)
        {
          string s2 = item.Attributes["fg-color"].Value;
          if(!string.IsNullOrEmpty(s2))
           {
             colorSelBoxDiv.Style["background-color"] = s2;
             colorSelBoxDiv.Attributes["selected-color"] = s2;
           }
        } 

       td = tr.CreateControl("td");
       if (item == null || string.IsNullOrEmpty(item.Attributes["fg-color"].Value) ||
           item.Attributes["fg-color"].Value == "null" )
        {td.InnerText = Tr.Translate("Undefined"); }
       else 
        {td.InnerText = item.Attributes["fg-color"].Value; }

       CreateFieldFormLegendRow(tb, item);
       CreateFieldFormFooter(tb);
       RegisterFieldForm(poppup);

       GenericControl colorSelector = CreateColorSelector();
       owner.AddHTMLBlock(fieldFormId, colorSelector, LegacyHtmlInsertType.AddItem);
      }

     /// <summary>
     /// Shows the picture rule popup: the prefilter rows plus an icon box, the current icon name, a
     /// render style select and a legend row. The shared icon selector list is added too.
     /// </summary>
     private void CreatePictureRuleForm(PresentationEvent ev)
     {
       string fieldType = (string)ev.EventPayload["field_type"];
       string field = (string)ev.EventPayload["field"];

       DTField f = dataTable.FindField(fieldType, field);
        if(f == null)
         { return; }

      List<XmlNode> items = GetItemsFromXML(ev);
      XmlNode item = null;
      if (items.Count != 0)
       { item = items[0]; }

      GenericControl poppup = CreateFieldPopupForm("PictureRule", f, item);
      GenericControl tb = poppup.CreateControl("table");
      tb.ClassName = "dtTable";
      string s = String.Format(Tr.Translate("Picture Rule for '{0}'"), f.Caption);
      CreateFieldFormHeader(tb, s);

      GenericControl tr = tb.CreateControl("tr");
      GenericControl td = tr.CreateControl("td");
      td.Style["padding"] = "10px";
      td.InnerText = Tr.Translate("Set cell picture if the cell value");

      //Creates empty cells in the second row
      td = tr.CreateControl("td");
      td.InnerHtml = "&nbsp;";
      td.Attributes["colspan"] = "2";

      CreateFieldFormOperationRow(tb, f, item);

      GenericControl tr1 = tb.CreateControl("tr");
      td = tr1.CreateControl("td");
      td.Style["border-top"] = "1px solid lightgray";
      td.Attributes["colspan"] = "3";
      GenericControl tb1 =  td.CreateControl("table");
      tr =  tb1.CreateControl("tr");
      td = tr.CreateControl("td");
      td.Style["padding"] = "10px";
      td.InnerText = Tr.Translate("Cell Picture");
   
      td = tr.CreateControl("td");
      td.Style["padding"] = "10px";
      td.Style["vertical-align"] = "middle";
      GenericControl picSelBoxDiv = td.CreateControl("div");
      picSelBoxDiv.ClassName = "dtPictureBox";
      GenericControl img = picSelBoxDiv.CreateControl("img");
      img.Style["margin"] = "4px";

      td = tr.CreateControl("td");
      // Render style defaults to "Icon" and is read from the item only when the item has an icon.
      string s1 = "Icon";
      if(item != null)
       {
         string s2 = item.Attributes["icon"].Value;
         if(!string.IsNullOrEmpty(s2))
          {
            picSelBoxDiv.Attributes["icon"] = s2;
            img.Attributes["src"] = GenerateSmallIconPath(s2 + ".png");
            td.InnerText = s2;
            if(item.Attributes["render-style"] != null)
             { s1 = item.Attributes["render-style"].Value;}
          }
       }
      else
       {
         // A new rule gets an empty icon attribute and a fixed inline placeholder image sized
         // 22px.
         td.InnerHtml = "&nbsp;";
         picSelBoxDiv.Attributes["icon"] = "";
         img.Attributes["src"] = "data:image/gif;base64,R0lGODlhAQABAAD/ACwAAAAAAQABAAACADs=";
         img.Style["width"] = "22px";
         img.Style["height"] = "22px";
       }

      if(IsRTL)
       { td.Style["padding-left"] = "60px"; }
      else
       { td.Style["padding-right"] = "60px"; }

      td = tr.CreateControl("td");
      td.Style["padding"] = "10px";
      td.InnerText = Tr.Translate("Cell Render Style");

      td = tr.CreateControl("td");
      td.Style["padding"] = "10px";
      GenericControl ddmode = td.CreateControl("select");
      ddmode.ClassName = "dtIconTextMode";
      ddmode.Style["width"] = "200px";
      ddmode.Style["border"] = "1px solid lightgray";
      // Option values are AlfaDataSetColSubType names, which SaveFieldSettings parses into
      // RenderStyle.
      GenericControl op = ddmode.CreateControl("option");
      op.Attributes["value"] = "Icon";
      op.InnerText = Tr.Translate("Icon Only");
      if (s1 == "Icon")
       {
         op.Attributes["selected"] = "";
       }
      op = ddmode.CreateControl("option");
      op.Attributes["value"] = "IconText";
      op.InnerText = Tr.Translate("Icon Followed by Text");
      if (s1 == "IconText")
       {
         op.Attributes["selected"] = "";
       }
      op = ddmode.CreateControl("option");
      op.Attributes["value"] = "TextIcon";
      op.InnerText = Tr.Translate("Text Followed by Icon");
      if (s1 == "TextIcon")
       {
         op.Attributes["selected"] = "";
       }

      CreateFieldFormLegendRow(tb, item);
      CreateFieldFormFooter(tb);
      RegisterFieldForm(poppup);

      GenericControl pictureSelector =  CreatePictureSelector();

      owner.AddHTMLBlock(fieldFormId, pictureSelector, LegacyHtmlInsertType.AddItem);
     }

     /// <summary>
     /// Creates the hidden popup root. It carries the rule type, the field's type and Guid, and,
     /// when editing, the item's index taken from the node's "index" attribute, which must then be
     /// present.
     /// </summary>
     private GenericControl CreateFieldPopupForm(string anItemType, DTField aField, XmlNode aNode)
     {
       GenericControl div = new GenericControl("div");
       div.ClassName = "dtPopupForm";
       div.Attributes["item-type"] = anItemType;
       div.Style["visibility"] = "hidden";
       div.Attributes["field-type"] = aField.FieldType.ToString();
       div.Attributes["field"] = aField.Guid;
       if(aNode != null)
        {
          div.Attributes["item-index"] = aNode.Attributes["index"].Value;
        }
       return div;
     }

     private void CreateFieldFormHeader(GenericControl aTable, string aCap)
     {
       GenericControl tr = aTable.CreateControl("tr");
       GenericControl td = tr.CreateControl("td");
       td.Style["text-align"] = "center";
       td.Style["border-bottom"] = "1px solid lightgray";
       td.Style["padding"] = "10px";
       td.InnerText = aCap;
       td.Attributes["colspan"] = "2";

       td = tr.CreateControl("td");
       td.Style["border-bottom"] = "1px solid lightgray";
       td.Style["text-align"] = "right";

       GenericControl a;
       a = td.CreateControl("a");
       a.Attributes["result"] = "Cancel";
       a.Attributes["title"] = Tr.Translate("Click here to exit without saving data");
       a.ClassName = "close_cross";
       GenericControl span = a.CreateControl("span");
       span.ClassName = "ico18 ico18-delete";
     }

     /// <summary>
     /// Builds the operation select and two argument inputs. Each operation entry is a
     /// "value/label" string split on '/', so "X/Y" becomes an option with value X and text Y. When
     /// editing, the matching option is selected, and selected-index records its index, or 0 when
     /// none matches. The second input starts hidden.
     /// </summary>
     private void CreateFieldFormOperationRow(GenericControl aTable, DTField aField, XmlNode aNode)
     {
       GenericControl tr = aTable.CreateControl("tr");
       GenericControl td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       GenericControl op = td.CreateControl("select");
       op.Style["width"] = "200px";
       op.Style["border"] = "1px solid lightgray";

       int nSelected = 0;
       var operations = aField.GetFieldFilterOperations();
       for(int i=0; i < operations.Count; i++)
        {
          var operlMap = new AlfaStrArray(operations[i], '/');
          GenericControl o = op.CreateControl("option");
          o.Attributes["value"] = operlMap[0];
          o.InnerText = operlMap[1];
          if(aNode != null && aNode.Attributes["operation"].Value == operlMap[0])
           {
             nSelected = i;
             o.Attributes["selected"] = "";
           }
        }
       op.Attributes["selected-index"] = nSelected.ToString(); 

       td = tr.CreateControl("td");
       td.Style["padding"] = "10px 10px 10px 10px";
       GenericControl input = td.CreateControl("input");
       input.Attributes["type"] = "text";
       // The argument inputs use fixed ids, the same in every rule form.
       input.ID = "oper_arg1";
       input.Name = input.ID;
       input.Style["width"] = "100px";
       if (aNode != null)
        {
          input.Attributes["value"] = aNode.Attributes["arg1"].Value;
        }

       td = tr.CreateControl("td");
       td.Style["padding"] = "10px 10px 10px 10px";
       input = td.CreateControl("input");
       input.Attributes["type"] = "text";
       input.ID = "oper_arg2";
       input.Name = input.ID;
       input.Style["width"] = "100px";
       input.Style["visibility"] = "hidden";
       if (aNode != null)
        {
          input.Attributes["value"] = aNode.Attributes["arg2"].Value;
        }
    }

     /// <summary>
     /// Adds the legend text input, filled from the node's legend attribute when it has one.
     /// </summary>
     private void CreateFieldFormLegendRow(GenericControl aTable, XmlNode aNode)
     {
       GenericControl tr = aTable.CreateControl("tr");
       GenericControl td = tr.CreateControl("td");
       td.Style["padding"] = "10px";
       td.Style["border-top"] = "1px solid lightgray";

       if(IsRTL)
        { td.Style["text-align"] = "left"; }
       else
        { td.Style["text-align"] = "right"; }

       td.InnerText = Tr.Translate("Rule Legend Text:");
       td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       td.Style["padding"] = "10px";
       td.Style["width"] = "200px";
       td.Style["border-top"] = "1px solid lightgray";
       GenericControl input = td.CreateControl("input");
       input.Attributes["type"] = "text";
       input.ClassName = "dtRuleLegend";
       input.Name = input.ID;
       input.Style["width"] = "200px";
       if (aNode != null)
        {
          XmlAttribute legendAttr = aNode.Attributes["legend"];
          if(legendAttr != null)
           { input.Attributes["value"] = legendAttr.Value; }
        }
     }

     /// <summary>
     /// OK and Cancel buttons carry a result attribute like the other popups' buttons.
     /// </summary>
     private void CreateFieldFormFooter(GenericControl aTable)
     {
       GenericControl td = aTable.CreateControl("tr").CreateControl("td");
       td.Style["border-top"] = "1px solid lightgray";
       td.Attributes["colspan"] = "3";
       td.Style["min-width"] = "400px";

       GenericControl tb = td.CreateControl("table");
       tb.ClassName = "dtTable";
       tb.Style["width"] = "100%";
       td = tb.CreateControl("tr").CreateControl("td");
       GenericControl btn = td.CreateControl("button");
       btn.ClassName = "edt_btn fcs";
       btn.Attributes["result"]  = "OK";
       btn.InnerText = Tr.Translate("OK");

       btn = td.CreateControl("button");
       btn.ClassName = "edt_btn fcs";
       btn.Attributes["result"]  = "Cancel";
       btn.InnerText = Tr.Translate("Cancel");
     }

     /// <summary>
     /// Adds the built form to the field form div, then tells the client form to show it.
     /// </summary>
     private void RegisterFieldForm(GenericControl aForm)
     {
       owner.AddHTMLBlock(fieldFormId, aForm, LegacyHtmlInsertType.AddItem);
       owner.AddScript(fieldFormId, "ShowPopupForm", false, null);
     }

     /// <summary>
     /// Saves the field popup. It replaces the caption, rebuilds the content filter from the
     /// checked rows, sets alignment and aggregation for data fields, and replaces all filter items
     /// from the items XML. Then it persists the runtime settings, and in report customization mode
     /// the report too. An unknown field returns before anything changes.
     /// </summary>
     private void SaveFieldSettings(PresentationEvent ev)
     {
       string fieldType = (string)ev.EventPayload["field_type"];
       string field = (string)ev.EventPayload["field"];
       string caption = (string)ev.EventPayload["field_caption"];

       DTField f = null;
       switch(fieldType)
        {
           case "Column":
             f = DTField.FindFieldByGuid(dataTable.DTDef.ColFields, field);
             break;

           case "Data":
             f = DTField.FindFieldByGuid(dataTable.DTDef.DataFields, field);
             break;

           case "Row":
             f = DTField.FindFieldByGuid(dataTable.DTDef.RowFields, field);
             break;
       }

       if(f == null)
        { return; }
       
       //Saves the field caption
       f.Caption = caption;

       //Saves field normal filter
       f.ContentFilter.Clear();

       //Saves horizontal aligment value if passed. Cell aligment does not depends on
       //cell value type           
       if(f.FieldType == DTFieldType.Data)
        {
          // Alignment and aggregation are read only for data fields, and empty values keep the
          // current setting.
          string alignment = (string)ev.EventPayload["alignment"];
          if (!string.IsNullOrEmpty(alignment))
           {
              f.Alignment = (HorizontalAlignment)Enum.Parse( typeof(HorizontalAlignment) , alignment, true);
           }
         
          string aggregation = (string)ev.EventPayload["aggregation"];
          if(!string.IsNullOrEmpty(aggregation))
           {
              f.AggregationFun = (DTAggregationFun)Enum.Parse(typeof(DTAggregationFun), aggregation, true);
           }
         }

       string contTypeStr = (string)ev.EventPayload["content_type"];
       string contentStr = (string)ev.EventPayload["content"];
       if (!string.IsNullOrEmpty(contTypeStr) && !string.IsNullOrEmpty(contentStr)) 
        {
          // "content" lists data set row numbers separated by spaces; for example "3 17 42" loads
          // the values of rows 3, 17 and 42. These are the row indexes CreateFieldContentTable put
          // on the checkboxes.
          var rowNumbers = new AlfaStrArray(contentStr.Trim(), ' ');

          for (int i = 0; i < rowNumbers.Count; i++)
           {
            var val = int.Parse(rowNumbers[i], System.Globalization.CultureInfo.InvariantCulture);
             AlfaValue row = this.dataTable.DataSet[val][f.DSColIndex];
             if (row != null)
              {
                if (row.Defined())
                 {
                   // Values are stored in en-GB, and undefined values are stored as "(blank)".
                   string s = AlfaDataTable.GetValueAsString(row, this.enGB);
                   f.ContentFilter.Items.Add(s);
                 }
                else
                 { f.ContentFilter.Items.Add("(blank)"); }
              }
           }//End load item values to the filter

          // "black" means the listed values are excluded (NotIn). Any other non-empty type means
          // only they are included (In).
          if(contTypeStr == "black")
           { f.ContentFilter.Operation = AlfaDsFilterOperation.NotIn;}
         else
           { f.ContentFilter.Operation = AlfaDsFilterOperation.In; }
       }//End save content filter

       List<XmlNode> items = GetItemsFromXML(ev);

       //Saves extended user filters
       f.FilterItems.Clear();
       // Every item node is turned into a new filter item, so the XML order becomes the rule
       // order.
       for(int i=0; i < items.Count; i++)
        {
          XmlNode itm = items[i];
          DTFilterItem curItm = new DTFilterItem();
          // Item type and operation are parsed by enum name, ignoring case.
          curItm.ItemType = (DTFilterItemType)Enum.Parse(typeof(DTFilterItemType), itm.Attributes["item-type"].Value, true);
          curItm.Operation = (AlfaDsFilterOperation)Enum.Parse(typeof(AlfaDsFilterOperation), itm.Attributes["operation"].Value, true);
          curItm.Arg1 = itm.Attributes["arg1"].Value;
            
          if (curItm.Arg1 == null) 
           { curItm.Arg1 = "";}
         else
           { curItm.Arg1 = ConvertArgumentToEnGB(f, curItm.Arg1.Trim() ); }

          curItm.Arg2 = itm.Attributes["arg2"].Value;
            
          if (curItm.Arg2 == null) 
           { curItm.Arg2 = "";}
         else
           { curItm.Arg2 = ConvertArgumentToEnGB(f, curItm.Arg2.Trim() ); }  
          
          XmlAttribute attr = itm.Attributes["bg-color"];
          if(attr != null ) 
           { curItm.BgColor = attr.Value;}

          attr = itm.Attributes["fg-color"];
          if(attr != null ) 
           { curItm.FgColor = attr.Value; }

          attr = itm.Attributes["icon"];
          if(attr != null ) 
           { 
             curItm.Icon = attr.Value;
             // An item with an icon must also carry a render-style attribute. An empty one keeps
             // the default.
             string s = itm.Attributes["render-style"].Value;
             if(!string.IsNullOrEmpty(s))
               { curItm.RenderStyle = (AlfaDataSetColSubType)Enum.Parse(typeof(AlfaDataSetColSubType), s, true); }
           }

         attr =  itm.Attributes["legend"];
         if(attr != null ) 
           { curItm.Legend = attr.Value; }

         f.FilterItems.Add(curItm);
       }
        
       dataTablePO.SaveRunTimeSettings();

       if(owner.App.TestMode == AlfaViewTestMode.CustomizeReport)
        {
           this.SaveReportConfiguration();
        }
     }

     /// <summary>
     /// Turns a user-typed argument into en-GB text. It parses with the current culture and writes
     /// dates as the en-GB short date pattern (day/month/year) with any time cut off, and numbers
     /// in en-GB form, so "1234,5" typed under a German culture becomes "1234.5". Text passes
     /// unchanged, and unparsable typed input gives "".
     /// </summary>
     private string ConvertArgumentToEnGB(DTField aField, string aStr)
     {
       var fType = aField.ValueType;

       switch(fType)
        {
          case AlfaValueType.Date:
          case AlfaValueType.DateTime:
            {
               DateTime d;
               if(DateTime.TryParse(aStr, out d))
                {
                  string result = d.ToString("d", enGB);
                  return NormalizeDateString(result);
                }
               return "";
            }
          case AlfaValueType.Integer:
            {
              int v;
              if(int.TryParse(aStr, out v))
               {
                  return v.ToString(enGB);
               }
              return "";
            }
          case AlfaValueType.Real:
            {
              double v;
              if(double.TryParse(aStr, out v))
               {
                  return v.ToString(enGB);
               }
              return "";
            }
        }

       return aStr;
     }

     /// <summary>
     /// Reverse of ConvertArgumentToEnGB. It parses en-GB text and formats it in the current
     /// culture. A date's default date-and-time string is cut at the first space to keep the date
     /// part. Unparsable typed input gives "".
     /// </summary>
     private string ConvertArgumentToUserCulture(DTField aField, string aStr)
     {
       var fType = aField.ValueType;

       switch(fType)
        {
          case AlfaValueType.Date:
          case AlfaValueType.DateTime:
            {
               DateTime d;
               if(DateTime.TryParse(aStr, enGB, System.Globalization.DateTimeStyles.None, out d))
                {
                  aStr = d.ToString();
                  return NormalizeDateString(aStr);
                }
               return "";
            }
          case AlfaValueType.Integer:
            {
               int v;
               if(int.TryParse(aStr, System.Globalization.NumberStyles.Integer, enGB, out v))
                { return v.ToString(); }
               return "";
            }
          case AlfaValueType.Real:
            {
               double v;
               if(double.TryParse(aStr, System.Globalization.NumberStyles.Float, enGB, out v))
                {
                  return v.ToString();
                }
               return "";
            }
        }

       return aStr;
     }

     /// <summary>
     /// Keeps the text before the first space, so "a b c" becomes "a". Text without a space is
     /// returned unchanged.
     /// </summary>
     private string NormalizeDateString(string aStr)
     {
       int nPos = aStr.IndexOf(' ');
       if(nPos != -1)
        { aStr = aStr.Substring(0, nPos); }
       return aStr;
     }

     /// <summary>
     /// Builds the color picker list: every KnownColor name except system colors, sorted by name,
     /// each with a swatch and a label. Both the swatch and the label carry the color-name
     /// attribute.
     /// </summary>
     private GenericControl CreateColorSelector()
     {
       GenericControl colorSelDiv = new GenericControl("div");
       colorSelDiv.ClassName = "dtColorSelector";

       GenericControl tb = colorSelDiv.CreateControl("table");
       tb.ClassName = "dtTable";
       tb.Style["cursor"] = "pointer";

       List<string> kNames = new List<string>();
       var names = Enum.GetNames(typeof(KnownColor));
       for(int i=0; i < names.Length; i++)
        {
          // System colors, the named user interface colors, are left out.
          if(!Color.FromName(names[i]).IsSystemColor) 
           {
             kNames.Add(names[i]);
           }
        }
       kNames.Sort();


       for(int i=0; i < kNames.Count; i++)
        {
          GenericControl tr = tb.CreateControl("tr");
          GenericControl td = tr.CreateControl("td");
          td.Style["padding"] = "0px 8px 0px 8px";
          GenericControl div = td.CreateControl("div");
          div.Style["background-color"] = kNames[i];
          div.Style["width"] = "48px";
          div.Style["height"] = "16px";
          div.Attributes["color-name"] = kNames[i];

          td = tr.CreateControl("td");
          td.Style["padding"] = "0px 8px 0px 8px";
          td.InnerText = kNames[i];
          td.Attributes["color-name"] = kNames[i];
        }

       return colorSelDiv;
     }

     /// <summary>
     /// Builds the icon picker list from all small icons, sorted by name. Each row carries the icon
     /// name, and the root carries the folder URL.
     /// </summary>
     private GenericControl CreatePictureSelector()
     {
       AlfaIconArray icons = ms.IconManager.GetAllSmallIcons();
       AlfaStrArray icoNames = new AlfaStrArray();
       for(int i=0; i < icons.Count; i++)
        { icoNames.Add(icons[i].Name); }
       icoNames.Sort();

       GenericControl picSelDiv = new GenericControl("div");
       picSelDiv.ClassName = "dtPictureSelector";
       var icoPathDir = _runtimePathManager.GetSmallIconsVirtualFolderPath();
       picSelDiv.Attributes["icon-path"] = GenerateUrlTemplate(icoPathDir);

       GenericControl tb = picSelDiv.CreateControl("table");
       tb.ClassName = "dtTable";
       tb.Style["cursor"] = "pointer";

       for(int i=0; i < icoNames.Count; i++)
        {
          GenericControl tr = tb.CreateControl("tr");
          tr.Attributes["icon"] = icoNames[i];
          GenericControl td = tr.CreateControl("td");
          td.Style["padding"] = "0px 8px 0px 8px";
          GenericControl div = td.CreateControl("div");
          div.Style["width"] = "22px";
          div.Style["height"] = "22px";
          GenericControl img = div.CreateControl("img");
          img.Attributes["src"] = GenerateSmallIconPath(icoNames[i] + ".png");

          td = tr.CreateControl("td");
          td.Style["padding"] = "0px 8px 0px 8px";
          td.InnerText = icoNames[i];
        }

       return picSelDiv;
     }

     /// <summary>
     /// Builds the hidden data source popup as a six-column grid: field, Row, Column, Data, move up
     /// and move down. Rows list the configured fields in section order, then data set columns not
     /// in the config, then query properties not yet shown. col-index holds either a data set
     /// column number or "alias.Property", and CreateNewFields tells the two apart by whether the
     /// text is all digits.
     /// </summary>
     private void CreateConfigForm(GenericControl aContainer)
     {
       GenericControl configFormDiv = aContainer.CreateControl("div");
       configFormDiv.ID = configFormId;
       configFormDiv.ClassName = "dtConfigForm";

       GenericControl configFmDiv = configFormDiv.CreateControl("div");
       configFmDiv.ClassName = "dtConfigFormFrame";

       GenericControl tb =  configFmDiv.CreateControl("table");
       tb.ClassName = "dtTable";
 
       GenericControl tr = tb.CreateControl("tr");
       GenericControl td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       td.Style["padding"] = "10px";
       td.Style["border-bottom"] = "1px solid lightgray";
       td.Style["text-align"] =  "center";
       td.Style["font-weight"] = "bold";
       td.InnerText = Tr.Translate("Data Source");

       td = tr.CreateControl("td");
       td.Style["border-bottom"] =  "1px solid lightgray";
       td.Style["text-align"] =  "right";
       GenericControl a = td.CreateControl("a");
        a.Attributes["result"] = "Cancel";
        a.Attributes["title"] = Tr.Translate("Click here to exit without saving data");
        a.ClassName = "close_cross";
       GenericControl span = a.CreateControl("span");
       span.ClassName = "ico18 ico18-delete";
       span.Attributes["result"] = "Cancel";

       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       td.Style["padding"] = "4px";
       td.InnerText = Tr.Translate("Choose fields to add to report:");

       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       td.Style["vertical-align"] = "top";
       td.ClassName = "dtConfigCap1";
       
       GenericControl tb1 = td.CreateControl("table");
       tb1.ClassName = "dtConfigTable1";

       // Six cols match the six header cells, and the scrolling table below uses the same count.
       GenericControl cg = tb1.CreateControl("colgroup");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");

       GenericControl tr1 =  tb1.CreateControl("tr");
       GenericControl td1 = tr1.CreateControl("td");
       td1.ClassName = "dtConfigCap2";
       td1.InnerText = Tr.Translate("Field");

       td1 = tr1.CreateControl("td");
       td1.ClassName = "dtConfigCap2";
       td1.InnerText = Tr.Translate("Row");

       td1 = tr1.CreateControl("td");
       td1.ClassName = "dtConfigCap2";
       td1.InnerText = Tr.Translate("Column");

       td1 = tr1.CreateControl("td");
       td1.ClassName = "dtConfigCap2";
       td1.InnerText = Tr.Translate("Data");

       td1 = tr1.CreateControl("td");
       td1.ClassName = "dtConfigCap2";

       td1 = tr1.CreateControl("td");
       td1.ClassName = "dtConfigCap2";
       
       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";
       GenericControl configDiv = td.CreateControl("div");
       // Mobile browsers get a different class for the scrolling field list.
       if(owner.IsMobileBrowser)
        {
          configDiv.ClassName = "dtConfigDivMob";
        }
       else
        {
          configDiv.ClassName = "dtConfigDiv";
        }

       tb1 = configDiv.CreateControl("table");
       tb1.ClassName = "dtConfigTable2";
       tb1.Style["width"] = "100%";

       cg = tb1.CreateControl("colgroup");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");
       cg.CreateControl("col");

       //Creates fields from existing report table
       this.CreateConfigSection(tb1, DTFieldType.Row);
       // Configured fields come first, grouped as rows, columns, then data, each with its own
       // checkbox ticked.
       this.CreateConfigSection(tb1, DTFieldType.Column);
       this.CreateConfigSection(tb1, DTFieldType.Data);

       //Create items from data set columns that are not in the report config
       for(int i=0; i < dataTable.DataSet.Columns.Count; i++)
        {
          // Data set columns that are not yet fields are offered grayed, with no box ticked and
          // the move arrows hidden.
          string key = dataTable.DataSet.Columns[i];
          string s = key;
          //Checks if current colomn is in the report field lists
          DTField f = dataTable.DTDef.FindField(key);

          if(f == null)
           {
             if(dataTable.DataSet.Info != null)
              {
                AlfaDataSetColInfo  colInfo = dataTable.DataSet.Info.FindColumnByIndex(i);
                // The display name from column info is used when one exists; otherwise the raw
                // column name is shown.
                if(colInfo != null)
                 { s = colInfo.ShowName; }
              }

             s = CleanInvalidXmlChars(s) ; 

             tr = tb1.CreateControl("tr");
             tr.Attributes["col-index"] = i.ToString();

             td = tr.CreateControl("td");
             td.ClassName = "dtConfigPropName1";
             td.InnerText = s;
             td.Attributes["title"] = s;
             GenericControl nameTd = td;

             td = tr.CreateControl("td");
             td.Style["text-align"] = "center";
             GenericControl check = td.CreateControl("input");
             check.ClassName = "dtConfigCheckbox";
             check.Attributes["type"] = "checkbox";
             check.Attributes["field-type"] = "Row";

             td = tr.CreateControl("td");
             td.Style["text-align"] = "center";
             check = td.CreateControl("input");
             check.ClassName = "dtConfigCheckbox";
             check.Attributes["type"] = "checkbox";
             check.Attributes["field-type"] = "Column";
 
             td = tr.CreateControl("td");
             td.Style["text-align"] = "center";
             check = td.CreateControl("input");
             check.ClassName = "dtConfigCheckbox";
             check.Attributes["type"] = "checkbox";
             check.Attributes["field-type"] = "Data";

             td = tr.CreateControl("td");
             td.Style["text-align"] = "center";
             GenericControl img = td.CreateControl("img");
             img.ClassName = "dtConfigArrow";
             img.Attributes["move"] = "up";
             img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_up");
             img.Attributes["title"] = Tr.Translate("Move field up");
             img.Style["visibility"] = "hidden";

             td = tr.CreateControl("td");
             td.Style["text-align"] = "center";
             img = td.CreateControl("img");
             img.ClassName = "dtConfigArrow";
             img.Attributes["move"] = "down";
             img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_down");
             img.Attributes["title"] = Tr.Translate("Move field down");
             img.Style["visibility"] = "hidden";

             nameTd.Style["color"] = "gray";
           }
        }

       //Create items from AQL query that are not in the report config
       if(this.dataTablePO.AlfaQuery != null)
        {
         // Each class alias of the query offers its properties, except reference properties,
         // properties that are neither sortable nor text, properties excluded for the class, and
         // properties already shown.
         var q =  this.dataTablePO.AlfaQuery;
         for(int i=0; i < q.ClassAliasList.Count; i++)
          {
            string k = q.ClassAliasList.GetKey(i) as string;
            string v = q.ClassAliasList[k] as string;
            AlfaClass cls = this.dataTablePO.ModelSource.FindClassByName(v);
            if(cls == null)
             { continue; }

            //Creates all properties of the given class
            var excludeProp = ms.Solution.GetClassExcludedProperties(cls.Name);
            for(int j=0; j < cls.GlobalProperties.Count; j++)
             {
               AlfaProperty pr = cls.GlobalProperties[j];
               if(pr.IsReference() ) 
                { continue; }

               if(!pr.IsSortable && !pr.IsText()) 
                { continue; }

               if(excludeProp.Contains(pr.Name))
                { continue; }

               //Do not show column if it is already in the config
               var cdef = q.ShowProperties.FindByClassAliasAndName(k, pr.Name);
               if(cdef != null) 
                { continue; }

               // The alias becomes the prefix, but when the alias equals the class name the
               // translated class caption is used instead.
               string s = k + "." + ms.Context.GetPropertyCaption(cls, pr, true);
               if(k == cls.Name)
                {
                  s = Tr.TranslateMM (cls.Caption) + "." + ms.Context.GetPropertyCaption(cls, pr, true);
                }

               s = CleanInvalidXmlChars(s);

               tr = tb1.CreateControl("tr");
               // The "alias.Property" form is what CreateNewFields parses for query properties.
               tr.Attributes["col-index"] = k + "." + pr.Name;

               td = tr.CreateControl("td");
               td.ClassName = "dtConfigPropName1";
               td.Style["color"] = "gray";
             
               td.InnerText = s;
               td.Attributes["title"] = s;

               td = tr.CreateControl("td");
               td.Style["text-align"] = "center";
               GenericControl check = td.CreateControl("input");
               check.Attributes["type"] = "checkbox";
               check.ClassName = "dtConfigCheckbox";
               check.Attributes["field-type"] = "Row";

               td = tr.CreateControl("td");
               td.Style["text-align"] = "center";
               check = td.CreateControl("input");
               check.Attributes["type"] = "checkbox";
               check.ClassName = "dtConfigCheckbox";
               check.Attributes["type"] = "checkbox";
               check.Attributes["field-type"] = "Column";
 
               td = tr.CreateControl("td");
               td.Style["text-align"] = "center";
               check = td.CreateControl("input");
               check.Attributes["type"] = "checkbox";
               check.ClassName = "dtConfigCheckbox";
               check.Attributes["field-type"] = "Data";

               td = tr.CreateControl("td");
               td.Style["text-align"] = "center";
               GenericControl img = td.CreateControl("img");
               img.ClassName = "dtConfigArrow";
               img.Attributes["move"] = "up";
               img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_up");
               img.Attributes["title"] = Tr.Translate("Move field up");
               img.Style["visibility"] = "hidden";

               td = tr.CreateControl("td");
               td.Style["text-align"] = "center";
               img = td.CreateControl("img");
               img.ClassName = "dtConfigArrow";
               img.Attributes["move"] = "down";
               img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_down");
               img.Attributes["title"] = Tr.Translate("Move field down");
               img.Style["visibility"] = "hidden";
              }//End properties creation unit
          } //End class unit
        } //End AQL unit
          
       tr = tb.CreateControl("tr");
       td = tr.CreateControl("td");
       td.Attributes["colspan"] = "2";

       GenericControl div = td.CreateControl("div");
       div.ClassName = "dtFieldFooter";

       GenericControl tb4=div.CreateControl("table");
       tb4.ClassName = "dtTable";
       tb4.Style["width"] = "100%";

       tr = tb4.CreateControl("tr");
       td = tr.CreateControl("td");
       GenericControl btn = td.CreateControl("button");
       btn.ClassName = "edt_btn fcs";
       btn.Attributes["result"]  = "OK";
       btn.InnerText = Tr.Translate("OK");

       btn = td.CreateControl("button");
       btn.ClassName = "edt_btn fcs";
       btn.Attributes["result"]  = "Cancel";
       btn.InnerText = Tr.Translate("Cancel");
     }

     /// <summary>
     /// Adds one config row per non-dummy field of the chosen list, ticking the box for the list it
     /// belongs to. Any field type other than Column or Data reads the row field list.
     /// </summary>
     private void CreateConfigSection(GenericControl t, DTFieldType aFieldType)
     {
       List<DTField> fList = dataTable.DTDef.RowFields;
       if(aFieldType == DTFieldType.Column)
        { fList = dataTable.DTDef.ColFields; }
       else if( aFieldType == DTFieldType.Data)
        { fList = dataTable.DTDef.DataFields; }

       for (int i = 0; i < fList.Count; i++)
        {
          DTField f = fList[i];
          if (f.IsDummy) 
           { continue; }

          string s = GetFieldTranslatedCaption(f);
          s = CleanInvalidXmlChars(s);

          GenericControl tr = t.CreateControl("tr");
          // Fields with no data set column, such as query properties, use their column name as
          // col-index.
          int colIndex = dataTable.DataSet.GetColIndex(f.ColName);
          if(colIndex == -1)
           {
             tr.Attributes["col-index"] = f.ColName;
           }
          else
           {
             tr.Attributes["col-index"] = colIndex.ToString();
           }

          if(aFieldType == DTFieldType.Row)
           { tr.ClassName = "dtRowField"; }
          else if(aFieldType == DTFieldType.Column)
           { tr.ClassName = "dtColumnField"; }
          else if(aFieldType == DTFieldType.Data)
           { tr.ClassName = "dtDataField"; }
          else
           { tr.ClassName = "dtNoField"; }

          GenericControl td = tr.CreateControl("td");
          td.ClassName = "dtConfigPropName1";
          td.InnerText = s;
          td.Attributes["title"] = s;
          td = tr.CreateControl("td");

          td.Style["text-align"] = "center";
          GenericControl input = td.CreateControl("input");
          input.ClassName = "dtConfigCheckbox";
          input.Attributes["type"] = "checkbox";
          input.Attributes["field-type"] = "Row";
          if(aFieldType == DTFieldType.Row)
           { input.Attributes["checked"] = "checked"; }

          td = tr.CreateControl("td");
          td.Style["text-align"] = "center";
          input = td.CreateControl("input");
          input.ClassName = "dtConfigCheckbox";
          input.Attributes["type"] = "checkbox";
          input.Attributes["field-type"] = "Column";
          if(aFieldType == DTFieldType.Column )
           { input.Attributes["checked"] = "checked"; }

          td = tr.CreateControl("td");
          td.Style["text-align"] = "center";
          input = td.CreateControl("input");
          input.ClassName = "dtConfigCheckbox";
          input.Attributes["type"] = "checkbox";
          input.Attributes["field-type"] = "Data";
          if(aFieldType == DTFieldType.Data)
           { input.Attributes["checked"] = "checked"; }

          td = tr.CreateControl("td");
          td.Style["text-align"] = "center";
          GenericControl img = td.CreateControl("img");
          img.ClassName = "dtConfigArrow";
          img.Attributes["move"] = "up";
          img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_up");
          img.Attributes["title"] = Tr.Translate("Move field up");

          td = tr.CreateControl("td");
          td.Style["text-align"] = "center";
          img = td.CreateControl("img");
          img.ClassName = "dtConfigArrow";
          img.Attributes["move"] = "down";
          img.Attributes["src"] = GenerateSVGIconPath("DTC_arrow_down");
          img.Attributes["title"] = Tr.Translate("Move field down");
        }
     }

     /// <summary>
     /// Tells the client config form to show itself; the form was already built by
     /// CreateConfigForm.
     /// </summary>
     private void ShowConfigForm(PresentationEvent ev)
     {
       owner.AddScript(configFormId, "Show", false, null);
     }

     /// <summary>
     /// Replaces the row, column and data field lists with the ones posted from the config form.
     /// Each arrives as a comma-separated list of col-index values in display order. Then it
     /// persists the settings, and in report customization mode the report too.
     /// </summary>
     private void SaveConfig(PresentationEvent ev)
     {
       string rows =  (string)ev.EventPayload["Row"];
       string cols =  (string)ev.EventPayload["Column"];
       string data =  (string)ev.EventPayload["Data"];

       List<DTField> rFields = CreateNewFields(rows, this.dataTable.DTDef.RowFields, DTFieldType.Row);
       List<DTField> cFields = CreateNewFields(cols, this.dataTable.DTDef.ColFields, DTFieldType.Column);
       List<DTField> dFields = CreateNewFields(data, this.dataTable.DTDef.DataFields, DTFieldType.Data);

       this.dataTable.DTDef.RowFields = rFields;
       this.dataTable.DTDef.ColFields = cFields;
       this.dataTable.DTDef.DataFields = dFields;

       this.dataTablePO.SaveRunTimeSettings();

       if(owner.App.TestMode == AlfaViewTestMode.CustomizeReport)
        {
           this.SaveReportConfiguration();
        }
     }

     /// <summary>
     /// Builds a field list from col-index values; for example "2,alias.Name" gives data set column
     /// 2 and a query property. Numeric entries reuse the field from the same list, or move one
     /// from another list by changing its type, or create a new one captioned with the column's
     /// display name. Non-numeric entries become query property fields only when a query exists and
     /// the alias, class and property resolve. An empty list string gives an empty list.
     /// </summary>
     private List<DTField> CreateNewFields(string aColIndexesStr, List<DTField> dtFields, DTFieldType aFieldType)
     {
       List<DTField> newFields = new List<DTField>();

       if(string.IsNullOrEmpty(aColIndexesStr))
        { return newFields; }

       var colIndexes = new AlfaStrArray(aColIndexesStr, ',');
       for(int i=0; i < colIndexes.Count; i++)
        {
          if(IsStringInteger(colIndexes[i]))
            {
            var col = int.Parse(colIndexes[i]);
            string columnName = this.dataTable.DataSet.Columns[col];

            //Check field in the current config list
            DTField dtFld = DTField.FindFieldByName(dtFields, columnName);
            // A field already in this list keeps all its settings.
            if(dtFld == null)
                {
                    //Tries to find the field in the other point of the 
                    //configuration list and move it to the current point
                    DTField f = dataTable.DTDef.FindField(columnName);
                    // A field found in another list is moved here by changing its FieldType, which
                    // keeps its settings.
                    if(f != null)
                      {
                        dtFld = f;
                        dtFld.FieldType = aFieldType;
                      }  
                    else
                     {
                       dtFld = new DTField(columnName, aFieldType);
                       if(this.dataTable.DataSet.Info != null)
                        {
                          AlfaDataSetColInfo colInfo = this.dataTable.DataSet.Info.FindColumnByIndex(col);
                          if(colInfo != null)
                           { dtFld.Caption = colInfo.ShowName; }
                        }
                     }
                    newFields.Add(dtFld);
                  }
                else
                 {
                   newFields.Add(dtFld);
                 }
             }//End new field unit
            else if(this.dataTablePO.AlfaQuery != null)
             {
               // Only two-part "alias.Property" strings are accepted.
               var fArr = new AlfaStrArray(colIndexes[i], '.');
               if(fArr.Count == 2)
                {
                  DTField dtFld;
                  string k = fArr[0];
                  string prName = fArr[1];
                  string cName = this.dataTablePO.AlfaQuery.ClassAliasList[k] as string;
                  if(string.IsNullOrEmpty(cName)) 
                   { continue; }

                   AlfaClass cls = this.dataTablePO.ModelSource.FindClassByName(cName);
                   if(cls == null)
                    { continue; }

                  AlfaProperty pr = cls.GetProperty(prName);
                  if(pr == null)
                   { continue; }

                  dtFld = new DTField(colIndexes[i], aFieldType);
                  dtFld.FieldSubType = DTFieldSubType.AQLProperty;
                  dtFld.Caption = cls.Caption + "." + ms.Context.GetPropertyCaption(cls, pr, true);

                  newFields.Add(dtFld);
                }
             }
         } //End saves filter settings

       return newFields;
     }

     /// <summary>
     /// True when every character is a digit. An empty string also returns true.
     /// </summary>
     private bool IsStringInteger(string aStr)
     {
       for(int i=0; i < aStr.Length; i++)
        {
          if(!Char.IsDigit(aStr[i]))
           { return false; }
        }

       return true;
     }

     /// <summary>
     /// Stores the client's selection. A non-empty result sets the selected reference, the cell
     /// position and the scroll offsets, which must arrive as boxed doubles. An empty result clears
     /// the selection and cell position but keeps the scroll offsets. Settings are saved either
     /// way, and CreateContainer later writes the offsets into xscroll and yscroll.
     /// </summary>
     public static void CommitDTSelection(PresentationEvent ev)
     {
       AlfaPresentationDataTable dataTable = (AlfaPresentationDataTable) ev.Sender;
       if(dataTable == null)
        { return; }

       if(!String.IsNullOrEmpty(ev.Result))
        {
          AlfaReference r = new AlfaReference(ev.Result);
          dataTable.SetSelection(r);
          string cellPos = (string)ev.EventPayload["cell_pos"];
          dataTable.Settings.CellPos = cellPos;

          double  x =  (double)ev.EventPayload["xscroll"];
          double  y =  (double)ev.EventPayload["yscroll"];
          dataTable.Settings.ScrollX = x;
          dataTable.Settings.ScrollY = y;
        }
       else
        { 
          dataTable.SetSelection(AlfaReference.Empty);
          dataTable.Settings.CellPos = "";
        }
       dataTable.SaveRunTimeSettings();
     }

     /// <summary>
     /// Flips the sort order of one field: Ascending becomes Descending and anything else becomes
     /// Ascending. The DT_Sort handler then rebuilds the table and reloads the control.
     /// </summary>
     private void ExecuteSort(PresentationEvent ev)
     {
       string fieldType = (string)ev.EventPayload["field_type"];
       string field = (string)ev.EventPayload["field"];

       DTField f = null;
       switch(fieldType)
        {
           case "Column":
             f = DTField.FindFieldByGuid(dataTable.DTDef.ColFields, field);
             break;

           case "Data":
             f = DTField.FindFieldByGuid(dataTable.DTDef.DataFields, field);
             break;

           case "Row":
             f = DTField.FindFieldByGuid(dataTable.DTDef.RowFields, field);
             break;
       }
       if(f == null)
        { return; }
       
       if (f.SortOrder == SqlSortOrder.Ascending)
        { f.SortOrder = SqlSortOrder.Descending; }
       else
        { f.SortOrder = SqlSortOrder.Ascending; }

       if(owner.App.TestMode == AlfaViewTestMode.CustomizeReport)
        {
           this.SaveReportConfiguration();
        }

       this.dataTablePO.SaveRunTimeSettings();
     }
     
     /// <summary>
     /// Writes the current table definition into the owning report. Only the first control of type
     /// Presentation with subtype DataTable gets the new XML. The report is then stored in an
     /// in-memory transaction that commits only when PutIntoInstance succeeded. Changed is reset in
     /// every case. Nothing happens when the view is not owned by a report.
     /// </summary>
     private void SaveReportConfiguration()
     {
       var rep = this.dataTablePO.View.ViewDef.OwnerTag as AlfaReport;
       if(rep != null)
        {
          AlfaControlDefArray ctrls = rep.ViewDef.GetAllControls();
          for (int i=0;i < ctrls.Count; i++)
           {
             AlfaControlDef ctrlDef = ctrls[i];
             if(ctrlDef.Type == "Presentation" && ctrlDef.SubType == "DataTable")
               { 
                 string s =  dataTable.DTDef.GetXml();
                 ctrlDef.XmlDef = s;
                 break;
               }
           }
          rep.Changed = true;

          // bOk stays false if getting or filling the instance throws, so the finally block ends
          // the transaction without committing.
          ms.StartInMemoryTransaction(true);
          bool bOk = false;
          try
           {
             AlfaInstance inst = ms.GetInstanceForUpdate(rep.Reference);
             rep.PutIntoInstance(inst);
             bOk = true;
           }
          finally
           {
             rep.Changed = false;
             ms.EndInMemoryTransaction(bOk, false);
           }
        }
     }

     /// <summary>
     /// Translates a caption. A "Class.Property" caption with exactly one dot is translated part by
     /// part and joined again; any other caption is translated whole.
     /// </summary>
     private string GetFieldTranslatedCaption(DTField aField)
     {
       string s = aField.Caption;

       if(s.IndexOf('.') != -1)
        {
          var sa = new AlfaStrArray(s, '.');
          if(sa.Count == 2)
           {
             s = Tr.TranslateMM(sa[0]) + "." + Tr.TranslateMM(sa[1]);
           }
          else
           { s = Tr.TranslateMM(s); }
        }
       else
        { s = Tr.TranslateMM(s); }

      return s;
     }

     /// <summary>
     /// Transparent and empty colors both count as "no color", so color rules leave the style
     /// untouched.
     /// </summary>
     public static bool IsColorEmpty(Color aColor)
      {
        if(aColor == Color.Transparent || aColor == Color.Empty)
          {return true;}
        return false;
      }
    
      /// <summary>
      /// Marks a cell as a link and sets its tooltip. A link filter's legend text wins; otherwise
      /// the tooltip depends on the link's view type and is empty for other types. A make-reference
      /// filter uses the object view text. Without either filter the cell is unchanged.
      /// </summary>
      public static void CreateLinkCell(GenericControl td, AlfaDataSetCellInfo aCellInfo)
        {
         if (aCellInfo.LinkFilter != null || aCellInfo.MakeRefValueFilter != null)
           {
             td.AddClass("ds_cell_link");
             td.Attributes["col"] = aCellInfo.Col.ToString();

             string ttText = "";
             if(aCellInfo.LinkFilter != null)
              {
                if(!String.IsNullOrEmpty(aCellInfo.LinkFilter.LegendText))
                 {
                   ttText = Tr.TranslateMM(aCellInfo.LinkFilter.LegendText);
                 }
                else
                 {
                   switch(aCellInfo.LinkFilter.LinkType)
                     {
                       case AlfaViewType.ObjectView :
                         ttText = Tr.Translate("Single-click to navigate to object view...");
                         break;

                       case AlfaViewType.GraphicView :
                         ttText = Tr.Translate("Single-click to navigate to view...");
                         break;

                       case AlfaViewType.Report :
                         ttText = Tr.Translate("Single-click to navigate to report...");
                         break;

                       case AlfaViewType.Editor :
                         ttText = Tr.Translate("Single-click to show editor...");
                         break;

                       case AlfaViewType.Wizard :
                         ttText = Tr.Translate("Single-click to show wizard...");
                         break;
                     }
                  }
              }
             else if(aCellInfo.MakeRefValueFilter != null)
               ttText = Tr.Translate("Single-click to navigate to object view...");

             td.Attributes["title"] = ttText;
           }
         }


        /// <summary>
        /// Re-renders the whole control. A new container is inserted after the element with the
        /// container id, then the client scripts are registered again.
        /// </summary>
        private static void ReloadControl(ContentProvider cp, AlfaPresentationDataTable aPO)
         {
           DataTableControl dt= new DataTableControl(cp, aPO);
           GenericControl cont = dt.CreateContainer();
           cp.AddHTMLBlock(cont.ID, cont, LegacyHtmlInsertType.AfterEnd);
           dt.AddEmbededScripts();
         }

       /// <summary>
       /// Parses the itemsXml payload and returns all item elements in document order. A missing or
       /// empty payload gives an empty list, and malformed XML throws from LoadXml.
       /// </summary>
       private List<XmlNode> GetItemsFromXML(PresentationEvent ev)
        {
          string xml = (string)ev.EventPayload["itemsXml"];
          XmlNodeList nodes = null;
          if(!string.IsNullOrEmpty(xml))
           {
             XmlDocument doc = new XmlDocument();
             doc.LoadXml(xml);
             nodes = doc.GetElementsByTagName("item");
           }

          List<XmlNode> nds = new List<XmlNode>();
          if(nodes != null)
           {
             foreach(XmlNode n in nodes) 
              { nds.Add(n); }
           }

          return nds;
        }

       /// <summary>
       /// Falls back to a gallery small icon when no icon of the requested type exists. On fallback
       /// it updates the type, URL path, physical path and size. It reads the width and height
       /// while locking the shared Image instance, and uses 16x16 when the icon has no image. When
       /// the requested icon exists, or no small icon is found either, the info is left unchanged.
       /// </summary>
       private void AdjustIconType(DSIconInfo ico)
       {
         AlfaIcon alfaIco = ms.IconManager.GetIcon(ico.picName, ico.picType);

         if(alfaIco == null)        //User defined icon not found
          {
            alfaIco = ms.IconManager.GetIcon(ico.picName, AlfaIconType.Small);
            if(alfaIco != null)
             {
               ico.picType = AlfaIconType.Small;
               ico.picPath = AlfaRunTimeEnv.GetGalleryIconFullPath(ico.picName,ico.picType);
               ico.picPhysPath = AlfaRunTimeEnv.GetGalleryIconPhysPath(ico.picName,ico.picType);
               if(alfaIco != null )
                {
                  if(alfaIco.Image !=null) 
                   { lock(alfaIco.Image) 
                    {
                      ico.width = alfaIco.Image.Width;
                      ico.height = alfaIco.Image.Height;
                    }
                   }
                  else
                   {
                     ico.width = 16; //Fall-back if path is wrong
                     ico.height = 16;
                   }
                }
             }//end if(alfaIco != null)
          }
       } //end AdjustIconType
    }
