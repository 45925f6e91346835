/*
 * Builds a three-level report of market products, the applications they use, and the projects that
 * contain each application. Product references are gathered by the class of the base object. For
 * every product, a product row is appended, then each application that passes the status filter,
 * and under it the projects whose Objects contain that application. Values are copied through the
 * configured data sets, and status values are translated before the result is assigned.
 */
using System;
using AlfaCore;
using PrideRen;
using QuanoLix;

namespace ITPlanSolution
{
  [AlfaClass("PresentationObjectHandler")]
	public class PROD_AppProjectsReport : ObjectRelationExDataSet
	{
		public PROD_AppProjectsReport()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				this.ReadDefinition(anObject);
				string appStatus = Cntx.GetStrValue(((AlfaPresentationObject)anObject).ContextReference, "ObjectStatus", false);

				AlfaRefArray refArray = new AlfaRefArray();
				string objectClass = Cntx.GetClassName(((AlfaPresentationObject)anObject).BaseReference);
				
				// An org unit starts from its Products, and a group starts from the Objects of
				// every group reached through ConsistsOf. A single product starts from itself.
				// Each start set is expanded through ConsistsOf to include sub-products, and other
				// classes leave the list empty.
				switch (objectClass)
				{
					case "OrgaUnit":

						refArray = Cntx.GetRefArrayValue(((AlfaPresentationObject)anObject).BaseReference, "Products");
						AlfaDataTree tree = new AlfaDataTree();
						tree.AddClassEntry("MarketProduct", "ConsistsOf", "");
						Cntx.GetDataTree(refArray, tree);
						refArray = tree.GetAllNodes().GetReferences();
						break;
					case "MarketProductGroup":
						refArray = Cntx.GetAllObjectsRecursive(((AlfaPresentationObject)anObject).BaseReference, "ConsistsOf");
						refArray = Cntx.GetDataSet(refArray, "Objects", "").GetColumnRefArray("Objects");
						tree = new AlfaDataTree();
						tree.AddClassEntry("MarketProduct", "ConsistsOf", "");
						Cntx.GetDataTree(refArray, tree);
						refArray = tree.GetAllNodes().GetReferences();
						
						break;
					case "MarketProduct":
						tree = new AlfaDataTree();
						tree.AddClassEntry("MarketProduct", "ConsistsOf", "");
						Cntx.GetDataTree(((AlfaPresentationObject)anObject).BaseReference, tree);
						refArray = tree.GetAllNodes().GetReferences();
						break;
				}
				
				AlfaDataSet resultDS = dsConf.CreateDataSet("ResultDS");
				AlfaDataSet prodDS = dsConf.GetDataSet("ProductDS", refArray);
				for (int n = 0; n < prodDS.Count; n++)
				{
					AlfaDataSetRow rd = resultDS.AddEmptyRow(prodDS[n].Reference);
					dsConf.PutValues(resultDS, rd, prodDS, n);

					AlfaRefArray appRefs = prodDS.GetRefArray(n, "Applications");
					if (appRefs.Count != 0)
					{
						AlfaDataSet appDS = dsConf.GetDataSet("ApplicationDS", appRefs);
                        for (int f = 0; f < appDS.Count; f++) //f is number of application in appDS
						{
							// An empty status keeps every application. An application that is
							// filtered out also drops its projects.
							if (appStatus != "" && appStatus != appDS.GetString(f, "Status", false))
								continue;
							rd = resultDS.AddEmptyRow(appDS[f].Reference);
							dsConf.PutValues(resultDS, rd, appDS, f);

							string sqlAp = "Objects Contains '" + appDS[f].Reference.ToString() + "'";

							// Projects are found by searching for ones whose Objects contain this
							// application.
							AlfaDataSet projectDS = dsConf.GetDataSet("ProjectDS", "Project", sqlAp);
							for (int m = 0; m < projectDS.Count; m++)
							{
								rd = resultDS.AddEmptyRow(projectDS[m].Reference);
								dsConf.PutValues(resultDS, rd, projectDS, m);
							}
						}
					}
				}
				resultDS.TranslateEnumValues("Status");
				resultDS.Info = dsConf.CreateDataSetInfo("ResultDS", "ResultDSInfo");
				((PageableDataSetBasedPO)anObject).DataSet = resultDS; 
			}
			
			catch (Exception ex)
			{
				((AlfaPresentationObject)anObject).ErrorState.Set(ex, AppError.Error);
			}
		}
	}
}
