/*
 * Builds a whole HTML page as a control tree of one head and one body, both made from the shared
 * ContentProvider, which also keeps the lists of CSS files, script files and header scripts.
 * Callers fill those lists through AddCssFiles, AddJsFiles, AddHeaderScript or AddOnLoadScript
 * before rendering. Render writes the doctype and html tag itself, fills the head with meta,
 * title, icons, style and script links and one combined inline script, renders head and body, and
 * closes the page. In debug mode each listed file is linked on its own; otherwise merged bundle
 * names are linked.
 */
namespace TelbeVo
{
  using System;
  using System.Collections.Generic;
  using System.Web;
  using System.IO;
  using QuanoLix;
  using AlfaCore;
  using ZendeLin;
  using PrideRen;
  using PrideRen.Html;

  public class BriritorWebPage : GenericControl
  {
    /// <summary>
    /// Uses the content provider's scheme when a provider is set; with ContentProvider null it
    /// falls back to AlfaGuiScheme.CurrentScheme, so this getter works without a provider.
    /// </summary>
    public AlfaGuiScheme GuiScheme
    {
      get
            {
                AlfaGuiScheme cs = AlfaGuiScheme.CurrentScheme;
                if (ContentProvider != null)
                    cs = ContentProvider.GuiScheme;
                return cs;
      }
    }

    public const string MobileAppAttributeName = "_appclient";
    /// <summary>
    /// Static alias for BriritorPageStructure.BodyId, the same id CreatePageStructure gives the
    /// body element.
    /// </summary>
    public static string BodyId
    {
      get
      {
        return BriritorPageStructure.BodyId;
      }
    }

    public BriritorWebPage() :
      base("html")
    {

    }

        /// <summary>
        /// Null until CreatePageStructure runs; Render and every Insert method add controls to it,
        /// so they need the structure built first.
        /// </summary>
        protected PageHead head = null;
        private PageBody body = null;
        /// <summary>
        /// Shared with the head and body built in CreatePageStructure, and the source of the file
        /// lists, header scripts, debug flag and no-cache settings; it must be set before the page
        /// is built or rendered.
        /// </summary>
        public IContentProvider ContentProvider = null;
        public PageHead Header
        {
            get { return head; }
            set { head = value; }
        }
    public PageBody Body
    {
      get { return body; }
      set { body = value; }
    }

    /// <summary>
    /// Supplies the bundle names that Render passes to InsertJSIncludes for non-debug mode; here
    /// that is only IncludeFileBuildHandling.MERGED_JS, and a new list is returned on each call.
    /// </summary>
    public List<string> GetMergedFileNames()
    {
      List<string> result = new List<string>();
      result.Add(IncludeFileBuildHandling.MERGED_JS);
      return result;
    }
    /// <summary>
    /// Creates the head and body, both bound to ContentProvider, and adds them as this control's
    /// children; each call creates and adds a fresh pair and replaces the head and body fields.
    /// </summary>
    public void CreatePageStructure()
    {
      head = new PageHead(ContentProvider);
      // The head is added before the body, so RenderChildren writes it first.
      this.Controls.Add(head);
      
      body = new PageBody(ContentProvider);
      // Client scripts look the body up by this id, so it must stay equal to
      // BriritorPageStructure.BodyId.
      body.ID = BriritorPageStructure.BodyId;
      body.Attributes["role"] = "application";
      this.Controls.Add(body);
      body.Style["height"] = "100%";
      // The shield control is the body's first child and is created from the same provider.
      ShieldControl shield = new ShieldControl(ContentProvider);
      body.Controls.Add(shield);

      // A div with the fixed id loginform is placed in the body after the shield and starts hidden
      // through display none.
      GenericControl loginform = new GenericControl("div");
      loginform.ID = "loginform";
      loginform.Style["display"] = "none";
      body.Controls.Add(loginform);
    }



