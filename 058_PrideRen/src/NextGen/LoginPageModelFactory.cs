using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response;

namespace PrideRen.NextGen
{
	/// <summary>
	/// Builds the login page part: user name and password inputs and the login button (the order
	/// the login converter sends them), the alias shown above them, and the message of the last
	/// attempt. Inferred from LoginPageModel and DefaultLoginLogoutProcessor.CreateLoginResponseAsync.
	/// </summary>
	public class LoginPageModelFactory
	{
		/// <summary>
		/// bInfo true shows aMessage as an information (e.g. after a password reset) rather than
		/// as an error.
		/// </summary>
		public LoginPageModel Create(AlfaModelSource aMS, string aMessage, string encryptionData, bool bInfo)
		{
			string solutionCaption = aMS?.GetSolutionCaption();
			LoginPageModel model = new LoginPageModel()
			{
				UserName = new TextInputControlModel() { Id = "loginUserName", Name = "UserName", Caption = Tr.Translate("User name") },
				Password = new TextInputControlModel() { Id = "loginPassword", Name = "Password", Caption = Tr.Translate("Password"), BriritorSubType = "Password" },
				LoginButton = new ButtonModel() { Id = "loginButton", Name = "Login", Caption = Tr.Translate("Login"), BriritorType = "Button" },
				AliasDisplayName = !string.IsNullOrEmpty(solutionCaption) ? solutionCaption : aMS?.Alias?.Name,
				EncryptionData = encryptionData
			};
			if (!string.IsNullOrEmpty(aMessage))
			{
				if (bInfo)
				{
					model.InfoMessage = aMessage;
				}
				else
				{
					model.ErrorMessage = aMessage;
				}
			}
			return model;
		}
	}
}
