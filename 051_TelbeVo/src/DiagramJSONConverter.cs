using System;
using AlfaCore;
using QuanoLix;
using System.Drawing;
using System.Collections.Generic;
using QuanoLix.Utilities;
using System.Xml;
using System.IO;
using ZendeLin;
using System.Collections;

namespace TelbeVo
{
    public partial class DiagramJSONConverter
    {
        /// <summary>
        /// The diagram given to the constructor. The Update methods read and rewrite it through its
        /// IdHash and Objects, and UpdateDiagramObject checks its IsToolbox, whatever diagram a
        /// Create method was passed.
        /// </summary>
        private AlfaDiagram diagram = null;
        private AlfaDiagramFormatSizeUnit sizeUnit = AlfaDiagramFormatSizeUnit.Millimeter;
        /// <summary>
        /// Copied from the constructor's diagram. When true, every GetDev and GetLog conversion
        /// returns its input unchanged; when false they scale by pxMM, even for Create calls that
        /// receive a different diagram.
        /// </summary>
        private bool bPixelUnits = false;
        /// <summary>
        /// Scale between logical and device units. GetDev methods multiply by it and GetLog methods
        /// divide and floor, so 10 logical units go out as 40 and 41 device units come back as 10.
        /// </summary>
        private double pxMM = 4;
        /// <summary>
        /// Model source cast from the diagram. DownloadIDocImages uses its ImageManager and
        /// RenderDiagramAttributes uses its GuiScheme font; the cast in the constructor throws
        /// InvalidCastException for any other ModelSource type.
        /// </summary>
        private AlfaModelSource ms = null;

        /// <summary>
        /// Collects node images while shapes render, since RenderNodeShape passes each image to its
        /// AdjoinImage. RenderDiagramImages lists the collected images and DownloadIDocImages saves
        /// them. Only CreateDiagramJSForCommands clears it, so images from earlier renders stay in
        /// it across CreateDiagramJSForItems and CreateDiagramJS calls.
        /// </summary>
        private NodeImageRenderInfo imageRenderInfo = new NodeImageRenderInfo();

        /// <summary>
        /// Caches the diagram's unit settings and model source; the conversion helpers use these
        /// cached values rather than re-reading a diagram.
        /// </summary>
        public DiagramJSONConverter(AlfaDiagram aDiagram)
        {
            diagram = aDiagram;
            sizeUnit = aDiagram.FormatSizeUnit;
            bPixelUnits = aDiagram.PixelUnits;
            ms = (AlfaModelSource)aDiagram.ModelSource;

            // The icon and image paths are taken from the runtime environment only when IsEmpty
            // reports so. The ImageRenderInfo setter can later replace the object with one that
            // carries its own paths.
            if (imageRenderInfo.IsEmpty())
            {
                imageRenderInfo.SmallIconPath = AlfaRunTimeEnv.SmallIconsPath;
                imageRenderInfo.LargeIconPath = AlfaRunTimeEnv.LargeIconsPath;
                imageRenderInfo.FreeIconPath = AlfaRunTimeEnv.FreeIconsPath;
                imageRenderInfo.DocImagePath = AlfaRunTimeEnv.TmpRelativePath;
            }
        }

        /// <summary>
        /// Setting this replaces the object that rendering fills and that DownloadIDocImages saves
        /// from; the runtime paths set in the constructor do not carry over to the new object.
        /// </summary>
        public NodeImageRenderInfo ImageRenderInfo
        {
            set
            {
                this.imageRenderInfo = value;
            }
            get
            {
                return this.imageRenderInfo;
            }
        }

