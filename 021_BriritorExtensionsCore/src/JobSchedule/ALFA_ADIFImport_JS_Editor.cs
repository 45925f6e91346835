/*
 * Runs the editor view for an ADIF import job schedule. On entry it hides the daily, weekly and
 * monthly recurrence controls and, for an existing or named instance, loads the stored schedule.
 * Control-data and presentation handlers fill the connection, scheme and IDOC lists, and the click
 * handlers enable or disable the file-location controls as the scheme or location type changes. On
 * exit it validates the view, builds a new schedule from the view values, the scheme parameter
 * grid and the resolved file path, then saves common values, dependencies and completion jobs,
 * cancels old schedules when editing, and registers the next run. The other handlers read the
 * isEdit, exJS, dsIdoc, prevIdoc and TreeLevel state that OnEnterView and OnFileLocationChange
 * set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuanoLix;
using AlfaCore;
using Briritor;
using Briritor.Extensions.Helpers;
using PrideRen;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClassAttribute("EditorHandler")]
    public class ALFA_ADIFImport_JS_Editor : JSArtifactEditorHandler
    {
        /// <summary>
        /// True when the instance is not new or already has a name. It decides whether the stored
        /// schedule is loaded, applied to the view after init, and its schedules cancelled on exit.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Stored schedule, loaded in OnEnterView only when editing; otherwise it stays null, which
        /// is why OnGetData reads its IDOC through a null-conditional.
        /// </summary>
        private GaldaTochedule exJS;
        /// <summary>
        /// Passed by ref to GetIdocDataSet, so that call can change it and the new value carries
        /// into the next presentation refresh.
        /// </summary>
        private int TreeLevel = 1;
        /// <summary>
        /// prevIdoc and dsIdoc are also handed to GetIdocDataSet; OnFileLocationChange resets both
        /// so the next IDOC listing starts without the earlier state.
        /// </summary>
        private AlfaReference prevIdoc = AlfaReference.Empty;
        private AlfaDataSet dsIdoc = null!;

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            JSUtility.ShowDailyControls(aView, false);
            JSUtility.ShowWeeklyControls(aView, false);
            JSUtility.ShowMonthlyControls(aView, false);

            string name = Cntx.GetStrValue(aView.BaseReference, "Name");
            // A new instance that already has a non-blank Name also counts as an edit, so its
            // schedule is looked up too.
            isEdit = !Cntx.IsInstanceNew(aView.BaseReference) || !string.IsNullOrWhiteSpace(name);
            // Mirrors the flag and, below, the loaded schedule into the inherited pisEdit and
            // pexJS so the base handler works from the same values.
            pisEdit = isEdit;

            if (isEdit)
            {
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                pexJS = exJS;
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
        public void OnSchemeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            string adifSchemeName = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
            // A blank scheme leaves the location controls as they are and also skips clearing the
            // parameter grid.
            if (string.IsNullOrWhiteSpace(adifSchemeName))
            {
                return;
            }

            ADIF_Scheme? adifScheme = null;
            adifScheme = JSDBQuery.GetADIFScheme(Cntx, adifSchemeName);
            // Only a scheme tagged ADIF_ImportScheme toggles the location controls; a missing
            // scheme or one with another tag still reaches the parameter clear below.
            if (adifScheme is not null && adifScheme.OBJXMLTAG == "ADIF_ImportScheme")
            {
                ADIF_ImportScheme importScheme = (ADIF_ImportScheme)adifScheme;
                AlfaControl cbFileLocation = (AlfaControl)aView.FindControl("cbFileLocation");
                // The location combo and the manual path field are enabled only when the import
                // scheme requires import data.
                cbFileLocation.Enabled = importScheme.ImportDataRequired;
                AlfaControl lblManualPath = (AlfaControl)aView.FindControl("ePath");
                lblManualPath.Enabled = importScheme.ImportDataRequired;
            }

            // Empties the scheme parameter dataset so it no longer holds the previous scheme's
            // values; the null-conditional skips this when no dataset exists.
            pdsParameters?.Clear();
        }

        [AlfaMethodAttribute("EditorHandler", "OnButtonClick")]
        public void OnFileLocationChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            dsIdoc = null;
            prevIdoc = AlfaReference.Empty;
            AlfaControl lblManualPath = (AlfaControl)aView.FindControl("ePath");
            AlfaControl lblPresentationIdoc = (AlfaControl)aView.FindControl("PresentationIdoc");
            string fileLocation = Cntx.GetStrValue(aView.BaseReference, "FileLocationType");
            // The two IDOC types enable the IDOC tree and disable the manual path, and the two
            // system types do the reverse. Any other value, treated as server repository, enables
            // both. Path presence is Always except for the system types, where it is None.
            switch (fileLocation)
            {
                case "IDOC File":
                    lblManualPath.Enabled = false;
                    lblPresentationIdoc.Enabled = true;
                    lblManualPath.ControlDef.Presence = PropPresence.Always;
                    break;
                case "IDOC Folder":
                    lblManualPath.Enabled = false;
                    lblPresentationIdoc.Enabled = true;
                    lblManualPath.ControlDef.Presence = PropPresence.Always;
                    break;
                case "System File":
                    lblPresentationIdoc.Enabled = false;
                    lblManualPath.Enabled = true;
                    lblManualPath.ControlDef.Presence = PropPresence.None;
                    break;
                case "System Folder":
                    lblPresentationIdoc.Enabled = false;
                    lblManualPath.Enabled = true;
                    lblManualPath.ControlDef.Presence = PropPresence.None;
                    break;
                default: //Server Repository
                    lblPresentationIdoc.Enabled = true;
                    lblManualPath.Enabled = true;
                    lblManualPath.ControlDef.Presence = PropPresence.Always;
                    break;
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetBriritorDBCon(IAlfaView aView, IAlfaControl aCtrl)
        {
            AlfaDataSet connectionDS = JSDBQuery.GetBriritorConnections(Cntx);
            aCtrl.DataSet = connectionDS;
        }

        [AlfaMethodAttribute("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The Data of the cbFileLocation control tells GetIdocDataSet which location type to
            // list for.
            AlfaControl rgManualPath = (AlfaControl)anObject.View.FindControl("cbFileLocation");
            
            // The stored IDOC is passed only when a schedule was loaded; for a new instance exJS
            // is null and null is passed.
            JSUtility.GetIdocDataSet(Cntx, "ADIFImport", rgManualPath.Data, anObject, dsIdoc, ref TreeLevel, isEdit, prevIdoc, exJS?.IDOC);
        }
        [AlfaMethodAttribute("EditorHandler", "OnGetControlData")]
        public void OnGetScheme(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The list holds only import schemes, and the scheme already stored on the instance is
            // preselected.
            aCtrl.DataSet = JSDBQuery.GetADIFSchemes(Cntx, "ADIF_ImportScheme");
            string selectedScheme = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
            aCtrl.DataSet.Select(selectedScheme);
        }
        [AlfaMethodAttribute("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                // exJS was loaded in OnEnterView whenever isEdit is true, so it is expected to be
                // set here.
                JSUtility.InitializeOnEdit(aView, exJS!);
            }
        }
        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);

            AlfaControl schemeParameters = (AlfaControl)aView.FindControl("pADIFImportSchemeParameters");
            AlfaPresentationDataSet pdIdoc = (AlfaPresentationDataSet)((AlfaControl)aView.FindControl("PresentationIdoc")).PresentationObject!;

            // A view without the parameter control returns here, before any validation or saving.
            if (schemeParameters is null)
            {
                return;
            }

            AlfaPresentationDataSet pdSchemeParameters = (AlfaPresentationDataSet)schemeParameters.PresentationObject!;
            string adifSchemeName = Cntx.GetStrValue(aView.BaseReference, "ADIF_SCHEME_NAME");
            if (string.IsNullOrWhiteSpace(adifSchemeName))
            {
                // A scheme name is required before anything is written.
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoScheme));
            }

            JSUtility.ValidateInput(Cntx, aView);

            // Scheme parameters come from the rows of the parameter grid.
            List<SchemeParameter> schemeParams = JSUtility.ReadSchemeParameters(pdSchemeParameters.DataSet!);
            
            GaldaTochedule js = new GaldaTochedule();
            IdocInfo idocInfo = JSUtility.GetIdocInfo(pdIdoc.DataSet!);
            // When Update is set, the IDOC choice is written back: a chosen IDOC replaces FilePath
            // on the instance, and an empty choice clears IDOC.
            if (idocInfo.Update)
            {
                if (!AlfaReference.IsNullOrEmpty(idocInfo.Idoc))
                {
                    Cntx.ClearValue(aView.BaseReference, "FilePath");
                    Cntx.PutValue(aView.BaseReference, "IDOC", idocInfo.Idoc);
                }
                else
                {
                    Cntx.ClearValue(aView.BaseReference, "IDOC");
                }

                js.IDOC = idocInfo.Idoc;
            }

            string filePath = string.Empty;
            string fileLocation = Cntx.GetStrValue(aView.BaseReference, "FileLocationType");
            string manualPath = Cntx.GetStrValue(aView.BaseReference, "FilePath");

            // Validates the choice for its location type; only the two system types return a path,
            // while the IDOC types and server repository return an empty string.
            filePath = GetFileLocation(fileLocation, manualPath, idocInfo);
            js.FilePath = filePath;
            JSRecurrencePattern rp = JSUtility.GetRecurrencePattern(Cntx, aView);

            js.Name = Cntx.GetStrValue(aView.BaseReference, "Name");
            js.RecurrencePattern = rp;
            js.IDOC = idocInfo.Idoc;
            js.ADIF_SCHEME_NAME = adifSchemeName;
            js.REFSTR = aView.BaseReference;
            js.Arguments.ArgumentType = ArgumentTypes.ADIFImport;

            // Parameters are set only when the grid had rows; otherwise Arguments keeps the
            // SchemeParameters it already has.
            if(schemeParams.Count>0)
            js.Arguments.SchemeParameters = schemeParams;
            // The file check runs only for the System File type with a non-blank path.
            if(!string.IsNullOrWhiteSpace(filePath) && fileLocation.Equals("System File"))
            {
                JSUtility.ValidateFile(Cntx, filePath);
            }
            
            // Order matters: common values, dependencies and completion jobs are saved, old
            // schedules are cancelled when editing, and only then is the next run registered.
            JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, js);

            JSUtility.UpdateJobDependency(Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(Cntx, aView);
            if (isEdit)
            {
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference);
            }

            JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, js);
        }     

        /// <summary>
        /// Checks that the selection fits the location type, throwing a translated error when it
        /// does not. Returns the manual path for the system types and an empty string otherwise.
        /// </summary>
        private string GetFileLocation(string fileLocationType, string manualPath, IdocInfo idocInfo)
        {
            string filePath = string.Empty;
            // A blank location type skips every check and yields an empty path.
            if (string.IsNullOrWhiteSpace(fileLocationType))
            {
                return filePath;
            }

            AlfaDocMan alfaDocMan = new AlfaDocMan(Cntx.ModelSource);
            switch (fileLocationType)
            {
                case "IDOC File":
                    // IDOC checks run only when the selection was updated. For example, choosing a
                    // folder under IDOC File throws NoIdocFile, and choosing a document under IDOC
                    // Folder throws NoIdocFolder.
                    if (idocInfo.Update)
                    {
                        if (AlfaReference.IsNullOrEmpty(idocInfo.Idoc) )
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoIdocFile));
                        }
                        else if (alfaDocMan.GetNodeInfoFromRef(idocInfo.Idoc).IsFolder)
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoIdocFile));
                        }
                    }
                    break;
                case "IDOC Folder":
                    if (idocInfo.Update)
                    {
                        if (AlfaReference.IsNullOrEmpty(idocInfo.Idoc))
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoIdocFolder));
                        }
                        else if (alfaDocMan.GetNodeInfoFromRef(idocInfo.Idoc).IsDocument)
                        {
                            throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoIdocFolder));
                        }
                    }

                    break;
                case "System File":
                    if (string.IsNullOrWhiteSpace(manualPath))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoSystemFile));
                    }
                    filePath = manualPath;
                    break;
                case "System Folder":
                    if (string.IsNullOrWhiteSpace(manualPath))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoSystemFolder));
                    }

                    // File.GetAttributes throws when the path does not exist. An existing path
                    // without the Directory flag, such as a plain file, throws NoSystemFolder.
                    FileAttributes attributes = File.GetAttributes(manualPath);
                    if (!attributes.HasFlag(FileAttributes.Directory))
                    {
                        throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoSystemFolder));
                    }

                    filePath = manualPath;
                    break;
                // Server repository needs no check and returns an empty path.
                default: //Server Repository
                    break;
            }

            return filePath;
        }

    }
}
