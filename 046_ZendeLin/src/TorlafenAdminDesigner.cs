/*
 * Builds and runs the administrator tree of a web designer, covering user profiles with their
 * nested menu items, mandates, and standard and custom business functions together with the views,
 * applications, explorers and object views each function lists. Init creates the explorer and
 * property grid, and RescanTree fills the tree. From then on, each node's Tag holds either a model
 * object or a marker string such as "BFGroup" or "CBFGroup", and the context menu, the property
 * grid and every Cm command branch on that Tag. PreprocessEvent fills a selector range before the
 * base class handles an event. Copy, cut and paste move XML text through ExpandManager.Clipboard.
 * Property-grid edits come back through OnNodeChanged, which updates the model flags and rebuilds
 * the affected nodes.
 */
using System;
using System.Collections.Generic;

namespace ZendeLin
{
    /// <summary>
    /// Designer panel for administration objects. Its state lives in the explorer tree held by the
    /// base class, the four branch roots below, and the selected node that the command methods act
    /// on.
    /// </summary>
    public class AlfaAdminDesigner : ExpandDesignerBase
    {
        /// <summary>
        /// One constant serves both as the settings key and as the expand module name, so renaming
        /// it changes both.
        /// </summary>
        const string ModuleName = "AdminDesigner";
        /// <summary>
        /// Roots of the tree branches. Each stays null until RescanTree creates it, and it is
        /// created only when the matching expand module is present. FillContextMenu, CmPaste and
        /// CmSaveAs recognise these nodes by reference comparison with these fields.
        /// </summary>
        PrideRen.AlfaExplNode profileRoot = null;
        PrideRen.AlfaExplNode mandateRoot = null;
        PrideRen.AlfaExplNode bfRoot = null;
        PrideRen.AlfaExplNode customBFRoot = null;

        /// <summary>
        /// Translated once in the constructor. Each Paste method throws it when the clipboard XML
        /// has no element that fits the target node.
        /// </summary>
        private string pasteErrorMsg = "";

        /// <summary>
        /// Sets the settings key before anything else reads it and caches the translated paste
        /// error text.
        /// </summary>
        public AlfaAdminDesigner(PrideRen.AlfaView aView, PrideRen.AlfaControl aControl) : base(aView, aControl)
        {
            this.settingsKey = ModuleName;
            pasteErrorMsg = AlfaCore.Tr.Translate("Clipboard does not contain content that can be pasted here.");
        }


        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return  AlfaCore.Tr.Translate("Administrator");
        }

        /// <summary>
        /// Runs before the base class handles a presentation event. For the five add commands it
        /// opens an edit event of the given selector kind and stores a sorted list of candidate
        /// names in Globals["PM_Selector_Range"]. The matching Cm methods later read the user's
        /// choice from tmpInstance: CmAddBusinessFunction reads a string array, and the other four
        /// each read one string.
        /// </summary>
        public override void PreprocessEvent(PrideRen.PresentationEvent e)
        {
            // Clears the per-request result state first, so nothing left over from the previous
            // event leaks into this one.
            state.Clear();
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;

            if (e.Type == PrideRen.PresentationEventType.Explorer_MenuCmd)
            {
                String cmd = e.XmlAttributes["cmd"];
                // A menu command with no cmd attribute returns here and skips base.PreprocessEvent
                // entirely, while other event types always reach the base call.
                if (String.IsNullOrEmpty(cmd)) return;
                switch (cmd)
                {
                    case "CmAddBusinessFunction":
                        // Business functions use the multi selector, so several functions can
                        // become menu items at once. Views, applications, explorers and object
                        // views use the single selector.
                        this.CreateEditEvent(e, cmd, "PM_Multi_Selector");
                        QuanoLix.AlfaStrArray aFunNames = new QuanoLix.AlfaStrArray();
                        for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                        {
                            // Hidden functions are offered only to developers. For example, a
                            // function whose Visibility is Hidden appears in the list when
                            // IsDeveloper is true and is left out otherwise.
                            if (ms.ExpandManager.IsDeveloper || vm.BusinessFunctions[i].Visibility != QuanoLix.Visibility.Hidden)
                                aFunNames.Add(vm.BusinessFunctions[i].Name);
                        }

                        // Sorting gives the selector an alphabetical list no matter what order the
                        // view manager keeps its collection in.
                        aFunNames.Sort();
                        this.Globals["PM_Selector_Range"] = aFunNames;
                        break;
                    case "CmAddViews":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.AlfaStrArray aViewNames = new QuanoLix.AlfaStrArray();
                        for (int i = 0; i < vm.Views.Count; i++)
                        {
                            aViewNames.Add(vm.Views[i].Name);
                        }

                        aViewNames.Sort();
                        this.Globals["PM_Selector_Range"] = aViewNames;
                        break;
                    case "CmAddApplications":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.AlfaStrArray aAppNames = new QuanoLix.AlfaStrArray();
                        for (int i = 0; i < vm.Applications.Count; i++)
                        {
                            aAppNames.Add(vm.Applications[i].Name);
                        }

                        aAppNames.Sort();
                        this.Globals["PM_Selector_Range"] = aAppNames;
                        break;
                    case "CmAddExplorers":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.AlfaStrArray aExpNames = new QuanoLix.AlfaStrArray();
                        for (int i = 0; i < vm.Explorers.Count; i++)
                        {
                            aExpNames.Add(vm.Explorers[i].Name);
                        }

                        aExpNames.Sort();
                        this.Globals["PM_Selector_Range"] = aExpNames;
                        break;
                    case "CmAddObjectView":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.AlfaStrArray aOVNames = new QuanoLix.AlfaStrArray();
                        for (int i = 0; i < vm.ObjectViews.Count; i++)
                        {
                            aOVNames.Add(vm.ObjectViews[i].Name);
                        }

                        aOVNames.Sort();
                        this.Globals["PM_Selector_Range"] = aOVNames;
                        break;
                }
            }

            // Every event reaches the base handler here, including the five add commands prepared
            // above.
            base.PreprocessEvent(e);
        }

        /// <summary>
        /// The order of steps matters. The base initialisation comes first, the explorer and grid
        /// are created next, RescanTree fills the explorer, and RestoreRunTimeSettings runs last,
        /// once the tree already exists.
        /// </summary>
        public override void Init()
        {
            base.Init();
            this.explorer = new PrideRen.AlfaExplorer(ms);
            this.grid = new PrideRen.AlfaPresentationPropertyGrid(ms, this);
            // The grid id is derived from the designer id, so a designer with id "adm" gets a grid
            // with id "adm_grid".
            this.grid.Id = this.id + "_grid";
            this.RescanTree();
            this.RestoreRunTimeSettings();
        }

        /// <summary>
        /// Replaces the whole root node, so any earlier tree is discarded. Profiles and mandates
        /// are added only when the AdminDesigner module is present, and both function branches only
        /// when the FunctionDesinger module is present.
        /// </summary>
        void RescanTree()
        {
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
            explorer.rootNode = new PrideRen.AlfaExplNode(AlfaCore.Tr.Translate("Admin"));
            explorer.rootNode.Tag = "Admin";
            explorer.rootNode.Picture = "folder_open";
            explorer.rootNode.IsExpanded = true;
            explorer.rootNode.HasMenu = true;

            // user profiles
            if (this.ModelSource.ExpandManager.HasExpandModule(AlfaCore.Design.ExpandModule.Types.AdminDesigner, true))
            {
                // Profile and mandate roots are created together under one module check, so they
                // are either both null or both set.
                this.profileRoot = explorer.rootNode.CreateNode(AlfaCore.Tr.Translate("User Profiles")) as PrideRen.AlfaExplNode;
                profileRoot.Tag = "Profiles";
                profileRoot.Picture = GROUP;
                profileRoot.HasMenu = true;
                this.RescanProfiles();

                // mandates
                this.mandateRoot = explorer.rootNode.CreateNode(AlfaCore.Tr.Translate("Mandates")) as PrideRen.AlfaExplNode;
                mandateRoot.Tag = "Mandates";
                mandateRoot.Picture = GROUP;
                mandateRoot.HasMenu = true;
                this.RescanMandates();
            }

            // business functions
            if (this.ModelSource.ExpandManager.HasExpandModule(AlfaCore.Design.ExpandModule.Types.FunctionDesinger, true))
            {
                // The string Tags "BusinessFunctions" and "CustomBusinessFunctions" are non-null.
                // GetCommandPrompt therefore treats these roots as having a tag.
                this.bfRoot = explorer.rootNode.CreateNode(AlfaCore.Tr.Translate("Standard Business Functions")) as PrideRen.AlfaExplNode;
                this.bfRoot.Tag = "BusinessFunctions";
                this.bfRoot.Picture = GROUP;
                this.bfRoot.HasMenu = true;

                // custom business functions
                this.customBFRoot = explorer.rootNode.CreateNode(AlfaCore.Tr.Translate("Custom Explorers")) as PrideRen.AlfaExplNode;
                this.customBFRoot.Tag = "CustomBusinessFunctions";
                this.customBFRoot.Picture = GROUP;
                this.customBFRoot.HasMenu = true;

                this.RescanBusinessFunctions();
            }
        }

        /// <summary>
        /// Rebuilds the profile branch from UserManager.Profiles, so the tree order follows the
        /// order of that collection.
        /// </summary>
        void RescanProfiles()
        {
            this.profileRoot.ClearNodes();
            for (int i = 0; i < this.ModelSource.UserManager.Profiles.Count; i++)
            {
                AlfaCore.AlfaUserProfile profile = this.ModelSource.UserManager.Profiles[i];
                PrideRen.AlfaExplNode node = this.CreateProfileNode(profile);
                this.BuildProfileNode(node);
            }
        }

        /// <summary>
        /// The node's Tag is the profile object itself. GetProfileNode, FillContextMenu and the
        /// Paste methods recognise profile nodes by that Tag type.
        /// </summary>
        PrideRen.AlfaExplNode CreateProfileNode(AlfaCore.AlfaUserProfile aProfile)
        {
            PrideRen.AlfaExplNode node = this.profileRoot.CreateNode(aProfile.Name) as PrideRen.AlfaExplNode;
            node.Tag = aProfile;
            node.HasMenu = true;
            node.Picture = "UserProfile";
            return node;
        }

