/*
 * Edits the contents of a solution plan. It merges several applications into one new plan
 * application, makes plan copies of information flows and functional modules, clones a flow onto
 * new end objects, deletes or retires plan objects, and creates new flows after checking their
 * ends. All methods work through the passed IAlfaContext by reading instances and data sets and
 * adding relations. MergeApplications is the only method here that starts transactions; the others
 * start none. Plan flows store both the actual ends (From/To) and the owning applications
 * (FromOwner/ToOwner); when an end is a local component, its Owner is used as the owner.
 */
using QuanoLix;
using AlfaCore;
using System;
using System.Collections;
using System.Data;
using System.Text;


namespace ITPlanSolution
{
	public partial class ArchitecturePlanManager
	{
		#region Merge

		/// <summary>
		/// Builds one new SolutionApplication in the plan aSolRef from the applications in appRefs
		/// and moves their content, services, flows, business support and data usage onto it. It
		/// then deletes the source applications in a second transaction and returns the new
		/// instance.
		/// </summary>
		public static AlfaInstance MergeApplications(IAlfaContext aCntx, AlfaReference aSolRef, AlfaRefArray appRefs)
		{
			AlfaInstance retInst = null;

			// EndTransaction receives commitDone, which becomes true only after every step has
			// run, so an exception anywhere in the block ends the transaction with false.
			bool commitDone = false;
			aCntx.StartTransaction();
			try
			{
				retInst = aCntx.CreateInstance("SolutionApplication");
				aCntx.AddRelation(retInst.Reference, "Project", aSolRef);

				// DateTime.MinValue means "no date" both in the stored values and in these
				// accumulators. If no application has a date, MinValue is written at 73 unchanged.
				DateTime minStartDate = DateTime.MinValue;
				DateTime maxEndDate = DateTime.MinValue;

				for (int i = 0; i < appRefs.Count; i++)
				{
					// An application the helper cannot return for update adds no dates, products
					// or processes, but it is still read into the data set at 68 and handled in
					// the loop at 83.
					AlfaInstance appInst = GetInstanceForUpdate(aCntx, appRefs[i]);

					if (appInst != null)
					{
						DateTime aStartDate = aCntx.GetDateTimeValue(appInst, "StartDate");
						if (aStartDate != DateTime.MinValue)
						{
							// The first real date replaces the MinValue placeholder, and later
							// dates replace it only when earlier. For example, starts in year 3
							// and year 1 give year 1. End dates at 48 keep the latest value
							// instead.
							if (minStartDate == DateTime.MinValue || aStartDate < minStartDate)
							{
								minStartDate = aStartDate;
							}
						}

						aStartDate = aCntx.GetDateTimeValue(appInst, "EndDate");
						if (aStartDate != DateTime.MinValue)
						{
							if (maxEndDate == DateTime.MinValue || aStartDate > maxEndDate)
							{
								maxEndDate = aStartDate;
							}
						}

						// Products and processes of every source application become relations of
						// the new application, one AddRelation call per reference.
						AlfaRefArray refArray = aCntx.GetRefArrayValue(appInst, "Products");
						for (int j = 0; j < refArray.Count; j++)
						{
							aCntx.AddRelation(retInst.Reference, "Products", refArray[j]);
						}

						refArray = aCntx.GetRefArrayValue(appInst, "Processes");
						for (int j = 0; j < refArray.Count; j++)
						{
							aCntx.AddRelation(retInst.Reference, "Processes", refArray[j]);
						}
					}
				}

				// Name, Base and Platform are read for all appRefs in one query and drive the
				// renaming, the MergedApplications link and the per-application loop below.
				AlfaDataSet dataSet = aCntx.GetDataSet(appRefs, "Name,Base,Platform", "");

				// The merged name joins the source names with "+". For example, sources "CRM" and
				// "ERP" give "CRM+ERP". The same string is reused when flows are renamed at 157
				// and 168.
				string retName = dataSet.GetColumnStrArray("Name", false).ToString("+");
				retInst.PutValue("Name", retName);
				retInst.PutValue("Version", "Plan");
				retInst.PutValue("StartDate", minStartDate);
				retInst.PutValue("EndDate", maxEndDate);

				// Each source application's Base is recorded under MergedApplications, so the new
				// application keeps a link to the inventory objects it replaces.
				AlfaRefArray baseRefs = dataSet.GetColumnRefArray("Base");
				aCntx.AddRelations(retInst.Reference, "MergedApplications", baseRefs);

				// A single platform is created for the merged application. Every source platform
				// adds its template and components to it at 119 and 123.
				AlfaInstance platformInst = aCntx.CreateInstance("SolutionPlatform");
				aCntx.AddRelation(platformInst.Reference, "Project", aSolRef);
				aCntx.AddRelation(platformInst.Reference, "Object", retInst.Reference);

				for (int i = 0; i < dataSet.Count; i++)
				{
					// Change owner of local components classified by the application to be merged.
					AlfaRefArray compArray = ApplicationManager.GetLocalComponents(aCntx, dataSet[i].Reference);
					for (int j = 0; j < compArray.Count; j++)
					{
						// Local components are re-owned by the new application. Because of this,
						// flows whose From/To is such a component still point to valid ends after
						// the flow pass below.
						AlfaInstance inst = aCntx.GetInstanceForUpdate(compArray[j]);
						if (inst != null)
						{
							inst.PutValue("Owner", retInst.Reference);
						}
					}

					// Provider is always moved to the new application, but Object is moved only
					// when it was one of the merged applications. A service whose Object is
					// another object keeps it.
					AlfaDataSet serviceData = BusinessServiceManager.GetObjectProvidedServices(aCntx, dataSet[i].Reference);
					for (int j = 0; j < serviceData.Count; j++)
					{
						AlfaInstance serviceInst = aCntx.GetInstanceForUpdate(serviceData[j].Reference);
						// Change provider of business services provided by the applications to be merged.
						aCntx.AddRelation(serviceData[j].Reference, "Provider", retInst.Reference);

						// Change source of business services provided by the applications to be merged.
						AlfaReference objRef = serviceData.GetReference(j, "Object");
						if (appRefs.Contains(objRef))
						{
							aCntx.AddRelation(serviceData[j].Reference, "Object", retInst.Reference);
						}
					}

					// Applications without a platform are skipped for platform merging. For those
					// with one, only row 0 of the platform data supplies the template.
					AlfaReference platformRef = dataSet.GetReference(i, "Platform");

					// Merges platform and its components.
					if (!platformRef.IsEmpty)
					{
						AlfaDataSet platformData = aCntx.GetDataSet(platformRef, "PlatformTemplate,ConsistsOf", "");
						if (platformData.Count > 0)
						{
							aCntx.AddRelation(platformInst.Reference, "PlatformTemplate", platformData.GetReference(0, "PlatformTemplate"));
							compArray = platformData.GetColumnRefArray("ConsistsOf");
							for (int j = 0; j < compArray.Count; j++)
							{
								aCntx.AddRelation(platformInst.Reference, "ConsistsOf", compArray[j]);
							}
						}
					}
				}
				
				//Change From, To, FromOwner and ToOwner of information flows from/to applications
				//to be merged in the source and target of each information flow.
				AlfaSql sql = new AlfaSql("SolutionInformationFlow", "Name,Base,Deleted,From,To,FromOwner,ToOwner");
				// Selects flows in this project that are not flagged Deleted (0 or NULL) and that
				// touch any merged application through From, To, FromOwner or ToOwner.
				sql.Where = "(AND Project Contains " + aSolRef.ToSqlString() +
										 " (OR Deleted = 0 Deleted IS NULL) " +
										 "(OR From ContainsOR '" + appRefs.ToCommaString() + "' " +
										 "To ContainsOR '" + appRefs.ToCommaString() + "' " +
										 "FromOwner ContainsOR '" + appRefs.ToCommaString() + "' " +
										 "ToOwner ContainsOR '" + appRefs.ToCommaString() + "'))";
				AlfaDataSet ifData = aCntx.GetDataSet(sql);
				for (int i = 0; i < ifData.Count; i++)
				{
					AlfaInstance ifInst = GetInstanceForUpdate(aCntx, ifData[i].Reference);

					AlfaReference fromRef = ifData.GetReference(i, "From");
					AlfaReference toRef = ifData.GetReference(i, "To");
					AlfaReference fromOwnerRef = ifData.GetReference(i, "FromOwner");
					AlfaReference toOwnerRef = ifData.GetReference(i, "ToOwner");

					// The stored name is split at '>' into a source part [0] and a target part
					// [1], and each part is replaced separately below.
					AlfaStrArray nameParts = new AlfaStrArray(ifData.GetString(i, "Name"), '>');

					// The owner moves whenever the source owner was merged. From itself moves only
					// when it was the application, because a local component end was already
					// re-owned at 92. For example, "CRM>Billing" becomes "CRM+ERP>Billing".
					if (appRefs.Contains(fromOwnerRef))
					{
						aCntx.AddRelation(ifData[i].Reference, "FromOwner", retInst.Reference);
						if (appRefs.Contains(fromRef))
						{
							aCntx.AddRelation(ifData[i].Reference, "From", retInst.Reference);
						}
						ifInst.PutValue("Name", retName + ">" + nameParts[1]);
					}
					if (appRefs.Contains(toOwnerRef))
					{
						aCntx.AddRelation(ifData[i].Reference, "ToOwner", retInst.Reference);
						if (appRefs.Contains(toRef))
						{
							aCntx.AddRelation(ifData[i].Reference, "To", retInst.Reference);
						}
						// If both ends were merged, this rename overrides the one above and gives
						// "merged>merged", so the source part keeps the merged name.
						ifInst.PutValue("Name", (appRefs.Contains(fromOwnerRef) ? retName : nameParts[0]) + ">" + retName);
					}
					// Every flow touched by the merge gets Updating set to false.
					ifInst.PutValue("Updating", false);
				}

				//Change source of business support of applications to be merged.
				sql = new AlfaSql("SolutionBusinessSupport", "Object");
				// Selects business support rows in the project whose Object is any of the merged
				// applications.
				sql.Where = $"(AND Project Contains '{aSolRef}' Object ContainsOR '{appRefs.ToCommaString()}')";
				AlfaDataSet bsData = aCntx.GetDataSet(sql);
				for (int i = 0; i < bsData.Count; i++)
				{
					aCntx.GetInstanceForUpdate(bsData[i].Reference);

					// Relation does not support AlfaRefArray so it is necessary to delete and
					// add relation one by one.
					AlfaReference objRef = bsData.GetReference(i, "Object");
					// The old Object reference is removed before the new one is added, so each row
					// ends up pointing only at the merged application.
					aCntx.RemoveRelation(bsData[i].Reference, "Object", objRef);
					aCntx.AddRelation(bsData[i].Reference, "Object", retInst.Reference);
				}

				//Change source of data usage of applications to be merged.
				sql = new AlfaSql("BusinessDataUsage", "Object,Data");
				// Data usages of the merged applications are copied to the new application, with
				// at most one usage for each Data reference.
				sql.Where = string.Format("Object IN {0}", appRefs.ToString_AQL());
				Hashtable duData = new Hashtable();
				AlfaDataSet dataUsageData = aCntx.GetDataSet(sql);
				for (int i = 0; i < dataUsageData.Count; i++)
				{
					AlfaReference dataRef = dataUsageData.GetReference(i, "Data");

					// Not allow duplicated data usage.
					if (!duData.ContainsKey(dataRef))
					{
						AlfaInstance inst = aCntx.GetInstance(dataUsageData[i].Reference);
						if (inst != null)
						{
							duData[dataRef] = dataRef;
							AlfaInstance newInst = aCntx.CreateInstance("BusinessDataUsage");
							// An empty attribute list is passed here, while the property values
							// that identify the usage are set explicitly on the next lines.
							aCntx.ModelSource.CopyInstance(inst, newInst, "");
							newInst.PutValue("Object", retInst.Reference);
							newInst.PutValue("Data", dataRef);
						}
					}
				}
				commitDone = true;
			}
			finally
			{
				aCntx.EndTransaction(commitDone);
			}
			// Deletion runs in its own transaction after the first one ends. If the merge block
			// throws, the exception leaves the method before this point, so the source
			// applications are not deleted.
			aCntx.StartTransaction();
			commitDone = false;
			try
			{
				for (int i = 0; i < appRefs.Count; i++)
				{
					aCntx.DeleteInstance(appRefs[i]);
				}
				commitDone = true;
			}
			finally
			{
				aCntx.EndTransaction(commitDone);
			}
			return retInst;
		}
		#endregion

