/*
 * Lists the local components owned by a base object and, when proposed-object handling is enabled
 * in the solution options, also the proposed local components, marking which local component each
 * proposal would replace. OnGetData stores the tech stereotype and the proposal option in fields,
 * which the query helper and the create and duplicate handlers then use. Other handlers create
 * components (optionally as copies of a standard component), replace a local component with a
 * proposal, include a proposal as a new local component, and switch visibility. The component
 * manager is created on first use and reused for the handler's lifetime.
 */
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class COM_LocalComponentsDataSet : ObjectRelationDataSet
	{
		private ComponentManager _compMngr = null;

		/// <summary>
		/// Set on every OnGetData from the solution options; decides whether proposal rows are
		/// merged in and whether PLC buttons stay visible.
		/// </summary>
		private bool bProposedEnabled;

		/// <summary>
		/// Starts empty and is set on every OnGetData; filters the component queries and is stamped
		/// on newly created instances.
		/// </summary>
		private string techStereotype = "";



		public COM_LocalComponentsDataSet()
		{ }

		private ComponentManager ComponentMngr
		{
			get
			{
				if (_compMngr is null)
				{
					_compMngr = SolutionFactory.CreateComponentManager(Cntx);
				}

				return _compMngr;
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// Read before CreateSimpleDataSet because GetComponents filters on it.
				techStereotype = ComponentManager.GetLocalComponentTechStereotype(Cntx);
				anObject.DataSet = null;
				ReadDefinition(anObject);

				bProposedEnabled = SolutionOptionsManager.GetOptions(Cntx).EnableProposedObjectHandling;
				CreateSimpleDataSet(anObject);
				this.EnableButtons(anObject);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				base.OnCreateInstance(anObject, anInfo);

				// A newly created local component starts visible and carries the tech stereotype.
				Cntx.PutValue(anInfo.Instance, "Visible", true);
				Cntx.SetStereotypeAndID(anInfo.Instance, techStereotype);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				var actionName = anInfo.Name;
				switch(actionName)
				{
					// Both actions copy the source component into the new instance, then set the
					// same owner, visibility and stereotype as a plain create.
					case "PLC_CreateFromStandardComponent":
					case "CopyFromStandardComponent":

						ComponentMngr.CreateLocalComponentAsCopy(aSrcRef, anInfo.Instance);
						anInfo.Instance.PutValue("Owner", anObject.BaseReference);
						anInfo.Instance.PutValue("Visible", true);
						anInfo.Instance.SetStereotypeAndID(techStereotype);
						break;

					case "PLC_CreateFromStandardComponentToReplace":

						// The first selected local component is the one the copy replaces; with
						// nothing selected the method returns before owner, visibility or
						// stereotype are set.
						var refArray = anObject.GetSelection();
						if (refArray.Count == 0)
						{
							return;
						}

						ComponentMngr.CreateLocalComponentAsCopy(aSrcRef, anInfo.Instance);
						anInfo.Instance.PutValue("Owner", anObject.BaseReference);
						anInfo.Instance.PutValue("Visible", true);
						anInfo.Instance.SetStereotypeAndID(techStereotype);
						anInfo.Instance.PutValue("ReplacedObject", refArray[0]);
						break;
					case "PLC_CreateToReplace":

						// Reuses this class's OnCreateInstance for visibility and stereotype, then
						// records the source as the replaced object.
						OnCreateInstance(anObject, anInfo);
						anInfo.Instance.PutValue("ReplacedObject", aSrcRef);
						break;

					default:

						break;

				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// When called only to check enabling, the method throws ActionEnableException carrying
			// the confirmation question instead of replacing anything.
			if (anInfo.EnableAction)
			{
				throw new ActionEnableException(SolTr.Translate("Would you like to replace the selected local component?"));
			}

			try
			{
				if(anInfo.Name == "PLC_Replace")
				{
					var refArray = anObject.GetSelection();
					if(refArray.Count == 0)
					{
						return;
					}

					var localCompRef = refArray[0];

					var replacementInstance = Cntx.GetInstanceForUpdate(localCompRef);
					// The ID is read before ClearLocalComponent and written back after the copy,
					// so the replaced component keeps its ID while taking the proposal's content.
					var ID = Cntx.GetStrValue(replacementInstance, "ID");
					ComponentMngr.ClearLocalComponent(localCompRef);


					var proposal = Cntx.GetInstance(anInfo.Reference);
					var htParentMapping = new Hashtable();
					ComponentMngr.CopyLocalComponent(proposal, replacementInstance, htParentMapping);

					replacementInstance.PutValue("ID", ID);

					// The owner relation is added again after the clear and copy.
					Cntx.AddRelation(replacementInstance.Reference, "Owner", anObject.BaseReference);


					// The proposal is deleted only after its content has been copied into the
					// selected component.
					Cntx.DeleteInstance(anInfo.Reference);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			// To avoid detach of instances from PLC
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name.Equals("NavigateToBase"))
				{
					// Navigation is redirected from the local component to the object in its
					// Component attribute.
					anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "Component");
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				var actionName = anInfo.Name;
				switch (actionName)
				{
					case "EnableDisableComponent":
						// The Visible value of anInfo.Reference decides the result for the whole
						// selection, e.g. if it is visible, every selected component is set to
						// hidden.
						var bVisible = Cntx.GetBoolValue(anInfo.Reference, "Visible");
						var refs = anObject.GetSelection();
						for (int i = 0; i < refs.Count; i++)
						{
							var aInstance = Cntx.GetInstanceForUpdate(refs[i]);

							if (aInstance != null)
							{
								Cntx.PutValue(aInstance, "Visible", !bVisible);
							}
						}
						break;

					case "PLC_Include":

						// Unlike the create handlers, inclusion copies the proposal's content into
						// a new LocalComponent without setting visibility or stereotype, then
						// deletes the proposal.
						var newInstance = Cntx.CreateInstance("LocalComponent");
						var proposal = Cntx.GetInstance(anInfo.Reference);
						var htParentMapping = new Hashtable();
						ComponentMngr.CopyLocalComponent(proposal, newInstance, htParentMapping);

						Cntx.AddRelation(newInstance.Reference, "Owner", anObject.BaseReference);
						Cntx.DeleteInstance(anInfo.Reference);
						break;

					default:
						base.OnExecuteAction(anObject, anInfo);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				var actionName = anInfo.Button.Name;
				switch (actionName)
				{
					case "AddSubComponent":
						var cls = Cntx.FindClassByName("LocalComponent");
						var strArray = cls.Stereotypes;
						if (strArray.Count <= 1)
							return;

						break;

					case "PLC_Replace":
						var dataSetPO = anObject as AlfaPresentationDataSet;
						// Only the first selected row is considered.
						var refIndexArray = dataSetPO.DataSet.SelectedIndexes;
						if (refIndexArray.Count == 0)
							return;

						var refArray = dataSetPO.DataSet.GetRefArray(refIndexArray[0], "ReplacedRef");
						// When proposals already point at this local component, the first one is
						// forced as the result and no selector is shown.
						if(refArray.Count > 0)
						{
							AlfaRefArray localCompRef = new AlfaRefArray(refArray[0]);
							anInfo.ForcedResult = localCompRef;
							break;
						}

						var attrNames = AlfaStrArray.FromCommaString("ID,Name,Version");
						// Otherwise all proposals owned by the base object are offered in a
						// multi-select data set selector.
						var dataSet = this.GetComponents("ProposedLocalComponent", anObject.BaseReference, attrNames, "Name,Version");


						if (!AlfaDataSet.IsNullOrEmpty(dataSet))
						{
							anInfo.SelectorInfo.DataSet = dataSet;
							anInfo.SelectorInfo.MultiSelect = true;
							anInfo.SelectorInfo.Caption = "Select Replacing Proposed Component";
							anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						}

						break;

					default:

						break;
				}

			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		private void EnableButtons(AlfaPresentationObject anObject)
		{
			// PLC buttons are hidden whenever proposal handling is off.
			if (!this.bProposedEnabled)
			{
				HidePLC_Buttons(anObject);
			}
		}

		public static void HidePLC_Buttons(AlfaPresentationObject anObject)
		{
			var attrNames = AlfaStrArray.FromCommaString("PLC_Sep1,PLC_Include,PLC_Dismiss,PLC_Replace,PLC_Sep2,PLC_Create,PLC_CreateToReplace,&PLC_Add,PLC_CreateFromStandardComponent,PLC_CreateFromStandardComponentToReplace");
			foreach (var attrName in attrNames)
			{
				// Names with no matching button are skipped.
				var viewButton = anObject.FindButtonByName(attrName);
				if (viewButton != null)
				{
					viewButton.Visible = false;
				}
			}
		}

		private void CreateSimpleDataSet(AlfaPresentationDataSet anObject)
		{
			// Columns come from the view definition; Visible and Component are added because
			// GetComponents reads them for row colour and category.
			AlfaStrArray ur = new AlfaStrArray(vx.GetDataSetColumns(), ',');
			if (!ur.Contains("Visible")) {
				ur.Add("Visible");
			}
				
			var strProps = vx.SortProps;

			ur.Adjoin("Component");
			ur.Adjoin("Name");
			ur.Adjoin("Version");

			var dataSet = this.GetComponents("LocalComponent", anObject.BaseReference, ur, strProps);
			if (bProposedEnabled)
			{
				// Added after the local query, so only the proposal query fetches ReplacedObject.
				ur.Add("ReplacedObject");
				if (AlfaDataSet.IsNullOrEmpty(dataSet))
				{
					// An empty local set becomes null so the proposal set can become the whole
					// result.
					dataSet = null;
				}
				else
				{
					foreach (AlfaDataSetRow row in dataSet.Rows)
					{
						// Local rows are tagged SELFLC.
						row.AddCategory("SELFLC");
					}
				}

				var propDS = this.GetComponents("ProposedLocalComponent", anObject.BaseReference, ur, strProps);
				if (!AlfaDataSet.IsNullOrEmpty(propDS))
				{
					// Maps each replaced local component to the names and references of the
					// proposals that replace it; a proposal already listed is not added twice.
					Dictionary<AlfaReference, Tuple<AlfaStrArray, AlfaRefArray>> htReplacedObjects = new Dictionary<AlfaReference, Tuple<AlfaStrArray, AlfaRefArray>>();

					
					propDS.AddColumn("Proposed", AlfaValueType.Boolean, false);
					propDS.AddColumn("Replaced", AlfaValueType.Text, false);
					propDS.AddColumn("ReplacedRef", AlfaValueType.ReferenceArray, false);
					var colIndexPr = propDS.GetColIndex("Proposed");

					for (int i = 0; i < propDS.Count; i++)
					{
						var proposalRef = propDS[i].Reference;
						propDS[i][colIndexPr].Set(true);
						var replacedObject = propDS.GetReference(i, "ReplacedObject");
						if (!replacedObject.IsEmpty)
						{
							var name = propDS.GetString(i, "Name");
							Tuple<AlfaStrArray, AlfaRefArray> nameAndRefArray;
							if (!htReplacedObjects.TryGetValue(replacedObject, out nameAndRefArray))
							{
								nameAndRefArray = new Tuple<AlfaStrArray, AlfaRefArray>(new AlfaStrArray(), new AlfaRefArray());
								htReplacedObjects.Add(replacedObject, nameAndRefArray);
							}
							if(!nameAndRefArray.Item2.Contains(proposalRef))
							{
								nameAndRefArray.Item1.Add(name);
								nameAndRefArray.Item2.Add(proposalRef);
							}
						}
					}
					
					// Removed so the proposal columns line up with the local set, which was
					// queried without ReplacedObject.
					propDS.RemoveColumn("ReplacedObject");

					if (dataSet == null)
					{
						dataSet = propDS;
					}
					else
					{
						dataSet.AddColumn("Proposed", AlfaValueType.Boolean, false);
						dataSet.AddColumn("Replaced", AlfaValueType.Text, false);
						dataSet.AddColumn("ReplacedRef", AlfaValueType.ReferenceArray, false);
						for(int i = 0; i < dataSet.Count; i++)
						{
							var lcompRef = dataSet[i].Reference;
							Tuple<AlfaStrArray, AlfaRefArray> nameAndRefArray;
							if(htReplacedObjects.TryGetValue(lcompRef, out nameAndRefArray))
							{
								// Only the names are sorted, e.g. "B","A" becomes "A","B"; the
								// reference list stays in proposal row order.
								nameAndRefArray.Item1.Sort();
								dataSet.SetValue(i, "Replaced", nameAndRefArray.Item1);
								dataSet.SetValue(i, "ReplacedRef", nameAndRefArray.Item2);
							}
							else
							{
								// Local components that no proposal replaces are tagged SELFLCEMP.
								dataSet[i].AddCategory("SELFLCEMP");
							}
						}
						// Proposal rows are appended after the local rows.
						dataSet.AddDataSet(propDS, true);
					}

					dataSet.Info.CreateColInfo(SolTr.Translate("Proposed"), dataSet.GetColIndex("Proposed"));
					dataSet.Info.CreateColInfo(SolTr.Translate("Replaced Object"), dataSet.GetColIndex("Replaced"));
				}
				else
				{
					// Without proposals, every local row is SELFLCEMP and the Replace button is
					// disabled.
					if(!AlfaDataSet.IsNullOrEmpty(dataSet))
					{
						foreach (AlfaDataSetRow row in dataSet.Rows)
						{					
							row.AddCategory("SELFLCEMP");					
						}
					}
					var buttonReplace = anObject.FindButtonByName("PLC_Replace");
					if(buttonReplace != null)
						buttonReplace.Enabled = false;
				}
			}

			// May be null when neither local nor proposed components exist.
			anObject.DataSet = dataSet;
		}

		private AlfaDataSet GetComponents(string aClassName, AlfaReference aBaseRef, AlfaStrArray showProps, string aSortProps)
		{
			var sql = new AlfaSql(aClassName, showProps.ToCommaString(), aSortProps)
			{
				Where = $"Owner Contains '{aBaseRef}'"
			};

			if(techStereotype != "")
			{
				// The stereotype filter wraps the owner filter in a prefix AND, e.g. "(AND
				// Stereotype = 'T' Owner Contains '…')".
				sql.Where = $"(AND Stereotype = '{techStereotype}' " + sql.Where + ")";
			}

			var dataSet = Cntx.GetDataSet(sql);
			var visibleInd = dataSet.GetColIndex("Visible");
			var compInd = dataSet.GetColIndex("Component");

			for (int i = 0; i < dataSet.Count; i++)
			{
				// Rows with Visible false are drawn grey; a column index of -1 means that column
				// was not requested and the check is skipped.
				if (visibleInd != -1 && !dataSet[i].GetBool(visibleInd))
				{
					dataSet[i].RowInfo = new AlfaDataSetRowInfo(Color.Gray);
				}

				if (compInd != -1 && !dataSet[i].GetReference(compInd).IsEmpty)
				{
					// Rows with a Component reference are tagged WITHBASE before that column is
					// removed below.
					dataSet[i].Category = "WITHBASE";
				}
			}

			// Name and Version merge into Name, e.g. "App" and "2" give "App v.2".
			dataSet.JoinColumns("Name,Version", "Name", " v.");

			dataSet.RemoveColumn("Component");
			vx.CreateDataSetInfo(dataSet, null);

			return dataSet;
		}
	}
}
