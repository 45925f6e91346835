/*
 * Lets a user view license content and convert it to and from a signed, encrypted form using two
 * memo controls. On entry, the two controls are found and the license manager is taken from the
 * runtime environment. The source memo is filled with the base object's license content. The two
 * buttons then copy text in either direction between the memos, so OnEnterView must run before
 * either is clicked.
 */
using QuanoLix;
using QuanoLix.Cryptography;
using AlfaCore;
using AlfaCore.Licensing;
using PrideRen;

namespace ITPlanSolution
{
	[AlfaClass("EditorHandler")]

	public class License_PolicySignatureCreationHandler : AlfaExecutable
	{
		private AlfaControl _anCtrlLicenseContent;
		private AlfaControl _anCtrlLicenseConvert;
		private AlfaLicenseManager _licMan;

		[AlfaMethod("EditorHandler", "OnEnterView")]
		public void OnEnterView(IAlfaView aView)
		{
			//screen design name memLicenseSource(source) and memUpdateSignature(update)
			_anCtrlLicenseContent = aView.FindControl("memLicenseSource") as AlfaControl;
			_anCtrlLicenseConvert = aView.FindControl("memUpdateSignature") as AlfaControl;

			_licMan = AlfaRunTimeEnv.LicenseManager;
			if (_anCtrlLicenseContent != null)
			{
				// The second item of the returned tuple fills the source memo.
				var res = LicenseCommon.GetLicenseContent(aView.BaseReference, Cntx, false);
				_anCtrlLicenseContent.Data = res.Item2;
			}
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnCreateSignature(IAlfaView aView, IAlfaControl aCtrl)
		{
			string licenseSource = _anCtrlLicenseContent.Data;
			// The source memo text is parsed as license items and written, encrypted, into the
			// signature memo.
			var jsonLicenseContent = _licMan.ReadLicenseInfo<AlfaLicenseItems>(licenseSource);
			_anCtrlLicenseConvert.Data = _licMan.GetEncryptedLicenseContent(jsonLicenseContent);
		}

		[AlfaMethod("EditorHandler", "OnButtonClick")]
		public void OnConvertSignature(IAlfaView aView, IAlfaControl aCtrl)
		{
			string signaturelicenseSource = _anCtrlLicenseConvert.Data;
			// The signature memo text is decoded from Base64 and decrypted, and the result
			// replaces the source memo's content.
			string jsonLicenseContent = FenlaNex.Licensing.General.EncryptionManager.DecryptFromBase64(signaturelicenseSource);
			_anCtrlLicenseContent.Data = jsonLicenseContent;
		}
	}
}
