/*
 * Lays out a tree diagram of POTreeNode roots and exports it as SVG, HTML or a zip bundle.
 * GetObjectData loads the data through the base class. It then runs PerformLayout, which assigns
 * node coordinates in horizontal or vertical orientation and sets the overall Width and Height.
 * Last, RestoreRunTimeSettings reapplies the saved selection and zoom. The single selection lives
 * in selectedNode and can be set by node id, by reference or from a client event payload; it is
 * persisted with the zoom factor under a hash key of this object. GetHtml wraps the converter's
 * SVG in a standalone page, and CreateZipArchive bundles that page with the node pictures.
 */
using Newtonsoft.Json.Linq;
using QuanoLix;
using AlfaCore;
using MibeNor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using PrideRen.Html;


namespace PrideRen
{
    /// <summary>
    /// The fields ms and zoom used below are not declared here, so they come from
    /// AlfaPresentationObject.
    /// </summary>
    public class AlfaPresentationTreeDiagram : AlfaPresentationObject
    { 
 

        private float width;
		private float height;
		/// <summary>
		/// This gap is part of the horizontal padding that CalculateLabelledNodeRectangleSize adds
		/// around measured label text, next to the 22-pixel icon.
		/// </summary>
		private const float DefautlIconToTextSpace = 4f;
		internal float IconToTextSpace { get { return DefautlIconToTextSpace; } }

		private float cr = 8; // circle radius
		/// <summary>
		/// In horizontal layout this is the distance between leaf rows; in vertical layout it is
		/// the distance between levels.
		/// </summary>
		private float rh = 50; // row height
		/// <summary>
		/// In horizontal layout this is the distance between levels; in vertical layout it is the
		/// distance between leaf columns.
		/// </summary>
		private float rw = 100; // row width
		private float margin = 20.5f;

		private Color backColor = Color.Transparent;
		/// <summary>
		/// Each root's subtree is laid out as its own band: stacked downward in horizontal mode and
		/// placed side by side in vertical mode.
		/// </summary>
		private List<POTreeNode> rootNodes = new();
		private bool bDrawVertical;
		private bool bCaptionsVertical;

		/// <summary>
		/// Null means nothing is selected, and GetSelection then returns an empty array.
		/// </summary>
		POTreeNode selectedNode;

		public AlfaPresentationTreeDiagram(AlfaModelSource aMS, AlfaGlobalVars aGlobals, string anId) : base(aMS, aGlobals, anId) { }

        public AlfaPresentationTreeDiagram(AlfaView aView, AlfaControl aControl) : base(aView, aControl) { }

        public float NodeRadius
		{
			get { return cr; }
			set { cr = value; }
		}

		public float NodeSpaceVert
		{
			get { return rh; }
			set { rh = value; }
		}

		public float NodeSpaceHorz
		{
			get { return rw; }
			set { rw = value; }
		}

		public float Margin
		{
			get { return margin; }
			set { margin = value; }
		}

		public float Width
		{
			get { return width; }
			set { width = value; }
		}

		public float Height
		{
			get { return height; }
			set { height = value; }
		}

		public Color BackColor
		{
			get { return backColor; }
			set { backColor = value; }
		}

		public List<POTreeNode> RootNodes => rootNodes;

		public POTreeNode SelectedNode
		{
			get { return selectedNode; }
			set { selectedNode = value; }
		}

		public bool DrawVertical
		{
			get { return bDrawVertical; }
			set { bDrawVertical = value; }
		}

		public bool CaptionsVertical
		{
			get { return bCaptionsVertical; }
			set { bCaptionsVertical = value; }
		}

		public override bool IsEmpty()
		{
			return rootNodes.Count == 0;
		}

		public override void Clear()
		{
			base.Clear();
			rootNodes.Clear();
		}

