/*
 * Builds the server-side markup for an editor of object lifecycle phases, and converts those
 * phases to and from an XML string. The constructor takes an ObjectPhaseContainer from the
 * control's UserData. CreateContent then builds a fixed-width left list of phases and a right pane
 * that holds a year scale, draggable phase bars and date and duration inputs. It also embeds the
 * phase data as XML and, when asked, a script that creates the client object named by JsVarName.
 * GetDataXml and SetDataFromXml form a static pair that both switch the thread culture to en-GB,
 * so dates are written and read in the same day-first short format.
 */
using System;
using System.Text;
using System.Xml;

namespace TelbeVo
{
  /// <summary>
  /// The view control behind the lifecycle editor; every rendering helper reads the content field
  /// and advances the inherited tabIndex counter, so controls get tab indexes in the order they are
  /// created.
  /// </summary>
  public class LifecycleEditor : ViewControl
  {
    
    /// <summary>
    /// The LifecycleEditor
    /// </summary>
    public LifecycleEditor(IContentProvider anOwner, PrideRen.AlfaControl aControl) :
      base(anOwner, aControl, "div")
    {
      // Kept so the embedded script can pass the control's Id to the client constructor alongside
      // this element's ID.
      alfaControl = aControl;
      
      // Only a UserData of type ObjectPhaseContainer is accepted; any other value leaves content
      // null, and CreateContent then renders nothing beyond the base content.
      if( aControl.UserData is AlfaCore.ObjectPhaseContainer )
        content = (AlfaCore.ObjectPhaseContainer)aControl.UserData;

      AddClass("viewctrl");
      AddClass("lceditor");
    }

    /// <summary>
    /// The phases being edited; null means nothing to edit.
    /// </summary>
    private AlfaCore.ObjectPhaseContainer content = null;

    /// <summary>
    /// Retrieve control javascript object variable name
    /// </summary>
    public string JsVarName {
      get {
        // All event handler attributes and the embedded script refer to this one global script
        // variable, so two editors on a page need different IDs to avoid overwriting each other;
        // for an ID "lc1" the name is "_lcedt_lc1".
        return "_lcedt_" + this.ID;
      }
    }

    // create control content including all subcontrols for the case when rendering is required on server side
    // as opposed to client side scripted rendering
    /// <summary>
    /// Render the control content
    /// </summary>
    public override void CreateContent(bool bInsertScript)
    {
      // The base content is created even when content is null, so the outer element still renders.
      base.CreateContent(bInsertScript);

      // Every helper below dereferences content, so they run only inside this check.
      if( content != null ) {

        // left panel
        GenericControl leftPanel = CreateControl("div");
        FillLeftPanel(leftPanel);

        // right panel
        GenericControl rightPanel = CreateControl("div");
        FillRightPanel(rightPanel);
        
        // put panels into docking
        DockedControlsArry docking = new DockedControlsArry(owner);
        // The left panel is docked with a fixed width of 177, and the right panel takes the
        // remaining space.
        docking.AddDockedControl(leftPanel, VSPanelDocking.Left, 177, "");
        docking.AddFillControl(rightPanel, false, false);
        DockingSupport.DockControls(this, docking);

        // get xml data from content to pass into control parameters
        GenericControl scriptCtrl = CreateControl("script");
        // The XML text goes inside this element as a literal child, so the phase data travels with
        // the markup and the client has the same data that the server-side HTML shows.
        scriptCtrl.Attributes["language"] = "application/xml";
        scriptCtrl.Controls.Add(new PrideRen.Html.LiteralControl(GetDataXml(content)));

        // embeded scripting
        AddClass("jsobj");
        // The var_name attribute links the DOM element to the script object that AddEmbededScripts
        // creates under the same name.
        Attributes["var_name"] = JsVarName;
        // When bInsertScript is false the markup is complete, but no client object is created or
        // initialized here.
        if( bInsertScript )
          AddEmbededScripts();
      }
    }