        /// <summary>
        /// Rebuilds one profile's subtree from the model. It also refreshes the node text from
        /// profile.Name, so a rename made in the grid appears after OnNodeChanged calls this
        /// method.
        /// </summary>
        void BuildProfileNode(PrideRen.AlfaExplNode aProfileNode)
        {
            aProfileNode.ClearNodes();
            AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile) aProfileNode.Tag;
            aProfileNode.Text = profile.Name;
            for (int i = 0; i < profile.MenuItems.Count; i++)
            {
                AlfaCore.ProfileMenuItem item = profile.MenuItems[i];
                // Menu entries of any type other than Item get no node at this level, and so they
                // cannot be selected, copied or deleted from the tree.
                if (item.Type != AlfaCore.ProfileMenuItem.Types.Item) continue; // only buttons are shown
                PrideRen.AlfaExplNode node = aProfileNode.CreateNode(item.Caption) as PrideRen.AlfaExplNode;
                node.Tag = item;
                this.BuildMenuItemNode(node);
            }
        }

        /// <summary>
        /// Recursively mirrors a menu item and its Item-type children. Each call clears the node
        /// first, so calling it again on an existing node replaces its subtree instead of
        /// duplicating it.
        /// </summary>
        void BuildMenuItemNode(PrideRen.AlfaExplNode aNode)
        {
            aNode.ClearNodes();
            AlfaCore.ProfileMenuItem item = aNode.Tag as AlfaCore.ProfileMenuItem;
            aNode.HasMenu = true;
            aNode.Text = item.Caption;
            this.SetMenuItemNodeImage(aNode, item);
            for (int i = 0; i < item.Items.Count; i++)
            {
                if (item.Items[i].Type != AlfaCore.ProfileMenuItem.Types.Item) continue;
                PrideRen.AlfaExplNode node = aNode.CreateNode(item.Items[i].Caption) as PrideRen.AlfaExplNode;
                node.Tag = item.Items[i];
                this.BuildMenuItemNode(node);
            }
        }

        /// <summary>
        /// The picture depends on Items.Count, which counts every sub-item, including those of
        /// other types that get no node. An item whose only child is a non-Item entry therefore
        /// shows the "Menu" picture but has no visible children.
        /// </summary>
        void SetMenuItemNodeImage(PrideRen.AlfaExplNode aNode, AlfaCore.ProfileMenuItem anItem)
        {
            if (anItem.Items.Count > 0)
                aNode.Picture = "Menu";
            else
                aNode.Picture = "MenuButton";
        }

        /// <summary>
        /// Mandates form a flat list with no child nodes, built in the order of
        /// UserManager.Mandates.
        /// </summary>
        void RescanMandates()
        {
            this.mandateRoot.ClearNodes();
            for (int i = 0; i < this.ModelSource.UserManager.Mandates.Count; i++)
            {
                AlfaCore.AlfaMandate mandate = this.ModelSource.UserManager.Mandates[i];
                PrideRen.AlfaExplNode node = this.CreateMandateNode(mandate);
            }
        }

        PrideRen.AlfaExplNode CreateMandateNode(AlfaCore.AlfaMandate aMandate)
        {
            PrideRen.AlfaExplNode node = this.mandateRoot.CreateNode(aMandate.Name) as PrideRen.AlfaExplNode;
            node.Tag = aMandate;
            node.Picture = "Mandate";
            node.HasMenu = true;
            return node;
        }


        /// <summary>
        /// Rebuilds both function branches from ViewManager.BusinessFunctions. A function whose
        /// FunctionType is Standard goes under bfRoot, and any other type goes under customBFRoot.
        /// Grouped functions sit under a group node named after Group, and functions whose Group is
        /// empty sit directly under the root. Standard functions are shown only in design or
        /// design-light mode, while custom functions are always shown.
        /// </summary>
        void RescanBusinessFunctions()
        {
            // Clear existing ones !
            if (this.bfRoot != null) this.bfRoot.ClearNodes();
            this.customBFRoot.ClearNodes();

            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
            // The view manager is sorted before the loops, and every later loop walks
            // BusinessFunctions in this sorted order. Functions inside each group node appear in
            // that order.
            vm.Sort();

            // Group names are collected separately for the two kinds of function, so a name used
            // by both standard and custom functions produces one group node under each root.
            QuanoLix.AlfaStrArray aGroups = new QuanoLix.AlfaStrArray();
            QuanoLix.AlfaStrArray aCustomGroups = new QuanoLix.AlfaStrArray();
            QuanoLix.AlfaBFunctionArray aCustomBF = new QuanoLix.AlfaBFunctionArray();

            // sort business functions, collect groups
            for (int i = 0; i < vm.BusinessFunctions.Count; i++)
            {
                QuanoLix.AlfaBFunction bFun = vm.BusinessFunctions[i];
                if (bFun.FunctionType != QuanoLix.BusinessFunctionType.Standard)
                {
                    aCustomBF.Add(bFun);
                    if (bFun.Group != "") aCustomGroups.Adjoin(bFun.Group);
                }
                else
                {
                    if (bFun.Group != "") aGroups.Adjoin(bFun.Group);
                }
            }

            // Outside both design modes this block is skipped, and bfRoot stays empty after being
            // cleared above.
            if (this.IsDesignMode || this.IsDesignLightMode)
            {
                aGroups.Sort();

                // groups plus functions
                for (int i = 0; i < aGroups.Count; i++)
                {
                    // Decides whether a group node is made. In design mode every group is made. In
                    // light mode a group is made only if it holds at least one standard function
                    // that is not Hidden, so a group whose two functions are both Hidden gets no
                    // node.
                    bool bToCreate = false;
                    if (this.IsDesignMode) bToCreate = true;
                    else
                    {
                        for (int j = 0; j < vm.BusinessFunctions.Count; j++)
                        {
                            QuanoLix.AlfaBFunction bFun = vm.BusinessFunctions[j];
                            if (bFun.FunctionType != QuanoLix.BusinessFunctionType.Standard) continue;
                            if (bFun.Group != aGroups[i]) continue;
                            if (bFun.Visibility == QuanoLix.Visibility.Hidden) continue;
                            // at least one function is visible in the current designer
                            bToCreate = true;
                            break;
                        }

                    }

                    if (!bToCreate) continue;
                    PrideRen.AlfaExplNode groupNode = this.bfRoot.CreateNode(aGroups[i]) as PrideRen.AlfaExplNode;
                    groupNode.Tag = "BFGroup";
                    groupNode.Picture = GROUP;
                    groupNode.HasMenu = true;

                    // add functions
                    for (int j = 0; j < vm.BusinessFunctions.Count; j++)
                    {
                        QuanoLix.AlfaBFunction bFun = vm.BusinessFunctions[j];
                        if (bFun.FunctionType != QuanoLix.BusinessFunctionType.Standard) continue;
                        if (bFun.Group != aGroups[i]) continue;
                        // The same visibility rule is applied per function: light mode leaves out
                        // hidden functions, and design mode lists them all.
                        if (this.IsDesignLightMode && bFun.Visibility == QuanoLix.Visibility.Hidden) continue;
                        this.CreateFunctionNode(groupNode, bFun);
                    }
                }

                // functions
                for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                {
                    QuanoLix.AlfaBFunction bFun = vm.BusinessFunctions[i];
                    if (bFun.FunctionType != QuanoLix.BusinessFunctionType.Standard) continue;
                    if (bFun.Group != "") continue;
                    if (this.IsDesignLightMode && bFun.Visibility == QuanoLix.Visibility.Hidden) continue;
                    this.CreateFunctionNode(this.bfRoot, bFun);
                }
            }

            // custom
            aCustomGroups.Sort();

            // First only functions with group
            for (int i = 0; i < aCustomGroups.Count; i++)
            {
                PrideRen.AlfaExplNode groupNode = this.customBFRoot.CreateNode(aCustomGroups[i]) as PrideRen.AlfaExplNode;
                groupNode.Tag = "CBFGroup";
                groupNode.Picture = GROUP;
                groupNode.HasMenu = true;
                for (int j = 0; j < vm.BusinessFunctions.Count; j++)
                {
                    QuanoLix.AlfaBFunction bFun = vm.BusinessFunctions[j];
                    if (bFun.FunctionType == QuanoLix.BusinessFunctionType.Standard) continue;
                    if (bFun.Group != aCustomGroups[i]) continue;
                    this.CreateFunctionNode(groupNode, bFun);
                }
            }

            // And functions without group
            for (int i = 0; i < vm.BusinessFunctions.Count; i++)
            {
                QuanoLix.AlfaBFunction bFun = vm.BusinessFunctions[i];
                if (bFun.FunctionType == QuanoLix.BusinessFunctionType.Standard) continue;
                if (bFun.Group != "") continue;
                this.CreateFunctionNode(this.customBFRoot, bFun);
            }
        }

        /// <summary>
        /// Creates one function node and its item children. The picture starts as
        /// "BusinessFunction" and is replaced by the private, protected or public variant. Any
        /// other accessibility value keeps the plain picture.
        /// </summary>
        void CreateFunctionNode(PrideRen.AlfaExplNode aParentNode, QuanoLix.AlfaBFunction aFun)
        {
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;

            // The vm local is not used in the rest of this method.
            PrideRen.AlfaExplNode node = aParentNode.CreateNode(aFun.Name) as PrideRen.AlfaExplNode;
            node.Tag = aFun;
            node.Picture = "BusinessFunction";
            if (aFun.Accessibility==QuanoLix.AlfaAccessibility.Private)
            {
                node.Picture = "BusinessFunction_private";
            }else if (aFun.Accessibility == QuanoLix.AlfaAccessibility.Protected)
            {
                node.Picture = "BusinessFunction_protected";
            }
            else if (aFun.Accessibility == QuanoLix.AlfaAccessibility.Public)
            {
                node.Picture = "BusinessFunction_public";
            }

            node.HasMenu = true;
            // The function's own Items are listed as children right away, so each function node is
            // complete as soon as it is created.
            this.CreateBFItemsNodes(node);
        }

        /// <summary>
        /// Each entry in Items is a link string such as "GraphicView:Main", as the CmAdd methods
        /// build it. The node text is that full string. CmDelete and CmRemoveView remove entries by
        /// node text, so the text must stay equal to the stored string.
        /// </summary>
        void CreateBFItemsNodes(PrideRen.AlfaExplNode aFunNode)
        {
            aFunNode.ClearNodes();
            QuanoLix.AlfaBFunction bFun = aFunNode.Tag as QuanoLix.AlfaBFunction;
            for (int i = 0; i < bFun.Items.Count; i++)
            {
                PrideRen.AlfaExplNode node = aFunNode.CreateNode(bFun.Items[i]) as PrideRen.AlfaExplNode;
                node.HasMenu = true;
                string link = bFun.Items[i];
                SetBusinessFunctionNodeTag(node, link);
            }
        }

        /// <summary>
        /// Set tag, picture and hasmenu for TorlafenExplNode ex BusinessFunctionNode
        /// </summary>
        /// <param name="aNode"></param> <param name="aName"></param>
        void SetBusinessFunctionNodeTag(PrideRen.AlfaExplNode aNode, string aName)
        {
            // Starting at None means that when the link cannot be parsed, no case of the switch
            // matches and the node keeps only its text and HasMenu.
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
            QuanoLix.AlfaViewType aType = QuanoLix.AlfaViewType.None;
            try
            {
             // aName is passed by ref. The value it holds after the call is the one used for the
             // FindByName lookups below.
             aType = QuanoLix.AlfaObjectDef.ParseViewLink(ref aName);
                
            }catch (Exception ex)
            {
                // A parse failure is only logged at debug level and is not rethrown. One bad item
                // string therefore does not stop the rebuild of the other items.
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Event,ex.Message,ex,false);
            }
      
            switch (aType)
            {
                case QuanoLix.AlfaViewType.GraphicView:
                    // FindByName can return null, and then the Tag is null. Such a node later gets
                    // no grid object, and CeDelete leaves Delete disabled for it.
                    aNode.Tag = vm.Views.FindByName(aName);
                    aNode.Picture = "View.png";
                    break;
                case QuanoLix.AlfaViewType.Application:
                    aNode.Tag = vm.Applications.FindByName(aName);
                    aNode.Picture = "Application";
                    break;
                case QuanoLix.AlfaViewType.Explorer:
                    aNode.Tag = vm.Explorers.FindByName(aName);
                    aNode.Picture = "Explorer";
                    break;
                case QuanoLix.AlfaViewType.ObjectView:
                    // Unlike the other cases, an object view that is not found leaves the Tag and
                    // picture unset by this method.
                    QuanoLix.AlfaObjectViewDef ov = vm.ObjectViews.FindByName(aName);
                    if (ov != null)
                    {
                        aNode.Tag = ov;
                        // The picture name includes the accessibility, so a public object view
                        // gets "ObjectViewPublic.png".
                        aNode.Picture = "ObjectView" + ov.Accessibility.ToString() + ".png";
                    }
                    break;
            }

            aNode.HasMenu = true;
        }

        /// <summary>
        /// Rebuilds only the items of one function node. OnNodeChanged uses it when CompareTag
        /// reports no change, which avoids a full RescanBusinessFunctions. The cast throws if the
        /// Tag is not a function.
        /// </summary>
        void RescanFunction(PrideRen.AlfaExplNode aNode)
        {
            aNode.ClearNodes();
            QuanoLix.AlfaBFunction bFun = (QuanoLix.AlfaBFunction)aNode.Tag;
            for (int i = 0; i < bFun.Items.Count; i++)
            {
                PrideRen.AlfaExplNode node = aNode.CreateNode(bFun.Items[i]) as PrideRen.AlfaExplNode;
                SetBusinessFunctionNodeTag(node, bFun.Items[i]);
            }
        }


        /// <summary>
        /// Rebuilds one group node from its display text. It matches on Group alone, so functions
        /// of either type whose Group equals the text are listed.
        /// </summary>
        void RescanBFGroup(PrideRen.AlfaExplNode aNode)
        {
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
            aNode.ClearNodes();
            string groupName = aNode.Text;
            for (int i = 0; i < vm.BusinessFunctions.Count; i++)
            {
                QuanoLix.AlfaBFunction bFun = vm.BusinessFunctions[i];
                if (bFun.Group != groupName) continue;
                this.CreateFunctionNode(aNode, bFun);
            }
        }

        /// <summary>
        /// Gets parent node which  holdes the profile tag
        /// </summary>
        /// <param name="aNode"></param>
        /// <returns></returns>
        PrideRen.AlfaExplNode GetProfileNode(PrideRen.AlfaExplNode aNode)
        {
            // Starts with the node itself, so a profile node returns itself. It climbs parents
            // until a Tag is a user profile, and returns null once the chain ends or a parent is
            // not an AlfaExplNode.
            while (aNode != null)
            {
                if (aNode.Tag is AlfaCore.AlfaUserProfile) return aNode;
                aNode = aNode.Parent as PrideRen.AlfaExplNode;
            }
            return null;
        }

        /// <summary>
        /// The built menu is also stored in state.Menu, besides being returned.
        /// </summary>
        protected override WebDesignerMenu GetTreeNodeMenu(PrideRen.AlfaExplNode aNode)
        {
            WebDesignerMenu menu = new WebDesignerMenu();
            this.FillContextMenu(menu, aNode);
            state.Menu = menu;
            return menu;
        }

        /// <summary>
        /// Builds the context menu for a node. The branches are tested in order and only the first
        /// match adds items, so the function-item branch must come after the function branch
        /// because it tests the parent's Tag. The Ce methods that enable cut, copy, paste and
        /// delete check SelectedNode, not aNode.
        /// </summary>
        public void FillContextMenu(WebDesignerMenu aMenu, PrideRen.AlfaExplNode aNode)
        {
            if (aNode == null) return;
            PrideRen.Expand.WebDesignerMenuItem item = null;
            if (aNode == this.mandateRoot)
            {
                aMenu.AddItem(AlfaCore.Tr.Translate("New Mandate"), "CmCreateMandate");
                aMenu.AddItem(AlfaCore.Tr.Translate("Reload User Profiles and Mandates"), "CmReloadProfilesMandates");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is AlfaCore.AlfaMandate)
            {
                // A mandate offers only Delete. CeDelete enables it because the Tag is a mandate.
                item = aMenu.CreateDeleteItem();
                this.CeDelete(item);
                aMenu.AddSeparator();
            }
            else if (aNode == this.profileRoot)
            {
                aMenu.AddItem(AlfaCore.Tr.Translate("New User Profile"), "CmCreateProfile");
                aMenu.AddItem(AlfaCore.Tr.Translate("Reload User Profiles and Mandates"), "CmReloadProfilesMandates");
                aMenu.AddSeparator();
                // Paste on the profile root lets a copied profile be added as a new profile by
                // PasteInProfileRoot.
                item = aMenu.CreatePasteItem();
                this.CePaste(item);
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is AlfaCore.AlfaUserProfile)
            {
                if (this.ModelSource.ExpandManager != null)
                {
                    AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)aNode.Tag;
                    item = aMenu.AddItem(AlfaCore.Tr.Translate("Run Application with Selected User Profile"), "CmRunApplication");
                    // Run and Configure are disabled while ExpandManager.Changed is true, which
                    // the editing commands in this class set.
                    item.Enabled = !this.ModelSource.ExpandManager.Changed;
                    item = aMenu.AddItem(AlfaCore.Tr.Translate("Configure User Profile"), "CmCustomizeApplication");
                    item.Enabled = !this.ModelSource.ExpandManager.Changed;
                    aMenu.AddSeparator();
                }
                aMenu.AddItem(AlfaCore.Tr.Translate("Create Menu Item..."), "CmCreateMenuItem");
                aMenu.AddItem(AlfaCore.Tr.Translate("Show Usage.."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                this.AddEditMenu(aMenu);
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is AlfaCore.ProfileMenuItem)
            {
                // Create Menu Item is offered only on top-level menu items, whose parent is the
                // profile. This matches the two-level limit that PasteInMenuItem enforces.
                if (aNode.Parent.Tag is AlfaCore.AlfaUserProfile)
                {
                    aMenu.AddItem(AlfaCore.Tr.Translate("Create Menu Item..."), "CmCreateMenuItem");
                    aMenu.AddSeparator();
                }
                item = aMenu.CreateCutItem();
                this.CeCut(item);
                item = aMenu.CreateCopyItem();
                this.CeCopy(item);
                item = aMenu.CreatePasteItem();
                this.CePaste(item);
                item = aMenu.CreateDeleteItem();
                this.CeDelete(item);
                aMenu.AddSeparator();
            }
            else if (aNode == this.bfRoot)
            {
                // Outside design mode the standard root gets no items of its own, only the
                // navigation menu added at the end.
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(AlfaCore.Tr.Translate("Read from File..."), "CmReadFromFile");
                    aMenu.AddItem(AlfaCore.Tr.Translate("Merge from File..."), "CmMergeFromFile");
                    aMenu.AddItem(AlfaCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddItem(AlfaCore.Tr.Translate("Show Business Functions Report"), "CmShowBFReport");
                    aMenu.AddSeparator();
                    aMenu.AddItem(AlfaCore.Tr.Translate("New Function..."), "CmNewFunction");
                    aMenu.AddSeparator();
                    this.AddEditMenu(aMenu);
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is string && ((string)aNode.Tag).Equals("BFGroup"))
            {
                // A standard group node offers New Function, which files the function under the
                // group by its text, and Save As, which exports the group's functions.
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(AlfaCore.Tr.Translate("New Function..."), "CmNewFunction");
                    aMenu.AddItem(AlfaCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is QuanoLix.AlfaBFunction)
            {
                aMenu.AddItem(AlfaCore.Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                QuanoLix.AlfaBFunction bFun = aNode.Tag as QuanoLix.AlfaBFunction;
       
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(AlfaCore.Tr.Translate("Add Graphic View..."), "CmAddViews");
                    aMenu.AddItem(AlfaCore.Tr.Translate("Add Application..."), "CmAddApplications");
                    aMenu.AddItem(AlfaCore.Tr.Translate("Add Explorer..."), "CmAddExplorers");
                    aMenu.AddItem(AlfaCore.Tr.Translate("Add Object View..."), "CmAddObjectView");
                    aMenu.AddSeparator();
                }

                // Save As is offered for a public function even outside design mode.
                if (this.IsDesignMode || bFun.Accessibility == QuanoLix.AlfaAccessibility.Public)
                {
                    aMenu.AddItem(AlfaCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddSeparator();
                }

                // Outside design mode the only edit action is Delete. CeDelete enables it only for
                // public functions.
                if (this.IsDesignMode)
                {
                    this.AddEditMenu(aMenu);
                    aMenu.AddSeparator();
                }
                else
                {
                    item = aMenu.CreateDeleteItem();
                    this.CeDelete(item);
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Parent != null && aNode.Parent.Tag is QuanoLix.AlfaBFunction)
            {
                // Item nodes under a function, such as views and applications, get usage, removal
                // in design mode, and the shared edit items.
                aMenu.AddItem(AlfaCore.Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(AlfaCore.Tr.Translate("Remove Item..."), "CmRemoveView");
                    aMenu.AddSeparator();
                }
                this.AddEditMenu(aMenu);
                aMenu.AddSeparator();
            }
            else if (aNode == this.customBFRoot || (aNode.Tag is string && ((string)aNode.Tag).Equals("CBFGroup")))

            {
                // New Custom Explorer is offered on the custom root and on custom group nodes in
                // every mode. Save As appears only in design mode.
                aMenu.AddItem(AlfaCore.Tr.Translate("New Custom Explorer..."), "CmNewCustomExplorer");
                if (this.IsDesignMode)
                {
                    aMenu.AddSeparator();
                    aMenu.AddItem(AlfaCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddSeparator();
                }
            }


            // Added for every node, including nodes that match no branch above.
            aMenu.CreateNavigationMenu();
        }

        /// <summary>
        /// Adds cut, copy, paste and delete in that order and lets the matching Ce method set
        /// whether each is enabled.
        /// </summary>
        void AddEditMenu(WebDesignerMenu aMenu)
        {
            PrideRen.Expand.WebDesignerMenuItem item = aMenu.CreateCutItem();
            this.CeCut(item);
            item = aMenu.CreateCopyItem();
            this.CeCopy(item);
            item = aMenu.CreatePasteItem();
            this.CePaste(item);
            item = aMenu.CreateDeleteItem();
            this.CeDelete(item);
        }


        /// <summary>
        /// Delete is enabled for users, profiles, menu items, application definitions, class rights
        /// and mandates. Object definitions and business functions need Public accessibility or
        /// design mode. Any other Tag, or a null Tag, leaves it disabled.
        /// </summary>
        void CeDelete(PrideRen.Expand.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            PrideRen.AlfaExplNode node = this.SelectedNode;
            if (node == null || node.Tag == null) { anItem.Enabled = false; return; }
            if (node.Tag is AlfaCore.AlfaUser || node.Tag is AlfaCore.AlfaUserProfile || node.Tag is AlfaCore.ProfileMenuItem ||
                node.Tag is QuanoLix.AlfaAppDef || node.Tag is AlfaCore.ClassRights || node.Tag is AlfaCore.AlfaMandate)
                anItem.Enabled = true;
            else if (node.Tag is QuanoLix.AlfaObjectDef)
            {
                QuanoLix.AlfaObjectDef aVw = node.Tag as QuanoLix.AlfaObjectDef;
                // The AlfaAppDef case is tested first and is always enabled, so this accessibility
                // rule applies only to the other object definitions.
                anItem.Enabled = (aVw.Accessibility == QuanoLix.AlfaAccessibility.Public || this.IsDesignMode);
            }
            else if (node.Tag is QuanoLix.AlfaBFunction)
            {
                QuanoLix.AlfaBFunction aBF = node.Tag as QuanoLix.AlfaBFunction;
                anItem.Enabled = aBF.Accessibility == QuanoLix.AlfaAccessibility.Public || this.IsDesignMode;
            }
            else anItem.Enabled = false;
        }

        /// <summary>
        /// Cut and copy are enabled only for profiles and menu items, although CmCopy itself also
        /// serialises any IAlfaXmlSerializable Tag.
        /// </summary>
        void CeCut(PrideRen.Expand.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            PrideRen.AlfaExplNode node = this.SelectedNode;
            if (node == null) return;
            if (node.Tag is AlfaCore.AlfaUserProfile) anItem.Enabled = true;
            if (node.Tag is AlfaCore.ProfileMenuItem) anItem.Enabled = true;
        }

        void CeCopy(PrideRen.Expand.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            PrideRen.AlfaExplNode node = this.SelectedNode;
            if (node == null) return;
            if (node.Tag is AlfaCore.AlfaUserProfile) anItem.Enabled = true;
            if (node.Tag is AlfaCore.ProfileMenuItem) anItem.Enabled = true;
        }

        /// <summary>
        /// Enabling depends on the clipboard holding non-whitespace text. The node checks that
        /// follow only ever set true, and which paste actually happens is decided later by CmPaste.
        /// </summary>
        void CePaste(PrideRen.Expand.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            if (string.IsNullOrWhiteSpace(this.ModelSource.ExpandManager.Clipboard)) return;
            anItem.Enabled = true;
            PrideRen.AlfaExplNode node = this.SelectedNode;
            if (node == null) return;
            if (node.Tag is AlfaCore.AlfaUserProfile) anItem.Enabled = true;
            if (node == this.profileRoot) anItem.Enabled = true;
            if (node.Tag is AlfaCore.ProfileMenuItem) anItem.Enabled = true;
        }

        /// <summary>
        /// Returns a confirmation prompt for the two file commands and an empty string for any
        /// other command. It also returns empty when there is no selection or the selected Tag is
        /// null.
        /// </summary>
        public override string GetCommandPrompt(string aCmd)
        {
            if (this.SelectedNode == null || this.SelectedNode.Tag == null) return "";
            String s = "";
            if (aCmd == "CmReadFromFile") s = AlfaCore.Tr.Translate("Would you like to replace business functions with the business functions from the file?");
            else if (aCmd == "CmMergeFromFile") s = AlfaCore.Tr.Translate("Would you like to merge existing business functions with the business functions from file?");
            return s;
        }

        /// <summary>
        /// Shows a node in the admin property grid
        /// </summary>
        public override void SetPropertyGridObject(PrideRen.AlfaExplNode aNode)
        {
            // GridChanged is set before the null checks, so even an empty selection marks the grid
            // for refresh.
            this.state.GridChanged = true;
            if (aNode == null || this.grid == null) return;

            // Cleared first, so a Tag that matches no branch below leaves the grid empty instead
            // of showing the previous object.
            this.grid.SelectedObject = null;

            if (aNode.Tag is AlfaScriptCodeHandler)
            {
                AlfaScriptExecutorDescriptor descr = new AlfaScriptExecutorDescriptor(this.grid, (AlfaScriptCodeHandler)aNode.Tag);
                this.grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is AlfaCore.AlfaUserProfile)
            {
                // A profile is shown only when its node hangs directly under profileRoot.
                // Otherwise the method returns with the grid empty.
                if (!(aNode.Parent == this.profileRoot)) return;
                AlfaUserProfileDescriptor userProfDescr = new AlfaUserProfileDescriptor(this.grid, (AlfaCore.AlfaUserProfile)aNode.Tag);
                this.grid.SelectedObject = userProfDescr;
                userProfDescr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is AlfaCore.ProfileMenuItem)
            {
                // The menu item descriptor gets the owning profile, found by walking up from the
                // item node.
                PrideRen.AlfaExplNode profileNode = GetProfileNode(aNode);
                AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)profileNode.Tag;
                AlfaCore.ProfileMenuItem menuItem = (AlfaCore.ProfileMenuItem)aNode.Tag;
                ProfileMenuItemDescriptor menuItemDescr = new ProfileMenuItemDescriptor(this.grid, menuItem, profile);
                this.grid.SelectedObject = menuItemDescr;
                menuItemDescr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is AlfaCore.AlfaMandate)
            {
                AlfaMandateDescriptor mandateDescr = new AlfaMandateDescriptor(this.grid, (AlfaCore.AlfaMandate)aNode.Tag);
                this.grid.SelectedObject = mandateDescr;
                mandateDescr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is QuanoLix.AlfaBFunction)
            {
                QuanoLix.AlfaBFunction fun = (QuanoLix.AlfaBFunction)aNode.Tag;
                // SetTag is paired with CompareTag in OnNodeChanged. Their result decides between
                // a full rescan and rebuilding only this function's items.
                fun.SetTag();
                AlfaBFunctionDescriptor funDescr = new AlfaBFunctionDescriptor(this.grid, fun);
                this.grid.SelectedObject = funDescr;
                funDescr.OnMemberChangeEvent += this.OnNodeChanged;
                funDescr.OnMethodChangeEvent += this.OnNodeChanged;
            }

            // This is a separate if, not an else-if. View definitions get a descriptor with no
            // change handler attached, so edits to them do not reach OnNodeChanged.
            if (aNode.Tag is QuanoLix.AlfaViewDef)
            {
                QuanoLix.AlfaViewDef view = (QuanoLix.AlfaViewDef)aNode.Tag; 
                view.SetTag();
                AlfaViewSimpleDescriptor viewDescr = new AlfaViewSimpleDescriptor(this.grid, view);
                this.grid.SelectedObject = viewDescr;
            }
        }

        /// <summary>
        /// Handles change events from every descriptor attached above. It acts on SelectedNode
        /// rather than on sender, so it assumes the edited object is the one still selected.
        /// </summary>
        public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e)
        {
            this.state.Clear();
            this.state.GridChanged = true;

            PrideRen.AlfaExplNode aNode = this.SelectedNode;
            this.state.Node = aNode;
            if (aNode == null || aNode.Tag == null) return;

            if (aNode.Tag is QuanoLix.IDefAttributes)
            {
                QuanoLix.IDefAttributes aAttr = (QuanoLix.IDefAttributes)aNode.Tag;
                // Any definition whose Name differs from the node text is passed to RenameObject
                // together with the node's current text.
                if (!aAttr.Name.Equals(aNode.Text)) this.RenameObject(aAttr, aNode.Text);
            }

            if (aNode.Tag is AlfaCore.AlfaUserProfile)
            {
                AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)aNode.Tag;
                // A profile edit recomputes the profile's UserActivityType with GetMaxType, marks
                // the profile and the expand manager as changed, and rebuilds the profile's
                // subtree.
                profile.UserActivityType = AlfaCore.AlfaRunTimeEnv.ModelSource.UserActivityTracking.GetMaxType(profile);
                profile.Changed = true;
                ms.ExpandManager.Changed = true;
                this.BuildProfileNode(aNode);
            }
            else if (aNode.Tag is AlfaCore.ProfileMenuItem)
            {
                AlfaCore.ProfileMenuItem menuItem = (AlfaCore.ProfileMenuItem)aNode.Tag;
                // The node text follows the caption, so a caption edit shows at once without a
                // rebuild.
                aNode.Text = menuItem.Caption;
                PrideRen.AlfaExplNode profileNode = this.GetProfileNode(aNode);
                if (profileNode != null && profileNode.Tag is AlfaCore.AlfaUserProfile)
                {
                    AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)profileNode.Tag;
                    profile.UserActivityType = AlfaCore.AlfaRunTimeEnv.ModelSource.UserActivityTracking.GetMaxType(profile);
                    profile.Changed = true;
                    this.SetChanges(null);
                }

                // Only a change to the Children property rebuilds the item's subtree. Other
                // property edits keep the existing child nodes.
                if (e.Property.Name == "Children")
                {
                    this.BuildMenuItemNode(aNode);
                }
            }
            else if (aNode.Tag is AlfaCore.AlfaMandate)
            {
                AlfaCore.AlfaMandate mandate = (AlfaCore.AlfaMandate)aNode.Tag;
                mandate.Changed = true;
                aNode.Text = mandate.Name;
                this.SetChanges(null);
            }
            else if (aNode.Tag is QuanoLix.AlfaBFunction)
            {
                String oldName = aNode.Text;
                QuanoLix.AlfaBFunction fun = (QuanoLix.AlfaBFunction)aNode.Tag;
                this.SetChanges(fun);
                // When CompareTag reports a difference from the snapshot taken by SetTag, the
                // functions are re-sorted and both branches rebuilt, since the change can move the
                // function to another group or root. Otherwise only this node's items are rebuilt.
                if (!fun.CompareTag())
                {// method changed, part of the BF
                    this.ModelSource.ViewManager.BusinessFunctions.Sort();
                    this.RescanBusinessFunctions();

                }
                else
                    RescanFunction(aNode);
                
                // update the affected node
                if (this.bfRoot != null && aNode.HasParent(this.bfRoot))
                    this.PrepareTreeUpdate(bfRoot, (object)fun);
                else this.PrepareTreeUpdate(this.customBFRoot, (object)fun);

                // TreeChanged is set for every function edit, whichever rebuild path ran.
                this.state.TreeChanged = true;

                            // The picture is set again because the edit may have changed
                            // Accessibility.
                            if (fun.Accessibility == QuanoLix.AlfaAccessibility.Private)
                            {
                                aNode.Picture = "BusinessFunction_private";
                            }
                            else if (fun.Accessibility == QuanoLix.AlfaAccessibility.Protected)
                            {
                                aNode.Picture = "BusinessFunction_protected";
                            }
                            else if (fun.Accessibility == QuanoLix.AlfaAccessibility.Public)
                            {
                                aNode.Picture = "BusinessFunction_public";
                            }
            }
        }

        /// <summary>
        /// Deletes the selected object. Mandates, profiles and functions take two passes: with a
        /// blank ev.Result the method only sets ev.Message as a confirmation question, and with a
        /// non-blank Result it deletes. Menu items and function items are removed with no
        /// confirmation pass. Any exception is recorded through state.SetError.
        /// </summary>
        void CmDelete(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
            try
            {
                PrideRen.AlfaExplNode node = this.SelectedNode;
                if (node.Tag is AlfaCore.AlfaMandate)
                {
                    AlfaCore.AlfaMandate mandate = (AlfaCore.AlfaMandate)node.Tag;
                    if (!String.IsNullOrWhiteSpace(ev.Result))
                    {
                        // The model is changed first, then the node is removed, and the parent
                        // root is selected so the selection does not stay on a removed node.
                        this.ModelSource.UserManager.RemoveMandate(mandate);
                        this.ModelSource.ExpandManager.Changed = true;
                        node.Remove();
                        this.SelectNode(this.mandateRoot);
                    }
                    else
                    {
                        ev.Message = String.Format(AlfaCore.Tr.Translate("Are you sure that you want to delete the mandate {0}?"), mandate.Name);
                    }
                }
                else if (node.Tag is AlfaCore.AlfaUserProfile)
                {
                    AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)node.Tag;
                    if (!String.IsNullOrWhiteSpace(ev.Result))
                    {
                        this.ModelSource.UserManager.RemoveProfile(profile);
                        this.ModelSource.ExpandManager.Changed = true;
                        node.Remove();
                        this.SelectNode(this.profileRoot);
                    }
                    else
                    {
                        ev.Message = String.Format(AlfaCore.Tr.Translate("Are you sure that you want to delete the user profile '{0}'?"), profile.Name);
                    }

                }
                else if (node.Tag is AlfaCore.ProfileMenuItem)
                {
                    // The deletion of menu items is left to DeleteProfileMenuItem, which finds the
                    // owning profile itself.
                    this.DeleteProfileMenuItem();
                }
                else if (node.Tag is QuanoLix.AlfaBFunction)
                {
                    PrideRen.AlfaExplNode parentNode = node.Parent as PrideRen.AlfaExplNode;
                    QuanoLix.AlfaBFunction fun = (QuanoLix.AlfaBFunction)node.Tag;
                    if (!String.IsNullOrWhiteSpace(ev.Result))
                    {
                        // The function is removed both from the BusinessFunctions list and through
                        // vm.RemoveObject.
                        vm.BusinessFunctions.RemoveObject(fun);
                        vm.RemoveObject(fun);
                        this.SetChanges(null);
                        node.Remove();
                        this.SelectNode(parentNode);
                    }
                    else
                    {
                        ev.Message = String.Format(AlfaCore.Tr.Translate("Would you like to irrevocably delete the business function {0}?"), fun.Name);
                    }
                }
                else if (node.Tag is QuanoLix.AlfaObjectDef)
                {
                    // This branch handles a view, application, explorer or object view node under
                    // a function. It removes the selected item from the function's items and then
                    // rebuilds the item nodes.
                    PrideRen.AlfaExplNode parNode = node.Parent as PrideRen.AlfaExplNode;
                    // This branch expects the parent's Tag to be a business function. The item
                    // entry is removed by matching the node text against the stored link strings.
                    QuanoLix.AlfaBFunction fun = parNode.Tag as QuanoLix.AlfaBFunction;
                    fun.Items.Remove(node.Text);
                    this.SetChanges(fun);
                    this.CreateBFItemsNodes(parNode);
                    this.SelectNode(parNode);
                }
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// The copy runs on every call. For a profile, the first pass that only asks for
        /// confirmation already fills the clipboard.
        /// </summary>
        void CmCut(PrideRen.PresentationEvent ev)
        {
            this.CmCopy(ev);
            this.CmDelete(ev);
        }

        /// <summary>
        /// Serialises the selected object as UTF-8 XML text into ExpandManager.Clipboard. Profiles
        /// are written with WriteContentXml, and menu items and other IAlfaXmlSerializable tags
        /// with WriteXml. The local stream named ms hides the member of the same name within each
        /// branch.
        /// </summary>
        void CmCopy(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                if (aNode == null || aNode.Tag == null) return;
                if (aNode.Tag is AlfaCore.AlfaUserProfile)
                {
                    AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)aNode.Tag;
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
  
                    QuanoLix.AlfaXmlWriter writer = new QuanoLix.AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    profile.WriteContentXml(writer);
                    writer.WriteEndDocument();
                    writer.Flush();
                    // The stream is rewound after flushing, so the reader starts at the beginning
                    // of the written XML.
                    ms.Position = 0;

                    System.IO.StreamReader reader = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8);
                    String s = reader.ReadToEnd();
                    // The writer is closed only after the text has been read out of the stream.
                    writer.Close();
                    this.ModelSource.ExpandManager.Clipboard = s;
                }
                else if (aNode.Tag is AlfaCore.ProfileMenuItem)
                {
                    AlfaCore.ProfileMenuItem mi = (AlfaCore.ProfileMenuItem)aNode.Tag;
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
                    QuanoLix.AlfaXmlWriter writer = new QuanoLix.AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    mi.WriteXml(writer);
                    writer.WriteEndDocument();
                    writer.Flush();
                    ms.Position = 0;

                    System.IO.StreamReader reader = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8);
                    String s = reader.ReadToEnd();
                    writer.Close();
                    this.ModelSource.ExpandManager.Clipboard = s;
                }else if (aNode.Tag is QuanoLix.IAlfaXmlSerializable) // BusinessFunctions, Views
                {
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
                    QuanoLix.AlfaXmlWriter writer = new QuanoLix.AlfaXmlWriter(ms, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    ((QuanoLix.IAlfaXmlSerializable)aNode.Tag).WriteXml(writer);
                    writer.WriteEndDocument();
                    writer.Flush();
                    ms.Position = 0;

                    System.IO.StreamReader reader = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8);
                    String s = reader.ReadToEnd();
                    writer.Close();
                    this.ModelSource.ExpandManager.Clipboard = s;
                }
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Turns the clipboard text back into an XML reader and sends it to the paste method for
        /// the selected node's kind. The profile root, profile, menu item and function branches end
        /// here, while bfRoot is tested separately. Any error is wrapped in an
        /// AlfaSolutionException, if it is not one already, before being recorded.
        /// </summary>
        void CmPaste(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            PrideRen.AlfaExplNode aNode = this.SelectedNode;
            if (aNode == null) return;
            String s = this.ms.ExpandManager.Clipboard;
            if (String.IsNullOrWhiteSpace(s))
            {
                  // A blank clipboard returns with an info message instead of an error.
                  this.state.InfoMessage = AlfaCore.Tr.Translate("Clipboard is empty"); 
                  return;
            }

            System.IO.MemoryStream ms = null;
            try
            {
                ms = new System.IO.MemoryStream(1024);
                System.IO.StreamWriter writer = new System.IO.StreamWriter(ms, System.Text.Encoding.UTF8);
                writer.Write(s);
                writer.Flush();
                ms.Position = 0;

                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(ms);
                // With XmlResolver set to null, the reader does not resolve external resources
                // referenced by the pasted text.
                reader.XmlResolver = null;
                if (aNode == this.profileRoot)
                {
                    this.PasteInProfileRoot(ev, reader, aNode);
                }
                else if (aNode.Tag is AlfaCore.AlfaUserProfile)
                {
                    this.PasteInUserProfile(ev, reader, aNode);
                    return;
                }
                else if (aNode.Tag is AlfaCore.ProfileMenuItem)
                {
                    this.PasteInMenuItem(ev, reader, aNode);
                    return;
                }

                // The bfRoot test is not part of the chain above. A paste into profileRoot falls
                // through to it, but does nothing more because profileRoot is a different node.
                if (aNode == this.bfRoot)
                {
                    this.PasteInBusinessFunctionRoot(ev, reader, aNode);
                }
                if (aNode.Tag is QuanoLix.AlfaBFunction)
                {
                    this.PasteInBusinessFunction(ev, reader, aNode);
                    return;
                }

            }
            catch (Exception e)
            {

                if (!(e is QuanoLix.AlfaSolutionException)) { e = new QuanoLix.AlfaSolutionException(e); }
                this.state.SetError(e);
            }
            finally
            {
                // The memory stream is closed on success and on error alike.
                if (ms != null) ms.Close();
            }
        }

        /// <summary>
        /// Creates a profile with a unique name based on "NewProfile", marks the expand manager as
        /// changed, and adds its node under the profile root.
        /// </summary>
        void CmCreateProfile(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                String name = this.ModelSource.UserManager.GetProfileUniqueName("NewProfile");
                AlfaCore.AlfaUserProfile profile = this.ModelSource.UserManager.CreateProfile(name);
                ms.ExpandManager.Changed = true;

                PrideRen.AlfaExplNode node = this.CreateProfileNode(profile);
                node.Tag = profile;
                this.BuildProfileNode(node);
                this.PrepareTreeUpdate(this.profileRoot, profile);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }


        /// <summary>
        /// The mandate name is the fixed text "New Mandate" and is not made unique here, so
        /// repeated use can give several mandates the same name.
        /// </summary>
        void CmCreateMandate(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                String name = "New Mandate";
                AlfaCore.AlfaMandate mandate = this.ModelSource.UserManager.CreateMandate(name);
                ms.ExpandManager.Changed = true;
                PrideRen.AlfaExplNode node = this.CreateMandateNode(mandate);
                this.PrepareTreeUpdate(this.mandateRoot, mandate);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Adds a new Item-type menu entry called "New Menu Item". On a profile node it becomes a
        /// top-level item through AddMenuItem, and on a menu item node it becomes a sub-item
        /// through CreateSubItem. It returns without change when no profile ancestor exists.
        /// </summary>
        void CmCreateMenuItem(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                PrideRen.AlfaExplNode profileNode = GetProfileNode(aNode);
                if (profileNode == null) return;
                AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)profileNode.Tag;
                if (aNode.Tag is AlfaCore.AlfaUserProfile)
                {
                    AlfaCore.ProfileMenuItem newItem = profile.AddMenuItem("New Menu Item");
                    PrideRen.AlfaExplNode node = aNode.CreateNode(newItem.Caption) as PrideRen.AlfaExplNode;
                    node.Tag = newItem;
                    node.HasMenu = true;
                    this.SetMenuItemNodeImage(node, newItem);
                    this.PrepareTreeUpdate(aNode, newItem);
                }
                else
                {
                    AlfaCore.ProfileMenuItem mi = (AlfaCore.ProfileMenuItem)aNode.Tag;
                    AlfaCore.ProfileMenuItem newItem = mi.CreateSubItem("New Menu Item", AlfaCore.ProfileMenuItem.Types.Item);
                    PrideRen.AlfaExplNode node = aNode.CreateNode(newItem.Caption) as PrideRen.AlfaExplNode;
                    node.Tag = newItem;
                    node.HasMenu = true;
                    this.SetMenuItemNodeImage(node, newItem);
                    this.PrepareTreeUpdate(aNode, newItem);
                }
                profile.Changed = true;
                this.ModelSource.ExpandManager.Changed = true;
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Turns each function name chosen in the multi selector into a menu item whose Target is
        /// the function name and whose Caption is the function caption. Names with no matching
        /// function are skipped. On a profile node the items go to the top level, and on a menu
        /// item node they become its sub-items.
        /// </summary>
        void CmAddBusinessFunction(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ms.ViewManager;
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                QuanoLix.AlfaStrArray aFunNames = this.ModelSource.Context.GetStrArrayValue(this.tmpInstance, "StringArray");
                // An empty selection returns before any profile is touched, so nothing is marked
                // as changed.
                if (aFunNames.Count == 0) return;
                AlfaCore.AlfaUserProfile profile = null;

                if (aNode.Tag is AlfaCore.AlfaUserProfile)
                {
                    profile = (AlfaCore.AlfaUserProfile)aNode.Tag;
                    for (int i = 0; i < aFunNames.Count; i++)
                    {
                        QuanoLix.AlfaBFunction fun = vm.BusinessFunctions.FindByName(aFunNames[i]);
                        if (fun == null) continue;
                        AlfaCore.ProfileMenuItem newItem = profile.AddMenuItem();
                        newItem.Target = fun.Name;
                        newItem.Caption = fun.Caption;
                        PrideRen.AlfaExplNode node = aNode.CreateNode(fun.Caption) as PrideRen.AlfaExplNode;
                        node.Tag = newItem;
                        node.HasMenu = true;
                        this.SetMenuItemNodeImage(node, newItem);
                        this.PrepareTreeUpdate(aNode, newItem);
                    }
                }
                else
                {

                    PrideRen.AlfaExplNode profileNode = this.GetProfileNode(aNode);
                    if (profileNode == null) return;
                    profile = (AlfaCore.AlfaUserProfile)profileNode.Tag;
                    AlfaCore.ProfileMenuItem menuItem = (AlfaCore.ProfileMenuItem)aNode.Tag;
                    for (int i = 0; i < aFunNames.Count; i++)
                    {
                        QuanoLix.AlfaBFunction fun = vm.BusinessFunctions.FindByName(aFunNames[i]);
                        if (fun == null) continue;
                        AlfaCore.ProfileMenuItem newMI = menuItem.CreateSubItem(AlfaCore.ProfileMenuItem.Types.Item);
                        newMI.Target = fun.Name;
                        newMI.Caption = fun.Caption;
                        PrideRen.AlfaExplNode node = aNode.CreateNode(fun.Caption) as PrideRen.AlfaExplNode;
                        node.Tag = newMI;
                        node.HasMenu = true;
                        this.SetMenuItemNodeImage(node, newMI);
                        // In this branch the tree update goes to the profile node, while the
                        // profile branch above passes the selected node.
                        this.PrepareTreeUpdate(profileNode, newMI);
                    }

                    // The parent's picture is refreshed because it may have just gained its first
                    // children. A "MenuButton" item that receives two functions becomes "Menu".
                    this.SetMenuItemNodeImage(aNode, menuItem);
                }

                profile.Changed = true;
                this.ModelSource.ExpandManager.Changed = true;
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        void CmCreateCustomExplorerFunction(PrideRen.PresentationEvent ev)
        {
        }

        /// <summary>
        /// Removes the selected menu item from the list it belongs to. That is the profile's
        /// MenuItems for a top-level item and the parent item's Items otherwise. The node is then
        /// removed and the parent queued for refresh.
        /// </summary>
        void DeleteProfileMenuItem()
        {
            PrideRen.AlfaExplNode aNode = this.SelectedNode;
            PrideRen.AlfaExplNode profileNode = this.GetProfileNode(aNode);
            if (profileNode == null) return;
            AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)profileNode.Tag;
            AlfaCore.ProfileMenuItem menuItem = (AlfaCore.ProfileMenuItem)aNode.Tag;
            PrideRen.AlfaExplNode parNode = aNode.Parent as PrideRen.AlfaExplNode;
            if (parNode.Tag is AlfaCore.AlfaUserProfile)
                profile.MenuItems.Remove(menuItem);
            else
            {
                AlfaCore.ProfileMenuItem parMenuItem = (AlfaCore.ProfileMenuItem)parNode.Tag;
                parMenuItem.Items.Remove(menuItem);
                // The parent's picture is recomputed, so removing its last child turns "Menu" back
                // into "MenuButton".
                this.SetMenuItemNodeImage(parNode, (AlfaCore.ProfileMenuItem)parNode.Tag);
            }
            profile.Changed = true;
            this.ModelSource.ExpandManager.Changed = true;
            aNode.Remove();
            this.PrepareTreeUpdate(parNode, parNode.Tag);
        }

        /// <summary>
        /// Reads the whole clipboard document and builds a profile from each AlfaUserProfile
        /// element. Each new element replaces the previous result, so only the last one is added.
        /// </summary>
        void PasteInProfileRoot(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.AlfaExplNode aNode)
        {
            AlfaCore.AlfaUserProfile profile = null;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "AlfaUserProfile")
                        {
                            profile = new AlfaCore.AlfaUserProfile();
                            profile.ReadContentXml(xmlReader);
                        }

                        break;
                }
            }
            // Only the last TorlafenUserProfile element in the clipboard is kept. If there is
            // none, the paste fails with the shared clipboard message.
            if (profile == null) throw new QuanoLix.AlfaSolutionException(this.pasteErrorMsg);
            // The pasted profile always gets a fresh unique name based on "New Profile", whatever
            // name the XML carried, so it never takes the name of an existing profile.
            profile.Name = this.ms.UserManager.GetProfileUniqueName("New Profile");
            ms.UserManager.Profiles.Add(profile);
            profile.Changed = true;
            this.ms.ExpandManager.Changed = true;
            PrideRen.AlfaExplNode node = this.CreateProfileNode(profile);
            node.Tag = profile;
            this.BuildProfileNode(node);
            this.PrepareTreeUpdate(aNode, profile);
        }

        /// <summary>
        /// Acts on the first matching element and returns. An AlfaUserProfile element overwrites
        /// the target profile's content but keeps its name, while a MenuItem element is appended as
        /// a new top-level item. With no match the paste error is thrown.
        /// </summary>
        void PasteInUserProfile(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.AlfaExplNode aNode)
        {
            AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)aNode.Tag;
            PrideRen.AlfaExplNode parNode = aNode.Parent as PrideRen.AlfaExplNode;
            String s = profile.Name;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "AlfaUserProfile")
                        {
                            profile.ReadContentXml(xmlReader);
                            // The name saved before reading is restored, because ReadContentXml
                            // may have overwritten it.
                            profile.Name = s;
                            profile.Changed = true;
                            ms.ExpandManager.Changed = true;
                            this.BuildProfileNode(aNode);
                            this.PrepareTreeUpdate(parNode, profile);
                            return;
                        }
                        else if (xmlReader.Name == "MenuItem")
                        {
                            AlfaCore.ProfileMenuItem menuItem = new AlfaCore.ProfileMenuItem();
                            menuItem.ReadXml(xmlReader);
                            profile.MenuItems.Add(menuItem);
                            profile.Changed = true;
                            ms.ExpandManager.Changed = true;
                            this.BuildProfileNode(aNode);
                            this.PrepareTreeUpdate(parNode, menuItem);
                            return;
                        }

                        break;
                }
            }
            throw new QuanoLix.AlfaSolutionException(this.pasteErrorMsg);
        }

        /// <summary>
        /// Pastes a single menu item under a top-level item only, which keeps menus to two levels.
        /// For example, pasting a plain button under "Reports" works, but pasting into a sub-item,
        /// or pasting an item that has its own children, throws the same two-level error.
        /// </summary>
        void PasteInMenuItem(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.AlfaExplNode aNode)
        {
            // A non-menu-item node returns silently, with no error.
            if (!(aNode.Tag is AlfaCore.ProfileMenuItem)) return;
            if (!(aNode.Parent.Tag is AlfaCore.AlfaUserProfile)) throw new QuanoLix.AlfaSolutionException(AlfaCore.Tr.Translate("The menu defined for the user profile may only contain 2 levels."));
            AlfaCore.AlfaUserProfile profile = (AlfaCore.AlfaUserProfile)aNode.Parent.Tag;
            String s = profile.Name;
            AlfaCore.ProfileMenuItem parentMenuItem = (AlfaCore.ProfileMenuItem)aNode.Tag;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "MenuItem")
                        {
                            AlfaCore.ProfileMenuItem menuItem = new AlfaCore.ProfileMenuItem();
                            menuItem.ReadXml(xmlReader);
                            if (menuItem.Items.Count != 0) throw new QuanoLix.AlfaSolutionException(AlfaCore.Tr.Translate("The menu defined for the user profile may only contain 2 levels."));
                            parentMenuItem.Items.Add(menuItem);
                            profile.Changed = true;
                            this.ms.ExpandManager.Changed = true;
                            String caption = menuItem.Caption;
                            PrideRen.AlfaExplNode node = aNode.CreateNode(caption) as PrideRen.AlfaExplNode;
                            node.Tag = menuItem;
                            node.HasMenu = true;
                            this.SetMenuItemNodeImage(node, menuItem);
                            this.PrepareTreeUpdate(aNode, menuItem);
                            return;
                        }

                        break;
                }
            }
            throw new QuanoLix.AlfaSolutionException(this.pasteErrorMsg);
        }
     /// <summary>
     /// Adds the first AlfaBFunction element from the clipboard as a new function. It is marked as
     /// created, renamed to a unique name, sorted into the list, and then both branches are
     /// rebuilt.
     /// </summary>
     void PasteInBusinessFunctionRoot(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.AlfaExplNode aNode)
        {
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "AlfaBFunction")
                        {
                            QuanoLix.AlfaBFunction fun = new QuanoLix.AlfaBFunction();
                            fun.ReadXml(xmlReader);
                            fun.TechInfo.ChangeTechInfoAsCreated();
                            fun.Name = vm.GetBusinessFunctionUniqueName(fun.Name);
                            vm.BusinessFunctions.Add(fun);
                            vm.BusinessFunctions.Sort();
                            this.SetChanges(fun);
                           this.RescanBusinessFunctions();
                            this.PrepareTreeUpdate(this.bfRoot, fun);
                            return;
                        }
                        break;
                }
            }
            throw new QuanoLix.AlfaSolutionException(this.pasteErrorMsg);
        }


        /// <summary>
        /// Replaces the selected function's definition with the pasted one. The first pass with a
        /// blank ev.Result only sets the confirmation message. The second pass keeps the old Name,
        /// Reference and TechInfo and swaps the new object into the old list position.
        /// </summary>
        void PasteInBusinessFunction(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.AlfaExplNode aNode)
        {
            QuanoLix.AlfaBFunction oldFun = (QuanoLix.AlfaBFunction)aNode.Tag;
            PrideRen.AlfaExplNode parentNode = aNode.Parent as PrideRen.AlfaExplNode;
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
            String funName = oldFun.Name;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "AlfaBFunction")
                        {
                            if (String.IsNullOrWhiteSpace(ev.Result))
                            {
                                // Warning !
                                ev.Message = AlfaCore.Tr.Translate("Would you like to replace the business function definition?");
                                return;
                            }
                            QuanoLix.AlfaBFunction fun = new QuanoLix.AlfaBFunction();
                            fun.ReadXml(xmlReader);
                            fun.Name = funName;
                            fun.Reference = oldFun.Reference;
                            fun.TechInfo = oldFun.TechInfo;
                            fun.TechInfo.ChangeTechInfo();

                            // Insert then RemoveAt(i + 1) swaps in place. With the old function at
                            // index 3, the new one is inserted at 3, the old one shifts to 4 and
                            // is removed, so the list order is kept.
                            int i = vm.BusinessFunctions.IndexOfObject(oldFun);
                            vm.BusinessFunctions.Insert(i, fun);
                            vm.BusinessFunctions.RemoveAt(i + 1);
                            // The selected node is retagged, so it points at the new object
                            // instead of the removed one.
                            aNode.Tag = fun;
                            this.SetChanges(fun);
                            this.RescanBusinessFunctions();
                            this.PrepareTreeUpdate(this.bfRoot, fun);
                            return;
                        }
                        break;
                }
            }
            throw new QuanoLix.AlfaSolutionException(this.pasteErrorMsg);
        }

        /// <summary>
        /// Creates a standard function with a unique name based on "BF_". When the selected node is
        /// a standard group, the function takes the group's name. The node is added straight under
        /// the selected node, without a full rescan.
        /// </summary>
        void CmNewFunction(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
                PrideRen.AlfaExplNode aSelected = this.SelectedNode;
                QuanoLix.AlfaBFunction fun = new QuanoLix.AlfaBFunction();
                fun.Name = vm.GetBusinessFunctionUniqueName("BF_");
                vm.BusinessFunctions.Add(fun);
                vm.BusinessFunctions.Sort();
                if (aSelected.Tag is String && ((String)aSelected.Tag).Equals("BFGroup")) fun.Group = aSelected.Text;
                PrideRen.AlfaExplNode node = aSelected.CreateNode(fun.Name) as PrideRen.AlfaExplNode;
                node.Tag = fun;
                node.HasMenu = true;
                node.Picture = "BusinessFunction";
                if (fun.Accessibility == QuanoLix.AlfaAccessibility.Private)
                {
                    node.Picture = "BusinessFunction_private";
                }
                else if (fun.Accessibility == QuanoLix.AlfaAccessibility.Protected)
                {
                    node.Picture = "BusinessFunction_protected";
                }
                else if (fun.Accessibility == QuanoLix.AlfaAccessibility.Public)
                {
                    node.Picture = "BusinessFunction_public";
                }

                this.SetChanges(fun);
                this.PrepareTreeUpdate(aSelected, fun);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Creates a function that is public, of Viewer usage type, visible, and of type
        /// CustomExplorer. Because it is not Standard, a later rescan places it under the custom
        /// root. Since Accessibility is set to Public, the picture chain always ends at
        /// "BusinessFunction_public".
        /// </summary>
        void CmNewCustomExplorer(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
                PrideRen.AlfaExplNode aSelected = this.SelectedNode;
                QuanoLix.AlfaBFunction fun = new QuanoLix.AlfaBFunction();
                fun.Accessibility =QuanoLix.AlfaAccessibility.Public;
                fun.UsageType = QuanoLix.FunctionUsageType.Viewer;
                fun.Visibility = QuanoLix.Visibility.Visible;
                fun.FunctionType = QuanoLix.BusinessFunctionType.CustomExplorer;
                fun.Name = vm.GetBusinessFunctionUniqueName("BF_");
                vm.BusinessFunctions.Add(fun);
                vm.BusinessFunctions.Sort();
                if (aSelected.Tag is String && ((String)aSelected.Tag).Equals("CBFGroup")) fun.Group = aSelected.Text;
                PrideRen.AlfaExplNode node = aSelected.CreateNode(fun.Name) as PrideRen.AlfaExplNode;
                node.Tag = fun;
                node.HasMenu = true;
                node.Picture = "BusinessFunction";
                if (fun.Accessibility == QuanoLix.AlfaAccessibility.Private)
                {
                    node.Picture = "BusinessFunction_private";
                }
                else if (fun.Accessibility == QuanoLix.AlfaAccessibility.Protected)
                {
                    node.Picture = "BusinessFunction_protected";
                }
                else if (fun.Accessibility == QuanoLix.AlfaAccessibility.Public)
                {
                    node.Picture = "BusinessFunction_public";
                }

                this.SetChanges(fun);
                this.PrepareTreeUpdate(aSelected, fun);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Adds the chosen graphic view as an item link. A view named "Main" is stored as
        /// "GraphicView:Main", which SetBusinessFunctionNodeTag parses back when the item nodes are
        /// rebuilt. A blank choice or an unknown name returns without change.
        /// </summary>
        void CmAddViews(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                QuanoLix.AlfaBFunction aFun = (QuanoLix.AlfaBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.AlfaViewDef viewDef = vm.Views.FindByName(viewName);
                if (viewDef == null) return;
                aFun.Items.Add("GraphicView:" + viewDef.Name);
                this.SetChanges(aFun);
                this.CreateBFItemsNodes(aNode);
                // Nodes[0] exists here because an item was just added and the item nodes rebuilt.
                this.PrepareTreeUpdate(aNode, aNode.Nodes[0].Tag);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }


        /// <summary>
        /// Same flow as CmAddViews, with the prefix "Application:" and a lookup in Applications.
        /// </summary>
        void CmAddApplications(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                QuanoLix.AlfaBFunction aFun = (QuanoLix.AlfaBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.AlfaAppDef appDef = vm.Applications.FindByName(viewName);
                if (appDef == null) return;
                aFun.Items.Add("Application:" + appDef.Name);
                this.SetChanges(aFun);
                this.CreateBFItemsNodes(aNode);
                this.PrepareTreeUpdate(aNode, aNode.Nodes[0].Tag);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Same flow as CmAddViews, with the prefix "Explorer:" and a lookup in Explorers.
        /// </summary>
        void CmAddExplorers(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                QuanoLix.AlfaBFunction aFun = (QuanoLix.AlfaBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.AlfaExplorerDef expDef = vm.Explorers.FindByName(viewName);
                if (expDef == null) return;
                aFun.Items.Add("Explorer:" + expDef.Name);
                this.SetChanges(aFun);
                this.CreateBFItemsNodes(aNode);
                this.PrepareTreeUpdate(aNode, aNode.Nodes[0].Tag);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Same flow as CmAddViews, with the prefix "ObjectView:" and a lookup in ObjectViews.
        /// </summary>
        void CmAddObjectView(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                QuanoLix.AlfaBFunction aFun = (QuanoLix.AlfaBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.AlfaObjectViewDef ovDef = vm.ObjectViews.FindByName(viewName);
                if (ovDef == null) return;
                aFun.Items.Add("ObjectView:" + ovDef.Name);
                this.SetChanges(aFun);
                this.CreateBFItemsNodes(aNode);
                this.PrepareTreeUpdate(aNode, aNode.Nodes[0].Tag);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }


        /// <summary>
        /// Removes the selected item link from its parent function without a confirmation pass. The
        /// entry is matched by node text, and the node is removed from the parent's Nodes directly.
        /// </summary>
        void CmRemoveView(PrideRen.PresentationEvent ev)
        {
            if (this.SelectedNode == null) return;
            PrideRen.AlfaExplNode aParNode = this.SelectedNode.Parent as PrideRen.AlfaExplNode;
            AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
            QuanoLix.AlfaBFunction aFun = (QuanoLix.AlfaBFunction)this.SelectedNode.Parent.Tag;
            aFun.Items.Remove(this.SelectedNode.Text);
            aParNode.Nodes.Remove(this.SelectedNode);
            this.SetChanges(aFun);
            this.PrepareTreeUpdate(aParNode, aFun);
        }

        /// <summary>
        /// Exports the business functions for the selected node to an XML file in the temporary
        /// directory and puts that path in ev.Result. The file is also added to TmpFiles. A root
        /// exports all functions of its kind, a group node exports every function whose Group
        /// equals its text, and a function node exports itself.
        /// </summary>
        void CmSaveAs(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            QuanoLix.AlfaXmlWriter writer = null;
            try
            {
                AlfaCore.AlfaViewManager vm = this.ms.ViewManager;

                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                DateTime d = DateTime.Today;
                // The D2 format pads day and month to two digits, so day 5 becomes "05", and the
                // file name is the node text, the day_month_year stamp and ".xml".
                String sDat = d.Day.ToString("D2") + "_" + d.Month.ToString("D2") + "_" + d.Year.ToString();
                String sName = aNode.Text + "_" + sDat + ".xml";
                sName = System.IO.Path.Combine(AlfaCore.AlfaRunTimeEnv.TmpPhysicalPath, sName);
                this.TmpFiles.Add(sName);
                ev.Result = sName;
                // ev.Result is set before this branch, so a node that matches no case still
                // returns a path although no file is written.
                if (aNode == this.bfRoot || aNode== this.customBFRoot)
                {
                    writer = new QuanoLix.AlfaXmlWriter(sName, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    // Every export wraps its functions in one "BriritorViewModel" element.
                    writer.WriteStartElement("BriritorViewModel");
                    for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                    {
                        QuanoLix.AlfaBFunction fun = vm.BusinessFunctions[i];
                        if(aNode == this.bfRoot)
                        {
                            if (fun.FunctionType == QuanoLix.BusinessFunctionType.Standard)fun.WriteXml(writer);
                        }else if (aNode == this.customBFRoot)
                        {
                            if(fun.FunctionType != QuanoLix.BusinessFunctionType.Standard)fun.WriteXml(writer);
                        }
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }
                else if (aNode.Tag is String &&
                  (((String)aNode.Tag).Equals("BFGroup") || ((String)aNode.Tag).Equals("CBFGroup")))
                {
                    writer = new QuanoLix.AlfaXmlWriter(sName, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("BriritorViewModel");
                    for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                    {
                        QuanoLix.AlfaBFunction fun = vm.BusinessFunctions[i];
                        // The group export does not check FunctionType, so a name used as both a
                        // standard and a custom group exports the functions of both.
                        if (fun.Group.Equals(aNode.Text)) fun.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }
                else if (aNode.Tag is QuanoLix.AlfaBFunction)
                {
                    writer = new QuanoLix.AlfaXmlWriter(sName, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("BriritorViewModel");
                    ((QuanoLix.AlfaBFunction)aNode.Tag).WriteXml(writer);
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
            finally { if (writer !=null) writer.Close(); }
        }

        /// <summary>
        /// Replaces all business functions with the contents of the given stream. Each existing
        /// function is removed through RemoveObject, the list is cleared, EmptyBySave is reset, the
        /// file is read, and the tree is rebuilt. The stream is supplied by the caller and is not
        /// closed here.
        /// </summary>
        public void CmReadFromFile(PrideRen.PresentationEvent ev, System.IO.Stream aStream)
        {
            this.state.Clear();
            try
            {
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                AlfaCore.AlfaViewManager vm = this.ms.ViewManager;
                System.IO.StreamReader reader = new System.IO.StreamReader(aStream, System.Text.Encoding.UTF8);
                System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(reader);
                xmlReader.XmlResolver = null;
                // The loop runs backwards, which keeps the remaining indexes valid if RemoveObject
                // also shrinks BusinessFunctions.
                for (int i = vm.BusinessFunctions.Count - 1; i >= 0; i--) vm.RemoveObject(vm.BusinessFunctions[i]);
                vm.BusinessFunctions.Clear();
                vm.EmptyBySave = false;
                vm.ReadBusinessModelXml(xmlReader);
                this.RescanBusinessFunctions();
                this.SetChanges(null);
                // Selection falls back to the custom root when the standard root was never
                // created.
                if (this.bfRoot != null) this.SelectNode(this.bfRoot);
                else this.SelectNode(this.customBFRoot);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Reads the file into a separate AlfaViewManager and merges it into the current one with
        /// MergeContent, so existing functions are not cleared first as they are in CmReadFromFile.
        /// </summary>
        public void CmMergeFromFile(PrideRen.PresentationEvent ev, System.IO.Stream aStream)
        {
            this.state.Clear();
            try
            {
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                AlfaCore.AlfaViewManager vm = this.ms.ViewManager;
                System.IO.StreamReader reader = new System.IO.StreamReader(aStream, System.Text.Encoding.UTF8);
                System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(reader);
                xmlReader.XmlResolver = null;
                AlfaCore.AlfaViewManager vmNew = new AlfaCore.AlfaViewManager(AlfaCore.AlfaRunTimeEnv.ModelSource);
                vmNew.ReadXml(xmlReader);
                vm.MergeContent(vmNew);
                this.RescanBusinessFunctions(); 
                this.SetChanges(null);
                if (this.bfRoot != null) this.SelectNode(this.bfRoot);
                else this.SelectNode(this.customBFRoot);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Looks up where the selected definition is used. Only Tags that implement IDefAttributes
        /// are analysed, and other nodes do nothing. A non-empty usage data set becomes the report,
        /// and an empty one gives the message "No usage has been found".
        /// </summary>
        protected override void CmShowObjectUsage(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            if (this.SelectedNode == null) return;
            try
            {
                AlfaCore.AlfaViewManager vw = this.ModelSource.ViewManager;
                PrideRen.AlfaExplNode aNode = this.SelectedNode;
                QuanoLix.IDefAttributes attr = aNode.Tag as QuanoLix.IDefAttributes;
                if (attr != null)
                {
                    List<QuanoLix.IDefAttributes> objDefs = new List<QuanoLix.IDefAttributes>();
                    objDefs.Add(attr);

                    AlfaCore.AlfaMMAnalyzer usageAnal = new AlfaCore.AlfaMMAnalyzer(this.ms);
                    usageAnal.GetObjectsUsage("", objDefs);
                    if (!AlfaCore.AlfaDataSet.IsNullOrEmpty(usageAnal.UsageDataSet)) this.state.ReportDataSet = usageAnal.UsageDataSet;
                    else this.state.InfoMessage = AlfaCore.Tr.Translate("No usage has been found");
                }
            }
            catch (System.Exception e)
            {
                this.state.SetError(e);
            }
        }

        /// <summary>
        /// Builds a three-column report with one row per business function, in list order. Each row
        /// is added empty and then filled by index i, which works because the data set starts with
        /// no rows; the fourth function, for example, fills row 3.
        /// </summary>
        void CmShowBFReport(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                AlfaCore.AlfaViewManager vm = this.ModelSource.ViewManager;
                AlfaCore.AlfaDataSet ds = this.ModelSource.Context.CreateDataSet();

                ds.AddColumn("Function", QuanoLix.AlfaValueType.String, true);
                ds.AddColumn("Caption", QuanoLix.AlfaValueType.String, true);
                ds.AddColumn("UsageType", QuanoLix.AlfaValueType.String, true);
                ds.Info = new AlfaCore.AlfaDataSetInfo();
                ds.Info.CreateColInfo(AlfaCore.Tr.Translate("Function Name"), ds.GetColIndex("Function"));
                ds.Info.CreateColInfo(AlfaCore.Tr.Translate("Caption"), ds.GetColIndex("Caption"));
                ds.Info.CreateColInfo(AlfaCore.Tr.Translate("Usage Type"), ds.GetColIndex("UsageType"));
                for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                {
                    QuanoLix.AlfaBFunction bf = vm.BusinessFunctions[i];
                    ds.AddEmptyRow();
                    ds.PutValue(i, "Function", bf.Name);
                    ds.PutValue(i, "Caption", bf.Caption);
                    ds.PutValue(i, "UsageType", bf.UsageType.ToString());
                }

                this.state.ReportDataSet = ds;
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

    }
}
