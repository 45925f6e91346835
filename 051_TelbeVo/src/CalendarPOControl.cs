/*
 * Builds an HTML year calendar control and registers its client object. CreateContent picks a
 * container, and CreateContentDiv fills it with a caption and a grid of twelve month tables, one
 * per cell. Each month table marks days that have items with colors, a title and a reference,
 * taken from a hash keyed by date. A POTool is added, and a CalendarPO client object is
 * constructed by script. The static actions apply a client selection, persist runtime settings and
 * refresh the toolbar's enabler script.
 */
namespace TelbeVo
{
  using AlfaCore;
  using PrideRen;
  using PrideRen.Excel;
  using PrideRen.Html;
  using System;
  using System.Collections;
  using System.Globalization;
  using System.Text;
  using System.Threading;
  using ZendeLin;
  using QuanoLix;
  using System.Drawing;
  using System.Collections.Generic;
  using System.Web;

  public class CalendarPOControl : POControl
  {
    #region private fields

    AlfaPresentationCalendar poCalendar = null;
    AlfaStrArray selectors = new AlfaStrArray();

    /// <summary>
    /// When false, the POTool created in CreateContent is hidden with display:none.
    /// </summary>
    bool bPOTool = false;
    /// <summary>
    /// Switches CreateContentDiv between the absolutely positioned, scrolling screen layout and the
    /// relative, fully visible print layout.
    /// </summary>
    bool bPrintVersion = false;
    /// <summary>
    /// Filled in CreateContentDiv and read per day in CreateMonthTable, keyed by date; a value is
    /// either a single item or a list of items.
    /// </summary>
    Hashtable itemsHash = null; 

    #endregion private fields

    /// <summary> Constructor </summary>
    public CalendarPOControl(IContentProvider anOwner, AlfaPresentationObject anObject)
      : base(anOwner, anObject)
    {
      poCalendar = (AlfaPresentationCalendar)anObject;

      Attributes["tabindex"] = "0"; //add the control to the TAB order
      ClassName = "jsobj po";
    }