    /// <summary>
    /// Builds one script string that creates the client editor, assigns its settings and then calls
    /// Init.
    /// </summary>
    private void AddEmbededScripts()
    {
      // Init is the last statement, so every property is already set when it runs. The scale
      // bounds use invariant culture, so the numbers are written with plain digits. In
      // right-to-left layouts the left and right arrow images are swapped, so the arrow on the
      // left side shows a right-pointing icon. The validation messages are translated on the
      // server before they go into the script.
      string scripts =
        Environment.NewLine + JsVarName + " = new LCEditor(\"" + JsVarName + "\", \"" + this.ID + "\", \"" + alfaControl.Id + "\");" +
        Environment.NewLine +
        JsVarName + ".scaleStart = " + content.ViewPortStart.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" +
        Environment.NewLine +
        JsVarName + ".scaleEnd = " + content.ViewPortEnd.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";" +
        Environment.NewLine +
        JsVarName + ".leftArrowSrc = '" + (owner.IsRTL ? AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("rightScrollArrow.gif") : AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("leftScrollArrow.gif")) + "'" +
        Environment.NewLine +
        JsVarName + ".leftArrowDownSrc = '" + (owner.IsRTL ? AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("rightScrollArrowDown.gif") : AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("leftScrollArrowDown.gif")) + "'" +
        Environment.NewLine +
        JsVarName + ".rightArrowSrc = '" + (owner.IsRTL ? AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("leftScrollArrow.gif") : AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("rightScrollArrow.gif")) + "'" +
        Environment.NewLine +
        JsVarName + ".rightArrowDownSrc = '" + (owner.IsRTL ? AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("leftScrollArrowDown.gif") : AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("rightScrollArrowDown.gif")) + "'" +
        Environment.NewLine +
        JsVarName + ".invStart = \"" + AlfaCore.Tr.Translate("Invalid start date.") + "\";" +
        Environment.NewLine +
        JsVarName + ".invEnd = \"" + AlfaCore.Tr.Translate("Invalid end date.") + "\";" +
        Environment.NewLine +
        JsVarName + ".invInput = \"" + AlfaCore.Tr.Translate("Invalid input.") + "\";" +
        Environment.NewLine +
        JsVarName + ".negInputY = \"" + AlfaCore.Tr.Translate("Number of years cannot be negative.") + "\";" +
        Environment.NewLine +
        JsVarName + ".negInputM = \"" + AlfaCore.Tr.Translate("Number of months cannot be negative.") + "\";" +
        Environment.NewLine +
        JsVarName + ".negInputD = \"" + AlfaCore.Tr.Translate("Number of days cannot be negative.") + "\";" +
        Environment.NewLine +
        JsVarName + ".Init();" + Environment.NewLine;

      // define initialization array or append to existing
      owner.AddContentObject("", null, scripts);
    }

    /// <summary>
    /// Adds one caption-and-bar entry per phase, in content.Phases order, passing its list index as
    /// the position.
    /// </summary>
    private void FillLeftPanel(GenericControl aParent)
    {
      // create small group points
      for( int i=0; i<content.Phases.Count; i++ ) {
        AlfaCore.ObjectPhase phase = content.Phases[i];
        AddPhaseEntry(aParent, phase, i);
      }
      // The active period always comes last in the list and uses position -1, which is the same
      // marker FillScalesPane passes for its bar.
      if( content.ActivePhase != null )
        AddPhaseEntry(aParent, null, -1);
    }

    /// <summary>
    /// A phase of null stands for the active period. That entry gets the translated "Active Period"
    /// caption and a plain bar, but no checkbox.
    /// </summary>
    private void AddPhaseEntry(GenericControl aParent, AlfaCore.ObjectPhase phase, int phasePos)
    {
      GenericControl phaseNameCpt = aParent.CreateControl("div");
      phaseNameCpt.AddClass("lce_ph_cpt");
      // Regular phases show NameTr, the same value GetDataXml writes as the name attribute.
      phaseNameCpt.InnerText = phase == null ? AlfaCore.Tr.Translate("Active Period") : phase.NameTr;

      // second column cell
      GenericControl phaseCheckCell = aParent.CreateControl("div");
      phaseCheckCell.AddClass("lce_ph_cont");
      // Passing true makes the bar carry the phase hint as a tooltip, which only list entries get.
      CreatePhaseBar(phaseCheckCell, phase, true);
      // and its contents
      if( phase != null ) {
        GenericControl check = phaseCheckCell.CreateControl("input");
        check.Attributes["type"] = "checkbox";
        // The pos attribute and the "chk_" ID both carry the phase's index in content.Phases, so
        // index 2 yields pos "2" and ID "chk_2".
        check.Attributes["pos"] = phasePos.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Each checkbox takes the next tab index and advances the shared counter.
        check.SetTabIndexAttribute(tabIndex++);
        check.AddClass(FocusMarkerClass);
        check.ID = "chk_" + phasePos.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // The initial checked state mirrors IsActive, the same flag serialized as the active
        // attribute.
        if( phase.IsActive )
          check.Attributes["checked"] = "checked";
      }

      AddClearDiv(aParent);
    }