    /// <summary>
    /// Registers the style sheets through AddCssFile; in debug mode InsertCSSIncludes links them in
    /// this order, so later sheets win over earlier ones for rules of equal specificity.
    /// </summary>
    public void AddCssFiles()
    {
      this.AddCssFile("roboto-fontface.css");
      this.AddCssFile("common.css");
      this.AddCssFile("style.css");
      this.AddCssFile("table.css");

      this.AddCssFile("MainToolbar.css");
      this.AddCssFile("DatePicker.css");
      this.AddCssFile("LifecycleEditor.css");
      this.AddCssFile("Slider.css");
      this.AddCssFile("briritordataset.css");
      this.AddCssFile("briritorportfolio.css");
      this.AddCssFile("printform.css");
      this.AddCssFile("sendmailform.css");
      this.AddCssFile("CollaborationPane.css");
            this.AddCssFile("TeamsCollaborationPane.css");
      this.AddCssFile("CharListExplorer.css");
      this.AddCssFile("GuidePagesSys.css");
      this.AddCssFile("Submenu.css");

      this.AddCssFile("DataTable.css");
      this.AddCssFile("PropertyGrid.css");
      this.AddCssFile("PropertyGrid.css");
      this.AddCssFile("AriaDataset.css");
        this.AddCssFile("dx.light.compact.css");
    }

    /// <summary>
    /// Hands the name to the provider's CssFiles list through Adjoin; the name is relative to the
    /// css folder, which InsertCSSFile later puts in front of it.
    /// </summary>
    public void AddCssFile(string aStr)
    {
      ContentProvider.CssFiles.Adjoin(aStr);
    }

