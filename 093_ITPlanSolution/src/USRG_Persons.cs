/*
 * Extends the base relation data set for persons. The AddExternalUser button is hidden when no
 * external person source exists, and adding a person whose TYPE is 2 first sets that value to 1
 * before the base add runs.
 */
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class USRG_Persons : ObjectRelationDataSet
	{
		public USRG_Persons()
		{
		}
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			base.OnGetData(anObject);
			if(!CommonUtil.PersonExternalSourceExists(Cntx))
			{
				AlfaButton btn = anObject.FindButtonByName("AddExternalUser");
				if(btn != null)
				{
					btn.Visible = false;
				}
			}
		}
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				if(Cntx.GetIntValue(anInfo.Reference, "TYPE") == 2)
				{
					// external
					AlfaInstance instance = Cntx.GetInstanceForUpdate(anInfo.Reference);
					if(instance != null)
					{
						instance.PutValue("TYPE", 1);
					}
				}
				base.OnAddInstance(anObject, anInfo);
			}
			catch(Exception ex)
			{
				anObject.ErrorState.SetError(ex.Message);
			}
		}
	}
}