    /// <summary>
    /// Creates one bar div that both the left list and the scales pane use. A real phase gets its
    /// color as an inline background, so a color built from RGB 255, 0, 0 becomes "#FF0000". A null
    /// phase gets the lce_actv class and a single empty child div instead.
    /// </summary>
    public GenericControl CreatePhaseBar(GenericControl aParent, AlfaCore.ObjectPhase phase, bool bForListEntry)
    {
      GenericControl phaseBar = aParent.CreateControl("div");
      phaseBar.AddClass("lce_phbar");

      if( phase != null ) {
        // ColorTranslator.ToHtml may return a color name instead of a hex code for named colors,
        // which CSS also accepts.
        phaseBar.Style["background-color"] = System.Drawing.ColorTranslator.ToHtml(phase.Color);
        if( bForListEntry )
          phaseBar.Attributes["title"] = AlfaCore.Tr.TranslateMM(phase.Hint);
      }
      else {
        // The active period has no color of its own, so its look comes from the class and the
        // child div.
        phaseBar.AddClass("lce_actv");

        // create only child for background
        GenericControl activeDiv = phaseBar.CreateControl("div");
      }

      return phaseBar;
    }

    /// <summary>
    /// Lays out the right pane top to bottom: caption, scales, the keep-duration row, the current
    /// phase row, the input controls and an empty error field.
    /// </summary>
    private void FillRightPanel(GenericControl aParent)
    {
      GenericControl titleDiv = aParent.CreateControl("div");
      titleDiv.AddClass("lce_capt");
      titleDiv.InnerText = content.Caption;

      GenericControl scalesDiv = aParent.CreateControl("div");
      scalesDiv.AddClass("lce_scales_pane");
      FillScalesPane(scalesDiv);

      GenericControl chkDiv = aParent.CreateControl("div");
      chkDiv.AddClass("lce_keepdur_pane");

      // Align Active Period button if active phase
      if( content.ActivePhase != null ) {
        // The align button is only added when an active phase exists and starts disabled. Like the
        // other child controls, it takes the next tab index before CreateContent runs.
        WebButton alignBtn = new WebButton(owner);
        chkDiv.Controls.Add(alignBtn);
        alignBtn.ID = this.ID + "_aapbtn";
        alignBtn.TabIndex = tabIndex++;
        alignBtn.Caption = AlfaCore.Tr.Translate("Align Active Period");
        alignBtn.Disabled = true;
        alignBtn.CreateContent(true);
        alignBtn.AddClass(FocusMarkerClass);
        // Reading the button's TabIndex back after CreateContent lets the next control continue
        // from whatever value the button ends with.
        tabIndex = alignBtn.TabIndex;
      }

      // keep phases duration checkbox
      string chkCtrlId = this.ID + "_keepdurchk";
      GenericControl chkLabel = chkDiv.CreateControl("label");
      chkLabel.InnerText = AlfaCore.Tr.Translate("Keep Phases Duration");
      // The label's for attribute matches the checkbox ID built from this.ID, so clicking the text
      // toggles the checkbox.
      chkLabel.Attributes["for"] = chkCtrlId;
      GenericControl chkEdit = chkDiv.CreateControl("input");
      chkEdit.Attributes["type"] = "checkbox";
      chkEdit.SetTabIndexAttribute(tabIndex++);
      chkEdit.AddClass(FocusMarkerClass);
      chkEdit.ID = chkCtrlId;
      // The checkbox starts checked only when the container's KeepPhaseDuration flag is set.
      if( content.KeepPhaseDuration )
        chkEdit.Attributes["checked"] = "checked";

      AddClearDiv(chkDiv);

      // current phase caption
      GenericControl curPhaseDiv = aParent.CreateControl("div");
      curPhaseDiv.AddClass("lce_curphase_pane");
      GenericControl phaseSpan = curPhaseDiv.CreateControl("span");
      phaseSpan.InnerText = AlfaCore.Tr.Translate("Phase");
      GenericControl curPhase = curPhaseDiv.CreateControl("span");
      curPhase.InnerText = "Production";
      AddClearDiv(curPhaseDiv);

      // control panel (CreateControls)
      GenericControl ctrlDiv = aParent.CreateControl("div");
      ctrlDiv.AddClass("lce_ctrl_pane");
      FillControlsPane(ctrlDiv);

      // error field
      GenericControl errDiv = aParent.CreateControl("div");
      errDiv.AddClass("lce_err_field");
    }

