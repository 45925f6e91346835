/*
 * Extends the artifact editor for value nodes. It hides the stereotype field on objects whose
 * stereotype is not a root one, fills the stereotype pick list, and after a confirmed save pushes
 * a changed object state through the ValueManager. OnEnterView must run first, because it creates
 * the shared vm and records the object state that OnExitView compares against.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// EditorHandler class VMND_EditorHandler
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class VMND_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// ObjectState as it was on entering the view; OnExitView propagates only when the saved
        /// value differs from this.
        /// </summary>
        protected string oldObjState = "";
        protected ValueManager vm;
        public VMND_EditorHandler()
            : base()
        {
        }
        #region Event Handlers
        /// <summary>
        /// [EditorHandler] OnEnterView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);

                oldObjState = Cntx.GetStrValue(aView.BaseReference, "ObjectState", false);
                // The manager is created once per handler instance and reused when the view is
                // entered again.
                if (vm == null)
                    vm = SolutionFactory.CreateValueManager(Cntx);

                // Non-root stereotypes cannot be changed here, so the control bound to Stereotype
                // is hidden rather than just disabled.
                if (!vm.IsRootStereotype(aView.BaseReference))
                {
                    IAlfaControl ctrl = aView.FindControlByProperty("Stereotype");
                    if (ctrl != null)
                        ctrl.Visible = false;
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnGetControlData event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="aCtrl"> - control property is being inspected</param>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetStereotypes(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                bool res = false;
                // Without a stereotype the control is left untouched.
                ValueStereotype st = vm.GetStereotype(aView.BaseReference);
                if (st == null)
                    return;
                AlfaStrArray valueArr = new AlfaStrArray();
                AlfaStrArray nameArr = new AlfaStrArray();

                List<ValueStereotype> rootSts = vm.GetRootStereotypes();

                // If the current stereotype is one of the roots, all roots are offered, each value
                // paired by index with its translated caption.
                if (rootSts.Find(s => s.Name == st.Name) != null)
                {
                    for (int i = 0; i < rootSts.Count; i++)
                    {
                        valueArr.Add(rootSts[i].Name);
                        nameArr.Add(Tr.TranslateMM(rootSts[i].Caption));
                    }
                    // Switching between roots is allowed only on a new object that has at least
                    // one root; on existing objects the list is disabled.
                    if (Cntx.IsInstanceNew(aView.BaseReference))
                        res = rootSts.Count > 0;
                }
                else
                {
                    // A non-root stereotype is offered alone and disabled, so the list shows only
                    // the current value.
                    valueArr.Add(st.Name);
                    nameArr.Add(Tr.TranslateMM(st.Caption));
                    res = false;
                }

                AlfaDataSet ds = Cntx.CreateStringDataSet(valueArr, false, false, false);
                CommonUtil.TranslateStringDataSet(ds, nameArr);

                ds.Select(st.Name, true);
                aCtrl.DataSet = ds;
                aCtrl.Enabled = res;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// [EditorHandler] OnExitView event handler method 
        /// </summary>
        /// <param name="aView">Inspected PresentationObject</param>
        /// <param name="bRes"> operation result</param>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // A cancelled edit skips propagation.
            if (!bRes)
                return;
            try
            {
                string curObjState = Cntx.GetStrValue(aView.BaseReference, "ObjectState", false);
                if (curObjState != oldObjState)
                {
                    // Only the first matching category among active, plan and retired is
                    // propagated; a state that fits none of them propagates nothing.
                    if (ObjectStateManager.IsActiveState(Cntx, curObjState))
                        vm.PropagateActiveState(aView.BaseReference);
                    else if (ObjectStateManager.IsPlanState(Cntx, curObjState))
                        vm.PropagetePlanState(aView.BaseReference);
                    else if (ObjectStateManager.IsRetiredState(Cntx, curObjState))
                        vm.PropagateRetiredState(aView.BaseReference);
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        #endregion Event Handlers
    }
}
