/*
 * Serves the PM designer page on the server: it builds the page content, routes client events to
 * the AlfaPMDesigner that sent them, and accepts uploaded XML files. CreateContent resets the
 * presentation manager and App and then creates the designer. The event handlers do not use that
 * field; they find the designer through each event's Sender, or through the property grid's
 * GridOwner. HandleEventInternal sorts events by type and passes explorer menu commands to
 * HandleExplorerMenuEvent. That method opens a view, editor, wizard or selector tool, hands the
 * command to the presentation manager, or runs the designer's ExecuteMenuCommand. Commands needing
 * confirmation raise a Yes/No question tagged with the command, and AfterEditEvent resumes listed
 * commands after an edit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuanoLix;
using PrideRen; 
using PrideRen.Expand;
using ZendeLin;
using SolnoLor.Common;
using AlfaCore;
using TelbeVo;
using TelbeVo.AjaxReflection;

namespace SolnoLor
{
/// <summary>
/// PM designer content provider.
/// </summary>
public class PMDesignerContentProvider : DesignerContentProvider
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PMDesignerContentProvider"/> class.
    /// </summary>
    /// <param name="aContext">The Briritor request context.</param>
    /// <param name="aSessionState">State of the session.</param>
    public PMDesignerContentProvider( IAlfaRequestContext aContext, IAlfaSessionState aSessionState )
        : base( aContext, aSessionState ) { }


    /// <summary>
    /// Initializes a new instance of the <see cref="PMDesignerContentProvider"/> class.
    /// </summary>
    /// <param name="aProvider">A content provider this provider is based on.</param>
    public PMDesignerContentProvider( ContentProvider aProvider )
        : base( aProvider ) { }


    /// <summary>
    /// Create content of requested page.
    /// </summary>
    public override void CreateContent()
    {
        
        // The presentation manager and App are reset before the login check, so both are reset
        // even when LoginRequired ends the request. FirstAccess is cleared and the designer
        // created only for a request that passes the check.
        PresentationManager.Clear();
        App.Reset();
        if ( LoginRequired( null ) ) return;
        subSession.FirstAccess = false;

        // The designer is built from the freshly reset App, and the tech-info user and tag are set
        // before CreatePageHtml, which runs last.
        designer = AlfaExpandDesktop.CreatePMDesigner( App );
        SetCurrentUserForTechInfo();
        SetCurrentTagForTechInfo();

        CreatePageHtml();
    }
        


    /// <summary>
    /// Handle event created on client side.
    /// </summary>
    /// <param name="ev">Invoked event.</param>
    /// <remarks>
    /// Mode virutally, since when users switch languages, all they need 
    /// is just handle content write, no need to handle those events that can also
    /// happen in InputPrompt content.
    /// </remarks>
    protected override void HandleEventInternal( PresentationEvent ev )
    {
        // Both catch blocks cover everything dispatched below, including exceptions that
        // HandleExplorerMenuEvent rethrows from a designer's State. AlfaSolutionException must be
        // caught before the general Exception, and only that kind also refreshes the save button
        // state.
        try
        {
            if ( ev == null ) return;

            switch (ev.Type)
            {
                
                case PresentationEventType.DoubleClick:
                case PresentationEventType.Explorer_SelectNode:
                    // GetDesigner here returns AlfaPMDesigner, so a sender of any other type,
                    // including other WebDesignerBase kinds, yields null and the event goes to
                    // HandleNonDesignerEvent.
                    WebDesignerBase webDesigner = GetDesigner( ev ); 
                    if ( webDesigner != null )
                    {
                        webDesigner.ExecuteEvent( ev );
                        HandleDesignerResponse( webDesigner , ev );
                        ev.Type = PresentationEventType.None;
                    }
                    else
                    {
                        HandleNonDesignerEvent( ev );
                    }
                    break;

                case PresentationEventType.Explorer_ExpandNode:
                case PresentationEventType.Explorer_CollapseNode:
                    WebDesignerBase webDesigner1 = GetDesigner( ev );
                    if ( webDesigner1 != null )
                    {
                        // Expand and collapse both call ToggleNode with the same event. The
                        // follow-up is the same as for selection: rebuild the response, then reset
                        // the type to None.
                        webDesigner1.ToggleNode( ev ); 
                        HandleDesignerResponse( webDesigner1 , ev );
                        ev.Type = PresentationEventType.None;
                    }
                    else
                    {
                        HandleNonDesignerEvent( ev );
                    }
                    break;

                case PresentationEventType.Message_Show:
                    // With a cmd attribute the event is handled here; without one, the base class
                    // handles it unchanged.
                    string s = ev.XmlAttributes["cmd"];
                    if ( !string.IsNullOrEmpty( s ) )
                    {
                        // Requet is handled on the server side, the response is not
                        // used on the client side.
                        ev.Type = PresentationEventType.None;
                        // The type is already None here. Any result other than exactly "yes"
                        // (case-sensitive, so "no", "Yes" or null) ends the event with nothing run
                        // and nothing passed on.
                        if ( ev.Result != "yes" ) return;

                        switch (s)
                        {
                            // Opens a single-file upload form restricted to .xml and keeps cmd on
                            // the event. UploadFiles has a matching CmReadFromFile case that reads
                            // only the first uploaded file.
                            case "CmReadFromFile":
                                AlfaButton button = new AlfaButton( ButtonOperation.UploadFile );
                                button.MultiSelect = false;
                                ev.ActionInfo = new AlfaActionInfo( button );
                                ev.FileExt = ".xml";
                                ev.XmlAttributes["cmd"] = s;
                                CreateUploadFileForm( ev );
                                break;

                            case "ClearChanges":    // PM Model Editor
                                ClearMMChanges( ev );
                                break;

                            case "RereadMM":        // PM Model Editor
                                RereadMM( ev );
                                break;

                            // Any other confirmed command is run by the sending designer, and the
                            // page response is rebuilt from it.
                            default :
                                WebDesignerBase designer = GetDesigner( ev ); 
                                if ( designer != null )
                                {
                                    designer.ExecuteMenuCommand( s , ev );
                                    HandleDesignerResponse( designer , ev );
                                }
                                else
                                {
                                    HandleNonDesignerEvent( ev );
                                }
                                break;
                        }
                    }
                    else
                    {
                        base.HandleEventInternal( ev );
                    }
                    break;

                case PresentationEventType.Explorer_MenuCmd:
                    WebDesignerBase wd = GetDesigner( ev ); 
                    // The cast cannot fail because GetDesigner only returns an AlfaPMDesigner or
                    // null.
                    if ( wd != null ) HandleExplorerMenuEvent( (AlfaPMDesigner) wd , ev );
                    else
                    {
                        HandleNonDesignerEvent( ev );
                    }

                    break;

            default:
                base.HandleEventInternal( ev );
                break;
            }
        }
        catch ( AlfaSolutionException ex ) 
        {
            HandleException(ex);
            SetSaveButtonState();
        }
        catch ( Exception ex ) 
        {
            HandleException( ex );
        }
    }


    /// <summary>
    /// Returns the event's sender as an AlfaPMDesigner, or null when the sender is absent or of
    /// another type.
    /// </summary>
    AlfaPMDesigner GetDesigner( PresentationEvent ev )
    {
        AlfaPMDesigner designer = ev.Sender as AlfaPMDesigner;
        return designer;
    }

    /// <summary>
    /// After edit event.
    /// </summary>
    /// <param name="ev">The ev.</param>
    protected override void AfterEditEvent( PresentationEvent ev )
    {
        // Only a non-empty cmd with a positive result is handled here; an empty cmd or a result
        // that is not positive goes to the base handler.
        string cmd = ev.XmlAttributes["cmd"];
        if ( string.IsNullOrEmpty( cmd ) )
        {
            base.AfterEditEvent( ev );
        }
        else if ( !ev.IsResultPositive )
        {
            base.AfterEditEvent( ev );
        }
        else
        {
            switch ( cmd )
            {
                // Runs the save and shows any exception stored in the designer's State as a
                // message form, then stops. Otherwise a result file set by the command is offered
                // for download by its file name ("out/changes.xml" gives "changes.xml"). Only when
                // there is no result file is the designer response rebuilt.
                case "CmSaveChangesByDate":
                    {
                        AlfaPMDesigner designer = GetDesigner( ev );
                        designer.ExecuteMenuCommand( cmd , ev ); 
                        if ( designer.State.Exception != null )
                        {
                            // Save exection occured
                            ev.Type = PresentationEventType.ExceptionMessage_Show;
                            ev.EventMessage = new EventMessage( designer.State.Exception );
                            CreateMessageFormFromEvent( ev );
                            return;
                        }
                        string name = ev.ActionInfo.ResultFile;
                        if ( !string.IsNullOrEmpty( name ) )
                            PrepareFileDownload( name , Path.GetFileName( name ) , "" );
                        else
                            HandleDesignerResponse( designer , ev ); 
                    }
                    break;

                // These match the commands HandleExplorerMenuEvent hands to the presentation
                // manager, apart from CmSaveChangesByDate (above) and CmEditEnvImages, which has
                // no case here and reaches the base handler. Each is run by the designer and the
                // response rebuilt, with no result-file or exception step.
                case "CmNewSelectorClassEntry":
                case "CmManageAppExplorers":
                case "CmNewExplNode":
                case "CmAddWorkSpaces":
                case "CmAddGraphicViews": 
                case "CmAddReports":
                case "CmNewCustomEditor":
                case "CmGenerateCustomEditor":
                case "CmNewWizard":
                case "CmNewPresentationItem":
                case "CmNewClassSettings":
                case "CmNewObjectView":
                case "CmNewClassSettingsStereotypeAsCopy":
                case "CmNewStateMonitor":
                case "CmWizardStepHeaderXmlEdit":
                case "CmSpecifyCaptionAndDescriptionOfView":
                case "CmDeleteCustomEditors":
                case "CmTestCondition":

                    AlfaPMDesigner designer1 = GetDesigner( ev );
                    designer1.ExecuteMenuCommand( cmd , ev );
                    HandleDesignerResponse( designer1 , ev );
                    break;
                
                default:
                    base.AfterEditEvent( ev );
                    break;
            }
        }
    }


    /// <summary>
    /// handle property grid events.
    /// </summary>
    protected override PresentationEvent HandlePropertyGridEvent( PresentationEvent ev )
    {
        // The base class handles the grid edit first. The designer is then found through the
        // grid's GridOwner, because the event's sender here is the property grid.
        base.HandlePropertyGridEvent( ev );

        // since PM Designer content is completely created in a grid event, a new response will 
        // crash since it tries to add same content twice to the final response object because the
        // contents are added there (good?). Therefore we skip doing a HandleDesignerRepsonse after
        // an edit grid event.
        if ( ev.NeedRescan )
        {
            // Only when the edit asks for a rescan: a changed tree rebuilds the whole designer
            // response; otherwise the designer's current node is rebuilt through
            // RebuildTreeNodePartial. With no current node, nothing is rebuilt.
            AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
            WebDesignerBase designer = grid.GridOwner as WebDesignerBase;
            if ( designer.State.TreeChanged ) HandleDesignerResponse( designer , ev ); 
            else if ( designer.State.Node != null ) RebuildTreeNodePartial( designer , designer.State.Node , true );
        }
        // The save button state is refreshed after every grid edit, whether or not a rescan was
        // requested.
        SetSaveButtonState();
        return null;
    } // HandlePropertyGridEvent()


    /// <summary>
    /// Handle explorer menu event.
    /// </summary>
    /// <param name="aDesigner">The a designer.</param>
    /// <param name="ev">The ev.</param>
    private void HandleExplorerMenuEvent( AlfaPMDesigner aDesigner , PresentationEvent ev )
    {
        // An empty cmd ends the handling without any response.
        string cmd = ev.XmlAttributes["cmd"];
        if ( string.IsNullOrEmpty( cmd ) ) return;

        switch ( cmd )
        {
            case "CmFindNode":
                CreateFindExplorerNodeForm( ev ); 
                break;

            // The cases down to CmTestSelector open a separate designer, editor or tool for the
            // selected node's Tag. The casts use as, so a Tag of another type is passed on as
            // null. Setting ev to null changes only this method's local parameter.
            case "CmEditView":
            case "CmOpenCockpitDesigner":
                OpenViewDesigner( aDesigner.SelectedNode.Tag , aDesigner );
                ev = null;
                break;

            case "CmCustomizeWizard":
                CustomizeWizard( aDesigner.SelectedNode.Tag as AlfaWizardDef );
                ev = null;
                break;

            case "CmCustomizeEditor":
            {
                AlfaViewDef viewDef = aDesigner.SelectedNode.Tag as AlfaViewDef;

                CustomizeEditor( viewDef , null , AlfaViewTestMode.CustomizeEditor , "" );
                ev = null;
            }
                break;

            case "CmTestEditor":
                {
                    AlfaViewDef viewDef = aDesigner.SelectedNode.Tag as AlfaViewDef;

                    TestEditor( viewDef );
                    ev = null;
                }
                break;

            case "CmTestCustomEditor":
                {
                    AlfaViewDef viewDef = aDesigner.SelectedNode.Tag as AlfaViewDef;
                    TestCustomEditor( viewDef );
                    ev = null;
                }
                break;

            case "CmCustomizeView":
                {
                    // GetGraphicView resolves the graphic view for the selected node; when it
                    // returns null, nothing is opened.
                    AlfaViewDef viewDef = aDesigner.GetGraphicView( aDesigner.SelectedNode );
                    if ( viewDef != null )
                    {
                        CustomizeGraphicView( viewDef , null , AlfaViewTestMode.CustomizeGraphicView );
                    }
                    ev = null;
                }
                break;

            case "CmCustomizeObjectView":
                CustomizeObjectView( aDesigner.SelectedNode.Tag as AlfaObjectViewDef , null , AlfaViewTestMode.CustomizeObjectView );
                ev = null;
                break;

            case "CmTestObjectView":
                TestObjectView( aDesigner.SelectedNode.Tag as AlfaObjectViewDef );
                break;

            case "CmTestSelector":
                CustomizeSelector( aDesigner.SelectedNode.Tag as AlfaSelectorDef );
                ev = null;
                break;

            case "CmMergeFromFiles":
                // Unlike CmReadFromFile, this upload form allows several files; the
                // CmMergeFromFiles case in UploadFiles checks and merges all of them.
                AlfaButton button = new AlfaButton( ButtonOperation.UploadFile );
                button.MultiSelect = true;
                ev.ActionInfo = new AlfaActionInfo( button );
                ev.FileExt = ".xml";
                ev.XmlAttributes["cmd"] = cmd;
                CreateUploadFileForm( ev );
                break;

            case "CmSaveAs":
                // cmd is written back to the event before the command runs. A non-empty ev.Result
                // is then taken as a file path and offered for download by file name.
                ev.XmlAttributes["cmd"] = cmd;
                aDesigner.ExecuteMenuCommand( cmd , ev );
                string s = ev.Result;
                if ( !string.IsNullOrEmpty( s ) ) PrepareFileDownload( s , Path.GetFileName( s ) , "" );
                break;

            // Q&D The following commands just calls presentation manager, but to really
            // get everything done, they should be done on the designer class as well as
            // on presentation manager, because a real server version needs to have something
            // added here
            case "CmNewSelectorClassEntry":
            case "CmSaveChangesByDate":
            case "CmEditEnvImages":
            case "CmManageAppExplorers":
            case "CmNewExplNode":
            case "CmAddWorkSpaces":
            case "CmAddGraphicViews":
            case "CmAddReports":
            case "CmNewCustomEditor":
            case "CmGenerateCustomEditor":
            case "CmNewWizard":
            case "CmNewPresentationItem":
            case "CmNewClassSettings":
            case "CmNewObjectView":
            case "CmNewClassSettingsStereotypeAsCopy":
            case "CmNewStateMonitor":
            case "CmWizardStepHeaderXmlEdit":
            case "CmSpecifyCaptionAndDescriptionOfView":
            case "CmDeleteCustomEditors":
            case "CmTestCondition":
                // The designer prepares the event before the presentation manager handles it, and
                // the manager's response replaces the local ev.
                aDesigner.PreprocessEvent( ev );
                PresentationManager.HandleEvent( ev );
                ev = HandlePresentationManagerResponse( ev );
                break;

            case "CmCreateNewEnumItems":
            case "CmTranslateXmlObject":
                // These commands report output through ev.ActionInfo.ResultFile. A file there is
                // offered for download; otherwise the designer response is rebuilt.
                aDesigner.ExecuteMenuCommand( cmd , ev ); 
                string r = ev.ActionInfo.ResultFile;
                if ( !string.IsNullOrEmpty( r ) ) 
                    PrepareFileDownload( r , Path.GetFileName( r ) , "" );
                else
                    HandleDesignerResponse( aDesigner , ev );
                break;

            case "CmPaste":
                // Result and Message are cleared first, so only a message set by this paste turns
                // it into a Yes/No question tagged CmPaste. With no message, the response is
                // rebuilt at once.
                ev.Result = ""; 
                ev.Message = ""; 
                aDesigner.ExecuteMenuCommand( cmd , ev );
                if ( !string.IsNullOrEmpty( ev.Message ) )
                {
                    ev.Type = PresentationEventType.ExceptionMessage_Show;
                    ev.EventMessage = new EventMessage( ev.Message , MessageType.Question , MessageBoxButtons.YesNo );
                    MessageForm msg = CreateMessageFormFromEvent( ev );
                    msg.Attributes["cmd"] = cmd;
                }
                else
                {
                    HandleDesignerResponse( aDesigner , ev );
                }
                break;

            // default, most of the explorer commands handled generically
            default:
                // A non-empty prompt means the command needs confirmation. Any exception in State
                // after asking for the prompt is rethrown and caught in HandleEventInternal, the
                // only shown caller.
                string prompt = aDesigner.GetCommandPrompt( cmd );
                if ( aDesigner.State.Exception != null ) throw aDesigner.State.Exception;
                if ( string.IsNullOrEmpty( prompt ) )
                {
                    aDesigner.ExecuteMenuCommand( cmd , ev ); 
                    HandleDesignerResponse( aDesigner, ev );
                }
                else
                {
                    ev.Type = PresentationEventType.ExceptionMessage_Show;
                    ev.EventMessage = new EventMessage( prompt , MessageType.Question , MessageBoxButtons.YesNo );
                    // The question form is tagged with the command. In HandleEventInternal, a
                    // Message_Show event with this cmd and a "yes" result reaches the default
                    // branch there and runs the command through ExecuteMenuCommand.
                    MessageForm msg = CreateMessageFormFromEvent( ev );
                    msg.Attributes["cmd"] = cmd;
                }
                break;
        }
    }


    /// <summary>
    /// Handle file upload on Server.
    /// </summary>
    public override void UploadFiles()
    {
        try
        {
            // The _sender header names the designer object and is HTML-encoded before the lookup.
            // A missing sender, an empty file list or a missing _cmd header each end the request
            // silently.
            string sender = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode( context.Headers["_sender"], false );

            if ( string.IsNullOrEmpty( sender ) ) return;

            IList<AlfaRequestFile> files = context.Files;
            if ( files.Count < 1 ) return;

            string cmd = context.Headers["_cmd"];

            if ( string.IsNullOrEmpty( cmd ) ) return;

            // prop_grid uploads go to the base class; every other command requires the sending
            // AlfaPMDesigner to be found, otherwise an exception is thrown.
            if ( cmd != "prop_grid" )
            {
                AlfaPMDesigner designer = App.FindObjectById( sender ) as AlfaPMDesigner;
                if ( designer == null )
                    throw new Exception(Tr.Translate("System Error: PM Designer is not found.")) ;

                PresentationEvent ev = new PresentationEvent();
                ev.Sender = designer;
                ev.XmlAttributes["cmd"] = cmd;

                // A cmd matching neither case runs no file operation, but the designer response is
                // still rebuilt below.
                switch ( cmd )
                {
                    case "CmReadFromFile":
                        // Only the first file is read; any further uploaded files are ignored.
                        AlfaRequestFile requestFile = files[0];
                        string fileExt = Path.GetExtension( requestFile.FileName );
                        if ( !fileExt.Equals( ".xml" , StringComparison.InvariantCultureIgnoreCase ) ) 
                            throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                        designer.CmReadFromFile( ev , requestFile.InputStream );
                        break;

                    case "CmMergeFromFiles":
                        // Every file needs an .xml extension, compared without regard to case. One
                        // bad file throws before CmMergeFromFiles is called, so nothing is merged.
                        List<Stream> selectedFiles = new List<Stream>();
                        foreach ( AlfaRequestFile file in files ) 
                        {
                            string ext = Path.GetExtension( file.FileName );
                            if ( !ext.Equals( ".xml" , StringComparison.InvariantCultureIgnoreCase ) ) 
                                throw new AlfaSolutionException(Tr.Translate("An XML file is required."));
                            selectedFiles.Add( file.InputStream );
                        }
                        designer.CmMergeFromFiles( ev , selectedFiles );
                        break;
                }

                HandleDesignerResponse( designer , ev );
            }
            else // all else was handled in base class
            {
                base.UploadFiles();
            }
        }
        catch ( Exception ex ) 
        {
            // Every exception, including the not-found and wrong-extension ones, goes to
            // HandleException instead of propagating.
            HandleException( ex );
        }
    }
}
}
