using System.Net;
using System.Net.Http;
using System.Threading;
using System.Web.Http;
using SolnoLor.Controllers;
using Xunit;

namespace TelbeVo.Tests
{
	public class SwaggerFileControllerTests
	{
		/// <summary>
		/// Without the alfaSection configuration the spec file cannot be located; the caller gets
		/// an error with a message, not an empty success.
		/// </summary>
		[Fact]
		public void SpecThatCannotBeReadIsAnErrorWithAMessage()
		{
			SwaggerFileController controller = new SwaggerFileController();
			controller.Request = new HttpRequestMessage(HttpMethod.Get, "http://localhost/swagger/docs/v2");
			controller.Configuration = new HttpConfiguration();

			HttpResponseMessage response = controller.Get().ExecuteAsync(CancellationToken.None).Result;

			Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			Assert.Contains("Message", response.Content.ReadAsStringAsync().Result);
		}
	}
}
