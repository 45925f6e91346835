/*
 * Builds the ICT object category explorer: the root shows top-level categories, a category shows
 * its subcategories followed by the ICT objects filed under it, an ICT object shows its base
 * applications, components, standard platforms and vendor products, and an application shows its
 * variants. Failures are stored in the explorer's error state.
 */
using System;
using System.Text;
using QuanoLix;
using AlfaCore;
using ZendeLin;
using PrideRen;
using MibeNor;
using ObdaLix;
using System.Net.Http;
using Newtonsoft.Json;

namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class ICTOC_ExplorerHandler : AlfaExecutable
	{

		public ICTOC_ExplorerHandler()
		{

		}

		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				if (aNode.Level == 0)
				{
					string showProperties = "Name";

					string showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

					AlfaSql sql = new AlfaSql("ICTObjectCategory", showPropsWithIcon, showProperties);
					// Only categories with no parent category appear at the root.
					sql.Where = "BelongsTo IS NULL";

					AlfaDataSet classObjectsDS = Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, classObjectsDS, showProperties, bCanHaveNodes: true);

					return;
				}

				string nodeClassName = Cntx.GetClassName(aNode.Reference);

				switch (nodeClassName)
				{
					case ("ICTObjectCategory"):
						string showProperties = "Name";

						string showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

						AlfaSql sql = new AlfaSql("ICTObjectCategory", showPropsWithIcon, showProperties);
						sql.Where = "BelongsTo Contains '" + aNode.Reference + "'";

						AlfaDataSet ds = Cntx.GetDataSet(sql);
						ExplorerManager.CreateNodes(aNode, ds, showProperties, bCanHaveNodes: true);

						// Subcategories are created before objects, so they are listed first under
						// the category.
						showProperties = "Name";

						showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

						sql = new AlfaSql("ICTObject", showPropsWithIcon, showProperties);
						sql.Where = "Category Contains '" + aNode.Reference + "'";
						// Only the ICT object query here is limited by the user's mandate mask.
						sql.Mandates = Cntx.UserMandateMask;

						ds = Cntx.GetDataSet(sql);
						ExplorerManager.CreateNodes(aNode, ds, showProperties, bCanHaveNodes: true);

						break;

					case ("ICTObject"):
						// Each class name is resolved in the model, and names the model does not
						// define are skipped.
						AlfaStrArray sa = new AlfaStrArray("Application,Component,StandardPlatform,VendorProduct", ',');
						for (int i = 0; i < sa.Count; i++)
						{
							AlfaClass ac = Cntx.ModelSource.FindClassByName(sa[i]);
							if (ac != null)
							{
								showProperties = "Name";

								// Version is shown only for classes that define it, with " v."
								// passed as the separator when the label is built.
								if (ac.HasProperty("Version")) showProperties += ",Version";

								showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

								var query = new AlfaSql(sa[i], showPropsWithIcon, showPropsWithIcon);
								query.Where = "ICTObject CONTAINS '" + aNode.Reference + "'";

								// Applications that are variants of another application are
								// excluded, since they appear when their base application is
								// expanded.
								if (sa[i] == "Application") query.Where = "(AND VariantOf IS NULL " + query.Where + ")";

								AlfaDataSet ds1 = Cntx.GetDataSet(query);
								ds1.GetColIndexes(showProperties);
								// When no icon column is found the index is -1 and no picture is
								// set on the nodes.
								int imgIx = ExplorerManager.GetIconColIndex(ds1);

								for (int j = 0; j < ds1.Count; j++)
								{
									AlfaRefImage refImg = null;

									if (ac.HasProperty("Version"))
									{
										refImg = ds1.GetRefImage(j, "Name,Version", " v.");
									}
									else
									{
										refImg = ds1.GetRefImage(j, "Name", " v.");
									}

									IAlfaExplNode nd = aNode.CreateNode(refImg, ds1[j].Stereotype);
									if(imgIx != -1) nd.Picture = ds1[j].GetString(imgIx, false);

									// Only application nodes are expandable, because only
									// Application has a case of its own below.
									if (sa[i] == "Application")
									{
										nd.CanHaveNodes = true;
									}
									else
                                    {
										nd.CanHaveNodes = false;
									}
								}
							}
						}



						break;

					case ("Application"):

						showProperties = "Name,Version";

						showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

						sql = new AlfaSql("Application", showPropsWithIcon, showProperties);
						sql.Where = "VariantOf CONTAINS '" + aNode.Reference + "'";

						ds = Cntx.GetDataSet(sql);
						// Variant nodes are created without children.
						ExplorerManager.CreateNodes(aNode, ds, showProperties, false, " v.", "");

						break;

					default:

						break;
				}
			}
			catch (Exception exception)
			{
				anExplorer.ErrorState.Set(exception);
			}
		}
	}
}
