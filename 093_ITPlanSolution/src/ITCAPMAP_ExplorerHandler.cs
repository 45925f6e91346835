/*
 * Builds the capability map explorer tree one level at a time from ITCapabilityMapFolder and
 * ITCapabilityMap records. At the root it lists folders without a Parent and maps without a
 * Folder. For an expanded folder it lists its sub-folders and the maps filed in it. Each query
 * fetches the Name column plus the icon column that ExplorerManager.AdjoinIconProperty adds, and
 * ExplorerManager.CreateNodes turns the rows into child nodes. Failures are caught and stored in
 * the explorer's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class ITCAPMAP_ExplorerHandler : AlfaExecutable
    {
        public ITCAPMAP_ExplorerHandler()
            : base()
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
                // In both branches the folders are queried and added before the maps, so they come
                // first among the children.
                if (aNode.Level == 0)
                {
                    attrNames = "Name";
                    attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                    query = new AlfaSql("ITCapabilityMapFolder", attrNamesIcon, attrNames);
                    query.Where = "Parent IS NULL";
                    ds = this.Cntx.GetDataSet(query);
                    ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

                    attrNames = "Name";
                    attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                    query = new AlfaSql("ITCapabilityMap", attrNamesIcon, attrNames);
                    // Maps with an empty Folder sit directly under the root, beside the top-level
                    // folders.
                    query.Where = "Folder IS NULL";
                    ds = this.Cntx.GetDataSet(query);
                    ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

                    return;
                }

                // Below the root, the node's class decides what to list. A map node, or a node of
                // any other class, matches no branch and gets no children.
                string nodeClassName = this.Cntx.GetClassName(aNode.Reference);

                if (nodeClassName == "ITCapabilityMapFolder")
                {
                     
                    attrNames = "Name";
                    attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                    query = new AlfaSql("ITCapabilityMapFolder", attrNamesIcon, attrNames);
                    // The ?. operator turns a missing reference into an empty string inside the
                    // quotes instead of throwing here.
                    query.Where = "Parent CONTAINS '" + aNode.Reference?.ToString() + "'";
                    ds = this.Cntx.GetDataSet(query);
                    ExplorerManager.CreateNodes(aNode, ds, attrNames, true);

                    attrNames = "Name";
                    attrNamesIcon = ExplorerManager.AdjoinIconProperty(attrNames);

                    query = new AlfaSql("ITCapabilityMap", attrNamesIcon, attrNames);
                    // Maps are matched through their Folder attribute, so a map filed in a folder
                    // appears only under that folder and not at the root.
                    query.Where = "Folder CONTAINS '" + aNode.Reference?.ToString() + "'";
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
