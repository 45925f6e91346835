/*
 * Two editor handlers live here. SKLR_EditorHandler finds the object that requests a skill when
 * the view opens and keeps that object's instance and dates in fields. It copies those dates into
 * a new request, fills the cost type, currency and capacity type lists, and on a confirmed exit
 * checks the request's dates against the cached range and its work percentages against 100.
 * SLA_EditorHandler fills a read-only two-line text naming the object an agreement is for. Every
 * handler catches its exceptions and records them in the view's error state rather than letting
 * them propagate.
 */
using System;
using QuanoLix;
using AlfaCore;
using PrideRen;
using ZendeLin;
using System.Collections;

namespace ITPlanSolution
{
	// Skill_Request -----------------------------------------------------------------------------------------

	[AlfaClass("EditorHandler")]
	public class SKLR_EditorHandler : AlfaExecutable
	{
		/// <summary>
		/// Created as the first step of OnEnterView and used without a null check by
		/// OnGetCurrencies, so the currency list needs OnEnterView to have run first.
		/// </summary>
		protected CurrencyManager curMngr;
		/// <summary>
		/// Set only when a non-empty requestor reference is resolved in OnEnterView; OnExitView
		/// tests this field for null, not the dates, before checking the range.
		/// </summary>
		protected AlfaInstance requestorInst;
		/// <summary>
		/// MinValue stays in place when no requestor is found; the range check in OnExitView
		/// is then skipped.
		/// </summary>
		protected DateTime requestorStart = DateTime.MinValue;
		/// <summary>
		/// Upper bound of the allowed range, read from the same instance as requestorStart, so the
		/// two are set together or not at all.
		/// </summary>
		protected DateTime requestorEnd = DateTime.MinValue;


		public SKLR_EditorHandler() { }


