/*
 * Handles the message-logging view: it fills the Status control from the EMailInfo.States enum,
 * and on a button click it validates the date range and recipient. Failures in either handler are
 * caught and passed to the view's ErrorState instead of being thrown.
 */
using System;
using AlfaCore;
using System.Globalization;
using QuanoLix;
using PrideRen;


namespace ITPlanSolution
{
	[AlfaCore.AlfaClass("ViewHandler")]
	public class ADMIN_MessageLoggingViewHandler : AlfaCore.AlfaExecutable
	{
		public ADMIN_MessageLoggingViewHandler()
			: base()
		{
		}

		/// <summary>
		/// Each state's value stays the raw enum name, and its label is derived from it. A member
		/// named "SOME_STATE" becomes "some state", then "Some State" through ToTitleCase, and that
		/// result is what TranslateMM translates.
		/// </summary>
		[AlfaCore.AlfaMethod("ViewHandler", AlfaCore.AlfaMethodAttribute.OnGetControlData)]
		public void OnGetStatus(PrideRen.IAlfaView aView, PrideRen.IAlfaControl aCtrl)
		{
			try
			{
				string sValue = Cntx.GetStrValue(aView.ContextReference, "Status", false);

				AlfaDataSet dsEStates = new AlfaDataSet();
				dsEStates.AddColumn("Name", AlfaValueType.String, true);
				foreach (EMailInfo.States eState in Enum.GetValues(typeof(EMailInfo.States)))
				{
					dsEStates.AddEmptyRow();
					string lowercase = eState.ToString().ToLower().Replace("_", " ");
					var titleCareState = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(lowercase);
					AlfaStrValue astrValue = new AlfaStrValue(eState.ToString(), Tr.TranslateMM(titleCareState));
					// The row was just appended, so Count - 1 addresses it.
					dsEStates.PutValue(dsEStates.Count - 1, "Name", astrValue);
					// The entry is preselected by comparing the raw enum name with the
					// stored Status text.
					if (eState.ToString() == sValue)
					{
						dsEStates[dsEStates.Count - 1].IsSelected = true;
					}
				}
				dsEStates.SortByColumn("Name");
				aCtrl.DataSet = dsEStates;
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}

		/// <summary>
		/// Returns "" when the control is missing or its value is null; otherwise it returns the
		/// value trimmed. Boolean controls read the context value and map it to "Y" or "N".
		/// </summary>
		protected string GetControlValue(AlfaView aView, string aCtrlName)
		{
			IAlfaControl anCtrl = aView.FindControl(aCtrlName);
			if (anCtrl == null)
				return "";

			string aValue = "";
			switch (anCtrl.ControlDef.ValueType)
			{
				case AlfaValueType.Boolean:
					bool aBoolean = aView.GetCntxBoolValue(aCtrlName);
					aValue = "N";
					if (aBoolean)
						aValue = "Y";
					break;
				default:
					aValue = aView.GetControlValue(aCtrlName, true);
					break;
			}
			if (aValue == null)
				return "";

			return aValue.Trim();
		}

		/// <summary>
		/// The first failing check throws an AlfaException, which is caught and stored in
		/// ErrorState. DateTime.MinValue counts as an empty date, and equal start and end dates are
		/// rejected.
		/// </summary>
		[AlfaCore.AlfaMethod("ViewHandler", AlfaCore.AlfaMethodAttribute.OnButtonClick)]
		public void OnButtonClick(PrideRen.AlfaView aView, PrideRen.AlfaControl aCtrl)
		{
			try
			{
				DateTime dtStartDate = this.Cntx.GetDateTimeValue(aView.ContextReference, "StartDate");
				DateTime dtEndDate = Cntx.GetDateTimeValue(aView.ContextReference, "EndDate");
				AlfaReference anMessageRecipient = Cntx.GetRefValue(aView.ContextReference, "MessageRecipient");

				if (dtStartDate == DateTime.MinValue)
				{
					throw new AlfaException(SolTr.Translate("The date in the Sent After field is mandatory"));
				}
				if (dtEndDate == DateTime.MinValue)
				{
					throw new AlfaException(SolTr.Translate("The date in the Sent Before field is mandatory"));
				}
				if (dtStartDate >= dtEndDate)
				{
					throw new AlfaException(SolTr.Translate("The date in the Sent Before field must be later than the date in the Sent After field."));
				}
				if (anMessageRecipient.IsEmpty)
				{
					throw new AlfaException(SolTr.Translate("Select a message recipient."));
				}				
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex);
			}
		}
	}
}