		#region For solutionExpand
		/// <summary>
		/// Creates a solution version of the information flow and all relations between this objects and the
		/// objects in project.
		/// </summary>
		public static AlfaInstance CreateSimpleSolutionConnection(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference aConRef)
		{
			// Creates a SolutionInformationFlow for the plan from the flow aConRef and fills its
			// owner ends. A missing source flow is rejected before anything is created.
			AlfaInstance conInst = aCntx.GetInstance(aConRef);
			if (conInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
			}

			ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);

			AlfaInstance solConInst = aCntx.CreateInstance("SolutionInformationFlow");
			artifactManager.CopyArtifactProperties(conInst, solConInst, false);

			// Only the listed attributes are copied here; Project and Base are then linked to the
			// plan and the source flow.
			aCntx.ModelSource.CopyInstance(conInst, solConInst, "Version,From,To,StartDate,EndDate,ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
			aCntx.AddRelation(solConInst.Reference, "Project", aSolRef);
			aCntx.AddRelation(solConInst.Reference, "Base", aConRef);

			AlfaReference fromRef = aCntx.GetRefValue(solConInst, "From");
			AlfaReference toRef = aCntx.GetRefValue(solConInst, "To");

			// Try to copy the component owner instead of the local component itself.
			int locCompClassId = aCntx.GetClassId("LocalComponent");
			// When an end is an inventory LocalComponent, its Owner becomes the owner end.
			// Otherwise the end object itself is the owner, so FromOwner/ToOwner always name the
			// containing object.
			if (fromRef.ClassId == locCompClassId)
			{
				aCntx.AddRelation(solConInst.Reference, "FromOwner", aCntx.GetRefValue(fromRef, "Owner"));
			}
			else
			{
				aCntx.AddRelation(solConInst.Reference, "FromOwner", fromRef);
			}

			// Try to copy the component owner instead of the local component itself.
			if (toRef.ClassId == locCompClassId)
			{
				aCntx.AddRelation(solConInst.Reference, "ToOwner", aCntx.GetRefValue(toRef, "Owner"));
			}
			else
			{
				aCntx.AddRelation(solConInst.Reference, "ToOwner", toRef);
			}

			return solConInst;
		}
		#endregion

