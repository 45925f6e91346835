/*
 * Builds a diagram of system building blocks that belong to a Domain, ICTObject or ICTObjectGroup,
 * placed evenly round an ellipse-like circle, and links each pair of blocks that use the same
 * business object, labelled with the business object name and each side's CRUD letters. ReadBBData
 * fills the shared state: items with one entry per building block, usageHash with each block's
 * usage rows, and boHash with the business objects seen, which also feeds the business-object
 * selection control. OnEnterView reads this data once and sets bEnterViewRead, so the first
 * CreateBBDiagram after it reuses that read instead of querying again. GetDiagram runs Init to
 * load the business-object filter, builds the nodes and links, and then optionally applies a
 * layouter and a diagram format. Links whose business object is outside a non-empty filter are
 * either disabled or left out.
 */
using System;
using System.Collections;
using System.Drawing;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
	// ====================================================
	// Diagram of data usage
	[AlfaClass("ViewHandler")]
	public class ICTO_DataUsageDiagram : InformationFlowDiagram
	{
		// -------------------------------------------------------
		// CRUD usage information about a business object
		protected class BOUsage
		{
			public AlfaReference ObjRef = AlfaReference.Empty; // Business object reference
			public string CRUD = ""; // Usage CRUD code
			public AlfaReference Reference = AlfaReference.Empty; // Used element reference
			/// <summary>
			/// Business object name, drawn as the centre label of the link.
			/// </summary>
			public string Name = "";
		}
		// --------------------------------
		bool bEnterViewRead = false; // If true then the ReadBBData was called in the OnEnterView
		/// <summary>
		/// Reloaded from the context's BusinessObjects value by Init on every diagram build; when
		/// empty no link is disabled.
		/// </summary>
		AlfaRefArray businessObjects = new AlfaRefArray();// View business objects filter
		ArrayList items = new ArrayList(); // DiagramItemBase items
		/// <summary>
		/// Only the first name seen for a reference is kept; GetBusinessObjectsDataSet turns this
		/// into the selection list, so the list shows only business objects found by the last
		/// ReadBBData.
		/// </summary>
		Hashtable boHash = new Hashtable(); // AlfaReference-string pairs: business objects with usage
		/// <summary>
		/// Keyed by the using building block (BusinessDataUsage.Object), so a node looks up its own
		/// usages by its ObjRef.
		/// </summary>
		Hashtable usageHash = new Hashtable(); // AlfaReference-ArrayList(of BOUsage) pairs: 
		// selected object - used objects with CRUD descriptions
		// --------------------------------
		string userItemSource = "ReportItems:ObjectIconItem"; // The user configurable item source
		// ------------------------------------------------------------
		// Class constructor
		public ICTO_DataUsageDiagram()
		{
		}
		// ------------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try {
				// Layout settings go into the context before the data read; if either call throws,
				// bEnterViewRead stays false and the diagram build reads the data itself.
				ReadObjectLayoutToContext(Cntx, aView.BaseReference, aView.ContextReference);
				ReadBBData(aView.BaseReference);
				bEnterViewRead = true;
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// -----------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetLayoutNames(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				AlfaDataSet ds = DiagramUtility.GetLayoutNames(Cntx);
				string layoutType = Cntx.GetStrValue(aView.ContextReference, "LayoutType");
				// With no stored LayoutType the Condensed layout is preselected.
				if(layoutType != "") ds.Select(layoutType);
				else ds.Select("Condensed");
				aCtrl.DataSet = ds;
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// -----------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetDiagramFormats(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				AlfaDataSet ds = DiagramUtility.GetDiagramFormats(Cntx);
				string diagramFormat = Cntx.GetStrValue(aView.ContextReference, "DiagramFormat");
				// Unlike the layout list, nothing is preselected when no format is stored.
				if(diagramFormat != "") ds.Select(diagramFormat);
				aCtrl.DataSet = ds;
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// -----------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetBusinessObjects(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				// Built from boHash, so it is empty until ReadBBData has run for this view; stored
				// selections are then marked row by row.
				AlfaDataSet ds = GetBusinessObjectsDataSet();
				AlfaRefArray refs = Cntx.GetRefArrayValue(aView.ContextReference, "BusinessObjects");
				if(ds != null && refs.Count > 0) {
					for(int i=0; i<refs.Count; i++) 
						ds.Select(refs[i]);
				}
				aCtrl.DataSet = ds;
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// -----------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnGetControlData")]
		public void OnGetSizeDefs(IAlfaView aView, IAlfaControl aCtrl)
		{
			try {
				AlfaDataSet ds = DiagramInformationFlowDef.GetFromDB(Cntx).CreateSizeDefDataSet(Cntx);
				string itemSize = Cntx.GetStrValue(aView.ContextReference, "ItemSize");
				// The stored size is selected even when it is an empty string.
				ds.Select(itemSize);
				aCtrl.DataSet = ds;
			}
			catch(Exception e) {
				aView.ErrorState.Set(e);
			}
		}
		// -----------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnGetPresentationData")]
		public override void OnGetData(AlfaPresentationDiagram anObject)
		{
			try {
				// Errors from the base diagram build are reported on the presentation object
				// rather than thrown.
				base.OnGetData(anObject);
			}
			catch(Exception e) {
				anObject.ErrorState.Set(e);
			}
		}
		// -------------------------------------------------------
		[AlfaMethod("ViewHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationDiagram anObject, AlfaActionInfo anInfo)
		{
			base.OnExecuteAction(anObject, anInfo);
		}
		// -----------------------------------------------------------
		// No object is a navigator object in this diagram
		protected override bool IsNavigatorObject(AlfaReference aRef)
		{
			string className = Cntx.GetClassName(aRef);
			return false;
		}
		// -----------------------------------------------------------
		protected override void Init(AlfaPresentationDiagram anObject)
		{
			base.Init(anObject);
			AlfaReference objRef = anObject.ContextReference;
			// The filter is read here so CreateBBDiagram can decide which links to disable.
			businessObjects = Cntx.GetRefArrayValue(objRef, "BusinessObjects");
		}
		// -----------------------------------------------------------
		// Create the diagram to be presented by the presentation object
		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject, AlfaReference aBaseRef)
		{
			Init(anObject);
			AlfaDiagram aRetVal = anObject.CreateDiagram();
			aRetVal.Landscape = bLandscape;
			aRetVal.SetFormat(AlfaDiagramFormat.DefaultFormatName);
			// Refreshed before building nodes because GetItemSource returns this value for
			// building-block classes.
			userItemSource = SolutionOptionsManager.GetUserItemSource(Cntx, "ReportItems:ObjectIconItem");
			
			string className = Cntx.GetClassName(aBaseRef);
			// Any other base class gives a diagram with no nodes, only the format and the later
			// size truncation.
			switch(className) {
				case "Domain": CreateBBDiagram(aRetVal); break;
				case "ICTObject": CreateBBDiagram(aRetVal); break;
				case "ICTObjectGroup": CreateBBDiagram(aRetVal); break;
			}
			DiagramUtility.MoveItems(aRetVal); // Must be done before layouting and after creation
			
			// Only a non-default layouter repositions nodes; a stored diagramFormat is applied
			// only if it names a registered format, and the bounds are then recomputed from that
			// format's size.
			if(!DiagramUtility.IsDefaultLayout(anObject.LayouterDefName)) {
				DiagramLayouter layouter = new DiagramLayouter(Cntx);
				Size size = aRetVal.GetLogInitSize();
				RectangleD bounds = new RectangleD(0,0,size.Width, size.Height);
				if(diagramFormat != "" && AlfaDiagram.Formats.FindByName(diagramFormat) != null) {
					aRetVal.SetFormat(diagramFormat);
					size = aRetVal.GetLogInitSize();
					bounds = new RectangleD(0,0,size.Width, size.Height);
				}
				layouter.MakeLayout(aRetVal, anObject.LayouterDefName, bounds, anObject);
				aRetVal.MoveAllTextBoxes();
			}
			
			DiagramUtility.TruncateDiagramSize(aRetVal); 
			return aRetVal;
		}
		// ------------------------------------------------
		// Creates business objects chart
		protected void CreateBBDiagram(AlfaDiagram aDiagram)
		{
			AlfaDRect diagramBounds = new AlfaDRect(new AlfaDPoint(0,0), new AlfaDSize(aDiagram.Width, aDiagram.Height));
			string itemSource = "";

			// The data read in OnEnterView is used for one build only; the flag is reset so later
			// builds query again.
			if(!bEnterViewRead) {
				ReadBBData(aDiagram.BaseReference);
			}
			else bEnterViewRead = false;
			if(items.Count == 0) return;
			// Nodes beyond maxNodeCount are dropped from the end of the list, keeping the query
			// order, and a threshold warning is flagged.
			if(items.Count > maxNodeCount) {
				items.RemoveRange(maxNodeCount, items.Count - maxNodeCount);
				bShowThresholdWarning = true;
			}
			
			double margin = 10;
			double hMargin = 2;
			double vMargin = 2;
			double itemWidth = 50;
			double itemHeight = 20;
			if(itemSizeDef != null) {
				itemWidth = itemSizeDef.Width;
				itemHeight = itemSizeDef.Height;
			}
			// Radius of the ring of nodes; e.g. a 300 x 200 diagram with default 50 x 20 items
			// gives min(200-10-20-4, 300-50-4)/2 = 83, centre (108, 93), so node centres run from
			// x 25 to 191 and y 10 to 176.
			double sAxis = Math.Min(diagramBounds.Height - margin - itemHeight - 2*vMargin, diagramBounds.Width - itemWidth - 2*hMargin) / 2;

			double cx = sAxis + itemWidth/2;
			double cy = sAxis + itemHeight/2;
			ArrayList nodeList = new ArrayList(items.Count);
			int n = items.Count;
			int k = 0;
			for(int i=0; i<items.Count; i++) {
				DiagramItemBase item = (DiagramItemBase)items[i];
				// Equal angle steps, starting at angle 0 to the right of the centre; with 4 nodes
				// the angles are 0, 90, 180 and 270 degrees.
				double fi = k*2*Math.PI/n;
				AlfaDPoint center = new AlfaDPoint((cx + sAxis * Math.Cos(fi)), (cy + sAxis * Math.Sin(fi)));
				k++;
				AlfaDRect rect = new AlfaDRect(center, new AlfaDSize(0, 0));
				rect.Inflate(itemWidth/2, itemHeight/2);
				string className = Cntx.GetClassName(item.Reference.ClassId);
				itemSource = GetItemSource(className);
				AlfaDiagramUserItem node = CreateDiagramNode(aDiagram, item.Reference, itemSource, rect);
				node.Stereotype = item.Stereotype;
				nodeList.Add(node);
				// The item's name, colours and picture are copied onto the created node.
				item.RenderToDiagramItem(node, true, false);
			}
			int lc = 0; // Link count
			// Create links between items
			string boItemSource = GetItemSource("BusinessObject");
			for(int i=0; i<nodeList.Count; i++) {
				if(lc > maxLinkCount) break;
				AlfaDiagramNode from = (AlfaDiagramNode)nodeList[i];
				// Starting j at i and skipping the same node visits each unordered pair once, so
				// links are not doubled in both directions.
				for(int j=i; j<nodeList.Count; j++) {
					if(lc > maxLinkCount) break;
					AlfaDiagramNode to = (AlfaDiagramNode)nodeList[j];
					if(to == from) continue;
					ArrayList fromUsages = (ArrayList)usageHash[from.ObjRef];
					ArrayList toUsages = (ArrayList)usageHash[to.ObjRef];
					// A node with no usage rows gets no links.
					if(fromUsages == null || toUsages == null) continue;
					ArrayList usages = GetUsageIntersection(fromUsages, toUsages);
					if(usages.Count == 0) continue;
					// The intersection holds matched pairs flattened as from, to, from, to, so it
					// is read two entries at a time.
					for(int u=0; u<usages.Count; u+=2) {
						BOUsage fromUsage = (BOUsage)usages[u];
						BOUsage toUsage = (BOUsage)usages[u+1];
						bool bDisabled = false;
						// With a filter set, a business object not chosen by the user gives a
						// disabled link, or no link when HideDisabled is on.
						if(businessObjects.Count > 0 && !businessObjects.Contains(fromUsage.Reference)) 
							bDisabled = true;
						if(bDisabled && ifdContext.HideDisabled) continue;
						// One link is made per matching usage pair, drawn with the Relation item
						// source.
						AlfaDiagramLink diagramLink = aDiagram.CreateConnection(from, to, fromUsage.Reference, boItemSource);
						diagramLink.StartAreaActive = true;
						if(bDisabled) diagramLink.Enabled = false;
						SetLinkAttributes(diagramLink, fromUsage, toUsage);
						lc++;
						// After the count passes maxLinkCount the warning is flagged and all three
						// loops stop.
						if(lc > maxLinkCount) {
							bShowThresholdWarning = true;
							break;
						}
					}
				}
			}
		}
		// ------------------------------------------------
		// Sets appropriate attributes for connection decorations
		private void SetLinkAttributes(AlfaDiagramLink aLink, BOUsage aFromUsage, BOUsage aToUsage)
		{
			AlfaDiagram diagram = aLink.Owner;
			Color color = Color.White;
			// The business object name goes at the link centre; the from node's CRUD goes at the
			// End position and the to node's at the Start position.
			LinkDecoration decoration = new LinkDecoration(AlfaDecorationPosition.Center, aFromUsage.Name, color);
			diagram.SetLinkDecoration(aLink, decoration, "Text Box");

			if(aFromUsage.CRUD != "") {
				decoration = new LinkDecoration(AlfaDecorationPosition.End, aFromUsage.CRUD, color);
				diagram.SetLinkDecoration(aLink, decoration, "Text Box");
				AlfaDiagramTextBox textBox = aLink.GetDecorationTextBox(AlfaDecorationPosition.End);
				// Set only when the text box was created for the decoration.
				if(textBox != null) textBox.TieInfo.Distance = 0.1;
			}
			if(aToUsage.CRUD != "") {
				decoration = new LinkDecoration(AlfaDecorationPosition.Start, aToUsage.CRUD, color);
				diagram.SetLinkDecoration(aLink, decoration, "Text Box");
				AlfaDiagramTextBox textBox = aLink.GetDecorationTextBox(AlfaDecorationPosition.Start);
				if(textBox != null) textBox.TieInfo.Distance = 0.1;
			}
			// Text boxes are repositioned after all decorations are added.
			aLink.MoveTextBoxes();
		}
		// ------------------------------------------------
		// Return intersection of two lists with BOUsages
		protected ArrayList GetUsageIntersection(ArrayList fromUsages, ArrayList toUsages)
		{
			// Pairs each from entry with every to entry that has the same business object
			// reference; e.g. from [A, B] and to [B, C] give [fromB, toB], and a business object
			// listed twice on one side gives two pairs.
			ArrayList retVal = new ArrayList();
			for(int i=0; i<fromUsages.Count; i++) {
				BOUsage fromUsage = (BOUsage)fromUsages[i];
				for(int j=0; j<toUsages.Count; j++) {
					BOUsage toUsage = (BOUsage)toUsages[j];
					if(toUsage.Reference.Equals(fromUsage.Reference)) {
						retVal.Add(fromUsage);
						retVal.Add(toUsage);
					}
				}
			}
			return retVal;
		}
		// ------------------------------------------------
		protected string GetItemSource(string aClassName)
		{
			// ICTObject, Periperal and SystemBuildingBlock all use the user item source; any other
			// class gives an empty string.
			string retVal = "";
			switch(aClassName) {
				case "ICTObject":
					retVal = userItemSource; 
					break;
				case "Periperal":
				case "SystemBuildingBlock":  
					retVal = userItemSource; 
					break;
				case "BusinessObject":  retVal = "ReportItems:Relation"; break;
			}
			return retVal;
		}
		// ---------------------------------------------
		protected AlfaDiagram CreateSBBDiagram(AlfaDiagram aDiagram)
		{
			return null;
		}
		// ---------------------------------------------
		// Set item colors and picture from the class settings
		private void SetItemAttributes(DiagramItemBase anItem)
		{
			// Colours already set on the item win, then the class-and-stereotype settings, and
			// finally Azure and Navy; the picture comes only from class settings.
			string sName = "";
			if(!anItem.Reference.IsEmpty) {
				sName = Cntx.ModelSource.GetClassAndStereotypeName(anItem.Reference, anItem.Stereotype);
			}
			AlfaClassSettings aClassSettings = null;
			if(sName != "") {
				aClassSettings = Cntx.GetClassSettings(sName);
			}
			if(aClassSettings != null) {
				if(anItem.BackColor == Color.Empty) anItem.BackColor = aClassSettings.BackColor;
				if(anItem.ForeColor == Color.Empty) anItem.ForeColor = aClassSettings.ForeColor;
				if(anItem.Picture == "") anItem.Picture = aClassSettings.Picture;
			}
			if(anItem.BackColor == Color.Empty) anItem.BackColor = Color.Azure;
			if(anItem.ForeColor == Color.Empty) anItem.ForeColor = Color.Navy;
		}
		// ---------------------------------------------
		// Read information about business objects usage
		protected void ReadBBData(AlfaReference aBaseRef)
		{
			// All three collections are cleared first, so an unknown class or an early return
			// leaves empty state, not data from a previous base object.
			items.Clear();
			boHash.Clear();
			usageHash.Clear();
			AlfaSql qb = null;
			string className = Cntx.GetClassName(aBaseRef);
			AlfaDataSet ds = null;
			switch(className) {
				case "Domain":
					qb = new AlfaSql("SystemBuildingBlock", "Name", "Name");
					qb.Where = "Domain = "+aBaseRef.ToSqlString();
					ds = Cntx.GetDataSet(qb);
					break;
				case "ICTObject":
					qb = new AlfaSql("SystemBuildingBlock", "Name", "Name");
					qb.Where = "ICTObject = "+aBaseRef.ToSqlString();
					ds = Cntx.GetDataSet(qb);
					break;
				case "ICTObjectGroup":
					AlfaRefArray objRefs = Cntx.GetRefArrayValue(aBaseRef, "ICTObjects");
					if(objRefs.Count > 0) {
						qb = new AlfaSql("SystemBuildingBlock", "Name", "Name");
						// ContainsOR matches blocks belonging to any of the group's ICT objects;
						// an empty group runs no query.
						qb.Where = "ICTObject ContainsOR "+objRefs.ToSqlString();
						ds = Cntx.GetDataSet(qb);
					}
					break;
			}
			if(AlfaDataSet.IsNullOrEmpty(ds)) return;
			for(int i=0; i<ds.Count; i++) {
				DiagramItemBase item = new DiagramItemBase();
				item.Reference = ds[i].Reference;
				item.Stereotype = ds[i].Stereotype;
				// The block name becomes the displayed text of the item.
				item.Image = ds.GetString(i, "Name");
				SetItemAttributes(item);
				items.Add(item);
			}
			AlfaRefArray refs = ds.GetRowsReferences();
			// The column list is BusinessObject.Name followed by the prefixed usage fields, then
			// Object and Data.
			AlfaStrArray columns = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput,Description", ',');
			columns.AddPrefix("BusinessDataUsage.");
			columns.Add("BusinessDataUsage.Object");
			columns.Add("BusinessDataUsage.Data");
			columns.Insert(0, "BusinessObject.Name");

			qb = new AlfaSql("BusinessDataUsage", columns.ToCommaString(), columns.ToCommaString());
			// The inner join keeps only usages whose Data refers to an existing BusinessObject,
			// which also supplies its name.
			qb.Join = "INNERJOIN BusinessObject ON BusinessDataUsage.Data = BusinessObject.REFSTR";
			qb.Where = "BusinessDataUsage.Object ContainsOR "+refs.ToSqlString();
			AlfaDataSet usageDS = Cntx.GetDataSet(qb);
			for(int i=0; i<usageDS.Count; i++) {
				// for each BusinessDataUsage find corresponding BO
				string crud = "";
				// Letters are appended in fixed C, R, U, D, P order; e.g. Read and Update give
				// "RU", and no flags give "", which SetLinkAttributes then leaves unlabelled.
				if(usageDS.GetBool(i, "BusinessDataUsage.Create")) crud = crud + "C";
				if(usageDS.GetBool(i, "BusinessDataUsage.Read")) crud = crud + "R";
				if(usageDS.GetBool(i, "BusinessDataUsage.Update")) crud = crud + "U";
				if(usageDS.GetBool(i, "BusinessDataUsage.Delete")) crud = crud + "D";
				if(usageDS.GetBool(i, "BusinessDataUsage.Processing")) crud = crud + "P";
				AlfaReference objRef = usageDS.GetReference(i, "BusinessDataUsage.Object");
				AlfaReference bobRef = usageDS.GetReference(i, "BusinessDataUsage.Data");
				string boName = usageDS.GetString(i, "BusinessObject.Name");
				BOUsage boUsage = new BOUsage();
				boUsage.ObjRef = objRef;
				boUsage.Reference = bobRef;
				boUsage.CRUD = crud;
				boUsage.Name = boName;
				// Fill boHash
				if(boHash[bobRef] == null) boHash[bobRef] = boName;
				// Fill usageHash
				ArrayList usageList = (ArrayList)usageHash[objRef];
				// The first usage for a block creates its list.
				if(usageList == null) {
					usageList = new ArrayList();
					usageHash[objRef] = usageList;
				}
				usageList.Add(boUsage);
			}
		}
		// --------------------------------
		// Return the bo hash as a sorted dataset ready for viewhandler
		private AlfaDataSet GetBusinessObjectsDataSet()
		{
			// A row is added per hash entry, keyed by the business object reference and then
			// sorted by Name, because the Hashtable's order is unspecified.
			AlfaDataSet retVal = Cntx.CreateDataSet();
			retVal.AddColumn("Name", AlfaValueType.String);
			IDictionaryEnumerator dEnum = boHash.GetEnumerator();
			while(dEnum.MoveNext()) {
				AlfaReference aRef = (AlfaReference)dEnum.Key;
				string name = (string)dEnum.Value;
				AlfaDataSetRow row = retVal.AddEmptyRow(aRef);
				row[0].Set(name);
			}
			retVal.SortColumns.Add("Name");
			retVal.Sort();
			return retVal;
		}		
		// --------------------------------
	} // Class
	// ===========================================================
} // Namespace
