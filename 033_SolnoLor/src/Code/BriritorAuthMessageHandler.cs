/*
 * Stamps each request passing through with a running sequence number in an X-Count-Header header,
 * then hands it to the next handler.
 */
namespace SolnoLor.Code
{
  using QuanoLix;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Web;
  using System.Web.Caching;
  using System.Web.Http;
  using System.Web.Http.Controllers;
  using System.Web.Hosting;
  using AlfaCore;
  using AlfaCore.Rest;
  using AlfaCore.Rest.v2;
  using Newtonsoft.Json;
  using Newtonsoft.Json.Converters;

  public class BriritorAuthMessageHandler : DelegatingHandler
  {
    /// <summary>
    /// Shared by all requests through this handler instance, so the first request gets 1 and each
    /// later one the next number.
    /// </summary>
    int _count = 0;
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
      // The increment is atomic, so concurrent requests each get a distinct number.
      int count = Interlocked.Increment(ref _count);
      request.Headers.Add("X-Count-Header", count.ToString());
      return base.SendAsync(request, cancellationToken);
    }
  }
}
