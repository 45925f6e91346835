/*
 * Supplies the nodes of a policy explorer tree. Each request first reads Year from the explorer's
 * context and fails when it is undefined. At level 0 the root node is bound to a temporary
 * instance and gets the policies for that year. A node of class Policy gets the policies below it.
 * Both cases hand the data set to CreatePolicyNodes, which adds an expandable child only for
 * policies the rights manager grants access to.
 */
using System;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    // ReSharper disable InconsistentNaming
    [AlfaClass("PresentationObjectHandler")]
    public class VM_Policy_Explorer: AlfaExecutable
	{
		/// <summary>
		/// Created on the first root request and reused by later ones.
		/// </summary>
		private AlfaInstance tmpInst;
		int iYear=int.MinValue;


		public VM_Policy_Explorer()
		{
		}

		// *********************************************************************************************
		// *********************************************************************************************
		// Explorer
		// *********************************************************************************************
		// *********************************************************************************************

		[AlfaMethod("PresentationObjectHandler", "OnGetExplorerNodes")]
		public void GetExplorerNodes(AlfaExplorer anExplorer, IAlfaExplNode aNode)
		{
			try
			{
				this.iYear = this.Cntx.GetIntValue(anExplorer.PresentationObject.ContextReference, "Year");
				if (this.iYear == int.MinValue)
					throw new AlfaSolutionException(SolTr.Translate("The time period has not been defined."));
				AlfaDataSet ds = null;
				// Nodes of any other class than Policy, below the root, get no children.
				if (aNode.Level == 0)
				{
					if (this.tmpInst == null)
						this.tmpInst = this.Cntx.CreateTmpInstance("CntxPolicyExplorerRoot");
					aNode.Reference = this.tmpInst.Reference;
					aNode.Tag = this.tmpInst;
					aNode.Text = SolTr.Translate("Policy Management");
					// The root passes an empty parent reference, where the Policy branch passes
					// the node's own reference; both load ID and Name sorted by Name.
					ds = ValueManager30.CreatePoliciesDataSet(this.Cntx, AlfaReference.Empty, iYear, "ID,Name", "Name");
					CreatePolicyNodes(ds, aNode);
				}
				else if (this.Cntx.GetClassName(aNode.Reference.ClassId) == "Policy")
				{
					ds = ValueManager30.CreatePoliciesDataSet(this.Cntx, aNode.Reference, iYear, "ID,Name", "Name");
					CreatePolicyNodes(ds, aNode);
				}
			}
			catch (Exception ex)
			{
				anExplorer.ErrorState.Set(ex, AppError.Error);
			}
		}

		private void CreatePolicyNodes(AlfaDataSet aDS, IAlfaExplNode aNode)
		{
			for (int i = 0; i < aDS.Count; i++)
			{
				AlfaReference aRef = aDS[i].Reference;
				if (this.Cntx.RightsManager.HasAccessRights(aRef))
				{
					AlfaRefImage aChildRefImg = aDS.GetRefImage(i, "Name", " ");
					IAlfaExplNode aChild = aNode.CreateNode(aChildRefImg);
					// Children are marked expandable, so opening one calls GetExplorerNodes again
					// through the Policy branch.
					aChild.CanHaveNodes = true;
					aChild.Picture = "Policy";
				}
			}
		}
	}

	// ReSharper restore InconsistentNaming
}
