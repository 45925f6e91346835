/*
 * Lists the objects attached to an inactivity monitor, along with the date each was marked
 * reviewed, and lets the user attach, detach and mark or unmark them. OnGetData joins the
 * monitor's MonitorObjectCopy records to their objects through a StateMonitor. It keys each row by
 * the object's reference and keeps the copy reference in a MOC column. The add, detach and action
 * handlers all translate row references back to copy references through that cached DataSet, so
 * they depend on OnGetData having run. Exceptions go to ErrorState.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class MON_InactivityMonitorObjectsDataSet : AlfaExecutable
{
	public MON_InactivityMonitorObjectsDataSet()
	{
	}

	[AlfaMethod("PresentationObjectHandler", "OnGetData")]
	public void OnGetData(AlfaPresentationDataSet anObject)
	{
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = null;

                // Create query to get monitor object copies
                AlfaSql query = new AlfaSql("MonitorObjectCopy", "Object,ReviewDate", "");
                // Copies of this monitor are fetched with Object and ReviewDate; ReviewDate is
                // carried into the result unchanged.
                query.Where = "Monitor Contains '" + ((AlfaPresentationObject)anObject).BaseReference.ToString() + "'";

                // Get monitor object copies 
                AlfaDataSet copies = Cntx.GetDataSet(query);
                // Empty refs leave only the lookup list; each copy still gets a row, shown as
                // "Unknown object" when its object is not found.
                AlfaRefArray objects = copies.GetColumnRefArray("Object");
                // The list may hold empty object refs (e.g. when an SDC object is deleted)
                objects.RemoveEmpty();

                // Get objects the monitor object copies refer to  
                AlfaDataSet objs = Cntx.CreateDataSet("", "");
                StateMonitor mon = new StateMonitor(Cntx.ModelSource, ((AlfaPresentationObject)anObject).BaseReference);
                mon.InitObjectInfo();
                AlfaDataSet ds = mon.GetMonitorObjects(objects);
                // On error objs stays empty, so every row takes the fallback ID and name instead
                // of the load failing.
                if (!mon.ErrorState.IsError)
                    objs = ds;

                // Create dataset to present to the user
                AlfaDataSet result = Cntx.CreateDataSet("", "");
                result.AddColumn("ID", AlfaValueType.String, true);		//COLID0
                result.AddColumn("Name", AlfaValueType.String, true);		//COLID1
                result.AddColumn("ReviewDate", AlfaValueType.DateTime, true);		//COLID2
                // MOC is the copy reference read back by OnDetachInstance and GetSelectedMOCRefs;
                // it gets no column info.
                result.AddColumn("MOC", AlfaValueType.Reference, false);	//COLID3

                // Fill dataset with information about the objects the monitor object copies refer to
                string imgProps = mon.ObjectImageProps.ToCommaString();
                // One row per copy. Example: a copy whose object is found gets the object's ID,
                // its ObjectImageProps values joined by spaces and the object's reference, plus
                // the copy's ReviewDate.
                for (int row = 0; row < copies.Count; row++)
                {
                    AlfaDataSetRow resRow = result.AddEmptyRow();
                    AlfaReference aObjRef = copies.GetReference(row, "Object");
                    int i = objs.Rows.IndexOf(aObjRef);
                    string id = "";
                    string name = SolTr.Translate("Unknown object");
                    // Starts as the copy's reference and becomes the object's reference when
                    // found; the other handlers match rows against this value.
                    resRow.Reference = copies[row].Reference;
                    if (i != -1)
                    {
                        id = mon.GetObjectId(objs, i);
                        name = objs.GetCombinedString(i, imgProps, " ");
                        resRow.Reference = objs[i].Reference;
                    }
                    result.PutValue(result.Count - 1, "ID", id);
                    result.PutValue(result.Count - 1, "Name", name);
                    // ReviewDate is read by copy row index, the same index as the result row just
                    // added.
                    result.PutValue(result.Count - 1, "ReviewDate", copies.GetValue(row, "ReviewDate"));
                    result.PutValue(result.Count - 1, "MOC", copies[row].Reference.ToString());
                }
                result.Info = new AlfaDataSetInfo();
                result.Info.CreateColInfo(SolTr.Translate("ID"), 0, 15);
                result.Info.CreateColInfo(SolTr.Translate("Name"), 1, 60);
                // Column 2, ReviewDate, is captioned "Reviewed".
                result.Info.CreateColInfo(SolTr.Translate("Reviewed"), 2, 15);

                // Return dataset with result
                ((PageableDataSetBasedPO)anObject).DataSet = result;
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
        }
	
	/// <summary>
	/// Throws into ErrorState when MonitorDef is empty. Otherwise the def's ClassName, or the
	/// MonitorDef string when no def is found, selects the class settings, whose non-empty Selector
	/// replaces the button's object selector.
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
	/// A duplicate object, found by its row reference, returns without creating a copy; a missing
	/// MonitorDef throws before one is created.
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
                // Only a row found by the object's reference leads to deletion of the copy stored
                // in its MOC column.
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
	
	/// <summary>
	/// The selection is mapped to copy references before the action name is checked. Any action
	/// other than the two review actions changes nothing.
	/// </summary>
	[AlfaMethod("PresentationObjectHandler","OnExecuteAction")]
	public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
            try
            {
                // Get selected monitor objects
                AlfaRefArray arr = GetSelectedMOCRefs(anObject);

                // Execute action
                if (anInfo.Name == "MarkAsReviewed" || anInfo.Name == "UnmarkAsReviewed")
                {
                    // MarkAsReviewed stores today's date; UnmarkAsReviewed stores
                    // DateTime.MinValue for every selected copy.
                    DateTime reviewDate = DateTime.MinValue;
                    if (anInfo.Name == "MarkAsReviewed")
                        reviewDate = DateTime.Today;
                    MonitorManager.SetMonitorObjectCopyReviewDate(Cntx, arr, reviewDate);
                }
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
	}
	
	/// <summary>
	/// Maps each selected row reference, which is a monitored object's reference, to the copy in
	/// that row's MOC column. Selections with no row are skipped. Example: three selected refs, one
	/// of them not in the DataSet, give two copy references.
	/// </summary>
	private AlfaRefArray GetSelectedMOCRefs(AlfaPresentationDataSet anObject)
	{
		// Get reference array of monitor object copies
		AlfaRefArray arrRet = new AlfaRefArray();
		AlfaRefArray arrSel = ((AlfaPresentationObject)anObject).GetSelection();
		for(int i = 0; i < arrSel.Count; i++) 
		{
			int row = ((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(arrSel[i]);
			if(row != -1) 
			{
				AlfaReference mocRef = ((PageableDataSetBasedPO)anObject).DataSet.GetReference(row, "MOC");
				arrRet.Add(mocRef);
			}
		}
		return arrRet;
	}
}
