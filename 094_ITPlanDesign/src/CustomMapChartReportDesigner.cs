/*
 * Edits the map chart definition stored in one control of a report's view through a modal dialog.
 * OnLoad takes the first view control whose Type is "Presentation" and SubType is
 * "BusinessGraphics" and parses its XmlDef into the report field. RescanTree then shows that
 * definition as a root node with three query child nodes. Selecting a node places a descriptor for
 * its object in the property grid, and edits flow back through OnNodeChanged. The context menu
 * copies and pastes definitions as XML through the clipboard. The edited definition is serialized
 * back into controlDef.XmlDef only when the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using QuanoLix;
using AlfaCore;
using AlfaDesign;
using PrideRen;
using BellaTra;
using ITPlan;
using ITPlanSolution;


namespace ITPlanDesign {
    //
    // CustomMapChartReportDesigner
    //
    public partial class CustomMapChartReportDesigner : ReportDesignerBase {
        /// <summary>
        /// Distinct map names read from ALFA_FUSIONMAPINFO by GetMaps. It stays an empty array when
        /// that class does not exist, which disables the map-elements button and makes its click
        /// handler report an error.
        /// </summary>
        AlfaStrArray maps = new AlfaStrArray();
        /// <summary>
        /// The working definition shown in the tree and grid. It is null until OnLoad finds a
        /// matching control, and a report paste replaces it with a new object.
        /// </summary>
        MapChartReportDef report;

        public CustomMapChartReportDesigner() {
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }

        public CustomMapChartReportDesigner(AlfaModelSource aMS, AlfaReport aReport) : base(aMS, aReport) { 
            InitializeComponent();
            InitBase(propGrid, captionLabel);
        }

        /// <summary>
        /// Throws before any dialog is shown when aReport.View equals the empty string. It returns
        /// false only for DialogResult.Cancel and true for any other result. The form is disposed
        /// before the result is checked because OnClosing has already written the edits back.
        /// </summary>
        public static bool Start(System.Windows.Forms.Control aParent, AlfaModelSource ms, AlfaReport aReport) {
            if(aReport.View == "") {
                throw new AlfaSolutionException(SolTr.Translate("You must first create a view for the report."));
            }
            CustomMapChartReportDesigner f = new CustomMapChartReportDesigner(ms, aReport);
            DialogResult res = f.ShowDialog(aParent);
            f.Dispose();
            if(res == DialogResult.Cancel) return false;
            return true;
        }

        /// <summary>
        /// A report without a view definition gets one from CreateCustomReportView. The scan stops
        /// at the first matching control. If none matches, controlDef, report and the tree stay
        /// empty and OnClosing writes nothing. The parsed definition's Name is overwritten with the
        /// report's name, so the root node shows that name.
        /// </summary>
        void OnLoad(object sender, EventArgs e) {
            AlfaViewDef viewDef = alfaReport.ViewDef;
            if(viewDef == null) {
                viewDef = alfaReport.CreateCustomReportView(ms);
            }
            AlfaControlDefArray allControls = viewDef.GetAllControls();
            for(int i = 0; i < allControls.Count; i++) {
                AlfaControlDef def = allControls[i];
                if(def.Type.Equals("Presentation") && def.SubType.Equals("BusinessGraphics")) {
                    controlDef = def;
                    break;
                }
            }
            if(controlDef != null) {
                GetMaps();
                report = new MapChartReportDef();
                report.ReadXml(controlDef.XmlDef);
                report.Name = alfaReport.Name;
                RescanTree(null);
            }
        }

        /// <summary>
        /// Cancel discards every edit, because report is a separate object parsed from XmlDef and
        /// is only written back here.
        /// </summary>
        void OnClosing(Object sender, FormClosingEventArgs e) {
            if(DialogResult == DialogResult.OK && controlDef != null && report != null) {
                controlDef.XmlDef = XmlSerializableUtils.WriteXml(report);
            }
        }

        /// <summary>
        /// Queries through AlfaRunTimeEnv.ModelSource rather than the dialog's ms. If the class is
        /// missing, maps keeps its previous value. The query is distinct, and RemoveDuplications
        /// runs on the resulting column as well.
        /// </summary>
        void GetMaps() {
            var ms = AlfaRunTimeEnv.ModelSource;
            if(ms.FindClassByName("ALFA_FUSIONMAPINFO") == null) return;
            var mapQuery = new AlfaSql("ALFA_FUSIONMAPINFO", "MAPNAME", "MAPNAME");
            mapQuery.Distinct = true;
            var dataSet = ms.GetDataSet(mapQuery);
            maps = dataSet.GetColumnStrArray("MAPNAME", false);
            maps.RemoveDuplications();
        }

        public TreeNodeCollection Nodes {
            get { return treeView.Nodes; }
        }

        protected TreeNode SelectedNode {
            get { return treeView.SelectedNode; }
            set { treeView.SelectedNode = value; }
        }

        protected void BeginUpdate() {
            treeView.BeginUpdate();
        }

        protected void EndUpdate() {
            treeView.EndUpdate();
        }

        protected TreeNode GetNodeAt(System.Drawing.Point aPoint) {
            return treeView.GetNodeAt(aPoint);
        }

        void OnAfterSelect(object sender, TreeViewEventArgs e) {
            SetPropertyGridObject(SelectedNode);
            SetGridCaption(SelectedNode);
        }

        /// <summary>
        /// The filter doubles single quotes, so a map name O'Brien becomes MAPNAME = 'O''Brien'. A
        /// null MapName becomes an empty literal. The browser is shown modally and disposed
        /// afterwards.
        /// </summary>
        void OnEntitiesClick(object sender, EventArgs e) {
            if(controlDef == null || maps.Count == 0) {
                AlfaGui.ShowError(SolTr.Translate("Report is not valid to view the map elements."));
                return;
            }
            var mdef = AlfaRunTimeEnv.ModelSource;
            if(mdef.FindClassByName("ALFA_FUSIONMAPINFO") == null) return;
            var query = new AlfaSql("ALFA_FUSIONMAPINFO", "MAPNAME,ID,SHORTLABEL,LABEL", "LABEL");
            query.Where = "MAPNAME = '" + (report.MapName ?? "").Replace("'", "''") + "'";
            query.AutoDSInfo = true;
            var set = mdef.GetDataSet(query);
            if(AlfaDataSet.IsNullOrEmpty(set)) {
                AlfaGui.ShowError(SolTr.Translate("List of map elements is empty."));
                return;
            }
            var form = new AlfaDataSetBrowser(mdef);
            AlfaSelectorInfo info = new AlfaSelectorInfo();
            info.DataSet = set;
            form.Init(info);
            form.ShowDialog(this);
            form.Dispose();
        }

        /// <summary>
        /// Enables the button only when report exists, maps is non-empty, and MapName is non-empty
        /// and contained in maps. For example, with maps {"World","Europe"} and MapName "Asia", the
        /// button is disabled. OnNodeChanged is its only caller.
        /// </summary>
        void EnableEntitiesButton() {
            bool enable = true;
            if(report == null || maps.Count == 0) {
                enable = false;
            }
            if(enable && report.MapName == "") {
                enable = false;
            }
            if(enable && !maps.Contains(report.MapName)) {
                enable = false;
            }
            btnEntities.Enabled = enable;
        }

        /// <summary>
        /// Rebuilds the whole tree from report. A query node is selected when it is the same object
        /// as aSelObj. After Nodes.Clear nothing is selected, so the root is selected when no query
        /// matched. Exceptions are added to errors instead of being thrown, and the finally block
        /// sets the default cursor rather than restoring oldCursor.
        /// </summary>
        public void RescanTree(object aSelObj) {
            try {
                errors.Clear();
                Cursor oldCursor = Cursor;
                Cursor = Cursors.WaitCursor;
                BeginUpdate();
                Nodes.Clear();
                reportRoot = Nodes.Add(alfaReport.Name);
                reportRoot.Tag = report;
                reportRoot.ImageKey = "Report";
                reportRoot.SelectedImageKey = "Report";
                BuildReportNode(reportRoot, report, aSelObj);
                 EndUpdate();
                Cursor = oldCursor;
                reportRoot.Expand();
                if(SelectedNode == null) SelectedNode = reportRoot;
                SelectedNode.EnsureVisible();
            }
            catch(Exception ecp) {
                errors.Add(ecp.Message);
            }
            finally {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Sets Tag, text and image keys for the two known object types. Any other type leaves the
        /// node unchanged.
        /// </summary>
        void SetNodeProperties(TreeNode aNode, object aSemObj) {
            if(aSemObj is MapChartReportDef) {
                MapChartReportDef obj = (MapChartReportDef)aSemObj;
                aNode.Tag = obj;
                aNode.Text = obj.Name;
                aNode.ImageKey = "Report";
                aNode.SelectedImageKey = "Report";
            }
            else if(aSemObj is ReportQueryDef) {
                ReportQueryDef obj = (ReportQueryDef)aSemObj;
                aNode.Tag = obj;
                aNode.Text = GetQueryNodeText(obj);
                aNode.ImageKey = "Sql";
                aNode.SelectedImageKey = "Sql";
            }
         }

        /// <summary>
        /// A query named "MQ" gets the marker label and "CQ" gets the connection label. Any other
        /// name, including the main query's, falls back to "Map Element Query".
        /// </summary>
        string GetQueryNodeText(ReportQueryDef anObj) {
            string name = SolTr.Translate("Map Element Query");
            switch(anObj.Name) {
                case "MQ":
                    name = SolTr.Translate("Marker Query");
                    break;
                case "CQ":
                    name = SolTr.Translate("Marker Connection Query");
                    break;
            }
            return name;
        }

        /// <summary>
        /// Adds the three query nodes in a fixed order: Query, MarkerQuery, ConQuery. aSelObj is
        /// compared only with those queries, never with the report itself.
        /// </summary>
        void BuildReportNode(TreeNode aNode, MapChartReportDef anObj, object aSelObj) {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
            CreateQueryNode(aNode, anObj.Query, aSelObj);
            CreateQueryNode(aNode, anObj.MarkerQuery, aSelObj);
            CreateQueryNode(aNode, anObj.ConQuery, aSelObj);
        }

        /// <summary>
        /// The node is first labelled with the raw query name. BuildQueryNode then replaces that
        /// text through SetNodeProperties.
        /// </summary>
        void CreateQueryNode(TreeNode aParentNode, ReportQueryDef anObj, object aSelObj) {
            TreeNode node = aParentNode.Nodes.Add(anObj.Name);
            if(anObj == aSelObj) SelectedNode = node;
            BuildQueryNode(node, anObj, aSelObj);
        }

        /// <summary>
        /// Query nodes never have children, so only the node's own properties are refreshed.
        /// </summary>
        void BuildQueryNode(TreeNode aNode, AlfaSearchEntry anObj, object aSelObj) {
            aNode.Nodes.Clear();
            SetNodeProperties(aNode, anObj);
        }

        /// <summary>
        /// Walks upward starting at aNode itself and returns the first node whose Tag is aType or a
        /// subclass of it. It returns null when it passes the root without a match. From a query
        /// node it returns the root report node.
        /// </summary>
        TreeNode GetCurrentTypeNode(TreeNode aNode, System.Type aType) {
            while(true) {
                if(aNode.Tag != null) {
                    Type type = aNode.Tag.GetType();
                    if(type.Equals(aType) || type.IsSubclassOf(aType)) return aNode;
                }
                if(aNode.Parent == null) return null;
                aNode = aNode.Parent;
            }
        }

        MapChartReportDef GetCurrentReport(TreeNode aNode) {
            TreeNode node = GetCurrentTypeNode(aNode, typeof(MapChartReportDef));
            return node != null ? (MapChartReportDef)node.Tag : null;
        }

        /// <summary>
        /// The caption is cleared first, so a null node leaves it blank. The report descriptor
        /// receives the maps list and listens for both member and method changes. The query
        /// descriptor listens only for member changes and sets NameVisible to false.
        /// </summary>
        void SetPropertyGridObject(TreeNode aNode) {
            captionLabel.Text = "";
            if(propGrid == null) return;
            if(aNode == null) return;
            propGrid.SelectedObject = null;
            captionLabel.Text = aNode.Text;
            AlfaObjDescriptor descr = null;
            if(aNode.Tag is MapChartReportDef) {
                MapChartReportDef repDef = (MapChartReportDef)aNode.Tag;
                descr = new MapChartReportDescriptor(propGrid, repDef, maps);
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
                descr.OnMethodChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            } else if(aNode.Tag is ReportQueryDef) {
                ReportQueryDef query = (ReportQueryDef)aNode.Tag;
                descr = new ReportQueryBaseDescriptor(propGrid, query);
                ((ReportQueryBaseDescriptor)descr).NameVisible = false;
                propGrid.SelectedObject = descr;
                descr.OnMemberChangeEvent += new AlfaObjDescrEventHandler(OnNodeChanged);
            }
        }

        /// <summary>
        /// Objects implementing IIxviDexInfo get ChangeTechInfo on every edit. Node text and the
        /// entities button are refreshed only when the property is Name, ClassName or MapName. The
        /// grid is refreshed in every case.
        /// </summary>
        public void OnNodeChanged(Object sender, AlfaDEventArgs e) {
            TreeNode node = SelectedNode;
            if(node == null) return;
            object obj = SelectedNode.Tag;
            if(obj is QuanoLix.IIxviDexInfo) ((QuanoLix.IIxviDexInfo)obj).TechInfo.ChangeTechInfo();
            MapChartReportDef repDef = GetCurrentReport(node);
            if(e.Property.Name == "Name" || e.Property.Name == "ClassName" || e.Property.Name == "MapName") {
                BeginUpdate();
                EnableEntitiesButton();
                SetNodeProperties(SelectedNode, node.Tag);
                EndUpdate();
            }
            propGrid.Refresh();
        }

        /// <summary>
        /// A right click first selects the node under the cursor, so copy and paste act on it. A
        /// new menu is built on each click, and each entry's enabler decides whether it is
        /// available.
        /// </summary>
        void OnMouseDown(object sender, MouseEventArgs e) {
            if(e.Button != MouseButtons.Right) return;
            TreeNode node = GetNodeAt(new Point(e.X, e.Y));
            if(node == null) {
                return;
            }
            this.SelectedNode = node;
            currentContextMenu = new AlfaContextMenu();
            AlfaUniEntry entry = null;
            entry = AlfaMenuManager.CreateCopyEntry();
            entry.Handler += new ActionHandler(this.CmCopy);
            entry.Enabler += new ItemEnabler(this.CeCopy);
            currentContextMenu.AddEntry(entry);
            entry = AlfaMenuManager.CreatePasteEntry();
            entry.Handler += new ActionHandler(this.CmPaste);
            entry.Enabler += new ItemEnabler(this.CePaste);
            currentContextMenu.AddEntry(entry);
            currentContextMenu.Show(this, new Point(e.X, e.Y));
        }        

        protected void OnDoubleClick(object sender, System.EventArgs e) {
        }

        void OnItemDrag(object sender, ItemDragEventArgs e) {
        }

        protected void OnDragEnter(Object sender, DragEventArgs e) {
            e.Effect = DragDropEffects.Move;
        }

        protected void OnDragLeave(Object sender, EventArgs e) {
        }

        void OnDragOver(Object sender, DragEventArgs e) {
        }

        void OnDragDrop(Object sender, DragEventArgs e) {
       }

        /// <summary>
        /// Wraps the node's XML in a DefFragment element. A non-serializable Tag yields an empty
        /// fragment. If writing fails, data stays an empty string and that string is still placed
        /// on the clipboard. Passing true to SetDataObject keeps the data after the application
        /// exits.
        /// </summary>
        void CmCopy(AlfaUniEntry anEntry) {
            string data = "";
            AlfaXmlWriter writer = null;
            try{
                 TreeNode node = this.SelectedNode;
                if(node == null) return;
                StringWriter sWriter = new StringWriter();
                writer = new AlfaXmlWriter(sWriter);
                writer.WriteStartDocument();
                writer.WriteStartElement("DefFragment");
                if(node.Tag is IAlfaXmlSerializable) ((IAlfaXmlSerializable)node.Tag).WriteXml(writer);
                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();
                data = sWriter.ToString();
            }
            catch(Exception ecp) {
                AlfaGui.ShowWarning(ecp.Message);
            }
            finally {
                if(writer != null) writer.Close();
            }
            try {
                Clipboard.SetDataObject(data, true);
            }
            catch(Exception e) {
                AlfaGui.ShowWarning(e.Message);
            }
        }

        /// <summary>
        /// Copy is available only for nodes whose Tag implements IAlfaXmlSerializable.
        /// </summary>
        void CeCopy(AlfaUniEntry entry) {
            bool enable = false;
            TreeNode node = this.SelectedNode;
            if(node != null && node.Tag != null && node.Tag is IAlfaXmlSerializable) enable = true;
            entry.Enabled = enable;
        }

        /// <summary>
        /// Checks only that text is present, not that it parses. Any clipboard exception is
        /// swallowed and leaves the entry disabled.
        /// </summary>
        void CePaste(AlfaUniEntry entry) {
            bool enable = false;
            if(this.SelectedNode != null) {
                try {
                    IDataObject data = Clipboard.GetDataObject();
                    if(data.GetDataPresent(DataFormats.Text)) enable = true;
                }
                catch {
                }  
            }
            entry.Enabled = enable;
        }

        /// <summary>
        /// Prefers Unicode text over plain text and returns silently when neither is present.
        /// XmlResolver is set to null so external references in the pasted text are not resolved.
        /// Parse and read errors surface as warnings.
        /// </summary>
        void CmPaste(AlfaUniEntry anEntry) {
            XmlTextReader reader = null;
            try {
                TreeNode node = this.SelectedNode;
                if(node == null) return;
                IDataObject data = Clipboard.GetDataObject();
                if(data.GetDataPresent(DataFormats.UnicodeText)) {
                    reader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.UnicodeText)));
                } else if(data.GetDataPresent(DataFormats.Text)) {
                    reader = new XmlTextReader(new StringReader((string)data.GetData(DataFormats.Text)));
                } else {
                    return;
                }
                reader.XmlResolver = null;
                if(node.Tag is MapChartReportDef) {
                    PasteInReport(reader, node);
                }
                if(node.Tag is ReportQueryDef) {
                    PasteInReportQuery(reader, node);
                }
            }
            catch(Exception e) {
                AlfaGui.ShowWarning(e.Message);
            }
            finally {
                if(reader != null) reader.Close();
            }         
        }

        /// <summary>
        /// Finds the first MapChartReportDef element at any depth, for example inside the
        /// DefFragment written by CmCopy. The pasted definition keeps the current name and replaces
        /// report, so OnClosing saves it. Declining the prompt returns without a warning, while
        /// finding no element shows one.
        /// </summary>
        void PasteInReport(XmlReader reader, TreeNode aNode) {
            MapChartReportDef repDef = (MapChartReportDef)aNode.Tag;
            while(reader.Read()) {
                if(reader.NodeType == XmlNodeType.Element && reader.Name == "MapChartReportDef") {
                    if(!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report?")) return;
                    MapChartReportDef newDef = new MapChartReportDef();
                    newDef.ReadXml(reader);
                    newDef.Name = repDef.Name;
                    report = newDef;
                    BeginUpdate();
                    BuildReportNode(aNode, newDef, newDef);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
        }

        /// <summary>
        /// Looks for a Query element. The slot to replace is chosen by comparing references with
        /// MarkerQuery and ConQuery, and otherwise falls back to Query. The old name is kept, so
        /// pasting onto the node named "MQ" still shows the marker label.
        /// </summary>
        void PasteInReportQuery(XmlReader reader, TreeNode aNode) {
            MapChartReportDef repDef = GetCurrentReport(aNode);
            ReportQueryDef query = (ReportQueryDef)aNode.Tag;
            while(reader.Read()) {
                if(reader.NodeType == XmlNodeType.Element && reader.Name == "Query") {
                    if(!AlfaGui.ShowWarningYesNo("Would you like to replace the content of the report query?")) return;
                    ReportQueryDef newDef = new ReportQueryDef();
                    newDef.ReadXml(reader);
                    newDef.Name = query.Name;
                    if(query == repDef.MarkerQuery) repDef.MarkerQuery = newDef;
                    else if(query == repDef.ConQuery) repDef.ConQuery = newDef;
                    else repDef.Query = newDef;
                    BeginUpdate();
                    BuildQueryNode(aNode, newDef, newDef);
                    EndUpdate();
                    SetPropertyGridObject(SelectedNode);
                    return;
                }
            }
            AlfaGui.ShowWarning(Tr.Translate("Clipboard does not contain a valid definition."));
        }
    }
}
