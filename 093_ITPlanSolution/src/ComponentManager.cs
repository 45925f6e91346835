/*
 * Creates and maintains component instances in the model: copies of components and successor
 * versions, the local components that point at a base component, and the platform elements tied to
 * it. CopyComponent is the shared copy path. CreateNewVersion, CreateComponentAsCopy and the
 * CheckAndCopyObject override all run through it. It fills a Hashtable that maps each source
 * reference to the reference of its new copy, and later steps use that table to point relations at
 * the copies instead of the originals. Order matters: local components and their business services
 * are created and recorded in the table before subcomponent links, information flows and service
 * providers are resolved. Other methods keep local components and platform elements in step with
 * their component's name and version, check components against a date and status, and build or
 * extend service mapping data.
 */
using System;
using System.Collections;

using QuanoLix;
using AlfaCore;
using static PrideRen.CommonUtil;

using QuanoLix.Utilities;
using System.Linq;

namespace ITPlanSolution
{
	/// <summary>
	/// Derives from ICTObjectVersionManager and overrides its CheckAndCopyObject hook; every
	/// instance method works through the inherited Cntx, while the static helpers take the context
	/// as a parameter.
	/// </summary>
	[AlfaClassAttribute( "SolutionManagerHandler" )]
	public class ComponentManager : ICTObjectVersionManager
	{
		
		/// <summary>
		/// Only hands the context to the base class; there is no state of its own.
		/// </summary>
		public ComponentManager(IAlfaContext aCntx)
            : base(aCntx) { }

		/// <summary>
		/// Returns the name of the first stereotype of the LocalComponent class, but only when the
		/// class has at least two stereotypes; a missing class or a single stereotype gives an
		/// empty string, which callers then pass on to SetStereotypeAndID unchanged.
		/// </summary>
		public static string GetLocalComponentTechStereotype(IAlfaContext aCntx) 
		{
			AlfaClass alfaClass = aCntx.FindClassByName("LocalComponent");
			if (alfaClass == null)
			{
                return "";
            }
            // The same two-stereotype rule guards both helpers, so the tech (index 0) and module
            // (index 1) names are either both available or both empty.
            if (alfaClass.Stereotypes.Count >= 2)
			{
                return alfaClass.Stereotypes[0].Name;
            }
			return "";
		}
		
				/// <summary>
				/// Companion to GetLocalComponentTechStereotype that returns the second stereotype
				/// name under the same conditions.
				/// </summary>
				public static string GetLocalComponentModuleStereotype(IAlfaContext aCntx) 
		{
			AlfaClass alfaClass = aCntx.FindClassByName("LocalComponent");
			if (alfaClass == null)
			{
                return "";
            }
            // With exactly two stereotypes this returns the second; with one, it returns empty
            // rather than reusing the first.
            if (alfaClass.Stereotypes.Count >= 2)
			{
                return alfaClass.Stereotypes[1].Name;
            }
			return "";
		}
		
		/// <summary>
		/// Returns the references of all Component instances whose Category equals the given
		/// category reference; no other columns are loaded.
		/// </summary>
		public static AlfaRefArray GetCategoryComponents(IAlfaContext aCntx, AlfaReference aCatRef)
		{
			AlfaSql sql = new AlfaSql("Component", "");
			// The category reference is written into the condition through its string form inside
			// single quotes.
			sql.Where = String.Format("Category = '{0}'" , aCatRef);
			return aCntx.GetDataSet(sql).GetRowsReferences();
		}

		/// <summary>
		/// Removes catalog element rows that have lost either their Component or their Catalog
		/// link, then deletes every PlatformElement whose Component list contains aRef; the
		/// component instance itself is not deleted in this method.
		/// </summary>
		public void DeleteComponent(AlfaReference aRef)
		{
			AlfaDeleteSql delSql = new AlfaDeleteSql("ComponentCatalogElement");
            // The query language puts the operator first, so this selects rows where Component is
            // null or Catalog is null, across all catalog elements rather than only those of aRef.
            delSql.Where = "(OR Component IS NULL Catalog IS NULL)";

            Cntx.ModelSource.ExecuteCommandSqlDirect(delSql, true);

			// Contains matches platform elements whose multi-valued Component relation includes
			// aRef among other values.
			AlfaSql sql = new AlfaSql("PlatformElement", "");
            sql.Where = "Component Contains '" + aRef + "'";

			AlfaDataSet dataSet = Cntx.GetDataSet(sql);
			// Each matching element is deleted through the context one at a time by its reference.
			for (int i = 0; i < dataSet.Count; i++)
			{
				Cntx.DeleteInstance(dataSet[i].Reference);
			}
		}

		/// <summary>
		/// Guards the deletion of a category: it returns silently when the category no longer
		/// exists and throws when it still has sub-categories in ConsistsOf; the deletion itself is
		/// left to the caller.
		/// </summary>
		public void DeleteComponentCategory(AlfaReference aCatRef)
		{
			AlfaInstance catInst = Cntx.GetInstance(aCatRef);
			if (catInst == null)
			{
				return;
			}
			
			// Only direct sub-categories are counted, which is enough, since any nonzero count
			// blocks the delete.
			AlfaRefArray subCatRefs = Cntx.GetRefArrayValue(catInst, "ConsistsOf");
			if (subCatRefs.Count > 0)
			{
				throw new AlfaSolutionException(SolTr.Translate("The selected category contains sub-categories and can't be deleted. To delete the category, you must move or delete any sub-categories."));
			}
		}

		/// <summary>
		/// A component may have only one immediate successor; any non-empty NextVersion reference
		/// makes this throw before a second one can be linked.
		/// </summary>
		public void CheckNextVersion(AlfaInstance fromInst)
		{
			if (!Cntx.GetRefValue(fromInst, "NextVersion").IsEmpty)
			{
				throw new AlfaSolutionException(SolTr.Translate("You may only define one immediate successor version for a component. A successor version has already been defined for the selected component."));
			}
		}
		
		/// <summary>
		/// Turns toRef into the successor of fromRef. It resolves both instances, refuses if a
		/// successor exists, copies everything with the version flag set, then moves the dates
		/// forward. For example, a source ending on day D gives a copy starting on D plus one day
		/// and ending five years after that start. Finally it puts the copy in the plan state and
		/// applies the default release status for copies.
		/// </summary>
		public void CreateNewVersion(AlfaReference fromRef, AlfaReference toRef)
		{
			AlfaModelSource modelSource = Cntx.ModelSource;

			AlfaInstance fromInst = modelSource.GetActualInstance(fromRef);
			AlfaInstance toInst = modelSource.GetActualInstance(toRef);

			if ((fromInst == null) ||(toInst == null))
			{
				throw new AlfaSolutionException(SolTr.Translate("The selected component does not exist. You cannot create the new component."));
			}

			// The successor check runs before CopyComponent, so nothing is copied or linked when
			// the source already has a NextVersion.
			CheckNextVersion(fromInst);
			CopyComponent(fromInst, toInst, true);

			// Initiera start- och slutdatum
			DateTime dt = Cntx.GetDateTimeValue(fromInst, "EndDate");
			// MinValue means the source has no end date; the copy then keeps the StartDate and
			// EndDate that CopyComponent took over unchanged.
			if (dt != DateTime.MinValue)
			{
				dt = dt.AddDays(1);
				// These writes replace the dates copied from the source in CopyComponent.
				Cntx.PutValue(toInst, "StartDate", dt);
				Cntx.PutValue(toInst, "EndDate", dt.AddYears(5));
			}

            // Statusvärden 
			toInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));

