/*
 * Drives design-time editing of a workflow diagram and keeps the workflow template (wfTemplate)
 * and the tree manager (wfTree) in step with each edit. InitResources loads cursors and bitmaps
 * from embedded resources, and CreateDiagramButtons builds a toolbar from them: one step-item
 * button and three link buttons. Creating a step node creates a new step template and stores it in
 * the node's SystemTag. Creating a link writes the target step's name into the source step's next,
 * refuse or expire slot, and deleting either one reverses this after a yes/no prompt. Move
 * handlers let objects leave or join only aggregate groups, property-grid edits to a step flow
 * back into template, diagram and tree, and the context menu offers text boxes plus, for plan
 * templates, conditions and actions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using QuanoLix;
using AlfaCore;
using PrideRen;
using BellaTra;
using ZendeLin;

namespace AlfaDesign
{
	/// <summary>
	/// Physical workflow diagram design engine.
	/// </summary>
	public partial class AlfaWorkflowDesignDiagramEngine : AlfaWorkflowDiagramEngine
	{

		#region Protected attributes
		/// <summary>
		/// Set only through the write-only PropertyGrid property; while it is null,
		/// GetObjectDescriptor returns no descriptor.
		/// </summary>
		protected AlfaPropertyGrid	propertyGrid;
		/// <summary>
		/// Mirrors the template in a tree; every template change made here is followed by a
		/// matching tree call or a SetChanges mark.
		/// </summary>
		protected WorkflowTreeManager wfTree;

		/// <summary>
		/// Filled by InitResources and handed to the create actions: the step cursor goes to the
		/// item action and the link cursor to all three link actions. Either stays null when its
		/// resource is not found.
		/// </summary>
		protected Cursor	  wfStepCursor;
		protected Cursor	  wfLinkCursor;
		/// <summary>
		/// Toolbar bitmaps with white made transparent; null when the resource is missing, in which
		/// case CreateActionCompositeImage yields null too.
		/// </summary>
		protected Image	  wfStepImage;
		protected Image	  wfSequenceFlowImage;
		protected Image	  wfToRefuseStepImage;
		protected Image	  wfToExpireStepImage;
		/// <summary>
		/// Refilled by CreateDiagramButtons and returned as-is by GetAvailableButtons, so callers
		/// see the same array instance.
		/// </summary>
		private AlfaButtonArray buttons = new AlfaButtonArray();
		#endregion

		#region Constructors
		public AlfaWorkflowDesignDiagramEngine(AlfaDiagram aDiagram, WorkflowTreeManager aTree) : base(aDiagram)
		{
			// Stored before InitEvents runs, so anything that runs during InitEvents can already
			// reach the tree.
			this.wfTree = aTree;
			InitEvents();
		}

		public AlfaPropertyGrid PropertyGrid { set { propertyGrid = value;} }

		#endregion

		#region Init methods
		/// <summary>
		/// Each field is null-checked because the resource helpers return null for a missing
		/// resource.
		/// </summary>
		protected override void DisposeResources()
		{
			if (wfStepCursor != null) wfStepCursor.Dispose();
			if (wfLinkCursor != null) wfLinkCursor.Dispose();
			if (wfStepImage != null) wfStepImage.Dispose();
			if (wfSequenceFlowImage != null) wfSequenceFlowImage.Dispose();
			if (wfToRefuseStepImage != null) wfToRefuseStepImage.Dispose();
			if (wfToExpireStepImage != null) wfToExpireStepImage.Dispose();
		}

		protected override void InitResources()
		{
			// Base resources load first, then the workflow cursors and bitmaps;
			// CreateDiagramButtons reads these fields, so buttons built before this have null
			// images and cursors.
			base.InitResources();
			wfStepCursor = CreateResourceCursor("WFStep"); 
			wfLinkCursor = CreateResourceCursor("WFLink"); 
			wfStepImage = CreateResourceImage("WFStep"); 
			wfSequenceFlowImage = CreateResourceImage("WFSequenceFlow"); 
			wfToRefuseStepImage = CreateResourceImage("WFToRefuseStep");  
			wfToExpireStepImage = CreateResourceImage("WFToExpireStep"); 
		}

		/// <summary>
		/// Builds the manifest name "&lt;assembly name&gt;.Resources.&lt;name&gt;.cur"; for an
		/// assembly named AlfaDesign and "WFLink" it asks for "AlfaDesign.Resources.WFLink.cur".
		/// GetType() picks the assembly of the runtime type, so a subclass in another assembly
		/// looks in its own resources.
		/// </summary>
		private Cursor CreateResourceCursor(string aName)
		{
			System.Reflection.Assembly assembly = this.GetType().Assembly;
			string assemblyName = assembly.GetName().Name;
			string tempIconFile = "";
			tempIconFile =  assemblyName + ".Resources." + aName + ".cur";
			System.IO.Stream iconStream = assembly.GetManifestResourceStream(tempIconFile);
			if (iconStream != null)
			{
				return new Cursor(iconStream);
			}
			return null;
		}

		/// <summary>
		/// Same lookup with a ".bmp" suffix; MakeTransparent(Color.White) turns every pure-white
		/// pixel transparent.
		/// </summary>
		private Image CreateResourceImage(string aName)
		{
			System.Reflection.Assembly assembly = this.GetType().Assembly;
			string assemblyName = assembly.GetName().Name;
			string tempIconFile = "";
			tempIconFile =  assemblyName + ".Resources." + aName + ".bmp";
			System.IO.Stream iconStream = assembly.GetManifestResourceStream(tempIconFile);
			if (iconStream != null)
			{
				Bitmap result = new Bitmap(iconStream);
				result.MakeTransparent(Color.White);
				return result;
			}
			return null;
		}


		#endregion

		#region Base implementation
		public override void CreateDiagramButtons()
		{		
			// Clearing first lets this run repeatedly without duplicating buttons; the group
			// button co is added at once, so it stays even if the method returns early.
			buttons.Clear();

			AlfaButton co = new AlfaButton();
			buttons.Add(co);

			AlfaDiagramManager dm = (AlfaDiagramManager) diagram.DiagramManager;
			AlfaDiagramObjectActionArray acts = new AlfaDiagramObjectActionArray();
			dm.ObjectProvider.GetObjectCreateActions(ref acts);
			// Direct casts: an action under either name that is not an image action throws
			// InvalidCastException. If either action is missing, only the empty group button
			// remains.
			AlfaDiagramObjectImageAction imgItemAction = (AlfaDiagramObjectImageAction)acts.FindByName("User Item");
			AlfaDiagramObjectImageAction imgLinkAction = (AlfaDiagramObjectImageAction)acts.FindByName("User Link");
			if (imgItemAction == null || imgLinkAction == null) return;

			// Ids are numbered in creation order: B_0 step, B_1 SequenceFlow, B_2 ToRefuseStep,
			// B_3 ToExpireStep.
			int i = 0;
			AlfaButton b;
			b = CreateItemButton(co, "Step", Tr.Translate("Workflow Step"), wfStepImage); b.Id = "B_"+(i);i++;
			// These link names are the same strings that CreateConnection and DeleteConnection
			// switch on through the link's ItemName; a name not listed there reaches their default
			// case and the edit is refused.
			b = CreateLinkButton(co, "SequenceFlow", Tr.Translate("To Next Step"), wfSequenceFlowImage); b.Id = "B_"+(i);i++;
			b = CreateLinkButton(co, "ToRefuseStep", Tr.Translate("To Refuse Step"), wfToRefuseStepImage); b.Id = "B_"+(i);i++;
			b = CreateLinkButton(co, "ToExpireStep", Tr.Translate("To Expire Step"), wfToExpireStepImage); b.Id = "B_"+(i);i++;
			
		}

		/// <summary>
		/// Builds a step-creation action from the provider's user-item action and hangs a child
		/// button under the group. Button and action reference each other through Tag and Button.
		/// </summary>
		private AlfaButton CreateItemButton(AlfaButton aGroupButton, string aName, string aCaption, Image anImage)
		{
			AlfaDiagramUserItemCreateAction act = new AlfaDiagramUserItemCreateAction(ms.DiagramManager.ObjectProvider.GetUserItemCreateAction());
			act.GroupName = "WorkflowItems";
			act.ObjectName = aName;
			act.Image = anImage;
			act.Operations = InstOperations.Add;
			act.Cursor = wfStepCursor;

			AlfaButton b = aGroupButton.CreateChildButton();

			b.Name = act.Name;
			b.Caption = aCaption;
			b.Tag = act;
			b.Image = act.Image;
			b.Operation = ButtonOperation.None;
			act.Button = b;

			return b;
		}

		/// <summary>
		/// Same as CreateItemButton, but wraps the provider's user-link action and uses the link
		/// cursor.
		/// </summary>
		private AlfaButton CreateLinkButton(AlfaButton aGroupButton, string aName, string aCaption, Image anImage)
		{
			AlfaDiagramUserLinkCreateAction act = new AlfaDiagramUserLinkCreateAction(ms.DiagramManager.ObjectProvider.GetUserLinkCreateAction());
			act.GroupName = "WorkflowItems";
			act.ObjectName = aName;
			act.Image = anImage;
			act.Operations = InstOperations.Add;
			act.Cursor = wfLinkCursor;

			AlfaButton b = aGroupButton.CreateChildButton();

			b.Name = act.Name;
			b.Caption = aCaption;
			b.Tag = act;
			b.Image = act.Image;
			b.Operation = ButtonOperation.None;
			act.Button = b;

			return b;
		}

		/// <summary>
		/// Returns null when no small icon has that name.
		/// </summary>
		private Image GetIconImage(string anIconName)
		{
			Image result = null;
			AlfaIcon icon = ms.IconManager.SmallIcons.FindByName(anIconName);
			if (icon != null)
			{
				result = icon.Image;
			}
			return result;
		}

		protected override Bitmap CreateActionCompositeImage(Image actionImage, InstOperations op)
		{	
			if (actionImage != null)
			{
				return AlfaImageUtils.GetCompositeImage(actionImage, op);
			}
			return null;
		}

		public override AlfaButtonArray GetAvailableButtons() 
		{
			return buttons;
		}

		/// <summary>
		/// Eleven standard shape names offered alongside the workflow buttons.
		/// </summary>
		public override AlfaStrArray GetAvailableStandardItems()
		{
			AlfaStrArray result = new AlfaStrArray();
			result.Add("Rectangle");
			result.Add("Rhomb");
			result.Add("Triangle");
			result.Add("Arrow Rectangle");
			result.Add("Double Arrow Rectangle");
			result.Add("Ellipse");
			result.Add("Circle");
			result.Add("Text Box");
			result.Add("Line");
			result.Add("Polygon");
			result.Add("Pool");
			return result;
		}
		#endregion

		#region Specific implementation
		private void OnValidatingMove(object sender, AlfaDiagramObjectBoxEventArgs e)
		{ 			

			AlfaDiagramObject item = e.Item;
			// Only group items that already have an owner are checked; every other move is
			// approved.
			bool ok = true;

			//checking if groupitem moving is allowed
			if (item.IsGroupItem)
			{
				AlfaDiagramObject grOwnerNew;
				AlfaDiagramObject grOwnerOld = item.GroupOwner;
				if (grOwnerOld != null)
				{
					bool oldGroupItemTouch = grOwnerOld.Touches(e.Box);
					grOwnerNew = FindGroupOwner(item,e.Box);
					// Reduces to: the item leaves when its new box no longer touches the old
					// owner, or when a different owner is found that is nested inside the old one.
					if ((grOwnerNew != null && grOwnerNew != grOwnerOld && (!oldGroupItemTouch || grOwnerNew.HasGroupParent(grOwnerOld)))||!oldGroupItemTouch) 
					{
						// A CannotLeaveGroup item can never be moved out. Otherwise the old group
						// must release it, and a new group, if any, must accept it.
						if ((item.CheckPersistentFlags(AlfaDiagramObjectPersistentState.CannotLeaveGroup)))
						{
							ok = false;
						}
						else
						{
							ok = CanLeaveGroup(grOwnerOld, item);
							if (ok && grOwnerNew != null)
							{
								if (!item.CanComeInGroup) ok = false;
								else ok = CanComeInGroup(grOwnerNew,item);
							}
						}
					}
				}
			}
			e.OK = ok;
		}

		private void OnEndMove(object sender, AlfaDiagramObjectEventArgs e) 
		{
			// Group items are re-checked against their owner; free items that may join a group are
			// adopted by the group found at their rectangle if that group accepts them.
			AlfaDiagramObject item = e.Item;
			//state changed
			if (item.IsGroupItem) GroupItemChanged(item);

			if (!item.IsGroupItem)
			{
				AlfaDRect rect = item.OccupiedRectangle();
				if (item.CanComeInGroup)
				{
					AlfaDiagramObject grOwnerNew = FindGroupOwner(item,rect); 
					if (grOwnerNew != null && CanComeInGroup(grOwnerNew,item))
					{
						grOwnerNew.AddGroupItem(item);
					}
				}
			}
		}

		private void OnGroupItemChanged(object sender, AlfaDiagramObjectEventArgs e)
		{
			AlfaDiagramObject item = e.Item;
			GroupItemChanged(item);
		}

		/// <summary>
		/// Runs the same leave test as OnValidatingMove, but on the item's current rectangle. A
		/// leaving item is removed unless flagged CannotLeaveGroup; an item that stays but sticks
		/// out makes the owner grow instead.
		/// </summary>
		private void GroupItemChanged(AlfaDiagramObject anObject)
		{
			AlfaDiagramObject grOwner = anObject.GroupOwner;
			if (grOwner == null)
			{
				return;
			}

			AlfaDRect grOwnerRect = grOwner.OccupiedRectangle();
			AlfaDRect itemRect = anObject.OccupiedRectangle();
			AlfaDiagramObject grNewOwner = FindGroupOwner(anObject,itemRect); 
			bool groupItemTouch = grOwnerRect.Touches(itemRect);
			if ((grNewOwner != null && grNewOwner != grOwner && (!groupItemTouch || grNewOwner.HasGroupParent(grOwner)))||!groupItemTouch)
			{
				//Only move if not set as no out movement
				if (anObject.CheckPersistentFlags(AlfaDiagramObjectPersistentState.CannotLeaveGroup)) return;
				grOwner.RemoveGroupItem(anObject);
			}
			else 
			{
				if (!grOwnerRect.Contains(itemRect))
				{
					// The item's full rectangle, inflated by one unit, is merged with the owner's
					// rectangle so the owner encloses it again.
					AlfaDRect rect = anObject.FullOccupiedRectangle();
					rect.Inflate(1 , 1);
					grOwnerRect = grOwnerRect | rect;

					// Called both before and after SetPosition, so it runs with the owner's old
					// position and with its new one.
					grOwner.AddBackUpdateRectangles();
					grOwner.SetPosition(grOwnerRect, true);
					grOwner.AddBackUpdateRectangles();
				}
			}
		}

		protected override bool CanLeaveGroup(AlfaDiagramObject group, AlfaDiagramObject anObject)
		{
			// Only aggregate groups release members; the object itself is not consulted.
			if (group.IsAggregate) return true;
			return false;
		}

		public override bool CanComeInGroup(AlfaDiagramObject group, AlfaDiagramObject anObject)
		{ 
			// Only aggregate groups accept members; the object itself is not consulted.
			if (group.IsAggregate) return true;
			return false;
		}

		public override void OnCreating(object sender, AlfaDiagramObjectActionEventArgs e) 
		{
			// Links must pass CreateConnection. User items get their group owner and a template
			// step; any other object is approved unchanged.
			AlfaDiagramObject item = e.Item;
			bool ok = true;
			if (item is AlfaDiagramUserLink)
			{
				ok = CreateConnection((AlfaDiagramUserLink)item);
			}
			else if (item is AlfaDiagramUserItem)
			{
				AlfaDiagramUserItem userItem = (AlfaDiagramUserItem)item;
				AlfaDRect rect = item.OccupiedRectangle();
				AlfaDiagramObject grOwnerNew = FindGroupOwner(item,rect);
				if (grOwnerNew != null)
				{
					// The owner is set before CreateNode, but AddGroupItem waits until creation
					// succeeds, so a refused item never joins the group.
					item.GroupOwner = grOwnerNew;
				}
				// The item is typed as a diagram object, not as a node, so it is cast to one.
				ok = CreateNode((AlfaDiagramNode)item);
				if (ok && item.GroupOwner != null) item.GroupOwner.AddGroupItem(item);
			}

			e.OK = ok;
		}

		public override void OnCreated(object sender, AlfaDiagramObjectEventArgs e) 
		{
			AlfaDiagramObject item = e.Item;
			// Only links and existing step nodes mark the diagram dirty and trigger a rescan;
			// plain shapes do not.
			if (item.IsLink || this.IsExistingStepNode(item))
			{
				diagram.Dirty = true;
				RescanDiagram();
			}
		}

		/// <summary>On deleting object</summary>
		private void OnDeleting(object sender, AlfaDiagramObjectEventArgs e) 
		{
			// Mirrors OnCreating: links go through DeleteConnection, user items through
			// DeleteNode, and anything else may be deleted.
			AlfaDiagramObject item = e.Item;
			bool ok = true;
			if (item is AlfaDiagramUserLink)
			{
				ok = DeleteConnection((AlfaDiagramUserLink)item);
			}
			else if (item is AlfaDiagramUserItem)
			{
				AlfaDiagramUserItem userItem = (AlfaDiagramUserItem)item;
				ok = DeleteNode(userItem);
			}

			e.OK = ok;
		}

		private bool DeleteConnection(AlfaDiagramUserLink aLink)
		{		
			// Answering no cancels the deletion. Links whose ends are not both steps are then
			// deleted with no template change.
			if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the connection?"))) return false;

			AlfaWorkflowStepTemplate stepFrom = this.GetWorkflowStep(aLink.From);
			AlfaWorkflowStepTemplate stepTo = this.GetWorkflowStep(aLink.To);
			if (stepFrom == null || stepTo == null) return true;

			String linkType = aLink.ItemName;
			switch (linkType)
			{
				case "SequenceFlow": stepFrom.NextStepNames.Remove(stepTo.Name); break;
				// Clearing to "" frees the slot: CreateConnection treats "" as not yet defined, so
				// a new refuse or expire link can be drawn.
				case "ToRefuseStep":  stepFrom.RefuseStepName = ""; break;
				case "ToExpireStep":  stepFrom.ExpireStepName = ""; break;
				// Unknown link kinds are refused, so the diagram never loses a link the template
				// cannot account for.
				default: return false;
			}
			return true;
		}

		private bool DeleteNode(AlfaDiagramUserItem anItem)
		{
			// Non-step items are deleted without a prompt. Steps are removed from the template
			// first, then from the tree, and the change is marked.
			AlfaWorkflowStepTemplate wfStep = this.GetWorkflowStep(anItem);
			if (wfStep == null) return true;

			if (!AlfaGui.ShowWarningYesNo(Tr.Translate("Would you like to delete the workflow step?"))) return false;

			//*** ADDED CODE TO UPDATE WFTEMPLATE
			wfTemplate.DeleteStepTemplate(wfStep);
			wfTree.DeleteWorkflowStepNode(wfTemplate,wfStep);
			wfTree.SetChanges(wfTemplate);
			return true;
		}

		private void OnDeleted(object sender, EventArgs e)
		{
			// Runs after any deletion, whether or not the object was a step or link.
			diagram.Dirty = true;
			RescanDiagram();
		}

		private void OnActivated(object sender, AlfaDiagramCommonEventArgs e) 
		{

		}

		private void OnDeactivated(object sender, AlfaDiagramCommonEventArgs e) 
		{

		}

		private void OnActivatingObject(object sender, AlfaDiagramCommonObjectEventArgs e) 
		{

		}

		private void OnFillingPopupMenu(object sender, AlfaDiagramCommonObjectEventArgs e) 
		{
			// Every diagram object gets Attach Text Box; bitmaps stop there. Step items in a plan
			// template also get pre/post-condition entries and a submenu with four action kinds.
			// Each entry's Tag holds the object so the click handler can read it back.
			object item = e.Item;
			if (item == null) return;
			if (!(item is AlfaDiagramObject)) return;

			AlfaDiagramObject o = (AlfaDiagramObject)item;

			// Argument is cast directly, so a menu other than a ContextMenuStrip throws.
			ContextMenuStrip popupMenu = (ContextMenuStrip)e.Argument;

			object owner = (diagram.State.Owner as Control).Parent;
			
			AlfaDesignMenuItem menuItem = null;
			popupMenu.Items.Add(new AlfaDesignMenuSeparator());
			menuItem = new AlfaDesignMenuItem("AttachTextBox", Tr.Translate("Attach Text Box") + "...", owner);
			menuItem.Click += this.CmAttachTextBox;
			menuItem.Tag = o;
			popupMenu.Items.Add(menuItem);

			if (o is AlfaDiagramBitmap) return;

			if (o is AlfaDiagramUserItem)
			{
				if (o.SystemTag != null && o.SystemTag is AlfaWorkflowStepTemplate && wfTemplate.IsPlan)
				{
					popupMenu.Items.Add(new AlfaDesignMenuSeparator());

					menuItem = new AlfaDesignMenuItem("newCheck", "Add New PRE-Condition", owner);
					menuItem.Click += this.CmCreatePrecondition;
					menuItem.Tag = o;
					popupMenu.Items.Add(menuItem);
					menuItem = new AlfaDesignMenuItem("newCheck", "Add New POST-Condition", owner);
					menuItem.Click += this.CmCreatePostcondition;
					menuItem.Tag = o;
					popupMenu.Items.Add(menuItem);

					popupMenu.Items.Add(new AlfaDesignMenuSeparator());
					AlfaDesignMenuItem menuItemActions = new AlfaDesignMenuItem("newAction", Tr.Translate("Create New Action"), owner);
					popupMenu.Items.Add(menuItemActions);
					menuItem = new AlfaDesignMenuItem("newAct1", Tr.Translate("Action On Entered Step"), owner);
					menuItem.Click += this.CmCreateActionOnEnterStep;
					menuItem.Tag = o;
					menuItemActions.DropDownItems.Add(menuItem);
					menuItem = new AlfaDesignMenuItem("newAct2", Tr.Translate("Action On Refused Step"), owner);
					menuItem.Click += this.CmCreateActionOnRefuseStep;
					menuItem.Tag = o;
					menuItemActions.DropDownItems.Add(menuItem);
					menuItem = new AlfaDesignMenuItem("newAct3", Tr.Translate("Action On Expired Step"), owner);
					menuItem.Click += this.CmCreateActionOnStepExpired;
					menuItem.Tag = o;
					menuItemActions.DropDownItems.Add(menuItem);
					menuItem = new AlfaDesignMenuItem("newAct4", Tr.Translate("Action On Exited Step"), owner);
					menuItem.Click += this.CmCreateActionOnExitStep;
					menuItem.Tag = o;
					menuItemActions.DropDownItems.Add(menuItem);
				}
			}
		}

		/// <summary>On creating link</summary>
		private bool CreateConnection(AlfaDiagramUserLink aLink)
		{		
			// Both ends must exist and both must be step nodes. Every check runs before the
			// template is touched, so a refused link leaves the template unchanged.
			if (aLink.From == null || aLink.To == null) return false;

			if (!IsExistingStepNode(aLink.From) || !IsExistingStepNode(aLink.To)) return false;

			AlfaWorkflowStepTemplate stepFrom = this.GetWorkflowStep(aLink.From);
			AlfaWorkflowStepTemplate stepTo = this.GetWorkflowStep(aLink.To);

			String linkType = aLink.ItemName;
			switch (linkType)
			{
				case "SequenceFlow": 
					// A step may have many next steps but not the same one twice.
					if (stepFrom.NextStepNames.Contains(stepTo.Name))
					{
						SetError(Tr.Translate("Connection already exists")) ;
						return false;
					}
					break;
				case "ToRefuseStep": 
					// A step holds at most one refuse target and one expire target; "" means not
					// set.
					if (stepFrom.RefuseStepName != "")
					{
						SetError(Tr.Translate("The refuse workflow step has already been defined.")) ;
						return false;
					}
					break;
				case "ToExpireStep": 
					if (stepFrom.ExpireStepName != "")
					{
						SetError(Tr.Translate("An expiration step has already been defined for the workflow step.")) ;
						return false;
					}
					break;
				default: return false;
			}


			#region STEP TEMPLATE CREATION

			// No default case is needed: unknown kinds already returned false above.
			switch (linkType)
			{
				case "SequenceFlow": stepFrom.NextStepNames.Add(stepTo.Name); break;
				case "ToRefuseStep": stepFrom.RefuseStepName = stepTo.Name;  break;
				case "ToExpireStep": stepFrom.ExpireStepName = stepTo.Name;  break;
			}
			#endregion
			return true;
		}

		/// <summary>On creating node</summary>
		private bool CreateNode(AlfaDiagramNode aNode)
		{

			// Non-step nodes are accepted without a template entry.
			if (!IsStepDiagramNode(aNode)) return true;

			AlfaWorkflowStepTemplate wfStep = wfTemplate.CreateNewStep();
			// SystemTag is how the other handlers find the step of a diagram object, and
			// DesignName shows the step's generated name.
			aNode.SystemTag = wfStep;
			aNode.DesignName = wfStep.Name;

			//*** ADDED CODE TO BUILD THE STEP TREE
			wfTree.CreateStepNode(wfTemplate, wfStep);

			return true;
		}

		private void RescanDiagram()
		{
			// Errors from an exception or set by Rescan itself are reported the same way. The
			// state is cleared before the dialog, so no error stays recorded afterwards.
			diagram.ErrorState.Clear();
			try
			{
				diagram.Rescan();
			}
			catch(Exception ex)
			{
				diagram.ErrorState.Set(ex, AppError.Error);
			}
			if (diagram.ErrorState.IsError)
			{
				string msg = diagram.ErrorState.Message;
				diagram.ErrorState.Clear();
				AlfaGui.ShowError(msg);
			}
		}
		
		protected override void RescanStepNodes(AlfaDiagramObjectArray stepNodes)
		{
			// Delegates to the base class's template-node rescan.
			base.RescanStepTemplateNodes(stepNodes);
		}

		#region Error managment
		protected void SetError(string msg) 
		{
			// Records the message on the diagram and also shows it in a dialog.
			diagram.ErrorState.SetError(msg);
			AlfaGui.ShowError(msg);
		}

		protected void SetError(Exception ex)
		{
			// The innermost exception is recorded and its message shown.
			ex = QuanoLix.ErrorState.GetInnerException(ex);
			diagram.ErrorState.Set(ex, AppError.Error);
			AlfaGui.ShowError(ex.Message);
		}
		#endregion

		//PropertyGrid management
		public override object GetObjectDescriptor(object anObject)
		{
			// Links get an empty descriptor, step-tagged objects a step descriptor, and the
			// diagram a general descriptor with name and header/footer members hidden; everything
			// else yields null.
			if (propertyGrid == null) return null;
			if (anObject is AlfaDiagramObject)
			{
				AlfaDiagramObject item = (AlfaDiagramObject)anObject;
				if (item is AlfaDiagramUserLink)
				{
					AlfaEmptyObjDescriptor emptyDsc = new AlfaEmptyObjDescriptor(propertyGrid);
					return emptyDsc ;
				}
				if (item.SystemTag != null)
				{
					if (item.SystemTag is AlfaWorkflowStepTemplate)
					{
						AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)item.SystemTag;

						// A step whose name is no longer in the template leaves a stale tag; it is
						// dropped so later lookups skip this object.
						if (wfTemplate.StepTemplates.FindByName(wfStep.Name) == null)
						{
							item.SystemTag = null;
							return null;
						}
						
						AlfaWorkflowStepDescriptor wfStepDsc = new AlfaWorkflowStepDescriptor(propertyGrid, wfStep);
						// Each call builds a new descriptor and subscribes OnMemberChanged to it.
						wfStepDsc.OnMemberChangeEvent +=  this.OnMemberChanged;
						return wfStepDsc;
					}
				}
			}
			else if (anObject is AlfaDiagram)
			{
				AlfaGeneralDiagramDescriptor generalDiagramDsc = new AlfaGeneralDiagramDescriptor(propertyGrid, (AlfaDiagram)anObject);
				//hide the name
				generalDiagramDsc.HideNameMember();
				//heide header footer attributes
				generalDiagramDsc.HideHeaderFooterAttributesMembers();
				return generalDiagramDsc;
			}

			return null;
		}

		public void OnMemberChanged(object sender, AlfaDEventArgs e)
		{
			if (this.propertyGrid.SelectedObject != null)
			{
				// The selected object is cast directly to AlfaObjDescriptor, and only step
				// descriptors are handled.
				AlfaObjDescriptor lD = (AlfaObjDescriptor)this.propertyGrid.SelectedObject;
				if (lD.BaseObject is AlfaWorkflowStepTemplate)
				{
					
					AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)lD.BaseObject;
					if (e.Property.Name == "Name")
					{
						// On a rename the template gets the old name, the diagram object found by
						// tag shows the new name, and the tree node is updated.
						String oldName = (String)e.OldValue;
						wfTemplate.RescanStepName(wfStep, oldName);
						AlfaDiagramObject diagramObj = diagram.FindObjectBySystemTag(wfStep);
						if (diagramObj != null) diagramObj.DesignName = wfStep.Name;
						diagram.Modified = true;
						wfTree.UpdateStepNode(wfTemplate, wfStep);	
					}
					// Any member change, renamed or not, rescans, repaints the owner control and
					// marks the template changed.
					diagram.Dirty = true;
					RescanDiagram();
					(diagram.State.Owner as Control).Invalidate();
					wfTree.SetChanges(wfTemplate);
				}
			}
		}

		protected void OnDiagramChanged(object sender, AlfaDiagramOperationEventArgs e)
		{
			if (sender is AlfaDiagram){
				AlfaDiagram objDiagram = (AlfaDiagram) sender;
				// Saves only when the diagram reports Modified, then clears that flag so a later
				// change can trigger the next save.
				if (objDiagram.Modified)
				{
					SaveDiagram(objDiagram);
					objDiagram.SetStateFlags(AlfaDiagramState.Modified, false);
				}
			}
		}

		private void SaveDiagram(AlfaDiagram aDiagram)
		{
			//##Inserted
			wfTemplate.DiagramXml = (String)diagram.ToXmlString();
			wfTree.SetChanges(wfTemplate);
		}

		protected void CmAttachTextBox(object sender, EventArgs ev)
		{
			if (((AlfaDesignMenuItem) sender).Tag == null) return;
			if (!(((AlfaDesignMenuItem) sender).Tag is AlfaDiagramObject )) return;

			AlfaDiagramObject obj = (AlfaDiagramObject) ((AlfaDesignMenuItem) sender).Tag;

			AlfaTextDlg dlg = new AlfaTextDlg();

			DialogResult res = dlg.ShowDialog(diagram.State.Owner as Control);
			dlg.Dispose();
			// Cancel or empty text adds nothing.
			if (res != DialogResult.OK || dlg.Content == "") return;		
			string txt = dlg.Content;

			AlfaDRect boundDR = AlfaDRect.Empty;

			// Every change from creation to CloseGroup sits in one undo group, so a single undo
			// removes the whole text box.
			diagram.UndoManager.StartGroup();//Ready to undo
			AlfaDiagramTextBox tx = diagram.CreateAttachedTextBox(obj, boundDR, 0, "Text Box");
			AlfaDiagramCommandCreate cmdCreate = new AlfaDiagramCommandCreate(diagram, tx);
			diagram.UndoManager.AddCommand(cmdCreate);
		
			tx.SetTextAttributes(obj);
			tx.SetStateFlags(AlfaDiagramObjectState.Attached, true);
			
			tx.Text = txt;

			tx.TieAngle = 0;
			tx.TieOrtoDistance = 0;

			// Links get tie position -3 and distance 0.5. Other objects get a 1x1 box one unit
			// below their bottom-left corner, sized to the text, with tie position -1.
			if (obj is AlfaDiagramLink)
			{
				tx.TiePosition = -3;
				tx.TieDistance = 0.5;
				tx.SetBoxSize(txt);
			}
			else
			{
				boundDR = obj.OccupiedRectangle();
				AlfaDPoint newPoint = boundDR.BottomLeft;
				newPoint.Y = newPoint.Y + 1;
				tx.Box = new AlfaDRect(newPoint, new AlfaDSize(1,1));
				tx.SetBoxSize(txt);
				obj.SetTextBoxTiePosition(tx, -1, true);
			}

			obj.MoveTextBoxes();

			obj.Modified = true;
			diagram.Modified = true;

			diagram.UndoManager.CloseGroup();//Ready to undo
		}

		protected void CmCreatePrecondition(object sender, EventArgs ev)
		{
			if (((AlfaDesignMenuItem) sender).Tag == null) return;
			if (!(((AlfaDesignMenuItem) sender).Tag is AlfaDiagramObject )) return;

			AlfaDiagramObject obj = (AlfaDiagramObject) ((AlfaDesignMenuItem) sender).Tag;
			if (obj.SystemTag != null && obj.SystemTag is AlfaWorkflowStepTemplate)
			{
				try
				{
					AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)obj.SystemTag;

					// Adds an empty PRE check to the step, marks the template changed and adds a
					// tree node; any exception is shown rather than thrown.
					AlfaWorkflowCheck newCheck = new AlfaWorkflowCheck();
					newCheck.Type = AlfaWorkflowCheck.Types.PRE;
					wfStep.Checks.Add(newCheck);
					wfTree.SetChanges(wfTemplate);

					//##Inserted
					wfTree.CreateWorkflowStepConditionNode(wfStep, newCheck);
				}
				catch(Exception ex)
				{
					AlfaGui.ShowError(ex.Message);
				}
			}
		}

		protected void CmCreatePostcondition(object sender, EventArgs ev)
		{
			if (((AlfaDesignMenuItem) sender).Tag == null) return;
			if (!(((AlfaDesignMenuItem) sender).Tag is AlfaDiagramObject )) return;

			AlfaDiagramObject obj = (AlfaDiagramObject) ((AlfaDesignMenuItem) sender).Tag;
			if (obj.SystemTag != null && obj.SystemTag is AlfaWorkflowStepTemplate)
			{
				try
				{
					AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)obj.SystemTag;
					// Same as CmCreatePrecondition, but the check is of type POST.
					AlfaWorkflowCheck newCheck = new AlfaWorkflowCheck();
					newCheck.Type = AlfaWorkflowCheck.Types.POST;
					wfStep.Checks.Add(newCheck);
					wfTree.SetChanges(wfTemplate);

					//##Inserted
					wfTree.CreateWorkflowStepConditionNode(wfStep, newCheck);
				}
				catch(Exception ex)
				{
					AlfaGui.ShowError(ex.Message);
				}
			}
		}

		protected void CmCreateActionOnEnterStep(object sender, EventArgs ev)
		{
			// Each of these four menu handlers passes its event type to CreateStepAction.
			CreateStepAction(AlfaWorkflowEvent.Types.StepEntered, sender, ev);
		}

		protected void CmCreateActionOnRefuseStep(object sender, EventArgs ev)
		{
			CreateStepAction(AlfaWorkflowEvent.Types.StepRefused, sender, ev);
		}

		protected void CmCreateActionOnStepExpired(object sender, EventArgs ev)
		{
			CreateStepAction(AlfaWorkflowEvent.Types.StepExpired, sender, ev);
		}

		protected void CmCreateActionOnExitStep(object sender, EventArgs ev)
		{
			CreateStepAction(AlfaWorkflowEvent.Types.StepExited, sender, ev);
		}

		protected void CreateStepAction(AlfaWorkflowEvent.Types anActionType, object sender, EventArgs ev)
		{
			if (((AlfaDesignMenuItem) sender).Tag == null) return;
			if (!(((AlfaDesignMenuItem) sender).Tag is AlfaDiagramObject )) return;

			AlfaDiagramObject obj = (AlfaDiagramObject) ((AlfaDesignMenuItem) sender).Tag;
			if (obj.SystemTag != null && obj.SystemTag is AlfaWorkflowStepTemplate)
			{
				try
				{
					AlfaWorkflowStepTemplate wfStep = (AlfaWorkflowStepTemplate)obj.SystemTag;
					// Adds an action for the given event type to the step, marks the template
					// changed and adds a tree node; exceptions are shown in a dialog.
					AlfaWorkflowStepAction newAction = new AlfaWorkflowStepAction();
					newAction.EventType = anActionType;
					wfStep.Actions.Add(newAction);
					wfTree.SetChanges(wfTemplate);
					wfTree.CreateWorkflowStepActionNode(wfStep, newAction);
				}
				catch(Exception ex)
				{
					AlfaGui.ShowError(ex.Message);
				}
			}
		}


		#endregion

	}//AlfaWorkflowDesignDiagramEngine
}