    /// <summary>
    /// Builds a four-row table (years, arrows with scale, spacer, scale) and, under it, a
    /// positioning div holding one bar per phase and a hidden resize handle.
    /// </summary>
    private void FillScalesPane(GenericControl aParent)
    {
      GenericControl table = aParent.CreateControl("table");

      // Each row starts and ends with an edge or arrow cell around a middle cell, so the four rows
      // line up in three columns.
      GenericControl row = table.CreateControl("tr");
      FillYearsRow(row);
      row = table.CreateControl("tr");
      FillFirstScaleRow(row);
      row = table.CreateControl("tr");
      FillEmptyScaleRow(row);
      row = table.CreateControl("tr");
      FillSecondScaleRow(row);

      // create phases
      GenericControl div = aParent.CreateControl("div");
      div.AddClass("lce_posdiv");

      for (int i=0; i<content.Phases.Count; i++) {
        AlfaCore.ObjectPhase phase = content.Phases[i];

        GenericControl phaseBar = CreatePhaseBar(div, phase, false);
        // The handler passes the phase's index in content.Phases, matching the pos attributes in
        // the left list.
        phaseBar.Attributes["onmousedown"] = JsVarName + ".OnPhaseMouseDown(event, " + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
      }

      // The active period bar is added after the regular phases and reports -1 to the client
      // handler.
      if( content.ActivePhase != null ) {
        GenericControl phaseBar = CreatePhaseBar(div, null, false);
        phaseBar.Attributes["onmousedown"] = JsVarName + ".OnPhaseMouseDown(event, -1)";
      }

      GenericControl resizeDiv = div.CreateControl("div");
      resizeDiv.AddClass("lce_resizediv");
      // The resize handle is created hidden; its mouse handlers route to the same client object.
      resizeDiv.Style["display"] = "none";
      resizeDiv.Attributes["onmousedown"] = JsVarName + ".OnResizeDivMouseDown(event)";
      resizeDiv.Attributes["onmousemove"] = JsVarName + ".OnResizeDivMouseMove(event)";
    }

    /// <summary>
    /// Writes one cell per year from ViewPortStart up to but not including ViewPortEnd, between two
    /// edge spacers.
    /// </summary>
    private void FillYearsRow(GenericControl parentRow)
    {
      AddEmptyEdgeCell(parentRow, false);

      // time scale columns cell
      GenericControl cell = parentRow.CreateControl("td");
      cell.AddClass("lce_ytblcntcell");

      // table containing years
      GenericControl table = cell.CreateControl("table");
      table.AddClass("lce_years_table");

      // years span
      int numYears = content.ViewPortEnd - content.ViewPortStart;
      GenericControl col = table.CreateControl("col");
      // The column span equals the number of year cells, so ViewPortStart 100 and ViewPortEnd 105
      // give a span of 5 and cells 100 through 104.
      col.Attributes["span"] = numYears.ToString(System.Globalization.CultureInfo.InvariantCulture);

      // years row
      GenericControl yearsRow = table.CreateControl("tr");

      // If ViewPortEnd is not above ViewPortStart the loop adds no cells.
      for (int year=content.ViewPortStart;year<content.ViewPortEnd; year++) {
        GenericControl tdNode = yearsRow.CreateControl("td");
        tdNode.InnerText = year.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }

      AddEmptyEdgeCell(parentRow, false);
    }

