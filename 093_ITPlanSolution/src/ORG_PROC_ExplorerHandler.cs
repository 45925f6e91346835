/*
 * Builds the Organisation to Process explorer tree. The root lists top-level organisation units. A
 * unit expands into its child units and its processes, and a process node expands into the
 * processes numbered beneath it. The process hierarchy is derived from LevelIDNum strings: a row
 * counts as a descendant of another when its LevelIDNum starts with the other's and differs from
 * it. CreateNextNodes walks the data set recursively and removes each row it places. GetClassNode
 * climbs the tree to find the owning unit when a process node is expanded.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
    //▲GetExplorerSubNodes
    /// <summary>
    /// Представляет обработчик внутреннего обозревателя (Organisation -> Process)
    /// </summary>
    [AlfaClassAttribute("ExplorerHandler")]
    public class ORG_PROC_ExplorerHandler : AlfaExecutable
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public ORG_PROC_ExplorerHandler()
        {
        }

        /// <summary>
        /// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла. 
        /// </summary>
        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // At the root only units without a BelongsTo parent are listed, under the user's
                // mandates.
                if (aNode.Level == 0)
                {
                    string colNames = "Name";
                    string propNames = ExplorerManager.AdjoinIconProperty(colNames);

                    AlfaSql asql = new AlfaSql("OrgaUnit", propNames, colNames);
                    asql.Where = "BelongsTo IS NULL";
                    asql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet ds = Cntx.ExecuteQuery(asql);
                    ExplorerManager.CreateNodes(aNode, ds, colNames, true);

                    return;
                }

                string strClassName = Cntx.GetClassName(aNode.Reference.ClassId);
                if (strClassName == "OrgaUnit")
                {
                    string colNames = "Name";
                    string propNames = ExplorerManager.AdjoinIconProperty(colNames);

                    AlfaSql asql = new AlfaSql("OrgaUnit", propNames, colNames);
                    // Child units are found by querying BelongsTo for this unit's reference; this
                    // query is filtered by the user's mandates.
                    asql.Where = "BelongsTo Contains '" + aNode.Reference + "'";
                    asql.Mandates = Cntx.UserMandateMask;
                    AlfaDataSet ds = Cntx.GetDataSet(asql);
                    ExplorerManager.CreateNodes(aNode, ds, colNames, true);

                    // CreateNextNodes searches only rows after the parent's row, so the nesting
                    // relies on this data set listing each process before those numbered beneath
                    // it.
                    AlfaRefArray arr = Cntx.GetRefArrayValue(aNode.Reference, "Processes");
                    if (arr.Count > 0)
                    {
                        colNames = "LevelIDNum,LevelID,Name";
                        propNames = ExplorerManager.AdjoinIconProperty(colNames);
                        ds = Cntx.GetDataSet(arr, propNames, "LevelIDNum");

                        int iconCol = ExplorerManager.GetIconColIndex(ds);

                        // Every row still in ds gets a node at this level. Rows placed deeper by
                        // CreateNextNodes are removed, so ds.Count shrinks and they are not
                        // repeated. For example, with rows 1, 1.1, 1.1.1 and 2, row 1 is placed
                        // here, 1.1 and 1.1.1 are removed beneath it, and the loop then places 2.
                        for(int i = 0; i < ds.Count; i++ )
                        {
                            // The caption joins LevelID and Name with a space.
                            AlfaRefImage refImage = ds.GetRefImage(i, "LevelID,Name", " ");
                            IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                            node.CanHaveNodes = true;
                            if (iconCol != -1)
                            {
                                node.Picture = ds[i].GetString(iconCol, false);
                            }

                            // Descendants are searched from the next row on, using this row's
                            // LevelIDNum as the prefix.
                            CreateNextNodes(node, ds, ds.GetString(i, "LevelIDNum"), i+1, iconCol);
                        }
                    }
                }
                else if (strClassName == "BusinessProcess")
                {
                    // A process node carries no link to its unit. The nearest OrgaUnit ancestor is
                    // therefore found so that unit's full process list can be reloaded; without
                    // such an ancestor nothing is shown.
                    int orgUnitClassId = Cntx.GetClassId("OrgaUnit");
                    IAlfaExplNode orgNode = GetClassNode(aNode, orgUnitClassId);

                    if (orgNode == null)
                    {
                        return;
                    }

                    AlfaRefArray arr = Cntx.GetRefArrayValue(orgNode.Reference, "Processes");
                    if (arr.Count > 0)
                    {
                        string colNames = "LevelIDNum,LevelID,Name";
                        string propNames = ExplorerManager.AdjoinIconProperty(colNames);
                        AlfaDataSet ds = Cntx.GetDataSet(arr, propNames, "LevelIDNum");

                        int iconCol = ExplorerManager.GetIconColIndex(ds);

                        // The expanded process is located in the list by its reference, and only
                        // rows after it are searched for its descendants.
                        int index = ds.Rows.IndexOf(aNode.Reference);
                        if (index != -1)
                        {
                            CreateNextNodes(aNode, ds, ds.GetString(index, "LevelIDNum"), index+1, iconCol);
                        }
                    }

                }
            }
            catch(Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

        /// <summary>
        /// Adds under aNode every row from index onward that is a descendant of levelStr, recursing
        /// with each placed row as the new parent and prefix. For example, with rows [1, 1.1,
        /// 1.1.1, 1.2], index 1 and levelStr '1': 1.1 is placed and removed; the recursion places
        /// 1.1.1 under it; then 1.2 is placed under aNode.
        /// </summary>
        private void CreateNextNodes(IAlfaExplNode aNode, AlfaDataSet ds, string levelStr, int index, int iIconCol)
        {
            for (int i = index; i < ds.Count; i++)
            {
                string strLevel = ds.GetString(i, "LevelIDNum");

                // The test is a plain string prefix. With levelStr '1.2', '1.2.1' matches but
                // '1.3' does not, and the row equal to levelStr itself is excluded.
                if( strLevel.IndexOf(levelStr) == 0 && strLevel != levelStr)
                {
                    AlfaRefImage refImage = ds.GetRefImage(i, "LevelID,Name", " ");
                    IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                    node.CanHaveNodes = true;
                    if (iIconCol != -1)
                    {
                        node.Picture = ds[i].GetString(iIconCol, false);
                    }
                    // The placed row is removed before recursing, so the recursion starts at i,
                    // where that row's descendants now begin. Decrementing i makes the loop
                    // examine the row that slid into position i.
                    ds.Rows.RemoveAt(i);
                    CreateNextNodes(node, ds, strLevel, i, iIconCol);
                    i--;
                }
            }
        }

        /// <summary>
        /// Walks up the Parent links and returns the first node, aNode included, whose reference
        /// has class iClass. It returns null once the top is passed without a match.
        /// </summary>
        private IAlfaExplNode GetClassNode(IAlfaExplNode aNode, int iClass)
        {
            if(aNode.Reference.ClassId == iClass)
            {
                return aNode;
            }

            if( aNode.Parent == null)
            {
                return null;
            }

            return GetClassNode(aNode.Parent, iClass);
        }
    }
}
