/*
 * Lists the business roles linked to the presented object through BusinessRoleArch link records,
 * and maintains those links. OnGetData joins each role to its link record and keeps the link's
 * reference in a hidden column named "BusinessRoleArch". OnBeforeNavigate and OnBeforeEdit swap a
 * role row's reference for that link reference before opening it. OnAddInstance creates missing
 * links, and OnDetachInstance deletes the link for one role.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ObjectBusinessRole : ObjectRelationDataSet
	{
		public ObjectBusinessRole()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public override void OnInitObject(AlfaPresentationObject anObject)
		{
			base.OnInitObject(anObject);
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			base.Cntx.GetClassName(anObject.BaseReference);
			try
			{
				this.ReadDefinition(anObject);
				string classShowProps = vx.GetClassShowProps("BusinessRole");
				string classSortProps = vx.GetClassSortProps("BusinessRole");
				// Show and sort properties are prefixed with "BusinessRole." so they stay
				// unambiguous in the join with BusinessRoleArch.
				AlfaStrArray showProps = new AlfaStrArray(classShowProps, ',');
				showProps.AddPrefix("BusinessRole.");
				AlfaStrArray sortProps = new AlfaStrArray(classSortProps, ',');
				sortProps.AddPrefix("BusinessRole.");
				AlfaStrArray archProps = new AlfaStrArray(vx.GetClassShowProps("BusinessRoleArch"), ',');
				// REFSTR is added so that each row carries its link record's reference. Navigate
				// and edit read it later.
				archProps.Add("REFSTR");
				archProps.AddPrefix("BusinessRoleArch.");
				showProps.AddRange(archProps);
				AlfaSql alfaSql = new AlfaSql("BusinessRole", showProps.ToCommaString(), sortProps.ToCommaString());
				alfaSql.Join = "INNERJOIN BusinessRoleArch ON BusinessRoleArch.BusinessRole = BusinessRole.REFSTR";
				alfaSql.Where = "BusinessRoleArch.Object CONTAINS " + anObject.BaseReference.ToSqlString();
				alfaSql.AutoDSInfo = true;
				AlfaDataSet dataSet = base.Cntx.GetDataSet(alfaSql);
				// After the rename, the link column is found under the name "BusinessRoleArch".
				// Removing its column info hides it from display while keeping its values in the
				// data set.
				dataSet.RenameColumn("BusinessRoleArch.REFSTR", "BusinessRoleArch");
				AlfaDataSetColInfo colInfo = dataSet.Info.GetColInfo(dataSet.GetColIndex("BusinessRoleArch"));
				if (colInfo != null)
				{
					dataSet.Info.RemoveColInfo(colInfo);
				}
				anObject.DataSet = dataSet;
			}
			catch (Exception exception)
			{
				anObject.ErrorState.SetError(exception.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				this.AssignAffectedArchitecture(anObject.BaseReference, anInfo.RefBlock);
			}
			catch (Exception exception)
			{
				anObject.ErrorState.SetError(exception.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
		public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaDeleteSql alfaDeleteSql = new AlfaDeleteSql("BusinessRoleArch");
				// The condition matches link rows that belong to both the presented object and the
				// detached role, anInfo.Reference.
				alfaDeleteSql.Where = string.Concat(new string[] { "( AND Object CONTAINS ", anObject.BaseReference.ToSqlString(), " BusinessRole CONTAINS ", anInfo.Reference.ToSqlString(), ")" });
				base.Cntx.ModelSource.ExecuteCommandSql(alfaDeleteSql);
			}
			catch (Exception exception)
			{
				anObject.ErrorState.SetError(exception.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public void OnBeforeNavigate(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "NavigateToArch")
				{
					AlfaDataSet dataSet = ((AlfaPresentationDataSet)anObject).DataSet;
					// A reference not found among the rows gives -1, and the navigation then
					// proceeds unchanged.
					int num = dataSet.Rows.IndexOf(anInfo.Reference);
					if (num != -1)
					{
						AlfaReference reference = dataSet.GetReference(num, "BusinessRoleArch");
						anInfo.Reference = reference;
					}
				}
			}
			catch (Exception exception)
			{
				anObject.ErrorState.Set(exception, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
				if (anInfo.Name == "EditArch")
				{
					AlfaDataSet dataSet = anObject.DataSet;
					int num = dataSet.Rows.IndexOf(anInfo.Reference);
					if (num != -1)
					{
						AlfaReference reference = dataSet.GetReference(num, "BusinessRoleArch");
						anInfo.Reference = reference;
					}
				}
			}
			catch (Exception exception)
			{
				anObject.ErrorState.SetError(exception.Message);
			}
		}

		/// <summary>
		/// Creates one BusinessRoleArch link for each role in refs that is not yet linked to
		/// anObjRef. Each new role is added to the known list, so a role repeated within refs
		/// creates only one link. Roles that are already linked are skipped.
		/// </summary>
		private void AssignAffectedArchitecture(AlfaReference anObjRef, AlfaRefArray refs)
		{
			AlfaDataSet dataSet = base.Cntx.GetDataSet(new AlfaSql("BusinessRoleArch", "BusinessRole")
			{
				Where = "Object CONTAINS " + anObjRef.ToSqlString()
			});
			AlfaRefArray columnRefArray = dataSet.GetColumnRefArray("BusinessRole");
			for (int i = 0; i < refs.Count; i++)
			{
				if (!columnRefArray.Contains(refs[i]))
				{
					AlfaInstance alfaInstance = base.Cntx.CreateInstance("BusinessRoleArch");
					alfaInstance.PutValue("Object", anObjRef);
					alfaInstance.PutValue("BusinessRole", refs[i]);
					columnRefArray.Add(refs[i]);
				}
			}
		}
	}
}
