/*
 * Shows a decision tree as a presentation object and hands navigation (going back, choosing a
 * branch, moving next) to a DecisionTreeStateManager. The constructor looks up the tree definition
 * for the presentation's content object. It then either reuses a state manager kept on the view
 * definition or creates and initialises a new one. The toolbar and zoom button are turned off, and
 * export formats and selection are empty. Runtime settings carry only an empty marker object.
 */
using QuanoLix;
using AlfaCore;

namespace PrideRen
{
    /// <summary>
    /// provides a wizard like application of a decision tree
    /// </summary>
    public class AlfaPresentationDecisionTree : AlfaPresentationObject
    {
        #region Fields
        protected DecisionTreeDef decisionTree;
        private DecisionTreeStateManager dtsm;
        #endregion //Fields

        public AlfaPresentationDecisionTree(AlfaView aView, AlfaControl aControl)
            : base(aView, aControl)
        {
            bHasToolBar = false;
            // Falls back to an empty definition when none is found, so decisionTree is never null
            // here and IsEmpty then reports true.
            decisionTree = ms.ViewManager.GetDecisionTreeDef(objDef.ContentObject);
            if (decisionTree == null)
            {
                decisionTree = new DecisionTreeDef();
            }

            // Reusing the manager stored in the view definition's tag keeps its current state;
            // only a newly created manager gets Init.
            if (aView.ViewDef.TagObject != null && aView.ViewDef.TagObject is DecisionTreeStateManager)
            {
                dtsm = (DecisionTreeStateManager)aView.ViewDef.TagObject;
            }
            else
            {
                dtsm = new DecisionTreeStateManager(decisionTree);
                dtsm.Init();
            }
        }
        #region Accessor
        public DecisionTreeStateManager DecisionTreeStateManager
        {
            get { return dtsm; }
        }

        /// <summary>
        /// Gets whether the presentation objects contains a datashow that can be zoomed
        /// </summary>
        public override bool HasZoomButton
        {
            get { return false; }
        }
        #endregion //Accessor

        #region PlatFormDependentStuff
        #region Iplatform independt
        /// <summary>
        /// Checks the validity of the presentation object
        /// </summary>
        /// <returns>Returns a boolean reflecting whether the object is valid</returns>
        public override bool IsEmpty()
        {
            // Empty means the definition has no root node, as with the fallback definition.
            return decisionTree.RootNode == null;
        }

        public override void Clear()
        {
            base.Clear();
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion IplatformIndependent        
        #endregion Platform Implemented

        protected override QuanoLix.AlfaStrArray GetExportFormatTypes()
        {
            QuanoLix.AlfaStrArray res = new QuanoLix.AlfaStrArray();
            return res;
        }

        protected override void RescanInternal()
        {
        }

        #region RuntimeSettings
        #region GetObjectData
        /// <summary>
        /// Gets the object data. must be implemented. is a method early in step between view - creation and populating
        /// populating doesnt have to be successful, but data is to be gathered here.
        /// </summary>
        /// <returns></returns>
        public override bool GetObjectData()
        {
            return true;
        }
        #endregion GetObjectData

        #region Runtime Settings
        public override void SaveRunTimeSettings()
        {
            base.SaveRunTimeSettings();

            var rts = new DecisionTreeRTSettings();

            // The stored object carries no data; RestoreRunTimeSettings only checks whether it is
            // present.
            runTimeSettings.CoreSettings = rts;
        }

        public override void RestoreRunTimeSettings()
        {
            base.RestoreRunTimeSettings();

            // With nothing saved for this object, only the base settings are restored.
            if (runTimeSettings.CoreSettings == null)
            {
                return;
            }
            var rts = (DecisionTreeRTSettings)runTimeSettings.CoreSettings;
            runTimeSettings.Clear();
        }

        #endregion Runtime Settings
        #endregion RuntimeSettings        
        #region Selection Handling

        public override AlfaRefArray GetSelection()
        {
            AlfaRefArray res = new AlfaRefArray();
            return res;
        }

        public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons()
        {
            POSelectionArray res = new POSelectionArray();
            return res;
        }

        public override void SetSelection(AlfaRefArray aSel)
        {
        }
        #endregion //Selection Handling

        public void Back()
        {
            this.dtsm.Back();
        }

        public void SelectBranch(DecisionTreeBranchDef aBranch)
        {
            this.dtsm.SelectBranch(aBranch);
        }

        /// <summary>
        /// Passes on whatever the state manager's Next returns.
        /// </summary>
        public DecisionTreeNextState Next()
        {
            return this.dtsm.Next();
        }
    }

    public class DecisionTreeRTSettings
    {
        public DecisionTreeRTSettings()
        {
        }
    }
}
