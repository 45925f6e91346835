/*
 * Fills an explorer tree of buckets and their projects on demand, each time the explorer asks for
 * a node's children. At the root it lists buckets with no BelongsTo value. Under a bucket node it
 * first adds the child buckets whose BelongsTo is that bucket, then the projects linked to it
 * through ProjectBucketAllocation rows. Every query is limited by the user's mandate mask, and any
 * exception is recorded on the explorer's error state instead of propagating.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class BKT_ExplorerHandler : AlfaExecutable
    {
        public BKT_ExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            
            try 
            {
            // Level 0 is the root, so only top-level buckets are listed, and the method returns
            // before the class-name check below.
            if (aNode.Level == 0) {
				string tr = "Name";
				string prop = ExplorerManager.AdjoinIconProperty(tr);
				AlfaSql qry = new AlfaSql("Bucket", prop, tr);
				qry.Where = "BelongsTo IS NULL";
				qry.Mandates = Cntx.UserMandateMask;
				AlfaDataSet ds = Cntx.GetDataSet(qry);
				ExplorerManager.CreateNodes(aNode, ds, tr, true);
                return;
            }
            if (Cntx.GetClassName(aNode.Reference) == "Bucket") {
                string tr = "Name";
                string prop = ExplorerManager.AdjoinIconProperty(tr);
                AlfaSql qry = new AlfaSql("Bucket", prop, tr);
                qry.Where = string.Format("BelongsTo = '{0}'", aNode.Reference);
                qry.Mandates = Cntx.UserMandateMask;
                AlfaDataSet ds = Cntx.GetDataSet(qry);
                ExplorerManager.CreateNodes(aNode, ds, tr, true);

                // Projects are created after the sub-buckets, so they follow them among the node's
                // children; only joined rows whose Project.Type is 'Project' are taken.
                tr = "Project.Name";
                qry = new AlfaSql("Project", tr + ",Project.Icon", tr);
                qry.Join = "INNERJOIN ProjectBucketAllocation ON ProjectBucketAllocation.Project = Project.REFSTR";
                qry.Where = string.Format("(AND Project.Type = 'Project' ProjectBucketAllocation.Bucket = '{0}')", aNode.Reference);
                qry.Mandates = Cntx.UserMandateMask;
                ds = Cntx.GetDataSet(qry);
                ExplorerManager.CreateNodes(aNode, ds, tr, true);
            }
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
