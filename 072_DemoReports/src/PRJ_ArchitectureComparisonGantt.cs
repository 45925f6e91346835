/*
 * Builds a Gantt diagram comparing projects, with one row per project and child rows for the
 * applications and information flows each project touches. OnGetData is the entry point. It
 * creates the diagram, builds a fresh state dataset and the application and flow tables, then
 * calls CreateProjectArchitectureGantt. That method reads each project's data and fills the three
 * shared fields as rows are created. A post pass then uses those tables to put a warning icon and
 * comment on flows that stay active while a project retires one of their endpoint applications.
 * PrjApp and PrjIF are plain records for that pass, and SolTr wraps text translation.
 */
using System;
using System.Drawing;
using System.Collections;
using AlfaCore;
using QuanoLix;
using ITPlanSolution;
using PrideRen;

namespace DemoReports
{
	[AlfaClass("PresentationObjectHandler")]
	public class PRJ_ArchitectureComparisonGantt : ObjectTimeStatusPlan
	{
		/// <summary>
		/// Side grid shown beside the diagram; every Gantt row stores the index of its own row here
		/// through DSRowIndex, so rows must be appended in step with row creation.
		/// </summary>
		private AlfaCore.AlfaDataSet dsState = null;
		/// <summary>
		/// Keyed by application reference, or by the Base reference for retired applications; a
		/// later project's entry for the same key overwrites an earlier one.
		/// </summary>
		private Hashtable applications = null;
		/// <summary>
		/// Keyed by flow reference; read only by the post pass in CreateProjectArchitectureGantt.
		/// </summary>
		private Hashtable flows = null;

		//----------------------------------------------------------------------------------------------
		// Constructor
		//----------------------------------------------------------------------------------------------
		public PRJ_ArchitectureComparisonGantt() : base()
		{
		}

		/// <summary>
		/// Any exception is caught and recorded on the object's error state instead of propagating,
		/// so a failure part way leaves whatever rows were already built.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(PrideRen.AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				AlfaReference refSolution = anObject.BaseReference;
				AlfaReference refPrj = anObject.View.GetCntxRefValue("PROJECT");
				string stepID = anObject.View.GetCntxStrValue("STEP");

				anObject.GanttDiagram = null;

				// Define diagram's plan view 
				string planName = SolTr.Translate("Project Comparison");
				// The translated plan name and the STEP value from the view context are passed to
				// the shared helper that sets up a stacked flow Gantt.
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, planName, stepID, AlfaGanttStyle.StackedFlowGantt);

				// Collect all Projects
				AlfaRefArray prjRefs = new AlfaRefArray();
				// The base reference always comes first in the list; the PROJECT context
				// reference, when not empty, is adjoined after it.
				prjRefs.Add(refSolution);

				// Extra if project supplied from context we include
				if (!refPrj.IsEmpty)
					prjRefs.Adjoin(refPrj);

				// The state dataset and both tables are rebuilt on every call, so nothing carries
				// over from an earlier OnGetData.
				dsState = Cntx.CreateDataSet();
				dsState.AddColumn("Warning", AlfaValueType.String, false);
				dsState.AddColumn("Comment", AlfaValueType.String, false);
				dsState.Info = new AlfaDataSetInfo();
				AlfaDataSetColInfo colInfo = dsState.Info.CreateColInfo("", dsState.GetColIndex("Warning"), 5);
				colInfo.SubType = AlfaDataSetColSubType.Picture;
				colInfo = dsState.Info.CreateColInfo("Comment", dsState.GetColIndex("Comment"), 20);

				// The dataset is attached before rows are added, so the grid and the diagram share
				// the same row indices.
				anObject.DataSet = dsState;

				// Collect all Project Applications
				applications = new Hashtable();
				flows = new Hashtable();

                CreateProjectArchitectureGantt(anObject, anObject.GanttDiagram, prjRefs);


                AlfaGanttDiagramHelper.AdjustLayout(anObject.GanttDiagram);

				// Set artificial timeline if needed
				TimeSpan diffTimes = anObject.GanttDiagram.End.Subtract(anObject.GanttDiagram.Begin);
				// A span under 10 days is widened to twelve months from Begin; for example a 4 day
				// span gets End set to Begin plus 12 months, while a 10 day span is left alone.
				if (diffTimes.Days < 10)
					anObject.GanttDiagram.End = anObject.GanttDiagram.Begin.AddMonths(12);

