/*
 * Builds a temporary, report-only solution map covering a set of projects. CreateTmpMapFromObjects
 * creates a temporary ITSolutionMap instance tied to the context's master plan and reads settings.
 * For projects, it gathers their as-is and to-be applications and those applications' ICT objects.
 * CreateTmpMapForICTObjectsAndApplications then queries the business supports of those objects,
 * filters them, derives the axis objects, stores them on the map instance and reads the map.
 * GetStatesDataSet uses the stored project list rather than one base project.
 */
using AlfaCore;
using QuanoLix;
using PrideRen;
using ObdaLix;
using System;
namespace ITPlanSolution
{	public class ProjectToBeMapReport : ITSolutionMap
	{	protected AlfaRefArray prjRefs = new AlfaRefArray();

		public ProjectToBeMapReport(IAlfaContext aCntx, AlfaReference aMapRef, AlfaRefArray projects) : base(aCntx,aMapRef)
		{	elementClass="SolutionBusinessSupport";
			prjRefs = new AlfaRefArray(projects);}
		public override AlfaDataSet GetStatesDataSet(AlfaRefArray xRefs, AlfaRefArray yRefs)
		{	return GetStatesDataSet(xRefs, yRefs, prjRefs);}

		public static ProjectToBeMapReport CreateTmpMapFromObjects(IAlfaContext aCntx, AlfaReference aContextRef, AlfaRefArray semRefs, 
																	string aClassName, bool aShowBaseItemsOnly, string aParam)
		{	AlfaReference planRef = aCntx.GetRefValue(aContextRef,"ITMasterPlan");
			AlfaClass mapClass = aCntx.ModelSource.FindClassByName("ITSolutionMap");
			AlfaInstance anInst = aCntx.ModelSource.CreateTmpInstance(mapClass);
			anInst.PutValue("ITMasterPlan", planRef);
			ProjectToBeMapReport aMap = new ProjectToBeMapReport(aCntx,anInst.Reference,semRefs);
			// Settings are read before the early return, so an empty project list still yields a
			// configured but unread map.
			aMap.ReadSettings(aContextRef,null);
			if (semRefs.Count == 0) 
				return aMap;

			int appId = aCntx.GetClassId("Application");
			int processId = aCntx.GetClassId("BusinessProcess");
			int domainId = aCntx.GetClassId("Domain");
			int orgaUnitId = aCntx.GetClassId("OrgaUnit");
			int marketProdId = aCntx.GetClassId("MarketProduct");
			int ictObID = aCntx.GetClassId("ICTObject");
			AlfaRefArray xRefs1 = new AlfaRefArray();
			AlfaRefArray xRefs2 = new AlfaRefArray();
			AlfaRefArray yRefs1 = new AlfaRefArray();
			AlfaRefArray yRefs2 = new AlfaRefArray();
 			// hash1 gathers as-is applications, hash2 to-be applications, and semHash the ICT
 			// objects that either set refers to through "ICTObject".
 			if (aClassName == "Project")
			{	RefHashArray hash1 = new RefHashArray(), hash2 = new RefHashArray(), semHash = new RefHashArray();
				AlfaRefArray relRefs = null;
                for(int i=0; i<semRefs.Count; i++)
                {   AlfaReference semRef = semRefs[i];
					relRefs = ArchitecturePlanManager.GetAsIsApplications(aCntx, semRef);
					relRefs.RemoveEmpty();
					relRefs.RemoveDuplications();
					hash1.Adjoin(relRefs);

					relRefs = ArchitecturePlanManager.GetToBeApplications(aCntx, semRef);
					relRefs.RemoveEmpty();
					relRefs.RemoveDuplications();
					hash2.Adjoin(relRefs);
				}
				if (hash1.Count > 0)
				{	relRefs = CommonUtil.GetDataSetEx(aCntx, hash1.RefArray, "ICTObject", "").GetColumnRefArray("ICTObject");
					relRefs.RemoveEmpty();
					semHash.Adjoin(relRefs);
				}
				if (hash2.Count > 0)
				{	relRefs = CommonUtil.GetDataSetEx(aCntx, hash2.RefArray, "ICTObject", "").GetColumnRefArray("ICTObject");
					relRefs.RemoveEmpty();
					semHash.Adjoin(relRefs);
				}
				CreateTmpMapForICTObjectsAndApplications(aCntx, aMap,semHash.RefArray, hash1.RefArray, hash2.RefArray, aShowBaseItemsOnly);
				return aMap;}
			// For other class names, the map instance receives the four axis arrays as they are
			// and the map is read directly.
			xRefs1.RemoveEmpty();
			xRefs2.RemoveEmpty();
			yRefs1.RemoveEmpty();
			yRefs2.RemoveEmpty();
			anInst.PutValue("XObjects1",xRefs1);
			anInst.PutValue("XObjects2",xRefs2);
			anInst.PutValue("YObjects1",yRefs1);
			anInst.PutValue("YObjects2",yRefs2);
			
			aMap.Read();
			return aMap;}
private static void CreateTmpMapForICTObjectsAndApplications(IAlfaContext aCntx, ProjectToBeMapReport aMap, AlfaRefArray ictRefs,
												AlfaRefArray appRefs, AlfaRefArray solAppRefs, bool aShowBaseItemsOnly)
{	AlfaDataSet databaseDataSet = null; AlfaSql sql = null;
	// Strategic supports are queried only when there are ICT objects and the map has a strategy.
	// The Where text is a prefix-style "(AND …)" group, and the status and relevance conditions
	// are added only when those settings are non-empty.
	if (ictRefs.Count != 0 && !aMap.strategyRef.IsEmpty)
	{	sql = new AlfaSql("StrategicBusinessSupport","XObject,YObject,StartDate,EndDate,ObjectState");
		sql.Where = "(AND ITStrategy Contains '" + aMap.strategyRef + "' Object ContainsOR '" + ictRefs.ToCommaString() + "' ";
		if (aMap.releaseStatus != "") 
			sql.Where += " Status = '" + aMap.releaseStatus + "' ";
		if (aMap.Relevance != "") 
			sql.Where += "Relevance >= '" + aMap.Relevance + "' ";
		sql.Where += ")";
		databaseDataSet = aCntx.GetDataSet(sql);}
	// ICT objects plus as-is applications drive the tactical query; this list later also serves as
	// the base-items-only filter.
	AlfaRefArray masterPlanRefs = new AlfaRefArray();
	masterPlanRefs.Add(ictRefs);
	masterPlanRefs.Add(appRefs);
	if (masterPlanRefs.Count > 0)
	{	if (!aMap.masterPlanRef.IsEmpty)
		{	sql = new AlfaSql("TacticalBusinessSupport","XObject,YObject,StartDate,EndDate,ObjectState");
			sql.Where = "(AND ITMasterPlan Contains '" + aMap.masterPlanRef + "' Object ContainsOR '" + masterPlanRefs.ToCommaString() + "' ";
			if (aMap.releaseStatus != "") 
				sql.Where += " Status = '" + aMap.releaseStatus + "' ";
			if (aMap.relevance != "") 
				sql.Where += "Relevance >= '" + aMap.relevance + "' ";
			// Retired tactical supports are excluded in the query unless the map shows retired
			// ones.
			if (!aMap.bShowRetiredBS)
				sql.Where += "ObjectState NOT LIKE '" + ObjectStateManager.GetRetiredStateName(aCntx) + "' ";
			sql.Where += ")";
			if (databaseDataSet != null) 
				databaseDataSet.AddDataSet(aCntx.GetDataSet(sql));
			else databaseDataSet = aCntx.GetDataSet(sql);}

		// Operating supports are queried only when the map shows them and there are as-is
		// applications.
		if (aMap.bShowOBS && appRefs.Count > 0)
		{	sql = new AlfaSql("BusinessSupport","XObject,YObject,StartDate,EndDate,ObjectState");
			sql.Where = "(AND Object ContainsOR '" + appRefs.ToCommaString() + "' ";
			if (aMap.relevance != "") 
				sql.Where += "Relevance >= '" + aMap.relevance + "' ";
			sql.Where += ")";
			if (databaseDataSet != null) 
				databaseDataSet.AddDataSet(aCntx.GetDataSet(sql));
			else databaseDataSet = aCntx.GetDataSet(sql);}
		}
		if (solAppRefs.Count > 0)
		{	sql = new AlfaSql("SolutionBusinessSupport","XObject,YObject,StartDate,EndDate,ObjectState");
			sql.Where = "(AND Object ContainsOR '" + solAppRefs.ToCommaString() + "' ";
			if (aMap.relevance != "") 
				sql.Where += "Relevance >= '" + aMap.relevance + "' ";
			sql.Where += ")";
			if (databaseDataSet != null) 
				databaseDataSet.AddDataSet(aCntx.GetDataSet(sql));
			else databaseDataSet = aCntx.GetDataSet(sql);
			// To-be applications join the filter list so the base-items-only pass keeps their
			// rows.
			masterPlanRefs.Add(solAppRefs);}

		// With no rows found, the map instance's axes are left unchanged and Read is not called.
		if (databaseDataSet == null || databaseDataSet.Count == 0) return;
		
		// Drops rows outside the map's axis classes, retired rows when those are hidden, and rows
		// outside the date range.
		SetAxisFilter(aCntx,databaseDataSet, aMap.XClass, aMap.YClass);
		SetShowRetiredBSFilter(aCntx,databaseDataSet, aMap.ShowRetiredBS);
		SetDateFilter(databaseDataSet, aMap.startDate, aMap.endDate);
	
		AlfaRefArray xRefs1 = new AlfaRefArray();
		AlfaRefArray xRefs2 = new AlfaRefArray();
		AlfaRefArray yRefs1 = new AlfaRefArray();
		AlfaRefArray yRefs2 = new AlfaRefArray();
		int processId = aCntx.GetClassId("BusinessProcess");
		int domainId = aCntx.GetClassId("Domain");
		int orgaUnitId = aCntx.GetClassId("OrgaUnit");
		int marketProdId = aCntx.GetClassId("MarketProduct");
		// X references are split into processes (XObjects1) and domains (XObjects2), and Y
		// references into organisation units (YObjects1) and market products (YObjects2).
		// References of any other class are dropped.
		for (int i=0; i<databaseDataSet.Count; i++)
		{	AlfaReference ref1 = databaseDataSet.GetReference(i,"XObject");
			if (ref1.ClassId == processId)
				xRefs1.Adjoin(ref1);
			if (ref1.ClassId == domainId)
				xRefs2.Adjoin(ref1);
			AlfaReference ref2 = databaseDataSet.GetReference(i,"YObject");
			if (ref2.ClassId == orgaUnitId)
				yRefs1.Adjoin(ref2);
			if (ref2.ClassId == marketProdId)
				yRefs2.Adjoin(ref2);
		}
		xRefs1.RemoveEmpty();
		xRefs2.RemoveEmpty();
		yRefs1.RemoveEmpty();
		yRefs2.RemoveEmpty();
		aMap.mapInst.PutValue("XObjects1",xRefs1);
		aMap.mapInst.PutValue("XObjects2",xRefs2);
		aMap.mapInst.PutValue("YObjects1",yRefs1);
		aMap.mapInst.PutValue("YObjects2",yRefs2);
		
		// After reading, base-items-only mode removes, from the end backwards, each state whose
		// Object is not an ICT object, an as-is application or a to-be application.
		aMap.Read();
		if(aShowBaseItemsOnly == true
		&& aMap.dsStates != null)
		{	for (int j=aMap.dsStates.Count-1; j>=0; j--)
			{	AlfaReference xRef = aMap.dsStates.GetReference(j,"Object");
				if (!masterPlanRefs.Contains(xRef))
					aMap.dsStates.Rows.RemoveAt(j);
}	}	}	}	} // namespace ITPlanSolution
