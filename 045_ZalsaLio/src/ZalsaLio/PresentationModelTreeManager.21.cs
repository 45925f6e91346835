using System;
using QuanoLix;
using TorlafenCore;
using BellaTra;
using ZendeLin;
using ZendeLin.Helpers;
using System.Windows.Forms;
using System.Xml;
using ObdaLix;
using System.Text;
using System.ComponentModel;
using FlexCel.Core;
using System.Runtime.CompilerServices;
using System.ComponentModel.Design.Serialization;

namespace ZalsaLio
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        #region Wizards

        void CmNewWizard(TorlafenUniEntry entry)
        {
            if (SelectedNode == null) return;

            //----- Select Class -----
            TorlafenObjSelectComboDlg dialog = new TorlafenObjSelectComboDlg();
            dialog.Text = Tr.Translate("Select Class");
            TorlafenStrArray classes = null;
            if (IsDesignMode)
                classes = MS.GetAllClassNames();
            else
                classes = MS.GetAllClassNames(false, true);
            classes.Sort();
            dialog.Items = classes;
            DialogResult res = dialog.ShowDialog();
            // The dialog is disposed before Selection is read. The check below therefore relies on
            // Selection and SelectionCount staying readable after Dispose.
            dialog.Dispose();
            // Cancelling or confirming with nothing selected leaves the model untouched.
            if (res != DialogResult.OK || dialog.SelectionCount == 0) return; //Cancel
            string className = (string)dialog.Selection[0];
            TorlafenClass aClass = MS.FindClassByName(className);
            // The class may be missing by the time it is looked up; in that case nothing is
            // created.
            if (aClass == null) return;

            //-------------------------
            string groupName = "";
            // A string tag of "WizardGroup" marks a group node. The new wizard takes that group's
            // text as its group name; from any other node it gets an empty group.
            if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "WizardGroup")
                groupName = SelectedNode.Text;

            TorlafenViewManager vm = VM;
            TorlafenWizardDef wizard = CreateWizard(className, groupName);

            wizard.TechInfo.ChangeTechInfoAsCreated();
            TreeNode n = CreateWizardNode(SelectedNode, wizard, wizard);
             
            SelectedNode = n;
            SetChanges(wizard);
        }

        void CmNewWizardAsCopy(TorlafenUniEntry entry)
        {
            // This relies on the selected node's tag being a TorlafenWizardDef. A wrong tag or a
            // null selection throws, and the error is shown instead of being propagated.
            try
            {
                //-------------------------
                TorlafenViewManager vm = VM;
                //Wizard kopieren
                TorlafenWizardDef wizard = new TorlafenWizardDef((TorlafenWizardDef) SelectedNode.Tag);
                // The copy constructor carries over the source Guid and name, so both are replaced
                // to keep the two wizards distinct.
                wizard.Guid = TorlafenGuid.New();
                wizard.Name = vm.GetWizardUniqueName(wizard.Name);

                //Technische Informationen setzen
                wizard.TechInfo.ChangeTechInfoAsCreated();

                //falls im Light-Designer, dann Accessibilty auf Private; Visibility auf Visible setzen
                if (IsDesignLightMode)
                {
                    // In light design mode new objects are always private and visible. The same
                    // rule is applied to schemes, text templates, visualization items and icons.
                    wizard.Accessibility = TorlafenAccessibility.Private;
                    wizard.Visibility = Visibility.Visible;
                }

                // The wizard is sorted into the list before the rescan, so the rebuilt wizard
                // nodes appear in sorted order with the copy selected.
                vm.Wizards.Add(wizard);
                vm.Wizards.Sort();

                BeginUpdate();
                RescanWizards(wizard);
                wizardRoot.Expand();
                EndUpdate();
                SetChanges(wizard);
            }
            catch (Exception ex)
            {
                TorlafenGui.ShowError(tree, ex);
            }
        }
        void CmNewWizardStep(TorlafenUniEntry entry)
        {
            if (SelectedNode == null) return;
            // Steps can hang under a wizard or nest under another step. Any other node is ignored.
            if (!(SelectedNode.Tag is TorlafenWizardDef) && !(SelectedNode.Tag is TorlafenWizardStep)) return;

            //-------------------------
            TorlafenViewManager vm = VM;
            // The owning wizard is found by walking up from the selected node. It is the object
            // marked as changed, even when the step is nested.
            TorlafenWizardDef wizard = (TorlafenWizardDef) GetWizardNode(SelectedNode).Tag;
            TorlafenWizardStep step = new TorlafenWizardStep();
            step.Name = wizard.GetUniqueStepName();

            if(SelectedNode.Tag is TorlafenWizardDef)
                wizard.Steps.Add(step);
            if (SelectedNode.Tag is TorlafenWizardStep)
                ((TorlafenWizardStep)SelectedNode.Tag).Steps.Add(step);

            TreeNode node = CreateWizardStepNode(SelectedNode, step, step);
            SetChanges(wizard);
        }

        void CmWizardStepHeaderXmlEdit(TorlafenUniEntry entry)
        {
            if (SelectedNode == null) return;

            if (!(SelectedNode.Tag is TorlafenWizardStep)) return;

            //Get current wizard
            TorlafenViewManager vm = VM;
            TorlafenWizardDef wizard = (TorlafenWizardDef) GetWizardNode(SelectedNode).Tag;

            //Get current step
            TorlafenWizardStep step = (TorlafenWizardStep) SelectedNode.Tag;

            //----- Open Xml Editor -----
            TorlafenXmlEditor xmlEditor = OpenXmlEditor(step, step.Name, "HeaderHtml");
            if(xmlEditor != null)
            {
                // The editor only knows the step, so the wizard is attached here. The change
                // handler uses it to mark the whole wizard as changed.
                xmlEditor.UserData = wizard;
                xmlEditor.OnXMLChanged += new TorlafenXmlEditor.TorlafenXmlEditorOnXMLChangedEventHandler(WizardStepHtmlChanged);
            }
        }

        void WizardStepHtmlChanged(object sender, System.EventArgs args)
        {
            //The xml has changed
            TorlafenXmlEditor xmlEditor = (TorlafenXmlEditor)sender;
            TorlafenWizardStep step = (TorlafenWizardStep)xmlEditor.XmlObject;
            TorlafenWizardDef wizard = (TorlafenWizardDef)xmlEditor.UserData;

            // Both the expand flag and the view manager are updated so the edited HTML is treated
            // as a model change.
            ms.ExpandManager.Changed = true;
            ms.ViewManager.ChangeObject(wizard);
        }
        void CmEditVisualizationItemHtml(TorlafenUniEntry entry)
        {
            if (SelectedNode == null) return;

            if (!(SelectedNode.Tag is QuanoLix.VisualizationItem)) return;

            //Get current item
            QuanoLix.VisualizationItem item = (QuanoLix.VisualizationItem)SelectedNode.Tag;

            //----- Open Xml Editor -----
            TorlafenXmlEditor xmlEditor = OpenXmlEditor(item, item.Name, "Content");
            if (xmlEditor != null)
            {
                xmlEditor.UserData = item;
                xmlEditor.OnXMLChanged += new TorlafenXmlEditor.TorlafenXmlEditorOnXMLChangedEventHandler(VisualizationItemHtmlChanged);
            }
        }

        void VisualizationItemHtmlChanged(object sender, System.EventArgs args)
        {
            //The xml has changed
            TorlafenXmlEditor xmlEditor = (TorlafenXmlEditor)sender;
            QuanoLix.VisualizationItem item = (QuanoLix.VisualizationItem)xmlEditor.UserData;

            ms.ExpandManager.Changed = true;
            ms.ViewManager.ChangeObject(item);
        }
        #endregion

        #region GuiSchemes

        void CreateGuiSchemes(object aSelObj)
        {
            VM.GuiSchemes.Sort();
            for (int i = 0; i < VM.GuiSchemes.Count; i++)
                CreateGuiSchemeNode(VM.GuiSchemes[i], aSelObj);
        }

        TreeNode CreateGuiSchemeNode(TorlafenGuiScheme aScheme, object aSelObj)
        {
            //create node
            string nodeName = aScheme.Default ? Tr.TranslateMM("Default Scheme") : aScheme.Name;
            TreeNode node = styleRoot.Nodes.Add(nodeName);
            node.Tag = aScheme;            
                    
            node.ImageKey = "GuiScheme_" + aScheme.Accessibility.ToString().ToLower();
            node.SelectedImageKey = "GuiScheme_" + aScheme.Accessibility.ToString().ToLower();

            if (aScheme == aSelObj)
            {
                SelectedNode = node;
                node.Expand();
                node.EnsureVisible();
            }

            return node;
        }

        void CmGuiSchemeReset(TorlafenUniEntry entry)
        {

            if (SelectedNode == null || !(SelectedNode.Tag is TorlafenGuiScheme)) return;

            if (!TorlafenGui.ShowWarningYesNo(Tr.Translate("Would you like to reset the style to the default values?"))) return;

            TorlafenGuiScheme scheme = (SelectedNode.Tag as TorlafenGuiScheme);
            bool isDefault = scheme.Default;
            TorlafenAccessibility access = scheme.Accessibility;
            Visibility visibility = scheme.Visibility;
            string name = scheme.Name;
            // Resetting rebuilds the scheme from a fresh instance's XML, which overwrites every
            // property. Default flag, name, accessibility and visibility are captured first and
            // written back afterwards, so the scheme keeps its identity and place in the tree.
            string xml = (new TorlafenGuiScheme(scheme.Name)).WriteXml();
            scheme.ReadXml("TorlafenGuiScheme", xml);
            scheme.Default = isDefault;
            scheme.Name = name;
            scheme.Accessibility = access;
            scheme.Visibility = visibility;

            SetChanges(scheme);
        }

        void CmCreateGuiScheme(TorlafenUniEntry entry)
        {

            //Generate new scheme with unique name
            string newName = TorlafenGuiScheme.GetNewName();
            // The new scheme starts as a copy of the current scheme's XML rather than of defaults.
            // ReadXml runs before the created tech info, Default flag and name are set, so those
            // values are not overwritten by the copied XML.
            TorlafenGuiScheme scheme = new TorlafenGuiScheme("");
            string xml = TorlafenGuiScheme.CurrentScheme.WriteXml();
            scheme.ReadXml("TorlafenGuiScheme", xml);
            scheme.TechInfo.ChangeTechInfoAsCreated();

            scheme.Default = false;
            scheme.Name = newName;

            if (IsDesignLightMode)
            {
                scheme.Accessibility = TorlafenAccessibility.Private;
                scheme.Visibility = Visibility.Visible;
            }

            // The list is not sorted here, unlike other collections in this tree. The new scheme
            // stays at the end, and its node is simply appended under styleRoot.
            VM.GuiSchemes.Add(scheme); //Hier reihenfolge nicht sortieren
            SetChanges(scheme);

            //Create node
            CreateGuiSchemeNode(scheme, scheme);

        }
        #endregion
        #region WizardEntries
        void CmNewWizardCheckEntry(TorlafenUniEntry entry)
        {
            // These commands run from a child node of a step, such as a folder node, so the step
            // is read from the parent tag. A node without a parent throws a NullReferenceException
            // here, because Parent is dereferenced right after the null check on SelectedNode.
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is TorlafenWizardStep)) return;

            //Get current wizard
            TorlafenWizardDef wizard = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

            //create check and add it to check entries of step
            TorlafenWizardStep step = (TorlafenWizardStep)SelectedNode.Parent.Tag;
            TorlafenWizardCheck check = new TorlafenWizardCheck();
            // In this method SetChanges runs before the node is created; the other entry commands
            // below call it after the node is built.
            step.CheckEntries.Add(check);

            // set changes for the object
            SetChanges(wizard);

            BeginUpdate();
            CreateWizardCheckNode(SelectedNode, check, check);
            EndUpdate();
        }

        void CmNewWizardPrecondition(TorlafenUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is TorlafenWizardStep)) return;

            //Get current wizard
            TorlafenWizardDef wizard = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

            //create condition and add it to preconditions of step
            TorlafenWizardStep step = (TorlafenWizardStep)SelectedNode.Parent.Tag;
            TorlafenWizardCondition cond = new TorlafenWizardCondition();
            step.PreConditions.Add(cond);

            //Select node
            BeginUpdate();
            CreateWizardConditionNode(SelectedNode, cond, cond);
            EndUpdate();

            //set changes for the object
            SetChanges(wizard);
        }

        void CmNewWizardOnEnterStepAction(TorlafenUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is TorlafenWizardStep)) return;

            //Get current wizard
            TorlafenWizardDef wizard = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

            //create action and add it to on enter step action of step
            TorlafenWizardStep step = (TorlafenWizardStep)SelectedNode.Parent.Tag;
            TorlafenWizardAction action = new TorlafenWizardAction();
            // The event type must match the list the action is added to: OnEnterStep goes to
            // PreActions, OnExitStep to PostActions, OnCancelStep to CancelActions.
            action.EventType = WizardActionEventType.OnEnterStep;
            step.PreActions.Add(action);

            //Select node
            BeginUpdate();
            CreateWizardActionNode(SelectedNode, action, action);
            EndUpdate();

            //set changes for the object
            SetChanges(wizard);
        }

        void CmNewWizardOnExitStepAction(TorlafenUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is TorlafenWizardStep)) return;

            //Get current wizard
            TorlafenWizardDef wizard = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

            //create action and add it to on exit step action of step
            TorlafenWizardStep step = (TorlafenWizardStep)SelectedNode.Parent.Tag;
            TorlafenWizardAction action = new TorlafenWizardAction();
            action.EventType = WizardActionEventType.OnExitStep;
            step.PostActions.Add(action);

            //Select node
            BeginUpdate();
            CreateWizardActionNode(SelectedNode, action, action);
            EndUpdate();

            //set changes for the object
            SetChanges(wizard);
        }

        void CmNewWizardOnCancelStepAction(TorlafenUniEntry entry)
        {
            if (SelectedNode == null || !(SelectedNode.Parent.Tag is TorlafenWizardStep)) return;

            //Get current wizard
            TorlafenWizardDef wizard = (TorlafenWizardDef)GetWizardNode(SelectedNode).Tag;

            //create action and add it to cancel actions of step
            TorlafenWizardStep step = (TorlafenWizardStep)SelectedNode.Parent.Tag;
            TorlafenWizardAction action = new TorlafenWizardAction();
            action.EventType = WizardActionEventType.OnCancelStep;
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

        protected void CmConfigureWizard(TorlafenUniEntry anEntry)
        {
            try
            {
                // Pending model changes must be saved first, because the web page works from the
                // saved model. If saving is declined or fails, the command stops.
                if (!CheckAndSaveMMChanges()) return;

                TorlafenWizardDef wizard = (TorlafenWizardDef)SelectedNode.Tag;
                string param;

                //every step needs a view
                for (int i = 0; i < wizard.Steps.Count; i++)
                {
                    TorlafenWizardStep step = wizard.Steps[i];
                    // Every top-level step needs a view name; an empty string aborts with a
                    // message naming the step. Nested steps are not checked.
                    if (step.View == "")
                        throw new Exception(string.Format(Tr.Translate("View not defined for step {0}"), step.Name));
                }

                // The query value has the form "Wizard|<name>&UserName=<user>". For example,
                // wizard "Order" and user "admin" give
                // "?Design_CustomizeWizard=Wizard|Order&UserName=admin". Names are inserted
                // without URL encoding.
                param = "Wizard|" + wizard.Name + "&UserName=" + ms.User.Name;
                designManager.OpenWebAppDesignPage("?Design_CustomizeWizard=" + param);
            }
            catch (Exception ex)
            {
                TorlafenGui.ShowError(tree, ex);
            }
        }

        void CmResetWizardConfiguration(TorlafenUniEntry anEntry)
        {
            try
            {
                if (!TorlafenGui.ShowWarningYesNo(Tr.Translate("Would you like to reset wizard configuration?"))) return;

                TorlafenWizardDef wizard = (TorlafenWizardDef)SelectedNode.Tag;
                // Only the view schemes of top-level steps are cleared.
                for (int i = 0; i < wizard.Steps.Count; i++)
                    wizard.Steps[i].ClearViewScheme();

                VM.ChangeObject(wizard);
                SetChanges(wizard);
            }
            catch (Exception ex)
            {
                TorlafenGui.ShowError(tree, ex);
            }
        }

        #endregion

        #region Menu Commands - Presentation Models - Text Template

        void CmNewTextTemplate(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            
            //-------------------------
            TorlafenViewManager vm = VM;
            TorlafenTextTemplate item = new TorlafenTextTemplate();

            item.Name = vm.GetTextTemplateUniqueName("TextTemplate");
            if (SelectedNode.Tag is string && (string)SelectedNode.Tag == "TextTemplateGroup")
                item.Group = SelectedNode.Text;

            item.TechInfo.ChangeTechInfoAsCreated();

            if (IsDesignLightMode)
            {
                item.Accessibility = TorlafenAccessibility.Private;
                item.Visibility = Visibility.Visible;
            }

            vm.TextTemplates.Add(item);
            vm.TextTemplates.Sort();

            RescanTextTemplates(item);
            SetChanges(item);
        }

        void CmNewLocaleTextTemplate(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null) return;

            TreeNode currNode = SelectedNode;
            var ms = MS;

            TorlafenTextTemplate item = (TorlafenTextTemplate)currNode.Tag;

            TorlafenLocaleTextTemplate localeItem = new TorlafenLocaleTextTemplate();
            // A new locale always starts with the fixed culture "de-DE" and a copy of the base
            // text. It is private and visible regardless of design mode.
            localeItem.Name = "de-DE";
            localeItem.Text = item.Text;
            item.LocaleTexts.Add(localeItem);

            localeItem.Accessibility = TorlafenAccessibility.Private;
            localeItem.Visibility = Visibility.Visible;

            RescanTextTemplateNode(currNode);
            SetChanges(item);
        }


        private void CmSendTestMail(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            TreeNode currNode = SelectedNode;
            var ms = MS;

            TorlafenTextTemplate item = (TorlafenTextTemplate)currNode.Tag;

            try
            {
                EMailInfo mail = EMailInfo.CreateEMailInfo(ms);

                //Check empty user
                if (string.IsNullOrEmpty(ms.User.EMail))
                {
                    if (string.IsNullOrEmpty(EMailInfo.GetOverridenValue(mail.EmailOptions, TorlafenServerOptions_PropsToOverride.FromEMail))) throw new TorlafenCoreException(Tr.Translate("To send the test email, the email of the current user cannot be empty."));
                } 

                TextTemplateConverter conv = new TextTemplateConverter(ms.Context.ModelSource, item.Name, ms.User.PreferredLanguage);
                // The current user's object is exposed under the prefix "Person", so template
                // placeholders resolve against that user.
                conv.AddObjectPrefix(ms.User.Reference, "Person");
                
                // Sender and recipient are both the current user, so the test mail goes to that
                // user. If the user email is empty, the From value relies on the override checked
                // above.
                mail.FromEMail = ms.User.EMail;
                mail.ToEMail = ms.User.EMail;
                mail.Subject = Tr.Translate("(Test email)") + " " + conv.Caption;
                mail.IsHtml = conv.IsHtml;
                mail.Body = conv.Convert();

                ms.SendMail("", mail);
                // A success message only confirms that the mail was handed to SendMail, not that
                // it was delivered.
                TorlafenGui.ShowInfo(Tr.Translate("The email has been registered."));
            } catch (Exception ex)
            {
                TorlafenGui.ShowError(ex.Message);
            }
        }

        void CmNewTextTemplateQuery(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            TreeNode currNode = SelectedNode;
            var ms = MS;

            TorlafenTextTemplate item = (TorlafenTextTemplate)currNode.Tag;

            // A new query inherits the template's HTML mode.
            TorlafenTextTemplateQuery newItem = new TorlafenTextTemplateQuery(item.IsHtml);
            newItem.Name = item.Queries.GetUniqueName("Query");
            item.Queries.Add(newItem);
            CreateTextTemplateQueryNode(currNode, newItem, newItem);
            SetChanges(item);
        }
    #endregion

        #region Visualization Items

        void CmNewHTMLTemplate(TorlafenUniEntry anEntry)
        {
            QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
            item.Type = QuanoLix.VisualizationItem.Types.HtmlTemplate;
            item.Name = VM.GetVisualizationItemUniqueName("HTMLTemplate", item.Type);

            NewVisualizationItem(item);

        }

        void CmNewStyleSheet(TorlafenUniEntry anEntry)
        {
            QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
            item.Type = QuanoLix.VisualizationItem.Types.StyleSheet;
            item.Name = VM.GetVisualizationItemUniqueName("StyleSheet", item.Type);
            item.Content = "";

            NewVisualizationItem(item);
        }

        void CmNewJavaScript(TorlafenUniEntry anEntry)
        {
            QuanoLix.VisualizationItem item = new QuanoLix.VisualizationItem();
            item.Type = QuanoLix.VisualizationItem.Types.JavaScript;
            item.Name = VM.GetVisualizationItemUniqueName("JavaScript", item.Type);
            item.Content = "";

            NewVisualizationItem(item);
        }

        void NewVisualizationItem(QuanoLix.VisualizationItem item)
        {
            if (SelectedNode == null) return;
            TreeNode currNode = SelectedNode;

            // A string tag of "VisualizationItemGroup" marks a group node, and the item joins that
            // group. The list is not sorted before the node is added.
            if (currNode.Tag is string && (string)currNode.Tag == "VisualizationItemGroup")
                item.Group = currNode.Text;

            if (IsDesignLightMode)
            {
                item.Accessibility = TorlafenAccessibility.Private;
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
        /// This walks from the node up to the root and returns the first node whose tag is aType or
        /// derives from it. It returns null when no ancestor matches. Nodes with a null tag are
        /// skipped.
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
            TreeNode node = GetCurrentTypeNode(aNode, typeof(DecisionTreeDef));
            return (node == null) ? null : (DecisionTreeDef)node.Tag;
        }

        #endregion

        private void CmEditIcons(TorlafenUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is TorlafenIconDesigner) && document.Name == "Icons")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            TorlafenIconDesigner designer = new TorlafenIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(TorlafenIconDef));
            designer.IconType = TorlafenIconType.Normal;
            // This Name is the key the loop above searches for, so the two strings must stay
            // equal.
            designer.Name = "Icons";
            designer.Caption = Tr.Translate("Icons");
            designer.Rescan(null);
            designManager.AddDocument(designer);

        }

        private void CmEditLargeIcons(TorlafenUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is TorlafenIconDesigner) && document.Name == "LargeIcons")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            TorlafenIconDesigner designer = new TorlafenIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(TorlafenIconDef));
            designer.IconType = TorlafenIconType.Large;
            designer.Name = "LargeIcons";
            designer.Caption = Tr.Translate("Large Icons");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }

        private void CmEditFreeIcons(TorlafenUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is TorlafenIconDesigner) && document.Name == "FreeIcons")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            TorlafenIconDesigner designer = new TorlafenIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(TorlafenIconDef));
            designer.IconType = TorlafenIconType.Free;
            designer.Name = "FreeIcons";
            designer.Caption = Tr.Translate("Free Icons");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }

        private void CmEditOriginalImages(TorlafenUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is TorlafenIconDesigner) && document.Name == "OriginalImages")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            TorlafenIconDesigner designer = new TorlafenIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(TorlafenIconDef));
            designer.IconType = TorlafenIconType.OriginalImages;
            designer.Name = "OriginalImages";
            designer.Caption = Tr.Translate("Original Images");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }

        private void CmEditSVGImages(TorlafenUniEntry anEntry)
        {
            // select already open document
            for (int i = 0; i < designManager.Documents.Count; i++)
            {
                Control document = (Control)designManager.Documents[i];
                if ((document is TorlafenIconDesigner) && document.Name == "SvgImages")
                {
                    designManager.SelectDocument(document);
                    return;
                }
            }

            TorlafenIconDesigner designer = new TorlafenIconDesigner(designManager);
            designer.BaseObject = new DesignObjectInfo("", typeof(TorlafenIconDef));
            designer.IconType = TorlafenIconType.Svg;
            designer.Name = "SvgImages";
            designer.Caption = Tr.Translate("SVG Images");
            designer.Rescan(null);
            designManager.AddDocument(designer);
        }
        #region Icons
        void CmNewIconGroupDef(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null) return;

            TorlafenViewManager vm = VM;
            QuanoLix.TorlafenIconGroupDef iconGroup = new TorlafenIconGroupDef();
            iconGroup.TechInfo.ChangeTechInfoAsCreated();
            iconGroup.Name = vm.GetIconGroupDefUniqueName("IconGroup");
            if (IsDesignLightMode)
            {
                iconGroup.Accessibility = TorlafenAccessibility.Private;
                iconGroup.Visibility = Visibility.Visible;
            }

            vm.IconGroups.Add(iconGroup);
            vm.IconGroups.Sort();

            RescanIconGroups(iconGroup);
            SetChanges(iconGroup);
        }

        void CmNewIconDef(TorlafenUniEntry anEntry)
        {
            if (SelectedNode == null) return;
            var selectedNode = SelectedNode;

            // The selected node's tag must be an icon group; any other tag makes the cast throw.
            TorlafenIconGroupDef iconGroup = (TorlafenIconGroupDef)selectedNode.Tag;

            TorlafenIconDef iconDef = new TorlafenIconDef();
            // The name comes from the current count plus one. For example, with 3 icons the new
            // one is "Item4". This can repeat a name if an earlier icon was renamed or removed.
            iconDef.Name = "Item" + (iconGroup.Icons.Count + 1).ToString();
            iconGroup.Icons.Add(iconDef);
            if (IsDesignLightMode)
            {
                iconDef.Accessibility = TorlafenAccessibility.Private;
                iconDef.Visibility = Visibility.Visible;
            }

            RescanIconGroupDefNode(selectedNode);
            SetChanges(iconGroup);
        }
        #endregion

        void CmTestSelector(TorlafenUniEntry anEntry)
        {
            try
            {
                TorlafenSelectorDef sel = (TorlafenSelectorDef)SelectedNode.Tag;
                // The selector name and user name are inserted into the query string without URL
                // encoding.
                designManager.OpenWebAppDesignPage("?Design_CustomizeSelector=" + sel.Name + "&UserName=" + ms.User.Name);
            }
            catch (Exception e)
            {
                TorlafenGui.ShowError(tree, e);
            }
        }
    }
}
