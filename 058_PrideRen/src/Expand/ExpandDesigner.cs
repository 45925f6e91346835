using QuanoLix;
using AlfaCore;
using AlfaCore.Design;
using MibeNor.ResourceProviders;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace PrideRen.Expand
{
    /// <summary>
    /// Defines base properties and methods for implementation of specialized designer modules. Use base methods to create new designer objects.
    /// </summary>
    public abstract class ExpandDesigner : IExpandDesigner
    {
        public const string GROUP = "Group";
        public const string CNTRL_TREE = "exp_tree_ctrl";
        public const string CNTRL_GRID = "exp_grid_ctrl";
        public const string VAR_OBJECTUSAGE = "EXP_ShowUsage";

        /// <summary>
        /// Gets .Net TorlafenModelSource object
        /// </summary>
        public AlfaModelSource ModelSource
        {
            get { return ms; }
        }
        protected AlfaModelSource ms;       
        protected AlfaInstance tmpInstance;
        protected WebDesignerState state;

        /// <summary>
        /// Rescans designer content
        /// </summary>
        /// <param name="aSelObj">Object which will be selected after rescan completion</param>
        public abstract void RescanTree(object aSelObj);

        /// <summary>
        /// Gets property grid descriptor object for specific node
        /// </summary>
        /// <param name="aNode">Explorer node</param>
        public abstract AlfaObjDescriptor GetPropertyGridDescriptor(AlfaExplNode aNode);

        /// <summary>
        /// Processes property change of node object
        /// </summary>
        /// <param name="aNode">Changed node</param>
        /// <param name="pd">Changed property</param>
        public abstract void OnNodeChanged(AlfaExplNode aNode, AlfaObjPropDescriptor pd);

        /// <summary>
        /// Fills context menu of node
        /// </summary>
        /// <param name="aMenu">Context menu</param>
        /// <param name="aNode">Node which context menu is filled</param>
        public abstract void FillContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode);

        /// <summary>
        /// Gets prompt of context menu command
        /// </summary>
        /// <param name="aCmd">Command name</param>
        public abstract string GetCommandPrompt(string aCmd);

        /// <summary>
        /// Completes assistant operation
        /// </summary>
        /// <param name="e">Event parameters</param>
        /// <remarks>Virtual, not abstract: the designers that offer no assistant (the presentation
        /// model and publication designers) do not override it, and the command then does nothing.</remarks>
        protected virtual void StartAssistant_Complete(PresentationEvent e) { }

        /// <summary>
        /// Merges or replaces content from files
        /// </summary>
        /// <param name="files">Uploaded files</param>
        /// <param name="bReplace">True to replace content, false to merge</param>
        /// <remarks>Virtual, not abstract: the designers that merge their own way (the presentation
        /// model and publication designers, through CmMergeFromFiles and CmMergePublicationsFromFile)
        /// do not override it, and the command then merges nothing.</remarks>
        protected virtual void MergeFromFile(AlfaStrArray files, bool bReplace) { }

        /// <summary>
        /// Gets .Net TorlafenModelSource object
        /// </summary>
        public AlfaModelSource MS { get { return ms; } }

        /// <summary>
        /// The message is translated once, when the designer is constructed.
        /// </summary>
        protected string pasteErrorMsg = Tr.Translate("Clipboard does not contain content that can be pasted here.");

        /// <summary>
        /// Temp file names
        /// </summary>
        protected AlfaStrArray tmpFiles = new AlfaStrArray();

        protected ExpandModule.Designers _designerType = ExpandModule.Designers.UNDEF;

        /// <summary>
        /// Gets designer modules types (mmDesigner or cmpDesigner) which is set when inheritor is creating
        /// </summary>
        public ExpandModule.Designers DesignerType { get { return _designerType; } }

        /// <summary>
        /// Constructor of class
        /// </summary>
        /// <param name="ms">Model source is required for designer module to work with model and model elements programmably</param>
        public ExpandDesigner(AlfaModelSource ms, ExpandModule.Designers aDesignerType)
        {
            this.ms = ms;
            _designerType = aDesignerType;
        }

        /// <summary>
        /// Gets caption of designer type inheritor, which is converted from description of enumeration (value of MFGenDesigner.DesignerType when object is constructed).
        /// </summary>
        public string Caption
        {
            get {
                return _designerType.GetDescription();
            }  
        }
        /// <summary>
        /// View object with controls definitions required by this inheritor, set when inheritor init is executed.
        /// </summary>
        public AlfaView View { get; set; }

        /// <summary>
        /// Gets Globals variables from view object, null value if view is not set.
        /// </summary>
        public AlfaGlobalVars Globals
        {
            get { return View?.Globals; }
        }
        /// <summary>
        /// Design tree object, set when inheritor init is called.
        /// </summary>
        public AlfaPresentationDesignTree DesignTree { get; set; }

        /// <summary>
        /// Gets explorer object from design tree control (DesignTree), null value if DesignTree is not set.
        /// </summary>
        public AlfaExplorer Explorer
        {
            get { return DesignTree?.Explorer; }
        }
        /// <summary>
        /// Gets property grid object from design tree control (DesignTree).
        /// </summary>
        public AlfaPresentationPropertyGrid Grid
        {
            get { return DesignTree?.Grid; }
        }

        /// <summary>
        /// Gets models source view manager
        /// </summary>
        public AlfaViewManager VM
        {
            get { return ms.ViewManager; }
        }

        /// <summary>
        /// Called after design tree is loaded. 
        /// Inits DesignTree, Grid and DesignTree's desginer properties.
        /// </summary>
        /// <param name="torlafenPresentationDesignTree">Design tree object, needed to get required insight objects</param>
        internal void Init(AlfaPresentationDesignTree alfaPresentationDesignTree)
        {
            // Requires View to be set before Init; both controls are found by their fixed ids, and
            // a missing control throws.
            AlfaControl explc = View.FindControl(CNTRL_TREE) as AlfaControl;
            AlfaControl gridc = alfaPresentationDesignTree.DetailView.FindControl(CNTRL_GRID) as AlfaControl;

            DesignTree = explc.PresentationObject as AlfaPresentationDesignTree;
            DesignTree.Designer = this;
            DesignTree.Grid = gridc.PresentationObject as AlfaPresentationPropertyGrid;
            DesignTree.GridControl = gridc;
        }



        /// <summary>
        /// Called by DesignTree's designer methoud to execute command mathing command name
        /// </summary>
        /// <param name="aCmd">Designer command name</param>
        /// <param name="ev">Command event</param>
        public void ExecuteMenuCommand(string aCmd, PresentationEvent ev)
        {
            // Resolved the same way as in the presentation designer: an exact single
            // PresentationEvent parameter, any visibility, and unknown names are ignored.
            MethodInfo m = GetType().GetMethod(aCmd, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.ExactBinding, null, new[] { typeof(PresentationEvent) }, null);
            if (m != null)
            {
                object[] aParam = { ev };
                m.Invoke(this, aParam);
            }
        }

        /// <summary>
        /// Gets true is model is changed
        /// </summary>
        public bool Changed { get { return ms.ExpandManager.Changed; } }
        /// <summary>
        /// Gets true is IDE mode
        /// </summary>
        public bool IsDesignMode { get { return ms.ExpandManager.IsDeveloper; } }
        /// <summary>
        /// Gets true, if advanced mode mode
        /// </summary>
        public bool IsDesignLightMode { get { return ms.ExpandManager.IsExpand; } }

        /// <summary>
        /// Gets or sets selected node in Explorer
        /// </summary>
        public AlfaExplNode SelectedNode { get { return Explorer.SelectedNode; } set { Explorer.SelectedNode = value; } }

        /// <summary>
        /// Select node at explorer control, set property grid object to selected explorer node object and sets caption in property grid to selected node text. 
        /// </summary>
        /// <param name="aNode">Node to select</param>
        public void SelectNode(AlfaExplNode aNode)
        {
            SelectedNode = aNode;
            SetPropertyGridObject(aNode);
            string caption = "";
            if (aNode != null)
            {
                caption = aNode.Text;
                if (ms.ExpandManager.IsDeveloper && Grid.SelectedObject != null)
                {
                    string s = ((AlfaObjDescriptor)Grid.SelectedObject).TemplateClassName;
                    caption += " (" + s + ")";
                }
            }
            
            Grid.Caption = caption;
        }

        /// <summary>
        /// Display information about selected node in property grid
        /// </summary>
        /// <param name="aNode"></param>
        public void SetPropertyGridObject(AlfaExplNode aNode)
        {
            // The grid is cleared first so that a node without a descriptor leaves it empty
            // instead of showing the previous object.
            Grid.SelectedObject = null;
            if (aNode == null)
                return;

            //Get property descriptor object for specific node
            AlfaObjDescriptor pd = GetPropertyGridDescriptor(aNode);
            if (pd == null)
                return;

            Grid.SelectedObject = pd;
            // Each call subscribes again to the descriptor it gets back; if the same descriptor
            // comes back, the handler is attached once more.
            pd.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            pd.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);

        }        

        /// <summary>
        /// Notify designer that property grid value is being changed
        /// </summary>
        public void OnNodeChanged(object sender, AlfaDEventArgs e)
        {
            // Changes are applied to the node selected at the time the event fires, not to the
            // node the descriptor was created for.
            AlfaExplNode n = SelectedNode;
            OnNodeChanged(n, e.Property);
        }

        /// <summary>
        /// Search node by some object in tag property of node
        /// </summary>
        /// <param name="aStartNode">Node to start search</param>
        /// <param name="anObj">Object to search in tree</param>
        /// <returns></returns>
        protected AlfaExplNode FindNode(AlfaExplNode aStartNode, object anObj)
        {
            return aStartNode.FindNode(anObj);
        }
        protected AlfaExplNode ReplaceNodeTag(AlfaExplNode aStartNode, object anObj, object aNewTagObj)
        {
            AlfaExplNode aNode = FindNode(aStartNode, anObj);
            if (aNode != null)
                aNode.Tag = aNewTagObj;
            return aNode;
        }
        /// <summary>
        /// Prepares node to update
        /// </summary>
        /// <param name="aNodeToUpdate">Node where changes are done</param>
        /// <param name="anObjToSelect">Object which will be selected in node</param>
        protected void PrepareTreeUpdate(AlfaExplNode aNodeToUpdate, object anObjToSelect)
        {
            AlfaExplNode selNode = FindNode(aNodeToUpdate, anObjToSelect);
            if (selNode != null)
            {
                SelectNode(selNode);
                selNode.EnsureVisible();
            }
        }

        /// <summary>
        /// Starts creation of Action event from current event
        /// </summary>
        /// <param name="ev">Event from which to clone values</param>
        /// <param name="aBtnName">Event name</param>
        /// <param name="anEditorName">Name of editor which is called in new event</param>
        public void CreateEditEvent(PresentationEvent ev, string aBtnName, string anEditorName, DefaultEditorType edType = DefaultEditorType.Undefined, bool bOpenTransaction = true)
        {
            try
            {
                // The current event is cloned into a pending event and stopped, so the editor
                // opens first and the original work continues only through the pending event.
                ev.PendingEvent = new PresentationEvent(ev);
                ev.Stop = true;
                // Any editor type other than Undefined is opened as a dialog; the specific value
                // passed is not forwarded.
                if (edType == DefaultEditorType.Undefined)
                    AlfaPresentationObject.CreateEditEvent(ms, ev.PendingEvent, aBtnName, anEditorName, bOpenTransaction);
                else
                    AlfaPresentationObject.CreateEditEvent(ms, ev.PendingEvent, aBtnName, anEditorName, bOpenTransaction, DefaultEditorType.SimpleEditor);
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }
        }
        public virtual object GetEmbeddedObjectOwner(IDefAttributes aDef)
        {
            return null;
        }
        /// <summary>
        /// Handler of command CmShowObjectUsage - only for CME models - on show data objects usage
        /// </summary>
        /// <param name="ev">Click event</param>
        protected void CmShowObjectUsage(PresentationEvent ev)
        {
            if (SelectedNode == null)
                return;

            IDefAttributes def = SelectedNode.Tag as IDefAttributes;
            if (def != null)
            {
                List <IDefAttributes> lst = new List <IDefAttributes>();
                lst.Add(def);
                View.Globals[VAR_OBJECTUSAGE] = lst;
                CreateEditEvent(ev, "CmShowObjectUsage", "MMObjectsUsageDialog");
            }

        }

        /// <summary>
        /// Method which is used for creation events and requests to Main Model Explorer in order to continue general operation
        /// </summary>
        /// <param name="e">Event object with main parameters</param>
        /// <param name="aCmd">Unique command identifier</param>
        /// <param name="bRes">Result true if was success or false if not</param>
        public virtual void ExecuteAfterEditEvent(PresentationEvent e, string aCmd, bool bRes)
        {
            // Cancelled or failed edits end here without any follow-up.
            if (!bRes)
                return;
            switch (aCmd)
            {
                case "CmStartAssistant":
                    StartAssistant_Complete(e);
                    break;
                default:
                    // Looks up a method of this name with any signature; when it resolves to this
                    // base method or an override of it, it is not invoked again.
                    MethodInfo m = GetType().GetMethod("ExecuteAfterEditEvent", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (m != null && m.GetBaseDefinition().DeclaringType != typeof(ExpandDesigner))
                    {
                        object[] aParam = { e, aCmd, bRes };
                        m.Invoke(this, aParam);
                    }
                    break;
            }
        }
	
        /// <summary>
        /// Starts assistant event, by creating global variable, fills event variables and registers designer callback method 
        /// </summary>
        /// <param name="ev">Event parameters</param>
        protected virtual void CmStartAssistant(PresentationEvent e)
        {
            // Throws when nothing is selected.
            IAssistantOwner anOwner = SelectedNode.Tag as IAssistantOwner;
            if (anOwner != null)
            {
                View.Globals["ASSISTANT_OWNER"] = anOwner;
                CreateEditEvent(e, "CmStartAssistant", anOwner.Assistant, anOwner.AssistantEditorType, anOwner.AssistantTransactionRequired);
            }
        }

        /// <summary>
        /// Inform about changes 
        /// </summary>
        /// <param name="anObj">Modified object; callers that name none pass null, as SetChanges(null)</param>
        public virtual void SetChanges(object anObj = null) {
            ms.ExpandManager.SetChanges(anObj);
        }

        /// <summary>
        /// Creates information message to client browser
        /// </summary>
        /// <param name="ev">Event object</param>
        /// <param name="aMsg">Information message</param>
        public void ShowInfoMessage(PresentationEvent ev, string aMsg)
        {
            ev.Type = PresentationEventType.Message_Show;
            ev.EventMessage = new EventMessage(aMsg, MessageType.Info, MessageBoxButtons.OK, "");
        }
        /// <summary>
        /// Creates information error message to client browser
        /// </summary>
        /// <param name="ev">Event object</param>
        /// <param name="aMsg">Error message</param>
        public void ShowErrorMessage(PresentationEvent ev, string msg)
        {
            ev.Type = PresentationEventType.Message_Show;
            ev.EventMessage = new EventMessage(msg, MessageType.Error, MessageBoxButtons.OK, "");
        }
        /// <summary>
        /// Creates information error message to client browser
        /// </summary>
        /// <param name="ev">Event object</param>
        /// <param name="ex">Exception available to get message description</param>
        public void ShowErrorMessage(PresentationEvent ev, Exception ex)
        {
            ev.Type = PresentationEventType.Message_Show;
            ev.EventMessage = new EventMessage(ex.Message, MessageType.Error, MessageBoxButtons.OK, "");
        }
        /// <summary>
        /// Creates information error message to client browser about clipboard content
        /// </summary>
        /// <param name="ev">Event object</param>
        /// <param name="aMsg">Error message</param>
        public void ShowClipboardError(PresentationEvent ev)
        {
            ev.Type = PresentationEventType.Message_Show;
            ev.EventMessage = new EventMessage(Tr.Translate("Clipboard does not contain content that can be pasted here."), MessageType.Error, MessageBoxButtons.OK, "");
        }
        /// <summary>
        /// Creates UI question message. If return value is Yes, calls event
        /// </summary>
        /// <param name="ev">Event object</param>
        /// <param name="aMsg">Question message</param>
        public void ShowPrompt(PresentationEvent ev)
        {
            ev.ActionInfo = new AlfaActionInfo();
            ev.ActionInfo.Message = ev.Message;
            ev.Type = PresentationEventType.Explorer_Prompt_Show;
            ev.EventMessage = new EventMessage(ev.Message, MessageType.Question, MessageBoxButtons.YesNoCancel, "");
        }


        protected Stream StartDownloadOperation(string aFileName, out string fileToken)
        {
            IUploadDownloadFileStorageProvider stFidLk = ms.ServiceProvider.GetRequiredService<IUploadDownloadFileStorageProvider>();
            // Blocks on the asynchronous storage call until the file token is available.
            fileToken = stFidLk.CreateFileStorage(aFileName).Result;
            return stFidLk.CreateWriteStream(fileToken);
        }
        protected void CompleteDownloadOperation(PresentationEvent ev, string aCmd, string fileName, string fileToken)
        {
            // The token is recorded for later cleanup, in the design tree when there is one and
            // otherwise on the model source.
            if (DesignTree != null)
                DesignTree.TempFileTokens.Add(fileToken);
            else
                ms.UploadDownloadStorageTokens.Add(fileToken);

            ev.ActionInfo = new AlfaActionInfo(aCmd, ButtonOperation.DownloadFile);
            ev.ActionInfo.ResultFileInfo = new AlfaActionInfo.ResultFileInformation(fileName, fileToken, true);
            ev.ActionInfo.NextOperation = ButtonOperation.DownloadFile;
        }
        protected void CmMergeFromFile(PresentationEvent ev)
        {
            try
            {
                ev.ModuleFileExt = ".xml";
                // This is the second pass: once the upload has returned files under this command
                // name, they are merged. Otherwise the upload is started first.
                if (ev.ActionInfo != null && ev.ActionInfo.ResultFiles.Count > 0 && ev.ActionInfo.Name == "CmMergeFromFile")
                {
                    MergeFromFile(ev.ActionInfo.ResultFiles, false);
                    ev.NeedRescan = true;
                }
                else
                    StartUploadOperation(ev, "CmMergeFromFile");
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }

        }
        protected void CmReplaceFromFile(PresentationEvent ev)
        {
            try
            {
                // Same two-pass flow as merge, but the loaded content replaces the existing
                // content.
                if (ev.ActionInfo != null && ev.ActionInfo.ResultFiles.Count > 0 && ev.ActionInfo.Name == "CmReplaceFromFile")
                {
                    MergeFromFile(ev.ActionInfo.ResultFiles, true);
                    ev.NeedRescan = true;
                }
                else
                    StartUploadOperation(ev, "CmReplaceFromFile");
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ev, ex);
            }

        }
        protected void StartUploadOperation(PresentationEvent ev, string aCmd)
        {
            // The original event is cloned as the next event, to be re-run once the upload
            // completes.
            ev.NextEvent = new PresentationEvent(ev);
            ev.Type = PresentationEventType.Action;
            ev.SubType = ButtonOperation.UploadFile;
            AlfaButton button = new AlfaButton();
            button.Name = aCmd;
            button.Operation = ButtonOperation.UploadFile;
            // The upload itself runs without a transaction.
            button.Transaction = false;
            ev.ActionInfo = new AlfaActionInfo(button);

        }
    }

    /// <summary>
    /// Defines specific designer view definition, provides body element creation with two controls 
    /// (one to present tree and second - detail view to show description about tree node) 
    /// and implements ExpandDesigner object with CNTRL_TREE and CNTRL_GRID identifiers.
    /// </summary>
    public class ExpandDesignerViewDef : AlfaViewDef
    {
        /// <summary>
        /// Gets or sets View definition, which represents content in tree control.
        /// </summary>
        public AlfaViewDef DetailViewDefinition { get; set; }
        public ExpandDesignerViewDef()
        {
        }
        /// <summary>
        /// Gets or sets object which processes tree control events and ceates representings objects in property grid control.
        /// </summary>
        public ExpandDesigner Designer { get; set; }

    }


    /// <summary>
    /// Defines properties and methods, which are called by standart designer objects to realize specific expand module functionality.
    /// </summary>
    public interface IExpandDesigner
    {
        /// <summary>
        /// Щодо реалізації інтерфейсу
        /// Keep in mind that "bool IExpandDesigner.metodName" is not accessible like "obj.metodName()". 
        /// But only through a variable of interface type e.g. "IControl x = ..; boolean y = x.metodName()". 
        /// So, better never use explict declarations.
        /// 
        /// microsoft.com/en-us/library/ms173154.aspx
        /// </summary>
        /// <returns></returns>
        AlfaModelSource MS { get; }
        ExpandModule.Designers DesignerType { get; }


    }
}
