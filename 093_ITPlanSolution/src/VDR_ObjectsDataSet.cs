/*
 * A vendor's object relation data set that, on first load, also stores the vendor's TP_ID in the
 * presentation's globals. With the CreateICTObjectAsCopy action, adding creates a new ICTObject
 * copied from the selected one instead of running the base add. The copy gets a "Copy of" name,
 * version 1, an empty short name and the vendor as its Vendor.
 */
namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class VDR_ObjectsDataSet : TP_ObjectRelationDataSet
	{
		private string tp_id = "";

		public VDR_ObjectsDataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				Initialize(anObject);
				base.OnGetData(anObject);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				// When EnableAction is set, the base handler takes the call unchanged.
				if (anInfo.EnableAction)
				{
					base.OnAddInstance(anObject, anInfo);
					return;
				}
				if (anInfo.Name == "CreateICTObjectAsCopy")
				{
					AlfaInstance curIst = Cntx.GetInstance(anInfo.Reference);
					if (curIst == null)
					{
						throw new AlfaSolutionException(SolTr.Translate("Selected object no longer exists."));
					}
					AlfaInstance newIst = Cntx.CreateInstance("ICTObject");
					ICTObjectManager.CreateICTObjectAsCopy(Cntx, curIst, newIst);
					// The action's Instance is set to the copy, so the caller continues with it.
					anInfo.Instance = newIst;
					newIst.PutValue("Name", "Copy of " + Cntx.GetStrValue(curIst, "Name"));
					newIst.PutValue("Version", "1");
					newIst.PutValue("ShortName", "");
					newIst.PutValue("Vendor", anObject.BaseReference);
				}
				else
				{
					base.OnAddInstance(anObject, anInfo);
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		protected override void Initialize(AlfaPresentationDataSet anObject)
		{
			// The globals value is written only on first initialisation, and only when TP_ID is
			// non-empty.
			if (!bInitialized)
			{
				base.Initialize(anObject);
				tp_id = Cntx.GetStrValue(anObject.BaseReference, "TP_ID");
				if (!string.IsNullOrEmpty(tp_id))
				{
					anObject.Globals["TechnopediaManufacturer"] = tp_id;
				}
			}
		}
	}
}
