/*
 * Shared behaviour for Expand designers: it reports the module name, picks up a RepositoryManager
 * from ms.ExpandManager on first use, and builds the repository part of a node's context menu. The
 * usage and repository commands read the selected node's Tag as an IDefAttributes. They put
 * results or errors into state and return early when the tag is not IDefAttributes or no
 * repository is connected. After a check-out or an undo they call UpateFromRepository, which is
 * empty here so that subclasses can reload the object. Renaming and deleting go to
 * AlfaMMDesignManager with the owner from GetEmbeddedObjectOwner.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using AlfaCore;
using QuanoLix;
using PrideRen;
using ZendeLin.MMRepository;

namespace ZendeLin
{
    /// <summary>
    /// Base class that deals with how the Expand Designer will be rendered.
    /// </summary>
    public abstract class ExpandDesignerBase : WebDesignerBase
    {
        #region Members
        /// <summary>
        /// Value returned by GetExpandModuleName.
        /// </summary>
        private const string ModuleName = "Expand";
        public const string GROUP = "Group";
        /// <summary>
        /// Cache filled on the first RepoManager read that finds a manager on ms.ExpandManager.
        /// </summary>
        private RepositoryManager _repoManager = null;
        #endregion
        #region De/Constructors
        public ExpandDesignerBase(AlfaView aView, AlfaControl aControl) : base(aView, aControl)
        {
        }
        #endregion
        #region public members
        public override string GetExpandModuleName() { return ExpandDesignerBase.ModuleName; }

        public RepositoryManager RepoManager
        {
            get
            {
                // The lookup is tried again on every read while the cache is null, so a manager
                // attached later is still found. If the object held there is not a
                // RepositoryManager, the as-cast leaves the cache null and the property returns
                // null.
                if (_repoManager == null && ms.ExpandManager.RepositoryManager != null)
                {
                    _repoManager = ms.ExpandManager.RepositoryManager as RepositoryManager;
                    return _repoManager;
                }
                return _repoManager;
            }
        }

        /// <summary>
        /// Prepares text for viewing in the text editor.
        /// </summary>
        /// <param name="ev">PresentationEvent.</param>
        /// <param name="dlgCaption">Dialog caption.</param>
        /// <param name="aText">Text.</param>
        protected void ShowText(PresentationEvent ev, string dlgCaption, string aText)
        {
            // The edit event and the globals entry use the same key, _showText, so the caption and
            // text stored next are found under the key the event was created with.
            this.CreateEditEvent(ev, "_showText", "PropGridTextEditor");
            globals["_showText"] = new PropGridTextEditorHandler.DlgData(dlgCaption, aText);
        }

        /// <summary>
        /// Show the usage of the object tied to the design node.
        /// </summary>
        /// <param name="ev">PresentationEvent object.</param>
        protected virtual void CmShowObjectUsage(PresentationEvent ev)
        {
            // Earlier reports and messages are cleared first, so a run with no selected node, or
            // with a tag that is not IDefAttributes, leaves state empty instead of showing old
            // results.
            state.Clear();
            if (this.SelectedNode == null) return;
            try
            {
                IDefAttributes iAttr = this.SelectedNode.Tag as IDefAttributes;
                if (iAttr != null)
                {
                    List<IDefAttributes> objList = new List<IDefAttributes> { iAttr };
                    AlfaMMAnalyzer mma = new AlfaMMAnalyzer(ms);
                    // The analysis runs on a one-item list with an empty first argument. A
                    // non-empty UsageDataSet becomes the report, and otherwise a translated info
                    // message is set.
                    mma.GetObjectsUsage("", objList);
                    if (!AlfaDataSet.IsNullOrEmpty(mma.UsageDataSet))
                        state.ReportDataSet = mma.UsageDataSet;
                    else
                        state.InfoMessage = Tr.Translate("No usage has been found");
                }
            }
            catch (Exception ex) { state.SetError(ex); }
        }
        public virtual void RenameObject(IDefAttributes aDef, String oldName)
        {
            AlfaMMDesignManager.RenameObject(ms, aDef, oldName, GetEmbeddedObjectOwner(aDef));
        }

        public virtual void DeleteObject(IDefAttributes aDef)
        {
            AlfaMMDesignManager.DeleteObject(ms, aDef, GetEmbeddedObjectOwner(aDef));
        }

        /// <summary>
        /// Owner passed to AlfaMMDesignManager on rename and delete. This base returns null, and a
        /// subclass can override it to supply one.
        /// </summary>
        public virtual Object GetEmbeddedObjectOwner(IDefAttributes aDef)
        {
            return null;
        }

        public virtual void SetRepositoryNodeImage(AlfaExplNode aNode)
        {
            if (RepoManager == null || !RepoManager.IsConnected)
                return;

            IDefAttributes iAttr = aNode.Tag as IDefAttributes;
            if (iAttr == null )
                return;
        }

        public virtual bool AddRepositoryMenu(WebDesignerMenu cMenu, AlfaExplNode aNode)
        {
            if (RepoManager == null || !RepoManager.IsConnected)
                return false;

            IDefAttributes iAttr = aNode.Tag as IDefAttributes;
            if (iAttr == null)
                return false;

            // Returns true when the check-out item was added, or when the object needs no
            // check-out, is not checked out and is not editable. Returns false with no connection,
            // with a tag that is not IDefAttributes, or after the undo item and separator were
            // added.
            bool freeLastItem = false;
            // Check-out is tested first, so an object that needs it gets only that item. One
            // already checked out gets the undo item followed by a separator.
            if (RepoManager.IsCheckOutForEditRequired(iAttr))
            {
                cMenu.AddItem(Tr.Translate("Check Out for Edit..."), "CmRepositoryCheckOutForEdit");
                freeLastItem = true;
            }
            else if (RepoManager.IsCheckedOutForEdit(iAttr))
            {
                cMenu.AddItem(Tr.Translate("Undo and Reload from Repository..."), "CmRepositoryUndo");
                cMenu.AddSeparator();
                freeLastItem = false;
            }
            else
            { 
                if (!RepoManager.IsEditable(iAttr))
                    freeLastItem = true;   
            }

            return freeLastItem;
        }
        
        public virtual bool IsRepositoryEditable(IDefAttributes anObj)
        {
            try
            {
                // With no repository connected every object counts as editable. If the check
                // throws, the error goes to state and true is returned as well.
                if (RepoManager == null || !RepoManager.IsConnected)
                    return true;
                return RepoManager.IsEditable(anObj);
            }
            catch (Exception ex)
            {
                this.state.SetError(ex);
                return true;
            }
        }

        /// <summary>
        /// Its name matches the command string given to the check-out menu item. The refresh runs
        /// only after CheckOutForEdit returns without throwing, and any exception is stored in
        /// state.
        /// </summary>
        private void CmRepositoryCheckOutForEdit(PresentationEvent ev)
        {
            try
            {
                if (RepoManager == null || !RepoManager.IsConnected)
                    return;
                IDefAttributes iAttr = SelectedNode.Tag as IDefAttributes;
                if (iAttr == null)
                    return;
                RepoManager.CheckOutForEdit(iAttr, true);
                UpateFromRepository(iAttr);
            }
            catch (Exception ex) { state.SetError(ex); }
        }
        private void CmRepositoryUndo(PresentationEvent ev)
        {
            try
            {
                if ((this.RepoManager == null) || !this.RepoManager.IsConnected)
                    return;
                
                IDefAttributes iAttr = this.SelectedNode.Tag as IDefAttributes;
                if (iAttr == null)
                    return;
                
                // Undo runs before UpateFromRepository, so the refresh works on the reverted
                // object. An exception from either call goes to state.
                this.RepoManager.Undo(iAttr);
                this.UpateFromRepository(iAttr);
            }
            catch (Exception ex) { this.state.SetError(ex); }
        }

        /// <summary>
        /// Empty here; it is called after check-out and undo so that a subclass can reload the
        /// object from the repository.
        /// </summary>
        public virtual void UpateFromRepository(IDefAttributes attr) 
        {

        }


        #endregion
    }
}
