/*
 * Editor handlers for demands, demand redefinition, deployments and deputy substitution; each
 * catches its exceptions and stores them in the view's ErrorState. The demand handler creates the
 * demand when a new instance is entered. It also fills the project, priority and classification
 * lists and writes the selected types back as one comma-separated value. The redefine handler
 * copies the selected demand's data into the dialog, then links the new objects to it and sets its
 * redefined status. The deployment handler presets a new deployment, offers stacks plus two
 * pseudo-entries, and on confirm creates a stack and deployment elements. The deputy handler lists
 * the objects' deputies and substitutes one for another.
 */
using System;
using System.Collections;
using System.Data;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class DEM_EditorHandler : ArtifactEditorHandler
	{

		/// <summary>
		/// Created on first use by DEMManager with the current Cntx, then reused.
		/// </summary>
		protected DemandManager _demMan;
		protected bool isNew = false;
		protected AlfaReference oldPrsnRef = AlfaReference.Empty;

		#region Constructor

		public DEM_EditorHandler() : base()
		{
		}
		#endregion

		#region Custom Properties
		public DemandManager DEMManager
		{
			get
			{
				if (_demMan == null)
				{
					_demMan = SolutionFactory.CreateDemandManager(Cntx);
				}

				return _demMan;
			}
		}
		#endregion

		#region Briritor EditorHandler


		#region OnEnterView
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(
			IAlfaView aView)	// the view being entered
		{
			try
			{
				// Whether the instance is new is recorded before base.OnEnterView runs, and the
				// demand is created before it too.
				isNew = Cntx.IsInstanceNew(aView.BaseReference);
				if (isNew)
					DEMManager.CreateDemand(aView.BaseReference);

				base.OnEnterView(aView);
			}
			catch (Exception exc)
			{
				// Errors are kept in the view's error state instead of propagating; OnExitView
				// checks this state and stops when it is set.
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}
		#endregion OnEnterView


		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetProjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaReference release = Cntx.GetRefValue(aView.BaseReference, "AssignedToProject");
				ProjectManager projectManager = new ProjectManager(Cntx);
				projectManager.Init();

				AlfaStrArray projectStereotype = new AlfaStrArray();
				ProjectStereotypeArray projectStereotypeArr = projectManager.GetAllStereotypes();
				// The loop stops at the first stereotype flagged DefaultForDemand, so at most one
				// name is collected.
				for (Int32 i = 0; i < projectStereotypeArr.Count; i++)
				{
					if (projectStereotypeArr[i].DefaultForDemand)
					{
						projectStereotype.Add(projectStereotypeArr[i].Name);
						break;
					}
				}

				// Without a default stereotype the control gets no data set at all.
				if (projectStereotype.Count == 0)
					return;

				AlfaSql rsSql = new AlfaSql("Project", @"Name,Number", @"Name,Number");
				// For stereotype "X" with retired statuses "A,B" this builds "(OR (AND Stereotype
				// = 'X' Status <> 'A' Status <> 'B' ))", appended to Where.
				rsSql.Where += "(OR ";
				for (Int32 i = 0; i < projectStereotype.Count; i++)
				{
					AlfaStrArray retiredStatuses = new AlfaStrArray(Cntx.ReleaseStatusManager.GetRetiredStatusSet("Project:" + projectStereotype[i]), ',');
					rsSql.Where += "(AND Stereotype = '" + projectStereotype[i] + "' ";
					if (retiredStatuses.Count != 0)
					{
						for (int j = 0; j < retiredStatuses.Count; j++)
						{
							rsSql.Where += "Status <> '" + retiredStatuses[j] + "' ";
						}
					}
					rsSql.Where += ")";
				}
				rsSql.Where += ")";

				AlfaDataSet ds = Cntx.GetDataSet(rsSql);
				// A row is inserted at position 0 ahead of the projects, and the current project
				// is selected only when the reference is not empty.
				ds.InsertRow(0);

				if (!release.IsEmpty)
					ds.Select(release);

				aCtrl.DataSet = ds;
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetPrioritySet(IAlfaView aView, IAlfaControl aCtrl)
		{
			bool MultipleValueEditor = true;	// whether the way the value is read allows multiple values to be specified
			try
			{
				AlfaStrArray names = DemandManager.GetDemandPriorities(Cntx);
				AlfaDataSet ds = Cntx.CreateStringDataSet(names, false, true, false);

				string value = Cntx.GetStrValue(aView.BaseReference, "Priority");

				if (MultipleValueEditor)
				{
					int i = names.IndexOf(value);
					if (i >= 0)
					{
						// The found index is shifted by one before selecting, e.g. a priority at
						// index 2 of names selects row 3 of ds, whereas the classification list
						// selects the same index.
						i++;
						ds.Select(i, true);
						aCtrl.Data = value;
					}
				}

				aCtrl.DataSet = ds;
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetClassificationsSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			bool MultipleValueEditor = true;	// whether the way the value is read allows multiple values to be specified
			try
			{
				AlfaStrArray names = DemandManager.GetDemandClassifications(Cntx);
				AlfaDataSet ds = Cntx.CreateStringDataSet(names, false, false, false);

				// The stored value is split on commas; each part found in names is selected and
				// parts not in names are ignored, e.g. "A,C" selects the rows of A and C.
				AlfaStrArray values = new AlfaStrArray(Cntx.GetStrValue(aView.BaseReference, "Classification"), ',');

				if (MultipleValueEditor)
				{
					for (int i = 0; i < values.Count; i++)
					{
						int index = names.IndexOf(values[i]);
						if (index >= 0)
						{
							ds.Select(index, true);
						}
					}
				}

				aCtrl.DataSet = ds;
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}

		[AlfaMethod("EditorHandler", "OnPutControlData")]
		public void OnSetTypeSet(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string result = "";
				// With no data set or no selection, Type is cleared rather than set to an empty
				// string.
				if(aCtrl.DataSet == null || aCtrl.DataSet.SelectedIndexes.Count == 0)
				{
					Cntx.ClearValue(aView.BaseReference, "Type");
					return;
				}

				AlfaIntArray aSelIndList = aCtrl.DataSet.SelectedIndexes;
				for (int i = 0; i < aSelIndList.Count; i++)
				{
					int ind = aSelIndList[i];
					// Negative indexes and rows with an empty Name are skipped, so selecting
					// "Bug", "" and "Task" yields "Bug,Task".
					if (ind > -1)
					{
						string value = aCtrl.DataSet.GetString(ind, "Name");
						if (value != "")
						{
							// The comma depends on whether a value was already written, so skipped
							// selections do not add a separator.
							if (result.Length > 0)
								result += ",";

							result += value;
						}
					}
				}
				// The same joined string is shown in the control and stored in Type.
				aCtrl.Data = result;
				Cntx.PutValue(aView.BaseReference, "Type", result);
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}

		#region OnExitView
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(
			IAlfaView aView,
			bool bRes)
		{
			// The base exit runs first; if it or an earlier step set an error, or the dialog was
			// cancelled, nothing more is done.
			base.OnExitView(aView, bRes);

			if (aView.ErrorState.IsError)
				return;

			if (!bRes)
				return;

			try
			{
				if (Cntx.IsInstanceNew(aView.BaseReference))
				{
					// The "as" cast gives null when the global is absent or not a reference, and
					// then the architecture update is skipped.
					AlfaReference riskMitigator = aView.Globals["CreateFromRiskMitigation"] as AlfaReference;

					if (riskMitigator != null)
					{
						RiskManager.UpdateDemandArchitecture(Cntx, riskMitigator, aView.BaseReference);
					}
				}
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}
		#endregion OnExitView
		#endregion Briritor EditorHandler

	}
	/// <summary>
	/// Handler for entering new name
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class DEM_RedefineEditorHandler : AlfaExecutable
	{
		#region Private fields

		/// <summary>
		/// Set in OnEnterView and used in OnExitView, so entering the view must come before a
		/// confirmed exit.
		/// </summary>
		private AlfaReference objRef = AlfaReference.Empty;

		#endregion

		#region Demand Briritor EditorHandler

		#region OnEnterView
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(
			IAlfaView aView)	// the view being entered
		{
			try
			{
				objRef = Cntx.GetRefValue(aView.BaseReference, "SelectedObject");
				if (objRef == null)
					return;

				// Copies the selected demand's Name and RedefinedDemands into the dialog instance,
				// so the dialog starts with those values.
				Cntx.PutValue(aView.BaseReference, "Name", Cntx.GetStrValue(objRef, "Name"));
				Cntx.PutValue(aView.BaseReference, "RedefinedDemands", Cntx.GetRefArrayValue(objRef, "RedefinedDemands"));
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}
		#endregion OnEnterView

		#region OnExitView
		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(
			IAlfaView aView,
			bool bRes)
		{
			if (bRes)
			{
				try
				{
					AlfaRefArray aRefList = Cntx.GetRefArrayValue(aView.BaseReference, "NewObjects");
					for (int i = 0; i < aRefList.Count; i++)
					{
						// Each new object is related to the originally selected demand, not to the
						// dialog instance.
						Cntx.AddRelation(objRef, "RedefinedDemands", aRefList[i]);
					}

					// The status is changed only when a release status definition for Demand
					// exists; otherwise only the relations are added.
					var rsd = Cntx.ReleaseStatusManager.GetReleaseStatusDef("Demand");
					if (rsd != null)
					{
						string rStatus = rsd.RedefinedStatus;
						Cntx.GetInstanceForUpdate(objRef).PutValue("Status", rStatus);
					}

				}
				catch (Exception exc)
				{
					aView.ErrorState.Set(exc, AppError.Ok);
				}
			}

			// return the result to the caller
			Cntx.PutValue(aView.BaseReference, "DlgResult", bRes);
		}
		#endregion OnExitView
		#endregion Demand Briritor EditorHandler


	}

	/// <summary>
	/// Deployment edit dialog handler class
	/// </summary>
	[AlfaClass("EditorHandler")]
	public class DeploymentEditorHandler : ArtifactEditorHandler
	{
		#region Local variables

		/// <summary>
		/// Built in OnEnterView for new deployments and reused in OnExitView for the names of the
		/// new stack and elements; it stays empty when no Object is set.
		/// </summary>
		private string name = "";

		#endregion

		#region Constructor

		public DeploymentEditorHandler() : base()
		{
		}
		#endregion

		#region Briritor EditorHandler


		#region OnEnterView
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public override void OnEnterView(
		  IAlfaView aView)	// the view being entered
		{
			base.OnEnterView(aView);

			try
			{
				if (Cntx.IsInstanceNew(aView.BaseReference))
				{
					AlfaReference belongTo = Cntx.GetRefValue(aView.BaseReference, "Object");
					if (!belongTo.IsEmpty)
					{
						AlfaDataSet ds = Cntx.GetDataSet(belongTo, @"Name,Version,StartDate,EndDate", "");
						// Joins Name and Version with " v.", e.g. "App" and "2" give "App v.2".
						name = ds.GetCombinedString(0, "Name,Version", " v.", true);

						Cntx.PutValue(aView.BaseReference, "StartDate", ds.GetDate(0, "StartDate"));
						Cntx.PutValue(aView.BaseReference, "EndDate", ds.GetDate(0, "EndDate"));

					}
					// With no Object, name is empty and the deployment is named with a leading
					// space before the translated word.
					Cntx.PutValue(aView.BaseReference, "Name", name + " " + SolTr.Translate("Deployment"));
					Cntx.PutValue(aView.BaseReference, "ObjectState", ObjectStateManager.GetPlanStateName(Cntx));
				}
				else
				{
					// Existing deployments hide the stack list, and OnGetStacks then returns
					// without loading data.
					IAlfaControl ctrl = aView.FindControl("cmbStack");
					if (ctrl != null)
						ctrl.Visible = false;
				}
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}
		#endregion OnEnterView

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetStacks(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				if (!aCtrl.Visible)
					return;

				AlfaReference belongTo = Cntx.GetRefValue(aView.BaseReference, "Object");
				AlfaSql rsSql = new AlfaSql("Stack", @"Name", @"Name");
				AlfaDataSet ds;

				rsSql.Where = "Owner CONTAINS '" + belongTo + "'";
				ds = Cntx.GetDataSet(rsSql);
				// The two pseudo-entries use the Deployment class id with instance ids 1 and 2;
				// OnExitView recognises them by exactly these values.
				int noStackStackClassId = Cntx.GetClassId("Deployment");
				ds.InsertRow(0);
				ds[0].Reference = new AlfaReference(noStackStackClassId, 1, 0);
				ds[0][0].Set(SolTr.Translate("--- New Stack ---"));
				// The second insert at position 0 pushes "New Stack" to row 1, so the order is
				// "Without Stack", "New Stack", then the real stacks.
				ds.InsertRow(0);
				ds[0].Reference = new AlfaReference(noStackStackClassId, 2, 0);
				ds[0][0].Set(SolTr.Translate("--- Without Stack ---"));

				AlfaReference release = Cntx.GetRefValue(aView.BaseReference, "Stack");
				// If the current Stack is not in the list, row 0 ("Without Stack") is selected and
				// written back, making it the default.
				if (ds.Rows.IndexOf(release) != -1)
					ds.Select(release);
				else
				{
					ds.Select(0);
					Cntx.PutValue(aView.BaseReference, "Stack", ds[0].Reference);
				}

				aCtrl.DataSet = ds;
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}

		#region OnExitView
		[AlfaMethod("EditorHandler", "OnExitView")]
		public override void OnExitView(
			IAlfaView aView,
			bool bRes)
		{
			// call the base exit view
			base.OnExitView(aView, bRes);

			if (aView.ErrorState.IsError)
				return;
			if (!bRes)
				return;

			try
			{
				if (Cntx.IsInstanceNew(aView.BaseReference))
				{
					AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
					AlfaReference ownerRef = Cntx.GetRefValue(inst, "Object");
					int noStackStackClassId = Cntx.GetClassId("Deployment");
					AlfaReference stackRef = Cntx.GetRefValue(inst, "Stack");
					//если указали создать новый Stack
					//Create new Stack and DeployementElement
					if (stackRef.ClassId == noStackStackClassId && stackRef.InstanceId == 1)
					{
						AlfaInstance newStack = Cntx.CreateInstance("Stack");
						// The stack is named from the name field computed on entry, made unique
						// among the owner's stacks.
						string uniqueName = CreateUniqueStackName(name, ownerRef);
						newStack.PutValue("Name", uniqueName);
						newStack.PutValue("Owner", ownerRef);
						newStack.PutValue("StartDate", inst.GetValue("StartDate"));
						newStack.PutValue("EndDate", inst.GetValue("EndDate"));
						newStack.PutValue("Version", "1");
						stackRef = newStack.Reference;
						AlfaInstance newDeploymentElement = Cntx.CreateInstance("DeploymentElement");
						newDeploymentElement.PutValue("Deployment", inst.Reference);
						newDeploymentElement.PutValue("Component", ownerRef);
						newDeploymentElement.PutValue("Object", ownerRef);
						newDeploymentElement.PutValue("Name", name);
						// Replaces the pseudo-reference on the deployment with the newly created
						// stack.
						inst.PutValue("Stack", stackRef);
					}
					//если указали без Stack (Its better practise than reference on none Stack without deployementelement
					//Create New Deployement element 
					else if (stackRef.ClassId == noStackStackClassId && stackRef.InstanceId == 2)
					{
						// Instance id 2 is "Without Stack", so the pseudo-reference is cleared
						// before the elements are created.
						inst.ClearValue("Stack", false);
						AlfaInstance newDeploymentElement = Cntx.CreateInstance("DeploymentElement");
						newDeploymentElement.PutValue("Deployment", inst.Reference);
						newDeploymentElement.PutValue("Component", ownerRef);
						newDeploymentElement.PutValue("Object", ownerRef);
						newDeploymentElement.PutValue("Name", name);
						string className = Cntx.GetClassName(ownerRef);
						//for Application and Component - create element for all local components
						if (className.Equals("Application") || className.Equals("Component"))
						{
							AlfaRefArray components = ApplicationManager.GetLocalComponents(Cntx, ownerRef);
							AlfaReference platform = Cntx.GetRefValue(ownerRef, "Platform");
							if (!platform.IsEmpty)
							{
								components.Adjoin(Cntx.GetRefArrayValue(platform, "ConsistsOf"));
							}
							if (components.Count > 0)
							{
								AlfaDataSet ds = Cntx.GetDataSet(components, "Name,Version", "");
								for (int i = 0; i < ds.Count; i++)
								{
									AlfaInstance newDE = Cntx.CreateInstance("DeploymentElement");
									newDE.PutValue("Deployment", inst.Reference);
									newDE.PutValue("Component", ds[i].Reference);
									newDE.PutValue("Object", ownerRef);
									newDE.PutValue("Name", ds.GetCombinedString(i, "Name,Version", " v.", true));
								}

							}

						}
						// For a StandardPlatform, one extra element is created per platform
						// element and per item of its ConsistsOf.
						if (className.Equals("StandardPlatform"))
						{
							AlfaRefArray pels = StandardPlatformManager.GetPlatformElements(Cntx, ownerRef);
							pels.Adjoin(Cntx.GetRefArrayValue(ownerRef, "ConsistsOf"));
							if (pels.Count > 0)
							{
								AlfaDataSet ds = Cntx.GetDataSet(pels, "Name,Version", "");
								for (int i = 0; i < ds.Count; i++)
								{
									AlfaInstance newDE = Cntx.CreateInstance("DeploymentElement");
									newDE.PutValue("Deployment", inst.Reference);
									newDE.PutValue("Component", ds[i].Reference);
									newDE.PutValue("Object", ownerRef);
									newDE.PutValue("Name", ds.GetCombinedString(i, "Name,Version", " v.", true));
								}

							}

						}
					}
					//если указали Stack
					else if (stackRef.InstanceId > 0)
					{
						inst.PutValue("Stack", stackRef);
						AlfaInstance newDeploymentElement = Cntx.CreateInstance("DeploymentElement");
						newDeploymentElement.PutValue("Deployment", inst.Reference);
						newDeploymentElement.PutValue("Component", ownerRef);
						newDeploymentElement.PutValue("Object", ownerRef);
						newDeploymentElement.PutValue("Name", name);
					}
				}

			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}
		}

		/// <summary>
		/// Counts up from 1 until the name is free among the owner's stacks, e.g. with "X Stack 1"
		/// and "X Stack 2" present it returns "X Stack 3".
		/// </summary>
		private string CreateUniqueStackName(string aName, AlfaReference anObjRef)
		{
			AlfaSql rsSql = new AlfaSql("Stack", @"Name", @"Name");
			rsSql.Where = "Owner CONTAINS '" + anObjRef + "'";
			AlfaStrArray sa = Cntx.GetDataSet(rsSql).GetColumnStrArray("Name", false);
			string numberedName = aName + " Stack 1";
			int i = 2;
			while (sa.Contains(numberedName))
			{
				numberedName = aName + " Stack " + i.ToString();
				i++;
			}
			return numberedName;

		}
		#endregion OnExitView
		#endregion Briritor EditorHandler

	}


	[AlfaClass("EditorHandler")]
	public class DeputySubstitute_Handler : AlfaExecutable
	{

		#region Constructor

		public DeputySubstitute_Handler() : base()
		{
		}
		#endregion

		#region Deputy Briritor EditorHandler

		#region OnEnterView
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(
			IAlfaView aView)	// the view being entered
		{
		}
		#endregion OnEnterView

		#region OnGetControlData
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetDeputies(IAlfaView aView,    // the View owning the object 
			IAlfaControl aCtrl)	// the control requesting data
		{
			try
			{
				AlfaRefArray objList = Cntx.GetRefArrayValue(aView.BaseReference, "Objects");
				// Collects the deputies of all the listed objects into a single list.
				AlfaRefArray deputies = ResponsibilitiesManager.GetAllObjectDeputyPersons(Cntx, objList);

				AlfaDataSet ds = Cntx.GetDataSet(deputies, "Name", "Name");

				AlfaReference release = Cntx.GetRefValue(aView.BaseReference, "OldDeputy");
				// With no deputies, nothing is selected and OldDeputy is left unchanged.
				if (ds.Count != 0)
				{
					if (!release.IsEmpty && ds.Rows.IndexOf(release) != -1)
						ds.Select(release);
					else
					{
						// Otherwise an OldDeputy that is not in the list is replaced by the first
						// row, so the stored value always matches a listed deputy.
						ds.Select(0);
						Cntx.PutValue(aView.BaseReference, "OldDeputy", ds[0].Reference);
					}
				}

				aCtrl.DataSet = ds;
			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}

		}
		#endregion OnGetControlData

		#region OnExitView
		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(
			IAlfaView aView,
			bool bRes)
		{
			try
			{
				if (!bRes)
					return;

				AlfaReference oldDeputy = Cntx.GetRefValue(aView.BaseReference, "OldDeputy");
				if (oldDeputy.IsEmpty)
					return;

				AlfaReference newDeputy = Cntx.GetRefValue(aView.BaseReference, "NewDeputy");
				// Nothing is substituted when no new deputy is chosen or it is the same person as
				// the old one.
				if (newDeputy.IsEmpty || oldDeputy.Equals(newDeputy))
					return;

				AlfaRefArray objectRefs = Cntx.GetRefArrayValue(aView.BaseReference, "Objects");
				// The substitution is limited to the objects held on the dialog instance.
				ResponsibilitiesManager.SubstituteDebuty(Cntx, oldDeputy, newDeputy, objectRefs);


			}
			catch (Exception exc)
			{
				aView.ErrorState.Set(exc, AppError.Ok);
			}

		}
		#endregion OnExitView
		#endregion Deputy Briritor EditorHandler

	}
}
