/*
 * Fills a service-repository selection list from a ServiceRegistryManager stored as the Tag of the
 * selection dialog's view. The dialog is reached through the activator chain. The list is first
 * reset to an empty data set so a missing manager leaves it blank with a message. Registry errors
 * are shown in the caption bar. The resulting data set is stored back on the dialog's Tag.
 */
using System;
using System.Linq;
using AlfaCore;
using QuanoLix;
using QuanoLix.Utilities;
using PrideRen;
using ITPlanSolution;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.Core.ServiceIntegration
{
    [AlfaClass("ViewHandler")]
    public class ServiceRepository_Selector : StandardObjectSelector
    {
        public ServiceRepository_Selector()
        {
        }

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public override void OnGetSimpleDataSet(AlfaPresentationDataSet anObject)
        {
            // The selection dialog is two activators up: this object's activator holds selector
            // info whose activator is the dialog.
            AlfaPresentationObject selDlg = (AlfaPresentationObject)((AlfaPresentationObject)anObject.Activator).SelectorInfo.Activator;

            // Starting from an empty data set keeps the list blank when the manager is missing or
            // fetching fails.
            anObject.DataSet = Cntx.CreateDataSet("", "");
            var ServiceRegistryManager = selDlg.View.Tag as ServiceRegistryManager;

            if (ServiceRegistryManager == null)
            {
                anObject.CaptionBarString = ExtensionsTr.Translate("Service registry manager is not available.", false);
                return;
            }

            ErrorState error = ServiceRegistryManager.GetServicesFromSR(anObject, null, null, null);

            if (error != null)
            {
                // Registry errors are joined with ";", and the found-count message below is then
                // not shown so this caption stays visible.
                anObject.CaptionBarString = String.Join(";", error.Details.Select(s => s.Message));
            }
            try
            {
                anObject.MultiSelect = selInfo.MultiSelect;
                if (error == null || error.Details.Count == 0)
                    anObject.CaptionBarString = String.Format(SolTr.Translate("{0} objects have been found."), anObject.DataSet.Count);
                anObject.CaptionBarType = CaptionBarType.Info;
                // Storing the data set on the dialog's Tag gives the dialog access to the rows
                // just listed.
                selDlg.Tag = anObject.DataSet;
            }
            catch (Exception ex)
            {
                // An exception here is shown in the caption bar instead of being thrown to the
                // caller.
                anObject.CaptionBarException = ex;
            }
        }

    }
}
