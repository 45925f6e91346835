using System;
using System.Collections.Generic;

namespace ZendeLin
{
    public class TorlafenAdminDesigner : ExpandDesignerBase
    {
        const string ModuleName = "AdminDesigner";
        PrideRen.TorlafenExplNode profileRoot = null;
        PrideRen.TorlafenExplNode mandateRoot = null;
        PrideRen.TorlafenExplNode bfRoot = null;
        PrideRen.TorlafenExplNode customBFRoot = null;

        private string pasteErrorMsg = "";

        public TorlafenAdminDesigner(PrideRen.TorlafenView aView, PrideRen.TorlafenControl aControl) : base(aView, aControl)
        {
            this.settingsKey = ModuleName;
            pasteErrorMsg = TorlafenCore.Tr.Translate("Clipboard does not contain content that can be pasted here.");
        }


        public override string GetExpandModuleName()
        {
            return ModuleName;
        }

        public override string GetExpandCaption()
        {
            return  TorlafenCore.Tr.Translate("Administrator");
        }

        public override void PreprocessEvent(PrideRen.PresentationEvent e)
        {
            // State is cleared before every event so that results from an earlier command do not
            // leak into this one.
            state.Clear();
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;

            if (e.Type == PrideRen.EventType.Request)
            {
                String cmd = e.XmlAttributes["cmd"];
                if (String.IsNullOrEmpty(cmd)) return;
                switch (cmd)
                {
                    case "CmAddBusinessFunction":
                        // The selector's range list is placed in Globals after the edit event is
                        // created, sorted so the choices appear alphabetically.
                        this.CreateEditEvent(e, cmd, "PM_Multi_Selector");
                        QuanoLix.TorlafenStrArray aFunNames = new QuanoLix.TorlafenStrArray();
                        for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                        {
                            // Hidden functions are offered only to developers.
                            if (ms.ExpandManager.IsDeveloper || vm.BusinessFunctions[i].Visibility != QuanoLix.Visibility.Hidden)
                                aFunNames.Add(vm.BusinessFunctions[i].Name);
                        }

                        aFunNames.Sort();
                        this.Globals["PM_Selector_Range"] = aFunNames;
                        break;
                    case "CmAddViews":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.TorlafenStrArray aViewNames = new QuanoLix.TorlafenStrArray();
                        for (int i = 0; i < vm.Views.Count; i++)
                        {
                            aViewNames.Add(vm.Views[i].Name);
                        }

                        aViewNames.Sort();
                        this.Globals["PM_Selector_Range"] = aViewNames;
                        break;
                    case "CmAddApplications":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.TorlafenStrArray aAppNames = new QuanoLix.TorlafenStrArray();
                        for (int i = 0; i < vm.Applications.Count; i++)
                        {
                            aAppNames.Add(vm.Applications[i].Name);
                        }

                        aAppNames.Sort();
                        this.Globals["PM_Selector_Range"] = aAppNames;
                        break;
                    case "CmAddExplorers":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.TorlafenStrArray aExpNames = new QuanoLix.TorlafenStrArray();
                        for (int i = 0; i < vm.Explorers.Count; i++)
                        {
                            aExpNames.Add(vm.Explorers[i].Name);
                        }

                        aExpNames.Sort();
                        this.Globals["PM_Selector_Range"] = aExpNames;
                        break;
                    case "CmAddObjectView":
                        this.CreateEditEvent(e, cmd, "PM_Single_Selector");
                        QuanoLix.TorlafenStrArray aOVNames = new QuanoLix.TorlafenStrArray();
                        for (int i = 0; i < vm.ObjectViews.Count; i++)
                        {
                            aOVNames.Add(vm.ObjectViews[i].Name);
                        }

                        aOVNames.Sort();
                        this.Globals["PM_Selector_Range"] = aOVNames;
                        break;
                }
            }

            base.PreprocessEvent(e);
        }

        public override void Init()
        {
            base.Init();
            this.explorer = new PrideRen.TorlafenExplorer(ms);
            this.grid = new PrideRen.TorlafenPresentationPropertyGrid(ms, this);
            this.grid.Id = this.id + "_grid";
            this.RescanTree();
            this.RestoreRunTimeSettings();
        }

        void RescanTree()
        {
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
            explorer.rootNode = new PrideRen.TorlafenExplNode(TorlafenCore.Tr.Translate("Admin"));
            explorer.rootNode.Tag = "Admin";
            explorer.rootNode.Picture = "folder_open";
            explorer.rootNode.IsExpanded = true;
            explorer.rootNode.HasMenu = true;

            // user profiles
            if (this.ModelSource.ExpandManager.HasExpandModule(TorlafenCore.TorlafenExpandModule.Types.Users, true))
            {
                this.profileRoot = explorer.rootNode.CreateNode(TorlafenCore.Tr.Translate("User Profiles")) as PrideRen.TorlafenExplNode;
                profileRoot.Tag = "Profiles";
                profileRoot.Picture = GROUP;
                profileRoot.HasMenu = true;
                this.RescanProfiles();

                // mandates
                this.mandateRoot = explorer.rootNode.CreateNode(TorlafenCore.Tr.Translate("Mandates")) as PrideRen.TorlafenExplNode;
                mandateRoot.Tag = "Mandates";
                mandateRoot.Picture = GROUP;
                mandateRoot.HasMenu = true;
                this.RescanMandates();
            }

            // business functions
            if (this.ModelSource.ExpandManager.HasExpandModule(TorlafenCore.TorlafenExpandModule.Types.BusinessFunctions, true))
            {
                this.bfRoot = explorer.rootNode.CreateNode(TorlafenCore.Tr.Translate("Standard Business Functions")) as PrideRen.TorlafenExplNode;
                this.bfRoot.Tag = "BusinessFunctions";
                this.bfRoot.Picture = GROUP;
                this.bfRoot.HasMenu = true;

                // custom business functions
                this.customBFRoot = explorer.rootNode.CreateNode(TorlafenCore.Tr.Translate("Custom Explorers")) as PrideRen.TorlafenExplNode;
                this.customBFRoot.Tag = "CustomBusinessFunctions";
                this.customBFRoot.Picture = GROUP;
                this.customBFRoot.HasMenu = true;

                this.RescanBusinessFunctions();
            }
        }

        void RescanProfiles()
        {
            this.profileRoot.ClearNodes();
            for (int i = 0; i < this.ModelSource.UserManager.Profiles.Count; i++)
            {
                TorlafenCore.TorlafenUserProfile profile = this.ModelSource.UserManager.Profiles[i];
                PrideRen.TorlafenExplNode node = this.CreateProfileNode(profile);
                this.BuildProfileNode(node);
            }
        }

        PrideRen.TorlafenExplNode CreateProfileNode(TorlafenCore.TorlafenUserProfile aProfile)
        {
            PrideRen.TorlafenExplNode node = this.profileRoot.CreateNode(aProfile.Name) as PrideRen.TorlafenExplNode;
            node.Tag = aProfile;
            node.HasMenu = true;
            node.Picture = "UserProfile";
            return node;
        }

        void BuildProfileNode(PrideRen.TorlafenExplNode aProfileNode)
        {
            aProfileNode.ClearNodes();
            TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile) aProfileNode.Tag;
            aProfileNode.Text = profile.Name;
            for (int i = 0; i < profile.MenuItems.Count; i++)
            {
                TorlafenCore.ProfileMenuItem item = profile.MenuItems[i];
                // Only button-type menu items get tree nodes; other types stay in the profile but
                // are not shown.
                if (item.Type != TorlafenCore.ProfileMenuItem.Types.Button) continue; // only buttons are shown
                PrideRen.TorlafenExplNode node = aProfileNode.CreateNode(item.Caption) as PrideRen.TorlafenExplNode;
                node.Tag = item;
                this.BuildMenuItemNode(node);
            }
        }

        void BuildMenuItemNode(PrideRen.TorlafenExplNode aNode)
        {
            aNode.ClearNodes();
            TorlafenCore.ProfileMenuItem item = aNode.Tag as TorlafenCore.ProfileMenuItem;
            aNode.HasMenu = true;
            aNode.Text = item.Caption;
            this.SetMenuItemNodeImage(aNode, item);
            for (int i = 0; i < item.Items.Count; i++)
            {
                if (item.Items[i].Type != TorlafenCore.ProfileMenuItem.Types.Button) continue;
                PrideRen.TorlafenExplNode node = aNode.CreateNode(item.Items[i].Caption) as PrideRen.TorlafenExplNode;
                node.Tag = item.Items[i];
                this.BuildMenuItemNode(node);
            }
        }

