/*
 * Supplies the data grid, buttons, selector and actions for the business services view of an
 * object. OnInitObject stores the viewed instance in baseInst, and OnGetData reads it later, so
 * initialization has to run first. OnGetData lists the object's own services and adds one parent
 * row per assigned component that provides services, making the grid a two-level tree. The add,
 * duplicate and reuse handlers check the business-service uniqueness option before they create or
 * link services. Copying and deleting services is handed to the service, component and
 * architecture plan managers.
 */
using System;
using System.Text;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class BSVC_ServicesDataSet : ObjectRelationDataSet
  {
    /// <summary>
    /// Created on first use by the ComponentMngr property and reused after that.
    /// </summary>
    protected ComponentManager _compMngr;
    /// <summary>
    /// Set in OnInitObject and read by OnGetData for the AssignedComponents relation and the
    /// class-dependent columns.
    /// </summary>
    protected AlfaInstance baseInst;

    public BSVC_ServicesDataSet()
    {
      // Turns off clipboard support for this grid.
      this.bAllowClipboard = false;
    }

    protected ComponentManager ComponentMngr
    {
      get
      {
        if (_compMngr == null)
        {
          // Built only once; later reads return the same manager for this handler.
          _compMngr = SolutionFactory.CreateComponentManager(Cntx);
        }
        return _compMngr;
      }
    }

    /// <summary>
    /// Initialize a data dialog object
    /// </summary>
    /// <param name="anObject">The given object</param>
    [AlfaMethod("PresentationObjectHandler", "OnInitObject")]
    public override void OnInitObject(AlfaPresentationObject anObject)
    {
      try
      {
        base.OnInitObject(anObject);
        // Kept in a field because OnGetData needs the same instance and has no other way to reach
        // it.
        baseInst = Cntx.GetInstance(anObject.BaseReference);

        AlfaClass cls = baseInst.Class;

        // Reuse Button
        AlfaButton reuseButton = anObject.FindButtonByName("ReuseService");
        if (reuseButton != null)
        {
          reuseButton.Visible = true;
        }
        // ReuseService is first made visible, then hidden again if the object has no local
        // components, because the selector built in OnGetSelector draws only on those components.
        AlfaRefArray localComponents = ApplicationManager.GetLocalComponents(Cntx, anObject.BaseReference);
        if (localComponents.Count == 0)
        {
          if (reuseButton != null)
          {
            reuseButton.Visible = false;
          }
        }

        // Copy services from components
        AlfaButton copyButton = anObject.FindButtonByName("CopyServices");
        if (copyButton != null)
        {
          // CopyServices is shown only when the instance has a non-empty Component reference,
          // since the copy action copies from base components.
          if (Cntx.GetRefValue(baseInst, "Component").IsEmpty)
          {
            copyButton.Visible = false;
          }
          else
          {
            copyButton.Visible = true;
          }
        }
      }
      catch (Exception e)
      {
        // Errors go into the object's error state instead of propagating, as in every handler
        // here.
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Get data of the data dialog
    /// </summary>
    /// <param name="anObject">Object to be used for getting data</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Reads the view definition before any data is built.
        this.ReadDefinition(anObject);
        AlfaDataSet dataSet;

        dataSet = GetDataSet(anObject.BaseReference);
        if (dataSet != null)
        {
          // The object's own services become first-level rows, under any component parent rows
          // added below.
          dataSet.SetRowsCategory("Level1");
        }

        // Get services assigned to components
        AlfaRefArray compRefs = Cntx.GetRefArrayValue(baseInst, "AssignedComponents");
        if (compRefs.Count > 0)
        {
          // Loads all assigned components in one ModelSource call and removes references that did
          // not resolve before the loop uses them.
          AlfaInstRefArray compInstRefs = new AlfaInstRefArray(compRefs);
          Cntx.ModelSource.GetInstances(compInstRefs);
          compInstRefs.RemoveNullInstances();
          for (int i = 0; i <  compInstRefs.Count; i++)
          {
            AlfaInstance compInst = compInstRefs[i].Instance;
            AlfaDataSet matrix = GetDataSet(compInst.Reference);
            // A component with no provided services gets no parent row, so the grid never shows
            // empty groups.
            if (matrix.Count != 0)
            {
              // The parent row carries the component's reference, and its name goes into the Name
              // column of the newly added row, which is the last one (Count - 1). The component's
              // services are then attached beneath it.
              AlfaDataSetRow matrixRow = dataSet.AddEmptyRow();
              matrixRow.Reference = compInst.Reference;
              string name = Cntx.GetStrValue(compInst, "Name");
              dataSet.PutValue(dataSet.Count -1, "Name", name);
              matrixRow.AddRows(matrix.Rows);
              dataSet.IsTree = true;
            }
          }
        }

        dataSet.Info = new AlfaDataSetInfo();
        // Name is shown under "Business Service" with width 50, and the ObjectName column added in
        // GetDataSet comes next.
        dataSet.Info.CreateColInfo(SolTr.Translate("Business Service"), dataSet.Columns.IndexOf("Name"), 50);
        // For process, process variant, solution process and market product objects, the related
        // object is labelled Consumer. For any other class it is labelled Provider, and a Cost
        // Coverage column is added.
        if (baseInst.Class.Name == "BusinessProcess" || baseInst.Class.Name == "BusinessProcessVariant" || 
          baseInst.Class.Name == "SolutionBusinessProcess" || baseInst.Class.Name == "MarketProduct")
        {
          dataSet.Info.CreateColInfo(SolTr.Translate("Consumer"), dataSet.Columns.IndexOf("ObjectName"), 30);
        }
        else
        {
          dataSet.Info.CreateColInfo(SolTr.Translate("Provider"), dataSet.Columns.IndexOf("ObjectName"), 30);
          dataSet.Info.CreateColInfo(SolTr.Translate("Cost Coverage"), dataSet.Columns.IndexOf("CostCoverage"), 20);
        }
        if (dataSet.IsTree)
        {
          // Two levels (component row and service row), with every group expanded on display.
          dataSet.Info.TreeLevel = 2;
          dataSet.ExpandAllRows();
        }

        // The tree is organised by row id, and its tree column is the first column of the data
        // set.
        dataSet.TreeInfoType = DSTreeInfoType.RowId;
        dataSet.SetTreeColumns(dataSet.Columns[0]);
        anObject.DataSet = dataSet;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Returns the services that BusinessServiceManager reports for the given object, with an extra
    /// ObjectName column filled from each row's Object reference, sorted.
    /// </summary>
    private AlfaDataSet GetDataSet(AlfaReference aBaseRef)
    {
      AlfaDataSet services = BusinessServiceManager.GetObjectProvidedServices(Cntx, aBaseRef);

      AlfaRefArray objRefs = services.GetColumnRefArray("Object");
      // Each distinct Object reference is queried once. For example, five services that point to
      // two objects need a name lookup of only two rows.
      objRefs.RemoveDuplications();
      AlfaDataSet objNames = Cntx.GetDataSet(objRefs, "Name", "");
      services.AddColumn("ObjectName", AlfaValueType.String, true);
      for (int i = 0; i < services.Count; i++)
      {
        AlfaReference objRef = services.GetReference(i, "Object");
        // Each service is matched to its name row by reference. If no name row is found,
        // ObjectName stays unset for that service.
        int index = objNames.Rows.IndexOf(objRef);
        if (index != -1)
        {
          services.SetValue(i, "ObjectName", objNames.GetString(index, "Name"));
        }
      }

      services.Sort();
      return services;
    }

    /// <summary>
    /// Create a new service for the object
    /// </summary>
    /// <param name="anObject">The given object</param>
    /// <param name="anInfo">Action context</param>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        SolutionOptions options = SolutionOptionsManager.GetOptions(Cntx);
        AlfaRefArray instRefs = anInfo.RefBlock;
        // Reads the Function of every selected service so duplicates can be found before any
        // relation is created.
        AlfaDataSet funcIds = Cntx.GetDataSet(instRefs, "Function", "");
        AlfaRefArray funcRefs = new AlfaRefArray();
        for (int i = 0; i <  funcIds.Count; i++)
        {
          AlfaReference funcRef = funcIds.GetReference(i, "Function");
          // When the uniqueness option is on, a repeated function throws before the Provider loop
          // runs, so no selected service is linked. For example, functions F1, F2, F1 fail on the
          // third. With the option off, duplicates are simply collected.
          if (funcRefs.IndexOf(funcRef) != -1 && options.BusinessServiceUniqueness)
          {
            throw new AlfaSolutionException(SolTr.Translate("An error has occurred. The selection contains business services for the same business function."));
          }
          else
          {
            funcRefs.Add(funcRef);
          }
        }
        for (int i = 0; i < instRefs.Count; i++)
        {
          // Each selected service gets the viewed object as its Provider.
          Cntx.AddRelation(instRefs[i], "Provider", anObject.BaseReference);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Delete a service of the object
    /// </summary>
    /// <param name="anObject">The given object</param>
    /// <param name="anInfo">Action context</param>
    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // The deletion of the service's link to the viewed object is left to
        // BusinessServiceManager.
        BusinessServiceManager.DeleteComponentBusinessService(Cntx, anObject.BaseReference, anInfo.Reference);
      }
      catch(Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Duplicate an instance
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        SolutionOptions options = SolutionOptionsManager.GetOptions(Cntx);
        if (options.BusinessServiceUniqueness)
        {
          // The table name depends on the class of the new instance. SolutionBusinessService rows
          // are looked up in their own table.
          string className = "BUSINESSSERVICE";
          if(anInfo.Instance.Class.Name.Equals("SolutionBusinessService"))
          {
            className = "SOLUTIONBUSINESSSERVICE";
          }
          // Looks for an existing service with this provider and the source function. Single
          // quotes in both references are doubled so they stay inside the string literals.
          string sql = String.Format("SELECT REFSTR FROM {0} WHERE PROVIDER = '{1}' AND A_FUNCTION = '{2}'",
            className, Convert.ToString(anObject.BaseReference).Replace("'", "''"), Convert.ToString(aSrcRef).Replace("'", "''"));
          // Any matching row means the object already provides that function, so creation is
          // refused while uniqueness is on.
          if (! AlfaDataSet.IsNullOrEmpty(Cntx.ModelSource.GetDataSetSql(sql)))
          {
            throw new AlfaSolutionException(SolTr.Translate("An error has occurred. The selection contains business services for the same business function."));
          }
        }
        // Builds the service from the function given as the duplication source, then copies the
        // viewed object's Project onto it and clears the error state.
        BusinessServiceManager.CreateBusinessServiceFromFunction(Cntx, anObject.BaseReference, aSrcRef, anInfo.Instance);
        anInfo.Instance.PutValue("Project", Cntx.GetRefValue(anObject.BaseReference, "Project"));
        anObject.ErrorState.Error = AppError.Ok;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// OnGetSelector
    /// </summary>
    /// <param name="anObject">The given object</param>
    /// <param name="anInfo">Action context</param>
    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (anInfo.Name == "ReuseService")
        {
          // The functions the object already provides are collected so that only services for
          // other functions are offered.
          AlfaDataSet services = BusinessServiceManager.GetObjectProvidedServices(Cntx, anObject.BaseReference);
          AlfaRefArray providedFunctions = services.GetColumnRefArray("Function");
          string className = Cntx.GetClassName(anObject.BaseReference);
          // Objects whose class name starts with "Solution" search SolutionLocalComponent, and all
          // others search LocalComponent.
          if (className.StartsWith("Solution"))
          {
            className = "SolutionLocalComponent";
          }
          else
          {
            className = "LocalComponent";
          }
          AlfaSql sql = new AlfaSql(className, "");
          // Finds the local components whose Owner contains the viewed object.
          sql.Where = "Owner CONTAINS '" + anObject.BaseReference + "'";
          services = Cntx.GetDataSet(sql);
          AlfaDataSet availableServices = null;

          for (int i = 0; i <  services.Count; i++)
          {
            AlfaDataSet compServices = BusinessServiceManager.GetObjectProvidedServices(Cntx, services[i].Reference);
            for (int j = 0; j < compServices.Count; j++)
            {
              AlfaReference funcRef = compServices.GetReference(j, "Function");
              // A function already provided by the object is skipped. The same function offered by
              // two local components is added once for each component.
              if (!providedFunctions.Contains(funcRef))
              {
                if (availableServices == null)
                {
                  // The result set is created from the schema of the first component service that
                  // qualifies, so it stays null when nothing qualifies.
                  availableServices = compServices.CreateEmptyCopy(true);
                }
                availableServices.Rows.Add(compServices[j]);
              }
            }
          }

          // Covers both no qualifying service and no local components, and reports that there is
          // nothing to reuse.
          if (AlfaDataSet.IsNullOrEmpty(availableServices))
          {
            throw new AlfaSolutionException(SolTr.Translate("The local components do not have business services that can be reused."));
          }

          // Replaces any sort order that came with the copied schema, so the list is sorted by
          // Name only and shown as a single wide column.
          availableServices.SortColumns.Clear();
          availableServices.SortColumns.Add("Name");
          availableServices.Sort();
          availableServices.Info = new AlfaDataSetInfo();
          availableServices.Info.CreateColInfo(SolTr.Translate("Business Service"), availableServices.GetColIndex("Name"), 100);
          anInfo.SelectorInfo.DataSet = availableServices;
          anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
          anInfo.SelectorInfo.SelectableClasses.Add("BusinessService");
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Execute an action
    /// </summary>
    /// <param name="anObject">The given object</param>
    /// <param name="anInfo">Action context</param>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        string className = Cntx.GetClassName(anObject.BaseReference);
        if (anInfo.Name == "CopyServices")
        {
          AlfaRefArray compRefs = new AlfaRefArray(anObject.BaseReference);
          // SolutionLocalComponent copies are done through ArchitecturePlanManager within the
          // component's Project. Other classes use the lazily created component manager.
          if (className == "SolutionLocalComponent")
          {
            AlfaReference Project = Cntx.GetRefValue(anObject.BaseReference, "Project");
            ArchitecturePlanManager.CopyServicesFromBaseComponents(Cntx, compRefs, Project);
          }
          else
          {
            ComponentMngr.CopyServicesFromBaseComponents(compRefs);
          }
        }
        else
        {
          // Any action other than CopyServices is handled by the base class.
          base.OnExecuteAction(anObject, anInfo);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
      }
    }
  }
}
