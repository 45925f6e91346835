/*
 * Connects a workflow diagram editor to workflow step templates and supplies handlers for several
 * property and query-builder dialogs. WFDesignDiagramEngine turns diagram edits into template
 * edits. Creating a step node makes a new step template, and drawing or deleting a link changes
 * the source step's next, refuse or expire step names. Every diagram modification writes the
 * diagram's XML into the template. The step editor edits a copy of one step and writes it back
 * when the dialog is confirmed. The dialog handlers read and write data objects that the caller
 * puts in the view activator's Globals under fixed keys.
 */
namespace ZendeLin
{
	using System;
	using System.Globalization;

	using QuanoLix;
	using AlfaCore;
	using PrideRen;

	/// <summary>
	/// Keeps the workflow template (wfTemplate) in step with the diagram. Each step node's
	/// SystemTag holds its AlfaWorkflowStepTemplate, and each link stands for a step-name reference
	/// on its source step.
	/// </summary>
	public class WFDesignDiagramEngine : AlfaWorkflowDiagramEngine
	{
		/// <summary>
		/// The base constructor runs first, so the inherited diagram field is set when InitEvents
		/// subscribes to it.
		/// </summary>
		public WFDesignDiagramEngine(AlfaDiagram aDiagram)
			: base(aDiagram)
		{
			InitEvents();
		}

		/// <summary>
		/// Subscribes OnDiagramChanged to the diagram's ModifiedEvent. Calling it again would add a
		/// second subscription, and the diagram would then be saved twice per change.
		/// </summary>
		protected void InitEvents()
		{
			diagram.ModifiedEvent += new AlfaDiagramOperationEventHandler(this.OnDiagramChanged);
		}

