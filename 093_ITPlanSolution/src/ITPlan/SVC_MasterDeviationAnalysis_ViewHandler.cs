/*
 * Presentation handler for a master deviation analysis. OnGetData fetches a
 * ServiceRegistryManager, asks it for deviation details, shows any warning messages in the caption
 * bar and adds an icon legend. OnExecuteAction reuses the manager kept by OnGetData to update all
 * service details from the registry, then requests a refresh. OnGetData must therefore run on the
 * same instance before an action can do anything.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using ITPlanSolution;
using System;
using System.Linq;

namespace ITPlan
{
    [AlfaClass("ViewHandler")]
    public class SVC_MasterDeviationAnalysis_ViewHandler : AlfaExecutable
    {
        /// <summary>
        /// Set only by OnGetData and read by OnExecuteAction; it is null until data has been
        /// fetched once.
        /// </summary>
        protected ServiceRegistryManager srManager;

        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                srManager = ServiceRegistryManager.GetManager(Cntx, anObject.View);
                var warnings = srManager.GetMasterDeviationDetails(anObject, anObject.BaseReference);
                if (warnings != null)
                {
                    // Null or blank messages are dropped and the rest joined with ';', e.g. "a", "
                    // ", "b" gives "a;b".
                    anObject.CaptionBarString = string.Join(";", warnings.Details.Where(s => !String.IsNullOrWhiteSpace(s?.Message)).Select(s => s.Message));
                }
                CreateImageLegend(anObject);
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                ErrorState result = null;
                // Without an earlier OnGetData, result stays null and the action sets no message
                // and triggers no refresh.
                if (srManager != null)
                {
                    result = srManager.UpdateAllServiceDetailsFromSR(anObject);
                }
                if (result != null)
                {
                    anInfo.Message = string.Join(";", result.Details.Where(s => !String.IsNullOrWhiteSpace(s?.Message)).Select(s => s.Message));
                    anInfo.NextOperation = ButtonOperation.Refresh;
                }
            }
            catch (Exception anException)
            {
                anObject.ErrorState.Set(anException, AppError.Error);
            }
        }

        /// <summary>
        /// Adds one legend group with four icons keyed by image name and a translated description;
        /// layout and icon type take their enum defaults.
        /// </summary>
        public static void CreateImageLegend(AlfaPresentationDataSet anObject)
        {
            var legend = anObject.CreateLegend();
            var legendHeader = ITPlanSolution.SolTr.Translate("Icon Descriptions");
            var iconGroup = legend.CreateGroup(legendHeader);
            iconGroup.Layout = default(AlfaPOLegendLayoutType);
            iconGroup.CreateIcon("ItemAddedNewly", default(AlfaIconType), ITPlanSolution.SolTr.Translate("Object added to the master repository."));
            iconGroup.CreateIcon("ItemRemoved", default(AlfaIconType), ITPlanSolution.SolTr.Translate("Object removed from the master repository."));
            iconGroup.CreateIcon("ItemChangedExternal", default(AlfaIconType), ITPlanSolution.SolTr.Translate("Object changed in the master repository."));
            iconGroup.CreateIcon("ItemUnchanged", default(AlfaIconType), ITPlanSolution.SolTr.Translate("Object unchanged."));
        }
    }
}
