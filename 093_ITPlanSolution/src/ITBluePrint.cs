/*
 * Loads the business-support rows of one IT strategy or master plan and builds the lookups a map
 * view needs from them. The constructor picks the strategic or tactical business-support table
 * from the owner's class. For each provider class configured on the map, Read builds and runs one
 * SQL query, post-processes the result and appends it to States. It then derives YObjects and
 * Objects from States and builds XTree once; HasParentChildRelationShip depends on that tree. Read
 * must run before the data-set properties or the tree return anything.
 */
using System;
using System.Collections;
using System.Text;
using QuanoLix;
using AlfaCore;
using PrideRen;
namespace ITPlanSolution
{	public class ITBluePrint
	{	IAlfaContext cntx;
		RefTree xTree;
		AlfaDataSet dsStates, dsYObjects, dsObjects;
		ITMap map; AlfaReference ownerRef = AlfaReference.Empty;
		/// <summary>
		/// Stays empty when the owner is neither an ITStrategy nor an ITMasterPlan; Read then only
		/// resets States and leaves everything else untouched.
		/// </summary>
		string elementClass = "";
		public ITBluePrint(ITMap aMap, AlfaReference anOwnerRef)
		{	map = aMap; cntx = aMap.Cntx; ownerRef = anOwnerRef;
			string className = cntx.GetClassName(anOwnerRef);
			if(className.Equals("ITStrategy")) 
				elementClass = "StrategicBusinessSupport";
			if(className.Equals("ITMasterPlan")) 
				elementClass = "TacticalBusinessSupport";}
		public bool IsStrategyBluePrint
		{	get { return cntx.GetClassId("ITStrategy") == ownerRef.ClassId;}}
		public bool IsMasterPlanBluePrint
		{	get { return cntx.GetClassId("ITMasterPlan") == ownerRef.ClassId;}}
		public AlfaDataSet States
		{	get { return dsStates;}}
		public AlfaDataSet YObjects
		{	get { return dsYObjects;}}
		public AlfaDataSet Objects
		{	get { return dsObjects;}}
		public RefTree XTree
		{	get { return xTree;}}
		
		/// <summary>
		/// The date range is applied only in the tactical branch. aUsedAspects is handed to
		/// ITMap.ConsolidateRowAspects for every non-empty provider result.
		/// </summary>
		public void Read(DateTime aStartDate, DateTime anEndDate, Hashtable aUsedAspects)
		{	dsStates = null;
			string objectClass = "BusinessProcess";
			int iClassId = cntx.GetClassId("BusinessProcess");
			// References are stored with a class-id prefix, so the LIKE filters below keep only X
			// objects of this class. For example, a class id of 12 matches '12-…'.
			if (map.XClass.Equals("Domain"))
			{	iClassId = cntx.GetClassId("Domain");
				objectClass = "Domain";}
			
			int appClassId = cntx.GetClassId("OrgaUnit");
			// The Y axis holds organisation units unless the map's Y class is "Product", in which
			// case it holds market products.
			if (map.YClass.Equals("Product"))
				appClassId = cntx.GetClassId("MarketProduct");
			bool bStrategy = elementClass.Equals("StrategicBusinessSupport");
			bool bTactical = elementClass.Equals("TacticalBusinessSupport");
			if (bStrategy)
			{  	AlfaStrArray providers = map.MapDef.SBSProviders;
				for (int i=0; i<providers.Count; i++)
				{	AlfaClass provClass = cntx.FindClassByName(providers[i]);
					StringBuilder sb = new StringBuilder();
					sb.Append("SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject, BS.STATUS Status, BS.OBJECTSTATE BSState, BS.STARTDATE StartDate, BS.ENDDATE EndDate");				
					// The LEFT JOIN yields one row per aspect relation, so a business support
					// without aspects still appears, with a null AspectRef.
					sb.Append(", RELATIONS.TOREF AspectRef");
					sb.Append(string.Format(", {0}, OBJ.VERSION Version, OBJ.SHORTNAME ObjectShortName, OBJ.OBJECTSTATE ObjectState",
						ITMap.GetColumnWithTranslationSQL(cntx, "OBJ.NAME", "ObjectName", providers[i], "Name")));
					// An empty literal stands in for a missing stereotype or icon column, so every
					// provider's result has the same columns and AddDataSet can append it.
					if (provClass.HasStereotypes)
						sb.Append(", OBJ.STEREOTYPE ObjectStereotype");
					else sb.Append(", '' AS ObjectStereotype");
					if (provClass.HasProperty("Icon"))
						sb.Append(", OBJ.ICON ObjectIcon");
					else sb.Append(", '' AS ObjectIcon");
					sb.Append("\r\nFROM STRATEGICBUSINESSSUPPORT BS\r\n");
					sb.Append(string.Format("INNER JOIN {0} OBJ ON BS.OBJECT = OBJ.REFSTR", provClass.DBTableName) + "\r\n");
					sb.Append("LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n");
					// Quotes in the owner reference are doubled so it stays a single SQL string
					// literal.
					sb.Append(string.Format("WHERE BS.OBJECT IS NOT NULL AND BS.XOBJECT IS NOT NULL AND BS.YOBJECT IS NOT NULL AND ITSTRATEGY = '{0}'", Convert.ToString(ownerRef).Replace("'", "''")));
					// NULL states are kept explicitly because a comparison against NULL is never
					// true, and those rows would otherwise be dropped together with retired ones.
					sb.Append(" AND (BS.OBJECTSTATE IS NULL OR BS.OBJECTSTATE <> N'" + Convert.ToString(ObjectStateManager.GetRetiredStateName(cntx)).Replace("'", "''") + "')");
					sb.Append(string.Format(" AND BS.XOBJECT LIKE '{0}-%' AND BS.YOBJECT LIKE '{1}-%'", iClassId, appClassId));
					sb.Append("\r\nORDER BY ObjectName,Version, AspectRef");
					AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sb.ToString());
					// The business-support reference becomes the row's own reference, and the
					// helper column is then removed.
					ds.SetRowReferenceFromColumn("BSREF");
					ds.RemoveColumn("BSREF");
					ds.SetColumnValue("BSSTate","");
					ITMap.CreateTranslatedValue(cntx, ds, "ObjectName");
					// The version is merged into whichever name column the map displays, using "
					// v." as the joining text.
					if (!map.MapDef.ShowShortNames)
						ds.JoinColumns("ObjectName,Version","ObjectName", " v.");
					else 
					{	ds.ReplaceUndefinedValues("ObjectShortName", "ObjectName");
						ds.JoinColumns("ObjectShortName,Version","ObjectShortName", " v.");
					}
					ds.AddColumn("VariantOf", AlfaValueType.Reference, false);
					// Empty results are skipped. If every provider returns nothing, States stays
					// null and neither Objects nor XTree is built.
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{	ITMap.ConsolidateRowAspects(cntx,ds,aUsedAspects);
						ds.TranslateEnumValues("Status,BSState");
						ds.TranslateStereotype(cntx.ModelSource,"Object", "ObjectStereotype");
						if (dsStates == null) dsStates = ds;
						else dsStates.AddDataSet(ds);
					}
				}
				if (dsStates != null)
				{	CreateObjectsDataSet(dsStates);
					ReadXTree(objectClass);
				}
			}
			else if (bTactical)
			{  	AlfaStrArray providers = map.MapDef.TBSProviders;
				for (int i=0; i<providers.Count; i++)
				{	AlfaClass provClass = cntx.FindClassByName(providers[i]);
					StringBuilder sb = new StringBuilder();
					sb.Append("SELECT BS.REFSTR BSREF, BS.OBJECT Object, BS.XOBJECT XObject, BS.YOBJECT YObject, BS.STATUS Status, BS.OBJECTSTATE BSState, BS.STARTDATE StartDate, BS.ENDDATE EndDate");				
					sb.Append(", RELATIONS.TOREF AspectRef");
					sb.Append(string.Format(", {0}, OBJ.VERSION Version, OBJ.SHORTNAME ObjectShortName, OBJ.OBJECTSTATE ObjectState",
						ITMap.GetColumnWithTranslationSQL(cntx, "OBJ.NAME", "ObjectName", providers[i], "Name")));
					if (provClass.HasStereotypes)
						sb.Append(", OBJ.STEREOTYPE ObjectStereotype");
					else sb.Append(", '' AS ObjectStereotype");
					if (provClass.HasProperty("Icon"))
						sb.Append(", OBJ.ICON ObjectIcon");
					else sb.Append(", '' AS ObjectIcon");
					sb.Append("\r\nFROM TACTICALBUSINESSSUPPORT BS\r\n");
					sb.Append(string.Format("INNER JOIN {0} OBJ ON BS.OBJECT = OBJ.REFSTR", provClass.DBTableName) + "\r\n");
					sb.Append("LEFT JOIN RELATIONS ON BS.REFSTR = RELATIONS.FROMREF AND RELATIONS.PROPERTY = N'Aspects'\r\n");
					sb.Append(string.Format("WHERE BS.OBJECT IS NOT NULL AND BS.XOBJECT IS NOT NULL AND BS.YOBJECT IS NOT NULL AND ITMASTERPLAN = '{0}'", Convert.ToString(ownerRef).Replace("'", "''")));
					sb.Append(" AND (BS.OBJECTSTATE IS NULL OR BS.OBJECTSTATE <> N'" + Convert.ToString(ObjectStateManager.GetRetiredStateName(cntx)).Replace("'", "''") + "')");
					sb.Append(string.Format(" AND BS.XOBJECT LIKE '{0}-%' AND BS.YOBJECT LIKE '{1}-%'", iClassId, appClassId));
					
					// DateTime.MinValue leaves that bound open. A row is kept when its period
					// overlaps the range: one running from month 3 to month 9 passes for a range
					// from month 8 to month 12, because it starts before the end and ends after
					// the start.
					if (anEndDate != DateTime.MinValue)
						sb.Append(" AND BS.STARTDATE <= " + AlfaSql.GetDateSql(anEndDate,cntx.ModelSource.DatabaseDriver));
					if (aStartDate != DateTime.MinValue)
						sb.Append(" AND BS.ENDDATE >= " + AlfaSql.GetDateSql(aStartDate,cntx.ModelSource.DatabaseDriver));
					// Ordering by business-support reference keeps all aspect rows of one item
					// together.
					sb.Append("\r\nORDER BY BS.REFSTR, AspectRef");
					AlfaDataSet ds = cntx.ModelSource.GetDataSetSql(sb.ToString());
					ds.SetRowReferenceFromColumn("BSREF");
					ds.RemoveColumn("BSREF");
					ds.SetColumnValue("BSSTate","");
					ITMap.CreateTranslatedValue(cntx, ds, "ObjectName");
					if (!map.MapDef.ShowShortNames)
						ds.JoinColumns("ObjectName,Version","ObjectName", " v.");
					else 
					{	ds.ReplaceUndefinedValues("ObjectShortName", "ObjectName");
						ds.JoinColumns("ObjectShortName,Version","ObjectShortName", " v.");
					}
					ds.AddColumn("VariantOf", AlfaValueType.Reference, false);
					if (!AlfaDataSet.IsNullOrEmpty(ds))
					{	ITMap.ConsolidateRowAspects(cntx,ds,aUsedAspects);
						ds.TranslateEnumValues("Status,BSState");
						ds.TranslateStereotype(cntx.ModelSource,"Object","ObjectStereotype");
						if (dsStates == null) dsStates = ds;
						else dsStates.AddDataSet(ds);
					}
				}
				if (dsStates != null)
				{	CreateObjectsDataSet(dsStates);
					ReadXTree(objectClass);
				}
			}
		}
		/// <summary>
		/// Builds YObjects from the distinct Y references with their Name and Icon; Objects is
		/// built from States itself.
		/// </summary>
		private void CreateObjectsDataSet(AlfaDataSet ds)
		{	if (AlfaDataSet.IsNullOrEmpty(ds)) return;
			AlfaRefArray iRefs = ds.GetColumnRefArray("YObject");
			iRefs.RemoveDuplications();
			if (iRefs.Count == 0) return;
			dsYObjects = CommonUtil.GetDataSetEx(cntx,iRefs, "Name,Icon", "Name");
			dsObjects = ITMap.GetObjectsDataSet(cntx, dsStates);
		}
		/// <summary>
		/// The tree is built only on the first call, with a depth of -1, along "BelongsTo". Later
		/// calls keep that first tree even if the X class changes.
		/// </summary>
		private void ReadXTree(string aClassName)
		{	if (xTree != null) return;
			xTree = new RefTree(cntx.ModelSource, aClassName, "BelongsTo");
			xTree.Execute(-1);}
		/// <summary>
		/// Returns true when aRef2 is reported as a parent or a child of aRef1's node. It returns
		/// false when Read has not built the tree or aRef1 is not in it.
		/// </summary>
		public bool HasParentChildRelationShip(AlfaReference aRef1, AlfaReference aRef2)
		{	if (xTree == null) return false;
			RefTreeNode node1 = xTree.FindNode(aRef1);
			if (node1 == null) return false;
			if (node1.HasAsParent(aRef2) || node1.HasAsChild(aRef2))
				return true;
			return false;}
}	} // namespace ITPlanSolution