		/// <summary>
		/// Returns at most one reference. The array is empty when nothing is selected or the
		/// selected node's reference is empty.
		/// </summary>
		public override AlfaRefArray GetSelection()
		{
			AlfaRefArray refS = new AlfaRefArray();
			if (selectedNode != null && !selectedNode.Reference.IsEmpty)
			{
				refS.Add(selectedNode.Reference);
			}

			return refS;
		}

		/// <summary>
		/// Always returns an empty array, so toolbar enabling receives no selection categories from
		/// this diagram.
		/// </summary>
		public override POSelectionArray GetSelectionWithCategoryForEnablingToolbarButtons() 
        {
            return new POSelectionArray();
		}

        /// <summary>
        /// An unknown id makes FindNodeById return null, which clears the selection; listeners are
        /// notified in either case.
        /// </summary>
        public void SetSelection(int aNodeId)
        {
            this.selectedNode = FindNodeById(aNodeId);      
			OnSelectionCommited();      
        }

        /// <summary>
        /// Only the first reference is used; an empty array clears the selection.
        /// </summary>
        public override void SetSelection(AlfaRefArray aSel)
		{
			if (aSel.Count == 0)
			{
				selectedNode = null;
			}
			else
			{
				selectedNode = FindNodeByRef(aSel[0]);
			}

			OnSelectionCommited();
		}

		/// <summary>
		/// Persists right after selecting, so a later RestoreRunTimeSettings picks the same node
		/// again.
		/// </summary>
		public void SetClientSelection(AlfaPresentationManager pm, int anId)
		{
			SetSelection(anId);
			SaveRunTimeSettings();
		}

		/// <summary>
		/// Roots are searched in list order, and the first root whose subtree returns a match wins.
		/// </summary>
		public POTreeNode FindNodeById(int anId)
		{
			for (int i = 0; i < rootNodes.Count; i++)
			{
				POTreeNode node = rootNodes[i].FindNodeById(anId);
				if (node != null)
				{
					return node;
				}
			}

			return null;
		}

		public POTreeNode FindNodeByRef(AlfaReference aRef)
		{
			for (int i = 0; i < rootNodes.Count; i++)
			{
				POTreeNode node = rootNodes[i].FindNodeByRef(aRef);
				if (node != null)
				{
					return node;
				}
			}

			return null;
		}

		/// <summary>
		/// Layout must follow the base data load, and the restore must follow both, because the
		/// saved node id is resolved against the freshly built tree.
		/// </summary>
		public override bool GetObjectData()
		{
			bool bRet = base.GetObjectData();
			PerformLayout();
			RestoreRunTimeSettings();
			return bRet;
		}

		/// <summary>
		/// The selection is stored as an invariant-culture id string, or as null when nothing is
		/// selected, so a restore clears it.
		/// </summary>
		public override void SaveRunTimeSettings()
		{
			String objectId = POWebSettings.CreateHashKey(this);

			POWebSettings m_settings = (POWebSettings)ms.Solution.GetSettings(objectId);
			if (m_settings is null)
			{
				m_settings = new POWebSettings();
			}
			m_settings.SelectedItem = selectedNode?.Id.ToString(CultureInfo.InvariantCulture);

			m_settings.ZoomFactor = zoom.Factor;
		
			ms.Solution.SetSettings(objectId, m_settings);
		}

		public override void RestoreRunTimeSettings()
		{
			// The selection is cleared first, so missing settings or an id that will not parse
			// leave nothing selected. Zoom is restored only when settings exist.
			selectedNode         = null;
			String objectId      = POWebSettings.CreateHashKey(this);
			POWebSettings m_settings = (POWebSettings)ms.Solution.GetSettings(objectId);
			if (m_settings is null)
				return;

			if (!String.IsNullOrEmpty(m_settings.SelectedItem))
			{
				if (int.TryParse(m_settings.SelectedItem, out int nodeId))
				{
					SetSelection(nodeId);
				}
			}

			zoom.Factor          = m_settings.ZoomFactor;
		}

