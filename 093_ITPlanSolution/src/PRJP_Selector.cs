/*
 * Builds the filter for a selector with fields for name, responsible organisation, responsible
 * user and status. Each non-empty field value from the context is escaped and added as a LIKE
 * clause. The clauses are collected in one space-separated list and wrapped in a prefix-form "(AND
 * ...)". A second handler fills the status control with the status set for "Demand".
 */
using System;
using System.Data;
using AlfaCore;
using ObdaLix;

using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class PRJP_Selector : StandardObjectSelector
    {
        public PRJP_Selector()
            : base()
        {
        }

        protected override AlfaSql GetSimpleSql(AlfaPresentationObject anObject, string aShowProps)
        {
            // Returns null when no class or data set definition is available, so no query is run.
            if (className == "" || dsDef == null)
            {
                return null;
            }

            // The sort order comes from the data set definition, and the shown columns come from
            // the caller.
            AlfaSql sql = new AlfaSql(className, aShowProps, dsDef.SortProperties);

            string where = "";
            string s = AlfaSql.GetSqlString(Cntx.GetStrValue(anObject.ContextReference, "Name"));
            if (s != "")
            {
                where = "Name like '" + s + "'";
            }

            s = AlfaSql.GetSqlString(Cntx.GetStrValue(anObject.ContextReference, "ResponsibleOrgName"));
            if (s != "")
            {
                where = where + " ResponsibleOrganization (OrgaUnit) Name LIKE '" + s + "'";
            }
            s = AlfaSql.GetSqlString(Cntx.GetStrValue(anObject.ContextReference, "ResponsibleUserName"));
            if (s != "")
            {
                where = where + " ResponsibleUser (Person) Name LIKE '" + s + "'";
            }
            s = AlfaSql.GetSqlString(Cntx.GetStrValue(anObject.ContextReference, "Status", false));
            if (s != "")
            {
                where = where + " Status like '" + s + "'";
            }

            // Example: Name "A*" and Status "Open" give "(AND Name like 'A*' Status like 'Open'
            // )". With no field values, Where stays empty and the query is not filtered.
            if (where != "")
                where = "(AND " + where + " )";

            sql.Where = where;
            return sql;
        }

        [AlfaMethod("ViewHandler", "OnGetControlData")]
        public virtual void OnGetStatusSet(IAlfaView aView, IAlfaControl aCtrl)
        {
            try
            {
                // Any error from building the status set goes to the view's error state, and the
                // control keeps its previous data set.
                aCtrl.DataSet = ArtifactManager.CreateStatusDataSet(this.Cntx, aView.ContextReference, "Demand", true, true);

            }
            catch (Exception ex)
            {
                aView.ErrorState.Set(ex);
            }
        }
    }
}