    /// <summary>
    /// Registers the script files through AddJsFile. In debug mode they become separate script tags
    /// in this order, and browsers run such tags in document order, so a file must come after those
    /// it needs when it runs. Because the method is virtual, a derived page can replace or extend
    /// the list.
    /// </summary>
    public virtual void AddJsFiles()
    {
      this.AddJsFile("Login.js");
      this.AddJsFile("MainToolbar.js");
      this.AddJsFile("MainSlideInToolbar.js");
      this.AddJsFile("AssistantWindows.js");
      this.AddJsFile("DatePicker.js");
      this.AddJsFile("TimePicker.js");
      this.AddJsFile("Combobox.js");
      this.AddJsFile("EditableCombobox.js");
      this.AddJsFile("ListBoxes.js");
      this.AddJsFile("EditSearch.js");
      this.AddJsFile("FilePicker.js");
      this.AddJsFile("PicturePicker.js");
      this.AddJsFile("ColorPicker.js");
      this.AddJsFile("RadioButtonGroup.js");
      this.AddJsFile("SimpleControls.js");
      this.AddJsFile("ModalDialog.js");
      this.AddJsFile("ReorderControl.js");
      this.AddJsFile("LifecycleEditor.js");
      this.AddJsFile("Utils.js");
      this.AddJsFile("PasswordForm.js");
      this.AddJsFile("CheckboxMessageForm.js");
      this.AddJsFile("CreateBookmark.js");
      this.AddJsFile("Slider.js");
      this.AddJsFile("HelpSelectorForm.js");
      this.AddJsFile("HelpSearchForm.js");
      this.AddJsFile("ViewHelpForm.js");

      this.AddJsFile("Common.js");
      this.AddJsFile("briritorcommon.js");
      this.AddJsFile("POTool.js");
      this.AddJsFile("Messageform.js");
      this.AddJsFile("WaitCompletionForm.js");
      this.AddJsFile("Fileloadforms.js");
      
      this.AddJsFile("briritorview.js");
      this.AddJsFile("Tablecontrol.js");

      this.AddJsFile("DatasetBase.js");
      this.AddJsFile("briritordataset.js");
      this.AddJsFile("DatasetFilter.js");
      this.AddJsFile("Datatable.js");

      this.AddJsFile("briritormatrix.js");
      this.AddJsFile("briritorgantt.js");
      this.AddJsFile("briritordiagram.js");
      this.AddJsFile("briritorexplorer.js");
      this.AddJsFile("briritorprofile.js");

      this.AddJsFile("InplaceEditing.js");

      this.AddJsFile("FusionCharts.js");
      this.AddJsFile("FusionCharts.charts.js");
      this.AddJsFile("alfabusinessgraphic.js");
      this.AddJsFile("alfaportfoliotrendline.js");

      this.AddJsFile("briritorportfolio.js");

      this.AddJsFile("Editorform.js");
      this.AddJsFile("Selectorform.js");
      this.AddJsFile("Exeditorform.js");
      this.AddJsFile("Sselector.js");
      this.AddJsFile("GuidePages.js");
      this.AddJsFile("Submenu.js");
      this.AddJsFile("GuidePageRuntimeHandler.js");
      this.AddJsFile("POToolbar.js");
      this.AddJsFile("Shield.js");
      this.AddJsFile("BookmarkPane.js");
      this.AddJsFile("Customize.js");
      this.AddJsFile("Legendform.js");
      this.AddJsFile("PublicationPO.js");
      this.AddJsFile("Printform.js");
      this.AddJsFile("ExportFormatForm.js");
      this.AddJsFile("Sendmailform.js");
      
      this.AddJsFile("AboutDialog.js");
      this.AddJsFile("Sbobjectview.js");
      this.AddJsFile("Silver-pivot.js");
      this.AddJsFile("CollaborationPane.js");
      this.AddJsFile("PanelControl.js");
      this.AddJsFile("Navigationselectorform.js");
      this.AddJsFile("CharListExplorer.js");
      this.AddJsFile("Treediagram.js");
      this.AddJsFile("Gallerydiagram.js");
      this.AddJsFile("Calendarpo.js");

      this.AddJsFile("DevExpressPivot.js");
      this.AddJsFile("PropertyGrid.js");
      this.AddJsFile("AriaDataset.js");
      this.AddJsFile("briritorwidget.js");
      this.AddJsFile("SplashScreenBuilder.js");
      this.AddJsFile("ChatBot.js");
        this.AddJsFile("Speech2Text.js");
        this.AddJsFile("HelpBot.js");
        this.AddJsFile("FeedbackBot.js");
        this.AddJsFile("VisibleResponseBot.js");
        this.AddJsFile("FeedbackSameObjectBot.js");
        this.AddJsFile("GuidedNavigation.js");
      this.AddJsFile("ObjectNavigator.js");
      this.AddJsFile("MultiEditSearch.js");
      this.AddJsFile("briritorpublicationservices.js");

      this.AddJsFile("devexpdashboardcontrol.js");
      this.AddJsFile("SkypeClient.js");
      this.AddJsFile("SetNameForm.js");
      this.AddJsFile("alfawordscloud.js");
      this.AddJsFile("CardsViewControl.js");


        this.AddJsFile("ServerPolling.js");
        this.AddJsFile("SimpleTabControl.js");
        this.AddJsFile("DevExpBasedHtmlEditor.js");
        this.AddJsFile("devexpress/jquery.min.js");
        this.AddJsFile("devexpress/dx-quill.min.js");
        this.AddJsFile("devexpress/dx.all.js");
        this.AddJsFile("AlfaDevExpressChart.js");
    }

    /// <summary>
    /// Adds the name to the provider's ScriptFiles list through Adjoin; names are relative to the
    /// js folder and may include a subfolder, as devexpress/jquery.min.js does.
    /// </summary>
    public void AddJsFile(string aStr)
    {
      ContentProvider.ScriptFiles.Adjoin(aStr);
    }

