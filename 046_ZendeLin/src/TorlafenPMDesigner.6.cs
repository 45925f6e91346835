namespace ZendeLin;

using QuanoLix;
using TorlafenCore;
using PrideRen;

#pragma warning disable CS1587, CA1303, CS1591, IDE0011, CA2213, CA1003

/// <summary>
/// Implemented for presentation manager solutions.
/// </summary>
public partial class TorlafenPMDesigner : ExpandWeb_Old.ExpandDesignerBase_OLD
{
    #region Overriden methods

    /// <summary>
    /// Set the selected node.
    /// </summary>
    /// <param name="aNode">Node to set as selected in the explorer.</param>
    public override void SetPropertyGridObject(PrideRen.TorlafenExplNode aNode)
    {
        // This is set before the null checks, so every call flags the grid as changed, even one
        // that returns early with a null node or no grid.
        this.state.GridChanged = true;

        if (aNode == null || grid == null)
        {
            return;
        }

        // The grid is cleared before any branch runs, so a branch that builds no descriptor leaves
        // the grid empty instead of still showing the previous selection. This happens for an
        // unmatched tag type, a view entry whose target is not found, or a secondary view with
        // neither an object view nor a wizard above it.
        grid.SelectedObject = null;

        if (aNode.Tag is TorlafenAppEnvDef)
        {
            TorlafenAppEnvDef appEnvDef = (TorlafenAppEnvDef)aNode.Tag;
            TorlafenAppEnvDescriptor appEnvDescr = new TorlafenAppEnvDescriptor(grid, appEnvDef);
            grid.SelectedObject = appEnvDescr;
            // Every branch hooks both change events to OnNodeChanged, so edits made in the grid
            // mark the node as changed. A new descriptor is created and subscribed on every
            // selection.
            appEnvDescr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            appEnvDescr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenAppDef)
        {
            TorlafenAppDef appDef = (TorlafenAppDef)aNode.Tag;
            TorlafenApplicationDescriptor TorlafenApplicationDescriptor = new TorlafenApplicationDescriptor(grid, appDef);
            grid.SelectedObject = TorlafenApplicationDescriptor;
            TorlafenApplicationDescriptor.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            TorlafenApplicationDescriptor.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenClassPropSettings settings1)
        {
            // This assumes the node's grandparent holds the class settings. Any other layout makes
            // the cast throw InvalidCastException.
            TorlafenClassSettings classSettings = (TorlafenClassSettings)aNode.Parent.Parent.Tag;
            TorlafenClass classDef = ms.FindClassByName(classSettings.ClassName);
            TorlafenClassPropSettingsDescriptor TorlafenClassPropSettingsDescriptor = new TorlafenClassPropSettingsDescriptor(grid, classDef, classSettings, settings1);
            grid.SelectedObject = TorlafenClassPropSettingsDescriptor;
            TorlafenClassPropSettingsDescriptor.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            TorlafenClassPropSettingsDescriptor.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenViewDef)
        {
            TorlafenViewDef viewDef = (TorlafenViewDef)aNode.Tag;
            // Selecting a view directly clears any view entry left over from an earlier selection.
            // The view entry branch below sets this field again when the same view is reached
            // through an entry, so the descriptor can tell the two paths apart.
            viewDef.ViewEntry = null;
            TorlafenSelectorDef
                selectorDef = GetSelectorDefFromNode(aNode);
            TorlafenViewDescriptor
                torlafenViewDescr = null;
            // When a selector is found above the node, the descriptor is built in its selector
            // form. Otherwise the selector-less overload is used.
            if (selectorDef != null)
            {
                torlafenViewDescr = new TorlafenViewDescriptor(grid, viewDef, true, selectorDef, true);
            }
            else
            {
                torlafenViewDescr = new TorlafenViewDescriptor(grid, viewDef, true);
            }
            grid.SelectedObject = torlafenViewDescr;
            torlafenViewDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            torlafenViewDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenVisibilityRule)
        {
            TorlafenViewDef viewDef = (TorlafenViewDef)aNode.Parent.Tag;
            TorlafenVisibilityRule visibilityRule = (TorlafenVisibilityRule)aNode.Tag;
            ControlVisibilityRuleDescriptor ControlVisibilityRuleDescriptor = new ControlVisibilityRuleDescriptor(grid, viewDef, visibilityRule);
            grid.SelectedObject = ControlVisibilityRuleDescriptor;
            ControlVisibilityRuleDescriptor.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            ControlVisibilityRuleDescriptor.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenExplorerDef)
        {
            TorlafenExplorerDef explorerDef = (TorlafenExplorerDef)aNode.Tag;
            TorlafenExplorerDescriptor explorerDescr = new TorlafenExplorerDescriptor(grid, explorerDef);
            grid.SelectedObject = explorerDescr;
            explorerDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            explorerDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenExplNodeDef)
        {
            TorlafenExplNodeDef explNodeDef = (TorlafenExplNodeDef)aNode.Tag;
            TorlafenExplNodeDescriptor
                explNodeDescr = new TorlafenExplNodeDescriptor(grid, explNodeDef);
            grid.SelectedObject = explNodeDescr;
            explNodeDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            explNodeDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWorkSpaceDef)
        {
            TorlafenWorkSpaceDef wsDef = (TorlafenWorkSpaceDef)aNode.Tag;
            // Same rule as for views: a direct selection clears the link, and the view entry
            // branch sets it when the workspace is reached through an entry.
            wsDef.ViewEntry = null;
            TorlafenWorkSpaceDescriptor
                wsDescr = new TorlafenWorkSpaceDescriptor(grid, wsDef, IsDesignLightMode);
            grid.SelectedObject = wsDescr;
            wsDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            wsDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenClassSettings)
        {
            TorlafenClassSettings presSettDef = (TorlafenClassSettings)aNode.Tag;
            TorlafenClassSettingsDescriptor
                classSettingsDescr = new TorlafenClassSettingsDescriptor(grid, presSettDef);
            grid.SelectedObject = classSettingsDescr;
            classSettingsDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            classSettingsDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenPresentationDef)
        {
            TorlafenPresentationDef presDef = (TorlafenPresentationDef)aNode.Tag;
            presDef.SetTag();
            TorlafenPresentationDescriptor
                presDescr = null;
            TorlafenSelectorDef
                selectorDef = GetSelectorDefFromNode(aNode);

            // The boolean follows whether a selector was found: true together with the selector,
            // false without one.
            if (selectorDef != null)
            {
                presDescr = new TorlafenPresentationDescriptor(grid, presDef, true, selectorDef);
            }
            else
            {
                presDescr = new TorlafenPresentationDescriptor(grid, presDef, false);
            }

            grid.SelectedObject = presDescr;
            presDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            presDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenPresentationItemDef)
        {
            TorlafenPresentationItemDef
                presItemDef = (TorlafenPresentationItemDef)aNode.Tag;
            TorlafenPresentationItemDescriptor
                presItemDescr = null;
            TorlafenSelectorDef selectorDef = GetSelectorDefFromNode(aNode);

            if (selectorDef != null)
            {
                presItemDescr = new TorlafenPresentationItemDescriptor(grid, presItemDef, true, selectorDef);
            }
            else
            {
                presItemDescr = new TorlafenPresentationItemDescriptor(grid, presItemDef, false);
            }

            grid.SelectedObject = presItemDescr;
            presItemDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            presItemDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenButton)
        {
            TorlafenButton button = (TorlafenButton)aNode.Tag;
            IButtonContainer container = GetButtonContainerFromNode(aNode);

            TorlafenButtonDescriptor torlafenButtonDescriptor = null;
            TorlafenSelectorDef selectorDef = GetSelectorDefFromNode(aNode);

            // Both paths pass true as the fourth argument. Without a selector, the five-argument
            // overload takes false as its last value.
            if (selectorDef != null)
            {
                torlafenButtonDescriptor = new TorlafenButtonDescriptor(grid, container, button, true, selectorDef);
            }
            else
            {
                torlafenButtonDescriptor = new TorlafenButtonDescriptor(grid, container, button, true, false);
            }
            grid.SelectedObject = torlafenButtonDescriptor;
            torlafenButtonDescriptor.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            torlafenButtonDescriptor.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenStateMonitorDef)
        {
            TorlafenStateMonitorDef monitorDef = (TorlafenStateMonitorDef)aNode.Tag;
            monitorDef.SetTag();
            TorlafenStateMonitorDescriptor
                monitorDescr = new TorlafenStateMonitorDescriptor(grid, monitorDef);
            grid.SelectedObject = monitorDescr;
            monitorDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            monitorDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenStateMonitorItemDef)
        {
            TorlafenStateMonitorItemDef
                monitorItemDef = (TorlafenStateMonitorItemDef)aNode.Tag;
            // The item's parent must be the monitor definition, and SetTag is called on the parent
            // before the item descriptor is built.
            TorlafenStateMonitorDef
                monitorDef = (TorlafenStateMonitorDef)aNode.Parent.Tag;
            monitorDef.SetTag();

            TorlafenStateMonitorItemDescriptor
                monitorItemDescr = new TorlafenStateMonitorItemDescriptor(grid, monitorItemDef, monitorDef);
            grid.SelectedObject = monitorItemDescr;
            monitorItemDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            monitorItemDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenSolutionManagerDef)
        {
            TorlafenSolutionManagerDef
                projectManagerDef = (TorlafenSolutionManagerDef)aNode.Tag;
            TorlafenSolutionManagerDescriptor
                projectManagerDescr = new TorlafenSolutionManagerDescriptor(grid, projectManagerDef);
            grid.SelectedObject = projectManagerDescr;
            projectManagerDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            projectManagerDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenGuiScheme)
        {
            TorlafenGuiScheme
                guiSchemeDef = (TorlafenGuiScheme)aNode.Tag;
            TorlafenGuiSchemeDescriptor
                guiSchemeDescr = new TorlafenGuiSchemeDescriptor(grid, guiSchemeDef);
            grid.SelectedObject = guiSchemeDescr;
            guiSchemeDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            guiSchemeDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenXmlObject)
        {
            TorlafenXmlObject
                xmlObject = (TorlafenXmlObject)aNode.Tag;
            xmlObject.SetTag();
            TorlafenXmlObjectDescriptor
                xmlObjectDescr = new TorlafenXmlObjectDescriptor(grid, xmlObject);
            grid.SelectedObject = xmlObjectDescr;
            xmlObjectDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            xmlObjectDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenObjectViewDef)
        {
            TorlafenObjectViewDef
                objectViewDef = (TorlafenObjectViewDef)aNode.Tag;
            objectViewDef.SetTag();
            TorlafenObjectViewDefDescriptor
                objectViewDefDescr = new TorlafenObjectViewDefDescriptor(grid, objectViewDef);
            grid.SelectedObject = objectViewDefDescr;
            objectViewDefDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            objectViewDefDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is ProfileGroupDef)
        {
            ProfileGroupDef
                profileGroup = (ProfileGroupDef)aNode.Tag;
            TorlafenObjectViewDef objectViewDef = GetObjectView(aNode);
            ProfileGroupDescriptor
                profileGroupDescr = new ProfileGroupDescriptor(grid, profileGroup, objectViewDef);
            grid.SelectedObject = profileGroupDescr;
            profileGroupDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            profileGroupDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is ProfilePropertyDef)
        {
            TorlafenObjectViewDef objectViewDef = GetObjectView(aNode);
            // This assumes a profile property always has an object view above it. A null result
            // makes the ClassName read throw.
            string className = objectViewDef.ClassName;
            ProfilePropertyDef
                profileProperty = (ProfilePropertyDef)aNode.Tag;
            ProfilePropertyDescriptor
                profilePropertyDescr = new ProfilePropertyDescriptor(grid, profileProperty, className, objectViewDef);
            grid.SelectedObject = profilePropertyDescr;
            profilePropertyDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            profilePropertyDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenObjectCockpitDef)
        {
            TorlafenObjectCockpitDef
                cockpitDef = (TorlafenObjectCockpitDef)aNode.Tag;
            TorlafenObjectViewDef objectViewDef = GetObjectView(aNode);
            TorlafenObjectCockpitDefDescriptor
                cockpitDefDescr = new TorlafenObjectCockpitDefDescriptor(grid, objectViewDef, cockpitDef);
            grid.SelectedObject = cockpitDefDescr;
            cockpitDefDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            cockpitDefDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenObjectCockpitViewEntry)
        {
            // A cockpit view entry's immediate parent must hold the cockpit definition, otherwise
            // the cast throws.
            TorlafenObjectCockpitDef
                cockpitDef = (TorlafenObjectCockpitDef)aNode.Parent.Tag;
            TorlafenObjectViewDef objectViewDef = GetObjectView(aNode);
            TorlafenObjectCockpitViewEntry
                cockpitViewEntry = (TorlafenObjectCockpitViewEntry)aNode.Tag;
            TorlafenObjectCockpitViewEntryDescriptor
                cockpitViewEntryDescr = new TorlafenObjectCockpitViewEntryDescriptor(grid, objectViewDef, cockpitDef, cockpitViewEntry);
            grid.SelectedObject = cockpitViewEntryDescr;
            cockpitViewEntryDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            cockpitViewEntryDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenTextTemplate)
        {
            TorlafenTextTemplate
                templateDef = (TorlafenTextTemplate)aNode.Tag;
            templateDef.SetTag();
            TorlafenTextTemplateDescriptor
                templateDefDescr = new TorlafenTextTemplateDescriptor(grid, templateDef);
            grid.SelectedObject = templateDefDescr;
            templateDefDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            templateDefDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenLocaleTextTemplate)
        {
            TorlafenLocaleTextTemplate
                localeTemplateDef = (TorlafenLocaleTextTemplate)aNode.Tag;
            // The as cast gives a null template when the parent holds a different tag type, and
            // that null is passed to the descriptor.
            TorlafenTextTemplate
                templateDef = aNode.Parent.Tag as TorlafenTextTemplate;
            TorlafenLocaleTextTemplateDescriptor
                localeTemplateDefDescr = new TorlafenLocaleTextTemplateDescriptor(grid, localeTemplateDef, templateDef);
            grid.SelectedObject = localeTemplateDefDescr;
            localeTemplateDefDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            localeTemplateDefDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenTextTemplateQuery)
        {
            TorlafenTextTemplateQuery
                queryDef = (TorlafenTextTemplateQuery)aNode.Tag;
            TorlafenTextTemplateQueryDescriptor
                queryDefDescr = new TorlafenTextTemplateQueryDescriptor(grid, queryDef);
            grid.SelectedObject = queryDefDescr;
            // Only member changes are hooked for template queries, so method change events from
            // this descriptor do not reach OnNodeChanged.
            queryDefDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardDef)
        {
            TorlafenWizardDef
                wizardDef = (TorlafenWizardDef)aNode.Tag;
            TorlafenWizardDefDescriptor
                wizardDefDescr = new TorlafenWizardDefDescriptor(grid, wizardDef);
            grid.SelectedObject = wizardDefDescr;
            wizardDefDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            wizardDefDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardStep)
        {
            TorlafenWizardStep
                wizardStep = (TorlafenWizardStep)aNode.Tag;
            // The wizard definition is found by walking up the tree rather than at a fixed depth,
            // so steps can be nested at any level under the wizard.
            TorlafenWizardDef wizardDef
                = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
            TorlafenWizardStepDescriptor
                wizardStepDescr = new TorlafenWizardStepDescriptor(grid, wizardStep, wizardDef);
            grid.SelectedObject = wizardStepDescr;
            wizardStepDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            wizardStepDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardCheck)
        {
            TorlafenWizardCheck
                wizardCheck = (TorlafenWizardCheck)aNode.Tag;
            // The step is taken from the grandparent node. Checks, conditions and actions sit one
            // level below an array node that hangs under the step.
            TorlafenWizardStep
                wizardStep = (TorlafenWizardStep)aNode.Parent.Parent.Tag;
            TorlafenWizardDef wizardDef
                = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
            TorlafenViewDef viewDef = null;
            // For steps that are not edit steps, viewDef stays null, and the check descriptor is
            // built without a view.
            if (wizardStep.StepType == TorlafenWizardStepType.Edit)
            {
                viewDef = ms.ViewManager.GetEditViewDef(wizardStep.View);
                if (viewDef != null)
                {
                    // When the step also names a custom editor that resolves, the two view
                    // definitions are merged and the merged result is passed on. If the custom
                    // editor does not resolve, the plain edit view is used.
                    if (wizardStep.CustomEditor != null)
                    {
                        TorlafenViewDef cView = ms.ViewManager.GetCustomEditorDef(wizardStep.CustomEditor);
                        if (cView != null)
                        {
                            viewDef = ms.ViewManager.MergeViewDefs(viewDef, cView);
                        }
                    }
                }
                else
                {
                    ms.ViewManager.GetGraphicViewDef(wizardStep.View);
                }
            }
            TorlafenWizardCheckDescriptor
                wizardCheckDescr = new TorlafenWizardCheckDescriptor(grid, wizardCheck, wizardDef, viewDef);
            grid.SelectedObject = wizardCheckDescr;
            wizardCheckDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            wizardCheckDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardCondition)
        {
            TorlafenWizardCondition
                wizardCondition = (TorlafenWizardCondition)aNode.Tag;
            TorlafenWizardStep
                wizardStep = (TorlafenWizardStep)aNode.Parent.Parent.Tag;
            TorlafenWizardDef wizardDef
                = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
            TorlafenWizardConditionDescriptor
                conditionDescr = new TorlafenWizardConditionDescriptor(grid, wizardCondition, wizardDef);
            grid.SelectedObject = conditionDescr;
            conditionDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            conditionDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardAction)
        {
            TorlafenWizardAction
                wizardAction = (TorlafenWizardAction)aNode.Tag;
            TorlafenWizardStep
                wizardStep = (TorlafenWizardStep)aNode.Parent.Parent.Tag;
            TorlafenWizardDef wizardDef
                = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
            TorlafenWizardActionDescriptor
                actionDescr = new TorlafenWizardActionDescriptor(grid, wizardAction, wizardDef);
            grid.SelectedObject = actionDescr;
            actionDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            actionDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardActionArray)
        {
            // Action, condition and check arrays hang directly under their step, so the step is
            // the immediate parent.
            TorlafenWizardStep
                wizardStep = (TorlafenWizardStep)aNode.Parent.Tag;
            TorlafenObjDescriptor
                actionDescr = null;
            // Only PreActions and PostActions are tested. Every other event type gets the cancel
            // actions descriptor.
            if (((TorlafenWizardActionArray)aNode.Tag).EventType
 == WizardActionEventType.PreActions)
            {
                actionDescr = new TorlafenWizardStepPreActionsDescriptor(grid, wizardStep);
            }
            else if (((TorlafenWizardActionArray)aNode.Tag).EventType
 == WizardActionEventType.PostActions)
            {
                actionDescr = new TorlafenWizardStepPostActionsDescriptor(grid, wizardStep);
            }
            else
            {
                actionDescr = new TorlafenWizardStepCancelActionsDescriptor(grid, wizardStep);
            }
            grid.SelectedObject = actionDescr;
            actionDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            actionDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardConditionArray)
        {
            TorlafenWizardStep
                wizardStep = (TorlafenWizardStep)aNode.Parent.Tag;
            TorlafenWizardDef
                wizardDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
            TorlafenObjDescriptor
                conditionDescr = new TorlafenWizardStepPreConditionsDescriptor(grid, wizardStep, wizardDef);
            grid.SelectedObject = conditionDescr;
            conditionDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            conditionDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenWizardCheckArray)
        {
            TorlafenWizardStep
                wizardStep = (TorlafenWizardStep)aNode.Parent.Tag;
            TorlafenWizardDef
                wizardDef = (TorlafenWizardDef)GetWizardNode(aNode).Tag;
            TorlafenObjDescriptor
                checkDescr = new TorlafenWizardStepPostConditionsDescriptor(grid, wizardStep, wizardDef);
            grid.SelectedObject = checkDescr;
            checkDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            checkDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenViewScheme)
        {
            TorlafenViewScheme
                viewScheme = (TorlafenViewScheme)aNode.Tag;
            TorlafenViewSchemeDescriptor
                viewSchemeDescr = new TorlafenViewSchemeDescriptor(grid, viewScheme);
            grid.SelectedObject = viewSchemeDescr;
            viewSchemeDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            viewSchemeDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenSelectorDef)
        {
            TorlafenSelectorDef
                selectorDef = (TorlafenSelectorDef)aNode.Tag;
            TorlafenSelectorDefDescriptor
                selectorDefDescr = new TorlafenSelectorDefDescriptor(grid, selectorDef);
            grid.SelectedObject = selectorDefDescr;
            selectorDefDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            selectorDefDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenSelectorClassEntry)
        {
            TorlafenSelectorDef
                selectorDef = (TorlafenSelectorDef)aNode.Parent.Tag;

            TorlafenSelectorClassEntry
                classEntry = (TorlafenSelectorClassEntry)aNode.Tag;
            TorlafenSelectorClassEntryDescriptor
                entryDescr = new TorlafenSelectorClassEntryDescriptor(grid, selectorDef, classEntry);
            grid.SelectedObject = entryDescr;
            entryDescr.OnMemberChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
            entryDescr.OnMethodChangeEvent +=
                new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is DecisionTreeDef defTree)
        {
            DecisionTreeDefDescriptor descr = new DecisionTreeDefDescriptor(grid, defTree);
            grid.SelectedObject = descr;
            descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is DecisionTreeNodeDef defTreeNode)
        {
            DecisionTreeDef tree = GetCurrentDecisionTree(aNode);
            // The node takes its accessibility and visibility from the enclosing tree on every
            // selection, so any values set on the node itself are overwritten here.
            defTreeNode.Accessibility = tree.Accessibility;
            defTreeNode.Visibility = tree.Visibility;
            DecisionTreeNodeDefDescriptor descr = new DecisionTreeNodeDefDescriptor(grid, tree, defTreeNode);
            grid.SelectedObject = descr;

            descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is DecisionTreeBranchDef defTreeBranch)
        {
            DecisionTreeDef tree = GetCurrentDecisionTree(aNode);
            // Branches follow the same rule as tree nodes: they take the tree's accessibility and
            // visibility each time they are selected.
            defTreeBranch.Accessibility = tree.Accessibility;
            defTreeBranch.Visibility = tree.Visibility;
            DecisionTreeBranchDefDescriptor descr = new DecisionTreeBranchDefDescriptor(grid, tree, defTreeBranch);
            grid.SelectedObject = descr;

            descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is VisualizationItem)
        {
            var item = (VisualizationItem)this.SelectedNode.Tag;
            var descr = new VisualizationItemDescriptor(grid, item);
            grid.SelectedObject = descr;
            descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is TorlafenConditionDef)
        {
            var item = (TorlafenConditionDef)this.SelectedNode.Tag;
            var descr = new TorlafenConditionDescriptor(grid, item);
            grid.SelectedObject = descr;
            descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
        }
        else if (aNode.Tag is SecondaryViewDef)
        {
            var item = (SecondaryViewDef)this.SelectedNode.Tag;
            TorlafenObjectViewDef? objectViewDef = GetObjectView(aNode);
            if (objectViewDef != null)
            {
                var descr = new SecondaryViewDefDescriptor(grid, item, objectViewDef, true);
                grid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            }
            else
            {
                // A secondary view with no object view above it falls back to the enclosing
                // wizard. If neither is found, nothing is shown.
                var wizardNode = GetWizardNode(aNode);
                if (wizardNode != null)
                {
                    // The as cast gives null when the wizard node's tag is not a wizard
                    // definition, and that null is passed to the descriptor.
                    TorlafenWizardDef? wizardDef = wizardNode.Tag as TorlafenWizardDef;
                    var descr = new SecondaryViewDefDescriptor(grid, item, wizardDef, true);
                    grid.SelectedObject = descr;
                    descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
                    descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
                }
            }
        }
        else if (aNode.Tag is TorlafenViewEntry)
        {   // must be after specific types of view entries
            // This branch must stay after every branch whose tag type derives from
            // TorlafenViewEntry, because the chain takes the first type test that matches. If it
            // is moved up, those entries get the generic view entry editor.
            TorlafenObjDescriptor descr = null;

            TorlafenViewEntry entry = (TorlafenViewEntry)aNode.Tag;
            TorlafenViewEntry parentEntry = null;

            if (aNode.Parent != null)
            {
                var entryString = aNode.Parent.Tag as TorlafenViewEntry;
                // Only a parent entry of type Division is passed on as the parent. Entries under
                // any other kind of node get a null parent.
                if (entryString is { Type: TorlafenViewEntry.Types.Division })
                {
                    parentEntry = entryString;
                }
            }

            TorlafenObjectViewDef? objectView = GetObjectView(aNode);
            // Accessibility is copied from the object view only in light design mode. It
            // overwrites the entry's own value each time the entry is selected.
            if (objectView != null && IsDesignLightMode)
            {
                entry.Accessibility = objectView.Accessibility;
            }

            // Entry types not listed here leave the descriptor null, so the grid stays empty and
            // no change handler is attached.
            switch (entry.Type)
            {
                case TorlafenViewEntry.Types.WorkSpace:
                    TorlafenWorkSpaceDef wsDef = ms.ViewManager.GetWorkSpaceDef(entry.Name);
                    if (wsDef != null)
                    {
                        // The workspace definition found by name is linked to the selected entry,
                        // reversing the clearing done when the workspace is selected directly.
                        wsDef.ViewEntry = entry;
                        descr =
                            new TorlafenWorkSpaceDescriptor(grid, wsDef, IsDesignLightMode);
                    }
                    break;
                case TorlafenViewEntry.Types.View:
                    TorlafenViewDef viewDef = ms.ViewManager.GetGraphicViewDef(entry.Name);
                    if (viewDef != null)
                    {
                        // The view is linked to the entry before the descriptor is built, so the
                        // descriptor is created for the entry context.
                        viewDef.ViewEntry = entry;
                        descr =
                            new TorlafenViewDescriptor(grid, viewDef, true);
                    }
                    break;
                case TorlafenViewEntry.Types.ObjectProfile:
                    ObjectProfileDef? profileDef = entry.Profile;
                    if (profileDef != null)
                    {
                        // The profile is linked to the entry, in the same way as workspaces and
                        // views.
                        profileDef.ViewEntry = entry;
                        descr = new ObjectProfileDescriptor(grid, profileDef, objectView);
                    }
                    break;
                case TorlafenViewEntry.Types.Property:
                    // The flag is true only in light design mode for an object view of version
                    // v2015_01. Version is read only when light mode is on, because the && stops
                    // evaluation early.
                    descr = new TorlafenViewEntryDescriptor
                        (grid, entry, objectView, IsDesignLightMode && objectView.Version == TorlafenObjectViewDef.Versions.v2015_01, parentEntry);
                    break;
                case TorlafenViewEntry.Types.Button:
                    descr = new TorlafenViewEntryDescriptor
                        (grid, entry, objectView, IsDesignLightMode && objectView.Version == TorlafenObjectViewDef.Versions.v2015_01, parentEntry);
                    break;
                case TorlafenViewEntry.Types.Selector:
                    descr = new TorlafenViewEntryDescriptor
                        (grid, entry, objectView, IsDesignLightMode && objectView.Version == TorlafenObjectViewDef.Versions.v2015_01, parentEntry);
                    break;
            }
            if (descr != null)
            {
                grid.SelectedObject = descr;

                descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new TorlafenObjDescrEventHandler(OnNodeChanged);
            }
        }
    }
    #endregion 
}
