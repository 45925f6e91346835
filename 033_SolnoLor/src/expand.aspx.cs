using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using QuanoLix;
using TelbeVo;
using SolnoLor.Common;
using TelbeVo.AjaxReflection;


namespace SolnoLor
{
/// <summary>
/// AlfaExpand
/// Expand designer html page.
/// </summary>
public partial class Expand : HtmlPage
{
    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load( object sender, EventArgs e )
    {
        // The response header is created before the browser check for every page load.
        IAlfaRequestContext context = new AlfaWebRequestContext( Context );
        ResponseHelper.CreatePageResponseHeader( context );
        CheckBrowserVersionValid();
    }


    #region Members
    /// <summary>
    /// Add java script files.
    /// </summary>
    public override void AddJsFiles()
    {
        // Base scripts load first; the designer scripts after them rely on them.
        base.AddJsFiles();
        AddJsFile( "expand.js" );
        AddJsFile( "DesignTreeControl.js" );
        AddJsFile( "PropertyGrid.js" );
        AddJsFile( "AQLBuilder.js" );
        AddJsFile( "ClassPropSelector.js" );
        AddJsFile( "viewdesigner.js" );
        AddJsFile( "reportdesigner.js" );
        AddJsFile( "GPD.js" );
        AddJsFile( "GPDAddTopicDlg.js" );
        AddJsFile( "TextInputDialog.js" );
        AddJsFile( "ddscroll.js" );
        AddJsFile( "ddsupport.js" );
        AddJsFile( "dd.js" );
        AddJsFile( "dddraw.js" );
        AddJsFile( "ddfunc.js" );
        AddJsFile( "ddlinkf.js" );
        AddJsFile( "ddctrl.js" );
        AddJsFile( "BSplineDesigner.js" );
    }


    /// <summary>
    /// Add css files.
    /// </summary>
    public override void AddCssFiles()
    {
        base.AddCssFiles();
        AddCssFile( "expand.css" );
        AddCssFile( "PropertyGrid.css" );
        AddCssFile( "GPD.css" );
        AddCssFile( "dd.css" );
        AddCssFile( "viewdesigner.css" );
    }

    
    /// <summary>
    /// Add Header scripts like initialization code.
    /// </summary>
    protected override void AddHeaderScripts()
    {
        #region Content Provider
        // The content provider's CreateContent runs on client load, building the designer page on
        // the server.
        AddOnLoadScript( typeof( ExpandContentProvider ), "CreateContent" , true );

        // The client is told which content provider handles its later requests.
        string assignContentProviderScript = AjaxReflectionMap.GetClienAssignContentProviderScript( typeof( ExpandContentProvider ) );
        ClientScript cs = new ClientScript( ScriptType.Global , ScriptGroup.First , assignContentProviderScript );
        AddHeaderScript( cs );
        #endregion Content Provider
    }


    /// <summary>
    /// Gets all file names which will be merged.
    /// </summary>
    /// <returns></returns>
    protected override List<string> GetMergedFileNames()
    {
        List<string> result = base.GetMergedFileNames();
        // The expand script bundle is merged in addition to the base files.
        result.Add( IncludeFileBuildHandling.EXPAND_JS );

        return result;
    }
    #endregion Members
}
}