		public void PerformLayout()
		{
			if (bDrawVertical)
			{
				PerformLayoutVert();
				return;
			}
			PerformLayoutHor();
		}

		/// <summary>
		/// Leaves get successive rows from the top, and their X comes from their level. The
		/// diagram's width is the widest root band, and its height is the sum of the band heights.
		/// </summary>
		private void PerformLayoutHor()
		{
			width = 0;
			height = 0;

			float top = this.margin;
			int curOffset = 0;
			for (int rn = 0; rn < rootNodes.Count; rn++)
			{
				POTreeNode curNode = rootNodes[rn];
				List<POTreeNode> endNodes = new List<POTreeNode>();
				curNode.GetAllEndNodes(endNodes);

			    if (curNode.RenderType == AlfaGuiScheme.RenderType.Label_as_Node)
	            {
					CalculateLabelledNodeRectangleSize(curNode);
				}

				// Example: if GetMaxLevel(0) returns 2, numLevel is 4, and with defaults curWidth
				// = 100*3 + 20.5*2 + 100 = 441.
				int numLevel = curNode.GetMaxLevel(0) + 1 + 1;
				float curWidth = rw * (numLevel - 1) + this.margin * 2 + rw;
				// Band height is one row per leaf; for example, 5 leaves give 5 * 50 = 250.
				float curHeight = rh * endNodes.Count;

                if (curNode.RenderType == AlfaGuiScheme.RenderType.Label_as_Node)
                {
                    // Every node in a labelled tree shares one rectangle, so the root's
                    // NodeAsLabelRect stands for all of them. NodeSpaceVert returns rh, so each
                    // leaf is counted as rect height plus 2 * rh.
                    curWidth = this.rw*(numLevel-1) + this.margin* 2 + this.rw + curNode.NodeMaxWidth * (numLevel - 1); ;
                    curHeight = curNode.NodeAsLabelRect.Height * endNodes.Count + this.rh * endNodes.Count + this.NodeSpaceVert* endNodes.Count;
                }

                this.width = Math.Max(this.width, curWidth);
				this.height += curHeight;

				for (int en = 0; en < endNodes.Count; en++)
				{
					POTreeNode node = endNodes[en];
					// Example with defaults: a leaf at Level 2 gets X = 100*2 + 20.5 = 220.5.
					node.X = rw * (node.Level) + this.margin;
					// Adding rh/2 centres the leaf in its row. top is not reset between roots, so
					// each root's leaves continue below the previous band.
					node.Y = top + this.rh / 2;
					if (curNode.RenderType == AlfaGuiScheme.RenderType.Label_as_Node)
					{
						top += node.NodeAsLabelRect.Height + this.NodeSpaceVert;
					}
					else
					{
						top += rh;
					}
				}
                // curOffset is passed by reference and shared across roots, so each root continues
                // from where the previous one stopped.
                curNode.CalculatePosition(ref curOffset);

			}

			// The margin is added once above and once below, after all bands have been summed.
			this.height += this.margin * 2;
		}

