/*
 * Backs the admin list of UI themes. OnGetData loads the visible themes and marks which ones
 * customers may configure. It also enables or disables the two buttons that switch the
 * non-customer themes on or off. OnDuplicateInstance handles "CreateAsCopy" by cloning a theme and
 * its style attribute values. OnExecuteAction runs direct SQL updates for the default and
 * activation actions. Both OnExecuteAction and the delete handler report the change through
 * NotifyThemesChanged. The three handlers that catch exceptions record them in the presentation
 * object's error state instead of rethrowing.
 */
using System;
using System.Linq;

using AlfaCore;
using QuanoLix;
using PrideRen;
using AlfaCore.UIThemes;
using Microsoft.Extensions.DependencyInjection;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ADMIN_CustomerThemes : AlfaExecutable
  {
    public ADMIN_CustomerThemes() : base()
    {
    }

    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public virtual void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // The column order of this query matters, because the caption loop below assigns column
        // info by index.
        AlfaSql sql = new AlfaSql("ALFA_UI_THEME", "NAME,CAPTION,ISACTIVE,ISDEFAULT,ISCUSTOMERCONFIGURABLE");
        // Only themes whose VISIBILITY equals the enum name of Visibility.Visible are listed.
        sql.Where = "(AND VISIBILITY = '" + Visibility.Visible.ToString() + "')";
        AlfaDataSet list = Cntx.ModelSource.GetDataSet(sql);

        // The data set gets fresh info with one column entry per queried column, at the same
        // index. Each entry's caption is the translated caption of the matching class property.
        list.Info = new AlfaDataSetInfo();
        AlfaClass cls = Cntx.ModelSource.FindClassByName("ALFA_UI_THEME");
        for (int aCol = 0; aCol < list.Columns.Count; ++aCol)
        {
          AlfaProperty prop = cls.GlobalProperties.Find(list.Columns[aCol]);
          list.Info.CreateColInfo(Tr.TranslateMM(cls.GetPropertyCaption(list.Columns[aCol])), aCol);
        }

        // Rows that are not customer-configurable are made non-navigable. From here on,
        // CanNavigate == false marks a non-customer theme. Configurable rows get the "Custom"
        // category instead.
        for (int aRow = 0; aRow < list.Count; ++aRow)
        {
          if (list.GetBool(aRow, "ISCUSTOMERCONFIGURABLE"))
          {
            list[aRow].AddCategory("Custom");
          }
          else
          {
            list[aRow].CanNavigate = false;
          }
        }

        // Deactivate is enabled only when at least one non-customer row is active. For example, if
        // every non-customer theme has ISACTIVE false, only Activate is enabled.
        int act = list.GetColIndex("ISACTIVE");
        if (list.Rows.Enumerate().Where(r => !r.CanNavigate).Any(r => r.GetBool(act)))
        {
          anObject.Buttons.FindByName("DeactivateNonCustomerThemes").Enabled = true;
          anObject.Buttons.FindByName("ActivateNonCustomerThemes").Enabled = false;
        }
        else
        {
          anObject.Buttons.FindByName("DeactivateNonCustomerThemes").Enabled = false;
          anObject.Buttons.FindByName("ActivateNonCustomerThemes").Enabled = true;
        }

        // The data set is assigned only after all steps succeed. On an exception the error state
        // is set instead.
        anObject.DataSet = list;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);
      }
    }

    [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
    public virtual void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
    {
      string cls = Cntx.GetClassName(aSrcRef);
      try
      {
        // Only "CreateAsCopy" on ALFA_UI_THEME is handled. Any other action or class passes
        // through unchanged.
        if (anInfo.Name == "CreateAsCopy" && cls == "ALFA_UI_THEME")
        {
          AlfaInstance srcInstance = Cntx.GetInstance(aSrcRef);
          if (srcInstance == null)
            throw new AlfaSolutionException(SolTr.Translate("The object cannot be found."));
          var modelSource = Cntx.ModelSource;
          // An instance already supplied on anInfo is reused; otherwise a new instance of the
          // source's class is created. Storing it back on anInfo hands it to the caller.
          AlfaInstance newInstance = anInfo.Instance ?? Cntx.CreateInstance(srcInstance.Class.Name);
          anInfo.Instance = newInstance;
          // Only CAPTION and COMMENT are copied. The flags set next force every copy to be
          // customer-configurable, inactive, non-default, public and visible, whatever the source
          // had.
          modelSource.CopyInstance(srcInstance, newInstance, "CAPTION,COMMENT");
          newInstance.PutValue("ISCUSTOMERCONFIGURABLE", true);
          newInstance.PutValue("ISACTIVE", false);
          newInstance.PutValue("ISDEFAULT", false);
          newInstance.PutValue("ACCESSIBILITY", AlfaAccessibility.Public.ToString());
          newInstance.PutValue("VISIBILITY", Visibility.Visible.ToString());
          // The copy's name gets "_Copy" appended, so "Dark" becomes "Dark_Copy". If the source
          // NAME is undefined, the copy's NAME is left unset.
          AlfaStrValue nameVal = srcInstance.GetStrValue("NAME");
          if (nameVal != null && nameVal.Defined())
          {
            string newName = nameVal.Datum + "_Copy";
            newInstance.PutValue("NAME", newName);
          }

          // Style values are copied only when the ALFA_UI_STYLEATTRIBUTEVALUE class exists in the
          // model.
          AlfaClass alfaUIStyleAttributeValueClass = modelSource.FindClassByName("ALFA_UI_STYLEATTRIBUTEVALUE");
          if (alfaUIStyleAttributeValueClass != null)
          {
            // Each row's REFSTR points at one style attribute value of the source theme. A new
            // value is created with the same STYLEATTRIBUTE and VALUE and linked to the new theme
            // through THEME.
            AlfaDataSet tsStyleattribs = UIThemeUtility.GetStyleAttributeValue(Cntx, srcInstance.Reference);
            for (int r = 0; r < tsStyleattribs.Count; ++r)
            {
              AlfaReference cssAtrValue = tsStyleattribs.GetReference(r, "REFSTR");
              AlfaInstance tsStyle = Cntx.GetInstance(cssAtrValue);
              AlfaInstance tsStyleNew = modelSource.CreateInstance(alfaUIStyleAttributeValueClass);
              modelSource.CopyInstance(tsStyle, tsStyleNew, "STYLEATTRIBUTE,VALUE");
              tsStyleNew.PutValue("THEME", newInstance.Reference);
            }
            // The Tag carries the distinct, non-empty STYLEGROUP references found among the copied
            // rows.
            newInstance.Tag = tsStyleattribs.GetColumnDistinctNonEmptyRefArray("STYLEGROUP");
          }
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);
      }
    }

    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public void OnDeleteTheme(AlfaPresentationObject presentationObject, AlfaActionInfo anInfo)
    {
      // Deleting a theme does nothing here except announce the theme change.
      NotifyThemesChanged();
    }

    [AlfaMethod("ViewHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      // Unknown action names leave this false, so no change is announced for them.
      var changed = false;
      AlfaDatabase DB = Cntx.ModelSource.DB;

      try
      {
        switch (anInfo.Name)
        {
          case "SetAsDefault":
            // Single quotes are doubled so the reference text stays inside the SQL string literal.
            string refStr = anInfo.Reference.ToString().Replace("'", "''");
            // The chosen theme is set to default first, then every other theme is cleared. This
            // leaves at most that one row with ISDEFAULT = 1.
            string sql = "UPDATE ALFA_UI_THEME SET ISDEFAULT = 1 WHERE REFSTR = '" + refStr + "'";
            DB.ExecuteSql(sql);
            sql = "UPDATE ALFA_UI_THEME SET ISDEFAULT = 0 WHERE REFSTR != '" + refStr + "'";
            DB.ExecuteSql(sql);
            changed = true;
            break;
          case "DeactivateNonCustomerThemes":
            // A NULL ISCUSTOMERCONFIGURABLE counts as non-customer, just like 0.
            string sqlDeactivate = "UPDATE ALFA_UI_THEME SET ISACTIVE = 0 WHERE ISCUSTOMERCONFIGURABLE=0 OR ISCUSTOMERCONFIGURABLE IS NULL";
            DB.ExecuteSql(sqlDeactivate);
            changed = true;
            break;
          case "ActivateNonCustomerThemes":
            string sqlActivate = "UPDATE ALFA_UI_THEME SET ISACTIVE = 1 WHERE ISCUSTOMERCONFIGURABLE=0 OR ISCUSTOMERCONFIGURABLE IS NULL";
            DB.ExecuteSql(sqlActivate);
            changed = true;
            break;
        }

        if (changed)
          NotifyThemesChanged();
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);
      }
    }

    /// <summary>
    /// Adds a UI-theme change entry, tagged with the current web session ID, to the
    /// widespread-changes collection. The collection comes from the service provider.
    /// GetRequiredService throws if no such service is registered. In OnExecuteAction that error is
    /// caught; in OnDeleteTheme nothing catches it.
    /// </summary>
    private void NotifyThemesChanged()
    {
      var modelSource = Cntx.ModelSource;
      modelSource.ServiceProvider.GetRequiredService<AlfaCore.Infrastructure.WidspreadChanges.IWidespreadChangesCollection>().Add(
        new AlfaCore.Infrastructure.WidspreadChanges.WideSpreadChangeUIThemes(modelSource.WebSessionID));
    }
  }
}
