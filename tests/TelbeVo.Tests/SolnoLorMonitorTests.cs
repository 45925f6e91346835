using System.Net;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Web.Http;
using SolnoLor.Controllers;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's monitor end point answers a signed-in caller whom the REST start cannot find as a
	/// Briritor user with the web application's state "Error" and the reason, not with a failure.
	/// </summary>
	public class SolnoLorMonitorTests
	{
		[Fact]
		public void MonitorReportsAnUnknownCallerAsErrorState()
		{
			MonitorController controller = new MonitorController
			{
				Request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/monitor"),
				Configuration = new HttpConfiguration(),
				User = new GenericPrincipal(new GenericIdentity("nobody"), new string[0])
			};
			HttpResponseMessage response = controller.Get().ExecuteAsync(CancellationToken.None).Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			string json = response.Content.ReadAsStringAsync().Result;
			Assert.Contains("Briritor WebApplication", json);
			Assert.Contains("\"Error\"", json);
		}
	}
}
