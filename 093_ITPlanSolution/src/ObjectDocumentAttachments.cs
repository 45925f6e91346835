/*
 * Supplies the attachment table for an object's presentation. OnGetData loads ALFA_DOC_ATTACHMENT
 * rows whose OBJECT contains the object's base reference and labels the TYPE and NAME columns.
 * OnBeforeShow replaces the action's reference with the one stored in that row's DOCUMENT
 * property. Both handlers put exceptions into the presentation object's error state instead of
 * letting them propagate.
 */
using System;

using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("PresentationObjectHandler")]
    public class ObjectDocumentAttachments : AlfaExecutable
    {
        public ObjectDocumentAttachments()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Clearing the set first means that if the query fails, no stale rows stay shown
                // and only the error state reports the failure.
                anObject.DataSet = null;

                AlfaSql sqlAttach = new AlfaSql("ALFA_DOC_ATTACHMENT", "TYPE,NAME", "TYPE,NAME");
                sqlAttach.Where = "OBJECT CONTAINS '" + anObject.BaseReference + "'";
                AlfaDataSet dsAttach = Cntx.GetDataSet(sqlAttach);
                dsAttach.Info = new AlfaDataSetInfo();
                dsAttach.Info.CreateColInfo(SolTr.Translate("Type"), dsAttach.GetColIndex("TYPE"), 50, true);
                dsAttach.Info.CreateColInfo(SolTr.Translate("Name"), dsAttach.GetColIndex("NAME"), 50, true);

                anObject.DataSet = dsAttach;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnBeforeShow")]
        public void OnBeforeShow(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                anInfo.Reference = Cntx.GetRefValue(anInfo.Reference, "DOCUMENT");
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
