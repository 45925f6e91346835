/*
 * Shows an object's integration connections in a grid and lets users add or delete them. Each
 * request is passed to IntegrationConnectionManager, or to the context, along with the base
 * object's reference. Any exception is stored on the presentation object's error state and is not
 * passed on to the caller.
 */
using System;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    /// <summary>
    /// PO that displays the integration connections of an object in a grid
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectIntegrationConnectionDataSet : AlfaExecutable
    {
        /// <summary>
        /// Called when data is requested
        /// </summary>
        /// <param name="anObject">The Presentation object instance</param>
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                ((PageableDataSetBasedPO)anObject).DataSet = IntegrationConnectionManager.CreateObjectConnectionDataSet(Cntx as AlfaContext, anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The new usage instance links the base object to the reference chosen in the
                // action.
                IntegrationConnectionManager.CreateUsageInstance(Cntx as AlfaContext, anObject.BaseReference, anInfo.Reference, "", false);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletes, through the context, the instance that the action's reference names.
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

    } // end of ObjectIntegrationConnectionDataSet class

} // end of namespace
