/*
 * Adjusts the solution manager's toolbar for a presentation object. It hides the MS Project sync
 * button when the object's base instance has no integration connection reference. It then captions
 * the export button from a translated text filled with the stereotype's display text, and logs
 * that the step completed.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using ITPlanSolution;

namespace Briritor.Extensions.MPPIntegration
{
    /// <summary>
    /// Handles extensions-specific operations of the solution manager object
    /// </summary>
    [AlfaClass("SolutionManagerHandler", "MPPIntegrationManager")]
    public class MPPIntegrationManager : MicrosoftProjectIntegrationManagerBase
    {
        public override void EnableButtons(AlfaPresentationObject anObject)
        {
            AlfaReference oAlfaRef = base.Cntx.GetRefValue(anObject.BaseReference, MPPIntegrationConstants.TableColumnIntegrationCon);
            AlfaButton oBtnSyncMPPFile = anObject.FindButtonByName("mnSyncMicrosoftProjectPlanFile");
            // Visibility is only ever set to false here; when a connection reference exists, the
            // button keeps whatever visibility it already had.
            if (oBtnSyncMPPFile != null && AlfaReference.IsNullOrEmpty(oAlfaRef))
            {
                oBtnSyncMPPFile.Visible = false;
            }
            AlfaProjectManagerHelper aProjectManagerHelper = new AlfaProjectManagerHelper();
            string strStereotypeText = aProjectManagerHelper.GetStereotTypeText(Cntx, Cntx.GetStrValue(anObject.BaseReference, MPPIntegrationConstants.TableColumnStereotype));
            AlfaButton oExportMPPFile = anObject.FindButtonByName("ExportSelectedProjectAsMPP");
            if (oExportMPPFile != null)
            {
                // string.Format places the stereotype text only where the translated caption has a
                // {0} placeholder; without one, the stereotype text is dropped.
                oExportMPPFile.Caption = string.Format(ExtensionsTr.Translate("Export to MS Project File...", bChangeCapitalResultToTitleCase: true), strStereotypeText);
            }
            FileHelper.WriteLogs("MPPIntegrationManager.EnableButtons() execution completed.", Cntx.LogWriter, AlfaLogEntryType.NONE, null);
        }
    }
}