        /// <summary>
        /// Saves the collected images as document images under a root one level above the web
        /// runtime directory, and returns what SaveNodeImages returns. With no images collected it
        /// returns an empty array without calling the image manager.
        /// </summary>
        public AlfaStrArray DownloadIDocImages()
        {
            if (imageRenderInfo.Images != null && imageRenderInfo.Images.Count > 0)
            {
                string aRootPath = Path.Combine(AlfaRunTimeEnv.WebRuntimePhysDir, @"..\");
                QuanoLix.AlfaStrArray ret = ms.ImageManager.SaveNodeImages(imageRenderInfo.Images, aRootPath, NodeImage.ImageType.DocImage);
                return ret;
            }
            else return new AlfaStrArray();
        }

        /// <summary>
        /// Builds a DiagramJS for a batch of client commands. Only objects named by create or set
        /// commands are rendered, and each attr_prop command gets the current diagram attributes
        /// serialized into its nv field.
        /// </summary>
        public DiagramJS CreateDiagramJSForCommands(QuanoLix.AlfaDiagram aDiagram, List<DCommand> cmds)
        {
            // Cleared first, so the images listed in the result come only from what this call
            // renders.
            imageRenderInfo.Clear();

            DiagramJS jsd = CreateDiagramJSObject(aDiagram);
            AlfaDiagramObjectArray objs = new AlfaDiagramObjectArray();
            // Keyed by cmd.obj, so an object named by several commands is added to objs once, at
            // the position of its first create or set command.
            Hashtable dup = new Hashtable();

            for (int i = 0; i < cmds.Count; ++i)
            {
                DCommand cmd = cmds[i];
                switch (cmd.type)
                {
                    case "create":
                        // A create command adds pObj as given, while a set command adds it only
                        // when it is not null; either way the key is marked and later commands for
                        // the same object are skipped. Example: the commands create A, set A, set
                        // B yield objs A, B.
                        if (dup[cmd.obj] == null)
                        {
                            AlfaDiagramObject obj = cmd.pObj;
                            objs.Add(obj);
                            dup[cmd.obj] = cmd.obj;
                        }

                        break;
                    case "set":
                        if (dup[cmd.obj] == null)
                        {
                            AlfaDiagramObject obj = cmd.pObj;
                            if (obj != null)
                            {
                                objs.Add(obj);
                                dup[cmd.obj] = cmd.obj;
                            }
                        }
                        break;
                    case "attr_prop":
                        {
                            // A fresh attribute object is filled from aDiagram and serialized with
                            // the known type list. The string is written into the command itself,
                            // so the caller sees it in cmd.nv after this method returns.
                            DiagramAttributesJS attr = new DiagramAttributesJS();
                            this.RenderDiagramAttributes(attr, aDiagram);
                            cmd.nv = WebUtils.SerializeJSObject(attr, GetDiagramKnownTypes());
                        }
                        break;
                }
            }

            // Objects are rendered before images are listed because RenderNodeShape registers
            // images in imageRenderInfo, and RenderDiagramImages reads only what has been
            // registered by then.
            RenderDiagramObjects(jsd, objs);
            RenderDiagramImages(jsd);

            return jsd;
        }

        /// <summary>
        /// Renders exactly the given objects in their order, without arrow lengths, templates,
        /// attributes or selection. Images collected by earlier calls are still listed, because
        /// imageRenderInfo is not cleared here.
        /// </summary>
        public DiagramJS CreateDiagramJSForItems(QuanoLix.AlfaDiagram aDiagram, QuanoLix.AlfaDiagramObjectArray items)
        {
            DiagramJS jsd = CreateDiagramJSObject(aDiagram);
            RenderDiagramObjects(jsd, items);
            RenderDiagramImages(jsd);

            return jsd;
        }

        /// <summary>
        /// Full render of a diagram: the header, scaled arrow lengths, all objects, templates,
        /// images, diagram and page split attributes, and the selection.
        /// </summary>
        public DiagramJS CreateDiagramJS(QuanoLix.AlfaDiagram aDiagram)
        {
            DiagramJS jsd = CreateDiagramJSObject(aDiagram);
            // Each entry of the static ArrowLengths table is scaled and truncated; for example, 5
            // becomes 20 outside pixel units.
            int n = AlfaDiagramLinkShape.ArrowLengths.Length;
            jsd.arrLen = new int[n];
            for (int i = 0; i < n; ++i)
            {
                jsd.arrLen[i] = (int)this.GetDevValue(AlfaDiagramLinkShape.ArrowLengths[i]);
            }

            RenderDiagramObjects(jsd, aDiagram.Objects);
            // Runs before RenderDiagramImages, so any image registered while the templates render
            // is listed too.
            this.CreateObjectTemplates(jsd, aDiagram);
            this.RenderDiagramImages(jsd);

            // Attributes and PageSplitAttributes are read from jsd and filled in place; they are
            // not created here.
            DiagramAttributesJS attr = jsd.Attributes;
            RenderDiagramAttributes(attr, aDiagram);

            PageSplitAttributesJS attr1 = jsd.PageSplitAttributes;
            RenderPageSplitAttributes(attr1, aDiagram);

            RenderSelection(jsd, aDiagram);

            return jsd;
        }

        /// <summary>
        /// Fills the header fields shared by every Create method. Pixel diagrams send their width
        /// and height as they are, point and inch sizes are converted to millimetres first, and
        /// millimetre sizes are scaled directly. For example, a 210 mm width becomes 840 with pxMM
        /// 4 outside pixel units.
        /// </summary>
        private DiagramJS CreateDiagramJSObject(QuanoLix.AlfaDiagram aDiagram)
        {
            DiagramJS jsd = new DiagramJS();
            // Used for a unit value not listed in the switch, which also leaves width and height
            // unset.
            string aSizeUnit = "mm";

            switch (aDiagram.FormatSizeUnit)
            {
                case AlfaDiagramFormatSizeUnit.Pixel:
                    aSizeUnit = "px";
                    jsd.width = aDiagram.Width;
                    jsd.height = aDiagram.Height;
                    break;
                case AlfaDiagramFormatSizeUnit.Point:
                    aSizeUnit = "pt";
                    jsd.width = this.GetDevValue(AlfaDiagram.ConvertToMillimeter(aDiagram.Width, aDiagram.FormatSizeUnit));
                    jsd.height = this.GetDevValue(AlfaDiagram.ConvertToMillimeter(aDiagram.Height, aDiagram.FormatSizeUnit));
                    break;
                case AlfaDiagramFormatSizeUnit.Inch:
                    aSizeUnit = "in";
                    jsd.width = this.GetDevValue(AlfaDiagram.ConvertToMillimeter(aDiagram.Width, aDiagram.FormatSizeUnit));
                    jsd.height = this.GetDevValue(AlfaDiagram.ConvertToMillimeter(aDiagram.Height, aDiagram.FormatSizeUnit));
                    break;
                case AlfaDiagramFormatSizeUnit.Millimeter:
                    aSizeUnit = "mm";
                    jsd.width = this.GetDevValue(aDiagram.Width);
                    jsd.height = this.GetDevValue(aDiagram.Height);

                    break;
            }
            jsd.sizeUnit = aSizeUnit;
            jsd.objCount = aDiagram.Objects.Count;
            jsd.modified = aDiagram.Modified;
            jsd.uidCounter = aDiagram.UniqueIdCounter;
            // Sent truncated to an integer, so a fractional pxMM reaches the client rounded down.
            jsd.pxmm = (int)pxMM;
            // Five logical units in device units, which is 20 outside pixel units.
            jsd.minobj = this.GetDevValue(5);
            jsd.shsize = this.GetDevValue(aDiagram.State.ShadowSize);
            jsd.pixelUnits = aDiagram.PixelUnits;
            return jsd;
        }

        /// <summary>
        /// Appends the UniqueIdStr of each selected object to RelativeIds in selection order. With
        /// no State nothing is added, and entries already in RelativeIds are kept.
        /// </summary>
        public void RenderSelection(DiagramJS jsd, AlfaDiagram aDiagram)
        {
            if (aDiagram.State != null)
            {
                // first add the objects in the order they are displaying for selection
                for (int i = 0; i < aDiagram.State.Selected.Count; i++)
                {
                    AlfaDiagramObject obj = aDiagram.State.Selected[i];
                    jsd.RelativeIds.Add(obj.UniqueIdStr);
                }
            }
        }

        /// <summary>
        /// Copies the grid, layout, save and format settings into jsa. Unlike the header, width and
        /// height go out unscaled in the diagram's own unit, and UpdateDiagramAttributes stores
        /// them back unscaled. Only the grid step is scaled.
        /// </summary>
        public void RenderDiagramAttributes(DiagramAttributesJS jsa, AlfaDiagram aDiagram)
        {
            jsa.drawGrid = aDiagram.Attributes.DrawGrid;
            jsa.grid = this.GetDevValue(aDiagram.Attributes.GridX);
            jsa.gridMode = aDiagram.Attributes.GridMode;
            jsa.layoutMode = aDiagram.Attributes.LayoutMode;
            // Rulers are always sent as off.
            jsa.rulers = false;
            jsa.strait = aDiagram.Attributes.StraitConnection;
            jsa.center = aDiagram.Attributes.CenterConnection;
            jsa.save = aDiagram.Attributes.SaveWorkInProgress;
            jsa.autoSave = aDiagram.Attributes.AutoSavePeriod;
            jsa.format = aDiagram.Format;
            jsa.landscape = aDiagram.Landscape;
            jsa.sizeUnit = (int)aDiagram.FormatSizeUnit;
            jsa.width = aDiagram.Width;
            jsa.height = aDiagram.Height;
            jsa.fontName = ms.GuiScheme.AppFont.Name;

            // Only toolbox diagrams with a visible background shape send it. It is rendered over a
            // box that starts at the origin and is sized to the whole diagram.
            if (aDiagram.IsToolbox && aDiagram.VisibleBackgroundShape && aDiagram.BackgroundShape != null)
            {
                // The shape borrows the diagram's State for rendering; CreateBrush reads State for
                // automatic gradients. The finally block sets State back to null even when
                // rendering throws.
                try
                {
                    aDiagram.BackgroundShape.State = aDiagram.State;
                    jsa.bshape = new DiagramNodeJS();
                    AlfaDRect rt = new AlfaDRect(0, 0, aDiagram.Width, aDiagram.Height);
                    RenderNodeShape(jsa.bshape, aDiagram.BackgroundShape, rt);
                }
                finally
                {
                    aDiagram.BackgroundShape.State = null;
                }
            }
        }

        /// <summary>
        /// Copies the print page settings in page units, then adds the printable area in device
        /// units through SetPageSplitDevValues.
        /// </summary>
        public void RenderPageSplitAttributes(PageSplitAttributesJS jsa, AlfaDiagram aDiagram)
        {
            jsa.viewPageSplit = aDiagram.Attributes.ViewPrintLayout;
            jsa.format = aDiagram.Attributes.Format;
            jsa.landscape = aDiagram.Attributes.Landscape;
            jsa.sizeUnit = (int)aDiagram.Attributes.PageSizeUnit;
            jsa.width = aDiagram.Attributes.PageWidth;
            jsa.height = aDiagram.Attributes.PageHeight;
            jsa.mTop = aDiagram.Attributes.TopMargin;
            jsa.mLeft = aDiagram.Attributes.LeftMargin;
            jsa.mRight = aDiagram.Attributes.RightMargin;
            jsa.mBottom = aDiagram.Attributes.BottomMargin;
            this.SetPageSplitDevValues(jsa);
        }

        /// <summary>
        /// Computes px_width and px_height from the page size minus the margins. Example in
        /// millimetres: a width of 210 with left and right margins of 10 gives 190, which becomes
        /// 760 after scaling by 4 outside pixel units. If either printable dimension is zero or
        /// negative, it returns and leaves both px fields as they were.
        /// </summary>
        public void SetPageSplitDevValues(PageSplitAttributesJS jsa)
        {
            double pageWidth = jsa.width - jsa.mLeft - jsa.mRight;
            double pageHeight = jsa.height - jsa.mTop - jsa.mBottom;
            // This local comes from jsa and hides the field of the same name.
            AlfaDiagramFormatSizeUnit sizeUnit = (AlfaDiagramFormatSizeUnit)jsa.sizeUnit;
            if (pageWidth <= 0 || pageHeight <= 0) return;
            switch (sizeUnit)
            {
                // Pixel sizes are only truncated, never scaled by pxMM.
                case AlfaDiagramFormatSizeUnit.Pixel:
                    jsa.px_width = (int)pageWidth;
                    jsa.px_height = (int)pageHeight;
                    break;
                case AlfaDiagramFormatSizeUnit.Point:
                    jsa.px_width = (int)this.GetDevValue(AlfaDiagram.ConvertToMillimeter(pageWidth, sizeUnit));
                    jsa.px_height = (int)this.GetDevValue(AlfaDiagram.ConvertToMillimeter(pageHeight, sizeUnit));

                    break;
                case AlfaDiagramFormatSizeUnit.Inch:
                    jsa.px_width = (int)this.GetDevValue(AlfaDiagram.ConvertToMillimeter(pageWidth, sizeUnit));
                    jsa.px_height = (int)this.GetDevValue(AlfaDiagram.ConvertToMillimeter(pageHeight, sizeUnit));

                    break;
                case AlfaDiagramFormatSizeUnit.Millimeter:
                    jsa.px_width = (int)this.GetDevValue(pageWidth);
                    jsa.px_height = (int)this.GetDevValue(pageHeight);
                    break;
            }
        }

        /// <summary>
        /// Replaces jsd.objects with a new list and converts each object in order, so an object's
        /// index in the output matches its index in objects.
        /// </summary>
        void RenderDiagramObjects(DiagramJS jsd, AlfaDiagramObjectArray objects)
        {
            jsd.objects = new List<DiagramObjectJS>(objects.Count);
            for (int i = 0; i < objects.Count; i++)
            {
                AlfaDiagramObject obj = objects[i];
                DiagramObjectJS djs = CreateDiagramObjectJS(obj);

                jsd.objects.Add(djs);
            }
        }

        /// <summary>
        /// Adds one DImage per collected image, pairing its request path with its URL name, and
        /// does nothing when no images were collected. Entries are appended to jsd.images, which
        /// must already exist.
        /// </summary>
        private void RenderDiagramImages(DiagramJS jsd)
        {
            if (imageRenderInfo.Images != null && imageRenderInfo.Images.Count > 0)
            {
                System.Collections.IDictionaryEnumerator vals = imageRenderInfo.Images.GetEnumerator();
                while (vals.MoveNext())
                {
                    NodeImage nodeImage = (NodeImage)vals.Value;
                    jsd.images.Add(new DImage(nodeImage.RequestPathName, this.ConvertBackslash(nodeImage.UrlName)));
                }
            }
        }

        /// <summary>
        /// Turns backslash path separators into forward slashes; for example, "img\icons\a.png"
        /// becomes "img/icons/a.png".
        /// </summary>
        private string ConvertBackslash(string aString)
        {
            return aString.Replace(@"\", @"/");
        }

        /// <summary>
        /// Builds the client's creation templates: two container placeholders, three fixed shapes,
        /// and one template per visible menu item of the engine's buttons. Each template is a
        /// detached object from the diagram's factory methods, moved to the origin or stripped of
        /// its points before conversion.
        /// </summary>
        private void CreateObjectTemplates(DiagramJS jsd, AlfaDiagram aDiagram)
        {
            jsd.templates = new List<DiagramObjectJS>();
            AlfaDiagramObject obj = null;
            DiagramObjectJS djs = null;
            // The placeholders go first, so the fixed templates and the menu templates follow them
            // in jsd.templates.
            CreateContainerPlaceholders(jsd);

            // Fixed templates get the id "DEF_" plus the short object name. The rectangle and text
            // box use a 40 by 20 box, and the decoration box uses 20 by 10.
            obj = aDiagram.CreateObjectTemplate("Rectangle");
            ((AlfaDiagramNodeBase)obj).Box = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(40, 20));
            djs = CreateDiagramObjectJS(obj);
            djs.id = "DEF_" + obj.ObjectNameShort;
            jsd.templates.Add(djs);

            obj = aDiagram.CreateObjectTemplate("Text Box");
            ((AlfaDiagramTextBox)obj).Box = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(40, 20));
            djs = CreateDiagramObjectJS(obj);
            djs.id = "DEF_" + obj.ObjectNameShort;
            jsd.templates.Add(djs);

            // The decoration box is made with no pen or fill colour, and its text is left aligned
            // and vertically centred.
            obj = aDiagram.CreateObjectTemplate("Decoration Box");
            AlfaDiagramDecorBox box = obj as AlfaDiagramDecorBox;
            box.Box = new AlfaDRect(new AlfaDPoint(0, 0), new AlfaDSize(20, 10));
            box.PenAttr.Color = Color.Empty;
            box.BackColor = Color.Empty;
            box.TextAttr.HorAlign = HorAlignment.Left;
            box.TextAttr.VerAlign = VerAlignment.Center;
            djs = CreateDiagramObjectJS(obj);
            djs.id = "DEF_" + obj.ObjectNameShort;
            jsd.templates.Add(djs);

            // The engine must be a TorlafenEmptySemanticEngine; another engine type gives null
            // here and the call below throws.
            AlfaEmptySemanticEngine eng = aDiagram.Engine as AlfaEmptySemanticEngine;
            // Buttons without menu items are skipped. Only visible items produce templates, and
            // each template's id is the menu item's Id.
            AlfaButtonArray buttons = eng.GetAvailableButtons();
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Count; i++)
                {
                    AlfaButton button = buttons[i];
                    if (button.MenuItems.Count == 0) continue;
                    for (int j = 0; j < button.MenuItems.Count; j++)
                    {
                        AlfaButton item = button.MenuItems[j];
                        if (!item.Visible) continue;

                        // The item's Tag decides how the template is made. The checks run in order
                        // and only the first match is used; user items take their original size at
                        // the origin, and user links lose their points.
                        if (item.Tag is AlfaDiagramUserItemCreateAction)
                        {
                            AlfaDiagramUserItem node = aDiagram.CreateUserItemTemplate(item.Parameters);
                            node.Box = new AlfaDRect(new AlfaDPoint(0, 0), node.OriginalSize);
                            djs = CreateDiagramObjectJS(node);
                            djs.id = item.Id;
                            jsd.templates.Add(djs);
                        }
                        else if (item.Tag is AlfaDiagramUserLinkCreateAction)
                        {
                            AlfaDiagramUserLink link = aDiagram.CreateUserLinkTemplate(item.Parameters);
                            link.Points.Clear();
                            djs = CreateDiagramObjectJS(link);
                            djs.id = item.Id;
                            jsd.templates.Add(djs);
                        }
                        else if (item.Tag is AlfaDiagramDesignedShapeCreateAction)
                        {
                            // A designed shape is checked as a user link, then a user item, then a
                            // plain node. Links lose their points, user items take their original
                            // size, and plain nodes keep their current size; user items and plain
                            // nodes are moved to the origin. Any other result is converted
                            // unchanged.
                            AlfaDiagramObject node = aDiagram.CreateDesignedShapeTemplate(item.Parameters);
                            if (node is AlfaDiagramUserLink)
                            {
                                AlfaDiagramUserLink link = node as AlfaDiagramUserLink;
                                link.Points.Clear();
                            }
                            else if (node is AlfaDiagramUserItem)
                            {
                                AlfaDiagramUserItem item0 = node as AlfaDiagramUserItem;
                                item0.Box = new AlfaDRect(new AlfaDPoint(0, 0), item0.OriginalSize);
                            }
                            else if (node is AlfaDiagramNode)
                            {
                                AlfaDiagramNodeBase node0 = node as AlfaDiagramNodeBase;
                                AlfaDSize sz = node0.Box.Size;
                                node0.Box = new AlfaDRect(new AlfaDPoint(0, 0), sz);
                            }
                            djs = CreateDiagramObjectJS(node);
                            djs.id = item.Id;
                            jsd.templates.Add(djs);
                        }

                        else
                        {
                            // Otherwise the Tag is read as a template name, and an item with a
                            // non-string Tag is skipped.
                            string ot = item.Tag as string;
                            if (ot == null) continue; //if the template is not present then reject
                            obj = aDiagram.CreateObjectTemplate(ot);
                            if (obj is AlfaDiagramLink) ((AlfaDiagramLink)obj).Points.Clear();
                            // Toolbox templates are half the size of diagram templates: a 10 by 10
                            // box and an arrow length of 5, against 40 by 20 and 10.
                            if (aDiagram.IsToolbox)
                            {
                                if (obj is AlfaDiagramNodeBase) ((AlfaDiagramNodeBase)obj).Box = new AlfaDRect(0, 0, 10, 10);
                                if (obj is AlfaDiagramPolygonalObject) ((AlfaDiagramPolygonalObject)obj).ArrowLength = 5;
                            }
                            else
                            {
                                if (obj is AlfaDiagramNodeBase) ((AlfaDiagramNodeBase)obj).Box = new AlfaDRect(0, 0, 40, 20);
                                if (obj is AlfaDiagramPolygonalObject) ((AlfaDiagramPolygonalObject)obj).ArrowLength = 10;
                            }

                            djs = CreateDiagramObjectJS(obj);
                            djs.id = item.Id;
                            // Set after CreateDiagramObjectJS, so the design name prefix replaces
                            // the group owner id that BeforeRenderShape wrote.
                            djs.growner = obj.GetDesignNamePrefix();
                            jsd.templates.Add(djs);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds two empty container objects with the fixed ids "__ov" and "__nv" to the template
        /// list.
        /// </summary>
        private void CreateContainerPlaceholders(DiagramJS jsd)
        {
            DiagramObjectJS djs = null;
            djs = new DiagramContainerBaseJS();
            djs.id = "__ov";
            jsd.templates.Add(djs);

            djs = new DiagramContainerBaseJS();
            djs.id = "__nv";
            jsd.templates.Add(djs);
        }

        /// <summary>
        /// Converts one model object. It picks the JS type, sets the type name and id, and marks
        /// the load state of sourced objects. BeforeRenderShape then copies object-level data
        /// before RenderShape handles the shape.
        /// </summary>
        public DiagramObjectJS CreateDiagramObjectJS(AlfaDiagramObject anObj)
        {
            DiagramObjectJS ret = CreateShapeObject(anObj);

            ret.ot = anObj.ObjectNameShort;
            ret.id = anObj.UniqueIdStr;
            // s is set only for objects with a Source: 1 if the Initialized state flag is set, 2
            // if not. Objects without a Source keep the default value.
            if (!String.IsNullOrEmpty(anObj.Source))
            {
                bool bLoaded = (( anObj.StateFlags & AlfaDiagramObjectState.Initialized ) != 0);
                ret.s = bLoaded ? 1 : 2;
            }

            // Runs before RenderShape, so the flags, the shape text and, for rectangle objects and
            // icons, the shape image it sets are already in place when the shape is rendered.
            BeforeRenderShape(ret, anObj);

            RenderShape(ret, anObj.Shape);

            return ret;
        }

        /// <summary>
        /// Chooses the JS class from the object: text boxes by object type, everything else by
        /// shape type. The first matching check wins, so moving a broader check above a narrower
        /// one changes the class sent for shapes that match both. Unmatched shapes get a plain
        /// DiagramObjectJS.
        /// </summary>
        private DiagramObjectJS CreateShapeObject(AlfaDiagramObject anObj)
        {
            if (anObj is AlfaDiagramTextBox) return new DiagramTextBoxJS();
            else if (anObj.Shape is AlfaDiagramContainerShape)
            {
                return new DiagramContainerJS();
            }
            else if (anObj.Shape is AlfaDiagramEllipseShape)
            {
                return new DiagramEllipseJS();
            }

            else if (anObj.Shape is AlfaDiagramLinkShape)
            {
                return new DiagramLinkJS();
            }
            else if (anObj.Shape is AlfaDiagramPolygonShape)
            {
                return new DiagramPolygonJS();
            }
            else if (anObj.Shape is AlfaDiagramPoolShape)
            {
                return new DiagramPoolJS();
            }
            else if (anObj.Shape is AlfaDiagramPolygonalShape)
            {
                return new DiagramPolygonalJS();
            }

            else if (anObj.Shape is AlfaDiagramNodeShape)
            {
                return new DiagramNodeJS();
            }

            else if (anObj.Shape is AlfaDiagramLineShape)
            {
                return new DiagramLineJS();
            }

            else return new DiagramObjectJS();
        }

        /// <summary>
        /// Uses the same first-match order for the children of a container shape, producing the
        /// container variants. An unmatched shape gets a plain DiagramShapeJS.
        /// </summary>
        private DiagramShapeJS CreateContainerShapeObject(AlfaDiagramObjectShape aShape)
        {

            if (aShape is AlfaDiagramEllipseShape)
            {
                return new DiagramContainerEllipseJS();
            }

            else if (aShape is AlfaDiagramPolygonShape)
            {
                return new DiagramContainerPolygonJS();
            }

            else if (aShape is AlfaDiagramPolygonalShape)
            {
                return new DiagramContainerPolygonalJS();
            }

            else if (aShape is AlfaDiagramNodeShape)
            {
                return new DiagramContainerNodeJS();
            }

            else if (aShape is AlfaDiagramLineShape)
            {
                return new DiagramContainerLineJS();
            }

            else return new DiagramShapeJS();
        }

        /// <summary>
        /// Copies object-level data to jso, and also changes the model object: it may add state
        /// flags and, for nodes without a Source, overwrite ShapeText. jso must be the type
        /// CreateShapeObject chose, because user items, links and text boxes are cast to their
        /// matching JS types.
        /// </summary>
        public void BeforeRenderShape(DiagramObjectJS jso, AlfaDiagramObject anObj)
        {
            // EditableContent is only added here, never removed, so a flag set on an earlier
            // render stays even if the object is no longer editable.
            if (anObj.IsSemantic && anObj.CanEdit)
            {
                anObj.StateFlags = anObj.StateFlags | AlfaDiagramObjectState.EditableContent;
            }

            if (anObj is AlfaDiagramNode)
            {
                AlfaDiagramNode node = (AlfaDiagramNode)anObj;
                // CanSubstitute needs a NodeDef that enables substitution and has a non-empty
                // AddSelector.
                if (node.NodeDef != null && node.NodeDef.EnableSubstitute && node.NodeDef.AddSelector != "")
                    node.StateFlags = node.StateFlags | AlfaDiagramObjectState.CanSubstitute;

                // A node without a Source shows its content as is when that content is plain text,
                // and shows its design name for any other content type.
                if (String.IsNullOrEmpty(node.Source))
                {
                    if (node.ContentType == AlfaDiagramObjectContentType.PlainText) node.ShapeText = node.OriginalContent;
                    else node.ShapeText = node.DesignName;
                }
            }

            string gr_owner_id;
            // Ids are written with XmlConvert. An object with no group owner sends an empty string
            // rather than null, and the link and text box ids below follow the same rule.
            if (anObj.GroupOwner != null) gr_owner_id = XmlConvert.ToString(anObj.GroupOwner.UniqueId);
            else gr_owner_id = "";

            jso.growner = gr_owner_id;

            // send top Object State Flags
            jso.sf = (int)anObj.StateFlags;
            // sf above is read after the flag additions, so it includes EditableContent and
            // CanSubstitute when they were just set.
            jso.pf = (int)anObj.PersistentFlags;
            jso.hi = anObj.HiddenInternal ? 1 : 0;
            jso.hu = anObj.HiddenByUser ? 1 : 0;

            if (anObj is AlfaDiagramUserItem)
            {
                AlfaDiagramUserItem ni = (AlfaDiagramUserItem)anObj;
                // The user item's JS object is cast to DiagramContainerJS. This holds only if the
                // item's shape made CreateShapeObject return a container object; otherwise the
                // cast throws.
                DiagramContainerJS djso = (DiagramContainerJS)jso;
                if (!ni.IsResizableItem())
                {
                    jso.pf = (int)(anObj.PersistentFlags | AlfaDiagramObjectPersistentState.None);
                }
                djso.oc = ni.OriginalContent;
            }

            // Only the first matching branch of this chain runs.
            if (anObj is AlfaDiagramLink)
            {
                AlfaDiagramLink link = (AlfaDiagramLink)anObj;
                DiagramLinkJS ljs = (DiagramLinkJS)jso;

                string link_from;
                if (link.From != null) link_from = XmlConvert.ToString(link.From.UniqueId);
                else link_from = "";

                ljs.from = link_from;

                string link_to;
                if (link.To != null) link_to = XmlConvert.ToString(link.To.UniqueId);
                else link_to = "";

                ljs.to = link_to;
            }

            else if (anObj is AlfaDiagramTextBox)
            {
                AlfaDiagramTextBox tbox = (AlfaDiagramTextBox)anObj;
                // The box's Text is its content and its shape text at once (AlfaDiagramTextBox keeps
                // no separate original content), so nothing is copied here.
                DiagramTextBoxJS tjs = (DiagramTextBoxJS)jso;

                string att_id;
                if (tbox.AttachedTo != null) att_id = XmlConvert.ToString(tbox.AttachedTo.UniqueId);
                else att_id = "";

                tjs.att = att_id;
                tjs.tinfo.Set(tbox.TieInfo);
                // The distance is scaled to device units after the copy, and UpdateTextBoxInfo
                // divides it back.
                tjs.tinfo.o = this.GetDevValue(tjs.tinfo.o);
            }
            else if (anObj is AlfaDiagramRectObj)
            {
                ((AlfaDiagramRectObj)anObj).SetShapeImage();
            }
            else if (anObj is AlfaDiagramIcon)
            {
                ((AlfaDiagramIcon)anObj).SetShapeImage();
            }
        }

        /// <summary>
        /// Renders a container: its background shape, original size, original shape, and each
        /// visible child shape. A zero or negative width or height returns at once and leaves all
        /// these fields unset.
        /// </summary>
        private void RenderContainerShape(DiagramContainerJS jso, AlfaDiagramContainerShape aShape)
        {
            AlfaDRect shBox0 = ((AlfaDiagramNodeShape)aShape).Box;
            if (shBox0.Width <= 0 || shBox0.Height <= 0) return;

            jso.lout = (int)aShape.LayoutType;
            jso.vb = aShape.VisibleBackgroundShape;
            jso.bgshape = new DiagramContainerNodeJS();

            // When the background is hidden and an original back shape exists, the original is
            // drawn as the background; otherwise the container shape itself is. Both are drawn in
            // the container's box.
            if (!aShape.VisibleBackgroundShape && aShape.OriginalBackShape != null)
                RenderNodeShape(jso.bgshape, (AlfaDiagramNodeShape)aShape.OriginalBackShape, ((AlfaDiagramNodeShape)aShape).Box);
            else
                RenderNodeShape(jso.bgshape, aShape, ((AlfaDiagramNodeShape)aShape).Box);

            // Outside pixel units each dimension is multiplied by pxMM and truncated to an
            // integer.
            Size devsz = this.GetDevSize(aShape.OriginalSize);
            jso.orgsz = new DSize(devsz);

            if (aShape.OriginalBackShape != null)
            {
                jso.orgshape = new DiagramContainerNodeJS();
                RenderNodeShape(jso.orgshape, aShape.OriginalBackShape, ((AlfaDiagramNodeShape)aShape).Box);
            }

            {
                if (aShape.Shapes.Count > 0)
                {
                    // The array has one slot per child, but hidden children are skipped and leave
                    // null at their index, so the client's indices stay equal to the model's.
                    jso.shapes = new DiagramShapeJS[aShape.Shapes.Count];
                    for (int i = 0; i < aShape.Shapes.Count; i++)
                    {
                        AlfaDiagramObjectShape shape = aShape.Shapes[i];
                        if (!shape.Visible) continue;
                        DiagramShapeJS ds = this.CreateContainerShapeObject(shape);
                        jso.shapes[i] = ds;
                        // The original geometry is written first, then the anchor, then the
                        // current shape.
                        RenderShapeOriginal(ds, shape);
                        ds.a = (int)shape.Anchor;
                        RenderShape(ds, shape);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the box, borders, fill, text, title and lane settings. Box, border size, text
        /// heights and column widths are scaled, while the grid pen width goes out unscaled.
        /// </summary>
        private void RenderPoolShape(DiagramPoolJS jso, AlfaDiagramPoolShape aShape)
        {
            jso.opty = aShape.GetOpacity();
            jso.box = new DRect(GetDevRect(aShape.Box));
            jso.bdb = aShape.BoxDoubleBorder ? 1 : 0;
            jso.db = this.GetDevValue(aShape.DoubleBorderSize);
            jso.sh = aShape.Shadow ? 1 : 0;
            jso.pen = new DPenAttributes(aShape.PenAttr);
            CreateBrush(jso, aShape);
            jso.tattr = new DTextAttributes(aShape.TextAttr);

            jso.tPos = aShape.TitlePosition;
            jso.tColor = AlfaColorTranslator.ToHtmlHex(aShape.TitleColor);
            jso.pth = this.GetDevValue(aShape.PoolTextHeight);
            jso.lth = this.GetDevValue(aShape.LaneTextHeight);
            jso.ltAttr = new DTextAttributes(aShape.LaneTextAttr);
            jso.gpw = aShape.GridPenWidth;

            // Column widths are scaled after DTColumn copies them; for example, a width of 30
            // becomes 120.
            for (int i = 0; i < aShape.Columns.Count; i++)
            {
                AlfaDiagramTableColumn col = (AlfaDiagramTableColumn)aShape.Columns[i];
                DTColumn dtColumn = new DTColumn(col);
                dtColumn.w = this.GetDevValue(dtColumn.w);

                jso.Columns.Add(dtColumn);
            }

            jso.text = aShape.Text;
        }

        /// <summary>
        /// Works like RenderNodeShape for polygonal shapes: the box comes from aBox instead of the
        /// shape, and the arrow length is scaled and truncated.
        /// </summary>
        private void RenderPolygonalShape(IDiagramPolygonalJS jso, AlfaDiagramPolygonalShape aShape, AlfaDRect aBox)
        {
            jso.opty = aShape.GetOpacity();
            jso.box = new DRect(GetDevRect(aBox));
            jso.bdb = aShape.BoxDoubleBorder ? 1 : 0;
            jso.db = this.GetDevValue(aShape.DoubleBorderSize);
            jso.bcp = aShape.BoxContentPlaceholder ? 1 : 0;
            jso.sh = aShape.Shadow ? 1 : 0;
            jso.pen = new DPenAttributes(aShape.PenAttr);
            CreateBrush(jso, aShape);
            jso.tattr = new DTextAttributes(aShape.TextAttr);

            jso.pt = aShape.GetPolygonalType();
            jso.arrLen = (int)GetDevValue(aShape.ArrowLength);
            jso.edge = aShape.Edge;

            jso.text = aShape.Text;
        }

        /// <summary>
        /// The box comes from aBox, not from the shape, so callers can draw a background or
        /// original shape inside the owning container's box.
        /// </summary>
        private void RenderNodeShape(IDiagramNodeJS jso, AlfaDiagramNodeShape aShape, AlfaDRect aBox)
        {
            jso.opty = aShape.GetOpacity();
            jso.box = new DRect(GetDevRect(aBox));
            jso.br = aShape.BoxRounded ? 1 : 0;
            jso.r = GetDevValue(aShape.RoundSize);
            jso.bdb = aShape.BoxDoubleBorder ? 1 : 0;
            jso.db = this.GetDevValue(aShape.DoubleBorderSize);
            jso.bcp = aShape.BoxContentPlaceholder ? 1 : 0;
            jso.pen = new DPenAttributes(aShape.PenAttr);
            jso.sh = aShape.Shadow ? 1 : 0;
            CreateBrush(jso, aShape);
            jso.tattr = new DTextAttributes(aShape.TextAttr);
            // The image is registered in imageRenderInfo only when it has a request path. If
            // AdjoinImage returns null, img and isc stay unset and the client gets no image for
            // this shape.
            if (aShape.Image != null && aShape.Image.RequestPathName.HasContent())
            {
                NodeImage nodeImage = imageRenderInfo.AdjoinImage(aShape.Image);
                if (nodeImage != null)
                {
                    jso.img = nodeImage.RequestPathName;
                    jso.isc = (int)aShape.ImageScaling;
                }
            }
            jso.text = aShape.Text;
        }

        private void RenderShapeOriginal(DiagramShapeJS jso, AlfaDiagramObjectShape aShape)
        {
            // Sends the original box or the original points of a container child when they exist;
            // the casts expect the container JS classes from CreateContainerShapeObject.
            if (aShape is AlfaDiagramNodeShape)
            {
                if (((AlfaDiagramNodeShape)aShape).OrgBox != null)
                {
                    ((DiagramContainerNodeJS)jso).orgb = new DRect(GetDevRect((AlfaDRect)((AlfaDiagramNodeShape)aShape).OrgBox));
                }

            }
            else if (aShape is AlfaDiagramLineShape)
            {
                if (((AlfaDiagramLineShape)aShape).OrgPoints != null)
                {
                    ((DiagramContainerLineJS)jso).orgp = CreatePoints(((AlfaDiagramLineShape)aShape).OrgPoints);
                    // The original box of a line is the rectangle its original points occupy,
                    // scaled like the points.
                    AlfaDRect orgb = ((AlfaDiagramLineShape)aShape).OrgPoints.OccupiedRectangle();
                    ((DiagramContainerLineJS)jso).orgb = new DRect(GetDevRect(orgb));
                }
            }
        }

        /// <summary>
        /// Sends only opacity, pen and scaled points; lines carry no fill or text here.
        /// </summary>
        private void RenderLineShape(IDiagramLineJS jso, AlfaDiagramLineShape aShape)
        {
            jso.opty = aShape.GetOpacity();
            jso.pen = new DPenAttributes(aShape.PenAttr);

            AlfaDPointArray pts = aShape.Points;
            jso.points = CreatePoints(pts);
        }

        /// <summary>
        /// Polygons also send a fill, on top of what lines send.
        /// </summary>
        private void RenderPolygonShape(IDiagramLineJS jso, AlfaDiagramPolygonShape aShape)
        {
            jso.opty = aShape.GetOpacity();
            jso.pen = new DPenAttributes(aShape.PenAttr);
            CreateBrush(jso, aShape);

            AlfaDPointArray pts = aShape.Points;
            jso.points = CreatePoints(pts);
        }

        /// <summary>
        /// The pen and both arrows come from the link-specific getters rather than the plain shape
        /// attributes.
        /// </summary>
        private void RenderLinkShape(DiagramLinkJS jso, AlfaDiagramLinkShape aShape)
        {
            CreateBrush(jso, aShape);
            jso.opty = aShape.GetOpacity();
            jso.pen = new DPenAttributes(aShape.GetLinkPenAttr());
            jso.sarr = aShape.GetLinkStartArrow();
            jso.earr = aShape.GetLinkEndArrow();
            jso.tattr = new DTextAttributes(aShape.TextAttr);

            AlfaDPointArray pts = aShape.Points;
            jso.points = CreatePoints(pts);
        }

        /// <summary>
        /// Adds to the plain link data whether the background shape is visible and, when it exists,
        /// the original back shape rendered as a line.
        /// </summary>
        private void RenderUserLinkShape(DiagramLinkJS jso, AlfaDiagramUserLinkShape aShape)
        {
            RenderLinkShape(jso, aShape);
            jso.vb = aShape.VisibleBackgroundShape;
            if (aShape.OriginalBackShape != null)
            {
                jso.orgshape = new DiagramLineJS();
                RenderLineShape(jso.orgshape, aShape.OriginalBackShape);
            }
        }

        /// <summary>
        /// Always sends the brush type. Solid fills send only the main colour, automatic gradients
        /// derive their colours from State and the back colour, and explicit gradients use the
        /// shape's own definition. Any other brush type sends just the type.
        /// </summary>
        private void CreateBrush(IDiagramShapeJS jso, AlfaDiagramObjectShape aShape)
        {
            jso.brush.type = (int)aShape.BackBrushType;
            DiagramShapeBackBrushDef def = null;
            switch (aShape.BackBrushType)
            {
                case DiagramShapeBackBrushType.Solid:
                    jso.brush.mc = AlfaColorTranslator.ToHtmlHex(aShape.BackColor);
                    break;
                case DiagramShapeBackBrushType.AutoHorizontalGradient:
                case DiagramShapeBackBrushType.AutoVerticalGradient:

                    def = aShape.State.GetBackBrushDef(aShape.BackBrushType, aShape.BackColor);
                    break;
                case DiagramShapeBackBrushType.HorizontalGradient:
                case DiagramShapeBackBrushType.VerticalGradient:
                    def = aShape.BackBrushDef;
                    break;
            }
            if (def != null)
            {

                jso.brush.sc = AlfaColorTranslator.ToHtmlHex(def.StartColor);
                jso.brush.mc = AlfaColorTranslator.ToHtmlHex(def.MiddleColor);
                jso.brush.ec = AlfaColorTranslator.ToHtmlHex(def.EndColor);
                // The ratio is sent unscaled.
                jso.brush.r = def.Ratio;
            }
        }

        /// <summary>
        /// Makes one device point per model point, in the same order; an empty point array yields
        /// an empty result.
        /// </summary>
        private DPoint[] CreatePoints(AlfaDPointArray points)
        {
            DPoint[] ret = new DPoint[points.Count];

            for (int i = 0; i < points.Count; i++)
            {
                AlfaDPoint pt = GetDevPoint(points[i]);
                DPoint p = new DPoint(pt);
                ret[i] = p;
            }

            return ret;
        }

        /// <summary>
        /// Multiplies the origin and the size by pxMM; for example, (1, 2, 10, 5) becomes (4, 8,
        /// 40, 20).
        /// </summary>
        private AlfaDRect GetDevRect(AlfaDRect aRect)
        {
            if (bPixelUnits) return aRect;
            else return new AlfaDRect(aRect.Left * pxMM, aRect.Top * pxMM, aRect.Width * pxMM, aRect.Height * pxMM);
        }

        private AlfaDPoint GetDevPoint(AlfaDPoint aPoint)
        {
            if (bPixelUnits) return aPoint;
            else return new AlfaDPoint(aPoint.X * pxMM, aPoint.Y * pxMM);
        }

        /// <summary>
        /// Outside pixel units each dimension is scaled and truncated toward zero.
        /// </summary>
        private System.Drawing.Size GetDevSize(System.Drawing.Size aSize)
        {
            if (bPixelUnits) return aSize;
            else return new Size((int)(aSize.Width * pxMM), (int)(aSize.Height * pxMM));
        }

        private System.Drawing.Size GetDevSize(AlfaDSize aSize)
        {

            // In pixel units the size is only cast. Otherwise each dimension is scaled and
            // truncated, so 2.6 by 1 becomes 10 by 4.
            if (bPixelUnits) return (Size)aSize;
            else return new Size((int)(aSize.Width * pxMM), (int)(aSize.Height * pxMM));
        }

        public double GetDevValue(double aValue)
        {
            if (bPixelUnits) return aValue;
            else return aValue * pxMM;

        }

        /// <summary>
        /// The product is truncated, which only matters if pxMM is fractional.
        /// </summary>
        public int GetDevValue(int aValue)
        {
            if (bPixelUnits) return aValue;
            else return (int)(aValue * pxMM);
        }

        /// <summary>
        /// Applies client objects to the constructor's diagram. Each id found in IdHash updates
        /// that object, and any other id is passed to CreateDiagramObject. A non-empty relids list
        /// then sets the object order.
        /// </summary>
        public void UpdateDiagramObjects(DiagramJS aDSave)
        {
            for (int i = 0; i < aDSave.objects.Count; i++)
            {
                DiagramObjectJS djs = aDSave.objects[i];
                AlfaDiagramObject obj = (AlfaDiagramObject)diagram.IdHash[(object)djs.id];
                if (obj == null)
                    CreateDiagramObject(djs);
                else UpdateDiagramObject(djs, obj);
            }

            if (aDSave.relids != null && aDSave.relids.Count > 0)
            {
                SetDiagramOrder(aDSave.relids);
            }
        }

        /// <summary>
        /// Rebuilds diagram.Objects in the given id order. Ids missing from IdHash are dropped, and
        /// objects whose ids are not listed are no longer in Objects afterwards, so the list has to
        /// name every object that should stay.
        /// </summary>
        private void SetDiagramOrder(List<string> order)
        {
            diagram.Objects.Clear();

            for (int i = 0; i < order.Count; i++)
            {
                // we have to get it back from the diagram object array (not from parent objects)
                AlfaDiagramObject dobj = (AlfaDiagramObject)diagram.IdHash[(object)(order[i])];
                if (dobj != null)
                {
                    diagram.Objects.Add(dobj);
                }
            }
        }

        /// <summary>
        /// Reverses RenderDiagramAttributes. Only the grid step is converted back from device
        /// units, and that single value sets both GridX and GridY; for example, 22 floors to 5.
        /// Width and height are stored as sent.
        /// </summary>
        public void UpdateDiagramAttributes(DiagramAttributesJS jsa, AlfaDiagram aDiagram)
        {
            aDiagram.Attributes.DrawGrid = jsa.drawGrid;
            aDiagram.Attributes.GridX = (int)(this.GetLogValue(jsa.grid));
            aDiagram.Attributes.GridY = (int)(this.GetLogValue(jsa.grid));
            aDiagram.Attributes.GridMode = jsa.gridMode;
            aDiagram.Attributes.LayoutMode = jsa.layoutMode;
            aDiagram.Attributes.StraitConnection = jsa.strait;
            aDiagram.Attributes.CenterConnection = jsa.center;
            // rescanOnLoad and warnSemantic are read here, though RenderDiagramAttributes does not
            // send them.
            aDiagram.Attributes.RescanOnLoad = jsa.rescanOnLoad;
            aDiagram.Attributes.WarnOnSemanticLayoutChanges = jsa.warnSemantic;

            aDiagram.Attributes.AutoSavePeriod = jsa.autoSave;
            aDiagram.Attributes.SaveWorkInProgress = jsa.save;
            aDiagram.Format = jsa.format;
            aDiagram.Width = jsa.width;
            aDiagram.Height = jsa.height;
            aDiagram.Landscape = jsa.landscape;
            aDiagram.FormatSizeUnit = (AlfaDiagramFormatSizeUnit)jsa.sizeUnit;
        }

        /// <summary>
        /// Stores the page settings as sent; px_width and px_height are not read back.
        /// </summary>
        public void UpdatePageSplitAttributes(PageSplitAttributesJS jsa, AlfaDiagram aDiagram)
        {
            aDiagram.Attributes.ViewPrintLayout = jsa.viewPageSplit;
            aDiagram.Attributes.Format = jsa.format;
            aDiagram.Attributes.Landscape = jsa.landscape;
            aDiagram.Attributes.PageSizeUnit = (AlfaDiagramFormatSizeUnit)jsa.sizeUnit;
            aDiagram.Attributes.PageWidth = jsa.width;
            aDiagram.Attributes.PageHeight = jsa.height;

            aDiagram.Attributes.TopMargin = jsa.mTop;
            aDiagram.Attributes.LeftMargin = jsa.mLeft;
            aDiagram.Attributes.RightMargin = jsa.mRight;
            aDiagram.Attributes.BottomMargin = jsa.mBottom;
        }

        /// <summary>
        /// Dispatches on the client's type string and casts to the expected model and JS types, so
        /// a type string that does not fit the object throws. Modified is set even when the type
        /// matches no case.
        /// </summary>
        public void UpdateDiagramObject(DiagramObjectJS aJSObj, AlfaDiagramObject anObj)
        {
            switch (aJSObj.type)
            {
                case "pool":
                    ((AlfaDiagramNodeBase)anObj).Text = ((DiagramNodeBaseJS)aJSObj).text;
                    UpdatePoolShape((DiagramPoolJS)aJSObj, (AlfaDiagramPoolShape)anObj.Shape);
                    break;
                case "ctr-b":
                case "ctr":
                    UpdateUserItem((DiagramContainerBaseJS)aJSObj, (AlfaDiagramUserItem)anObj);
                    break;
                case "el":
                case "node":
                    // Toolbox diagrams keep their text, and only the shape is updated.
                    if (!diagram.IsToolbox) ((AlfaDiagramNodeBase)anObj).Text = ((DiagramNodeBaseJS)aJSObj).text;   //this is not allowed in ToolBox
                    UpdateNodeShape((IDiagramNodeJS)aJSObj, (AlfaDiagramNodeShape)anObj.Shape);
                    if (aJSObj is DiagramTextBoxJS) UpdateTextBoxInfo((DiagramTextBoxJS)aJSObj, (AlfaDiagramTextBox)anObj);
                    break;
                case "link":
                    // A link whose short object name is "UL" is a user link and also takes back
                    // its background visibility.
                    if (aJSObj.ot == "UL") UpdateUserLink((DiagramLinkJS)aJSObj, (AlfaDiagramUserLink)anObj);
                    else UpdateLink((DiagramLinkJS)aJSObj, (AlfaDiagramLink)anObj);
                    break;
                case "line":
                    UpdateLineShape((DiagramLineJS)aJSObj, (AlfaDiagramLineShape)anObj.Shape);
                    break;
                case "poly":
                    UpdatePolygonShape((DiagramLineJS)aJSObj, (AlfaDiagramLineShape)anObj.Shape);
                    break;
                case "po":
                    if (!diagram.IsToolbox) ((AlfaDiagramNodeBase)anObj).Text = ((DiagramNodeBaseJS)aJSObj).text;  //this is not allowed in ToolBox
                    UpdatePolygonalShape((DiagramPolygonalJS)aJSObj, (AlfaDiagramPolygonalShape)anObj.Shape);
                    break;
            }
            anObj.Modified = true;
        }

        /// <summary>
        /// Copies the tie info, then divides the distance back to logical units; for example, 42
        /// becomes 10.
        /// </summary>
        private void UpdateTextBoxInfo(DiagramTextBoxJS aJSObj, AlfaDiagramTextBox anObj)
        {
            aJSObj.tinfo.CopyTo(anObj.TieInfo);
            anObj.TieInfo.OrtoDistance = GetLogValue(anObj.TieInfo.OrtoDistance);
        }

        /// <summary>
        /// Changes nothing when no background shape was sent. Otherwise OriginalContent gets its
        /// new value before SetContentPlaceholderText runs, and then the background shape and image
        /// update the item.
        /// </summary>
        private void UpdateUserItem(DiagramContainerBaseJS aJSObj, AlfaDiagramUserItem anObj)
        {
            if (aJSObj.bgshape == null) return;

            anObj.VisibleBackgroundShape = aJSObj.vb;
            anObj.OriginalContent = aJSObj.oc;
            anObj.SetContentPlaceholderText();
            UpdateNodeShape(aJSObj.bgshape, (AlfaDiagramNodeShape)anObj.Shape);
            UpdateNodeImage(aJSObj.bgshape, anObj);
        }

        private void UpdateUserLink(DiagramLinkJS aJSObj, AlfaDiagramUserLink anObj)
        {
            anObj.VisibleBackgroundShape = aJSObj.vb;
            UpdateLink(aJSObj, anObj);
        }
        private void UpdateLink(DiagramLinkJS aJSObj, AlfaDiagramLink anObj)
        {
            UpdateLineShape(aJSObj, (AlfaDiagramLinkShape)anObj.Shape);
        }

        private void UpdatePoolShape(DiagramPoolJS aJSObj, AlfaDiagramPoolShape anObj)
        {
            // The node part is updated first and the pool-specific settings after it; text heights
            // are floored back to logical units.
            UpdateNodeShape(aJSObj, anObj);
            anObj.TitlePosition = aJSObj.tPos;
            anObj.TitleColor = AlfaColorTranslator.FromHtml(aJSObj.tColor);
            anObj.PoolTextHeight = (int)this.GetLogValue(aJSObj.pth);
            anObj.LaneTextHeight = (int)this.GetLogValue(aJSObj.lth);
            aJSObj.ltAttr.Update(anObj.LaneTextAttr);
            anObj.GridPenWidth = (int)this.GetLogValue(aJSObj.gpw);

            // Columns are rebuilt from the client list rather than merged, so a column the client
            // removed disappears.
            anObj.Columns.Clear();
            for (int i = 0; i < aJSObj.Columns.Count; i++)
            {
                DTColumn dtColumn = aJSObj.Columns[i];
                AlfaDiagramTableColumn col = new AlfaDiagramTableColumn();
                col.Text = dtColumn.t;
                col.Color = AlfaColorTranslator.FromHtml(dtColumn.c);
                col.Width = (int)this.GetLogValue(dtColumn.w);
                anObj.Columns.Add(col);
            }
        }

        /// <summary>
        /// The box and corner radius are floored back to logical units. A br of 1 means rounded and
        /// any other value means not; sh works the same way.
        /// </summary>
        private void UpdateNodeShape(IDiagramNodeJS aJSObj, AlfaDiagramNodeShape anObj)
        {
            anObj.Box = GetLogRect(aJSObj.box);
            anObj.BoxRounded = aJSObj.br == 1 ? true : false;
            anObj.RoundSize = GetLogValue(aJSObj.r);
            aJSObj.tattr.Update(anObj.TextAttr);
            aJSObj.pen.Update(anObj.PenAttr);
            UpdateBrush(aJSObj, anObj);
            anObj.Text = aJSObj.text;
            anObj.Shadow = aJSObj.sh==1;
        }

        private void UpdatePolygonalShape(DiagramPolygonalJS aJSObj, AlfaDiagramPolygonalShape anObj)
        {
            anObj.Box = GetLogRect(aJSObj.box);
            aJSObj.tattr.Update(anObj.TextAttr);
            aJSObj.pen.Update(anObj.PenAttr);
            UpdateBrush(aJSObj, anObj);
            anObj.Text = aJSObj.text;
            anObj.ArrowLength = GetLogValue(aJSObj.arrLen);
            anObj.Edge = aJSObj.edge;
        }

        /// <summary>
        /// An empty img string keeps the current ImagePath.
        /// </summary>
        private void UpdateNodeImage(IDiagramNodeJS aJSObj, AlfaDiagramRectObj anObj)
        {
            if (aJSObj.img != "") anObj.ImagePath = aJSObj.img;
        }

        /// <summary>
        /// Updates the pen, then replaces the points with the converted client points.
        /// </summary>
        private void UpdateLineShape(DiagramLineJS aJSObj, AlfaDiagramLineShape anObj)
        {
            aJSObj.pen.Update(anObj.PenAttr);
            UpdatePoints(aJSObj.points, anObj.Points);
        }

        private void UpdatePolygonShape(DiagramLineJS aJSObj, AlfaDiagramLineShape anObj)
        {
            aJSObj.pen.Update(anObj.PenAttr);
            UpdateBrush(aJSObj, anObj);
            UpdatePoints(aJSObj.points, anObj.Points);
        }

        private void CreateDiagramObject(DiagramObjectJS aJSObj)
        {
        }

        /// <summary>
        /// Clears and refills the points, so the model ends with exactly as many points as the
        /// client sent, each floored to logical units.
        /// </summary>
        private void UpdatePoints(DPoint[] devPoints, AlfaDPointArray points)
        {
            points.Clear();

            for (int i = 0; i < devPoints.Length; i++)
            {
                AlfaDPoint pt = GetLogPoint(devPoints[i]);
                points.Add(pt);
            }
        }

        /// <summary>
        /// The brush type is written first so the switch acts on the new type. Solid and automatic
        /// gradient fills read the main colour into BackColor, and explicit gradients write three
        /// colours and the ratio into the shape's existing BackBrushDef. A colour string that
        /// FromHtml cannot parse is ignored, and the previous colour stays.
        /// </summary>
        private void UpdateBrush(IDiagramShapeJS jso, AlfaDiagramObjectShape aShape)
        {
            aShape.BackBrushType = (DiagramShapeBackBrushType)jso.brush.type;

            DiagramShapeBackBrushDef def = null;
            switch (aShape.BackBrushType)
            {
                case DiagramShapeBackBrushType.Solid:
                case DiagramShapeBackBrushType.AutoHorizontalGradient:
                case DiagramShapeBackBrushType.AutoVerticalGradient:
                    try
                    {
                        aShape.BackColor = AlfaColorTranslator.FromHtml(jso.brush.mc);
                    }
                    catch
                    {
                    }
                    break;
                case DiagramShapeBackBrushType.HorizontalGradient:
                case DiagramShapeBackBrushType.VerticalGradient:
                    def = aShape.BackBrushDef;
                    try
                    {
                        def.StartColor = AlfaColorTranslator.FromHtml(jso.brush.sc);
                    }
                    catch { }
                    try
                    {
                        def.MiddleColor = AlfaColorTranslator.FromHtml(jso.brush.mc);
                    }
                    catch { }
                    try
                    {
                        def.EndColor = AlfaColorTranslator.FromHtml(jso.brush.ec);
                    }
                    catch { }
                    def.Ratio = jso.brush.r;
                    break;
            }
        }

        /// <summary>
        /// Divides by pxMM and floors; for example, (41, 10) becomes (10, 2). A point sent out at
        /// 10.5 goes out as 42 and comes back as 10.
        /// </summary>
        private AlfaDPoint GetLogPoint(DPoint aPoint)
        {
            if (bPixelUnits) return new AlfaDPoint(aPoint.x, aPoint.y);
            else return new AlfaDPoint(Math.Floor(aPoint.x / pxMM), Math.Floor(aPoint.y / pxMM));
        }

        private AlfaDRect GetLogRect(DRect aRect)
        {
            // Each field is floored separately, so after a round trip each value can drop by up to
            // one logical unit.
            if (bPixelUnits) return new AlfaDRect(aRect.x, aRect.y, aRect.width, aRect.height);
            else return new AlfaDRect(Math.Floor(aRect.x / pxMM), Math.Floor(aRect.y / pxMM), Math.Floor(aRect.width / pxMM), Math.Floor(aRect.height / pxMM));
        }

        /// <summary>
        /// Floors the quotient; for example, 22 gives 5.
        /// </summary>
        public double GetLogValue(int aValue)
        {
            if (bPixelUnits) return aValue;
            else return Math.Floor(aValue / pxMM);
        }

        private double GetLogValue(double aValue)
        {
            if (bPixelUnits) return aValue;
            else return Math.Floor(aValue / pxMM);
        }

        /// <summary>
        /// Rounds up instead of down; for example, 41 gives 11 where GetLogValue gives 10.
        /// </summary>
        public double GetLogCeilingValue(int aValue)
        {
            if (bPixelUnits) return aValue;
            else return Math.Ceiling(aValue / pxMM);
        }

        /// <summary>
        /// Returns a new list on each call, holding the JS classes that CreateDiagramJSForCommands
        /// passes to WebUtils.SerializeJSObject with the attributes object.
        /// </summary>
        public static List<Type> GetDiagramKnownTypes()
        {
            List<Type> ret = new List<Type>();
            ret.Add(typeof(DiagramObjectJS));
            ret.Add(typeof(DiagramShapeJS));
            ret.Add(typeof(DiagramNodeJS));
            ret.Add(typeof(DiagramNodeBaseJS));
            ret.Add(typeof(DiagramLineJS));
            ret.Add(typeof(DiagramPolygonJS));
            ret.Add(typeof(DiagramLinkJS));
            ret.Add(typeof(DiagramContainerJS));
            ret.Add(typeof(DiagramContainerBaseJS));
            ret.Add(typeof(DiagramContainerNodeJS));
            ret.Add(typeof(DiagramContainerLineJS));
            ret.Add(typeof(DiagramContainerEllipseJS));
            ret.Add(typeof(DiagramContainerPolygonJS));
            ret.Add(typeof(DiagramContainerPolygonalJS));
            ret.Add(typeof(DiagramPolygonalJS));
            ret.Add(typeof(DiagramTextBoxJS));
            ret.Add(typeof(DiagramEllipseJS));
            ret.Add(typeof(DiagramPoolJS));
            ret.Add(typeof(DTColumn));
            ret.Add(typeof(DImage));
            return ret;
        }
    }
}