    /// <summary>
    /// Puts the scroll arrows on either side of the first scale image. Their press and release
    /// events call the client's scroll handlers.
    /// </summary>
    private void FillFirstScaleRow(GenericControl parentRow)
    {
      GenericControl cell = parentRow.CreateControl("td");
      cell.AddClass("lce_larrimgcell");

      GenericControl img = cell.CreateControl("img");
      // The icon is swapped in right-to-left layouts, matching the leftArrowSrc setting in the
      // embedded script.
      img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath(owner.IsRTL ? "rightScrollArrow.gif" : "leftScrollArrow.gif");
      img.Attributes["onmousedown"] = JsVarName + ".LeftScrollArrowDown()";
      img.Attributes["onmouseup"] = JsVarName + ".LeftScrollArrowUp()";

      // add scale cell
      AddScaleCell(parentRow);

      // right arrow cell
      cell = parentRow.CreateControl("td");
      cell.AddClass("lce_rarrimgcell");

      img = cell.CreateControl("img");
      img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath(owner.IsRTL ? "leftScrollArrow.gif" : "rightScrollArrow.gif");
      img.Attributes["onmousedown"] = JsVarName + ".RightScrollArrowDown()";
      img.Attributes["onmouseup"] = JsVarName + ".RightScrollArrowUp()";
    }

    /// <summary>
    /// Adds a cell holding the time scale image; both scale rows use it so their middle columns
    /// match.
    /// </summary>
    private void AddScaleCell(GenericControl parentRow)
    {
      GenericControl scaleCell = parentRow.CreateControl("td");
      scaleCell.AddClass("lce_scaleimgcell");

      GenericControl img = scaleCell.CreateControl("img");
      img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("LCTimeScale.gif");
    }

    /// <summary>
    /// A spacer row between the two scale rows, with taller edge cells.
    /// </summary>
    private void FillEmptyScaleRow(GenericControl parentRow)
    {
      AddEmptyEdgeCell(parentRow, true);

      GenericControl emptyCell = parentRow.CreateControl("td");
      emptyCell.AddClass("lce_emtyrowcell");
      // A non-breaking space keeps the cell from being empty.
      emptyCell.InnerHtml = "&nbsp;";

      AddEmptyEdgeCell(parentRow, true);
    }

    /// <summary>
    /// The second scale row has no arrows, so plain edge cells fill its outer columns.
    /// </summary>
    private void FillSecondScaleRow(GenericControl parentRow)
    {
      AddEmptyEdgeCell(parentRow, false);

      AddScaleCell(parentRow);

      AddEmptyEdgeCell(parentRow, false);
    }

    /// <summary>
    /// Edge cells hold a nil.gif spacer image; bHigh adds a class that the spacer row uses.
    /// </summary>
    private void AddEmptyEdgeCell(GenericControl parentRow, bool bHigh)
    {
      GenericControl cell = parentRow.CreateControl("td");
      cell.AddClass("lce_edgecell");

      GenericControl img = cell.CreateControl("img");
      img.Attributes["src"] = AlfaCore.AlfaRunTimeEnv.GetSystemIconFullPath("nil.gif");

      if( bHigh )
        img.AddClass("lce_high_nil");
    }

    /// <summary>
    /// Creates the start and end date pickers, three duration edits and a Set Duration button, all
    /// disabled at first, with IDs made from this.ID plus a fixed suffix.
    /// </summary>
    private void FillControlsPane(GenericControl aParent)
    {
      // start date
      GenericControl div = aParent.CreateControl("div");

      GenericControl label = div.CreateControl("div");
      label.InnerText = AlfaCore.Tr.Translate("Phase Start:");

      // The date picker is added to the tree and given its ID and tab index before CreateContent,
      // so its content is built with those values.
      DatePickerHtmlControl dpEdit = new DatePickerHtmlControl(owner);
      div.Controls.Add(dpEdit);

      dpEdit.ID = this.ID + "_start_date";
      dpEdit.Disabled = true;
      dpEdit.TabIndex = tabIndex++;
      dpEdit.CreateContent(true);
      dpEdit.AddClass(FocusMarkerClass);
      // The counter continues from the picker's TabIndex after CreateContent.
      tabIndex = dpEdit.TabIndex;

      // end date
      div = aParent.CreateControl("div");

      label = div.CreateControl("div");
      label.InnerText = AlfaCore.Tr.Translate("Phase End:");

      dpEdit = new DatePickerHtmlControl(owner);
      div.Controls.Add(dpEdit);
      dpEdit.ID = this.ID + "_end_date";
      dpEdit.Disabled = true;
      dpEdit.TabIndex = tabIndex++;
      dpEdit.CreateContent(true);
      dpEdit.AddClass(FocusMarkerClass);
      tabIndex = dpEdit.TabIndex;

      // duration
      div = aParent.CreateControl("div");

      label = div.CreateControl("div");
      label.InnerText = AlfaCore.Tr.Translate("Phase Duration:");

      // AddEdit returns the edit, so the caller can disable it after it has been created.
      Edit edit = AddEdit(div, AlfaCore.Tr.Translate("Years"), this.ID + "_deyear" );
      edit.Disabled = true;

      edit = AddEdit(div, AlfaCore.Tr.Translate("Months"), this.ID + "_demonth");
      edit.Disabled = true;

      edit = AddEdit(div, AlfaCore.Tr.Translate("Days"), this.ID + "_deday");
      edit.Disabled = true;

      // set duration control button
      div = aParent.CreateControl("div");

      // The Set Duration button follows the same order as the other children: add, configure,
      // create content, then read its tab index back.
      WebButton btn = new WebButton(owner);
      div.Controls.Add(btn);
      btn.ID = this.ID + "_sdbtn";
      btn.Caption = AlfaCore.Tr.Translate("Set Duration");
      btn.Disabled = true;
      btn.TabIndex = tabIndex++;
      btn.CreateContent(true);
      btn.AddClass(FocusMarkerClass);
      tabIndex = btn.TabIndex;
    }

