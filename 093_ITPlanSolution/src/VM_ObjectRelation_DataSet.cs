/*
 * Extends the object-relation dataset handler for yearly planning objects. OnGetData stores the
 * context's Year in iYear before delegating to the base, and the create, add, execute-action and
 * selector handlers pass that year to ValueManager30 or into queries when they create, copy or
 * list policies, strategies, goals and scorecards. Those handlers therefore rely on OnGetData
 * having run on the same instance; until then iYear is int.MinValue. Each handler writes caught
 * exceptions to the presentation object's error state instead of rethrowing them.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("PresentationObjectHandler")]
	public class VM_ObjectRelation_DataSet : ObjectRelationDataSet
	{
		protected int iYear = int.MinValue;

		public VM_ObjectRelation_DataSet()
		{
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetData")]
		public override void OnGetData(AlfaPresentationDataSet anObject)
		{
			try
			{
				// The year is read before the base runs so that later actions on this instance use
				// the displayed year.
				iYear = Cntx.GetIntValue(anObject.ContextReference, "Year");
				base.OnGetData(anObject);
			}
			catch (Exception e)
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnCreateInstance")]
		public override void OnCreateInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference lrBaseRef = anObject.BaseReference;
				String lcBaseClass = Cntx.GetClassName(lrBaseRef.ClassId);
				String lcClassCreate = Cntx.GetClassName(anInfo.Reference.ClassId);
				// Only Policy, Strategy and Goal are handled; any other class name does nothing
				// here.
				switch (lcClassCreate)
				{
					case "Policy":
					{
						// A policy created directly under the policy explorer root is passed an
						// empty parent reference instead of that root.
						if (lcBaseClass == "CntxPolicyExplorerRoot")
						{
							lrBaseRef = AlfaReference.Empty;
						}
						ValueManager30.CreatePolicy(Cntx, lrBaseRef, anInfo.Reference, iYear);
						break;
					}
					case "Strategy":
					{
						ValueManager30.CreateStrategy(Cntx, lrBaseRef, anInfo.Reference, iYear);
						break;
					}
					case "Goal":
					{
						ValueManager30.CreateGoal(Cntx, lrBaseRef, anInfo.Reference, iYear);
						break;
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnAddInstance")]
		public override void OnAddInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference lrBaseRef = anObject.BaseReference;
				String lcClass = Cntx.GetClassName(anInfo.Reference.ClassId);
				switch (lcClass)
				{
					case "ScorecardTemplate":
					{
						// At most one scorecard per base object and year is allowed; a second
						// attempt fails with a translated message.
						if (ValueManager30.GetScorecard(Cntx, lrBaseRef, iYear).IsEmpty == false)
						{
							throw new AlfaSolutionException(SolTr.Translate("The scorecard already exists for the selected organization."));
						}
						// anInfo.Reference is replaced by the new scorecard so that the following
						// Edit operation opens it in the "Scorecard" view.
						anInfo.Reference = ValueManager30.CreateScorecard(Cntx, lrBaseRef, anInfo.Reference, iYear);
						anInfo.NextOperation = ButtonOperation.Edit;
						anInfo.View = "Scorecard";
						return;
					}
					case "OrgaUnit":
					case "VirtualOrgaUnit":
					case "Strategy":
					case "Policy":
					case "Goal":
					{
						// The target is the object the action was invoked on, and the source is
						// the first selected object; an empty selection does nothing.
						AlfaReference lrTrgRef = anInfo.Reference;
						AlfaRefArray objs = anObject.GetSelection();
						if (objs.Count == 0)
						{
							return;
						}
						AlfaReference lrSrcRef = objs[0];
						String lcSrcClass = Cntx.GetClassName(lrSrcRef);
						if (lrSrcRef.Equals(lrTrgRef))
						{
							throw new AlfaSolutionException(SolTr.Translate("Cannot be copied to the same object."));
						}
						// This rejects copying into any object reachable from the source through
						// ConsistsOf, so a subtree is never copied into itself.
						if (Cntx.GetAllObjectsRecursive(lrSrcRef, "ConsistsOf").Contains(lrTrgRef))
						{
							throw new AlfaSolutionException(SolTr.Translate("Cannot be copied to the same sub-tree."));
						}
						// The source's class picks the copy routine; the target class list above
						// only decides whether this branch is entered.
						if (lcSrcClass == "Strategy")
						{
							ValueManager30.CopyStrategy(Cntx, lrSrcRef, lrTrgRef, iYear);
						}
						else if (lcSrcClass == "Goal")
						{
							ValueManager30.CopyGoal(Cntx, lrSrcRef, lrTrgRef, iYear);
						}
						else if (lcSrcClass == "Policy")
						{
							ValueManager30.CopyPolicy(Cntx, lrSrcRef, lrTrgRef, iYear);
						}
						else
						{
							throw new AlfaSolutionException(SolTr.Translate("The operation is not allowed."));
						}
						anInfo.NextOperation = ButtonOperation.Refresh;
						anInfo.Message = lcSrcClass + " has been copied!";
						return;
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnDeleteInstance")]
		public override void OnDeleteInstance(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				AlfaReference lrBaseRef = anObject.BaseReference;
				String lcBaseClass = Cntx.GetClassName(lrBaseRef.ClassId);
				String lcClass = Cntx.GetClassName(anInfo.Reference.ClassId);
				switch (lcClass)
				{
					case "Policy":
					{
						ValueManager30.DeletePolicy(Cntx, anInfo.Reference);
						break;
					}
					case "Strategy":
					{
						ValueManager30.DeleteStrategy(Cntx, lrBaseRef, anInfo.Reference);
						break;
					}
					case "Goal":
					{
						ValueManager30.DeleteGoal(Cntx, lrBaseRef, anInfo.Reference);
						break;
					}
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.SetError(e.Message);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnExecuteAction")]
		public override void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				String lcAction = anInfo.Name;
				if (lcAction == "CopyToNextPeriod")
				{
					AlfaRefArray objs = anObject.GetSelection();
					// The selected objects are copied into the year after the current one.
					ValueManager30.CopyToPeriod(Cntx, objs, iYear + 1);
                    anInfo.NextOperation = ButtonOperation.Refresh;
					anInfo.Message = SolTr.Translate("Operation has been successfully completed.");
				}
				else
				{
					base.OnExecuteAction(anObject, anInfo);
				}
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}

		[AlfaMethod("PresentationObjectHandler", "OnGetSelector")]
		public override void OnGetSelector(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				String lcButtonName = anInfo.Name;
				// Both buttons share one selector: a list of goals for iYear with the name of
				// their organization or strategy.
				if ((((lcButtonName == "CopyGoalToOrgGoal")||(lcButtonName == "CopyGoalToStrategyGoal"))))
				{
					// create selector
					String lcRefProp = (lcButtonName == "CopyGoalToOrgGoal") ? "OrgaUnit" : "Strategy";
					String lcRefNameCol = lcRefProp + "Name";
					AlfaSql lrGoalSql = new AlfaSql("Goal", "Name," + lcRefProp, "Name");
					if (lcButtonName == "CopyGoalToOrgGoal")
					{
						// "Strategy IS NULL" keeps organization goals, and "IS NOT NULL" below
						// keeps strategy goals.
						lrGoalSql.Where = "(AND Year = " + iYear + " " + "Strategy IS NULL)";
					}
					else
					{
						lrGoalSql.Where = "(AND Year = " + iYear + " " + "Strategy IS NOT NULL)";
					}
					AlfaDataSet ds = Cntx.GetDataSet(lrGoalSql);
					AlfaRefArray objs = ds.GetColumnRefArray(lcRefProp);
					// The names of all referenced objects are fetched in one call and then joined
					// to the goal rows by reference lookup.
					AlfaDataSet dsObjs = Cntx.GetDataSet(objs, "Name", "");
					ds.AddColumn(lcRefNameCol, AlfaValueType.String, true);
					ds.Info = new AlfaDataSetInfo();
					ds.Info.CreateColInfo(SolTr.Translate("Goal"), ds.Columns.IndexOf("Name"), 50, true);
					if (lcButtonName == "CopyGoalToOrgGoal")
					{
						ds.Info.CreateColInfo(SolTr.Translate("Organization"), ds.Columns.IndexOf(lcRefNameCol), 50, true);
					}
					else
					{
						ds.Info.CreateColInfo(SolTr.Translate("Strategy"), ds.Columns.IndexOf(lcRefNameCol), 50, true);
					}
					for (int i = 0; i < ds.Count; i++)
					{
						AlfaReference lrObjRef = ds.GetReference(i, lcRefProp);
						int idx = dsObjs.Rows.IndexOf(lrObjRef);
						// A goal whose reference is not found leaves its name column unset.
						if (idx != -1)
						{
							ds.SetValue(i, lcRefNameCol, dsObjs.GetString(idx, "Name"));
						}
					}
					anInfo.SelectorInfo.DataSet = ds;
					// Only one goal can be picked as the copy destination.
					anInfo.SelectorInfo.MultiSelect = false;
					anInfo.SelectorInfo.Caption = "Select Goal Copy Into";
					anInfo.SelectorInfo.SelectorType = AlfaSelectorType.DataSet;
					return;
				}
				base.OnGetSelector(anObject, anInfo);
			}
			catch (Exception e)
			{
				anObject.ErrorState.Set(e, AppError.Error);
			}
		}
	}
}
