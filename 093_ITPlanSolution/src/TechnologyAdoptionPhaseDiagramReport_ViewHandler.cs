/*
 * Builds a report view around a business-graphics control and, when that control asks for data,
 * fills a technology adoption phase diagram from an XML definition kept on the control. CreateView
 * lays out a parameters panel with a submit button, the graphics control and its presentation
 * definition, then stores the view on the report. OnGetData parses the control's XML into a report
 * definition once and caches it in _reportDef. It then builds the graphic from that definition,
 * adds points and shells made row by row from query datasets by the two factories, and optionally
 * a legend. GetTranslatableStrings and ScanForQueries read the same XML afresh to expose axis
 * texts and queries.
 */
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using ZendeLin;

using ITPlanSolution;

using PrideRen;

using System;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using ObdaLix;

namespace ITPlanSolution
{
	/// <summary>
	/// View handler for the diagram report; CreateView points the view's AssemblyName and
	/// AssemblyClass at this type, and the framework methods below are bound by name through
	/// AlfaMethod attributes and method entries.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class TechnologyAdoptionPhaseDiagramReport_ViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		#region Fields
		/// <summary>
		/// Set to true after the first OnGetData call has parsed the control XML; later calls on
		/// the same instance reuse _reportDef without reading the XML again.
		/// </summary>
		private bool _initialized = false;
		/// <summary>
		/// Parsed report definition shared by OnGetData, CreateGraphics and the point factory; it
		/// is null until OnGetData has run its initialization step.
		/// </summary>
		private TechnologyAdoptionPhaseDiagramReportDef _reportDef;
		#endregion Fields

