/*
 * Moves a planned solution into the inventory and records each step in a text protocol stored on
 * the solution. CheckInSolution locks the solution. It first creates empty inventory Component and
 * StandardPlatform instances for solution objects that are not deleted and not flagged Updating.
 * It then retires the inventory counterparts of deleted solution objects, and creates or updates
 * the inventory objects for each type in a fixed order, ending with routed services. A Hashtable
 * shared by every helper maps each solution object reference to its inventory instance. Later
 * steps, such as a local component's Component relation or an application's routed services, use
 * it to point references at the inventory objects, so the order of the phases matters.
 */
namespace ITPlanSolution
{
    /***************************************************************************/
    /*                                                                         */
    /* Namespaces                                                              */
    /*                                                                         */
    /***************************************************************************/
    using System;
    using System.Collections;
    using QuanoLix;
    using AlfaCore;

    /// <summary>
    /// Class managing updates of the inventory from a solution.
    /// </summary>
    public partial class ArchitecturePlanManager
    {
        /// <summary>
        /// Updates the inventory from a solution.
        /// </summary>
        /// <param name="aCntx">IAlfaContext.</param>
        /// <param name="aSolRef">AlfaReference to solution.</param>
        public static void CheckInSolution(IAlfaContext aCntx, AlfaReference aSolRef)
        {
            // Maps a solution object reference to the inventory instance that stands for it,
            // whether newly created or retired. Every helper below reads or fills this table.
            Hashtable aHash = new Hashtable();

            // Collects one line per action taken or problem found. At the end it is joined with
            // ToText and written to the solution's CheckInProtocol.
            AlfaStrArray protocol = new AlfaStrArray();
            string headertext = "";
            AlfaSql aSql = null;
            AlfaDataSet aDS = null;
            AlfaDataSet aArrDS = null;
            AlfaDataSet aConnDS = null;

            /*Get the solution and use it locked*/
            AlfaInstance aSol = aCntx.GetInstanceForUpdate(aSolRef);
            // Every inventory instance created during the check-in gets the solution's mandates,
            // so access rights carry over.
            int mandates = aSol.Mandates;

            // Phase 1: create blank inventory components up front for solution components that are
            // neither deleted nor flagged Updating, so that their inventory instances are in aHash
            // before any later phase looks them up.
            aSql = new AlfaSql("SolutionComponent", "Name,Version");
            // The solution reference is written into the query text. Rows where Deleted or
            // Updating is NULL count the same as 0.
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0) (OR Updating IS NULL Updating = 0) )";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaReference aRef = aDS[i].Reference;
                AlfaInstance aNew = aCntx.CreateInstance("Component");
                // A failed creation throws and ends the whole check-in, so CheckInStatus is not
                // set further down.
                if (aNew == null)
                    throw new AlfaSolutionException(SolTr.Translate("A new component cannot be created."));
                aNew.Mandates = mandates;
                // Hashtable.Add throws on a key that is already present, so each solution
                // reference may enter the table through Add only once.
                aHash.Add(aRef, aNew);
            }

            // Same pre-creation for standard platforms, under the same filter.
            aSql = new AlfaSql("SolutionStandardPlatform", "Name,Version");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0) (OR Updating IS NULL Updating = 0) )";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaReference aRef = aDS[i].Reference;
                AlfaInstance aNew = aCntx.CreateInstance("StandardPlatform");
                if (aNew == null)
                    throw new AlfaSolutionException(SolTr.Translate("A new standard platform cannot be created."));
                aNew.Mandates = mandates;
                aHash.Add(aRef, aNew);
            }

            // Phase 2: retire. Only solution objects marked Deleted = 1 are read, so none of them
            // overlaps the rows pre-created above.
            aSql = new AlfaSql("SolutionApplication", "Base,Name,Version,EndDate");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                // Base points at the inventory object this solution object came from. An empty
                // Base means the object was only ever planned, so there is nothing to retire.
                AlfaReference aBaseRef = aDS.GetReference(i, "Base");
                // The && stops before RetireInventoryObject when Base is empty. A null result
                // means the helper already logged why nothing changed, so no header line is added.
                if ((!aBaseRef.IsEmpty) && (RetireInventoryObject(aCntx, protocol, aHash, aDS[i].Reference, aBaseRef) != null))
                {
                    // The log line shows Name, Version and the new EndDate joined by spaces.
                    headertext = SolTr.Translate("A new retire date has been set for the application") + ": " + aDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }

            // Deleted solution components are retired the same way as applications.
            aSql = new AlfaSql("SolutionComponent", "Base,Name,Version,EndDate");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaReference aBaseRef = aDS.GetReference(i, "Base");
                if ((!aBaseRef.IsEmpty) && (RetireInventoryObject(aCntx, protocol, aHash, aDS[i].Reference, aBaseRef) != null))
                {
                    headertext = SolTr.Translate("A new retire date has been set for the component") + ": " + aDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }

            // Information flows carry owner and endpoint columns, and ReviseConnectionDataSet is
            // given the data set before its rows are read. The same call is made on the active
            // flows further down.
            aSql = new AlfaSql("SolutionInformationFlow", "Base,Name,FromOwner,From,ToOwner,To,EndDate");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            aDS = aCntx.GetDataSet(aSql);
            ReviseConnectionDataSet(aCntx, aDS);
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaReference aBaseRef = aDS.GetReference(i, "Base");
                if ((!aBaseRef.IsEmpty) && (RetireInventoryObject(aCntx, protocol, aHash, aDS[i].Reference, aBaseRef) != null))
                {
                    // Flows have no Version column, so only Name and EndDate are logged.
                    headertext = SolTr.Translate("A new retire date has been set for the information flow") + ": " + aDS.GetCombinedString(i, "Name,EndDate", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }

            // Deleted peripherals: same retire pattern.
            aSql = new AlfaSql("SolutionPeripheral", "Base,Name,Version,EndDate");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaReference aBaseRef = aDS.GetReference(i, "Base");
                if ((!aBaseRef.IsEmpty) && (RetireInventoryObject(aCntx, protocol, aHash, aDS[i].Reference, aBaseRef) != null))
                {
                    headertext = SolTr.Translate("A new retire date has been set for the peripheral") + ": " + aDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }
        
            // Deleted devices: same retire pattern.
            aSql = new AlfaSql("SolutionDevice", "Base,Name,Version,EndDate");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaReference aBaseRef = aDS.GetReference(i, "Base");
                if ((!aBaseRef.IsEmpty) && (RetireInventoryObject(aCntx, protocol, aHash, aDS[i].Reference, aBaseRef) != null))
                {
                    headertext = SolTr.Translate("A new retire date has been set for the device") + ": " + aDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }
            
            // Deleted standard platforms: same retire pattern.
            aSql = new AlfaSql("SolutionStandardPlatform", "Base,Name,Version,EndDate");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' Deleted = 1)";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                AlfaReference aBaseRef = aDS.GetReference(i, "Base");
                if ((!aBaseRef.IsEmpty) && (RetireInventoryObject(aCntx, protocol, aHash, aDS[i].Reference, aBaseRef) != null))
                {
                    headertext = SolTr.Translate("A new retire date has been set for the standard platform") + ": " + aDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }
            
            // Phase 3: business data. There is no Deleted or Updating filter here, so every
            // business data row in the project becomes a new inventory object.
            aSql = new AlfaSql("SolutionBusinessData", "Name,Version");
            aSql.Where = "Project Contains '" + aSolRef + "'";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                // The helper registers the new instance in aHash, so later relation copies can
                // redirect references to business data.
                AlfaInstance aNew = CreateNewInventoryBusinessData(aCntx, aHash, aDS[i].Reference);
                if (aNew != null)
                {
                    // Two relations link both ways: the inventory object points back to the
                    // solution through Project, and the solution object points to its inventory
                    // object through InventoryObject.
                    aCntx.AddRelation(aNew.Reference, "Project", aSolRef);
                    aCntx.AddRelation(aDS[i].Reference, "InventoryObject", aNew.Reference);
                    headertext = SolTr.Translate("New business data has been added to the inventory") + ": " + aDS.GetCombinedString(i, "Name,Version", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }
            
            // Phase 4: active components. Updating picks the path: true updates the existing
            // inventory object, false creates a new one. Components run before applications, so
            // local components can find them in aHash.
            aSql = new AlfaSql("SolutionComponent", "Name,Version,StartDate,EndDate,ICTObject,Updating");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0))";
            aArrDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aArrDS.Count; i++)
            {
                if (aArrDS.GetBool(i, "Updating"))
                {
                    if (UpdateInventoryComponent(aCntx, protocol, aHash, aArrDS[i].Reference) != null)
                    {
                        headertext = SolTr.Translate("The component is updated in the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
                else
                {
                    // The new component gets the solution's mandates, like the pre-created
                    // instances.
                    AlfaInstance aNewComponent = CreateNewInventoryComponent(aCntx, aHash, aArrDS[i].Reference, mandates);
                    if (aNewComponent != null)
                    {
                        aCntx.AddRelation(aNewComponent.Reference, "Project", aSolRef);
                        aCntx.AddRelation(aArrDS[i].Reference, "InventoryObject", aNewComponent.Reference);
                        headertext = SolTr.Translate("A new component has been added to the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
            };

            // Application rows go into aDS, and every later query uses aArrDS or aConnDS instead.
            // As a result aDS still holds these rows, including RoutedServices, when the
            // routed-service loop near the end reads it.
            aSql = new AlfaSql("SolutionApplication", "Name,Version,StartDate,EndDate,ICTObject,Updating,RoutedServices");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0))";
            aDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aDS.Count; i++)
            {
                if (aDS.GetBool(i, "Updating"))
                {
                    // The update path logs only when the helper returns an instance. A null result
                    // adds no header line.
                    if (UpdateInventoryApplication(aCntx, protocol, aHash, aDS[i].Reference) != null)
                    {
                        headertext = SolTr.Translate("The application has been updated in the inventory") + ": " + aDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
                else
                {
                    // Creates the application with its local components and platform, as
                    // CreateNewInventoryApplication below shows, and registers it in aHash.
                    AlfaInstance aNewApp = CreateNewInventoryApplication(aCntx, aHash, aDS[i].Reference, mandates);
                    if (aNewApp != null)
                    {
                        aCntx.AddRelation(aNewApp.Reference, "Project", aSolRef);
                        aCntx.AddRelation(aDS[i].Reference, "InventoryObject", aNewApp.Reference);
                        headertext = SolTr.Translate("A new application has been added to the inventory") + ": " + aDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
            }
            
            // Active peripherals: the same update-or-create choice as components.
            aSql = new AlfaSql("SolutionPeripheral", "Name,Version,StartDate,EndDate,Updating");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0))";
            aArrDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aArrDS.Count; i++)
            {
                if (aArrDS.GetBool(i, "Updating"))
                {
                    if (UpdateInventoryPeripheral(aCntx, protocol, aHash, aArrDS[i].Reference) != null)
                    {
                        headertext = SolTr.Translate("The peripheral is updated in the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
                else
                {
                    AlfaInstance aNewPeriph = CreateNewInventoryPeripheral(aCntx, aHash, aArrDS[i].Reference, mandates);
                    if (aNewPeriph != null)
                    {
                        aCntx.AddRelation(aNewPeriph.Reference, "Project", aSolRef);
                        aCntx.AddRelation(aArrDS[i].Reference, "InventoryObject", aNewPeriph.Reference);
                        headertext = SolTr.Translate("A new peripheral has been added to the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
            }
            
            // Active devices: the same update-or-create choice.
            aSql = new AlfaSql("SolutionDevice", "Name,Version,StartDate,EndDate,Updating");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0))";
            aArrDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aArrDS.Count; i++)
            {
                if (aArrDS.GetBool(i, "Updating"))
                {
                    if (UpdateInventoryDevice(aCntx, protocol, aHash, aArrDS[i].Reference) != null)
                    {
                        headertext = SolTr.Translate("The device is updated in the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
                else
                {
                    AlfaInstance aNewDevice = CreateNewInventoryDevice(aCntx, aHash, aArrDS[i].Reference, mandates);
                    if (aNewDevice != null)
                    {
                        aCntx.AddRelation(aNewDevice.Reference, "Project", aSolRef);
                        aCntx.AddRelation(aArrDS[i].Reference, "InventoryObject", aNewDevice.Reference);
                        headertext = SolTr.Translate("A new device has been added to the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
            }
            
            // Active standard platforms: the same update-or-create choice.
            aSql = new AlfaSql("SolutionStandardPlatform", "Name,Version,StartDate,EndDate,Updating");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0))";
            aArrDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aArrDS.Count; i++)
            {
                if (aArrDS.GetBool(i, "Updating"))
                {
                    if (UpdateInventoryStandardPlatform(aCntx, protocol, aHash, aArrDS[i].Reference) != null)
                    {
                        headertext = SolTr.Translate("The standard platform is updated in the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
                else
                {
                    AlfaInstance aNewStdPlatform = CreateNewInventoryStandardPlatform(aCntx, aHash, aArrDS[i].Reference, mandates);
                    if (aNewStdPlatform != null)
                    {
                        aCntx.AddRelation(aNewStdPlatform.Reference, "Project", aSolRef);
                        aCntx.AddRelation(aArrDS[i].Reference, "InventoryObject", aNewStdPlatform.Reference);
                        headertext = SolTr.Translate("A new standard platform has been added to the inventory") + ": " + aArrDS.GetCombinedString(i, "Name,Version,EndDate", " ", true);
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
            }
            
            // Information flows run after all object types above, so aHash already holds the
            // inventory instances created or updated for them.
            aSql = new AlfaSql("SolutionInformationFlow", "Updating,Name,From,To,FromOwner,ToOwner");
            aSql.Where = "(AND Project Contains '" + aSolRef + "' (OR Deleted IS NULL Deleted = 0))";
            aConnDS = aCntx.GetDataSet(aSql);
            ReviseConnectionDataSet(aCntx, aConnDS);
            for (int i = 0; i < aConnDS.Count; i++)
            {
                if (aConnDS.GetBool(i, "Updating"))
                {
                    if (UpdateInventoryInformationFlow(aCntx, protocol, aHash, aConnDS[i].Reference) != null)
                    {
                        // Only the flow's Name is logged, since the query has no Version or
                        // EndDate.
                        headertext = SolTr.Translate("The information flow is updated in the inventory") + ": " + aConnDS.GetString(i, "Name");
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
                else
                {
                    AlfaInstance aNewConn = CreateNewInventoryInformationFlow(aCntx, aHash, aConnDS[i].Reference, mandates);
                    if (aNewConn != null)
                    {
                        aCntx.AddRelation(aNewConn.Reference, "Project", aSolRef);
                        aCntx.AddRelation(aConnDS[i].Reference, "InventoryObject", aNewConn.Reference);
                        headertext = SolTr.Translate("A new information flow has been added to the inventory") + ": " + aConnDS.GetString(i, "Name");
                        ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                    }
                }
            }
            
            // Business supports are handled by a separate helper, which receives the same hash,
            // protocol and mandates.
            CheckInBusinessSupports(aCntx, aHash, aSolRef, protocol, mandates);
            
            // Functional modules are read without a Deleted filter. Unlike the types above, no
            // Project or InventoryObject relation is added here.
            aSql = new AlfaSql("SolutionFunctionalModule", "Name");
            aSql.Where = "Project Contains '" + aSolRef + "'";
            aArrDS = aCntx.GetDataSet(aSql);
            for (int i = 0; i < aArrDS.Count; i++)
            {
                if (CreateNewInventoryFunctionalModule(aCntx, aHash, aArrDS[i].Reference) != null)
                {
                    headertext = SolTr.Translate("A new functional module has been added to the inventory") + ": " + aArrDS.GetCombinedString(i, "Name", " ", true);
                    ((System.Collections.Generic.List<string>)protocol).Add(headertext);
                }
            }

            // Map routed services for applications
            for (int i = 0; i < aDS.Count; i++)
            {
                // The Hashtable indexer returns null for a missing key. An application that went
                // through neither create nor update into aHash is skipped.
                AlfaInstance aNewApp = (AlfaInstance)aHash[aDS[i].Reference];
                if (aNewApp != null)
                {
                    // Routed services are read from the application's solution row, not from the
                    // inventory instance.
                    AlfaRefArray oldRoutedServices = aDS.GetRefArray(i, "RoutedServices");
                    for (int j = 0; j < oldRoutedServices.Count; j++)
                    {
                        // If a routed service was itself checked in, the relation points at its
                        // inventory instance. Otherwise the original reference is kept. For
                        // example, with services S1 and S2 where only S1 is in aHash, the new
                        // application gets the inventory copy of S1 and the original S2.
                        AlfaInstance aNewService = (AlfaInstance)aHash[oldRoutedServices[j]];
                        if (aNewService != null)
                            aCntx.AddRelation(aNewApp, "RoutedServices", aNewService);
                        else
                            aCntx.AddRelation(aNewApp.Reference, "RoutedServices", oldRoutedServices[j]);
                    }                    
                }
            }
            
            /*Mark the solution as checked in*/
            aSol.PutValue("CheckInStatus", "CheckedIn");
            /*Save the protocol*/
            aCntx.PutValue(aSol, "CheckInProtocol", protocol.ToText());
        }                     
        
        /// <summary>
        /// Retires an inventory object.
        /// </summary>
        /// <param name="aCntx">AlfaContext.</param>
        /// <param name="protocol">Protocol string array.</param>
        /// <param name="aHash">HashTable to remember hashed objects.</param>
        /// <param name="aSolObj">Reference to solution object.</param>
        /// <param name="anInvObj">Reference to inventory object.</param>
        /// <returns>The retired inventory instance, or null.</returns>
        private static AlfaInstance RetireInventoryObject(IAlfaContext aCntx,
            AlfaStrArray protocol, System.Collections.Hashtable aHash,
            AlfaReference aSolObj, AlfaReference anInvObj)
        {
            // Looked up once per call. It is only compared against, never written: this method
            // changes EndDate, not ObjectState.
            string retiredstatename = ObjectStateManager.GetRetiredStateName(aCntx);

            // Uses the class's own two-argument GetInstanceForUpdate, which may return null. A
            // missing solution object is logged and yields null, so the caller adds no header.
            AlfaInstance aSolInst = GetInstanceForUpdate(aCntx, aSolObj);
            if (aSolInst == null)
            {
                string msg = SolTr.Translate("The solution object does not exist.");
                ((System.Collections.Generic.List<string>)protocol).Add(msg);
                return null;
            }

            // The inventory object named by Base may be gone. That case is logged with the
            // solution object's name and version.
            AlfaInstance anInvInst = GetInstanceForUpdate(aCntx, anInvObj);
            if (anInvInst == null)
            {
                string msg = SolTr.Translate("The object does not exist") + ": " + aCntx.GetStrValue(aSolInst, "Name") + aCntx.GetStrValue(aSolInst, "Version");
                ((System.Collections.Generic.List<string>)protocol).Add(msg);
                return null;
            }
            else if (aCntx.GetStrValue(anInvInst, "ObjectState", false) == retiredstatename)
            {
                // An object already in the retired state is not retired again and is not put in
                // aHash.
                string msg = SolTr.Translate("The object has already been assigned a retired state") + ": " + aCntx.GetStrValue(aSolInst, "Name") + aCntx.GetStrValue(aSolInst, "Version");
                ((System.Collections.Generic.List<string>)protocol).Add(msg);
                return null;
            }

            // The old inventory EndDate must be read before it is overwritten. Swapping the order
            // would save the new date into SavedEndDate.
            DateTime ed = aCntx.GetDateTimeValue(anInvInst, "EndDate");
            // The inventory object's end date takes the date planned in the solution.
            aCntx.PutValue(anInvInst, "EndDate", aCntx.GetDateTimeValue(aSolInst, "EndDate"));
            // The displaced end date is kept on the solution object under SavedEndDate.
            aCntx.PutValue(aSolInst, "SavedEndDate", ed);

            // The indexer overwrites rather than throwing as Add would. It maps the deleted
            // solution object to the existing inventory instance, so later lookups in aHash
            // resolve to that object.
            aHash[aSolObj] = anInvInst;

            // A non-null result tells the caller the end date was changed.
            return anInvInst;
        }


        /// <summary>
        /// Creates a new instance of business data.
        /// </summary>
        /// <param name="aCntx">AlfaContext</param>
        /// <param name="aHash">Hash table storing all old and new instances.</param>
        /// <param name="aSolDataRef">Reference to the business data instance in the solution.</param>
        /// <returns>Reference to the new business data instance.</returns>
        private static AlfaInstance CreateNewInventoryBusinessData(IAlfaContext aCntx, System.Collections.Hashtable aHash, AlfaReference aSolDataRef)
        {
            AlfaModelSource aModelSource = aCntx.ModelSource;
            // The solution object is locked because CopyLifeCycle and the copy helper work on it.
            AlfaInstance aSolInst = aCntx.GetInstanceForUpdate(aSolDataRef);
            // The inventory key check runs before anything is created.
            CheckInventoryUniqueKey(aCntx, "BusinessData", aSolInst);

            // Creation failure throws instead of returning null, so callers only ever receive an
            // instance or an exception.
            AlfaInstance aNewInst = aCntx.CreateInstance("BusinessData");
            if (aNewInst == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot create the new business data."));
            // The business data content is copied by reference from the solution object to the new
            // inventory object, followed by its life cycle.
            BusinessObjectManager.CopyBusinessData(aCntx, aSolDataRef, aNewInst.Reference);
            CopyLifeCycle(aCntx, aSolInst, aNewInst);
            // Add throws if this solution reference is already in aHash.
            aHash.Add(aSolDataRef, aNewInst);
            return aNewInst;
        }


        /// <summary>
        /// Creates a new instance of application.
        /// </summary>
        /// <param name="aCntx">AlfaContext.</param>
        /// <param name="aHash">Hash table used to remember old and new instance relationships.</param>
        /// <param name="aSolAppRef">Reference to solution instance of Application.</param>
        /// <param name="aMandates">Mandates bitset to give to the new instance.</param>
        /// <returns>Reference to the new instance.</returns>
        private static AlfaInstance CreateNewInventoryApplication(IAlfaContext aCntx,  System.Collections.Hashtable aHash, AlfaReference aSolAppRef, int aMandates)
        {
            AlfaModelSource aModelSource = aCntx.ModelSource;
            // New inventory applications start in the plan state, which is set further down.
            string objectstate = ObjectStateManager.GetPlanStateName(aCntx);
            AlfaInstance aSolInst = aCntx.GetInstanceForUpdate(aSolAppRef);
            // Runs before the instance is created, as for business data.
            CheckInventoryUniqueKey(aCntx, "Application", aSolInst);

            AlfaInstance aNewInst = aCntx.CreateInstance("Application");
            if (aNewInst == null)
                throw new AlfaSolutionException(SolTr.Translate("Cannot create the new application."));
            // Mandates are set right after creation, before any copying.
            aNewInst.Mandates = aMandates;

            /* Copy artifact properties */
            // Save the status first because the status should be initial, not planned.
            string oldstatus = aCntx.GetStrValue(aNewInst, "Status", false);
            // Copying artifact properties also overwrites Status, which the next line puts back to
            // the new instance's own value.
            SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(aSolInst, aNewInst, true);
            aCntx.PutValue(aNewInst, "Status", oldstatus);

            /* Copy attributes */
            aModelSource.CopyInstance(aSolInst, aNewInst, "Version,ShortName,StartDate,EndDate,Stereotype");
            // A second attribute group: the ICT object, domain, processes and products.
            aModelSource.CopyInstance(aSolInst, aNewInst, "ICTObject,Domain,Processes,Products");

            aNewInst.PutValue("ObjectState", objectstate);
            // A VariantOf relation to the base is added only when the solution application is
            // flagged Variant and has a Base. Either condition failing leaves the new application
            // without one.
            bool variant = aCntx.GetBoolValue(aSolInst, "Variant");
            AlfaReference aBaseApp = aCntx.GetRefValue(aSolInst, "Base");
            if (variant && !aBaseApp.IsEmpty)
                aCntx.AddRelation(aNewInst.Reference, "VariantOf", aBaseApp);

            // The application is registered before its local components, so aHash already maps it
            // when the relation helpers below run.
            aHash.Add(aSolAppRef, aNewInst);

            /* Local component */
            AlfaRefArray aMappedRefs = new AlfaRefArray();
            // Collects the application and each of its local components. The full list is handed
            // to CopySolution2InventoryTechServiceMapping at the end.
            aMappedRefs.Add(aSolAppRef);
            // Local components come from ApplicationManager as references and are wrapped so their
            // instances can be loaded in one step.
            AlfaInstRefArray aLocCompRefArr = new AlfaInstRefArray(ApplicationManager.GetLocalComponents(aCntx, aSolInst.Reference));

            // Loads the instances behind the references.
            aModelSource.GetActualInstances(aLocCompRefArr);
            // Drops references whose instance could not be loaded, so .Instance in the loop below
            // is never null.
            aLocCompRefArr.RemoveNullInstances();
            AlfaInstArray aSolLCompArr = new AlfaInstArray();
            AlfaInstArray aNewLCompArr = new AlfaInstArray();

            // Each local component gets a new inventory LocalComponent. The solution and new
            // instances go into two lists at the same index, so index i in one always matches
            // index i in the other.
            for (int i = 0; i < aLocCompRefArr.Count; i++)
            {
                AlfaInstance aSolLCompInst = aLocCompRefArr[i].Instance;
                AlfaInstance aNewLCompInst = aCntx.CreateInstance("LocalComponent");
                if (aNewLCompInst == null)
                    throw new AlfaSolutionException(SolTr.Translate("Cannot create the new local component."));
                aSolLCompArr.Add(aSolLCompInst);
                aNewLCompArr.Add(aNewLCompInst);

                /*Remember Hashing*/
                aHash.Add(aSolLCompInst.Reference, aNewLCompInst);
                // Each local component's solution reference joins the mapped list used for
                // technical service mapping.
                aMappedRefs.Add(aSolLCompInst.Reference);


                /*Copy Artifact Properties*/
                ArtifactManager.CopyArtifactProperties(aCntx, aSolLCompInst, aNewLCompInst, true);


                /*Copy Attributes*/
                aModelSource.CopyInstance(aSolLCompInst, aNewLCompInst, "Stereotype,ShortName,Version,StartDate,EndDate");
                // Second attribute group: standard, visibility, layer, tier, platform assignment
                // and type.
                aModelSource.CopyInstance(aSolLCompInst, aNewLCompInst, "Standard,Visible,Layer,Tier,StandardPlatform,Type,AssignedPlatforms");

                /*Copy Relationships - new semantic*/
                aNewLCompInst.PutValue("Owner", aNewInst.Reference);
                // A local component may point at a component. If that component was checked in
                // earlier, aHash redirects the reference to its inventory instance. For example, a
                // solution component C with an inventory copy C' yields Component = C'. A
                // component not in aHash is kept as it is.
                AlfaReference aComponentRef = aCntx.GetRefValue(aSolLCompInst, "Component");
                if (!aComponentRef.IsEmpty)
                {
                    AlfaInstance aHashInst = (AlfaInstance)aHash[aComponentRef];
                    if (aHashInst != null) // It means that there is a component in the solution that gets mapped to this new local component
                        aComponentRef = aHashInst.Reference;
                    // The component link is written both as a relation through the model source
                    // and as the Component value on the new local component.
                    aModelSource.AddRelation(aNewLCompInst.Reference, "Component", aComponentRef);
                    aNewLCompInst.PutValue("Component", aComponentRef);
                }

                // The life cycle is copied per local component, as for the application itself at
                // the end.
                CopyLifeCycle(aCntx, aSolLCompInst, aNewLCompInst);

                /*Copy Relationships*/
                CopySolution2InventoryTechnicalServices(aCntx, aHash, aSolLCompInst, aNewLCompInst);
                // The empty last argument is passed the same way for the application at the end.
                CopySolution2InventoryBusinessData(aCntx, aHash, aSolLCompInst, aNewLCompInst, "");
                CopySolution2InventoryBusinessServices(aCntx, aHash, aSolLCompInst, aNewLCompInst);
            }
            // The lists are index-aligned, so each solution local component is paired with its own
            // new copy. Because the rescan starts only after the loop, every sibling local
            // component is already in aHash.
            for (int i = 0; i < aSolLCompArr.Count; i++) // Rescan after all local components are collected
                RescanAssignedComponents(aCntx, aSolLCompArr[i], aNewLCompArr[i], aHash);
            
            /* Platform copy */
            AlfaReference aSolPlatformRef = aCntx.GetRefValue(aSolInst, "Platform");
            // A platform is copied only when the solution application has one. The new Platform is
            // related to the new application but is not put in aHash.
            if (!aSolPlatformRef.IsEmpty)
            {
                AlfaInstance aSolPlatform = aCntx.GetInstance(aSolPlatformRef);
                AlfaInstance aNewPlatformInst = aCntx.CreateInstance("Platform");
                // Only Name, PlatformTemplate and ConsistsOf are copied to the new platform.
                aModelSource.CopyInstance(aSolPlatform, aNewPlatformInst, "Name,PlatformTemplate,ConsistsOf");
                aModelSource.AddRelation(aNewInst, "Platform", aNewPlatformInst);
            }

            /*Copy Relationships*/
            CopyLifeCycle(aCntx, aSolInst, aNewInst);
            // The application-level relation copies run after all local components exist, so
            // references to them can be resolved through aHash.
            CopySolution2InventoryBusinessData(aCntx, aHash, aSolInst, aNewInst, "");
            CopySolution2InventoryBusinessServices(aCntx, aHash, aSolInst, aNewInst);
            // Technical service mappings are copied for the application and all its local
            // components together, using the references gathered in aMappedRefs.
            CopySolution2InventoryTechServiceMapping(aCntx, aMappedRefs, aHash);            
            
            // Also reachable through aHash under the solution application reference, where the
            // routed-service step finds it.
            return aNewInst;
        }
    }
}
