/*
 * Lists the current user's person calendars, optionally narrowed to the Year set on the context,
 * and fills in the owner and name of newly created calendars. OnGetData stores the current user in
 * the user field, which OnCreateInstance later reads for the owner, so creation depends on a prior
 * OnGetData. Duplication has an empty handler, and OnAfterEdit passes only successful edits on to
 * the base class.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class PERS_Calendars:BOCLNDR_Overview
    {
        /// <summary>
        /// Set on each OnGetData call and read by OnCreateInstance.
        /// </summary>
        AlfaUser user;
        public PERS_Calendars()
        {

        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                user = Cntx.GetCurrentUser();
                anObject.DataSet = null;
                ReadDefinition(anObject);
                string strYear = Cntx.GetStrValue(anObject.ContextReference,"Year");
                
                string aShowProps = vx.GetClassShowProps("PersonCalendar");
                string aSortProps = vx.GetClassSortProps("PersonCalendar");
                AlfaSql aSql = new AlfaSql("PersonCalendar", aShowProps, aSortProps);
                aSql.Where = string.Format("Owner = '{0}'",user.Reference);
                aSql.AutoDSInfo = true;
                int iYear;
                // A missing or non-numeric Year leaves only the owner filter; a number is combined
                // with it in the prefix (AND ...) form.
                if (!String.IsNullOrEmpty(strYear) && int.TryParse(strYear, out iYear))
                {
                    aSql.Where = @"(AND " +
                        aSql.Where +
                        string.Format("Year = {0}", iYear) +
                        @")";
                }

                AlfaDataSet aDataSet = Cntx.GetDataSet(aSql);

                // AutoDSInfo lets the query build the column info; the fixed column count is only
                // applied when that info exists, and a null result is passed on as is.
                if (aDataSet?.Info != null)
                {
                    aDataSet.Info.FixedColCount = vx.NumberOfFixedColumns;
                }

                anObject.DataSet = aDataSet;
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                if ("CreateNewCalendar" == anInfo.Name)
                {

                    AlfaInstance aPerson = Cntx.GetInstance(Cntx.GetCurrentUser().Reference);
                    // Without an instance for the current user, the new calendar gets no owner or
                    // name.
                    if (aPerson == null)
                    {
                        return;
                    }
                    string strName = Cntx.GetStrValue(aPerson, "Name");
                    // The name is the user's Name followed by a space and FirstName.
                    strName = strName + " " + Cntx.GetStrValue(aPerson, "FirstName");
                    anInfo.Instance.PutValue("Owner", user.Reference);
                    anInfo.Instance.PutValue("Name", strName);

                }
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }

        /// <summary>
        /// The body is empty and base is not called, so duplicating a calendar does nothing here.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnAfterEdit")]
        public override void OnAfterEdit(AlfaPresentationObject anObject, AlfaActionInfo anInfo, bool bRes)
        {
            // When the edit did not succeed (bRes false), the method stops here and never reaches
            // the base handler.
            if (!bRes)
            {
                return;
            }
            try
            {
                base.OnAfterEdit(anObject, anInfo, bRes);
            }
            catch (Exception e)
            {
                anObject.ErrorState.Set(e);
            }
        }
    }
}
