using AlfaCore;
using QuanoLix;
using Xunit;

namespace Repository.Tests
{
	/// <summary>
	/// The application server's start on the shipped alias, as 063's service starts it (DoStart):
	/// the repository holds no licence, so the start is refused at the licence check.
	/// </summary>
	public class AlfaServerStartTests
	{
		[Fact]
		public void ServerStartIsRefusedWithoutALicence()
		{
			ModelSourceTests.CreateServices();
			AlfaLoginInfo loginInfo = AlfaLoginInfo.CreateSysAdminLoginInfo(ModelSourceTests.ReadShippedAlias());
			AlfaServer.RunMode = AlfaServerRunMode.Service;
			AlfaServer server = new AlfaServer(AlfaRunTimeEnv.HostServiceProvider);
			try
			{
				AlfaLicenseException ex = Assert.Throws<AlfaLicenseException>(() => server.Start(loginInfo));

				Assert.Equal(AlfaError.AlfaLicenseError, ex.Error);
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
