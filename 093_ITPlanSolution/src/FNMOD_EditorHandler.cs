/*
 * Editor handler built on ArtifactEditorHandler. It keeps the base enter behaviour and adds an
 * object-domain check on exit. The check runs only when bRes is true and the base exit left no
 * error, and any exception it raises becomes a view error.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// Clase auxiliar para los controladores de los diferentes editores
    /// </summary>
    [AlfaClass("EditorHandler")]
    public class FNMOD_EditorHandler : ArtifactEditorHandler
    {
        AlfaReference ictObject = AlfaReference.Empty;

        //<summary>FNMOD_EditorHandler constructor</summary>
        public FNMOD_EditorHandler() : base()
        {
        }

        [AlfaMethodAttribute("EditorHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            base.OnEnterView(aView);

            try
            {
                if (aView.ErrorState.IsError)
                    return;
            }

            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethodAttribute("EditorHandler", "OnExitView")]
        public override void OnExitView(IAlfaView aView, bool bRes)
        {
            if (!bRes)
                return;

            // The base exit runs first, so any error it records in the view stops
            // ValidateObjectDomain from running below.
            base.OnExitView(aView, bRes);

            if (aView.ErrorState.IsError)
                return;

            try
            {
                ValidateObjectDomain(aView);
            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