    protected void AddEmbededScripts()
    {
      bool isMobile = owner.IsMobileBrowser;

      //2013. 04. 13. The calendar layout depends upon the backround color of the container, and it's a bit
      //too complicated to set this color dynamically, so we switch ourselves explicitly to the invariant culture for the time of
      //generating the values of the string controls, that store the actual color values.
      //ITS: #19731 Few info to Calendar
      //The effect of this has to be restored, otherwise the new relation behaviour woul not work properly in this engine. (Caused by the 
      //curCulture change in POControl.RenderDescendantTips function, after the change of the language in an other window.)
      curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone(); //need to save it for later restoration
      // The invariant culture is set only while the script is built; the finally block restores
      // the saved culture even if building fails.
      try
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        StringBuilder sb = new StringBuilder();

        string sbody = "";
        {
          // Names and ids are quoted as string arguments, while the modal level is passed as a
          // number.
          sbody = $"{varName} = new CalendarPO(\"{varName}\", \"{poCalendar.Id}\", \"{ID}\", {owner.PresentationManager.ModalLevel});";

          sb.AppendLine(sbody);

        }

        owner.AddContentObject("", null, sb.ToString());
      }
      finally
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = curCulture;
      }
    }

    /// <summary>See base class.</summary>
    public override void CreateContent(bool bInsertScript)
    {
      GenericControl container = this;

      // Toolbars wrap the content unless the object is exported and the print version is on; in
      // that case the content goes straight into this control.
      if (presObj.RenderForWebExport == WebExportRenderingOptions.None || bPrintVersion == false)
        container = CreateToolBars();

      // Without a calendar, only the toolbars are produced and no client script is added.
      if (poCalendar == null)
        return;

      try
      {
        if (viewMode != ObjectViewMode.Normal)
          ClientKeyNavHelper.EnableKeyNavigation(container, "", Tr.Translate("Calendar"));

        // The current selection is put on the element so the client can show it at startup.
        string selectedItem = poCalendar.GetSelectionAsString();
        if (!String.IsNullOrEmpty(selectedItem))
          Attributes["selectedItem"] = selectedItem;

        //ContentDiv
        GenericControl contentDiv = CreateContentDiv(container);

        if (presObj.RenderForWebExport == WebExportRenderingOptions.None || bPrintVersion == false)
        {
          POTool poTool = new POTool(owner, PO, ID);
          poTool.HasLegend = PO.HasLegend;
          poTool.HasPrint = false;
          poTool.HasZoom = false;
          poTool.CreateContent(true);
          if (!bPOTool)
            poTool.Style["display"] = "none";

          container.Controls.Add(poTool);
        }

      }
      finally
      {

      }

      //Add client-side Rendering engine
      if (bInsertScript)
        AddEmbededScripts();

    }

    /// <summary>
    /// create container for the calendar
    /// </summary>
    public GenericControl CreateContentDiv(GenericControl aContainer)
    {
      GenericControl divContainer = aContainer.CreateControl("div");
      divContainer.ID = "cont_" + PO.Id;
      divContainer.ClassName = "calendar_content";

      //for print version we set the attributes "manually"
      if (!bPrintVersion)
      {
        divContainer.Style["position"] = "absolute";
        divContainer.Style["left"] = "0px";
        divContainer.Style["top"] = "0px";
        // Leaves a 20px strip below the scrolling area.
        divContainer.Style["bottom"] = "20px";
        divContainer.Style["right"] = "0px";
        divContainer.Style["overflow"] = "auto";

        if (owner.IsMobileBrowser)
        {
          divContainer.Style["-webkit-overflow-scrolling"] = "touch";
          divContainer.Style["overflow"] = "scroll";
        }
      }
      else
      {
        divContainer.Style["position"] = "relative";
        divContainer.Style["overflow"] = "visible";
      }

      divContainer.Style["margin"] = poCalendar.AreaMargin.ToString() + "px";

      if (!String.IsNullOrEmpty(poCalendar.Caption))
      {
        GenericControl tablec = divContainer.CreateControl("table");
        tablec.ClassName = "calendar_caption";
        GenericControl trc = tablec.CreateControl("tr");
        GenericControl tdc = trc.CreateControl("td");
        tdc.InnerText = poCalendar.Caption.CleanInvalidXmlChars();
      }

      int ayear = poCalendar.Year;
      // int.MinValue means no year, so only the caption is rendered.
      if (ayear == int.MinValue)
        return divContainer;

      //create hastable with values
      itemsHash = poCalendar.CreateItemsHash();

      // Example: with 5 columns, Ceiling(12/5) gives 3 rows holding 5, 5 and 2 months; the inner
      // loop stops at month 12, so the last row is shorter.
      int lines = (int)Math.Ceiling(12.0 / poCalendar.Columns);
      GenericControl maintable = divContainer.CreateControl("table");
      maintable.ClassName = "calendar-table";
      int curMonth = 0;
      for (int i = 0; i < lines; i++)
      {
        GenericControl tr = maintable.CreateControl("tr");
        for (int j = 0; j < poCalendar.Columns && curMonth < 12; j++)
        {
          GenericControl td = tr.CreateControl("td");
          td.ClassName = "month_cell";
          // Months are passed zero-based; CreateMonthTable adds 1 when it builds the date.
          CreateMonthTable(td, ayear, curMonth++);
        }
      }

      return divContainer;
    }

    private void CreateMonthTable(GenericControl aCell, int aYear, int aMonth)
    {
      // Month and day names follow the current thread culture, which AddEmbededScripts changes
      // only while it is building its script.
      CultureInfo ci = Thread.CurrentThread.CurrentCulture;
      string[] monthNames = ci.DateTimeFormat.MonthNames;
      string[] dayNames = ci.DateTimeFormat.ShortestDayNames;

      GenericControl monthTable = aCell.CreateControl("table");
      monthTable.Style["width"] = "100%";

      GenericControl tr = monthTable.CreateControl("tr"); //1st row
      GenericControl td = tr.CreateControl("td"); //pretend th
      td.ClassName = "calendar_month_header";
      td.InnerText = monthNames[aMonth] + " " + aYear.ToString();

      // Days go in a second table below the header table.
      monthTable = aCell.CreateControl("table");
      monthTable.ClassName = "days_table";
      tr = monthTable.CreateControl("tr"); //2nd row
      for (int k = 0; k < 7; k++)
      {
        // The col elements fix each of the seven day columns at 40px.
        GenericControl col = monthTable.CreateControl("col");
        col.Style["width"] = "40px";

      }
      tr = monthTable.CreateControl("tr");
      for (int k = 0; k < 7; k++)
      {
        td = tr.CreateControl("td"); //pretend th
        // ShortestDayNames starts at Sunday, matching DayOfWeek numbering, so the header columns
        // line up with the start offset below.
        td.InnerText = dayNames[k].ToUpper();
      }

      DateTime cur = new DateTime(aYear, aMonth + 1, 1);
      // Example: a month that begins on a Wednesday gives 3, so three empty cells come before day
      // 1.
      int start = (int)cur.DayOfWeek;
      // Last day of the month, e.g. February 29 in a leap year.
      DateTime end = cur.AddMonths(1).AddDays(-1);

      tr = monthTable.CreateControl("tr");
      for (int k = 0; k < start; k++)
      {
        td = tr.CreateControl("td");
      }

      while (cur <= end)
      {
        // The first row continues from the weekday offset; start is reset to 0 after it, so later
        // rows run Sunday to Saturday.
        for (int k = start; k < 7; k++)
        {
          td = tr.CreateControl("td");
          td.InnerText = cur.Day.ToString();
          td.ClassName = "calendar_item";
          td.Style["cursor"] = "pointer"; //2007.04.29 - regression after IE7 installation
          td.Attributes["date"] = poCalendar.DateAsString(cur);
          // The shared tabIndex counter rises per day, giving days a tab order across months.
          td.SetTabIndexAttribute(tabIndex++);

          //now check if could give back something
          object ob = itemsHash[cur];
          if (ob != null)
          {
            AlfaCalendarItem item = null;
            // When several items fall on a day, only the first one styles the cell.
            if (ob is List<AlfaCalendarItem>)
            {
              List<AlfaCalendarItem> list = ob as List<AlfaCalendarItem>;
              if (list.Count > 0)
                item = list[0];
            }
            else
              item = ob as AlfaCalendarItem;

            if (item != null) 
            {
              td.Style["background-color"] = ColorTranslator.ToHtml(item.BackColor);
              td.Style["color"] = ColorTranslator.ToHtml(item.TextColor);
              td.Attributes["title"] = item.Name;
              td.Attributes["alfaref"] = item.Reference.ToString();
            }
          }

          cur = cur.AddDays(1);
          // Stops at the month end, so the last row is not padded with empty cells.
          if (cur > end)
          {
            break;
          }

        }
        // A new row starts only if days remain, so no empty row is left at the end.
        if(cur <= end)
          tr = monthTable.CreateControl("tr");
        start = 0;
      }
    }

    #region static actions
    /// <summary>
    /// process the the result of a previously performed popup selection
    /// </summary>
    public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
    {
      AlfaPresentationCalendar calendar = ev.Sender as AlfaPresentationCalendar;
      if (calendar == null)
        return;

      // The selection is saved with the runtime settings before the toolbar refresh script is
      // built.
      calendar.SetSelection(ev.Result);
      calendar.SaveRunTimeSettings();

      // Only calendars with a toolbar get the enabler script, which updates tool states after the
      // new selection.
      if (calendar.HasToolBar)
      {
        string script = POToolBar.GetEnablerScript(cp, calendar);
        cp.AddContentObject("", null, script);
      } 
    }

    /// <summary>
    /// saves settings
    /// </summary>
    public static void SaveSettings(IContentProvider aCP, AlfaPresentationCalendar aCalendar)
    {
      // Persists runtime settings only; the selection is not changed here.
      aCalendar.SaveRunTimeSettings();
    }
    #endregion



  }
}
