/*
 * Builds the designer's explorer tree from the definitions held by the view manager. RescanTree
 * replaces the root, creates one translated group node per kind of definition, and then calls a
 * fill method for each group. Most Create methods add a node whose Tag is the definition, set its
 * Picture key and HasMenu, recurse into child parts, and select and expand the node when the
 * definition is the same reference as the passed selection object. Most Rescan methods cast an
 * existing node's Tag back to its definition type, clear the children and rebuild them, so the Tag
 * must be set before a rescan. IsDesignMode and IsDesignLightMode decide which groups appear and
 * which hidden definitions are listed.
 */
using System.Collections;
using QuanoLix;
using AlfaCore;
using ZendeLin.ExpandWeb_Old;
using PrideRen;

namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {
        /// <summary>
        /// Rebuilds the whole tree from scratch by assigning a new rootNode to the explorer, so
        /// nodes from an earlier build are no longer reachable from it. All group nodes are created
        /// first and filled afterwards. The group fields must therefore exist before any fill
        /// method that adds under them runs.
        /// </summary>
        private void RescanTree()
        {
            var v = this.ms.ViewManager;
            this.explorer.rootNode = new AlfaExplNode();
            this.root = this.explorer.rootNode.CreateNode(Tr.Translate("Application Environment")) as AlfaExplNode;
            // The root's Tag is the environment definition, while the group nodes below get fixed
            // string Tags, so group nodes and definition nodes can be told apart by the type of
            // their Tag.
            this.root.Tag = v.GetEnvironmentDef();
            this.root.Picture = GROUP;
            this.root.IsExpanded = true;
            this.root.HasMenu = true;
            // Sort runs on the view manager before any of its lists are read for the tree.
            v.Sort();

            // The Applications group is left out in light mode, so applRoot keeps whatever value
            // it had before.
            if (!IsDesignLightMode)
            {
                this.applRoot = this.root.CreateNode(Tr.Translate("Applications")) as AlfaExplNode;
                this.applRoot.Tag = "Applications";
                this.applRoot.Picture = GROUP;
                this.applRoot.HasMenu = true;
            }

            this.editViewRoot = this.root.CreateNode(Tr.Translate("Editors")) as AlfaExplNode;
            this.editViewRoot.Tag = "Editors";
            this.editViewRoot.Picture = GROUP;
            this.editViewRoot.HasMenu = true;

            this.customEditorRoot = this.root.CreateNode(Tr.Translate("Custom Editors")) as AlfaExplNode;
            this.customEditorRoot.Tag = "CustomEditors";
            this.customEditorRoot.Picture = GROUP;
            this.customEditorRoot.HasMenu = true;

            this.classSettingsRoot = this.root.CreateNode(Tr.Translate("Class Settings")) as AlfaExplNode;
            this.classSettingsRoot.Tag = "ClassSettings";
            this.classSettingsRoot.Picture = GROUP;
            this.classSettingsRoot.HasMenu = true;

            this.viewSchemeRoot = this.root.CreateNode(Tr.Translate("View Schemes")) as AlfaExplNode;
            this.viewSchemeRoot.Tag = "ViewSchemes";
            this.viewSchemeRoot.Picture = GROUP;
            this.viewSchemeRoot.HasMenu = true;

            // Presentation Objects is a design-mode-only group; its fill call further down is
            // guarded by the same check.
            if (IsDesignMode)
            {
                this.presentationRoot = this.root.CreateNode(Tr.Translate("Presentation Objects")) as AlfaExplNode;
                this.presentationRoot.Tag = "PresentationObjects";
                this.presentationRoot.Picture = GROUP;
                this.presentationRoot.HasMenu = true;
            }

            this.objectViewRoot = this.root.CreateNode(Tr.Translate("Object Views")) as AlfaExplNode;
            this.objectViewRoot.Tag = "ObjectViews";
            this.objectViewRoot.Picture = GROUP;
            this.objectViewRoot.HasMenu = true;

            this.objManagerRoot = this.root.CreateNode(Tr.Translate("Solution Managers")) as AlfaExplNode;
            this.objManagerRoot.Tag = "SolutionManagers";
            this.objManagerRoot.Picture = GROUP;
            this.objManagerRoot.HasMenu = true;

            this.wizardRoot = this.root.CreateNode(Tr.Translate("Wizards")) as AlfaExplNode;
            this.wizardRoot.Tag = "Wizards";
            this.wizardRoot.Picture = GROUP;
            this.wizardRoot.HasMenu = true;

            this.styleRoot = this.root.CreateNode(Tr.Translate("GUI Schemes")) as AlfaExplNode;
            this.styleRoot.Tag = "StyleObjects";
            this.styleRoot.Picture = GROUP;
            this.styleRoot.HasMenu = true;

            this.textTemplateRoot = this.root.CreateNode(Tr.Translate("Text Templates")) as AlfaExplNode;
            this.textTemplateRoot.Tag = "TextTemplates";
            this.textTemplateRoot.Picture = GROUP;
            this.textTemplateRoot.HasMenu = true;

            // This Tag contains a space, unlike the other group keys, so any code that matches on
            // it must use that exact text.
            this.monitorRoot = this.root.CreateNode(Tr.Translate("Monitor Templates")) as AlfaExplNode;
            this.monitorRoot.Tag = "Monitor Templates";
            this.monitorRoot.Picture = GROUP;
            this.monitorRoot.HasMenu = true;

            this.selectorRoot = this.root.CreateNode(Tr.Translate("Selectors")) as AlfaExplNode;
            this.selectorRoot.Tag = "Selectors";
            this.selectorRoot.Picture = GROUP;
            this.selectorRoot.HasMenu = true;

            this.visualizationRoot = this.root.CreateNode(Tr.Translate("Visualization Items")) as AlfaExplNode;
            this.visualizationRoot.Tag = "VisualizationItems";
            this.visualizationRoot.Picture = GROUP;
            this.visualizationRoot.HasMenu = true;

            this.widgetRoot = this.root.CreateNode(Tr.Translate("Widgets")) as AlfaExplNode;
            this.widgetRoot.Tag = "Widgets";
            this.widgetRoot.Picture = GROUP;
            this.widgetRoot.HasMenu = true;

            this.conditionRoot = this.root.CreateNode(Tr.Translate("Conditions")) as AlfaExplNode;
            this.conditionRoot.Tag = "Conditions";
            this.conditionRoot.Picture = GROUP;
            this.conditionRoot.HasMenu = true;

            this.xmlObjectRoot = this.root.CreateNode(Tr.Translate("XML Objects")) as AlfaExplNode;
            this.xmlObjectRoot.Tag = "XmlObjects";
            this.xmlObjectRoot.Picture = GROUP;
            this.xmlObjectRoot.HasMenu = true;

            // In design mode each application gets a node, and each of its explorers becomes a
            // child node. Explorer names listed on the application are resolved through
            // GetExplorerDef, and names that resolve to null are dropped rather than shown as
            // empty nodes.
            if (IsDesignMode)
            {
                for (var i = 0; i < v.Applications.Count; i++)
                {
                    var appDef = v.Applications[i];
                    var applicationNode = this.applRoot.CreateNode(appDef.Name) as AlfaExplNode;
                    applicationNode.Tag = appDef;
                    applicationNode.Picture = "Application";
                    applicationNode.HasMenu = true;
                    var explorers = new ArrayList();
                        
                    for (var j = 0; j < appDef.Explorers.Count; j++)
                    {
                        var explDef = v.GetExplorerDef(appDef.Explorers[j]);
                        if (explDef != null)
                        {
                            explorers.Add(explDef);
                        }
                    }

                    // ArrayList.Sort uses the default comparer, so TorlafenExplorerDef must
                    // implement IComparable, or the sort throws InvalidOperationException.
                    explorers.Sort();
                    // After the sort, explorers are added in sorted order, not in the order the
                    // application lists them.
                    for (var j = 0; j < explorers.Count; j++)
                    {
                        var explDef = (AlfaExplorerDef)explorers[j];
                        var expName = explDef.Name;
                        var exploreNode = applicationNode.CreateNode(expName) as AlfaExplNode;
                        exploreNode.Picture = "Explorer";
                        exploreNode.HasMenu = true;
                        if (explDef != null)
                        {
                            exploreNode.Tag = explDef;
                            // Sorts the explorer's node definitions in place on the definition
                            // itself, so the new order also holds for any later reader of that
                            // list.
                            explDef.Nodes.Sort();
                            for (var k = 0; k < explDef.Nodes.Count; k++)
                            {
                                var nodeDef = explDef.Nodes[k];
                                this.CreateExplorerClassNode(exploreNode, nodeDef);
                            }
                        }
                    }
                        
                }
                    
            }

            // The fill calls run in this order after every group exists. Groups that get a null
            // selection have nothing selected or auto-expanded. Editors and Custom Editors are
            // collapsed right after they are filled, so they start closed even if their rescan
            // expanded them.
            this.root.IsExpanded = true;
            this.RescanEditViews(null);
            this.editViewRoot.IsExpanded = false;
            this.RescanCustomEditors(null);
            this.customEditorRoot.IsExpanded = false;
            this.RescanSolutionManagers(null);
            this.CreateXmlObjectsTree(null);
            this.CreateTextTemplateTree(null);
            this.CreateMonitorsTree(null);
            this.CreateObjectViewTree(null);
            // These three fills are limited to design mode, matching the groups created only in
            // that mode.
            if (IsDesignMode)
            {
                this.CreatePresentationTree(null);
                this.CreateAllExplorersTree();
                this.CreateAllViewsTree();
            }
            this.RescanClassSettings(null);
            this.RescanViewScheme(null);
            this.RescanSelectors(null);
            this.CreateVisualizationItemsTree(null);
            this.CreateWizardTree(null);
            this.CreateGuiSchemes(null);
            this.RescanWidgets(null);
            this.RescanConditions(null);
        }

        /// <summary>
        /// Adds one leaf per visibility rule, labelled with the rule's Name and tagged with the
        /// rule itself. There is no selection handling, and an empty rule array adds nothing.
        /// </summary>
        private void CreateVisibilityRuleNodes(AlfaExplNode aParentNode, AlfaVisibilityRuleArray rules)
        {
            for (var i = 0; i < rules.Count; i++)
            {
                var rule = rules[i];
                var ruleNode = aParentNode.CreateNode(rule.Name) as AlfaExplNode;
                ruleNode.Tag = rule;
                ruleNode.Picture = "VisibilityRule";
                ruleNode.HasMenu = true;
            }
        }

        /// <summary>
        /// Sorts the view manager's GUI scheme list in place and then adds one node per scheme
        /// under styleRoot in that sorted order. The selection object is passed along but not used
        /// by CreateGuiSchemeNode.
        /// </summary>
        private void CreateGuiSchemes(object aSelObj)
        {
            this.ms.ViewManager.GuiSchemes.Sort();
            for (var i = 0; i < this.ms.ViewManager.GuiSchemes.Count; i++)
            {
                this.CreateGuiSchemeNode(this.ms.ViewManager.GuiSchemes[i], aSelObj);
            }
        }

        /// <summary>
        /// A default scheme is shown under a translated "Default Scheme" label instead of its own
        /// name. The picture key is "GuiScheme_" plus the lower-cased accessibility name, so a
        /// value named Protected gives "GuiScheme_protected".
        /// </summary>
        private AlfaExplNode CreateGuiSchemeNode(AlfaGuiScheme aScheme, object aSelObj)
        {
            var name = aScheme.Default ? Tr.TranslateMM("Default Scheme") : aScheme.Name;
            var styleNode = this.styleRoot.CreateNode(name) as AlfaExplNode;
            styleNode.Tag = aScheme;
            styleNode.Picture = "GuiScheme_" + aScheme.Accessibility.ToString().ToLower();
            styleNode.HasMenu = true;
            return styleNode;
        }

        /// <summary>
        /// The label is the class name, with "/" and the type added when the type is not the empty
        /// string. For ClassName "Order" and Type "Draft" the label is "Order/Draft", while an
        /// empty Type leaves just "Order". Each view entry becomes a child with no selection
        /// passed.
        /// </summary>
        private AlfaExplNode CreateExplorerClassNode(AlfaExplNode aParentNode, AlfaExplNodeDef aNodeDef)
        {
            var name = aNodeDef.ClassName;
            if (aNodeDef.Type != "")
            {
                name += "/" + aNodeDef.Type;
            }
            var explNode = aParentNode.CreateNode(name) as AlfaExplNode;
            explNode.Picture = "PresentationItem";
            explNode.Tag = aNodeDef;
            explNode.HasMenu = true;
                
            for (var i = 0 ; i < aNodeDef.Entries.Count ; i++)
            {
                var ve = aNodeDef.Entries[i];
                this.CreateViewEntryNode(explNode, ve, null);
            }

            return explNode;
        }

        /// <summary>
        /// Builds an image key from a state prefix and an accessibility suffix. Protected and
        /// Private map to "_protected" and "_private", and any other accessibility falls back to
        /// "_public". For example, Retired with Protected gives "ReportRetired_protected". A state
        /// outside the three handled cases returns the empty string.
        /// </summary>
        private string GetReportStateNodeImageKey(AlfaReport.States aState, AlfaAccessibility accessibility = AlfaAccessibility.Public)
        {
            var accessibilityName = "_public";
            if (accessibility == AlfaAccessibility.Protected)
            {
                accessibilityName = "_protected";
            }

            if (accessibility == AlfaAccessibility.Private)
            {
                accessibilityName = "_private";
            }
            
            var imageKey = string.Empty;
            switch (aState)
            {
                case AlfaReport.States.Active:
                    imageKey = "ReportActive" + accessibilityName;
                    break;
                case AlfaReport.States.Plan:
                    imageKey = "ReportPlan" + accessibilityName;
                    break;
                case AlfaReport.States.Retired:
                    imageKey = "ReportRetired" + accessibilityName;
                    break;
            }
            return imageKey;
        }

        /// <summary>
        /// The node's Tag must be a TorlafenExplNodeDef, or the cast below throws. Children are
        /// cleared and rebuilt from the definition's entries, and no selection is passed.
        /// </summary>
        private void RescanExplorerClassNode(AlfaExplNode aNode)
        {
            aNode.ClearNodes();
            var nodeDef = (AlfaExplNodeDef)aNode.Tag;
            for (var i = 0 ; i < nodeDef.Entries.Count ; i++)
            {
                var ve = nodeDef.Entries[i];
                this.CreateViewEntryNode(aNode, ve, null);
            }
        }

        /// <summary>
        /// Fills Object Views with one node per group name from GetObjectViewGroups, holding the
        /// views whose Group equals that name, and then adds views with an empty Group directly
        /// under the root. Outside design mode, views whose Visibility is not Visible are skipped
        /// in both passes.
        /// </summary>
        private void CreateObjectViewTree(object aSelObj)
        {
            var v = this.ms.ViewManager;
            // In design mode the label carries the total view count, for example "Object Views -
            // 12". That count includes hidden views even though they may be filtered below.
            if (IsDesignMode)
            {
                this.objectViewRoot.Text = Tr.Translate("Object Views") + " - " + v.ObjectViews.Count.ToString();
            }
            else
            {
                this.objectViewRoot.Text = Tr.Translate("Object Views");
            }
            var groups = v.GetObjectViewGroups();
            for (var i = 0; i < groups.Count; i++)
            {
                var vGroup = this.objectViewRoot.CreateNode(groups[i]) as AlfaExplNode;
                vGroup.Tag = "ObjectViewGroup";
                vGroup.Picture = GROUP;
                vGroup.HasMenu = true;
                for (var j = 0 ; j < v.ObjectViews.Count ; j++)
                {
                    var view = v.ObjectViews[j];
                    if (view.Group != groups[i])
                    {
                        continue;
                    }

                    if(!IsDesignMode && view.Visibility != Visibility.Visible)
                    {
                        continue;
                    }

                    this.CreateObjectViewNode(vGroup, view, aSelObj);
                }

                // In light mode a group node that ended up with no children is removed again, so
                // groups whose views were all filtered out do not stay visible as empty folders.
                if (this.IsDesignLightMode && this.objectViewRoot.HasSubNodes && !vGroup.HasSubNodes)
                {
                    this.objectViewRoot.Nodes.Remove(vGroup);
                }
            }
            for (var i = 0 ; i < v.ObjectViews.Count ; i++)
            {
                var view = v.ObjectViews[i];
                if (view.Group != "")
                {
                    continue;
                }

                if(!IsDesignMode && view.Visibility != Visibility.Visible)
                {
                    continue;
                }

                this.CreateObjectViewNode(this.objectViewRoot, view, aSelObj);
            }
        }

        /// <summary>
        /// Children are added in a fixed order: buttons, then view entries, then cockpits. The
        /// selection is passed down to each child, so a selected descendant is selected while the
        /// tree is built.
        /// </summary>
        public AlfaExplNode CreateObjectViewNode(AlfaExplNode aParentNode, AlfaObjectViewDef aDef, object aSelObj)
        {
            var V = this.ms.ViewManager;  
            var objectViewNode = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            objectViewNode.Tag = aDef;
            objectViewNode.HasMenu = true;

            for (var i = 0; i < aDef.Buttons.Count; i++)
            {
                var buttonDef = aDef.Buttons[i];
                this.CreateButtonNode(objectViewNode, buttonDef, aSelObj);
            }

            for (var i = 0; i < aDef.Entries.Count; i++)
            {
                this.CreateViewEntryNode(objectViewNode, aDef.Entries[i], aSelObj);
            }

            for (var i = 0; i < aDef.Cockpits.Count; i++)
            {
                // The selection object is passed on, as RescanObjectViewNode also does.
                this.CreateObjectCockpitNode(objectViewNode, aDef.Cockpits[i], aSelObj);
            }

            // A definition flagged with a warning shows the "Warning" picture instead of the
            // accessibility-based one. Otherwise the key is built as "ObjectView" plus the
            // accessibility name plus ".png", so a value named Public gives
            // "ObjectViewPublic.png".
            if (aDef.TechInfo.Warning)
            {
                objectViewNode.Picture = "Warning";
            }
            else
            {
                objectViewNode.Picture = "ObjectView" + aDef.Accessibility.ToString() + ".png";
            }

            // Because aSelObj is typed object, this compares references, so only the very same
            // definition instance counts as selected, not an equal copy.
            if (aDef == aSelObj)
            {
                this.SelectNode(objectViewNode);
                objectViewNode.IsExpanded = true;
            }

            return objectViewNode;
        }

        /// <summary>
        /// Creates the node shell and leaves filling, picture and selection to
        /// RescanObjectCockpitNode, so creating and refreshing a cockpit node go through one code
        /// path.
        /// </summary>
        private AlfaExplNode CreateObjectCockpitNode(AlfaExplNode aParentNode, AlfaObjectCockpitDef aDef, object aSelObj)
        {
            var V = this.ms.ViewManager;
            var objectViewNode = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            objectViewNode.Tag = aDef;
            objectViewNode.HasMenu = true;

            this.RescanObjectCockpitNode(objectViewNode, aSelObj);
            return objectViewNode;
        }

        /// <summary>
        /// The node's Tag must be a TorlafenObjectViewDef. The text is refreshed because the name
        /// may have changed since the node was created.
        /// </summary>
        public void RescanObjectViewNode(AlfaExplNode aNode, object aSelObj)
        {
            // Clears the children and rebuilds them in the same order as CreateObjectViewNode, so
            // a refreshed node matches a freshly created one.
            var def = (AlfaObjectViewDef)aNode.Tag;
            aNode.Text = def.Name;
            aNode.ClearNodes();

            for (var i = 0; i < def.Buttons.Count; i++)
            {
                var buttonDef = def.Buttons[i];
                this.CreateButtonNode(aNode, buttonDef, aSelObj);
            }

            for (var i = 0; i < def.Entries.Count; i++)
            {
                this.CreateViewEntryNode(aNode, def.Entries[i], aSelObj);
            }

            for (var i = 0; i < def.Cockpits.Count; i++)
            {
                this.CreateObjectCockpitNode(aNode, def.Cockpits[i], aSelObj);
            }

            if (def.TechInfo.Warning)
            {
                aNode.Picture = "Warning";
            }
            else
            {
                aNode.Picture = "ObjectView" + def.Accessibility.ToString() + ".png";
            }

            if (def == aSelObj)
            {
                this.SelectNode(aNode);
                aNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// The Tag must be a cockpit definition. Secondary views are listed only when the cockpit
        /// has a ViewDef; when ViewDef is null the node is left without children. A warning flag
        /// replaces the fixed "ObjectCockpit.png" picture.
        /// </summary>
        private void RescanObjectCockpitNode(AlfaExplNode aNode, object aSelObj)
        {
            var def = (AlfaObjectCockpitDef)aNode.Tag;
            aNode.Text = def.Name;
            aNode.ClearNodes();
            if (def.ViewDef != null)
            {
                for (var i = 0; i < def.ViewDef.SecondaryViews.Count; i++)
                {
                    var secViewDef = def.ViewDef.SecondaryViews[i];
                    this.CreateSecondaryViewNode(aNode, secViewDef, aSelObj);
                }
            }

            if (def.TechInfo.Warning)
            {
                aNode.Picture = "Warning";
            }
            else
            {
                aNode.Picture = "ObjectCockpit.png";
            }

            if (aSelObj == def)
            {
                this.SelectNode(aNode);
                aNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// Clears the GUI scheme nodes directly through Nodes.Clear and rebuilds them from the
        /// freshly sorted scheme list, with no selection.
        /// </summary>
        public void RescanStylesRoot()
        {
            this.styleRoot.Nodes.Clear();
            this.CreateGuiSchemes(null);
        }
        

        /// <summary>
        /// In light mode a hidden class setting gets no node and null is returned, so callers must
        /// allow for a null result. Filling is delegated to RescanClassSettingsNode.
        /// </summary>
        public AlfaExplNode CreateClassSettingsNode(AlfaExplNode aParentNode, AlfaClassSettings aDef, object aSelObj)
        {
            if (IsDesignLightMode && aDef.Visibility == Visibility.Hidden)
            {
                return null;
            }

            var classSettingsNode = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            classSettingsNode.Tag = aDef;
            classSettingsNode.HasMenu = true;
                
            this.RescanClassSettingsNode(classSettingsNode, aSelObj);
            return classSettingsNode;
        }

        /// <summary>
        /// The Tag must be a class settings definition. A default setting is marked by appending "
        /// *" to its name, for example "Customer *". Children are not cleared here before
        /// BuildClassSettingsPropsNode is called, and the node is selected but, unlike other node
        /// kinds, not expanded.
        /// </summary>
        public void RescanClassSettingsNode(AlfaExplNode aNode, object aSelObj)
        {
            var def = (AlfaClassSettings)aNode.Tag;
            aNode.Text = def.Name;

            if (def.IsDefault)
            {
                aNode.Text += " *";
            }

            aNode.Picture = "ClassSettings" + def.Accessibility.ToString() + ".png";
            if (def == aSelObj)
            {
                this.SelectNode(aNode);
            }

            this.BuildClassSettingsPropsNode(aNode, aSelObj);
        }

        /// <summary>
        /// Works like the object view tree: one node per wizard group holding the wizards with that
        /// Group, then the wizards with an empty Group under wizardRoot. Unlike object views, empty
        /// group nodes are never removed here.
        /// </summary>
        private void CreateWizardTree(object aSelObj)
        {
            var vm = this.ms.ViewManager;
            var groups = vm.GetWizardGroups();
            for (var i = 0; i < groups.Count; i++)
            {
                var wizardGroupNode = this.wizardRoot.CreateNode(groups[i]) as AlfaExplNode;
                wizardGroupNode.Tag = "WizardGroup";
                wizardGroupNode.Picture = GROUP;
                wizardGroupNode.HasMenu = true;
                for (var j = 0 ; j < vm.Wizards.Count ; j++)
                {
                    var wDef = vm.Wizards[j];
                    if (wDef.Group != groups[i])
                    {
                        continue;
                    }
                    this.CreateWizardNode(wizardGroupNode, wDef, aSelObj);
                }
            }
            for (var i = 0 ; i < vm.Wizards.Count ; i++)
            {
                var wDef = vm.Wizards[i];
                if (wDef.Group != "")
                {
                    continue;
                }
                this.CreateWizardNode(this.wizardRoot, wDef, aSelObj);
            }
        }

        /// <summary>
        /// In light mode any wizard that is not Visible is skipped and null is returned. The
        /// accessibility picture is set first and then replaced by "Warning" when the definition
        /// carries a warning. Steps are added before secondary views.
        /// </summary>
        public AlfaExplNode CreateWizardNode(AlfaExplNode aParentNode, AlfaWizardDef aDef, object aSelObj)
        {
            if (IsDesignLightMode && aDef.Visibility != Visibility.Visible)
            {
                return null;
            }

            var V = this.ms.ViewManager;
            var wizardNode = aParentNode.CreateNode(aDef.Name) as AlfaExplNode;
            wizardNode.Tag = aDef;
            wizardNode.Picture = "Wizard" + aDef.Accessibility.ToString() + ".png";
            wizardNode.HasMenu = true;
            if (aDef.TechInfo.Warning)
            {
                wizardNode.Picture = "Warning";
            }

            for (var i = 0 ; i < aDef.Steps.Count ; i++)
            {
                var wsDef = aDef.Steps[i];
                this.CreateWizardStepNode(wizardNode, wsDef, aSelObj);
            }

            for (var i = 0; i < aDef.SecondaryViews.Count; i++)
            {
                this.CreateSecondaryViewNode(wizardNode, aDef.SecondaryViews[i], aSelObj);
            }

            if (aDef == aSelObj)
            {
                this.SelectNode(wizardNode);        
                wizardNode.IsExpanded = true;
            }

            return wizardNode;
        }

        /// <summary>
        /// Creates the step node and delegates its children to RescanWizardStepNode, which also
        /// handles nested steps.
        /// </summary>
        private AlfaExplNode CreateWizardStepNode(AlfaExplNode aParentNode, AlfaWizardStep aStep, object aSelObj)
        {
            var stepNode = aParentNode.CreateNode(aStep.Name) as AlfaExplNode;
            stepNode.Tag = aStep;
            stepNode.Picture = "WizardStep.png";
            stepNode.HasMenu = true;
            this.RescanWizardStepNode(stepNode, aStep, aSelObj);
            return stepNode;
        }

        /// <summary>
        /// Rebuilds a step as five fixed sub-nodes, each tagged with the step's own collection, so
        /// the rescan helpers can later cast that Tag back. Only the conditions list receives the
        /// selection; the action lists are rebuilt with null. Nested steps recurse through
        /// CreateWizardStepNode, and their secondary views are added after them.
        /// </summary>
        private void RescanWizardStepNode(AlfaExplNode aNode, AlfaWizardStep aStep, object aSelObj)
        {
            aNode.ClearNodes();
            var subNode = aNode.CreateNode(Tr.Translate("Pre-Conditions")) as AlfaExplNode;
            subNode.Tag = aStep.PreConditions;
            subNode.Picture = GROUP;
            subNode.HasMenu = true;
            this.RescanWizardStepConditions(subNode, aSelObj);

            subNode = aNode.CreateNode(Tr.Translate("Action on Entered Step")) as AlfaExplNode;
            subNode.Tag = aStep.PreActions;
            subNode.Picture = GROUP;
            subNode.HasMenu = true;
            this.RescanWizardStepActions(subNode);

            subNode = aNode.CreateNode(Tr.Translate("Post-Conditions")) as AlfaExplNode;
            subNode.Tag = aStep.CheckEntries;
            subNode.Picture = GROUP;
            subNode.HasMenu = true;
            this.RescanWizardStepCheckEntries(subNode);

            subNode = aNode.CreateNode(Tr.Translate("Action on Exited Step")) as AlfaExplNode;
            subNode.Tag = aStep.PostActions;
            subNode.Picture = GROUP;
            subNode.HasMenu = true;
            this.RescanWizardStepActions(subNode);

            subNode = aNode.CreateNode(Tr.Translate("Action on Cancelled Step")) as AlfaExplNode;
            subNode.Tag = aStep.CancelActions;
            subNode.Picture = GROUP;
            subNode.HasMenu = true;
            this.RescanWizardStepActions(subNode);

            for (var i = 0; i < aStep.Steps.Count; i++)
            {
                this.CreateWizardStepNode(aNode, aStep.Steps[i], aSelObj);
            }
            for (var i = 0; i < aStep.SecondaryViews.Count; i++)
            {
                this.CreateSecondaryViewNode(aNode, aStep.SecondaryViews[i], aSelObj);
            }

            if (aStep == aSelObj)
            {
                this.SelectNode(aNode);
                aNode.IsExpanded = true;
            }
        }

        /// <summary>
        /// The label comes from the check's ToString, so the node text depends on how that type
        /// formats itself.
        /// </summary>
        private AlfaExplNode CreateWizardCheckNode(AlfaExplNode aParentNode, AlfaWizardCheck ceDef, object aSelObj)
        {
            var checkNode = aParentNode.CreateNode(ceDef.ToString()) as AlfaExplNode;
            checkNode.Picture = "StepCondition";
            checkNode.HasMenu = true;
            checkNode.Tag = ceDef;
            if (ceDef == aSelObj)
            {
                this.SelectNode(checkNode);
                checkNode.IsExpanded = true;
            }

            return checkNode;
        }

        private AlfaExplNode CreateWizardConditionNode(AlfaExplNode aParentNode, AlfaWizardCondition ceDef, object aSelObj)
        {
            var conditionNode = aParentNode.CreateNode(ceDef.ToString()) as AlfaExplNode;
            conditionNode.Picture = "StepCondition";
            conditionNode.HasMenu = true;
            conditionNode.Tag = ceDef;
            if (ceDef == aSelObj)
            {
                this.SelectNode(conditionNode);
                conditionNode.IsExpanded = true;
            }

            return conditionNode;
        }

        /// <summary>
        /// A name that is empty or only whitespace after Trim falls back to the event type's name,
        /// so every action node gets a visible label.
        /// </summary>
        private AlfaExplNode CreateWizardActionNode(AlfaExplNode aParentNode, AlfaWizardAction anAction, object aSelObj)
        {
            var name = anAction.Name.Trim();
            if (string.IsNullOrEmpty(name))
            {
                name = anAction.EventType.ToString();
            }

            var actionNode = aParentNode.CreateNode(name) as AlfaExplNode;
            actionNode.Picture = "StepAction";
            actionNode.Tag = anAction;
            actionNode.HasMenu = true;
            if (anAction == aSelObj)
            {
                this.SelectNode(actionNode);
                actionNode.IsExpanded = true;
            }

            return actionNode;
        }

        /// <summary>
        /// Refreshes a wizard node from its Tag with no selection passed down. Unlike the create
        /// path, it always selects and expands the refreshed node itself.
        /// </summary>
        private void RescanWizardNode(AlfaExplNode aNode)
        {
            var def = (AlfaWizardDef)aNode.Tag;
            aNode.Text = def.Name;
            aNode.ClearNodes();
            aNode.Picture = "Wizard" + def.Accessibility.ToString() + ".png";
            if (def.TechInfo.Warning)
            {
                aNode.Picture = "Warning";
            }

            for (var i = 0 ; i < def.Steps.Count ; i++)
            {
                var wsDef = def.Steps[i];
                this.CreateWizardStepNode(aNode, wsDef, null);
            }

            for (var i = 0; i < def.SecondaryViews.Count; i++)
            {
                this.CreateSecondaryViewNode(aNode, def.SecondaryViews[i], null);
            }

            this.SelectNode(aNode);
            aNode.IsExpanded = true;
        }

        /// <summary>
        /// The Tag must be a wizard action array, as set by RescanWizardStepNode. Actions are
        /// rebuilt with a null selection, so none of them is selected by this call.
        /// </summary>
        private void RescanWizardStepActions(AlfaExplNode aNode)
        {
            aNode.ClearNodes();
            var actions = (AlfaWizardActionArray)aNode.Tag;
            for (var i = 0; i < actions.Count; i++)
            {
                this.CreateWizardActionNode(aNode, actions[i], null);
            }
        }

        /// <summary>
        /// The Tag must be a wizard condition array, and the selection is passed on so a selected
        /// condition is highlighted after the rebuild.
        /// </summary>
        private void RescanWizardStepConditions(AlfaExplNode aNode, object aSelObj)
        {
            aNode.ClearNodes();
            var cargo = (AlfaWizardConditionArray)aNode.Tag;
            for (var i = 0; i < cargo.Count; i++)
            {
                this.CreateWizardConditionNode(aNode, cargo[i], aSelObj);
            }
        }
    }
}