		#region Eventhandler

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public virtual void OnEnterView(IAlfaView aView)
		{
			try
			{
				curMngr = new CurrencyManager(Cntx);

				// Resolution order: the Project reference first, and if it points to a
				// ResourcePlan, one more hop to that plan's Project; only an empty Project falls
				// back to Requestor. A request whose Project is a ResourcePlan linked to project P
				// therefore takes P's dates.
				AlfaReference requestor = Cntx.GetRefValue(aView.BaseReference, "Project");

				if (!requestor.IsEmpty)
				{
					string className = Cntx.GetClassName(requestor);

					if (className.Equals("ResourcePlan"))
					{
						requestor = Cntx.GetRefValue(requestor, "Project");
					}
				}
				else
				{
					requestor = Cntx.GetRefValue(aView.BaseReference, "Requestor");
				}

				// Can still be empty, for example when both properties are empty or a ResourcePlan
				// has no Project; the fields then keep their defaults.
				if (!requestor.IsEmpty)
				{
					requestorInst = Cntx.GetInstance(requestor);
					requestorStart = Cntx.GetDateTimeValue(requestorInst, "StartDate");
					requestorEnd = Cntx.GetDateTimeValue(requestorInst, "EndDate");

					// Initial dates on dialog
					if (Cntx.IsInstanceNew(aView.BaseReference))
					{
						// Only a new instance is seeded, so an existing request keeps the dates it
						// has stored.
						Cntx.PutValue(aView.BaseReference, "StartDate", requestorStart);
						Cntx.PutValue(aView.BaseReference, "EndDate", requestorEnd);
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetCostTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string anObjectContext = "Project";

				MonetaryManager monMngr = new MonetaryManager(Cntx);
				// Cost types come from the union configured for the Project context, whatever the
				// requestor turned out to be.
				MonetaryTypeConfig aConfig = monMngr.GetCostTypesUnion(anObjectContext).CreateAutoConfig();

				AlfaDataSet aDataSet = monMngr.CreateTreeStyleDataSet(aConfig, true);

				AlfaReference selectedObject = Cntx.GetRefValue(aView.BaseReference, "CostType");
				// Preselects the stored CostType so that the tree opens on the current value.
				aDataSet.Select(selectedObject, true);
				aCtrl.DataSet = aDataSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetCurrencies(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				AlfaReference currSelected = Cntx.GetRefValue(aView.BaseReference, "Currency");
				aCtrl.DataSet = curMngr.CreateSymbolsDataSet(currSelected);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		/// <summary>
		/// Fills the Type list: the raw capacity type strings, the current value selected, the
		/// column translated for display and then sorted.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetCapacityTypes(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				string currTypeSelect = Cntx.GetStrValue(aView.BaseReference, "Type");

				AlfaStrArray cTypes = SkillRequest.GetCapacityTypes();

				AlfaDataSet theDataSet = Cntx.CreateStringDataSet(cTypes, false, false);

				// The selection is made while column 0 still holds the stored type strings, before
				// TranslateColumnContents replaces them using the hash.
				theDataSet.Select(currTypeSelect, true);

				Hashtable hash = SkillRequest.CreateCapacityTypeHash(Cntx.ModelSource);
				theDataSet.TranslateColumnContents(0, cTypes, hash);

				theDataSet.Sort();

				aCtrl.DataSet = theDataSet;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
			// When bRes is false nothing is validated and no error is set.
			if (!bRes) { return; }

			try
			{
				CommonUtil.CheckDates(Cntx, aView, "StartDate", "EndDate");

				// The range check runs only if both date controls are present on the view.
				if (CommonUtil.IsPropertyControlAvailable(aView, "StartDate") &&
					CommonUtil.IsPropertyControlAvailable(aView, "EndDate"))
				{
					DateTime startDate = Cntx.GetDateTimeValue(aView.BaseReference, "StartDate");
					DateTime endDate = Cntx.GetDateTimeValue(aView.BaseReference, "EndDate");

					// Both bounds are inclusive. With a requestor running from day 10 to day 100,
					// a request from day 10 to day 100 passes, while a start on day 5 or an end on
					// day 101 throws.
					if (requestorInst != null &&
						(startDate < requestorStart || startDate > requestorEnd ||
						endDate < requestorStart || endDate > requestorEnd))
					{
						string dateRangeErrorMessage = SolTr.Translate("The start and end dates of the skill request must be in the range of the start and end dates of the object requesting the skill request. Adjust the dates accordingly.");

						// The requestor's range is appended in short date format so that the user
						// sees the allowed bounds.
						throw new AlfaSolutionException(dateRangeErrorMessage + ": " +
							requestorStart.ToShortDateString() + "-" +
							requestorEnd.ToShortDateString());
					}
				}

				if (CommonUtil.IsPropertyControlAvailable(aView, "WorkCompleted") &&
					CommonUtil.IsPropertyControlAvailable(aView, "WorkOutstanding"))
				{
					double workCompleted = Cntx.GetRealValue(aView.BaseReference, "WorkCompleted");
					double workOutstanding = Cntx.GetRealValue(aView.BaseReference, "WorkOutstanding");

					// double.MinValue is treated as an unset value, and either one unset skips the
					// check. 60 and 40 give 100 and pass; 60 and 50 give 110 and throw.
					if (workCompleted != double.MinValue &&
						workOutstanding != double.MinValue &&
						(workCompleted + workOutstanding > 100))
					{
						throw new AlfaSolutionException(SolTr.Translate("Sum of Work Completed and Work Outstanding cannot be greater than 100%."));
					}
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}
		#endregion Eventhandler
	}



	// SLA --------------------
	[AlfaClass("EditorHandler")]
	public class SLA_EditorHandler : AlfaExecutable
	{
		public SLA_EditorHandler() { }

		#region Eventhandler

		/// <summary>
		/// The txtObject control stays hidden unless the agreement and the object it references
		/// both resolve. It then shows the translated caption on the first line and the object's
		/// name, plus any Version, on the second.
		/// </summary>
		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			try
			{
				IAlfaControl ctrl = null;

				ctrl = aView.FindControl("txtObject");
				if (ctrl != null)
				{
					// Hidden first, so that every early return below leaves the control invisible.
					ctrl.Visible = false;

					AlfaInstance inst = Cntx.GetInstance(aView.BaseReference);
					if (inst == null) { return; }

					AlfaReference objectRef = Cntx.GetRefValue(inst, "Object");

					if (objectRef.IsEmpty) { return; }

					// inst now refers to the referenced object; every read after this line targets
					// that object, not the agreement.
					inst = Cntx.GetInstance(objectRef);
					if (inst == null) { return; }

					ctrl.Visible = true;

					string subjText = "";
					string stereotypeFilter = "";

					subjText = Tr.TranslateMM(inst.Class.Caption);

					stereotypeFilter = Cntx.GetStrValue(inst, "Stereotype");

					// A stereotype caption replaces the class caption only when the stereotype is
					// found and its caption is not empty.
					if (!String.IsNullOrEmpty(stereotypeFilter))
					{
						AlfaStereotype stereotype = inst.Class.Stereotypes.Find(stereotypeFilter);

						if (stereotype != null && !String.IsNullOrEmpty(stereotype.Caption))
						{
							subjText = Tr.TranslateMM(stereotype.Caption);
						}
					}

					string text1 = string.Format(SolTr.Translate("Service Level Agreement for {0}:"), subjText);
					string text2 = Cntx.GetStrValue(inst, "Name", true);

					// Version is appended only if the class defines that property and the value is
					// not empty.
					if (inst.Class.HasProperty("Version"))
					{
						string vers = Cntx.GetStrValue(inst, "Version");
						if (!String.IsNullOrEmpty(vers))
						{
							text2 += " " + vers;
						}
					}
					// The CRLF splits the text into two display lines.
					ctrl.Data = text1 + "\r\n" + text2;
				}
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnExitView")]
		public void OnExitView(IAlfaView aView, bool bRes)
		{
		}
		#endregion Eventhandler
	}


}
