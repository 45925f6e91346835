/*
 * Builds a reference-data tree with two fixed folders, one for cost types and one for income
 * types. Each folder expands into the top-level records of its class, and each record expands into
 * the records that belong to it. The folders carry the explorer-root context class with instance
 * ids -1000 and -1001. Level 1 reads that instance id to choose the class, while deeper levels use
 * the record's own class id.
 */
using System;

using QuanoLix;
using AlfaCore;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaClass("ExplorerHandler")]
	public class CONF_ReferenceDataExplorerHandler : AlfaExecutable
	{

        public CONF_ReferenceDataExplorerHandler()
        {
        }

        [AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {
                int contextClassId =  Cntx.GetClassId("CntxExplorerRoot");
                // These ids only tag the two level-0 folders so the level-1 branch can tell them
                // apart.
                int costTypeId = -1000;//Códigos con referencias estáticas para extraer los datos de la base de datos 
                int incomeTypeId = -1001;

                int idDataCost = Cntx.GetClassId("CostType");
                int idDataIncome = Cntx.GetClassId("IncomeType");
                string propi = "Name";

                if (aNode.Level == 0) 
                {
                    AlfaRefImage refImage = new AlfaRefImage(contextClassId, costTypeId, 0, SolTr.Translate("Cost Types"));
                    aNode.CreateNode(refImage);

                    refImage = new AlfaRefImage(contextClassId, incomeTypeId, 0, SolTr.Translate("Income Types"));
                    aNode.CreateNode(refImage);
                }
                else if (aNode.Level == 1)
                { //Si es el segundo nivel mostramos los CostType o IncomeType sin padre.
                    // Any instance id other than -1000 is read as income, so expanding the Income
                    // Types folder (id -1001) queries IncomeType.
                    AlfaSql q = new AlfaSql(aNode.Reference.InstanceId == costTypeId ? "CostType" : "IncomeType", propi, propi);
                    q.Where = "BelongsTo IS NULL";
                    AlfaDataSet ds = Cntx.GetDataSet(q);
                    ExplorerManager.CreateNodes(aNode, ds, propi, true);
                }
                else
                { //Cualquier otro caso sera el CostType del que queremos ver las CostType hijas.
                    // A node whose class is not CostType is queried as IncomeType, so children are
                    // read from the same class as a CostType or IncomeType parent.
                    AlfaSql q = new AlfaSql(aNode.Reference.ClassId == idDataCost ? "CostType" : "IncomeType", propi, propi);
                    q.Where = "BelongsTo Contains " + aNode.Reference.ToSqlString();
                    AlfaDataSet ds = Cntx.GetDataSet(q);
                    ExplorerManager.CreateNodes(aNode, ds, propi, true);
                }
            }
            catch (System.Exception e)
            {
                anExplorer.ErrorState.Set(e, AppError.Error);
            }
        }
    }
}
