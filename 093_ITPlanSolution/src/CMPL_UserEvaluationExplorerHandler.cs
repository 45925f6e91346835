/*
 * Shows approved compliance control sets and, under each one, the control set instances that are
 * currently in force, one node per domain. At the root, the node caption comes from the instance
 * class, and every approved control set the user's mandates allow becomes an expandable node.
 * Expanding a control set runs one joined query over its instances and adds a leaf node for each
 * row. Each leaf is labelled with its domain name, or with a translated "Domain-Independent" label
 * when the instance has no domain.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class CMPL_UserEvaluationExplorerHandler : GenericGroupExplorerHandler
    {
        /// <summary>
        /// Created lazily on the first expansion and then kept for the life of the handler object.
        /// </summary>
        protected ComplianceManager cmplMan;

        public CMPL_UserEvaluationExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (cmplMan == null)
                    cmplMan = SolutionFactory.CreateComplianceManager(Cntx);

                if (aNode.Level == 0)
                {
                    aNode.Text = CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance");

                    AlfaSql sql = new AlfaSql("ComplianceControlSet", "Name", "Name");
                    sql.Mandates = Cntx.GetCurrentUser().MandateMask;
                    // Only control sets whose Status equals the approved status for that class are
                    // listed.
                    sql.Where = $"Status = '{Cntx.ReleaseStatusManager.GetApprovedStatus("ComplianceControlSet")}'";

                    AlfaDataSet dataSet = Cntx.GetDataSet(sql);

                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        var node = aNode.CreateNode(dataSet.GetRefImage(i, " "), dataSet[i].Stereotype);
                        // The text is overwritten with the Image of a freshly built reference
                        // image, built with the same space separator.
                        node.Text = dataSet.GetRefImage(i, " ").Image;
                        node.CanHaveNodes = true;
                        node.Picture = "ComplianceControlSet";
                    }

                    return;
                }

                string className = Cntx.GetClassName(aNode.Reference);

                if (className == "ComplianceControlSet")
                {
                    AlfaSql sql = new AlfaSql("ComplianceControlSetInstance",
                        $"ComplianceControlSetInstance.Domain,ComplianceDomain.Name", "ComplianceDomain.Name");

                    sql.Mandates = Cntx.GetCurrentUser().MandateMask;
                    // A left join keeps instances that have no domain; their domain columns come
                    // back empty.
                    sql.Join = $"LeftJoin ComplianceDomain ON ComplianceControlSetInstance.Domain = ComplianceDomain.RefStr";
                    // Prefix AND of four conditions: the instance belongs to this set, it has the
                    // approved status, its start and end dates enclose today, and Dirty is 0 or
                    // null, so a null Dirty counts as not dirty.
                    sql.Where = $"(AND ComplianceControlSetInstance.ControlSet Contains {aNode.Reference.ToSqlString()} ComplianceControlSetInstance.Status = '{Cntx.ReleaseStatusManager.GetApprovedStatus("ComplianceControlSetInstance")}' {DateTimeUtil.GetIntervalSql(Cntx, "ComplianceControlSetInstance.StartDate", "ComplianceControlSetInstance.EndDate", DateTime.Today)}" +
                                $" (OR ComplianceControlSetInstance.Dirty = 0 ComplianceControlSetInstance.Dirty IS NULL))";

                    AlfaDataSet dataSet = Cntx.GetDataSet(sql);

                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        IAlfaExplNode node = aNode.CreateNode(dataSet.GetRefImage(i, " "), dataSet[i].Stereotype);
                        // Instances are leaves, so nothing below them is ever expanded.
                        node.CanHaveNodes = false;

                        AlfaReference accessDomain = dataSet.GetReference(i, "ComplianceControlSetInstance.Domain");
                        if (accessDomain.IsEmpty)
                        {
                            node.Text = SolTr.Translate("Domain-Independent");
                        }
                        else
                        {
                            node.Text = dataSet.GetString(i, "ComplianceDomain.Name");
                            // Tag holds the domain reference only for domain-bound instances;
                            // domain-independent nodes keep no Tag.
                            node.Tag = accessDomain;
                        }
                        node.Picture = "ComplianceDomain";
                    }
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
