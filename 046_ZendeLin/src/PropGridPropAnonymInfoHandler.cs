using System;
using QuanoLix;
using TorlafenCore;
using PrideRen;

namespace ZendeLin
{
  /// <summary>
  /// Editor for a class's per-property anonymization choices, shown as a grid with one editable
  /// column.
  /// </summary>
  [TorlafenClass("EditorHandler")]
  public class PropGridPropAnonymInfoHandler : TorlafenExecutable
  {
    private TorlafenObjDescriptor baseObj;
    private TorlafenMemberDescriptor currentMember;
    private TorlafenDataSet ds;

    private TorlafenClass aClass;
    

    public PropGridPropAnonymInfoHandler() { }

    [TorlafenMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(ITorlafenView aView)
    {
      try
      {
        TorlafenPresentationPropertyGrid pgProps = aView.Activator as TorlafenPresentationPropertyGrid;
        // Only a property grid activator is expected; any other activator fails here and is
        // reported through the error state.
        baseObj = (TorlafenObjDescriptor) pgProps.SelectedObject;

        // When the selected object is not a class, aClass stays null and the grid is built with
        // columns but no rows.
        if (baseObj.BaseObject is TorlafenClass)
        {
          aClass = (TorlafenClass)baseObj.BaseObject;
        }
        currentMember = pgProps.CurrentMember;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.SYSTEM);
      }
    }

    private void CreateDataSet()
    {
      ds = new TorlafenDataSet("", "");
      ds.AddColumn("Property Name", TorlafenValueType.STRING);
      ds.AddColumn("Type", TorlafenValueType.STRING);
      ds.AddColumn("Is Mandatory", TorlafenValueType.STRING);
      ds.AddColumn("Is Anonymization Key", TorlafenValueType.STRING);
      ds.AddColumn("In Unique Index", TorlafenValueType.STRING);
      ds.AddColumn("Has Validator", TorlafenValueType.STRING);
      ds.AddColumn("Anonymization Type", TorlafenValueType.STRING);
      ds.Info = new TorlafenDataSetInfo();
      ds.Info.CreateColInfo(Tr.Translate("Property Name"), 0);
      ds.Info.CreateColInfo(Tr.Translate("Property Type"), 1);
      ds.Info.CreateColInfo(Tr.Translate("Is Mandatory"), 2);
      ds.Info.CreateColInfo(Tr.Translate("Is Anonymization Key"), 3);
      ds.Info.CreateColInfo(Tr.Translate("In Unique Index"), 4);
      ds.Info.CreateColInfo(Tr.Translate("Has Validator"), 5);
      ds.Info.CreateColInfo(Tr.Translate("Anonymization Type"), 6);

      if (aClass != null)
      {
        // Properties configured as anonymization keys for this class; they affect both the key
        // column and the allowed types.
        TorlafenStrArray classAnonProps = TorlafenAnonymizationConfig.GetPropertiesByClass(Cntx, aClass.Name);
        PropertyAnonymizationInfoArray paiArray = new TorlafenAnonymizationManager(Cntx.ModelSource).GetClassAnonymizationProperties(aClass);
        for (int i = 0; i < paiArray.Count; i++)
        {
          TorlafenProperty prop = aClass.GlobalProperties.Find(paiArray[i].PropName);
          TorlafenDataSetRow newRow = ds.AddEmptyRow();
          newRow.Values[0].Set(prop.Name);
          newRow.Values[1].Set(prop.Type.ToString());
          newRow.Values[2].Set(prop.Mandatory.ToString());
          newRow.Values[3].Set(classAnonProps.Contains(prop.Name).ToString());
          bool isPropInUniqueIndex = TorlafenAnonymizationManager.IsPropInUniqueIndex(aClass, prop.Name);
          newRow.Values[4].Set(isPropInUniqueIndex.ToString());
          bool hasValidator = !string.IsNullOrEmpty(prop.Validator);
          newRow.Values[5].Set(hasValidator.ToString());
          // The allowed anonymization types depend on type, mandatory flag, unique index,
          // validator, key status and the user tracking property name.
          TorlafenStrArray lst = AnonymizationTypeDef.GetAnonRange(prop.Type, prop.Mandatory, prop.Name, isPropInUniqueIndex, hasValidator, classAnonProps, aClass.Name, Cntx.ModelSource.Alias.ServerOptions.UserTrackingName);
          TorlafenDataSet range = Cntx.CreateStringDataSet(lst, false, false, false);
          AnonymizationType anType = AnonymizationTypeDef.GetAnonType(lst, paiArray[i].AnonymType.ToString());
          // TECH_NAME employs special handling.
          if (aClass.Name == "Person" && prop.Name == "TECH_NAME" && Cntx.ModelSource.Alias.ServerOptions.UserTrackingName == prop.Name && anType != AnonymizationType.PRESERVE_FULL && anType != AnonymizationType.PRESERVE_PREFIX)
            anType = AnonymizationType.PRESERVE_FULL;
          newRow.Values[6].Set(anType.ToString());
          TorlafenDataSetCellInfo cellInf = newRow.GetCellInfo(6);
          if (cellInf == null)
            cellInf = newRow.CreateCellInfo(6, false);
          // The range turns column 6 into a pick list of only the allowed types for this row.
          cellInf.Range = range;
        }
      }
    }

    [TorlafenMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetControlData(TorlafenPresentationDataSet anObject)
    {
      try
      {
        CreateDataSet();
        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception ex)
      {
        ((TorlafenPresentationObject)anObject).ErrorState.Set(ex, AppError.SYSTEM);
      }
    }

    [TorlafenMethod("EditorHandler", "OnExitView")]
    public void OnExitView(ITorlafenView aView, bool bRes)
    {
      if (bRes)
      {
        try
        {
          TorlafenDataSet drv = ((TorlafenView)aView).GetFirstDataSet();
          if (drv != null)
          {
            PropertyAnonymizationInfoArray paiArray = new PropertyAnonymizationInfoArray();
            for (int i = 0; i < drv.Count; i++)
            {
              PropertyAnonymizationInfo pai = new PropertyAnonymizationInfo();
              // Names come from the grid built by this handler and values from the view's data
              // set, matched by row index; both must keep the same row order.
              string propName = ds.GetString(i, "Property Name");
              pai.PropName = propName;
              string anonymizationType = drv.GetString(i, "Anonymization Type");
              // No range list is passed here, so the type is resolved from the chosen text alone.
              pai.AnonymType = AnonymizationTypeDef.GetAnonType(null, anonymizationType);
              paiArray.Add(pai);
            }
            currentMember.SetValue(baseObj, paiArray);
          }
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.SYSTEM);
        }
      }
    }
  }
}
