/*
 * Builds a swimlane report in which each lane is a column of nodes taken from query rows, and
 * neighbouring lanes are joined by links taken from other queries. CreateReport builds the lanes,
 * nodes and links and applies the color and indicator rules. LayoutReport measures the shared
 * caption, subcaption and content heights and places the node rectangles. RenderToDiagram turns
 * everything into diagram objects and installs a presenter that splits lanes across printed pages.
 * The calls must come in that order, because each step reads the lanes list, heights and
 * rectangles left by the one before. EnableConnectedItems later dims the diagram except for the
 * chain reached from a selected area.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	/// <summary>
	/// The lanes list and the three band heights are shared state between the build, layout, render
	/// and page-split steps, so every lane is drawn with the same caption, subcaption and content
	/// heights.
	/// </summary>
	public class LaneReport : DiagramItemBaseReport, IReportContext
	{
		private LaneReportDef reportDef;
		/// <summary>
		/// Passed to every CustomReportExecutor created in GetDataSet.
		/// </summary>
		private AlfaReport report;

		/// <summary>
		/// Both references stay Empty until CreateReport or the setters assign them, and GetDataSet
		/// forwards them into every lane query.
		/// </summary>
		private AlfaReference baseRef = AlfaReference.Empty;
		private AlfaReference contextRef = AlfaReference.Empty;
		private AlfaPresentationObject pObject;
		private ReportIndicatorRuleManager irm;		// - проблем проблем соответствующих условиям подсвечиваемых объектов.
		private ReportColorRuleManager crm;			// - объекты окрашиваемые в соответствии с заданными правилами подсветки.

		/// <summary>
		/// Lanes are kept in definition order, and index adjacency decides which lanes are linked
		/// and which lanes are neighbours on a printed page.
		/// </summary>
		private ArrayList lanes = new ArrayList();

		/// <summary>
		/// Each height is the maximum over all lanes, so a band that no lane fills stays 0 and is
		/// not drawn.
		/// </summary>
		private int captionHeight;
		private int subCaptionHeight;
		private int contentHeight;			//высота области карточек

		// - пользовательское изображение карточек.
		private string userItemSource = "ReportItems:ObjectIconItem";

		/* 
		 * INTERFACE
		 */

		public LaneReport(IAlfaContext aCntx, LaneReportDef aDef, AlfaReport aReport) : base(aCntx)
		{
			reportDef = aDef;
			report = aReport;

			// The indicator manager is initialized here, but its rules are only loaded in
			// CreateReport, and only when items exist.
			irm = new ReportIndicatorRuleManager(aCntx, this, false);
			irm.Init();

			crm = new ReportColorRuleManager(aCntx, this);

			// The option may replace the default item shape; a node's own ShapeTemplate still
			// takes precedence in RenderItemToDiagram.
			userItemSource = SolutionOptionsManager.GetUserItemSource(aCntx, "ReportItems:ObjectIconItem");
		}

		public AlfaReference BaseReference 
		{ 
			get{return baseRef;} 
			set{baseRef = value;} 
		}

		public AlfaReference ContextReference 
		{ 
			get{return contextRef;} 
			set{contextRef = value;} 
		}

		public AlfaPresentationObject PresentationObject
		{ 
			get{return pObject;} 
			set{ pObject = value;}
		}


		public void CreateReport(AlfaPresentationObject anObject, AlfaReference aBaseRef, AlfaReference aContextRef)
		{
			// These fields must be set before any lane is built, because GetDataSet reads them for
			// every query.
			pObject = anObject;
			baseRef = aBaseRef;
			contextRef = aContextRef;

			// With no lane definitions the lanes list stays empty and no rules are applied, so
			// later layout and render produce only the margins.
			if (reportDef.Lanes.Count == 0)
				return ;

			//Создание дорожек
			for (int i=0; i<reportDef.Lanes.Count; i++)
			{
				LaneDef laneDef = (LaneDef)reportDef.Lanes[i];
				Lane lane = new Lane(laneDef);

				lanes.Add(lane);

				// Nodes for every lane are created before any link pass, because CreateLaneLinks
				// looks nodes up in the NodeHash of both neighbouring lanes.
				CreateLaneNodes(lane);
			}

			// Each adjacent pair is linked once; for three lanes the pairs are (0,1) and (1,2), so
			// the link definition of the last lane is never queried.
			for (int i = 0; i < lanes.Count; i++)
			{
				if (i == lanes.Count - 1)
					break;

				Lane laneFrom = (Lane)lanes[i];
				Lane laneTo = (Lane)lanes[i + 1];

				CreateLaneLinks(laneFrom, laneTo);
			}

			// Rules see nodes and links together, lane by lane with nodes before links; with no
			// items at all, rule setup is skipped.
			ArrayList items = GetAllItems();

			// - подготовка правил
			if (items.Count > 0)
			{
				crm.InitRules(reportDef.ColorRules);
				crm.ApplyRules(items);

				irm.ShowMultipleIndicators = true;
				irm.InitRules(reportDef.IndicatorRules);
				irm.ApplyRules(items);
			}
		}


		public void LayoutReport()
		{
			// The measure graphics are acquired here and released in finally, even if text
			// measuring throws.
			DiagramReportMeasureInfo info = new DiagramReportMeasureInfo();

			info.InitState(cntx.ModelSource.GuiScheme);
			info.InitMeasureGraphics();

			try
			{
				// Caption and subcaption heights must be known before LayoutLaneNodes, which
				// starts the first node below both bands.
				SetCaptionHeight(info);
				SetSubCaptionHeight(info);

				SetContentHeight(info);
				LayoutLaneNodes(info);
			}
			finally
			{
				info.ReleaseMeasureGraphics();
			}
		}


		public void CreateLegend(AlfaPresentationObject anObject)
		{
			AlfaPOLegend legend = anObject.CreateLegend();
			ArrayList rules;

			rules = reportDef.ColorRules;
			ReportColorRule.AddToLegend(legend, rules);

			rules = reportDef.IndicatorRules;
			ReportIndicatorRule.AddToLegend(legend, rules);
		}


		/* 
		 * LOGIC
		 */

		private void SetCaptionHeight(DiagramReportMeasureInfo anInfo)
		{
			captionHeight = 0;

			// The caption band is switched off by leaving captionHeight at 0, which also makes
			// RenderToDiagram skip the caption rectangles.
			if (!reportDef.ShowCaption)
				return ;

			TextAttributes captionAttr = reportDef.GetCaptionAttr();

			for (int i=0; i<lanes.Count; i++)
			{
				Lane lane1 = (Lane)lanes[i];

				if (lane1.Caption != "")
				{
					// The caption spans both the node column and the link column, so it is wrapped
					// against their combined width.
					int width = lane1.Def.Node.Width;

					if (lane1.Def.HasLinkLane)
						width += lane1.Def.Link.Width;

					// The text is wrapped 2 units narrower than the cell and padded by 2; captions
					// measuring 10 and 14 give a band of 16.
					int cy = anInfo.GetLogTextHeight(lane1.Caption, captionAttr, width-2);
					cy += 2;

					if (captionHeight < cy)
						captionHeight = cy;
				}

			}
		}


		private void SetSubCaptionHeight(DiagramReportMeasureInfo anInfo)
		{
			subCaptionHeight = 0;

			if (!reportDef.ShowSubCaption)
				return;

			TextAttributes subCaptionAttr = reportDef.GetSubCaptionAttr();

			for (int i=0; i<lanes.Count; i++)
			{
				Lane lane1 = (Lane)lanes[i];

				if (lane1.NodeSubCaption != "")
				{
					// The node subcaption sits only over the node column, so it is measured
					// against the node width alone.
					int width = lane1.Def.Node.Width;

					int cy = anInfo.GetLogTextHeight(lane1.NodeSubCaption, subCaptionAttr, width-2);
					cy += 2;

					if (subCaptionHeight < cy)
						subCaptionHeight = cy;
				}

				if (lane1.Def.HasLinkLane)
				{
					if (lane1.LinkSubCaption != "")
					{
						// The link subcaption has its own cell over the link column, and the
						// taller of the two cells across all lanes sets the band.
						int width = lane1.Def.Link.Width;
					
						int cy = anInfo.GetLogTextHeight(lane1.LinkSubCaption, subCaptionAttr, width-2);
						cy += 2;

						if (subCaptionHeight < cy)
							subCaptionHeight = cy;
					}
				}

			}
		}


		private void SetContentHeight(DiagramReportMeasureInfo anInfo)
		{
			contentHeight = 0;

			for (int i=0; i<lanes.Count; i++)
			{
				Lane lane1 = (Lane)lanes[i];

				// - определяю высоту по нодам
				if (lane1.Nodes.Count > 0)
				{
					int count = lane1.Nodes.Count;
					// Worked example: padding 5 top and 5 bottom, item height 20, spacing 4 and 3
					// nodes give 10 + 60 + 8 = 78. Lanes without nodes add nothing, so with no
					// nodes anywhere contentHeight stays 0.
					int nodesHeight = lane1.Def.Node.ItemPadding.Top + lane1.Def.Node.ItemPadding.Bottom;

					nodesHeight += lane1.Def.Node.ItemHeight*count + lane1.Def.Node.ItemSpacing*(count-1);

					if (contentHeight < nodesHeight)
						contentHeight = nodesHeight;
				}
			}
		}


		private void LayoutLaneNodes(DiagramReportMeasureInfo anInfo)
		{
			// A zero content height means no lane has nodes, so there are no rectangles to place.
			if (contentHeight == 0)
				return ;

			// Point(Size) starts at the start indent; nodes begin below the caption and subcaption
			// bands.
			Point leftTop = new Point(reportDef.StartIndent);
			leftTop.Y += captionHeight + subCaptionHeight;

			for (int i = 0; i < lanes.Count; i++)
			{
				Lane lane1 = (Lane)lanes[i];

				int offsetY = 0;
				if (lane1.Nodes.Count > 0)
				{
					int count = lane1.Nodes.Count;
					int nodesHeight = lane1.Def.Node.ItemPadding.Top + lane1.Def.Node.ItemPadding.Bottom;

					nodesHeight += lane1.Def.Node.ItemHeight * count + lane1.Def.Node.ItemSpacing * (count - 1);

					// Shorter lanes are aligned inside the shared content height; with
					// contentHeight 100 and nodesHeight 78, Center shifts by 11 and Bottom by 22.
					// Any other alignment leaves the offset at 0.
					switch (lane1.Def.Node.Alignment)
					{
						case VerticalAlignment.Top:
							offsetY = 0;
							break;
						case VerticalAlignment.Center:
							offsetY = (contentHeight - nodesHeight) / 2;
							break;
						case VerticalAlignment.Bottom:
							offsetY = contentHeight - nodesHeight;
							break;
					}
				}

				Point itemPos = leftTop;
				itemPos.Offset(lane1.Def.Node.ItemPadding.Left, lane1.Def.Node.ItemPadding.Top + offsetY);

				// Items are as wide as the node column minus the left and right padding, and are
				// stacked with ItemSpacing between them.
				Size itemSize = new Size(lane1.Def.Node.Width - (lane1.Def.Node.ItemPadding.Left + lane1.Def.Node.ItemPadding.Right), lane1.Def.Node.ItemHeight);

				for (int j = 0; j < lane1.Nodes.Count; j++)
				{
					LaneNode node = (LaneNode)lane1.Nodes[j];
					Rectangle r = new Rectangle(itemPos, itemSize);

					node.Rectangle = r;

					itemPos.Y += lane1.Def.Node.ItemHeight + lane1.Def.Node.ItemSpacing;
				}

				// The advance matches laneWidth in RenderToDiagram, so node rectangles line up
				// with the lane frames drawn there.
				leftTop.X += lane1.Def.Node.Width;
				if (lane1.Def.HasLinkLane)
					leftTop.X += lane1.Def.Link.Width;
			}
		}


		public void RenderToDiagram(AlfaDiagram aDiagram)
		{
			Point leftTop = new Point(reportDef.StartIndent);

			AlfaDRect diagRect = AlfaDRect.Empty;

			// maxWidth ends as the right edge of the last lane and is used for the diagram width.
			int maxWidth = reportDef.StartIndent.Width;

			for (int i = 0; i < lanes.Count; i++)
			{
				Lane lane1 = (Lane)lanes[i];

				int y = leftTop.Y;
				int laneWidth = lane1.Def.Node.Width;

				if (lane1.Def.HasLinkLane)
					laneWidth += lane1.Def.Link.Width;

				maxWidth = Math.Max(maxWidth, leftTop.X + laneWidth);

				//Создание группы
				diagRect = new AlfaDRect(leftTop.X, leftTop.Y, laneWidth, captionHeight + subCaptionHeight + contentHeight);

				AlfaDiagramNode groupedNode = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", diagRect);
				groupedNode.PenAttr.Color = Color.Transparent;
				groupedNode.BackColor = Color.Transparent;

				lane1.DiagramObject = groupedNode;


				// - Создание заголовка
				if (captionHeight > 0)
				{
					// The caption cell spans node and link columns, while the subcaption below is
					// split into separate node and link cells.
					diagRect = new AlfaDRect(leftTop.X, y, laneWidth, captionHeight);

					AlfaDiagramNode node1 = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", diagRect);
					node1.Text = lane1.Caption;
					node1.TextAttr.Set(reportDef.GetCaptionAttr());
					node1.PenAttr.Color = Color.Transparent;
					node1.BackColor = reportDef.CaptionBackColor;
					node1.SetGroupOwner(groupedNode);
				}

				// - Создаём Подзаголовок
				if (subCaptionHeight > 0)
				{
					y = leftTop.Y + captionHeight;
					diagRect = new AlfaDRect(leftTop.X, y, lane1.Def.Node.Width, subCaptionHeight);

					AlfaDiagramNode node1 = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", diagRect);
					node1.Text = lane1.NodeSubCaption;
					node1.TextAttr.Set(reportDef.GetSubCaptionAttr());
					node1.PenAttr.Color = Color.Transparent;
					node1.BackColor = reportDef.CaptionBackColor;
					node1.SetGroupOwner(groupedNode);

					if (lane1.Def.HasLinkLane)
					{
						diagRect = new AlfaDRect(leftTop.X + lane1.Def.Node.Width, y, lane1.Def.Link.Width, subCaptionHeight);

						AlfaDiagramNode node2 = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", diagRect);
						node2.Text = lane1.LinkSubCaption;
						node2.TextAttr.Set(reportDef.GetSubCaptionAttr());
						node2.PenAttr.Color = Color.Transparent;
						node2.BackColor = reportDef.CaptionBackColor;
						node2.SetStateFlags(AlfaDiagramObjectState.FlexIgnored, true);	// - для того чтобы объект был полностью прозрачным при выборе
						node2.SetGroupOwner(groupedNode);
					}
				}

				// - Создаём прямоугольник для дорожки
				y = leftTop.Y + captionHeight + subCaptionHeight;
				diagRect = new AlfaDRect(leftTop.X, y, lane1.Def.Node.Width, contentHeight);

				AlfaDiagramNode node = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", diagRect);
				node.BackColor = lane1.Def.Node.BackColor;
				node.PenAttr.Color = reportDef.LaneBorderColor;
				node.SetStateFlags(AlfaDiagramObjectState.FlexIgnored, true);	// - для того чтобы объект был полностью прозрачным при выборе
				node.SetGroupOwner(groupedNode);

				if (lane1.Def.HasLinkLane)
				{
					diagRect = new AlfaDRect(leftTop.X + lane1.Def.Node.Width, y, lane1.Def.Link.Width, contentHeight);

					AlfaDiagramNode node2 = (AlfaDiagramNode)aDiagram.CreateObject("Rectangle", diagRect);
					node2.BackColor = lane1.Def.Link.BackColor;
					node2.PenAttr.Color = reportDef.LaneBorderColor;
					node2.SetStateFlags(AlfaDiagramObjectState.FlexIgnored, true);	// - для того чтобы объект был полностью прозрачным при выборе
					node2.SetGroupOwner(groupedNode);
				}

				leftTop.X += laneWidth;
			}

			// Nodes are rendered after all lane frames and grouped under their lane so that they
			// move and page together with it.
			for (int i = 0; i < lanes.Count; i++)
			{
				Lane lane1 = (Lane) lanes[i];
				for (int j = 0; j < lane1.Nodes.Count; j++)
				{
					LaneNode pLaneItem = (LaneNode) lane1.Nodes[j];

					RenderItemToDiagram(aDiagram, pLaneItem, lane1.Def.Node);

					if (pLaneItem.DiagramObject != null)
						pLaneItem.DiagramObject.SetGroupOwner(lane1.DiagramObject);
				}
			}


			// Links are rendered only after every node, because RenderLinkToDiagram needs the
			// DiagramNode of both ends, which RenderItemToDiagram sets.
			for (int i = 0; i < lanes.Count; i++)
			{
				Lane lane1 = (Lane) lanes[i];

				for (int j = 0; j < lane1.Links.Count; j++)
				{
					LaneLink pLaneLink = (LaneLink) lane1.Links[j];
					RenderLinkToDiagram(aDiagram, pLaneLink, lane1.Def.Link);
				}
			}

			SetDiagramItemsValues();

			// The start indent is added again on the right and at the bottom as a margin equal to
			// the left and top margins.
			aDiagram.Width = maxWidth + reportDef.StartIndent.Width;
			aDiagram.Height = reportDef.StartIndent.Height + captionHeight + subCaptionHeight + contentHeight + reportDef.StartIndent.Height;

			// The presenter keeps this report and reads its lanes and groups when pages are
			// computed.
			aDiagram.PagePresenter = new CustomLaneReportPresenter(this);
		}


		private void RenderLinkToDiagram(AlfaDiagram aDiagram, LaneLink aLink, SubLaneLinkDef aLaneDef)
		{
			string shapeId = "ReportItems:Connection";
			// A link's own shape template replaces the default connection shape.
			if (!string.IsNullOrEmpty(aLink.ShapeTemplate))
				shapeId = aLink.ShapeTemplate;

			// - для того чтобы все равно вывести в отчет зеленую линию в случае когда цепочка в виде дорожек не имеет карты высадки, а задан только шаблон! То link.To нулл.
			if (aLink.From == null || aLink.From.DiagramNode == null || aLink.To == null || aLink.To.DiagramNode == null)
				return ;

			AlfaDRect rectFrom = aLink.From.DiagramNode.Box;
			AlfaDRect rectTo = aLink.To.DiagramNode.Box;

			// The line runs between the facing box edges, 1 unit inside them. With a source box
			// from 10 to 50 and a target from 80 to 120 it goes from 49 to 81. When the source
			// lies to the right, as with reversed links, it switches to the source's left edge and
			// the target's right edge.
			double fromOffs = rectFrom.Right - 1.0d;
			double toOffs = rectTo.Left + 1.0d;

			if (fromOffs > toOffs)
			{
				fromOffs = rectFrom.Left + 1.0d;
				toOffs = rectTo.Right - 1.0d;
			}

			AlfaDiagramUserLink link = aDiagram.CreateConnection(aLink.From.DiagramNode, aLink.To.DiagramNode, aLink.Reference, shapeId, false);
			link.Stereotype = aLink.Stereotype;
			link.Category = aLink.Category;

			// The default route points are replaced, so each connection is one straight segment
			// between the vertical centers of the two boxes.
			link.Points.Clear();
			link.Points.Add(new AlfaDPoint(fromOffs, rectFrom.CenterY));
			link.Points.Add(new AlfaDPoint(toOffs, rectTo.CenterY));

			// A set background color paints both the fill and the pen of the link.
			if (aLink.BackColor != Color.Empty)
			{
				link.VisibleBackgroundShape = true;
				link.BackColor = aLink.BackColor;
				link.PenAttr.Color = aLink.BackColor;
			}

			// The label decoration appears only when the lane shows labels and the link has a fore
			// color. Row text attributes are copied first and then get the fore color.
			if (aLaneDef.ShowLabel && aLink.ForeColor != Color.Empty)
			{
				if (aLink.TextAttr != null)
					link.TextAttr.Set(aLink.TextAttr);

				link.TextAttr.Color = aLink.ForeColor;

				// - декорация для связи
				LinkDecoration decor = new LinkDecoration(AlfaDecorationPosition.Center, aLink.Image, aLaneDef.BackColor);
				aDiagram.CreateLinkDecoration(link, decor);
			}
		}


		private void RenderItemToDiagram(AlfaDiagram aDiagram, LaneNode anItem, SubLaneNodeDef aLaneDef)
		{
			RectangleF r = anItem.Rectangle;

			// - Иконка в диаграмме пользовательская
			string shapeId = userItemSource;
			if (!string.IsNullOrEmpty(anItem.ShapeTemplate))
				shapeId = anItem.ShapeTemplate;

			AlfaDRect rect = new AlfaDRect(r.Left, r.Top, r.Width, r.Height);

			// - рамку учитываем вместо уменьшения размера.
			if (reportDef.ItemBorderWidth > 1.0f)
			{
				double borderWidth = DiagramUtility.PointsToMM(reportDef.ItemBorderWidth);
				rect.Inflate(-borderWidth / 2, -borderWidth / 2);
			}
			AlfaDiagramUserItem item = aDiagram.CreateNode(anItem.Reference, shapeId, rect, false);

			// The setter also fills the base diagramObject, which RenderToDiagram checks before
			// grouping and which the presenter reads.
			anItem.DiagramNode = item;

			// An Icon value found for the reference replaces any picture chosen by
			// SetItemAttributes.
			string pictureReference = cntx.GetStrValue(anItem.Reference, "Icon");
			if (!string.IsNullOrWhiteSpace(pictureReference))
				anItem.Picture = pictureReference;

			bool bShowIndicator = aLaneDef.ShowIndicator;
			bool bShowClassIcon = aLaneDef.ShowClassIcon;

			anItem.RenderToDiagramItem(item, bShowClassIcon, bShowIndicator, 1, aLaneDef.ShowMultipleIndicators, aLaneDef.FillPolicy);
		}


		public void EnableConnectedItems(AlfaDiagram aDiagram, IAlfaItemActiveArea aSelArea, Size aFullSize)
		{
			// Without a selected reference nothing is disabled, so the diagram keeps its current
			// state.
			if (aSelArea == null || aSelArea.Reference.IsEmpty)
				return;

			// Everything is dimmed first; only objects reached from the selection are enabled
			// again.
			for (int i = 0; i < aDiagram.Objects.Count; i++)
				aDiagram.Objects[i].Enabled = false;

			AlfaItemActiveAreaArray areas = new AlfaItemActiveAreaArray();
			Rectangle rect = new Rectangle(0, 0, aFullSize.Width, aFullSize.Height);

			for (int i = 0; i < aDiagram.Objects.Count; i++)
			{
				AlfaDiagramObject diagramObject = aDiagram.Objects[i];

				// - для ноды высадки соседней дорожки, нет ссылки как для ноды предыдущей дорожки
				if (diagramObject.ObjRef.IsEmpty)
					continue;

				// Several objects may share the selected reference. The active-area check below
				// keeps only the one whose area has the same reference and the same rectangle as
				// the selection.
				if (!diagramObject.ObjRef.Equals(aSelArea.Reference))
					continue;

				areas.Clear();
				diagramObject.GetActiveAreas(ref rect, areas);

				bool isFound = false;
				for (int j = 0; j < areas.Count; j++)
				{
					IAlfaItemActiveArea area = areas[j];
					if (aSelArea.Reference.Equals(area.Reference) && aSelArea.Rect == area.Rect)
					{
						isFound = true;
						break;
					}
				}

				if (!isFound)
					continue;

				// A node lights its whole upstream and downstream chain, while a link lights only
				// what lies upstream of its source and downstream of its target.
				if (diagramObject is AlfaDiagramNode)
				{
					AlfaDiagramNode node = (AlfaDiagramNode) diagramObject;
					EnableDiagramNodes(node, true, true);
				}
				else if (diagramObject is AlfaDiagramLink)
				{
					AlfaDiagramLink link = (AlfaDiagramLink) diagramObject;
					link.Enabled = true;
					link.AttachedBoxes.Enable(true);

					EnableDiagramNodes(link.From, true, false);
					EnableDiagramNodes(link.To, false, true);
				}
			}
		}


		/// <summary>
		/// Each recursion keeps one direction, inputs toward earlier nodes and outputs toward later
		/// ones, so side branches are not lit. Skipping nodes that are already enabled ends the
		/// recursion on cycles.
		/// </summary>
		private void EnableDiagramNodes(AlfaDiagramNode aNode, bool bInputs, bool bOutputs)
		{
			aNode.Enabled = true;

			if (bInputs)
			{
				for (int i = 0; i < aNode.Inputs.Count; i++)
				{
					AlfaDiagramLink link = aNode.Inputs[i];
					link.Enabled = true;
					link.AttachedBoxes.Enable(true);

					if (!link.From.Enabled)
						EnableDiagramNodes(link.From, true, false);
				}
			}

			if (bOutputs)
			{
				for (int i = 0; i < aNode.Outputs.Count; i++)
				{
					AlfaDiagramLink link = aNode.Outputs[i];
					link.Enabled = true;
					link.AttachedBoxes.Enable(true);

					if (!link.To.Enabled)
						EnableDiagramNodes(link.To, false, true);
				}
			}
		}


		/* 
		 * LOGIC
		 */

		private void CreateLaneNodes(Lane aLane)
		{
			// Every row of every query in the lane becomes a node, even when rows repeat a
			// reference; queries that return null or no rows add nothing.
			for (int i=0; i<aLane.Def.Node.Queries.Count; i++)
			{
				ReportQueryDef qDef = aLane.Def.Node.Queries[i];

				AlfaDataSet ds = GetDataSet(qDef);

				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					for (int j=0; j<ds.Count; j++)
					{
						LaneNode node = new LaneNode(aLane.Def.Node);

						node.DSRowInfo = new Tuple<AlfaDataSet, AlfaDataSetRow>(ds, ds[j]);
						node.SetAttributesFromRow(ds[j]);

						AddToShapeDictionary(node, null);

						string image = "";

						// With no format the node text is the reference image of the row joined by
						// spaces; otherwise the format is applied over all columns.
						if (node.Def.Format == "")
							image = ds.GetRefImage(j, " ").Image;
						else
							image = ds.GetFormatImage(j, ds.Columns, node.Def.Format);

						node.Image = image;

						SetItemAttributes(node, node.Def);

						aLane.Nodes.Add(node);

						// Only the first node created for a reference is kept for lookup, so links
						// attach to that first node when a reference repeats.
						if (aLane.NodeHash[node.Reference] == null)
							aLane.NodeHash[node.Reference] = node;
					}
				}
			}
		}


		private void CreateLaneLinks(Lane aLane, Lane aNextLane)
		{
			if (!aLane.Def.HasLinkLane)
				return ;

			// Links are built only when the lane has a link column and both key column names are
			// set.
			if (aLane.Def.Link.FromColumn == "" || aLane.Def.Link.ToColumn == "")
				return ;

			string fromColumn = aLane.Def.Link.FromColumn;
			string toColumn = aLane.Def.Link.ToColumn;

			Lane fromLane = aLane;
			Lane toLane = aNextLane;

			// Reverse swaps the lookup roles: source references are searched in the next lane and
			// targets in this one. The links are still stored in this lane.
			if (aLane.Def.Link.Reverse)
			{
				fromLane = aNextLane;
				toLane = aLane;
			}

			for (int i=0; i<aLane.Def.Link.Queries.Count; i++)
			{
				ReportQueryDef qDef = aLane.Def.Link.Queries[i];

				AlfaDataSet ds = GetDataSet(qDef);

				if (ds == null)
					continue;

				string format = aLane.Def.Link.Format;

				// Without a format the link text is built from every column except the two key
				// columns.
				string extraCols = "";
				if (format == "")
				{
					AlfaStrArray extra = new AlfaStrArray(ds.Columns);
					extra.Remove(fromColumn);
					extra.Remove(toColumn);

					extraCols = extra.ToCommaString();
				}

				for (int j=0; j<ds.Count; j++)
				{
					AlfaReference fromRef = ds.GetReference(j, fromColumn);
					AlfaReference toRef = ds.GetReference(j, toColumn);

					// Rows with an empty key, or with a key that matches no node in the expected
					// lane, produce no link.
					if (!fromRef.IsEmpty && !toRef.IsEmpty)
					{
						LaneNode node1 = (LaneNode) fromLane.NodeHash[fromRef];
						LaneNode node2 = (LaneNode) toLane.NodeHash[toRef];

						if (node1 != null && node2 != null)
						{
							LaneLink link = new LaneLink(aLane.Def.Link, node1, node2);
							link.SetAttributesFromRow(ds[j]);

							string image = "";

							if (format == "")
								image = ds.GetRefImage(j, extraCols, " ").Image;
							else
								image = ds.GetFormatImage(j, ds.Columns, link.Def.Format);

							link.Image = image;

							SetItemAttributes(link, link.Def);

							aLane.Links.Add(link);
						}
					}
				}
			}
		}


		private ArrayList GetAllItems()
		{
			ArrayList items = new ArrayList(100);

			for (int i=0; i<lanes.Count; i++)
			{
				Lane lane1 = (Lane)lanes[i];

				for (int j=0; j<lane1.Nodes.Count; j++)
					items.Add(lane1.Nodes[j]);

				for (int j=0; j<lane1.Links.Count; j++)
					items.Add(lane1.Links[j]);
			}

			return items;
		}


		private AlfaDataSet GetDataSet(ReportQueryDef aSearchEntry)
		{
			// Leading whitespace is removed, so a query that is empty or only whitespace returns
			// null and its caller skips it.
			string sql = aSearchEntry.Query.TrimStart(new char[]{'\r', '\n', '\t', ' '});

			if (sql == "")
				return null;

			CustomReportExecutor dsProvider = new CustomReportExecutor(cntx.ModelSource, AlfaDbRestrictedUserType.Report, report);
			dsProvider.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

			AlfaDataSet ds = null;

			// With a presentation object the query runs through the executor with both references;
			// otherwise the references are substituted into the SQL before it runs.
			if (pObject != null)
			{
				ds = dsProvider.ExecuteQuery(pObject, sql, "", baseRef, contextRef);

				if (CommonUtil.RequireRowStereotypes(sql))
					CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
			}
			else
			{
				sql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, sql, baseRef, contextRef, null);
				ds = dsProvider.GetDataSetByBriritorQuery(sql);
			}

			ds.CreateColumnIndexDictionary();

			// Tree results are expanded so that every row, including nested ones, is counted by
			// ds.Count.
			if (ds.IsTree)
				ds.ExpandAllRows();

			NormalizeDataSet(ds);

			return ds;
		}


		private void NormalizeDataSet(AlfaDataSet ds)
		{
			// The columns are walked backwards so that removing one does not shift indexes that
			// have not been visited yet.
			for (int i = ds.Columns.Count - 1; i >= 0; i--)
			{
				if (ds.Columns[i].IndexOf("LevelIDNum") != -1)
					ds.RemoveColumn(ds.Columns[i]);
			}
		}


		/// <summary>
		/// Задача заполнения аттрибутов DiagramItemBase для элемента отчета аттрибутами "по умолчанию" от класса, к которому он отностися или аттрибутов заданных в файле ReportEx
		/// </summary>
		/// <param name="anItem">элемент отчета</param>
		/// <param name="anItemDef">описание дорожки элемента отчета</param>
		private void SetItemAttributes(DiagramItemBase anItem, SubLaneDef anItemDef)
		{
			// Class settings are looked up only for items with a reference and a resolvable class
			// name.
			string className = "";
			if (!anItem.Reference.IsEmpty)
				className = Cntx.ModelSource.GetClassAndStereotypeName(anItem.Reference, anItem.Stereotype);

			AlfaClassSettings classSettings = null;

			if (className != "")
				classSettings = Cntx.GetClassSettings(className);

			// - сначала то что требует явного указания, назначается
			if (anItemDef != null)
			{
				anItem.TextAttr = anItemDef.ItemTextAttr;
				anItem.BackColor = anItemDef.ItemBackColor;
				anItem.ForeColor = anItemDef.ItemForeColor;
				anItem.BorderColor = anItemDef.ItemBorderColor;
				anItem.Picture = anItemDef.ItemPicture;

				// A text color set in the definition overrides the item fore color.
				if (anItem.TextAttr != null && anItem.TextAttr.Color != Color.Empty)
					anItem.ForeColor = anItem.TextAttr.Color;
			}

			// - остальные могут быть от класса, если не заданы те которые требуют явного указания
			if (classSettings != null)
			{
				// Class defaults fill only values the definition left empty.
				if (anItem.BackColor == Color.Empty)
					anItem.BackColor = classSettings.BackColor;

				if (anItem.ForeColor == Color.Empty)
					anItem.ForeColor = classSettings.ForeColor;

				if (anItem.Picture == "")
					anItem.Picture = classSettings.Picture;
			}
			// An Icon value on the reference overrides both the definition and class pictures.
			string pictureReference = cntx.GetStrValue(anItem.Reference, "Icon");
			if (!string.IsNullOrWhiteSpace(pictureReference))
				anItem.Picture = pictureReference;
			anItem.BorderWidth = reportDef.ItemBorderWidth;
		}


		/* 
		 * CLASSES
		 */

		private class Lane
		{
			private LaneDef def;
			private ArrayList nodes = new ArrayList();		// -с писок объектов класса LaneNode
			private ArrayList links = new ArrayList();		// -список ссылок на объекты класса LaneLink

			//Таблица соответствия ссылок объектов и первых созданных для них узлов
			private Hashtable nodeHash = new Hashtable();

			public AlfaDiagramObject DiagramObject;

			private string caption = "";
			private string nodeSubCaption = "";
			private string linkSubCaption = "";

			public Lane(LaneDef aDef)
			{
				def = aDef;
				// The captions are translated once, when the lane is built.
				caption = Tr.TranslateMM(aDef.Caption);
				nodeSubCaption = Tr.TranslateMM(aDef.Node.Caption);
				linkSubCaption = Tr.TranslateMM(aDef.Link.Caption);
			}

			public LaneDef Def
			{
				get{return def;}
			}

			public ArrayList Nodes
			{
				get{return nodes;}
			}

			public ArrayList Links
			{
				get{return links;}
			}

			public Hashtable NodeHash
			{
				get{return nodeHash;}
			}

			public string Caption
			{
				get{return caption;}
			}

			public string NodeSubCaption
			{
				get{return nodeSubCaption;}
			}

			public string LinkSubCaption
			{
				get{return linkSubCaption;}
			}

			public bool HasNode(AlfaDiagramObject aDiagramObject)
			{
				// The node is looked up by reference, and the match also requires the very same
				// diagram object, compared by UniqueId, so an object from another lane with the
				// same reference does not count.
				LaneNode node = NodeHash[aDiagramObject.ObjRef] as LaneNode;
				return node != null && node.DiagramObject != null && aDiagramObject.UniqueId == node.DiagramObject.UniqueId;
			}
		}


		private class LaneNode : DiagramItemBase
		{
			private SubLaneNodeDef def;
			private AlfaDiagramNode diagramNode;

			public LaneNode(SubLaneNodeDef aDef)
			{
				def = aDef;
				ShapeTemplate = aDef.ShapeTemplate;
			}

			public SubLaneNodeDef Def
			{
				get{return def;}
			}

			public AlfaDiagramNode DiagramNode
			{
				get{return diagramNode;}
				set
				{
					diagramNode = value;
					// Keeps the base diagramObject in step with the typed node.
					diagramObject = value;
				}
			}
		}


		private class LaneLink : DiagramItemBase
		{
			private SubLaneLinkDef def;
			private LaneNode from;	//Перелинковка линков
			private LaneNode to;

			public LaneLink(SubLaneLinkDef aDef)
			{
				def = aDef;
				ShapeTemplate = aDef.ShapeTemplate;
			}

			public LaneLink(SubLaneLinkDef aDef, LaneNode aFrom, LaneNode aTo)
			{
				def = aDef;
				ShapeTemplate = aDef.ShapeTemplate;
				from = aFrom;
				to = aTo;
			}

			public SubLaneLinkDef Def
			{
				get{return def;}
			}

			public LaneNode From
			{
				get{return from;}
				set{from = value;}
			}

			public LaneNode To
			{
				get{return to;}
				set{to = value;}
			}
		}


		private class CustomLaneReportPresenter : DiagramLaneReportPresenterBase
		{
			private LaneReport report;

			public CustomLaneReportPresenter(LaneReport aReport)
			{
				report = aReport;
			}

			protected override void CalculatePageLanes(Size aLogPageSize)
			{
				// The width check below looks at each lane together with its link column and the
				// next lane's node column. If any such pair is wider than the page, page splitting
				// is left to the base presenter.
				int hMargin = report.reportDef.StartIndent.Width;
				double pageWidth = aLogPageSize.Width - hMargin;

				horOffsets.Clear();

				// - Проверяем, что ширина хотя бы одного элемента больше страницы
				// - тогда можно сложить всё по порядку без перегруппировки
				bool useDefault = true;
				for (int i = 0; i < report.lanes.Count; i++)
				{
					Lane lane1 = report.lanes[i] as Lane;

					Lane nextLane = null;
					if (i < report.lanes.Count - 1)
						nextLane = report.lanes[i + 1] as Lane;

					int width = lane1.Def.Node.Width;

					if (lane1.Def.HasLinkLane && nextLane != null)
						width += lane1.Def.Link.Width;

					if (nextLane != null)
						width += nextLane.Def.Node.Width;

					if (width > pageWidth)
					{
						useDefault = false;
						break;
					}
				}

				if (!useDefault)
				{
					base.CalculatePageLanes(aLogPageSize);
					return;
				}

				List<AlfaIntArray> posArrays = new List<AlfaIntArray>();
				AlfaIntArray labelPositions = new AlfaIntArray();
				AlfaRealArray diagWidths = new AlfaRealArray();

				int k = 0;
				double curPageWidth = 0.0;
				double curDiagWidth = 0.0;

				// Lanes are packed left to right, and when one does not fit, the page is closed
				// and k steps back one lane so the last lane is repeated on the next page. With
				// page width 250, node 100, link 20 and four lanes, the pages hold lanes [0,1],
				// [1,2] and [2,3] at offsets 0, 120 and 240.
				while (k < report.lanes.Count)
				{
					Lane lane1 = report.lanes[k] as Lane;
					Lane lane2 = null;
					double totalWidth1 = curDiagWidth;

					if (labelPositions.Count > 0)
					{
						lane2 = report.lanes[k - 1] as Lane;

						if (lane2.Def.HasLinkLane)
							totalWidth1 += lane2.Def.Link.Width;
					}

					if (totalWidth1 + lane1.Def.Node.Width > pageWidth)
					{
						horOffsets.Add(curPageWidth);
						posArrays.Add(labelPositions);
						diagWidths.Add(curDiagWidth + hMargin);

						curPageWidth += curDiagWidth;
						labelPositions = new AlfaIntArray();
						curDiagWidth = 0;

						// Subtracting the repeated lane's node width starts the next page at that
						// lane's left edge.
						if (lane2 != null)
							curPageWidth -= lane2.Def.Node.Width;

						if (k > 0)
							--k;
					}
					else
					{
						curDiagWidth = totalWidth1 + lane1.Def.Node.Width;
						labelPositions.Add(k);
						++k;
					}
				}

				if (labelPositions.Count > 0)
				{
					horOffsets.Add(curPageWidth);
					posArrays.Add(labelPositions);
					diagWidths.Add(curDiagWidth + hMargin);
				}

				for (k = 0; k < posArrays.Count; ++k)
				{
					labelPositions = posArrays[k];
					curPageWidth = horOffsets[k];
					curDiagWidth = diagWidths[k];
					AlfaDiagramObjectArray items = new AlfaDiagramObjectArray();

					for (int j = 0; j < labelPositions.Count; j++)
					{
						int pos = labelPositions[j];

						Lane swimLane = report.lanes[pos] as Lane;
						Lane leftLane = null;
						Lane rightLane = null;

						if (j > 0)
						{
							int neighborPos = labelPositions[j - 1];
							leftLane = report.lanes[neighborPos] as Lane;
						}

						if (j < labelPositions.Count - 1)
						{
							int neighborPos = labelPositions[j + 1];
							rightLane = report.lanes[neighborPos] as Lane;
						}

						items.Add(swimLane.DiagramObject);

						// FlexIgnored cells, such as the link column and its subcaption, are kept
						// only when a lane to the right is on the same page, so the last lane on a
						// page drops its link column.
						bool hasLink = swimLane.Def.HasLinkLane && rightLane != null;

						foreach (AlfaDiagramObject diagObj in swimLane.DiagramObject.Group)
						{
							if (hasLink || !diagObj.CheckStateFlags(AlfaDiagramObjectState.FlexIgnored))
								items.Add(diagObj);
						}

						items.Add(swimLane.DiagramObject.Group);

						foreach (LaneNode laneNode in swimLane.Nodes)
						{
							AlfaDiagramNode ndg = laneNode.DiagramObject as AlfaDiagramNode;

							// Only links whose other end is in a neighbouring lane on the same
							// page are added, together with their text boxes.
							foreach (AlfaDiagramLink dginput in ndg.Inputs)
							{
								if (rightLane != null && rightLane.HasNode(dginput.From) || leftLane != null && leftLane.HasNode(dginput.From))
								{
									items.Add(dginput);

									foreach (AlfaDiagramTextBox tp in dginput.AttachedBoxes)
										items.Add(tp);
								}
							}

							foreach (AlfaDiagramLink dgoutput in ndg.Outputs)
							{
								if (rightLane != null && rightLane.HasNode(dgoutput.To) || leftLane != null && leftLane.HasNode(dgoutput.To))
								{
									items.Add(dgoutput);

									foreach (AlfaDiagramTextBox tp in dgoutput.AttachedBoxes)
										items.Add(tp);
								}
							}
						}
					}

					// Each page entry records its horizontal offset, its width including the
					// margin, and the objects it shows.
					Tuple<double, double, AlfaDiagramObjectArray> tuple = new Tuple<double, double, AlfaDiagramObjectArray>(curPageWidth, curDiagWidth, items);
					horPages.Add(tuple);
				}
			}
		}
	}
}
