/*
 * Loads a control set's name, its indicator type resolved through a new EvaluationManager, and the
 * policies owned by the set, using the same owner-based policy read as a control-set instance.
 */
using QuanoLix;
using ZendeLin;
using PrideRen;
using AlfaCore;

namespace ITPlanSolution
{
	public class ComplianceControlSet
	{
		public AlfaReference Reference;
		public IndicatorType IndType;
		public CompliancePolicies Policies;
		public string Name = "";
		
		public ComplianceControlSet(AlfaReference aRef)
		{		
			Reference = aRef;
		}
		
		public void Read(IAlfaContext aCntx)
		{
			Name = aCntx.GetStrValue(Reference, "Name");
			EvaluationManager evMan = new EvaluationManager(aCntx);
			IndType = evMan.GetIndicatorType(aCntx.GetRefValue(Reference, "IndicatorType"));
			Policies = new CompliancePolicies();
			Policies.Read(aCntx, Reference);
		}
	}
}
