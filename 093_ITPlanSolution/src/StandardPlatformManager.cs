using System;
using System.Linq;
using Syncfusion.XlsIO;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
  /// <summary>
  /// Represents a standard platform manager which extends ICTObjectVersionManager.
  /// </summary>
  public class StandardPlatformManager : ICTObjectVersionManager
  {
    /// <summary>
    /// Initializes a new instance of the StandardPlatformManager class.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    public StandardPlatformManager(IAlfaContext aCntx)
      : base(aCntx)
    {
    }

    /// <summary>
    /// Gets the platform elements associated with a platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatRef">The platform reference.</param>
    /// <returns>An array of references representing the platform elements.</returns>
    public static AlfaRefArray GetPlatformElements(IAlfaContext aCntx, AlfaReference aPlatRef)
    {
      // Solution standard platforms keep their elements in a separate class, so the queried class
      // must follow the platform's class.
      string lClassName = "PlatformElement";
      if (aPlatRef.ClassId == aCntx.GetClassId("SolutionStandardPlatform"))
        lClassName = "SolutionPlatformElement";

      AlfaSql lSql = new AlfaSql(lClassName, "");
      lSql.Where = "Owner = '" + aPlatRef?.ToString() + "'";

      return aCntx.GetDataSet(lSql).GetRowsReferences();
    }

    /// <summary>
    /// Gets the platform elements recursively associated with a platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatRef">The platform reference.</param>
    /// <returns>An array of references representing the platform elements.</returns>
    public static AlfaRefArray GetPlatformElementsRecursive(IAlfaContext aCntx, AlfaReference aPlatRef)
    {
      // Collects the platform together with every platform reached through ConsistsOf, so elements
      // of embedded sub-platforms are included too.
      AlfaRefArray lPlatRefs = aCntx.GetAllObjectsRecursive(aPlatRef, AssociationConsts.ConsistsOf);
      return GetPlatformElements(aCntx, lPlatRefs);
    }

    /// <summary>
    /// Gets the platform elements associated with an array of platform references.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatRefs">The array of platform references.</param>
    /// <returns>An array of references representing the platform elements.</returns>
    public static AlfaRefArray GetPlatformElements(IAlfaContext aCntx, AlfaRefArray aPlatRefs)
    {
      // An empty array returns at once, because an empty IN list would not form a valid query.
      if (aPlatRefs.Count == 0)
        return new AlfaRefArray();

      string lPlatClass = "PLATFORMELEMENT";
      // The element class is picked from the first reference only, so all references in the array
      // are expected to be of the same platform class.
      if (aPlatRefs[0].ClassId == aCntx.GetClassId("SolutionStandardPlatform"))
        lPlatClass = "SOLUTIONPLATFORMELEMENT";

      string lSql = string.Format("SELECT REFSTR FROM {0} WHERE OWNER IN {1}", lPlatClass, aPlatRefs.ToSqlArray());
      AlfaDataSet lDs = aCntx.ModelSource.GetDataSetSql(lSql);
      return lDs.GetColumnRefArray("REFSTR");
    }

    /// <summary>
    /// Gets the information flows associated with a platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatRef">The platform reference.</param>
    /// <returns>An array of references representing the information flows.</returns>
    public static AlfaRefArray GetPlatformInformationFlows(IAlfaContext aCntx, AlfaReference aPlatRef)
    {
      string lClassName = "PlatformInformationFlow";
      if (aPlatRef.ClassId == aCntx.GetClassId("SolutionStandardPlatform"))
        lClassName = "SolutionPlatformInformationFlow";

      AlfaSql lSql = new AlfaSql(lClassName, "");
      lSql.Where = "Platform = '" + aPlatRef?.ToString() + "'";

      return aCntx.GetDataSet(lSql).GetRowsReferences();
    }

    /// <summary>
    /// Gets the element dependencies associated with a platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatRef">The platform reference.</param>
    /// <returns>A dataset representing the element dependencies.</returns>
    public static AlfaDataSet GetPlatformElementDependencies(IAlfaContext aCntx, AlfaReference aPlatRef)
    {
      AlfaRefArray lPlatEls = GetPlatformElements(aCntx, aPlatRef);
      AlfaDataSet lDS = null;
      AlfaSql lSql = null;

      int lLimit = 500;
      // Element references are sent in batches of at most 500 so that each IN list stays bounded;
      // for example 1200 elements give three queries of 500, 500 and 200 references, whose rows
      // are appended to the first batch's dataset.
      for (int i = 0; i < lPlatEls.Count; i = i + lLimit)
      {
        AlfaRefArray lRefArr = new AlfaRefArray(lLimit);
        for (int j = i; j < (i + lLimit) && j < lPlatEls.Count; j++)
          lRefArr.Add(lPlatEls[j]);

        lSql = new AlfaSql("PlatformElementDependency", "Element,DependentElement");
        lSql.Where = "Element IN " + lRefArr.ToString_AQL();

        AlfaDataSet lDSTemp = aCntx.GetDataSet(lSql);
        if (lDS == null)
          lDS = lDSTemp;
        else
          lDS.AddDataSet(lDSTemp, false);
      }
      // With no platform elements the loop never runs, so an empty dataset is created here and
      // callers never receive null.
      if (lDS == null)
        lDS = aCntx.CreateDataSet();
      return lDS;
    }

    /// <summary>
    /// Checks for component duplication in a platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatformRef">The platform reference.</param>
    /// <param name="aCompRef">The component reference.</param>
    /// <param name="aTierRef">The tier reference.</param>
    /// <param name="aLayerRef">The layer reference.</param>
    /// <exception cref="AlfaSolutionException">Thrown when the component already exists in the targeted platform tier and platform layer.</exception>
    public static void CheckComponentDuplication(IAlfaContext aCntx, AlfaReference aPlatformRef, AlfaReference aCompRef, AlfaReference aTierRef, AlfaReference aLayerRef)
    {
      string lPlatElementClass = "PlatformElement";
      if (aCntx.GetClassName(aPlatformRef) == "SolutionStandardPlatform")
        lPlatElementClass = "SolutionPlatformElement";

      AlfaSql lSql = new AlfaSql(lPlatElementClass, "");
      lSql.Where = "(AND " +
        "Owner Contains '" + aPlatformRef + "' " +
        "Component Contains '" + aCompRef + "' " +
        "";

      // An empty tier is matched with IS NULL rather than skipped, so an element without a tier
      // only conflicts with another element that also has no tier.
      if (aTierRef.IsEmpty)
        lSql.Where = lSql.Where + "Tier IS NULL ";
      else
        lSql.Where = lSql.Where + "Tier Contains '" + aTierRef + "' ";

      // The same rule applies to the layer: an empty layer only matches elements whose layer is
      // also unset.
      if (aLayerRef.IsEmpty)
        lSql.Where = lSql.Where + "Layer IS NULL ";
      else
        lSql.Where = lSql.Where + "Layer Contains '" + aLayerRef + "' ";

      lSql.Where = lSql.Where + ")";

      AlfaDataSet lDs = aCntx.GetDataSet(lSql);

      // Any matching row means the component already sits in this tier and layer of the platform,
      // and the caller must not add it again.
      if (lDs.Count != 0)
      {
        throw new AlfaSolutionException(SolTr.Translate("This component already exists in the targeted platform tier and platform layer."));
      }
    }

    /// <summary>
    /// Attaches a component to a platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatformRef">The platform reference.</param>
    /// <param name="aCompRef">The component reference.</param>
    /// <param name="newElement">The new platform element.</param>
    /// <param name="aTierRef">The tier reference.</param>
    /// <param name="aLayerRef">The layer reference.</param>
    public static void AttachElement(IAlfaContext aCntx, AlfaReference aPlatformRef, AlfaReference aCompRef, AlfaInstance newElement, AlfaReference aTierRef, AlfaReference aLayerRef)
    {
      // Artifact properties and the version are taken from the component first, and the ownership
      // and placement values are set afterwards.
      ArtifactManager.CopyArtifactProperties(aCntx, aCompRef, newElement.Reference);
      aCntx.CopyInstance(aCompRef, newElement.Reference, "Version");
      newElement.PutValue("Component", aCompRef);
      newElement.PutValue("Owner", aPlatformRef);
      // Tier and layer are written only when given, leaving them unset so the element shows up as
      // unassigned.
      if (aTierRef.IsEmpty == false)
        newElement.PutValue("Tier", aTierRef);

      if (aLayerRef.IsEmpty == false)
        newElement.PutValue("Layer", aLayerRef);

      // The element inherits the platform's project when the platform has one.
      AlfaReference lProjRef = aCntx.GetRefValue(aPlatformRef, "Project");
      if (lProjRef.IsEmpty == false)
        newElement.PutValue("Project", lProjRef);
    }

    /// <summary>
    /// Inserts a platform with the properties that are copied from the source platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aPlatform">The target platform.</param>
    /// <param name="aStdPlatform">The source platform from which to copy the properties.</param>
    /// <param name="aTierRef">The default tier where the resulting platform element is allocated.</param>
    /// <param name="aLayerRef">The default layer where the resulting element is allocated.</param>
    /// <exception cref="AlfaSolutionException">Thrown when the target tier/layer has not been defined or when the source standard platform does not have elements.</exception>
    public static void InsertPlatformAsCopy(IAlfaContext aCntx, AlfaReference aPlatform, AlfaReference aStdPlatform, AlfaReference aTierRef, AlfaReference aLayerRef)
    {
      // Check the target arguments
      if ((aTierRef.IsEmpty == true) || (aLayerRef.IsEmpty == true))
      {
        throw new AlfaSolutionException(SolTr.Translate("The target tier/layer has not been defined."));
      }
      AlfaReference lPlatformTemplate = aCntx.GetRefValue(aPlatform, "PlatformTemplate");
      // Cannot work out the standard platform group if platform template is not specified
      if (lPlatformTemplate.IsEmpty == true)
      {
        // The valid tiers and layers come from the platform template, so without a template no
        // element can be placed.
        throw new AlfaSolutionException(SolTr.Translate("The platform template of the target platform has not been defined."));
      }

      IAlfaInstance lPlatformTemplateInst = aCntx.GetInstance(lPlatformTemplate);
      // A template reference that no longer resolves ends the copy silently, with no elements
      // created.
      if (lPlatformTemplateInst == null)
        return;

      AlfaRefArray lValidTiers = aCntx.GetRefArrayValue(lPlatformTemplateInst, "Tiers");
      AlfaRefArray lValidLayers = aCntx.GetRefArrayValue(lPlatformTemplateInst, "Layers");

      string lPlatformElementClassName = "PlatformElement";
      string lStdPlatformElementClassName = "PlatformElement";
      if (aStdPlatform.ClassId == aCntx.GetClassId("SolutionStandardPlatform"))
        lStdPlatformElementClassName = "SolutionPlatformElement";

      if (aPlatform.ClassId == aCntx.GetClassId("SolutionStandardPlatform"))
        lPlatformElementClassName = "SolutionPlatformElement";

      // Copy the platform elements from the source platform to the target platform
      // Get all platform elements from the source standard platform
      AlfaSql lSql = new AlfaSql(lStdPlatformElementClassName, "Tier,Layer");
      lSql.Where = "Owner CONTAINS '" + aStdPlatform + "'";
      AlfaDataSet lPEs = aCntx.GetDataSet(lSql);

      if (AlfaDataSet.IsNullOrEmpty(lPEs))
      {
        // A source platform without elements is reported as an error rather than giving an empty
        // copy.
        throw new AlfaSolutionException(SolTr.Translate("The source standard platform does not have elements."));
      }

      AlfaReference lProject = aCntx.GetRefValue(aPlatform, "Project");

      for (int i = 0; i < lPEs.Count; i++)
      {
        AlfaInstance lSrcPE = aCntx.GetInstance(lPEs[i].Reference);
        if (lSrcPE == null)
          continue;

        AlfaReference lTierRef = lPEs.GetReference(i, "Tier");
        AlfaReference lLayerRef = lPEs.GetReference(i, "Layer");

        // A source tier that is empty or not part of the target template is replaced by the
        // caller's default tier, so every copied element lands in a tier the target template
        // defines.
        if ((lTierRef.IsEmpty == true) || (lValidTiers.Contains(lTierRef) == false))
        {
          lTierRef = aTierRef;
        }
        // Layers follow the same rule, falling back to the caller's default layer.
        if ((lLayerRef.IsEmpty == true) || (lValidLayers.Contains(lLayerRef) == false))
        {
          lLayerRef = aLayerRef;
        }

        // Create the target platform element
        AlfaInstance lTargetPE = aCntx.CreateInstance(lPlatformElementClassName);
        // Set the target platform element
        lTargetPE.PutValue("Owner", aPlatform);
        // StandardPlatform records the source platform so these copies can later be found and
        // removed together by DeleteAssociatedPlatformElements.
        lTargetPE.PutValue("StandardPlatform", aStdPlatform);
        lTargetPE.PutValue("Tier", lTierRef);
        lTargetPE.PutValue("Layer", lLayerRef);
        // Copy the attributes from the source platform element
        aCntx.ModelSource.CopyInstancePublicProperties(lSrcPE, lTargetPE);
        // Public properties are copied first and the named attributes afterwards, so these named
        // values end up as in the source element.
        aCntx.ModelSource.CopyInstance(lSrcPE, lTargetPE, "Name,Version,ShortName,Description,Component,Standard,StartDate,EndDate,IsMandatory");
        if (lProject.IsEmpty == false)
          lTargetPE.PutValue("Project", lProject);
      }
    }

    /// <summary>
    /// Creates a new version of a standard platform and copies all its platform elements and dependencies.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="fromRef">The source platform reference.</param>
    /// <param name="toRef">The new platform reference.</param>
    public static void CreateNewVersion(IAlfaContext aCntx, AlfaReference fromRef, AlfaReference toRef)
    {
      AlfaModelSource lModelSource = aCntx.ModelSource;

      AlfaInstance lFromPlat = lModelSource.GetActualInstance(fromRef);
      AlfaInstance lToPlat = lModelSource.GetActualInstance(toRef);

      // The platform content is copied before the dates, version and state are set, so these
      // values override the ones that CopyPlatform takes from the source.
      CopyPlatform(aCntx, lFromPlat, lToPlat);

      // The new version starts one day after the previous version ends and, when a start date is
      // set, runs for five years; a source ending on the last day of a month yields a start on the
      // first of the next month.
      DateTime lStartDate = aCntx.GetDateTimeValue(lFromPlat, "EndDate");
      if (lStartDate != DateTime.MinValue)
        lStartDate = lStartDate.AddDays(1);
      aCntx.PutValue(lToPlat, "StartDate", lStartDate);
      if (lStartDate != DateTime.MinValue)
      {
        aCntx.PutValue(lToPlat, "EndDate", lStartDate.AddYears(5));
      }
      // The NextVersion relation links the two versions so the version chain can be followed from
      // the older platform.
      lModelSource.AddRelation(lFromPlat, "NextVersion", lToPlat);

      // The version string is derived from the source platform, so it must be computed from
      // lFromPlat and not from the copy.
      string lNextVersionStr = CommonUtil.CreateNextVersionString(aCntx, lFromPlat);
      aCntx.PutValue(lToPlat, "Version", lNextVersionStr);
      // A new version always starts in the plan state, whatever state the source had.
      lToPlat.PutValue("ObjectState", AlfaCore.ObjectStateManager.GetPlanStateName(aCntx)); // Set to Plan Status by default

      ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, lToPlat);
    }

    /// <summary>
    /// Copies the properties and relations from one platform element instance to another.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="fromInst">The source platform element instance.</param>
    /// <param name="toInst">The new platform element instance.</param>
    public static void CopyPlatformElement(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
    {
      SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, true);
      aCntx.ModelSource.CopyInstance(fromInst, toInst, "ShortName,Version");

      // Component, tier and layer are copied so the new element keeps the same placement in the
      // platform grid.
      aCntx.ModelSource.CopyInstance(fromInst, toInst, "Component,Tier,Layer");
      aCntx.ModelSource.CopyInstance(fromInst, toInst, "Project");
    }

    /// <summary>
    /// Copies the properties and relations from one platform information flow instance to another.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="fromInst">The source platform information flow instance.</param>
    /// <param name="toInst">The target platform information flow instance.</param>
    public static void CopyPlatformInformationFlow(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
    {
      SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, true);
      aCntx.ModelSource.CopyInstance(fromInst, toInst, "Operation");
      aCntx.ModelSource.CopyInstance(fromInst, toInst, "ConnectionType,ConnectionMethod,ConnectionFrequency,ConnectionDataFormat");
    }

    /// <summary>
    /// Creates a new standard platform as a copy of an existing platform instance.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="fromInst">The source platform instance.</param>
    /// <param name="toInst">The target platform instance.</param>
    public static void CreatePlatformAsCopy(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
    {
      CopyPlatform(aCntx, fromInst, toInst);
      toInst.PutValue("ObjectState", AlfaCore.ObjectStateManager.GetPlanStateName(aCntx)); // Set to Plan Status by default
      ArtifactManager.SetDefaultReleaseStatusOnCreateAsCopy(aCntx, toInst);
    }

    /// <summary>
    /// Copies the properties and relations from a source platform instance to a target platform instance.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="fromInst">The source platform instance.</param>
    /// <param name="toInst">The target platform instance.</param>
    public static void CopyPlatform(IAlfaContext aCntx, AlfaInstance fromInst, AlfaInstance toInst)
    {
      AlfaModelSource lModelSource = aCntx.ModelSource;
      SolutionFactory.CreateArtifactManager(aCntx).CopyArtifactProperties(fromInst, toInst, false);
      lModelSource.CopyInstance(fromInst, toInst, "ShortName,ICTObject,StartDate,EndDate,Domain");
      lModelSource.CopyInstance(fromInst, toInst, "PlatformTemplate,Category,Catalog,MasterPlatforms");
      // ConsistsOf is copied, so the new platform embeds the same sub-platforms as the source.
      lModelSource.CopyInstance(fromInst, toInst, "ConsistsOf");

      // Copy the platform elements and their relations
      AlfaInstArray lOldPlatformEls = new AlfaInstArray();
      // lOldPlatformEls and lNewPlatformEls are filled together, so the same index always pairs a
      // source element with its copy; the dependency copy below depends on this pairing.
      AlfaInstArray lNewPlatformEls = new AlfaInstArray();
      AlfaClass lPlatElementClass = lModelSource.FindClassByName(PlatformConsts.PlatformElementClass);
      if (lPlatElementClass != null)
      {
        AlfaRefArray lOlsPEs = GetPlatformElements(aCntx, fromInst.Reference);

        if (lOlsPEs.Count > 0)
        {
          AlfaInstRefArray lPEs = new AlfaInstRefArray(lOlsPEs);
          lModelSource.GetActualInstances(lPEs);
          for (int i = 0; i < lPEs.Count; i++)
          {
            AlfaInstance lOldPlatformEl = lPEs[i].Instance;
            // Elements whose instance cannot be loaded are skipped and not added to either list,
            // which keeps the two lists aligned.
            if (lOldPlatformEl != null)
            {
              AlfaInstance lNewPlatformEl = lModelSource.CreateInstance(lPlatElementClass);
              CopyPlatformElement(aCntx, lOldPlatformEl, lNewPlatformEl);
              // The owner is set after CopyPlatformElement so the copy belongs to the target
              // platform and not to the source.
              lNewPlatformEl.PutValue("Owner", toInst.Reference);
              lOldPlatformEls.Add(lOldPlatformEl);
              lNewPlatformEls.Add(lNewPlatformEl);
            }
          }
        }
      }

      // Copy the element dependencies
      lPlatElementClass = lModelSource.FindClassByName(PlatformConsts.PlatformElementDependencyClass);
      // Dependencies are copied only after all elements exist, because each new dependency must
      // refer to copied elements.
      if (lPlatElementClass != null)
      {
        for (int i = 0; i < lOldPlatformEls.Count; i++)
        {
          AlfaInstance lOldPE = lOldPlatformEls[i];
          AlfaSql lDependencySql = new AlfaSql(PlatformConsts.PlatformElementDependencyClass, "");
          lDependencySql.Where = "Element = '" + lOldPE.Reference + "'";
          AlfaDataSet lOldDependencies = aCntx.GetDataSet(lDependencySql);
          for (int j = 0; j < lOldDependencies.Count; j++)
          {
            AlfaInstance lOldDependency = aCntx.GetInstance(lOldDependencies[j].Reference);
            if (lOldDependency != null)
            {
              AlfaReference lDepPERef = aCntx.GetRefValue(lOldDependency, "DependentElement"); // Platform element
              int lDepPEIndex = lOldPlatformEls.IndexOf(lDepPERef);
              // A dependency is copied only when its dependent element is also in this platform;
              // links to elements outside it are dropped.
              if (lDepPEIndex != -1)
              {
                AlfaInstance lNewDependency = lModelSource.CreateInstance(lPlatElementClass);
                lModelSource.CopyInstance(lOldDependency, lNewDependency, "Description");
                lNewDependency.PutValue("DependentElement", lNewPlatformEls[lDepPEIndex].Reference);
                // The index i points at the copy of the element that owns the dependency, because
                // the loop walks lOldPlatformEls in the same order as lNewPlatformEls.
                lNewDependency.PutValue("Element", lNewPlatformEls[i].Reference);
              }
            }
          }
        }
      }

      // The life cycle and indicators are copied last, after the platform's own properties and
      // elements.
      ObjectLifeCycleManager.CopyLifeCycle(aCntx, fromInst.Reference, toInst.Reference);
      new EvaluationManager(aCntx).CopyIndicators(fromInst.Reference, toInst.Reference);
    }

    /// <summary>
    /// Copies the platform structure from one standard platform to another.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="fromReference">The reference of the platform instance from which the structure is copied.</param>
    /// <param name="toReference">The reference of the platform instance where the structure is copied.</param>
    public static void CopyPlatformStructure(IAlfaContext aCntx, AlfaReference fromReference, AlfaReference toReference)
    {
      AlfaModelSource lModelSource = aCntx.ModelSource;
      ArtifactManager lArtifactManager = SolutionFactory.CreateArtifactManager(aCntx);

      // Copy the platform elements and their relations
      AlfaInstArray lOldPlatformEls = new AlfaInstArray();
      AlfaInstArray lNewPlatformEls = new AlfaInstArray();
      AlfaClass lPlatElementClass = lModelSource.FindClassByName(PlatformConsts.PlatformElementClass);

      // This copies only elements and their dependencies; the platform's own properties, life
      // cycle and indicators are left unchanged.
      if (lPlatElementClass != null)
      {
        AlfaRefArray lOlsPEs = GetPlatformElements(aCntx, fromReference);

        if (lOlsPEs.Count > 0)
        {
          AlfaInstRefArray lPEs = new AlfaInstRefArray(lOlsPEs);
          lModelSource.GetActualInstances(lPEs);
          for (int i = 0; i < lPEs.Count; i++)
          {
            AlfaInstance lOldPlatformEl = lPEs[i].Instance;
            if (lOldPlatformEl != null)
            {
              AlfaInstance lNewPlatformEl = lModelSource.CreateInstance(lPlatElementClass);
              CopyPlatformElement(aCntx, lOldPlatformEl, lNewPlatformEl);
              lNewPlatformEl.PutValue("Owner", toReference);
              lOldPlatformEls.Add(lOldPlatformEl);
              lNewPlatformEls.Add(lNewPlatformEl);
            }
          }
        }
      }

      // Copy the element dependencies
      lPlatElementClass = lModelSource.FindClassByName(PlatformConsts.PlatformElementDependencyClass);
      if (lPlatElementClass != null)
      {
        for (int i = 0; i < lOldPlatformEls.Count; i++)
        {
          AlfaInstance lOldPE = lOldPlatformEls[i];
          AlfaSql lDependencySql = new AlfaSql(PlatformConsts.PlatformElementDependencyClass, "");
          lDependencySql.Where = "Element = '" + lOldPE.Reference + "'";
          AlfaDataSet lOldDependencies = aCntx.GetDataSet(lDependencySql);
          for (int j = 0; j < lOldDependencies.Count; j++)
          {
            AlfaInstance lOldDependency = aCntx.GetInstance(lOldDependencies[j].Reference);
            if (lOldDependency != null)
            {
              AlfaReference lDepPERef = aCntx.GetRefValue(lOldDependency, "DependentElement"); // Platform element
              int lDepPEIndex = lOldPlatformEls.IndexOf(lDepPERef);
              // As in CopyPlatform, only dependencies whose two ends were both copied are
              // recreated.
              if (lDepPEIndex != -1)
              {
                AlfaInstance lNewDependency = lModelSource.CreateInstance(lPlatElementClass);
                lModelSource.CopyInstance(lOldDependency, lNewDependency, "Description");
                lNewDependency.PutValue("DependentElement", lNewPlatformEls[lDepPEIndex].Reference);
                lNewDependency.PutValue("Element", lNewPlatformEls[i].Reference);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Deletes a standard platform.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="aRef">The standard platform reference.</param>
    public static void DeleteStandardPlatform(IAlfaContext aCntx, AlfaReference aRef)
    {
      ICTObjectManager.OnDeleteICTObject(aCntx, aRef);
    }

    // Methods of base classes that are overridden

    /// <summary>
    /// This method is used to create a copy of an object;
    /// allows the use of different implementations for different versioned classes.
    /// </summary>
    /// <param name="fromRef">The reference of the instance from which the copy is created.</param>
    /// <param name="toRef">The reference of the new instance.</param>
    /// <param name="fromInst">The source instance.</param>
    /// <param name="toInst">The new, target instance.</param>
    /// <exception cref="AlfaSolutionException">Thrown when the selected standard platform does not exist.</exception>
    protected override void CheckAndCopyObject(AlfaReference fromRef, AlfaReference toRef, out AlfaInstance fromInst, out AlfaInstance toInst)
    {
      base.CheckAndCopyObject(fromRef, toRef, out fromInst, out toInst);
      AlfaModelSource lModelSource = Cntx.ModelSource;
      // The base copy may yield no instances, and copying the platform content would then have
      // nothing to work on.
      if (fromInst == null || toInst == null)
      {
        throw new AlfaSolutionException(SolTr.Translate("The selected standard platform does not exist. You cannot create the new standard platform."));
      }
      CopyPlatform(Cntx, fromInst, toInst);
    }

    /// <summary>
    ///  Gets the platform components.
    /// </summary>
    /// <param name="aSPLRef">The platform reference.</param>
    /// <param name="aShowProps">The properties to show.</param>
    /// <param name="aSortProps">The properties to sort by.</param>
    /// <returns>A dataset representing the platform components.</returns>
    public AlfaDataSet GetPlatformComponents(AlfaReference aSPLRef, AlfaStrArray aShowProps, AlfaStrArray aSortProps)
    {
      AlfaStrArray lShowProps = new AlfaStrArray(aShowProps);
      // Shown properties are read from the joined component, so each name is prefixed with the
      // Component join alias.
      lShowProps.AddPrefix("Component.");
      lShowProps.Add("StandardPlatform.Name");
      lShowProps.Add("StandardPlatform.Version");

      AlfaStrArray lSortProps = new AlfaStrArray(aSortProps);
      lSortProps.AddPrefix("Component.");
      AlfaSql lSql = new AlfaSql(PlatformConsts.PlatformElementClass, lShowProps.ToCommaString(), lSortProps.ToCommaString());

      // The left join keeps elements that were not copied from a standard platform; their CopyFrom
      // value stays empty.
      lSql.Join =
        "INNERJOIN Component ON PlatformElement.Component = Component.REFSTR\r\n" +
        "LEFTJOIN StandardPlatform ON PlatformElement.StandardPlatform = StandardPlatform.REFSTR";
      lSql.Where = "PlatformElement.Owner CONTAINS " + aSPLRef.ToSqlString();

      AlfaDataSet lDataSet = Cntx.GetDataSet(lSql);
      // Name and version are merged into one column, for example a name and version 2 become the
      // name followed by " v.2".
      lDataSet.JoinColumns("Component.Name,Component.Version", "Component.Name", " v.");
      lDataSet.JoinColumns("StandardPlatform.Name,StandardPlatform.Version", "StandardPlatform.Name", " v.");

      // After the merge the source platform column is shown as CopyFrom.
      lDataSet.RenameColumn("StandardPlatform.Name", "CopyFrom");

      for (int i = 0; i < lDataSet.Columns.Count; i++)
      {
        // The Component prefix is removed so callers see plain property names.
        lDataSet.Columns[i] = lDataSet.Columns[i].Replace("Component.", "");
      }
      // The sort columns still carry the old prefixed names, so they are cleared to keep them from
      // pointing at renamed columns.
      lDataSet.SortColumns.Clear();

      return lDataSet;
    } // GetPlatformComponents
    /// <summary>
    /// Gets the unassigned platform elements.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="anOwner">The owner reference.</param>
    /// <param name="aStereotype">The stereotype.</param>
    /// <param name="aPlatView">The platform view.</param>
    /// <returns>A dataset representing the unassigned platform elements.</returns>
    public static AlfaDataSet GetUnassignedPlatformElements(IAlfaContext aCntx, AlfaReference anOwner, string aStereotype, PlatformManager.PlatformView aPlatView)
    {
      // Returns null, not an empty dataset, when there is no owner or the view has no layers or
      // tiers.
      if (anOwner.IsEmpty)
        return null;
      if (aPlatView.FullLayerList.Count == 0 || aPlatView.FullTierList.Count == 0)
        return null;

      string lPlatformElementClassName = "PlatformElement";
      // Any owner class whose name starts with Solution uses the solution element class.
      if (aCntx.GetClassName(anOwner).StartsWith("Solution"))
        lPlatformElementClassName = "SolutionPlatformElement";

      AlfaSql
        lSql = new AlfaSql(lPlatformElementClassName, "Name,Version",
                  "Name,Version");
      lSql.AutoDSInfo = true;
      lSql.Where = "(AND ";
      lSql.Where = lSql.Where + " Owner Contains " + anOwner.ToSqlString();
      // Single quotes in the stereotype are doubled so the value stays one string literal in the
      // condition.
      if (aStereotype != "")
        lSql.Where = lSql.Where + " Stereotype = '" + aStereotype?.Replace("'", "''") + "' ";
      // An element counts as unassigned when its tier or layer is unset or lies outside the tiers
      // and layers shown in the view.
      lSql.Where += " (OR ";
      lSql.Where += " Tier IS NULL";
      lSql.Where = lSql.Where + " Tier NOT CONTAINSOR " + aPlatView.FullTierList.ToSqlString();
      lSql.Where += " Layer IS NULL";
      lSql.Where = lSql.Where + " Layer NOT CONTAINSOR " + aPlatView.FullLayerList.ToSqlString();
      lSql.Where += " )";
      lSql.Where += " )";

      return aCntx.GetDataSet(lSql);
    } // GetUnassignedPlatformElements

    /// <summary>
    /// Deletes the associated platform elements.
    /// </summary>
    /// <param name="aCntx">The Alfa context.</param>
    /// <param name="anOwnerRef">The owner reference.</param>
    /// <param name="aPlatRef">The platform reference.</param>
    public static void DeleteAssociatedPlatformElements(IAlfaContext aCntx, AlfaReference anOwnerRef, AlfaReference aPlatRef)
    {
      string lPlatformElementClassName = "PlatformElement";
      if (anOwnerRef.ClassId == aCntx.GetClassId("SolutionStandardPlatform"))
        lPlatformElementClassName = "SolutionPlatformElement";

      AlfaSql lSql = new AlfaSql(lPlatformElementClassName, "");
      // Only elements that belong to this owner and were copied from this platform are removed, so
      // elements added by hand or from other platforms stay.
      lSql.Where = "(AND Owner = " + anOwnerRef.ToSqlString() + " StandardPlatform = " + aPlatRef.ToSqlString() + ")";
      AlfaDataSet lDs = aCntx.GetDataSet(lSql);

      if (!AlfaDataSet.IsNullOrEmpty(lDs))
      {
        foreach (AlfaDataSetRow lDsr in lDs.Rows)
          aCntx.DeleteInstance(lDsr.Reference);
      }
    } // DeleteAssociatedPlatformElements

    /// <summary>
    /// Adds a platform.
    /// </summary>
    /// <param name="aBasePlatform">The base platform.</param>
    /// <param name="aNewPlatform">The new platform.</param>
    public void AddPlatform(AlfaReference aBasePlatform, AlfaReference aNewPlatform)
    {
      // Adding aNewPlatform under aBasePlatform would form a cycle if the base platform is already
      // reachable from the new one, either by BelongsTo or by ConsistsOf.
      if (Cntx.GetAllObjectsRecursive(aNewPlatform, AssociationConsts.BelongsTo).Contains(aBasePlatform))
      {
        throw new AlfaSolutionException(
          SolTr.Translate("Attempt to create a loop in the hierarchy.") +
          SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
          SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
      }

      if (Cntx.GetAllObjectsRecursive(aNewPlatform, AssociationConsts.ConsistsOf).Contains(aBasePlatform))
      {
        throw new AlfaSolutionException(
          SolTr.Translate("Attempt to create a loop in the hierarchy.") +
          SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
          SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
      }

      // A platform already embedded anywhere below the base, directly or through a sub-platform,
      // is not embedded a second time.
      if (Cntx.GetAllObjectsRecursive(aBasePlatform, AssociationConsts.ConsistsOf).Contains(aNewPlatform))
      {
        throw new AlfaSolutionException(
          SolTr.Translate("A standard platform has already been embedded."));
      }
      Cntx.AddRelation(aBasePlatform, AssociationConsts.ConsistsOf, aNewPlatform);
    }

    /// <summary>
    /// Copies elements from another platform.
    /// </summary>
    /// <param name="aBasePlatform">The base platform.</param>
    /// <param name="aFromPlatform">The source platform from which elements are copied.</param>
    public void CopyElementsFromPlatform(AlfaReference aBasePlatform, AlfaReference aFromPlatform)
    {
      // The source platform's embedded sub-platforms are included, so their elements are copied as
      // well.
      AlfaRefArray lPlats = Cntx.GetAllObjectsRecursive(aFromPlatform, AssociationConsts.ConsistsOf);
      lPlats = GetPlatformElements(Cntx, lPlats);

      AlfaDataSet lPlatEls = Cntx.GetDataSet(lPlats, "Name,Component,Layer,Tier", "");
      for (int i = 0; i < lPlatEls.Count; i++)
      {
        AlfaInstance lPlatEl = Cntx.CreateInstance(PlatformConsts.PlatformElementClass);
        AlfaReference lTierRef = lPlatEls.GetReference(i, PlatformConsts.TierAttribute);
        AlfaReference lLayerRef = lPlatEls.GetReference(i, PlatformConsts.LayerAttribute);
        AlfaReference lCompRef = lPlatEls.GetReference(i, PlatformConsts.ComponentClass);
        // Each copy goes through AttachElement, so it takes the component's properties and the
        // base platform's project.
        AttachElement(Cntx, aBasePlatform, lCompRef, lPlatEl, lTierRef, lLayerRef);
        // Every copy is linked to the top source platform, even when it came from a sub-platform,
        // so DeleteAssociatedPlatformElements with that platform removes all of them.
        Cntx.AddRelation(lPlatEl.Reference, AssociationConsts.StandardPlatform, aFromPlatform); // Copy of platform element
      }
    }
  } // StandardPlatformManager
} // ITPlanSolution
