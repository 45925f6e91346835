/*
 * Command handlers that build model items from the selected explorer tree node and fill the
 * designer's tree with them. They cover wizard step actions and checks, class settings and their
 * property settings, view schemes, text templates with their locale texts and queries, and state
 * monitors; one more handler pastes XML from the clipboard into the selected node. Most handlers
 * run in the same order: read SelectedNode, create or copy the model object, add it to its
 * collection on ModelSource.ViewManager or its parent definition, mark the owner through
 * SetChanges, then rebuild or extend the tree and call PrepareTreeUpdate with the new object.
 * Name-driven handlers read their input from the String field of tmpInstance and return quietly on
 * blank input. Exceptions inside the try blocks of the Cm handlers go to state.SetError instead of
 * propagating.
 */
using System;
using System.Text;
using System.Xml;
using System.IO;
using QuanoLix;
using QuanoLix.Exceptions;
using PrideRen;
using PrideRen.Expand;
using AlfaCore;
using System.Diagnostics.CodeAnalysis;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
    {
        /// <summary>
        /// Adds an OnEnter action to the step that owns the selected node. It returns without
        /// change unless the parent node is tagged with a TorlafenWizardStep, so the selected node
        /// must be a child of a step node.
        /// </summary>
        private void CmNewWizardOnEnterStepAction(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                // A null selection, or a selected node with no parent, throws here; the exception
                // lands in the catch and is reported through state.SetError.
                if (!(explNode.Parent.Tag is AlfaWizardStep))
                    return;

                // The node returned by GetWizardNode must carry an AlfaWizardDef tag, otherwise
                // the cast below throws and the error is reported instead of the action being
                // added.
                AlfaExplNode wizardNode = GetWizardNode(explNode);
                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep stepDef = (AlfaWizardStep)explNode.Parent.Tag;

                AlfaWizardAction actionDef = new AlfaWizardAction();
                actionDef.EventType = WizardActionEventType.StepEntered;
                // Entry actions go into PreActions with event type StepEntered; the exit and
                // cancel handlers below differ only in this list and event type.
                stepDef.PreActions.Add(actionDef);
                // SetChanges receives the owning wizard definition rather than the step itself.
                SetChanges(wizardDef);

                // The new action is passed both as the tagged item and as the selection object,
                // the same pattern CreateClassPropSettingsNode uses to select and reveal a new
                // node; the node is created under the selected node, not under the step node.
                CreateWizardActionNode(explNode, actionDef, actionDef);
                PrepareTreeUpdate(wizardNode, actionDef);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Adds an OnExit action with the same guard and flow as the OnEnter handler, but the
        /// action gets event type StepExited and is stored in the step's PostActions.
        /// </summary>
        private void CmNewWizardOnExitStepAction(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                if (!(explNode.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = GetWizardNode(explNode);
                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep stepDef = (AlfaWizardStep)explNode.Parent.Tag;

                AlfaWizardAction actionDef = new AlfaWizardAction();
                actionDef.EventType = WizardActionEventType.StepExited;
                stepDef.PostActions.Add(actionDef);
                SetChanges(wizardDef);

                CreateWizardActionNode(explNode, actionDef, actionDef);
                PrepareTreeUpdate(wizardNode, actionDef);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Adds an OnCancel action, stored in the step's CancelActions with event type
        /// StepCanceled; the guard and the tree update match the OnEnter handler.
        /// </summary>
        private void CmNewWizardOnCancelStepAction(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                if (!(explNode.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = GetWizardNode(explNode);
                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep stepDef = (AlfaWizardStep)explNode.Parent.Tag;

                AlfaWizardAction actionDef = new AlfaWizardAction();
                actionDef.EventType = WizardActionEventType.StepCanceled;
                stepDef.CancelActions.Add(actionDef);
                SetChanges(wizardDef);

                CreateWizardActionNode(explNode, actionDef, actionDef);
                PrepareTreeUpdate(wizardNode, actionDef);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Adds a check entry to the step that owns the selected node. Unlike the action handlers,
        /// no event type is set; the check goes into CheckEntries and gets its node from
        /// CreateWizardCheckNode.
        /// </summary>
        private void CmNewWizardCheckEntry(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                if (!(explNode.Parent.Tag is AlfaWizardStep))
                    return;

                AlfaExplNode wizardNode = GetWizardNode(explNode);
                AlfaWizardDef wizardDef = (AlfaWizardDef)wizardNode.Tag;
                AlfaWizardStep stepDef = (AlfaWizardStep)explNode.Parent.Tag;
                AlfaWizardCheck cheakDef = new AlfaWizardCheck();
                stepDef.CheckEntries.Add(cheakDef);
                SetChanges(wizardDef);

                CreateWizardCheckNode(explNode, cheakDef, cheakDef);
                PrepareTreeUpdate(wizardNode, cheakDef);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Creates class settings from the name typed into the String field of tmpInstance, then
        /// rebuilds the class-settings tree around the new item.
        /// </summary>
        private void CmNewClassSettings(PresentationEvent ev)
        {
            // This code is called for both creating a new ClassSettings and a new Stereotype
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;

                string aClassName = ModelSource.Context.GetStrValue(tmpInstance, "String");
                // Blank or whitespace-only input ends the command with no message and no change.
                if (string.IsNullOrWhiteSpace(aClassName))
                {
                    return;
                }

                // CreateClassSettings already adds, sorts and marks the new item; it returns null
                // only for an empty string, which the check above already excludes.
                AlfaClassSettings classSettings = CreateClassSettings(aClassName);
                if (classSettings == null)
                {
                    return;
                }

                // The rescan runs after CreateClassSettings has added and sorted the item, so the
                // rebuilt tree includes it.
                RescanClassSettingsTree(classSettings);
                SetChanges(classSettings);

                PrepareTreeUpdate(classSettingsRoot, classSettings);  // This call may destroy the explNode object...
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Builds and registers a class settings entry for a class name that may carry a
        /// stereotype; ParseClassName splits the stereotype off into stereoType. The item is added
        /// to ClassSettingsArray, the array is re-sorted and the change is recorded, but the caller
        /// still has to refresh the tree. Only the empty string returns null; whitespace passes
        /// this check.
        /// </summary>
        public AlfaClassSettings CreateClassSettings(string aClassName)
        {
            if (aClassName == "")
            {
                return null;
            }

            AlfaViewManager viewManager = ModelSource.ViewManager;

            string stereoType = "";
            aClassName = AlfaClass.ParseClassName(aClassName, ref stereoType);

            AlfaClassSettings classSettings = new AlfaClassSettings();
            classSettings.ClassName = aClassName;
            classSettings.Stereotype = stereoType;

            // The base for the unique name is the class name, with the stereotype appended after
            // an underscore when there is one. For class Order with stereotype Archived the base
            // is Order_Archived, which is then passed to GetClassSettingsUniqueName.
            if (stereoType == "")
                classSettings.Name = viewManager.GetClassSettingsUniqueName(aClassName);
            else
                classSettings.Name = viewManager.GetClassSettingsUniqueName(aClassName + "_" + stereoType);

            // Is Default?
            AlfaClassSettings defaultCS = viewManager.ClassSettingsArray.FindDefaultByClass(aClassName, stereoType);
            // The first settings entry for a class and stereotype pair becomes its default; when a
            // default already exists, IsDefault is left untouched.
            if (defaultCS == null)
                classSettings.IsDefault = true;

            // Each new entry gets a fresh Guid.
            classSettings.Guid = AlfaGuid.New();

            if (IsDesignLightMode)
            {
                classSettings.Accessibility = AlfaAccessibility.Public;
                classSettings.Visibility = Visibility.Visible;
            }

            // Sort runs after every Add so ClassSettingsArray stays sorted after the insertion.
            viewManager.ClassSettingsArray.Add(classSettings);
            viewManager.ClassSettingsArray.Sort();

            SetChanges(classSettings);

            return classSettings;
        }

        /// <summary>
        /// Creates a new class settings entry from the one tagged on the selected node, using the
        /// copying constructor; if the tag is not AlfaClassSettings, the cast fails into the catch.
        /// </summary>
        private void CmNewClassSettingsAsCopy(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaClassSettings classSettings = new AlfaClassSettings((AlfaClassSettings)explNode.Tag);
                // The new name starts from the source's name and goes through
                // GetClassSettingsUniqueName.
                classSettings.Name = viewManager.GetClassSettingsUniqueName(classSettings.Name);
                // The copy is never the default and gets its own Guid, so the source keeps its
                // default role and its identity.
                classSettings.IsDefault = false;
                classSettings.Guid = AlfaGuid.New();
                // exportForProod is true only when a license manager exists and does not support
                // workspace design; with no license manager it is false.
                bool exportForProod = ms.LicenseManager != null && !ms.LicenseManager.SupportWorkspace_Design;
                classSettings.TechInfo.ChangeTechInfoAsCreated(exportForProod);
                // Set an initial access for LightDesign
                if (IsDesignLightMode)
                {
                    classSettings.Accessibility = AlfaAccessibility.Public;
                    classSettings.Visibility = Visibility.Visible;
                }

                viewManager.ClassSettingsArray.Add(classSettings);
                viewManager.ClassSettingsArray.Sort();
                SetChanges(classSettings);

                // The rescan and the tree update run after the item has been added, sorted and
                // marked changed, so the rebuilt tree shows it.
                RescanClassSettingsTree(classSettings);
                PrepareTreeUpdate(classSettingsRoot, classSettings);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Copies the selected class settings onto the class name, with an optional stereotype,
        /// entered in the String field of tmpInstance, so existing settings serve as the starting
        /// point for another class or stereotype.
        /// </summary>
        private void CmNewClassSettingsStereotypeAsCopy(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaClassSettings classSettings = (AlfaClassSettings)explNode.Tag;
                string aClassName = ModelSource.Context.GetStrValue(tmpInstance, "String");
                if (string.IsNullOrWhiteSpace(aClassName))
                {
                    return;
                }
                string aStereotype = "";
                aClassName = AlfaClass.ParseClassName(aClassName, ref aStereotype);
                AlfaClassSettings newClassSettings = new AlfaClassSettings(classSettings);
                // IsDefault is cleared first and set again below only when no matching default
                // exists.
                newClassSettings.IsDefault = false;
                newClassSettings.ClassName = aClassName;
                newClassSettings.Stereotype = aStereotype;
                newClassSettings.TechInfo.ChangeTechInfoAsCreated(false);// The global TechInfo flag is alredy set
                if (aStereotype == "")
                    newClassSettings.Name = viewManager.GetClassSettingsUniqueName(aClassName);
                else
                    newClassSettings.Name = viewManager.GetClassSettingsUniqueName(aClassName + "_" + aStereotype);

                // Is Default?
                AlfaClassSettings defaultCS = null;
                // The default lookup uses the same key shape as the name: the bare class name, or
                // the class name, an underscore and the stereotype.
                if (aStereotype == "")
                    defaultCS = viewManager.GetDefaultClassSettings(aClassName);
                else
                    defaultCS = viewManager.GetDefaultClassSettings(aClassName + "_" + aStereotype);

                // The copy becomes default when no default is found, or when the one found has a
                // different stereotype. For input with stereotype Archived and a found default
                // whose stereotype is empty, the stereotypes differ, so the copy becomes default.
                if (defaultCS == null || defaultCS.Stereotype != newClassSettings.Stereotype)
                    newClassSettings.IsDefault = true;


                // A fresh Guid replaces the one taken over from the source.
                newClassSettings.Guid = AlfaGuid.New();

                // Set an initial access for LightDesign
                if (IsDesignLightMode)
                {
                    newClassSettings.Accessibility = AlfaAccessibility.Public;
                    newClassSettings.Visibility = Visibility.Visible;
                }

                viewManager.ClassSettingsArray.Add(newClassSettings);
                viewManager.ClassSettingsArray.Sort();
                SetChanges(newClassSettings);

                RescanClassSettingsTree(newClassSettings);
                PrepareTreeUpdate(classSettingsRoot, newClassSettings);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Adds a property settings entry for the first class property that has none yet in the
        /// class settings on the selected node's parent; each call adds at most one entry.
        /// </summary>
        private void CmCreateClassPropSettings(PresentationEvent ev)
        {
            try
            {
                // The as-cast yields null when the parent's tag is not class settings; the member
                // access that follows then throws into the catch, as does a null class from
                // FindClassByName.
                AlfaClassSettings clsSettings = SelectedNode.Parent.Tag as AlfaClassSettings;
                AlfaClass cls = ms.FindClassByName(clsSettings.ClassName);
                AlfaClassPropSettings propSet = null;
                // Properties are tested in GlobalProperties order and the loop stops at the first
                // one without settings, so repeated calls cover the remaining properties one at a
                // time.
                foreach (AlfaProperty prop in cls.GlobalProperties)
                {
                    if (!clsSettings.Properties.HasProperty(prop.Name))
                    {
                        // Create a PropSet for this property in the current ClassSettings
                        propSet = new AlfaClassPropSettings()
                        {
                            PropName = prop.Name,
                            AccessRight = PropAccessRight.NoAccess,
                            ClassName = clsSettings.ClassName
                        };
                        // New property settings start with NoAccess and carry the class name of
                        // the owning settings.
                        clsSettings.Properties.Add(propSet);
                        break;
                    }
                }

                // propSet stays null when the class has no global properties or all of them
                // already have settings; the translated message then appears through
                // state.SetError.
                if (propSet == null)
                {
                    throw new Exception(Tr.Translate("No properties found to override"));
                }

                // The new node is created under the node that was selected and becomes the
                // selection. Its Parent is therefore the former selection, which is where the
                // update is prepared.
                SelectedNode = CreateClassPropSettingsNode(SelectedNode, propSet, propSet);
                PrepareTreeUpdate((AlfaExplNode)SelectedNode.Parent, propSet);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Creates a tree node for property settings, captioned with the property name and the
        /// access right in brackets; a new entry on property Amount reads Amount [NoAccess]. When
        /// propSet is the same object as aSelObj, the node is selected and scrolled into view.
        /// </summary>
        private AlfaExplNode CreateClassPropSettingsNode(AlfaExplNode aParent, AlfaClassPropSettings propSet, object aSelObj)
        {
            AlfaExplNode node = aParent.CreateNode($"{propSet.PropName} [{propSet.AccessRight}]") as AlfaExplNode;
            node.Tag = propSet;
            node.Picture = "Attribute";
            node.HasMenu = true;
            // Because aSelObj is typed object, this comparison is by reference, so only the very
            // instance passed in selects the node.
            if (propSet == aSelObj)
            {
                SelectedNode = node;
                node.EnsureVisible();
            }
            return node;
        }

        /// <summary>
        /// Creates an empty view scheme with a unique name derived from ViewScheme_ and adds its
        /// node directly under viewSchemeRoot instead of rescanning the tree.
        /// </summary>
        private void CmNewViewScheme(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaViewScheme viewScheme = new AlfaViewScheme();
                viewScheme.Name = viewManager.GetViewSchemeUniqueName("ViewScheme_");

                viewManager.ViewSchemes.Add(viewScheme);

                SetChanges(viewScheme);

                // Set an initial access for LightDesign
                if (IsDesignLightMode)
                {
                    viewScheme.Accessibility = AlfaAccessibility.Public;
                    viewScheme.Visibility = Visibility.Visible;
                }

                CreateViewSchemeNode(viewSchemeRoot, viewScheme, viewScheme);
                PrepareTreeUpdate(viewSchemeRoot, viewScheme);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Creates a view scheme from the one tagged on the selected node through the copying
        /// constructor, names it uniquely based on the source name and rebuilds the view-scheme
        /// branch with RescanViewScheme.
        /// </summary>
        private void CmNewViewSchemeAsCopy(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaViewScheme viewScheme = new AlfaViewScheme((AlfaViewScheme)SelectedNode.Tag);
                viewScheme.Name = viewManager.GetViewSchemeUniqueName(viewScheme.Name);
                // This is the same flag as in the class-settings copy: true only with a license
                // manager that lacks workspace-design support.
                bool exportForProod = ms.LicenseManager != null && !ms.LicenseManager.SupportWorkspace_Design;
                viewScheme.TechInfo.ChangeTechInfoAsCreated(exportForProod);
                // Set an initial access for LightDesign
                if (IsDesignLightMode)
                {
                    viewScheme.Accessibility = AlfaAccessibility.Public;
                    viewScheme.Visibility = Visibility.Visible;
                }

                viewManager.ViewSchemes.Add(viewScheme);
                // Unlike CmNewViewScheme, this path sorts ViewSchemes after adding.
                viewManager.ViewSchemes.Sort();
                SetChanges(viewScheme);

                RescanViewScheme(viewScheme);
                PrepareTreeUpdate(viewSchemeRoot, viewScheme);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Creates a text template with a unique name based on TextTemplate. When the selection is
        /// a text template group node, the new template's group is taken from that node's text.
        /// </summary>
        private void CmNewTextTemplate(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaTextTemplate textTemplate = new AlfaTextTemplate();
                textTemplate.Name = viewManager.GetTextTemplateUniqueName("TextTemplate");
                // Group nodes are recognised by the string tag TextTemplateGroup and carry the
                // group name as their text; on any other node, Group stays unset.
                if (explNode.Tag is string && (string)explNode.Tag == "TextTemplateGroup")
                {
                    textTemplate.Group = explNode.Text;
                }
                if (IsDesignLightMode)
                {
                    textTemplate.Accessibility = AlfaAccessibility.Public;
                    textTemplate.Visibility = Visibility.Visible;
                }
                viewManager.TextTemplates.Add(textTemplate);
                viewManager.TextTemplates.Sort();
                SetChanges(textTemplate);

                RescanTextTemplates(textTemplate);  // This call destroy the explNode object...
                // The update is anchored at textTemplateRoot rather than at explNode, so nothing
                // after the rescan touches the selected node.
                PrepareTreeUpdate(textTemplateRoot, textTemplate);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Adds a locale text to the text template tagged on the selected node; the new entry
        /// starts with the template's current text.
        /// </summary>
        private void CmNewLocaleTextTemplate(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                AlfaTextTemplate textTemplate = (AlfaTextTemplate)explNode.Tag;

                AlfaLocaleTextTemplate localeTextTemplate = new AlfaLocaleTextTemplate();
                localeTextTemplate.Name = "de-DE";// Only for initializing
                localeTextTemplate.Text = textTemplate.Text;
                textTemplate.LocaleTexts.Add(localeTextTemplate);
                // Locale texts are made public and visible whether or not design light mode is on.
                localeTextTemplate.Accessibility = AlfaAccessibility.Public;
                localeTextTemplate.Visibility = Visibility.Visible;
                // The change is recorded on the owning template, which holds LocaleTexts.
                SetChanges(textTemplate);

                // Only the selected template's node is rebuilt, and the update is prepared on that
                // same node.
                RescanTextTemplateNode(explNode);
                PrepareTreeUpdate(explNode, localeTextTemplate);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Sends the selected text template to the current user as a test mail. The template is
        /// converted in the user's preferred language, with the user's reference under the prefix
        /// Person, and the mail goes from and to the user's address.
        /// </summary>
        private void CmSendTestMail(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaTextTemplate textTemplate = (AlfaTextTemplate)explNode.Tag;
                EMailInfo mailInfo = EMailInfo.CreateEMailInfo(ms);
                // The test is refused only when the user has no e-mail address and no system mail
                // account is overridden in the mail options; either one lets it go ahead.
                if (string.IsNullOrEmpty(ms.User.EMail) &&
					string.IsNullOrEmpty(EMailInfo.GetOverridenValue(mailInfo.EmailOptions, AlfaServerOptions_PropsToOverride.SystemMailAccount)))
				{
					throw new AlfaCoreException(Tr.Translate("To send the test email, the email of the current user cannot be empty."));
				}
                TextTemplateConverter converter = new TextTemplateConverter(ms.Context.ModelSource, textTemplate.Name, ms.User.PreferredLanguage);
                // The current user's reference is registered with the prefix Person before Caption
                // and Convert are used below.
                converter.AddObjectPrefix(ms.User.Reference, "Person");

                mailInfo.FromEMail = ms.User.EMail;
                mailInfo.ToEMail = ms.User.EMail;
                // The subject is the translated marker, a space and the template caption; a
                // caption Welcome gives (Test email) Welcome when no translation applies.
                mailInfo.Subject = Tr.Translate("(Test email)") + " " + converter.Caption;
                mailInfo.IsHtml = converter.IsHtml;
                mailInfo.Body = converter.Convert();
                ms.SendMail("", mailInfo);
                state.InfoMessage = Tr.Translate("The email has been registered.");
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }


        /// <summary>
        /// Adds a query to the selected text template; the query takes the template's IsHtml
        /// setting and a name based on Query that is unique among the template's queries.
        /// </summary>
        private void CmNewTextTemplateQuery(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaTextTemplate textTemplate = (AlfaTextTemplate)explNode.Tag;

                AlfaTextTemplateQuery query = new AlfaTextTemplateQuery(textTemplate.IsHtml);
                query.Name = textTemplate.Queries.GetUniqueName("Query");
                textTemplate.Queries.Add(query);
                SetChanges(textTemplate);

                CreateTextTemplateQueryNode(explNode, query, query);
                PrepareTreeUpdate(explNode, query);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Creates a state monitor for the class name entered in the String field of tmpInstance.
        /// The monitor's name is the class name itself, so the name lookup below allows at most one
        /// monitor per class.
        /// </summary>
        private void CmNewStateMonitor(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaViewManager viewManager = ModelSource.ViewManager;
                string className = ModelSource.Context.GetStrValue(tmpInstance, "String");
                if (string.IsNullOrWhiteSpace(className))
                {
                    return;
                }

                // A duplicate raises AlfaAfterEditException, which the catch hands to
                // state.SetError; the model is still unchanged at this point.
                if (viewManager.Monitors.FindByName(className) != null) {
                    throw new AlfaAfterEditException(Tr.Translate("A monitor already exists for the selected class."));
                }

                AlfaStateMonitorDef monitor = new AlfaStateMonitorDef();
                monitor.Name = className;
                monitor.ClassName = className;
                // On a MonitorGroup node, the node text becomes the monitor's group, as with text
                // template groups.
                if (explNode.Tag is string && (string)explNode.Tag == "MonitorGroup")
                {
                    monitor.Group = explNode.Text;
                }
                monitor.Guid = AlfaGuid.New();

                // Set an initial access for LightDesign
                if (IsDesignLightMode)
                {
                    // In light mode only Accessibility is set here; Visibility keeps whatever the
                    // constructor gave it.
                    monitor.Accessibility = AlfaAccessibility.Public;
                }
                viewManager.Monitors.Add(monitor);
                viewManager.Monitors.Sort();

                SetChanges(monitor);

                // RescanMonitors rebuilds the monitor branch before PrepareTreeUpdate is called
                // with the node that was selected.
                RescanMonitors(monitor);
                PrepareTreeUpdate(explNode, monitor);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Adds an item named NoName to the monitor tagged on the selected node, records the change
        /// on the monitor and rebuilds that monitor's node.
        /// </summary>
        private void CmNewStateMonitorItem(PresentationEvent ev)
        {
            AlfaExplNode explNode = SelectedNode;
            try
            {
                AlfaStateMonitorDef monitor = (AlfaStateMonitorDef)explNode.Tag;

                AlfaStateMonitorItemDef monitorItem = new AlfaStateMonitorItemDef();
                monitorItem.Name = "NoName";
                monitor.Items.Add(monitorItem);

                SetChanges(monitor);

                RescanMonitorNode(explNode);
                PrepareTreeUpdate(explNode, monitorItem);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Stores the text entered in the Text field of tmpInstance as the header HTML of the
        /// wizard step on the selected node.
        /// </summary>
        private void CmWizardStepHeaderXmlEdit(PresentationEvent ev)
        {
            // State is cleared first so an earlier error or info message is not shown after this
            // edit.
            state.Clear();
            AlfaModelSource ws = ms;
            try
            {
                string text = ws.Context.GetStrValue(tmpInstance, "Text");
                // The text is trimmed before the empty check, so whitespace-only input leaves the
                // header unchanged; a null value makes Trim throw into the catch.
                text = text.Trim();
                if (string.IsNullOrEmpty(text))
                    return;
                AlfaExplNode actNode = SelectedNode;

                AlfaWizardStep stepDef = actNode.Tag as AlfaWizardStep;

                stepDef.HeaderHtml = text;

                // The step's direct parent node must carry the wizard definition; the change is
                // recorded there, not on the step.
                AlfaWizardDef parent = actNode.Parent.Tag as AlfaWizardDef;
                SetChanges(parent);
                PrepareTreeUpdate(actNode, stepDef);
            }
            catch (Exception ex)
            {
                state.SetError(ex);
            }
        }

        /// <summary>
        /// Pastes the XML held in ms.ExpandManager.Clipboard into the selected node, picking a
        /// paste handler by the node's tag type, its tag string, or its identity as a fixed root
        /// node. Branches are tested in order and only the first match runs; a node that matches
        /// none is left as it is, with no message.
        /// </summary>
        public void CmPaste(PresentationEvent ev)
        {
            state.Clear();
            AlfaExplNode expln = SelectedNode;
            // With nothing selected the command ends quietly; state was already cleared above.
            if (expln == null)
            {
                return;
            }
            string clippy = ms.ExpandManager.Clipboard;
            // An empty or whitespace clipboard is reported as an info message rather than as an
            // error.
            if (string.IsNullOrWhiteSpace(clippy))
            {
                state.InfoMessage = Tr.Translate("Clipboard is empty");
                return;
            }
            
            MemoryStream memStream = null;
            try
            {
                // The clipboard string is turned into a UTF-8 byte stream for XmlTextReader; Flush
                // pushes the writer's buffered text into the stream.
                memStream = new MemoryStream(1024);
                StreamWriter writer = new StreamWriter(memStream, Encoding.UTF8);
                writer.Write(clippy);
                writer.Flush();
                // Without this rewind the reader would start after the written data and find no
                // XML.
                memStream.Position = 0;
                XmlTextReader reader = new XmlTextReader(memStream);
                // With DtdProcessing.Prohibit the reader throws on a document type declaration,
                // and that error ends up in the catch below.
                reader.DtdProcessing = DtdProcessing.Prohibit;

                // Graphic-view entries are pasted as views, so this check has to come before the
                // general TorlafenViewEntry branch.
                if (expln.Tag is AlfaViewDef || IsViewEntryGraphicView(expln))
                {
                    PasteInView(ev, reader, expln);
                }
                else if (expln.Tag is AlfaVisibilityRule)
                {
                    PasteInVisibilityRules(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(expln))
                {
                    // Workspace view entries matched by IsViewEntryWorkspace are handled here,
                    // before the general AlfaViewEntry branch below could take them.
                    PasteInWorkSpace(ev, reader, expln);
                }
                else if (expln.Tag is AlfaViewEntry)
                {
                    PasteInViewEntry(ev, reader, expln);
                }
                else if (expln.Tag is ProfileGroupDef)
                {
                    PasteInProfileGroup(ev, reader, expln);
                }
                else if (expln.Tag is ProfilePropertyDef)
                {
                    PasteInProfileProperty(ev, reader, expln);
                }
                else if (expln.Tag is AlfaExplNodeDef)
                {
                    PasteInExplorerNode(ev, reader, expln);
                }
                else if (expln.Tag is AlfaExplorerDef)
                {
                    PasteInExplorer(ev, reader, expln);
                }
                else if (expln.Tag is AlfaAppDef)
                {
                    PasteInApplication(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "Applications")
                {
                    PasteInApplicationRoot(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "PresentationObjects")
                {
                    // String-tagged nodes are matched by value. Root nodes pass an empty group,
                    // and group nodes pass their own text as the group name; presentation, XML
                    // object, object view and text template nodes all follow this split.
                    PasteInPresentationRoot(ev, reader, expln, "");
                }
                else if (expln.Tag is string && (string)expln.Tag == "PresentationGroup")
                {
                    PasteInPresentationRoot(ev, reader, expln, expln.Text);
                }
                else if (expln.Tag is AlfaPresentationDef)
                {
                    PasteInPresentationObject(ev, reader, expln);
                }
                else if (expln.Tag is AlfaButton)
                {
                    PasteInPresentationButton(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "XmlObjects")
                {
                    PasteInXmlObjectRoot(ev, reader, expln, "");
                }
                else if (expln.Tag is string && (string)expln.Tag == "XmlObjectGroup")
                {
                    PasteInXmlObjectRoot(ev, reader, expln, expln.Text);
                }
                else if (expln.Tag is AlfaXmlObject)
                {
                    PasteInXmlObject(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "Editors")
                {
                    PasteInEditViewRoot(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "CustomEditors")
                {
                    PasteInCustomEditorRoot(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "Monitor Templates")
                {
                    // Both the Monitor Templates root and a MonitorGroup node use this handler,
                    // with no group argument.
                    PasteInStateMonitorRoot(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "MonitorGroup")
                {
                    PasteInStateMonitorRoot(ev, reader, expln);
                }
                else if (expln == classSettingsRoot)
                {
                    // classSettingsRoot, viewSchemeRoot, wizardRoot, selectorRoot and
                    // conditionRoot are matched by reference against the designer's root nodes,
                    // not by tag.
                    PasteInClassSettingsRoot(ev, reader, expln);
                }
                else if (expln == viewSchemeRoot)
                {
                    PasteInViewSchemeRoot(ev, reader, expln);
                }
                else if (expln.Tag is AlfaStateMonitorDef)
                {
                    PasteInStateMonitor(ev, reader, expln);
                }
                else if (expln.Tag is AlfaStateMonitorItemDef)
                {
                    PasteInStateMonitorItem(ev, reader, expln);
                }
                else if (expln.Tag is AlfaClassSettings)
                {
                    PasteInClassSettings(ev, reader, expln);
                }
                else if (expln.Tag is AlfaViewScheme)
                {
                    PasteInViewScheme(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "ObjectViews")
                {
                    PasteInObjectViewRoot(ev, reader, expln, "");
                }
                else if (expln.Tag is string && (string)expln.Tag == "ObjectViewGroup")
                {
                    PasteInObjectViewRoot(ev, reader, expln, expln.Text);
                }
                else if (expln.Tag is AlfaObjectViewDef)
                {
                    PasteInObjectView(ev, reader, expln);
                }
                else if (expln.Tag is AlfaObjectCockpitDef)
                {
                    PasteInObjectCockpit(ev, reader, expln);
                }
                else if (expln.Tag is SecondaryViewDef)
                {
                    PasteInSecondaryView(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "TextTemplates")
                {
                    PasteInTextTemplateRoot(ev, reader, expln, "");
                }
                else if (expln.Tag is string && (string)expln.Tag == "TextTemplateGroup")
                {
                    PasteInTextTemplateRoot(ev, reader, expln, expln.Text);
                }
                else if (expln.Tag is AlfaTextTemplate)
                {
                    PasteInTextTemplate(ev, reader, expln);
                }
                else if (expln.Tag is AlfaLocaleTextTemplate)
                {
                    PasteInLocaleTextTemplate(ev, reader, expln);
                }
                else if (expln.Tag is AlfaTextTemplateQuery)
                {
                    PasteInTextTemplateQuery(ev, reader, expln);
                }
                else if (expln == wizardRoot)
                {
                    PasteInWizardRoot(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardDef)
                {
                    PasteInWizardDef(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardStep)
                {
                    PasteInWizardStepDef(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardCheck)
                {
                    PasteInWizardCheck(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardCondition)
                {
                    PasteInWizardCondition(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardAction)
                {
                    PasteInWizardAction(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardActionArray)
                {
                    PasteInWizardStepActions(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardCheckArray)
                {
                    PasteInWizardStepPostConditions(ev, reader, expln);
                }
                else if (expln.Tag is AlfaWizardConditionArray)
                {
                    PasteInWizardStepPreConditions(ev, reader, expln);
                }
                else if (expln == selectorRoot)
                {
                    PasteInSelectorRoot(ev, reader, expln);
                }
                else if (expln.Tag is AlfaSelectorDef)
                {
                    PasteInSelectorDef(ev, reader, expln);
                }
                else if (expln.Tag is AlfaSelectorClassEntry)
                {
                    PasteInSelectorClassEntry(ev, reader, expln);
                }
                else if (expln.Tag is string && (string)expln.Tag == "VisualizationItems")
                {
                    // The VisualizationItems node passes its own text as the group argument,
                    // whereas the other root nodes pass an empty string.
                    PasteInVisualizationItemRoot(ev, reader, expln, expln.Text);
                }
                else if (expln.Tag is VisualizationItem)
                {
                    PasteInVisualizationItem(ev, reader, expln);
                }
                else if (expln.Tag is AlfaConditionDef)
                {
                    // The two condition handlers receive no event: this one gets the reader and
                    // the node, the root handler below only the reader.
                    PasteInCondition(reader, expln);
                }
                else if (expln == conditionRoot)
                {
                    PasteInConditionsRoot(reader);
                }
            }
            catch (Exception ex)
            {
                // Every failure is wrapped as a TorlafenSolutionException, so callers and the
                // state object see a single exception type.
                if (!(ex is AlfaSolutionException))
                    ex = new AlfaSolutionException(ex);
                state.SetError(ex);
            }
            finally
            {
                // memStream is null only when its construction failed; closing it here runs on
                // success and on error alike.
                if (memStream != null)
                    memStream.Close();
            }
        }
    }
}
