/*
 * An evaluation data set whose base reference is replaced at init by the global indicator host
 * object, which EvaluationManager gets or creates.
 */
using AlfaCore;
using PrideRen;
namespace ITPlanSolution {
	[AlfaClass("PresentationObjectHandler")]
	public class GlobalIndicatorEvaluation : ObjectEvaluationDataSet {
		public GlobalIndicatorEvaluation() : base() {
		}
		[AlfaMethod("PresentationObjectHandler", "OnInitObject")]
		public override void OnInitObject(AlfaPresentationObject anObject) {
			baseReference = EvaluationManager.GetOrCreateGlobalIndicatorHostObject(base.Cntx);
		}
	}
}
