using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Routing;
using Xunit;

namespace TelbeVo.Tests
{
	/// <summary>
	/// 033's Web API as Global.Application_Start configures it (WebApiConfig.Register: the logging
	/// and bearer-token handlers, attribute and convention routes), called in memory as the host
	/// hands requests to it: a call to a controller that needs a sign-in is refused, the token end
	/// point answers a caller without one.
	/// </summary>
	public class SolnoLorWebApiTests
	{
		[Fact]
		public void SignInNeededIsRefusedAndTheTokenEndPointAnswersAnonymously()
		{
			HttpConfiguration config = new HttpConfiguration();
			SolnoLor.WebApiConfig.Register(config);
			config.EnsureInitialized();
			using (HttpServer server = new HttpServer(config))
			using (HttpClient client = new HttpClient(server))
			{
				HttpResponseMessage scim = client.PostAsync("http://localhost/api/scim/updateuser",
					new StringContent("{}", Encoding.UTF8, "application/json")).Result;
				Assert.Equal(HttpStatusCode.Unauthorized, scim.StatusCode);

				HttpResponseMessage token = client.PostAsync("http://localhost/api/token",
					new StringContent("{}", Encoding.UTF8, "application/json")).Result;
				Assert.Equal(HttpStatusCode.BadRequest, token.StatusCode);
				Assert.Contains("unsupported_grant_type", token.Content.ReadAsStringAsync().Result);
			}
		}

		/// <summary>
		/// The classes and session status URLs reach their own routes: the class names and the
		/// session token land in the parameters those routes name.
		/// </summary>
		[Fact]
		public void ClassesAndSessionStatusUrlsTakeTheirOwnRoutes()
		{
			HttpConfiguration config = new HttpConfiguration();
			SolnoLor.WebApiConfig.Register(config);
			config.EnsureInitialized();

			IHttpRouteData classes = config.Routes.GetRouteData(new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/v2/classes/Person"));
			Assert.Equal("Person", classes.Values["names"]);

			IHttpRouteData status = config.Routes.GetRouteData(new HttpRequestMessage(HttpMethod.Get, "http://localhost/api/v2/adifsessionstatus/a1b2"));
			Assert.Equal("a1b2", status.Values["sessiontoken"]);
		}
	}
}