		#region Public methods
		/// <summary>
		/// Returns the first control met while traversing the view's controls whose type is
		/// Presentation and whose subtype is BusinessGraphics. A null view returns null, and a view
		/// without such a control gets FirstOrDefault's null.
		/// </summary>
		public static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null)
				return null;

			return aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == AlfaControlDef.Types.Presentation && c.SubType == AlfaControlDef.SubTypes.BusinessGraphics.ToString());
		}

		/// <summary>
		/// Collects the points, horizontal shell and vertical shell query definitions in that order
		/// and keeps only those whose Query text has content. The Where is lazy, so the filter runs
		/// only when the caller enumerates the result.
		/// </summary>
		IEnumerable<IReportQuery> GetAllValidQueries(TechnologyAdoptionPhaseDiagramReportDef aReportDef)
		{
			return new ReportQueryDef[] {
				aReportDef.PointsQuery.QueryDef,
				aReportDef.HShellQueryDef.QueryDef,
				aReportDef.VShellQueryDef.QueryDef
			}
			.Where(qr => qr.Query.HasContent());
		}

		#region ITranslatableReportTemplate implementation
		/// <summary>
		/// Returns an empty array when the report has no view, no graphics control or empty control
		/// XML. Otherwise it adds the non-empty axis texts, then lets each valid query add its own
		/// strings.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			AlfaStrArray retArray = new AlfaStrArray();

			if (aReport.ViewDef == null)
				return retArray;

			AlfaControlDef graphicControlDef = GetGraphicControlDef(aReport.ViewDef);
			if ((graphicControlDef == null) || graphicControlDef.XmlDef.IsEmptyOrNull())
				return retArray;

			// Builds a local definition from the control XML rather than using _reportDef, which
			// only OnGetData fills.
			TechnologyAdoptionPhaseDiagramReportDef reportDef = new TechnologyAdoptionPhaseDiagramReportDef();
			reportDef.ReadXml(graphicControlDef.XmlDef);

			// The vertical axis text is added before the horizontal one, and blank texts are
			// skipped.
			foreach(var strToTranslate in new string[] { reportDef.VAxeDef.Text, reportDef.HAxeDef.Text }.Where(s => s.HasContent()))
				retArray.Add(strToTranslate);

			foreach (var query in GetAllValidQueries(reportDef).Select(q => q.Query))
			{
				// The try sits inside the loop, so a query that fails to scan is logged at debug
				// level and the remaining queries are still scanned.
				try
				{
					AlfaTranslationScanner.ScanReportQuery(query, retArray, Cntx.ModelSource);
				}
				catch (Exception ex)
				{
					LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex);
				}
			}

			return retArray;
		}

		/// <summary>
		/// Registers each valid query from the graphics control's XML with the query-info object,
		/// labelled with the control name. An owner that is not an AlfaReport, a missing control or
		/// empty XML registers nothing.
		/// </summary>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
			if (report == null)
				return;

			AlfaControlDef graphicControlDef = GetGraphicControlDef(report.ViewDef);
			if ((graphicControlDef == null) || graphicControlDef.XmlDef.IsEmptyOrNull())
				return;

			TechnologyAdoptionPhaseDiagramReportDef reportDef = new TechnologyAdoptionPhaseDiagramReportDef();
			reportDef.ReadXml(graphicControlDef.XmlDef);

			// The try wraps the whole loop, so an exception on one query is logged and the queries
			// after it are not registered.
			try
			{
				foreach (IReportQuery query in GetAllValidQueries(reportDef))
					aQueryInfoObj.AddQuery(query, string.Format(SolTr.Translate("'{0}' graphic control  - query from XML definition"), graphicControlDef.Name));
			}
			catch (Exception ex)
			{
				LogHelper.WriteDebug(LogSubjects.Model, ex.Message, ex);
			}
		}
		#endregion

		/// <summary>
		/// Builds the complete view definition for a report and stores it on the report both as an
		/// object (ViewDef) and as XML (View). The parameters panel is docked at the top, 87 high,
		/// with the submit button inside it at left 300, top 20. The graphics control fills the
		/// rest.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			AlfaViewDef viewDef = new AlfaViewDef()
			{
				CanCreateBookmark = true,
				OwnerTag = aReport,
				Name = "Report_View",
				Caption = Tr.TranslateMM(aReport.Caption),
				SaveContext = true,
				Type = AlfaViewDef.Types.GraphicView,
				DesignType = AlfaViewDef.DesignTypes.ReportView,
				Accessibility = AlfaAccessibility.Private,
				ObjectViewMode = ObjectViewMode.Edit,
				AssemblyName = typeof(TechnologyAdoptionPhaseDiagramReport_ViewHandler).Assembly.GetName().Name,
				AssemblyClass = typeof(TechnologyAdoptionPhaseDiagramReport_ViewHandler).FullName
			};

			// standard methods
			viewDef.Methods.Add(new AlfaMethod(AlfaMethodNames.OnEnterView, AlfaMethodNames.OnEnterView));

			#region View objects definition
			//// Parameters panel
			AlfaControlDef parameterPanel = new AlfaControlDef
			{
				Name = "ParametersPanel",
				Collapsable = true,
				Type = AlfaControlDef.Types.Panel,
				Dock = AlfaControlDef.TOP,
				Height = 87,
				TabIndex = 0
			};
			viewDef.Controls.Add(parameterPanel);

			//// Submit button
			AlfaControlDef submitButton = new AlfaControlDef
			{
				Name = "SubmitButton",
				Type = AlfaControlDef.Types.Button,
				DefaultButton = true,
				Height = 20,
				Width = 100,
				Caption = "Update",
				Submit = true,
				Left = 300,
				Top = 20,
				TabIndex = 0
			};
			// The button's click is bound to the method name "OnClickSubmit". The button has
			// Submit set and the graphics control has RefreshOnSubmit set, so both flags take part
			// in pressing Update.
			submitButton.Methods.Add(new AlfaMethod("OnClickSubmit", AlfaMethodNames.OnButtonClick));
			parameterPanel.Controls.Add(submitButton);

			#region Business graphics
			// The same name is used as the graphics control's Source and as the presentation
			// definition's Name, which ties the two together; both must stay equal.
			string presentationName = "PO1";
			var businessGraphics = new AlfaControlDef
			{
				Name = "TechnologyAdoptionPhaseDiagram",
				Type = AlfaControlDef.Types.Presentation,
				SubType = AlfaControlDef.SubTypes.BusinessGraphics.ToString(),
				Dock = AlfaControlDef.FILL,
				RefreshOnSubmit = true,
				Source = presentationName,
				TabIndex = 1
			};
			// The data request is bound to OnGetPresentationData, the name in the attribute on
			// OnGetData below.
			businessGraphics.Methods.Add(new AlfaMethod(AlfaMethodNames.ON_GET_DATA, AlfaMethodNames.OnGetPresentationData));
			businessGraphics.Methods.Add(new AlfaMethod(AlfaMethodNames.ON_EXECUTE_ACTION, AlfaMethodNames.ON_EXECUTE_ACTION));

			viewDef.Controls.Add(businessGraphics);
			#endregion Business graphics

			// On the presentation, only the export, navigate, toolbar and caption bar options are
			// enabled; edit, delete, detach, show, action and zoom are off.
			AlfaPresentationDef pdef = new AlfaPresentationDef
			{
				Name = presentationName,
				AssemblyName = string.Empty,
				AssemblyClass = string.Empty,
				HasActionButton = false,
				HasDeleteButton = false,
				HasDetachButton = false,
				HasEditButton = false,
				HasShowButton = false,
				HasExportButton = true,
				HasNavigateButton = true,
				HasToolBar = true,
				HasCaptionBar = true,
				HasZoomButton = false
			};
			viewDef.PresentationObjects.Add(pdef);

			// The "Artifact" item allows navigation only, matching the references that diagram
			// points carry.
			AlfaPresentationItemDef pDef1 = new AlfaPresentationItemDef("Artifact")
			{
				CanDelete = false,
				CanDetach = false,
				CanEdit = false,
				CanShow = false,
				CanNavigate = true
			};
			pdef.Items.Add(pDef1);

			//// publication controls
			if (aReport.PublicationDefs.Count > 0)
				aReport.InsertPublicationControl(viewDef, businessGraphics);

			#endregion View objects definition

			// The view object is assigned first and then serialized, so View holds the XML of the
			// finished definition, including any publication control.
			aReport.ViewDef = viewDef;
			aReport.View = viewDef.WriteXml();
		}

		/// <summary>
		/// Data callback for the graphics control. It picks an artifact reference, builds a fresh
		/// graphic from the cached definition, fills points and shells from query datasets, and
		/// attaches a legend when asked. Any exception is stored in the control's ErrorState
		/// instead of propagating.
		/// </summary>
		[AlfaMethod("ViewHandler", AlfaMethodNames.OnGetPresentationData)]
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				if (!bExecute)
					return;

				// The artifact chosen in the view context is the default; a non-empty master
				// reference replaces it.
				AlfaReference anArtifactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference masterRef = anObject.MasterReference;
				if (!masterRef.IsEmpty)
					anArtifactRef = masterRef;

				AlfaReference ContextRef = anObject.ContextReference;
				// Local helper that returns one shell per dataset row, in row order. A blank
				// query, a null dataset or an empty dataset yields an empty list, so the shell
				// lists are never null.
				List<TechnologyAdoptionPhaseDiagramGraphics.Shell> GetShells(TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef aDef)
				{
					if (aDef.Query.HasContent())
					{
						AlfaDataSet ds = GetDataSet(anObject, aDef, anArtifactRef, ContextRef);
						if (!AlfaDataSet.IsNullOrEmpty(ds))
						{
							ShellFactory factory = new ShellFactory(ds, aDef);
							return ds.Rows.Enumerate().Select(factory.CreateItem).ToList();
						}
					}

					return new List<TechnologyAdoptionPhaseDiagramGraphics.Shell>();
				}

				// The old graphic is cleared before anything is built, so if a later step throws,
				// the control is left with no graphic and only the error state.
				anObject.GraphicObject = null;
				// The XML is parsed only on the first call; _reportDef must be set here before
				// CreateGraphics and the factories read it.
				if (!_initialized)
				{
					_reportDef = new TechnologyAdoptionPhaseDiagramReportDef();
					_reportDef.ReadXml(anObject.Control.XmlDef);

					_initialized = true;
				}

                TechnologyAdoptionPhaseDiagramGraphics newGraphics = CreateGraphics();


                // With no points query, or an empty result, Points is not assigned and keeps the
                // value the new graphics object starts with.
                if (_reportDef.PointsQuery.HasContent())
				{
					AlfaDataSet ds = GetDataSet(anObject, _reportDef.PointsQuery, anArtifactRef, ContextRef);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{
						// One factory is created per dataset, so column indexes are resolved once
						// and reused for every row.
						DiagramPointFactory factory = new DiagramPointFactory(Cntx, ds, _reportDef);
						List<TechnologyAdoptionPhaseDiagramGraphics.DiagramPoint> points = ds.Rows.Enumerate().Select(factory.CreateItem).ToList();
						newGraphics.Points = points;
					}
				}

				// The vertical shells come from the VShell query and the horizontal shells from
				// the HShell query. Each list is replaced on every call.
				newGraphics.VerticalShells = GetShells(_reportDef.VShellQueryDef);
				newGraphics.HorizontalShells = GetShells(_reportDef.HShellQueryDef);

				anObject.GraphicObject = newGraphics;
				// The legend is built only after the graphic is attached, and only when the
				// definition's ShowLegend is set.
				if(_reportDef.ShowLegend)
					CreateLegend(anObject, newGraphics);
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Builds legend groups and entries from shells (vertical, then horizontal), then points,
		/// then curves. Only items with both a legend group and a caption count. Groups are keyed
		/// by name and shared across all three kinds, so the same group name used by a shell and a
		/// curve gives a single group.
		/// </summary>
		private void CreateLegend(AlfaPresentationBusinessGraphics anObject, TechnologyAdoptionPhaseDiagramGraphics gr)
		{
			AlfaPOLegend legend = anObject.CreateLegend();
			Dictionary<string, AlfaPOLegendGroup> knownGroups = new Dictionary<string, AlfaPOLegendGroup>();
			// Dedupe key for shell and point entries: group, caption, background colour, border
			// colour and shape. Tuple equality compares these values, so identical combinations
			// produce only one entry.
			HashSet<Tuple<AlfaPOLegendGroup, string, Color, Color, AlfaMilestoneShape>> knownLegendCaptions = new HashSet<Tuple<AlfaPOLegendGroup, string, Color, Color, AlfaMilestoneShape>>();
			foreach (TechnologyAdoptionPhaseDiagramGraphics.Shell sh in gr.VerticalShells.Concat(gr.HorizontalShells).Where(sh => sh.LegendCaption.HasContent() && sh.LegendGroup.HasContent()))
			{
				if (!knownGroups.TryGetValue(sh.LegendGroup, out AlfaPOLegendGroup grp))
				{
					grp = legend.CreateGroup(sh.LegendGroup);
					knownGroups.Add(sh.LegendGroup, grp);
				}

				// An Empty background is shown as white. For example, two shells with caption "A"
				// in the same group, one with Empty and one with White background, produce a
				// single white entry.
				Color bkgColor = sh.BackgroundColor != Color.Empty ? sh.BackgroundColor : Color.White;
				// Shells always use a transparent border and a rectangle in the key. A point with
				// the same group, caption and colour, a transparent border and a rectangle shape
				// would therefore match a shell entry and add nothing.
				var legendTuple = Tuple.Create(grp, sh.LegendCaption, bkgColor, Color.Transparent, AlfaMilestoneShape.Rectangle);
				if (!knownLegendCaptions.Contains(legendTuple))
				{
					grp.CreateRectangle(sh.LegendCaption, bkgColor);
					knownLegendCaptions.Add(legendTuple);
				}
			}

			foreach (TechnologyAdoptionPhaseDiagramGraphics.DiagramPoint pt in gr.Points.Where(pt => pt.LegendCaption.HasContent() && pt.LegendGroup.HasContent()))
			{
				if (!knownGroups.TryGetValue(pt.LegendGroup, out AlfaPOLegendGroup grp))
				{
					grp = legend.CreateGroup(pt.LegendGroup);
					knownGroups.Add(pt.LegendGroup, grp);
				}

				// Points use their own colours and shape in the key, so the same caption with a
				// different border or shape gives a separate entry.
				var legendTuple = Tuple.Create(grp, pt.LegendCaption, pt.BackgroundColor, pt.BorderColor, pt.Shape);
				if (!knownLegendCaptions.Contains(legendTuple))
				{
					knownLegendCaptions.Add(legendTuple);
					// For points built by DiagramPointFactory, Icon is set only when an icon info
					// was found, so ItemIcon is present on this path.
					if (pt.Shape == AlfaMilestoneShape.Icon)
						grp.CreateIcon(pt.ItemIcon.picName, AlfaIconType.Unknown, pt.LegendCaption);
					else
						grp.CreateRectangle(pt.LegendCaption, pt.BackgroundColor, pt.BorderColor).Shape = pt.Shape;
				}
			}

			// Curves are not deduplicated: each curve with a group and caption adds one image,
			// drawn from the graphic's curve legend SVG at the default legend rectangle size.
			foreach (TechnologyAdoptionPhaseDiagramGraphics.Curve crv in gr.Curves.Where(crv => crv.LegendGroup.HasContent() && crv.LegendCaption.HasContent()))
			{
				if (!knownGroups.TryGetValue(crv.LegendGroup, out AlfaPOLegendGroup grp))
				{
					grp = legend.CreateGroup(crv.LegendGroup);
					knownGroups.Add(crv.LegendGroup, grp);
				}

                Size zItemImgSize = AlfaPOLegendGroup.DefaultRectangleSize;
                string curveStripSvg = gr.CreateCurveLegendSvg(crv);

                grp.CreatePOImage(new AlfaPOImage(curveStripSvg, zItemImgSize)).Text = crv.LegendCaption;
            }
        }

        /// <summary>
        /// Creates the graphics object and copies size, colours, label placement and alignment,
        /// both axes, and all curves from _reportDef. Points and shells are left to OnGetData, and
        /// the method needs _reportDef to be set first.
        /// </summary>
        TechnologyAdoptionPhaseDiagramGraphics CreateGraphics()
		{
			TechnologyAdoptionPhaseDiagramGraphics graphics = new TechnologyAdoptionPhaseDiagramGraphics
			{
				Width = _reportDef.Width,
				Height = _reportDef.Height
			};

			graphics.VerticalShellsLabelsPlacement = _reportDef.VerticalShellsLabelsPlacement;
			graphics.BackgroundColor = _reportDef.BackgroundColor;
            graphics.ForegroundColor = _reportDef.ForegroundColor;
            graphics.HorizontalShellsLabelsAlignment = _reportDef.HorizontalShellsLabelsAlignment;
			graphics.VerticalShellsLabelsAlignment = _reportDef.VerticalShellsLabelsAlignment;
			graphics.HorizontalAxe = new TechnologyAdoptionPhaseDiagramGraphics.Axe
			{
				Text = _reportDef.HAxeDef.Text,
				TextColor = _reportDef.HAxeDef.TextColor,
				LineWidth = _reportDef.HAxeDef.LineWidth,
				LineColor = _reportDef.HAxeDef.LineColor,
				EndingStyle = _reportDef.HAxeDef.EndingStyle
			};
			graphics.VerticalAxe = new TechnologyAdoptionPhaseDiagramGraphics.Axe
			{
				Text = _reportDef.VAxeDef.Text,
				TextColor = _reportDef.VAxeDef.TextColor,
				LineWidth = _reportDef.VAxeDef.LineWidth,
				LineColor = _reportDef.VAxeDef.LineColor,
				EndingStyle = _reportDef.VAxeDef.EndingStyle
			};

			// One curve per curve definition, in definition order, with each definition point
			// converted to an AlfaDPoint.
			graphics.Curves = _reportDef.CurveDefs.Select(cd => 
				 new TechnologyAdoptionPhaseDiagramGraphics.Curve
				 {
					 ID = cd.CurveID,
					 LineColor = cd.LineColor,
					 LineWidth = cd.LineWidth,
					 LegendCaption = cd.LegendText,
					 LegendGroup = cd.LegendGroup,
					 ControlPoints = cd.CurveDefinitionPoints.Select(pt => new AlfaDPoint(pt)).ToArray()
				 }
			)
			.ToList();

			return graphics;
		}
        #endregion Public methods

        #region Helper classes
        /// <summary>
        /// Turns rows of the points dataset into diagram points. The constructor resolves every
        /// configured column name to an index once, -1 meaning that the column is not used.
        /// CreateItem then reads only the columns that have an index and falls back to defaults for
        /// the rest.
        /// </summary>
        private class DiagramPointFactory
        {
            #region Fields
            private readonly IAlfaContext _cntx;

            private int CurveIDColIndex = -1;
            private int ShellIDColIndex = -1;
            private int ValueColIndex = -1;
            private int TextColIndex = -1;
            private int BackgroundColorColIndex = -1;
            private int BorderColorColIndex = -1;
            private int TextColorColIndex = -1;
            private int TextBorderColorColIndex = -1;
            private int ShapeColIndex = -1;
            private int IconNameColIndex = -1;
            private int ShapeMaxDimensionPixelsColIndex = -1;
            private int LegendGroupColIndex = -1;
            private int LegendCaptionColIndex = -1;
            private int ReferenceColIndex = -1;
            private int ViewColIndex = -1;
            private int TooltipColIndex = -1;

            /// <summary>
            /// Caches the icon lookup per icon name, including lookups that returned null, so each
            /// distinct name is looked up in the model source only once per factory.
            /// </summary>
            private readonly IDictionary<string, DSIconInfo> _iconInfos = new Dictionary<string, DSIconInfo>();
            #endregion Fields

            #region Constructor
            /// <summary>
            /// A column name left empty in the definition keeps its index at -1. A non-empty name
            /// takes whatever index the dataset's column list returns for it.
            /// </summary>
            internal DiagramPointFactory(IAlfaContext aContext, AlfaDataSet aDs, TechnologyAdoptionPhaseDiagramReportDef aReportDef)
            {
                _cntx = aContext;

                AlfaStrArray aDsColumns = aDs.Columns;
                TechnologyAdoptionPhaseDiagramReportDef.PointsQueryDef ptReportDef = aReportDef.PointsQuery;

                if (ptReportDef.CurveIDColName.HasContent())
                    CurveIDColIndex = aDsColumns.IndexOf(ptReportDef.CurveIDColName);
                if (ptReportDef.ShellIDColName.HasContent())
                    ShellIDColIndex = aDsColumns.IndexOf(ptReportDef.ShellIDColName);
                if (ptReportDef.ValueColName.HasContent())
                    ValueColIndex = aDsColumns.IndexOf(ptReportDef.ValueColName);
                if (ptReportDef.TextColName.HasContent())
                    TextColIndex = aDsColumns.IndexOf(ptReportDef.TextColName);
                if (ptReportDef.BackgroundColorColName.HasContent())
                    BackgroundColorColIndex = aDsColumns.IndexOf(ptReportDef.BackgroundColorColName);
                if (ptReportDef.BorderColorColName.HasContent())
                    BorderColorColIndex = aDsColumns.IndexOf(ptReportDef.BorderColorColName);
                if (ptReportDef.TextColorColName.HasContent())
                    TextColorColIndex = aDsColumns.IndexOf(ptReportDef.TextColorColName);
                if (ptReportDef.TextBorderColorColName.HasContent())
                    TextBorderColorColIndex = aDsColumns.IndexOf(ptReportDef.TextBorderColorColName);
                if (ptReportDef.ShapeColName.HasContent())
                    ShapeColIndex = aDsColumns.IndexOf(ptReportDef.ShapeColName);
                if (ptReportDef.IconNameColName.HasContent())
                    IconNameColIndex = aDsColumns.IndexOf(ptReportDef.IconNameColName);
                if (ptReportDef.ShapeMaxDimensionPixelsColName.HasContent())
                    ShapeMaxDimensionPixelsColIndex = aDsColumns.IndexOf(ptReportDef.ShapeMaxDimensionPixelsColName);
                if (ptReportDef.LegendGroupColName.HasContent())
                    LegendGroupColIndex = aDsColumns.IndexOf(ptReportDef.LegendGroupColName);
                if (ptReportDef.LegendCaptionColName.HasContent())
                    LegendCaptionColIndex = aDsColumns.IndexOf(ptReportDef.LegendCaptionColName);
                if (ptReportDef.ReferenceColName.HasContent())
                    ReferenceColIndex = aDsColumns.IndexOf(ptReportDef.ReferenceColName);
                if (ptReportDef.ViewColName.HasContent())
                    ViewColIndex = aDsColumns.IndexOf(ptReportDef.ViewColName);
                if (ptReportDef.TooltipColName.HasContent())
                    TooltipColIndex = aDsColumns.IndexOf(ptReportDef.TooltipColName);
            }
            #endregion Constructor

            /// <summary>
            /// Return <see cref="DiagramPoint"/>
            /// </summary>
            internal TechnologyAdoptionPhaseDiagramGraphics.DiagramPoint CreateItem(AlfaDataSetRow aRow)
            {
                // Defaults for columns that are not used: Value is double.MinValue, the shape is
                // Rectangle, the maximum shape size is 22 pixels, and the colours are the
                // graphic's defaults or Empty.
                string curveID = string.Empty;
                string shellID = string.Empty;
                double val = double.MinValue;
                string text = string.Empty;
                Color backgroundColor = TechnologyAdoptionPhaseDiagramGraphics.DefaultPointColor;
                Color borderColor = Color.Empty;
                Color textColor = TechnologyAdoptionPhaseDiagramGraphics.DefaultTextColor;
                Color textBorderColor = Color.Empty;
                var shape = AlfaMilestoneShape.Rectangle;
                string iconName = string.Empty;
                int shapeMaxPixelSize = 22;
                string legendGroup = string.Empty;
                string legendCaption = string.Empty;
                AlfaReference artRef = AlfaReference.Empty;
                DSIconInfo aIconInfo = null;
                string view = string.Empty;

                if (CurveIDColIndex >= 0)
                    curveID = aRow.GetString(CurveIDColIndex, false);
                if (ShellIDColIndex >= 0)
                    shellID = aRow.GetString(ShellIDColIndex, false);
                if (ValueColIndex >= 0)
                    val = aRow.GetValueAsDoubleSafe(ValueColIndex);
                if (TextColIndex >= 0)
                    text = aRow.GetString(TextColIndex);
                if (BackgroundColorColIndex >= 0)
                    backgroundColor = aRow.GetColorValueSafe(BackgroundColorColIndex);
                if (BorderColorColIndex >= 0)
                    borderColor = aRow.GetColorValueSafe(BorderColorColIndex);
                if (TextColorColIndex >= 0)
                    textColor = aRow.GetColorValueSafe(TextColorColIndex);
                if (TextBorderColorColIndex >= 0)
                    textBorderColor = aRow.GetColorValueSafe(TextBorderColorColIndex);
                // The shape text is parsed case-insensitively; text that does not parse keeps
                // Rectangle, while "icon" for example parses to Icon.
                if (ShapeColIndex >= 0 && Enum.TryParse(aRow.GetString(ShapeColIndex, false), true, out AlfaMilestoneShape _shape))
                    shape = _shape;
                // Icon survives only if an icon column is configured and the icon name resolves to
                // a non-null icon info. For example, shape "Icon" with an unknown icon name ends
                // as Rectangle with a null ItemIcon.
                if (shape == AlfaMilestoneShape.Icon)
                {
                    shape = AlfaMilestoneShape.Rectangle;

                    if (IconNameColIndex >= 0)
                    {
                        iconName = aRow.GetString(IconNameColIndex, false);
                        if (!_iconInfos.TryGetValue(iconName, out aIconInfo))
                        {
                            aIconInfo = _cntx.ModelSource.GetIconInfoByIconName(iconName, AlfaIconType.Unknown);
                            _iconInfos.Add(iconName, aIconInfo);
                        }

                        if (aIconInfo != null)
                            shape = AlfaMilestoneShape.Icon;
                    }
                }

                if (ShapeMaxDimensionPixelsColIndex >= 0)
                    shapeMaxPixelSize = aRow.GetInt(ShapeMaxDimensionPixelsColIndex);

                if (LegendGroupColIndex >= 0)
                    legendGroup = aRow.GetString(LegendGroupColIndex);
                if (LegendCaptionColIndex >= 0)
                    legendCaption = aRow.GetString(LegendCaptionColIndex);

                // The reference comes from the configured reference column; without one, the row's
                // own reference is used.
                if (ReferenceColIndex >= 0)
                    artRef = aRow.GetReference(ReferenceColIndex);
                else
                    artRef = aRow.Reference;
                if (ViewColIndex >= 0)
                    view = aRow.GetString(ViewColIndex);

                string tooltip = TooltipColIndex >= 0 ? aRow.GetString(TooltipColIndex) : string.Empty;

                return new TechnologyAdoptionPhaseDiagramGraphics.DiagramPoint
                {
                    CurveID = curveID,
                    VerticalShellID = shellID,
                    Value = val,
                    Text = text,
                    BackgroundColor = backgroundColor,
                    BorderColor = borderColor,
                    TextColor = textColor,
                    TextBorderColor = textBorderColor,
                    Shape = shape,
                    ItemIcon = aIconInfo,
                    ShapeMaxDimensionPixels = shapeMaxPixelSize,
                    LegendGroup = legendGroup,
                    LegendCaption = legendCaption,
                    ToolTip = tooltip,
                    Reference = artRef,
                    View = view
                };
            }
        }

        /// <summary>
        /// Turns rows of a shell dataset into shells. Like DiagramPointFactory, it resolves column
        /// indexes once in the constructor, and -1 marks an unused column.
        /// </summary>
        private class ShellFactory
        {
            #region Fields
            private int ValueColIndex = -1;
            private int TextColIndex = -1;
            private int TextColorColIndex = -1;
            private int LineStyleColIndex = -1;
            private int LineWidthColIndex = -1;
            private int LineColorColIndex = -1;
            private int BackgroundColorColIndex = -1;
            private int LegendGroupColIndex = -1;
            private int LegendCaptionColIndex = -1;
            private int IDColIndex = -1;
            private bool bUseRowRefAsID = false;
            #endregion Fields

            #region Constructor
            internal ShellFactory(AlfaDataSet aDs, TechnologyAdoptionPhaseDiagramReportDef.ShellQueryDef aReportDef)
            {
                AlfaStrArray aDsColumns = aDs.Columns;

                if (aReportDef.ValueColName.HasContent())
                    ValueColIndex = aDsColumns.IndexOf(aReportDef.ValueColName);
                if (aReportDef.TextColName.HasContent())
                    TextColIndex = aDsColumns.IndexOf(aReportDef.TextColName);
                if (aReportDef.TextColorColName.HasContent())
                    TextColorColIndex = aDsColumns.IndexOf(aReportDef.TextColorColName);
                if (aReportDef.LineStyleColName.HasContent())
                    LineStyleColIndex = aDsColumns.IndexOf(aReportDef.LineStyleColName);
                if (aReportDef.LineWidthColName.HasContent())
                    LineWidthColIndex = aDsColumns.IndexOf(aReportDef.LineWidthColName);
                if (aReportDef.LineColorColName.HasContent())
                    LineColorColIndex = aDsColumns.IndexOf(aReportDef.LineColorColName);
                if (aReportDef.BackgroundColorColName.HasContent())
                    BackgroundColorColIndex = aDsColumns.IndexOf(aReportDef.BackgroundColorColName);
                if (aReportDef.LegendGroupColName.HasContent())
                    LegendGroupColIndex = aDsColumns.IndexOf(aReportDef.LegendGroupColName);
                if (aReportDef.LegendCaptionColName.HasContent())
                    LegendCaptionColIndex = aDsColumns.IndexOf(aReportDef.LegendCaptionColName);
                if (aReportDef.IDColName.HasContent())
                {
                    IDColIndex = aDsColumns.IndexOf(aReportDef.IDColName);
                    // When the ID column is named REFSTR in any letter case and the lookup gives a
                    // negative index, each shell takes its row's reference string as its ID.
                    bUseRowRefAsID = (IDColIndex < 0) && aReportDef.IDColName.Equals("REFSTR", StringComparison.InvariantCultureIgnoreCase);
                }
            }
            #endregion Constructor

            /// <summary>
            /// Returns <see cref="Shell"/> item.
            /// </summary>
            internal TechnologyAdoptionPhaseDiagramGraphics.Shell CreateItem(AlfaDataSetRow aRow)
            {
                // Defaults for columns that are not used: Value is double.MinValue, text is empty,
                // line width is 1, and the line and background colours are Empty.
                double val = ValueColIndex >= 0 ? aRow.GetValueAsDoubleSafe(ValueColIndex) : double.MinValue;
                string text = TextColIndex >= 0 ? aRow.GetString(TextColIndex) : string.Empty;
                Color txtColor = TextColorColIndex >= 0 ? aRow.GetColorValueSafe(TextColorColIndex) : TechnologyAdoptionPhaseDiagramGraphics.DefaultTextColor;
                // The line style is parsed case-insensitively as a DashStyle, so "dash" becomes
                // Dash; a missing column or text that does not parse gives Solid.
                DashStyle shellStyle = LineStyleColIndex >= 0 && Enum.TryParse(aRow.GetString(LineStyleColIndex, false), true, out DashStyle ds) ? ds : DashStyle.Solid;
                int lineWidth = LineWidthColIndex >= 0 ? aRow.GetInt(LineWidthColIndex) : 1;
                Color lineColor = LineColorColIndex >= 0 ? aRow.GetColorValueSafe(LineColorColIndex) : Color.Empty;
                Color bkgColor = BackgroundColorColIndex >= 0 ? aRow.GetColorValueSafe(BackgroundColorColIndex) : Color.Empty;
                string legendGroup = LegendGroupColIndex >= 0 ? aRow.GetString(LegendGroupColIndex) : string.Empty;
                string legentCaption = LegendCaptionColIndex >= 0 ? aRow.GetString(LegendCaptionColIndex) : string.Empty;

                // The ID is taken from the row reference when the REFSTR rule applies, otherwise
                // from the ID column, otherwise it is empty.
                string id = bUseRowRefAsID ? aRow.Reference.ToString() : IDColIndex >= 0 ? aRow.GetString(IDColIndex, false) : string.Empty;

                return new TechnologyAdoptionPhaseDiagramGraphics.Shell
                {
                    ID = id,
                    Value = val,
                    Text = text,
                    TextColor = txtColor,
                    LineStyle = shellStyle,
                    LineWidth = lineWidth,
                    LineColor = lineColor,
                    BackgroundColor = bkgColor,
                    LegendGroup = legendGroup,
                    LegendCaption = legentCaption
                };
            }
        }
        #endregion Helper classes
    }
}
