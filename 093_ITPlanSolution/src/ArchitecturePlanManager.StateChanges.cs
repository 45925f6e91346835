/*
 * Moves selected solution-plan objects between change states. ChangeStateToNoChanges takes
 * solution applications, components, peripherals, devices, standard platforms and information
 * flows that carry a Deleted or Updating flag. It processes the flows first and then hands each
 * owner object to a per-class handler. ChangeStateToRetired marks updating solution objects as
 * Deleted in the retired object state, and it gives selected inventory objects new Deleted
 * solution copies. Every helper gets the same context and project reference, and the retire path
 * passes one retiredRefs array through all of its calls so that inventory flows already retired
 * are skipped.
 */
using System;
using System.Web;
using Syncfusion.XlsIO;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using ObdaLix;
using PrideRen;
using Newtonsoft.Json;

namespace ITPlanSolution
{
    ////////////////////////////////////////////////////////////////////////////
    // Class:		ArchitecturePlanManager
    // Description:	Contains methods that handle the architecture plan
    ////////////////////////////////////////////////////////////////////////////
    public partial class ArchitecturePlanManager
    {
        /// <summary>
        /// Reverts selected solution objects to no change, in two passes. In the first pass, each
        /// selected flow marked Deleted or Updating gets one owner check for each owner class found
        /// among its FromOwner and ToOwner, and then the flow is deleted. Flows with neither flag
        /// are left as they are. The second pass runs after the flow checks, because the
        /// application and component handlers delete the owner instances that those checks are
        /// given. In that pass, Deleted wins over Updating, and an owner with neither flag is
        /// skipped.
        /// </summary>
        public static void ChangeStateToNoChanges(IAlfaContext aCntx, AlfaReference aSolRef, AlfaRefArray refs)
        {
	        // Separate refs by class ids
            int appClassId = aCntx.GetClassId("SolutionApplication");
            int flowClassId = aCntx.GetClassId("SolutionInformationFlow");
            int compClassId = aCntx.GetClassId("SolutionComponent");
            int periClassId = aCntx.GetClassId("SolutionPeripheral");
            int devClassId = aCntx.GetClassId("SolutionDevice");
            int platformClassId = aCntx.GetClassId("SolutionStandardPlatform");

            // These are per-class subsets of the selection. The flow loop passes the owner class's
            // subset to CheckInfoFlowOwnersStateForNoChanges, and the owner loop below reuses the
            // five non-flow subsets.
            AlfaRefArray appRefs = refs.GetArrayIfClass(appClassId, true);
            AlfaRefArray compRefs = refs.GetArrayIfClass(compClassId, true);
            AlfaRefArray periRefs = refs.GetArrayIfClass(periClassId, true);
            AlfaRefArray devRefs = refs.GetArrayIfClass(devClassId, true);
            AlfaRefArray platformRefs = refs.GetArrayIfClass(platformClassId, true);
            AlfaRefArray flowRefs = refs.GetArrayIfClass(flowClassId, true);

            // Reads both owners, both flags and a display name that joins Name and Version with a
            // space, so Billing and 2.1 give "Billing 2.1".
            AlfaDataSet dataSet = aCntx.GetDataSet(flowRefs, "Name,Version,FromOwner,ToOwner,Deleted,Updating", "");
            for (int i = 0; i < dataSet.Count; i++)
            {
                AlfaReference fromRef = dataSet.GetReference(i, "FromOwner");
                AlfaReference toRef = dataSet.GetReference(i, "ToOwner");
                string name = dataSet.GetCombinedString(i, "Name,Version", " ");
                bool deleted = dataSet.GetBool(i, "Deleted");
                bool updating = dataSet.GetBool(i, "Updating");

                if (deleted || updating)
                {
                    // Holds both ends of the flow. An application-to-device flow runs two checks
                    // below, one with appRefs and one with devRefs, while a flow between two
                    // applications runs only the application check.
                    AlfaRefArray ownerRefs = new(fromRef);
                    ownerRefs.Adjoin(toRef);

                    if (fromRef.ClassId == appClassId || toRef.ClassId == appClassId)
                    {
                        // If connection referenced owner is application
                        CheckInfoFlowOwnersStateForNoChanges(aCntx, aSolRef, name, "SolutionApplication", ownerRefs, appRefs);
                    }
                    if (fromRef.ClassId == periClassId || toRef.ClassId == periClassId)
                    {
                        // If connection referenced owner is peripheral
                        CheckInfoFlowOwnersStateForNoChanges(aCntx, aSolRef, name, "SolutionPeropheral", ownerRefs, periRefs);
                    }
                    if (fromRef.ClassId == compClassId || toRef.ClassId == compClassId)
                    {
                        // If connection referenced owner is component
                        CheckInfoFlowOwnersStateForNoChanges(aCntx, aSolRef, name, "SolutionComponent", ownerRefs, compRefs);
                    }
                    if (fromRef.ClassId == devClassId || toRef.ClassId == devClassId)
                    {
                        // If connection referenced owner is device
                        CheckInfoFlowOwnersStateForNoChanges(aCntx, aSolRef, name, "SolutionDevice", ownerRefs, devRefs);
                    }

                    // The flow is deleted after the checks whatever its owners' classes are, so a
                    // flagged flow whose owners match none of the four classes is still removed.
                    aCntx.DeleteInstance(dataSet[i].Reference);
                }
            }

            // Flows are left out here because the loop above has dealt with them. The capacity is
            // the full selection count, which covers all five subsets.
            AlfaRefArray allArray = new(refs.Count);
            allArray.Add(appRefs);
            allArray.Add(periRefs);
            allArray.Add(compRefs);
            allArray.Add(devRefs);
            allArray.Add(platformRefs);

            dataSet = aCntx.GetDataSet(allArray, "Deleted,Updating", "");
            for (int i = 0; i < dataSet.Count; i++)
            {
                AlfaReference refValue = dataSet[i].Reference;
                bool deleted = dataSet.GetBool(i, "Deleted");
                bool updating = dataSet.GetBool(i, "Updating");

                switch (aCntx.GetClassName(refValue))
                {
                    case "SolutionApplication":
                        // Deleted is tested first in every case, so a record that carries both
                        // flags goes through the retired handler only.
                        if (deleted)
                        {
                            ChangeToNoChangesRetiredApplication(aCntx, aSolRef, refValue);
                        }
                        else if (updating)
                        {
                            ChangeToNoChangesUpdatingApplication(aCntx, aSolRef, refValue);
                        }
                        break;
                    case "SolutionComponent":
                        if (deleted)
                        {
                            ChangeToNoChangesRetiredComponent(aCntx, aSolRef, refValue);
                        }
                        else if (updating)
                        {
                            ChangeToNoChangesUpdatingComponent(aCntx, aSolRef, refValue);
                        }
                        break;
                    case "SolutionPeripheral":
                        if (deleted)
                        {
                            ChangeToNoChangesRetiredPeripheral(aCntx, aSolRef, refValue);
                        }
                        else if (updating)
                        {
                            ChangeToNoChangesUpdatingPeripheral(aCntx, aSolRef, refValue);
                        }
                        break;
                    case "SolutionDevice":
                        if (deleted)
                        {
                            ChangeToNoChangesRetiredDevice(aCntx, aSolRef, refValue);
                        }
                        else if (updating)
                        {
                            ChangeToNoChangesUpdatingDevice(aCntx, aSolRef, refValue);
                        }
                        break;
                    case "SolutionStandardPlatform":
                        if (deleted)
                        {
                            ChangeToNoChangesRetiredStandardPlatform(aCntx, aSolRef, refValue);
                        }
                        else if (updating)
                        {
                            ChangeToNoChangesUpdatingStandardPlatform(aCntx, aSolRef, refValue);
                        }
                        break;
                    // A ref whose class name matches none of the five cases is ignored.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Retires a mixed selection of solution objects and inventory objects. Refs are split by
        /// class id into an inventory list and a solution list, and a ref of any other class is
        /// dropped. Solution objects are processed first, and only when Updating is set. Inventory
        /// objects are processed second, and each goes to its per-class retire handler. The
        /// retiredRefs array starts empty, and the first pass fills it with inventory flows that
        /// already have a deleted copy, so later flow calls skip them.
        /// </summary>
        public static void ChangeStateToRetired(
			IAlfaContext aCntx, 
			AlfaReference aSolRef, 
			AlfaRefArray refs)
        {
	        // Separate refs by class ids
            AlfaIntArray classIdArray = new();
            // These are the inventory class ids: a ref whose class is one of them goes to
            // inventoryObjectRefs.
            classIdArray.Add(aCntx.GetClassId("Application"));
            classIdArray.Add(aCntx.GetClassId("Component"));
            classIdArray.Add(aCntx.GetClassId("Peripheral"));
            classIdArray.Add(aCntx.GetClassId("InformationFlow"));
            classIdArray.Add(aCntx.GetClassId("Device"));
            classIdArray.Add(aCntx.GetClassId("StandardPlatform"));

            AlfaIntArray solClassIdArray = new();
            solClassIdArray.Add(aCntx.GetClassId("SolutionApplication"));
            solClassIdArray.Add(aCntx.GetClassId("SolutionComponent"));
            solClassIdArray.Add(aCntx.GetClassId("SolutionPeripheral"));
            solClassIdArray.Add(aCntx.GetClassId("SolutionInformationFlow"));
            solClassIdArray.Add(aCntx.GetClassId("SolutionDevice"));
            solClassIdArray.Add(aCntx.GetClassId("SolutionStandardPlatform"));
	        AlfaRefArray solitionObjectRefs = new(refs.Count);
            AlfaRefArray inventoryObjectRefs = new(refs.Count);
	
	        for (int i = 0; i < refs.Count; i++)
	        {
		        AlfaReference refValue = refs[i];
                // The inventory list is checked first, so a class id found in both lists would
                // count as inventory.
                if (classIdArray.Contains(refValue.ClassId))
			        inventoryObjectRefs.Add(refValue);
		        else if (solClassIdArray.Contains(refValue.ClassId))
			        solitionObjectRefs.Add(refValue);
	        }
	
	        AlfaRefArray retiredRefs = new();
	
	        // Do actual state change to retired
	        AlfaDataSet dataSet = aCntx.GetDataSet(solitionObjectRefs, "Updating", "");
	        for (int i = 0; i < dataSet.Count; i++)
	        {
		        AlfaReference refValue = dataSet[i].Reference;
		        // Solution objects without Updating, for example ones already Deleted, are left
		        // unchanged.
		        if (dataSet.GetBool(i, "Updating"))
		        {
			        string className = aCntx.GetClassName(refValue);
			        switch (className)
			        {
				        case "SolutionApplication":
					        ChangeToRetiredUpdatingApplication(aCntx, aSolRef, refValue, retiredRefs);
					        break;
				        case "SolutionComponent":
					        ChangeToRetiredUpdatingComponent(aCntx, aSolRef, refValue, retiredRefs);
					        break;
				        case "SolutionPeripheral":
					        ChangeToRetiredUpdatingPeripheral(aCntx, aSolRef, refValue, retiredRefs);
					        break;
				        case "SolutionInformationFlow":
					        ChangeToRetiredUpdatingFlow(aCntx, aSolRef, refValue, retiredRefs);
					        break;
				        case "SolutionDevice":
					        ChangeToRetiredUpdatingDevice(aCntx, aSolRef, refValue, retiredRefs);
					        break;
				        case "SolutionStandardPlatform":
					        ChangeToRetiredUpdatingStandardPlatform(aCntx, aSolRef, refValue, retiredRefs);
					        break;
			        }
		        }
	        }
	
	        // Inventory refs get no flag check. Each one is handed to the handler for its class,
	        // and a class name outside the six cases is ignored.
	        for (int i = 0; i < inventoryObjectRefs.Count; i++)
	        {
		        AlfaReference refValue = inventoryObjectRefs[i];
		        switch (aCntx.GetClassName(refValue))
		        {
			        case "Application":
				        ChangeToRetiredInventoryApplication(aCntx, aSolRef, refValue, retiredRefs);
				        break;
			        case "Component":
				        ChangeToRetiredInventoryComponent(aCntx, aSolRef, refValue, retiredRefs);
				        break;
			        case "Peripheral":
				        ChangeToRetiredInventoryPeripheral(aCntx, aSolRef, refValue, retiredRefs);
				        break;
			        case "InformationFlow":
				        ChangeToRetiredInventoryFlow(aCntx, aSolRef, refValue, retiredRefs);
				        break;
			        case "Device":
				        ChangeToRetiredInventoryDevice(aCntx, aSolRef, refValue, retiredRefs);
				        break;
			        case "StandardPlatform":
				        ChangeToRetiredInventoryStandardPlatform(aCntx, aSolRef, refValue, retiredRefs);
				        break;
		        }
	        }
        }
        /// <summary>
        /// Creates a Deleted solution application in the retired object state for an inventory
        /// application. It copies the name, version, short name, dates and ICTObject, and it links
        /// the copy to the project and, through Base, to the inventory application. Its information
        /// flows are then given retired copies, the project's existing business support rows for
        /// the inventory application are deleted, and its business support is rebuilt as retired
        /// rows on the new record. Throws AlfaSolutionException when appRef does not resolve to an
        /// instance.
        /// </summary>
        public static void ChangeToRetiredInventoryApplication(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {
	        AlfaInstance app = aCntx.GetInstance(appRef);
	        if (app == null)
		        throw new AlfaSolutionException(SolTr.Translate("The application does not exist."));
	
	        AlfaInstance inst = aCntx.CreateInstance("SolutionApplication");
	        inst.PutValue("Deleted", true);
	        aCntx.ModelSource.CopyInstance(app, inst, "Name,Version,ShortName,StartDate,EndDate");
	        aCntx.ModelSource.CopyInstance(app, inst, "ICTObject");
	        aCntx.AddRelation(inst.Reference, "Project", aSolRef);
	        aCntx.AddRelation(inst.Reference, "Base", appRef);
	        inst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));
	
	        // Check business support for connected information flows 
	        ChangeToRetiredObjectInformationFlows(aCntx, aSolRef, appRef, appRef, retiredRefs);
	        
	        // Delete current application business support
	        AlfaSql sql = new("SolutionBusinessSupport", "");
	        // Matches rows in this project whose Object is the inventory application. The new
	        // solution record gets its own rows in the next step.
	        sql.Where = "(AND Project Contains '" + aSolRef + "' Object Contains '" + appRef + "')";
	        AlfaDataSet dataSet = aCntx.GetDataSet(sql);
	        for (int i = 0; i < dataSet.Count; i++)
		        aCntx.DeleteInstance(dataSet[i].Reference);
	
	        // Create business support objects to retired solution application
	        ChangeToRetiredBusinessSupport(aCntx, aSolRef, appRef, inst.Reference);
        }

        /// <summary>
        /// Retires an updating solution application in place: Deleted is set, Updating is cleared
        /// and the object state becomes retired. Inventory flows that already have a Deleted
        /// solution flow in this project touching the base object (at From, To, FromOwner or
        /// ToOwner) are added to retiredRefs first, so that neither the flow step here nor later
        /// inventory-flow calls copy them again. Throws AlfaSolutionException when
        /// GetInstanceForUpdate returns null.
        /// </summary>
        public static void ChangeToRetiredUpdatingApplication(IAlfaContext aCntx,  AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {
	        AlfaInstance sol = GetInstanceForUpdate(aCntx, appRef);
	        if (sol == null)
		        throw new AlfaSolutionException(SolTr.Translate("The application does not exist."));
	
	        sol.PutValue("Deleted", true);
	        sol.PutValue("Updating", false);
	        sol.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));
	        AlfaReference baseRef = aCntx.GetRefValue(sol, "Base");
	
	        AlfaSql sql = new("SolutionInformationFlow", "Base");
	        sql.Where = "(AND Project Contains '" + aSolRef + "'  Deleted = 1 (OR From Contains '" + baseRef + "' To Contains '" + baseRef + "' FromOwner Contains '" + baseRef + "' ToOwner Contains '" + baseRef + "'))";
	        // Takes the Base column of each match, which is the inventory flow behind each
	        // solution flow that is already deleted.
	        AlfaRefArray baseFlows = aCntx.GetDataSet(sql).GetColumnRefArray("Base");
	        retiredRefs.Adjoin(baseFlows);
	        // appRef selects the solution flows to clean up, and baseRef selects the inventory
	        // connections to retire.
	        ChangeToRetiredObjectInformationFlows(aCntx, aSolRef, appRef, baseRef, retiredRefs); 
	
	        sql = new("SolutionBusinessSupport", "");
	        sql.Where = "(AND Project Contains '" + aSolRef + "' Object Contains '" + appRef + "')";
	        AlfaDataSet dataSet = aCntx.GetDataSet(sql);
	        for (int i = 0; i < dataSet.Count; i++)
		        aCntx.DeleteInstance(dataSet[i].Reference);
	
	        // The roles differ from the inventory path: business support is read from baseRef and
	        // attached to appRef, which is the existing solution record.
	        ChangeToRetiredBusinessSupport(aCntx, aSolRef, baseRef, appRef);
        }
        /// <summary>
        /// Follows the same steps as ChangeToRetiredInventoryApplication for a component but has no
        /// business support step. Here appRef holds the inventory component.
        /// </summary>
        public static void ChangeToRetiredInventoryComponent(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {
	        AlfaInstance comp = aCntx.GetInstance(appRef);
	        if (comp == null)
		        throw new AlfaSolutionException(SolTr.Translate("The component does not exist."));
	
	        AlfaInstance inst = aCntx.CreateInstance("SolutionComponent");
	        inst.PutValue("Deleted", true);
            aCntx.ModelSource.CopyInstance(comp, inst, "Name,Version,ShortName,StartDate,EndDate");
	        aCntx.ModelSource.CopyInstance(comp, inst, "ICTObject");
	        aCntx.AddRelation(inst.Reference, "Project", aSolRef);
	        aCntx.AddRelation(inst.Reference, "Base", appRef);
	        inst.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));
	        ChangeToRetiredObjectInformationFlows(aCntx, aSolRef, appRef, appRef, retiredRefs);
        }
        /// <summary>
        /// Component counterpart of ChangeToRetiredUpdatingApplication, again with no business
        /// support step.
        /// </summary>
        public static void ChangeToRetiredUpdatingComponent(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaRefArray retiredRefs)
        {
	        AlfaInstance sol = GetInstanceForUpdate(aCntx, appRef);
	        if (sol == null)
		        throw new AlfaSolutionException(SolTr.Translate("The component does not exist."));
	
	        sol.PutValue("Deleted", true);
	        sol.PutValue("Updating", false);
	        sol.PutValue("ObjectState", ObjectStateManager.GetRetiredStateName(aCntx));
	        AlfaReference baseRef = aCntx.GetRefValue(sol, "Base");
	
	        AlfaSql sql = new("SolutionInformationFlow", "Base");
	        sql.Where = "(AND Project Contains '" + aSolRef + "'  Deleted = 1 (OR From Contains '" + baseRef + "' To Contains '" + baseRef + "' FromOwner Contains '" + baseRef + "' ToOwner Contains '" + baseRef + "'))";
	        AlfaRefArray baseFlows = aCntx.GetDataSet(sql).GetColumnRefArray("Base");
	        retiredRefs.Adjoin(baseFlows);	
	        ChangeToRetiredObjectInformationFlows(aCntx, aSolRef, appRef, baseRef, retiredRefs);        
        }
        /// <summary>
        /// Copies each business support instance found for appRef into a new
        /// SolutionBusinessSupport linked to solAppRef and the project, with Base pointing at the
        /// source row. The copy takes the source's XObject, YObject, public properties and dates,
        /// gets the retired object state and has Deleted set. References that fail to load are
        /// removed by RemoveNullInstances, and an empty result creates nothing.
        /// </summary>
        public static void ChangeToRetiredBusinessSupport(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef, AlfaReference solAppRef)
        {
	        AlfaRefArray basSuppRefs = BusinessSupportManager.GetObjectBusinessSupport(aCntx, appRef);
	        if (basSuppRefs.Count > 0)
	        {
		        AlfaInstRefArray basSuppInstRefs = new(basSuppRefs);
		        aCntx.ModelSource.GetInstances(basSuppInstRefs);
		        basSuppInstRefs.RemoveNullInstances();
		        for (int i = 0; i < basSuppInstRefs.Count; i++)
		        {
			        AlfaInstance basSupp = basSuppInstRefs[i].Instance;
			        AlfaInstance inst = aCntx.CreateInstance("SolutionBusinessSupport");
			        aCntx.ModelSource.CopyInstance(basSupp, inst, "XObject,YObject");
			        aCntx.ModelSource.CopyInstancePublicProperties(basSupp, inst);
			        aCntx.AddRelation(inst.Reference, "Object", solAppRef);
			        aCntx.AddRelation(inst.Reference, "Project", aSolRef);
			        aCntx.AddRelation(inst, "Base", basSupp);
			        aCntx.ModelSource.CopyInstance(basSupp, inst, "StartDate,EndDate");
			        string retiredState = ObjectStateManager.GetRetiredStateName(aCntx);
			        inst.PutValue("ObjectState", retiredState);
			        inst.PutValue("Deleted", true);
		        }
	        }
        }

