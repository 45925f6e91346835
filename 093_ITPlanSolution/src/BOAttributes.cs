/*
 * Presentation handlers for business-object attributes: a grid of attribute rows built from one
 * SQL query, a tree diagram laid out by hand with circles, lines and text boxes, a second tree
 * handed to a tree-diagram presentation for its own layout, and create, add and action handlers
 * for business data. Both diagram handlers build the tree with a recursive CreateSubNodes. It
 * walks an instance's Attributes, follows each attribute's Reference, and can also follow the ISA
 * and Type links, using a stack of references on the current path to stop at cycles. The per-call
 * fields (customProp, the show flags, selection) are reset in OnGetData before the recursion reads
 * them, so OnGetData must run first. Each handler catches its exceptions and records them in the
 * presentation object's ErrorState instead of rethrowing.
 */
using System;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Collections;
using System.Collections.Generic;

namespace ITPlanSolution 
{
    /// <summary>
    /// Dataset handler that lists the BusinessDataAttribute rows referenced by the base object's
    /// Attributes property, fetched with a single native SQL query.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BO_Atributes : ObjectRelationDataSet
    {
        public BO_Atributes()
        {

        }

        /// <summary>
        /// Stores the base reference under the "BusinessObject" global and clears DataSet first, so
        /// every early return leaves DataSet null. The new dataset is assigned only once it is
        /// fully built.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                anObject.Globals["BusinessObject"] = anObject.BaseReference;
                anObject.DataSet = null;

                ReadDefinition(anObject);
                // A comma-separated list of the BusinessDataAttribute properties set up for
                // display; it is split into colProps and becomes the selected columns.
                String propShow = vx.GetClassShowProps("BusinessDataAttribute");

                // With no attributes the method returns here and the view has no dataset.
                AlfaRefArray boAttrRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Attributes");
                if (boAttrRefs.Count == 0)
                    return;

                // The base instance's class decides the query shape. Only a BusinessObject gets
                // the join that pulls in the name and version of each attribute's referenced
                // object.
                string className = Cntx.GetClassName(anObject.BaseReference);
                AlfaClass boClass = Cntx.FindClassByName("BusinessObject");
                if (boClass == null)
                    return;

                AlfaClass bdaClass = Cntx.FindClassByName("BusinessDataAttribute");

                AlfaStrArray colProps = new AlfaStrArray(propShow, ',');

                // For a BusinessObject the SourceBOName property is taken out of the displayed
                // columns.
                if (className.Equals("BusinessObject"))
                    colProps.Remove("SourceBOName");


                String sqlCmd = "";
                if (className.Equals("BusinessObject"))
                {
                    // <PROPS> is left as a placeholder and filled in later, because the field list
                    // is known only after the mapping below. {0} is the BusinessObject table and
                    // {1} the IN list built from the attribute references. The LEFT JOIN keeps
                    // attributes whose Reference matches nothing; their ANAME and AVER stay null.
                    sqlCmd = "SELECT BDA.REFSTR, <PROPS>,A1.NAME ANAME, A1.VERSION AVER FROM BUSINESSDATAATTRIBUTE BDA " +
                         " LEFT JOIN {0} A1 ON A1.REFSTR = BDA.REFERENCE" +
                         " AND BDA.REFSTR IN {1}" +
                         " WHERE BDA.REFSTR IN {1}" +
                         " ORDER BY BDA.COLNUM";
                    sqlCmd = String.Format(sqlCmd, boClass.DBTableName, boAttrRefs.ToString_NativeSql());
                }
                else
                {
                    // For other classes there is no join, so no ANAME column exists and the merge
                    // block further down is skipped.
                    sqlCmd = "SELECT BDA.REFSTR, <PROPS> FROM BUSINESSDATAATTRIBUTE BDA " +
                         " WHERE BDA.REFSTR IN {0}" +
                         " ORDER BY BDA.COLNUM";
                    sqlCmd = String.Format(sqlCmd, boAttrRefs.ToString_NativeSql());
                }

                // Each display property is mapped to its database field through the
                // BusinessDataAttribute class. The fields then get the BDA. alias so they resolve
                // against the aliased attribute table and not the joined one.
                AlfaStrArray dbProps = new AlfaStrArray();
                for (int i = 0; i < colProps.Count; i++)
                {
                    dbProps.Add(bdaClass.DBFieldName(colProps[i]));
                }
                    
                dbProps.AddPrefix("BDA.");

                sqlCmd = sqlCmd.Replace("<PROPS>", dbProps.ToCommaString());
                AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(sqlCmd);

                // Only true when the join ran. ANAME and AVER are merged into ANAME with " v."
                // between them, matching the "Name v.Version" caption used in the diagrams. The
                // column is then titled with the translated BusinessObject caption.
                if (ds.GetColIndex("ANAME") != -1)
                {
                    ds.JoinColumns("ANAME,AVER", "ANAME", " v.");
                    ds.RenameColumn("ANAME", Tr.TranslateMM(boClass.Caption));
                }

                // Row references are taken from REFSTR before that column is dropped, so each row
                // still identifies its attribute. Reversing these two steps would lose the
                // references.
                ds.SetRowReferenceFromColumn("REFSTR");
                ds.RemoveColumn("REFSTR");
                // Every remaining column is made a sort column.
                ds.SortColumns.Set(ds.Columns);

                ds.Info = new AlfaDataSetInfo();
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;

                // Headers come from the BusinessDataAttribute property caption when the column is
                // a property's technical name. Otherwise the raw column name is used, for example
                // the renamed join column, which is not an attribute property.
                for (int j = 0; j < ds.Columns.Count; j++)
                {
                    AlfaProperty prop = bdaClass.GetPropertyByTechName(ds.Columns[j]);
                    if (prop != null)
                        ds.Info.CreateColInfo(Cntx.GetPropertyCaption(bdaClass, prop, true), j);
                    else
                        ds.Info.CreateColInfo(ds.Columns[j], j);
                }

               anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                // The error is recorded on the presentation object. DataSet stays null because it
                // was cleared at the start.
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }

