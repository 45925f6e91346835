namespace ZendeLin
{
	using System;
	using System.Globalization;

	using QuanoLix;
	using TorlafenCore;
	using PrideRen;

	public class WFDesignDiagramEngine : TorlafenWorkflowDiagramEngine
	{
		public WFDesignDiagramEngine(TorlafenDiagram aDiagram)
			: base(aDiagram)
		{
			InitEvents();
		}

		protected void InitEvents()
		{
			// Every diagram modification is written into the workflow template through
			// OnDiagramChanged.
			diagram.ModifiedEvent += new TorlafenDiagramOperationEventHandler(this.OnDiagramChanged);
		}

		/// <inheritdoc />
		/// <side-effects>None</side-effects>
		public override TorlafenStrArray GetAvailableStandardItems()
		{
			TorlafenStrArray result = new TorlafenStrArray();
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

			int count = 0;

			string catName = "WorkflowItems";
			TorlafenButton mainGroup = this.GetRootButton().CreateChildButton();
			mainGroup.Name = catName;
			mainGroup.Caption = Tr.TranslateMM(catName);
			mainGroup.Hint = Tr.TranslateMM(catName);
			// Button ids run "B_0", "B_1", ... in creation order, with the group first.
			mainGroup.Id = "B_" + count.ToString();
			++count;

			TorlafenDiagramManager dm = (TorlafenDiagramManager)diagram.DiagramManager;
			TorlafenDiagramObjectActionArray actions = new TorlafenDiagramObjectActionArray();
			dm.ObjectProvider.GetObjectCreateActions(ref actions);

			TorlafenDiagramObjectImageAction itemAction = (TorlafenDiagramObjectImageAction)actions.FindByName("User Item");

			TorlafenDiagramObjectImageAction linkAction = (TorlafenDiagramObjectImageAction)actions.FindByName("User Link");

			// Workflow buttons are added only when the provider offers both the user item and the
			// user link create actions.
			if (itemAction != null && linkAction != null)
			{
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

		private TorlafenButton CreateItemButton(TorlafenButton aGroupButton, string aName, string aCaption, string aPicture)
		{
			TorlafenDiagramUserItemCreateAction tag = new TorlafenDiagramUserItemCreateAction(ms.DiagramManager.ObjectProvider.GetUserItemCreateAction());
			tag.GroupName = "WorkflowItems";
			tag.ObjectName = aName;
			tag.Operations = InstOperations.View;

			TorlafenButton result = aGroupButton.CreateChildButton();
			result.Name = tag.Name;
			result.Caption = aCaption;
			result.Tag = tag;
			result.Picture = aPicture;
			result.Operation = ButtonOperation.CreateObject;
			result.Parameters = tag.Source;
			result.ApplyTo = "System";
			tag.Button = result;

			return result;
		}

		private TorlafenButton CreateLinkButton(TorlafenButton aGroupButton, string aName, string aCaption, string aPicture)
		{
			TorlafenDiagramUserLinkCreateAction tag = new TorlafenDiagramUserLinkCreateAction(ms.DiagramManager.ObjectProvider.GetUserLinkCreateAction());
			tag.GroupName = "WorkflowItems";
			tag.ObjectName = aName;
			tag.Operations = InstOperations.View;

			TorlafenButton result = aGroupButton.CreateChildButton();
			result.Name = tag.Name;
			result.Caption = aCaption;
			result.Tag = tag;
			result.Picture = aPicture;
			result.Operation = ButtonOperation.CreateObject;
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
				if (value is TorlafenWFDiagramDesigner)
					pObject = (TorlafenWFDiagramDesigner)value;
			}
		}

		/// <inheritdoc />
		/// <remarks>
		/// diagram designer create
		/// </remarks>
		public override void OnCreating(object sender, TorlafenDiagramObjectActionEventArgs e)
		{
			TorlafenDiagramObject item = e.Item;
			bool result = true;

			if (item is TorlafenDiagramUserLink)
			{
				result = CreateConnection((TorlafenDiagramUserLink)item);
				if (result)
					e.SemanticChanged = true;
			}
			else if (item is TorlafenDiagramUserItem)
			{
				TorlafenDiagramUserItem node = (TorlafenDiagramUserItem)item;
				TorlafenDRect box = item.OccupiedRectangle();
				// Dropping a step inside a group object makes that object its group owner before
				// the step template is created.
				TorlafenDiagramObject newOwner = FindGroupOwner(item, box);

				if (newOwner != null)
						item.GroupOwner = newOwner;

				result = CreateNode((TorlafenDiagramNode)item);
				if (result)
				{ 
					// Join the owner's group only after CreateNode succeeds, so a refused node is
					// never listed in a group.
					if (item.GroupOwner != null)
						item.GroupOwner.AddGroupItem(item);
					e.SemanticChanged = true;
				}
			}

			// A false result cancels creation of the diagram object.
			e.OK = result;
		}

		/// <inheritdoc />
		/// <remarks>
		/// diagram designer create
		/// </remarks>
		public override void OnCreated(object sender, TorlafenDiagramObjectEventArgs e)
		{
			TorlafenDiagramObject item = e.Item;

			// Rescan only when the semantics may have changed: a new link or a node that carries a
			// step.
			if (item.IsLink || IsExistingStepNode(item))
			{ 
				diagram.Dirty = true;
				this.RescanDesignerDiagram();
			}
		}

		/// <remarks>
		/// diagram designer create
		/// </remarks>
		private bool CreateConnection(TorlafenDiagramUserLink aLink)
		{
			if (aLink.From == null || aLink.To == null)
				return false;
	
			// Both ends must be nodes that already carry a step template; links to anything else
			// are refused by returning false.
			if (!(IsExistingStepNode(aLink.From) && IsExistingStepNode(aLink.To)))
				return false;

			TorlafenWorkflowStepTemplate fromStep = GetWorkflowStep(aLink.From);
			TorlafenWorkflowStepTemplate toStep = GetWorkflowStep(aLink.To);

			// The link's ItemName picks which transition it stands for; an unknown name creates no
			// transition and the link is refused.
			switch (aLink.ItemName)
			{
				case "SequenceFlow":
					// A sequence link may exist only once per ordered pair of steps; a duplicate
					// throws instead of adding the name twice.
					if (fromStep.NextStepNames.Contains(toStep.Name))
						throw new TorlafenSolutionException(Tr.Translate("Connection already exists"));
					fromStep.NextStepNames.Add(toStep.Name);
				break;

				case "ToRefuseStep":
					// Each step holds at most one refuse target; an empty RefuseStepName means
					// none is set yet.
					if (fromStep.RefuseStepName != "")
						throw new TorlafenSolutionException(Tr.Translate("The refuse workflow step has already been defined."));
					fromStep.RefuseStepName = toStep.Name;
				break;

				case "ToExpireStep":
					// Each step holds at most one expiry target; an empty ExpireStepName means
					// none is set.
					if (fromStep.ExpireStepName != "")
						throw new TorlafenSolutionException(Tr.Translate("An expiration step has already been defined for the workflow step."));
					fromStep.ExpireStepName = toStep.Name;
				break;

				default:
					return false;
			}

			return true;
		}

		/// <remarks>
		/// diagram designer create
		/// </remarks>
		private bool CreateNode(TorlafenDiagramNode aNode)
		{
			// Nodes that are not workflow steps need no template but are still allowed on the
			// diagram.
			if (!IsStepDiagramNode(aNode))
				return true;

			// Each new step node gets its own step template, stored in SystemTag; DesignName shows
			// the step name.
			TorlafenWorkflowStepTemplate step = wfTemplate.CreateNewStep();
			aNode.SystemTag = step;
			aNode.DesignName = step.Name;
			return true;
		}

		/// <inheritdoc />
		protected override void RescanStepNodes(TorlafenDiagramObjectArray stepNodes)
		{
			base.RescanStepTemplateNodes(stepNodes);
		}

		/// <remarks>
		/// diagram designer event
		/// </remarks>
		protected void OnDiagramChanged(object sender, TorlafenDiagramOperationEventArgs e)
		{
			if (sender is TorlafenDiagram)
			{
				TorlafenDiagram scheme = (TorlafenDiagram)sender;
				if (scheme.Modified)
				{ 
					SaveDiagram(scheme);
					// Clear the Modified flag after saving so the same change is not saved again
					// on the next event.
					scheme.SetStateFlags(TorlafenDiagramState.Modified, false);
				}
			}
		}

		private void SaveDiagram(TorlafenDiagram aDiagram)
		{
			// The template keeps the whole diagram as XML, and the change is registered with
			// ExpandManager so it is stored with the template.
			wfTemplate.DiagramXml = diagram.ToXmlString();
			ms.ExpandManager.SetChanges(wfTemplate);
		}

		/// <inheritdoc />
		/// <side-effects>
        /// SetModified (via SetStateFlags)
		/// </side-effects>
		public override void Rescan()
		{
			base.Rescan();
			// Mark user items and links as not in sync after the base rescan.
			foreach(TorlafenDiagramObject obj in diagram.Objects)
				if (obj is TorlafenDiagramUserItem || obj is TorlafenDiagramUserLink)
					obj.SetStateFlags(TorlafenDiagramObjectState.NotSync, true);
		}
		
		#region IPropertyHandling

		/// <inheritdoc />
		/// <remarks>
		/// diagram designer remove
		/// </remarks>
		public override bool DeleteDesignerObject(TorlafenDiagramObject anObject)
		{			
			bool result = true;
			if (anObject is TorlafenDiagramUserLink)
			{
				DeleteConnection((TorlafenDiagramUserLink)anObject);
				return result;
			}
			else if (anObject is TorlafenDiagramUserItem)
			{
				TorlafenDiagramUserItem node = (TorlafenDiagramUserItem)anObject;
				DeleteNode(node);
			}
			return result;
		}
		
		/// <remarks>
		/// diagram designer remove
		/// </remarks>
		private void DeleteConnection(TorlafenDiagramUserLink aLink)
		{
			TorlafenWorkflowStepTemplate fromStep = GetWorkflowStep(aLink.From);
			TorlafenWorkflowStepTemplate toStep = GetWorkflowStep(aLink.To);
			// A link whose end has no step template has no transition in the template, so there is
			// nothing to remove.
			if (fromStep == null || toStep == null)
				return;
	
			switch (aLink.ItemName)
			{
				case "SequenceFlow":
					fromStep.NextStepNames.Remove(toStep.Name);
				break;
			
				case "ToRefuseStep":
					// Deleting a refuse or expiry link clears the slot to empty, the same "not
					// set" value CreateConnection checks for.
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
		private void DeleteNode(TorlafenDiagramUserItem anItem)
		{
			TorlafenWorkflowStepTemplate step = GetWorkflowStep(anItem);
			if (step == null)
				return;
			// Removing the node removes its step template from the workflow template as well.
			wfTemplate.DeleteStepTemplate(step);
		}
		#endregion IPropertyHandling
	}

	public class TorlafenEmptyObjectTemplate
	{
		public TorlafenEmptyObjectTemplate()
		{
		}
	}

	public class TorlafenEmptyObjDescriptor : TorlafenObjDescriptor
	{
		/// <summary>
		/// A descriptor with no data, bound to TorlafenEmptyObjectTemplate by its type name.
		/// </summary>
		public TorlafenEmptyObjDescriptor(ITorlafenPropertyGrid aGrid)
			: base(aGrid, null, "empty object", "ZendeLin.TorlafenEmptyObjectTemplate,ZendeLin")
		{
		}

		public TorlafenEmptyObjDescriptor(ITorlafenPropertyGrid aGrid, Object aData, string aName, string aTemplType)
			: base(aGrid, aData, aName, aTemplType)
		{
		}
	}

    [TorlafenClass("EditorHandler")]
	public class WFStepTemplateEditor : TorlafenExecutable
	{
		private TorlafenWorkflowStepTemplate wfStep = null;
		private TorlafenDiagramObject stepObject = null;
		private bool bChanged = false;

		public WFStepTemplateEditor()
		{
		}

		[TorlafenMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(ITorlafenView aView)
		{
			try
			{
				stepObject = aView.Globals["StepObject"] as TorlafenDiagramObject;
				if (stepObject != null)
				{
					TorlafenWorkflowStepTemplate stepTemplate = stepObject.SystemTag as TorlafenWorkflowStepTemplate;
					if (stepTemplate != null)
					{ 
						// Edit a copy, so a cancelled dialog leaves the step on the diagram
						// untouched. The copy is filled through the "TorlafenWorkflowStep" XML
						// mapping.
						wfStep = new TorlafenWorkflowStepTemplate(stepTemplate.WorkflowTemplate);
						XmlSerializableUtils.Copy(stepTemplate, "TorlafenWorkflowStep", wfStep);

						TorlafenPresentationPropertyGrid grid = aView.FindControl("grid") as TorlafenPresentationPropertyGrid;
						if (grid != null)
						{ 
							TorlafenObjDescriptor descr = new TorlafenWorkflowStepDescriptor(grid, wfStep);
							grid.SelectedObject = descr;
							descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(this.OnNodeChanged);
						}
					}
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetPropertyGridData(TorlafenPresentationObject anObject)
		{	
			try
			{
				if (wfStep == null)
					return;
				TorlafenPresentationPropertyGrid grid = anObject as TorlafenPresentationPropertyGrid;
				if (grid == null)
					return;

				TorlafenObjDescriptor descr = new TorlafenWorkflowStepDescriptor(grid, wfStep);
				grid.SelectedObject = descr;
				descr.OnMemberChangeEvent += new TorlafenObjDescrEventHandler(this.OnNodeChanged);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnExitView")]
		public void OnExitView(ITorlafenView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				// Copy back only when a grid member changed; confirming without edits leaves the
				// template and its change record alone.
				if (stepObject != null && wfStep != null && bChanged)
				{
					stepObject.DesignName = wfStep.Name;
					
					TorlafenWorkflowStepTemplate stepTemplate = stepObject.SystemTag as TorlafenWorkflowStepTemplate;
					XmlSerializableUtils.Copy(wfStep, "TorlafenWorkflowStep", stepTemplate);
					Cntx.ModelSource.ExpandManager.SetChanges(wfStep.WorkflowTemplate);
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		public void OnNodeChanged(object sender, TorlafenDEventArgs e)
		{
			bChanged = true;
		}
	}

    [TorlafenClass("EditorHandler")]
	public class AQLClassAliasDialogHandler : TorlafenExecutable
	{
		public AQLClassAliasDialogHandler()
		{
		}

		[TorlafenMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(ITorlafenView aView)
		{
			// Dialog data is passed in through the activator globals under "aqlclassaliasdlg"; a
			// missing or wrong-typed entry is reported through ErrorState.
			try
			{
				TorlafenPresentationAQLBuilder.AQLClassAliasDialogData data = (TorlafenPresentationAQLBuilder.AQLClassAliasDialogData)aView.Activator.Globals["aqlclassaliasdlg"];
				aView.Caption = data.DialogCaption;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnGetControlData")]
		public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
		{
			try
			{
				TorlafenPresentationAQLBuilder.AQLClassAliasDialogData data = (TorlafenPresentationAQLBuilder.AQLClassAliasDialogData)aView.Activator.Globals["aqlclassaliasdlg"];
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
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnExitView")]
		public void OnExitView(ITorlafenView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				TorlafenPresentationAQLBuilder.AQLClassAliasDialogData data = (TorlafenPresentationAQLBuilder.AQLClassAliasDialogData)aView.Activator.Globals["aqlclassaliasdlg"];
				if (bRes)
				{
                    TorlafenSqlQuery query = data.Query;
					string oldAlias = data.Alias;
                    string newAlias = (aView.FindControl("edtAlias") as TorlafenControl).Data.Trim();
					
					// An unchanged alias is accepted without checks; otherwise it would clash with
					// its own entry in ClassAliasList.
					if (newAlias != oldAlias)
					{
						// An empty alias skips the name-format check but is still tested for
						// clashes. Any other value must pass CheckValidSqlName.
						if (newAlias == "" || TorlafenPresentationAQLBuilder.CheckValidSqlName(newAlias))
						{
							// The new alias must not match an existing alias key or a class name
							// already in the query, so each name in the query stays unique.
							if (query.ClassAliasList.ContainsKey(newAlias))
								throw new TorlafenSolutionException(Tr.Translate("The alias already exists in the query."));
							if (query.ClassAliasList.ContainsValue(newAlias))
								throw new TorlafenSolutionException(Tr.Translate("Class with this name already exists in query."));
						}
						else
							throw new TorlafenSolutionException(Tr.Translate("Invalid alias name") + ".\r\n" + Tr.Translate("Please specify as follows") + ": letter[digit | letter | _]...");
					}

					data.DialogResult = bRes;
					data.Alias = newAlias;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}
	}

    [TorlafenClass("EditorHandler")]
	public class AQLInputValueDialogHandler : TorlafenExecutable
	{
		public AQLInputValueDialogHandler()
		{
		}

		[TorlafenMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(ITorlafenView aView)
		{
			try
			{
				TorlafenPresentationAQLBuilder.AQLInputValueDialogData data = (TorlafenPresentationAQLBuilder.AQLInputValueDialogData)aView.Activator.Globals["aqlinputvaluedialog"];
				aView.Caption = data.DialogCaption;
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnGetControlData")]
		public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
		{
			try
			{
				TorlafenPresentationAQLBuilder.AQLInputValueDialogData data = (TorlafenPresentationAQLBuilder.AQLInputValueDialogData)aView.Activator.Globals["aqlinputvaluedialog"];
				switch (aCtrl.Name)
				{
					case "edtValue" :
					{
						aCtrl.Data = data.InputValue;
					}
					break;
					case "chkParam" :
					{
						aCtrl.Data = data.AsParameter.ToString(CultureInfo.InvariantCulture);
					}
					break;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnExitView")]
		public void OnExitView(ITorlafenView aView, bool bRes)
		{
			if (!bRes)
				return;

			try
			{
				TorlafenPresentationAQLBuilder.AQLInputValueDialogData data = (TorlafenPresentationAQLBuilder.AQLInputValueDialogData)aView.Activator.Globals["aqlinputvaluedialog"];
				if (bRes)
				{
					// The check box data is a boolean string; it is lowercased before bool.Parse,
					// and a value that is not "true" or "false" throws and is reported through
					// ErrorState.
					bool asParam = bool.Parse((aView.FindControl("chkParam") as TorlafenControl).Data.ToLowerInvariant());
					string txtVal = (aView.FindControl("edtValue") as TorlafenControl).Data.Trim();
					// Parameter names must pass the SQL name check; a plain input value is stored
					// as trimmed text with no check.
					if (asParam && !TorlafenPresentationAQLBuilder.CheckValidSqlName(txtVal))
						throw new TorlafenSolutionException(Tr.Translate("Invalid parameter name") + ".\r\n" + Tr.Translate("Please specify as follows") + ": letter[digit | letter | _]...");
					
					// The result and values are set only after validation, so a rejected entry
					// leaves the dialog data unchanged.
					data.DialogResult = bRes;
					
					data.InputValue = txtVal;
					data.AsParameter = asParam;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}
	}

    [TorlafenClass("EditorHandler")]
	public class AQLPropertyEditorHandler : TorlafenExecutable
	{
		public AQLPropertyEditorHandler()
		{
		}

		[TorlafenMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(ITorlafenView aView)
		{
			try
			{
				TorlafenPresentationAQLBuilder.AQLPropertyEditorData data = (TorlafenPresentationAQLBuilder.AQLPropertyEditorData)aView.Activator.Globals["aqlpropertyeditor"];
				aView.Caption = data.DialogCaption;
				(aView.FindControl("cmbIndicatRender") as TorlafenControl).Visible = data.QueryProp.Type == "Indicator";
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnGetControlData")]
		public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
		{
			try
			{
				TorlafenPresentationAQLBuilder.AQLPropertyEditorData data = (TorlafenPresentationAQLBuilder.AQLPropertyEditorData)aView.Activator.Globals["aqlpropertyeditor"];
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
							TorlafenStrArray strs = new TorlafenStrArray(Tr.Translate("Show as Icon") + "," + Tr.Translate("Show as Text"), ',');
							TorlafenDataSet builtDs = Cntx.CreateStringDataSet(strs, false, false, false);
							// Preselect the current mode: index 0 when shown as icon, 1 when shown
							// as text.
							builtDs.Select(data.ShowAsIcon ? 0 : 1, true);

							aCtrl.DataSet = builtDs;
						}
					}
					break;
				}
			}
			catch (Exception e)
			{
				aView.ErrorState.Set(e, AppError.Severe);
			}
		}

		[TorlafenMethod("EditorHandler", "OnExitView")]
		public void OnExitView(ITorlafenView aView, bool bRes)
		{
			if (bRes)
            {
				try
				{
					TorlafenPresentationAQLBuilder.AQLPropertyEditorData data = (TorlafenPresentationAQLBuilder.AQLPropertyEditorData)aView.Activator.Globals["aqlpropertyeditor"];
					data.DialogResult = bRes;
					TorlafenControl ctrl = aView.FindControl("edtAlias") as TorlafenControl;
					data.Alias = ctrl.Data;

					if (data.QueryProp.Type == "Indicator")
                    {
						ctrl = aView.FindControl("cmbIndicatRender") as TorlafenControl;
						// Item 0 is "Show as Icon" and item 1 is "Show as Text", matching the list
						// built in OnGetControlData; index 0 gives ShowAsIcon true.
						int idx = ctrl.DataSet.SelectedIndexes[0];
						data.ShowAsIcon = idx < 1;
					}
				}
				catch (Exception e)
				{
					aView.ErrorState.Set(e, AppError.Severe);
				}
			}
		}
	}

    [TorlafenClass("EditorHandler")]
    public class AQLTestQueryDialogHandler : TorlafenExecutable
    {
        public AQLTestQueryDialogHandler()
        {
        }

		[TorlafenMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(ITorlafenView aView)
        {
        }

		[TorlafenMethod("EditorHandler", "OnGetControlData")]
        public void OnGetControlData(ITorlafenView aView, ITorlafenControl aCtrl)
        {
            try
            {
                // The test result set is read from the activator globals under "query_test", the
                // same key AQLTestDataset uses.
                TorlafenDataSet querryTestDs = (TorlafenDataSet)aView.Activator.Globals["query_test"];
                
                switch (aCtrl.Name)
                {
                    case "queryDs" :
                    {
                        ((TorlafenPresentationDataSet)((TorlafenControl)aCtrl).PresentationObject).DataSet = querryTestDs;
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Severe);
            }
        }

		[TorlafenMethod("EditorHandler", "OnExitView")]
		public void OnExitView(ITorlafenView aView, bool bRes)
		{
        }
    }

    [TorlafenClass("PresentationObjectHandler")]
    public class AQLTestDataset : TorlafenExecutable
    {
        public AQLTestDataset()
        {
        }

		[TorlafenMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(TorlafenPresentationDataSet anObject)
		{
            anObject.DataSet = (TorlafenDataSet)anObject.View.Activator.Globals["query_test"];
        }
    }

    public class CalculatedPropertySQLTextValidationException : TorlafenCoreException
    {
        public CalculatedPropertySQLTextValidationException(String message)
            : base(message)
        {
        }
    }
}
