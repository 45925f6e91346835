/*
 * Lists the contracts the signed-in context may capture, chosen by what the context's
 * Authorization reference points to. For a person, it shows contracts where that person is the
 * responsible user. For a user group, it shows contracts where the group is a responsible group.
 * For an empty class id, it shows contracts where the current user is a deputy. Person and
 * user-group queries apply the user's mandate mask, as does the final deputy select.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CNTR_CaptureContracts : CNTR_UserContracts
    {
		#region Constructor

		public CNTR_CaptureContracts() : base()
		{
		}
		
		#endregion Constructor

		#region PresentationObject Functions

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				((PageableDataSetBasedPO)anObject).DataSet = null;
				ReadDefinition(anObject);

				AlfaReference refUser = Cntx.GetRefValue(anObject.ContextReference, "Authorization");

				if (refUser.IsEmpty)
					return;

				AlfaDataSet dataSet = null;

				//Case1: user is contract leader
				if (refUser.ClassId == Cntx.GetClassId("Person"))
				{
					AlfaSql sql = new AlfaSql("Contract", vx.GetDataSetColumns(), vx.SortProps);
					sql.Where = "ResponsibleUser Contains '" + refUser + "'";
					sql.Mandates = Cntx.UserMandateMask;
					dataSet = Cntx.GetDataSet(sql);
				}

				//Case2: user is vendor contract leader
				if (refUser.ClassId == 0)
				{
					// In this case the Authorization value itself is not used. The current user is
					// looked up instead.
					refUser = Cntx.GetCurrentUser().Reference;

					AlfaSql sql = new AlfaSql("Deputy", "Object");
					// This gets the Deputy records whose object is a Contract and whose Deputy
					// list holds the user. Only their Object column is read.
					sql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("Contract") + "' Deputy Contains '" + refUser + "')";
					dataSet = Cntx.GetDataSet(sql);

					AlfaRefArray objectRefs = dataSet.GetColumnRefArray("Object");
					// One contract may have several Deputy records, so duplicates are removed
					// before the select. If no contracts remain, nothing is shown.
					objectRefs.RemoveDuplications();
					if (objectRefs.Count == 0)
						return;

					AlfaSelectSql selectSql = new AlfaSelectSql("Contract", objectRefs, vx.GetDataSetColumns(), vx.SortProps);
					selectSql.Mandates = Cntx.UserMandateMask;
					dataSet = Cntx.GetDataSet((AlfaSql)selectSql);
				}

				//Case3: User is leader in user group
				if (refUser.ClassId == Cntx.GetClassId("UserGroup"))
				{
					AlfaSql sql = new AlfaSql("Contract", vx.GetDataSetColumns(), vx.SortProps);
					sql.Where = "ResponsibleUserGroups Contains '" + refUser + "'";
					sql.Mandates = Cntx.UserMandateMask;
					dataSet = Cntx.GetDataSet(sql);
				}

				vx.CreateDataSetInfo(dataSet, null);
				CommonUtil.TranslateStereotype(Cntx, dataSet);

				((PageableDataSetBasedPO)anObject).DataSet = dataSet;
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		#endregion PresentationObject Functions
	}
}
