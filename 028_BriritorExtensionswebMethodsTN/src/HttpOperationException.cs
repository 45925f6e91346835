/*
 * Wraps a failed HTTP exchange as an exception that keeps the request, the response and, when the
 * caller passes them, the request and response bodies as text. The exception message is the
 * response's reason phrase, while ErrorMessage holds the status code's enum name, so a 404
 * response gives ErrorMessage "NotFound".
 */
using System;
using System.Net.Http;

namespace Briritor.Extensions.webMethodsTN
{
  public class HttpOperationException : Exception
  {
    public HttpRequestMessage Request { get; set; }

    public HttpResponseMessage Response { get; set; }

    public string ReqContent { get; set; }

    public string ResContent { get; set; }

    public string ErrorMessage { get; set; }

    /// <summary>
    /// resMsg is dereferenced in the base call, so a null response fails before the body runs;
    /// ReqContent and ResContent stay null with this overload.
    /// </summary>
    public HttpOperationException(HttpRequestMessage reqMsg, HttpResponseMessage resMsg) : base(resMsg.ReasonPhrase)
    {
      this.Request = reqMsg;
      this.Response = resMsg;
      this.ErrorMessage = this.Response.StatusCode.ToString();
    }

    public HttpOperationException(HttpRequestMessage reqMsg, HttpResponseMessage resMsg, string resContent) : base(resMsg.ReasonPhrase)
    {
      this.Request = reqMsg;
      this.Response = resMsg;
      this.ResContent = resContent;
      this.ErrorMessage = this.Response.StatusCode.ToString();
    }

    public HttpOperationException(HttpRequestMessage reqMsg, HttpResponseMessage resMsg, string resContent, string reqContent) : base(resMsg.ReasonPhrase)
    {
      this.Request = reqMsg;
      this.Response = resMsg;
      this.ResContent = resContent;
      this.ReqContent = reqContent;
      this.ErrorMessage = this.Response.StatusCode.ToString();
    }
  }
}
