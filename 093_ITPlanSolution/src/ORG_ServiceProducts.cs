/*
 * Builds the list of ServiceProduct instances whose Provider matches the base object and tags each
 * row by whether its SLA reference is set. It also puts the base reference into Provider on new or
 * copied instances. OnGetData queries the class's shown properties plus SLA and sets each row's
 * category to SLA or NoSLA. It then adds a caption and default width for each column except SLA,
 * translates the Stereotype column and hands the dataset to the presentation object.
 * OnCreateInstance and OnDuplicateInstance write Provider so that new rows fall inside the same
 * Provider filter. In all three handlers an exception is recorded on the presentation object's
 * error state instead of escaping.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class ORG_ServiceProducts : SRVPRD_DataSet
	{

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				ReadDefinition(anObject);
				string sShowProps = vx.GetClassShowProps("ServiceProduct");
				// SLA is appended so that each row's SLA reference can be read in the loop below,
				// even when the class does not show it.
				sShowProps += ",SLA";
				AlfaSql query = new AlfaSql("ServiceProduct", sShowProps, sShowProps);
				query.Where = "Provider = '" + anObject.BaseReference?.ToString() + "'";
				AlfaDataSet ds = Cntx.GetDataSet(query);
				for (int i = 0; i < ds.Count; i++)
				{
					var reference = ds.GetReference(i, "SLA");
					if (reference.IsEmpty)
                        ds[i].Category = "NoSLA";
					else
					{
						ds[i].Category = "SLA";
					}

				}

				ds.Info = new AlfaDataSetInfo() {FixedColCount = vx.NumberOfFixedColumns};
				AlfaClass cls = Cntx.FindClassByName("ServiceProduct"); 
                for (int i = 0; i < ds.Columns.Count; i++)
				{
					AlfaProperty prop = cls.GetProperty(ds.Columns[i]);
					// SLA is queried only to derive the row category, so it gets no column info.
					if (!prop.Name.Equals("SLA"))
					{
						var val = AlfaDataSet.GetDataSetColDefaultWidth(prop);
						ds.Info.CreateColInfo(Cntx.GetPropertyCaption(cls, prop, true), i, val);
					}
				}
				CommonUtil.TranslateStereotype(Cntx, ds, "Stereotype");
				anObject.DataSet = ds;
			}
			catch (System.Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
					case "CreateNew":
                        anInfo.Instance.PutValue("Provider", anObject.BaseReference); 
                        break;
					default:
                        base.OnCreateInstance(anObject, anInfo);
                        break;
				}
			}
			catch (System.Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
            try
            {
                // The base duplication runs first, so for Copy the Provider set afterwards
                // replaces whatever the source instance held.
                base.OnDuplicateInstance(anObject, anInfo, aSrcRef);
                switch (anInfo.Name)
                {
                    case "Copy":
                        anInfo.Instance.PutValue("Provider", anObject.BaseReference);
                        break;
                }
            }
            catch (System.Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
	}

        
}
