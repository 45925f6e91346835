/*
 * Builds the right-click menu for one node of the designer's explorer tree by appending translated
 * items, each tagged with a command name string. A node is recognised either by reference identity
 * with one of the root node fields (editViewRoot, styleRoot, conditionRoot and others) or by its
 * Tag, which is either a definition object tested by type or a marker string compared by value.
 * The checks run one after another in a fixed order, so a node that matches several of them
 * collects items from each, in that order. Most items depend on IsDesignMode or IsDesignLightMode
 * and often on the object's own private or public flag. Several blocks return early, and that
 * return also skips every block after them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using AlfaCore;
using QuanoLix;
using PrideRen;
using PrideRen.Expand;
using System.Linq;
using System.Security.Cryptography;
using ZendeLin.ExpandWeb_Old;

#pragma warning disable
namespace ZendeLin {
  // -------------------------------------------------------------------------
  //
  //                        Init, Menu Handling
  //
  // -------------------------------------------------------------------------
  public partial class AlfaPMDesigner : ExpandDesignerBase_OLD
    {
        /// <summary>
        /// Appends items to aMenu and never removes any. It returns nothing. Which items appear
        /// depends on aNode, the two design mode flags, bEnableCreateAsCopy and CanChangeState.
        /// </summary>
        public void FillObjectContextMenu(WebDesignerMenu aMenu, AlfaExplNode aNode)
        {
            // Runs before any test or return, so every node gets the assistant items whatever its
            // kind or the current mode.
            CreateAssistanMenu(aMenu, aNode);

            // An environment definition node gets two separator-terminated groups, and both need
            // full design mode. Light design mode adds nothing here.
            if (aNode.Tag is AlfaAppEnvDef)
            {
                if (IsDesignMode)
                {
                    aMenu.AddItem(Tr.Translate("Read from File..."), "CmReadFromFile");
                    aMenu.AddItem(Tr.Translate("Merge from File(s)..."), "CmMergeFromFiles");
                    aMenu.AddItem(Tr.Translate("Save Changes for Date..."), "CmSaveChangesByDate");
                    aMenu.AddSeparator();
                }
                if (IsDesignMode)
                {
                    aMenu.AddItem(Tr.Translate("Translate XML Object..."), "CmTranslateXmlObject");
                    aMenu.AddSeparator();
                }
            }

          if (aNode.Tag is string && (string)aNode.Tag == "Applications")
          {
            // The return ends the whole method, not just this block. Outside design mode the
            // "Applications" node therefore gets no item from any later block.
            if (!IsDesignMode) return;

            aMenu.AddItem(Tr.Translate("New Application..."), "CmNewApplication");
          }

          // Matches the edit view root by reference, or any node whose string tag is "GROUP".
          if (aNode == editViewRoot || (aNode.Tag is string && aNode.Tag.ToString() == "GROUP"))
          {
            if (IsDesignMode)
            {
              aMenu.AddItem (Tr.Translate("New Edit Dialog..."), "CmNewEditView");
              aMenu.AddSeparator();
            }
          }

          if (aNode == styleRoot)
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem (Tr.Translate("Add New GUI Scheme"), "CmCreateGuiScheme");
              aMenu.AddSeparator();
            }
          }

          if (aNode == widgetRoot)
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem (Tr.Translate("New Widget..."), "CmNewWidget");
            }
          }

          // Calling Equals on the literal gives false for a null or non-string Tag, so no type
          // test is needed. The item is added in every mode.
          if (aNode == conditionRoot || "ConditionGroup".Equals(aNode.Tag))
          {
            aMenu.AddItem (Tr.Translate("New Condition..."), "CmNewCondition");
          }

          // The is-string test comes first, so Equals is only called on a non-null string tag.
          if (aNode.Tag is string && aNode.Tag.Equals("CustomEditors"))
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem (Tr.Translate("Generate Custom Editor"), "CmGenerateCustomEditor");
              aMenu.AddItem (Tr.Translate("New Custom Editor..."), "CmNewCustomEditor");
              aMenu.AddItem (Tr.Translate("Delete Custom Editors..."), "CmDeleteCustomEditors");
              aMenu.AddSeparator();
            }
          }

          // Unlike most root blocks, this item is added in every mode.
          if (aNode == classSettingsRoot)
          {
            aMenu.AddItem(Tr.Translate("New Class Settings..."), "CmNewClassSettings");
            aMenu.AddSeparator();
          }

          // The owning class is two levels up the tree: the array node's parent's parent. If that
          // tag is not a TorlafenClass, clsNode is null, and the IsPrivate read throws outside
          // design mode. In design mode the || short-circuits, so IsPrivate is never read.
          if (aNode.Tag is AlfaClassPropSettingsArray)
          {
            var clsNode = aNode.Parent.Parent.Tag as AlfaClass;
            if (IsDesignMode || !clsNode.IsPrivate())
            {
              aMenu.AddItem(Tr.Translate("Modify Access for Data Workbenches"), "CmCreateClassPropSettings");
              aMenu.AddSeparator();
            }
          }

          if (aNode == viewSchemeRoot)
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem (Tr.Translate("New View Scheme..."), "CmNewViewScheme");
              aMenu.AddSeparator();
            }
          }
          if (aNode == selectorRoot)
          {
            aMenu.AddItem (Tr.Translate("New Selector..."), "CmNewSelector");
            aMenu.AddSeparator();
          }
          // Selector definitions are matched again further down, where Show Usage and Review
          // Selector are added. Their menu therefore starts with the class entry item, and those
          // two come later.
          if (aNode.Tag is AlfaSelectorDef)
          {
            var sel = (AlfaSelectorDef) aNode.Tag;
            // Here a selector counts as open when IsPublic is true. The later selector block tests
            // Accessibility against Private instead.
            if (IsDesignMode || sel.IsPublic)
            {
              aMenu.AddItem (Tr.Translate("New Class Entry..."), "CmNewSelectorClassEntry");
              aMenu.AddSeparator();
            }
          }

          if (aNode.Tag is string && (string) aNode.Tag == "PresentationObjects")
          {
            // The return ends the method, so the root presentation objects node gets nothing from
            // later blocks outside design mode.
            if (!IsDesignMode) return;

            aMenu.AddItem (Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
            aMenu.AddSeparator();
          }
          // A presentation group ends the method in every mode. Outside design mode it returns
          // empty-handed. In design mode it returns after Save As, so no later block adds anything
          // to it.
          if (aNode.Tag is string && (string)aNode.Tag == "PresentationGroup")
          {
            if (!IsDesignMode) return;

            aMenu.AddItem(Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
            aMenu.AddSeparator();
            aMenu.AddItem(Tr.Translate("Save As..."), "CmSaveAs");
            return;
          }

          // Outside both design modes the method ends here. In light mode an XML object can still
          // get the default-values item if it is not private.
          if (aNode.Tag is AlfaXmlObject) {

            if (!IsDesignMode && !IsDesignLightMode) return;

            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("Generate XSD from XML Template..."), "CmGenerateXsdFromXmlTemplate");
            }
            if (IsDesignMode || !((AlfaXmlObject)aNode.Tag).IsPrivate())
            {
              // The default-values item needs a template that is not the empty string. With an
              // empty template, only the XSD and copy items (design mode) can appear.
              if ((((AlfaXmlObject)aNode.Tag).XmlTemplate != ""))
              {
                aMenu.AddItem (Tr.Translate("Replace Configuration with Default Values..."), "CmSetFromXmlTemplate");
                aMenu.AddSeparator();
              }
            }

            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("New XML Object as Copy..."), "CmNewXMLObjectAsCopy");
            }
          }

          // The XML objects root, its groups and a solution manager definition (next block) all
          // get the same "New XML Object..." command in design mode.
          if (aNode.Tag is string && ((string)aNode.Tag == "XmlObjects" || (string)aNode.Tag == "XmlObjectGroup"))
          {
            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("New XML Object..."), "CmNewXmlObject");
              aMenu.AddSeparator();
            }
          }

          if (aNode.Tag is AlfaSolutionManagerDef)
          {
            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("New XML Object..."), "CmNewXmlObject");
              aMenu.AddSeparator();
            }
          }

          if (aNode.Tag is string && ((string) aNode.Tag == "TextTemplates" || (string) aNode.Tag == "TextTemplateGroup"))
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem (Tr.Translate("New Text Template"), "CmNewTextTemplate");
              aMenu.AddSeparator();
            }
          }

          // New Object View is offered in every mode. The report item is only for the
          // "ObjectViews" root, not for a group. The two skin toggles that follow are also shown
          // in every mode.
          if (aNode.Tag is string && ((string) aNode.Tag == "ObjectViews" || (string) aNode.Tag == "ObjectViewGroup"))
          {
            aMenu.AddItem (Tr.Translate("New Object View..."), "CmNewObjectView");
            aMenu.AddSeparator();

            if (IsDesignMode)
            {
              if ((string)aNode.Tag == "ObjectViews")
              {
                aMenu.AddItem(Tr.Translate("Object Views Report..."), "CmObjectViewsReport");
              }
              // This separator is added for both the root and a group in design mode, even when
              // the report item above is skipped.
              aMenu.AddSeparator();
            }

            aMenu.AddItem(Tr.Translate("Turn GUI Scheme Common Container Skin On for All Flow Panel Cockpits"), "CmGSStyleFlowPanelsON");
            aMenu.AddItem(Tr.Translate("Turn GUI Scheme Common Container Skin Off for All Flow Panel Cockpits"), "CmGSStyleFlowPanelsOFF");
            aMenu.AddSeparator();
          }

          // Wizards are created under the wizard root or under any node tagged "WizardGroup".
          if (aNode == wizardRoot || (aNode.Tag is string && (string) aNode.Tag == "WizardGroup"))
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem (Tr.Translate("New Wizard..."), "CmNewWizard");
              aMenu.AddSeparator();
            }
          }


          if (aNode.Tag is AlfaWizardDef)
          {
            // Show Usage and the two configuration items appear in every mode. Only step creation,
            // secondary views and compiling depend on the mode.
            aMenu.AddItem (Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            aMenu.AddSeparator();

            // Full design mode always passes. Light mode passes only for a wizard whose IsPrivate
            // is false. Without either mode, the test fails.
            if (IsDesignMode || (IsDesignLightMode && !((AlfaWizardDef) aNode.Tag).IsPrivate))
            {
              aMenu.AddItem(Tr.Translate("New Wizard Step..."), "CmNewWizardStep");
            }
            // bEnableCreateAsCopy is a field of this designer. It is also read by the class
            // settings, view scheme, object view and edit dialog copy items.
            if (bEnableCreateAsCopy)
            {
              aMenu.AddItem(Tr.Translate("New Wizard as Copy..."), "CmNewWizardAsCopy");
            }
            // AddItem returns the new item, and CeConfigureEnabler gets it right after it is
            // created. The same is done for the reset item.
            var item = aMenu.AddItem (Tr.Translate("Configure Wizard..."), "CmCustomizeWizard");
            CeConfigureEnabler(item);
            item = aMenu.AddItem(Tr.Translate("Reset Wizard Configuration..."), "CmResetWizardConfiguration");
            CeConfigureEnabler(item);
            aMenu.AddSeparator();
            if (IsDesignMode || (IsDesignLightMode && !((AlfaWizardDef) aNode.Tag).IsPrivate))
            {
              aMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
            }
            aMenu.AddSeparator();
            if (IsDesignMode)
            {
              aMenu.AddItem (Tr.Translate("Compile..."), "CmCompileWizard");
              aMenu.AddSeparator();
            }
          }

          // Wizard steps and their action, check and condition arrays take their access rule from
          // the owning wizard, found with GetWizardNode. That node's tag is cast to
          // TorlafenWizardDef, and the cast is only reached outside full design mode.
          if (aNode.Tag is AlfaWizardStep)
          {
            // The step's own tag decides only whether this block runs. Access is judged from the
            // wizard node that GetWizardNode finds.
            var wiznode = GetWizardNode(aNode);

            if (IsDesignMode || (IsDesignLightMode && !((AlfaWizardDef) wiznode.Tag).IsPrivate))
            {
              // A wizard step reuses the CmNewWizardStep command of its wizard, with a sub-step
              // caption.
              aMenu.AddItem(Tr.Translate("New Wizard Sub-Step..."), "CmNewWizardStep");
              aMenu.AddItem(Tr.Translate("Edit Wizard Step Header..."), "CmWizardStepHeaderXmlEdit");
              aMenu.AddSeparator();
              aMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
              aMenu.AddSeparator();
            }
          }

          // The action caption and command depend on EventType. StepEntered gives the enter
          // action, StepExited gives the exit action, and any other value falls through to the
          // cancel action.
          if (aNode.Tag is AlfaWizardActionArray)
          {
            var aact = (AlfaWizardActionArray) aNode.Tag;
            var wiznode = GetWizardNode(aNode);
            if (IsDesignMode || (IsDesignLightMode && !((AlfaWizardDef) wiznode.Tag).IsPrivate))
            {
              if (aact.EventType == WizardActionEventType.StepEntered)
                aMenu.AddItem (Tr.Translate("New Action on Entered Step..."), "CmNewWizardOnEnterStepAction");
              else if (aact.EventType == WizardActionEventType.StepExited)
                aMenu.AddItem (Tr.Translate("New Action on Exited Step..."), "CmNewWizardOnExitStepAction");
              else
                aMenu.AddItem (Tr.Translate("New Action on Cancelled Step..."), "CmNewWizardOnCancelStepAction");
              aMenu.AddSeparator ();
            }
          }

          // Check arrays get a post-condition item and condition arrays get a pre-condition item.
          // Both use the same wizard-based access rule as the steps.
          if (aNode.Tag is AlfaWizardCheckArray)
          {
            var wiznode = GetWizardNode(aNode);
            if (IsDesignMode || (IsDesignLightMode && !((AlfaWizardDef) wiznode.Tag).IsPrivate))
            {
              aMenu.AddItem (Tr.Translate("New Post-Condition..."), "CmNewWizardCheckEntry");
              aMenu.AddSeparator();
            }
          }

          if (aNode.Tag is AlfaWizardConditionArray)
          {
            var wiznode = GetWizardNode(aNode);

            if (IsDesignMode || (IsDesignLightMode && !((AlfaWizardDef) wiznode.Tag).IsPrivate))
            {
              aMenu.AddItem (Tr.Translate("New Pre-Condition..."), "CmNewWizardPrecondition");
              aMenu.AddSeparator();
            }
          }

          // "ObjectViewGroup" is also matched by the object views block above. In design mode such
          // a group gets the object view items and this monitor template item.
          if (aNode.Tag is string && ((string) aNode.Tag == "Monitor Templates" || (string) aNode.Tag == "ObjectViewGroup"))
          {
            if (IsDesignMode)
            {
              aMenu.AddItem (Tr.Translate("New Monitor Template..."), "CmNewStateMonitor");
              aMenu.AddSeparator();
            }
          }

          if (aNode.Tag is AlfaAppDef)
          {
            // Outside design mode the method ends here, so an application node skips every later
            // block, including the state items.
            if (!IsDesignMode) return;

            var at = ((AlfaAppDef) aNode.Tag).AppType;
            // Explorer items exist only for ExplorerBased or WorkSpaceBased applications. Other
            // application types get only the separators and the run item.
            if (at == AlfaAppType.ExplorerBased || at == AlfaAppType.WorkSpaceBased)
            {
              aMenu.AddItem (Tr.Translate("New Explorer..."), "CmNewExplorer");
              aMenu.AddItem (Tr.Translate("Manage Explorers..."), "CmManageAppExplorers");
            }
            aMenu.AddSeparator();
            // The run item is always added in design mode, but it is disabled while
            // ms.ExpandManager.Changed is true.
            aMenu.AddItem (Tr.Translate("Run Application..."), "CmRunApplication").Enabled = !ms.ExpandManager.Changed;
            aMenu.AddSeparator();
          }

          if (aNode.Tag is AlfaExplorerDef)
          {
            if (!IsDesignMode) return;

            // New Node and Detach are offered only for an explorer that sits directly under an
            // application node. Other explorers get just a separator.
            if ((aNode.Parent.Tag is AlfaAppDef))
            {
              aMenu.AddItem (Tr.Translate("New Node..."), "CmNewExplNode");
              aMenu.AddItem(Tr.Translate("Detach Explorer from Application"), "CmRemoveExplorer");
            }
            aMenu.AddSeparator();
          }

          if (aNode.Tag is AlfaExplNodeDef)
          {
            if (!IsDesignMode) return;

            aMenu.AddItem (Tr.Translate("New Workspace..."), "CmNewWorkSpace");
            aMenu.AddItem (Tr.Translate("Add Workspaces..."), "CmAddWorkSpaces");
            aMenu.AddSeparator();
          }

          // Matches a workspace definition or a view entry that IsViewEntryWorkspace accepts.
          // GetWorkspace resolves either case, and a null result adds nothing.
          if (aNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace (aNode))
          {
            var ws = GetWorkspace (aNode);

            if (ws != null)
            {
              if (IsDesignMode)
              {
                aMenu.AddItem (Tr.Translate("New View..."), "CmNewGraphicView");
              }
              // Adding views and reports is open in any mode for a public workspace. Creating,
              // copying and removing workspaces needs full design mode.
              if (IsDesignMode || ws.IsPublic)
              {
                aMenu.AddItem(Tr.Translate("Add Views..."), "CmAddGraphicViews");
                aMenu.AddItem(Tr.Translate("Add Reports..."), "CmAddReports");
                aMenu.AddSeparator();
              }

              if (IsDesignMode)
              {
                aMenu.AddItem(Tr.Translate("Copy Workspace"), "CmCopyWorkspace");
                aMenu.AddItem(Tr.Translate("Remove Workspace"), "CmRemoveWorkSpace");
                aMenu.AddSeparator();
              }
            }

          }

          // Matches a view definition or a view entry that IsViewEntryGraphicView accepts.
          // GetGraphicView resolves either case, and a null result adds nothing.
          if (aNode.Tag is AlfaViewDef || IsViewEntryGraphicView (aNode))
          {
            var vd = GetGraphicView (aNode);
            // isprof is true when the view sits under a selector class entry. In that case the
            // copy and clear-settings items below are left out.
            var isprof = aNode.Parent.Tag is AlfaSelectorClassEntry;

            if (vd != null)
            {
              // Instance editors and GOC views get editor items. Info views get only usage and
              // design. Every other type, such as a cockpit, gets the view items plus caption
              // editing.
              if (vd.Type == AlfaViewDef.Types.InstanceEditor || vd.Type == AlfaViewDef.Types.GOCView)
              {
                if (IsDesignMode || vd.IsPublic)
                {
                  aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                  aMenu.AddSeparator();
                }

                // The HTF editor check is not gated by mode or visibility. Any view that
                // HTFEditorManager accepts gets the original-editor usage items.
                if (HTFEditorManager.IsHTFEditor(ms, vd))
                {
                  aMenu.AddItem(Tr.Translate("Show Usage for Original Editor..."), "CmShowUsageForOriginalEditor");
                  aMenu.AddSeparator();
                  aMenu.AddItem(Tr.Translate("Update all Possible Usages for Original Editor..."), "CmReplaceAllUsagesForOriginalEditor");
                  aMenu.AddSeparator();
                }

                if (IsDesignMode || vd.IsPublic)
                {
                  aMenu.AddItem(Tr.Translate("Design Editor"), "CmEditView");
                  // Instance editors are reviewed with CmTestEditor and can be configured. GOC
                  // views are reviewed with CmTestCustomEditor and have no configure item.
                  if (vd.Type == AlfaViewDef.Types.InstanceEditor)
                  {
                    aMenu.AddItem(Tr.Translate("Review Editor..."), "CmTestEditor");
                    aMenu.AddItem(Tr.Translate("Configure Editor..."), "CmCustomizeEditor");
                  }
                  else
                  {
                    aMenu.AddItem(Tr.Translate("Review Editor..."), "CmTestCustomEditor");
                  }
                  aMenu.AddItem(Tr.Translate("New Visibility Rule"), "CmNewVisibilityRule");
                  aMenu.AddItem(Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
                  aMenu.AddSeparator();
                }
              }
              else
              {
                if (vd.Type == AlfaViewDef.Types.Info)
                {
                  if (IsDesignMode || vd.IsPublic)
                  {
                    aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                    aMenu.AddSeparator();
                    aMenu.AddItem(Tr.Translate("Design View"), "CmEditView");
                  }
                  aMenu.AddSeparator();
                }
                else
                {
                  if (IsDesignMode || vd.IsPublic)
                  {
                    aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
                    aMenu.AddSeparator();

                    aMenu.AddItem(Tr.Translate("Design View"), "CmEditView");
                    if (vd.Type != AlfaViewDef.Types.Info)
                    {
                      aMenu.AddItem(Tr.Translate("New Presentation Object..."), "CmNewPresentationObject");
                    }
                    // Only a cockpit view gets the secondary view item in this branch.
                    if (vd.Type == AlfaViewDef.Types.Cockpit)
                    {
                      aMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
                    }
                  }
                  aMenu.AddSeparator();
                  if (vd.Type != AlfaViewDef.Types.Info)
                  {
                    aMenu.AddItem(Tr.Translate("Specify Caption and Description..."), "CmSpecifyCaptionAndDescriptionOfView");
                  }
                  aMenu.AddSeparator();
                }
              }

              if (!isprof)
              {
                // View copying needs the node to be a graphic view entry, not a bare view
                // definition, and needs full design mode.
                if (IsDesignMode && IsViewEntryGraphicView(aNode))
                {
                  aMenu.AddItem(Tr.Translate("Copy View"), "CmCopyGraphicView");
                  aMenu.AddSeparator();
                }

                // This copy item has no mode gate. It needs an instance editor that is not public
                // and an enabled copy flag.
                if (vd.Type == AlfaViewDef.Types.InstanceEditor && !vd.IsPublic && bEnableCreateAsCopy)
                {
                  aMenu.AddItem(Tr.Translate("New Edit Dialog as Copy..."), "CmNewEditViewAsCopy");
                  aMenu.AddSeparator();
                }

                if (IsDesignMode && !isprof)
                {
                  aMenu.AddItem(Tr.Translate("Clear User Context Settings..."), "CmClearUsrSettings");
                  aMenu.AddSeparator();
                }
              }
            }
          }

          // The && makes the cast to the view entry happen only after IsViewEntryProfile has
          // accepted the node. An entry whose Profile is null gets nothing here.
          if (IsViewEntryProfile(aNode) && ((AlfaViewEntry)aNode.Tag).Profile != null)
          {
            var vd = GetObjectView (aNode);
            if (IsDesignMode || !vd.IsPrivate())
            {
              // Property groups can only be created when the profile entry sits directly under an
              // object view definition.
              if (aNode.Parent.Tag is AlfaObjectViewDef)
              {
                aMenu.AddItem(Tr.Translate("New Property Group"), "CmNewProfileGroup");
              }

              aMenu.AddItem(Tr.Translate("New Property"), "CmNewProfileProperty");
              aMenu.AddItem(Tr.Translate("Copy Attribute Section"), "CmCopyProfile");
            }
          }

          // Report entries can be removed in every mode.
          if (IsViewEntryReport(aNode))
          {
            aMenu.AddItem(Tr.Translate("Remove Report"), "CmRemoveView");
          }

          // A property group defers to its object view, found with GetObjectView. Outside design
          // mode, properties can be added only when that view is not private.
          if (aNode.Tag is ProfileGroupDef)
          {
            var vd = GetObjectView (aNode);
            if (IsDesignMode || !vd.IsPrivate())
            {
              aMenu.AddItem(Tr.Translate("New Property"), "CmNewProfileProperty");
            }
          }

          if (aNode.Tag is AlfaClassSettings)
          {
            var cs = (AlfaClassSettings) aNode.Tag;
            aMenu.AddItem (Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            aMenu.AddSeparator();
            // The class is looked up by the settings' ClassName. If none is found, the stereotype
            // copy item is skipped and no other item is affected.
            var cls = ms.FindClassByName (cs.ClassName);
            if (bEnableCreateAsCopy)
            {
              aMenu.AddItem (Tr.Translate("New Class Settings as Copy..."), "CmNewClassSettingsAsCopy");
            }
            // All three conditions must hold: a class was found, it has at least one stereotype,
            // and copying is enabled.
            if (cls != null && cls.Stereotypes.Count > 0 && bEnableCreateAsCopy)
              aMenu.AddItem (Tr.Translate("New Class Settings for Stereotype as Copy..."), "CmNewClassSettingsStereotypeAsCopy");
            aMenu.AddSeparator();
          }

          if (aNode.Tag is AlfaViewScheme)
          {
            aMenu.AddItem (Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            aMenu.AddSeparator();

            if (bEnableCreateAsCopy)
            {
              aMenu.AddItem(Tr.Translate("New View Scheme as Copy..."), "CmNewViewSchemeAsCopy");
              aMenu.AddSeparator();
            }
          }

          // TorlafenViewDef is left out here because view definitions get their own items in the
          // graphic view block above.
          if (aNode.Tag is AlfaPresentationDef && !(aNode.Tag is AlfaViewDef))
          {
            aMenu.AddItem (Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            // Outside design mode, CanEditView decides whether buttons and items can be created
            // for this presentation.
            if (IsDesignMode || CanEditView(aNode))
            {
              aMenu.AddItem(Tr.Translate("Create Button ..."), "CmNewPresentationButton");
              aMenu.AddItem (Tr.Translate("Create Presentation Object Item ..."), "CmNewPresentationItem");
              aMenu.AddSeparator();
            }
          }

          // Only a button whose Parent is null gets sub-menu items. Outside design mode the method
          // ends here for such a button.
          if (aNode.Tag is AlfaButton && ((AlfaButton)aNode.Tag).Parent == null)
          {
            if (!IsDesignMode) return;

            aMenu.AddItem(Tr.Translate("Create Menu Item ..."), "CmNewSubMenuItem");
            aMenu.AddItem(Tr.Translate("Create Menu Separator ..."), "CmNewMenuSeparator");
            aMenu.AddSeparator();
          }

          // This item has no mode gate.
          if (aNode.Tag is string && (string)aNode.Tag == "ObjectPresentationsGroup")
          {
            aMenu.AddItem(Tr.Translate("New Object Presentation..."), "CmNewObjectPresentation");
          }

          if (aNode.Tag is AlfaObjectViewDef)
          {
            var ov = (AlfaObjectViewDef) aNode.Tag;
            // Outside design mode, the whole group depends on the view's Visibility being Visible.
            // The copy item below is checked on its own.
            if (IsDesignMode || ov.Visibility == Visibility.Visible)
            {
              aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
              aMenu.AddSeparator();
              aMenu.AddItem(Tr.Translate("Create Button ..."), "CmNewObjectViewButton");
              // The attribute section item appears only while the view has no profile definition,
              // so it is not offered twice.
              if (ov.GetProfileDef() == null)
                aMenu.AddItem(Tr.Translate("Create Attribute Section..."), "CmNewAttributeSection");
              aMenu.AddItem(Tr.Translate("New Workspace..."), "CmNewWorkSpace");
              // Creating views and adding workspaces needs full design mode and an object view
              // that is not public. Adding views and reports needs only the outer visibility test.
              if (IsDesignMode && !ov.IsPublic)
              {
                aMenu.AddItem(Tr.Translate("New View..."), "CmNewGraphicView");
              }
              aMenu.AddSeparator();

              if (IsDesignMode && !ov.IsPublic)
              {
                aMenu.AddItem(Tr.Translate("Add Workspaces..."), "CmAddWorkSpaces");
              }
              aMenu.AddItem(Tr.Translate("Add Views..."), "CmAddGraphicViews");
              aMenu.AddItem(Tr.Translate("Add Reports..."), "CmAddReports");
              aMenu.AddSeparator();
              aMenu.AddItem(Tr.Translate("Create Object Cockpit..."), "CmNewObjectCockpit");
              aMenu.AddSeparator();

              aMenu.AddItem(Tr.Translate("Configure Object View..."), "CmCustomizeObjectView");
              aMenu.AddSeparator();
            }

            if (bEnableCreateAsCopy)
            {
              aMenu.AddItem(Tr.Translate("New Custom Object View as Copy..."), "CmNewObjectViewAsCopy");
              aMenu.AddSeparator();
            }
          }

          // For the access check, the cockpit's parent tag is cast to TorlafenObjectViewDef. This
          // happens only outside design mode.
          if (aNode.Tag is AlfaObjectCockpitDef)
          {
            if (IsDesignMode || !((AlfaObjectViewDef)aNode.Parent.Tag).IsPrivate())
            {
              aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
              aMenu.AddSeparator();

              aMenu.AddItem(Tr.Translate("Design Object Cockpit..."), "CmOpenCockpitDesigner");
              aMenu.AddItem(Tr.Translate("Add Secondary View"), "CmAddSecondaryView");
              aMenu.AddSeparator();
            }
          }

          // Monitor items can be created only in full design mode. In other modes the node gets
          // nothing here.
          if (aNode.Tag is AlfaStateMonitorDef && IsDesignMode)
          {
            aMenu.AddItem(Tr.Translate("New Monitor Item..."), "CmNewStateMonitorItem");
            aMenu.AddSeparator();
          }

          if (aNode.Tag is AlfaTextTemplate)
          {
            aMenu.AddItem (Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            aMenu.AddSeparator();
            // Light mode allows locale texts, queries and test mail only for a template whose
            // IsPrivate is false.
            if (IsDesignMode || (IsDesignLightMode && !((AlfaTextTemplate) aNode.Tag).IsPrivate))
            {
              aMenu.AddItem (Tr.Translate("Create Locale Text..."), "CmNewLocaleTextTemplate");
              aMenu.AddItem (Tr.Translate("Create Text Query"), "CmNewTextTemplateQuery");
              aMenu.AddItem (Tr.Translate("Send Test Mail"), "CmSendTestMail");
            }
          }

          if (aNode.Tag is AlfaSelectorDef)
          {
            aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            aMenu.AddSeparator();
            // Light mode allows review for any accessibility other than Private. Outside both
            // design modes, review is never offered.
            if (IsDesignMode || (IsDesignLightMode && ((AlfaSelectorDef)aNode.Tag).Accessibility != AlfaAccessibility.Private))
              aMenu.AddItem(Tr.Translate("Review Selector..."), "CmTestSelector");
          }

          if (aNode.Tag is AlfaConditionDef)
          {
            var con = (AlfaConditionDef) aNode.Tag;
            aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            // Testing needs an Expression condition whose Content is not null, empty or only
            // whitespace. Other conditions get just Show Usage.
            if (con.Type == AlfaConditionDef.Types.Expression && !string.IsNullOrWhiteSpace(con.Content))
            {
              aMenu.AddItem(Tr.Translate("Test Condition..."), "CmTestCondition");
            }
            aMenu.AddSeparator();
          }

          // The three state items appear for any exec object definition and for the condition
          // root, and only when CanChangeState allows it.
          if (CanChangeState())
          {
            if (aNode.Tag is AlfaExecObjectDef || aNode == conditionRoot)
            {
              // Each item is passed to its own enabler (CeSetToPlan, CeSetToActive,
              // CeSetToRetired) right after it is added.
              var it = aMenu.AddItem(Tr.Translate("Set Condition State to 'Plan'"), "CmSetStateToPlan")
                ; CeSetToPlan(it);
              it = aMenu.AddItem(Tr.Translate("Set Condition State to 'Active'"), "CmSetStateToActive")
                ; CeSetToActive(it);
              it = aMenu.AddItem(Tr.Translate("Set Condition State to 'Retired'"), "CmSetStateToRetired")
                ; CeSetToRetired(it);
              aMenu.AddSeparator();
            }
          }

          // && binds tighter than ||, so this matches the visualization root by reference or any
          // node whose string tag is "VisualizationItemGroup".
          if (aNode == visualizationRoot || aNode.Tag is string && (string)aNode.Tag == "VisualizationItemGroup")
          {
            // HTML templates can be created in every mode. Stylesheets and scripts need full
            // design mode.
            aMenu.AddItem(Tr.Translate("New HTML Template..."), "CmNewHTMLTemplate");
            if (IsDesignMode)
            {
              aMenu.AddItem(Tr.Translate("New Stylesheet..."), "CmNewStyleSheet");
              aMenu.AddItem(Tr.Translate("New Java Script..."), "CmNewJavaScript");
            }
            aMenu.AddSeparator();
          }

          if (aNode.Tag is VisualizationItem)
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
            }
          }

          // GUI schemes get usage and reset items in either design mode. This is the last block,
          // so these items always end the menu.
          if (aNode.Tag is AlfaGuiScheme)
          {
            if (IsDesignMode || IsDesignLightMode)
            {
              aMenu.AddItem(Tr.Translate("Show Usage..."), "CmShowObjectUsage");
              aMenu.AddSeparator();
              aMenu.AddItem(Tr.Translate("Reset style to default values..."), "CmResetGuiScheme");
              aMenu.AddSeparator();
            }
          }
        }
    }
}

#pragma warning restore
