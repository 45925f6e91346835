/*
 * Edits the per-property anonymization settings of a class selected in a property grid.
 * OnEnterView records the selected descriptor and the member being edited, and also the class when
 * the selected object is an AlfaClass. The presentation-data handler builds a seven-column grid
 * with one row per property that the anonymization manager reports for the class. Its
 * "Anonymization Type" cell gets a dropdown of the types allowed for that property. On a confirmed
 * exit, each row of the view's first dataset becomes a name and type pair, and the resulting array
 * is written back through the recorded member.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
  [AlfaClass("EditorHandler")]
  public class PropGridPropAnonymInfoHandler : AlfaExecutable
  {
    /// <summary>
    /// Selected grid object; OnExitView writes the new array into it.
    /// </summary>
    private AlfaObjDescriptor baseObj;
    /// <summary>
    /// Member being edited, recorded on entry and used on exit to store the result.
    /// </summary>
    private AlfaMemberDescriptor currentMember;
    /// <summary>
    /// Grid built by CreateDataSet. OnExitView reads property names from it by row index.
    /// </summary>
    private AlfaDataSet ds;

    /// <summary>
    /// Stays null when the selected object is not an AlfaClass; the grid then has headers but no
    /// rows.
    /// </summary>
    private AlfaClass aClass;
    

    public PropGridPropAnonymInfoHandler() { }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        // A non-grid activator makes `as` yield null, so the next line throws and the error is
        // reported on the view.
        AlfaPresentationPropertyGrid pgProps = aView.Activator as AlfaPresentationPropertyGrid;
        baseObj = (AlfaObjDescriptor) pgProps.SelectedObject;

        if (baseObj.BaseObject is AlfaClass)
        {
          aClass = (AlfaClass)baseObj.BaseObject;
        }
        currentMember = pgProps.CurrentMember;
      }
      catch (Exception ex)
      {
        aView.ErrorState.Set(ex, AppError.Error);
      }
    }

    private void CreateDataSet()
    {
      // Columns use fixed English keys, which the GetString lookups rely on; only the titles in
      // Info are translated.
      ds = new AlfaDataSet("", "");
      ds.AddColumn("Property Name", AlfaValueType.String);
      ds.AddColumn("Type", AlfaValueType.String);
      ds.AddColumn("Is Mandatory", AlfaValueType.String);
      ds.AddColumn("Is Anonymization Key", AlfaValueType.String);
      ds.AddColumn("In Unique Index", AlfaValueType.String);
      ds.AddColumn("Has Validator", AlfaValueType.String);
      ds.AddColumn("Anonymization Type", AlfaValueType.String);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo(Tr.Translate("Property Name"), 0);
      ds.Info.CreateColInfo(Tr.Translate("Property Type"), 1);
      ds.Info.CreateColInfo(Tr.Translate("Is Mandatory"), 2);
      ds.Info.CreateColInfo(Tr.Translate("Is Anonymization Key"), 3);
      ds.Info.CreateColInfo(Tr.Translate("In Unique Index"), 4);
      ds.Info.CreateColInfo(Tr.Translate("Has Validator"), 5);
      ds.Info.CreateColInfo(Tr.Translate("Anonymization Type"), 6);

      if (aClass != null)
      {
        // Property names configured as anonymization keys for this class; column 3 reports whether
        // each row's property is among them.
        AlfaStrArray classAnonProps = AlfaAnonymizationConfig.GetPropertiesByClass(Cntx, aClass.Name);
        PropertyAnonymizationInfoArray paiArray = new AlfaAnonymizationManager(Cntx.ModelSource).GetClassAnonymizationProperties(aClass);
        for (int i = 0; i < paiArray.Count; i++)
        {
          AlfaProperty prop = aClass.GlobalProperties.Find(paiArray[i].PropName);
          AlfaDataSetRow newRow = ds.AddEmptyRow();
          newRow.Values[0].Set(prop.Name);
          newRow.Values[1].Set(prop.Type.ToString());
          newRow.Values[2].Set(prop.Mandatory.ToString());
          newRow.Values[3].Set(classAnonProps.Contains(prop.Name).ToString());
          bool isPropInUniqueIndex = AlfaAnonymizationManager.IsPropInUniqueIndex(aClass, prop.Name);
          newRow.Values[4].Set(isPropInUniqueIndex.ToString());
          bool hasValidator = !string.IsNullOrEmpty(prop.Validator);
          newRow.Values[5].Set(hasValidator.ToString());
          // The allowed types depend on the property's type, mandatory flag, unique-index
          // membership, validator presence, the key list, the class name and the user-tracking
          // name.
          AlfaStrArray lst = AnonymizationTypeDef.GetAnonRange(prop.Type, prop.Mandatory, prop.Name, isPropInUniqueIndex, hasValidator, classAnonProps, aClass.Name, Cntx.ModelSource.Alias.ServerOptions.UserTrackingName);
          AlfaDataSet range = Cntx.CreateStringDataSet(lst, false, false, false);
          // The stored type is resolved against the allowed list built just above.
          AnonymizationType anType = AnonymizationTypeDef.GetAnonType(lst, paiArray[i].AnonymType.ToString());
          // TECH_NAME employs special handling.
          if (aClass.Name == "Person" && prop.Name == "TECH_NAME" && Cntx.ModelSource.Alias.ServerOptions.UserTrackingName == prop.Name && anType != AnonymizationType.ToBeLeftUnchanged && anType != AnonymizationType.ToBeReplacedByKey)
            anType = AnonymizationType.ToBeLeftUnchanged;
          // For example, a Person class whose TECH_NAME is the user-tracking name and is stored as
          // any other type shows ToBeLeftUnchanged here.
          newRow.Values[6].Set(anType.ToString());
          // A cell info is created only if the row has none. Setting its Range turns the cell into
          // a choice among the allowed types.
          AlfaDataSetCellInfo cellInf = newRow.GetCellInfo(6);
          if (cellInf == null)
            cellInf = newRow.CreateCellInfo(6, false);
          cellInf.Range = range;
        }
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetControlData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The grid is rebuilt on every request, so `ds` always matches the rows most recently
        // shown.
        CreateDataSet();
        ((PageableDataSetBasedPO)anObject).DataSet = ds;
      }
      catch (Exception ex)
      {
        ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public void OnExitView(IAlfaView aView, bool bRes)
    {
      if (bRes)
      {
        try
        {
          // The view's first dataset holds the user's edited values.
          AlfaDataSet drv = ((AlfaView)aView).GetFirstDataSet();
          if (drv != null)
          {
            PropertyAnonymizationInfoArray paiArray = new PropertyAnonymizationInfoArray();
            for (int i = 0; i < drv.Count; i++)
            {
              PropertyAnonymizationInfo pai = new PropertyAnonymizationInfo();
              // The name comes from `ds` at the same index, which relies on both datasets having
              // the same row order and `ds` having at least as many rows.
              string propName = ds.GetString(i, "Property Name");
              pai.PropName = propName;
              string anonymizationType = drv.GetString(i, "Anonymization Type");
              // No allowed list is passed, so the type is resolved from the edited text alone.
              pai.AnonymType = AnonymizationTypeDef.GetAnonType(null, anonymizationType);
              paiArray.Add(pai);
            }
            // The whole array is replaced with the edited rows.
            currentMember.SetValue(baseObj, paiArray);
          }
        }
        catch (Exception ex)
        {
          aView.ErrorState.Set(ex, AppError.Error);
        }
      }
    }
  }
}
