/*
 * Builds and maintains a list of objects linked to a base object, driven by the settings in vx.
 * OnGetData fills the presentation dataset in one of three ways: a full query taken from
 * vx.DataSetSql, a where clause on the class in vx.ClassName, or the references held in the base
 * object's relation value. It then sets captions, instance images and translated values on that
 * dataset. The create, duplicate, add, detach and delete handlers keep links in both directions:
 * vx.Relation on the base object and vx.BackRelation on the target. The handlers record failures
 * on the presentation object's ErrorState instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using PrideRen;

namespace ITPlanSolution
{
  /// <summary>
  /// The virtual Get* members and public handlers let subclasses change which properties are shown,
  /// sorted or hidden without rewriting the data path.
  /// </summary>
  [AlfaClass("PresentationObjectHandler")]
  public class ObjectRelationDataSet : AlfaSolutionPresentationObject
  {
    // ***************************************************************************
    public ObjectRelationDataSet(){}

    // ***************************************************************************
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public virtual void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // An empty dataset is set before anything can fail, so if the catch below runs the view
        // holds no rows rather than a stale dataset.
        anObject.DataSet = new AlfaDataSet();
        // Runs before any vx field is read below.
        ReadDefinition(anObject);

        AlfaDataSet ds = null;
        // Only the first name of a comma list is used, e.g. "Server,Client" gives "Server" for the
        // class lookup, the buttons and the show and sort properties.
        AlfaStrArray classNameArr = new AlfaStrArray(vx.ClassName, ',');
        AlfaClass laClass = Cntx.ModelSource.FindClassByName(classNameArr[0]);
        if (laClass == null)
        {
          throw new AlfaSolutionException(string.Format(SolTr.Translate("The dataset definition is not correct. The class {0} does not exist."), classNameArr[0]));
        }

        EnableButtons(anObject, classNameArr[0]);
        
        // we have to adjust the show (in general attrib read from) and the sort properties
        // if the sort properties are not included in the show properties they are not shown in the report
        string showProps = GetClassShowProperties(laClass);
        string sortProps = GetClassSortProperties(laClass);
        // The base version returns null; ReviseProperties turns null into an empty array.
        AlfaStrArray hiddenColumns = GetHiddenColumns(laClass);

        (showProps, sortProps, hiddenColumns) = ReviseProperties(showProps, sortProps, hiddenColumns);

        // A non-empty vx.DataSetSql takes priority over Relation and BackRelation.
        if (vx.DataSetSql != "")
        {
          // A complete AQL or native select statement is run as written, so showProps, sortProps
          // and hiddenColumns have no effect in this branch.
          if (AlfaSqlParser.IsAQL(vx.DataSetSql) || NativeSqlParser.IsSelectStatement(vx.DataSetSql, Cntx.ModelSource, null))
          {
            ds = new CustomReportExecutor(Cntx.ModelSource).ExecuteQuery(anObject, vx.DataSetSql, "", anObject.BaseReference, anObject.ContextReference);

            if (ds != null)
            {
              // Every result column becomes sortable.
              ds.SortColumns.Set(ds.Columns);

              if (ds.Info != null)
              {
                // Row numbers are shown only when the view is not embedded in a content area.
                ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
                ds.Info.FixedColCount = vx.NumberOfFixedColumns;
              }
            }
          }
          else
          {
            // Any other text is treated as a where clause on the configured class, with the base
            // and context references passed in for substitution.
            AlfaSql asql = new AlfaSql(laClass.Name, showProps, sortProps);
            asql.Where = AlfaSql.GetParametrizedSql(Cntx, vx.DataSetSql, anObject.BaseReference, anObject.ContextReference);

            // When vx.Mandates is set, the query is limited by the current user's mandate mask.
            if (vx.Mandates)
            {
              asql.Mandates = Cntx.UserMandateMask;
            }

            ds = Cntx.GetDataSet(asql);

            // Column info is built only when the query returned a column layout.
            if (ds.Columns.Count > 0)
            {
              vx.CreateDataSetInfo(ds, hiddenColumns);
            }
          }
        }
        else
        {
          AlfaRefArray refs = new AlfaRefArray();

          AlfaClass aClass = Cntx.ModelSource.FindClassById(anObject.BaseReference.ClassId);

          // This branch runs only when no forward relation is configured but a back relation is.
          // It selects the objects whose back-relation attribute holds the base reference, e.g.
          // BackRelation "Owner" gives the clause Owner = '<base reference>'.
          if (string.IsNullOrEmpty(vx.Relation) && !string.IsNullOrEmpty(vx.BackRelation))
          {
            AlfaSql asql = new AlfaSql(laClass.Name, showProps, sortProps);
            asql.Where = string.Format("{0} = '{1}'", vx.BackRelation, anObject.BaseReference);
            ds = Cntx.GetDataSet(asql);
          }
          else 
          {
            // Otherwise the base object's relation value supplies the rows. A single reference and
            // a reference array are both accepted. An undefined value or any other type leaves
            // refs empty, which gives an empty dataset with the requested columns.
            AlfaValue vRefList = Cntx.GetValue(anObject.BaseReference, vx.Relation);

            if (vRefList != null && vRefList.Defined())
            {
              if (vRefList.Type == AlfaValueType.Reference)
                refs.Add(((AlfaRefValue)vRefList).Datum);

              if (vRefList.Type == AlfaValueType.ReferenceArray)
                refs.Set(((AlfaRefCValue)vRefList).Datum);
            }

            ds = Cntx.GetDataSet(refs, showProps, sortProps);
          }

          if (ds.Columns.Count > 0)
          {
            vx.CreateDataSetInfo(ds, hiddenColumns);

            // An empty result without value types gets String for each column, e.g. three columns
            // give three String entries, so every column still has a type.
            if (ds.ValueTypes == null && AlfaDataSet.IsNullOrEmpty(ds))
            {
              var valTypes = new AlfaValueType[ds.Columns.Count];

              for (int i = 0; i < ds.Columns.Count; i++)
              {
                valTypes[i] = AlfaValueType.String;
              }

              ds.ValueTypes = valTypes;
            }
          }
        }

        // Runs for every branch, so captions and images from the class entry apply to query
        // results too.
        RefreshShowProperties(ds, laClass);

        // All translation steps are skipped for an empty dataset.
        if (!AlfaDataSet.IsNullOrEmpty(ds))
        {
          AlfaStrArray translateColumns = new AlfaStrArray();
          // Status and ObjectState are translated in one call through a comma string, e.g.
          // "Status,ObjectState" when both columns exist.
          if (ds.Columns.IndexOf("Status") != -1)
            translateColumns.Add("Status");
          if (ds.Columns.IndexOf("ObjectState") != -1)
            translateColumns.Add("ObjectState");

          if (translateColumns.Count > 0)
          {
            ds.TranslateEnumValues(translateColumns.ToCommaString());
          }

          if (ds.Columns.IndexOf("PropertyGroup") != -1)
          {
            ds.TranslateGenericAttributeGroup("PropertyGroup");
          }

          CommonUtil.TranslateStereotype(Cntx, ds);

          ds.SortColumns.Set(ds.Columns);

          if (ds.Info != null)
          {
            ds.Info.ShowRowNumbers = anObject.View.HostingContentAreaItemType == AlfaView.HostingContentAreaItemTypes.NotEmbedded;
          }
        }

        // Assigned even when a branch produced null.
        anObject.DataSet = ds;

        // When multi-configuration is active and the class has design info, the Edit, Delete and
        // Detach buttons and the dataset are given multi-config categories.
        if (Cntx.ModelSource.MultiConfigManager.Active && laClass.HasDesignInfo)
        {
          anObject.SetMultiConfigCategoriesToButtons(new[] { "Edit", "Delete", "Detach" });
          anObject.SetMultiConfigCategoriesToDataSet("");
        }
      }
      catch (Exception anException)
      {
        // The error is reported through the view instead of being thrown to the caller.
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    }
    // ***************************************************************************
    void RefreshShowProperties(AlfaDataSet ds, AlfaClass aClass)
    {
      try
      {
        // Nothing changes unless the class has an entry with at least one ShowPropDetails item.
        var entry = vx.Entries.Find(aClass.Name);
        if (entry == null) return;

        var showPropDetailsList = entry.ShowPropDetails;
        if (!(showPropDetailsList?.Count > 0))
          return;

        Dictionary<string, ObjectDataSetDef.ShowPropDetailsType> propBinaryTypes = new Dictionary<string, ObjectDataSetDef.ShowPropDetailsType>();

        // A column is handled only when it has a details item and is a String property of the
        // class. Its caption, when present, replaces the column's show name. Any non-None TypeTag
        // is collected so cell content can be filled in afterwards.
        for (int i = 0; i < ds.Columns.Count; i++)
        {
          string colName = ds.Columns[i];  // Note that colName could possibly be product specific.
          ObjectDataSetDef.ShowPropDetails showPropDetails = showPropDetailsList.Find(p => p.PropName == colName);
          if (showPropDetails == null) continue;

          // We are only interested in showPropDetails.Caption, if it exists in the model.
          AlfaProperty prop = aClass.GlobalProperties.Find(colName);

          if (prop == null || prop.Type != AlfaValueType.String) continue;

          AlfaDataSetColInfo colInfo = ds.GetColInfo(colName);

          if (colInfo != null)
          {
            string caption = showPropDetails.Caption;

            if (!string.IsNullOrEmpty(caption))
            {
              colInfo.ShowName = Tr.TranslateMM(caption);
            }

            if (showPropDetails.TypeTag != ObjectDataSetDef.ShowPropDetailsType.None)
            {
              propBinaryTypes.Add(colName, showPropDetails.TypeTag);
            }
          }
        }

        if (propBinaryTypes.Count > 0)
        {
          // Row references that are empty or have an instance id of zero or less are dropped. If
          // none remain, no content is fetched.
          AlfaRefArray refs = ds.GetRowsReferences();

          // Content has to be fetched.
          for (int i = refs.Count - 1; i >= 0; i--)
          {
            var r = refs[i];

            if (AlfaReference.IsNullOrEmpty(r) || r.InstanceId <= 0)
              refs.RemoveAt(i);
          }

          if (refs.Count == 0)
          {
            return;
          }

          // This flag makes GetInstances run at most once. It loads all valid row references in
          // one batch before the first image is read, instead of once per cell.
          bool refFetched = false;

          for (int i = 0; i < ds.Count; i++)
          {
            var r = ds[i].Reference;
            if (!AlfaReference.IsNullOrEmpty(r) && r.InstanceId > 0)
            {
              foreach (KeyValuePair<string, ObjectDataSetDef.ShowPropDetailsType> kvp in propBinaryTypes)
              {
                // Of the collected tags, only ShowInstanceImage writes cell values. Other tags
                // keep their captions but the cells are left unchanged.
                if (kvp.Value == ObjectDataSetDef.ShowPropDetailsType.ShowInstanceImage)
                {
                  if (!refFetched)
                  {
                    var refInfo = new AlfaInstRefArray(refs);
                    Cntx.ModelSource.GetInstances(refInfo);
                    refFetched = true;
                  }

                  // A row without an image gets an empty string, so no cell keeps a previous
                  // value.
                  var refImage = Cntx.ModelSource.GetRefImage(r);
                  if (refImage != null && !string.IsNullOrEmpty(refImage.Image))
                  {
                    ds.PutValue(i, kvp.Key, refImage.Image);
                  }
                  else
                  {
                    ds.PutValue(i, kvp.Key, "");
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception e1)
      {
        // A failure here is logged at debug level. Captions already set stay on the dataset, and
        // OnGetData continues.
        LogHelper.WriteDebug(LogSubjects.None, e1.Message, e1);
      }
    } // RefreshShowProperties
      // ***************************************************************************
    protected virtual string GetClassShowProperties(AlfaClass aClass)
    {
      return vx.GetClassShowProps(aClass.Name);
    }
    // ***************************************************************************
    protected virtual string GetClassSortProperties(AlfaClass aClass)
    {
      return vx.GetClassSortProps(aClass.Name);
    }
    // ***************************************************************************
    protected virtual AlfaStrArray GetHiddenColumns(AlfaClass aClass)
    {
      return null;
    }
    // ***************************************************************************
    protected (string showProps, string sortProps, AlfaStrArray hiddenColumns)ReviseProperties(string aShowProps, string aSortProps, AlfaStrArray hiddenColumns)
    {
      // Sort properties missing from the show list are appended to it and marked hidden, so
      // sorting works without showing them. E.g. show "Name,ID" with sort "Version" gives show
      // "Name,ID,Version" and adds Version to hiddenColumns. The sort string is returned
      // unchanged.
      AlfaStrArray showProps = AlfaStrArray.FromCommaString(aShowProps);
      AlfaStrArray sortProps  = AlfaStrArray.FromCommaString(aSortProps);

      // if hiddenColumns is not specified create an empty string array
      if (hiddenColumns == null)
        hiddenColumns = new AlfaStrArray();

      foreach (string sortProp in sortProps)
      {
        if (!showProps.Contains(sortProp))
        {
          showProps.Add(sortProp);
          hiddenColumns.Adjoin(sortProp);
        }
      }

      // update the string with the values
      aShowProps = showProps.ToCommaString();
      return (aShowProps, aSortProps, hiddenColumns);
    }
    // ***************************************************************************
    private void EnableButtons(AlfaPresentationObject anObj, string aClassName)
    {
      // Disable Reference Data button if reference data doesn't have access to pull data for the class into the repository
      var refDataBut = anObj.FindButtonByName("RefData");
      // The RefData button is hidden by default.
      if (refDataBut != null)
      {
        refDataBut.Visible = false;
        // The button is shown only when the class settings allow updates from external reference
        // data, the manager is active after Init, and both the current user and the model alias
        // have REST access to UpdateObjects.
        var cs = Cntx.GetClassSettings(aClassName);
        if (cs != null && cs.AllowUpdateByExtRefData)
        {
          // Get REST API config
          ReferenceDataManager refDataMgr = new ReferenceDataManager(Cntx.ModelSource);
          refDataMgr.Init();

          var user = Cntx.GetCurrentUser();
          // Check that the user has permissions to access this functionality
          refDataBut.Visible = refDataMgr.IsActive && user.RestUsage.HasAccess(RestEndPointMethods.UpdateObjects)
                                                   && Cntx.ModelSource.Alias.RestAPIPermissions.HasAccess(RestEndPointMethods.UpdateObjects);
        }
      }
    }
    // ***************************************************************************
    [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
    public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // An empty source reference is passed, so reaching a SOURCE. default stops
        // CreateDefaultValues before any later entries are applied.
        CreateDefaultValues(anInfo.Instance, anObject.BaseReference, AlfaReference.Empty);

        // The new instance is linked in both directions: through Relation on the base object and
        // through BackRelation on the new object.
        if (vx.Relation != "")
        {
          Cntx.AddRelation(anObject.BaseReference, vx.Relation, anInfo.Reference);
        }

        if (vx.BackRelation != "")
        {
          Cntx.AddRelation(anInfo.Reference, vx.BackRelation, anObject.BaseReference);
        }
      }
      catch (Exception anException)
      {
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    }
    // ***************************************************************************
    [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
    public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      try
      {
        // Unlike creation, the source reference is passed, so SOURCE. defaults can copy values
        // from the original object.
        CreateDefaultValues(anInfo.Instance, anObject.BaseReference, aSrcRef);

        if (vx.Relation != "")
        {
          Cntx.AddRelation(anObject.BaseReference, vx.Relation, anInfo.Reference);
        }

        if (vx.BackRelation != "")
        {
          Cntx.AddRelation(anInfo.Reference, vx.BackRelation, anObject.BaseReference);
        }

        // Runs after the links are set. A failure here is only logged and does not mark the action
        // as failed.
        CopyLeadLanguage(anInfo.Instance, aSrcRef);
      }
      catch (Exception anException)
      {
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    }
    // ***************************************************************************
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public virtual void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // During the enable check, no link is written. When the selected object already has an owner
      // through BackRelation, the user is asked to confirm the change of owner; otherwise the
      // action is allowed.
      if (anInfo.EnableAction == true)
      {
        if (vx.BackRelation != "" && !Cntx.GetRefValue(anInfo.Reference, vx.BackRelation).IsEmpty)
        {
          throw new ActionEnableException(string.Format(SolTr.Translate("Would you like to change the owner of the selected {0}?"), Tr.TranslateMM(CommonUtil.GetClassTrCaption(Cntx, vx.ClassName))));
        }
        else
        {
          return;
        }
      }

      try
      {
        if (vx.Relation != "")
        {
          // This prevents loops. If the selected object is found among the objects reached by
          // following BackRelation up from the base, linking it below the base would make it its
          // own ancestor. E.g. A's owner is B, and adding B under A fails.
          if (vx.BackRelation != "" && Cntx.GetAllObjectsRecursive(anObject.BaseReference, vx.BackRelation).Contains(anInfo.Reference))
          {
            throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy.") +
                                                      SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
                                                      SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
          }
          Cntx.AddRelation(anObject.BaseReference, vx.Relation, anInfo.Reference);
        }

        // The same loop check guards the back-relation link before the selected object's owner is
        // set to the base.
        if (vx.BackRelation != "")
        {
          if (Cntx.GetAllObjectsRecursive(anObject.BaseReference, vx.BackRelation).Contains(anInfo.Reference))
          {
            throw new AlfaSolutionException(SolTr.Translate("Attempt to create a loop in the hierarchy.") +
                                                      SolTr.Translate("You have either selected the same object that you are currently working with or a parent of that object.") +
                                                      SolTr.Translate("You cannot define the selected object's parent to be subordinate to the object. Please select a subordinate object."));
          }
          Cntx.AddRelation(anInfo.Reference, vx.BackRelation, anObject.BaseReference);
        }
      }
      catch (Exception anException)
      {
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    }
    // ***************************************************************************
    [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
    public virtual void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only the links are removed; the object itself is not deleted here.
        if (vx.Relation != "")
        {
          Cntx.RemoveRelation(anObject.BaseReference, vx.Relation, anInfo.Reference);
        }

        if (vx.BackRelation != "")
        {
          Cntx.RemoveRelation(anInfo.Reference, vx.BackRelation, anObject.BaseReference);
        }
      }
      catch (Exception anException)
      {
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    }
    // ***************************************************************************
    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public virtual void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (vx.Relation != "")
        {
          Cntx.RemoveRelation(anObject.BaseReference, vx.Relation, anInfo.Reference);
        }

        if (vx.BackRelation != "")
        {
          Cntx.RemoveRelation(anInfo.Reference, vx.BackRelation, anObject.BaseReference);
        }

        // vx.OnDeleteMethod must have exactly four dot-separated parts. E.g. "Asm.NS.Type.Method"
        // looks up GetClass("Asm", "NS.Type") and the method "Method".
        if (vx.OnDeleteMethod != "")
        {
          AlfaReference aRef = anInfo.Reference;

          AlfaStrArray arr = new AlfaStrArray(vx.OnDeleteMethod, '.');
          if (arr.Count != 4)
          {
            throw new AlfaSolutionException(SolTr.Translate("Invalid OnDeleteMethod: ") + vx.OnDeleteMethod);
          }

          Type laClass = Cntx.ModelSource.AssemblyManager.GetClass(arr[0], arr[1] + "." + arr[2]);
          if (laClass == null)
          {
            throw new AlfaSolutionException(SolTr.Translate("Cannot find the class: ") + arr[0] + "." + arr[1] + "." + arr[2]);
          }

          var meth = laClass.GetMethod(arr[3]);
          if (meth == null)
          {
            throw new AlfaSolutionException(SolTr.Translate("Method not found: ") + arr[0] + "." + arr[1] + "." + arr[2] + "." + arr[3]);
          }

          // The method is invoked with a null target, so it must be static and accept the context
          // and the deleted object's reference. Any exception it raises is recorded through the
          // catch below.
          meth.Invoke(null, new object[] { Cntx, aRef });
        }
      }
      catch (Exception anException)
      {
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    }
    // ***************************************************************************
    [AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
    public virtual void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // A selector cannot be opened without a base object.
        if (AlfaReference.IsNullOrEmpty(anObject.BaseReference))
        {
          throw new ActionEnableException(string.Format(SolTr.Translate("Organization cannot be added since there is no parent organization."), Array.Empty<object>()));
        }

        string btnClass = anInfo.Button.ClassName;
        anInfo.SelectorInfo.Caption = "Select " + btnClass;

        // When vx.SelectorSql is set, the choices for the button's class are limited by that SQL,
        // with the base and context references passed in.
        if (vx.SelectorSql != "")
        {
          string sql = AlfaSql.GetParametrizedSql(Cntx, vx.SelectorSql, anObject.BaseReference, anObject.ContextReference);
          anInfo.SelectorInfo.AddClassSql(btnClass, sql);
        }
      }
      catch (Exception anException)
      {
        anObject.ErrorState.Set(anException, AppError.Error);
      }
    } // OnGetSelector
    // ***************************************************************************
    protected int GetDataSetColDefaultWidth(string aClassName, string aPropName)
    {
      // Well-known short columns get width 10 without any model lookup.
      if (aPropName == "ID")       return 10;
      if (aPropName == "LevelID")  return 10;
      if (aPropName == "Version")  return 10;
      if (aPropName == "ObjectState")  return 10;
      if (aPropName == "Status")   return 10;
      if (aPropName == "ShortName") return 10;

      // An unknown class or property falls back to width 30.
      AlfaClass aClass = Cntx.ModelSource.FindClassByName(aClassName);
      if (aClass == null) return 30;

      AlfaProperty prop = aClass.GetProperty(aPropName);
      if (prop == null) return 30;

      switch (prop.Type)
      {
        case AlfaValueType.String : 
              // String width follows the property size, e.g. size 40 gives 20 and size 200 gives
              // 50.
              if (prop.Size < 16) return 10;
              if (prop.Size < 64) return 20;
              return 50;

        case AlfaValueType.Integer :
        case AlfaValueType.Real :
        case AlfaValueType.StringArray :
        case AlfaValueType.DateTime :
        case AlfaValueType.Boolean :
              return 10;
      }

      // Any type not listed above gets 50.
      return 50;
    } // GetDataSetColDefaultWidth
    // ***************************************************************************
    protected void CopyLeadLanguage(AlfaInstance anInst, AlfaReference aSrcRef)
    {
      try
      {
        // The value is copied only when the new instance's class has a LEADLANGUAGE property and
        // the source value is defined. Failures are only logged.
        if (anInst == null || anInst.Class.GlobalProperties.Find("LEADLANGUAGE") == null)
        {
          return;
        }

        AlfaValue v = Cntx.ModelSource.GetValue(aSrcRef, "LEADLANGUAGE");
        if (v != null && v.Defined())
        {
          anInst.PutValue("LEADLANGUAGE", v);
        }
      }
      catch (Exception anException)
      {
        LogHelper.WriteDebug(LogSubjects.None, "CopyLeadLanguage: " + anException.Message);
      }
    }
    // ***************************************************************************
    protected void CreateDefaultValues(AlfaInstance anInst, AlfaReference aBaseRef, AlfaReference aSrcRef)
    {
      // vx.DefaultCreateValues is a comma list of Prop=Value pairs, e.g.
      // "Status=Draft,Owner=BASE.REFSTR,Name=SOURCE.Name". Exceptions thrown here reach the
      // calling handler's catch, and values set before the failure stay on the instance.
      if (anInst == null || vx == null || vx.DefaultCreateValues.Trim() == "")
      {
        return;
      }

      AlfaStrArray valueArr = new AlfaStrArray(vx.DefaultCreateValues, ',');
      for (int i = 0; i < valueArr.Count; i++)
      {
        AlfaStrArray va = new AlfaStrArray(valueArr[i], '=');
        for (int j = 0; j < va.Count; j++)
        {
          // Any pair without exactly one '=' is rejected.
          if (va.Count != 2)
          {
            throw new AlfaSolutionException(SolTr.Translate("The default value cannot be created due to the invalid format: ") + valueArr[i]);
          }

          string propName = va[0].Trim();

          // The property must exist on the new instance; otherwise the whole default list fails.
          AlfaValue v = anInst.GetValue(propName);
          if (v == null)
          {
            throw new AlfaSolutionException(string.Format(SolTr.Translate("The default value cannot be created due to the property {0}."), propName));
          }

          string val = va[1].Trim();

          const string BASE = "BASE.";
          if (val.StartsWith(BASE))
          {
            // Without a base reference, processing ends here, so the remaining entries in the list
            // are not applied either.
            if (aBaseRef.IsEmpty)
            {
              return;
            }
            if (BASE.Equals(val))
            {
              throw new AlfaSolutionException(string.Format(SolTr.Translate("The default value cannot be created due to the invalid expression {0}."), val));
            }
            // "BASE.REFSTR" stores the base reference itself. Any other suffix is read as an
            // attribute of the base object, and a null result leaves the value unchanged.
            if (val.Equals("BASE.REFSTR"))
            {
              v.Set(aBaseRef);
              continue;
            }

            val = val.Substring(BASE.Length);
            AlfaValue baseVal = Cntx.ModelSource.GetValue(aBaseRef, val);
            if (baseVal != null)
            {
              v.Set(baseVal);
            }
          }
          else
          {
            const string SOURCE = "SOURCE.";
            if (val.StartsWith(SOURCE))
            {
              // Without a source reference, as in OnCreateInstance, processing ends here and all
              // later entries are skipped.
              if (aSrcRef.IsEmpty)
              {
                return;
              }
              if (SOURCE.Equals(val))
              {
                throw new AlfaSolutionException(string.Format(SolTr.Translate("The default value cannot be created due to the invalid expression {0}."), val));
              }
              // "SOURCE.REFSTR" stores the source reference itself. Any other suffix is read from
              // the source object and copied only when non-null.
              if (val.Equals("SOURCE.REFSTR"))
              {
                v.Set(aSrcRef);
                continue;
              }

              val = val.Substring(SOURCE.Length);
              AlfaValue srcVal = Cntx.ModelSource.GetValue(aSrcRef, val);
              if (srcVal != null)
              {
                v.Set(srcVal);
              }
            }
            else
            {
              // Text with neither prefix is stored as a literal string.
              v.Set(val);
            }
          }
        }
      }
    } // CreateDefaultValues
    // ***************************************************************************
  }

  // *****************************************************************************
}
