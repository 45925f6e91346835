/*
 * Supplies the application list with Name, ShortName and ITUnit.Name of every Application, sorted
 * by Name; entering the view does nothing.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class AppServiceComparisonViewHandler : AlfaExecutable
    {
        public AppServiceComparisonViewHandler()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void OnGetApplications(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaSql objSpec = new AlfaSql("Application",
                    "Name,ShortName,ITUnit.Name",
                    "Name");
                AlfaDataSet ds = Cntx.GetDataSet(objSpec);
                for (int i = 0; i < ds.Count; i++)
                {
                    // The second value of every row is replaced with the text " - ", so whatever
                    // the query returned at that position is not shown.
                    ds[i].Values[1].Set(" - ");
                }

                aCtrl.DataSet = ds;
            }
            catch (Exception aErr)
            {
                aView.ErrorState.Set(aErr, AppError.Error);
            }
        }
    }
} //namespace
