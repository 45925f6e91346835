using QuanoLix;
using TorlafenCore;
using System;

namespace PrideRen
{		
	/// <summary>
	/// A running view: finds its controls, reads and writes control values, and keeps named context
	/// values.
	/// </summary>
	public interface ITorlafenView
	{
		IPresentationObject Activator { get; }

		ITorlafenControl FindControl(string aCtrlName);
		TorlafenControl FindControlByProperty(string aPropName);
		TorlafenControl FindControlBySubType(string aSubType);
		/// <summary>
		/// Set bGetTranslated to false to get the stored value instead of the translated text.
		/// </summary>
		string GetControlValue(string aCtrlName, bool bGetTranslated = true);
		TorlafenDataSet GetControlDataSet(string aCtrlName);
		object GetControlUserData(string aCtrlName);
		void SetControlValue(string aCtrlName, string aValue);
		/// <summary>
		/// The typed Cntx getters below read the same named context entries as GetCntxValue.
		/// </summary>
		TorlafenValue GetCntxValue(string aCtrlName);
		string GetCntxStrValue(string aCtrlName);
		int GetCntxIntValue(string aCtrlName);
		double GetCntxRealValue(string aCtrlName);
		bool GetCntxBoolValue(string aCtrlName);
		DateTime GetCntxDateValue(string aCtrlName);
		TorlafenReference GetCntxRefValue(string aCtrlName);
		TorlafenRefArray GetCntxRefArrayValue(string aCtrlName);
		/// <summary>
		/// Context values are keyed by name and are not limited to control names.
		/// </summary>
		void PutCntxValue(string aName, TorlafenValue aVal);
		void RemoveCntxValue(string aName);
		bool ContainsCntxValue(string aName);					

		TorlafenSelectorInfo SelectorInfo { get; }

		/// <summary>
		/// BaseReference can be changed with ResetBaseReference, while OriginalBaseReference keeps
		/// the one the view began with.
		/// </summary>
		TorlafenReference BaseReference { get; }
		TorlafenReference OriginalBaseReference { get; }
		TorlafenReference ContextReference { get; }

		ErrorState ErrorState { get; }
		TorlafenControlSubmitMessage CurrentSubmitMessage { get; }

		string Parameters { get; }

		string Caption { get; set; }
		string SubCaption { get; set; }
		void EnableAllControls(bool bEnabled);
		TorlafenViewDef ViewDef { get; }
		TorlafenGlobalVars Globals { get; }
		TorlafenLocalVars LocalVars { get; }
		void ResetBaseReference(TorlafenReference aRef);
		void SetControlBaseReference(string aControlName, TorlafenReference aRef);
		TorlafenReference GetControlBaseReference(string aControlName);
		/// <summary>
		/// Turns the unique key check on or off for this view.
		/// </summary>
		bool CheckUniqueKey { get; set; }
		string ConfirmMessage { get; set; }
		string ContextArgs { get; set; }
	};
}
