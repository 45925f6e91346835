namespace ITPlanSolution
{
    using System;
    using QuanoLix;
    using AlfaCore;
    using PrideRen;

    /*
     * Presentation Object: Application Variants 
     * Presentation Object Class to handle Application Variants Collection PresentationObject API Events.
     */
    [AlfaClass("PresentationObjectHandler")]
    public class APP_VariantsDataSet : ObjectRelationDataSet
    {
        ApplicationManager _appMngr = null;

        public APP_VariantsDataSet() : base()
        {
        }

        private ApplicationManager ApplicationMngr
        {
            get
            {
                // The manager is created on first use and reused after that.
                _appMngr ??= SolutionFactory.CreateApplicationManager(Cntx);
                return _appMngr;
            }
        }

        /// <summary>
        /// The function creates a new variant of the base application.
        /// </summary>
        /// <param name="anObject">The object, from which this function is invoked.</param>
        /// <param name="anInfo">Information describing the context in which this functions is invoked.</param>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaInstance variant = anInfo.Instance;
                // The new instance becomes a variant of the base application, using the label
                // prefix "Var.". Note that the other screen uses "Var" without the dot.
                ApplicationMngr.CreateNewVariant(anObject.BaseReference, variant.Reference, "Var.");
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }

        /// <summary>
        /// Function deletes the related variant instance.
        /// </summary>
        /// <param name="anObject">The object, from which this function is invoked.</param>
        /// <param name="anInfo">Information describing the context in which this functions is invoked.</param>
        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletion goes through the version manager, not the base handler. The base
                // handler is never called.
                ICTObjectVersionManager.OnDeleteICTObjectVersion(Cntx, anInfo.Reference);
            }
            catch (System.Exception appException)
            {
                anObject.ErrorState.Set(appException, AppError.Error);
            }
        }
    }
}
