/*
 * Builds a two-level tree of the monitors owned by one person and lets the user move monitor
 * ownership to another reference. OnGetData runs one query per monitor class (activity,
 * inactivity, date), each with the same columns and sort. It hangs the rows of each query under a
 * translated header row. OnAddInstance then adds an Owner relation for the selected rows or for
 * every row of that tree.
 */
namespace ITPlanSolution
{
	#region Using block
	using System;
	using System.Data;
	using AlfaCore;
	using ZendeLin;
	using ObdaLix;
	using QuanoLix;
	using PrideRen;
	#endregion
	#region USER_Monitors class declaration
	[AlfaClass("PresentationObjectHandler")]
	public class USER_Monitors : AlfaExecutable
	{
		#region Constructor
		public USER_Monitors() : base()
		{}
    #endregion
    #region GetPersonRef Method
    /// <summary>
    /// The person defaults to the presentation object's base reference; because the method is
    /// virtual, a subclass can supply a different one.
    /// </summary>
    protected virtual AlfaReference GetPersonRef(AlfaPresentationDataSet anObject)
    {
      return anObject.BaseReference;
    }
    #endregion
    #region OnGetData handler for the object: Default.Presentation : USER_Monitors.css : Monitors
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public void OnGetData(AlfaPresentationDataSet anObject)
		{
      try
      {
        anObject.DataSet = null;

        AlfaSql s = null;
        string wh = "";

        AlfaDataSet ds1 = null;
        AlfaDataSet ds = null;
        AlfaDataSetRow row = null;
        AlfaReference personRef = GetPersonRef(anObject);

        string showPropsArr = "Name,StartDate,EndDate,Frequency,Status";
        string sortPropsArr = "StartDate";

        // OBJECT ACTIVITY MONITOR
        s = new AlfaSql("ObjectActivityMonitor", showPropsArr, sortPropsArr);
        // An empty person reference matches monitors with no owner. Otherwise the filter keeps
        // monitors whose Owner contains that reference.
        wh = "Owner " + (personRef.IsEmpty ? "IS NULL" : "Contains " + personRef.ToSqlString());
        s.Where = wh;
        s.AutoDSInfo = true;
        ds1 = Cntx.GetDataSet(s);
        // Only the first query asks for column info, and its result gives the tree its layout
        // through CreateEmptyCopy. That is why the other two queries use the same property lists.
        if (ds1.Info == null)
        {
          ds1.CreateDefaultInfo(); //To solve Column Headers
        }

        ds = ds1.CreateEmptyCopy(true);
        // Each group is an empty row whose Name holds the translated heading. The fetched rows are
        // attached as its children and marked with category MON.
        row = ds.AddEmptyRow();
        ds.SetValue(row, "Name", SolTr.Translate("Activity Monitors"));
        row.AddRows(ds1.Rows);
        foreach (AlfaDataSetRow r in ds1.Rows)
        {
          r.Category = "MON";
        }

        // OBJECT INACTIVITY MONITOR
        s = new AlfaSql("ObjectInactivityMonitor", showPropsArr, sortPropsArr);
        wh = "Owner " + (personRef.IsEmpty ? "IS NULL" : "Contains " + personRef.ToSqlString());
        s.Where = wh;
        ds1 = Cntx.GetDataSet(s);
        
        row = ds.AddEmptyRow();
        ds.SetValue(row, "Name", SolTr.Translate("Inactivity Monitors"));
        row.AddRows(ds1.Rows);
        foreach (AlfaDataSetRow r in ds1.Rows)
        {
          r.Category = "MON";
        }

        // OBJECT DATE MONITOR
        s = new AlfaSql("ObjectDateMonitor", showPropsArr, sortPropsArr);
        wh = "Owner " + (personRef.IsEmpty ? "IS NULL" : "Contains " + personRef.ToSqlString());
        s.Where = wh;
        ds1 = Cntx.GetDataSet(s);

        row = ds.AddEmptyRow();
        ds.SetValue(row, "Name", SolTr.Translate("Date Monitors"));
        row.AddRows(ds1.Rows);
        foreach (AlfaDataSetRow r in ds1.Rows)
        {
          r.Category = "MON";
        }

        //TREE
        ds.IsTree = true;
        ds.Info.TreeLevel = 2;

        anObject.DataSet = ds;
      }
      catch (Exception error)
      {
        anObject.ErrorState.Set(error, AppError.Error);
      }
    }
		#endregion
		#region OnAddInstance handler for the object: Default.Presentation : USER_Monitors.css : Monitors
		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
		{
			try
			{
        // Both actions add an Owner relation from each monitor to the chosen reference. With no
        // dataset nothing runs, and empty references are dropped first.
        if (anObject.DataSet == null)
        {
          return;
        }
        string s = anInfo.Name;
        switch (s)
        {
          case "ChangeOwner":
            {
              AlfaReference aToRef = anInfo.Reference;
              AlfaRefArray refs = anObject.GetSelection(); // The list of references to items selected by an user are accessed here.
              refs.RemoveEmpty();
              if (refs.Count == 0)
              {
                return;
              }
              for(int i = 0; i < refs.Count; i++)
              {
                Cntx.AddRelation(refs[i], "Owner", aToRef);
              }

            }
            break;
          case "ChangeOwnerAll":
            {
              AlfaReference aToRef = anInfo.Reference;
              // ChangeOwnerAll takes references from every dataset row instead of the selection.
              AlfaRefArray refs = anObject.DataSet.GetRowsReferences(); // The list of references to all listed items are accessed here.
              refs.RemoveEmpty();
              if (refs.Count == 0)
              {
                return;
              }
              for (int i = 0; i < refs.Count; i++)
              {
                Cntx.AddRelation(refs[i], "Owner", aToRef);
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
  }
  #endregion
}
