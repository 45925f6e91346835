/*
 * Supplies explorer children for business process models and their processes through three entry
 * points with the same signature. GetExplorerSubNodes fills only the root with the models visible
 * under the user's mandates. GetProcessGroupSubNodes lists the top-level processes of a model.
 * GetProcessSubNodes lists the processes that belong to a given process and, when the explorer's
 * Parameters ask for it, the business services that process provides.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;

namespace ITPlanSolution
{
	//▲GetExplorerSubNodes
	/// <summary>
	/// Представляет обработчик внутреннего обозревателя (Process -> Model)
	/// </summary>
	[AlfaClassAttribute("ExplorerHandler")]
	public class PRMD_ExplorerHandler : AlfaExecutable
	{
		/// <summary>
		/// Конструктор
		/// </summary>
        public PRMD_ExplorerHandler()
		{
		}

		/// <summary>
		/// Получает подчиннные узлы во внутреннем обозревателе для данного родительского узла. 
		/// </summary>
		[AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
			    // Nodes below the root get no children from this method.
			    if ( aNode.Level == 0 ) 
			    {
			        string colNames = "Name";
			        string propNames = ExplorerManager.AdjoinIconProperty(colNames);

			        AlfaSql asql = new AlfaSql( "BusinessProcessModel", propNames, colNames );
			        asql.Mandates = Cntx.UserMandateMask;
			        AlfaDataSet ds = Cntx.ExecuteQuery(asql);
			        ExplorerManager.CreateNodes(aNode, ds, colNames, true);
				}
			}
			catch(Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}


        /// <summary>
        /// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла.
        /// </summary>
        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetProcessGroupSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				// LevelIDNum is fetched alongside LevelID and Name, but only LevelID and Name form
				// the caption.
				AlfaSql asql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name", "LevelIDNum,Name");
				// The prefix-form AND matches processes of this model that have no parent process,
				// which are the top of the model's hierarchy.
				asql.Where = "(AND Model CONTAINS '"+aNode.Reference+"' BelongsTo IS NULL)";
				AlfaDataSet ds = Cntx.GetDataSet(asql);

				for(int i = 0; i < ds.Count; i++ )
				{
					AlfaRefImage refImage = ds.GetRefImage(i, "LevelID,Name", " ");
					IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                    // Processes are marked expandable without checking whether they have
                    // sub-processes.
                    node.CanHaveNodes = true;
				}
			}
			catch(Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}

        /// <summary>
        /// Предоставляет подчиннные узлы во внутреннем обозревателе для данного родительского узла.
        /// </summary>
        [AlfaMethodAttribute("ExplorerHandler", "OnGetSubNodes")]
        public void GetProcessSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                AlfaSql asql = new AlfaSql("BusinessProcess", "LevelIDNum,LevelID,Name", "LevelIDNum,Name");
                asql.Where = "BelongsTo CONTAINS '" + aNode.Reference + "'";
                AlfaDataSet ds = Cntx.GetDataSet(asql);

                for (int i = 0; i < ds.Count; i++)
                {
                    AlfaRefImage refImage = ds.GetRefImage(i, "LevelID,Name", " ");
                    IAlfaExplNode node = aNode.CreateNode(refImage, ds[i].Stereotype);
                    node.CanHaveNodes = true;
                }

                // Parameters is compared as a whole string, so services are added only when it
                // equals ShowBusinessServices exactly.
                if (anExplorer.Parameters == "ShowBusinessServices")
                {
                    ds = BusinessServiceManager.GetObjectProvidedServices(Cntx, aNode.Reference);
                    for (int i = 0; i < ds.Count; i++)
                    {
                        // Provided services are leaves captioned by name, and they follow the
                        // sub-processes.
                        IAlfaExplNode node = aNode.CreateNode(ds.GetRefImage(i, "Name", " "), ds[i].Stereotype);
                        node.CanHaveNodes = false;
                    }
                }
            }
            catch(Exception ex)
            {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
