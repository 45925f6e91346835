/*
 * Copies a contract into another instance, together with its items and deliverables, and can
 * rename the copy with a translated prefix. A successor copy also links the new contract back to
 * its source through a Predecessor relation.
 */
using QuanoLix;
using AlfaCore;

namespace ITPlanSolution
{
	public class ContractManager: ArtifactManager
	{
		public ContractManager(IAlfaContext aCntx): base(aCntx)
		{
		}

		public void CreateSuccessorContract(AlfaInstance fromInst, AlfaInstance toInst)
		{
			string soTrPrefix = SolTr.Translate("Successor of");

			CreateContractAsCopy(fromInst, toInst, true, soTrPrefix);
			Cntx.AddRelation(toInst, "Predecessor", fromInst);
		}

		public void CreateContractAsCopy(AlfaInstance fromInst, AlfaInstance toInst, bool bCreateNewName = true, string aNamePrefix = "")
		{
			CopyArtifactProperties(fromInst, toInst, false);

			Cntx.ModelSource.CopyInstance(fromInst, toInst, "StartDate,EndDate,Cost,MonthlyCost,CurrencyCode,Currency");
			Cntx.ModelSource.CopyInstance(fromInst, toInst, "Vendor,Buyer,MasterContract,ReviewDate");

			// When renaming, the new Name is the prefix, a space, then the source Name, e.g. "Copy
			// of Lease A". It is written after the property copies, so it stays the final Name.
			if (bCreateNewName) //fromInst is not empty
			{
				if (aNamePrefix == "") //set default Name preffix
				{
					aNamePrefix = SolTr.Translate("Copy of");
				}

				toInst.PutValue("Name", aNamePrefix + " " + Cntx.GetStrValue(fromInst, "Name"));
			}

			SetDefaultReleaseStatusOnCreateAsCopy(Cntx, toInst);
			// Child items and deliverables are found through their Contract reference to fromInst.
			// Each one is recreated as a new instance that points at toInst, so the source keeps
			// its own children.
			CopyContractItems(fromInst, toInst);
			CopyContractDeliverables(fromInst, toInst);
		}

		public void CreateContractItemAsCopy(AlfaInstance aFromItem, AlfaInstance aToItem)
		{
			CopyArtifactProperties(aFromItem, aToItem, false);
			Cntx.ModelSource.CopyInstance(aFromItem, aToItem, "StartDate,EndDate,Cost,MonthlyCost,CurrencyCode,Currency");
			Cntx.ModelSource.CopyInstance(aFromItem, aToItem, "ExecutingOrganization");
		}

		private void CopyContractItems(AlfaInstance fromInst, AlfaInstance toInst)
		{
			AlfaSql dbSql = new AlfaSql("ContractItem", "", "");

			dbSql.Where = "Contract = " + fromInst.Reference.ToSqlString();
			AlfaDataSet ds = Cntx.GetDataSet(dbSql);

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaInstance dbItem = Cntx.GetInstance(ds[i].Reference);

				// Rows whose instance cannot be loaded are skipped and not copied.
				if (dbItem != null)
				{
					AlfaInstance newInst = Cntx.CreateInstance("ContractItem");

					CreateContractItemAsCopy(dbItem, newInst);
					newInst.PutValue("Contract", toInst.Reference);
				}
			}
		}

		private void CopyContractDeliverables(AlfaInstance fromInst, AlfaInstance toInst)
		{
			AlfaSql dbSql = new AlfaSql("ContractDeliverable", "", "");

			dbSql.Where = "Contract = " + fromInst.Reference.ToSqlString();
			AlfaDataSet ds = Cntx.GetDataSet(dbSql);

			for (int i = 0; i < ds.Count; i++)
			{
				AlfaInstance dbItem = Cntx.GetInstance(ds[i].Reference);

				if (dbItem != null)
				{
					AlfaInstance newInst = Cntx.CreateInstance("ContractDeliverable");

					// Deliverables copy only this fixed list of properties, without the
					// artifact-property copy that items get.
					Cntx.ModelSource.CopyInstance(dbItem, newInst, "Stereotype,Name,Description,DeliveryDate,Volume,Unit,Status,ArchitectureElement,UsageType");
					newInst.PutValue("Contract", toInst.Reference);
				}
			}
		}


	}
}
