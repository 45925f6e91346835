/*
 * Decides which clipboard and delete commands a presentation model designer node offers, builds
 * the confirmation prompt for a command, and performs cut. The CanCreate methods test a node's Tag
 * type against design mode, light design mode and the workspace and report view-entry checks,
 * while CanChangeState gates changes on the selected definition's privacy and licensed workspaces.
 * GetCommandPrompt reads the selected node and, for delete and cut, picks a message by Tag type.
 * It also asks the view manager for references and the meta-model analyzer for usage, and it
 * throws for a monitor that other monitors depend on. CmCut clears state and then runs copy
 * followed by delete on the same event.
 */
namespace ZendeLin.Expand
{
	using System;
	using System.ComponentModel;
	using System.Linq;

	using AlfaCore;
	using AlfaCore.DataWorkbench;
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
			// Starts as allowed; only the light-mode branch can turn it to false.
			bool result = true;

			if (base.IsDesignLightMode == true)
			{
				// SelectedNode is dereferenced without a null check, so in light mode a node must
				// be selected before this is called.
				AlfaExecObjectDef tag = base.SelectedNode.Tag as AlfaExecObjectDef;
				if (tag != null)
				{
					// Because && short-circuits, a private definition is refused without
					// consulting the license manager.
					result = !tag.IsPrivate() && ms.LicenseManager.IsMatchWorkspaces_Design(tag);
				}
			}