        /// <summary>
        /// Replaces an updating solution flow with a retired copy of its base inventory flow and
        /// then deletes the solution flow. When Base is empty, only the deletion happens. The copy
        /// is built from baseRef, so it does not need conRef to still exist.
        /// </summary>
        public static void ChangeToRetiredUpdatingFlow(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference conRef, AlfaRefArray retiredRefs)
        {
	        AlfaReference baseRef = aCntx.GetRefValue(conRef, "Base");
	        if (!baseRef.IsEmpty)
		        ChangeToRetiredInventoryFlow(aCntx, aSolRef, baseRef, retiredRefs);
	        aCntx.DeleteInstance(conRef);
        }

        /// <summary>
        /// If the flow is already in retiredRefs, the method returns at once. Otherwise it creates
        /// a Deleted solution connection with the inventory EndDate and adds the flow to the array,
        /// so a second call for the same flow does nothing.
        /// </summary>
        public static void ChangeToRetiredInventoryFlow(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference conRef, AlfaRefArray retiredRefs)
        {
	        if (retiredRefs.Contains(conRef))
		        return;
	        // Read before the copy is made and written onto it afterwards.
	        DateTime endDate = aCntx.GetDateTimeValue(conRef, "EndDate");
	        AlfaInstance sol = CreateSimpleSolutionConnection(aCntx, aSolRef, conRef);
	        sol.PutValue("Deleted", true);
	        sol.PutValue("EndDate", endDate);
	        retiredRefs.Adjoin(conRef);
        }

