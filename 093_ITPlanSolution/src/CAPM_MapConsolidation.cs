/*
 * Extends CAPM_MapEvaluation to consolidate capability evaluations. It reads its settings from the
 * context and the evaluation type from the base object. It allows the consolidation edits only to
 * users whose groups include the evaluation owner, and it adds actions that compute, clear or
 * create delta indicators through the inherited evMngr. Buttons are disabled while no map or
 * evaluation type is set, and each handler reports exceptions through the presentation object's
 * error state.
 */
using System;
using System.Collections;
using QuanoLix;
using AlfaCore;
using ObdaLix;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class CAPM_MapConsolidation : CAPM_MapEvaluation
	{
		public CAPM_MapConsolidation()
		{
		}

		public override void GetContextSettings(AlfaPresentationDataSet anObject)
		{
			aspectRef = Cntx.GetRefValue(anObject.ContextReference, "Aspect");
			// Unlike the other settings, the evaluation type is read from the base reference, not
			// from the context.
			evalTypeRef = Cntx.GetRefValue(anObject.BaseReference, "SummaryEvaluationType");
			userGroupRef = Cntx.GetRefValue(anObject.ContextReference, "EvaluationGroup");
			bShowIndiactorAsPicture = Cntx.GetBoolValue(anObject.ContextReference, "ShowIndicatorAsPicture");
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			base.OnGetData(anObject);
			// If the base call already set an error, the button check is skipped so that error is
			// kept.
			if (anObject.ErrorState.IsError)
			{
				return;
			}
			try
			{
				if (mapRef.IsEmpty || evalTypeRef.IsEmpty)
				{
					anObject.EnableAllButtons(false);
				}
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				anObject.ErrorState.Set(ex2, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnBeforeEdit")]
		public override void OnBeforeEdit(AlfaPresentationDataSet anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				// Nothing is prepared while no data set is loaded.
				if (((PageableDataSetBasedPO)anObject).DataSet != null)
				{
					switch (anInfo.Name)
					{
					case "GroupEdit":
					{
						AlfaReference ownerRef = Cntx.GetRefValue(anInfo.Reference, "EvaluationOwner");
						// The chosen row's evaluation owner must be one of the current user's
						// groups; otherwise the exception is caught below and shown as an error.
						if (!((ArrayList)Cntx.RightsManager.UserGroups).Contains(ownerRef))
						{
							throw new AlfaSolutionException(SolTr.Translate("Only the owner of the business capability can consolidate evaluations."));
						}
						anObject.Globals["Aspect"] = aspectRef;
						anObject.Globals["CapabilityMap"] = mapRef;
						anObject.Globals["Evaluator1"] = ownerRef;
						// When the user's evaluation group is the owner itself, Evaluator2 is left
						// empty so the owner is not set as both evaluators.
						if (!ownerRef.Equals(userGroupRef))
						{
							anObject.Globals["Evaluator2"] = userGroupRef;
						}
						else
						{
							anObject.Globals["Evaluator2"] = AlfaReference.Empty;
						}
						break;
					}
					case "EditConsolidatedValue":
					{
						AlfaReference ownerRef2 = Cntx.GetRefValue(anInfo.Reference, "EvaluationOwner");
						if (!((ArrayList)Cntx.RightsManager.UserGroups).Contains(ownerRef2))
						{
							throw new AlfaSolutionException(SolTr.Translate("Only the owner of the business capability can consolidate evaluations."));
						}
						anObject.Globals["CapabilityMap"] = mapRef;
						break;
					}
					default:
						base.OnBeforeEdit(anObject, anInfo);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				anObject.ErrorState.Set(ex2, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
			try
			{
				switch (anInfo.Name)
				{
				case "ComputeAllIndicators":
				{
					if (evMngr == null)
					{
						return;
					}
					// Each row is computed in its own transaction; flag turns true only when the
					// computation returns, so a failing row ends with false and its exception
					// stops the loop, while earlier rows have already ended with true.
					AlfaDataSetRowArray rows = GetAllDataSetRows(((PageableDataSetBasedPO)(AlfaPresentationDataSet)anObject).DataSet);
					for (int loopIndex = 0; loopIndex < rows.Count; loopIndex++)
					{
						Cntx.StartTransaction();
						bool flag = false;
						try
						{
							evMngr.ComputeCapabilityIndicators(rows[loopIndex].Reference);
							flag = true;
						}
						finally
						{
							Cntx.EndTransaction(flag);
						}
					}
					anInfo.NextOperation = ButtonOperation.Refresh;
					anInfo.Message = SolTr.Translate("The indicators have been computed.");
					break;
				}
				case "ComputeSelectedIndicators":
				{
					if (evMngr == null)
					{
						return;
					}
					AlfaRefArray refs = anObject.GetSelection();
					// An empty selection ends the action with no message and no refresh.
					if (((ArrayList)refs).Count == 0)
					{
						return;
					}
					for (int loopIndex2 = 0; loopIndex2 < ((ArrayList)refs).Count; loopIndex2++)
					{
						Cntx.StartTransaction();
						bool flag2 = false;
						try
						{
							evMngr.ComputeCapabilityIndicators(refs[loopIndex2]);
							flag2 = true;
						}
						finally
						{
							Cntx.EndTransaction(flag2);
						}
					}
					anInfo.NextOperation = ButtonOperation.Refresh;
					anInfo.Message = SolTr.Translate("The indicators have been computed.");
					break;
				}
				case "ClearIndicators":
					// Clearing and delta creation set no follow-up operation or message, unlike
					// the two compute actions.
					if (evMngr == null)
					{
						return;
					}
					evMngr.ClearIndicators(anObject.GetSelection());
					break;
				case "CreateDeltaIndicators":
					if (evMngr == null)
					{
						return;
					}
					evMngr.CreateDeltaIndicators();
					break;
				default:
					base.OnExecuteAction(anObject, anInfo);
					break;
				}
			}
			catch (Exception ex)
			{
				Exception ex2 = ex;
				anObject.ErrorState.Set(ex2, AppError.Error);
			}
		}

		/// <summary>
		/// Declared with new and an empty body, so a call through this class does nothing on
		/// navigation.
		/// </summary>
		[AlfaMethod("PresentationObjectHandler", "OnBeforeNavigate")]
		public new void OnBeforeNavigate(AlfaPresentationObject anObject, PrideRen.AlfaActionInfo anInfo)
		{
		}

		protected override void EnableButtons(AlfaPresentationObject anObject)
		{
			base.EnableButtons(anObject);
			// After the base enables its buttons, all of them are disabled again when no
			// evaluation type is set.
			if (evalTypeRef.IsEmpty)
			{
				anObject.EnableAllButtons(false);
			}
		}
	}
}
