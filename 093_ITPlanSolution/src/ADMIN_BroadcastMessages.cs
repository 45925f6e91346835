/*
 * Handles a presentation object listing broadcast messages: it loads them with translated column
 * captions, presets the timed-message flag when a new message is created, and deletes the selected
 * messages on the Delete action. Each handler catches exceptions and records them in the object's
 * ErrorState instead of rethrowing.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ObdaLix;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class ADMIN_BroadcastMessages : AlfaExecutable
    {
        public ADMIN_BroadcastMessages()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetDataSet(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaDataSet ds = Cntx.ModelSource.GetBroadcastMessages(true);

                // A null result is passed through unchanged as the dataset; renaming happens only
                // when data came back.
                if (ds != null) {
                    ds.RenameColumn("MESSAGE", Tr.Translate("Message"));
                    ds.RenameColumn("ACTIVE", Tr.Translate("Active"));
                    ds.RenameColumn("CREATION_DATE", Tr.Translate("Creation Date"));
                    ds.RenameColumn("IS_HTML", Tr.Translate("Is HTML"));
                    ds.RenameColumn("IS_TIMED_MESSAGE", Tr.Translate("Is Timed Message"));
                    ds.RenameColumn("START_DATE", Tr.Translate("Start Date"));
                    ds.RenameColumn("END_DATE", Tr.Translate("End Date"));
                }

                anObject.DataSet = ds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.SetError(exc.Message);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo) {
            try
            {
                // The action name decides the flag: Create makes a plain message, CreateTimedBM a
                // timed one; any other name leaves IS_TIMED_MESSAGE untouched.
                switch (anInfo.Name)
                {
                    case "Create":
                        anInfo.Instance.PutValue("IS_TIMED_MESSAGE", false);
                        break;

                    case "CreateTimedBM":
                        anInfo.Instance.PutValue("IS_TIMED_MESSAGE", true);
                        break;
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only Delete is handled; other action names have no effect here.
                if (anInfo.Name == "Delete")
                {
                    AlfaRefArray selection = anObject.GetSelection();
                    Cntx.StartTransaction();

                    // bRes becomes true only after every selected instance is deleted, so if any
                    // DeleteInstance throws, the finally block ends the transaction with false and
                    // the exception then reaches the outer catch.
                    bool bRes = false;

                    try
                    {
                        for (int i = 0; i < selection.Count; i++)
                        {
                            Cntx.DeleteInstance(selection[i]);
                        }

                        bRes = true;
                    }
                    finally
                    {
                        Cntx.EndTransaction(bRes);
                    }
                }
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }
        }
    }
}
