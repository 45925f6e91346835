/*
 * Provides three entry points for a business-model explorer, each of which fills the expanded node
 * from a query limited by the user's mandates. GetExplorerSubNodes lists BAModel objects at the
 * root. GetModelRootNodes lists a model's BusinessModule objects that have no parent, followed by
 * its BAMChain objects. GetNodeSubNodes lists the modules whose Parent contains the expanded node.
 * Module nodes are expandable and labelled by LevelID and Name.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;
using System;

namespace ITPlanSolution
{
	[AlfaClassAttribute("ExplorerHandler")]
	public class BAM_ExplorerHandler : AlfaExecutable
	{
		public BAM_ExplorerHandler() : base()
		{
		}

		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				// Nodes below the root get no children from this method.
				if (aNode.Level == 0)
				{
					string sortProps = "Name";
					// The icon property is added to the selected columns, while the nodes are
					// labelled by Name only.
					string imageProps = ExplorerManager.AdjoinIconProperty(sortProps);
					AlfaSql query = new AlfaSql("BAModel", imageProps, sortProps);
					query.Mandates = Cntx.UserMandateMask;
					AlfaDataSet ds = Cntx.ExecuteQuery(query);
					ExplorerManager.CreateNodes(aNode, ds, sortProps, true);
				}

			}
			catch (Exception anException)
			{
				anExplorer.ErrorState.Set(anException, AppError.Error);
			}
		}

        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetModelRootNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                // Modules are selected with level number, level id, name and icon, and are sorted
                // by LevelIDNum.
                AlfaSql query = new AlfaSql("BusinessModule", "LevelIDNum,LevelID,Name,Icon", "LevelIDNum");
                // Root modules are those in this model with no Parent. The query uses the user's mandates.
                query.Where = "(AND Model CONTAINS '" + aNode.Reference + "' Parent IS NULL)";
                query.Mandates = Cntx.UserMandateMask;
                AlfaDataSet ds = Cntx.GetDataSet(query);
                int iconColIndex = ExplorerManager.GetIconColIndex(ds);
                for (int i = 0; i < ds.Count; i++)
                {
                    // Node text joins LevelID and Name with a space; the icon is set only when the
                    // dataset has an icon column.
                    IAlfaExplNode subNode = aNode.CreateNode(ds.GetRefImage(i, "LevelID,Name", " "), ds[i].Stereotype);
                    subNode.CanHaveNodes = true;
                    if (iconColIndex != -1)
                    {
                        subNode.Picture = ds[i].GetString(iconColIndex, false);
                    }
                }
                string sortProps = "Name";
                string imageProps = ExplorerManager.AdjoinIconProperty(sortProps);
                query = new AlfaSql("BAMChain", imageProps, sortProps);
                query.Where = "(AND Model CONTAINS '" + aNode.Reference + "')";
                query.Mandates = Cntx.UserMandateMask;
                ds = Cntx.GetDataSet(query);
                // Chains are appended after the modules and passed to CreateNodes with false as
                // the last argument, whereas the module nodes are made expandable.
                ExplorerManager.CreateNodes(aNode, ds, sortProps, false);

            }
            catch (Exception anException)
            {
                anExplorer.ErrorState.Set(anException, AppError.Error);
            }
        }

        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetNodeSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                AlfaSql query = new AlfaSql("BusinessModule", "LevelIDNum,LevelID,Name,Icon", "LevelIDNum");
                // Child modules are those whose Parent relation contains the expanded module, and
                // they are sorted by LevelIDNum like the root modules.
                query.Where = "Parent CONTAINS '" + aNode.Reference + "'";
                query.Mandates = Cntx.UserMandateMask;
                AlfaDataSet ds = Cntx.GetDataSet(query);
                int iconColIndex = ExplorerManager.GetIconColIndex(ds);
                for (int i = 0; i < ds.Count; i++)
                {
                    IAlfaExplNode subNode = aNode.CreateNode(ds.GetRefImage(i, "LevelID,Name", " "), ds[i].Stereotype);
                    subNode.CanHaveNodes = true;
                    if (iconColIndex != -1)
                    {
                        subNode.Picture = ds[i].GetString(iconColIndex, false);
                    }
                }
            }
            catch (Exception anException)
            {
                anExplorer.ErrorState.Set(anException, AppError.Error);
            }
        }
    }
}
