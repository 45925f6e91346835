/*
 * Builds and refreshes the designer tree for a presentation model, with sections for GUI schemes,
 * explorer class nodes, class settings, wizards, view schemes and selectors. Each node's Tag holds
 * the model object or marker string it stands for. The Rescan and Build methods clear a node's
 * children and rebuild them by casting that Tag, so a node's Tag type must match the method that
 * rescans it. A selection object is passed down through the Create and Rescan calls, and the node
 * whose Tag matches it is selected, and for wizard parts also expanded. IsManagerObject sorts
 * nodes by Tag type, by marker string or by reference to a stored section root. Command handlers
 * prepare edit events, and ExecuteAfterEditEvent routes finished edits either to local handling or
 * to the base class.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;

using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using AlfaCore;
using AlfaCore.DataWorkbench;
using static AlfaCore.AlfaReport;
using AlfaCore.Design;
using static AlfaCore.Design.ExpandModule;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        #region constructor/destructor
        private const string ModuleName = "PMDesigner";

        /// <summary>
        /// Section roots of the designer tree. In this class styleRoot is the parent of GUI scheme
        /// nodes and wizardRoot the parent of wizard groups and ungrouped wizards. editViewRoot,
        /// classSettingsRoot, viewSchemeRoot and wizardRoot are matched by reference in
        /// IsManagerObject. The constructor does not set them, so they stay null until assigned,
        /// and builders that use them as parents need them set first.
        /// </summary>
        private AlfaExplNode applRoot;
        private AlfaExplNode editViewRoot;
        private AlfaExplNode classSettingsRoot;
        private AlfaExplNode presentationRoot;
        private AlfaExplNode monitorRoot;
        private AlfaExplNode styleRoot;
        private AlfaExplNode xmlObjectRoot;
        private AlfaExplNode objManagerRoot;
        private AlfaExplNode explorersRoot;
        private AlfaExplNode customEditorRoot;
        private AlfaExplNode textTemplateRoot;
        private AlfaExplNode wizardRoot;
        private AlfaExplNode viewSchemeRoot;
        private AlfaExplNode selectorRoot;
        private AlfaExplNode visualizationRoot;
        private AlfaExplNode widgetRoot;
        private AlfaExplNode conditionRoot;
        private bool caDef;

        /// <summary>
        /// Reads and writes bIsRootManager, which starts as true.
        /// </summary>
        public bool IsRootManager
        {
            get { return bIsRootManager; }
            set { bIsRootManager = value; }
        }

        private bool bIsRootManager = true;

        /// <summary>
        /// Only hands the model source and designer type to the base class; all section root fields
        /// are still null afterwards.
        /// </summary>
        public PresentationModelDesigner(AlfaModelSource ms, Designers aDesignerType) : base(ms, aDesignerType)
        {  
        }
        #endregion

        #region Expand interface

        #region IExpandDesigner

        /// <summary>
        /// Exposes the inherited ms field through the interface member.
        /// </summary>
        public AlfaModelSource MS { get { return ms; } }

        /// <summary>
        /// Hides the base member with new and returns Grid typed as IAlfaPropertyGrid.
        /// </summary>
        public new IAlfaPropertyGrid PropertyGrid { get { return Grid; } }

        #endregion

        #region IExpandDesignerTree

        /// <summary>
        /// Passes straight through to Explorer.rootNode. The setter uses an as-cast, so a value
        /// that is not an AlfaExplNode stores null instead of throwing.
        /// </summary>
        public IExpandDesignerTreeNode RootNode
        {
            get
            {
                return Explorer.rootNode;
            }
            set
            {
                Explorer.rootNode = value as AlfaExplNode;
            }
        }

        private AlfaExplNode _contentAreaRoot;

        /// <summary>
        /// The setter uses an as-cast, so a node of any other type clears the content area root to
        /// null.
        /// </summary>
        public IExpandDesignerTreeNode ContentAreaRootNode
        {
            get
            {
                return _contentAreaRoot;
            }
            set
            {
                _contentAreaRoot = value as AlfaExplNode;
            }
        }

        /// <summary>
        /// Replaces any existing root with a new folder-style node that has a context menu. Call it
        /// before CreateSubNode is given the root as parent.
        /// </summary>
        public void CreateRootNode()
        {
            Explorer.rootNode = new AlfaExplNode();
            Explorer.rootNode.Text = Tr.Translate("Presentation Model");
            Explorer.rootNode.Picture = "Group";
            Explorer.rootNode.Icon = "dlt dlt-icon-folder-open";

            Explorer.rootNode.HasMenu = true;
        }

        /// <summary>
        /// Only aText, aTag and anImage reach the new node, and aText passes through Tr.Translate
        /// first. aParentNode must be an AlfaExplNode, because otherwise the as-cast yields null
        /// and the CreateNode call throws.
        /// </summary>
        public IExpandDesignerTreeNode CreateSubNode(IExpandDesignerTreeNode aParentNode, string aName, string aText, object aTag, string anImage)
        {
            AlfaExplNode subNode = (aParentNode as AlfaExplNode).CreateNode(Tr.Translate(aText)) as AlfaExplNode;
            subNode.Tag = aTag;
            subNode.Picture = anImage;
            return subNode;
        }

        /// <summary>
        /// Same as CreateSubNode, but the child is placed at index through CreateInsertNode. With
        /// the defaults the node gets a null Tag and an empty picture.
        /// </summary>
        public IExpandDesignerTreeNode InsertSubNode(IExpandDesignerTreeNode aParentNode, int index, string aName, string aText, object aTag = null, string anImage = "")
        {
            AlfaExplNode subNode = (aParentNode as AlfaExplNode).CreateInsertNode(index, Tr.Translate(aText)) as AlfaExplNode;
            subNode.Tag = aTag;
            subNode.Picture = anImage;
            return subNode;
        }

        /// <summary>
        /// The as-cast means a node of another type sets SelectedNode to null.
        /// </summary>
        public void SelectNode(IExpandDesignerTreeNode aNode)
        {
            SelectedNode = aNode as AlfaExplNode;
        }

        #endregion

        #region abstract methods

        /// <summary>
        /// The whole rebuild is delegated to PresentationModelDesignerHelpers, which gets this
        /// designer and the object to select afterwards.
        /// </summary>
        public override void RescanTree(object aSelObj)
        {            
            PresentationModelDesignerHelpers.RescanDesignerTree(this, aSelObj);
        }

        #endregion

        #endregion

        /// <summary>
        /// Returns true when the node belongs to a kind this designer manages, judged by its Tag
        /// type, a marker string in Tag, or identity with a stored section root. The checks run in
        /// order and the first match returns. For example, a Tag of "XmlObjectGroup" gives true and
        /// a Tag of "Other" reaches the final false. In the checks that join a root comparison with
        /// a string test, &amp;&amp; binds tighter than ||, so the root match alone is enough.
        /// aNode must not be null, because its Tag is read at once.
        /// </summary>
        public bool IsManagerObject(AlfaExplNode aNode)
        {
            if (aNode.Tag is AlfaAppEnvDef)
                return true;

            if (aNode.Tag is string tag_ && tag_ == "Applications")
                return true;

            if (aNode == editViewRoot || aNode.Tag is string tag__ && tag__.ToString() == "GROUP")
                return true;

            if (aNode.Tag is string tag___ && tag___.Equals("CustomEditors"))
                return true;

            if (aNode == classSettingsRoot)
                return true;

            if (aNode == viewSchemeRoot)
                return true;

            if (aNode.Tag is string tag____ && tag____ == "PresentationObjects")
                return true;

            if (aNode.Tag is string tag_____ && tag_____ == "PresentationGroup")
                return true;

            if (aNode.Tag is AlfaXmlObject)
                return true;

            if (aNode.Tag is string tag______)
                if (tag______ == "XmlObjects" || tag______ == "XmlObjectGroup")
                    return true;

            if (aNode.Tag is AlfaSolutionManagerDef)
                return true;

            if (aNode.Tag is string tag______________)
                if (tag______________ == "TextTemplates" || tag______________ == "TextTemplateGroup")
                    return true;

            if (aNode.Tag is string tag_______)
                if (tag_______ == "Icon Gallery")
                    return true;

            if (aNode == wizardRoot || aNode.Tag is string tag________ && tag________ == "WizardGroup")
                return true;

            if (aNode.Tag is DataWorkbenchDef)
                return true;

            if (aNode.Tag is AlfaWizardDef)
                return true;

            if (aNode.Tag is AlfaWizardStep)
                return true;

            if (aNode.Tag is AlfaWizardActionArray)
                return true;

            if (aNode.Tag is AlfaWizardCheckArray)
                return true;

            if (aNode.Tag is AlfaWizardConditionArray)
                return true;

            if (aNode.Tag is AlfaWizardCondition)
                return true;

            if (aNode.Tag is AlfaWizardAction)
                return true;

            if (aNode.Tag is AlfaWizardCheck)
                return true;

            if (aNode.Tag is string tag_________ && tag_________ == "AllViews")
                return true;

            if (aNode.Tag is string tag_________________)
                if (tag_________________ == "Monitor Templates" || tag_________________ == "ObjectViewGroup")
                    return true;

            if (aNode.Tag is string tag__________ && tag__________.Equals("SolutionManagers"))
                return true;

            if (aNode.Tag is AlfaAppDef)
                return true;

            if (aNode.Tag is AlfaExplorerDef)
                return true;

            if (aNode.Tag is AlfaExplNodeDef)
                return true;

            if (aNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(aNode))
                return true;

            if (aNode.Tag is AlfaViewEntry)
                return true;

            if (aNode.Tag is AlfaViewDef || IsViewEntryGraphicView(aNode))
                return true;

            if (aNode.Tag is AlfaVisibilityRule)
                return true;

            if (IsViewEntryProfile(aNode))
                return true;

            if (aNode.Tag is ProfileGroupDef)
                return true;

            if (aNode.Tag is ProfilePropertyDef)
                return true;

            if (aNode.Tag is AlfaClassSettings)
                return true;

            if (aNode.Tag is AlfaViewScheme)
                return true;

            // TorlafenViewDef is excluded here because view definitions were already accepted
            // above, together with graphic view entries.
            if (aNode.Tag is AlfaPresentationDef && (!(aNode.Tag is AlfaViewDef)))
                return true;

            // Only buttons with no parent button count, so nested buttons give false here unless a
            // later check matches them.
            if (aNode.Tag is AlfaButton && ((AlfaButton)aNode.Tag).Parent == null)
                return true;

            if (aNode.Tag is AlfaObjectViewDef)
                return true;

            // A cockpit node is expected to sit under an object view node, so its parent's Tag is
            // cast to TorlafenObjectViewDef. Outside design mode, cockpits of private object views
            // are left out.
            if (aNode.Tag is AlfaObjectCockpitDef)
                if (IsDesignMode || ((AlfaObjectViewDef)aNode.Parent.Tag).IsPrivate == false)
                    return true;

            if (aNode.Tag is AlfaTextTemplate)
                return true;

            if (aNode.Tag is AlfaLocaleTextTemplate)
                return true;

            if (aNode.Tag is AlfaTextTemplateQuery)
                return true;

            if (aNode.Tag is AlfaIconGroupDef)
                return true;

            if (aNode.Tag is AlfaSelectorDef)
                return true;

            if (aNode.Tag is string tag___________ && tag___________ == "DecisionTrees")
                return true;

            if (aNode.Tag is DecisionTreeDef)
                return true;

            if (aNode.Tag is DecisionTreeNodeDef)
                return true;

            if (aNode.Tag is DecisionTreeBranchDef)
                return true;

            if (aNode.Tag is VisualizationItem)
                return true;

            if (aNode.Tag is AlfaConditionDef)
                return true;

            return false;
        }


        #region custom events

        /// <summary>
        /// Opens a simple-editor edit event for the date-based save and then writes DateTime.Today,
        /// the current date with time 00:00, into the Date field of tmpInstance.
        /// </summary>
        public void CmSaveChangesByDate(PresentationEvent ev)
        {
            CreateEditEvent(ev, "CmSaveChangesByDate", "SaveChangesByDate", DefaultEditorType.SimpleEditor);

            tmpInstance.PutValue("Date", DateTime.Today); 
        }

        #endregion

        /// <summary>
        /// A false bRes returns at once, so neither the local handler nor the base class sees
        /// failed or cancelled edits. The class-based content area command is finished locally and
        /// skips the base, and every other command goes to the base implementation.
        /// </summary>
        public override void ExecuteAfterEditEvent(PresentationEvent ev, string aCmd, bool bRes)
        {
            if (!bRes)
                return;

            if (aCmd == "CmNewContentArea_ClassBased")
            {
                CmNewContentArea_ClassBased_AfterEdit(ev, bRes);
                return;
            }

            base.ExecuteAfterEditEvent(ev, aCmd, bRes);
        }

        #region cmManageAppExplorers

        /// <summary>
        /// Prepares the multi-select dialog for the application selected in the tree. The
        /// selectable range is every explorer name, sorted, and the preset selection is the
        /// application's current explorer list. SelectedNode.Tag must be a TorlafenAppDef or the
        /// cast throws.
        /// </summary>
        public void CmManageAppExplorers(PresentationEvent ev)
        {
            CreateEditEvent(ev, "CmManageAppExplorers", "PM_Multi_Selector", DefaultEditorType.SimpleEditor);
            AlfaExplorerDefArray defs = ModelSource.ViewManager.Explorers;
            defs.SortByName();
            // The names are collected after SortByName, so the selectable range follows sorted
            // name order.
            AlfaStrArray expls = new AlfaStrArray();
            for (int i = 0; i < defs.Count; i++)
            {
                expls.Add(defs[i].Name);
            }
            // The range goes into Globals under "PM_Selector_Range", while the preset selection
            // goes separately into the "StringArray" field of tmpInstance.
            Globals["PM_Selector_Range"] = expls;
            AlfaAppDef aDef = (AlfaAppDef)SelectedNode.Tag;
            // The application's explorer names are added one by one to a new AlfaStrArray, so the
            // edited list is a separate array object from aDef.Explorers.
            AlfaStrArray appExpls = new AlfaStrArray();
            for (int i = 0; i < aDef.Explorers.Count; i++)
            {
                appExpls.Add(aDef.Explorers[i]);
            }
            tmpInstance.PutValue("StringArray", appExpls);
        }
        #endregion

        #region gui schemes

        /// <summary>
        /// Sorts the view manager's GUI schemes and then adds one node per scheme under styleRoot,
        /// so the nodes follow the sorted order. styleRoot must already exist.
        /// </summary>
        private void CreateGuiSchemes(object aSelObj)
        {
            ms.ViewManager.GuiSchemes.Sort();
            for (int i = 0; i < ms.ViewManager.GuiSchemes.Count; i++)
            {
                AlfaGuiScheme aScheme = ms.ViewManager.GuiSchemes[i];
                CreateGuiSchemeNode(aScheme, aSelObj);
            }
        }

        /// <summary>
        /// The default scheme gets a fixed label instead of its name. The picture key comes from
        /// the lower-cased accessibility, for example Public gives "GuiScheme_public".
        /// </summary>
        private AlfaExplNode CreateGuiSchemeNode(AlfaGuiScheme aScheme, object aSelObj)
        {
            string name = aScheme.Default ?
                Tr.TranslateMM("Default Scheme") :
                aScheme.Name;
            AlfaExplNode node = styleRoot.CreateNode(name) as AlfaExplNode;
            node.Tag = aScheme;
            node.Picture = "GuiScheme_" + aScheme.Accessibility.ToString().ToLower();
            node.HasMenu = true;
            return node;
        }

        #endregion

        #region Presentation Logic - Presentation Navigator

        /// <summary>
        /// The label is the class name, plus "/Type" when Type is not empty. For example, ClassName
        /// "Order" with Type "Archive" gives "Order/Archive". Each view entry becomes a child node,
        /// and null is passed, so none of them is selected here.
        /// </summary>
        private AlfaExplNode CreateExplorerClassNode(AlfaExplNode aParentNode, AlfaExplNodeDef aNodeDef)
        {
            string text = aNodeDef.ClassName;
            if (aNodeDef.Type != "")
                text += "/" + aNodeDef.Type;
            AlfaExplNode node = aParentNode.CreateNode(text) as AlfaExplNode;
            node.Picture = "PresentationItem";
            node.Tag = aNodeDef;
            node.HasMenu = true;
            for (int e = 0; e < aNodeDef.Entries.Count; e++)
            {
                AlfaViewEntry be = aNodeDef.Entries[e];
                CreateViewEntryNode(node, be, null);
            }
            return node;
        }

        /// <summary>
        /// Builds an image key from the report state and an accessibility suffix. Any accessibility
        /// other than Protected or Private gets "_public". For example, Retired with Protected
        /// gives "ReportRetired_protected". A state outside the three cases returns an empty
        /// string.
        /// </summary>
        private string GetReportStateNodeImageKey(AlfaReport.States aState, AlfaAccessibility accessibility = AlfaAccessibility.Public)
        {
            string accessibilityString = "_public";
            if (accessibility == AlfaAccessibility.Protected)
                accessibilityString = "_protected";
            if (accessibility == AlfaAccessibility.Private)
                accessibilityString = "_private";

            string key = string.Empty;
            switch (aState)
            {
                case AlfaReport.States.Active:
                    key = "ReportActive" + accessibilityString;
                    break;
                case AlfaReport.States.Plan:
                    key = "ReportPlan" + accessibilityString;
                    break;
                case AlfaReport.States.Retired:
                    key = "ReportRetired" + accessibilityString;
                    break;
            }
            return key;
        }

        /// <summary>
        /// Rebuilds the children from the definition in the Tag, which must be a
        /// TorlafenExplNodeDef. Existing children are cleared first so that entries are not shown
        /// twice.
        /// </summary>
        private void RescanExplorerClassNode(AlfaExplNode aNode)
        {
            aNode.ClearNodes();
            AlfaExplNodeDef aNodeDef = (AlfaExplNodeDef)aNode.Tag;
            for (int e = 0; e < aNodeDef.Entries.Count; e++)
            {
                AlfaViewEntry be = aNodeDef.Entries[e];
                CreateViewEntryNode(aNode, be, null);
            }
        }

        #endregion

        #region class settings

        /// <summary>
        /// In light design mode, hidden class settings get no node and null is returned, so callers
        /// must allow for null. The text and picture are set by RescanClassSettingsNode and not
        /// here.
        /// </summary>
        public AlfaExplNode CreateClassSettingsNode(AlfaExplNode aParentNode, AlfaClassSettings aDef, object aSelObj)
        {
            if (IsDesignLightMode && (aDef.Visibility == Visibility.Hidden))
                return null;
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Tag = aDef;
            node.HasMenu = true;
            RescanClassSettingsNode(node, aSelObj);
            return node;
        }

        /// <summary>
        /// Refreshes the label, adding " *" for the default settings, so "Customer" becomes
        /// "Customer *". The picture key joins the accessibility, for example
        /// "ClassSettingsPublic.png". The selection test is a reference comparison, because aSelObj
        /// is typed object. The property children are built last.
        /// </summary>
        public void RescanClassSettingsNode(AlfaExplNode aNode, object aSelObj)
        {
            AlfaClassSettings aDef = (AlfaClassSettings)aNode.Tag;
            aNode.Text = aDef.Name;
            if (aDef.IsDefault)
                aNode.Text += " *";
            aNode.Picture = "ClassSettings" + aDef.Accessibility.ToString() + ".png";
            if (aDef == aSelObj)
                SelectNode(aNode);
            BuildClassSettingsPropsNode(aNode, aSelObj);
        }

        #endregion

        #region wizard logic

        /// <summary>
        /// Runs in two passes. First, one "WizardGroup" node per group name, and for each group all
        /// wizards are scanned and those in that group are added. Then wizards with an empty Group
        /// are added directly under wizardRoot, after the group nodes. For example, groups
        /// ["A","B"] with W1 in A, W2 ungrouped and W3 in B give A→W1, B→W3, then W2 at root level.
        /// </summary>
        private void CreateWizardTree(object aSelObj)
        {
            AlfaViewManager vm = ms.ViewManager;

            AlfaStrArray groups = vm.GetWizardGroups();

            for (int i = 0; i < groups.Count; i++)
            {
                AlfaExplNode node = wizardRoot.CreateNode(groups[i]) as AlfaExplNode;
                node.Tag = "WizardGroup";
                node.Picture = "Group";
                node.HasMenu = true;

                for (int j = 0; j < vm.Wizards.Count; j++)
                {
                    AlfaWizardDef wizDef = vm.Wizards[j];

                    if (wizDef.Group != groups[i])
                        continue;

                    CreateWizardNode(node, wizDef, aSelObj);
                }
            }
            for (int i = 0; i < vm.Wizards.Count; i++)
            {
                AlfaWizardDef wizDef = vm.Wizards[i];

                if (wizDef.Group != "")
                    continue;

                CreateWizardNode(wizardRoot, wizDef, aSelObj);
            }
        }

        /// <summary>
        /// Light design mode keeps only wizards whose Visibility is Visible, which is stricter than
        /// class settings, where only Hidden is dropped. A TechInfo warning replaces the
        /// accessibility picture. Steps come before secondary views, and a matching selection both
        /// selects and expands the node.
        /// </summary>
        public AlfaExplNode CreateWizardNode(AlfaExplNode aParentNode, AlfaWizardDef aDef, object aSelObj)
        {
            if (IsDesignLightMode && (aDef.Visibility != Visibility.Visible))
                return null;
            AlfaViewManager aVM = ms.ViewManager;
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Tag = aDef;
            node.Picture = "Wizard" + aDef.Accessibility.ToString() + ".png";
            node.HasMenu = true;
            if (aDef.TechInfo.Warning)
                node.Picture = "Warning";

            for (int i = 0; i < aDef.Steps.Count; i++)
                CreateWizardStepNode(node, aDef.Steps[i], aSelObj);

            for (int i = 0; i < aDef.SecondaryViews.Count; i++)
                CreateSecondaryViewNode(node, aDef.SecondaryViews[i], aSelObj);

            if (aDef == aSelObj)
            {
                SelectNode(node);
                node.IsExpanded = true;
            }
            return node;
        }

        /// <summary>
        /// The node's children are filled by RescanWizardStepNode, which calls back into this
        /// method for substeps, so the tree follows the step nesting to any depth.
        /// </summary>
        private AlfaExplNode CreateWizardStepNode(AlfaExplNode aParentNode, AlfaWizardStep aStep, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aStep.Name) as AlfaExplNode;
            node.Tag = aStep;
            node.Picture = "WizardStep.png";
            node.HasMenu = true;
            RescanWizardStepNode(node, aStep, aSelObj);
            return node;
        }

        /// <summary>
        /// Clears the node and rebuilds five fixed group nodes in a fixed order. Each is tagged
        /// with the step's own array, so IsManagerObject accepts them and the Rescan methods can
        /// cast Tag back. Substeps and then secondary views follow. Only the pre-conditions receive
        /// aSelObj, because the action and check rescans always pass null to their child nodes.
        /// </summary>
        private void RescanWizardStepNode(AlfaExplNode aNode, AlfaWizardStep aStep, object aSelObj)
        {
            aNode.ClearNodes();

            // Preconditions
            AlfaExplNode preCondNode = aNode.CreateNode(Tr.Translate("Pre-Conditions")) as AlfaExplNode;
            preCondNode.Tag = aStep.PreConditions;
            preCondNode.Picture = "Group";
            preCondNode.HasMenu = true;
            RescanWizardStepConditions(preCondNode, aSelObj);

            // Preactions
            AlfaExplNode preActNode = aNode.CreateNode(Tr.Translate("Action on Entered Step")) as AlfaExplNode;
            preActNode.Tag = aStep.PreActions;
            preActNode.Picture = "Group";
            preActNode.HasMenu = true;
            RescanWizardStepActions(preActNode);

            // CheckEntries
            AlfaExplNode chkNode = aNode.CreateNode(Tr.Translate("Post-Conditions")) as AlfaExplNode;
            chkNode.Tag = aStep.CheckEntries;
            chkNode.Picture = "Group";
            chkNode.HasMenu = true;
            RescanWizardStepCheckEntries(chkNode);

            // PostActions
            AlfaExplNode postActNode = aNode.CreateNode(Tr.Translate("Action on Exited Step")) as AlfaExplNode;
            postActNode.Tag = aStep.PostActions;
            postActNode.Picture = "Group";
            postActNode.HasMenu = true;
            RescanWizardStepActions(postActNode);

            // CancelActions
            AlfaExplNode cancelActNode = aNode.CreateNode(Tr.Translate("Action on Cancelled Step")) as AlfaExplNode;
            cancelActNode.Tag = aStep.CancelActions;
            cancelActNode.Picture = "Group";
            cancelActNode.HasMenu = true;
            RescanWizardStepActions(cancelActNode);

            // Substeps
            for (int i = 0; i < aStep.Steps.Count; i++)
                CreateWizardStepNode(aNode, aStep.Steps[i], aSelObj);

            for (int i = 0; i < aStep.SecondaryViews.Count; i++)
                CreateSecondaryViewNode(aNode, aStep.SecondaryViews[i], aSelObj);

            if (aStep == aSelObj)
            {
                SelectNode(aNode);
                aNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Labels the node with the check's ToString text. A matching selection selects and expands
        /// it.
        /// </summary>
        private AlfaExplNode CreateWizardCheckNode(AlfaExplNode aParentNode, AlfaWizardCheck ceDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(ceDef.ToString()) as AlfaExplNode;
            node.Picture = "StepCondition";
            node.HasMenu = true;
            node.Tag = ceDef;
            if (ceDef == aSelObj)
            {
                SelectNode(node);
                node.IsExpanded = true;
            }
            return node;
        }

        /// <summary>
        /// Same pattern as check nodes. The label is the condition's ToString text, and selection
        /// is by reference comparison.
        /// </summary>
        private AlfaExplNode CreateWizardConditionNode(AlfaExplNode aParentNode, AlfaWizardCondition ceDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(ceDef.ToString()) as AlfaExplNode;
            node.Picture = "StepCondition";
            node.HasMenu = true;
            node.Tag = ceDef;
            if (ceDef == aSelObj)
            {
                SelectNode(node);
                node.IsExpanded = true;
            }
            return node;
        }

        /// <summary>
        /// Uses the trimmed action name as the label. When that is empty, the event type name is
        /// used instead, so a name of "  " shows the EventType text.
        /// </summary>
        private AlfaExplNode CreateWizardActionNode(AlfaExplNode aParentNode, AlfaWizardAction anAction, object aSelObj)
        {
            string text = anAction.Name.Trim();
            if (string.IsNullOrEmpty(text))
                text = anAction.EventType.ToString();
            AlfaExplNode node = aParentNode.CreateNode(text) as AlfaExplNode;
            node.Picture = "StepAction";
            node.Tag = anAction;
            node.HasMenu = true;
            if (anAction == aSelObj)
            {
                SelectNode(node);
                node.IsExpanded = true;
            }
            return node;
        }

        /// <summary>
        /// Refreshes the label and picture from the wizard in Tag, which must be an AlfaWizardDef.
        /// It then rebuilds the children with no selection, and finally always selects and expands
        /// this wizard node.
        /// </summary>
        private void RescanWizardNode(AlfaExplNode aNode)
        {
            AlfaWizardDef aDef = (AlfaWizardDef)aNode.Tag;
            aNode.Text = aDef.Name;
            aNode.ClearNodes();
            aNode.Picture = "Wizard" + aDef.Accessibility.ToString() + ".png";
            if (aDef.TechInfo.Warning)
                aNode.Picture = "Warning";

            for (int i = 0; i < aDef.Steps.Count; i++)
                CreateWizardStepNode(aNode, aDef.Steps[i], null);

            for (int i = 0; i < aDef.SecondaryViews.Count; i++)
                CreateSecondaryViewNode(aNode, aDef.SecondaryViews[i], null);

            SelectNode(aNode);
            aNode.IsExpanded = true;
        }


        /// <summary>
        /// Tag must be an AlfaWizardActionArray. Children are rebuilt in array order with no
        /// selection.
        /// </summary>
        private void RescanWizardStepActions(AlfaExplNode aNode)
        {
            aNode.ClearNodes();

            AlfaWizardActionArray defs = (AlfaWizardActionArray)aNode.Tag;

            for (int i = 0; i < defs.Count; i++)
                CreateWizardActionNode(aNode, defs[i], null);
        }

        /// <summary>
        /// Tag must be an AlfaWizardConditionArray. Unlike the action and check rescans, the
        /// selection object is passed through to each condition node.
        /// </summary>
        private void RescanWizardStepConditions(AlfaExplNode aNode, object aSelObj)
        {
            aNode.ClearNodes();

            AlfaWizardConditionArray defs = (AlfaWizardConditionArray)aNode.Tag;

            for (int i = 0; i < defs.Count; i++)
                CreateWizardConditionNode(aNode, defs[i], aSelObj);
        }

        /// <summary>
        /// Tag must be an AlfaWizardCheckArray, and each check becomes a child with no selection.
        /// </summary>
        private void RescanWizardStepCheckEntries(AlfaExplNode aNode)
        {
            aNode.ClearNodes();

            AlfaWizardCheckArray defs = (AlfaWizardCheckArray)aNode.Tag;

            for (int i = 0; i < defs.Count; i++)
                CreateWizardCheckNode(aNode, defs[i], null);
        }
        #endregion

        #region Presentation Logic - View Scheme

        /// <summary>
        /// The picture key joins the accessibility, for example "ViewSchemePublic.png". Selection
        /// uses Equals only when a selection object is given.
        /// </summary>
        private AlfaExplNode CreateViewSchemeNode(AlfaExplNode aParentNode, AlfaViewScheme aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            node.Picture = "ViewScheme" + aDef.Accessibility.ToString() + ".png";
            node.Tag = aDef;
            node.HasMenu = true;
            if (aSelObj != null && aDef.Equals(aSelObj))
                SelectNode(node);
            return node;
        }

        #endregion

        #region Presentation Logic - Selector

        /// <summary>
        /// The selector's class entries are sorted before BuildSelectorNode runs, so the child
        /// nodes appear in sorted order.
        /// </summary>
        private AlfaExplNode CreateSelectorNode(AlfaExplNode aParentNode, AlfaSelectorDef aDef, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;

            node.Picture = "Presentation";
            node.Tag = aDef;
            node.HasMenu = true;
            aDef.ClassEntries.Sort();

            BuildSelectorNode(node, aSelObj);

            return node;
        }

        /// <summary>
        /// Tag must be an AlfaSelectorDef. Children are cleared first so a rebuild does not
        /// duplicate entries. Each class entry then gets a node and the same selection object.
        /// </summary>
        private void BuildSelectorNode(AlfaExplNode aNode, object aSelObj)
        {
            AlfaSelectorDef aDef = (AlfaSelectorDef)aNode.Tag;
            aNode.ClearNodes();
            if (aSelObj != null && aDef.Equals(aSelObj))
                SelectNode(aNode);
            for (int i = 0; i < aDef.ClassEntries.Count; i++)
                CreateSelectorClassEntryNode(aNode, aDef.ClassEntries[i], aSelObj);
        }

        /// <summary>
        /// The class entry node is labelled with the class name, and its children are filled by
        /// BuildSelectorClassEntryNode with the same selection object.
        /// </summary>
        private AlfaExplNode CreateSelectorClassEntryNode(AlfaExplNode aParentNode, AlfaSelectorClassEntry anEntry, object aSelObj)
        {
            AlfaExplNode node = aParentNode.CreateNode(anEntry.ClassName) as AlfaExplNode;

            node.Picture = "Class";
            node.Tag = anEntry;
            node.HasMenu = true;

            BuildSelectorClassEntryNode(node, aSelObj);

            return node;
        }

        #endregion
    };

}
