/*
 * Keeps a design tree of workflow templates in step with the workflow manager's design-time
 * templates. RescanTree builds a root node, group nodes and one node per template. Below each
 * template come an optional migration definition node and the step nodes, and each step holds
 * condition and action folders whose Tag is an enum value. Each node's Tag holds the model object
 * it shows, so the property grid, context menu, clipboard, delete and state commands all branch on
 * the Tag's type and climb Parent links to reach the owning step or template. Property-grid edits
 * come back through OnNodeChanged, which rebuilds the affected subtree and marks the template
 * changed through SetChanges. A cache of diagrams, keyed by template, is kept in step with the
 * tree so that open workflow editors can be rescanned or closed when templates change or are
 * deleted.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using AlfaCore;
using BellaTra;
using QuanoLix;
using PrideRen;
using ZendeLin;

namespace AlfaDesign
{
	/// <summary>
	/// Tree manager for workflow templates, built on the inherited members ms, tree, propGrid,
	/// designManager, errors, storedSelObj and the GROUP key used throughout for group nodes and
	/// images.
	/// </summary>
	public class WorkflowTreeManager : DesignTreeManager
	{
        /// <summary>
        /// Root node of the workflow tree, set by RescanTree and compared by reference to recognise
        /// root-level commands; it is null until the first rescan, which RemoveEmptyGroups checks
        /// for.
        /// </summary>
        private TreeNode                    wfRoot;
		/// <summary>
		/// Created lazily by GetDiagramRTE and handed to every workflow editor opened from this
		/// manager; Dispose releases its print document only if it was ever created.
		/// </summary>
		private AlfaDiagramRTE				diagramRTE;
		/// <summary>
		/// Diagram cache holding at most one diagram per template, matched through SystemTag.
		/// GetTemplateDiagram and UpdateTemplateDiagram add only after a lookup or delete,
		/// DeleteTemplateDiagram removes single entries and ClearDiagrams disposes and empties them
		/// all.
		/// </summary>
		private QuanoLix.AlfaDiagramArray	diagrams = new QuanoLix.AlfaDiagramArray();
		/// <summary>
		/// Read when a plan-state template's menu is built, to decide whether the copy command is
		/// offered.
		/// </summary>
		private bool						bEnableCreateAsCopy = true;
		/// <summary>
		/// Read when a template's menu is built; the migration entries are also hidden while the
		/// model has unsaved changes.
		/// </summary>
		private bool						bEnableMigration	= true;

		public WorkflowTreeManager(AlfaModelSource aMS, AlfaDesignExplorer aTree) : base(aMS, aTree) 
		{
		}

		/// <summary>
		/// Lets the host hide the copy command; the value is only consulted in
		/// FillObjectContextMenu.
		/// </summary>
		public bool EnableCreateAsCopy
		{
			get {return bEnableCreateAsCopy;}
			set {bEnableCreateAsCopy = value;}
		}

		/// <summary>
		/// Lets the host hide the migration commands; the value is only consulted in
		/// FillObjectContextMenu.
		/// </summary>
		public bool EnableMigration
		{
			get {return bEnableMigration;}
			set {bEnableMigration = value;}
		}

		/// <summary>
		/// Disposes the shared print document, then every cached diagram, then runs the base
		/// cleanup, so no diagram outlives the manager.
		/// </summary>
		public override void Dispose()
		{
			if (diagramRTE != null)
			{
				diagramRTE.PrintDoc.Dispose();
			}
			ClearDiagrams();
			base.Dispose ();
		}

		/// <summary>
		/// Saving is refused while an in-memory transaction is open unless the user agrees to roll
		/// it back; answering no returns without saving and leaves the transaction open.
		/// </summary>
		public override void SaveMetaModel()
		{
			if (ms.GetActiveTransaction() != null)
			{
				if (BellaTra.AlfaGui.ShowWarningYesNo("Transaction is open!\r\nRollback transaction?"))
				{
					// Reached only after the user chose rollback; the transaction is ended here so
					// that the database save below runs without it.
					ms.EndInMemoryTransaction(false, false);
				}
				else
					return;
			}
			ms.WorkflowManager.SaveIntoDatabase(true);
		}

		/// <summary>
		/// After the base bookkeeping, refreshes technical info on workflow templates: a template
		/// with an empty Reference gets its info changed as created, any other gets it changed as
		/// modified. Null and non-template arguments only get the base handling.
		/// </summary>
		public override void SetChanges(object anObj)
		{
			base.SetChanges (anObj);

			if (anObj is AlfaCore.AlfaWorkflowTemplate)
			{
				AlfaCore.AlfaWorkflowTemplate tmpl = (AlfaCore.AlfaWorkflowTemplate) anObj;
				if (tmpl.Reference.IsEmpty)
					tmpl.TechInfo.ChangeTechInfoAsCreated(false);
				else
					tmpl.TechInfo.ChangeTechInfo();

				// The Changed flag is what UpateFromRepository and CeCustomizeEnabler test later,
				// so every edit routed through here affects them.
				tmpl.Changed		= true;
			}
		}

		public override void RescanTree(object aSelObj)
		{
			try
			{
				// storedSelObj is left by the state commands; it is used once as the selection
				// target when no explicit object is passed, and cleared so a later rescan does not
				// reuse it.
				if (aSelObj == null && storedSelObj != null)
				{
					aSelObj = storedSelObj;
					storedSelObj = null;
				}

				// Messages from an earlier rescan are discarded; a failure in this rebuild is
				// recorded in the list instead of being shown.
				errors.Clear();
				Cursor	oldCursor		= Cursor;
				Cursor					= Cursors.WaitCursor;

				// BeginUpdate suspends repainting while all nodes are recreated, so EndUpdate has
				// to run on both paths; that is why the catch block calls it as well.
				BeginUpdate();
				Nodes.Clear();

				// The root's text is translated, but its Tag is a fixed string, so code elsewhere
				// recognises the root by reference to wfRoot rather than by text.
				wfRoot					= Nodes.Add(AlfaCore.Tr.Translate("Workflow Templates"));
				wfRoot.Tag				= "WorkflowTemplates";
				wfRoot.ImageKey			= GROUP;
				wfRoot.SelectedImageKey	= GROUP;

				// Create workflow nodes
				CreateWorkflowNodes(aSelObj);

				EndUpdate();
				Cursor					= oldCursor;
			}
			catch(Exception e)
			{
				EndUpdate();
				errors.Add(e.Message);
			}
			finally
			{
				// Runs after both the success and the failure path and leaves the default cursor
				// in place.
				Cursor					= Cursors.Default;
			}
		}

		/// <summary>
		/// Fills wfRoot from the design-time templates: grouped templates first, visited in the
		/// order of the group list, then ungrouped templates directly under the root. Nothing is
		/// added when the model has no WorkflowBase class.
		/// </summary>
		private void CreateWorkflowNodes(object aSelObj)
		{
			wfRoot.Nodes.Clear();

			if (ms.FindClassByName("WorkflowBase") == null)
				return;
		
			// Sorts the design-time templates reached through the ExpandManager's workflow manager
			// before the group list is read.
			ms.ExpandManager.WorkflowManager.DesignTimeTemplates.Sort();
			QuanoLix.AlfaStrArray groups	= ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateGroups();
			// Each group scans the whole template list, so g groups and t templates cost g*t
			// comparisons; for example 3 groups and 10 templates make 30 checks, and each template
			// matches exactly one group.
			for (int i = 0; i < groups.Count; i++)
			{
				for (int j = 0; j < ms.WorkflowManager.DesignTimeTemplates.Count; j++)
				{
					if (ms.WorkflowManager.DesignTimeTemplates[j].Group == groups[i])
						CreateWorkflowTemplateNode(ms.WorkflowManager.DesignTimeTemplates[j], aSelObj);
				}
			}
			// Templates with an empty Group are added after every grouped template, so the group
			// nodes come first under the root and the ungrouped templates follow them.
			for (int i = 0; i < ms.WorkflowManager.DesignTimeTemplates.Count; i++)
			{
				if (ms.WorkflowManager.DesignTimeTemplates[i].Group == "")
					CreateWorkflowTemplateNode(ms.WorkflowManager.DesignTimeTemplates[i], aSelObj);
			}

			wfRoot.Expand();
			// Only the root is selected here; templates and their descendants select themselves
			// while they are being created, by comparing against aSelObj.
			if (aSelObj == wfRoot)
			{
				SelectedNode		= wfRoot;
				SelectedNode.EnsureVisible();
			}
		}

		/// <summary>
		/// Finds the group node whose Tag is GROUP and whose text equals the template's Group,
		/// creating it when absent, and then adds the template beneath it; an empty Group puts the
		/// template directly under wfRoot.
		/// </summary>
		private void CreateWorkflowTemplateNode(AlfaCore.AlfaWorkflowTemplate anObj, object aSelObj)
		{
			TreeNode node = null;

			if (anObj.Group != "")
			{
				for (int i = 0; i < wfRoot.Nodes.Count; i++)
				{
					if (Equals(wfRoot.Nodes[i].Tag, GROUP) && Equals(anObj.Group, wfRoot.Nodes[i].Text))
					{
						node	= wfRoot.Nodes[i];
						break;
					}
				}
				// The first template of a group creates the group node; later templates of that
				// group find it through the search above.
				if (node == null)
				{
					node				= wfRoot.Nodes.Add(anObj.Group);
					node.Tag			= GROUP;
					node.ImageKey		= "WorkflowTemplate";
					node.SelectedImageKey = node.ImageKey;
				}
			}
			else
				node = wfRoot;
			
			CreateWorkflowTemplateNode(node, anObj, aSelObj);
		}

        /// <summary>
        /// Adds one template node under aParentNode, selects it when it is aSelObj and builds its
        /// subtree, then rebuilds the cached diagram from the template's DiagramXml. It is used for
        /// the initial build and after every replace, regroup or paste.
        /// </summary>
        internal void CreateWorkflowTemplateNode(TreeNode aParentNode, AlfaCore.AlfaWorkflowTemplate anObj, object aSelObj)
        {
            TreeNode wfNode             = aParentNode.Nodes.Add(anObj.Name);
            wfNode.Tag                  = anObj;
            // SetNodeImage reads the template from the Tag, so the Tag must be set before this
            // call.
            SetNodeImage(wfNode);

            if (anObj == aSelObj)
            {
                SelectedNode            = wfNode;
            }

            CreateWorkflowTemplateSubnodes(wfNode, aSelObj);

			// Discards any cached diagram for the template before reading DiagramXml again, so the
			// cache matches the template as it was just loaded.
			UpdateTemplateDiagram(anObj);
        }

		/// <summary>
		/// Walks from the last child down to the first, so removing one node does not shift the
		/// children still to be visited. Only GROUP-tagged nodes with no children are removed;
		/// template nodes directly under the root stay.
		/// </summary>
		private void RemoveEmptyGroups()
		{
			if (wfRoot == null)
				return;
			for (int i = wfRoot.Nodes.Count - 1; i >= 0; i--)
			{
				TreeNode node = wfRoot.Nodes[i];
				if (Equals(node.Tag, GROUP))
				{
					if (node.Nodes.Count == 0)
						node.Remove();
				}
			}
		}

		/// <summary>
		/// A template node takes its picture from the template and then gets the repository
		/// overlay. Any other node recurses into its children, so calling it on the root or on a
		/// group refreshes every template below; the recursion stops at templates, so steps keep
		/// their pictures.
		/// </summary>
		internal override void SetNodeImage(TreeNode aNode)
		{
			AlfaCore.AlfaWorkflowTemplate wfTmpl = aNode.Tag	as AlfaCore.AlfaWorkflowTemplate;
			if (wfTmpl != null)
			{
				aNode.ImageKey									= AlfaCore.ExpandUtils.GetWorkflowTemplateExplNodePicture(wfTmpl);
				aNode.SelectedImageKey							= aNode.ImageKey;
				SetRepositoryNodeImage(aNode);
			}
			else
			{
				foreach (TreeNode child in aNode.Nodes)
				{
					SetNodeImage(child);
				}
			}
		}

		/// <summary>
		/// Refreshes the selected node after a repository operation: a changed template gets its
		/// subnodes and diagram rebuilt, an unchanged one only its picture. The property grid is
		/// reloaded in both cases, and failures are shown rather than thrown.
		/// </summary>
		public override void UpateFromRepository(QuanoLix.IDefAttributes anObj)
		{
			try
			{
				// Works on SelectedNode, so the template's node has to be the selection when this
				// is called; anObj supplies only the type check and the template content.
				TreeNode node										= SelectedNode;
			    AlfaCore.AlfaWorkflowTemplate wfTmpl				= anObj as AlfaCore.AlfaWorkflowTemplate;
				if (wfTmpl != null)
				{
					if (wfTmpl.Changed)
					{
						node.Nodes.Clear();
						// Passing the template itself as aSelObj matches none of the subnodes, so
						// nothing inside the template becomes selected.
						CreateWorkflowTemplateSubnodes(node, wfTmpl);
						UpdateTemplateDiagram(wfTmpl);
					}
					else
						SetNodeImage(node);
				}
	            SetPropertyGridObject(SelectedNode);
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(tree, e);
			}
		}

		/// <summary>
		/// Requires wfNode.Tag to be a template; adds the migration definition node when UpdateInfo
		/// exists, then one step node per entry in StepTemplates order.
		/// </summary>
		private void CreateWorkflowTemplateSubnodes(TreeNode wfNode, object aSelObj)
		{
			AlfaCore.AlfaWorkflowTemplate wfTmpl			= (AlfaCore.AlfaWorkflowTemplate) wfNode.Tag;

			if (wfTmpl.UpdateInfo != null)
				CreateUpdateInfoNode(wfNode, aSelObj);

			// Create subnodes
			for (int i=0; i<wfTmpl.StepTemplates.Count; i++)
			{
				CreateStepNode(wfNode, wfTmpl.StepTemplates[i], aSelObj);
			}
		}

        
		/// <summary>
		/// Inserts the node at index 0, so the migration definition always comes before the steps;
		/// CmReadMigrationDef relies on this when it removes Nodes[0] before adding a new
		/// definition.
		/// </summary>
		private TreeNode CreateUpdateInfoNode(TreeNode aParentNode, object aSelObj)
		{
			AlfaCore.AlfaWorkflowTemplate wfTmpl	= (AlfaCore.AlfaWorkflowTemplate) aParentNode.Tag;

			// Create node
			TreeNode node							= aParentNode.Nodes.Insert(0, "Migration Definition");
			// The Tag is the template's UpdateInfo object, which IsManagerObject, CmDelete,
			// CmPaste and CmSaveAs recognise by its type.
			node.Tag								= wfTmpl.UpdateInfo;
			if (wfTmpl.UpdateInfo == aSelObj)
			{
				SelectedNode						= node;
				SelectedNode.EnsureVisible();
			}
			return node;
		}

		/// <summary>
		/// Adds a step node with the fixed 'Step' picture, selects it when it is aSelObj, and
		/// builds the step's folders below it.
		/// </summary>
		private void CreateStepNode(TreeNode aParentNode, AlfaCore.AlfaWorkflowStepTemplate anObj, object aSelObj)
        {
            TreeNode stepNode			            = aParentNode.Nodes.Add(anObj.Name);
			stepNode.Tag				            = anObj;
			stepNode.ImageKey			            = "Step";
			stepNode.SelectedImageKey	            = "Step";

			if (anObj == aSelObj)
                SelectedNode			            = stepNode;

			BuildStepNode(stepNode, aSelObj);
		}

		/// <summary>
		/// Creates six children in a fixed order: Pre-Conditions, Entered, Refused, Expired,
		/// Post-Conditions and Exited. Condition folders carry a check-type Tag and action folders
		/// an event-type Tag; later code uses these Tags to tell folders apart and climbs one
		/// Parent to reach the step. OnNodeChanged and CmPaste call this again after clearing the
		/// node whenever conditions or actions change.
		/// </summary>
		private void BuildStepNode(TreeNode aNode, object aSelObj)
		{
			AlfaCore.AlfaWorkflowStepTemplate step	= (AlfaCore.AlfaWorkflowStepTemplate) aNode.Tag;

			// Create Pre-Conditions node
			TreeNode conditionsNode					= aNode.Nodes.Add(AlfaCore.Tr.Translate("Pre-Conditions"));
			// The enum value kept in the Tag is cast back by CmCreateCondition to set the Type of
			// a new check, and by CreateWorkflowStepConditionNode to find this folder.
			conditionsNode.Tag						= AlfaCore.AlfaWorkflowCheck.Types.PRE;
			conditionsNode.ImageKey					= "Event";
			conditionsNode.SelectedImageKey			= conditionsNode.ImageKey;
			// Checks are filtered by Type, so each check appears under the folder matching its
			// Type; the same loop runs again for POST below.
			for (int i=0; i<step.Checks.Count; i++)
			{
				if (step.Checks[i].Type == AlfaCore.AlfaWorkflowCheck.Types.PRE)
					CreateCheckNode(conditionsNode, step.Checks[i], aSelObj);
			}

			// Create Entered step actions node
			TreeNode actlNode						= aNode.Nodes.Add(AlfaCore.Tr.Translate("Action on Entered Step"));
			actlNode.Tag 							= AlfaCore.AlfaWorkflowEvent.Types.StepEntered;
            // CreateStepActionsNode reads the event type back from this Tag, so the Tag has to be
            // set before the call.
            CreateStepActionsNode(actlNode, step, aSelObj);

			// Create Refused step actions node
			actlNode								= aNode.Nodes.Add(AlfaCore.Tr.Translate("Action on Refused Step"));
			actlNode.Tag 							= AlfaCore.AlfaWorkflowEvent.Types.StepRefused;
            CreateStepActionsNode(actlNode, step, aSelObj);

			// Create Expired step actions node
			actlNode								= aNode.Nodes.Add(AlfaCore.Tr.Translate("Action on Expired Step"));
			actlNode.Tag 							= AlfaCore.AlfaWorkflowEvent.Types.StepExpired;
            CreateStepActionsNode(actlNode, step, aSelObj);

			// Create Post-Conditions node
			conditionsNode							= aNode.Nodes.Add(AlfaCore.Tr.Translate("Post-Conditions"));
			conditionsNode.Tag						= AlfaCore.AlfaWorkflowCheck.Types.POST;
			conditionsNode.ImageKey					= "Event";
			conditionsNode.SelectedImageKey			= conditionsNode.ImageKey;
			for (int i=0; i<step.Checks.Count; i++)
			{
				if (step.Checks[i].Type == AlfaCore.AlfaWorkflowCheck.Types.POST)
					CreateCheckNode(conditionsNode, step.Checks[i], aSelObj);
			}

			// Create Exit step actions node
			actlNode								= aNode.Nodes.Add(AlfaCore.Tr.Translate("Action on Exited Step"));
			actlNode.Tag 							= AlfaCore.AlfaWorkflowEvent.Types.StepExited;
            CreateStepActionsNode(actlNode, step, aSelObj);

			// Select the current object
			if (aSelObj == step)
                SelectedNode						= aNode;
		}

		/// <summary>
		/// The node text comes from the check's ToString, and OnNodeChanged refreshes it the same
		/// way after an edit, so text and content stay in step.
		/// </summary>
		private void CreateCheckNode(TreeNode aParentNode, AlfaCore.AlfaWorkflowCheck anObj, object aSelObj)
		{
            string name				                = anObj.ToString();
			TreeNode condNode		                = aParentNode.Nodes.Add(name);
			condNode.Tag			                = anObj;
			condNode.ImageKey		                = "StepCondition";
			condNode.SelectedImageKey				= "StepCondition";
			if (anObj == aSelObj)
				SelectedNode						= condNode;
		}

        /// <summary>
        /// Marks the folder with the GROUP picture and lists only the step's actions whose event
        /// equals the folder's Tag, using Actions.FindByEvent; each action node is built by
        /// BuildStepActionNode so that text and picture follow the action type.
        /// </summary>
        private void CreateStepActionsNode(TreeNode aParentNode, AlfaCore.AlfaWorkflowStepTemplate aStep, object aSelObj)
        {
            AlfaCore.AlfaWorkflowEvent.Types evType	    = (AlfaCore.AlfaWorkflowEvent.Types) aParentNode.Tag;
        	aParentNode.ImageKey				        = GROUP;
			aParentNode.SelectedImageKey                = aParentNode.ImageKey;

            // Create subnodes
            AlfaCore.AlfaWorkflowStepActionArray actions    = aStep.Actions.FindByEvent(evType);
			for (int i=0; i<actions.Count; i++)
			{
                TreeNode actionNode		                = aParentNode.Nodes.Add(actions[i].ToString());
				actionNode.Tag			                = actions[i];
                BuildStepActionNode(actionNode);

				if (actions[i] == aSelObj)
					SelectedNode						= actionNode;
			}
        }

		/// <summary>
		/// Sets the text and picture from the action in the Tag and is reused to refresh an
		/// existing node after an edit. TriggerWorkflow and Notification get their own pictures;
		/// every other type, None included, gets the generic one.
		/// </summary>
		private void BuildStepActionNode(TreeNode aNode)
		{
			AlfaCore.AlfaWorkflowStepAction action		= (AlfaCore.AlfaWorkflowStepAction) aNode.Tag;
			aNode.Text									= action.ToString();
			switch(action.Type)
			{
				case AlfaCore.AlfaWorkflowStepAction.Types.TriggerWorkflow:
					aNode.ImageKey						= "StartWorkflow";
					break;
				case AlfaCore.AlfaWorkflowStepAction.Types.Notification:
					aNode.ImageKey						= "Notify";
					break;
				default :
					aNode.ImageKey						= "StepAction";
					break;
			}
			aNode.SelectedImageKey						= aNode.ImageKey;
		}

		private void SelecteObject(object anObj)
		{
            
		}

		/// <summary>
		/// Chooses a descriptor by the node's Tag type and shows it in the property grid,
		/// subscribing OnNodeChanged to its member and method change events so that grid edits flow
		/// back into the tree. Root, group and migration definition nodes get no descriptor and
		/// leave the grid empty.
		/// </summary>
		public override void SetPropertyGridObject(TreeNode aNode)
		{
			if (propGrid == null)
				return;
			if (aNode == null)
				return;

			// Cleared first, so a node without a descriptor does not keep showing the previous
			// object.
			propGrid.SelectedObject							= null;

			PrideRen.AlfaObjDescriptor			descriptor = null;

			if (aNode.Tag is AlfaWorkflowTemplate)
			{
                AlfaWorkflowTemplate wfTmpl		    = (AlfaWorkflowTemplate) aNode.Tag;
				descriptor						    = new ZendeLin.AlfaWorkflowDescriptor(propGrid, wfTmpl, ms.WorkflowManager.DesignTimeTemplates);
			}

			//Step Node
			else if (aNode.Tag is AlfaWorkflowStepTemplate)
			{
                AlfaWorkflowStepTemplate step		    = (AlfaWorkflowStepTemplate) aNode.Tag;
				descriptor						        = new ZendeLin.AlfaWorkflowStepDescriptor(propGrid, step);
			}

			//Step Condition Node
			else if (aNode.Tag is AlfaWorkflowCheck)
			{
				AlfaWorkflowCheck cond		            = (AlfaWorkflowCheck) aNode.Tag;
				// A check node sits under a condition folder, which sits under its step, so two
				// Parent hops reach the step.
				AlfaWorkflowStepTemplate step	        = (AlfaWorkflowStepTemplate) aNode.Parent.Parent.Tag;
				descriptor						        = new ZendeLin.AlfaWorkflowCheckDescriptor(propGrid, cond, step);
			}

            //Step Action Node
            else if (aNode.Tag is AlfaWorkflowStepAction)
            {
                AlfaWorkflowStepAction action           = (AlfaWorkflowStepAction) aNode.Tag;
				// An action node sits under an action folder, which sits under its step, so two
				// Parent hops reach the step.
				AlfaWorkflowStepTemplate step	        = (AlfaWorkflowStepTemplate) aNode.Parent.Parent.Tag;
				descriptor						        = new ZendeLin.AlfaWorkflowStepActionDescriptor(propGrid, action, step);
            } 

            //Node is actions node
            else if (aNode.Tag is AlfaWorkflowEvent.Types)
            {
                GetCurrentTemplate(aNode);
                AlfaWorkflowEvent.Types evType              = (AlfaWorkflowEvent.Types) aNode.Tag;
                // A folder's parent is the step node itself, so one hop is enough here.
                AlfaWorkflowStepTemplate step               = (AlfaWorkflowStepTemplate) aNode.Parent.Tag;
                if (evType == AlfaWorkflowEvent.Types.StepEntered)
				    descriptor						        = new ZendeLin.AlfaWorkflowStepEnterActionsDescriptor(propGrid, step);    
                else if (evType == AlfaWorkflowEvent.Types.StepRefused)
				    descriptor						        = new ZendeLin.AlfaWorkflowStepRefuseActionsDescriptor(propGrid, step);    
                else if (evType == AlfaWorkflowEvent.Types.StepExpired)
				    descriptor						        = new ZendeLin.AlfaWorkflowStepExpireActionsDescriptor(propGrid, step);    
                else if (evType == AlfaWorkflowEvent.Types.StepExited)
				    descriptor						        = new ZendeLin.AlfaWorkflowStepExitActionsDescriptor(propGrid, step);    
                else if (evType == AlfaWorkflowEvent.Types.WorkflowResumed)
				    descriptor						        = new ZendeLin.AlfaWorkflowStepExitActionsDescriptor(propGrid, step);    
            }

            //Node is conditions node
            else if (aNode.Tag is AlfaWorkflowCheck.Types)
            {
                GetCurrentTemplate(aNode);
                AlfaWorkflowCheck.Types chType              = (AlfaWorkflowCheck.Types) aNode.Tag;
                AlfaWorkflowStepTemplate step               = (AlfaWorkflowStepTemplate) aNode.Parent.Tag;
    
                if (chType == AlfaWorkflowCheck.Types.POST)
				    descriptor						        = new ZendeLin.AlfaWorkflowStepPostConditionsDescriptor(propGrid, step);    
                else if (chType == AlfaWorkflowCheck.Types.PRE)
				    descriptor						        = new ZendeLin.AlfaWorkflowStepPreConditionsDescriptor(propGrid, step);    
            }

			if (descriptor != null)
			{
				propGrid.SelectedObject						= descriptor;
				// Each selection creates a new descriptor, so these subscriptions belong to the
				// descriptor just shown.
				descriptor.OnMemberChangeEvent				+= new AlfaObjDescrEventHandler(OnNodeChanged);
				descriptor.OnMethodChangeEvent				+= new AlfaObjDescrEventHandler(OnNodeChanged);

				propGrid.Visible							= true;
			}
		}

        /// <summary>
        /// Handles property-grid edits for the selected node. It refreshes technical info, renames
        /// repository objects whose name differs from the node text, updates the affected part of
        /// the tree according to the Tag type and the changed property, and finally marks the
        /// owning template changed through SetChanges.
        /// </summary>
        public void OnNodeChanged(object sender, PrideRen.AlfaDEventArgs e)
        {
            TreeNode node                                   = SelectedNode;
            if (node == null)
                return;

			object obj										= SelectedNode.Tag;
			// Objects implementing IIxviDexInfo get their technical info refreshed on every edit,
			// before the editability check below.
			if (obj is IIxviDexInfo)
			    ((IIxviDexInfo) obj).TechInfo.ChangeTechInfo();

			IDefAttributes defAttr					        = node.Tag as IDefAttributes;
			if (defAttr != null)
			{
				// Non-editable repository objects stop here, so neither a tree refresh nor
				// SetChanges happens for them.
				if (!IsRepositoryEditable(defAttr))
					return;
				// The node text still holds the old name at this point, so a difference means the
				// object was renamed and the explorer is asked to carry out the rename.
				if (defAttr.Name != node.Text)
				    tree.RenameObject(defAttr, node.Text);
			}

			AlfaWorkflowTemplate wfTmpl					    = null;
			TreeNode wfTmplNode							    = null;
			// Workflow
			if (obj is AlfaWorkflowTemplate)
			{
                wfTmpl						                = (AlfaWorkflowTemplate) SelectedNode.Tag;
				wfTmplNode									= node;

				// A change to Name, XmlDef or a property named like the GROUP key relabels the
				// node or re-adds it in the right place, with repainting suspended.
				if (e.Property.Name == "Name" || e.Property.Name == GROUP || e.Property.Name == "XmlDef")
				{
					// After an XmlDef edit, a lookup by the node's old text that no longer finds
					// this template leads to a unique name being derived from the template's
					// current name.
					if (e.Property.Name == "XmlDef" && ms.WorkflowManager.DesignTimeTemplates.FindByName(wfTmplNode.Text) != wfTmpl)
						wfTmpl.Name								= ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(wfTmpl.Name);
					BeginUpdate();
					if (e.Property.Name == "Name")
					{
						wfTmplNode.Text							= wfTmpl.Name;
						UpdateDiagramName(wfTmpl);
					}
					else 
					{
						// At the root manager the template goes back through group lookup under
						// wfRoot; otherwise it is re-added under its old parent node.
						if	(IsRootManager) // At root
						{
							wfTmplNode.Remove();
							// Passing the template as aSelObj selects the rebuilt node, which the
							// EnsureVisible call after EndUpdate depends on.
							CreateWorkflowTemplateNode(wfTmpl, wfTmpl);
						}
						else
						{
							TreeNode parentNode						= wfTmplNode.Parent;
							wfTmplNode.Remove();
							CreateWorkflowTemplateNode(parentNode, wfTmpl, wfTmpl);
						}
					}
					// A template that moved to another group may leave its old group node empty,
					// so empty groups are cleared afterwards.
					RemoveEmptyGroups();
					EndUpdate();
					SelectedNode.EnsureVisible();
				}
				// State and accessibility changes only affect the node's picture, so the subtree
				// is left as it is.
				if (e.Property.Name == "State" || e.Property.Name == "Accessibility")
				{
					SetNodeImage(node);
				}
				// An edit to the step list rebuilds every subnode of the template; passing the
				// template as aSelObj selects none of them.
				if (e.Property.Name == "StepTemplates")
				{
					BeginUpdate();
					wfTmplNode.Nodes.Clear();
			        CreateWorkflowTemplateSubnodes(wfTmplNode, wfTmpl);
					EndUpdate();
					SelectedNode.EnsureVisible();
				}
			}

			// Step
			else if (obj is AlfaWorkflowStepTemplate)
			{
				// A step node's parent is its template node.
				wfTmplNode										= node.Parent;
                wfTmpl						                    = (AlfaWorkflowTemplate) wfTmplNode.Tag;

				if (e.Property.Name == "Name")
				{
					// The old name is taken from the node before it is relabelled, so that
					// RescanStepName receives the name the step had before the edit.
					string oldName							= node.Text;
                    // Update pre-conditions and post-conditions, if any
					wfTmpl.RescanStepName((AlfaWorkflowStepTemplate) obj, oldName);

					BeginUpdate();
					node.Text								= ((AlfaWorkflowStepTemplate) node.Tag).Name;
					EndUpdate();

					// Renames the step in the cached diagram and writes it back to DiagramXml,
					// then refreshes an open editor if there is one.
					UpdateDiagramStepName((AlfaWorkflowStepTemplate) node.Tag);
					RescanOpenedDiagram(wfTmpl);
				}
				else if (e.Property.Name.Contains("ActionsOn") || e.Property.Name.Equals("PreConditions") || e.Property.Name.Equals("PostConditions"))
				{
					// A change to any property whose name contains ActionsOn, or to PreConditions
					// or PostConditions, rebuilds all six folders of the step; null as aSelObj
					// selects nothing inside them.
					BeginUpdate();
					node.Nodes.Clear();
					BuildStepNode(node, null);
					EndUpdate();
				}
			}
			// Condition
			else if (obj is AlfaWorkflowCheck)
			{
				// Going from check to condition folder, to step, to template takes three Parent
				// hops.
				wfTmpl										    = (AlfaWorkflowTemplate) node.Parent.Parent.Parent.Tag;
				AlfaWorkflowCheck check					        = (AlfaWorkflowCheck) node.Tag;
				
				BeginUpdate();
				node.Text									= check.ToString();
				EndUpdate();
			}
            // Step Action
            else if (obj is AlfaWorkflowStepAction)
            {
                // Going from action to action folder, to step, to template takes three Parent
                // hops.
                wfTmpl									        = (AlfaWorkflowTemplate) node.Parent.Parent.Parent.Tag;
				
				BeginUpdate();
				BuildStepActionNode(node);
				EndUpdate();
            }
            // Actions Node
            else if (obj is AlfaWorkflowEvent.Types)
            {
                wfTmpl									        = GetCurrentTemplate(node);
				BeginUpdate();
                // For a folder node, node.Parent is the step node, whose folders are cleared and
                // rebuilt from the step.
                TreeNode actionsNode                            = node.Parent;
                actionsNode.Nodes.Clear();
			    BuildStepNode(actionsNode, null);
				EndUpdate();
            } 
            // Conditions Node
            else if (obj is AlfaWorkflowCheck.Types)
            {
                wfTmpl									        = GetCurrentTemplate(node);
                TreeNode checksNode                             = node.Parent;
				BeginUpdate();
                checksNode.Nodes.Clear();
			    BuildStepNode(checksNode, null);
				EndUpdate();
            }

            // wfTmpl stays null when the Tag matched none of the branches; then only the base part
            // of SetChanges runs.
            SetChanges(wfTmpl);
		}

		/// <summary>
		/// When AddRepositoryMenu handles the node, its entries replace all others. Otherwise
		/// object-specific entries come first, then cut, copy, paste and delete as the base checks
		/// allow, and navigation and node info entries last.
		/// </summary>
		public override void FillContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
		{
            if (aNode == null)
				return;

			if (AddRepositoryMenu(cMenu, aNode))
				return;

			FillObjectContextMenu(cMenu, aNode);

			AlfaUniEntry						entry = null;

			//Cut
			if (CanCreateCutEntry(aNode))
			{
                entry			                = AlfaMenuManager.CreateCutEntry();
                // The + combines delegates, so any handler or enabler the factory already attached
                // keeps running along with the one added here.
                entry.Handler	                = (ActionHandler) entry.Handler + new ActionHandler(CmCut);
                entry.Enabler	                = (ItemEnabler) entry.Enabler + new ItemEnabler(CeCut);
                cMenu.AddEntry(entry);
			}

			//Copy
			if (CanCreateCopyEntry(aNode))
			{
			    entry			                = AlfaMenuManager.CreateCopyEntry();
                entry.Handler	                = (ActionHandler) entry.Handler + new ActionHandler(CmCopy);
                entry.Enabler	                = (ItemEnabler) entry.Enabler + new ItemEnabler(CeCopy);
			    cMenu.AddEntry(entry);
			}

			//Paste
			if (CanCreatePasteEntry(aNode))
			{
                entry			                = AlfaMenuManager.CreatePasteEntry();
                entry.Handler	                = (ActionHandler) entry.Handler + new ActionHandler(CmPaste);
                entry.Enabler	                = (ItemEnabler) entry.Enabler + new ItemEnabler(CePaste);
			    cMenu.AddEntry(entry);
			}

            //Delete
			if (CanCreateDeleteEntry(aNode))
			{
                entry			                = AlfaMenuManager.CreateDeleteEntry();
                entry.Handler	                = (ActionHandler) entry.Handler + new ActionHandler(CmDelete);
                entry.Enabler	                = (ItemEnabler) entry.Enabler + new ItemEnabler(CeDelete);

			    cMenu.AddEntry(entry);
			}

			AddNavigationMenu(cMenu);
			AddNodeInfoMenu(aNode, cMenu);
		}


		/// <summary>
		/// Claims every kind of node this manager creates; group nodes are claimed only in design
		/// mode, and any other node returns false.
		/// </summary>
		public override bool IsManagerObject(TreeNode aNode)
		{
			//root
			if (aNode == wfRoot)
				return true;
			
			//trees groups
			if (IsDesignMode && (Equals(aNode.Tag, GROUP)))
				return true;

			//workflow template node
			if (aNode.Tag is AlfaCore.AlfaWorkflowTemplate)
				return true;

			if (aNode.Tag is AlfaCore.AlfaWorkflowTemplateUpdateInfo)
				return true;

			//workflow step node
			if (aNode.Tag is AlfaCore.AlfaWorkflowStepTemplate)
				return true;

			//step condition node
			if (aNode.Tag is AlfaCore.AlfaWorkflowCheck)
				return true;

			//step action node
			if (aNode.Tag is AlfaCore.AlfaWorkflowStepAction)
				return true;

            //actions node
            if (aNode.Tag is AlfaCore.AlfaWorkflowEvent.Types)
				return true;

            //conditions node
            if (aNode.Tag is AlfaCore.AlfaWorkflowCheck.Types)
				return true;

			return false;
		}

		/// <summary>
		/// Builds the entries that depend on the node. Root and group nodes get template creation
		/// and state entries, and the root also gets merge, replace and validate-all; every node
		/// gets Save As. Template, migration definition, step and folder nodes then add their own
		/// entries and return. Adding steps, actions and conditions, validating, translating,
		/// opening the diagram and copying are offered only while the owning template is in plan
		/// state.
		/// </summary>
		public override void FillObjectContextMenu(AlfaContextMenu cMenu, TreeNode aNode)
		{
            AlfaUniEntry entry;

			//Root
			if (aNode == wfRoot || Equals(aNode.Tag, GROUP))
			{
				entry		                        = new AlfaUniEntry("newTemplate", true, false, null);
				entry.Text	                        = AlfaCore.Tr.Translate("Create New Workflow Template");
				entry.Handler                       = (ActionHandler) entry.Handler + new ActionHandler(CmCreateWorkflowTemplate);
				cMenu.Entries.Add(entry);
				cMenu.Entries.Add(AlfaMenuManager.CreateSeparatorEntry());
                
                if (aNode == wfRoot)
			    {
                    cMenu.Add(AlfaCore.Tr.Translate("Merge from File..."),  new ActionHandler(CmMergeFromFile));
				    cMenu.Add(AlfaCore.Tr.Translate("Replace from File..."), new ActionHandler(CmReplaceFromFile));
                    
                    cMenu.AddSeparator();
				    cMenu.Add(AlfaCore.Tr.Translate("Validate All..."), new ActionHandler(CmValidateAll), null);
                    
                    cMenu.AddSeparator();
                }
				
				// For root and group nodes CanChangeState returns true; the state commands
				// themselves skip private templates in design light mode.
				if (CanChangeState())
				{
				    cMenu.AddSeparator();
                    cMenu.Add(AlfaCore.Tr.Translate("Set Workflow State to 'Plan'"),    new ActionHandler(CmSetStateToPlan),    new ItemEnabler(CeSetToPlan));
				    cMenu.Add(AlfaCore.Tr.Translate("Set Workflow State to 'Active'"),  new ActionHandler(CmSetStateToActive),  new ItemEnabler(CeSetToActive));
				    cMenu.Add(AlfaCore.Tr.Translate("Set Workflow State to 'Retired'"), new ActionHandler(CmSetStateToRetired), new ItemEnabler(CeSetToRetired));
                }

                cMenu.AddSeparator();
			}

			// Save As is added for every node that reaches this point, including steps, checks and
			// actions.
			entry				                        = new AlfaUniEntry("saveMenu", AlfaCore.Tr.Translate("Save As..."), null, false);
			entry.Handler                               = (ActionHandler) entry.Handler + new ActionHandler(CmSaveAs);
			cMenu.AddEntry(entry);

			if (aNode.Tag is AlfaCore.AlfaWorkflowTemplate)
			{
				cMenu.Add(AlfaCore.Tr.Translate("Show Usage..."),   new ActionHandler(tree.CmShowObjectUsage));
                cMenu.AddSeparator();

                // The runtime comparison entry is shown only to developers, and its text is not
                // translated.
                if (ms.ExpandManager.IsDeveloper)
                {
				    cMenu.Add("Check Current Runtime Template...",  new ActionHandler(CmCheckCurrentRuntimeTemplate));
                    cMenu.AddSeparator();
                }

                AlfaCore.AlfaWorkflowTemplate wfTmpl		    = (AlfaCore.AlfaWorkflowTemplate) aNode.Tag;
			
			    //Node is a workflow template
                if (CanChangeState())
				{
				    cMenu.AddSeparator();
                    cMenu.Add(AlfaCore.Tr.Translate("Set Workflow State to 'Plan'"),    new ActionHandler(CmSetStateToPlan),    new ItemEnabler(CeSetToPlan));
				    cMenu.Add(AlfaCore.Tr.Translate("Set Workflow State to 'Active'"),  new ActionHandler(CmSetStateToActive),  new ItemEnabler(CeSetToActive));
				    cMenu.Add(AlfaCore.Tr.Translate("Set Workflow State to 'Retired'"), new ActionHandler(CmSetStateToRetired), new ItemEnabler(CeSetToRetired));
                }
				cMenu.AddSeparator();
			    if (wfTmpl.IsPlan)
			    {
				    cMenu.Add(AlfaCore.Tr.Translate("Add New Workflow Step"),  new ActionHandler(CmCreateStep));
                    cMenu.AddSeparator();
				    cMenu.Add(AlfaCore.Tr.Translate("Validate"),	            new ActionHandler(CmValidate));
                    cMenu.AddSeparator();
				    // Updating translations is offered only while the model has no unsaved
				    // changes.
				    if (!ms.ExpandManager.Changed)
				    {
					    cMenu.Add(AlfaCore.Tr.Translate("Update Translation"),	        new ActionHandler(CmTranslate));
				    }
				    cMenu.Add(AlfaCore.Tr.Translate("Open Diagram..."),	            new ActionHandler(CmOpenDiagram));
				    if (bEnableCreateAsCopy)
				    {
				        cMenu.AddSeparator();
					    cMenu.Add(AlfaCore.Tr.Translate("Create New Workflow Template as Copy"),    new ActionHandler(CmCreateTemplateAsCopy));
				    }
			    }

                // The create entry appears only while no migration definition exists, whereas
                // reading one from a file is offered either way.
                if (bEnableMigration && !ms.ExpandManager.Changed)
                {
				    cMenu.AddSeparator();
                    if (wfTmpl.UpdateInfo == null)
                        cMenu.Add(AlfaCore.Tr.Translate("Create Migration Definition"),	new ActionHandler(CmOpenMigrationDef),  new ItemEnabler(CeMigrationDefEnabler));
				    cMenu.Add(AlfaCore.Tr.Translate("Read Migration Definition"),		    new ActionHandler(CmReadMigrationDef));
                }
                cMenu.AddSeparator();
			    return;
			}

			// Migration definition node
			if (aNode.Tag is AlfaCore.AlfaWorkflowTemplateUpdateInfo)
			{
				// Opening the migration definition is offered only while the model has no unsaved
				// changes; the node gets no other object entries.
				if (!ms.ExpandManager.Changed)
				{
					cMenu.Add(AlfaCore.Tr.Translate("Open Migration Definition"), new ActionHandler(CmOpenMigrationDef));
				}
				return;
			}


			//Node is a step template
			if (aNode.Tag is AlfaCore.AlfaWorkflowStepTemplate)
			{
				AlfaCore.AlfaWorkflowStepTemplate st	    = (AlfaCore.AlfaWorkflowStepTemplate) aNode.Tag;

				//Configure view
				cMenu.Add(AlfaCore.Tr.Translate("Configure View..."),	new ActionHandler(CmCustomizeView), new ItemEnabler(CeCustomizeEnabler));
				return;
			}

            //Node is actions node
            if (aNode.Tag is AlfaCore.AlfaWorkflowEvent.Types)
            {
				// Climbs to the owning template, whose plan state decides whether a 'new action'
				// entry is offered.
				AlfaCore.AlfaWorkflowTemplate wfTmpl	    = GetCurrentTemplate(aNode);
                AlfaCore.AlfaWorkflowEvent.Types evType     = (AlfaCore.AlfaWorkflowEvent.Types) aNode.Tag;
			    if (wfTmpl.IsPlan)
			    {
			        //Add new (Step Action)
                    if (evType == AlfaCore.AlfaWorkflowEvent.Types.StepEntered)
				        cMenu.Add(AlfaCore.Tr.Translate("New Action on Entered Step"), new ActionHandler(CmCreateStepAction));
                    else if (evType == AlfaCore.AlfaWorkflowEvent.Types.StepRefused)
					    cMenu.Add(AlfaCore.Tr.Translate("New Action on Refused Step"), new ActionHandler(CmCreateStepAction));
                    else if (evType == AlfaCore.AlfaWorkflowEvent.Types.StepExpired)
					    cMenu.Add(AlfaCore.Tr.Translate("New Action on Expired Step"), new ActionHandler(CmCreateStepAction));
                    else if (evType == AlfaCore.AlfaWorkflowEvent.Types.StepExited)
					    cMenu.Add(AlfaCore.Tr.Translate("New Action on Exited Step"),  new ActionHandler(CmCreateStepAction));
                    else 
					    cMenu.Add(AlfaCore.Tr.Translate("Add New Step Action"),  new ActionHandler(CmCreateStepAction));
                }
                cMenu.AddSeparator();
				return;
            }

            //Node is conditions node
            if (aNode.Tag is AlfaCore.AlfaWorkflowCheck.Types)
            {
				// Climbs to the owning template, whose plan state decides whether a 'new
				// condition' entry is offered.
				AlfaCore.AlfaWorkflowTemplate wfTmpl	    = GetCurrentTemplate(aNode);
                AlfaCore.AlfaWorkflowCheck.Types chkType    = (AlfaCore.AlfaWorkflowCheck.Types) aNode.Tag;
			    if (wfTmpl.IsPlan)
			    {
			        //Add new (Step condition)
                    if (chkType == AlfaCore.AlfaWorkflowCheck.Types.PRE)
				        cMenu.Add(AlfaCore.Tr.Translate("Add New Pre-Condition"), new ActionHandler(CmCreateCondition));
                    else if (chkType == AlfaCore.AlfaWorkflowCheck.Types.POST)
					    cMenu.Add(AlfaCore.Tr.Translate("Add New Post-Condition"), new ActionHandler(CmCreateCondition));
                    else 
				        cMenu.Add(AlfaCore.Tr.Translate("Add New Condition"), new ActionHandler(CmCreateCondition));
                }
                cMenu.AddSeparator();
				return;
            }
		}

        /// <summary>
        /// Copies to the clipboard first and then deletes; if the delete prompt is declined, the
        /// copy stays on the clipboard and the node stays in place.
        /// </summary>
        internal void CmCut(AlfaUniEntry anEntry)
		{
			CmCopy(anEntry);
			CmDelete(anEntry);
		}
		
		/// <summary>
		/// Cut is enabled under exactly the same conditions as delete.
		/// </summary>
		internal void CeCut(AlfaUniEntry entry)
		{
			CeDelete(entry);
		}

        /// <summary>
        /// Serialises the selection into an AlfaWorkflowManager XML document in memory and puts it
        /// on the clipboard as text. The root copies every design-time template and a group copies
        /// its template nodes; any other node copies its Tag when the Tag is XML-serialisable, so
        /// folder nodes produce an empty wrapper element.
        /// </summary>
        internal void CmCopy(AlfaUniEntry anEntry)
		{
			string text								    = "";
			QuanoLix.AlfaXmlWriter writer			    = null;
			StreamReader reader						    = null;

			try
			{
				TreeNode node						    = SelectedNode;
				if (node == null)
					return;

				MemoryStream stream					    = null;

				stream								    = new MemoryStream();
				writer								    = new QuanoLix.AlfaXmlWriter(stream, UTF8Encoding.UTF8);

				writer.WriteStartDocument();
                writer.WriteStartElement("AlfaWorkflowManager");

				if (node == wfRoot)
				{
                    for (int i=0; i<ms.WorkflowManager.DesignTimeTemplates.Count; i++)
					{
                        ms.WorkflowManager.DesignTimeTemplates[i].WriteXml(writer);
					}
				}
				else if (Equals(node.Tag, GROUP))
				{
					for (int i=0; i<node.Nodes.Count; i++)
					{
                        ((AlfaWorkflowTemplate) node.Nodes[i].Tag).WriteXml(writer);
					}
				}
				else
				{
					// Covers template, migration definition, step, check and action nodes alike,
					// since each of them is written through the same interface.
					QuanoLix.IAlfaXmlSerializable obj		= node.Tag as QuanoLix.IAlfaXmlSerializable;
					if (obj != null)
					{
						// Brackets the single-object write with the workspace read flag for that
						// object.
						WorkspaceReadFlagSet(node.Tag);
						obj.WriteXml(writer);
						WorkspaceReadFlagReSet(node.Tag);
					}
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
				// Flushed before rewinding, so the reader sees every byte written.
				writer.Flush();

				stream.Position						    = 0;
				reader								    = new StreamReader(stream, UTF8Encoding.UTF8);
				text								    = reader.ReadToEnd();
			}
			catch (Exception e)
			{
				BellaTra.AlfaGui.ShowWarning(e.Message);
			}
			finally
			{
				if (writer != null)
					writer.Close();
				if (reader != null)
					reader.Close(); // automatically close also MemoryStream!
			}

			// Kept outside the first try, so a failed serialisation still reaches this point with
			// text empty; the true argument keeps the data on the clipboard after the application
			// exits.
			try
			{
				Clipboard.SetDataObject(text, true);
			}
			catch (Exception e)
			{
				BellaTra.AlfaGui.ShowWarning(e.Message);
			}
		}
		
		/// <summary>
		/// Copy is always enabled once the entry exists.
		/// </summary>
		internal void CeCopy(AlfaUniEntry entry)
		{
			entry.Enabled									= true;
		}

        /// <summary>
        /// Reads XML from the clipboard and applies it according to the selected node: merging
        /// templates at the root, replacing a template or its migration definition, replacing a
        /// step, adding or replacing checks and actions. Every recognised element sets r, even when
        /// the user declines a replace, so the warning at the end appears only when nothing usable
        /// was found.
        /// </summary>
        internal void CmPaste(AlfaUniEntry anEntry)
		{
			XmlTextReader reader						    = null;
			try
			{
				TreeNode node							    = SelectedNode;
				if (node == null)
					return;

				IDataObject data						    = Clipboard.GetDataObject();
				// Unicode text is read through a string reader, while plain Text is encoded to
				// UTF-8 bytes and read from a memory stream instead.
				if (data.GetDataPresent(DataFormats.UnicodeText))
				{
					string clpBoard						    = (string) data.GetData(DataFormats.UnicodeText);
					reader								    = new XmlTextReader(new System.IO.StringReader(clpBoard));
				}
				else if (data.GetDataPresent(DataFormats.Text))
				{
					string clpBoard						    = (string) data.GetData(DataFormats.Text);
					MemoryStream str					    = new MemoryStream(1024);
					byte[] buffer						    = UTF8Encoding.UTF8.GetBytes(clpBoard);
					str.Write(buffer, 0, buffer.Length);
					str.Seek(0, System.IO.SeekOrigin.Begin);

					reader								    = new XmlTextReader(str);
				}
				else
					return;
				// With no resolver, the reader fetches no external DTDs or entities that the
				// pasted XML refers to.
				reader.XmlResolver							= null;

				bool r										= false;
				if (node == wfRoot)
				{
					// Pasting onto the root only adds templates; no existing template is replaced.
					if (!AlfaGui.ShowInfoYesNo(AlfaCore.Tr.Translate("Are you sure that you want to merge the workflow templates?"), AlfaCore.Tr.Translate("Workflow")))
                        return;

					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
                            if (reader.Name == "AlfaWorkflowTemplate")
							{
                                AlfaWorkflowTemplate wfTmpl	= new AlfaWorkflowTemplate();
                                wfTmpl.ReadXml(reader);
                                // Each pasted template gets a unique name, so pasting the same
                                // content twice yields two templates rather than a name clash.
                                wfTmpl.Name				    = ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(wfTmpl.Name);
								// An active template is pasted in plan state; templates in other
								// states keep them.
								if (wfTmpl.State == AlfaCore.AlfaWorkflowTemplate.States.Active)
									wfTmpl.State			    = AlfaCore.AlfaWorkflowTemplate.States.Plan;
                                ms.WorkflowManager.DesignTimeTemplates.Add(wfTmpl);
								SetChanges(wfTmpl);

								BeginUpdate();
                                CreateWorkflowTemplateNode(wfTmpl, wfTmpl);
								EndUpdate();

								r					    = true;
							}
						}
					}
				}
                else if (node.Tag is AlfaWorkflowTemplate)
                {
                    while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
                            if (reader.Name == "AlfaWorkflowTemplate")
							{
                                AlfaWorkflowTemplate wfTmplnew	    = new AlfaWorkflowTemplate();
                                wfTmplnew.ReadXml(reader);
                                AlfaWorkflowTemplate wfTmpl	        = (AlfaWorkflowTemplate) node.Tag;
                                r								    = true;
					            // The question is asked only after the pasted template has been
					            // parsed, so malformed XML fails before any prompt appears.
					            if (AlfaGui.ShowInfoYesNo(AlfaCore.Tr.Translate("Are you sure that you want to replace the workflow template?"), AlfaCore.Tr.Translate("Workflow")))
								{
									// The existing object keeps its name and system tag and takes
									// everything else from the pasted copy, so the node, the cache
									// and other holders of the object keep pointing at the same
									// instance.
									wfTmplnew.Name			    = wfTmpl.Name;
									wfTmplnew.TechInfo.SystemTag = wfTmpl.TechInfo.SystemTag;
									XmlSerializableUtils.Copy(wfTmplnew, "AlfaWorkflowTemplate", wfTmpl);
									if (wfTmpl.State == AlfaCore.AlfaWorkflowTemplate.States.Active)
										wfTmpl.State			= AlfaCore.AlfaWorkflowTemplate.States.Plan;
									SetChanges(wfTmpl);

									BeginUpdate();
									TreeNode parent		    = node.Parent;
									node.Remove();
									// With a root, the template is re-added through group lookup;
									// without one, it goes back under its old parent node.
									if (wfRoot != null)
										CreateWorkflowTemplateNode(wfTmpl, wfTmpl);
									else
										CreateWorkflowTemplateNode(parent, wfTmpl, wfTmpl);
									EndUpdate();
								}
							}
                            else if (reader.Name == AlfaCore.AlfaWorkflowTemplateUpdateInfo.XMLTAG)
							{
                                // A migration definition pasted onto a template replaces any
                                // existing one without a prompt and is bound to this template
                                // through SourceTemplate.
                                AlfaWorkflowTemplate wfTmpl	        = (AlfaWorkflowTemplate) node.Tag;

								wfTmpl.UpdateInfo					= new AlfaWorkflowTemplateUpdateInfo();
								wfTmpl.UpdateInfo.ReadXml(reader);
								wfTmpl.UpdateInfo.SourceTemplate	= wfTmpl.Name;
								SetChanges(wfTmpl);

								BeginUpdate();
								// Clears and rebuilds the template's subnodes, so the new
								// migration node appears first; passing UpdateInfo as aSelObj
								// selects it.
								if (node.Nodes != null)
									node.Nodes.Clear();
								CreateWorkflowTemplateSubnodes(node, wfTmpl.UpdateInfo);
								EndUpdate();

								r					                = true;
							}							
						}
					}
				}
				else if (node.Tag is AlfaCore.AlfaWorkflowTemplateUpdateInfo)
				{
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name == AlfaCore.AlfaWorkflowTemplateUpdateInfo.XMLTAG)
							{
								// On a migration node the template is one level up, so node is
								// moved there and the rebuild covers the whole template.
								node											    = node.Parent;
								AlfaCore.AlfaWorkflowTemplate wfTmpl				= (AlfaCore.AlfaWorkflowTemplate)node.Tag;

								wfTmpl.UpdateInfo									= new AlfaCore.AlfaWorkflowTemplateUpdateInfo();
								wfTmpl.UpdateInfo.ReadXml(reader);
								wfTmpl.UpdateInfo.SourceTemplate					= wfTmpl.Name;
								SetChanges(wfTmpl);

								BeginUpdate();
								if (node.Nodes != null)
									node.Nodes.Clear();
								CreateWorkflowTemplateSubnodes(node, wfTmpl.UpdateInfo);
								EndUpdate();

								r													= true;
							}							
						}
					}
				}
                else if (node.Tag is AlfaWorkflowStepTemplate)
                {
                    while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
                            if (reader.Name == "AlfaWorkflowStep")
							{
                                AlfaCore.AlfaWorkflowTemplate wfTmpl	        = GetCurrentTemplate(node);
                                // The pasted step is built against the owning template and its
                                // content is then copied into the existing step, which keeps its
                                // own name.
                                AlfaCore.AlfaWorkflowStepTemplate wfTmplStep	= new AlfaCore.AlfaWorkflowStepTemplate(wfTmpl);
                                wfTmplStep.ReadXml(reader);
                                AlfaCore.AlfaWorkflowStepTemplate wfTmplStepo   = (AlfaCore.AlfaWorkflowStepTemplate) node.Tag;
                                r								                = true;
					            if (AlfaGui.ShowInfoYesNo(AlfaCore.Tr.Translate("Are you sure that you want to replace the workflow step?"), AlfaCore.Tr.Translate("Workflow")))
								{
									wfTmplStep.Name			                    = wfTmplStepo.Name;
									XmlSerializableUtils.Copy(wfTmplStep, "AlfaWorkflowStep", wfTmplStepo);
									SetChanges(wfTmpl);

									BeginUpdate();
									TreeNode parent		                        = node.Parent;
									node.Remove();
                                    // The existing step object is reused and its node is added
                                    // again at the end of the template's children, selected.
                                    CreateStepNode(parent, wfTmplStepo, wfTmplStepo);
									EndUpdate();
								}
							}//!"AlfaWorkflowStep"

                            // Checks and actions pasted onto a step are added rather than
                            // replaced; the step's folders are rebuilt, and the new item is
                            // selected through aSelObj.
                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowCheck")
							{
                                AlfaCore.AlfaWorkflowCheck cond		= new AlfaCore.AlfaWorkflowCheck();
                                cond.ReadXml(reader);
                                ((AlfaCore.AlfaWorkflowStepTemplate) node.Tag).Checks.Add(cond);
								r									            = true;

                                AlfaCore.AlfaWorkflowTemplate wfTmpl	= GetCurrentTemplate(node);
								SetChanges(wfTmpl);
								BeginUpdate();
                                node.Nodes.Clear();
                                BuildStepNode(node, cond);
								EndUpdate();
							} // !"AlfaWorkflowCheck"

                            if (reader.NodeType == XmlNodeType.Element && reader.Name == "AlfaWorkflowStepAction")
							{
                                AlfaCore.AlfaWorkflowStepAction action  = new AlfaCore.AlfaWorkflowStepAction();
                                action.ReadXml(reader);
                                ((AlfaCore.AlfaWorkflowStepTemplate) node.Tag).Actions.Add(action);
								r									    = true;

                                AlfaCore.AlfaWorkflowTemplate wfTmpl	= GetCurrentTemplate(node);
								SetChanges(wfTmpl);
								BeginUpdate();
                                node.Nodes.Clear();
                                BuildStepNode(node, action);
								EndUpdate();
							} // !"AlfaWorkflowStepAction"

						} //!Element
					} //!while
				}
                else if (node.Tag is AlfaWorkflowCheck)
                {
                    while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
                            if (reader.Name == "AlfaWorkflowCheck")
							{
                                AlfaWorkflowCheck cond						= new AlfaWorkflowCheck();
                                cond.ReadXml(reader);
                                // The old check keeps its own Type, so a pre-condition stays a
                                // pre-condition even when the pasted XML held a post-condition.
                                AlfaWorkflowCheck oldCond					= (AlfaWorkflowCheck) node.Tag;
                                AlfaWorkflowCheck.Types oldCondType			= oldCond.Type;
								r											= true;
                                if (AlfaGui.ShowInfoYesNo(AlfaCore.Tr.Translate("Are you sure that you want to replace the pre- or post-condition?"), AlfaCore.Tr.Translate("Workflow")))
                                {
									XmlSerializableUtils.Copy(cond, "AlfaWorkflowCheck", oldCond);
									oldCond.Type				= oldCondType;
                                    AlfaCore.AlfaWorkflowTemplate wfTmpl	= GetCurrentTemplate(node);
									SetChanges(wfTmpl);
									BeginUpdate();
									TreeNode parent				= node.Parent;
									node.Remove();
									// The replaced check is added again at the end of its folder
									// and selected.
									CreateCheckNode(parent, oldCond, oldCond);
									EndUpdate();
								}
							} // !"AlfaWorkflowCheck"
						} //!Element
					} //!while
				}
                else if (node.Tag is AlfaWorkflowStepAction)
                {
                    while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
                            if (reader.Name == "AlfaWorkflowStepAction")
							{
                                AlfaWorkflowStepAction action               = new AlfaWorkflowStepAction();
                                action.ReadXml(reader);
                                AlfaWorkflowStepAction oldAction            = (AlfaWorkflowStepAction) node.Tag;
                                // The old action keeps its own event type, so it stays in the same
                                // folder whatever event the pasted XML named.
                                AlfaWorkflowEvent.Types oldActionType       = oldAction.EventType;
								r											= true;
                                if (AlfaGui.ShowInfoYesNo(AlfaCore.Tr.Translate("Are you sure that you want to replace the selected workflow step action?"), AlfaCore.Tr.Translate("Workflow")))
                                {
									XmlSerializableUtils.Copy(action, "AlfaWorkflowStepAction", oldAction);
									oldAction.EventType			            = oldActionType;
                                    AlfaCore.AlfaWorkflowTemplate wfTmpl	= GetCurrentTemplate(node);
									SetChanges(wfTmpl);
									BeginUpdate();
									TreeNode parent				= node.Parent;
									node.Remove();
                                    // The rebuilt action node is added at the end of the folder
                                    // and is not selected.
                                    TreeNode actionNode         = parent.Nodes.Add(oldAction.ToString());
                                    actionNode.Tag              = oldAction;
									BuildStepActionNode(actionNode);
									EndUpdate();
								}
							} // !"AlfaWorkflowStepAction"
						} //!Element
					} //!while
				}
                else if (node.Tag is AlfaWorkflowEvent.Types)
                {
                    while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
                            if (reader.Name == "AlfaWorkflowStepAction")
							{
                                AlfaWorkflowStepAction action           = new AlfaWorkflowStepAction();
                                action.ReadXml(reader);
                        		// Pasting onto an action folder forces the folder's event type
                        		// onto the action, overriding the one read from the XML.
                        		action.EventType					    = (AlfaWorkflowEvent.Types) node.Tag;
								r									    = true;
                                ((AlfaWorkflowStepTemplate) node.Parent.Tag).Actions.Add(action);
                                AlfaCore.AlfaWorkflowTemplate wfTmpl	= GetCurrentTemplate(node);
								SetChanges(wfTmpl);
								BeginUpdate();
                                TreeNode actionNode                     = node.Nodes.Add(action.ToString());
                                actionNode.Tag                          = action;
								BuildStepActionNode(actionNode);
								EndUpdate();
							} // !"AlfaWorkflowStepAction"
						} //!Element
					} //!while
				}
                
				if (!r)
                    AlfaGui.ShowWarning(AlfaCore.Tr.Translate("Clipboard does not contain workflow information."));
			}
			catch (Exception e)
			{
				BellaTra.AlfaGui.ShowWarning(e.Message);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
		}

		/// <summary>
		/// Enabled only when a node is selected, its owning template (if any) is in plan state, and
		/// the clipboard holds text. A clipboard error is only logged, and the entry stays
		/// disabled.
		/// </summary>
		internal void CePaste(AlfaUniEntry entry)
		{
			entry.Enabled									= false;
			TreeNode node									= SelectedNode;
			if (node == null)
				return;

            AlfaCore.AlfaWorkflowTemplate wfTmpl			= GetCurrentTemplate(node);
			// Root and group nodes have no owning template and pass this check.
			if (wfTmpl != null && !wfTmpl.IsPlan)
				return;
            
            try
			{
				if (Clipboard.GetDataObject().GetDataPresent(DataFormats.Text))
					entry.Enabled							= true;
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.All, e.Message, e, false);
			}
		}

        /// <summary>
        /// Deletes according to the node type. Migration definitions, steps, checks and actions are
        /// removed from their owner after a prompt, and the parent node becomes the selection.
        /// Templates are collected into wfTmpls: every retired template for the root, the retired
        /// templates for a group, or just the template itself. The collected templates are removed
        /// from the workflow manager together with their cached diagrams and nodes.
        /// </summary>
        internal void CmDelete(AlfaUniEntry anEntry)
		{
			TreeNode node									= SelectedNode;
			if (node == null)
				return;

            AlfaWorkflowTemplateArray wfTmpls				= new AlfaWorkflowTemplateArray();
			TreeNode nextSelNode							= null;

			if (node.Tag is AlfaCore.AlfaWorkflowTemplateUpdateInfo)
			{
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Would you like to delete the migration definition?")))
					return;

				AlfaCore.AlfaWorkflowTemplate wfTmpl	= GetCurrentTemplate(node);
				wfTmpl.UpdateInfo						= null;
				SetChanges(wfTmpl);

				// Set selected Node
				TreeNode parentNode						= node.Parent;
                BeginUpdate();
                node.Remove();      
                EndUpdate();   
				SelectedNode							= parentNode;
				SelectedNode.EnsureVisible();
				return;
			}

			if (node.Tag is AlfaCore.AlfaWorkflowStepTemplate)
			{
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Would you like to delete the workflow step?")))
					return;

				AlfaCore.AlfaWorkflowStepTemplate wfTmplStep= (AlfaCore.AlfaWorkflowStepTemplate) node.Tag;
				AlfaCore.AlfaWorkflowTemplate wfTmpl		= wfTmplStep.WorkflowTemplate;
				wfTmpl.DeleteStepTemplate(wfTmplStep);
				SetChanges(wfTmpl);
				// An open editor for the template is rescanned, so the deleted step disappears
				// from its diagram.
				RescanOpenedDiagram(wfTmpl);

				// Set selected Node
				TreeNode parentNode							= node.Parent;
                BeginUpdate();
                node.Remove();      
                EndUpdate();   
				SelectedNode								= parentNode;
				SelectedNode.EnsureVisible();
				return;
			}

			if (node.Tag is AlfaCore.AlfaWorkflowCheck)
			{
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Would you like to delete the condition?")))
					return;

				AlfaCore.AlfaWorkflowTemplate wfTmpl		= null;
				AlfaCore.AlfaWorkflowCheck wfTmplCheck		= (AlfaCore.AlfaWorkflowCheck) node.Tag;
				// Two hops up from a check reach either a step, whose Checks hold it, or a
				// template, which then holds it in its own Checks.
				TreeNode parentNode							= node.Parent.Parent;
				if (parentNode.Tag is AlfaCore.AlfaWorkflowStepTemplate)
				{
					AlfaCore.AlfaWorkflowStepTemplate wfTmplStep	
                                                            = (AlfaCore.AlfaWorkflowStepTemplate) parentNode.Tag;
					wfTmpl									= wfTmplStep.WorkflowTemplate;
					wfTmplStep.Checks.Remove(wfTmplCheck);
				}
				else
				{
                    wfTmpl                                  = (AlfaCore.AlfaWorkflowTemplate) parentNode.Tag;
					wfTmpl.Checks.Remove(wfTmplCheck);
				}
				SetChanges(wfTmpl);

				// Set selected Node
				parentNode							= node.Parent;
                BeginUpdate();
                node.Remove();
                EndUpdate();      
				SelectedNode								= parentNode;
				SelectedNode.EnsureVisible();
				return;
			}

            if (node.Tag is AlfaCore.AlfaWorkflowStepAction)
			{
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("Would you like to delete the workflow step action?")))
					return;

                AlfaCore.AlfaWorkflowStepAction wfTmplAction
                                        = (AlfaCore.AlfaWorkflowStepAction) node.Tag;
                // An action node's grandparent is its step, whose WorkflowTemplate is the owner
                // marked changed below.
                AlfaCore.AlfaWorkflowStepTemplate wfTmplStep	
                                        = (AlfaCore.AlfaWorkflowStepTemplate) node.Parent.Parent.Tag;
				AlfaCore.AlfaWorkflowTemplate wfTmpl               
                                        = wfTmplStep.WorkflowTemplate;
				wfTmplStep.Actions.Remove(wfTmplAction);
				SetChanges(wfTmpl);

				// Set selected Node
				TreeNode parentNode						= node.Parent;
                BeginUpdate();
                node.Remove();
                EndUpdate();      
                SelectedNode                            = parentNode;
				SelectedNode.EnsureVisible();
				return;
			}

			//Root
			if (node == wfRoot)
			{
				// Root deletion removes only retired templates; templates in plan and active state
				// stay.
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("All running workflows based on the workflow template that you are deleting will also be deleted.") + "\r\n" + AlfaCore.Tr.Translate("Are you sure that you want to delete all retired workflow templates?")))
					return;

				for (int i=0; i<ms.WorkflowManager.DesignTimeTemplates.Count; i++)
                {
					if (ms.WorkflowManager.DesignTimeTemplates[i].IsRetired)
                        wfTmpls.Add(ms.WorkflowManager.DesignTimeTemplates[i]);
                }
				nextSelNode									= wfRoot;
			}
			//Group
			else if (Equals(node.Tag, GROUP))
			{
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("All running workflows based on the workflow template that you are deleting will also be deleted.") + "\r\n" + AlfaCore.Tr.Translate("Are you sure that you want to delete retired workflow templates from this group?")))
					return;

				for (int i=0; i<node.Nodes.Count; i++)
                {
                    AlfaCore.AlfaWorkflowTemplate wfTmpl	= (AlfaCore.AlfaWorkflowTemplate) node.Nodes[i].Tag;
					if (wfTmpl.IsRetired)
                        wfTmpls.Add(wfTmpl);
                }
				nextSelNode									= node;
			}
            //Node is a worflow template 
			if (node.Tag is AlfaCore.AlfaWorkflowTemplate)
			{
				if (!AlfaGui.ShowWarningYesNo(AlfaCore.Tr.Translate("All running workflows based on the workflow template that you are deleting will also be deleted.") + AlfaCore.Tr.Translate("Are you sure that you want to delete the workflow template?")))
					return;

				wfTmpls.Add((AlfaCore.AlfaWorkflowTemplate) node.Tag);
				// The group or the root above the template becomes the new selection.
				nextSelNode									= node.Parent;
			}

            //Delete worflow templates
			if (wfTmpls.Count > 0)
			{
			    BeginUpdate();

				for (int i=0; i<wfTmpls.Count; i++)
			    {
					AlfaCore.AlfaWorkflowTemplate template					= wfTmpls[i];
                    // Each template is removed from the manager and its cached diagram is
                    // disposed; an open editor for it is reported to the design manager.
                    ms.WorkflowManager.RemoveObject(template);
					DeleteTemplateDiagram(template);
				}

                // A template node is removed itself; at the root or a group only the nodes of the
                // deleted templates are removed.
                TreeNode parentNode                             = node.Parent;
				if (node.Tag is AlfaCore.AlfaWorkflowTemplate)
					node.Remove();
				else
				{
					for (int i=0; i<wfTmpls.Count; i++)
					{
						TreeNode tmplNode						= FindNodeByTag(node.Nodes, wfTmpls[i]);
						if (tmplNode != null)
							tmplNode.Remove();
					}
					if (node == wfRoot)
						RemoveEmptyGroups();
					parentNode									= node;
				}
				// A group node left without children is removed as well, and the selection moves
				// to the root; for example, deleting the only template of a group removes that
				// group node too.
				if (parentNode != wfRoot)
				    if (parentNode.Nodes.Count == 0)
                    {
					    parentNode.Remove();
					    nextSelNode								= wfRoot;
				    }

			    EndUpdate();
			    // Null skips the template-specific part of SetChanges and leaves only the base
			    // bookkeeping.
			    SetChanges(null);
			    AlfaGui.ShowInfo(string.Format(AlfaCore.Tr.Translate("{0} workflow template(s) have been deleted."), wfTmpls.Count));
			}

			//Set selected Node
			if (nextSelNode != null)
			{
				SelectedNode										= nextSelNode;
				SelectedNode.EnsureVisible();
			}
		}

        /// <summary>
        /// Disabled for nodes without an owning template (the root and groups), for condition and
        /// action folders, and, in design light mode, for templates that are not public. A template
        /// node may be deleted in plan or retired state or while its Reference is empty; anything
        /// inside a template only while the template is in plan state.
        /// </summary>
        internal void CeDelete(AlfaUniEntry entry)
		{
            AlfaCore.AlfaWorkflowTemplate wfTmpl = null;
			TreeNode node										= SelectedNode;

			entry.Enabled										= false;
			if (node == null)
				return;
			wfTmpl												= GetCurrentTemplate(node);
			if (wfTmpl == null)
				return;

			if (node.Tag is AlfaCore.AlfaWorkflowEvent.Types || node.Tag is AlfaCore.AlfaWorkflowCheck.Types)
				return;

            if (IsDesignLightMode && !wfTmpl.IsPublic)
                 return;

            if (node.Tag is AlfaCore.AlfaWorkflowTemplate)
				entry.Enabled									= wfTmpl.IsPlan || wfTmpl.IsRetired || wfTmpl.Reference.IsEmpty;
			else
				entry.Enabled									= wfTmpl.IsPlan;
		}
        
        /// <summary>
        /// Climbs from aNode, aNode itself included, to the first node whose Tag is a template; it
        /// returns null when it reaches the top, as it does for the root or a group.
        /// </summary>
        private TreeNode GetCurrentTemplateNode(TreeNode aNode)
		{
			while (true)
			{
                if (aNode.Tag is AlfaCore.AlfaWorkflowTemplate)
					return aNode;

				if (aNode.Parent == null)
					return null;

				aNode										= aNode.Parent;
			}
		}

		/// <summary>
		/// Returns the template held by the enclosing template node, or null outside any template.
		/// </summary>
		private AlfaCore.AlfaWorkflowTemplate GetCurrentTemplate(TreeNode aNode)
		{
			TreeNode templNode								= GetCurrentTemplateNode(aNode);
			if (templNode != null)
                return (AlfaCore.AlfaWorkflowTemplate) templNode.Tag;
			return null;
		}

		/// <summary>
		/// Creates a template whose name is aNamePrefix made unique among the design-time
		/// templates, records it through SetChanges and adds it to the collection; the caller adds
		/// the tree node.
		/// </summary>
		internal AlfaCore.AlfaWorkflowTemplate CreateWorkflowTemplate(string aNamePrefix)
		{
            AlfaCore.AlfaWorkflowTemplate wfTmpl        = new AlfaCore.AlfaWorkflowTemplate();
			wfTmpl.Name									= ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(aNamePrefix);
			SetChanges(wfTmpl);

			ms.WorkflowManager.DesignTimeTemplates.Add(wfTmpl);
			return wfTmpl;
		}

		protected void CmCreateWorkflowTemplate(AlfaUniEntry anEntry)
		{
			try
			{
				// Passing the template as aSelObj selects its new node.
				AlfaWorkflowTemplate wfTmpl			    = CreateWorkflowTemplate("Workflow");
				CreateWorkflowTemplateNode(wfTmpl, wfTmpl);
			}
			catch (Exception e)
			{
                AlfaGui.ShowError(e.Message);
			}
		}

		/// <summary>
		/// Offered only on template nodes, so the selected Tag is the template; the new step's node
		/// is selected, and an open editor is rescanned to show the step.
		/// </summary>
		protected void CmCreateStep(AlfaUniEntry anEntry)
		{
			try
			{
				TreeNode node						= SelectedNode;
                AlfaWorkflowTemplate wfTmpl			= (AlfaWorkflowTemplate) node.Tag;

				AlfaWorkflowStepTemplate wfTmplStep	= wfTmpl.CreateNewStep();
				SetChanges(wfTmpl);

				BeginUpdate();
				CreateStepNode(node, wfTmplStep, wfTmplStep);
				EndUpdate();

				RescanOpenedDiagram(wfTmpl);
			}
			catch (Exception e)
			{
                AlfaGui.ShowError (e.Message);
			}
		}

		protected void CmCreateCondition(AlfaUniEntry anEntry)
		{
			try
			{
                TreeNode node					    = SelectedNode;
                AlfaWorkflowCheck wfTmplCond	    = new AlfaWorkflowCheck();
                // The folder's Tag becomes the type of the new check.
                wfTmplCond.Type					    = (AlfaWorkflowCheck.Types) node.Tag;

                AlfaWorkflowTemplate wfTmpl			= null;
				TreeNode templateNode				= node.Parent;
				// A folder under a step adds the check to that step; a folder directly under a
				// template adds it to the template's own Checks.
				if (templateNode.Tag is AlfaWorkflowStepTemplate)
				{
					AlfaWorkflowStepTemplate wfTmplStep	
                                                        = (AlfaWorkflowStepTemplate) node.Parent.Tag;
					wfTmplStep.Checks.Add(wfTmplCond);
					wfTmpl							    = wfTmplStep.WorkflowTemplate;
				}
				else
				{
					wfTmpl                              = (AlfaWorkflowTemplate) templateNode.Tag;
					wfTmpl.Checks.Add(wfTmplCond);
				}
				SetChanges(wfTmpl);
				BeginUpdate();
				CreateCheckNode(node, wfTmplCond, wfTmplCond);
				EndUpdate();
			}
			catch (Exception e)
			{
                AlfaGui.ShowError(e.Message);
			}
		}

        /// <summary>
        /// Runs on an action folder: the new action takes the folder's event type, is added to the
        /// step above, and its node is added, selected and scrolled into view.
        /// </summary>
        protected void CmCreateStepAction(AlfaUniEntry mi)
		{
			try
			{
				TreeNode node							        = SelectedNode;

                AlfaWorkflowEvent.Types evType                  = (AlfaWorkflowEvent.Types) node.Tag;

				AlfaWorkflowStepTemplate wfTmplStep	            = (AlfaWorkflowStepTemplate) node.Parent.Tag;
				AlfaWorkflowStepAction action				    = new AlfaWorkflowStepAction();

                action.EventType                                = evType;
				// New actions start as type None, so BuildStepActionNode gives them the generic
				// picture.
				action.Type				                        = AlfaWorkflowStepAction.Types.None;
                wfTmplStep.Actions.Add(action);
                SetChanges(wfTmplStep.WorkflowTemplate);

				BeginUpdate();
                TreeNode actionNode                             = node.Nodes.Add(action.ToString());
                actionNode.Tag                                  = action;
				BuildStepActionNode(actionNode);
				EndUpdate();
				SelectedNode									= actionNode;
				SelectedNode.EnsureVisible();
			}
			catch (Exception e)
			{
                AlfaGui.ShowError (e.Message);
			}
		}

        /// <summary>
        /// Enabled only for a step of an unchanged plan-state template with a non-empty Reference,
        /// when the step names a view and is of Editor, GraphicView, Report or Navigate type, the
        /// four types CmCustomizeView handles.
        /// </summary>
        void CeCustomizeEnabler(BellaTra.AlfaUniEntry entry)
		{
            AlfaWorkflowStepTemplate step                       = SelectedNode.Tag as AlfaWorkflowStepTemplate;
			entry.Enabled					                    = step.WorkflowTemplate != null 
                                                                && !step.WorkflowTemplate.Changed 
                                                                && !step.WorkflowTemplate.Reference.IsEmpty
                                                                && step.WorkflowTemplate.IsPlan
																&& step.View != ""
                                                                && (step.Type == AlfaCore.AlfaWorkflowStepTemplate.Types.Editor 
                                                                || step.Type == AlfaCore.AlfaWorkflowStepTemplate.Types.GraphicView 
                                                                || step.Type == AlfaCore.AlfaWorkflowStepTemplate.Types.Report
																|| step.Type == AlfaCore.AlfaWorkflowStepTemplate.Types.Navigate);
		}

        /// <summary>
        /// Looks up the definition named by step.View for the step's type, builds a view in
        /// CustomizeWFView test mode with the step's ViewScheme as its local scheme, and shows it
        /// in the configuration dialog. A missing definition does nothing.
        /// </summary>
        protected void CmCustomizeView(AlfaUniEntry anEntry)
        {
			try 
			{
				AlfaWorkflowStepTemplate step						= (AlfaWorkflowStepTemplate) SelectedNode.Tag;
				switch(step.Type)
				{
					case AlfaWorkflowStepTemplate.Types.Editor:
					{
						AlfaViewDef viewdef							= ms.ViewManager.GetEditViewDef(step.View);
						if (viewdef != null)
						{
							AlfaView customView						= new AlfaView(ms, viewdef, "edtView");
							customView.TestMode						= AlfaViewTestMode.CustomizeWFView;
							customView.LocalViewScheme				= step.ViewScheme;
							// The base instance is built for the class named by the view
							// definition; the report case uses the class the report applies to
							// instead.
							customView.CreateBaseInstanceForCustomize(viewdef.ClassName);
							customView.IsShowMode					= true;
							customView.Init();

							ObjectConfigurationDlg dlg				= new ObjectConfigurationDlg(customView);
							dlg.ShowDialog(tree);
							dlg.Dispose();
						}
						break;
					}
					case AlfaWorkflowStepTemplate.Types.GraphicView:
					{
						AlfaViewDef viewdef							= ms.ViewManager.GetGraphicViewDef(step.View);
						if (viewdef != null)
						{
							AlfaView customView						= new AlfaView(ms, "grView");
							customView.TestMode						= AlfaViewTestMode.CustomizeWFView;
							customView.LocalViewScheme				= step.ViewScheme;
							customView.CreateBaseInstanceForCustomize(viewdef.ClassName);
							// Graphic, report and object views are created from a prefixed string
							// naming the definition, for example 'GraphicView:' followed by the
							// view name, whereas the editor view uses Init.
							customView.CreateFromString("GraphicView:" + viewdef.Name);

							ObjectConfigurationDlg dlg				= new ObjectConfigurationDlg(customView);
							dlg.ShowDialog(tree);
							dlg.Dispose();
						}
						break;
					}
					case AlfaWorkflowStepTemplate.Types.Report:
					{
						AlfaReport reportdef						= ms.ReportManager.GetReport(step.View);
						if (reportdef != null)
						{
							AlfaView customView						= new AlfaView(ms, "grView");
							customView.TestMode						= AlfaViewTestMode.CustomizeWFView;
							customView.LocalViewScheme				= step.ViewScheme;
							customView.CreateBaseInstanceForCustomize(reportdef.ApplyToClass);
							customView.CreateFromString("Report:" + reportdef.Name);

							ObjectConfigurationDlg dlg				= new ObjectConfigurationDlg(customView);
							dlg.ShowDialog(tree);
							dlg.Dispose();
						}
						break;
					}
					case AlfaWorkflowStepTemplate.Types.Navigate:
					{
						AlfaObjectViewDef viewdef					= ms.ViewManager.GetObjectViewDef(step.View);
						if (viewdef != null)
						{
							AlfaView customView						= new AlfaView(ms, "grView");
							customView.TestMode						= AlfaViewTestMode.CustomizeWFView;
							customView.LocalViewScheme				= step.ViewScheme;
							customView.CreateBaseInstanceForCustomize(viewdef.ClassName);
							customView.CreateFromString("ObjectView:" + viewdef.Name);

							ObjectConfigurationDlg dlg				= new ObjectConfigurationDlg(customView);
							dlg.ShowDialog(tree);
							dlg.Dispose();
						}
						break;
					}
				}
			}
            catch (Exception tryException)
			{
                AlfaGui.ShowError(tryException.Message);
			}
        }

        /// <summary>
        /// Writes the same AlfaWorkflowManager wrapper as CmCopy to a file the user picks; folder
        /// nodes produce an empty wrapper.
        /// </summary>
        private void CmSaveAs(AlfaUniEntry anEntry)
		{
			QuanoLix.AlfaXmlWriter writer			        = null;

			try
			{
				TreeNode node								= SelectedNode;

                // The suggested name is the node text with a time stamp and an xml extension, then
                // adjusted to a valid file name.
                string name								    = QuanoLix.Utils.CreateFileNameWithTime(node.Text, "xml");
                name							            = QuanoLix.Utils.ToValidFileName(name);


				SaveFileDialog dlg							= new System.Windows.Forms.SaveFileDialog();
				dlg.Filter									= "xml files (*.xml)|*.xml";
				dlg.RestoreDirectory						= true;
				dlg.FileName								= name;

				DialogResult res							= dlg.ShowDialog();
				dlg.Dispose();
				if (res != DialogResult.OK)
					return;

				writer										= new QuanoLix.AlfaXmlWriter(dlg.FileName, UTF8Encoding.UTF8);

				writer.WriteStartDocument();
				string timeStamp							= DateTime.Today.ToShortDateString() + " " + DateTime.Now.ToLongTimeString();
				writer.WriteStartElement("AlfaWorkflowManager");

				if (node == wfRoot)
				{
                    for (int i=0; i<ms.WorkflowManager.DesignTimeTemplates.Count; i++)
					{
                        ms.WorkflowManager.DesignTimeTemplates[i].WriteXml(writer);
					}
				}
				else if (Equals(node.Tag, GROUP))
				{
					for (int i=0; i<node.Nodes.Count; i++)
					{
                        ((AlfaWorkflowTemplate) node.Nodes[i].Tag).WriteXml(writer);
					}
				}
				else if (node.Tag is AlfaWorkflowTemplate
                    || node.Tag is AlfaWorkflowTemplateUpdateInfo
                    || node.Tag is AlfaWorkflowStepTemplate
                    || node.Tag is AlfaWorkflowCheck
                    || node.Tag is AlfaWorkflowStepAction)
				{
					((QuanoLix.IAlfaXmlSerializable) node.Tag).WriteXml(writer);
				}

				writer.WriteEndElement();
				writer.WriteEndDocument();
			}
			catch (Exception e)
			{
                AlfaGui.ShowError(e.Message);
			}
			finally
			{
				if (writer != null)
					writer.Close();
			}
		}

		/// <summary>
		/// Asks for confirmation, then merges the templates of a chosen file into the existing
		/// ones.
		/// </summary>
		private void CmMergeFromFile(AlfaUniEntry anEntry)
		{
			try
			{
                if (!AlfaGui.ShowInfoYesNo(AlfaCore.Tr.Translate("Are you sure that you want to merge the workflow templates?"), AlfaCore.Tr.Translate("Workflow")))
                    return;

				MergeFromFile(false);
			}
			catch (Exception e)
			{
                AlfaGui.ShowError(e.Message);
			}
		}

		/// <summary>
		/// Asks for confirmation, then merges with the replace flag set.
		/// </summary>
		private void CmReplaceFromFile(AlfaUniEntry anEntry)
		{
			try
			{
                if (!AlfaGui.ShowWarningYesNo("Are you sure that you want to replace all workflow templates?"))
					return;

				MergeFromFile(true);
			}
			catch (Exception e)
			{
                AlfaGui.ShowError(e.Message);
			}
		}

		/// <summary>
		/// Reads every AlfaWorkflowTemplate element of the chosen file, throws when none is found,
		/// passes them to MergeContent with the replace flag and design mode, and rebuilds the
		/// template nodes. Its exceptions reach the calling command, which shows them.
		/// </summary>
		private void MergeFromFile(bool bReplace)
		{
			// Show File Load Dialog
			OpenFileDialog dlg				                    = new System.Windows.Forms.OpenFileDialog();
			dlg.Filter						                    = AlfaCore.Tr.Translate("XML file") + "(*.xml)|*.xml";
			dlg.CheckFileExists				                    = true;
			dlg.RestoreDirectory			                    = true;
			dlg.Multiselect					                    = false;

			if (dlg.ShowDialog() != DialogResult.OK)
				return;

            AlfaWorkflowTemplateArray csts	                    = new AlfaWorkflowTemplateArray();

            // The file goes through CheckXmlDtdProcessing before it is opened for reading.
            AlfaCore.AlfaMetaModel.CheckXmlDtdProcessing(dlg.FileName);

			XmlTextReader reader			                    = null;
			try
			{
				reader						                    = new XmlTextReader(new System.IO.StreamReader(dlg.FileName, UTF8Encoding.UTF8));
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
                        if (reader.Name == "AlfaWorkflowTemplate")
						{
                            AlfaWorkflowTemplate wfTmpl     = new AlfaWorkflowTemplate();
                            wfTmpl.ReadXml(reader);
                            csts.Add(wfTmpl);
						}
					}
				}
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			// An empty result throws, so MergeContent never runs with an empty list.
			if (csts.Count == 0)
				throw new Exception(Tr.Translate("No workflow templates have been found."));

			ms.WorkflowManager.MergeContent(csts, bReplace, IsDesignMode, null);

			SetChanges(null);

			BeginUpdate();
            // Passing wfRoot as aSelObj selects the root after the rebuild.
            CreateWorkflowNodes(wfRoot);
			EndUpdate();

			AlfaGui.ShowInfo(csts.Count.ToString() + " template(s) successfully read");
		}

        /// <summary>
        /// Validation messages are collected into a string list: an empty list means no errors,
        /// otherwise the messages are shown in a text window titled with the template name.
        /// </summary>
        private void CmValidate(AlfaUniEntry anEntry)
		{
			try
			{
				AlfaCore.AlfaWorkflowTemplate template		= (AlfaCore.AlfaWorkflowTemplate) SelectedNode.Tag;
				QuanoLix.AlfaStrArray a					= new QuanoLix.AlfaStrArray();

				template.Validate(ms, a);
				if (a.Count == 0)
				{
					AlfaGui.ShowInfo("No errors found");
				}
				else
				{
					string text								= a.ToText();
					AlfaGui.ShowText(tree, template.Name, ref text, false);
				}
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(tree, e);
			}
		}
        /// <summary>
        /// Validates every template in active or plan state, turning an exception from Validate
        /// into a message for that template. When an active template has errors, the OK button of
        /// the report offers to set the invalid active templates back to plan; otherwise the OK
        /// button is hidden.
        /// </summary>
        private void CmValidateAll(AlfaUniEntry anEntry)
		{
			AlfaWorkflowTemplateArray activeTemplates	= new AlfaWorkflowTemplateArray();
			for(int i=0; i<ms.WorkflowManager.DesignTimeTemplates.Count; i++)
			{
                AlfaWorkflowTemplate template			= ms.WorkflowManager.DesignTimeTemplates[i];
				if (template.State == AlfaCore.AlfaWorkflowTemplate.States.Active || template.State ==AlfaCore.AlfaWorkflowTemplate.States.Plan)
					activeTemplates.Add(template);
			}
			if (activeTemplates.Count == 0)
			{
				AlfaGui.ShowInfo("No workflows found in state \"Active\" or \"Plan\"");
				return;
			}

			AlfaWorkflowTemplateArray invalidTemplates	= new AlfaWorkflowTemplateArray();
			bool containsActive 						= false;
			StringBuilder sb							= new StringBuilder();
			for (int i=0; i<activeTemplates.Count; i++)
			{
                AlfaWorkflowTemplate template			= activeTemplates[i];
				QuanoLix.AlfaStrArray a				= new QuanoLix.AlfaStrArray();
				try
				{
					template.Validate(ms, a);
				}
				catch (Exception e)
				{
					// The exception message counts as that template's error, so the remaining
					// templates are still validated.
					a.Add(e.Message);
				}
				if (a.Count > 0)
				{
					sb.AppendLine(template.Name + " Errors:");
					sb.AppendLine(a.ToText());
					sb.AppendLine();
					invalidTemplates.Add(template);
					if (template.State == AlfaCore.AlfaWorkflowTemplate.States.Active)
						containsActive						= true;
				}
			}

			if (invalidTemplates.Count == 0)
			{
				AlfaGui.ShowInfo("No errors found");
				return;
			}

			AlfaTextDlg dlg								= new AlfaTextDlg();
			dlg.Text									= "Validate All Workflows";
			dlg.IsEditable								= false;
			dlg.Content									= sb.ToString();
			dlg.TopMost									= true;
			if (containsActive)
			{
				dlg.CancelCaption							= Tr.Translate("Close");
				dlg.OKCaption								= Tr.Translate("Set Workflow State to 'Plan'");
			}
			else
				dlg.ShowOKButton(false);

			DialogResult res							= dlg.ShowDialog();
			dlg.Dispose();
			if (res == DialogResult.OK)
			{
				for (int i=0; i<invalidTemplates.Count; i++)
				{
                    AlfaWorkflowTemplate template		= invalidTemplates[i];
					if (template.State == AlfaCore.AlfaWorkflowTemplate.States.Active)
					{
						// Sets plan state in the store through the template's Reference, then in
						// memory, and refreshes the template's picture.
						AlfaCore.AlfaWorkflowManager.SetStateToPlan(ms, template.Reference);
						template.State					= AlfaCore.AlfaWorkflowTemplate.States.Plan;
						TreeNode templateNode			= FindNodeByTag(template);
						if (templateNode != null)
							SetNodeImage(templateNode);
					}
				}
			}
		}

		/// <summary>
		/// Marks the template changed through SetChanges and then reports that the translated
		/// strings were updated.
		/// </summary>
		private void CmTranslate(AlfaUniEntry anEntry)
		{
			try
			{
				AlfaCore.AlfaWorkflowTemplate template		= (AlfaCore.AlfaWorkflowTemplate) SelectedNode.Tag;
				Cursor										= Cursors.WaitCursor;

				SetChanges(template);
				Cursor										= Cursors.Default;
				AlfaGui.ShowInfo(Tr.Translate("The translated strings available for the selected workflow template and its workflow steps, workflow step actions, and pre- and post-conditions have been updated."));
			}
			catch (Exception e)
			{
				Cursor										= Cursors.Default;
				AlfaGui.ShowError(tree, e);
			}
		}

		/// <summary>
		/// Collects the templates a state command acts on: the selected template, or the templates
		/// directly below the selected node plus those one level down inside group nodes. For the
		/// root this covers grouped and ungrouped templates alike.
		/// </summary>
		private AlfaWorkflowTemplateArray GetTemplates()
		{
            AlfaWorkflowTemplateArray templates             = new AlfaWorkflowTemplateArray();
			if (SelectedNode.Tag is AlfaWorkflowTemplate)
                templates.Add(SelectedNode.Tag as AlfaWorkflowTemplate);
			else
			{
				foreach (TreeNode childNode in SelectedNode.Nodes)
				{
                    if (childNode.Tag is AlfaWorkflowTemplate)
                        templates.Add(childNode.Tag as AlfaWorkflowTemplate);
					else if (Equals(childNode.Tag, GROUP))
					{
						foreach (TreeNode childNode2 in childNode.Nodes)
						{
                            if (childNode2.Tag is AlfaWorkflowTemplate)
                                templates.Add(childNode2.Tag as AlfaWorkflowTemplate);
						}
					}
				}
			}
			return templates;
		}
        
		/// <summary>
		/// Reads the runtime template stored for the design template's Reference and compares the
		/// two with XmlSerializableUtils.Equals; a missing runtime copy is reported as not yet
		/// activated.
		/// </summary>
		private void CmCheckCurrentRuntimeTemplate(AlfaUniEntry entry)
		{
			try
			{
				AlfaWorkflowTemplate designTimeTemplate		    = (AlfaWorkflowTemplate) SelectedNode.Tag;
                AlfaWorkflowTemplate runtimeTemplate       	    = AlfaCore.AlfaWorkflowManager.ReadCurrentRunTimeTemplate(ms, designTimeTemplate.Reference);
				if (runtimeTemplate == null)
				{
					AlfaGui.ShowWarning("Template has not been activated yet");
					return;
				}
				
                bool res                                        = XmlSerializableUtils.Equals(designTimeTemplate, runtimeTemplate, true);
				AlfaGui.ShowInfo("Equals: " + res.ToString());
			}
			catch (Exception e)
			{
				Cursor										    = Cursors.Default;
				AlfaGui.ShowError(tree, e);
			}
		}
        
		/// <summary>
		/// Saves pending model changes first, and stops if that check fails. It stores the
		/// selection for restoring, then requires every start base class found in the model to have
		/// ID and Name properties, and then activates each template that is not already active
		/// together with the templates it uses. A failing class check throws before any template is
		/// activated.
		/// </summary>
		private void CmSetStateToActive(AlfaUniEntry entry)
		{
			try
			{
				if (!CheckAndSaveMMChanges())
					return;

				storedSelObj									= SelectedNode.Tag;
				TreeNode selNode								= null;
                AlfaWorkflowTemplateArray wfTmpls               = GetTemplates();
				// The same list goes to every activation call, so all of them share one record of
				// activated templates.
				QuanoLix.AlfaStrArray activatedTemplates		= new QuanoLix.AlfaStrArray();
                
                // Check the StartBaseClass of the templates
                foreach (AlfaWorkflowTemplate wfTmpl in wfTmpls)
                {
                    AlfaClass obj                               = ms.FindClassByName(wfTmpl.StartBaseClass);
                    bool bIDFound                               = false;
                    bool bNameFound                             = false;
                    if (obj != null)
                    {
                        // Start base classes not found in the model are not checked.
                        QuanoLix.AlfaStrArray prColl          = obj.GetGlobalPropertiesNames();
                        bIDFound                                = prColl.Contains("ID");
                        bNameFound                              = prColl.Contains("Name");
                        if (!bIDFound || !bNameFound)
                            throw new Exception(string.Format(AlfaCore.Tr.Translate("Only classes providing an ID and Name property may be used as the start base class of a workflow template. Please change your workflow template definition '{0}' before proceeding."), wfTmpl.Name));
                    }
                }

				foreach (AlfaCore.AlfaWorkflowTemplate wfTmpl in wfTmpls)
				{
                    // In design light mode private templates are skipped silently.
                    if (wfTmpl.IsPrivate() && IsDesignLightMode)
                        continue;

					if (!wfTmpl.IsActive)
					    ms.WorkflowManager.ActivateWorkflowTemplateWithUsedTemplates(wfTmpl, activatedTemplates);
					selNode                                     = FindNodeByTag(wfTmpl);
				    if (selNode != null)
					    SetNodeImage(selNode);
				}

				// Restore selection
				selNode											= FindNodeByTag(storedSelObj);
				if (selNode != null)
				    SetPropertyGridObject(selNode);

				AlfaCore.AlfaMMChangesTracker.SaveMMChangesTracking();
			}
			catch (Exception e)
			{
				Cursor											= Cursors.Default;
				AlfaGui.ShowError(tree, e);
			}
		}
        
		/// <summary>
		/// Same flow as activation: templates in any state are set to plan, private ones are
		/// skipped in design light mode, and the selection is then restored.
		/// </summary>
		private void CmSetStateToPlan(AlfaUniEntry entry)
		{
			try
			{
				if (!CheckAndSaveMMChanges())
					return;

				storedSelObj									= SelectedNode.Tag;
				TreeNode selNode								= null;
				AlfaWorkflowTemplateArray wfTmpls				= GetTemplates();
				foreach (AlfaCore.AlfaWorkflowTemplate wfTmpl in wfTmpls)
				{
                    if (wfTmpl.IsPrivate() && IsDesignLightMode)
                        continue;

					// The state is changed in the store through the Reference and then mirrored in
					// memory, so the picture below shows the new state.
					AlfaCore.AlfaWorkflowManager.SetStateToPlan(ms, wfTmpl.Reference);
					wfTmpl.State								= AlfaCore.AlfaWorkflowTemplate.States.Plan;
					selNode										= FindNodeByTag(wfTmpl);
				    if (selNode != null)
					    SetNodeImage(selNode);
				}

				// Restore selection
				selNode											= FindNodeByTag(storedSelObj);
				if (selNode != null)
				    SetPropertyGridObject(selNode);

				AlfaCore.AlfaMMChangesTracker.SaveMMChangesTracking();
			}
			catch (Exception e)
			{
				Cursor											= Cursors.Default;
				AlfaGui.ShowError(tree, e);
			}
        }

		/// <summary>
		/// Same flow as the plan command, setting templates to retired.
		/// </summary>
		private void CmSetStateToRetired(AlfaUniEntry entry)
		{
			try
			{
				if (!CheckAndSaveMMChanges())
					return;
                
				storedSelObj									= SelectedNode.Tag;
				TreeNode selNode								= null;
				AlfaWorkflowTemplateArray wfTmpls				= GetTemplates();
				foreach (AlfaCore.AlfaWorkflowTemplate wfTmpl in wfTmpls)
				{
                    if (wfTmpl.IsPrivate() && IsDesignLightMode)
                        continue;

					// The state is changed in the store through the Reference and then mirrored in
					// memory before the picture is refreshed.
					AlfaCore.AlfaWorkflowManager.SetStateToRetired(ms, wfTmpl.Reference);
					wfTmpl.State = AlfaCore.AlfaWorkflowTemplate.States.Retired;
					selNode										= FindNodeByTag(wfTmpl);
				    if (selNode != null)
					    SetNodeImage(selNode);
				}

				// Restore selection
				selNode										    = FindNodeByTag(storedSelObj);
				if (selNode != null)
				    SetPropertyGridObject(selNode);

				AlfaCore.AlfaMMChangesTracker.SaveMMChangesTracking();
			}
			catch (Exception e)
			{
				Cursor											= Cursors.Default;
				AlfaGui.ShowError(tree, e);
			}
		}

        /// <summary>
        /// In design light mode the state of a selected template may only be changed
        /// if it is not private and matches the design workspaces
        /// </summary>
        internal bool CanChangeState()
        {
            if (IsDesignLightMode)
            {
                // Root and group nodes hold no template in the Tag and fall through to true.
                AlfaWorkflowTemplate wfTmpl                     = SelectedNode.Tag as AlfaWorkflowTemplate;
                if (wfTmpl != null)
                    return !wfTmpl.IsPrivate() && ms.LicenseManager.IsMatchWorkspaces_Design(wfTmpl);
            }
            return true;
        }                

		/// <summary>
		/// For root and group nodes the entry stays enabled; for a template it is enabled unless
		/// the template is already active.
		/// </summary>
		private void CeSetToActive(AlfaUniEntry entry)
		{
			entry.Enabled									= true;
			if (SelectedNode.Tag is AlfaWorkflowTemplate)
			{
                AlfaWorkflowTemplate wfTmpl					= (AlfaWorkflowTemplate) SelectedNode.Tag;
                entry.Enabled								= wfTmpl.State != AlfaCore.AlfaWorkflowTemplate.States.Active;
			}
        }
        
		/// <summary>
		/// For a template, plan state is offered only when it is not already in plan state and its
		/// Reference is not empty.
		/// </summary>
		private void CeSetToPlan(AlfaUniEntry entry)
		{
			entry.Enabled									= true;
			if (SelectedNode.Tag is AlfaWorkflowTemplate)
			{
                AlfaWorkflowTemplate wfTmpl					= (AlfaWorkflowTemplate) SelectedNode.Tag;
                entry.Enabled								= wfTmpl.State != AlfaCore.AlfaWorkflowTemplate.States.Plan
                                                            && !wfTmpl.Reference.IsEmpty;
			}
        }
        
		/// <summary>
		/// For a template, retired state is offered only when it is not already retired and its
		/// Reference is not empty.
		/// </summary>
		private void CeSetToRetired(AlfaUniEntry entry)
		{
			entry.Enabled									= true;
			if (SelectedNode.Tag is AlfaWorkflowTemplate)
			{
                AlfaWorkflowTemplate wfTmpl					= (AlfaWorkflowTemplate) SelectedNode.Tag;
                entry.Enabled								= wfTmpl.State != AlfaCore.AlfaWorkflowTemplate.States.Retired
                                                            && !wfTmpl.Reference.IsEmpty;
			}
        }
        

        /// <summary>
        /// Brings an already open editor for the template to the front. Otherwise it gets or
        /// creates the cached diagram, rescans it with errors shown, and opens a new editor whose
        /// Tag is the template, which FindOpenedDiagram later matches.
        /// </summary>
        private void CmOpenDiagram(AlfaUniEntry anEntry)
		{
			AlfaWorkflowTemplate wfTmpl					    = (AlfaWorkflowTemplate) SelectedNode.Tag;

			// Open workflow template editor						
			AlfaWorkflowEditor view						    = FindOpenedDiagram(wfTmpl);
			if (view != null)
			{
				designManager.SelectDocument(view);
				return;
			}
			AlfaDiagram diagram							    = GetTemplateDiagram(wfTmpl);
			if (diagram != null)
			{
				diagram.DesignMode						    = true;
				RescanDiagram(diagram, true);

				view									    = new AlfaWorkflowEditor(diagram, GetDiagramRTE());
				view.Tag								    = wfTmpl;
				view.Name								    = wfTmpl.Name;
				designManager.AddDocument(view);
				view.FocusDiagram();
			}
		}

		/// <summary>
		/// Creates the runtime object and its print document on first use and returns the same
		/// instance afterwards.
		/// </summary>
		private AlfaDiagramRTE GetDiagramRTE()
		{
			if (diagramRTE == null)
			{
				diagramRTE									= new AlfaDiagramRTE(designManager);
				diagramRTE.PrintDoc							= new System.Drawing.Printing.PrintDocument();
			}
			return diagramRTE;
		}

		/// <summary>
		/// A template without a cached diagram gets one built from an empty XML string, which is
		/// then cached.
		/// </summary>
		private QuanoLix.AlfaDiagram GetTemplateDiagram(AlfaCore.AlfaWorkflowTemplate aTempl)
		{
			QuanoLix.AlfaDiagram diag					    = FindDiagram(aTempl);
			if (diag == null)
			{
				diag                                        = CreateDiagram("", aTempl);
				diagrams.Add(diag);
			}
			return diag;
		}

		/// <summary>
		/// Linear search comparing each diagram's SystemTag with the template by reference.
		/// </summary>
		private QuanoLix.AlfaDiagram FindDiagram(AlfaCore.AlfaWorkflowTemplate aTempl)
		{
			for (int i = 0; i < diagrams.Count; i++)
			{
				QuanoLix.AlfaDiagram diag				    = diagrams[i];
				if (diag.SystemTag == aTempl)
					return diag;
			}
			return null;
		}

        /// <summary>
        /// Builds a design-mode diagram for a template: state flag for hiding type names, portrait
        /// orientation, content from aDiagramXml, and a workflow design engine bound to this
        /// manager and the property grid.
        /// </summary>
        private QuanoLix.AlfaDiagram CreateDiagram(string aDiagramXml, AlfaCore.AlfaWorkflowTemplate aTempl)
		{
            QuanoLix.AlfaDiagram diag					    = new QuanoLix.AlfaDiagram(MS.DiagramManager, MS);
			diag.SetStateFlags(QuanoLix.AlfaDiagramState.HideTypeInName, true);
			diag.DesignMode								    = true;
            diag.AlwaysNotifyModified                       = true;
			diag.BaseReference							    = aTempl.Reference;

			// Toggled only when landscape, so each new diagram starts in portrait.
			if (diag.Landscape)
				diag.TogglePortraitLandscape();

			diag.ReadXml(aDiagramXml);
            // SystemTag and Name are set after ReadXml, so values in the XML cannot override them,
            // and FindDiagram can find the diagram by its template.
            diag.SystemTag                              = aTempl;
			diag.Name									= aTempl.Name;
            AlfaWorkflowDesignDiagramEngine engine      = new AlfaWorkflowDesignDiagramEngine(diag, this);
			engine.PropertyGrid							= propGrid as AlfaPropertyGrid;
			diag.Engine									= engine;
			diag.LayoutMode								= false;
			
            return diag;
        }

		/// <summary>
		/// Marks the diagram dirty so that Rescan rebuilds it; a failure is shown with its inner
		/// exception only when bShowError is true and is dropped otherwise.
		/// </summary>
		private void RescanDiagram(QuanoLix.AlfaDiagram aDiagram, bool bShowError)
		{
			try
			{
			    aDiagram.Dirty							    = true;
				aDiagram.Rescan();
			}
			catch (Exception e) 
			{
				if (bShowError)
				{
					e										= QuanoLix.ErrorState.GetInnerException (e);
					AlfaGui.ShowError(tree, e);
				}
			}
		}

		/// <summary>
		/// Disposes each cached diagram before emptying the cache.
		/// </summary>
		private void ClearDiagrams()
		{
			for (int i = 0; i < diagrams.Count; i++)
				diagrams[i].Dispose();
			diagrams.Clear();
		}

		/// <summary>
		/// Rescans the diagram only when an editor for the template is open; a failure is logged,
		/// and a visible editor is repainted immediately.
		/// </summary>
		private void RescanOpenedDiagram(AlfaCore.AlfaWorkflowTemplate aTemplate)
		{
			AlfaWorkflowEditor wfEditor					    = FindOpenedDiagram(aTemplate);
			if (wfEditor != null)
			{
				try
				{
					wfEditor.Diagram.Dirty					= true;
					wfEditor.Diagram.Rescan();
				}
				catch(Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.All, e.Message, e, false);
				}
				if (wfEditor.Visible)
				{
					wfEditor.Invalidate(true);
					wfEditor.Update();
				}
			}
		}

		/// <summary>
		/// Disposes and uncaches the template's diagram and reports an open editor to the design
		/// manager. When nothing is cached, nothing happens, even if an editor is open.
		/// </summary>
		private void DeleteTemplateDiagram(AlfaCore.AlfaWorkflowTemplate aTemplate)
		{
			QuanoLix.AlfaDiagram diag					    = FindDiagram(aTemplate);
			if (diag != null)
			{
				diag.Dispose();
				diagrams.Remove(diag);
				if (FindOpenedDiagram(aTemplate) != null)
				    designManager.ObjectDeleted(aTemplate);
			}
		}

		/// <summary>
		/// A template with an empty DiagramXml ends up without a cached diagram until
		/// GetTemplateDiagram creates one.
		/// </summary>
		private void UpdateTemplateDiagram(AlfaCore.AlfaWorkflowTemplate aTemplate)
		{
			// Delete existing diagram
			DeleteTemplateDiagram(aTemplate);
			// Create new
			if (aTemplate.DiagramXml != "")
			{
				QuanoLix.AlfaDiagram diag					= CreateDiagram(aTemplate.DiagramXml, aTemplate);
				if (diag != null)
					diagrams.Add(diag);
			}
		}

		/// <summary>
		/// Matches editors by their Tag reference to the template, as set in CmOpenDiagram.
		/// </summary>
		private AlfaWorkflowEditor FindOpenedDiagram(AlfaCore.AlfaWorkflowTemplate aTemplate)
		{
			for (int i = 0; i < designManager.Documents.Count; i++)
			{
                Control view					= (Control) designManager.Documents[i];
				if ((view is AlfaWorkflowEditor) && view.Tag == aTemplate)
					return (AlfaWorkflowEditor) view;
			}
			return null;
		}

		/// <summary>
		/// Renames the diagram object whose system tag is the step and writes the whole diagram
		/// back to the template's DiagramXml, so the stored XML follows the rename.
		/// </summary>
		private void UpdateDiagramStepName(AlfaCore.AlfaWorkflowStepTemplate aStep)
		{
			AlfaCore.AlfaWorkflowTemplate wfTmpl		    = aStep.WorkflowTemplate;
            QuanoLix.AlfaDiagram diag					    = FindDiagram(wfTmpl);
			if (diag != null)
			{
				QuanoLix.AlfaDiagramObject diagObj	    = diag.FindObjectBySystemTag(aStep);
				if (diagObj != null)
				{
					diagObj.DesignName						= aStep.Name;
					wfTmpl.DiagramXml						= diag.ToXmlString();
				}
			}
		}

		/// <summary>
		/// Only the cached diagram gets the new name; DiagramXml is not rewritten here.
		/// </summary>
		private void UpdateDiagramName(AlfaCore.AlfaWorkflowTemplate aTemplate)
		{
			QuanoLix.AlfaDiagram diag					    = FindDiagram(aTemplate);
			if (diag != null)
			{
				diag.Name								    = aTemplate.Name;
			}
		}

		/// <summary>
		/// Removes a step's node without touching the model; the template node becomes the
		/// selection only when the removed step was selected. Missing template or step nodes make
		/// it do nothing.
		/// </summary>
		public void DeleteWorkflowStepNode(AlfaCore.AlfaWorkflowTemplate aTemplate, AlfaCore.AlfaWorkflowStepTemplate aStep)
        {
            TreeNode templateNode			                = FindNodeByTag(aTemplate);
			if (templateNode == null)
				return;

            TreeNode stepNode                               = FindNodeByTag(templateNode.Nodes, aStep);
            if (stepNode == null)
				return;

			TreeNode selectNode								=  null;
			if (SelectedNode == stepNode)
				selectNode									= templateNode;

			BeginUpdate();
			stepNode.Remove();
			EndUpdate();

			if (selectNode != null)
				SelectedNode								= selectNode;
		}

		/// <summary>
		/// Adds a step node under its template without selecting anything; it does nothing when the
		/// template has no node.
		/// </summary>
		public void CreateStepNode(AlfaCore.AlfaWorkflowTemplate aTemplate, AlfaCore.AlfaWorkflowStepTemplate aStep)
		{
			TreeNode templateNode			                = FindNodeByTag(aTemplate);
			if (templateNode == null)
				return;

			BeginUpdate();
			CreateStepNode(templateNode, aStep, null);
			EndUpdate();
		}

		/// <summary>
		/// Relabels a step node from the step's current name; missing nodes make it do nothing.
		/// </summary>
		public void UpdateStepNode(AlfaCore.AlfaWorkflowTemplate aTemplate, AlfaCore.AlfaWorkflowStepTemplate aStep)
		{
			TreeNode templateNode			                = FindNodeByTag(aTemplate);
			if (templateNode == null)
				return;
	
            TreeNode stepNode                               = FindNodeByTag(templateNode.Nodes, aStep);
			if (stepNode == null)
				return;

			BeginUpdate();
			stepNode.Text					                = aStep.Name;
			EndUpdate();
		}

		/// <summary>
		/// Finds the step's condition folder whose check-type Tag equals aCheck.Type and adds a
		/// selected node for the check. Nothing is added when the step has no node or no matching
		/// folder.
		/// </summary>
		public void CreateWorkflowStepConditionNode(AlfaCore.AlfaWorkflowStepTemplate aStep, 
                                                                        AlfaCore.AlfaWorkflowCheck aCheck)
		{
			TreeNode stepNode				                = FindNodeByTag(aStep);
			if (stepNode == null)
				return;

			TreeNode condllNode				                = null;
			for (int i=0; i<stepNode.Nodes.Count; i++)
			{
				TreeNode condllNode2			            = stepNode.Nodes[i];
				// The type test comes before the cast, because the step's other children carry
				// event-type Tags.
				if (condllNode2.Tag != null && condllNode2.Tag is AlfaCore.AlfaWorkflowCheck.Types
					&& (AlfaCore.AlfaWorkflowCheck.Types) condllNode2.Tag == aCheck.Type)
				{
					condllNode								= condllNode2;
					break;
				}
			}

			if (condllNode == null)
				return;

			BeginUpdate();
			CreateCheckNode(condllNode, aCheck, aCheck);
			EndUpdate();
		}

		/// <summary>
		/// Finds the step's action folder whose event-type Tag equals the action's EventType and
		/// adds a node for the action. Nothing is added when the step has no node or no matching
		/// folder.
		/// </summary>
		public void CreateWorkflowStepActionNode(AlfaCore.AlfaWorkflowStepTemplate aStep, AlfaCore.AlfaWorkflowStepAction anAction)
        {
			TreeNode stepNode			                = FindNodeByTag(aStep);
			if (stepNode == null)
				return;

			TreeNode actionlNode		                = null;
			for (int i=0; i<stepNode.Nodes.Count; i++)
			{
				TreeNode actionlNode2		            = stepNode.Nodes[i];
				if (actionlNode2.Tag != null && actionlNode2.Tag is AlfaCore.AlfaWorkflowEvent.Types
					&& (AlfaCore.AlfaWorkflowEvent.Types) actionlNode2.Tag == anAction.EventType)
				{
					actionlNode				            = actionlNode2;
					break;
				}
			}

			if (actionlNode == null)
				return;

			BeginUpdate();
            TreeNode actionNode			                = actionlNode.Nodes.Add(anAction.ToString());
            actionNode.Tag				                = anAction;
			BuildStepActionNode(actionNode);
            // The new action node is selected inside the same update block.
            SelectedNode                                = actionNode;
			EndUpdate();
        }

		/// <summary>
		/// Searches the whole tree from the top-level nodes.
		/// </summary>
		private TreeNode FindNodeByTag(Object aTag)
		{
			return FindNodeByTag(Nodes, aTag);
		}

		/// <summary>
		/// Depth-first search comparing each Tag by reference; a node is tested before its
		/// children, and the first match wins.
		/// </summary>
		private TreeNode FindNodeByTag(TreeNodeCollection nodes, Object aTag)
		{
			for (int i=0; i<nodes.Count; i++)
			{
				TreeNode node							    = nodes[i];
				if (node.Tag == aTag)
					return node;
				if (node.Nodes.Count > 0)
				{
					TreeNode childNode						= FindNodeByTag(node.Nodes, aTag);
					if (childNode != null)
						return childNode;
				}
			}
			return null;
		}
	
		/// <summary>
		/// Copies the selected template through its XML into a new object named after it with a
		/// '_Copy' suffix, adjusted by GetWorkflowTemplateUniqueName when the name is taken. In
		/// design light mode the copy becomes private; it is then added to the collection and its
		/// node selected.
		/// </summary>
		private void CmCreateTemplateAsCopy(AlfaUniEntry anEntry)
		{
			try
			{
                AlfaWorkflowTemplate template		        = (AlfaWorkflowTemplate) SelectedNode.Tag;
                AlfaWorkflowTemplate wfTmpl				    = new AlfaWorkflowTemplate();
    			XmlSerializableUtils.Copy(template, "AlfaWorkflowTemplate", wfTmpl);
				wfTmpl.Name									= ms.WorkflowManager.DesignTimeTemplates.GetWorkflowTemplateUniqueName(wfTmpl.Name + "_Copy");
				if (IsDesignLightMode)
					wfTmpl.Accessibility					= AlfaAccessibility.Private;
				SetChanges(wfTmpl);
            
                ms.WorkflowManager.DesignTimeTemplates.Add(wfTmpl);
                CreateWorkflowTemplateNode(wfTmpl, wfTmpl);
			}
			catch (Exception e)
			{
				AlfaGui.ShowError(tree, e);
			}
		}

		/// <summary>
		/// Opens the migration dialog for the owning template. On OK, a template that had no
		/// definition before the dialog gets its migration node at the top, selected.
		/// </summary>
		private void CmOpenMigrationDef(AlfaUniEntry anEntry)
		{
			try 
			{
				AlfaCore.AlfaWorkflowTemplate wfTmpl			= GetCurrentTemplate(SelectedNode);
				// Checked before the dialog runs, so the node is added only when the template had
				// no definition beforehand.
				bool					newMigrationDef			= wfTmpl.UpdateInfo == null;

				AlfaWorkflowMigrationDlg dlg					= new AlfaWorkflowMigrationDlg(MS, wfTmpl, ms.WorkflowManager.DesignTimeTemplates);
				dlg.ShowDialog(tree);
				dlg.Dispose();

				if (dlg.DialogResult != DialogResult.OK)
					return;

				if (newMigrationDef)
				{
					// Create migration definition node
					TreeNode templateNode			= GetCurrentTemplateNode(SelectedNode);
					CreateUpdateInfoNode(templateNode, wfTmpl.UpdateInfo);
				}
			}
            catch (Exception e)
			{
				AlfaGui.ShowError(tree, e);
			}
		}

        /// <summary>
        /// Create is enabled only while the owning template has no migration definition.
        /// </summary>
        private void CeMigrationDefEnabler(AlfaUniEntry entry)
		{
            AlfaCore.AlfaWorkflowTemplate wfTmpl			    = GetCurrentTemplate(SelectedNode);
            entry.Enabled								        = wfTmpl.UpdateInfo == null;
		}

		/// <summary>
		/// Loads a migration definition from a file onto the selected template after checking that
		/// its SourceTemplate equals the template name and asking for confirmation. When the file
		/// holds several definitions, the last one read wins.
		/// </summary>
		private void CmReadMigrationDef(AlfaUniEntry anEntry)
		{
			try 
			{
				OpenFileDialog dlg							    = new System.Windows.Forms.OpenFileDialog();
				dlg.Filter									    = AlfaCore.Tr.Translate("XML files") + "(*.xml)|*.xml";
				dlg.CheckFileExists							    = true;
				dlg.RestoreDirectory						    = true;
				dlg.Multiselect								    = false;

				DialogResult res							    = dlg.ShowDialog();
                dlg.Dispose();

				if (res != DialogResult.OK)
					return;

                AlfaCore.AlfaWorkflowTemplateUpdateInfo readCST	= null;

				XmlReader reader							    = null;
				try
				{
					System.IO.FileInfo info					    = new System.IO.FileInfo(dlg.FileName);
					XmlTextReader textReader				    = new XmlTextReader(info.OpenRead());
					// With no resolver, the reader fetches no external DTDs or entities referenced
					// by the file.
					textReader.XmlResolver					    = null;
					reader									    = textReader;
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name == AlfaCore.AlfaWorkflowTemplateUpdateInfo.XMLTAG)
							{
							    readCST						    = new AlfaCore.AlfaWorkflowTemplateUpdateInfo();
							    readCST.ReadXml(reader);
							}
						}
					}
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
				
				// A file without any migration element throws here, before the template is
				// touched.
				if (readCST == null)
					throw new Exception(Tr.Translate("The XML file you have selected is not a valid migration definition. Please contact your system administrator for further instructions."));

                AlfaCore.AlfaWorkflowTemplate wfTmpl			= (AlfaCore.AlfaWorkflowTemplate) SelectedNode.Tag;
				
				// Compares the file's source name with the template name exactly, so a definition
				// read for another template is refused.
				if (readCST.SourceTemplate != wfTmpl.Name)
					throw new Exception(Tr.Translate("The name of the selected workflow template is not equal to the name defined in the XML file."));

				bool newMigrationDef						    = wfTmpl.UpdateInfo == null;

				string question								    = "";

				if (newMigrationDef)
					question								    = Tr.Translate("Are you sure that you want to read the migration definition?");
				else
					question								    = Tr.Translate("Are you sure that you want to update the migration definition?");

				if (!AlfaGui.ShowWarningYesNo(question))
					return;

				wfTmpl.UpdateInfo							= readCST;
				SetChanges(wfTmpl);

				// Create node
				BeginUpdate();
				// Removes an existing migration node, which CreateUpdateInfoNode always places
				// first, before the new one is inserted at index 0.
				if (SelectedNode.Nodes != null 
					&& SelectedNode.Nodes.Count > 0 
                    && SelectedNode.Nodes[0].Tag is AlfaCore.AlfaWorkflowTemplateUpdateInfo)
					SelectedNode.Nodes[0].Remove();
				CreateUpdateInfoNode(SelectedNode, wfTmpl.UpdateInfo);
				EndUpdate();

				question										= "";

				if (newMigrationDef)
					question									= Tr.Translate("The migration definition has been successfully read.");
				else
					question									= Tr.Translate("The migration definition has been successfully updated.");

				AlfaGui.ShowInfo(question);
			}
            catch (Exception e)
			{
				AlfaGui.ShowError(tree, e);
			}
		}
	}
}
