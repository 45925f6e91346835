/*
 * Context-menu command handlers for a designer tree of presentation-model objects: wizards with
 * their steps, conditions, actions and checks, GUI schemes, text templates, visualization items,
 * icon groups and icon designer documents. Most handlers read SelectedNode and its Tag to find the
 * object to act on. They then change that object or one of the view manager's collections. Next
 * they update the tree, either by adding one node or by rescanning a branch, and they call
 * SetChanges so the edit is recorded. In the light designer mode, many new objects are forced to
 * Private accessibility and Visible visibility. Several handlers catch any exception and show it
 * in a dialog instead of propagating it.
 */
using System;
using QuanoLix;
using AlfaCore;
using BellaTra;
using ZendeLin;
using System.Windows.Forms;
using System.Xml;
using ObdaLix;
using System.Text;
using System.ComponentModel;
using FlexCel.Core;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design.Serialization;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region Wizards

        /// <summary>
        /// Lets the user pick a class, then creates a wizard for it under the selected node. In
        /// design mode every class name is offered; otherwise the list comes from
        /// GetAllClassNames(false, true). Cancelling, selecting nothing or picking a name that
        /// FindClassByName cannot resolve ends the command with no change.
        /// </summary>
        void CmNewWizard(AlfaUniEntry entry)
        {
            if (SelectedNode == null) return;

            //----- Select Class -----
            AlfaObjSelectComboDlg dialog = new AlfaObjSelectComboDlg();
            dialog.Text = Tr.Translate("Select Class");
            AlfaStrArray classes = null;
            if (IsDesignMode)
                classes = MS.GetAllClassNames();
            else
                classes = MS.GetAllClassNames(false, true);
            classes.Sort();
            dialog.Items = classes;
            DialogResult res = dialog.ShowDialog();
            dialog.Dispose();
            if (res != DialogResult.OK || dialog.SelectionCount == 0) return; //Cancel
            string className = (string)dialog.Selection[0];
            AlfaClass aClass = MS.FindClassByName(className);
            if (aClass == null) return;

            //-------------------------
            string groupName = "";
            // Group nodes are marked by the string tag "WizardGroup" and show the group name as
            // their text. When any other node is selected, the wizard gets an empty group name.
            if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "WizardGroup")
                groupName = SelectedNode.Text;

            AlfaViewManager vm = VM;
            AlfaWizardDef wizard = CreateWizard(className, groupName);

            wizard.TechInfo.ChangeTechInfoAsCreated();
            // The new node is built under the selected node and then made the selected node
            // explicitly, so the user lands on the wizard just created.
            TreeNode n = CreateWizardNode(SelectedNode, wizard, wizard);
             
            SelectedNode = n;
            SetChanges(wizard);
        }

        void CmNewWizardAsCopy(AlfaUniEntry entry)
        {
            // This relies on the selected node's tag being a TorlafenWizardDef. A wrong tag or a
            // null selection throws, and the error is shown instead of being propagated.
            try
            {
                //-------------------------
                AlfaViewManager vm = VM;
                //Wizard kopieren
                AlfaWizardDef wizard = new AlfaWizardDef((AlfaWizardDef) SelectedNode.Tag);
                // The copy gets a fresh Guid so it is a distinct wizard. Its name is then made
                // unique starting from the copied name, because the original still exists in
                // vm.Wizards.
                wizard.Guid = AlfaGuid.New();
                wizard.Name = vm.GetWizardUniqueName(wizard.Name);

                //Technische Informationen setzen
                wizard.TechInfo.ChangeTechInfoAsCreated();

                //falls im Light-Designer, dann Accessibilty auf Private; Visibility auf Visible setzen
                if (IsDesignLightMode)
                {
                    wizard.Accessibility = AlfaAccessibility.Private;
                    wizard.Visibility = Visibility.Visible;
                }

                // The list is sorted right after the add, so the copy's position depends on the
                // sort and not on insertion order. For that reason the whole wizard branch is
                // rescanned rather than one node being inserted.
                vm.Wizards.Add(wizard);
                vm.Wizards.Sort();

                // BeginUpdate and EndUpdate bracket the rescan and the expansion of the wizard
                // root. RescanWizards receives the copy so that it can be the node brought into
                // focus.
                BeginUpdate();
                RescanWizards(wizard);
                wizardRoot.Expand();
                EndUpdate();
                SetChanges(wizard);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }
        /// <summary>
        /// Adds a step either to the wizard itself or, when a step is selected, as a child of that
        /// step, so steps can nest. GetWizardNode resolves the owning wizard from either kind of
        /// node. The name comes from the wizard's GetUniqueStepName, and the wizard, not the step,
        /// is marked changed.
        /// </summary>
        void CmNewWizardStep(AlfaUniEntry entry)
        {
            if (SelectedNode == null) return;
            if (!(SelectedNode.Tag is AlfaWizardDef) && !(SelectedNode.Tag is AlfaWizardStep)) return;

            //-------------------------
            AlfaViewManager vm = VM;
            AlfaWizardDef wizard = (AlfaWizardDef) GetWizardNode(SelectedNode).Tag;
            AlfaWizardStep step = new AlfaWizardStep();
            step.Name = wizard.GetUniqueStepName();

            // The tag was checked above to be one of the two types, so exactly one of these
            // branches runs.
            if(SelectedNode.Tag is AlfaWizardDef)
                wizard.Steps.Add(step);
            if (SelectedNode.Tag is AlfaWizardStep)
                ((AlfaWizardStep)SelectedNode.Tag).Steps.Add(step);

            TreeNode node = CreateWizardStepNode(SelectedNode, step, step);
            SetChanges(wizard);
        }

        /// <summary>
        /// Opens the XML editor on the step's "HeaderHtml" property. The owning wizard is stored as
        /// UserData because the change handler needs it to mark the wizard as changed. If
        /// OpenXmlEditor returns null, no handler is attached.
        /// </summary>
        void CmWizardStepHeaderXmlEdit(AlfaUniEntry entry)
        {
            if (SelectedNode == null) return;

            if (!(SelectedNode.Tag is AlfaWizardStep)) return;

            //Get current wizard
            AlfaViewManager vm = VM;
            AlfaWizardDef wizard = (AlfaWizardDef) GetWizardNode(SelectedNode).Tag;

            //Get current step
            AlfaWizardStep step = (AlfaWizardStep) SelectedNode.Tag;

            //----- Open Xml Editor -----
            AlfaXmlEditor xmlEditor = OpenXmlEditor(step, step.Name, "HeaderHtml");
            if(xmlEditor != null)
            {
                xmlEditor.UserData = wizard;
                // A handler is attached each time this command opens an editor.
                // WizardStepHtmlChanged then runs on every XML change in that editor.
                xmlEditor.OnXMLChanged += new AlfaXmlEditor.AlfaXmlEditorOnXMLChangedEventHandler(WizardStepHtmlChanged);
            }
        }

        /// <summary>
        /// Runs when the step's header XML is edited. It flags the expand manager as changed and
        /// reports the wizard stored in UserData to the view manager, so the edit counts against
        /// the wizard.
        /// </summary>
        void WizardStepHtmlChanged(object sender, System.EventArgs args)
        {
            //The xml has changed
            AlfaXmlEditor xmlEditor = (AlfaXmlEditor)sender;
            AlfaWizardStep step = (AlfaWizardStep)xmlEditor.XmlObject;
            AlfaWizardDef wizard = (AlfaWizardDef)xmlEditor.UserData;

            ms.ExpandManager.Changed = true;
            ms.ViewManager.ChangeObject(wizard);
        }
        /// <summary>
        /// Same flow as the step header editor, but for the visualization item's "Content"
        /// property. Here UserData is the item itself, so the change handler reports the item.
        /// </summary>
        void CmEditVisualizationItemHtml(AlfaUniEntry entry)
        {
            if (SelectedNode == null) return;

            if (!(SelectedNode.Tag is QuanoLix.VisualizationItem)) return;

            //Get current item
            QuanoLix.VisualizationItem item = (QuanoLix.VisualizationItem)SelectedNode.Tag;

            //----- Open Xml Editor -----
            AlfaXmlEditor xmlEditor = OpenXmlEditor(item, item.Name, "Content");
            if (xmlEditor != null)
            {
                xmlEditor.UserData = item;
                xmlEditor.OnXMLChanged += new AlfaXmlEditor.AlfaXmlEditorOnXMLChangedEventHandler(VisualizationItemHtmlChanged);
            }
        }

        void VisualizationItemHtmlChanged(object sender, System.EventArgs args)
        {
            //The xml has changed
            AlfaXmlEditor xmlEditor = (AlfaXmlEditor)sender;
            QuanoLix.VisualizationItem item = (QuanoLix.VisualizationItem)xmlEditor.UserData;

            ms.ExpandManager.Changed = true;
            ms.ViewManager.ChangeObject(item);
        }
        #endregion

        #region GuiSchemes

        /// <summary>
        /// Sorts the schemes first, so the nodes are added under styleRoot in sorted order. The
        /// node whose scheme is aSelObj gets selected.
        /// </summary>
        void CreateGuiSchemes(object aSelObj)
        {
            VM.GuiSchemes.Sort();
            for (int i = 0; i < VM.GuiSchemes.Count; i++)
                CreateGuiSchemeNode(VM.GuiSchemes[i], aSelObj);
        }

        TreeNode CreateGuiSchemeNode(AlfaGuiScheme aScheme, object aSelObj)
        {
            //create node
            string nodeName = aScheme.Default ? Tr.TranslateMM("Default Scheme") : aScheme.Name;
            TreeNode node = styleRoot.Nodes.Add(nodeName);
            node.Tag = aScheme;            
                    
            // The image key is built from the lowercased accessibility name. For example, Private
            // gives "GuiScheme_private".
            node.ImageKey = "GuiScheme_" + aScheme.Accessibility.ToString().ToLower();
            node.SelectedImageKey = "GuiScheme_" + aScheme.Accessibility.ToString().ToLower();

            // aSelObj is typed object, so this is a reference comparison: only the very same
            // scheme instance is selected, expanded and scrolled into view.
            if (aScheme == aSelObj)
            {
                SelectedNode = node;
                node.Expand();
                node.EnsureVisible();
            }

            return node;
        }

        /// <summary>
        /// Resets the selected scheme to default settings but keeps its default flag, name,
        /// accessibility and visibility. A freshly constructed scheme with the same name is
        /// serialized and read back into the existing instance. That instance is what the node and
        /// VM.GuiSchemes hold, so no references need replacing.
        /// </summary>
        void CmGuiSchemeReset(AlfaUniEntry entry)
        {

            if (SelectedNode == null || !(SelectedNode.Tag is AlfaGuiScheme)) return;

            if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to reset the style to the default values?"))) return;

            AlfaGuiScheme scheme = (SelectedNode.Tag as AlfaGuiScheme);
            bool isDefault = scheme.Default;
            AlfaAccessibility access = scheme.Accessibility;
            Visibility visibility = scheme.Visibility;
            string name = scheme.Name;
            string xml = (new AlfaGuiScheme(scheme.Name)).WriteXml();
            // ReadXml overwrites the scheme's settings. The four saved values are restored only
            // after it, because restoring them earlier would be lost.
            scheme.ReadXml("AlfaGuiScheme", xml);
            scheme.Default = isDefault;
            scheme.Name = name;
            scheme.Accessibility = access;
            scheme.Visibility = visibility;

            SetChanges(scheme);
        }

        /// <summary>
        /// Creates a new scheme that starts as a copy of the current scheme's settings, made by an
        /// XML round trip, under a newly generated name. The copy is never the default.
        /// </summary>
        void CmCreateGuiScheme(AlfaUniEntry entry)
        {

            //Generate new scheme with unique name
            string newName = AlfaGuiScheme.GetNewName();
            AlfaGuiScheme scheme = new AlfaGuiScheme("");
            string xml = AlfaGuiScheme.CurrentScheme.WriteXml();
            scheme.ReadXml("AlfaGuiScheme", xml);
            scheme.TechInfo.ChangeTechInfoAsCreated();

            // Default and Name are set after ReadXml, so whatever the copied XML held for them is
            // replaced.
            scheme.Default = false;
            scheme.Name = newName;

            if (IsDesignLightMode)
            {
                scheme.Accessibility = AlfaAccessibility.Private;
                scheme.Visibility = Visibility.Visible;
            }

            VM.GuiSchemes.Add(scheme); //Hier reihenfolge nicht sortieren
            SetChanges(scheme);

            //Create node
            CreateGuiSchemeNode(scheme, scheme);

        }
        #endregion
        #region WizardEntries
        /// <summary>
        /// The selected node is expected to sit directly below a step node, and the step is taken
        /// from its parent's tag. A new check goes into the step's CheckEntries, and its node is
        /// created under the selected node.
        /// </summary>
        void CmNewWizardCheckEntry(AlfaUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is AlfaWizardStep)) return;

            //Get current wizard
            AlfaWizardDef wizard = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

            //create check and add it to check entries of step
            AlfaWizardStep step = (AlfaWizardStep)SelectedNode.Parent.Tag;
            AlfaWizardCheck check = new AlfaWizardCheck();
            step.CheckEntries.Add(check);

            // set changes for the object
            SetChanges(wizard);

            BeginUpdate();
            CreateWizardCheckNode(SelectedNode, check, check);
            EndUpdate();
        }

        void CmNewWizardPrecondition(AlfaUniEntry entry)
        {
            // This command and the three action commands below use the same guard and the same
            // lookup of the step from the parent node. Only the list they add to differs.
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is AlfaWizardStep)) return;

            //Get current wizard
            AlfaWizardDef wizard = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

            //create condition and add it to preconditions of step
            AlfaWizardStep step = (AlfaWizardStep)SelectedNode.Parent.Tag;
            AlfaWizardCondition cond = new AlfaWizardCondition();
            step.PreConditions.Add(cond);

            //Select node
            BeginUpdate();
            CreateWizardConditionNode(SelectedNode, cond, cond);
            EndUpdate();

            //set changes for the object
            SetChanges(wizard);
        }

        void CmNewWizardOnEnterStepAction(AlfaUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is AlfaWizardStep)) return;

            //Get current wizard
            AlfaWizardDef wizard = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

            //create action and add it to on enter step action of step
            AlfaWizardStep step = (AlfaWizardStep)SelectedNode.Parent.Tag;
            AlfaWizardAction action = new AlfaWizardAction();
            // The event type is set to match the list: StepEntered goes into PreActions,
            // StepExited into PostActions and StepCanceled into CancelActions.
            action.EventType = WizardActionEventType.StepEntered;
            step.PreActions.Add(action);

            //Select node
            BeginUpdate();
            CreateWizardActionNode(SelectedNode, action, action);
            EndUpdate();

            //set changes for the object
            SetChanges(wizard);
        }

        void CmNewWizardOnExitStepAction(AlfaUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is AlfaWizardStep)) return;

            //Get current wizard
            AlfaWizardDef wizard = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

            //create action and add it to on exit step action of step
            AlfaWizardStep step = (AlfaWizardStep)SelectedNode.Parent.Tag;
            AlfaWizardAction action = new AlfaWizardAction();
            action.EventType = WizardActionEventType.StepExited;
            step.PostActions.Add(action);

            //Select node
            BeginUpdate();
            CreateWizardActionNode(SelectedNode, action, action);
            EndUpdate();

            //set changes for the object
            SetChanges(wizard);
        }

        void CmNewWizardOnCancelStepAction(AlfaUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is AlfaWizardStep)) return;

            //Get current wizard
            AlfaWizardDef wizard = (AlfaWizardDef)GetWizardNode(SelectedNode).Tag;

            //create action and add it to cancel actions of step
            AlfaWizardStep step = (AlfaWizardStep)SelectedNode.Parent.Tag;
            AlfaWizardAction action = new AlfaWizardAction();
            action.EventType = WizardActionEventType.StepCanceled;
            step.CancelActions.Add(action);

            //Select node
            BeginUpdate();
            CreateWizardActionNode(SelectedNode, action, action);
            EndUpdate();

            //set changes for the object
            SetChanges(wizard);
        }
        #endregion WizardEntries

        #region Wizard Configuration

        /// <summary>
        /// Unsaved model changes are handled first, and if CheckAndSaveMMChanges returns false
        /// nothing opens. Each top-level step must have a view; the first step without one throws
        /// an exception that names it, and that exception is shown to the user. Only then is the
        /// web design page opened.
        /// </summary>
        protected void CmConfigureWizard(AlfaUniEntry anEntry)
        {
            try
            {
                if (!CheckAndSaveMMChanges()) return;

                AlfaWizardDef wizard = (AlfaWizardDef)SelectedNode.Tag;
                string param;

                //every step needs a view
                for (int i = 0; i < wizard.Steps.Count; i++)
                {
                    AlfaWizardStep step = wizard.Steps[i];
                    if (step.View == "")
                        throw new Exception(string.Format(Tr.Translate("View not defined for step {0}"), step.Name));
                }

                // For example, a wizard "Order" and a user "admin" give the query
                // "?Design_CustomizeWizard=Wizard|Order&UserName=admin".
                param = "Wizard|" + wizard.Name + "&UserName=" + ms.User.Name;
                designManager.OpenWebAppDesignPage("?Design_CustomizeWizard=" + param);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }

        /// <summary>
        /// After confirmation, clears the view scheme of each top-level step in the selected
        /// wizard. Both the view manager and the tree's change tracking are then told about the
        /// wizard.
        /// </summary>
        void CmResetWizardConfiguration(AlfaUniEntry anEntry)
        {
            try
            {
                if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to reset wizard configuration?"))) return;

                AlfaWizardDef wizard = (AlfaWizardDef)SelectedNode.Tag;
                for (int i = 0; i < wizard.Steps.Count; i++)
                    wizard.Steps[i].ClearViewScheme();

                VM.ChangeObject(wizard);
                SetChanges(wizard);
            }
            catch (Exception ex)
            {
                AlfaGui.ShowError(tree, ex);
            }
        }

        #endregion

        #region Menu Commands - Presentation Models - Text Template

        /// <summary>
        /// Creates a text template with a unique name based on "TextTemplate". When a
        /// "TextTemplateGroup" node is selected, the template goes into that group. The list is
        /// sorted and the templates are rescanned with the new item as the one to focus.
        /// </summary>
        void CmNewTextTemplate(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            
            //-------------------------
            AlfaViewManager vm = VM;
            AlfaTextTemplate item = new AlfaTextTemplate();

            item.Name = vm.GetTextTemplateUniqueName("TextTemplate");
            if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "TextTemplateGroup")
                item.Group = SelectedNode.Text;

            item.TechInfo.ChangeTechInfoAsCreated();

            if (IsDesignLightMode)
            {
                item.Accessibility = AlfaAccessibility.Private;
                item.Visibility = Visibility.Visible;
            }

            vm.TextTemplates.Add(item);
            vm.TextTemplates.Sort();

            RescanTextTemplates(item);
            SetChanges(item);
        }

        /// <summary>
        /// The selected node's tag must be a text template. A locale entry named "de-DE" is added,
        /// starting with a copy of the template's current text. It is set Private and Visible in
        /// every mode, not only in the light designer. The local ms shadows the field of the same
        /// name.
        /// </summary>
        void CmNewLocaleTextTemplate(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;

            TreeNode currNode = SelectedNode;
            var ms = MS;

            AlfaTextTemplate item = (AlfaTextTemplate)currNode.Tag;

            AlfaLocaleTextTemplate localeItem = new AlfaLocaleTextTemplate();
            localeItem.Name = "de-DE";
            localeItem.Text = item.Text;
            item.LocaleTexts.Add(localeItem);

            localeItem.Accessibility = AlfaAccessibility.Private;
            localeItem.Visibility = Visibility.Visible;

            RescanTextTemplateNode(currNode);
            SetChanges(item);
        }


        /// <summary>
        /// Sends a test email built from the selected text template, from the current user to the
        /// same user. If the user has no email address, sending goes ahead only when the mail
        /// options override the system mail account with a non-empty value. Otherwise an exception
        /// is thrown, and its message is shown.
        /// </summary>
        private void CmSendTestMail(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            TreeNode currNode = SelectedNode;
            var ms = MS;

            AlfaTextTemplate item = (AlfaTextTemplate)currNode.Tag;

            try
            {
                EMailInfo mail = EMailInfo.CreateEMailInfo(ms);

                //Check empty user
                if (string.IsNullOrEmpty(ms.User.EMail))
                {
                    if (string.IsNullOrEmpty(EMailInfo.GetOverridenValue(mail.EmailOptions, AlfaServerOptions_PropsToOverride.SystemMailAccount))) throw new AlfaCoreException(Tr.Translate("To send the test email, the email of the current user cannot be empty."));
                } 

                // The converter is created for this template and the user's preferred language.
                // The user's reference is registered under the prefix "Person", so the template is
                // rendered against the current user.
                TextTemplateConverter conv = new TextTemplateConverter(ms.Context.ModelSource, item.Name, ms.User.PreferredLanguage);
                conv.AddObjectPrefix(ms.User.Reference, "Person");
                
                mail.FromEMail = ms.User.EMail;
                mail.ToEMail = ms.User.EMail;
                // For example, a caption "Welcome" gives the subject "(Test email) Welcome" before
                // translation. The body and the HTML flag both come from the converter.
                mail.Subject = Tr.Translate("(Test email)") + " " + conv.Caption;
                mail.IsHtml = conv.IsHtml;
                mail.Body = conv.Convert();

                ms.SendMail("", mail);
                AlfaGui.ShowInfo(Tr.Translate("The email has been registered."));
            } catch (Exception ex)
            {
                AlfaGui.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Adds a query to the selected text template. The query takes the template's IsHtml
        /// setting and a unique name based on "Query", and its node is created under the selected
        /// node.
        /// </summary>
        void CmNewTextTemplateQuery(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            TreeNode currNode = SelectedNode;
            var ms = MS;

            AlfaTextTemplate item = (AlfaTextTemplate)currNode.Tag;

            AlfaTextTemplateQuery newItem = new AlfaTextTemplateQuery(item.IsHtml);
            newItem.Name = item.Queries.GetUniqueName("Query");
            item.Queries.Add(newItem);
            CreateTextTemplateQueryNode(currNode, newItem, newItem);
            SetChanges(item);
        }
    #endregion

        #region Visualization Items

        /// <summary>
        /// Each of these three creators sets the type first, because the unique name is computed
        /// per type. The shared work is done in NewVisualizationItem.
        /// </summary>
        void CmNewHTMLTemplate(AlfaUniEntry anEntry)
        {
            QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
            item.Type = QuanoLix.VisualizationItem.Types.HtmlTemplate;
            item.Name = VM.GetVisualizationItemUniqueName("HTMLTemplate", item.Type);

            NewVisualizationItem(item);

        }

        void CmNewStyleSheet(AlfaUniEntry anEntry)
        {
            QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
            item.Type = QuanoLix.VisualizationItem.Types.StyleSheet;
            item.Name = VM.GetVisualizationItemUniqueName("StyleSheet", item.Type);
            item.Content = "";

            NewVisualizationItem(item);
        }

        void CmNewJavaScript(AlfaUniEntry anEntry)
        {
            QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
            item.Type = QuanoLix.VisualizationItem.Types.JavaScript;
            item.Name = VM.GetVisualizationItemUniqueName("JavaScript", item.Type);
            item.Content = "";

            NewVisualizationItem(item);
        }

        /// <summary>
        /// Does nothing when no node is selected, and the prepared item is then dropped. When a
        /// "VisualizationItemGroup" node is selected, it supplies the group. The item is appended
        /// without sorting, and its node is added under the selected node.
        /// </summary>
        void NewVisualizationItem(QuanoLix.VisualizationItem item)
        {
            if (SelectedNode == null) return;
            TreeNode currNode = SelectedNode;

            if (currNode.Tag is string && (string)currNode.Tag == "VisualizationItemGroup")
                item.Group = currNode.Text;

            if (IsDesignLightMode)
            {
                item.Accessibility = AlfaAccessibility.Private;
                item.Visibility = Visibility.Visible;
            }

            item.TechInfo.ChangeTechInfoAsCreated();

            VM.VisualizationItems.Add(item);
            SetChanges(item);

            BeginUpdate();
            CreateVisualizationItemNode(currNode, item, item);
            EndUpdate();
        }

        /// <summary>
        /// Walks from aNode up through its parents and returns the first node whose tag is of type
        /// aType or derives from it. Equals is needed because IsSubclassOf is false for the type
        /// itself. Nodes with a null tag are skipped, and null is returned when the root is passed.
        /// </summary>
        private TreeNode GetCurrentTypeNode(TreeNode aNode, Type aType)
        {
            while (true)
            {
                if (aNode.Tag != null)
                {
                    Type t = aNode.Tag.GetType();
                    if (t.Equals(aType) || t.IsSubclassOf(aType))
                        return aNode;
                }
                if (aNode.Parent == null)
                    return null;
                aNode = aNode.Parent;
            }
        }

        private DecisionTreeDef GetCurrentDecisionTree(TreeNode aNode)
        {
            // Finds the nearest decision tree at or above the node, or returns null if there is
            // none.
            TreeNode node = GetCurrentTypeNode(aNode, typeof(DecisionTreeDef));
            return (node == null) ? null : (DecisionTreeDef)node.Tag;
        }

        #endregion

        /// <summary>
        /// These five icon commands share one pattern. An AlfaIconDesigner whose Name matches is
        /// reused and selected if already open; otherwise a new one is made for its icon type,
        /// rescanned and added. Each command uses its own Name, so each icon type has at most one
        /// open document.
        /// </summary>
        private void CmEditIcons(AlfaUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is AlfaIconDesigner) && document.Name == "Icons")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            AlfaIconDesigner designer = new AlfaIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(AlfaIconDef));
            designer.IconType = AlfaIconType.Small;
            designer.Name = "Icons";
            designer.Caption = Tr.Translate("Icons");
            designer.Rescan(null);
            designManager.AddDocument(designer);

        }

        private void CmEditLargeIcons(AlfaUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is AlfaIconDesigner) && document.Name == "LargeIcons")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            AlfaIconDesigner designer = new AlfaIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(AlfaIconDef));
            designer.IconType = AlfaIconType.Large;
            designer.Name = "LargeIcons";
            designer.Caption = Tr.Translate("Large Icons");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }

        private void CmEditFreeIcons(AlfaUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is AlfaIconDesigner) && document.Name == "FreeIcons")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            AlfaIconDesigner designer = new AlfaIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(AlfaIconDef));
            designer.IconType = AlfaIconType.Free;
            designer.Name = "FreeIcons";
            designer.Caption = Tr.Translate("Free Icons");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }

        private void CmEditOriginalImages(AlfaUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is AlfaIconDesigner) && document.Name == "OriginalImages")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            AlfaIconDesigner designer = new AlfaIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(AlfaIconDef));
            designer.IconType = AlfaIconType.OriginalImage;
            designer.Name = "OriginalImages";
            designer.Caption = Tr.Translate("Original Images");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }

        private void CmEditSVGImages(AlfaUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is AlfaIconDesigner) && document.Name == "SvgImages")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            AlfaIconDesigner designer = new AlfaIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(AlfaIconDef));
            designer.IconType = AlfaIconType.SVG;
            designer.Name = "SvgImages";
            designer.Caption = Tr.Translate("SVG Images");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }
        #region Icons
        /// <summary>
        /// Creates an icon group with a unique name based on "IconGroup", adds it, sorts the list
        /// and rescans the groups with the new group as the one to focus.
        /// </summary>
        void CmNewIconGroupDef(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;

            AlfaViewManager vm = VM;
            QuanoLix.AlfaIconGroupDef iconGroup = new AlfaIconGroupDef();
            iconGroup.TechInfo.ChangeTechInfoAsCreated();
            iconGroup.Name = vm.GetIconGroupDefUniqueName("IconGroup");
            if (IsDesignLightMode)
            {
                iconGroup.Accessibility = AlfaAccessibility.Private;
                iconGroup.Visibility = Visibility.Visible;
            }

            vm.IconGroups.Add(iconGroup);
            vm.IconGroups.Sort();

            RescanIconGroups(iconGroup);
            SetChanges(iconGroup);
        }

        /// <summary>
        /// The selected node's tag must be an icon group, and the new icon is added to that group.
        /// The name check below ignores case, so an existing "item4" also blocks "Item4".
        /// </summary>
        void CmNewIconDef(AlfaUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            var selectedNode = SelectedNode;

            AlfaIconGroupDef iconGroup = (AlfaIconGroupDef)selectedNode.Tag;

            AlfaIconDef iconDef = new AlfaIconDef();
            // The name starts from the current count plus one. For example, with 3 icons the new
            // one is "Item4". If that name is already taken, the number is raised until it is free.
            int itemNo = iconGroup.Icons.Count + 1;
            while (iconGroup.Icons.Exists(icon => string.Equals(icon.Name, "Item" + itemNo.ToString(), StringComparison.OrdinalIgnoreCase)))
                itemNo++;
            iconDef.Name = "Item" + itemNo.ToString();
            iconGroup.Icons.Add(iconDef);
            if (IsDesignLightMode)
            {
                iconDef.Accessibility = AlfaAccessibility.Private;
                iconDef.Visibility = Visibility.Visible;
            }

            // Only the selected group's node is rescanned to show the new icon, and the group is
            // what gets marked changed.
            RescanIconGroupDefNode(selectedNode);
            SetChanges(iconGroup);
        }
        #endregion

        /// <summary>
        /// Opens the web design page for the selected selector. For example, a selector "Customers"
        /// and a user "admin" give "?Design_CustomizeSelector=Customers&amp;UserName=admin". Any
        /// error is shown in the tree's context.
        /// </summary>
        void CmTestSelector(AlfaUniEntry anEntry)
        {
            try
            {
                AlfaSelectorDef sel = (AlfaSelectorDef)SelectedNode.Tag;
                designManager.OpenWebAppDesignPage("?Design_CustomizeSelector=" + sel.Name + "&UserName=" + ms.User.Name);
            }
            catch (Exception e)
            {
                AlfaGui.ShowError(tree, e);
            }
        }
    }
}
