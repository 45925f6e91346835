/*
 * Carries out paste and new-item commands for the presentation model designer's tree, where each
 * node's Tag holds the model object it shows: wizard actions, conditions and checks, selectors and
 * their class entries, visualization items, conditions and XML objects. Paste handlers read the
 * clipboard XML through an XmlReader and act on the first matching element, or on every one at the
 * visualization and conditions roots. They throw AlfaSolutionException with pasteErrorMsg when no
 * matching element is found. Replacing paste handlers that take an event ask first: with an empty
 * ev.Result they only set ev.Message and return. Changes are recorded through SetChanges and
 * mostly shown through PrepareTreeUpdate, while IsDesignLightMode forces Protected accessibility
 * and Visible visibility on many new or replaced objects; each menu command sends any exception to
 * state.SetError instead of throwing.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Xsl;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner
        : ExpandDesigner, IPresentationModelDesigner
    {
        #region Paste

        /// <summary>
        /// Replaces the selected wizard action in place with the first TorlafenWizardAction element
        /// found in the pasted XML. When ev.Result is empty the method only sets a confirmation
        /// message and returns, so the caller is expected to ask and call again with a non-empty
        /// Result.
        /// </summary>
        void PasteInWizardAction (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The action is edited in place, so the node's Tag keeps the same instance and only
            // its contents change.
            var WizAction = (AlfaWizardAction)aNode.Tag;
            // Event type and name are captured before ReadXml overwrites them and are put back
            // afterwards, so an action pasted from another slot takes on this slot's event type
            // and keeps this action's name.
            var oldET = WizAction.EventType;
            var oldName = WizAction.Name;
            var WizNode = GetWizardNode (aNode);
            var WizDef = (AlfaWizardDef)WizNode.Tag;
            // The reader moves forward past every node until the first AlfaWizardAction element;
            // anything before it is ignored.
            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardAction")
                {
                    if( String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the wizard action definition?");
                        return;
                    }
                    WizAction.ReadXml (xmlReader);
                    WizAction.EventType = oldET;
                    WizAction.Name = oldName;
                    SetChanges(WizDef);
                    aNode.Text = WizAction.ToString();
                    if (WizAction.EventType == WizardActionEventType.Cyclic && WizAction.ActionType == WizardActionType.UserPrompt) 
                    {
                        WizAction.ActionType = WizardActionType.ContinueAction;
                    }
                    PrepareTreeUpdate (WizNode, WizAction);
                    return;
                }
            }
            // Reached only when the XML ends without any AlfaWizardAction element.
            throw new AlfaSolutionException (pasteErrorMsg);
        }

        /// <summary>
        /// Appends one pasted wizard action to the action array held in this node's Tag. Actions
        /// whose EventType differs from the array's EventType are skipped and the scan goes on. For
        /// example, on a Cyclic array, XML holding a non-cyclic action followed by a cyclic one
        /// adds only the second. No confirmation is asked, since nothing is replaced.
        /// </summary>
        void PasteInWizardStepActions (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var WizNode = GetWizardNode (aNode);
            var WizDef = (AlfaWizardDef)WizNode.Tag;
            var WizStep = (AlfaWizardStep)((AlfaExplNode)aNode.Parent).Tag;
            var WizActions = (AlfaWizardActionArray)aNode.Tag;
            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardAction")
                {
                    var action = new AlfaWizardAction ();
                    action.ReadXml (xmlReader);
                    if (action.EventType != WizActions.EventType)
                        continue;
                    // Only the first action that matches is added; the return below stops the scan
                    // even if more matching actions follow.
                    WizActions.Add (action);
                    SetChanges (WizDef);
                    CreateWizardActionNode (aNode, action, null);
                    PrepareTreeUpdate (WizNode, action);
                    return;
                }
            }
            // Also reached when the XML holds action elements, but all of other event types.
            throw new AlfaSolutionException (pasteErrorMsg);
        }

        /// <summary>
        /// Appends the first pasted TorlafenWizardCondition to the step's condition list held in
        /// this node's Tag. Only one element is taken, even if the XML holds several.
        /// </summary>
        void PasteInWizardStepPreConditions (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var WizNode = GetWizardNode (aNode);
            var WizDef = (AlfaWizardDef)WizNode.Tag;
            var WizStep = (AlfaWizardStep)((AlfaExplNode)aNode.Parent).Tag;
            var WizConditions = (AlfaWizardConditionArray)aNode.Tag;
            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCondition")
                {
                    var condition = new AlfaWizardCondition();
                    // The condition is added as read, with no name or event type check.
                    condition.ReadXml (xmlReader);
                    WizConditions.Add(condition);
                    SetChanges(WizDef);
                    CreateWizardConditionNode (aNode, condition, null);
                    PrepareTreeUpdate(WizNode, condition);
                    return;
                }
            }
            throw new AlfaSolutionException (pasteErrorMsg);
        }

        /// <summary>
        /// Appends the first pasted TorlafenWizardCheck. It is added to the parent step's
        /// CheckEntries rather than to the array held in this node's Tag.
        /// </summary>
        void PasteInWizardStepPostConditions (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var WizNode = GetWizardNode (aNode);
            var WizDef = (AlfaWizardDef)WizNode.Tag;
            var WizStep = (AlfaWizardStep)((AlfaExplNode)aNode.Parent).Tag;
            var WizChecks = (AlfaWizardCheckArray)aNode.Tag;
            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaWizardCheck")
                {
                    var wizCheck = new AlfaWizardCheck ();
                    wizCheck.ReadXml (xmlReader);
                    WizStep.CheckEntries.Add (wizCheck);
                    SetChanges (WizDef);
                    CreateWizardCheckNode (aNode, wizCheck, null);
                    PrepareTreeUpdate (WizNode, wizCheck);
                    return;
                }
            }
            throw new AlfaSolutionException (pasteErrorMsg);
        }
        /// <summary>
        /// Adds a pasted AlfaSelectorDef as a new selector of the view manager. The pasted selector
        /// gets a unique name derived from its own name, a value from AlfaGuid.New and created tech
        /// info, so pasting the same XML twice yields two distinct selectors.
        /// </summary>
        void PasteInSelectorRoot (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var res = ModelSource.ViewManager;
            
            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaSelectorDef")
                {
                    var Selector = new AlfaSelectorDef ();
                    Selector.ReadXml (xmlReader);
                    Selector.Name = res.GetSelectorUniqueName(Selector.Name);
                    Selector.Guid = AlfaGuid.New();
                    Selector.TechInfo.ChangeTechInfoAsCreated();
                    Selector.RenameView();
                    res.Selectors.Add(Selector);
                    // The list is sorted after the add, so the new selector's position follows the
                    // sort rather than the paste order.
                    res.Selectors.Sort();
                    if (IsDesignLightMode)
                    {
                        Selector.Accessibility = AlfaAccessibility.Protected;
                        Selector.Visibility = Visibility.Visible;
                    }

                    SetChanges(Selector);
                    // RescanSelectors receives the new selector before the tree update is prepared
                    // at selectorRoot.
                    RescanSelectors(Selector);
                    PrepareTreeUpdate(selectorRoot, Selector);
                    return;
                }
            }
            throw new AlfaSolutionException (pasteErrorMsg);
        }
        /// <summary>
        /// Handles two kinds of paste onto a selector node. A TorlafenSelectorDef replaces the
        /// whole selector after confirmation. A TorlafenSelectorClassEntry is added as a new class
        /// entry without confirmation. Whichever of the two comes first in the XML wins.
        /// </summary>
        void PasteInSelectorDef (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            // The selector is edited in place; its name and tech info are captured before ReadXml
            // so a full replace keeps this selector's name.
            var Selector = (AlfaSelectorDef)aNode.Tag;
            var oldName = Selector.Name;
            var oldTechInfo = new IxviDexInfo(Selector.TechInfo);

            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "AlfaSelectorDef")
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the selector definition?");
                            return;
                        }

                        Selector.ReadXml(xmlReader);
                        Selector.Name = oldName;
                        // The saved tech info is put back in place of the pasted one and then
                        // marked as changed.
                        Selector.TechInfo = oldTechInfo;
                        Selector.TechInfo.ChangeTechInfo();
                        Selector.RenameView();
                        if (IsDesignLightMode)
                        {
                            Selector.Accessibility = AlfaAccessibility.Protected;
                            Selector.Visibility = Visibility.Visible;
                        }

                        SetChanges(Selector);
                        RescanSelectors(Selector);
                        PrepareTreeUpdate(selectorRoot, Selector);
                        return;
                    }

                    // A class entry paste needs no confirmation because it adds rather than
                    // replaces; a duplicate is rejected before anything is changed.
                    if (xmlReader.Name == "AlfaSelectorClassEntry")
                    {
                        var ClsEntry = new AlfaSelectorClassEntry();
                        ClsEntry.ReadXml(xmlReader);
                        if (Selector.ClassEntries.Contains(ClsEntry))
                            throw new AlfaSolutionException(String.Format(Tr.Translate("Selector already contains entry for class {0}"), ClsEntry.ClassName));

                        // RenameView is called with the entry before the entry is added to
                        // ClassEntries.
                        Selector.RenameView(ClsEntry);
                        Selector.ClassEntries.Add(ClsEntry);
                        
                        SetChanges(Selector);
                        CreateSelectorClassEntryNode(aNode, ClsEntry, ClsEntry);
                        // Here the tree update is anchored at this selector node, whereas a full
                        // replace above anchors it at selectorRoot.
                        PrepareTreeUpdate(aNode, Selector);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException (pasteErrorMsg);
        }
        /// <summary>
        /// Replaces the class entry shown by this node with a pasted AlfaSelectorClassEntry, after
        /// confirmation. The owning selector comes from the parent node's Tag. Pasting an entry for
        /// this entry's own class, or for a class not yet in the selector, is allowed; pasting one
        /// for a class held by a different entry throws.
        /// </summary>
        void PasteInSelectorClassEntry (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var Selector = (AlfaSelectorDef)aNode.Parent.Tag;
            var ClsEntry = (AlfaSelectorClassEntry)aNode.Tag;
            var oldName = Selector.Name;


            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "AlfaSelectorClassEntry")
                {
                    AlfaSelectorClassEntry SelClsEntry = new AlfaSelectorClassEntry();
                    SelClsEntry.ReadXml(xmlReader);
                    // Example: the node holds the entry for class A and the selector also has one
                    // for B. A pasted entry for A finds this same entry and passes, one for B
                    // finds the other entry and throws, and one for C finds nothing and passes.
                    var SelClsEntryOld = Selector.ClassEntries.FindByClassName(SelClsEntry.ClassName);
                    if (SelClsEntryOld != null && SelClsEntryOld != ClsEntry)
                        throw new AlfaSolutionException(String.Format(Tr.Translate("Selector already contains entry for class {0}"), SelClsEntry.ClassName));

                    // The duplicate check comes before the confirmation, so a conflicting paste
                    // fails at once without asking.
                    if (String.IsNullOrWhiteSpace(ev.Result))
                    {
                        ev.Message = Tr.Translate("Would you like to replace the class entry definition?");
                        return;
                    }
                    // The old entry is removed and the new object added rather than edited in
                    // place, so the entry's place in ClassEntries follows Add, not its old
                    // position.
                    Selector.ClassEntries.Remove(ClsEntry);
                    Selector.ClassEntries.Add(SelClsEntry);
                    Selector.RenameView(SelClsEntry);

                    // The node's Tag is switched to the new object so later commands on this node
                    // act on it; otherwise the node would still hold the removed entry.
                    aNode.Tag = SelClsEntry;
                    SetChanges(Selector);
                    aNode.Text = SelClsEntry.ClassName;
                    // The node's children are rebuilt for the new entry before the tree update.
                    BuildSelectorClassEntryNode(aNode, Selector);
                    PrepareTreeUpdate(aNode, SelClsEntry);
                    return;
                }
            }
            throw new AlfaSolutionException (pasteErrorMsg);
        }
        /// <summary>
        /// Pastes every VisualizationItem element in the XML as a new item of the view manager, not
        /// just the first. Each item gets a unique name, the group passed in as aGroup, created
        /// tech info and its own child node under this node. The exception is thrown only when no
        /// item was found at all.
        /// </summary>
        void PasteInVisualizationItemRoot (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode, string aGroup)
        {
            var res = ModelSource.ViewManager;
            var result = false;
            while (xmlReader.Read ())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "VisualizationItem")
                {
                    VisualizationItem visualItem = new VisualizationItem();
                    visualItem.ReadXml(xmlReader);
                    visualItem.Name = res.GetVisualizationItemUniqueName(visualItem.Name);
                    visualItem.Group = aGroup;
                    visualItem.TechInfo.ChangeTechInfoAsCreated();
                    res.VisualizationItems.Add(visualItem);
                    // Sorting after each add keeps the list ordered while several items are pasted
                    // in one call.
                    res.VisualizationItems.Sort();
                    if (IsDesignLightMode)
                    {
                        visualItem.Accessibility = AlfaAccessibility.Protected;
                        visualItem.Visibility = Visibility.Visible;
                    }

                    SetChanges(visualItem);
                    CreateVisualizationItemNode(aNode, visualItem, visualItem);
                    PrepareTreeUpdate(aNode, visualItem);
                    // The loop keeps reading instead of returning, so later elements are handled
                    // too.
                    result = true;

                }
            }
            if (! result)
                throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Replaces the visualization item shown by this node with the pasted one, in place and
        /// after confirmation. The item keeps its name and its tech info, which is then marked as
        /// changed, and the node is rebuilt from the new contents.
        /// </summary>
        void PasteInVisualizationItem (PresentationEvent ev, XmlReader xmlReader, AlfaExplNode aNode)
        {
            var VisualItem = (VisualizationItem)aNode.Tag;
            var oldName = VisualItem.Name;
            var oldTechInfo = new IxviDexInfo(VisualItem.TechInfo);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name == "VisualizationItem")
                    {
                        if (String.IsNullOrWhiteSpace(ev.Result))
                        {
                            ev.Message = Tr.Translate("Would you like to replace the visualization item definition?");
                            return;
                        }

                        // Fields read from the pasted XML overwrite this item's; the name and tech
                        // info are restored on the next lines.
                        VisualItem.ReadXml(xmlReader);
                        VisualItem.Name = oldName;
                        VisualItem.TechInfo = oldTechInfo;
                        VisualItem.TechInfo.ChangeTechInfo();
                        if (IsDesignLightMode)
                        {
                            VisualItem.Accessibility = AlfaAccessibility.Protected;
                            VisualItem.Visibility = Visibility.Visible;
                        }

                        SetChanges(VisualItem);
                        BuildVisualizationItemNode(aNode, VisualItem, VisualItem);
                        PrepareTreeUpdate(aNode, VisualItem);
                        return;
                    }
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Replaces a condition in place with the first pasted Condition element, keeping its name
        /// and tech info. It takes no event and asks no confirmation, so the replace happens at
        /// once.
        /// </summary>
        void PasteInCondition (XmlReader xmlReader, AlfaExplNode aNode)
        {
            var res = ms.ViewManager;
            var ConditionDef = (AlfaConditionDef)aNode.Tag;
            var oldName = ConditionDef.Name;
            var oldTechInfo = new IxviDexInfo(ConditionDef.TechInfo);

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Condition")
                {
                    ConditionDef.ReadXml(xmlReader);
                    ConditionDef.Name = oldName;
                    ConditionDef.TechInfo = oldTechInfo;
                    ConditionDef.TechInfo.ChangeTechInfo();
                    if (IsDesignLightMode)
                    {
                        ConditionDef.Accessibility = AlfaAccessibility.Protected;
                        ConditionDef.Visibility = Visibility.Visible;
                    }

                    SetChanges(ConditionDef);
                    // No tree update is prepared here; only SetPropertyGridObject is called with
                    // the node.
                    SetPropertyGridObject(aNode);
                    return;
                }
            }
            throw new AlfaSolutionException(pasteErrorMsg);
        }

        /// <summary>
        /// Adds every Condition element in the XML to the view manager's conditions, each with a
        /// unique name and created tech info. No tree node is created here. The exception is thrown
        /// only when no condition was found.
        /// </summary>
        void PasteInConditionsRoot (XmlReader xmlReader)
        {
            var res = ms.ViewManager;
            bool result = false;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Condition")
                {
                    AlfaConditionDef condition = new AlfaConditionDef();
                    condition.ReadXml(xmlReader);
                    if (IsDesignLightMode)
                    {
                        condition.Accessibility = AlfaAccessibility.Protected;
                        condition.Visibility = Visibility.Visible;
                    }

                    // Each condition is added before the next one is named, so a later one is
                    // named against a list that already holds the earlier ones.
                    condition.Name = res.Conditions.GetUniqueName(condition.Name);
                    condition.TechInfo.ChangeTechInfoAsCreated();
                    res.Conditions.Add(condition);

                    SetChanges(condition);
                    result = true;
                }
            }
            if (!result)
                throw new AlfaSolutionException(pasteErrorMsg);
        }
        #endregion

        #region Menu commands

        /// <summary>
        /// Creates an empty selector named uniquely from the base Selector_, with a value from
        /// AlfaGuid.New as its Guid, adds it to the view manager and passes it to RescanSelectors
        /// and PrepareTreeUpdate.
        /// </summary>
        void CmNewSelector (PresentationEvent ev)
        {
            state.Clear ();
            try
            {
                var res = ModelSource.ViewManager;
                var curNode = SelectedNode;
                var aSelector = new AlfaSelectorDef();
                aSelector.Name = res.GetSelectorUniqueName("Selector_");
                aSelector.Guid = AlfaGuid.New();
                res.Selectors.Add(aSelector);

                SetChanges(aSelector);
                if (IsDesignLightMode)
                {
                    aSelector.Accessibility = AlfaAccessibility.Protected;
                    aSelector.Visibility = Visibility.Visible;
                }

                RescanSelectors(aSelector);
                PrepareTreeUpdate (selectorRoot, aSelector);
            }
            catch (System.Exception e)
            {
                state.SetError (e);
            }
        }

        /// <summary>
        /// Adds a class entry to the selector held in the selected node's Tag and gives it a
        /// default search view. The class name is read from the context value for tmpInstance; an
        /// empty or blank name ends the command with nothing changed. The view gets a top panel
        /// holding a search edit and a submit button, and below it a dataset presentation that
        /// fills the rest.
        /// </summary>
        void CmNewSelectorClassEntry(PresentationEvent ev)
        {
            var curNode = SelectedNode;
            try
            {
                var selector = curNode.Tag as AlfaSelectorDef;
                var res = ModelSource.ViewManager;

                var objName = ModelSource.Context.GetStrValue(tmpInstance, "String");
                if (String.IsNullOrWhiteSpace(objName))
                    return;

                var classEntry = new AlfaSelectorClassEntry(objName);
                
                // The entry's own class is also its first selectable class.
                classEntry.SelectableClasses.Add(objName);
                
                selector.ClassEntries.Add(classEntry);
                // SetChanges runs once the entry is in the selector; the view built below is
                // attached to the same entry object afterwards.
                SetChanges(selector);

                classEntry.ViewDef = new AlfaViewDef();
                classEntry.ViewDef.Accessibility = AlfaAccessibility.Protected;
                classEntry.ViewDef.Visibility = Visibility.Visible;
                classEntry.ViewDef.Type = AlfaViewDef.Types.GraphicView;
                classEntry.ViewDef.DesignType = AlfaViewDef.DesignTypes.Undefined;
                // The view is named with a value from AlfaGuid.New rather than a readable name.
                classEntry.ViewDef.Name = AlfaGuid.New();
                classEntry.ViewDef.OwnerTag = selector;
                classEntry.ViewDef.SaveContext = true;
                classEntry.ViewDef.AssemblyName = "PelleTro";
                classEntry.ViewDef.AssemblyClass = "ITPlanSolution.CustomSelector_ViewHandler";
                classEntry.ViewDef.Methods.Add(new AlfaMethod ("OnEnterView", "OnEnterView"));
                if (!ms.ExpandManager.IsDeveloper)
                {
                    classEntry.ViewDef.Accessibility = AlfaAccessibility.Protected;
                    classEntry.ViewDef.Visibility = Visibility.Visible;
                }

                var panel1 = new AlfaControlDef();
                panel1.Name = "Panel1";
                panel1.Type = "Panel";
                panel1.TabIndex = 0;
                // The panel docks to the top with a height of 60 and holds the edit and the button
                // on one row at Top 18.
                panel1.Height = 60;
                panel1.Dock = "Top";
                panel1.Collapsable = true;
                panel1.HasClearButton = true;
                classEntry.ViewDef.Controls.Add(panel1);

                // The edit spans Left 0 to 200 and the button starts at Left 210 with width 80, so
                // the two sit side by side with a 10-unit gap and the row ends at 290.
                var aEdit = new AlfaControlDef();
                aEdit.Name = "@aName";
                aEdit.Type = "Edit";
                aEdit.TabIndex = 0;
                aEdit.AllowClearValue = true;
                aEdit.Caption = "Search for";
                aEdit.Height = 20;
                aEdit.Width = 200;
                aEdit.Left = 0;
                aEdit.Top = 18;
                aEdit.ValueType = AlfaValueType.String;
                panel1.Controls.Add(aEdit);

                var btn = new AlfaControlDef();
                btn.Name = "btnSubmit";
                btn.Type = "Button";
                btn.Submit = true;
                btn.Caption = "Update";
                btn.TabIndex = 1;
                btn.Height = 20;
                btn.Width = 80;
                btn.Left = 210;
                btn.Top = 18;
                btn.DefaultButton = true;
                panel1.Controls.Add(btn);

                // The panel1 variable is reused for the second top-level control; the first panel
                // is already held in Controls, so reassigning the variable does not remove it.
                panel1 = new AlfaControlDef();
                panel1.Name = "dsSimple1";
                panel1.Type = "Presentation";
                panel1.SubType = "DataSet";
                panel1.Dock = "Fill";
                // TabIndex 1 comes after the top panel's TabIndex 0.
                panel1.TabIndex = 1;
                panel1.RefreshOnSubmit = true;
                panel1.Methods.Add(new AlfaMethod("OnGetCustomSqlDataSet", "OnGetPresentationData"));
                panel1.Methods.Add(new AlfaMethod("OnBeforeNavigate", "OnBeforeNavigate"));
                panel1.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
                // The dataset starts with an empty Query.
                panel1.XmlDef = "<DataSetDef Query=\"\" />";
                classEntry.ViewDef.Controls.Add(panel1);
                

                // The selector node is rebuilt with the new entry, then the tree update is
                // prepared on the same node.
                BuildSelectorNode(curNode, classEntry);
                PrepareTreeUpdate(curNode, classEntry);

            }
            catch (Exception e)
            {
                state.SetError(e);
            }
        }

        /// <summary>
        /// Duplicates the selected XML object as a new one. It gets a unique name and fresh created
        /// tech info. This assumes the node's Tag is a TorlafenXmlObject; any other Tag makes the
        /// cast fail, and the error goes into state.
        /// </summary>
        void CmNewXMLObjectAsCopy(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                var res = ModelSource.ViewManager;
                var curNode = SelectedNode;
                var aXmlObject = new AlfaXmlObject((AlfaXmlObject)(SelectedNode.Tag));
                aXmlObject.Name = res.GetXmlObjectUniqueName(aXmlObject.Name);
                aXmlObject.TechInfo.ChangeTechInfoAsCreated();
                if (IsDesignLightMode)
                {
                    aXmlObject.Accessibility = AlfaAccessibility.Protected;
                    aXmlObject.Visibility = Visibility.Visible;
                }

                res.XmlObjects.Add(aXmlObject);
                // Sorting after the add keeps the XML object list ordered before the rescan and
                // tree update at xmlObjectRoot.
                res.XmlObjects.Sort();


                SetChanges(aXmlObject);
                RescanXmlObjects(aXmlObject);
                PrepareTreeUpdate(xmlObjectRoot, aXmlObject);
            }
            catch (System.Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Creates a new XML object whose group and name depend on the selected node. Under a node
        /// tagged XmlObjectGroup the group is the node's text. Under a solution manager definition
        /// the group is SolutionManagers, and the name and default XmlDef come from the manager's
        /// code class when it loads. Under any other node the group is left as constructed.
        /// </summary>
        void CmNewXmlObject (PresentationEvent ev)
        {
            state.Clear ();
            try
            {
                var res = ModelSource.ViewManager;
                var curNode = SelectedNode;
                var aXmlObject = new AlfaXmlObject();
                if (IsDesignLightMode)
                {
                    aXmlObject.Accessibility = AlfaAccessibility.Protected;
                    aXmlObject.Visibility = Visibility.Visible;
                }

                // This default name stays unless the solution manager branch below replaces it.
                aXmlObject.Name = res.GetXmlObjectUniqueName("XmlObject");

                if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "XmlObjectGroup")
                {
                    aXmlObject.Group = SelectedNode.Text;
                }
                else if (SelectedNode.Tag is AlfaSolutionManagerDef)
                {
                    aXmlObject.Group = "SolutionManagers";
                    // Failures while loading the manager's code are logged at debug level and
                    // swallowed, so the object is still created with whatever name and XmlDef were
                    // set before the failure.
                    try
                    {
                      var aDef = (AlfaSolutionManagerDef)SelectedNode.Tag;
                        var codeHandler = new AlfaScriptCodeHandler();
                        codeHandler.AssemblyName = aDef.AssemblyName;
                        codeHandler.AssemblyClass = aDef.AssemblyClass;
                        codeHandler.LoadMethods(null);
                        codeHandler.InitCodeExecutor(ms.AssemblyManager);
                        // The object is named after the loaded class when there is one, or else
                        // after the manager definition's name.
                        if (codeHandler.CodeExecutor != null && codeHandler.CodeExecutor.AssemblyClass != null)
                        {
                            aXmlObject.Name = res.GetXmlObjectUniqueName(codeHandler.CodeExecutor.AssemblyClass.Name);
                        }
                        else
                        {
                            aXmlObject.Name = res.GetXmlObjectUniqueName(aDef.Name);
                        }
                        // The default XML comes from the method FindMethod returns for the names
                        // GetDefaultXmlDef and OnGetDefaultXmlDef, run with no arguments and
                        // expected to return a string.
                        var aMtd = codeHandler.FindMethod("GetDefaultXmlDef", "OnGetDefaultXmlDef");
                        if (aMtd != null)
                        {
                            aXmlObject.XmlDef = (string)codeHandler.Execute(ms.Context, aMtd.MethodInfo, new object[0], typeof(string));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteDebug(LogSubjects.UserLogon, ex.Message, ex);
                    }

                    // When no default XML was obtained, including after a swallowed failure,
                    // XmlDef is set to an empty string.
                    if (aXmlObject.XmlDef == null)
                    {
                        aXmlObject.XmlDef = "";
                    }
                }

                res.XmlObjects.Add(aXmlObject);
                res.XmlObjects.Sort();


                SetChanges(aXmlObject);
                RescanXmlObjects(aXmlObject);
                PrepareTreeUpdate(xmlObjectRoot, aXmlObject);
            }
            catch (System.Exception e)
            {
                state.SetError (e);
            }

            var Node = SelectedNode;
        }

        /// <summary>
        /// Builds the selected XML object's XSD from its XML template. Nothing happens, and no
        /// change is recorded, when the node holds no AlfaXmlObject or the template is null or
        /// empty.
        /// </summary>
        void CmGenerateXsdFromXmlTemplate (PresentationEvent ev)
        {
            state.Clear ();
            try
            {
                var res = ModelSource.ViewManager;
                var node = SelectedNode;
                var curXmlObject = node.Tag as AlfaXmlObject;
                if (curXmlObject == null)
                    return;
                if (!string.IsNullOrEmpty (curXmlObject.XmlTemplate))
                {
                    curXmlObject.XmlXsd = XmlSerializableUtils.GenerateXSDFromXml (curXmlObject.XmlTemplate);
                    SetChanges (curXmlObject);
                    PrepareTreeUpdate (node, curXmlObject);
                }
            }
            catch (System.Exception e)
            {
                state.SetError (e);
            }
        }

        /// <summary>
        /// Copies the selected XML object's template into its XmlDef. The template is copied as it
        /// is, even when null or empty, and the change is recorded whenever the node holds an
        /// AlfaXmlObject.
        /// </summary>
        void CmSetFromXmlTemplate(PresentationEvent ev)
        {
            state.Clear();
            try
            {
                var node = SelectedNode;
                var curXmlObject = SelectedNode.Tag as AlfaXmlObject;
                if (curXmlObject == null)
                    return;
                curXmlObject.XmlDef = curXmlObject.XmlTemplate;
                SetChanges(curXmlObject);
                PrepareTreeUpdate(node, curXmlObject);
            }
            catch (System.Exception e)
            {
                state.SetError(e);
            }
        }
        /// <summary>
        /// Creates a new HTML template visualization item and hands it to NewVisualizationItem.
        /// </summary>
        void CmNewHTMLTemplate (PresentationEvent ev)
        {
            state.Clear ();
            try
            {
                var res = ModelSource.ViewManager;
                var curNode = SelectedNode;
                var item = new VisualizationItem();
                // Type is set before naming because GetVisualizationItemUniqueName here also takes
                // the type.
                item.Type = VisualizationItem.Types.HtmlTemplate;
                item.Name = res.GetVisualizationItemUniqueName("HTMLTemplate", item.Type);
                NewVisualizationItem(item);
            }
            catch (System.Exception e)
            {
                state.SetError (e);
            }
        }

        #endregion
    }

}
