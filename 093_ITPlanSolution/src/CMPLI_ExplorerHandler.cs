/*
 * Builds a four-level compliance tree. Level 1 holds the approved control sets, level 2 a
 * synthetic Domain-Independent node followed by all compliance domains, and level 3 the control
 * set instances for a set and domain. Control instances nest below those. The root query uses the
 * current user's mandate mask and the approved status of ComplianceControlSet. Level 2 reads the
 * set from the parent node and the domain from the node itself, and tells the synthetic node from
 * real domains by its instance id. Deeper nodes choose their filter by the class of their
 * reference, and errors go to the explorer's error state.
 */
using System;
using System.Text;
using AlfaCore;
using QuanoLix;
using PrideRen;
using MibeNor;

namespace ITPlanSolution
{
    [AlfaClass("ExplorerHandler")]
    public class CMPLI_ExplorerHandler : GenericGroupExplorerHandler
    {
        public CMPLI_ExplorerHandler()
        {
        }

		[AlfaMethod("ExplorerHandler", "OnGetSubNodes")]
        public override void GetExplorerSubNodes(IAlfaExplorer anExplorer, IAlfaExplNode aNode)
        {
            try
            {

                if (aNode.Level == 0) {
					// The root caption is replaced by the translated caption of the instance
					// class.
					aNode.Text = CommonUtil.GetClassTrCaption(Cntx, "ComplianceControlSetInstance");
                    string tr = "Name";
                    string prop = ExplorerManager.AdjoinIconProperty(tr);
                    AlfaSql qry = new AlfaSql("ComplianceControlSet", prop, tr);
                    qry.Mandates = Cntx.GetCurrentUser().MandateMask;
					qry.Where = "Status = '" + Cntx.ReleaseStatusManager.GetApprovedStatus("ComplianceControlSet") + "'";
                    AlfaDataSet data = Cntx.GetDataSet(qry);
                    ExplorerManager.CreateNodes(aNode, data, tr, true);
                    return;
                }
                if (aNode.Level == 1) {
					Cntx.GetClassId("ComplianceDomain");
					// The temporary domain takes the negated instance id of the set node. For a
					// positive set id this gives an id below one, so level 2 takes the Domain IS
					// NULL branch; for example, set id 42 gives domain id -42.
					IAlfaInstance instDomainIndependent = Cntx.CreateTmpInstance("ComplianceDomain", -aNode.Reference.InstanceId);
					Cntx.PutValue(instDomainIndependent.Reference, "Name", SolTr.Translate("Domain-Independent"));
					// The node is created empty and then given the temporary reference, with the
					// instance as its Tag, so it comes before the queried domains.
					IAlfaExplNode node = aNode.CreateNode(AlfaReference.Empty);
					node.Reference = instDomainIndependent.Reference;
					node.Tag = instDomainIndependent;
					node.Text = SolTr.Translate("Domain-Independent");
					node.CanHaveNodes = true;

					string tr1 = "Name";
					string prop1 = ExplorerManager.AdjoinIconProperty(tr1);
					AlfaSql qry1 = new AlfaSql("ComplianceDomain", prop1, tr1);
					AlfaDataSet data1 = Cntx.GetDataSet(qry1);
					ExplorerManager.CreateNodes(aNode, data1, tr1, true);
					return;
                }
				if (aNode.Level == 2) {
					AlfaReference set = aNode.Parent.Reference;
					AlfaReference domain = aNode.Reference;

					string trIns2 = "Name,StartDate,EndDate,Status"; string propIns2 = ExplorerManager.AdjoinIconProperty(trIns2);
					AlfaSql qryIns2 = new AlfaSql("ComplianceControlSetInstance", propIns2, "Name,StartDate");
					qryIns2.Where = "ControlSet CONTAINS " + set.ToSqlString();
					if (!domain.IsEmpty && domain.InstanceId > 0 )
						qryIns2.Where += " Domain CONTAINS " + domain.ToSqlString();
					else 
						qryIns2.Where += " Domain IS NULL";
					// Both terms are wrapped in one AND group, so 'ControlSet CONTAINS x Domain IS
					// NULL' becomes '(AND ControlSet CONTAINS x Domain IS NULL)'.
					qryIns2.Where = "(AND " + qryIns2.Where + ")";
					AlfaDataSet dsIns2 = Cntx.GetDataSet(qryIns2);
					ExplorerManager.CreateNodes(aNode, dsIns2, trIns2, true);
					return;
				}
				
				// A set instance lists its top-level control instances, those with no BelongsTo.
				// Any other node lists the control instances whose BelongsTo is that node. Rows
				// are ordered by LevelIDNum.
				string cls = Cntx.GetClassName(aNode.Reference);
				AlfaSql qry2 = new AlfaSql("ComplianceControlInstance", "ComplianceControlInstance.Shared,ComplianceControl.Name,ComplianceControlInstance.LevelID", "LevelIDNum");  
				if (cls == "ComplianceControlSetInstance")
					qry2.Where = "(AND ComplianceControlInstance.BelongsTo IS NULL ComplianceControlInstance.CSInstance CONTAINS " + aNode.Reference.ToSqlString() + ")"; 
				else 			
					qry2.Where = "ComplianceControlInstance.BelongsTo CONTAINS " + aNode.Reference.ToSqlString(); 
				qry2.Join = "InnerJoin ComplianceControl ON ComplianceControl.RefStr = ComplianceControlInstance.Control";  
				AlfaDataSet dsIns3 = Cntx.GetDataSet(qry2); 
				for (int i = 0; i < dsIns3.Count; i++) {	 			
					// Node text is the level id and the control name joined by a space, so level
					// '1.2' and name 'X' give '1.2 X'. Every control node may have children, and
					// shared controls get their own picture.
					string nodeText = dsIns3.GetString(i, "ComplianceControlInstance.LevelID") + " "; 
					nodeText += dsIns3.GetString(i, "ComplianceControl.Name"); 
					IAlfaExplNode node = aNode.CreateNode(dsIns3.GetRefImage(i, " "), dsIns3[i].Stereotype); 			
					node.Reference = dsIns3[i].Reference;	 			
					node.Text = nodeText;			
					node.CanHaveNodes = true;			
					if (dsIns3.GetBool(i, "ComplianceControlInstance.Shared")) 			{  
						node.Picture = "ComplianceControlShared"; 			
					} 		
				}   
            }
            catch (Exception ex)  {
                anExplorer.ErrorState.Set(ex, AppError.Error);
            }
        }
    }
}
