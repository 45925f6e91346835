/*
 * Lists candidate listeners for the base object, which here are all user profiles and in
 * subclasses whatever GetAllListeners returns, and ticks each row already in its Listeners
 * relation. The same handler grants or revokes that relation for the selected rows when a button
 * is pressed. OnGetData clears the dataset first and records any exception in the error state, so
 * a failed load shows no stale rows. The tick column can be edited only outside read-only mode.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

using System;
using System.Collections;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEVEXDBD_ListenerProfiles : AlfaExecutable
    {
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // A failure below leaves the view with no dataset, not with the previous one.
                anObject.DataSet = null;
                bool bReadOnly = anObject.ViewMode == AppViewMode.ReadOnly;

                // Get the listeners list
                AlfaRefArray listenersRefs = Cntx.GetRefArrayValue(anObject.BaseReference, DEVEXDBD_ListenersCommonData.ListenersPropName);

                AlfaDataSet tmpds = GetAllListeners(anObject);

                // new virtual column to tag the listeners
                tmpds.AddColumn(DEVEXDBD_ListenersCommonData.ListenColName, AlfaValueType.Boolean, true);
                int iListenCol = tmpds.GetColIndex(DEVEXDBD_ListenersCommonData.ListenColName);
                string colTitle = SolTr.Translate("Has Access");
                if (bReadOnly)
                {
                    tmpds.Info.CreateColInfo(colTitle, iListenCol, 10, true);
                }
                else
                {
                    // Outside read-only mode, the tick column is editable and its changes are
                    // posted immediately.
                    tmpds.Info.CreateColInfo(colTitle, iListenCol, 10, false).ValueChangeBehaviour = DsInfoBase.ValueChangeAction.PostEdit;
                }

                // refill tags
                foreach (var row in tmpds.Rows.Enumerate())
                {
                    // Example: if Listeners holds profile P1, rows P1 and P2 get true and false.
                    row.Values[iListenCol].Set(listenersRefs.Contains(row.Reference));
                }

                anObject.DataSet = tmpds;
            }
            catch (Exception exc)
            {
                anObject.ErrorState.Set(exc, AppError.Error);
            }

        }

        /// <summary>
        /// An empty selection changes nothing. The button named btnGrantAccess adds the relation,
        /// and any other button removes it, one selected row at a time and with no transaction.
        /// Unlike OnGetData, exceptions here are not caught.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnGrantRevoke(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            AlfaRefArray currentSelection = anObject.GetSelection();
            if (((IList)currentSelection).Count == 0)
            {
                return;
            }

            bool bGrant = anInfo.Button.Name == "btnGrantAccess";
            AlfaReference rThisRef = anObject.BaseReference;
            foreach (AlfaReference selectedListener in (IList)currentSelection)
            {
                if (bGrant)
                {
                    Cntx.AddRelation(rThisRef, DEVEXDBD_ListenersCommonData.ListenersPropName, selectedListener);
                }
                else
                {
                    Cntx.RemoveRelation(rThisRef, DEVEXDBD_ListenersCommonData.ListenersPropName, selectedListener);
                }
            }
        }

        /// <summary>
        /// Returns all user profiles ordered by name, with new column info that shows only NAME and
        /// ADMINISTRATIVE.
        /// </summary>
        protected virtual AlfaDataSet GetAllListeners(AlfaPresentationDataSet anObject)
        {
            // Create sql
            AlfaSql sql = new AlfaSql("ALFA_USERPROFILE", "NAME,ADMINISTRATIVE", "NAME");

            // get the dataset
            AlfaDataSet ds = Cntx.GetDataSet(sql);

            // Customize dataset design info
            ds.Info = new AlfaDataSetInfo();
            ds.Info.CreateColInfo(SolTr.Translate("User Profile"), ds.GetColIndex("NAME"), 50);
            ds.Info.CreateColInfo(SolTr.Translate("Administrative"), ds.GetColIndex("ADMINISTRATIVE"), 30);

            return ds;
        }
    }
}
