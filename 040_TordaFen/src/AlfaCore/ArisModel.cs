/*
 * Reads one model element of an XML export into lists of object, connection and graphic
 * occurrences. It later turns that data into a diagram-class instance and a rendered diagram in an
 * AlfaModelSource. ReadXml must run first to fill the lists and the attribute table.
 * CreateDiagramInstance then creates the instance, or reuses one already recorded in the shared
 * ArisImportContext. CreateDiagram draws the logo, graphics, nodes and connections, sizes the page
 * and saves it; nodes are drawn before links because each link finds its ends through the nodes
 * recorded by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuanoLix;
using System.Xml;

namespace AlfaCore
{
    /// <summary>
    /// Summary description for ARISModel.
    /// </summary>
    public class ArisModel : ArisObjectBase
    {
        /// <summary>
        /// Set when the model contains an OLEOcc element; CreateDiagram then adds a header item at
        /// the top left.
        /// </summary>
        private bool bHasLogo 		= false;
        private ArisGroup group 	= null;
        private string link 	= "";
        private string attrHandling = "";
        private string cxnMode 	= "";
        /// <summary>
        /// These defaults stay in place when the XML omits an attribute or its value fails to
        /// parse.
        /// </summary>
        private string gridUse 	= "NO";
        private int gridSize 	= 20;
        private int scale 		= 100;
        private int printScale 	= 100;
        private int backColor 	= 0xffffff;
        private int curveRadius = 20;
        private int arcRadius 	= 20;
        /// <summary>
        /// Identity given to both the created instance and the diagram; CreateDiagramInstance uses
        /// its InstanceId, and CreateDiagram assigns it to the diagram.
        /// </summary>
        private AlfaReference reference = AlfaReference.Empty;
        private string typeName = "";

        /// <summary>
        /// Filled by ReadXml in document order; CreateDiagram sorts gfxNodes and nodes in place, so
        /// their order changes after rendering.
        /// </summary>
        private List<ArisGfxObj> gfxNodes 	= new List<ArisGfxObj>();
        private List<ArisObjOcc> nodes 		= new List<ArisObjOcc>();
        /// <summary>
        /// GetReport prints this list, while CreateDiagram draws connections from each node's
        /// Outputs instead.
        /// </summary>
        private List<ArisCxnOcc> links 		= new List<ArisCxnOcc>();
    
        /// <summary>
        /// Constructor
        /// </summary>
        public ArisModel() : base()
        {
        }
    
        /// <summary>
        /// TypeName property
        /// </summary>
        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }

        /// <summary>
        /// Nodes property
        /// </summary>
        public List<ArisObjOcc> Nodes
        {
            get { return nodes; }
        }

        /// <summary>
        /// Links property
        /// </summary>
        private List<ArisCxnOcc> Links
        {
            get { return links; }
        }

        /// <summary>
        /// Reference property
        /// </summary>
        public AlfaReference Reference
        {
            get { return reference; }
            set { reference = value; }
        }

        /// <summary>
        /// Group property
        /// </summary>
        public ArisGroup Group
        {
            get { return group; }
            set { group = value; }
        }
    
        /// <summary>
        /// Link property
        /// </summary>
        public string Link
        {
            get { return link; }
            set {link = value;}
        }

        /// <summary>
        /// ReadXml method
        /// </summary>
        public override void ReadXml(XmlReader rd)
        {
            // Attributes
            for (int i = 0; i < rd.AttributeCount; i++)
            {
                // Attributes are matched by exact name, and unknown names are ignored.
                rd.MoveToAttribute(i);
                switch (rd.Name)
                {
                    case "Model.ID":
                        // Id, type and date are trimmed; the other text attributes are kept
                        // exactly as given.
                        arisId = rd.Value.Trim();
                        break;
                    case "Model.Type":
                        typeNum = rd.Value.Trim();
                        break;
                    case "LastUpdate":
                        lastUpdate = rd.Value.Trim();
                        break;
                    case "AttrHandling":
                        attrHandling = rd.Value;
                        break;
                    case "CxnMode":
                        cxnMode = rd.Value;
                        break;
                    case "GridUse":
                        gridUse = rd.Value;
                        break;
                    case "GridSize":
                        // A missing or non-numeric value is logged and the default stays; for
                        // example GridSize="abc" leaves 20.
                        try
                        {
                            gridSize = int.Parse(rd.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                        }
                        break;
                    case "Scale":
                        try
                        {
                            scale = int.Parse(rd.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                        }
                        break;
                    case "PrintScale":
                        try
                        {
                            printScale = int.Parse(rd.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                        }
                        break;
                    case "BackColor":
                        try
                        {
                            backColor = int.Parse(rd.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                        }
                        break;
                    case "CurveRadius":
                        try
                        {
                            curveRadius = int.Parse(rd.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                        }
                        break;
                    case "ArcRadius":
                        try
                        {
                            arcRadius = int.Parse(rd.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteDebug(LogSubjects.Database, e.Message, e);
                        }
                        break;
                }
            }
        
            // Moves the reader back from the last attribute to the element, so IsEmptyElement
            // describes the element itself.
            rd.MoveToElement();
        
            // A self-closing model element has no children, and reading on would consume the next
            // sibling.
            if (rd.IsEmptyElement)
                return;
        
            // Elements
            while (rd.Read())
            {
                switch (rd.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (rd.Name)
                        {
                            case "ObjOcc":
                                ArisObjOcc obj = new ArisObjOcc();
                                obj.ReadXml(rd);
                                nodes.Add(obj);
                                break;
                            case "CxnOcc":
                                ArisCxnOcc cxn = new ArisCxnOcc();
                                cxn.ReadXml(rd);
                                links.Add(cxn);
                                break;
                            case "GfxObj":
                                ArisGfxObj gfx = new ArisGfxObj();
                                gfx.ReadXml(rd);
                                gfxNodes.Add(gfx);
                                break;
                            // Only the presence of an OLE occurrence matters; its whole content is
                            // skipped so that nested end tags cannot end the loop early.
                            case "OLEOcc":
                                bHasLogo = true;
                                rd.ReadSubtree().Close();
                                break;
                            default:
                                ReadArisElement(rd);
                                break;
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                }
            }
        }

        /// <summary>
        /// GetReport method
        /// </summary>
        public override void GetReport(System.Text.StringBuilder sb, int aLevel)
        {
            // Each level indents by 8 spaces; level 2 gives 16.
            string space = new string(' ', aLevel*2*4);
            sb.AppendLine(space + "Model:" + arisId);
            for (int i = 0; i < nodes.Count; i++)
            {
                // Graphic objects are left out, so only occurrences and then connections are
                // printed, each followed by a blank line.
                if (!(nodes[i] is ArisGfxObj))
                {
                    nodes[i].GetReport(sb, aLevel+1);
                    sb.AppendLine();
                }
            }
            for (int i = 0; i < links.Count; i++)
            {
                links[i].GetReport(sb, aLevel+1);
                sb.AppendLine();
            }
        }
    
        /// <summary>
        /// CreateDiagramInstance method
        /// </summary>
        public void CreateDiagramInstance(AlfaModelSource aMS, ArisImportContext impCntx)
        {
            // A reference already stored under this model's id means the instance exists, and
            // nothing is created.
            AlfaReference instanceReference = impCntx.InstHash[arisId] as AlfaReference;
        
            // Without an ARIS_Diagram class in the model source nothing can be created, so the
            // method returns quietly.
            AlfaClass arisDiagram = aMS.FindClassByName("ARIS_Diagram");
            if (arisDiagram == null)
            {
                return;
            }
        
            AlfaReference groupInstanceReference = AlfaReference.Empty;
            if (group != null)
            {
                // The group's instance must already be registered under the group's id; otherwise
                // the lookup gives null and no group value is written.
                groupInstanceReference = impCntx.InstHash[group.ArisId] as AlfaReference;
            }
        
            string name = "";
            // attrs is keyed by attribute type code; a missing name or description leaves an empty
            // string.
            ArisAttribute attr = attrs["AT_NAME"] as ArisAttribute;
            if (attr != null)
            {
                name = attr.Value;
            }
        
            string desc = "";
            attr = attrs["AT_DESC"] as ArisAttribute;
            if (attr != null)
            {
                desc = attr.Value;
            }
        
            if (instanceReference == null)
            {
                instanceReference = this.reference;
                bool success = false;
                aMS.StartInMemoryTransaction(true);
                try
                {
                    // The new instance takes this model's own reference id, so the reference
                    // recorded below points at it.
                    AlfaInstance inst = aMS.CreateInstance(arisDiagram, reference.InstanceId);
                    inst.PutValue("ARIS_ID", arisId);
                    inst.PutValue("ARIS_GUID", arisGuid);
                    inst.PutValue("ARIS_MODELTYPE", typeNum);
                    if (!AlfaReference.IsNullOrEmpty(groupInstanceReference))
                    {
                        inst.PutValue("ARIS_GROUP", groupInstanceReference);
                    }
                    inst.PutValue("NAME", name);
                    inst.PutValue("DESCRIPTION", desc);
                    // Recording the reference makes any repeat call a no-op.
                    impCntx.InstHash[arisId] = instanceReference;
                    // success stays false if any step throws, so the transaction ends with false
                    // while the exception still propagates.
                    success = true;
                }
                finally
                {
                    aMS.EndInMemoryTransaction(success, false);
                }
            }
        }
    
        /// <summary>
        /// CreateDiagram method
        /// </summary>
        public void CreateDiagram(AlfaModelSource aMS, ArisImportContext impCntx)
        {
            AlfaClass sysDgrmClass = aMS.FindClassByName("ARIS_Diagram");
            if (sysDgrmClass == null)
            {
                return;
            }
        
            string name = "";
            ArisAttribute attr = attrs["AT_NAME"] as ArisAttribute;
            if (attr != null)
            {
                name = attr.Value;
            }
        
            AlfaDiagramManager dgrmMgr = aMS.DiagramManager;
        
            AlfaDiagram dgrm = new AlfaDiagram(dgrmMgr, aMS);
            dgrm.Version = 400;
            dgrm.Name = name;
            dgrm.Reference = reference;
            dgrm.ClassName = sysDgrmClass.Name;
            dgrm.ModelSource = aMS;
            dgrm.BaseReference = AlfaReference.Empty;
            dgrm.ContextReference = AlfaReference.Empty;
        
            // Render the diagram to meet the nodes and links
            float W = (float) 0;
            float H = (float) 0;

            // Create the logo for the diagram and get its size
            if (bHasLogo)
            {
            	// The header is 254 by 20 at the origin with z-order 0, so the page is always at
            	// least that large when a logo exists.
            	AlfaDRect rect = new AlfaDRect(0, 0, 254, 20);
            	string type = "ARIS_Items:ARIS_Header";
                AlfaDiagramUserItem node = dgrm.CreateNode(reference, type, rect, false);
                node.Tag2 = 0;
                W = 254;
                H = 20;
            }
        
            // Render graphic objects and get the bottom right corner
            gfxNodes.Sort();
            for (int i = 0; i < gfxNodes.Count; i++)
            {
                ArisGfxObj gfx = gfxNodes[i];
                RenderGraphicObject(dgrm, gfx);
                // Export coordinates are divided by 12; for example X=1200 and W=600 give a right
                // edge of 100 + 50 = 150.
                float x = (float) (gfx.Position.X/12f);
                float y = (float) (gfx.Position.Y/12f);
                float W1 = (float) (gfx.Size.W/12f);
                float H1 = (float) (gfx.Size.H/12f);
                W = Math.Max(W, x+W1);
                H = Math.Max(H, y+H1);
            }
        
            // Render object occurrences and get the bottom right corner
            nodes.Sort();
            // Maps each occurrence id to its drawn node. RenderNodeToDiagram fills it and
            // RenderLinkToDiagram reads it, so every node must be drawn before any link.
            Hashtable nodesToDgrmNodes = new Hashtable();
            for (int i = 0; i < nodes.Count; i++)
            {
                ArisObjOcc node = nodes[i];
                // An occurrence whose object definition has no instance is still drawn, bound to
                // an empty reference.
                AlfaReference objRef = impCntx.InstHash[node.ObjDefId] as AlfaReference;
                if (objRef == null)
                {
                    objRef = AlfaReference.Empty;
                }
                RenderNodeToDiagram(dgrm, objRef, node, nodesToDgrmNodes, impCntx);
                float x = (float) (node.Position.X/12f);
                float y = (float) (node.Position.Y/12f);
                float W1 = (float) (node.Size.W/12f);
                float H1 = (float) (node.Size.H/12f);
                W = Math.Max(W, x+W1);
                H = Math.Max(H, y+H1);
            }
        
            // Render cxn occurrences
            for (int i = 0; i < nodes.Count; i++)
            {
                ArisObjOcc node = nodes[i];
                if (node is ArisGfxObj)
                {
                    continue;
                }
                // Each connection is taken from its source node's Outputs, so it is drawn once;
                // graphic objects are skipped.
                for (int j = 0; j < node.Outputs.Count; j++)
                {
                    ArisCxnOcc link = node.Outputs[j];
                    // The connection instance may be missing; RenderLinkToDiagram then substitutes
                    // an empty reference.
                    AlfaReference linkInstance = impCntx.InstHash[link.CxnDef] as AlfaReference;
                    RenderLinkToDiagram(dgrm, link, linkInstance, nodesToDgrmNodes);
                }
            }

            // A 20-unit margin is added, then minimums of 110 by 290 apply. For example, a right
            // edge of 150 and a bottom of 100 give a page of 170 by 290.
            W += 20;
            H += 20;
            dgrm.Modified = true;
            dgrm.Portrait = true;
            W = (float) Math.Max(W, 110);
            H = (float) Math.Max(H, 290);
            // The int casts drop fractions, so 170.9 becomes 170.
            dgrm.CustomFormatSize = new System.Drawing.Size((int) W, (int) H);
            dgrm.SetDiagramFormat("Custom Format");
        
            // Restacking runs after every object exists and before the save, so the saved order
            // follows z-order rather than creation order.
            ReorderElementsByZOrder(dgrm);
            
            // Save diagram instance
            dgrmMgr.SaveRuntimeDiagram(dgrm, aMS);
        }
    
        /// <summary>
        /// ReorderElementsByZOrder method
        /// </summary>
        private void ReorderElementsByZOrder(AlfaDiagram aDiagram)
        {
            // Each object's Tag2 holds the z-order set when it was created; a Tag2 that is not an
            // int makes the cast throw.
            List<ArisDgrmObj> sortedObjects = new List<ArisDgrmObj>();
            for (int i = 0; i < ((ArrayList) aDiagram.Objects).Count; i++)
            {
                AlfaDiagramObject obj = aDiagram.Objects[i];
                ArisDgrmObj adObj = new ArisDgrmObj(obj, (int) obj.Tag2);
                sortedObjects.Add(adObj);
            }
            // List.Sort is not stable, so objects with equal z-order may end up in a different
            // relative order than they were created in.
            sortedObjects.Sort();
            ((ArrayList) aDiagram.Objects).Clear();
            for (int i = 0; i < sortedObjects.Count; i++)
            {
                ((ArrayList) aDiagram.Objects).Add(sortedObjects[i].Object);
            }
        }

        /// <summary>
        /// RenderGraphicObject method
        /// </summary>
        private void RenderGraphicObject(AlfaDiagram aDiagram, ArisGfxObj aNode)
        {
            // Uses the same divide-by-12 scaling as nodes, so graphics line up with occurrences.
            float x = (float) (aNode.Position.X/12f);
            float y = (float) (aNode.Position.Y/12f);
            float W = (float) (aNode.Size.W/12f);
            float H = (float) (aNode.Size.H/12f);
            AlfaDRect rect = new AlfaDRect(x, y, W, H);
        
            // Create the diagram object
            AlfaDiagramNode node = (AlfaDiagramNode) aDiagram.CreateObject("Rectangle", rect);
            node.Anchor = AnchorStyles.None;
            node.Tag2 = aNode.ZOrder;
            // A shadow is drawn only when the graphic has a rounded-rectangle part whose shadow
            // flag is set.
            node.Shadow = aNode.RoundedRect != null && aNode.RoundedRect.Shadow;
            if (aNode.Pen != null)
            {
                node.PenAttr.Color = aNode.Pen.Color;
                node.PenAttr.Width = aNode.Pen.Width;
                // Pen style 2 replaces the pen color with light gray but keeps the width.
                if (aNode.Pen.Style == 2)
                {
                    node.PenAttr.Color = System.Drawing.Color.LightGray;
                }
            }
            if (aNode.Brush != null)
            {
                // Solid brushes set a plain back color. The gradient kinds become horizontal or
                // vertical gradients that fade to white at ratio 0.9. Any other brush type leaves
                // the default back color.
                if (aNode.Brush.BrushType == "SOLID")
                {
                    node.BackColor = aNode.Brush.Color;
                }
                else if (aNode.Brush.BrushType == "GRADIENT_DIAGONAL_BOTTOM_LEFT")
                {
                    // Both diagonal gradient kinds map to the same horizontal gradient.
                    node.BackBrushType = DiagramShapeBackBrushType.HorizontalGradient;
                    node.BackBrushDef.StartColor = aNode.Brush.Color;
                    node.BackBrushDef.MiddleColor = aNode.Brush.Color2;
                    node.BackBrushDef.EndColor = System.Drawing.Color.White;
                    node.BackBrushDef.Ratio = 0.9f;
                }
                else if (aNode.Brush.BrushType == "GRADIENT_DIAGONAL_TOP_LEFT")
                {
                    node.BackBrushType = DiagramShapeBackBrushType.HorizontalGradient;
                    node.BackBrushDef.StartColor = aNode.Brush.Color;
                    node.BackBrushDef.MiddleColor = aNode.Brush.Color2;
                    node.BackBrushDef.EndColor = System.Drawing.Color.White;
                    node.BackBrushDef.Ratio = 0.9f;
                }
                else if (aNode.Brush.BrushType == "GRADIENT_TOP")
                {
                    node.BackBrushType = DiagramShapeBackBrushType.VerticalGradient;
                    node.BackBrushDef.StartColor = aNode.Brush.Color;
                    node.BackBrushDef.MiddleColor = aNode.Brush.Color2;
                    node.BackBrushDef.EndColor = System.Drawing.Color.White;
                    node.BackBrushDef.Ratio = 0.9f;
                }
            }
        }

        /// <summary>
        /// RenderNodeToDiagram method
        /// </summary>
        private void RenderNodeToDiagram(AlfaDiagram aDiagram, AlfaReference aNodeRef,
            ArisObjOcc aNode, Hashtable aNodeHash, ArisImportContext impCntx)
        {
            // Uses a toolbox item named after the symbol number when the ARIS_Items toolbox has
            // one; otherwise it uses the generic ARIS_Item.
            string script = "ARIS_Items:ARIS_Item";
            if (aDiagram.FindToolboxItem("ARIS_Items", aNode.SymbolNum) != null)
            {
                script = "ARIS_Items:" + aNode.SymbolNum;
            }

            float x = (float) (aNode.Position.X/12f);
            float y = (float) (aNode.Position.Y/12f);
            float W = (float) (aNode.Size.W/12f);
            float H = (float) (aNode.Size.H/12f);
            AlfaDRect rect = new AlfaDRect(x, y, W, H);

            // Create the diagram object
            AlfaDiagramUserItem node = aDiagram.CreateNode(aNodeRef, script, rect, false);
        
            // Registering the drawn node under the occurrence id lets RenderLinkToDiagram resolve
            // connection ends later.
            aNodeHash[aNode.ArisId] = node;
            node.Tag2 = aNode.ZOrder;
        
            // A navigation marker is added when the object definition links to some model other
            // than this one.
            ArisObjDef objDef = impCntx.ObjDefHash[aNode.ObjDefId] as ArisObjDef;
            if (objDef != null && objDef.LinkedModels != null)
            {
                AlfaStrArray linkedModels = new AlfaStrArray(objDef.LinkedModels);
                // This model is removed, so a definition linked only back to its own model gets no
                // marker; only the first remaining model is looked up.
                linkedModels.Remove(arisId);
                if (linkedModels.Count > 0)
                {
                    AlfaReference linkedModelRef = impCntx.ModelHash[linkedModels[0]] as AlfaReference;
                    if (!AlfaReference.IsNullOrEmpty(linkedModelRef))
                    {
                        // The 4 by 4 marker sits 5 units left of the node and shares its z-order;
                        // a node at x=100 gets a marker spanning 95 to 99.
                        rect = new AlfaDRect(x-5, y, 4, 4);
                        AlfaDiagramUserItem navigation = aDiagram.CreateNode(aNodeRef, "ARIS_Items:ARIS_Navigation", rect, false);
                        navigation.Tag2 = aNode.ZOrder;
                    }
                }
            }
        }

        /// <summary>
        /// RenderLinkToDiagram method
        /// </summary>
        private void RenderLinkToDiagram(AlfaDiagram aDiagram, ArisCxnOcc aLink,
            AlfaReference aLinkRef, Hashtable aNodeHash)
        {
            // Both ends are looked up among the nodes drawn in this diagram; a connection to an
            // occurrence not drawn here is skipped.
            AlfaDiagramUserItem fromNode = aNodeHash[aLink.FromNode] as AlfaDiagramUserItem;
            AlfaDiagramUserItem toNode = aNodeHash[aLink.ToNode] as AlfaDiagramUserItem;

            if (fromNode == null || toNode == null)
            {
                return;
            }
        
            string script = "ARIS_Items:ARIS_Connection";
        
            if (aLinkRef == null)
            {
                aLinkRef = AlfaReference.Empty;
            }
            AlfaDiagramUserLink link = (AlfaDiagramUserLink) aDiagram.CreateUserLink(
                fromNode, toNode, aLinkRef, script, -1);
            link.Generated = true;
            link.Tag2 = aLink.ZOrder;
            
            // Set points
            ((AlfaDiagramLine) link).Points.Clear();
            for (int i = 0; i < aLink.Points.Count; i++)
            {
                ArisPosition p = aLink.Points[i];
                float x = p.X/12f;
                float y = p.Y/12f;
                ((AlfaDiagramLine) link).Points.Add(new AlfaDPoint(x, y));
            }

            // Hidden connections are still created and bound to their instance, but marked hidden.
            if (!aLink.Visible)
            {
                ((AlfaDiagramObject) link).HiddenByUser = true;
            }
        }
    }
}
