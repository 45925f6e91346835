using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    /// <summary>
    /// Handler for TimeSchedule chart.
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class ENTRLS_TimeSchedule_ViewHandler:AlfaExecutable
    {
        /// <summary>
        /// OnEnterView
        /// </summary>
        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // Settles the chart's date range once on entry and stores it in the view context, so a
            // range the user has changed is kept when the view is entered again.
            try
            {
                //The DateTime Period with which the TimeSchedule chart will be initialized
                //will be determined and then stored in the view context with Cntx.PutValue
                //Note: System.DateTime.MinValue indicates that no value has been defined

                //1.The first value corresponds to the DateTime value
                //of the ViewContext which is named "FirstDate"
                DateTime oFirst = Cntx.GetDateTimeValue(aView.ContextReference,"FirstDate");
                // A saved value in the context always takes precedence; the release's own date is
                // only a fallback.
                if (oFirst == DateTime.MinValue)
                {
                    //2.If no value has been defined for "FirstDate", then the StartDate value
                    //of the Enterprise release being viewed by the TimeSchedule is used.
                    //This Enterprise release is the base of the view
                    oFirst = Cntx.GetDateTimeValue(aView.BaseReference,"StartDate");
                }
                
                //3.The second value corresponds to the DateTime value
                //of the ViewContext which is named "LastDate"
                DateTime oLast = Cntx.GetDateTimeValue(aView.ContextReference,"LastDate");
                // FirstDate and LastDate fall back to the release dates independently, so a saved
                // start can be paired with the release's end.
                if (oLast == DateTime.MinValue)
                {
                    //4.If no value has been defined for "LastDate", then the EndDate value
                    //of the Enterprise release being viewed by the TimeSchedule is used
                    oLast = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");
                }
                
                // Both values are always written back, even when they came from the release, so
                // later reads find a value already defined.
                Cntx.PutValue(aView.ContextReference, "FirstDate",oFirst);
                Cntx.PutValue(aView.ContextReference, "LastDate",oLast);
                
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

        /// <summary>
        /// OnGetControlData
        /// </summary>
        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                //1.  Obtain a list of the possible statuses of a ReleaseItem.

                //Notes:(a) All statuses for a certain class can be obtained by invoking the method
                //     GetObjectAllStatuses of the ReleaseStatusManager class
                //       (b) GetObjectAllStatuses returns an AlfaStrArray

                string sClass = "ReleaseItem";
                AlfaStrArray arr = Cntx.ReleaseStatusManager.GetObjectAllStatuses(sClass);

                //2.From this list obtained above, create an AlfaDataSet which will include not only
                //  the statuses obtained, but also all the columns of the CheckedList which is
                //  associated with this event.
                AlfaDataSet dsStatuses = Cntx.CreateStringDataSet(arr,false,false,false);
                CommonUtil.TranslateMMDataSet(dsStatuses);

                //3.We will preselect all or some of them in the CheckedList.

                //To do this we use a context value that will keep the previous status selected
                //by simply saving the selection in the view context.                

                //Step3.1 Get from the view context the statuses that should be pre-selected                
                string sStatuses = Cntx.GetStrValue(aView.ContextReference, "ItemStatuses",false);
                

                //Step3.2 Parse the statuses of the above string and select them in the CheckedList
                AlfaStrArray strArr = new AlfaStrArray();
                strArr.SetFromText(sStatuses);
                // Each saved status is selected by its value; a value that no longer exists in the
                // list simply matches no row.
                for (int i=0;i < strArr.Count;i++)
                {
                    dsStatuses.Select(strArr[i],true);
                }

                //Step 3.3 Get the selected statuses based on the above DataSet
                arr = new AlfaStrArray();
                for (int i = 0; i < dsStatuses.Count; i++)
                {
                    if (dsStatuses[i].IsSelected)
                    {
                        // Column 0 holds the status string used for matching; it is read before
                        // translation can alter the stored keys only if GetString with true
                        // returns the raw value.
                        arr.Add(dsStatuses[i].GetString(0,true));
                    }                    
                }
                
                //Step 3.4 Save them back in the context for the next time this view enters.
                
                Cntx.PutValue(aView.ContextReference, "ItemStatuses", arr.ToText());                

                // The control receives the data set with its selection applied, which keeps the
                // checklist and the context in step.
                aCtrl.DataSet = dsStatuses;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }

    }


}
