/*
 * Lists the RoleTypeConfig records attached to the class configuration in view, joined with their
 * RoleType for name and reference. Each show property of RoleTypeConfig also becomes a column.
 * OnAddInstance creates one RoleTypeConfig for each picked role type not already listed and links
 * it to the configuration and the role type. It finds the listed roles through the "RoleType"
 * column that OnGetData produces by renaming. OnDetachInstance deletes the config record itself
 * rather than only unlinking it.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
  [AlfaClass(AlfaPresentationObjectHandler.SClassName)]
  public class CONF_RoleTypesDataSet : AlfaSolutionPresentationObject
  {
    public CONF_RoleTypesDataSet() { }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnGetData)]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        ReadDefinition(anObject);

        AlfaStrArray selectFields = new(
          "RoleType.Name," +
          "RoleTypeConfig.PersonAvailable," +
          "RoleTypeConfig.PersonPlurality," +
          "RoleTypeConfig.OrgaUnitAvailable," +
          "RoleTypeConfig.OrgaUnitPlurality," +
          "RoleTypeConfig.AllowDuplicated," +
          "RoleTypeConfig.ManageTransitions," +
          "RoleTypeConfig.RoleTransitioningWorkflow," +
          "RoleTypeConfig.DisableDeletion," +
          "RoleType.RefStr," +
          "RoleTypeConfig.PropertyGroup", "'");

        AlfaStrArray sortFields = new("RoleType.Name", "'");

        // Each show property of RoleTypeConfig is selected as well, so that it can get its own
        // column further down.
        AlfaStrArray props = new(vx.GetClassShowProps("RoleTypeConfig"), ",");
        for (int i = 0; i < props.Count; i++)
          selectFields.Adjoin("RoleTypeConfig." + props[i]);

        AlfaSql sql = new("RoleTypeConfig", selectFields.ToCommaString(), sortFields.ToCommaString());
        // Inner joins drop config rows whose role type or class configuration has no matching
        // record.
        sql.Join = " INNERJOIN RoleType ON RoleTypeConfig.RoleType = RoleType.RefStr INNERJOIN ClassConfiguration ON RoleTypeConfig.ClassConfiguration = ClassConfiguration.RefStr";
        // Only configs belonging to the configuration shown (the base reference) are returned.
        sql.Where = " ClassConfiguration.RefStr = " + anObject.BaseReference.ToSqlString();

        AlfaDataSet ds = Cntx.GetDataSet(sql);
        // The short "RoleType" name matters: OnAddInstance reads that column to find roles that
        // already have a config.
        ds.RenameColumn("RoleType.Name", "Name");
        ds.RenameColumn("RoleType.RefStr", "RoleType");

        // A fresh info object replaces whatever GetDataSet produced, so only the columns described
        // below are set up.
        ds.Info = new AlfaDataSetInfo();
        ds.Info.NavigateOnRow = false;
        ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 60);
        ds.Info.CreateColInfo(SolTr.Translate("Person Available"), ds.GetColIndex("RoleTypeConfig.PersonAvailable"), 20).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Person Plurality"), ds.GetColIndex("RoleTypeConfig.PersonPlurality"), 20).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Organization Available"), ds.GetColIndex("RoleTypeConfig.OrgaUnitAvailable"), 20).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Organization Plurality"), ds.GetColIndex("RoleTypeConfig.OrgaUnitPlurality"), 20).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Allow Duplicated Roles"), ds.GetColIndex("RoleTypeConfig.AllowDuplicated"), 20).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Manage Transitions"), ds.GetColIndex("RoleTypeConfig.ManageTransitions"), 30).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Role Transitioning Workflow"), ds.GetColIndex("RoleTypeConfig.RoleTransitioningWorkflow"), 50).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Disable Deletion"), ds.GetColIndex("RoleTypeConfig.DisableDeletion"), 50).Alignment = HorizontalAlignment.Center;
        ds.Info.CreateColInfo(SolTr.Translate("Associated PropertyGroup"), ds.GetColIndex("RoleTypeConfig.PropertyGroup"), 50).Alignment = HorizontalAlignment.Center;

        // Extra property columns use the raw property name as caption and no explicit width.
        for (int i = 0; i < props.Count; i++)
          ds.Info.CreateColInfo(props[i], ds.GetColIndex("RoleTypeConfig." + props[i]));

        anObject.DataSet = ds;

        // Multi-configuration categories are applied only when that manager is active and RoleType
        // has design info.
        if (Cntx.ModelSource.MultiConfigManager.Active && Cntx.HasClassDesignInfo("RoleType"))
        {
          anObject.SetMultiConfigCategoriesToButtons(["Edit", "Delete", "Detach"]);
          anObject.SetMultiConfigCategoriesToDataSet("RoleType");
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }

    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        AlfaRefArray newRolesRefs = new(anInfo.RefBlock);
        // An empty pick does nothing.
        if (newRolesRefs.Count == 0)
          return;

        AlfaRefArray existingRolesRefs = new();
        // With no dataset or no rows, nothing counts as existing and every picked role gets a
        // config.
        if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet) == false)
          existingRolesRefs = anObject.DataSet.GetColumnRefArray("RoleType");

        // For example, picking roles A and B while B is already listed leaves only A, so B never
        // gets a second config for the same configuration.
        AlfaRefArray rolesToAdd = newRolesRefs.Difference(existingRolesRefs);
        AlfaReference configRef = anObject.BaseReference;
        
        for (int i = 0; i < rolesToAdd.Count; i++)
        {
          AlfaReference roleRef = rolesToAdd[i];
          // Each config is linked to both the configuration and the role type, which is what the
          // join in OnGetData needs to show it.
          var roleTypeConfig = Cntx.CreateInstance("RoleTypeConfig");
          Cntx.AddRelation(roleTypeConfig.Reference, "ClassConfiguration", configRef);
          Cntx.AddRelation(roleTypeConfig.Reference, "RoleType", roleRef);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
    [AlfaMethod(AlfaPresentationObjectHandler.SClassName, AlfaPresentationObjectHandler.MOnDetachInstance)]
    public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Runs only when a dataset has been loaded, and then deletes the detached instance
        // outright.
        if (anObject.DataSet != null)
        {
          Cntx.DeleteInstance(anInfo.Reference);
        }
      }
      catch (Exception ex)
      {
        anObject.ErrorState.Set(ex, AppError.Error);
      }
    }
  }
}
