using System.Collections.Generic;
using QuanoLix;
using AlfaCore;
using MibeNor.Model.Response;

namespace PrideRen.NextGen
{
	/// <summary>
	/// Builds the page part shown after a native logout. Inferred from LogoutResultModel and the
	/// About dialog: the solution caption (else the alias name), the translated prompts of the
	/// page, and a way back to the login page.
	/// </summary>
	public static class LogoutResultModelFactory
	{
		public static LogoutResultModel Create(AlfaModelSource aMS)
		{
			string solutionCaption = aMS?.GetSolutionCaption();
			return new LogoutResultModel()
			{
				AliasDisplayName = !string.IsNullOrEmpty(solutionCaption) ? solutionCaption : aMS?.Alias?.Name,
				Prompts = new Dictionary<string, string>()
				{
					{ "Title", Tr.Translate("Logout") },
					{ "Message", Tr.Translate("You have been logged out.") },
					{ "ReturnToLogin", Tr.Translate("Return to login") }
				},
				ReturnToLogin = true
			};
		}
	}
}
