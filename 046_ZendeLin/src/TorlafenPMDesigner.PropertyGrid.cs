/*
 * Shows the explorer node the designer has selected in its property grid. SetPropertyGridObject
 * tests the node's Tag against a long chain of definition types. For the first match it builds a
 * descriptor bound to grid, makes that descriptor the grid's selected object, and subscribes
 * OnNodeChanged so edits in the grid flow back to the designer. Many branches first gather
 * context: from parent or ancestor nodes, from helpers such as GetSelectorDefFromNode,
 * GetObjectView, GetWizardNode and GetCurrentDecisionTree, or from lookups through ms and its
 * ViewManager. The shared fields state, grid, ms and IsDesignLightMode all feed this choice.
 */
namespace ZendeLin;

using QuanoLix;
using AlfaCore;
using PrideRen;

#pragma warning disable CS1587, CA1303, CS1591, IDE0011, CA2213, CA1003

/// <summary>
/// Implemented for presentation manager solutions.
/// </summary>
public partial class AlfaPMDesigner : ExpandWeb_Old.ExpandDesignerBase_OLD
{
    #region Overriden methods

    /// <summary>
    /// Set the selected node.
    /// </summary>
    /// <param name="aNode">Node to set as selected in the explorer.</param>
    public override void SetPropertyGridObject(PrideRen.AlfaExplNode aNode)
    {
        // The changed flag is raised before the null checks, so even a call with no node or no
        // grid marks the grid as changed.
        this.state.GridChanged = true;

        // With no node or no grid there is nothing to show; the reset below is skipped too, so an
        // existing grid keeps whatever object it already displayed.
        if (aNode == null || grid == null)
        {
            return;
        }

        // Clearing first means the grid ends up empty rather than showing the previous node's
        // object in several cases: no branch matches the tag, or a branch builds no descriptor
        // (the view entry switch, or a secondary view with neither object view nor wizard).
        grid.SelectedObject = null;

        // The type tests run in order and the first match wins, so a tag type that derives from
        // one tested earlier never reaches its own branch; a branch for a derived type has to sit
        // above its base.
        if (aNode.Tag is AlfaAppEnvDef)
        {
            AlfaAppEnvDef appEnvDef = (AlfaAppEnvDef)aNode.Tag;
            // Every branch follows the same pattern: wrap the definition in a descriptor bound to
            // the grid, set it as SelectedObject, then hook its change events so the designer
            // reacts to grid edits.
            AlfaAppEnvDescriptor appEnvDescr = new AlfaAppEnvDescriptor(grid, appEnvDef);
            grid.SelectedObject = appEnvDescr;
            // All subscriptions in this method use the one handler OnNodeChanged, for member
            // changes and method changes alike.
            appEnvDescr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            appEnvDescr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaAppDef)
        {
            AlfaAppDef appDef = (AlfaAppDef)aNode.Tag;
            AlfaApplicationDescriptor AlfaApplicationDescriptor = new AlfaApplicationDescriptor(grid, appDef);
            grid.SelectedObject = AlfaApplicationDescriptor;
            AlfaApplicationDescriptor.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            AlfaApplicationDescriptor.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaClassPropSettings settings1)
        {
            // Class property settings sit two levels below their class settings node. The cast
            // relies on that layout: it throws InvalidCastException if the grandparent's tag is
            // another type, or NullReferenceException if a parent is missing. The class definition
            // is then looked up by the settings' class name through ms.
            AlfaClassSettings classSettings = (AlfaClassSettings)aNode.Parent.Parent.Tag;
            AlfaClass classDef = ms.FindClassByName(classSettings.ClassName);
            AlfaClassPropSettingsDescriptor AlfaClassPropSettingsDescriptor = new AlfaClassPropSettingsDescriptor(grid, classDef, classSettings, settings1);
            grid.SelectedObject = AlfaClassPropSettingsDescriptor;
            AlfaClassPropSettingsDescriptor.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            AlfaClassPropSettingsDescriptor.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaViewDef)
        {
            AlfaViewDef viewDef = (AlfaViewDef)aNode.Tag;
            // A graphic view reached directly has its ViewEntry cleared, whereas the view entry
            // branch at the end of the method sets ViewEntry on the same kind of definition before
            // building its descriptor.
            viewDef.ViewEntry = null;
            // The selector found for this node picks the constructor: with a selector, the
            // selector-aware overload is used; with null, the three-argument overload.
            AlfaSelectorDef
                selectorDef = GetSelectorDefFromNode(aNode);
            AlfaViewDescriptor
                alfaViewDescr = null;
            if (selectorDef != null)
            {
                alfaViewDescr = new AlfaViewDescriptor(grid, viewDef, true, selectorDef, true);
            }
            else
            {
                alfaViewDescr = new AlfaViewDescriptor(grid, viewDef, true);
            }
            grid.SelectedObject = alfaViewDescr;
            alfaViewDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            alfaViewDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaVisibilityRule)
        {
            // A visibility rule is edited in the context of the view definition on its direct
            // parent node, so that parent must be tagged with an AlfaViewDef or the cast throws.
            AlfaViewDef viewDef = (AlfaViewDef)aNode.Parent.Tag;
            AlfaVisibilityRule visibilityRule = (AlfaVisibilityRule)aNode.Tag;
            ControlVisibilityRuleDescriptor ControlVisibilityRuleDescriptor = new ControlVisibilityRuleDescriptor(grid, viewDef, visibilityRule);
            grid.SelectedObject = ControlVisibilityRuleDescriptor;
            ControlVisibilityRuleDescriptor.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            ControlVisibilityRuleDescriptor.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaExplorerDef)
        {
            AlfaExplorerDef explorerDef = (AlfaExplorerDef)aNode.Tag;
            AlfaExplorerDescriptor explorerDescr = new AlfaExplorerDescriptor(grid, explorerDef);
            grid.SelectedObject = explorerDescr;
            explorerDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            explorerDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaExplNodeDef)
        {
            AlfaExplNodeDef explNodeDef = (AlfaExplNodeDef)aNode.Tag;
            AlfaExplNodeDescriptor
                explNodeDescr = new AlfaExplNodeDescriptor(grid, explNodeDef);
            grid.SelectedObject = explNodeDescr;
            explNodeDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            explNodeDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWorkSpaceDef)
        {
            AlfaWorkSpaceDef wsDef = (AlfaWorkSpaceDef)aNode.Tag;
            // As with graphic views, a workspace selected directly has its ViewEntry cleared.
            // IsDesignLightMode is handed to the descriptor, so the same workspace can be edited
            // differently in light mode.
            wsDef.ViewEntry = null;
            AlfaWorkSpaceDescriptor
                wsDescr = new AlfaWorkSpaceDescriptor(grid, wsDef, IsDesignLightMode);
            grid.SelectedObject = wsDescr;
            wsDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            wsDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaClassSettings)
        {
            AlfaClassSettings presSettDef = (AlfaClassSettings)aNode.Tag;
            AlfaClassSettingsDescriptor
                classSettingsDescr = new AlfaClassSettingsDescriptor(grid, presSettDef);
            grid.SelectedObject = classSettingsDescr;
            classSettingsDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            classSettingsDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaPresentationDef)
        {
            AlfaPresentationDef presDef = (AlfaPresentationDef)aNode.Tag;
            // SetTag runs on the definition before its descriptor is built. The same step is taken
            // for state monitors, XML objects, object views and text templates.
            presDef.SetTag();
            AlfaPresentationDescriptor
                presDescr = null;
            AlfaSelectorDef
                selectorDef = GetSelectorDefFromNode(aNode);

            if (selectorDef != null)
            {
                // With a selector the flag is true and the selector is passed along; without one
                // the flag is false and no selector is given.
                presDescr = new AlfaPresentationDescriptor(grid, presDef, true, selectorDef);
            }
            else
            {
                presDescr = new AlfaPresentationDescriptor(grid, presDef, false);
            }

            grid.SelectedObject = presDescr;
            presDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            presDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaPresentationItemDef)
        {
            AlfaPresentationItemDef
                presItemDef = (AlfaPresentationItemDef)aNode.Tag;
            AlfaPresentationItemDescriptor
                presItemDescr = null;
            AlfaSelectorDef selectorDef = GetSelectorDefFromNode(aNode);

            if (selectorDef != null)
            {
                presItemDescr = new AlfaPresentationItemDescriptor(grid, presItemDef, true, selectorDef);
            }
            else
            {
                presItemDescr = new AlfaPresentationItemDescriptor(grid, presItemDef, false);
            }

            grid.SelectedObject = presItemDescr;
            presItemDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            presItemDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaButton)
        {
            AlfaButton button = (AlfaButton)aNode.Tag;
            // The button's container is resolved from the node's place in the tree and passed to
            // the descriptor next to the button, whichever of the two constructors is used.
            IButtonContainer container = GetButtonContainerFromNode(aNode);

            AlfaButtonDescriptor alfaButtonDescriptor = null;
            AlfaSelectorDef selectorDef = GetSelectorDefFromNode(aNode);

            if (selectorDef != null)
            {
                alfaButtonDescriptor = new AlfaButtonDescriptor(grid, container, button, true, selectorDef);
            }
            else
            {
                // Without a selector the fifth argument is the literal false instead of a selector
                // definition; the fourth argument is true in both cases.
                alfaButtonDescriptor = new AlfaButtonDescriptor(grid, container, button, true, false);
            }
            grid.SelectedObject = alfaButtonDescriptor;
            alfaButtonDescriptor.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            alfaButtonDescriptor.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaStateMonitorDef)
        {
            AlfaStateMonitorDef monitorDef = (AlfaStateMonitorDef)aNode.Tag;
            // Only the monitor itself is tagged here. Its items take their monitor from the parent
            // node in the next branch.
            monitorDef.SetTag();
            AlfaStateMonitorDescriptor
                monitorDescr = new AlfaStateMonitorDescriptor(grid, monitorDef);
            grid.SelectedObject = monitorDescr;
            monitorDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            monitorDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaStateMonitorItemDef)
        {
            AlfaStateMonitorItemDef
                monitorItemDef = (AlfaStateMonitorItemDef)aNode.Tag;
            // A monitor item is edited together with its owning monitor from the direct parent
            // node; SetTag is called on that monitor, not on the item.
            AlfaStateMonitorDef
                monitorDef = (AlfaStateMonitorDef)aNode.Parent.Tag;
            monitorDef.SetTag();

            AlfaStateMonitorItemDescriptor
                monitorItemDescr = new AlfaStateMonitorItemDescriptor(grid, monitorItemDef, monitorDef);
            grid.SelectedObject = monitorItemDescr;
            monitorItemDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            monitorItemDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaSolutionManagerDef)
        {
            AlfaSolutionManagerDef
                projectManagerDef = (AlfaSolutionManagerDef)aNode.Tag;
            AlfaSolutionManagerDescriptor
                projectManagerDescr = new AlfaSolutionManagerDescriptor(grid, projectManagerDef);
            grid.SelectedObject = projectManagerDescr;
            projectManagerDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            projectManagerDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaGuiScheme)
        {
            AlfaGuiScheme
                guiSchemeDef = (AlfaGuiScheme)aNode.Tag;
            AlfaGuiSchemeDescriptor
                guiSchemeDescr = new AlfaGuiSchemeDescriptor(grid, guiSchemeDef);
            grid.SelectedObject = guiSchemeDescr;
            guiSchemeDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            guiSchemeDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaXmlObject)
        {
            AlfaXmlObject
                xmlObject = (AlfaXmlObject)aNode.Tag;
            xmlObject.SetTag();
            AlfaXmlObjectDescriptor
                xmlObjectDescr = new AlfaXmlObjectDescriptor(grid, xmlObject);
            grid.SelectedObject = xmlObjectDescr;
            xmlObjectDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            xmlObjectDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaObjectViewDef)
        {
            AlfaObjectViewDef
                objectViewDef = (AlfaObjectViewDef)aNode.Tag;
            objectViewDef.SetTag();
            AlfaObjectViewDefDescriptor
                objectViewDefDescr = new AlfaObjectViewDefDescriptor(grid, objectViewDef);
            grid.SelectedObject = objectViewDefDescr;
            objectViewDefDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            objectViewDefDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is ProfileGroupDef)
        {
            ProfileGroupDef
                profileGroup = (ProfileGroupDef)aNode.Tag;
            // Profile groups, profile properties, cockpits and cockpit view entries all receive
            // the enclosing object view found through GetObjectView for this node.
            AlfaObjectViewDef objectViewDef = GetObjectView(aNode);
            ProfileGroupDescriptor
                profileGroupDescr = new ProfileGroupDescriptor(grid, profileGroup, objectViewDef);
            grid.SelectedObject = profileGroupDescr;
            profileGroupDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            profileGroupDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is ProfilePropertyDef)
        {
            AlfaObjectViewDef objectViewDef = GetObjectView(aNode);
            // The class name is read from the object view before the descriptor is built; the
            // descriptor gets both the class name and the object view.
            string className = objectViewDef.ClassName;
            ProfilePropertyDef
                profileProperty = (ProfilePropertyDef)aNode.Tag;
            ProfilePropertyDescriptor
                profilePropertyDescr = new ProfilePropertyDescriptor(grid, profileProperty, className, objectViewDef);
            grid.SelectedObject = profilePropertyDescr;
            profilePropertyDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            profilePropertyDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaObjectCockpitDef)
        {
            AlfaObjectCockpitDef
                cockpitDef = (AlfaObjectCockpitDef)aNode.Tag;
            AlfaObjectViewDef objectViewDef = GetObjectView(aNode);
            AlfaObjectCockpitDefDescriptor
                cockpitDefDescr = new AlfaObjectCockpitDefDescriptor(grid, objectViewDef, cockpitDef);
            grid.SelectedObject = cockpitDefDescr;
            cockpitDefDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            cockpitDefDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaObjectCockpitViewEntry)
        {
            // A cockpit view entry takes its cockpit from the direct parent node, while the object
            // view comes from further up through GetObjectView.
            AlfaObjectCockpitDef
                cockpitDef = (AlfaObjectCockpitDef)aNode.Parent.Tag;
            AlfaObjectViewDef objectViewDef = GetObjectView(aNode);
            AlfaObjectCockpitViewEntry
                cockpitViewEntry = (AlfaObjectCockpitViewEntry)aNode.Tag;
            AlfaObjectCockpitViewEntryDescriptor
                cockpitViewEntryDescr = new AlfaObjectCockpitViewEntryDescriptor(grid, objectViewDef, cockpitDef, cockpitViewEntry);
            grid.SelectedObject = cockpitViewEntryDescr;
            cockpitViewEntryDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            cockpitViewEntryDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaTextTemplate)
        {
            AlfaTextTemplate
                templateDef = (AlfaTextTemplate)aNode.Tag;
            // The template is tagged here, while its locale variants in the next branch reach the
            // template through the parent node instead.
            templateDef.SetTag();
            AlfaTextTemplateDescriptor
                templateDefDescr = new AlfaTextTemplateDescriptor(grid, templateDef);
            grid.SelectedObject = templateDefDescr;
            templateDefDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            templateDefDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaLocaleTextTemplate)
        {
            AlfaLocaleTextTemplate
                localeTemplateDef = (AlfaLocaleTextTemplate)aNode.Tag;
            // The parent template is taken with as, so a parent tagged with another type passes
            // null to the descriptor instead of throwing.
            AlfaTextTemplate
                templateDef = aNode.Parent.Tag as AlfaTextTemplate;
            AlfaLocaleTextTemplateDescriptor
                localeTemplateDefDescr = new AlfaLocaleTextTemplateDescriptor(grid, localeTemplateDef, templateDef);
            grid.SelectedObject = localeTemplateDefDescr;
            localeTemplateDefDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            localeTemplateDefDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaTextTemplateQuery)
        {
            AlfaTextTemplateQuery
                queryDef = (AlfaTextTemplateQuery)aNode.Tag;
            // Query definitions are wrapped with the query alone. Only the member change event is
            // hooked up for them.
            AlfaTextTemplateQueryDescriptor
                queryDefDescr = new AlfaTextTemplateQueryDescriptor(grid, queryDef);
            grid.SelectedObject = queryDefDescr;
            queryDefDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardDef)
        {
            AlfaWizardDef
                wizardDef = (AlfaWizardDef)aNode.Tag;
            AlfaWizardDefDescriptor
                wizardDefDescr = new AlfaWizardDefDescriptor(grid, wizardDef);
            grid.SelectedObject = wizardDefDescr;
            wizardDefDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            wizardDefDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardStep)
        {
            AlfaWizardStep
                wizardStep = (AlfaWizardStep)aNode.Tag;
            // The wizard definition can sit more than one level above a step, so it is found with
            // GetWizardNode rather than Parent. The cast expects the tag of that node to be an
            // AlfaWizardDef.
            AlfaWizardDef wizardDef
                = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaWizardStepDescriptor
                wizardStepDescr = new AlfaWizardStepDescriptor(grid, wizardStep, wizardDef);
            grid.SelectedObject = wizardStepDescr;
            wizardStepDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            wizardStepDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardCheck)
        {
            AlfaWizardCheck
                wizardCheck = (AlfaWizardCheck)aNode.Tag;
            // Checks sit under a check array node, which itself sits under the step, hence
            // Parent.Parent; the condition and action branches below use the same layout.
            AlfaWizardStep
                wizardStep = (AlfaWizardStep)aNode.Parent.Parent.Tag;
            AlfaWizardDef wizardDef
                = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            // Only editor steps resolve a view here; for any other step type viewDef stays null
            // when the check descriptor is built.
            AlfaViewDef viewDef = null;
            // For steps that are not edit steps, the graphic view definition is used.
            if (wizardStep.StepType == AlfaWizardStepType.Editor)
            {
                // An editor step first looks up the edit view it names. If that exists and the
                // step names a custom editor whose definition is found, the two are merged and the
                // merged definition is used. If no edit view exists, the graphic view of the same
                // name is used instead.
                viewDef = ms.ViewManager.GetEditViewDef(wizardStep.View);
                if (viewDef != null)
                {
                    if (wizardStep.CustomEditor != null)
                    {
                        AlfaViewDef cView = ms.ViewManager.GetCustomEditorDef(wizardStep.CustomEditor);
                        if (cView != null)
                        {
                            viewDef = ms.ViewManager.MergeViewDefs(viewDef, cView);
                        }
                    }
                }
                else
                {
                    viewDef = ms.ViewManager.GetGraphicViewDef(wizardStep.View);
                }
            }
            AlfaWizardCheckDescriptor
                wizardCheckDescr = new AlfaWizardCheckDescriptor(grid, wizardCheck, wizardDef, viewDef);
            grid.SelectedObject = wizardCheckDescr;
            wizardCheckDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            wizardCheckDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardCondition)
        {
            AlfaWizardCondition
                wizardCondition = (AlfaWizardCondition)aNode.Tag;
            AlfaWizardStep
                wizardStep = (AlfaWizardStep)aNode.Parent.Parent.Tag;
            AlfaWizardDef wizardDef
                = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaWizardConditionDescriptor
                conditionDescr = new AlfaWizardConditionDescriptor(grid, wizardCondition, wizardDef);
            grid.SelectedObject = conditionDescr;
            conditionDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            conditionDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardAction)
        {
            AlfaWizardAction
                wizardAction = (AlfaWizardAction)aNode.Tag;
            AlfaWizardStep
                wizardStep = (AlfaWizardStep)aNode.Parent.Parent.Tag;
            AlfaWizardDef wizardDef
                = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaWizardActionDescriptor
                actionDescr = new AlfaWizardActionDescriptor(grid, wizardAction, wizardDef);
            grid.SelectedObject = actionDescr;
            actionDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            actionDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardActionArray)
        {
            AlfaWizardStep
                wizardStep = (AlfaWizardStep)aNode.Parent.Tag;
            AlfaObjDescriptor
                actionDescr = null;
            // The array's event type chooses the descriptor. StepEntered edits the step's
            // pre-actions and StepExited its post-actions; any other value falls through to the
            // cancel actions. All three are built from the step on the direct parent node.
            if (((AlfaWizardActionArray)aNode.Tag).EventType
 == WizardActionEventType.StepEntered)
            {
                actionDescr = new AlfaWizardStepPreActionsDescriptor(grid, wizardStep);
            }
            else if (((AlfaWizardActionArray)aNode.Tag).EventType
 == WizardActionEventType.StepExited)
            {
                actionDescr = new AlfaWizardStepPostActionsDescriptor(grid, wizardStep);
            }
            else
            {
                actionDescr = new AlfaWizardStepCancelActionsDescriptor(grid, wizardStep);
            }
            grid.SelectedObject = actionDescr;
            actionDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            actionDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardConditionArray)
        {
            AlfaWizardStep
                wizardStep = (AlfaWizardStep)aNode.Parent.Tag;
            AlfaWizardDef
                wizardDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaObjDescriptor
                conditionDescr = new AlfaWizardStepPreConditionsDescriptor(grid, wizardStep, wizardDef);
            grid.SelectedObject = conditionDescr;
            conditionDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            conditionDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaWizardCheckArray)
        {
            AlfaWizardStep
                wizardStep = (AlfaWizardStep)aNode.Parent.Tag;
            AlfaWizardDef
                wizardDef = (AlfaWizardDef)GetWizardNode(aNode).Tag;
            AlfaObjDescriptor
                checkDescr = new AlfaWizardStepPostConditionsDescriptor(grid, wizardStep, wizardDef);
            grid.SelectedObject = checkDescr;
            checkDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            checkDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaViewScheme)
        {
            AlfaViewScheme
                viewScheme = (AlfaViewScheme)aNode.Tag;
            AlfaViewSchemeDescriptor
                viewSchemeDescr = new AlfaViewSchemeDescriptor(grid, viewScheme);
            grid.SelectedObject = viewSchemeDescr;
            viewSchemeDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            viewSchemeDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaSelectorDef)
        {
            AlfaSelectorDef
                selectorDef = (AlfaSelectorDef)aNode.Tag;
            AlfaSelectorDefDescriptor
                selectorDefDescr = new AlfaSelectorDefDescriptor(grid, selectorDef);
            grid.SelectedObject = selectorDefDescr;
            selectorDefDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            selectorDefDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaSelectorClassEntry)
        {
            // A selector class entry is edited together with the selector definition on its direct
            // parent node.
            AlfaSelectorDef
                selectorDef = (AlfaSelectorDef)aNode.Parent.Tag;

            AlfaSelectorClassEntry
                classEntry = (AlfaSelectorClassEntry)aNode.Tag;
            AlfaSelectorClassEntryDescriptor
                entryDescr = new AlfaSelectorClassEntryDescriptor(grid, selectorDef, classEntry);
            grid.SelectedObject = entryDescr;
            entryDescr.OnMemberChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
            entryDescr.OnMethodChangeEvent +=
                new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is DecisionTreeDef defTree)
        {
            // The pattern variable already holds the typed tree, so no separate cast is needed.
            DecisionTreeDefDescriptor descr = new DecisionTreeDefDescriptor(grid, defTree);
            grid.SelectedObject = descr;
            descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is DecisionTreeNodeDef defTreeNode)
        {
            DecisionTreeDef tree = GetCurrentDecisionTree(aNode);
            // Tree nodes and branches have their Accessibility and Visibility overwritten with the
            // values of the tree that GetCurrentDecisionTree finds for this node. This happens
            // each time they are selected, before the descriptor is built.
            defTreeNode.Accessibility = tree.Accessibility;
            defTreeNode.Visibility = tree.Visibility;
            DecisionTreeNodeDefDescriptor descr = new DecisionTreeNodeDefDescriptor(grid, tree, defTreeNode);
            grid.SelectedObject = descr;

            descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is DecisionTreeBranchDef defTreeBranch)
        {
            DecisionTreeDef tree = GetCurrentDecisionTree(aNode);
            defTreeBranch.Accessibility = tree.Accessibility;
            defTreeBranch.Visibility = tree.Visibility;
            DecisionTreeBranchDefDescriptor descr = new DecisionTreeBranchDefDescriptor(grid, tree, defTreeBranch);
            grid.SelectedObject = descr;

            descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is VisualizationItem)
        {
            var item = (VisualizationItem)this.SelectedNode.Tag;
            // Visualization items and condition definitions are wrapped with the item alone and no
            // context from surrounding nodes.
            var descr = new VisualizationItemDescriptor(grid, item);
            grid.SelectedObject = descr;
            descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is AlfaConditionDef)
        {
            var item = (AlfaConditionDef)this.SelectedNode.Tag;
            var descr = new AlfaConditionDescriptor(grid, item);
            grid.SelectedObject = descr;
            descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is SecondaryViewDef)
        {
            var item = (SecondaryViewDef)this.SelectedNode.Tag;
            // A secondary view prefers an enclosing object view and only looks for an enclosing
            // wizard when there is none. If neither is found, no descriptor is set and the grid
            // stays cleared.
            AlfaObjectViewDef? objectViewDef = GetObjectView(aNode);
            if (objectViewDef != null)
            {
                var descr = new SecondaryViewDefDescriptor(grid, item, objectViewDef, true);
                grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
            else
            {
                var wizardNode = GetWizardNode(aNode);
                if (wizardNode != null)
                {
                    AlfaWizardDef? wizardDef = wizardNode.Tag as AlfaWizardDef;
                    var descr = new SecondaryViewDefDescriptor(grid, item, wizardDef, true);
                    grid.SelectedObject = descr;
                    descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                    descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                }
            }
        }
        else if (aNode.Tag is AlfaViewEntry)
        {   // must be after specific types of view entries
            // This branch must stay after every branch whose tag type derives from
            // TorlafenViewEntry, because the chain takes the first type test that matches. If it
            // is moved up, those entries get the generic view entry editor.
            AlfaObjDescriptor descr = null;

            AlfaViewEntry entry = (AlfaViewEntry)aNode.Tag;
            AlfaViewEntry parentEntry = null;

            // A parent entry is passed on only when the parent node's tag is a view entry of type
            // Group; for any other parent, or none, parentEntry stays null.
            if (aNode.Parent != null)
            {
                var entryString = aNode.Parent.Tag as AlfaViewEntry;
                if (entryString is { Type: AlfaViewEntry.Types.Group })
                {
                    parentEntry = entryString;
                }
            }

            // In design light mode the entry takes over the object view's Accessibility each time
            // it is selected, before the descriptor is built.
            AlfaObjectViewDef? objectView = GetObjectView(aNode);
            if (objectView != null && IsDesignLightMode)
            {
                entry.Accessibility = objectView.Accessibility;
            }

            // The entry type picks the editor. Workspace and graphic view entries are resolved by
            // name through ViewManager and linked back via ViewEntry. Profile entries use the
            // profile they carry. Property, button and selector entries share the generic view
            // entry descriptor. Any other type, or a name with no matching definition, leaves
            // descr null.
            switch (entry.Type)
            {
                case AlfaViewEntry.Types.Workspace:
                    // When the named workspace exists it is bound to this entry. This is the
                    // counterpart of the clearing done when a workspace node is selected directly.
                    AlfaWorkSpaceDef wsDef = ms.ViewManager.GetWorkSpaceDef(entry.Name);
                    if (wsDef != null)
                    {
                        wsDef.ViewEntry = entry;
                        descr =
                            new AlfaWorkSpaceDescriptor(grid, wsDef, IsDesignLightMode);
                    }
                    break;
                case AlfaViewEntry.Types.GraphicView:
                    AlfaViewDef viewDef = ms.ViewManager.GetGraphicViewDef(entry.Name);
                    if (viewDef != null)
                    {
                        viewDef.ViewEntry = entry;
                        descr =
                            new AlfaViewDescriptor(grid, viewDef, true);
                    }
                    break;
                case AlfaViewEntry.Types.Profile:
                    // A profile entry carries its profile definition directly. The profile is
                    // linked back to the entry and edited with the enclosing object view.
                    ObjectProfileDef? profileDef = entry.Profile;
                    if (profileDef != null)
                    {
                        profileDef.ViewEntry = entry;
                        descr = new ObjectProfileDescriptor(grid, profileDef, objectView);
                    }
                    break;
                case AlfaViewEntry.Types.Property:
                    // The light flag is true only when IsDesignLightMode is on and the object view
                    // is version V110. For example, light mode with any other version passes
                    // false, and so does V110 outside light mode.
                    descr = new AlfaViewEntryDescriptor
                        (grid, entry, objectView, IsDesignLightMode && objectView.Version == AlfaObjectViewDef.Versions.V110, parentEntry);
                    break;
                case AlfaViewEntry.Types.Button:
                    descr = new AlfaViewEntryDescriptor
                        (grid, entry, objectView, IsDesignLightMode && objectView.Version == AlfaObjectViewDef.Versions.V110, parentEntry);
                    break;
                case AlfaViewEntry.Types.Selector:
                    descr = new AlfaViewEntryDescriptor
                        (grid, entry, objectView, IsDesignLightMode && objectView.Version == AlfaObjectViewDef.Versions.V110, parentEntry);
                    break;
            }
            // Only a built descriptor is shown and wired; otherwise the grid stays cleared from
            // the start of the method.
            if (descr != null)
            {
                grid.SelectedObject = descr;

                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }
    }
    #endregion 
}
