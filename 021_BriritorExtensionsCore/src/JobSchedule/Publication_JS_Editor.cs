/*
 * Editor handler for a job schedule that runs the GeneratePublication scheme. When an existing
 * schedule is opened, OnEnterView loads it into exJS. The OnGet* handlers then fill each list and
 * preselect the value stored under the matching "@..." argument. On exit, the view's selections
 * are written back as scheme parameters with those same names, so loading and saving round-trip.
 * The schedule is then rebuilt: its IDOC folder, recurrence, common values, dependencies and
 * follow-up jobs are updated. An existing schedule is cancelled before the next run is registered
 * again.
 */
using System;
using System.Collections.Generic;
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using static AlfaCore.MMUseCaseManager;
using PrideRen;
using FenmeTo;
using ITPlanSolution;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler", "")]
    public class Publication_JS_Editor : JSArtifactEditorHandler
    {
        /// <summary>
        /// Passed by ref to JSUtility.GetIdocDataSet, which may change it between calls.
        /// </summary>
        int TreeLevel = 1;
        bool isEdit;
        /// <summary>
        /// The schedule loaded on entry; it stays null for a new schedule. The OnGet* handlers pass
        /// it to GetJobScheduleUserArg to find the values to preselect.
        /// </summary>
        private GaldaTochedule exJS;

        /// <summary>
        /// Starts empty and is passed unchanged to GetIdocDataSet in this class.
        /// </summary>
        AlfaReference prevIdoc = AlfaReference.Empty;
        AlfaDataSet dsIdoc;
        /// <summary>
        /// Built on first use by OnGetPublication and reused on later calls.
        /// </summary>
        AlfaDataSet dsPublication;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);
            JSUtility.ShowDailyControls(aView, false);
            JSUtility.ShowWeeklyControls(aView, false);
            JSUtility.ShowMonthlyControls(aView, false);
            string oldName = Cntx.GetStrValue(aView.BaseReference, "Name");
            // The view counts as an edit if its instance is already stored, or if it already has a
            // non-blank Name.
            isEdit = !Cntx.IsInstanceNew(aView.BaseReference) || !string.IsNullOrWhiteSpace(oldName);
            // Copies the state into the inherited pisEdit and pexJS members, so the base handler
            // sees the same edit state and schedule.
            pisEdit = isEdit;
            if (isEdit)
            {
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                pexJS = exJS;
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            string caption = "IDOC Folder";
            // Fills the IDOC folder tree under the "IDOC Folder" caption. The current folder is
            // passed only when editing, because exJS?.IDOC is null for a new schedule.
            JSUtility.GetIdocDataSet(base.Cntx, "Publication", caption, anObject,
                dsIdoc, ref TreeLevel, isEdit, this.prevIdoc, exJS?.IDOC);
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnSchemeChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // Changing the scheme discards any parameters entered for the previous one.
            if (pdsParameters != null)
            {
                pdsParameters.Clear();
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPublication(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (dsPublication == null)
            {
                dsPublication = JSUtility.GetPublicationDataSet(base.Cntx);
            }
            // Reads the publication name saved as "@PublicationName", the same name OnExitView
            // uses when writing it.
            string selectedValue = JSUtility.GetJobScheduleUserArg(exJS, "@PublicationName");
            aCtrl.DataSet = dsPublication;
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                aCtrl.DataSet.Select(selectedValue, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPublicationReport(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The list is loaded only when empty, so later calls keep any rows already present and
            // only redo the selection.
            if (aCtrl.DataSet.Count == 0)
            {
                aCtrl.DataSet = CommonUtils.GetReportsByCatogory(base.Cntx, UseCases.JobScheduler, Scopes.Report);
            }
            string selectedValue = JSUtility.GetJobScheduleUserArg(exJS, "@Report");
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                // The report is stored as the string form of a reference, so it is rebuilt as an
                // AlfaReference before selecting it.
                AlfaReference reference = new AlfaReference(selectedValue);
                aCtrl.DataSet.Select(reference, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetPublicationAttachReport(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (aCtrl.DataSet.Count == 0)
            {
                aCtrl.DataSet = CommonUtils.GetReportsByCatogory(base.Cntx, UseCases.JobScheduler, Scopes.Report);
            }
            string selectedValue = JSUtility.GetJobScheduleUserArg(exJS, "@AttachToObjectsReport");
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                AlfaReference reference = new AlfaReference(selectedValue);
                aCtrl.DataSet.Select(reference, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetDocumentCategory(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (aCtrl.DataSet.Count == 0)
            {
                // Filled from the enum named by JSConstants.EnumAlfaDocCategory, and only when the
                // list is empty.
                aCtrl.DataSet = Cntx.CreateEnumDataSet(JSConstants.EnumAlfaDocCategory, false, false);
            }
            string selectedValue = JSUtility.GetJobScheduleUserArg(exJS, "@DocCategoryForAttachment");
            if (!string.IsNullOrWhiteSpace(selectedValue))
            {
                aCtrl.DataSet.Select(selectedValue, true);
            }
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnClassChange(IAlfaView aView, IAlfaControl aCtrl)
        {
            // A blank class leaves the base-object selector as it was.
            string @string = aCtrl.DataSet.GetSelectedValue(0, false);
            if (string.IsNullOrWhiteSpace(@string))
            {
                return;
            }
            AlfaControl alfaControl = aView.FindControl("esBaseObject") as AlfaControl;
            // Restricts the object picker on esBaseObject to objects of the chosen class.
            alfaControl.ControlDef.ObjectSelector = base.Cntx.ModelSource.Solution.GetClassSelector(@string);
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetClassNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            if (aCtrl.DataSet.Count == 0)
            {
                AlfaDataSet alfaDataSet = JSUtility.GetSearchableClasses(base.Cntx);
                // Adds a row at index 0, ahead of the searchable classes.
                alfaDataSet.InsertRow(0);
                aCtrl.DataSet = alfaDataSet;
            }
            string selectedvalue = JSUtility.GetJobScheduleUserArg(exJS, "@BaseObject");
            if (!string.IsNullOrWhiteSpace(selectedvalue))
            {
                AlfaControl alfaControl = aView.FindControl("esBaseObject") as AlfaControl;
                AlfaReference reference = new AlfaReference(selectedvalue);
                AlfaRefImage aImage = new AlfaRefImage(reference);
                // The image is looked up for the stored reference. If none is found, the image
                // stays null and the reference is still shown.
                aImage.Image = base.Cntx.ModelSource.GetRefImage(reference)?.Image;
                alfaControl.RefImage = aImage;

                // The class is derived from the stored object's ClassId, so the class list and the
                // picker's selector both match the saved base object.
                string className = base.Cntx.GetClassName(reference.ClassId);
                aCtrl.DataSet.Select(className, true);
                alfaControl.ControlDef.ObjectSelector = base.Cntx.ModelSource.Solution.GetClassSelector(className);
            }
        }


        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                // Runs after all controls exist, so the stored schedule's values can be put into
                // them.
                JSUtility.InitializeOnEdit(aView, exJS);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // The base handler runs first; the publication-specific checks and the saving follow
            // it.
            base.OnExitView(aView, bRes);
            AlfaControl alfaControl = aView.FindControl("cbPublication") as AlfaControl;
            AlfaPresentationDataSet alfaPresentationDataSet = (aView.FindControl("PresentationIdoc") as AlfaControl).PresentationObject as AlfaPresentationDataSet;
            AlfaControl alfaControl2 = aView.FindControl("cbReport") as AlfaControl;
            AlfaControl alfaControl3 = aView.FindControl("esBaseObject") as AlfaControl;
            AlfaControl alfaControl4 = aView.FindControl("cbATOReport") as AlfaControl;
            AlfaReference reference = alfaControl2.DataSet.GetFirstSelectedRow()?.Reference;
            AlfaReference reference2 = alfaControl4.DataSet.GetFirstSelectedRow()?.Reference;
            string controlValue = aView.GetControlValue("cbDocCategory", false);
            string controlValue2 = aView.GetControlValue(JSControlNames.cbClass, false);
            AlfaReference reference3 = alfaControl3.RefImage?.Reference;
            // Choosing a class without picking an object of it is rejected before anything is
            // written.
            if (!string.IsNullOrWhiteSpace(controlValue2) && AlfaReference.IsNullOrEmpty(reference3))
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoBaseObject));
            }
            // The GeneratePublication scheme must exist, or the save stops with an error.
            ADIF_Scheme aDIFScheme = JSDBQuery.GetADIFScheme(base.Cntx, JSConstants.GeneratePublicationSchemeName);
            if (aDIFScheme == null)
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoScheme));
            }
            JSUtility.ValidateInput(base.Cntx, aView);
            List<SchemeParameter> list = new List<SchemeParameter>();
            // "@PublicationName" is always added, even when nothing is selected. The other
            // parameters are added only when they have a value, so the list is never empty here.
            string selectedValue = alfaControl.DataSet.GetSelectedValue(0, false);
            SchemeParameter schemeParameter = new SchemeParameter();
            schemeParameter.Name = "@PublicationName";
            schemeParameter.TypeString = AlfaValueType.String.ToString();
            schemeParameter.Type = AlfaValueType.String;
            schemeParameter.Value = selectedValue;
            list.Add(schemeParameter);
            // Reference parameters are stored by their string form. OnGetPublicationReport and the
            // other handlers turn that string back into an AlfaReference.
            if (!AlfaReference.IsNullOrEmpty(reference))
            {
                SchemeParameter schemeParameter2 = new SchemeParameter();
                schemeParameter2.Name = "@Report";
                schemeParameter2.TypeString = AlfaValueType.Reference.ToString();
                schemeParameter2.Type = AlfaValueType.Reference;
                schemeParameter2.Value = reference.ToString();
                list.Add(schemeParameter2);
            }
            if (!AlfaReference.IsNullOrEmpty(reference2))
            {
                SchemeParameter schemeParameter3 = new SchemeParameter();
                schemeParameter3.Name = "@AttachToObjectsReport";
                schemeParameter3.TypeString = AlfaValueType.Reference.ToString();
                schemeParameter3.Type = AlfaValueType.Reference;
                schemeParameter3.Value = reference2.ToString();
                list.Add(schemeParameter3);
            }
            if (!string.IsNullOrWhiteSpace(controlValue))
            {
                SchemeParameter schemeParameter4 = new SchemeParameter();
                schemeParameter4.Name = "@DocCategoryForAttachment";
                schemeParameter4.TypeString = AlfaValueType.String.ToString();
                schemeParameter4.Type = AlfaValueType.String;
                schemeParameter4.Value = controlValue;
                list.Add(schemeParameter4);
            }
            if (!AlfaReference.IsNullOrEmpty(reference3))
            {
                SchemeParameter schemeParameter5 = new SchemeParameter();
                schemeParameter5.Name = "@BaseObject";
                schemeParameter5.TypeString = AlfaValueType.Reference.ToString();
                schemeParameter5.Type = AlfaValueType.Reference;
                schemeParameter5.Value = reference3.ToString();
                list.Add(schemeParameter5);
            }
            GaldaTochedule aJS = new GaldaTochedule();
            IdocInfo idocInfo = JSUtility.GetIdocInfo(alfaPresentationDataSet.DataSet);
            // The stored IDOC value changes only when the folder tree reports an update: it is set
            // for a chosen folder and cleared for an empty one. aJS.IDOC is assigned idocInfo.Idoc
            // below in either case.
            if (idocInfo.Update)
            {
                if (!AlfaReference.IsNullOrEmpty(idocInfo.Idoc))
                {
                    base.Cntx.PutValue(aView.BaseReference, "IDOC", idocInfo.Idoc);
                }
                else
                {
                    base.Cntx.ClearValue(aView.BaseReference, "IDOC");
                }
            }
            JSRecurrencePattern recurrencePattern = JSUtility.GetRecurrencePattern(base.Cntx, aView);
            aJS.RecurrencePattern = recurrencePattern;
            aJS.Name = base.Cntx.GetStrValue(aView.BaseReference, "Name");
            aJS.ADIF_SCHEME_NAME = aDIFScheme.Name;
            aJS.REFSTR = aView.BaseReference;
            aJS.IDOC = idocInfo.Idoc;
            aJS.Arguments.ArgumentType = ArgumentTypes.Publication;
            if (list.Count > 0)
            {
                aJS.Arguments.SchemeParameters = list;
            }
            JSUtility.UpdateCommonValues(base.Cntx, aView.BaseReference, aJS);
            
            // The location type is always written as "IDOC Folder", the same caption used when
            // filling the tree.
            base.Cntx.PutValue(aView.BaseReference, "FileLocationType", "IDOC Folder");                       
            JSUtility.UpdateJobDependency(base.Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(base.Cntx, aView);
            if(isEdit)
            {
                // When editing, all existing schedules for this object are cancelled before the
                // next run is registered again from the new settings.
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference, null);
            }
            JSUtility.UpdateNextRunAndRegisterWakeUp(base.Cntx, aView.BaseReference, aJS);
        }
    }
}