		/// <inheritdoc />
		/// <side-effects>None</side-effects>
		public override AlfaStrArray GetAvailableStandardItems()
		{
			// Lists eleven plain shape names. None of them is tied to a workflow step.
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

		/// <remarks>
		/// For GUI editor only
		/// </remarks>
		/// <side-effects>
		/// CreateButton
		/// </side-effects>
		public override void CreateDiagramButtons()
		{
			base.CreateDiagramButtons();

			// Supplies the button Ids. The group gets B_0, and the four workflow buttons get B_1
			// to B_4, in order.
			int count = 0;

			string catName = "WorkflowItems";
			// One "WorkflowItems" group is added under the root. It is created even when the child
			// buttons below are skipped.
			AlfaButton mainGroup = this.GetRootButton().CreateChildButton();
			mainGroup.Name = catName;
			mainGroup.Caption = Tr.TranslateMM(catName);
			mainGroup.Hint = Tr.TranslateMM(catName);
			mainGroup.Id = "B_" + count.ToString();
			++count;

			// The create actions are fetched only to check that "User Item" and "User Link" exist.
			// The buttons themselves build their own actions from the object provider.
			AlfaDiagramManager dm = (AlfaDiagramManager)diagram.DiagramManager;
			AlfaDiagramObjectActionArray actions = new AlfaDiagramObjectActionArray();
			dm.ObjectProvider.GetObjectCreateActions(ref actions);

			AlfaDiagramObjectImageAction itemAction = (AlfaDiagramObjectImageAction)actions.FindByName("User Item");

			AlfaDiagramObjectImageAction linkAction = (AlfaDiagramObjectImageAction)actions.FindByName("User Link");

			// If either action is missing, the group stays empty and count stops at 1.
			if (itemAction != null && linkAction != null)
			{
				// The name given here becomes the created object's ItemName. CreateConnection and
				// DeleteConnection switch on "SequenceFlow", "ToRefuseStep" and "ToExpireStep", so
				// these names must match those cases.
				CreateItemButton(mainGroup, "Step", Tr.Translate("Workflow Step"), "WFStep").Id = "B_" + count.ToString();
				++count;

				CreateLinkButton(mainGroup, "SequenceFlow", Tr.Translate("To Next Step"), "WFSequenceFlow").Id = "B_" + count.ToString();
				++count;

				CreateLinkButton(mainGroup, "ToRefuseStep", Tr.Translate("To Refuse Step"), "WFToRefuseStep").Id = "B_" + count.ToString();
				++count;

				CreateLinkButton(mainGroup, "ToExpireStep", Tr.Translate("To Expire Step"), "WFToExpireStep").Id = "B_" + count.ToString();
				++count;
			}
		}

		/// <summary>
		/// Builds a child button that creates a user item. The button's Tag holds the create
		/// action, and the action's Button points back at the button. The group name, object name
		/// and Show operation are set on the action before the button copies tag.Name and
		/// tag.Source from it.
		/// </summary>
		private AlfaButton CreateItemButton(AlfaButton aGroupButton, string aName, string aCaption, string aPicture)
		{
			AlfaDiagramUserItemCreateAction tag = new AlfaDiagramUserItemCreateAction(ms.DiagramManager.ObjectProvider.GetUserItemCreateAction());
			tag.GroupName = "WorkflowItems";
			tag.ObjectName = aName;
			tag.Operations = InstOperations.Show;

			AlfaButton result = aGroupButton.CreateChildButton();
			result.Name = tag.Name;
			result.Caption = aCaption;
			result.Tag = tag;
			result.Picture = aPicture;
			result.Operation = ButtonOperation.Create;
			result.Parameters = tag.Source;
			result.ApplyTo = "System";
			tag.Button = result;

			return result;
		}

		/// <summary>
		/// Same as CreateItemButton, but the action creates a user link, so clicking the button
		/// draws a connection.
		/// </summary>
		private AlfaButton CreateLinkButton(AlfaButton aGroupButton, string aName, string aCaption, string aPicture)
		{
			AlfaDiagramUserLinkCreateAction tag = new AlfaDiagramUserLinkCreateAction(ms.DiagramManager.ObjectProvider.GetUserLinkCreateAction());
			tag.GroupName = "WorkflowItems";
			tag.ObjectName = aName;
			tag.Operations = InstOperations.Show;

			AlfaButton result = aGroupButton.CreateChildButton();
			result.Name = tag.Name;
			result.Caption = aCaption;
			result.Tag = tag;
			result.Picture = aPicture;
			result.Operation = ButtonOperation.Create;
			result.Parameters = tag.Source;
			result.ApplyTo = "System";
			tag.Button = result;

			return result;
		}

		/// <inheritdoc />
		/// <remarks>
		/// this is TorlafenWFDiagramDesigner
		/// </remarks>
		public override object PresentationObject
		{ 
			get
			{ 
				return pObject;
			}

			set
			{ 
				// Only a TorlafenWFDiagramDesigner is stored; a value of any other type is ignored
				// and the old value is kept.
				if (value is AlfaWFDiagramDesigner)
					pObject = (AlfaWFDiagramDesigner)value;
			}
		}

		/// <inheritdoc />
		/// <remarks>
		/// diagram designer create
		/// </remarks>
		public override void OnCreating(object sender, AlfaDiagramObjectActionEventArgs e)
		{
			AlfaDiagramObject item = e.Item;
			bool result = true;

			// Links are checked before items. An object of any other kind leaves result true, so
			// its creation is accepted without touching the template.
			if (item is AlfaDiagramUserLink)
			{
				result = CreateConnection((AlfaDiagramUserLink)item);
				if (result)
					e.SemanticChanged = true;
			}
			else if (item is AlfaDiagramUserItem)
			{
				AlfaDiagramUserItem node = (AlfaDiagramUserItem)item;
				AlfaDRect box = item.OccupiedRectangle();
				// The group owner is looked up from the item's occupied rectangle and assigned
				// before CreateNode runs. It is only added to the owner's group items after the
				// node is accepted.
				AlfaDiagramObject newOwner = FindGroupOwner(item, box);

				if (newOwner != null)
						item.GroupOwner = newOwner;

				// The cast assumes every AlfaDiagramUserItem is an AlfaDiagramNode. CreateNode
				// currently always returns true, so the group-item and SemanticChanged steps below
				// always run.
				result = CreateNode((AlfaDiagramNode)item);
				if (result)
				{ 
					if (item.GroupOwner != null)
						item.GroupOwner.AddGroupItem(item);
					e.SemanticChanged = true;
				}
			}

			// Setting OK to false rejects the creation. CreateConnection can also throw an
			// AlfaSolutionException, which reaches the caller instead of setting OK.
			e.OK = result;
		}

		/// <inheritdoc />
		/// <remarks>
		/// diagram designer create
		/// </remarks>
		public override void OnCreated(object sender, AlfaDiagramObjectEventArgs e)
		{
			AlfaDiagramObject item = e.Item;

			// The designer diagram is rescanned only after a link or a step node has been created.
			// Plain shapes mark nothing dirty.
			if (item.IsLink || IsExistingStepNode(item))
			{ 
				diagram.Dirty = true;
				this.RescanDesignerDiagram();
			}
		}

		/// <remarks>
		/// diagram designer create
		/// </remarks>
		private bool CreateConnection(AlfaDiagramUserLink aLink)
		{
			// A link that is not attached at both ends, or that touches a non-step object, is
			// rejected and changes no template.
			if (aLink.From == null || aLink.To == null)
				return false;
	
			if (!(IsExistingStepNode(aLink.From) && IsExistingStepNode(aLink.To)))
				return false;

			AlfaWorkflowStepTemplate fromStep = GetWorkflowStep(aLink.From);
			AlfaWorkflowStepTemplate toStep = GetWorkflowStep(aLink.To);

			switch (aLink.ItemName)
			{
				case "SequenceFlow":
					// The same pair of steps can be joined by only one sequence flow. For example,
					// if step A already lists B in NextStepNames, a second A→B link throws, and
					// A's list is left unchanged.
					if (fromStep.NextStepNames.Contains(toStep.Name))
						throw new AlfaSolutionException(Tr.Translate("Connection already exists"));
					fromStep.NextStepNames.Add(toStep.Name);
				break;

				case "ToRefuseStep":
					// An empty string means "not set". A step can have only one refuse target and
					// only one expire target, and a second link of either kind throws.
					if (fromStep.RefuseStepName != "")
						throw new AlfaSolutionException(Tr.Translate("The refuse workflow step has already been defined."));
					fromStep.RefuseStepName = toStep.Name;
				break;

				case "ToExpireStep":
					if (fromStep.ExpireStepName != "")
						throw new AlfaSolutionException(Tr.Translate("An expiration step has already been defined for the workflow step."));
					fromStep.ExpireStepName = toStep.Name;
				break;

				default:
					// Links with any other ItemName are rejected.
					return false;
			}

			return true;
		}

		/// <remarks>
		/// diagram designer create
		/// </remarks>
		private bool CreateNode(AlfaDiagramNode aNode)
		{
			// Nodes that are not workflow steps are accepted without a template.
			if (!IsStepDiagramNode(aNode))
				return true;

			// The new step comes from the workflow template, so the template owns it. The node
			// keeps it in SystemTag and shows the step's name as its DesignName.
			AlfaWorkflowStepTemplate step = wfTemplate.CreateNewStep();
			aNode.SystemTag = step;
			aNode.DesignName = step.Name;
			return true;
		}

		/// <inheritdoc />
		protected override void RescanStepNodes(AlfaDiagramObjectArray stepNodes)
		{
			// Forwards the step nodes to the base class's RescanStepTemplateNodes.
			base.RescanStepTemplateNodes(stepNodes);
		}

		/// <remarks>
		/// diagram designer event
		/// </remarks>
		protected void OnDiagramChanged(object sender, AlfaDiagramOperationEventArgs e)
		{
			// After a modification, the diagram XML is saved into the template and the Modified
			// flag is cleared. A later change raises the flag again and triggers another save.
			if (sender is AlfaDiagram)
			{
				AlfaDiagram scheme = (AlfaDiagram)sender;
				if (scheme.Modified)
				{ 
					SaveDiagram(scheme);
					scheme.SetStateFlags(AlfaDiagramState.Modified, false);
				}
			}
		}

		private void SaveDiagram(AlfaDiagram aDiagram)
		{
			// Serializes the engine's diagram field into the template. SetChanges then reports the
			// template to the expand manager as changed.
			wfTemplate.DiagramXml = diagram.ToXmlString();
			ms.ExpandManager.SetChanges(wfTemplate);
		}

		/// <inheritdoc />
		/// <side-effects>
        /// SetModified (via SetStateFlags)
		/// </side-effects>
		public override void Rescan()
		{
			// After the base rescan, every user item and user link is flagged Modified. Plain
			// shapes are left as they are.
			base.Rescan();
			foreach(AlfaDiagramObject obj in diagram.Objects)
				if (obj is AlfaDiagramUserItem || obj is AlfaDiagramUserLink)
					obj.SetStateFlags(AlfaDiagramObjectState.Modified, true);
		}
		
		#region IPropertyHandling

		/// <inheritdoc />
		/// <remarks>
		/// diagram designer remove
		/// </remarks>
		public override bool DeleteDesignerObject(AlfaDiagramObject anObject)
		{			
			// Always returns true, so a delete is never vetoed here. Only the template references
			// are removed.
			bool result = true;
			if (anObject is AlfaDiagramUserLink)
			{
				DeleteConnection((AlfaDiagramUserLink)anObject);
				return result;
			}
			else if (anObject is AlfaDiagramUserItem)
			{
				AlfaDiagramUserItem node = (AlfaDiagramUserItem)anObject;
				DeleteNode(node);
			}
			return result;
		}
		
		/// <remarks>
		/// diagram designer remove
		/// </remarks>
		private void DeleteConnection(AlfaDiagramUserLink aLink)
		{
			// If either end is not a step with a template, the link has no template counterpart
			// and nothing is changed.
			AlfaWorkflowStepTemplate fromStep = GetWorkflowStep(aLink.From);
			AlfaWorkflowStepTemplate toStep = GetWorkflowStep(aLink.To);
			if (fromStep == null || toStep == null)
				return;
	
			switch (aLink.ItemName)
			{
				case "SequenceFlow":
					fromStep.NextStepNames.Remove(toStep.Name);
				break;
			
				case "ToRefuseStep":
					// The refuse and expire names are cleared without checking that they still
					// name toStep.
					fromStep.RefuseStepName = "";
				break;
			
				case "ToExpireStep":
					fromStep.ExpireStepName = "";
				break;

				default:
					return;
			}
		}

		/// <remarks>
		/// diagram designer remove
		/// </remarks>
		private void DeleteNode(AlfaDiagramUserItem anItem)
		{
			// Removes the step's template from the workflow template. Links pointing to it are not
			// touched here.
			AlfaWorkflowStepTemplate step = GetWorkflowStep(anItem);
			if (step == null)
				return;
			wfTemplate.DeleteStepTemplate(step);
		}
		#endregion IPropertyHandling
	}

