/*
 * Wraps either an HttpWebResponse or an HttpResponseMessage behind IHttpWebResponse, so callers
 * read a body stream the same way for both. Each constructor sets only its own field and leaves
 * the other null. The stream getter uses the message when it is present.
 */
using System;
using System.Net;

namespace Briritor.Extensions.AWS.Data
{
    public class HttpWebResponseWrapper : IHttpWebResponse, IDisposable
    {
        private HttpWebResponse _response;
        private System.Net.Http.HttpResponseMessage? _httpResponseMessage;

        public HttpWebResponseWrapper(HttpWebResponse response)
        {
            _response = response;
        }

        public HttpWebResponseWrapper(System.Net.Http.HttpResponseMessage response) {
            this._httpResponseMessage = response;
        }

        public void Dispose() {
            Dispose(true);

            // Tell the GC not to bother calling the finalizer
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything. The message is disposed and set to null,
        /// while the web response is closed but keeps its reference.
        /// </summary>
        private void Dispose(bool disposing) {
            if (disposing) {
                // Dispose managed resources
                if (this._httpResponseMessage != null) {
                    this._httpResponseMessage.Dispose();
                    this._httpResponseMessage = null;
                }
                if (this._response != null) {
                    this._response.Close();
                }
            }
        }

        /// <summary>
        /// For a message, this blocks on ReadAsStreamAsync through Result to return the stream
        /// synchronously. Otherwise it returns the web response's own stream.
        /// </summary>
        public System.IO.Stream GetResponseStream => _httpResponseMessage != null
            ? _httpResponseMessage.Content.ReadAsStreamAsync().Result
            : _response.GetResponseStream();

        public void Close()
        {
            
        }
    }
}
