/*
 * Builds a tree-shaped report of every place a given component is used, and carries out the
 * detach, delete, substitute and create actions a user starts from the report's rows. OnInitObject
 * fills two fields once; OnGetData reads the object-state filter and the substitutable-only flag
 * from the context and hands them to GetUsageDataSet. GetUsageDataSet runs a series of queries and
 * appends one bold group row per kind of usage: standard platforms, applications or components,
 * parent standard platforms, stacks, deployments and information flows. OnAddInstance and
 * OnExecuteAction pass the selected report rows to DetachComponent, DeleteComponentObjects or
 * SubstituteComponent. Each of those splits the selection by class and then runs bulk SQL, or
 * loads the instances for update and rewires them one at a time. OnInitObject must run before the
 * CreateLocalComp action, because that action reads both cached fields.
 */
using System;
using System.Collections.Generic;

using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;


namespace ITPlanSolution
{

/// <summary>
/// Handler for a pageable, data-set-based presentation object. Its only per-object state is the two
/// fields below, set in OnInitObject and read by OnAddInstance.
/// </summary>
[AlfaClass("PresentationObjectHandler")]
public class COM_UsageReport : AlfaSolutionPresentationObject 
{ 
  ComponentManager cm;
  /// <summary>
  /// Starts as an empty string so the field is never null before OnInitObject replaces it. It is
  /// applied to every local component that CreateLocalComp creates.
  /// </summary>
  string techStereotype = "";

  public COM_UsageReport() 
  {
  }
 
  //============================ Presentation Handler Methods ==============================