    /// <summary>
    /// Scripts are only collected here; InsertScriptsIntoHeader reads the list during Render, so a
    /// script added after rendering is not emitted.
    /// </summary>
    public void AddHeaderScript(ClientScript aScript)
    {
      ContentProvider.HeaderScripts.Add(aScript);
    }
    /// <summary>
    /// Writes the doctype and the opening html tag directly, because Render renders only the
    /// children and not this control's own html tag; the root element gets full height and no
    /// margin.
    /// </summary>
    public void StartHtmlPageMarkup(TextWriter writer)
    {
      writer.WriteLine("<!DOCTYPE html>");
      writer.WriteLine("<html style=\"height:100%;margin:0px\">");
    }
    /// <summary>
    /// Closes what StartHtmlPageMarkup opened: it writes a small script that assigns an empty
    /// window.onunload handler, then the closing html tag, so it must run after the children are
    /// rendered.
    /// </summary>
    public void EndHtmlPageMarkup(TextWriter writer)
    {
      writer.WriteLine("");
      writer.WriteLine("<script type=\"text/javascript\" language=\"javascript\">");
      writer.WriteLine("  window.onunload = function(){};");
      writer.WriteLine("</script>");
      writer.WriteLine("</html>");
    }
    /// <summary>
    /// Asks the head to create a meta element that tells Internet Explorer to use its newest
    /// document mode; Render calls this first, so the tag comes early in the head.
    /// </summary>
    public void InsertMetaTagForIE()
    {
      GenericControl ctrl = head.CreateControl("meta");
      ctrl.Attributes["http-equiv"] = "X-UA-Compatible";
      ctrl.Attributes["content"] = "IE=edge";
    }

    /// <summary>
    /// Reports the provider's web virtual root as the template source directory, so this getter
    /// needs ContentProvider set.
    /// </summary>
    public override string TemplateSourceDirectory
    {
      get
      {
        return ContentProvider.GetWebVirtualRoot();
      }
    }
    /// <summary>
    /// Builds the head and body when the control framework asks for child controls.
    /// </summary>
    protected override void CreateChildControls()
    {
      CreatePageStructure();
    }
    /// <summary>
    /// Public wrapper that lets outside code run the protected OnPreRender step with the given
    /// arguments.
    /// </summary>
    public void ExecuteOnPreRender(EventArgs e)
    {
      OnPreRender(e);
    }

    /// <summary>
    /// Public wrapper around the protected RenderChildren, which writes the head and body without
    /// the markup that Render adds around them.
    /// </summary>
    public void ExecuteRenderChildren(TextWriter writer)
    {
      RenderChildren(writer);
    }

    /// <summary>
    /// Produces the whole page in one pass: opening markup, head filling, children, closing markup.
    /// The head must already exist, and the file lists and header scripts must already be
    /// registered, because they are read here.
    /// </summary>
    protected override void Render(TextWriter writer)
    {
      try
      {
        StartHtmlPageMarkup(writer);

        // Each call appends to the head's controls, so the head renders meta, title, icons, style
        // links, script links, the two runtime style elements, and last the combined inline script
        // after the includes it may call.
        InsertMetaTagForIE();
        InsertTitle(ContentProvider.SolutionTitle);
        InsertIcons(this.owner.GetWebVirtualRoot() + "/favicon.ico");
        InsertCSSIncludes();
        // GetMergedFileNames is passed as a delegate and is only called in non-debug mode.
        this.InsertJSIncludes(this.GetMergedFileNames);
        CreateRuntimeStyleElements();
        InsertScriptsIntoHeader();

        // Renders the head and then the body between the markup written by hand.
        base.RenderChildren(writer);
        EndHtmlPageMarkup(writer);
      }
      finally
      {
      }
    }

    /// <summary>
    /// Links script files. In debug mode each name in the provider's ScriptFiles is linked in list
    /// order. Otherwise the names from the given function are linked first, followed by
    /// IncludeFileBuildHandling.MERGED_JS_EXCLUDED, so with the default function MERGED_JS comes
    /// first and each excluded file follows it.
    /// </summary>
    public void InsertJSIncludes(Func<IEnumerable<String>> aGetMergedFileNamesFn)
    {
      if (ContentProvider.IsApplicationDebugMode == true)
      {
        for (int i = 0; i < ContentProvider.ScriptFiles.Count; i++)
        {
          string fileName = ContentProvider.ScriptFiles[i];
          InsertJSFile(fileName);
        }
      }
      else
      {
        var files = aGetMergedFileNamesFn();
        foreach (string file in files)
        {
          InsertJSFile(file);
        }
        foreach (string file in IncludeFileBuildHandling.MERGED_JS_EXCLUDED)
        {
          InsertJSFile(file);
        }
      }
    }

