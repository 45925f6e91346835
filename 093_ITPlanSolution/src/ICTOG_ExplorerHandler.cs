/*
 * Builds the ICT object group explorer: the root shows top-level groups limited by the user's
 * mandate mask, a group shows the groups in its ConsistsOf relation and then the objects in its
 * ICTObjects relation, an ICT object shows its base applications, components, standard platforms
 * and vendor products, and an application shows its variants. Failures are stored in the
 * explorer's error state.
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
	public class ICTOG_ExplorerHandler : AlfaExecutable
	{

		public ICTOG_ExplorerHandler()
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
				
					AlfaSql sql = new AlfaSql("ICTObjectGroup", showPropsWithIcon, showProperties);
					// Only groups with no parent group appear at the root.
					sql.Where = "BelongsTo IS NULL";
					sql.Mandates = Cntx.UserMandateMask;

					AlfaDataSet classObjectsDS = Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, classObjectsDS, showProperties, bCanHaveNodes: true);

					return;
				}

				string nodeClassName = Cntx.GetClassName(aNode.Reference);

				switch (nodeClassName)
				{
					case ("ICTObjectGroup"):

						string showProperties;
						string showPropsWithIcon;
						AlfaDataSet ds;

						// Subgroups come from the group's own ConsistsOf references and are listed
						// before its ICT objects; an empty array adds nothing.
						AlfaRefArray ra = Cntx.GetRefArrayValue(aNode.Reference, "ConsistsOf");

						if(ra.Count > 0)
                        {
							showProperties = "Name";

							ds = ExplorerManager.GetDataSetWithIcon(Cntx, ra, showProperties, showProperties);

							ExplorerManager.CreateNodes(aNode, ds, showProperties, bCanHaveNodes: true);
						}

						// The same variable is reused for the ICTObjects relation of the expanded
						// group.
						ra = Cntx.GetRefArrayValue(aNode.Reference, "ICTObjects");

						if (ra.Count > 0)
						{
							showProperties = "Name";

							ds = ExplorerManager.GetDataSetWithIcon(Cntx, ra, showProperties, showProperties);

							ExplorerManager.CreateNodes(aNode, ds, showProperties, bCanHaveNodes: true);
						}

						break;

					case ("ICTObject"):
						AlfaStrArray sa = new AlfaStrArray("Application,Component,StandardPlatform,VendorProduct", ',');
						for (int i = 0; i < sa.Count; i++)
						{
							// Classes missing from the model are skipped, and Version is added to
							// the shown properties only for classes that define it.
							AlfaClass ac = Cntx.ModelSource.FindClassByName(sa[i]);
							if (ac != null)
							{
								showProperties = "Name";

								if (ac.HasProperty("Version")) showProperties += ",Version";

								showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

								var query = new AlfaSql(sa[i], showPropsWithIcon, showProperties);
								query.Where = "ICTObject CONTAINS '" + aNode.Reference + "'";

								// Variant applications are left out here because they are listed
								// under their base application.
								if (sa[i] == "Application") query.Where = "(AND VariantOf IS NULL " + query.Where + ")";

								AlfaDataSet ds1 = Cntx.GetDataSet(query);
								ds1.GetColIndexes(showProperties);
								// An index of -1 means the dataset has no icon column, so no
								// picture is set on the nodes.
								int imgIx = ExplorerManager.GetIconColIndex(ds1);

							for (int j = 0; j < ds1.Count; j++)
								{
									AlfaRefImage refImg = null;

									if (ac.HasProperty("Version"))
									{
										refImg = ds1.GetRefImage(j,"Name,Version", " v.");
									}
									else
									{
										refImg = ds1.GetRefImage(j, "Name", " v.");
									}

									IAlfaExplNode nd = aNode.CreateNode(refImg, ds1[j].Stereotype);

									if (imgIx != -1) nd.Picture = ds1[j].GetString(imgIx, false);

									// Only application nodes can be expanded further, into their
									// variants.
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

						AlfaSql sql = new AlfaSql("Application", showPropsWithIcon, showProperties);
						sql.Where = "VariantOf CONTAINS '" + aNode.Reference + "'";

						ds = Cntx.GetDataSet(sql);

						// Variants are created as leaf nodes, with " v." passed as the label
						// separator.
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
