/*
 * Fills the property sub-view with the data set IntegrationConnManager.GetICDByParent returns for
 * the activating object's base reference; exceptions are not caught here.
 */
using Briritor.Extensions.Helpers;
using AlfaCore;
using ZendeLin;
using PrideRen;
using System;

namespace Briritor.Extensions.APIIntegration
{
    [AlfaClass("PresentationObjectHandler")]
    public class PO_SUB_Property : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            AlfaDataSet DS = IntegrationConnManager.GetICDByParent(Cntx, anObject.Activator.BaseReference);
            ((PageableDataSetBasedPO)anObject).DataSet = DS;
        }
    }
}
