/*
 * Shows every mandate with an Active flag for the base object and lets users switch mandates on or
 * off for that object. OnGetData reads all mandates, marks them from the object's stored mandate
 * mask and greys out the inactive rows. OnExecuteAction changes the flags in the displayed dataset
 * and writes a mask rebuilt from all rows back to the model. The actions therefore depend on
 * OnGetData having filled the dataset first.
 */
using System;
using AlfaCore;
using System.Drawing;
using ZendeLin;
using MibeNor;
using PrideRen;

namespace ITPlanSolution
{
    // PO handling the "Mandates" tab
    [AlfaClass("PresentationObjectHandler")]
    public class ObjectMandates : AlfaExecutable
    {

        public ObjectMandates()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                AlfaSql sql = new AlfaSql("ALFA_MANDATE", "NAME,ID");

                AlfaDataSet ds = Cntx.GetDataSet(sql);
                // With no mandates the handler returns before assigning a dataset, so the grid
                // keeps whatever it had before.
                if (ds.Count == 0) return;
                
                // Every row starts inactive; only a non-zero mask below can switch rows on.
                ds.AddColumn("Active", AlfaValueType.Boolean, false );

                int instanceMask = Cntx.ModelSource.GetInstanceMandates(anObject.BaseReference);

                // A mask of 0 skips both the marking and the greying, so all rows show Active as
                // false in the normal style.
                if (instanceMask != 0)
                {
                    AlfaMandateManager.CheckMandateDataSet(ds, instanceMask);
                    for( int r=0;r<ds.Count;r++)
                    {
                        // Rows still inactive after CheckMandateDataSet are drawn in dark grey.
                        if (!ds.GetBool(r, "Active")) ds[r].RowInfo = new AlfaDataSetRowInfo(Color.DarkGray);
                    }
                }
                ds.Info = new AlfaDataSetInfo();
                ds.Info.ShowRowNumbers = false;
                // Widths of 90 and 10 split the grid between name and flag; ID stays in the
                // dataset but gets no column info, so it is not shown.
                ds.Info.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("NAME"), 90);
                ds.Info.CreateColInfo(SolTr.Translate("Active"), ds.GetColIndex("Active"), 10);

                ((PageableDataSetBasedPO)anObject).DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Called when an action has been executed
        /// </summary>
        /// <param name="anObject">The Presentation object instance</param>
        /// <param name="anInfo">The action execution info</param>
        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public void OnExecuteAction(AlfaPresentationDataSet anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Without a dataset from OnGetData there are no rows to rebuild the mask from, so
                // the action is ignored.
                if (((PageableDataSetBasedPO)anObject).DataSet == null) return;
                AlfaDataSet ds = ((PageableDataSetBasedPO)anObject).DataSet;

                // Each branch first changes flags in the dataset and then derives the new mask
                // from every row, so rows left unchanged keep their current flag in the stored
                // mask. Action names not listed here do nothing.
                switch (anInfo.Name)
                {
                    case "AttachAll":
                        for (int i = 0; i < ds.Count; i++) ds.PutValue(i, "Active", true);

                        int instanceMask1 = AlfaMandateManager.GetMandatesFromDataSet(ds);
                        AlfaMandateManager.SetInstanceMandateMask(Cntx.ModelSource, anObject.BaseReference, instanceMask1);

                        break;
                    case "DetachAll":
                        for (int i = 0; i < ds.Count; i++) ds.PutValue(i, "Active", false);

                        int instanceMask2 = AlfaMandateManager.GetMandatesFromDataSet(ds);
                        AlfaMandateManager.SetInstanceMandateMask(Cntx.ModelSource, anObject.BaseReference, instanceMask2);

                        break;
                    case "Attach":
                        // Only rows selected in the grid are changed; the same holds for Detach
                        // below.
                        for (int i = 0; i < ds.Count; i++) if (ds[i].IsSelected) ds.PutValue(i, "Active", true);

                        int instanceMask3 = AlfaMandateManager.GetMandatesFromDataSet(ds);
                        AlfaMandateManager.SetInstanceMandateMask(Cntx.ModelSource, anObject.BaseReference, instanceMask3);

                        break;
                    case "Detach":
                        for (int i = 0; i < ds.Count; i++) if (ds[i].IsSelected) ds.PutValue(i, "Active", false);

                        int instanceMask4 = AlfaMandateManager.GetMandatesFromDataSet(ds);
                        AlfaMandateManager.SetInstanceMandateMask(Cntx.ModelSource, anObject.BaseReference, instanceMask4);

                        break;
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }

}
