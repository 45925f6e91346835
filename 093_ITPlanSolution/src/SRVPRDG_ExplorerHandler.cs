/*
 * Extends the generic explorer handler so that, after the base handler's nodes, a ServiceProduct
 * node also lists the product's items. Items come from a ServiceProductManager that is created and
 * loaded from XML on first use and then kept on the instance. Each item's caption prefers its
 * registered name over the object's own name, and items are sorted by that caption. Each node gets
 * the picture configured for its class, or for class:stereotype when a stereotype is set. Errors,
 * including any from the base call, go to the explorer's error state.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class SRVPRDG_ExplorerHandler : GenericExplorerHandler_Ex
	{
		#region Private Fields
		
		/// <summary>
		/// Created on the first ServiceProduct expansion; ReadXml runs before any query on it.
		/// </summary>
		private ServiceProductManager mngr;
		
		#endregion // Fields
		
		#region Constructors
		
		public SRVPRDG_ExplorerHandler()
		{
			
		}
		
		#endregion // Constructors
		
		#region Public Methods
        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public override void GetExplorerNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				// The base handler runs first for every node, so item nodes are appended after
				// whatever it creates.
				base.GetExplorerNodes(anExplorer, aNode);
				string className = Cntx.GetClassName(aNode.Reference);
				if (className == "ServiceProduct")
				{
					if (mngr == null)
					{
						mngr = new ServiceProductManager(Cntx);
						mngr.ReadXml();
					}
					AlfaDataSet levelDataSet = mngr.GetProductItemsDataSet(aNode.Reference, new AlfaStrArray("Name"));
                    if (!AlfaDataSet.IsNullOrEmpty(levelDataSet))
                    {
                        for (int i = 0; i < levelDataSet.Count; i++)
                        {
                            string itemName = levelDataSet.GetString(i, "objName");
                            string regName = levelDataSet.GetString(i, "itmName");
                            // Example: objName 'Server' with itmName 'Web server' gives 'Web
                            // server'; an empty itmName falls back to 'Server'.
                            if (!string.IsNullOrEmpty(regName) && !regName.Equals(itemName))
                            {
                                itemName = regName;
                            }
                            // Writing the chosen caption back into itmName lets the sort and the
                            // second loop work from that one column.
                            levelDataSet.PutValue(i, "itmName", itemName);
                        }
                        // Sorting must follow the rewrite so the order matches the captions
                        // actually shown.
                        levelDataSet.SortByColumn("itmName");
                        for (int i = 0; i < levelDataSet.Count; i++)
                        {
                            string itemName = levelDataSet.GetString(i, "itmName");
                            AlfaReference itemRef = levelDataSet.GetReference(i, "objRef");
                            // The node points at the row's own reference, while the class used for
                            // the picture comes from objRef.
                            AlfaRefImage refImage = new AlfaRefImage(levelDataSet[i].Reference, itemName);
                            IAlfaExplNode itemNode = aNode.CreateNode(refImage, -1);
                            itemNode.CanHaveNodes = false;
                            var itemClass = Cntx.FindClassById(itemRef.ClassId);
                            if (itemClass != null)
                            {
                                string className2 = itemClass.Name;
                                string stereo = levelDataSet.GetString(i, "objStereotype");
                                if (!string.IsNullOrEmpty(stereo))
                                {
                                    // Example: class Server with stereotype Virtual looks up
                                    // settings for 'Server:Virtual'; with no stereotype, just
                                    // 'Server'.
                                    className2 = className2 + ":" + stereo;
                                }
                                var settings = Cntx.ModelSource.Solution.GetClassSettings(className2);
                                // If no settings exist for that key, the node keeps its default
                                // picture.
                                if (settings != null)
                                {
                                    itemNode.Picture = settings.Picture;
                                }
                            }
                        }
                    }
                }
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}
		
		#endregion // Public Methods
	}
}
