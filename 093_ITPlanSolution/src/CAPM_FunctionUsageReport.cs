/*
 * Draws a horizontal bar chart with one item per ICT object, comparing how many functions it
 * serves ("Potential") with how many of them have business support ("Used"). Parameters come from
 * the context (ApplicationState, Date) and the capabilities from Globals, feeding a
 * CapabilityUsage with every Consider flag on. Service rows are grouped by ICT object in a
 * Hashtable, the ICT objects are sorted by image text, and each one's functions are checked for
 * business support.
 */
using System;
using System.Collections;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_FunctionUsageReport : AlfaExecutable
	{
		#region 【F】 FIELDS
		private CapabilityUsage capUsage;
		#endregion

		#region ○ CT ○  *** CONSTRUCTOR ***
		public CAPM_FunctionUsageReport() {}
		#endregion
		#region ■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■■

		#region ○ OM MaHa  OnGetData
		[AlfaMethod("PresentationObjectHandler","OnGetData")]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				string appState = Cntx.GetStrValue(anObject.ContextReference,"ApplicationState");
				DateTime date = Cntx.GetDateTimeValue(anObject.ContextReference,"Date");
				// DateTime.MinValue marks an unset date, so today is used for both the application
				// and business support dates.
				if (date == DateTime.MinValue)
				{
					date = DateTime.Today;
				}
				AlfaRefArray capabilities = (AlfaRefArray)anObject.Globals["Capabilities"];
				if (capabilities == null)
				{
					// Without capabilities in Globals the method returns before any GraphicObject
					// is assigned.
					return;
				}
				capUsage = new CapabilityUsage(Cntx);
				capUsage.ConsiderApplications = true;
				capUsage.ConsiderFunctions = true;
				capUsage.ConsiderICTObjects = true;
				capUsage.ConsiderServices = true;
				capUsage.ConsiderBusinessSupport = true;
				capUsage.AppDate = date;
				capUsage.BusinessSupportDate = date;
				capUsage.AppState = appState;
				capUsage.Create(capabilities);
				AlfaStrArray strings = new AlfaStrArray();
				strings.Add(SolTr.Translate("Potential"));
				strings.Add(SolTr.Translate("Used"));
				EasyBarChart barChart = new EasyBarChart(Tr.TranslateMM( anObject.Control.View.ViewDef.Caption ), strings);
				if (capUsage.ServiceDataSet!=null)
				{
					AlfaDataSet ds = capUsage.ServiceDataSet;
					// The hash maps each ICT reference to its functions, and ictobjects gets each
					// ICT object only on its first appearance, so the later loop reaches each
					// exactly once.
					Hashtable hash = new Hashtable();
					AlfaRefImageArray ictobjects = new AlfaRefImageArray();
					for (int i = 0; i < ds.Count; i++)
					{
						AlfaReference ictRef = ds.GetReference(i, "ICTObject");
						AlfaReference funRef = ds.GetReference(i, "Function");
						AlfaRefArray functions = (AlfaRefArray)hash[ictRef];
						if (functions==null)
						{
							ictobjects.Add(capUsage.GetICTObject(ictRef));
							functions = new AlfaRefArray();
							hash.Add(ictRef, functions);
						}
						functions.Adjoin(funRef);
					}
					ictobjects.SortByImage();
					for (int i = 0; i < ictobjects.Count; i++)
					{
						AlfaReference ictRef = ictobjects[i].Reference;
						AlfaRefArray functions = (AlfaRefArray)hash[ictRef];
						EasyBarChartItem item = barChart.CreateItem(ictobjects[i].Image);
						// For an ICT object with three functions, two of which have business
						// support, the bars are 3 and 2.
						double potential = functions.Count;
						item.SetValue(0,potential);
						int used = 0;
						for (int j = 0; j < functions.Count; j++)
						{
							if (capUsage.GetICTFunctionBusinessSupport(functions[j],ictRef).Count>0)
							{
								used++;
							}
						}
						item.SetValue(1,used);
					}
				}
				// The chart is built even when ServiceDataSet is null, in which case it has no
				// items.
				AlfaBarchartGraphics gr = barChart.CreateGraphicObject();
				gr.Horizontal = true;
				gr.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Overlapped;
				gr.XAxisName = SolTr.Translate("Quantity");
				anObject.GraphicObject = gr;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex);
			}
		}
		#endregion
		#endregion
	}
}
