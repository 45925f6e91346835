using QuanoLix;
using AlfaCore;
using System;

namespace PrideRen
{		
	/// <summary>
	/// A running view: finds its controls, reads and writes control values, and keeps named context
	/// values.
	/// </summary>
	public interface IAlfaView
	{
		/// <summary>Every control of the view, nested ones included.</summary>
		AlfaControlArray GetAllControls();

		IPresentationObject Activator { get; }

		IAlfaControl FindControl(string aCtrlName);
		AlfaControl FindControlByProperty(string aPropName);
		AlfaControl FindControlBySubType(string aSubType);
		/// <summary>
		/// Set bGetTranslated to false to get the stored value instead of the translated text.
		/// </summary>
		string GetControlValue(string aCtrlName, bool bGetTranslated = true);
		AlfaDataSet GetControlDataSet(string aCtrlName);
		object GetControlUserData(string aCtrlName);
		void SetControlValue(string aCtrlName, string aValue);
		/// <summary>
		/// The typed Cntx getters below read the same named context entries as GetCntxValue.
		/// </summary>
		AlfaValue GetCntxValue(string aCtrlName);
		string GetCntxStrValue(string aCtrlName);
		int GetCntxIntValue(string aCtrlName);
		double GetCntxRealValue(string aCtrlName);
		bool GetCntxBoolValue(string aCtrlName);
		DateTime GetCntxDateValue(string aCtrlName);
		AlfaReference GetCntxRefValue(string aCtrlName);
		AlfaRefArray GetCntxRefArrayValue(string aCtrlName);
		/// <summary>
		/// Context values are keyed by name and are not limited to control names.
		/// </summary>
		void PutCntxValue(string aName, AlfaValue aVal);
		void RemoveCntxValue(string aName);
		bool ContainsCntxValue(string aName);					

		AlfaSelectorInfo SelectorInfo { get; }

		/// <summary>
		/// BaseReference can be changed with ResetBaseReference, while OriginalBaseReference keeps
		/// the one the view began with.
		/// </summary>
		AlfaReference BaseReference { get; }
		AlfaReference OriginalBaseReference { get; }
		AlfaReference ContextReference { get; }

		ErrorState ErrorState { get; }
		AlfaControlSubmitMessage CurrentSubmitMessage { get; }

		string Parameters { get; }

		string Caption { get; set; }
		string SubCaption { get; set; }
		void EnableAllControls(bool bEnabled);
		AlfaViewDef ViewDef { get; }
		AlfaGlobalVars Globals { get; }
		AlfaLocalVars LocalVars { get; }
		void ResetBaseReference(AlfaReference aRef);
		void SetControlBaseReference(string aControlName, AlfaReference aRef);
		AlfaReference GetControlBaseReference(string aControlName);
		/// <summary>
		/// Turns the unique key check on or off for this view.
		/// </summary>
		bool CheckUniqueKey { get; set; }
		string ConfirmMessage { get; set; }
		string ContextArgs { get; set; }
	};
}
