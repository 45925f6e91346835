/*
 * Backs the editor for an ADIF export job schedule. On entry it hides the daily, weekly and
 * monthly control groups, and for an existing or already named schedule it loads the stored
 * schedule into exJS. Later callbacks fill the scheme list and the IDOC tree from that state. On
 * exit it requires a scheme, validates the view, and reads the scheme parameters and the IDOC
 * choice. It then builds a GaldaTochedule from the view and writes it back, refreshes dependencies
 * and completion jobs, cancels the old schedule when editing, and registers the next run.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using Briritor.Extensions.Helpers;
using System;
using System.Linq;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class ALFA_ADIFExport_JS_Editor : JSArtifactEditorHandler
    {
        /// <summary>
        /// Set once in OnEnterView; it decides whether later callbacks load and reuse the stored
        /// schedule.
        /// </summary>
        private bool isEdit = false;

        private GaldaTochedule exJS = default(GaldaTochedule);

        private AlfaDataSet dsIdoc = default(AlfaDataSet);

        /// <summary>
        /// Starts at 1 and is passed by reference to GetIdocDataSet, so any value written back
        /// carries into the next OnGetData call.
        /// </summary>
        private int TreeLevel = 1;

        private AlfaReference prevIdoc = AlfaReference.Empty;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            JSUtility.ShowDailyControls(aView, false);

            JSUtility.ShowWeeklyControls(aView, false);

            JSUtility.ShowMonthlyControls(aView, false);

            string name = Cntx.GetStrValue(aView.BaseReference, "Name");
            // Edit mode when the instance already exists or, if new, already has a non-blank name;
            // a new instance with an empty Name gives false, while a new instance named "Nightly"
            // gives true.
            isEdit = !Cntx.IsInstanceNew(aView.BaseReference) || !string.IsNullOrWhiteSpace(name);

            pisEdit = isEdit;

            if (isEdit)
            {
                // Loaded only in edit mode; for a new schedule exJS stays null, which OnGetData
                // handles with exJS?.IDOC.
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                pexJS = exJS;
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnFileLocationChange(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetBriritorDBCon(IAlfaView aView, IAlfaControl aCtrl)
        {
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            string locationType = "IDOC Folder";

            // The location type is fixed to IDOC Folder, the same value OnExitView stores as
            // FileLocationType; exJS?.IDOC passes null when no stored schedule was loaded.
            JSUtility.GetIdocDataSet(Cntx, "ADIFExport", locationType, anObject, dsIdoc,ref TreeLevel, isEdit, prevIdoc, exJS?.IDOC);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSchemeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (pdsParameters != null)
            {
                // Discards the parameters gathered for the previously selected scheme when the
                // selection changes.
                pdsParameters.Clear();
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            aCtrl.DataSet = JSDBQuery.GetADIFSchemes(Cntx, "ADIF_ExportScheme");
            string scheme = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
            // Preselects the scheme already stored on the object, so an edit shows the current
            // choice.
            aCtrl.DataSet.Select(scheme, true);
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                JSUtility.InitializeOnEdit(aView, exJS);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);

            var parametersControl = (AlfaControl)aView.FindControl("pADIFImportSchemeParameters");
            var idocPresentation = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl("PresentationIdoc")).PresentationObject;
            var startDate = (AlfaControl)aView.FindControl("eStartDate");
            // Nothing is validated or saved when the parameters control is not on the view.
            if (parametersControl != null)
            {
                var paramDS = (AlfaPresentationDataSet)parametersControl.PresentationObject;

                string scheme = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
                if (string.IsNullOrWhiteSpace(scheme))
                {
                    throw new Exception(JSErrorMsg.NoScheme.Tr());
                }

                JSUtility.ValidateInput(Cntx, aView);
                var schemeParams = JSUtility.ReadSchemeParameters(paramDS.DataSet);


                var jobschedule = new GaldaTochedule();

                var idocInfo = JSUtility.GetIdocInfo(idocPresentation.DataSet);

                // The IDOC field is changed only when GetIdocInfo reports an update: a non-empty
                // reference is stored and an empty one clears the field. Without an update, the
                // stored IDOC stays as it was.
                if (idocInfo.Update)
                {
                    if (!AlfaReference.IsNullOrEmpty(idocInfo.Idoc))
                    {
                        Cntx.PutValue(aView.BaseReference, "IDOC", idocInfo.Idoc);
                    }
                    else
                    {
                        Cntx.ClearValue(aView.BaseReference, "IDOC");
                    }
                }

                var recurrencePattern = JSUtility.GetRecurrencePattern(Cntx, aView);
                
                jobschedule.Name = Cntx.GetStrValue(aView.BaseReference, "Name");
                jobschedule.RecurrencePattern = recurrencePattern;
                jobschedule.ADIF_SCHEME_NAME = scheme;
                jobschedule.REFSTR = aView.BaseReference;
                jobschedule.Arguments.ArgumentType = ArgumentTypes.ADIFExport;
                // SchemeParameters is set only when the scheme yielded parameters; otherwise
                // Arguments keeps whatever it held on construction.
                if (schemeParams.Count > 0)
                {
                    jobschedule.Arguments.SchemeParameters = schemeParams;
                }
                JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, jobschedule);
                Cntx.PutValue(aView.BaseReference, "FileLocationType", "IDOC Folder");

                JSUtility.UpdateJobDependency(Cntx, aView);
                JSUtility.UpdateOnCompletionJobs(Cntx, aView);
                // Runs only in edit mode and before UpdateNextRunAndRegisterWakeUp, so whatever
                // CancelAllSchedule removes is gone before the new pattern is registered.
                if (isEdit)
                {
                    JSUtility.CancelAllSchedule(Cntx, aView.BaseReference, null);
                }
                JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, jobschedule);
            }
        }
    }
}
