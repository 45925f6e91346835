/*
 * Handles application objects in the model. It queries an application's local components, platform
 * elements, information flows, business supports, processes and variants, and copies an
 * application into a new version, a variant or a plain copy. Static helpers build AlfaSql queries
 * on the supplied context and return references or data sets, while instance methods use the
 * inherited Cntx. CopyApplication does most of the work: a Hashtable maps each source reference to
 * its copy, so later steps (flows, business supports, services, diagrams) can point at the copies
 * instead of the originals. The Move* helpers reassign one related object from one application to
 * another.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution {
	// **************************************************************************
	// **************************************************************************

	/// <summary>
	/// This class is the standard IT-Plan application manager.
	/// </summary>
	[AlfaClass("SolutionManagerHandler")]
	public class ApplicationManager : ICTObjectVersionManager {
		/// <summary>
		/// Cached component manager; it stays null until the ComponentMngr property is first read.
		/// </summary>
		ComponentManager _compMngr;

		/// <summary>
		/// Creates the component manager from the context on first read and returns the same
		/// instance on every later read.
		/// </summary>
		private ComponentManager ComponentMngr {
			get {
				if (_compMngr == null) {
					_compMngr = SolutionFactory.CreateComponentManager(Cntx);
				}
				return _compMngr;
			}
		}

		/// <summary>
		/// The context is handed to the base class, which exposes it as Cntx for the instance
		/// methods below.
		/// </summary>
		public ApplicationManager(IAlfaContext aCntx) : base(aCntx) { }

		/// <summary>
		/// An application whose class name starts with "Solution" owns SolutionLocalComponent
		/// objects; any other class owns LocalComponent objects. The class chosen here is the only
		/// difference from GetPlatformClassComponents.
		/// </summary>
		public static AlfaRefArray GetPlatformComponents(IAlfaContext aCntx, AlfaReference anAppRef) {
			string className = "LocalComponent";
			if (aCntx.GetClassName(anAppRef).StartsWith("Solution")) {
				className = "SolutionLocalComponent";
			}
			return GetPlatformClassComponents(aCntx, anAppRef, className);
		}

		/// <summary>
		/// Returns only components owned by the application that have both a Tier and a Layer, so a
		/// component missing either one is left out. The Where clause uses the prefix form, where
		/// "(AND a b c)" requires all three conditions.
		/// </summary>
		public static AlfaRefArray GetPlatformClassComponents(IAlfaContext aCntx, AlfaReference anAppRef, string aClassName) {
			// Local components is model in the application scope and independant of the platform assosiation
			AlfaSql sql = new AlfaSql(aClassName, "");
			sql.Where = string.Format("(AND Owner = '{0}' Tier IS NOT NULL Layer IS NOT NULL)", anAppRef);
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			return ds.GetRowsReferences();
		}

		/// <summary>
		/// Runs the same owner/tier/layer query as GetPlatformComponents, then appends the elements
		/// reachable from the application's platform.
		/// </summary>
		public static AlfaRefArray GetPlatformComponentsRecursive(IAlfaContext aCntx, AlfaReference anAppRef) {
			string className = "LocalComponent";
			if (aCntx.GetClassName(anAppRef).StartsWith("Solution")) {
				className = "SolutionLocalComponent";
			}
			// Local components is model in the application scope and independant of the platform assosiation
			AlfaSql sql = new AlfaSql(className, "");
			sql.Where = string.Format("(AND Owner = '{0}' Tier IS NOT NULL Layer IS NOT NULL)", anAppRef);
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			AlfaRefArray items = ds.GetRowsReferences();

			// Add platform components
			AlfaReference platRef = aCntx.GetRefValue(anAppRef, "Platform");
			// An application without a platform yields only its local components.
			if (platRef.IsEmpty) {
				return items;
			}
			// The recursive ConsistsOf walk puts the platform itself at index 0. A count of 0 or 1
			// means there are no elements to add. Example: a platform with two direct children and
			// one grandchild gives 4 entries, and 3 remain after the removal.
			AlfaRefArray platItems = aCntx.GetAllObjectsRecursive(platRef, "ConsistsOf");
			if (platItems.Count > 1) {
				platItems.RemoveAt(0); // Remove platform ref.
				items.Add(StandardPlatformManager.GetPlatformElements(aCntx, platItems));
			}
			return items;
		}

		/// <summary>
		/// Uses the same filter as GetPlatformClassComponents but returns the data set itself, with
		/// the caller's display and sort columns.
		/// </summary>
		public static AlfaDataSet GetPlatformComponentsDataSet(IAlfaContext aCntx, AlfaReference anAppRef,
				string aShowProps, string aSortProps) {
			string className = "LocalComponent";
			if (aCntx.GetClassName(anAppRef).StartsWith("Solution")) {
				className = "SolutionLocalComponent";
			}
			AlfaSql sql = new AlfaSql(className, aShowProps, aSortProps);
			sql.Where = string.Format("(AND Owner = '{0}' Tier IS NOT NULL Layer IS NOT NULL)", anAppRef);
			return aCntx.GetDataSet(sql);
		}

		/// <summary>
		/// Recomputes the names of every information flow with either owner equal to the
		/// application, using InformationFlowManager.CreateName. The flow class follows the same
		/// "Solution" prefix rule as the component queries.
		/// </summary>
		public static void ChangeApplicationName(IAlfaContext aCntx, AlfaReference anAppRef) {
			string className = "InformationFlow";
			if (aCntx.GetClassName(anAppRef).StartsWith("Solution")) {
				className = "SolutionInformationFlow";
			}
			// Update persistent information flows
			AlfaSql sql = new AlfaSql(className, "FromOwner,ToOwner");
			sql.Where = string.Format("(OR FromOwner = '{0}' ToOwner = '{0}')", anAppRef);
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++) {
				// Each flow is opened for update before it is renamed. A flow that cannot be
				// opened this way is skipped, and the remaining flows are still processed.
				AlfaInstance inst = aCntx.GetInstanceForUpdate(ds[i].Reference);
				if (inst == null) {
					continue;
				}
				InformationFlowManager.CreateName(aCntx, inst);
			}

			// Update newly created transient instances creted in activated transaction
			AlfaMemTransaction activeTrans = aCntx.ModelSource.GetActiveTransaction();
			// When no transaction is active, only the flows found by the query above are renamed.
			if (activeTrans != null) {
				AlfaInstArray transInsts = activeTrans.CreatedInstances;
				for (int i = 0; i < transInsts.Count; i++) {
					AlfaInstance inst = transInsts[i];
					// The same flow class is checked here as in the query above, which may use
					// SolutionInformationFlow.
					if (inst.Class.Name.Equals(className)) {
						// The || stops at the first match, so a flow whose two ends both belong to
						// the application is renamed once.
						if (aCntx.GetRefValue(inst, "FromOwner").Equals(anAppRef) ||
								aCntx.GetRefValue(inst, "ToOwner").Equals(anAppRef)) {
							InformationFlowManager.CreateName(aCntx, inst);
						}
					}
				}
			}
		}

		// Initialize the platform component with a default tier and layer.
		public void CreateApplication(AlfaReference appRef) {
			// A reference that does not resolve to an actual instance stops creation with a
			// translated exception, before any platform is created.
			AlfaInstance appInst = Cntx.ModelSource.GetActualInstance(appRef);
			if (appInst == null) {
				throw new AlfaSolutionException(SolTr.Translate("The selected object does not exist. You cannot create the new application."));
			}
			CreateApplication(appInst);
		}

		/// <summary>
		/// The default platform is created before the ICT-object link is handled. ChangeICTObject
		/// runs only when the ICTObject reference is set.
		/// </summary>
		public void CreateApplication(AlfaInstance appInst) {
			PlatformManager.CreateDefaultPlatform(Cntx, appInst.Reference);
			// Check for ICT-Object
			AlfaReference ictObjRef = Cntx.GetRefValue(appInst, "ICTObject");
			if (!ictObjRef.IsEmpty) {
				ChangeICTObject(Cntx, appInst.Reference, ictObjRef);
			}
		}

		/// <summary> Copies application1 to application2
		/// and connects application2 as the next version of application1 application2.
		/// Use 'CreateNewVersion' rather than 'CopyApplication' if you want to create
		/// a new version of an application. </summary>
		public void CreateNewVersion(AlfaReference fromRef, AlfaReference toRef) {
			AlfaModelSource ms = Cntx.ModelSource;
			AlfaInstance fromInst = ms.GetActualInstance(fromRef);
			// The variant check runs before the null check. IsVariant returns false for a null
			// instance, so a missing source still reaches the "does not exist" exception below.
			if (IsVariant(Cntx, fromInst)) {
				throw new AlfaSolutionException(SolTr.Translate("You may not base a new application version on an application variant."));
			}
			AlfaInstance toInst = ms.GetActualInstance(toRef);
			if (fromInst == null || toInst == null) {
				throw new AlfaSolutionException(SolTr.Translate("The selected application does not exist." +
					" You cannot create the new application."));
			}
			// Versions form a chain in which each application may have only one next version. A
			// second new version from the same source is refused.
			if (!Cntx.GetRefValue(fromInst, "NextVersion").IsEmpty) {
				throw new AlfaSolutionException(SolTr.Translate("The application already has a next version. " +
						"You cannot create the new application."));
			}
			// Passing true makes CopyApplication add the NextVersion relation and write the next
			// version string onto the target.
			CopyApplication(fromInst, toInst, true);

			// Update dates
			DateTime endTime = Cntx.GetDateTimeValue(fromInst, "EndDate");
			// Runs only if the source has an end date. The new version then starts the day after
			// the source ends and ends five years after that start; for example, a source ending
			// on the last day of a year gives a start on the first day of the next year. With no
			// end date, the dates copied by CopyApplication are kept.
			if (endTime != DateTime.MinValue) {
				endTime = endTime.AddDays(1);
				Cntx.PutValue(toInst, "StartDate", endTime);
				Cntx.PutValue(toInst, "EndDate", endTime.AddYears(5));
			}
			// Update object state
			toInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));

			// The default release status is applied last, after all copying is done.
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, toInst);
		}

		/// <summary> Copies application1 to application2
		/// and connects application2 as a variant of application1. </summary>
		public void CreateNewVariant(AlfaReference fromRef, AlfaReference toRef, string aSuffix) {
			AlfaModelSource ms = Cntx.ModelSource;
			AlfaInstance fromInst = ms.GetActualInstance(fromRef);
			AlfaInstance toInst = ms.GetActualInstance(toRef);
			CopyApplication(fromInst, toInst, false);

			// Update version
			string fromVers = Cntx.GetStrValue(fromInst, "Version");
			// The variant's version is the source version, a space and the suffix; for example,
			// "2.0" with suffix "B" gives "2.0 B".
			Cntx.PutValue(toInst, "Version", fromVers + " " + aSuffix);

			// IsVariant checks this VariantOf relation. CreateNewVersion and CheckAndCopyObject
			// refuse to use any application that has it as their source.
			ms.AddRelation(toInst, "VariantOf", fromInst);

			// Update object state
			toInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));

			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, toInst);
		}

		/// <summary>
		/// A plain copy: it adds no version or variant link and does not reset ObjectState. Only
		/// the release status is set after copying.
		/// </summary>
		public void CreateApplicationAsCopy(AlfaInstance fromInst, AlfaInstance toInst) {
			CopyApplication(fromInst, toInst, false);
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, toInst);
		}

		/// <summary> Copies application1 to application2
		/// If bNextVersion the two applications will be connected (No objects copied).</summary>
		public void CopyApplication(AlfaInstance fromInst, AlfaInstance toInst, bool bNextVersion) {
			// Maps each source reference to its copy. It is seeded with the application itself, so
			// anything that pointed at the source application is redirected to the target.
			// Hashtable.Add throws when a key is already present, so each source object can be
			// mapped only once.
			Hashtable map = new Hashtable();
			map.Add(fromInst.Reference, toInst.Reference);

			AlfaModelSource ms = Cntx.ModelSource;
			AlfaSql sql;
			string nextVersStr = "";
			if (bNextVersion) {
				// The next version string is computed from the source before any properties are
				// copied. It is written at the NextVersion step below.
				nextVersStr = CommonUtil.CreateNextVersionString(Cntx, fromInst);
			}

			// Copy artifact properties.
			ArtifactManager artMngr = SolutionFactory.CreateArtifactManager(Cntx);
			artMngr.CopyArtifactProperties(fromInst, toInst, false);

			// Copy basic attributes.
			ms.CopyInstance(fromInst, toInst, "ShortName,Version,ICTObject,Processes,Products,Domain");
			ms.CopyInstance(fromInst, toInst, "StartDate,EndDate,BaseApplicationID");
			ms.CopyInstance(fromInst, toInst, "Icon");

			if (bNextVersion) {
				ms.AddRelation(fromInst, "NextVersion", toInst);
				// This must follow the CopyInstance call that copies Version. If the order were
				// reversed, the copied source version would replace the new version string.
				Cntx.PutValue(toInst, "Version", nextVersStr);
			}
			ms.CopyInstance(fromInst, toInst, "ApplicationGroups");

			//Add associations to Domains. 
			sql = new AlfaSql("Domain", "", "");
			// Every domain that lists the source application also gets the target added to its
			// AssociatedObjects. The source stays associated with those domains.
			sql.Where = "AssociatedObjects CONTAINS '" + fromInst.Reference + "'";
			AlfaDataSet appDs = Cntx.GetDataSet(sql);
			for (int i = 0; i < appDs.Count; i++) {
				AlfaReference domainRef = appDs[i].Reference;
				Cntx.ModelSource.AddRelation(domainRef, "AssociatedObjects", toInst.Reference);
			}

			// Copy and update the platform
			AlfaReference platRef = Cntx.GetRefValue(fromInst, "Platform");
			// The target gets its own new Platform object instead of sharing the source's. Only
			// PlatformTemplate and ConsistsOf are copied onto it. If the source's platform
			// reference does not resolve, the target is left without a platform.
			if (!platRef.IsEmpty) {
				AlfaInstance platTemp = Cntx.GetInstance(platRef);
				if (platTemp != null) {
					AlfaInstance newPlatInst = Cntx.CreateInstance("Platform");
					Cntx.ModelSource.AddRelation(toInst, "Platform", newPlatInst);

					// Copy the basic platform properties (template and content)
					Cntx.ModelSource.CopyInstance(platTemp, newPlatInst, "PlatformTemplate,ConsistsOf");
				}
			}

			//Get the platform elements.
			AlfaReference platformRef = Cntx.GetRefValue(toInst, "Platform");

			// Copy components
			// We cannot copy the local components until before having copied the information flows
			// because the copying of information flows update the state to the planned part
			GetLocalComponentsDataSet(Cntx, fromInst.Reference);
			// References are resolved to actual instances, and those that no longer resolve are
			// removed before copying.
			AlfaRefArray orgCompRefs = GetLocalComponents(Cntx, fromInst.Reference);
			AlfaInstRefArray orgComps = new AlfaInstRefArray(orgCompRefs);
			Cntx.ModelSource.GetActualInstances(orgComps);
			orgComps.RemoveNullInstances();

			ComponentManager compMngr = SolutionFactory.CreateComponentManager(Cntx);

			AlfaInstArray fromCompInstArr = new AlfaInstArray();
			AlfaInstArray toCompInstArr = new AlfaInstArray();

			// Copy local components, but don't assign subcomponents yet.
			for (int i = 0; i < orgComps.Count; i++) {
				AlfaInstance fromCompInst = orgComps[i].Instance;
				AlfaInstance toCompInst = Cntx.CreateInstance("LocalComponent");
				// The mapping is recorded before CopyLocalComponent runs, so the map already holds
				// this component's entry when the copy call receives the map.
				map.Add(fromCompInst.Reference, toCompInst.Reference);
				fromCompInstArr.Add(fromCompInst);
				toCompInstArr.Add(toCompInst);
				toCompInst.PutValue("Owner", toInst.Reference);

				// Created as LocalComponent not Application specific type
				compMngr.CopyLocalComponent(fromCompInst, toCompInst, map);

			}
			// Subcomponents are resolved in a second pass, once every component has been created
			// and mapped. This lets a subcomponent link point at a copy that the first loop
			// created later.
			for (int i = 0; i < fromCompInstArr.Count; i++) {
				compMngr.RescanSubComponent(fromCompInstArr[i], toCompInstArr[i], map);
			}

			//Copy Business services.
			AlfaClass busServClass = ms.FindClassByName("BusinessService");
			// Business services are copied only when the model defines a BusinessService class.
			if (busServClass != null) {
				// Copy methods at the top level
				AlfaRefArray fromBusServ = BusinessServiceManager.GetObjectServices(Cntx, fromInst.Reference).GetRowsReferences();
				if (fromBusServ.Count > 0) {
					AlfaInstRefArray fromBusServs = new AlfaInstRefArray(fromBusServ);
					ms.GetActualInstances(fromBusServs);
					for (int i = 0; i < fromBusServs.Count; i++) {
						AlfaInstance fromBusI = fromBusServs[i].Instance;
						if (fromBusI == null) {
							continue;
						}

						// Hashtable returns null for a missing key. A service that is already
						// mapped (the component copy calls above receive the map) only has its
						// Object and Provider moved to the target. Any other service is copied and
						// recorded in the map.
						AlfaReference cpRef = (AlfaReference)map[fromBusI.Reference];
						if (cpRef != null) {
							AlfaInstance cpInst = Cntx.GetInstance(cpRef);
							if (cpInst != null) {
								cpInst.PutValue("Object", toInst.Reference);
								cpInst.PutValue("Provider", toInst.Reference);
							}
						} else {
							AlfaInstance toBusI = ms.CreateInstance(busServClass);
							BusinessServiceManager.CopyBusinessService(Cntx, fromBusI, toBusI, true, true);
							toBusI.PutValue("Object", toInst.Reference);
							toBusI.PutValue("Provider", toInst.Reference);
							map.Add(fromBusI.Reference, toBusI.Reference);
						}
					}
				}
			}

			//Copy routed services.
			AlfaRefArray routedServs = Cntx.GetRefArrayValue(fromInst, "RoutedServices");
			// Routed services are not duplicated. The target is related to the same service
			// objects as the source.
			for (int i = 0; i < routedServs.Count; i++) {
				ms.AddRelation(toInst.Reference, "RoutedServices", routedServs[i]);
			}

			string retiredStateName = ObjectStateManager.GetRetiredStateName(Cntx);
			// Copy information flows.
			sql = new AlfaSql("InformationFlow", "");
			// Selects flows with either owner equal to the source. Repeated rows are removed so
			// that each flow is copied once.
			sql.Where = "(OR FromOwner Contains '" + fromInst.Reference + "' ToOwner Contains '" + fromInst.Reference + "')";
			AlfaDataSet ifDs = Cntx.GetDataSet(sql);
			ifDs.RemoveDuplications();

			AlfaClass ifClass = ms.FindClassByName("InformationFlow");
			for (int i = 0; i < ifDs.Count; i++) {
				AlfaInstance fromIf = ms.GetActualInstance(ifDs[i].Reference);
				// New version copy information flows that is not retired.
				if (bNextVersion && Cntx.GetStrValue(fromIf, "ObjectState") == retiredStateName) {
					continue;
				}

				AlfaInstance toIf = ms.CreateInstance(ifClass);
				InformationFlowManager.Copy(Cntx, fromIf, toIf);
				// Flow ends are rewired through the map, so ends on the source application or its
				// mapped components point at their copies.
				InformationFlowManager.CopyFromToObjects(Cntx, fromIf, toIf, map);
				toIf.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));

				InformationFlowManager.CreateName(Cntx, toIf);
			}

			// Copy information flows connected to interface systems.
			if (bNextVersion && SolutionOptionsManager.GetOptions(Cntx).CreateIFForInterfaceSystemNewVersion) {
				sql = new AlfaSql("InformationFlow", "");
				sql.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
				sql.Where = "(AND InterfaceSystem.InterfaceType IS NULL InterfaceSystem.System = " + fromInst.Reference.ToSqlString() + " )";
				ifDs = Cntx.GetDataSet(sql);
				ifDs.RemoveDuplications();

				ifClass = ms.FindClassByName("InformationFlow");
				for (int i = 0; i < ifDs.Count; i++) {
					AlfaInstance fromIf = ms.GetActualInstance(ifDs[i].Reference);
					if (bNextVersion && Cntx.GetStrValue(fromIf, "ObjectState") == retiredStateName) {
						continue; // New version copy information flows that is not retired.
					}
					AlfaInstance toIf = ms.CreateInstance(ifClass);

					// FullCopy receives the map and replaces the separate Copy and
					// CopyFromToObjects calls used in the loop above. These flows also get the
					// default release status, which the first loop does not set.
					InformationFlowManager.FullCopy(Cntx, fromIf, toIf, map);
					toIf.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));
					InformationFlowManager.CreateName(Cntx, toIf);
					ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, toIf);
				}
			}

			// Copy business supports.
			AlfaClass bsClass = ms.FindClassByName("BusinessSupport");
			// Business supports are copied only when the model defines the BusinessSupport class.
			if (bsClass != null) {
				appDs = BusinessSupportManager.GetObjectBusinessSupportDataSet(Cntx, fromInst.Reference);
				// Copy methods at the top level
				AlfaRefArray fromSup = appDs.GetRowsReferences();
				AlfaInstRefArray fromSups = new AlfaInstRefArray(fromSup);
				ms.GetActualInstances(fromSups);
				for (int i = 0; i < fromSups.Count; i++) {
					AlfaInstance fromBusSup = fromSups[i].Instance;
					if (fromBusSup == null) {
						continue;
					}

					// As with flows, retired supports are dropped only when creating a new
					// version.
					if (bNextVersion && Cntx.GetStrValue(fromBusSup, "ObjectState") == retiredStateName) {
						continue; // New version copy business support that is not retired.
					}

					AlfaInstance toBSup = ms.CreateInstance(bsClass);
					BusinessSupportManager.Copy(Cntx, fromBusSup, toBSup, true);
					// Relevance and the date range are copied in addition to
					// BusinessSupportManager.Copy, and the copy is related to the target through
					// Object.
					ms.CopyInstance(fromBusSup, toBSup, "Relevance,StartDate,EndDate");
					ms.AddRelation(toBSup, "Object", toInst);
					toBSup.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));

					AlfaRefArray fromBusServs2 = Cntx.GetRefArrayValue(fromBusSup, "BusinessServices");
					if (fromBusServs2.Count != 0) {
						for (int cond = 0; cond < fromBusServs2.Count; cond++) {
							// Each linked service is replaced by its mapped copy when one exists;
							// otherwise the original service stays linked. Example: links to S1
							// (copied as S1') and S2 (unmapped) become S1' and S2 on the copy.
							AlfaReference cpRef = (AlfaReference)map[fromBusServs2[cond]];
							if (cpRef != null) {
								Cntx.AddRelation(toBSup.Reference, "BusinessServices", cpRef);
							} else {
								Cntx.AddRelation(toBSup.Reference, "BusinessServices", fromBusServs2[cond]);
							}
						}
					}
				}
			}

			// Copy business data usages
			BusinessObjectManager.CopyObjectData(Cntx, fromInst, toInst);

			ObjectLifeCycleManager.CopyLifeCycle(Cntx, fromInst.Reference, toInst.Reference);

			// Diagrams get the full map, so diagram content can refer to the copied components,
			// services and the target.
			DiagramManager.CopyDiagrams(Cntx, fromInst, toInst, map);

			// Copy indicators
			EvaluationManager evalMgnr = new EvaluationManager(Cntx);
			evalMgnr.CopyIndicators(fromInst.Reference, toInst.Reference);
		}

		/// <summary>
		/// With IF_Type.Input, selects flows whose ToOwner is in appRefs and returns their
		/// FromOwner values. Any other type selects on FromOwner and returns the ToOwner values. An
		/// empty input returns an empty array without running a query.
		/// </summary>
		public static AlfaRefArray GetConnectedApplications(IAlfaContext aCntx, AlfaRefArray appRefs,
				IF_Type aType, string aClassName = "InformationFlow") {
			if (appRefs.Count == 0) {
				return new AlfaRefArray();
			}
			AlfaSql sql = new AlfaSql(aClassName, "FromOwner,ToOwner");
			if (aType == IF_Type.Input) {
				sql.Where = "ToOwner IN " + appRefs.ToString_AQL();
			} else {
				sql.Where = "FromOwner IN " + appRefs.ToString_AQL();
			}
			AlfaDataSet ifDs = aCntx.GetDataSet(sql);
			ifDs.RemoveDuplications();
			AlfaRefArray appArr = new AlfaRefArray();
			if (aType == IF_Type.Input) {
				appArr = ifDs.GetColumnRefArray("FromOwner");
			} else {
				appArr = ifDs.GetColumnRefArray("ToOwner");
			}
			int appClsID = aCntx.GetClassId("Application");
			// The owner list is filtered against the Application class id before it is returned.
			appArr.RemoveIfClass(appClsID, false);
			return appArr;
		}

		/// <summary>
		/// Same direction logic as GetConnectedApplications, but it matches with ContainsOR on a
		/// comma-separated list and filters against the Peripheral class id.
		/// </summary>
		public static AlfaRefArray GetConnectedPeripherals(IAlfaContext aCntx, AlfaRefArray appRefs,
				IF_Type aType, string aClassName = "InformationFlow") {
			if (appRefs.Count == 0) {
				return new AlfaRefArray();
			}
			AlfaSql sql = new AlfaSql(aClassName, "FromOwner,ToOwner");
			if (aType == IF_Type.Input) {
				sql.Where = "ToOwner ContainsOR '" + appRefs.ToCommaString() + "'";
			} else {
				sql.Where = "FromOwner ContainsOR '" + appRefs.ToCommaString() + "'";
			}

			AlfaDataSet ifDs = aCntx.GetDataSet(sql);
			ifDs.RemoveDuplications();
			AlfaRefArray appArr = new AlfaRefArray();
			if (aType == IF_Type.Input) {
				appArr = ifDs.GetColumnRefArray("FromOwner");
			} else {
				appArr = ifDs.GetColumnRefArray("ToOwner");
			}
			int periClsID = aCntx.GetClassId("Peripheral");
			appArr.RemoveIfClass(periClsID, false);
			return appArr;
		}

		/// <summary>
		/// Selects flows whose two owners both belong to objRefs, that is, connections inside the
		/// set.
		/// </summary>
		public static ObjectConnectionArray GetConnectionsBetweenObjects(IAlfaContext aCntx,
				AlfaRefArray objRefs, string aClassName = "InformationFlow") {
			if (objRefs.Count == 0) {
				return new ObjectConnectionArray();
			}
			AlfaSql sql = new AlfaSql(aClassName, "FromOwner,From,ToOwner,To");
			sql.Where = "(AND FromOwner ContainsOR '" + objRefs.ToCommaString() + "' ToOwner ContainsOR '" + objRefs.ToCommaString() + "')";
			AlfaDataSet ifDs = aCntx.GetDataSet(sql);
			ifDs.RemoveDuplications();
			int compClsID = aCntx.GetClassId("LocalComponent");
			ObjectConnectionArray fromToComp = new ObjectConnectionArray();
			for (int i = 0; i < ifDs.Count; i++) {
				AlfaReference fromR = ifDs.GetReference(i, "FromOwner");
				AlfaReference toR = ifDs.GetReference(i, "ToOwner");
				AlfaReference from = ifDs.GetReference(i, "From");
				AlfaReference to = ifDs.GetReference(i, "To");
				ObjectConnection con = new ObjectConnection(ifDs[i].Reference, fromR, toR);
				// A flow end is recorded as a component only when its class id equals
				// LocalComponent's. For any other end, the component reference on the connection
				// is left unset.
				if (from.ClassId == compClsID) {
					con.fromCompRef = from;
				}
				if (to.ClassId == compClsID) {
					con.toCompRef = to;
				}
				fromToComp.Add(con);
			}
			return fromToComp;
		}


		/// <summary>
		/// Selects flows with either owner in objRefs.
		/// InformationFlowManager.ReviseConnectionDataSet then adjusts the result.
		/// </summary>
		public static AlfaDataSet GetConnectionsDataSet(IAlfaContext aCntx, AlfaRefArray objRefs) {
			if (objRefs.Count == 0) {
				return aCntx.CreateDataSet("", "");
			}
			AlfaSql sql = new AlfaSql("InformationFlow", "Name,NameSuffix,ObjectState,StartDate,EndDate,From,To,FromOwner,ToOwner,SourceInterface,TargetInterface");
			sql.Where = "(OR FromOwner ContainsOR '" + objRefs.ToCommaString() + "' ToOwner ContainsOR '" + objRefs.ToCommaString() + "')";
			AlfaDataSet ifDs = aCntx.GetDataSet(sql);
			ifDs.RemoveDuplications();
			InformationFlowManager.ReviseConnectionDataSet(aCntx, ifDs);
			return ifDs;
		}

		// For reporting purpose
		public static AlfaDataSet GetConnectionsDataSetReport(IAlfaContext aCntx, AlfaRefArray objRefs, string aClassName = "InformationFlow") {
			if (objRefs.Count == 0) {
				return aCntx.CreateDataSet("", "");
			}
			AlfaStrArray props = AlfaStrArray.FromCommaString("Name,NameSuffix,ObjectState,StartDate,EndDate,From,To,FromOwner,ToOwner,SourceInterface,TargetInterface");
			AlfaSql sql = new AlfaSql(aClassName, props.ToCommaString());
			sql.Where = "(OR FromOwner ContainsOR '" +
				objRefs.ToCommaString() + "' ToOwner ContainsOR '" +
				objRefs.ToCommaString() + "' SourceInterface ContainsOR '" +
				objRefs.ToCommaString() + "' TargetInterface ContainsOR '" +
				objRefs.ToCommaString() + "')";
			AlfaDataSet ifDs = aCntx.GetDataSet(sql);
			ifDs.RemoveDuplications();

			// The second query joins InterfaceSystem, so every property is prefixed with the class
			// name; for example, "Name" becomes "InformationFlow.Name".
			props.AddPrefix(aClassName + ".");
			sql = new AlfaSql(aClassName, props.ToCommaString());
			sql.Join = "Innerjoin InterfaceSystem ON InterfaceSystem.InformationFlow = " + aClassName + ".RefStr";
			sql.Where = "InterfaceSystem.System ContainsOR '" + objRefs.ToCommaString() + "'";
			AlfaDataSet ifIsDs = aCntx.GetDataSet(sql);
			ifDs.AddDataSet(ifIsDs, false);
			ifDs.RemoveDuplications();

			// If nothing matched in either query, a fresh empty data set is returned and the
			// report helpers are not called.
			if (AlfaDataSet.IsNullOrEmpty(ifDs)) {
				return aCntx.CreateDataSet("", "");
			}
			InformationFlowManager.AddReportInformationToConnectionDataSet(aCntx, ifDs);
			InformationFlowManager.ReviseConnectionDataSet(aCntx, ifDs);
			return ifDs;
		}

		public static ObjectConnectionArray GetLocalComponentConnections(IAlfaContext aCntx,
				AlfaRefArray objRefs, string aClassName = "InformationFlow") {
			ObjectConnectionArray cons = new ObjectConnectionArray();
			if (objRefs.Count == 0) {
				return cons;
			}
			AlfaClass cls = aCntx.FindClassByName(aClassName);
			if (cls == null) {
				return cons;
			}
			// Queries the class's table directly with SQL, matching flows whose owners or from/to
			// ends are in the set. If the model lacks the class, an empty result is returned.
			string sqlCmd = string.Format(
					"SELECT REFSTR,A_FROM,A_TO FROM {0} "
					+ "WHERE FROMOWNER IN {1} OR TOOWNER IN {1} OR A_FROM IN {1} OR A_TO IN {1}",
				cls.DBTableName, objRefs.ToSqlArray());

			AlfaDataSet ifDs = aCntx.ModelSource.GetDataSetSql(sqlCmd);
			for (int i = 0; i < ifDs.Count; i++) {
				AlfaReference fromR = ifDs.GetReference(i, "REFSTR");
				AlfaReference fromC = ifDs.GetReference(i, "A_FROM");
				AlfaReference toC = ifDs.GetReference(i, "A_TO");
				// Each connection holds the flow and its From and To ends themselves, not the
				// owners.
				cons.Add(new ObjectConnection(ifDs[i].Reference, fromC, toC));
			}
			return cons;
		}

		/// <summary>
		/// Combines the applications' direct Processes with the XObject of every business support
		/// whose Object is one of the applications, then removes duplicates.
		/// </summary>
		public static AlfaRefArray GetSupportedProcesses(IAlfaContext aCntx, AlfaRefArray appRefs) {
			if (appRefs.Count == 0) {
				return new AlfaRefArray();
			}
			AlfaDataSet appDs = aCntx.GetDataSet(appRefs, "Processes", "");
			AlfaRefArray prcsRefs = appDs.GetColumnRefArray("Processes");

			AlfaSql sql = new AlfaSql("BusinessSupport", "XObject");
			sql.Where = "(AND XObject IS NOT NULL Object ContainsOR '" + appRefs.ToCommaString() + "')";
			appDs = aCntx.GetDataSet(sql);
			prcsRefs.Add(appDs.GetColumnRefArray("XObject"));

			prcsRefs.RemoveDuplications();
			return prcsRefs;
		}

		public static AlfaRefArray GetLocalComponents(IAlfaContext aCntx, AlfaReference aBaseRef) {
			string className = "LocalComponent";
			string clsName = aCntx.GetClassName(aBaseRef);
			// Unlike GetPlatformComponents, this checks exact class names instead of a "Solution"
			// prefix. There is no tier/layer filter, so every owned component is returned.
			if (clsName.Equals("SolutionApplication") || clsName.Equals("SolutionComponent")) {
				className = "SolutionLocalComponent";
			}
			AlfaSql sql = new AlfaSql(className, "Name,Version");
			sql.Where = "Owner Contains '" + aBaseRef + "'";
			return aCntx.GetDataSet(sql).GetRowsReferences();
		}

		public static AlfaDataSet GetLocalComponentsDataSet(IAlfaContext aCntx, AlfaReference aBaseRef) {
			string className = "LocalComponent";
			string clsName = aCntx.GetClassName(aBaseRef);
			if (clsName.Equals("SolutionApplication") || clsName.Equals("SolutionComponent")) {
				className = "SolutionLocalComponent";
			}
			return GetClassLocalComponentsDataSet(aCntx, aBaseRef, className, "");
		}

		public static AlfaDataSet GetClassLocalComponentsDataSet(IAlfaContext aCntx,
				AlfaReference aBaseRef, string aClassName, string aStereotype) {
			AlfaSql sql = new AlfaSql(aClassName, "Name,Version,Standard,Tier,Layer,Component,Stereotype", "Name,Version,Stereotype");
			sql.Where = "Owner Contains '" + aBaseRef + "'";
			// An empty stereotype means no stereotype filter. Otherwise, the owner condition is
			// wrapped in an AND with the stereotype.
			if (aStereotype != "") {
				sql.Where = "(AND Stereotype = '" + aStereotype + "' " + sql.Where + ")";
			}
			AlfaDataSet compDs = aCntx.GetDataSet(sql);
			// Name and Version are merged into the Name column with " v." between them.
			compDs.JoinColumns("Name,Version", "Name", " v.");
			compDs.AddColumn("TierName", AlfaValueType.Text, true);
			compDs.AddColumn("LayerName", AlfaValueType.Text, true);

			// Clean up the plaform tiers and layers
			sql = new AlfaSql("PlatformTier", "Name");
			AlfaDataSet tierDs = aCntx.GetDataSet(sql);
			sql = new AlfaSql("PlatformLayer", "Name");
			AlfaDataSet layerDs = aCntx.GetDataSet(sql);
			for (int i = 0; i < compDs.Count; i++) {
				AlfaReference tierRef = compDs.GetReference(i, "Tier");
				if (!tierRef.IsEmpty) {
					int ind = tierDs.Rows.IndexOf(tierRef);
					if (ind != -1) {
						compDs.PutValue(i, "TierName", tierDs.GetString(ind, "Name"));
					}
				}
				// The tierRef variable is reused here to hold the layer reference.
				tierRef = compDs.GetReference(i, "Layer");
				if (!tierRef.IsEmpty) {
					int ind = layerDs.Rows.IndexOf(tierRef);
					if (ind != -1) {
						compDs.PutValue(i, "LayerName", layerDs.GetString(ind, "Name"));
					}
				}
			}

			// Setup data set info
			compDs.Info = new AlfaDataSetInfo();
			// Each entry gives a translated header, the column's position and a display width.
			compDs.Info.CreateColInfo(SolTr.Translate("Name"), compDs.Columns.IndexOf("Name"), 30);
			compDs.Info.CreateColInfo(SolTr.Translate("Standard"), compDs.Columns.IndexOf("Standard"), 20);
			compDs.Info.CreateColInfo(SolTr.Translate("Stereotype"), compDs.Columns.IndexOf("Stereotype"), 10);
			compDs.Info.CreateColInfo(SolTr.Translate("Platform Tier"), compDs.Columns.IndexOf("TierName"), 20);
			compDs.Info.CreateColInfo(SolTr.Translate("Platform Layer"), compDs.Columns.IndexOf("LayerName"), 20);
			return compDs;
		}

		public void DeleteApplication(AlfaReference anAppRef) {
			ICTObjectManager.OnDeleteICTObject(Cntx, anAppRef);
		}

		/// <summary> Move local component from one application to another </summary>
		public static void MoveLocalComponent(IAlfaContext aCntx,
				AlfaInstance fromInst, AlfaInstance toInst, AlfaInstance aComp) {
			// If any argument is null, the method returns without changing anything.
			if (fromInst == null || toInst == null || aComp == null) {
				return;
			}
			aComp.PutValue("Owner", toInst.Reference);
			// Update owners on information flows assosiated with component
			AlfaSql sql = new AlfaSql("InformationFlow", "From,To");
			sql.Where = string.Format("(OR From = '{0}' To = '{0}')", aComp.Reference);
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			for (int i = 0; i < ds.Count; i++) {
				AlfaInstance ifInst = aCntx.GetInstanceForUpdate(ds[i].Reference);
				if (ifInst == null) {
					continue;
				}
				// Only the side that points at the component is re-owned. A flow from the
				// component to itself has both owners changed.
				if (ds.GetReference(i, "From").Equals(aComp.Reference)) {
					ifInst.PutValue("FromOwner", toInst.Reference);
				}
				if (ds.GetReference(i, "To").Equals(aComp.Reference)) {
					ifInst.PutValue("ToOwner", toInst.Reference);
				}
			}
		}

		/// <summary>
		/// Returns without change if either owner is empty. Each side owned by fromInst moves to
		/// toInst, and the flow is renamed afterwards.
		/// </summary>
		public static void MoveInformationFlow(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst,
				AlfaInstance anIF, Hashtable aHash) {
			if (fromInst == null || toInst == null || anIF == null) {
				return;
			}
			AlfaModelSource ms = aCntx.ModelSource;
			AlfaReference fromOwnRef = aCntx.GetRefValue(anIF, "FromOwner");
			AlfaReference toOwnRef = aCntx.GetRefValue(anIF, "ToOwner");
			AlfaReference fromRef = aCntx.GetRefValue(anIF, "From");
			AlfaReference toRef = aCntx.GetRefValue(anIF, "To");
			if (fromOwnRef.IsEmpty || toOwnRef.IsEmpty) {
				return;
			}

			// Update owners on information flows assosiated with application(s),
			if (fromOwnRef.Equals(fromInst.Reference)) {
				anIF.PutValue("FromOwner", toInst.Reference);
				// The end is replaced by its mapped copy. If it has none, the end falls back to
				// the target application itself. Example: From is component C of the source and
				// the hash maps C to C', so From becomes C'.
				AlfaReference mappedFromRef = (AlfaReference)aHash[fromRef];
				if (mappedFromRef != null) {
					anIF.PutValue("From", mappedFromRef);
				} else {
					anIF.PutValue("From", toInst.Reference);
				}
			}
			if (toOwnRef.Equals(fromInst.Reference)) {
				anIF.PutValue("ToOwner", toInst.Reference);
				AlfaReference mappedToRef = (AlfaReference)aHash[toRef];
				if (mappedToRef != null) {
					anIF.PutValue("To", mappedToRef);
				} else {
					anIF.PutValue("To", toInst.Reference);
				}
			}
			InformationFlowManager.CreateName(aCntx, anIF);
		}

		public static void MoveBusinessSupport(IAlfaContext aCntx, AlfaInstance fromInst,
				AlfaInstance toInst, AlfaInstance aBS) {
			if (fromInst == null || toInst == null || aBS == null) {
				return;
			}
			AlfaReference xRef = aCntx.GetRefValue(aBS, "XObject");
			AlfaReference yRef = aCntx.GetRefValue(aBS, "YObject");
			DateTime time1 = aCntx.GetDateTimeValue(aBS, "StartDate");
			DateTime time2 = aCntx.GetDateTimeValue(aBS, "EndDate");
			AlfaRefArray aspectsRefs = aCntx.GetRefArrayValue(aBS, "Aspects");
			// Needs both X and Y references and both dates; a support missing any of them is not
			// moved.
			if (xRef.IsEmpty || yRef.IsEmpty || time1 == DateTime.MinValue || time2 == DateTime.MinValue) {
				return;
			}
			// If the target already has a support with the same X, Y, dates and aspects, the
			// support stays on the source.
			if (BusinessSupportManager.BusinessSupportExists(aCntx, "BusinessSupport",
				AlfaReference.Empty, toInst.Reference, xRef, yRef, time1, time2, aspectsRefs)) {
				// A business support with the same properties already exists
				return;
			}
			aBS.PutValue("Object", toInst.Reference);
		}

		public static void MoveBusinessService(IAlfaContext aCntx, AlfaInstance fromInst,
				AlfaInstance toInst, AlfaInstance aBS, Hashtable aHash) {
			if (fromInst == null || toInst == null || aBS == null) {
				return;
			}
			AlfaReference objRef = aCntx.GetRefValue(aBS, "Object");
			aCntx.GetRefValue(aBS, "Provider");
			// Object and Provider are first set to the target. An Object that pointed at something
			// other than the source application is then replaced by its mapped copy, or stays on
			// the target when there is no copy.
			aBS.PutValue("Object", toInst.Reference);
			aBS.PutValue("Provider", toInst.Reference);
			if (!objRef.Equals(fromInst.Reference)) {
				AlfaReference cpRef = (AlfaReference)aHash[objRef];
				if (cpRef != null) {
					aBS.PutValue("Object", cpRef);
				}
			}
		}

		/// <summary> Change the application on data usages </summary>
		public static void MoveBusinessData(IAlfaContext aCntx, AlfaInstance fromInst,
				AlfaInstance toInst, AlfaRefArray aDataRefs) {
			if (fromInst == null || toInst == null) {
				return;
			}

			// We update with native sql because we do not want to notice the change in model source
			// Other wise there could happen a lot of unwanted model source events
			AlfaNativeSql nativeSql = new AlfaNativeSql(
				string.Format("UPDATE BUSINESSDATAUSAGE SET OBJECT = '{0}' WHERE OBJECT = '{1}' AND DATA IN {2}",
					toInst.Reference, fromInst.Reference, aDataRefs.ToString_AQL()));
			// The update is queued to run when the transaction ends. It affects only usages whose
			// DATA is in aDataRefs.
			nativeSql.ExecutionType = AQLExecutionType.OnTransactionEnd;
			aCntx.ModelSource.ExecuteCommandSql(nativeSql);
		}

		public static void MoveBusinessProcess(IAlfaContext aCntx, AlfaInstance fromInst,
				AlfaInstance toInst, AlfaInstance aPrcs) {
			if (fromInst == null || toInst == null || aPrcs == null) {
				return;
			}
			AlfaModelSource ms = aCntx.ModelSource;
			// The process is removed from the source's Processes relation and added to the
			// target's.
			ms.RemoveRelation(fromInst, "Processes", aPrcs);
			ms.AddRelation(toInst, "Processes", aPrcs);
		}

		public static void MoveProduct(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst, AlfaInstance aPrd) {
			if (fromInst == null || toInst == null || aPrd == null) {
				return;
			}
			AlfaModelSource ms = aCntx.ModelSource;
			// Products are held in the "Products" relation, separate from the one MoveBusinessProcess
			// uses.
			ms.RemoveRelation(fromInst, "Products", aPrd);
			ms.AddRelation(toInst, "Products", aPrd);
		}

		public static void MoveVariant(IAlfaContext aCntx, AlfaInstance fromInst,
				AlfaInstance toInst, AlfaInstance aVariant) {
			if (fromInst == null || toInst == null || aVariant == null) {
				return;
			}
			AlfaModelSource ms = aCntx.ModelSource;
			// The variant's VariantOf link is moved from the old base application to the new one.
			ms.RemoveRelation(aVariant, "VariantOf", fromInst);
			ms.AddRelation(aVariant, "VariantOf", toInst);
		}

		public static AlfaRefArray GetVariants(IAlfaContext aCntx, AlfaReference appRef) {
			AlfaRefArray varRefs = new AlfaRefArray();
			// An empty reference returns an empty array without running a query.
			if (!appRef.IsEmpty) {
				AlfaSql sql = new AlfaSql("Application", "", "");
				sql.Where = "VariantOf = " + appRef.ToSqlString();
				AlfaDataSet varDs = aCntx.GetDataSet(sql);
				// For some reason it does not remove null rows so use check to see if the Ds is null
				if (!AlfaDataSet.IsNullOrEmpty(varDs)) {
					varRefs = varDs.GetRowsReferences();
				}
			}
			return varRefs;
		}

		public static AlfaRefArray GetVariants(IAlfaContext aCntx, AlfaRefArray appRefs) {
			AlfaRefArray varRefs = new AlfaRefArray();
			if (appRefs.Count > 0) {
				AlfaSql sql = new AlfaSql("Application", "", "");
				// Matches applications whose VariantOf is any of the given references.
				sql.Where = "VariantOf ContainsOR" + appRefs.ToSqlString();
				AlfaDataSet varDs = aCntx.GetDataSet(sql);
				// For some reason it does not remove null rows so use check to see if the Ds is null
				if (!AlfaDataSet.IsNullOrEmpty(varDs)) {
					varRefs = varDs.GetRowsReferences();
				}
			}
			return varRefs;
		}

		/// <summary>
		/// Checks the loaded instance; a null instance counts as not a variant.
		/// </summary>
		public static bool IsVariant(IAlfaContext aCntx, AlfaInstance appInst) {
			if (appInst == null) {
				return false;
			}
			return !aCntx.GetRefValue(appInst, "VariantOf").IsEmpty;
		}

		public static bool IsVariant(IAlfaContext aCntx, AlfaReference appRef) {
			if (appRef.IsEmpty) {
				return false;
			}
			// Reads VariantOf for a single application by reference. If no row is found, the
			// application counts as not a variant.
			AlfaSql sql = new AlfaSelectSql("Application", appRef, "VariantOf", "");
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			if (AlfaDataSet.IsNullOrEmpty(ds)) {
				return false;
			}
			return !ds.GetReference(0, "VariantOf").IsEmpty;
		}

		public AlfaRefArray GetPlatformTiers(AlfaReference appRef) {
			AlfaRefArray tiers = new AlfaRefArray();
			// The inner joins drop applications that have no platform or no platform template, so
			// either case returns an empty array.
			AlfaSql sql = new AlfaSql("Application", "PlatformTemplate.Tiers", "");
			sql.Join = "InnerJoin Platform ON Platform.RefStr = Application.Platform " +
				"InnerJoin PlatformTemplate ON PlatformTemplate.RefStr = Platform.PlatformTemplate";
			sql.Where = "Application.RefStr = " + appRef.ToSqlString();

			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count == 0) {
				return new AlfaRefArray();
			}
			// Returns the Tiers of the first joined row.
			return ds.GetRefArray(0, "PlatformTemplate.Tiers");
		}

		public AlfaRefArray GetPlatformLayers(AlfaReference appRef) {
			AlfaRefArray tiers = new AlfaRefArray();
			// Same join as GetPlatformTiers, but it reads the template's Layers.
			AlfaSql sql = new AlfaSql("Application", "PlatformTemplate.Layers", "");
			sql.Join = "InnerJoin Platform ON Platform.RefStr = Application.Platform " +
				"InnerJoin PlatformTemplate ON PlatformTemplate.RefStr = Platform.PlatformTemplate";
			sql.Where = "Application.RefStr = " + appRef.ToSqlString();

			AlfaDataSet ds = Cntx.GetDataSet(sql);
			if (ds.Count == 0) {
				return new AlfaRefArray();
			}
			return ds.GetRefArray(0, "PlatformTemplate.Layers");
		}

		protected override void CheckAndCopyObject(AlfaReference fromRef, AlfaReference toRef, out AlfaInstance fromInst, out AlfaInstance toInst) {
			// The base call sets both out instances. This override then applies the same existence
			// and variant checks as CreateNewVersion, and makes a plain copy without a NextVersion
			// link.
			base.CheckAndCopyObject(fromRef, toRef, out fromInst, out toInst);
			AlfaModelSource ms = Cntx.ModelSource;
			if (fromInst == null || toInst == null) {
				throw new AlfaSolutionException(SolTr.Translate("The selected application does not exist." +
					" You cannot create the new application."));
			}
			if (IsVariant(Cntx, fromInst)) {
				throw new AlfaSolutionException(SolTr.Translate("You may not base a new application version on an application variant."));
			}
			CopyApplication(fromInst, toInst, false);
		}

		public static RefHashArray GetInterfaceSystemConnections(IAlfaContext aCntx, AlfaReference anAppRef) {
			RefHashArray cons = new RefHashArray();
			// Selects the same interface-system flows that CopyApplication's optional step copies:
			// those whose InterfaceSystem row has this System and no InterfaceType.
			AlfaSql sql = new AlfaSql("InformationFlow", "");
			sql.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR";
			sql.Where = "(AND InterfaceSystem.InterfaceType IS NULL InterfaceSystem.System = " + anAppRef.ToSqlString() + " )";
			AlfaDataSet ifDs = aCntx.GetDataSet(sql);
			if (!AlfaDataSet.IsNullOrEmpty(ifDs)) {
				cons.Adjoin(ifDs.GetRowsReferences());
			}
			return cons;
		}
	}//endclass
}//endnamespace
