/*
 * Builds an explorer tree of ARIS_GROUP objects. At level 0 it queries the groups that have no
 * parent ARIS_GROUP. Expanding a deeper node whose class is ARIS_GROUP queries the groups whose
 * ARIS_GROUP equals that node's reference. Each row becomes an expandable node labelled by
 * AT_NAME, and both queries carry the user's mandate mask. Exceptions go to the explorer's error
 * state.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;
using System.Text;

namespace ITPlanSolution
{
    [AlfaClassAttribute("ExplorerHandler")]
    public class ARIS_GroupExplorerHandler : AlfaExecutable
    {
        public ARIS_GroupExplorerHandler() : base()
        {
        }

        /// <summary>
        /// Таблица свойств не позволила реализовать вложенность узлов, 
        /// поэтому для верхнего уровня используются наборы данных групп,
        /// для каждой из которых выбираются подгруппы,
        /// которые используются потом как верхний узел.
        /// </summary>
        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                AlfaDataSet ds = null;
                if (aNode.Level == 0)
                {
                    AlfaSql query = new AlfaSql("ARIS_GROUP", "AT_NAME", "AT_NAME");
                    // Top-level groups are those whose parent relation ARIS_GROUP is empty.
                    query.Where = "ARIS_GROUP IS NULL";
                    query.Mandates = Cntx.UserMandateMask;
                    ds = Cntx.ExecuteQuery(query);
                    // A null result leaves the root with no children.
                    if (ds == null) return;
                    for (int i = 0; i < ds.Count; i++)
                    {
                        string nodeText = ds.GetString(i, "AT_NAME");
                        // An empty AT_NAME falls back to the fixed label "Main Group" so that the
                        // node still shows text.
                        if (string.IsNullOrEmpty(nodeText))
                            nodeText = "Main Group";
                        // Nodes are made expandable without first checking for subgroups; the
                        // subgroups are queried only when the node is opened.
                        IAlfaExplNode subNode = aNode.CreateNode(new AlfaRefImage(ds[i].Reference, nodeText), ds[i].Stereotype);
                        subNode.CanHaveNodes = true;
                    }
                }
                else
                {
                    // Only the class of the node's reference decides whether it expands; nodes of
                    // any other class get no children.
                    string className = Cntx.GetClassName(aNode.Reference.ClassId);
                    if (className == "ARIS_GROUP")
                    {
                        AlfaSql query = new AlfaSql("ARIS_GROUP", "AT_NAME", "AT_NAME");
                        // Sub-groups are matched by equality with the parent's reference, and the
                        // query is limited by the user's mandates as at the top level.
                        query.Where = "ARIS_GROUP = '" + aNode.Reference + "'";
                        query.Mandates = Cntx.UserMandateMask;
                        // Each subgroup becomes a node in the same way as at the top level, with
                        // the same fallback label.
                        ds = Cntx.GetDataSet(query);
                        for (int i = 0; i < ds.Count; i++)
                        {
                            string nodeText = ds.GetString(i, "AT_NAME");
                            if (string.IsNullOrEmpty(nodeText))
                                nodeText = "Main Group";
                            IAlfaExplNode subNode = aNode.CreateNode(new AlfaRefImage(ds[i].Reference, nodeText), ds[i].Stereotype);
                            subNode.CanHaveNodes = true;
                        }
                    }
                }
            }
            catch (System.Exception anException)
            {
                anExplorer.ErrorState.Set(anException, AppError.Error);
            }
        }
    }
}
