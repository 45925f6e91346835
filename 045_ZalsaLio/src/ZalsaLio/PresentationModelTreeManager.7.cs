using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Transactions;
using System.Windows.Forms;
using QuanoLix;
using QuanoLix.Widgets;
using TorlafenCore;
using ZendeLin;
using ZendeLin.UIThemes;
using TorlafenPresentation.Common;
using TorlafenPresentation.Common.Bar;
using TorlafenPresentation.Common.Bar.Menus;
using TorlafenPresentation.Common.UIThemes;
using TorlafenPresentation.Windows;
using PrideRen;
using BellaTra;
using Microsoft.Extensions.DependencyInjection;
using static A3Phase;

namespace ZalsaLio
{
    public class PresentationModelTreeManager : DesignTreeManager
    {
        /// <summary>
        /// Fills the property grid with a descriptor that fits the type of the selected node's Tag,
        /// then routes the descriptor's member and method change events to OnNodeChanged. The
        /// branches are tested in order and the first type match wins, so a more specific type must
        /// be tested before any type it derives from.
        /// </summary>
        public override void SetPropertyGridObject(TreeNode aNode)
        {
            // Without a grid, a model service or its expand manager there is nothing to edit
            // against, so the grid is left as it was.
            if (propGrid == null || ms == null || ms.ExpandManager == null)
                return;
            // The grid is cleared before any branch runs. Any branch that returns early, or that
            // matches no descriptor, therefore leaves the grid empty rather than showing the
            // previous node's editor.
            propGrid.SelectedObject = null;
            if (aNode == null)
                return;

            TorlafenObjDescriptor iod = null;

            if (aNode.Tag is TorlafenAppEnvDef)
            {
                iod = new TorlafenAppEnvDescriptor(propGrid, (TorlafenAppEnvDef)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenAppDef)
            {
                iod = new TorlafenApplicationDescriptor(propGrid, (TorlafenAppDef)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenViewDef)
            {
                TorlafenViewDef aViewDef = (TorlafenViewDef)aNode.Tag;
                // The view entry is reset so the descriptor starts without a link to a view entry
                // from an earlier selection. The WorkSpace case below sets this link again when
                // the workspace is reached through a view entry.
                aViewDef.ViewEntry = null;
                // When the node sits under a selector, the descriptor is built in selector mode
                // with that selector def.
                TorlafenSelectorDef torlafenSelectorDef = GetSelectorDefFromNode(aNode);
                if (torlafenSelectorDef != null)
                    iod = new TorlafenViewDescriptor(propGrid, aViewDef, true, torlafenSelectorDef, true);
                else
                    iod = new TorlafenViewDescriptor(propGrid, aViewDef, true);
            }
            else if (aNode.Tag is TorlafenVisibilityRule)
            {
                // A visibility rule node is expected to hang directly under its view node, and the
                // parent's Tag is cast without a check.
                TorlafenViewDef aViewDef = (TorlafenViewDef)aNode.Parent.Tag;
                iod = new ControlVisibilityRuleDescriptor(propGrid, aViewDef, (TorlafenVisibilityRule)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenExplorerDef)
            {
                iod = new TorlafenExplorerDescriptor(propGrid, (TorlafenExplorerDef)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenExplNodeDef)
            {
                iod = new TorlafenExplNodeDescriptor(propGrid, (TorlafenExplNodeDef)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenWorkSpaceDef)
            {
                TorlafenWorkSpaceDef wsDef = (TorlafenWorkSpaceDef)aNode.Tag;
                wsDef.ViewEntry = null;
                iod = new TorlafenWorkSpaceDescriptor(propGrid, wsDef, IsDesignLightMode);
            }
            else if (aNode.Tag is TorlafenClassSettings)
            {
                iod = new TorlafenClassSettingsDescriptor(propGrid, (TorlafenClassSettings)aNode.Tag);

            }
            else if (aNode.Tag is TorlafenClassExtReportSettings)
            {
                // Report settings sit two levels below their class settings node, the grandparent.
                TorlafenClassSettings csDef = (TorlafenClassSettings)aNode.Parent.Parent.Tag;
                iod = new TorlafenClassExtReportSettingsDescriptor(propGrid, csDef, (TorlafenClassExtReportSettings)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenClassPropSettings)
            {
                TorlafenClassSettings csDef = (TorlafenClassSettings)aNode.Parent.Parent.Tag;
                TorlafenClass cl = ms.FindClassByName(csDef.ClassName);
                iod = new TorlafenClassPropSettingsDescriptor(propGrid, cl, csDef, (TorlafenClassPropSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassOperSettings && aNode.Parent.Parent.Parent.Tag is TorlafenClassSettings == false)
            {
                TorlafenClassSettings csDef = (TorlafenClassSettings)aNode.Parent.Parent.Tag;
                iod = new TorlafenClassOperSettingsDescriptor(propGrid, csDef, (ClassOperSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassButtonSettings)
            {
                // Buttons sit under a PO settings node with the class settings one level above it.
                // The PO settings are fetched with "as", so they may be null.
                TorlafenClassSettings csDef = (TorlafenClassSettings)aNode.Parent.Parent.Parent.Tag;
                ClassPOSettings poSet = aNode.Parent.Parent.Tag as ClassPOSettings;
                iod = new ClassButtonSettingsDescriptor(propGrid, csDef, poSet, (ClassButtonSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassOperSettings)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                iod = new TorlafenClassOperSettingsDescriptor(propGrid, csDef, (ClassOperSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassViewSettings)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                iod = new ClassViewSettingsDescriptor(propGrid, csDef, (ClassViewSettings)aNode.Tag);
            }
            else if (aNode.Tag is ClassViewControlSettings vcSet)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                (TorlafenViewDef viewDef, ClassViewSettings vsDef) = GetViewSettings(SelectedNode.Parent);
                // Without a view and its settings, no control can be matched. The method returns
                // here, which leaves the grid empty.
                if (viewDef == null || vsDef == null) return;
                // Controls are matched by name across the whole control tree of the view. If no
                // control has that name, the grid stays empty.
                TorlafenControlDef ctDef = viewDef.TraverseControlDefs().FirstOrDefault(c => c.Name == vcSet.Name);
                if (ctDef == null) return;
                iod = new ClassViewControlSettingsDescriptor(propGrid, csDef, vsDef, vcSet, ctDef);
            }
            else if (aNode.Tag is TorlafenPresentationDef)
            {
                TorlafenPresentationDef pdef = (TorlafenPresentationDef)aNode.Tag;
                // SetTag is called on the definition before its descriptor is built. Several
                // branches below do the same.
                pdef.SetTag();
                TorlafenSelectorDef torlafenSelectorDef = GetSelectorDefFromNode(aNode);
                if (torlafenSelectorDef != null)
                    iod = new TorlafenPresentationDescriptor(propGrid, pdef, true, torlafenSelectorDef);
                else
                    iod = new TorlafenPresentationDescriptor(propGrid, pdef, false);
            }
            else if (aNode.Tag is TorlafenPresentationItemDef)
            {
                TorlafenPresentationItemDef pidef = (TorlafenPresentationItemDef)aNode.Tag;
                TorlafenSelectorDef torlafenSelectorDef = GetSelectorDefFromNode(aNode);
                if (torlafenSelectorDef != null)
                    iod = new TorlafenPresentationItemDescriptor(propGrid, pidef, true, torlafenSelectorDef);
                else
                    iod = new TorlafenPresentationItemDescriptor(propGrid, pidef, false);
            }
            else if (aNode.Tag is TorlafenButton)
            {
                TorlafenButton aButton = (TorlafenButton)aNode.Tag;
                IButtonContainer btCon = GetButtonContainerFromNode(aNode);
                TorlafenSelectorDef torlafenSelectorDef = GetSelectorDefFromNode(aNode);
                if (torlafenSelectorDef != null)
                    iod = new TorlafenButtonDescriptor(propGrid, btCon, aButton, true, torlafenSelectorDef);
                else
                    iod = new TorlafenButtonDescriptor(propGrid, btCon, aButton, true, false);
            }
            else if (aNode.Tag is TorlafenStateMonitorDef)
            {
                TorlafenStateMonitorDef smDef = (TorlafenStateMonitorDef)aNode.Tag;
                smDef.SetTag();
                iod = new TorlafenStateMonitorDescriptor(propGrid, smDef);
            }
            else if (aNode.Tag is TorlafenStateMonitorItemDef)
            {
                TorlafenStateMonitorItemDef smiDef = (TorlafenStateMonitorItemDef)aNode.Tag;
                // A state monitor item's parent holds its monitor. SetTag is called on the parent
                // here, not on the item.
                TorlafenStateMonitorDef smDef = (TorlafenStateMonitorDef)aNode.Parent.Tag;
                smDef.SetTag();
                iod = new TorlafenStateMonitorItemDescriptor(propGrid, smiDef, smDef);
            }
            else if (aNode.Tag is TorlafenSolutionManagerDef)
            {
                TorlafenSolutionManagerDef smDef = (TorlafenSolutionManagerDef)aNode.Tag;
                iod = new TorlafenSolutionManagerDescriptor(propGrid, smDef);
            }
            else if (aNode.Tag is TorlafenGuiScheme)
            {
                TorlafenGuiScheme guiScheme = (TorlafenGuiScheme)aNode.Tag;
                iod = new TorlafenGuiSchemeDescriptor(propGrid, guiScheme);
            }
            else if (aNode.Tag is TorlafenXmlObject)
            {
                TorlafenXmlObject obj = (TorlafenXmlObject)aNode.Tag;
                obj.SetTag();
                iod = new TorlafenXmlObjectDescriptor(propGrid, obj);
            }
            else if (aNode.Tag is TorlafenObjectViewDef)
            {
                var obDef = (TorlafenObjectViewDef)aNode.Tag;
                obDef.SetTag();
                iod = new TorlafenObjectViewDefDescriptor(propGrid, obDef);
            }
            else if (aNode.Tag is ProfileGroupDef)
            {
                TorlafenObjectViewDef aCADef = GetContentArea(aNode);
                iod = new ProfileGroupDescriptor(propGrid, (ProfileGroupDef)aNode.Tag, aCADef);
            }
            else if (aNode.Tag is ProfilePropertyDef)
            {
                TorlafenObjectViewDef aCADef = GetContentArea(aNode);
                // This reads ClassName from the content area without a null check, so a profile
                // property must sit inside a content area.
                string className = aCADef.ClassName;
                var profpDef = (ProfilePropertyDef)aNode.Tag;
                iod = new ProfilePropertyDescriptor(propGrid, (ProfilePropertyDef)aNode.Tag, className, aCADef);
            }
            else if (aNode.Tag is TorlafenObjectCockpitDef)
            {
                TorlafenObjectViewDef aCADef = GetContentArea(aNode);
                iod = new TorlafenObjectCockpitDefDescriptor(propGrid, aCADef, (TorlafenObjectCockpitDef)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenObjectCockpitViewEntry)
            {
                TorlafenObjectCockpitDef rootDef = (TorlafenObjectCockpitDef)aNode.Parent.Tag;
                TorlafenObjectViewDef aCADef = GetContentArea(aNode);
                iod = new TorlafenObjectCockpitViewEntryDescriptor(propGrid, aCADef, rootDef, (TorlafenObjectCockpitViewEntry)aNode.Tag);
            }
            else if (aNode.Tag is TorlafenTextTemplate)
            {
                TorlafenTextTemplate aTextTempl = (TorlafenTextTemplate)aNode.Tag;
                aTextTempl.SetTag();
                iod = new TorlafenTextTemplateDescriptor(propGrid, aTextTempl);
            }
            else if (aNode.Tag is TorlafenLocaleTextTemplate locTTemp)
            {
                var tempDef = aNode.Parent.Tag as TorlafenTextTemplate;
                iod = new TorlafenLocaleTextTemplateDescriptor(propGrid, locTTemp, tempDef);
            }
            else if (aNode.Tag is TorlafenTextTemplateQuery aQueryDef)
            {
                iod = new TorlafenTextTemplateQueryDescriptor(propGrid, aQueryDef);
            }
            else if (aNode.Tag is TorlafenIconGroupDef tn)
            {
                tn.SetTag();
                iod = new TorlafenIconGroupDescriptor(propGrid, tn);
            }
            else if (aNode.Tag is TorlafenIconDef aIconDef)
            {
                TorlafenIconGroupDef iconGroupDef = (TorlafenIconGroupDef)aNode.Parent.Tag;
                iod = new TorlafenIconDefDescriptor(propGrid, aIconDef, iconGroupDef);
            }
            else if (aNode.Tag is TorlafenWidget widget)
            {
                iod = new TorlafenWidgetDescriptor(propGrid, widget);
            }
            else if (aNode.Tag is TorlafenWidgetItem widgetItem)
            {
                iod = new TorlafenWidgetItemDescriptor(propGrid, aNode.Parent.Tag as TorlafenWidget, widgetItem);
            }
            else if (aNode.Tag is TorlafenWidgetItemMappedProperty widgetItemProperty)
            {
                TorlafenWidget widgetDefParent = aNode.Parent.Parent.Tag as TorlafenWidget;
                iod = new TorlafenWidgetItemMappedPropertyDescriptor(propGrid, aNode.Parent.Tag as TorlafenWidgetItem, widgetItemProperty, widgetDefParent);
            }
            else if (aNode.Tag is TorlafenWizardDef wd)
            {
                iod = new TorlafenWizardDefDescriptor(propGrid, wd);
            }
            else if (aNode.Tag is TorlafenWizardStep ws)
            {
                // Wizard parts find their wizard through GetWizardNode, however deep they sit. Its
                // Tag is cast without a null check.
                TorlafenWizardDef wsDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
                iod = new TorlafenWizardStepDescriptor(propGrid, ws, wsDef);
            }
            else if (aNode.Tag is TorlafenWizardCheck check)
            {
                // A check sits two levels below its step, under the check array node.
                TorlafenWizardStep stepDef = (TorlafenWizardStep)aNode.Parent.Parent.Tag;
                TorlafenWizardDef wDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
                TorlafenViewDef vDef = null;
                // Only Edit steps resolve a view for the check. For any other step type, vDef
                // stays null and the descriptor gets no view.
                if (stepDef.StepType == TorlafenWizardStepType.Edit)
                {
                    vDef = MS.ViewManager.GetEditViewDef(stepDef.View);
                    if (vDef != null)
                    {
                        // A custom editor def, if it exists, is merged into the edit view, so the
                        // check sees the controls of both.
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
                        // The graphic view def is fetched, but its result is not stored, so vDef
                        // stays null on this path.
                        MS.ViewManager.GetGraphicViewDef(stepDef.View);
                    }
                }
                iod = new TorlafenWizardCheckDescriptor(propGrid, check, wDef, vDef);
            }
            else if (aNode.Tag is TorlafenWizardCondition)
            {
                TorlafenWizardCondition wac = (TorlafenWizardCondition)aNode.Tag;
                var stepDef = (TorlafenWizardStep)aNode.Parent.Parent.Tag;   // Nuvarande steps definition.
                TorlafenWizardDef wsDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
                iod = new TorlafenWizardConditionDescriptor(propGrid, wac, wsDef);
            }
            else if (aNode.Tag is TorlafenWizardAction)
            {
                TorlafenWizardAction wa = (TorlafenWizardAction)aNode.Tag;
                var stepDef = (TorlafenWizardStep)aNode.Parent.Parent.Tag;   // Nuvarande steps definition.
                TorlafenWizardDef wsDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
                iod = new TorlafenWizardActionDescriptor(propGrid, wa, wsDef);
            }
            else if (aNode.Tag is TorlafenWizardActionArray)
            {
                TorlafenWizardStep wsDef = (TorlafenWizardStep)aNode.Parent.Tag;                    // Nuvarande steps definition.
                // Pre and Post get their own descriptors. Every other event type gets the
                // cancel-actions descriptor.
                if (((TorlafenWizardActionArray)aNode.Tag).EventType == WizardActionEventType.Pre)
                    iod = new TorlafenWizardStepPreActionsDescriptor(propGrid, wsDef);          // Actions som ska köras "PreActions".
                else if (((TorlafenWizardActionArray)aNode.Tag).EventType == WizardActionEventType.Post)
                    iod = new TorlafenWizardStepPostActionsDescriptor(propGrid, wsDef);          // Actions som ska köras "PostActions".
                else
                    iod = new TorlafenWizardStepCancelActionsDescriptor(propGrid, wsDef);          // Actions som ska köras "CancelActions".
            }
            else if (aNode.Tag is TorlafenWizardConditionArray)
            {
                TorlafenWizardStep wsDef = (TorlafenWizardStep)aNode.Parent.Tag;                    // Nuvarande steps definition.
                TorlafenWizardDef wDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
                iod = new TorlafenWizardStepPreConditionsDescriptor(propGrid, wsDef, wDef);     // Conditions som ska kollas av innan det är ok att fortsätta till nästa steg.
            }
            else if (aNode.Tag is TorlafenWizardCheckArray)
            {
                TorlafenWizardStep wsDef = (TorlafenWizardStep)aNode.Parent.Tag;                    // Nuvarande steps definition.
                TorlafenWizardDef wDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
                iod = new TorlafenWizardStepPostConditionsDescriptor(propGrid, wsDef, wDef);    // Villkor som kollas av efter att man passerat till nästa steg. Om ett villkor inte uppfylls ska anvädnaren tas tillbaka till stegt för att åtgärda eventuella fel.
            }
            else if (aNode.Tag is TorlafenViewScheme)
            {
                TorlafenViewScheme viewScheme = (TorlafenViewScheme)aNode.Tag;
                iod = new TorlafenViewSchemeDescriptor(propGrid, viewScheme);
            }
            else if (aNode.Tag is TorlafenSelectorDef)
            {
                TorlafenSelectorDef selDef = (TorlafenSelectorDef)aNode.Tag;
                iod = new TorlafenSelectorDefDescriptor(propGrid, selDef);
            }
            else if (aNode.Tag is TorlafenSelectorClassEntry torlafenSelectorClassEntry)
            {
                TorlafenSelectorDef selDef = (TorlafenSelectorDef)aNode.Parent.Tag;
                iod = new TorlafenSelectorClassEntryDescriptor(propGrid, selDef, torlafenSelectorClassEntry);
            }
            else if (aNode.Tag is DecisionTreeDef dtDef)
            {
                iod = new DecisionTreeDefDescriptor(propGrid, dtDef);
            }
            else if (aNode.Tag is DecisionTreeNodeDef dtnDef)
            {
                // The node copies the tree's Accessibility and Visibility each time it is
                // selected, so the editor reflects the tree's current settings.
                DecisionTreeDef dtDef = GetCurrentDecisionTree(aNode);
                dtnDef.Accessibility = dtDef.Accessibility;
                dtnDef.Visibility = dtDef.Visibility;
                iod = new DecisionTreeNodeDefDescriptor(propGrid, dtDef, dtnDef);
            }
            else if (aNode.Tag is DecisionTreeBranchDef dtbDef)
            {
                // Branches are kept in line with their decision tree in the same way as nodes.
                DecisionTreeDef dtDef = GetCurrentDecisionTree(aNode);
                dtbDef.Accessibility = dtDef.Accessibility;
                dtbDef.Visibility = dtDef.Visibility;
                iod = new DecisionTreeBranchDefDescriptor(propGrid, dtDef, dtbDef);
            }
            else if (aNode.Tag is VisualizationItem visItem)
            {
                iod = new VisualizationItemDescriptor(propGrid, visItem);
            }
            else if (aNode.Tag is TorlafenConditionDef aConditionDef)
            {
                iod = new TorlafenConditionDescriptor(propGrid, aConditionDef);
            }
            else if (aNode.Tag is TorlafenActionDef aActionDef)
            {
                iod = new TorlafenActionDesignDescriptor(propGrid, aActionDef);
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
                // A secondary view is edited against its content area when it has one, and
                // otherwise against its wizard. When neither is found, iod stays null and the grid
                // stays empty.
                TorlafenObjectViewDef objDef = GetContentArea(aNode);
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
                        var wDef = tn2.Tag as TorlafenWizardDef;
                        iod = new SecondaryViewDefDescriptor(propGrid, svdef, wDef, true);
                    }
                }
            }
            else if (IsContentRepositoryEntry(aNode) && !IsContentAreaSubEntry(aNode))
            {
                // The class settings are expected at the grandparent and are fetched with "as", so
                // they may be null. The descriptor receives them either way.
                var aEntry = (TorlafenViewEntry) aNode.Tag;
                TorlafenClassSettings csDef = aNode.Parent.Parent.Tag as TorlafenClassSettings;
                // In light design mode, the entry takes its accessibility from the class settings.
                if (csDef != null && IsDesignLightMode)
                {
                    aEntry.Accessibility = csDef.Accessibility;
                }
                switch (aEntry.Type)
                {
                    case TorlafenViewEntry.Types.ClassMethod:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case TorlafenViewEntry.Types.ObjectImage:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case TorlafenViewEntry.Types.ObjectFolder:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case TorlafenViewEntry.Types.Grouping:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case TorlafenViewEntry.Types.Filtering:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case TorlafenViewEntry.Types.ProPerty:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case TorlafenViewEntry.Types.DocumentString:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    case TorlafenViewEntry.Types.DataSetPage:
                        iod = new ContentRepositoryEntryDescriptor(propGrid, aEntry, csDef);
                        break;
                    // Entry types not listed here get no descriptor, so the grid stays empty.
                    default:
                        break;
                }
            }
            else if (aNode.Tag is TorlafenViewEntry)
            {
                var aEntry = (TorlafenViewEntry)aNode.Tag;
                TorlafenViewEntry parentViewEntry = null;
                if (aNode.Parent != null)
                {
                    TorlafenViewEntry aeEntry = aNode.Parent.Tag as TorlafenViewEntry;
                    // The parent is passed along only when it is an ObjectFolder entry. Otherwise
                    // parentViewEntry stays null.
                    if (aeEntry != null && aeEntry.Type == TorlafenViewEntry.Types.ObjectFolder)
                    {
                        parentViewEntry = aeEntry;
                    }
                }
                ObjectViewBaseDef objDef = null;
                objDef = GetContentArea(aNode);
                // When no content area encloses the entry, it falls back to an enclosing guided
                // data view.
                if (objDef == null)
                {
                    objDef = GetGuidedDataView(aNode);                    
                }
                if (objDef != null && IsDesignLightMode)
                {
                    aEntry.Accessibility = objDef.Accessibility;
                }
                switch (aEntry.Type)
                {
                    case TorlafenViewEntry.Types.WorkSpace:
                        // The workspace is looked up by the entry's name. If none is found the
                        // method returns, and the grid stays empty.
                        TorlafenWorkSpaceDef wsd = VM.GetWorkSpaceDef(aEntry.Name);
                        if (wsd == null) return;
                        // This links the workspace back to the entry it was opened from. The
                        // direct TorlafenWorkSpaceDef branch above clears this link.
                        wsd.ViewEntry = aEntry;
                        iod = new TorlafenWorkSpaceDescriptor(propGrid, wsd, IsDesignLightMode);
                        break;
                    case TorlafenViewEntry.Types.PropertyGroup:
                        ObjectProfileDef pgd = aEntry.Profile;
                        // A PropertyGroup entry without a profile gets no editor.
                        if (pgd == null) return;
                        pgd.ViewEntry = aEntry;
                        iod = new ObjectProfileDescriptor(propGrid, pgd, objDef);
                        break;
                    case TorlafenViewEntry.Types.ClassMethod:
                    case TorlafenViewEntry.Types.ObjectImage:
                    case TorlafenViewEntry.Types.ObjectFolder:
                    case TorlafenViewEntry.Types.Grouping:
                    case TorlafenViewEntry.Types.Filtering:
                    case TorlafenViewEntry.Types.ProPerty:
                    case TorlafenViewEntry.Types.DocumentString:
                    case TorlafenViewEntry.Types.DataSetPage:
                    case TorlafenViewEntry.Types.XMLMarker:
                    case TorlafenViewEntry.Types.PlaceHolder:
                        iod = new TorlafenViewEntryDescriptor(propGrid, aEntry, objDef, false, parentViewEntry);
                        break;
                    default:
                        break;
                }
            }
            else if (aNode.Tag is ClassContentAreaSettings vm)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                iod = new ClassContentAreaSettingsDescriptor(propGrid, csDef, vm);
            }
            else if (aNode.Tag is TorlafenClassPropGroups pg)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                iod = new ClassPropertyGroupDescriptor(propGrid, csDef, pg);
            }
            else if (aNode.Tag is ClassContentPageSettings cps)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                ClassContentAreaSettings caSet = GetClassContentAreaSettings(aNode);
                iod = new ClassContentPageSettingsDescriptor(propGrid, csDef, caSet, cps);
            }
            else if (aNode.Tag is ClassObjectViewWorkspaceSettings cows)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                ClassContentAreaSettings caSet = GetClassContentAreaSettings(aNode);
                iod = new ClassObjectViewSettingsDescriptor(propGrid, csDef, caSet, cows);
            }
            else if (aNode.Tag is ClassContentItemSettings cis)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                // Design-time data is attached only for items that carry a group view entry. It
                // gives the descriptor the class settings and the class looked up by name.
                if (cis.GroupViewEntry != null)
                {
                    TorlafenClass cl = ms.FindClassByName(csDef.ClassName);
                    cis.DesignTimeData = new ClassContentItemSettingsDesignData(csDef, cl);
                }
                ClassContentAreaSettings caSet = GetClassContentAreaSettings(aNode);
                iod = new ClassContentItemSettingsDescriptor(propGrid, csDef, caSet, cis);
            }
            else if (aNode.Tag is ClassOperSettingsArray)
            {
                TorlafenClassSettings csDef = GetClassSettings(aNode);
                iod = new TorlafenClassOperSettingsGroupDescriptor(propGrid, csDef);
            }
            else if (aNode.Tag is DefConfig dc)
            {
                TreeNode parentNode = GetDefConfigParentNode(aNode);
                // The descriptor is given the Tag of the node found by GetDefConfigParentNode,
                // cast to IDefMultipleConfigurable with "as", so it may be null.
                iod = new DefConfigDescriptor(propGrid, parentNode.Tag as IDefMultipleConfigurable, dc);
            }
            // The handlers are attached only after the grid has been set. Each new descriptor gets
            // its own subscriptions.
            if (iod != null)
            {
                propGrid.SelectedObject = iod;
                iod.OnMemberChangeEvent += OnNodeChanged;
                iod.OnMethodChangeEvent += OnNodeChanged;
            }                        
        }
    }
}