        /// <summary>
        /// Only inventory connections between the project's architecture objects of baseAppRef's
        /// class are considered, and of those only the ones with baseAppRef at either end. Each
        /// such connection not yet in retiredRefs gets a Deleted solution copy, unless a Deleted
        /// solution flow with that Base already exists. Non-deleted solution flows with that Base
        /// are deleted during the same scan. This method reads retiredRefs but does not add to it.
        /// </summary>
        private static void ChangeToRetiredObjectInformationFlows(IAlfaContext aCntx, AlfaReference aSolRef, 
	        AlfaReference appRef, AlfaReference baseAppRef, AlfaRefArray retiredRefs)
        {
	        // Check business support for connected information flows 
	        string className = aCntx.GetClassName(baseAppRef);
	        // The class name is turned back into an id for the TYPEOF filter. For example, a ref
	        // of class Application gives the Application id, so only application architecture
	        // objects are loaded.
	        int classId = aCntx.GetClassId(className);
	        AlfaSql sql = new("ProjectArch", "Object");
	        sql.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
	        AlfaRefArray archObjArray = aCntx.GetDataSet(sql).GetColumnRefArray("Object");
	        ObjectConnectionArray objConArray = ApplicationManager.GetConnectionsBetweenObjects(aCntx, archObjArray, "InformationFlow");
	        AlfaDataSet relDataSet = GetTransactionalSolutionFlows(aCntx, aSolRef, appRef);
	        for (int i = 0; i < objConArray.Count; i++)
	        {
		        ObjectConnection objCon = objConArray[i];
		        if (objCon.fromRef.Equals(baseAppRef) || objCon.toRef.Equals(baseAppRef))
		        {
			        if (!retiredRefs.Contains(objCon.conRef))
			        {
				        // If the scan finds one Deleted and one active solution flow for the
				        // connection, the active one is deleted and no copy is made. If it finds
				        // only an active one, that flow is deleted and replaced by a new Deleted
				        // copy.
				        bool createNewSolModel = true;
				        for (int j = 0; j < relDataSet.Count; j++)
				        {
					        if (relDataSet.GetReference(j, "Base").Equals(objCon.conRef))
					        {
						        if (relDataSet.GetBool(j, "Deleted"))
							        createNewSolModel = false;
						        else
							        aCntx.DeleteInstance(relDataSet[j].Reference);
						
					        }
				        }
				        if (createNewSolModel)
				        {
					        AlfaInstance solRel = CreateSimpleSolutionConnection(aCntx, aSolRef, objCon.conRef);
					        solRel.PutValue("Deleted", true);
				        }
			        }
		        }		
	        }
	
	        // A second sweep over the same snapshot deletes every row that carries neither Deleted
	        // nor Updating and has appRef as FromOwner or ToOwner. This includes rows that matched
	        // no connection above.
	        for (int i = 0; i < relDataSet.Count; i++)
	        {
		        if (!relDataSet.GetBool(i, "Deleted") && !relDataSet.GetBool(i, "Updating"))
		        {
			        AlfaReference fromRef = relDataSet.GetReference(i, "From");
			        AlfaReference toRef = relDataSet.GetReference(i, "To");
			        AlfaReference fromOwnerRef = relDataSet.GetReference(i, "FromOwner");
			        AlfaReference toOwnerRef = relDataSet.GetReference(i, "ToOwner");
			
			        if (fromOwnerRef.Equals(appRef))
				        aCntx.DeleteInstance(relDataSet[i].Reference);
                    else if (toOwnerRef.Equals(appRef))
                        aCntx.DeleteInstance(relDataSet[i].Reference);
		        }
	        }
        }

