/*
 * Writes a plan object's state back into its inventory counterpart, which is reached through the
 * plan object's Base reference. Each UpdateInventory method stores an XML snapshot of the
 * inventory object on the plan object before overwriting it, copies attributes and sets the plan's
 * object state. For standard platforms it then reconciles the child collections. The shared
 * Hashtable aHash maps plan references to the inventory instances already written, so later
 * lookups can redirect plan references to inventory ones. Each method adds its own key, and
 * Hashtable.Add throws if a key is already present. ReviseTransactionInterfaceSystems rewires
 * InterfaceSystem instances created in the active transaction through objHash.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public partial class ArchitecturePlanManager
	{
		/// <summary>
		/// Returns the updated inventory platform. Returns null, with a message in protocol, when
		/// the Base target cannot be loaded for update. Children are reconciled in four passes:
		/// ConsistsOf, platform elements, dependencies and information flows. Each pass collects
		/// the matched inventory refs in ftoRefArr and removes or deletes everything in the
		/// inventory list that is not in it.
		/// </summary>
		private static AlfaInstance UpdateInventoryStandardPlatform(IAlfaContext aCntx,
				AlfaStrArray protocol, Hashtable aHash, AlfaReference aSolAppRef)
		{
			AlfaModelSource ms = aCntx.ModelSource;
			string aObjState = ObjectStateManager.GetPlanStateName(aCntx);

			AlfaInstance sol = GetInstanceForUpdate(aCntx, aSolAppRef);
			AlfaReference invRef = aCntx.GetRefValue(aSolAppRef, "Base");
			AlfaReference invSysRef = aCntx.GetRefValue(aSolAppRef, "Project");

			// Runs before the inventory object is loaded, so any failure it raises stops the
			// method before anything is written.
			CheckInventoryUniqueKey(aCntx, "StandardPlatform", sol, invRef);

			AlfaInstance inv = GetInstanceForUpdate(aCntx, invRef);

			if (inv == null)
			{
				string msg = string.Format(SolTr.Translate(
					"The inventory object does not exist: {0} : {1}"),
					aCntx.GetClassCaption("StandardPlatform"),
					aCntx.GetStrValue(sol, "Name") + " " + aCntx.GetStrValue(sol, "Version"));

				protocol.Add(msg);
				return null;
			}

			//Populate the cache with the inventory model subset.
			InstanceCacheManager cache = new InstanceCacheManager(ms);
			cache.CreateSolutionArchitectureClassEntries();

			// The snapshot is taken before any copying, so InstanceXml keeps the inventory state
			// from before this update.
			AlfaInstArray invDoc = cache.LoadInstanceCascade(invRef, false);
			string xml = cache.Instances2XmlString(invDoc);

			sol.PutValue("InstanceXml", xml);

			var fa = SolutionFactory.CreateArtifactManager(aCntx);
			fa.CopyArtifactProperties(sol, inv, true);

			ms.CopyInstance(sol, inv, "Version,ShortName,StartDate,EndDate");
			ms.CopyInstance(sol, inv, "ICTObject,Domain,Stereotype");
			ms.CopyInstance(sol, inv, "Technologies,SBB,PlatformTemplate,Catalog,Category,VendorProducts");

			inv.PutValue("ObjectState", aObjState);

			ms.AddRelation(invRef, "Project", invSysRef);
			// Registered before the children are processed so that child references pointing at
			// this plan platform resolve to inv.
			aHash.Add(aSolAppRef, inv);

			AlfaRefArray solRefArr = null;
			AlfaRefArray ftoRefArr = new AlfaRefArray(100);
			AlfaRefArray rboRefArr = null;

			// The names are crossed: invRefArr holds the plan's components and solRefArr holds the
			// inventory's.
			AlfaRefArray invRefArr = aCntx.GetRefArrayValue(sol, "ConsistsOf");
			solRefArr = aCntx.GetRefArrayValue(inv, "ConsistsOf");

			for (int ix = 0; ix < invRefArr.Count; ix++)
			{
				AlfaReference compRef = invRefArr[ix];
				AlfaInstance compSol = (AlfaInstance)aHash[compRef];
				// A component that was already written back is compared by its inventory
				// reference; otherwise the plan reference is used as is.
				AlfaReference keptRef = compSol != null ? compSol.Reference : compRef;
				if (solRefArr.Contains(keptRef))
				{
					ftoRefArr.Add(keptRef);
				}
				else
				{
					if (compSol != null)
					{
						ms.AddRelation(inv, "ConsistsOf", compSol);
					}
					else
					{
						ms.AddRelation(inv.Reference, "ConsistsOf", compRef);
					}
				}
			}

			// Example: inventory ConsistsOf {A,B,C} with kept {A,C} removes only the relation to
			// B.
			rboRefArr = solRefArr.Difference(ftoRefArr);
			for (int isw = 0; isw < rboRefArr.Count; isw++)
			{
				ms.RemoveRelation(inv.Reference, "ConsistsOf", rboRefArr[isw]);
			}

			ftoRefArr.Clear();

			// This is the inventory platform's current element list. Refs whose instance could not
			// be loaded stay in solRefArr and, being unmatched, reach DeleteInstance below.
			solRefArr = StandardPlatformManager.GetPlatformElements(aCntx, inv.Reference);

			AlfaInstRefArray solInstRefArr = new AlfaInstRefArray(solRefArr);
			ms.GetInstancesForUpdate(solInstRefArr);
			solInstRefArr.RemoveNullInstances();

			invRefArr = StandardPlatformManager.GetPlatformElements(aCntx, sol.Reference);
			AlfaInstRefArray invInstRefArr = new AlfaInstRefArray(invRefArr);
			ms.GetActualInstances(invInstRefArr);
			invInstRefArr.RemoveNullInstances();

			ftoRefArr.Clear();

			AlfaInstArray invInstArr = new AlfaInstArray();
			AlfaInstArray solInstArr = new AlfaInstArray();

			for (int i = 0; i < invInstRefArr.Count; i++)
			{
				AlfaInstance peInv = invInstRefArr[i].Instance;
				AlfaInstance peSol = null;

				AlfaReference peBase = aCntx.GetRefValue(peInv, "Base");
				// A plan element with an empty Base, or one whose Base is not among the inventory
				// elements, gets a newly created inventory element.
				if (!peBase.IsEmpty)
				{
					AlfaInstRef ref1 = solInstRefArr.Find(peBase);
					if (ref1 != null)
					{
						peSol = ref1.Instance;
					}
				}

				if (peSol == null)
				{
					peSol = aCntx.CreateInstance("PlatformElement");
					if (peSol == null)
					{
						throw new AlfaSolutionException(string.Format(
							SolTr.Translate("Cannot create the new object: {0}."),
						   aCntx.GetClassCaption("PlatformElement")));
					}
					// Links the plan element to its new inventory element. Matched elements skip
					// this and are only marked as kept.
					ms.AddRelation(peInv, "InventoryObject", peSol);
				}
				else
				{
					ftoRefArr.Add(peBase);
				}

				invInstArr.Add(peInv);
				solInstArr.Add(peSol);
				// Keyed by the plan element's reference so that dependencies and flows below can
				// map their endpoints to inventory elements.
				aHash.Add(peInv.Reference, peSol);

				// Read before the properties are copied, so the old Component relation can still
				// be removed afterwards.
				AlfaReference oCom = aCntx.GetRefValue(peSol, "Component");

				ArtifactManager.CopyArtifactProperties(aCntx, peInv, peSol, true);
				StandardPlatformManager.CopyPlatformElement(aCntx, peInv, peSol);
				peSol.PutValue("Owner", inv.Reference);

				AlfaReference iCom = aCntx.GetRefValue(peInv, "Component");
				if (!iCom.IsEmpty)
				{
					// Component is left unchanged when the plan element has none. Otherwise the
					// plan reference is swapped for its inventory instance if one was registered
					// earlier.
					AlfaInstance iComObj = (AlfaInstance)aHash[iCom];
					if (iComObj != null)
					{
						iCom = iComObj.Reference;
					}

					if (!oCom.IsEmpty)
					{
						ms.RemoveRelation(peSol.Reference, "Component", oCom);
					}

					ms.AddRelation(peSol.Reference, "Component", iCom);
					peSol.PutValue("Component", iCom);
				}

				AlfaReference iStdPlatform = aCntx.GetRefValue(peInv, "StandardPlatform");

				// Falls back to the plan's own StandardPlatform reference when nothing was
				// registered for it.
				AlfaInstance iSP = (AlfaInstance)aHash[iStdPlatform];
				if (iSP != null)
				{
					peSol.PutValue("StandardPlatform", iSP.Reference);
				}
				else
				{
					peSol.PutValue("StandardPlatform", iStdPlatform);
				}

				UpdateLifeCycle(aCntx, peInv, peSol);
			}

			// Deletes inventory elements that no plan element matched through Base.
			rboRefArr = solRefArr.Difference(ftoRefArr);
			for (int isw = 0; isw < rboRefArr.Count; isw++)
			{
				aCntx.DeleteInstance(rboRefArr[isw]);
			}

			ftoRefArr.Clear();

			// Dependency and flow reconciliation run only when the model defines these classes.
			AlfaClass cls = null;
			cls = ms.FindClassByName("PlatformElementDependency");
			if (cls != null)
			{
				AlfaDataSet platformDependeciesDataSet = StandardPlatformManager.GetPlatformElementDependencies(aCntx, inv.Reference);
				Hashtable sHash = new Hashtable();

				solRefArr = platformDependeciesDataSet.GetRowsReferences();

				if (solRefArr.Count > 0)
				{
					solInstRefArr = new AlfaInstRefArray(solRefArr);
					ms.GetInstancesForUpdate(solInstRefArr);

					for (int i = 0; i < solInstRefArr.Count; i++)
					{
						AlfaInstance pedInv = solInstRefArr[i].Instance;
						if (pedInv != null)
						{
							AlfaReference eDepBase = aCntx.GetRefValue(pedInv, "Element");
							AlfaReference dDepBase = aCntx.GetRefValue(pedInv, "DependentElement");
							// Inventory dependencies are keyed by their two endpoint refs, for
							// example "E1_E2". A later row with the same pair overwrites an
							// earlier one.
							sHash[eDepBase.ToRefString() + "_" + dDepBase.ToRefString()] = pedInv;
						}
					}
				}

				invRefArr = StandardPlatformManager.GetPlatformElementDependencies(aCntx, sol.Reference).GetRowsReferences();
				if (invRefArr.Count > 0)
				{
					invInstRefArr = new AlfaInstRefArray(invRefArr);
					ms.GetActualInstances(invInstRefArr);

					for (int i = 0; i < invInstRefArr.Count; i++)
					{
						AlfaInstance pedInv = invInstRefArr[i].Instance;
						if (pedInv != null)
						{
							AlfaReference eDep = aCntx.GetRefValue(pedInv, "Element");
							AlfaReference dDep = aCntx.GetRefValue(pedInv, "DependentElement");

							if (!eDep.IsEmpty && !dDep.IsEmpty)
							{
								AlfaInstance eDepObj = (AlfaInstance)aHash[eDep];
								AlfaInstance dDepObj = (AlfaInstance)aHash[dDep];
								// Only dependencies whose two endpoints were both written back in
								// this run are mapped. The key is rebuilt from the inventory refs
								// so it matches the sHash keys above.
								if (eDepObj != null && dDepObj != null)
								{
									AlfaInstance pedSol = (AlfaInstance)sHash[eDepObj.Reference.ToRefString() + "_" + dDepObj.Reference.ToRefString()];
									if (pedSol == null)
									{
										pedSol = ms.CreateInstance(cls);
										pedSol.PutValue("DependentElement", dDepObj.Reference);
										pedSol.PutValue("Element", eDepObj.Reference);
									}
									else
									{
										ftoRefArr.Add(pedSol.Reference);
									}
									ms.CopyInstance(pedInv, pedSol, "Description");
								}
							}
						}
					}
				}

				// Inventory dependencies that no mapped plan dependency matched are deleted,
				// including those whose plan counterpart was skipped for unmapped endpoints.
				rboRefArr = solRefArr.Difference(ftoRefArr);
				for (int isw = 0; isw < rboRefArr.Count; isw++)
				{
					aCntx.DeleteInstance(rboRefArr[isw]);
				}
			}

			cls = ms.FindClassByName("PlatformInformationFlow");
			if (cls != null)
			{
				ftoRefArr.Clear();
				solRefArr = StandardPlatformManager.GetPlatformInformationFlows(aCntx, inv.Reference);
				// invRefArr holds the plan's flows for this check.
				invRefArr = StandardPlatformManager.GetPlatformInformationFlows(aCntx, sol.Reference);
				// With no plan flows this block is skipped entirely, and the inventory flows are
				// left untouched.
				if (invRefArr.Count > 0)
				{
					AlfaInstRefArray solRefArrForUpdate = new AlfaInstRefArray(solRefArr);
					ms.GetInstancesForUpdate(solRefArrForUpdate);

					if (invRefArr.Count > 0)
					{
						invInstRefArr = new AlfaInstRefArray(invRefArr);
						ms.GetActualInstances(invInstRefArr);

						for (int i = 0; i < invInstRefArr.Count; i++)
						{
							AlfaInstance pedInv = invInstRefArr[i].Instance;
							if (pedInv != null)
							{
								AlfaReference flowBase = aCntx.GetRefValue(pedInv, "Base");
								AlfaInstance inst = null;

								if (!flowBase.IsEmpty)
								{
									// A plan flow is matched to an inventory flow only through its
									// Base reference.
									AlfaInstRef ref1 = solRefArrForUpdate.Find(flowBase);
									if (ref1 != null)
									{
										inst = ref1.Instance;
									}
								}

								AlfaReference invFrom = aCntx.GetRefValue(pedInv, "From");
								AlfaReference invTo = aCntx.GetRefValue(pedInv, "To");

								AlfaInstance solFrom = (AlfaInstance)aHash[invFrom];
								AlfaInstance solTo = (AlfaInstance)aHash[invTo];

								// Flows are copied only when both endpoints map to inventory
								// instances. Otherwise a matched inventory flow is not kept and is
								// deleted below.
								if (solFrom != null && solTo != null)
								{
									if (inst == null)
									{
										inst = ms.CreateInstance(cls);
										inst.PutValue("From", solFrom);
										inst.PutValue("To", solTo);
										inst.PutValue("Platform", inv.Reference);
										inst.PutValue("Owner", inv.Reference);
									}
									else
									{
										ftoRefArr.Add(inst.Reference);
									}

									StandardPlatformManager.CopyPlatformInformationFlow(aCntx, pedInv, inst);
								}
							}
						}
						rboRefArr = solRefArr.Difference(ftoRefArr);
						for (int isw = 0; isw < rboRefArr.Count; isw++)
						{
							aCntx.DeleteInstance(rboRefArr[isw]);
						}
					}

				}
			}

			// Runs after all child passes, so the lifecycle is applied to the fully updated
			// platform.
			UpdateLifeCycle(aCntx, sol, inv);

			AlfaUpdateSql sql = new AlfaUpdateSql("SolutionStandardPlatform");
			sql.Update = " Dirty = 1";
			// Flags every other updating plan platform based on this inventory object as dirty.
			// The next statement clears the flag on the one just written back, so this order must
			// be kept.
			sql.Where = " ( AND Updating = 1 Base Contains " + invRef.ToSqlString() + " )";
			aCntx.ModelSource.ExecuteCommandSql(sql);

			sql = new AlfaObjectUpdateSql("SolutionStandardPlatform", aSolAppRef);
			sql.Update = " Dirty = 0";
			aCntx.ModelSource.ExecuteCommandSql(sql);

			return inv;
		}

		/// <summary>
		/// Peripherals have no child collections: the method copies the basic attributes and
		/// lifecycle and registers the mapping in aHash. Like the platform variant, it returns null
		/// and logs to protocol when the inventory object is missing.
		/// </summary>
		private static AlfaInstance UpdateInventoryPeripheral(IAlfaContext aCntx,
				AlfaStrArray protocol, Hashtable aHash, AlfaReference aSolAppRef)
		{
			AlfaModelSource ms = aCntx.ModelSource;
			string aObjState = ObjectStateManager.GetPlanStateName(aCntx);

			AlfaInstance sol = GetInstanceForUpdate(aCntx, aSolAppRef);
			AlfaReference invRef = aCntx.GetRefValue(aSolAppRef, "Base");
			AlfaReference invSysRef = aCntx.GetRefValue(aSolAppRef, "Project");

			CheckInventoryUniqueKey(aCntx, "Peripheral", sol, invRef);

			AlfaInstance inv = GetInstanceForUpdate(aCntx, invRef);

			if (inv == null)
			{
				string msg = string.Format(SolTr.Translate(
					"The inventory object does not exist: {0} : {1}"),
					aCntx.GetClassCaption("Peripheral"),
					aCntx.GetStrValue(sol, "Name") + " " + aCntx.GetStrValue(sol, "Version"));

				protocol.Add(msg);
				return null;
			}

			//Populate the cache with the inventory model subset.
			InstanceCacheManager cache = new InstanceCacheManager(ms);
			cache.CreateSolutionArchitectureClassEntries();

			AlfaInstArray invDoc = cache.LoadInstanceCascade(invRef, false);
			string xml = cache.Instances2XmlString(invDoc);

			sol.PutValue("InstanceXml", xml);

			var fa = SolutionFactory.CreateArtifactManager(aCntx);
			fa.CopyArtifactProperties(sol, inv, true);

			ms.CopyInstance(sol, inv, "Version,ShortName,StartDate,EndDate");

			inv.PutValue("ObjectState", aObjState);

			aHash.Add(aSolAppRef, inv);

			UpdateLifeCycle(aCntx, sol, inv);

			return inv;
		}

		/// <summary>
		/// Same flow as the peripheral update, with additional location and hardware attributes
		/// copied from the plan device.
		/// </summary>
		private static AlfaInstance UpdateInventoryDevice(IAlfaContext aCntx,
				AlfaStrArray protocol, Hashtable aHash, AlfaReference aSolAppRef)
		{
			AlfaModelSource ms = aCntx.ModelSource;
			string aObjState = ObjectStateManager.GetPlanStateName(aCntx);

			AlfaInstance sol = GetInstanceForUpdate(aCntx, aSolAppRef);
			AlfaReference invRef = aCntx.GetRefValue(aSolAppRef, "Base");
			AlfaReference invSysRef = aCntx.GetRefValue(aSolAppRef, "Project");

			CheckInventoryUniqueKey(aCntx, "Device", sol, invRef);

			AlfaInstance inv = GetInstanceForUpdate(aCntx, invRef);

			if (inv == null)
			{
				string msg = string.Format(SolTr.Translate(
					"The inventory object does not exist: {0} : {1}"),
					aCntx.GetClassCaption("Device"),
					aCntx.GetStrValue(sol, "Name") + " " + aCntx.GetStrValue(sol, "Version"));

				protocol.Add(msg);
				return null;
			}

			//Populate the cache with the inventory model subset.
			InstanceCacheManager cache = new InstanceCacheManager(ms);
			cache.CreateSolutionArchitectureClassEntries();

			AlfaInstArray invDoc = cache.LoadInstanceCascade(invRef, false);
			string xml = cache.Instances2XmlString(invDoc);

			sol.PutValue("InstanceXml", xml);

			var fa = SolutionFactory.CreateArtifactManager(aCntx);
			fa.CopyArtifactProperties(sol, inv, true);

			ms.CopyInstance(sol, inv, "Version,ShortName,StartDate,EndDate");
			ms.CopyInstance(sol, inv, "ICTObject,Location,Category,Stereotype");
			ms.CopyInstance(sol, inv, "IsPhysical,Cluster,SerialNumber,DeviceType,MainMemory,NumberCPU,SharedMemory,ClockRate");

			inv.PutValue("ObjectState", aObjState);

			aHash.Add(aSolAppRef, inv);

			UpdateLifeCycle(aCntx, sol, inv);

			return inv;
		}

		/// <summary>
		/// Does nothing without an active transaction. Works only on InterfaceSystem instances
		/// created in that transaction that have no InterfaceType and whose System points outside
		/// SolutionApplication and SolutionComponent.
		/// </summary>
		public static void ReviseTransactionInterfaceSystems(IAlfaContext aCntx, AlfaReference aSolRef, Hashtable objHash)
		{
			AlfaMemTransaction at = aCntx.ModelSource.GetActiveTransaction();
			if (at == null)
			{
				return;
			}

			int iSysClsId = aCntx.GetClassId("InterfaceSystem");
			int iSolAppClsId = aCntx.GetClassId("SolutionApplication");
			int iSolCompClsId = aCntx.GetClassId("SolutionComponent");

			AlfaRefArray invRefArr = new AlfaRefArray();
			AlfaInstArray dirtyDataInstArr = new AlfaInstArray();

			// Collect created instances with no data and a system reference to inventory
			for (int i = 0; i < at.CreatedInstances.Count; i++)
			{
				AlfaInstance inst = at.CreatedInstances[i];
				if (inst.Class.Id == iSysClsId)
				{
					// If there is no interface type then check data
					if (string.IsNullOrEmpty(aCntx.GetStrValue(inst, "InterfaceType")))
					{
						// Get the object reference
						AlfaReference r1 = aCntx.GetRefValue(inst, "System");
						if (r1.ClassId != iSolAppClsId && r1.ClassId != iSolCompClsId)
						{
							// Only System refs for which GetHashReference returns r1 itself are
							// queued for the dictionary lookup below. Every qualifying instance is
							// still revisited later.
							if (GetHashReference(r1, objHash).Equals(r1))
							{
								invRefArr.Add(r1);
							}

							dirtyDataInstArr.Add(inst);
						}
					}
				}
			}

			// Prepare inventory to solution object reference mapping
			IDictionary<AlfaReference, AlfaReference> objRefDictionary =
				GetUpdatingObjectsDictionary(aCntx, aSolRef, "Application,Component", "SolutionApplication,SolutionComponent");

			AlfaRefArray solRefArr = new AlfaRefArray();

			// add localComponents from related applications (inv<->sol)
			for (int i = 0; i < invRefArr.Count; i++)
			{
				AlfaReference inventoryAppRef;
				// Unmatched refs contribute nothing. When the mapped object is a
				// SolutionComponent, it is added along with the local components.
				if (objRefDictionary.TryGetValue(invRefArr[i], out inventoryAppRef))
				{
					AlfaRefArray localComponents = ApplicationManager.GetLocalComponents(aCntx, inventoryAppRef);
					solRefArr.Add(localComponents);

					if (inventoryAppRef.ClassId == iSolCompClsId)
					{
						solRefArr.Add(inventoryAppRef);
					}
				}
			}

			// Receives the collected solution refs together with objHash before the instances are
			// checked again.
			ServiceManager.AddServicesAndOperationsBaseHash(aCntx, solRefArr, objHash);

			for (int i = 0; i < dirtyDataInstArr.Count; i++)
			{
				AlfaInstance inst = dirtyDataInstArr[i];
				AlfaReference r1 = aCntx.GetRefValue(inst, "System");
				// Relations are updated only for instances whose System now maps through objHash
				// to a different reference.
				if (!GetHashReference(r1, objHash).Equals(r1))
				{
					UpdateInstanceRelations(aCntx, inst, "System,LocalComponent,TechnicalServices,TechnicalOperations", objHash);
				}
			}
		}
	}
}