		#region Create solution artifact
		/// <summary>
		/// Fills an existing plan module aSolMod from aSrcMod. It links the module to the plan,
		/// copies Name, BusinessFunctions and Domain, and then copies the artifact properties.
		/// </summary>
		public static void CreateSolutionFunctionalModule(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference aSrcMod, AlfaReference aSolMod)
		{
			aCntx.AddRelation(aSolMod, "Project", aSolRef);

			AlfaInstance srcInst = aCntx.GetInstance(aSrcMod);
			AlfaInstance dstInst = aCntx.GetInstance(aSolMod);

			aCntx.ModelSource.CopyInstance(srcInst, dstInst, "Name,BusinessFunctions,Domain");

			ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
			artifactManager.CopyArtifactProperties(srcInst, dstInst, false);
		}

		/// <summary>
		/// Turns the existing instance solConRef into the plan version of flow conRef. It throws if
		/// the project already holds a plan version of that flow whose Deleted value is 0.
		/// </summary>
		public static void CreateSolutionConnection(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference conRef, AlfaReference solConRef)
		{
			AlfaSql sql = new AlfaSql("SolutionInformationFlow", "");
			sql.Where = "(AND Project Contains '" + aSolRef + "' " +
										"Base Contains '" + conRef + "' " +
										"Deleted = 0 )";

			if (aCntx.GetDataSet(sql).Count > 0)
			{
				throw new AlfaSolutionException(SolTr.Translate("A new version of the information flow is already included in this solution."));
			}

			ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
			artifactManager.CopyArtifactProperties(conRef, solConRef, false);

			// Version is copied and then gets " Plan" appended. For example, "2.0" becomes "2.0
			// Plan".
			aCntx.CopyInstance(conRef, solConRef, "Name,Version,ShortName,From,To,StartDate,EndDate,ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
			string version = aCntx.GetStrValue(solConRef, "Version");
			aCntx.PutValue(solConRef, "Version", version + " Plan");
			aCntx.AddRelation(solConRef, "Project", aSolRef);
			aCntx.AddRelation(solConRef, "Base", conRef);

			AlfaReference fromRef = aCntx.GetRefValue(solConRef, "From");
			AlfaReference toRef = aCntx.GetRefValue(solConRef, "To");

			// Try to copy the component owner instead of the local component itself.
			int locCompClassId = aCntx.GetClassId("LocalComponent");
			// The owner ends follow the same local component rule as
			// CreateSimpleSolutionConnection.
			if (fromRef.ClassId == locCompClassId)
				aCntx.AddRelation(solConRef, "FromOwner", aCntx.GetRefValue(fromRef, "Owner"));
			else
				aCntx.AddRelation(solConRef, "FromOwner", fromRef);

			// Try to copy the component owner instead of the local component itself.
			if (toRef.ClassId == locCompClassId)
				aCntx.AddRelation(solConRef, "ToOwner", aCntx.GetRefValue(toRef, "Owner"));
			else
				aCntx.AddRelation(solConRef, "ToOwner", toRef);

			// Data and the interface information are copied through loaded instances, so both the
			// source and the plan flow must be found here.
			AlfaInstance conInst = aCntx.GetInstance(conRef);
			if (conInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
			}

			AlfaInstance solConInst = aCntx.GetInstance(solConRef);
			if (solConInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
			}

			aCntx.ModelSource.CopyInstance(conInst, solConInst, "Data");

			InformationFlowManager.CopyIFInterfaceInfo(aCntx, conInst.Reference, solConInst.Reference, null);
			InformationFlowManager.CopyInterfaceSystems(aCntx, conInst.Reference, solConInst.Reference);
		}
		#endregion

		#region Clone
		/// <summary>
		/// Creates a copy of a given information flow, whos From attribute was replaced by aFrom,
		/// and To attribute by aTo.
		/// </summary>
		/// <param name="aCntx">The oject context</param>
		/// <param name="aSolRef">The solution plan</param>
		/// <param name="aConRef">The information flow to clone</param>
		/// <param name="aFromRef">The substitute for From</param>
		/// <param name="aToRef">The substitute for To</param>
		/// <returns>The reference to the new information flow copy.</returns>
		public static AlfaInstance CloneConnection(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference aConRef, AlfaReference aFromRef, AlfaReference aToRef)
		{
			// Creates a plan copy of flow aConRef running from aFromRef to aToRef. When an end is
			// a SolutionApplication, the flow's ends, interface component, services and operations
			// are redirected from inventory objects to that application's local revisions.
			int classIdApp = aCntx.GetClassId("Application");
			int classIdSolApp = aCntx.GetClassId("SolutionApplication");

			AlfaInstance srcFlowInst = aCntx.GetInstance(aConRef);
			if (srcFlowInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
			}

			AlfaInstance fromInst = aCntx.GetInstance(aFromRef);
			if (fromInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
			}

			AlfaInstance toInst = aCntx.GetInstance(aToRef);
			if (toInst == null)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the object."));
			}

			// The passed end objects are kept here, because aFromRef and aToRef may be replaced
			// below by component revisions. These originals become FromOwner and ToOwner at 488.
			AlfaReference fromSolutionRef = aFromRef;
			AlfaReference toSolutionRef = aToRef;

			// Create a Hashtable with Business Component - Local Component pairs to change
			// business VS local components to revise.

			Hashtable sourceCompHash = new Hashtable();

			// For each end that is a plan application, the hash maps the Base of each of its local
			// components to the local component itself. Services and operations are then added by
			// ServiceManager. Both ends share one hash.
			if (aFromRef.ClassId == classIdSolApp)
			{
				AlfaRefArray localCompRefs = ApplicationManager.GetLocalComponents(aCntx, fromInst.Reference);
				AlfaDataSet compData = aCntx.GetDataSet(localCompRefs, "Base", "");
				for (int i = 0; i < compData.Count; i++)
				{
					AlfaReference baseRef = compData.GetReference(i, "Base");
					if (!baseRef.IsEmpty)
					{
						sourceCompHash[baseRef] = compData[i].Reference;
					}
				}

				// Add from-pair to sourceCompHash
				ServiceManager.AddServicesAndOperationsBaseHash(aCntx, localCompRefs, sourceCompHash);
			}

			if (aToRef.ClassId == classIdSolApp)
			{
				AlfaRefArray localCompRefs = ApplicationManager.GetLocalComponents(aCntx, toInst.Reference);
				AlfaDataSet compData = aCntx.GetDataSet(localCompRefs, "Base", "");
				for (int i = 0; i < compData.Count; i++)
				{
					AlfaReference baseRef = compData.GetReference(i, "Base");
					if (!baseRef.IsEmpty)
					{
						sourceCompHash[baseRef] = compData[i].Reference;
					}
				}

				// Add to-pair to sourceCompHash
				ServiceManager.AddServicesAndOperationsBaseHash(aCntx, localCompRefs, sourceCompHash);
			}



			// When the flow's current From is a component and not an inventory Application, it is
			// looked up in the hash. An unchanged result is treated as "no revision", and From
			// keeps the passed application.
			if (aFromRef.ClassId == classIdSolApp)
			{
				AlfaReference curFromRef = aCntx.GetRefValue(srcFlowInst, "From");
				if (curFromRef.ClassId != classIdApp)
				{
					AlfaReference revFromRef = GetHashReference(curFromRef, sourceCompHash);
					if (!revFromRef.Equals(curFromRef))
					{
						aFromRef = revFromRef;
					}
				}
			}

			if (aToRef.ClassId == classIdSolApp)
			{
				AlfaReference curToRef = aCntx.GetRefValue(srcFlowInst, "To");
				if (curToRef.ClassId != classIdApp)
				{
					AlfaReference revToRef = GetHashReference(curToRef, sourceCompHash);
					if (!revToRef.Equals(curToRef))
						aToRef = revToRef;
				}
			}

			AlfaInstance solFlowInst = aCntx.CreateInstance("SolutionInformationFlow");

			ArtifactManager artifactManager = SolutionFactory.CreateArtifactManager(aCntx);
			artifactManager.CopyArtifactProperties(srcFlowInst, solFlowInst, false);

			aCntx.ModelSource.CopyInstance(srcFlowInst, solFlowInst, "StartDate,EndDate,ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat,NameSuffix");

			// Name is "FromName FromVersion -> ToName ToVersion" plus the copied NameSuffix when
			// it is not empty. For example: "CRM 1 -> ERP 2 Daily". ShortName at 477 follows the
			// same pattern.
			string newName = aCntx.GetStrValue(fromInst, "Name") + " " + aCntx.GetStrValue(fromInst, "Version");
			newName = newName + " -> " + aCntx.GetStrValue(toInst, "Name") + " " + aCntx.GetStrValue(toInst, "Version");

			string curNameSuffix = aCntx.GetStrValue(solFlowInst, "NameSuffix");
			if (curNameSuffix != "")
			{
				newName = newName + " " + curNameSuffix;
			}
			aCntx.PutValue(solFlowInst, "Name", newName);

			// The clone's dates are always set to today through five years later, overriding the
			// StartDate and EndDate copied at 462.
			aCntx.PutValue(solFlowInst, "StartDate", DateTime.Today);
			aCntx.PutValue(solFlowInst, "EndDate", DateTime.Today.AddYears(5));

			string newShortName = aCntx.GetStrValue(fromInst, "ShortName") + " " + aCntx.GetStrValue(fromInst, "Version");
			newShortName = newShortName + " -> " + aCntx.GetStrValue(toInst, "ShortName") + " " + aCntx.GetStrValue(toInst, "Version");
			if (curNameSuffix != "")
			{
				newShortName = newShortName + " " + curNameSuffix;
			}
			aCntx.PutValue(solFlowInst, "ShortName", newShortName);
			string curVersion = aCntx.GetStrValue(srcFlowInst, "Version");
			aCntx.PutValue(solFlowInst, "Version", curVersion + " Plan");
			// From and To may hold the revised local components, while the owners keep the
			// applications the caller passed.
			solFlowInst.PutValue("From", aFromRef);
			solFlowInst.PutValue("To", aToRef);
			solFlowInst.PutValue("FromOwner", fromSolutionRef);
			solFlowInst.PutValue("ToOwner", toSolutionRef);

			solFlowInst.PutValue("Project", aSolRef);
			solFlowInst.PutValue("Base", aConRef);

			aCntx.ModelSource.CopyInstance(srcFlowInst, solFlowInst, "Data");

			// Get interface objects
			InformationFlowManager.InterfaceObject srcIO;
			InformationFlowManager.InterfaceObject targIO;
			// Reads the source flow's interface objects so that they can be written again for the
			// clone.
			InformationFlowManager.GetSourceTargetInterfaceObjects(aCntx, srcFlowInst.Reference, true, out srcIO, out targIO);

			if (!srcIO.Component.IsEmpty)
			{
				// The interface object's Reference is cleared and its Connection set to the new
				// flow before UpdateInterfaceObject writes it for the clone.
				srcIO.Reference = AlfaReference.Empty;
				srcIO.Connection = solFlowInst.Reference;

				// Each interface object is revised only when its own end is not an inventory
				// application; the target side checks toInst.
				if (fromInst.ClassId != classIdApp)
				{
					AlfaReference revRef = GetHashReference(srcIO.Component, sourceCompHash);
					if (revRef != null)
					{
						srcIO.Component = revRef;
					}

					srcIO.Services = GetRevisedReferences(srcIO.Services, sourceCompHash);
					srcIO.Operations = GetRevisedReferences(srcIO.Operations, sourceCompHash);
				}

				aCntx.AddRelation(solFlowInst.Reference, "SourceInterface", srcIO.Component);
				srcIO.UpdateInterfaceObject(aCntx);
			}

			if (!targIO.Component.IsEmpty)
			{
				targIO.Reference = AlfaReference.Empty;
				targIO.Connection = solFlowInst.Reference;

				if (toInst.ClassId != classIdApp)
				{
					AlfaReference revRef = GetHashReference(targIO.Component, sourceCompHash);
					if (revRef != null)
					{
						targIO.Component = revRef;
					}
					targIO.Services = GetRevisedReferences(targIO.Services, sourceCompHash);
					targIO.Operations = GetRevisedReferences(targIO.Operations, sourceCompHash);
				}

				aCntx.AddRelation(solFlowInst.Reference, "TargetInterface", targIO.Component);
				targIO.UpdateInterfaceObject(aCntx);
			}

			// Interface systems are copied with the same hash, so their components can be mapped
			// to the plan revisions as well.
			InformationFlowManager.CopyInterfaceSystems(aCntx, srcFlowInst.Reference, solFlowInst.Reference, sourceCompHash, false);

			return solFlowInst;
		}
		#endregion

