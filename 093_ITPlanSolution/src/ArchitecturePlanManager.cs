/*
 * Computes, for one solution reference, which applications, components, peripherals, devices, ICT
 * objects and information flows belong to the current ("as is") and the planned ("to be")
 * architecture. "As is" sets start from ProjectArch rows whose Project matches the solution and
 * subtract the Base references of Solution* tracking rows flagged Deleted or Updating. "To be"
 * sets come from the Solution* rows themselves, counting Deleted = 0 or null as kept. Every method
 * is static and holds no state; each builds a prefix-notation Where string by splicing in the
 * solution reference and passes it to the context's GetDataSet.
 */
using QuanoLix;
using AlfaCore;
using System.Collections.Generic;


namespace ITPlanSolution
{
    public partial class ArchitecturePlanManager
    {
        /// <summary>
        /// The first query gathers the Application objects linked to the solution through
        /// ProjectArch, and the second gathers the Base of each SolutionApplication row that
        /// retires or replaces one. The result is the first set minus the second. For example, if
        /// ProjectArch yields {A,B,C}, B is marked Deleted and C is marked Updating, the result is
        /// {A}.
        /// </summary>
        public static AlfaRefArray GetAsIsApplications(IAlfaContext aCntx, AlfaReference aSolRef)
        {
            // The numeric class id, not the class name, is what the TYPEOF clause compares
            // against.
            int classId = aCntx.GetClassId("Application");
            //Objects between 'As is' versions
            AlfaSql sq = new AlfaSql("ProjectArch", "Object");
            sq.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            AlfaRefArray originalAppRefs = prDs.GetColumnRefArray("Object");
            //Deleted and updated objects
            sq = new AlfaSql("SolutionApplication", "Base,Deleted,Updating", "");
            // The OR makes a row count if either flag is 1. Rows with both flags 0 or null, such
            // as newly added applications, subtract nothing.
            sq.Where = "(AND Project = '" + aSolRef + "' ( OR Deleted = 1 Updating = 1 ) )";
            prDs = aCntx.GetDataSet(sq);
            AlfaRefArray deletedUpdatedAppRefs = prDs.GetColumnRefArray("Base");
            return originalAppRefs.Difference(deletedUpdatedAppRefs);
        }
        /// <summary>
        /// Merges two sources of ICT objects. The first is those linked directly through
        /// ProjectArch, which get no Deleted/Updating filtering. The second is the ICTObject
        /// property of each as-is application from GetAsIsApplications.
        /// </summary>
        public static AlfaRefArray GetAsIsICTObjects(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            //All ICT Objects
            int classId = aCntx.GetClassId("ICTObject");
            AlfaSql sq = new AlfaSql("ProjectArch", "Object");
            sq.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            AlfaRefArray ictRefs = prDs.GetColumnRefArray("Object");
            //Add all ICT Objects for Applications
            AlfaRefArray appRefs = GetAsIsApplications(aCntx, aSolRef);
            // With no as-is applications the property lookup is skipped and only the directly
            // linked ICT objects are returned.
            if (appRefs.Count > 0)
            {
                // This reads the ICTObject property of each application reference. Adjoin then
                // adds those values into ictRefs in place.
                prDs = aCntx.GetDataSet(appRefs, "ICTObject", "");
                ictRefs.Adjoin(prDs.GetColumnRefArray("ICTObject"));
            }
            return ictRefs;
        }
        /// <summary>
        /// Same merge as GetAsIsICTObjects, except the second source is the ICTObject property of
        /// the as-is components from GetAsIsComponents instead of applications.
        /// </summary>
        public static AlfaRefArray GetAsIsICTObjectsForComponents(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            //All ICT Objects
            int classId = aCntx.GetClassId("ICTObject");
            AlfaSql sq = new AlfaSql("ProjectArch", "Object");
            sq.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            AlfaRefArray ictRefs = prDs.GetColumnRefArray("Object");
            //Add all ICT Objects for Components
            AlfaRefArray cmpRefs = GetAsIsComponents(aCntx, aSolRef);
            if (cmpRefs.Count > 0)
            {
                prDs = aCntx.GetDataSet(cmpRefs, "ICTObject", "");
                ictRefs.Adjoin(prDs.GetColumnRefArray("ICTObject"));
            }
            return ictRefs;
        }
        /// <summary>
        /// Component counterpart of GetAsIsApplications. It takes Component objects from
        /// ProjectArch and removes the Base of SolutionComponent rows flagged Deleted or Updating.
        /// </summary>
        public static AlfaRefArray GetAsIsComponents(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            int classId = aCntx.GetClassId("Component");
            AlfaSql sq = new AlfaSql("ProjectArch", "Object");
            sq.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            AlfaRefArray originalCmpRefs = prDs.GetColumnRefArray("Object");
            //Deleted and updated objects
            sq = new AlfaSql("SolutionComponent", "Base,Deleted,Updating", "");
            sq.Where = "(AND Project = '" + aSolRef + "' ( OR Deleted = 1 Updating = 1 ) )";
            prDs = aCntx.GetDataSet(sq);
            AlfaRefArray deletedUpdatedCmpRefs = prDs.GetColumnRefArray("Base");
            return originalCmpRefs.Difference(deletedUpdatedCmpRefs);
        }
        /// <summary>
        /// Peripheral counterpart of the same pattern, using SolutionPeripheral rows as the
        /// tracking source.
        /// </summary>
        public static AlfaRefArray GetAsIsPeripherals(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            //All Peripheral
            int classId = aCntx.GetClassId("Peripheral");
            AlfaSql sq = new AlfaSql("ProjectArch", "Object");
            sq.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            AlfaRefArray origRefs = prDs.GetColumnRefArray("Object");

            sq = new AlfaSql("SolutionPeripheral", "Base,Deleted,Updating", "");
            sq.Where = "(AND Project = '" + aSolRef + "' ( OR Deleted = 1 Updating = 1 ) )";
            prDs = aCntx.GetDataSet(sq);

            return origRefs.Difference(prDs.GetColumnRefArray("Base"));
        }
        /// <summary>
        /// Device counterpart of the same pattern, using SolutionDevice rows as the tracking
        /// source.
        /// </summary>
        public static AlfaRefArray GetAsIsDevices(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            //All Device
            int classId = aCntx.GetClassId("Device");
            AlfaSql sq = new AlfaSql("ProjectArch", "Object");
            sq.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            AlfaRefArray origRefs = prDs.GetColumnRefArray("Object");

            sq = new AlfaSql("SolutionDevice", "Base,Deleted,Updating", "");
            sq.Where = "(AND Project = '" + aSolRef + "' ( OR Deleted = 1 Updating = 1 ) )";
            prDs = aCntx.GetDataSet(sq);

            return origRefs.Difference(prDs.GetColumnRefArray("Base"));
        }
        /// <summary>
        /// Unlike GetAsIsPeripherals, nothing is subtracted here. Peripherals marked Deleted or
        /// Updating in the solution are still returned.
        /// </summary>
        public static AlfaRefArray GetPeripherals(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            //All Peripheral
            int classId = aCntx.GetClassId("Peripheral");
            AlfaSql sq = new AlfaSql("ProjectArch", "Object");
            sq.Where = "(AND Project CONTAINS '" + aSolRef + "' Object TYPEOF '" + classId + "')";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            return prDs.GetColumnRefArray("Object");
        }
        /// <summary>
        /// Only rows with Deleted = 1 qualify, so applications that are merely Updating are not
        /// counted as retired. The returned references are the original applications held in Base,
        /// not the SolutionApplication rows.
        /// </summary>
        public static AlfaRefArray GetRetiredApplications(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            //Deleted objects
            AlfaSql sq = new AlfaSql("SolutionApplication", "Base,Deleted", "");
            sq.Where = "(AND Project = '" + aSolRef + "' Deleted = 1)";
            AlfaDataSet prDs = aCntx.GetDataSet(sq);
            return prDs.GetColumnRefArray("Base");
        }
        /// <summary>
        /// The caller supplies the application set, typically the result of GetAsIsApplications.
        /// InformationFlow connections between those objects are found first, then the Base of each
        /// deleted or updating SolutionInformationFlow row is removed.
        /// </summary>
        public static AlfaRefArray GetAsIsConnections(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef, AlfaRefArray appRefs)
        {
            //Orig infoflows
            AlfaRefArray constrRefs = ApplicationManager.GetConnectionsBetweenObjects(aCntx, appRefs, "InformationFlow").GetConnectionReferences();
            //Deleted and updated objects
            AlfaSql sq = new AlfaSql("SolutionInformationFlow", "Base,Deleted,Updating", "");
            sq.Where = "(AND Project = '" + aSolRef + "' ( OR Deleted = 1 Updating = 1 ) )";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            //Return only the connections that are not deleted, updated, or to/from a deleted object
            return constrRefs.Difference(ds.GetColumnRefArray("Base"));
        }
        /// <summary>
        /// Applies the same filtering as GetAsIsConnections, but returns a dataset of the surviving
        /// flows with their properties. The full ObjectConnection list is kept so that each row's
        /// endpoints can be recovered afterwards.
        /// </summary>
        public static AlfaDataSet GetAsIsConnectionsDataSet(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef, AlfaDataSet dsApps)
        {
            //Orig infoflows
            ObjectConnectionArray origConnections = ApplicationManager.GetConnectionsBetweenObjects(aCntx, dsApps.GetRowsReferences(), "InformationFlow");
            AlfaRefArray constrRefs = origConnections.GetConnectionReferences();
            //Deleted and updated connections
            AlfaSql sq = new AlfaSql("SolutionInformationFlow", "Base,Deleted,Updating", "");
            sq.Where = "(AND Project = '" + aSolRef + "' ( OR Deleted = 1 Updating = 1 ) )";
            AlfaDataSet trackingDs = aCntx.GetDataSet(sq);
            //Return only the connections that are not deleted, updated, or to/from a deleted object
            constrRefs = constrRefs.Difference(trackingDs.GetColumnRefArray("Base"));

            // This loads the listed properties for the surviving flow references, with
            // Name,Version given as the sort properties.
            AlfaDataSet ds = aCntx.GetDataSet(constrRefs, "ID,Name,ShortName,Version,From,To,FromOwner,ToOwner", "Name,Version");
            ReviseConnectionDataSet(aCntx, ds);
            // The owner columns are added only after ReviseConnectionDataSet has processed the
            // dataset. The loop below then fills them.
            ds.AddColumn("FromOwner", AlfaValueType.Reference, false);
            ds.AddColumn("ToOwner", AlfaValueType.Reference, false);
            for (int i = 0; i < ds.Count; i++)
            {
                // Each row is matched back to the connection it came from by its reference. The
                // From and To references found between the supplied applications become the owner
                // values.
                ObjectConnection constr = origConnections.Find(ds[i].Reference);
                ds.SetValue(i, "FromOwner", constr.fromRef);
                ds.SetValue(i, "ToOwner", constr.toRef);
            }
            // Sorting happens last, after every owner value has been written.
            ds.Sort();
            return ds;
        }
        /// <summary>
        /// The result holds both the deleted SolutionInformationFlow rows themselves and the
        /// original flows they point to through Base. For example, a deleted row S1 with Base F1
        /// contributes {S1, F1}.
        /// </summary>
        public static AlfaRefArray GetDeletedConnections(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            //Deleted objects
            AlfaSql sq = new AlfaSql("SolutionInformationFlow", "Base,Deleted", "");
            sq.Where = "(AND Project = '" + aSolRef + "' Deleted = 1)";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds.GetRowsReferences().Union(ds.GetColumnRefArray("Base"));
        }
        /// <summary>
        /// Returns every row of the given class whose Project equals the solution, whatever its
        /// Deleted or Updating flags. No property columns are requested, because only row
        /// references are used.
        /// </summary>
        public static AlfaRefArray GetSolutionObjects(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef, string aClassName)
        {
            AlfaSql sq = new AlfaSql(aClassName, "", "");
            sq.Where = "Project = '" + aSolRef + "'";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds.GetRowsReferences();
        }
        public static AlfaRefArray GetSolutionApplications(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            return GetSolutionObjects(aCntx, aSolRef, "SolutionApplication");
        }
        public static AlfaRefArray GetSolutionPeripherals(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            return GetSolutionObjects(aCntx, aSolRef, "SolutionPeripheral");
        }
        public static AlfaRefArray GetSolutionInformationFlows(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            return GetSolutionObjects(aCntx, aSolRef, "SolutionInformationFlow");
        }
        /// <summary>
        /// The OR treats a missing Deleted value the same as 0. The references returned are the
        /// SolutionApplication rows, so an updated application appears as its solution row rather
        /// than as its Base.
        /// </summary>
        public static AlfaRefArray GetToBeApplications(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            AlfaSql sq = new AlfaSql("SolutionApplication", "", "");
            sq.Where = "(AND Project = '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds.GetRowsReferences();
        }
        /// <summary>
        /// Applies the same filter as the overload above but returns the dataset. The caller's
        /// property list and sort order are passed straight to the query.
        /// </summary>
        public static AlfaDataSet GetToBeApplications(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef, string aShowProps, string aSortProps)
        {
            AlfaSql sq = new AlfaSql("SolutionApplication", aShowProps, aSortProps);
            sq.Where = "(AND Project = '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds;
        }
        /// <summary>
        /// Same filter for SolutionComponent rows.
        /// </summary>
        public static AlfaRefArray GetToBeComponents(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            AlfaSql sq = new AlfaSql("SolutionComponent", "", "");
            sq.Where = "(AND Project = '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds.GetRowsReferences();
        }
        /// <summary>
        /// Same filter for SolutionPeripheral rows.
        /// </summary>
        public static AlfaRefArray GetToBePeripherals(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            AlfaSql sq = new AlfaSql("SolutionPeripheral", "", "");
            sq.Where = "(AND Project = '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds.GetRowsReferences();
        }
        /// <summary>
        /// Same filter for SolutionDevice rows.
        /// </summary>
        public static AlfaRefArray GetToBeDevices(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            AlfaSql sq = new AlfaSql("SolutionDevice", "", "");
            sq.Where = "(AND Project = '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds.GetRowsReferences();
        }
        /// <summary>
        /// Passes the inventory class and its matching solution class as a pair to
        /// GetToBeInvetoryObjects.
        /// </summary>
        public static AlfaRefArray GetToBeInventoryApplications(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            return GetToBeInvetoryObjects(aCntx, aSolRef, "Application", "SolutionApplication");
        }
        public static AlfaRefArray GetToBeInventoryComponents(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            return GetToBeInvetoryObjects(aCntx, aSolRef, "Component", "SolutionComponent");
        }
        public static AlfaRefArray GetToBeInventoryPeripherals(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            return GetToBeInvetoryObjects(aCntx, aSolRef, "Peripheral", "SolutionPeripheral");
        }
        /// <summary>
        /// Returns inventory objects of anObjClass, not solution rows, and uses two joined queries.
        /// The first finds objects named as InventoryObject by non-deleted solution rows of this
        /// project. The second finds objects that are the Base of non-deleted rows flagged
        /// Updating. Both results are merged into one list.
        /// </summary>
        private static AlfaRefArray GetToBeInvetoryObjects(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef, string anObjClass, string aSolObjClass)
        {
            AlfaSql sq = null;

            sq = new AlfaSql(anObjClass, "", "");
            // The joins link each object to its solution row and that row to its Project, so the
            // Where clause can filter on Project.RefStr.
            sq.Join = " INNERJOIN " + aSolObjClass + " ON " + aSolObjClass + ".InventoryObject = " + anObjClass + ".REFSTR\r\n" + " INNERJOIN Project ON " + aSolObjClass + ".Project = Project.REFSTR\r\n";
            // Unlike the simpler queries, the solution reference is inserted through ToSqlString
            // rather than wrapped in quotes.
            sq.Where = "(AND  (OR " + aSolObjClass + ".Deleted IS NULL " + aSolObjClass + ".Deleted = 0) Project.RefStr = " + aSolRef.ToSqlString() + ")";
            AlfaDataSet ds1 = aCntx.GetDataSet(sq);

            sq = new AlfaSql(anObjClass, "", "");
            sq.Join = " INNERJOIN " + aSolObjClass + " ON " + aSolObjClass + ".Base = " + anObjClass + ".REFSTR\r\n" + " INNERJOIN Project ON " + aSolObjClass + ".Project = Project.REFSTR\r\n";
            sq.Where = "(AND " + aSolObjClass + ".Updating = 1  (OR " + aSolObjClass + ".Deleted IS NULL " + aSolObjClass + ".Deleted = 0) Project.RefStr = " + aSolRef.ToSqlString() + ")";
            AlfaDataSet ds2 = aCntx.GetDataSet(sq);

            // The second result is appended to the first. An object found by both queries would
            // then appear twice, which RemoveDuplications below collapses to one entry.
            ds1.AddDataSet(ds2, false);

            AlfaRefArray refs = ds1.GetRowsReferences();
            refs.RemoveDuplications();
            return refs;
        }
        /// <summary>
        /// Builds a map from each original object to the solution row that updates it. It works
        /// pairwise over two comma lists, for example "Application,Component" with
        /// "SolutionApplication,SolutionComponent".
        /// </summary>
        private static Dictionary<AlfaReference, AlfaReference> GetUpdatingObjectsDictionary(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef, string anObjClasses, string aSolObjClasses)
        {
            Dictionary<AlfaReference, AlfaReference> objDic = new Dictionary<AlfaReference, AlfaReference>();
            QuanoLix.AlfaStrArray objs = AlfaStrArray.FromCommaString(anObjClasses);
            QuanoLix.AlfaStrArray solObjs = AlfaStrArray.FromCommaString(aSolObjClasses);
            // An empty list, or lists of different lengths such as two classes against one
            // solution class, raises an exception before any query runs.
            if (objs.Count == 0 || objs.Count != solObjs.Count)
            {
                throw new QuanoLix.AlfaSolutionException("GetUpdatingObjectsDictionary: Invalid class lists");
            }
            for (int i = 0; i < objs.Count; i++)
            {
                string objClass = objs[i];
                string solObjClass = solObjs[i];

                AlfaSql sq = null;
                // The same string serves as the selected column and as the key for reading it back
                // with GetReference.
                string fields = solObjClass + ".REFSTR";

                sq = new AlfaSql(objClass, fields, "");
                sq.Join = " INNERJOIN " + solObjClass + " ON " + solObjClass + ".Base = " + objClass + ".REFSTR\r\n" + " INNERJOIN Project ON " + solObjClass + ".Project = Project.REFSTR\r\n";
                sq.Where = "(AND " + solObjClass + ".Updating = 1  (OR " + solObjClass + ".Deleted IS NULL " + solObjClass + ".Deleted = 0) Project.RefStr = " + aSolRef.ToSqlString() + ")";
                AlfaDataSet ds = aCntx.GetDataSet(sq);

                if (!AlfaDataSet.IsNullOrEmpty(ds))
                {
                    for (int j = 0; j < ds.Count; j++)
                    {
                        AlfaReference origRef = ds[j].Reference;
                        AlfaReference updatedRef = ds.GetReference(j, fields);
                        // The indexer overwrites existing keys, so if two updating rows share one
                        // Base, the later row wins.
                        objDic[origRef] = updatedRef;
                    }
                }
            }
            return objDic;
        }
        /// <summary>
        /// Returns the references of non-deleted SolutionInformationFlow rows, with a missing
        /// Deleted value counted as kept.
        /// </summary>
        public static AlfaRefArray GetToBeConnections(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            AlfaSql sq = new AlfaSql("SolutionInformationFlow", "");
            sq.Where = "(AND Project = '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds.GetRowsReferences();
        }
        /// <summary>
        /// Applies the same filter as GetToBeConnections but returns the named properties. Base is
        /// included so callers can relate each planned flow to the original it updates. The dataset
        /// is returned without revision or added owner columns.
        /// </summary>
        public static AlfaDataSet GetToBeConnectionsDataSet(IAlfaContext aCntx, QuanoLix.AlfaReference aSolRef)
        {
            AlfaSql sq = new AlfaSql("SolutionInformationFlow", "ID,Name,Version,From,To,FromOwner,ToOwner,Base");
            sq.Where = "(AND Project = '" + aSolRef + "' (OR Deleted = 0 Deleted IS NULL))";
            AlfaDataSet ds = aCntx.GetDataSet(sq);
            return ds;
        }
    }
}
