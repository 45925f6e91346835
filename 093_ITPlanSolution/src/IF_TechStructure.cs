/*
 * Presents and edits the technical structure of an information flow. This covers its source and
 * target interface components and the ordered interface systems between them. OnGetData loads the
 * flow into the ifObject field and builds a table: a header row and a component row for the
 * source, the same for the target, then a header followed by one row per interface system. The
 * other handlers all read ifObject, so OnGetData must have run on the same handler instance before
 * them. Add, copy and detach actions keep the flow's relations and its interface system sequence
 * in step. Edit and navigate actions redirect a component row to the related interface system
 * instance or system.
 */
using System;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
  public class IF_TechStructure : AlfaExecutable
	{
		/// <summary>
		/// Set only by OnGetData. The other handlers use it without a null check and see the state
		/// from the last OnGetData call, including the Systems set.
		/// </summary>
		protected InformationFlowObject ifObject;
		
		public IF_TechStructure() {}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				AlfaReference objectReference = anObject.BaseReference;

				ifObject = InformationFlowManager.GetIFObject(Cntx, objectReference);

				AlfaDataSet interfaceSystems = InformationFlowManager.GetSortedInterfaceSystems(Cntx, ifObject);

				// The sorted set both sets the sequence and is kept as Systems, so later lookups
				// by row reference use the same rows that were displayed.
				ifObject.SetISSequence(interfaceSystems);
				ifObject.Systems = interfaceSystems;

				AlfaRefArray systems = interfaceSystems.GetColumnRefArray("System");
				systems.Adjoin(interfaceSystems.GetColumnRefArray("LocalComponent"));

				// Systems, local components and both endpoint components are looked up in one
				// query, and each display row then finds its entry by IndexOf.
				AlfaRefArray objects = new AlfaRefArray(systems);
				objects.Adjoin(ifObject.Source.Component);
				objects.Adjoin(ifObject.Target.Component);

				AlfaDataSet namesAndVersions = Cntx.GetDataSet(objects, "ID,Name,Version", 
					"Name,Version");

				AlfaDataSet systemSet = Cntx.CreateDataSet();
				systemSet.AddColumn("Type", AlfaValueType.String);
				systemSet.AddColumn("ID", AlfaValueType.String);
				systemSet.AddColumn("Object", AlfaValueType.String);

				// Header rows get the caption bar font to set them apart from data rows.
				Font font = Cntx.ModelSource.GuiScheme.CaptionBarFont.CreateFont();

				systemSet.Info = new AlfaDataSetInfo();
				systemSet.Info.CreateColInfo("", systemSet.GetColIndex("Type"), 30);
				systemSet.Info.CreateColInfo("", systemSet.GetColIndex("ID"), 10);
				systemSet.Info.CreateColInfo("", systemSet.GetColIndex("Object"), 60);

				AlfaDataSetRow row = systemSet.AddEmptyRow();
				row.RowInfo = new AlfaDataSetRowInfo(font);
				systemSet.SetValue(row, "Type", SolTr.Translate("Source Interface"));

				// The source component row is always added, so the layout stays fixed even with no
				// source. In that case the row stays blank and has no reference.
				row = systemSet.AddEmptyRow();
				if (!ifObject.Source.Component.IsEmpty)
				{
					row.Reference = ifObject.Source.Component;
					int ifc = namesAndVersions.Rows.IndexOf(ifObject.Source.Component);
					if (ifc != -1)
					{
						systemSet.SetValue(row, "ID", namesAndVersions.GetCombinedString(ifc, "ID", " "));
						systemSet.SetValue(row, "Object", namesAndVersions.GetCombinedString(ifc, "Name,Version", " "));
					}

					// An endpoint with its own interface system instance is marked ISystem like
					// the rows below it.
					if (!ifObject.Source.Reference.IsEmpty)
						row.Category = "ISystem";
				}

				row = systemSet.AddEmptyRow();
				row.RowInfo = new AlfaDataSetRowInfo(font);
				systemSet.SetValue(row, "Type", SolTr.Translate("Target Interface"));

				row = systemSet.AddEmptyRow();
				if (!ifObject.Target.Component.IsEmpty)
				{
					row.Reference = ifObject.Target.Component;
					int ifc = namesAndVersions.Rows.IndexOf(ifObject.Target.Component);
					if (ifc != -1)
					{
						systemSet.SetValue(row, "ID", namesAndVersions.GetCombinedString(ifc, "ID", " "));
						systemSet.SetValue(row, "Object", namesAndVersions.GetCombinedString(ifc, "Name,Version", " "));
					}

					if (!ifObject.Target.Reference.IsEmpty)
						row.Category = "ISystem";
				}

				row = systemSet.AddEmptyRow();
				row.RowInfo = new AlfaDataSetRowInfo(font);
				systemSet.SetValue(row, "Type", SolTr.Translate("Interface Systems"));

				for (int i = 0; i < interfaceSystems.Count; i++)
				{
					AlfaReference isRef = interfaceSystems[i].Reference;
					AlfaReference componentRef = interfaceSystems.GetReference(i, "System");
					AlfaReference localComponentRef = interfaceSystems.GetReference(i, "LocalComponent");

					int row_id = namesAndVersions.Rows.IndexOf(componentRef);
					string partId = "";
					string part = "";
					if (row_id != -1)
					{
						partId = namesAndVersions.GetCombinedString(row_id, "ID", " ");
						part = namesAndVersions.GetCombinedString(row_id, "Name,Version", " ");
					}
					string objId = partId;
					string obj = part;
					// With a local component, the ID comes from it and the label becomes "system
					// (local)", for example "CRM 2 (Adapter 1)". If the system itself was not
					// found, the label is only the local component.
					if (!localComponentRef.IsEmpty)
					{
						row_id = namesAndVersions.Rows.IndexOf(localComponentRef);
						if (row_id != -1)
						{
							string lsComponent = namesAndVersions.GetCombinedString(row_id, "Name,Version", " ");

							objId = namesAndVersions.GetCombinedString(row_id, "ID", " ");
							if (part != "")
								obj = part + " (" + lsComponent + ")";
							else
								obj = lsComponent;
						}
					}

					// These rows carry the interface system reference, not the component;
					// OnBeforeNavigate maps it back to the system or local component.
					row = systemSet.AddEmptyRow(isRef);
					systemSet.SetValue(row, "ID", objId);
					systemSet.SetValue(row, "Object", obj);
					row.Category = "ISystem";
				}

				anObject.DataSet = systemSet;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public void OnCreateInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference objectReference = anObject.BaseReference;

				switch (anInfo.Button.Name)
				{
					case "CopyInterfaceSystem":
						// Only the first selected row is copied; any further selection is ignored.
						AlfaRefArray selInterfaceSystems = anObject.GetSelection();
						if (selInterfaceSystems.Count == 0)
							return;
						AlfaInstance isInstance = Cntx.GetInstance(selInterfaceSystems[0]);
						if (isInstance == null)
							return;
						InformationFlowManager.CopyInterfaceSystem(Cntx, isInstance, anInfo.Instance, null, true);
						// The new instance is appended to the sequence after the copy has filled
						// it.
						ifObject.AddNewObjectToISSequence(Cntx, anInfo.Instance);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference objectReference = anObject.BaseReference;

				switch (anInfo.Button.Name)
				{
					case "AddSourceInterface":
						Cntx.AddRelation(objectReference, "SourceInterface", anInfo.Reference);
						// The relation is added first, then the loaded endpoint is switched to the
						// chosen component so later edit and detach handlers match it.
						ifObject.Source.ChangeInterfaceComponent(Cntx, anInfo.Reference);
						break;
					
					case "AddTargetInterface":
						Cntx.AddRelation(objectReference, "TargetInterface", anInfo.Reference);
						ifObject.Target.ChangeInterfaceComponent(Cntx, anInfo.Reference);
						break;
						
					case "AddInterfaceApplications":
					case "AddInterfaceComponents":
					case "AddInterfaceSystems":
						// The duplicate check uses Systems from the last OnGetData; an object that
						// already has an interface system is skipped without a message.
						if (!InformationFlowManager.InterfaceSystemExists(ifObject.Systems, anInfo.Reference, AlfaReference.Empty))
						{
							AlfaInstance interfaceSystem = InformationFlowManager.CreateInterfaceSystem(Cntx, anObject.BaseReference, anInfo.Reference, AlfaReference.Empty);
							ifObject.AddNewObjectToISSequence(Cntx, interfaceSystem);
						}
						break;
					
					default:
						// Any other button raises an error, which the catch below reports through
						// the error state.
						throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference objectReference = anObject.BaseReference;
				AlfaReference detachingReference = anInfo.Reference;
				string detSTypeName = Cntx.GetClassName(detachingReference.ClassId);
				switch (detSTypeName)
				{
					case "Application":
					case "Component":
					case "LocalComponent":
					case "SolutionApplication":
					case "SolutionComponent":
					case "SolutionLocalComponent":
						// The source and target checks are independent, so a component that is
						// both loses both relations. Each endpoint's own interface system instance
						// is deleted along with its relation.
						if (anInfo.Reference.Equals(ifObject.Source.Component))
						{
							Cntx.RemoveRelation(objectReference, "SourceInterface", anInfo.Reference);
							if (!ifObject.Source.Reference.IsEmpty)
								Cntx.DeleteInstance(ifObject.Source.Reference);
						}
						
						if (anInfo.Reference.Equals(ifObject.Target.Component))
						{
							Cntx.RemoveRelation(objectReference, "TargetInterface", anInfo.Reference);
							if (!ifObject.Target.Reference.IsEmpty)
								Cntx.DeleteInstance(ifObject.Target.Reference);
						}
						
						break;

					case "InterfaceSystem":
						// An interface system row is removed through the loaded flow object so its
						// sequence is updated as well.
						ifObject.DeleteInterfaceSystem(Cntx, anInfo.Reference);
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public void OnBeforeEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference objectReference = anObject.BaseReference;
				AlfaReference referenceToInterfaceSystem = anInfo.Reference;
				
				string detSTypeName = Cntx.GetClassName(referenceToInterfaceSystem.ClassId);
				switch (detSTypeName)
				{
					case "Application":
					case "Component":
					case "LocalComponent":
					case "SolutionApplication":
					case "SolutionComponent":
					case "SolutionLocalComponent":
						// An edit on an endpoint component is redirected to that endpoint's
						// interface system, which is created if it does not exist yet. Once the
						// source branch has reassigned the reference, it no longer equals the
						// target component. So a component that is both source and target is
						// handled as the source only.
						if (anInfo.Reference.Equals(ifObject.Source.Component))
						{
							if (ifObject.Source.Reference.IsEmpty)
								ifObject.Source.CreateInterfaceSystem(Cntx);
							anInfo.Reference = ifObject.Source.Reference;
						}
						
						if (anInfo.Reference.Equals(ifObject.Target.Component))
						{
							if (ifObject.Target.Reference.IsEmpty)
								ifObject.Target.CreateInterfaceSystem(Cntx);
							anInfo.Reference = ifObject.Target.Reference;
						}
					
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// For this action only the two endpoint components are redirected. Any other
				// reference is left unchanged, and the system lookup below is skipped.
				if (anInfo.Name == "NavigateToISObject")
				{
					if (anInfo.Reference.Equals(ifObject.Source.Component))
						anInfo.Reference = ifObject.Source.Reference;
					else if (anInfo.Reference.Equals(ifObject.Target.Component))
						anInfo.Reference = ifObject.Target.Reference;
					
					return;
				}
				
				if (ifObject.Systems == null)
					return;
				
				int row = ifObject.Systems.Rows.IndexOf(anInfo.Reference);
				if (row == -1)
					return;
				
				AlfaReference systemRef = ifObject.Systems.GetReference(row, "System");
				AlfaReference localComponentRef = ifObject.Systems.GetReference(row, "LocalComponent");
				// Navigation goes to the local component when there is one, otherwise to the
				// system itself.
				if (!localComponentRef.IsEmpty)
					anInfo.Reference = localComponentRef;
				else
					anInfo.Reference = systemRef;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference objectReference = anObject.BaseReference;

				switch (anInfo.Button.Name)
				{
					case "AddSourceInterface":
					{
						AlfaDataSet newtwork = InformationFlowManager.GetPotentialSourceTargetInterfaces(Cntx, objectReference, "SourceInterface");
						// When no candidate interfaces exist, the thrown message is reported
						// through the error state and no selector is set up.
						if (newtwork == null || newtwork.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("The source application has no interface elements. Local components must be defined for the source application."));
							
						anInfo.SelectorInfo.DataSet = newtwork;
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = "Select Source Interface";
					}
						break;

					case "AddTargetInterface":
					{
						AlfaDataSet newtwork = InformationFlowManager.GetPotentialSourceTargetInterfaces(Cntx, objectReference, "TargetInterface");
						if (newtwork == null || newtwork.Count == 0)
							throw new AlfaSolutionException(SolTr.Translate("The target application has no interface elements. Local components must be defined for the target application."));

						anInfo.SelectorInfo.DataSet = newtwork;
						anInfo.SelectorInfo.SelectorType =AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.Caption = "Select Target Interface";
					}
						break;
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