		#region Delete

		/// <summary>
		/// Handles deletion by class. An inventory Application is changed to a retired one in the
		/// plan. A SolutionApplication that is updating is retired instead. A plain
		/// SolutionApplication is deleted only when its Deleted flag is false. Other classes are
		/// left alone.
		/// </summary>
		public static void DeleteSolutionApplication(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference appRef)
		{
			AlfaRefArray retiredApps = new AlfaRefArray();
			string className = aCntx.GetClassName(appRef);
			if (className == "Application")
			{
				ChangeToRetiredInventoryApplication(aCntx, aSolRef, appRef, retiredApps);
			}
			else if (className == "SolutionApplication")
			{
				bool isUpdating = aCntx.GetBoolValue(appRef, "Updating");
				bool isPlanned = aCntx.GetBoolValue(appRef, "Deleted");
				if (isUpdating)
				{
					ChangeToRetiredUpdatingApplication(aCntx, aSolRef, appRef, retiredApps);
				}
				// Only non-new, non-retired from updating apps can be deleted.
				else if (!isPlanned)
				{
					aCntx.DeleteInstance(appRef);
				}
			}
		}

		/// <summary>
		/// Applies the same three-way rule as DeleteSolutionApplication to Component and
		/// SolutionComponent.
		/// </summary>
		public static void DeleteSolutionComponent(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference compRef)
		{
			AlfaRefArray retiredComps = new AlfaRefArray();
			string className = aCntx.GetClassName(compRef);
			if (className == "Component")
			{
				ChangeToRetiredInventoryComponent(aCntx, aSolRef, compRef, retiredComps);
			}
			else if (className == "SolutionComponent")
			{
				bool isUpdating = aCntx.GetBoolValue(compRef, "Updating");
				bool isPlanned = aCntx.GetBoolValue(compRef, "Deleted");
				if (isUpdating)
				{
					ChangeToRetiredUpdatingComponent(aCntx, aSolRef, compRef, retiredComps);
				}
				// Only non-new, non-retired from updating apps can be deleted.
				else if (!isPlanned)
				{
					aCntx.DeleteInstance(compRef);
				}
			}
		}

