/*
 * Shows technical services from a service registry through a ServiceRegistryManager and lets the
 * user create, synchronize, preview and open them. OnGetData creates the manager and keeps it in
 * srManager. The other handlers check srManager for null and otherwise do nothing, so OnGetData
 * must run first on the same instance. GetAllServices is the virtual step that fills the list;
 * subclasses override it to narrow the query. Failures while loading are written to the caption
 * bar instead of the error state.
 */
using System;
using System.Linq;

using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COMSR_ServicesDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// Shared by all handlers and by subclasses; null until OnGetData has run.
        /// </summary>
        protected ServiceRegistryManager srManager;

        public COMSR_ServicesDataSet() { }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            // Exceptions from the manager are caught in the inner block so they end up as caption
            // text; the outer catch only covers failures while setting that text.
            Exception innerException = null;
            try
            {
                try
                {
                    // ServiceRegistryManager initialisieren:
                    srManager = ServiceRegistryManager.GetManager(Cntx, anObject.View);

                    // Die Detailinformationen des Services in Briritor werden nach der Integration geupdatet
                    ErrorState err = srManager.UpdateAllServiceDetailsFromSR(anObject);
                    // An update error is shown, but loading the service list still goes ahead.
                    if (err.IsError) { anObject.CaptionBarString = err.Message; }

                    GetAllServices(anObject);

                }
                catch (Exception e)
                {
                    innerException = e;
                }
                if (innerException != null)
                {
                    // The caption reads the translated prefix, a colon and the exception message.
                    anObject.CaptionBarString = SolTr.Translate("Service Registry Manager Error") + ": " + innerException.Message;
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        protected virtual void GetAllServices(AlfaPresentationDataSet anObject)
        {
            // Starts from a fresh, empty data set that GetServicesFromSR fills; the three nulls
            // are the filter slots a subclass can supply.
            anObject.DataSet = Cntx.CreateDataSet("","");
            ErrorState err = srManager.GetServicesFromSR(anObject, null, null, null);
            // Any returned error state, not only a failing one, replaces the caption with its
            // detail messages joined by ";".
            if ((err != null)) { anObject.CaptionBarString = string.Join(";", err.Details.Select(s => s.Message)); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
        public void OnBeforeNavigate(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Without a manager, navigation proceeds without an external URL.
                if (srManager == null) { return; }
                if (anInfo.Button.Name == "NavigateToSR")
                {
                    // Only the first selected row is used for navigation.
                    if (anObject.DataSet.SelectedIndexes.Count == 0) { return; }
                    string url = srManager.GetExternalUrlFromSR(anObject.DataSet, anObject.DataSet.SelectedIndexes[0]);
                    // A blank URL leaves the button operation unchanged.
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        anInfo.SetOperation(ButtonOperation.NavigateToExternalUrl);
                        anInfo.View = url;
                    }
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetPreviewDataSet")]
        public virtual void OnGetPreviewDataSet(AlfaPresentationDataSet aPO, AlfaActionInfo anInfo)
        {
            try
            {
                if (aPO.DataSet == null) { return; }
                // The preview is built for the first selected row only.
                if (srManager != null && aPO.DataSet.SelectedIndexes.Count > 0)
                {
                    anInfo.DataSet = srManager.GetServicePreview(aPO.DataSet, aPO.DataSet.SelectedIndexes[0]);
                }
            }
            catch (Exception e) { LogHelper.WriteDebug(LogSubjects.Application, e.Message, e); aPO.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if (srManager != null)
                {
                    AlfaReference anOwner = anInfo.Reference;
                    AlfaDataSet ds = ((AlfaPresentationDataSet)anObject).DataSet;
                    AlfaRefArray refs = new AlfaRefArray();

                    for (int i = 0; i < ds.Count; i++)
                    {
                        if (ds[i].IsSelected)
                        {
                            AlfaReference selRef = ds[i].Reference;
                            // Handelt es sich um ein SR-Nachladeobjekt, den Drilldown im ServiceRegistryManager anstossen:
                            if (selRef.IsEmpty || selRef.InstanceId <= 0)
                            {
                                selRef = srManager.CreateServiceInBriritor(anOwner, ds, i);
                                refs.Add(selRef);
                            }
                        }
                    }
                    // Stays 0 when nothing was created; otherwise the message reports the count
                    // returned by UpdateServicesInSR, not refs.Count.
                    int count = 0;
                    // In der SR werden die erstellten Services zum Speichern der ExternalIDs und URLs am SOA-Baukasten vermerkt
                    if (refs.Count > 0) { count = srManager.UpdateServicesInSR(refs); }

                    anInfo.Message = string.Format(SolTr.Translate("{0} technical service(s) have been created in Briritor."), count);
                    anInfo.NextOperation = ButtonOperation.Close;
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base action runs first and is not covered by the catch below.
            base.OnExecuteAction(anObject, anInfo);
            try
            {
                if (srManager != null)
                {
                    if (anInfo.Name == "SynchronizeWithSR")
                    {
                        // Aufruf des SynchronizeServices f¸r ausgew‰hlte Datens‰tze
                        AlfaRefArray syncServices = ((AlfaPresentationDataSet)anObject).DataSet.Selection;
                        // Empty references are removed so only selected services that exist
                        // locally are synchronized; the message counts the array returned by
                        // SynchronizeServices.
                        syncServices.RemoveEmpty();
                        syncServices = srManager.SynchronizeServices(syncServices, anInfo);
                        anInfo.Message = syncServices.Count.ToString() + " " + SolTr.Translate("Technical service(s) have been updated in Briritor");
                        anInfo.NextOperation = ButtonOperation.Close;
                    }
                }
            }
            catch (Exception e) { anObject.ErrorState.Set(e, AppError.Error); }
        }
    }
}
