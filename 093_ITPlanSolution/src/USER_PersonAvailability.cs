/*
 * Lists one person's availability records and pre-fills new ones. OnGetData stores the person from
 * the first data request's base reference and loads the PersonAvailability rows linked to it.
 * OnCreateInstance writes that stored person into a new record and marks it absent, so it relies
 * on OnGetData having run first.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{

    [AlfaClass("PresentationObjectHandler")]
    public class USER_PersonAvailability : AlfaExecutable
    {
        /// <summary>
        /// Empty until the first OnGetData call. After that the value is kept for later calls, even
        /// if the base reference changes.
        /// </summary>
        protected AlfaReference person = AlfaReference.Empty;
        
        public USER_PersonAvailability()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (person.IsEmpty)
                {
                    person = anObject.BaseReference;
                }

                AlfaSql sql = new AlfaSql("PersonAvailability", "StartDate,EndDate,Absent,Description");
                // A record is listed when its Person relation holds this person.
                sql.Where = "Person CONTAINS " + person.ToSqlString();
                AlfaDataSet ds = Cntx.GetDataSet(sql);

                // Each column info pairs a translated heading with the index of a queried column.
                ds.Info = new AlfaDataSetInfo();
                ds.Info.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"));
                ds.Info.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"));
                ds.Info.CreateColInfo(SolTr.Translate("Absent"), ds.GetColIndex("Absent"));
                ds.Info.CreateColInfo(SolTr.Translate("Description"), ds.GetColIndex("Description"));

                anObject.DataSet = ds;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Only the NewAvailability action fills the new record. Any other action name
                // leaves it untouched.
                if (anInfo.Name == "NewAvailability")
                {
                    Cntx.PutValue(anInfo.Reference, "Person", person);
                    Cntx.PutValue(anInfo.Reference, "Absent", true);
                }
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