		/// <summary>
		/// Mirrors the horizontal layout with the axes swapped: here top is the running X cursor
		/// across leaf columns, and Y comes from the level.
		/// </summary>
		private void PerformLayoutVert()
		{
			width = 0;
			height = 0;

			float top = margin;
			int curOffset = 0;
			for (int rn = 0; rn < rootNodes.Count; rn++)
			{
				POTreeNode curNode = rootNodes[rn];
				List<POTreeNode> endNodes = new List<POTreeNode>();
				curNode.GetAllEndNodes(endNodes);

                if (curNode.RenderType == AlfaGuiScheme.RenderType.Label_as_Node)
                {
                    CalculateLabelledNodeRectangleSize(curNode);
                }
				int numLevel = curNode.GetMaxLevel(0) + 1 + 1;

                float curHeight = rh * (numLevel - 1) + margin * 2 + rh;
                float curWidth = rw * endNodes.Count;
                if (curNode.RenderType == AlfaGuiScheme.RenderType.Label_as_Node)
                {
                    // For labelled trees, each level gap also includes one label-rectangle height,
                    // and each leaf column includes the rectangle width plus NodeSpaceHorz.
                    curHeight = rh * (numLevel - 1) + this.margin * 2 + rh + (numLevel-1) * curNode.NodeAsLabelRect.Height;
                    curWidth = rw * endNodes.Count + endNodes.Count* curNode.NodeAsLabelRect.Width + this.NodeSpaceHorz * endNodes.Count;
                }
                height = Math.Max(height, curHeight);
				width += curWidth;

				for (int en = 0; en < endNodes.Count; en++)
				{
					POTreeNode node = endNodes[en];
					node.Y = rh * (node.Level) + this.margin;
					node.X = top + rw / 2;
                    if (curNode.RenderType == AlfaGuiScheme.RenderType.Label_as_Node)
                    {
						top += node.NodeAsLabelRect.Width + this.NodeSpaceHorz;
                    }
                    else
                    {
                        top += rw;
                    }                   
                }
                curNode.CalculatePositionVert(ref curOffset);
            }

			// The outer margin is added to the summed width only after all roots are placed.
			this.width += margin * 2;
		}

		/// <summary>
		/// Measures the text of every node in aNode's tree in an 11-pixel regular app font. It
		/// keeps the largest width and height, enforces a floor of 120x50, adds back padding and
		/// icon space, and gives all of these nodes that same rectangle.
		/// </summary>
		public void CalculateLabelledNodeRectangleSize(POTreeNode aNode)
        {
			int pixelIconSize = 22;

            TextAttributes pAttrs = new TextAttributes(this.ms.GuiScheme.AppFont.Name, 11, FontStyle.Regular, Color.Gray);
            pAttrs.VerAlign = VerAlignment.Top;
            pAttrs.HorAlign = HorAlignment.Left;


            using(StringFormat pStringFormat = pAttrs.CreateStringFormat())
            using(TextMeasuringInBox pMeasuringInBox = new TextMeasuringInBox {
	            CenterForSmallOnly   = false,
	            EllipsisLayout 	     = true,
	            BaseLinePosition 	 = false,
	            ExtendLastLine 		 = false,
	            UseFontHeight 		 = true,
	            UseSvgCenterAlignment = false 
            })
            using(Font pFont = pAttrs.CreateFont(GraphicsUnit.Pixel))
            {
                List<List<TextMeasuring.StringRectangleObject>> textLines = new List<List<TextMeasuring.StringRectangleObject>>();
                float curHeight = 0;
                float curWidth  = 0;

                // Example: with nodePadding 5, horAddition = 22 + 10 + 4 = 36 and verAddition =
                // 10. Measured text of 80x14 is raised to 120x50, giving a 156x60 rectangle.
                float horAddition = (pixelIconSize + aNode.nodePadding * 2 + IconToTextSpace);
                float verAddition = (aNode.nodePadding * 2);
                var bounds = new RectangleF(0, 0, aNode.NodeMaxWidth - horAddition, aNode.NodeMaxHeight - verAddition);
                
                List<POTreeNode> allNodes = new List<POTreeNode>();
                aNode.GetAllNodes(allNodes);
                // aNode is appended so it is measured and sized together with the nodes that
                // GetAllNodes collects.
                allNodes.Add(aNode);

                for(int i = 0; i < allNodes.Count; i++)
                {
                    var lines = pMeasuringInBox.LayoutString(allNodes[i].Text, pFont, pStringFormat, bounds);
                    // Text that yields no lines adds nothing, but the 120x50 floor still applies.
                    if(lines.Count > 0)
                    {
                        RectangleF res = lines[0].Rectangle;

                        // The line rectangles are unioned, so the node's size covers all of its
                        // wrapped lines.
                        foreach(var subRes in lines.Skip(1).Select(res => res.Rectangle))
                            res = RectangleF.Union(res, subRes);

	                    curWidth  = Math.Max(curWidth , res.Width);
                        curHeight = Math.Max(curHeight, res.Height);
                    }
                }

                curHeight = Math.Max(curHeight, 50);
                curWidth  = Math.Max(curWidth , 120);

                bounds = new RectangleF(0, 0, curWidth + horAddition, curHeight + verAddition);
                for (int i = 0; i < allNodes.Count; i++)
                {
                    allNodes[i].NodeAsLabelRect = bounds;
                }
            }
        }

