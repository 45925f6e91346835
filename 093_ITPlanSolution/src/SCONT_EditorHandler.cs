/*
 * Edits a service contract template. On entry it keeps the current Name and shows the monetary
 * unit in three unit labels. On a confirmed exit it runs the base artifact handling first and
 * stops if that reports an error. If an existing template was renamed, the new Name is then copied
 * to every ServiceContract whose Template contains this template.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class SCONT_EditorHandler : ArtifactEditorHandler
    {
        /// <summary>
        /// Name at entry, compared on exit to detect a rename.
        /// </summary>
        private string oldName = "";

        #region Constructors ----------------------------------------------------

        public SCONT_EditorHandler()
            : base()
        {
        }

        #endregion

        #region Methods ---------------------------------------------------------

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            try
            {
                oldName = Cntx.GetStrValue(aView.BaseReference, "Name");

                // One unit value is written into each of the three price labels that exist.
                string unit = Cntx.CustomUnitManager.MonetaryUnit;

                IAlfaControl ctrl = aView.FindControl("BasePriceUnit");
                if (ctrl != null)
                    ctrl.Data = unit;

                ctrl = aView.FindControl("UsagePriceUnit");
                if (ctrl != null)
                    ctrl.Data = unit;

                ctrl = aView.FindControl("OneTimeFeeUnit");
                if (ctrl != null)
                    ctrl.Data = unit;
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            base.OnExitView(aView, bRes);

            // Base validation or saving failed, so the rename is not propagated.
            if (aView.ErrorState.IsError)
                return;

            try
            {
                // New templates cannot yet be referenced by contracts, so only existing ones are
                // checked.
                if (!Cntx.IsInstanceNew(aView.BaseReference))
                {
                    string name = Cntx.GetStrValue(aView.BaseReference, "Name");
                    if (name != oldName)
                    {
                        AlfaUpdateSql sql = new AlfaUpdateSql("ServiceContract");
                        sql.Where = "Template Contains '" + aView.BaseReference + "'";
                        // Single quotes are doubled for the SQL literal: Tier 'A' becomes 'Tier
                        // ''A'''. A null name yields Name = ''.
                        sql.Update = "Name = '" + name?.Replace("'", "''") + "'";

                        Cntx.ModelSource.ExecuteCommandSql(sql);
                    }
                }
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
        #endregion
    }
}
