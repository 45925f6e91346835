/*
 * Builds the owner explorer: the root lists top-level organisation units limited by the user's
 * mandate mask, a unit lists its subunits and then the ICT objects it owns, an ICT object lists
 * its base applications, components, standard platforms and vendor products, and an application
 * lists its variants. Failures are stored in the explorer's error state.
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
	/// <summary>
	/// This class defines handler to expand nodes in the ICTObject - Owner explorer
	/// </summary>
	[AlfaClass("ExplorerHandler")]
	public class ICTO_OwnerExplorerHandler : AlfaExecutable
	{
		public ICTO_OwnerExplorerHandler()
		{

		}

		/// <summary>
		/// This method is executed to create nodes for the ICTObjects with the given owner, in the Owner explorer
		/// </summary>
		/// <param name="anExplorer">Explorer in which this method is triggered</param>
		/// <param name="aNode">Node which is expanded in the explorer</param>
		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				string showProperties;
				string showPropsWithIcon;
				// Holds the expanded unit's instance, used to read its ConsistsOf references.
				IAlfaInstance unitInst;

				if (aNode.Level == 0)
				{
					showProperties = ExplorerManager.GetImageProperties(Cntx, anExplorer, "OrgaUnit");
					showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

					AlfaSql sql = new AlfaSql ("OrgaUnit",showPropsWithIcon, showProperties);
					// Only units without a parent unit are shown at the root.
					sql.Where ="BelongsTo IS NULL";
					sql.Mandates = Cntx.UserMandateMask;

					AlfaDataSet classObjectsDS = Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, classObjectsDS, showProperties, bCanHaveNodes: true);

					return;
				}

				string nodeClassName = Cntx.GetClassName(aNode.Reference);


				switch (nodeClassName)
				{
					case ("OrgaUnit"):

						unitInst = Cntx.GetInstance(aNode.Reference);
						// A unit that cannot be loaded gets no children.
						if (unitInst == null) return;

						// Subunits come from the unit's ConsistsOf references and are created
						// before the owned objects.
						AlfaRefArray ra = Cntx.GetRefArrayValue(unitInst, "ConsistsOf");

						showProperties = ExplorerManager.GetImageProperties(Cntx, anExplorer, "OrgaUnit");

						// Subunit labels use the OrgaUnit properties looked up for this explorer.
						AlfaDataSet ds = ExplorerManager.GetDataSetWithIcon(Cntx, ra, showProperties, showProperties);

						ExplorerManager.CreateNodes(aNode, ds, showProperties, bCanHaveNodes: true);

						showProperties = ExplorerManager.GetImageProperties(Cntx, anExplorer, "ICTObject");
						showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

						AlfaSql sql = new AlfaSql("ICTObject", showPropsWithIcon, showProperties);
						// Objects are matched by an Owner relation containing the expanded unit.
						sql.Where = "Owner Contains '" + aNode.Reference + "'";

						//First we take all instances without mandate filter then we apply it to the dataset
						ds = Cntx.GetDataSet(sql);
						ds.ApplyRights();
						ExplorerManager.CreateNodes(aNode, ds, showProperties, bCanHaveNodes: true);

						break;

					case ("ICTObject"):
						AlfaStrArray sa = new AlfaStrArray("Application,Component,StandardPlatform,VendorProduct", ',');
						for (int i = 0; i < sa.Count; i++)
						{
							// Each of the four class names is looked up in the model, and classes
							// it does not define are skipped.
							AlfaClass ac = Cntx.ModelSource.FindClassByName(sa[i]);
							if (ac != null)
							{
								showProperties = "Name";

								// Version joins the shown properties only when the class has that
								// property, and the label then uses " v." as its separator.
								if (ac.HasProperty("Version")) showProperties += ",Version";

								showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

								var query = new AlfaSql(sa[i],showPropsWithIcon, showProperties);

								query.Where ="ICTObject CONTAINS '" + aNode.Reference + "'";

								// Applications with VariantOf set are excluded because they appear
								// under their base application.
								if (sa[i] == "Application") query.Where = "(AND VariantOf IS NULL " + query.Where + ")";

								AlfaDataSet ds1 = Cntx.GetDataSet(query);
								ds1.GetColIndexes(showProperties);
								// A value of -1 is treated as no icon column, and then no picture
								// is set.
								int imgIx = ExplorerManager.GetIconColIndex(ds1);

								for (int j = 0; j < ds1.Count; j++)
								{
									AlfaRefImage refImg = null;

									if (ac.HasProperty("Version"))
										refImg = ds1.GetRefImage(j, "Name,Version", " v.");
									else
										refImg = ds1.GetRefImage(j, "Name", " v.");



									IAlfaExplNode nd = aNode.CreateNode(refImg, ds1[j].Stereotype);

									if (imgIx != -1)
                                    {
										nd.Picture = ds1[j].GetString(imgIx, false);
									}

									// Only applications are expandable; the other classes have no
									// case below and become leaves.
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
						// Variants are listed without children.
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
