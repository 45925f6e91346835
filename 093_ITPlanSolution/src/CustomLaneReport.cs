/*
 * Serves a lane diagram report: the static members work on a report's view definition, and the
 * instance members draw the diagram for one view. CreateView loads a view layout from an embedded
 * resource and stores it on the report. The static scanners find the first Presentation/Diagram
 * control and parse its XML as a LaneReportDef to collect translatable strings, shape templates
 * and queries. At run time, OnGetReportData loads the definition once, builds a LaneReport from
 * it, lays it out and renders it into a new diagram. OnExecuteAction stores the selection and zoom
 * that the next data request uses to show connected items.
 */
using System;
using System.Data;
using System.Xml;
using System.Drawing;
using System.IO;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System.Collections.Generic;
using System.Linq;
using PrideRen.Utilities;
using MibeNor;
using Newtonsoft.Json.Linq;


namespace ITPlanSolution
{
	[AlfaClass("ViewHandler")]
	public class CustomLaneReport: CustomReport_ViewHandler, ITranslatableReportTemplate, IQueryOwner, IMetamodelObjectsConsumer
	{
		#region Static

		/// <summary>
		/// An empty resource string returns at once, leaving the report's ViewDef and View
		/// unchanged. Each AlfaView element met while reading is read into the same view object
		/// before the fixed settings below overwrite its flags.
		/// </summary>
		public static void CreateView(AlfaModelSource ms, AlfaReport aReport) {
		    AlfaViewDef view = new AlfaViewDef();
		    var viewXml = SolutionCommonUtil.ReadResourceAsString("ITPlan.CustomReportHandlers.Resources.CustomLaneReport_View.xml");

			if (viewXml == "")
			{           
				return;
			}
			
			XmlTextReader	reader = null;	
			StringReader    sreader = null;

			try
			{
				sreader = new StringReader(viewXml);
				reader = new XmlTextReader(sreader);

				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element && "AlfaView" == reader.Name)
					{
						view.ReadXml(reader);
					}
				}

			}
			finally
			{
				if (sreader != null)
					sreader.Close();
				if (reader != null)
					reader.Close();
			}

			view.CanCreateBookmark = true; //разрешено создавать закладки
			view.OwnerTag = aReport;
			view.Name = "Report_View";
			view.Caption = Tr.TranslateMM( aReport.Caption );
			view.SaveContext = true;
			view.Type = AlfaViewDef.Types.GraphicView;
			view.DesignType = AlfaViewDef.DesignTypes.Undefined;
			view.Accessibility = AlfaAccessibility.Public;
				       