	/// <summary>
	/// Has no members. The descriptor below refers to it only through an assembly-qualified type
	/// name string ("namespace.type,assembly").
	/// </summary>
	public class AlfaEmptyObjectTemplate
	{
		public AlfaEmptyObjectTemplate()
		{
		}
	}

	public class AlfaEmptyObjDescriptor : AlfaObjDescriptor
	{
		/// <summary>
		/// A descriptor with no data, bound to TorlafenEmptyObjectTemplate by its type name.
		/// </summary>
		public AlfaEmptyObjDescriptor(IAlfaPropertyGrid aGrid)
			: base(aGrid, null, "empty object", "ZendeLin.AlfaEmptyObjectTemplate,ZendeLin")
		{
		}

		/// <summary>
		/// Passes the grid, data, display name and template type name straight to
		/// AlfaObjDescriptor.
		/// </summary>
		public AlfaEmptyObjDescriptor(IAlfaPropertyGrid aGrid, Object aData, string aName, string aTemplType)
			: base(aGrid, aData, aName, aTemplType)
		{
		}
	}

    [AlfaClass("EditorHandler")]
	public class WFStepTemplateEditor : AlfaExecutable
	{
		/// <summary>
		/// The working copy that the property grid edits. It is null until OnEnterView finds a step
		/// template on the step object.
		/// </summary>
		private AlfaWorkflowStepTemplate wfStep = null;
		/// <summary>
		/// The diagram object taken from the view's "StepObject" global. Its SystemTag receives the
		/// edited values on confirmation.
		/// </summary>
		private AlfaDiagramObject stepObject = null;
		/// <summary>
		/// Set by the first member change event and never reset. OnExitView writes back only when
		/// it is true.
		/// </summary>
		private bool bChanged = false;

