namespace ITPlanSolution
{
	#region Using block
	using System;
	using System.Linq;
	using System.Collections.Generic;
	using System.Data;
	using AlfaCore;
	using ZendeLin;
	using ObdaLix;
	using QuanoLix;
	using PrideRen;
	#endregion
	#region USER_Dashboards class declaration
	/// <summary>
	/// Presentation handler for the user's dashboard list; rows are BookmarkDiagram instances owned
	/// by the screen's base reference.
	/// </summary>
	[AlfaClass("PresentationObjectHandler")]
	public class USER_Dashboards : AlfaExecutable
	{
		#region Constructor
		public USER_Dashboards() : base()
		{}
		#endregion
		#region OnGetData handler for the object: Default.Presentation : USER_Dashboards.css : Dashboards
		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
        // Only NAME is shown and sorted; the owner filter below limits the list to dashboards of
        // the person this screen is opened for.
        AlfaSql s = new AlfaSql("BookmarkDiagram", "NAME", "NAME");
        s.Where = "Owner = " + anObject.BaseReference.ToSqlString();
        AlfaDataSet ds = Cntx.GetDataSet(s);
        anObject.DataSet = ds;
        // With no dashboards every bulk action under EditMenuGroup is disabled, so the add and
        // execute handlers are normally not reached with an empty list.
        if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
        {
          //There are no dashboards to substitute, disable buttons relevant for this operations
          AlfaButton editMenuGroup = anObject.FindButtonByName("EditMenuGroup");
          if (editMenuGroup != null)
          {
            AlfaButtonArray menuButtonsArr = new AlfaButtonArray();
            editMenuGroup.GetAllChildren(menuButtonsArr);
            // The group button itself is collected by GetAllChildren and taken out here so the
            // menu stays enabled and only its entries are greyed out.
            menuButtonsArr.Remove(editMenuGroup);
            for (int i = 0; i < menuButtonsArr.Count; i++)
            {
              menuButtonsArr[i].Enabled = false;
            }
          }
        }
      }
			catch (Exception error)
			{
				// Any failure is reported on the presentation object rather than thrown, so the
				// screen shows the error instead of breaking.
				anObject.ErrorState.Set(error, AppError.Error);
			}
		}
		#endregion
		#region OnAddInstance handler for the object: Default.Presentation : USER_Dashboards.css : Dashboards
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
        string s = anInfo.Name;
        switch (s)
        {
          // Selection may contain empty references, for example from blank rows; they are stripped
          // before deciding whether there is anything to do.
          case "SubstituteOwner":
            {
              // When activity <b>Substitute Owner</b> is executed all selected dashboards will change ownership to selected <b>Other User</b>
              AlfaRefArray refs = anObject.DataSet.Selection; // The list of references to dashboards selected by an user are accessed here.
              refs.RemoveEmpty();
              if (refs.Count == 0)
              {
                return;
              }
              UpdateDashboardOwner(refs, anInfo.Reference); // The ownership of selected dashboards will be substituted to the selected new owner.
            }
            break;
          // Takes every listed row, not only the selected ones; the list is already limited to the
          // current owner, so this hands over all of that owner's dashboards.
          case "SubstituteAllOwners":
            {
              if (AlfaDataSet.IsNullOrEmpty(anObject.DataSet))
              {
                return;
              }
              AlfaRefArray refs = anObject.DataSet.GetRowsReferences(); // The list of references to dashboards managed by currentU user are accessed here.
                              
              UpdateDashboardOwner(refs, anInfo.Reference); // The ownership of listed dashboards will be substituted to the selected new owner.
            }
            break;
        }
      }
			catch (Exception error)
			{
				anObject.ErrorState.Set(error, AppError.Error);
			}
		}
		#endregion
		#region OnExecuteAction handler for the object: Default.Presentation : USER_Dashboards.css : Dashboards
		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
        string s = anInfo.Name;
        switch (s)
        {
          // Deletes one instance per call; if a deletion throws, the earlier ones stay deleted and
          // the rest are skipped.
          case "RemoveDashboard":
            {
              // When activity <b>Remove Dashboard</b> is executed all selected dashboards will be deleted.
              AlfaRefArray refs = anObject.GetSelection(); // The list of references to dashboards selected by an user are accessed here.
              refs.RemoveEmpty();
              if (refs.Count == 0)
              {
                return;
              }
              for (int i = 0; i < refs.Count; i++)
              {
                Cntx.DeleteInstance(refs[i]); // Selected dashboards are deleted here.
              }
            }
            break;
          case "RemoveAllDashboards":
            {
              // The cast assumes this handler is only bound to a dataset presentation object; any
              // other object type throws and is reported as a severe error.
              AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
              if (AlfaDataSet.IsNullOrEmpty(ds))
              {
                return;
              }
              AlfaRefArray refs = ds.GetRowsReferences();
              if (refs.Count == 0)
              {
                return;
              }
              for(int i = 0; i < refs.Count; i++)
              {
                Cntx.DeleteInstance(refs[i]); // Listed dashboards are deleted here.
              }
            }
            break;
        }
      }
			catch (Exception error)
			{
				anObject.ErrorState.Set(error, AppError.Error);
			}
		}
		#endregion
    #region Method UpdateDashboardOwner
    /// <summary>
    /// Changes the owner of the dashboards in one update statement and then moves their shortcuts,
    /// so the shortcuts follow the same new owner.
    /// </summary>
    private void UpdateDashboardOwner(AlfaRefArray dRefs, AlfaReference aNewOwner)
    {
      AlfaUpdateSql updSql = new AlfaUpdateSql("BookmarkDiagram");
      updSql.Update = " Owner = " + aNewOwner.ToSqlString();
      // All references go into one IN list; unlike the shortcut update there is no batching here,
      // so the statement grows with the selection size.
      updSql.Where = " REFSTR IN " + dRefs.ToString_AQL();
      Cntx.ModelSource.ExecuteCommandSql(updSql);
      // The same needs to be applied on the corresponding Shortcuts:
      UpdateBookmarkOwner(dRefs, aNewOwner);
    }
    #endregion
    #region Method UpdateBookmarkOwner
    /// <summary>
    /// Finds shortcuts linked from the given dashboards through the SEMOBJECTS relation and
    /// reassigns them to the new owner.
    /// </summary>
    private void UpdateBookmarkOwner(AlfaRefArray dRefs, AlfaReference aNewOwner)
    {
      string selSql = string.Format("SELECT FROMREF, TOREF FROM RELATIONS WHERE FROMREF IN {0} AND PROPERTY = 'SEMOBJECTS'", dRefs.ToString_NativeSql());
      AlfaRefArray shortRefs = Cntx.ModelSource.GetDataSetSql(selSql).GetColumnRefArray("TOREF"); // The list of references to shortcuts collected for dashboards selected by an user are accessed here.
      int anIndex = Cntx.GetClassId("ALFA_SHORTCUT");
      // SEMOBJECTS targets can be other diagrams as well as shortcuts; only ALFA_SHORTCUT
      // instances are kept so the update touches the right table.
      shortRefs = shortRefs.GetArrayIfClass(anIndex, true); // All diagram references (dashboards) will be filtered out from the returned collection accessed by 'SEMOBJECTS' property from the returned collection.
      if (shortRefs.Count == 0)
      {
        return;
      }
      // Updates run in chunks of 500 references to keep each IN list bounded; for example 1,234
      // shortcuts give three statements with 500, 500 and 234 entries.
      int step = 500;// Number of references to be processed in an update sentence
      int start = 0;
      while (start < shortRefs.Count)
      {
        AlfaRefArray ids = new AlfaRefArray();
        for (int i = start; i < shortRefs.Count && i < start + step; i++)
        {
          ids.Add(shortRefs[i]);
        }
        AlfaUpdateSql updSql = new AlfaUpdateSql("ALFA_SHORTCUT");
        // BELONGSTO is cleared along with setting USER, so a moved shortcut no longer stays
        // attached to its previous container.
        updSql.Update = string.Format(" USER = {0}, BELONGSTO = NULL", aNewOwner.ToSqlString());
        updSql.Where = " REFSTR IN " + ids.ToString_AQL();
        Cntx.ModelSource.ExecuteCommandSql(updSql); // The ownership of listed dashboard shortcuts will be substituted to the selected new owner.
        start += step;
      }
    }
    #endregion
  }
	#endregion
}