			return result;
		}

		public bool CanCreateCutEntry(AlfaExplNode aNode)
		{
			// Cut is refused for a null tag, a string tag or a default GUI scheme node; aNode
			// itself must not be null, since its Tag is read directly.
			bool result = false;
			if (aNode.Tag != null && !(aNode.Tag is string) && IsDefaultGuiScheme(aNode) == false)
			{
				// Reads as design mode OR (not app env AND not workspace AND not a workspace view
				// entry), because && binds tighter than ||. Example: a workspace tag outside
				// design mode gives false || (true && false && ...) = false.
				if (base.IsDesignMode ||
					!(aNode.Tag is AlfaAppEnvDef) && !(aNode.Tag is AlfaWorkSpaceDef) && (IsViewEntryWorkspace(aNode) == false))
				{
					result = true;
				}
			}

			return result;
		}

		public bool CanCreateCopyEntry(AlfaExplNode aNode)
		{
			bool result = false;

			// Same rules as CanCreateCutEntry, except that default GUI scheme nodes may be copied.
			if (aNode.Tag != null && !(aNode.Tag is string))
			{
				if (base.IsDesignMode ||
					!(aNode.Tag is AlfaAppEnvDef) && !(aNode.Tag is AlfaWorkSpaceDef) && (IsViewEntryWorkspace(aNode) == false))
				{
					result = true;
				}
			}

			return result;
		}

		public bool CanCreateDeleteEntry(AlfaExplNode aNode)
		{
			bool result = false;
			// Report view entries are refused before any tag test, even in design mode.
			if (IsViewEntryReport(aNode) == true)
			{
				return false;
			}

			if (aNode.Tag != null && !(aNode.Tag is string) && IsDefaultGuiScheme(aNode) == false)
			{
				// Unlike cut and copy, workspaces and workspace view entries can be deleted
				// outside design mode; only app env definitions are held back there.
				if (base.IsDesignMode ||
					!(aNode.Tag is AlfaAppEnvDef))
				{
					result = true;
				}
			}

			return result;
		}

		public bool CanCreatePasteEntry(AlfaExplNode aNode)
		{
			// Paste is allowed by default; the only refusal is a class settings node in light
			// design mode.
			bool result = true;

			if (base.IsDesignLightMode == true)
			{
				if ((aNode.Tag is AlfaClassSettings) == true)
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
			// Without a selected node or tag, no prompt is built for any command, including the
			// fixed-text commands further down.
			if (base.SelectedNode == null || base.SelectedNode.Tag == null)
			{
				return ("");
			}

			// Delete and cut share one confirmation text, and CmCut ends by calling CmDelete.
			if (aCmd == "CmDelete" || aCmd == "CmCut")
			{
				AlfaExplNode currentNode = base.SelectedNode;
				// Parent may be null or may not be an AlfaExplNode; only the explorer node branch
				// reads it.
				var parentNodeEx = base.SelectedNode.Parent as AlfaExplNode;
				var viewManager = ms.ViewManager;

				string propertyMsg = "";
				AlfaDataSet viewData = null;

				// Usage is looked up only for tags implementing IDefAttributes; every other tag
				// leaves propertyMsg empty.
				if (currentNode.Tag is IDefAttributes)
				{
					viewData = new AlfaMMAnalyzer(ms).GetObjectUsage(currentNode.Tag as IDefAttributes);
				
					// A null result counts like zero usages and gets the softer wording. Example:
					// three usage rows give the "still referenced" text, and none gives "might be
					// referenced".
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
				// Where a tag passes more than one type test, the first matching branch in this
				// chain supplies msg.
				if (currentNode.Tag is AlfaAppDef)
				{
					AlfaAppDef tag = (AlfaAppDef) currentNode.Tag;
					msg = string.Format(Tr.Translate("Would you like to delete the application {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaExplorerDef)
				{
					AlfaExplorerDef tag = (AlfaExplorerDef) currentNode.Tag;
					msg = string.Format(Tr.Translate("Would you like to delete the explorer {0}?"), tag.Name);

					AlfaStrArray viewRefs = viewManager.GetExplorerReferences(tag.Name);

					// References are listed only when there is more than one. With Count 3, three
					// lines follow the heading; with Count 1, the prompt stays a single line.
					if (viewRefs.Count > 1)
					{
						msg += "\r\n" + Tr.Translate("This explorer is used in the following") + ":";

						for (int i = 0; i <= viewRefs.Count - 1; i++)
						{
							msg += "\r\n" + viewRefs[i];
						}
					}
				}
				else if (currentNode.Tag is AlfaExplNodeDef)
				{
					AlfaExplNodeDef tag = (AlfaExplNodeDef) currentNode.Tag;
					// This cast requires the parent node to exist and hold a TorlafenExplorerDef;
					// otherwise it throws.
					AlfaExplorerDef explorerDef = (AlfaExplorerDef) parentNodeEx.Tag;

					msg = string.Format(Tr.Translate("Would you like to delete the explorer node {0}?"), tag.ClassName);
				}
				else if (currentNode.Tag is AlfaObjectCockpitViewEntry)
				{
					AlfaObjectCockpitViewEntry tag = (AlfaObjectCockpitViewEntry) currentNode.Tag;

					msg = string.Format(Tr.Translate("Are you sure that you want to remove the view {0} from the cockpit?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaWorkSpaceDef || IsViewEntryWorkspace(currentNode) == true)
				{
					// This branch also takes nodes whose tag is not a workspace but which
					// IsViewEntryWorkspace accepts, so the workspace comes from GetWorkspace
					// rather than from a cast.
					var dsc = GetWorkspace(currentNode);
					msg = string.Format(Tr.Translate("Would you like to irrevocably delete the workspace {0}?"), dsc.Name);

					AlfaStrArray viewRefs = viewManager.GetWorkSpaceReferences(dsc.Name);

					if (viewRefs.Count > 1)
					{
						msg += "\r\n" + Tr.Translate("This workspace is used in the presentation model:");

						for (int i = 0; i <= viewRefs.Count - 1; i++)
						{
							msg += "\r\n" + viewRefs[i];
						}
					}
				}
				else if (currentNode.Tag is AlfaViewDef || IsViewEntryGraphicView(currentNode) == true)
				{
					// As with workspaces, graphic view entries that are not AlfaViewDef tags are
					// resolved through GetGraphicView.
					var viewDef = GetGraphicView(currentNode);
					msg = string.Format(Tr.Translate("Are you sure that you want to remove the view {0}?"), viewDef.Name);
				}
				else if (currentNode.Tag is AlfaClassSettings)
				{
					AlfaClassSettings tag = (AlfaClassSettings) currentNode.Tag;

					// The class shown is the node's Text, not a property of the settings object.
					msg = String.Format(Tr.Translate("Would you like to delete the default setting for the class {0}?"), currentNode.Text);
				} 
				else if (currentNode.Tag is AlfaClassPropSettings)
				{
					msg = String.Format(Tr.Translate("Would you like to delete the class property settings '{0}'?"), base.SelectedNode.Text);
				}
				else if (currentNode.Tag is AlfaViewScheme)
				{
					AlfaViewScheme tag = (AlfaViewScheme) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to irrevocably delete the view scheme {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaPresentationDef)
				{
					AlfaPresentationDef tag = (AlfaPresentationDef) currentNode.Tag;
					// When GetViewNode finds a view node, the prompt says "irrevocably" and lists
					// no references; otherwise references from the view manager are appended in
					// the same way as for explorers.
					var viewNode = GetViewNode(currentNode);

					if (viewNode != null)
					{
						msg = String.Format(Tr.Translate("Would you like to irrevocably delete the presentation object {0}?"), tag.Name);
					}
					else
					{
						msg = String.Format(Tr.Translate("Would you like to delete the presentation object {0}?"), tag.Name);

						AlfaStrArray viewRefs = viewManager.GetPresentationReferences(tag.Name);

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
				else if (currentNode.Tag is AlfaButton)
				{
					AlfaButton dsc = (AlfaButton) currentNode.Tag;
					msg = string.Format(Tr.Translate("Would you like to delete the button {0}?"), dsc.Name);
				}
				else if (currentNode.Tag is AlfaPresentationItemDef)
				{
					AlfaPresentationItemDef tag = (AlfaPresentationItemDef) currentNode.Tag;

					msg = string.Format(Tr.Translate("Would you like to delete the item {0}?"), tag.ClassName);
				}
				else if (currentNode.Tag is AlfaStateMonitorDef)
				{
					AlfaStateMonitorDef tag = (AlfaStateMonitorDef) currentNode.Tag;

					string additionalMessage = "";

					// Scans every other monitor, skipping the one being deleted by reference
					// comparison, for items whose ContextMonitor equals this monitor's name. Each
					// hit adds "monitorName : itemName" on its own line. Example: monitors B and
					// C, each with one item pointing at A, give two lines.
					for (int i = 0; i <= viewManager.Monitors.Count - 1 ; i++)
					{
						var monitor = viewManager.Monitors[i];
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

					// An empty collection means no monitor depends on this one, and the code falls
					// through to the normal delete prompt.
					if (additionalMessage != "")
					{
						msg = string.Format(Tr.Translate("Cannot delete monitor '{0}'"), tag.Name);
						msg += "\r\n" + Tr.Translate("Used by another monitor:");
						msg += additionalMessage;

						// The monitor prompt throws instead of returning a message when other
						// monitors depend on it, so callers of GetCommandPrompt must be ready for
						// TorlafenSolutionException before any delete or cut starts.
						throw new AlfaSolutionException(msg);
					}

					msg = String.Format(Tr.Translate("Would you like to delete the monitor {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaStateMonitorItemDef)
				{
					AlfaStateMonitorItemDef tag = (AlfaStateMonitorItemDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the monitor item {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaXmlObject)
				{
					AlfaXmlObject tag = (AlfaXmlObject) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the XML object {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaObjectViewDef)
				{
					AlfaObjectViewDef tag = (AlfaObjectViewDef) currentNode.Tag;
					msg = String.Format(Tr.Translate("Would you like to delete the object view {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaTextTemplate)
				{
					AlfaTextTemplate tag = (AlfaTextTemplate) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the text template {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaLocaleTextTemplate)
				{
					AlfaLocaleTextTemplate tag = (AlfaLocaleTextTemplate)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the locale text template {0}?"), tag.DisplayName);
				}
				else if (currentNode.Tag is AlfaTextTemplateQuery)
				{
					AlfaTextTemplateQuery tag = (AlfaTextTemplateQuery) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the text query {0}?"), tag.Name);
				}
				else if (currentNode.Tag is DataWorkbenchDef)
				{
					DataWorkbenchDef tag = (DataWorkbenchDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the data workbench {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaWizardDef)
				{
					AlfaWizardDef tag = (AlfaWizardDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaWizardStep)
				{
					AlfaWizardStep tag = (AlfaWizardStep)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard step {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaWizardCheck)
				{
					AlfaWizardCheck tag = (AlfaWizardCheck)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard check entry {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaWizardCondition)
				{
					AlfaWizardCondition tag = (AlfaWizardCondition)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard condition entry {0}?"), tag.Name);
				}
				if (currentNode.Tag is AlfaWizardAction)
				{
					AlfaWizardAction tag = (AlfaWizardAction)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the wizard action {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaSolutionManagerDef)
				{
					AlfaSolutionManagerDef tag = (AlfaSolutionManagerDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the solution manager {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaObjectCockpitDef)
				{
					AlfaObjectCockpitDef tag = (AlfaObjectCockpitDef) currentNode.Tag;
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
				else if (currentNode.Tag is AlfaSelectorDef)
				{
					AlfaSelectorDef tag = (AlfaSelectorDef) currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the custom selector {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaSelectorClassEntry)
				{
					AlfaSelectorClassEntry tag = (AlfaSelectorClassEntry) currentNode.Tag;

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

					// Decision tree nodes and branches are named through ToString rather than a
					// Name property.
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
				else if (currentNode.Tag is AlfaGuiScheme)
				{
					AlfaGuiScheme tag = (AlfaGuiScheme)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the GUI scheme {0}?"), tag.Name);
				}
				else if (currentNode.Tag is AlfaConditionDef)
                {
					AlfaConditionDef tag = (AlfaConditionDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the condition {0}?"), tag.Name);
				}
				else if (currentNode.Tag is SecondaryViewDef)
                {
					SecondaryViewDef tag = (SecondaryViewDef)currentNode.Tag;

					msg = String.Format(Tr.Translate("Would you like to delete the secondary view {0}?"), tag.Name);
				}

				// A non-blank usage warning takes precedence over msg, so an IDefAttributes tag
				// never shows its type-specific text or reference list.
				if (string.IsNullOrWhiteSpace(propertyMsg) == false)
                {
					return propertyMsg;
				}

				return msg;
			}

			// The remaining commands get fixed texts that do not depend on the tag, although the
			// selection check above still applies to them.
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
			// Any other command yields an empty prompt.
			return ("");
		}

		public void CmCut(PresentationEvent ev)
		{
			// State is cleared before the selection check, so it is emptied even when nothing is
			// selected.
			state.Clear();
			
			AlfaExplNode currentNode = base.SelectedNode;

			if (currentNode == null || currentNode.Tag == null)
			{
				return;
			}

			// CmCopy runs first, so the selected node is copied before CmDelete acts on it; both
			// receive the same event.
			CmCopy(ev);

			CmDelete(ev);
		}
	}
}
