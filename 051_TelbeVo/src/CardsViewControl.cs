/*
 * Renders a cards view presentation object as server-side HTML controls plus client script: each
 * dataset row on the current page becomes a card of caption/value blocks, laid out either as a
 * vertical stack table or as fixed-width flowing cards. The constructor prepares the pager, row
 * IDs, toolbar buttons and inplace column filters, which it loads from or saves to the
 * sub-session. CreateContent then builds the optional filter/sort header panel, the cards and a
 * paging tool, and ends by emitting scoped CSS and the script that creates the client CardsView
 * object. PageChanged and HandleSortEvent rebuild the whole content and queue it as an inner-HTML
 * replacement of the control. The static ExecuteCommand and CommitSelection apply client requests
 * to the view and persist its run-time settings.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Linq;
using System.Web;

namespace TelbeVo
  {
  /// <summary>
  /// Pageable control for a cards view; the pager plumbing is reached through ControlPager and
  /// Pager, and paging requests come back through PageChanged.
  /// </summary>
  public class CardsViewControl : POControl, IPOPageableControl
    {
    #region Fields
    /// <summary>
    /// Same object the base class receives as its presentation object, kept here with its concrete
    /// type so cards-view members can be reached without casts.
    /// </summary>
    private AlfaPresentationCardsView poCardView = null;
    protected POControlPager controlPager = null;
    /// <summary>
    /// Starts false, so the paging tool built on a first render is hidden; PageChanged sets it to
    /// true, and later renders of this instance then show the tool unless the model uses ARIA.
    /// </summary>
    protected bool bPOTool = false;
    /// <summary>
    /// Set by CreateContent to the ID of the element that holds the layout, so PageChanged can ask
    /// the client to focus that element after it replaces the content.
    /// </summary>
    protected string containerDivId = "";
    /// <summary>
    /// Pixel height reserved for the filter/sort panel: CreateLayout shifts the cards container
    /// down by this amount only while the panel is shown.
    /// </summary>
    protected int filterSortPanelHeight = 30;

    #endregion
    public CardsViewControl(IContentProvider anOwner,AlfaPresentationCardsView anObject)
      : base(anOwner,anObject)
      {
      poCardView = anObject;
      // Page counts are recalculated before the pager wrapper is built, so the page start and end
      // indexes used later in the layout reflect the current dataset.
      poCardView.Pager.RecalculatePagesCount();
      controlPager = new POControlPager(this);
      varName = GetControlJsVarName(anObject);
      this.AddClass("jsobj");
      this.AddClass("po");
      this.AddClass("cardsview");
      // Row IDs must exist before rendering, because each card writes its row's RowID into the rid
      // attribute and the row-number span.
      poCardView.DataSet?.GenerateRowID();
      // The right-hand toolbar buttons are rebuilt from scratch on every construction; without
      // this clear, each new control for the same view would append another copy of the same
      // buttons.
      poCardView.ToolbarRightButtos.Clear();
      // The toggle and filter buttons are added only for a top-level view whose dataset carries
      // column info; included and secondary views get no right-hand buttons.
      if(poCardView.DataSet != null && poCardView.DataSet.Info != null && !anObject.IsIncludedView && !anObject.IsSecondaryView)
        {
        AlfaButton filterButton;
        filterButton = new AlfaButton();
        filterButton.Picture = "Application";
        // The button runs client script on the object named by varName, which AddEmbededScripts
        // creates later under the same variable name.
        filterButton.JavaScript = varName + ".OnToggleFilterSortPanel();";
        filterButton.Hint = Tr.Translate("Show/Hide sort/filter panel");
        // The button ID matches the toggleFLtBtnId that AddEmbededScripts passes to the client, so
        // the client can swap the button's show/hide icon.
        filterButton.Id = GetToogleFilterBtnId(poCardView);
        poCardView.ToolbarRightButtos.Add(filterButton);
        if(InplaceColumnFilterSet.CanHaveInplaceFilters(poCardView.DataSet))
          {
          // Filters persist in the sub-session across requests; when none are stored yet, an empty
          // set is created and saved so later reads find it, otherwise the stored set refreshes
          // its preselection from the view.
          InplaceColumnFilterSet inplaceFilters = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner,poCardView);
          if(inplaceFilters == null)
            {
            inplaceFilters = new InplaceColumnFilterSet();
            DatasetInplaceFilterControl.SaveFiltersToSubSession(owner,poCardView,inplaceFilters);
            }
          else
            DatasetInplaceFilterControl.UpdateFiltersPreselection(poCardView,inplaceFilters);
          // The stored filters are merged with the dataset and then applied to the view, so the
          // rows paged into cards are already filtered.
          InplaceColumnFilterSet.MergeInplaceFilters(poCardView.DataSet,inplaceFilters);
          poCardView.ApplyInplaceColumnFilters(inplaceFilters);
          // A second clear-all button is shown only while at least one filter actually applies; it
          // calls the shared client dataset filter handler with this presentation object's ID.
          if(inplaceFilters.HasApplicableFilters())
            {
            filterButton = new AlfaButton();
            filterButton.Picture = "FilterActive";
            filterButton.JavaScript = "DatasetFilter.prototype.OnClearAllColFilterClick('" +
              presObj.Id + "');";
            filterButton.Hint = Tr.Translate("Clear all filters");
            poCardView.ToolbarRightButtos.Add(filterButton);
            }
          }
        }
      }
    #region Properties
    public POControlPager ControlPager
      {
      get { return controlPager; }
      }
    public POPager Pager
      {
      get { return poCardView.Pager; }
      }
    #endregion
    #region Methods
    /// <summary>
    /// Builds the ID of the cards container, used both as the element ID and as the root of the CSS
    /// selectors; for a view with ID "p7" this gives "cont_p7".
    /// </summary>
    public static string GetContDivId(AlfaPresentationObject aPo)
      {
      return "cont_" + aPo.Id;
      }
    /// <summary>
    /// ID of the panel toggle button, shared by the constructor (element ID) and AddEmbededScripts
    /// (client setting).
    /// </summary>
    public static string GetToogleFilterBtnId(AlfaPresentationObject aPo)
      {
      return "flt_tggl_btn_" + aPo.Id;
      }
    /// <summary>
    /// Emits the per-view CSS and the client script; it does nothing when the view renders its
    /// no-data control instead of cards.
    /// </summary>
    protected void AddEmbededScripts()
      {
      if(!(poCardView.RenderNoData))
        {
        CssObject cssStyles = new CssObject();
        // The rules are scoped under the container ID, so several cards views on one page keep
        // their own widths; value blocks get the minimum width, and only blocks carrying _fvd also
        // get the maximum width.
        NameValueCollection props = cssStyles.AddSelector("#" + GetContDivId(poCardView) +
          " div[_cd] div[_ctrldiv]");
        props["min-width"] = poCardView.ReportDef.MinValueItemWidth.ToString(CultureInfo.InvariantCulture) + "px";
        props = cssStyles.AddSelector("#" + GetContDivId(poCardView) +
          " div[_cd] div[_ctrldiv][_fvd]");
        props["max-width"] = poCardView.ReportDef.MaxValueItemWidth.ToString(CultureInfo.InvariantCulture) + "px";

        // Only the flow layout gives each card a fixed pixel width; stack cards fill their table
        // cell.
        if(poCardView.ReportDef.ControlLayout == AlfaPresentationCardsView.LayoutType.Flow)
          {
          props = cssStyles.AddSelector("#" + GetContDivId(poCardView) +
            " div[_cd]");
          props["width"] = poCardView.ReportDef.CardWidth.ToString(CultureInfo.InvariantCulture) + "px";
          }


        // The CSS is registered as a content object keyed by the presentation object's ID plus a
        // suffix.
        string cssKey = PO.Id + "_card_view";
        ContentObject cssColObject = new ContentObject(cssKey,cssStyles);
        owner.ContentObjects.Add(cssColObject);
        // The thread culture is swapped for the invariant culture while the script is built and
        // restored in the finally block, even if building throws, so the rest of the request keeps
        // its own culture.
        curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
        try
          {
          Thread.CurrentThread.CurrentCulture = new CultureInfo("");

          StringBuilder builder = new StringBuilder();
          // Registration comes first and the rendered notification is posted through a 10 ms
          // timeout at the end, so the client is told about the object only after the rest of this
          // script has run.
          builder.AppendLine("alfapublicationservices.registerRenderingObject();");
          Newtonsoft.Json.Linq.JObject jSettings = new Newtonsoft.Json.Linq.JObject();
          jSettings.Add("varName",varName);
          jSettings.Add("mainDiv",this.ID);
          jSettings.Add("poID",poCardView.Id);
          jSettings.Add("exportEventName",poCardView.ClientEventOnExport);
          jSettings.Add("isInternalWebBrowser",poCardView.RenderForWebExport != 0);
          // The client object is built from a JSON settings object; isInternalWebBrowser is true
          // for any non-zero RenderForWebExport value.
          string varsScript = string.Format("{0} = new CardsView({1});",varName,JsonConvert.SerializeObject(jSettings));
          builder.AppendLine(varsScript);
          // The toggle button's ID and its two icon paths are assigned before SetupToggleFLtBtn is
          // called, because that call uses them.
          builder.AppendLine(controlPager.AddKeyboardPagingSupportScript());
          builder.AppendLine(varName + ".toggleFLtBtnId = \"" + GetToogleFilterBtnId(poCardView) + "\"");
          builder.AppendLine(varName + ".fLtBtnHideSrc = \"" + AlfaRunTimeEnv.GetGalleryIconFullPath("CV_HideHeader") + "\"");
          builder.AppendLine(varName + ".fLtBtnShowSrc = \"" + AlfaRunTimeEnv.GetGalleryIconFullPath("CV_ShowHeader") + "\"");
          builder.AppendLine(varName + ".SetupToggleFLtBtn()");
          builder.AppendLine("window.setTimeout(function() { alfapublicationservices.notifyObjectRendered(); },10);");
          string s = builder.ToString();
          owner.AddContentObject("",null,s);

          // save filter objects in FORM
          InplaceColumnFilterSet inplaceFilters = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner,poCardView);
          if(inplaceFilters != null)
            {
            // The loop walks indexes 0 to Count - 1; an empty set creates nothing.
            for(int i = 0;i != inplaceFilters.Count;i++)
              {
              InplaceColumnFilter filter = inplaceFilters[i];
              DatasetInplaceFilterControl.CreateClientFilterObject(owner,poCardView,filter,false);
              }
            }
          }
        finally
          {
          Thread.CurrentThread.CurrentCulture = curCulture;
          }
        }
      }

    /// <summary>
    /// Builds the whole control: base content, optional toolbars, the layout with cards, and a
    /// paging tool; script is added only when bInsertScript is true. Any dataset for which
    /// AlfaDataSet.IsNullOrEmpty holds yields only the container with no cards, tool or script.
    /// </summary>
    public override void CreateContent(bool bInsertScript)
      {
      base.CreateContent(bInsertScript);
      GenericControl container = this;
      if(PO.HasToolBar)
        {
        // With a toolbar the layout goes inside the container that CreateToolBars returns instead
        // of directly inside this control.
        container = CreateToolBars();
        }
      // if container has no id, auto generate one
      if(string.IsNullOrEmpty(container.ID))
        container.ID = presObj.Id + "_contdiv";

      containerDivId = container.ID;

      if(!AlfaDataSet.IsNullOrEmpty(poCardView.DataSet))
        {
        try
          {
          // The paging tool is needed only when printing is allowed or there is more than one
          // page; for example one page and no print rights means no tool at all.
          bool createToolbar = (poCardView.CanPrint || poCardView.Pager.PageCount > 1);

          // Keyboard navigation is turned on for the container in every view mode except Edit.
          if(viewMode != ObjectViewMode.Edit)
            ClientKeyNavHelper.EnableKeyNavigation(container,"",Tr.Translate("Cards View Presentation"));

          CreateLayout(container);

          // setup paging
          if(createToolbar)
            {
            POTool poTool = new POTool(owner,PO,this.ID);
            poTool.HasLegend = false;
            poTool.HasPrint = poCardView.CanPrint;
            poTool.HasZoom = false;
            controlPager.SetPOToolPages(poTool);
            poTool.CreateContent(true);
            // The tool is still added while hidden, on a first render or when ARIA is in use, so
            // its paging state stays in the page.
            if(!bPOTool || poCardView.ModelSource.UseAria)
              poTool.Style["display"] = "none";
            container.Controls.Add(poTool);
            }
          }
        finally
          {
          }
        // Runs after the cards are built, since the layout reads rows from the dataset.
        poCardView.ResetFilteredDs();

        // add js to page
        if(bInsertScript)
          AddEmbededScripts();
        }
      }
    /// <summary>
    /// Makes the container focusable and gives it the current tab index, which is then advanced,
    /// and either renders the panel and cards or the no-data control.
    /// </summary>
    public void CreateLayout(GenericControl aContainer)
      {
      aContainer.SetTabIndexAttribute(tabIndex); tabIndex++;
      aContainer.AddClass(FocusMarkerClass);
      aContainer.AddClass(FocusableClass);

      if(!(poCardView.RenderNoData))
        {
        this.CreateFilterSortPanel(aContainer);
        GenericControl contDiv = aContainer.CreateControl("div");
        // The container sits below the filter/sort panel when the panel is shown, for example 30px
        // down, and at 0px when it is hidden.
        contDiv.Style["top"] = ( poCardView.FilterSortPanelShown ? filterSortPanelHeight : 0 ).ToString(CultureInfo.InvariantCulture) + "px";
        contDiv.ID = GetContDivId(poCardView);
        contDiv.Attributes["_cnt"] = "";

        // Mobile browsers get explicit scrolling with touch momentum on the cards container.
        if(owner.IsMobileBrowser)
          {
          contDiv.Style["-webkit-overflow-scrolling"] = "touch";
          contDiv.Style["overflow"] = "scroll";
          }
        // A layout type other than Stack or Flow leaves the container empty.
        switch(poCardView.ReportDef.ControlLayout)
          {
          case (AlfaPresentationCardsView.LayoutType.Stack):
            this.CreateStackLayout(contDiv);
            break;
          case (AlfaPresentationCardsView.LayoutType.Flow):
            this.CreateFlowLayout(contDiv);
            break;
          default: break;
          }

        }
      else
        {
        this.CreateNoDataControl(aContainer);
        }
      }
    /// <summary>
    /// Builds the header panel with one cell per visible column that is sortable, has an inplace
    /// filter, or both. The panel is still created when hidden, with display none, so the client
    /// toggle can show it without a new request.
    /// </summary>
    private void CreateFilterSortPanel(GenericControl aParentControl)
      {
      if(CanHaveFilterSortPanel(poCardView.DataSet))
        {
        InplaceColumnFilterSet inplaceFilters = DatasetInplaceFilterControl.GetFiltersFromSubSession(owner,poCardView);
        GenericControl parentDiv = aParentControl.CreateControl("div");
        parentDiv.Attributes["_filter"] = "";
        if(!poCardView.FilterSortPanelShown)
          parentDiv.Style["display"] = "none";
        GenericControl table = parentDiv.CreateControl("table");
        GenericControl managementTr = table.CreateControl("tr");
        // Columns are walked in dataset info order; a visible column with neither sorting nor a
        // filter gets no cell.
        for(int i = 0; i < poCardView.DataSet.Info.Columns.Count; i++)
          {
          AlfaDataSetColInfo colInfo = poCardView.DataSet.Info.Columns[i];
          if(colInfo.IsVisible)
            {
            string colName = poCardView.DataSet.Columns[colInfo.ColIndex];
            // A column counts as sortable only if its name appears in the dataset's SortColumns
            // list.
            bool isSortable = (poCardView.DataSet.SortColumns.IndexOf(colName) != -1);
            InplaceColumnFilter inplaceFilter = (inplaceFilters == null ? null : inplaceFilters.GetByColIndex(colInfo.ColIndex));
            if(isSortable || inplaceFilter != null)
              {
              GenericControl colTd = managementTr.CreateControl("td");
              // The cell uses the same header cell ID scheme as the dataset grid, which lets
              // shared client filter code find cells by column index.
              colTd.ID = DataSetControl.GetColHeaderCellId(poCardView.Id,colInfo.ColIndex);

              GenericControl headerColSpan = colTd.CreateControl("span");
              headerColSpan.InnerText = colInfo.ShowName;
              if(isSortable)
                {
                headerColSpan.Attributes["_srt"] = "";
                // Clicking the caption calls the client OnSort with the column's dataset index.
                headerColSpan.Attributes["onclick"] = string.Format( "{0}.OnSort('{1}');",varName,colInfo.ColIndex);
                }
              // sorting
              if(poCardView.DataSet.CurrentSortColumn.Equals(colName))
                {
                GenericControl arrowImg = colTd.CreateControl("img");
                arrowImg.Style["margin-left"] = "6px";
                if(poCardView.DataSet.SortOrder == SqlSortOrder.Descending)
                  arrowImg.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("SortDown.gif");
                else
                  arrowImg.Attributes["src"] = AlfaRunTimeEnv.GetSystemIconFullPath("SortUp.gif");
                }
              if(inplaceFilter != null)
                {
                colTd.AddClass("ds_header_has_filter");
                GenericControl colFilterClear = null;
                // A clear icon appears only when the column's filter holds a value, and that same
                // state marks the filter button with _off.
                if(!inplaceFilter.IsEmpty)
                  {
                  colFilterClear = colTd.CreateControl("img");
                  colFilterClear.AddClass("ds_filter_clear");
                  colFilterClear.Style["margin-left"] = "6px";
                  colFilterClear.Attributes["colnum"] = colInfo.ColIndex.ToString(CultureInfo.InvariantCulture);
                  colFilterClear.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("FilterActive");
                  colFilterClear.Tooltip = Tr.Translate("Clear filter");
                  }
                // create column filter button
                GenericControl div = colTd.CreateControl("div");
                div.AddClass("ds_filter_sprite");
                if(!inplaceFilter.IsEmpty)
                  div.Attributes["_off"] = "";
                // Both the clear icon and the filter button carry the column index in colnum,
                // which is how client code maps a click back to the column.
                div.Attributes["colnum"] = colInfo.ColIndex.ToString(CultureInfo.InvariantCulture);
                colFilterClear = div.CreateControl("img");
                colFilterClear.Attributes["src"] = AlfaRunTimeEnv.GetGalleryIconFullPath("Filter");
                headerColSpan.AddClass("_dshf_as");
                }
              }
            }
          }
        }
      }
    /// <summary>
    /// Returns true when the dataset can take inplace filters; otherwise scans the visible columns
    /// and returns true at the first sortable one, and false if none is found.
    /// </summary>
    private bool CanHaveFilterSortPanel(AlfaDataSet ds)
      {
      bool result = InplaceColumnFilterSet.CanHaveInplaceFilters(poCardView.DataSet);
      if(!result)
        {
        // check if there are columns that allow sorting
        for(int i = 0; i < ds.Info.Columns.Count; i++)
          {
          AlfaDataSetColInfo colInfo = ds.Info.Columns[i];
          if(colInfo.IsVisible)
            {
            string colName = poCardView.DataSet.Columns[colInfo.ColIndex];
            bool isSortable = (poCardView.DataSet.SortColumns.IndexOf(colName) != -1);
            if(isSortable)
              {
              result = true;
              break;
              }
            }
          }
        }
      return result;
      }
    /// <summary>
    /// Adds one card per row of the current page; the start and end indexes are both inclusive, so
    /// indexes 10 to 19 give ten cards.
    /// </summary>
    private void CreateFlowLayout(GenericControl aParentControl)
      {
      aParentControl.Attributes["_fl"] = "";
      // Only the visible columns returned by GetVisibleEndColumns are turned into value blocks, in
      // that order.
      var cols = poCardView.DataSet.Info.GetVisibleEndColumns();
      for(int i = poCardView.Pager.CurrentPageStartIndex;i <= poCardView.Pager.CurrentPageEndIndex;i++)
        {
        this.CreateFlowCard(aParentControl,poCardView.DataSet[i],cols);
        }
      }

    /// <summary>
    /// Places each card of the current page in its own table row and cell, so the cards stack
    /// vertically; the bounds are inclusive as in the flow layout.
    /// </summary>
    private void CreateStackLayout(GenericControl aParentControl)
      {
      aParentControl.Attributes["_sl"] = "";
      GenericControl layoutTable = aParentControl.CreateControl("table");
      layoutTable.Attributes["_lt"] = "";
      var cols = poCardView.DataSet.Info.GetVisibleEndColumns();
      for(int i = poCardView.Pager.CurrentPageStartIndex;i <= poCardView.Pager.CurrentPageEndIndex;i++)
        {
        GenericControl layoutTr = layoutTable.CreateControl("tr");
        GenericControl layoutTd = layoutTr.CreateControl("td");
        this.CreateStackCard(layoutTd,poCardView.DataSet[i],cols);
        }
      }

    /// <summary>
    /// Builds one flow card: a value block per column, skipping undefined values unless
    /// ShowUndefinedValues is set, and a clear div after each column named in the line-break list.
    /// </summary>
    private void CreateFlowCard(GenericControl aParent,AlfaDataSetRow dsRow,AlfaDataSetColInfoArray cols)
      {
      GenericControl cardDiv = this.CreatekCardDiv(aParent,dsRow);
      List<string> captionlessColNames = this.GetCaptionlessColNames();
      List<string> addLineBreakColNames = this.GetColNamesFollowedByLineBreaks();
      // Starts true so the first column is treated as beginning a line. It is updated for every
      // column, including skipped ones, so a skipped line-break column still starts a new line.
      bool hadLineBreak = true;
      for(int i = 0;i < cols.Count;i++)
        {
        AlfaDataSetColInfo colInfo = cols[i];
        string colName = poCardView.DataSet.Columns[colInfo.ColIndex];
        string colCapt = colInfo.ShowName;
        AlfaValue dsVal = dsRow[colInfo.ColIndex];
        bool currAddLineBreak = addLineBreakColNames.Contains(colName);

        if(dsVal.Defined() || poCardView.ReportDef.ShowUndefinedValues)
          {
          AlfaDataSetCellInfo cellInfo = AlfaPresentationDataSet.GetWebCellInfo(poCardView.DataSet.Info,dsRow,
            colInfo);
          bool showCaption = !captionlessColNames.Contains(colName);
          GenericControl div = CreateValueControl(cardDiv,colInfo,cellInfo,showCaption ? colCapt : "",dsVal);
          // And binds tighter than or, so a block gets _fvd, and with it the maximum width, when
          // the previous column did not end a line, or when this column neither ends a line nor is
          // the last one. For example, with columns A, B and C and a break after B: A gets it (not
          // breaking, not last), B gets it (A did not end a line), and C does not (B ended a line
          // and C is last).
          if(!hadLineBreak || !currAddLineBreak && !(i == cols.Count - 1))
            {
            div.Attributes["_fvd"] = "";
            }
          }
        if(currAddLineBreak)
          {
          hadLineBreak = true;
          // The clear div forces the next value block onto a new line inside the card.
          cardDiv.Controls.Add(GenericControl.CreateClearDiv());
          }
        else
          hadLineBreak = false;
        }
      }

    /// <summary>
    /// Stack-layout counterpart of CreateFlowCard with the same value, caption, _fvd and line-break
    /// rules; only the surrounding table cell differs.
    /// </summary>
    private void CreateStackCard(GenericControl aParent,AlfaDataSetRow dsRow,AlfaDataSetColInfoArray cols)
      {
      GenericControl cardDiv = this.CreatekCardDiv(aParent,dsRow);
      List<string> captionlessColNames = this.GetCaptionlessColNames();
      List<string> addLineBreakColNames = this.GetColNamesFollowedByLineBreaks();
      bool hadLineBreak = true;
      for(int i = 0;i < cols.Count;i++)
        {
        AlfaDataSetColInfo colInfo = cols[i];
        string colName = poCardView.DataSet.Columns[colInfo.ColIndex];
        string colCapt = colInfo.ShowName;
        AlfaValue dsVal = dsRow[colInfo.ColIndex];
        bool currAddLineBreak = addLineBreakColNames.Contains(colName);

        if(dsVal.Defined() || poCardView.ReportDef.ShowUndefinedValues)
          {
          AlfaDataSetCellInfo cellInfo = AlfaPresentationDataSet.GetWebCellInfo(poCardView.DataSet.Info,dsRow,
            colInfo);
          bool showCaption = !captionlessColNames.Contains(colName);
          GenericControl div = CreateValueControl(cardDiv,colInfo,cellInfo,showCaption ? colCapt : "",dsVal);
          if(!hadLineBreak || !currAddLineBreak && !(i == cols.Count - 1))
            {
            div.Attributes["_fvd"] = "";
            }
          }
        if(currAddLineBreak)
          {
          hadLineBreak = true;
          cardDiv.Controls.Add(GenericControl.CreateClearDiv());
          }
        else
          hadLineBreak = false;
        }
      }

    /// <summary>
    /// Creates the card element with the row's selection state, row ID and reference as attributes,
    /// plus a row-number span that is always emitted and only marked with _hdn when row numbers are
    /// not shown.
    /// </summary>
    private GenericControl CreatekCardDiv(GenericControl aParent,AlfaDataSetRow dsRow)
      {
      GenericControl cardDiv = aParent.CreateControl("div");
      cardDiv.Attributes["_cd"] = "";
      // Exactly one of the two skin attributes is set, depending on whether the common container
      // skin applies.
      cardDiv.Attributes[poCardView.ReportDef.ApplyCommonContainerSkin ? "_ucs" : "_uds" ] = "";
      if(dsRow.IsSelected)
        cardDiv.Attributes["_sel"] = "true";
      string rowIdStr = dsRow.RowID.ToString(CultureInfo.InvariantCulture);
      cardDiv.Attributes["rid"] = rowIdStr;
      cardDiv.Attributes["alfaref"] = dsRow.Reference.ToString();

      GenericControl numSpan = cardDiv.CreateControl("span");
      numSpan.Attributes["_nsp"] = "";
      numSpan.InnerText = rowIdStr;
      if(!poCardView.ReportDef.ShowRowNumbers)
        numSpan.Attributes["_hdn"] = "";

      return cardDiv;
      }


    /// <summary>
    /// Builds a value block: a caption span, which is empty for captionless columns, a clear div,
    /// and the value div filled by CreateValue. The caption has invalid XML characters removed
    /// before it is written.
    /// </summary>
    private GenericControl CreateValueControl(GenericControl aParent,AlfaDataSetColInfo aColInfo,
      AlfaDataSetCellInfo aCellInfo,string ctrlCapt,AlfaValue aVal)
      {

      GenericControl valDiv = this.CreateValueControlDiv(aParent,aVal);
      GenericControl captSpan = valDiv.CreateControl("span");
      captSpan.Attributes["_cs"] = "";
      captSpan.InnerText = ctrlCapt.CleanInvalidXmlChars();
      valDiv.Controls.Add(GenericControl.CreateClearDiv());
      GenericControl dataDiv = this.CreateValueDiv(valDiv,aVal);
      CreateValue(dataDiv,aColInfo,aCellInfo,aVal);
      return valDiv;
      }

    #region Cancas View additions
    private GenericControl CreateValueControlDiv(GenericControl aParent,AlfaValue aVal)
      {
      GenericControl result = aParent.CreateControl("div");
      result.Attributes["_ctrldiv"] = "";
      return result;
      }
    private GenericControl CreateValueDiv(GenericControl aParent,AlfaValue aVal)
      {
      GenericControl result = aParent.CreateControl("div");
      result.Attributes["_vald"] = "";
      return result;
      }

    /// <summary>
    /// Fills the value div for one cell: cell colours first, then either a picture, a formatted
    /// string shown according to the column subtype, a checkbox, a reference link or plain text.
    /// Undefined values produce a single non-breaking space, so the block keeps its height.
    /// </summary>
    private void CreateValue(GenericControl aParentDiv,AlfaDataSetColInfo aColInfo,AlfaDataSetCellInfo aCellInfo,AlfaValue aVal)
      {
      AlfaDataSetColSubType subType = aCellInfo.SubType;
      try
        {
        // Background and text colours come from the cell info and are skipped when empty.
        if(!DataSetControlBase.IsColorEmpty(aCellInfo.BgColor))
          aParentDiv.Style["background-color"] = ColorTranslator.ToHtml(aCellInfo.BgColor);

        if(!DataSetControlBase.IsColorEmpty(aCellInfo.FgColor))
          aParentDiv.Style["color"] = ColorTranslator.ToHtml(aCellInfo.FgColor);

        string pictureString = "";
        if(aVal.Defined())
          {
          if(IsPicture(aColInfo))
            {
            RenderPicture(aParentDiv,aColInfo,aVal);
            }
          else
            {
            switch(aVal.Type)
              {
              case AlfaValueType.Real:
                // A non-empty custom format is tried first; if it throws, the exception is caught
                // and the value stays an empty string. Without a format, N2 is used, so 1234.5
                // becomes 1,234.50 under an English thread culture.
                if(aCellInfo.ValueFormat != "")
                  {
                  try
                    {
                    pictureString = ((AlfaRealValue)aVal).Datum.ToString(aCellInfo.ValueFormat);
                    }
                  catch
                    {
                    }
                  }
                else
                  {
                  pictureString = ((AlfaRealValue)aVal).Datum.ToString("N2");
                  }
                break;
              case AlfaValueType.Date:
              case AlfaValueType.DateTime:
              case AlfaValueType.MonthYear:
                // Dates use the custom format when one is set, with the same caught failure
                // leaving an empty string; otherwise the text depends on which of the three date
                // types the value has.
                if(!string.IsNullOrEmpty(aCellInfo.ValueFormat))
                  {
                  DateTime dateValue = ((AlfaDateTimeValue)aVal).Datum;
                  try
                    {
                    pictureString = dateValue.ToString(aCellInfo.ValueFormat);
                    }
                  catch
                    {
                    }
                  }
                else
                  {
                  if(aVal.Type == AlfaValueType.Date)
                    pictureString = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString();
                  if(aVal.Type == AlfaValueType.DateTime)
                    pictureString = ((AlfaDateTimeValue)aVal).Datum.ToShortDateString() + " " + ((AlfaDateTimeValue)aVal).Datum.ToLongTimeString();
                  if(aVal.Type == AlfaValueType.MonthYear)
                    pictureString = ((AlfaDateTimeValue)aVal).Datum.ToShortTimeString();
                  }
                break;
              case AlfaValueType.Enum:
                pictureString = aVal.ToTranslatedString();
                break;
              case AlfaValueType.String:
                pictureString = aVal.ToString();
                break;
              default:
                pictureString = aVal.ToTranslatedString();
                break;
              }
            // Invalid XML characters are removed once here, so every subtype branch below writes
            // cleaned text.
            pictureString = pictureString.CleanInvalidXmlChars();
            bool writeValue = false;
            // The icon and colour subtypes render the value themselves and set writeValue; any
            // other subtype falls through to the generic rendering below.
            switch(subType)
              {
              case AlfaDataSetColSubType.Icon:
                {
                // Earlier children of the div are cleared. If no icon is found for the value, the
                // plain text is shown instead.
                aParentDiv.Controls.Clear();
                DSIconInfo icon = AlfaDataSet.GetIconName(owner.App.ModelSource,aCellInfo,pictureString);
                if(icon == null || string.IsNullOrEmpty(icon.picName))
                  {
                  aParentDiv.InnerText = pictureString;
                  }
                else
                  {
                  // The icon height is capped only by a positive restriction and the width is
                  // never scaled; with a restriction of 16 an icon 24 high is drawn 16 high, and
                  // with a restriction of 0 it keeps 24.
                  int iconHeight = (aCellInfo.HeightRestriction > 0 && icon.height > aCellInfo.HeightRestriction ? aCellInfo.HeightRestriction : icon.height);
                  aParentDiv.AddClass("ds_icon");
                  string horAlignStr = "center";

                  // Left and right alignment go through the page direction helper, so
                  // right-to-left pages get mirrored values; alignments other than the three
                  // listed keep center.
                  switch(aCellInfo.Alignment)
                    {
                    case HorizontalAlignment.Left:
                      horAlignStr = PageDirectionSupport.LeftStyleProperty(aParentDiv.Owner);
                      break;
                    case HorizontalAlignment.Center:
                      horAlignStr = "center";
                      break;
                    case HorizontalAlignment.Right:
                      horAlignStr = PageDirectionSupport.RightStyleProperty(aParentDiv.Owner);
                      break;
                    }
                  aParentDiv.Style["text-align"] = horAlignStr + " !important";

                  GenericControl iconImg = aParentDiv.CreateControl("img");
                  iconImg.ClassName = "ds_img";
                  iconImg.Attributes["src"] = icon.picPath;
                  iconImg.Style["width"] = icon.width.ToString() + "px";
                  iconImg.Style["height"] = iconHeight.ToString() + "px";
                  if(icon.altText != "")
                    iconImg.Attributes["alt"] = icon.altText;
                  }
                writeValue = true;
                }
                break;
              // Icon first, then the text in a span placed to its right; the text span is omitted
              // when the formatted value is empty.
              case AlfaDataSetColSubType.IconText:
                {
                aParentDiv.Controls.Clear();
                DSIconInfo icon = AlfaDataSet.GetIconName(owner.App.ModelSource,aCellInfo,pictureString);
                if(icon == null || string.IsNullOrEmpty(icon.picName))
                  {
                  aParentDiv.InnerText = pictureString;
                  }
                else
                  {
                  aParentDiv.AddClass("ds_icon");
                  int iconHeight = (aCellInfo.HeightRestriction > 0 && icon.height > aCellInfo.HeightRestriction ? aCellInfo.HeightRestriction : icon.height);
                  GenericControl iconImg = aParentDiv.CreateControl("img");
                  iconImg.ClassName = "ds_img";
                  iconImg.Attributes["src"] = icon.picPath;
                  iconImg.Style["width"] = icon.width.ToString() + "px";
                  iconImg.Style["height"] = iconHeight.ToString() + "px";
                  if(icon.altText != "")
                    iconImg.Attributes["alt"] = icon.altText;
                  if(!string.IsNullOrEmpty(pictureString))
                    {
                    GenericControl textDiv = aParentDiv.CreateControl("span");
                    textDiv.ClassName = "ds_img_txt_r";
                    textDiv.InnerText = pictureString;
                    }
                  }
                writeValue = true;
                }
                break;
              // Same as IconText but the text span comes before the icon.
              case AlfaDataSetColSubType.TextIcon:
                {
                aParentDiv.Controls.Clear();
                DSIconInfo icon = AlfaDataSet.GetIconName(owner.App.ModelSource,aCellInfo,pictureString);
                if(icon == null || string.IsNullOrEmpty(icon.picName))
                  {
                  aParentDiv.InnerText = pictureString;
                  }
                else
                  {
                  aParentDiv.AddClass("ds_icon");
                  if(!string.IsNullOrEmpty(pictureString))
                    {
                    GenericControl textDiv = aParentDiv.CreateControl("span");
                    textDiv.ClassName = "ds_img_txt_l";
                    textDiv.InnerText = pictureString;
                    }
                  int iconHeight = (aCellInfo.HeightRestriction > 0 && icon.height > aCellInfo.HeightRestriction ? aCellInfo.HeightRestriction : icon.height);
                  GenericControl iconImg = aParentDiv.CreateControl("img");
                  iconImg.ClassName = "ds_img";
                  iconImg.Attributes["src"] = icon.picPath;
                  iconImg.Style["width"] = icon.width.ToString() + "px";
                  iconImg.Style["height"] = iconHeight.ToString() + "px";
                  if(icon.altText != "")
                    iconImg.Attributes["alt"] = icon.altText;
                  }
                writeValue = true;
                }
                break;
              case AlfaDataSetColSubType.Color:
                // A string that FromHtml cannot parse is caught and leaves the colour empty, in
                // which case no background is set and the div stays empty.
                Color color = Color.Empty;
                try
                  {
                  color = ColorTranslator.FromHtml(pictureString);
                  }
                catch { }
                if(color != Color.Empty)
                  aParentDiv.Style["background-color"] = pictureString;
                writeValue = true;
                break;
              }
            if(!writeValue)
              {
              // A Boolean with no subtype renders a checkbox span only when true; false renders
              // nothing, and a Boolean with any other subtype also stays empty.
              if(aVal.Type == AlfaValueType.Boolean)
                {
                bool boolValue = ((AlfaBoolValue)aVal).Datum;
                if(subType == AlfaDataSetColSubType.None)
                  {
                  if(boolValue)
                    {
                    GenericControl cbx = aParentDiv.CreateControl("span");
                    cbx.AddClass("ds_picwrap");
                    cbx.AddClass("ds_chbx");
                    }
                  }
                }
              else if(aVal.IsReference() || aCellInfo.MakeRefValueFilter != null)
                {
                string refString = aVal.IsReference() ? aVal.ToString() : aCellInfo.Reference.ToString();
                GenericControl link = aParentDiv.CreateControl("a");
                link.ClassName = "ref_link";
                link.Style["color"] = ColorTranslator.ToHtml(owner.GuiScheme.LinkForeColor);
                link.Attributes["alfaref"] = refString;
                string refImage = "";
                // A non-reference value's own text becomes the link text; for references, or when
                // that text is empty, the model's reference image is used, falling back to the
                // reference string itself.
                if(!aVal.IsReference())
                  refImage = aVal.ToString();
                if(string.IsNullOrEmpty(refImage))
                  {
                  // look for reference image
                  AlfaReference r = aVal.IsReference() ? (AlfaReference)aVal.Datum : new AlfaReference(refString);
                  AlfaRefImage alfaRefIm = owner.App.ModelSource.GetRefImage(r);
                  refImage = !string.IsNullOrEmpty(alfaRefIm.Image) ? alfaRefIm.Image.CleanInvalidXmlChars() : refString;
                  }
                link.InnerText = refImage;
                }
              else
                {
                // An empty formatted string becomes a non-breaking space so the block is not
                // collapsed.
                if(string.IsNullOrEmpty(pictureString))
                  {
                  aParentDiv.InnerHtml="&nbsp;";
                  }
                else
                  {
                  GenericControl valueSpan;
                  valueSpan = aParentDiv;
                  // linkFilter
                  if(aCellInfo.LinkFilter != null)
                    {
                    GenericControl linkSpan = aParentDiv.CreateControl("span");
                    valueSpan = linkSpan;
                    DataSetControl.CreateLinkCell(linkSpan,aCellInfo);
                    }
                  valueSpan.InnerText = pictureString;
                  }
                }
              }
            }
          }
        else
          {
          aParentDiv.InnerHtml="&nbsp;";
          }
        }
      finally
        {
        }
      }


    /// <summary>
    /// A column is drawn as a picture exactly when the report definition has a picture definition
    /// for its dataset column name.
    /// </summary>
    private bool IsPicture(AlfaDataSetColInfo aColInfo)
      {
      CardsViewReportDef.CardViewPictureDef picDef = poCardView.ReportDef.GetPictureDefByColName(poCardView.DataSet.Columns[aColInfo.ColIndex]);
      return picDef != null;
      }
    /// <summary>
    /// Writes the picture to a temporary file and adds an img pointing at it, at the height from
    /// the picture definition. Nothing is added when no image is produced or the returned file name
    /// is empty.
    /// </summary>
    private void RenderPicture(GenericControl aParentDiv,AlfaDataSetColInfo aColInfo,AlfaValue aVal)
      {
      CardsViewReportDef.CardViewPictureDef picDef = poCardView.ReportDef.GetPictureDefByColName(poCardView.DataSet.Columns[aColInfo.ColIndex]);
      PictureFactory pf = new PictureFactory(owner.App.ModelSource,0);
      AlfaImage im = pf.GetPictureAsAlfaImage(aVal);
      if(im != null)
        {
        List<string> fileNames = PictureFactory.WriteTmpFile(im);

        // picFileName contains the name of the new file
        string picFileName = fileNames[0];
        if(picFileName != "")
          {
          // picRelFilePath only used to get the url for accessing the file in the client view
          String picRelFilePath = AlfaRunTimeEnv.GetTmpRelFilePath(picFileName);

          // picFileBaseName contains the name of the new file without path
          String picFileBaseName = fileNames[1];

          // The base name is recorded on the view in TmpFiles.
          poCardView.TmpFiles.Add(picFileBaseName);

          GenericControl img = aParentDiv.CreateControl("img");
          img.Attributes["src"] = picRelFilePath;
          img.Style["height"] = picDef.Height.ToString(CultureInfo.InvariantCulture)+"px";
          }
        }
      }

    /// <summary>
    /// Splits the comma-separated setting without trimming, so "A, B" gives "A" and " B"; an empty
    /// setting yields a list holding one empty string.
    /// </summary>
    public List<string> GetCaptionlessColNames()
      {
      string[] colNames = poCardView.ReportDef.CaptionlessColumns.Split(new char[] { ',' });
      List<string> result = new List<string>(colNames);
      return result;
      }
    /// <summary>
    /// Same splitting rules as GetCaptionlessColNames, applied to the columns that end a line
    /// inside a card.
    /// </summary>
    public List<string> GetColNamesFollowedByLineBreaks()
      {
      string[] colNames = poCardView.ReportDef.ColsFollowedByNewLines.Split(new char[] { ',' });
      List<string> result = new List<string>(colNames);
      return result;
      }

    /// <summary>
    /// Handles a paging request: clears the selection, saves settings, marks the paging tool as
    /// visible and rebuilds the content, then queues it as the control's new inner HTML followed by
    /// a script focusing the container.
    /// </summary>
    public void PageChanged(PresentationEvent ev)
      {
      poCardView.ClearSelect();
      poCardView.SaveRunTimeSettings();
      bPOTool = true;
      string tabIndex = ev.XmlAttributes["starttabindex"];
      int index = 1;
      // The tab index is taken from the event only when it parses as an integer; otherwise
      // TabIndex stays as it was.
      if(Int32.TryParse(tabIndex,out index))
        this.TabIndex = index;
      this.CreateContent(true);
      ContentObject co = Owner.AddContentObject(this.ID,this,"",HtmlInsertType.InnerHtml);
      co.HtmlSourceType = HtmlSourceType.InnerHtml;
      co.DisposeRoot = true;
      // Must run after CreateContent, which sets containerDivId.
      Owner.AddContentObject("",null,string.Format("ViewUtil.SetFocusControlById(\"{0}\");",containerDivId));
      }

    /// <summary>
    /// Only a previous-page action returns a script, which adjusts the client scroll position;
    /// every other event type gets an empty string.
    /// </summary>
    public string GetAfterPageChangedScript(PresentationEvent ev,bool bPageChanged)
      {
      string script = "";
      if((int)ev.Type == (int)PresentationEventType.SystemAction_PagePrevious)
        script = varName + ".AjustScrollAfterPageUp()";
      return script;
      }

    /// <summary>
    /// Lets the view apply the sort and then re-renders as PageChanged does, without focusing. Any
    /// exception from sorting or rendering is caught, and then no replacement content is queued.
    /// </summary>
    public void HandleSortEvent(PresentationEvent ev)
      {
      try
        {
        poCardView.HandleSortEvent(ev);
        CreateContent(true);
        ContentObject co = Owner.AddContentObject(this.ID,this,"",HtmlInsertType.InnerHtml);
        co.HtmlSourceType = HtmlSourceType.InnerHtml;
        co.DisposeRoot = true;
        }
      catch
        {
        }
      }
    #endregion
    #endregion
    /// <summary>
    /// Applies a client command to the sending cards view. The command name is parsed
    /// case-insensitively, and an unknown name throws from Enum.Parse before anything changes.
    /// </summary>
    public static void ExecuteCommand(IContentProvider cp, PresentationEvent ev)
      {
      AlfaPresentationCardsView aCardView = (AlfaPresentationCardsView)ev.Sender;
      AlfaPresentationCardsView.Command command = (AlfaPresentationCardsView.Command)Enum.Parse(typeof(AlfaPresentationCardsView.Command),ev.XmlAttributes["cmd"],true);
      switch(command)
        {
        case AlfaPresentationCardsView.Command.ToggleColumnsPanel:
          // The event result must parse as a Boolean, such as "true" or "False", and it sets
          // whether the filter/sort panel is shown.
          aCardView.FilterSortPanelShown = Boolean.Parse(ev.Result);
          break;
        default: break;
        }
      // Settings are saved for every parsed command, including ones the switch ignores.
      aCardView.SaveRunTimeSettings();
      }

    /// <summary>
    /// Replaces the dataset's selection with the indexes sent by the client, refreshes the toolbar
    /// state when there is a toolbar, and saves the settings.
    /// </summary>
    public static void CommitSelection(IContentProvider cp,PresentationEvent ev)
      {
      // set datasets selection
      AlfaPresentationCardsView aCardView = (AlfaPresentationCardsView)ev.Sender;
      aCardView.DataSet.ClearSelect();
      // The previous selection is cleared first, so the selection afterwards is exactly the list
      // in the event result.
      aCardView.DataSet.SelectedIndexes = new AlfaIntArray(ev.Result);

      // update toolbar
      if(aCardView.HasToolBar)
        {
        // The toolbar enabler script is queued so toolbar buttons reflect the new selection.
        string updateToolbarJs = POToolBar.GetEnablerScript(cp,aCardView);
        cp.AddContentObject("",null,updateToolbarJs);
        }

      // Save POcontrol RunTimeSettings
      aCardView.SaveRunTimeSettings();
      }

    }
  }