        /// <summary>
        /// Runs the base creation first, then stores the base reference under the same
        /// "BusinessObject" global that OnGetData sets.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                base.OnCreateInstance(anObject, anInfo);
                anObject.Globals["BusinessObject"] = anObject.BaseReference;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }
    }

    /// <summary>
    /// Builds the attribute tree of the base object and lays it out directly on an AlfaDiagram: one
    /// row per leaf, one column per tree level.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BO_Attributes_Diagram : AlfaExecutable
    {
        /// <summary>
        /// Set to the last node whose reference is in selection during GenerateNode.
        /// </summary>
        POTreeNode selectedNode;
        AlfaProperty customProp;
        bool bShowType = true;
        bool bShowISA = true;

        /// <summary>
        /// Layout constants. cr is how far each node's point rectangle is inflated on each side, rh
        /// the vertical step between leaf rows, rw the horizontal step per tree level, and
        /// textWidth the width of label boxes.
        /// </summary>
        float cr = 2;
        float rh = 10;
        float rw = 80;
        float margin = 4;
        float textWidth = 70;
        String path = "";
        String htmlFile = "";
        String svgFile = "";
        String objId = "";
        /// <summary>
        /// References read from the presentation after RestoreRuntimeSettings; GenerateNode checks
        /// each node against them.
        /// </summary>
        AlfaRefArray selection = new AlfaRefArray();
        /// <summary>
        /// Maps each attribute row reference to its tree node; cleared at the start of every
        /// OnGetData.
        /// </summary>
        Hashtable attrHash = new Hashtable();

        public BO_Attributes_Diagram()
        {

        }

        /// <summary>
        /// Creates a landscape diagram, resets per-call state, restores the saved selection, builds
        /// the node tree from the base instance and then generates the drawing objects from that
        /// tree.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDiagram anObject)
        {
            try
            {
                AlfaDiagram diag = anObject.CreateDiagram();
                diag.Landscape = true;

                customProp = null;
                attrHash.Clear();

                // Temp path and file names come from a fresh GUID, and the presentation id is
                // kept.
                path = AlfaRunTimeEnv.TmpPhysicalPath;
                String fileNameBase = AlfaGuid.New();
                this.htmlFile = fileNameBase + ".html";
                this.svgFile = fileNameBase + ".svg";
                this.objId = anObject.Id;

                // Must run before GetSelection below so that a saved selection is what gets read.
                RestoreRuntimeSettings(anObject);

                selection = anObject.GetSelection();
                selectedNode = null;


                AlfaReference aRef = anObject.BaseReference;
                AlfaInstance toplevel_inst = Cntx.GetInstance(aRef);
                // The TYPE and ISA view flags decide whether CreateSubNodes follows the Type and
                // ISA links.
                bShowType = anObject.View.GetCntxBoolValue("TYPE");
                bShowISA = anObject.View.GetCntxBoolValue("ISA");
             
                // CUSTOMATTR names a BusinessDataAttribute property whose caption and value are
                // added to each attribute label; when it is empty, customProp stays null and
                // nothing is added.
                String customAttrName = anObject.View.GetCntxStrValue("CUSTOMATTR");
                if (!string.IsNullOrEmpty(customAttrName))
                {
                    AlfaClass bdaClass = Cntx.FindClassByName("BusinessDataAttribute");
                    customProp = bdaClass.GetProperty(customAttrName);
                }

                POTreeNode tlnode = new POTreeNode(aRef, "");

                Stack aStack = new Stack(); // To hold references to nodes ( to check recursive composite structures)
                CreateSubNodes(tlnode, toplevel_inst, aStack);
                // Set after CreateSubNodes because the recursion overwrites the root's BackColor
                // with its class color.
                tlnode.BackColor = ColorTranslator.FromHtml("#F29400"); // set the tlnode custom bg color

                GenerateDiagram(diag, tlnode);

                anObject.Diagram = diag;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }

        /// <summary>
        /// Saves the current selection as a string in CoreSettings, which RestoreRuntimeSettings
        /// parses back. An empty selection leaves the previously saved value in place.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnSaveRunTimeSettings")]
        public void SaveRunTimeSettings(AlfaPresentationHtml anObject)
        {
            try
            {
                AlfaRefArray sel = anObject.GetSelection();
                if (sel.Count > 0)
                    anObject.RunTimeSettings.CoreSettings = sel.ToString();
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }

        /// <summary>
        /// Acts only when CoreSettings holds a string. Any exception is swallowed, so an unparsable
        /// value leaves the selection as it was and the diagram still builds.
        /// </summary>
        private void RestoreRuntimeSettings(AlfaPresentationObject anObject)
        {
            try
            {
                if (anObject.RunTimeSettings != null && (anObject.RunTimeSettings.CoreSettings is String))
                {
                    string sel = (String)anObject.RunTimeSettings.CoreSettings;
                    AlfaRefArray refs = new AlfaRefArray();
                    refs.Set(sel);
                    anObject.SetSelection(refs);
                }
            }
            catch { }
        }

        // Node mgmt

        public void CreateSubNodes(POTreeNode aNode, AlfaInstance anInst, Stack aStack)
        {
            // A null instance leaves the node untouched. The stack holds the references on the
            // path from the root. Because this check comes before the caption is set, a node that
            // repeats an ancestor keeps empty text and gets no children. Example: A's attribute
            // references B and B's ISA is A, so the inner A node stays blank.
            if (anInst == null)
                return;
            if (aStack.Contains(aNode.Reference))
                return; // RECURSIVE COMPOSITE STRUCTURE
            
            aNode.BackColor = Cntx.ModelSource.Solution.GetClassBackgroundColor(anInst.ClassAndStereotypeName);
            aNode.TextColor = Cntx.ModelSource.Solution.GetClassForegroundColor(anInst.ClassAndStereotypeName);

            // Caption is "Name v.Version", e.g. Name "Customer" and Version "2" give "Customer
            // v.2"; an empty version leaves just the name.
            String nodeCaption = Cntx.GetStrValue(anInst, "Name");
            String version = Cntx.GetStrValue(anInst, "Version");
            if (version != "")
                nodeCaption += " v." + version;

            aNode.Text = nodeCaption;

            AlfaRefArray bdaInsts = Cntx.GetRefArrayValue(anInst, "Attributes");
            // Pushed here and popped at the end, so only ancestors stop recursion; the same object
            // may still appear on separate branches.
            aStack.Push(aNode.Reference);
            if (bdaInsts.Count > 0)
            {                
                // Attribute rows are fetched ordered by ColNum, so child nodes follow column
                // order; the custom property is fetched as an extra column when set.
                AlfaStrArray atrProps = new AlfaStrArray("ColNum,Name,Size,Type,Reference,Source", ',');
                if (customProp != null) 
                    atrProps.Add(customProp.Name);

                AlfaDataSet ds = Cntx.GetDataSet(bdaInsts, atrProps.ToCommaString(), "ColNum");
                for (int i=0; i< ds.Count; i++)
                {
                    AlfaReference bdaInstRef = ds.GetReference(i, "Reference");
                    AlfaReference sourceInstRef = ds.GetReference(i, "Source");
                    String atrName = ds.GetString(i, "Name");
                    String atrTypeName = ds.GetString(i, "Type");
                    int atrSize = ds.GetInt(i, "Size");

                    // With Name "Id", Type "Int" and Size 4 the caption is "Id-Int[4]"; an empty
                    // type gives "Id"; a size that reads as int.MinValue gives "Id-Int".
                    String atrCaption = String.Format("{0}-{1}[{2}]", atrName, atrTypeName, atrSize);
                    if (atrTypeName == "")
                        atrCaption = atrName;
                    else if ( atrSize == int.MinValue)
                        atrCaption = String.Format("{0}-{1}", atrName, atrTypeName);
                    
                    // The attribute node is keyed by the row reference. A non-empty Reference adds
                    // the referenced object as a grandchild, which is expanded recursively.
                    POTreeNode atrNode = aNode.CreateSubNode(ds[i].Reference, atrCaption);
                    atrNode.BackColor = Color.LightGray;
                    atrNode.BorderColor = Color.Gray;
                    atrNode.Source = sourceInstRef;

                    if (customProp != null)
                    {
                        atrNode.CustomAttributeName = Cntx.GetPropertyCaption("BusinessDataAttribute", customProp, true);
                        atrNode.CustomAttributeValue = ds.GetValue(i, customProp.Name).ToString();
                    }

                    attrHash[ds[i].Reference] = atrNode;
                    if (!bdaInstRef.IsEmpty)
                    {
                        AlfaInstance bdaInst = Cntx.GetInstance(bdaInstRef);
                        POTreeNode bdaNode = atrNode.CreateSubNode(bdaInstRef, "");
                        bdaNode.BackColor = Color.Bisque;
                        bdaNode.BorderColor = Color.Gray;
                        CreateSubNodes(bdaNode, bdaInst, aStack);
                    }
                }
            }

            // The ISA target becomes a child whose link is labelled "IS A" and is expanded
            // recursively.
            if (bShowISA) 
            {
                AlfaReference isaRef = Cntx.GetRefValue(anInst, "ISA");
                if (!isaRef.IsEmpty)
                {
                    AlfaInstance isaInst = Cntx.GetInstance(isaRef);
                    POTreeNode isaNode = aNode.CreateSubNode(isaRef, "");
                    isaNode.BackColor = Color.Bisque;
                    isaNode.BorderColor = Color.Gray;
                    isaNode.LinkText = SolTr.Translate("IS A");
                    CreateSubNodes(isaNode, isaInst, aStack);
                }
            }

            // The Type link is followed only for instances of class BusinessData (name compared
            // case-insensitively); its link is labelled "Business Object".
            if (bShowType && anInst.Class.Name.Equals("BusinessData", StringComparison.InvariantCultureIgnoreCase))
            {
                AlfaReference typeRef = Cntx.GetRefValue(anInst, "Type");
                if (!typeRef.IsEmpty)
                {
                    AlfaInstance isaInst = Cntx.GetInstance(typeRef);
                    POTreeNode typeNode = aNode.CreateSubNode(typeRef, "");
                    typeNode.BackColor = Color.Bisque;
                    typeNode.BorderColor = Color.Gray;
                    typeNode.LinkText = SolTr.Translate("Business Object");
                    CreateSubNodes(typeNode, isaInst, aStack);
                }                
            }

            aStack.Pop();
        }

        // Diagram
        protected void GenerateDiagram(AlfaDiagram aDiagram, POTreeNode aNode)
        {
            // The canvas size comes from the leaf count and the deepest level. Example: a maximum
            // level of 2 and 5 leaves give colCount 3, height 80*3+40 = 280 and width 10*5+20 =
            // 70.
            List<POTreeNode> sheets = new List<POTreeNode>();
            aNode.GetAllEndNodes(sheets);

            int colCount = aNode.GetMaxLevel(0) + 1; // nr cols

            float height = rw * colCount + margin * 10;
            float width = rh * sheets.Count + margin * 5;
            aDiagram.CustomFormatSize = new Size((int)width, (int)height);

            aDiagram.SetFormat(AlfaDiagramFormat.CustomFormatName);

            // ------------ Posiciona os n贸s -------------
            float y = margin;
            // Each leaf gets its own row at margin + rh/2 + i*rh, e.g. 9, 19 and 29 for the first
            // three leaves, with X taken from its level.
            for (int i = 0; i < sheets.Count; i++)
            {
                POTreeNode node = sheets[i];
                node.X = rw * node.Level + margin;
                node.Y = y + rh / 2;
                y += rh;
            }

            int nextRowSheetNumber = 0;
            // Inner nodes get their positions from POTreeNode.CalculatePosition, which takes a row
            // counter by reference starting at 0.
            aNode.CalculatePosition(ref nextRowSheetNumber);

            // GenerateLink sets each node's X by the same formula GenerateNode uses, so line
            // endpoints land on circle centers.
            GenerateLink(aDiagram, aNode);
            GenerateNode(aDiagram, aNode);
        }

        /// <summary>
        /// Recomputes X from the level (level*80 + 8), replacing the leaf X set in GenerateDiagram,
        /// and draws the children before the node itself. Nodes are visited in post-order, so the
        /// last selected match wins selectedNode.
        /// </summary>
        public void GenerateNode(AlfaDiagram aDiagram, POTreeNode aNode)
        {
            float x = aNode.Level * rw + margin * 2;
            float y = aNode.Y;
            aNode.X = x; // Update X also

            if (selection.Contains(aNode.Reference))
            {
                selectedNode = aNode;
            }

            for (int i = 0; i < aNode.Nodes.Count; i++)
            {
                POTreeNode node = aNode.Nodes[i];
                GenerateNode(aDiagram, node);
            }

            //
            // Creates the points
            //
            AlfaDRect r = new AlfaDRect(x, y, 0, 0);
            // A zero-size rectangle at the point, inflated by cr on each side, gives a 4 by 4
            // circle centered on (x, y).
            r.Inflate(cr, cr);

            AlfaDiagramCircle cir = (AlfaDiagramCircle)aDiagram.CreateObject("Circle", r);
            cir.ObjRef = aNode.Reference;
            cir.PenAttr.Color = Color.Gray;

            cir.BackColor = aNode.BackColor;


            // creates the label
            String val = aNode.Text;
            float txtWidth = textWidth;
            if (!String.IsNullOrEmpty(aNode.CustomAttributeValue))
            {
                // Joined with no separator before the name, e.g. "Id-Int[4]" + "Description" + ":"
                // + "abc".
                val = val + aNode.CustomAttributeName + ":" + aNode.CustomAttributeValue;
            }

            // The default label box starts 5 above the point and is 70 by 10. Leaves move 4 right
            // past the circle. Inner nodes move 4 down and 10 left. The root's box is replaced by
            // one starting 5 left of the point at its Y.
            r = new AlfaDRect(x, y - 5, txtWidth, 10);
            if (aNode.Nodes.Count == 0) // right sid node
                r.X += cr * 2;
            else
            {
                r.Y += cr * 2;
                r.X -= 10;
            }
            
            if ( aNode.Parent == null)
                r = new AlfaDRect(x - 5, y, txtWidth, 10); // left side node

            // An inner node above its parent moves its label up 10 more, e.g. Y 19 under a parent
            // at 29 gives 19-5+4-10 = 8.
            if (aNode.Parent != null && aNode.Nodes.Count > 0 && aNode.Y < aNode.Parent.Y) // a node on an upper row
                r.Y -= 10;

            AlfaDiagramTextBox textBox = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box", r);
            textBox.Text = val;
            textBox.PenAttr.Color = Color.Transparent;
            textBox.BackColor = Color.Transparent;
            textBox.TextAttr.Color = Color.Black;
            textBox.TextAttr.VerAlign = VerAlignment.Center;
        }

        /// <summary>
        /// Recurses into each child before reading its X and Y, so the child's X is already set. It
        /// then draws a line from this node's point to each child's point, with an optional
        /// centered label that uses the parent's TextColor.
        /// </summary>
        public void GenerateLink(AlfaDiagram aDiagram, POTreeNode aNode)
        {
            float x = aNode.Level * rw + margin*2;
            float y = aNode.Y;
            aNode.X = x; // Update X also
            AlfaDPoint p1 = new AlfaDPoint(x, y);

            for (int i = 0; i < aNode.Nodes.Count; i++)
            {
                POTreeNode node = aNode.Nodes[i];
                GenerateLink(aDiagram, node);

                float x1 = node.X;
                float y1 = node.Y;

                AlfaDPoint p2 = new AlfaDPoint(x1, y1);

                AlfaDiagramLine line = (AlfaDiagramLine)aDiagram.CreateObject("Line");
                line.PenAttr.Color = Color.Gray;
                line.Points.Add(p1);
                line.Points.Add(p2);
     
                // Adds the text box for link text
                if (node.LinkText != "")
                {
                    String val = node.LinkText;
          
                    // Example: p1 (88,29) and p2 (168,19) give the midpoint (128,24), so the label
                    // box spans 93 to 163 across and 18 to 30 down.
                    AlfaDPoint mid = new AlfaDPoint((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                    AlfaDRect r = new AlfaDRect(mid.X, mid.Y, 0, 0);
                    r.Inflate(textWidth / 2, 6);

                    AlfaDiagramTextBox textBox = (AlfaDiagramTextBox)aDiagram.CreateObject("Text Box", r);
                    textBox.Text = val;
                    textBox.PenAttr.Color = Color.Transparent;
                    textBox.BackColor = Color.Transparent;
                    textBox.TextAttr.Color = aNode.TextColor;
                    textBox.TextAttr.VerAlign = VerAlignment.Center;
                    textBox.TextAttr.HorAlign = HorAlignment.Center;
                }
            }
        }
    }

    /// <summary>
    /// Builds the same attribute tree for a tree-diagram presentation, which does its own layout
    /// from the radius, spacing and margin set here. No saved selection is restored.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BO_Attributes_Diagram_Svg : AlfaExecutable
    {
        AlfaProperty customProp;
        bool bShowType = true;
        bool bShowISA = true;
        String objId = "";
        AlfaRefArray selection = new AlfaRefArray();
        Hashtable attrHash = new Hashtable();

        public BO_Attributes_Diagram_Svg()
        {

        }

        /// <summary>
        /// Resets per-call state and adds the root to RootNodes before it is filled by
        /// CreateSubNodes.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationTreeDiagram anObject)
        {
            try
            {
                customProp = null;
                attrHash.Clear();
                objId = anObject.Id;
                selection = anObject.GetSelection();

                AlfaReference aRef = anObject.BaseReference;
                AlfaInstance toplevel_inst = Cntx.GetInstance(aRef);
                bShowType = anObject.View.GetCntxBoolValue("TYPE");
                bShowISA = anObject.View.GetCntxBoolValue("ISA");

                String customAttrName = anObject.View.GetCntxStrValue("CUSTOMATTR");
                if (!string.IsNullOrEmpty(customAttrName))
                {
                    AlfaClass bdaClass = Cntx.FindClassByName("BusinessDataAttribute");
                    customProp = bdaClass.GetProperty(customAttrName);
                }

                anObject.NodeRadius = 12;
                anObject.NodeSpaceHorz = 200;
                anObject.Margin = 30;

                POTreeNode tlnode = new POTreeNode(aRef, "");
                anObject.RootNodes.Add(tlnode);

                Stack aStack = new Stack(); // To hold references to nodes ( to check recursive composite structures)
                CreateSubNodes(tlnode, toplevel_inst, aStack);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }

        /// <summary>
        /// Unlike the hand-drawn version, this sets colors, icon and caption before the cycle
        /// check. A node that repeats an ancestor therefore still shows its name and icon but is
        /// not expanded. Referenced, ISA and type nodes get no fixed colors, so they keep their
        /// class colors.
        /// </summary>
        public void CreateSubNodes(POTreeNode aNode, AlfaInstance anInst, Stack aStack)
        {
            if (anInst == null)
                return;

            String className = anInst.ClassAndStereotypeName;
            aNode.BackColor = Cntx.ModelSource.Solution.GetClassBackgroundColor(className);
            aNode.TextColor = Cntx.ModelSource.Solution.GetClassForegroundColor(className);
            aNode.Picture = Cntx.GetClassIcon(className);

            String nodeCaption = Cntx.GetStrValue(anInst, "Name");
            String version = Cntx.GetStrValue(anInst, "Version");
            if (version != "")
                nodeCaption += " v." + version;

            aNode.Text = nodeCaption;

            if (aStack.Contains(aNode.Reference))
            {
                return; // RECURSIVE COMPOSITE STRUCTURE
            }
            // Only pushed after the cycle check passes and popped at the end, so only ancestors
            // block expansion.
            aStack.Push(aNode.Reference);

            AlfaRefArray bdaInsts = Cntx.GetRefArrayValue(anInst, "Attributes");
            if (bdaInsts.Count > 0)
            {
                AlfaStrArray atrProps = new AlfaStrArray("ColNum,Name,Size,Type,Reference,Source", ',');
                if (customProp != null)
                    atrProps.Add(customProp.Name);

                AlfaDataSet ds = Cntx.GetDataSet(bdaInsts, atrProps.ToCommaString(), "ColNum");
                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaReference bdaInstRef = ds.GetReference(i, "Reference");
                    AlfaReference sourceInstRef = ds.GetReference(i, "Source");
                    String atrName = ds.GetString(i, "Name");
                    String atrTypeName = ds.GetString(i, "Type");
                    int atrSize = ds.GetInt(i, "Size");

                    // Same caption rule as the other diagram: "Id-Int[4]", "Id" when the type is
                    // empty, "Id-Int" when the size reads as int.MinValue.
                    String atrCaption = String.Format("{0}-{1}[{2}]", atrName, atrTypeName, atrSize);
                    if (atrTypeName == "")
                        atrCaption = atrName;
                    else if (atrSize == int.MinValue)
                        atrCaption = String.Format("{0}-{1}", atrName, atrTypeName);

                    POTreeNode atrNode = aNode.CreateSubNode(ds[i].Reference, atrCaption);
                    atrNode.BackColor = Color.LightGray;
                    atrNode.BorderColor = Color.Gray;
                    atrNode.Source = sourceInstRef;

                    if (customProp != null)
                    {
                        atrNode.CustomAttributeName = Cntx.GetPropertyCaption("BusinessDataAttribute", customProp, true);
                        atrNode.CustomAttributeValue = ds.GetValue(i, customProp.Name).ToString();
                    }

                    attrHash[ds[i].Reference] = atrNode;
                    if (!bdaInstRef.IsEmpty)
                    {
                        AlfaInstance bdaInst = Cntx.GetInstance(bdaInstRef);
                        POTreeNode bdaNode = atrNode.CreateSubNode(bdaInstRef, "");
                        CreateSubNodes(bdaNode, bdaInst, aStack);
                    }
                }
            }

            if (bShowISA)
            {
                AlfaReference isaRef = Cntx.GetRefValue(anInst, "ISA");
                if (!isaRef.IsEmpty)
                {
                    AlfaInstance isaInst = Cntx.GetInstance(isaRef);
                    POTreeNode isaNode = aNode.CreateSubNode(isaRef, "");
                    isaNode.LinkText = SolTr.Translate("IS A");
                    CreateSubNodes(isaNode, isaInst, aStack);
                }
            }

            if (bShowType && anInst.Class.Name.Equals("BusinessData", StringComparison.InvariantCultureIgnoreCase))
            {
                AlfaReference typeRef = Cntx.GetRefValue(anInst, "Type");
                if (!typeRef.IsEmpty)
                {
                    AlfaInstance isaInst = Cntx.GetInstance(typeRef);
                    POTreeNode typeNode = aNode.CreateSubNode(typeRef, "");
                    typeNode.LinkText = SolTr.Translate("Business Object");
                    CreateSubNodes(typeNode, isaInst, aStack);
                }
            }

            aStack.Pop();
        }
    }

    /// <summary>
    /// Handles creating, moving and marking business data in a dataset view.
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class BO_BusinessData : ObjectRelationDataSet
    {
        public BO_BusinessData()
        {

        }

        /// <summary>
        /// Only BusinessData creation is handled, chosen by button. CreateBusinessData types the
        /// new instance by the base object, copies the base object's business data into it and sets
        /// its stereotype and ID from the parsed base class name. CreateBusinessDataVersion copies
        /// from the one selected row and appends ".1" to its version, e.g. "2" becomes "2.1" and an
        /// empty version becomes ".1".
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The cast throws if the object is not a dataset presentation, and the exception
                // ends up in ErrorState below.
                AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                
                String baseClassName = "";
                // Returns the class name and fills baseClassName through the ref parameter; the
                // latter is used for the stereotype.
                String className = AlfaClass.ParseClassName(anInfo.ClassName, ref baseClassName);
                if (className == "BusinessData")
                {
                    if (anInfo.Button.Name == "CreateBusinessData")
                    {
                        Cntx.AddRelation(anInfo.Reference, "Type", anObject.BaseReference);
                        BusinessObjectManager.CopyBusinessData(Cntx, anObject.BaseReference, anInfo.Reference);
                        Cntx.SetStereotypeAndID(anInfo.Instance, baseClassName);
                    }
                    else if (anInfo.Button.Name == "CreateBusinessDataVersion")
                    {
                        // With no dataset the version button silently does nothing.
                        if (ds == null)
                            return;

                        AlfaRefArray boRefs = ds.Selection;
                        // Exactly one row must be selected; none or several raise a translated
                        // error.
                        if (boRefs.Count == 0 || boRefs.Count > 1)
                            throw new AlfaSolutionException(SolTr.Translate("You must select a business data."));
                        
                        // The selected row must itself be of class BusinessData.
                        if (Cntx.GetClassName(boRefs[0].ClassId) != "BusinessData")
                            throw new AlfaSolutionException(SolTr.Translate("You must select a business data to create a new business data version."));

                        AlfaReference boTypeRef = Cntx.GetRefValue(boRefs[0], "Type");

                        Cntx.AddRelation(anInfo.Reference, "Type", boTypeRef);
                        BusinessObjectManager.CopyBusinessData(Cntx, boRefs[0], anInfo.Reference);

                        string va = Cntx.GetStrValue(anInfo.Reference, "Version");
                        va += ".1";
                        Cntx.PutValue(anInfo.Reference, "Version", va);
                    }
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }

        /// <summary>
        /// For MoveBusinessData the moved instance is fetched for update and its IsCanonical flag
        /// is cleared before the base handler adds it.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Button.Name == "MoveBusinessData")
                {
                    Cntx.GetInstanceForUpdate(anInfo.Reference);
                    Cntx.PutValue(anInfo.Reference, "IsCanonical", false);
                }
                base.OnAddInstance(anObject, anInfo);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }

        /// <summary>
        /// MarkCanonical hands the base object and the chosen reference to SetCanonicalData; any
        /// other button goes to the base handler.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (anInfo.Button.Name == "MarkCanonical")
                {
                    BusinessObjectManager.SetCanonicalData(Cntx, anObject.BaseReference, anInfo.Reference);
                }
                else 
                {
                    base.OnExecuteAction(anObject, anInfo);
                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
                return;
            }
        }
    }
}
