using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;

namespace SolnoLor.Code
{
    /// <summary>
    /// The purpose of this class is just for some testing purpose to verify message handlers are called.
    /// In general one should not intervene
    /// 
    /// Message handlers are a lesser-known but very powerful feature of WebAPI. 
    /// They sit much earlier in the HTTP pipeline than global action filters. 
    /// 
    /// They're one of those things that are nice to know about when you need it. 
    /// If you have used HttpModules before, you can think of Message Handlers as the WebAPI equivalent of those.
    /// You should use message handlers when you need to do something with the full HttpActionContext. 
    /// See http://www.asp.net/web-api/overview/working-with-http/http-message-handlers
    /// 
    /// </summary>
    public class BriritorAuthMessageHandler : DelegatingHandler
    {
        private int _count = 0;
        protected override System.Threading.Tasks.Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            _count++;
            request.Headers.Add("X-Count-Header", _count.ToString());
            return base.SendAsync(request, cancellationToken);
        }
    }
}
