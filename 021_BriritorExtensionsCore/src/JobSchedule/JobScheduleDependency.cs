/*
 * Presentation handler for a job schedule's dependency list. It keeps one dataset per handler
 * instance, filled on the first data request with the Name and Stereotype of each reference in the
 * base object's Dependency array. Adding an instance appends a row unless its reference is already
 * listed, and detaching removes the row and clears the selection. The add and detach handlers use
 * the cached field, so they depend on OnGetData having run first.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using AlfaCore.Events;
using Briritor.Extensions.Helpers;
using System.Data;

namespace Briritor.Extensions.Core.JobSchedule
{
    /// <summary>
    /// This class is used to implement custom logic for JobScheduleDependency in Briritor.
    /// </summary>
    /// <remarks>
    /// This class is the entry point for custom specific logic for JobScheduleDependency in Briritor.
    /// </remarks>
    [AlfaClass(AlfaClasses.PresentationObjectHandler)]
    public class JobScheduleDependency : AlfaExecutable
    {
        private AlfaDataSet ds;
        [AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.ON_GET_DATA)]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Built once per handler instance. Later calls return the cached dataset, so rows
            // added or detached in between are kept.
            if(ds == null)
            {
                ds = JSDataSetManager.CreateJobDependencyDataSet(this.Cntx);
                foreach(AlfaReference dependembcyRef in (System.Collections.ArrayList)this.Cntx.GetRefArrayValue(anObject.BaseReference, "Dependency"))
                {
                    AlfaDataSetRow row = ds.AddEmptyRow();
                    row.Reference = dependembcyRef;
                    row.Values[0].Set(this.Cntx.GetStrValue(dependembcyRef, "Name"));
                    row.Values[1].Set(this.Cntx.GetStrValue(dependembcyRef, "Stereotype"));
                }
            }

            anObject.DataSet = ds;
        }

        [AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.ON_ADD_INSTANCE)]
        public void OnAddInstance(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            // Duplicate references are ignored, so adding a dependency that is already listed
            // changes nothing.
            if (ds.Rows.FindRowByReference(anInfo.Reference) != null)
                return;
            AlfaDataSetRow row = ds.AddEmptyRow();
            row.Reference = anInfo.Reference;
            row.Values[0].Set(this.Cntx.GetStrValue(anObject.CurrentActionInfo.Reference, "Name"));
            row.Values[1].Set(this.Cntx.GetStrValue(anObject.CurrentActionInfo.Reference, "Stereotype"));
        }

        [AlfaMethod(AlfaClasses.PresentationObjectHandler, AlfaMethodNames.OnDetachInstance)]
        public void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            ds.RemoveRow(anInfo.Reference);
            // Selection is cleared on both the dataset and the presentation object, and the
            // dataset is reassigned so the view shows the removal.
            ds.ClearSelect();
            AlfaPresentationDataSet dataSetPO = (AlfaPresentationDataSet)anObject;
            dataSetPO.ClearSelect();
            dataSetPO.DataSet = ds;
        }
    }
}
