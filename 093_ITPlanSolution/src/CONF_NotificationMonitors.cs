/*
 * Lists notification monitors for the inherited monitor view and sets defaults on new ones.
 * GetMonitors first sets the RefData button and then queries the monitor class, sorted by name.
 */
using System;
using QuanoLix;
using AlfaCore;
using AlfaCore.Rest;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass(AlfaPo.PresentationObjectHandler)]
    public class CONF_NotificationMonitors : MON_MonitorsDataSet
    {
        protected override AlfaDataSet GetMonitors(AlfaPresentationObject anObject)
        {
            EnableButtons(anObject);
            var sql = new AlfaSql(SolCl.NotificationMonitor, "ID,Name,StartDate,EndDate,Frequency,Status", "Name");
            return Cntx.GetDataSet(sql);
        }
        private void EnableButtons(AlfaPresentationObject anObj)
        {
            var btnRef = anObj.FindButtonByName("RefData");
            if (btnRef != null)
            {
                var classSettings = Cntx.GetClassSettings(SolCl.NotificationMonitor);
                // Visibility changes only when the class allows updates from external reference
                // data; otherwise the button keeps its current state. The button becomes visible
                // only if the reference data manager is active and both the user and the alias
                // grant REST object updates.
                if (classSettings != null && classSettings.AllowUpdateByExtRefData)
                {
                    var refDataManager = new ReferenceDataManager(Cntx.ModelSource);
                    refDataManager.Init();
                    var currentUser = Cntx.GetCurrentUser();
                    btnRef.Visible = refDataManager.IsActive && currentUser.RestUsage.HasAccess(RestEndPointMethods.UpdateObjects) && Cntx.ModelSource.Alias.RestAPIPermissions.HasAccess(RestEndPointMethods.UpdateObjects);
                }
            }
        }

        [AlfaMethod(AlfaPo.PresentationObjectHandler, AlfaPo.PresentationObjectHandler_OnCreateInstance)]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // After the system monitor is created, a weekly one-year window starting today is
                // set, e.g. a monitor created on a given day ends on the same date a year later.
                // The last execution is stamped with the current time.
                MonitorManager.CreateSystemMonitor(Cntx, anInfo.Reference);
                Cntx.PutValue(anInfo.Reference, "StartDate", DateTime.Today);
                Cntx.PutValue(anInfo.Reference, "EndDate", DateTime.Today.AddYears(1));
                Cntx.PutValue(anInfo.Reference, "Frequency", "Weekly");
                Cntx.PutValue(anInfo.Reference, "LastExecution", DateTime.Now);
            }
            catch(Exception ex)
            {
                anObject.ErrorState.Set(ex);
            }
        }
    }
}
