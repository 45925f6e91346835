/*
 * Supplies the data set for the integration connection details view, built by
 * IntegrationConnManager from the base reference of the view that holds this presentation object.
 */
using Alfa = AlfaCore;
using AlfaCore;
using PrideRen;
using QuanoLix;
using ZendeLin;


namespace Briritor.Extensions.APIIntegration
{
    [AlfaClass("PresentationObjectHandler")]
    public class PO_IntegrationConnectionDetails : AlfaExecutable
    {
        // Method, to retrieve data corresponding to Integration Detail Record
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            // There is no try/catch here: any exception, including a failed cast of anObject.View
            // or of anObject, reaches the caller instead of ErrorState.
            AlfaDataSet dataSet = Briritor.Extensions.Helpers.IntegrationConnManager.GetIntegrationConnectionDetailsDataSet(Cntx, ((AlfaPresentationObject)anObject.View).BaseReference);
            ((PageableDataSetBasedPO)anObject).DataSet = dataSet;
        }
    }
}
