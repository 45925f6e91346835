using AlfaCore;
using Xunit;

namespace Consoles.Tests
{
	/// <summary>
	/// The ADIF consoles (003) hand their command line on to the job as user arguments
	/// (ADIF_Arguments.SetUserArgs); what is logged of them hides the login password.
	/// </summary>
	public class AdifArgumentsTests
	{
		[Fact]
		public void LoggedUserArgumentsHideTheLoginPassword()
		{
			ADIF_Arguments args = new ADIF_Arguments();
			args.UserArgs["msalias"] = "LocalPostgreSQL";
			args.UserArgs["alfaLoginName"] = "batch";
			args.UserArgs["alfaLoginPassword"] = "secret";

			string logged = args.GetUserArgsAsString(true);

			Assert.Contains("alfaLoginName=batch", logged);
			Assert.Contains("alfaLoginPassword=***", logged);
			Assert.DoesNotContain("secret", logged);
		}
	}
}
