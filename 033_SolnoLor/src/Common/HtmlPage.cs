/*
 * An ASP.NET page that builds its markup through one BriritorWebPage instance and forwards most
 * structural and rendering calls to it. CreateChildControls makes a ContentProvider for the
 * request and session, builds the page structure, and then either shows the application's init
 * error or sends mobile clients on an Expand page to InvalidBrowser.aspx. OnPreRender registers
 * CSS, JS and header scripts, and Render writes the head in a fixed order before rendering
 * children and closing the markup. Subclasses change the output by overriding the virtual Add and
 * Insert hooks.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using QuanoLix;
using TelbeVo;
using PrideRen.Html;

namespace SolnoLor.Common
{
  /// <summary>
  /// ASP.NET страница, която делегира изграждането и визуализирането на HTML към BriritorWebPage.
  /// </summary>
  public class HtmlPage : System.Web.UI.Page
  {
    private readonly BriritorWebPage _briritorWebPage = new BriritorWebPage();


    /// <summary>
    /// The provider is stored on the delegate page, so this page and BriritorWebPage always see the
    /// same provider.
    /// </summary>
    protected IContentProvider contentProvider
    {
      get { return _briritorWebPage.ContentProvider; }
      set { _briritorWebPage.ContentProvider = value; }
    }

    public static string BodyId { get { return "mainbody"; } }
    public PageHead Header { get { return _briritorWebPage.Header; } }
    public PageBody Body { get { return _briritorWebPage.Body; } }



    public AlfaGuiScheme GuiScheme
    {
      get
      {
        // Before CreateChildControls sets a provider, this falls back to
        // AlfaGuiScheme.CurrentScheme.
        return (contentProvider != null ? contentProvider.GuiScheme : AlfaGuiScheme.CurrentScheme);
      }
    }

    protected virtual List<string> GetMergedFileNames()
    {
      return _briritorWebPage.GetMergedFileNames();
    }

    protected override void CreateChildControls()
    {
      IAlfaRequestContext alfaContext = new AlfaWebRequestContext(this.Context);
      IAlfaSessionState alfaSessionState = new AlfaWebSessionState(this.Context.Session);
      contentProvider = new ContentProvider(alfaContext, alfaSessionState);

      // The error span below is created through Body, so the structure is built first.
      CreatePageStructure();
      // When the application failed to start, only the init error message is shown, in a span with
      // class app_init_error, and the mobile check is skipped.
      if(AlfaWebApplication.InitError!=null)
      {
        GenericControl pnlError = (GenericControl) _briritorWebPage.Body.CreateControl("span");
        pnlError.AddClass("app_init_error");
        pnlError.InnerText = AlfaWebApplication.InitError.Message;
      }
      else
      {
        // Only Expand pages are redirected for mobile clients; the session flag expand_from_app is
        // set before the transfer so the target page can read it.
        if(MobileApplicationHelper.CheckMobileClient(Request.Headers, Request.UserAgent, contentProvider.Session))
        {
          if(this is Expand)
          {
            Session["expand_from_app"]=true;
            Server.Transfer("InvalidBrowser.aspx");
          }
        }
      }

    }

    protected void CreatePageStructure()
    {
      _briritorWebPage.CreatePageStructure();
    }


    protected virtual void AddLoginForm()
    {

    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      _briritorWebPage.ExecuteOnPreRender(e);
      // Failures while adding includes or scripts are logged at debug level and swallowed, so
      // rendering still goes ahead.
      try
      {
        AddCssFiles();
        AddJsFiles();
        AddHeaderScripts();
      }
      catch(Exception ex)
      {
        LogHelper.WriteDebug(LogSubjects.Presentation, "HtmlPage OnPreRender exception", ex);
      }
    }

    public virtual void AddJsFiles()
    {
      _briritorWebPage.AddJsFiles();
    }

    public virtual void AddCssFiles()
    {
      _briritorWebPage.AddCssFiles();
    }

    public void AddCssFile(string aFileName)
    {
      _briritorWebPage.AddCssFile(aFileName);
    }

    public void AddJsFile(string aStr)
    {
      _briritorWebPage.AddJsFile(aStr);
    }

    protected virtual void AddHeaderScripts()
    {
    }

    public void AddHeaderScript(ClientScript aScript)
    {
      _briritorWebPage.AddHeaderScript(aScript);
    }

    /// <summary>
    /// Head content goes out as title, IE meta tag, favicon, CSS, JS, runtime style elements and
    /// header scripts, then the child controls and the closing markup.
    /// </summary>
    protected override void Render(HtmlTextWriter writer)
    {
      try
      {
        _briritorWebPage.StartHtmlPageMarkup(writer);
        InsertTitle(AlfaWebApplication.SolutionTitle);
        _briritorWebPage.InsertMetaTagForIE();
        InsertIcons(ResolveUrl("~/favicon.ico"));
        InsertCSSIncludes();
        InsertJSIncludes();
        CreateRuntimeStyleElements();
        InsertScriptsIntoHeader();

        _briritorWebPage.ExecuteRenderChildren(writer);
        _briritorWebPage.EndHtmlPageMarkup(writer);
      }
      finally
      {
      }
    }

    protected virtual void InsertJSIncludes()
    {
      // GetMergedFileNames is passed as a delegate, so a subclass override decides the merged file
      // list.
      _briritorWebPage.InsertJSIncludes(GetMergedFileNames);
    }

    protected virtual void InsertCSSIncludes()
    {
      _briritorWebPage.InsertCSSIncludes();
    }

    protected void CreateRuntimeStyleElements()
    {
      _briritorWebPage.CreateRuntimeStyleElements();
    }


    protected virtual void InsertIcons(string path)
    {
      _briritorWebPage.InsertIcons(path);
    }

    protected virtual void InsertTitle(string value)
    {
      _briritorWebPage.InsertTitle(value);
    }

    protected virtual void InsertScriptsIntoHeader()
    {
      _briritorWebPage.InsertScriptsIntoHeader();
    }


    protected void AddOnLoadCustomScript(string aCustomScriptText, string aServerSubsessionId)
    {
      _briritorWebPage.AddOnLoadCustomScript(aCustomScriptText, aServerSubsessionId);
    }

    protected void AddOnLoadScript(Type aContentProviderClass, string aContentProviderMethod, bool bAsync = true)
    {
      _briritorWebPage.AddOnLoadScript(aContentProviderClass, aContentProviderMethod, bAsync);
    }


    public static string MakeStandardOnLoadScript(string aContentProviderClass, string aContentProviderMethod, bool bAsync = true)
    {
      return BriritorWebPage.MakeStandardOnLoadScript(aContentProviderClass, aContentProviderMethod, bAsync);
    }

    protected void CheckBrowserVersionValid()
    {
      // The check does nothing unless AlfaWebApplication.BrowserCheck is set.
      if(!AlfaWebApplication.BrowserCheck) return;

      //Of course NOT THE BEST WAY TO CHECK BROWSER CAPABILITIES BUT this will do for now.

      System.Web.HttpBrowserCapabilities  bc=Request.Browser;
      // Minimum major versions: Chrome 37, Safari 7, Firefox 24, Internet Explorer 11; any browser
      // reported as "Mozilla" also passes.
      bool bIsValid=(bc.Browser=="Chrome" && bc.MajorVersion>=37) ||
                     (bc.Browser=="Safari" && bc.MajorVersion>=7) ||
                     (bc.Browser=="Firefox" && bc.MajorVersion>=24) ||
                     (bc.Browser=="InternetExplorer" && bc.MajorVersion>=11);

      bIsValid |= bc.Browser=="Mozilla";

      if (!bIsValid) //use brute for to check for chrome mobile
      {
        if  (bc.MobileDeviceManufacturer=="Apple")
        {
          string agent=Request.UserAgent;
          // Chrome on iOS is found by its "CriOS/" token; the token must not start the user agent,
          // since pos must be above 0.
          int pos=agent.IndexOf("CriOS/");
          if(pos>0)
          {
            // The text between "CriOS/" and the next dot is the major version, e.g.
            // "CriOS/38.0.2125" gives "38", and 38 >= 37 passes.
            agent=agent.Substring(pos+"CriOS/".Length);
            agent=agent.Substring(0, agent.IndexOf('.'));
            int major=0;
            if(int.TryParse(agent, out major))
            {
              bIsValid=major>=37;
            }
          }
        }
      }



      if (!bIsValid)
      {
        // Browsers that fail every test are transferred to InvalidBrowser.aspx.
        Server.Transfer("InvalidBrowser.aspx");
      }
    }
  }
}