		/// <summary>
		/// Business support with a Base is deleted unless its Object is flagged Deleted, in which
		/// case the call throws. Business support without a Base is always deleted.
		/// </summary>
		public static void DeleteSolutionBusinessSupport(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference bsRef)
		{
			if (!aCntx.GetRefValue(bsRef, "Base").IsEmpty)
			{
				AlfaReference objRef = aCntx.GetRefValue(bsRef, "Object");
				if (aCntx.GetBoolValue(objRef, "Deleted"))
				{
					throw new AlfaSolutionException(SolTr.Translate("The application is planned to be retired. The business support cannot be deleted."));
				}

				aCntx.DeleteInstance(bsRef);
			}
			else
			{
				aCntx.DeleteInstance(bsRef);
			}
		}

		/// <summary>
		/// Applies the same three-way rule as DeleteSolutionApplication to InformationFlow and
		/// SolutionInformationFlow.
		/// </summary>
		public static void DeleteSolutionConnection(IAlfaContext aCntx, AlfaReference aSolRef, AlfaReference conRef)
		{
			string className = aCntx.GetClassName(conRef);
			AlfaRefArray retiredFlows = new AlfaRefArray();
			if (className == "InformationFlow")
			{
				ChangeToRetiredInventoryFlow(aCntx, aSolRef, conRef, retiredFlows);
			}
			else if (className == "SolutionInformationFlow")
			{
				bool isUpdating = aCntx.GetBoolValue(conRef, "Updating");
				bool isPlanned = aCntx.GetBoolValue(conRef, "Deleted");
				if (isUpdating)
				{
					ChangeToRetiredUpdatingFlow(aCntx, aSolRef, conRef, retiredFlows);
				}
				// Only non-new, non-retired from updating flows can be deleted.
				else if (!isPlanned)
				{
					aCntx.DeleteInstance(conRef);
				}
			}
		}

