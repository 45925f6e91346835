namespace ZendeLin.Expand
{
	using System;
	using System.ComponentModel;
	using System.Linq;

	using TorlafenCore;
	using TorlafenCore.DataWorkbench;
	using TorlafenCore.Logging;
	using PrideRen.Expand;
	using QuanoLix;
	using PrideRen;

	public partial class PresentationModelDesigner : ExpandDesigner, IPresentationModelDesigner
	{
		/// <summary>
		/// Outside light design mode the state may always change. In light mode a selected
		/// TorlafenExecObjectDef must be non-private and match the licensed design workspaces; a
		/// node with any other tag is allowed.
		/// </summary>
		internal bool CanChangeState()
		{
			bool result = true;

			if (base.IsDesignLightMode == true)
			{
				TorlafenExecObjectDef tag = base.SelectedNode.Tag as TorlafenExecObjectDef;
				if (tag != null)
				{
					result = !tag.IsPrivate && ms.LicenseManager.IsMatchWorkspaces_Design(tag);
				}
			}

			return result;
		}

		/// <summary>
		/// Cut is refused for untagged or string-tagged nodes and the default GUI scheme. Outside
		/// design mode it is also refused for application environments, workspaces and view entries
		/// that stand for a workspace.
		/// </summary>
		public bool CanCreateCutEntry(TorlafenExplNode aNode)
		{
			bool result = false;
			if (aNode.Tag != null && !(aNode.Tag is string) && IsDefaultGuiScheme(aNode) == false)
			{
				if (base.IsDesignMode ||
					!(aNode.Tag is TorlafenAppEnvDef) && !(aNode.Tag is TorlafenWorkSpaceDef) && (IsViewEntryWorkspace(aNode) == false))
				{
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Same rules as cut except that the default GUI scheme may be copied, because copying
		/// leaves it in place.
		/// </summary>
		public bool CanCreateCopyEntry(TorlafenExplNode aNode)
		{
			bool result = false;

			if (aNode.Tag != null && !(aNode.Tag is string))
			{
				if (base.IsDesignMode ||
					!(aNode.Tag is TorlafenAppEnvDef) && !(aNode.Tag is TorlafenWorkSpaceDef) && (IsViewEntryWorkspace(aNode) == false))
				{
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Report view entries can never be deleted, not even in design mode. Outside design mode
		/// application environments are protected too; workspaces, unlike for cut, may be deleted.
		/// </summary>
		public bool CanCreateDeleteEntry(TorlafenExplNode aNode)
		{
			bool result = false;
			if (IsViewEntryReport(aNode) == true)
			{
				return false;
			}

			if (aNode.Tag != null && !(aNode.Tag is string) && IsDefaultGuiScheme(aNode) == false)
			{
				if (base.IsDesignMode ||
					!(aNode.Tag is TorlafenAppEnvDef))
				{
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// Paste is allowed everywhere except onto class settings nodes in light design mode.
		/// </summary>
		public bool CanCreatePasteEntry(TorlafenExplNode aNode)
		{
			bool result = true;

			if (base.IsDesignLightMode == true)
			{
				if ((aNode.Tag is TorlafenClassSettings) == true)
				{
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// The selected node's tag class determines the confirmation message.
		/// </summary>
		public override string GetCommandPrompt(string aCmd)
		{
			// An empty string is returned when nothing is selected or the node has no tag.
			if (base.SelectedNode == null || base.SelectedNode.Tag == null)
			{
				return ("");
			}

			// Cut gets the same prompt as delete because CmCut deletes the entry after copying it.
			if (aCmd == "CmDelete" || aCmd == "CmCut")
			{
				TorlafenExplNode currentNode = base.SelectedNode;
				var parentNodeEx = base.SelectedNode.Parent as TorlafenExplNode;
				var viewManager = ms.ViewManager;

				string propertyMsg = "";
				TorlafenDataSet viewData = null;

				// Only tags that implement IDefAttributes get a usage check; a non-empty result
				// gives the stronger "still referenced" warning, and an empty or null result the
				// softer "might be referenced" one.
				if (currentNode.Tag is IDefAttributes)
				{
					viewData = new TorlafenMMAnalyzer(ms).GetObjectUsage(currentNode.Tag as IDefAttributes);
				
					if (viewData != null && viewData.Count > 0)
					{
						propertyMsg = Tr.Translate("This object is still referenced in other configuration objects. Deleting it might result in an inconsistent configuration. Do you want to proceed?");
					}
					else
					{
						propertyMsg = Tr.Translate("This object might be referenced in other configuration objects. Do you want to proceed?");
					}
				}

				string msg = "";
				if (currentNode.Tag is TorlafenAppDef)
				{
					TorlafenAppDef tag = (TorlafenAppDef) currentNode.Tag;
					msg = string.Format(Tr.Translate("Would you like to delete the application {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenExplorerDef)
				{
					TorlafenExplorerDef tag = (TorlafenExplorerDef) currentNode.Tag;
					msg = string.Format(Tr.Translate("Would you like to delete the explorer {0}?"), tag.Name);

					TorlafenStrArray viewRefs = viewManager.GetExplorerReferences(tag.Name);

					// The reference list is appended only when more than one reference is
					// returned; a single reference produces the plain prompt.
					if (viewRefs.Count > 1)
					{
						msg += "\r\n" + Tr.Translate("This explorer is used in the following") + ":";

						for (int i = 0; i <= viewRefs.Count - 1; i++)
						{
							msg += "\r\n" + viewRefs[i];
						}
					}
				}
				else if (currentNode.Tag is TorlafenExplNodeDef)
				{
					TorlafenExplNodeDef tag = (TorlafenExplNodeDef) currentNode.Tag;
					// This cast requires the parent node to exist and hold a TorlafenExplorerDef;
					// otherwise it throws.
					TorlafenExplorerDef explorerDef = (TorlafenExplorerDef) parentNodeEx.Tag;

					msg = string.Format(Tr.Translate("Would you like to delete the explorer node {0}?"), tag.ClassName);
				}
				else if (currentNode.Tag is TorlafenObjectCockpitViewEntry)
				{
					TorlafenObjectCockpitViewEntry tag = (TorlafenObjectCockpitViewEntry) currentNode.Tag;

					msg = string.Format(Tr.Translate("Are you sure that you want to remove the view {0} from the cockpit?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenWorkSpaceDef || IsViewEntryWorkspace(currentNode) == true)
				{
					var dsc = GetWorkspace(currentNode);
					msg = string.Format(Tr.Translate("Would you like to irrevocably delete the workspace {0}?"), dsc.Name);

					// Same rule as for explorers: the list is shown only for more than one
					// workspace reference.
					TorlafenStrArray viewRefs = viewManager.GetWorkSpaceReferences(dsc.Name);

					if (viewRefs.Count > 1)
					{
						msg += "\r\n" + Tr.Translate("This workspace is used in the presentation model:");

						for (int i = 0; i <= viewRefs.Count - 1; i++)
						{
							msg += "\r\n" + viewRefs[i];
						}
					}
				}
				else if (currentNode.Tag is TorlafenViewDef || IsViewEntryGraphicView(currentNode) == true)
				{
					var viewDef = GetGraphicView(currentNode);
					msg = string.Format(Tr.Translate("Are you sure that you want to remove the view {0}?"), viewDef.Name);
				}
				else if (currentNode.Tag is TorlafenClassSettings)
				{
					TorlafenClassSettings tag = (TorlafenClassSettings) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the default setting for the class {0}?"), currentNode.Text);
				} 
				else if (currentNode.Tag is TorlafenClassPropSettings)
				{
					msg = String.Format(Tr.Translate("Would you like to delete the class property settings '{0}'?"), base.SelectedNode.Text);
				}
				else if (currentNode.Tag is TorlafenViewScheme)
				{
					TorlafenViewScheme tag = (TorlafenViewScheme) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to irrevocably delete the view scheme {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenPresentationDef)
				{
					TorlafenPresentationDef tag = (TorlafenPresentationDef) currentNode.Tag;
					var viewNode = GetViewNode(currentNode);

					// When a view node is found the object is deleted outright, so the prompt says
					// "irrevocably"; otherwise the references from other views are listed.
					if (viewNode != null)
					{
						msg = String.Format(Tr.Translate("Would you like to irrevocably delete the presentation object {0}?"), tag.Name);
					}
					else
					{
						msg = String.Format(Tr.Translate("Would you like to delete the presentation object {0}?"), tag.Name);

						TorlafenStrArray viewRefs = viewManager.GetPresentationReferences(tag.Name);

						// Same rule: the referencing views are listed only when more than one is
						// returned.
						if (viewRefs.Count > 1)
						{
							msg += "\r\n" + Tr.Translate("This presentation object is used in the following views:");

							for (int i = 0; i <= viewRefs.Count - 1; i++)
							{
								msg += "\r\n" + viewRefs[i];
							}
						}
					}
				}
				else if (currentNode.Tag is TorlafenButton)
				{
					TorlafenButton dsc = (TorlafenButton) currentNode.Tag;
					msg = string.Format(Tr.Translate("Would you like to delete the button {0}?"), dsc.Name);
				}
				else if (currentNode.Tag is TorlafenPresentationItemDef)
				{
					TorlafenPresentationItemDef tag = (TorlafenPresentationItemDef) currentNode.Tag;

					msg = string.Format(Tr.Translate("Would you like to delete the item {0}?"), tag.ClassName);
				}
				else if (currentNode.Tag is TorlafenStateMonitorDef)
				{
					TorlafenStateMonitorDef tag = (TorlafenStateMonitorDef) currentNode.Tag;

					string additionalMessage = "";

					for (int i = 0; i <= viewManager.Monitors.Count - 1 ; i++)
					{
						var monitor = viewManager.Monitors[i];
						// The monitor being deleted is skipped, so only items of other monitors
						// whose ContextMonitor equals this monitor's name block the deletion.
						if (monitor != tag)
						{
							for (int e = 0; e <= monitor.Items.Count - 1; e++)
							{
								var monitorItem = monitor.Items[e];
								if (monitorItem.ContextMonitor == tag.Name)
								{
									additionalMessage += monitor.Name + " : " + monitorItem.Name + "\r\n";
								}
							}
						}
					}

					if (additionalMessage != "")
					{
						msg = string.Format(Tr.Translate("Cannot delete monitor '{0}'"), tag.Name);
						msg += "\r\n" + Tr.Translate("Used by another monitor:");
						msg += additionalMessage;

						// The monitor prompt throws instead of returning a message when other
						// monitors depend on it, so callers of GetCommandPrompt must be ready for
						// TorlafenSolutionException before any delete or cut starts.
						throw new TorlafenSolutionException(msg);
					}

					msg = String.Format(Tr.Translate("Would you like to delete the monitor {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenStateMonitorItemDef)
				{
					TorlafenStateMonitorItemDef tag = (TorlafenStateMonitorItemDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the monitor item {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenXmlObject)
				{
					TorlafenXmlObject tag = (TorlafenXmlObject) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the XML object {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenObjectViewDef)
				{
					TorlafenObjectViewDef tag = (TorlafenObjectViewDef) currentNode.Tag;
					msg = String.Format(Tr.Translate("Would you like to delete the object view {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenTextTemplate)
				{
					TorlafenTextTemplate tag = (TorlafenTextTemplate) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the text template {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenLocaleTextTemplate)
				{
					TorlafenLocaleTextTemplate tag = (TorlafenLocaleTextTemplate)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the locale text template {0}?"), tag.DisplayName);
				}
				else if (currentNode.Tag is TorlafenTextTemplateQuery)
				{
					TorlafenTextTemplateQuery tag = (TorlafenTextTemplateQuery) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the text query {0}?"), tag.Name);
				}
				else if (currentNode.Tag is DataWorkbenchDef)
				{
					DataWorkbenchDef tag = (DataWorkbenchDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the data workbench {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenWizardDef)
				{
					TorlafenWizardDef tag = (TorlafenWizardDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenWizardStep)
				{
					TorlafenWizardStep tag = (TorlafenWizardStep)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard step {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenWizardCheck)
				{
					TorlafenWizardCheck tag = (TorlafenWizardCheck)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard check entry {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenWizardCondition)
				{
					TorlafenWizardCondition tag = (TorlafenWizardCondition)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard condition entry {0}?"), tag.Name);
				}
				// This starts a new if chain, not an else-if, so its else branches run again after
				// any earlier match; an earlier message survives only when none of the wizard
				// action, solution manager, cockpit, profile, selector, decision tree,
				// visualization, GUI scheme, condition or secondary view types match.
				if (currentNode.Tag is TorlafenWizardAction)
				{
					TorlafenWizardAction tag = (TorlafenWizardAction)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard action {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenSolutionManagerDef)
				{
					TorlafenSolutionManagerDef tag = (TorlafenSolutionManagerDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the solution manager {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenObjectCockpitDef)
				{
					TorlafenObjectCockpitDef tag = (TorlafenObjectCockpitDef) currentNode.Tag;
					msg = String.Format(Tr.Translate("Would you like to delete object view {0}?"), tag.Name);
				}
				else if (currentNode.Tag is ProfileGroupDef)
				{
					ProfileGroupDef tag = (ProfileGroupDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the attribute group {0} from the object profile?"), tag.Name);
				}
				else if (currentNode.Tag is ProfilePropertyDef)
				{
					ProfilePropertyDef tag = (ProfilePropertyDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the attribute {0} from the object profile?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenSelectorDef)
				{
					TorlafenSelectorDef tag = (TorlafenSelectorDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the custom selector {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenSelectorClassEntry)
				{
					TorlafenSelectorClassEntry tag = (TorlafenSelectorClassEntry) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the class entry {0}?"), tag.ClassName);
				}
				else if (currentNode.Tag is DecisionTreeDef)
				{
					DecisionTreeDef tag = (DecisionTreeDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the decision tree {0}?"), tag.Name);
				}
				else if (currentNode.Tag is DecisionTreeNodeDef)
				{
					DecisionTreeNodeDef tag = (DecisionTreeNodeDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the decision tree node {0}?"), tag.ToString());
				}
				else if (currentNode.Tag is DecisionTreeBranchDef)
				{
					DecisionTreeBranchDef tag = (DecisionTreeBranchDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the decision tree branch {0}?"), tag.ToString());
				}
				else if (currentNode.Tag is VisualizationItem)
				{
					VisualizationItem tag = (VisualizationItem)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the visualization item {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenGuiScheme)
				{
					TorlafenGuiScheme tag = (TorlafenGuiScheme)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the GUI scheme {0}?"), tag.Name);
				}
				else if (currentNode.Tag is TorlafenConditionDef)
                {
					TorlafenConditionDef tag = (TorlafenConditionDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the condition {0}?"), tag.Name);
				}
				else if (currentNode.Tag is SecondaryViewDef)
                {
					SecondaryViewDef tag = (SecondaryViewDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the secondary view {0}?"), tag.Name);
				}

				// Usage analysis wins over the type-specific prompt: for any IDefAttributes tag,
				// the reference warning is returned even when a specific message was built, and
				// the type message is shown only for tags without IDefAttributes.
				if (string.IsNullOrWhiteSpace(propertyMsg) == false)
                {
					return propertyMsg;
				}

				return msg;
			}

			if (aCmd == "CmResetGuiScheme")
			{
				return Tr.Translate("Would you like to reset the style to the default values?");
			}

			if (aCmd == "CmReadFromFile")
			{
				return Tr.Translate("The current meta-model will be replaced with the new meta-model in the AMM file. Would you like to proceed?");
			}

            if(aCmd == "CmSetFromXmlTemplate")
            {
				return Tr.Translate("Do you really want to replace your configuration with the default configuration?");
            }

			if (aCmd == "CmResetWizardConfiguration")
            {
				return Tr.Translate("Would you like to reset wizard configuration?");
            }
			// Commands without a prompt return an empty string.
			return ("");
		}

		public void CmCut(PresentationEvent ev)
		{
			// Earlier state is cleared before the null check, so even a cut with no selection
			// discards it.
			state.Clear();
			
			TorlafenExplNode currentNode = base.SelectedNode;

			if (currentNode == null || currentNode.Tag == null)
			{
				return;
			}

			// Order matters: the entry is copied before it is deleted, so it can still be pasted
			// after it is removed from the tree.
			CmCopy(ev);

			CmDelete(ev);
		}
	}
}
