/*
 * Builds and saves a job schedule that rescans indicators, driven by four cascading lists: class,
 * evaluation type, indicator type and report. OnEnterView decides whether an existing schedule is
 * being edited and loads it. In edit mode each data handler then reselects the argument stored in
 * that schedule. Changing the class or evaluation type makes the lists below it clear or reload.
 * OnExitView checks the selections and turns them into string scheme parameters on a new schedule
 * object. It then writes common values, dependencies and completion jobs, cancels the existing
 * schedules when editing, and registers the next run.
 */
using Briritor.Extensions.Helpers;
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class ALFA_RescanIndicator_JS_Editor : JSArtifactEditorHandler
    {
        /// <summary>
        /// Edit mode covers an existing instance and a new instance that already has a name. It
        /// decides whether handlers reselect stored arguments and whether OnExitView cancels the
        /// schedules already registered.
        /// </summary>
        private bool isEdit = false;
        /// <summary>
        /// Loaded once in OnEnterView and handed to JSUtility.InitializeOnEdit in OnInitComplete;
        /// the list handlers re-read the schedule instead of using this copy.
        /// </summary>
        private GaldaTochedule exJS;
        /// <summary>
        /// Indicator rows appended by OnAddClick and bound to the indicator configuration panel by
        /// OnAddClick and OnGetIndicatorData.
        /// </summary>
        private AlfaDataSet dsIndicators;

        [AlfaMethod("EditorHandler","OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            JSUtility.ShowDailyControls(aView, false);
            JSUtility.ShowWeeklyControls(aView, false);
            JSUtility.ShowMonthlyControls(aView, false);

            string jsName = Cntx.GetStrValue(aView.BaseReference, "Name");
            // A new instance with a blank name gives false, and a new instance named "Nightly"
            // gives true. Any instance that is not new gives true whatever its name.
            isEdit = Cntx.IsInstanceNew(aView.BaseReference) ? (!string.IsNullOrWhiteSpace(jsName)) : true;

            if (isEdit)
            {
                exJS = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                pexJS = exJS;//For Undo
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetClassNames(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The class list is queried only while it is empty, so later fills keep the existing
            // rows and their selection.
            if (aCtrl.DataSet.Count == 0)
            {
                aCtrl.DataSet = JSDBQuery.GetIndicatorSuportedClass(Cntx);
            }

            if (isEdit)
            {
                // The schedule is read again from the base reference on each fill. If its REFSTR
                // is empty there is nothing stored to reselect, and the method stops.
                var jsArg = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                if (AlfaReference.IsNullOrEmpty(jsArg.REFSTR))
                {
                    return;
                }

                // The stored value is matched by exact parameter name. If the arguments, the
                // parameter list or the match is missing, null is passed to Select.
                string classNameSelected = jsArg.Arguments?.SchemeParameters?.FirstOrDefault(s => s.Name.Equals("@ClassName"))?.Value;
                aCtrl.DataSet.Select(classNameSelected);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetEvaluations(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The current choice is captured before the data set is replaced so it can be
            // reselected in the new list.
            string evaluationSelected = aCtrl.DataSet.GetSelectedValue(0);

            var cbClass = (AlfaControl)aView.FindControl("cbClass");
            // With no class selected the evaluation list is emptied. OnGetIndicators then finds no
            // evaluation selection and empties itself too, so clearing the class resets both lists
            // below it.
            if (cbClass.DataSet.Selection.Count == 0)
            {
                aCtrl.DataSet.Clear();
                return;
            }

            // Column 0 of the first selected class row holds the class name that picks the
            // evaluation source below.
            string className = cbClass.DataSet
                                .GetFirstSelectedRow()
                                ?.Values[0]
                                ?.Datum
                                ?.ToString();

            // The GlobalIndicatorHost class takes the global evaluation list. Any other class
            // takes the computational list, built from the selected class row.
            if (className.Equals("GlobalIndicatorHost"))
            {
                aCtrl.DataSet = JSUtility.GetGlobalEvaluationTypes(Cntx);
            }
            else
            {
                aCtrl.DataSet = JSUtility.GetComputationalEvaluationTypeDataSet(Cntx, cbClass.DataSet.Selection[0]);
            }

            aCtrl.DataSet.Select(evaluationSelected);

            if (isEdit)
            {
                var jsArg = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                if (AlfaReference.IsNullOrEmpty(jsArg.REFSTR))
                {
                    return;
                }

                // This runs after the earlier choice is restored, so in edit mode the saved
                // @EvaluationType wins on every refresh.
                string evaluationSelectedNext = jsArg.Arguments?.SchemeParameters?.FirstOrDefault(s => s.Name.Equals("@EvaluationType"))?.Value;
                aCtrl.DataSet.Select(evaluationSelectedNext);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetIndicators(IAlfaView aView, IAlfaControl aCtrl)
        {
            string indicatorSelected = aCtrl.DataSet.GetSelectedValue(0);

            var cbEvaluation = (AlfaControl)aView.FindControl("cbEvaluationType");
            if (cbEvaluation.DataSet.Selection.Count == 0)
            {
                aCtrl.DataSet.Clear();
                return;
            }

            var cbClass = (AlfaControl)aView.FindControl("cbClass");
            if (cbClass.DataSet.Selection.Count == 0)
            {
                aCtrl.DataSet.Clear();
                return;
            }

            string className = cbClass.DataSet
                                .GetFirstSelectedRow()
                                ?.Values[0]
                                ?.Datum
                                ?.ToString();

            // The class picks the source again. The global indicator list is keyed by the selected
            // evaluation row's reference, and only the computational branch restores the earlier
            // indicator choice.
            if (className.Equals("GlobalIndicatorHost"))
            {
                aCtrl.DataSet = JSUtility.GetGlobalIndicatorTypes(Cntx, cbEvaluation.DataSet.GetFirstSelectedRow().Reference);
            }
            else
            {
                var dsIndicatorTypes = JSUtility.GetComputationalIndicatorTypeDataSet(Cntx, cbEvaluation.DataSet.Selection[0]);
                aCtrl.DataSet = dsIndicatorTypes;
                aCtrl.DataSet.Select(indicatorSelected);
            }

            if (isEdit)
            {
                var jsArg = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                if (AlfaReference.IsNullOrEmpty(jsArg.REFSTR))
                {
                    return;
                }

                string indicatorSelectedNext = jsArg.Arguments?.SchemeParameters?.FirstOrDefault(s => s.Name.Equals("@IndicatorType"))?.Value;
                aCtrl.DataSet.Select(indicatorSelectedNext);
            }
        }
        

        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetReports(IAlfaView aView, IAlfaControl aCtrl)
        {
            string reportSelected = aCtrl.DataSet.GetSelectedValue(0);

            // Unlike the class list, the report list is queried again on every fill, and the
            // previous choice is carried over.
            AlfaDataSet dsReports = JSDBQuery.GetJobScheduleReports(Cntx);
            aCtrl.DataSet = dsReports;
            aCtrl.DataSet.Select(reportSelected);

            if (isEdit)
            {
                var jsArg = JSUtility.GetJobSchedule(Cntx, aView.BaseReference);
                if (AlfaReference.IsNullOrEmpty(jsArg.REFSTR))
                {
                    return;
                }

                string template = jsArg.Arguments?.SchemeParameters?.FirstOrDefault(s => s.Name.Equals("@Report"))?.Value;
                aCtrl.DataSet.Select(template);
            }
            
        }

        [AlfaMethod("EditorHandler", "OnButtonClick")]
        public void OnAddClick(IAlfaView aView, IAlfaControl aCtrl)
        {
            var cbClass = (AlfaControl)aView.FindControl("cbClass");
            var cbEvaluationType = (AlfaControl)aView.FindControl("cbEvaluationType");
            var cbIndicatorType = (AlfaControl)aView.FindControl("cbIndicatorType");
            var cbReport = (AlfaControl)aView.FindControl("cbReport");
            var pIndicatorConfig = (AlfaControl)aView.FindControl("pIndicatorConfig");
            
            // Without the indicator configuration panel the click does nothing.
            if (pIndicatorConfig == null)
            {
                return;
            }

            var pDataSet = (AlfaPresentationDataSet)pIndicatorConfig.PresentationObject;
            // Columns 0 to 3 of the new row hold class, evaluation type, indicator type and report.
            var newRow = dsIndicators.AddEmptyRow();
            newRow[0].Set(cbClass.DataSet.GetSelectedValue(0));
            newRow[1].Set(cbEvaluationType.DataSet.GetSelectedValue(0));
            newRow[2].Set(cbIndicatorType.DataSet.GetSelectedValue(0));
            newRow[3].Set(cbReport.DataSet.GetSelectedValue(0));
            // Assigning the data set again rebinds the panel so the appended row shows.
            pDataSet.DataSet = dsIndicators;
        }


        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetIndicatorData(AlfaPresentationDataSet anObject)
        {
            anObject.DataSet = dsIndicators;
        }

        [AlfaMethod("EditorHandler", "OnInitComplete")]
        public void OnInitComplete(IAlfaView aView)
        {
            if (isEdit)
            {
                // A new schedule skips this step, because exJS is loaded only in edit mode.
                JSUtility.InitializeOnEdit(aView, exJS);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            base.OnExitView(aView, bRes);

            var cbClass = (AlfaControl)aView.FindControl("cbClass");
            var cbEvaluationType = (AlfaControl)aView.FindControl("cbEvaluationType");
            var cbIndicatorType = (AlfaControl)aView.FindControl("cbIndicatorType");
            var cbReport = (AlfaControl)aView.FindControl("cbReport");

            // The RescanIndicators scheme must exist before any input is read. If it is missing, a
            // translated error is thrown and nothing is saved.
            var scheme = JSDBQuery.GetADIFScheme(Cntx, "RescanIndicators");
            if (scheme == null)
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoScheme));
            }

            JSUtility.ValidateInput(Cntx, aView);

            var arguments = new List<SchemeParameter>();
            string className = cbClass.DataSet.GetSelectedValue(0);
            string evaluationType = cbEvaluationType.DataSet.GetSelectedValue(0);
            string indicatorType = cbIndicatorType.DataSet.GetSelectedValue(0);
            string report = string.Empty;

            //In JobSchedule Task, Single selection is configured in Component Settings
            foreach (var row in cbReport.DataSet.Rows)
            {
                // Only the first selected report row is used, through its column 0. With no
                // selection the report stays empty and no @Report parameter is written.
                if (row.IsSelected)
                {
                    report = row.GetString(0);
                    break;
                }
            }

            // Class, evaluation type and indicator type are required and are checked in that
            // order, so the first blank one decides the error message.
            if (string.IsNullOrWhiteSpace(className))
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoClass));
            }
            if (string.IsNullOrWhiteSpace(evaluationType))
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoEvaluation));
            }
            if (string.IsNullOrWhiteSpace(indicatorType))
            {
                throw new Exception(ExtensionsTr.Tr(JSErrorMsg.NoIndicator));
            }

            // Each argument is stored as a string-typed parameter under the names that
            // OnGetClassNames, OnGetEvaluations, OnGetIndicators and OnGetReports look up when the
            // schedule is opened again.
            var classNameParam = new SchemeParameter();
            classNameParam.Name = "@ClassName";
            classNameParam.TypeString = AlfaValueType.String.ToString();
            classNameParam.Type = AlfaValueType.String;
            classNameParam.Value = className;
            arguments.Add(classNameParam);

            var evaluationParam = new SchemeParameter();
            evaluationParam.Name = "@EvaluationType";
            evaluationParam.TypeString = AlfaValueType.String.ToString();
            evaluationParam.Type = AlfaValueType.String;
            evaluationParam.Value = evaluationType;
            arguments.Add(evaluationParam);

            if (!string.IsNullOrWhiteSpace(indicatorType))
            {
                var indicatorParam = new SchemeParameter();
                indicatorParam.Name = "@IndicatorType";
                indicatorParam.TypeString = AlfaValueType.String.ToString();
                indicatorParam.Type = AlfaValueType.String;
                indicatorParam.Value = indicatorType;
                arguments.Add(indicatorParam);
            }

            if (!string.IsNullOrWhiteSpace(report))
            {
                var reportParams = new SchemeParameter();
                reportParams.Name = "@Report";
                reportParams.TypeString = AlfaValueType.String.ToString();
                reportParams.Type = AlfaValueType.String;
                reportParams.Value = report;
                arguments.Add(reportParams);
            }

            #region Set Job Schedule Object
            // A fresh schedule object is built from the view on each exit; exJS is not modified.
            var jobSchedule = new GaldaTochedule();

            jobSchedule.Name = Cntx.GetStrValue(aView.BaseReference, "Name");

            var recurrencePattern = JSUtility.GetRecurrencePattern(Cntx, aView);
            jobSchedule.RecurrencePattern = recurrencePattern;

            jobSchedule.ADIF_SCHEME_NAME = scheme.Name;
            jobSchedule.REFSTR = aView.BaseReference;
            jobSchedule.Arguments.ArgumentType = ArgumentTypes.RescanIndicators;
            if (arguments.Count > 0)
            {
                jobSchedule.Arguments.SchemeParameters = arguments;
            }

            #endregion

            // Common values, dependencies and completion jobs are written against the base
            // reference before the next run is computed.
            JSUtility.UpdateCommonValues(Cntx, aView.BaseReference, jobSchedule);
            JSUtility.UpdateJobDependency(Cntx, aView);
            JSUtility.UpdateOnCompletionJobs(Cntx, aView);

            if (isEdit)
            {
                // When editing, the schedules already registered for this reference are cancelled
                // before the next run is registered.
                JSUtility.CancelAllSchedule(Cntx, aView.BaseReference);
            }

            JSUtility.UpdateNextRunAndRegisterWakeUp(Cntx, aView.BaseReference, jobSchedule);

        }

    }
}
