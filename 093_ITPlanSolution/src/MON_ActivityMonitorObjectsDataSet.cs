/*
 * Lists the objects attached to one activity monitor and lets the user attach and detach them.
 * OnGetData reads the MonitorObjectCopy records of the monitor named by BaseReference and resolves
 * their objects through a StateMonitor. It builds rows keyed by each monitored object's reference
 * and keeps the copy's reference in a MOC column. OnAddInstance and OnDetachInstance look rows up
 * in that cached DataSet, so they rely on OnGetData having filled it. Every handler reports
 * exceptions through the presentation object's ErrorState instead of throwing.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class MON_ActivityMonitorObjectsDataSet : AlfaExecutable
{
	public MON_ActivityMonitorObjectsDataSet()
	{
	}

	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public void OnGetData(AlfaPresentationDataSet anObject)
	{
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // Create query to get monitor object copies
                AlfaSql query = new AlfaSql("MonitorObjectCopy", "Object", "");
                // Only copies whose Monitor field contains this monitor's reference are fetched,
                // with Object, the monitored object's reference, as the one requested column.
                query.Where = "Monitor Contains '" + ((AlfaPresentationObject)anObject).BaseReference.ToString() + "'";

                // Get monitor object copies 
                AlfaDataSet copies = Cntx.GetDataSet(query);
                // RemoveEmpty trims only the list handed to GetMonitorObjects; the loop below
                // still walks every row of copies, so a copy with an empty Object still produces a
                // row.
                AlfaRefArray objects = copies.GetColumnRefArray("Object");
                // The list may hold empty object refs (e.g. when an SDC object is deleted)
                objects.RemoveEmpty();

                // Get objects the monitor object copies refer to 
                AlfaDataSet objs = Cntx.CreateDataSet("", "");
                StateMonitor mon = new StateMonitor(Cntx.ModelSource, ((AlfaPresentationObject)anObject).BaseReference);
                mon.InitObjectInfo();
                AlfaDataSet ds = mon.GetMonitorObjects(objects);
                // If the monitor reports an error, objs stays the empty dataset created above, so
                // every copy falls into the "Unknown object" case rather than the load failing.
                if (!mon.ErrorState.IsError)
                    objs = ds;

                // Create dataset to present to the user
                AlfaDataSet result = Cntx.CreateDataSet("", "");
                result.AddColumn("ID", AlfaValueType.String, true);		//COLID0
                result.AddColumn("Name", AlfaValueType.String, true);		//COLID1
                // MOC holds the MonitorObjectCopy reference that OnDetachInstance reads back; only
                // ID and Name get column info below.
                result.AddColumn("MOC", AlfaValueType.Reference, false);	//COLID2

                // Fill dataset with information about the objects the monitor object copies refer to
                string imgProps = mon.ObjectImageProps.ToCommaString();
                // One result row per copy, in query order. Example: with three copies whose second
                // object is missing from objs, rows 0 and 2 get an ID and a combined name, and row
                // 1 gets an empty ID, "Unknown object" and the copy's reference.
                for (int row = 0; row < copies.Count; row++)
                {
                    AlfaDataSetRow resRow = result.AddEmptyRow();
                    AlfaReference aObjRef = copies.GetReference(row, "Object");
                    int i = objs.Rows.IndexOf(aObjRef);
                    string id = "";
                    string name = SolTr.Translate("Unknown object");
                    // The row defaults to the copy's reference and is replaced by the object's
                    // reference when found, so Rows.IndexOf in the add and detach handlers matches
                    // by monitored object.
                    resRow.Reference = copies[row].Reference;
                    if (i != -1)
                    {
                        id = mon.GetObjectId(objs, i);
                        name = objs.GetCombinedString(i, imgProps, " ");
                        resRow.Reference = objs[i].Reference;
                    }
                    result.PutValue(result.Count - 1, "ID", id);
                    result.PutValue(result.Count - 1, "Name", name);
                    result.PutValue(result.Count - 1, "MOC", copies[row].Reference.ToString());
                }
                result.Info = new AlfaDataSetInfo();
                result.Info.CreateColInfo(SolTr.Translate("ID"), 0, 15);
                result.Info.CreateColInfo(SolTr.Translate("Name"), 1, 60);

                // Return dataset with result
                ((PageableDataSetBasedPO)anObject).DataSet = result;
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
        }
	
	/// <summary>
	/// An empty MonitorDef throws into ErrorState. The class is the monitor def's ClassName when
	/// such a def exists, otherwise the MonitorDef string itself; the button's ObjectSelector
	/// changes only when that class has a non-empty Selector.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler","OnGetSelector")]
	public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{

            try
            {
                // Get monitor type
                string monType = Cntx.GetStrValue(anObject.BaseReference, "MonitorDef");
                if (monType == "")
                    throw new AlfaSolutionException(SolTr.Translate("The objects cannot be added to the monitor. The monitor type is not known."));

                // Get monitor selector
                string selector = "";
                AlfaStateMonitorDef monDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monType);
                string monClass = monType;
                if (monDef != null)
                    monClass = monDef.ClassName;
                AlfaClassSettings classSettings = Cntx.ModelSource.Solution.GetClassSettings(monClass, false);
                if (classSettings != null)
                    selector = classSettings.Selector;
                if (selector != "")
                    anInfo.Button.ObjectSelector = selector;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }


			
	}
	
	/// <summary>
	/// An object that already has a row, matched by the object reference set in OnGetData, returns
	/// quietly, so no second copy is created; an empty MonitorDef throws before any copy is made.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
	public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
            try
            {
                // Check whether object already exists as monitor object
                if (((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(anInfo.Reference) != -1)
                    return;

                // Add monitor object copy object ref
                if (Cntx.GetStrValue(((AlfaPresentationObject)anObject).BaseReference, "MonitorDef") == "")
                    throw new AlfaSolutionException(SolTr.Translate("The name of the monitor template has not been defined."));
                MonitorManager.CreateMonitorObjectCopyInstance(Cntx, ((AlfaPresentationObject)anObject).BaseReference, anInfo.Reference);
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
        }
	
	[AlfaMethod("PresentationObjectHandler","OnDetachInstance")]
	public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
            try
            {
                // anInfo.Reference is the monitored object's reference; the matching row's MOC
                // column names the copy to delete, and an unmatched reference does nothing.
                int row = ((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(anInfo.Reference);
                if (row != -1)
                {
                    AlfaReference mocRef = ((PageableDataSetBasedPO)anObject).DataSet.GetReference(row, "MOC");
                    MonitorManager.DeleteMonitorObjectCopy(Cntx, mocRef);
                }
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
        }
	
}
