/*
 * Sets the default layout for views in the HelpPage area. The view engine runs this start page
 * before a view, and Execute assigns the shared _Layout.cshtml as Layout, so those views render
 * inside it unless they set their own. The class derives from ViewStartPage and exposes the
 * running application object through a typed property. The using directives bring the MVC, Ajax,
 * HTML and WebPages helper namespaces into scope for the page code.
 */
namespace ASP {
    #line 1 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    
    #line 2 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    
    #line 3 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    
    #line 4 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    
    #line 5 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web;
    
    #line default
    #line hidden
    
    #line 8 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.Mvc;
    
    #line default
    #line hidden
    
    #line 9 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.Mvc.Ajax;
    
    #line default
    #line hidden
    
    #line 10 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.Mvc.Html;
    
    #line default
    #line hidden
    
    #line 4 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.SessionState;
    
    #line default
    #line hidden
    
    #line 5 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.UI;
    
    #line default
    #line hidden
    
    #line 6 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.UI.HtmlControls;
    
    #line default
    #line hidden
    
    #line 7 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.WebPages;
    
    #line default
    #line hidden
    
    #line 8 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    using System.Web.WebPages.Html;
    
    #line default
    #line hidden
    
    #line 15 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    
    #line 17 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
    
    #line default
    #line hidden
    
    public class _Page_Areas_HelpPage_Views__ViewStart_cshtml : System.Web.Mvc.ViewStartPage {
        
        #line hidden
        public _Page_Areas_HelpPage_Views__ViewStart_cshtml() {
        }
        protected global_asax ApplicationInstance {
            get {
                // The cast is explicit, so it throws InvalidCastException if the context's
                // application object is not a global_asax.
                return ((global_asax)(this.Context.ApplicationInstance));
            }
        }
        /// <summary>
        /// Sets Layout and writes no markup, so its only effect is the layout choice for the view
        /// it precedes.
        /// </summary>
        public override void Execute() {
            
            #line 3 "..\..\Areas\HelpPage\Views\_ViewStart.cshtml"
  
    // The tilde path is resolved from the application root, so the area's views share the
    // site-wide layout rather than one inside the area folder.
    this.Layout = "~/Views/Shared/_Layout.cshtml";

            
            #line default
            #line hidden
        }
    }
}
#pragma warning restore 1591
