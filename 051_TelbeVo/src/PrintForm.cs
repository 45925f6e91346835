/*
 * Builds the print dialog for one presentation object and turns the user's OK into a printable
 * temporary HTML file. Datasets, business graphics and tree diagrams show only a note. Other
 * objects, and gallery diagrams the publication generator can render as images, get page-setup
 * controls for format, orientation, scale, resolution and margins. HandlePrintOk reads the
 * returned CtrlVal elements and writes one kind of HTML file: dataset HTML, wrapped SVG or HTML
 * markup, or a page of images. It registers the file as temporary and answers with a script call
 * carrying the file's stream path or an error. The nested PrintFormat lists of formats and
 * resolutions are read by position, so the dialog's defaults and the parsing of combobox values
 * depend on their order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;

namespace TelbeVo
{
	/// <summary>
	/// PrintForm
	/// </summary>
	public class PrintForm : ModalDialogForm
	{
    /// <summary>
    /// Shared lock taken by the PrintFormat static constructor while it fills its lists.
    /// </summary>
    private static object _lockObject = new object();
    /// <summary>
    /// Name of the client-side script variable: AddEmbededScripts assigns the new PrintForm object
    /// to it, and HandlePrintOk calls SetError and AfterOk on it by this name.
    /// </summary>
    private static string JsVarName = "_printForm";
    /// <summary>
    /// HandlePrintOk matches the id attribute of each returned CtrlVal element against these
    /// constants, so the IDs given to the controls and the switch cases must stay identical.
    /// </summary>
    public const string CbxFormatId = "cbxformat";
    public const string CbxOrientId = "cbxorient";
    public const string EdtScaleId = "edtscale";
    public const string CbxResId = "cbxres";
    public const string EdtLeftMarginId = "edtleftmargin";
    public const string EdtRIghtMarginId = "edtrightmargin";
    public const string EdtTopMarginId = "edttopmargin";
    public const string EdtBottomMarginId = "edtbottommargin";
    public const string ChkSummaryId = "chksummary";
    public const string DontShowId = "dontshow";

    /// <summary>
    /// HandlePrintOk places one of these messages in msAddOn. Within its parse loop a later failing
    /// field overwrites an earlier one, so only the last failure and its control are reported.
    /// </summary>
    private string invalidInputError = Tr.Translate("Invalid input");
    private string invalidSizeError = Tr.Translate("Invalid image size. Please reconsider margins.");
    private string invalidScalingError = Tr.Translate("Scaling must be in the range between 10% and 200%");
    private string invalidMarginError = Tr.Translate("Margins must be positive numbers");
    private string noContentError = Tr.Translate("No content to print");

    /// <summary>
    /// Object being printed; its runtime type chooses both the dialog layout and the output path in
    /// HandlePrintOk.
    /// </summary>
    private AlfaPresentationObject presObj = null;

    /// <summary>Constructor</summary>
    public PrintForm(IContentProvider anOwner, AlfaPresentationObject aPresObj) :
      base(anOwner)
    {
      // This ID is also passed to the client-side constructor in AddEmbededScripts.
      ID = "printForm";
      Style["z-index"] = 17200.ToString();
      presObj = aPresObj;
      varName = JsVarName;
    }

    /// <summary>
    /// True only for gallery diagrams the publication generator can render as images. Wherever it
    /// is tested with _isBrowserPrinting it wins, so such diagrams get the page-setup controls and
    /// help button.
    /// </summary>
    private bool _isGalleryDiagramViaWebImages
    {
      get
      {
        return
          presObj is AlfaGalleryDiagram &&
          AlfaPublicationGenerator.EssentialObjects.CanGeneratePresentationObjectImage(presObj);
      }
    }

    /// <summary>
    /// Types whose content is printed through the browser's own print function, so the dialog shows
    /// only a note for them.
    /// </summary>
    private bool _isBrowserPrinting
    {
      get
      {
        return
          presObj is AlfaPresentationDataSet || presObj is AlfaPresentationBusinessGraphics ||
          presObj is AlfaPresentationTreeDiagram;
      }
    }

    /// <summary>returns size of the dialog frame box</summary>
    protected override Size GetFrameSize()
    {
      // A note-only dialog needs 250 pixels of height; the page-setup controls need 500.
      int height = 0;
      if (_isBrowserPrinting && !_isGalleryDiagramViaWebImages)
        height = 250;
      else
        height = 500;
      return new Size(600, height);
    }

    /// <summary>creates view controls of the dialog</summary>
    /// <param name="aViewDiv">a div where controls should be placed</param>
    public override void CreateDlgViewControls(GenericControl aViewDiv)
    {
      aViewDiv.AddClass("printformcont");
      Attributes["poID"] = presObj.Id;
      SetDlgCaption(Tr.Translate("Prepare Print Page"));

      // The help button is shown in page-setup mode only; its onclick calls ShowHelp on the client
      // object, using the help file path stored in the helplink attribute.
      if (_isGalleryDiagramViaWebImages || !_isBrowserPrinting)
      {
        ShowHelpButton();
        string helpLinkPath = AlfaHelpManager.GetHelpFile(presObj.ModelSource, "", "PrintDialog.html");
        Attributes["helplink"] = helpLinkPath;
        dlgHelpButton.Attributes["onclick"] = varName + ".ShowHelp()";
      }

      string txt = "";
      if (_isBrowserPrinting && !_isGalleryDiagramViaWebImages)
        txt = Tr.Translate(
          "Please use the Print capability in your " +
          "browser to print this view.");
      else
        txt = Tr.Translate(
          "The page setup you specify will be applied " +
          "to generate one or more images. The images must then be printed using your browser’s " +
          "standard print functionality. Please ensure that your browser printer settings are aligned " +
          "with the page setup you define here.");
      GenericControl txtDiv = aViewDiv.CreateControl("div");
      txtDiv.InnerText = txt;
      txtDiv.AddClass("hdrtxt");
      
      // The first row and cell are created before the branch and reused as the "Print Format"
      // caption. In note-only mode that row stays empty.
      GenericControl tbl = aViewDiv.CreateControl("table");
      GenericControl row = tbl.CreateControl("tr");
      GenericControl cell = row.CreateControl("td");

      if (_isGalleryDiagramViaWebImages || !_isBrowserPrinting)
      {
        // The culture's unit picks the defaults. Millimetres select index 8 (A4 in the Formats
        // order) with 20 mm margins; inches select index 0 (Letter) with 1 inch margins.
        PrintFormat.Unit unit = PrintFormat.GetMeasurmentUnits(owner.App.ModelSource);
        int defaultFormat = unit == PrintFormat.Unit.Mm ? 8 : 0;
        float pageMargin =  unit == PrintFormat.Unit.Mm ? 20.0F : 1.0F;

        // print format
        cell.Attributes["colspan"] = "2";
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Print Format") + ":";

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.Attributes["colspan"] = "2";
        Combobox cbxFormat = new Combobox(owner);
        cell.Controls.Add(cbxFormat);
        cbxFormat.ID = CbxFormatId;
        cbxFormat.Attributes["title"] = Tr.Translate("Select the paper size that you will be printing to.");
        cbxFormat.AddClass("ctrll");
        cbxFormat.AddClass(FocusMarkerClass);

        ValuePair vp = null;
        for (int i = 0; i < PrintFormat.Formats.Count; i++)
        {
          vp = cbxFormat.Items.AddItem(PrintFormat.Formats[i].ToString());
          vp.Selected = (i == defaultFormat);
        }

        // Tab order: the control takes the current index, the counter advances, and after
        // CreateContent the control's TabIndex is read back so the next control continues from
        // there. The same pattern repeats for every control below.
        cbxFormat.TabIndex = tabIndex;
        tabIndex++;
        cbxFormat.CreateContent(true);
        tabIndex = cbxFormat.TabIndex;

        // orientation
        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.Attributes["colspan"] = "2";
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Orientation") + ":";

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.Attributes["colspan"] = "2";
        Combobox cbxOrientation = new Combobox(owner);
        cell.Controls.Add(cbxOrientation);
        cbxOrientation.ID = CbxOrientId;
        cbxOrientation.Attributes["title"] = Tr.Translate("Select the orientation of the data on the page.");
        vp = cbxOrientation.Items.AddItem(Tr.Translate("Portrait"));
        vp.Selected = true;
        cbxOrientation.Items.AddItem(Tr.Translate("Landscape"));
        cbxOrientation.AddClass("ctrll");
        cbxOrientation.AddClass(FocusMarkerClass);

        cbxOrientation.TabIndex = tabIndex;
        tabIndex++;
        cbxOrientation.CreateContent(true);
        tabIndex = cbxOrientation.TabIndex;

        // Empty spacer row between the orientation and scaling blocks.
        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.Attributes["colspan"] = "2";
        cell.AddClass("capt");
        cell.InnerHtml = "&nbsp;";

        // scaling and DPI
        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Scaling") + " (%):";
        cell = row.CreateControl("td");
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Resolution") + " (DPI):";

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        Edit edtScale = new Edit(owner);
        cell.Controls.Add(edtScale);
        // Default 100 percent lies inside the 10 to 200 range that HandlePrintOk enforces.
        edtScale.Text = "100";
        edtScale.ID = EdtScaleId;
        edtScale.Attributes["title"] = Tr.Translate("Define the print scaling in percentage in order to resize the diagram.");
        edtScale.AddClass("ctrls");
        edtScale.AddClass(FocusMarkerClass);
        edtScale.TabIndex = tabIndex;
        tabIndex++;
        edtScale.CreateContent(true);
        tabIndex = edtScale.TabIndex;       

        cell = row.CreateControl("td");
        Combobox cbxRes = new Combobox(owner);
        cell.Controls.Add(cbxRes);
        cbxRes.ID = CbxResId;
        cbxRes.Attributes["title"] = Tr.Translate("Define the resolution in dots per inch.");
        cbxRes.AddClass("ctrls");
        cbxRes.AddClass(FocusMarkerClass);
        // Items are listed in Resolutions order, and index 0 (300 DPI) is preselected.
        // HandlePrintOk maps the returned index back through the same list.
        for (int i = 0; i < PrintFormat.Resolutions.Count; i++)
        {
          vp = cbxRes.Items.AddItem(PrintFormat.Resolutions[i].ToString(CultureInfo.InvariantCulture));
          vp.Selected = i == 0;
        }
        cbxRes.TabIndex = tabIndex;
        tabIndex++;
        cbxRes.CreateContent(true);
        tabIndex = cbxRes.TabIndex;

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.Attributes["colspan"] = "2";
        cell.AddClass("capt");
        cell.InnerHtml = "&nbsp;";

        // page margins
        string unitLbl = unit == PrintFormat.Unit.Mm ? "mm" : "inches";

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Left Margin") + " (" + unitLbl + "):";
        cell = row.CreateControl("td");
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Right Margin") + " (" + unitLbl + "):";

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        Edit edtLeftMargin = new Edit(owner);
        cell.Controls.Add(edtLeftMargin);
        // Defaults are written with the invariant culture, while HandlePrintOk parses margins with
        // the model's culture. The defaults 20 and 1 contain no decimal separator.
        edtLeftMargin.Text = pageMargin.ToString(CultureInfo.InvariantCulture);
        edtLeftMargin.ID = EdtLeftMarginId;
        edtLeftMargin.Attributes["title"] = Tr.Translate("Define the left margin.");
        edtLeftMargin.AddClass("ctrls");
        edtLeftMargin.AddClass(FocusMarkerClass);
        edtLeftMargin.TabIndex = tabIndex;
        tabIndex++;
        edtLeftMargin.CreateContent(true);
        tabIndex = edtLeftMargin.TabIndex;

        cell = row.CreateControl("td");
        Edit edtRightMargin = new Edit(owner);
        cell.Controls.Add(edtRightMargin);
        edtRightMargin.Text = pageMargin.ToString(CultureInfo.InvariantCulture);
        edtRightMargin.ID = EdtRIghtMarginId;
        edtRightMargin.Attributes["title"] = Tr.Translate("Define the right margin.");
        edtRightMargin.AddClass("ctrls");
        edtRightMargin.AddClass(FocusMarkerClass);
        edtRightMargin.TabIndex = tabIndex;
        tabIndex++;
        edtRightMargin.CreateContent(true);
        tabIndex = edtRightMargin.TabIndex;

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Top Margin") + " (" + unitLbl + "):";
        cell = row.CreateControl("td");
        cell.AddClass("capt");
        cell.InnerText = Tr.Translate("Bottom Margin") + " (" + unitLbl + "):";

        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        Edit edtTopMargin = new Edit(owner);
        cell.Controls.Add(edtTopMargin);
        edtTopMargin.Text = pageMargin.ToString(CultureInfo.InvariantCulture);
        edtTopMargin.ID = EdtTopMarginId;
        edtTopMargin.Attributes["title"] = Tr.Translate("Define the top margin.");
        edtTopMargin.AddClass("ctrls");
        edtTopMargin.AddClass(FocusMarkerClass);
        edtTopMargin.TabIndex = tabIndex;
        tabIndex++;
        edtTopMargin.CreateContent(true);
        tabIndex = edtTopMargin.TabIndex;
        
        cell = row.CreateControl("td");
        Edit edtBottomMargin = new Edit(owner);
        cell.Controls.Add(edtBottomMargin);
        edtBottomMargin.Text = pageMargin.ToString(CultureInfo.InvariantCulture);
        edtBottomMargin.ID = EdtBottomMarginId;
        edtBottomMargin.Attributes["title"] = Tr.Translate("Define the bottom margin.");
        edtBottomMargin.AddClass("ctrls");
        edtBottomMargin.AddClass(FocusMarkerClass);
        edtBottomMargin.TabIndex = tabIndex;
        tabIndex++;
        edtBottomMargin.CreateContent(true);
        tabIndex = edtBottomMargin.TabIndex;
      }

      // A view with a filter summary gets the "Add Filter Summary" box. Otherwise a plain dataset
      // gets the "don't show" box, so at most one of the two IDs is ever sent back.
      AlfaViewSummary vs = presObj.View.GetViewSummary(true);
      if (vs != null)
      {
        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.Attributes["colspan"] = "2";
        WebCheckBox chkSummary = new WebCheckBox(owner);
        cell.Controls.Add(chkSummary);
        chkSummary.ID = ChkSummaryId;
        chkSummary.Caption = Tr.Translate("Add Filter Summary");
        chkSummary.Checked = false;
        chkSummary.AddClass("ctrll");
        chkSummary.AddClass(FocusMarkerClass);

        chkSummary.TabIndex = tabIndex;
        tabIndex++;
        chkSummary.CreateContent(true);
        tabIndex = chkSummary.TabIndex;
      }
      else if (presObj is AlfaPresentationDataSet &&
              !(presObj is AlfaGalleryDiagram))
      {
        row = tbl.CreateControl("tr");
        cell = row.CreateControl("td");
        cell.Attributes["colspan"] = "2";
        WebCheckBox chkSummary = new WebCheckBox(owner);
        cell.Controls.Add(chkSummary);
        chkSummary.ID = DontShowId;
        chkSummary.Caption = Tr.Translate("Don't show this message in the future");
        chkSummary.Checked = false;
        chkSummary.AddClass("ctrll");
        chkSummary.AddClass(FocusMarkerClass);

        chkSummary.TabIndex = tabIndex;
        tabIndex++;
        chkSummary.CreateContent(true);
        tabIndex = chkSummary.TabIndex;
      }

      // The last row is an empty cell with a fixed ID "printform_error_cell".
      row = tbl.CreateControl("tr");
      cell = row.CreateControl("td");
      cell.ID = "printform_error_cell";
      cell.Attributes["colspan"] = "2";
      cell.AddClass("capt");
    }

    /// <summary>creates footer controls of the dialog</summary>
    public override void CreateFooterControls(GenericControl aFooter)
    {
      // Cancel is created before OK; only OK gets the primary style.
      CreateButton(aFooter, DlgResCancel,
        Tr.Translate("Cancel"));
      WebButton okBtn = CreateButton(aFooter,
        DlgResOk, Tr.Translate("OK"));
      okBtn.SetPrimaryStyle();

    }
    /// <summary>adds embeded scripts</summary>
    protected override void AddEmbededScripts()
    {
      // Creates the client-side object under varName, passing its own name and the dialog ID.
      string scr = varName + " = new PrintForm(\"" + varName + "\", \"" + ID + "\");" + Environment.NewLine;
      owner.AddContentObject("", null, scr);
    }

    /// <summary>
    /// Returns false only for a non-gallery dataset whose view has no summary and whose user
    /// settings have ShowDialogWhenPrintingDatasets off. HandlePrintOk sets that flag when the
    /// "don't show" box is checked. A null View, user or settings keeps the dialog.
    /// </summary>
    public static bool ShouldShowPrintDialog(AlfaPresentationObject presObj, AlfaModelSource ms)
    {
      bool doShow = true;
      if (!(presObj is AlfaGalleryDiagram) && presObj is AlfaPresentationDataSet)
      {
        if (presObj.View != null)
        {
          AlfaViewSummary vs = presObj.View.GetViewSummary(true);
          if (vs == null && ms.User != null &&
              ms.User.UserSettings != null && !ms.User.UserSettings.ShowDialogWhenPrintingDatasets)
          {
            doShow = false;
          }
        }
      }
      return doShow;
    }

    /// <summary>handles click on the OK button</summary>
    public void HandlePrintOk(PresentationEvent ev, bool bDialogShown)
    {
      // A negative result such as Cancel ends the method with no output at all.
      bool res = ev.IsResultPositive;
      if (res)
      {
        string msAddOn = "";
        string stylElemStr = "";
        string contElemStr = "";
        string outFilePath = "";

        XmlNodeList nodes = ev.XmlDocument.GetElementsByTagName("CtrlVal");
        string errCtrl = "";
        // A gallery diagram without web images is printed by GalleryDiagramControl. msAddOn stays
        // empty, so the result is a success call with that file path.
        if (presObj is AlfaGalleryDiagram && !_isGalleryDiagramViaWebImages)
        {
          GalleryDiagramControl galCtrl = new GalleryDiagramControl(owner, (AlfaGalleryDiagram)presObj);
          outFilePath = galCtrl.CreatePrintFile();
        }
        else if (presObj is AlfaPresentationDataSet && !(presObj is AlfaGalleryDiagram))
        {
          // With a null DataSet, data stays empty and an empty HTML file is still written and
          // returned.
          AlfaDataSet ds = ((AlfaPresentationDataSet)presObj).DataSet;
          string data = "";
          if (ds != null)
          {
            PORenderSettings settings = new PORenderSettings();
            AlfaDataSetHtmlWriter dsWriter = new AlfaDataSetHtmlWriter(presObj.ModelSource, settings);
            dsWriter.ImagesPath = AlfaRunTimeEnv.SmallIconsPath;
            bool includeSummary = false;
            // The loop stops at the first summary or "don't show" entry, since the dialog creates
            // at most one of them.
            for (int i = 0; i < nodes.Count; i++)
            {
              XmlElement xe = (XmlElement)nodes[i];
              string id = xe.GetAttribute("id");
              if (id == ChkSummaryId)
              {
                string v = xe.GetAttribute("value");
                includeSummary = bool.Parse(v);
                if (includeSummary)
                {
                  AlfaViewSummary vs = presObj.View.GetViewSummary(true);
                  stylElemStr = vs.GetSummaryStyleForWebPrint();
                  contElemStr = vs.GetSummaryContentForWebPrint();
                }
                break;
              }
              else if (id == DontShowId)
              {
                string v = xe.GetAttribute("value");
                bool dontShowDialog = bool.Parse(v);
                if (dontShowDialog)
                {
                  AlfaUser user = owner.App.ModelSource.User;
                  // The preference is saved only for a user with a non-empty reference and loaded
                  // settings; otherwise the checkbox has no effect.
                  if (user != null && user.UserSettings != null && !user.Reference.IsEmpty)
                  {
                    user.UserSettings.ShowDialogWhenPrintingDatasets = false;
                    owner.App.ModelSource.ChangeUserSettings(user.UserSettings);
                  }
                }
                break;
              }
            }
            if (includeSummary)
            {
              data = dsWriter.GetHtmlWithSummary(ds, stylElemStr, contElemStr);
            }
            else
              data = dsWriter.GetHtml(((AlfaPresentationDataSet)presObj).DataSet);
          }
          // A GUID makes the name unique. The file goes into the temporary folder, is recorded in
          // presObj.TmpFiles, and is exposed through CreateStreamFilePath.
          string fileName = "_ds" + AlfaGuid.New() + ".html";
          string phPath = AlfaRunTimeEnv.TmpPhysicalPath;

          string fullPath = Path.Combine(phPath, fileName);

          File.WriteAllText(fullPath, data, System.Text.Encoding.UTF8);
          presObj.TmpFiles.Add(fullPath);

          outFilePath = owner.CreateStreamFilePath((fileName), "FEH_SuupresDispositionParam", true);

        }
        else if (presObj is AlfaPresentationBusinessGraphics || presObj is AlfaPresentationTreeDiagram)
        {
          // isSvg becomes true only when the content came from an htmldata element. Content from
          // svgdata leaves it false, which later adds the BodyLoaded script and onload handler.
          bool isSvg = false;
          string svgStr = "";
          XmlNodeList n0 = ev.XmlDocument.GetElementsByTagName("svgdata");
          if (n0 != null && n0.Count > 0)
          {
            svgStr = WebUtils.GetCDataValue(n0[0]);
          }
          else
          {
            n0 = ev.XmlDocument.GetElementsByTagName("htmldata");
            if (n0 != null && n0.Count > 0)
            {
              svgStr = WebUtils.GetCDataValue(n0[0]);
              isSvg = true;
            }
          }

          // If neither element carried content, no file is written and outFilePath stays empty.
          // msAddOn is also empty, so the success call receives an empty path.
          if (svgStr != "")
          {
            bool includeSummary = false;
            // Unlike the dataset loop this one does not break, but the values it sets are the same
            // for any matching entry.
            for (int i = 0; i < nodes.Count; i++)
            {
              XmlElement xe = (XmlElement)nodes[i];
              string id = xe.GetAttribute("id");
              if (id == ChkSummaryId)
              {
                string v = xe.GetAttribute("value");
                includeSummary = bool.Parse(v);
                if (includeSummary)
                {
                  AlfaViewSummary vs = presObj.View.GetViewSummary(true);
                  stylElemStr = vs.GetSummaryStyleForWebPrint();
                  contElemStr = vs.GetSummaryContentForWebPrint();
                }
              }
            }

            // Used both as the container div's ID and in the script's getElementById call, so the
            // two must match.
            string grClass = "htmlcont";

            string fileName = "_bg" + AlfaGuid.New() + ".html";
            string phPath = AlfaRunTimeEnv.TmpPhysicalPath;

            // An outer div wraps the html element so GetInnerHtml yields markup starting at the
            // html tag.
            GenericControl div = new GenericControl("div");

            GenericControl html = new GenericControl("html");
            div.Controls.Add(html);

            GenericControl head = new GenericControl("head");
            html.Controls.Add(head);

            GenericControl baseControl = new GenericControl("base");
            // The base href makes relative links such as css/common.css resolve against the web
            // server; the trailing slash keeps the last path segment from being replaced.
            string hr = presObj.ModelSource.GetWebServer();
            if (!hr.EndsWith("/")) hr += "/";
            baseControl.Attributes["href"] = hr;
            head.Controls.Add(baseControl);

            GenericControl title = new GenericControl("title");
            head.Controls.Add(title);

            head.Controls.Add(Owner.CreateUserDependentStyleControl());

            LiteralControl script = null;
            // A fresh GUID per call is appended as a cache-busting nc parameter, but only when
            // UseNcUrlParam is set.
            string versionToken = AlfaGuid.New();
            GenericControl styleLink = new GenericControl("link");
            head.Controls.Add(styleLink);
            styleLink.Attributes["type"] = "text/css";
            styleLink.Attributes["rel"] = "stylesheet";
            styleLink.Attributes["href"] = "css/common.css" + (owner.UseNcUrlParam ? "?nc=" + versionToken : "");
            if (isSvg)
            {
              styleLink = new GenericControl("link");
              head.Controls.Add(styleLink);
              styleLink.Attributes["type"] = "text/css";
              styleLink.Attributes["rel"] = "stylesheet";
              styleLink.Attributes["href"] = "css/briritorportfolio.css" + (owner.UseNcUrlParam ? "?nc=" + versionToken : "");
            }
            else
            {
              GenericControl scr = head.CreateControl("script");
              scr.Attributes["type"] = "text/javascript";

              // On load, the script takes the container's first child and moves it to 0,0. It
              // sizes the child from its origWidth and origHeight attributes, then sets the inner
              // svg's viewBox to the child's rendered size. Any error is only logged to the
              // console.
              string data1 = @"
function BodyLoaded() {
try {
var d = document.getElementById('" + grClass + "').firstChild;\r\n" +
@"d.style.left = '0px';
d.style.top = '0px';
d.style.height = d.getAttribute('origHeight') + 'px';
d.style.width = d.getAttribute('origWidth') + 'px';
var s = d.getElementsByTagName('svg')[0];
s.viewBox.baseVal.width = d.offsetWidth;
s.viewBox.baseVal.height = d.offsetHeight;
}
catch(err){console.log(err);}
}
";
              script = new LiteralControl(data1);
              scr.Controls.Add(script);
            }

            script = new LiteralControl(presObj.Name);
            title.Controls.Add(script);

            script = new LiteralControl("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
            head.Controls.Add(script);

            if (stylElemStr != "")
            {
              script = new LiteralControl(stylElemStr);
              head.Controls.Add(script);
            }

            GenericControl body = new GenericControl("body");
            body.ID = "mainbody";
            html.Controls.Add(body);
            body.Style["overflow"] = "auto";
            body.Style["margin"] = "0px";
            if (!isSvg)
              body.Attributes["onload"] = "BodyLoaded()";

            if (contElemStr != "")
            {
              script = new LiteralControl(contElemStr);
              body.Controls.Add(script);
            }

            GenericControl cont = body.CreateControl("div");
            cont.ID = grClass;
            cont.Style["position"] = "relative";

            cont.InnerHtml = svgStr;

            // The wrapper div itself is left out by GetInnerHtml; a doctype is prepended to the
            // html markup.
            string data = "<!DOCTYPE html>" + Environment.NewLine + div.GetInnerHtml();
            string fullPath = Path.Combine(phPath, fileName);

            File.WriteAllText(fullPath, data, System.Text.Encoding.UTF8);
            presObj.TmpFiles.Add(fullPath);

            outFilePath = owner.CreateStreamFilePath((fileName), "FEH_SuupresDispositionParam", true);
          }
        }
        else
        {
          // Page-setup path: it renders images at the chosen paper size and needs the event XML to
          // read the settings.
          if (ev.XmlDocument != null && ev.XmlDocument.DocumentElement != null)
          {
            PrintFormat.Unit unit = PrintFormat.GetMeasurmentUnits(owner.App.ModelSource);            
            CultureInfo ci = owner.App.ModelSource.GetMMCultureInfo();
            PrintFormat prf = null;
            // Defaults apply when an entry is absent. float.MinValue marks a value that was never
            // received, so a missing margin fails the negative-margin check below.
            PrintFormat.Orientation orient = PrintFormat.Orientation.Landscape;
            int resolution = 96;
            float scale = float.MinValue;
            float leftMargin = float.MinValue;
            float topMargin = float.MinValue;
            float rightMargin = float.MinValue;
            float bottomMargin = float.MinValue;
            SizeF printArea = new SizeF();
            for (int i = 0; i < nodes.Count; i++)
            {
              XmlElement xe = (XmlElement)nodes[i];
              string id = xe.GetAttribute("id");
              string value = xe.GetAttribute("value");
              switch (id)
              {
                case CbxFormatId:
                  // Combobox values are item indexes into Formats, in the order the static
                  // constructor added them.
                  int fInd = int.Parse(value);
                  prf = PrintFormat.Formats[fInd];
                  break;
                case CbxOrientId:
                  int oInd = int.Parse(value);
                  orient = oInd == 0 ? PrintFormat.Orientation.Portrait : PrintFormat.Orientation.Landscape;
                  break;
                case EdtScaleId:
                  try
                  {
                    scale = float.Parse(value, ci);
                    // The accepted range is 10 to 200 inclusive. An out-of-range value keeps the
                    // parsed number but sets the error.
                    if (scale < 10 || scale > 200)
                    {
                      msAddOn = invalidScalingError;
                      errCtrl = EdtScaleId;
                    }

                  }
                  catch
                  {
                    msAddOn = invalidInputError;
                    errCtrl = EdtScaleId;
                  }
                  break;
                case CbxResId:
                  int rInd = int.Parse(value);
                  resolution = PrintFormat.Resolutions[rInd];
                  break;
                case EdtLeftMarginId:
                  try
                  {
                    leftMargin = float.Parse(value, ci);
                  }
                  catch
                  {
                    msAddOn = invalidInputError;
                    errCtrl = EdtLeftMarginId;
                  }
                  break;
                case EdtRIghtMarginId:
                  try
                  {
                    rightMargin = float.Parse(value, ci);
                  }
                  catch
                  {
                    msAddOn = invalidInputError;
                    errCtrl = EdtRIghtMarginId;
                  }
                  break;
                case EdtTopMarginId:
                  try
                  {
                    topMargin = float.Parse(value, ci);
                  }
                  catch
                  {
                    msAddOn = invalidInputError;
                    errCtrl = EdtTopMarginId;
                  }
                  break;
                case EdtBottomMarginId:
                  try
                  {
                    bottomMargin = float.Parse(value, ci);
                  }
                  catch
                  {
                    msAddOn = invalidInputError;
                    errCtrl = EdtBottomMarginId;
                  }
                  break;
                case ChkSummaryId:
                  bool includeSummary = bool.Parse(value);
                  if (includeSummary)
                  {
                    AlfaViewSummary vs = presObj.View.GetViewSummary(true);
                    stylElemStr = vs.GetSummaryStyleForWebPrint();
                    contElemStr = vs.GetSummaryContentForWebPrint();
                  }
                  break;
              }
            }

            // The margin check runs only when no parse or scale error was recorded. Any negative
            // margin fails, including a value still at float.MinValue.
            if (msAddOn == "" && (leftMargin < 0 || rightMargin < 0 || topMargin < 0 || bottomMargin < 0))
              msAddOn = invalidMarginError;

            if (msAddOn == "")
            {
              // Example: A4 portrait with 20 mm margins gives 210 - 40 = 170 by 297 - 40 = 257 mm.
              // Letter with 1 inch margins gives 215.9 - 50.8 = 165.1 by 279.4 - 50.8 = 228.6 mm.
              printArea = prf.GetSizeMM();
              // Landscape swaps width and height before the margins are subtracted.
              if (orient == PrintFormat.Orientation.Landscape)
                printArea = new SizeF(printArea.Height, printArea.Width);
              float mult = unit == PrintFormat.Unit.Mm ? 1.0f : 25.4f;
              printArea = new SizeF(printArea.Width - mult * (leftMargin + rightMargin),
                printArea.Height - mult * (topMargin + bottomMargin));
              // Margins that use up the whole page, for example 110 mm left and right on A4 (210 -
              // 220 = -10), trigger the size error.
              if (printArea.Height <= 0 || printArea.Width <= 0)
                msAddOn = invalidSizeError;
            }

            if (msAddOn == "")
            {
              string wph = AlfaRunTimeEnv.TmpPhysicalPath;
              // A trailing backslash is added because the path is passed on as a folder prefix for
              // the generated images.
              if (!(wph[wph.Length - 1] == '\\')) wph += @"\";
              // The returned names are image files, written under wph and sized for printArea at
              // the chosen resolution and scale. An empty list is reported as no content.
              AlfaStrArray textRanges = presObj.GetDataForWebPrint(printArea, resolution, scale, wph);
              if (textRanges.Count > 0)
              {
                string fileName = WriteFileForPrint(textRanges, printArea, wph, stylElemStr, contElemStr);
                // WriteFileForPrint as shown always returns a generated name, so this test passes
                // whenever it is reached.
                if (fileName != "")
                {
                  outFilePath = owner.CreateStreamFilePath((fileName), "FEH_SuupresDispositionParam", true);
                }
              }
              else
                msAddOn = noContentError;
            }
          }
        }

        // When the dialog is open, the error goes to the client object together with the ID of the
        // failing control (empty for margin, size or content errors). Otherwise it is shown as a
        // general error.
        if (msAddOn != "")
        {
          if (bDialogShown)
            owner.AddContentObject("", null, JsVarName + ".SetError(\"" + msAddOn + "\", \"" + errCtrl + "\");");
          else
          {
            owner.ShowError(msAddOn);
          }
        }
        else
        {
          // With the dialog open the client object receives the file path. Without it, the file is
          // opened in a new browser tab directly.
          if (bDialogShown)
            owner.AddContentObject("", null, JsVarName + ".AfterOk(\"" + outFilePath + "\");");
          else
            owner.AddContentObject("", null, "OpenUrlInNewTab(\"" + outFilePath + "\");");
        }
      }
    }

    /// <summary>
    /// Builds one HTML page with one img element per generated image, each served through a stream
    /// path. Every image is sized to the print area in whole millimetres, e.g. 165.1 by 228.6
    /// becomes 165mm by 228mm. All images except the last force a page break, so each prints on its
    /// own sheet.
    /// </summary>
    private string WriteFileForPrint(AlfaStrArray imageFileNames, SizeF imgSize, string path, 
      string summaryStyleStr, string summaryContStr)
    {
      string fileName = "p_out_" + AlfaGuid.New() + ".html";

      GenericControl div = new GenericControl("div");

      GenericControl html = new GenericControl("html");
      div.Controls.Add(html);

      GenericControl head = new GenericControl("head");
      html.Controls.Add(head);

      GenericControl title = new GenericControl("title");
      head.Controls.Add(title);
      LiteralControl script = new LiteralControl(presObj.Name);
      title.Controls.Add(script);

      script = new LiteralControl("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">");
      head.Controls.Add(script);

      // Summary style and content are added only when HandlePrintOk loaded them because the
      // summary box was checked.
      if (summaryStyleStr != "")
      {
        script = new LiteralControl(summaryStyleStr);
        head.Controls.Add(script);
      }

      GenericControl body = new GenericControl("body");
      html.Controls.Add(body);
      body.Style["overflow"] = "auto";
      body.Style["margin"] = "0px";

      if (summaryContStr != "")
      {
        script = new LiteralControl(summaryContStr);
        body.Controls.Add(script);
      }

      for (int i = 0; i < imageFileNames.Count; i++)
      {
        GenericControl imgEl = new GenericControl("img");
        body.Controls.Add(imgEl);
        string fn = imageFileNames[i];
        string src = owner.CreateStreamFilePath(fn, "FEH_SuupresDispositionParam", true);
        imgEl.Attributes["src"] = src;
        imgEl.Style["width"] = ((int)imgSize.Width).ToString(CultureInfo.InvariantCulture) + "mm";
        imgEl.Style["height"] = ((int)imgSize.Height).ToString(CultureInfo.InvariantCulture) + "mm";
        if(i < imageFileNames.Count - 1) imgEl.Style["page-break-after"] = "always";
      }

      string data = "<!DOCTYPE html>" + Environment.NewLine + div.GetInnerHtml();
      string fullPath = Path.Combine(path, fileName);

      File.WriteAllText(fullPath, data, System.Text.Encoding.UTF8);
      // This file is recorded in the model source's TmpFiles, not in presObj.TmpFiles as the other
      // outputs are.
      owner.PresentationManager.ModelSource.TmpFiles.Add(fullPath);

      return fileName;
    }

		/// <summary>
		/// Paper format with a display name and a size in millimetres or tenths of an inch, plus
		/// static lists of all formats and resolutions offered by the dialog.
		/// </summary>
		public class PrintFormat
		{
			private static List<PrintFormat> formats;

			public static List<PrintFormat> Formats
			{
				get { return formats; }
			}

      private static List<int> resolutions;

      public static List<int> Resolutions
      {
        get { return resolutions; }
      }

			/// <summary>
			/// Fills both lists once. Their order fixes the combobox indexes, the default format
			/// indexes 0 and 8, and the default resolution at index 0. Inch sizes are stored in
			/// tenths of an inch, so 85 by 110 is 8.5 by 11 inches.
			/// </summary>
			static PrintFormat()
			{
				formats = null;
        resolutions = null;
				lock (_lockObject)
				{
					formats = new List<PrintFormat>();
					formats.Add(new PrintFormat("Letter (8.5 x 11 inches)", new Size(85, 110), Unit.Inch));
					formats.Add(new PrintFormat("Legal (8.5 x 14 inches)", new Size(85, 140), Unit.Inch));
					formats.Add(new PrintFormat("Ledger (11 x 17 inches)", new Size(110, 170), Unit.Inch));
					formats.Add(new PrintFormat("Super B/Super A3 (13 x 19 inches)", new Size(130, 190), Unit.Inch));
					formats.Add(new PrintFormat("C (17 x 22 inches)", new Size(170, 220), Unit.Inch));
					formats.Add(new PrintFormat("D (22 x 34 inches)", new Size(220, 340), Unit.Inch));
					formats.Add(new PrintFormat("E (34 x 44 inches)", new Size(340, 440), Unit.Inch));
					formats.Add(new PrintFormat("A5 (148 x 210 mm)", new Size(148, 210), Unit.Mm));
					formats.Add(new PrintFormat("A4 (210 x 297 mm)", new Size(210, 297), Unit.Mm));
					formats.Add(new PrintFormat("A3 (297 x 420 mm)", new Size(297, 420), Unit.Mm));
					formats.Add(new PrintFormat("A3+ (329 x 483 mm)", new Size(329, 483), Unit.Mm));
					formats.Add(new PrintFormat("A2 (420 x 594 mm)", new Size(420, 594), Unit.Mm));
					formats.Add(new PrintFormat("A1 (594 x 841 mm)", new Size(594, 841), Unit.Mm));
					formats.Add(new PrintFormat("A0 (841 x 1189 mm)", new Size(841, 1189), Unit.Mm));

          resolutions = new List<int>();
          resolutions.Add(300);
          resolutions.Add(150);
          resolutions.Add(96);

				}
			}

			private string name = "";
			private Unit unit = Unit.Mm;
			
			/// <summary>
			/// aSize must be in millimetres for Unit.Mm and in tenths of an inch for Unit.Inch, as
			/// GetSizeMM assumes.
			/// </summary>
			public PrintFormat(string aName, Size aSize, Unit aUnit)
			{
				name = aName;
				size = aSize;
				unit = aUnit;
			}

			private Size size;

			public Size Size
			{
				get { return size; }
				set { size = value; }
			}

			public string Name
			{
				get { return name; }
				set { name = value; }
			}

			/// <summary>
			/// The name is the text shown for each item in the format combobox.
			/// </summary>
			public override string ToString()
			{
				return name;
			}

      public enum Orientation { Portrait, Landscape }
      public enum Unit { Mm, Inch }

      /// <summary>
      /// One tenth of an inch is 2.54 mm, so inch sizes are multiplied by 2.54. Letter's 85 by 110
      /// gives 215.9 by 279.4 mm; millimetre sizes pass through unchanged.
      /// </summary>
      public SizeF GetSizeMM()
      {
        SizeF res;
        if (unit == Unit.Mm)
          res = (SizeF)size;
        else
          res = new SizeF(size.Width * 2.54f, size.Height * 2.54f);
        return res;
      }

      /// <summary>
      /// Maps the model's current culture to a unit: Centimeter cultures use millimetres, and every
      /// other measurement unit falls back to inches.
      /// </summary>
      public static Unit GetMeasurmentUnits(AlfaModelSource ms)
      {
          AlfaMMCulture cult = ms.MultiCultureManager.MMCultures.Find(ms.MMCulture);
          return cult.MeasurmentUnit == AlfaMMCulture.MeasurmentUnits.Centimeter ? Unit.Mm : Unit.Inch;
      }
    }
	}
}
