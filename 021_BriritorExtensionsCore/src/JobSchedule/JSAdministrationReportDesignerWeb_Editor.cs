/*
 * Edits the settings of a job-schedule administration report inside the report designer.
 * OnEnterView finds the report selected in the designer, makes sure it has a view definition, and
 * deserializes the root control's XML into reportDef. OnGetQuery shows reportDef in a property
 * grid, and OnGetData supplies a property dataset filled from reportDef on the first call. When
 * the view is confirmed, OnExitView rejects any query whose class is not ALFA_JOB_SCHEDULE, then
 * saves the layout and writes reportDef back as XML. The fields carry this state from call to
 * call.
 */
using System;
using Briritor.Extensions.Helpers;
using QuanoLix;
using QuanoLix.Utilities;
using AlfaCore;
using ZendeLin;
using ZendeLin.Expand;
using PrideRen;

namespace Briritor.Extensions.Core.JobSchedule
{
    [AlfaClass("EditorHandler")]
    public class JSAdministrationReportDesignerWeb_Editor : AlfaExecutable
    {
        protected AlfaCore.AlfaReport alfaReport;
        private QuanoLix.AlfaViewDef viewDef;
        private JSAdministrationViewReportDef reportDef;
        protected ReportDesigner reportDesigner;
        protected QuanoLix.AlfaControlDef controlDef;
        private AlfaDataSet propertyDS = null;

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(PrideRen.AlfaView aView)
        {
            try
            {
                // The designer is reached through the view's activator. If that is not a design
                // tree, the result is null, the next line throws, and the catch puts the exception
                // into the view's error state.
                reportDesigner = (((AlfaPresentationObject)aView).Activator as AlfaPresentationDesignTree)?.Designer as ReportDesigner;
                alfaReport = reportDesigner.SelectedNode.Tag as AlfaReport;
                viewDef = alfaReport.ViewDef;
                if (viewDef == null)
                {
                    // A report without a view definition gets a custom report view created from
                    // the model source.
                    viewDef = alfaReport.CreateCustomReportView(Cntx.ModelSource);
                }
                controlDef = CommonUtils.GetRootControlDef(viewDef.Controls);
                // An empty definition is the default, so later handlers always have an object even
                // when no XML is stored; stored XML replaces it.
                reportDef = new JSAdministrationViewReportDef();
                if (controlDef != null && !controlDef.XmlDef.IsEmptyOrNull())
                {
                    reportDef = XmlHelper.XmlDeserialize<JSAdministrationViewReportDef>(controlDef.XmlDef);
                }
                var baseInstance = aView.BaseInstance;
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)aView).ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetQuery(AlfaPresentationPropertyGrid anObject)
        {
            try
            {
                anObject.IsOneValueEditor = true;
                anObject.SelectedObject = new JSAdministrationViewReportQueryDescriptor(reportDef, anObject);
            }
            catch (Exception ex)
            {
                ((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Makes FillProperties run only on the first OnGetData call, so later calls hand back the
        /// same dataset and keep the user's edits.
        /// </summary>
        private bool initialLoad = true;

        [AlfaMethod("EditorHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // The dataset is created once and reused for the lifetime of the handler.
            if (propertyDS == null)
            {
                propertyDS = JSUtility.CreateClassPropsDataSet(Cntx.ModelSource);
            }
            if (initialLoad == true)
            {
                JSUtility.FillProperties(reportDef, propertyDS);
                initialLoad = false;
            }
            anObject.DataSet = propertyDS;
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(AlfaView aView, bool bRes)
        {
            // A cancelled view (bRes false) saves nothing.
            if (!bRes)
            {
                return;
            }
            if (reportDef == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(reportDef.CntxData?.Query))
            {
                var alfaClass = JSUtility.GetClassFromQuery(Cntx.ModelSource, reportDef.CntxData.Query);
                // ClassName becomes null when the query resolves to no class; in that case the
                // check below is skipped and saving goes ahead.
                reportDef.CntxData.ClassName = alfaClass?.Name;
                // A query on any other class, such as one on a workflow class, sets an error
                // naming that class and returns before the layout is saved.
                if (alfaClass != null && !alfaClass.Name.Equals("ALFA_JOB_SCHEDULE"))
                {
                    var errorMsg = (string.Format(JSErrorMsg.InvalidClass.Tr(), reportDef.CntxData.ClassName)).Translate();
                    aView.ErrorState.Set(new Exception(errorMsg), AppError.Error);
                    return;
                }
            }


            reportDef.SaveLayout(propertyDS);
            // Layout values are copied into reportDef in every case, but they are stored as XML
            // and flagged to the designer only when a root control exists.
            if (controlDef != null)
            {
                controlDef.XmlDef = XmlHelper.XmlSerialize(reportDef);
                reportDesigner.SetChanges(alfaReport);
            }
        }
    }
}
