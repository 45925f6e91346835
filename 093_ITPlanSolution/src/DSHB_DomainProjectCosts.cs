/*
 * Draws a horizontal bar chart of current-year Request and Budget amounts for the projects tied to
 * a domain through ProjectArch. The domain is the base reference when that is a Domain, and
 * otherwise the Domain of the context reference. Projects that lack a start or end date, or whose
 * span misses the current year, are left out. For each remaining project, the cost manager builds
 * a cost data set. The last row's current-year Request and Commited columns feed the two series.
 */
using System;

using AlfaCore;
using ZendeLin;

using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DSHB_DomainProjectCosts : AlfaExecutable
	{
		/// <summary>
		/// A new manager is created on every call, so no settings carry over between calls.
		/// </summary>
		private ProjectCostManager		costMngr;

		public DSHB_DomainProjectCosts() : base() {}

		// After ActionType.GetData 
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				costMngr = new ProjectCostManager(Cntx);

				// Start and end year are both the current year, so the cost data covers this one
				// year.
				costMngr.StartYear = DateTime.Today.Year;
				costMngr.EndYear = DateTime.Today.Year;
				costMngr.NameColumnInfo = false;

				AlfaDataSet		  dsPrjs = null;

				// A Domain base reference is used directly; any other base falls back to the
				// Domain of the context reference.
				if (Cntx.GetClassName(anObject.BaseReference) == "Domain")
				{
					AlfaSql sql = new AlfaSql("Project", "Project.Name,Project.Number,Project.StartDate,Project.EndDate", "Project.Name");
					sql.Join = "InnerJoin ProjectArch ON ProjectArch.Project = Project.REFSTR";
					sql.Where = "(AND Project.Type = 'Project' ProjectArch.Object CONTAINS '" +
							anObject.BaseReference + "' Project.StartDate IS NOT NULL Project.EndDate IS NOT NULL)";
					dsPrjs = Cntx.GetDataSet(sql);
				}
				else
				{
					AlfaReference rParent = Cntx.GetRefValue(anObject.ContextReference, "Domain");
					AlfaSql sql = new AlfaSql("Project", "Project.Name,Project.Number,Project.StartDate,Project.EndDate", "Project.Name");
					sql.Join = "InnerJoin ProjectArch ON ProjectArch.Project = Project.REFSTR";
					sql.Where = "(AND Project.Type = 'Project' ProjectArch.Object CONTAINS '" +
							rParent + "' Project.StartDate IS NOT NULL Project.EndDate IS NOT NULL)";
					dsPrjs = Cntx.GetDataSet(sql);
				}

				if (AlfaDataSet.IsNullOrEmpty(dsPrjs))
					return;

				// The loop runs backwards so that RemoveAt does not skip rows. A project is kept
				// when the current year lies between its start year and end year; with current
				// year Y, a span from Y-1 to Y+2 is kept.
				for (int i = dsPrjs.Count-1; i>= 0; i--)
				{
					DateTime	dtStart = dsPrjs.GetDate(i, "Project.StartDate");
					DateTime	dtEnd = dsPrjs.GetDate(i, "Project.EndDate");
					if ((dtStart.Year <= DateTime.Today.Year) && (dtEnd.Year >= DateTime.Today.Year))
							continue;
					dsPrjs.Rows.RemoveAt(i);
				}

				// Every project may have been filtered out, in which case no chart is drawn.
				if (AlfaDataSet.IsNullOrEmpty(dsPrjs))
					return;

				// Series index 0 is Request and index 1 is Budget, which matches the SetValue
				// indices below.
				AlfaStrArray		arrSeries = new AlfaStrArray();

				arrSeries.Add(SolTr.Translate("Request"));
				arrSeries.Add(SolTr.Translate("Budget"));

				EasyBarChart	chart = new EasyBarChart(Tr.TranslateMM("Project Costs"),arrSeries);

				for (int i = 0; i < dsPrjs.Count; i++)
				{
					// The bar label is the name followed by " #" and the number.
					string			strPrj = dsPrjs.GetCombinedString(i, "Project.Name,Project.Number", " #", true);
					EasyBarChartItem 		item = chart.CreateItem(strPrj);

					AlfaDataSet		dsCost = costMngr.CreateInvestmentCostDataSet(dsPrjs[i].Reference, true, true, AlfaReference.Empty, true, false);

					if (!AlfaDataSet.IsNullOrEmpty(dsCost))
					{
						int 		col = costMngr.GetColumnIndex(dsCost, "Request", costMngr.StartYear);
						if (col != -1)
						{
							// The value comes from the cost data set's last row. double.MinValue
							// means no value, and the bar is then left unset.
							double val = dsCost[dsCost.Count - 1].GetReal(col);
							if (val != double.MinValue)
								item.SetValue(0, val);	// in thousands
						}

						// The Budget series is filled from the cost data set's "Commited" column.
						col = costMngr.GetColumnIndex(dsCost, "Commited", costMngr.StartYear);
						if (col != -1)
						{
							double val = dsCost[dsCost.Count - 1].GetReal(col);
							if (val != double.MinValue)
								item.SetValue(1, val);	// in thousands
						}
					}
				}

				AlfaBarchartGraphics	graph = chart.CreateGraphicObject();

				// The bars are horizontal, the two series overlap, and the axis caption marks the
				// amounts as thousands.
				graph.Horizontal = true;
				graph.BarSeriesPlacement = AlfaBarchartGraphics.BarSeriesPlacementType.Overlapped;
				graph.XAxisName = SolTr.Translate("in thousand");
				anObject.GraphicObject = graph;
				anObject.RunTimeSettings.Clear();
				anObject.Zoom.Factor = 0.9f;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