        void SetMenuItemNodeImage(PrideRen.TorlafenExplNode aNode, TorlafenCore.ProfileMenuItem anItem)
        {
            if (anItem.Items.Count > 0)
                aNode.Picture = "Menu";
            else
                aNode.Picture = "MenuButton";
        }

        void RescanMandates()
        {
            this.mandateRoot.ClearNodes();
            for (int i = 0; i < this.ModelSource.UserManager.Mandates.Count; i++)
            {
                TorlafenCore.TorlafenMandate mandate = this.ModelSource.UserManager.Mandates[i];
                PrideRen.TorlafenExplNode node = this.CreateMandateNode(mandate);
            }
        }

        PrideRen.TorlafenExplNode CreateMandateNode(TorlafenCore.TorlafenMandate aMandate)
        {
            PrideRen.TorlafenExplNode node = this.mandateRoot.CreateNode(aMandate.Name) as PrideRen.TorlafenExplNode;
            node.Tag = aMandate;
            node.Picture = "Mandate";
            node.HasMenu = true;
            return node;
        }


        void RescanBusinessFunctions()
        {
            // Clear existing ones !
            if (this.bfRoot != null) this.bfRoot.ClearNodes();
            this.customBFRoot.ClearNodes();

            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
            // The manager is sorted first so that functions inside each group appear in sorted
            // order.
            vm.Sort();

            QuanoLix.TorlafenStrArray aGroups = new QuanoLix.TorlafenStrArray();
            QuanoLix.TorlafenStrArray aCustomGroups = new QuanoLix.TorlafenStrArray();
            QuanoLix.TorlafenBFunctionArray aCustomBF = new QuanoLix.TorlafenBFunctionArray();

            // sort business functions, collect groups
            for (int i = 0; i < vm.BusinessFunctions.Count; i++)
            {
                QuanoLix.TorlafenBFunction bFun = vm.BusinessFunctions[i];
                if (bFun.FunctionType != QuanoLix.BusinessFunctionType.Standard)
                {
                    aCustomBF.Add(bFun);
                    // Groups are collected without duplicates, and the empty group means that the
                    // function is ungrouped.
                    if (bFun.Group != "") aCustomGroups.Adjoin(bFun.Group);
                }
                else
                {
                    if (bFun.Group != "") aGroups.Adjoin(bFun.Group);
                }
            }

            // Standard functions are only listed in design or design-light mode; other modes show
            // only custom functions.
            if (this.IsDesignMode || this.IsDesignLightMode)
            {
                aGroups.Sort();

                // groups plus functions
                for (int i = 0; i < aGroups.Count; i++)
                {
                    bool bToCreate = false;
                    // Full design mode shows every group. Light mode only shows a group if it
                    // contains at least one standard function that is not hidden.
                    if (this.IsDesignMode) bToCreate = true;
                    else
                    {
                        for (int j = 0; j < vm.BusinessFunctions.Count; j++)
                        {
                            QuanoLix.TorlafenBFunction bFun = vm.BusinessFunctions[j];
                            if (bFun.FunctionType != QuanoLix.BusinessFunctionType.Standard) continue;
                            if (bFun.Group != aGroups[i]) continue;
                            if (bFun.Visibility == QuanoLix.Visibility.Hidden) continue;
                            // at least one function is visible in the current designer
                            bToCreate = true;
                            break;
                        }

                    }

                    if (!bToCreate) continue;
                    PrideRen.TorlafenExplNode groupNode = this.bfRoot.CreateNode(aGroups[i]) as PrideRen.TorlafenExplNode;
                    groupNode.Tag = "BFGroup";
                    groupNode.Picture = GROUP;
                    groupNode.HasMenu = true;

                    // add functions
                    for (int j = 0; j < vm.BusinessFunctions.Count; j++)
                    {
                        QuanoLix.TorlafenBFunction bFun = vm.BusinessFunctions[j];
                        if (bFun.FunctionType != QuanoLix.BusinessFunctionType.Standard) continue;
                        if (bFun.Group != aGroups[i]) continue;
                        if (this.IsDesignLightMode && bFun.Visibility == QuanoLix.Visibility.Hidden) continue;
                        this.CreateFunctionNode(groupNode, bFun);
                    }
                }

                // functions
                for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                {
                    QuanoLix.TorlafenBFunction bFun = vm.BusinessFunctions[i];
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
                PrideRen.TorlafenExplNode groupNode = this.customBFRoot.CreateNode(aCustomGroups[i]) as PrideRen.TorlafenExplNode;
                groupNode.Tag = "CBFGroup";
                groupNode.Picture = GROUP;
                groupNode.HasMenu = true;
                for (int j = 0; j < vm.BusinessFunctions.Count; j++)
                {
                    QuanoLix.TorlafenBFunction bFun = vm.BusinessFunctions[j];
                    if (bFun.FunctionType == QuanoLix.BusinessFunctionType.Standard) continue;
                    if (bFun.Group != aCustomGroups[i]) continue;
                    this.CreateFunctionNode(groupNode, bFun);
                }
            }

            // And functions without group
            for (int i = 0; i < vm.BusinessFunctions.Count; i++)
            {
                QuanoLix.TorlafenBFunction bFun = vm.BusinessFunctions[i];
                if (bFun.FunctionType == QuanoLix.BusinessFunctionType.Standard) continue;
                if (bFun.Group != "") continue;
                this.CreateFunctionNode(this.customBFRoot, bFun);
            }
        }

        void CreateFunctionNode(PrideRen.TorlafenExplNode aParentNode, QuanoLix.TorlafenBFunction aFun)
        {
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;

            PrideRen.TorlafenExplNode node = aParentNode.CreateNode(aFun.Name) as PrideRen.TorlafenExplNode;
            node.Tag = aFun;
            node.Picture = "BusinessFunction";
            if (aFun.Accessibility==QuanoLix.Accessibility.Private)
            {
                node.Picture = "BusinessFunction_private";
            }else if (aFun.Accessibility == QuanoLix.Accessibility.Protected)
            {
                node.Picture = "BusinessFunction_protected";
            }
            else if (aFun.Accessibility == QuanoLix.Accessibility.Public)
            {
                node.Picture = "BusinessFunction_public";
            }

            node.HasMenu = true;
            this.CreateBFItemsNodes(node);
        }

        void CreateBFItemsNodes(PrideRen.TorlafenExplNode aFunNode)
        {
            aFunNode.ClearNodes();
            QuanoLix.TorlafenBFunction bFun = aFunNode.Tag as QuanoLix.TorlafenBFunction;
            for (int i = 0; i < bFun.Items.Count; i++)
            {
                PrideRen.TorlafenExplNode node = aFunNode.CreateNode(bFun.Items[i]) as PrideRen.TorlafenExplNode;
                node.HasMenu = true;
                string link = bFun.Items[i];
                SetBusinessFunctionNodeTag(node, link);
            }
        }

        /// <summary>
        /// Set tag, picture and hasmenu for TorlafenExplNode ex BusinessFunctionNode
        /// </summary>
        /// <param name="aNode"></param> <param name="aName"></param>
        void SetBusinessFunctionNodeTag(PrideRen.TorlafenExplNode aNode, string aName)
        {
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
            QuanoLix.TorlafenViewType aType = QuanoLix.TorlafenViewType.AnyView;
            try
            {
             // ParseViewLink strips the type prefix from aName in place. If parsing throws, the
             // type stays AnyView and the node keeps no tag, but it still gets a menu.
             aType = QuanoLix.TorlafenObjectDef.ParseViewLink(ref aName);
                
            }catch (Exception ex)
            {
                QuanoLix.LogHelper.WriteDebug(QuanoLix.LogSubjects.Event,ex.Message,ex,false);
            }
      
            switch (aType)
            {
                case QuanoLix.TorlafenViewType.GraphicView:
                    aNode.Tag = vm.Views.FindByName(aName);
                    aNode.Picture = "View.png";
                    break;
                case QuanoLix.TorlafenViewType.Application:
                    aNode.Tag = vm.Applications.FindByName(aName);
                    aNode.Picture = "Application";
                    break;
                case QuanoLix.TorlafenViewType.Explorer:
                    aNode.Tag = vm.Explorers.FindByName(aName);
                    aNode.Picture = "Explorer";
                    break;
                case QuanoLix.TorlafenViewType.ObjectView:
                    QuanoLix.TorlafenObjectViewDef ov = vm.ObjectViews.FindByName(aName);
                    if (ov != null)
                    {
                        aNode.Tag = ov;
                        // The object view icon name depends on accessibility, for example
                        // "ObjectViewPublic.png".
                        aNode.Picture = "ObjectView" + ov.Accessibility.ToString() + ".png";
                    }
                    break;
            }

            aNode.HasMenu = true;
        }

        void RescanFunction(PrideRen.TorlafenExplNode aNode)
        {
            aNode.ClearNodes();
            QuanoLix.TorlafenBFunction bFun = (QuanoLix.TorlafenBFunction)aNode.Tag;
            for (int i = 0; i < bFun.Items.Count; i++)
            {
                PrideRen.TorlafenExplNode node = aNode.CreateNode(bFun.Items[i]) as PrideRen.TorlafenExplNode;
                SetBusinessFunctionNodeTag(node, bFun.Items[i]);
            }
        }


        void RescanBFGroup(PrideRen.TorlafenExplNode aNode)
        {
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
            aNode.ClearNodes();
            string groupName = aNode.Text;
            for (int i = 0; i < vm.BusinessFunctions.Count; i++)
            {
                QuanoLix.TorlafenBFunction bFun = vm.BusinessFunctions[i];
                if (bFun.Group != groupName) continue;
                this.CreateFunctionNode(aNode, bFun);
            }
        }

        /// <summary>
        /// Gets parent node which  holdes the profile tag
        /// </summary>
        /// <param name="aNode"></param>
        /// <returns></returns>
        PrideRen.TorlafenExplNode GetProfileNode(PrideRen.TorlafenExplNode aNode)
        {
            while (aNode != null)
            {
                if (aNode.Tag is TorlafenCore.TorlafenUserProfile) return aNode;
                aNode = aNode.Parent as PrideRen.TorlafenExplNode;
            }
            return null;
        }

        protected override PrideRen.WebDesignerMenu GetTreeNodeMenu(PrideRen.TorlafenExplNode aNode)
        {
            PrideRen.WebDesignerMenu menu = new PrideRen.WebDesignerMenu();
            this.FillContextMenu(menu, aNode);
            state.Menu = menu;
            return menu;
        }

        public void FillContextMenu(PrideRen.WebDesignerMenu aMenu, PrideRen.TorlafenExplNode aNode)
        {
            if (aNode == null) return;
            PrideRen.WebDesignerMenuItem item = null;
            if (aNode == this.mandateRoot)
            {
                aMenu.AddItem(TorlafenCore.Tr.Translate("New Mandate"), "CmCreateMandate");
                aMenu.AddItem(TorlafenCore.Tr.Translate("Reload User Profiles and Mandates"), "CmReloadProfilesMandates");
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is TorlafenCore.TorlafenMandate)
            {
                item = aMenu.CreateDeleteItem();
                this.CeDelete(item);
                aMenu.AddSeparator();
            }
            else if (aNode == this.profileRoot)
            {
                aMenu.AddItem(TorlafenCore.Tr.Translate("New User Profile"), "CmCreateProfile");
                aMenu.AddItem(TorlafenCore.Tr.Translate("Reload User Profiles and Mandates"), "CmReloadProfilesMandates");
                aMenu.AddSeparator();
                item = aMenu.CreatePasteItem();
                this.CePaste(item);
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is TorlafenCore.TorlafenUserProfile)
            {
                if (this.ModelSource.ExpandManager != null)
                {
                    TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)aNode.Tag;
                    item = aMenu.AddItem(TorlafenCore.Tr.Translate("Run Application with Selected User Profile"), "CmRunApplication");
                    // Running or configuring a profile is disabled while there are unsaved
                    // changes.
                    item.Enabled = !this.ModelSource.ExpandManager.Changed;
                    item = aMenu.AddItem(TorlafenCore.Tr.Translate("Configure User Profile"), "CmCustomizeApplication");
                    item.Enabled = !this.ModelSource.ExpandManager.Changed;
                    aMenu.AddSeparator();
                }
                aMenu.AddItem(TorlafenCore.Tr.Translate("Create Menu Item..."), "CmCreateMenuItem");
                aMenu.AddItem(TorlafenCore.Tr.Translate("Show Usage.."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                this.AddEditMenu(aMenu);
                aMenu.AddSeparator();
            }
            else if (aNode.Tag is TorlafenCore.ProfileMenuItem)
            {
                if (aNode.Parent.Tag is TorlafenCore.TorlafenUserProfile)
                {
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Create Menu Item..."), "CmCreateMenuItem");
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
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Read from File..."), "CmReadFromFile");
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Merge from File..."), "CmMergeFromFile");
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Show Business Functions Report"), "CmShowBFReport");
                    aMenu.AddSeparator();
                    aMenu.AddItem(TorlafenCore.Tr.Translate("New Function..."), "CmNewFunction");
                    aMenu.AddSeparator();
                    this.AddEditMenu(aMenu);
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is string && ((string)aNode.Tag).Equals("BFGroup"))
            {
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(TorlafenCore.Tr.Translate("New Function..."), "CmNewFunction");
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Tag is QuanoLix.TorlafenBFunction)
            {
                aMenu.AddItem(TorlafenCore.Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                QuanoLix.TorlafenBFunction bFun = aNode.Tag as QuanoLix.TorlafenBFunction;
       
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Add Graphic View..."), "CmAddViews");
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Add Application..."), "CmAddApplications");
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Add Explorer..."), "CmAddExplorers");
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Add Object View..."), "CmAddObjectView");
                    aMenu.AddSeparator();
                }

                // Outside design mode, only public functions can be saved to a file.
                if (this.IsDesignMode || bFun.Accessibility == QuanoLix.Accessibility.Public)
                {
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddSeparator();
                }

                if (this.IsDesignMode)
                {
                    this.AddEditMenu(aMenu);
                    aMenu.AddSeparator();
                }
                else
                {
                    item = aMenu.CreateDeleteItem();
                    // Outside design mode only Delete is offered, and CeDelete enables it only for
                    // public functions.
                    this.CeDelete(item);
                    aMenu.AddSeparator();
                }
            }
            else if (aNode.Parent != null && aNode.Parent.Tag is QuanoLix.TorlafenBFunction)
            {
                aMenu.AddItem(TorlafenCore.Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                aMenu.AddSeparator();
                if (this.IsDesignMode)
                {
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Remove Item..."), "CmRemoveView");
                    aMenu.AddSeparator();
                }
                this.AddEditMenu(aMenu);
                aMenu.AddSeparator();
            }
            else if (aNode == this.customBFRoot || (aNode.Tag is string && ((string)aNode.Tag).Equals("CBFGroup")))

            {
                aMenu.AddItem(TorlafenCore.Tr.Translate("New Custom Explorer..."), "CmNewCustomExplorer");
                if (this.IsDesignMode)
                {
                    aMenu.AddSeparator();
                    aMenu.AddItem(TorlafenCore.Tr.Translate("Save As..."), "CmSaveAs");
                    aMenu.AddSeparator();
                }
            }


            aMenu.CreateNavigationMenu();
        }

        void AddEditMenu(PrideRen.WebDesignerMenu aMenu)
        {
            PrideRen.WebDesignerMenuItem item = aMenu.CreateCutItem();
            this.CeCut(item);
            item = aMenu.CreateCopyItem();
            this.CeCopy(item);
            item = aMenu.CreatePasteItem();
            this.CePaste(item);
            item = aMenu.CreateDeleteItem();
            this.CeDelete(item);
        }


        void CeDelete(PrideRen.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            PrideRen.TorlafenExplNode node = this.SelectedNode;
            // Delete stays disabled for an empty selection or an untagged node.
            if (node == null || node.Tag == null) { anItem.Enabled = false; return; }
            if (node.Tag is TorlafenCore.TorlafenUser || node.Tag is TorlafenCore.TorlafenUserProfile || node.Tag is TorlafenCore.ProfileMenuItem ||
                node.Tag is QuanoLix.TorlafenAppDef || node.Tag is TorlafenCore.ClassRights || node.Tag is TorlafenCore.TorlafenMandate)
                anItem.Enabled = true;
            else if (node.Tag is QuanoLix.TorlafenObjectDef)
            {
                QuanoLix.TorlafenObjectDef aVw = node.Tag as QuanoLix.TorlafenObjectDef;
                // Non-public views and functions can be deleted only in design mode.
                anItem.Enabled = (aVw.Accessibility == QuanoLix.Accessibility.Public || this.IsDesignMode);
            }
            else if (node.Tag is QuanoLix.TorlafenBFunction)
            {
                QuanoLix.TorlafenBFunction aBF = node.Tag as QuanoLix.TorlafenBFunction;
                anItem.Enabled = aBF.Accessibility == QuanoLix.Accessibility.Public || this.IsDesignMode;
            }
            else anItem.Enabled = false;
        }

        void CeCut(PrideRen.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            PrideRen.TorlafenExplNode node = this.SelectedNode;
            if (node == null) return;
            if (node.Tag is TorlafenCore.TorlafenUserProfile) anItem.Enabled = true;
            if (node.Tag is TorlafenCore.ProfileMenuItem) anItem.Enabled = true;
        }

        void CeCopy(PrideRen.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            PrideRen.TorlafenExplNode node = this.SelectedNode;
            if (node == null) return;
            if (node.Tag is TorlafenCore.TorlafenUserProfile) anItem.Enabled = true;
            if (node.Tag is TorlafenCore.ProfileMenuItem) anItem.Enabled = true;
        }

        void CePaste(PrideRen.WebDesignerMenuItem anItem)
        {
            anItem.Enabled = false;
            // Paste is enabled for any node once the clipboard holds text; the type checks below
            // cannot switch it off again.
            if (string.IsNullOrWhiteSpace(this.ModelSource.ExpandManager.Clipboard)) return;
            anItem.Enabled = true;
            PrideRen.TorlafenExplNode node = this.SelectedNode;
            if (node == null) return;
            if (node.Tag is TorlafenCore.TorlafenUserProfile) anItem.Enabled = true;
            if (node == this.profileRoot) anItem.Enabled = true;
            if (node.Tag is TorlafenCore.ProfileMenuItem) anItem.Enabled = true;
        }

        public override string GetCommandPrompt(string aCmd)
        {
            // There is no prompt without a tagged selection, and only the read and merge commands
            // ask for confirmation.
            if (this.SelectedNode == null || this.SelectedNode.Tag == null) return "";
            String s = "";
            if (aCmd == "CmReadFromFile") s = TorlafenCore.Tr.Translate("Would you like to replace business functions with the business functions from the file?");
            else if (aCmd == "CmMergeFromFile") s = TorlafenCore.Tr.Translate("Would you like to merge existing business functions with the business functions from file?");
            return s;
        }

        /// <summary>
        /// Shows a node in the admin property grid
        /// </summary>
        public override void SetPropertyGridObject(PrideRen.TorlafenExplNode aNode)
        {
            this.state.GridChanged = true;
            if (aNode == null || this.grid == null) return;

            this.grid.SelectedObject = null;

            if (aNode.Tag is TorlafenScriptCodeHandler)
            {
                TorlafenScriptExecutorDescriptor descr = new TorlafenScriptExecutorDescriptor(this.grid, (TorlafenScriptCodeHandler)aNode.Tag);
                this.grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is TorlafenCore.TorlafenUserProfile)
            {
                // Profile properties are only shown for profile nodes directly under the profile
                // root.
                if (!(aNode.Parent == this.profileRoot)) return;
                TorlafenUserProfileDescriptor userProfDescr = new TorlafenUserProfileDescriptor(this.grid, (TorlafenCore.TorlafenUserProfile)aNode.Tag);
                this.grid.SelectedObject = userProfDescr;
                userProfDescr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is TorlafenCore.ProfileMenuItem)
            {
                PrideRen.TorlafenExplNode profileNode = GetProfileNode(aNode);
                // GetProfileNode can return null if the item is not under a profile, in which case
                // this cast would fail on a null node.
                TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)profileNode.Tag;
                TorlafenCore.ProfileMenuItem menuItem = (TorlafenCore.ProfileMenuItem)aNode.Tag;
                ProfileMenuItemDescriptor menuItemDescr = new ProfileMenuItemDescriptor(this.grid, menuItem, profile);
                this.grid.SelectedObject = menuItemDescr;
                menuItemDescr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is TorlafenCore.TorlafenMandate)
            {
                TorlafenMandateDescriptor mandateDescr = new TorlafenMandateDescriptor(this.grid, (TorlafenCore.TorlafenMandate)aNode.Tag);
                this.grid.SelectedObject = mandateDescr;
                mandateDescr.OnMemberChangeEvent += this.OnNodeChanged;
            }
            else if (aNode.Tag is QuanoLix.TorlafenBFunction)
            {
                QuanoLix.TorlafenBFunction fun = (QuanoLix.TorlafenBFunction)aNode.Tag;
                // SetTag records a snapshot before editing; OnNodeChanged later compares against
                // it with CompareTag to detect changes to the function's items.
                fun.SetTag();
                TorlafenBFunctionDescriptor funDescr = new TorlafenBFunctionDescriptor(this.grid, fun);
                this.grid.SelectedObject = funDescr;
                funDescr.OnMemberChangeEvent += this.OnNodeChanged;
                funDescr.OnMethodChangeEvent += this.OnNodeChanged;
            }

            // This is a separate if, not an else, so a view tag replaces whatever the grid was
            // showing.
            if (aNode.Tag is QuanoLix.TorlafenViewDef)
            {
                QuanoLix.TorlafenViewDef view = (QuanoLix.TorlafenViewDef)aNode.Tag; 
                view.SetTag();
                TorlafenViewSimpleDescriptor viewDescr = new TorlafenViewSimpleDescriptor(this.grid, view);
                this.grid.SelectedObject = viewDescr;
            }
        }

        public void OnNodeChanged(object sender, PrideRen.TorlafenDEventArgs e)
        {
            this.state.Clear();
            this.state.GridChanged = true;

            PrideRen.TorlafenExplNode aNode = this.SelectedNode;
            this.state.Node = aNode;
            if (aNode == null || aNode.Tag == null) return;

            if (aNode.Tag is QuanoLix.IDefAttributes)
            {
                QuanoLix.IDefAttributes aAttr = (QuanoLix.IDefAttributes)aNode.Tag;
                // When the node text no longer matches the object name, the object is renamed to
                // the node text.
                if (!aAttr.Name.Equals(aNode.Text)) this.RenameObject(aAttr, aNode.Text);
            }

            if (aNode.Tag is TorlafenCore.TorlafenUserProfile)
            {
                TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)aNode.Tag;
                // The user activity type is recomputed from the profile on every edit, so it
                // always reflects the profile's current content.
                profile.UserActivityType = TorlafenCore.TorlafenRunTimeEnv.ModelSource.UserActivityTracking.GetMaxType(profile);
                profile.Changed = true;
                ms.ExpandManager.Changed = true;
                this.BuildProfileNode(aNode);
            }
            else if (aNode.Tag is TorlafenCore.ProfileMenuItem)
            {
                TorlafenCore.ProfileMenuItem menuItem = (TorlafenCore.ProfileMenuItem)aNode.Tag;
                aNode.Text = menuItem.Caption;
                PrideRen.TorlafenExplNode profileNode = this.GetProfileNode(aNode);
                if (profileNode != null && profileNode.Tag is TorlafenCore.TorlafenUserProfile)
                {
                    TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)profileNode.Tag;
                    profile.UserActivityType = TorlafenCore.TorlafenRunTimeEnv.ModelSource.UserActivityTracking.GetMaxType(profile);
                    profile.Changed = true;
                    this.SetChanges(null);
                }

                // Sub-nodes are rebuilt only when the Children property changed, because caption
                // edits already updated the node text above.
                if (e.Property.Name == "Children")
                {
                    this.BuildMenuItemNode(aNode);
                }
            }
            else if (aNode.Tag is TorlafenCore.TorlafenMandate)
            {
                TorlafenCore.TorlafenMandate mandate = (TorlafenCore.TorlafenMandate)aNode.Tag;
                mandate.Changed = true;
                aNode.Text = mandate.Name;
                this.SetChanges(null);
            }
            else if (aNode.Tag is QuanoLix.TorlafenBFunction)
            {
                String oldName = aNode.Text;
                QuanoLix.TorlafenBFunction fun = (QuanoLix.TorlafenBFunction)aNode.Tag;
                this.SetChanges(fun);
                // If the snapshot no longer matches, the whole business function tree is resorted
                // and rebuilt; otherwise only this function's item nodes are refreshed.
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

                this.state.TreeChanged = true;

                            if (fun.Accessibility == QuanoLix.Accessibility.Private)
                            {
                                aNode.Picture = "BusinessFunction_private";
                            }
                            else if (fun.Accessibility == QuanoLix.Accessibility.Protected)
                            {
                                aNode.Picture = "BusinessFunction_protected";
                            }
                            else if (fun.Accessibility == QuanoLix.Accessibility.Public)
                            {
                                aNode.Picture = "BusinessFunction_public";
                            }
            }
        }

        void CmDelete(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
            try
            {
                PrideRen.TorlafenExplNode node = this.SelectedNode;
                // Mandates, profiles and business functions use a two-pass confirmation. When
                // ev.Result is blank, only ev.Message is filled in and nothing is removed; the
                // removal runs when the same command arrives again with a non-blank Result.
                if (node.Tag is TorlafenCore.TorlafenMandate)
                {
                    TorlafenCore.TorlafenMandate mandate = (TorlafenCore.TorlafenMandate)node.Tag;
                    if (!String.IsNullOrWhiteSpace(ev.Result))
                    {
                        this.ModelSource.UserManager.RemoveMandate(mandate);
                        this.ModelSource.ExpandManager.Changed = true;
                        node.Remove();
                        this.SelectNode(this.mandateRoot);
                    }
                    else
                    {
                        ev.Message = String.Format(TorlafenCore.Tr.Translate("Are you sure that you want to delete the mandate {0}?"), mandate.Name);
                    }
                }
                else if (node.Tag is TorlafenCore.TorlafenUserProfile)
                {
                    TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)node.Tag;
                    if (!String.IsNullOrWhiteSpace(ev.Result))
                    {
                        this.ModelSource.UserManager.RemoveProfile(profile);
                        this.ModelSource.ExpandManager.Changed = true;
                        node.Remove();
                        this.SelectNode(this.profileRoot);
                    }
                    else
                    {
                        ev.Message = String.Format(TorlafenCore.Tr.Translate("Are you sure that you want to delete the user profile '{0}'?"), profile.Name);
                    }

                }
                else if (node.Tag is TorlafenCore.ProfileMenuItem)
                {
                    // Menu items are removed straight away, with no confirmation pass.
                    this.DeleteProfileMenuItem();
                }
                else if (node.Tag is QuanoLix.TorlafenBFunction)
                {
                    PrideRen.TorlafenExplNode parentNode = node.Parent as PrideRen.TorlafenExplNode;
                    QuanoLix.TorlafenBFunction fun = (QuanoLix.TorlafenBFunction)node.Tag;
                    if (!String.IsNullOrWhiteSpace(ev.Result))
                    {
                        // The function is removed both from the BusinessFunctions list and from
                        // the view manager's object registry, so it disappears from the tree and
                        // from lookups alike.
                        vm.BusinessFunctions.RemoveObject(fun);
                        vm.RemoveObject(fun);
                        this.SetChanges(null);
                        node.Remove();
                        this.SelectNode(parentNode);
                    }
                    else
                    {
                        ev.Message = String.Format(TorlafenCore.Tr.Translate("Would you like to irrevocably delete the business function {0}?"), fun.Name);
                    }
                }
                else if (node.Tag is QuanoLix.TorlafenObjectDef)
                {
                    // This branch handles a view, application, explorer or object view node under
                    // a function. It clears all of the function's items, not only the selected
                    // one, and then rebuilds the item nodes.
                    PrideRen.TorlafenExplNode parNode = node.Parent as PrideRen.TorlafenExplNode;
                    QuanoLix.TorlafenBFunction fun = parNode.Tag as QuanoLix.TorlafenBFunction;
                    fun.Items.Clear();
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

        void CmCut(PrideRen.PresentationEvent ev)
        {
            this.CmCopy(ev);
            // Cut is copy followed by delete on the same event. For profiles, mandates and
            // functions, CmDelete only asks for confirmation when ev.Result is blank, so the copy
            // is made on both passes and the delete only happens on the confirmed pass.
            this.CmDelete(ev);
        }

        void CmCopy(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                if (aNode == null || aNode.Tag == null) return;
                if (aNode.Tag is TorlafenCore.TorlafenUserProfile)
                {
                    TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)aNode.Tag;
                    // This local also shadows the ms field, so this.ModelSource is used for the
                    // clipboard below.
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
  
                    QuanoLix.TorlafenXmlWriter writer = new QuanoLix.TorlafenXmlWriter(ms, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    profile.WriteContentXml(writer);
                    writer.WriteEndDocument();
                    writer.Flush();
                    // The stream is rewound before reading; otherwise ReadToEnd would start at the
                    // end and return an empty string.
                    ms.Position = 0;

                    System.IO.StreamReader reader = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8);
                    String s = reader.ReadToEnd();
                    // Closing the writer here also closes the memory stream, which is why the
                    // content has already been read out with ReadToEnd.
                    writer.Close();
                    this.ModelSource.ExpandManager.Clipboard = s;
                }
                else if (aNode.Tag is TorlafenCore.ProfileMenuItem)
                {
                    TorlafenCore.ProfileMenuItem mi = (TorlafenCore.ProfileMenuItem)aNode.Tag;
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
                    QuanoLix.TorlafenXmlWriter writer = new QuanoLix.TorlafenXmlWriter(ms, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    mi.WriteXml(writer);
                    writer.WriteEndDocument();
                    writer.Flush();
                    ms.Position = 0;

                    System.IO.StreamReader reader = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8);
                    String s = reader.ReadToEnd();
                    writer.Close();
                    this.ModelSource.ExpandManager.Clipboard = s;
                }else if (aNode.Tag is QuanoLix.ITorlafenXmlSerializable) // BusinessFunctions, Views
                {
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(1024);
                    QuanoLix.TorlafenXmlWriter writer = new QuanoLix.TorlafenXmlWriter(ms, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    ((QuanoLix.ITorlafenXmlSerializable)aNode.Tag).WriteXml(writer);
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

        void CmPaste(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            PrideRen.TorlafenExplNode aNode = this.SelectedNode;
            if (aNode == null) return;
            // The clipboard holds a serialized XML string, written by CmCopy, and it is shared
            // through the ExpandManager rather than stored in this designer.
            String s = this.ms.ExpandManager.Clipboard;
            if (String.IsNullOrWhiteSpace(s))
            {
                  this.state.InfoMessage = TorlafenCore.Tr.Translate("Clipboard is empty"); 
                  return;
            }

            // The name shadows the ms field inside this method, so the ExpandManager clipboard has
            // to be read through this.ms before this point.
            System.IO.MemoryStream ms = null;
            try
            {
                ms = new System.IO.MemoryStream(1024);
                System.IO.StreamWriter writer = new System.IO.StreamWriter(ms, System.Text.Encoding.UTF8);
                writer.Write(s);
                writer.Flush();
                ms.Position = 0;

                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(ms);
                // Setting the resolver to null stops clipboard XML from loading external DTDs or
                // entities during the read.
                reader.XmlResolver = null;
                if (aNode == this.profileRoot)
                {
                    this.PasteInProfileRoot(ev, reader, aNode);
                }
                else if (aNode.Tag is TorlafenCore.TorlafenUserProfile)
                {
                    this.PasteInUserProfile(ev, reader, aNode);
                    // After this return the finally block still runs, so the memory stream is
                    // closed on every path.
                    return;
                }
                else if (aNode.Tag is TorlafenCore.ProfileMenuItem)
                {
                    this.PasteInMenuItem(ev, reader, aNode);
                    return;
                }

                // The profile branches above return before this point, but a paste into the
                // profile root falls through to here. That is harmless, because the profile root
                // never equals bfRoot and its Tag is a string.
                if (aNode == this.bfRoot)
                {
                    this.PasteInBusinessFunctionRoot(ev, reader, aNode);
                }
                // This check is not chained to the one above on purpose. After a paste into the
                // business function root it still runs, but that root's Tag is a string, so it
                // only matches a function node.
                if (aNode.Tag is QuanoLix.TorlafenBFunction)
                {
                    this.PasteInBusinessFunction(ev, reader, aNode);
                    return;
                }

            }
            catch (Exception e)
            {

                if (!(e is QuanoLix.TorlafenSolutionException)) { e = new QuanoLix.TorlafenSolutionException(e); }
                this.state.SetError(e);
            }
            finally
            {
                if (ms != null) ms.Close();
            }
        }

        void CmCreateProfile(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                // Unique names are derived from the "NewProfile" base, so repeated creation does
                // not collide.
                String name = this.ModelSource.UserManager.GetProfileUniqueName("NewProfile");
                TorlafenCore.TorlafenUserProfile profile = this.ModelSource.UserManager.CreateProfile(name);
                ms.ExpandManager.Changed = true;

                PrideRen.TorlafenExplNode node = this.CreateProfileNode(profile);
                node.Tag = profile;
                this.BuildProfileNode(node);
                this.PrepareTreeUpdate(this.profileRoot, profile);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }


        void CmCreateMandate(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                // Mandate names are not made unique, so several mandates can share this name.
                String name = "New Mandate";
                TorlafenCore.TorlafenMandate mandate = this.ModelSource.UserManager.CreateMandate(name);
                ms.ExpandManager.Changed = true;
                PrideRen.TorlafenExplNode node = this.CreateMandateNode(mandate);
                this.PrepareTreeUpdate(this.mandateRoot, mandate);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }

        void CmCreateMenuItem(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                PrideRen.TorlafenExplNode profileNode = GetProfileNode(aNode);
                if (profileNode == null) return;
                TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)profileNode.Tag;
                // When a profile is selected the item is added at the top level; otherwise the
                // selected node must be a menu item and gets a button sub-item.
                if (aNode.Tag is TorlafenCore.TorlafenUserProfile)
                {
                    TorlafenCore.ProfileMenuItem newItem = profile.AddMenuItem("New Menu Item");
                    PrideRen.TorlafenExplNode node = aNode.CreateNode(newItem.Caption) as PrideRen.TorlafenExplNode;
                    node.Tag = newItem;
                    node.HasMenu = true;
                    this.SetMenuItemNodeImage(node, newItem);
                    this.PrepareTreeUpdate(aNode, newItem);
                }
                else
                {
                    TorlafenCore.ProfileMenuItem mi = (TorlafenCore.ProfileMenuItem)aNode.Tag;
                    TorlafenCore.ProfileMenuItem newItem = mi.CreateSubItem("New Menu Item", TorlafenCore.ProfileMenuItem.Types.Button);
                    PrideRen.TorlafenExplNode node = aNode.CreateNode(newItem.Caption) as PrideRen.TorlafenExplNode;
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

        void CmAddBusinessFunction(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ms.ViewManager;
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                QuanoLix.TorlafenStrArray aFunNames = this.ModelSource.Context.GetStrArrayValue(this.tmpInstance, "StringArray");
                // Empty selector results end the command without marking anything as changed.
                if (aFunNames.Count == 0) return;
                TorlafenCore.TorlafenUserProfile profile = null;

                if (aNode.Tag is TorlafenCore.TorlafenUserProfile)
                {
                    profile = (TorlafenCore.TorlafenUserProfile)aNode.Tag;
                    for (int i = 0; i < aFunNames.Count; i++)
                    {
                        QuanoLix.TorlafenBFunction fun = vm.BusinessFunctions.FindByName(aFunNames[i]);
                        // Names that no longer resolve to a business function are skipped
                        // silently.
                        if (fun == null) continue;
                        TorlafenCore.ProfileMenuItem newItem = profile.AddMenuItem();
                        newItem.Target = fun.Name;
                        newItem.Caption = fun.Caption;
                        PrideRen.TorlafenExplNode node = aNode.CreateNode(fun.Caption) as PrideRen.TorlafenExplNode;
                        node.Tag = newItem;
                        node.HasMenu = true;
                        this.SetMenuItemNodeImage(node, newItem);
                        this.PrepareTreeUpdate(aNode, newItem);
                    }
                }
                else
                {

                    PrideRen.TorlafenExplNode profileNode = this.GetProfileNode(aNode);
                    if (profileNode == null) return;
                    profile = (TorlafenCore.TorlafenUserProfile)profileNode.Tag;
                    TorlafenCore.ProfileMenuItem menuItem = (TorlafenCore.ProfileMenuItem)aNode.Tag;
                    for (int i = 0; i < aFunNames.Count; i++)
                    {
                        QuanoLix.TorlafenBFunction fun = vm.BusinessFunctions.FindByName(aFunNames[i]);
                        if (fun == null) continue;
                        TorlafenCore.ProfileMenuItem newMI = menuItem.CreateSubItem(TorlafenCore.ProfileMenuItem.Types.Button);
                        newMI.Target = fun.Name;
                        newMI.Caption = fun.Caption;
                        PrideRen.TorlafenExplNode node = aNode.CreateNode(fun.Caption) as PrideRen.TorlafenExplNode;
                        node.Tag = newMI;
                        node.HasMenu = true;
                        this.SetMenuItemNodeImage(node, newMI);
                        this.PrepareTreeUpdate(profileNode, newMI);
                    }

                    // The parent may have been a leaf before, so its icon is updated to show it
                    // now has children.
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

        void DeleteProfileMenuItem()
        {
            PrideRen.TorlafenExplNode aNode = this.SelectedNode;
            PrideRen.TorlafenExplNode profileNode = this.GetProfileNode(aNode);
            if (profileNode == null) return;
            TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)profileNode.Tag;
            TorlafenCore.ProfileMenuItem menuItem = (TorlafenCore.ProfileMenuItem)aNode.Tag;
            // The parent is either the profile node itself, for a top-level item, or a menu item
            // node; the item is removed from whichever collection owns it.
            PrideRen.TorlafenExplNode parNode = aNode.Parent as PrideRen.TorlafenExplNode;
            if (parNode.Tag is TorlafenCore.TorlafenUserProfile)
                profile.MenuItems.Remove(menuItem);
            else
            {
                TorlafenCore.ProfileMenuItem parMenuItem = (TorlafenCore.ProfileMenuItem)parNode.Tag;
                parMenuItem.Items.Remove(menuItem);
                // The parent's icon is recomputed because removing its last child turns it from a
                // menu into a button.
                this.SetMenuItemNodeImage(parNode, (TorlafenCore.ProfileMenuItem)parNode.Tag);
            }
            profile.Changed = true;
            this.ModelSource.ExpandManager.Changed = true;
            aNode.Remove();
            this.PrepareTreeUpdate(parNode, parNode.Tag);
        }

        void PasteInProfileRoot(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.TorlafenExplNode aNode)
        {
            TorlafenCore.TorlafenUserProfile profile = null;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "TorlafenUserProfile")
                        {
                            profile = new TorlafenCore.TorlafenUserProfile();
                            profile.ReadContentXml(xmlReader);
                        }

                        break;
                }
            }
            // Only the last TorlafenUserProfile element in the clipboard is kept. If there is
            // none, the paste fails with the shared clipboard message.
            if (profile == null) throw new QuanoLix.TorlafenSolutionException(this.pasteErrorMsg);
            // A pasted profile always gets a fresh unique name, so it never clashes with the
            // profile it was copied from.
            profile.Name = this.ms.UserManager.GetProfileUniqueName("New Profile");
            ms.UserManager.Profiles.Add(profile);
            profile.Changed = true;
            this.ms.ExpandManager.Changed = true;
            PrideRen.TorlafenExplNode node = this.CreateProfileNode(profile);
            node.Tag = profile;
            this.BuildProfileNode(node);
            this.PrepareTreeUpdate(aNode, profile);
        }

        void PasteInUserProfile(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.TorlafenExplNode aNode)
        {
            TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)aNode.Tag;
            PrideRen.TorlafenExplNode parNode = aNode.Parent as PrideRen.TorlafenExplNode;
            // The target profile keeps its own name when its content is overwritten by a pasted
            // profile.
            String s = profile.Name;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        // The first element that matches wins: a whole profile replaces the
                        // content, while a single menu item is appended as a top-level item.
                        if (xmlReader.Name == "TorlafenUserProfile")
                        {
                            profile.ReadContentXml(xmlReader);
                            profile.Name = s;
                            profile.Changed = true;
                            ms.ExpandManager.Changed = true;
                            this.BuildProfileNode(aNode);
                            this.PrepareTreeUpdate(parNode, profile);
                            return;
                        }
                        else if (xmlReader.Name == "MenuItem")
                        {
                            TorlafenCore.ProfileMenuItem menuItem = new TorlafenCore.ProfileMenuItem();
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
            throw new QuanoLix.TorlafenSolutionException(this.pasteErrorMsg);
        }

        void PasteInMenuItem(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.TorlafenExplNode aNode)
        {
            if (!(aNode.Tag is TorlafenCore.ProfileMenuItem)) return;
            // Menu items can only be pasted onto top-level items, and a pasted item must have no
            // children. This keeps profile menus to two levels.
            if (!(aNode.Parent.Tag is TorlafenCore.TorlafenUserProfile)) throw new QuanoLix.TorlafenSolutionException(TorlafenCore.Tr.Translate("The menu defined for the user profile may only contain 2 levels."));
            TorlafenCore.TorlafenUserProfile profile = (TorlafenCore.TorlafenUserProfile)aNode.Parent.Tag;
            String s = profile.Name;
            TorlafenCore.ProfileMenuItem parentMenuItem = (TorlafenCore.ProfileMenuItem)aNode.Tag;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "MenuItem")
                        {
                            TorlafenCore.ProfileMenuItem menuItem = new TorlafenCore.ProfileMenuItem();
                            menuItem.ReadXml(xmlReader);
                            if (menuItem.Items.Count != 0) throw new QuanoLix.TorlafenSolutionException(TorlafenCore.Tr.Translate("The menu defined for the user profile may only contain 2 levels."));
                            parentMenuItem.Items.Add(menuItem);
                            profile.Changed = true;
                            this.ms.ExpandManager.Changed = true;
                            String caption = menuItem.Caption;
                            PrideRen.TorlafenExplNode node = aNode.CreateNode(caption) as PrideRen.TorlafenExplNode;
                            node.Tag = menuItem;
                            node.HasMenu = true;
                            this.SetMenuItemNodeImage(node, menuItem);
                            this.PrepareTreeUpdate(aNode, menuItem);
                            return;
                        }

                        break;
                }
            }
            throw new QuanoLix.TorlafenSolutionException(this.pasteErrorMsg);
        }
     void PasteInBusinessFunctionRoot(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.TorlafenExplNode aNode)
        {
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "TorlafenBFunction")
                        {
                            QuanoLix.TorlafenBFunction fun = new QuanoLix.TorlafenBFunction();
                            fun.ReadXml(xmlReader);
                            // A pasted function is marked as newly created and renamed to a unique
                            // name, so pasting a copy of an existing function adds a new one
                            // instead of overwriting it.
                            fun.TechInfo.ChangeTechInfoAsCreated();
                            fun.Name = vm.GetBusinessFunctionUniqueName(fun.Name);
                            vm.BusinessFunctions.Add(fun);
                            // The list is sorted after each insertion, and the tree is rebuilt
                            // from it, so node order follows that sort.
                            vm.BusinessFunctions.Sort();
                            this.SetChanges(fun);
                           this.RescanBusinessFunctions();
                            this.PrepareTreeUpdate(this.bfRoot, fun);
                            return;
                        }
                        break;
                }
            }
            throw new QuanoLix.TorlafenSolutionException(this.pasteErrorMsg);
        }


        void PasteInBusinessFunction(PrideRen.PresentationEvent ev, System.Xml.XmlReader xmlReader, PrideRen.TorlafenExplNode aNode)
        {
            QuanoLix.TorlafenBFunction oldFun = (QuanoLix.TorlafenBFunction)aNode.Tag;
            PrideRen.TorlafenExplNode parentNode = aNode.Parent as PrideRen.TorlafenExplNode;
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
            String funName = oldFun.Name;

            while (xmlReader.Read())
            {
                switch (xmlReader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if (xmlReader.Name == "TorlafenBFunction")
                        {
                            // Pasting onto a function takes two round trips. With no Result yet,
                            // only the confirmation message is set and nothing changes; the
                            // replacement happens when the event comes back with a non-blank
                            // Result.
                            if (String.IsNullOrWhiteSpace(ev.Result))
                            {
                                // Warning !
                                ev.Message = TorlafenCore.Tr.Translate("Would you like to replace the business function definition?");
                                return;
                            }
                            QuanoLix.TorlafenBFunction fun = new QuanoLix.TorlafenBFunction();
                            fun.ReadXml(xmlReader);
                            // The pasted definition keeps the name, reference and tech info of the
                            // function it replaces, so links to the existing function keep
                            // resolving and only the content changes.
                            fun.Name = funName;
                            fun.Reference = oldFun.Reference;
                            fun.TechInfo = oldFun.TechInfo;
                            fun.TechInfo.ChangeTechInfo();

                            int i = vm.BusinessFunctions.IndexOfObject(oldFun);
                            vm.BusinessFunctions.Insert(i, fun);
                            // Insert-then-remove swaps the function in place so its position in
                            // the list stays the same; after inserting at i the old function has
                            // moved to i + 1, which is why that index is removed. If IndexOfObject
                            // found nothing, the new function would be inserted without a
                            // replacement happening.
                            vm.BusinessFunctions.RemoveAt(i + 1);
                            aNode.Tag = fun;
                            this.SetChanges(fun);
                            this.RescanBusinessFunctions();
                            this.PrepareTreeUpdate(this.bfRoot, fun);
                            return;
                        }
                        break;
                }
            }
            throw new QuanoLix.TorlafenSolutionException(this.pasteErrorMsg);
        }

        void CmNewFunction(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
                PrideRen.TorlafenExplNode aSelected = this.SelectedNode;
                QuanoLix.TorlafenBFunction fun = new QuanoLix.TorlafenBFunction();
                // "BF_" is the base passed to the unique-name generator for new functions.
                fun.Name = vm.GetBusinessFunctionUniqueName("BF_");
                vm.BusinessFunctions.Add(fun);
                vm.BusinessFunctions.Sort();
                // The group is set after the sort, so a function created in a group is sorted as
                // ungrouped until the next sort.
                if (aSelected.Tag is String && ((String)aSelected.Tag).Equals("BFGroup")) fun.Group = aSelected.Text;
                PrideRen.TorlafenExplNode node = aSelected.CreateNode(fun.Name) as PrideRen.TorlafenExplNode;
                node.Tag = fun;
                node.HasMenu = true;
                node.Picture = "BusinessFunction";
                if (fun.Accessibility == QuanoLix.Accessibility.Private)
                {
                    node.Picture = "BusinessFunction_private";
                }
                else if (fun.Accessibility == QuanoLix.Accessibility.Protected)
                {
                    node.Picture = "BusinessFunction_protected";
                }
                else if (fun.Accessibility == QuanoLix.Accessibility.Public)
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

        void CmNewCustomExplorer(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
                PrideRen.TorlafenExplNode aSelected = this.SelectedNode;
                QuanoLix.TorlafenBFunction fun = new QuanoLix.TorlafenBFunction();
                // Custom explorers are created public, visible and of custom type, which places
                // them under the custom root when the tree is rescanned.
                fun.Accessibility =QuanoLix.Accessibility.Public;
                fun.UsageType = QuanoLix.FunctionUsageType.Explorer;
                fun.Visibility = QuanoLix.Visibility.Visible;
                fun.FunctionType = QuanoLix.BusinessFunctionType.Custom;
                fun.Name = vm.GetBusinessFunctionUniqueName("BF_");
                vm.BusinessFunctions.Add(fun);
                vm.BusinessFunctions.Sort();
                if (aSelected.Tag is String && ((String)aSelected.Tag).Equals("CBFGroup")) fun.Group = aSelected.Text;
                PrideRen.TorlafenExplNode node = aSelected.CreateNode(fun.Name) as PrideRen.TorlafenExplNode;
                node.Tag = fun;
                node.HasMenu = true;
                node.Picture = "BusinessFunction";
                if (fun.Accessibility == QuanoLix.Accessibility.Private)
                {
                    node.Picture = "BusinessFunction_private";
                }
                else if (fun.Accessibility == QuanoLix.Accessibility.Protected)
                {
                    node.Picture = "BusinessFunction_protected";
                }
                else if (fun.Accessibility == QuanoLix.Accessibility.Public)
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

        void CmAddViews(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                QuanoLix.TorlafenBFunction aFun = (QuanoLix.TorlafenBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");

                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.TorlafenViewDef viewDef = vm.Views.FindByName(viewName);
                if (viewDef == null) return;
                // Items are stored as "Type:Name" strings, for example "GraphicView:Orders", which
                // ParseViewLink splits again when nodes are built.
                aFun.Items.Add("GraphicView:" + viewDef.Name);
                this.SetChanges(aFun);
                this.CreateBFItemsNodes(aNode);
                // After the rebuild, the first item node is passed as the update hint; this
                // assumes the function has at least one item, which the Add just above ensures.
                this.PrepareTreeUpdate(aNode, aNode.Nodes[0].Tag);
            }
            catch (Exception e)
            {
                this.state.SetError(e);
            }
        }


        void CmAddApplications(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                QuanoLix.TorlafenBFunction aFun = (QuanoLix.TorlafenBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.TorlafenAppDef appDef = vm.Applications.FindByName(viewName);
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

        void CmAddExplorers(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                QuanoLix.TorlafenBFunction aFun = (QuanoLix.TorlafenBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.TorlafenExplorerDef expDef = vm.Explorers.FindByName(viewName);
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

        void CmAddObjectView(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                QuanoLix.TorlafenBFunction aFun = (QuanoLix.TorlafenBFunction)aNode.Tag;
                String viewName = this.ModelSource.Context.GetStrValue(this.tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(viewName)) return;
                QuanoLix.TorlafenObjectViewDef ovDef = vm.ObjectViews.FindByName(viewName);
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


        void CmRemoveView(PrideRen.PresentationEvent ev)
        {
            if (this.SelectedNode == null) return;
            PrideRen.TorlafenExplNode aParNode = this.SelectedNode.Parent as PrideRen.TorlafenExplNode;
            TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
            QuanoLix.TorlafenBFunction aFun = (QuanoLix.TorlafenBFunction)this.SelectedNode.Parent.Tag;
            // The node text is the full "Type:Name" item string, because item nodes are created
            // from that string, so it matches the stored entry.
            aFun.Items.Remove(this.SelectedNode.Text);
            aParNode.Nodes.Remove(this.SelectedNode);
            this.SetChanges(aFun);
            this.PrepareTreeUpdate(aParNode, aFun);
        }

        void CmSaveAs(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            QuanoLix.TorlafenXmlWriter writer = null;
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ms.ViewManager;

                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                DateTime d = DateTime.Today;
                // The file name is the node text plus the day, month and year, for example
                // "Group1_05_03_2024.xml". Saving the same node twice on one day reuses that path.
                String sDat = d.Day.ToString("D2") + "_" + d.Month.ToString("D2") + "_" + d.Year.ToString();
                String sName = aNode.Text + "_" + sDat + ".xml";
                sName = System.IO.Path.Combine(TorlafenCore.TorlafenRunTimeEnv.TmpPhysicalPath, sName);
                // The path is registered as a temporary file and returned in ev.Result so the
                // caller can hand it to the client.
                this.TmpFiles.Add(sName);
                ev.Result = sName;
                if (aNode == this.bfRoot || aNode== this.customBFRoot)
                {
                    writer = new QuanoLix.TorlafenXmlWriter(sName, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    // Every export is wrapped in the same root element as the files that read and
                    // merge accept.
                    writer.WriteStartElement("BriritorViewModel");
                    for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                    {
                        QuanoLix.TorlafenBFunction fun = vm.BusinessFunctions[i];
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
                    writer = new QuanoLix.TorlafenXmlWriter(sName, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("BriritorViewModel");
                    for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                    {
                        QuanoLix.TorlafenBFunction fun = vm.BusinessFunctions[i];
                        // For a group node, every function whose group matches is written, whether
                        // standard or custom. A standard group and a custom group with the same
                        // name would therefore export together.
                        if (fun.Group.Equals(aNode.Text)) fun.WriteXml(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }
                else if (aNode.Tag is QuanoLix.TorlafenBFunction)
                {
                    writer = new QuanoLix.TorlafenXmlWriter(sName, System.Text.Encoding.UTF8);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("BriritorViewModel");
                    ((QuanoLix.TorlafenBFunction)aNode.Tag).WriteXml(writer);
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

        public void CmReadFromFile(PrideRen.PresentationEvent ev, System.IO.Stream aStream)
        {
            this.state.Clear();
            try
            {
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                TorlafenCore.TorlafenViewManager vm = this.ms.ViewManager;
                System.IO.StreamReader reader = new System.IO.StreamReader(aStream, System.Text.Encoding.UTF8);
                System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(reader);
                xmlReader.XmlResolver = null;
                // Each function is unregistered from the view manager before the list is cleared.
                // Iterating backwards keeps the indices valid if RemoveObject also takes the item
                // out of this list.
                for (int i = vm.BusinessFunctions.Count - 1; i >= 0; i--) vm.RemoveObject(vm.BusinessFunctions[i]);
                vm.BusinessFunctions.Clear();
                // The EmptyBySave flag is reset before the file is read in.
                vm.EmptyBySave = false;
                vm.ReadBusinessModelXml(xmlReader);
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

        public void CmMergeFromFile(PrideRen.PresentationEvent ev, System.IO.Stream aStream)
        {
            this.state.Clear();
            try
            {
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                TorlafenCore.TorlafenViewManager vm = this.ms.ViewManager;
                System.IO.StreamReader reader = new System.IO.StreamReader(aStream, System.Text.Encoding.UTF8);
                System.Xml.XmlTextReader xmlReader = new System.Xml.XmlTextReader(reader);
                xmlReader.XmlResolver = null;
                // The file is read into a separate view manager first and then merged, so existing
                // business functions are kept rather than replaced as in CmReadFromFile.
                TorlafenCore.TorlafenViewManager vmNew = new TorlafenCore.TorlafenViewManager(TorlafenCore.TorlafenRunTimeEnv.ModelSource);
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

        protected override void CmShowObjectUsage(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            if (this.SelectedNode == null) return;
            try
            {
                TorlafenCore.TorlafenViewManager vw = this.ModelSource.ViewManager;
                PrideRen.TorlafenExplNode aNode = this.SelectedNode;
                QuanoLix.IDefAttributes attr = aNode.Tag as QuanoLix.IDefAttributes;
                if (attr != null)
                {
                    List<QuanoLix.IDefAttributes> objDefs = new List<QuanoLix.IDefAttributes>();
                    objDefs.Add(attr);

                    TorlafenCore.TorlafenMMAnalyzer usageAnal = new TorlafenCore.TorlafenMMAnalyzer(this.ms);
                    usageAnal.GetObjectsUsage("", objDefs);
                    if (!TorlafenCore.TorlafenDataSet.IsNullOrEmpty(usageAnal.UsageDataSet)) this.state.ReportDataSet = usageAnal.UsageDataSet;
                    else this.state.InfoMessage = TorlafenCore.Tr.Translate("No usage has been found");
                }
            }
            catch (System.Exception e)
            {
                this.state.SetError(e);
            }
        }

        void CmShowBFReport(PrideRen.PresentationEvent ev)
        {
            this.state.Clear();
            try
            {
                TorlafenCore.TorlafenViewManager vm = this.ModelSource.ViewManager;
                TorlafenCore.TorlafenDataSet ds = this.ModelSource.Context.CreateDataSet();

                ds.AddColumn("Function", QuanoLix.TorlafenValueType.String, true);
                ds.AddColumn("Caption", QuanoLix.TorlafenValueType.String, true);
                ds.AddColumn("UsageType", QuanoLix.TorlafenValueType.String, true);
                ds.Info = new TorlafenCore.TorlafenDataSetInfo();
                ds.Info.CreateColInfo(TorlafenCore.Tr.Translate("Function Name"), ds.GetColIndex("Function"));
                ds.Info.CreateColInfo(TorlafenCore.Tr.Translate("Caption"), ds.GetColIndex("Caption"));
                ds.Info.CreateColInfo(TorlafenCore.Tr.Translate("Usage Type"), ds.GetColIndex("UsageType"));
                for (int i = 0; i < vm.BusinessFunctions.Count; i++)
                {
                    QuanoLix.TorlafenBFunction bf = vm.BusinessFunctions[i];
                    ds.AddEmptyRow();
                    // Rows are added one per function in list order, so row index i matches
                    // function index i.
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
