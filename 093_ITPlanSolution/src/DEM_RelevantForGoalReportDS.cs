/*
 * Lists the items whose Goals relation contains the displayed goal. The list is filtered by the
 * view context's name/ID text, status, date mode and organization. The name, status, date and
 * requesting-organization filters go into one "(AND ...)" query. Stakeholder and responsible
 * organization filters are applied afterwards, by checking and removing the loaded rows one by
 * one.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_RelevantForGoalReportDS : ArtifactDataSet
    {
        public DEM_RelevantForGoalReportDS()
        {
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                this.ReadDefinition(anObject);
                statDef = Cntx.ReleaseStatusManager.GetReleaseStatusDef(vx.ClassName);
                // The class, columns and sort order come from the view definition read just
                // before, so ReadDefinition must run first.
                AlfaSql sql = new AlfaSql(vx.ClassName, vx.GetDataSetColumns(), vx.SortProps);

                String where = "";
                String srchstr = Cntx.GetStrValue(anObject.ContextReference, "NameOrID");
                srchstr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(srchstr);
                srchstr = AlfaSql.GetSqlString(srchstr);
                // The search text matches Name or ID after wildcarding. Here the fields are
                // unprefixed, because the query runs on the view's class directly.
                if (srchstr != "")
                {
                    where += " ( OR ";
                    where = where + " Name like '" + srchstr + "'";
                    where = where + " ID like '" + srchstr + "'";
                    where += " ) ";
                }
                // Only one status is used, and it is cleaned with CommonUtil.GetSqlStr before
                // being quoted into the condition.
                srchstr = Cntx.GetStrValue(anObject.ContextReference, "Status", false);
                srchstr = CommonUtil.GetSqlStr(srchstr);
                if (srchstr != "")
                {
                    where = where + " Status like '" + srchstr + "'";
                }
                srchstr = Cntx.GetStrValue(anObject.ContextReference, "DateSrchCapt");
                DateTime dt = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
                // This filter needs both a mode caption and a set date. The captions are compared
                // exactly and with case, and an unknown caption adds nothing. The date string is
                // placed inside quotes, for example "TargetDate < '<date>'".
                if (srchstr != "" && dt != DateTime.MinValue)
                {
                    String dtStr = Cntx.GetDateSqlString(dt);
                    if (srchstr == "Target date before")
                    {
                        where = where + " TargetDate < '" + dtStr + "' ";
                    }
                    else if (srchstr == "Target date after")
                    {
                        where = where + " TargetDate > '" + dtStr + "' ";
                    }
                    else if (srchstr == "Creation date before")
                    {
                        where = where + " CREATION_DATE < '" + dtStr + "' ";
                    }
                    else if (srchstr == "Creation date after")
                    {
                        where = where + " CREATION_DATE > '" + dtStr + "' ";
                    }
                }

                // The Goals condition is always appended, so the WHERE text is never empty. Every
                // row must have the displayed object in its Goals.
                String byWhat = "Goals";
                where = where + " " + byWhat + " Contains '" + anObject.BaseReference + "'";

                AlfaReference orgRef = Cntx.GetRefValue(anObject.ContextReference, "SrchOrga");
                String orgCapt = Cntx.GetStrValue(anObject.ContextReference, "SrchOrgaCapt");
                // The requesting organization goes into the query itself, and only when the
                // caption is exactly "Requesting Organization".
                if (!orgRef.IsEmpty && orgCapt != "" && orgCapt == "Requesting Organization")
                {
                    where = where + " RequestingOrganization contains '" + orgRef + "' ";
                }
                where = "(AND " + where + ")";
                sql.Where = where;
                AlfaDataSet rslDs = Cntx.GetDataSet(sql);
                // Stakeholder and responsible checks run on each loaded row and cannot be
                // expressed in the query. The loops go backwards so that RemoveAt does not skip
                // rows. With no organization set, all rows are kept.
                if (orgCapt == "Stakeholder Organization" && !orgRef.IsEmpty)
                {
                    for (int i = rslDs.Count - 1; i >= 0; i--)
                    {
                        AlfaReference dsRef = rslDs[i].Reference;
                        if (!CheckStakeholder(dsRef, orgRef))
                        {
                            rslDs.Rows.RemoveAt(i);
                        }
                    }
                }
                else if (orgCapt == "Responsible Organization" && !orgRef.IsEmpty)
                {
                    for (int i = rslDs.Count - 1; i >= 0; i--)
                    {
                        AlfaReference dsRef = rslDs[i].Reference;
                        if (!CheckResponsible(dsRef, orgRef, "OrgaUnit"))
                        {
                            rslDs.Rows.RemoveAt(i);
                        }
                    }
                }
                anObject.DataSet = rslDs;
                vx.CreateDataSetInfo(anObject.DataSet, null);
                // The caption bar shows the translated caption for search-result mode.
                anObject.CaptionBarString = SolTr.Translate(captionSearchResultMode);
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }
    }
}
