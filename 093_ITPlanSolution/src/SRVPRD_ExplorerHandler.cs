/*
 * Builds an explorer tree of service products grouped by provider. The root lists top-level
 * organisation units. An organisation unit lists its child units followed by the service products
 * it provides, and a service product lists its items. Item captions prefer the registered name
 * over the object name, items are sorted by caption, and each gets a picture from its class
 * settings. A ServiceProductManager is created and read from XML on the first call at any level
 * and reused afterwards.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class SRVPRD_ExplorerHandler : AlfaExecutable
	{
		#region Private Fields
		
		/// <summary>
		/// Set on the first call whatever the node's level, and kept for the handler's lifetime.
		/// </summary>
		private ServiceProductManager mngr;
		
		#endregion // Fields
		
		#region Constructors
		
		public SRVPRD_ExplorerHandler()
		{
			
		}
		
		#endregion // Constructors
		
		#region Public Methods
		
		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				if (mngr == null)
				{
					mngr = new ServiceProductManager(Cntx);
					mngr.ReadXml();
				}
                
				// Root: organisation units with an empty BelongsTo, limited by the user's mandate
				// mask.
				if (aNode.Level == 0)
				{
					string propList = "Name";
					string actProp = ExplorerManager.AdjoinIconProperty(propList);

					AlfaSql sql = new AlfaSql("OrgaUnit", actProp, propList);
					sql.Where = "BelongsTo IS NULL";
					sql.Mandates = Cntx.UserMandateMask;

					AlfaDataSet dSet = Cntx.ExecuteQuery(sql);

					ExplorerManager.CreateNodes(aNode, dSet, propList);
					return;
				}
                
				string className = Cntx.GetClassName(aNode.Reference.ClassId);

				switch (className)
				{
					case "OrgaUnit":
					{
						string propList = "Name";
						string actProp = ExplorerManager.AdjoinIconProperty(propList);

						AlfaSql sql = new AlfaSql("OrgaUnit", actProp, propList);
						// Child units are matched with an equality test on BelongsTo against the
						// reference text, not with CONTAINS.
						sql.Where = string.Format("BelongsTo = '{0}'", aNode.Reference);
						sql.Mandates = Cntx.UserMandateMask;

						AlfaDataSet dSet = Cntx.ExecuteQuery(sql);

						ExplorerManager.CreateNodes(aNode, dSet, propList);

						// Products whose Provider is this unit follow the child units and are
						// captioned with Name and Version.
						propList = "Name,Version";
						actProp = ExplorerManager.AdjoinIconProperty(propList);

						sql = new AlfaSql("ServiceProduct", actProp, propList);
                        sql.Where = string.Format("Provider = '{0}'", aNode.Reference ); 
						sql.Mandates = Cntx.UserMandateMask;

						dSet = Cntx.ExecuteQuery(sql);

						ExplorerManager.CreateNodes(aNode, dSet, propList);

						break;
					}
					case "ServiceProduct":
					{
						AlfaDataSet levelDataSet = mngr.GetProductItemsDataSet(aNode.Reference, new AlfaStrArray("Name"));
						if (!AlfaDataSet.IsNullOrEmpty(levelDataSet))
						{
							// The registered name replaces the object name when it is set and
							// differs; the result is stored in itmName for the sort that follows.
							for (int i = 0; i < levelDataSet.Count; i++)
							{
								string itemName = levelDataSet.GetString(i, "objName");
								string regName = levelDataSet.GetString(i, "itmName");
								if (!string.IsNullOrEmpty(regName) && !regName.Equals(itemName))
								{
									itemName = regName;
								}
								levelDataSet.PutValue(i, "itmName", itemName);
							}
							// The sort comes after the rewrite so items are ordered by the
							// captions shown.
							levelDataSet.SortByColumn("itmName");
							for (int i = 0; i < levelDataSet.Count; i++)
							{
								string itemName = levelDataSet.GetString(i, "itmName");
								AlfaReference itemRef = levelDataSet.GetReference(i, "objRef");
								AlfaRefImage refImage = new AlfaRefImage(levelDataSet[i].Reference, itemName);
								// Item nodes are always leaves.
								IAlfaExplNode itemNode = aNode.CreateNode(refImage, -1);
								itemNode.CanHaveNodes = false;
								var itemClass = Cntx.FindClassById(itemRef.ClassId);
								if (itemClass != null)
								{
									string className2 = itemClass.Name;
									string stereo = levelDataSet.GetString(i, "objStereotype");
									if (!string.IsNullOrEmpty(stereo))
									{
										className2 = className2 + ":" + stereo;
									}
									// The settings key is the class name, extended with ':' and
									// the stereotype when one is present; without settings the
									// default picture stays.
									var settings = Cntx.ModelSource.Solution.GetClassSettings(className2);
									if (settings != null)
									{
										itemNode.Picture = settings.Picture;
									}
								}
							}
						}
						
						break;
					}
					// Nodes of other classes get no children.
					default:
					{
						break;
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
