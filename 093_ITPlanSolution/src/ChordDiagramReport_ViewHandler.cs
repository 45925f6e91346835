/*
 * Builds and runs a chord-diagram report view: CreateView assembles the view, with a parameters
 * panel, an Update button and a business-graphics presentation control, and stores it on the
 * report. At display time OnGetData loads the diagram settings from the control's XML once, runs
 * the nodes query and the connections query, and turns each result row into a node or link through
 * two small column-mapping factories. Links are kept only when both ends match a node reference.
 * GetTranslatableStrings and ScanForQueries re-read the same XML to expose its captions and
 * queries to translation and query tooling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using ZendeLin;
using MibeNor;
using QuanoLix.Cryptography;

namespace ITPlanSolution
{
	using ChordDiagramNode = PrideRen.AlfaChordDiagramBusinessGraphics.ChordDiagramNode;
	using ChordDiagramLink = PrideRen.AlfaChordDiagramBusinessGraphics.ChordDiagramLink;

	/// <summary>
	/// View handler for the chord-diagram report; the settings read on the first data request are
	/// cached in _reportDef for the handler's lifetime.
	/// </summary>
	[AlfaClass("ViewHandler")]
	public class ChordDiagramReport_ViewHandler : CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner
	{
		/// <summary>
		/// Settings parsed from the graphic control's XmlDef; stays null until Init runs.
		/// </summary>
		private	ChordDiagramReportDef _reportDef;
		/// <summary>
		/// Once true, OnGetData reuses _reportDef, so later XML changes are not re-read by this
		/// instance.
		/// </summary>
		private bool _initialized = false;

		/// <summary>
		/// Finds the control that CreateView adds as "ChordDiagram", matched by Type and SubType
		/// rather than by name; returns null for a null view or when no such control exists.
		/// </summary>
		public static AlfaControlDef GetGraphicControlDef(AlfaViewDef aViewDef)
		{
			if (aViewDef == null)
				return null;

			return aViewDef.TraverseControlDefs().FirstOrDefault
			(
				c => c.Type == "Presentation" && c.SubType == "BusinessGraphics"
			);
		}

		/// <summary>
		/// Collects the number prefix and suffix plus strings found in both queries; returns an
		/// empty array when the view or its diagram XML is absent.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings(AlfaReport aReport)
		{
			AlfaStrArray strArray = new AlfaStrArray();
			if (aReport.ViewDef == null)
				return strArray;

			AlfaControlDef graphCtrlDef = ChordDiagramReport_ViewHandler.GetGraphicControlDef(aReport.ViewDef);
			if (graphCtrlDef == null || graphCtrlDef.XmlDef.IsEmptyOrNull())
				return strArray;

			// A fresh definition is parsed here, so the cached _reportDef of a running view is not
			// involved.
			ChordDiagramReportDef reportDef = new ChordDiagramReportDef();
			reportDef.ReadXml(graphCtrlDef.XmlDef);
			strArray.Add(reportDef.NumberPrefix);
			strArray.Add(reportDef.NumberSuffix);

			// Each query is scanned in its own try block, so a failing nodes query still lets the
			// connections query be scanned; errors are only written to the debug log.
			string query = reportDef.NodesQuery?.Query;

			if (query.HasContent())
			{
				try
				{
					AlfaTranslationScanner.ScanReportQuery(query, strArray, Cntx.ModelSource);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				}
			}

			query = reportDef.ConnectionsQuery?.Query;

			if (query.HasContent())
			{
				try
				{
					AlfaTranslationScanner.ScanReportQuery(query, strArray, Cntx.ModelSource);
				}
				catch (Exception e)
				{
					LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
				}
			}

			return strArray;
		}


		/// <summary>
		/// Registers both report queries with the query info object; it does nothing unless the
		/// owner is an AlfaReport whose view holds a diagram control with XML.
		/// </summary>
		public void ScanForQueries(QueryInfoObject aQueryInfoObj)
		{
			AlfaReport report = aQueryInfoObj.Owner as AlfaReport;
			if (report == null)
				return;

			AlfaControlDef graphCtrlDef = ChordDiagramReport_ViewHandler.GetGraphicControlDef(report.ViewDef);
			if (graphCtrlDef == null || graphCtrlDef.XmlDef.IsEmptyOrNull())
				return;
			
			ChordDiagramReportDef reportDef = new ChordDiagramReportDef();
			reportDef.ReadXml(graphCtrlDef.XmlDef);

			// Both AddQuery calls share one try block, so an exception from the first skips the
			// second.
			try
			{
				aQueryInfoObj.AddQuery(reportDef.NodesQuery, SolTr.Translate("Node Query"));
				aQueryInfoObj.AddQuery(reportDef.ConnectionsQuery, SolTr.Translate("Connections Query"));
			}
			catch (Exception e)
			{
				LogHelper.WriteDebug(LogSubjects.General, e.Message, e);
			}
		}

		/// <summary>
		/// Creates the whole view definition from scratch and replaces any existing ViewDef and
		/// serialized View on the report.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport)
		{
			// Set View
			AlfaViewDef view = new AlfaViewDef
			{
				CanCreateBookmark = true,
				OwnerTag = aReport,
				Name = "Report_View",
				Caption = Tr.TranslateMM(aReport.Caption),
				SaveContext = true,
				Type = AlfaViewDef.Types.GraphicView,
				DesignType = AlfaViewDef.DesignTypes.ReportView,
				Accessibility = AlfaAccessibility.Public,
				ObjectViewMode = ObjectViewMode.Workspace,
				AssemblyName = typeof(ChordDiagramReport_ViewHandler).Assembly.GetName().Name,
				AssemblyClass = typeof(ChordDiagramReport_ViewHandler).FullName
			};
			view.Methods.Add(new AlfaMethod("OnEnterView", "OnEnterView"));

			// Parameters panel
			AlfaControlDef parametersPanel = new AlfaControlDef()
			{
				Name = "ParametersPanel",
				Collapsable = true,
				Type = "Panel",
				Dock = "Top",
				Height = 87,
				TabIndex = 0
			};
			view.Controls.Add(parametersPanel);
			// Submit button
			AlfaControlDef submit = new AlfaControlDef
			{
				Name = "SubmitButton",
				Type = "Button",
				DefaultButton = true,
				Height = 20,
				Width = 100,
				Caption = "Update",
				Submit = true,
				Left = 300,
				Top = 20,
				TabIndex = 0
			};
			// The AlfaMethod pairs bind a control event name to a handler method name, for example
			// the graph control's OnGetData event to "OnGetPresentationData".
			submit.Methods.Add(new AlfaMethod("OnClickSubmit", "OnButtonClick"));
			parametersPanel.Controls.Add(submit);

			// Chord Diagram
			string presName = "PO1";
			// Source must equal the presentation def name (presName) so the control finds presDef;
			// RefreshOnSubmit makes the Update button reload the diagram.
			AlfaControlDef graphCtrlDef = new AlfaControlDef
			{
				Name = "ChordDiagram",
				Type = "Presentation",
				SubType = "BusinessGraphics",
				Dock = "Fill",
				RefreshOnSubmit = true,
				Source = presName,
				TabIndex = 1
			};
			graphCtrlDef.Methods.Add(new AlfaMethod("OnGetData", "OnGetPresentationData"));
			graphCtrlDef.Methods.Add(new AlfaMethod("OnExecuteAction", "OnExecuteAction"));
			view.Controls.Add(graphCtrlDef);
			
			AlfaPresentationDef presDef = new AlfaPresentationDef
			{
				Name = presName,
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
			view.PresentationObjects.Add(presDef);

			AlfaPresentationItemDef item = new AlfaPresentationItemDef("Artifact")
			{
				CanDelete = false,
				CanDetach = false,
				CanEdit = false,
				CanShow = false,
				CanNavigate = true
			};
			presDef.Items.Add(item);
			// A publication control is inserted only when the report already has publication
			// definitions.
			if (aReport.PublicationDefs.Count > 0)
			{
				aReport.InsertPublicationControl(view, graphCtrlDef);
			}

			// Set view to report
			aReport.ViewDef = view;
			// The view is serialized after all controls are added, so View matches ViewDef.
			aReport.View = view.WriteXml();
		}

		/// <summary>
		/// Starts from a default ChordDiagramReportDef and overlays the control's XML when there is
		/// any, so a control without XML still yields a usable default definition.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		void Init(AlfaPresentationBusinessGraphics anObject)
		{
			_reportDef = new ChordDiagramReportDef();

			var xmlDef = anObject?.Control?.XmlDef;

			if (xmlDef.HasContent())
			{
				_reportDef.ReadXml(xmlDef);
			}
			_initialized = true;
		}

		/// <summary>
		/// Returns at once while bExecute is false; otherwise rebuilds the diagram and records any
		/// exception in the object's ErrorState instead of throwing.
		/// </summary>
		public void OnGetData(AlfaPresentationBusinessGraphics anObject)
		{
			try
			{
				if (!bExecute)
					return;

				// Cleared first so a failure or an empty nodes result leaves no stale diagram from
				// an earlier run.
				anObject.GraphicObject = null;

				AlfaReference artefactRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference masterRef = anObject.MasterReference;
				// A non-empty master reference overrides the view's base artifact selector, so a
				// diagram driven by a master control follows that master's selection.
				if (!masterRef.IsEmpty)
					artefactRef = masterRef;

				if(!_initialized)
					Init(anObject);

				CreateChordDiagram(anObject, artefactRef, anObject.ContextReference);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Applies the settings, builds nodes from the nodes query, then builds links from the
		/// connections query and filters them against the node references.
		/// </summary>
		void CreateChordDiagram(AlfaPresentationBusinessGraphics anObject, AlfaReference anArtefactRef, AlfaReference aContextRef)
		{
			AlfaChordDiagramBusinessGraphics graphicObject = new AlfaChordDiagramBusinessGraphics
			{
				NodeLabelPosition = _reportDef.NodeLabelPosition,
				NumberPrefix = _reportDef.NumberPrefix,
				NumberSuffix = _reportDef.NumberSuffix,
				Decimals = _reportDef.Decimals,
				NodeSpacing = _reportDef.NodeSpacing,
				NodeThickness = _reportDef.NodeThickness,
				ChordRadiusPerCent = _reportDef.ChordRadiusPerCent,
				ShowTooltip = _reportDef.ShowToolTips,
				Header = _reportDef.Title,
				SpaceNodeToLinkPixels = _reportDef.SpaceNodeToLinkPixels

			};
			// Width and Height count only when positive, while angles accept zero and above;
			// otherwise the graphic object's own defaults stay. Example: TotalAngle 0 is applied,
			// Width 0 is not.
			if (_reportDef.Width > 0)
				graphicObject.Width = _reportDef.Width;

			if (_reportDef.Height > 0)
				graphicObject.Height = _reportDef.Height;

			// Colors are copied only when set, so Color.Empty keeps the graphic object's default
			// color.
			if (_reportDef.StartingAngle >= 0)
				graphicObject.StartingAngle = _reportDef.StartingAngle;

			if (_reportDef.TotalAngle >= 0)
				graphicObject.TotalAngle = _reportDef.TotalAngle;

			if (_reportDef.ForegroundColor != System.Drawing.Color.Empty)
				graphicObject.ForegroundColor = _reportDef.ForegroundColor;

			if (_reportDef.BackgroundColor != System.Drawing.Color.Empty)
				graphicObject.BackgroundColor = _reportDef.BackgroundColor;

			HashSet<AlfaReference> nodeRefsHash = new HashSet<AlfaReference>();

			AlfaDataSet ds = GetDataSet(anObject, _reportDef.NodesQuery, anArtefactRef, aContextRef);

			// With no node rows the method returns before assigning GraphicObject, so the view
			// shows nothing even if connections exist.
			if (AlfaDataSet.IsNullOrEmpty(ds))
				return;

			ChordDiagramNodeFactory nf = new ChordDiagramNodeFactory(ds, _reportDef);

			List<ChordDiagramNode> nodes = new List<ChordDiagramNode>();
			foreach (var chordDiagramNode in ds.Rows.Enumerate().Select(r => nf.CreateItem(r)))
			{
				nodes.Add(chordDiagramNode);

				// Nodes with a null or empty reference are still drawn, but they are left out of
				// nodeRefsHash, so no link can attach to them; duplicate references appear as
				// separate nodes yet once in the set.
				if (!AlfaReference.IsNullOrEmpty(chordDiagramNode.Reference))
					nodeRefsHash.Add(chordDiagramNode.Reference);
			}

			graphicObject.Nodes = nodes;

			ds = GetDataSet(anObject, _reportDef.ConnectionsQuery, anArtefactRef, aContextRef);

			// An empty connections result leaves Links unset, giving a diagram of nodes only.
			if (!AlfaDataSet.IsNullOrEmpty(ds))
			{
				ChordDiagramLinkFactory lf = new ChordDiagramLinkFactory(ds, _reportDef);

				// A link survives only when both ends are known node references. Example: nodes A
				// and B with rows A→B and A→C keep only A→B.
				List<ChordDiagramLink> links = ds.Rows.Enumerate().Select(r => lf.CreateItem(r))
												.Where
												(
													itm => nodeRefsHash.Contains(itm.FromNode) && nodeRefsHash.Contains(itm.ToNode)
												).ToList();

				graphicObject.Links = links;
			}
			anObject.GraphicObject = graphicObject;
		}

		/// <summary>
		/// Resolves configured column names to indexes once per dataset so CreateItem can read each
		/// row by index.
		/// </summary>
		class ChordDiagramNodeFactory
		{
			/// <summary>
			/// -1 means no column name was configured; CreateItem then skips that value.
			/// </summary>
			int NodeCaptionColIndex = -1, NodeColorColIndex=-1, NodeObjectReferenceColIndex=-1, ViewColIndex=-1, TooltipColIndex=-1;

			internal ChordDiagramNodeFactory(AlfaDataSet aDs, ChordDiagramReportDef aReportDef)
			{
				var cols = aDs.Columns;
				if (aReportDef.NodeCaptionColName.HasContent())
				{
					NodeCaptionColIndex = cols.IndexOf(aReportDef.NodeCaptionColName);
				}
				if (aReportDef.NodeColorColName.HasContent())
				{
					NodeColorColIndex = cols.IndexOf(aReportDef.NodeColorColName);
				}
				if (aReportDef.NodeObjectReferenceColName.HasContent())
				{
					NodeObjectReferenceColIndex = cols.IndexOf(aReportDef.NodeObjectReferenceColName);
				}
				if (aReportDef.NodeViewColName.HasContent())
				{
					ViewColIndex = cols.IndexOf(aReportDef.NodeViewColName);
				}
				if (aReportDef.TooltipColName.HasContent())
				{
					TooltipColIndex = cols.IndexOf(aReportDef.TooltipColName);
				}
			}

			internal PrideRen.AlfaChordDiagramBusinessGraphics.ChordDiagramNode CreateItem(AlfaDataSetRow aRow)
			{
				string nodeText = string.Empty, viewDef = string.Empty, toolTip = string.Empty;
				System.Drawing.Color color = System.Drawing.Color.Empty;
				AlfaReference reference;

				if (NodeCaptionColIndex >= 0)
				{
					nodeText = aRow.GetString(NodeCaptionColIndex);
				}
				if (NodeColorColIndex >= 0)
				{
					color = aRow.GetColorValueSafe(NodeColorColIndex);
				}
				// Without a configured reference column the row's own reference identifies the
				// node, and links must then point to that reference.
				reference = NodeObjectReferenceColIndex >= 0 ? aRow.GetReference(NodeObjectReferenceColIndex) : aRow.Reference;
				if (ViewColIndex >= 0)
				{
					viewDef = aRow.GetString(ViewColIndex);
				}
				if (TooltipColIndex >= 0)
				{
					toolTip = aRow.GetString(TooltipColIndex);
				}
				return new PrideRen.AlfaChordDiagramBusinessGraphics.ChordDiagramNode()
				{
					Text = nodeText,
					Color = color,
					Reference = reference,
					View = viewDef,
					ToolTip = toolTip
				};
			}
		}

		/// <summary>
		/// Same pattern as the node factory for connection rows; it shares TooltipColName with the
		/// node factory, so one tooltip column name serves both queries.
		/// </summary>
		class ChordDiagramLinkFactory
		{
			int LinkFromNodeColIndex = -1, LinkToNodeColIndex = -1, LinkValueColIndex = -1, TooltipColIndex = -1;
			int LinkObjectReferenceColIndex = -1, LinkViewColIndex = -1;

			internal ChordDiagramLinkFactory(AlfaDataSet aDs, ChordDiagramReportDef aReportDef)
			{
				var cols = aDs.Columns;
				if (aReportDef.LinkFromNodeColName.HasContent())
				{
					LinkFromNodeColIndex = cols.IndexOf(aReportDef.LinkFromNodeColName);
				}
				if (aReportDef.LinkToNodeColName.HasContent())
				{
					LinkToNodeColIndex = cols.IndexOf(aReportDef.LinkToNodeColName);
				}
				if (aReportDef.LinkValueColName.HasContent())
				{
					LinkValueColIndex = cols.IndexOf(aReportDef.LinkValueColName);
				}
				if (aReportDef.TooltipColName.HasContent())
				{
					TooltipColIndex = cols.IndexOf(aReportDef.TooltipColName);
				}
				if (aReportDef.LinkRefColName.HasContent())
				{
					LinkObjectReferenceColIndex = cols.IndexOf(aReportDef.LinkRefColName);
				}
				if (aReportDef.LinkViewColName.HasContent())
				{
					LinkViewColIndex = cols.IndexOf(aReportDef.LinkViewColName);
				}
			}

			internal PrideRen.AlfaChordDiagramBusinessGraphics.ChordDiagramLink CreateItem(AlfaDataSetRow aRow)
			{
				string toolTip, viewDef;
				AlfaReference nodeFrom, nodeTo, objRef;
				double value;

				nodeFrom = LinkFromNodeColIndex >= 0 ? aRow.GetReference(LinkFromNodeColIndex) : AlfaReference.Empty;
				nodeTo = LinkToNodeColIndex >= 0 ? aRow.GetReference(LinkToNodeColIndex) : AlfaReference.Empty;
				// A missing value column yields double.MinValue rather than zero, as a marker
				// value.
				value = LinkValueColIndex >= 0 ? aRow.GetValueAsDoubleSafe(LinkValueColIndex) : double.MinValue;
				toolTip = TooltipColIndex >= 0 ? aRow.GetString(TooltipColIndex) : string.Empty;
				// As for nodes, the row's own reference is the fallback when no link reference
				// column is set.
				objRef = LinkObjectReferenceColIndex >= 0 ? aRow.GetReference(LinkObjectReferenceColIndex) : aRow.Reference;
				viewDef = LinkViewColIndex >= 0 ? aRow.GetString(LinkViewColIndex) : string.Empty;

				return new PrideRen.AlfaChordDiagramBusinessGraphics.ChordDiagramLink()
				{
					FromNode = nodeFrom,
					ToNode = nodeTo,
					Value = value,
					ToolTip = toolTip,
					Reference = objRef,
					View = viewDef
				};
			}
		}
	}
}
