/*
 * Lists the vendors tied to the context's Authorization reference, limited by the current user's
 * mandate mask. A Person matches vendors through ResponsibleUser, and a UserGroup through
 * ResponsibleUserGroups. An authorization with class id 0 lists the vendors for which the current
 * user is a deputy.
 */
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class VDR_CaptureVendors : VDR_UserVendors
	{
		public VDR_CaptureVendors()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				Initialize(anObject);
				((PageableDataSetBasedPO)anObject).DataSet = null;
				ReadDefinition(anObject);
				AlfaReference authority = Cntx.GetRefValue(anObject.ContextReference, "Authorization");
				// Without an authorization, the data set stays null.
				if (authority.IsEmpty)
				{
					return;
				}
				AlfaDataSet dsVendors = null;
				if (authority.ClassId == Cntx.GetClassId("Person"))
				{
					AlfaSql uSql = new AlfaSql("Vendor", vx.GetDataSetColumns(), vx.SortProps);
					uSql.Where = "ResponsibleUser Contains '" + authority + "'";
					uSql.Mandates = Cntx.UserMandateMask;
					dsVendors = Cntx.GetDataSet(uSql);
				}
				// Deputy records pointing to vendors supply the vendor references, which are then
				// loaded by reference; if there are none, no data set is shown.
				if (authority.ClassId == 0)
				{
					// as a deputy
					authority = Cntx.GetCurrentUser().Reference;
					AlfaSql refSql = new AlfaSql("Deputy", "Object");
					refSql.Where = "(AND Object TypeOf '" + Cntx.GetClassId("Vendor") + "' Deputy Contains '" + authority + "')";
					dsVendors = Cntx.GetDataSet(refSql);
					AlfaRefArray vendorRefs = dsVendors.GetColumnRefArray("Object");
					vendorRefs.RemoveDuplications();
					if (vendorRefs.Count == 0)
					{
						return;
					}
					AlfaSelectSql refrigeratorSql = new AlfaSelectSql("Vendor", vendorRefs, vx.GetDataSetColumns(), vx.SortProps);
					refrigeratorSql.Mandates = Cntx.UserMandateMask;
					dsVendors = Cntx.GetDataSet(refrigeratorSql);
				}
				if (authority.ClassId == Cntx.GetClassId("UserGroup"))
				{
					AlfaSql uSql = new AlfaSql("Vendor", vx.GetDataSetColumns(), vx.SortProps);
					uSql.Where = "ResponsibleUserGroups Contains '" + authority + "'";
					uSql.Mandates = Cntx.UserMandateMask;
					dsVendors = Cntx.GetDataSet(uSql);
				}
				// Column info and stereotype translation are applied to whichever branch's result
				// was loaded.
				vx.CreateDataSetInfo(dsVendors);
				CommonUtil.TranslateStereotype(Cntx, dsVendors);
				((PageableDataSetBasedPO)anObject).DataSet = dsVendors;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
