/*
 * Presentation handler for the business data attached to an object, built on
 * ObjectRelationDataSet. OnGetData defers to the base listing, and OnDuplicateInstance completes a
 * "CreateData" copy by linking it to the host. OnGetSelector offers only business data already
 * used by the objects around the host's information flow. Each handler catches exceptions and
 * stores them in the presentation object's ErrorState instead of rethrowing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class IF_SOL_BusinessData : ObjectRelationDataSet
	{
		public IF_SOL_BusinessData() : base()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try {
				base.OnGetData(anObject);
			}
			catch (System.Exception e) {
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDplicateInstance")]
		public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
		{
			try 
			{
				// Only "CreateData" is handled: the new instance's contents are copied from
				// aSrcRef, its Type points back at that source, its Project is the host's Project,
				// and the host gains a "Data" relation to it.
				if (anInfo.Name == "CreateData") 
				{
					AlfaReference prjRef = Cntx.GetRefValue(anObject.BaseReference, "Project");
					
          BusinessObjectManager.CopyBusinessData(Cntx, aSrcRef, anInfo.Reference);
					anInfo.Instance.PutValue("Type", aSrcRef);
					anInfo.Instance.PutValue("Project", prjRef);
					Cntx.AddRelation(anObject.BaseReference, "Data", anInfo.Reference);
				}
			}
			catch(System.Exception ex)
			{
				anObject.ErrorState.Set(ex,AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try {
				if (anInfo.Name == "AddBusinessData") {
					// Only row 0 is read, which holds the host's own endpoint values; if the data
					// set is empty, no selector is set up.
					AlfaDataSet srcTgtds = Cntx.GetDataSet(anObject.BaseReference, "From,FromOwner,To,ToOwner,SourceInterface", "");
					if (srcTgtds.Count > 0) {
						AlfaRefArray appProCompArr = new AlfaRefArray();
						AlfaReference aRef = srcTgtds.GetReference(0, "From");
						if (!aRef.IsEmpty) {
							appProCompArr.Adjoin(aRef);
						}

						aRef = srcTgtds.GetReference(0, "FromOwner");
						if (!aRef.IsEmpty) {
							appProCompArr.Adjoin(aRef);
						}

						aRef = srcTgtds.GetReference(0, "To");
						if (!aRef.IsEmpty) {
							appProCompArr.Adjoin(aRef);
						}

						aRef = srcTgtds.GetReference(0, "ToOwner");
						if (!aRef.IsEmpty) {
							appProCompArr.Adjoin(aRef);
						}

						aRef = srcTgtds.GetReference(0, "SourceInterface");
						if (!aRef.IsEmpty) {
							appProCompArr.Adjoin(aRef);
						}

						AlfaDataSet inftrsysDs = InformationFlowManager.GetInterfaceSystems(Cntx, anObject.BaseReference);
						appProCompArr.Adjoin(inftrsysDs.GetColumnRefArray("System"));
						appProCompArr.Adjoin(inftrsysDs.GetColumnRefArray("LocalComponent"));

						// Empty references are dropped first, then Device and Peripheral objects;
						// a class for which GetClassId returns -1 is skipped rather than filtered.
						appProCompArr.RemoveEmpty();
						int classId = Cntx.GetClassId("Device");
						if (classId != -1) appProCompArr.RemoveIfClass(classId, true);
						
						classId = Cntx.GetClassId("Peripheral");
						if (classId != -1) appProCompArr.RemoveIfClass(classId, true);

						var classproj = "BusinessData";

						// Both queries pick the records that BusinessDataUsage ties to any
						// collected object, one for BusinessData and one for SolutionBusinessData,
						// and UniqueRows keeps one row per match.
						AlfaSql plisql = new AlfaSql(classproj, $"{classproj}.Name,{classproj}.Version", $"{classproj}.Name,{classproj}.Version");
				  	plisql.Join = $"INNERJOIN BusinessDataUsage ON BusinessDataUsage.Data = {classproj}.REFSTR";
				  	plisql.Where = $"BusinessDataUsage.Object IN {appProCompArr.ToString_AQL()}";
				  	plisql.UniqueRows = true;
				  	AlfaDataSet pltds = Cntx.GetDataSet(plisql);

						classproj = "SolutionBusinessData";

						AlfaSql ippropsql = new AlfaSql(classproj, $"{classproj}.Name,{classproj}.Version", $"{classproj}.Name,{classproj}.Version");
				  	ippropsql.Join = $"INNERJOIN BusinessDataUsage ON BusinessDataUsage.Data = {classproj}.REFSTR";
				  	ippropsql.Where = $"BusinessDataUsage.Object IN {appProCompArr.ToString_AQL()}";
				  	ippropsql.UniqueRows = true;
				  	AlfaDataSet ippropds = Cntx.GetDataSet(ippropsql);
				  	pltds.AddDataSet(ippropds, true);

				  	// Name and Version are joined into the Name column with " v." between them, so
				  	// Orders and 2 become "Orders v.2".
				  	pltds.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");

						anInfo.SelectorInfo.DataSet = pltds;
						anInfo.SelectorInfo.Caption = SolTr.Translate("Select Business Data");
						anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
						anInfo.SelectorInfo.SelectableClasses.Add("BusinessData");
						anInfo.SelectorInfo.SelectableClasses.Add("SolutionBusinessData");
					}
				}
			}
			catch (System.Exception e) {
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
