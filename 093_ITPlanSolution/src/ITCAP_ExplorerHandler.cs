/*
 * Shows IT capabilities as a tree that follows each record's Parent link. Root capabilities have
 * no Parent, and expanding a node lists the capabilities whose Parent contains its reference.
 * Errors are stored in the explorer's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class ITCAP_ExplorerHandler : AlfaExecutable
    {
        public ITCAP_ExplorerHandler() : base()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                AlfaSql query = null;
                AlfaDataSet ds = null;
                string attrNames = "";
                string attrNamesIcon = "";
                if (aNode.Level == 0)
                {
                    // Node captions are built from the LevelID and Name columns.
                    attrNames = "LevelID,Name";
                    attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                    // LevelIDNum is added to the fetched columns and passed as the third argument
                    // in place of the caption columns, while CreateNodes still builds captions
                    // from LevelID and Name.
                    query = new AlfaSql("ITCapability", attrNamesIcon + ",LevelIDNum", "LevelIDNum");
                    query.Where = "Parent IS NULL";
                    ds = this.Cntx.GetDataSet(query);
                    ExplorerManager.CreateNodes(aNode, ds, attrNames, true);
                    return;


                }
                else
                {
                    attrNames = "LevelID,Name";
                    attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                    query = new AlfaSql("ITCapability", attrNamesIcon + ",LevelIDNum", "LevelIDNum");
                    // Any expanded node is treated as a capability, and its reference text selects
                    // its children.
                    query.Where = "Parent CONTAINS '" + aNode.Reference?.ToString() + "'";
                    ds = this.Cntx.GetDataSet(query);

                    ExplorerManager.CreateNodes(aNode, ds, attrNames, true);



                }


            }
            catch (Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }

    }
}