				CreateGanttLegend(anObject);
			}
			catch(Exception e)
			{
				anObject.ErrorState.Set(e);
			}
		}

		protected AlfaGanttDiagramRow CreateProjectRow(AlfaGanttDiagram aDiagram, AlfaDataSet dsPrj, int index)
		{
			// The row label is built from Name and Number joined by a space, and its reference
			// keys the state row.
			AlfaRefImage prjRefImage = dsPrj.GetRefImage(index, "Name,Number", " ");
			AlfaGanttDiagramRow prjGanttRow = aDiagram.CreateRow(prjRefImage);
			// The state row is appended first so that Count - 1 is the index of this new row when
			// the Gantt row is linked to it.
			dsState.AddEmptyRow();
			dsState[dsState.Count - 1].Reference = (AlfaReference)prjRefImage.Reference;
			prjGanttRow.DSRowIndex = dsState.Count - 1;
			objectColors.SetGanttRowStyle(prjGanttRow, prjRefImage.Reference);

			DateTime startTime = dsPrj.GetDate(index, "StartDate");
			DateTime endTime = dsPrj.GetDate(index, "EndDate");
			// DateTime.MinValue marks a missing date; a bar is added only when both dates are
			// present, otherwise the row stays empty.
			if ((startTime != DateTime.MinValue) && (endTime != DateTime.MinValue)) 
			{
				AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, prjRefImage, startTime, endTime);
                item.BackColor = System.Drawing.Color.Blue; 
				prjGanttRow.Items.Add(item);
			}

			return prjGanttRow;
		}
		protected AlfaGanttDiagramRow CreateApplicationRow(AlfaGanttDiagramRow aPrjRow, AlfaDataSet dsApp, int index)
		{
			// The label joins Name and Version with " v."; the suffix then marks each row as
			// either retired or newly introduced.
			AlfaRefImage appRefImage = dsApp.GetRefImage(index, "Name,Version", " v.");
			// Indicate retirement or new application on diagram row
			bool isDeleted = dsApp.GetBool(index, "Deleted");
			if (isDeleted) appRefImage.Image += " (Shutdown)"; else appRefImage.Image += " (New)";
			AlfaGanttDiagramRow appGanttRow = aPrjRow.CreateRow(appRefImage);
			dsState.AddEmptyRow();
			dsState[dsState.Count - 1].Reference = (AlfaReference)appRefImage.Reference;
			appGanttRow.DSRowIndex = dsState.Count - 1;
			objectColors.SetGanttRowStyle(appGanttRow, appRefImage.Reference);
			
			DateTime startTime = dsApp.GetDate(index, "StartDate");
			DateTime endTime = dsApp.GetDate(index, "EndDate");
			if ((startTime != DateTime.MinValue) && (endTime != DateTime.MinValue)) 
			{ 
				AlfaGanttItem item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, appRefImage, startTime, endTime);
                //We purposely don;t give this app a different background so that it matches the parent project background
				appGanttRow.Items.Add(item);
			}
			// The caller discards this return value.
			return aPrjRow;
		}
        protected void CreateProjectArchitectureGantt(AlfaPresentationGanttDiagram anObject, AlfaGanttDiagram aDiagram, AlfaRefArray aPrjRefs)
        {
            // An empty project list adds no rows and skips the post pass.
            if (aPrjRefs.Count == 0)
                return;

            // Get Project Applications and Connections.
            AlfaStrArray projAppAttrs = new AlfaStrArray("Name,Version,StartDate,EndDate,Deleted,Base");
            AlfaStrArray projConnAttrs = new AlfaStrArray("Name,StartDate,EndDate,Deleted,FromOwner,ToOwner");
            AlfaStrArray projectAttrs = new AlfaStrArray("Name,Number,StartDate,EndDate");
            AlfaDataSet dsPrj = Cntx.GetDataSet(aPrjRefs, projectAttrs.ToCommaString(), projectAttrs.ToCommaString());
            for (int iPrj = 0; iPrj < dsPrj.Count; iPrj++)
            {
                AlfaReference refPrj = (AlfaReference)dsPrj[iPrj].Reference;

                // Indicate new project on the state respository
                dsState.AddEmptyRow();

                AlfaSql sqlPrjApps = new AlfaSql("SolutionApplication", projAppAttrs.ToCommaString(), projAppAttrs.ToCommaString());
                // Applications and flows are matched to the project by a CONTAINS test on the
                // project reference's string form.
                sqlPrjApps.Where = "Project CONTAINS '" + refPrj + "'";
                AlfaDataSet dsPrjApps = Cntx.GetDataSet(sqlPrjApps);

                // Collect all new architecture linkages or the retirements 
                AlfaSql sqlPrjConns = new AlfaSql("SolutionInformationFlow", projConnAttrs.ToCommaString(), projConnAttrs.ToCommaString());
                sqlPrjConns.Where = "Project CONTAINS '" + refPrj + "'";
                AlfaDataSet dsPrjConns = Cntx.GetDataSet(sqlPrjConns);

                // Create diagram row for project.
                AlfaGanttDiagramRow prjRow = CreateProjectRow(aDiagram, dsPrj, iPrj);

                // Collect all project applications.
                for (int iApp = 0; iApp < dsPrjApps.Count; iApp++)
                {
                    PrjApp prjapp = new PrjApp(dsPrjApps[iApp].Reference,
                                                dsPrjApps.GetDate(iApp, "StartDate"),
                                                dsPrjApps.GetDate(iApp, "EndDate"));
                    prjapp.deleted = dsPrjApps.GetBool(iApp, "Deleted");
                    // The project's displayed label is kept so warning comments can name the
                    // retiring project.
                    prjapp.project = prjRow.RefImage.Image;
                    // For deleted applications use native application rank. 
                    if (prjapp.deleted)
                        prjapp.reference = dsPrjApps.GetReference(iApp, "Base");
                    // For a retired application the Base reference is used as the key, so flows
                    // whose FromOwner or ToOwner point at the underlying application can find it.
                    applications[prjapp.reference] = prjapp;

                    // Create diagram row for application.
                    AlfaGanttDiagramRow appRow = CreateApplicationRow(prjRow, dsPrjApps, iApp);
                }

                // Collect all connections in project.
                for (int iConn = 0; iConn < dsPrjConns.Count; iConn++)
                {
                    // Connections reuse CreateApplicationRow, so each flow also gets a child row
                    // under the project and its own state row.
                    PrjIF prjif = new PrjIF(dsPrjConns[iConn].Reference,
                                                dsPrjConns.GetDate(iConn, "StartDate"),
                                                dsPrjConns.GetDate(iConn, "EndDate"));
                    prjif.project = prjRow.RefImage.Image;
                    prjif.from = dsPrjConns.GetReference(iConn, "FromOwner");
                    prjif.to = dsPrjConns.GetReference(iConn, "ToOwner");
                    prjif.deleted = dsPrjConns.GetBool(iConn, "Deleted");
                    flows[prjif.reference] = prjif;

                    // Create diagram row for connection.
                    AlfaGanttDiagramRow appRow = CreateApplicationRow(prjRow, dsPrjConns, iConn);
                }
            }

            // Post analysis highlight
            IDictionaryEnumerator etr = flows.GetEnumerator();
            while (etr.MoveNext())
            {
                PrjIF prjif = (PrjIF)etr.Value;

                // Hashtable returns null for a missing key, so flows whose source or target was
                // not collected from any project are skipped.
                PrjApp prjapp = (PrjApp)applications[prjif.from];
                if (prjapp == null) { continue; }
                PrjApp prjapp2 = (PrjApp)applications[prjif.to];
                if (prjapp2 == null) { continue; }

                // Explicitly highlight all current interactions that are shutting down.
                if ((prjif.deleted == false) && ((prjapp.deleted) || (prjapp2.deleted)))
                {
                    // A result of -1 means no state row matched this flow, and the flow is left
                    // unmarked.
                    int flowRowIndex = ((ArrayList)dsState.Rows).IndexOf(prjif.reference);
                    if (flowRowIndex == -1)
                        continue;
                    dsState.PutValue(flowRowIndex, "Warning", "Icon:Warning");
                    if (prjapp.deleted)
                    {
                        dsState.PutValue(flowRowIndex, "Comment", string.Format("Project '{0}' retires source application.", prjapp.project));
                    }
                    else
                    {
                        dsState.PutValue(flowRowIndex, "Comment", string.Format("Project '{0}' retires target application.", prjapp2.project));
                    }
                }
            }
        }
    }

	/// <summary>
	/// Record of one application in a project, used only to check whether it is retired and which
	/// project owns it.
	/// </summary>
	public class PrjApp
	{
		public AlfaReference reference = AlfaReference.Empty; // Ref to new application (prior to rewrite as native)
		public DateTime start = DateTime.MinValue;
		public DateTime end = DateTime.MinValue;
		public bool deleted = false;  // (Project Retires Application)
		public string project = "";   // Name of project
		public PrjApp(AlfaReference aRef,
							DateTime aStart, 
							DateTime anEnd)
		{
			this.reference = aRef;
			this.start = aStart;
			this.end = anEnd;
		}
	}

	/// <summary>
	/// Record of one information flow, with the references of its source and target applications
	/// taken from FromOwner and ToOwner.
	/// </summary>
	public class PrjIF
	{
		public AlfaReference reference = AlfaReference.Empty; // Ref to new information flow (prior to rewrite as native)
		public AlfaReference from = AlfaReference.Empty;
		public AlfaReference to = AlfaReference.Empty;
		public DateTime start = DateTime.MinValue;
		public DateTime end = DateTime.MinValue;
		public bool deleted = false;  // (Project Retires Interaction)
		public string project = "";   // Name of project
		public PrjIF(AlfaReference aRef,
							DateTime aStart, 
							DateTime anEnd)
		{
			this.reference = aRef;
			this.start = aStart;
			this.end = anEnd;
		}
	}

    //-----------------------------------------------------------------------------------------
    // Solution Translator
    //-----------------------------------------------------------------------------------------
    public class SolTr
	{
		public SolTr()
		{
		}
		/// <summary>
		/// Translates through the fixed solution name "DemoSolution" using the default culture.
		/// </summary>
		public static string Translate(string aStr)
		{
			return AlfaCore.Tr.TranslateSolution("DemoSolution", aStr);
		}
		/// <summary>
		/// Same lookup as above, with the culture given explicitly by iCulture.
		/// </summary>
		public static string Translate(string aStr, int iCulture)
		{
			return AlfaCore.Tr.TranslateSolution("DemoSolution", aStr, iCulture);
		}
	}
}