		/// <summary>
		/// Deletes each business data object of the project whose reference count from business
		/// objects is zero, and keeps any that are still referenced.
		/// </summary>
		public static void ClearSolutionBusinessData(IAlfaContext aCntx, AlfaReference aPrjRef)
		{
			AlfaSql sql = new AlfaSql("SolutionBusinessData", "");
			sql.Where = "Project Contains '" + aPrjRef + "'";
			AlfaDataSet bData = aCntx.GetDataSet(sql);
			for (int i = 0; i < bData.Count; i++)
			{
				if (BusinessObjectManager.GetBusinessDataRefCount(aCntx, bData[i].Reference) == 0)
				{
					// There is no business object referencing this.
					aCntx.DeleteInstance(bData[i].Reference);
				}
			}
		}
		#endregion

		#region Create Information Flow
		/// <summary>
		/// Validates and links a new flow instance. Each end that is a SolutionLocalComponent is
		/// replaced by its Owner for the owner attributes. Both owners must be found, neither may
		/// be in the retired object state, and their dates are checked if the user setting asks for
		/// it.
		/// </summary>
		public static void CreateInformationFlow(IAlfaContext aCntx, AlfaInstance ifInst, AlfaReference aSolRef, AlfaReference aFromRef, AlfaReference aToRef)
		{
			//Establish owner attributes.
			AlfaReference owner1 = aFromRef;
			if (aCntx.GetClassName(aFromRef) == "SolutionLocalComponent")
			{
				owner1 = aCntx.GetRefValue(aFromRef, "Owner");
			}

			AlfaReference owner2 = aToRef;
			if (aCntx.GetClassName(aToRef) == "SolutionLocalComponent")
			{
				owner2 = aCntx.GetRefValue(aToRef, "Owner");
			}
			AlfaRefArray refArray = new AlfaRefArray(owner1);
			refArray.Add(owner2);
			AlfaDataSet fromToData = aCntx.GetDataSet(refArray, "StartDate,EndDate,ObjectState", "");
			// The owners are read together, and anything other than exactly two result rows is
			// rejected. Rows 0 and 1 are then read as the source owner and the target owner.
			if (fromToData.Count != 2)
			{
				throw new AlfaSolutionException(SolTr.Translate("Cannot find the source/target of the information flow."));
			}
			DateTime startDate1 = fromToData.GetDate(0, "StartDate");
			DateTime endDate1 = fromToData.GetDate(0, "EndDate");
			string objState1 = fromToData.GetString(0, "ObjectState", false);
			DateTime startDate2 = fromToData.GetDate(1, "StartDate");
			DateTime endDate2 = fromToData.GetDate(1, "EndDate");
			string objState2 = fromToData.GetString(1, "ObjectState", false);

			string retiredStateName = ObjectStateManager.GetRetiredStateName(aCntx);
			if (objState1 == retiredStateName || objState2 == retiredStateName)
				throw new AlfaSolutionException(
																			string.Format(SolTr.Translate("Cannot create an information flow from/to objects in object state {0}."), Tr.TranslateMM(retiredStateName)));
			if (aCntx.ModelSource.User.UserSettings.ValidateIFlowDates)
			{
				// With validation on, each of the four dates must be set. The two periods must
				// also overlap; for example, years 1 to 3 and years 4 to 6 do not overlap and are
				// rejected.
				if (startDate1 == DateTime.MinValue || endDate1 == DateTime.MinValue ||
						startDate2 == DateTime.MinValue || endDate2 == DateTime.MinValue)
				{
					throw new AlfaSolutionException(SolTr.Translate("Cannot create an information flow from/to an object with an undefined start/end date."));
				}
				if (!DateTimeUtil.HasIntersection(startDate1, endDate1, startDate2, endDate2))
				{
					throw new AlfaSolutionException(SolTr.Translate("The start and end dates of the source and target objects do not intersect. ") +
																				SolTr.Translate("To disable the validation of information flows, change the Validate Information Flow Dates attribute in your user settings."));
				}
			}
			// Relations are added only after every check has passed, so a rejected call leaves the
			// instance without a project or ends. Name and dates are then derived from these
			// relations.
			aCntx.AddRelation(ifInst.Reference, "Project", aSolRef);
			aCntx.AddRelation(ifInst.Reference, "From", aFromRef);
			aCntx.AddRelation(ifInst.Reference, "FromOwner", owner1);
			aCntx.AddRelation(ifInst.Reference, "To", aToRef);
			aCntx.AddRelation(ifInst.Reference, "ToOwner", owner2);
			InformationFlowManager.CreateName(aCntx, ifInst);
			InformationFlowManager.CreateStartEndDates(aCntx, ifInst);
		}
		#endregion
	}
}
