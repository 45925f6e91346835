/*
 * Draws a diagram of which applications read and pass on the business data of a base
 * BusinessObject or BusinessData. GetDiagram stores the base class and calls CreateDiagram, which
 * calls CreateDataUsageDiagram; that first runs GetDiagramObjects to fill the shared data sets
 * (in-scope data, applications, local components, information flows, usage rows). It then places
 * applications on a circle, links them by the flows, and colors links and nodes by comparing
 * carried data against each endpoint's usage rows. ObjectConnectionData holds per-link data, and
 * BusinessDataCRUD with its array holds and merges usage flags.
 */
using System;
using System.Collections;
using System.Drawing;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;
using ObdaLix;
using System.Linq;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	
	public class BO_DataUsageDiagram : InformationFlowDiagram
	{
		/// <summary>
		/// Information flows carrying any in-scope data, cut to maxLinkCount rows; unset until
		/// GetDiagramObjects fills it.
		/// </summary>
		protected AlfaDataSet			dsIFlow;
		/// <summary>
		/// Local components that use in-scope data, with their Owner column; the "LocalComponent."
		/// prefix is stripped from its column names.
		/// </summary>
		protected AlfaDataSet			dsComp;
		/// <summary>
		/// Application rows drawn as nodes, cut to maxNodeCount rows.
		/// </summary>
		protected AlfaDataSet			dsApp;
		/// <summary>
		/// BusinessDataUsage rows for the in-scope data; null when no candidate applications were
		/// found, which stops the drawing.
		/// </summary>
		protected AlfaDataSet			dsDataUsage;
		/// <summary>
		/// Business data in scope: every BusinessData whose Type is a base BusinessObject, or the
		/// base BusinessData itself. Carried and used data are intersected with it.
		/// </summary>
		protected AlfaRefArray			dataRefs = new AlfaRefArray();
		protected string				baseClassName = "";
		/// <summary>
		/// Built from dsDataUsage by its Object column; GetUsedData reads each entry as a list of
		/// row indexes into dsDataUsage.
		/// </summary>
		protected Hashtable				bduHash	= new Hashtable();
		/// <summary>
		/// Default link color, also shown in the legend for links without inconsistency.
		/// </summary>
		protected System.Drawing.Color	defConColor = Color.FromArgb(0,82,164);
	
		#region Construction

		// ---------------------------------------------
		// Construction part ---------------------------
		// ---------------------------------------------

		public BO_DataUsageDiagram ()
		{
		}
		#endregion

		// ---------------------------------------------
		// Override part ---------------------------
		// ---------------------------------------------

		protected override void Init(AlfaPresentationDiagram anObject)
		{
			base.Init(anObject);
		}
		

		// ---------------------------------------------
		// Override part ---------------------------
		// ---------------------------------------------
		
		protected override void CreateLegend(AlfaPresentationDiagram anObject)
		{
			// These three node colors and two link colors are the ones UpdateCRUDNode and
			// CreateDataUsageDiagram assign.
			AlfaPOLegend legend = anObject.CreateLegend();
			AlfaPOLegendGroup group = legend.CreateGroup(SolTr.Translate("Node Colors"));
			group.CreateRectangle(SolTr.Translate("No business data usage of type Read has been defined."),Color.LavenderBlush,Color.Black);
			group.CreateRectangle(SolTr.Translate("Read business data usage with no input"),Color.LemonChiffon,Color.Black);
			group.CreateRectangle(SolTr.Translate("No obvious inconsistency"),Color.PowderBlue,Color.Black);
			group = legend.CreateGroup(SolTr.Translate("Connection Colors"));
			group.CreateRectangleWithCaption(SolTr.Translate("Inconsistency with business data and business data usage"),"",Color.Red,Color.Red,new Size(24,2));
			group.CreateRectangleWithCaption(SolTr.Translate("No obvious inconsistency"),"",defConColor,defConColor,new Size(24,2));
		}
		
		
		protected override AlfaDiagram GetDiagram(AlfaPresentationDiagram anObject,AlfaReference aBaseRef)
		{
			// Stored before drawing because UpdateCRUDNode writes CRUD text only when the base
			// class is BusinessData.
			baseClassName = Cntx.GetClassName(aBaseRef);
			Init(anObject);
			return CreateDiagram(anObject,aBaseRef);
		}
		
		protected override bool IsNavigatorObject(AlfaReference aRef)
		{
			return false;
		}
		
		protected QuanoLix.AlfaDiagram CreateDiagram(AlfaPresentationDiagram anObject,AlfaReference aBaseRef)
		{
			AlfaDiagram diagram = anObject.CreateDiagram();
			diagram.BaseReference = aBaseRef;
			diagram.Landscape = bLandscape;

			diagram.SetFormat(AlfaDiagramFormat.DefaultFormatName);
			
			CreateDataUsageDiagram(diagram);

			MoveItems(diagram);

			// Link count decorations are added only when the flow definition enables them, the
			// default layouter is in use and no link properties are selected.
			if(ifdContext.IFDef.LinkCountDecoration && DiagramUtility.IsDefaultLayout(anObject.LayouterDefName) && !ifdContext.LinkPropertiesSelected)
            {
                CreateLinkCountDecorations(diagram,ifdContext);
            }

			
			if(!DiagramUtility.IsDefaultLayout(anObject.LayouterDefName))
			{
				// perform auto layout
				DiagramLayouter layouter = new DiagramLayouter(Cntx);
				Size size = diagram.GetLogInitSize();
                RectangleD rect = new RectangleD(0,0,size.Width,size.Height);
				// A named diagram format replaces the default only if it is known, and the layout
				// rectangle is then recomputed from that format's initial size.
				if(diagramFormat != "" && AlfaDiagram.Formats.FindByName(diagramFormat) != null)
				{
					diagram.SetFormat(diagramFormat);
					size = diagram.GetLogInitSize();
					rect = new RectangleD(0,0,size.Width,size.Height);
				}

				layouter.MakeLayout(diagram,anObject.LayouterDefName,rect,anObject);
				//Move text objects to nodes/links if done by layouter
				diagram.MoveAllTextBoxes();
			}

			TruncateDiagramSize(diagram);
 
			return diagram;
		}
		
		/// <summary>
		/// True when any of the four data sets is missing, for example after GetDiagramObjects
		/// returned early because a BusinessObject has no BusinessData.
		/// </summary>
		protected virtual bool NotDefined()
		{
			// No input
			if(dsIFlow == null)
				return true;
				
			if(dsComp == null)
				return true;
				
			if(dsApp == null)
				return true;
				
			if(dsDataUsage == null)
				return true;
				
			return false;
		}
		
		private void CreateDataUsageDiagram(AlfaDiagram aDiagram)
		{
			// The shared data sets must be filled before anything below reads them.
			GetDiagramObjects(aDiagram.BaseReference);
			if(NotDefined())
				return;

			AlfaDiagramObject anItem = null;
			int nodeClId = Cntx.GetClassId("Application");
			string nodeSource = "ApplicationItem:Application";
			string conSource = "ConnectionItem:ConnectionDot";
			
			AlfaDRect availArea = new AlfaDRect(new AlfaDPoint(0,0),new AlfaDSize(aDiagram.Width,aDiagram.Height));
			AlfaRefArray appRefs = dsApp.GetRowsReferences();
			ifdContext.LoadObjects(appRefs);
            ifdContext.LoadObjects(dsIFlow.GetRowsReferences());
			
			double topMargin			= 10;
			double layoutMargin			= 2;
			double horizontalMargin		= 2;
			double width				= 50;
			double height				= 20;
			if(itemSizeDef != null)
			{
				width = itemSizeDef.Width;
				height= itemSizeDef.Height;
			}

	
			// Radius of the node circle, half the smaller free extent. Example: a 400 by 400 area
			// with 50 by 20 items gives min(400-10-20-4, 400-50-4)/2 = min(366, 346)/2 = 173.
			double offset = Math.Min(availArea.Height - topMargin - height - 2*layoutMargin,availArea.Width - width - 2*horizontalMargin)/2;

			// The circle's center lies one radius plus half an item in from the top-left corner;
			// with the numbers above it is (198, 183).
			double x  = offset + width/2;
			double y  = offset + height/2;

			ArrayList objItems = new ArrayList(appRefs.Count);
			int sz = appRefs.Count;
			int num = 0;

			AlfaDRect boundRect = new AlfaDRect(new AlfaDPoint(x,y),new AlfaDSize());
			boundRect.Inflate(width/2,height/2);

			for(int i = 0;i < dsApp.Count; i++)
			{
				AlfaReference aRef = dsApp[i].Reference;
				string className = Cntx.GetClassName(aRef);
				// Each node's item source follows the row's class; classes outside GetItemSource's
				// list get an empty source.
				nodeSource = GetItemSource(className);

				// Nodes are spread evenly by angle; with four applications they sit at 0, 90, 180
				// and 270 degrees, the first at (371, 183). With no applications the loop never
				// runs, so the zero count is never divided by.
				double angle = (double) (num * 2 * Math.PI / sz);
				AlfaDPoint aPoint = new AlfaDPoint(x + offset*Math.Cos(angle),y + offset*Math.Sin(angle));
				num++;
				boundRect = new AlfaDRect(aPoint,new AlfaDSize());
				boundRect.Inflate(width/2,height/2);
				anItem = CreateDiagramNode(aDiagram,aRef,nodeSource,boundRect);

				objItems.Add(anItem);
				ifdContext.CheckNode((AlfaDiagramNode)anItem);
			}

			for(int i = 0;i < dsIFlow.Count; i++)
			{
				AlfaReference aRef = dsIFlow[i].Reference;
				ObjectConnectionData conData = GetConnectionData(i);
				AlfaDiagramNode fromNode = FindItem(objItems,conData.fromRef);
				AlfaDiagramNode toNode = FindItem(objItems,conData.toRef);
				// A flow is drawn only if both its endpoint references match a placed node, so
				// flows to applications cut off by maxNodeCount are dropped.
				if(fromNode != null && toNode != null)
				{
					AlfaDiagramLink aLink = aDiagram.CreateConnection(fromNode,toNode,conData.conRef,conSource);
                    ifdContext.CheckLinkAndDecoration(aDiagram,aLink,false);
					// The tag lets UpdateCRUDNode reach the link's data through each node's
					// inputs.
					aLink.Tag = conData;
					// Must run before the consistency check, which reads the direct data it fills;
					// the link turns red when some carried data is used by neither direct
					// endpoint.
					UpdateFromToData(conData);
					aLink.PenAttr.Color = defConColor;
					if(!conData.CheckCarryDataConsistency())
						aLink.PenAttr.Color = Color.Red;
				}
			}

			// Node colors are set only after every link exists, since they depend on each node's
			// incoming links.
			for(int i = 0; i < objItems.Count; i++)
			{
				AlfaDiagramUserItem item = (AlfaDiagramUserItem)objItems[i];
				UpdateCRUDNode(item);
			}
			aDiagram.DiagramManager.FillDiagramShapeProperties(aDiagram,true);
		}
		
		protected virtual ObjectConnectionData GetConnectionData(int dsIndex)
		{
			int compClassId = Cntx.GetClassId("LocalComponent");

			AlfaReference conRef = dsIFlow[dsIndex].Reference;
			AlfaReference fromOwnerRef = dsIFlow.GetReference(dsIndex,"FromOwner");
			AlfaReference toOwnerRef = dsIFlow.GetReference(dsIndex,"ToOwner");
			AlfaReference fromObjRef = dsIFlow.GetReference(dsIndex,"From");
			AlfaReference toObjRef = dsIFlow.GetReference(dsIndex,"To");
			// Only the in-scope part of the flow's data is kept.
			AlfaRefArray dataRefs = dsIFlow.GetRefArray(dsIndex,"Data");
			dataRefs = dataRefs.Intersection(this.dataRefs);

				// Components High Level connections
			ObjectConnectionData conData = new ObjectConnectionData(conRef,fromOwnerRef, toOwnerRef);
			conData.dataRefs = dataRefs;
			// When an end of the flow is a local component, that component rather than its owning
			// application becomes the direct endpoint for usage checks.
			if(fromObjRef.ClassId == compClassId)
				conData.fromCompRef = fromObjRef;
			if(toObjRef.ClassId == compClassId)
				conData.toCompRef = toObjRef;
				
			return conData;
		}
			
		protected virtual void UpdateFromToData(ObjectConnectionData conData)
		{
			// Each side's direct data is the in-scope data its component, or its application when
			// no component is set, uses per dsDataUsage; an endpoint missing from its data set
			// yields an empty array.
			int index = -1;
			AlfaRefArray dataRefs = new AlfaRefArray();
			if(!conData.fromCompRef.IsEmpty)
			{
				index = dsComp.Rows.IndexOf(conData.fromCompRef);
				if(index != -1)
					dataRefs = GetUsedData(dsComp[index].Reference);
			}
			else
			{
				index = dsApp.Rows.IndexOf(conData.fromRef);
				if(index != -1)
					dataRefs = GetUsedData(dsApp[index].Reference);
			}
			conData.fromDirectDataRefs = dataRefs.Intersection(this.dataRefs);

			dataRefs = new AlfaRefArray();
			if(!conData.toCompRef.IsEmpty)
			{
				index = dsComp.Rows.IndexOf(conData.toCompRef);
				if(index != -1)
					dataRefs = GetUsedData(dsComp[index].Reference);
			}
			else
			{
				index = dsApp.Rows.IndexOf(conData.toRef);
				if(index != -1)
					dataRefs = GetUsedData(dsApp[index].Reference);
			}
			conData.toDirectDataRefs = dataRefs.Intersection(this.dataRefs);
		}
		
		protected AlfaRefArray GetUsedData(AlfaReference anObjRef)
		{
			AlfaRefArray refs = new AlfaRefArray();
			AlfaIntArray arr = (AlfaIntArray)bduHash[anObjRef];
			// Objects with no usage rows yield an empty array.
			if(arr == null)
				return refs;

			for(int i = 0;i < arr.Count;i++)
				refs.Adjoin(dsDataUsage.GetReference(arr[i],"Data"));
			return refs;
		}
		
		protected virtual void UpdateCRUDNode(AlfaDiagramUserItem anItem)
		{
			// Only application nodes are checked.
			if(dsApp.Rows.IndexOf(anItem.ObjRef) == -1)
				return;
					
			AlfaRefArray localCompRefs = GetLocalComponents(anItem.ObjRef);
			// The application's own usage counts together with that of its local components in
			// dsComp.
			localCompRefs.Add(anItem.ObjRef);
			
			BusinessDataCRUDArray objCRUD = GetCRUD(localCompRefs);
			
			bool bDataProvided = true;
			// A node is not provided when an incoming link carries data its direct target uses but
			// has no Read usage for. Example: a flow to component K carries D, and K's usage row
			// for D sets only Update, so the node turns LavenderBlush.
			for(int i = 0;i < anItem.Inputs.Count ; i++)
			{			
				ObjectConnectionData objCon = (ObjectConnectionData) ((AlfaDiagramObject)anItem.Inputs[i]).Tag;
				if(objCon != null)
				{
					for(int j = 0; j < objCon.dataRefs.Count ; j++)
					{
						AlfaReference dataRef = objCon.dataRefs[j];
						if(objCon.toDirectDataRefs != null && objCon.toDirectDataRefs.Contains(dataRef))
						{
							if(!objCRUD.Cast<BusinessDataCRUD>().Any(c => objCon.ToDirect.Equals(c.Object) && c.Data.Equals(dataRef) && c.Read))
							{
								bDataProvided = false;
								break;
							}
						}
					}
					if(!bDataProvided)
						break;
				}
			}
				
			bool bDataRequired = true;
			// Each Read usage must be matched by an incoming link whose direct target is the
			// usage's object and which carries its data. Example: the application reads D but no
			// incoming link carries D, so the node turns LemonChiffon.
			for(int i = 0;i < objCRUD.Count ; i++)
			{
				BusinessDataCRUD crud = objCRUD[i];
				if(crud.Read)
				{
					bool bFound = false;
					for(int j = 0; j < anItem.Inputs.Count ; j++)
					{
						ObjectConnectionData objCon = (ObjectConnectionData) ((AlfaDiagramObject)anItem.Inputs[j]).Tag;
						if(objCon != null && objCon.ToDirect.Equals(crud.Object))
							if(objCon.dataRefs.Contains(crud.Data))
							{
								bFound = true;
								break;
							}
							else if(bFound)
								break;
					}
					if(!bFound)
					{
						bDataRequired = false;
						break;
					}
				}
			}
			// Colors are applied in this order so that LemonChiffon wins over LavenderBlush when
			// both checks fail.
			anItem.EnforceBackColor(Color.PowderBlue);
			if(!bDataProvided)
				anItem.EnforceBackColor(Color.LavenderBlush);
			if(!bDataRequired)
				anItem.EnforceBackColor(Color.LemonChiffon);
				
			// For a BusinessData base the node shows the union of all its usage flags, e.g. Read
			// on the application and Update on a component give "_RU__"; with no rows it is
			// "_____".
			if(this.baseClassName == "BusinessData")
			{
				BusinessDataCRUD crud = null;
				if(objCRUD.Count > 0)
					crud = objCRUD.GetCRUDUnion();
				else
					crud = new BusinessDataCRUD();
				string scrud = crud.ToString();
				anItem.SetText("CRUD",scrud);
			}
		}

		private AlfaRefArray GetLocalComponents(AlfaReference objRef)
		{
			AlfaRefArray refs = new AlfaRefArray();
			// Only components in dsComp, those using in-scope data, are found.
			for(int i = 0;i < dsComp.Count;i++)
			{
				if(dsComp.GetReference(i,"Owner").Equals(objRef))
					refs.Adjoin(dsComp[i].Reference);
			}
			return refs;
		}
		
		private BusinessDataCRUDArray GetCRUD(AlfaRefArray objRefs)
		{
			BusinessDataCRUDArray crud = new BusinessDataCRUDArray();
			// One entry per matching usage row, flags copied from the row; rows for the same
			// object and data are not merged.
			for(int i = 0;i < dsDataUsage.Count;i++)
			{
				AlfaReference objRef = dsDataUsage.GetReference(i,"Object");
				AlfaReference dataRef = dsDataUsage.GetReference(i,"Data");
				if(objRefs.Contains(objRef))
				{
					BusinessDataCRUD aCrud = new BusinessDataCRUD(objRef,dataRef);
					if(!aCrud.Create)
						aCrud.Create = dsDataUsage.GetBool(i,"Create");
					if(!aCrud.Read)
						aCrud.Read = dsDataUsage.GetBool(i,"Read");
					if(!aCrud.Update)
						aCrud.Update = dsDataUsage.GetBool(i,"Update");
					if(!aCrud.Delete)
						aCrud.Delete = dsDataUsage.GetBool(i,"Delete");
					if(!aCrud.Processing)
						aCrud.Processing = dsDataUsage.GetBool(i,"Processing");
					crud.Add(aCrud);
				}
			}
			return crud;
		}

		/// <summary>
		/// Reads all five flags from one row of any data set that has those columns.
		/// </summary>
		protected BusinessDataCRUD GetCRUD(AlfaDataSet ds,int iRow,AlfaReference anObjRef,AlfaReference aDataRef)
		{
			BusinessDataCRUD crud = new BusinessDataCRUD(anObjRef,aDataRef);
			crud.Create = ds.GetBool(iRow,"Create");
			crud.Read = ds.GetBool(iRow,"Read");
			crud.Update = ds.GetBool(iRow,"Update");
			crud.Delete = ds.GetBool(iRow,"Delete");
			crud.Processing = ds.GetBool(iRow,"Processing");
			return crud;
		}
		
		/// <summary>
		/// Object and data come from the row's own Object and Data columns.
		/// </summary>
		protected BusinessDataCRUD GetCRUD(AlfaDataSet ds,int iRow)
		{
			AlfaReference anObjRef = ds.GetReference(iRow,"Object");
			AlfaReference aDataRef = ds.GetReference(iRow,"Data");
			return GetCRUD(ds,iRow,anObjRef,aDataRef);
		}
		
		protected string GetItemSource(string aClassName)
		{
			string source = "";
			// Unknown class names give an empty source.
			switch (aClassName)
			{
				case "ApplicationGroup":
					source = "ApplicationItem:ApplicationGroup";
					break;
				case "Application":
					source = "ApplicationItem:ApplicationCRUD";
					break;
				case "Component":
					source = "ApplicationItem:StandardComponent";
					break;
				case "LocalComponent":
					source = "ApplicationItem:Component";
					break;
				case "Peripheral":
					source = "ApplicationItem:Peripheral";
					break;
			}
			return source;
		}
		
		protected virtual void GetDiagramObjects(AlfaReference aBaseRef)
		{
			// Get Application/ApplicationGroup/LocalComponent/Peripheral
			string className = Cntx.GetClassName(aBaseRef);
			AlfaSql sql;
			
			// For other base class names dataRefs keeps its current value.
			switch (className)
			{
				case "BusinessObject":
					sql = new AlfaSql("BusinessData","");
					sql.Where = "Type = '" + aBaseRef + "'";
					AlfaDataSet ds = Cntx.GetDataSet(sql);
					// No BusinessData of this type leaves the data sets unset, so NotDefined ends
					// the drawing.
					if(ds.Count == 0)
						return;
					dataRefs = ds.GetRowsReferences();
					break;
				case "BusinessData":
					dataRefs = new AlfaRefArray(aBaseRef);
					break;
			}

			// Candidate applications: those with a direct usage row for the data, owners of local
			// components with such rows, and every endpoint or owner of a flow carrying the data.
			sql = new AlfaSql("Application","");
			sql.Join = "INNERJOIN BusinessDataUsage AS BDU ON BDU.Object = Application.REFSTR";
			sql.Where = "BDU.Data IN " + dataRefs.ToString_AQL();
			AlfaRefArray appRefs = Cntx.GetDataSet(sql).GetRowsReferences();

			sql = new AlfaSql("LocalComponent","LocalComponent.Owner");
			sql.Join = "INNERJOIN Application AS APP ON LocalComponent.Owner = APP.REFSTR\r\nINNERJOIN BusinessDataUsage AS BDU ON BDU.Object = LocalComponent.REFSTR";
			sql.Where = "BDU.Data IN " + dataRefs.ToString_AQL();
			dsComp = Cntx.GetDataSet(sql);
			dsComp.Columns.RemovePrefix("LocalComponent.");
			appRefs.Adjoin(dsComp.GetColumnRefArray("Owner"));
			
			sql = new AlfaSql("InformationFlow","Data,From,To,FromOwner,ToOwner");
			sql.Where = "Data ContainsOR " + dataRefs.ToSqlString();
			dsIFlow = Cntx.GetDataSet(sql);
			// Flows beyond maxLinkCount are dropped and a threshold warning is flagged; the same
			// happens to applications beyond maxNodeCount.
			if(dsIFlow.Count > maxLinkCount)
			{
				dsIFlow.Rows.RemoveRange(maxLinkCount,dsIFlow.Count - maxLinkCount);
				bShowThresholdWarning = true;
			}
			appRefs.Adjoin(dsIFlow.GetColumnRefArray("From"));
			appRefs.Adjoin(dsIFlow.GetColumnRefArray("To"));
			appRefs.Adjoin(dsIFlow.GetColumnRefArray("FromOwner"));
			appRefs.Adjoin(dsIFlow.GetColumnRefArray("ToOwner"));
			// only applications should be included
			appRefs.RemoveIfClass(Cntx.GetClassId("Application"),false);
			appRefs.RemoveDuplications();
			dsApp = Cntx.GetDataSet(appRefs,"Name,Version","");
			if(dsApp.Count > maxNodeCount)
			{
				dsApp.Rows.RemoveRange(maxNodeCount,dsApp.Count - maxNodeCount);
				bShowThresholdWarning = true;
			}
			
			// With no candidate applications dsDataUsage is unset, and NotDefined then ends the
			// drawing.
			if(appRefs.Count > 0)
			{
				sql = new AlfaSql("BusinessDataUsage","Object,Data,Create,Read,Update,Delete,Processing");
				sql.Where = "Data IN " + dataRefs.ToString_AQL();
				dsDataUsage = Cntx.GetDataSet(sql);
				bduHash = dsDataUsage.CreateHashTableForColumn("Object");
			}
			else
				dsDataUsage = null;
		}
		
		/// <summary>
		/// Linear search by object reference; null makes the caller skip the link.
		/// </summary>
		protected AlfaDiagramNode FindItem(ArrayList objItems,AlfaReference aRef)
		{
			for(int i = 0;i < objItems.Count;i++)
			{
				AlfaDiagramNode obj = (AlfaDiagramNode)objItems[i];
				if(obj.ObjRef.Equals(aRef))
				   return obj;
			}
			return null;
		}

	}

	/// <summary>
	/// Link tag pairing a flow's endpoints with the in-scope data it carries and the data its
	/// direct endpoints use.
	/// </summary>
	public class ObjectConnectionData : ObjectConnection
	{
		/// <summary>
		/// Filled by UpdateFromToData; null until then.
		/// </summary>
		public AlfaRefArray			fromDirectDataRefs;
		public AlfaRefArray			toDirectDataRefs;
		public AlfaRefArray			dataRefs = new AlfaRefArray();


		public ObjectConnectionData(AlfaReference aConRef, AlfaReference aFromRef, AlfaReference aToRef) : base(aConRef, aFromRef, aToRef)
		{
		}
		
		/// <summary>
		/// The receiving local component when set, otherwise the receiving owner.
		/// </summary>
		public AlfaReference ToDirect
		{
			get
			{
				if(!toCompRef.IsEmpty)
					return toCompRef;
				else
					return toRef;
			}
		}
		
		public AlfaReference FromDirect
		{
			get
			{
				if(!fromCompRef.IsEmpty)
					return fromCompRef;
				else
					return fromRef;
			}
		}
		
		/// <summary>
		/// True when every carried data item is used by at least one direct endpoint, and also when
		/// nothing is carried. Example: a flow carrying D1 and D2 whose sender uses D1 and whose
		/// receiver uses neither returns false.
		/// </summary>
		public bool CheckCarryDataConsistency()
		{
			bool bOk = true;
			for(int i = 0; i < dataRefs.Count ; i++)
			{
				AlfaReference dataRef = dataRefs[i];
				// A null direct set counts as no usage.
				if(fromDirectDataRefs != null && fromDirectDataRefs.Contains(dataRef))
					continue;
				if(toDirectDataRefs != null && toDirectDataRefs.Contains(dataRef))
					continue;
				
				bOk = false;
				break;
			}
			return bOk;
		}

	}

	/// <summary>
	/// One object's usage flags for one business data item.
	/// </summary>
	public class BusinessDataCRUD
	{
		public AlfaReference		Object;
		public AlfaReference		Data;
		public bool					Create;
		public bool					Read;
		public bool					Update;
		public bool					Delete;
		public bool					Processing;
		
		public BusinessDataCRUD()
		{
		}
		
		public BusinessDataCRUD(AlfaReference aData)
		{
			Data = aData;
		}
		
		public BusinessDataCRUD(AlfaReference anObject,AlfaReference aData)
		{
			Object = anObject;
			Data = aData;
		}
		
		public BusinessDataCRUD(BusinessDataCRUD aCRUD)
		{
			Object = aCRUD.Object;
			Data = aCRUD.Data;
			Create = aCRUD.Create;
			Read = aCRUD.Read;
			Update = aCRUD.Update;
			Delete = aCRUD.Delete;
			Processing = aCRUD.Processing;
		}
		
		/// <summary>
		/// Fixed five-character mask in C, R, U, D, P order with underscores for unset flags, e.g.
		/// Read and Delete give "_R_D_".
		/// </summary>
		public override string ToString()
		{
			string str = "";
			if (Create)
				str += "C";
			else
				str += "_";
			if (Read)
				str += "R";
			else
				str += "_";
			if (Update)
				str += "U";
			else
				str += "_";
			if (Delete)
				str += "D";
			else
				str += "_";
			if (Processing)
				str += "P";
			else
				str += "_";
			return str;
		}
	}

	/// <summary>
	/// ArrayList of BusinessDataCRUD entries with a typed indexer; an entry of another type throws
	/// on the cast when read through it.
	/// </summary>
	public class BusinessDataCRUDArray : ArrayList
	{
		string				category = "";
		
		public BusinessDataCRUDArray() : base()
		{}
		
		public BusinessDataCRUDArray(int aSize) : base(aSize)
		{}
		
		public string Category
		{
			get{ return category; }
			set{ category = value;}
		}
		
		public new BusinessDataCRUD this[int index]
		{
			get{return (BusinessDataCRUD)base[index];}
			set{base[index] = value;}
		}

		/// <summary>
		/// An empty reference means every entry is merged.
		/// </summary>
		public BusinessDataCRUD GetCRUDUnion()
		{
			return GetCRUDUnion(AlfaReference.Empty);
		}
		
		/// <summary>
		/// ORs each flag over the entries for the given data, or over all entries when the
		/// reference is empty; with no matching entries every flag is false.
		/// </summary>
		public BusinessDataCRUD GetCRUDUnion(AlfaReference aDataRef)
		{
			BusinessDataCRUD crud = new BusinessDataCRUD();
			
			for(int i = 0;i < this.Count; i++)
			{
				BusinessDataCRUD aCrud = this[i];
				if(aDataRef.IsEmpty || aCrud.Data.Equals(aDataRef))
				{

					if(!crud.Create)
						crud.Create = aCrud.Create;
					if(!crud.Read)
						crud.Read = aCrud.Read;
					if(!crud.Update)
						crud.Update = aCrud.Update;
					if(!crud.Delete)
						crud.Delete = aCrud.Delete;
					if(!crud.Processing)
						crud.Processing = aCrud.Processing;
				}
			}
			return crud;
		}

		/// <summary>
		/// First entry with the given object and data, or null.
		/// </summary>
		public BusinessDataCRUD Find(AlfaReference anObject,AlfaReference aData)
		{
			for(int i = 0;i < this.Count; i++)
			{
				BusinessDataCRUD crud = this[i];
				if(anObject.Equals(crud.Object) && crud.Data.Equals(aData))
					return crud;
			}
			return null;
		}
		
		/// <summary>
		/// Adds only when no entry has the same object and data, so the first flags seen for a pair
		/// are kept.
		/// </summary>
		public void  Adjoin(BusinessDataCRUD aCRUD)
		{
			if(Find(aCRUD.Object,aCRUD.Data) == null)
				Add(aCRUD);
		}

		public AlfaRefArray GetData()
		{
			AlfaRefArray refs = new AlfaRefArray();
			for(int i = 0;i < this.Count; i++)
			{
				BusinessDataCRUD crud = this[i];
				refs.Adjoin(crud.Data);
				
			}
			return refs;
		}

		/// <summary>
		/// Each entry is copied with the copy constructor, so changing the clone's entries leaves
		/// this array's entries unchanged.
		/// </summary>
		public override object Clone()
		{
			BusinessDataCRUDArray aCloneArr = new BusinessDataCRUDArray();
			foreach(BusinessDataCRUD aCRUD in this)
			{
				aCloneArr.Add(new BusinessDataCRUD(aCRUD));
			}
			return aCloneArr;
		}
		
		/// <summary>
		/// Changes every entry in place.
		/// </summary>
		public void SetObject(AlfaReference anObjRef)
		{
			foreach(BusinessDataCRUD aCRUD in this)
			{
				aCRUD.Object = anObjRef;
			}
		}
	}
}