  // ***** Event handler for Initial Phase *****
  [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
  public override void OnInitObject(AlfaPresentationObject anObject) 
  {
    // The base initialisation runs first. The two fields are then filled once per presentation
    // object and reused by every later action on it.
    base.OnInitObject(anObject);
    cm = SolutionFactory.CreateComponentManager(Cntx);
    // The technology stereotype is read once from the context rather than looked up again on each
    // CreateLocalComp action.
    techStereotype = ComponentManager.GetLocalComponentTechStereotype(Cntx);

  }


  [AlfaMethod("PresentationObjectHandler", "OnGetData")]
  public void OnGetData(AlfaPresentationDataSet anObject) 
  {
    try
    {
      // An empty state reaches GetUsageDataSet unchanged; there it turns off the state filter,
      // both in FilterObjectState and in the information-flow SQL.
      string aState = Cntx.GetStrValue(anObject.ContextReference, "ObjectState", false);
      bool bRestrictToSubstitutableUsages = Cntx.GetBoolValue(anObject.ContextReference, "RestrictToSubstitutableUsages");

      // bIncludeElements is passed as true, so platform elements and local components get their
      // own child rows, and the tree depth becomes 3 as soon as one such row exists.
      AlfaDataSet dsRes = COM_UsageReport.GetUsageDataSet(Cntx, anObject.BaseReference, aState, bRestrictToSubstitutableUsages, true);
      ((PageableDataSetBasedPO)anObject).DataSet = dsRes;
    }
    catch(Exception e)
    {
      // Any failure while reading the context or building the report is recorded on the
      // presentation object instead of being thrown, and its DataSet is left unassigned.
      anObject.ErrorState.Set(e, AppError.Error);
    }      
  }


   // ***** Event handler for action for adding new object instance *****
   [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
   public  void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
   { 
     try
     {
       string sName = anInfo.Name;
       // Only two action names are handled here; any other name does nothing and raises no error.
       switch (sName)
       {
         case "SubstituteComp" :
           // The selection holds the references of the report rows the user picked, while
           // anInfo.Reference names the replacement component.
           AlfaRefArray selection = anObject.GetSelection();
           SubstituteComponent(anObject.BaseReference, anInfo.Reference, selection);
           break;
         case "CreateLocalComp" :
           // A new LocalComponent instance is filled as a copy of the reported component, then
           // given the chosen owner, made visible and stamped with the cached stereotype.
           AlfaInstance localComponentInst = Cntx.CreateInstance("LocalComponent");
           cm.CreateLocalComponentAsCopy(anObject.BaseReference, localComponentInst);
           localComponentInst.PutValue("Owner", anInfo.Reference);
           localComponentInst.PutValue("Visible", true);
           localComponentInst.SetStereotypeAndID(techStereotype);
           break;
       }
     }
     catch(Exception e)
     {
       // As in OnGetData, the exception is stored on the object's ErrorState and not rethrown.
       anObject.ErrorState.Set(e, AppError.Error);
     }      
   }
   

  // ***** Event handler for new action execution in presentation *****
  [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
  public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo) 
  { 
    // The cast happens before the try block. An object that is not an AlfaPresentationDataSet
    // therefore throws to the caller instead of being recorded in ErrorState.
    AlfaPresentationDataSet psAnObject = (AlfaPresentationDataSet)anObject;
    try
    {
      string sName = anInfo.Name;
      switch (sName)
      {
        // Detaching keeps the using objects but clears their link to this component; see
        // DetachComponent.
        case "DetachComp" :
          AlfaRefArray selection = anObject.GetSelection();
          DetachComponent(anObject.BaseReference, selection);
          break;
        // Deleting removes the using objects or the component's entries in them; see
        // DeleteComponentObjects.
        case "DeleteComp" :
          AlfaRefArray selection2 = anObject.GetSelection();
          DeleteComponentObjects(anObject.BaseReference, selection2);
          break;
        default:
          // Every other action is handled by the base presentation object.
          base.OnExecuteAction(psAnObject, anInfo); 
          break;
      } 
    }
    catch(Exception e)
    {
      psAnObject.ErrorState.Set(e, AppError.Error);
    }      
  }


  //===========================================================================================================
  
  void DetachComponent(AlfaReference aCurrCompRef, AlfaRefArray ownerRefs)
  {
    // An empty selection returns before any class lookup or SQL is run.
    if(ownerRefs.Count == 0)
      return;
    int localCompTypeId = Cntx.GetClassId("LocalComponent"); 
    // The selected local components are copied out and then removed from ownerRefs. This changes
    // the caller's selection array in place, leaving only non-local-component references, which
    // are treated as owners.
    AlfaRefArray localCompRefs = ownerRefs.GetArrayIfClass(localCompTypeId, true);
    ownerRefs.RemoveIfClass(localCompTypeId, true);
    if(localCompRefs.Count > 0)
    {
      AlfaUpdateSql updateSql = new AlfaUpdateSql("LocalComponent"); 
      // A detach clears the Component reference and sets Standard to 0 without deleting the row.
      updateSql.Update = "Component = NULL, Standard = 0";
      // The first update touches exactly the local components the user selected, matched by their
      // own reference.
      updateSql.Where = "REFSTR ContainsOR" + localCompRefs.ToSqlString();
      Cntx.ModelSource.ExecuteCommandSql(updateSql);
    }
    if(ownerRefs.Count > 0)
    {
      AlfaUpdateSql updateSql = new AlfaUpdateSql("LocalComponent"); 
      updateSql.Update = "Component = NULL, Standard = 0";
      // The second update handles the remaining references as owners. For example, selecting an
      // application row clears every LocalComponent owned by that application whose Component is
      // the current one.
      updateSql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + 
                        "Owner ContainsOR" + ownerRefs.ToSqlString() + ")";
      Cntx.ModelSource.ExecuteCommandSql(updateSql);
    }
  }


  /// <summary>
  /// Splits the selection into five class buckets and deletes the matching objects bucket by
  /// bucket. Whatever is left afterwards is treated as owners of local components. Information
  /// flows are not deleted; the component is only taken out of their interface systems.
  /// </summary>
  void DeleteComponentObjects(AlfaReference aCurrCompRef, AlfaRefArray ownerRefs)
  {
    if(ownerRefs.Count == 0)
      return;
    int localCompTypeId = Cntx.GetClassId("LocalComponent"); 
    int platformElementTypeId = Cntx.GetClassId("PlatformElement"); 
    int standardPlatformTypeId = Cntx.GetClassId("StandardPlatform"); 
    int informationFlowTypeId = Cntx.GetClassId("InformationFlow"); 
    int stackTypeId = Cntx.GetClassId("Stack"); 
    // Each GetArrayIfClass/RemoveIfClass pair moves one class out of ownerRefs. This ensures every
    // reference ends up in exactly one bucket before any delete runs.
    AlfaRefArray localCompRefs = ownerRefs.GetArrayIfClass(localCompTypeId, true);
    ownerRefs.RemoveIfClass(localCompTypeId, true);
    AlfaRefArray platformElementRefs = ownerRefs.GetArrayIfClass(platformElementTypeId, true);
    ownerRefs.RemoveIfClass(platformElementTypeId, true);
    AlfaRefArray standardPlatformRefs = ownerRefs.GetArrayIfClass(standardPlatformTypeId, true);
    ownerRefs.RemoveIfClass(standardPlatformTypeId, true);
    AlfaRefArray informationFlowRefs = ownerRefs.GetArrayIfClass(informationFlowTypeId, true);
    ownerRefs.RemoveIfClass(informationFlowTypeId, true);
    AlfaRefArray stackTypeRefs = ownerRefs.GetArrayIfClass(stackTypeId, true);
    ownerRefs.RemoveIfClass(stackTypeId, true);


    if(localCompRefs.Count > 0)
    {
      // Selected local components are deleted directly by their own reference.
      AlfaDeleteSql deleteSql = new AlfaDeleteSql("LocalComponent"); 
      deleteSql.Where = "REFSTR ContainsOR" + localCompRefs.ToSqlString();
      Cntx.ModelSource.ExecuteCommandSql(deleteSql);
    }
    if(platformElementRefs.Count > 0)
    {
      // Selected platform elements are likewise deleted directly by reference.
      AlfaDeleteSql deleteSql = new AlfaDeleteSql("PlatformElement"); 
      deleteSql.Where = "REFSTR ContainsOR" + platformElementRefs.ToSqlString();
      Cntx.ModelSource.ExecuteCommandSql(deleteSql);
    }
    // Remaining owners, such as applications or components, lose every LocalComponent they own
    // that points at the current component.
    if(ownerRefs.Count > 0)
    {
      AlfaDeleteSql deleteSql = new AlfaDeleteSql("LocalComponent"); 
      deleteSql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Owner ContainsOR" + ownerRefs.ToSqlString() + ")";
      Cntx.ModelSource.ExecuteCommandSql(deleteSql);
    }
    // For a selected standard platform, only its PlatformElement rows that reference the current
    // component are deleted; the platform itself is kept.
    if(standardPlatformRefs.Count > 0)
    {
      AlfaDeleteSql deleteSql = new AlfaDeleteSql("PlatformElement"); 
      deleteSql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Owner ContainsOR" + standardPlatformRefs.ToSqlString() + ")";
      Cntx.ModelSource.ExecuteCommandSql(deleteSql);
    }
    // A stack can reference the component through both StackElement and StackItem, matching the
    // two stack queries in GetUsageDataSet, so both tables are cleared for the selected stacks.
    if(stackTypeRefs.Count > 0)
    {
      AlfaDeleteSql deleteSql = new AlfaDeleteSql("StackElement"); 
      deleteSql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Stack ContainsOR" + stackTypeRefs.ToSqlString() + ")";
      Cntx.ModelSource.ExecuteCommandSql(deleteSql);
      deleteSql = new AlfaDeleteSql("StackItem"); 
      deleteSql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Stack ContainsOR" + stackTypeRefs.ToSqlString() + ")";
      Cntx.ModelSource.ExecuteCommandSql(deleteSql);
    }
    if(informationFlowRefs.Count > 0)
    {
      // remove the component from the interface systems of the information flows
      AlfaSql isSql = new AlfaSql("InterfaceSystem", "InformationFlow", "");
      // Only interface systems of the selected flows whose System is the current component and
      // that have no InterfaceType are matched.
      isSql.Where = "(AND InformationFlow ContainsOR " +informationFlowRefs.ToSqlString() + 
                    " System Contains " + aCurrCompRef.ToSqlString() + " InterfaceType IS NULL )";
      AlfaDataSet isDs = Cntx.GetDataSet(isSql);
      // Groups the matching interface-system row references by their information flow. For
      // example, rows is1 and is2 on flow F give F → [is1, is2], so each flow object is loaded
      // only once.
      Dictionary<AlfaReference,AlfaRefArray> brokerIfRefs = new Dictionary<AlfaReference,AlfaRefArray>();
      for(int i=0; i<isDs.Count; i++)
      {
        AlfaReference ifRef = isDs.GetReference(i,"InformationFlow");
        // Rows with an empty flow reference are skipped and never reach the grouping.
        if(!ifRef.IsEmpty)
        {
          AlfaRefArray compRefs = null;
          if(!brokerIfRefs.TryGetValue(ifRef,out compRefs))
          {
            compRefs = new AlfaRefArray();
            brokerIfRefs.Add(ifRef, compRefs);
          }
          // The stored reference is that of the InterfaceSystem row, not of a component, despite
          // the list's name.
          compRefs.Add(isDs[i].Reference); 
        }
      }
      // Flows are visited in selection order, and a selected flow with no matching interface
      // system is skipped.
      foreach(AlfaReference ifRef in informationFlowRefs)
      {
        AlfaRefArray compRefs = null;
        if (brokerIfRefs.TryGetValue(ifRef, out compRefs))
        {
          InformationFlowObject ifObject = InformationFlowManager.GetIFObject(Cntx, ifRef);
          // The flow object receives its sorted interface systems and their sequence before any
          // deletion, so DeleteInterfaceSystem works on a fully loaded list.
          AlfaDataSet systems = InformationFlowManager.GetSortedInterfaceSystems(Cntx, ifObject);
          ifObject.SetISSequence(systems);
          ifObject.Systems = systems;
          foreach(AlfaReference compRef in compRefs)
          {
            // Each interface-system reference gathered above for this flow is removed through the
            // flow object.
            ifObject.DeleteInterfaceSystem(Cntx, compRef);
          } 
        }
      }
    }
  }

  /// <summary>
  /// Points every selected usage at the replacement component. The selection is split by class the
  /// same way as in DeleteComponentObjects. Each group is then loaded for update and rewired
  /// through the matching manager.
  /// </summary>
  void SubstituteComponent(AlfaReference aCurrCompRef, AlfaReference aNewCompRef, AlfaRefArray ownerRefs)
  {
    if(ownerRefs.Count == 0)
      return;
    AlfaInstance newCompInst = Cntx.GetInstance(aNewCompRef);
    // If the replacement component cannot be loaded, the method returns without changing anything.
    if(newCompInst == null)
      return;
    int localCompTypeId = Cntx.GetClassId("LocalComponent"); 
    int platformElementTypeId = Cntx.GetClassId("PlatformElement"); 
    int standardPlatformTypeId = Cntx.GetClassId("StandardPlatform"); 
    int informationFlowTypeId = Cntx.GetClassId("InformationFlow"); 
    int stackTypeId = Cntx.GetClassId("Stack"); 
    AlfaRefArray localCompRefs = ownerRefs.GetArrayIfClass(localCompTypeId, true);
    ownerRefs.RemoveIfClass(localCompTypeId, true);
    AlfaRefArray platformElementRefs = ownerRefs.GetArrayIfClass(platformElementTypeId, true);
    ownerRefs.RemoveIfClass(platformElementTypeId, true);
    AlfaRefArray standardPlatformRefs = ownerRefs.GetArrayIfClass(standardPlatformTypeId, true);
    ownerRefs.RemoveIfClass(standardPlatformTypeId, true);
    AlfaRefArray informationFlowRefs = ownerRefs.GetArrayIfClass(informationFlowTypeId, true);
    ownerRefs.RemoveIfClass(informationFlowTypeId, true);
    AlfaRefArray stackTypeRefs = ownerRefs.GetArrayIfClass(stackTypeId, true);
    ownerRefs.RemoveIfClass(stackTypeId, true);
    
    // Local components to rewire are the directly selected ones plus, for selected owners, every
    // LocalComponent they own that references the current component.
    if(ownerRefs.Count > 0 || localCompRefs.Count > 0)
    {
      if(ownerRefs.Count > 0)
      {
        AlfaSql sql = new AlfaSql("LocalComponent", "");
        sql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Owner ContainsOR" + ownerRefs.ToSqlString() + ")";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        // The queried local components are merged into the directly selected ones, giving a single
        // batch for the update below.
        localCompRefs.Adjoin(ds.GetRowsReferences());
      }
      AlfaInstRefArray instRefs = new AlfaInstRefArray(localCompRefs);
      // All instances are loaded for update in one call. Entries that come back without an
      // instance are skipped in the loop.
      Cntx.ModelSource.GetInstancesForUpdate(instRefs);
      foreach(AlfaInstRef instRef in instRefs)
      {
        if(instRef.Instance != null)
          ComponentManager.ChangeReferenceComponent(instRef.Instance, newCompInst); 
      }
    }

    // Platform elements follow the same pattern: the directly selected ones plus, for selected
    // standard platforms, their elements that reference the current component.
    if(standardPlatformRefs.Count > 0 || platformElementRefs.Count > 0)
    {
      if(standardPlatformRefs.Count > 0)
      {
        AlfaSql sql = new AlfaSql("PlatformElement", "");
        sql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Owner ContainsOR" + standardPlatformRefs.ToSqlString() + ")";
        AlfaDataSet ds = Cntx.GetDataSet(sql);
        platformElementRefs.Adjoin(ds.GetRowsReferences());
      }
      AlfaInstRefArray instRefs = new AlfaInstRefArray(platformElementRefs);
      Cntx.ModelSource.GetInstancesForUpdate(instRefs);
      foreach(AlfaInstRef instRef in instRefs)
      {
        if(instRef.Instance != null)
          PlatformManager.ChangeReferenceComponent(instRef.Instance, newCompInst);
      }
    }


    // StackElement and StackItem rows of the selected stacks that reference the current component
    // are collected into one list and rewired together through StackManager.
    if(stackTypeRefs.Count > 0)
    {
      AlfaSql sql = new AlfaSql("StackElement", "");
      sql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Stack ContainsOR" + stackTypeRefs.ToSqlString() + ")";
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      AlfaRefArray stackItemRefs = ds.GetRowsReferences();
      sql = new AlfaSql("StackItem", "");
      sql.Where = "(AND Component Contains " + aCurrCompRef.ToSqlString() + "Stack ContainsOR" + stackTypeRefs.ToSqlString() + ")";
      ds = Cntx.GetDataSet(sql);
      stackItemRefs.Add(ds.GetRowsReferences());
      AlfaInstRefArray instRefs = new AlfaInstRefArray(stackItemRefs);
      Cntx.ModelSource.GetInstancesForUpdate(instRefs);
      foreach(AlfaInstRef instRef in instRefs)
      {
        if(instRef.Instance != null)
          StackManager.ChangeReferenceComponent(instRef.Instance, newCompInst);
      }
    }
    if(informationFlowRefs.Count > 0)
    {
      // Uses the same filter as the delete path, without an InterfaceType. Here each interface
      // system is rewired on its own, so no grouping by flow is needed.
      AlfaSql isSql = new AlfaSql("InterfaceSystem", "", "");
      isSql.Where = "(AND InformationFlow ContainsOR " +informationFlowRefs.ToSqlString() + 
                    " System Contains " + aCurrCompRef.ToSqlString() + " InterfaceType IS NULL )";
      AlfaDataSet isDs = Cntx.GetDataSet(isSql);
      AlfaInstRefArray instRefs = new AlfaInstRefArray(isDs.GetRowsReferences());
      Cntx.ModelSource.GetInstancesForUpdate(instRefs);
      foreach(AlfaInstRef instRef in instRefs)
      {
        if(instRef.Instance != null)
          InformationFlowManager.ChangeReferenceInterfaceSystem(Cntx, instRef.Instance, newCompInst);
      }
    }
  }


  //================================================================================================================

  /// <summary>
  /// Gets the usage data set for the specified component.
  /// 
  /// The data set contains the following columns.
  ///   Class Name, Used In (Class), Name, State (Object State),
  ///   Tier, Layer, Start Date, End Date, Substitution possible.
  /// The usages are grouped as a tree into standard platforms, applications/components,
  /// standard platforms of applications, stacks, deployments and information flows.
  /// If the usage is a PlatformElement or a LocalComponent
  /// then the substitution will be possible (column Substitution possible = true).
  /// If the platform element or local component references a Layer or Tier,
  /// then the Layer or Tier name will be inserted in the corresponding columns.
  /// </summary>
  /// <param name="aCntx">The context of the objects.</param>
  /// <param name="aCompRef">The reference of the component the usages are for.</param>
  /// <param name="aState">Only the usages with this object state will be included. If this parameter is
  /// specified as empty, then the object state of the usages will not considered for filtering.</param>
  /// <returns>The usage data set.</returns>
  public static AlfaDataSet GetUsageDataSet(IAlfaContext aCntx, AlfaReference aCompRef, string aState, bool bRestrictToSubstitutableUsages = false, bool bIncludeElements = false)
  {
    // Display name of the reported component. It stays empty if the component row is not found and
    // is used as the Name of platform-element child rows.
    string aDisplayName = "";
    
    AlfaSelectSql selSql = new AlfaSelectSql("Component", aCompRef, "Name,Version");
    AlfaDataSet compDS = aCntx.GetDataSet(selSql);
    if (!AlfaDataSet.IsNullOrEmpty(compDS))
    {
      // Name and Version are combined with " v."; for example, Name "Db" and Version "2" give "Db
      // v.2".
      aDisplayName = compDS.GetCombinedString(0, "Name,Version", " v.", true);
    }

    // Both column lists start from Owner, Layer and Tier. elCols is copied before the
    // PlatformElement prefix is added, so each query gets its own table prefix.
    AlfaStrArray locCols = AlfaStrArray.FromCommaString("Owner,Layer,Tier");
    AlfaStrArray elCols = new AlfaStrArray(locCols);
    if(bIncludeElements)
    {
      // These extra columns are read only when element child rows are built.
      elCols.Add(AlfaStrArray.FromCommaString("Name,Version,StartDate,EndDate")); // temporal info for local components
    }
    locCols.AddPrefix("PlatformElement.");
    // The joined template is later renamed to PlatformTemplate. When it is not empty, an element
    // row gets the TLEDIT category.
    locCols.Add("StandardPlatform.PlatformTemplate");

    AlfaSql sql = new AlfaSql("PlatformElement", locCols.ToCommaString());
    sql.Join = "LeftJoin StandardPlatform ON PlatformElement.Owner = StandardPlatform.REFSTR";
    // Only platform elements that have an owner and reference the component are returned.
    sql.Where = "(AND PlatformElement.Owner IS NOT NULL PlatformElement.Component Contains '" + aCompRef + "')";
    AlfaDataSet platformElDs = aCntx.GetDataSet(sql);
    // Prefixes are stripped so the code below can read Owner, Tier, Layer and PlatformTemplate by
    // their plain names.
    platformElDs.Columns.RemovePrefix("PlatformElement.");
    platformElDs.RenameColumn("StandardPlatform.PlatformTemplate", "PlatformTemplate");

    // Used as a set, with each key mapped to itself. It holds the stacks and information flows
    // that use the component directly, and only those rows are marked as substitutable.
    Dictionary<AlfaReference, AlfaReference> isPartOfDs = new Dictionary<AlfaReference,AlfaReference>();
    // Maps each owning standard platform to the platformElDs row indices of its elements. For
    // example, elements at rows 0 and 3 owned by P give P → [0, 3].
    Dictionary<AlfaReference,AlfaIntArray> substUsageOwnerRows = new Dictionary<AlfaReference,AlfaIntArray>(); // standard platforms
    // Used as a set so that each owner is added once to usageParentStandardPlatformRefs, in the
    // order of its first appearance.
    Dictionary<AlfaReference,AlfaReference> standardPlatformsRefs = new Dictionary<AlfaReference,AlfaReference>(); // standard platforms
    AlfaRefArray usageParentStandardPlatformRefs = new AlfaRefArray(); // owners of the platform elements
    for(int i=0; i<platformElDs.Count; i++)
    {
      AlfaReference stdPlatformRef = platformElDs.GetReference(i,"Owner");
      if(!stdPlatformRef.IsEmpty)
      {
        // Only non-empty owners get a row list, and so only they can be offered for substitution
        // in the first group.
        AlfaIntArray rows=null;
        if(!substUsageOwnerRows.TryGetValue(stdPlatformRef, out rows))
        {
          rows = new AlfaIntArray();
          substUsageOwnerRows.Add(stdPlatformRef, rows);
        }
        rows.Add(i);
      }
      if(!standardPlatformsRefs.ContainsKey(stdPlatformRef))
      {
        usageParentStandardPlatformRefs.Add(stdPlatformRef);
        standardPlatformsRefs[stdPlatformRef] = stdPlatformRef; // keep all std platform references
      }
    }
    // Tier and layer references are gathered without duplicates, so their names can be fetched in
    // a single query each further down.
    AlfaRefArray platformTierRefs = platformElDs.GetColumnDistinctNonEmptyRefArray("Tier");
    AlfaRefArray platformLayerRefs = platformElDs.GetColumnDistinctNonEmptyRefArray("Layer");

    // Platforms
    elCols.AddPrefix("LocalComponent.");
    elCols.Add("Platform.PlatformTemplate");
    sql = new AlfaSql("LocalComponent", elCols.ToCommaString());

    // The template column comes from the Platform whose Object is the local component's owner.
    sql.Join = "LeftJoin Platform ON LocalComponent.Owner = Platform.Object";
    sql.Where = "(AND LocalComponent.Owner IS NOT NULL LocalComponent.Component Contains '" + aCompRef + "')";
    AlfaDataSet usageCompDs = aCntx.GetDataSet(sql);
    usageCompDs.Columns.RemovePrefix("LocalComponent.");
    usageCompDs.RenameColumn("Platform.PlatformTemplate", "PlatformTemplate");

    // Distinct owners of matching local components; they become the "Applications/Components"
    // group.
    AlfaRefArray usageOwnerRefs = usageCompDs.GetColumnDistinctNonEmptyRefArray("Owner");
    AlfaRefArray parentStandardPlatformRefs = new AlfaRefArray();
    if(!bRestrictToSubstitutableUsages)
    {
      // indirectly used in standard platform of app. + apps model (indirecty)
      usageParentStandardPlatformRefs = PlatformManager.GetParentStandardPlatforms(aCntx, usageParentStandardPlatformRefs);
    }
    if(usageParentStandardPlatformRefs.Count >0)
    {
	    // Finds the objects of Platforms whose ConsistsOf contains any of the standard platforms
	    // above. These form the "Standard Platform of Applications" group.
	    sql = new AlfaSql("Platform", "Object");
	    sql.Where = "ConsistsOf ContainsOR '" + usageParentStandardPlatformRefs.ToCommaString() + "'";
      parentStandardPlatformRefs = aCntx.GetDataSet(sql).GetColumnDistinctNonEmptyRefArray("Object");
    }


    // tier/layer only available for LocalComponents (via platform) and PlatformElements
    platformTierRefs.Adjoin(usageCompDs.GetColumnDistinctNonEmptyRefArray("Tier"));
    // Tier and layer references of local components are merged into the ones already found for
    // platform elements, before the name lookup.
    platformLayerRefs.Adjoin(usageCompDs.GetColumnDistinctNonEmptyRefArray("Layer"));
    // Each group's objects are fetched with the same five columns, sorted by Name then Version,
    // and then filtered by object state.
    AlfaDataSet usageOwnerStandardPlatformsDs = aCntx.GetDataSet(usageParentStandardPlatformRefs, "Name,Version,ObjectState,StartDate,EndDate", "Name,Version");
    FilterObjectState(usageOwnerStandardPlatformsDs, "ObjectState", aState);
    AlfaDataSet usageOwnerCompsDs = aCntx.GetDataSet(usageOwnerRefs, "Name,Version,ObjectState,StartDate,EndDate", "Name,Version");
    FilterObjectState(usageOwnerCompsDs, "ObjectState", aState);
    AlfaDataSet parentStandardPlatformsDs = aCntx.GetDataSet(parentStandardPlatformRefs, "Name,Version,ObjectState,StartDate,EndDate", "Name,Version");
    FilterObjectState(parentStandardPlatformsDs, "ObjectState", aState);

    // Only Name is fetched, which is why the loops below read it as column 0.
    AlfaDataSet platformTierDs = aCntx.GetDataSet(platformTierRefs, "Name", "");
    AlfaDataSet platformLayerDs = aCntx.GetDataSet(platformLayerRefs, "Name", "");
    Dictionary<AlfaReference,string> tierNames = new Dictionary<AlfaReference, string>();
    Dictionary<AlfaReference,string> layerNames = new Dictionary<AlfaReference, string>();
    // Maps an owner reference to its row in usageOwnerCompsDs after state filtering. Owners
    // removed by the filter have no entry, so their local components are left out of the second
    // group.
    Dictionary<AlfaReference,int> usageOwnerToLocalCompDsRow = new Dictionary<AlfaReference,int>();
    for(int i=0; i<platformTierDs.Count; i++)
    {
      AlfaDataSetRow dsRow = platformTierDs[i];
      tierNames[dsRow.Reference] = dsRow.GetString(0,true);
    }
    for(int i=0; i<platformLayerDs.Count; i++)
    {
      AlfaDataSetRow dsRow = platformLayerDs[i];
      layerNames[dsRow.Reference] = dsRow.GetString(0,true);
    }
    for(int i=0; i<usageOwnerCompsDs.Count; i++)
    {
      usageOwnerToLocalCompDsRow[usageOwnerCompsDs[i].Reference] = i;
    }

    //****************** create usage result data set ******************
    AlfaDataSet ds = aCntx.CreateDataSet("", "");
    // Result columns. ClassName, StartDate and EndDate carry data, but get no caption in the
    // column info at the end.
    ds.AddColumn("ClassName", AlfaValueType.String, false);
    ds.AddColumn("Class", AlfaValueType.String, false);
    ds.AddColumn("Name", AlfaValueType.String, true);
    ds.AddColumn("State", AlfaValueType.String, true);
    ds.AddColumn("Tier", AlfaValueType.String, false);
    ds.AddColumn("Layer", AlfaValueType.String, false);
    ds.AddColumn("StartDate", AlfaValueType.DateTime, false);
    ds.AddColumn("EndDate", AlfaValueType.DateTime, false);
    ds.AddColumn("SubstitutionPossible", AlfaValueType.Boolean, false);
    // The depth starts at 2, for group row and object row, and becomes 3 once any element child
    // row is added.
    int treeLevel = 2;

    ds.IsTree = true;
    AlfaDataSetRowInfo dsInfoBold = DSStyle.GetBoldInfo(ds);

    // Each group header is created only when its first item arrives, so a group with no items
    // produces no header row.
    AlfaDataSetRow dsRowList = null;
    for (int i = 0; i < usageOwnerStandardPlatformsDs.Count; i++)
    {
      if (dsRowList == null)
      {
        dsRowList = ds.AddEmptyRow();
        ds.SetValue(dsRowList, "Class", SolTr.Translate("Component of Standard Platforms"));
        dsRowList.RowInfo = dsInfoBold;
        dsRowList.IsExpanded = false;
      }
      AlfaReference ref0 = usageOwnerStandardPlatformsDs[i].Reference;
      AlfaDataSetRow dsRow = dsRowList.CreateSubRow();
      dsRow.Reference = ref0;
      ds.SetValue(dsRow, "ClassName", aCntx.GetClassName(ref0));
      ds.SetValue(dsRow, "Class", aCntx.GetClassCaption(ref0));
      ds.SetValue(dsRow, "Name", usageOwnerStandardPlatformsDs.GetCombinedString(i, "Name,Version", " v.", true));
      ds.SetValue(dsRow, "State", usageOwnerStandardPlatformsDs.GetValue(i, "ObjectState"));
      ds.SetValue(dsRow, "StartDate", usageOwnerStandardPlatformsDs.GetDate(i, "StartDate"));
      ds.SetValue(dsRow, "EndDate", usageOwnerStandardPlatformsDs.GetDate(i, "EndDate"));

      AlfaIntArray platformElRows;
      // Substitution is offered only for standard platforms that directly own a matching platform
      // element. Parents added by GetParentStandardPlatforms that have no such element get no
      // flag.
      if(substUsageOwnerRows.TryGetValue(ref0, out platformElRows))
      {
        // substitution possible
        ds.SetValue(dsRow, "SubstitutionPossible", true);
        dsRow.Category = "SUBST";
        for(int j=0; j<platformElRows.Count; j++)
        {
          int el = platformElRows[j];
          string stdPlatformTier;
          if(!tierNames.TryGetValue(platformElDs.GetReference(el, "Tier"), out stdPlatformTier))
            stdPlatformTier = "";
          string stdPlatformLayer;
          if(!layerNames.TryGetValue(platformElDs.GetReference(el,"Layer"), out stdPlatformLayer))
            stdPlatformLayer = "";
          // The platform row shows the tier and layer of its first element only.
          if (j == 0)
          {
            ds.SetValue(dsRow, "Tier", stdPlatformTier);
            ds.SetValue(dsRow, "Layer", stdPlatformLayer);
          }
          // Without element rows, the loop stops after the first element, having only filled the
          // platform row's tier and layer.
          if(!bIncludeElements)
            break;
          treeLevel = 3;
          AlfaDataSetRow dsChildRow = dsRow.CreateSubRow();
          dsChildRow.Reference = platformElDs[el].Reference;
          dsChildRow.Category = "SUBST";
          ds.SetValue(dsChildRow, "Class", aCntx.GetClassCaption(dsChildRow.Reference));
          // A child element row shows the reported component's display name rather than a name of
          // its own.
          ds.SetValue(dsChildRow, "Name", aDisplayName);
          ds.SetValue(dsChildRow, "Tier", stdPlatformTier);
          ds.SetValue(dsChildRow, "Layer", stdPlatformLayer);
          ds.SetValue(dsChildRow, "SubstitutionPossible", true);
          if(!platformElDs.GetReference(el, "PlatformTemplate").IsEmpty)
            dsChildRow.AddCategory("TLEDIT");
        }
      } 
    }

    dsRowList = null;
    // Holds one row per owner of local components. A null value marks an owner already rejected,
    // so its later local components skip the lookup and build no child row.
    Dictionary<AlfaReference,AlfaDataSetRow> stdPlatformRowMap = new Dictionary<AlfaReference,AlfaDataSetRow>();
    for (int i = 0; i < usageCompDs.Count; i++)
    {
      AlfaReference stdPlatformRef = usageCompDs.GetReference(i, "Owner");
      AlfaDataSetRow stdPlatformRow;
      if(!stdPlatformRowMap.TryGetValue(stdPlatformRef, out stdPlatformRow))
      {
        int dsIdx;
        // An owner missing from the state-filtered owner list is remembered as null and skipped.
        if(!usageOwnerToLocalCompDsRow.TryGetValue(stdPlatformRef,out dsIdx))
        {
          stdPlatformRowMap[stdPlatformRef] = null;
          continue;
        }
        if (dsRowList == null)
        {
          dsRowList = ds.AddEmptyRow();
          ds.SetValue(dsRowList, "Class", SolTr.Translate("Component of Applications/Components"));
          dsRowList.RowInfo = dsInfoBold;
          dsRowList.IsExpanded = false;
        }
        stdPlatformRow = dsRowList.CreateSubRow();
        stdPlatformRow.Reference = stdPlatformRef;
        stdPlatformRowMap[stdPlatformRef] = stdPlatformRow;
        ds.SetValue(stdPlatformRow, "ClassName", aCntx.GetClassName(stdPlatformRef));
        ds.SetValue(stdPlatformRow, "Class", aCntx.GetClassCaption(stdPlatformRef));
        ds.SetValue(stdPlatformRow, "Name", usageOwnerCompsDs.GetCombinedString(dsIdx, "Name,Version", " v.", true));
        ds.SetValue(stdPlatformRow, "State", usageOwnerCompsDs.GetValue(dsIdx, "ObjectState"));
        ds.SetValue(stdPlatformRow, "StartDate", usageOwnerCompsDs.GetDate(dsIdx, "StartDate"));
        ds.SetValue(stdPlatformRow, "EndDate", usageOwnerCompsDs.GetDate(dsIdx, "EndDate"));
        ds.SetValue(stdPlatformRow, "SubstitutionPossible", true);
        // Owner rows carry both SUBST and LOCCOMP, which tells them apart from the
        // standard-platform rows, which carry only SUBST.
        stdPlatformRow.Category = "SUBST,LOCCOMP";
        // platform owner does ! need to have a tier/layer assignment
        string locCompTier;
        // The owner row's tier and layer come from the first local component met for that owner.
        // An owner does not need a tier or layer of its own.
        if(!tierNames.TryGetValue(usageCompDs.GetReference(i, "Tier"), out locCompTier))
          locCompTier = "";
        string locCompLayer;
        if(!layerNames.TryGetValue(usageCompDs.GetReference(i,"Layer"), out locCompLayer))
          locCompLayer = "";
        ds.SetValue(stdPlatformRow, "Tier", locCompTier);
        ds.SetValue(stdPlatformRow, "Layer", locCompLayer);
      }

      // One child row is added per local component, as long as element rows are requested and the
      // owner was not rejected.
      if(bIncludeElements && stdPlatformRow != null)
      {
        treeLevel = 3;
        AlfaDataSetRow platformRow = stdPlatformRow.CreateSubRow();
        platformRow.Reference = usageCompDs[i].Reference;
        platformRow.Category = "SUBST,LOCCOMP";
        ds.SetValue(platformRow, "SubstitutionPossible", true);
        ds.SetValue(platformRow, "Class", aCntx.GetClassCaption(platformRow.Reference));
        ds.SetValue(platformRow, "Name", usageCompDs.GetCombinedString(i, "Name,Version", " v.", true));
        ds.SetValue(platformRow, "StartDate", usageCompDs.GetValue(i, "StartDate"));
        ds.SetValue(platformRow, "EndDate", usageCompDs.GetValue(i, "EndDate"));
        string sPlatformTier;
        if(!tierNames.TryGetValue(usageCompDs.GetReference(i, "Tier"), out sPlatformTier))
          sPlatformTier = "";
        string sPlatformLayer;
        if(!layerNames.TryGetValue(usageCompDs.GetReference(i,"Layer"), out sPlatformLayer))
          sPlatformLayer = "";
        ds.SetValue(platformRow, "Tier", sPlatformTier);
        ds.SetValue(platformRow, "Layer", sPlatformLayer);
        if(!usageCompDs.GetReference(i, "PlatformTemplate").IsEmpty)
          platformRow.AddCategory("TLEDIT");
      }
    }

    // Parent standard platforms are listed only when not restricted. They are never marked as
    // substitutable.
    if(!bRestrictToSubstitutableUsages) // indirectly part of app's model
    {
      dsRowList = null;
      for (int i = 0; i < parentStandardPlatformsDs.Count; i++)
      {
        if (dsRowList == null)
        {
          dsRowList = ds.AddEmptyRow();
          ds.SetValue(dsRowList, "Class", SolTr.Translate("Component of Standard Platform of Applications"));
          dsRowList.RowInfo = dsInfoBold;
          dsRowList.IsExpanded = false;
        }
        AlfaReference ref0 = parentStandardPlatformsDs[i].Reference;
        AlfaDataSetRow dsRow = dsRowList.CreateSubRow();
        dsRow.Reference = ref0;
        ds.SetValue(dsRow, "ClassName", aCntx.GetClassName(ref0));
        ds.SetValue(dsRow, "Class", aCntx.GetClassCaption(ref0));
        ds.SetValue(dsRow, "Name", parentStandardPlatformsDs.GetCombinedString(i, "Name,Version", " v.", true));
        ds.SetValue(dsRow, "State", parentStandardPlatformsDs.GetValue(i, "ObjectState"));
        ds.SetValue(dsRow, "StartDate", parentStandardPlatformsDs.GetDate(i, "StartDate"));
        ds.SetValue(dsRow, "EndDate", parentStandardPlatformsDs.GetDate(i, "EndDate"));
      }
    }

	  // First source for the stack group: stacks that have a StackElement whose Component is the
	  // reported component.
	  sql = new AlfaSql("Stack", "Stack.Name,Stack.Version,Stack.ObjectState,Stack.StartDate,Stack.EndDate", "Stack.Name,Stack.Version");
    sql.Join = "INNERJOIN StackElement ON StackElement.Stack = Stack.REFSTR";
    sql.Where = "StackElement.Component = '" + aCompRef + "'";
    AlfaDataSet usageStackDs = aCntx.GetDataSet(sql);
    // Second source: stacks with a StackItem that references the component.
    sql = new AlfaSql("Stack", "Stack.Name,Stack.Version,Stack.ObjectState,Stack.StartDate,Stack.EndDate", "Stack.Name,Stack.Version");
    sql.Join = "INNERJOIN StackItem ON StackItem.Stack = Stack.REFSTR";
    sql.Where = "StackItem.Component.REFSTR = '" + aCompRef + "'";
    AlfaDataSet stackDsTmp = aCntx.GetDataSet(sql);
    usageStackDs.AddDataSet(stackDsTmp, true); // may contain duplicates, will be removed below
    foreach(AlfaDataSetRow row in usageStackDs.Rows)
    {
      // Only these directly using stacks are recorded, before the indirect ones are added, so only
      // they get the SubstitutionPossible flag.
      isPartOfDs[row.Reference] = row.Reference;
    }


    if(!bRestrictToSubstitutableUsages)
    {
      sql = new AlfaSql("Stack", "Stack.Name,Stack.Version,Stack.ObjectState,Stack.StartDate,Stack.EndDate", "Stack.Name,Stack.Version");
      // Indirect usage: stacks whose elements, and then whose items, point at a local component of
      // the reported component.
      sql.Join = "INNERJOIN StackElement ON StackElement.Stack = Stack.REFSTR\r\nINNERJOIN LocalComponent ON StackElement.Component = LocalComponent.REFSTR";
      sql.Where = "LocalComponent.Component = '" + aCompRef + "'";
      stackDsTmp = aCntx.GetDataSet(sql);
      usageStackDs.AddDataSet(stackDsTmp, true);
      sql = new AlfaSql("Stack", "Stack.Name,Stack.Version,Stack.ObjectState,Stack.StartDate,Stack.EndDate", "Stack.Name,Stack.Version");
      sql.Join = "INNERJOIN StackItem ON StackItem.Stack = Stack.REFSTR\r\nINNERJOIN LocalComponent ON StackItem.Component = LocalComponent.REFSTR";
      sql.Where = "LocalComponent.Component = '" + aCompRef + "'";
      stackDsTmp = aCntx.GetDataSet(sql);
      usageStackDs.AddDataSet(stackDsTmp, true);
    }


    // Duplicates from the four stack queries are removed before filtering and display.
    usageStackDs = usageStackDs.RemoveDuplications();
    // The filter column keeps its Stack. prefix because stack columns were never renamed.
    FilterObjectState(usageStackDs, "Stack.ObjectState", aState);
    dsRowList = null;
    for (int i = 0; i < usageStackDs.Count; i++)
    {
      if (dsRowList == null)
      {
        dsRowList = ds.AddEmptyRow();
        ds.SetValue(dsRowList, "Class", SolTr.Translate("Stacks"));
        dsRowList.RowInfo = dsInfoBold;
        dsRowList.IsExpanded = false;
      }
      AlfaDataSetRow dsRow = dsRowList.CreateSubRow();
      dsRow.Reference = usageStackDs[i].Reference;
      ds.SetValue(dsRow, "ClassName", aCntx.GetClassName(dsRow.Reference));
      ds.SetValue(dsRow, "Class", aCntx.GetClassCaption(dsRow.Reference));
      // Stack names are joined to their version with a plain space, unlike the " v." used
      // elsewhere.
      ds.SetValue(dsRow, "Name", usageStackDs.GetCombinedString(i, "Stack.Name,Stack.Version", " ", true));
      ds.SetValue(dsRow, "State", usageStackDs.GetValue(i, "Stack.ObjectState"));
      ds.SetValue(dsRow, "StartDate", usageStackDs.GetDate(i, "Stack.StartDate"));
      ds.SetValue(dsRow, "EndDate", usageStackDs.GetDate(i, "Stack.EndDate"));
      if(isPartOfDs.ContainsKey(dsRow.Reference))
      {
        ds.SetValue(dsRow, "SubstitutionPossible", true);
        dsRow.Category = "SUBST"; 
      }
    }


    //****************** Deployments search of usages ******************
    if(!bRestrictToSubstitutableUsages)
    {
      AlfaRefArray compRefs = new AlfaRefArray(aCompRef);
      parentStandardPlatformRefs.Adjoin(parentStandardPlatformRefs);
      sql = new AlfaSql("Deployment", "Deployment.Name,Deployment.ObjectState,Deployment.StartDate,Deployment.EndDate", "Deployment.Name");
      sql.Join = "INNERJOIN DeploymentElement ON DeploymentElement.Deployment = Deployment.REFSTR";
      // The single reported component is wrapped in an array so that the CONTAINSOR match can be
      // used.
      sql.Where = "DeploymentElement.Component CONTAINSOR '" + compRefs.ToCommaString() + "'";
      AlfaDataSet usageDeploymentDs = aCntx.GetDataSet(sql);
      // Deployments are filtered by state after the query; their Name column shows no version.
      FilterObjectState(usageDeploymentDs, "Deployment.ObjectState", aState);
      dsRowList = null;
      for (int i = 0; i < usageDeploymentDs.Count; i++)
      {
        if (dsRowList == null)
        {
          dsRowList = ds.AddEmptyRow();
          ds.SetValue(dsRowList, "Class", SolTr.Translate("Deployments"));
          dsRowList.RowInfo = dsInfoBold;
          dsRowList.IsExpanded = false;
        }
        AlfaDataSetRow dsRow = dsRowList.CreateSubRow();
        dsRow.Reference = usageDeploymentDs[i].Reference;
        ds.SetValue(dsRow, "ClassName", aCntx.GetClassName(dsRow.Reference));
        ds.SetValue(dsRow, "Class", aCntx.GetClassCaption(dsRow.Reference));
        ds.SetValue(dsRow, "Name", usageDeploymentDs.GetCombinedString(i, "Deployment.Name", " ", true));
        ds.SetValue(dsRow, "State", usageDeploymentDs.GetValue(i, "Deployment.ObjectState"));
        ds.SetValue(dsRow, "StartDate", usageDeploymentDs.GetDate(i, "Deployment.StartDate"));
        ds.SetValue(dsRow, "EndDate", usageDeploymentDs.GetDate(i, "Deployment.EndDate"));
      }
    }



    //****************** Informationflow ****************
    AlfaDataSet informationFlowDs;
    // Information flows whose source interface is a local component of the reported component,
    // with applications at both ends. A non-empty state is filtered in SQL, with quotes doubled;
    // for example, O'K becomes 'O''K'.
    sql = new AlfaSql("InformationFlow", "A1.Name,A1.Version,A2.Name,A2.Version,InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate");
    sql.Join = "INNERJOIN LocalComponent ON LocalComponent.REFSTR = InformationFlow.SourceInterface\r\nINNERJOIN Application AS A1 ON A1.REFSTR = InformationFlow.FromOwner\r\nINNERJOIN Application AS A2 ON A2.REFSTR = InformationFlow.ToOwner\r\n";
    sql.Where = "(AND LocalComponent.Component = '" + aCompRef + "'" + (String.IsNullOrEmpty(aState) ? "" : " InformationFlow.ObjectState = '" + aState.Replace("'", "''") + "' ") + ")";
    informationFlowDs = aCntx.GetDataSet(sql);
    if(bRestrictToSubstitutableUsages)
    {
      // In restricted mode, the rows of the query above are dropped, so only flows where the
      // component is an interface system remain.
      informationFlowDs.Rows.Clear();
    }
    else
    {
      // The other three owner and interface combinations are added: target interface between
      // applications, source interface from an application to a peripheral, and target interface
      // from a peripheral to an application.
      sql = new AlfaSql("InformationFlow", "A1.Name,A1.Version,A2.Name,A2.Version,InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate");
      sql.Join = "INNERJOIN LocalComponent ON LocalComponent.REFSTR = InformationFlow.TargetInterface\r\nINNERJOIN Application AS A1 ON A1.REFSTR = InformationFlow.FromOwner\r\nINNERJOIN Application AS A2 ON A2.REFSTR = InformationFlow.ToOwner\r\n";
      sql.Where = "(AND LocalComponent.Component = '" + aCompRef + "'" + (String.IsNullOrEmpty(aState) ? "" : " InformationFlow.ObjectState = '" + aState.Replace("'", "''") + "' ") + ")";
      informationFlowDs.AddDataSet(aCntx.GetDataSet(sql), false);
      sql = new AlfaSql("InformationFlow", "A1.Name,A1.Version,A2.Name,A2.Version,InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate");
      sql.Join = "INNERJOIN LocalComponent ON LocalComponent.REFSTR = InformationFlow.SourceInterface\r\nINNERJOIN Application AS A1 ON A1.REFSTR = InformationFlow.FromOwner\r\nINNERJOIN Peripheral AS A2 ON A2.REFSTR = InformationFlow.ToOwner\r\n";
      sql.Where = "(AND LocalComponent.Component = '" + aCompRef + "'" + (String.IsNullOrEmpty(aState) ? "" : " InformationFlow.ObjectState = '" + aState.Replace("'", "''") + "' ") + ")";
      informationFlowDs.AddDataSet(aCntx.GetDataSet(sql), false);
      sql = new AlfaSql("InformationFlow", "A1.Name,A1.Version,A2.Name,A2.Version,InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate");
      sql.Join = "INNERJOIN LocalComponent ON LocalComponent.REFSTR = InformationFlow.TargetInterface\r\nINNERJOIN Peripheral AS A1 ON A1.REFSTR = InformationFlow.FromOwner\r\nINNERJOIN Application AS A2 ON A2.REFSTR = InformationFlow.ToOwner\r\n";
      sql.Where = "(AND LocalComponent.Component = '" + aCompRef + "'" + (String.IsNullOrEmpty(aState) ? "" : " InformationFlow.ObjectState = '" + aState.Replace("'", "''") + "' ") + ")";
      informationFlowDs.AddDataSet(aCntx.GetDataSet(sql), false);
    }
    sql = new AlfaSql("InformationFlow", "A1.Name,A1.Version,A2.Name,A2.Version,InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate");
    // Flows in which the reported component is itself an interface system, for three owner
    // combinations. These are gathered even in restricted mode.
    sql.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR\r\nINNERJOIN Component ON InterfaceSystem.System = Component.REFSTR\r\nINNERJOIN Application AS A1 ON A1.REFSTR = InformationFlow.FromOwner\r\nINNERJOIN Application AS A2 ON A2.REFSTR = InformationFlow.ToOwner\r\n";
    sql.Where = "(AND Component.REFSTR = '" + aCompRef + "'" + (String.IsNullOrEmpty(aState) ? "" : " InformationFlow.ObjectState = '" + aState.Replace("'", "''") + "' ") + ")";
    AlfaDataSet ifSysDs = aCntx.GetDataSet(sql);
    foreach(AlfaDataSetRow row in ifSysDs.Rows)
    {
      // Only flows found through an interface system are marked, so only they show as
      // substitutable.
      isPartOfDs[row.Reference] = row.Reference;
    }
    informationFlowDs.AddDataSet(ifSysDs, false);
    sql = new AlfaSql("InformationFlow", "A1.Name,A1.Version,A2.Name,A2.Version,InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate");
    sql.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR\r\nINNERJOIN Component ON InterfaceSystem.System = Component.REFSTR\r\nINNERJOIN Peripheral AS A1 ON A1.REFSTR = InformationFlow.FromOwner\r\nINNERJOIN Application AS A2 ON A2.REFSTR = InformationFlow.ToOwner\r\n";
    sql.Where = "(AND Component.REFSTR = '" + aCompRef + "'" + (String.IsNullOrEmpty(aState) ? "" : " InformationFlow.ObjectState = '" + aState.Replace("'", "''") + "' ") + ")";
    ifSysDs = aCntx.GetDataSet(sql);
    foreach(AlfaDataSetRow row in ifSysDs.Rows)
    {
      isPartOfDs[row.Reference] = row.Reference;
    }
    informationFlowDs.AddDataSet(ifSysDs, false);
    sql = new AlfaSql("InformationFlow", "A1.Name,A1.Version,A2.Name,A2.Version,InformationFlow.Name,InformationFlow.NameSuffix,InformationFlow.ObjectState,InformationFlow.StartDate,InformationFlow.EndDate");
    sql.Join = "INNERJOIN InterfaceSystem ON InterfaceSystem.InformationFlow = InformationFlow.REFSTR\r\nINNERJOIN Component ON InterfaceSystem.System = Component.REFSTR\r\nINNERJOIN Application AS A1 ON A1.REFSTR = InformationFlow.FromOwner\r\nINNERJOIN Peripheral AS A2 ON A2.REFSTR = InformationFlow.ToOwner\r\n";
    sql.Where = "(AND Component.REFSTR = '" + aCompRef + "'" + (String.IsNullOrEmpty(aState) ? "" : " InformationFlow.ObjectState = '" + aState.Replace("'", "''") + "' ") + ")";
    ifSysDs = aCntx.GetDataSet(sql);
    foreach(AlfaDataSetRow row in ifSysDs.Rows)
    {
      isPartOfDs[row.Reference] = row.Reference;
    }
    informationFlowDs.AddDataSet(ifSysDs, false);
    // A flow found by more than one of the queries appears once after this step.
    informationFlowDs = informationFlowDs.RemoveDuplications();

    dsRowList = null;
    if (informationFlowDs.Count > 0)
    {
      informationFlowDs.JoinColumns("A1.Name,A1.Version", "A1.Name", " v.");
      informationFlowDs.JoinColumns("A2.Name,A2.Version", "A2.Name", " v.");
      for (int i = 0; i < informationFlowDs.Count; i++)
      {
        if (dsRowList == null)
        {
          dsRowList = ds.AddEmptyRow();
          ds.SetValue(dsRowList, "Class", SolTr.Translate("Information Flow"));
          dsRowList.RowInfo = dsInfoBold;
          dsRowList.IsExpanded = false;
        }
        AlfaDataSetRow dsRow = dsRowList.CreateSubRow();
        dsRow.Reference = informationFlowDs[i].Reference;
        ds.SetValue(dsRow, "ClassName", aCntx.GetClassName(dsRow.Reference));
        ds.SetValue(dsRow, "Class", aCntx.GetClassCaption(dsRow.Reference));
        // The Name column shows only the flow's own name, not its suffix or the names of its two
        // ends.
        ds.SetValue(dsRow, "Name", informationFlowDs.GetString(i, "InformationFlow.Name"));
        ds.SetValue(dsRow, "State", informationFlowDs.GetValue(i, "InformationFlow.ObjectState"));
        ds.SetValue(dsRow, "StartDate", informationFlowDs.GetDate(i, "InformationFlow.StartDate"));
        ds.SetValue(dsRow, "EndDate", informationFlowDs.GetDate(i, "InformationFlow.EndDate"));
        if(isPartOfDs.ContainsKey(dsRow.Reference))
        {
          ds.SetValue(dsRow, "SubstitutionPossible", true);
          dsRow.Category = "SUBST"; 
        }
      }
    }
    // Object-state values are translated once, after all rows are in place.
    ds.TranslateEnumValues("State");
    ds.Info = new AlfaDataSetInfo();
    // The tree level recorded here is the depth reached while building the rows: 2, or 3 if any
    // element row exists.
    ds.Info.TreeLevel = treeLevel;
    // Only six of the nine columns get a caption and width.
    ds.Info.CreateColInfo(SolTr.Translate("Used In"), ds.GetColIndex("Class"), 30);
    ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 30);
    ds.Info.CreateColInfo(SolTr.Translate("Object State"), ds.GetColIndex("State"), 10);
    ds.Info.CreateColInfo(SolTr.Translate("Tier"), ds.GetColIndex("Tier"), 15);
    ds.Info.CreateColInfo(SolTr.Translate("Layer"), ds.GetColIndex("Layer"), 15);
    ds.Info.CreateColInfo(SolTr.Translate("Substitution Possible"), ds.GetColIndex("SubstitutionPossible"), 15);

    return ds;
  }

  /// <summary>Filters a dataset based on an object state. 
  /// 
  /// Rows that do not have the object state specified will be removed from the dataset.
  /// 
  /// </summary>
  /// <param name="ds">The dataset to be filtered. The rows to be
  ///		filtered should be part of the root rows of the dataset.</param>
  /// <param name="aColName">Name of the column with object state.</param>
  /// <param name="aState">The state to filter the data set for.</param>
  private static void FilterObjectState(AlfaDataSet ds, string aColName, string aState)
  {
    // An empty state means no filtering, and the data set is returned unchanged.
    if (aState == "")
    {
      return;
    }
    // Rows are walked from the end, so that RemoveAt does not shift rows that have not been
    // checked yet. For example, removing row 3 and then row 1 of five rows leaves rows 0, 2 and 4
    // intact.
    for (int i = ds.Count-1; i >= 0; i--)
    {
      // The comparison is exact and case-sensitive on the string value of the given column.
      if (ds.GetString(i, aColName, false) != aState)
      {
        ds.Rows.RemoveAt(i);
      }
    }
  }
}
} 
