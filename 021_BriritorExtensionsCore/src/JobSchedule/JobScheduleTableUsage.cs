/*
 * Builds the table-usage list for a job schedule and caches it in dsTableUsage. The first request,
 * or any request without new references, rebuilds it from the schedule itself plus its ADIF
 * scheme. Later requests carrying new references only append their usage rows to the cached set.
 */
namespace Briritor.Extensions.Core.JobSchedule {
	#region Usings

	using System.Collections.Generic;

	using QuanoLix;
	using AlfaCore;
	using AlfaCore.Events;
	using PrideRen;

	using Briritor.Extensions.Core;
	using Briritor.Extensions.Helpers;
	using ZendeLin;
	using System.Xml.Linq;
	using AlfaCore.DatabaseTableUsageModel;

	#endregion

	[AlfaClass(AlfaClasses.PresentationObjectHandler)]
	public class JobScheduleTableUsage : AlfaExecutable {

		#region Class methods.

		[AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			// A request with no new references always rebuilds the list, dropping rows that were
			// appended earlier.
			if(dsTableUsage == null || anObject.NewReferences.Count == 0)
			{
				dsTableUsage = AlfaTableUsageManager.GetTableUsageDataSet(Cntx, anObject.BaseReference);
				var schemeName = Cntx.GetStrValue(anObject.BaseReference, "ADIF_SCHEME_NAME");
				// Scheme usage is added only when the schedule names a scheme and that scheme can
				// be loaded.
				if(!string.IsNullOrWhiteSpace(schemeName)) {
					var adifScheme = JSDBQuery.GetADIFScheme(Cntx, schemeName);
					if(adifScheme != null) {
						var schemeTableUsage = adifScheme?.TablesUsage;
						var adifSchemeUsage = AlfaTableUsageManager.GetTableUsageDataSet(Cntx, schemeTableUsage);

						if(adifSchemeUsage != null)
							dsTableUsage.Rows.AddRange(adifSchemeUsage.Rows);
						}
					}
			}
			else
			{
				var adifData = AlfaTableUsageManager.GetTableUsageDataSet(Cntx, null, anObject.NewReferences);
				// Appends to the cached rows, so the same reference sent twice is listed twice.
				dsTableUsage.Rows.AddRange(adifData.Rows);
			}
			anObject.DataSet = dsTableUsage;
		}
		#endregion

		#region Member variables.

		AlfaDataSet dsTableUsage;

		#endregion

	}
}
