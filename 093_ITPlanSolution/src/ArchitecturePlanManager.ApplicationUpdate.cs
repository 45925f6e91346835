/*
 * Carries a solution application or component and its information flows over into the inventory
 * model. GetTransactionalSolutionFlows collects the flows that touch one application from stored
 * rows and then applies the active transaction's deletes, changes and creations on top of them.
 * TransferSolutionFlows takes such a data set and repoints each flow's ends, owners, interfaces
 * and target service from one side to the other. UpdateInventoryApplication and
 * UpdateInventoryComponent copy a solution object onto its inventory Base, reuse or create
 * inventory local components, delete unmatched ones and finally reset the Dirty flags. Both share
 * the caller's Hashtable, which maps solution references to the inventory instances that replace
 * them; later steps read entries that earlier steps wrote.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public partial class ArchitecturePlanManager
	{
		/// <summary>
		/// Returns the flows of the solution project whose From, To, FromOwner or ToOwner is the
		/// application, plus flows linked to it through interface objects, corrected by the active
		/// transaction; the result may be null when no query or transaction step yields rows.
		/// </summary>
		private static AlfaDataSet GetTransactionalSolutionFlows(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference aFromAppRef)
		{
			// One field list serves both queries and the transactional reload, so every merged row
			// has the same columns.
			string fields = "Base,Deleted,Updating,From,To,FromOwner,ToOwner,SourceInterface,TargetInterface,TargetService";
			AlfaStrArray fieldsArray = AlfaStrArray.FromCommaString(fields);
			// get information flows
			AlfaSql ss = new AlfaSql("SolutionInformationFlow", fields);
			// Prefix-notation filter: the Project must contain the solution and at least one of
			// the four end or owner fields must contain the application.
			ss.Where = "(AND Project Contains '" + aSolRef + "' (OR From Contains '" + aFromAppRef + "' To Contains '" + aFromAppRef + "' FromOwner Contains '" + aFromAppRef + "' ToOwner Contains '" + aFromAppRef + "'))"; 
			AlfaDataSet ds = aCntx.GetDataSet(ss);
			// get information flows of interfaces
			AlfaStrArray  fae = new AlfaStrArray(fieldsArray);
			// The join query needs table-qualified column names, so each field gets the class
			// prefix.
			fae.AddPrefix("SolutionInformationFlow.");
			ss = new AlfaSql("SolutionInformationFlow", fae.ToCommaString());
			ss.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = SolutionInformationFlow.REFSTR";
			// Only interface links with no InterfaceType whose System is the application are
			// taken.
			ss.Where = "(AND InterfaceSystem.InterfaceType IS NULL InterfaceSystem.System = " + aFromAppRef.ToSqlString() + " )";
			AlfaDataSet ds2 = aCntx.GetDataSet(ss);
			if (!AlfaDataSet.IsNullOrEmpty(ds2))
			{
				if (ds == null)
				{
					ds = ds2;
					// When only the join query returned rows, the prefixed column names are reset
					// to the plain field list, matching the columns the first query returns.
					ds.Columns.Set(fieldsArray);
				}
				else
					ds.AddDataSet(ds2, false);
			}
			// get information flows from transaction
			int classid = aCntx.GetClassId("SolutionInformationFlow");
			// The two queries above read stored rows; pending work in the active transaction, if
			// any, is applied on top of them.
			AlfaMemTransaction act = aCntx.ModelSource.GetActiveTransaction();
			if (act != null)
			{
				// delete
				AlfaInstArray ia = act.DeleteInstances;
				// Flows deleted in the transaction drop out of the result.
				for (int i = 0; i < ia.Count; i++)
				{
					AlfaInstance inst = ia[i];
					if (inst.Class.Id == classid)
					{
						// ds is null when no stored flow was found by the two queries above.
						int key = ds == null ? -1 : ds.Rows.IndexOf(inst.Reference);
						if (key != -1)
							ds.Rows.RemoveAt(key);
					}
				}
				AlfaRefArray ra = new AlfaRefArray();
				// changed
				ia = act.ChangedInstances;
				// A changed flow is removed and queued for reload only when it is already in the
				// result, so its row is replaced by current transactional values; changed flows
				// the queries did not return are not added here.
				for (int i = 0; i < ia.Count; i++)
				{
					AlfaInstance inst = ia[i];
					if (inst.Class.Id == classid)
					{
						int key = ds == null ? -1 : ds.Rows.IndexOf(inst.Reference);
						if (key != -1)
						{
							ds.Rows.RemoveAt(key);
							ra.Add(inst.Reference);
						}
					}
				}
				// find all created information flows
				ia = act.CreatedInstances;
				// A created flow is queued when any one of the four fields equals the application;
				// continue stops further checks once one matches.
				for (int i = 0; i < ia.Count; i++)
				{
					AlfaInstance inst = ia[i];
					if (inst.Class.Id == classid)
					{
						// direct base information flow
						if (aCntx.GetRefValue(inst, "From").Equals(aFromAppRef))
						{
							ra.Add(inst.Reference);
							continue;
						}
						if (aCntx.GetRefValue(inst, "FromOwner").Equals(aFromAppRef))
						{
							ra.Add(inst.Reference);
							continue;
						}
						if (aCntx.GetRefValue(inst, "To").Equals(aFromAppRef))
						{
							ra.Add(inst.Reference);
							continue;
						}
						if (aCntx.GetRefValue(inst, "ToOwner").Equals(aFromAppRef))
						{
							ra.Add(inst.Reference);
							continue;
						}
					}
					else
						if (inst.Class.Name == "InterfaceSystem")
					{
						// information flows of interfaces
						if (aCntx.GetRefValue(inst, "System").Equals(aFromAppRef))
						{
							// A newly created interface link for the application contributes its
							// flow, but only when that reference is of the flow class.
							AlfaReference rr = aCntx.GetRefValue(inst, "InformationFlow");
							if (rr.ClassId == classid)
								ra.Add(rr);
						}
					}
				}
				if (ra.Count > 0)
				{
					// The same flow can be queued twice, for example as changed and also through a
					// new interface link, so duplicates are removed and each row is loaded once.
					ra.RemoveDuplications();
					AlfaDataSet ds2s = aCntx.GetTransactionalDataSet(ra, fields, "");
					if (ds == null)
						ds = ds2s;
					else
						ds.AddDataSet(ds2s, false);
				}
			}
			return ds;
		}
		
		/// <summary>
		/// For each flow not flagged Deleted, ends and owners equal to aFromAppRef become
		/// aToAppRef, ends and interfaces that are local components are swapped for their
		/// counterpart across the Base link, and the target service's Service is redirected to its
		/// inventory base or through aServHash.
		/// </summary>
		private static void TransferSolutionFlows(IAlfaContext aCntx, AlfaDataSet ds, AlfaReference aFromAppRef, AlfaReference aToAppRef, Hashtable aServHash)
		{
			AlfaReference aSolAppRef = aFromAppRef;
			// The solution side is whichever reference is not of class Application or Component:
			// if the source is one of those classes, the target is taken as the solution object.
			if(aCntx.GetClassName(aFromAppRef) == "Application" || aCntx.GetClassName(aFromAppRef) == "Component")
				aSolAppRef = aToAppRef;
			// information flows of the application
			AlfaRefArray aComponents = ApplicationManager.GetLocalComponents(aCntx, aSolAppRef);
			AlfaDataSet ds2 = aCntx.GetTransactionalDataSet(aComponents, "Base", "");
			// load all basis artefacts for hash into filter
			AlfaRefArray uraoa = new AlfaRefArray(ds2.Count);
			AlfaRefArray urabi = new AlfaRefArray(ds2.Count);
			// Builds two parallel arrays: uraoa[k] is a solution local component and urabi[k] its
			// Base. Components without a Base are skipped, so the indices stay aligned.
			for(int i = 0; i < ds2.Count; i++)
			{
				AlfaReference lar = ds2.GetReference(i, "Base");
				if(!lar.IsEmpty)
				{
					urabi.Add(lar);
					uraoa.Add(ds2[i].Reference);
				}
			}
			AlfaRefArray uroad = null;
			AlfaRefArray urain = null;
			// Picks the lookup direction. Moving away from the solution, a flow whose From is
			// local component L1 with Base I1 finds L1 at index k in uroad and receives urain[k],
			// which is I1; in the other direction I1 is replaced by L1.
			if(aSolAppRef.Equals(aFromAppRef))
			{
				uroad = uraoa;
				urain = urabi;
			}
			else
			{
				uroad = urabi;
				urain = uraoa;
			}
				
			// update all relations
			for(int i=0; i<ds.Count; i++)
			{				
				AlfaReference ar = ds[i].Reference;
				
				// Rows flagged Deleted are left unchanged.
				if(!ds.GetBool(i, "Deleted"))
				{
					AlfaReference ar1 = ds.GetReference(i, "From");
					// Each relation is changed by removing the old target and then adding the new
					// one.
					if(ar1.Equals(aFromAppRef))
					{
						aCntx.RemoveRelation(ar, "From", ar1);
						aCntx.AddRelation(ar, "From", aToAppRef);
					}
					else
					{
						int rr = uroad.IndexOf(ar1);
						if(rr != -1)
						{
							aCntx.RemoveRelation(ar, "From", ar1);
							aCntx.AddRelation(ar, "From", urain[rr]);
						}
					}
					ar1 = ds.GetReference(i, "To");
					if(ar1.Equals(aFromAppRef))
					{
						aCntx.RemoveRelation(ar, "To", ar1);
						aCntx.AddRelation(ar, "To", aToAppRef);
					}
					else
					{
						int rr = uroad.IndexOf(ar1);
						if(rr != -1)
						{
							aCntx.RemoveRelation(ar, "To", ar1);
							aCntx.AddRelation(ar, "To", urain[rr]);
						}
					}
					// Owners are compared only with the application itself and are not mapped
					// through the component arrays.
					ar1 = ds.GetReference(i, "FromOwner");
					if(ar1.Equals(aFromAppRef))
					{
						aCntx.RemoveRelation(ar, "FromOwner", ar1);
						aCntx.AddRelation(ar, "FromOwner", aToAppRef);
					}
					ar1 = ds.GetReference(i, "ToOwner");
					if(ar1.Equals(aFromAppRef))
					{
						aCntx.RemoveRelation(ar, "ToOwner", ar1);
						aCntx.AddRelation(ar, "ToOwner", aToAppRef);
					}
					// Interfaces are mapped only through the component arrays; an interface not
					// found there keeps its value.
					ar1 = ds.GetReference(i, "SourceInterface");
					if(!ar1.IsEmpty)
					{
						int rr = uroad.IndexOf(ar1);
						if(rr != -1)
						{
							aCntx.RemoveRelation(ar, "SourceInterface", ar1);
							aCntx.AddRelation(ar, "SourceInterface", urain[rr]);
						}
					}
					ar1 = ds.GetReference(i, "TargetInterface");
					if(!ar1.IsEmpty)
					{
						int rr = uroad.IndexOf(ar1);
						if(rr != -1)
						{
							aCntx.RemoveRelation(ar, "TargetInterface", ar1);
							aCntx.AddRelation(ar, "TargetInterface", urain[rr]);
						}
					}
					// The target service object itself stays on the flow; only its Service
					// relation is rewritten.
					AlfaReference ar2 = ds.GetReference(i, "TargetService");
					if(!ar2.IsEmpty)
					{
						AlfaReference ar3 = aCntx.GetRefValue(ar2, "Service");
						// A solution business service that has a Base is replaced by that Base;
						// one with an empty Base is left as is.
						if(aCntx.GetClassName(ar3) == "SolutionBusinessService")
						{
							AlfaReference ar4 = aCntx.GetRefValue(ar3, "Base");
							if(!ar4.IsEmpty)
							{
								aCntx.RemoveRelation(ar2,  "Service", ar3);
								aCntx.AddRelation(ar2, "Service", ar4);
							}
						}
						else
							if(aServHash != null)
						{
							// Other services are looked up in aServHash, whose values are
							// references; no hash or no entry leaves the Service unchanged.
							AlfaReference ar4 = (AlfaReference) aServHash[ar3];
							if(ar4 != (AlfaReference) null)
							{
								aCntx.RemoveRelation(ar2,  "Service", ar3);
								aCntx.AddRelation(ar2, "Service", ar4);
							}
						}
					}
				}
			}
		}

		/* Inventory update after transfer */
		private static AlfaInstance UpdateInventoryApplication(IAlfaContext aCntx, AlfaStrArray protocol, Hashtable aHash, AlfaReference aSolAppRef)
		{
            // Writes the solution application aSolAppRef onto its inventory Base and returns that
            // inventory instance. When the Base cannot be loaded, it returns null and adds a
            // protocol entry. The inventory instance is stamped with the current plan's state
            // name.
            AlfaModelSource activeModelSource = aCntx.ModelSource;
            string activePlanName = ObjectStateManager.GetPlanStateName(aCntx);
			
			AlfaInstance myInstance = GetInstanceForUpdate(aCntx, aSolAppRef);			// get solution instance
			AlfaReference myBase = aCntx.GetRefValue(aSolAppRef, "Base");				// inventory instance
			AlfaReference myProjectRef = aCntx.GetRefValue(aSolAppRef, "Project");
			
			// The unique-key check runs before the inventory object is loaded or changed.
			CheckInventoryUniqueKey(aCntx, "Application", myInstance, myBase);
			AlfaInstance sourceInstance = GetInstanceForUpdate(aCntx, myBase);  // inventory instance 
			if (sourceInstance == null)
			{
				string sErrorOutput = SolTr.Translate("The inventory application does not exist");
				sErrorOutput += ": " + aCntx.GetStrValue(myInstance, "Name") + aCntx.GetStrValue(myInstance, "Version");
				protocol.Add(sErrorOutput);
				return null;
			}
			// update solution instance cache
			InstanceCacheManager cacheManager = new InstanceCacheManager(activeModelSource);
			cacheManager.CreateSolutionArchitectureClassEntries();
			// The snapshot of the inventory object and its cascade is taken before the copies
			// below, so InstanceXml holds the values as they were before this update.
			AlfaInstArray iarr = cacheManager.LoadInstanceCascade(myBase, false);			// inventory instance
			string instXml = cacheManager.Instances2XmlString(iarr);								// inventory instance to XML
			myInstance.PutValue("InstanceXml", instXml);									// retain inventory base object in solution instance
            
            ArtifactManager arf = SolutionFactory.CreateArtifactManager(aCntx);
            
			// update target instance
			arf.CopyArtifactProperties(myInstance, sourceInstance, true);
			// Only the named fields and the artifact properties pass to the inventory object; any
			// other field keeps its inventory value.
			activeModelSource.CopyInstance(myInstance, sourceInstance, "Version,ShortName,StartDate,EndDate,Stereotype");
			activeModelSource.CopyInstance(myInstance, sourceInstance, "ICTObject,Domain,Processes,Products");
			sourceInstance.PutValue("ObjectState", activePlanName);
			// update relations
			// to inventory project tasklist instance
			activeModelSource.AddRelation(myBase, "Project", myProjectRef);
			
			// Hashtable.Add rejects a key that is already present, so the same aHash cannot
			// receive one solution object twice. Later steps read this entry to translate solution
			// references.
			aHash.Add(aSolAppRef, sourceInstance);

			// Holds solution references, the application and each of its local components, and is
			// handed to UpdateInventoryTechServiceMapping at the end.
			AlfaRefArray inventoryBaseWhiteList = new AlfaRefArray();
			inventoryBaseWhiteList.Add(aSolAppRef);                                               // retain solution application object to prevent deletion
			
			// get inventory local components
			AlfaRefArray iLocCompAr = ApplicationManager.GetLocalComponents(aCntx, sourceInstance.Reference);
			AlfaInstRefArray sourceLocCompAr = new AlfaInstRefArray(iLocCompAr);	// retain all local component objects, to prevent deletion
			activeModelSource.GetInstancesForUpdate(sourceLocCompAr);				// load all local components for update
			// Entries that could not be loaded are dropped, so the Find below sees only loaded
			// inventory components.
			sourceLocCompAr.RemoveNullInstances();

            // get solution local components
            AlfaInstRefArray solutionLocCompAr = new AlfaInstRefArray(ApplicationManager.GetLocalComponents(aCntx, myInstance.Reference));
			activeModelSource.GetActualInstances(solutionLocCompAr);     					// load all local components
			solutionLocCompAr.RemoveNullInstances();
			
			AlfaRefArray localComponentsWhiteList = new AlfaRefArray(iLocCompAr.Count);	// local components not to be deleted
			
			AlfaInstArray localComponents = new AlfaInstArray();
			AlfaInstArray localComponents2 = new AlfaInstArray();
			for(int i = 0; i < solutionLocCompAr.Count; i++)
			{
				AlfaInstance lar = solutionLocCompAr[i].Instance;
				AlfaInstance newLocalComponent = null;
				
				AlfaReference ibase = aCntx.GetRefValue(lar, "Base");	// already existing base component
				if(!ibase.IsEmpty)
				{
					// An inventory component is reused only when the solution component's Base is
					// among the application's own inventory local components; a Base found
					// elsewhere leads to a new component.
					AlfaInstRef lir = sourceLocCompAr.Find(ibase);
					if(lir != (AlfaInstRef) null)
						newLocalComponent = lir.Instance;	// local components already exists in repository
				}
				if(newLocalComponent == null)
				{
					// could not find the corresponding local component, so (re)create
					newLocalComponent = aCntx.CreateInstance("LocalComponent");
					if(newLocalComponent == null)
						throw new AlfaSolutionException(SolTr.Translate("Cannot create the new local component."));
					// A newly created component is not in iLocCompAr, so the deletion step after
					// the loop can never remove it.
					activeModelSource.AddRelation(lar, "InventoryObject", newLocalComponent);
				}
				else
					localComponentsWhiteList.Add(ibase);		//retain component as it already part of the standard inventory model
					
				localComponents.Add(lar);							// Solutions local component						
				localComponents2.Add(newLocalComponent);			// Local component of inventory application

				// aHash grows in loop order, so the Component lookup below finds only objects
				// mapped before this point; an unmapped component reference is linked unchanged.
				aHash.Add(lar.Reference, newLocalComponent);	// write this out for hierarchy build
				inventoryBaseWhiteList.Add(lar.Reference);            // retain solution local component to prevent deletion

				ArtifactManager.CopyArtifactProperties(aCntx, lar, newLocalComponent, true);
				
				activeModelSource.CopyInstance(lar, newLocalComponent,  "Stereotype,ShortName,Version,StartDate,EndDate");
				activeModelSource.CopyInstance(lar, newLocalComponent,  "Standard,Visible,Layer,Tier,StandardPlatform,AssignedPlatforms");
				newLocalComponent.PutValue("Owner", sourceInstance.Reference);
				
				// link component
				AlfaReference aComp = aCntx.GetRefValue(lar, "Component");
				if(!aComp.IsEmpty)
				{
					AlfaInstance ai = (AlfaInstance) aHash[aComp];
					if(ai != null)
						aComp = ai.Reference;
					// Any earlier Component link is removed first, so the inventory component
					// holds a single link.
					AlfaReference acold = aCntx.GetRefValue(newLocalComponent, "Component");
					if(!acold.IsEmpty)
						activeModelSource.RemoveRelation(newLocalComponent.Reference, "Component", acold);
					activeModelSource.AddRelation(newLocalComponent.Reference, "Component", aComp);
					newLocalComponent.PutValue("Component", aComp);
				}
				// life cycle
				UpdateLifeCycle(aCntx, lar, newLocalComponent);
				// services
				UpdateInventoryTechnicalServices(aCntx, aHash, lar, newLocalComponent);
				UpdateInventoryBusinessData(aCntx, aHash, lar, newLocalComponent, "");
				UpdateInventoryBusinessServices(aCntx, aHash, lar, newLocalComponent);
			}
			
			// repeat for assigned components
			// due to circular dependencies !
			for(int i = 0; i < localComponents.Count; i++)
				RescanAssignedComponents(aCntx, localComponents[i], localComponents2[i], aHash);
			
			// delete rest of local components
			AlfaRefArray temp = iLocCompAr.Difference(localComponentsWhiteList);
			for(int i = 0; i < temp.Count; i++)
				aCntx.DeleteInstance(temp[i]);

			AlfaReference aPlatformRef = aCntx.GetRefValue(myInstance, "Platform");
			if(!aPlatformRef.IsEmpty)
			{
				// platform
				AlfaInstance aPlatform = GetInstanceForUpdate(aCntx, aPlatformRef);
				AlfaReference aBase = aCntx.GetRefValue(aPlatform, "Base");
				AlfaInstance aOPlatform = null;
				
				// An inventory platform is created only when the solution platform has no Base,
				// and properties are copied only into that new platform; an existing Base platform
				// is not changed here.
				if(aBase.IsEmpty)
				{
					aOPlatform = aCntx.CreateInstance("Platform");
					aCntx.AddRelation(aOPlatform, "Object", sourceInstance);
					aCntx.AddRelation(aPlatform, "InventoryObject", aOPlatform);
				}
				if(aOPlatform != null)
				{
					ArtifactManager.CopyArtifactProperties(aCntx, aPlatform, aOPlatform, true);
					activeModelSource.CopyInstance(aPlatform, aOPlatform, "PlatformTemplate,Catalog,StartDate,EndDate,ConsistsOf");
				}
			}
			else
			{
				// When the solution object has no platform, the inventory platform is unlinked and
				// deleted.
				AlfaReference aPlatformRef2 = aCntx.GetRefValue(sourceInstance, "Platform");
				if(!aPlatformRef2.IsEmpty)
				{
					aCntx.RemoveRelation(myBase, "Platform", aPlatformRef2);
					aCntx.DeleteInstance(aPlatformRef2);
				}
			}
			
			// update solution application instance
			UpdateLifeCycle(aCntx, myInstance, sourceInstance);
			UpdateInventoryBusinessData(aCntx, aHash, myInstance, sourceInstance, "");
			UpdateInventoryBusinessServices(aCntx, aHash, myInstance, sourceInstance);

			// update mapping
			UpdateInventoryTechServiceMapping(aCntx, inventoryBaseWhiteList, aHash);
			
			// The filter does not exclude this object, so its own row is also set dirty; the
			// statement that follows clears it again, which is why these two statements must stay
			// in this order.
			AlfaUpdateSql us = new AlfaUpdateSql("SolutionApplication");		// mark for update aside from itself
			us.Update = " Dirty = 1";
			us.Where = " ( AND Updating = 1 Base Contains " + myBase.ToSqlString() + " )";
			aCntx.ModelSource.ExecuteCommandSql(us);
			
			// Targets only the row of aSolAppRef.
			us = new AlfaObjectUpdateSql("SolutionApplication", aSolAppRef);	// update solution application itself, remove dirty flag
			us.Update = " Dirty = 0";
			aCntx.ModelSource.ExecuteCommandSql(us);
			
			return sourceInstance;
		}

		private static AlfaInstance UpdateInventoryComponent(IAlfaContext aCntx, AlfaStrArray protocol, Hashtable aHash, AlfaReference aSolAppRef)
		{
            // Follows the same steps as UpdateInventoryApplication for a solution component. It
            // also copies Type, does not copy AssignedPlatforms to local components, updates the
            // component's own technical services, and runs the assigned-component rescan after
            // unmatched local components are deleted.
            AlfaModelSource activeModelSource = aCntx.ModelSource;
            string activePlanName = ObjectStateManager.GetPlanStateName(aCntx);
			
			AlfaInstance myInstance = GetInstanceForUpdate(aCntx, aSolAppRef);			// get solution instance
			AlfaReference myBase = aCntx.GetRefValue(aSolAppRef, "Base");				// inventory instance
			AlfaReference myProjectRef = aCntx.GetRefValue(aSolAppRef, "Project");
			
			CheckInventoryUniqueKey(aCntx, "Component", myInstance, myBase);
			// As for applications, a missing inventory Base yields a protocol entry and null
			// before anything is changed.
			AlfaInstance sourceInstance = GetInstanceForUpdate(aCntx, myBase);  // target instance
			if (sourceInstance == null)
			{
				string sErrorOutput = SolTr.Translate("The inventory component does not exist");
				sErrorOutput  += ": " + aCntx.GetStrValue(myInstance, "Name") + aCntx.GetStrValue(myInstance, "Version");
				protocol.Add(sErrorOutput);
				return null;
			}
			// update solution instance cache
			InstanceCacheManager cacheManager = new InstanceCacheManager(activeModelSource);
			cacheManager.CreateSolutionArchitectureClassEntries();
			AlfaInstArray iarr = cacheManager.LoadInstanceCascade(myBase, false);					// inventory instance
			string instXml = cacheManager.Instances2XmlString(iarr);								// inventory instance to XML
			myInstance.PutValue("InstanceXml", instXml);									// retain inventory instance, prepare for update in other applications and components
			
            ArtifactManager arf = SolutionFactory.CreateArtifactManager(aCntx);
                        
            // update target instance
			arf.CopyArtifactProperties(myInstance, sourceInstance, true);
			activeModelSource.CopyInstance(myInstance, sourceInstance, "Version,ShortName,StartDate,EndDate,Type,Stereotype");
			activeModelSource.CopyInstance(myInstance, sourceInstance, "ICTObject,Domain,Processes,Products");
			sourceInstance.PutValue("ObjectState", activePlanName);
			// update relations
			// to inventory project tasklist instance
			activeModelSource.AddRelation(myBase, "Project", myProjectRef);
			
			// Same rule as for applications: a second Add for this key in the same aHash throws.
			aHash.Add(aSolAppRef, sourceInstance);

			AlfaRefArray inventoryBaseWhiteList = new AlfaRefArray();	// retain inventory objects to prevent deletion
			inventoryBaseWhiteList.Add(aSolAppRef);                                               // retain solution component object to prevent deletion
			
			// get inventory local components
			AlfaRefArray iLocCompAr = ApplicationManager.GetLocalComponents(aCntx, sourceInstance.Reference);

			AlfaInstRefArray sourceLocCompAr = new AlfaInstRefArray(iLocCompAr);    // retain all local components, to prevent deletion
			activeModelSource.GetInstancesForUpdate(sourceLocCompAr);				// load all local components for update
			sourceLocCompAr.RemoveNullInstances();

			// get solution local components
			AlfaInstRefArray solutionLocCompAr = new AlfaInstRefArray(ApplicationManager.GetLocalComponents(aCntx, myInstance.Reference));
			activeModelSource.GetActualInstances(solutionLocCompAr);     					// load all local components
			solutionLocCompAr.RemoveNullInstances();
			
			AlfaRefArray localComponentsWhiteList = new AlfaRefArray(iLocCompAr.Count);	// local components not to be deleted
			
			AlfaInstArray localComponents = new AlfaInstArray();
			AlfaInstArray localComponents2 = new AlfaInstArray();

			for(int i = 0; i < solutionLocCompAr.Count; i++)
			{
				AlfaInstance lar = solutionLocCompAr[i].Instance;
				AlfaInstance newLocalComponent = null;
				
				AlfaReference ibase = aCntx.GetRefValue(lar, "Base");	// already existing base component
				if(!ibase.IsEmpty)
				{
					AlfaInstRef lir = sourceLocCompAr.Find(ibase);
					if(lir != (AlfaInstRef) null)
						newLocalComponent = lir.Instance;	// local components already exists in repository
				}
				// A new component is created when there is no Base or the Base is not among this
				// component's inventory local components.
				if(newLocalComponent == null)
				{
					// could not find the corresponding local component, so (re)create
					newLocalComponent = aCntx.CreateInstance("LocalComponent");
					if(newLocalComponent == null)
						throw new AlfaSolutionException(SolTr.Translate("Cannot create the new local component."));
					activeModelSource.AddRelation(lar, "InventoryObject", newLocalComponent);
				}
				else
					localComponentsWhiteList.Add(ibase);		//retain component as it already part of the standard inventory model

				localComponents.Add(lar);						// Solution local component                        
				localComponents2.Add(newLocalComponent);		// Local component of inventory 

				aHash.Add(lar.Reference, newLocalComponent);	// write this out for hierarchy build
				inventoryBaseWhiteList.Add(lar.Reference);            // retain solution local component to prevent deletion

				ArtifactManager.CopyArtifactProperties(aCntx, lar, newLocalComponent, true);
				
				activeModelSource.CopyInstance(lar, newLocalComponent,  "Stereotype,ShortName,Version,StartDate,EndDate,Type");
				activeModelSource.CopyInstance(lar, newLocalComponent,  "Standard,Visible,Layer,Tier,StandardPlatform");
				newLocalComponent.PutValue("Owner", sourceInstance.Reference);
				
				// link component
				AlfaReference aComp = aCntx.GetRefValue(lar, "Component");
				if(!aComp.IsEmpty)
				{
					AlfaInstance ai = (AlfaInstance) aHash[aComp];
					if(ai != null)
						aComp = ai.Reference;
					AlfaReference acold = aCntx.GetRefValue(newLocalComponent, "Component");
					if(!acold.IsEmpty)
						activeModelSource.RemoveRelation(newLocalComponent.Reference, "Component", acold);
					activeModelSource.AddRelation(newLocalComponent.Reference, "Component", aComp);
					newLocalComponent.PutValue("Component", aComp);
				}
				// life cycle
				UpdateLifeCycle(aCntx, lar, newLocalComponent);
				// services
				UpdateInventoryTechnicalServices(aCntx, aHash, lar, newLocalComponent);
				UpdateInventoryBusinessData(aCntx, aHash, lar, newLocalComponent, "");
				UpdateInventoryBusinessServices(aCntx, aHash, lar, newLocalComponent);
			}
			
			// delete rest of local components
			AlfaRefArray temp = iLocCompAr.Difference(localComponentsWhiteList);
			for(int i = 0; i < temp.Count; i++)
				aCntx.DeleteInstance(temp[i]);
			
			// load technical services relation for all new component instances
			UpdateInventoryTechnicalServices(aCntx, aHash, myInstance, sourceInstance);

			// Here the rescan follows deletion, whereas the application version rescans before it.
			for(int i = 0; i < localComponents.Count; i++)
				RescanAssignedComponents(aCntx, localComponents[i], localComponents2[i], aHash);

			
			AlfaReference aPlatformRef = aCntx.GetRefValue(myInstance, "Platform");
			if(!aPlatformRef.IsEmpty)
			{
				// platform
				AlfaInstance aPlatform = GetInstanceForUpdate(aCntx, aPlatformRef);
				AlfaReference aBase = aCntx.GetRefValue(aPlatform, "Base");
				AlfaInstance aOPlatform = null;
				
				if(aBase.IsEmpty)
				{
					aOPlatform = aCntx.CreateInstance("Platform");
					aCntx.AddRelation(aOPlatform, "Object", sourceInstance);
					aCntx.AddRelation(aPlatform, "InventoryObject", aOPlatform);
				}
				if ( aOPlatform != null)
				{
					ArtifactManager.CopyArtifactProperties(aCntx, aPlatform, aOPlatform, true);
					activeModelSource.CopyInstance(aPlatform, aOPlatform, "PlatformTemplate,Catalog,StartDate,EndDate,ConsistsOf");
				}
			}
			else
			{
				AlfaReference aPlatformRef2 = aCntx.GetRefValue(sourceInstance, "Platform");
				if(!aPlatformRef2.IsEmpty)
				{
					aCntx.RemoveRelation(myBase, "Platform", aPlatformRef2);
					aCntx.DeleteInstance(aPlatformRef2);
				}
			}
			// update solution component instance
			UpdateLifeCycle(aCntx, myInstance, sourceInstance);
			UpdateInventoryBusinessData(aCntx, aHash, myInstance, sourceInstance, "");
			UpdateInventoryBusinessServices(aCntx, aHash, myInstance, sourceInstance);

			// update mapping
			UpdateInventoryTechServiceMapping(aCntx, inventoryBaseWhiteList, aHash);
			
			// Same ordering as for applications: every updating solution component with this Base,
			// including this one, is set dirty first, and then this object's flag is cleared.
			AlfaUpdateSql us = new AlfaUpdateSql("SolutionComponent");			// mark for update aside from itself
			us.Update = " Dirty = 1";
			us.Where = " ( AND Updating = 1 Base Contains " + myBase.ToSqlString() + " )";
			aCntx.ModelSource.ExecuteCommandSql(us);
			
			us = new AlfaObjectUpdateSql("SolutionComponent", aSolAppRef);		// update solution component itself, remove dirty flag
			us.Update = " Dirty = 0";
			aCntx.ModelSource.ExecuteCommandSql(us);
			
			return sourceInstance;
		}
	}
}
