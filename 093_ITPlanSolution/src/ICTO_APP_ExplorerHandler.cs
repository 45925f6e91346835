/*
 * Builds the ICT object and application explorer: the root lists all ICT objects limited by the
 * user's mandate mask, an ICT object lists the applications that reference it, and an application
 * lists its variants followed by its visible local components. Shown properties are looked up per
 * class for this explorer, and failures are stored in the explorer's error state.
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
	/// This class is a handler to expand nodes in ICTObject - Application explorer
	/// </summary>
	[AlfaClass("ExplorerHandler")]
	public class ICTO_APP_ExplorerHandler : AlfaExecutable
	{

		public ICTO_APP_ExplorerHandler()
		{

		}

		/// <summary>
		/// This method creates nodes for ICTObjects, their applications, application variants
		/// and visible local components, based on the expanded node
		/// </summary>
		/// <param name="anExplorer">Explorer in which this method is triggered</param>
		/// <param name="aNode">Parent node which is expanded in the explorer</param>
		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
		public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				string showProperties;
				string showPropsWithIcon;

				if (aNode.Level == 0)
				{
					showProperties = ExplorerManager.GetImageProperties(Cntx, anExplorer,"ICTObject");
					// The icon property is added only for the query; node labels use
					// showProperties alone.
					showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

					AlfaSql sql = new AlfaSql("ICTObject", showPropsWithIcon, showProperties);
					sql.Mandates = Cntx.UserMandateMask;

					AlfaDataSet dsClass = Cntx.ExecuteQuery(sql);
					ExplorerManager.CreateNodes(aNode, dsClass, showProperties, bCanHaveNodes: true);

					return;
				}

				string nodeClassName = Cntx.GetClassName(aNode.Reference.ClassId);

				switch (nodeClassName)
				{
					case ("ICTObject"):
						showProperties = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Application");
						showPropsWithIcon = ExplorerManager.AdjoinIconProperty(showProperties);

						AlfaSql sql = new AlfaSql("Application", showPropsWithIcon, showProperties);
						// No VariantOf filter is applied here, so every application that
						// references the object is listed, variants included.
						sql.Where = "ICTObject Contains '" + aNode.Reference + "'";

						AlfaDataSet ds = Cntx.GetDataSet(sql);
						ExplorerManager.CreateNodes(aNode, ds, showProperties, bCanHaveNodes: true);

						break;

					case ("Application"):

						AlfaInstance inst = Cntx.GetInstance(aNode.Reference);

						// If the application instance cannot be loaded the node stays empty.
						if (inst == null) return;

						showProperties = ExplorerManager.GetImageProperties(Cntx, anExplorer, "Application");
						// Variants are resolved from the instance's reference and are all created
						// as expandable.
						AlfaRefArray arr = ApplicationManager.GetVariants(Cntx, inst.Reference);
						AlfaDataSet appDS = ExplorerManager.GetDataSetWithIcon(Cntx, arr, showProperties, showProperties);
						ExplorerManager.CreateNodes(aNode, appDS, showProperties, bCanHaveNodes: true);

						showProperties = ExplorerManager.GetImageProperties(Cntx, anExplorer, "LocalComponent");
						arr = ApplicationManager.GetLocalComponents(Cntx, aNode.Reference);
						// Visible is fetched as an extra column so hidden local components can be
						// filtered below; the label columns in cols do not include it.
						AlfaDataSet locDS = ExplorerManager.GetDataSetWithIcon(Cntx, arr, showProperties+",Visible", showProperties);

						AlfaIntArray cols = locDS.GetColIndexes(showProperties);
						int imgIx = ExplorerManager.GetIconColIndex(locDS);
						
						for (int ix = 0; ix < locDS.Count; ix++)
						{
							// Components whose Visible flag is false are skipped; visible ones are
							// expandable and get the icon when an icon column exists.
							if (locDS.GetBool(ix, "Visible"))
							{
								AlfaRefImage ri = locDS[ix].GetRefImage(cols, " ", true);
								IAlfaExplNode nd = aNode.CreateNode(ri, locDS[ix].Stereotype);
								nd.CanHaveNodes = true;

								if (imgIx != -1)
								{
									nd.Picture = locDS[ix].GetString(imgIx, false);
								}
							}
						}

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
