/*
 * Shows, adds and removes the persons listed as listeners of the presentation object's base
 * reference. The Listeners relation can also hold profiles and groups, so OnGetData keeps only
 * Person references. Adding and removing each run inside one transaction, which is committed only
 * when every relation change has finished. Any exception ends up in the presentation object's
 * error state instead of propagating.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;
using System.Linq;

namespace ITPlanSolution;

[AlfaClass("PresentationObjectHandler")]
public class DEVEXDBD_ListenerUsers : AlfaExecutable
{
    [AlfaMethod("PresentationObjectHandler", "OnGetData")]
    public void OnGetData(AlfaPresentationDataSet anObject)
    {
        try
        {
            anObject.DataSet = null;

            // Get the SELECTED Users with FirstName and Name columns
            int userClassId = Cntx.GetClassId("Person");
            AlfaRefArray listenersRefs = Cntx.GetRefArrayValue(anObject.BaseReference, "Listeners");

            // Example: Listeners holding person A and profile P gives just A.
            AlfaRefArray users = new(listenersRefs.Where(r => r.ClassId == userClassId).ToArray());
            AlfaDataSet tmpds = null;
            if (users.Count > 0)
            {
                AlfaSelectSql userSql = new("Person", users, "USER_NAME,FirstName,Name", "USER_NAME");

                tmpds = Cntx.GetDataSet(userSql);
            }
            else
            {
                // With no persons, an empty dataset with the same columns still lets the column
                // info below find each column.
                tmpds = Cntx.CreateDataSet("USER_NAME,FirstName,Name", "USER_NAME");
            }
            // Customize dataset design info
            tmpds.Info = new AlfaDataSetInfo();
            tmpds.Info.CreateColInfo(SolTr.Translate("User Name"), tmpds.GetColIndex("USER_NAME"), 50);
            tmpds.Info.CreateColInfo(SolTr.Translate("First Name"), tmpds.GetColIndex("FirstName"), 50);
            tmpds.Info.CreateColInfo(SolTr.Translate("Name"), tmpds.GetColIndex("Name"), 50);

            anObject.DataSet = tmpds;
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc, AppError.Error);
        }
    }

    /// <summary>
    /// anInfo.Reference is the instance to add; nothing happens if it is already listed or is the
    /// current person.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
    public void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
    {
        try
        {
            AlfaRefArray existingListeners = Cntx.GetRefArrayValue(anObject.BaseReference, "Listeners");
            AlfaReference currentPerson = PersonManager.GetCurrentPerson(Cntx);
            AlfaReference newListener = anInfo.Reference;

            // Do nothing if already in the listeners,
            if (existingListeners.Contains(newListener) || newListener.Equals(currentPerson))
            {
                return;
            }

            // commit stays false if AddRelation throws, so the finally block ends the transaction
            // without committing and the exception reaches the outer catch.
            bool commit = false;
            Cntx.StartTransaction();
            try
            {
                Cntx.AddRelation(anObject.BaseReference, "Listeners", newListener);
                commit = true;
            }
            finally
            {
                Cntx.EndTransaction(commit);
            }
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc, AppError.Error);
        }
    }

    /// <summary>
    /// Reacts only to the RemoveListeners action; other actions do nothing.
    /// </summary>
    [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
    public virtual void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
    {
        try
        {
            // Remove Listeners from dashboard
            if (anInfo.Name == "RemoveListeners")
            {
                // Remove the selection from the listeners
                bool commit = false;
                AlfaReference thisRef = anObject.BaseReference;
                Cntx.StartTransaction();
                try
                {
                    // All selected references are removed in one transaction; if any removal
                    // throws, commit is still false when the transaction ends.
                    foreach (AlfaReference aListener in anObject.DataSet.Selection.AsEnumerable())
                    {
                        Cntx.RemoveRelation(thisRef, "Listeners", aListener);
                    }

                    commit = true;
                }
                finally
                {
                    Cntx.EndTransaction(commit);
                }
            }
        }
        catch (Exception exc)
        {
            anObject.ErrorState.Set(exc, AppError.Error);
        }
    }
}