    /// <summary>
    /// Builds the src from the js folder and the name; Path.Combine may use a backslash, which
    /// Replace turns into a slash. Example: devexpress/jquery.min.js gives
    /// js/devexpress/jquery.min.js, and with UseNcUrlParam true and NoCacheParam abc it becomes
    /// js/devexpress/jquery.min.js?nc=abc.
    /// </summary>
    private void InsertJSFile(string fileName)
    {
      string noCacheParam = ContentProvider.NoCacheParam;
      GenericScriptControl script = new GenericScriptControl();
      script.Src = Path.Combine("js", fileName).Replace("\\", "/") + ((ContentProvider.UseNcUrlParam == true) ? ("?nc=" + noCacheParam) : "");
      head.Controls.Add(script);
    }

    /// <summary>
    /// Links style sheets the same way as scripts: every name in CssFiles in list order when
    /// debugging, otherwise only the single merged sheet IncludeFileBuildHandling.MERGED_CSS.
    /// </summary>
    public void InsertCSSIncludes()
    {
      if (ContentProvider.IsApplicationDebugMode == true)
      {
        for (int i = 0; i < ContentProvider.CssFiles.Count; i++)
        {
          string fileName = ContentProvider.CssFiles[i];
          InsertCSSFile(fileName);
        }
      }
      else
      {
        InsertCSSFile(IncludeFileBuildHandling.MERGED_CSS);
      }
    }
    /// <summary>
    /// Uses the same URL rule as InsertJSFile under the css folder: common.css with the no-cache
    /// parameter on and value abc becomes css/common.css?nc=abc, and without it just
    /// css/common.css.
    /// </summary>
    public void InsertCSSFile(string fileName)
    {
      string noCacheParam = ContentProvider.NoCacheParam;
      StyleLinkControl styleInclude = new StyleLinkControl();
      styleInclude.HRef = Path.Combine("css", fileName).Replace("\\","/") + ((ContentProvider.UseNcUrlParam == true) ? ("?nc=" + noCacheParam) : "");
      head.Controls.Add(styleInclude);
    }