    /// <summary>
    /// Wraps an Edit and its caption span in a div, and moves the shared tab index counter forward
    /// the same way the other child controls do.
    /// </summary>
    private Edit AddEdit(GenericControl aParent, string aCaption, string anId)
    {
      GenericControl div = aParent.CreateControl("div");

      Edit edit = new Edit(owner);
      div.Controls.Add(edit);
      edit.ID = anId;
      edit.TabIndex = tabIndex++;
      edit.CreateContent(true);
      edit.AddClass(FocusMarkerClass);
      // Keeps tabIndex in step with any change the Edit's CreateContent made to its TabIndex.
      tabIndex = edit.TabIndex;

      GenericControl label = div.CreateControl("span");
      label.InnerText = aCaption;

      return edit;
    }

    /// <summary>
    /// Add clear div
    /// </summary>
    public static void AddClearDiv(GenericControl aParent)
    {
      // An empty div with class "clear" placed after a row's other content.
      GenericControl div = aParent.CreateControl("div");
      div.AddClass("clear");
    }

    /// <summary>
    /// Prepare XML with embeded data to be rendered with control
    /// </summary>
    public static string GetDataXml(AlfaCore.ObjectPhaseContainer content)
    {
      // Stays empty if nothing is read back from the stream.
      string res = "";

      // Default culture info to be used with saved controls
      System.Globalization.CultureInfo temp = System.Threading.Thread.CurrentThread.CurrentCulture;
      // Setting en-GB makes ToShortDateString write the day first, so day 5 of month 3 becomes
      // "05/03/…". SetDataFromXml parses under the same culture, so the value reads back as the
      // same day rather than month 5.
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo( "en-GB" );

      // The finally block restores the caller's culture even if building or saving the XML throws.
      try {
        XmlDocument doc = new XmlDocument();

        // The root element is named "value"; SetDataFromXml searches below whatever element it is
        // given, by tag name.
        XmlElement cont = (XmlElement)doc.AppendChild(doc.CreateElement("value"));

        // add active phase at first place (supports possibility to have such phases deadwoods)
        if( content.ActivePhase != null )
          AddPhaseXml(cont, content.ActivePhase, true);

        // add any phases into array
        for (int i = 0; i < content.Phases.Count; i++)
        {
          AlfaCore.ObjectPhase phase = content.Phases[i];
          AddPhaseXml(cont, phase, false);
        }

        // The document is saved as UTF-8 into memory and then read back as a string.
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
          QuanoLix.AlfaXmlWriter writer = new QuanoLix.AlfaXmlWriter(stream, Encoding.UTF8);
          writer.Formatting = System.Xml.Formatting.Indented;

          doc.Save(stream);

          // Saving leaves the stream position at the end, so it is rewound before reading; without
          // this ReadToEnd would return nothing.
          stream.Seek(0, System.IO.SeekOrigin.Begin);
          using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, Encoding.UTF8))
          {
            string nodeValue = sr.ReadToEnd();
            res = nodeValue;
          }
        }
      }
      finally {
        // restore culture
        System.Threading.Thread.CurrentThread.CurrentCulture = temp;
      }

      return res;
    }

    /// <summary>
    /// Appends one Phase element, or an ActivePhase element when bActive is true, carrying the
    /// phase's attributes.
    /// </summary>
    private static void AddPhaseXml(System.Xml.XmlElement cont, AlfaCore.ObjectPhase aPhase, bool bActive)
    {
      // wrapper node
      XmlElement phaseEl = null;
      if (bActive)
        phaseEl = (XmlElement)cont.AppendChild(cont.OwnerDocument.CreateElement("ActivePhase"));
      else
        phaseEl = (XmlElement)cont.AppendChild(cont.OwnerDocument.CreateElement("Phase"));

      // name
      if (!string.IsNullOrEmpty(aPhase.NameTr))
        phaseEl.SetAttribute("name", aPhase.NameTr );

      // reference
      if( !aPhase.Reference.IsEmpty )
        phaseEl.SetAttribute("reference", aPhase.Reference.ToString() );

      // client Active
      if( aPhase.IsActive )
        phaseEl.SetAttribute("active", "true");
      // client inactive
      else
        phaseEl.SetAttribute("serverinactive", "true");

      // The period start and end markers are written only when true; a missing attribute means
      // false.
      if( aPhase.IsActivePeriodStart )
        phaseEl.SetAttribute("activeperiodstart", "true");
      if( aPhase.IsActivePeriodEnd )
        phaseEl.SetAttribute("activeperiodend", "true");

      // The server-side selection state is written only when set.
      if( aPhase.Selected )
        phaseEl.SetAttribute("serversel", "true");

      // start time
      phaseEl.SetAttribute("start", aPhase.Start.ToShortDateString());
      // Both dates use the current culture's short date format, which GetDataXml sets to en-GB.
      phaseEl.SetAttribute("end", aPhase.End.ToShortDateString());
      // The default length is written with invariant culture, so it has no group separators.
      phaseEl.SetAttribute("deflength", aPhase.DefaultLength.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Initialize data container with information contained into XML element
    /// </summary>
    public static void SetDataFromXml(AlfaCore.ObjectPhaseContainer data, System.Xml.XmlElement xmlEl)
    {
      // Default culture info to be used with saved controls
      System.Globalization.CultureInfo temp = System.Threading.Thread.CurrentThread.CurrentCulture;
      // Uses the same en-GB culture as GetDataXml, so the short dates it wrote parse back the same
      // way.
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo( "en-GB" );

      try {
        // Phase elements are matched to data.Phases by position: the i-th element in document
        // order updates the i-th phase. This expects data.Phases to hold at least as many phases
        // as there are Phase elements.
        XmlNodeList phases = xmlEl.GetElementsByTagName("Phase");
        for (int i = 0; i < phases.Count; i++)
        {
          XmlElement xmlPhase = (XmlElement)phases[i];
          // Only existing phase objects are updated; no phases are added or removed.
          AlfaCore.ObjectPhase phase = data.Phases[i];
          SetPhaseFromXml(phase, xmlPhase);
        }

        // Only the first ActivePhase element is applied, and only when one exists;
        // data.ActivePhase must then be set.
        phases = xmlEl.GetElementsByTagName("ActivePhase");
        if (phases.Count > 0)
        {
          // The ActivePhase element is found by tag name, so its position among the Phase elements
          // does not matter here.
          XmlElement xmlPhase = (XmlElement)phases[0];
          SetPhaseFromXml(data.ActivePhase, xmlPhase);
        }
      }
      finally {
        // restore culture
        System.Threading.Thread.CurrentThread.CurrentCulture = temp;
      }
    }

    /// <summary>
    /// Copies back only the start, end and active state; other attributes such as name or deflength
    /// are ignored.
    /// </summary>
    private static void SetPhaseFromXml(AlfaCore.ObjectPhase aPhase, XmlElement xmlPhase) 
    {
      DateTime d;
      // A missing or unparsable start or end leaves the phase's current date unchanged.
      if (DateTime.TryParse(xmlPhase.GetAttribute("start"), out d))
        aPhase.Start = d;
      if (DateTime.TryParse(xmlPhase.GetAttribute("end"), out d))
        aPhase.End = d;

      // Any non-empty active attribute sets IsActive, and a missing one clears it. The
      // serverinactive attribute that GetDataXml writes is not read.
      if( !string.IsNullOrEmpty(xmlPhase.GetAttribute("active")) )
        aPhase.IsActive = true;
      else
        aPhase.IsActive = false;
    }
  }
}