			// Runs last, so the release status is set on the fully copied instance.
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, toInst);
		}
		
		/// <summary>
		/// Plain copy without a NextVersion link or new version string; the copy keeps the source's
		/// Version and dates.
		/// </summary>
		public void CreateComponentAsCopy(AlfaInstance fromInst, AlfaInstance toInst)
		{
			CopyComponent(fromInst, toInst, false);
			ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx,toInst);
		}
		
		/// <summary>
		/// Copies fromInst into the existing toInst together with its platform, local components,
		/// information flows, business and technical services, object data, life cycle and
		/// indicators. With bNextVersion set, it also links toInst as NextVersion, gives it a new
		/// version string and skips retired information flows.
		/// </summary>
		public void CopyComponent(AlfaInstance fromInst, AlfaInstance toInst, bool bNextVersion)
		{
			// Keys are source references and values are the references of their copies; the
			// component itself is entered first so flows that end on the source component are
			// redirected to the copy.
			Hashtable hash = new Hashtable();
			hash.Add(fromInst.Reference, toInst.Reference);

			AlfaModelSource modelSource = ((AlfaContext)Cntx).ModelSource;

			// The version string is derived from the source instance before any property copy
			// happens.
			string newVersionStr = "";
			if (bNextVersion)
			{
				newVersionStr = CreateNextVersionString(Cntx, fromInst);
			}

            var fromArtifactManager = SolutionFactory.CreateArtifactManager(Cntx);
            // Artifact properties go first; the named property groups below then overwrite or add
            // the component-specific fields.
            fromArtifactManager.CopyArtifactProperties(fromInst, toInst, false);
			
			// Each CopyInstance call copies only the comma-separated properties it names; this
			// includes Version, which the successor branch below overwrites.
			modelSource.CopyInstance(fromInst, toInst, "ShortName,Version,Type,Category,ICTObject,VendorProduct,Vendor,Type,Domain");
			modelSource.CopyInstance(fromInst, toInst, "StartDate,EndDate,BaseApplicationID");
			modelSource.CopyInstance(fromInst, toInst, "Technologies,Vendor");
			modelSource.CopyInstance(fromInst, toInst, "ComponentGroups");

			// For a successor, the relation is added on the source and the copied Version is
			// replaced by the string computed earlier.
			if (bNextVersion)
			{
				modelSource.AddRelation(fromInst, "NextVersion", toInst);

				
				Cntx.PutValue(toInst, "Version", newVersionStr);
			}
			
			// The copy gets its own new Platform instance rather than sharing the source's; an
			// empty or unresolvable platform reference leaves the copy without one.
			AlfaReference platformRef = Cntx.GetRefValue(fromInst, "Platform");
			if (!platformRef.IsEmpty)
			{
				AlfaInstance platform = Cntx.GetInstance(platformRef);
				if (platform != null)
				{
					// The new platform receives a next-version string derived from the source
					// platform, and only its PlatformTemplate and ConsistsOf are copied.
					AlfaInstance newPlatform = Cntx.CreateInstance("Platform");
					Cntx.ModelSource.AddRelation(toInst, "Platform", newPlatform);
					string newPlatformVersion = CreateNextVersionString(Cntx, platform);
					Cntx.PutValue(newPlatform, "Version", newPlatformVersion);
					Cntx.ModelSource.CopyInstance(platform, newPlatform, "PlatformTemplate,ConsistsOf");
				}
			}

			// Local component references are resolved to their current instances, and entries that
			// no longer exist are dropped before copying.
			AlfaRefArray befLocCompRefs = ApplicationManager.GetLocalComponents(Cntx, fromInst.Reference);
			AlfaInstRefArray befLocCompInstRefs = new AlfaInstRefArray(befLocCompRefs);
			Cntx.ModelSource.GetActualInstances(befLocCompInstRefs);
			befLocCompInstRefs.RemoveNullInstances();

			AlfaInstArray belLocCompInsts = new AlfaInstArray();
			AlfaInstArray newLocCompInsts = new AlfaInstArray();

			// Each source local component gets a new LocalComponent owned by the copy; the two
			// arrays stay index-aligned for the second pass below.
			for (int j = 0; j < befLocCompInstRefs.Count; j++)
			{
				AlfaInstance actBelLocCompInst = befLocCompInstRefs[j].Instance;
				AlfaInstance newLocCompInst = Cntx.CreateInstance("LocalComponent");

				// Hashtable.Add throws if a key is already present, so each source local component
				// may appear only once in the list.
				hash.Add(actBelLocCompInst.Reference, newLocCompInst.Reference);

				belLocCompInsts.Add(actBelLocCompInst);
				newLocCompInsts.Add(newLocCompInst);

				// The owner is set before CopyLocalComponent, which also records the local
				// component's business services in the same table.
				newLocCompInst.PutValue("Owner", toInst.Reference);
				CopyLocalComponent(actBelLocCompInst, newLocCompInst, hash);
			}

			// Copy subcomponents after all has been created
			for (int j = 0; j < belLocCompInsts.Count; j++)
			{
				// Runs only after every new local component exists, so an AssignedComponents link
				// to a sibling that comes later in the list still finds its copy in the table.
				RescanSubComponent(belLocCompInsts[j], newLocCompInsts[j], hash);				
			}
			
			// Copy Information flows
			string retState = ObjectStateManager.GetRetiredStateName(Cntx);
			// Selects flows whose FromOwner or ToOwner contains the source component.
			AlfaSql sql = new AlfaSql("InformationFlow", "From,FromOwner,To,ToOwner") { Where = "(OR FromOwner Contains '" + fromInst.Reference + "' ToOwner Contains '" + fromInst.Reference + "')" };
			AlfaDataSet dataSet = Cntx.GetDataSet(sql);
			// Duplicate rows are removed so that each flow is copied only once.
			dataSet.RemoveDuplications();
			AlfaClass ifClass = modelSource.FindClassByName("InformationFlow");
			for (int i = 0; i < dataSet.Count; i++)
			{
				AlfaInstance actIFInst = modelSource.GetActualInstance(dataSet[i].Reference);
				// Retired flows are skipped only when making a successor version; a plain copy
				// takes every flow.
				if (bNextVersion && Cntx.GetStrValue(actIFInst, "ObjectState") == retState)
				{
					continue;
				}

				AlfaInstance newIFInst = modelSource.CreateInstance(ifClass);
                // Copy takes the flow's own data; CopyFromToObjects then uses the table so ends
                // pointing at the component or its copied local components point to the new
                // objects.
                InformationFlowManager.Copy(Cntx , actIFInst , newIFInst);

                InformationFlowManager.CopyFromToObjects(Cntx, actIFInst, newIFInst, hash);
			}

            // Extra pass for successor versions only, enabled by a solution option. It copies
            // flows attached through InterfaceSystem rows whose System is the source and whose
            // InterfaceType is empty.
            if (bNextVersion && SolutionOptionsManager.GetOptions(Cntx).CreateIFForInterfaceSystemNewVersion)
            {
                sql = new AlfaSql("InformationFlow", "")
                {
                    Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR",
                    Where = "(AND InterfaceSystem.InterfaceType IS NULL InterfaceSystem.System = " + fromInst.Reference.ToSqlString() + " )"
                };

                dataSet = Cntx.GetDataSet(sql);
                dataSet.RemoveDuplications();
                ifClass = modelSource.FindClassByName("InformationFlow");
                for (int i = 0; i < dataSet.Count; i++)
                {
                    AlfaInstance actIFInst = modelSource.GetActualInstance(dataSet[i].Reference);
                    if (bNextVersion && Cntx.GetStrValue(actIFInst, "ObjectState") == retState)
                    {
                        continue;
                    }

                    AlfaInstance newIFInst = modelSource.CreateInstance(ifClass);
                    // Unlike the first pass, each copy here is a full copy mapped through the
                    // table, put in the plan state, renamed and given the default release status.
                    InformationFlowManager.FullCopy(Cntx, actIFInst, newIFInst, hash);
                    newIFInst.PutValue("ObjectState", ObjectStateManager.GetPlanStateName(Cntx));

                    InformationFlowManager.CreateName(Cntx, newIFInst);

                    ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(Cntx, newIFInst);
                }
            }

			// Copy business services
			ifClass = modelSource.FindClassByName("BusinessService");
			// Skipped entirely when the model has no BusinessService class.
			if(ifClass != null){
				AlfaRefArray servRefs = BusinessServiceManager.GetObjectServices(Cntx , fromInst.Reference).GetRowsReferences();
				if (servRefs.Count > 0)
				{
					AlfaInstRefArray servInstRefs = new AlfaInstRefArray(servRefs);
					modelSource.GetActualInstances(servInstRefs);
					for (int j = 0; j < servInstRefs.Count; j++)
					{
						AlfaInstance actSrv = servInstRefs[j].Instance;
						if (actSrv != null)
						{
							// The Hashtable indexer returns null for a missing key; a non-null hit
							// means the service was already copied along with a local component,
							// so the copy only gains the component as an extra Provider.
							AlfaReference cServRef = (AlfaReference)hash[actSrv.Reference];
							if (cServRef != null)
							{
								modelSource.AddRelation(cServRef, "Provider", toInst.Reference);
							}
							else
							{
								// Services that were not copied yet become new BusinessService
								// instances with both Object and Provider set to the component
								// copy.
								AlfaInstance srvInst = modelSource.CreateInstance(ifClass);
                                BusinessServiceManager.CopyBusinessService(Cntx , actSrv , srvInst , true , true);
								srvInst.PutValue("Object", toInst.Reference);
								srvInst.PutValue("Provider", toInst.Reference);
							}
						}
					}
				}
			}
			
            // Object data and the life cycle are copied between the two component references after
            // the related objects exist.
            BusinessObjectManager.CopyObjectData(Cntx , fromInst , toInst);

            ObjectLifeCycleManager.CopyLifeCycle(Cntx, fromInst.Reference, toInst.Reference);

			// Copy service
			ifClass = modelSource.FindClassByName("Service");
			if(ifClass != null){
				// Each technical service is copied into a new Service instance and attached under
				// Services; references that resolve to nothing are skipped.
				AlfaRefArray techRefs = Cntx.GetRefArrayValue(fromInst, "Services");
				if (techRefs.Count > 0)
				{
					AlfaInstRefArray techInstRefs = new AlfaInstRefArray(techRefs);
					modelSource.GetActualInstances(techInstRefs);				
					for (int j = 0; j < techInstRefs.Count; j++)
					{
						AlfaInstance actSrv = techInstRefs[j].Instance;
						if (actSrv != null)
						{
							// The new Service instance is passed to CopyTechnicalService, whose
							// choice of operation class depends on the class of this instance.
							AlfaInstance techInst = modelSource.CreateInstance(ifClass);
							CopyTechnicalService(actSrv, techInst);
							modelSource.AddRelation(toInst , "Services", techInst);
						}
					}
				}				
			}

            // Indicators are copied last, from the source reference to the copy.
            var evalMngr = new EvaluationManager(Cntx);
            evalMngr.CopyIndicators(fromInst.Reference, toInst.Reference);

        }
		
		/// <summary>
		/// Copies one technical service into toInst, including fresh copies of its Operations and
		/// DataTypes children. Missing child classes or empty lists are skipped without error.
		/// </summary>
		public void CopyTechnicalService(AlfaInstance fromInst, AlfaInstance toInst)
		{
			AlfaModelSource modelSource = ((AlfaContext)Cntx).ModelSource;

            ArtifactManager.CopyArtifactProperties(Cntx , fromInst, toInst, true);
			
			modelSource.CopyInstance(fromInst, toInst, "WSDL,Namespaces,PortTypes,TargetNamespace,ObjectState,StartDate,EndDate,Version,ShortName,Vendor,SR_ServiceKey");
			
			string ss = "ServiceOperation";
			// For example, when toInst belongs to a solution class, the operations are created as
			// SolutionServiceOperation instead of ServiceOperation.
			if (ArchitecturePlanManager.IsSolutionClass(toInst.Class.Name))
			{
				ss = "SolutionServiceOperation";
			}

			AlfaClass operationClass = modelSource.FindClassByName(ss);
			// Each operation is recreated rather than shared, and both the named fields and the
			// public properties are copied.
			AlfaRefArray operRefs = Cntx.GetRefArrayValue(fromInst, "Operations");
			if (operationClass != null && operRefs.Count > 0)
			{
				AlfaInstRefArray operInstRefs = new AlfaInstRefArray(operRefs);
				modelSource.GetActualInstances(operInstRefs);				
				for (int i = 0; i < operInstRefs.Count; i++)
				{
					AlfaInstance actOper = operInstRefs[i].Instance;
					if (actOper != null)
					{
						AlfaInstance operInst = modelSource.CreateInstance(operationClass);
						modelSource.CopyInstance(actOper, operInst, "Name,Input,Output,Description,DataTypes");
						modelSource.CopyInstancePublicProperties(actOper, operInst);
						modelSource.AddRelation(toInst , "Operations", operInst);
					}
				}
			}

			// The same pattern is used for data types, always using the ServiceDataTypes class.
			operationClass = modelSource.FindClassByName("ServiceDataTypes");
			operRefs = Cntx.GetRefArrayValue(fromInst, "DataTypes");
			if (operationClass != null && operRefs.Count > 0)
			{
				AlfaInstRefArray operInstRefs = new AlfaInstRefArray(operRefs);
				modelSource.GetActualInstances(operInstRefs);				
				for (int i = 0; i < operInstRefs.Count; i++)
				{
					AlfaInstance actOper = operInstRefs[i].Instance;
					if (actOper != null)
					{
						AlfaInstance operInst = modelSource.CreateInstance(operationClass);
						modelSource.CopyInstance(actOper, operInst, "DataTypes");
						modelSource.CopyInstancePublicProperties(actOper, operInst);
						modelSource.AddRelation(toInst , "DataTypes", operInst);
					}
				}
			}
		}

		/// <summary>
		/// Adds copies of all technical services of one component to another, both given by
		/// reference. It returns silently when either component cannot be found.
		/// </summary>
		public void CopyTechnicalServices(AlfaReference aFromComp, AlfaReference aToComp)
		{
			AlfaModelSource modelSource = ((AlfaContext)Cntx).ModelSource;

            var fromInst = Cntx.GetInstance(aFromComp);
            // The target is fetched for update because Services relations are added to it below.
            var toInst = Cntx.GetInstanceForUpdate(aToComp);
            if (fromInst == null || toInst == null)
            {
                return;
            }

			// A solution-class target gets SolutionService copies; otherwise Service is used, and
			// nothing is copied if that class is missing.
			string s = "Service";
			if (ArchitecturePlanManager.IsSolutionClass(toInst.Class.Name))
			{
				s = "SolutionService";
			}

            AlfaClass srvClass = modelSource.FindClassByName(s);
			if (srvClass != null)
			{
				AlfaRefArray techRefs = Cntx.GetRefArrayValue(fromInst, "Services");
				if (techRefs.Count > 0)
				{
					AlfaInstRefArray techInstRefs = new AlfaInstRefArray(techRefs);
					modelSource.GetActualInstances(techInstRefs);				
					for (int j = 0; j < techInstRefs.Count; j++)
					{
						AlfaInstance actSrv = techInstRefs[j].Instance;
						if (actSrv != null)
						{
							AlfaInstance techInst = modelSource.CreateInstance(srvClass);
							CopyTechnicalService(actSrv, techInst);
							modelSource.AddRelation(toInst , "Services", techInst);
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills a freshly created local component from its source: fields including the Component
		/// link, object data, business services and technical services. The business services are
		/// registered in aHash for CopyComponent's later provider and flow steps.
		/// </summary>
		public void CopyLocalComponent(AlfaInstance fromInst, AlfaInstance toInst, Hashtable aHash)
		{
			AlfaModelSource modelSource = ((AlfaContext)Cntx).ModelSource;

            ArtifactManager.CopyArtifactProperties(Cntx, fromInst, toInst, true);
			
			// AssignedComponents is not copied here; RescanSubComponent links subcomponents
			// separately once all copies exist.
			modelSource.CopyInstance(fromInst, toInst, "ShortName,StartDate,EndDate,Version,Tier,Layer,Visible,Standard,Component,Type,Processes,AssignedPlatforms,StandardPlatform,IsMandatory,Stereotype");
			modelSource.CopyInstance(fromInst, toInst, "Icon");

			BusinessObjectManager.CopyObjectData(Cntx , fromInst , toInst);

			// Must run with the caller's table, because CopyComponent later looks up these service
			// copies to avoid duplicating them.
			CopyBusinessServices(fromInst, toInst, aHash);

			AlfaClass ifClass = modelSource.FindClassByName("Service");
			if(ifClass != null){
				AlfaRefArray techRefs = Cntx.GetRefArrayValue(fromInst, "Services");
				if (techRefs.Count > 0)
				{
					AlfaInstRefArray techInstRefs = new AlfaInstRefArray(techRefs);
					modelSource.GetActualInstances(techInstRefs);				
					for (int j = 0; j < techInstRefs.Count; j++)
					{
						AlfaInstance actSrv = techInstRefs[j].Instance;
						if (actSrv != null)
						{
							AlfaInstance techInst = modelSource.CreateInstance(ifClass);
							CopyTechnicalService(actSrv, techInst);
							modelSource.AddRelation(toInst , "Services", techInst);
						}
					}
				}
			}
		}

		// Måste finnas efter det att alla barn har skapats först
		public void RescanSubComponent(AlfaInstance fromComponent, AlfaInstance toComponent, Hashtable aHash)
		{
			// Only subcomponents found in the table are linked; a subcomponent outside the copied
			// set is left out of the new component.
			AlfaRefArray asubCompRefs = Cntx.GetRefArrayValue(fromComponent,"AssignedComponents");
			for (int i = 0; i < asubCompRefs.Count; i++)
			{
				// A missing key gives null from the Hashtable indexer, which is what the check
				// below relies on.
				AlfaReference newRef = (AlfaReference) aHash[asubCompRefs[i]];
				if (newRef != null)
				{
					Cntx.AddRelation(toComponent.Reference,"AssignedComponents", newRef);
				}
			}
		}

		/// <summary>
		/// Creates a BusinessService copy for each resolvable service of fromInst, attaches it to
		/// toInst as Object and Provider, and records the source-to-copy pair in aHash.
		/// </summary>
		public void CopyBusinessServices(AlfaInstance fromInst, AlfaInstance toInst, Hashtable aHash)
		{
			AlfaModelSource modelSource = ((AlfaContext)Cntx).ModelSource;
			AlfaInstRefArray servInstRefs = new AlfaInstRefArray(BusinessServiceManager.GetObjectServices(Cntx , fromInst.Reference).GetRowsReferences());
			modelSource.GetActualInstances(servInstRefs);
			servInstRefs.RemoveNullInstances();
			for (int i = 0; i < servInstRefs.Count; i++)
			{
				AlfaInstance actSrv = servInstRefs[i].Instance;
				AlfaInstance srvInst = modelSource.CreateInstance("BusinessService");

				// Add throws if the same service reference is already a key, for example when a
				// service is reachable from two copied objects.
				aHash.Add(actSrv.Reference, srvInst.Reference);

                BusinessServiceManager.CopyBusinessService(Cntx, actSrv, srvInst, true, true);
				srvInst.PutValue("Object", toInst.Reference);
				srvInst.PutValue("Provider", toInst.Reference);
			}
		}
		
		/// <summary>
		/// Makes toInst a standard local component based on the component at compRef, copying a few
		/// fields, linking Component to the source and copying its life cycle.
		/// </summary>
		public void CreateLocalComponentAsCopy(AlfaReference compRef, AlfaInstance toInst)
		{
			AlfaModelSource modelSource = ((AlfaContext)Cntx).ModelSource;

			AlfaInstance fromInst = modelSource.GetActualInstance(compRef);
            var toArtifactManager = SolutionFactory.CreateArtifactManager(Cntx);
            toArtifactManager.CopyArtifactProperties(fromInst, toInst, false);
			
			modelSource.CopyInstance(fromInst, toInst, "ShortName,Version,Type");
            modelSource.CopyInstance(fromInst, toInst, "Icon");

			// This Component link is what UpdateLocalComponents and DeleteLocalComponent later
			// query on.
			modelSource.AddRelation(toInst, "Component", fromInst);

			// Standard set to true makes this local component follow the base component's name and
			// version in UpdateLocalComponents.
			Cntx.PutValue(toInst, "Standard", true);
            
            ObjectLifeCycleManager.CopyLifeCycle(Cntx, compRef, toInst.Reference);
            
		}
		
		/// <summary>
		/// Prepares a new local component: if it has no stereotype yet, it receives the tech
		/// stereotype from the LocalComponent class, which is empty when that class has fewer than
		/// two stereotypes. The owner is then set.
		/// </summary>
		public void CreateLocalComponent(AlfaReference ownerRef, AlfaInstance localCompInst)
		{
			string s = Cntx.GetStrValue(localCompInst, "Stereotype");

			// An existing stereotype is kept; only null or empty values are replaced.
			if (string.IsNullOrEmpty(s))
			{
				s = GetLocalComponentTechStereotype(Cntx);
				Cntx.SetStereotypeAndID(localCompInst, s);
			}

			Cntx.PutValue(localCompInst, "Owner", ownerRef);
		}
		
		/// <summary>
		/// Deletes, in one direct command, every LocalComponent whose Owner contains ownerRef and
		/// whose Component contains comRef.
		/// </summary>
		public void DeleteLocalComponent(AlfaReference ownerRef, AlfaReference comRef)
		{
			AlfaDeleteSql sql = new AlfaDeleteSql("LocalComponent");
            sql.Where = "(AND Owner Contains '" + ownerRef + "' Component Contains '" + comRef + "')";

			Cntx.ModelSource.ExecuteCommandSqlDirect(sql, true);
		}

		
		/// <summary>
		/// Single-component version: throws if the base component is missing, fills localCompInst
		/// from it, links the owner only when it is an Application, makes the instance visible and
		/// always sets the tech stereotype.
		/// </summary>
		public void CreateLocalComponentAsCopyFromComponent(AlfaReference ownerRef, AlfaReference aCompRef, AlfaInstance localCompInst)
		{
			if (Cntx.GetInstance(aCompRef) == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
			}

			CreateLocalComponentAsCopy(aCompRef, localCompInst);

			// An empty owner or one of another class leaves the local component without an Owner
			// relation.
			if (!ownerRef.IsEmpty && Cntx.IsA(ownerRef, "Application"))
			{
				Cntx.AddRelation(localCompInst.Reference, "Owner", ownerRef);
			}

			localCompInst.PutValue("Visible", true);

			// Unlike CreateLocalComponent, this overwrites any stereotype already on the instance.
			string s = GetLocalComponentTechStereotype(Cntx);
			Cntx.SetStereotypeAndID(localCompInst, s);
		}
		
		public void CreateLocalComponentAsCopyFromComponent(AlfaReference ownerRef, AlfaRefArray aCompRefs)
		{
			// Bulk version: missing components are skipped silently rather than throwing, and a
			// LocalComponent is created only after the existence check passes.
			aCompRefs.DoForEach((aCompRef) =>
			{
				if (Cntx.GetInstance(aCompRef) == null)
				{
					return;
				}

				AlfaInstance localCompInst = Cntx.CreateInstance("LocalComponent");

				CreateLocalComponentAsCopyFromComponent(ownerRef, aCompRef, localCompInst);
			});
		}

		/// <summary>
		/// Returns StartDate and EndDate for the given components plus a Complient flag. A
		/// component fails when aDate lies outside its own interval, or, when aStatus is not empty,
		/// when it has no TimeStatus with that status covering aDate. Components lacking either
		/// date are treated as compliant without further checks.
		/// </summary>
		public static AlfaDataSet ValidateComponents(IAlfaContext aCntx,
			string aStatus, DateTime aDate, AlfaRefArray compRefs)
		{
			string s = "StartDate,EndDate";

			AlfaDataSet res = aCntx.GetDataSetEx(compRefs, s, "");
			res.AddColumn("Complient", AlfaValueType.Boolean, false);
			
			for (int i = 0; i < res.Count; i++)
			{
				// The flag starts true, so each continue below leaves it true unless it was set
				// false first.
				res.PutValue(i, "Complient", true);
				DateTime dt1 = res.GetDate(i, "StartDate");
				DateTime dt2 = res.GetDate(i, "EndDate");

				// For example, a row with a start date but no end date passes, and its status is
				// not checked.
				if (dt1 == DateTime.MinValue || dt2 == DateTime.MinValue)
				{
					continue;
				}
				
				// Failing the component's own date range ends the check before any status query is
				// run.
				if (!DateTimeUtil.IsInInterval(aDate, dt1, dt2)) 
				{
					res.PutValue(i, "Complient", false);
					continue;
				}
				
				// One query per remaining row looks for a TimeStatus owned by the component whose
				// range includes aDate; no match marks the row false.
				if (aStatus != "")
				{
					AlfaSql sql = new AlfaSql("TimeStatus","StartDate,EndDate") { Where = "(AND Owner Contains '" + res[i].Reference + "' Status = '" + aStatus + "' StartDate <= '" + aCntx.GetDateSqlString(aDate) + "' EndDate >= '" + aCntx.GetDateSqlString(aDate) + "' )" };

					AlfaDataSet ds = aCntx.GetDataSet(sql);
						
					if (ds.Count == 0)
					{
						res.PutValue(i, "Complient", false);
					}
				}
			}

			return res;
		}

		/// <summary>
		/// Copies the base component's Name and Version onto every local component that points to
		/// it with Standard set; non-standard local components keep their own values. A missing
		/// component leaves everything unchanged.
		/// </summary>
		public void UpdateLocalComponents(AlfaReference aComRef)
		{
			AlfaInstance instance = Cntx.GetInstance(aComRef);
			if (instance == null)
			{
				return;
			}

			// Standard = 1 limits the update to local components created as standard copies, as in
			// CreateLocalComponentAsCopy.
			AlfaSql sql = new AlfaSql("LocalComponent", "") { Where = "(AND Component Contains '" + aComRef + "' Standard = 1)" };

			AlfaDataSet ds = Cntx.GetDataSet(sql);

			AlfaValue av1 = Cntx.GetValue(instance, "Name");
			AlfaValue av2 = Cntx.GetValue(instance, "Version");
			
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaInstance instance2 = Cntx.GetInstanceForUpdate(ds[i].Reference);
				instance2.PutValue("Name", av1);
				instance2.PutValue("Version", av2);
			}
		}
		
		/// <summary>
		/// Regenerates the names of all information flows that start or end at the component, so
		/// the flow names reflect the component's current data.
		/// </summary>
		public static void ChangeComponentName(IAlfaContext aCntx, AlfaReference aCompRef)
		{
			string s = "InformationFlow";
			// Components whose class name begins with Solution use SolutionInformationFlow rows
			// instead of InformationFlow.
			if (aCntx.GetClassName(aCompRef).StartsWith("Solution"))
			{
				s = "SolutionInformationFlow";
			}
			
			// The same reference fills both placeholders, matching flows on either end with
			// equality rather than Contains.
			AlfaSql sql = new AlfaSql(s, "FromOwner,ToOwner") { Where = String.Format("(OR FromOwner = '{0}' ToOwner = '{0}')", aCompRef) };
			
			AlfaDataSet ds = aCntx.GetDataSet(sql);
			
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaInstance instForUpdate = aCntx.GetInstanceForUpdate(ds[i].Reference);
				
				if (instForUpdate != null)
				{
                    InformationFlowManager.CreateName(aCntx, instForUpdate);
				}
			}
		}

		/// <summary>
		/// Points a local component at a different base component and takes over that component's
		/// Name and Version, whatever its Standard flag.
		/// </summary>
		public static void ChangeReferenceComponent(AlfaInstance aLocalComp, AlfaInstance aNewRefComp)
		{
            aLocalComp.PutValue("Component", aNewRefComp.Reference);
            aLocalComp.PutValue("Name", aNewRefComp.GetValue("Name"));
            aLocalComp.PutValue("Version", aNewRefComp.GetValue("Version"));
		}
		
		/// <summary>
		/// Same as UpdateLocalComponents, but for PlatformElement rows, and without a Standard
		/// filter, so every element referencing the component is updated.
		/// </summary>
		public void UpdatePlatformElements(AlfaReference aComRef)
		{
			AlfaInstance instance = Cntx.GetInstance(aComRef);
			if (instance == null)
			{
				return;
			}
			
			AlfaSql sql = new AlfaSql("PlatformElement", "") { Where = "Component Contains '" + aComRef + "'" };
			
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			
			AlfaValue av1 = Cntx.GetValue(instance, "Name");
			AlfaValue av2 = Cntx.GetValue(instance, "Version");
			
			for (int i = 0; i < ds.Count; i++)
			{
				AlfaInstance instance2 = Cntx.GetInstanceForUpdate(ds[i].Reference);
				instance2.PutValue("Name", av1);
				instance2.PutValue("Version", av2);
			}
		}

		/// <summary>
		/// Returns the input components plus the owners at both ends of any flow of the given class
		/// that touches one of them, without duplicates. For example, [A] with flows A to B and C
		/// to A gives A, B and C.
		/// </summary>
		public AlfaRefArray GetConnectedComponents(AlfaRefArray comRefs, string aClassName = "InformationFlow")
		{
			AlfaRefArray res = new AlfaRefArray(comRefs);
			
			// CONTAINSOR matches rows whose owner contains any of the comma-separated references.
			AlfaSql sql = new AlfaSql(aClassName, "FromOwner,From,ToOwner,To", "") { Where = "(OR FromOwner CONTAINSOR '" + comRefs.ToCommaString() + "' ToOwner CONTAINSOR '" + comRefs.ToCommaString() + "')" };
			
			AlfaDataSet ds = Cntx.GetDataSet(sql);
			
			res.Adjoin(ds.GetColumnRefArray("FromOwner"));
			res.Adjoin(ds.GetColumnRefArray("ToOwner"));
			
			res.RemoveDuplications();
			
			return res;
		}
		
		/// <summary>
		/// For each local component linked to a base component, adds business services for every
		/// function the base component serves but the local component does not yet serve.
		/// </summary>
		public void CopyServicesFromBaseComponents(AlfaRefArray locComps)
		{
			AlfaDataSet dataSet = Cntx.GetDataSet(locComps , "Component" , "" );
			for(int i=0;i< dataSet.Count;i++)
			{
				AlfaReference fromRef = dataSet[i].Reference;
				AlfaReference compRef = dataSet.GetReference(i , "Component");
				// Local components without a Component link are skipped.
				if(!compRef.IsEmpty)
				{
                    AlfaDataSet fromServices = BusinessServiceManager.GetObjectServices(Cntx, fromRef);
                    AlfaDataSet toServices = BusinessServiceManager.GetObjectServices(Cntx, compRef);
                    if( !AlfaDataSet.IsNullOrEmpty(toServices))
                    {
                        // Functions already served by the local component are collected once,
                        // before the loop, and checked against each base service.
                        AlfaRefArray usedRefs = fromServices.GetColumnRefArray("Function");
                        for (int j = 0; j < toServices.Count; j++)
                        {
                            AlfaReference ucRef = toServices.GetReference(j, "Function");
                            if (!usedRefs.Contains(ucRef))
                            {
                                AlfaInstance actSrv = Cntx.GetInstance(toServices[j].Reference);
                                if (actSrv != null)
                                {
                                    AlfaInstance srvInst = Cntx.CreateInstance("BusinessService");
                                    if (srvInst != null)
                                    {
                                        BusinessServiceManager.CreateBusinessServiceFromFunction(Cntx, fromRef, ucRef, srvInst);
                                        BusinessServiceManager.CopyBusinessService(Cntx , actSrv , srvInst , false , true );
                                    }
                                }
                            }
                        }
                    }
				}
			}
		}		

		/// <summary>
		/// Builds a flat, display-ordered list of a component's business services, their operations
		/// and the technical services and operations mapped to them. For each business service it
		/// adds a header row, then the mappings made for the whole service, then each operation row
		/// followed by the mappings for that operation. Row references are the business service,
		/// the mapping or the operation respectively.
		/// </summary>
		public AlfaDataSet GetServicesMappingDataSet(AlfaReference aComRef)
		{			
			// Hämta kopplingar med eventuella operationer
			AlfaSql sql = new AlfaSql("ServiceMapping", "ServiceMapping.BusinessService,ServiceMapping.BusinessOperation,Service.Name,Service.RefStr,ServiceOperation.Name,ServiceOperation.RefStr", "Service.Name,ServiceOperation.Name") { Join = "LeftJoin Service ON ServiceMapping.TechnicalService = Service.RefStr\r\nLeftJoin ServiceOperation ON ServiceMapping.TechnicalOperation = ServiceOperation.RefStr",
				Where = "ServiceMapping.Object Contains '" + aComRef + "'" };
			// Left joins keep mappings whose technical service or operation is missing; those
			// names and references come back empty.
			AlfaDataSet SMDataSet = Cntx.GetDataSet(sql);

			// Hämta affärsservice med affärsprocessoper
			sql = new AlfaSql("BusinessService", "BusinessService.Name,BusinessService.Caption,Operation.Name,Operation.RefStr", "BusinessService.Name,Operation.Name") { Join = "LeftJoin BusinessFunction ON BusinessService.Function = BusinessFunction.RefStr\r\nLeftJoin Operation ON (AND BusinessService.Operations = Operation.RefStr Operation.BusinessFunction = BusinessFunction.RefStr)",
				Where = "BusinessService.Object Contains '" + aComRef + "'" };
			// Sorted by service name then operation name, so the rows of one business service
			// follow each other, which the inner loop below depends on.
			AlfaDataSet BSDataSet = Cntx.GetDataSet(sql);
            BusinessServiceManager.ReplaceNameWithCaption(Cntx , BSDataSet , "BusinessService.Name" , "BusinessService.Caption");

			// Skapa DataSet med gemensam lista	
			AlfaDataSet uniqueDataSet = Cntx.CreateDataSet("", "");
			uniqueDataSet.AddColumn("BusinessServiceRef", AlfaValueType.Reference, false);
			uniqueDataSet.AddColumn("BusinessService", AlfaValueType.String, false);
			uniqueDataSet.AddColumn("BusinessOperation", AlfaValueType.String, false);
			uniqueDataSet.AddColumn("OperationRef", AlfaValueType.String, false);	
			uniqueDataSet.AddColumn("TechService", AlfaValueType.String, false);
			uniqueDataSet.AddColumn("TechServiceRef", AlfaValueType.String, false);          
			uniqueDataSet.AddColumn("TechOperation", AlfaValueType.String, false);
			uniqueDataSet.AddColumn("TechOperationRef", AlfaValueType.String, false);       
		
			// Hämta unika affärsservicereferenser		
			AlfaRefArray uniqueRefsSm = BSDataSet.GetRowsReferences();
			// A service with several operations yields several rows, so references are reduced to
			// one per service before the header rows are built.
			uniqueRefsSm.RemoveDuplications();

			for (int u = 0; u < uniqueRefsSm.Count; u++)
			{
				// Fyll DataSet med affärsservice + operation
				int i = BSDataSet.Rows.IndexOf(uniqueRefsSm[u]);
				// IndexOf gives the first row of this service; the operation loop starts there.
				string sBusinessService = BSDataSet.GetString(i, "BusinessService.Name");
				uniqueDataSet.AddEmptyRow().Reference = uniqueRefsSm[u];
				uniqueDataSet.PutValue(uniqueDataSet.Count-1, "BusinessServiceRef", uniqueRefsSm[u]);
				uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "BusinessService", sBusinessService);
				
				// Fyll DataSet med tjänst kopplad till hel affärsservice
				for (int j = 0; j < SMDataSet.Count; j++)
				{
					AlfaReference busServiceRef = SMDataSet.GetReference(j, "ServiceMapping.BusinessService");
					AlfaReference busOperationRef = SMDataSet.GetReference(j, "ServiceMapping.BusinessOperation");
					string sTechServiceRef = SMDataSet.GetString(j, "Service.RefStr");
					string sTechOpServiceRef = SMDataSet.GetString(j, "ServiceOperation.RefStr");
				
					// An empty BusinessOperation marks a mapping made for the whole business
					// service rather than for one operation.
					if (busServiceRef.Equals(uniqueRefsSm[u]) && busOperationRef.IsEmpty)
					{
						uniqueDataSet.AddEmptyRow().Reference = SMDataSet[j].Reference;
						uniqueDataSet.PutValue(uniqueDataSet.Count-1, "BusinessServiceRef", uniqueRefsSm[u]);

						string sTechService = SMDataSet.GetString(j, "Service.Name");
						uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechService", sTechService);
						uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechServiceRef", sTechServiceRef);

						string sTechOperation = SMDataSet.GetString(j, "ServiceOperation.Name");
						uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechOperation", sTechOperation);
						uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechOperationRef", sTechOpServiceRef);
					}
				}

				// Fyll DataSet med vald affärsprocess + operation med eventuella tjänster
				for (int k = i; k < BSDataSet.Count; k++)
				{
					// Lämna loopen om förbi korrekt referens
					if (!BSDataSet[k].Reference.Equals(uniqueRefsSm[u]))
					{
						// Leaves the loop at the first row of a different service, so operations
						// are read only from this service's consecutive rows.
						break;
					}
					
					// Hantera kopplad affärsservice i loop
					string sBusinessOperation = BSDataSet.GetString(k, "Operation.Name");
					string sBusOperationRef = BSDataSet.GetString(k, "Operation.RefStr");
					// An empty operation reference comes from the left join when the service has
					// no matching operation; no row is added then.
					if (sBusOperationRef != "")
					{
						uniqueDataSet.AddEmptyRow().Reference = new AlfaReference(sBusOperationRef);
						uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "BusinessServiceRef", uniqueRefsSm[u]);
						uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "BusinessOperation", sBusinessOperation);
						uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "OperationRef", sBusOperationRef);
						
						// Fyll DataSet med tjänst kopplad till denna operation
						for (int j = 0; j < SMDataSet.Count; j++)
						{
							AlfaReference busServiceRef = SMDataSet.GetReference(j, "ServiceMapping.BusinessService");
							AlfaReference busOperationRef = SMDataSet.GetReference(j, "ServiceMapping.BusinessOperation");
							string sTechServiceRef = SMDataSet.GetString(j, "Service.RefStr");
							string sTechOpServiceRef = SMDataSet.GetString(j, "ServiceOperation.RefStr");
							
							// The operation is compared by the string form of the mapping's
							// reference, because the operation was read as a string.
							if (busServiceRef.Equals(uniqueRefsSm[u]) && sBusOperationRef == busOperationRef.ToString())
							{
								uniqueDataSet.AddEmptyRow().Reference = SMDataSet[j].Reference;
								uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "BusinessServiceRef", uniqueRefsSm[u]);
								uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "OperationRef", sBusOperationRef);

								string sTechService = SMDataSet.GetString(j, "Service.Name");
								uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechService", sTechService);
								uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechServiceRef", sTechServiceRef);

								string sTechOperation = SMDataSet.GetString(j, "ServiceOperation.Name");
								uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechOperation", sTechOperation);
								uniqueDataSet.PutValue(uniqueDataSet.Count - 1, "TechOperationRef", sTechOpServiceRef);
							}
						}
					}
				}
			}

			return uniqueDataSet;
		}

		/// <summary>
		/// Creates a ServiceMapping from the component's business service and operation to each
		/// selected technical operation and its service, unless an identical mapping already
		/// exists.
		/// </summary>
		public void CreateServiceMapping(AlfaReference compRef, AlfaReference busServRef, AlfaReference busOperRef, AlfaRefArray techOperations)
		{
			// The lock key is built from the component reference and is taken before existing
			// mappings are read.
			Cntx.SetTrLock("CreateServiceMapping_"+compRef);
			
			// Hämta tjänster med valda operationer
			AlfaSql sql = new AlfaSql("ServiceOperation", "Service") {Where = "(OR "};

			for (int i = 0; i < techOperations.Count; i++)
			{
				// Each selected operation adds one term to the OR; for example, two operations
				// give a condition with two RefStr comparisons inside a single "(OR ...)".
				sql.Where += "RefStr = '" + techOperations[i] + "' ";
			}
			// Closes the prefix OR group opened in the constructor.
			sql.Where += ")";

			AlfaDataSet TechnicalOperationDataSet = Cntx.GetDataSet(sql);

			// Hämta existerande befintlig mappning
			sql = new AlfaSql("ServiceMapping", "ServiceMapping.BusinessService,ServiceMapping.BusinessOperation,Service.Name,Service.RefStr,ServiceOperation.Name,ServiceOperation.RefStr", "Service.Name,ServiceOperation.Name") { Join = "LeftJoin Service ON ServiceMapping.TechnicalService = Service.RefStr\r\nLeftJoin ServiceOperation ON ServiceMapping.TechnicalOperation = ServiceOperation.RefStr", Where = "ServiceMapping.Object Contains '" + compRef + "'" };
			// Existing mappings are loaded once, before the loop, so mappings created in this call
			// are not compared against each other.
			AlfaDataSet serviceMappingDataSet = Cntx.GetDataSet(sql);
			
			// Skapa mappningen som saknas
			for (int j = 0; j < TechnicalOperationDataSet.Count; j++)
			{
				AlfaReference serviceRef = TechnicalOperationDataSet.GetReference(j, "Service");
				AlfaReference operationRef = TechnicalOperationDataSet[j].Reference;

				bool skip = false;
				for (int k = 0; k < serviceMappingDataSet.Count; k++)
				{
					// Skippa om mappningen redan finns
					AlfaReference busServiceRef = serviceMappingDataSet.GetReference(k, "ServiceMapping.BusinessService");
					AlfaReference busOperationRef = serviceMappingDataSet.GetReference(k, "ServiceMapping.BusinessOperation");
					AlfaReference techServiceRef = new AlfaReference(serviceMappingDataSet.GetString(k, "Service.RefStr"));
					AlfaReference techOperationRef = new AlfaReference(serviceMappingDataSet.GetString(k, "ServiceOperation.RefStr"));
					// All four references must match to skip; the same technical operation mapped
					// to another business operation still gets a new mapping.
					if (busServiceRef.Equals(busServRef)
					    && busOperationRef.Equals(busOperRef)
					    && techServiceRef.Equals(serviceRef)
					    && techOperationRef.Equals(operationRef))
					{
						skip = true;
						break;
					}
				}

				// Skapa mappningen om den inte redan finns
				if (!skip)
				{
					// The new mapping stores the component as Object together with both business
					// and both technical references.
					AlfaInstance newMapInst = Cntx.CreateInstance("ServiceMapping");
					newMapInst.PutValue("Object", compRef);
					newMapInst.PutValue("BusinessService", busServRef);
					newMapInst.PutValue("BusinessOperation", busOperRef);
					newMapInst.PutValue("TechnicalService", serviceRef);
					newMapInst.PutValue("TechnicalOperation", operationRef);
				}
			}
		}

		/// <summary>
		/// Creates a new Component as the successor of aFromRef, then overwrites its data from the
		/// vendor product. It throws before creating anything if the product is missing.
		/// </summary>
		public AlfaInstance CreateNewVersionWithVendorProduct(AlfaReference aFromRef, AlfaReference aProdRef)
		{
			AlfaInstance prodInst = Cntx.GetInstance(aProdRef);
			
			if (prodInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
			}

			AlfaInstance compInst = Cntx.CreateInstance("Component");

			// Full successor copy first, including dates and the NextVersion link.
			CreateNewVersion(aFromRef, compInst.Reference);

			// Runs after versioning, so the product's name, version, dates and vendor replace the
			// values the copy set.
			CopyComponentFromVendorProduct(Cntx, compInst, prodInst);
			
			return compInst;
		}

		/// <summary>
		/// Writes the vendor product's name, version, dates, vendor and product link onto the
		/// component, then adds a Category relation to the ComponentCategory whose TP_ID equals the
		/// product's TP_CATEGORY, if one is found.
		/// </summary>
		public void CopyComponentFromVendorProduct(IAlfaContext aCntx, AlfaInstance aCompInst, AlfaInstance aProdInst)
		{
			aCompInst.PutValue("Name", Cntx.GetValue(aProdInst, "Name"));
			aCompInst.PutValue("Version", Cntx.GetStrValue(aProdInst, "Version"));
			aCompInst.PutValue("StartDate", Cntx.GetDateTimeValue(aProdInst, "StartDate"));
			aCompInst.PutValue("EndDate", Cntx.GetDateTimeValue(aProdInst, "EndDate"));
			aCompInst.PutValue("VendorProduct", aProdInst.Reference);
			aCompInst.PutValue("Vendor", Cntx.GetRefValue(aProdInst, "Vendor"));

			// Associate category
			string cid = Cntx.GetStrValue(aProdInst, "TP_CATEGORY");
			// A product without TP_CATEGORY leaves the category relations untouched.
			if (!string.IsNullOrEmpty(cid))
			{
				// Single quotes in the id are doubled so it stays inside the SQL literal.
				string cmd = string.Format("SELECT REFSTR FROM COMPONENTCATEGORY WHERE TP_ID = '{0}'", cid.Replace("'", "''"));
				AlfaDataSet ds = Cntx.ModelSource.GetDataSetSql(cmd);
				if (!AlfaDataSet.IsNullOrEmpty(ds))
				{
					// Only the first matching category is linked.
					Cntx.AddRelation(aCompInst.Reference, "Category", ds.GetReference(0, "REFSTR"));
				}
			}			
		}
	
		/// <summary>
		/// For each of the five named buttons that exists and is currently visible, visibility
		/// becomes TechnopediaManager.IsActive combined with bActionEnabled. Hidden buttons are
		/// never made visible.
		/// </summary>
		public static void CheckTechnopediaButtons(IAlfaContext aCntx, PrideRen.AlfaPresentationObject anObj, bool bActionEnabled)
		{
			TechnopediaManager man = null;
			QuanoLix.AlfaButton button = null;
			
			// The manager is created on the first button found and reused for the rest; if none of
			// the buttons exist, no manager is created.
			button = anObj.FindButtonByName("CreateFromTechnopedia");
			if (button != null)
			{
				if (man == null)
				{
					man = new TechnopediaManager(aCntx);
				}
				// Only a visible button can be hidden here; the check leaves already hidden
				// buttons alone.
				if (button.Visible)
				{
					button.Visible = man.IsActive && bActionEnabled;
				}
			}
			button = anObj.FindButtonByName("CreateNewVersionWithTechnopedia");
			if (button != null)
			{
				if (man == null)
				{
					man = new TechnopediaManager(aCntx);
				}
				if (button.Visible)
				{
					button.Visible = man.IsActive && bActionEnabled;
				}
			}
			button = anObj.FindButtonByName("CreateFromTechnopedia_HW");
			if (button != null)
			{
				if (man == null)
				{
					man = new TechnopediaManager(aCntx);
				}
				if (button.Visible)
				{
					button.Visible = man.IsActive && bActionEnabled;
				}
			}
			button = anObj.FindButtonByName("CreateNewVersionWithTechnopedia_HW");
			if (button != null)
			{
				if (man == null)
				{
					man = new TechnopediaManager(aCntx);
				}
				if (button.Visible)
				{
					button.Visible = man.IsActive && bActionEnabled;
				}
			}
			button = anObj.FindButtonByName("SepTechnopedia");
			if (button != null)
			{
				if (man == null)
				{
					man = new TechnopediaManager(aCntx);
				}
				if (button.Visible)
				{
					button.Visible = man.IsActive && bActionEnabled;
				}
			}
		}
		
		/// <summary>
		/// Returns the first selected reference and throws when nothing is selected; any further
		/// selected items are ignored.
		/// </summary>
		public static AlfaReference GetSelectedComponent(PrideRen.AlfaPresentationObject anObject)
		{
			AlfaRefArray refs = anObject.GetSelection();
			if (refs.Count == 0)
			{
				throw new AlfaSolutionException(SolTr.Translate("Component not selected."));
			}
			return refs[0];
		}

		/// <summary>
		/// Lets the base class resolve both instances, then throws if either is missing and
		/// performs a plain copy without version linking.
		/// </summary>
		protected override void CheckAndCopyObject(AlfaReference fromRef, AlfaReference toRef, out AlfaInstance fromInst, out AlfaInstance toInst)
        {
			// The base call fills the out parameters that are checked below.
			base.CheckAndCopyObject(fromRef, toRef, out fromInst, out toInst);

			AlfaModelSource modelSource = Cntx.ModelSource;

            // This check applies to either instance, so a missing target also reports that the
            // selected component does not exist.
            if( fromInst == null || toInst == null )
            {
				throw new AlfaSolutionException(SolTr.Translate("The selected component does not exist. You cannot create the new component."));
			}

            CopyComponent(fromInst, toInst, false);
        }

        /// <summary>
        /// Empties a local component: it deletes its object data, the business services whose
        /// Object is it and the technical services it owns, then clears the instance. A missing
        /// instance means nothing happens.
        /// </summary>
        public void ClearLocalComponent(AlfaReference aRef)
        {
			var localInst = Cntx.ModelSource.GetActualInstance(aRef);
			if (localInst == null)
			{
				return;
			}

			// Related data is removed before the instance is cleared, while the reference still
			// identifies the owner in these queries.
			BusinessObjectManager.DeleteObjectData(Cntx, aRef);
			// delete business services  
			var delSq = new AlfaDeleteSql("BusinessService");
			delSq.Where = "Object = " + aRef.ToSqlString();
			Cntx.ModelSource.ExecuteCommandSql(delSq);
			// delete technical services  
			delSq = new AlfaDeleteSql("Service");
			delSq.Where = "Owner = " + aRef.ToSqlString();
			Cntx.ModelSource.ExecuteCommandSql(delSq);

            // Cleared last, after all dependent rows are gone.
            Cntx.ModelSource.ClearInstance(localInst);
        }
    }
}
