/*
 * Lets the user pick entries on the X and Y axes of a matrix view. The caller supplies up to four
 * data sets (X strings, Y strings, X references, Y references) and an optional caption through the
 * view's Globals. Entry sets up the controls and loads the MatrixView for the edited object.
 * Before display, each list's data set and its first column are passed to the MatrixView's
 * matching SelectHidden method. A confirmed, error-free close passes them to the matching
 * SetHidden method and then saves. A missing data set hides its control and is skipped on close.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class MatrixView_EditorHandler : AlfaExecutable
    {
        /// <summary>
        /// These are set from Globals on entry and reused by the fill and close handlers. Null
        /// means the caller supplied no list for that axis.
        /// </summary>
        private AlfaDataSet dsXStrings, dsYStrings, dsXRefs, dsYRefs;
        /// <summary>
        /// Created in OnEnterView. The fill and close handlers call it directly, so they rely on
        /// entry having completed.
        /// </summary>
        private MatrixView matrixView;

        public MatrixView_EditorHandler() : base()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public void OnEnterView(IAlfaView aView)
        {
            try
            {
                // The as-cast yields null for a missing or non-string global, which leaves the
                // view's own caption in place.
                string caption = aView.Globals["ViewCaption"] as string;
                if (!string.IsNullOrEmpty(caption))
                {
                    aView.Caption = caption;
                }

                dsXStrings = aView.Globals["XStrings"] as AlfaDataSet;
                dsYStrings = aView.Globals["YStrings"] as AlfaDataSet;
                dsXRefs = aView.Globals["XRefs"] as AlfaDataSet;
                dsYRefs = aView.Globals["YRefs"] as AlfaDataSet;

                // Each of the four blocks pairs a control with the global of the same name. A
                // missing data set hides the control; otherwise the control takes the data set's
                // caption. A control absent from the view is ignored.
                IAlfaControl ctrl = aView.FindControl("XStrings");
                if (ctrl != null)
                {
                    if (dsXStrings == null)
                    {
                        ctrl.Visible = false;
                    }
                    else
                    {
                        ctrl.Caption = dsXStrings.Caption;
                    }
                }

                ctrl = aView.FindControl("YStrings");
                if (ctrl != null)
                {
                    if (dsYStrings == null)
                    {
                        ctrl.Visible = false;
                    }
                    else
                    {
                        ctrl.Caption = dsYStrings.Caption;
                    }
                }

                ctrl = aView.FindControl("XRefs");
                if (ctrl != null)
                {
                    if (dsXRefs == null)
                    {
                        ctrl.Visible = false;
                    }
                    else
                    {
                        ctrl.Caption = dsXRefs.Caption;
                    }
                }

                ctrl = aView.FindControl("YRefs");
                if (ctrl != null)
                {
                    if (dsYRefs == null)
                    {
                        ctrl.Visible = false;
                    }
                    else
                    {
                        ctrl.Caption = dsYRefs.Caption;
                    }
                }

                // The MatrixView is loaded last. If any step above throws, it is not created on
                // this entry.
                matrixView = new MatrixView(Cntx);
                matrixView.LoadInEditor(aView.BaseReference);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Fills lbxXStrings or lbxYStrings. Any other control name is given a null data set.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetStrings(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = null;
                switch (aCtrl.Name)
                {
                    case "lbxXStrings":
                        ds = dsXStrings;
                        if (ds != null)
                        {
                            matrixView.SelectHiddenXStrings(ds, ds.Columns[0]);
                        }
                        break;

                    case "lbxYStrings":
                        ds = dsYStrings;
                        if (ds != null)
                        {
                            matrixView.SelectHiddenYStrings(ds, ds.Columns[0]);
                        }
                        break;
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Uses the same pattern as OnGetStrings for lbxXRefs and lbxYRefs.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnGetControlData")]
        public void OnGetRefs(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                AlfaDataSet ds = null;
                switch (aCtrl.Name)
                {
                    case "lbxXRefs":
                        ds = dsXRefs;
                        if (ds != null)
                        {
                            matrixView.SelectHiddenXRefs(ds, ds.Columns[0]);
                        }
                        break;

                    case "lbxYRefs":
                        ds = dsYRefs;
                        if (ds != null)
                        {
                            matrixView.SelectHiddenYRefs(ds, ds.Columns[0]);
                        }
                        break;
                }
                aCtrl.DataSet = ds;
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Skipped when the view is cancelled or already carries an error, so a failed entry does
        /// not lead to a save. Each present data set is written back through its first column, and
        /// Save is called once after all four.
        /// </summary>
        [AlfaMethod("EditorHandler", "OnExitView")]
        public void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
            {
                return;
            }

            if (aView.ErrorState.IsError)
            {
                return;
            }

            try
            {
                if (dsXStrings != null)
                {
                    matrixView.SetHiddenXStrings(dsXStrings, dsXStrings.Columns[0]);
                }
                if (dsYStrings != null)
                {
                    matrixView.SetHiddenYStrings(dsYStrings, dsYStrings.Columns[0]);
                }
                if (dsXRefs != null)
                {
                    matrixView.SetHiddenXRefs(dsXRefs, dsXRefs.Columns[0]);
                }
                if (dsYRefs != null)
                {
                    matrixView.SetHiddenYRefs(dsYRefs, dsYRefs.Columns[0]);
                }
                matrixView.Save();
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