		public WFStepTemplateEditor()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				stepObject = aView.Globals["StepObject"] as AlfaDiagramObject;
				if (stepObject != null)
				{
					AlfaWorkflowStepTemplate stepTemplate = stepObject.SystemTag as AlfaWorkflowStepTemplate;
					if (stepTemplate != null)
					{ 
						// Edit a copy, so a cancelled dialog leaves the step on the diagram
						// untouched. The copy is filled through the "TorlafenWorkflowStep" XML
						// mapping.
						wfStep = new AlfaWorkflowStepTemplate(stepTemplate.WorkflowTemplate);
						XmlSerializableUtils.Copy(stepTemplate, "AlfaWorkflowStep", wfStep);

						// If the view has no "grid" control, the copy is still made but nothing is
						// shown for editing.
						AlfaPresentationPropertyGrid grid = aView.FindControl("grid") as AlfaPresentationPropertyGrid;
						if (grid != null)
						{ 
							AlfaObjDescriptor descr = new AlfaWorkflowStepDescriptor(grid, wfStep);
							grid.SelectedObject = descr;
							descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
						}
					}
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetPropertyGridData(AlfaPresentationObject anObject)
		{	
			try
			{
				// Returns early when OnEnterView did not produce a copy, for example when no step
				// object was found.
				if (wfStep == null)
					return;
				AlfaPresentationPropertyGrid grid = anObject as AlfaPresentationPropertyGrid;
				if (grid == null)
					return;

				// A new descriptor and a new change subscription are made on each data request,
				// all bound to the same wfStep copy.
				AlfaObjDescriptor descr = new AlfaWorkflowStepDescriptor(grid, wfStep);
				grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(this.OnNodeChanged);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// A cancelled dialog returns here, so the copy is discarded and the step on the
			// diagram keeps its old values.
			if (!bRes)
				return;

			try
			{
				if (stepObject != null && wfStep != null && bChanged)
				{
					// The node's caption follows the step name, which the grid may have renamed.
					stepObject.DesignName = wfStep.Name;
					
					AlfaWorkflowStepTemplate stepTemplate = stepObject.SystemTag as AlfaWorkflowStepTemplate;
					// Copies the edited values back into the original template object through the
					// same XML mapping used for the copy. The owning workflow template is then
					// marked changed.
					XmlSerializableUtils.Copy(wfStep, "AlfaWorkflowStep", stepTemplate);
					Cntx.ModelSource.ExpandManager.SetChanges(wfStep.WorkflowTemplate);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		public void OnNodeChanged(object sender, AlfaDEventArgs e)
		{
			bChanged = true;
		}
	}

    /// <summary>
    /// Edits a query class alias. The dialog data is read from Globals["aqlclassaliasdlg"] in each
    /// handler, and a failed cast or a missing entry is reported through the view's ErrorState.
    /// </summary>
    [AlfaClass("EditorHandler")]
	public class AQLClassAliasDialogHandler : AlfaExecutable
	{
		public AQLClassAliasDialogHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaPresentationAQLBuilder.AQLClassAliasDialogData data = (AlfaPresentationAQLBuilder.AQLClassAliasDialogData)aView.Activator.Globals["aqlclassaliasdlg"];
				aView.Caption = data.DialogCaption;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaPresentationAQLBuilder.AQLClassAliasDialogData data = (AlfaPresentationAQLBuilder.AQLClassAliasDialogData)aView.Activator.Globals["aqlclassaliasdlg"];
				switch (aCtrl.Name)
				{
					case "edtAlias" :
					{
						aCtrl.Data = data.Alias;
					}
					break;
					case "txtCapt" :
					{
						aCtrl.Caption = string.Format(Tr.Translate("Enter Alias for Class {0}:"), data.ClassName);
					}
					break;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				AlfaPresentationAQLBuilder.AQLClassAliasDialogData data = (AlfaPresentationAQLBuilder.AQLClassAliasDialogData)aView.Activator.Globals["aqlclassaliasdlg"];
				if (bRes)
				{
                    AlfaSqlQuery query = data.Query;
					string oldAlias = data.Alias;
                    // Surrounding spaces are trimmed. For example, "  c2 " becomes "c2" before any
                    // comparison.
                    string newAlias = (aView.FindControl("edtAlias") as AlfaControl).Data.Trim();
					
					// An unchanged alias skips all checks. A changed one must be empty or a valid
					// SQL name, and it must not already be an alias key or a class value in
					// ClassAliasList.
					if (newAlias != oldAlias)
					{
						// An empty alias skips the name check but is still checked against the
						// alias list.
						if (newAlias == "" || AlfaPresentationAQLBuilder.CheckValidSqlName(newAlias))
						{
							if (query.ClassAliasList.ContainsKey(newAlias))
								throw new AlfaSolutionException(Tr.Translate("The alias already exists in the query."));
							if (query.ClassAliasList.ContainsValue(newAlias))
								throw new AlfaSolutionException(Tr.Translate("Class with this name already exists in query."));
						}
						else
							throw new AlfaSolutionException(Tr.Translate("Invalid alias name") + ".\r\n" + Tr.Translate("Please specify as follows") + ": letter[digit | letter | _]...");
					}

					// Reached only if no check threw, so a rejected alias leaves data.Alias and
					// DialogResult as they were.
					data.DialogResult = bRes;
					data.Alias = newAlias;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
	}

    /// <summary>
    /// Edits a query input value. The text is either a literal or a parameter name, depending on
    /// the "chkParam" check box, and the data lives in Globals["aqlinputvaluedialog"].
    /// </summary>
    [AlfaClass("EditorHandler")]
	public class AQLInputValueDialogHandler : AlfaExecutable
	{
		public AQLInputValueDialogHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaPresentationAQLBuilder.AQLInputValueDialogData data = (AlfaPresentationAQLBuilder.AQLInputValueDialogData)aView.Activator.Globals["aqlinputvaluedialog"];
				aView.Caption = data.DialogCaption;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaPresentationAQLBuilder.AQLInputValueDialogData data = (AlfaPresentationAQLBuilder.AQLInputValueDialogData)aView.Activator.Globals["aqlinputvaluedialog"];
				switch (aCtrl.Name)
				{
					case "edtValue" :
					{
						aCtrl.Data = data.InputValue;
					}
					break;
					case "chkParam" :
					{
						// The invariant culture gives "True" or "False", the form bool.Parse reads
						// back in OnExitView.
						aCtrl.Data = data.AsParameter.ToString(CultureInfo.InvariantCulture);
					}
					break;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				AlfaPresentationAQLBuilder.AQLInputValueDialogData data = (AlfaPresentationAQLBuilder.AQLInputValueDialogData)aView.Activator.Globals["aqlinputvaluedialog"];
				if (bRes)
				{
					// A check box value that is not a boolean string makes bool.Parse throw, and
					// the error goes to the view's ErrorState.
					bool asParam = bool.Parse((aView.FindControl("chkParam") as AlfaControl).Data.ToLowerInvariant());
					string txtVal = (aView.FindControl("edtValue") as AlfaControl).Data.Trim();
					// Only parameter names are checked as SQL names. A literal value is accepted
					// as typed, after trimming.
					if (asParam && !AlfaPresentationAQLBuilder.CheckValidSqlName(txtVal))
						throw new AlfaSolutionException(Tr.Translate("Invalid parameter name") + ".\r\n" + Tr.Translate("Please specify as follows") + ": letter[digit | letter | _]...");
					
					data.DialogResult = bRes;
					
					data.InputValue = txtVal;
					data.AsParameter = asParam;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}
	}

    /// <summary>
    /// Edits one query property's alias and, for properties of type "Indicator", whether it is
    /// shown as an icon or as text. The data lives in Globals["aqlpropertyeditor"].
    /// </summary>
    [AlfaClass("EditorHandler")]
	public class AQLPropertyEditorHandler : AlfaExecutable
	{
		public AQLPropertyEditorHandler()
		{
		}

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				AlfaPresentationAQLBuilder.AQLPropertyEditorData data = (AlfaPresentationAQLBuilder.AQLPropertyEditorData)aView.Activator.Globals["aqlpropertyeditor"];
				aView.Caption = data.DialogCaption;
				(aView.FindControl("cmbIndicatRender") as AlfaControl).Visible = data.QueryProp.Type == "Indicator";
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaPresentationAQLBuilder.AQLPropertyEditorData data = (AlfaPresentationAQLBuilder.AQLPropertyEditorData)aView.Activator.Globals["aqlpropertyeditor"];
				switch (aCtrl.Name)
				{
					case "edtAlias" :
					{
						aCtrl.Data = data.Alias;
					}
					break;

					case "cmbFunc" :
					{
						aCtrl.DataSet = data.FunctionsDs;
					}
					break;
					
					case "cmbIndicatRender" :
					{
						if (data.QueryProp.Type == "Indicator")
						{
							// The list order fixes the meaning of each index: 0 is "Show as Icon"
							// and 1 is "Show as Text". The selection is set from ShowAsIcon to
							// match.
							AlfaStrArray strs = new AlfaStrArray(Tr.Translate("Show as Icon") + "," + Tr.Translate("Show as Text"), ',');
							AlfaDataSet builtDs = Cntx.CreateStringDataSet(strs, false, false, false);
							builtDs.Select(data.ShowAsIcon ? 0 : 1, true);

							aCtrl.DataSet = builtDs;
						}
					}
					break;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			if (bRes)
            {
				try
				{
					AlfaPresentationAQLBuilder.AQLPropertyEditorData data = (AlfaPresentationAQLBuilder.AQLPropertyEditorData)aView.Activator.Globals["aqlpropertyeditor"];
					data.DialogResult = bRes;
					AlfaControl ctrl = aView.FindControl("edtAlias") as AlfaControl;
					// Unlike the class alias dialog, this alias is stored untrimmed and unchecked.
					data.Alias = ctrl.Data;

					if (data.QueryProp.Type == "Indicator")
                    {
						ctrl = aView.FindControl("cmbIndicatRender") as AlfaControl;
						// Reads the first selected index, so index 0 means icon and any higher
						// index means text. An empty selection throws, and the error goes to
						// ErrorState.
						int idx = ctrl.DataSet.SelectedIndexes[0];
						data.ShowAsIcon = idx < 1;
					}
				}
				catch (Exception e)
				{
					aView.ErrorState.Set(e, AppError.Error);
				}
			}
		}
	}

    /// <summary>
    /// Shows a query's test results. The dataset is read from Globals["query_test"], and the enter
    /// and exit handlers do nothing.
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class AQLTestQueryDialogHandler : AlfaExecutable
    {
        public AQLTestQueryDialogHandler()
        {
        }

		[AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

		[AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet querryTestDs = (AlfaDataSet)aView.Activator.Globals["query_test"];
                
                switch (aCtrl.Name)
                {
                    // Only the "queryDs" control is filled. Its presentation object is cast to
                    // AlfaPresentationDataSet and bound to the test dataset.
                    case "queryDs" :
                    {
                        ((AlfaPresentationDataSet)((AlfaControl)aCtrl).PresentationObject).DataSet = querryTestDs;
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
        }
    }

    /// <summary>
    /// Gives a dataset presentation object the same Globals["query_test"] dataset when it asks for
    /// data. Errors here are not caught locally.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class AQLTestDataset : AlfaExecutable
    {
        public AQLTestDataset()
        {
        }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
            anObject.DataSet = (AlfaDataSet)anObject.View.Activator.Globals["query_test"];
        }
    }

    /// <summary>
    /// Carries only a message, which it passes on to AlfaCoreException.
    /// </summary>
    public class CalculatedPropertySQLTextValidationException : AlfaCoreException
    {
        public CalculatedPropertySQLTextValidationException(String message)
            : base(message)
        {
        }
    }
}
