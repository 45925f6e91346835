/*
 * Draws a Gantt diagram of the projects tied to a domain through ProjectArch, with one top-level
 * row per project. A row can carry the project bar, optional milestones, optional first-level
 * sub-project rows and an optional grid of indicator icons aligned with the rows. OnGetData resets
 * the per-call state (milestone templates, indicator data set, seen stereotypes, latest end) at
 * the start. CreateProjectRow fills that state as it walks each project structure, and
 * CreateLegend reads it afterwards, so the legend must be built after the rows. The managers are
 * created once per handler instance, on the first call.
 */
using System;
using System.Text;
using AlfaCore;
using ZendeLin;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class DSHB_DomainProjectsGantt : ObjectsTimeSchedule
	{
		/// <summary>
		/// Read lazily from the presentation object's XML. It switches milestones, sub-projects and
		/// evaluation on or off, and lists the indicator types.
		/// </summary>
		new DashboardConfig				config;

		/// <summary>
		/// Milestone templates gathered while milestone items are created; the legend groups are
		/// built from them later.
		/// </summary>
		MilestoneTemplateArray			msTemplates;
		MilestoneTemplateArray			ahmsTemplates;
		protected ProjectManager		prjMngr;
		private MilestoneManager			msMngr;
		private ProjectEvaluationManager		evMngr;
		/// <summary>
		/// Holds one row per Gantt row, including sub-project rows, and each Gantt row points to
		/// its data row through DSRowIndex. It is null when evaluation is off or no indicator type
		/// qualifies.
		/// </summary>
		private AlfaDataSet				dsIndicators;
		private ProjectNode				prjNode;
		private	string					error = "";		// error message
		/// <summary>
		/// The stereotypes of the drawn projects, collected for the colour-scheme legend.
		/// </summary>
		private AlfaStrArray			stereotypes = new AlfaStrArray();
		/// <summary>
		/// Starts at 31 December of this year and only grows as project ends are seen; it is reset
		/// at the start of each call.
		/// </summary>
		private DateTime			maxEnd = new DateTime(DateTime.Today.Year,12,31);

		public DSHB_DomainProjectsGantt() : base() {}

		// Inicializalo: olvassa be a konfigurációt
		public void Init(AlfaPresentationObject anObject)
		{
			// Assigned before reading, so a failed read is not retried; the message is kept in
			// error.
			config = new DashboardConfig();
			try
			{
				config.ReadXml(anObject.XmlDef);
			}
			catch(Exception e)
			{
				error = e.Message;
			}
		}

		// After ActionType.GetData 
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationGanttDiagram anObject)
		{
			try
			{
				if (config == null)
					Init(anObject);
				// A configuration error is rethrown on every call and reported by the catch below.
				if (error != "")
					throw new Exception(error);

				msTemplates = new MilestoneTemplateArray();
				ahmsTemplates = new MilestoneTemplateArray();
				dsIndicators = null;
				stereotypes.Clear();
				// Per-call state is reset here so a refresh does not keep templates, stereotypes
				// or a later end from the previous call.
				maxEnd = new DateTime(DateTime.Today.Year,12,31);

				// The project, milestone and evaluation managers are created and initialised only
				// once, then reused on later calls.
				if (prjMngr == null)
				{
					prjMngr = new ProjectManager(Cntx);
					prjMngr.Init();
					msMngr = new MilestoneManager(Cntx);
					msMngr.ReadXml();
					evMngr = new ProjectEvaluationManager(Cntx);
				}

				AlfaRefArray		arrRefs = new AlfaRefArray();
				// A Domain base reference is used directly; any other base uses the Domain of the
				// context reference.
				if (Cntx.GetClassName(anObject.BaseReference) == "Domain")
				{
						AlfaSql sql = new AlfaSql("Project", "Project.Name,Project.Number", "Project.Name");
						sql.Join = "InnerJoin ProjectArch ON ProjectArch.Project = Project.REFSTR";
						sql.Where = "(AND Project.Type = 'Project' ProjectArch.Object CONTAINS '" +
								anObject.BaseReference + "')";
						arrRefs = Cntx.GetDataSet(sql).GetRowsReferences();
				}
				else
				{
						AlfaReference rParent = Cntx.GetRefValue(anObject.ContextReference, "Domain");
						AlfaSql sql = new AlfaSql("Project", "Project.Name,Project.Number", "Project.Name");
						sql.Join = "InnerJoin ProjectArch ON ProjectArch.Project = Project.REFSTR";
						sql.Where = "(AND Project.Type = 'Project' ProjectArch.Object CONTAINS '" +
								rParent + "')";
						arrRefs = Cntx.GetDataSet(sql).GetRowsReferences();
				}

				// With no linked projects the method returns before any diagram is created.
				if (arrRefs.Count == 0)
					return;

				ReadGanttContext(anObject);
				SetGanttButtonState(anObject);

				string sTimeScale = "Monthly";
				
				// The diagram is created with a monthly scale and the detailed Gantt style.
				SolutionCommonUtil.CreateDefaultGanttDiagram(Cntx, anObject, SolTr.Translate(""),
					sTimeScale, AlfaGanttStyle.DetailedGantt);

				// The indicator grid must exist before the rows are built, because
				// CreateProjectRow adds one data row per Gantt row.
				CreateIndicatorDataSet(anObject);

				for (int i = 0; i < arrRefs.Count; i++)
				{
					AlfaReference 		rPrj = arrRefs[i];

					prjNode = prjMngr.GetProjectStructure(rPrj);

					AlfaRefImage				refImg = new AlfaRefImage(prjNode.Reference, prjNode.Name);
					AlfaGanttDiagramRow 		ganttRow = anObject.GanttDiagram.CreateRow(refImg);

					objectColors.SetGanttRowStyle(ganttRow, rPrj);
					
					CreateProjectRow(anObject, prjNode, ganttRow, 0);
				}

				anObject.RowHeight = 23;
				// The visible range starts on 1 January of the current year and ends at maxEnd,
				// which is never earlier than 31 December.
				anObject.GanttDiagram.Begin = new DateTime(DateTime.Today.Year, 1, 1);
				anObject.GanttDiagram.End = maxEnd;

				if( bShowEnterpriseMilestones )
					CreateEnterpriseMilestones( anObject );

				// The legend comes last, since it depends on the stereotypes and milestone
				// templates gathered while the rows were built.
				CreateLegend(anObject);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		private	void	CreateProjectRow(AlfaPresentationGanttDiagram anObject, ProjectNode aPrjNode,
				AlfaGanttDiagramRow aGanttRow, int level)
		{
			// maxEnd only grows, so the diagram reaches the latest end among all drawn projects
			// and sub-projects.
			if ( aPrjNode.End > maxEnd)
				maxEnd = aPrjNode.End;
			stereotypes.Adjoin( aPrjNode.Stereotype );
			AlfaRefImage 				refImg = aPrjNode.RefImage;
			AlfaGanttItem 	item = new AlfaGanttItem(Cntx.ModelSource.GuiScheme, refImg,
								aPrjNode.Start, aPrjNode.End);
			aGanttRow.Items.Add(item);

		 	objectColors.SetGanttItemStyle( item, aPrjNode.Reference, aPrjNode.Stereotype);

			// When milestones are shown, the milestone manager adds items to this row and fills
			// the two template arrays used by the legend.
			if (config.ShowMilestones)
				msMngr.CreateAllMilestoneItemsForObject(aGanttRow,aPrjNode.Reference, msTemplates, ahmsTemplates);

			if (dsIndicators != null)
			{
				// A data row is appended for every Gantt row, even if no indicator values exist,
				// so DSRowIndex stays aligned with the grid.
				dsIndicators.AddEmptyRow();

				evMngr.ComputeIndicators = true;
				AlfaDataSet		dsIndValues = evMngr.CreateIndicatorDataSet(aPrjNode.Reference, true, null);

				aGanttRow.DSRowIndex = dsIndicators.Count - 1;

				if (dsIndValues != null && dsIndValues.Count > 0)
				{
					evMngr.AddPictureColumn(dsIndValues, "RealValue");

					for (int i = 0; i < dsIndValues.Count; i++)
					{
						string 		strIco = dsIndValues.GetString(i, "Icon");
						AlfaReference 		rInd = dsIndValues[i].Reference;
						int 		iColIdx = -1;
						// The indicator's column is found by comparing each column info's
						// Reference with the indicator reference. Indicators that have no matching
						// column are skipped.
						for (int j = 0; j < dsIndicators.Info.Columns.Count; j++)
						{
							if (dsIndicators.Info.Columns[j].Reference.Equals(rInd))
							{
								iColIdx = j;
								break;
							}
						}
						if (iColIdx != -1)
							dsIndicators[dsIndicators.Count - 1][iColIdx].Set(strIco);
					}
				}
			}

			// Only level-0 projects get child rows. The children are drawn at level 1 and do not
			// recurse any further.
			if (level < 1 && config.ShowSubProjects)
			{
				for (int i = 0; i < aPrjNode.Children.Count; i++)
				{
					ProjectNode     prjChild = aPrjNode.Children[i];
					refImg = prjChild.RefImage;
					AlfaGanttDiagramRow ganttRow = aGanttRow.CreateRow(refImg);
					CreateProjectRow(anObject, prjChild, ganttRow, level + 1);
				}
			}
		}

		private void	CreateIndicatorDataSet(AlfaPresentationGanttDiagram anObject)
		{
			// Both are cleared first, so when evaluation is turned off the old grid is removed and
			// CreateProjectRow skips indicators.
			anObject.DataSet = null;
			dsIndicators = null;

			if (!config.ShowEvaluation)
				return;

			AlfaStrArray		 	arrIndTypes = config.IndicatorTypes;
			ProjectEvaluationManager	evalMngr = new ProjectEvaluationManager(Cntx);
			AlfaDataSet		 	dsInds = evalMngr.GetAvaliableIndicatorTypes("Project");

			if (AlfaDataSet.IsNullOrEmpty(dsInds))
				return;

			// The loop runs backwards for RemoveAt. It keeps only the types that load and are
			// named in the configuration.
			for (int i = dsInds.Count - 1; i >= 0; i--)
				if (evalMngr.GetIndicatorType(dsInds[i].Reference) == null ||
						!arrIndTypes.Contains(dsInds.GetString(i, "Name")))
					dsInds.Rows.RemoveAt(i);

			if (AlfaDataSet.IsNullOrEmpty(dsInds))
				return;

			dsIndicators = Cntx.CreateDataSet("", "");
			dsIndicators.Info = new AlfaDataSetInfo();

			for (int i = 0; i < dsInds.Count; i++)
			{
				// The column caption is the ShortName, or the Name when the ShortName is empty.
				// The column info's Reference is what CreateProjectRow matches against.
				string sInd = dsInds.GetString(i, "ShortName");
				if (sInd == "")
					sInd = dsInds.GetString(i, "Name");
				dsIndicators.AddColumn(sInd, AlfaValueType.String, false);
				AlfaDataSetColInfo		info = dsIndicators.Info.CreateColInfo(sInd, i, 4);
				info.Reference = dsInds[i].Reference;
				info.SubType = AlfaDataSetColSubType.Picture;
				info.Alignment = HorizontalAlignment.Center;
			}

			anObject.DataSet = dsIndicators;
		}

		private void	CreateLegend(AlfaPresentationGanttDiagram anObject)
		{
			// Stereotype entries take their colours from the class key "Project:" plus the
			// stereotype name. The group caption is set only when stereotypes were seen, and the
			// milestone groups follow it.
			AlfaPOLegend		legend = anObject.CreateLegend();
			AlfaPOLegendGroup		grpPrj = legend.CreateGroup();
			if( stereotypes.Count > 0 )
			{
				grpPrj.Text = SolTr.Translate( "Color scheme" );
				for( int i = 0; i < stereotypes.Count; i++ )
				{
					ProjectStereotype 		st = prjMngr.GetStereotype(stereotypes[i]);

					if (st != null)
					{
						string		strCls = "Project:" + st.Name;
						grpPrj.CreateRectangle(Tr.TranslateMM(st.Caption),
							objectColors.GetClassColor( strCls ) );
					}
				}
			}
			MilestoneManager.CreateProjectMilestoneLegendGroups(legend, msTemplates,
						ahmsTemplates);
			CreateMilestoneLegendGroup(legend);
		}
	}
}
