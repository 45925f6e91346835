/*
 * Handles a SQL report view by keeping the report taken from the view definition's owner tag,
 * putting the view's base object into the selector, and running a report query through a
 * CustomReportExecutor. OnEnterView stores the report in wj, and GetReport hands that value back
 * before looking at the presentation object. GetDataSet uses GetReport to build the executor, so a
 * report stored at view entry takes precedence over the one on the presentation object.
 */
using System;
using System.Collections.Specialized;
using QuanoLix;
using AlfaCore;
using PrideRen;
using QuanoLix.Cryptography;

namespace ITPlanSolution
{
    [AlfaClass("ViewHandler")]
    public class CustomReport_ViewHandler : SqlReport_ViewHandler
    {
        public CustomReport_ViewHandler() : base()
        {
        }

        [AlfaMethod("ViewHandler", "OnEnterView")]
        public override void OnEnterView(IAlfaView aView)
        {
            try
            {
                // Cargamos el informe
                wj = (AlfaReport) ((QuanoLix.AlfaPresentationDef) aView.ViewDef).OwnerTag;
                
                // The view definition's owner tag may not hold a report; the method then stops
                // before the base reference and the execute-on-enter flag are set.
                if (wj == null)
                    return;

                // Cargamos la referencia del objeto que está en el contexto.
                artifactRef = aView.BaseReference;

                if (!artifactRef.IsEmpty)
                {
                    // Colocamos el objeto (la referencia) en el combo de selección
                    PutBaseArtifactToSelector(aView, artifactRef);
                }

                bExecute = AlfaView.ShallExecuteReportOnEnter((AlfaView) aView, wj);
            }
            catch (Exception ex)
            {
                // Errors go to the view's error state and are not rethrown, so entering the view
                // does not abort.
                aView.ErrorState.Set(ex, AppError.Exception);
            }
        }
        
        /// <summary>
        /// Métodos replicados dado que no son sobreescribles en el plugin base
        /// </summary>
        /// <param name="anObject"></param>
        /// <returns></returns>
        protected AlfaReport GetReport(AlfaPresentationObject anObject)
        {
            // The report stored by OnEnterView wins; the presentation object is only consulted
            // when wj is still null.
            if (wj != null)
                return wj;

            if (anObject != null && anObject.View != null && anObject.View.ViewDef != null)
                return ((QuanoLix.AlfaPresentationDef) anObject.View.ViewDef).OwnerTag as AlfaCore.AlfaReport;

            return null;
        }
        
        protected virtual AlfaDataSet GetDataSet(AlfaPresentationObject anObject, IReportQuery aQueryDef, AlfaReference anArtefactRef, AlfaReference aContextRef)
        {
            if (aQueryDef == null)
                return null;

            string query = aQueryDef.Query;
            if (query == null)
                return null;

            // Leading line breaks, tabs and spaces are removed, so "\r\n  SELECT ..." becomes
            // "SELECT ...", and a query made only of whitespace becomes empty and yields null.
            string queryStr = query.TrimStart('\r', '\n', '\t', ' ');
            if (queryStr == String.Empty)
                return null;

            CustomReportExecutor cre = new CustomReportExecutor(Cntx.ModelSource, AlfaDbRestrictedUserType.Report, GetReport(anObject));
            cre.AutoWildCard = Cntx.ModelSource.SearchManager.AutoWildCard;

            AlfaDataSet ds;
            if (anObject != null)
            {
                ds = cre.ExecuteQuery(anObject, queryStr, String.Empty, anArtefactRef, aContextRef);

                // Row stereotypes are applied only on the presentation-object path, and only when
                // the query text asks for them.
                if (CommonUtil.RequireRowStereotypes(queryStr))
                    CommonUtil.SetRowStereotypes(Cntx.ModelSource, ds);
            }
            else
            {
                // Without a presentation object the artefact and context references are bound into
                // the SQL here, with no extra named parameters.
                string parametrizedSql = AlfaSql.GetParametrizedSql(Cntx.ModelSource, queryStr, anArtefactRef, aContextRef, (NameValueCollection) null);
                ds = cre.GetDataSetByBriritorQuery(parametrizedSql);
            }

            return ds;
        }
    }
}