			// The report keeps both the view object and its serialized XML text.
			aReport.ViewDef = view;
			aReport.View = view.WriteXml();

		} 


		/// <summary>
		/// Returns the first matching control in TraverseControlDefs order. Returns null when the
		/// view definition is null or no control has Type "Presentation" and SubType "Diagram".
		/// </summary>
		private static AlfaControlDef GetGraphicControlDef( AlfaViewDef aViewDef ) {
	
			if ( aViewDef==null) return null;

			AlfaControlDef graphControlDef = aViewDef.TraverseControlDefs().FirstOrDefault(c => c.Type == "Presentation" && c.SubType == "Diagram");


			return graphControlDef;
		}


		/// <summary>
		/// Collects lane, node and link captions, colour rule names and the strings found in every
		/// query. Blank captions are skipped, and an absent diagram control gives an empty array.
		/// </summary>
		public AlfaStrArray GetTranslatableStrings( AlfaReport aReport )
		{
			var res = new AlfaStrArray();
			
			// View def

			AlfaControlDef graphControlDef = GetGraphicControlDef( aReport.ViewDef );
			// Graph control def
			if ( graphControlDef==null) return res;


			LaneReportDef lReportDef;
			lReportDef = new LaneReportDef();
			lReportDef.ReadXml(graphControlDef.XmlDef);

			for ( int j = 0; j < lReportDef.Lanes.Count; ++j ) {
				LaneDef lane = (LaneDef)lReportDef.Lanes[ j ];

				if (!string.IsNullOrWhiteSpace(lane.Caption))
					res.Adjoin(lane.Caption);
				if (!string.IsNullOrWhiteSpace(lane.Node.Caption))
					res.Adjoin(lane.Node.Caption);
				if (!string.IsNullOrWhiteSpace(lane.Link.Caption))
					res.Adjoin(lane.Link.Caption);

				// This runs inside the lane loop, so the colour rule names are added once for each
				// lane and never when there are no lanes.
				var namesToStore = lReportDef.ColorRules.Cast<INameable>().Select(no => no.Name)
					.Where(n => !n.IsEmptyOrNull());

				foreach (string name in namesToStore)
					res.Add(name);

				// A failing query is logged and ends the scan of this lane's remaining queries;
				// the loop then goes on to the next lane.
				try {
					for (int i = 0; i < lane.Node.Queries.Count; ++i)
					{
						var qr = (AlfaSearchEntry)lane.Node.Queries[i];
						AlfaTranslationScanner.ScanReportQuery((qr.Query).Trim(), res, Cntx.ModelSource);
					}
					for (int i = 0; i < lane.Link.Queries.Count; ++i)
					{
						var qr = (AlfaSearchEntry)lane.Link.Queries[i];
						AlfaTranslationScanner.ScanReportQuery((qr.Query).Trim(), res, Cntx.ModelSource);
					}
				}
				catch ( Exception e )
				{
					LogHelper.WriteDebug(LogSubjects.Report, e.Message, e, false, "GetTranslatableStrings");
				}
		
			}

			// Failures in the colour and indicator rule scans are logged and skip only the failing
			// rule.
			for ( int i = 0; i < lReportDef.ColorRules.Count; ++i ) {
				try {
					ReportColorRule clRule = (ReportColorRule)lReportDef.ColorRules[i];

					AlfaTranslationScanner.ScanReportQuery(clRule.Query, res, Cntx.ModelSource);
				}
				catch ( Exception e )
				{
					LogHelper.WriteDebug(LogSubjects.Report, e.Message, e, false, "GetTranslatableStrings");
				}
			}

			for ( int i = 0; i < lReportDef.IndicatorRules.Count; ++i ) {
				try {
					ReportIndicatorRule itRule = (ReportIndicatorRule)lReportDef.IndicatorRules[i];

					AlfaTranslationScanner.ScanReportQuery(itRule.Query, res, Cntx.ModelSource);
				}
				catch ( Exception e )
				{
					LogHelper.WriteDebug(LogSubjects.Report, e.Message, e, false, "GetTranslatableStrings");
				}
			}

			return res;
		}

		/// <summary>
		/// Returns null when the view definition is null, when there is no diagram control, or when
		/// its XmlDef has no content. Otherwise it parses the XML with "LaneReportDef" as the root
		/// element name.
		/// </summary>
		public static LaneReportDef ReadReportDef( AlfaViewDef aViewDef ) {
	
			if (aViewDef==null) return null;

			AlfaControlDef graphControlDef = GetGraphicControlDef( aViewDef );
			LaneReportDef lReportDef = new LaneReportDef();

			if (graphControlDef!=null && graphControlDef.XmlDef.HasContent())
			{
				XmlSerializableUtils.ReadXml(lReportDef, "LaneReportDef", graphControlDef.XmlDef);
					
				return lReportDef;
			}

			return null;
		}

		/// <summary>
		/// This is an iterator, so nothing is read until the caller enumerates it. It yields only
		/// when the consumer is an AlfaReport and the filter is null or "Diagram". For each lane it
		/// yields the node template and then the link template, skipping empty ones and keeping
		/// duplicates.
		/// </summary>
		public IEnumerable<MetamodelObjectIdentifier> EnumerateUsedObjects( object aConsumer, string anObjectsType = null)
		{
			AlfaReport aReport = aConsumer as AlfaReport;

			if ( aReport != null )
			{
				if ( anObjectsType == null || anObjectsType == "Diagram" )
				{
					LaneReportDef lReportDef = CustomLaneReport.ReadReportDef( aReport.ViewDef );

					if ( lReportDef != null )
						foreach ( LaneDef aDef in lReportDef.Lanes ) {
							if ( aDef.Node.ShapeTemplate.HasContent() ) {
								yield return new MetamodelObjectIdentifier( "Diagram", aDef.Node.ShapeTemplate);
							}
							if ( aDef.Link.ShapeTemplate.HasContent() ) {
								yield return new MetamodelObjectIdentifier( "Diagram", aDef.Link.ShapeTemplate);
							}
						}
				}
			}

			yield break;
		}

		/// <summary>
		/// Returns false for every name.
		/// </summary>
		public bool RenameUsedObject(object aConsumer, MetamodelObjectIdentifier anId, string aNewName)
		{
			return false;
		}

		/// <summary>
		/// Each query is registered with a translated label naming its source. OfType skips entries
		/// that do not implement IReportQuery. Because one try covers every loop, an exception ends
		/// collection of all the queries after it.
		/// </summary>
		public void ScanForQueries( QueryInfoObject aQueryInfoObj ) {
			AlfaReport aReport = aQueryInfoObj.Owner as AlfaReport;
			if ( aReport == null ) return;
			
			AlfaControlDef graphControlDef = GetGraphicControlDef( aReport.ViewDef );
			
			// Graph control def
			if (graphControlDef==null || graphControlDef.XmlDef.IsEmptyOrNull()) return;

			LaneReportDef lReportDef;
			lReportDef = new LaneReportDef();
			lReportDef.ReadXml( graphControlDef.XmlDef );

			try {
				foreach (var lane in lReportDef.Lanes.OfType<LaneDef>())
				{
					foreach (var rq in lane.Node.Queries.OfType<IReportQuery>())
						 aQueryInfoObj.AddQuery(rq, SolTr.Translate("Lane Node Query"));
					foreach (var rq in lane.Link.Queries.OfType<IReportQuery>())
						aQueryInfoObj.AddQuery(rq, SolTr.Translate("Lane Link Query"));
				}

				foreach (var rq in lReportDef.ColorRules.OfType<IReportQuery>())
					aQueryInfoObj.AddQuery(rq, SolTr.Translate("Color Rule Query"));
				foreach (var rq in lReportDef.IndicatorRules.OfType<IReportQuery>())
					aQueryInfoObj.AddQuery(rq, SolTr.Translate("Indicator Rule Query"));
			}
			catch ( Exception e )
			{
				LogHelper.WriteDebug(LogSubjects.Report, e.Message, e, false, "ScanForQueries");
			}
		}

		#endregion

		/// <summary>
		/// Set by Init, so the lane definition is read from the control only once for each handler
		/// instance.
		/// </summary>
		private bool initialized = false;

		LaneReportDef reportDef = new LaneReportDef();
		AlfaReference selectedObject = AlfaReference.Empty;
		/// <summary>
		/// selectedArea and selectedZoom are written by the ShowConnectedItems action and read when
		/// the diagram is next built.
		/// </summary>
		IAlfaItemActiveArea selectedArea;
		int selectedZoom = 100;

		/// <summary>
		/// Replaces reportDef with a fresh definition and fills it from the control XML only when a
		/// control exists; otherwise the definition stays empty.
		/// </summary>
		private void Init(AlfaPresentationObject anObject, AlfaReference aBaseRef)
		{
			this.reportDef = new LaneReportDef();

			// Загружаем диаграмму
			if( anObject!=null && anObject.Control!=null)
				this.reportDef.ReadXml(anObject.Control.XmlDef);

			initialized = true;

			var view = anObject.View;
			if (view != null)
				view.PersistWhenAmbianceRefreshed = true;
		}
		
		/// <summary>
		/// Picks the base reference and loads the definition if needed, then builds, lays out and
		/// renders the report into a new diagram. Errors are reported through ErrorState and not
		/// thrown.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public void OnGetReportData(AlfaPresentationDiagram anObject)
		{
			try {
				if (!bExecute) return;

			    DiagramViewManager.CreateSaveSilverlightButton(anObject);
				
				AlfaReference baseRef = anObject.View.GetCntxRefValue(AlfaReport.BASEARTIFACTSELECTOR);
				AlfaReference masterReference = anObject.MasterReference;
				// A non-empty master reference wins over the context selector value.
				if (!masterReference.IsEmpty) baseRef = masterReference;

				if(!initialized ) Init(anObject, baseRef);

				AlfaReport myc = (AlfaReport)anObject.View.ViewDef.OwnerTag;

				// A report bound to a class shows no diagram until there is a base reference.
				if (myc!=null && !string.IsNullOrEmpty(myc.ApplyToClass))
				{
					if (baseRef.IsEmpty)
					{
						anObject.Diagram = null;
						return;
					}
				}

				if ( !baseRef.Equals(artifactRef) ) { // Если контроллер открыт на другой базе - очищаем выделение на фигуры
					anObject.SetSelection( new AlfaRefArray());
					selectedArea = null;
					// Storing the new base means the selection is cleared only on the first
					// request after the base changes.
					artifactRef = baseRef;
				}
				
				LaneReport rep = new LaneReport(this.Cntx, this.reportDef, myc);
				rep.CreateReport(anObject, baseRef, anObject.ContextReference);
				rep.LayoutReport();
				AlfaDiagram diag = anObject.CreateDiagram();
				diag.State.DesignRenderType = AlfaDiagramDesignRenderType.Standard;
				diag.State.SetInitialState();

				diag.State.UsePenWidthForTexts = false;
				diag.BaseReference = baseRef; 
				rep.RenderToDiagram(diag);

				// The diagram and the zoom saved by the action are assigned first, so the virtual
				// size passed to EnableConnectedItems is taken with the new diagram in place.
				if (selectedArea != null && !selectedArea.Reference.IsEmpty && selectedArea != null)
				{
					anObject.Diagram = diag;
					anObject.Converter.ZoomScaling = selectedZoom;
					Size size = anObject.Converter.GetVirtualSize();
					rep.EnableConnectedItems(diag, selectedArea, size);
				}

                if (diag != null)
                {
					diag.Dirty = true;
					diag.SuppressRescan = true;
                    diag.Rescan();
                }
				anObject.Diagram = diag;

				
				// The legend is added only when the definition asks for it.
				if (this.reportDef.ShowLegend) {
					// Отображаем легенду
					rep.CreateLegend(anObject);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		/// <summary>
		/// Actions with any other name do nothing.
		/// </summary>
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
		{
			try {
				switch (anInfo.Name)
				{
					case "ShowConnectedItems": //FOUND_ACTION
						{
							// An empty selection leaves the selected object empty.
							AlfaRefArray aCurSel = anObject.GetSelection();
							// An empty selection stores AlfaReference.Empty.
							selectedObject = aCurSel.Count > 0 ? aCurSel[0] : AlfaReference.Empty;
							selectedArea = anObject.SelectedArea;
							selectedZoom = anObject.Converter.ZoomScaling;
							// When the view has no active area, a new area is built from the first
							// selected node. With nothing selected, selectedArea stays null and
							// connected items are not shown.
							if (selectedArea == null)
							{
								AlfaRefArray aSelNodes = anObject.GetSelection();
								if (aSelNodes.Count > 0)
								{
									selectedArea = new AlfaItemActiveArea();
									selectedArea.Reference = aSelNodes[0];
								}
							}
							// Marks the current content item for rescanning, so the stored
							// selection is applied when the diagram is rebuilt.
							anInfo.AreaToRescan = AlfaActionInfo.AreaToRescanType.CurrentContentItem;
						}
						break;
					case "GenerateSLXML": //FOUND_ACTION
						{
							ITPlanSolution.DiagramViewManager.SaveSilverlightXML(anObject);
						}
						break;
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
