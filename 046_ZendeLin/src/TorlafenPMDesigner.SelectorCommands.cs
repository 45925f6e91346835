/*
 * Implements the paste and create commands for a designer tree that holds wizards, selectors,
 * visualization items, conditions and XML objects. Each paste handler reads the clipboard
 * XmlReader forward, looking for an element of the name it expects. It hands that element to the
 * model object's ReadXml and throws an AlfaSolutionException with pasteErrorMsg when no such
 * element turns up. Most replace handlers ask first: while the event's Result is blank they put a
 * question in ev.Message and return with nothing changed. After a change, handlers flag it with
 * SetChanges, then create or rebuild the affected tree node and end with PrepareTreeUpdate. The Cm
 * commands catch any exception into state instead of letting it escape, and most of them clear
 * state first.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;


using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

using ZendeLin.ExpandWeb_Old;
using System.Xml;
using System.Xml.Serialization;


namespace ZendeLin
{
    public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {
        // ==========================
        #region --- Wizard ---

        private void PasteInWizardCondition(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // Replaces the selected wizard condition with the first TorlafenWizardCondition
            // element in the clipboard XML. The change is flagged on the owning wizard definition,
            // not on the condition itself.
            var definition = (AlfaWizardCondition)aNode.Tag;
            var nodeWizard = GetWizardNode(aNode);
            var wizardDef = (AlfaWizardDef)nodeWizard.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCondition")
                {
                    // A blank Result means the user has not answered yet, so the question is put
                    // in ev.Message and the condition stays untouched. Only a call whose Result is
                    // non-blank reaches ReadXml.
                    if (string.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the wizard condition definition?");
                        return;
                    }

                    // ReadXml overwrites the existing condition object in place, so the node's Tag
                    // still points at it and no node has to be swapped.
                    definition.ReadXml(xmlReader);

                    SetChanges(wizardDef);

                    // The wizard node is rescanned so the tree reflects the overwritten condition
                    // before the update is prepared.
                    RescanWizardNode(nodeWizard);
                    PrepareTreeUpdate(nodeWizard, definition);
                    return;
                }
            }

            // Reached only when the reader runs out without meeting a matching element, for
            // example when the clipboard XML holds another kind of object.
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInWizardAction(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var definition = (AlfaWizardAction)aNode.Tag;
            // Event type and name are taken before ReadXml and written back after it. The pasted
            // XML then replaces the action's content while the action keeps its event slot and its
            // name.
            var eventType = definition.EventType;
            var actionName = definition.Name;
            var nodeWizard = GetWizardNode(aNode);
            var wizardDef = (AlfaWizardDef)nodeWizard.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardAction")
                {
                    if (string.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the wizard action definition?");
                        return;
                    }

                    definition.ReadXml(xmlReader);
                    definition.EventType = eventType;
                    definition.Name = actionName;

                    SetChanges(wizardDef);
                    // The node itself is reused, so only its text is refreshed from the action's
                    // ToString.
                    aNode.Text = definition.ToString();
                    // A Hide action on the OnActionResult event is turned into Disable. For
                    // example, a pasted Hide action dropped onto an OnActionResult slot ends up as
                    // Disable.
                    if (definition.EventType == WizardActionEventType.OnActionResult && definition.ActionType == WizardActionType.Hide)
                        definition.ActionType = WizardActionType.Disable;

                    PrepareTreeUpdate(nodeWizard, definition);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInWizardStepActions(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var nodeWizard = GetWizardNode(aNode);
            var wizardDef = (AlfaWizardDef)nodeWizard.Tag;
            // The parent node's Tag is the wizard step, while aNode carries the action array for a
            // single event type.
            var wizardStep = (AlfaWizardStep)((AlfaExplNode)aNode.Parent).Tag;
            var actionArray = (AlfaWizardActionArray)aNode.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardAction")
                {
                    var definition = new AlfaWizardAction();
                    definition.ReadXml(xmlReader);
                    // Actions whose event type differs from the array's are skipped and the scan
                    // goes on, so the first action of the matching type is the one pasted. If none
                    // matches, the method ends in the exception below.
                    if (definition.EventType != actionArray.EventType)
                        continue;

                    ((List<AlfaWizardAction>)actionArray).Add(definition);

                    SetChanges(wizardDef);
                    // A child node is created for the appended action instead of rebuilding the
                    // array node. The method then returns, so at most one action is pasted per
                    // call.
                    CreateWizardActionNode(aNode, definition, null);
                    PrepareTreeUpdate(nodeWizard, definition);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInWizardStepPreConditions(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var nodeWizard = GetWizardNode(aNode);
            var wizardDef = (AlfaWizardDef)nodeWizard.Tag;
            var wizardStep = (AlfaWizardStep)((AlfaExplNode)aNode.Parent).Tag;
            var conditionArray = (AlfaWizardConditionArray)aNode.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCondition")
                {
                    var definition = new AlfaWizardCondition();
                    // No event-type filter and no confirmation apply here: the first condition
                    // element is appended as a new precondition.
                    definition.ReadXml(xmlReader);

                    ((List<AlfaWizardCondition>)conditionArray).Add(definition);

                    SetChanges(wizardDef);
                    CreateWizardConditionNode(aNode, definition, null);
                    PrepareTreeUpdate(nodeWizard, definition);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInWizardStepPostConditions(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var nodeWizard = GetWizardNode(aNode);
            var wizardDef = (AlfaWizardDef)nodeWizard.Tag;
            var wizardStep = (AlfaWizardStep)((AlfaExplNode)aNode.Parent).Tag;
            var conditionArray = (AlfaWizardCheckArray)aNode.Tag;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCheck")
                {
                    var definition = new AlfaWizardCheck();
                    definition.ReadXml(xmlReader);
                    // The check is appended to the step's CheckEntries, reached through the parent
                    // node, while its tree node is created under aNode.
                    wizardStep.CheckEntries.Add(definition);

                    SetChanges(wizardDef);
                    CreateWizardCheckNode(aNode, definition, null);
                    PrepareTreeUpdate(nodeWizard, definition);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        #endregion

        // ==========================
        #region --- Selector ---

        private void PasteInSelectorRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var vm = ModelSource.ViewManager;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaSelectorDef")
                {
                    var definition = new AlfaSelectorDef();
                    definition.ReadXml(xmlReader);

                    // The pasted selector gets a unique name based on its own, a fresh Guid and
                    // created-state tech info. It is therefore stored as a new selector rather
                    // than as a second instance of an existing one.
                    definition.Name = vm.GetSelectorUniqueName(definition.Name);
                    definition.Guid = AlfaGuid.New();
                    definition.TechInfo.ChangeTechInfoAsCreated(false);
                    definition.RenameView();
                    vm.Selectors.Add(definition);
                    // The list is re-sorted after the add, so the new selector takes its place in
                    // the order the selector type defines.
                    vm.Selectors.Sort();

                    // In design light mode the pasted selector is made public and visible,
                    // whatever the XML said.
                    if (IsDesignLightMode)
                    {
                        definition.Accessibility = AlfaAccessibility.Public;
                        definition.Visibility = Visibility.Visible;
                    }

                    SetChanges(definition);
                    RescanSelectors(definition);
                    // The tree update is anchored on the selectors root node because the pasted
                    // selector is a new top-level entry.
                    PrepareTreeUpdate(selectorRoot, definition);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Handles two element kinds, whichever comes first: a whole TorlafenSelectorDef, which
        /// replaces the selector after asking for confirmation, or a TorlafenSelectorClassEntry,
        /// which is appended without asking.
        /// </summary>
        private void PasteInSelectorDef(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var definition = (AlfaSelectorDef)aNode.Tag;
            // The name and a copy of TechInfo are taken before ReadXml overwrites the object in
            // place, and both are restored afterwards, so only the content is replaced.
            // ChangeTechInfo then marks the kept tech info as changed.
            var name = definition.Name;
            var techInfo = new IxviDexInfo(definition.TechInfo);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaSelectorDef")
                    {
                        if (string.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the selector definition?");
                            return;
                        }

                        definition.ReadXml(xmlReader);

                        definition.Name = name;
                        definition.TechInfo = techInfo;
                        definition.TechInfo.ChangeTechInfo();
                        definition.RenameView();

                        if (IsDesignLightMode)
                        {
                            definition.Accessibility = AlfaAccessibility.Public;
                            definition.Visibility = Visibility.Visible;
                        }


                        SetChanges(definition);
                        RescanSelectors(definition);
                        // The update is anchored on the selectors root, as for a newly pasted
                        // selector, since the replaced selector's content may change what is
                        // listed there.
                        PrepareTreeUpdate(selectorRoot, definition);
                        return;
                    }

                    if (xmlReader.Name == "AlfaSelectorClassEntry")
                    {
                        var definitionClassEntry = new AlfaSelectorClassEntry();
                        definitionClassEntry.ReadXml(xmlReader);

                        // Duplicate detection depends on the equality defined by
                        // TorlafenSelectorClassEntry. The sibling method checks by class name
                        // instead.
                        if (definition.ClassEntries.Contains(definitionClassEntry))
                            throw new AlfaSolutionException(string.Format(Tr.Translate("Selector already contains entry for class {0}"), definitionClassEntry.ClassName));

                        definition.RenameView(definitionClassEntry);
                        definition.ClassEntries.Add(definitionClassEntry);

                        SetChanges(definition);
                        // The new entry gets its own child node under the selector node. The tree
                        // update is anchored on that selector node rather than on the selectors
                        // root.
                        CreateSelectorClassEntryNode(aNode, definitionClassEntry, definitionClassEntry);
                        PrepareTreeUpdate(aNode, definition);
                        return;
                    }
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInSelectorClassEntry(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var definition = (AlfaSelectorDef)((AlfaExplNode)aNode.Parent).Tag;
            var classEntry = (AlfaSelectorClassEntry)aNode.Tag;
            var viewName = definition.Name;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaSelectorClassEntry")
                {
                    var definitionClassEntry = new AlfaSelectorClassEntry();
                    definitionClassEntry.ReadXml(xmlReader);

                    // The class-name lookup lets the entry being replaced match itself. Pasting an
                    // entry for class Order onto the Order entry goes on, but pasting it onto a
                    // Customer entry while an Order entry exists throws.
                    AlfaSelectorClassEntry foundClassEntry = definition.ClassEntries.FindByClassName(definitionClassEntry.ClassName);
                    if (foundClassEntry != null && foundClassEntry != classEntry)
                        throw new AlfaSolutionException(string.Format(Tr.Translate("Selector already contains entry for class {0}"), definitionClassEntry.ClassName));

                    // The duplicate check runs before the question, so a clash fails at once
                    // without asking the user anything.
                    if (string.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the class entry definition?");
                        return;
                    }

                    // The old entry object is removed and the pasted one added, rather than read
                    // into in place. That is why the node's Tag is re-pointed to the new object
                    // below.
                    definition.ClassEntries.Remove(classEntry);
                    definition.ClassEntries.Add(definitionClassEntry);
                    definition.RenameView(definitionClassEntry);

                    aNode.Tag = definitionClassEntry;

                    SetChanges(definition);
                    aNode.Text = definitionClassEntry.ClassName;
                    // The node is rebuilt against its parent selector so its children match the
                    // new entry.
                    BuildSelectorClassEntryNode(aNode, definition);
                    PrepareTreeUpdate(aNode, definitionClassEntry);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        #endregion

        // ==========================
        #region --- VisualizationItem ---

        private void PasteInVisualizationItemRoot(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
        {
            var vm = ModelSource.ViewManager;
            // isDone records whether anything was pasted, because this loop does not stop at the
            // first match.
            var isDone = false;

            while (xmlReader.Read())
            {
                // Every VisualizationItem element in the clipboard is pasted. Each gets its own
                // unique name, is placed in the given group, and gets its own node and tree
                // update.
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "VisualizationItem")
                {
                    var definition = new VisualizationItem();
                    definition.ReadXml(xmlReader);

                    definition.Name = vm.GetVisualizationItemUniqueName(definition.Name);
                    definition.Group = aGroup;
                    definition.TechInfo.ChangeTechInfoAsCreated(false);
                    vm.VisualizationItems.Add(definition);
                    vm.VisualizationItems.Sort();

                    if (IsDesignLightMode)
                    {
                        definition.Accessibility = AlfaAccessibility.Public;
                        definition.Visibility = Visibility.Visible;
                    }

                    SetChanges(definition);
                    CreateVisualizationItemNode(aNode, definition, definition);
                    PrepareTreeUpdate(aNode, definition);
                    isDone = true;
                }
            }

            // The paste error is raised only when the reader held no VisualizationItem element at
            // all.
            if (!isDone)
            {
                throw new AlfaSolutionException(pasteErrorMsg);
            }
        }

        private void PasteInVisualizationItem(PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var definition = (VisualizationItem)aNode.Tag;
            var name = definition.Name;
            // As with selectors, the name and a copy of the tech info survive ReadXml, so pasting
            // replaces only the item's content and marks the kept tech info as changed.
            var techInfo = new IxviDexInfo(definition.TechInfo);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "VisualizationItem")
                {
                    if (string.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the visualization item definition?");
                        return;
                    }

                    definition.ReadXml(xmlReader);
                    definition.Name = name;
                    definition.TechInfo = techInfo;
                    definition.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        definition.Accessibility = AlfaAccessibility.Public;
                        definition.Visibility = Visibility.Visible;
                    }

                    SetChanges(definition);
                    // The existing node is rebuilt from the replaced definition instead of a new
                    // node being created.
                    BuildVisualizationItemNode(aNode, definition, definition);
                    PrepareTreeUpdate(aNode, definition);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        #endregion


        #region --- Conditions ---

        /// <summary>
        /// This handler takes no event, so it cannot ask for confirmation: the first Condition
        /// element overwrites the selected condition at once.
        /// </summary>
        private void PasteInCondition(XmlReader xmlReader, AlfaExplNode aNode)
        {
            var vm = ms.ViewManager;
            var definition = (AlfaConditionDef)aNode.Tag;
            var name = definition.Name;
            // The name and tech info are kept across ReadXml in the same way as for selectors and
            // visualization items.
            var techInfo = new IxviDexInfo(definition.TechInfo);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Condition")
                {
                    definition.ReadXml(xmlReader);

                    definition.Name = name;
                    definition.TechInfo = techInfo;
                    definition.TechInfo.ChangeTechInfo();

                    if (IsDesignLightMode)
                    {
                        definition.Accessibility = AlfaAccessibility.Public;
                        definition.Visibility = Visibility.Visible;
                    }

                    SetChanges(definition);
                    // No tree node is rebuilt here. Only the property grid is pointed at the node
                    // again so it shows the replaced values.
                    SetPropertyGridObject(aNode);
                    return;
                }
            }

            throw new AlfaSolutionException(pasteErrorMsg);
        }

        private void PasteInConditionsRoot(XmlReader xmlReader)
        {
            var vm = ms.ViewManager;
            // As with visualization items, every Condition element is added, and the error is
            // raised only when there was none.
            var isDone = false;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Condition")
                {
                    var definition = new AlfaConditionDef();
                    definition.ReadXml(xmlReader);

                    if (IsDesignLightMode)
                    {
                        definition.Accessibility = AlfaAccessibility.Public;
                        definition.Visibility = Visibility.Visible;
                    }

                    // The unique name is taken from the conditions collection itself, and no tree
                    // update follows in this method.
                    definition.Name = vm.Conditions.GetUniqueName(definition.Name);
                    definition.TechInfo.ChangeTechInfoAsCreated(false);
                    vm.Conditions.Add(definition);

                    SetChanges(definition);
                    isDone = true;
                }
            }

            if (!isDone)
            {
                throw new AlfaSolutionException(pasteErrorMsg);
            }
        }

        #endregion



        #region --- Commands ---

        private void CmNewSelector(PresentationEvent ev)
        {
            // Clearing state first keeps an earlier command's error from being reported for this
            // one. Any exception below is stored in state instead of propagating.
            state.Clear();

            try
            {
                var vm = ModelSource.ViewManager;
                var aNode = SelectedNode;

                var definition = new AlfaSelectorDef();
                definition.Name = vm.GetSelectorUniqueName("Selector_");
                // The new selector is given a fresh Guid as its identity and a unique name built
                // from the base "Selector_".
                definition.Guid = AlfaGuid.New();
                vm.Selectors.Add(definition);

                SetChanges(definition);

                if (IsDesignLightMode)
                {
                    definition.Accessibility = AlfaAccessibility.Public;
                    definition.Visibility = Visibility.Visible;
                }

                RescanSelectors(definition);
                PrepareTreeUpdate(selectorRoot, definition);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        private void CmNewSelectorClassEntry(PresentationEvent ev)
        {
            var aNode = SelectedNode;
			try
			{
				// With `as`, a selected node that is not a selector gives null, and the Add below
				// then throws. The catch records that error in state.
				var definition = aNode.Tag as AlfaSelectorDef;
				var vm = ModelSource.ViewManager;
				// The class name comes from the context's "String" value on tmpInstance. A blank
				// value ends the command with nothing created and nothing flagged.
				var classEntryName = ModelSource.Context.GetStrValue(tmpInstance, "String");

				if (string.IsNullOrWhiteSpace(classEntryName))
					return;

				// The entry is named after the class and lists that class as its only selectable
				// class.
				var classEntry = new AlfaSelectorClassEntry(classEntryName);
				classEntry.SelectableClasses.Add(classEntryName);

                definition.ClassEntries.Add(classEntry);
                SetChanges(definition);

                // A fresh graphic view is attached to the entry, named with a new Guid and owned
                // by the selector. It is wired to the assembly and handler class set below, with
                // an OnEnterView method.
                classEntry.ViewDef = new AlfaViewDef();
                classEntry.ViewDef.Accessibility = AlfaAccessibility.Public;
                classEntry.ViewDef.Visibility = Visibility.Visible;
                classEntry.ViewDef.Type = AlfaViewDef.Types.GraphicView;
                classEntry.ViewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
                classEntry.ViewDef.Name = AlfaGuid.New();
                classEntry.ViewDef.OwnerTag = definition;
                classEntry.ViewDef.SaveContext = true;
                classEntry.ViewDef.AssemblyName = "PelleTro";
                classEntry.ViewDef.AssemblyClass = "ITPlanSolution.CustomSelector_ViewHandler";
                classEntry.ViewDef.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

                if (!ms.ExpandManager.IsDeveloper)
                {
                    classEntry.ViewDef.Accessibility = AlfaAccessibility.Public;
                    classEntry.ViewDef.Visibility = Visibility.Visible;
                }

                //panel
                var actionBar = new AlfaControlDef();
                // The default layout is a collapsible panel docked at the top, 60 high, holding a
                // search field and a submit button. A data set control fills the rest of the view.
                actionBar.Name = "Panel1";
                actionBar.Type = "Panel";
                actionBar.TabIndex = 0;
                actionBar.Height = 60;
                actionBar.Dock = "Top";
                actionBar.Collapsable = true;
                actionBar.HasClearButton = true;
                classEntry.ViewDef.Controls.Add(actionBar);

                //text
                var cntrl1 = new AlfaControlDef();
                cntrl1.Name = "@aName";
                cntrl1.Type = "Edit";
                cntrl1.TabIndex = 0;
                cntrl1.AllowClearValue = true;
                cntrl1.Caption = "Search for";
                cntrl1.Height = 20;
                cntrl1.Width = 200;
                cntrl1.Left = 0;
                cntrl1.Top = 18;
                cntrl1.ValueType = AlfaValueType.String;
                actionBar.Controls.Add(cntrl1);

                //button
                var cntrl2 = new AlfaControlDef();
                cntrl2.Name = "btnSubmit";
                cntrl2.Type = "Button";
                cntrl2.Submit = true;
                cntrl2.Caption = "Update";
                cntrl2.TabIndex = 1;
                cntrl2.Height = 20;
                cntrl2.Width = 80;
                // Left 210 places the button just right of the search field: the field's Left 0
                // plus Width 200 leaves a gap of 10. Both controls share Top 18 and Height 20.
                cntrl2.Left = 210;
                cntrl2.Top = 18;
                cntrl2.DefaultButton = true;
                actionBar.Controls.Add(cntrl2);

                //dataset
                var cntrl3 = new AlfaControlDef();
                cntrl3.Name = "dsSimple1";
                cntrl3.Type = "Presentation";
                cntrl3.SubType = "DataSet";
                cntrl3.Dock = "Fill";
                cntrl3.TabIndex = 1;
                // RefreshOnSubmit is set to pair with the Submit flag on btnSubmit above. The
                // three method entries link the data set to the view handler.
                cntrl3.RefreshOnSubmit = true;
                cntrl3.Methods.Add(new AlfaMethod("OnGetCustomSqlDataSet", "OnGetPresentationData"));
                cntrl3.Methods.Add(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
                cntrl3.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
                // The data set starts with an empty query in its XML definition, to be filled in
                // by the designer.
                cntrl3.XmlDef = "<DataSetDef Query=\"\" />";
                classEntry.ViewDef.Controls.Add(cntrl3);

                // The selector node is rebuilt so the new class entry appears under it before the
                // tree update.
                BuildSelectorNode(aNode, classEntry);
                PrepareTreeUpdate(aNode, classEntry);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        #endregion

        #region --- New XML Object ----

        /// <summary>
        /// Copies the selected XML object under a unique name with created-tech-info. A selected
        /// node whose Tag is not a TorlafenXmlObject makes the cast throw, and the error is
        /// recorded in state.
        /// </summary>
        private void CmNewXMLObjectAsCopy(PresentationEvent ev)        
        {
            state.Clear();

            try
            {
                var vm = ModelSource.ViewManager;
                var aNode = SelectedNode;
            
                // The copy constructor takes the selected object. The copy then gets a unique name
                // derived from the original's and created-state tech info, so it is added as a
                // separate XML object.
                var definition = new AlfaXmlObject((AlfaXmlObject)SelectedNode.Tag);

                definition.Name = vm.GetXmlObjectUniqueName(definition.Name);

                definition.TechInfo.ChangeTechInfoAsCreated(false);

                if (IsDesignLightMode)
                {
                    definition.Accessibility = AlfaAccessibility.Public;
                    definition.Visibility = Visibility.Visible;
                }

                vm.XmlObjects.Add(definition);
                // Sorting after the add keeps the XML object list in the order its type defines
                // before the tree is rescanned.
                vm.XmlObjects.Sort();

                SetChanges(definition);
                RescanXmlObjects(definition);
                PrepareTreeUpdate(xmlObjectRoot, definition);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }




        private void CmNewXmlObject(PresentationEvent ev)
        {
            state.Clear();

            try
            {
                var vm = ModelSource.ViewManager;
                var aNode = SelectedNode;
                var definition = new AlfaXmlObject();

                if (IsDesignLightMode)
                {
                    definition.Accessibility = AlfaAccessibility.Public;
                    definition.Visibility = Visibility.Visible;
                }

                // The base name is "XmlObject". It is kept for a group node, and a
                // solution-manager node replaces it below.
                definition.Name = vm.GetXmlObjectUniqueName("XmlObject");
                // A node whose Tag is the string "XmlObjectGroup" is a group node, and its text
                // becomes the group. Any other selected node leaves Group as the constructor set
                // it.
                if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "XmlObjectGroup")
                {
                    definition.Group = SelectedNode.Text;
                }
                else if (SelectedNode.Tag is AlfaSolutionManagerDef)
                {
                    definition.Group = "SolutionManagers";

                    // Failures while loading the solution manager's code are only logged at debug
                    // level. The XML object is still created, with whatever name and XmlDef were
                    // reached before the failure.
                    try
                    {
                        var smd = ((AlfaSolutionManagerDef)SelectedNode.Tag);

                        var codeHandler = new AlfaScriptCodeHandler();
                        codeHandler.AssemblyName = smd.AssemblyName;
                        codeHandler.AssemblyClass = smd.AssemblyClass;
                        codeHandler.LoadMethods(null);
                        codeHandler.InitCodeExecutor(ms.AssemblyManager);

                        // The name follows the executor's class name when one was loaded,
                        // otherwise the solution manager's own name, made unique in both cases.
                        if (codeHandler.CodeExecutor != null && codeHandler.CodeExecutor.AssemblyClass != null)
                        {
                            definition.Name = vm.GetXmlObjectUniqueName(codeHandler.CodeExecutor.AssemblyClass.Name);
                        }
                        else
                        {
                            definition.Name = vm.GetXmlObjectUniqueName(smd.Name);
                        }

                        // When FindMethod finds a method for the two given names, it is run in
                        // ms.Context and its string result becomes the starting XmlDef.
                        var method = codeHandler.FindMethod("GetDefaultXmlDef", "OnGetDefaultXmlDef");
                        if (method != null)
                        {
                            definition.XmlDef = (string)codeHandler.Execute(ms.Context, method.MethodInfo, new object[] { }, typeof(string));
                        }
                    }
                    catch (Exception e)
                    {
                        LogHelper.WriteDebug(LogSubjects.Help, e.Message, e);
                    }

                    // For a solution-manager object XmlDef is never left null, even when the call
                    // failed, was not found or returned null.
                    if (definition.XmlDef == null)
                        definition.XmlDef = "";
                }

                vm.XmlObjects.Add(definition);
                vm.XmlObjects.Sort();

                SetChanges(definition);
                RescanXmlObjects(definition);
                PrepareTreeUpdate(xmlObjectRoot, definition);
            }
            catch (Exception e)
            {
                state.SetError(e);
            }

            var node = SelectedNode;
        }



        private void CmGenerateXsdFromXmlTemplate(PresentationEvent ev)
        {
            state.Clear();

            try
            {
                var vm = ModelSource.ViewManager;
                var aNode = SelectedNode;
                // A node that is not an XML object ends the command silently, and so does an empty
                // template.
                var definition = aNode.Tag as AlfaXmlObject;

                if (definition == null)
                    return;

                if (!String.IsNullOrEmpty(definition.XmlTemplate))
                {
                    // The generated XSD replaces any existing XmlXsd. With no template, nothing is
                    // changed or flagged.
                    definition.XmlXsd = XmlSerializableUtils.GenerateXSDFromXml(definition.XmlTemplate);

                    SetChanges(definition);
                    PrepareTreeUpdate(aNode, definition);
                }
            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }


        #endregion

    }
}
