/*
 * Charts, for each member of the base object's ConsistsOf list, the number of business services
 * provided by applications whose lifecycle covers the selected year and the year before. When that
 * list is empty, the base object itself is charted. Members are first resolved to ICT objects and
 * then to their applications. Each application with both dates set adds its provided services to
 * one array per year, and the array counts become the bar values. Every bar item carries the
 * member reference.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution 
{
	[AlfaClass("PresentationObjectHandler")]
	public class ICTO_ServicesCountReportSvg : AlfaExecutable
	{
		public ICTO_ServicesCountReportSvg()
		{
		}

		#region Executable Methods

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData (AlfaPresentationBusinessGraphics anObject)
		{
			try 
			{
				// Year must parse as an integer; otherwise the exception skips the whole chart and
				// only the error state is set.
				int selectedYear = int.Parse(Cntx.GetStrValue(anObject.ContextReference, "Year"));

				AlfaRefArray objects = Cntx.GetRefArrayValue(anObject.BaseReference, "ConsistsOf");
				
				// No objects there
				if (objects.Count == 0)
					objects.Add(anObject.BaseReference);

				AlfaDataSet dsRefs = Cntx.GetDataSet(objects, "Name", "Name");

				AlfaBarchartGraphics barchartGraphics = new AlfaBarchartGraphics();
				anObject.GraphicObject = barchartGraphics;
				barchartGraphics.Header = Tr.TranslateMM(anObject.Control.View.ViewDef.Caption);
				barchartGraphics.Horizontal = true;
				barchartGraphics.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Beside;
				
				barchartGraphics.XAxisName = SolTr.Translate("Count");

				AlfaStrArray arrLabels = new AlfaStrArray();
				AlfaRealArray arrHostingElementCountPrevYear = new AlfaRealArray();
				AlfaRealArray arrhostingElementCount = new AlfaRealArray();
				AlfaRefArray arrObjects = new AlfaRefArray();
				
				for (int rowIdx = 0; rowIdx < dsRefs.Count; rowIdx++)
				{
					string className = Cntx.GetClassName(dsRefs[rowIdx].Reference.ClassId);
					
					switch (className)
					{
						case "ICTObject":
							objects = new AlfaRefArray(dsRefs[rowIdx].Reference);

							break;
							
						case "ICTObjectCategory":
						case "ICTObjectGroup":
							
							objects = Cntx.GetAllObjectsRecursive(dsRefs[rowIdx].Reference, "ConsistsOf");

							// Category and group members are flattened to the distinct ICT objects
							// referenced by their recursive members.
							objects = Cntx.GetDataSet(objects, "ICTObjects", "").GetColumnRefArray("ICTObjects");
							objects.RemoveDuplications();
							
							break;

						default:
							objects = new AlfaRefArray();

							break;
					}
					
					// Get the application of all objects
					AlfaDataSet dsApps = ICTObjectManager.GetObjectsDataSet(Cntx, objects, "Application", "", "");
					
					// objects now holds application references, which are used below to read the
					// lifecycle dates.
					objects = dsApps.GetRowsReferences();
					
					// The services of the selected year 
					AlfaRefArray hostingElementCount = new AlfaRefArray(100);

					// The services of the year - 1
					AlfaRefArray hostingElementCountPrevYear = new AlfaRefArray(100);
					
					dsApps = Cntx.GetDataSet(objects, "StartDate,EndDate", "");

					for (int appIdx = 0; appIdx < dsApps.Count; appIdx++)
					{
						DateTime startDate = dsApps.GetDate(appIdx, "StartDate");
						DateTime endDate = dsApps.GetDate(appIdx, "EndDate");
						
						// An application missing either date is skipped and counts toward neither
						// year.
						if (startDate == DateTime.MinValue || (endDate == DateTime.MinValue))
							continue;
						
						AlfaDataSet dsServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, dsApps[appIdx].Reference);

						// Check the lifecycle in the selected year
						if (startDate.Year <= selectedYear && endDate.Year >= selectedYear )
						{
							hostingElementCount.Adjoin(dsServices.GetRowsReferences());
						}
												
						// Check the lifecycle in the previous year 
						if (startDate.Year <= selectedYear-1 && endDate.Year >= selectedYear-1)
						{
							hostingElementCountPrevYear.Adjoin(dsServices.GetRowsReferences());
						}
					}	
					
					string name = dsRefs.GetString(rowIdx, "Name");
					
					arrLabels.Add(name);
					arrHostingElementCountPrevYear.Add(hostingElementCountPrevYear.Count);
					arrhostingElementCount.Add(hostingElementCount.Count);
					arrObjects.Add(dsRefs[rowIdx].Reference);
				}
				
				// Colors are taken in series order: the previous-year series gets the first color
				// and the selected year the second.
				ColorCollection colorMgr = new ColorCollection();
				barchartGraphics.BarchartData.Labels = arrLabels;
				
				// First series
				AlfaBarchartSerie serie1 = new AlfaBarchartSerie((selectedYear - 1).ToString());
				serie1.Color = colorMgr.NextColor();
				barchartGraphics.BarchartData.Series.Add(serie1);

				// Second series
				AlfaBarchartSerie serie2 = new AlfaBarchartSerie(selectedYear.ToString());
				serie2.Color = colorMgr.NextColor();
				barchartGraphics.BarchartData.Series.Add(serie2);

				for (int idx = 0; idx < arrLabels.Count; idx++)
				{
					// Each item pairs its count with the member reference of that label.
					AlfaBarchartItem item = new AlfaBarchartItem(arrHostingElementCountPrevYear[idx], arrObjects[idx]);
					serie1.Items.Add(item);

					item = new AlfaBarchartItem(arrhostingElementCount[idx], arrObjects[idx]);
					serie2.Items.Add(item);
				}
				
			}
			catch (System.Exception ex) 
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion
	}
}