        public bool ZoomIn()
        {
            return this.zoom.ZoomIn();
        }

        public bool ZoomOut()
        {
           return this.zoom.ZoomOut();
        }

        public bool ResetZoom()
        {
		    return this.zoom.ResetZoom();
        }

        /// <summary>
        /// When zoom.ZoomTo rejects the factor, an out-of-range value is clamped to Min or Max. A
        /// rejected factor inside the range leaves the zoom unchanged. The method returns true in
        /// every case.
        /// </summary>
        public bool ZoomTo(float aFactor)
        {
            if (!this.zoom.ZoomTo(aFactor))
            {
				if (aFactor < this.zoom.Min)
				{
					this.zoom.Factor = this.zoom.Min;
				}
				else if (aFactor > this.zoom.Max)
				{
					this.zoom.Factor = this.zoom.Max;
                }           
            }
			return true;
        }


		/// <summary>
		/// A selected node with a View name turns navigation into opening that HTML diagram view
		/// for the node's reference. In all other cases the base class handles the event, with the
		/// reference already set when a node is selected.
		/// </summary>
		public override void PreprocessNavigationEvent(AlfaActionInfo anInfo)
		{	
			if (selectedNode != null)
			{
				anInfo.Reference = selectedNode.Reference;
				if (!String.IsNullOrEmpty(selectedNode.View))
				{
					anInfo.View = selectedNode.View;
					anInfo.SetOperation(ButtonOperation.OpenHTMLDiagramView);
					return;
				}
			}

			base.PreprocessNavigationEvent(anInfo);
		}


		public void CreateSVG(HtmlGenericControl anSvg)
		{
			using (PresentationTreeDiagramConverter pConv = new PresentationTreeDiagramConverter(this, null))
			{
				pConv.CreateSVG(anSvg);
			}

		}

       
		/// <summary>
		/// Walks the tree breadth-first, using the list as a queue with a read index so nothing is
		/// removed. It stops at the first node that has a Picture; an empty tree returns false.
		/// </summary>
		public bool DoesNeedZipping()
		{
			bool bRes                    = false;
			List<POTreeNode> nodeStackBFS = new List<POTreeNode>();
			int curNodeInStackIndex = 0;
			for (int rn = 0; rn < rootNodes.Count; rn++)
			{
				nodeStackBFS.Add(rootNodes[rn]);
			}

			while (nodeStackBFS.Count > curNodeInStackIndex)
			{
				POTreeNode curNode = nodeStackBFS[curNodeInStackIndex];
				curNodeInStackIndex++; 
				if (!String.IsNullOrEmpty(curNode.Picture))
				{
					bRes = true;
					break;
				}

				for (int i = 0; i < curNode.Nodes.Count; i++)
				{
					nodeStackBFS.Add(curNode.Nodes[i]);
				}
			}

			return bRes;
		}	

