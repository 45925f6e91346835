/*
 * Renders a tree diagram presentation object as HTML. CreateContent builds the toolbars, a
 * scrolling content div holding an SVG that the diagram draws itself into, an optional tool strip,
 * and a script that creates the client-side TreeDiagram object. GenerateLink, GenerateNode and
 * GenerateSelector write SVG paths, circles and text for a subtree, and they share state through
 * the nodes: the first two assign each node's X from its level, and GenerateSelector later reads
 * it. The static handlers apply selection or zoom events from the client to the diagram, save its
 * run-time settings and send script back.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using PrideRen.Html;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
namespace TelbeVo
{
	public class TreeDiagramControl : POControl
	{
		/// <summary>
		/// Set from the presentation object in the constructor; all drawing and event data are read
		/// from it.
		/// </summary>
		private AlfaPresentationTreeDiagram poDiagram = null;
		/// <summary>
		/// Default size, replaced by the owner's screen size in the constructor.
		/// </summary>
		private Size pageSize = new Size(2000, 1000);
		private AlfaStrArray selectors = new AlfaStrArray();
		/// <summary>
		/// True only when animation is enabled and the object isn't being rendered for web export;
		/// it drives the clip-path reveal in CreateContentDiv and the transition value sent to the
		/// client.
		/// </summary>
		private bool bAnimate;
		/// <summary>
		/// Clip polygons for the reveal: the horizontal start has zero width, the vertical start
		/// has zero height, and the end polygon uncovers the whole div.
		/// </summary>
		private const string animationClipPathStartHor = "polygon(0% 0%, 0% 0%, 0% 100%, 0% 100%)";
		private const string animationClipPathStartVert = "polygon(0% 0%, 100% 0%, 100% 0%, 0% 0%)";
		private const string animationClipPathEnd = "polygon(0% 0%, 100% 0%, 100% 100%, 0% 100%)";
		private const string animationTransition = "clip-path 1s linear";
		private bool bPOTool = false;
		public TreeDiagramControl(IContentProvider anOwner, AlfaPresentationObject anObject)
			: base(anOwner, anObject)
		{
			poDiagram = (AlfaPresentationTreeDiagram)anObject;
			pageSize = anOwner.ScreenSize;
			ClassName = "jsobj po";
			bAnimate = PO.IsAnimationEnabled && PO.RenderForWebExport == WebExportRenderingOptions.None;
		}
		public Size PageSize
		{
			get { return pageSize; }
			set { pageSize = value; }
		}
		protected void AddEmbededScripts()
		{
			bool bIsMobile = owner.IsMobileBrowser;
			// The thread culture is cloned and switched to LCID 127 while serializing, so numbers
			// such as the zoom factor format the same whatever the request culture is; finally
			// restores it even if serialization throws.
			curCulture = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
				JObject jsObject = new JObject
					{
						{ "varName", varName },
						{ "poDiagramId", poDiagram.Id },
						{ "mainDivId", ID },
						{ "modalLevel", owner.PresentationManager.ModalLevel },
						{ "zoomFactor", poDiagram.Zoom.Factor },
						{ "transition", bAnimate ? animationClipPathEnd : string.Empty },
					};

				// Emits one statement that assigns a new client TreeDiagram, configured by the
				// JSON object, to the control's script variable; transition is empty when not
				// animating.
				string str = string.Format("{0} = new TreeDiagram({1});",
					varName, JsonConvert.SerializeObject(jsObject));
				owner.AddContentObject("", null, str);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = curCulture;
			}
		}
		public static void SaveSettings(IContentProvider aCP, AlfaPresentationDiagram poDiagram)
		{
			poDiagram.SaveRunTimeSettings();
		}
		public override void CreateContent(bool bInsertScript)
		{
			// Toolbars are created first, so they exist even when the method returns early for a
			// missing diagram or one with no root nodes; in that case no script is inserted
			// either.
			GenericControl jsPOControl  = CreateToolBars();
			if (poDiagram == null || poDiagram.RootNodes.Count == 0)
				return ;
			try
			{

				// Keyboard navigation is only wired up outside the content-area view mode.
				if (viewMode != ObjectViewMode.ContentArea)
					ClientKeyNavHelper.EnableKeyNavigation(jsPOControl, "", Tr.Translate("Tree Diagram Presentation"));

				// selectedItem carries the selected node's Id; it is absent when nothing is
				// selected.
				if (poDiagram.SelectedNode != null)
					this.Attributes["selectedItem"] = poDiagram.SelectedNode.Id.ToString();

				GenericControl divContainer = CreateContentDiv(jsPOControl);

				// The legend/print/zoom tool is only built for live rendering, not web export, and
				// it stays hidden unless bPOTool is set.
				if (PO.RenderForWebExport == WebExportRenderingOptions.None)
				{
					POTool poTool = new POTool(owner, PO, ID);
					poTool.HasLegend = PO.HasLegend;
					poTool.HasPrint = true;
					poTool.HasZoom = true;
					poTool.CreateContent(true);
					if (!bPOTool)
						poTool.Style["display"] = "none";

					jsPOControl.Controls.Add(poTool);
				}
			}
			finally
			{
			}
			if (bInsertScript)
				AddEmbededScripts();
		}
		/// <summary>
		/// Builds an absolutely positioned div, named cont_ plus the object's Id, that fills its
		/// container and scrolls as needed, then asks the diagram to draw its SVG into a focusable
		/// wrapper inside it.
		/// </summary>
		public GenericControl CreateContentDiv(GenericControl aContainer)
		{
			GenericControl divtstContent = aContainer.CreateControl("div");
			divtstContent.ID = "cont_" + PO.Id;
			if (owner.IsMobileBrowser)
			{
				divtstContent.Style["-webkit-overflow-scrolling"] = "touch";
				divtstContent.Style["overflow"] = "scroll";
			}
			divtstContent.ClassName = "tree_content";
			divtstContent.Style["position"] = "absolute";
			divtstContent.Style["left"] = "0px";
			divtstContent.Style["top"] = "0px";
			divtstContent.Style["bottom"] = "0px";
			divtstContent.Style["right"] = "0px";
			divtstContent.Style["overflow"] = "auto";
			// A transparent back color leaves background-color unset, so whatever lies behind
			// shows through.
			if (poDiagram.BackColor != Color.Transparent)
				divtstContent.Style["background-color"] = ColorTranslator.ToHtml(poDiagram.BackColor);
			HtmlGenericControl svgWrap = divtstContent.CreateAttributedSVGControl();
			// tabindex 0 puts the SVG in the normal tab order so it can receive keyboard focus.
			svgWrap.Attributes["tabindex"] = (0).ToString(CultureInfo.InvariantCulture);
			CreateSvgContentHandle(svgWrap, divtstContent);

			poDiagram.CreateSVG(svgWrap);
			// When animating, the div starts clipped to a zero-size polygon along the drawing
			// direction, with a one-second clip-path transition; the full polygon goes to the
			// client script in AddEmbededScripts.
			if (bAnimate)
			{
				divtstContent.Style["clip-path"] = poDiagram.DrawVertical ? animationClipPathStartVert : animationClipPathStartHor;
				divtstContent.Style["transition"] = animationTransition;
			}
			return divtstContent;
		}
		/// <summary>
		/// Writes a curved path from aNode to each child. It recurses depth-first so that each
		/// child's X is assigned before its path is drawn. The horizontal position comes from
		/// depth, Level * NodeSpaceHorz + Margin * 2: level 2, spacing 100 and margin 10 give 220.
		/// The vertical position is the node's Y, so realy and realx are named opposite to the SVG
		/// axes.
		/// </summary>
		private void GenerateLink(GenericControl anSvg, POTreeNode aNode)
		{
			float realy = aNode.Level * poDiagram.NodeSpaceHorz + poDiagram.Margin * 2;
			float realx = aNode.Y;
			aNode.X = realy;

			for (int i = 0; i < aNode.Nodes.Count; i++)
			{
				POTreeNode sn = aNode.Nodes[i];
				GenerateLink(anSvg, sn);


				float lchildx = sn.X;
				float lchildy = sn.Y;

				GenericControl pathNode = anSvg.CreateControl("path");
				// A quadratic curve runs to the midpoint, with its control point a third of the
				// way across at the parent's height; a smooth T segment then continues to the
				// child, forming an S. A parent at (20,50) and a child at (120,90) give control
				// (53.3,50), midpoint (70,70) and end (120,90).
				pathNode.Attributes["d"] = string.Format(
					"M{0},{1}  Q{2},{3} {4},{5} T{6},{7}",
					realy.ToString("F1"), realx.ToString("F1"),
					(realy + (lchildx - realy) / 3).ToString("F1"), realx.ToString("F1"),
					(realy + (lchildx - realy) / 2).ToString("F1"), (realx + (lchildy - realx) / 2).ToString("F1"),
					lchildx.ToString("F1"), lchildy.ToString("F1")
					);

				// The stroke color comes from the parent, not the child.
				pathNode.Attributes["stroke"] = ColorTranslator.ToHtml(aNode.LinkColor);
				pathNode.Attributes["fill"] = "none";
				pathNode.Attributes["stroke-width"] = "0.5";

				// By default the link label is right-aligned three radii left of the child and 5
				// above it. A child level with its parent centers the label midway between them,
				// and a child below its parent moves the label 5 below.
				if (sn.LinkText != "")
				{
					String anchor = "end";
					float textX = lchildx - poDiagram.NodeRadius * 3;
					float textY = lchildy - 5;
					if (sn.Y == aNode.Y)
					{
						anchor = "middle";
						textX = aNode.X + (sn.X - aNode.X) / 2;
					}
					else if (sn.Y > aNode.Y)
						textY = lchildy + 5;

					GenericControl txtNode = anSvg.CreateControl("text");
					txtNode.ClassName = "tree_dgrm_link_txt";
					txtNode.Attributes["x"] = textX.ToString("F0");
					txtNode.Attributes["y"] = textY.ToString("F0");
					txtNode.Attributes["text-anchor"] = anchor;
					txtNode.InnerText = sn.LinkText;
				}
			}
		}
		/// <summary>
		/// Draws a subtree post-order: children are emitted first, so each parent's circle and
		/// labels follow them in the SVG and paint over them. The position uses the same
		/// level-based formula as GenerateLink and assigns the node's X again.
		/// </summary>
		public void GenerateNode(GenericControl anSvg, POTreeNode aNode)
		{
			float realy = aNode.Level * poDiagram.NodeSpaceHorz + poDiagram.Margin * 2;
			float realx = aNode.Y;
			aNode.X = realy;

			for (int i = 0; i < aNode.Nodes.Count; i++)
			{
				GenerateNode(anSvg, aNode.Nodes[i]);
			}
			// A picture becomes a 22x22 gallery icon centered on the node (offset by 11), and the
			// circle drawn after it is made transparent so the icon shows through.
			if (!String.IsNullOrEmpty(aNode.Picture))
			{
				GenericControl pathNodex = anSvg.CreateControl("image");
				pathNodex.Attributes["x"] = (realy - 11).ToString("F0");
				pathNodex.Attributes["y"] = (realx - 11).ToString("F0");
				pathNodex.Attributes["height"] = "22";
				pathNodex.Attributes["width"] = "22";
				pathNodex.Attributes["xlink:href"] = AlfaRunTimeEnv.GetGalleryIconFullPath(aNode.Picture, AlfaIconType.Small);

			}

			GenericControl pathNode = anSvg.CreateControl("circle");
			pathNode.ClassName = "tree_dgrm_node";
			pathNode.Attributes["cx"] = realy.ToString("F0");
			pathNode.Attributes["cy"] = realx.ToString("F0");
			pathNode.Attributes["r"] = poDiagram.NodeRadius.ToString("F0");
			pathNode.Attributes["stroke-width"] = "0.5";
			if (String.IsNullOrEmpty(aNode.Picture))
			{ 
				pathNode.Attributes["fill"] = ColorTranslator.ToHtml(aNode.BackColor);
				pathNode.Attributes["stroke"] = ColorTranslator.ToHtml(aNode.BorderColor);
			}
			else
			{
				pathNode.Attributes["fill"] = "transparent";
				pathNode.Attributes["stroke"] = "transparent";
			}
			// nodeid carries the node Id; nodes with an empty Reference get no alfaref and an auto
			// cursor.
			pathNode.Attributes["nodeid"] = aNode.Id.ToString();

			if (aNode.Reference.IsEmpty)
				pathNode.Style["cursor"] = "auto";
			else
				pathNode.Attributes["alfaref"] = aNode.Reference.ToString();




			// Leaf labels sit to the right at radius plus 10 and 3 below center, raised 8 when a
			// custom attribute line follows. Inner nodes center the label two radii below. The
			// root is anchored two radii left and placed two radii above. For example, radius 5
			// and a leaf at (220,50) put the text at (235,53).
			float textX = realy;
			float textY = realx + poDiagram.NodeRadius * 2;
			String anchor = "start";
			if (aNode.Nodes.Count > 0)
			{
				if (aNode.Parent == null)
					textX = aNode.X - poDiagram.NodeRadius * 2;
				else
					anchor = "middle";
			}
			else
			{
				textX = realy + poDiagram.NodeRadius + 10;
				textY = realx + 3;
				if (!String.IsNullOrEmpty(aNode.CustomAttributeValue))
					textY -= 8;
			}
			if (aNode.Parent == null)
			{

				textY = realx - poDiagram.NodeRadius * 2;
			}
			// Inner nodes that lie above their parent move the label to two radii above; with a
			// custom attribute it rises a further 12, so both lines stay above the node.
			if (aNode.Parent != null && aNode.Nodes.Count > 0)
			{
				if (aNode.Y < aNode.Parent.Y)   //fenti gyerekek
				{
					textY = realx - poDiagram.NodeRadius * 2;
					if (!String.IsNullOrEmpty(aNode.CustomAttributeValue))
						textY -= 12;
				}
			}
			if (!String.IsNullOrEmpty(aNode.Text))
			{
				GenericControl txtNode = anSvg.CreateControl("text");
				txtNode.ClassName = "tree_dgrm_node_txt";
				txtNode.Attributes["x"] = textX.ToString("F0");
				txtNode.Attributes["y"] = textY.ToString("F0");
				txtNode.Attributes["text-anchor"] = anchor;
				txtNode.Attributes["fill"] = ColorTranslator.ToHtml(aNode.TextColor);
				txtNode.InnerText = aNode.Text;
			}
			// The name:value line goes 14 below the main label position with the same x and
			// anchor, even when the node has no Text.
			if (!String.IsNullOrEmpty(aNode.CustomAttributeValue))
			{
				textY += 14;
				String sCustomAttribute = aNode.CustomAttributeName + ":" + aNode.CustomAttributeValue;
				GenericControl txtNode2 = anSvg.CreateControl("text");
				txtNode2.ClassName = "tree_dgrm_attr_txt";
				txtNode2.Attributes["x"] = textX.ToString("F0");
				txtNode2.Attributes["y"] = textY.ToString("F0");
				txtNode2.Attributes["text-anchor"] = anchor;
				txtNode2.InnerText = sCustomAttribute;
			}
		}
		/// <summary>
		/// Draws the selection ring, 3 units larger than a node, at the selected node's X and Y; X
		/// only holds a position after GenerateNode or GenerateLink has assigned it. With no
		/// selection the ring is parked at (-20,-20), outside the drawing.
		/// </summary>
		public void GenerateSelector(GenericControl anSvg)
		{
			GenericControl pathNodeSel = anSvg.CreateControl("circle");
			pathNodeSel.ClassName = "tree_dgrm_selector";
			pathNodeSel.Attributes["r"] = (poDiagram.NodeRadius + 3).ToString("F0");

			if (poDiagram.SelectedNode != null)
			{
				pathNodeSel.Attributes["cx"] = poDiagram.SelectedNode.X.ToString("F1");
				pathNodeSel.Attributes["cy"] = poDiagram.SelectedNode.Y.ToString("F1");
			}
			else
			{
				pathNodeSel.Attributes["cx"] = "-20";
				pathNodeSel.Attributes["cy"] = "-20";
			}

		}
		/// <summary>
		/// Result holds the node index as text. A parse failure or a throwing SetSelection is
		/// swallowed and leaves the selection unchanged, while an empty Result clears it with -1.
		/// Settings are saved either way, and toolbar enabler script is sent when the diagram has a
		/// toolbar.
		/// </summary>
		public static void CommitSelection(IContentProvider cp, PresentationEvent ev)
		{
			AlfaPresentationTreeDiagram tr = ev.Sender as AlfaPresentationTreeDiagram;
			if (tr == null) return;

			int index = -1;
			if (!String.IsNullOrEmpty(ev.Result))

			{
				try
				{
					index = int.Parse(ev.Result.Trim());
					tr.SetSelection(index);
				}
				catch { }
			}
			else
			{
				tr.SetSelection(-1);

			}
			tr.SaveRunTimeSettings();
			if (tr.HasToolBar)
			{
				string sEnablers = POToolBar.GetEnablerScript(cp, tr);
				cp.AddContentObject("", null, sEnablers);
			}
		}
		/// <summary>
		/// Returns true when the client must be sent the new factor, and false for a sender that
		/// isn't a tree diagram, an unhandled event type or an unusable Fit2Window size.
		/// </summary>
		public static bool HandleZoomEvent(IContentProvider cp, PresentationEvent ev)
		{
			AlfaPresentationTreeDiagram tr = ev.Sender as AlfaPresentationTreeDiagram;
			if (tr == null)
				return false;

			bool backtocode = false;
			switch (ev.Type)
			{
				case PresentationEventType.SystemAction_ZoomIn:
					backtocode = tr.ZoomIn();
					break;
				case PresentationEventType.SystemAction_ZoomOut:
					backtocode = tr.ZoomOut();
					break;
				case PresentationEventType.SystemAction_OriginalSize:
					backtocode = tr.ResetZoom();
					break;
				// Fit2Window needs a positive width and height from the event. It resets the zoom
				// and shrinks only when the diagram exceeds the pane, using the smaller ratio: a
				// 2000x1000 diagram in a 1000x800 pane gives 0.5 and 0.8, so the zoom is 0.5. A
				// diagram that already fits stays at its original size but still reports true.
				case PresentationEventType.SystemAction_Fit2Window:
					string sw = ev.XmlAttributes["width"];
					string sh = ev.XmlAttributes["height"];
					if (String.IsNullOrEmpty(sw) || String.IsNullOrEmpty(sh))
						return false;

					int x = int.Parse(sw);
					int y = int.Parse(sh);

					if (x <= 0 || y <= 0)
						return false;
					backtocode = true;

					tr.ResetZoom();

					if (tr.Width > x
						|| tr.Height > y)
					{
						float fRepPane = ((float)x) / (float)tr.Width;
						float fRepPaneY = ((float)y) / (float)tr.Height * 1F;
						if (fRepPane != 0 && fRepPaneY != 0)
							backtocode = tr.ZoomTo(System.Math.Min(fRepPane, fRepPaneY));
					}
					break;
			}

			// Settings are saved even when the zoom did not change.
			tr.SaveRunTimeSettings();
			if (backtocode)
			{
				// The factor is formatted to one decimal under culture 127, which finally
				// restores, and is sent as a call to the control's Zoom.
				CultureInfo ci = (CultureInfo)Thread.CurrentThread.CurrentCulture.Clone();
				try
				{
					Thread.CurrentThread.CurrentCulture = new CultureInfo(127);
					string varName = GetControlJsVarName(tr);
					string sZoom = varName + ".Zoom(" + tr.Zoom.Factor.ToString("F1") + ");";
					cp.AddContentObject("", null, sZoom);
				}
				finally
				{
					Thread.CurrentThread.CurrentCulture = ci;
				}
			}
			return backtocode;
		}
	}
}
