/*
 * Edits whether automated translation is enabled for each property of a class selected in a
 * property grid. It follows the same sequence as the anonymization editor: OnEnterView records the
 * descriptor, the member and the class. The data handler lists one row per property reported by
 * GetClassAutoTrProperties, with a True/False dropdown in the third column. On a confirmed exit,
 * each edited row becomes a name and flag pair, and the array is written back through the recorded
 * member.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ZendeLin
{
  [AlfaClass("EditorHandler")]
  public class PropGridPropAutoTrInfoHandler : AlfaExecutable
  {
    private AlfaObjDescriptor baseObj;
    private AlfaMemberDescriptor currentMember;
    private AlfaDataSet ds;

    /// <summary>
    /// Null when the selected object is not an AlfaClass; CreateDataSet then produces headers
    /// without rows.
    /// </summary>
    private AlfaClass aClass;

    public PropGridPropAutoTrInfoHandler() { }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public void OnEnterView(IAlfaView aView)
    {
      try
      {
        AlfaPresentationPropertyGrid pgProps = aView.Activator as AlfaPresentationPropertyGrid;
        baseObj = (AlfaObjDescriptor)pgProps.SelectedObject;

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
    /// <summary>
    /// Gets the class's candidate properties from InitAutoTrProperties, merges them into the
    /// class's PropertyAutomatedTranslation array with UpdateArray, and returns that array.
    /// </summary>
    public PropertyAutoTrInfoArray GetClassAutoTrProperties(AlfaClass aClass)
    {
      AlfaPropertyArray classAutoTrProperties = aClass.InitAutoTrProperties();
      PropertyAutoTrInfoArray classPropertyAutomatedTranslation = aClass.PropertyAutomatedTranslation;
      classPropertyAutomatedTranslation.UpdateArray(classAutoTrProperties, aClass);
      return classPropertyAutomatedTranslation;
    }

    private void CreateDataSet()
    {
      // Column keys stay in English for the GetString lookups in OnExitView; only the titles in
      // Info are translated.
      ds = new AlfaDataSet("", "");
      ds.AddColumn("Property Name", AlfaValueType.String);
      ds.AddColumn("Type", AlfaValueType.String);
      ds.AddColumn("Automated Translation Enabled", AlfaValueType.String);
      ds.Info = new AlfaDataSetInfo();
      ds.Info.CreateColInfo(Tr.Translate("Property Name"), 0);
      ds.Info.CreateColInfo(Tr.Translate("Property Type"), 1);
      ds.Info.CreateColInfo(Tr.Translate("Automated Translation Enabled"), 2);

      if (aClass != null)
      {
        PropertyAutoTrInfoArray paiArray = GetClassAutoTrProperties(aClass);
        for (int i = 0; i < paiArray.Count; i++)
        {
          AlfaProperty prop = aClass.GlobalProperties.Find(paiArray[i].PropName);
          AlfaDataSetRow newRow = ds.AddEmptyRow();
          newRow.Values[0].Set(prop.Name);
          newRow.Values[1].Set(prop.Type.ToString());
          // The choices "True" and "False" match bool.ToString output, so the stored value selects
          // an existing choice and bool.TryParse can read it back.
          AlfaStrArray lst = new AlfaStrArray();
          lst.Add("True");
          lst.Add("False");
          AlfaDataSet range = Cntx.CreateStringDataSet(lst, false, false, false);
          string strAutoTrVal = paiArray[i].AutoTranslate.ToString();
          newRow.Values[2].Set(strAutoTrVal);
          // A cell info is created only if the row has none; its Range makes the cell a two-way
          // choice.
          AlfaDataSetCellInfo cellInf = newRow.GetCellInfo(2);
          if (cellInf == null)
            cellInf = newRow.CreateCellInfo(2, false);
          cellInf.Range = range;
        }
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public void OnGetControlData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The grid is rebuilt on every request, so `ds` matches the rows most recently shown.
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
            PropertyAutoTrInfoArray paiArray = new PropertyAutoTrInfoArray();
            for (int i = 0; i < drv.Count; i++)
            {
              PropertyAutoTrInfo pai = new PropertyAutoTrInfo();
              // The name is read from `ds` at the same index, so both datasets must list the rows
              // in the same order.
              string propName = ds.GetString(i, "Property Name");
              pai.PropName = propName;
              string autoTrStrVal = drv.GetString(i, "Automated Translation Enabled");
              // bool.TryParse sets its output to false when parsing fails, so this initial true is
              // overwritten; text such as "" or "yes" saves false.
              bool autoTrVal = true;
              bool.TryParse(autoTrStrVal, out autoTrVal);
              pai.AutoTranslate = autoTrVal;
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
