/*
 * Category editor that delegates to the general editor handler; exceptions from the base entry
 * handler become view errors, and exit is passed straight to the base.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using FlexCel.Core;

namespace ITPlanSolution
{
    [AlfaClass("EditorHandler")]
    public class CategoryEditorHandler : GeneralEditorHandler
    {
        public CategoryEditorHandler()
        {
        }

        [AlfaMethod("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                base.OnEnterView(aView);
            }
            catch (Exception e)
            {
                aView.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            // Exceptions from the base exit handler are not caught here.
            base.OnExitView(aView, bRes);
            if (aView.ErrorState.IsError)
            {
                return;
            }
        }

    }
}
