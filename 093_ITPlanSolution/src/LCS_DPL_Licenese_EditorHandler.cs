/*
 * Builds a product license on a button click from the stored serial number and the entered
 * environment ID, then shows it as UTF-8 XML. The license is kept in a field between calls. Until
 * an activation succeeds, the license control is given an empty string.
 */
using QuanoLix;
using AlfaCore;
using PrideRen;
using System;
using System.Text;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]
	public class LCS_DPL_Licenese_EditorHandler : AlfaExecutable
	{
		#region private members
		private LicenseServerManager _lcsManager;
		/// <summary>
		/// Holds the last license built by OnActivate; if a later call throws before assignment,
		/// the previous value stays in place.
		/// </summary>
		private LcsProductLicense pl;
		protected AlfaView view;
		#endregion private members

		#region public members
		public LicenseServerManager LcsManager
		{
			get 
			{
				if (_lcsManager == null)
					_lcsManager = new LicenseServerManager(Cntx);

				return _lcsManager;
			}
		}
		#endregion public members

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			view = aView as AlfaView;

			view.Tag = this;
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public virtual void OnActivate(IAlfaView aView, IAlfaControl aBtn)
		{
			try
			{
				string serialNumber = Cntx.GetStrValue(aView.BaseReference, "SerialNumber");
				// The serial number comes from the stored field, but the environment ID comes from
				// the current control value.
				string envId = aView.GetControlValue("EnvID", true);

				pl = LcsManager.CreateProductLicense(serialNumber, envId);
			}
			catch (Exception ex)
			{
				aView.ErrorState.Set(ex, AppError.Error);
			}
		}

		[AlfaMethod("EditorHandler", "OnGetControlData")]
		public void OnGetLicense(IAlfaView aView, IAlfaControl aCtrl)
		{
			try
			{
				if (pl != null)
					aCtrl.Data = XmlSerializableUtils.SerializeToXml(pl, Encoding.UTF8);
				else
					aCtrl.Data = "";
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
	}
}
