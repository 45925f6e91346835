/*
 * Converts a diagram object model into a DGraph presentation model of nodes, edges, labels, ports,
 * templates and per-item data, with every model coordinate multiplied by pxmm. Create calls Init
 * to set the build mode, interaction dictionaries and image folders, then GetGraph, then
 * DownloadIDocImages to save the images that GetImagePath gathered in imageRenderInfo. GetGraph
 * converts non-link objects first, recording each DNode by UniqueId, and only then converts links,
 * because CreatePort looks nodes up in that record. The instance holds state across calls: nodes,
 * templates and ports are reset per build, while BData, LoadedTemplates and imageRenderInfo are
 * not. Style and text values are written only where they differ from the D* defaults.
 */
using System;
using System.Drawing;
using System.IO;

using QuanoLix;
using QuanoLix.Utilities;
using System.Collections.Generic;
using AlfaCore;
using MibeNor.Model.Response.AlfaControlModels.Diagram;
using System.Drawing.Drawing2D;
using ObdaLix;
using System.Linq;
using Microsoft.Extensions.Options;
using System.Drawing.Text;
using MibeNor.Model.Configuration;
using QuanoLix.Cryptography;
using MibeNor.Model.Response;
using PrideRen.Infrastructure;
using AlfaCore.Extensions;
using AlfaCore.Infrastructure;


    namespace PrideRen.NextGen.PresentationModelFactories;

    internal class DiagramModelFactory : BasePresentationFactory
    {
        private readonly IAlfaPresentationManagerAccessor _pmAccessor;
        private readonly IRuntimePathManager _runtimePathManager;

        private readonly BriritorRuntimeOptions _runtimeOptions;
        /// <summary>
        /// Model source taken from the base class's presentation manager once, in the constructor.
        /// DownloadIDocImages does nothing while it is null, and GetGraph passes it on to look up
        /// the application font family.
        /// </summary>
        private AlfaModelSource ms;
        /// <summary>
        /// Template names the caller already holds. The end-of-build template pass in GetGraph
        /// skips every name found here. The second Create overload replaces the whole dictionary,
        /// and CreateDesignTemplates adds each toolbox template name it builds.
        /// </summary>
        public Dictionary<string, string> LoadedTemplates { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Default style values. The Get*Attributes and GetNodeStyle methods compare against these
        /// and leave a property unset when the model value equals the default.
        /// </summary>
        private DBrush defBrush = DBrush.Default;
        private DPenAttributes defPen = DPenAttributes.Default;
        private DTextAttributes defText = DTextAttributes.Default;
		private DNodeStyle defNodeStyle = DNodeStyle.Default;
		/// <summary>
		/// Maps a model object's UniqueId to the DNode built for it in the current GetGraph call.
		/// Filled by the first object pass and read by CreatePort in the second. Dictionary.Add
		/// throws on a repeated id, so each UniqueId may appear once per build.
		/// </summary>
		private Dictionary<int,DNode> nodes = new Dictionary<int, DNode>();
        /// <summary>
        /// Set of template source strings met during a build, with each key equal to its value.
        /// User items and user links add their Source here, and GetGraph turns every entry not in
        /// LoadedTemplates into a DTemplate.
        /// </summary>
        private Dictionary<string,string> templates = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by the owning node's UniqueId. The graph's Data refers to this same dictionary
        /// rather than a copy, and GetGraph does not clear it, so entries from earlier builds on
        /// this instance stay.
        /// </summary>
        private Dictionary<int, Dictionary<string, object>> BData = new Dictionary<int, Dictionary<string, object>>();  // Item Data of User Items
        /// <summary>
        /// It is replaced with a new list at the start of each GetGraph.
        /// </summary>
        private List<DPort> ports = new List<DPort>();                                                                  // Ports for sketch links
        /// <summary>
        /// Chosen in Init. It decides whether invisible objects are skipped, whether design
        /// templates are built and how the semantic flag is computed in GetObjectFlags.
        /// </summary>
        public BuildMode Mode;
        /// <summary>
        /// Holds the active-area and tooltip lookups. Init replaces it with the diagram's own
        /// dictionaries when a diagram is given, otherwise the previous value stays.
        /// </summary>
        private QuanoLix.AlfaDiagram.InteractionDictionaries IDicts = new QuanoLix.AlfaDiagram.InteractionDictionaries();

        /// <summary>
        /// Carries the virtual image folders set in Init and collects the images that GetImagePath
        /// adjoins during a build; DownloadIDocImages saves whatever is collected.
        /// </summary>
        private NodeImageRenderInfo imageRenderInfo = new NodeImageRenderInfo();
        /// <summary>
        /// Scale from model units to client units. Every rectangle, point, size and distance sent
        /// to the client is multiplied by it, so a 40 by 20 box becomes 160 by 80.
        /// </summary>
        private int pxmm = 4;

        public NodeImageRenderInfo ImageRenderInfo => imageRenderInfo;

        /// <summary>
        /// The model source is read here once; a later change of the presentation manager's model
        /// source is not seen by this instance.
        /// </summary>
        public DiagramModelFactory(IAlfaPresentationManagerAccessor pmAccessor,
            IRuntimePathManager runtimePathManager, IOptions<BriritorRuntimeOptions> rtOptions): base(pmAccessor)
        {
            _pmAccessor = pmAccessor;
            _runtimePathManager = runtimePathManager;
            _runtimeOptions = rtOptions.Value;
            ms = this.pm.ModelSource;
        }

        /// <summary>
        /// Builds the whole diagram. Init must run first because GetGraph reads Mode and IDicts,
        /// and images are saved only after GetGraph has collected them.
        /// </summary>
        public DGraph Create(QuanoLix.AlfaDiagram aDiagram, BuildMode aMode)
        {
            Init(aDiagram, aMode);
            DGraph ag = GetGraph(aDiagram);
            
            DownloadIDocImages();

            return ag;
        }

        /// <summary>
        /// Builds only the given objects. loadedTemplates is set after Init and before GetGraph, so
        /// templates it names are not rebuilt. An empty but non-null objects array yields a sized
        /// graph with no items, and the images are still saved.
        /// </summary>
        public DGraph Create(QuanoLix.AlfaDiagram aDiagram, AlfaDiagramObjectArray objects, Dictionary<string, string> loadedTemplates, BuildMode aMode)
        {
            Init(aDiagram, aMode);
            LoadedTemplates = loadedTemplates;

            DGraph ag = GetGraph(aDiagram, objects);

            DownloadIDocImages();

            return ag;
        }

        /// <summary>
        /// Prepares per-build state. Mode defaults to DiagramRender. A null diagram leaves IDicts
        /// as it was while the image folder paths are still reset.
        /// </summary>
        public void Init(QuanoLix.AlfaDiagram aDiagram, BuildMode aMode = BuildMode.DiagramRender)
        {
            this.Mode = aMode;

            if (aDiagram != null)
            {
                IDicts = aDiagram.IDicts;
            }

            imageRenderInfo.SmallIconPath = _runtimePathManager.GetSmallIconsVirtualFolderPath();
            imageRenderInfo.LargeIconPath = _runtimePathManager.GetLargeIconsVirtualFolderPath();
            imageRenderInfo.FreeIconPath  = _runtimePathManager.GetFreeIconsVirtualFolderPath();
			// Doc images and static images share the temp folder's virtual path.
			imageRenderInfo.DocImagePath = _runtimePathManager.GetTempFolderVirtualPath();
			imageRenderInfo.StaticImagePath = _runtimePathManager.GetTempFolderVirtualPath();
                
            // A gallery SVG icon path is requested only to take its directory. The file name part
            // is dropped by GetDirectoryName.
            var imageFile = _runtimePathManager.GetGalleryIconVirtualPath("XXX", AlfaIconType.SVG);
            var SVGIconPath = Path.GetDirectoryName(imageFile);
            if (SVGIconPath != null)
            {
                // The directory is turned into a URL-style prefix: backslashes become slashes and
                // a trailing slash is added, so "a\b" becomes "a/b/". If the directory is null the
                // SVG path keeps its earlier value.
                imageRenderInfo.SVGIconPath = SVGIconPath.Replace('\\', '/') + "/";
            }
            
        }

        private string ConvertBackslash(string aString)
        {
            return aString.Replace("\\", "/");
        }

        /// <summary>
        /// Saves the images collected during the last build into the temp folder's physical path as
        /// doc images and returns their names. It returns an empty array when there is no model
        /// source or no collected image.
        /// </summary>
        public AlfaStrArray DownloadIDocImages()
        {
            if (this.ms != null)
            {
                if (this.ms != null && this.imageRenderInfo.Images != null && this.imageRenderInfo.Images.Count > 0)
                {
                    string aTargetFolder = _runtimePathManager.GetTempFolderPhysicalPath();
                    AlfaStrArray names = this.ms.ImageManager.SaveNodeImages(this.imageRenderInfo.Images, aTargetFolder, QuanoLix.NodeImage.ImageType.DocImage, true);

                    return names;
                }
            }
            return new AlfaStrArray();
        }

        /// <summary>
        /// Returns null for a null diagram. Otherwise it resets the per-build collections, converts
        /// the chosen objects in two passes, adds templates, ports and item data and returns the
        /// graph. When objects is null the whole diagram is used.
        /// </summary>
        public DGraph GetGraph(QuanoLix.AlfaDiagram aDiagram, QuanoLix.AlfaDiagramObjectArray objects = null)
        {
            if (aDiagram == null)
            {
                return null;
            }

            // Per-build collections are emptied here. ports gets a new list rather than Clear, so
            // a list handed to an earlier graph keeps its contents.
            nodes.Clear();
            templates.Clear();
            this.ports = new List<DPort>();

            // Index of every object in the diagram's full object list. It becomes each node's,
            // edge's and label's ZN, also when only a subset is built, so a subset keeps its place
            // in the full order.
            Dictionary<int, int> nodeIndexByID = new();

            for (int i=0;i<aDiagram.Objects.Count;i++)
            {
                QuanoLix.AlfaDiagramObject o = aDiagram.Objects[i];
                nodeIndexByID[o.UniqueId] = i;
            }

            // The graph starts with empty lists. Data refers to BData itself, and Ports is
            // replaced later only when ports were made.
            DGraph g = new DGraph()
            {
                Nodes = new List<DNode>(),
                Edges = new List<DEdge>(),
                Ports = new List<DPort>(),
                Labels = new List<DLabel>(),
                Data = this.BData,
                Templates = new List<DTemplate>(),
                AppFontFamily = AlfaPresentationDiagramEditor.GetAppFontFamily(this.ms),
                PXMM = this.pxmm
            };


            // Size and settings are set before the early return below, so even a build with no
            // objects reports the diagram's size and settings.
            SetGraphSize(g, aDiagram);
            g.Settings = AlfaPresentationDiagramEditor.GetDiagramSettings(aDiagram, true, pxmm);

            // An empty but non-null subset returns at once, without design templates or items. A
            // null subset stands for all objects in the diagram.
            if (objects != null && objects.Count == 0)
            {
                return g;
            }

            if (objects == null)
            {
                objects = aDiagram.Objects;
            }

            // Design templates are built only in DiagramDesign, ShapeTemplateDesign and
            // WFDiagramDesign, the modes other than DiagramRender and DiagramDesignInteraction.
            if (this.Mode != BuildMode.DiagramDesignInteraction && this.Mode != BuildMode.DiagramRender)
            {
                CreateDesignTemplates(aDiagram, g);
            }

            // First pass: every non-link object. In DiagramRender mode invisible objects are
            // skipped; every other mode keeps them.
            foreach (QuanoLix.AlfaDiagramObject o in objects)
            {
                if (this.Mode != BuildMode.DiagramRender || o.Visible)
                {
                    if (!o.IsLink)
                    {
                        QuanoLix.AlfaDiagramNodeBase node;

                        // A text box attached to another object becomes a DLabel rather than a
                        // node and ends this iteration. An unattached text box falls through to
                        // the line and node checks below.
                        if (o is QuanoLix.AlfaDiagramTextBox)
                        {
                            QuanoLix.AlfaDiagramTextBox tb = (QuanoLix.AlfaDiagramTextBox)o;
                            if (tb.AttachedTo != null)
                            {
                                DLabel l = GetLabel(tb);
                                if (l == null)
                                {
                                    // GetLabel returns null only for a missing box or owner; such
                                    // a text box is dropped, not turned into a node.
                                    continue;
                                }
                                if (nodeIndexByID.TryGetValue(tb.UniqueId, out int zn))
                                {
                                    l.ZN = zn;
                                }
                                g.Labels.Add(l);

                                continue;
                            }
                        }

                        // Lines are checked before the general node base, so a line becomes a
                        // DNode built from its points and occupied rectangle rather than from a
                        // node shape.
                        if (o is QuanoLix.AlfaDiagramLine)
                        {
                            QuanoLix.AlfaDiagramLine ln = (QuanoLix.AlfaDiagramLine)o;
                            DNode dn = GetLineNode(ln);
                            if (dn != null)
                            {
                                if (nodeIndexByID.TryGetValue(ln.UniqueId, out int zn))
                                {
                                    dn.ZN = zn;
                                }
                                // Recording the node here lets CreatePort in the second pass find
                                // it by UniqueId.
                                nodes.Add(ln.UniqueId, dn);
                                g.Nodes.Add(dn);
                            }

                        }
                        else if ((node = o as QuanoLix.AlfaDiagramNodeBase) != null)
                        {
                            DNode dn = GetNode(node);
                            if (dn != null)
                            {
                                if (nodeIndexByID.TryGetValue(node.UniqueId, out int zn))
                                {
                                    dn.ZN = zn;
                                }
                                nodes.Add(node.UniqueId, dn);
                                g.Nodes.Add(dn);
                            }
                        }
                    }
                }
            }

            // Second pass: links, run after all nodes exist so that ports created for link ends
            // can name their owner nodes. The same visibility rule as the first pass applies.
            foreach (QuanoLix.AlfaDiagramObject o in objects)
            {
                if (this.Mode != BuildMode.DiagramRender || o.Visible)
                {
                    if (o.IsLink)
                    {
                        QuanoLix.AlfaDiagramLink link = o as QuanoLix.AlfaDiagramLink;
                        // GetEdge returns null for a link without both ends or with fewer than two
                        // points, and for an object that is a link but not an AlfaDiagramLink.
                        // Such links are left out of the graph.
                        DEdge e = GetEdge(link, nodes);
                        if (e != null && link != null)
                        {
                            if (nodeIndexByID.TryGetValue(link.UniqueId, out int zn))
                            {
                                e.ZN = zn;
                            }
                            g.Edges.Add(e);
                        }
                    }
                }
            }

            // Turns every template source met during the build into a DTemplate, except those the
            // caller already holds in LoadedTemplates. GetAsTemplate yields null when no toolbox
            // item is passed to it, and such a name adds nothing.
            if (templates.Count > 0)
            {
                if (g.Templates == null)
                {
                    g.Templates = new List<DTemplate>();
                }
                foreach (string s in templates.Keys)
                {
                    if (!this.LoadedTemplates.ContainsKey(s))
                    {
                        DTemplate t = CreateTemplate(aDiagram, s);
                        if (t != null)
                        {
                            g.Templates.Add(t);
                        }
                    }
                }
            }

            if (this.BData.Count > 0)
            {
                g.Data = this.BData;
            }

            // The graph takes the port list only when GetEdge made ports; otherwise the empty list
            // from the initializer stays.
            if (this.ports.Count > 0)
            {
                g.Ports = this.ports;
            }

            // For a subset build the nodes are in subset order, so they are sorted by ZN ascending
            // with null ZN last. For example ZN values 5, null and 2 end up as 2, 5, null. A full
            // build already follows the diagram's object order, which matches ZN. The subtraction
            // cannot overflow because ZN holds list indexes.
            if (objects != aDiagram.Objects)
            {
                g.Nodes.Sort((DNode o1, DNode o2) =>
                {
                    if (o1.ZN == null)
                    {
                        if (o2.ZN == null)
                        {
                            return 0;
                        }
                        return 1;
                    }
                    else
                    {
                        if (o2.ZN == null)
                        {
                            return -1;
                        }
                        return o1.ZN.Value - o2.ZN.Value;
                    }
                });
            }

            // Read after the edges are built, because CreatePort draws new ids from the diagram
            // and so raises this counter.
            g.IdCounter = aDiagram.UniqueIdCounter;

            return g;
        }

        /// <summary>
        /// GetClientSize turns the diagram's width and height, given in FormatSizeUnit, into client
        /// size with pxmm; the unit name is sent as a string.
        /// </summary>
        private void SetGraphSize(DGraph graph, QuanoLix.AlfaDiagram aDiagram)
        {
            var (dWidth, dHeight) = QuanoLix.AlfaDiagram.GetClientSize(aDiagram.Width, aDiagram.Height, aDiagram.FormatSizeUnit, pxmm);
            graph.Width = dWidth;
            graph.Height = dHeight;
            graph.SizeUnit = aDiagram.FormatSizeUnit.ToString();
        }

        /// <summary>
        /// Splits a source string into a diagram name and a design name, finds the matching toolbox
        /// item in the diagram and converts it with GetAsTemplate.
        /// </summary>
        private DTemplate CreateTemplate(QuanoLix.AlfaDiagram aDiagram, string aSource, bool bDesignedShape = false)
        {
            string diagramName = "", designName = "";
            QuanoLix.AlfaDiagramSource.ParseItemSourceString(aSource, ref diagramName, ref designName);
            QuanoLix.AlfaDiagram anItem = aDiagram.FindToolboxItem(diagramName, designName);
            return GetAsTemplate(anItem, aDiagram, bDesignedShape);
        }

        /// <summary>
        /// Builds a DNode from any node-like object: identity, flags, group, tooltip and reference
        /// first, then user-item extras, then geometry and style from the node shape, then pool
        /// data and active areas. Returns null for a null node.
        /// </summary>
        public DNode GetNode(QuanoLix.AlfaDiagramNodeBase aNode)
        {
            if (aNode == null)
            {
                return null;
            }
            DNode n = new DNode()
            {
                OT = aNode.ObjectNameShort,
                Id = aNode.UniqueId,
                MF = (int)GetObjectFlags(aNode),
                PF = (int)aNode.PersistentFlags,
                Group = aNode.GroupOwner?.UniqueId,
                Enabled = aNode.Enabled,
                Tooltip = GetTooltip(aNode)
            };

            // The reference string is written only when the object is bound, so unbound nodes
            // carry no Ref.
            if (!aNode.ObjRef.IsEmpty)
            {
                n.Ref = aNode.ObjRef.ToRefString();
            }
			if (aNode.HiddenInternal)
			{
				n.HI = true;
			}
			if (aNode.HiddenByUser)
			{
				n.HU = true;
			}

			// User items add their resize rule, template source, item data, custom content and
			// dynamic objects.
			if (aNode is QuanoLix.AlfaDiagramUserItem)
            {
                QuanoLix.AlfaDiagramUserItem compShape = (QuanoLix.AlfaDiagramUserItem)aNode;
                if (!compShape.IsResizableItem())
                {
                    // A user item that cannot be resized has NotResizable added to the persistent
                    // flags sent to the client; the model's own PersistentFlags are not changed.
                    n.PF = n.PF | (int)AlfaDiagramObjectPersistentState.NotResizable;
                }

                n.Source = compShape?.Source;
                n.BGShapeVisible = compShape?.VisibleBackgroundShape;
                n.OC = compShape?.OriginalContent;

                if (n.Source != null)
                {
                    // Registers the item's source so that GetGraph builds its template after both
                    // passes.
                    this.templates[n.Source] = n.Source;
                }

                if (compShape?.ItemData != null)
                {
                    Dictionary<string, object> d = GetItemData(compShape.ItemData);
                    if (d != null)
                    {
                        // Item data is copied by GetItemData, then carriage returns are stripped
                        // from its strings, and the copy is stored by the node's UniqueId.
                        ConvertItemData(d);
                        this.BData[aNode.UniqueId] = d;
                    }
                }
                if (compShape?.HasCustomContent == true)
                {
                    // HasCustomContent is taken to mean the item's shape is a container shape; the
                    // direct cast relies on that.
                    QuanoLix.AlfaDiagramContainerShape cShape = (QuanoLix.AlfaDiagramContainerShape)compShape.Shape;
                    n.CustomContent = GetNodeCustomContent(cShape);
                }
                if(compShape?.DynObjects != null)
                {
                    // Each dynamic object becomes a container item in the same form as custom
                    // content items.
                    n.DynObjects = new List<DContainerItem>();
                    foreach (QuanoLix.AlfaDiagramObjectShape shape in compShape.DynObjects)
                    {
                        DContainerItem item = GetContainerItem(shape);
                        n.DynObjects.Add(item);
                    }
                }
            }

            // Bitmaps have SetShapeImage called before the node shape is converted below.
            if (aNode is QuanoLix.AlfaDiagramBitmap)
            {
                ((QuanoLix.AlfaDiagramBitmap)aNode).SetShapeImage();
            }


            QuanoLix.AlfaDiagramNodeShape nodeShape = aNode.Shape as QuanoLix.AlfaDiagramNodeShape;
            if (nodeShape != null)
            {
                // In design mode the model shape's own text is overwritten before conversion:
                // plain text nodes show their original content and other nodes show their design
                // name. Outside design mode the shape text is sent as it is.
                if (aNode.Owner != null)
                {
                    if (aNode.Owner.DesignMode)
                    {
                        if (aNode.ContentType == AlfaDiagramObjectContentType.PlainText)
                        {
                            nodeShape.Text = aNode.OriginalContent;
                        }
                        else
                        {
                            nodeShape.Text = nodeShape.DesignName;
                        }
                    }
                }

                SetNodeFromShape(nodeShape, n);

            }

            if (aNode is QuanoLix.AlfaDiagramPool)
            {
                QuanoLix.AlfaDiagramPool pool = (QuanoLix.AlfaDiagramPool)aNode;
                n.Pool = GetPool(pool);
            }

            // Active areas come from IDicts by UniqueId; the result is null when the node has
            // none.
            n.ActiveAreas = GetActiveAreas(aNode);

            return n;
        }

        /// <summary>
        /// Converts a container shape's custom layout into a DContainer. Returns null when the
        /// shape is missing or its CustomContent flag is off. The size comes from OriginalSize
        /// times pxmm, not from the current box.
        /// </summary>
        private DContainer GetNodeCustomContent(QuanoLix.AlfaDiagramContainerShape aContShape)
        {
            if (aContShape == null)
            {
                return null;
            }
            if (!aContShape.CustomContent)
            {
                return null;
            }

            DContainer c = new DContainer()
            {
                Width = aContShape.OriginalSize.Width * pxmm,
                Height = aContShape.OriginalSize.Height * pxmm,
                LayoutType = aContShape?.LayoutType.ToString()
            };
            // An empty BorderItem is not sent; any other value, null included, is copied.
            if(aContShape?.BorderItem != "")
            {
                c.BorderItem = aContShape?.BorderItem;
            }
            c.OriginalBackground = GetOriginalBackground(aContShape?.OriginalBackShape);
            // Items stays null when the container has no shapes.
            if (aContShape?.Shapes.Count > 0)
            {
                c.Items = new List<DContainerItem>();
                foreach (QuanoLix.AlfaDiagramObjectShape shape in aContShape.Shapes)
                {
                    DContainerItem item = GetContainerItem(shape);
                    c.Items.Add(item);
                }
            }

            return c;
        }

        /// <summary>
        /// Converts one inner shape into a container item. Node shapes give style, box, text and
        /// image; line shapes give their occupied rectangle and, when there are at least two
        /// points, every point.
        /// </summary>
        private DContainerItem GetContainerItem(QuanoLix.AlfaDiagramObjectShape aShape)
        {
            DContainerItem item = new DContainerItem()
            {
                Name = aShape.DesignName,
                Type = GetTypeFromShape(aShape),
                Anchor = (int)aShape.Anchor,
                BasicStyle = GetBasicStyle(aShape)
            };
            item.OT = GetObjectTypeFromShape(aShape);
            if (aShape is QuanoLix.AlfaDiagramNodeShape)
            {
                QuanoLix.AlfaDiagramNodeShape nShape = (QuanoLix.AlfaDiagramNodeShape)aShape;
                item.NodeStyle = GetNodeStyle(nShape);
                item.Rect = GetRectangle(nShape.Box);

                item.InternalContent = new DNodeInternalContent()
                {
                    Text = ConvertString(nShape.Text)
                };
                item.InternalContent.Image = GetImage(nShape);
            }
            else if (aShape is QuanoLix.AlfaDiagramLineShape)
            {
                QuanoLix.AlfaDiagramLineShape lShape = (QuanoLix.AlfaDiagramLineShape)aShape;

                QuanoLix.AlfaDRect rect = lShape.OccupiedRectangle();
                item.Rect = GetRectangle(rect);

                if (lShape.Points.Count > 1)
                {
                    item.Points = GetAllPoints(lShape.Points);
                }
            }
            return item;
        }

        /// <summary>
        /// Looks the node up by UniqueId in IDicts.IdAreaDict and converts each area found. Returns
        /// null when there is no dictionary or no entry, and an empty list when the entry has no
        /// areas.
        /// </summary>
        private List<DContainerItem>? GetActiveAreas(QuanoLix.AlfaDiagramNodeBase aNode)
        {
            if (aNode == null || IDicts == null)
            {
                return null;
            }
            List<QuanoLix.IAlfaItemActiveArea> al;
            if (!IDicts.IdAreaDict.TryGetValue(aNode.UniqueId, out al))
            {
                return null;
            }
            List<DContainerItem> res = new List<DContainerItem>();
            foreach (QuanoLix.IAlfaItemActiveArea a in al)
            {
                DContainerItem item = GetActiveArea(a);
                if (item != null)
                {
                    res.Add(item);
                }
            }
            return res;
        }

        /// <summary>
        /// Converts one active area. Every area gets its id, the object type "AA" and its own
        /// HTML-encoded tooltip; geometry and type then depend on whether it is an item active
        /// area, a diagram object or an object shape.
        /// </summary>
        private DContainerItem GetActiveArea(QuanoLix.IAlfaItemActiveArea aDiagramArea)
        {
            DContainerItem item = new DContainerItem()
            {
                Id = aDiagramArea.Id,
                OT = "AA",
                Tooltip = ConvertTooltip(aDiagramArea.ToolTip)
            };

            if (aDiagramArea is QuanoLix.AlfaItemActiveArea)
            {
                QuanoLix.AlfaItemActiveArea a = (QuanoLix.AlfaItemActiveArea)aDiagramArea;

                item.Type = "node";

                item.Rect = GetRectangle(a.Rect);

                if (a.SystemTag != null)
                {
                    item.SysTag = a.SystemTag.ToString();
                }
                string sTooltip;
                // Areas that lead to a navigation diagram take their tooltip from the navigation
                // lookup, and a found value replaces the area's own tooltip. Other areas look up
                // their reference only when they have no tooltip of their own.
                if (QuanoLix.AlfaItemActiveArea.IsNavigationDiagram(aDiagramArea))
                {
                    sTooltip = GetNDTooltip(aDiagramArea.Reference);
                }
                else
                {
                    if (item.Tooltip.IsEmptyOrNull())
                    {
                        sTooltip = GetTooltip(aDiagramArea.Reference);
                    }
                    else
                    {
                        // An empty string here means the area's own tooltip is kept by the check
                        // below.
                        sTooltip = "";
                    }
                }
                if(sTooltip != null && !sTooltip.IsEmptyOrNull())
                {
                    item.Tooltip = sTooltip;
                }

            }
            else if (aDiagramArea is QuanoLix.AlfaDiagramObject)
            {
                QuanoLix.AlfaDiagramObject o = (QuanoLix.AlfaDiagramObject)aDiagramArea;

                // For an object area the type and geometry come from the object's shape; a shape
                // that is neither a node shape nor a line shape leaves Rect unset.
                item.Type = GetTypeFromShape(o.Shape);
                if (item.Tooltip.IsEmptyOrNull())
                {
                    item.Tooltip = GetTooltip(aDiagramArea.Reference);
                }

                if (o.Shape is QuanoLix.AlfaDiagramNodeShape)
                {
                    QuanoLix.AlfaDiagramNodeShape nShape = (QuanoLix.AlfaDiagramNodeShape)o.Shape;
                    item.Rect = GetRectangle(nShape.Box);
                }
                else if (o.Shape is QuanoLix.AlfaDiagramLineShape)
                {
                    QuanoLix.AlfaDiagramLineShape lShape = (QuanoLix.AlfaDiagramLineShape)o.Shape;

                    QuanoLix.AlfaDRect rect = lShape.OccupiedRectangle();
                    item.Rect = GetRectangle(rect);

                    if (lShape.Points.Count > 1)
                    {
                        item.Points = GetAllPoints(lShape.Points);
                    }
                }
            }
            else if (aDiagramArea is QuanoLix.AlfaDiagramObjectShape)
            {
                // An object-shape area also sends its anchor.
                QuanoLix.AlfaDiagramObjectShape s = (QuanoLix.AlfaDiagramObjectShape)aDiagramArea;

                item.Type = GetTypeFromShape(s);
                item.Anchor = (int)s.Anchor;
                if (item.Tooltip.IsEmptyOrNull())
                {
                    item.Tooltip = GetTooltip(aDiagramArea.Reference);
                }

                if (s is QuanoLix.AlfaDiagramNodeShape)
                {
                    QuanoLix.AlfaDiagramNodeShape nShape = (QuanoLix.AlfaDiagramNodeShape)s;
                    item.Rect = GetRectangle(nShape.Box);
                }
                else if (s is QuanoLix.AlfaDiagramLineShape)
                {
                    QuanoLix.AlfaDiagramLineShape lShape = (QuanoLix.AlfaDiagramLineShape)s;

                    QuanoLix.AlfaDRect rect = lShape.OccupiedRectangle();
                    item.Rect = GetRectangle(rect);

                    if (lShape.Points.Count > 1)
                    {
                        item.Points = GetAllPoints(lShape.Points);
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Copies item data into values the client can take. Strings are kept, node shapes and node
        /// images become DImage, and any other value becomes its ToString text. Null values, and
        /// shapes without an image, are left out. A null input returns null.
        /// </summary>
        private Dictionary<string, object>? GetItemData(Dictionary<string, object> aData)
        {
            Dictionary<string, object> ad = null;
            if (aData != null)
            {
                ad = new Dictionary<string, object>();
                foreach (string key in aData.Keys)
                {
                    object o = aData[key];

                    if (o != null)
                    {
                        object o2 = null;
                        if (o is string)
                        {
                            o2 = o;
                        }
                        else if (o is QuanoLix.AlfaDiagramNodeShape)
                        {
                            o2 = GetImage((QuanoLix.AlfaDiagramNodeShape)o);
                        }
                        else if (o is QuanoLix.NodeImage)
                        {
                            // A bare node image has no name of its own, so it is sent as "tmp"
                            // with proportional clip scaling.
                            o2 = GetImage((QuanoLix.NodeImage)o, "tmp", QuanoLix.DiagramShapeImageScaling.ProportionalClip);
                        }
                        else
                        {
                            o2 = o.ToString();
                        }

                        if (o2 != null)
                        {
                            ad[key] = o2;
                        }
                    }
                }
            }
            return ad;
        }

        /// <summary>
        /// Builds a DNode for a free line. It carries no flags, tooltip or reference, only type,
        /// group, style, occupied rectangle and, when there are at least two points, every point
        /// scaled by pxmm.
        /// </summary>
        private DNode GetLineNode(QuanoLix.AlfaDiagramLine aLine)
        {
            DNode n = new DNode()
            {
                OT = aLine.ObjectNameShort,
                Id = aLine.UniqueId,
                Group = aLine.GroupOwner?.UniqueId
            };
            n.BasicStyle = GetBasicStyle(aLine.Shape);

            QuanoLix.AlfaDRect rect = aLine.OccupiedRectangle();
            n.Rect = GetRectangle(rect);

            if (aLine.Points.Count > 1)
            {
                n.Points = GetAllPoints(aLine.Points);
            }

            return n;
        }

        /// <summary>
        /// Converts pool captions, title settings, text heights and columns. Text heights are
        /// scaled by pxmm; pen width and style are sent unscaled.
        /// </summary>
        private DPool GetPool(QuanoLix.AlfaDiagramPool aPool)
        {
            DPool pool = new DPool()
            {
                Caption = ConvertString(aPool.Text),
                TitleColor = ConvertColorToHtml(aPool.TitleColor),
                TitlePosition = aPool.TitlePosition,
                LaneTextAttr = GetTextAttributes(aPool.LaneTextAttr),
                PoolTextHeight = aPool.PoolTextHeight * this.pxmm,
                LaneTextHeight = aPool.LaneTextHeight * this.pxmm,
                GridPenWidth = aPool.GridPenWidth,
                GridPenStyle = (int)aPool.GridPenStyle
            };
            if (aPool.Columns.Count > 0)
            {
                pool.Columns = new List<DPoolColumn>();
                // Columns run along the title side: Top or Bottom titles measure the pool's width,
                // others its height.
                int poolExtent = 0;
                QuanoLix.AlfaDRect sz = aPool.Box;
                if (aPool.TitlePosition == "Top" || aPool.TitlePosition == "Bottom")
                {
                    poolExtent = (int)sz.Width;
                }
                else
                {
                    poolExtent = (int)sz.Height;
                }
                int colExtent = 0;
                for (int i = 0; i < aPool.Columns.Count; i++)
                {
                    QuanoLix.AlfaDiagramTableColumn column = aPool.Columns[i] as QuanoLix.AlfaDiagramTableColumn;
                    // Entries that are not table columns are skipped and add nothing to the
                    // running extent.
                    if (column != null)
                    {
                        int colWidth = column.Width;
                        // The last column is widened to fill the rest of the pool when the columns
                        // fall short. For a pool 100 wide with columns 30, 40 and 20, the earlier
                        // columns take 70 and the last grows to 30, giving client widths 120, 160
                        // and 120. Columns that already fill or overrun the pool are left as they
                        // are.
                        if (i == aPool.Columns.Count - 1)
                        {
                            if (colExtent + colWidth < poolExtent)
                            {
                                colWidth = poolExtent - colExtent;
                            }
                        }
                        DPoolColumn c = new DPoolColumn()
                        {
                            Caption = column?.Text,
                            Width = colWidth * pxmm,
                            Color = column != null ? ConvertColorToHtml(column.Color) : null
                        };
                        pool.Columns.Add(c);

                        colExtent = colExtent + colWidth;
                    }
                }
            }

            return pool;
        }

        /// <summary>
        /// Fills the type, styles, rectangle, text and image of a DNode from a node shape. The
        /// image is set only when the shape has one.
        /// </summary>
        private void SetNodeFromShape(QuanoLix.AlfaDiagramNodeShape aShape, DNode result)
        {
            if (aShape == null)
            {
                return;
            }
            result.Type = GetTypeFromShape(aShape);
            result.BasicStyle = GetBasicStyle(aShape);
            result.NodeStyle = GetNodeStyle(aShape);

            QuanoLix.AlfaDRect aBox = aShape.Box;
            result.Rect = GetRectangle(aBox);

            result.InternalContent = new DNodeInternalContent()
            {
                Text = ConvertString(aShape.Text)
            };

            if (aShape?.Image != null)
            {
                result.InternalContent.Image = GetImage(aShape);
            }

        }
        /// <summary>
        /// Builds a DEdge from a link. It returns null when either end is missing or there are
        /// fewer than two points. Points beyond the two ends become bends, and each end gets a
        /// port, either from the link's own port object or newly created at that end point.
        /// </summary>
        public DEdge GetEdge(QuanoLix.AlfaDiagramLink aLink, Dictionary<int,DNode> nodes)
        {
            if (aLink == null)
            {
                return null;
            }

            if (aLink.From == null || aLink.To == null || aLink.Points.Count < 2)
            {
                return null;
            }

            DEdge e = new DEdge()
            {
                Id = aLink.UniqueId,
                OT = aLink.ObjectNameShort,
                MF = (int)GetObjectFlags(aLink),
                PF = (int)aLink.PersistentFlags,
                SourceNode = aLink.From.UniqueId,
                TargetNode = aLink.To.UniqueId,
                BasicStyle = GetBasicStyle(aLink.Shape),
                Enabled = aLink.Enabled,
                Tooltip = GetTooltip(aLink)
            };

            if (!aLink.ObjRef.IsEmpty)
            {
                e.Ref = aLink.ObjRef.ToRefString();
            }
            if (aLink.HiddenInternal)
            {
                e.HI = true;
            }
            if (aLink.HiddenByUser)
            {
                e.HU = true;
            }


            e.Type = GetTypeFromShape(aLink.Shape);

            // User links also register their template source for the end-of-build template pass;
            // both branches take the arrow style from the link shape.
            if (aLink is QuanoLix.AlfaDiagramUserLink)
            {
                QuanoLix.AlfaDiagramUserLink lShape = aLink as QuanoLix.AlfaDiagramUserLink;
                e.Source = lShape?.Source; ;
                e.BGShapeVisible = lShape?.VisibleBackgroundShape;
                if (e.Source != null)
                {
                    this.templates[e.Source] = e.Source;
                }
                e.EdgeStyle = GetEdgeStyle(aLink.Shape as QuanoLix.AlfaDiagramLinkShape);
            }
            else
            {
                e.EdgeStyle = GetEdgeStyle(aLink.Shape as QuanoLix.AlfaDiagramLinkShape);
            }

            QuanoLix.AlfaDPoint pointSource = aLink.Points[0];
            QuanoLix.AlfaDPoint pointTarget = aLink.Points[aLink.Points.Count - 1];

            // A two-point link has no bends, so Bends stays unset.
            if (aLink.Points.Count > 2)
            {
                e.Bends = GetBendPoints(aLink.Points);
            }


            // Source port
            DPort? pSource = (aLink.FromPort != null ? GetPort(aLink.FromPort) : CreatePort(aLink.Owner, aLink.From.UniqueId, pointSource, nodes));
            e.SourcePort = pSource?.Id;

            // Target port
            DPort? pTarget = (aLink.ToPort != null ? GetPort(aLink.ToPort) : CreatePort(aLink.Owner, aLink.To.UniqueId, pointTarget, nodes));
            e.TargetPort = pTarget?.Id;

            return e;
        }

        /// <summary>
        /// Converts an existing port owned by some object and adds it to the build's port list.
        /// Returns null, and so leaves the edge's port unset, when the port has no owner.
        /// </summary>
        private DPort GetPort(QuanoLix.AlfaDiagramPort aPort)
        {
            DPort p = null;
            if (aPort != null && aPort.PortOwner != null)
            {
                p = new DPort()
                {
                    Id = aPort.UniqueId,
                    Location = GetPoint(aPort.Location),
                    Owner = aPort.PortOwner.UniqueId,
                    LocParam = aPort.LocParam
                };
                this.ports.Add(p);
            }
            return p;
        }

        /// <summary>
        /// Creates a port at a link end that has no port object. Its id is taken from the diagram's
        /// id counter, so each call raises that counter. Owner ends up as aNodeId whether or not
        /// the node was built, since each DNode's Id is set from UniqueId.
        /// </summary>
        private DPort CreatePort(QuanoLix.AlfaDiagram aDiagram, int aNodeId, QuanoLix.AlfaDPoint aPortPoint, Dictionary<int,DNode> nodes)
        {
            DPort p = null;

            DNode dNode;
            int? recordId = aNodeId;
            if (nodes.TryGetValue(aNodeId, out dNode))
            {
                recordId = dNode.Id;
            }
            int portId = aDiagram.GetUniqueId();
            p = new DPort()
            {
                Id = portId,
                Location = GetPoint(aPortPoint),
                Owner = recordId
            };
            this.ports.Add(p);

            return p;
        }

        /// <summary>
        /// Builds a DLabel for a text box attached to a node or link, including its placement
        /// relative to that owner. Returns null when the box or its owner is missing.
        /// </summary>
        private DLabel GetLabel(QuanoLix.AlfaDiagramTextBox aTextBox)
        {
            if (aTextBox == null || aTextBox.AttachedTo == null)
            {
                return null;
            }

            QuanoLix.AlfaDiagramObject o = aTextBox.AttachedTo;
            DLabel l = new DLabel()
            {
                Id = aTextBox.UniqueId,
                Type = GetTypeFromShape(aTextBox.Shape),
                OT = aTextBox.ObjectNameShort,
                MF = (int)GetObjectFlags(aTextBox),
                Text = ConvertString(aTextBox.Text),
                Owner = o?.UniqueId,
                BasicStyle = GetBasicStyle(aTextBox.Shape),
                Enabled = aTextBox.Enabled
            };

            QuanoLix.AlfaDRect rect = aTextBox.Box;
            l.Rect = GetRectangle(rect);

            // An empty location parameter is not sent.
            if (!string.IsNullOrEmpty(aTextBox.LocParam))
            {
                l.LocParam = aTextBox.LocParam;
            }

            DLabelConnnectionInfo conInfo = null;
            if (aTextBox.DecorDef != null)
            {
                conInfo = GetLabelInfoFromDecorDef(aTextBox);

            }
            // Decoration placement wins. TieInfo is used only when there is no decoration or the
            // decoration gave no result, for example a None position.
            if (conInfo == null && aTextBox.TieInfo != null)
            {
                conInfo = new DLabelConnnectionInfo()
                {
                    Angle = aTextBox.TieInfo.Angle,
                    Ratio = aTextBox.TieInfo.Distance,
                    OwnerPosition = aTextBox.TieInfo.Position,
                    Distance = aTextBox.TieInfo.OrtoDistance * pxmm,
                    FromStart = true
                };

                // For labels on links the placement is turned into segment-relative form:
                // distance, angle and segment index are adjusted below.
                if (o is QuanoLix.AlfaDiagramLink)
                {
                    QuanoLix.AlfaDiagramLink aLink = (QuanoLix.AlfaDiagramLink)o;

                    // With a non-zero angle, each box corner that lies within the tied segment and
                    // closer than the stored orthogonal distance shortens the distance. For
                    // example, with a stored distance of 5 and the nearest inner corner at 3, the
                    // label distance becomes 3 times pxmm, so 12.
                    if (aTextBox.TieInfo.Angle != 0)
                    {
                        if (aTextBox.State != null)
                        {
                            QuanoLix.AlfaDiagramLineSegmentShape shape = ((QuanoLix.AlfaDiagramLinkShape)aLink.Shape).CreateSegmentShape(aTextBox.TieInfo);

                            double minDist = aTextBox.TieInfo.OrtoDistance;
                            bool isIn = false;
                            QuanoLix.AlfaDPoint corner = rect.TopLeft;
                            double dist = shape.GetPointDistance(ref corner, ref isIn);
                            if (isIn && dist < minDist)
                            {
                                minDist = dist;
                            }
                            corner = rect.TopRight;
                            dist = shape.GetPointDistance(ref corner, ref isIn);
                            if (isIn && dist < minDist)
                            {
                                minDist = dist;
                            }
                            corner = rect.BottomRight;
                            dist = shape.GetPointDistance(ref corner, ref isIn);
                            if (isIn && dist < minDist)
                            {
                                minDist = dist;
                            }
                            corner = rect.BottomLeft;
                            dist = shape.GetPointDistance(ref corner, ref isIn);
                            if (isIn && dist < minDist)
                            {
                                minDist = dist;
                            }

                            conInfo.Distance = minDist * pxmm;
                        }
                    }

                    // The angle is brought into the range from minus pi to pi; 4 radians becomes
                    // about -2.28.
                    double angle = aTextBox.TieInfo.Angle;
                    if (angle > Math.PI)
                    {
                        angle = angle - 2 * Math.PI;
                    }
                    else if (angle < -Math.PI)
                    {
                        angle = angle + 2 * Math.PI;
                    }
                    conInfo.ReAngle = angle;

                    // A position at or past the last segment is clamped to the last segment, Count
                    // minus 2, and the ratio is measured from the other end. For four points,
                    // position 3 becomes 2 and ratio 0.3 becomes 0.7. A null position fails the
                    // comparison and takes the else branch.
                    int? position = conInfo.OwnerPosition;

                    if ((position >= aLink.Points.Count - 1))
                    {
                        conInfo.OwnerPosition = aLink.Points.Count - 2;
                        conInfo.Ratio = 1 - conInfo.Ratio;
                        // The sign of the distance follows the angle, with the rule reversed
                        // between clamped and unclamped positions; a zero angle keeps the distance
                        // positive in both.
                        conInfo.Distance = (angle >= 0) ? conInfo.Distance : -conInfo.Distance;
                    }
                    else
                    {
                        conInfo.Distance = (angle <= 0) ? conInfo.Distance : -conInfo.Distance;
                    }
                }
            }
            // Decoration boxes are marked, and the connecting line is hidden when the box shape is
            // attached to nothing.
            if (aTextBox is QuanoLix.AlfaDiagramDecorBox)
            {
                l.IsDBox = true;
                if (((QuanoLix.AlfaDiagramDecorBoxShape)aTextBox.Shape).AttachedTo == null)
                {
                    l.HideDBLine = true;
                }
            }
            l.ConInfo = conInfo;

            return l;
        }

        /// <summary>
        /// Places a label from its decoration. On a node the decoration position is sent with a
        /// distance of one model unit, so 4. On any other owner the decoration is read as a link
        /// decoration. The None position returns null so that GetLabel falls back to the tie info.
        /// </summary>
        private DLabelConnnectionInfo GetLabelInfoFromDecorDef(QuanoLix.AlfaDiagramTextBox aTextBox)
        {

            if (aTextBox.AttachedTo != null && aTextBox.AttachedTo is QuanoLix.AlfaDiagramNodeBase)
            {
                QuanoLix.DiagramObjectDecoration def = aTextBox.DecorDef;
                if (def == null)
                {
                    return null;
                }
                double nDistance = 1;

                return new DLabelConnnectionInfo()
                {
                    OwnerPosition = (int)def.Position,
                    Distance = nDistance * this.pxmm
                };
            }
            else
            {
                QuanoLix.LinkDecoration def = (QuanoLix.LinkDecoration)aTextBox.DecorDef;
                if (def == null)
                {
                    return null;
                }
                if (def.Position == QuanoLix.AlfaDecorationPosition.None)
                {
                    return null;
                }

                // The starting segment is taken from the tie info; Start and Center positions
                // override it, while End and PureEnd keep it and count from the end instead.
                DLabelConnnectionInfo ci = new DLabelConnnectionInfo()
                {
                    OwnerPosition = aTextBox.TieInfo.Position,
                    FromStart = true
                };
                ci.Angle = 0;
                ci.Distance = 1;

                // PureStart, PureCenter and PureEnd sit on the line with distance 0. Start, Center and End
                // stay at 1. Ratio 0.2 puts the label a fifth of the way along the end segment.
                switch (def.Position)
                {
                    case QuanoLix.AlfaDecorationPosition.PureStart:
                        ci.Distance = 0;
                        ci.OwnerPosition = 0;
                        ci.Ratio = 0.2;
                        break;
                    case QuanoLix.AlfaDecorationPosition.Start:
                        ci.OwnerPosition = 0;
                        ci.Ratio = 0.2;
                        break;
                    case QuanoLix.AlfaDecorationPosition.Center:
                        int nPoints = 2;
                        if (aTextBox.AttachedTo != null && aTextBox.AttachedTo is QuanoLix.AlfaDiagramLink)
                        {
                            QuanoLix.AlfaDiagramLink lAttTo = (QuanoLix.AlfaDiagramLink)aTextBox.AttachedTo;
                            if (lAttTo != null)
                            {
                                nPoints = lAttTo.Points.Count;
                            }
                        }
                        // Both centre positions resolve through ToPointIndex with -3 and the link's
                        // point count. A label not on a link assumes a two-point line.
                        ci.OwnerPosition = QuanoLix.AlfaDiagramTiePosition.ToPointIndex(-3, nPoints);
                        ci.Ratio = 0.5;
                        break;
                    case QuanoLix.AlfaDecorationPosition.PureCenter:
                        int nPoints2 = 2;
                        if (aTextBox.AttachedTo != null && aTextBox.AttachedTo is QuanoLix.AlfaDiagramLink)
                        {
                            QuanoLix.AlfaDiagramLink lAttTo = (QuanoLix.AlfaDiagramLink)aTextBox.AttachedTo;
                            if (lAttTo != null)
                            {
                                nPoints2 = lAttTo.Points.Count;
                            }
                        }
                        ci.OwnerPosition = QuanoLix.AlfaDiagramTiePosition.ToPointIndex(-3, nPoints2);
                        ci.Ratio = 0.5;
                        ci.Distance = 0;
                        break;
                    case QuanoLix.AlfaDecorationPosition.PureEnd:
                        ci.Distance = 0;
                        ci.FromStart = false;
                        ci.Ratio = 0.2;
                        break;
                    case QuanoLix.AlfaDecorationPosition.End:
                        ci.FromStart = false;
                        ci.Ratio = 0.2;
                        break;
                }
                return ci;
            }
        }

        /// <summary>
        /// Builds a DTemplate from a toolbox diagram. The template shape is made by graphDiagram as
        /// a designed shape, user link or user item, moved to the origin and converted with its
        /// flags. Items are the diagram's objects, or for user links only the link found in it.
        /// Returns null for a null diagram.
        /// </summary>
        public DTemplate GetAsTemplate(QuanoLix.AlfaDiagram aDiagram, QuanoLix.AlfaDiagram graphDiagram, bool bDesignedShape = false)
        {
            if (aDiagram == null)
            {
                return null;
            }
            string aName = aDiagram.GetQualifiedName();

            DTemplate d = new DTemplate()
            {
                Name = aName,
                Width = aDiagram.Width * pxmm,
                Height = aDiagram.Height * pxmm,
                LayoutType = aDiagram.LayoutType.ToString(),
                IsLink = aDiagram.UserLink,
                UseBackground = aDiagram.VisibleBackgroundShape,
                KeepOriginalRendering = aDiagram.KeepOriginalShapeRendering
            };

            // An empty BorderItem is not sent; any other value is copied.
            if (aDiagram.BorderItem != "")
            {
                d.BorderItem = aDiagram.BorderItem;
            }

            QuanoLix.AlfaDiagramObjectArray objects = aDiagram.Objects;
            QuanoLix.AlfaDiagramObject o;
            // With a null graphDiagram no template shape is made and TemplateShape stays unset.
            if (bDesignedShape)
            {
                o = graphDiagram?.CreateDesignedShapeTemplate(aName);
            }
            else if (aDiagram.UserLink)
            {
                o = graphDiagram?.CreateUserLinkTemplate(d.Name);
                QuanoLix.AlfaDiagramLink l = aDiagram.FindUserLink();
                if (l != null)
                {
                    objects = new QuanoLix.AlfaDiagramObjectArray();
                    objects.Add(l);
                }
            }
            else
            {
                o = graphDiagram?.CreateUserItemTemplate(d.Name);
            }

            if (o != null)
            {
                SetTemplateShapeAttributes(o);
                d.TemplateShape = GetTemplateItem(o, true);
            }

            d.OriginalBackground = GetOriginalBackground(aDiagram.BackgroundShape);
            // Items stays null for a diagram with no objects.
            if (objects.Count > 0)
            {
                d.Items = new List<DTemplateItem>();
                foreach (QuanoLix.AlfaDiagramObject o1 in objects)
                {
                    DTemplateItem item = GetTemplateItem(o1);
                    d.Items.Add(item);
                }
            }

            return d;
        }

        /// <summary>
        /// Moves a template object to a neutral position before conversion. User links lose their
        /// points, user items get a box at the origin with their original size, and plain nodes
        /// keep their size but move to the origin. The checks run in order and the first match
        /// wins.
        /// </summary>
        private void SetTemplateShapeAttributes(QuanoLix.AlfaDiagramObject anItem)
        {
            if (anItem == null)
            {
                return;
            }
            if (anItem is QuanoLix.AlfaDiagramUserLink)
            {
                ((QuanoLix.AlfaDiagramUserLink)anItem).Points.Clear();
            }
            else if (anItem is QuanoLix.AlfaDiagramUserItem)
            {
                QuanoLix.AlfaDiagramUserItem a = (QuanoLix.AlfaDiagramUserItem)anItem;

                a.Box = new QuanoLix.AlfaDRect(new QuanoLix.AlfaDPoint(0, 0), a.OriginalSize);
            }
            else if (anItem is QuanoLix.AlfaDiagramNode)
            {
                QuanoLix.AlfaDiagramNodeBase nb = (QuanoLix.AlfaDiagramNodeBase)anItem;
                QuanoLix.AlfaDSize ns = nb.Box.Size;
                nb.Box = new QuanoLix.AlfaDRect(new QuanoLix.AlfaDPoint(0, 0), ns);
            }
        }

        /// <summary>
        /// Converts one object into a template item. Flags are copied only for template shapes.
        /// Nodes send anchor, style, rectangle, plain-text content, icon image and pool data; lines
        /// send all points; links send only their bends.
        /// </summary>
        private DTemplateItem GetTemplateItem(QuanoLix.AlfaDiagramObject anItem, bool bCopyFlags = false)
        {
            DTemplateItem itm = new DTemplateItem();
            itm.Name = anItem.DesignName;
            itm.OT = anItem.ObjectNameShort;
            itm.BasicStyle = GetBasicStyle(anItem.Shape);
            itm.Type = GetTypeFromShape(anItem.Shape);
            if (bCopyFlags)
            {
                itm.MF = (int)GetObjectFlags(anItem);
                itm.PF = (int)anItem.PersistentFlags;
            }


            if (!anItem.IsLink)
            {
                QuanoLix.AlfaDiagramNodeShape s = anItem.Shape as QuanoLix.AlfaDiagramNodeShape;
                if (s != null)
                {
                    itm.Anchor = (int)s.Anchor;
                    itm.NodeStyle = GetNodeStyle(s);
                    QuanoLix.AlfaDRect box = s.Box;
                    itm.Rect = GetRectangle(box);

                    // Only plain text content is copied into templates; other content leaves the
                    // text empty.
                    string orCon = "";
                    if (anItem is QuanoLix.AlfaDiagramNodeBase)
                    {
                        QuanoLix.AlfaDiagramNodeBase anodeItem = (QuanoLix.AlfaDiagramNodeBase)anItem;

                        // Only plain text content is copied into templates. Other content is left
                        // empty.
                        if (anodeItem.ContentType == QuanoLix.AlfaDiagramObjectContentType.PlainText)
                        {
                            if (!anodeItem.OriginalContent.IsEmptyOrNull())
                            {
                                orCon = anodeItem.OriginalContent;
                            }
                        }
                    }
                    itm.InternalContent = new DNodeInternalContent()
                    {
                        Text = orCon
                    };

                    // An icon with a loaded image is sent through GetImage; one with only a path
                    // sends that name and path as they are.
                    if (anItem is QuanoLix.AlfaDiagramIcon)
                    {
                        QuanoLix.AlfaDiagramIcon icon = (QuanoLix.AlfaDiagramIcon)anItem;
                        if (icon.Image != null)
                        {
                            itm.InternalContent.Image = GetImage((QuanoLix.AlfaDiagramNodeShape)icon.Shape);
                        }
                        else if (!icon.ImagePath.IsEmptyOrNull())
                        {
                            itm.InternalContent.Image = new DImage()
                            {
                                Name = icon.ImageName,
                                Url = icon.ImagePath
                            };
                        }
                    }

                    if (anItem is QuanoLix.AlfaDiagramPool)
                    {
                        QuanoLix.AlfaDiagramPool pool = (QuanoLix.AlfaDiagramPool)anItem;
                        itm.Pool = GetPool(pool);
                    }
                }
                else if (anItem.Shape is QuanoLix.AlfaDiagramLineShape)
                {
                    QuanoLix.AlfaDiagramLineShape line = (QuanoLix.AlfaDiagramLineShape)anItem.Shape;
                    itm.Anchor = (int)line.Anchor;
                    itm.Points = GetAllPoints(line.Points);

                    QuanoLix.AlfaDRect box = line.OccupiedRectangle();
                    itm.Rect = GetRectangle(box);
                }
            }
            else
            {
                // For links only the inner points are sent, so a two-point link gives an empty
                // list.
                QuanoLix.AlfaDiagramLinkShape s = (QuanoLix.AlfaDiagramLinkShape)anItem.Shape;
                itm.EdgeStyle = GetEdgeStyle(s);
                itm.Points = GetBendPoints(s.Points);
            }

            // Only user items and user links carry their source into the template.
            if (anItem is QuanoLix.AlfaDiagramUserItem || anItem is QuanoLix.AlfaDiagramUserLink)
            {
                itm.Source = anItem.Source;
            }

            return itm;
        }

        /// <summary>
        /// Adds the fixed default templates, then one template for each visible sub-menu entry of
        /// the engine's buttons. Top-level buttons without sub-menu entries add nothing. Entries
        /// whose tag is a user item, user link or designed shape action name a toolbox template; a
        /// string tag names a standard object class built on the spot.
        /// </summary>
        private void CreateDesignTemplates(QuanoLix.AlfaDiagram aDiagram, DGraph graph)
        {
            CreateDefaultDesignTemplates(aDiagram, graph);

            QuanoLix.AlfaButtonArray btns = aDiagram.Engine.GetAvailableButtons();
            if (btns == null)
            {
                return;
            }

            foreach (QuanoLix.AlfaButton b in btns)
            {
                if (b.MenuItems.Count != 0)
                {
                    foreach (QuanoLix.AlfaButton asbtn in b.MenuItems)
                    {
                        if (asbtn.Visible)
                        {
                            string templateName = "";
                            bool isDesignedShape = false;
                            if (asbtn.Tag is QuanoLix.AlfaDiagramUserItemCreateAction)
                            {
                                templateName = asbtn.Parameters;
                            }
                            else if (asbtn.Tag is QuanoLix.AlfaDiagramUserLinkCreateAction)
                            {
                                templateName = asbtn.Parameters;
                            }
                            else if (asbtn.Tag is QuanoLix.AlfaDiagramDesignedShapeCreateAction)
                            {
                                templateName = asbtn.Parameters;
                                isDesignedShape = true;
                            }
                            else if (asbtn.Tag is string)
                            {
                                string className = (string)asbtn.Tag;
                                QuanoLix.AlfaDiagramObject aObj = aDiagram.CreateObjectTemplate(className);
                                // Standard objects get preset sizes: in a toolbox diagram nodes
                                // are 10 by 10 with arrow length 5, elsewhere 40 by 20 with arrow
                                // length 10.
                                if (aDiagram.IsToolbox)
                                {
                                    if (aObj is QuanoLix.AlfaDiagramNodeBase)
                                    {
                                        ((QuanoLix.AlfaDiagramNodeBase)aObj).Box = new QuanoLix.AlfaDRect(0, 0, 10, 10);
                                    }
                                    if (aObj is QuanoLix.AlfaDiagramPolygonalObject)
                                    {
                                        ((QuanoLix.AlfaDiagramPolygonalObject)aObj).ArrowLength = 5;
                                    }
                                }
                                else
                                {
                                    if (aObj is QuanoLix.AlfaDiagramNodeBase)
                                    {
                                        ((QuanoLix.AlfaDiagramNodeBase)aObj).Box = new QuanoLix.AlfaDRect(0, 0, 40, 20);
                                    }
                                    if (aObj is QuanoLix.AlfaDiagramPolygonalObject)
                                    {
                                        ((QuanoLix.AlfaDiagramPolygonalObject)aObj).ArrowLength = 10;
                                    }
                                }
                                // Lines get two points from (0,0) to (10,10) so their template has
                                // a visible shape.
                                if (aObj is QuanoLix.AlfaDiagramLine)
                                {
                                    QuanoLix.AlfaDiagramLine line = (QuanoLix.AlfaDiagramLine)aObj;
                                    line.Points.Add(new QuanoLix.AlfaDPoint(0, 0));
                                    line.Points.Add(new QuanoLix.AlfaDPoint(10, 10));
                                }
                                // Pools get a 150 by 40 box, which replaces any node size set
                                // above, and centred title and lane text of size 10.
                                if (aObj is QuanoLix.AlfaDiagramPool)
                                {
                                    QuanoLix.AlfaDiagramPool p = (QuanoLix.AlfaDiagramPool)aObj;
                                    p.Box = new QuanoLix.AlfaDRect(0, 0, 150, 40);

                                    p.TextAttr.HorAlign = QuanoLix.HorAlignment.Center;
                                    p.TextAttr.VerAlign = QuanoLix.VerAlignment.Center;
                                    p.TextAttr.Size = 10;
                                    p.LaneTextAttr.HorAlign = QuanoLix.HorAlignment.Center;
                                    p.LaneTextAttr.VerAlign = QuanoLix.VerAlignment.Center;
                                    p.LaneTextAttr.Size = 10;
                                }
                                DTemplate aTemplate = GetTemplateForStandardItem(aObj);
                                if (graph.Templates == null)
                                {
                                    graph.Templates = new List<DTemplate>();
                                }
                                graph.Templates.Add(aTemplate);
                            }
                            // Only the three action tags set a template name, so string-tag
                            // entries skip this step. A name already in templates is not built
                            // twice within one build.
                            if (templateName.IsEmptyOrNull() == false && templates.ContainsKey(templateName) == false)
                            {
                                templates.Add(templateName, templateName);
                                // Both sets are filled. The template is then skipped by the
                                // end-of-build pass in GetGraph. A name the caller already listed
                                // is kept as is.
                                this.LoadedTemplates[templateName] = templateName;
                                DTemplate tmpl = CreateTemplate(aDiagram, templateName, isDesignedShape);
                                if (tmpl != null)
                                {
                                    if (graph.Templates == null)
                                    {
                                        graph.Templates = new List<DTemplate>();
                                    }
                                    graph.Templates.Add(tmpl);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps a standard object as a template. Nodes take their box size, other objects 10 by
        /// 10, both scaled by pxmm, so a 40 by 20 box gives 160 by 80. The template is named by the
        /// object's full name and its shape item carries the object's flags.
        /// </summary>
        public DTemplate GetTemplateForStandardItem(QuanoLix.AlfaDiagramObject anObj)
        {
            int w = 10, h = 10;
            if (anObj is QuanoLix.AlfaDiagramNodeBase)
            {
                QuanoLix.AlfaDRect r = ((QuanoLix.AlfaDiagramNodeBase)anObj).Box;
                w = (int)r.Width;
                h = (int)r.Height;
            }


            DTemplate d = new DTemplate()
            {
                Name = anObj.ObjectName,
                Width = w * pxmm,
                Height = h * pxmm,
                IsLink = anObj.IsLink
            };

            DTemplateItem item = GetTemplateItem(anObj, true);
            d.TemplateShape = item;

            return d;
        }

        /// <summary>
        /// Adds three fixed templates, a rectangle, a text box and a decoration box, each named
        /// "DEF_" plus the object's short name. The decoration box is 20 by 10 with an empty pen
        /// and back colour, centred horizontally and top-aligned text.
        /// </summary>
        private void CreateDefaultDesignTemplates(QuanoLix.AlfaDiagram aDiagram, DGraph graph)
        {
            if (graph.Templates == null)
            {
                graph.Templates = new List<DTemplate>();
            }

            QuanoLix.AlfaDiagramObject d = aDiagram.CreateObjectTemplate("Rectangle");
            ((QuanoLix.AlfaDiagramRectObj)d).Box = new QuanoLix.AlfaDRect(new QuanoLix.AlfaDPoint(0, 0), new QuanoLix.AlfaDSize(40, 20));
            DTemplate rect = GetTemplateForStandardItem(d);
            rect.Name = "DEF_" + d.ObjectNameShort;
            graph.Templates.Add(rect);

            d = aDiagram.CreateObjectTemplate("Text Box");
            ((QuanoLix.AlfaDiagramTextBox)d).Box = new QuanoLix.AlfaDRect(new QuanoLix.AlfaDPoint(0, 0), new QuanoLix.AlfaDSize(40, 20));
            rect = GetTemplateForStandardItem(d);
            rect.Name = "DEF_" + d.ObjectNameShort;
            graph.Templates.Add(rect);

            d = aDiagram.CreateObjectTemplate("Decoration Box");
            QuanoLix.AlfaDiagramDecorBox dBox = (QuanoLix.AlfaDiagramDecorBox)d;
            dBox.Box = new QuanoLix.AlfaDRect(new QuanoLix.AlfaDPoint(0, 0), new QuanoLix.AlfaDSize(20, 10));
            dBox.PenAttr.Color = Color.Empty;
            dBox.BackColor = Color.Empty;
            dBox.TextAttr.HorAlign = QuanoLix.HorAlignment.Center;
            dBox.TextAttr.VerAlign = QuanoLix.VerAlignment.Top;
            rect = GetTemplateForStandardItem(d);
            rect.Name = "DEF_" + d.ObjectNameShort;
            graph.Templates.Add(rect);

        }

        /// <summary>
        /// Converts the link's arrows. An arrow whose style is None is not sent, so a plain line
        /// has no arrow objects. Returns null for a null shape.
        /// </summary>
        private DEdgeStyle GetEdgeStyle(QuanoLix.AlfaDiagramLinkShape aLink)
        {
            if (aLink == null)
            {
                return null;
            }

            DEdgeStyle ds = new DEdgeStyle();

            if (aLink.StartArrow.Style != QuanoLix.AlfaLinkArrowStyle.None)
            {
                ds.StartArrow = new DEdgeArrow()
                {
                    Length = (int)aLink.StartArrow.Size,
                    Type = (int)aLink.StartArrow.Style
                };
            }
            if (aLink.EndArrow.Style != QuanoLix.AlfaLinkArrowStyle.None)
            {
                ds.EndArrow = new DEdgeArrow()
                {
                    Length = (int)aLink.EndArrow.Size,
                    Type = (int)aLink.EndArrow.Style
                };
            }
            return ds;
        }

        /// <summary>
        /// Builds the node style. BoxForm combines the rounded, double-border, non-rectangular and
        /// placeholder flags. Shadow, round size, border size, arrow length and edge direction are
        /// written only when they differ from the default style.
        /// </summary>
        private DNodeStyle GetNodeStyle(QuanoLix.AlfaDiagramNodeShape aNode)
        {
            if (aNode == null)
            {
                return null;
            }

            QuanoLix.AlfaDiagramBoxForm bf = 0;
            if (aNode.BoxRounded)
            {
                bf |= AlfaDiagramBoxForm.Rounded;
            }
            if (aNode.BoxDoubleBorder)
            {
                bf |= AlfaDiagramBoxForm.DoubleBorder;
            }
            if (aNode.BoxNonRectangular)
            {
                bf |= AlfaDiagramBoxForm.NonRectangular;
            }
            if (aNode.BoxContentPlaceholder)
            {
                bf |= AlfaDiagramBoxForm.ContentPlaceholder;
            }


            DNodeStyle ns = new DNodeStyle()
            {
                BoxForm = (int)bf
            };

            if (aNode.Shadow != defNodeStyle.Shadow)
            {
                ns.Shadow = aNode.Shadow;
            }
            if (aNode.BoxRounded)
            {
                if (aNode.RoundSize != defNodeStyle.RoundSize)
                {
                    // The round size is halved and floored in client units: a round size of 5
                    // becomes floor(5 * 4 / 2), so 10.
                    ns.RoundSize = Math.Floor(aNode.RoundSize * pxmm / 2);
                }
            }
            if (aNode.BoxDoubleBorder)
            {
                if (aNode.DoubleBorderSize != defNodeStyle.DoubleBorderSize)
                {
                    ns.DoubleBorderSize = aNode.DoubleBorderSize * pxmm;
                }
            }

            // Arrow length and edge direction apply only to polygonal shapes; the arrow length is
            // scaled by pxmm.
            if (aNode is QuanoLix.AlfaDiagramPolygonalShape)
            {
                QuanoLix.AlfaDiagramPolygonalShape pShape = aNode as QuanoLix.AlfaDiagramPolygonalShape;
                if (pShape != null)
                {
                    if (pShape.ArrowLength != defNodeStyle.ArrowLen)
                    {
                        ns.ArrowLen = pShape.ArrowLength * pxmm;
                    }
                    if ((int)pShape.Edge != defNodeStyle.EdgeDir)
                    {
                        ns.EdgeDir = (int)pShape.Edge;
                    }
                }
            }

            return ns;
        }

        /// <summary>
        /// Groups pen, text, brush and opacity of a shape; returns null for a null shape.
        /// </summary>
        private DBasicStyle GetBasicStyle(QuanoLix.AlfaDiagramObjectShape anObj)
        {
            if (anObj == null)
            {
                return null;
            }

            DBasicStyle s = new DBasicStyle()
            {
                PenAttr = GetPenAttributes(anObj.PenAttr),
                TAttr = GetTextAttributes(anObj.TextAttr),
                Brush = GetBrush(anObj),
                Opacity = anObj.Opacity
            };


            return s;
        }

        /// <summary>
        /// Maps a shape to a lowercase client type, "obj" when nothing matches. The checks run in
        /// order and the first match wins, so a shape that is also a later type gets the earlier
        /// code.
        /// </summary>
        private string GetTypeFromShape(QuanoLix.AlfaDiagramObjectShape aShape)
        {
            string res = "obj";
            if (aShape is QuanoLix.AlfaDiagramPoolShape)
            {
                res = "pool";
            }
            else if (aShape is QuanoLix.AlfaDiagramContainerShape)
            {
                res = "ctr";
            }
            else if (aShape is QuanoLix.AlfaDiagramPolygonalShape)
            {
                res = "po";
            }
            else if (aShape is QuanoLix.AlfaDiagramEllipseShape)
            {
                res = "el";
            }
            else if (aShape is QuanoLix.AlfaDiagramLinkShape)
            {
                res = "link";
            }
            else if (aShape is QuanoLix.AlfaDiagramPolygonShape)
            {
                res = "poly";
            }
            else if (aShape is QuanoLix.AlfaDiagramLineShape)
            {
                res = "line";
            }
            else if (aShape is QuanoLix.AlfaDiagramNodeShape)
            {
                res = "node";
            }
            return res;
        }

        /// <summary>
        /// Maps a shape to an uppercase object type code, "obj" when nothing matches. As above,
        /// order decides which code a shape gets when it matches more than one check.
        /// </summary>
        private string GetObjectTypeFromShape(QuanoLix.AlfaDiagramObjectShape aShape)
        {
            string res = "obj";
            if (aShape is QuanoLix.AlfaDiagramPoolShape)
            {
                res = "POOL";
            }
			else if (aShape is QuanoLix.AlfaDiagramContainerShape)
			{
				res = "UI";
			}
			else if (aShape is QuanoLix.AlfaDiagramRhombShape)
			{
				res = "RM";
			}
			else if (aShape is QuanoLix.AlfaDiagramTriangleShape)
			{
				res = "TR";
			}
			else if (aShape is QuanoLix.AlfaDiagramArrowRectangleShape)
			{
				res = "AR";
			}
			else if (aShape is QuanoLix.AlfaDiagramDoubleArrowRectangleShape)
			{
				res = "DAR";
			}
			else if (aShape is QuanoLix.AlfaDiagramPolygonalShape)
			{
				res = "PO";
			}
			else if (aShape is QuanoLix.AlfaDiagramEllipseShape)
			{
				res = "E";
			}
			else if (aShape is QuanoLix.AlfaDiagramLinkShape)
			{
				res = "UL";
			}
			else if (aShape is QuanoLix.AlfaDiagramPolygonShape)
			{
				res = "POL";
			}
			else if (aShape is QuanoLix.AlfaDiagramLineShape)
			{
				res = "LN";
			}
			else if (aShape is QuanoLix.AlfaDiagramNodeShape)
			{
				res = "RT";
			}
			return res;
        }

		/// <summary>
		/// Maps lowercase type strings to the uppercase object type codes used above. Unknown
		/// strings, and cases not matching exactly, give "obj".
		/// </summary>
		private string GetObjectTypeFromShapeType(string aType)
		{
			string res = "obj";
            switch (aType)
            {
                case "pool":
                    res = "POOL";
                    break;
				case "ctr":
					res = "UI";
					break;
				case "rm":
					res = "RM";
					break;
				case "tr":
					res = "TR";
					break;
				case "ar":
					res = "AR";
					break;
				case "dar":
					res = "DAR";
					break;
				case "po":
					res = "PO";
					break;
				case "el":
					res = "E";
					break;
				case "link":
					res = "UL";
					break;
				case "poly":
					res = "POL";
					break;
				case "line":
					res = "LN";
					break;
				case "node":
					res = "RT";
					break;
			}
			return res;
		}

		/// <summary>
		/// Builds text attributes that hold only the values differing from the defaults; a null
		/// input gives null. The colour is sent as an HTML colour string.
		/// </summary>
		private DTextAttributes GetTextAttributes(QuanoLix.TextAttributes tAttr)
        {
            if (tAttr == null)
            {
                return null;
            }
            DTextAttributes t = new DTextAttributes();
            if (tAttr.Name != defText.Name)
            {
                t.Name = tAttr.Name;
            }
            if (tAttr.Size != defText.Size)
            {
                t.Size = tAttr.Size;
            }
            if (!tAttr.Color.Equals(defText.Color))
            {
                t.Color = ConvertColorToHtml(tAttr.Color);
            }
            if ((int)tAttr.Style != defText.Style)
            {
                t.Style = (int)tAttr.Style;
            }
            if ((int)tAttr.HorAlign != defText.HorAlign)
            {
                t.HorAlign = (int)tAttr.HorAlign;
            }
            if ((int)tAttr.VerAlign != defText.VerAlign)
            {
                t.VerAlign = (int)tAttr.VerAlign;
            }
            if ((int)tAttr.Orientation != defText.Orientation)
            {
                t.Orientation = (int)tAttr.Orientation;
            }
            if (tAttr.WordWrap != defText.WordWrap)
            {
                t.WordWrap = tAttr.WordWrap;
            }

            return t;
        }

        /// <summary>
        /// Builds pen attributes with only colour, width and style values that differ from the
        /// defaults; a null input gives null.
        /// </summary>
        private DPenAttributes GetPenAttributes(QuanoLix.PenAttributes penAttr)
        {
            if (penAttr == null)
            {
                return null;
            }

            DPenAttributes p = new DPenAttributes();

            if (!penAttr.Color.Equals(defPen.Color))
            {
                p.Color = ConvertColorToHtml(penAttr.Color);
            }
            if (penAttr.Width != defPen.Width)
            {
                p.Width = penAttr.Width;
            }
            if ((int)penAttr.Style != defPen.Style)
            {
                p.Style = (int)penAttr.Style;
            }

            return p;
        }

        /// <summary>
        /// Converts the shape's back brush. Solid brushes send only the solid colour. Auto
        /// gradients are computed from the shape's state and back colour, while explicit gradients
        /// use the shape's own brush definition; both then send three colours and a ratio. Other
        /// brush types send only their type.
        /// </summary>
        private DBrush GetBrush(QuanoLix.AlfaDiagramObjectShape aShape)
        {
            if (aShape == null)
            {
                return null;
            }

            DBrush b = new DBrush()
            {
                Type = (int)aShape.BackBrushType
            };

            QuanoLix.DiagramShapeBackBrushDef gradienBrush = null;
            switch (aShape.BackBrushType)
            {
                case QuanoLix.DiagramShapeBackBrushType.Solid:
                    b.MC = ConvertColorToHtml(aShape.BackColor);
                    break;
                case QuanoLix.DiagramShapeBackBrushType.AutoVerticalGradient:
                case QuanoLix.DiagramShapeBackBrushType.AutoHorizontalGradient:
                    gradienBrush = aShape.State.GetBackBrushDef(aShape.BackBrushType, aShape.BackColor);
                    break;
                case QuanoLix.DiagramShapeBackBrushType.VerticalGradient:
                case QuanoLix.DiagramShapeBackBrushType.HorizontalGradient:
                    gradienBrush = aShape.BackBrushDef;
                    break;
            }
            if (gradienBrush != null)
            {
                b.SC = ConvertColorToHtml(gradienBrush.StartColor);
                b.MC = ConvertColorToHtml(gradienBrush.MiddleColor);
                b.EC = ConvertColorToHtml(gradienBrush.EndColor);
                b.R = gradienBrush.Ratio;
            }
            return b;
        }

        /// <summary>
        /// Converts a colour to a lowercase HTML string. Non-system colours go through
        /// ColorTranslator.ToHtml, which gives a colour name for named colours and a "#rrggbb" form
        /// otherwise. Six system colours are kept as their lowercase names, such as "control"; any
        /// other system colour is sent as its current RGB value.
        /// </summary>
        private string ConvertColorToHtml(Color aColor)
        {
            if (!aColor.IsSystemColor)
            {
                return System.Drawing.ColorTranslator.ToHtml(aColor).ToLowerInvariant();
            }
            else
            {
                string name = aColor.Name;
                if (name == "ActiveBorder" || name == "Control" || name == "ControlText" || name == "Window" || name == "WindowFrame" || name == "WindowText")
                {
                    return aColor.Name.ToLowerInvariant();
                }
                else
                {
                    Color c = Color.FromArgb(aColor.R, aColor.G, aColor.B);
                    return System.Drawing.ColorTranslator.ToHtml(c).ToLowerInvariant();
                }

            }
        }

        /// <summary>
        /// Returns the URL of the adjoined image when imageRenderInfo takes the image. Otherwise
        /// the URL is built from a fixed folder by image type, with small icons used for types not
        /// listed. A large icon with reference file "a.png" gives
        /// "/Runtime/images/LargeIcons/a.png".
        /// </summary>
        private string GetImagePath(QuanoLix.NodeImage anImage)
        {
            NodeImage anAdjoinedImage = imageRenderInfo.AdjoinImage(anImage);
            if (anAdjoinedImage != null)
            {
                return anAdjoinedImage.UrlName;
            }
            string defPath = "/Runtime/images/";
            string subPath = "SmallIcons/";
            switch (anImage.Type)
            {
                case NodeImage.ImageType.SmallIcon:
                    subPath = "SmallIcons/";
                    break;
                case NodeImage.ImageType.LargeIcon:
                    subPath = "LargeIcons/";
                    break;
                case NodeImage.ImageType.FreeIcon:
                    subPath = "FreeIcons/";
                    break;
                case NodeImage.ImageType.SVGIcon:
                    subPath = "SVGIcon/";
                    break;
            }
            return defPath + subPath + anImage.ReferenceFileName;
        }

        /// <summary>
        /// Computes the flags sent as MF. It adds editable-content, substitution and subordinate
        /// flags to the model object's own StateFlags, so the model is changed as a side effect. It
        /// then sets BindingErr for semantic nodes and links and clears it otherwise; in
        /// DiagramRender mode an object without a reference does not count as semantic.
        /// </summary>
        private DObjectFlags GetObjectFlags(QuanoLix.AlfaDiagramObject anObj)
        {
            DObjectFlags res = DObjectFlags.None;
            if (anObj != null)
            {
                if (anObj.IsSemantic && anObj.CanEdit)
                {
                    anObj.StateFlags = anObj.StateFlags | QuanoLix.AlfaDiagramObjectState.EditableContent;
                }
                if (anObj is QuanoLix.AlfaDiagramNode)
                {
                    QuanoLix.AlfaDiagramNode node = (QuanoLix.AlfaDiagramNode)anObj;
                    if (!node.Source.IsEmptyOrNull())
                    {
                        QuanoLix.AlfaDiagramDescription desc = node.Owner?.DiagramDef;
                        if (desc != null)
                        {
                            // A node with a source gets CanSubstitute when its diagram description
                            // lists that source as substitutable.
                            if (desc.SubstitutableShapes.ContainsKey(anObj.Source))
                            {
                                node.StateFlags = node.StateFlags | QuanoLix.AlfaDiagramObjectState.CanSubstitute;
                            }
                        }

                    }
                    if (node.IsAggregate)
                    {
                        node.StateFlags = node.StateFlags | QuanoLix.AlfaDiagramObjectState.CanAddSubordinates;
                    }

                    // The node definition can also allow substitution, when substitution is
                    // enabled with a non-empty selector, and can allow subordinates, when it has
                    // groups.
                    if (node.NodeDef != null)
                    {
                        if (node.NodeDef.EnableSubstitute && node.NodeDef.AddSelector != "")
                        {
                            node.StateFlags = node.StateFlags | QuanoLix.AlfaDiagramObjectState.CanSubstitute;
                        }
                        if (node.NodeDef.Groups.Count > 0)
                        {
                            node.StateFlags = node.StateFlags | QuanoLix.AlfaDiagramObjectState.CanAddSubordinates;
                        }
                    }
                }

                res = (DObjectFlags)anObj.StateFlags;

                bool bIsSem = anObj.IsSemanticNode || anObj.IsSemanticLink;
                if (bIsSem && Mode == BuildMode.DiagramRender)
                {
                    if (anObj.ObjRef.IsEmpty)
                    {
                        bIsSem = false;
                    }
                }
                if (bIsSem)
                {
                    res = res | DObjectFlags.BindingErr;
                }
                else
                {
                    res = res & ~DObjectFlags.BindingErr;
                }
            }

            return res;
        }

        /// <summary>
        /// Converts a node shape's image with its name and scaling; returns null when the shape or
        /// its image is missing.
        /// </summary>
        private DImage GetImage(QuanoLix.AlfaDiagramNodeShape aShape)
        {
            if (aShape == null)
            {
                return null;
            }

            return GetImage(aShape.Image, aShape.ImageName, aShape.ImageScaling);
        }

        /// <summary>
        /// Builds a DImage with a URL from GetImagePath, which may adjoin the image to the render
        /// info for saving later. Returns null for a null image.
        /// </summary>
        private DImage GetImage(QuanoLix.NodeImage nodeImage, string imageName, QuanoLix.DiagramShapeImageScaling imageScaling)
        {
            if (nodeImage == null)
            {
                return null;
            }

            DImage img = new DImage()
            {
                Name = imageName,
                Url = GetImagePath(nodeImage)

            };
            // Scale is the client default, so only other scaling types are written.
            if (imageScaling != QuanoLix.DiagramShapeImageScaling.Scale)
            {
                img.ScalingType = (int)imageScaling;
            }

            // The image's own pixel size is sent as is, without the pxmm scale.
            System.Drawing.Size aSize = nodeImage.GetImageSize();
            img.Width = aSize.Width;
            img.Height = aSize.Height;
            // Only static images carry a request path.
            if (nodeImage.Type == NodeImage.ImageType.StaticImage)
            {
                img.Path = nodeImage.RequestPathName;
            }
            // A mask colour is sent in lowercase and only when one is set.
            if (!nodeImage.MaskColor.IsEmptyOrNull())
            {
                img.MaskColor = nodeImage.MaskColor.ToLowerInvariant();
            }

            return img;
        }

        /// <summary>
        /// Scales a model rectangle to client units; a box at (1,2) sized 10 by 5 becomes (4,8)
        /// sized 40 by 20.
        /// </summary>
        private DRect GetRectangle(QuanoLix.AlfaDRect aBox)
        {
            DRect rect = new DRect()
            {
                X = (aBox.X * pxmm),
                Y = (aBox.Y * pxmm),
                Width = (aBox.Width * pxmm),
                Height = (aBox.Height * pxmm)
            };
            return rect;
        }

        /// <summary>
        /// Same scaling for an integer rectangle, with each result cast back to int.
        /// </summary>
        private DRect GetRectangle(Rectangle aBox)
        {
            DRect rect = new DRect()
            {
                X = (int)(aBox.X * pxmm),
                Y = (int)(aBox.Y * pxmm),
                Width = (int)(aBox.Width * pxmm),
                Height = (int)(aBox.Height * pxmm),
            };
            return rect;
        }

        private DPoint GetPoint(QuanoLix.AlfaDPoint aPoint)
        {
            DPoint d = new DPoint()
            {
                X = (aPoint.X * pxmm),
                Y = (aPoint.Y * pxmm)
            };

            return d;
        }

        /// <summary>
        /// Returns only the inner points of a polyline, scaled by pxmm. Four points give two bends,
        /// and fewer than three give an empty list.
        /// </summary>
        private List<DPoint> GetBendPoints(QuanoLix.AlfaDPointArray points)
        {
            List<DPoint> res = new List<DPoint>();
            for (int i = 1; i < points.Count - 1; i++)
            {
                DPoint pnt = new DPoint()
                {
                    X = (points[i].X * pxmm),
                    Y = (points[i].Y * pxmm)
                };
                res.Add(pnt);
            }
            return res;
        }

        /// <summary>
        /// Returns every point scaled by pxmm, so (2,3) becomes (8,12).
        /// </summary>
        private List<DPoint> GetAllPoints(QuanoLix.AlfaDPointArray points)
        {
            List<DPoint> res = new List<DPoint>();
            for (int i = 0; i < points.Count; i++)
            {
                DPoint pnt = new DPoint()
                {
                    X = (points[i].X * pxmm),
                    Y = (points[i].Y * pxmm)
                };
                res.Add(pnt);
            }
            return res;
        }

        /// <summary>
        /// Describes a template's background shape by type, basic style and node style; returns
        /// null when there is no background shape.
        /// </summary>
        private DTemplateBackground GetOriginalBackground(QuanoLix.AlfaDiagramNodeShape aShape)
        {
            if (aShape == null)
            {
                return null;
            }

            DTemplateBackground b = new DTemplateBackground()
            {
                Type = GetTypeFromShape(aShape),
                BasicStyle = GetBasicStyle(aShape),
                NodeStyle = GetNodeStyle(aShape)
            };
            return b;
        }

        /// <summary>
        /// An object's own tooltip is HTML-encoded and used as is. Without one, the tooltip is
        /// looked up from the object's reference.
        /// </summary>
        private string GetTooltip(QuanoLix.AlfaDiagramObject anObj)
        {
            if (!anObj.ToolTip.IsEmptyOrNull())
            {
                //tooltip computed, self or by condition
                return ConvertTooltip(anObj.ToolTip);
                
            }
          
            return GetTooltip(anObj.ObjRef);
        }

        /// <summary>
        /// Looks a reference up in IDicts.ImageDict and HTML-encodes the value. Returns null when
        /// there is no dictionary, the reference is empty or the lookup fails.
        /// </summary>
        private string GetTooltip(QuanoLix.AlfaReference aRef)
        {
            if (IDicts == null)
            {
                return null;
            }
            if (aRef.IsEmpty)
            {
                return null;
            }
            string value;
            if (!IDicts.ImageDict.TryGetValue(aRef, out value))
            {
                return null;
            }
            return ConvertTooltip(value);
        }

        /// <summary>
        /// Same lookup as GetTooltip, but in the navigation dictionary used for areas that lead to
        /// a navigation diagram.
        /// </summary>
        private string GetNDTooltip(QuanoLix.AlfaReference aRef)
        {
            if (IDicts == null)
            {
                return null;
            }
            if (aRef.IsEmpty)
            {
                return null;
            }
            string value;
            if (!IDicts.NDImageDict.TryGetValue(aRef, out value))
            {
                return null;
            }
            return ConvertTooltip(value);
        }

        /// <summary>
        /// HTML-encodes a tooltip, so "a&lt;b" becomes "a&amp;lt;b". Null and empty strings are
        /// returned unchanged.
        /// </summary>
        private string ConvertTooltip(string aTooltip)
        {
            if (!String.IsNullOrEmpty(aTooltip))
            {
                aTooltip = System.Web.HttpUtility.HtmlEncode(aTooltip);
            }
            return aTooltip;
        }

        /// <summary>
        /// Removes carriage returns, so "a\r\nb" becomes "a\nb". Null stays null.
        /// </summary>
        private string ConvertString(string str)
        {
            if (str == null)
            {
                return null;
            }
            return str.Replace("\r", "");
        }

        /// <summary>
        /// Strips carriage returns from every string value in the dictionary in place; other values
        /// are left alone.
        /// </summary>
        private void ConvertItemData(Dictionary<string, object> aData)
        {
            foreach (string key in aData.Keys)
            {
                object o = aData[key];
                if (o != null && o is string)
                {
                    string s = ConvertString((string)o);
                    if (s != null)
                    {
                        aData[key] = s;
                    }
                }
            }
        }
         
        /// <summary>
        /// Build modes read by Init, GetGraph and GetObjectFlags. Only DiagramRender skips
        /// invisible objects and requires a reference for semantic objects; DiagramRender and
        /// DiagramDesignInteraction build no design templates.
        /// </summary>
        public enum BuildMode
        {
            DiagramRender,
            DiagramDesign,
            ShapeTemplateDesign,
            WFDiagramDesign,
            DiagramDesignInteraction
        };
    }
