/*
 * Manages platforms and the local components placed on them in a grid of tiers and layers taken
 * from the platform's template. Local components are copies of reference components, made one at a
 * time or in bulk from a standard platform's elements through AttachComponent, which writes owner,
 * tier and layer after the copy. DeleteAssociatedComponents removes bulk copies again through
 * their StandardPlatform link. GetPlatformView builds the visible grid from the template and the
 * platform's PlatformView record, and GetUnassignedLocalComponents uses the template's full lists
 * to find components outside that grid.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using QuanoLix;
using AlfaCore;
using static ITPlanSolution.ComponentManager;
using static ITPlanSolution.PlatformManager;
using static ITPlanSolution.ProjectManager;
using static ITPlanSolution.StandardPlatformManager;

namespace ITPlanSolution
{
	public class PlatformManager : ICTObjectVersionManager
	{
		public PlatformManager(IAlfaContext aCntx) : base(aCntx)
		{ }

		/// <summary>
		/// Dispatches on the class of aRef: application and component classes, plain or Solution,
		/// go to ApplicationManager, and standard and master platforms go to their own managers.
		/// Any other class yields an empty array rather than null.
		/// </summary>
		public static AlfaRefArray GetPlatformElements(IAlfaContext aCntx, AlfaReference aRef)
		{
			string aClassName = aCntx.GetClassName(aRef);

			if (aClassName == "Application" || aClassName == "Component" ||
				aClassName == "SolutionApplication" || aClassName == "SolutionComponent")
			{
				return ApplicationManager.GetPlatformComponents(aCntx, aRef);
			}
			else if (aClassName == "StandardPlatform")
			{
				return StandardPlatformManager.GetPlatformElements(aCntx, aRef);
			}
			else if (aClassName == "MasterPlatform")
			{
				return MasterPlatformManager.GetPlatformElements(aCntx, aRef);
			}
			return new AlfaRefArray();
		}

		/// <summary>
		/// Throws when one of the owner's local components already points at aCompRef in the same
		/// tier and layer. An empty aCompRef never matches, and an owner with no local components
		/// passes at once.
		/// </summary>
		public static void CheckComponentDuplication(IAlfaContext aCntx, AlfaReference anOwnerRef, AlfaReference aCompRef, AlfaReference aTierRef, AlfaReference aLayerRef)
		{
			AlfaRefArray comps = ApplicationManager.GetLocalComponents(aCntx, anOwnerRef);
			if (comps.Count == 0)
				return;
			AlfaDataSet dset = aCntx.GetDataSet(comps, "Component,Tier,Layer", "");
			for (int i = 0; i < dset.Count; i++)
			{
				if (!aCompRef.IsEmpty && dset.GetReference(i, "Component").Equals(aCompRef) &&
						dset.GetReference(i, "Tier").Equals(aTierRef) &&
						dset.GetReference(i, "Layer").Equals(aLayerRef))
				{
					throw new AlfaSolutionException(SolTr.Translate("This component already exists in the targeted platform tier and platform layer."));
				}
			}
		}

		/// <summary>
		/// Fills the already created local component newCompRef as a copy of reference component
		/// aCompRef. It then places the component under the platform's Object, in the given tier
		/// and layer.
		/// </summary>
		public static void AttachComponent(IAlfaContext aCntx, AlfaReference aPlatformRef, AlfaReference aCompRef, AlfaReference newCompRef, 
			AlfaReference aTierRef, AlfaReference aLayerRef)
		{

			AlfaReference softRef = aCntx.GetRefValue(aPlatformRef, "Object");
			AlfaInstance newLocalComp = aCntx.GetInstanceForUpdate(newCompRef);


			ComponentManager compMan = SolutionFactory.CreateComponentManager(aCntx);
			compMan.CreateLocalComponentAsCopy(aCompRef, newLocalComp);
			// These values are written after the copy, so whatever CreateLocalComponentAsCopy puts
			// into Owner, Tier or Layer is replaced.
			newLocalComp.PutValue("Owner", softRef);
			newLocalComp.PutValue("Tier", aTierRef);
			newLocalComp.PutValue("Layer", aLayerRef);
		}

		/// <summary>
		/// Moves an existing local component into a tier and layer without copying any reference
		/// data.
		/// </summary>
		public static void AttachLocalComponent(IAlfaContext aCntx, AlfaReference aPlatformRef, AlfaReference aCompRef,
			 AlfaReference aTierRef, AlfaReference aLayerRef)
		{
			AlfaInstance compInst = aCntx.GetInstanceForUpdate(aCompRef);
			compInst.PutValue("Tier", aTierRef);
			compInst.PutValue("Layer", aLayerRef);
		}

		/// <summary>
		/// Clearing tier and layer puts the component outside the grid, so
		/// GetUnassignedLocalComponents can list it again.
		/// </summary>
		public static void DetachComponent(IAlfaContext aCntx, AlfaReference aPlatformRef, AlfaReference aCompRef)
		{
			AlfaInstance compInst = aCntx.GetInstanceForUpdate(aCompRef);
			compInst.ClearValue("Tier");
			compInst.ClearValue("Layer");
		}
		/// <summary>
		/// Copies every element of standard platform aStdPlatform into the platform as new local
		/// components. It throws when the fallback tier or layer is empty, when the platform has no
		/// template reference, or when the standard platform has no elements. It returns without
		/// change when the platform or template instance cannot be loaded.
		/// </summary>
		public static void InsertPlatformAsCopy(IAlfaContext aCntx, AlfaReference aPlatform, AlfaReference aStdPlatform,
			AlfaReference aTierRef, AlfaReference aLayerRef, AlfaReference aPrjRef)
		{
			if (aTierRef.IsEmpty || aLayerRef.IsEmpty)
				throw new AlfaSolutionException(SolTr.Translate("The target tier/layer has not been defined."));

			AlfaInstance platformInst = aCntx.GetInstance(aPlatform);
			if (platformInst == null)
				return;

			AlfaReference pTemplateRef = aCntx.GetRefValue(platformInst, "PlatformTemplate");
			if (pTemplateRef.IsEmpty)
				throw new AlfaSolutionException(SolTr.Translate("The platform template of the target platform has not been defined."));

			AlfaInstance pTemplateInst = aCntx.GetInstance(pTemplateRef);
			if (pTemplateInst == null)
				return;

			AlfaRefArray tiers = aCntx.GetRefArrayValue(pTemplateInst, "Tiers");
			AlfaRefArray layers = aCntx.GetRefArrayValue(pTemplateInst, "Layers");

			AlfaReference softRef = aCntx.GetRefValue(platformInst, "Object");

			AlfaRefArray eles = StandardPlatformManager.GetPlatformElements(aCntx, aStdPlatform);
			AlfaDataSet dset = aCntx.GetDataSet(eles, "Component,Tier,Layer,Icon", "");
			if (AlfaDataSet.IsNullOrEmpty(dset))
				throw new AlfaSolutionException(SolTr.Translate("The source standard platform does not have elements."));

			// Owners whose class name starts with Solution get Solution local components, judged
			// by the class of the platform's Object.
			String lcClassName = "LocalComponent";
			if (aCntx.GetClassName(softRef).StartsWith("Solution"))
				lcClassName = "SolutionLocalComponent";
		
			String stereoType = ComponentManager.GetLocalComponentTechStereotype(aCntx);
			for (int i = 0; i < dset.Count; i++)
			{
				AlfaInstance refComp = aCntx.GetInstance(dset[i].Reference);
				if (refComp == null)
					continue;

				AlfaReference tierRef = dset.GetReference(i, "Tier");
				AlfaReference layerRef = dset.GetReference(i, "Layer");
				String icon = dset.GetString(i, "Icon");
				AlfaReference refCompRef = dset.GetReference(i, "Component");


				// An element keeps its own tier and layer only when the target template contains
				// them; otherwise the caller's aTierRef or aLayerRef is used. For example, an
				// element in a tier that is missing from the template lands in aTierRef.
				if (tierRef.IsEmpty || !tiers.Contains(tierRef))
					tierRef = aTierRef;

				if (layerRef.IsEmpty || !layers.Contains(layerRef))
					layerRef = aLayerRef;

				AlfaInstance newLocalComp = aCntx.CreateInstance(lcClassName);

				newLocalComp.PutValue("Owner", softRef);
				// The StandardPlatform link marks the copy as coming from this standard platform,
				// and DeleteAssociatedComponents later queries by it.
				newLocalComp.PutValue("StandardPlatform", aStdPlatform);

				AttachComponent(aCntx, aPlatform, refCompRef, newLocalComp.Reference, tierRef, layerRef);
				newLocalComp.SetStereotypeAndID(stereoType);

				if (!aPrjRef.IsEmpty)
					newLocalComp.PutValue("Project", aPrjRef);

			}
		}

		/// <summary>
		/// Gives an object a platform only if it has none. The new platform is a Platform, or a
		/// SolutionPlatform for SolutionApplication and SolutionComponent owners, and it is linked
		/// both ways to the object.
		/// </summary>
		public static void CreateDefaultPlatform(IAlfaContext aCntx, AlfaReference anObjectRef)
		{
			if (!aCntx.GetRefValue(anObjectRef, "Platform").IsEmpty)
				return;

			AlfaSql sql = new AlfaSql("PlatformTemplate", "");
			sql.Where = "Default = 1";
			AlfaDataSet tds = aCntx.GetDataSet(sql);
			AlfaReference pTemplateRef = AlfaReference.Empty;
			// The first template flagged Default is used. If there is none, the platform gets no
			// template, and AddStandardPlatform will then throw for it.
			if (tds.Count > 0)
				pTemplateRef = tds[0].Reference;

			String ownerClassName = aCntx.GetClassName(anObjectRef);

			String platformClass = "Platform";
			if (ownerClassName == "SolutionApplication" || ownerClassName == "SolutionComponent")
				platformClass = "SolutionPlatform";

			AlfaInstance platformInst = aCntx.CreateInstance(platformClass);

			string platName;
			string platVersion;

			// Name and version come from the object: an object named Billing with version 2 gives
			// a platform named "Billing Platform" with version 2.
			platName = aCntx.GetStrValue(anObjectRef, "Name") + " Platform";
			platVersion = aCntx.GetStrValue(anObjectRef, "Version");


			aCntx.PutValue(platformInst, "Name", platName);
			aCntx.PutValue(platformInst, "Version", platVersion);

			aCntx.AddRelation(anObjectRef, "Platform", platformInst.Reference);
			aCntx.AddRelation(platformInst.Reference, "Object", anObjectRef);

			if (!pTemplateRef.IsEmpty)
				aCntx.AddRelation(platformInst.Reference, "PlatformTemplate", pTemplateRef);

			// Only solution platforms take over the owner's Project, and only when it is set.
			if (platformClass == "SolutionPlatform")
			{
				AlfaReference project = aCntx.GetRefValue(anObjectRef, "Project");
				if (!project.IsEmpty)
					platformInst.PutValue("Project", project);
			}
		}

		/// <summary>
		/// Fills toInst from fromInst, first the artifact properties and then a model-level
		/// CopyInstance given the listed relation names.
		/// </summary>
		public static void CopyPlatform(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
		{

			AlfaModelSource ms = ((AlfaContext)aCntx).ModelSource;
			AlfaReference softRef = aCntx.GetRefValue(toInst, "Object");

			ArtifactManager.CopyArtifactProperties(aCntx, fromInst, toInst);

			ms.CopyInstance(fromInst, toInst, "PlatformTemplate,Catalog,ConsistsOf");

			// When the source has an end date, the copy's period follows it: a source ending on
			// day D starts on D plus one day and ends five years after that start. An unset end
			// date (DateTime.MinValue) leaves the dates untouched.
			DateTime stDate = aCntx.GetDateTimeValue(fromInst, "EndDate");
			if (stDate != DateTime.MinValue)
			{
				stDate = stDate.AddDays(1);
				aCntx.PutValue(toInst, "StartDate", stDate);
				aCntx.PutValue(toInst, "EndDate", stDate.AddYears(5));
			}
		}

		/// <summary>
		/// Adds a standard platform's elements to an existing platform as local components, each in
		/// its own tier and layer. Unlike InsertPlatformAsCopy there is no fallback: elements whose
		/// tier or layer is not in the template are skipped, and a platform without a template
		/// throws.
		/// </summary>
		public static void AddStandardPlatform(IAlfaContext aCntx, AlfaReference aPlatformRef, AlfaReference stdRef, AlfaReference aPrjRef)
		{
			AlfaModelSource ms = ((AlfaContext)aCntx).ModelSource;

			AlfaReference platformTemplat = aCntx.GetRefValue(aPlatformRef, "PlatformTemplate");
			if (platformTemplat.IsEmpty)
				throw new AlfaSolutionException(SolTr.Translate("The platform does not have a platform template."));

			AlfaReference softOwner = aCntx.GetRefValue(aPlatformRef, "Object");

			String lcClassName = "LocalComponent";
			if (aCntx.GetClassName(softOwner).StartsWith("Solution"))
				lcClassName = "SolutionLocalComponent";

			AlfaSql locCompSql = new AlfaSql(lcClassName, "Component,Tier,Layer");
			locCompSql.Where = "(AND Owner = '" + softOwner + "' Component IS NOT NULL)";
			AlfaDataSet lcCompds = aCntx.GetDataSet(locCompSql);

			AlfaRefArray elements = aCntx.GetAllObjectsRecursive(stdRef, "ConsistsOf");
			elements = StandardPlatformManager.GetPlatformElements(aCntx, stdRef);
			AlfaDataSet dset = aCntx.GetDataSet(elements, "Component,Tier,Layer,Icon", "");

			AlfaDataSet tds = aCntx.GetDataSet(platformTemplat, "Tiers,Layers", "");
			AlfaRefArray tiers = tds.GetColumnRefArray("Tiers");
			AlfaRefArray layers = tds.GetColumnRefArray("Layers");

			String lcommpClassName = "LocalComponent";

			// The class of the created components depends on whether the platform itself is a
			// SolutionPlatform.
			if (aCntx.GetClassName(aPlatformRef) == "SolutionPlatform")
				lcommpClassName = "SolutionLocalComponent";

			AlfaClass localCompClass = aCntx.FindClassByName("LocalComponent");
			String stereoType = ComponentManager.GetLocalComponentTechStereotype(aCntx);

			for (int i = 0; i < dset.Count; i++)
			{
				AlfaReference tierRef = dset.GetReference(i, "Tier");
				if (tiers.IndexOf(tierRef) == -1)
					continue;

				AlfaReference layerRef = dset.GetReference(i, "Layer");
				if (layers.IndexOf(layerRef) == -1)
					continue;

				AlfaReference refCompRef = dset.GetReference(i, "Component");
				String icon = dset.GetString(i, "Icon");

				AlfaInstance newLocalComp = aCntx.CreateInstance(lcommpClassName);

				// The StandardPlatform link lets DeleteAssociatedComponents find these copies
				// later; the source element's icon is copied as well.
				ms.AddRelation(newLocalComp.Reference, "StandardPlatform", stdRef);
				AttachComponent(aCntx, aPlatformRef, refCompRef, newLocalComp.Reference, tierRef, layerRef);

				if (!aPrjRef.IsEmpty)
					newLocalComp.PutValue("Project", aPrjRef);

				newLocalComp.SetStereotypeAndID(stereoType);
				newLocalComp.PutValue("Icon", icon);
			}
		}

		/// <summary>
		/// Collects the given references plus each StandardPlatform that contains one of them
		/// through ConsistsOf, walking upward with refs as a work queue. The caller's array ends up
		/// empty, because each reference is removed from it once handled.
		/// </summary>
		public static AlfaRefArray GetParentStandardPlatforms(IAlfaContext aCntx, AlfaRefArray refs)
		{
			AlfaRefArray res = new AlfaRefArray();
			while (refs.Count > 0)
			{
				AlfaReference aRef = refs[0];
				res.Add(aRef);
				refs.RemoveAt(0);
				AlfaSql sql = new AlfaSql("StandardPlatform", "");
				// Finds the standard platforms that list aRef in ConsistsOf and queues them, so
				// that their own parents are found next.
				sql.Where = "ConsistsOf CONTAINSOR '" + aRef + "'";
				AlfaDataSet dset = aCntx.GetDataSet(sql);
				for (int i = 0; i < dset.Count; i++)
				{
					refs.Adjoin(dset[i].Reference);
				}
			}

			return res;
		}

		/// <summary>
		/// Names a platform information flow "From -&gt; To" from the endpoints' Name values, with
		/// "..." for an empty or unnamed endpoint. For example, a From named Web and an empty To
		/// give "Web -&gt; ...". When both endpoints are empty, the name is left unchanged.
		/// </summary>
		public static void SetPlatformInformationFlowName(IAlfaContext aCntx, AlfaReference aLinkRef, AlfaReference aFrom, AlfaReference aTo)
		{
			AlfaRefArray refs = new AlfaRefArray(2);
			if (!aFrom.IsEmpty)
				refs.Add(aFrom);
			if (!aTo.IsEmpty)
				refs.Add(aTo);

			if (refs.Count > 0)
			{
				AlfaDataSet dset = aCntx.GetDataSet(refs, "Name", "");
				string fromName = "...";
				string toName = "...";
				for (int i = 0; i < dset.Count; i++)
				{
					if (dset[i].Reference.Equals(aFrom))
						fromName = dset[i].GetString(0);

					if (dset[i].Reference.Equals(aTo))
						toName = dset[i].GetString(0);
				}

				string name = fromName + " -> " + toName;
				aCntx.PutValue(aLinkRef, "Name", name);
			}
		}

		/// <summary>
		/// Returns the platform information flows of anOwnerRef, using the Solution class for
		/// solution base classes. Two text columns, Source and Target, are added and hold readable
		/// labels for the endpoints.
		/// </summary>
		public static AlfaDataSet GetDataSet(IAlfaContext aCntx, string aBaseClassName, AlfaReference anOwnerRef)
		{
			String className = "PlatformInformationFlow";
			if (ArchitecturePlanManager.IsSolutionClass(aBaseClassName))
				className = "SolutionPlatformInformationFlow";

			AlfaSql sql = new AlfaSql(className, "From,To", "");
			sql.Where = "Platform Contains " + anOwnerRef.ToSqlString();
			AlfaDataSet dset = aCntx.GetDataSet(sql);
			AlfaRefArray refs = dset.GetColumnRefArray("From");
			refs.Adjoin(dset.GetColumnRefArray("To"));

			int stdClassId = aCntx.GetClassId("StandardPlatform");
			int solStdClassId = aCntx.GetClassId("SolutionStandardPlatform");

			Dictionary<AlfaReference, String> refVerName = new Dictionary<AlfaReference, string>();
			Dictionary<AlfaReference, AlfaReference> stdOwners = new Dictionary<AlfaReference, AlfaReference>();
			RefHashArray relObjs = new RefHashArray();

			// Standard platform endpoints, plain or Solution, are set aside for the second name
			// lookup; every other endpoint is read together with its Owner.
			AlfaRefArray notPlatRefs = refs.GetArrayIfClass(stdClassId, true);
			relObjs.Adjoin(notPlatRefs);

			notPlatRefs = refs.GetArrayIfClass(solStdClassId, true);
			relObjs.Adjoin(notPlatRefs);

			AlfaRefArray rest = refs.Difference(relObjs.RefArray);
			AlfaDataSet nameVersionDSet = aCntx.GetDataSetEx(rest, "Name,Version,Owner", "");
			// JoinColumns merges Version into Name with " v.", so Name Web and Version 2 read as
			// "Web v.2".
			nameVersionDSet.JoinColumns("Name,Version", "Name", " v.");
			for (int i = 0; i < nameVersionDSet.Count; i++)
			{
				AlfaReference ref1 = nameVersionDSet[i].Reference;
				string name1 = nameVersionDSet.GetString(i, "Name");
				refVerName[ref1] = name1;
				AlfaReference ref2 = nameVersionDSet.GetReference(i, "Owner");
				if (!ref2.IsEmpty)
				{
					relObjs.Adjoin(ref2);
					stdOwners[ref1] = ref2;
				}
			}

			// The second lookup reads names and versions for the standard platforms and the
			// collected owners. These entries overwrite any earlier entry for the same reference.
			AlfaDataSet stdVersNameDSet = aCntx.GetDataSetEx(relObjs.RefArray, "Name,Version", "");
			stdVersNameDSet.JoinColumns("Name,Version", "Name", " v.");
			for (int i = 0; i < stdVersNameDSet.Count; i++)
			{
				AlfaReference ref1 = stdVersNameDSet[i].Reference;
				String name = stdVersNameDSet.GetString(i, "Name");
				refVerName[ref1] = name;
			}


			dset.AddColumn("Source", AlfaValueType.String, false);
			dset.AddColumn("Target", AlfaValueType.String, false);
			for (int i = 0; i < dset.Count; i++)
			{
				AlfaReference fromRef = dset.GetReference(i, "From");
				String source = "";
				string retVal;
				if (refVerName.TryGetValue(fromRef, out retVal))
				{
					source = retVal;
				}

				AlfaReference computedRef;
				// Label rule: the endpoint's own name, then its owner's name in parentheses, e.g.
				// "Web v.2(Core v.1)". With no own name the label is the owner's name alone, and
				// an endpoint found in neither lookup gets an empty label.
				if (stdOwners.TryGetValue(fromRef, out computedRef) && refVerName.TryGetValue(computedRef, out retVal))
				{
					if (source != "")
						source = source + "(" + retVal + ")";
					else
						source = retVal;
				}

				dset.PutValue(i, "Source", source);

				AlfaReference toRef = dset.GetReference(i, "To");
				source = "";
				if (refVerName.TryGetValue(toRef, out retVal))
				{
					source = retVal;
				}

				if (stdOwners.TryGetValue(toRef, out computedRef) && refVerName.TryGetValue(computedRef, out retVal))
				{
					if (source != "")
						source = source + "(" + retVal + ")";
					else
						source = retVal;
				}

				dset.PutValue(i, "Target", source);
			}

			dset.Info = new AlfaDataSetInfo();
			dset.Info.CreateColInfo(SolTr.Translate("Source"), dset.GetColIndex("Source"));
			dset.Info.CreateColInfo(SolTr.Translate("Target"), dset.GetColIndex("Target"));


			return dset;
		}
		/// <summary>
		/// Returns the first PlatformView owned by the platform. When none exists it returns null,
		/// or, with bCreateView, a newly created view owned by the platform.
		/// </summary>
		public static AlfaInstance GetPlatformViewInstance(IAlfaContext aCntx, AlfaReference aPlatRef, bool bCreateView = false)
		{
			AlfaSql sql = new AlfaSql("PlatformView", "", "");
			sql.Where = "Owner = " + aPlatRef.ToSqlString();
			AlfaDataSet dset = aCntx.GetDataSet(sql);

			if (AlfaDataSet.IsNullOrEmpty(dset))
			{
				if (!bCreateView)
					return null;

				AlfaInstance newPlatFormView = aCntx.CreateInstance("PlatformView");
				newPlatFormView.PutValue("Owner", aPlatRef);
				return newPlatFormView;
			}
			return aCntx.GetInstance(dset[0].Reference);
		}
		/// <summary>
		/// Builds a platform's tier and layer grid from its template. Unless bFullList is set,
		/// tiers and layers listed as hidden in the platform's PlatformView are left out of Tiers
		/// and Layers. FullTierList and FullLayerList keep the template's complete lists.
		/// </summary>
		public static PlatformView GetPlatformView(IAlfaContext aCntx, AlfaReference aPlatRef, bool bFullList = false)
		{
			PlatformView result = new PlatformView();
			AlfaReference pTemplate = aCntx.GetRefValue(aPlatRef, "PlatformTemplate");

			AlfaRefArray layerRefs = aCntx.GetRefArrayValue(pTemplate, "Layers");
			AlfaRefArray tierRefs = aCntx.GetRefArrayValue(pTemplate, "Tiers");

			bool tierSortOrder = aCntx.GetBoolValue(pTemplate, "TierSortOrder");
			bool layerSortOrder = aCntx.GetBoolValue(pTemplate, "LayerSortOrder");

			// These copies are taken before hidden entries are removed, so the full lists stay
			// complete.
			AlfaRefArray allLayerRefs = new AlfaRefArray(layerRefs);
			AlfaRefArray allTierRefs = new AlfaRefArray(tierRefs);

			AlfaDataSet layerDset;
			AlfaDataSet tierDset;

			if (!bFullList)
			{
				AlfaInstance platView = GetPlatformViewInstance(aCntx, aPlatRef);
				if (platView != null)
				{
					AlfaRefArray hiddenTiers = aCntx.GetRefArrayValue(platView, "HiddenTiers");
					AlfaRefArray hiddenLayers = aCntx.GetRefArrayValue(platView, "HiddenLayers");

					tierRefs = tierRefs.Difference(hiddenTiers);
					layerRefs = layerRefs.Difference(hiddenLayers);
				}
			}

			layerDset = null;
			tierDset = null;

			if (layerRefs.Count > 0)
			{
				// Rows carry Position, Name and Icon and are sorted using the template's
				// LayerSortOrder flag.
				layerDset = aCntx.GetDataSet(layerRefs, "Position,Name,Icon", "Position");
				layerDset.Sort(layerSortOrder);
			}
			else
				layerDset = aCntx.CreateDataSet("", "");



			if (tierRefs.Count > 0)
			{
				tierDset = aCntx.GetDataSet(tierRefs, "Position,Name,Icon", "Position");
				tierDset.Sort(tierSortOrder);
			}
			else
				tierDset = aCntx.CreateDataSet();

			result.Tiers = tierDset;
			result.Layers = layerDset;
			result.FullLayerList = allLayerRefs;
			result.FullTierList = allTierRefs;

			return result;
		}

		/// <summary>
		/// Lists local components of aClassName owned by anOwner, optionally with a given
		/// stereotype, that sit outside the template grid: no tier, a tier not in the full list, no
		/// layer, or a layer not in the full list. Hidden tiers and layers still count as part of
		/// the grid, because the full lists are used.
		/// </summary>
		public static AlfaDataSet GetUnassignedLocalComponents(IAlfaContext aCntx, AlfaReference anOwner, String aClassName, String aStereotype,
			PlatformView aPlatView)
		{
			if (anOwner.IsEmpty)
				return null;

			// Null, not an empty set, is returned when the owner is empty or the template defines
			// no tiers or no layers.
			if (aPlatView.FullLayerList.Count == 0 || aPlatView.FullTierList.Count == 0)
				return null;

			AlfaSql compSql = new AlfaSql(aClassName, "Name,Version", "Name,Version");
			compSql.AutoDSInfo = true;
			compSql.Where = "(AND ";
			compSql.Where += " Owner Contains " + anOwner.ToSqlString();

			if (aStereotype != "")
				compSql.Where += " Stereotype = '" + aStereotype + "' ";

			// The query has the shape (AND owner [stereotype] (OR tier-null tier-outside
			// layer-null layer-outside)); an empty aStereotype drops the stereotype condition.
			compSql.Where += " (OR ";
			compSql.Where += " Tier IS NULL";
			compSql.Where += " Tier NOT CONTAINSOR " + aPlatView.FullTierList.ToSqlString();
			compSql.Where += " Layer IS NULL";
			compSql.Where += " Layer NOT CONTAINSOR " + aPlatView.FullLayerList.ToSqlString();
			compSql.Where += " )";
			compSql.Where += " )";

			return aCntx.GetDataSet(compSql);
		}

		/// <summary>
		/// Repoints a local component to another reference component and takes over that
		/// component's Name and Version.
		/// </summary>
		public static void ChangeReferenceComponent(AlfaInstance aLocalComp, AlfaInstance aNewRefComp)
		{
			aLocalComp.PutValue("Component", aNewRefComp.Reference);
			aLocalComp.PutValue("Name", aNewRefComp.GetValue("Name"));
			aLocalComp.PutValue("Version", aNewRefComp.GetValue("Version"));
		}

		/// <summary>
		/// Clears topSPLDict and fills it with each standard platform reached through ConsistsOf
		/// from the platform's direct standard platforms. Each reached platform maps to the direct
		/// ones that lead to it: if direct platforms A and B both contain C, then C maps to A and
		/// B. The return value holds the reached platforms.
		/// </summary>
		public static AlfaRefArray FillEmbeddedPlatformDictionary(IAlfaContext aCntx, AlfaReference aPlatRef,
			Dictionary<AlfaReference, AlfaRefArray> topSPLDict)
		{
			AlfaRefArray stdPlats = aCntx.GetRefArrayValue(aPlatRef, "ConsistsOf");

			topSPLDict.Clear();

			RefHashArray embeddedSPLs = new RefHashArray();

			foreach (AlfaReference topSPL in stdPlats)
			{
				foreach (AlfaReference embeddedSPLRef in aCntx.GetAllObjectsRecursive(topSPL, "ConsistsOf"))
				{
					AlfaRefArray topSPLs;

					if (!topSPLDict.TryGetValue(embeddedSPLRef, out topSPLs))
					{
						topSPLs = new AlfaRefArray();
						topSPLDict.Add(embeddedSPLRef, topSPLs);
					}

					topSPLs.Adjoin(topSPL);
					embeddedSPLs.Adjoin(embeddedSPLRef);
				}
			}

			return embeddedSPLs.RefArray;
		}

		/// <summary>
		/// Deletes the owner's local components whose StandardPlatform link equals aPlatRef, which
		/// are the copies that InsertPlatformAsCopy and AddStandardPlatform tag with that link.
		/// </summary>
		public static void DeleteAssociatedComponents(IAlfaContext aCntx, AlfaReference anOwnerRef, AlfaReference aPlatRef)
		{
			String lcClassName = "LocalComponent";
			if (aCntx.GetClassName(anOwnerRef).StartsWith("Solution"))
				lcClassName = "SolutionLocalComponent";

			AlfaSql sql = new AlfaSql(lcClassName, "");
			sql.Where = "(AND Owner = " + anOwnerRef.ToSqlString() + " StandardPlatform = " + aPlatRef.ToSqlString() + ")";
			AlfaDataSet localComps = aCntx.GetDataSet(sql);
			if (!AlfaDataSet.IsNullOrEmpty(localComps))
			{
				foreach (AlfaDataSetRow row in localComps.Rows)
				{
					aCntx.DeleteInstance(row.Reference);
				}
			}

		}

		/// <summary>
		/// Result of GetPlatformView: the visible tiers and layers as datasets, plus the template's
		/// complete reference lists.
		/// </summary>
		public class PlatformView
		{
			public AlfaDataSet Layers;
			public AlfaDataSet Tiers;

			public AlfaRefArray FullLayerList = new AlfaRefArray();
			public AlfaRefArray FullTierList = new AlfaRefArray();


			public PlatformView() 
			{ }

			/// <summary>
			/// True only when both visible tiers and visible layers exist, so the grid has at least
			/// one cell.
			/// </summary>
			public bool Defined()
			{
				return Layers != null && Layers.Count > 0 && Tiers != null && Tiers.Count > 0;
			}
		}
	}
}