    /// <summary>
    /// Adds two empty text/css style elements to the head with the ids
    /// BriritorPageStructure.RuntimeStyleId and _gpdesigncss; only their ids and type are set here.
    /// </summary>
    public void CreateRuntimeStyleElements()
    {
      GenericControl ctrl = head.CreateControl("style");
      ctrl.Attributes["type"] = "text/css";
      ctrl.ID = BriritorPageStructure.RuntimeStyleId;

      ctrl = head.CreateControl("style");
      ctrl.Attributes["type"] = "text/css";
      ctrl.ID = "_gpdesigncss";
    }
    /// <summary>
    /// Adds both a shortcut icon control and an icon control for the same path; Render passes the
    /// virtual root plus /favicon.ico.
    /// </summary>
    public void InsertIcons(string path)
    {
      ShortcutIconControl favicon = new ShortcutIconControl(path);
      head.Controls.Add(favicon);
      IconControl icon = new IconControl(path);
      head.Controls.Add(icon);
    }
    /// <summary>
    /// Adds the title control; Render passes the provider's SolutionTitle.
    /// </summary>
    public void InsertTitle(string value)
    {
      TitleControl title = new TitleControl(value);
      head.Controls.Add(title);
    }
    /// <summary>
    /// Sorts by group and then type, and joins the bodies of each kind into one block. Global code
    /// runs inline; onload code is wrapped in BodyOnLoad and wired to the body's onload attribute.
    /// Page-show and page-hide code is wired to the window's pageshow and pagehide events.
    /// When all blocks are empty, no script element is emitted.
    /// </summary>
    public void InsertScriptsIntoHeader()
    {
      // The order comes from ClientScript.CompareTo; scripts equal in both group and type compare
      // as 0, whatever their bodies.
      this.ContentProvider.HeaderScripts.Sort();
      string globalScriptBlock = "";
      string onloadScriptBlock = "";
      string pageHideScriptBlock = "";
      string PageShowScriptBlock = "";
      for (int i = 0; i < this.ContentProvider.HeaderScripts.Count; i++)
      {
        ClientScript anObj = this.ContentProvider.HeaderScripts[i];
        // Each body is appended with a trailing newline to the block for its type; a type matching
        // none of these four cases adds nothing.
        switch (anObj.ScriptType)
        {
          case ScriptType.Global:
            globalScriptBlock = globalScriptBlock + anObj.Body + Environment.NewLine;
            break;
          case ScriptType.Onload:
            onloadScriptBlock = onloadScriptBlock + anObj.Body + Environment.NewLine;
            break;
          case ScriptType.PageShow:
            PageShowScriptBlock = PageShowScriptBlock + anObj.Body + Environment.NewLine;
            break;
          case ScriptType.PageHide:
            pageHideScriptBlock = pageHideScriptBlock + anObj.Body + Environment.NewLine;
            break;
        }
      }

      // Example: global bodies a and b give a newline, a, newline, b, newline and one more
      // newline; an onload body c then adds a BodyOnLoad function containing c. Global code always
      // comes before the wrapped blocks.
      string scriptElement = "";
      if (!string.IsNullOrEmpty(globalScriptBlock))
        scriptElement = Environment.NewLine + globalScriptBlock + Environment.NewLine;

      if (!string.IsNullOrEmpty(onloadScriptBlock))
      {     
        scriptElement += "function BodyOnLoad()" + Environment.NewLine + "{" + Environment.NewLine + onloadScriptBlock + "}" + Environment.NewLine;
        // The body's onload attribute is set only when some onload code exists, and this needs the
        // body created by CreatePageStructure.
        this.body.Attributes["onload"] = "BodyOnLoad();";
      }

      // Both listener wrappers receive the event as e, so the joined bodies can read it.
      if (!string.IsNullOrEmpty(PageShowScriptBlock))
        scriptElement += "window.addEventListener(\"pageshow\", function(e)" + Environment.NewLine + "{" + Environment.NewLine + PageShowScriptBlock + "}, false);" + Environment.NewLine;

      if (!string.IsNullOrEmpty(pageHideScriptBlock))
        scriptElement += "window.addEventListener(\"pagehide\", function(e)" + Environment.NewLine + "{" + Environment.NewLine + pageHideScriptBlock + "}, false);" + Environment.NewLine;

      if (!string.IsNullOrEmpty(scriptElement))
      {
        GenericScriptControl scriptControl = new GenericScriptControl();
        this.head.Controls.Add(scriptControl);
        LiteralControl linkControl = new LiteralControl(scriptElement);
        scriptControl.Controls.Add(linkControl);
      }
    }
    /// <summary>
    /// Registers the standard start-up scripts for the application. Global scripts create
    /// window.ajaxObject, window.eventManager, the guide page handler and other globals, and wire
    /// pageshow and pagehide listeners; one Onload script then sets up the tab's sub-session, tags
    /// the ajax request object and runs aCustomScriptText. Both arguments go into the script text
    /// as given. Each call adds the whole set again.
    /// </summary>
    public void AddOnLoadCustomScript(string aCustomScriptText, string aServerSubsessionId)
    {
      ClientScript cs = new ClientScript(ScriptType.Global, ScriptGroup.First, "window.ajaxObject = new AlfaAjax();");
      this.AddHeaderScript(cs);

      // The provider code from AjaxReflectionMap is inserted in single quotes into the
      // EventManager constructor call.
      string providerCode = TelbeVo.AjaxReflection.AjaxReflectionMap.GetProviderCode(ContentProvidersEnum.ApplicationContentProvider);
      string customScriptBlock = "window.eventManager = new EventManager('" + providerCode + "');" + Environment.NewLine;

      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, customScriptBlock);
      AddHeaderScript(cs);

      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, "var _shield = null;");
      AddHeaderScript(cs);

      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, "window.dropDownZ = " + 24100.ToString(System.Globalization.CultureInfo.InvariantCulture) + ";");
      AddHeaderScript(cs);

      // The method code for HandleEvent is stored on EventManager.prototype.hndm, so every
      // EventManager instance sees it.
      string methodCode = AjaxReflection.AjaxReflectionMap.GetMethodCode("HandleEvent");
      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, "EventManager.prototype.hndm = '" + methodCode + "'");
      AddHeaderScript(cs);

      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, "window.guidePageHandler = new GuidePageRuntimeHandler('guidePageHandler');");
      AddHeaderScript(cs);

      // The global scripts from FlowPanelControl, POTool and DatasetInplaceFilterControl are added
      // unchanged.
      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, FlowPanelControl.GetGlobalScript());
      AddHeaderScript(cs);

      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, POTool.GetGlobalScript());
      AddHeaderScript(cs);

      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, DatasetInplaceFilterControl.GetGlobalInitScript());
      this.AddHeaderScript(cs);

      // Only when AlfaRunTimeEnv.UseSkypeSDK is true are two external scripts requested through
      // dynamicallyLoadScript.
      if (AlfaRunTimeEnv.UseSkypeSDK == true)
      {
        string output = "dynamicallyLoadScript(\"//ajax.aspnetcdn.com/ajax/jQuery/jquery-1.10.2.min.js\");" + Environment.NewLine +
          "dynamicallyLoadScript(\"//swx.cdn.skype.com/shared/v/1.2.15/SkypeBootstrap.min.js\");" + Environment.NewLine;

        cs = new ClientScript(ScriptType.Global, ScriptGroup.First, output);
        AddHeaderScript(cs);
      }

      // OnPageShow passes the event to CheckIfPageCacheOnPageShow and OnPageHide calls
      // RemoveSubSessionCookie; empty onload and onunload handlers are also assigned.
      customScriptBlock = " window.addEventListener(\"pageshow\", OnPageShow, false);" + Environment.NewLine;
      customScriptBlock += "function OnPageShow(e) { CheckIfPageCacheOnPageShow(e); }" + Environment.NewLine;
      customScriptBlock += "window.addEventListener(\"pagehide\", OnPageHide, false);" + Environment.NewLine;
      customScriptBlock += "function OnPageHide(e) { RemoveSubSessionCookie(); };" + Environment.NewLine;

      customScriptBlock += "window.onload = function() {}; " + Environment.NewLine;
      customScriptBlock += "window.onunload = function(){};" + Environment.NewLine;
      cs = new ClientScript(ScriptType.Global, ScriptGroup.First, customScriptBlock);
      AddHeaderScript(cs);

      // The onload code runs inside try, and the catch shows any error message in an alert,
      // including errors from aCustomScriptText.
      customScriptBlock = "";
      customScriptBlock += "try {" + Environment.NewLine;
      customScriptBlock += "BlockBackspace();" + Environment.NewLine;
      customScriptBlock += "Shield.prototype.Create();" + Environment.NewLine;

      customScriptBlock += "ShowShield(true);" + Environment.NewLine;

      // Sub-session choice: a tab with no stored subsessionid takes the server id, while a tab
      // whose stored id fails CheckSubSessionCookie is marked as a new tab. Example: a stored id X
      // that fails the check is kept for now, and the new-tab block below then switches storage to
      // the server id S.
      customScriptBlock += "var aServerSubSessionId = '" + aServerSubsessionId + "'" + Environment.NewLine;
      customScriptBlock += "var aClientSubSessionId = sessionStorage.getItem('subsessionid');" + Environment.NewLine;
      customScriptBlock += "var aNewTab = 0; " + Environment.NewLine;
      customScriptBlock += "if ( !aClientSubSessionId ) " + Environment.NewLine;
      customScriptBlock += "  aClientSubSessionId = aServerSubSessionId;" + Environment.NewLine;
      customScriptBlock += "else if ( !CheckSubSessionCookie(aClientSubSessionId) ) { " + Environment.NewLine;
      customScriptBlock += "  aNewTab = 1;" + Environment.NewLine;
      customScriptBlock += "}" + Environment.NewLine;
      customScriptBlock += "  sessionStorage.setItem('subsessionid', aClientSubSessionId);" + Environment.NewLine;
      customScriptBlock += "  SetSubSessionCookie();" + Environment.NewLine;

      string globalWebAppMode = this.ContentProvider.GlobalWebAppMode.ToString();
      customScriptBlock += ("_appMode = '" + globalWebAppMode + "';") + System.Environment.NewLine;

      // sp_tag is set before the new-tab block, so in the example above requests carry X as sp_tag
      // and S as new_subsession.
      customScriptBlock += "window.ajaxObject.requestObject.setAttribute('sp_tag', aClientSubSessionId);" + Environment.NewLine;
      customScriptBlock += "window.ajaxObject.requestObject.setAttribute('url', document.location.href);" + Environment.NewLine;

      customScriptBlock += AudioSupport.GetOnloadInitScript();
      customScriptBlock += "if ( aNewTab > 0 ) {" + Environment.NewLine;
      customScriptBlock += "  window.ajaxObject.requestObject.setAttribute('new_subsession', aServerSubSessionId);" + Environment.NewLine;
      customScriptBlock += "  sessionStorage.setItem('subsessionid', aServerSubSessionId);" + Environment.NewLine;
      customScriptBlock += "  SetSubSessionCookie();" + Environment.NewLine;
      customScriptBlock += "}" + Environment.NewLine;
      // The literal mainbody matches BriritorPageStructure.BodyId.
      customScriptBlock += "CreateFirstModalLayer('mainbody');" + Environment.NewLine;
      // The caller's text runs last inside the try, after the sub-session setup and the request
      // attributes.
      customScriptBlock += aCustomScriptText + Environment.NewLine;
      customScriptBlock += "}" + Environment.NewLine;
      customScriptBlock += "catch (exeption) {" + Environment.NewLine;
      customScriptBlock += "alert(exeption.message); }" + Environment.NewLine;
      cs = new ClientScript(ScriptType.Onload, ScriptGroup.First, customScriptBlock);
      AddHeaderScript(cs);
    }

    /// <summary>
    /// Turns a provider type and a method name into codes through AjaxReflectionMap, builds the
    /// standard call with MakeStandardOnLoadScript and registers it through AddOnLoadCustomScript
    /// with a fresh server sub-session id from AlfaGuid.New().
    /// </summary>
    public void AddOnLoadScript(Type aContentProviderClass, string aContentProviderMethod, bool bAsync = true)
    {
      string customScriptBlock = MakeStandardOnLoadScript(
        TelbeVo.AjaxReflection.AjaxReflectionMap.GetProviderCode(aContentProviderClass),
        TelbeVo.AjaxReflection.AjaxReflectionMap.GetMethodCode(aContentProviderMethod), bAsync);

      string aServerSubSessionId = AlfaGuid.New();
      AddOnLoadCustomScript(customScriptBlock, aServerSubSessionId);
    }

    /// <summary>
    /// Returns one call statement. Example: (P1, M2, false) gives window.ajaxObject.Call('P1',
    /// 'M2', 'window.eventManager.ProcessContentResponse', false); and bAsync true puts true in the
    /// last argument.
    /// </summary>
    public static string MakeStandardOnLoadScript(string aContentProviderClass, string aContentProviderMethod, bool bAsync = true)
    {
      string customScriptBlock = string.Format("window.ajaxObject.Call('{0}', '{1}', 'window.eventManager.ProcessContentResponse', {2});",
      aContentProviderClass, aContentProviderMethod, (bAsync == true) ? "true" : "false");
      return customScriptBlock;
    }
  }
}
