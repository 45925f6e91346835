/*
 * Builds a flat report of the deployments that involve the base device. It reads DeploymentElement
 * rows that name the device and collects their distinct deployments. It then writes each
 * deployment as a header row followed by one row per element of that deployment.
 */
using System;
using QuanoLix;
using PrideRen;
using AlfaCore;
using Array = System.Array;

namespace ITPlanSolution
{

/// <summary>Cria do Shape Relatorio de Implantacoes na View Explorer</summary>
[AlfaClassAttribute("PresentationObjectHandler")]
public class DVC_DeploymentsReport: AlfaExecutable
{
	///<summary>Constructor.</summary>
	public DVC_DeploymentsReport(): base() {
	}

	///<summary>Prepara os dados da visao para a exibicao.</summary>
	[AlfaMethodAttribute("PresentationObjectHandler", "OnGetData")]
	public void OnGetData(AlfaPresentationDataSet anObject) {
		try {
			// The mandate mask limits which DeploymentElement rows are visible to the user.
			AlfaSql sql = new AlfaSql("DeploymentElement","Name,Deployment","");
			sql.Where =	"Device Contains '" + anObject.BaseReference + "'";
			sql.Mandates = Cntx.UserMandateMask;
			AlfaDataSet ds = Cntx.GetDataSet(sql);

			AlfaRefArray deployRefs = ds.GetColumnRefArray("Deployment");
			// Duplicates are removed so each deployment gets one header row; deployments are
			// ordered by ID.
			deployRefs.RemoveDuplications();
			AlfaDataSet dsDeployment = Cntx.GetDataSet(deployRefs,"ID,Name","ID");

			AlfaDataSet dsRes = Cntx.CreateDataSet("", "");
			dsRes.AddColumn("ID", AlfaValueType.String, false);
			dsRes.AddColumn("Deployment", AlfaValueType.String, false);
			dsRes.AddColumn("Component", AlfaValueType.String, false);

			// iterates deployment
			for (int i = 0; i < dsDeployment.Count; i++) {
				// Header rows carry the deployment reference and fill only ID and Deployment.
				AlfaDataSetRow dat = dsRes.AddEmptyRow(dsDeployment[i].Reference);
				dat[dsRes.Columns.IndexOf("ID")].Set(dsDeployment.GetString(i, "ID"));
				dat[dsRes.Columns.IndexOf("Deployment")].Set(dsDeployment.GetString(i, "Name"));

				// iterates deployment element
				for (int a = 0; a < ds.Count; a++) {
					// Every element is checked against each deployment. For example, deployment D1
					// with elements A and B gives rows [D1 ID, D1 name, empty], [empty, empty, A],
					// [empty, empty, B].
					if (ds.GetReference(a, "Deployment").Equals(dsDeployment[i].Reference)) {
						AlfaDataSetRow datel = dsRes.AddEmptyRow();
						datel.Reference = ds[a].Reference;
						datel[dsRes.Columns.IndexOf("Component")].Set(ds.GetString(a, "Name"));
					}
				}
			}
			// info
			dsRes.Info = new AlfaDataSetInfo();
			// The widths 10, 45 and 45 belong to the columns at indexes 0, 1 and 2.
			dsRes.Info.CreateColInfo(SolTr.Translate("ID"), 0, 10, true);
			dsRes.Info.CreateColInfo(SolTr.Translate("Deployment"), 1, 45, true);
			dsRes.Info.CreateColInfo(SolTr.Translate("Component"), 2, 45, true);

			((PageableDataSetBasedPO)anObject).DataSet	= dsRes;
		}
		catch(Exception ex) {
			anObject.ErrorState.Set(ex);
		}
   }
}




}