		/// <summary>
		/// Uses the same breadth-first walk as DoesNeedZipping and appends ".png" to each picture
		/// name.
		/// </summary>
		public AlfaStrArray GetImageFileNames()
		{
			AlfaStrArray images = new AlfaStrArray();
			List<POTreeNode> nodeStackBFS = new List<POTreeNode>();
			int curNodeInStackIndex = 0;
			for (int rn = 0; rn < rootNodes.Count; rn++)
			{
				nodeStackBFS.Add(rootNodes[rn]);
			}
				
			while (nodeStackBFS.Count > curNodeInStackIndex)
			{
				POTreeNode curNode = nodeStackBFS[curNodeInStackIndex];
				curNodeInStackIndex++;			
				if (!String.IsNullOrEmpty(curNode.Picture))
				{
					images.Adjoin(curNode.Picture + ".png");
				}

				for (int i = 0; i < curNode.Nodes.Count; i++)
				{
					nodeStackBFS.Add(curNode.Nodes[i]);
				}
			}

			return images;
		}	

		public void CreateZipArchive(string zipFileName)
		{
			 
            // The counter makes the temporary page name unique for each call.
            String tmpFile   = Path.Combine(AlfaRunTimeEnv.TmpPhysicalPath, "treeDiagram" + AlfaRunTimeEnv.GetCounterAsString() + ".html");
			AlfaStrArray fileList    = new AlfaStrArray();
			String content   = GetHtml();
			// Removes the small-icons path, with backslashes turned into forward slashes, from
			// image URLs so they match the bare file names added to the archive.
			content = content.Replace( AlfaRunTimeEnv.SmallIconsPath.Replace("\\", "/"), "");

			FileInfo fInfo = new FileInfo(tmpFile);
			StreamWriter writer = new StreamWriter(fInfo.Create(), System.Text.Encoding.UTF8);
			writer.Write(content);
			writer.Flush();
			writer.Close();

			// fileList collects every file to zip, and the finally block deletes exactly these
			// files afterwards.
			fileList.Add(tmpFile);

			try
			{
			AlfaStrArray images   = GetImageFileNames();
			for (int i = 0; i < images.Count; i++)
			{
				String imageName = images[i];
				String srcPath   = Path.Combine(AlfaRunTimeEnv.SmallIconsPhysPath, imageName);
				String destPath  = Path.Combine(AlfaRunTimeEnv.WebRuntimePhysDir, imageName);
				// Each image is copied, overwriting any existing file, into the web runtime
				// directory before zipping.
				File.Copy(srcPath, destPath, true);
				fileList.Add(destPath);
			}

		    ZipUtils.UpdateZipFile(zipFileName, fileList.GetAsArray(), false, "", null);
			}
			finally
			{
			// Runs even when a copy or the zip step throws, so the temporary page and every image
			// copied so far are removed.
			for (int i = 0; i < fileList.Count; i++)
				File.Delete(fileList[i]);
			}
		}

