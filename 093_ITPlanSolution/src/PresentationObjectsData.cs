/*
 * Presentation-object handlers for service views: they fill data sets and adjust buttons before a
 * view is shown, and react to edit, navigate, add and detach actions. SVC_Operations reads the
 * service stereotypes once per handler instance and relabels the create and move buttons with the
 * matching operation stereotypes before the standard data load. SVC_SOL_BusinessData lists the
 * business data usage records of a service or operation and adds the data available from the
 * owning component as extra rows. On edit it turns those plain data rows into new usage records
 * and hands the mapping to OnAfterEdit through the presentation object's Globals.
 * SYS_CustomRelationsManagement resolves a named custom relation in OnGetData and keeps it in a
 * field that OnAddInstance and OnDetachInstance dereference, so OnGetData must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using AlfaCore;

using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
  /// <summary>
  /// Handler for the operations list of a service; subclasses change only the operation class name
  /// written to the buttons.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class SVC_Operations : ObjectRelationDataSet
  {
    /// <summary>
    /// Created lazily on the first OnGetData; because the whole block is guarded by this null
    /// check, the stereotype lookup and button relabeling run only once per handler instance, while
    /// base.OnGetData runs on every call.
    /// </summary>
    protected TechServiceManager mngr = null;
    /// <summary>
    /// Class name put on the create and move buttons; a subclass constructor overwrites it after
    /// this constructor has set the default.
    /// </summary>
    protected string operClassName = "";

    public SVC_Operations()
    {
      operClassName = "ServiceOperation";
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // first the stereotype names for the service kind
        if (mngr == null)
        {
          // The manager is pointed at the Service class before its XML is read, so the stereotypes
          // it loads are service stereotypes.
          mngr = new TechServiceManager(Cntx);
          mngr.BaseClass = Cntx.FindClassByName("Service");
          mngr.ReadXml();
          // Translate the service stereotypes to the operation stereotypes
          if (mngr.HasStereotypes)
          {
            // The base object's combined class-and-stereotype name is parsed into cName, and the
            // sub-stereotypes of cName are the operation stereotypes the buttons will offer.
            String objCls = Cntx.GetClassAndStereotypeName(anObject.BaseReference);
            String cName = "";
            AlfaClass.ParseClassName(objCls, ref cName);
            ArtifactStereotypeArray arr = mngr.GetSubStereotypes(cName);
            AlfaStrArray ssArr = new AlfaStrArray();
            String capts = "";
            // Builds a comma-separated caption list and a parallel list of names; for two
            // stereotypes captioned "Read" and "Write" capts becomes "Read, Write". With no
            // sub-stereotypes both stay empty and the buttons get an empty stereotype list.
            for (int i = 0; i < arr.Count; i++)
            {
              if (capts != "") capts += ", ";
              capts += Tr.TranslateMM(arr[i].Caption);
              ssArr.Add(arr[i].Name);
            }
            // Both buttons receive the same class, stereotypes and caption pattern; a button
            // missing from the view is skipped.
            AlfaButton btn = anObject.FindButtonByName("CreateNewOperation");
            if (btn is not null)
            {
              btn.ClassName = operClassName;
              btn.Stereotypes.Set(ssArr);
              btn.Caption = String.Format(SolTr.Translate("Create New {0} ..."), capts);
            }
            btn = anObject.FindButtonByName("MoveOperation");
            if (btn is not null)
            {
              btn.ClassName = operClassName;
              btn.Stereotypes.Set(ssArr);
              btn.Caption = String.Format(SolTr.Translate("Move the Existing {0} Here..."), capts);
            }
          }
        }

        // standard way
        base.OnGetData(anObject);
      }
      catch (Exception ex)
      {
        // An exception thrown before the base call also skips the standard data load.
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }

  /// <summary>
  /// Lists the business data used by a service or operation, with CRUD and input/output flags, and
  /// the data of the owning component that is not yet used.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class SVC_SOL_BusinessData : ObjectRelationDataSet
  {
    /// <summary>
    /// When true, GetDataSet requests the usage columns and adds the derived "CRUDP" and "In/Out"
    /// columns.
    /// </summary>
    protected bool bCreateCRUDColumns = true;

    public SVC_SOL_BusinessData()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public override void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        ReadDefinition(anObject);

        String cName = Cntx.GetClassName(anObject.BaseReference);

        // May be null when no owning component is found; GetDataSet then lists only the object's
        // own usage records.
        AlfaDataSet dsAvailableBD = GetAvailableBusinessData(anObject.BaseReference); // get all business data that are available for operations/tasks
        AlfaDataSet ds = GetDataSet(anObject, anObject.BaseReference, dsAvailableBD);

        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only usage records are deleted; rows that show merely available data carry a
        // BusinessData reference, so detaching them changes nothing.
        if (Cntx.GetClassName(anInfo.Reference) == "BusinessDataUsage")
        {
          Cntx.DeleteInstance(anInfo.Reference);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
    public override void OnBeforeEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      // The base handler runs before the action-specific redirection below.
      base.OnBeforeEdit(anObject, anInfo);

      try
      {
        String sAction = anInfo.Name;
        switch (sAction)
        {
          // Editing the data itself swaps the usage reference for the referenced data instance;
          // for any other row class anInfo is left unchanged.
          case "EditBusinessData":
            {
              String cName = Cntx.GetClassName(anInfo.Reference);
              if (cName != "BusinessDataUsage") break;

              AlfaReference refObj = Cntx.GetRefValue(anInfo.Reference, "Data");
              anInfo.Instance = Cntx.GetInstanceForUpdate(refObj);
              break;
            }
          // A single row is resolved to a usage record, creating one when the row is available
          // data; both arrays go to Globals so OnAfterEdit can repoint the row.
          case "EditDataUsage":
            {
              AlfaRefArray initial = new AlfaRefArray(anInfo.Reference);
              AlfaRefArray outRef = GetEditableDataUsage(initial, anObject.BaseReference);
              anInfo.Reference = outRef[0];
              anObject.Globals["BusinessDataUsageArray"] = outRef;
              anObject.Globals["ServiceContext"] = initial;
              break;
            }
          // Group edit does nothing on an empty list and otherwise uses the selection, or every
          // row when nothing is selected.
          case "DataUsageGroupEdit":
            if (((PageableDataSetBasedPO)anObject).DataSet is null || ((PageableDataSetBasedPO)anObject).DataSet.Count == 0) return;
            anInfo.Reference = anObject.BaseReference; // force current service context
            AlfaRefArray refs = anObject.GetSelection();
            if (refs.Count == 0)
              refs = ((PageableDataSetBasedPO)anObject).DataSet.GetRowsReferences();

            // Rows of other classes are dropped here, so the two arrays differ in length and
            // OnAfterEdit then leaves the rows unchanged.
            AlfaRefArray outRefs = GetEditableDataUsage(refs, anObject.BaseReference);
            anObject.Globals["BusinessDataUsageArray"] = outRefs;
            anObject.Globals["ServiceContext"] = refs;
            break;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
    public void OnAfterEdit(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo, bool bRes)
    {
      // Rows are repointed only after a successful edit.
      if (!bRes) return;

      AlfaRefArray bdUseRefs = (AlfaRefArray)anObject.Globals["BusinessDataUsageArray"];
      AlfaRefArray svcRefs = (AlfaRefArray)anObject.Globals["ServiceContext"];

      if (bdUseRefs is not null && svcRefs is not null && bdUseRefs.Count == svcRefs.Count && ((PageableDataSetBasedPO)anObject).DataSet is not null)
      {
        anObject.NewReferences.Clear();

        // Maps each original row reference to its usage record by index; a usage row maps to
        // itself, while an available data row D maps to the usage record created for D.
        Dictionary<AlfaReference, AlfaReference> dict = new Dictionary<AlfaReference, AlfaReference>();
        for (int i = 0; i < svcRefs.Count; i++)
        {
          dict.Add(svcRefs[i], bdUseRefs[i]);
        }
        for (int i = 0; i < ((PageableDataSetBasedPO)anObject).DataSet.Count; i++)
        {
          AlfaDataSetRow row = ((PageableDataSetBasedPO)anObject).DataSet[i];
          AlfaReference newRef;
          // Rows absent from the mapping keep their reference and selection state.
          if (dict.TryGetValue(row.Reference, out newRef))
          {
            row.Reference = newRef;
            row.IsSelected = true; // important to leave the edited data selected!
          }
        }
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
    public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Navigation from a usage row goes to the referenced data; other rows navigate with their
        // own reference.
        if (anInfo.Name == "NavigateToBusinessData")
        {
          if (Cntx.GetClassName(anInfo.Reference) != "BusinessDataUsage") return;
          AlfaReference refObj = Cntx.GetRefValue(anInfo.Reference, "Data");
          anInfo.Reference = refObj;
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    /// <summary>
    /// Internal helper function!
    /// Gets all the business data that are available for tasks/operation interaction
    /// </summary>
    /// <param name="aSvcRef"></param>
    /// <returns></returns>
    private AlfaDataSet GetAvailableBusinessData(AlfaReference aSvcRef)
    {
      AlfaDataSet dsData = null;
      AlfaReference refCtx = AlfaReference.Empty;

      // An operation is first replaced by its Service, and the Service's Owner is the context
      // whose data is offered.
      AlfaClass cls = Cntx.ModelSource.FindClassById(aSvcRef.ClassId);
      if (cls is not null)
      {
        if (cls.HasParent("ServiceOperation"))
        {
          // get service
          aSvcRef = Cntx.GetRefValue(aSvcRef, "Service");
          cls = Cntx.ModelSource.FindClassById(aSvcRef.ClassId);
        }
      }
      if (cls is not null && cls.HasParent("Service"))
      {
        // get service context
        refCtx = Cntx.GetRefValue(aSvcRef, "Owner");
      }

      // Null when the object is neither a service nor an operation, or the service has no owner.
      if (refCtx.IsEmpty)
        return null;

      // Components give their own data; a local component falls back to its referenced Component
      // and then to its Owner, each step only when the previous result is null or empty. Any other
      // owner class gives null.
      switch (Cntx.GetClassName(refCtx))
      {
        case "Component":
        case "SolutionComponent":
          dsData = GetComponentBusinessData(refCtx);
          break;
        case "LocalComponent":
        case "SolutionLocalComponent":
          dsData = GetComponentBusinessData(refCtx);
          if (AlfaDataSet.IsNullOrEmpty(dsData))
          {
            AlfaReference compRef = Cntx.GetRefValue(refCtx, "Component");
            if (!compRef.IsEmpty)
              dsData = GetComponentBusinessData(compRef);
          }
          if (AlfaDataSet.IsNullOrEmpty(dsData))
          {
            AlfaReference compRef = Cntx.GetRefValue(refCtx, "Owner");
            if (!compRef.IsEmpty)
              dsData = GetComponentBusinessData(compRef);
          }
          break;
      }
      return dsData;
    }

    private AlfaRefArray GetEditableDataUsage(AlfaRefArray refs, AlfaReference anObjRef)
    {
      // Keeps input order: usage references pass through, BusinessData and SolutionBusinessData
      // references get a new usage record bound to anObjRef, and other classes are dropped.
      // Example: [usage U1, data D2] gives [U1, new usage for D2].
      int iUseCls = Cntx.GetClassId("BusinessDataUsage");
      int iDataCls = Cntx.GetClassId("BusinessData");
      int iCompDataCls = Cntx.GetClassId("SolutionBusinessData");
      AlfaRefArray outRefs = new AlfaRefArray(refs.Count);
      for (int i = 0; i < refs.Count; i++)
      {
        AlfaReference refObj = refs[i];
        if (refObj.ClassId == iUseCls)
        {
          outRefs.Add(refObj);
        }
        else if (refObj.ClassId == iDataCls || refObj.ClassId == iCompDataCls)
        {
          AlfaReference refNewUse = CreateBusinessDataUsage(refObj, anObjRef);
          outRefs.Add(refNewUse);
        }
      }
      return outRefs;
    }

    private AlfaReference CreateBusinessDataUsage(AlfaReference aDataRef, AlfaReference anObjRef)
    {
      // The new record links the data (Data) to the service or operation (Object).
      AlfaInstance usageObj = (AlfaInstance)Cntx.CreateInstance("BusinessDataUsage");
      Cntx.PutValue(usageObj, "Data", aDataRef);
      Cntx.PutValue(usageObj, "Object", anObjRef);
      return usageObj.Reference;
    }

    private AlfaDataSet GetComponentBusinessData(AlfaReference aCompRef)
    {
      // Runs two queries for the data linked to the component through usage records, one for
      // BusinessData and one for SolutionBusinessData, then appends the second result to the
      // first.
      String propList = vx.GetClassShowProps("BusinessData");
      AlfaStrArray sa = new AlfaStrArray(propList, ',');
      sa.Adjoin("Name");
      sa.Adjoin("Version");
      sa.AddPrefix("BusinessData.");
      AlfaSql sql = new AlfaSql("BusinessData", sa.ToCommaString(), sa.ToCommaString());
      sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Data = BusinessData.REFSTR\r\n";
      sql.Where = "BusinessDataUsage.Object = " + aCompRef.ToSqlString();
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      sa = new AlfaStrArray(propList, ',');
      sa.Adjoin("Name");
      sa.Adjoin("Version");
      sa.AddPrefix("SolutionBusinessData.");
      sql = new AlfaSql("SolutionBusinessData", sa.ToCommaString(), sa.ToCommaString());
      sql.Join = "INNERJOIN BusinessDataUsage ON BusinessDataUsage.Data = SolutionBusinessData.REFSTR\r\n";
      sql.Where = "BusinessDataUsage.Object = " + aCompRef.ToSqlString();
      AlfaDataSet ds2 = Cntx.GetDataSet(sql);
      // The solution columns are renamed to the BusinessData names so both results share column
      // names before they are appended.
      ds2.RenameColumn("SolutionBusinessData.Name", "BusinessData.Name");
      ds2.RenameColumn("SolutionBusinessData.Version", "BusinessData.Version");

      ds.AddDataSet(ds2, true);
      // Name and Version are combined into BusinessData.Name with the " v." separator.
      ds.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");

      return ds;
    }

    private AlfaDataSet GetDataSet(AlfaPresentationDataSet anObject, AlfaReference aRef, AlfaDataSet dsData)
    {
      // dsData can be null when the service has no owning component, and then only the service's
      // own usage records are listed.
      if (dsData is not null) dsData.GetRowsReferences();

      // Data columns come first. With show props "Description" the list is
      // BusinessData.Description, .Name, .Version, .REFSTR, so bdColCount is 4 and CRUDP and
      // In/Out are inserted at indexes 4 and 5.
      AlfaStrArray arr = new AlfaStrArray(vx.GetClassShowProps("BusinessData"), ',');
      arr.Adjoin("Name");
      arr.Adjoin("Version");
      arr.AddPrefix("BusinessData.");
      arr.Adjoin("BusinessData.REFSTR");

      int bdColCount = arr.Count;

      // These flag names are also used below to skip caption creation for the raw flag columns.
      AlfaStrArray crud = new AlfaStrArray("Create,Read,Update,Delete,Processing,IsInput,IsOutput", ',');

      // Stays empty when CRUD columns are off, so the second query then requests only data
      // columns.
      AlfaStrArray ufprops = new AlfaStrArray();
      if (bCreateCRUDColumns)
      {
        ufprops = new AlfaStrArray(vx.GetClassShowProps("BusinessDataUsage"), ',');
        ufprops.Adjoin(crud);
        ufprops.AddPrefix("BusinessDataUsage.");
        arr.Add(ufprops);
      }

      String retProps = "";
      if (!String.IsNullOrWhiteSpace(retProps))
      {
        AlfaStrArray retArr = new AlfaStrArray(retProps, ',');
        retArr.AddPrefix("DataRetentionPolicy.");
        arr.Add(retArr);
        ufprops.Add(retArr);
      }

      // A null reference becomes the SQL literal '', so the query returns no usage rows instead of
      // failing.
      String refSql = aRef is null ? "''" : aRef.ToSqlString();

      AlfaSql sql = new AlfaSql("BusinessDataUsage", arr.ToCommaString(), arr.ToCommaString());
      sql.Join = "INNERJOIN BusinessData ON BusinessDataUsage.Data = BusinessData.REFSTR\r\n";
      if (!String.IsNullOrWhiteSpace(retProps))
      {
        sql.Join += "\r\nLEFTJOIN DataRetentionPolicy ON DataRetentionPolicy.REFSTR = BusinessDataUsage.DataRetentionPolicy";
      }
      sql.Where = "BusinessDataUsage.Object = " + refSql;
      AlfaDataSet ds = Cntx.GetDataSet(sql);
      // Only the first query's null result is checked here.
      if (ds is null) return null;

      // replace stereotypes with captions
      ds.TranslateStereotype(Cntx.ModelSource, "BusinessData.REFSTR", "BusinessData.Stereotype");

      // Second query for usages of SolutionBusinessData; its columns are renamed to the
      // BusinessData names, including REFSTR, and its rows are tagged "SBD" before being appended.
      arr = new AlfaStrArray(vx.GetClassShowProps("BusinessData"), ',');
      arr.Adjoin("Name");
      arr.Adjoin("Version");
      arr.AddPrefix("SolutionBusinessData.");
      arr.Adjoin("SolutionBusinessData.REFSTR");
      arr.Add(ufprops);

      sql = new AlfaSql("BusinessDataUsage", arr.ToCommaString(), arr.ToCommaString());
      sql.Join = "INNERJOIN SolutionBusinessData ON BusinessDataUsage.Data = SolutionBusinessData.REFSTR";
      sql.Where = "BusinessDataUsage.Object = " + refSql;
      if (!String.IsNullOrWhiteSpace(retProps))
      {
        sql.Join += "\r\nLEFTJOIN DataRetentionPolicy ON DataRetentionPolicy.REFSTR = BusinessDataUsage.DataRetentionPolicy";
      }
      AlfaDataSet ds2 = Cntx.GetDataSet(sql);
      ds2.RenameColumn("SolutionBusinessData.Name", "BusinessData.Name");
      ds2.RenameColumn("SolutionBusinessData.Version", "BusinessData.Version");
      ds2.RenameColumn("SolutionBusinessData.REFSTR", "BusinessData.REFSTR");
      ds2.SetRowsCategory("SBD");
      ds.AddDataSet(ds2, false);

      ds.JoinColumns("BusinessData.Name,BusinessData.Version", "BusinessData.Name", " v.");

      if (bCreateCRUDColumns)
      {
        // Builds letter codes from the flags: Create, Read and Processing set gives "CRP"; IsInput
        // and IsOutput give "In/Out", IsOutput alone gives "Out".
        ds.InsertColumn(bdColCount, "CRUDP", AlfaValueType.String, true);
        ds.InsertColumn(bdColCount + 1, "In/Out", AlfaValueType.String, true);
        for (int i = 0; i < ds.Count; i++)
        {
          String S = "";
          if (ds.GetBool(i, "BusinessDataUsage.Create")) S = S + "C";
          if (ds.GetBool(i, "BusinessDataUsage.Read")) S = S + "R";
          if (ds.GetBool(i, "BusinessDataUsage.Update")) S = S + "U";
          if (ds.GetBool(i, "BusinessDataUsage.Delete")) S = S + "D";
          if (ds.GetBool(i, "BusinessDataUsage.Processing")) S = S + "P";
          ds.PutValue(i, "CRUDP", S);
          S = "";
          if (ds.GetBool(i, "BusinessDataUsage.IsInput")) S = S + "In";
          if (ds.GetBool(i, "BusinessDataUsage.IsOutput"))
          {
            if (S != "") S += "/";
            S = S + "Out";
          }
          ds.PutValue(i, "In/Out", S);
        }
      }

      // set column captions
      ds.Info = new AlfaDataSetInfo();
      // Captions are created per column index; REFSTR gets none, and only "Class.Property" columns
      // that are not raw flags get the model caption and default width.
      ds.Info.FixedColCount = vx.NumberOfFixedColumns;
      for (int i = 0; i < ds.Columns.Count; i++)
      {
        if (ds.Columns[i].Equals("BusinessData.REFSTR"))
        {
          continue;
        }
        else
        {
          if (ds.Columns[i].Equals("CRUDP"))
          {
            ds.Info.CreateColInfo(SolTr.Translate("CRUD"), i, 10);
          }
          else if (ds.Columns[i].Equals("In/Out"))
          {
            ds.Info.CreateColInfo(SolTr.Translate("In/Out"), i, 10);
          }
          else if (ds.Columns[i].Equals("DataRetentionPolicy.Name"))
          {
            ds.Info.CreateColInfo(SolTr.Translate("Retention Policy"), i, 10);
          }
          else
          {
            AlfaStrArray arrFl = new AlfaStrArray(ds.Columns[i], '.');
            if (arrFl.Count == 2 && !crud.Contains(arrFl[1]))
            {
              AlfaClass rootCls = Cntx.FindClassByName(arrFl[0]);
              AlfaProperty prp = rootCls.GetProperty(arrFl[1]);
              int iSize = AlfaDataSet.GetDataSetColDefaultWidth(prp);
              ds.Info.CreateColInfo(Cntx.GetPropertyCaption(rootCls, prp, true), i, iSize);
            }
          }
        }
      }

      // Available data already listed through a usage record is skipped; the rest is added as rows
      // keyed by the data reference, which is why the edit handlers create a usage record before
      // editing such a row.
      Hashtable htData = ds.CreateHashTableForColumn("BusinessData.REFSTR");
      String dsDataProps = dsData is null ? "" : dsData.Columns.ToCommaString();
      for (int i = 0; dsData is not null && i < dsData.Count; i++)
      {
        AlfaReference refObj = dsData[i].Reference;
        if (htData[refObj.ToRefString()] == null)
        {
          AlfaDataSetRow r = ds.AddEmptyRow(refObj);
          ds.CopyRowValues(dsData[i], r, dsDataProps);
        }
      }

      // Sorting happens after the available rows are added, so they are mixed in with the usage
      // rows.
      ds.Sort();
      return ds;
    }
  }

  /// <summary>
  /// Reuses the base interface-usage handler with the solution class names for service, operation
  /// and information flow.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class SVC_SOL_IFUsage : SVC_IFUsage
  {
    public SVC_SOL_IFUsage()
    {
      serviceClass = "SolutionService";
      serviceOperationClass = "SolutionServiceOperation";
      ifClass = "SolutionInformationFlow";
    }
  }

  /// <summary>
  /// Solution variant of the operations list; the base constructor runs first, so this value
  /// replaces "ServiceOperation" on the buttons.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class SVC_SOL_Operations : SVC_Operations
  {
    public SVC_SOL_Operations() : base()
    {
      operClassName = "SolutionServiceOperation";
    }

    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        base.OnCreateInstance(anObject, anInfo);

        // Relies on the base call having created anInfo.Instance; the new operation takes the
        // Project of the object shown.
        anInfo.Instance.PutValue("Project", Cntx.GetRefValue(anObject.BaseReference, "Project"));
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }

  /// <summary>
  /// Shows and edits one custom relation of the base object, named by the view's context arguments.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class SYS_CustomRelationsManagement : AlfaExecutable
  {
    /// <summary>
    /// Set by OnGetData and null until then; the add and detach handlers dereference it.
    /// </summary>
    private AlfaCustomRelation relation;

    public SYS_CustomRelationsManagement() : base()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Works on a copy of the presentation definition with its items cleared, and clears the
        // data set, so each early return leaves an empty list.
        AlfaPresentationDef presDef = anObject.ObjectDef;
        AlfaPresentationDef presDefMod = Cntx.ModelSource.ViewManager.CopyPresentationDef(presDef);
        presDefMod.Items.Clear();
        anObject.ObjectDef = presDefMod;
        ((PageableDataSetBasedPO)anObject).DataSet = null;

        String relName = anObject.View.ContextArgs;
        AlfaClass cls = Cntx.ModelSource.FindClassById(anObject.BaseReference.ClassId);
        if (cls is null) return;

        AlfaCustomRelationArray arr = AlfaCustomRelationsManager.GetClassRelations(Cntx.ModelSource, cls.Name);
        if (arr is null || arr.Count == 0) return;

        relation = arr.FindByName(relName);
        if (relation is null) return;

        AlfaClass relCls = null;
        // A forward relation must be a public reference property with type info, and its first
        // type is the related class; otherwise a back relation uses the relation's own type info.
        // With neither, nothing is shown.
        if (relation.Property != "")
        {
          AlfaProperty prp = cls.GetProperty(relation.Property);
          if (prp is null || !prp.IsPublic || prp.Type != AlfaValueType.Reference
            || prp.TypeInfo.Count == 0) return;

          relCls = Cntx.ModelSource.FindClassByName(prp.TypeInfo[0]);
          if (relCls is null) return;
        }
        else if (relation.BackProperty != "")
        {
          relCls = Cntx.ModelSource.FindClassByName(relation.TypeInfo);
          if (relCls is null) return;
        }
        else return;

        AlfaClassSettings settings = Cntx.ModelSource.Solution.GetClassSettings(relCls.Name, false);

        // Detach and Add stay disabled unless the relation is editable; the class settings, when
        // present, supply the object selector for Add.
        anObject.EnableButton("Detach", false);
        AlfaButton btn = anObject.FindButtonByName("Add");
        if (btn is not null)
        {
          btn.ClassName = relCls.Name;
          btn.Caption = String.Format(SolTr.Translate("Add {0}..."), relCls.Caption);
          btn.Enabled = false;
          if (relation.Editable)
          {
            btn.Enabled = true;
            anObject.EnableButton("Detach", true);
            if (settings is not null)
              btn.ObjectSelector = settings.Selector;
          }
        }

        // A navigation item is added only when the related class has a navigation view; a preview
        // profile is taken only for non-diagram views.
        var (viewType, view) = Cntx.ModelSource.Solution.GetClassNavigationView(relCls.Name);
        if (!view.IsEmptyOrNull())
        {
          string profile = "";
          if (viewType != AlfaViewType.Diagram)
          {
            AlfaObjectViewDef viewDef = Cntx.ModelSource.ViewManager.GetObjectViewDef(view);
            if (viewDef is not null) profile = viewDef.Profile;
          }
          AlfaPresentationItemDef itm = new AlfaPresentationItemDef(relCls.Name);
          presDefMod.Items.Add(itm);
          itm.CanNavigate = true;
          itm.Preview = profile;
          itm.NavigatorView = AlfaObjectDef.CreateViewLink(viewType, view);
          if (relation.Editable)
          {
            itm.CanDetach = true;
          }
        }

        ((PageableDataSetBasedPO)anObject).DataSet = AlfaCustomRelationsManager.GetCustomRelationDataSet(Cntx.ModelSource, 
          anObject.BaseReference, relation);
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Writes each direction that is defined: the forward property on the base object and the
        // back property on the added instance.
        if (relation.Property != "")
        {
          Cntx.AddRelation(anObject.BaseReference, relation.Property, anInfo.Reference);
        }
        if (relation.BackProperty != "")
        {
          Cntx.AddRelation(anInfo.Reference, relation.BackProperty, anObject.BaseReference);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Mirrors OnAddInstance, removing each defined direction.
        if (relation.Property != "")
        {
          Cntx.RemoveRelation(anObject.BaseReference, relation.Property, anInfo.Reference);
        }
        if (relation.BackProperty != "")
        {
          Cntx.RemoveRelation(anInfo.Reference, relation.BackProperty, anObject.BaseReference);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
