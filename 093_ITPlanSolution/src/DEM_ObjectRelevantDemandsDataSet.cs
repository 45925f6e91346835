/*
 * Lists the demands relevant to the displayed object and maintains the DemandArch link rows that
 * tie demands to objects. OnGetData builds one query from the filter values in the view's context
 * instance. The default filter is a DemandArch join on the base object, and subclasses replace it
 * through GetRelevantDemandForBaseObject. OnExecuteAction writes toggle values back to the context
 * and refreshes the view. SetButtonCheckStates must run before the query is built, because it
 * loads the "only my objects" flag that the filter reads. The create, add and detach handlers
 * insert or delete DemandArch rows for the pair of demand and base object.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("PresentationObjectHandler")]
    public class DEM_ObjectRelevantDemandsDataSet : ObjectRelationDataSet
    {
        /// <summary>
        /// This holds the ShowOnlyMyObjects context value as read by the latest
        /// SetButtonCheckStates call, and the query in OnGetData uses it.
        /// </summary>
        private bool bShowOnlyMyObs;
        /// <summary>
        /// The manager is created lazily on the first OnGetData call and then reused for every
        /// later refresh of this handler instance.
        /// </summary>
        private DemandManager demMngr;

        public DEM_ObjectRelevantDemandsDataSet()
        {
        }

        /// <summary>
        /// Builds a Name/Caption table for every stereotype of the Demand class. An empty caption
        /// falls back to the stereotype name before translation. If anything throws, the rows built
        /// so far are returned, which can be none at all.
        /// </summary>
        private AlfaDataSet OnGetStereotypeSet()
        {
            AlfaDataSet stSet = new AlfaDataSet("Name,Caption", "Caption");
            try
            {
                AlfaStereotypeArray stats = Cntx.ModelSource.FindClassByName("Demand").Stereotypes;
                for (int i = 0; i < stats.Count; i++)
                {
                    stSet.AddEmptyRow();
                    stSet.SetValue(stSet.Count - 1, "Name", stats[i].Name);
                    String capt = stats[i].Caption;
                    if (String.IsNullOrEmpty(capt))
                    {
                        capt = stats[i].Name;
                    }
                    capt = Tr.TranslateMM(capt);
                    stSet.SetValue(stSet.Count - 1, "Caption", capt);
                }
            }
            catch (Exception)
            {
            }
            return stSet;
        }

        [AlfaMethod("PresentationObjectHandler", "OnGetData")]
        public override void OnGetData(AlfaPresentationDataSet anObject)
        {
            try
            {
                if (demMngr == null)
                {
                    demMngr = new DemandManager(Cntx);
                    demMngr.Init();
                }
                // The create button is refreshed on every load, before any early return, so it is
                // updated even when there is no Demand entry.
                demMngr.UpdateCreateButton(anObject, "");
                this.ReadDefinition(anObject);
                SetButtonCheckStates(anObject);
                // Without a Demand entry in the view definition, the method returns early and
                // leaves the existing data set unchanged.
                AlfaClassEntry ve = vx.Entries.Find("Demand");
                if (ve == null)
                {
                    return;
                }

                AlfaSql sql = new AlfaSql(ve.ClassName, "", "");
                sql.SetVersion5();
                String where = "";
                AlfaStrArray showprops = new AlfaStrArray(ve.ShowProps, ',');
                AlfaClass actClass = Cntx.ModelSource.FindClassByName("Demand");
                showprops.AddPrefix("Demand.");
                AlfaStrArray sortprops = new AlfaStrArray(ve.SortProps, ",");
                sortprops.AddPrefix("Demand.");
                sql.Show = ve.ShowProps;
                sql.Sort = sortprops.ToCommaString();
                // The search text goes through auto-wildcarding and SQL string preparation. It
                // adds one OR group that matches either Name or ID.
                String srchstr = Cntx.GetStrValue(anObject.ContextReference, "NameOrID");
                srchstr = Cntx.ModelSource.SearchManager.GetSearchStringWithAutoWildCard(srchstr);
                srchstr = AlfaSql.GetSqlString(srchstr);
                if (srchstr != "")
                {
                    where += " ( OR ";
                    where += " Demand.Name like '" + srchstr + "'";
                    where += " Demand.ID like '" + srchstr + "'";
                    where += " ) ";
                }
                // Each selected status adds one alternative, so a demand passes if it matches any
                // of the chosen statuses.
                srchstr = Cntx.GetStrValue(anObject.ContextReference, "StatusSet");
                AlfaStrArray arStatus = new AlfaStrArray();
                arStatus.SetFromText(srchstr);
                if (arStatus.Count > 0)
                {
                    where += " ( OR ";
                    for (int i = 0; i < arStatus.Count; i++)
                    {
                        where += " Demand.Status like '" + AlfaSql.GetSqlString(arStatus[i]) + "'";
                    }
                    where += " ) ";
                }

                // The context stores stereotype captions, which are translated display text. Each
                // caption is mapped back to the stereotype Name by exact caption match. A caption
                // that matches no stereotype contributes nothing to the OR group.
                srchstr = Cntx.GetStrValue(anObject.ContextReference, "StereotypeSet");
                arStatus = new AlfaStrArray();
                arStatus.SetFromText(srchstr);
                if (arStatus.Count > 0)
                {
                    AlfaDataSet stSet = OnGetStereotypeSet();
                    where += " ( OR ";
                    for (int i = 0; i < arStatus.Count; i++)
                    {
                        for (int j = 0; j < stSet.Count; j++)
                        {
                            String capt = stSet.GetString(j, "Caption");
                            String name = stSet.GetString(j, "Name");
                            if (capt == arStatus[i])
                            {
                                where += " Demand.Stereotype like '" + name + "' ";
                            }
                        }
                    }
                    where += " ) ";
                }
                // Each classification is matched with a text-search condition on the
                // Classification field, and any one match is enough.
                srchstr = Cntx.GetStrValue(anObject.ContextReference, "ClassificationSet");
                arStatus = new AlfaStrArray();
                arStatus.SetFromText(srchstr);
                if (arStatus.Count > 0)
                {
                    where += " ( OR ";
                    for (int i = 0; i < arStatus.Count; i++)
                    {
                        where += " " + CommonUtil.GetSearchInTextSql("Demand.Classification", arStatus[i]);
                    }
                    where += " ) ";
                }
                // The role filter applies only when at least one role type and a responsible
                // person or unit are both set. Each role type becomes an AND pair of role type and
                // responsible, and the pairs are joined by OR.
                AlfaRefArray rlSet = Cntx.GetRefArrayValue(anObject.ContextReference, "RoleTypeSet");
                AlfaReference rlRespRef = Cntx.GetRefValue(anObject.ContextReference, "RoleResponsible");
                if (rlSet.Count > 0 && !rlRespRef.IsEmpty)
                {
                    sql.Join += " InnerJoin Role AS DemandRole ON DemandRole.Object = Demand.REFSTR ";
                    sql.Join += " InnerJoin RoleType AS RoleTypeSet ON RoleTypeSet.RefStr=DemandRole.RoleType ";
                    // The responsible reference may be a Person or an OrgaUnit, and the matching
                    // table is joined under the shared alias RoleResponsible, so the WHERE text is
                    // the same for both.
                    if (rlRespRef.ClassId == Cntx.GetClassId("Person"))
                        sql.Join += " InnerJoin Person AS RoleResponsible ON DemandRole.Responsible= RoleResponsible.RefStr ";
                    else if (rlRespRef.ClassId == Cntx.GetClassId("OrgaUnit"))
                        sql.Join += " InnerJoin OrgaUnit AS RoleResponsible ON DemandRole.Responsible= RoleResponsible.RefStr ";
                    where += " (OR ";
                    for (int i = 0; i < rlSet.Count; i++)
                    {
                        where += " (AND ";
                        where += " RoleTypeSet.RefStr like '" + rlSet[i] + "'";
                        where += " RoleResponsible.RefStr like '" + rlRespRef + "'";
                        where += " ) ";
                    }
                    where += " ) ";
                }
                // When the toggle is on and a current user exists, only demands whose
                // ResponsibleUser contains that user are kept.
                if (bShowOnlyMyObs)
                {
                    AlfaUser user = Cntx.GetCurrentUser();
                    if (user != null)
                    {
                        where += " Demand.ResponsibleUser contains '" + user.Reference + "'";
                    }
                }
                AlfaReference orgRef = Cntx.GetRefValue(anObject.ContextReference, "RequestingOrga");
                if (!orgRef.IsEmpty)
                {
                    where += " Demand.RequestingOrganization CONTAINS '" + orgRef + "' ";
                }

                // The subclass hook goes after the common filters. It may add joins to sql as well
                // as conditions to where.
                GetRelevantDemandForBaseObject(anObject, sql, ref where);

                srchstr = Cntx.GetStrValue(anObject.ContextReference, "DateSrchMode");
                DateTime dt = Cntx.GetDateTimeValue(anObject.ContextReference, "Date");
                // A date filter applies only when both a mode and a non-default date are set.
                // Modes are compared without regard to case, and an unknown mode adds nothing. For
                // example, "target date before" with date D gives "Demand.TargetDate < <D as SQL
                // date>".
                if (srchstr != "" && dt != DateTime.MinValue)
                {
                    String dtStr = AlfaSql.GetDateSql(dt, Cntx.ModelSource.DatabaseDriver);
                    if (srchstr.Equals("Target date before", StringComparison.InvariantCultureIgnoreCase))
                    {
                        where += " Demand.TargetDate < " + dtStr + " ";
                    }
                    else if (srchstr.Equals("Target date after", StringComparison.InvariantCultureIgnoreCase))
                    {
                        where += " Demand.TargetDate > " + dtStr + " ";
                    }
                    else if (srchstr.Equals("Creation date before", StringComparison.InvariantCultureIgnoreCase))
                    {
                        where += " Demand.CREATION_DATE < " + dtStr + " ";
                    }
                    else if (srchstr.Equals("Creation date after", StringComparison.InvariantCultureIgnoreCase))
                    {
                        where += " Demand.CREATION_DATE > " + dtStr + " ";
                    }
                }
                // With no filters at all, no WHERE clause is set. The base hook always appends a
                // condition, though, so this case depends on the subclass.
                if (where != "")
                {
                    sql.Where = "(AND " + where + " )";
                }
                // UniqueRows removes the duplicate rows that the role and DemandArch joins can
                // produce when a demand matches several times.
                sql.UniqueRows = true;
                sql.Instructions = "ShowEnumeration(\"Demand.Priority\",\"DemandPriority\",\"true\",\"true\");\r\n";
                AlfaDataSet rslDs = Cntx.GetDataSet(sql);
                // The affected-object filter runs as a second query after the main one. Rows of
                // the main result with no DemandArch link to that object are removed.
                AlfaReference arRef = Cntx.GetRefValue(anObject.ContextReference, "AffectedObject");
                if (!arRef.IsEmpty)
                {
                    sql = new AlfaSql("Demand", "");
                    sql.Join += "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR";
                    sql.Where = "DemandArch.Object CONTAINS '" + arRef + "'";
                    AlfaDataSet rslDsArch = Cntx.GetDataSet(sql);
                    // The loop runs backwards so that RemoveAt only shifts rows that have already
                    // been checked. For example, with 5 rows, removing row 3 leaves rows 0 to 2
                    // still to visit in place.
                    for (int i = rslDs.Count - 1; i >= 0; i--)
                    {
                        if (rslDsArch.Rows.IndexOf(rslDs[i].Reference) == -1)
                        {
                            rslDs.Rows.RemoveAt(i);
                        }
                    }
                }
                // Stereotype values are translated for display only after filtering, because the
                // filter above matches on the stored names.
                CommonUtil.TranslateStereotype(Cntx, rslDs, "Demand.Stereotype");
                anObject.DataSet = rslDs;
                vx.CreateDataSetInfo(anObject.DataSet, null);
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }

        /// <summary>
        /// A newly created demand is linked to the displayed object through a new DemandArch row.
        /// No duplicate check is made, since the demand has just been created.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
        public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaInstance instanceH = Cntx.CreateInstance("DemandArch");
                instanceH.PutValue("Demand", anInfo.Reference);
                instanceH.PutValue("Object", anObject.BaseReference);
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }

        /// <summary>
        /// This override does nothing, so duplicating from this view creates no DemandArch link for
        /// the copy.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDuplicateInstance")]
        public override void OnDuplicateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo, AlfaReference aSrcRef)
        {
        }

        /// <summary>
        /// This attaches an existing demand to the displayed object. The method first looks for a
        /// DemandArch row for the same pair, and if one exists it throws a translated message. The
        /// catch turns that message into the view's error state, so no second link is created.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
        public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaSql sql = new AlfaSql("DemandArch", "");
                sql.Where = "(AND Demand CONTAINS '" + anInfo.Reference + "' Object CONTAINS '" + anObject.BaseReference + "')";
                if (Cntx.GetDataSet(sql).Count > 0)
                {
                    throw new AlfaSolutionException(SolTr.Translate("The object has already been attached to the selected demand."));
                }
                AlfaInstance instanceH = Cntx.CreateInstance("DemandArch");
                instanceH.PutValue("Demand", anInfo.Reference);
                instanceH.PutValue("Object", anObject.BaseReference);
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }

        /// <summary>
        /// Only the first DemandArch row for the pair is deleted. If there is none, nothing happens
        /// and no error is set.
        /// </summary>
        [AlfaMethod("PresentationObjectHandler", "OnDetachInstance")]
        public override void OnDetachInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            try
            {
                AlfaSql sql = new AlfaSql("DemandArch", "");
                sql.Where = "(AND Demand CONTAINS '" + anInfo.Reference + "' Object CONTAINS '" + anObject.BaseReference + "')";
                AlfaDataSet rslDs = Cntx.GetDataSet(sql);
                if (rslDs.Count > 0)
                {
                    Cntx.DeleteInstance(rslDs[0].Reference);
                }
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }

        [AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
        public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
        {
            // The base handler runs first. The toggles below then write the inverse of the
            // button's current check state into the context and refresh the view. The next
            // OnGetData reads the new value, but only ShowOnlyMyObjects is used by this class's
            // query.
            base.OnExecuteAction(anObject, anInfo);
            try
            {
                switch (anInfo.Name)
                {
                    case "ShowClipBoardObjects":
                        Cntx.PutValue(anObject.ContextReference, "ShowClipBoardObjects", !anObject.GetButtonCheckState("ShowClipBoardObjects"));
                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShowOnlyMyObjects":
                        Cntx.PutValue(anObject.ContextReference, "ShowOnlyMyObjects", !anObject.GetButtonCheckState("ShowOnlyMyObjects"));
                        anObject.View.UpdateContextInstance();
                        break;

                    case "ShowRetiredObjects":
                        Cntx.PutValue(anObject.ContextReference, "ShowRetiredObjects", !anObject.GetButtonCheckState("ShowRetiredObjects"));
                        anObject.View.UpdateContextInstance();
                        break;

                    default:
                        break;
                }
            }
            catch (Exception err)
            {
                anObject.ErrorState.Set(err, AppError.Error);
            }
        }

        /// <summary>
        /// The context value is copied into the field and onto the button, so the button matches
        /// the filter that will be applied.
        /// </summary>
        protected void SetButtonCheckStates(AlfaPresentationObject anObject)
        {
            bShowOnlyMyObs = Cntx.GetBoolValue(anObject.ContextReference, "ShowOnlyMyObjects");
            anObject.SetButtonCheckState("ShowOnlyMyObjects", bShowOnlyMyObs);
        }

        /// <summary>
        /// This is the default relevance filter. It joins DemandArch and keeps demands linked to
        /// the displayed object. Subclasses override it to filter by a different relation.
        /// </summary>
        protected virtual void GetRelevantDemandForBaseObject(AlfaPresentationObject anObject, AlfaSql sql, ref string where)
        {
            sql.Join +=
                "\r\n" +
                "INNERJOIN DemandArch ON DemandArch.Demand = Demand.REFSTR\r\n";
            where += " DemandArch.Object CONTAINS '" + anObject.BaseReference + "' ";
        }
    }
}
