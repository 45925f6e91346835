/*
 * Lets the user edit the colours of objects passed in through the view global ObjectColorDataSet,
 * and on a confirmed exit writes the changed colours back to the database. Each object row becomes
 * a Color attribute in attrBox, keyed by its reference string. An attribute data set built from
 * these attributes, plus an AssignedColor column, is shown in a presentation. On each presentation
 * refresh, pending edits are saved into attrBox, copied back into the object rows, and the
 * attribute set is rebuilt. The exception is right after a copy or delete action, when
 * bGetObjectData skips one rebuild so the action's changes stay visible.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass("EditorHandler")]
  public class ObjectColorGroupEditorHandler : AlfaExecutable
  { 
    AttributeManager am;
    AlfaDataSet dsObjects;
    AlfaDataSet dsAttributes;
    AttributeBox attrBox = new AttributeBox();
    /// <summary>
    /// The copy and delete actions clear this flag so the next refresh reuses the edited
    /// dsAttributes instead of rebuilding it. The refresh then sets it back to true.
    /// </summary>
    bool bGetObjectData = true;

    public ObjectColorGroupEditorHandler()
    {
    }

    [AlfaMethod("EditorHandler", "OnEnterView")]
    public virtual void OnEnterView(IAlfaView aView)
    {
      try
      {
        am = new AttributeManager(Cntx);
        dsObjects = (AlfaDataSet) aView.Globals["ObjectColorDataSet"];
        if (dsObjects == null)
          throw new AlfaSolutionException( SolTr.Translate("Cannot find the global variable ObjectColorDataSet.") );
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    [AlfaMethod("EditorHandler", "OnGetPresentationData")]
    public virtual void OnGetObjectColors(AlfaPresentationDataSet anObject)
    {
      try
      {
        if ( bGetObjectData )
        {
          // On the first refresh dsAttributes is still null, so nothing is saved and the attribute
          // values come straight from the object rows.
          if (dsAttributes != null)
          {

            // The grid's data set and attrBox.Values go to the attribute manager before
            // UpdateDSObjects copies those values into the object rows.
            am.SaveChanges(AlfaReference.Empty, dsAttributes, attrBox.Values, false);
            UpdateDSObjects();
          }
          CreateAttrValues();
          CreateAttributeDataSet();
        }
        bGetObjectData = true;
        anObject.DataSet = dsAttributes;
        AlfaButton button = null;
        button = anObject.FindButtonByName("Export");
        if (button != null)
        {
          button.Visible = false;
        }
        button = anObject.FindButtonByName("DS_RenderMode");
        if (button != null)
        {
          button.Visible = false;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
        anObject.CaptionBarString = e.Message;
      }
    }

    [AlfaMethod("EditorHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaAttributeDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        if (dsObjects == null)
          return;
        string name = anInfo.Name;
        switch (name)
        {
          // Copies each selected row's AssignedColor into its ValueImage colour cell.
          case "CopyColors":
            for (int i = 0; i < dsAttributes.Count; i++)
            {
              AlfaDataSetRow row = dsAttributes[i];
              if (!row.IsSelected)
                continue;
              string color = dsAttributes.GetString(i, "AssignedColor");
              dsAttributes.SetValue(
                row, "ValueImage", color);
              bGetObjectData = false;
            }
            break;
          // Empties the ValueImage cell of each selected row. bGetObjectData is cleared for every
          // selected row, including rows whose cell was already empty.
          case "DeleteColors":
            for (int i = 0; i < dsAttributes.Count; i++)
            {
              AlfaDataSetRow row = dsAttributes[i];
              if (!row.IsSelected)
                continue;
              if (dsAttributes.GetString(i, "ValueImage") != "")
              {
                dsAttributes.SetValue(
                  row, "ValueImage", "");
              }
              bGetObjectData = false;
            }
            break;
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e, AppError.Error);
        return;
      }
    }

    [AlfaMethod("EditorHandler", "OnButtonClick")]
    public virtual void OnClickCopyColors(IAlfaView aView, IAlfaControl aBtn)
    {
    }

    [AlfaMethod("EditorHandler", "OnExitView")]
    public virtual void OnExitView(IAlfaView aView, bool bRes)
    {
      if (!bRes)
        return;
      try
      {
        if (dsObjects == null)
          return;
        // Final save: grid edits go into attrBox and then into dsObjects, and each row whose Color
        // now differs is marked Changed.
        am.SaveChanges(AlfaReference.Empty, dsAttributes, attrBox.Values, false);
        UpdateDSObjects();
        for (int i = 0; i < dsObjects.Count; i++)
        {
          if (dsObjects[i].Changed)
          {
            AlfaReference instRef = dsObjects[i].Reference;
            string className = Cntx.GetClassName(instRef);
            // Rows whose reference resolves to an empty class name are skipped.
            if (className == "")
              continue;
            string color = dsObjects.GetString(i, "Color");

            AlfaUpdateSql update = new AlfaObjectUpdateSql(className, instRef);
            // Single quotes in the colour are doubled because it is placed inside an N'' literal.
            // A null colour is written as an empty string.
            update.Update = " Color = N'" + (color ?? "").Replace("'", "''") + "'";
            Cntx.ModelSource.ExecuteCommandSql(update);
            Cntx.ModelSource.Solution.ObjectColorMap.RemoveObjectColor(instRef);
          }
        }
      }
      catch (Exception e)
      {
        aView.ErrorState.Set(e, AppError.Error);
      }
    }

    /// <summary>
    /// Rebuilds attrBox from scratch with one Color attribute per object row, in row order, each
    /// captioned with the object name, with an empty default and the row's Color as its value. This
    /// shared order is what lets UpdateDSObjects and CreateAttributeDataSet match rows by index.
    /// </summary>
    void CreateAttrValues()
    {
      attrBox.Defs.Clear();
      attrBox.Values.Clear();
      if (dsObjects == null)
        return;
      for ( int i = 0; i < dsObjects.Count; i++ )
      { 
        AlfaReference objectRef = dsObjects[i].Reference;
        string objectName = dsObjects.GetString(i, "Name");
        string objectColor = dsObjects.GetString(i, "Color");
        string objectAssignedColor = dsObjects.GetString(i, "AssignedColor");
        AttributeDef attrDef = new AttributeDef(objectRef.ToRefString(), AttributeType.Color);
        attrDef.SetTrCaption(objectName);
        attrDef.DefValue = "";
        attrBox.Defs.Add(attrDef);
        AttributeValue attrVal = new AttributeValue(attrDef);
        attrVal.TextValue = objectColor;
        attrBox.Values.Add(attrVal);
      }
    }

    /// <summary>
    /// Copies values back by position, so value i belongs to object row i. Only rows whose Color
    /// actually differs are updated and flagged Changed, so OnExitView writes just those.
    /// </summary>
    void UpdateDSObjects()
    {
      if (dsObjects == null)
        return;
      for (int i = 0; i < attrBox.Values.Count; i++)
      {
        string valString = attrBox.Values[i].TextValue;
        string colColor = dsObjects.GetString(i, "Color");
        if (valString != colColor)
        {
          dsObjects.SetValue(i, "Color", valString);
          dsObjects[i].Changed = true;
        }
      }
    }

    /// <summary>
    /// Builds the grid from attrBox.Values and fills the added AssignedColor column by index from
    /// the object rows. This relies on the attribute set having one row per object, in the same
    /// order.
    /// </summary>
    void CreateAttributeDataSet()
    {
      if (dsObjects == null)
        return;
      dsAttributes = am.CreateAttributesDataSet(attrBox.Values, false);
      dsAttributes.AddColumn("AssignedColor", AlfaValueType.Color, false);

      for (int i = 0; i < dsObjects.Count; i++)
      {
        string asColor = dsObjects.GetString(i, "AssignedColor");
        dsAttributes.SetValue(i, "AssignedColor", asColor);
      }

      // Three columns are shown: Caption with width 60, ValueImage with 20, and AssignedColor with
      // 30, the last displayed as text.
      AlfaDataSetInfo dsInfo = new AlfaDataSetInfo();
      dsInfo.CreateColInfo(Tr.Translate("Name"), dsAttributes.GetColIndex("Caption"), 60);
      dsInfo.CreateColInfo(SolTr.Translate("Color"), dsAttributes.GetColIndex("ValueImage"), 20);
      dsInfo.CreateColInfo(Tr.Translate("Assigned Color"), dsAttributes.GetColIndex("AssignedColor"), 30).SubType = AlfaDataSetColSubType.Text;
      dsAttributes.Info = dsInfo;
      dsAttributes.IsTree = false;
    }
  }
}
