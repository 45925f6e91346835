/*
 * Editor handler for a table-usage entry. It fills one choice control with every Alfa class name
 * and another with the table usage modes. It shows or hides control cbRIC as the selected mode
 * changes, and the control starts hidden when the view opens.
 */
using PrideRen;
using AlfaCore;
using Briritor.Extensions.Helpers;
using System;
using System.Collections.Generic;

namespace Briritor.Extensions.Core
{
    [AlfaClass("EditorHandler")]
    public class AlfaTableUsage_Editor : EditorHandlerBase
    {
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            // set context info with owner object for lookup
            Cntx.PutValue(aView.BaseReference, "OWNER", aView.Activator.BaseReference );

            // cbRIC starts hidden, the same state OnUsageModeChange gives for mode 1.
            AlfaControl rc = (AlfaControl)aView.FindControl("cbRIC");
            rc.Visible = false;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetTable(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The class names are turned into a string data set and bound to the control.
            var classNames = AlfaClassUtils.GetAllAlfaClassNames(Cntx);
            AlfaDataSet ds = classNames.GetStringDataSet();
            aCtrl.DataSet = ds;
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetUsageMode(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet ds = Cntx.CreateIntegerEnumDataSet(AlfaCore.DatabaseTableUsageModel.DatabaseTableUsageEntry.TableUsageMode.Read, true, false);
            // The first row of the enum data set is dropped before binding, so it is never offered
            // as a choice.
            ds.Rows.RemoveAt(0);
            aCtrl.DataSet = ds; 
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnUsageModeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            string strView = aCtrl.Data;
            // Empty or blank data means nothing was selected, and int.Parse would throw on it.
            if (string.IsNullOrWhiteSpace(strView))
            {
                return;
            }
            int itemMode = int.Parse(strView);//Get the selected item intvalue.
            AlfaControl rc = (AlfaControl) aView.FindControl("cbRIC");
            // Only mode 1 hides cbRIC; any other number, such as data "2", shows it.
            if (itemMode == 1)
            {
                rc.Visible = false;
            }
            else
            {
                rc.Visible = true;
            }
        }
    }
}
