/*
 * Lists the component catalogs as ID, Name and Short Name columns, with the user's mandate mask
 * set on the query, and deletes a chosen instance on request. Both handlers record exceptions in
 * the presentation object's error state.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class COMCT_DataSet : AlfaExecutable
    {
        public COMCT_DataSet()
            : base()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // The data set is cleared first so a failure leaves none behind.
                anObject.DataSet = null;
                String stClsName = Cntx.GetClassName(anObject.BaseReference.ClassId);
                AlfaSql sql = new AlfaSql("ComponentCatalog", "ID,Name,ShortName", "Name");
                sql.Mandates = Cntx.UserMandateMask;
                AlfaDataSet ds   = Cntx.GetDataSet(sql);
                ds.Info = new AlfaDataSetInfo();
                // The column indexes 0, 1 and 2 follow the ID, Name, ShortName order of the
                // query's column list, with widths 10, 70 and 20.
                ds.Info.CreateColInfo(SolTr.Translate("ID"), 0, 10);
                ds.Info.CreateColInfo(SolTr.Translate("Name"), 1, 70);
                ds.Info.CreateColInfo(SolTr.Translate("Short Name"), 2, 20);
                anObject.DataSet = ds;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
        public void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Deletes the instance the action refers to. Any failure is caught and recorded
                // below.
                Cntx.DeleteInstance(anInfo.Reference);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
