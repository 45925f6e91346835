/*
 * Same flow as the activity monitor object list, for a date monitor. OnGetData joins the monitor's
 * MonitorObjectCopy records to their objects through a StateMonitor and keys each row by the
 * object's reference, keeping the copy reference in MOC. The add and detach handlers look rows up
 * in that cached DataSet to skip duplicates or find the copy to delete, and all handlers send
 * exceptions to ErrorState.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using System.Runtime.CompilerServices;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class MON_DateMonitorObjectsDataSet : AlfaExecutable
{
	public MON_DateMonitorObjectsDataSet()
	{
	}

	[AlfaMethod("PresentationObjectHandler","OnGetData")]
	public void OnGetData(AlfaPresentationDataSet anObject)
	{
		try
		{
		    ((PageableDataSetBasedPO)anObject).DataSet = null;

		    // Create query to get monitor object copies
		    AlfaSql query = new AlfaSql("MonitorObjectCopy","Object","");
		    // Copies are selected by the date monitor in BaseReference; only their Object column
		    // is requested.
		    query.Where = "Monitor Contains '" + ((AlfaPresentationObject)anObject).BaseReference.ToString() + "'";
				
		    // Get monitor object copies 
		    AlfaDataSet copies = Cntx.GetDataSet(query);
		    // Empty refs are dropped from the lookup list only; the loop still walks all copies,
		    // and those rows end up as "Unknown object".
		    AlfaRefArray objects = copies.GetColumnRefArray("Object");
		    // The list may hold empty object refs (e.g. when an SDC object is deleted)
		    objects.RemoveEmpty();
		    
		    // Get objects the monitor object copies refer to 
		    AlfaDataSet objs = Cntx.CreateDataSet("", "");
		    StateMonitor mon = new StateMonitor(Cntx.ModelSource, ((AlfaPresentationObject)anObject).BaseReference);
		    mon.InitObjectInfo();
		    AlfaDataSet ds = mon.GetMonitorObjects(objects);
		    // On a StateMonitor error objs remains the empty dataset, so no object is found and
		    // each row shows the fallback name.
		    if(!mon.ErrorState.IsError)
				objs = ds;
						
		    // Create dataset to present to the user
		    AlfaDataSet result = Cntx.CreateDataSet("", "");
		    result.AddColumn("ID", AlfaValueType.String, true);		//COLID0
		    result.AddColumn("Name", AlfaValueType.String, true);		//COLID1
		    // MOC is the copy reference OnDetachInstance needs; ID and Name are the only columns
		    // given column info.
		    result.AddColumn("MOC", AlfaValueType.Reference, false);	//COLID2
						
		    // Fill dataset with information about the objects the monitor object copies refer to
		    string imgProps = mon.ObjectImageProps.ToCommaString();
		    // One row per copy. An object found at index i in objs supplies the ID and a name
		    // built by joining the ObjectImageProps values of row i with spaces.
		    for(int row = 0; row < copies.Count; row++)
		    {
				AlfaDataSetRow resRow = result.AddEmptyRow();
				AlfaReference aObjRef = copies.GetReference(row, "Object");
				int i = objs.Rows.IndexOf(aObjRef);
				string id = "";
				string name = SolTr.Translate("Unknown object");
				// Row reference starts as the copy's and becomes the object's when found, which is
				// what Rows.IndexOf in OnAddInstance and OnDetachInstance compares against.
				resRow.Reference = copies[row].Reference;
				if(i != -1)
				{
		    		id = mon.GetObjectId(objs, i);
		    		name = objs.GetCombinedString(i, imgProps, " ");
					resRow.Reference = objs[i].Reference;
				}
				result.PutValue(result.Count-1, "ID", id);
				result.PutValue(result.Count-1, "Name", name);
				result.PutValue(result.Count-1, "MOC", copies[row].Reference.ToString());
		    }
		    result.Info = new AlfaDataSetInfo();
		    result.Info.CreateColInfo(SolTr.Translate("ID"),0,15);
		    result.Info.CreateColInfo(SolTr.Translate("Name"),1,60);
								
		    // Return dataset with result
		    ((PageableDataSetBasedPO)anObject).DataSet = result;
	}
	catch(Exception ex)
	{
		((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
	}
	}
	
	[AlfaMethod("PresentationObjectHandler","OnGetSelector")]
	public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
	{

			try
			{
					// Get monitor type
					string monType = Cntx.GetStrValue(anObject.BaseReference, "MonitorDef");
					// With no MonitorDef there is no type to look up, so this throws into
					// ErrorState and the selector is left unchanged.
					if(monType=="")
							throw new AlfaSolutionException(SolTr.Translate("The objects cannot be added to the monitor. The monitor type is not known."));

					// Get monitor selector
					string selector = "";
					AlfaStateMonitorDef monDef = Cntx.ModelSource.ViewManager.GetMonitorDef(monType);
					string monClass = monType;
					// A missing monitor def makes the MonitorDef string itself serve as the class
					// name.
					if(monDef!=null)
							monClass = monDef.ClassName;
					AlfaClassSettings classSettings = Cntx.ModelSource.Solution.GetClassSettings(monClass, false);
					if(classSettings!=null)
							selector = classSettings.Selector;
					if(selector!="")
							anInfo.Button.ObjectSelector = selector;
			}
			catch(Exception ex)
			{
					anObject.ErrorState.Set(ex, AppError.Error);
			}

	
	}
	
	[AlfaMethod("PresentationObjectHandler","OnAddInstance")]
	public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
	       try
	       {
	            // Check whether object already exists as monitor object
	            if(((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(anInfo.Reference) != -1)
					  	return;
						
      			// Add monitor object copy object ref
				if(Cntx.GetStrValue(((AlfaPresentationObject)anObject).BaseReference, "MonitorDef")=="")
						throw new AlfaSolutionException(SolTr.Translate("The name of the monitor template has not been defined."));
				// Reached only when the object has no row yet and the monitor has a MonitorDef.
				MonitorManager.CreateMonitorObjectCopyInstance(Cntx, ((AlfaPresentationObject)anObject).BaseReference, anInfo.Reference);
	        }
	        catch(Exception ex)
	        {
	            ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
	        }
	}
	
	[AlfaMethod("PresentationObjectHandler","OnDetachInstance")]
	public void OnDetachInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
	{
	    try
	    {
	        // Finds the row by the monitored object's reference and deletes the copy stored in its
	        // MOC column; an unknown reference does nothing.
	        int row = ((PageableDataSetBasedPO)anObject).DataSet.Rows.IndexOf(anInfo.Reference);
	        if(row != -1)
	        {
	            AlfaReference mocRef = ((PageableDataSetBasedPO)anObject).DataSet.GetReference(row, "MOC");
	            MonitorManager.DeleteMonitorObjectCopy(Cntx, mocRef);
	        }
	    }
	    catch(Exception ex)
	    {
	        ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
	    }
	}
}
