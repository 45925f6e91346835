/*
 * Shows the selected design-tree node in the property grid by wrapping the node's Tag in a
 * matching descriptor object. The method tests the Tag's runtime type against a long chain of
 * types, top to bottom, and only the first match runs. Each branch builds its descriptor from the
 * Tag plus context found by walking up the tree, either through fixed Parent hops or through
 * helpers such as GetClassSettings, GetContentArea, GetWizardNode and GetSelectorDefFromNode. The
 * grid is cleared before anything is built. A descriptor is shown, and its change events are
 * routed to OnNodeChanged, only when a branch actually produced one.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Transactions;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Widgets;
using AlfaCore;
using ZendeLin;
using PrideRen;
using BellaTra;
using Microsoft.Extensions.DependencyInjection;
using static A3Phase;

namespace AlfaDesign
{
    public partial class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Called with the node to display; a null node only clears the grid, and a tag no branch
        /// recognises, or a branch that returns early, also leaves the grid empty.
        /// </summary>
        public override void SetPropertyGridObject(TreeNode aNode)
        {
            // If the grid, ms or ms.ExpandManager is missing, the method returns before clearing,
            // so whatever the grid already shows stays in place.
            if (propGrid == null || ms == null || ms.ExpandManager == null)
                return;
            // Clearing first means every later early return, and every tag type without a branch,
            // ends with an empty grid instead of the previous node's descriptor.
            propGrid.SelectedObject = null;
            if (aNode == null)
                return;

            // Stays null when no branch matches or a branch cannot find its context; the final
            // block then does nothing.
            AlfaObjDescriptor iod = null;

            // The type tests run in order and stop at the first that succeeds, so a tag that
            // satisfies several tests gets the earliest branch. Reordering branches can change
            // which descriptor appears; the two ClassOperSettings branches further down depend on
            // this order.
            if (aNode.Tag is AlfaAppEnvDef)
            {
                iod = new AlfaAppEnvDescriptor(propGrid, (AlfaAppEnvDef)aNode.Tag);
            }
            else if (aNode.Tag is AlfaAppDef)
            {
                iod = new AlfaApplicationDescriptor(propGrid, (AlfaAppDef)aNode.Tag);
            }
            else if (aNode.Tag is AlfaViewDef)
            {
                AlfaViewDef aViewDef = (AlfaViewDef)aNode.Tag;
                // ViewEntry is reset to null on every selection of a view-definition node, before
                // its descriptor is built.
                aViewDef.ViewEntry = null;
                // With a selector found for this node, the selector overload is used; otherwise
                // the shorter overload runs. Both pass true as the third argument.
                AlfaSelectorDef alfaSelectorDef = GetSelectorDefFromNode(aNode);
                if (alfaSelectorDef != null)
                    iod = new AlfaViewDescriptor(propGrid, aViewDef, true, alfaSelectorDef, true);
                else
                    iod = new AlfaViewDescriptor(propGrid, aViewDef, true);
            }
            else if (aNode.Tag is AlfaVisibilityRule)
            {
                // A visibility rule's parent node must carry an AlfaViewDef; any other parent tag
                // makes the cast throw InvalidCastException.
                AlfaViewDef aViewDef = (AlfaViewDef)aNode.Parent.Tag;
                iod = new ControlVisibilityRuleDescriptor(propGrid, aViewDef, (AlfaVisibilityRule)aNode.Tag);
            }
            else if (aNode.Tag is AlfaExplorerDef)
            {
                iod = new AlfaExplorerDescriptor(propGrid, (AlfaExplorerDef)aNode.Tag);
            }
            else if (aNode.Tag is AlfaExplNodeDef)
            {
                iod = new AlfaExplNodeDescriptor(propGrid, (AlfaExplNodeDef)aNode.Tag);
            }
            else if (aNode.Tag is AlfaWorkSpaceDef)
            {
                AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)aNode.Tag;
                wsDef.ViewEntry = null;
                // The design-light flag is passed through so the workspace descriptor can vary
                // with that mode.
                iod = new AlfaWorkSpaceDescriptor(propGrid, wsDef, IsDesignLightMode);
            }
            else if (aNode.Tag is AlfaClassSettings)
            {
                iod = new AlfaClassSettingsDescriptor(propGrid, (AlfaClassSettings)aNode.Tag);

            }
            else if (aNode.Tag is AlfaClassExtReportSettings)
            {
                // The owning class settings sit two levels up, with one intermediate node between
                // them and the report-settings node.
                AlfaClassSettings csDef = (AlfaClassSettings)aNode.Parent.Parent.Tag;
                iod = new AlfaClassExtReportSettingsDescriptor(propGrid, csDef, (AlfaClassExtReportSettings)aNode.Tag);
            }
            else if (aNode.Tag is AlfaClassPropSettings)
            {
                AlfaClassSettings csDef = (AlfaClassSettings)aNode.Parent.Parent.Tag;
                // The class is found by the settings' ClassName and passed on unchecked, so a null
                // lookup result reaches the descriptor as null.
                AlfaClass cl = ms.FindClassByName(csDef.ClassName);
                iod = new AlfaClassPropSettingsDescriptor(propGrid, cl, csDef, (AlfaClassPropSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassOperSettings && aNode.Parent.Parent.Parent.Tag is AlfaClassSettings == false)
            {
                AlfaClassSettings csDef = (AlfaClassSettings)aNode.Parent.Parent.Tag;
                iod = new AlfaClassOperSettingsDescriptor(propGrid, csDef, (ClassOperSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassButtonSettings)
            {
                // Class settings are three levels up and the PO settings two levels up; the `as`
                // cast gives a null poSet when that node holds something else.
                AlfaClassSettings csDef = (AlfaClassSettings)aNode.Parent.Parent.Parent.Tag;
                ClassPOSettings poSet = aNode.Parent.Parent.Tag as ClassPOSettings;
                iod = new ClassButtonSettingsDescriptor(propGrid, csDef, poSet, (ClassButtonSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassOperSettings)
            {
                // Reached only for operation settings whose great-grandparent tag is
                // AlfaClassSettings, because the earlier branch caught every other layout; the
                // owner is resolved through GetClassSettings.
                AlfaClassSettings csDef = GetClassSettings(aNode);
                iod = new AlfaClassOperSettingsDescriptor(propGrid, csDef, (ClassOperSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassViewSettings)
            {
                AlfaClassSettings csDef = GetClassSettings(aNode);
                iod = new ClassViewSettingsDescriptor(propGrid, csDef, (ClassViewSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassViewControlSettings vcSet)
            {
                // A control-settings node needs both its view definition and its view settings,
                // plus a control definition with the same name. If any of these is missing, the
                // method returns with the grid empty.
                AlfaClassSettings csDef = GetClassSettings(aNode);
                (AlfaViewDef viewDef, ClassViewSettings vsDef) = GetViewSettings(SelectedNode.Parent);
                if (viewDef == null || vsDef == null) return;
                // Searches every control definition returned by TraverseControlDefs and takes the
                // first whose Name equals the settings' Name under ordinal, case-sensitive string
                // equality.
                AlfaControlDef ctDef = viewDef.TraverseControlDefs().FirstOrDefault(c => c.Name == vcSet.Name);
                if (ctDef == null) return;
                iod = new ClassViewControlSettingsDescriptor(propGrid, csDef, vsDef, vcSet, ctDef);
            }
            else if (aNode.Tag is AlfaPresentationDef)
            {
                AlfaPresentationDef pdef = (AlfaPresentationDef)aNode.Tag;
                // SetTag is called on the definition before its descriptor is built, as the
                // state-monitor, XML-object, object-view, text-template and icon-group branches
                // also do.
                pdef.SetTag();
                AlfaSelectorDef alfaSelectorDef = GetSelectorDefFromNode(aNode);
                // Unlike the view branch, the flag argument here follows whether a selector was
                // found: true together with the selector, false without one.
                if (alfaSelectorDef != null)
                    iod = new AlfaPresentationDescriptor(propGrid, pdef, true, alfaSelectorDef);
                else
                    iod = new AlfaPresentationDescriptor(propGrid, pdef, false);
            }
            else if (aNode.Tag is AlfaPresentationItemDef)
            {
                AlfaPresentationItemDef pidef = (AlfaPresentationItemDef)aNode.Tag;
                AlfaSelectorDef alfaSelectorDef = GetSelectorDefFromNode(aNode);
                if (alfaSelectorDef != null)
                    iod = new AlfaPresentationItemDescriptor(propGrid, pidef, true, alfaSelectorDef);
                else
                    iod = new AlfaPresentationItemDescriptor(propGrid, pidef, false);
            }
            else if (aNode.Tag is AlfaButton)
            {
                AlfaButton aButton = (AlfaButton)aNode.Tag;
                // The button descriptor receives the container resolved from the node's ancestry
                // along with the button itself; the selector decides between the two overloads as
                // above.
                IButtonContainer btCon = GetButtonContainerFromNode(aNode);
                AlfaSelectorDef alfaSelectorDef = GetSelectorDefFromNode(aNode);
                if (alfaSelectorDef != null)
                    iod = new AlfaButtonDescriptor(propGrid, btCon, aButton, true, alfaSelectorDef);
                else
                    iod = new AlfaButtonDescriptor(propGrid, btCon, aButton, true, false);
            }
            else if (aNode.Tag is AlfaStateMonitorDef)
            {
                AlfaStateMonitorDef smDef = (AlfaStateMonitorDef)aNode.Tag;
                smDef.SetTag();
                iod = new AlfaStateMonitorDescriptor(propGrid, smDef);
            }
            else if (aNode.Tag is AlfaStateMonitorItemDef)
            {
                AlfaStateMonitorItemDef smiDef = (AlfaStateMonitorItemDef)aNode.Tag;
                // The item's parent node must hold the monitor definition, and SetTag runs on that
                // parent rather than on the item.
                AlfaStateMonitorDef smDef = (AlfaStateMonitorDef)aNode.Parent.Tag;
                smDef.SetTag();
                iod = new AlfaStateMonitorItemDescriptor(propGrid, smiDef, smDef);
            }
            else if (aNode.Tag is AlfaSolutionManagerDef)
            {
                AlfaSolutionManagerDef smDef = (AlfaSolutionManagerDef)aNode.Tag;
                iod = new AlfaSolutionManagerDescriptor(propGrid, smDef);
            }
            else if (aNode.Tag is AlfaGuiScheme)
            {
                AlfaGuiScheme guiScheme = (AlfaGuiScheme)aNode.Tag;
                iod = new AlfaGuiSchemeDescriptor(propGrid, guiScheme);
            }
            else if (aNode.Tag is AlfaXmlObject)
            {
                AlfaXmlObject obj = (AlfaXmlObject)aNode.Tag;
                obj.SetTag();
                iod = new AlfaXmlObjectDescriptor(propGrid, obj);
            }
            else if (aNode.Tag is AlfaObjectViewDef)
            {
                var obDef = (AlfaObjectViewDef)aNode.Tag;
                obDef.SetTag();
                iod = new AlfaObjectViewDefDescriptor(propGrid, obDef);
            }
            else if (aNode.Tag is ProfileGroupDef)
            {
                // Profile groups and cockpit nodes get their content area from GetContentArea.
                AlfaObjectViewDef aCADef = GetContentArea(aNode);
                iod = new ProfileGroupDescriptor(propGrid, (ProfileGroupDef)aNode.Tag, aCADef);
            }
            else if (aNode.Tag is ProfilePropertyDef)
            {
                AlfaObjectViewDef aCADef = GetContentArea(aNode);
                // ClassName is read straight from the content area, so this branch needs
                // GetContentArea to find one; a null result throws NullReferenceException here.
                string className = aCADef.ClassName;
                var profpDef = (ProfilePropertyDef)aNode.Tag;
                iod = new ProfilePropertyDescriptor(propGrid, (ProfilePropertyDef)aNode.Tag, className, aCADef);
            }
            else if (aNode.Tag is AlfaObjectCockpitDef)
            {
                AlfaObjectViewDef aCADef = GetContentArea(aNode);
                iod = new AlfaObjectCockpitDefDescriptor(propGrid, aCADef, (AlfaObjectCockpitDef)aNode.Tag);
            }
            else if (aNode.Tag is AlfaObjectCockpitViewEntry)
            {
                // A cockpit view entry's parent node must hold the cockpit definition it belongs
                // to.
                AlfaObjectCockpitDef rootDef = (AlfaObjectCockpitDef)aNode.Parent.Tag;
                AlfaObjectViewDef aCADef = GetContentArea(aNode);
                iod = new AlfaObjectCockpitViewEntryDescriptor(propGrid, aCADef, rootDef, (AlfaObjectCockpitViewEntry)aNode.Tag);
            }
            else if (aNode.Tag is AlfaTextTemplate)
            {
                AlfaTextTemplate aTextTempl = (AlfaTextTemplate)aNode.Tag;
                aTextTempl.SetTag();
                iod = new AlfaTextTemplateDescriptor(propGrid, aTextTempl);
            }
            else if (aNode.Tag is AlfaLocaleTextTemplate locTTemp)
            {
                // Uses `as`, so a parent that is not a text template yields a null template for
                // the locale descriptor instead of an exception.
                var tempDef = aNode.Parent.Tag as AlfaTextTemplate;
                iod = new AlfaLocaleTextTemplateDescriptor(propGrid, locTTemp, tempDef);
            }
            else if (aNode.Tag is AlfaTextTemplateQuery aQueryDef)
            {
                iod = new AlfaTextTemplateQueryDescriptor(propGrid, aQueryDef);
            }
            else if (aNode.Tag is AlfaIconGroupDef tn)
            {
                tn.SetTag();
                iod = new AlfaIconGroupDescriptor(propGrid, tn);
            }
            else if (aNode.Tag is AlfaIconDef aIconDef)
            {
                // An icon's parent node must be its icon group; any other parent tag makes the
                // cast throw.
                AlfaIconGroupDef iconGroupDef = (AlfaIconGroupDef)aNode.Parent.Tag;
                iod = new AlfaIconDefDescriptor(propGrid, aIconDef, iconGroupDef);
            }
            else if (aNode.Tag is AlfaWidget widget)
            {
                iod = new AlfaWidgetDescriptor(propGrid, widget);
            }
            else if (aNode.Tag is AlfaWidgetItem widgetItem)
            {
                // The owning widget comes from the parent node via `as`, so it is null when the
                // parent holds something else.
                iod = new AlfaWidgetItemDescriptor(propGrid, aNode.Parent.Tag as AlfaWidget, widgetItem);
            }
            else if (aNode.Tag is AlfaWidgetItemMappedProperty widgetItemProperty)
            {
                // A mapped property sits two levels below its widget and directly below its widget
                // item; both are read with `as` and can be null.
                AlfaWidget widgetDefParent = aNode.Parent.Parent.Tag as AlfaWidget;
                iod = new AlfaWidgetItemMappedPropertyDescriptor(propGrid, aNode.Parent.Tag as AlfaWidgetItem, widgetItemProperty, widgetDefParent);
            }
            else if (aNode.Tag is AlfaWizardDef wd)
            {
                iod = new AlfaWizardDefDescriptor(propGrid, wd);
            }
            else if (aNode.Tag is AlfaWizardStep ws)
            {
                // GetWizardNode supplies the node that holds the wizard definition the step
                // belongs to.
                AlfaWizardDef wsDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                iod = new AlfaWizardStepDescriptor(propGrid, ws, wsDef);
            }
            else if (aNode.Tag is AlfaWizardCheck check)
            {
                // A check's step is two levels up, with a grouping node between them.
                AlfaWizardStep stepDef = (AlfaWizardStep)aNode.Parent.Parent.Tag;
                AlfaWizardDef wDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                // The view definition is resolved only for Editor steps; for every other step type
                // the check descriptor receives null.
                AlfaViewDef vDef = null;
                if (stepDef.StepType == AlfaWizardStepType.Editor)
                {
                    // The step's View name is tried as an edit view first. When that exists and a
                    // custom editor is named and found, the two definitions are merged and the
                    // merge result replaces the edit view.
                    vDef = MS.ViewManager.GetEditViewDef(stepDef.View);
                    if (vDef != null)
                    {
                        if (stepDef.CustomEditor != null)
                        {
                            var vdCE = MS.ViewManager.GetCustomEditorDef(stepDef.CustomEditor);
                            if (vdCE != null)
                            {
                                vDef = MS.ViewManager.MergeViewDefs(vDef, vdCE);
                            }
                        }
                    }
                    else
                    {
                        // When no edit view def exists, the graphic view def is used instead.
                        vDef = MS.ViewManager.GetGraphicViewDef(stepDef.View);
                    }
                }
                // vDef may still be null here, for example for a non-Editor step, or an Editor
                // step whose View names neither an edit nor a graphic view.
                iod = new AlfaWizardCheckDescriptor(propGrid, check, wDef, vDef);
            }
            else if (aNode.Tag is AlfaWizardCondition)
            {
                AlfaWizardCondition wac = (AlfaWizardCondition)aNode.Tag;
                var stepDef = (AlfaWizardStep)aNode.Parent.Parent.Tag;   // Nuvarande steps definition.
                AlfaWizardDef wsDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                // The condition descriptor receives only the condition and the wizard definition,
                // not the step read just above.
                iod = new AlfaWizardConditionDescriptor(propGrid, wac, wsDef);
            }
            else if (aNode.Tag is AlfaWizardAction)
            {
                AlfaWizardAction wa = (AlfaWizardAction)aNode.Tag;
                var stepDef = (AlfaWizardStep)aNode.Parent.Parent.Tag;   // Nuvarande steps definition.
                AlfaWizardDef wsDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                // The action descriptor likewise receives the action and the wizard definition
                // only.
                iod = new AlfaWizardActionDescriptor(propGrid, wa, wsDef);
            }
            else if (aNode.Tag is AlfaWizardActionArray)
            {
                // An action array's parent node is its step. The array's EventType picks the
                // descriptor: StepEntered gives the pre-actions descriptor, StepExited gives the
                // post-actions descriptor, and any other value gives the cancel-actions
                // descriptor.
                AlfaWizardStep wsDef = (AlfaWizardStep)aNode.Parent.Tag;                    // Nuvarande steps definition.
                if (((AlfaWizardActionArray)aNode.Tag).EventType == WizardActionEventType.StepEntered)
                    iod = new AlfaWizardStepPreActionsDescriptor(propGrid, wsDef);          // Actions som ska köras "PreActions".
                else if (((AlfaWizardActionArray)aNode.Tag).EventType == WizardActionEventType.StepExited)
                    iod = new AlfaWizardStepPostActionsDescriptor(propGrid, wsDef);          // Actions som ska köras "PostActions".
                else
                    iod = new AlfaWizardStepCancelActionsDescriptor(propGrid, wsDef);          // Actions som ska köras "CancelActions".
            }
            else if (aNode.Tag is AlfaWizardConditionArray)
            {
                AlfaWizardStep wsDef = (AlfaWizardStep)aNode.Parent.Tag;                    // Nuvarande steps definition.
                AlfaWizardDef wDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                // Condition arrays map to the pre-conditions descriptor and check arrays to the
                // post-conditions descriptor; both take the step and the wizard definition.
                iod = new AlfaWizardStepPreConditionsDescriptor(propGrid, wsDef, wDef);     // Conditions som ska kollas av innan det är ok att fortsätta till nästa steg.
            }
            else if (aNode.Tag is AlfaWizardCheckArray)
            {
                AlfaWizardStep wsDef = (AlfaWizardStep)aNode.Parent.Tag;                    // Nuvarande steps definition.
                AlfaWizardDef wDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
                iod = new AlfaWizardStepPostConditionsDescriptor(propGrid, wsDef, wDef);    // Villkor som kollas av efter att man passerat till nästa steg. Om ett villkor inte uppfylls ska anvädnaren tas tillbaka till stegt för att åtgärda eventuella fel.
            }
            else if (aNode.Tag is AlfaViewScheme)
            {
                AlfaViewScheme viewScheme = (AlfaViewScheme)aNode.Tag;
                iod = new AlfaViewSchemeDescriptor(propGrid, viewScheme);
            }
            else if (aNode.Tag is AlfaSelectorDef)
            {
                AlfaSelectorDef selDef = (AlfaSelectorDef)aNode.Tag;
                iod = new AlfaSelectorDefDescriptor(propGrid, selDef);
            }
            else if (aNode.Tag is AlfaSelectorClassEntry alfaSelectorClassEntry)
            {
                // A class entry's parent node must be the selector definition that owns it.
                AlfaSelectorDef selDef = (AlfaSelectorDef)aNode.Parent.Tag;
                iod = new AlfaSelectorClassEntryDescriptor(propGrid, selDef, alfaSelectorClassEntry);
            }
            else if (aNode.Tag is DecisionTreeDef dtDef)
            {
                iod = new DecisionTreeDefDescriptor(propGrid, dtDef);
            }
            else if (aNode.Tag is DecisionTreeNodeDef dtnDef)
            {
                // Each time a decision-tree node is selected, its Accessibility and Visibility are
                // overwritten with the owning tree's values before the descriptor reads them. The
                // branch case below does the same.
                DecisionTreeDef dtDef = GetCurrentDecisionTree(aNode);
                dtnDef.Accessibility = dtDef.Accessibility;
                dtnDef.Visibility = dtDef.Visibility;
                iod = new DecisionTreeNodeDefDescriptor(propGrid, dtDef, dtnDef);
            }
            else if (aNode.Tag is DecisionTreeBranchDef dtbDef)
            {
                DecisionTreeDef dtDef = GetCurrentDecisionTree(aNode);
                dtbDef.Accessibility = dtDef.Accessibility;
                dtbDef.Visibility = dtDef.Visibility;
                iod = new DecisionTreeBranchDefDescriptor(propGrid, dtDef, dtbDef);
            }
            else if (aNode.Tag is VisualizationItem visItem)
            {
                iod = new VisualizationItemDescriptor(propGrid, visItem);
            }
            else if (aNode.Tag is AlfaConditionDef aConditionDef)
            {
                iod = new AlfaConditionDescriptor(propGrid, aConditionDef);
            }
            else if (aNode.Tag is AlfaActionDef aActionDef)
            {
                iod = new AlfaActionDesignDescriptor(propGrid, aActionDef);
            }
            else if (aNode.Tag is GuidedDataViewDef ad)
            {
                iod = new GuidedDataViewDefDescriptor(propGrid, ad);
            }
            else if (aNode.Tag is CategorizedVisualItem cvi)
            {
                iod = new CategorizedVisualItemDescriptor(propGrid, cvi);
            }
            else if (aNode.Tag is SecondaryViewDef svdef)
            {
                // A secondary view is shown against a content area when one is found, otherwise
                // against the enclosing wizard. If neither is found, iod stays null and the grid
                // stays empty.
                AlfaObjectViewDef objDef = GetContentArea(aNode);
                if (objDef != null)
                {
                    iod = new SecondaryViewDefDescriptor(propGrid, svdef, objDef, true);
                    propGrid.SelectedObject = iod;
                }
                else
                {
                    TreeNode tn2 = GetWizardNode(aNode);
                    if (tn2 != null)
                    {
                        var wDef = tn2.Tag as AlfaWizardDef;
                        iod = new SecondaryViewDefDescriptor(propGrid, svdef, wDef, true);
                    }
                }
            }
            else if (IsContentRepositoryEntry(aNode) && !IsContentAreaSubEntry(aNode))
            {
                var aEntry = (AlfaViewEntry) aNode.Tag;
                // Class settings are read two levels up with `as`. The entry's Accessibility is
                // overwritten from them only when they exist and design-light mode is on.
                AlfaClassSettings csDef = aNode.Parent.Parent.Tag as AlfaClassSettings;
                if (csDef != null && IsDesignLightMode)
                {
                    aEntry.Accessibility = csDef.Accessibility;
                }
                // The eight listed entry types all produce the same repository descriptor. Any
                // other type, such as Workspace, PropertyGroup, XMLMarker or PlaceHolder, leaves
                // iod null and the grid empty.
                switch (aEntry.Type)
                {
                    case AlfaViewEntry.Types.ClassMethod:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case AlfaViewEntry.Types.ObjectImage:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case AlfaViewEntry.Types.ObjectFolder:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case AlfaViewEntry.Types.Grouping:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case AlfaViewEntry.Types.Filtering:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case AlfaViewEntry.Types.ProPerty:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case AlfaViewEntry.Types.DocumentString:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case AlfaViewEntry.Types.DataSetPage:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    default:
                        break;
                }
            }
            else if (aNode.Tag is AlfaViewEntry)
            {
                var aEntry = (AlfaViewEntry)aNode.Tag;
                AlfaViewEntry parentViewEntry = null;
                // parentViewEntry is set only when the direct parent's tag is an entry of type
                // ObjectFolder, meaning this entry sits inside a folder; otherwise the descriptor
                // gets null.
                if (aNode.Parent != null)
                {
                    AlfaViewEntry aeEntry = aNode.Parent.Tag as AlfaViewEntry;
                    if (aeEntry != null && aeEntry.Type == AlfaViewEntry.Types.ObjectFolder)
                    {
                        parentViewEntry = aeEntry;
                    }
                }
                ObjectViewBaseDef objDef = null;
                // The owning definition is looked up first as a content area and then as a guided
                // data view. Both are held as ObjectViewBaseDef, and it stays null if neither is
                // found.
                objDef = GetContentArea(aNode);
                if (objDef == null)
                {
                    objDef = GetGuidedDataView(aNode);                    
                }
                // In design-light mode the entry takes over the owning view's Accessibility,
                // overwriting its own value on each selection.
                if (objDef != null && IsDesignLightMode)
                {
                    aEntry.Accessibility = objDef.Accessibility;
                }
                switch (aEntry.Type)
                {
                    case AlfaViewEntry.Types.Workspace:
                        // The workspace definition is found by the entry's Name; if none exists,
                        // the method returns with the grid cleared.
                        AlfaWorkSpaceDef wsd = VM.GetWorkSpaceDef(aEntry.Name);
                        if (wsd == null) return;
                        // This links the workspace back to the entry it was opened from. The
                        // direct TorlafenWorkSpaceDef branch above clears this link.
                        wsd.ViewEntry = aEntry;
                        iod = new AlfaWorkSpaceDescriptor(propGrid, wsd, IsDesignLightMode);
                        break;
                    case AlfaViewEntry.Types.PropertyGroup:
                        ObjectProfileDef pgd = aEntry.Profile;
                        // A property-group entry without a Profile returns with the grid empty.
                        // Otherwise the profile is linked back to this entry before its descriptor
                        // is built.
                        if (pgd == null) return;
                        pgd.ViewEntry = aEntry;
                        iod = new ObjectProfileDescriptor(propGrid, pgd, objDef);
                        break;
                    case AlfaViewEntry.Types.ClassMethod:
                    case AlfaViewEntry.Types.ObjectImage:
                    case AlfaViewEntry.Types.ObjectFolder:
                    case AlfaViewEntry.Types.Grouping:
                    case AlfaViewEntry.Types.Filtering:
                    case AlfaViewEntry.Types.ProPerty:
                    case AlfaViewEntry.Types.DocumentString:
                    case AlfaViewEntry.Types.DataSetPage:
                    // These ten entry types share the general entry descriptor, with false as its
                    // flag. Workspace and PropertyGroup are handled above, and any other type
                    // leaves iod null.
                    case AlfaViewEntry.Types.XMLMarker:
                    case AlfaViewEntry.Types.PlaceHolder:
                        iod = new AlfaViewEntryDescriptor(propGrid, aEntry, objDef, false, parentViewEntry);
                        break;
                    default:
                        break;
                }
            }
            else if (aNode.Tag is ClassContentAreaSettings vm)
            {
                AlfaClassSettings csDef = GetClassSettings(aNode);
                iod = new ClassContentAreaSettingsDescriptor(propGrid, csDef, vm);
            }
            else if (aNode.Tag is AlfaClassPropGroups pg)
            {
                AlfaClassSettings csDef = GetClassSettings(aNode);
                iod = new ClassPropertyGroupDescriptor(propGrid, csDef, pg);
            }
            else if (aNode.Tag is ClassContentPageSettings cps)
            {
                AlfaClassSettings csDef = GetClassSettings(aNode);
                ClassContentAreaSettings caSet = GetClassContentAreaSettings(aNode);
                iod = new ClassContentPageSettingsDescriptor(propGrid, csDef, caSet, cps);
            }
            else if (aNode.Tag is ClassObjectViewWorkspaceSettings cows)
            {
                AlfaClassSettings csDef = GetClassSettings(aNode);
                ClassContentAreaSettings caSet = GetClassContentAreaSettings(aNode);
                iod = new ClassObjectViewSettingsDescriptor(propGrid, csDef, caSet, cows);
            }
            else if (aNode.Tag is ClassContentItemSettings cis)
            {
                AlfaClassSettings csDef = GetClassSettings(aNode);
                // Design-time data is rebuilt from the class settings and their looked-up class
                // only when a group view entry is set; otherwise whatever DesignTimeData holds is
                // left unchanged.
                if (cis.GroupViewEntry != null)
                {
                    AlfaClass cl = ms.FindClassByName(csDef.ClassName);
                    cis.DesignTimeData = new ClassContentItemSettingsDesignData(csDef, cl);
                }
                // Content page, object-view workspace and content item settings all receive both
                // the owning class settings and the enclosing content-area settings.
                ClassContentAreaSettings caSet = GetClassContentAreaSettings(aNode);
                iod = new ClassContentItemSettingsDescriptor(propGrid, csDef, caSet, cis);
            }
            else if (aNode.Tag is ClassOperSettingsArray)
            {
                AlfaClassSettings csDef = GetClassSettings(aNode);
                iod = new AlfaClassOperSettingsGroupDescriptor(propGrid, csDef);
            }
            else if (aNode.Tag is DefConfig dc)
            {
                // The configurable owner is the tag of the node GetDefConfigParentNode returns.
                // The `as` cast yields null when that tag does not implement
                // IDefMultipleConfigurable.
                TreeNode parentNode = GetDefConfigParentNode(aNode);
                iod = new DefConfigDescriptor(propGrid, parentNode.Tag as IDefMultipleConfigurable, dc);
            }
            // Only a built descriptor is shown and wired up. Both its member-change and
            // method-change events go to OnNodeChanged, so edits made in the grid are reported
            // back to the tree manager.
            if (iod != null)
            {
                propGrid.SelectedObject = iod;
                iod.OnMemberChangeEvent += OnNodeChanged;
                iod.OnMethodChangeEvent += OnNodeChanged;
            }                        
        }
    }
}
