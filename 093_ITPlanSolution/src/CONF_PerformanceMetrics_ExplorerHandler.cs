/*
 * Builds a two-category administration tree, with scorecard templates and indicator templates.
 * Each category node's reference resolves lazily to the first instance of its root context class,
 * or to a temporary instance. The reference is cached in a field after the first successful root
 * expansion. Category nodes are told apart by a string Tag, "SCT" or "IDCT", and expanding one
 * lists the matching templates as leaf nodes. Any exception, including one from reading a null
 * Tag, is stored in the explorer's error state.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;

namespace ITPlanSolution
{
    /// <summary>
    /// A handler for explorer that is displayed under the Administration menú
    /// It shows the Indicator Templates and the Scorecard Templates (2 psecial clases)
    /// When the tag is SCT the Scorecard are listed
    /// when the tag is IDCT the Indicators are listed
    /// </summary>
    [AlfaClass("ExplorerHandler")]
    public class CONF_PerformanceMetrics_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Context instance behind the scorecard category, resolved on the first root expansion
        /// where its class exists.
        /// </summary>
        AlfaInstance inst1;
        /// <summary>
        /// Context instance behind the indicator category, resolved on the first root expansion
        /// where its class exists.
        /// </summary>
        AlfaInstance inst2;

        public CONF_PerformanceMetrics_ExplorerHandler()
        {
        }
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerNodes(PrideRen.AlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                if (aNode.Level == 0)
                {
                    // The root text is fixed and is not translated, unlike the child captions.
                    aNode.Text = "Administration";
                    IAlfaExplNode subNode = aNode.CreateNode(SolTr.Translate("Scorecard Templates"));

                    //If Scorecards are defined:
                    if (inst1 == null)
                    {
                        AlfaClass clExplRoot = Cntx.ModelSource.FindClassByName("CntxAdminSCTExplorerRoot");
                        // Returning here also skips the Indicator Templates node, and the
                        // scorecard node already created stays unexpandable with no reference.
                        if (clExplRoot == null)
                            return;

                        AlfaInstArray instances = new AlfaInstArray();

                        Cntx.ModelSource.GetClassInstances(clExplRoot, instances);
                        // A temporary instance is used only when the model holds no instance of
                        // the root class; otherwise the first one is taken.
                        if (instances.Count == 0)
                        {
                            inst1 = Cntx.ModelSource.CreateTmpInstance(clExplRoot);
                        }
                        else
                        {
                            inst1 = instances[0];
                        }
                    }
                    
                    if (inst1 != null)
                    {
                        subNode.Reference = inst1.Reference;
                        subNode.CanHaveNodes = true;
                        subNode.Picture = "Category";
                        subNode.Tag = "SCT"; //SCT stands for Scorecards
                    }

                    subNode = aNode.CreateNode(SolTr.Translate("Indicator Templates"));

                    // If Indicators are defined:
                    if (inst2 == null)
                    {
                        AlfaClass clExplRoot = Cntx.ModelSource.FindClassByName("CntxAdminIDCTExplorerRoot");
                        // Returning here leaves the indicator node created, but unexpandable and
                        // without a reference.
                        if (clExplRoot == null)
                            return;

                        AlfaInstArray instances = new AlfaInstArray();
                        Cntx.ModelSource.GetClassInstances(clExplRoot, instances);
                        if (instances.Count == 0)
                        {
                            inst2 = Cntx.ModelSource.CreateTmpInstance(clExplRoot);
                        }
                        else
                        {
                            inst2 = instances[0];
                        }
                    }

                    if (inst2 != null)
                    {
                        subNode.Reference = inst2.Reference;
                        subNode.CanHaveNodes = true;
                        subNode.Picture = "Category";
                        subNode.Tag = "IDCT"; //IDCT stands for Indicators
                    }
                }
                else if (aNode.Tag.ToString() == "SCT")
                {
                    GetAllSCT(aNode);
                }
                else if(aNode.Tag.ToString() == "IDCT")
                {
                    GetAllGIDCT(aNode);
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }

        /// <summary>
        /// Search for the Scorecards by class and add them to the node
        /// </summary>
        /// <param name="aNode"></param>
        private void GetAllSCT(IAlfaExplNode aNode)
        {
            // Lists every scorecard template by name with no filter.
            AlfaSql sql = new AlfaSql("ScorecardTemplate", "Name", "Name");
            AlfaDataSet metrics = Cntx.ExecuteQuery(sql);
            for (int j = 0; j < metrics.Count; j++)
            {
                string aText = metrics.GetString(j, "Name");
                IAlfaExplNode childNode = aNode.CreateNode(new AlfaRefImage(metrics[j].Reference, aText), metrics[j].Stereotype);
                childNode.CanHaveNodes = false;
            }
        }

        /// <summary>
        /// Search for the Indicators by class and add them to the node
        /// </summary>
        /// <param name="aNode"></param>
        private void GetAllGIDCT(IAlfaExplNode aNode)
        {
            AlfaSql sql = new AlfaSql("GoalIndicatorTemplate", "Name", "Name");
            // Only indicator templates that are not attached to a goal are listed.
            sql.Where = "Goal IS NULL";
            AlfaDataSet metrics = Cntx.ExecuteQuery(sql);
            for (int j = 0; j < metrics.Count; j++)
            {
                string aText = metrics.GetString(j, "Name");
                IAlfaExplNode childNode = aNode.CreateNode(new AlfaRefImage(metrics[j].Reference, aText), metrics[j].Stereotype);
                childNode.CanHaveNodes = false;
            }
        }
    }
}
