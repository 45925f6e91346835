/*
 * Builds the right-click menu for a node in the designer's explorer tree. It tests the node's Tag,
 * which is either a marker string or a definition object, and compares the node with stored root
 * nodes. For each match it appends translated items, passing a command id as the second argument.
 * The sections run one after another in one method, so a node that matches several tests gets each
 * section's items in source order, and separators can stack. Most items depend on IsDesignMode,
 * IsDesignLightMode and whether the item is public or private. Several sections return early
 * outside design mode, which also skips every section below them.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;

namespace ZendeLin.Expand
{
    public partial class PresentationModelDesigner: ExpandDesigner, IPresentationModelDesigner
    {
	/// <summary>
	/// Appends items to cMenu for aNode without clearing it first. Each label goes through
	/// Tr.Translate, and each command id is a fixed string, some of them empty. On an early return,
	/// the items already added stay in the menu.
	/// </summary>
	private void FillObjectContextMenu( WebDesignerMenu cMenu, AlfaExplNode aNode)
        {
            // The is-string check comes before each cast, so object tags never reach the string
            // comparison; a null tag also fails the check.
            if ((aNode.Tag is string) && (string)aNode.Tag == "ContentAreas")
            {
                // The "ContentAreas" and "ObjectViewGroup" folders both offer class-based and
                // non-class-based area creation; only "ContentAreas" adds the report item, and
                // only in design mode.
                cMenu.AddItem(Tr.Translate("New Class-based Content Area..."), "CmNewContentArea_ClassBased");
                cMenu.AddItem(Tr.Translate("New Non-Class-based Content Area..."), "CmNewContentArea_NonClassBased");
                cMenu.AddSeparator();
                if (IsDesignMode)
                {
                    cMenu.AddItem(Tr.Translate("Content Areas Report..."), "CmObjectViewsReport");
                    cMenu.AddSeparator();
                }
            }
            else
                if ((aNode.Tag is string) && (string)aNode.Tag == "ObjectViewGroup")
                {
                    cMenu.AddItem(Tr.Translate("New Class-based Content Area..."), "CmNewContentArea_ClassBased");
                    cMenu.AddItem(Tr.Translate("New Non-Class-based Content Area..."), "CmNewContentArea_NonClassBased");
                    cMenu.AddSeparator();
                    if (IsDesignMode)
                        cMenu.AddSeparator();
                }
                else
                {
                    // Any other node is checked for an enclosing content area; when GetContentArea
                    // yields null, this whole block adds nothing.
                    AlfaObjectViewDef AView = GetContentArea(aNode);
                    if (AView != null)
                    {   // content area menu items:

                        if (aNode.Tag is AlfaObjectViewDef)
                        {
                            // && binds tighter than ||, so design mode alone is enough; otherwise
                            // the area must be non-private and at version V110. For example,
                            // outside design mode a non-private area of any other version gets
                            // none of these three items.
                            if (IsDesignMode || !AView.IsPrivate() && AView.Version == AlfaObjectViewDef.Versions.V110)
                            {
                                cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                                cMenu.AddSeparator();

                                cMenu.AddItem(Tr.Translate("Create Button ..."), "CmNewObjectViewButton");
                                cMenu.AddItem(Tr.Translate("Create New Content Page"), "CmNewContentPage");
                                cMenu.AddSeparator();
                            }

                            // Reached only when the tag is a content area definition. The designer
                            // item appears only when it is also a TorlafenObjectDef.
                            if (aNode.Tag is AlfaObjectDef)
                            {
                                AlfaObjectDef AObj = aNode.Tag as AlfaObjectDef;
                                // The designer item needs an unchanged object and, outside design
                                // mode, a public one; a pending change hides it in every mode.
                                if (!AObj.Changed && (IsDesignMode || AObj.IsPublic))
                                {
                                    cMenu.AddItem(Tr.Translate("Open Content Area Designer..."), "CmTestObjectView");
                                    cMenu.AddSeparator();
                                }
                            }

                            // The copy item is added for every content area definition tag,
                            // whatever the mode or visibility.
                            cMenu.AddItem(Tr.Translate("New Custom Content Area as Copy..."), "CmNewObjectViewAsCopy");
                            cMenu.AddSeparator();
                        }

                        // content area page submenu items:


                        AlfaViewEntry vEntry = aNode.Tag as AlfaViewEntry;
                        // The as-cast yields null for any tag that isn't an AlfaViewEntry, so only
                        // page entries get the page items below.
                        if (vEntry != null && vEntry.IsPage)
                        {
                            // Page entries read their rights from the parent node's content area.
                            // A page whose parent tag is not a TorlafenObjectViewDef gets only the
                            // common page items below.
                            AlfaObjectViewDef pView = aNode.Parent.Tag as AlfaObjectViewDef;
                            if (pView != null)
                            {
                                // The actor-based attribute section item is offered only when the
                                // parent area names a class; a null, empty or blank ClassName
                                // leaves it out.
                                if (!string.IsNullOrWhiteSpace(pView.ClassName))
                                    cMenu.AddItem(Tr.Translate(AlfaUIControlTexts.AttributeSectionViaActor), "");
                                // Indicator and evaluation items also need the parent content
                                // area; like the other page items, they carry an empty command id.
                                cMenu.AddItem(Tr.Translate("Add Indicator Item"), "");
                                cMenu.AddItem(Tr.Translate("Add Evaluation Item"), "");
                            }
                            // The items from here on are added for every page entry, whether or
                            // not the parent tag resolved to a content area.
                            cMenu.AddItem(Tr.Translate(AlfaUIControlTexts.AddPropertyGroupItem), "");
                            cMenu.AddItem(Tr.Translate("Add Report Item"), "");
                            cMenu.AddItem(Tr.Translate("Add Data Workbench Item"), "");
                            cMenu.AddItem(Tr.Translate("Add Content Area Item"), "");
                            cMenu.AddItem(Tr.Translate("Add Categorized Visual Item"), "");
                            cMenu.AddItem(Tr.Translate(AlfaUIControlTexts.AddClassEntryForPropertyValues), "");
                            cMenu.AddSeparator();
                        }

                        // profile group submenu items:

                        if (aNode.Tag is ProfileGroupDef)
                        {
                            // The content area is looked up again from the node; in design mode
                            // the short-circuit means IsPrivate is never called.
                            AlfaObjectViewDef View = GetContentArea(aNode);
                            if (IsDesignMode || !View.IsPrivate())
                                cMenu.AddItem(Tr.Translate("New Property"), "");
                        }
                    }
                }

            // application environment:

            if (aNode.Tag is AlfaAppEnvDef)
            {
                // On the environment node, reading, merging and date-based saving are offered only
                // in design mode.
                if (IsDesignMode)
                {
                    cMenu.AddItem(Tr.Translate("Read from File..."), "CmReadFromFile");
                    cMenu.AddItem(Tr.Translate("Merge from File(s)..."), "CmMergeFromFiles");
                    cMenu.AddItem(Tr.Translate("Save Changes for Date..."), "CmSaveChangesByDate");
                    cMenu.AddSeparator();
                }
                if (IsDesignMode)
                {
                    cMenu.AddItem(Tr.Translate("Translate XML Object..."), "CmTranslateXmlObject");
                    cMenu.AddSeparator();
                }
            }

            // applications submenu items:

            if (aNode.Tag is string && ((string)aNode.Tag) == "Applications")
            {
                // Outside design mode the Applications folder ends the method here, so none of the
                // later sections are evaluated for it.
                if (!IsDesignMode)
                    return;
                cMenu.AddItem(Tr.Translate("New Application..."), "CmNewApplication");
            }

            // edit dialogs folder submenu items:
            if (aNode == editViewRoot || (aNode.Tag is string && aNode.Tag.ToString() == "GROUP"))
            {
                // Edit dialog creation is offered on the stored edit-view root and on any folder
                // tagged "GROUP", in design mode only.
                if (IsDesignMode)
                {
                    cMenu.AddItem(Tr.Translate("New Edit Dialog..."), "CmNewEditView");
                    cMenu.AddSeparator();
                }

            }

            // style folder submenu items:

            if (aNode == styleRoot)
            {
                // The style, widget, custom editor, view scheme, text template and wizard folders
                // also accept light design mode; most other creation items need full design mode.
                if (IsDesignMode || IsDesignLightMode)
                {
                    cMenu.AddItem(Tr.Translate("Add New GUI Scheme"), "CmCreateGuiScheme");
                    cMenu.AddSeparator();
                }
            }


            // widgetsfolder submenu items:

            if (aNode == widgetRoot)
            {
                if (IsDesignMode || IsDesignLightMode)
                {
                    cMenu.AddItem(Tr.Translate("New Widget..."), "CmNewWidget");
                }
            }

            // condition folder and condition group submenu items:
            if (aNode == conditionRoot ||
                "ConditionGroup".Equals(aNode.Tag))
            { cMenu.AddItem(Tr.Translate("New Condition..."), "CmNewCondition"); }

          

            // custom editor folder submenu items:

            if ((aNode.Tag is string) && (((string)aNode.Tag).Equals("CustomEditors")))
            {
                if (IsDesignMode||IsDesignLightMode)
                {
                    cMenu.AddItem(Tr.Translate("Generate Custom Editor"), "CmGenerateCustomEditor");
                    cMenu.AddItem(Tr.Translate("New Custom Editor..."), "CmNewCustomEditor");
                    cMenu.AddItem(Tr.Translate("Delete Custom Editors..."), "CmDeleteCustomEditors");
                    cMenu.AddSeparator();
                }
            }

            // configuration folder submenu items:

            if (aNode == classSettingsRoot)
            {
                // The class settings and selector roots, like the condition root and condition
                // groups, add their creation items without any mode check.
                cMenu.AddItem(Tr.Translate("New Class Settings..."), "CmNewClassSettings");
                cMenu.AddSeparator();
            }

            // family settings array submenu items:

            if (aNode.Tag is AlfaClassPropSettingsArray)
            {
                // The class is read from the grandparent node. A class-prop settings array is
                // expected two levels below its TorlafenClass.
                AlfaClass AClass = aNode.Parent.Parent.Tag as AlfaClass;
                // Outside design mode the class must not be private; in design mode IsPrivate is
                // not called at all.
                if (IsDesignMode || !AClass.IsPrivate())
                {
                    cMenu.AddItem(Tr.Translate("Modify Access for Data Workbenches"), "CmCreateClassPropSettings");
                    cMenu.AddSeparator();
                }
            }

            // view schemes folder submenu items:

            if (aNode == viewSchemeRoot)
            {
                if (IsDesignMode || IsDesignLightMode)
                {
                    cMenu.AddItem(Tr.Translate("New View Scheme..."), "CmNewViewScheme");
                    cMenu.AddSeparator();
                }
            }

            // selectors folder submenu items:

            if (aNode == selectorRoot)
            {
                cMenu.AddItem(Tr.Translate("New Selector..."), "CmNewSelector");
                cMenu.AddSeparator();
            }

            // selector submenu items:
            if (aNode.Tag is AlfaSelectorDef)
            {
                AlfaSelectorDef ASelector = (AlfaSelectorDef)aNode.Tag;
                // A selector node gets the class entry item in design mode or when public; the
                // later selector section adds usage and review items to the same node.
                if (IsDesignMode || ASelector.IsPublic)
                {
                    cMenu.AddItem(Tr.Translate("New Class Entry..."), "CmNewSelectorClassEntry");
                    cMenu.AddSeparator();
                }
            }

            // presentation objects-folder submenu items
            if ((aNode.Tag is string) &&
                ((string)aNode.Tag == "PresentationObjects"))
            {
                // Outside design mode the PresentationObjects folder returns here, so every later
                // section is skipped.
                if (!IsDesignMode)
                    return;
                cMenu.AddItem(Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
                cMenu.AddSeparator();
            }

            //ObjectPresentation workspace group: CmNewPresentationObject, CmSaveAs
            if ((aNode.Tag is string) &&
                ((string)aNode.Tag == "PresentationGroup"))
            {
                // The PresentationGroup branch always returns: outside design mode before adding
                // anything, otherwise after Save As. No later section runs for this tag.
                if (!IsDesignMode)
                    return;
                cMenu.AddItem(Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
                cMenu.AddSeparator();
                cMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
                return;
            }

            // XML object submenu items:

            if (aNode.Tag is AlfaXmlObject)
            {
                // Outside both design modes an XML object ends the method here; in light mode only
                // the default-values item can appear.
                if (!IsDesignMode && !IsDesignLightMode)
                    return;
                if (IsDesignMode)
                    cMenu.AddItem(Tr.Translate("Generate XSD from XML Template..."), "CmGenerateXsdFromXmlTemplate");

                // The default-values item needs design mode or a non-private object, plus a
                // template that differs from the empty string.
                if (IsDesignMode || !((AlfaXmlObject)aNode.Tag).IsPrivate())
                {
                    if (((AlfaXmlObject)aNode.Tag).XmlTemplate != "")
                    {
                        cMenu.AddItem(Tr.Translate("Replace Configuration with Default Values..."), "CmSetFromXmlTemplate");
                        cMenu.AddSeparator();
                    }
                }
                // Copying an XML object requires full design mode.
                if (IsDesignMode)
                    cMenu.AddItem(Tr.Translate("New XML Object as Copy..."), "CmNewXMLObjectAsCopy");
            }

            // XML objects group / object group submenu items:

            if (aNode.Tag is string)
            {
                // The XML object root and group folders share the design-mode New XML Object item
                // with the solution manager node below.
                if ((string)aNode.Tag == "XmlObjects" ||
                    (string)aNode.Tag == "XmlObjectGroup")
                {
                    if (IsDesignMode)
                    {
                        cMenu.AddItem(Tr.Translate("New XML Object..."), "CmNewXmlObject");
                        cMenu.AddSeparator();
                    }
                }
            }

            if (aNode.Tag is AlfaSolutionManagerDef)
            {
                if (IsDesignMode)
                {
                    cMenu.AddItem(Tr.Translate("New XML Object..."), "CmNewXmlObject");
                    cMenu.AddSeparator();
                }
            }
            // text templates group / template group submenu items:
            if (aNode.Tag is string)
            {
                // Text template folders accept either design mode.
                if ((string)aNode.Tag == "TextTemplates" || (string)aNode.Tag == "TextTemplateGroup")
                {
                    if (IsDesignMode || IsDesignLightMode)
                    {
                        cMenu.AddItem(Tr.Translate("New Text Template"), "CmNewTextTemplate");
                        cMenu.AddSeparator();
                    }
                }
            }

            // wizards folder submenu items:

            if (aNode == wizardRoot || (aNode.Tag is string && (string)aNode.Tag == "WizardGroup"))
            {
                // Both the wizard root and any folder tagged "WizardGroup" get the wizard creation
                // item in either design mode.
                if (IsDesignMode || IsDesignLightMode)
                {
                    cMenu.AddItem(Tr.Translate("New Wizard..."), "CmNewWizard");
                    cMenu.AddSeparator();
                }
            }

            // wizard submenu items:

            if (aNode.Tag is AlfaWizardDef)
            {
                // Usage, copy and the two configuration items are added for every wizard in every
                // mode. Each configuration item is passed to CeConfigureEnabler right after it is
                // added.
                cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                cMenu.AddSeparator();
                // By precedence this means design mode, or light mode with a non-private wizard.
                // For example, light mode with a private wizard skips the step and secondary view
                // items.
                if (IsDesignMode || IsDesignLightMode && !((AlfaWizardDef)aNode.Tag).IsPrivate)
                    cMenu.AddItem(Tr.Translate("New Wizard Step..."), "CmNewWizardStep");
                cMenu.AddItem(Tr.Translate("New Wizard as Copy..."), "CmNewWizardAsCopy");

                WebDesignerMenuItem mi = cMenu.AddItem(Tr.Translate("Configure Wizard..."), "CmCustomizeWizard");
                CeConfigureEnabler(mi);
                mi = cMenu.AddItem(Tr.Translate("Reset Wizard Configuration..."), "CmResetWizardConfiguration");
                CeConfigureEnabler(mi);
                cMenu.AddSeparator();
                if (IsDesignMode || IsDesignLightMode && !((AlfaWizardDef)aNode.Tag).IsPrivate)
                    cMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
                cMenu.AddSeparator();
                // Compiling a wizard requires full design mode.
                if (IsDesignMode)
                {
                    cMenu.AddItem(Tr.Translate("Compile..."), "CmCompileWizard");
                    cMenu.AddSeparator();
                }
            }

            // wizard step submenu items:

            if (aNode.Tag is AlfaWizardStep)
            {
                AlfaExplNode wNode = GetWizardNode(aNode);
                // Wizard step rights follow the owning wizard, not the step. The cast assumes
                // GetWizardNode returns a node whose tag is a TorlafenWizardDef.
                if (IsDesignMode || IsDesignLightMode && !((AlfaWizardDef)wNode.Tag).IsPrivate)
                {
                    cMenu.AddItem(Tr.Translate("New Wizard Sub-Step..."), "CmNewWizardStep");
                    cMenu.AddItem(Tr.Translate("Edit Wizard Step Header..."), "CmWizardStepHeaderXmlEdit");
                    cMenu.AddSeparator();
                    cMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
                    cMenu.AddSeparator();
                }
            }

            // wizard action array submenu items:

            if (aNode.Tag is AlfaWizardActionArray)
            {
                AlfaWizardActionArray ActArray = (AlfaWizardActionArray)aNode.Tag;
                // Action, check and condition arrays use the same rights test as wizard steps,
                // reading IsPrivate from the owning wizard's tag.
                AlfaExplNode wNode = GetWizardNode(aNode);
                if (IsDesignMode || IsDesignLightMode && !((AlfaWizardDef)wNode.Tag).IsPrivate)
                {
                    // The event type picks the label and command: StepEntered and StepExited have
                    // their own items, and any other value falls through to the cancelled-step
                    // item.
                    if (ActArray.EventType == QuanoLix.WizardActionEventType.StepEntered)
                        cMenu.AddItem(Tr.Translate("New Action on Entered Step..."), "CmNewWizardOnEnterStepAction");
                    else if (ActArray.EventType == QuanoLix.WizardActionEventType.StepExited)
                        cMenu.AddItem(Tr.Translate("New Action on Exited Step..."), "CmNewWizardOnExitStepAction");
                    else
                        cMenu.AddItem(Tr.Translate("New Action on Cancelled Step..."), "CmNewWizardOnCancelStepAction");
                    cMenu.AddSeparator();
                }
            }

            // wizard check array submenu items:

            if (aNode.Tag is AlfaWizardCheckArray)
            {
                AlfaExplNode wNode = GetWizardNode(aNode);
                if (IsDesignMode || IsDesignLightMode && !((AlfaWizardDef)wNode.Tag).IsPrivate)
                {
                    cMenu.AddItem(Tr.Translate("New Post-Condition..."), "CmNewWizardCheckEntry");
                    cMenu.AddSeparator();
                }
            }

            // wizard condition array submenu items:

            if (aNode.Tag is AlfaWizardConditionArray)
            {
                AlfaExplNode wNode = GetWizardNode(aNode);
                if (IsDesignMode || IsDesignLightMode && !((AlfaWizardDef)wNode.Tag).IsPrivate)
                {
                    cMenu.AddItem(Tr.Translate("New Pre-Condition..."), "CmNewWizardPrecondition");
                    cMenu.AddSeparator();
                }
            }
            // state monitor group / object view group submenu items:
            if (aNode.Tag is string )
            {
                // "ObjectViewGroup" also matched the content area branch near the start, so in
                // design mode that folder shows both content area and monitor template items.
                if ((string)aNode.Tag == "Monitor Templates" || (string)aNode.Tag == "ObjectViewGroup")
                {
                    if (IsDesignMode)
                    {
                        cMenu.AddItem(Tr.Translate("New Monitor Template..."), "CmNewStateMonitor");
                        cMenu.AddSeparator();
                    }
                }
            }

            // application submenu items:

            if (aNode.Tag is AlfaAppDef)
            {
                // Outside design mode an application node ends the method here.
                if (!IsDesignMode)
                    return;
                AlfaAppType AAppType = ((AlfaAppDef)aNode.Tag).AppType;
                // The explorer items depend on the app type, while the run item below is added for
                // every application in design mode.
                if (AAppType == AlfaAppType.ExplorerBased || AAppType == AlfaAppType.ExplorerBased)
                {
                    cMenu.AddItem(Tr.Translate("New Explorer..."), "CmNewExplorer");
                    cMenu.AddItem(Tr.Translate("Manage Explorers..."), "CmManageAppExplorers");
                }
                cMenu.AddSeparator();
                WebDesignerMenuItem mi = cMenu.AddItem(Tr.Translate("Run Application..."), "CmRunApplication");
                // Run Application is disabled while the expand manager reports changes and enabled
                // otherwise.
                mi.Enabled = ms.ExpandManager.Changed ? false : true;
                cMenu.AddSeparator();
            }

            // explorer submenu items:

            if (aNode.Tag is AlfaExplorerDef)
            {
                // Outside design mode an explorer node ends the method. In design mode, node
                // creation and detaching are offered only when the explorer sits directly under an
                // application node; otherwise only a separator is added.
                if (!IsDesignMode)
                    return;
                if (aNode.Parent.Tag is AlfaAppDef)
                {
                    cMenu.AddItem(Tr.Translate("New Node..."), "CmNewExplNode");
                    cMenu.AddItem(Tr.Translate("Detach Explorer from Application"), "CmRemoveExplorer");
                }
                cMenu.AddSeparator();
            }

            // explorer node submenu items:

            if (aNode.Tag is AlfaExplNodeDef)
            {
                // Explorer node definitions also return outside design mode; in design mode they
                // get the workspace items.
                if (!IsDesignMode)
                    return;
                AlfaExplNodeDef aExplNode = (AlfaExplNodeDef)aNode.Tag;
                cMenu.AddItem(Tr.Translate("New Workspace..."), "CmNewWorkSpace");
                cMenu.AddItem(Tr.Translate("Add Workspaces..."), "CmAddWorkSpaces");
                cMenu.AddSeparator();
            }

            // work space / presentation submenu items

            if ((aNode.Tag is AlfaWorkSpaceDef) ||
               (IsViewEntryWorkspace(aNode)))
            {
                // A workspace node is tagged either with its definition or with a view entry;
                // GetWorkspace resolves it, and a null result adds nothing.
                AlfaWorkSpaceDef wspace = GetWorkspace(aNode);
                if (wspace != null)
                {
                    if (IsDesignMode)
                        cMenu.AddItem(Tr.Translate("New View..."), "CmNewGraphicView");
                    // Adding views and reports needs design mode or a public workspace, while
                    // creating a view, copying and removing need design mode.
                    if (IsDesignMode || wspace.IsPublic)
                    {
                        cMenu.AddItem(Tr.Translate("Add Views..."), "CmAddGraphicViews");
                        cMenu.AddItem(Tr.Translate("Add Reports..."), "CmAddReports");
                        cMenu.AddSeparator();
                    }
                    if (IsDesignMode)
                    {
                        cMenu.AddItem(Tr.Translate("Copy Workspace"), "CmCopyWorkspace");
                        cMenu.AddItem(Tr.Translate("Remove Workspace"), "CmRemoveWorkSpace");
                        cMenu.AddSeparator();
                    }
                }
            }

            // graphic view submenu items:

            if ((aNode.Tag is AlfaViewDef) ||
                 (IsViewEntryGraphicView(aNode)))
            {
                // As with workspaces, a view is reached through its definition or through a view
                // entry. isSelectorChild marks views listed under a selector class entry, and
                // those later skip the copy, edit-dialog copy and clear items.
                AlfaViewDef AView = GetGraphicView(aNode);
                bool isSelectorChild = aNode.Parent.Tag is AlfaSelectorClassEntry;
                if (AView != null)
                {
                    // The view type chooses one of three groups: instance and custom editors,
                    // widgets, and every other type.
                    if (AView.Type == AlfaViewDef.Types.InstanceEditor || AView.Type == AlfaViewDef.Types.CustomEditor)
                    {
                        if (IsDesignMode || AView.IsPublic)
                        {
                            cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                            cMenu.AddSeparator();
                        }
                        // The two original-editor items depend only on
                        // HTFEditorManager.IsHTFEditor, not on mode or visibility.
                        if (HTFEditorManager.IsHTFEditor(ms, AView))
                        {
                            cMenu.AddItem(Tr.Translate("Show Usage for Original Editor..."), "CmShowUsageForOriginalEditor");
                            cMenu.AddSeparator();

                            cMenu.AddItem(Tr.Translate("Update all Possible Usages for Original Editor..."), "CmReplaceAllUsagesForOriginalEditor");
                            cMenu.AddSeparator();
                        }
                        if (IsDesignMode || AView.IsPublic)
                        {
                            cMenu.AddItem(Tr.Translate("Design Editor"), "CmEditView");
                            // Instance editors review through CmTestEditor and can also be
                            // configured; custom editors review through CmTestCustomEditor and
                            // have no configure item.
                            if (AView.Type == AlfaViewDef.Types.InstanceEditor)
                            {
                                cMenu.AddItem(Tr.Translate("Review Editor..."), "CmTestEditor");
                                cMenu.AddItem(Tr.Translate("Configure Editor..."), "CmCustomizeEditor");
                            }
                            else
                            {
                                cMenu.AddItem(Tr.Translate("Review Editor..."), "CmTestCustomEditor");
                            }
                            cMenu.AddItem(Tr.Translate("New Visibility Rule"), "CmNewVisibilityRule");
                            cMenu.AddItem(Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
                            cMenu.AddSeparator();
                        }
                    }
                        else
                            if (AView.Type == AlfaViewDef.Types.Widget )
                        { 
                        // Widgets get only the usage and design items, and only in design mode or
                        // when public.
                        if (IsDesignMode || AView.IsPublic)
                        {
                            cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                            cMenu.AddSeparator();

                            cMenu.AddItem(Tr.Translate("Design View"), "CmEditView");
                         }
                        cMenu.AddSeparator();
                        
                    }
                    else
                    {
                        // For every other type, usage and design need design mode or a public
                        // view; Add Secondary View is offered only for graphic views.
                        if (IsDesignMode || AView.IsPublic)
                        {
                            cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                            cMenu.AddSeparator();
                            cMenu.AddItem(Tr.Translate("Design View"), "CmEditView");
                            if (AView.Type != AlfaViewDef.Types.Widget)
                                cMenu.AddItem(Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
                            if (AView.Type == AlfaViewDef.Types.GraphicView)
                                cMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
                        }
                        cMenu.AddSeparator();
                        if (AView.Type != AlfaViewDef.Types.Widget)
                        cMenu.AddItem(Tr.Translate("Specify Caption and Description..."), "CmSpecifyCaptionAndDescriptionOfView");
                        cMenu.AddSeparator();
                    }
                    if (!isSelectorChild) {
                        // Copy View needs design mode and a node reached through a view entry, so
                        // a node tagged directly with the view definition never offers it.
                        if (IsDesignMode && IsViewEntryGraphicView(aNode))
                        {
                            cMenu.AddItem(Tr.Translate("Copy View"), "CmCopyGraphicView");
                            cMenu.AddSeparator();
                        }

                        // Copying as an edit dialog is offered for non-public instance editors in
                        // any mode.
                        if (AView.Type == AlfaViewDef.Types.InstanceEditor && !AView.IsPublic)
                        {
                            cMenu.AddItem(Tr.Translate("New Edit Dialog as Copy..."), "CmNewEditViewAsCopy");
                            cMenu.AddSeparator();
                        }

                        // Clearing user context settings requires design mode.
                        if (IsDesignMode)
                        {
                            cMenu.AddItem(Tr.Translate("Clear User Context Settings..."), "CmClearUsrSettings");
                            cMenu.AddSeparator();
                        }
                    }
                }
            }

            // profile submenu items:

            if (IsViewEntryProfile(aNode))
            {
                // The direct cast needs the tag to be an AlfaViewEntry whenever IsViewEntryProfile
                // is true; an entry with a null Profile adds nothing.
                AlfaViewEntry vEntry = (AlfaViewEntry)aNode.Tag;
                if (vEntry.Profile != null)
                {
                    AlfaObjectViewDef View = GetContentArea(aNode);
                    if (IsDesignMode || !View.IsPrivate())
                    {
                        // A property group can be created only for a profile directly under a
                        // content area node. The property and copy items are added for any profile
                        // that passes the rights test.
                        if (aNode.Parent.Tag is AlfaObjectViewDef)
                            cMenu.AddItem(Tr.Translate("New Property Group"), "CmNewProfileGroup");
                        cMenu.AddItem(Tr.Translate("New Property"), "CmNewProfileProperty");
                        cMenu.AddItem(Tr.Translate("Copy Attribute Section"), "CmCopyProfile");
                    }
                }
            }

            // report submenu items:

            if (IsViewEntryReport(aNode))
            {
                // Report entries get the remove item in every mode, with no rights test.
                cMenu.AddItem(Tr.Translate("Remove Report"), "CmRemoveView");
            }

            // profile group submenu items:

            if (aNode.Tag is ProfileGroupDef)
            {

                // The profile group's content area is found from the node; in design mode
                // IsPrivate is not called.
                AlfaObjectViewDef View = GetContentArea(aNode);
                if (IsDesignMode || !View.IsPrivate())
                    cMenu.AddItem(Tr.Translate("New Property"), "CmNewProfileProperty");
            }

            // class settings submenu items:

            if (aNode.Tag is AlfaClassSettings)
            {
                AlfaClassSettings caSettings = (AlfaClassSettings)aNode.Tag;
                cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                cMenu.AddSeparator();
                // The class is looked up by the settings' ClassName. The stereotype copy item
                // appears only when the class is found and has at least one stereotype.
                AlfaClass caClass = ms.FindClassByName(caSettings.ClassName);
                cMenu.AddItem(Tr.Translate("New Class Settings as Copy..."), "CmNewClassSettingsAsCopy");
                if (caClass != null && caClass.Stereotypes.Count > 0)
                    cMenu.AddItem(Tr.Translate("New Class Settings for Stereotype as Copy..."), "CmNewClassSettingsStereotypeAsCopy");
                cMenu.AddSeparator();
            }

            // view scheme submenu items:

            if (aNode.Tag is AlfaViewScheme)
            {
                // View schemes get the usage and copy items in every mode.
                AlfaViewScheme aScheme = (AlfaViewScheme)aNode.Tag;
                cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                cMenu.AddSeparator();
                cMenu.AddItem(Tr.Translate("New View Scheme as Copy..."), "CmNewViewSchemeAsCopy");
                cMenu.AddSeparator();
            }

            // object / selector view submenu items:

            if (aNode.Tag is AlfaPresentationDef && !(aNode.Tag is AlfaViewDef))
            {
                // Presentation definitions that are not view definitions get Show Usage in every
                // mode; button and item creation need design mode or CanEditView returning true
                // for the node.
                cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                if (IsDesignMode || CanEditView(aNode))
                {
                    cMenu.AddItem(Tr.Translate("Create Button ..."), "CmNewPresentationButton");
                    cMenu.AddItem(Tr.Translate("Create Presentation Object Item ..."), "CmNewPresentationItem");
                    cMenu.AddSeparator();
                }
            }

            // submenu button item submenu commands:

            if (aNode.Tag is AlfaButton && ((AlfaButton)aNode.Tag).Parent == null)
            {
                // Only buttons without a parent reach this section, and outside design mode they
                // end the method here.
                if (!IsDesignMode)
                    return;
                cMenu.AddItem(Tr.Translate("Create Menu Item ..."), "CmNewSubMenuItem");
                cMenu.AddItem(Tr.Translate("Create Menu Separator ..."), "CmNewMenuSeparator");
                cMenu.AddSeparator();
            }

            // object presentation root submenu items:

            if (aNode.Tag is string && (string)aNode.Tag == "ObjectPresentationsGroup")
            {
                // The object presentation root offers creation in every mode.
                cMenu.AddItem(Tr.Translate("New Object Presentation..."), "CmNewObjectPresentation");
            }

            // monitor summary submenu items
            if ((aNode.Tag is AlfaStateMonitorDef) && IsDesignMode)
            {
                // Monitor definitions get their item only in design mode, because the mode is part
                // of the section's test.
                cMenu.AddItem(Tr.Translate("New Monitor Item..."), "CmNewStateMonitorItem");
                cMenu.AddSeparator();
            }


            // text templates submenu items

            if (aNode.Tag is AlfaTextTemplate)
            {
                cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                cMenu.AddSeparator();
                // By precedence this means design mode, or light mode with a non-private template;
                // either one unlocks the locale text, query and test mail items.
                if (IsDesignMode || IsDesignLightMode && !((AlfaTextTemplate)aNode.Tag).IsPrivate)
                {
                    cMenu.AddItem(Tr.Translate("Create Locale Text..."), "CmNewLocaleTextTemplate");
                    cMenu.AddItem(Tr.Translate("Create Text Query"), "CmNewTextTemplateQuery");
                    cMenu.AddItem(Tr.Translate("Send Test Mail"), "CmSendTestMail");
                }
            }
            // selector submenu items:

            if (aNode.Tag is AlfaSelectorDef)
            {
                // This is the second selector section; its usage and review items follow any class
                // entry item added earlier for the same node.
                cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                cMenu.AddSeparator();

                // Review needs design mode, or light mode with an accessibility other than Local.
                if (IsDesignMode || IsDesignLightMode && ((AlfaSelectorDef)aNode.Tag).Accessibility != AlfaAccessibility.Local)
                    cMenu.AddItem(Tr.Translate("Review Selector..."), "CmTestSelector");
            }
            {
                // condition submenu items:

                AlfaConditionDef aCondition = aNode.Tag as AlfaConditionDef;
                // A condition definition gets Show Usage in every mode; Test Condition also needs
                // the Report type and content that is not null, empty or whitespace.
                if (aCondition != null)
                {
                    cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                    if (aCondition.Type == AlfaConditionDef.Types.Report && !String.IsNullOrWhiteSpace(aCondition.Content))
                    {
                        cMenu.AddItem(Tr.Translate("Test Condition..."), "CmTestCondition");
                    }
                    cMenu.AddSeparator();
                }
            }

            // condition and condition folder:

            if (CanChangeState())
            {
                // State items appear only when CanChangeState allows it, and only for executable
                // object definitions and the condition root. Each new item is passed to its own Ce
                // helper.
                if (aNode.Tag is AlfaExecObjectDef || aNode == conditionRoot)
                {
                    CeSetToPlan(cMenu.AddItem(Tr.Translate("Set Condition State to 'Plan'"), "CmSetStateToPlan"));
                    CeSetToActive(cMenu.AddItem(Tr.Translate("Set Condition State to 'Active'"), "CmSetStateToActive"));
                    CeSetToRetired(cMenu.AddItem(Tr.Translate("Set Condition State to 'Retired'"), "CmSetStateToRetired"));
                    cMenu.AddSeparator();
                }
            }


            // visualization templates submenu items:

            if (aNode == visualizationRoot ||
                (aNode.Tag is string  && (string)aNode.Tag == "VisualizationItemGroup"))
            {
                // The visualization root and its groups get the HTML template item in every mode;
                // the stylesheet and script items need design mode.
                cMenu.AddItem(Tr.Translate("New HTML Template..."), "CmNewHTMLTemplate");
                if (IsDesignMode)
                {
                    cMenu.AddItem(Tr.Translate("New Stylesheet..."), "CmNewStyleSheet");
                    cMenu.AddItem(Tr.Translate("New Java Script..."), "CmNewJavaScript");                    
                }
                cMenu.AddSeparator();
            }

            if (aNode.Tag is VisualizationItem)
            {
                // Visualization items show usage in either design mode.
                if (IsDesignMode || IsDesignLightMode)
                    cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            }
            // GUI scheme submenu items:
            if (aNode.Tag is AlfaGuiScheme)
            {
                // GUI schemes get the usage and reset items in either design mode; this is the
                // last section, so the method then returns.
                if (IsDesignMode || IsDesignLightMode)
                {
                    cMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                    cMenu.AddSeparator();
                    cMenu.AddItem(Tr.Translate("Reset style to default values..."), "CmResetGuiScheme");
                    cMenu.AddSeparator();
                }
            }
        } // void FillObjectContextMenu(...)
    }
} // namespace ZendeLin.Expand    
