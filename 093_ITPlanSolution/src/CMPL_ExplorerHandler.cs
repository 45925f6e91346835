/*
 * Builds the compliance configuration tree: the root gets two folder nodes, and expanding them
 * lists control sets or domains, and expanding a control set or control lists its controls. Each
 * folder node references a temporary context instance that is created on the first root expansion
 * and kept in a field, so later expansions reuse the same reference. Folder nodes are told apart
 * by their string Tag. Control nodes instead carry the owning control set's reference in Tag,
 * which is passed down through every level of nested controls. Any exception is stored in the
 * explorer's error state instead of being rethrown.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class CMPL_ExplorerHandler : GenericGroupExplorerHandler
    {
        /// <summary>
        /// Temporary instance behind the "Compliance Control Sets" folder, created only once per
        /// handler object.
        /// </summary>
        AlfaInstance inst1 = null;

        /// <summary>
        /// Temporary instance behind the "Compliance Domains" folder, created only once per handler
        /// object.
        /// </summary>
        AlfaInstance inst2 = null;

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // Runs first on every expansion, before explDef is read in the branches below.
                Init(anExplorer);

                if (aNode.Level == 0)
                {
                    aNode.Text = SolTr.Translate("Compliance Configuration");

                    IAlfaExplNode node1 = aNode.CreateNode(SolTr.Translate("Compliance Control Sets"));
                    node1.CanHaveNodes = true;
                    // The null check means the temporary instance is created only on the first
                    // root expansion and reused afterwards.
                    if (inst1 == null)
                        inst1 = Cntx.CreateTmpInstance("CntxCompliance_ControlSet", -1);
                    node1.Reference = inst1.Reference;
                    node1.Tag = "ControlSets";
                    node1.Picture = "Folder_Closed";

                    IAlfaExplNode node2 = aNode.CreateNode(SolTr.Translate("Compliance Domains"));
                    node2.CanHaveNodes = true;
                    if (inst2 == null)
                        inst2 = Cntx.CreateTmpInstance("CntxCompliance_Domain", -1);
                    node2.Reference = inst2.Reference;
                    node2.Tag = "Domains";
                    node2.Picture = "Folder_Closed";
                    return;
                }

                // Computed for every non-root node but only read in the final branch, where the
                // Tag is not a folder string.
                string className = Cntx.GetClassName(aNode.Reference);

                // Stays empty unless a control set or control branch assigns it; it becomes the
                // Tag of every child created in the loop below.
                AlfaReference tmpRef = AlfaReference.Empty;
                // The "is string" test is needed because control nodes carry a TorlafenReference
                // in Tag, not a string.
                if ((aNode.Tag is string) && ((string)aNode.Tag == "ControlSets"))
                {
                    // The columns are the group show properties merged with the group sort
                    // properties, plus the icon property.
                    string showProps = ExplorerManager.AdjoinIconProperty(GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps));
                    AlfaSql sql = new AlfaSql("ComplianceControlSet", showProps, explDef.GroupSortProps);
                    // Only control sets inside the current user's mandates are listed; the domain
                    // query below has no mandate filter.
                    sql.Mandates = Cntx.GetCurrentUser().MandateMask;
                    AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                    ExplorerManager.CreateNodes(aNode, dataSet, explDef.GroupShowProps, true);
                    return;
                }
                else if ((aNode.Tag is string) && ((string)aNode.Tag == "Domains"))
                {
                    string showProps = ExplorerManager.AdjoinIconProperty(GetShowProperties(explDef.GroupShowProps, explDef.GroupSortProps));
                    AlfaSql sql = new AlfaSql("ComplianceDomain", showProps, explDef.GroupSortProps);
                    AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                    ExplorerManager.CreateNodes(aNode, dataSet, explDef.GroupShowProps, false);
                    return;
                }
                else
                {
                    AlfaSql sql = null;

                    // Domain nodes get no children.
                    if (className == "ComplianceDomain")
                    {
                        return;
                    }
                    else if (className == "ComplianceControlSet")
                    {
                        string showProps = ExplorerManager.AdjoinIconProperty(explDef.ObjectShowProps);
                        sql = new AlfaSql("ComplianceControl", showProps, explDef.ObjectSortProps);
                        // The filter is in prefix form and selects controls that are in this set
                        // and have no parent control, so only the top level of the hierarchy
                        // appears here.
                        sql.Where = $"(AND BelongsTo IS NULL ControlSet CONTAINS '{aNode.Reference}')";

                        // Children of a control set remember the set itself.
                        tmpRef = aNode.Reference;
                    }
                    else if (className == "ComplianceControl")
                    {
                        string showProps = ExplorerManager.AdjoinIconProperty(explDef.ObjectShowProps);

                        sql = new AlfaSql("ComplianceControl", showProps, explDef.ObjectSortProps);
                        sql.Where = $"BelongsTo CONTAINS '{aNode.Reference}'";

                        // Children of a control inherit the set reference their parent already
                        // carries. For example, set S → control A (Tag S) → control B (Tag S).
                        tmpRef = (AlfaReference)aNode.Tag;
                    }

                    AlfaDataSet dataSet = Cntx.GetDataSet(sql);
                    // These column positions select which values GetRefImage joins with a space to
                    // form each label.
                    AlfaIntArray indexes = dataSet.GetColIndexes(explDef.ObjectShowProps);
                    // A value of -1 means the result has no icon column, so the node keeps its
                    // default picture.
                    int icnIdx = ExplorerManager.GetIconColIndex(dataSet);

                    for (int i = 0; i < dataSet.Count; i++)
                    {
                        AlfaRefImage refImage = dataSet[i].GetRefImage(indexes, " ", true);

                        IAlfaExplNode expNode = aNode.CreateNode(refImage, dataSet[i].Stereotype);
                        // Every control is made expandable because it may own sub-controls through
                        // BelongsTo.
                        expNode.CanHaveNodes = true;
                        expNode.Tag = tmpRef;

                        if (icnIdx != -1)
                            expNode.Picture = dataSet[i].GetString(icnIdx, false);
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
