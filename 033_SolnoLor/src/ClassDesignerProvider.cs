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

namespace SolnoLor
{
/// <summary>
/// Class designer content provider.
/// </summary>
public class ClassDesignerProvider : DesignerContentProvider
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ClassDesignerProvider"/> class.
    /// </summary>
    /// <param name="aContext">The Briritor request context.</param>
    /// <param name="aSessionState">State of the session.</param>
    public ClassDesignerProvider( IAlfaRequestContext aContext, IAlfaSessionState aSessionState )
        : base( aContext, aSessionState ) { }


    /// <summary>
    /// Initializes a new instance of the <see cref="ClassDesignerProvider"/> class.
    /// </summary>
    /// <param name="aProvider">A content provider this provider is based on.</param>
    public ClassDesignerProvider( ContentProvider aProvider )
        : base( aProvider ) { }


    /// <summary>
    /// Create content of requested page.
    /// </summary>
    public override void CreateContent()
    {

        // Resetting before the login check keeps no dialogs or objects from an earlier request.
        PresentationManager.Clear();
        App.Reset();
        if ( LoginRequired( null ) ) return;
        subSession.FirstAccess = false;

        // The class designer is created in the reset application, where uploads look it up by
        // sender id.
        designer = AlfaExpandDesktop.CreateClassDesigner( App );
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
        try
        {
            if ( ev == null ) return;

            switch (ev.Type)
            {
                case PresentationEventType.DoubleClick:
                case PresentationEventType.Explorer_SelectNode:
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
                    string s = ev.XmlAttributes["cmd"];
                    // A message form with a cmd answers a confirmation raised with that cmd;
                    // without one nothing happens here, unlike the base handling used elsewhere.
                    if ( !string.IsNullOrEmpty( s ) )
                    {
                        // Requet is handled on the server side, the response is not
                        // used on the client side.
                        ev.Type = PresentationEventType.None;
                        // Only an explicit "yes" runs the command.
                        if ( ev.Result != "yes" ) return;

                        switch (s)
                        {
                            case "ClearChanges":    // property manager
                                ClearMMChanges( ev );
                                break;

                            case "RereadMM":        // property manager
                                RereadMM( ev );
                                break;

                            case "CmReadFromFile":
                            case "CmMergeFromFile":
                                AlfaButton button = new AlfaButton( ButtonOperation.UploadFile );
                                // Reading and merging both take exactly one XML file, delivered
                                // later to UploadFiles with the same cmd.
                                button.MultiSelect = false;
                                ev.ActionInfo = new AlfaActionInfo( button );
                                ev.FileExt = ".xml";
                                ev.XmlAttributes["cmd"] = s;
                                CreateUploadFileForm( ev );
                                break;

                            default:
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
                    break;

                case PresentationEventType.Explorer_MenuCmd:
                    WebDesignerBase wd = GetDesigner( ev ); 
                    if ( wd != null ) HandleExplorerMenuEvent( wd , ev );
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
    /// After edit event.
    /// </summary>
    /// <param name="ev">The ev.</param>
    protected override void AfterEditEvent( PresentationEvent ev )
    {
        // Without a cmd, or when the dialog answer was not positive, the base class handles the
        // event.
        string societe = ev.XmlAttributes["cmd"];
        if ( string.IsNullOrEmpty( societe ) )
        {
            base.AfterEditEvent( ev );
        }
        else if ( !ev.IsResultPositive )
        {
            base.AfterEditEvent( ev );
        }
        else
        {
            switch ( societe )
            {
                case "CmSaveChangesByDate":
                case "CmCreateNewEnumItems":
                case "CmSemAnAddProperties":
                case "CmSemAnAddSingleClassProperties":
                case "CmSemAnAddColumnAliasProperty":
                    {
                        // The direct cast throws if the sender is not a class designer.
                        AlfaClassDesigner designer = (AlfaClassDesigner) GetDesigner( ev );
                        designer.ExecuteMenuCommand( societe , ev ); 
                        // A failed command is shown as an exception message form and nothing is
                        // downloaded or refreshed.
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
        base.HandlePropertyGridEvent( ev );

        // since Class Designer content is completely created in a grid event, a new response will 
        // crash since it tries to add same content twice to the final response object. Therefore we
        // skip doing a HandleDesignerRepsonse after an edit grid event.
        AlfaPresentationPropertyGrid grid = ev.Sender as AlfaPresentationPropertyGrid;
        AlfaClassDesigner designer = grid.GridOwner as AlfaClassDesigner;
        // Unlike the PM designer, the response is always rebuilt after a grid edit, with or
        // without a rescan.
        HandleDesignerResponse( designer , ev );
        return null;
    } // HandlePropertyGridEvent()


    /// <summary>
    /// Handle explorer menu event.
    /// </summary>
    /// <param name="aDesigner">The a designer.</param>
    /// <param name="ev">The ev.</param>
    private void HandleExplorerMenuEvent( WebDesignerBase aDesigner , PresentationEvent ev )
    {
        string cmd = ev.XmlAttributes["cmd"];
        if ( string.IsNullOrEmpty( cmd ) ) return;
        // State is cleared first so an exception or tree change from an earlier command is not
        // taken as this command's result.
        aDesigner.State.Clear();

        switch (cmd)
        {
            case "CmFindNode":
                CreateFindExplorerNodeForm( ev ); 
                break;

            case "CmCreateRootClass":
            case "CmCreateChildClass":
            case "CmCreateProperty":
                NewClassForm form = new NewClassForm( this , (AlfaClassDesigner)aDesigner );
                // Each modal level gets its own tab index range of 3000, starting at 1000; at
                // modal level 0 the form starts at 4000.
                form.TabIndex = 1000 + ( PresentationManager.ModalLevel + 1 ) * 3000;
                if ( cmd == "CmCreateProperty" ) form.ObjectType = "PROPERTY";
                form.CreateContent( true );
                // The dialog answers with cmd + "_Close", and cmd2 keeps the original command that
                // is run when it closes.
                form.Attributes["cmd"] = cmd + "_Close";
                form.Attributes["cmd2"] = cmd;
                ModalDialogForm.ShowDialog( this , form );
                break;

            case "CmCreateRootClass_Close":
            case "CmCreateChildClass_Close":
            case "CmCreateProperty_Close":
            {
                // Q&D special code for CcPropertyMgr; the proper way should be to
                // rename the target section (dialog contents) so that renderer returns
                // the modal dialog to the designer now (e.g. for CcPropertyMgr). Now 
                // we use the name as temporary thing to identify what to do, and however
                // need to change the id's of the section afterwards to identify the answer
                // to use in ...Close handling
                string origCmd = ev.XmlAttributes["cmd2"];
                // Without the original command the close event is ignored and the dialog stays
                // open.
                if ( string.IsNullOrEmpty( origCmd ) ) return;
                ((AlfaClassDesigner)aDesigner).ExecuteMenuCommand( origCmd , ev ); 
                string sectionName = ev.XmlAttributes["js_var_name"];
                if ( aDesigner.State.Exception != null )
                {
                    // Q&D special code for AlfaObjectForm = SCR00245880
                    AlfaException alEx = aDesigner.State.Exception as AlfaException;
                    if ( alEx != null )
                    {
                        // These two errors are rethrown to the general exception handling instead
                        // of being shown as a design error, which keeps the dialog open.
                        if ( alEx.Error == AlfaError.DB_CONNECTION_CLOSED ||
                            alEx.Error == AlfaError.DB_LOCKED )
                        {
                            throw alEx;
                        }
                    }
                    ShowDesignError( aDesigner.State.Exception );
                    break;
                }
                // The dialog is closed on the client through its script variable name only after
                // the command succeeded.
                AddContentObject( "" , null , sectionName + ".Close();" );
                HandleDesignerResponse( (AlfaClassDesigner) aDesigner , ev );
            }
                break;

            case "CmSaveClassSubmodel":
            case "CmSaveAs":
                ev.XmlAttributes["cmd"] = cmd;
                ((AlfaClassDesigner)aDesigner).ExecuteMenuCommand( cmd , ev );
                string s = ev.Result;
                if ( !string.IsNullOrEmpty( s ) ) PrepareFileDownload( s , Path.GetFileName( s ) , "" );
                break;

            // Q&D The following commands just calls presentation manager, but to really
            // get everything done, they should be done on the designer class as well as
            // on presentation manager, because a real server version needs to have something
            // added here
            case "CmSaveChangesByDate":
            case "CmCreateNewEnumItems":
            case "CmSemAnAddProperties":
            case "CmSemAnAddSingleClassProperties":
            case "CmSemAnAddColumnAliasProperty":
                // These commands open a dialog through the presentation manager; the designer
                // completes them in AfterEditEvent after confirmation.
                aDesigner.PreprocessEvent( ev );
                PresentationManager.HandleEvent( ev );
                ev = HandlePresentationManagerResponse( ev );
                break;

            default:
                // A non-empty prompt turns the command into a Yes/No question answered through the
                // message form branch.
                string prompt = aDesigner.GetCommandPrompt( cmd );
                if ( aDesigner.State.Exception != null ) throw aDesigner.State.Exception;
                if ( string.IsNullOrEmpty( prompt ) )
                {
                    aDesigner.ExecuteMenuCommand( cmd , ev ); 
                    HandleDesignerResponse( aDesigner , ev );
                }
                else
                {
                    ev.Type = PresentationEventType.ExceptionMessage_Show;
                    ev.EventMessage = new EventMessage( prompt , MessageType.Question , MessageBoxButtons.YesNo );
                    MessageForm msg = CreateMessageFormFromEvent( ev );
                    msg.Attributes["cmd"] = cmd;
                }
                break;
        }
    }


    /// <summary>
    /// handle designer events.
    /// </summary>
    private WebDesignerBase GetDesigner( PresentationEvent ev )
    {
        WebDesignerBase designer = ev.Sender as WebDesignerBase;
        return designer;
    }


    /// <summary>
    /// Handle file upload on Server.
    /// </summary>
    public override void UploadFiles()
    {
        try
        {
            // The designer is looked up by the encoded sender id before the files are checked, so
            // a missing designer is reported even for an empty upload.
            string sender = AlfaRunTimeEnv.RuntimePlatformService.AntiXSSHtmlEncode( context.Headers["_sender"], false );

            if ( string.IsNullOrEmpty( sender ) ) return;

            AlfaClassDesigner designer = App.FindObjectById( sender ) as AlfaClassDesigner;
            if ( designer == null )
                throw new Exception(Tr.Translate("System Error: Class Designer is not found.")) ;

            IList<AlfaRequestFile> files = context.Files;
            if ( files.Count < 1 ) return;

            // Only the first file is used; it must have an .xml extension in any case.
            AlfaRequestFile file = files[0];
            string fileExt = Path.GetExtension( file.FileName );
            if ( !fileExt.Equals( ".xml" , StringComparison.InvariantCultureIgnoreCase ) ) 
                throw new AlfaSolutionException(Tr.Translate("An XML file is required."));

            string cmd = context.Headers["_cmd"];
            if ( string.IsNullOrEmpty( cmd ) ) return;

            PresentationEvent ev = new PresentationEvent();
            ev.Sender = designer;
            ev.XmlAttributes["cmd"] = cmd;

            switch ( cmd )
            {
                case "CmReadFromFile":
                    designer.CmReadFromFile( ev , file.InputStream );
                    break;

                case "CmMergeFromFile":
                    designer.CmMergeFromFile( ev , file.InputStream );
                    break;
            }

            // Also runs for an unknown cmd, which then only refreshes the designer.
            HandleDesignerResponse( designer , ev );
        }
        catch ( Exception ex )
        {
            HandleException( ex );
        }
    }
}
}
