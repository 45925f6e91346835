/*
 * Sends a prepared REST request through an IHttpHelper, turns helper failures into
 * IntegrationException, and hands the reply text to an unmarshaller via a uniquely named temporary
 * file that is removed afterwards. Derived clients only pick a request and an unmarshaller and
 * call ExecuteRequest. The client owns the helper, disposing it on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using QuanoLix;
using Briritor.Extensions.JIRAIntegration.Common;
using Briritor.Extensions.JIRAIntegration.Data.Requests;
using Briritor.Extensions.JIRAIntegration.Data.Unmarshallers;
using Briritor.Extensions.JIRAIntegration.Exceptions;
using Briritor.Extensions.JIRAIntegration.Interfaces;
using Briritor.Extensions.Helpers;

namespace Briritor.Extensions.JIRAIntegration.Clients
{
    public abstract class JiraClient : IDisposable
    {
        public IHttpHelper HttpHelper { get; set; }
        protected string TempDir { get; set; }

        private readonly ErrorResponseUnmarshaller _errorUnmarshaller = new ErrorResponseUnmarshaller();

        private bool _disposed;

        public JiraClient(IHttpHelper httpHelper, string tempDir)
        {
            HttpHelper = httpHelper;
            TempDir = tempDir;
        }

        /// <summary>
        /// The response text is passed through CleanInvalidXmlCharsEx and written to TempDir under
        /// a Guid-based name such as "temp" plus a 36-character Guid plus ".data", so concurrent
        /// calls never share a file. The unmarshaller reads it by path, and the finally block
        /// deletes it whether parsing returns or throws.
        /// </summary>
        protected T ExecuteRequest<T>(JiraRestRequest request, IResponseUnmarshaller<T> unmarshaller)
        {
            var response = Execute(request);
            var cleanedResponse = response.CleanInvalidXmlCharsEx();

            var fileName = Path.Combine(TempDir, "temp" + Guid.NewGuid() + ".data");
            File.WriteAllText(fileName, cleanedResponse);
            try
            {
                return unmarshaller.Unmarshall(fileName);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// PrepareRequest must run before SendRequest. An HttpHelperException whose response
        /// carries an x-seraph-loginreason header with first value AUTHENTICATION_DENIED becomes
        /// the translated captcha message; any other one is wrapped whole. Other exception types
        /// pass through unchanged.
        /// </summary>
        protected virtual string Execute(JiraRestRequest request)
        {
            try
            {
                request.PrepareRequest();
                var response = HttpHelper.SendRequest(request);
                return response;
            }
            catch (HttpHelperException ex)
            {
                if (ex.Response != null && ex.Response.Headers.TryGetValues("x-seraph-loginreason", out var values) && values.First().Equals("AUTHENTICATION_DENIED"))
                {
                    throw new IntegrationException(ExtensionsTr.Tr(Constants.Messages.Error.CaptchaError));
                }
                else
                {
                    throw new IntegrationException(ex);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless. Because the helper is disposed here,
        /// one helper shared by several clients stops working for all of them once any one is
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing && HttpHelper != null) HttpHelper.Dispose();
            _disposed = true;
        }
    }
}