        /// <summary>
        /// Undoes a retire: the application's business support rows in this project are deleted,
        /// and then the solution application record itself.
        /// </summary>
        public static void ChangeToNoChangesRetiredApplication(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef)
        {
	        AlfaSql sql = new("SolutionBusinessSupport", "");
	        sql.Where = "(AND Project Contains '" + aSolRef + "' Object Contains '" + appRef + "')";
	        AlfaDataSet dataSet = aCntx.GetDataSet(sql);
	        for (int i = 0; i < dataSet.Count; i++)
		        aCntx.DeleteInstance(dataSet[i].Reference);
	        aCntx.DeleteInstance(appRef);
        }

        /// <summary>
        /// Undoes an update. When the record has a Base, its transactional solution flows are
        /// passed to TransferSolutionFlows together with the record and base refs. Then its
        /// business support rows and the record are deleted. With an empty Base, the flow step is
        /// skipped.
        /// </summary>
        public static void ChangeToNoChangesUpdatingApplication(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef)
        {
	        AlfaReference baseRef = aCntx.GetRefValue(appRef, "Base");
            AlfaDataSet dataSet;
            if (!baseRef.IsEmpty)
	        {
		        AlfaDataSet relDataSet = GetTransactionalSolutionFlows(aCntx, aSolRef, appRef); 
                TransferSolutionFlows(aCntx, relDataSet, appRef, baseRef, null);
	        }

	        AlfaSql sql = new("SolutionBusinessSupport", "");
	        sql.Where = "(AND Project Contains '" + aSolRef + "' Object Contains '" + appRef + "')";
	        dataSet = aCntx.GetDataSet(sql);
	        for (int i = 0; i < dataSet.Count; i++)
		        aCntx.DeleteInstance(dataSet[i].Reference);
	        aCntx.DeleteInstance(appRef);
        }
        /// <summary>
        /// Undoes a retired component by deleting its solution record. Unlike the application path,
        /// no business support rows are removed.
        /// </summary>
        public static void ChangeToNoChangesRetiredComponent(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef)
        {
	        aCntx.DeleteInstance(appRef);
        }

        /// <summary>
        /// Component counterpart of ChangeToNoChangesUpdatingApplication: flows are transferred
        /// when Base is set, and there is no business support step.
        /// </summary>
        public static void ChangeToNoChangesUpdatingComponent(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef)
        {
            AlfaReference baseRef = aCntx.GetRefValue(appRef, "Base");
            if (!baseRef.IsEmpty)
            {
                AlfaDataSet relDataSet = GetTransactionalSolutionFlows(aCntx, aSolRef, appRef);
                TransferSolutionFlows(aCntx, relDataSet, appRef, baseRef, null);
            }
            aCntx.DeleteInstance(appRef);
        }
    }
}
