/*
 * Drives a kanban matrix view of projects by passing most view events on to a report object.
 * OnEnterView creates that report, and every forwarding handler uses it, so the view must be
 * entered before data, edit, move, navigation, selector, preview or add events arrive. The create
 * and detach handlers reject actions on the matrix's fixed header rows and columns by setting an
 * error, and several other handlers do nothing at all.
 */
using System;
using QuanoLix;
using ZendeLin;
using MibeNor;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    /// <summary>
    /// 1.	Type ‘DEM_ProjectsKanban’
    /// </summary>
    [AlfaClass("ViewHandler")]
    public class DEM_ProjectsKanban : AlfaExecutable
    {

        /// <summary>
        /// Set only in OnEnterView and used by every forwarding handler, so it stays null until the
        /// view has been entered.
        /// </summary>
        private DEM_ProjectsKanbanReportBase report;


        public DEM_ProjectsKanban()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // A new report replaces the previous one each time the view is entered, so no
                // report state carries over between entries.
                report = new DEM_ProjectsKanbanReportBase(Cntx);
                report.OnEnterView(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetProjectStereotypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            // The handler has no try block, so an exception raised by the report reaches the
            // caller.
            report.GetProjectStereotypes(aView, aCtrl);
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public void GetDemandStereotypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            report.GetDemandStereotypes(aView, aCtrl);
        }

        /// <summary>
        /// Left empty, so new presentation objects get no extra initialisation here.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnInitObject")]
        public void OnInitObject(AlfaPresentationObject anObject)
        {
        }

        /// <summary>
        /// This method is executed when the view requests its presentation data.
        /// </summary>
        /// <param name="anObject">The considered view</param>
        [AlfaMethod("ViewHandler", "OnGetPresentationData")]
        public void OnGetData(AlfaMatrix anObject)
        {
           report.OnGetData(anObject);
        }



        /// <summary>
        /// This method is executed alongside ExecuteAction.
        /// </summary>
        /// <param name="anObject">The considered view</param>
        [AlfaMethod("ViewHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            report.OnExecuteAction(anObject, anInfo);
        }

        [AlfaMethod("ViewHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Rows below FixedRowCount and columns below FixedColCount are header cells. For
                // example, with one fixed row, an action on row 0 is refused.
                if (anInfo.Row < anObject.FixedRowCount || (anInfo.Column < anObject.FixedColCount))
                    anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
            }
            catch (Exception ex)
            {
                // Any exception raised while checking is stored on the matrix's error state rather
                // than thrown.
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// This rule is executed by clicking on the AddInstance action in the global toolbar and when dragging a relationship type or an instance classifier onto the table.
        /// </summary>
        /// <param name="anObject">The considered view</param>
        [AlfaMethod("ViewHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            report.OnAddInstance(anObject, anInfo);
        }

        [AlfaMethod("ViewHandler", "OnDetachInstance")]
        public void OnDetachInstance(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Uses the same header-cell check as creation, so instances cannot be detached
                // from the fixed rows or columns.
                if (anInfo.Row < anObject.FixedRowCount || (anInfo.Column < anObject.FixedColCount))
                    anObject.ErrorState.SetError(SolTr.Translate("The operation is not allowed."));
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Left empty, so no drop is refused here.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnCanDropItem")]
        public void OnCanDropItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
        }
        [AlfaMethod("ViewHandler", "OnBeforeEdit")]
        public void OnBeforeEdit(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            report.OnBeforeEdit(anObject, anInfo);
        }
        [AlfaMethod("ViewHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            report.OnBeforeNavigate(anObject, anInfo);
        }

        [AlfaMethod("ViewHandler", "OnMoveItem")]
        public void OnMoveItem(AlfaMatrix anObject, AlfaActionInfo anInfo)
        {
            report.OnMoveItem(anObject, anInfo);
        }

        [AlfaMethod("ViewHandler", "OnGetSelector")]
        public void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            report.OnGetSelector(anObject, anInfo);
        }

        /// <summary>
        /// Left empty, so duplication gets no extra handling here.
        /// </summary>
        [AlfaMethod("ViewHandler", "OnDuplicateInstance")]
        public void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
        }
        /// <summary>
        /// This method provides the preview data set for the matrix.
        /// </summary>
        /// <param name="aPO">The considered presentation object.</param>
        [AlfaMethod("ViewHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaMatrix aPO, AlfaActionInfo anInfo)
        {
            // Preview content for the matrix is built entirely by the report.
            report.OnGetPreviewDataSet(aPO, anInfo);
        }
    }
}