		public string GetHtml()
		{
			String html 	= "<!DOCTYPE html>" + Environment.NewLine;
			html +=        "<html>" + Environment.NewLine;
			html +=								"<head>" + Environment.NewLine;
			html += 											"<title>" + Name + "</title>" + Environment.NewLine;

		    html += "<style type=\"text/css\">" + Environment.NewLine;
		    // A filter summary is added only when IncludeFilterSummary is set and a View exists;
		    // its style goes into the head and its content before the diagram.
		    AlfaViewSummary summary = this.IncludeFilterSummary && View != null ? View.GetViewSummary(false) : null;

			// Node and link text colours come from the scheme's AppFontColor at the time of the
			// call.
			html += @"

body {
	margin: 0px 0px 0px 0px;
	overflow: visible;
}
tree_dgrm_svg {
    font-size: 11px;
}

.tree_dgrm_node {
    font-size: 11px;
    font-weight: normal;
    cursor: pointer;
}

    .tree_dgrm_node:hover {
        fill: gold;
        stroke-width: 3;
        stroke: red;
        opacity: 0.5;
    }

.tree_dgrm_node_txt {
    fill:" + ColorTranslator.ToHtml(ms.GuiScheme.AppFontColor) + @";
    font-size: 11px;
    font-weight: normal;
}

.tree_dgrm_attr_txt {
    fill: #bb3842;
    font-size: 10px;
    font-weight: normal;
    fill: darkred;
}

.tree_dgrm_link_txt {
    fill:" + ColorTranslator.ToHtml(ms.GuiScheme.AppFontColor) + @";
    font-size: 10px;
    font-weight: normal;
}

.tree_dgrm_selector {
    stroke: Black;
    fill: none;
    stroke-width: 3;
    cursor: pointer;
}";
			html +=	"</style>" + Environment.NewLine;
			html += summary != null ? summary.GetSummaryStyleForWebPrint() + Environment.NewLine : "";
			html +=							"</head>" + Environment.NewLine;
			html +=	"<body>" + Environment.NewLine;

			if (summary != null)
			{
				html += summary.GetSummaryContentForWebPrint() + Environment.NewLine;
			}

			html += "<div style=\"overflow:visible;background-color:" + ColorTranslator.ToHtml(backColor) + "\"> " + Environment.NewLine;
			HtmlGenericControl svg = new HtmlGenericControl("svg");
			using (PresentationTreeDiagramConverter pConv = new PresentationTreeDiagramConverter(this, null))
			{
				pConv.CreateSVG(svg);
			}

			// The SVG is rendered into memory as UTF-8. Position must be reset to 0 before
			// reading, because writing leaves it at the end and ReadToEnd would return nothing.
			MemoryStream memStream = new MemoryStream(1024);
			TextWriter wr = new StreamWriter(memStream, System.Text.Encoding.UTF8);
			svg.RenderHtml(wr);
			wr.Flush();

			StreamReader rd = new StreamReader(memStream, System.Text.Encoding.UTF8);
			memStream.Position = 0;
			html += Environment.NewLine + rd.ReadToEnd() + Environment.NewLine;

			memStream.Close();

			html += "</div>" + Environment.NewLine;
			html +=	"</body>" + Environment.NewLine;
			html += "</html>" + Environment.NewLine;

			return html;
		}

        /// <summary>
        /// Adds PPTX and PDF to the image formats, each as a translated label, a bar, then the
        /// extension.
        /// </summary>
        protected override AlfaStrArray GetExportFormatTypes() 
        {	
            AlfaStrArray types  = AlfaImage.GetExportImageTypes();
            types.Add(Tr.Translate("PPTX") + @"|.pptx");
            types.Add(Tr.Translate("PDF") + @"|.pdf");
            return types;
        }

        public override IWebExportAware GetWebExportSettings() 
        {			 
            // Uses the as operator, so the result is null when this object does not implement
            // IWebExportAware.
            return this as IWebExportAware; 
        }

		/// <summary>
		/// A null payload returns (false, Empty). Otherwise an integer "nodeid" takes priority, and
		/// a "result" reference string is the fallback; an empty reference leaves the selection
		/// unchanged.
		/// </summary>
		public override (bool, AlfaReference) PreprocessRedirectedToButtonEvent(PresentationEvent ev, AlfaPresentationManager aPm, AlfaButton anAssociatedButton)
		{
			if (ev.EventPayload == null)
				return (false, AlfaReference.Empty);

			int? result = ((JToken)ev.EventPayload).Value<int?>("nodeid");
			if(result.HasValue) 
			{ 
				SetSelection(result.Value);
			} else 
			{
				AlfaReference oid =  new AlfaReference(((JToken)ev.EventPayload).Value<string>("result"));
				if(!AlfaReference.IsNullOrEmpty(oid))
				{
					SetSelection(new AlfaRefArray(oid));
				}
			}

			// Settings are saved on every non-null payload, and the returned reference is the
			// current selection, or Empty when nothing is selected.
			SaveRunTimeSettings();

			AlfaReference refS = GetSelection().FirstOrDefault() ?? AlfaReference.Empty;
			return (true, refS);
		}
	}
}
