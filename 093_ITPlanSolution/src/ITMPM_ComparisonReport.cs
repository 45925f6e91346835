/*
 * Builds a tree that compares the business-support records of two chosen objects inside an IT
 * master plan map or IT strategy map, and handles deleting and copying rows in that tree.
 * OnGetData reads the two compared references and a time flag from the context. It queries the
 * support rows of each object and keeps only those whose X and Y objects belong to the map. It
 * then splits the rows into a group of common pairs and one group unique to each object. The
 * compared references are kept in fields, so OnExecuteAction swaps them using whatever OnGetData
 * last stored. Each handler catches exceptions and records them on the presentation object's error
 * state.
 */
using System;
using System.Diagnostics;
using QuanoLix;
using PrideRen;
using AlfaCore;
using Syncfusion.XlsIO.Implementation;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
  public class ITMPM_ComparisonReport : AlfaExecutable
  {
    /// <summary>
    /// OnGetData assigns both fields before any early return, so they may hold new values even when
    /// no data set is built. They stay Empty until OnGetData has run.
    /// </summary>
    AlfaReference compRef1 = AlfaReference.Empty;
    AlfaReference compRef2 = AlfaReference.Empty;
    
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
      try
      {
        // Clearing the result first means an early return or an exception leaves the presentation
        // with no data instead of the previous tree.
        anObject.DataSet = null;
        AlfaReference cntxRef = anObject.BaseReference;
        string cntxClass = Cntx.GetClassName(cntxRef);
        compRef1 = Cntx.GetRefValue(anObject.ContextReference, "Object1");
        compRef2 = Cntx.GetRefValue(anObject.ContextReference, "Object2");
        bool considerTime = Cntx.GetBoolValue(anObject.ContextReference, "ConsiderTime");
        // Both compared objects must be chosen; otherwise the method returns and DataSet stays
        // null.
        if (compRef1.IsEmpty || compRef2.IsEmpty)
          return;
        string compClass = Cntx.GetClassName(compRef1);
        string yObject = "";
        // The four map lists are merged into one pool, so a row passes the filter below when its X
        // and its Y are each found anywhere in the pool, whichever list they came from.
        AlfaRefArray vs = Cntx.GetRefArrayValue(cntxRef, "XObjects1");
        vs.Adjoin(Cntx.GetRefArrayValue(cntxRef, "XObjects2"));
        vs.Adjoin(Cntx.GetRefArrayValue(cntxRef, "YObjects1"));
        vs.Adjoin(Cntx.GetRefArrayValue(cntxRef, "YObjects2"));
        // Only the first object's class is checked. Organization units and market products are
        // matched in the YObject column, and business processes and domains in the XObject column.
        // Any other class leaves yObject empty and the method returns with no data.
        switch (compClass)
        {
          case "OrgaUnit": 
            yObject = "YObject";
            break;
          case "MarketProduct": 
            yObject = "YObject";
            break;
          case "BusinessProcess": 
            yObject = "XObject";
            break;
          case "Domain": 
            yObject = "XObject";
            break;
        }
        if (yObject == "")
          return;
        AlfaDataSet ds1 = null;
        AlfaDataSet ds2 = null;
        // The context class picks the support class and its owner attribute, and the two queries
        // differ only in the compared object. For example, comparing domains in a master plan map
        // uses the filter "(AND ITMasterPlan CONTAINS '<plan>' XObject CONTAINS '<object>')".
        switch (cntxClass)
        {
          case "ITMasterPlanMap":
            AlfaReference imp = Cntx.GetRefValue(cntxRef, "ITMasterPlan");
            ds1 = Cntx.GetDataSet(new AlfaSql("TacticalBusinessSupport", "XObject,YObject,Object,StartDate,EndDate,ObjectState") { Where = "(AND ITMasterPlan CONTAINS '" + imp + "' " + yObject + " CONTAINS '" + compRef1 + "')" });
            ds2 = Cntx.GetDataSet(new AlfaSql("TacticalBusinessSupport", "XObject,YObject,Object,StartDate,EndDate,ObjectState") { Where = "(AND ITMasterPlan CONTAINS '" + imp + "' " + yObject + " CONTAINS '" + compRef2 + "')" });
            break;
          case "ITStrategyMap":
            AlfaReference its = Cntx.GetRefValue(cntxRef, "ITStrategy");
            ds1 = Cntx.GetDataSet(new AlfaSql("StrategicBusinessSupport", "XObject,YObject,Object,StartDate,EndDate,ObjectState") { Where = "(AND ITStrategy CONTAINS '" + its + "' " + yObject + " CONTAINS '" + compRef1 + "')" });
            ds2 = Cntx.GetDataSet(new AlfaSql("StrategicBusinessSupport", "XObject,YObject,Object,StartDate,EndDate,ObjectState") { Where = "(AND ITStrategy CONTAINS '" + its + "' " + yObject + " CONTAINS '" + compRef2 + "')" });
            break;
        }
        // The loop runs backwards so that RemoveAt does not shift the rows still to be visited.
        for (int i = ds1.Count - 1; i >= 0; i--)
          if (!vs.Contains(ds1.GetReference(i, "XObject")) || !vs.Contains(ds1.GetReference(i, "YObject")))
            ds1.Rows.RemoveAt(i);
        for (int i = ds2.Count - 1; i >= 0; i--)
          if (!vs.Contains(ds2.GetReference(i, "XObject")) || !vs.Contains(ds2.GetReference(i, "YObject")))
            ds2.Rows.RemoveAt(i);
        #region Preparation
        // The compared objects are added to the X list only when they are X objects, so their
        // names can be resolved for the group headings.
        AlfaRefArray xObjects = ds1.GetColumnRefArray("XObject");
        xObjects.Adjoin(ds2.GetColumnRefArray("XObject"));
        if (compClass == "BusinessProcess" || compClass == "Domain")
        {
          xObjects.Adjoin(compRef1);
          xObjects.Adjoin(compRef2);
        }
        xObjects.RemoveDuplications();
        xObjects.RemoveEmpty();
        // LevelIDNum is requested only for the call's last argument and is removed right after, so
        // it is not among the remaining columns.
        AlfaDataSet xDets = CommonUtil.GetDataSetEx(Cntx, xObjects, "LevelIDNum,LevelID,Name", "LevelIDNum");
        xDets.RemoveColumn("LevelIDNum");
        AlfaRefArray yObjects = ds1.GetColumnRefArray("YObject");
        yObjects.Adjoin(ds2.GetColumnRefArray("YObject"));
        if (compClass == "OrgaUnit" || compClass == "MarketProduct")
        {
          yObjects.Adjoin(compRef1);
          yObjects.Adjoin(compRef2);
        }
        yObjects.RemoveDuplications();
        yObjects.RemoveEmpty();
        AlfaDataSet yDets = CommonUtil.GetDataSetEx(Cntx, yObjects, "Name", "Name");
        // The Object column holds the application of each support row; their names and versions
        // are loaded once here for every row built below.
        AlfaRefArray appObjects = ds1.GetColumnRefArray("Object");
        appObjects.Add(ds2.GetColumnRefArray("Object"));
        appObjects.RemoveDuplications();
        appObjects.RemoveEmpty();
        AlfaDataSet appDets = CommonUtil.GetDataSetEx(Cntx, appObjects, "Name,Version", "Name,Version");
        string compName1 = "";
        // The name is looked up in both detail sets; when it is found in both, the Y lookup runs
        // last and wins. It stays empty when it is found in neither, and the heading then shows an
        // empty name.
        int idx = xDets.Rows.IndexOf(compRef1);
        if (idx != -1)
          compName1 = xDets.GetRefImage(idx, " ").Image;
        idx = yDets.Rows.IndexOf(compRef1);
        if (idx != -1)
          compName1 = yDets.GetRefImage(idx, " ").Image;
        string compName2 = "";
        idx = xDets.Rows.IndexOf(compRef2);
        if (idx != -1)
          compName2 = xDets.GetRefImage(idx, " ").Image;
        idx = yDets.Rows.IndexOf(compRef2);
        if (idx != -1)
          compName2 = yDets.GetRefImage(idx, " ").Image;
        #endregion
        // The result has three expanded group rows (common, unique to the first object, unique to
        // the second), each with its own support rows beneath it.
        AlfaDataSet ds = Cntx.CreateDataSet("", "");
        ds.IsTree = true;
        ds.AddColumn("Application", AlfaValueType.String, false);
        ds.AddColumn("XObject", AlfaValueType.String, false);
        ds.AddColumn("YObject", AlfaValueType.String, false);
        ds.AddColumn("StartDate", AlfaValueType.Date, false);
        ds.AddColumn("EndDate", AlfaValueType.Date, false);
        ds.AddColumn("ObjectState", AlfaValueType.String, false);
        // SecondObject is filled only for common rows and holds the matching row of the second
        // object; OnDeleteInstance reads it so that deleting a common row removes both halves.
        ds.AddColumn("SecondObject", AlfaValueType.Reference, false);
        AlfaDataSetRowInfo rowInfo = DSStyle.GetObjectGroupInfo(ds);
        AlfaRefArray compObjects = new AlfaRefArray();
        AlfaDataSetRow row = ds.AddEmptyRow();
        row.RowInfo = rowInfo;
        row.IsExpanded = true;
        ds.PutValue(ds.Count - 1, "Application", SolTr.Translate("Common Business Support"));
        // Every ds1 row is compared with every ds2 row. A pair matches when the application is the
        // same and, in each of X and Y, the values are equal or the ds1 value is a compared
        // object. For example, ds1 (P, X=A, Y=Org1) matches ds2 (P, X=B, Y=Org1) when A is a
        // compared object. With considerTime set, start and end dates must also be equal. A ds1
        // row can match several ds2 rows, adding one child per match.
        for (int i = 0; i < ds1.Count; i++)
        {
          AlfaReference o1 = ds1.GetReference(i, "Object");
          AlfaReference x1 = ds1.GetReference(i, "XObject");
          AlfaReference y1 = ds1.GetReference(i, "YObject");
          DateTime sd1 = ds1.GetDate(i, "StartDate");
          DateTime ed1 = ds1.GetDate(i, "EndDate");
          string os1 = ds1.GetString(i, "ObjectState");
          for (int j = 0; j < ds2.Count; j++)
          {
            AlfaReference o2 = ds2.GetReference(j, "Object");
            AlfaReference x2 = ds2.GetReference(j, "XObject");
            AlfaReference y2 = ds2.GetReference(j, "YObject");
            DateTime sd2 = ds2.GetDate(j, "StartDate");
            DateTime ed2 = ds2.GetDate(j, "EndDate");
            if (o1.Equals(o2) && (x1.Equals(x2) || x1.Equals(compRef1) || x1.Equals(compRef2)) &&
              (y1.Equals(y2) || y1.Equals(compRef1) || y1.Equals(compRef2)) && (!considerTime || (sd1 == sd2)) && (!considerTime || (ed1 == ed2)))
            {
              // Both references are recorded as soon as the pair matches, even if a name lookup
              // below fails. Such rows appear in no group at all.
              compObjects.Add(ds1[i].Reference);
              compObjects.Add(ds2[j].Reference);
              // A child row is added only when the application, X and Y all resolve to loaded
              // details, so a row with an empty X or Y is never shown.
              idx = appDets.Rows.IndexOf(o1);
              if (idx != -1)
              {
                string apName = appDets.GetRefImage(idx, " ").Image;
                idx = xDets.Rows.IndexOf(x1);
                if (idx != -1)
                {
                  string xName = xDets.GetRefImage(idx, " ").Image;
                  idx = yDets.Rows.IndexOf(y1);
                  if (idx != -1)
                  {
                    string yName = yDets.GetRefImage(idx, " ").Image;
                    AlfaDataSetRow r = ds.AddEmptyRow(ds1[i].Reference);
                    row.AddRow(r);
                    ds.PutValue(ds.Count - 1, "Application", apName);
                    // The column holding the compared object is left blank, since it differs
                    // between the two sides of a pair.
                    if (compClass != "BusinessProcess" && compClass != "Domain")
                      ds.PutValue(ds.Count - 1, "XObject", xName);
                    if (compClass != "OrgaUnit" && compClass != "MarketProduct")
                      ds.PutValue(ds.Count - 1, "YObject", yName);
                    // Dates and state are taken from the first object's row only; the second row
                    // is reachable only through SecondObject.
                    ds.PutValue(ds.Count - 1, "StartDate", sd1);
                    ds.PutValue(ds.Count - 1, "EndDate", ed1);
                    ds.PutValue(ds.Count - 1, "ObjectState", os1);
                    ds.PutValue(ds.Count - 1, "SecondObject", ds2[j].Reference);
                  }
                }
              }
            }
          }
        }
        row = ds.AddEmptyRow();
        row.RowInfo = rowInfo;
        row.IsExpanded = true;
        ds.PutValue(ds.Count - 1, "Application", String.Format(SolTr.Translate("Business Support Is Unique for {0}"), compName1));
        // The rows of the first object that were not paired go here, built with the same lookups
        // as above.
        for (int i = 0; i < ds1.Count; i++)
        {
          if (!compObjects.Contains(ds1[i].Reference))
          {
            AlfaReference o1 = ds1.GetReference(i, "Object");
            AlfaReference x1 = ds1.GetReference(i, "XObject");
            AlfaReference y1 = ds1.GetReference(i, "YObject");
            DateTime sd1 = ds1.GetDate(i, "StartDate");
            DateTime ed1 = ds1.GetDate(i, "EndDate");
            string os1 = ds1.GetString(i, "ObjectState");
            idx = appDets.Rows.IndexOf(o1);
            if (idx != -1)
            {
              string apName = appDets.GetRefImage(idx, " ").Image;
              idx = xDets.Rows.IndexOf(x1);
              if (idx != -1)
              {
                string xName = xDets.GetRefImage(idx, " ").Image;
                idx = yDets.Rows.IndexOf(y1);
                if (idx != -1)
                {
                  string yName = yDets.GetRefImage(idx, " ").Image;
                  AlfaDataSetRow r = ds.AddEmptyRow(ds1[i].Reference);
                  row.AddRow(r);
                  // The CanCopy category marks unique rows; common rows never get it.
                  r.Category = "CanCopy";
                  ds.PutValue(ds.Count - 1, "Application", apName);
                  if (compClass != "BusinessProcess" && compClass != "Domain")
                    ds.PutValue(ds.Count - 1, "XObject", xName);
                  if (compClass != "OrgaUnit" && compClass != "MarketProduct")
                    ds.PutValue(ds.Count - 1, "YObject", yName);
                  ds.PutValue(ds.Count - 1, "StartDate", sd1);
                  ds.PutValue(ds.Count - 1, "EndDate", ed1);
                  ds.PutValue(ds.Count - 1, "ObjectState", os1);
                }
              }
            }
          }
        }
        row = ds.AddEmptyRow();
        row.RowInfo = rowInfo;
        row.IsExpanded = true;
        ds.PutValue(ds.Count - 1, "Application", String.Format(SolTr.Translate("Business Support Is Unique for {0}"), compName2));
        // The second object's unpaired rows follow the same steps and, like the first group, carry
        // no SecondObject.
        for (int i = 0; i < ds2.Count; i++)
        {
          if (!compObjects.Contains(ds2[i].Reference))
          {
            AlfaReference o1 = ds2.GetReference(i, "Object");
            AlfaReference x1 = ds2.GetReference(i, "XObject");
            AlfaReference y1 = ds2.GetReference(i, "YObject");
            DateTime sd1 = ds2.GetDate(i, "StartDate");
            DateTime ed1 = ds2.GetDate(i, "EndDate");
            string os1 = ds2.GetString(i, "ObjectState");
            idx = appDets.Rows.IndexOf(o1);
            if (idx != -1)
            {
              string apName = appDets.GetRefImage(idx, " ").Image;
              idx = xDets.Rows.IndexOf(x1);
              if (idx != -1)
              {
                string xName = xDets.GetRefImage(idx, " ").Image;
                idx = yDets.Rows.IndexOf(y1);
                if (idx != -1)
                {
                  string yName = yDets.GetRefImage(idx, " ").Image;
                  AlfaDataSetRow r = ds.AddEmptyRow(ds2[i].Reference);
                  row.AddRow(r);
                  r.Category = "CanCopy";
                  ds.PutValue(ds.Count - 1, "Application", apName);
                  if (compClass != "BusinessProcess" && compClass != "Domain")
                    ds.PutValue(ds.Count - 1, "XObject", xName);
                  if (compClass != "OrgaUnit" && compClass != "MarketProduct")
                    ds.PutValue(ds.Count - 1, "YObject", yName);
                  ds.PutValue(ds.Count - 1, "StartDate", sd1);
                  ds.PutValue(ds.Count - 1, "EndDate", ed1);
                  ds.PutValue(ds.Count - 1, "ObjectState", os1);
                }
              }
            }
          }
        }
        // The header widths give the three name columns 30 each and the date and state columns 5
        // each; SecondObject gets no header entry.
        ds.Info = new AlfaDataSetInfo();
        ds.Info.TreeLevel = 2;
        ds.Info.CreateColInfo(SolTr.Translate("ICT Object / Organization / Application"), ds.GetColIndex("Application"), 30);
        ds.Info.CreateColInfo(SolTr.Translate("Business Process / Domain"), ds.GetColIndex("XObject"), 30);
        ds.Info.CreateColInfo(SolTr.Translate("Organization / Market Product"), ds.GetColIndex("YObject"), 30);
        ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 5);
        ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 5);
        ds.Info.CreateColInfo(SolTr.Translate("Business Support Object State"), ds.GetColIndex("ObjectState"), 5);
        // The data set is published only after all three groups are complete.
        anObject.DataSet = ds;
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);
      }
    }
    [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
    public void OnDeleteInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Selected rows without a reference are skipped. Selecting a common row queues both its
        // own support row and its paired SecondObject row.
        AlfaDataSet ds = anObject.DataSet;
        AlfaRefArray refs = new AlfaRefArray();
        for (int i = 0; i < ds.Count; i++)
        {
          if (ds[i].IsSelected && !ds[i].Reference.IsEmpty)
          {
            refs.Adjoin(ds[i].Reference);
            AlfaReference sec = ds.GetReference(i, "SecondObject");
            if (!sec.IsEmpty)
              refs.Adjoin(sec);
          }
        }
        // Each support row is checked before it is deleted, so the count in the queries below
        // still includes the row itself.
        for (int i = 0; i < refs.Count; i++)
        {
          AlfaReference bsRef = refs[i];
          AlfaReference objRef = Cntx.GetRefValue(bsRef, "Object");
          // A virtual ICT object exists only for its support rows. It is deleted when the queries
          // find at most one tactical or strategic support row, taken to be the one about to be deleted.
          if (Cntx.GetClassName(objRef) == "ICTObjectVirtual")
          {
            AlfaDataSet objects = Cntx.GetDataSet(new AlfaSql("TacticalBusinessSupport", "") { Where = "Object Contains '" + objRef + "'" });
            AlfaDataSet strategicObjects = Cntx.GetDataSet(new AlfaSql("StrategicBusinessSupport", "") { Where = "Object Contains '" + objRef + "'" });
            if (objects.Count + strategicObjects.Count <= 1) // this object has no other usage in business support, so the object shall be deleted
              Cntx.DeleteInstance(objRef);
          }
          // The support row is deleted after its virtual ICT object, if that object was deleted.
          Cntx.DeleteInstance(bsRef);
        }
      }
      catch (Exception e)
      {
        anObject.ErrorState.Set(e);
      }
    }
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
      try
      {
        // Only the CopyToOtherObject action is handled. anInfo.Reference is the support row to
        // copy, and a missing row or a failed creation ends the action silently.
        if (anInfo.Name == "CopyToOtherObject")
        {
          AlfaInstance origInst = Cntx.GetInstance(anInfo.Reference);
          if (origInst == null)
            return;
          // The copy is a new instance of the same class. It receives the artifact properties, the
          // listed attributes, the lifecycle, and then the plan or strategy owner.
          AlfaInstance inst = Cntx.CreateInstance(origInst.Class.Name);
          if (inst == null)
            return;
          SolutionFactory.CreateArtifactManager(Cntx).CopyArtifactProperties(origInst, inst, false);
          Cntx.ModelSource.CopyInstance(origInst, inst, "Object,XObject,YObject,StartDate,EndDate,Relevance,Aspects");
          BusinessSupportManager.CopyLifecycle(Cntx, origInst, inst);
          Cntx.ModelSource.CopyInstance(origInst, inst, "ITStrategy,ITMasterPlan");
          // The compared object is swapped so the copy belongs to the other side. For example,
          // copying a row with X=A, when A and B are compared, gives a copy with X=B. X is checked
          // first.
          AlfaReference refVal = Cntx.GetRefValue(inst, "XObject");
          if (refVal.Equals(compRef1))
          {
            inst.PutValue("XObject", compRef2);
            // Returning here keeps Y unchanged once X has been swapped.
            return;
          }
          else if (refVal.Equals(compRef2))
          {
            inst.PutValue("XObject", compRef1);
            return;
          }
          // Y is swapped only when X held neither compared object. If neither column holds one,
          // the copy keeps the same X and Y as the original.
          refVal = Cntx.GetRefValue(inst, "YObject");
          if (refVal.Equals(compRef1))
            inst.PutValue("YObject", compRef2);
          else if (refVal.Equals(compRef2))
            inst.PutValue("YObject", compRef1);
        }
      }
      catch (Exception e)
      {
        // Any failure during the copy is recorded on the error state, and an instance created
        // before the failure is not removed here.
        anObject.ErrorState.Set(e);
      }
    }
  }
}
