/*
 * Lists the organisation targets linked to the current organization unit through their OrgaUnit
 * relation, and creates or removes that link. OnGetData keeps targets whose OrgaUnit contains the
 * unit's reference text. OnCreateInstance and OnDetachInstance add and remove that same relation
 * from the target's side, which puts a target into the list or takes it out.
 */
using System.Security.Cryptography;

using System;
using System.Collections.Concurrent;

using PrideRen;
using MibeNor;

using AlfaCore;
using QuanoLix.Cryptography;
using QuanoLix;

using System.Data;
using System.Data.Common;


using System.Web;
using System.Net.Mail;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using FlexCel.Core;
using FlexCel.XlsAdapter;
using Microsoft.Extensions.Logging;
using Syncfusion.XlsIO;



namespace ITPlanSolution
{
    /// <summary>
    /// PresentationObjectHandler - OrgaUnitTargetsDataSet
    /// </summary>
    [AlfaClass("PresentationObjectHandler")]
    public class OrgaUnitTargetsDataSet : AlfaExecutable
    {

        public OrgaUnitTargetsDataSet()
        {
        }
        /// <summary>
        ///  GetData Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                // Selects Name, Status, StartDate and EndDate, sorted by Name. Their positions 0
                // to 3 are the indexes used for the headers below.
                AlfaSql sql = new AlfaSql("OrganisationTarget", "Name,Status,StartDate,EndDate", "Name");
                // The reference text is wrapped in single quotes for the Contains test on each
                // target's OrgaUnit relation.
                sql.Where = "OrgaUnit Contains '" + "" + anObject.BaseReference.ToString() + "'";
                AlfaDataSet result = Cntx.GetDataSet(sql);
                result.Info = new AlfaDataSetInfo();
                // Widths are 50 for the target name and 18 for each of the other three columns.
                result.Info.CreateColInfo(SolTr.Translate("Target"), 0, 50, true);
                result.Info.CreateColInfo(SolTr.Translate("Status"), 1, 18, true);
                result.Info.CreateColInfo(SolTr.Translate("Start Date"), 2, 18, true);
                result.Info.CreateColInfo(SolTr.Translate("End Date"), 3, 18, true);

                ((PageableDataSetBasedPO)anObject).DataSet = result;
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        ///  OnCreateInstance Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public virtual void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // The relation is added on the new target and points at the unit, the same
                // direction that OnGetData filters on.
                Cntx.AddRelation(anInfo.Reference, "OrgaUnit", anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        ///  OnDetachInstance Handler
        /// </summary> 
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public virtual void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                // Removes that same OrgaUnit relation, so the target no longer passes the Contains
                // filter.
                Cntx.RemoveRelation(anInfo.Reference, "OrgaUnit", anObject.BaseReference);
            }
            catch (Exception ex)
            {
                anObject.ErrorState.Set(ex, AppError.Error);
            }
        }
    }


}
