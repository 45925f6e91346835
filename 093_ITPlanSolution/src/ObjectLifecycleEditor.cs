/*
 * Lets a user edit an object's lifecycle phases in a grid and writes them back when the view
 * closes. OnEnterView loads a phase container into the container field. OnGetDataSet builds a grid
 * with one row per phase, then a row for the active phase, and keeps that grid in dsContainer.
 * OnExecuteAction's align actions rebuild the container's phases from the grid and then drop the
 * grid. On a confirmed exit, UpdateContainer copies the grid into the phases if a grid is still
 * held, the container is saved, and objects of three business-support classes are validated.
 */
using System;
using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class ObjectLifecycleEditor : AlfaExecutable
	{
		/// <summary>
		/// Stays null when the load in OnEnterView throws on first entry; OnGetDataSet then builds
		/// no grid and OnExitView saves nothing.
		/// </summary>
		private ObjectPhaseContainer container;
		/// <summary>
		/// Grid last handed to the presentation, where each row's Tag holds the ObjectPhase it
		/// shows. It is null during a rebuild and after an align action, so OnExitView then saves
		/// the container without reading any grid.
		/// </summary>
		AlfaDataSet dsContainer;

		public ObjectLifecycleEditor()
		{}

		#region Editor

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				container = ObjectLifeCycleManager.GetPhaseContainer(Cntx, aView.BaseReference);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetPhaseContainer(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				// The control gets the same container instance that OnExitView later saves, not a
				// copy.
				aCtrl.UserData = container;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public virtual void OnExitView(IAlfaView aView, bool bRes)
		{
			// A false bRes means the view was not confirmed, and nothing is written.
			if (bRes && container != null)
			{
				// UpdateContainer throws on bad dates. This method has no catch, so the exception
				// leaves before the save call.
				if (dsContainer != null)
					UpdateContainer();

				ObjectLifeCycleManager.UpdateLifeCycle(Cntx, aView.BaseReference, container);

				// The save above runs for every class; validation only runs for the three
				// business-support class names.
				AlfaClass aClass = Cntx.FindClassById(aView.BaseReference.ClassId);
				if (aClass != null)
				{
					if (aClass.Name.Equals("BusinessSupport") || aClass.Name.Equals("TacticalBusinessSupport") || aClass.Name.Equals("SolutionBusinessSupport"))
						BusinessSupportManager.ValidateBusinessSupportObject(Cntx, aView.BaseReference);
				}
			}
		}

		/// <summary>
		/// Copies each grid row into the phase stored in its Tag. The active-phase row ignores its
		/// Active cell and must have both dates, with the end not before the start. Other rows take
		/// the Active flag; active ones must meet the same date rule, while inactive ones keep
		/// their old dates. Example: a start of 1 March and an end of 28 February throws, while the
		/// same day for both passes.
		/// </summary>
		void UpdateContainer()
		{
			if (dsContainer == null)
				return;

			for (int i = 0; i < dsContainer.Count; i++)
			{
				ObjectPhase phase = dsContainer[i].Tag as ObjectPhase;
				bool bIsActive = dsContainer.GetBool(i, "Active");
				DateTime dtStart = dsContainer.GetDate(i, "StartDate");
				DateTime dtEnd = dsContainer.GetDate(i, "EndDate");

				if (phase == container.ActivePhase)
				{
					// DateTime.MinValue is treated as an unset date cell.
					if (dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
						throw new AlfaSolutionException(String.Format(SolTr.Translate("The start date/end date for the active period has not been defined."), phase.NameTr));
					if (dtEnd < dtStart)
						throw new AlfaSolutionException(String.Format(SolTr.Translate("The end date of the active period is less than the start date of the lifecycle phase."), phase.NameTr));

					phase.Start = dtStart;
					phase.End = dtEnd;
				}
				else
				{
					phase.IsActive = bIsActive;
					if (bIsActive)
					{
						if (dtStart == DateTime.MinValue || dtEnd == DateTime.MinValue)
							throw new AlfaSolutionException(String.Format(SolTr.Translate("The start date/end date for the lifecycle phase '{0}' has not been defined."), phase.NameTr));
						if (dtEnd < dtStart)
							throw new AlfaSolutionException(String.Format(SolTr.Translate("The end date of the lifecycle phase '{0}' is less than the start date of the lifecycle phase."), phase.NameTr));

						phase.Start = dtStart;
						phase.End = dtEnd;
					}
				}
			}
		}

		/// <summary>
		/// Clearing first means that a build which returns early or throws leaves no stale grid for
		/// OnExitView or OnExecuteAction.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetPresentationData")]
		public void OnGetDataSet(AlfaPresentationDataSet anObject)
		{
			try
			{
				dsContainer = null;

				if (container == null)
					return;

				AlfaDataSet ds = Cntx.CreateDataSet();

				ds.AddColumn("Name", AlfaValueType.String, false);
				ds.AddColumn("Active", AlfaValueType.Boolean, false);
				ds.AddColumn("StartDate", AlfaValueType.Date, false);
				ds.AddColumn("EndDate", AlfaValueType.Date, false);

				AlfaDataSetInfo info = new AlfaDataSetInfo();
				ds.Info = info;

				// A header entry with column index -1 groups the four visible columns below it.
				AlfaDataSetColInfo top = info.CreateColInfo("", -1);

				top.CreateColInfo(SolTr.Translate("Name"), ds.GetColIndex("Name"), 10, true);
				top.CreateColInfo(SolTr.Translate("Active"), ds.GetColIndex("Active"), 10, false);
				top.CreateColInfo(SolTr.Translate("Start Date"), ds.GetColIndex("StartDate"), 10, false);
				top.CreateColInfo(SolTr.Translate("End Date"), ds.GetColIndex("EndDate"), 10, false);

				// Start and end dates are only filled for active phases, so inactive rows show
				// empty date cells.
				for (int i = 0; i < container.Phases.Count; i++)
				{
					var phase = container.Phases[i];
					var row = ds.AddEmptyRow();

					row.Tag = phase;
					ds.SetValue(row, "Name", phase.NameTr);
					ds.SetValue(row, "Active", phase.IsActive);
					if (phase.IsActive)
					{
						ds.SetValue(row, "StartDate", phase.Start);
						ds.SetValue(row, "EndDate", phase.End);
					}
				}

				// The active phase is appended after the lifecycle phases. UpdateContainer and the
				// align actions find it by comparing the row Tag with container.ActivePhase, not
				// by its position.
				if (container.ActivePhase != null)
				{
					var phase = container.ActivePhase;
					var row = ds.AddEmptyRow();

					row.Tag = phase;
					ds.SetValue(row, "Name", phase.NameTr);
					ds.SetValue(row, "Active", false);
					// This row's Active cell gets its own cell info; its value is ignored when the
					// grid is read back.
					row.CreateCellInfo(ds.GetColIndex("Active"), true);
					ds.SetValue(row, "StartDate", phase.Start);
					ds.SetValue(row, "EndDate", phase.End);
				}

				AlfaButton but = anObject.FindButtonByName("Align");

				if (but != null)
					but.Visible = false;

				anObject.DataSet = ds;
				// Set only after the grid is fully built and assigned, so any exception leaves
				// dsContainer null.
				dsContainer = ds;
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExecuteAction")]
		public virtual void OnExecuteAction(AlfaPresentationObject anObject, AlfaActionInfo anInfo)
		{
			try
			{
				// Without a grid there is nothing to align; unknown action names also fall through
				// without effect.
				if (dsContainer == null)
					return;

				string sActionName = anInfo.Name;

				switch (sActionName)
				{
					// Rebuilds the lifecycle phases from the grid and skips the active-phase row.
					// Each active row needs a start date strictly later than the previous active
					// row's start. Ends are then chained backwards: each active phase ends the day
					// before the next active phase starts, and the last one's end is not
					// recalculated. Example: starts of 1 January and 1 April give the first phase
					// an end of 31 March.
					case "AlignStart":
						#region AlignStart

						List<ObjectPhase> tmpList = new List<ObjectPhase>();
						DateTime prevStart = DateTime.MinValue;

						for (int i = 0; i < dsContainer.Count; i++)
						{
							ObjectPhase phase = dsContainer[i].Tag as ObjectPhase;

							if (phase == container.ActivePhase)
								continue;

							bool bIsActive = dsContainer.GetBool(i, "Active");
							DateTime dtStart = dsContainer.GetDate(i, "StartDate");

							if (bIsActive)
							{
								if (dtStart == DateTime.MinValue)
									throw new AlfaSolutionException(String.Format(SolTr.Translate("The start date for the lifecycle phase '{0}' has not been defined."), phase.NameTr));

								if (prevStart != DateTime.MinValue && dtStart <= prevStart)
									throw new AlfaSolutionException(
										 String.Format(SolTr.Translate("The start date for the lifecycle phase '{0}' is less than start date of the previous lifecycle phase."), phase.NameTr));
							}

							// Only clones are changed, and the container is replaced after both
							// loops finish, so a validation error part-way leaves the original
							// phases untouched.
							ObjectPhase clone = new ObjectPhase(phase);

							tmpList.Add(clone);
							clone.IsActive = bIsActive;

							if (bIsActive)
							{
								clone.Start = dtStart;
								prevStart = dtStart;
							}
						}

						ObjectPhase followup = null;

						for (int i = tmpList.Count - 1; i >= 0; i--)
						{
							ObjectPhase phase = tmpList[i];

							if (!phase.IsActive)
								continue;

							if (followup != null)
								phase.End = followup.Start.AddDays(-1);

							followup = phase;
						}

						// Only Phases is replaced; ActivePhase keeps its existing object.
						container.Phases.Clear();

						foreach (ObjectPhase phase in tmpList)
							container.Phases.Add(phase);

						// Dropping the grid stops UpdateContainer from writing the old cell values
						// over the aligned phases until OnGetDataSet builds a new grid.
						dsContainer = null;

						break;
					#endregion


					// Duration comes from the Years, Months and Days cells. It is undefined if all
					// three are Int32.MinValue or all are zero, and it is rejected if any one is
					// negative. The active period's end is its start plus its duration. Other
					// active phases are chained: each starts the day after the previous one ends.
					// Example: a first phase starting 1 January with 3 months is followed by a
					// 1-month phase that starts the day after the first phase's end.
					case "AlignDuration":
						#region AlignDuration

						List<AlfaDateSpan> spans = new List<AlfaDateSpan>();
						tmpList = new List<ObjectPhase>();
						DateTime curStart = DateTime.MinValue;
						ObjectPhase activePeriodClone = null;
						ObjectPhase prev = null;
						for (int i = 0; i < dsContainer.Count; i++)
						{
							ObjectPhase phase = dsContainer[i].Tag as ObjectPhase;
							bool bIsActive = dsContainer.GetBool(i, "Active");
							DateTime dtStart = dsContainer.GetDate(i, "StartDate");
							int nYears = dsContainer.GetInt(i, "Years");
							int nMonths = dsContainer.GetInt(i, "Months");
							int nDays = dsContainer.GetInt(i, "Days");

							if (phase == container.ActivePhase)
							{
								activePeriodClone = new ObjectPhase(phase);

								if (dtStart == DateTime.MinValue)
									throw new AlfaSolutionException(String.Format(SolTr.Translate("The start date for the active period '{0}' has not been defined."), phase.NameTr));

								if (nYears == Int32.MinValue && nMonths == Int32.MinValue && nDays == Int32.MinValue ||
									nYears == 0 && nMonths == 0 && nDays == 0)
									throw new AlfaSolutionException(String.Format(SolTr.Translate("The duration of the active period '{0}' has not been defined."), phase.NameTr));

								if (nYears < 0 || nMonths < 0 || nDays < 0)
									throw new AlfaSolutionException(String.Format(SolTr.Translate("The duration of the active period '{0}' must be a positive number."), phase.NameTr));

								activePeriodClone.Start = dtStart;
								// The span only carries the duration here; the end date is taken
								// from the start passed to GetEndDate.
								AlfaDateSpan spn = new AlfaDateSpan(dtStart, dtStart);
								spn.SetDuration(nYears, nMonths, nDays);
								activePeriodClone.End = spn.GetEndDate(dtStart);
							}
							else
							{
								ObjectPhase clone = new ObjectPhase(phase);

								tmpList.Add(clone);
								clone.IsActive = bIsActive;

								if (bIsActive)
								{
									// curStart only forces the first active phase to have a start
									// date. Later phases may leave it blank, because the chaining
									// loop below overwrites their start.
									if (curStart == DateTime.MinValue && dtStart == DateTime.MinValue)
										throw new AlfaSolutionException(String.Format(SolTr.Translate("The start date for the first active lifecycle phase '{0}'has not been defined."), phase.NameTr));

									if (curStart == DateTime.MinValue)
										curStart = dtStart;

									if (nYears == Int32.MinValue && nMonths == Int32.MinValue && nDays == Int32.MinValue ||
										nYears == 0 && nMonths == 0 && nDays == 0)
										throw new AlfaSolutionException(String.Format(SolTr.Translate("The duration of the lifecycle phase '{0}' has not been defined."), phase.NameTr));

									if (nYears < 0 || nMonths < 0 || nDays < 0)
										throw new AlfaSolutionException(String.Format(SolTr.Translate("The duration of the lifecycle phase '{0}' must be a positive number."), phase.NameTr));

									clone.Start = dtStart;
									AlfaDateSpan spn = new AlfaDateSpan(dtStart, dtStart);
									spn.SetDuration(nYears, nMonths, nDays);
									spn.Tag = clone;
									spans.Add(spn);
								}
							}
						}

						// Spans are in grid order, so each phase after the first starts one day
						// after its predecessor's computed end.
						prev = null;
						for (int i = 0; i < spans.Count; i++)
						{
							ObjectPhase cur = spans[i].Tag as ObjectPhase;

							if (prev != null)
								cur.Start = prev.End.AddDays(1);

							cur.End = spans[i].GetEndDate(cur.Start);
							prev = cur;

						}

						container.Phases.Clear();

						foreach (ObjectPhase phase in tmpList)
							container.Phases.Add(phase);

						// ActivePhase is only replaced when its row was found in the grid.
						if (activePeriodClone != null)
						{
							container.ActivePhase = activePeriodClone;
						}

						dsContainer = null;
						break;
					#endregion
				}
			}
			catch (Exception ex)
			{
				anObject.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion
	}
}
