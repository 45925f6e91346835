/*
 * Replaces the relation-based data of its base class with a list of roles in which the base object
 * is Responsible. OnGetData queries Role instances, resolves role-type names and, class by class,
 * display images of the objects each role concerns. It then builds a sorted three-column result
 * keyed by role references. CanDelete and OnDeleteInstance both consult RoleManager's role-type
 * info and refuse where DisableDeletion is set, while OnDuplicateInstance links a new role and
 * OnBeforeNavigate redirects to the role's object.
 */
using System;
using System.Text;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectResponsibilityDataSet : ObjectRelationExDataSet
    {  
		public ObjectResponsibilityDataSet() : base()
        {
        }

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// An empty set is assigned first, so after a failure below the view still gets
				// this empty data set.
				anObject.DataSet = new AlfaDataSet();

				AlfaSql sqlBuilder = new AlfaSql("Role", "RoleType,Object", "");
				// Matches roles whose Responsible value contains the base object's reference
				// string.
				sqlBuilder.Where = "Responsible Contains '" + anObject.BaseReference.ToString() + "'";
				AlfaDataSet responsibilities = Cntx.GetDataSet(sqlBuilder);

				AlfaRefArray roleTypes = responsibilities.GetColumnRefArray("RoleType");
				// Each role type is loaded once, however many roles share it.
				roleTypes.RemoveDuplications();
				AlfaDataSet roleTypesDataSet = Cntx.GetDataSet(roleTypes, "Name", "");

				AlfaRefArray objects = responsibilities.GetColumnRefArray("Object");
				AlfaDataSetArray roleObjDataSets = new AlfaDataSetArray();
				// Each pass asks SortReferencesByClass for the next group of references of a
				// single class together with its class id; an empty group ends the loop.
				while (true)
				{
					AlfaRefArray objs = new AlfaRefArray();
					int classId = Cntx.ModelSource.SortReferencesByClass(objects, objs);

					if (objs.Count == 0) break;

					AlfaClass objClass = Cntx.ModelSource.FindClassById(classId);

					if (objClass != null)
					{
						// The columns depend on the class: one with both LevelID and Version
						// fetches "LevelID,Name,Version", one with neither only "Name".
						String props = "Name";

						if (objClass.GetProperty("Version") != null)
							props += ",Version";

						if (objClass.GetProperty("LevelID") != null)
							props = "LevelID," + props;

						AlfaDataSet ds = Cntx.GetDataSet(objs, props, "");
						if (ds != null)
						{
							// The class name becomes the data set's name so result rows can find
							// it by class name below.
							ds.Name = objClass.Name;
							roleObjDataSets.Add(ds);
						}
					}
				}

				AlfaDataSet result = Cntx.CreateDataSet("", "");
				result.AddColumn("RoleType", AlfaValueType.Reference, true);
				result.AddColumn("ObjectClass", AlfaValueType.Reference, true);
				result.AddColumn("Object", AlfaValueType.Reference, true);				

				for (int i = 0; i < responsibilities.Count; i++)
				{
					// Each row is keyed by the role's own reference, and every value below goes
					// into that newest row at Count - 1.
					result.AddEmptyRow(responsibilities[i].Reference);

					int idx = roleTypesDataSet.Rows.IndexOf(responsibilities.GetReference(i, "RoleType"));
					// A role whose type is not found gets neither a type name nor the CanDelete
					// category.
					if (idx != -1)
					{
						result.SetValue(result.Count - 1, "RoleType", roleTypesDataSet.GetString(idx, "Name"));
						if (CanDelete(responsibilities.GetReference(i, "Object"), responsibilities.GetReference(i, "RoleType")))
							result[result.Count - 1].Category = "CanDelete";	// dataset def can let you delete only these rows	
						
					}

					AlfaReference rObjRef = responsibilities.GetReference(i, "Object");
					string clsName = Cntx.GetClassName(rObjRef);

					result.SetValue(result.Count - 1, "ObjectClass", Tr.TranslateMM(clsName));

					for (int j = 0; j < roleObjDataSets.Count; j++)
					{
						AlfaDataSet ds = roleObjDataSets[j];

						// Only the data set built for the object's class is searched; if the
						// object is not in it, the Object cell stays empty.
						if (ds.Name == clsName)
						{
							idx = ds.Rows.IndexOf(rObjRef);
							if (idx != -1)
								result.SetValue(result.Count - 1, "Object", ds.GetRefImage(idx, " ").Image);
						}
					}
				}
				result.Sort();
				result.Info = new AlfaDataSetInfo();
				result.Info.CreateColInfo(SolTr.Translate("Responsibility Type"), result.Columns.IndexOf("RoleType"), 33);
				result.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Class), result.Columns.IndexOf("ObjectClass"), 33);
				result.Info.CreateColInfo(Tr.Translate(AlfaUIControlTexts.Object), result.Columns.IndexOf("Object"), 33);

				anObject.DataSet = result;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Returns true unless the object's role-type info marks aRoleType with DisableDeletion. A
		/// null info set yields true, an empty role type matches only an info row whose reference
		/// string is empty, and any exception yields false.
		/// </summary>
		public bool CanDelete(AlfaReference anObjRef, AlfaReference aRoleType)
		{
			bool bCanDelete = true;
			try
			{
				AlfaDataSet info = RoleManager.GetRoleTypesInfo(Cntx, anObjRef);

				if (info != null)
				{
					string sRoleType = "";
					if(!AlfaReference.IsNullOrEmpty(aRoleType))
						sRoleType = aRoleType.ToString();
					
					for (int i = 0; i < info.Count; i++)
					{
						if (info[i].Reference.ToString() == sRoleType && info.GetBool(i, "DisableDeletion"))
						{
							bCanDelete = false;
							break;
						}
					}
				}
			}
			catch (Exception)
			{
				bCanDelete = false;
			}
			return bCanDelete;
		}
		[AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try
			{
				string sClassName = Cntx.GetClassName(aSrcRef.ClassId);

				AlfaInstance instance = anInfo.Instance;
				
				// Unlike the base handler, dsDef is ignored: the new role is linked to the base
				// object as Responsible and to the source as Object, and only then passed to
				// RoleManager.DenormalizeRole.
				Cntx.AddRelation(instance.Reference, "Responsible", anObject.BaseReference);

				Cntx.AddRelation(instance.Reference, "Object", aSrcRef);

				RoleManager.DenormalizeRole(Cntx, instance);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}


		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// The role type is read from the role found by the query below and checked against
				// the type info of the role's Object.
				AlfaReference objRef = Cntx.GetRefValue(anInfo.Reference, "Object");
				AlfaDataSet roleTypes = RoleManager.GetRoleTypesInfo(Cntx, objRef);
				
				
				if (roleTypes != null)
				{
					AlfaSql query = new AlfaSql("Role", "RoleType,Object", "");
					query.Where = "(AND RefStr Contains '" + anInfo.Instance.Reference.ToString() + "' Responsible Contains '" + anObject.BaseReference.ToString() + "') ";

					AlfaDataSet roles = Cntx.GetDataSet(query);

					AlfaReference roleType = AlfaReference.Empty;
					String sRoleType = "";
					if (roles != null)
					{
						// Only the first returned role's type is checked.
						roleType = roles.GetReference(0, "RoleType");
						if(!AlfaReference.IsNullOrEmpty(roleType))
								sRoleType= roleType.ToString();
					}

					for (int i = 0; i < roleTypes.Count; i++)
					{
						if (roleTypes[i].Reference.ToString() == sRoleType && roleTypes.GetBool(i, "DisableDeletion"))
						{
							// Thrown only to be caught below, so the refusal is recorded in
							// ErrorState like any other error.
							throw new Exception(Tr.Translate("The role type for the role you have tried deleting does not permit deletion."));
						}
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Navigation moves from the role row to the object the role concerns, opened in
				// that class's navigation view.
				AlfaReference aSelRef = Cntx.GetRefValue(anInfo.Reference, "Object");
				string sClassName = Cntx.GetClassName(aSelRef);

				(AlfaViewType viewType, string sDefaultView) = Cntx.ModelSource.Solution.GetClassNavigationView(sClassName);

				// A class with no navigation view stops here with an error, before anInfo is
				// changed.
				if (sDefaultView.IsEmptyOrNull())
					throw new AlfaSolutionException(SolTr.Translate("The object view has not been defined for the class") + " " + sClassName);

				anInfo.Reference = aSelRef;
				anInfo.NextOperation = ButtonOperation.Open;
				anInfo.View = AlfaObjectDef.CreateViewLink(viewType, sDefaultView);
				anInfo.ViewMode = AppViewMode.None;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
